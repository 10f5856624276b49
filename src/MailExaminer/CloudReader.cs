/*
 * Downloads mail from an IMAP server over TLS into local .eml files and hands each parsed message,
 * folder and attachment to listeners through events. A scan logs in, lists folders, registers each
 * in folderList under an MD5 of its lower-cased path, then fetches folders' UIDs and bodies;
 * receiveResponse writes one raw command tagged "$" and GetDownloadedString reads until a tagged
 * reply. Failed messages collect in InvalidMailList for later retries. Serialize and the restoring
 * constructor carry folderList, per-folder last UIDs and options between runs so Resume can
 * continue. StopProcess sets bStopProcess and waits on StopingEvent while m_RunningJobsCount is
 * above zero.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using System.Net.Sockets;
using System.IO;
using System.Text.RegularExpressions;
using System.Net.Security;
using Logger;
using TORTEZA.Reader;
using TORTEZA.Reader.Reader2;
using TORTEZA.SysMessagingItems;
using Chilkat;
using TORTEZA.MessagingHelper;
using TORTEZA.MailExaminerCommon;
using System.Threading;
using System.Configuration;
using System.Security.Cryptography;
using System.Text;
using System.Net;
using System.Net.NetworkInformation;
using TORTEZA.Reader.Reader2.ICloudReader;

namespace TORTEZA.WebMailReader
{
    /// <summary>
    /// One instance serves one account and owns one connection at a time. CreateTcpClient replaces
    /// tcpClient, and closeTCPConnection sets it to null, so network steps first check
    /// tcpClient.Connected or reconnect through ReconnectAndLogin. Two downloads started together
    /// on the same instance would close each other's socket.
    /// </summary>
    public class CloudMailReader : ICloudReader
    {
        #region Data Members

        /// <summary>
        /// Static, so every reader instance in the process writes to the same log.
        /// </summary>
        public static ExceptionLogger m_objLogFile = new ExceptionLogger("CloudReader");
        public string CLASS_NAME = "CloudMailReader";
        /// <summary>
        /// Messages that failed to download or parse, keyed by the GetUniqueID() of their MailID.
        /// Each value keeps the UID, the quoted folder name, the FolderID and the .eml path needed
        /// to fetch the message again. DownloadFolderMails adds and removes entries,
        /// GetSkippedMailList reports what still fails, and Serialize carries the map to the next
        /// run.
        /// </summary>
        public Dictionary<string, ImproperMailInfo> InvalidMailList;
        string m_sUserName = string.Empty;
        /// <summary>
        /// Held only in memory: Serialize writes an empty string in its slot, so a restored reader
        /// needs the password from its caller.
        /// </summary>
        string m_sPassword = string.Empty;
        /// <summary>
        /// Host and port for every TcpClient. The host name is also the target name
        /// AuthenticateAsClient checks the server certificate against during the handshake.
        /// </summary>
        string hostName = string.Empty;
        /// <summary>
        /// Directory for downloaded .eml files. DownloadFolderMails names each file after the
        /// ReaderID, FolderID and UID, and the m_strDestFolderPath property reads and writes this
        /// same field.
        /// </summary>
        string DestinationPath;
        /// <summary>
        /// The single live socket. CreateTcpClient closes and replaces it, closeTCPConnection
        /// leaves it null, and receiveResponse refuses to write when it is not connected.
        /// </summary>
        TcpClient tcpClient;
        int PortNumber;
        Mailbox m_objMailbox;
        /// <summary>
        /// Registered folders, keyed by the 32-character MD5 hex of the lower-cased IMAP path,
        /// which also serves as the FolderID string. Each entry carries the quoted name used in
        /// SELECT, the last UID processed, the UIDs given up on, and a MailList of downloaded
        /// messages that deletion and later GetMail calls read.
        /// </summary>
        Dictionary<string, FolderContainEntry> folderList;
        /// <summary>
        /// Options for the current run, set by Scan or StartDownloadingMails or read back by
        /// DeSerialize. DownloadSelectedFolderMails overwrites its filter, throttle, header and
        /// deletion fields from CloudGetParams. Most download steps read it without a null check,
        /// so it must be set before any download or folder-item call.
        /// </summary>
        DownloadParams downLoadParams;
        /// <summary>
        /// Set only by StopProcess and cleared only by Reset. Loops and network helpers test it
        /// before each step and return or break early, leaving partial results.
        /// </summary>
        bool bStopProcess = false;
        /// <summary>
        /// Created by StopProcess just before bStopProcess becomes true, so the guarded
        /// StopingEvent.Set() calls elsewhere do not see it null once the flag is set.
        /// </summary>
        ManualResetEvent StopingEvent;
        /// <summary>
        /// Number of long-running calls in flight. It is changed only through Interlocked, so
        /// StopProcess can read it from another thread.
        /// </summary>
        int m_RunningJobsCount = 0;
        /// <summary>
        /// Progress reached so far, from 0 to 100. Serialize saves it so Resume can spread only the
        /// remaining share over the folders.
        /// </summary>
        int LastPercentage = 0;
        /// <summary>
        /// True sets the socket ReceiveTimeout to int.MaxValue; false uses RECEIVE_TIMEOUT
        /// milliseconds. ReadConfigValue sets it from the IsUseMAXValueForReadTimeout app setting.
        /// </summary>
        bool isUse_Max_Value = true;
        /// <summary>
        /// Bytes-per-second cap that GetDownloadedString uses when throttling is on without time
        /// slots; CalcualteThrottling computes it.
        /// </summary>
        int ThrottleValue;
        /// <summary>
        /// Time-slot caps built by GenerateThrottleList; GetThrottleValue picks the first slot
        /// whose start and end enclose the current time.
        /// </summary>
        List<ThrottleEntry> ThrottleValueList;
        /// <summary>
        /// Gate for all throttling: when it is false, GetDownloadedString reads at full speed
        /// whatever ThrottleValue holds.
        /// </summary>
        bool bIsApplyThrottling = false;
        int MAX_PERCENTAGE = 100;
        /// <summary>
        /// Fallback rate used when no rate is given. Unlike an explicit kbps value, it is
        /// multiplied by 1024 without first being divided by 8. The ThrottlingValue app setting
        /// replaces it.
        /// </summary>
        long DEFAULT_KBPS = 5120;
        float DEFAULT_PERCENT = 100;
        /// <summary>
        /// Counts zero-byte reads across every response, not per command. GetDownloadedString
        /// resets it only when it reaches DETECT_BAD_DATA_ATTEMPT_COUNT, and then marks the current
        /// mail improper.
        /// </summary>
        int m_NumberOf_Zero_Bytes_occur = 0;
        /// <summary>
        /// Milliseconds. Used as the socket ReceiveTimeout only when isUse_Max_Value is false; the
        /// ReceiveTimeOut app setting replaces it.
        /// </summary>
        int RECEIVE_TIMEOUT = 2000;
        int DETECT_BAD_DATA_ATTEMPT_COUNT = 3;
        /// <summary>
        /// Shared bound for the reconnect, reselect, fetch and TLS-retry loops throughout the
        /// class.
        /// </summary>
        int RETRY_DOWNLOADING_COUNT = 3;
        /// <summary>
        /// Outcome reported by GetLastErrorCode. Entry points set it to Other first, and their
        /// finally blocks turn an untouched Other into DownloadCompleted. Lower methods overwrite
        /// it with LoginFailed, NetConnectionDisconnected, NetworkNorAvaliable or
        /// DownloadingStopExplicitly.
        /// </summary>
        ErrorCode_Messages LastErrorCode;
        /// <summary>
        /// When true, GetUIDList starts the SINCE search one day before the From date; the
        /// UseOneDayBeforeFromDate app setting sets it.
        /// </summary>
        bool isUseOneDayBefore_FromDate = false;
        /// <summary>
        /// Lets GetUIDList call itself once after an empty or unexpected reply; DownloadFolderMails
        /// clears it before each list request.
        /// </summary>
        bool UidList_Retried = false;
        /// <summary>
        /// Connection kept open by DownloadSelectedFolderMails after a successful login.
        /// GetSkippedMailList, DeleteServerMails and LOGOUT reuse it, and only LOGOUT closes it and
        /// sets it to null.
        /// </summary>
        SslStream sslGlobalStream;
        int m_GetUidRetryCount = 0;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor for CloudMailReader Class. It initializes the object of CloudMailReader Class with the parameters provided in the input. 
        /// </summary>
        /// <param name="p_oParams">Parameters for initializing the object of CloudMailReader Class.</param>
        /// <param name="p_strkey">Key to generate the instance of CloudMailReader</param>
        public CloudMailReader(CreateCloudParams p_oParams, string p_strkey)
        {
            // The key must equal the fixed literal. Null or empty throws ArgumentNullException,
            // and any other value throws a plain Exception before any field is set.
            if (string.IsNullOrEmpty(p_strkey))
            {
                throw new ArgumentNullException(p_strkey);
            }
            else if (!"{01B5D572-D8B6-4ae0-95A2-01AA812F54B4}".Equals(p_strkey))
            {
                throw new Exception();
            }
            // Host, user name and password must be non-empty; the port is taken as given without a
            // range check.
            if (string.IsNullOrEmpty(p_oParams.HostName))
            {
                throw new ArgumentNullException(p_oParams.HostName);
            }
            if (string.IsNullOrEmpty(p_oParams.UserName))
            {
                throw new ArgumentNullException(p_oParams.UserName);
            }
            if (string.IsNullOrEmpty(p_oParams.Password))
            {
                throw new ArgumentNullException(p_oParams.Password);
            }

            // Fresh empty maps mean a new reader has no folders or failed mails until
            // StartDownloadingMails registers them.
            folderList = new Dictionary<string, FolderContainEntry>();
            InvalidMailList = new Dictionary<string, ImproperMailInfo>();
            m_sUserName = p_oParams.UserName;
            m_sPassword = p_oParams.Password;
            hostName = p_oParams.HostName;
            PortNumber = p_oParams.PortNumber;
            DestinationPath = p_oParams.m_strDestinationPath;
            // Runs last because it needs m_sUserName and m_sPassword already set to build the
            // mailbox.
            GenerateReaderAndMailboxId();
        }

        /// <summary>
        /// Constructor for Cloud Reader Class. It initializes the object of CloudMailReader Class with the parameters provided in the input. 
        /// </summary>
        /// <param name="p_oParams">Parameters for initializing the object of CloudMailReader Class.</param>
        /// <param name="p_strkey">Key to generate the instance of CloudMailReader</param>
        public CloudMailReader(CreateParam p_oParams, string p_strkey)
        {
            // Same key rule as the other constructor; this one rebuilds a reader from a file
            // written by Serialize.
            if (string.IsNullOrEmpty(p_strkey))
            {
                throw new ArgumentNullException(p_strkey);
            }
            else if (!"{01B5D572-D8B6-4ae0-95A2-01AA812F54B4}".Equals(p_strkey))
            {
                throw new Exception();
            }
            if (string.IsNullOrEmpty(p_oParams.m_strDeSerialiseFilePath))
            {
                throw new ArgumentNullException(p_oParams.m_strDeSerialiseFilePath);
            }

            //DeSerialize: the saved state holds no password, the host gives it
            m_sPassword = p_oParams.Password;
            // The password must be assigned before DeSerialize runs: DeSerialize keeps a non-empty
            // m_sPassword and falls back to the stored value only when the field is empty.
            // DestinationPath is still unset here, so the path from the file is used. A missing or
            // unreadable file throws ArgumentException.
            if (!DeSerialize(p_oParams.m_strDeSerialiseFilePath))
            {
                throw new ArgumentException(p_oParams.m_strDeSerialiseFilePath);
            }

            //assign the todls properties

            p_oParams.m_strDestinationPath = DestinationPath;
            // Writes the restored destination and user back onto the caller's parameter object, so
            // the host sees what the file contained.
            p_oParams.UserName = m_sUserName;

            // Both properties wrap DestinationPath and m_sUserName, so these two lines store the
            // values those fields already hold.
            m_strDestFolderPath = DestinationPath;
            m_strSrcFilePath = m_sUserName;
        }

        /// <summary>
        /// Generate mailbox specific unique id for each cloud account. 
        /// </summary>
        private void GenerateReaderAndMailboxId()
        {
            // A new GUID on every construction; only DeSerialize brings back an earlier one.
            m_ReaderGuid = Guid.NewGuid();
            if (string.IsNullOrEmpty(m_sUserName)) return;
            if (string.IsNullOrEmpty(m_sPassword)) return;
            // The mailbox ID pairs the reader GUID with a second random GUID. Folder and mail IDs
            // from this instance therefore differ from those of any other new instance for the
            // same account.
            MailboxID mailboxId = new MailboxID(m_ReaderGuid.ToString(), Guid.NewGuid().ToString());
            m_objMailbox = new Mailbox(mailboxId, m_sUserName);
        }

        #endregion Constructors

        #region Public Methods
        /// <summary>
        /// Retry downloading the skipped mail.
        /// </summary>
        /// <returns></returns>
        public ArrayList GetSkippedMailList()
        {
            // Returns null only when InvalidMailList is null; otherwise it returns a list holding
            // a placeholder Mail for each entry that still fails. Entries that download on retry
            // are raised through eGetMail but stay in InvalidMailList.
            ArrayList skippedMailList = null;

            ImproperMailInfo imc = null;
            Mail mail = null;
            if (InvalidMailList != null)
            {
                skippedMailList = new ArrayList();
                foreach (var item in InvalidMailList)
                {
                    m_objLogFile.LogInformation("Retry downloading :: " + item.Key);
                    try
                    {

                        mail = new Mail();
                        imc = item.Value;
                        if (imc != null && !string.IsNullOrEmpty(imc.UID) && !string.IsNullOrEmpty(imc.FolderName))
                        {
                            ReceiveResponseParams recvResult = null;
                            // Up to RETRY_DOWNLOADING_COUNT (3) fetch attempts, stopping at the
                            // first that is both successful and proper; retryDownloading
                            // reconnects when the shared stream is unusable.
                            for (int kLoop = 0; kLoop < RETRY_DOWNLOADING_COUNT; kLoop++)
                            {
                                // Passes sslGlobalStream by reference, so a reconnect inside
                                // retryDownloading replaces the shared stream for later entries
                                // and for LOGOUT.
                                recvResult = retryDownloading(imc.UID, imc.FolderName, imc.EMLPath, ref sslGlobalStream);
                                if (recvResult != null && recvResult.result && recvResult.isMailProper) break;
                            }
                            if (recvResult != null && recvResult.result && recvResult.isMailProper)
                            {
                                MailManipulator mailProcess = new MailManipulator();
                                mailProcess.eGetAttachment += new AttachmentFound1(m_objMailManipulator_eGetAttachment);
                                mailProcess.m_objMail = new Mail();

                                // Retried mail is always marked read: UID "42" becomes "42-1", and
                                // ProcessDownloadedMail later reads the "1" back as UnRead =
                                // false.
                                string strEmailUniqueId = imc.UID + "-1";
                                mailProcess.m_objMail.UnRead = false;

                                MailID emailId = new MailID(m_objMailbox.m_objMailboxID.m_strReaderID, m_objMailbox.m_objMailboxID.m_strMailboxID, imc.FolderId.m_strFolderID, strEmailUniqueId);
                                bool IsSuccess = false;

                                // downLoadParams must be set here because its DownloadOnlyHeaders
                                // is read. Otherwise the exception is caught per item, and the
                                // mail gets neither an event nor a placeholder.
                                Mail m = ProcessMail(imc.EMLPath, imc.FolderPath, emailId, true, null, downLoadParams.DownloadOnlyHeaders, mailProcess, out IsSuccess, recvResult.isMailProper, imc.UID);

                                if (eGetMail != null)
                                {
                                    if (IsSuccess && m != null && !bStopProcess && recvResult.isMailProper)
                                    {
                                        m_objLogFile.LogInformation(CLASS_NAME + " ProcessMail Raise mail event.");
                                        eGetMail(m);
                                        m_objLogFile.LogInformation(CLASS_NAME + " ProcessMail Out of mail event.");
                                        // mail proper so remove from list
                                    }
                                }
                                m_objLogFile.LogInformation("mail downloaded : " + item.Key);
                                if (skippedMailList.Contains(m))
                                    skippedMailList.Remove(m);
                            }
                            else  //mail others were failed to download
                            {
                                // Failed entries are reported with only path, ID and subject.
                                // MailID.GetMailIDObject rebuilds the ID from the key, so keys in
                                // InvalidMailList must stay in GetUniqueID form.
                                m_objLogFile.LogInformation("mail skipped : " + item.Key);
                                //generate mailid object to supress the exception in Edoc
                                MailID mailid = MailID.GetMailIDObject(item.Key);
                                mail.m_strEMLFilePath = imc.EMLPath;
                                mail.m_objMailID = mailid;
                                mail.Subject = imc.Subject;
                                skippedMailList.Add(mail);
                            }

                        }
                        else
                        {
                            // Entries missing a UID or folder name cannot be fetched again, so
                            // they go straight to the skipped list.
                            m_objLogFile.LogInformation("mail skipedd : " + item.Key);
                            //generate mailid object to supress the exception in Edoc
                            MailID mailid = MailID.GetMailIDObject(item.Key);
                            mail.m_strEMLFilePath = imc.EMLPath;
                            mail.m_objMailID = mailid;
                            mail.Subject = imc.Subject;
                            skippedMailList.Add(mail);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Caught per entry, so one failure does not stop the loop over the rest.
                        m_objLogFile.LogError(CLASS_NAME, "[GetSkippedMailList] ", ex);
                    }
                    mail = null;
                    imc = null;
                }
            }
            return skippedMailList;
        }
        /// <summary>
        /// Get last error code.
        /// </summary>
        /// <param name="ErrorMsg"></param>
        /// <returns></returns>
        public int GetLastErrorCode(out string ErrorMsg)
        {
            // Any code not listed leaves ErrorMsg null and returns 0; each message text starts
            // with a space.
            ErrorMsg = null;
            int returnCode = 0;
            try
            {
                switch (LastErrorCode)
                {

                    case ErrorCode_Messages.DownloadCompleted:
                        ErrorMsg = " Download completed successfully.";
                        returnCode = (int)ErrorCode_Messages.DownloadCompleted;
                        break;
                    case ErrorCode_Messages.LoginFailed:
                        ErrorMsg = " Incorrect password or Username entered. Please try again.";
                        returnCode = (int)ErrorCode_Messages.LoginFailed;
                        break;
                    case ErrorCode_Messages.NetConnectionDisconnected:
                        ErrorMsg = " Server connection disconnected.";
                        returnCode = (int)ErrorCode_Messages.NetConnectionDisconnected;
                        break;
                    case ErrorCode_Messages.NetworkNorAvaliable:
                        ErrorMsg = " Network not available.";
                        returnCode = (int)ErrorCode_Messages.NetworkNorAvaliable;
                        break;
                    case ErrorCode_Messages.DownloadingStopExplicitly:
                        ErrorMsg = " Downloading stopped forcefully.";
                        returnCode = (int)ErrorCode_Messages.DownloadingStopExplicitly;
                        break;
                    case ErrorCode_Messages.Other:
                        ErrorMsg = " Unknown error.";
                        returnCode = (int)ErrorCode_Messages.Other;
                        break;
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError(CLASS_NAME, "[GetLastErrorCode] ", ex);
            }
            return returnCode;
        }

        /// <summary>
        /// Resume the mail downloading based on the last downloaded emails.
        /// </summary>
        /// <returns></returns>
        public bool Resume()
        {
            // Continues a download. It returns at once if stopped or offline, and falls back to a
            // full StartDownloadingMails when no folders were restored. Otherwise it logs in and
            // passes each folder's LastDownloadedUID to DownloadFolderMails, so only newer UIDs
            // are fetched.
            string func = "[ Resume ] ";
            SslStream ssl = null;
            int avgPercent = 0;
            int iPerc = 0;
            bool bDisconnected = false;
            bool isCloseConnectionProperly = true;
            bool isNetwork = true;
            LastErrorCode = ErrorCode_Messages.Other;
            // Incremented before the try, so the finally decrement balances it on every return
            // path, including the early returns just below.
            Interlocked.Increment(ref m_RunningJobsCount);
            try
            {
                m_objLogFile.LogInformation(CLASS_NAME + " " + func + " In Resume Method.");
                // Config values are not serialized, so a reader rebuilt by DeSerialize would
                // otherwise keep field defaults for timeouts and the From-date shift.
                ReadConfigValue();
                if (bStopProcess)
                {
                    m_objLogFile.LogInformation(func + " ::::Error Set as : :: DownloadingStopExplicitly");
                    LastErrorCode = ErrorCode_Messages.DownloadingStopExplicitly;
                    return false;
                }
                // check for network
                if (!InternetConnectionCheck())
                {
                    m_objLogFile.LogInformation(func + " ::::Error Set as : :: NetworkNotAvaliable");
                    LastErrorCode = ErrorCode_Messages.NetworkNorAvaliable;
                    isNetwork = false;
                    return false;
                }
                // Nothing restored means nothing to resume, so a full scan starts with the stored
                // downLoadParams. That scan counts its own job and sets its own error code.
                if (folderList == null || folderList.Count == 0)
                {
                    return StartDownloadingMails(downLoadParams);
                }
                // If every connect attempt fails, CreateTcpClient swallows the error and leaves
                // tcpClient null. The next line then throws, and the catch marks the run as
                // disconnected.
                CreateTcpClient(1);
                if (isUse_Max_Value)
                    tcpClient.ReceiveTimeout = int.MaxValue;
                else
                    tcpClient.ReceiveTimeout = RECEIVE_TIMEOUT;
                ssl = new SslStream(tcpClient.GetStream());
                // Each SslStream.Read gives up after 60 seconds. GetDownloadedString catches the
                // resulting IOException and flags the command for retry.
                ssl.ReadTimeout = 60000;

                //authenticate and login
                if (AuthenticateAndLogin(ref ssl))
                {
                    if (bStopProcess)
                        return false;

                    if (folderList == null || folderList.Keys.Count == 0)
                    {
                        return false;
                    }
                    //download mails
                    iPerc = LastPercentage;

                    // Spreads the remaining progress evenly using integer division. With
                    // LastPercentage 40 and 3 folders, each gets (100 - 40) / 3 = 20, so progress
                    // goes 60, 80, 100. With 0 and 3 folders, each adds 33 and the loop ends at
                    // 99.
                    if (LastPercentage > 0)
                        avgPercent = (MAX_PERCENTAGE - LastPercentage) / folderList.Count;
                    else
                        avgPercent = MAX_PERCENTAGE / folderList.Count;
                    foreach (FolderContainEntry folder in folderList.Values)
                    {
                        if (bStopProcess)
                            break;
                        //check whether tcp client is connected or not
                        if (!tcpClient.Connected)
                        {
                            m_objLogFile.LogInformation(CLASS_NAME + " " + func + " Disconnected while downloading folder " + folder.DownloadFolderName);
                            bDisconnected = true;
                            break;
                        }
                        //download mails in this folder
                        DownloadFolderMails(folder.DownloadFolderName, ref ssl, folder.foder.m_objFolderID, true, folder.LastDownloadedUID, folder.foder.m_folderPath);
                        iPerc += avgPercent;
                        LastPercentage = iPerc;
                        if (eGetPercentage != null)
                            eGetPercentage(iPerc);
                    }
                    // delete the downlaoded mails..
                    if (downLoadParams.IsDeleteTheServerMails && !bDisconnected)
                        DeleteDownloadedMails(ssl);

                    // Logs out and closes only a still-open connection. The finally block repeats
                    // the cleanup, and both places check for null first.
                    if (tcpClient.Connected)
                    {
                        logout(ssl, 1);
                        if (ssl != null)
                        {
                            ssl.Close();
                            ssl.Dispose();
                            ssl = null;
                        }
                        closeTCPConnection();
                    }
                }
                else
                {
                    // A failed login with any code other than LoginFailed is treated as a
                    // transport problem. checkForConnection re-enters Resume when DNS answers but
                    // the socket is down. Setting isNetwork to false stops the finally block from
                    // rewriting the code that path sets.
                    if (LastErrorCode != ErrorCode_Messages.LoginFailed)
                    {
                        isNetwork = false;
                        return checkForConnection(ssl, true);
                    }
                    else
                    {
                        if (bStopProcess == true)
                            StopingEvent.Set();
                        return false;
                    }
                }
            }
            catch (Exception _Exception)
            {
                m_objLogFile.LogError(CLASS_NAME, func, _Exception);
                bDisconnected = true;
            }
            finally
            {
                func = null;
                // Final outcome: a disconnection asks checkForConnection without resuming, which
                // sets NetConnectionDisconnected or NetworkNorAvaliable. A clean run that left
                // Other becomes DownloadCompleted, and a stop becomes DownloadingStopExplicitly.
                // LoginFailed and DownloadCompleted set earlier are kept.
                if (LastErrorCode != ErrorCode_Messages.LoginFailed && LastErrorCode != ErrorCode_Messages.DownloadCompleted)
                {
                    if (isNetwork)
                    {
                        if (bDisconnected)
                        {
                            isCloseConnectionProperly = checkForConnection(ssl, false);
                        }
                        else if (!bStopProcess)
                        {
                            if (LastErrorCode == ErrorCode_Messages.Other)
                            {
                                m_objLogFile.LogInformation("Method ::" + func + " :::: Error Set as : :: DownloadCompleted");
                                LastErrorCode = ErrorCode_Messages.DownloadCompleted;
                            }
                        }
                        else
                        {
                            m_objLogFile.LogInformation("Method ::" + func + " ::::Error Set as : :: DownloadingStopExplicitly");
                            LastErrorCode = ErrorCode_Messages.DownloadingStopExplicitly;
                        }
                    }
                }
                if (ssl != null)
                {
                    ssl.Close();
                    ssl.Dispose();
                    ssl = null;
                }
                ssl = null;

                if (tcpClient != null)
                {
                    closeTCPConnection();
                }

                // Decrements before signalling, so a StopProcess that wakes up sees this job gone.
                Interlocked.Decrement(ref m_RunningJobsCount);
                if (bStopProcess == true)
                    StopingEvent.Set();
            }

            m_objLogFile.LogInformation(CLASS_NAME + " " + func + " Out Resume Method.");
            return isCloseConnectionProperly;
        }

        /// <summary>
        /// Call this method if download method was interrupted in between.
        /// </summary>
        public void LOGOUT()
        {
            try
            {
                // Uses the stream DownloadSelectedFolderMails left open. Afterwards
                // sslGlobalStream and tcpClient are null, and a new download opens fresh
                // connections.
                logout(sslGlobalStream, 1);
                if (sslGlobalStream != null)
                {
                    sslGlobalStream.Close();
                    sslGlobalStream.Dispose();
                    sslGlobalStream = null;
                }
                closeTCPConnection();
            }
            catch (Exception)
            {
                m_objLogFile.LogInformation(CLASS_NAME + " [LOGOUT] Out Resume Method.");
            }
        }

        /// <summary>
        /// Log out all connections.
        /// </summary>
        /// <param name="sslStream"></param>
        private void logout(SslStream sslStream, int attemptToLogoutCnt)
        {
            string func = "[ logout ] ";
            ReceiveResponseParams recvResult = null;
            try
            {
                // A stopped reader skips LOGOUT entirely; callers still close the stream and
                // socket afterwards.
                if (bStopProcess)
                    return;
                recvResult = new ReceiveResponseParams();
                // Every command in the class uses the same tag "$", and GetDownloadedString treats
                // "$ OK", "$ BAD" and "$ NO" as the end of a reply. Commands must therefore be
                // sent one at a time, with each reply read fully before the next is sent.
                recvResult.command = "$ LOGOUT\r\n";
                recvResult.ssl = sslStream;
                recvResult.bAppendDataTofile = false;
                receiveResponse(recvResult);
                // Recursion with a growing count: attempts run at counts 1, 2, 3 and 4, so LOGOUT
                // is sent at most four times.
                if (!recvResult.result && attemptToLogoutCnt <= 3)
                {
                    logout(sslStream, attemptToLogoutCnt = attemptToLogoutCnt + 1);
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError(CLASS_NAME, func, ex);
            }
            func = null;
        }
        /// <summary>
        /// Start downloading mails from cloud server..
        /// </summary>
        /// <returns></returns>
        public bool StartDownloadingMails(DownloadParams p_oDownloadParams)
        {
            string func = "[ StartDownloadingMails ] ";
            SslStream ssl = null;
            List<string> mailBoxList = null;
            int numberMailBoxes = 0;
            int cPercent = 0;
            bool bDisconnected = false;
            bool isCloseConnectionProperly = true;
            bool isNetwork = true;
            Interlocked.Increment(ref m_RunningJobsCount);
            try
            {
                m_objLogFile.LogInformation(CLASS_NAME + func + "In StartDownloadingMails method.");
                // Stored for every later step, including Serialize, so a resumed run uses the same
                // filters and flags.
                downLoadParams = p_oDownloadParams;
                LastErrorCode = ErrorCode_Messages.Other;
                if (bStopProcess)
                {
                    return false;
                }
                CreateTcpClient(1);
                if (isUse_Max_Value)
                    tcpClient.ReceiveTimeout = int.MaxValue;
                else
                    tcpClient.ReceiveTimeout = RECEIVE_TIMEOUT;
                ssl = new SslStream(tcpClient.GetStream());
                ssl.ReadTimeout = 60000;

                //authenticate and login
                if (AuthenticateAndLogin(ref ssl))
                {
                    if (bStopProcess)
                    {
                        return false;
                    }
                    // The mailbox is announced before any folder, so listeners can attach folders
                    // to it.
                    if (eGetMailbox != null && m_objMailbox != null)
                        eGetMailbox(m_objMailbox);

                    mailBoxList = new List<string>();
                    // GetAllFolders returns plain paths. generateFolderObject registers each path
                    // and any missing parent in folderList and raises eGetFolder; its returned ID
                    // is not needed here.
                    GetAllFolders(ssl, ref mailBoxList);
                    foreach (string folderPath in mailBoxList)
                    {
                        if (bStopProcess)
                            break;
                        if (!string.IsNullOrEmpty(folderPath))
                        {
                            FolderID folderId = generateFolderObject(folderPath);
                        }
                    }
                    // Having no folders is not an error: the method returns true, and the finally
                    // block turns Other into DownloadCompleted.
                    if (folderList == null || folderList.Keys.Count == 0)
                    {
                        return true;
                    }
                    // Each folder gets an equal integer share. With 7 folders each adds 14, so the
                    // loop reports 14 up to 98, and the finally block sends the final 100 on
                    // success.
                    numberMailBoxes = MAX_PERCENTAGE / folderList.Count;

                    // Only a full scan fetches mail here. Other scan types stop after registering
                    // folders, and processFolderItems later downloads a folder on demand when the
                    // type is Resume.
                    if (downLoadParams.m_objScanType.Equals(ScanType.FullScan))
                    {
                        foreach (FolderContainEntry folder in folderList.Values)
                        {
                            if (bStopProcess)
                                break;
                            if (!tcpClient.Connected)
                            {
                                m_objLogFile.LogInformation(CLASS_NAME + " " + func + " Connection disconnected while Start downloading" + folder.DownloadFolderName);
                                bDisconnected = true;
                                break;
                            }
                            //download mails in this folder
                            DownloadFolderMails(folder.DownloadFolderName, ref ssl, folder.foder.m_objFolderID, false, "", folder.foder.m_folderPath);
                            cPercent += numberMailBoxes;
                            LastPercentage = cPercent;
                            if (eGetPercentage != null)
                                eGetPercentage(cPercent);
                        }
                        // delete the downlaoded mails..
                        if (downLoadParams.IsDeleteTheServerMails && !bDisconnected)
                            DeleteDownloadedMails(ssl);

                        if (tcpClient.Connected)
                        {
                            logout(ssl, 1);
                            if (ssl != null)
                            {
                                ssl.Close();
                                ssl.Dispose();
                                ssl = null;
                            }
                            closeTCPConnection();
                        }
                    }
                }
                else
                {
                    if (LastErrorCode != ErrorCode_Messages.LoginFailed)
                    {
                        isNetwork = false;
                        return checkForConnection(ssl, true);
                    }
                    else
                    {
                        if (bStopProcess == true)
                            StopingEvent.Set();
                        return false;
                    }
                }
            }
            catch (Exception _Exception)
            {
                m_objLogFile.LogError(CLASS_NAME, func, _Exception);
                bDisconnected = true;
            }
            finally
            {
                // A closed socket with an unreadable stream counts as a disconnection even when no
                // exception was raised.
                if (tcpClient != null && !tcpClient.Connected && !ssl.CanRead)
                {
                    m_objLogFile.LogInformation("Disconnected set to true");
                    bDisconnected = true;
                }
                // Unlike Resume, this path keeps a NetConnectionDisconnected already set by
                // GetUIDList or DownloadFolderMails rather than rechecking the connection.
                if (LastErrorCode != ErrorCode_Messages.LoginFailed && LastErrorCode != ErrorCode_Messages.DownloadCompleted && LastErrorCode != ErrorCode_Messages.NetConnectionDisconnected)
                {
                    if (isNetwork)
                    {
                        if (bDisconnected)
                        {
                            // Passing true lets checkForConnection call Resume, continuing from
                            // the saved last UIDs when DNS works but the socket is gone. Its
                            // result becomes this method's return value.
                            isCloseConnectionProperly = checkForConnection(ssl, true);
                        }
                        else if (!bStopProcess)
                        {
                            if (LastErrorCode == ErrorCode_Messages.Other)
                            {
                                m_objLogFile.LogInformation(func + " :::: Error Set as : :: DownloadCompleted");
                                LastErrorCode = ErrorCode_Messages.DownloadCompleted;

                                if (eGetPercentage != null)
                                {
                                    // The integer shares rarely sum to 100, so completion is
                                    // reported explicitly.
                                    eGetPercentage(MAX_PERCENTAGE);
                                }
                            }

                        }
                        else
                        {
                            m_objLogFile.LogInformation(func + " ::::Error Set as : :: DownloadingStopExplicitly");
                            LastErrorCode = ErrorCode_Messages.DownloadingStopExplicitly;
                        }
                    }
                }
                if (ssl != null)
                {
                    ssl.Close();
                    ssl.Dispose();
                    ssl = null;
                }
                ssl = null;
                mailBoxList = null;
                if (tcpClient != null)
                {
                    closeTCPConnection();
                }

                Interlocked.Decrement(ref m_RunningJobsCount);
                if (bStopProcess == true)
                    StopingEvent.Set();
            }

            m_objLogFile.LogInformation(CLASS_NAME + " " + func + " Out StartDownloadingMails method.");
            return isCloseConnectionProperly;
        }
        /// <summary>
        /// Close TCP connection.
        /// </summary>
        private void closeTCPConnection()
        {
            // Ends by setting tcpClient to null, so callers must run CreateTcpClient before the
            // next command. A connected client is shut down with Disconnect(false) first; an
            // unconnected one only has its socket closed.
            try
            {
                m_objLogFile.LogInformation(CLASS_NAME + "  --closeTCPConnection-- In closeTCPConnection method.");
                if (tcpClient != null && !tcpClient.Connected)
                    tcpClient.Client.Close();
                if (tcpClient != null && tcpClient.Connected)
                {
                    tcpClient.Client.Disconnect(false);
                    tcpClient.Client.Close();
                    tcpClient.GetStream().Close();
                    tcpClient.Close();
                    tcpClient = null;
                }

            }
            catch (Exception _Exception)
            {
                m_objLogFile.LogError(CLASS_NAME, " closeTCPConnection--", _Exception);
                tcpClient.Close();
            }
            m_objLogFile.LogInformation(CLASS_NAME + "  --closeTCPConnection-- Out closeTCPConnection method.");
            if (tcpClient != null)
                tcpClient.Close();
            tcpClient = null;
        }

        /// <summary>
        /// Delete the downloaded mails from server..
        /// </summary>
        public void DeleteServerMails()
        {
            // Without a shared stream, this opens, logs into and closes its own connection; with
            // one, it reuses sslGlobalStream and leaves it open. Either way, only mails recorded
            // in folderList's MailLists as properly downloaded are removed.
            SslStream ssl = null;
            try
            {
                if (sslGlobalStream == null)
                {
                    CreateTcpClient(1);
                    if (isUse_Max_Value)
                        tcpClient.ReceiveTimeout = int.MaxValue;
                    else
                        tcpClient.ReceiveTimeout = RECEIVE_TIMEOUT;
                    ssl = new SslStream(tcpClient.GetStream());
                    ssl.ReadTimeout = 60000;
                    if (AuthenticateAndLogin(ref ssl))
                    {
                        // delete the downlaoded mails..
                        DeleteDownloadedMails(ssl);
                        logout(ssl, 1);
                    }
                    ssl.Close();
                    closeTCPConnection();
                }
                else
                {
                    // delete the downlaoded mails..
                    DeleteDownloadedMails(sslGlobalStream);
                }
            }
            catch (Exception _Exception)
            {
                m_objLogFile.LogError(CLASS_NAME, "DeleteServerMails", _Exception);
            }
            m_objLogFile.LogInformation(CLASS_NAME + " DeleteServerMails Out DeleteServerMails Method.");
        }

        /// <summary>
        /// Delete the downloaded mails..
        /// </summary>
        /// <param name="sslStream">SslStream class</param>
        private void DeleteDownloadedMails(SslStream sslStream)
        {
            // Works per folder: it reconnects if needed, then handles each properly downloaded
            // mail not marked deleted. For each one it re-selects the folder, copies the mail to
            // the trash mailbox and collects the UID the copy gets there. DeleteMailsFromTrash
            // then removes those copies for good.
            m_objLogFile.LogInformation(CLASS_NAME + " DeleteDownloadedMails In DeleteDownloadedMails Method.");
            FolderContainEntry folderEntry = null;
            ReceiveResponseParams recvResult = null;
            string Uid_Back = null;
            ArrayList Uid_Back_list = null;

            try
            {
                bool bretry;
                foreach (string folderId in folderList.Keys)
                {
                    // Up to three reconnects. ReconnectAndLogin replaces sslStream by reference,
                    // and the folder is selected again before each mail below.
                    if (!tcpClient.Connected || !sslStream.CanWrite)
                    {
                        for (int kLoop = 0; kLoop < RETRY_DOWNLOADING_COUNT; kLoop++)
                        {
                            if (ReconnectAndLogin(ref sslStream))
                                break;
                        }

                    }

                    folderEntry = folderList[folderId];
                    if (folderEntry.MailList != null)
                    {
                        recvResult = new ReceiveResponseParams();
                        recvResult.command = "$ SELECT " + folderEntry.DownloadFolderName + "\r\n";
                        recvResult.ssl = sslStream;


                        if (recvResult.result)
                        {
                            Uid_Back_list = new ArrayList();
                            foreach (string mailuid in folderEntry.MailList.Keys)
                            {
                                bretry = true;
                                // If the connection is down and three reconnects fail, the rest of
                                // this folder is skipped. The UIDs collected so far still go to
                                // DeleteMailsFromTrash.
                                if (!tcpClient.Connected || !recvResult.ssl.CanWrite)
                                {
                                    bretry = false;
                                    for (int kLoop = 0; kLoop < RETRY_DOWNLOADING_COUNT; kLoop++)
                                    {
                                        if (ReconnectAndLogin(ref recvResult.ssl))
                                        {
                                            bretry = true;
                                            break;
                                        }
                                    }
                                }

                                if (!bretry)
                                    break;

                                if (!folderEntry.MailList[mailuid].IsDeletedFromServer && folderEntry.MailList[mailuid].IsproperDownloaded)
                                {
                                    // Sends the folder's SELECT held in recvResult before every
                                    // mail, so the following UID commands act on this folder even
                                    // after a reconnect.
                                    recvResult.bAppendDataTofile = false;
                                    receiveResponse(recvResult);
                                    // After a forced close, the folder is reselected once on the
                                    // new connection; the reconnect loop exits at the first
                                    // success.
                                    if (recvResult.isForceFullyCloseConnection)
                                    {
                                        for (int kLoop = 0; kLoop < RETRY_DOWNLOADING_COUNT; kLoop++)
                                        {
                                            if (ReconnectAndLogin(ref recvResult.ssl))
                                            {
                                                bretry = true;
                                                break;
                                            }
                                        }

                                        receiveResponse(recvResult);
                                    }

                                    // Returns the UID the copy got in the trash mailbox, or null
                                    // when the reply carried none; only non-null UIDs are
                                    // collected.
                                    Uid_Back = deleteTheMailAfterDownloadComplete(recvResult.ssl, folderEntry.MailList[mailuid].Mail_Uid);
                                    if (Uid_Back != null)
                                        Uid_Back_list.Add(Uid_Back);
                                }
                            }

                            DeleteMailsFromTrash(Uid_Back_list, recvResult.ssl);
                        }
                    }
                }
            }
            catch (Exception _Exception)
            {
                m_objLogFile.LogError(CLASS_NAME, "DeleteDownloadedMails", _Exception);
            }
            m_objLogFile.LogInformation(CLASS_NAME + " DeleteDownloadedMails Out DeleteDownloadedMails Method.");

        }

        /// <summary>
        /// Delete Emails from trash.
        /// </summary>
        /// <param name="Uid_InTrashList"></param>
        /// <param name="sslStream"></param>
        private void DeleteMailsFromTrash(ArrayList Uid_InTrashList, SslStream sslStream)
        {
            // Works in the trash mailbox named by the literal. Each collected UID gets \Deleted
            // and \Seen, then EXPUNGE removes everything flagged there. An empty or null list
            // sends nothing.
            m_objLogFile.LogInformation(CLASS_NAME + " DeleteMailsFromTrash In DeleteMailsFromTrash Method.");
            ReceiveResponseParams recvResult = null;
            try
            {
                if (Uid_InTrashList == null || Uid_InTrashList.Count == 0)
                    return;

                recvResult = new ReceiveResponseParams();
                recvResult.command = "$ SELECT \"[Gmail]/Trash\"\r\n";
                recvResult.ssl = sslStream;
                recvResult.bAppendDataTofile = false;
                receiveResponse(recvResult);
                if (recvResult.result)
                {
                    bool bretry;
                    foreach (string Uid in Uid_InTrashList)
                    {
                        // Reconnects up to three times when the socket or stream is down, before
                        // storing the next flag.
                        if (!tcpClient.Connected || !recvResult.ssl.CanWrite)
                        {
                            for (int kLoop = 0; kLoop < RETRY_DOWNLOADING_COUNT; kLoop++)
                            {
                                if (ReconnectAndLogin(ref sslStream))
                                    break;
                            }

                        }

                        recvResult = new ReceiveResponseParams();
                        recvResult.command = "$ UID STORE " + Uid + " +FLAGS.silent (\\Deleted \\Seen)\r\n";
                        recvResult.ssl = sslStream;
                        recvResult.bAppendDataTofile = false;
                        receiveResponse(recvResult);
                        // After a forced close, this UID gets one more STORE, sent only if a
                        // reconnect succeeded.
                        if (recvResult.isForceFullyCloseConnection)
                        {
                            bretry = false;

                            for (int kLoop = 0; kLoop < RETRY_DOWNLOADING_COUNT; kLoop++)
                            {
                                if (ReconnectAndLogin(ref sslStream))
                                {
                                    bretry = true;
                                    break;
                                }
                            }
                            //retry
                            recvResult = new ReceiveResponseParams();
                            recvResult.command = "$ UID STORE " + Uid + " +FLAGS.silent (\\Deleted \\Seen)\r\n";
                            recvResult.ssl = sslStream;
                            recvResult.bAppendDataTofile = false;

                            if (bretry)
                                receiveResponse(recvResult);
                        }
                    }

                    recvResult = new ReceiveResponseParams();
                    recvResult.command = "$ EXPUNGE\r\n";
                    recvResult.ssl = sslStream;
                    recvResult.bAppendDataTofile = false;
                    receiveResponse(recvResult);
                    // A forced close during EXPUNGE is followed by reconnect attempts and a
                    // repeated EXPUNGE.
                    if (recvResult.isForceFullyCloseConnection)
                    {
                        bool retry = false;

                        for (int kLoop = 0; kLoop < RETRY_DOWNLOADING_COUNT; kLoop++)
                        {
                            if (ReconnectAndLogin(ref sslStream))
                            {
                                retry = true;
                                break;
                            }
                        }

                        recvResult = new ReceiveResponseParams();
                        recvResult.command = "$ EXPUNGE\r\n";
                        recvResult.ssl = sslStream;
                        recvResult.bAppendDataTofile = false;
                        receiveResponse(recvResult);
                        if (retry)
                            receiveResponse(recvResult);
                    }
                }

            }
            catch (Exception _Exception)
            {
                m_objLogFile.LogError(CLASS_NAME, "DeleteMailsFromTrash", _Exception);
            }
            m_objLogFile.LogInformation(CLASS_NAME + " DeleteMailsFromTrash Out DeleteMailsFromTrash Method.");
        }
        /// <summary>
        /// This method will check whether host name is available or not. 
        /// </summary>
        /// <param name="sslStream"></param>
        /// <param name="resume"></param>
        /// <returns></returns>
        private bool checkForConnection(SslStream sslStream, bool resume)
        {
            // Outcome table: stopping gives DownloadingStopExplicitly. If the socket is null or
            // down and DNS works, it returns Resume()'s result when resume is true, else sets
            // NetConnectionDisconnected. If DNS fails, it sets NetworkNorAvaliable. A socket that
            // still reports connected returns false and leaves LastErrorCode alone.
            // closeTCPConnection nulls tcpClient, so a connection already cleaned up counts as
            // down.
            bool isCloseConnectionProperly = false;
            try
            {
                m_objLogFile.LogInformation(CLASS_NAME + " checkForConnection In checkForConnection Method.");

                if (bStopProcess)
                {
                    m_objLogFile.LogInformation("checkForConnectionError Set as : :: DownloadingStopExplicitly");
                    LastErrorCode = ErrorCode_Messages.DownloadingStopExplicitly;
                }
                else if (tcpClient == null || (tcpClient != null && !tcpClient.Connected))
                {
                    if (InternetConnectionCheck())
                    {
                        if (resume)// call resume.
                        {
                            isCloseConnectionProperly = Resume();
                        }
                        else
                        {
                            m_objLogFile.LogInformation("checkForConnection ::::Error Set as : :: NetConnectionDisconnected");
                            LastErrorCode = ErrorCode_Messages.NetConnectionDisconnected;
                        }
                    }
                    else
                    {
                        m_objLogFile.LogInformation("checkForConnectionError Set as : :: NetworkNorAvaliable");
                        LastErrorCode = ErrorCode_Messages.NetworkNorAvaliable;
                        isCloseConnectionProperly = false;
                    }
                }
            }
            catch (Exception _Exception)
            {
                m_objLogFile.LogError(CLASS_NAME, "checkForConnection", _Exception);
            }
            m_objLogFile.LogInformation(CLASS_NAME + " checkForConnection Out checkForConnection Method.");
            return isCloseConnectionProperly;
        }

        /// <summary>
        /// Download all the mails for the specified mail box..
        /// </summary>
        /// <param name="folderName">Folder name for which the mails needs to be downloaded.</param>
        /// <param name="sslStream">SslStream class</param>
        private void DownloadFolderMails(string folderName, ref SslStream sslStream, FolderID p_folderId, bool ResumeDownloading, string LastDownloadedUid, string folderPath)
        {
            // Downloads one folder: SELECT, list the UIDs, then for each UID fetch to an .eml
            // file, parse, raise eGetMail and record failures. At the end it retries this folder's
            // failed entries. sslStream is passed by reference because reconnects inside replace
            // it for the caller.
            string destinationEMLPath = null;
            ReceiveResponseParams recvResult = null;
            MailManipulator mailProcessing = null;
            MailID mailid = null;
            Dictionary<string, string> UidList = null;
            try
            {
                m_objLogFile.LogInformation(CLASS_NAME + " DownloadFolderMails Start Downloading for folder..." + folderName);
                if (bStopProcess)
                {
                    m_objLogFile.LogInformation("DownloadFolderMailsError code set as ::: DownloadingStopExplicitly");
                    LastErrorCode = ErrorCode_Messages.DownloadingStopExplicitly;
                    return;
                }
                // get uid for each mail present in this folder
                recvResult = new ReceiveResponseParams();
                // folderName arrives already wrapped in double quotes by generateFolderObject, so
                // a path with spaces forms one IMAP argument.
                recvResult.command = "$ SELECT " + folderName + "\r\n";
                recvResult.ssl = sslStream;
                recvResult.bAppendDataTofile = false;
                receiveResponse(recvResult);

                if (!recvResult.result)
                {
                    bool Result = false;
                    // A failed SELECT on a live connection is retried once on the same session; on
                    // a dead one, retryConnection reconnects and selects again.
                    if (tcpClient.Connected && recvResult.ssl.CanRead)
                    {
                        //retry to select the folder once
                        recvResult = new ReceiveResponseParams();
                        recvResult.command = "$ SELECT " + folderName + "\r\n";
                        recvResult.ssl = sslStream;
                        recvResult.bAppendDataTofile = false;
                        receiveResponse(recvResult);
                        Result = recvResult.result;
                        m_objLogFile.LogInformation("Select folder is " + Result);
                    }
                    else
                    {
                        Result = retryConnection(folderName, ref sslStream);
                        m_objLogFile.LogInformation("Select folder retrying is " + Result);
                    }

                    if (!Result)
                    {
                        m_objLogFile.LogError(CLASS_NAME, "DownloadFolderMails", "Selection process failed for the folder : " + folderName);
                        return;
                    }
                }
                else
                {
                    m_objLogFile.LogInformation(CLASS_NAME + " DownloadFolderMails Select folder successfully--->" + folderName);
                }
                // Cleared so that GetUIDList may retry itself once for this folder.
                UidList_Retried = false;
                UidList = GetUIDList(ResumeDownloading, LastDownloadedUid, sslStream);
                if (UidList == null || UidList.Count == 0)
                {
                    if (!tcpClient.Connected)
                    {
                        m_objLogFile.LogInformation("DownloadFolderMailsRetry getting list of uids.");
                        int i = 0;
                        // Up to three reconnects when the list came back empty because the socket
                        // dropped. Setting i to the limit ends the loop after the first reconnect
                        // that selects the folder.
                        while (i < RETRY_DOWNLOADING_COUNT)
                        {
                            if (bStopProcess)
                            {
                                m_objLogFile.LogInformation("DownloadFolderMailsError Set as : :: DownloadingStopExplicitly");
                                LastErrorCode = ErrorCode_Messages.DownloadingStopExplicitly;
                                break;
                            }
                            i++;
                            if (retryConnection(folderName, ref sslStream))
                            {
                                UidList_Retried = false;
                                UidList = GetUIDList(ResumeDownloading, LastDownloadedUid, sslStream);
                                i = RETRY_DOWNLOADING_COUNT;
                            }
                        }
                    }
                }

                // A null list means the UID request failed outright and is reported as
                // NetConnectionDisconnected. An empty list just means there is nothing new in this
                // folder.
                if (UidList != null)
                {
                    m_objLogFile.LogInformation("Folder Name :: " + folderName);
                    m_objLogFile.LogInformation(CLASS_NAME + " DownloadFolderMails UID LIST IS --->" + UidList.Count);
                }
                else
                {
                    m_objLogFile.LogInformation("DownloadFolderMails::: Error Set as : :: NetConnectionDisconnected");
                    LastErrorCode = ErrorCode_Messages.NetConnectionDisconnected;
                    return;
                }
                // download uid's one by one
                if (UidList.Count == 0)
                    return;
                int count = 0;
                int ReadCount;
                ReceiveResponseParams res;
                string strEmailUniqueId;
                bool isSuccess;
                Mail m;
                ImproperMailInfo mailStatus;
                foreach (string uid in UidList.Keys)
                {
                    try
                    {
                        count++;
                        m_objLogFile.LogInformation(CLASS_NAME + " DownloadFolderMails Sequence number--->" + count);
                        m_objLogFile.LogInformation(CLASS_NAME + " DownloadFolderMails Current UID IS --->" + uid);
                        if (bStopProcess)
                        {
                            m_objLogFile.LogInformation("DownloadFolderMails ::::Error Set as : :: DownloadingStopExplicitly");
                            LastErrorCode = ErrorCode_Messages.DownloadingStopExplicitly;
                            break;
                        }

                        // Reconnects mid-folder. If that fails, the remaining UIDs are left for a
                        // later Resume, because LastDownloadedUID has not moved past them.
                        if (!tcpClient.Connected)
                        {
                            if (!retryConnection(folderName, ref sslStream) || !sslStream.CanRead || !tcpClient.Connected)
                                break;
                        }
                        // UIDs that exhausted their retries earlier are skipped for good in this
                        // folder. The list is part of folderList, so it survives Serialize.
                        if (folderList[p_folderId.m_strFolderID].SkippedUids.Contains(uid))
                        {
                            continue;
                        }
                        try
                        {
                            // The file name joins ReaderID, FolderID and UID: reader "R", folder
                            // ID "F" and UID 42 give DestinationPath\RF42.eml. Any old file is
                            // deleted first because GetDownloadedString appends to it.
                            destinationEMLPath = Path.Combine(DestinationPath, p_folderId.m_objMailboxId.m_strReaderID + p_folderId.m_strFolderID + uid) + ".eml";

                            try
                            {
                                // A second delete attempt follows a failure; if both fail, the new
                                // data is appended to the old file.
                                if (File.Exists(destinationEMLPath))
                                {
                                    File.Delete(destinationEMLPath);
                                }
                            }
                            catch (Exception)
                            {
                                try
                                {
                                    if (File.Exists(destinationEMLPath))
                                    {
                                        File.Delete(destinationEMLPath);
                                    }
                                }
                                catch (Exception)
                                {
                                }
                            }

                            if (!downLoadParams.DownloadOnlyHeaders)
                            {
                                recvResult = new ReceiveResponseParams();
                                // With both filter dates set, the header is fetched first. The
                                // mail is skipped when its date is out of range or the header
                                // fetch fails, and a skipped UID does not move LastDownloadedUID.
                                if (!string.IsNullOrEmpty(downLoadParams.FromFilterDate) && !string.IsNullOrEmpty(downLoadParams.ToFilterDate))
                                {
                                    //apply date filteration
                                    bool result = ApplyDateFilterBeforeDownloading(sslStream, uid);
                                    if (!result)
                                        continue;
                                }
                                // BODY[] without PEEK marks the message \Seen on the server, which
                                // is why unread mails have \Seen removed again below. The reply is
                                // appended to destinationEMLPath without its status trailer.
                                recvResult.command = "$ UID FETCH " + uid + " body[]\r\n";
                                recvResult.ssl = sslStream;
                                recvResult.bAppendDataTofile = true;
                                recvResult.fileName = destinationEMLPath;
                                receiveResponse(recvResult);

                                ReadCount = 0;
                                res = null;
                                // After a forced close, the folder is reselected on a new
                                // connection and the fetch is repeated once. A null result marks
                                // the fetch for the retry loop.
                                if (recvResult.isForceFullyCloseConnection)
                                {
                                    retryConnection(folderName, ref sslStream);
                                    res = retryDownloading(uid, folderName, destinationEMLPath, ref sslStream);
                                    if (res != null)
                                        recvResult = res;
                                    else
                                        recvResult.RetryDownloading = true;
                                }

                                // Runs only while the socket is down and the last attempt asked
                                // for a retry, and ends as soon as a retry reconnects. ReadCount 1
                                // to 3 retry; at 4 the loop stops, and a still-failed UID joins
                                // SkippedUids. It also stops when DNS fails or a stop is
                                // requested.
                                while (!tcpClient.Connected && recvResult.RetryDownloading)
                                {
                                    if (!InternetConnectionCheck() || bStopProcess)
                                        break;
                                    ReadCount++;
                                    if (ReadCount > RETRY_DOWNLOADING_COUNT)
                                    {
                                        if (!recvResult.result)
                                            folderList[p_folderId.m_strFolderID].SkippedUids.Add(uid);
                                        break;
                                    }
                                    res = retryDownloading(uid, folderName, destinationEMLPath, ref sslStream);
                                    if (res != null)
                                        recvResult = res;
                                    else
                                        recvResult.RetryDownloading = true;
                                }
                            }
                            else
                            {
                                // Header-only mode fetches flags and header. A failure here ends
                                // the whole folder rather than skipping just this UID.
                                recvResult = new ReceiveResponseParams();
                                recvResult.command = "$ UID FETCH " + uid + " (FLAGS body[header])\r\n";
                                recvResult.ssl = sslStream;
                                recvResult.bAppendDataTofile = true;
                                recvResult.fileName = destinationEMLPath;
                                receiveResponse(recvResult);
                                if (!recvResult.result)
                                {
                                    m_objLogFile.LogInformation(CLASS_NAME + " DownloadFolderMails Downloading for mail id failed.:" + uid);
                                    break;
                                }

                            }

                            // Restores the unread state the fetch changed, so the server mailbox
                            // looks the same as before the download.
                            if (UidList[uid].Equals(Flags.Unread.ToString()))
                            {
                                recvResult = new ReceiveResponseParams();
                                recvResult.command = "$ UID STORE " + uid + " -FLAGS (\\Seen)\r\n";
                                recvResult.ssl = sslStream;
                                recvResult.bAppendDataTofile = false;
                                recvResult.fileName = destinationEMLPath;
                                receiveResponse(recvResult);
                            }

                            mailProcessing = new MailManipulator();
                            mailProcessing.eGetAttachment += new AttachmentFound1(m_objMailManipulator_eGetAttachment);
                            mailProcessing.m_objMail = new Mail();

                            // The suffix is "-1" for read and "-0" for unread, so unread UID 42
                            // gives "42-0". ProcessDownloadedMail and GetSkippedMailList rely on
                            // this suffix, and it makes read and unread copies of one UID
                            // different keys.
                            strEmailUniqueId = null;
                            if (UidList[uid].Equals(Flags.Read.ToString()))
                            {
                                strEmailUniqueId = uid + "-1";
                                mailProcessing.m_objMail.UnRead = false;
                            }
                            else
                            {
                                strEmailUniqueId = uid + "-0";
                                mailProcessing.m_objMail.UnRead = true;
                            }

                            mailid = new MailID(m_objMailbox.m_objMailboxID.m_strReaderID, m_objMailbox.m_objMailboxID.m_strMailboxID, p_folderId.m_strFolderID, strEmailUniqueId);
                            // parse for mail header 
                            bool isMailProcessed = false;
                            // A missing file cannot be parsed into a proper mail. It is treated as
                            // improper and is recorded for retry below when ProcessMail still
                            // returns a Mail.
                            if (!File.Exists(destinationEMLPath))
                            {
                                m_objLogFile.LogInformation("Eml file is not present.");
                                recvResult.isMailProper = false;
                            }

                            // The proper flag passed here is stored in the folder's MailEntry, and
                            // DeleteDownloadedMails removes from the server only entries stored as
                            // proper.
                            m = ProcessMail(destinationEMLPath, folderPath, mailid, true, null, downLoadParams.DownloadOnlyHeaders, mailProcessing, out isMailProcessed, recvResult.isMailProper && recvResult.result, uid);

                            // The event fires only for a fully successful, proper mail. The same
                            // key is then dropped from InvalidMailList in case an earlier pass
                            // recorded it.
                            if (eGetMail != null && isMailProcessed && m != null && !bStopProcess && recvResult.isMailProper && recvResult.result)
                            {
                                m_objLogFile.LogInformation(CLASS_NAME + " ProcessMail Raise mail event.");
                                eGetMail(m);
                                m_objLogFile.LogInformation(CLASS_NAME + " ProcessMail Out of mail event.");
                                string key = mailid.GetUniqueID();
                                if (InvalidMailList != null && InvalidMailList.ContainsKey(key)) //remove downloaded Items id from the failed list..
                                {
                                    InvalidMailList.Remove(key);
                                    key = null;
                                }
                            }
                            else
                                isMailProcessed = false;//added to avoid creating error list
                            // added because not a proper mail
                            if (!recvResult.isMailProper || !isMailProcessed)
                            {
                                // When ProcessMail returned no Mail, because a stop was requested
                                // or it failed before the Mail was taken, nothing is recorded
                                // here. Such a UID reaches InvalidMailList only through the catch
                                // blocks below.
                                if (m != null)
                                {
                                    ImproperMailInfo improperMail = new ImproperMailInfo();
                                    string key = null;
                                    try
                                    {
                                        improperMail.EMLPath = m.m_strEMLFilePath;
                                        improperMail.Subject = m.Subject;
                                        improperMail.UID = uid;
                                        improperMail.FolderName = folderName;
                                        improperMail.FolderId = p_folderId;
                                        improperMail.FolderPath = m.m_strFolderPath;
                                        key = mailid.GetUniqueID();
                                        if (!InvalidMailList.ContainsKey(key))
                                        {
                                            // adding mail as improper mail to list
                                            m_objLogFile.LogError("Add mail to error list :: " + key, "", "From folder :: " + folderName);
                                            InvalidMailList.Add(key, improperMail);
                                            key = null;
                                        }
                                    }
                                    catch (Exception _Exception)
                                    {
                                        m_objLogFile.LogError(CLASS_NAME, " [DownloadFolderMails: While adding improper mail to list] ", _Exception);
                                    }
                                }
                            }

                            // LastDownloadedUID moves only on success, but it can move past a UID
                            // that failed earlier in the loop. That UID then survives only through
                            // InvalidMailList or SkippedUids, because a resume asks only for UIDs
                            // above this value.
                            if (folderList.ContainsKey(p_folderId.m_strFolderID))
                            {
                                if (isMailProcessed)
                                    folderList[p_folderId.m_strFolderID].LastDownloadedUID = uid;
                            }
                        }
                        catch (Exception _Exception)
                        {
                            m_objLogFile.LogError(CLASS_NAME, " [DownloadFolderMails:Downloading mail] ", _Exception);

                            // Any exception while downloading one mail records it for retry and
                            // moves on to the next UID.
                            AddUidInvalidList(folderName, p_folderId, destinationEMLPath, mailid, uid);
                        }
                    }
                    catch (Exception _Exception)
                    {
                        m_objLogFile.LogError(CLASS_NAME, " Fetching uids :: ", uid);
                        m_objLogFile.LogError(CLASS_NAME, " Foreach :: ", _Exception);

                        AddUidInvalidList(folderName, p_folderId, destinationEMLPath, mailid, uid);
                    }
                }

                m_objLogFile.LogInformation(CLASS_NAME + "Before Retry download the failed items from current folder " + folderName);

                //this logic is used to retry downloading the mails after  total folder downlaoded
                int sLoop = 0;
                // A second chance for this folder's failures once the folder is done: each entry
                // whose folder name matches gets up to three fetches while connected. Successful
                // keys are collected here and removed after the loop, because a Dictionary cannot
                // change while it is being enumerated.
                List<string> processedIds = new List<string>();
                foreach (KeyValuePair<string, ImproperMailInfo> keyVal in InvalidMailList)
                {
                    if (bStopProcess)
                    {
                        m_objLogFile.LogInformation("DownloadFolderMails ::::Error Set as : :: DownloadingStopExplicitly");
                        LastErrorCode = ErrorCode_Messages.DownloadingStopExplicitly;
                        break;
                    }
                    try
                    {
                        mailStatus = keyVal.Value;
                        m_objLogFile.LogInformation(CLASS_NAME + "Retrying for mail subject ::  " + mailStatus.Subject);
                        if (mailStatus.FolderName == folderName)  // download only contained in the same folder
                        {
                            sLoop = 0;
                            for (; sLoop < RETRY_DOWNLOADING_COUNT; sLoop++)
                            {
                                if (bStopProcess)
                                {
                                    break;
                                }

                                if (tcpClient != null && tcpClient.Connected)
                                {
                                    res = retryDownloading(mailStatus.UID, mailStatus.FolderName, mailStatus.EMLPath, ref sslStream);
                                    if (res != null)
                                    {
                                        mailProcessing = new MailManipulator();
                                        mailProcessing.eGetAttachment += new AttachmentFound1(m_objMailManipulator_eGetAttachment);
                                        mailProcessing.m_objMail = new Mail();

                                        // Retried mail is always treated as read, whatever its
                                        // flags were, giving keys such as "42-1".
                                        strEmailUniqueId = mailStatus.UID + "-1";
                                        mailProcessing.m_objMail.UnRead = false;

                                        mailid = new MailID(m_objMailbox.m_objMailboxID.m_strReaderID, m_objMailbox.m_objMailboxID.m_strMailboxID, p_folderId.m_strFolderID, strEmailUniqueId);
                                        // parse for mail header 
                                        isSuccess = false;
                                        m = ProcessMail(mailStatus.EMLPath, folderPath, mailid, true, null, downLoadParams.DownloadOnlyHeaders, mailProcessing, out isSuccess, res.isMailProper && res.result, mailStatus.UID);

                                        if (eGetMail != null)
                                        {
                                            if (isSuccess && m != null && !bStopProcess && res.isMailProper && res.result)
                                            {
                                                m_objLogFile.LogInformation(CLASS_NAME + " ProcessMail Raise mail event.");
                                                eGetMail(m);
                                                m_objLogFile.LogInformation(CLASS_NAME + " ProcessMail Out of mail event.");
                                                processedIds.Add(keyVal.Key);
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception _Exception)
                    {
                        m_objLogFile.LogError(CLASS_NAME, "While retrying Ids", _Exception);
                    }
                }//ends foreach
                m_objLogFile.LogInformation("Remove downloaded mails id");
                if (processedIds != null)
                {
                    foreach (string str in processedIds)
                    {
                        try
                        {
                            if (InvalidMailList.ContainsKey(str))//remove downloaded Items id from the failed list..
                            {
                                InvalidMailList.Remove(str);
                            }
                        }
                        catch (Exception _Exception)
                        {
                            m_objLogFile.LogError(CLASS_NAME, " [DownloadFolderMails] ", _Exception);
                        }
                    }
                }

            }
            catch (Exception _Exception)
            {
                m_objLogFile.LogError(CLASS_NAME, " [DownloadFolderMails] ", _Exception);
            }
            destinationEMLPath = null;
            recvResult = null;
            mailProcessing = null;
            mailid = null;
            m_objLogFile.LogInformation("Out of DownloadFolderMails");
        }

        /// <summary>
        /// Add mail to Invalid list if it donot contain any attachments..
        /// </summary>
        /// <param name="folderName"></param>
        /// <param name="p_folderId"></param>
        /// <param name="EmlFileName"></param>
        /// <param name="mailid"></param>
        /// <param name="uid"></param>
        private void AddUidInvalidList(string folderName, FolderID p_folderId, string EmlFileName, MailID mailid, string uid)
        {
            // Records a mail for retry after an exception. The FolderPath slot gets the quoted
            // IMAP name rather than the display path, and no subject is set. A null mailid makes
            // GetUniqueID throw, which is only logged, so nothing is added.
            ImproperMailInfo improperMail = new ImproperMailInfo();
            string key = null;
            try
            {
                improperMail.EMLPath = EmlFileName;
                improperMail.UID = uid;
                improperMail.FolderName = folderName;
                improperMail.FolderId = p_folderId;
                improperMail.FolderPath = folderName;
                key = mailid.GetUniqueID();
                if (!InvalidMailList.ContainsKey(key))
                {
                    InvalidMailList.Add(key, improperMail);
                    key = null;
                }
            }
            catch (Exception _Exception)
            {
                m_objLogFile.LogError(CLASS_NAME, "AddUidInvalidList", "adding mail not proper list", _Exception);
            }
        }
        /// <summary>
        /// Retry for re connection..
        /// </summary>
        /// <param name="sslStream"></param>
        /// <returns></returns>
        private bool ReconnectAndLogin(ref SslStream sslStream)
        {
            // Checks DNS first, then opens a new socket, TLS stream and login; the new stream
            // replaces the caller's by reference. No folder is selected afterwards, so callers
            // must send SELECT again.
            bool result = false;
            try
            {
                m_objLogFile.LogInformation(CLASS_NAME + "  --ReconnectAndLogin-- In ReconnectAndLogin method.");
                if (!InternetConnectionCheck())
                {
                    m_objLogFile.LogInformation(CLASS_NAME + "  --ReconnectAndLogin-- Network not available.");
                    return false;
                }
                CreateTcpClient(1);
                if (isUse_Max_Value)
                    tcpClient.ReceiveTimeout = int.MaxValue;
                else
                    tcpClient.ReceiveTimeout = RECEIVE_TIMEOUT;
                sslStream = new SslStream(tcpClient.GetStream());
                sslStream.ReadTimeout = 60000;

                if (AuthenticateAndLogin(ref sslStream))
                {
                    result = true;
                }
            }
            catch (Exception _Exception)
            {
                m_objLogFile.LogError(CLASS_NAME, " [ReconnectAndLogin] ", _Exception);
            }
            m_objLogFile.LogInformation(CLASS_NAME + "  --ReconnectAndLogin-- Out ReconnectAndLogin method.");
            return result;
        }

        /// <summary>
        /// Retry the connection if the main connection was closed..
        /// </summary>
        /// <param name="sslStream">Reference of current sslstream</param>
        /// <returns>TRUE/FALSE indicating whether retry connection is sucess or not..</returns>
        private bool retryConnection(string folderName, ref SslStream sslStream)
        {
            // Reconnects and then selects folderName. It returns the SELECT outcome, or false when
            // the reconnect fails.
            ReceiveResponseParams recvResult = null;
            try
            {
                m_objLogFile.LogInformation(CLASS_NAME + "  --retryConnection-- In retryConnection method.");
                // lets start the new connection..
                if (ReconnectAndLogin(ref sslStream))
                {
                    recvResult = new ReceiveResponseParams();
                    recvResult.command = "$ SELECT " + folderName + "\r\n";
                    recvResult.ssl = sslStream;
                    recvResult.bAppendDataTofile = false;
                    receiveResponse(recvResult);
                    return recvResult.result;
                }
                return false;
            }
            catch (Exception _Exception)
            {
                m_objLogFile.LogError(CLASS_NAME, " [retryConnection] ", _Exception);
            }
            m_objLogFile.LogInformation(CLASS_NAME + "  --retryConnection-- Out retryConnection method.");
            return recvResult.result;
        }

        /// <summary>
        /// Retry the downloading..
        /// </summary>
        /// <param name="uid">UID of the current mail that needs to retried</param>
        /// <param name="folderName">Folder selected</param>
        /// <param name="EmlFileName">Eml File path</param>
        /// <param name="sslStream">Reference of the current ssl stream</param>
        /// <returns></returns>
        private ReceiveResponseParams retryDownloading(string uid, string folderName, string EmlFileName, ref SslStream sslStream)
        {
            // Reuses the current stream when the socket and stream look usable, otherwise
            // reconnects; it returns null only when that reconnect fails. The same
            // ReceiveResponseParams serves the SELECT and then the FETCH, so a flag cleared by the
            // SELECT exchange stays cleared. A failed SELECT is returned as it is.
            ReceiveResponseParams recvResult = null;
            try
            {
                bool isRetry = false;
                if (tcpClient != null && tcpClient.Connected && sslStream != null && sslStream.CanRead && sslStream.CanWrite)
                {
                    isRetry = true;
                }
                else
                {
                    isRetry = ReconnectAndLogin(ref sslStream);
                }

                if (isRetry)
                {
                    // re select the folder..
                    recvResult = new ReceiveResponseParams();
                    recvResult.command = "$ SELECT " + folderName + "\r\n";
                    recvResult.ssl = sslStream;
                    recvResult.bAppendDataTofile = false;
                    receiveResponse(recvResult);
                    if (!recvResult.result)
                    {
                        return recvResult;
                    }
                    // receive the download of this mail.
                    recvResult.command = "$ UID FETCH " + uid + " body[]\r\n";
                    recvResult.ssl = sslStream;
                    recvResult.bAppendDataTofile = true;
                    recvResult.fileName = EmlFileName;
                    receiveResponse(recvResult);

                    return recvResult;
                }
            }
            catch (Exception _Exception)
            {
                m_objLogFile.LogError(CLASS_NAME, " [retryDownloading] ", _Exception);
            }
            return recvResult;
        }

        /// <summary>
        /// Used to appy date filteration before downloading..
        /// </summary>
        /// <param name="sslStream"></param>
        /// <param name="uid"></param>
        /// <returns></returns>
        private bool ApplyDateFilterBeforeDownloading(SslStream sslStream, string uid)
        {

            // Fetches only flags and header as text, parses them with Chilkat.Email, and allows
            // the download when the local date lies between From and To, both included. From on
            // day D and To on day D+2 let a mail from day D+1 through and reject one from day D+3.
            // A failed fetch or any parse error returns false, so the mail is skipped.
            m_objLogFile.LogInformation(CLASS_NAME + " ApplyDateFilterBeforeDownloading In ApplyDateFilterBeforeDownloading method.");
            ReceiveResponseParams recvResult = null;
            string ResultString = null;
            Email mail = null;
            bool isAllowDownload = false;
            try
            {
                // Download the mail header.
                recvResult = new ReceiveResponseParams();
                recvResult.command = "$ UID FETCH " + uid + " (FLAGS body[header])\r\n";
                recvResult.ssl = sslStream;
                recvResult.bAppendDataTofile = false;
                ResultString = receiveResponse(recvResult);
                if (!recvResult.result)
                    return isAllowDownload;
                mail = new Chilkat.Email();
                mail.SetFromMimeText(ResultString);
                if (!string.IsNullOrEmpty(downLoadParams.FromFilterDate) && !string.IsNullOrEmpty(downLoadParams.ToFilterDate))
                {
                    DateTime From_dt = Convert.ToDateTime(downLoadParams.FromFilterDate);
                    DateTime To_dt = Convert.ToDateTime(downLoadParams.ToFilterDate);
                    if (From_dt <= mail.LocalDate.Date && mail.LocalDate.Date <= To_dt)
                    {
                        isAllowDownload = true;
                    }
                    else
                    {
                        m_objLogFile.LogInformation(CLASS_NAME + " ApplyDateFilterBeforeDownloading --Filter out by the date filter.");
                        isAllowDownload = false;
                    }
                }
            }
            catch (Exception _Exception)
            {
                m_objLogFile.LogError(CLASS_NAME, " [ApplyDateFilterBeforeDownloading] ", _Exception);
            }
            ResultString = null;
            recvResult = null;
            if (mail != null)
            {
                mail.Dispose();
                mail = null;
            }
            m_objLogFile.LogInformation(CLASS_NAME + " ApplyDateFilterBeforeDownloading Out ApplyDateFilterBeforeDownloading method.");
            return isAllowDownload;

        }

        /// <summary>
        /// Perform the rename and delete operation in server.
        /// </summary>
        /// <param name="sslStream"></param>
        /// <param name="uid"></param>
        private string deleteTheMailAfterDownloadComplete(SslStream sslStream, string uid)
        {
            // Returns the UID the message got in the trash mailbox, or null. After a forced close,
            // each of the two commands is resent once, and only when one of up to three reconnects
            // succeeds.
            m_objLogFile.LogInformation(CLASS_NAME + " deleteTheMail In deleteTheMail method.");
            ReceiveResponseParams recvResult = null;
            string ResultString = null;
            string Uid = null;
            try
            {

                //set as delted                
                recvResult = new ReceiveResponseParams();
                recvResult.command = "$ UID STORE " + uid + " -FLAGS.silent (\\Deleted)\r\n";
                recvResult.ssl = sslStream;
                recvResult.bAppendDataTofile = false;
                ResultString = receiveResponse(recvResult);
                if (recvResult.isForceFullyCloseConnection)
                {
                    bool bRetry = false;
                    for (int kLoop = 0; kLoop < RETRY_DOWNLOADING_COUNT; kLoop++)
                    {
                        if (ReconnectAndLogin(ref sslStream))
                        {
                            bRetry = true;
                            break;
                        }
                    }
                    //retry
                    recvResult = new ReceiveResponseParams();
                    recvResult.command = "$ UID STORE " + uid + " -FLAGS.silent (\\Deleted)\r\n";
                    recvResult.ssl = sslStream;
                    recvResult.bAppendDataTofile = false;
                    if (bRetry)
                        ResultString = receiveResponse(recvResult);
                }


                //copy to trash folder..
                recvResult = new ReceiveResponseParams();
                // On a server with the UIDPLUS extension, the tagged OK carries [COPYUID validity
                // source-UID destination-UID]; RetriveTheCopiedUID takes the destination UID from
                // it.
                recvResult.command = "$ UID COPY " + uid + " \"[Gmail]/Trash\"\r\n";
                recvResult.ssl = sslStream;
                recvResult.bAppendDataTofile = false;
                ResultString = receiveResponse(recvResult);
                if (recvResult.isForceFullyCloseConnection)
                {
                    bool bRetry = false;
                    for (int kLoop = 0; kLoop < RETRY_DOWNLOADING_COUNT; kLoop++)
                    {
                        if (ReconnectAndLogin(ref sslStream))
                        {
                            bRetry = true;
                            break;
                        }
                    }
                    //retry
                    recvResult = new ReceiveResponseParams();
                    recvResult.command = "$ UID COPY " + uid + " \"[Gmail]/Trash\"\r\n";
                    recvResult.ssl = sslStream;
                    recvResult.bAppendDataTofile = false;
                    if (bRetry)
                        ResultString = receiveResponse(recvResult);
                }

                // When there is no reply text, for example while stopping or when the socket was
                // not writable, the result stays null.
                if (!string.IsNullOrEmpty(ResultString))
                {
                    Uid = RetriveTheCopiedUID(ResultString);
                }
            }
            catch (Exception _Exception)
            {
                m_objLogFile.LogError(CLASS_NAME, "deleteTheMail", _Exception);
            }
            recvResult = null;
            ResultString = null;

            m_objLogFile.LogInformation(CLASS_NAME + " deleteTheMail Out deleteTheMail method.");
            return Uid;
        }

        /// <summary>
        /// Perform the rename and delete operation in server.
        /// </summary>
        /// <param name="sslStream"></param>
        /// <param name="uid"></param>
        private void deleteTheMail(SslStream sslStream, string uid)
        {
            // Single-mail version of the whole removal on one connection: copy to trash, select
            // the trash mailbox, flag the copy \Deleted and \Seen, then EXPUNGE. It leaves the
            // trash mailbox selected, so a caller must SELECT its own folder again.
            m_objLogFile.LogInformation(CLASS_NAME + " deleteTheMail In deleteTheMail method.");
            ReceiveResponseParams recvResult = null;
            string ResultString = null;
            string Uid = null;
            try
            {

                //set as delted                
                recvResult = new ReceiveResponseParams();
                recvResult.command = "$ UID STORE " + uid + " -FLAGS.silent (\\Deleted)\r\n";
                recvResult.ssl = sslStream;
                recvResult.bAppendDataTofile = false;
                ResultString = receiveResponse(recvResult);


                //copy to trash folder..
                recvResult = new ReceiveResponseParams();
                recvResult.command = "$ UID COPY " + uid + " \"[Gmail]/Trash\"\r\n";
                recvResult.ssl = sslStream;
                recvResult.bAppendDataTofile = false;
                ResultString = receiveResponse(recvResult);

                Uid = RetriveTheCopiedUID(ResultString);

                // slected the folder..
                recvResult = new ReceiveResponseParams();
                recvResult.command = "$ SELECT \"[Gmail]/Trash\"\r\n";
                recvResult.ssl = sslStream;
                recvResult.bAppendDataTofile = false;
                receiveResponse(recvResult);
                if (recvResult.result)
                {
                    // set the UID as deleted..
                    recvResult = new ReceiveResponseParams();
                    recvResult.command = "$ UID STORE " + Uid + " +FLAGS.silent (\\Deleted \\Seen)\r\n";
                    recvResult.ssl = sslStream;
                    recvResult.bAppendDataTofile = false;
                    ResultString = receiveResponse(recvResult);
                }

                // expunge..
                recvResult = new ReceiveResponseParams();
                recvResult.command = "$ EXPUNGE\r\n";
                recvResult.ssl = sslStream;
                recvResult.bAppendDataTofile = false;
                ResultString = receiveResponse(recvResult);
            }
            catch (Exception _Exception)
            {
                m_objLogFile.LogError(CLASS_NAME, "deleteTheMail", _Exception);
            }
            recvResult = null;
            ResultString = null;
            Uid = null;
            m_objLogFile.LogInformation(CLASS_NAME + " deleteTheMail Out deleteTheMail method.");
        }

        /// <summary>
        /// Used to retrive the uid from the server after move operation.
        /// </summary>
        /// <param name="ResultString"></param>
        /// <returns></returns>
        private string RetriveTheCopiedUID(string ResultString)
        {
            // Takes the text from the first "[" up to the first "]" and returns its last
            // space-separated token. "$ OK [COPYUID 7 42 99] Success" gives "[COPYUID 7 42 99",
            // whose last token is "99". Without brackets, Substring throws and null is returned.
            m_objLogFile.LogInformation(CLASS_NAME + " RetriveTheCopiedUID In RetriveTheCopiedUID method.");
            string uid = null;
            string intermediateString = null;
            int start = 0;
            int end = 0;
            string[] arr = null;
            try
            {
                start = ResultString.IndexOf("[");
                end = ResultString.IndexOf("]");

                intermediateString = ResultString.Substring(start, end - start);
                arr = intermediateString.Split(' ');
                uid = arr[arr.Length - 1];
                uid = uid.Trim();
            }
            catch (Exception _Exception)
            {
                m_objLogFile.LogError(CLASS_NAME, "RetriveTheCopiedUID", _Exception);
            }
            intermediateString = null;
            arr = null;
            m_objLogFile.LogInformation(CLASS_NAME + " RetriveTheCopiedUID Out RetriveTheCopiedUID method.");
            return uid;
        }

        /// <summary>
        /// Month's are represented in the IMAP command search as Jan, Feb, Mar insted of 1,2,3,4..
        /// </summary>
        /// <param name="number">Month in number form</param>
        /// <returns>Month in short text form</returns>
        private string getMonthValue(int number)
        {
            // Maps 1 to 12 to the CloudMessage month texts used in IMAP SEARCH dates; any other
            // number returns null.
            string result = null;
            try
            {
                switch (number)
                {
                    case 1:
                        result = CloudMessage.January;
                        break;
                    case 2:
                        result = CloudMessage.February;
                        break;
                    case 3:
                        result = CloudMessage.March;
                        break;
                    case 4:
                        result = CloudMessage.April;
                        break;
                    case 5:
                        result = CloudMessage.May;
                        break;
                    case 6:
                        result = CloudMessage.June;
                        break;
                    case 7:
                        result = CloudMessage.July;
                        break;
                    case 8:
                        result = CloudMessage.August;
                        break;
                    case 9:
                        result = CloudMessage.September;
                        break;
                    case 10:
                        result = CloudMessage.October;
                        break;
                    case 11:
                        result = CloudMessage.November;
                        break;
                    case 12:
                        result = CloudMessage.December;
                        break;
                }
            }
            catch (Exception _Exception)
            {
                m_objLogFile.LogError(CLASS_NAME, "[ getMonthValue ] ", _Exception);
            }
            return result;
        }

        /// <summary>
        /// Retrive all the UID from the selected server..
        /// </summary>
        /// <param name="sslStream"></param>
        /// <returns></returns>
        private Dictionary<string, string> GetUIDList(bool ResumeDownloading, string LastDownloadedUid, SslStream sslStream)
        {
            // Builds a map from UID to Read or Unread for the selected folder. With both filter
            // dates set, a UID SEARCH first restricts the candidates. A UID FETCH of FLAGS and UID
            // is then parsed, and each UID above LastDownloadedUid (and in the search result, when
            // filtering) is kept. It returns null when the flags fetch gives no text.
            string ResultString = null;
            string[] UIDSplit = null;
            ReceiveResponseParams recvResult = null;
            Dictionary<string, string> uidList = null;
            string[] UidArr = null;
            List<string> uidList1 = null;
            string[] uidListArr1 = null;
            string date_Before = null;
            int uid_downloaded = 0;
            string forDateBeforeResults = null;
            try
            {
                m_objLogFile.LogInformation(CLASS_NAME + " [GetUIDList] In GetUIDList method");

                if (!string.IsNullOrEmpty(LastDownloadedUid))
                {
                    // Stays 0 when no UID is given, so the later mailid > uid_downloaded test
                    // keeps everything.
                    uid_downloaded = Convert.ToInt32(LastDownloadedUid);
                }

                if (!string.IsNullOrEmpty(downLoadParams.ToFilterDate) && !string.IsNullOrEmpty(downLoadParams.FromFilterDate))
                {
                    try
                    {
                        // IMAP BEFORE excludes its own day, so the To date is moved one day
                        // forward to include it; SINCE includes its day. Both dates are written as
                        // day, month text and year joined by hyphens.
                        DateTime date = Convert.ToDateTime(downLoadParams.ToFilterDate);
                        DateTime dateBefore = date.AddDays(1);
                        date_Before = dateBefore.Day + "-" + getMonthValue(dateBefore.Month) + "-" + dateBefore.Year;
                        DateTime FromDate = Convert.ToDateTime(downLoadParams.FromFilterDate);
                        DateTime forDateBefore = FromDate;
                        if (isUseOneDayBefore_FromDate)
                            forDateBefore = FromDate.AddDays(-1);
                        forDateBeforeResults = forDateBefore.Day + "-" + getMonthValue(forDateBefore.Month) + "-" + forDateBefore.Year;
                    }
                    catch (Exception)
                    {
                    }

                    // A date that failed to parse above leaves its part null, and the command then
                    // carries empty text in that place.
                    recvResult = new ReceiveResponseParams();
                    if (ResumeDownloading)
                    {
                        if (!string.IsNullOrEmpty(LastDownloadedUid))
                        {
                            // Resume asks only for UIDs after the last one processed:
                            // LastDownloadedUid "41" gives "UID 42:*".
                            int nextUid = Convert.ToInt32(LastDownloadedUid);
                            nextUid++;
                            recvResult.command = "$ UID SEARCH SINCE " + forDateBeforeResults + " BEFORE " + date_Before + " UID " + nextUid.ToString() + ":*\r\n";
                            m_objLogFile.LogInformation(CLASS_NAME + " Command is " + recvResult.command);
                        }
                        else
                        {
                            recvResult.command = "$ UID SEARCH SINCE " + forDateBeforeResults + " BEFORE " + date_Before + " UID 1:*\r\n";
                            m_objLogFile.LogInformation(CLASS_NAME + " Command is " + recvResult.command);
                        }
                    }
                    else
                    {
                        recvResult.command = "$ UID SEARCH SINCE " + forDateBeforeResults + " BEFORE " + date_Before + " UID 1:*\r\n";
                        m_objLogFile.LogInformation(CLASS_NAME + " Command is " + recvResult.command);
                    }
                    recvResult.ssl = sslStream;
                    recvResult.bAppendDataTofile = false;
                    ResultString = receiveResponse(recvResult) ?? string.Empty;

                    // With an empty reply the other tests are always true, so this amounts to one
                    // recursive retry while UidList_Retried is false. A second empty reply sets
                    // NetConnectionDisconnected.
                    if (string.IsNullOrEmpty(ResultString) && !ResultString.Contains("FETCH") && !ResultString.Contains("$ OK Success") && !UidList_Retried)
                    {
                        UidList_Retried = true;
                        uidList = GetUIDList(ResumeDownloading, LastDownloadedUid, sslStream);
                        return uidList;
                    }
                    else if (string.IsNullOrEmpty(ResultString))
                    {
                        m_objLogFile.LogInformation("GetUIDList ::::Error Set as : :: ErrorCode_Messages.NetConnectionDisconnected");
                        LastErrorCode = ErrorCode_Messages.NetConnectionDisconnected;
                    }

                    // Strips the untagged SEARCH prefix, the tagged status, stray asterisks and
                    // any leftover SEARCH word, leaving only space-separated UIDs.
                    if (recvResult.result)
                    {
                        if (ResultString.Contains("* SEARCH "))
                        {
                            ResultString = ResultString.Replace("* SEARCH ", "").Trim();
                        }
                        if (ResultString.Contains("$ OK SEARCH completed (Success)"))
                        {
                            ResultString = ResultString.Replace("$ OK SEARCH completed (Success)", "").Trim();
                        }
                        ResultString = ResultString.Trim();
                        if (ResultString.Contains("*"))
                        {
                            ResultString = ResultString.Replace("*", "").Trim();
                        }
                        if (ResultString.ToUpper().Contains("SEARCH"))
                        {
                            ResultString = ResultString.ToUpper().Replace("SEARCH", "").Trim();
                        }
                        int Arr1_length = 0, Arr2_length = 0;
                        string[] UIDResult = null;

                        // The tokens become uidList1, the set the FETCH results are checked
                        // against. An empty result still splits into one empty token, so the list
                        // is not empty and simply matches no UID.
                        UIDSplit = Regex.Split(ResultString, " ");

                        if (uidListArr1 != null)
                            Arr1_length = uidListArr1.Length;
                        if (UIDSplit != null)
                        {
                            Arr2_length = UIDSplit.Length;
                            Arr1_length = Arr1_length + UIDSplit.Length;
                        }
                        UIDResult = new String[Arr1_length];
                        //copy 1st array to final array..
                        if (UIDSplit != null)
                            UIDSplit.CopyTo(UIDResult, 0);
                        if (uidListArr1 != null)
                            uidListArr1.CopyTo(UIDResult, Arr2_length);
                        if (UIDResult != null)
                            uidList1 = new List<string>(UIDResult);

                        if (uidList1 == null || uidList1.Count == 0)
                        {
                            uidList = null;
                            return uidList;
                        }
                        UIDResult = null;
                    }

                }

                // Fetches flags for the same range: from LastDownloadedUid + 1 when resuming,
                // otherwise from UID 1.
                if (ResumeDownloading)
                {
                    recvResult = new ReceiveResponseParams();
                    //perform search for FLAGS
                    if (!string.IsNullOrEmpty(LastDownloadedUid))
                    {
                        int i = Convert.ToInt32(LastDownloadedUid);
                        i++;
                        recvResult.command = "$ UID FETCH " + i.ToString() + ":* (FLAGS UID)\r\n";
                    }
                    else
                    {
                        recvResult.command = "$ UID FETCH 1:* (FLAGS UID)\r\n";
                    }
                    recvResult.ssl = sslStream;
                    recvResult.bAppendDataTofile = false;
                    ResultString = receiveResponse(recvResult);

                    // A non-empty reply that has neither FETCH data nor the tagged OK triggers one
                    // recursive retry, guarded by UidList_Retried.
                    if (!string.IsNullOrEmpty(ResultString) && !ResultString.Contains("FETCH") && !ResultString.Contains("$ OK Success") && !UidList_Retried)
                    {
                        UidList_Retried = true;
                        uidList = GetUIDList(ResumeDownloading, LastDownloadedUid, sslStream);
                        return uidList;
                    }
                }
                else
                {
                    recvResult = new ReceiveResponseParams();
                    recvResult.command = "$ UID FETCH 1:* (FLAGS UID)\r\n";
                    recvResult.ssl = sslStream;
                    recvResult.bAppendDataTofile = false;
                    ResultString = receiveResponse(recvResult);
                }

                if (!string.IsNullOrEmpty(ResultString))
                {
                    uidList = new Dictionary<string, string>();
                    // Splitting on "FETCH" leaves one piece per message, each starting with its
                    // attribute list. The text before the first FETCH, such as "* 1 ", has no ")"
                    // and is skipped below.
                    UidArr = Regex.Split(ResultString, "FETCH");
                }
                if (UidArr != null)
                {
                    string arrItem = null;
                    string[] arrValues = null;
                    string UidValue = null;
                    string FlagValue = null;
                    foreach (String item in UidArr)
                    {
                        arrItem = null;
                        arrValues = null;
                        UidValue = null;
                        FlagValue = null;

                        try
                        {
                            // For " (FLAGS (\Seen) UID 42)", cutting before the last ")" gives
                            // "(FLAGS (\Seen) UID 42", and splitting on "UID" yields flags "(FLAGS
                            // (\Seen) " and UID " 42". For "(UID 42 FLAGS (\Seen))" the split is
                            // on "FLAGS", and the UID part is cut from "UID" onward and stripped
                            // down to "42".
                            int length = item.LastIndexOf(")");
                            if (length == -1) continue;
                            arrItem = item.Substring(0, length);
                            arrItem = arrItem.Trim();
                            if (arrItem.StartsWith("(FLAGS"))
                            {
                                arrValues = Regex.Split(arrItem, "UID");
                                UidValue = arrValues[1];
                                FlagValue = arrValues[0];
                            }
                            else if (arrItem.StartsWith("(UID"))
                            {
                                arrValues = Regex.Split(arrItem, "FLAGS");
                                UidValue = arrValues[0];
                                if (UidValue.Contains("UID"))
                                {
                                    UidValue = UidValue.Substring(UidValue.IndexOf("UID"));
                                }
                                if (UidValue.Contains("UID"))
                                {
                                    UidValue = UidValue.Replace("UID", "").Trim();
                                }



                                FlagValue = arrValues[1];
                            }
                            if (UidValue.Contains("("))
                            {
                                UidValue = UidValue.Replace("(", "").Trim();
                            }

                            //add understrand the 2nd case
                            if (UidValue.Contains("UID"))
                            {
                                UidValue = UidValue.Replace("UID", "").Trim();
                            }

                            UidValue = UidValue.Trim();
                            // With a date range, only UIDs returned by the SEARCH are kept;
                            // without one, every UID in the FETCH reply qualifies.
                            if (uidList1 != null && !string.IsNullOrEmpty(downLoadParams.ToFilterDate) && !string.IsNullOrEmpty(downLoadParams.FromFilterDate))
                            {
                                if (uidList1.Contains(UidValue))  //incremental upload
                                {
                                    int mailid = Convert.ToInt32(UidValue);
                                    // A second guard against already processed UIDs, on top of the
                                    // n:* range in the command.
                                    if (mailid > uid_downloaded)
                                    {
                                        // \Seen in the flags means read; anything else is stored
                                        // as unread. A duplicate UID makes Add throw, which the
                                        // catch below logs before moving on.
                                        if (FlagValue.Contains(@"\Seen"))
                                        {

                                            uidList.Add(UidValue, Flags.Read.ToString());
                                        }
                                        else
                                        {
                                            uidList.Add(UidValue, Flags.Unread.ToString());
                                        }
                                    }
                                }
                            }
                            else
                            {
                                int mailid = Convert.ToInt32(UidValue);
                                if (mailid > uid_downloaded)
                                {
                                    if (FlagValue.Contains(@"\Seen"))
                                    {

                                        uidList.Add(UidValue, Flags.Read.ToString());
                                    }
                                    else
                                    {
                                        uidList.Add(UidValue, Flags.Unread.ToString());
                                    }
                                }
                            }
                        }
                        catch (Exception _Exception)
                        {
                            m_objLogFile.LogError(CLASS_NAME, " [DownloadFolderMails:Downloading mail] ", _Exception);
                        }

                        arrItem = null;
                        arrValues = null;
                        UidValue = null;
                        FlagValue = null;
                    }
                }
                else
                {
                    m_objLogFile.LogError(CLASS_NAME, "GetUIDList", "Uid list is empty");
                }
                return uidList;
            }
            catch (Exception _Exception)
            {
                // An exception outside the per-item loop returns whatever uidList holds at that
                // point, possibly null.
                m_objLogFile.LogError(CLASS_NAME, " [GetUIDList] ", _Exception);
            }
            m_objLogFile.LogInformation(CLASS_NAME + " [GetUIDList] Out GetUIDList method");
            return uidList;

        }

        /// <summary>
        /// Used to Parse for flag.
        /// </summary>
        /// <param name="ResultString"></param>
        /// <returns></returns>
        private string getMailFlag(string ResultString)
        {
            // Returns "read" when the text lacks \Seen and null when it contains it.
            string mailFlag = null;
            try
            {
                m_objLogFile.LogInformation(CLASS_NAME + " getMailFlag In getMailFlag Method.");
                if (!ResultString.Contains(@"\Seen"))
                {
                    mailFlag = "read";
                }
                if (!ResultString.Contains(@"\Seen"))
                {
                    mailFlag = "read";
                }
            }
            catch (Exception _Exception)
            {
                m_objLogFile.LogError(CLASS_NAME, " [getMailFlag] ", _Exception);
            }
            m_objLogFile.LogInformation(CLASS_NAME + " getMailFlag Out getMailFlag Method.");
            return mailFlag;
        }

        /// <summary>
        /// Process mail.
        /// </summary>
        /// <param name="emlFileName"></param>
        /// <param name="folderName"></param>
        /// <param name="mailid"></param>
        /// <param name="raiseEvent"></param>
        /// <param name="filterOption"></param>
        /// <param name="DownloadOnlyHeaders"></param>
        /// <param name="mailProcessing"></param>
        /// <param name="IsSuccess"></param>
        /// <param name="IsProperDownloaded"></param>
        /// <param name="uid"></param>
        /// <returns></returns>
        private Mail ProcessMail(string emlFileName, string folderName, MailID mailid, bool raiseEvent, AttachFilterOptions filterOption, bool DownloadOnlyHeaders, MailManipulator mailProcessing, out bool IsSuccess, bool IsProperDownloaded, string uid)
        {
            // Parses one downloaded .eml into a Mail and records it in the folder's MailList the
            // first time its key appears. IsSuccess becomes true only after every step ran. The
            // Mail is returned even when a later step threw, and null is returned when a stop is
            // pending.
            string key = null;
            Mail mail = null;
            IsSuccess = false;
            try
            {
                m_objLogFile.LogInformation(CLASS_NAME + " ProcessMail In ProcessMail Method.");
                if (bStopProcess)
                {
                    IsSuccess = false;
                    return null;
                }

                // The file is loaded and saved back in place through Chilkat before the header
                // mapping reads it.
                Chilkat.Email m = new Chilkat.Email();
                m.LoadEml(emlFileName);
                m.SaveEml(emlFileName);
                m.Dispose();
                m = null;

                mailProcessing.m_objMail.m_objMailID = mailid;
                mailProcessing.m_objMail.m_strEMLFilePath = emlFileName;
                mailProcessing.m_objMail.m_objIPMClassType = IPMClassType.Email;
                mailProcessing.MailHeaderPropertiesMapping(emlFileName, folderName, DestinationPath, filterOption);

                mail = mailProcessing.m_objMail;
                // Detached from the manipulator, so the returned Mail is not shared with it.
                mailProcessing.m_objMail = null;
                // MailManipulator computes the MD5 from the mapped Mail, and it is stored on that
                // Mail.
                string strMd5 = mailProcessing.GetMD5Value(mail);
                mail.MD5 = strMd5;
                mail.m_strFolderPath = folderName;
                strMd5 = null;
                key = mailid.GetUniqueID();
                MailEntry mEntry;
                if (folderList.ContainsKey(mailid.m_objFolderID.m_strFolderID))
                {
                    if (folderList[mailid.m_objFolderID.m_strFolderID].MailList == null)
                        folderList[mailid.m_objFolderID.m_strFolderID].MailList = new Dictionary<string, MailEntry>();
                    // The first record for a key wins. Later calls with the same key, such as
                    // those from ProcessDownloadedMail, do not change the stored path or proper
                    // flag.
                    if (!folderList[mailid.m_objFolderID.m_strFolderID].MailList.ContainsKey(key))
                    {
                        mEntry = new MailEntry();
                        mEntry.EmlFileName = emlFileName;
                        mEntry.IsproperDownloaded = IsProperDownloaded;
                        mEntry.Mail_Uid = uid;
                        folderList[mailid.m_objFolderID.m_strFolderID].MailList.Add(key, mEntry);
                    }
                }
                IsSuccess = true;
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError(CLASS_NAME, " [ProcessMail] ", ex);
            }

            mailProcessing = null;
            key = null;

            m_objLogFile.LogInformation(CLASS_NAME + " ProcessMail Out ProcessMail Method.");
            return mail;
        }

        /// <summary>
        ///  Raise attachment event.
        /// </summary>
        /// <param name="p_obj"></param>
        private void m_objMailManipulator_eGetAttachment(object p_obj)
        {
            // Forwards attachments found while parsing to eGetAttachment, dropping them once a
            // stop is requested.
            if (bStopProcess)
            {
                return;
            }
            if (eGetAttachment != null)
            {
                eGetAttachment(p_obj);
            }
        }
        /// <summary>
        /// Printable means ASCII space through tilde, 0x20 to 0x7E.
        /// </summary>
        private static bool isPrintable(char c)
        {
            // Check if this is a printable character
            return c >= ' ' && c <= '~';
        }


        /// <summary>
        /// This function is used to encode the mail box name.
        /// </summary>
        /// <param name="text">text needs to be encoded</param>
        /// <returns>return encoded text</returns>
        public string encode(string text)
        {
            // Encodes a mailbox name segment in the IMAP modified UTF-7 style. Printable ASCII
            // stays as it is, and each run of other characters is UTF-7 encoded with '+' replaced
            // by '&' and '/' by ','. A name that is all printable is returned unchanged.
            bool bAllPrintable = true;
            StringBuilder sb = null;
            StringBuilder run = null;
            try
            {
                for (int k = 0; bAllPrintable && k < text.Length; k++)
                {
                    bAllPrintable = isPrintable(text[k]) && text != "&";
                }
                if (bAllPrintable)
                    return text;

                // Encode non-printable runs
                sb = new StringBuilder();
                run = new StringBuilder();
                for (int k = 0; k < text.Length; k++)
                {
                    char orgchar = text[k];
                    if (isPrintable(orgchar))
                    {
                        // Are we just coming off a run?
                        if (run.Length > 0)
                        {
                            // The encoded run is flushed when a printable character ends it, and
                            // again after the loop for a run at the end of the name.
                            sb.Append(Encoding.UTF8.GetString(Encoding.UTF7.GetBytes(run.ToString())).Replace('/', ',').Replace('+', '&'));
                            run = new StringBuilder();
                        }

                        // Add the printable character
                        if (orgchar == '&')
                            sb.Append("&-");  // Ampersands are a special case
                        else
                            sb.Append(orgchar);
                    }
                    else
                    {
                        run.Append(orgchar);
                    }
                }
                if (run.Length > 0)
                {
                    sb.Append(Encoding.UTF8.GetString(Encoding.UTF7.GetBytes(run.ToString())).Replace('/', ',').Replace('+', '&'));
                }
            }
            catch (Exception)
            {
            }
            run = null;
            return sb.ToString();
        }


        /// <summary>
        /// Generate folder object for the folder path.
        /// </summary>
        /// <param name="FolderPath">folder path</param>
        /// <returns></returns>
        private FolderID generateFolderObject(string FolderPath)
        {
            // Registers a folder path, and by recursing on the part before its last '/', every
            // parent first, so parents are added and announced before their children. A path
            // already registered returns its existing ID. Top-level folders take the mailbox ID as
            // their parent.
            int index = 0;
            string Parent_folderPath = null;
            Folder folder = null;
            FolderID folderId = null;
            FolderID parentFolderId = null;
            string folderRemovedPath = null;
            FolderContainEntry folderEntry = null;
            string key = null;
            try
            {
                m_objLogFile.LogInformation(CLASS_NAME + " generateFolderObject In generateFolderObject method.");
                if (bStopProcess)
                    return null;
                if (string.IsNullOrEmpty(FolderPath))
                    return null; // check for null in FolderPath
                // The key and the FolderID string are both the MD5 of the lower-cased path, so
                // "Inbox" and "INBOX" map to the same entry.
                key = createMD5Hash(FolderPath.ToLower()); // generate MD5 Hash for key
                if (bStopProcess)
                    return null;
                if (folderList.ContainsKey(key)) // check for existance of key
                {
                    folderEntry = folderList[key];
                    if (folderEntry != null) // if key contains folder information, return the folderid object..
                    {
                        return folderEntry.foder.m_objFolderID;
                    }
                }
                if (FolderPath.Contains("/"))
                {
                    index = FolderPath.LastIndexOf('/');
                }
                // index stays 0 for names without '/', and also when the only '/' is the first
                // character, so both cases are treated as top-level.
                if (index > 0)
                {
                    Parent_folderPath = FolderPath.Substring(0, index);
                }
                if (index > 0)
                {
                    folderRemovedPath = FolderPath.Substring(index + 1);
                }
                else
                {
                    folderRemovedPath = FolderPath;
                }

                // Only the display name, the last segment, is encoded; the SELECT name built below
                // keeps the raw path.
                string encodedFolder = encode(folderRemovedPath);
                if (!string.IsNullOrEmpty(encodedFolder))
                {
                    folderRemovedPath = encodedFolder;
                }

                folderId = new FolderID(m_objMailbox.m_objMailboxID.m_strReaderID, m_objMailbox.m_objMailboxID.m_strMailboxID, key, FolderType.EMAIL);
                parentFolderId = generateFolderObject(Parent_folderPath);
                if (bStopProcess)
                    return null;
                if (parentFolderId == null)
                {
                    folder = new Folder(folderId, m_objMailbox.m_strMailboxName, m_objMailbox.m_objMailboxID.m_strMailboxID, folderRemovedPath);
                }
                else
                {
                    folder = new Folder(folderId, m_objMailbox.m_strMailboxName, parentFolderId.m_strFolderID, folderRemovedPath);
                }
                folder.m_FolderType = FolderType.EMAIL;

                if (FolderPath.Contains("/"))
                {
                    index = FolderPath.LastIndexOf('/');
                }
                Parent_folderPath = FolderPath;

                if (Parent_folderPath.Contains("/"))
                {
                    Parent_folderPath = Parent_folderPath.Replace("/", "\\");
                }
                // The display path uses backslashes under the mailbox name: "Work/Projects" in
                // mailbox "M" gives \\M\Work\Projects\.
                folder.m_folderPath = @"\\" + m_objMailbox.m_strMailboxName + @"\" + Parent_folderPath + @"\";

                folderEntry = new FolderContainEntry();
                folderEntry.foder = folder;
                // The raw path in double quotes is the name sent with SELECT, DELETE-phase
                // reselects and retries.
                folderEntry.DownloadFolderName = ("\"" + FolderPath + "\"");
                folderList.Add(folderId.m_strFolderID, folderEntry);

                if (eGetFolder != null && !bStopProcess)
                {
                    eGetFolder(folder);
                }
            }
            catch (Exception _Exception)
            {
                m_objLogFile.LogError(CLASS_NAME, " [ generateFolderObject ] ", _Exception);
            }
            Parent_folderPath = null;
            folder = null;
            parentFolderId = null;
            folderRemovedPath = null;
            folderEntry = null;
            key = null;
            m_objLogFile.LogInformation(CLASS_NAME + " generateFolderObject Out generateFolderObject method.");
            return folderId;
        }

        /// <summary>
        /// Get MD5 hash..
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        private string createMD5Hash(string input)
        {
            // Returns 32 uppercase hex characters. Encoding.ASCII turns each non-ASCII character
            // into '?', so paths that differ only in such characters give the same key.
            StringBuilder sb = new StringBuilder();
            try
            {
                MD5 md5Hash = MD5.Create();
                byte[] inputBytes = Encoding.ASCII.GetBytes(input);
                byte[] hash = md5Hash.ComputeHash(inputBytes);

                for (int i = 0; i < hash.Length; i++)
                {
                    if (bStopProcess)
                        break;
                    sb.Append(hash[i].ToString("X2"));
                }
                inputBytes = null;
                hash = null;
            }
            catch (Exception _Exception)
            {
                m_objLogFile.LogError(CLASS_NAME, "createMD5Hash", _Exception);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Create TCP Connection to the selected cloud.
        /// </summary>
        /// <param name="numOfAttempToCreateTCPClient"></param>
        private void CreateTcpClient(int numOfAttempToCreateTCPClient)
        {
            // Closes any old client first, then connects to the host and port. Each failure sleeps
            // 10 ms and recurses with the next count. Counts 1 to 3 try to connect and count 4
            // does nothing, so after three failures no exception escapes and tcpClient is left
            // null.
            string func = "[ CreateTcpClient ] ";
            try
            {
                m_objLogFile.LogInformation(CLASS_NAME + " " + func + " In CreateTcpClient method.");
                if (bStopProcess)
                    return;
                if (numOfAttempToCreateTCPClient <= 3)
                {
                    closeTCPConnection();
                    tcpClient = new TcpClient(hostName, PortNumber);
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError(CLASS_NAME, func, ex);
                Thread.Sleep(10);
                CreateTcpClient(numOfAttempToCreateTCPClient = numOfAttempToCreateTCPClient + 1);
            }
            m_objLogFile.LogInformation(CLASS_NAME + " " + func + " out CreateTcpClient method.");
        }
        /// <summary>
        /// This method used to authenticate the service, create a secure connection with the service
        /// and login into the service using the credentials provided..
        /// </summary>
        /// <param name="ssl">Ref SslStream class</param>
        /// <returns></returns>
        private bool AuthenticateAndLogin(ref SslStream ssl)
        {
            // Performs the TLS handshake, reads the server greeting, then sends LOGIN. Only a
            // rejected LOGIN sets LoginFailed. A failed handshake or an exception returns false
            // with LastErrorCode untouched, which callers treat as a connection problem.
            string func = "[ AuthenticateAndLogin ] ";
            string ResultString = null;
            bool Success = false;
            ReceiveResponseParams recvResult = null;
            int val = 0;
            try
            {
                m_objLogFile.LogInformation(CLASS_NAME + " " + func + " In AuthenticateAndLogin method.");
                if (bStopProcess)
                    return false;

                // AuthenticateASClient already tries up to four times; if all fail, this loop
                // calls it up to three more times.
                bool bAuthenticated = AuthenticateASClient(ref ssl, 1);
                if (!bAuthenticated)
                {
                    while (val < RETRY_DOWNLOADING_COUNT)
                    {
                        val++;
                        if (AuthenticateASClient(ref ssl, 1))
                        {
                            bAuthenticated = true;
                            val = RETRY_DOWNLOADING_COUNT;
                        }
                    }
                }

                if (bAuthenticated)
                {
                    m_objLogFile.LogInformation(CLASS_NAME + " " + func + " AuthenticateASClient authenticate host successfully");
                    recvResult = new ReceiveResponseParams();
                    // An empty command writes nothing and reads once, consuming the greeting so it
                    // is not mistaken for the LOGIN reply.
                    recvResult.command = "";
                    recvResult.ssl = ssl;
                    recvResult.bAppendDataTofile = false;
                    receiveResponse(recvResult);

                    recvResult = new ReceiveResponseParams();
                    // Credentials go through QuoteImapString, so quotes, backslashes and line
                    // breaks cannot split the command; receiveResponse masks this command in the
                    // log.
                    recvResult.command = "$ LOGIN " + QuoteImapString(m_sUserName) + " " + QuoteImapString(m_sPassword) + "\r\n";
                    recvResult.ssl = ssl;
                    recvResult.bAppendDataTofile = false;
                    ResultString = receiveResponse(recvResult);

                    // A null reply makes chkForSuccessfulResponse throw, and the catch then
                    // returns false without setting LoginFailed.
                    Success = chkForSuccessfulResponse(ResultString);
                    if (!Success)
                    {
                        m_objLogFile.LogInformation(func + " ::::Error Set as : :: LoginFailed");
                        LastErrorCode = ErrorCode_Messages.LoginFailed;
                        m_objLogFile.LogInformation(CLASS_NAME + " " + func + " Login Failed ");
                    }
                    else
                    {
                        m_objLogFile.LogInformation(CLASS_NAME + " " + func + " Login successfully");
                    }
                }
                else
                {
                    m_objLogFile.LogInformation(CLASS_NAME + " " + func + " AuthenticateASClient failed");
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError(CLASS_NAME, func, ex);
            }
            ResultString = null;
            m_objLogFile.LogInformation(CLASS_NAME + " " + func + " Out AuthenticateAndLogin method.");
            return Success;
        }

        /// <summary>
        /// Write a value as an IMAP quoted string.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string QuoteImapString(string value)
        {
            // Strips CR and LF, then escapes backslashes before quotes, so the backslash added for
            // a quote is not doubled: a"b\c becomes "a\"b\\c". Null becomes an empty quoted
            // string.
            if (value == null)
                value = string.Empty;
            return "\"" + value.Replace("\r", "").Replace("\n", "").Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }

        /// <summary>
        /// Login into a cloud service. Contains the success string message
        /// </summary>
        /// <param name="response">Server response</param>
        /// <returns></returns>
        private bool chkForSuccessfulResponse(string response)
        {
            // Accepts any reply containing "$ OK" or "Success" anywhere in the text.
            if (response.Contains(@"$ OK") || response.Contains("Success") || response.Contains(@"$ OK AUTHENTICATE"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Create an authenticated client..
        /// </summary>
        /// <param name="sslStream">Ref SslStream class</param>
        /// <param name="AttemptToAuthenticateCnt">Count for authenticate client attempts</param>
        /// <returns></returns>
        private bool AuthenticateASClient(ref SslStream sslStream, int AttemptToAuthenticateCnt)
        {
            // Recursion counts the attempts: counts 1 to 4 call AuthenticateAsClient with a
            // one-second pause after each failure, and count 5 does nothing and returns false. The
            // error is logged only from the fourth failure on.
            bool result = false;
            try
            {
                m_objLogFile.LogInformation(CLASS_NAME + "  --AuthenticateASClient-- In AuthenticateASClient method.");
                if (bStopProcess)
                    return false;
                if (AttemptToAuthenticateCnt <= 4)
                {
                    sslStream.AuthenticateAsClient(hostName); result = true;
                }
            }
            catch (Exception ex)
            {
                if (AttemptToAuthenticateCnt >= 4)
                {
                    m_objLogFile.LogError(CLASS_NAME, " AuthenticateASClient ", ex);
                }
                Thread.Sleep(1000);
                result = AuthenticateASClient(ref sslStream, AttemptToAuthenticateCnt = AttemptToAuthenticateCnt + 1);
            }
            m_objLogFile.LogInformation(CLASS_NAME + "  --AuthenticateASClient-- out AuthenticateASClient method.");
            return result;
        }

        /// <summary>
        /// Download records for the particular instance of the service.
        /// </summary>
        /// <param name="responseParams">Command, stream and result holder</param>
        /// <returns></returns>
        private string receiveResponse(ReceiveResponseParams responseParams)
        {
            // Sends one command and reads its reply through GetDownloadedString. In memory mode it
            // returns the reply text; in file mode the text goes to fileName and the return is
            // whatever DownloadingString held. A stop request or an unwritable connection returns
            // null, and the second case also clears result.
            string func = "[ receiveResponse ]";
            byte[] bytes = null;
            try
            {
                m_objLogFile.LogInformation(CLASS_NAME + " " + func + " In receiveResponse Method.");

                if (bStopProcess)
                    return null;

                if (responseParams.command != "")
                {
                    m_objLogFile.LogInformation("responseParams.command :: " + (responseParams.command.StartsWith("$ LOGIN ") ? "$ LOGIN ****" : responseParams.command));
                    if (tcpClient.Connected && responseParams.ssl.CanWrite)
                    {
                        // Commands are sent as ASCII, so any non-ASCII character in a folder name
                        // reaches the server as '?'.
                        bytes = Encoding.ASCII.GetBytes(responseParams.command);
                        responseParams.ssl.Write(bytes, 0, bytes.Length);
                    }
                    else
                    {
                        m_objLogFile.LogInformation("tcp connection is not available so set  responseParams.result  is false.");
                        responseParams.result = false;
                        return null;
                    }
                }
                responseParams.ssl.Flush();
                // Real commands read until a tagged status; the empty greeting command stops after
                // the first read.
                if (responseParams.command != "")
                {
                    responseParams.chkforOK_MSG = true;
                }
                else
                {
                    responseParams.chkforOK_MSG = false;
                }

                bool ReadMore;
                GetDownloadedString(responseParams, out ReadMore);


            }
            catch (Exception _Exception)
            {
                responseParams.result = false;
                m_objLogFile.LogError(CLASS_NAME, func, _Exception);
            }
            bytes = null;
            m_objLogFile.LogInformation(CLASS_NAME + " " + func + " Out receiveResponse Method.");
            return responseParams.DownloadingString;
        }

        /// <summary>
        /// Received the downloaded records from server.
        /// </summary>
        /// <param name="param">Command, stream and result holder</param>
        /// <param name="ReadMore">Flag to do you need to read more</param>
        /// <returns></returns>
        private void GetDownloadedString(ReceiveResponseParams param, out bool ReadMore)
        {
            // Reads 2048-byte chunks until a stop marker, a stop request or an unreadable stream.
            // Each marker test looks only at the current chunk, not at the text gathered so far.
            // "$ OK" ends the reply, and "$ BAD" or "$ NO" clears result. An over-quota BYE clears
            // isMailProper, and a system error also sets isForceFullyCloseConnection so callers
            // reconnect.
            string func = "[ GetDownloadedString ] ";
            byte[] serverData;
            String replyString = null;
            StreamWriter sw = null;
            int bytesReceived = -1;
            ReadMore = false;
            int bufferSize = 0;
            FileInfo mailDir = null;
            try
            {
                m_objLogFile.LogInformation(CLASS_NAME + " GetDownloadedString In GetDownloadedString Method.");
                if (bStopProcess)
                    return;

                bufferSize = 2048;

                serverData = new byte[bufferSize];
                StringBuilder s = new StringBuilder();
                // Zero means no limit; otherwise the value is bytes per second, taken from the
                // time-slot list or the fixed ThrottleValue.
                int l_iThrottle = !bIsApplyThrottling ? 0 : downLoadParams.IsUseTimeSloatThrottleList ? GetThrottleValue() : ThrottleValue;
                long l_lBytesRead = 0;
                DateTime l_dtReadStart = DateTime.Now;
                while (param.ssl.CanRead)
                {
                    if (bStopProcess)
                        break;

                    bytesReceived = param.ssl.Read(serverData, 0, bufferSize);
                    if (!param.chkforOK_MSG)
                        break;

                    if (bytesReceived > 0)
                    {
                        replyString = Encoding.ASCII.GetString(serverData, 0, bytesReceived);
                        l_lBytesRead += bytesReceived;
                        // Sleeps until the average rate is back under the cap. At 65536 bytes/s,
                        // 131072 bytes read after 500 ms give 131072 * 1000 / 65536 - 500 = 1500
                        // ms of sleep; a negative result becomes 0.
                        if (l_iThrottle > 0)
                            Thread.Sleep(Math.Max(0, (int)(l_lBytesRead * 1000 / l_iThrottle - (DateTime.Now - l_dtReadStart).TotalMilliseconds)));

                        s.Append(replyString);

                        if (replyString.StartsWith("* BYE") && !replyString.Contains("BYE [OVERQUOTA] Account exceeded command or bandwidth limits"))
                        {
                            m_objLogFile.LogError(CLASS_NAME, "replyString ::  ", replyString);
                        }
                        if (replyString.Contains(@"$ OK"))
                        {
                            break;
                        }
                        else if (replyString.Contains(@"$ BAD Invalid Arguments") || replyString.Contains(@"$ BAD ") || replyString.ToLower().Contains(@"$ no"))
                        {
                            m_objLogFile.LogError(CLASS_NAME, "replyString ::  ", replyString);
                            param.result = false;
                            break;
                        }
                        else if (replyString.Contains("BYE [OVERQUOTA] Account exceeded command or bandwidth limits"))
                        {
                            m_objLogFile.LogError(CLASS_NAME, "replyString ::  ", replyString);
                            param.isMailProper = false;
                            break;
                        }
                        else if (replyString.Contains("* BYE System Error") || replyString.Contains("NO System Error (Failure)"))
                        {
                            m_objLogFile.LogError(CLASS_NAME, "replyString ::  ", replyString);
                            param.isForceFullyCloseConnection = true;
                            param.isMailProper = false;
                            break;
                        }
                    }
                    else if (!tcpClient.Connected || bytesReceived != 0)
                    {
                        break;
                    }
                    else
                    {
                        // A zero-byte read on a socket that still reports connected is counted,
                        // and the read that brings the count to three marks the mail improper and
                        // ends the read. A zero-byte read on a disconnected socket ends the read
                        // at once.
                        m_NumberOf_Zero_Bytes_occur++;
                        if (m_NumberOf_Zero_Bytes_occur >= DETECT_BAD_DATA_ATTEMPT_COUNT)
                        {
                            m_NumberOf_Zero_Bytes_occur = 0;
                            m_objLogFile.LogError(CLASS_NAME, func + "[Mail Skip because of zero bytes read::] " + "\nCommand is:" + param.command, "");
                            param.isMailProper = false;
                            break;
                        }
                    }
                    Array.Clear(serverData, 0, serverData.Length);
                }
                // File mode writes only a proper reply. For an improper one the file is left
                // untouched and the text is dropped.
                if (param.bAppendDataTofile && param.isMailProper)
                {
                    m_objLogFile.LogInformation("in write eml file");
                    //this logic is to remove the additional success string appended
                    if (s.ToString().Contains(@")$ OK Success"))
                    {
                        // Removes the last closing parenthesis plus tagged OK, in either the
                        // same-line or next-line form, so that trailer is not written to the file.
                        // The untagged FETCH line before the body is not removed.
                        s.Remove(s.ToString().LastIndexOf(@")$ OK Success"), @")$ OK Success".Length);
                    }
                    else if (s.ToString().Contains(")\r\n$ OK Success"))
                    {
                        s.Remove(s.ToString().LastIndexOf(")\r\n$ OK Success"), ")\r\n$ OK Success".Length);
                    }

                    //this logic is to remove the [THROTTLED]
                    if (s.ToString().Contains("[THROTTLED]"))
                    {
                        // Only the last "[THROTTLED]" marker is removed.
                        s.Remove(s.ToString().LastIndexOf("[THROTTLED]"), "[THROTTLED]".Length);
                    }

                    try
                    {
                        mailDir = new FileInfo(param.fileName);
                        if (!mailDir.Directory.Exists)   // checks if the destination path exists return status
                        {
                            Directory.CreateDirectory(mailDir.Directory.FullName);  // creates if the destination path not exists
                        }
                    }
                    catch (Exception emlExc)
                    {
                        m_objLogFile.LogError(CLASS_NAME, func + "[while creating the directory at temporary]", emlExc);
                    }

                    // Opened in append mode, which is why DownloadFolderMails deletes an old file
                    // before the first fetch.
                    sw = new StreamWriter(param.fileName, true);
                    sw.Write(s.ToString());
                    sw.Flush();
                    sw.BaseStream.Flush();
                    sw.Close();
                    sw.Dispose();
                    mailDir = null;
                    sw = null;

                    // Forces a collection when the managed heap passes 500 MB, since each reply is
                    // held whole in the StringBuilder before writing.
                    if (GC.GetTotalMemory(false) / 1024 / 1024 > 500)
                    {
                        GC.Collect();
                    }
                    m_objLogFile.LogInformation("File Write successfully :: " + param.fileName);
                }
                else
                {
                    param.DownloadingString = s.ToString();
                }
                s = null;
            }
            catch (Exception _Exception)
            {
                m_objLogFile.LogError(CLASS_NAME, func, _Exception);
                serverData = null;
                // Any exception, including a read timeout, clears result and sets
                // RetryDownloading, which the retry loop in DownloadFolderMails tests.
                param.result = false;
                ReadMore = false;
                param.RetryDownloading = true;
                if (sw != null)
                    sw.Dispose();
            }
            m_objLogFile.LogInformation("Out GetDownloadedString :: ");
        }

        /// <summary>
        /// Used to fetch the throttle value based on the user requirement..
        /// </summary>
        /// <returns></returns>
        private int GetThrottleValue()
        {
            // The first slot containing the current time wins. With no match or no slots the
            // default rate applies; with default settings, CalculateThrottleValue(0, 0) gives 5120
            // * 1024 = 5242880 bytes/s at 100 percent.
            int res = 0;
            bool bfound = false;
            try
            {
                m_objLogFile.LogInformation(CLASS_NAME + " GetThrottleValue In GetThrottleValue Method.");

                if (ThrottleValueList != null && ThrottleValueList.Count > 0)
                {
                    foreach (ThrottleEntry te in ThrottleValueList)
                    {
                        if (te.StartTime <= DateTime.Now && DateTime.Now <= te.EndTime)
                        {
                            res = te.ThrottleValue;
                            bfound = true;
                            break;
                        }
                    }
                    if (!bfound)
                    {
                        res = CalculateThrottleValue(0, 0);
                    }
                }
                else
                {
                    // use the default value only.
                    res = CalculateThrottleValue(0, 0);
                }
            }
            catch (Exception _Exception)
            {
                m_objLogFile.LogError(CLASS_NAME, "GetThrottleValue", _Exception);
            }

            m_objLogFile.LogInformation(CLASS_NAME + " GetThrottleValue Out GetThrottleValue Method.");
            return res;
        }

        private void GetAllFolders(SslStream ssl, ref List<string> mailBoxList)
        {
            // Sends LIST "" "*" and extracts each mailbox name from pieces that contain a quoted
            // "/" delimiter; other pieces are skipped. Folders whose name contains "all mail" are
            // left out unless IsDownloadAll_MAIL is set. A null reply throws, and the list stays
            // empty.
            string funcName = " [ GetAllFolders ] ";
            string[] MailBoxInfo = null;
            string mailInfoBeforeSplit = null;
            ReceiveResponseParams recvResult = null;
            try
            {
                m_objLogFile.LogInformation(CLASS_NAME + " GetAllFolders In GetAllFolders method.");
                if (bStopProcess)
                    return;
                recvResult = new ReceiveResponseParams();
                recvResult.command = "$ LIST \"\" \"*\"\r\n";
                recvResult.ssl = ssl;
                recvResult.bAppendDataTofile = false;
                mailInfoBeforeSplit = receiveResponse(recvResult);

                if (mailInfoBeforeSplit.Contains("$ OK Success")) mailInfoBeforeSplit = mailInfoBeforeSplit.Replace("$ OK Success", "").Trim();
                if (mailInfoBeforeSplit.EndsWith("[THROTTLED]")) mailInfoBeforeSplit = mailInfoBeforeSplit.Replace("[THROTTLED]", "").Trim();
                mailInfoBeforeSplit = mailInfoBeforeSplit.Trim();
                MailBoxInfo = Regex.Split(mailInfoBeforeSplit, "LIST");
                string folderPath = null;
                int index;
                foreach (string str in MailBoxInfo)
                {
                    if (bStopProcess)
                        break;
                    folderPath = null;
                    //ignore the mail that does not contain "/" in it.. it will be the group folder in cloud
                    if (str.Contains("\"/\""))
                    {
                        // For the piece (\HasNoChildren) "/" "Work/Projects" ending in the next
                        // line's "*", the text from the delimiter on loses the delimiter, the
                        // asterisk and the spaces, then its opening quote, then its closing quote,
                        // leaving Work/Projects.
                        folderPath = str.Substring(str.IndexOf("\"/\""));
                        folderPath = folderPath.Replace("\"/\"", "").Trim();
                        folderPath = folderPath.TrimEnd('*');
                        folderPath = folderPath.Trim();
                        folderPath = folderPath.TrimStart('"');
                        if (folderPath.EndsWith("["))
                            folderPath = folderPath.Remove(folderPath.LastIndexOf("["), 1).Trim();
                        if (folderPath.Contains("$ OK")) folderPath = folderPath.Replace("$ OK", "").Trim();
                        if (folderPath.EndsWith("\""))
                        {
                            index = folderPath.LastIndexOf("\"");
                            folderPath = folderPath.Substring(0, index);
                        }
                        if (downLoadParams.IsDownloadAll_MAIL || (!folderPath.ToLower().Contains("all mail")))  //Ignoring the duplicate emails from all mail folder
                            mailBoxList.Add(folderPath);
                    }
                }
            }
            catch (Exception _Exception)
            {
                m_objLogFile.LogError(CLASS_NAME, funcName, _Exception);
            }

            // free the reference
            MailBoxInfo = null;
            mailInfoBeforeSplit = null;
            recvResult = null;
            m_objLogFile.LogInformation(CLASS_NAME + " GetAllFolders Out GetAllFolders method.");
        }

        /// <summary>
        /// Unsupported functionality.
        /// </summary>
        /// <param name="p_objGetParams"></param>
        /// <param name="p_objCalendarID"></param>
        /// <returns></returns>
        public AppointmentItem GetCalendar(GetParams p_objGetParams, AppointmentID p_objCalendarID)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        ///  Unsupported functionality.
        /// </summary>
        /// <param name="p_objGetParams"></param>
        /// <param name="p_objCalendarIDs"></param>
        /// <returns></returns>
        public uint GetCalendarList(GetParams p_objGetParams, AppointmentID[] p_objCalendarIDs)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        ///  Unsupported functionality.
        /// </summary>
        /// <param name="p_objGetParams"></param>
        /// <param name="p_objContactID"></param>
        /// <returns></returns>
        public ContactItem GetContact(GetParams p_objGetParams, ContactID p_objContactID)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        ///  Unsupported functionality.
        /// </summary>
        /// <param name="p_objGetParams"></param>
        /// <param name="p_objContactIDs"></param>
        /// <returns></returns>
        public uint GetContactList(GetParams p_objGetParams, ContactID[] p_objContactIDs)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        ///  Unsupported functionality.
        /// </summary>
        /// <param name="p_objGetParams"></param>
        /// <param name="p_objMailId"></param>
        /// <returns></returns>
        public uint GetDistributionItemsList(GetParams p_objGetParams, DistributionListID[] p_objMailId)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        ///  Unsupported functionality.
        /// </summary>
        /// <param name="p_objGetParams"></param>
        /// <param name="p_objDistributionListID"></param>
        /// <returns></returns>
        public DistListItem GetDistributionList(GetParams p_objGetParams, DistributionListID p_objDistributionListID)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Get all the mails present in the selected folder..
        /// </summary>
        /// <param name="p_objGetParams"></param>
        /// <param name="p_objFolderIds"></param>
        /// <returns></returns>
        public uint GetFolderItems(GetParams p_objGetParams, FolderID p_objFolderIds)
        {
            // What this does depends on downLoadParams' scan type, so Scan, StartDownloadingMails
            // or DeSerialize must have run first.
            return processFolderItems(p_objGetParams, p_objFolderIds);
        }

        /// <summary>
        /// Get the mails present in the selected folder and invoke event for each mail..
        /// </summary>
        /// <param name="p_objGetParams"></param>
        /// <param name="p_objFolderIds"></param>
        /// <returns></returns>
        private uint processFolderItems(GetParams p_objGetParams, FolderID p_objFolderIds)
        {
            // Works in two modes. With scan type Resume, the folder is downloaded now over a new
            // connection and the count stays 0. Otherwise, the mails already in the folder's
            // MailList are parsed again and raised one by one, and the count is how many eGetMail
            // received. eFolderItemsCompletion fires afterwards, but in Resume mode only when the
            // download completed.
            uint res = 0;
            Mail mail = null;
            MailID mid = null;
            ClsFolderCompletion folder = null;
            Interlocked.Increment(ref m_RunningJobsCount);
            try
            {
                // Created before the try, so the completion code after the finally always has an
                // object to fill.
                folder = new ClsFolderCompletion();

                if (downLoadParams.m_objScanType.Equals(ScanType.Resume))
                {
                    DownloadSelectedFolderMails(p_objFolderIds, p_objGetParams);
                }
                else
                {
                    if (bStopProcess)
                    {
                        // Returning from inside the try still runs the finally, but skips the
                        // completion event at the end; the same holds for the empty-MailList
                        // return below.
                        return res;
                    }
                    if (folderList.ContainsKey(p_objFolderIds.m_strFolderID))
                    {
                        if (folderList[p_objFolderIds.m_strFolderID].MailList == null)
                            return 0;
                        foreach (string MailIds in folderList[p_objFolderIds.m_strFolderID].MailList.Keys)
                        {
                            if (bStopProcess)
                                break;
                            mid = MailID.GetMailIDObject(MailIds);
                            mail = ProcessDownloadedMail(p_objGetParams, mid);
                            if (mail != null && eGetMail != null)
                            {
                                eGetMail(mail); res++;
                            }
                        }
                    }
                }
            }
            catch (Exception _Exception)
            {
                m_objLogFile.LogError(CLASS_NAME, " [processFolderItems] ", _Exception);
            }
            finally
            {
                Interlocked.Decrement(ref m_RunningJobsCount);
                if (bStopProcess == true)
                    StopingEvent.Set();
            }
            mail = null;
            mid = null;
            folder.m_objFolderID = p_objFolderIds;
            folder.m_uiFolderItemsCnt = res;
            if (downLoadParams.m_objScanType.Equals(ScanType.Resume))
            {
                if (LastErrorCode == ErrorCode_Messages.DownloadCompleted && eFolderItemsCompletion != null)
                {
                    eFolderItemsCompletion(folder);
                }
            }
            else
            {
                if (eFolderItemsCompletion != null)
                {
                    eFolderItemsCompletion(folder);
                }
            }
            return res;
        }

        /// <summary>
        /// Download only the mails that are present in the requested folder..
        /// </summary>
        /// <param name="p_objFolderID"></param>
        /// <param name="p_objGetParams"></param>
        /// <returns></returns>
        private bool DownloadSelectedFolderMails(FolderID p_objFolderID, GetParams p_objGetParams)
        {
            // Opens its own connection for one folder, logs in and downloads it, resuming from the
            // folder's LastDownloadedUID when one exists. The logged-in stream is kept in
            // sslGlobalStream and is not closed here; LOGOUT closes it.
            SslStream ssl = null;
            FolderContainEntry folderEntry;
            string downloadFolderName = string.Empty;
            string LastDownloadedUID = string.Empty;
            string folderPath = string.Empty;
            CloudGetParams cloudGetParams = null;
            bool bDisconnected = false;
            bool isConnected = false;
            bool ResumeDownloading = false;
            Interlocked.Increment(ref m_RunningJobsCount);
            try
            {
                m_objLogFile.LogInformation("DownloadSelectedFolderMails ::::Error Set as : :: Other");
                LastErrorCode = ErrorCode_Messages.Other;
                if (bStopProcess)
                {
                    m_objLogFile.LogInformation("DownloadSelectedFolderMails ::::Error Set as ::: ErrorCode_Messages.DownloadingStopExplicitly");
                    LastErrorCode = ErrorCode_Messages.DownloadingStopExplicitly;
                    return false;
                }
                // check for network
                if (!InternetConnectionCheck())
                {
                    m_objLogFile.LogInformation("DownloadSelectedFolderMails ::::Error Set as ::: ErrorCode_Messages.NetworkNorAvaliable");
                    LastErrorCode = ErrorCode_Messages.NetworkNorAvaliable;
                    bDisconnected = true;
                    return false;
                }

                // use this method for resume method.
                cloudGetParams = (CloudGetParams)p_objGetParams;
                // The cast above runs before this null check. A null parameter casts to null and
                // skips the copy, while a GetParams of another type throws and is caught below.
                if (p_objGetParams != null) // copy this data for resume purpose
                {
                    // Copies the per-call options into downLoadParams so that GetUIDList, the
                    // filters and a later Serialize see them, then recomputes throttling.
                    downLoadParams.FromFilterDate = cloudGetParams.FromFilterDate;
                    downLoadParams.ToFilterDate = cloudGetParams.ToFilterDate;
                    downLoadParams.IsUseTimeSloatThrottleList = cloudGetParams.IsUseTimeSloatThrottleList;
                    downLoadParams.ThrottleValueList = cloudGetParams.ThrottleValueList;
                    downLoadParams.DownloadOnlyHeaders = cloudGetParams.DownloadOnlyHeaders;
                    downLoadParams.IsDeleteTheServerMails = cloudGetParams.IsDeleteTheServerMails;
                    CalcualteThrottling();
                }
                CreateTcpClient(1);
                if (isUse_Max_Value)
                    tcpClient.ReceiveTimeout = int.MaxValue;
                else
                    tcpClient.ReceiveTimeout = RECEIVE_TIMEOUT;
                ssl = new SslStream(tcpClient.GetStream());
                // Reads here wait up to 30 minutes, compared with 60 seconds on the scan paths.
                ssl.ReadTimeout = 1800000; //30 mins

                //authenticate and login
                if (AuthenticateAndLogin(ref ssl))
                {
                    isConnected = true;
                    sslGlobalStream = ssl;
                }
                else
                {
                    ssl.Close();
                }

                if (isConnected)
                {
                    // A folder ID not in folderList throws KeyNotFoundException, which the catch
                    // logs.
                    folderEntry = folderList[p_objFolderID.m_strFolderID];
                    downloadFolderName = folderEntry.DownloadFolderName;
                    LastDownloadedUID = folderEntry.LastDownloadedUID;
                    folderPath = folderEntry.foder.m_folderPath;

                    if (string.IsNullOrEmpty(LastDownloadedUID))
                    {
                        ResumeDownloading = false;
                    }
                    else
                    {
                        ResumeDownloading = true;
                    }
                    DownloadFolderMails(downloadFolderName, ref ssl, p_objFolderID, ResumeDownloading, LastDownloadedUID, folderPath);
                }
            }
            catch (Exception _Exception)
            {
                m_objLogFile.LogError(CLASS_NAME, "DownloadSelectedFolderMails", _Exception);
            }
            finally
            {
                m_objLogFile.LogInformation("In Finally DownloadSelectedFolderMails");
                // Counts as disconnected when the socket is down, the login failed, or the stream
                // can no longer read or write.
                if (tcpClient != null && (!tcpClient.Connected || !isConnected || !ssl.CanRead || !ssl.CanWrite))
                {
                    m_objLogFile.LogInformation("tcpClient.Connected :" + tcpClient.Connected + " Authenticated:" + isConnected + " sslstream.CanRead:" + ssl.CanRead + " sslstream.CanWrite  : " + ssl.CanWrite);
                    m_objLogFile.LogInformation("disconnected");
                    bDisconnected = true;
                }
                // Same outcome rules as the scan paths, with checkForConnection called without
                // resuming.
                if (LastErrorCode != ErrorCode_Messages.NetConnectionDisconnected && LastErrorCode != ErrorCode_Messages.LoginFailed)
                {
                    if (bDisconnected)
                        checkForConnection(ssl, false);
                    else if (!bStopProcess)
                    {
                        m_objLogFile.LogInformation("DownloadSelectedFolderMails ::::Error Set as : :: DownloadCompleted");
                        LastErrorCode = ErrorCode_Messages.DownloadCompleted;
                    }
                    else
                    {
                        m_objLogFile.LogInformation("DownloadSelectedFolderMails ::::Error Set as : :: DownloadingStopExplicitly");
                        LastErrorCode = ErrorCode_Messages.DownloadingStopExplicitly;
                    }
                }
                Interlocked.Decrement(ref m_RunningJobsCount);
                if (bStopProcess == true)
                    StopingEvent.Set();
            }
            return true;
        }

        /// <summary>
        /// Unsupported functionality.
        /// </summary>
        /// <param name="p_objGetParams"></param>
        /// <param name="p_objJournalID"></param>
        /// <returns></returns>
        public JournalItem GetJournal(GetParams p_objGetParams, JournalID p_objJournalID)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        ///  Unsupported functionality.
        /// </summary>
        /// <param name="p_objGetParams"></param>
        /// <param name="p_objJournalIDs"></param>
        /// <returns></returns>
        public uint GetJournalList(GetParams p_objGetParams, JournalID[] p_objJournalIDs)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Get the particular mail based parser and keep it in cache..
        /// </summary>
        /// <param name="p_objGetParams"></param>
        /// <param name="p_objMailId"></param>
        /// <returns></returns>
        public Mail GetMail(GetParams p_objGetParams, MailID p_objMailId)
        {
            return ProcessDownloadedMail(p_objGetParams, p_objMailId);
        }

        /// <summary>
        /// Process the downloaded mail of the mail id..
        /// </summary>
        /// <param name="p_objGetParams"></param>
        /// <param name="p_objMailId"></param>
        /// <returns></returns>
        private Mail ProcessDownloadedMail(GetParams p_objGetParams, MailID p_objMailId)
        {
            // Finds the folder's MailEntry for this ID, parses its .eml again with the caller's
            // attachment filter and returns the Mail. It returns null when the folder, entry or
            // file name is missing, when a stop is pending, or when an exception occurs. Parsing
            // does not add a second MailEntry, because ProcessMail keeps the first one.
            Mail mail = null;
            string uniqueId = null;
            String emlFileName = null;
            MailManipulator mailProcessing = null;
            AttachFilterOptions filterOption = null;
            bool properMail = false;
            string uid = null;
            Interlocked.Increment(ref m_RunningJobsCount);
            try
            {
                if (bStopProcess)
                {
                    return null;
                }
                if (p_objGetParams != null)
                {
                    filterOption = p_objGetParams.AttachFilter;
                }
                uniqueId = p_objMailId.GetUniqueID();
                // lets fetch the downloaded mail file and then start MIME parse..
                // check for existance of key in folder items..
                if (folderList.ContainsKey(p_objMailId.m_objFolderID.m_strFolderID) && folderList[p_objMailId.m_objFolderID.m_strFolderID].MailList.ContainsKey(uniqueId))
                {
                    emlFileName = folderList[p_objMailId.m_objFolderID.m_strFolderID].MailList[uniqueId].EmlFileName;
                    properMail = folderList[p_objMailId.m_objFolderID.m_strFolderID].MailList[uniqueId].IsproperDownloaded;
                    uid = folderList[p_objMailId.m_objFolderID.m_strFolderID].MailList[uniqueId].Mail_Uid;

                    if (string.IsNullOrEmpty(emlFileName))
                    {
                        return null;
                    }

                    mailProcessing = new MailManipulator();
                    mailProcessing.eGetAttachment += new AttachmentFound1(m_objMailManipulator_eGetAttachment);
                    mailProcessing.m_objMail = new Mail();
                    mailProcessing.m_objMail.m_objMailID = p_objMailId;
                    mailProcessing.m_objMail.m_objIPMClassType = IPMClassType.Email;
                    // The read state comes from the ID suffix written by DownloadFolderMails:
                    // "42-1" is read, and "42-0" or any other suffix is unread. An ID without '-'
                    // leaves UnRead as the new Mail has it.
                    int index = -1;
                    if (p_objMailId.m_strMailID.Contains("-"))
                    {
                        index = p_objMailId.m_strMailID.LastIndexOf('-');
                    }
                    if (index != -1)
                    {
                        string flagString = p_objMailId.m_strMailID.Substring(index + 1).Trim();
                        if (flagString.Equals("1"))
                            mailProcessing.m_objMail.UnRead = false;
                        else
                            mailProcessing.m_objMail.UnRead = true;
                        flagString = null;
                    }
                    bool isSuccess = false;
                    mail = ProcessMail(emlFileName, folderList[p_objMailId.m_objFolderID.m_strFolderID].foder.m_folderPath, p_objMailId, false, filterOption, false, mailProcessing, out isSuccess, properMail, uid);
                }
            }
            catch (Exception _Exception)
            {
                m_objLogFile.LogError(CLASS_NAME, " [ProcessDownloadedMail] ", _Exception);
            }
            finally
            {
                Interlocked.Decrement(ref m_RunningJobsCount);
                if (bStopProcess == true)
                    StopingEvent.Set();
            }

            uniqueId = null;
            emlFileName = null;
            mailProcessing = null;
            filterOption = null;
            return mail;
        }

        /// <summary>
        /// Returns the requested mails and invoke event for every mail..
        /// </summary>
        /// <param name="p_objGetParams"></param>
        /// <param name="p_objMailId"></param>
        /// <returns></returns>
        public uint GetMailList(GetParams p_objGetParams, MailID[] p_objMailId)
        {
            // Counts only mails actually raised, which needs a listener; without one, the mails
            // are parsed and dropped and 0 is returned.
            uint res = 0;
            Mail mail = null;
            foreach (MailID mid in p_objMailId)
            {
                if (bStopProcess)
                    break;
                mail = ProcessDownloadedMail(p_objGetParams, mid);
                if (eGetMail != null && mail != null)
                {
                    res++;
                    eGetMail(mail);
                }
            }
            if (bStopProcess == true)
                StopingEvent.Set();
            return res;
        }

        /// <summary>
        /// Unsupported functionality.
        /// </summary>
        /// <param name="p_objGetParams"></param>
        /// <param name="p_objNoteID"></param>
        /// <returns></returns>
        public NoteItem GetNote(GetParams p_objGetParams, NoteID p_objNoteID)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Unsupported functionality.
        /// </summary>
        /// <param name="p_objGetParams"></param>
        /// <param name="p_objNotesIDs"></param>
        /// <returns></returns>
        public uint GetNoteList(GetParams p_objGetParams, NoteID[] p_objNotesIDs)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Unsupported functionality.
        /// </summary>
        /// <param name="p_objGetParams"></param>
        /// <param name="p_objTaskID"></param>
        /// <returns></returns>
        public TaskItem GetTask(GetParams p_objGetParams, TaskID p_objTaskID)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Unsupported functionality.
        /// </summary>
        /// <param name="p_objGetParams"></param>
        /// <param name="p_objTaskIDs"></param>
        /// <returns></returns>
        public uint GetTaskList(GetParams p_objGetParams, TaskID[] p_objTaskIDs)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Unsupported functionality.
        /// </summary>
        public event CalendarFound eventCalendarFound;

        /// <summary>
        /// Unsupported functionality.
        /// </summary>
        public event ContactFound eventContactFound;

        /// <summary>
        /// Unsupported functionality.
        /// </summary>
        public event DistributionListFound eventDistListFound;

        /// <summary>
        ///  Unsupported functionality.
        /// </summary>
        public event JournalFound eventJournalFound;

        /// <summary>
        ///  Unsupported functionality.
        /// </summary>
        public event NoteFound eventNoteFound;

        /// <summary>
        ///  Unsupported functionality.
        /// </summary>
        public event TaskFound eventTaskFound;

        /// <summary>
        /// Used to deserialize the input file and assign its value to the reader class variables..
        /// </summary>
        /// <param name="p_strDeSerialiseFilePath">Input file path</param>
        /// <returns></returns>
        public bool DeSerialize(string p_strDeSerialiseFilePath)
        {
            // Reads fourteen objects in the exact order Serialize wrote them, so any change to one
            // side must be mirrored on the other. folderList, the mailbox and the user name are
            // cleared first, so a failure part-way leaves them null or partly restored and returns
            // false.
            string func = "DeSerialize";
            Stream str = null;
            BinaryFormatter binaryFormat = null;
            string tDestinationPath = null;
            string tPassword = null;
            try
            {
                m_objLogFile.LogError(CLASS_NAME, func, "In DeSerialize Method.");

                binaryFormat = new BinaryFormatter();

                if (!File.Exists(p_strDeSerialiseFilePath))
                {
                    return false;
                }
                this.folderList = null;
                this.m_objMailbox = null;
                this.m_sUserName = null;
                str = File.Open(p_strDeSerialiseFilePath, FileMode.Open);
                this.m_ReaderGuid = (Guid)binaryFormat.Deserialize(str);
                this.folderList = (Dictionary<string, FolderContainEntry>)binaryFormat.Deserialize(str);
                this.m_objMailbox = (Mailbox)binaryFormat.Deserialize(str);
                tDestinationPath = (string)binaryFormat.Deserialize(str);
                this.m_sUserName = (string)binaryFormat.Deserialize(str);
                this.LastPercentage = (int)binaryFormat.Deserialize(str);
                this.ThrottleValue = (int)binaryFormat.Deserialize(str);
                this.downLoadParams = (DownloadParams)binaryFormat.Deserialize(str);
                this.hostName = (string)binaryFormat.Deserialize(str);
                this.PortNumber = (int)binaryFormat.Deserialize(str);
                // The user name is stored twice and both reads land in m_sUserName; the second one
                // wins.
                this.m_sUserName = (string)binaryFormat.Deserialize(str);
                tPassword = (string)binaryFormat.Deserialize(str);
                this.bIsApplyThrottling = (bool)binaryFormat.Deserialize(str);
                this.InvalidMailList = (Dictionary<string, ImproperMailInfo>)binaryFormat.Deserialize(str);
                // Values the caller already set take precedence over the file: DestinationPath and
                // the password come from the file only when they are empty.
                if (string.IsNullOrEmpty(DestinationPath))
                    DestinationPath = tDestinationPath;
                if (string.IsNullOrEmpty(m_sPassword))
                    m_sPassword = tPassword;
                return true;
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError(CLASS_NAME, func, ex);
                return false;
            }
            finally
            {
                if (str != null) str.Close();
            }
        }

        /// <summary>
        /// Result should fetch all the folders and invoke event for every folder fetched..
        /// </summary>
        /// <param name="p_objMailBoxId"></param>
        /// <returns></returns>
        public uint GetAllFolders(MailboxID p_objMailBoxId)
        {
            // Announces every registered folder again through eGetFolder and returns the number of
            // keys, including any whose entry is null.
            uint res = 0;
            if (folderList == null || folderList.Count == 0)
            {
                return 0;
            }
            foreach (string folderId in folderList.Keys)
            {
                res++;
                if (folderList[folderId] != null && eGetFolder != null)
                {
                    eGetFolder(folderList[folderId].foder);
                }
            }
            return res;
        }

        /// <summary>
        /// Invoke the event with mailbox created for cloud mail accounts..
        /// </summary>
        /// <returns></returns>
        public uint GetAllMailBoxes()
        {
            // Always returns 1, because one account is one mailbox; it is announced through
            // eGetMailbox when a listener exists.
            uint res = 0;
            res++;
            if (eGetMailbox != null)
            {
                eGetMailbox(m_objMailbox);
            }
            return res;
        }

        /// <summary>
        ///  Get specified attachment from the eml files..
        /// </summary>
        /// <param name="p_objAttachmentID"></param>
        /// <returns></returns>
        public Attachment GetAttachment(AttachmentID p_objAttachmentID)
        {
            // Looks up the mail's .eml through its folder's MailList and lets MailManipulator
            // extract the attachment. It returns null when stopping, when the ID is null, or when
            // the folder or mail is unknown. The item ID must be a MailID, otherwise the cast
            // throws and null is returned.
            Attachment att = null;
            string emlFileName = null;
            MailManipulator mailProcessing = null;
            try
            {
                if (bStopProcess)
                {
                    StopingEvent.Set();
                    return null;
                }
                if (p_objAttachmentID == null)
                    return null;
                if (!folderList.ContainsKey(p_objAttachmentID.m_objItemID.m_objFolderID.m_strFolderID))
                    return null;
                if (folderList[p_objAttachmentID.m_objItemID.m_objFolderID.m_strFolderID].MailList.ContainsKey(((MailID)p_objAttachmentID.m_objItemID).GetUniqueID()))
                {
                    emlFileName = folderList[p_objAttachmentID.m_objItemID.m_objFolderID.m_strFolderID].MailList[((MailID)p_objAttachmentID.m_objItemID).GetUniqueID()].EmlFileName;
                    mailProcessing = new MailManipulator();
                    att = mailProcessing.GetAttachment(emlFileName, p_objAttachmentID, folderList[p_objAttachmentID.m_objItemID.m_objFolderID.m_strFolderID].foder.m_folderPath, DestinationPath);
                }
            }
            catch (Exception _Exception)
            {
                m_objLogFile.LogError(CLASS_NAME, " [GetAttachment] ", _Exception);
            }
            emlFileName = null;
            mailProcessing = null;
            return att;
        }

        /// <summary>
        /// Fetch attachments for bunch of ids.
        /// </summary>
        /// <param name="p_objAttachmentIds"></param>
        /// <returns></returns>
        public uint GetAttachmentsFromAttachmentIds(AttachmentID[] p_objAttachmentIds)
        {
            // Counts attachments actually raised; the stop check runs before each ID.
            uint res = 0;
            Attachment ea = null;
            foreach (AttachmentID attId in p_objAttachmentIds)
            {
                if (bStopProcess)
                    break;
                ea = GetAttachment(attId);
                if (eGetAttachment != null && ea != null)
                {
                    eGetAttachment(ea);
                    res++;
                }
            }
            if (bStopProcess == true)
                StopingEvent.Set();
            return res;
        }

        /// <summary>
        /// uint represents folderitems count...
        /// </summary>
        /// <param name="p_objFolderIds"></param>
        /// <returns></returns>
        public uint GetFolderItems(FolderID p_objFolderIds)
        {
            // Passes no GetParams, so in Resume mode DownloadSelectedFolderMails keeps the options
            // already in downLoadParams.
            return processFolderItems(null, p_objFolderIds);
        }

        /// <summary>
        /// Mail against the mail id.
        /// </summary>
        /// <param name="p_objMailId"></param>
        /// <returns></returns>
        public Mail GetMail(MailID p_objMailId)
        {
            return ProcessDownloadedMail(null, p_objMailId);
        }

        /// <summary>
        /// uint represents mail count..
        /// </summary>
        /// <param name="p_objMailId"></param>
        /// <returns></returns>
        public uint GetMailList(MailID[] p_objMailId)
        {
            uint res = 0;
            Mail mail = null;
            foreach (MailID mid in p_objMailId)
            {
                if (bStopProcess)
                    break;
                mail = ProcessDownloadedMail(null, mid);
                if (eGetMail != null && mail != null && !bStopProcess)
                {
                    res++;
                    eGetMail(mail);
                }
            }
            if (bStopProcess == true)
                StopingEvent.Set();
            return res;
        }

        /// <summary>
        ///  Reader GUID represents  the main container id..
        /// </summary>
        /// <returns></returns>
        public Guid GetReaderGuid()
        {
            return m_ReaderGuid;
        }

        /// <summary>
        /// unsupported functionality.
        /// </summary>
        /// <returns></returns>
        public string GetReaderSubType()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Clear the stop flag so that processing can run again.
        /// </summary>
        public void Reset()
        {
            // Clears the flag only. StopingEvent stays as it is, and StopProcess creates a new one
            // next time.
            bStopProcess = false;
        }

        /// <summary>
        /// Used to Read the config values specified in the config file for reader..
        /// </summary>
        public void ReadConfigValue()
        {
            // Each setting is parsed in its own try, so a missing or bad value leaves that field
            // as it was and the rest still load. It must run before CalcualteThrottling to affect
            // the default rate, as Scan does.
            m_objLogFile.LogInformation(CLASS_NAME + "In ReadConfigValue.");
            try
            {
                try
                {
                    if (ConfigurationManager.AppSettings["ThrottlingValue"] != null)
                    {
                        // ThrottlingValue replaces DEFAULT_KBPS, the rate used when no explicit
                        // kbps is given.
                        DEFAULT_KBPS = Convert.ToInt32(ConfigurationManager.AppSettings["ThrottlingValue"].ToString());
                    }
                }
                catch (Exception ex)
                {
                    m_objLogFile.LogError(CLASS_NAME, "ReadConfigValue", ex);
                }

                try
                {
                    if (ConfigurationManager.AppSettings["ReceiveTimeOut"] != null)
                    {
                        RECEIVE_TIMEOUT = Convert.ToInt32(ConfigurationManager.AppSettings["ReceiveTimeOut"].ToString());
                    }
                }
                catch (Exception ex)
                {
                    m_objLogFile.LogError(CLASS_NAME, "ReadConfigValue", ex);
                }

                try
                {
                    if (ConfigurationManager.AppSettings["UseOneDayBeforeFromDate"] != null)
                    {
                        if (ConfigurationManager.AppSettings["UseOneDayBeforeFromDate"].ToString().ToLower().Equals("true"))
                        {
                            isUseOneDayBefore_FromDate = true;
                        }
                        else
                        {
                            isUseOneDayBefore_FromDate = false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    m_objLogFile.LogError(CLASS_NAME, "ReadConfigValue", ex);
                }

                try
                {
                    if (ConfigurationManager.AppSettings["IsUseMAXValueForReadTimeout"] != null)
                    {
                        if (ConfigurationManager.AppSettings["IsUseMAXValueForReadTimeout"].ToString().ToLower().Equals("true"))
                        {
                            isUse_Max_Value = true;
                        }
                        else
                        {
                            isUse_Max_Value = false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    m_objLogFile.LogError(CLASS_NAME, "ReadConfigValue", ex);
                }
            }
            catch (Exception _Exception)
            {
                m_objLogFile.LogError(CLASS_NAME, "ReadConfigValue", _Exception);
            }
            m_objLogFile.LogInformation(CLASS_NAME + "Out ReadConfigValue.");
        }

        /// <summary>
        /// used to calculate the throttle..
        /// </summary>
        public void CalcualteThrottling()
        {
            // An explicit rate is converted as kbps / 8 * 1024 bytes per second, then scaled by
            // the percentage. 8000 kbps at 50 percent gives 1000 * 1024 = 1024000, then 1024000 /
            // 100 * 50 = 512000 bytes/s. Without a rate, the default is computed but throttling is
            // switched off, so reads run unlimited. With time slots, the list is built instead.
            m_objLogFile.LogInformation(CLASS_NAME + " In CalcualteThrottling Method.");
            try
            {
                if (downLoadParams.IsUseTimeSloatThrottleList)
                {
                    GenerateThrottleList(downLoadParams);
                } //closing if (downLoadParams.IsUseTimeSloatThrottleList).
                else
                {
                    long result;
                    if (downLoadParams.Throttlingkbps != 0)
                    {
                        result = downLoadParams.Throttlingkbps;
                        result = result / 8;
                        result = result * 1024;
                        bIsApplyThrottling = true;
                    }
                    else
                    {
                        result = DEFAULT_KBPS;
                        result = result * 1024;
                        bIsApplyThrottling = false;
                    }

                    float per;
                    if (downLoadParams.ThrottlingPercentage != 0)
                    {
                        per = downLoadParams.ThrottlingPercentage;
                    }
                    else
                    {
                        per = DEFAULT_PERCENT;
                    }
                    // result / 100 is long integer division before the float multiply, so up to 99
                    // bytes of the rate are dropped before the percentage applies.
                    ThrottleValue = (int)((result / 100) * per);
                }
            }
            catch (Exception _Exception)
            {
                m_objLogFile.LogError(CLASS_NAME, "CalcualteThrottling", _Exception);
            }
            m_objLogFile.LogInformation(CLASS_NAME + " Out CalcualteThrottling Method.");
        }

        /// <summary>
        /// Check for Network connection for invoke event for each location.
        /// </summary>
        /// <returns></returns>
        private bool InternetConnectionCheck()
        {
            // Only checks that DNS can resolve the configured InternetCheckHostName or a fallback
            // name; it says nothing about reaching the mail server. Any exception counts as
            // offline.
            try
            {
                Dns.GetHostEntry(ConfigurationManager.AppSettings["InternetCheckHostName"] ?? "www.google.com");
                return true;
            }
            catch (Exception _Exception)
            {
                m_objLogFile.LogError(CLASS_NAME, "InternetConnectionCheck()", _Exception);
                return false;
            }
        }

        /// <summary>
        /// Start scan the cloud data based on the condition passed..
        /// </summary>
        /// <param name="p_objScanParams"></param>
        /// <returns></returns>
        public bool Scan(ScanParams p_objScanParams)
        {
            // Order matters: config first so DEFAULT_KBPS is current, then the parameters, then
            // throttling computed from both, then the download. A ScanParams that is not a
            // DownloadParams makes the cast throw, and false is returned.
            bool res = false;
            string func = "Scan";
            try
            {
                m_objLogFile.LogInformation(CLASS_NAME + ":" + func + " In Scan Method.");
                this.ReadConfigValue();
                this.downLoadParams = (DownloadParams)p_objScanParams;
                CalcualteThrottling();
                res = this.StartDownloadingMails(this.downLoadParams);
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError(CLASS_NAME, func, ex);
                return false;
            }
            m_objLogFile.LogInformation(CLASS_NAME + ":" + func + " Out Scan Method.");
            return res;
        }

        /// <summary>
        ///  Generate the list of throttle to check for the throttling value to be applied for the selected time..
        /// </summary>
        /// <param name="downloadParam"></param>
        private void GenerateThrottleList(DownloadParams downloadParam)
        {
            // Each non-null option becomes a slot with its own rate. Throttling is on only when at
            // least one slot was built, and a null or empty option list turns it off.
            ThrottleEntry tEntry = null;
            try
            {
                m_objLogFile.LogInformation(CLASS_NAME + ":GenerateThrottleList In GenerateThrottleList Method.");
                if (downloadParam.ThrottleValueList != null && downloadParam.ThrottleValueList.Length > 0)
                {
                    ThrottleValueList = new List<ThrottleEntry>();
                    int result;
                    foreach (ThrottleOptions tList in downloadParam.ThrottleValueList)
                    {
                        if (tList != null)
                        {
                            result = CalculateThrottleValue(tList.Throttlingkbps, tList.ThrottlingPercentage);
                            tEntry = new ThrottleEntry();
                            tEntry.StartTime = tList.StartTime;
                            tEntry.EndTime = tList.EndTime;
                            tEntry.ThrottleValue = result;
                            ThrottleValueList.Add(tEntry);
                        }
                    }
                    if (ThrottleValueList.Count == 0)
                        bIsApplyThrottling = false;
                    else
                        bIsApplyThrottling = true;
                }
                else
                {
                    bIsApplyThrottling = false;
                }
            }
            catch (Exception _Exception)
            {
                m_objLogFile.LogError(CLASS_NAME, "GenerateThrottleList", _Exception);
            }
            m_objLogFile.LogInformation(CLASS_NAME + ":GenerateThrottleList Out GenerateThrottleList Method.");
        }
        /// <summary>
        /// Used to calculate the throttle based on the user requirement..
        /// </summary>
        /// <param name="Throttlingkbps"></param>
        /// <param name="ThrottlingPercentage"></param>
        /// <returns></returns>
        private int CalculateThrottleValue(long Throttlingkbps, float ThrottlingPercentage)
        {
            // Uses the same formula as CalcualteThrottling: 8000 kbps gives 1024000 bytes/s, and 0
            // kbps the default 5120 * 1024 = 5242880. A zero percentage means 100.
            int res = 0;
            try
            {
                if (Throttlingkbps != 0)
                {
                    Throttlingkbps = Throttlingkbps / 8;
                    Throttlingkbps = Throttlingkbps * 1024;
                }
                else
                {
                    Throttlingkbps = DEFAULT_KBPS;
                    Throttlingkbps = Throttlingkbps * 1024;
                }

                if (ThrottlingPercentage == 0)
                {
                    ThrottlingPercentage = DEFAULT_PERCENT;
                }

                res = (int)((Throttlingkbps / 100) * ThrottlingPercentage);
            }
            catch (Exception _Exception)
            {
                m_objLogFile.LogError(CLASS_NAME, "[CalculateThrottleValue] ", _Exception);
            }
            return res;
        }

        /// <summary>
        /// Used to calculate the throttle value
        /// </summary>
        private void CalculateTheThrottleValue()
        {
            try
            {
                NetworkInterface[] MyInterfaceArray = NetworkInterface.GetAllNetworkInterfaces();
                foreach (var item in MyInterfaceArray)
                {
                    if (item.Name.ToLower() == "local area connection")
                    {
                        break;
                    }
                }
            }
            catch (Exception _Exception)
            {
                m_objLogFile.LogError(CLASS_NAME, "[CalculateTheThrottleValue] ", _Exception);
            }
        }

        /// <summary>
        /// Serialize the important data to the file..
        /// </summary>
        /// <param name="p_strSerialiseFilePath">Output file to be created</param>
        /// <returns></returns>
        public bool Serialize(string p_strSerialiseFilePath)
        {
            // Writes fourteen objects in a fixed order that DeSerialize reads back one by one, so
            // adding or moving a value needs the same change at the same place there. Every
            // written object must be serializable with BinaryFormatter. An existing file is
            // deleted first, and a failure part-way leaves a partial file and returns false.
            string func = "Serialize";
            Stream str = null;
            BinaryFormatter binaryFormat = null;
            try
            {
                m_objLogFile.LogError(CLASS_NAME, "Serialize", "In Serialize Method.");
                binaryFormat = new BinaryFormatter();

                if (String.IsNullOrEmpty(p_strSerialiseFilePath))
                {
                    m_objLogFile.LogError(CLASS_NAME, func, "SerializeFilePath is null.");
                    return false;
                }

                if (File.Exists(p_strSerialiseFilePath))
                {
                    File.Delete(p_strSerialiseFilePath);
                }

                str = File.Open(p_strSerialiseFilePath, FileMode.Create);
                binaryFormat.Serialize(str, m_ReaderGuid);
                binaryFormat.Serialize(str, this.folderList);
                binaryFormat.Serialize(str, this.m_objMailbox);
                binaryFormat.Serialize(str, this.DestinationPath);
                binaryFormat.Serialize(str, this.m_sUserName);
                binaryFormat.Serialize(str, this.LastPercentage);
                binaryFormat.Serialize(str, this.ThrottleValue);
                binaryFormat.Serialize(str, this.downLoadParams);
                binaryFormat.Serialize(str, this.hostName);
                binaryFormat.Serialize(str, this.PortNumber);
                binaryFormat.Serialize(str, this.m_sUserName);
                binaryFormat.Serialize(str, string.Empty); // the password is not saved
                binaryFormat.Serialize(str, this.bIsApplyThrottling);
                binaryFormat.Serialize(str, this.InvalidMailList);
                return true;
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError(CLASS_NAME, func, ex);
                return false;
            }
            finally
            {
                if (str != null) str.Close();
            }
        }
        /// <summary>
        /// Stop the downloading in current state..
        /// </summary>
        /// <returns></returns>
        public bool StopProcess()
        {
            // A second call returns at once. The event is created before the flag is raised,
            // because other threads set the event as soon as they see the flag. If any job is
            // running, the call blocks until one of them finishes and sets the event.
            // CompareExchange with 0 and 0 is an atomic read of the count.
            if (!bStopProcess)
            {
                StopingEvent = new ManualResetEvent(false);
                bStopProcess = true;
                if (Interlocked.CompareExchange(ref m_RunningJobsCount, 0, 0) > 0)
                    StopingEvent.WaitOne();
            }
            return true;
        }

        /// <summary>
        /// Unsupported functionality.
        /// </summary>
        /// <param name="p_StopProcessParams"></param>
        public void Reset(ClsStopProcessParams p_StopProcessParams)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Unsupported functionality.
        /// </summary>
        /// <param name="p_StopProcessParams"></param>
        /// <returns></returns>
        public bool StopProcess(ClsStopProcessParams p_StopProcessParams)
        {
            throw new NotSupportedException();
        }
        #endregion Methods

        #region Event Members
        /// <summary>
        /// Invoke event after process completion./
        /// </summary>
        public event FolderItemsCompletion eFolderItemsCompletion;
        /// <summary>
        /// Attachments found while parsing reach this event through
        /// m_objMailManipulator_eGetAttachment, and GetAttachmentsFromAttachmentIds raises it
        /// directly.
        /// </summary>
        public event AttachmentFound eGetAttachment;
        /// <summary>
        /// Raised once per newly registered folder, parents before children, and again for every
        /// folder by GetAllFolders(MailboxID).
        /// </summary>
        public event FolderFound eGetFolder;
        /// <summary>
        /// Raised during downloads only for mails that downloaded and parsed properly, and when
        /// GetFolderItems or the GetMailList methods replay recorded mails.
        /// </summary>
        public event MailFound eGetMail;
        public event MailboxFound eGetMailbox;
        /// <summary>
        /// Receives running percentages from the folder loops, and 100 when a full scan completes.
        /// </summary>
        public event UpdatePercentage eGetPercentage;

        /// <summary>
        /// Unsupported functionality.
        /// </summary>
        public event DocumentFound eventDocumentFound;

        /// <summary>
        /// Unsupported functionality.
        /// </summary>
        public event DocumentFailure eventDocumentFailure;
        /// <summary>
        /// Backing field of m_ReaderGuid; DeSerialize restores it through the property.
        /// </summary>
        internal Guid m_GUID;
        public Guid m_ReaderGuid
        {
            get
            {
                return m_GUID;
            }
            set
            {
                m_GUID = value;
            }
        }

        /// <summary>
        /// Alias of DestinationPath, so setting it changes where new .eml files go.
        /// </summary>
        public string m_strDestFolderPath
        {
            get
            {
                return this.DestinationPath;
            }
            set
            {
                this.DestinationPath = value;
            }
        }

        /// <summary>
        /// Alias of the account user name, not a file path.
        /// </summary>
        public string m_strSrcFilePath
        {
            get
            {
                return this.m_sUserName;
            }
            set
            {
                this.m_sUserName = value;
            }
        }

        /// <summary>
        /// Invoke event mailbox completion.
        /// </summary>
        public event MailboxCompletion eventMailboxCompletion;

        #endregion Event Members

        #region Constants..
        /// <summary>
        /// Stored as ToString() text in GetUIDList's dictionary and compared the same way in
        /// DownloadFolderMails, so renaming a member changes those stored values.
        /// </summary>
        public enum Flags
        {
            Read,
            Unread
        }

        #endregion
    }
}
