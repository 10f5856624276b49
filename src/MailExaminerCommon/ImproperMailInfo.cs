using System;
using TORTEZA.SysMessagingItems;

namespace TORTEZA.MailExaminerCommon
{
    /// <summary>
    /// A mail that failed to download, kept to retry or to report it.
    /// </summary>
    [Serializable]
    public class ImproperMailInfo
    {
        public string EMLPath;
        public string Subject;
        public string UID;
        public string FolderName;
        public FolderID FolderId;
        public string FolderPath;
    }
}
