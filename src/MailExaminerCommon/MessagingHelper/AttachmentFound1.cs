namespace TORTEZA.MessagingHelper
{
    /// <summary>
    /// Raised by MailManipulator for each attachment of a mail.
    /// </summary>
    public delegate void AttachmentFound1(object p_objAttachment);
}
