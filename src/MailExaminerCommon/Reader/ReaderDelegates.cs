/*
 * IReader's six events use the first six of these signatures, in order; attachments and documents
 * arrive as object, so handlers must cast them, while mailboxes, folders, mails, completion
 * records and the other item kinds come typed.
 */
using TORTEZA.SysMessagingItems;

namespace TORTEZA.Reader
{
    // Events that a reader raises while it reads a source.
    public delegate void MailboxFound(Mailbox p_objMailbox);
    public delegate void FolderFound(Folder p_objFolder);
    public delegate void MailFound(Mail p_objMail);
    public delegate void AttachmentFound(object p_objAttachment);
    public delegate void UpdatePercentage(int p_iPercentage);
    public delegate void FolderItemsCompletion(ClsFolderCompletion p_objFolderCompletion);
    public delegate void MailboxCompletion(MailboxID p_objMailboxID);
    public delegate void DocumentFound(object p_objDocument);
    public delegate void DocumentFailure(object p_objDocument);
    public delegate void CalendarFound(AppointmentItem p_objAppointment);
    public delegate void ContactFound(ContactItem p_objContact);
    public delegate void DistributionListFound(DistListItem p_objDistList);
    public delegate void JournalFound(JournalItem p_objJournal);
    public delegate void NoteFound(NoteItem p_objNote);
    public delegate void TaskFound(TaskItem p_objTask);
}
