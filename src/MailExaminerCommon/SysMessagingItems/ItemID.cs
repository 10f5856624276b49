using System;

namespace TORTEZA.SysMessagingItems
{
    /// <summary>
    /// Identifies an item of a folder.
    /// </summary>
    [Serializable]
    public class ItemID
    {
        public FolderID m_objFolderID;
    }
}
