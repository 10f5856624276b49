/*
 * Twelve string constants, one per month in calendar order, each the three-letter English
 * abbreviation; the class is static, so they are read by name and never instantiated.
 */
namespace TORTEZA.WebMailReader
{
    /// <summary>
    /// Month names as IMAP SEARCH dates write them.
    /// </summary>
    static class CloudMessage
    {
        public const string January = "Jan";
        public const string February = "Feb";
        public const string March = "Mar";
        public const string April = "Apr";
        public const string May = "May";
        public const string June = "Jun";
        public const string July = "Jul";
        public const string August = "Aug";
        public const string September = "Sep";
        public const string October = "Oct";
        public const string November = "Nov";
        public const string December = "Dec";
    }
}
