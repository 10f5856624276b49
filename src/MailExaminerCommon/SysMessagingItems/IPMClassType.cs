namespace TORTEZA.SysMessagingItems
{
    /// <summary>
    /// Message class of an item.
    /// </summary>
    public enum IPMClassType
    {
        Email
    }
}
