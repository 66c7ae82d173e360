/*
 * First step of a backup-task wizard window: it shows a task name and description, checks the name
 * when the user moves on, and opens the second step as a modal dialog. When built from a
 * BackupSetInfo, the constructor copies the set's name, description, destination, counts and
 * source paths into slot 0 or the list of static arrays on global. The Next handler writes the
 * name and description to global again and closes this window once global flags report that a
 * later step finished.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
namespace BackupUtility
{
    /// <summary>
    /// backupstep1.xaml 的互動邏輯
    /// </summary>
    public partial class backupstep1 : Window
    {
        /// <summary>
        /// Used as is by the parameterless constructor; replaced by the constructor argument and
        /// passed to step 2 only when global.isloadfile is true.
        /// </summary>
        BackupSetInfo bs = new BackupSetInfo();
        public backupstep1()
        {
            InitializeComponent();
        }

        public backupstep1(BackupSetInfo SettingsInfoOf)
        {
            int i = 0;
            InitializeComponent();
            bs = SettingsInfoOf;
            textBox_worklabel.Text = bs.BackupName;
            // An existing set's name cannot be edited here.
            textBox_worklabel.IsReadOnly = true;
            textBox_description.Text = bs.BackupDescription;
            global.worklabel[0] = bs.BackupName;
            global.description[0] = bs.BackupDescription;
            // Recreated with 1024 slots, then directories and files are packed from index 0 in
            // that order. For example, 2 directories and 1 file fill slots 0, 1 and 2. More than
            // 1024 entries would throw IndexOutOfRangeException.
            global.backuplist = new string[1024];
            global.backuppath[0] = bs.BackupToDirectory;
            global.backupfilecnt[0] = bs.BackupFilecnt;
            global.backupfilesize[0] = bs.BackupFilesize;

            if (bs.BackupDirectories != null)
            {
                foreach (string s in bs.BackupDirectories)
                {
                    // A null entry stops copying this list. The file list still continues at the
                    // next free index i.
                    if (s == null)
                        break;
                    else
                    {
                        global.backuplist[i] = s;
                        i++;
                    }
                }
            }
            if (bs.BackupFiles != null)
            {
                foreach (string s in bs.BackupFiles)
                {
                    if (s == null)
                        break;
                    else
                    {
                        global.backuplist[i] = s;
                        i++;
                    }
                }
            }
        }
        public void SetLocate(double top, double left)
        {
            // ActualHeight minus itself is zero, so Top equals top and Left ends up as left minus
            // 100.
            this.Top = top + (this.ActualHeight - this.ActualHeight) / 2;
            this.Left = left + (this.ActualWidth - this.ActualWidth) / 2 - 100;
        }
        private void button_step1_cancel_Click(object sender, RoutedEventArgs e)
        {
            // DialogResult can only be set on a window opened with ShowDialog; otherwise WPF
            // throws InvalidOperationException.
            this.DialogResult = true;
            this.Close();
        }

        private void button_step1_next_Click(object sender, RoutedEventArgs e)
        {
            string Warn="";

            if (string.IsNullOrEmpty(textBox_worklabel.Text))
            { 
                 // Any language code other than the three listed falls back to English.
                 if(global.langue=="zh-TW")
                     Warn= "請輸入備份名稱";
                 else if(global.langue=="zh-CN")
                     Warn = "请输入备份名称";
                 else if(global.langue=="en-US")
                     Warn = "Please add a Task name";
                 else
                     Warn = "Please add a Task name";
                
                MessageBox.Show(Warn); 
                return; 
            }  
            // Names of 180 characters or more are rejected, so 179 passes.
            if(textBox_worklabel.Text.Length>=180)	
            {
                if(global.langue=="zh-TW")
                    Warn= "備份名稱長度太長";
                else if(global.langue=="zh-CN")
                    Warn = "备份名称长度太长";
                else if(global.langue=="en-US")
                    Warn = "Task name length is too long.";
                else
                    Warn = "Task name length is too long.";
                
                MessageBox.Show(Warn); 
                return; 
            }

            // The check uses the platform's invalid file name characters, and the message text
            // lists them only for display.
            if (textBox_worklabel.Text.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0)
            {
                 if(global.langue=="zh-TW")
                    Warn= "備份名稱有誤，不能有 // \\ * ? : \" < > |";
                else if(global.langue=="zh-CN")
                    Warn = "备份名称有误，不能有 // \\ * ? : \" < > |";
                else if(global.langue=="en-US")
                    Warn = "Task name is incorrect.Can't have // \\ * ? : \" < > |";
                else
                    Warn = "Task name is incorrect."; 
                MessageBox.Show(Warn); 
                return; 
            }

            backupstep2 backupstep2Win;
            if (global.isloadfile == true)
                backupstep2Win = new backupstep2(bs);
            else
                backupstep2Win = new backupstep2();

            // Written only after every check has passed, so a rejected name never reaches global.
            global.worklabel[0] = textBox_worklabel.Text;
            global.description[0] = textBox_description.Text;
            backupstep2Win.Owner = this;
            backupstep2Win.SetLocate(this.Top, this.Left);
            // Blocks until step 2 closes. If neither final flag is set, this window stays open for
            // further editing.
            backupstep2Win.ShowDialog();
            if(global.isstep3final==true || global.isstep2final==true)
                this.Close();
        }
    }
}
