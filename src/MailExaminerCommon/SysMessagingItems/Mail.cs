namespace TORTEZA.SysMessagingItems
{
    /// <summary>
    /// A mail found by a reader.
    /// </summary>
    public class Mail
    {
        public MailID m_objMailID;
        public string m_strEMLFilePath;
        public IPMClassType m_objIPMClassType;
        public string m_strFolderPath;
        public string Subject;
        public bool UnRead;
        public string MD5;
    }
}
