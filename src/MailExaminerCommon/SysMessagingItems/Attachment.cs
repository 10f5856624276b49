namespace TORTEZA.SysMessagingItems
{
    /// <summary>
    /// An attachment of an item; m_strFilePath is the saved file, where it was saved.
    /// </summary>
    public class Attachment
    {
        public AttachmentID m_objAttachmentID;
        public string m_strFileName;
        public string m_strFilePath;
    }
}
