// STAND-IN for Chilkat.Email of the commercial Chilkat library, which no registry here serves.
// Only the members that the cloud reader calls; the MIME work is handed on to MimeKit.
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using MimeKit;

namespace Chilkat
{
    /// <summary>
    /// A mail message loaded from an .eml file or from MIME text.
    /// </summary>
    public class Email : IDisposable
    {
        private static readonly Regex m_objHeaderLine = new Regex(@"^[!-9;-~]+:", RegexOptions.Multiline);
        private MimeMessage m_objMessage = new MimeMessage();
        private bool m_bLoaded;

        /// <summary>
        /// Date of the message in local time.
        /// </summary>
        public DateTime LocalDate
        {
            get { return m_objMessage.Date.LocalDateTime; }
        }

        /// <summary>
        /// Load the message from an .eml file; false, and an empty message, where it can't be read.
        /// </summary>
        public bool LoadEml(string p_strPath)
        {
            if (!File.Exists(p_strPath))
                return false;
            return SetFromMimeText(File.ReadAllText(p_strPath, Encoding.Latin1));
        }

        /// <summary>
        /// Load the message from MIME text; lines before its first header line (a server's reply line) are passed over.
        /// </summary>
        public bool SetFromMimeText(string p_strMimeText)
        {
            Match l_objFirstHeader = m_objHeaderLine.Match(p_strMimeText ?? "");
            if (!l_objFirstHeader.Success)
                return false;
            try
            {
                using (MemoryStream l_objStream = new MemoryStream(Encoding.Latin1.GetBytes(p_strMimeText.Substring(l_objFirstHeader.Index))))
                {
                    m_objMessage = MimeMessage.Load(l_objStream);
                    m_bLoaded = true;
                }
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// Save the message as an .eml file; an empty file where nothing was loaded.
        /// </summary>
        public bool SaveEml(string p_strPath)
        {
            if (!m_bLoaded)
            {
                File.WriteAllBytes(p_strPath, Array.Empty<byte>());
                return true;
            }
            m_objMessage.WriteTo(p_strPath);
            return true;
        }

        public void Dispose()
        {
            m_objMessage.Dispose();
        }
    }
}
