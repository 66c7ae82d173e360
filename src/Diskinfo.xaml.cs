/*
 * Shows details and a usage pie chart for one storage device found through a native DLL.
 * Construction probes device numbers 0 to 9 and stops at the first one the DLL accepts.
 * ShowPieChartItem then walks every logical drive and asks the DLL for each drive's device number.
 * For the drive that matches, it fills the type, volume label, file system, used size and free
 * size labels. The used and free byte counts become a two-slice ChartDirector pie, which is
 * rendered to PNG in memory and shown in image1. UI repeats the probe without writing label_MNV.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;

using ChartDirector;
using System.Runtime.InteropServices;


namespace BackupUtility
{
    /// <summary>
    /// Interaction logic for Diskinfo.xaml
    /// </summary>
    /// 
    public partial class Diskinfo : Window
    {
        Backup backup = new Backup();
        /// <summary>
        /// Holds the result of the most recent device probe.
        /// </summary>
        bool ret;
        /// <summary>
        /// Field initializers run before the constructor body, so the chart library's license code
        /// is set before ShowPieChartItem first builds a chart; the returned string is kept in s.
        /// </summary>
        private string s = Chart.setLicenseCode("CHARTDIRECTOR-LICENSE-CODE");
        /// <summary>
        /// 256-character buffer passed to every probe call.
        /// </summary>
        StringBuilder szMessage = new StringBuilder(256);

        /// <summary>
        /// Cdecl import; the StringBuilder is marshalled as an ANSI string buffer, and both callers
        /// pass the fixed value 0x1005 as the last argument.
        /// </summary>
        [DllImport("CaltenoSSDControl.dll", EntryPoint = "CaltenoUSBDevice", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool lpDLLCaltenoUSBDevice(int devno, [MarshalAs(UnmanagedType.LPStr)]StringBuilder szMessage, int vid);
        /// <summary>
        /// Takes a drive letter and returns a number that ShowPieChartItem compares with the device
        /// index found by the probe.
        /// </summary>
        [DllImport("CaltenoSSDControl.dll", EntryPoint = "CaltenoGetPhyno", CallingConvention = CallingConvention.Cdecl)]
        public static extern int lpDLLCaltenoGetPhyno(char letter);
        public Diskinfo()
        {

            InitializeComponent();
            // 抓第一顆卡
            bool bFind = false;
            int i;
            // Probes indices 0 to 9 in order; the break leaves i at the hit, so a first success at
            // 2 passes 2 to ShowPieChartItem. With no hit the loop ends at 10 and no chart is
            // drawn.
            for (i = 0; i < 10; i++)
            {
                if (ret = lpDLLCaltenoUSBDevice(i, szMessage, 0x1005))
                {
                    bFind = true;
                    break;
                }
            }

            // A StringBuilder set as Content is displayed through its ToString, so the label shows
            // the buffer as it stands after the last probe; ShowPieChartItem may then overwrite it
            // with the volume label.
            label_MNV.Content = szMessage;
            if (bFind == true)
            {
                ShowPieChartItem(i);
                return;
            }       
        }

        /// <summary>
        /// Same probe as the constructor, copying the found index into j, but it leaves label_MNV
        /// to ShowPieChartItem.
        /// </summary>
        public void UI()
        {
            // 抓第一顆卡
            bool bFind = false;
            int i, j = 0;
            for (i = 0; i < 10; i++)
            {
                if (ret = lpDLLCaltenoUSBDevice(i, szMessage, 0x1005))
                {
                    bFind = true;
                    j = i;
                    break;
                }
            }
            if (bFind == true)
            {
                ShowPieChartItem(j);
                return;
            }     
        }

        public void SetLocate(double top, double left)
        {
            // The bracketed size terms are zero, so the window lands at top + 12 and left + 214.
            this.Top = top + (this.ActualHeight - this.ActualHeight) / 2 + 12;
            this.Left = left + (this.ActualWidth - this.ActualWidth) / 2 + 214;
        }

        public void ShowPieChartItem(int item)
        {
            // 480 by 300 chart with the pie centred at (250, 140) and a radius of 125.
            PieChart c = new PieChart(480, 300);
            c.setBackground(0xffffff, 0xffffff);           
            c.setPieSize(250, 140, 125);  

            UInt64 v = 0;
            UInt64 h2 = 0;
            string s_t;
            foreach (DriveInfo d in DriveInfo.GetDrives())
            {
                s_t = d.Name;
                // Remove(1) keeps only the first character of the root name, so "E:\" yields 'E'.
                char disk_letter = Convert.ToChar(s_t.Remove(1));
                int phyno = lpDLLCaltenoGetPhyno(disk_letter);
                float tmp = 0;
                // Only a drive whose device number equals item fills the labels, and if several
                // match, the last one seen wins. If none matches, v and h2 stay 0 and the pie data
                // is two zeros.
                if (phyno == item)
                {

                  v = (UInt64)d.AvailableFreeSpace;
                  // Used bytes are total minus free, computed as long before the cast.
                  h2 = (UInt64)(d.TotalSize - d.AvailableFreeSpace);
                  // Each text follows global.langue; any value other than the two Chinese codes
                  // gets the English text.
                  if (d.DriveType == DriveType.Removable)
                  {
                      if (global.langue == "zh-TW")
                      {
                          label_typeV.Content = "可卸除式裝置";  
                      }
                      else if (global.langue == "zh-CN")
                      {
                          label_typeV.Content = "可卸除式设备";
                      }
                      else if (global.langue == "en-US")
                      {
                          label_typeV.Content = "Removable";
                      }
                      else
                      {
                          label_typeV.Content = "Removable";
                      }
                  }
                  else
                  {
                      if (global.langue == "zh-TW")
                      {
                          label_typeV.Content = "本機磁碟"; 
                      }
                      else if (global.langue == "zh-CN")
                      {
                          label_typeV.Content = "本机磁碟";
                      }
                      else if (global.langue == "en-US")
                      {
                          label_typeV.Content = "Fixed";
                      }
                      else
                      {
                          label_typeV.Content = "Fixed";
                      }
                  }
                  label_MNV.Content = d.VolumeLabel;
                  label_formatV.Content = d.DriveFormat;
                  label_UsedV_GB.Content = h2.ToString() + " Byte";
                  // Divides by 1024 while the value is still at least 1024, up to TB. For example,
                  // 5,368,709,120 used bytes become 5,242,880 KB, then 5,120 MB, then "5.00 GB".
                  // Values under 1024 keep the plain Byte text.
                  if (h2 >= 1024)
                  {
                      tmp = (float)h2 / 1024;
                      label_UsedV_GB.Content = tmp.ToString("F2") + " KB";
                  }
                  if (tmp >= 1024)
                  {
                      tmp = tmp / 1024;
                      label_UsedV_GB.Content = tmp.ToString("F2") + " MB";
                  }
                  if (tmp >= 1024)
                  {
                      tmp = tmp / 1024;
                      label_UsedV_GB.Content = tmp.ToString("F2") + " GB";
                  }
                  if (tmp >= 1024)
                  {
                      tmp = tmp / 1024;
                      label_UsedV_GB.Content = tmp.ToString("F2") + " TB";
                  }  
                  
                  label_AvailableV_GB.Content = v.ToString() + " Byte";
                  if (v >= 1024)
                  {
                      tmp = (float)v / 1024;
                      label_AvailableV_GB.Content = tmp.ToString("F2") + " KB";
                  }
                  if (tmp >= 1024)
                  {
                      tmp = tmp / 1024;
                      label_AvailableV_GB.Content = tmp.ToString("F2") + " MB";
                  }
                  if (tmp >= 1024)
                  {
                      tmp = tmp / 1024;
                      label_AvailableV_GB.Content = tmp.ToString("F2") + " GB";
                  }
                  if (tmp >= 1024)
                  {
                      tmp = tmp / 1024;
                      label_AvailableV_GB.Content = tmp.ToString("F2") + " TB";
                  }
                  // Reloads h2 with the total size so that h2 - v gives the used bytes again for
                  // the chart.
                  h2 = (UInt64)d.TotalSize;
                  v = (UInt64)d.AvailableFreeSpace;                  
                }
            }
            // Slices are ordered used then free, and the two labels and two colours follow the
            // same order.
            double[] data = { (double)(h2 - v), (double)v };
            string[] label = { "已使用空間", "可用空間" };
            c.setData(data, label);
            int[] colorData = { 0xffd737, 0x0d956d };
            c.setColors(unchecked((int)0xffff0008), colorData);  
            c.setLabelStyle("Arial", 8, 0xffffff);
          
            // makeChart2 returns the PNG bytes, which the MemoryStream wraps for the BitmapImage.
            MemoryStream mMem = new System.IO.MemoryStream(c.makeChart2(Chart.PNG));

            System.Windows.Media.Imaging.BitmapImage chartSource = new System.Windows.Media.Imaging.BitmapImage();
            chartSource.BeginInit();
            chartSource.StreamSource = mMem;
            chartSource.EndInit();
            // Freeze makes the bitmap immutable, so it can be used from other threads.
            chartSource.Freeze();
            this.image1.BeginInit();
            this.image1.Source = chartSource;
            this.image1.EndInit();
        }

        public System.Windows.Media.Imaging.BitmapImage GenPieChartBitmap(string path)
        {
            // Opens the file at path and fails if it does not exist. With CacheOption OnLoad the
            // image is fully decoded during EndInit, which is what allows the stream to be closed
            // straight after.
            FileStream imgFileStream = new FileStream(path, FileMode.Open);
            System.Windows.Media.Imaging.BitmapImage imgSource = new System.Windows.Media.Imaging.BitmapImage();
            imgSource.BeginInit();
            imgSource.StreamSource = imgFileStream;
            imgSource.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
            imgSource.EndInit();
            imgFileStream.Close();
            return imgSource;
        }

    }
}
