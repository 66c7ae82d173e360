using System;
using System.Globalization;
using System.Threading;
using System.Windows;

namespace BackupUtility
{
    /// <summary>
    /// Switches the language: the thread's culture, the saved setting that SetLangueItem reads at
    /// the next start, and the string dictionary that every window's FindResource reads.
    /// </summary>
    public class CulturesHelper
    {
        public static void ChangeCulture(CultureInfo culture)
        {
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
            Properties.Settings.Default.DefaultCulture = culture;
            Properties.Settings.Default.Save();

            // English is the default dictionary, without a culture in its name.
            string name = culture.Name == "en-US" ? "StringResources.xaml" : "StringResources." + culture.Name + ".xaml";
            ResourceDictionary dictionary = new ResourceDictionary();
            dictionary.Source = new Uri("pack://application:,,,/Resources/" + name);
            Application.Current.Resources.MergedDictionaries.Clear();
            Application.Current.Resources.MergedDictionaries.Add(dictionary);
        }
    }
}
