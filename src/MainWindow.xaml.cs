/*
 * Probes for a USB device through a native library at startup and again whenever Windows reports a
 * device change, and ends the process if no device answers. It also hosts three child windows
 * (backup, sync, disk info), created once and shown one at a time over the content area. Language
 * flows from saved settings into comboBox1 and global.langue, and from the combo box into
 * CulturesHelper. global.isstart holds back the disk-info refresh until startup finishes. A tray
 * icon offers Open and Close.
 */
using System;
using System.Globalization;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Interop;
using Forms = System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Text;
using BackupUtility;

namespace BackupUtility
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : Window
    {
        private Forms.NotifyIcon notifyIcon1;
        private Image image = new Image();
        private BackupMain Window_BackupMain;
        private SyncMain Window_SyncMain;
        private Diskinfo Window_Diskinfo;
        private string gsLCID = "";

        /// <summary>
        /// Native probe, called with a device number, the shared buffer and 0x1005 as its last
        /// argument; the code treats a true result as a found device.
        /// </summary>
        [DllImport("CaltenoSSDControl.dll", EntryPoint = "CaltenoUSBDevice", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool lpDLLCaltenoUSBDevice(int devno,[MarshalAs(UnmanagedType.LPStr)] StringBuilder szMessage,int vid);
        /// <summary>
        /// Shared 256-character buffer passed to every probe call; nothing in this window reads its
        /// contents.
        /// </summary>
        private StringBuilder szMessage = new StringBuilder(256);
        bool ret;
        /// <summary>
        /// Set once the no-device message has been shown from WndProc, so further device-change
        /// messages before the exit cannot open more boxes.
        /// </summary>
        bool messageflag;
        public MainWindow()
        {
            InitializeComponent();
            this.SizeChanged += new SizeChangedEventHandler(Window_SizeChanged);
            StateChanged += Window_StateChanged;
            LocationChanged += Window_LocationChanged;

            messageflag = false;
            // Kept false while the window is built: setting comboBox1.SelectedIndex in
            // SetLangueItem raises comboBox1_SelectionChanged, and Window_Diskinfo is still null
            // at the first call, so the handler must skip Window_Diskinfo.UI().
            global.isstart = false;
            SetLangueItem();

            Window_BackupMain = new BackupMain();
            Window_SyncMain = new SyncMain();
            Window_Diskinfo = new Diskinfo();

            button_backup.IsDefault = false;
            button_sync.IsDefault = false;

            // Tries device numbers 0 through 9 and stops at the first that answers; if all ten
            // fail, ret keeps the false from the last call.
            for (int i = 0; i < 10; i++)
            {
                this.ret = lpDLLCaltenoUSBDevice(i, szMessage, 0x1005);
                if (ret)
                    break;
            }
            SetLangueItem();
            // With no device the window shows the localized NoDevice text and ends the whole
            // process with Environment.Exit.
            if (!ret) 
            {
                string msg = this.FindResource("NoDevice").ToString();
                MessageBox.Show(msg, "Data Manager");
                this.Close();
                System.Environment.Exit(System.Environment.ExitCode);
            }
            global.isstart = true;
            SetNotifyIcon();
        }
        /// <summary>
        /// On the first run the OS culture is stored as DefaultCulture and initialLangue is set, so
        /// later runs reuse the saved value. Only en-US, zh-TW and zh-CN map to combo indices 0, 1
        /// and 2; any other culture leaves global.langue and the combo as they were.
        /// </summary>
        private void SetLangueItem()
        {
            CultureInfo ci = Properties.Settings.Default.DefaultCulture;
            if (!Properties.Settings.Default.initialLangue)
            {
                ci = CultureInfo.CurrentCulture;
                Properties.Settings.Default.DefaultCulture = ci;
                Properties.Settings.Default.initialLangue = true;
                Properties.Settings.Default.Save();
            }
            else
            {
                ci = BackupUtility.Properties.Settings.Default.DefaultCulture;
            }

            if (ci.ToString() == "zh-TW")
            {
                global.langue = "zh-TW";
                // Changing SelectedIndex fires comboBox1_SelectionChanged, which is what applies
                // the culture through CulturesHelper.
                comboBox1.SelectedIndex = 1;
            }
            if (ci.ToString() == "zh-CN")
            {
                global.langue = "zh-CN";
                comboBox1.SelectedIndex = 2;
            }
            if (ci.ToString() == "en-US")
            {
                global.langue = "en-US";
                comboBox1.SelectedIndex = 0;
            }
        }
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }
        private void Btn_Close(object sender, RoutedEventArgs e)
        {
            notifyIcon1.Dispose();
            Close();
            System.Environment.Exit(System.Environment.ExitCode);
        }
        private void Window_StateChanged(object sender, EventArgs e)
        {
            Console.WriteLine("StateChanged - ({0},{1})", this.Top, this.Left);
        }
        /// <summary>
        /// Keeps every owned window centred over the shell, 3 pixels down and 114 right. Example:
        /// shell Left 100 and width 800 with a child width 500 gives 100 + 150 + 114 = 364.
        /// </summary>
        private void Window_LocationChanged(object sender, EventArgs e)
        {
            Console.WriteLine("LocationChanged - ({0},{1})", this.Top, this.Left);

            foreach (Window childWindow in this.OwnedWindows)
            {
                childWindow.Top = this.Top + (this.ActualHeight - childWindow.ActualHeight) / 2 + 3;
                childWindow.Left = this.Left + (this.ActualWidth - childWindow.ActualWidth) / 2 + 114;
            }
        }
        /// <summary>
        /// Makes the shell the owner of the three child windows, which puts them in OwnedWindows so
        /// Window_LocationChanged moves them. It also places them with the same offsets. This runs
        /// on the first layout too, so ownership is in place before a child window is shown.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Window_BackupMain.Owner = System.Windows.Application.Current.MainWindow;
            Window_BackupMain.Top = this.Top + (this.ActualHeight - Window_BackupMain.ActualHeight) / 2 + 3;
            Window_BackupMain.Left = this.Left + (this.ActualWidth - Window_BackupMain.ActualWidth) / 2 + 114;
            Window_SyncMain.Owner = System.Windows.Application.Current.MainWindow;
            Window_SyncMain.Top = this.Top + (this.ActualHeight - Window_SyncMain.ActualHeight) / 2 + 3;
            Window_SyncMain.Left = this.Left + (this.ActualWidth - Window_SyncMain.ActualWidth) / 2 + 114;
            Window_Diskinfo.Owner = System.Windows.Application.Current.MainWindow;
            Window_Diskinfo.Top = this.Top + (this.ActualHeight - Window_Diskinfo.ActualHeight) / 2 + 3;
            Window_Diskinfo.Left = this.Left + (this.ActualWidth - Window_Diskinfo.ActualWidth) / 2 + 114;
            Console.WriteLine("SizeChanged - ({0},{1})", this.Top, this.Left);
        }
        /// <summary>
        /// Builds the tray icon from the embedded .ico resource. Double-click and the Open item
        /// restore the window to Normal state; the Close item only calls Close.
        /// </summary>
        private void SetNotifyIcon()
        {
            this.notifyIcon1 = new Forms.NotifyIcon();
            System.IO.Stream iconStream = Application.GetResourceStream(new Uri("pack://application:,,,/Images/data_manager_256x256_nCq_icon.ico")).Stream;
            this.notifyIcon1.Icon = new System.Drawing.Icon(iconStream);
            this.notifyIcon1.Visible = true;
            this.notifyIcon1.DoubleClick += delegate(object sender, EventArgs args)
            {
                this.Show();
                this.WindowState = WindowState.Normal;
            };
            Forms.ContextMenu menu = new Forms.ContextMenu();
            Forms.MenuItem menuCloseItem = new Forms.MenuItem();
            menuCloseItem.Text = "Close";
            menuCloseItem.Click += delegate(object sender, EventArgs args)
            {
                this.Close();
            };
            Forms.MenuItem menuMaximumItem = new Forms.MenuItem();
            menuMaximumItem.Text = "Open";
            menuMaximumItem.Click += delegate(object sender, EventArgs args)
            {
                this.Show();
                this.WindowState = WindowState.Normal;
            };
            menu.MenuItems.Add(menuMaximumItem);
            menu.MenuItems.Add(menuCloseItem);
            this.notifyIcon1.ContextMenu = menu;
        }
        /// <summary>
        /// Shows the backup window and hides the other two. The active tab label turns dark grey
        /// (51,51,51), the others turn white, and IsDefault marks the active button. SetLocate runs
        /// before Show so the window appears in place.
        /// </summary>
        private void button_BackupClick(object sender, RoutedEventArgs e)
        {
            Window_BackupMain.SetLocate(this.Top, this.Left);
            button_backup.IsDefault = true;
            button_sync.IsDefault = false;
            button_diskinfo.IsDefault = false;
            label_backupitem.Foreground = new SolidColorBrush(Color.FromRgb(51, 51, 51));
            label_syncitem.Foreground = new SolidColorBrush(Color.FromRgb(255, 255, 255));
            label_diskitem.Foreground = new SolidColorBrush(Color.FromRgb(255, 255, 255));
            Window_BackupMain.Show();
            Window_SyncMain.Hide();
            Window_Diskinfo.Hide();
        }
        /// <summary>
        /// Same pattern as button_BackupClick, with the sync window active.
        /// </summary>
        private void button_SyncClick(object sender, RoutedEventArgs e)
        {
            Window_SyncMain.SetLocate(this.Top, this.Left);
            button_backup.Foreground = Brushes.White;
            label_backupitem.Foreground = new SolidColorBrush(Color.FromRgb(255, 255, 255));
            label_syncitem.Foreground = new SolidColorBrush(Color.FromRgb(51, 51, 51));
            label_diskitem.Foreground = new SolidColorBrush(Color.FromRgb(255, 255, 255));
            button_backup.IsDefault = false;
            button_sync.IsDefault = true;
            button_diskinfo.IsDefault = false;
            Window_SyncMain.Show();
            Window_BackupMain.Hide();
            Window_Diskinfo.Hide();
        }
        private void button_close_Click(object sender, RoutedEventArgs e)
        {
            Close();
            System.Environment.Exit(System.Environment.ExitCode);
        }
        private void button_mini_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
            this.ShowInTaskbar = true;
        }
        /// <summary>
        /// Same pattern as button_BackupClick, with the disk-info window active.
        /// </summary>
        private void button_diskinfo_Click(object sender, RoutedEventArgs e)
        {
            Window_Diskinfo.SetLocate(this.Top, this.Left);
            label_backupitem.Foreground = new SolidColorBrush(Color.FromRgb(255, 255, 255));
            label_syncitem.Foreground = new SolidColorBrush(Color.FromRgb(255, 255, 255));
            label_diskitem.Foreground = new SolidColorBrush(Color.FromRgb(51, 51, 51));
            button_backup.IsDefault = false;
            button_sync.IsDefault = false;
            button_diskinfo.IsDefault = true;
            Window_SyncMain.Hide();
            Window_BackupMain.Hide();
            Window_Diskinfo.Show();
        }
        /// <summary>
        /// A click on a tab label acts like its button; the args pass as RoutedEventArgs because
        /// MouseButtonEventArgs derives from it.
        /// </summary>
        private void label1_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            button_BackupClick(sender, e);
        }
        private void label_syncitem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            button_SyncClick(sender, e);
        }
        private void label_diskitem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            button_diskinfo_Click(sender, e);
        }
        /// <summary>
        /// Maps the displayed combo text to a culture, stores it in global.langue and applies it
        /// with CulturesHelper.ChangeCulture. Text matching none of the three strings changes
        /// nothing. After startup the disk-info window is also told to rebuild through UI().
        /// </summary>
        private void comboBox1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string oldLCID = System.Threading.Thread.CurrentThread.CurrentCulture.Name;

            gsLCID = comboBox1.SelectedItem.ToString();

            if (gsLCID == "繁體中文")
            {
                BackupUtility.global.langue = "zh-TW";
                CultureInfo currentCultureInfo = new CultureInfo("zh-TW", false);
                CulturesHelper.ChangeCulture(currentCultureInfo);

            }

            if (gsLCID == "简体中文")
            {
                BackupUtility.global.langue = "zh-CN";
                CultureInfo currentCultureInfo = new CultureInfo("zh-CN", false);
                CulturesHelper.ChangeCulture(currentCultureInfo);
            }

            if (gsLCID == "ENGLISH")
            {
                BackupUtility.global.langue = "en-US";
                CultureInfo currentCultureInfo = new CultureInfo("en-US", false);
                CulturesHelper.ChangeCulture(currentCultureInfo);
            }
            if(global.isstart)
                Window_Diskinfo.UI();
        }
        /// <summary>
        /// The Win32 hook needs the window's HwndSource, which exists from OnSourceInitialized
        /// onward.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
            if (source != null)
                source.AddHook(WndProc);
        }

        /// <summary>
        /// Watches the Windows device-change message (0x219). For wParam 7 it reruns the ten-device
        /// probe and, if nothing answers, shows NoDevice once and exits. handled is never set, so
        /// every message still reaches normal WPF processing.
        /// </summary>
        private IntPtr WndProc(System.IntPtr hwnd, int msg,System.IntPtr wParam, IntPtr lParam, ref Boolean handled)
        {
            if (msg == 0x219)
                switch (wParam.ToInt32())
                {
                    case 7:
                        for (int i = 0; i < 10; i++)
                        {
                            this.ret = lpDLLCaltenoUSBDevice(i, szMessage, 0x1005);
                            if (ret)
                                break;
                        }
                        // MessageBox.Show runs a modal loop that keeps pumping messages, so more
                        // device-change messages can arrive while the box is open; messageflag
                        // keeps them from opening a second box.
                        if (!ret && !messageflag)
                        {
                            messageflag = true;
                            string msg1 = this.FindResource("NoDevice").ToString();
                            MessageBox.Show(msg1, "Data Manager");
                            this.Close();
                            System.Environment.Exit(System.Environment.ExitCode);
                        }
                        break;
                    case 0x219:
                        break;
                    default:
                        break;
                    case 0x8000:
                        break;
                    case 0x8004:
                        break;
                }
            return System.IntPtr.Zero;
        }
    }
}
