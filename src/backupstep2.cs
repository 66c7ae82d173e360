/*
 * Drives the second window of the backup wizard, where the user picks source files and folders and
 * a destination. The on-screen list is the master copy. bs2 is rebuilt or extended from it,
 * backup.BackupFilescnt recomputes totals from bs2, and updateinfo turns those totals into the
 * count and size labels. Moving on copies the list, destination and labels into the shared global
 * arrays, which backupstep3 reads. The global isstep2final and isstep3final flags tell the windows
 * whether the whole wizard should close.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Windows.Media.Animation;
using System.Windows.Threading;



namespace BackupUtility
{
    /// <summary>
    /// backupstep2.xaml 的互動邏輯
    /// </summary>
    public partial class backupstep2 : Window
    {
        /// <summary>
        /// Paths are sorted into its directory and file lists by a trailing backslash; it is the
        /// input for every totals recount.
        /// </summary>
        BackupSetInfo bs2 = new BackupSetInfo();
        Backup backup = new Backup();

        public backupstep2()
        {
            InitializeComponent();
            global.isbreak = false;
        }

        public backupstep2(BackupSetInfo SettingsInfoOf)
        {
            InitializeComponent();
            global.isbreak = false;

            // Only this constructor restores the saved list and totals; the parameterless one
            // starts with an empty window.
            loadinfo();


        }

        public void loadinfo()
        {
            // global.backuplist is read only up to its first null entry, which marks the end of
            // the stored list.
            foreach (string item in global.backuplist)
            {
                if (item == null)
                {
                    break;
                }
                listView_filelist.Items.Add(item);
            }

            foreach (string item in listView_filelist.Items)
            {
                if (item == null)
                {
                    break;
                }
                else
                {
                    // A folder path ends in a backslash, so tmp equals its length: for C:\data\
                    // the difference is 0 and it is a directory, while C:\data\a.txt leaves 5
                    // characters and is a file.
                    int tmp = item.LastIndexOf(@"\") + 1;

                    if (item.Length - tmp == 0)
                    {
                        bs2.BackupDirectories.Add(item);
                    }
                    else
                    {
                        bs2.BackupFiles.Add(item);
                    }
                }
            }

            backup.BackupFilescnt(bs2);

            updateinfo();

            // Shows the destination kept in global.backuppath[0], which the Next button writes
            // back.
            textBox_target.Text = global.backuppath[0];
            
        }

        public void SetLocate(double top, double left)
        {
            Top = top + (this.ActualHeight - this.ActualHeight) / 2;
            Left = left + (this.ActualWidth - this.ActualWidth) / 2;
        }
        private void button_step2_cancel_Click(object sender, RoutedEventArgs e)
        {
            
            // isstep2final is true on cancel and after a completed step 3, and false when going
            // back to step 1.
            global.isstep2final = true;

            Close();
        }

        private void button_step2_next_Click(object sender, RoutedEventArgs e)
        {
            // Checks run in order: a missing destination is reported before a missing source. Each
            // shows one message in the language held in global.langue, with English for any other
            // value.
            if (string.IsNullOrEmpty(textBox_target.Text))
            {
                if (global.langue == "zh-TW")
                {
                    System.Windows.MessageBox.Show("請輸入備份目的地");
                }
                else if(global.langue == "zh-CN")
                {
                    System.Windows.MessageBox.Show("请输入备份目的地");
                }
                else if(global.langue == "en-US")
                {
                    System.Windows.MessageBox.Show("Please add a backup destination");
                }
                else
                {
                    System.Windows.MessageBox.Show("Please add a backup destination");
                }
                return;
            }

            if (bs2.BackupDirectories.Count == 0 && bs2.BackupFiles.Count == 0)
            {
                string txt = "";
                if (global.langue == "zh-TW")
                {
                    txt = "請加入備份來源";
                }
                else if (global.langue == "zh-CN")
                {
                    txt = "请加入备份来源";
                }
                else if (global.langue == "en-US")
                {
                    txt = "Please add the backup source";
                }
                else
                {
                    txt = "Please add the backup source";
                }
                System.Windows.MessageBox.Show(txt);
                return;
            }

            global.backuppath[0] = textBox_target.Text;

            // Clearing first leaves every slot after the copied items null, which is how loadinfo
            // and backupstep3 find the end of the list.
            Array.Clear(global.backuplist, 0, global.backuplist.Length);

            int i;

            for (i = 0; i < listView_filelist.Items.Count; i++)
            {
                global.backuplist[i] = listView_filelist.Items[i].ToString();
            }

            // The size is stored as the already formatted label text, such as 5MB; the raw byte
            // count travels separately in global.TotalFilesSize.
            global.backupfilecnt[0] = label_filecntV.Content.ToString();
            global.backupfilesize[0] = label_filesizeV.Content.ToString();

            backupstep3 Backupstep3 = new backupstep3();
            Backupstep3.SetLocate(Top, Left);
            Backupstep3.Owner = this;
            // ShowDialog blocks until step 3 closes; global.isstep3final then decides whether this
            // window closes as well or stays open for edits.
            Backupstep3.ShowDialog();

            if (global.isstep3final)
            {
                global.isstep2final = true;
                Close();
            }

        }

        private void button_prestep1_Click(object sender, RoutedEventArgs e)
        {
            global.isstep2final = false;
            Close();
        }


        /// <summary>
        /// Copies the raw byte total to global.TotalFilesSize, then divides backup.TotalFilesSize
        /// by 1024 in place while it exceeds 1024, relabelling each time. For 5,242,880 bytes it
        /// becomes 5120 KB, then 5 MB, and the label shows 5MB. Because the total is overwritten,
        /// each call must come right after backup.BackupFilescnt has recomputed it.
        /// </summary>
        private void updateinfo()
        {
            label_filecntV.Content = backup.TotalFiles;
            global.TotalFilesSize = backup.TotalFilesSize;
            if (backup.TotalFilesSize > 1024)
            {
                backup.TotalFilesSize = backup.TotalFilesSize / 1024;
                label_filesizeV.Content = backup.TotalFilesSize + "KB";
                
            }
            else
            {
                // A total of 1024 or less stays in bytes, and then none of the checks below can
                // fire.
                label_filesizeV.Content = backup.TotalFilesSize + "B";

                
            }

            if (backup.TotalFilesSize > 1024)
            {
                backup.TotalFilesSize = backup.TotalFilesSize / 1024;
                label_filesizeV.Content = backup.TotalFilesSize + "MB";
            }
            if (backup.TotalFilesSize > 1024)
            {
                backup.TotalFilesSize = backup.TotalFilesSize / 1024;
                label_filesizeV.Content = backup.TotalFilesSize + "GB";
            }
            if (backup.TotalFilesSize > 1024)
            {
                backup.TotalFilesSize = backup.TotalFilesSize / 1024;
                label_filesizeV.Content = backup.TotalFilesSize + "TB";
            }
        }

        private void button_addFolder_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog openFolderDlg = new System.Windows.Forms.FolderBrowserDialog();
            System.Windows.Forms.DialogResult result = openFolderDlg.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                string foldername = openFolderDlg.SelectedPath.Trim();
                // The trailing backslash is what later marks this entry as a directory when the
                // list is reclassified.
                if (!foldername.EndsWith(@"\"))
                {
                    foldername = foldername + @"\";
                }
                // A path that no longer exists is not added, and the totals stay as they are:
                // updateinfo would scale the already scaled total again.
                if (Directory.Exists(foldername))
                {
                    listView_filelist.Items.Add(foldername);

                    bs2.BackupDirectories.Add(foldername);

                    backup.BackupFilescnt(bs2);

                    updateinfo();
                }

            }
        }

        private void button_addfile_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog openFileDlg = new System.Windows.Forms.OpenFileDialog();
            openFileDlg.Multiselect = true;
            // Several files can be picked at once, starting in the user's Documents folder.
            openFileDlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            System.Windows.Forms.DialogResult result = openFileDlg.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK )
            {
                foreach (string file in openFileDlg.FileNames)
                {
                    listView_filelist.Items.Add(file);
                    bs2.BackupFiles.Add(file);
                    backup.BackupFilescnt(bs2);
                }

                // The labels are refreshed once, after every picked file has been added to bs2.
                updateinfo();

            }
        }

        private void button_delpath_Click(object sender, RoutedEventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected.
            if (listView_filelist.SelectedIndex < 0)
            {
                return;
            }

            listView_filelist.Items.RemoveAt(listView_filelist.SelectedIndex);

            // bs2 is rebuilt from the remaining list with the same trailing-backslash rule instead
            // of having the one entry removed.
            bs2.BackupDirectories.Clear();
            bs2.BackupFiles.Clear();

            foreach (string item in listView_filelist.Items)
            {
                if (item == null)
                {
                    break;
                }

                int tmp = item.LastIndexOf(@"\") + 1;

                if (item.Length - tmp == 0)
                {
                    bs2.BackupDirectories.Add(item);
                }
                else
                {
                    bs2.BackupFiles.Add(item);
                }
            }
            backup.BackupFilescnt(bs2);

            updateinfo();
        }

        private void button_delall_Click(object sender, RoutedEventArgs e)
        {
            // Totals and labels are zeroed directly without a recount, so the size label shows 0
            // with no unit.
            listView_filelist.Items.Clear();
            bs2.BackupDirectories.Clear();
            bs2.BackupFiles.Clear();
            backup.TotalFilesSize = 0;
            backup.TotalFiles = 0;
            label_filesizeV.Content = 0;
            label_filecntV.Content = 0;
        }

        private void button_explore_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog openFolderDlg = new System.Windows.Forms.FolderBrowserDialog();
            System.Windows.Forms.DialogResult result = openFolderDlg.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                string foldername = openFolderDlg.SelectedPath.Trim();
                // The destination is taken as selected, with no trailing backslash added.
                textBox_target.Text = foldername ;
            }

        }
    }
}
