/*
 * A window that takes a source and a destination folder, checks them, and opens a SyncProgress
 * dialog to run the sync. The constructor and the two mode buttons set the static
 * global.isSDsyncAll flag and move the Enter-key default between button_H2D and button_D2H.
 * button_sync_Click checks in order: neither text box empty, destination on a ready drive with
 * both folders existing, free space not below backup.TotalFilesSize, then the source list not
 * empty. Only then does it hand the shared BackupSetInfo to SyncProgress. Messages come from
 * language branches on global.langue or from window resources.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.IO;


namespace BackupUtility
{
    /// <summary>
    /// SyncMain.xaml 的互動邏輯
    /// </summary>
    public partial class SyncMain : Window
    {
        /// <summary>
        /// Both objects live as long as the window; bs has its directory and file lists cleared and
        /// refilled on every sync click.
        /// </summary>
        private Backup backup = new Backup();
        private BackupSetInfo bs = new BackupSetInfo();

        public SyncMain()
        {
            InitializeComponent();
            // The window opens in D2H mode, the same state button_D2H_Click sets.
            global.isSDsyncAll = true;
            button_H2D.IsDefault = false;
            button_D2H.IsDefault = true;
        }


        /// <summary>
        /// ActualHeight minus ActualHeight is zero, so the window sits at the owner's corner
        /// shifted 12 down and 214 right; an owner at top 100, left 200 gives top 112, left 414.
        /// </summary>
        public void SetLocate(double top, double left)
        {
            this.Top = top + (this.ActualHeight - this.ActualHeight) / 2 + 12;
            this.Left = left + (this.ActualWidth - this.ActualWidth) / 2 + 214;
        }

        /// <summary>
        /// The chosen path is trimmed before it goes into the text box; cancelling the dialog
        /// leaves the existing text as it is.
        /// </summary>
        private void button_source_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            System.Windows.Forms.DialogResult result = folderBrowserDialog.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                string selectedPath = folderBrowserDialog.SelectedPath.Trim();
                textBox_source.Text = selectedPath;
            }
        }

        private void button_destination_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            System.Windows.Forms.DialogResult result = folderBrowserDialog.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                string selectedPath = folderBrowserDialog.SelectedPath.Trim();
                textBox_destination.Text = selectedPath;
            }
        }

        private void button_sync_Click(object sender, RoutedEventArgs e)
        {

           
            string tip;
            ulong Diskspace = 0;
            bool check = false;
            string drivesname;
            // The destination is checked first, so with both boxes empty only the destination
            // prompt appears; a langue other than the three codes gets the English text.
            if (String.IsNullOrEmpty(this.textBox_destination.Text))
            {
                if (BackupUtility.global.langue == "zh-TW")
                {
                    tip = "請輸入同步目的地";
                }
                else if (BackupUtility.global.langue == "zh-CN")
                {
                    tip = "请输入同步目的地";
                }
                else if (BackupUtility.global.langue == "en-US")
                {
                    tip = "Please add a sync destination";
                }
                else
                {
                    tip = "Please add a sync destination";
                }
                System.Windows.MessageBox.Show(tip);
                return;
            }

            if (String.IsNullOrEmpty(this.textBox_source.Text))
            {
                if (BackupUtility.global.langue == "zh-TW")
                {
                    tip = "請加入同步來源";
                }
                else if (BackupUtility.global.langue == "zh-CN")
                {
                    tip = "请加入来源文件夹";
                }
                else if (BackupUtility.global.langue == "en-US")
                {
                    tip = "Please add the sync source";
                }
                else
                {
                    tip = "Please add the sync source";
                }
                System.Windows.MessageBox.Show(tip);
                return;
            }
                // The drive root is the destination text up to and including the first backslash,
                // so "D:\Backup\Sync" gives "D:\", which matches DriveInfo.Name. "D:\" is used
                // whole, and text with no backslash gives an empty string that matches no drive.
                foreach (DriveInfo drive in DriveInfo.GetDrives())
                {
                    bs.BackupToDirectory = this.textBox_destination.Text;
                    int p = bs.BackupToDirectory.IndexOf(@"\");
                    if (bs.BackupToDirectory.Length > p + 1)
                    {
                        drivesname = bs.BackupToDirectory.Remove(p + 1);    //取D碟
                    }
                    else
                    {
                        drivesname = bs.BackupToDirectory;
                    }
                    // Only a ready drive whose name matches changes check, and Diskspace then
                    // holds that drive's free bytes.
                    if (drive.IsReady && string.Equals(drive.Name, drivesname, StringComparison.OrdinalIgnoreCase))
                    {
                        if (!Directory.Exists(this.textBox_source.Text) || !Directory.Exists(this.textBox_destination.Text))
                        {
                            check = false;
                        }
                        else //檢查磁碟空間
                        {
                            check = true;
                            Diskspace = (ulong)(drive.AvailableFreeSpace);
                        }
                    }


                }
                // This covers a destination on no ready drive and a missing source or destination
                // folder alike.
                if (!check)
                {
                    tip = this.FindResource("syncerr1").ToString();
                    System.Windows.MessageBox.Show(tip, "Data Manager");
                    return;
                }

            #region 1.磁碟空間檢查

                // The set is rebuilt with exactly one source directory and no single files before
                // the size is counted.
                bs.BackupToDirectory = this.textBox_destination.Text;
                string path = this.textBox_source.Text;
                bs.BackupDirectories.Clear();
                bs.BackupFiles.Clear();
                bs.BackupDirectories.Add(path);
                backup.BackupFilescnt(bs);

                // Both sides are byte counts, and equal sizes pass.
                if (backup.TotalFilesSize <= Diskspace)  //計算來源路徑的檔案檢大小 < 磁碟大小
                {

                }
                else    //磁碟空間不足
                {
                    tip = this.FindResource("backustr2").ToString();
                    System.Windows.MessageBox.Show(tip, "Data Manager");
                    return;
                }
            #endregion

                #region 2.備份來源是否為空
                    if (bs.BackupDirectories.Count > 0)
                    {

                    }
                    else
                    {
                        tip = this.FindResource("backustr3").ToString();
                        System.Windows.MessageBox.Show(tip, "Data Manager");
                        return;
                    }
            #endregion
                // SyncProgress gets the same bs, and ShowDialog blocks this handler until that
                // window closes.
                SyncProgress sw = new SyncProgress(bs);
                sw.Owner = this;
                sw.SetLocate(this.Top, this.Left);
                sw.ShowDialog();

        }

        /// <summary>
        /// H2D clears isSDsyncAll and makes its own button the Enter-key default. Only this mode
        /// shows the syntip notice.
        /// </summary>
        private void button_H2D_Click(object sender, RoutedEventArgs e)
        {
            BackupUtility.global.isSDsyncAll = false;
            button_H2D.IsDefault = true;
            button_D2H.IsDefault = false;
            // The flags are changed before the notice is shown, so the mode is already set when
            // the user reads it.
            string strMsg = this.FindResource("syntip").ToString();
            System.Windows.MessageBox.Show(strMsg, "Data Manager");
        }

        private void button_D2H_Click(object sender, RoutedEventArgs e)
        {
            // D2H restores the state the constructor sets.
            BackupUtility.global.isSDsyncAll = true;
            button_H2D.IsDefault = false;
            button_D2H.IsDefault = true;
        }

    }
}
