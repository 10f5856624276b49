/*
 * Names a folder by id string and type inside a mailbox; the constructor builds a fresh MailboxID
 * from the reader and mailbox ids rather than taking one.
 */
using System;

namespace TORTEZA.SysMessagingItems
{
    /// <summary>
    /// Identifies a folder of a mailbox.
    /// </summary>
    [Serializable]
    public class FolderID
    {
        public MailboxID m_objMailboxId;
        public string m_strFolderID;
        public FolderType m_objFolderType;

        public FolderID(string p_strReaderID, string p_strMailboxID, string p_strFolderID, FolderType p_objFolderType)
        {
            m_objMailboxId = new MailboxID(p_strReaderID, p_strMailboxID);
            m_strFolderID = p_strFolderID;
            m_objFolderType = p_objFolderType;
        }
    }
}
