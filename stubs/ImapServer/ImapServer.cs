// STAND-IN for Gmail's IMAP server, which no machine here reaches: a small IMAP server over TLS
// that serves a folder of .eml files and answers the cloud reader's commands worded as Gmail words them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using MimeKit;

namespace ImapStandIn
{
    /// <summary>
    /// Listens on 127.0.0.1, TLS from the first byte, and serves each connection on a thread of its own.
    /// </summary>
    public class ImapServer : IDisposable
    {
        public const string TRASH = "[Gmail]/Trash";
        internal readonly string m_strUser;
        internal readonly string m_strPassword;
        internal readonly List<ImapFolder> m_lstFolders = new List<ImapFolder>();
        internal readonly object m_objStoreLock = new object();
        private readonly long m_lQuota;
        private long m_lSentBytes;
        private int m_iOpenSessions;
        private readonly TcpListener m_objListener;
        private bool m_bStopped;
        // One certificate a process, trusted while a server of the process runs:
        // .NET reads the trusted roots once a process and does not see a certificate added after that.
        private static readonly object s_objCertificateLock = new object();
        private static X509Certificate2 s_objCertificate;
        private static int s_iRunning;

        /// <summary>
        /// Load the store from p_strMailDir, trust a new certificate for "localhost" and start listening.
        /// </summary>
        /// <param name="p_iPort">Port to listen on; 0 takes a free one.</param>
        /// <param name="p_lQuota">Message bytes to send before FETCH is refused; 0 for no quota.</param>
        public ImapServer(string p_strUser, string p_strPassword, string p_strMailDir, long p_lQuota, int p_iPort)
        {
            m_strUser = p_strUser;
            m_strPassword = p_strPassword;
            m_lQuota = p_lQuota;
            LoadStore(p_strMailDir);
            lock (s_objCertificateLock)
            {
                if (s_objCertificate == null)
                    s_objCertificate = CreateCertificate();
                if (s_iRunning++ == 0)
                    TrustCertificate(true);
            }
            m_objListener = new TcpListener(IPAddress.Loopback, p_iPort);
            m_objListener.Start();
            new Thread(AcceptLoop) { IsBackground = true }.Start();
        }

        /// <summary>
        /// The port the server listens on.
        /// </summary>
        public int Port
        {
            get { return ((IPEndPoint)m_objListener.LocalEndpoint).Port; }
        }

        /// <summary>
        /// Connections open now.
        /// </summary>
        public int OpenSessions
        {
            get { return Volatile.Read(ref m_iOpenSessions); }
        }

        /// <summary>
        /// Count message bytes about to be sent; false once the quota is passed.
        /// </summary>
        internal bool TakeQuota(int p_iBytes)
        {
            if (m_lQuota > 0 && Interlocked.Read(ref m_lSentBytes) > m_lQuota)
                return false;
            Interlocked.Add(ref m_lSentBytes, p_iBytes);
            return true;
        }

        internal ImapFolder FindFolder(string p_strName)
        {
            return m_lstFolders.FirstOrDefault(f => f.Name == p_strName || (f.Name == "INBOX" && p_strName.Equals("INBOX", StringComparison.OrdinalIgnoreCase)));
        }

        private void LoadStore(string p_strMailDir)
        {
            string l_strRoot = Path.GetFullPath(p_strMailDir);
            List<string> l_lstNames = Directory.GetDirectories(l_strRoot, "*", SearchOption.AllDirectories)
                .Select(d => Path.GetRelativePath(l_strRoot, d).Replace(Path.DirectorySeparatorChar, '/')).ToList();
            if (!l_lstNames.Contains(TRASH))
                l_lstNames.Add(TRASH);
            l_lstNames.Sort(StringComparer.Ordinal);
            foreach (string l_strName in l_lstNames)
            {
                ImapFolder l_objFolder = new ImapFolder { Name = l_strName, UidValidity = m_lstFolders.Count + 1 };
                string l_strDir = Path.Combine(l_strRoot, l_strName);
                string[] l_arrFiles = Directory.Exists(l_strDir) ? Directory.GetFiles(l_strDir, "*.eml") : new string[0];
                Array.Sort(l_arrFiles, StringComparer.Ordinal);
                foreach (string l_strFile in l_arrFiles)
                {
                    ImapMessage l_objMessage = new ImapMessage { Uid = l_objFolder.NextUid++ };
                    l_objMessage.Data = Encoding.Latin1.GetBytes(Regex.Replace(File.ReadAllText(l_strFile, Encoding.Latin1), "\r?\n", "\r\n"));
                    using (MemoryStream l_objStream = new MemoryStream(l_objMessage.Data))
                    {
                        l_objMessage.InternalDate = MimeMessage.Load(l_objStream).Date;
                    }
                    if (l_strFile.EndsWith(".seen.eml", StringComparison.OrdinalIgnoreCase))
                        l_objMessage.Flags.Add("\\Seen");
                    l_objFolder.Messages.Add(l_objMessage);
                }
                m_lstFolders.Add(l_objFolder);
            }
        }

        // A subject of its own for each process: of two trusted roots with one subject, only one verifies.
        private static X509Certificate2 CreateCertificate()
        {
            using (RSA l_objKey = RSA.Create(2048))
            {
                CertificateRequest l_objRequest = new CertificateRequest("CN=IMAP stand-in " + Environment.ProcessId, l_objKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                SubjectAlternativeNameBuilder l_objNames = new SubjectAlternativeNameBuilder();
                l_objNames.AddDnsName("localhost");
                l_objRequest.CertificateExtensions.Add(l_objNames.Build());
                using (X509Certificate2 l_objCertificate = l_objRequest.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1)))
                {
                    return X509CertificateLoader.LoadPkcs12(l_objCertificate.Export(X509ContentType.Pfx), null);
                }
            }
        }

        private void AcceptLoop()
        {
            try
            {
                while (true)
                {
                    TcpClient l_objClient = m_objListener.AcceptTcpClient();
                    new Thread(() => Serve(l_objClient)) { IsBackground = true }.Start();
                }
            }
            catch (Exception)
            {
                // the listener was stopped
            }
        }

        private void Serve(TcpClient p_objClient)
        {
            Interlocked.Increment(ref m_iOpenSessions);
            try
            {
                using (p_objClient)
                using (SslStream l_objSsl = new SslStream(p_objClient.GetStream()))
                {
                    l_objSsl.AuthenticateAsServer(s_objCertificate);
                    new ImapSession(this, l_objSsl).Run();
                }
            }
            catch (Exception)
            {
                // the client went away
            }
            finally
            {
                Interlocked.Decrement(ref m_iOpenSessions);
            }
        }

        /// <summary>
        /// Stop listening and take the certificate out of the trusted store.
        /// </summary>
        public void Dispose()
        {
            lock (m_objStoreLock)
            {
                if (m_bStopped)
                    return;
                m_bStopped = true;
            }
            m_objListener.Stop();
            lock (s_objCertificateLock)
            {
                if (--s_iRunning == 0)
                    TrustCertificate(false);
            }
        }

        /// <summary>
        /// Add the certificate to the current user's trusted roots, or take it out.
        /// </summary>
        private static void TrustCertificate(bool p_bTrust)
        {
            using (X509Store l_objStore = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
            {
                l_objStore.Open(OpenFlags.ReadWrite);
                if (p_bTrust)
                    l_objStore.Add(X509CertificateLoader.LoadCertificate(s_objCertificate.RawData));
                else
                    l_objStore.Remove(s_objCertificate);
            }
        }
    }
}
