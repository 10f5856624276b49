using System;

namespace TORTEZA.SysMessagingItems
{
    /// <summary>
    /// Identifies a mail of a folder.
    /// </summary>
    [Serializable]
    public class MailID : ItemID
    {
        private const char SEPARATOR = '|';
        public string m_strMailID;

        public MailID(string p_strReaderID, string p_strMailboxID, string p_strFolderID, string p_strMailID)
        {
            m_objFolderID = new FolderID(p_strReaderID, p_strMailboxID, p_strFolderID, FolderType.EMAIL);
            m_strMailID = p_strMailID;
        }

        /// <summary>
        /// Unique id of the mail: reader, mailbox, folder and mail ids joined, each escaped so that it holds no separator.
        /// </summary>
        public string GetUniqueID()
        {
            // Escaping keeps '|' out of every part, so GetMailIDObject splits back into exactly
            // four. A null part comes back as an empty string.
            return string.Join(SEPARATOR, Array.ConvertAll(new[] { m_objFolderID.m_objMailboxId.m_strReaderID, m_objFolderID.m_objMailboxId.m_strMailboxID, m_objFolderID.m_strFolderID, m_strMailID }, p => Uri.EscapeDataString(p ?? string.Empty)));
        }

        /// <summary>
        /// The MailID whose unique id is given.
        /// </summary>
        public static MailID GetMailIDObject(string p_strUniqueID)
        {
            // Fewer than four parts throw IndexOutOfRangeException. Parts after the fourth are
            // ignored.
            string[] l_arrParts = Array.ConvertAll(p_strUniqueID.Split(SEPARATOR), p => Uri.UnescapeDataString(p));
            return new MailID(l_arrParts[0], l_arrParts[1], l_arrParts[2], l_arrParts[3]);
        }
    }
}
