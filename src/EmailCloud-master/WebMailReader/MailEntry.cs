/*
 * Serializable per-mail record: UID, EML file name, download and server-deletion flags.
 */
using System;

namespace TORTEZA.WebMailReader
{
    [Serializable]
    class MailEntry
    {
        public string EmlFileName;
        public bool IsproperDownloaded;
        public bool IsDeletedFromServer;
        public string Mail_Uid;
    }
}
