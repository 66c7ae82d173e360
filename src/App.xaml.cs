using System.Windows;

namespace BackupUtility {
    
    /// <summary>
    /// App
    /// </summary>
    public partial class App : Application {
    }
}
