/*
 * Shows a read-only summary of the wizard settings that backupstep2 left in the global arrays. On
 * confirmation it turns them into a BackupSetInfo and hands that to Backup.Update. Its result
 * reaches backupstep2 only through global.isstep3final: true after finishing or cancelling, which
 * closes step 2 as well, and false after going back.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace BackupUtility
{
    /// <summary>
    /// backupstep3.xaml 的互動邏輯
    /// </summary>
    public partial class backupstep3 : Window
    {
        BackupSetInfo bs = new BackupSetInfo();

        public backupstep3()
        {
            InitializeComponent();

            label_step3_descriptionV.Content = global.description[0];
            label_step3_worklabelV.Content = global.worklabel[0];
            label_step3_targetpathV.Content = global.backuppath[0];
            label_step3_filecntV.Content = global.backupfilecnt[0];
            label_step3_filesizeV.Content = global.backupfilesize[0];

            // Reads at most 1024 entries and stops at the first null, which marks the end of the
            // list written by step 2.
            for (int i = 0; i < 1024; i++)
            {
                if (global.backuplist[i] == null)
                {
                    break;
                }
                listView_step3_filelist.Items.Add(global.backuplist[i]);
            }
        }

        public void SetLocate(double top, double left)
        {
            Top = top + (this.ActualHeight - this.ActualHeight) / 2;
            Left = left + (this.ActualWidth - this.ActualWidth) / 2;
        }

        private void button_step3_cancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancelling also sets isstep3final, so step 2 closes too and the wizard ends without
            // saving.
            DialogResult = true;
            global.isstep3final = true;

            bs.BackupDescription = "";
            bs.BackupName = "";
            bs.BackupToDirectory = "";
            bs.BackupDirectories.Clear();
            bs.BackupFiles.Clear();

            Close();                
        }

        private void button_button_prestep2_Click(object sender, RoutedEventArgs e)
        {
            // Going back leaves isstep3final false, so step 2 stays open with its list unchanged.
            global.isstep3final = false;
            Close();
        }

        private void button_step3_final_Click(object sender, RoutedEventArgs e)
        {
            global.isstep3final = true;

            // The fields come from the labels filled in by the constructor, so they match what the
            // user confirmed; the raw byte total comes from global.TotalFilesSize.
            bs.BackupDescription = label_step3_descriptionV.Content.ToString();
            bs.BackupName = label_step3_worklabelV.Content.ToString();
            bs.BackupFilecnt = global.backupfilecnt[0];
            bs.BackupFilesize = global.backupfilesize[0];
            bs.BackupToDirectory = label_step3_targetpathV.Content.ToString();
            bs.longBackupFilesize = global.TotalFilesSize;

            bs.BackupDirectories.Clear();
            bs.BackupFiles.Clear();

            // Paths are classified again by the trailing-backslash rule, since only strings are
            // passed between the windows.
            foreach (string item in listView_step3_filelist.Items)
            {
                if (item == null)
                {
                    break;
                }
                else
                {
                    int tmp = item.LastIndexOf(@"\") + 1;

                    if (item.Length - tmp == 0)
                    {
                        bs.BackupDirectories.Add(item);
                    }
                    else
                    {
                        bs.BackupFiles.Add(item);
                    }
                }
            }

            Backup backup = new Backup();

            // The set is handed on only after every field and both path lists are filled.
            backup.Update(bs);
            
            Close();
        }
    }
}
