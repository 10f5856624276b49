using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using MimeKit;
using TORTEZA.Reader;
using TORTEZA.SysMessagingItems;

namespace TORTEZA.MessagingHelper
{
    /// <summary>
    /// Parses .eml files into mails and attachments.
    /// </summary>
    public class MailManipulator
    {
        public Mail m_objMail;
        public event AttachmentFound1 eGetAttachment;

        /// <summary>
        /// Map the headers of the .eml file onto m_objMail and raise eGetAttachment for each attachment;
        /// an empty .eml (a mail that failed to download) is a mail with no subject and no attachments.
        /// </summary>
        public void MailHeaderPropertiesMapping(string p_strEmlFile, string p_strFolderPath, string p_strDestinationPath, AttachFilterOptions p_objFilterOptions)
        {
            if (new FileInfo(p_strEmlFile).Length == 0)
                return;
            MimeMessage l_objMessage = MimeMessage.Load(p_strEmlFile);
            m_objMail.Subject = l_objMessage.Subject;
            int l_iIndex = 0;
            foreach (MimeEntity l_objEntity in l_objMessage.Attachments)
            {
                Attachment l_objAttachment = new Attachment();
                l_objAttachment.m_objAttachmentID = new AttachmentID(m_objMail.m_objMailID, l_iIndex++);
                l_objAttachment.m_strFileName = GetFileName(l_objEntity, l_objAttachment.m_objAttachmentID.m_iAttachmentIndex);
                if (eGetAttachment != null)
                    eGetAttachment(l_objAttachment);
            }
        }

        /// <summary>
        /// MD5 (hex) of the mail's .eml file.
        /// </summary>
        public string GetMD5Value(Mail p_objMail)
        {
            using (MD5 l_objMd5 = MD5.Create())
            using (FileStream l_objStream = File.OpenRead(p_objMail.m_strEMLFilePath))
            {
                return Convert.ToHexString(l_objMd5.ComputeHash(l_objStream));
            }
        }

        /// <summary>
        /// The attachment that the id names, its content saved as a file under the destination path.
        /// </summary>
        public Attachment GetAttachment(string p_strEmlFile, AttachmentID p_objAttachmentID, string p_strFolderPath, string p_strDestinationPath)
        {
            MimeMessage l_objMessage = MimeMessage.Load(p_strEmlFile);
            MimeEntity l_objEntity = l_objMessage.Attachments.ElementAtOrDefault(p_objAttachmentID.m_iAttachmentIndex);
            if (l_objEntity == null)
                return null;
            Attachment l_objAttachment = new Attachment();
            l_objAttachment.m_objAttachmentID = p_objAttachmentID;
            l_objAttachment.m_strFileName = GetFileName(l_objEntity, p_objAttachmentID.m_iAttachmentIndex);
            string l_strFolder = Path.Combine(p_strDestinationPath, "Attachments", ((MailID)p_objAttachmentID.m_objItemID).GetUniqueID().Replace('|', '_'));
            Directory.CreateDirectory(l_strFolder);
            l_objAttachment.m_strFilePath = Path.Combine(l_strFolder, p_objAttachmentID.m_iAttachmentIndex + "_" + Path.GetFileName(l_objAttachment.m_strFileName));
            using (FileStream l_objStream = File.Create(l_objAttachment.m_strFilePath))
            {
                if (l_objEntity is MessagePart)
                    ((MessagePart)l_objEntity).Message.WriteTo(l_objStream);
                else
                    ((MimePart)l_objEntity).Content.DecodeTo(l_objStream);
            }
            return l_objAttachment;
        }

        private static string GetFileName(MimeEntity p_objEntity, int p_iIndex)
        {
            string l_strName = p_objEntity is MimePart ? ((MimePart)p_objEntity).FileName : null;
            return string.IsNullOrEmpty(l_strName) ? "attachment" + p_iIndex + (p_objEntity is MessagePart ? ".eml" : "") : l_strName;
        }
    }
}
