/*
 * Holds one backup set's settings: name, description, source directories and files, target
 * directory, and its file count and size, with the size kept both as text and as an unsigned
 * 64-bit number.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace BackupUtility
{
    [Serializable()]

    public class BackupSetInfo
    {
        public string BackupDescription { get; set; }

        public string BackupName { get; set; }
        public string BackupFilecnt { get; set; }
        public string BackupFilesize { get; set; }
        public UInt64 longBackupFilesize { get; set; }

        public List<string> BackupDirectories { get; set; }

        public List<string> BackupFiles { get; set; }

        public string BackupToDirectory { get; set; }

        public BackupSetInfo()
        {
            BackupDirectories = new List<string>();
            BackupFiles = new List<string>();
        }

    }

}
