/*
 * Serializable per-folder download state: the folder, its local folder name, last downloaded UID,
 * mail entries and skipped UIDs.
 */
using System;
using TORTEZA.SysMessagingItems;
using System.Collections.Generic;

namespace TORTEZA.WebMailReader
{
    [Serializable]
    class FolderContainEntry
    {
        public Folder foder;
        public string DownloadFolderName;
        public string LastDownloadedUID;
        public Dictionary<string, MailEntry> MailList;
        public List<string> SkippedUids;

        public FolderContainEntry()
        {
            // MailList is not created here and stays null until assigned.
            SkippedUids = new List<string>();
        }
        
    }
}
