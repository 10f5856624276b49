namespace TORTEZA.SysMessagingItems
{
    /// <summary>
    /// Kind of items a folder holds.
    /// </summary>
    public enum FolderType
    {
        EMAIL
    }
}
