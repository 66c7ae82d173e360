/*
 * Runs Backup against real files in a fresh temporary folder that each test makes its current
 * directory, so the relative _BS folder resolves inside it. The constructor resets the static
 * global counters and flags that the tests read, and Dispose restores the previous directory and
 * deletes the folder. Two helpers build a backup task with one folder and one file source, and a
 * sync task from host to device. The tests check saving and loading tasks, counting, copying, sync
 * selection, cancel, failure and pause.
 */
using System;
using System.IO;
using System.Threading;
using BackupUtility;
using Xunit;

// The tests share the static global fields and the current directory.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BackupUtility.Tests
{
    public class BackupTests : IDisposable
    {
        readonly string root;
        readonly string previousDirectory;
        readonly Backup backup = new Backup();

        public BackupTests()
        {
            // A new GUID per test instance keeps each test's files apart from those of earlier
            // tests and runs.
            root = Path.Combine(Path.GetTempPath(), "BackupTests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "_BS"));
            previousDirectory = Directory.GetCurrentDirectory();
            // Backup saves and loads tasks under the relative _BS path, so the current directory
            // must point at root before any task is saved or loaded.
            Directory.SetCurrentDirectory(root);
            // As the progress windows leave them at the start of a run.
            global.CurTotalFilescnt = 0;
            global.TotalFilesSize = 0;
            global.ispause = false;
            global.isbreak = false;
            global.isfailed = false;
            // With this true, FilesToSync takes every source file; the H2D test clears it itself
            // before the run it checks.
            global.isSDsyncAll = true;
        }

        public void Dispose()
        {
            // Restored before the delete, so root is no longer the current directory when it is
            // removed.
            Directory.SetCurrentDirectory(previousDirectory);
            Directory.Delete(root, true);
        }

        string WriteFile(string relativePath, string text)
        {
            string path = Path.Combine(root, relativePath);
            // Creates any missing parent folders, so nested paths such as src\Docs\Sub can be
            // written in one call.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// A task with a folder entry (ending in a separator, as the wizard keeps them) holding a
        /// nested file, and a single file entry: 3 files of 5 + 6 + 4 bytes.
        /// </summary>
        BackupSetInfo SourceTask()
        {
            WriteFile(Path.Combine("src", "Docs", "a.txt"), "alpha");
            WriteFile(Path.Combine("src", "Docs", "Sub", "b.txt"), "bravo!");
            BackupSetInfo info = new BackupSetInfo();
            info.BackupName = "Daily";
            info.BackupToDirectory = Path.Combine(root, "dest");
            // The trailing separator is trimmed in BackupCopies to name the target folder Docs,
            // while RelativePath strips the whole string so b.txt lands in Docs\Sub.
            info.BackupDirectories.Add(Path.Combine(root, "src", "Docs") + Path.DirectorySeparatorChar);
            info.BackupFiles.Add(WriteFile(Path.Combine("src", "c.txt"), "char"));
            return info;
        }

        BackupSetInfo SyncTask()
        {
            BackupSetInfo info = new BackupSetInfo();
            info.BackupToDirectory = Path.Combine(root, "device");
            info.BackupDirectories.Add(Path.Combine(root, "host"));
            return info;
        }

        [Fact]
        public void TasksAreSavedListedReplacedAndDeleted()
        {
            BackupSetInfo info = SourceTask();
            info.BackupDescription = "first";
            backup.Update(info);
            info.BackupDescription = "edited";
            // The same BackupName writes the same Daily.xml, so this replaces the first save
            // instead of adding a task.
            backup.Update(info);
            BackupSetInfo other = new BackupSetInfo();
            other.BackupName = "Weekly";
            backup.Update(other);

            backup.LoadBackupSets();
            // Loading twice still gives 2 tasks, because LoadBackupSets clears the list first.
            backup.LoadBackupSets();

            Assert.Equal(2, backup.ListOfBackupSetInfo.Count);
            BackupSetInfo daily = backup.ListOfBackupSetInfo.Find(s => s.BackupName == "Daily");
            Assert.Equal("edited", daily.BackupDescription);
            // The lists are compared item by item, which shows both lists survive the XML round
            // trip.
            Assert.Equal(info.BackupDirectories, daily.BackupDirectories);
            Assert.Equal(info.BackupFiles, daily.BackupFiles);

            backup.Delete("Daily");
            // After the file is deleted, a reload finds only Weekly.xml.
            backup.LoadBackupSets();

            BackupSetInfo left = Assert.Single(backup.ListOfBackupSetInfo);
            Assert.Equal("Weekly", left.BackupName);
        }

        [Fact]
        public void CountingTakesNestedFilesAndSourceFilesFromZero()
        {
            BackupSetInfo info = SourceTask();

            backup.BackupFilescnt(info);
            // A second count gives the same totals because BackupFilescnt resets them: 3 files and
            // 5 + 6 + 4 = 15 bytes.
            backup.BackupFilescnt(info);

            Assert.Equal(3, backup.TotalFiles);
            Assert.Equal(15UL, backup.TotalFilesSize);
        }

        [Fact]
        public void BackupCopiesFoldersWithTheirTreeAndFilesIntoTheTaskFolder()
        {
            BackupSetInfo info = SourceTask();
            string target = Path.Combine(root, "dest", "Daily");
            Directory.CreateDirectory(target);
            // File.Copy runs with overwrite on, so this older c.txt is replaced rather than
            // failing the run.
            File.WriteAllText(Path.Combine(target, "c.txt"), "an older copy");

            BackupResponseInfo response = backup.BackupFiles(info);

            Assert.True(response.IsSuccess);
            Assert.Equal("alpha", File.ReadAllText(Path.Combine(target, "Docs", "a.txt")));
            Assert.Equal("bravo!", File.ReadAllText(Path.Combine(target, "Docs", "Sub", "b.txt")));
            Assert.Equal("char", File.ReadAllText(Path.Combine(target, "c.txt")));
            // CopyFiles advances the global counters once per copied file, giving 3 files and 15
            // bytes.
            Assert.Equal(3UL, global.CurTotalFilescnt);
            Assert.Equal(15UL, global.TotalFilesSize);
        }

        [Fact]
        public void D2HSyncCopiesEveryFile()
        {
            BackupSetInfo info = SyncTask();
            WriteFile(Path.Combine("host", "a.txt"), "alpha");
            WriteFile(Path.Combine("host", "Sub", "b.txt"), "bravo!");
            WriteFile(Path.Combine("device", "a.txt"), "alpha");
            // Same content and write time on the device, so H2D would skip a.txt; with isSDsyncAll
            // true it is still counted, giving 2 files of 5 + 6 = 11 bytes.
            File.SetLastWriteTimeUtc(Path.Combine(root, "device", "a.txt"), File.GetLastWriteTimeUtc(Path.Combine(root, "host", "a.txt")));

            backup.SyncFilescnt(info);
            BackupResponseInfo response = backup.SyncFiles(info);

            Assert.True(response.IsSuccess);
            Assert.Equal(2UL, global.SyncTotalFilescnt);
            Assert.Equal("2", info.BackupFilecnt);
            Assert.Equal(11UL, info.longBackupFilesize);
            Assert.Equal("bravo!", File.ReadAllText(Path.Combine(root, "device", "Sub", "b.txt")));
            Assert.Equal(2UL, global.CurTotalFilescnt);
        }

        [Fact]
        public void H2DSyncSkipsUnchangedFilesAndCopiesChangedOnes()
        {
            BackupSetInfo info = SyncTask();
            string unchanged = WriteFile(Path.Combine("host", "a.txt"), "alpha");
            string changed = WriteFile(Path.Combine("host", "Sub", "b.txt"), "bravo!");
            // This first sync still runs with isSDsyncAll true, so it puts both files on the
            // device with the host's write times.
            backup.SyncFiles(info);
            File.WriteAllText(changed, "bravo, again");
            // b.txt now differs from the device copy in length (12) and write time, so H2D selects
            // it.
            File.SetLastWriteTimeUtc(changed, File.GetLastWriteTimeUtc(unchanged).AddMinutes(1));
            File.WriteAllText(Path.Combine(root, "device", "a.txt"), "ALPHA");
            // The device a.txt differs in content but matches in length (5) and write time, so H2D
            // skips it and ALPHA stays, since only length and time are compared.
            File.SetLastWriteTimeUtc(Path.Combine(root, "device", "a.txt"), File.GetLastWriteTimeUtc(unchanged));
            global.isSDsyncAll = false;
            // Reset so the count below reflects only the second sync.
            global.CurTotalFilescnt = 0;

            backup.SyncFilescnt(info);
            BackupResponseInfo response = backup.SyncFiles(info);

            Assert.True(response.IsSuccess);
            Assert.Equal(1UL, global.SyncTotalFilescnt);
            Assert.Equal(12UL, info.longBackupFilesize);
            Assert.Equal(1UL, global.CurTotalFilescnt);
            Assert.Equal("bravo, again", File.ReadAllText(Path.Combine(root, "device", "Sub", "b.txt")));
            Assert.Equal("ALPHA", File.ReadAllText(Path.Combine(root, "device", "a.txt")));
        }

        [Fact]
        public void CancelStopsBeforeCopyingWithoutFailing()
        {
            // Set before the first file, so CopyFiles returns before creating any folder:
            // IsSuccess stays false and isfailed untouched.
            global.isbreak = true;

            BackupResponseInfo response = backup.BackupFiles(SourceTask());

            Assert.False(response.IsSuccess);
            Assert.False(global.isfailed);
            Assert.False(Directory.Exists(Path.Combine(root, "dest")));
            Assert.Equal(0UL, global.CurTotalFilescnt);
        }

        [Fact]
        public void AMissingSourceFailsTheBackupAndTheSync()
        {
            BackupSetInfo info = SourceTask();
            // The folder files are yielded first and copied; File.Copy of this missing file then
            // throws, and CopyFiles catches it.
            File.Delete(info.BackupFiles[0]);

            BackupResponseInfo response = backup.BackupFiles(info);

            Assert.False(response.IsSuccess);
            Assert.True(global.isfailed);
            Assert.NotEqual(string.Empty, response.Message);

            global.isfailed = false;
            // The host folder does not exist; SyncCopies is lazy, so FilesToSync runs, and its
            // GetFiles throws, inside CopyFiles' try block.
            BackupResponseInfo syncResponse = backup.SyncFiles(SyncTask());

            Assert.False(syncResponse.IsSuccess);
            Assert.True(global.isfailed);
        }

        [Fact]
        public void PauseHoldsTheCopyUntilCleared()
        {
            BackupSetInfo info = SourceTask();
            global.ispause = true;
            BackupResponseInfo response = null;
            // The copy runs on its own thread so this thread can watch it wait while paused.
            Thread copy = new Thread(() => response = backup.BackupFiles(info));
            copy.Start();

            // CopyFiles polls ispause every 100 ms before its first file, so after 500 ms nothing
            // has been copied.
            Thread.Sleep(500);
            Assert.Equal(0UL, global.CurTotalFilescnt);
            Assert.True(copy.IsAlive);

            global.ispause = false;
            // Join returns true only if the thread ends within 10 seconds of clearing the pause.
            Assert.True(copy.Join(10000));
            Assert.True(response.IsSuccess);
            Assert.Equal(3UL, global.CurTotalFilescnt);
        }
    }
}
