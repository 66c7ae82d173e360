/*
 * Static state shared by the windows and the copy thread: language, sync mode, per-step arrays,
 * byte and file counters the progress window polls, and the pause, cancel and failure flags. Every
 * field starts at its default value until code sets it.
 */
using System.Windows;
namespace BackupUtility
{
    class global
    {
         public static bool isstep3final;
         public static bool isstep2final;
        // Step 1 interface setting
        public static string[] worklabel = new string[10];
        public static string[] description = new string[10];
        public static string[] backuplist = new string[1024];
        public static string[] backuppath = new string[10];
        public static string[] backupfilecnt = new string[10];
        public static string[] backupfilesize = new string[10];
        public static bool isloadfile;
        public static ulong TotalFilesSize;
        public static ulong CurTotalFilescnt;
        public static bool ispause;
        public static string langue;
        public static bool isSDsyncAll;
        public static bool isbreak;
        public static bool isfailed;
        public static ulong SyncTotalFilescnt;
        public static bool isstart;

    }
}
