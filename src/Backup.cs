using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml.Serialization;

namespace BackupUtility
{
    /// <summary>
    /// Keeps the backup tasks as XML files in _BS, counts their files, runs a backup and syncs a
    /// folder. The copies report their progress through the global counters and obey
    /// global.ispause and global.isbreak before each file.
    /// </summary>
    public class Backup
    {
        /// <summary>
        /// Relative, so it is the _BS folder that BackupMain creates in the current directory.
        /// </summary>
        const string BackupSetsDirectory = @"_BS";

        public List<BackupSetInfo> ListOfBackupSetInfo = new List<BackupSetInfo>();
        public int TotalFiles;
        public UInt64 TotalFilesSize;

        public void LoadBackupSets()
        {
            ListOfBackupSetInfo.Clear();
            XmlSerializer serializer = new XmlSerializer(typeof(BackupSetInfo));
            foreach (string file in Directory.GetFiles(BackupSetsDirectory, "*.xml"))
            {
                using (FileStream stream = File.OpenRead(file))
                {
                    ListOfBackupSetInfo.Add((BackupSetInfo)serializer.Deserialize(stream));
                }
            }
        }

        /// <summary>
        /// One file per task, named after BackupName, so saving an edited task replaces it.
        /// </summary>
        public void Update(BackupSetInfo info)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(BackupSetInfo));
            using (FileStream stream = File.Create(BackupSetFile(info.BackupName)))
            {
                serializer.Serialize(stream, info);
            }
        }

        public void Delete(string backupName)
        {
            File.Delete(BackupSetFile(backupName));
        }

        /// <summary>
        /// Counts from zero every file under each source folder, subfolders included, and each
        /// source file, into TotalFiles and TotalFilesSize.
        /// </summary>
        public void BackupFilescnt(BackupSetInfo info)
        {
            TotalFiles = 0;
            TotalFilesSize = 0;
            List<string> files = new List<string>(info.BackupFiles);
            foreach (string directory in info.BackupDirectories)
            {
                files.AddRange(Directory.GetFiles(directory, "*", SearchOption.AllDirectories));
            }
            foreach (string file in files)
            {
                TotalFiles++;
                TotalFilesSize += (UInt64)new FileInfo(file).Length;
            }
        }

        public BackupResponseInfo BackupFiles(BackupSetInfo info)
        {
            return CopyFiles(BackupCopies(info));
        }

        /// <summary>
        /// Into BackupToDirectory\BackupName: each source folder as a folder of its own name with
        /// its whole tree, each source file straight into it.
        /// </summary>
        IEnumerable<KeyValuePair<string, string>> BackupCopies(BackupSetInfo info)
        {
            string target = Path.Combine(info.BackupToDirectory, info.BackupName);
            foreach (string directory in info.BackupDirectories)
            {
                // Source folders end in a backslash, so it is trimmed to find their name.
                string folder = Path.Combine(target, Path.GetFileName(directory.TrimEnd('\\', Path.DirectorySeparatorChar)));
                foreach (string file in Directory.GetFiles(directory, "*", SearchOption.AllDirectories))
                {
                    yield return new KeyValuePair<string, string>(file, Path.Combine(folder, RelativePath(directory, file)));
                }
            }
            foreach (string file in info.BackupFiles)
            {
                yield return new KeyValuePair<string, string>(file, Path.Combine(target, Path.GetFileName(file)));
            }
        }

        /// <summary>
        /// Counts the files that SyncFiles will copy into global.SyncTotalFilescnt, and into
        /// BackupFilecnt and longBackupFilesize, which SyncProgress reads for the remaining time.
        /// </summary>
        public void SyncFilescnt(BackupSetInfo info)
        {
            List<string> files = FilesToSync(info);
            UInt64 size = 0;
            foreach (string file in files)
            {
                size += (UInt64)new FileInfo(file).Length;
            }
            global.SyncTotalFilescnt = (ulong)files.Count;
            info.BackupFilecnt = files.Count.ToString();
            info.longBackupFilesize = size;
        }

        public BackupResponseInfo SyncFiles(BackupSetInfo info)
        {
            return CopyFiles(SyncCopies(info));
        }

        IEnumerable<KeyValuePair<string, string>> SyncCopies(BackupSetInfo info)
        {
            foreach (string file in FilesToSync(info))
            {
                yield return new KeyValuePair<string, string>(file, SyncTarget(info, file));
            }
        }

        /// <summary>
        /// D2H (isSDsyncAll true) takes every file under the source. H2D takes only those missing
        /// at the destination or differing there in length or last write time.
        /// </summary>
        List<string> FilesToSync(BackupSetInfo info)
        {
            List<string> files = new List<string>();
            foreach (string file in Directory.GetFiles(info.BackupDirectories[0], "*", SearchOption.AllDirectories))
            {
                FileInfo source = new FileInfo(file);
                FileInfo target = new FileInfo(SyncTarget(info, file));
                if (global.isSDsyncAll || !target.Exists || target.Length != source.Length
                    || target.LastWriteTimeUtc != source.LastWriteTimeUtc)
                {
                    files.Add(file);
                }
            }
            return files;
        }

        string SyncTarget(BackupSetInfo info, string file)
        {
            return Path.Combine(info.BackupToDirectory, RelativePath(info.BackupDirectories[0], file));
        }

        /// <summary>
        /// Copies each source to its destination with the source's last write time, advancing the
        /// counters after each file. Before each file it waits while paused and stops, without
        /// failing, once Cancel has set isbreak. An error sets isfailed and gives its message.
        /// </summary>
        BackupResponseInfo CopyFiles(IEnumerable<KeyValuePair<string, string>> copies)
        {
            BackupResponseInfo response = new BackupResponseInfo();
            try
            {
                foreach (KeyValuePair<string, string> copy in copies)
                {
                    while (global.ispause)
                    {
                        Thread.Sleep(100);
                    }
                    if (global.isbreak)
                        return response;
                    Directory.CreateDirectory(Path.GetDirectoryName(copy.Value));
                    File.Copy(copy.Key, copy.Value, true);
                    File.SetLastWriteTimeUtc(copy.Value, File.GetLastWriteTimeUtc(copy.Key));
                    global.CurTotalFilescnt++;
                    global.TotalFilesSize += (ulong)new FileInfo(copy.Key).Length;
                }
                response.IsSuccess = true;
            }
            catch (Exception ex)
            {
                global.isfailed = true;
                response.Message = ex.Message;
            }
            return response;
        }

        /// <summary>
        /// The path of a file under root, relative to it; net48 has no Path.GetRelativePath.
        /// </summary>
        static string RelativePath(string root, string file)
        {
            return file.Substring(root.Length).TrimStart('\\', Path.DirectorySeparatorChar);
        }

        static string BackupSetFile(string backupName)
        {
            return Path.Combine(BackupSetsDirectory, backupName + ".xml");
        }
    }
}
