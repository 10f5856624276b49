namespace TORTEZA.SysMessagingItems
{
    // Item kinds that the cloud mail reader does not support: its methods for them throw NotSupportedException.
    public class AppointmentItem { }
    public class AppointmentID { }
    public class ContactItem { }
    public class ContactID { }
    public class DistListItem { }
    public class DistributionListID { }
    public class JournalItem { }
    public class JournalID { }
    public class NoteItem { }
    public class NoteID { }
    public class TaskItem { }
    public class TaskID { }
}
