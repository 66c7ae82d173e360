/*
 * A progress window for one backup set. frmProgress_Load shows the set's details and the
 * destination's free space, starts a one-second timer for elapsed and estimated time, and then
 * starts a BackgroundWorker. The worker queues RunBackup on a pool thread, where
 * Backup.BackupFiles runs, and meanwhile reports global.CurTotalFilescnt against BackupFilecnt as
 * a percentage. The threads share the static fields in global (TotalFilesSize, CurTotalFilescnt,
 * ispause, isbreak, isfailed) and the static response. When the backup ends, updateControl turns
 * the pause button into a Done button, and from then on that button closes the window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace BackupUtility
{
    /// <summary>
    /// Interaction logic for backupProgress.xaml
    /// </summary>
    public partial class backupProgress : Window
    {
        /// <summary>
        /// settingsInfo is replaced by the constructor argument. response is static, so every
        /// instance shares it, and it keeps the last result until frmProgress_Load clears
        /// IsSuccess.
        /// </summary>
        Backup backup = new Backup();
        BackupSetInfo settingsInfo = new BackupSetInfo();
        private static BackupResponseInfo response = new BackupResponseInfo();
        System.DateTime dt_start=new DateTime();
        System.DateTime dt_end = new DateTime();
        System.Timers.Timer timer;
        /// <summary>
        /// cnt counts timer ticks between estimate recalculations, copytime is the current estimate
        /// in seconds, and curTotalFilesSize is the byte count at the last recalculation.
        /// </summary>
        int cnt;
        ulong copytime;
        ulong curTotalFilesSize;
        BackgroundWorker worker = new BackgroundWorker();
        
        System.Windows.Threading.DispatcherTimer timer1 = new System.Windows.Threading.DispatcherTimer();
        
        public delegate void BackupFinishedDelegate();

        public backupProgress(BackupSetInfo SettingsInfoOf)
        {
            InitializeComponent();
            this.settingsInfo = SettingsInfoOf;
        }
        
        #region show

        /// <summary>
        /// Top matches the owner's top, since ActualHeight minus itself is zero; Left is 100 to the
        /// left of the owner's left edge.
        /// </summary>
        public void SetLocate(double top, double left)
        {
            this.Top = top + (this.ActualHeight - this.ActualHeight) / 2;
            this.Left = left + (this.ActualWidth - this.ActualWidth) / 2-100;
        }
       
        private void ProcessError(Exception ex)
        {
        }

     
        
        #endregion

        /// <summary>
        /// The counters are reset before the timer or the worker can read them. CurTotalFilescnt
        /// starts at 1, so with a BackupFilecnt of 50 the first report is already 2%.
        /// </summary>
        private void frmProgress_Load(object sender, EventArgs e)
        {
            long Backupdiskspace = 0;
            string str = " ";
            dt_start = DateTime.Now;
            dt_end = DateTime.Now;
            BackupUtility.global.TotalFilesSize = 0;
            BackupUtility.global.CurTotalFilescnt = 1;
            response.IsSuccess = false;
            this.label_P.Content = "Loading...";
            label_worklabelV.Content = settingsInfo.BackupName;
            label_descriptionV.Content = settingsInfo.BackupDescription;
            label_filesizeV.Content = settingsInfo.BackupFilesize;
            #region Disk size
            // This takes the root the same way as the sync window, through the first backslash, so
            // "E:\Backups" gives "E:\". If no ready drive matches, label_diskspaceV keeps its
            // current content.
            int pos = settingsInfo.BackupToDirectory.IndexOf(@"\");
            string drivesname;
            if (settingsInfo.BackupToDirectory.Length > pos + 1)
            {
                drivesname = settingsInfo.BackupToDirectory.Remove(pos + 1);    //取D碟
            }
            else
            {
                drivesname = settingsInfo.BackupToDirectory;
            }
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                if (drive.IsReady && string.Equals(drive.Name, drivesname, StringComparison.OrdinalIgnoreCase))
                {
                    // Bytes become KB, and each step divides again while the value is above 1024,
                    // truncating. For example, 5,000,000 KB gives 4882 MB, then 4, shown as "4GB".
                    // A value of 1024 KB or less is shown in KB.
                    Backupdiskspace=drive.AvailableFreeSpace/1024;
                    if (Backupdiskspace <= 1024)
                    {
                        str = "KB";
                    }
                    if (Backupdiskspace > 1024)
                    {
                        Backupdiskspace = Backupdiskspace / 1024;
                        str = "MB";
                    }
                    if (Backupdiskspace > 1024)
                    {
                        Backupdiskspace = Backupdiskspace / 1024;
                        str = "GB";
                    }
                    if (Backupdiskspace > 1024)
                    {
                        Backupdiskspace = Backupdiskspace / 1024;
                        str = "TB";
                    }


                    label_diskspaceV.Content = Backupdiskspace.ToString() + str;

                }
            }
            #endregion

            // System.Timers.Timer raises Elapsed on a pool thread, which is why timer_Elapsed
            // moves all its work onto the dispatcher.
            timer = new System.Timers.Timer();
            timer.Interval = 1000;
            timer.Elapsed += new System.Timers.ElapsedEventHandler(timer_Elapsed);
            timer.Start();
            // These flags are cleared before the worker starts, because the copy thread and
            // RunBackup() read them.
            BackupUtility.global.isbreak = false;
            BackupUtility.global.isfailed = false;
            worker.WorkerReportsProgress = true;
            worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            worker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
            worker.WorkerSupportsCancellation = true;
            progressBar1.Maximum = 100;
            progressBar1.Minimum = 0;
            progressBar1.Value = 1;
            // This sleep blocks the UI thread for two seconds before the worker starts.
            System.Threading.Thread.Sleep(2000);
            worker.RunWorkerAsync();
        }


        /// <summary>
        /// spentime_all is the whole seconds since load; 1 h 2 min 5 s gives 3725.
        /// </summary>
        private void timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() => 
            { 
                dt_end = DateTime.Now;
                ulong spentime_all = 0;
                TimeSpan ts = dt_start.Subtract(dt_end).Duration();
                spentime_all = (ulong)ts.Days * 86400 + (ulong)ts.Hours * 3600 + (ulong)ts.Minutes * 60 + (ulong)ts.Seconds;
                label_spendtimeV.Content = DateDiff(dt_start, dt_end);

                #region 預估時間  copytime:copy所需要時間(s)
                int ETA;
                // There are three cases: running with some bytes copied refreshes the estimate;
                // paused shows the "pause" resource; nothing copied yet shows "calc". The last two
                // return before any time is formatted.
                if (BackupUtility.global.ispause == false && BackupUtility.global.TotalFilesSize != 0)
                {
                    // The estimate is recomputed only when cnt is 0 and the byte count has moved.
                    // Otherwise cnt goes 1, 2, up to 6, then back to 0, and copytime drops one
                    // second per tick, so a recount comes about every seventh tick. If the bytes
                    // have not moved at cnt 0, the countdown simply continues.
                    if (cnt == 0 && (curTotalFilesSize != BackupUtility.global.TotalFilesSize))
                    {
                        // Remaining bytes times elapsed seconds over copied bytes, in integer
                        // arithmetic. For example, 1000 MB total and 200 MB done after 40 s gives
                        // 800 * 40 / 200 = 160 s.
                        copytime = (settingsInfo.longBackupFilesize - BackupUtility.global.TotalFilesSize) * spentime_all / BackupUtility.global.TotalFilesSize;
                        curTotalFilesSize = BackupUtility.global.TotalFilesSize;//目前filesize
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
                        if (copytime > 0)
                            copytime -= 1;
                    }
                    // While files remain, the estimate is held at 1 second rather than showing
                    // zero.
                    if (copytime == 0 && BackupUtility.global.CurTotalFilescnt < (ulong)Convert.ToInt32(settingsInfo.BackupFilecnt))
                    {
                        copytime = 1;
                    }
                    ETA = (int)copytime;

                }
                else if (BackupUtility.global.ispause == true)
                {
                    label_EstimatedV.Content =this.FindResource("pause");
                    return;
                }
                else
                {
                    label_EstimatedV.Content= this.FindResource("calc");
                    return;
                }
                TimeSpan time = TimeSpan.FromSeconds(ETA);
                // hh shows hours 0–23 only, so whole days go before them: 90000 s appears as
                // "1 Day 01 Hours 00 Min 00 Sec".
                string tip = time.ToString(@"d' 天 'hh' 小時 'mm' 分鐘 'ss'秒 '");
                // Both Chinese codes use the same pattern, and every other language uses the
                // English one, so the pattern set just above is always replaced.
                if (BackupUtility.global.langue == "zh-TW")
                {
                    tip = time.ToString(@"d' 天 'hh' 小時 'mm' 分鐘 'ss' 秒'");
                }
                else if (BackupUtility.global.langue == "zh-CN")
                {
                    tip = time.ToString(@"d' 天 'hh' 小時 'mm' 分鐘 'ss' 秒'");
                }
                else if (BackupUtility.global.langue == "en-US")
                {
                    tip = time.ToString(@"d' Day 'hh' Hours 'mm' Min 'ss' Sec'");
                }
                else
                {
                    tip = time.ToString(@"d' Day 'hh' Hours 'mm' Min 'ss' Sec'");
                }
                label_EstimatedV.Content = tip;
                #endregion
            }));
        }
        
        /// <summary>
        /// Samples TotalFilesSize one second apart on the calling thread and divides the remaining
        /// bytes by the bytes copied in that second; 500 MB left at 50 MB per second gives 10. With
        /// no bytes copied the ulong division by zero throws DivideByZeroException.
        /// </summary>
        private void dtimer_Tick(object sender , EventArgs e)
        {
            ulong filessize_persec = 0;
            ulong old_filessize = 0;
            ulong new_filessize = 0;
            ulong remaining_sec = 0;
            old_filessize=BackupUtility.global.TotalFilesSize;
            System.Threading.Thread.Sleep(1000); //set update file size period
            new_filessize = BackupUtility.global.TotalFilesSize;

            filessize_persec = new_filessize - old_filessize;

            remaining_sec = (settingsInfo.longBackupFilesize - BackupUtility.global.TotalFilesSize) / filessize_persec;

            dt_end = DateTime.Now;
            label_spendtimeV.Content = DateDiff(dt_start, dt_end);


            label_EstimatedV.Content = remaining_sec;
        }

        /// <summary>
        /// 計算兩個日期的差
        /// </summary> 

        private String DateDiff(DateTime DateTime1, DateTime DateTime2)
        {

            String dateDiff = null;

            TimeSpan ts = DateTime1.Subtract(DateTime2).Duration();
            if (BackupUtility.global.langue == "zh-TW")
            {
                dateDiff = ts.Days.ToString() + " 天 " + ts.Hours.ToString() + " 小時 " + ts.Minutes.ToString() + " 分鐘 " + ts.Seconds.ToString() + " 秒";
            }
            else if (BackupUtility.global.langue == "zh-CN")
            {
                dateDiff = ts.Days.ToString() + " 天 " + ts.Hours.ToString() + " 小時 " + ts.Minutes.ToString() + " 分鐘 " + ts.Seconds.ToString() + " 秒";
            }
            else if (BackupUtility.global.langue == "en-US")
            {
                dateDiff = ts.Days.ToString() + " Day " + ts.Hours.ToString() + " Hours " + ts.Minutes.ToString() + " Min " + ts.Seconds.ToString() + " Sec";
            }
            else
            {
                dateDiff = ts.Days.ToString() + " Day " + ts.Hours.ToString() + " Hours " + ts.Minutes.ToString() + " Min " + ts.Seconds.ToString() + " Sec";
            }
            return dateDiff;
        }

        /// <summary>
        /// Starts the copy on a pool thread, then polls every 500 ms until the copied count reaches
        /// BackupFilecnt, or the backup succeeds, fails or is cancelled. A final 100 is reported at
        /// the end.
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // RunBackup runs on its own pool thread so that this DoWork thread stays free to poll;
            // DoWork never waits for it to finish.
            System.Threading.ThreadPool.QueueUserWorkItem(
                   delegate(object o)
                   {
                       RunBackup();
                       return;
                   }
                );

            float progress;
            do
            {
                // BackupFilecnt is a string parsed on every pass; 30 of 120 files gives 25. A
                // value that is not a number makes Convert.ToInt32 throw.
                progress = ((float)BackupUtility.global.CurTotalFilescnt / Convert.ToInt32(settingsInfo.BackupFilecnt)) * 100;
                (sender as BackgroundWorker).ReportProgress((int)progress);
                System.Threading.Thread.Sleep(500);

            } while (BackupUtility.global.CurTotalFilescnt < (ulong)Convert.ToInt32(settingsInfo.BackupFilecnt)
                && response.IsSuccess != true && BackupUtility.global.isfailed != true && !worker.CancellationPending);
            
            // The final 100 is reported whichever condition ended the loop, cancellation included.
            progress = 100.0f;
            (sender as BackgroundWorker).ReportProgress((int)progress);
        }

        /// <summary>
        /// Stores the result in the static response, which the polling loop and the pause button
        /// read. Success or isfailed leads to updateControl(0), the finished state; any other
        /// failure leads to updateControl(1), which only refreshes the pause-button text. Invoke
        /// blocks this pool thread until the UI has updated. The method returns true on every path.
        /// </summary>
        private Boolean RunBackup()
        {
             
            response = backup.BackupFiles(settingsInfo);
            if (response.IsSuccess == true)
            {
                // The one-second wait comes before the final UI update.
                System.Threading.Thread.Sleep(1000);    //wait for disckspace update
                if (this.Dispatcher.CheckAccess() == false)
                {
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action<int>(updateControl), 0);
                }
                else
                {
                    updateControl(0);
                }
            }
            else
            {
                System.Threading.Thread.Sleep(1000);    //wait for disckspace update
                if (BackupUtility.global.isfailed)
                {
                    if (this.Dispatcher.CheckAccess() == false)
                    {
                        this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action<int>(updateControl), 0);
                    }
                    else
                    {
                        updateControl(0);
                    }
                    return true;

                }
                else
                {
                    if (this.Dispatcher.CheckAccess() == false)
                    {
                        this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action<int>(updateControl), 1);
                    }
                    else
                    {
                        updateControl(1);
                    }
                }
            }

            return true;
        }


        /// <summary>
        /// Mode 0 shows a zero estimate, relabels the pause button as Done, disables cancel and
        /// stops the timer so later ticks do not replace the zero. It also shows the backuperr1
        /// message when isfailed is set. Mode 1 only sets the pause button's text from ispause.
        /// </summary>
        private void updateControl(int label)
        {
            this.button_pause.FontSize = 14;
            if (label == 0)
            {
                TimeSpan tmp = TimeSpan.Zero;
                string tip = tmp.ToString(@"hh' 小時 'mm' 分鐘 'ss' 秒'");
                if (BackupUtility.global.langue == "zh-TW")
                {
                    tip = tmp.ToString(@"hh' 小時 'mm' 分鐘 'ss' 秒'");
                }
                else if (BackupUtility.global.langue == "zh-CN")
                {
                    tip = tmp.ToString(@"hh' 小時 'mm' 分鐘 'ss' 秒'");
                }
                else if (BackupUtility.global.langue == "en-US")
                {
                    tip = tmp.ToString(@"hh' Hours 'mm' Min 'ss' Sec'");
                }
                else
                {
                    tip = tmp.ToString(@"hh' Hours 'mm' Min 'ss' Sec'");
                }
                label_EstimatedV.Content =tip;
                button_pause.Content = this.FindResource("Done");
                this.button_step1_cancel.IsEnabled = false;
                label_P.Content = "";
                timer.Stop();
                if (BackupUtility.global.isfailed)
                {
                    string strMsg = this.FindResource("backuperr1").ToString();
                    System.Windows.MessageBox.Show(strMsg, "Data Manager");
                }

            }
            else
            {
                if (BackupUtility.global.ispause == false)
                {
                    button_pause.Content = this.FindResource("pause");
                }
                else
                {
                    button_pause.Content = this.FindResource("contiune");
                }

            }
            
        }
       
        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // BackgroundWorker raises ProgressChanged on the thread that called RunWorkerAsync,
            // here the UI thread, so the bar can be set directly.
            this.progressBar1.Value = e.ProgressPercentage;


        }

        /// <summary>
        /// isbreak tells the copy side to stop, and CancelAsync ends the polling loop at its next
        /// CancellationPending check. The window closes at once, without waiting for either to
        /// finish.
        /// </summary>
        private void button_step1_cancel_Click(object sender, RoutedEventArgs e)
        {


            timer.Stop(); 
            BackupUtility.global.ispause = false;
            BackupUtility.global.TotalFilesSize = 0;
            BackupUtility.global.isbreak = true;
            worker.CancelAsync();
            this.Close();
        }

        private void button_pause_Click(object sender, RoutedEventArgs e)
        {

            // Once the backup has succeeded or failed, this button reads Done and closes the
            // window with the same teardown as cancel.
            if (response.IsSuccess || BackupUtility.global.isfailed)
            {
                timer.Stop(); 
                BackupUtility.global.ispause = false;
                BackupUtility.global.TotalFilesSize = 0;
                BackupUtility.global.isbreak = true;
                worker.CancelAsync();
                this.Close();
                return;

            }
            if (BackupUtility.global.ispause == false)
            {
                BackupUtility.global.ispause = true;
            }
            else
            {
                BackupUtility.global.ispause = false;    
            }
            // The label refresh goes through a pool thread that invokes back onto the dispatcher,
            // and it reads ispause as it stands at that moment.
            System.Threading.ThreadPool.QueueUserWorkItem(
                    delegate(object o)
                    {
                        Pause_UI_update();
                        return;
                    });
        }

        private bool Pause_UI_update()
        {
            if (BackupUtility.global.ispause == true)
            {
                if (this.Dispatcher.CheckAccess() == false)
                {
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action<int>(PAUSE_updateControl), 0);
                }
                else
                {
                    PAUSE_updateControl(0);
                }
            }
            else
            {
                if (this.Dispatcher.CheckAccess() == false)
                {
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action<int>(PAUSE_updateControl), 1);
                }
                else
                {
                    PAUSE_updateControl(1);
                }
            }
            return true;
        }

        /// <summary>
        /// The text follows global.ispause read here, not the argument passed in.
        /// </summary>
        private void PAUSE_updateControl(int label)
        {
            this.button_pause.FontSize = 14;
            
                if (BackupUtility.global.ispause == false)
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
