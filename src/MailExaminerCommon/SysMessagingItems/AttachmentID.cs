namespace TORTEZA.SysMessagingItems
{
    /// <summary>
    /// Identifies an attachment of an item.
    /// </summary>
    public class AttachmentID
    {
        public ItemID m_objItemID;
        public int m_iAttachmentIndex;

        public AttachmentID(ItemID p_objItemID, int p_iAttachmentIndex)
        {
            m_objItemID = p_objItemID;
            m_iAttachmentIndex = p_iAttachmentIndex;
        }
    }
}
