using TORTEZA.SysMessagingItems;

namespace TORTEZA.Reader
{
    /// <summary>
    /// Reported when the items of a folder have all been read.
    /// </summary>
    public class ClsFolderCompletion
    {
        /// <summary>
        /// Tests expect the same FolderID instance that was passed to GetFolderItems.
        /// </summary>
        public FolderID m_objFolderID;
        /// <summary>
        /// Unsigned, so an empty folder gives 0, never a negative count.
        /// </summary>
        public uint m_uiFolderItemsCnt;
    }
}
