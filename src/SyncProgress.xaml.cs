/*
 * Runs one sync of a BackupSetInfo through Backup and shows its progress, elapsed time and
 * estimated remaining time, with pause and cancel driven by shared flags on global.
 * frmProgress_Load resets those flags and counters, calls SyncFilescnt, and starts a one-second
 * System.Timers.Timer for the time labels, then a BackgroundWorker. The worker hands RunSync to a
 * pool thread and polls the file counters to feed the progress bar. RunSync calls SyncFiles and
 * marshals the final button state back to the UI thread. The pause button toggles global.ispause,
 * or closes the window once the sync has succeeded or failed.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace BackupUtility
{
    /// <summary>
    /// Interaction logic for SyncProgress.xaml
    /// </summary>
    public partial class SyncProgress : Window
    {
        private DispatcherTimer timer1 = new DispatcherTimer();
        /// <summary>
        /// Start of the run; elapsed time and the estimate are both measured from it.
        /// </summary>
        private DateTime dt_start;
        private DateTime dt_end;
        /// <summary>
        /// Raises Elapsed on a pool thread once a second, which is why its handler posts its work
        /// to the Dispatcher.
        /// </summary>
        System.Timers.Timer timer;
        Backup backup = new Backup();

        private BackupSetInfo settingsInfo = new BackupSetInfo();
        /// <summary>
        /// Static, so one result is shared by every SyncProgress instance. frmProgress_Load clears
        /// IsSuccess before each run, and the worker loop and the pause button read it.
        /// </summary>
        static BackupResponseInfo response = new BackupResponseInfo();
        /// <summary>
        /// Ticks since the estimate was last recomputed; see timer_Elapsed.
        /// </summary>
        private int cnt = 0;
        /// <summary>
        /// Current estimate of remaining seconds.
        /// </summary>
        private ulong copytime = 0;
        /// <summary>
        /// Value of global.TotalFilesSize at the last recomputation, used to skip recomputing when
        /// no bytes have moved.
        /// </summary>
        private ulong curTotalFilesSize = 0;

        /// <summary>
        /// The hidden, zero-size H2D and D2H buttons exist only so that global.isSDsyncAll can
        /// decide which of them is the default button that Enter activates.
        /// </summary>
        public SyncProgress(BackupSetInfo SettingsInfoOf)
        {
            InitializeComponent();
            this.settingsInfo = SettingsInfoOf;
            if (global.isSDsyncAll == true)
            {
                button_H2D.IsDefault = false;
                button_D2H.IsDefault = true;
            }
            else
            {
                button_H2D.IsDefault = true;
                button_D2H.IsDefault = false;
            }
        }
        public void SetLocate(double top, double left)
        {
            // Both size terms are zero, so the window is placed at top and 100 to the left of
            // left.
            Top = top + (ActualHeight - this.ActualHeight) / 2;
            Left = left + (ActualWidth - this.ActualWidth) / 2 - 100;
        }
        private void ProcessError(Exception ex)
        {
        }
        public delegate void BackupFinishedDelegate();

        private void frmProgress_Load(object sender, EventArgs e)
        {
            dt_start = DateTime.Now;
            dt_end = DateTime.Now;
            // Counters are reset before SyncFilescnt so that a previous run's values are not
            // carried into this one.
            global.TotalFilesSize = 0;
            global.CurTotalFilescnt = 1;
            global.isfailed = false;
            global.isbreak = false;
            response.IsSuccess = false;
            backup.SyncFilescnt(settingsInfo);
            label_P.Content = "Loading...";

            // Throws ArgumentOutOfRangeException when the set has no source directory.
            label_sourcePV.Content = settingsInfo.BackupDirectories[0];
            label_targetpathV.Content = settingsInfo.BackupToDirectory;

            timer = new System.Timers.Timer();
            timer.Interval = 1 * 1000;
            timer.Elapsed +=  new System.Timers.ElapsedEventHandler(timer_Elapsed);
            timer.Start();
            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            worker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
            progressBar1.Maximum = 100;
            progressBar1.Minimum = 0;
            progressBar1.Value = 1;
            // The two-second wait blocks the calling thread before the worker starts.
            System.Threading.Thread.Sleep(2000);
            worker.RunWorkerAsync();

           
        }
        void timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // BeginInvoke queues the update on the UI thread without blocking the timer thread.
            this.Dispatcher.BeginInvoke(
            new System.Action(() =>
            {
                dt_end = DateTime.Now;
                UInt64 dt_uspendtime = 0;
                TimeSpan ts_s = dt_start.Subtract(dt_end).Duration();
                // Whole elapsed seconds; for example, 1 day 2 h 3 min 4 s gives 86400 + 7200 + 180
                // + 4 = 93784.
                dt_uspendtime = (UInt64)(ts_s.Days * 60 * 60 * 24) + (UInt64)(ts_s.Hours * 3600) + (UInt64)(ts_s.Minutes * 60) + (UInt64)(ts_s.Seconds);

                label_spendtimeV.Content = DateDiff(dt_start, dt_end);

                if (global.ispause == false && global.TotalFilesSize != 0)
                {
                    // Recomputes only when cnt is 0 and the byte count has changed. cnt then runs
                    // from 1 to 6 and resets to 0 on the next tick, so recomputation happens at
                    // most every seventh tick. If nothing was copied when cnt is 0, the cycle
                    // starts over.
                    if (cnt == 0 && curTotalFilesSize != global.TotalFilesSize)
                    {
                        // Remaining bytes times elapsed seconds over copied bytes, all in integer
                        // math. For example, 1000 MB total with 200 MB done in 40 s gives 800 * 40
                        // / 200 = 160 s.
                        copytime = (settingsInfo.longBackupFilesize - global.TotalFilesSize) * dt_uspendtime / global.TotalFilesSize;
                        curTotalFilesSize = global.TotalFilesSize;
                        cnt++;
                    }
                    else
                    {
                        if (cnt > 5)
                        {
                            cnt = 0;
                        }
                        else
                        {
                            cnt++;
                        }
                        // Between recomputations the estimate counts down one second per tick and
                        // stops at zero.
                        if (copytime > 0)
                            copytime = copytime - 1;
                    }
                    // While fewer files are done than BackupFilecnt, the estimate is held at 1
                    // second rather than 0. BackupFilecnt must be numeric text or Convert.ToInt32
                    // throws.
                    if (copytime == 0 && global.CurTotalFilescnt < (ulong)Convert.ToInt32(settingsInfo.BackupFilecnt))
                    {
                        copytime = 1;
                    }
                    int Estimated_sec = (int)copytime;
                    TimeSpan timeSpan = TimeSpan.FromSeconds(Estimated_sec);
                    // Quoted parts of the custom format are literal text; days are not padded, the
                    // other fields are two digits, and zh-CN uses the same words as zh-TW.
                    string timeText = timeSpan.ToString(@"d' 天 'hh' 小時 'mm' 分鐘 'ss' 秒 '");
                    if (global.langue == "zh-TW")
                    {
                        timeText = timeSpan.ToString(@"d' 天 'hh' 小時 'mm' 分鐘 'ss' 秒 '");
                    }
                    else if (global.langue == "zh-CN")
                    {
                        timeText = timeSpan.ToString(@"d' 天 'hh' 小時 'mm' 分鐘 'ss' 秒 '");
                    }
                    else if (global.langue == "en-US")
                    {
                        timeText = timeSpan.ToString(@"d' Day 'hh' Hours 'mm' Min 'ss' Sec '");
                    }
                    else
                    {
                        timeText = timeSpan.ToString(@"d' Day 'hh' Hours 'mm' Min 'ss' Sec '");
                    }
                    label_EstimatedV.Content = timeText;

                }
                else
                {
                    // No estimate is shown while paused or before any byte has been counted; both
                    // texts come from window resources.
                    if (global.ispause == true)
                    {
                        label_EstimatedV.Content = this.FindResource("pause");
                    }
                    else
                    {
                        label_EstimatedV.Content = this.FindResource("calc");
                    }
                }

            }), null);

        }

        /// <summary>
        /// Samples global.TotalFilesSize one second apart, blocking the calling thread for that
        /// second, and divides the remaining bytes by the one-second delta. For example, 800 MB
        /// left at 20 MB per second gives 40, and the label shows that raw number of seconds.
        /// </summary>
        private void dtimer_Tick(object sender, EventArgs e)
        {

            UInt64 old_filessize = 0;
            UInt64 new_filessize = 0;
            UInt64 filessize_persec = 0;
            UInt64 remaining_sec = 0;


            old_filessize = global.TotalFilesSize;
            System.Threading.Thread.Sleep(1000);
            new_filessize = global.TotalFilesSize;

            filessize_persec = new_filessize - old_filessize;
            remaining_sec = (settingsInfo.longBackupFilesize - global.TotalFilesSize) / filessize_persec;

            dt_end = DateTime.Now;
            label_spendtimeV.Content = DateDiff(dt_start, dt_end);
            label_EstimatedV.Content = remaining_sec;
        }
        private String DateDiff(DateTime DateTime1, DateTime DateTime2)
        {
            string dateDiff = null;
            // Duration makes the difference positive, so argument order does not matter. Days is
            // the full day count, so 93784 s gives "1 Day 2 Hours 3 Min 4 Sec " with a trailing
            // space.
            TimeSpan ts_s = DateTime1.Subtract(DateTime2).Duration();
            if (global.langue == "zh-TW")
            {
                dateDiff = ts_s.Days.ToString()
                       + " 天 "
                    + ts_s.Hours.ToString()
                     + " 小時 "                                
                    + ts_s.Minutes.ToString()
                    + " 分鐘 "
                    + ts_s.Seconds.ToString()
                    + " 秒 ";
            }
            else if (global.langue == "zh-CN")
            {
                dateDiff = ts_s.Days.ToString()
                       + " 天 "
                    + ts_s.Hours.ToString()
                     + " 小時 "
                    + ts_s.Minutes.ToString()
                    + " 分鐘 "
                    + ts_s.Seconds.ToString()
                    + " 秒 ";
            }
            else if (global.langue == "en-US")
            {
                dateDiff = ts_s.Days.ToString()
                     + " Day "
                  + ts_s.Hours.ToString()
                   + " Hours "                          
                  + ts_s.Minutes.ToString()
                  + " Min "
                  + ts_s.Seconds.ToString()
                  + " Sec ";
            } 
            else
            {
                dateDiff = ts_s.Days.ToString()
                        + " Day "
                     + ts_s.Hours.ToString()
                      + " Hours "
                     + ts_s.Minutes.ToString()
                     + " Min "
                     + ts_s.Seconds.ToString()
                     + " Sec ";
            }
            return dateDiff;
        }
        /// <summary>
        /// Starts the copy on its own pool thread, then polls every 500 ms and reports the
        /// file-count percentage, e.g. 30 of 120 files gives 25. The loop ends when the count
        /// reaches the total or the sync succeeds, fails or is cancelled, and 100 is always reported
        /// last. If the total is 0, the loop exits after one pass because the current count starts
        /// at 1.
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {           
                // RunSync runs on a separate pool thread so that this worker thread stays free to
                // poll the counters.
                ThreadPool.QueueUserWorkItem(delegate(object o)
                {
                    // per avoid thread block
                    this.RunSync();
                    return;
                });

                float progressValue;

                do
                {
                    if (global.SyncTotalFilescnt != 0)
                    {
                        // Float division truncated by the cast; for example, 119 of 120 files
                        // reports 99.
                        progressValue = ((float)global.CurTotalFilescnt / global.SyncTotalFilescnt) * 100;
                        (sender as BackgroundWorker).ReportProgress((int)progressValue);
                    }
                    System.Threading.Thread.Sleep(500);
                } while ((global.CurTotalFilescnt < global.SyncTotalFilescnt) && (response.IsSuccess != true)
                    && (global.isfailed != true) && (global.isbreak != true));

                progressValue = 100;
                (sender as BackgroundWorker).ReportProgress((int)progressValue);                         
        }
        private bool RunSync()
        {

            // The result replaces the static response, which the worker loop reads to decide when
            // to stop polling.
            response = backup.SyncFiles(settingsInfo);

            // After a one-second pause, success or a set isfailed flag both lead to
            // updateControl(0), and any other outcome leads to updateControl(1). Invoke waits for
            // the UI thread, and CheckAccess picks a direct call when already on it.
            if (response.IsSuccess == true)
            {
                System.Threading.Thread.Sleep(1000);
                if (!this.Dispatcher.CheckAccess())
                {
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action<int>(updateControl), 0);
                }
                else
                {
                    updateControl(0);
                }
            }
            else
            {
                System.Threading.Thread.Sleep(1000);
                if (global.isfailed == true)
                {
                    if (!this.Dispatcher.CheckAccess())
                    {
                        this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action<int>(updateControl), 0);
                    }
                    else
                    {
                        updateControl(0);
                    }
                    return true;

                }
                if (!this.Dispatcher.CheckAccess())
                {
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action<int>(updateControl), 1);
                }
                else
                {
                    updateControl(1);
                }               
            }
            // Returns true on every path.
            return true;
        }
        /// <summary>
        /// With 0, the pause button becomes the Done button, cancel is disabled and the timer
        /// stops, with an error box if isfailed is set. With 1, the button text follows
        /// global.ispause.
        /// </summary>
        private void updateControl(int label)
        {
            button_pause.FontSize = 14;
            if (label == 0)
            {
                button_pause.Content = this.FindResource("Done");
                button_step1_cancel.IsEnabled = false;
                label_P.Content = "";
                timer.Stop();
                if (global.isfailed == true)
                {
                    string message = this.FindResource("syncerr1").ToString();
                    MessageBox.Show(message, "Data Manager");
                }
            }
            else
            {
                if (global.ispause == false)
                {
                    button_pause.Content = this.FindResource("pause");
                }
                else
                {
                    button_pause.Content = this.FindResource("contiune");
                }
            }
        }
        /// <summary>
        /// ProgressChanged is raised on the thread that started the worker, here the UI thread, so
        /// the bar can be set directly.
        /// </summary>
        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {        
            // 顯示進度
            progressBar1.Value = e.ProgressPercentage;           
        }

        private void button_step1_cancel_Click(object sender, RoutedEventArgs e)
        {
            // Stopping the timer keeps new Elapsed ticks from firing after the window closes.
            timer.Stop();
            global.ispause = false;
            global.TotalFilesSize = 0;
            // isbreak is the stop signal read by the copy; a paused copy waits on ispause.
            global.isbreak = true;
            this.Close();
        }

        private void button_pause_Click(object sender, RoutedEventArgs e)
        {
            // Once the sync has succeeded or failed, the button reads Done and closes the window
            // with the same resets as Cancel; otherwise it toggles global.ispause.
            if ((response.IsSuccess == true) || (global.isfailed == true))
            {
                timer.Stop();
                global.ispause = false;
                global.TotalFilesSize = 0;
                global.isbreak = true;
                this.Close();
            }
            else
            {
                if (global.ispause == false)
                {
                    global.ispause = true;

                }
                else
                {
                    global.ispause = false;
                }

                // The click runs on the UI thread, so running Pause_UI_update on a pool thread
                // makes it take the Invoke path back to the UI thread.
                ThreadPool.QueueUserWorkItem(delegate(object o)
                {
                    // avoid thread block
                    this.Pause_UI_update();
                    return;
                });
            }

        }

        /// <summary>
        /// Passes 0 when paused and 1 when running, marshalling to the UI thread the same way
        /// RunSync does.
        /// </summary>
        private bool Pause_UI_update()
        {
            if (global.ispause == true)
            {
                if (!this.Dispatcher.CheckAccess())
                {
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action<int>(PAUSE_updateControl), 0);
                }
                else
                {
                    PAUSE_updateControl(0);
                }
            }
            else
            {
                if (!this.Dispatcher.CheckAccess())
                {
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action<int>(PAUSE_updateControl), 1);
                }
                else
                {
                    PAUSE_updateControl(1);
                }
            }
            return true;
        }
        /// <summary>
        /// The button text follows global.ispause as read when this runs. label_P gets PAUSE... on
        /// pause and is left unchanged on resume.
        /// </summary>
        private void PAUSE_updateControl(int label)
        {
            button_pause.FontSize = 14;
            if (global.ispause == false)
            {
                button_pause.Content = this.FindResource("pause");
            }
            else
            {
                button_pause.Content = this.FindResource("contiune");
                label_P.Content = "PAUSE...";
            }
        }
    }
}
