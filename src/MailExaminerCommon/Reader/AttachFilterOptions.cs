namespace TORTEZA.Reader
{
    /// <summary>
    /// Options that filter the attachments of a mail.
    /// </summary>
    public class AttachFilterOptions
    {
    }
}
