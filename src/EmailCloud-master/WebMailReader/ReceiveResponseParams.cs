using System.Net.Security;

namespace TORTEZA.WebMailReader
{
    /// <summary>
    /// An IMAP command to send, the stream to send it on, and what its reply gave.
    /// </summary>
    class ReceiveResponseParams
    {
        public string command;
        public SslStream ssl;
        public bool bAppendDataTofile;
        public string fileName;
        public bool result = true;
        public bool isMailProper = true;
        public bool isForceFullyCloseConnection;
        public bool RetryDownloading;
        public bool chkforOK_MSG;
        public string DownloadingString;
    }
}
