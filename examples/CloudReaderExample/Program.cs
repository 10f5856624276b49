/*
 * Runs one download of a mail account from the command line and saves a state file, so the next
 * run with the same path resumes it. Without that file it builds a reader from host, port, user
 * and password and runs a full scan. With it, the reader is rebuilt from the file plus the
 * password and resumed. Either way the reader's events are printed, then its last result and
 * skipped mails, and its state is saved.
 */
using System;
using System.IO;
using TORTEZA.MailExaminerCommon;
using TORTEZA.Reader;
using TORTEZA.Reader.Reader2;
using TORTEZA.Reader.Reader2.ICloudReader;
using TORTEZA.SysMessagingItems;
using TORTEZA.WebMailReader;

namespace CloudReaderExample
{
    /// <summary>
    /// A host of the cloud reader: scans an account, or resumes from a saved state, and prints what the reader reports.
    /// </summary>
    class Program
    {
        private const string READER_KEY = "{01B5D572-D8B6-4ae0-95A2-01AA812F54B4}";

        static int Main(string[] args)
        {
            // All six arguments are positional; any other count prints usage and exits with 2
            // before a reader is made.
            if (args.Length != 6)
            {
                Console.Error.WriteLine("usage: <host> <port> <user> <password> <destination folder> <state file>");
                return 2;
            }
            string l_strStateFile = args[5];
            CloudReaderFactory l_objFactory = new CloudReaderFactory();
            ICloudReader l_objReader;
            // With a state file, only its path and the password reach the factory; the host, port,
            // user and destination arguments go unused.
            if (File.Exists(l_strStateFile))
            {
                CreateParam l_objParams = new CreateParam();
                l_objParams.m_strDeSerialiseFilePath = l_strStateFile;
                l_objParams.Password = args[3];
                l_objReader = (ICloudReader)l_objFactory.CreateInstance(l_objParams, READER_KEY);
            }
            else
            {
                CreateCloudParams l_objParams = new CreateCloudParams();
                l_objParams.HostName = args[0];
                // A port that isn't a number makes int.Parse throw here, before the destination
                // folder is made.
                l_objParams.PortNumber = int.Parse(args[1]);
                l_objParams.UserName = args[2];
                l_objParams.Password = args[3];
                l_objParams.m_strDestinationPath = args[4];
                Directory.CreateDirectory(args[4]);
                l_objReader = l_objFactory.CreateInstance(l_objParams, READER_KEY);
            }
            if (l_objReader == null)
            {
                Console.Error.WriteLine("The reader could not be created.");
                return 1;
            }

            // Handlers are attached before Scan or Resume so that events raised during the run get
            // printed.
            l_objReader.eGetMailbox += m => Console.WriteLine("Mailbox: " + m.m_strMailboxName);
            l_objReader.eGetFolder += f => Console.WriteLine("Folder: " + f.m_strFolderName + "  " + f.m_folderPath);
            l_objReader.eGetMail += m => Console.WriteLine("Mail: " + m.Subject + (m.UnRead ? " (unread)" : " (read)") + "  " + m.m_strEMLFilePath);
            l_objReader.eGetAttachment += a => Console.WriteLine("Attachment: " + ((Attachment)a).m_strFileName);
            l_objReader.eGetPercentage += p => Console.WriteLine("Percentage: " + p);

            // Nothing writes the state file between the two checks, so this takes the same branch
            // as the create step.
            if (File.Exists(l_strStateFile))
            {
                Console.WriteLine("Resuming from " + l_strStateFile);
                l_objReader.Resume();
            }
            else
            {
                DownloadParams l_objScan = new DownloadParams();
                l_objScan.m_objScanType = ScanType.FullScan;
                l_objReader.Scan(l_objScan);
            }

            string l_strMessage;
            int l_iCode = l_objReader.GetLastErrorCode(out l_strMessage);
            // The cast prints the enum name, e.g. 1 prints DownloadCompleted; a code outside the
            // enum prints as its number.
            Console.WriteLine("Result: " + (ErrorCode_Messages)l_iCode + " (" + l_iCode + ")" + l_strMessage);
            foreach (Mail l_objSkipped in l_objReader.GetSkippedMailList())
                Console.WriteLine("Skipped: " + l_objSkipped.m_objMailID.GetUniqueID() + "  " + l_objSkipped.m_strEMLFilePath);
            // State is saved after every run, whatever the result, so rerunning with this path
            // resumes.
            l_objReader.Serialize(l_strStateFile);
            Console.WriteLine("State saved to " + l_strStateFile);
            return 0;
        }
    }
}
