/*
 * Lists saved backup sets and lets the user create, edit, delete and run them. The Backup object
 * loads the sets into ListOfBackupSetInfo. Each set shows in listView1 as a backupitem and is
 * found again by its name (worklabel), while listView2 shows the selected set's file count and
 * size. Create and edit open a modal backupstep1 dialog, with global.isloadfile telling it which
 * mode applies. The list is reloaded after every dialog and deletion.
 */
using System;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.IO;

namespace BackupUtility
{
    /// <summary>
    /// backupmain.xaml 的互動邏輯
    /// </summary>
    public partial class BackupMain : Window
    {
        Backup backup = new Backup();
        CulturesHelper Cul = new CulturesHelper();

        /// <summary>
        /// Row in listView1; worklabel carries BackupName and is the lookup key. With duplicate
        /// names, edit and details use the first match, while execute acts on every match.
        /// </summary>
        public class backupitem
        {
            public String worklabel { get; set; }
            public String Description { get; set; }
        }

        /// <summary>
        /// Single row of listView2, copied as text from the set's BackupFilecnt and BackupFilesize.
        /// </summary>
        public class backupiteminfo
        {
            public String filecnt { get; set; }
            public String filesize { get; set; }
        }

        public BackupMain()
        {
            this.InitializeComponent();
            // _BS is a relative path, so it is created in the process's current working directory.
            String directory = @"_BS";
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            LoadBackupSets();
        }
        private void frmMain_Load(object sender, EventArgs e)
        {
            LoadBackupSets();
        }
        /// <summary>
        /// Reloads the sets through backup and rebuilds listView1 from scratch, which also drops
        /// the current selection.
        /// </summary>
        private void LoadBackupSets()
        {
            listView1.ItemsSource = null; //清空item項
            backup.LoadBackupSets();
            List<backupitem> WorkItem = new List<backupitem>();
            for (int i = 0; i < backup.ListOfBackupSetInfo.Count; i++)
            {
                WorkItem.Add(new backupitem()
                {
                    worklabel = backup.ListOfBackupSetInfo[i].BackupName,
                    Description = backup.ListOfBackupSetInfo[i].BackupDescription,
                });
            }
            listView1.ItemsSource = WorkItem;
        }
        public void SetLocate(double top, double left)
        {
            // The height and width terms cancel to zero, so the window lands at top + 12 and left
            // + 214; a shell at (100, 200) puts it at (112, 414).
            this.Top = top + (this.ActualHeight - this.ActualHeight) / 2 +12;
            this.Left = left + (this.ActualWidth - this.ActualWidth) / 2 + 214;
        }
        private void button_Nextstep_Click(object sender, RoutedEventArgs e)
        {
            backupstep1 backup_step1 = new backupstep1();
            // false tells the step dialog it is creating a new set. ShowDialog blocks until the
            // dialog closes, and the reload then picks up anything saved.
            global.isloadfile = false;
            backup_step1.Owner = this;
            backup_step1.SetLocate(this.Top, this.Left);
            backup_step1.ShowDialog();
            LoadBackupSets();
            
        }

