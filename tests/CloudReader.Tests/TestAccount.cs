/*
 * Builds a temporary store of .eml files, serves it through ImapServer, hands out readers made by
 * CloudReaderFactory that point at localhost, and records every reader event into public lists for
 * the tests to assert on. The order of use is: construct, which writes the files and starts the
 * server; CreateReader; Scan; inspect the lists; Clear between scans; and Dispose, which stops the
 * server and deletes the temporary tree. The assembly attribute runs the tests one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ImapStandIn;
using TORTEZA.MailExaminerCommon;
using TORTEZA.Reader;
using TORTEZA.Reader.Reader2;
using TORTEZA.Reader.Reader2.ICloudReader;
using TORTEZA.SysMessagingItems;
using TORTEZA.WebMailReader;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CloudReader.Tests
{
    /// <summary>
    /// A Gmail-like account on the IMAP stand-in, and a host's view of what a reader reports for it.
    /// </summary>
    class TestAccount : IDisposable
    {
        public const string KEY = "{01B5D572-D8B6-4ae0-95A2-01AA812F54B4}";
        public const string USER = "bob@example.com";
        public const string PASSWORD = "secret";
        public const string ATTACHMENT_TEXT = "quarter,sales\nQ1,100\n";

        /// <summary>
        /// MailDir and Destination sit under one unique root, which Dispose removes as the parent
        /// of MailDir.
        /// </summary>
        public readonly string MailDir;
        public readonly string Destination;
        public ImapServer Server;
        /// <summary>
        /// These lists are filled by the handlers that Listen attaches, in the order the events
        /// fire, and only Clear empties them.
        /// </summary>
        public readonly List<Mailbox> Mailboxes = new List<Mailbox>();
        public readonly List<Folder> Folders = new List<Folder>();
        public readonly List<Mail> Mails = new List<Mail>();
        public readonly List<Attachment> Attachments = new List<Attachment>();
        public readonly List<int> Percentages = new List<int>();
        public readonly List<ClsFolderCompletion> Completions = new List<ClsFolderCompletion>();

        /// <summary>
        /// An account holding the given files (path under the store, content), or the standard three mails:
        /// INBOX a read mail of 2 Mar 2026 and an unread one of 10 Mar 2026 with an attachment, Work/2026 an unread one of 5 Feb 2026.
        /// </summary>
        public TestAccount(long p_lQuota = 0, params (string, string)[] p_arrFiles)
        {
            // The "N" format gives 32 hex digits without dashes, so each account gets a root of
            // its own.
            string l_strRoot = Path.Combine(Path.GetTempPath(), "cloudreader-" + Guid.NewGuid().ToString("N"));
            MailDir = Path.Combine(l_strRoot, "mail");
            Destination = Path.Combine(l_strRoot, "out");
            // Only Destination is created here; MailDir comes into being through the
            // CreateDirectory calls in AddFile.
            Directory.CreateDirectory(Destination);
            // With no files given, the three default mails described in the summary are used.
            if (p_arrFiles.Length == 0)
                p_arrFiles = new[]
                {
                    ("INBOX/01-hello.seen.eml", MailText("Hello Bob", "Mon, 2 Mar 2026 10:00:00 +0000", "Hi Bob.")),
                    ("INBOX/02-report.eml", ReportMail()),
                    ("Work/2026/01-plan.eml", MailText("Plan for 2026", "Thu, 5 Feb 2026 14:00:00 +0000", "The plan."))
                };
            foreach ((string l_strPath, string l_strText) in p_arrFiles)
                AddFile(l_strPath, l_strText);
            // Port 0 is requested here; CreateReader and Restart then read the actual port back
            // from Server.Port.
            Server = new ImapServer(USER, PASSWORD, MailDir, p_lQuota, 0);
        }

        public static string MailText(string p_strSubject, string p_strDate, string p_strBody)
        {
            // Headers end with CRLF, and an empty line separates them from the body, as a message
            // file needs.
            return "From: Alice <alice@example.com>\r\nTo: Bob <bob@example.com>\r\nSubject: " + p_strSubject + "\r\nDate: " + p_strDate + "\r\n\r\n" + p_strBody + "\r\n";
        }

        private static string ReportMail()
        {
            // A multipart message with boundary XYZ: a text part, then ATTACHMENT_TEXT as a base64
            // CSV attachment, then the closing --XYZ-- line.
            return "From: Carol <carol@example.com>\r\nTo: Bob <bob@example.com>\r\nSubject: Quarterly report\r\nDate: Tue, 10 Mar 2026 09:30:00 +0000\r\n"
                + "MIME-Version: 1.0\r\nContent-Type: multipart/mixed; boundary=\"XYZ\"\r\n\r\n--XYZ\r\nContent-Type: text/plain\r\n\r\nThe report is attached.\r\n"
                + "--XYZ\r\nContent-Type: text/csv; name=\"report.csv\"\r\nContent-Disposition: attachment; filename=\"report.csv\"\r\nContent-Transfer-Encoding: base64\r\n\r\n"
                + Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(ATTACHMENT_TEXT)) + "\r\n--XYZ--\r\n";
        }

        /// <summary>
        /// A path such as Work/2026/01-plan.eml becomes nested directories under MailDir, which a
        /// full scan reports as separate folders.
        /// </summary>
        public void AddFile(string p_strPath, string p_strText)
        {
            string l_strFile = Path.Combine(MailDir, p_strPath);
            Directory.CreateDirectory(Path.GetDirectoryName(l_strFile));
            File.WriteAllText(l_strFile, p_strText);
        }

        /// <summary>
        /// Start the server again on its port: the store is read anew from the files.
        /// </summary>
        public void Restart()
        {
            // The port is kept so readers built earlier still point at it. The new server gets
            // quota 0, whatever the constructor was given.
            int l_iPort = Server.Port;
            // The old server is disposed first so its port is free before the new one starts on
            // it.
            Server.Dispose();
            Server = new ImapServer(USER, PASSWORD, MailDir, 0, l_iPort);
        }

        /// <summary>
        /// A reader created by the factory as the host creates it, its events recorded here.
        /// </summary>
        public ICloudReader CreateReader(string p_strPassword = PASSWORD)
        {
            return Listen(NewReader(p_strPassword, Destination));
        }

        private ICloudReader NewReader(string p_strPassword, string p_strDestination)
        {
            CreateCloudParams l_objParams = new CreateCloudParams { HostName = "localhost", PortNumber = Server.Port, UserName = USER, Password = p_strPassword, m_strDestinationPath = p_strDestination };
            return new CloudReaderFactory().CreateInstance(l_objParams, KEY);
        }

        /// <summary>
        /// Returns the reader it was given, typed as the caller passed it. Each attachment is cast
        /// to Attachment, so an attachment of another type throws InvalidCastException.
        /// </summary>
        public T Listen<T>(T p_objReader) where T : IReader
        {
            p_objReader.eGetMailbox += Mailboxes.Add;
            p_objReader.eGetFolder += Folders.Add;
            p_objReader.eGetMail += Mails.Add;
            p_objReader.eGetAttachment += a => Attachments.Add((Attachment)a);
            p_objReader.eGetPercentage += Percentages.Add;
            p_objReader.eFolderItemsCompletion += Completions.Add;
            return p_objReader;
        }

        public void Clear()
        {
            Mailboxes.Clear();
            Folders.Clear();
            Mails.Clear();
            Attachments.Clear();
            Percentages.Clear();
            Completions.Clear();
        }

        /// <summary>
        /// Only the scan type is set; every other DownloadParams member keeps its default.
        /// </summary>
        public static DownloadParams Scan(ScanType p_objScanType = ScanType.FullScan)
        {
            return new DownloadParams { m_objScanType = p_objScanType };
        }

        /// <summary>
        /// The mails that a new reader finds on the server now, in every folder.
        /// </summary>
        public List<Mail> MailsOnServer()
        {
            List<Mail> l_lstMails = new List<Mail>();
            // This reader is not passed through Listen, so the account's lists stay untouched. Its
            // files go to a fresh subfolder, which keeps them out of the top-level .eml files that
            // the tests check in Destination.
            ICloudReader l_objReader = NewReader(PASSWORD, Path.Combine(Destination, "view-" + Guid.NewGuid().ToString("N")));
            l_objReader.eGetMail += l_lstMails.Add;
            // All Mail is included so every folder is read.
            l_objReader.Scan(new DownloadParams { IsDownloadAll_MAIL = true });
            return l_lstMails;
        }

        public static ErrorCode_Messages ResultOf(ICloudReader p_objReader)
        {
            string l_strMessage;
            // The message is discarded; only the code is returned, as an enum value.
            return (ErrorCode_Messages)p_objReader.GetLastErrorCode(out l_strMessage);
        }

        public void Dispose()
        {
            // The server is stopped before its folder is deleted. An IOException during deletion
            // is ignored, while other exceptions still propagate.
            Server.Dispose();
            try
            {
                Directory.Delete(Path.GetDirectoryName(MailDir), true);
            }
            catch (IOException)
            {
            }
        }
    }
}