        private void button_del_Click(object sender, RoutedEventArgs e)
        {

                backupitem backup_item = listView1.SelectedItem as backupitem;
                if (backup_item != null)
                {
                    // After deleting by name, listView2 gets an empty list so the removed set's
                    // details disappear.
                    backup.Delete(backup_item.worklabel);
                    LoadBackupSets();
                    List<backupiteminfo> WorkItem = new List<backupiteminfo>();
                    listView2.ItemsSource = WorkItem;   //清空info項
                }
        
        }
        private void button_Step1edit_Click(object sender, RoutedEventArgs e)
        {
            // Set before the selection check, so it stays true even when nothing is selected.
            global.isloadfile = true;

                backupitem backup_item = listView1.SelectedItem as backupitem;
                if (backup_item != null)
                {
                    foreach (BackupSetInfo info in backup.ListOfBackupSetInfo)
                    {
                        if (info.BackupName == backup_item.worklabel)
                        {
                            backupstep1 backup_step1 = new backupstep1(info);
                            backup_step1.Owner = this;
                            backup_step1.SetLocate(this.Top, this.Left);
                            backup_step1.ShowDialog(); 
                            LoadBackupSets();
                            break;
                        }
                    }
                }
        }
        /// <summary>
        /// Runs the selected set after checking its destination drive. For every set it finds the
        /// drive root of BackupToDirectory and that drive's free space, but it acts only on sets
        /// whose name matches the selection. A missing drive, too little space or no sources each
        /// show a localized message; otherwise a modal backupProgress dialog runs. Any exception is
        /// shown as text.
        /// </summary>
        private void button_excute_Click(object sender, RoutedEventArgs e)
        {
            string dir;
            ulong size = 0;
            bool exitflag = false;
            try
            {
                if (listView1.SelectedItem != null)
                {
                    backupitem backup_item = listView1.SelectedItem as backupitem;
                    foreach (BackupSetInfo info in backup.ListOfBackupSetInfo)
                    {
                        size = 0;
                        exitflag = false;
                        //選取項目設定值
                        foreach (DriveInfo info2 in DriveInfo.GetDrives())
                        {
                            // Keeps everything up to and including the first backslash.
                            // D:\Backup\Set1 has index 2, so dir becomes D:\; D:\ alone is too
                            // short to trim and stays as is. With no backslash the index is -1 and
                            // Remove(0) leaves an empty string.
                            int index = info.BackupToDirectory.IndexOf("\\");
                            if(info.BackupToDirectory.Length > index + 1)
                                dir = info.BackupToDirectory.Remove(index + 1);
                            else
                                dir = info.BackupToDirectory;

                            // Only ready drives are compared, case-insensitively, against names
                            // such as D:\, so a drive that is not ready counts as not found.
                            if (info2.IsReady)
                            {
                                if (string.Equals(info2.Name, dir, StringComparison.OrdinalIgnoreCase))
                                {
                                    size = (ulong)info2.AvailableFreeSpace;
                                    exitflag = true;
                                }
                            }
                        }

                        if (!exitflag)
                        {
                            if (info.BackupName == backup_item.worklabel)
                            {
                                string err1 = this.FindResource("backuperr1").ToString();
                                MessageBox.Show(err1, "Data Manager"); 
                            }
                        }
                        //檔案大小與來源是否存在      
                        else
                        {    
                            if (info.BackupName == backup_item.worklabel)
                            {
                                // The stored set size is compared directly with the drive's free
                                // bytes; equal values pass.
                                if (info.longBackupFilesize <= size)
                                {
                                    if (info.BackupDirectories.Count > 0 || info.BackupFiles.Count > 0)
                                    {
                                        backupProgress progress = new backupProgress(info);
                                        progress.Owner = this;
                                        progress.SetLocate(this.Top, this.Left);
                                        progress.ShowDialog();
                                    }
                                    else    //沒有檔案來源
                                    {
                                        string err3 = this.FindResource("backustr3").ToString();
                                        MessageBox.Show(err3, "Data Manager");
                                    }
                                }
                                else   //空間不足
                                {
                                    string err2 = this.FindResource("backustr2").ToString();
                                    MessageBox.Show(err2, "Data Manager");
                                }
                            }
                        }

                    }
                }
            
                else    //沒有選取任何項目
                {
                    string err1 = this.FindResource("backustr1").ToString();
                    MessageBox.Show(err1, "Data Manager");
                }



            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Error");
            }
        }

        /// <summary>
        /// Fills listView2 with the first set whose name matches the selection. When the selection
        /// is cleared, as after a reload, listView2 keeps its previous content.
        /// </summary>
        private void listView1_SelectionChanged(object sender, SelectionChangedEventArgs e)  //選取item時，選項顯示
        {
            List<backupiteminfo> backupiteminfo = new List<backupiteminfo>();
            backupitem backup_item = listView1.SelectedItem as backupitem;

            if (backup_item != null)
            {
                foreach (BackupSetInfo info in backup.ListOfBackupSetInfo)
                {
                    if (info.BackupName == backup_item.worklabel)
                    {
                        backupiteminfo.Add(new backupiteminfo()
                        {
                            filecnt = info.BackupFilecnt,
                            filesize = info.BackupFilesize,
                        });
                        listView2.ItemsSource = backupiteminfo; //實線表單顯示
                        break;
                    }
                }
            }
        }
    }

}
