// STAND-IN for Gmail's IMAP server: one connection, its commands and Gmail's wording of the replies.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Text;

namespace ImapStandIn
{
    /// <summary>
    /// Reads the commands of one connection and answers them; each tagged reply goes out in a write of its own.
    /// </summary>
    class ImapSession
    {
        private readonly ImapServer m_objServer;
        private readonly SslStream m_objSsl;
        private bool m_bLoggedIn;
        private ImapFolder m_objSelected;

        public ImapSession(ImapServer p_objServer, SslStream p_objSsl)
        {
            m_objServer = p_objServer;
            m_objSsl = p_objSsl;
        }

        /// <summary>
        /// Greet, then answer commands until LOGOUT, a quota BYE or the client closes.
        /// </summary>
        public void Run()
        {
            StreamReader l_objReader = new StreamReader(m_objSsl, Encoding.Latin1);
            Send("* OK Gimap ready for requests from 127.0.0.1\r\n");
            string l_strLine;
            // Commands are read one line at a time and no literal ({n} then its data) is taken in,
            // unlike an IMAP server, which accepts literals in commands.
            while ((l_strLine = l_objReader.ReadLine()) != null)
            {
                List<string> l_lstTokens = Tokenize(l_strLine);
                if (l_lstTokens.Count < 2)
                    continue;
                string l_strTag = l_lstTokens[0];
                string l_strCommand = l_lstTokens[1].ToUpperInvariant();
                int l_iArgs = 2;
                if (l_strCommand == "UID" && l_lstTokens.Count > 2)
                {
                    l_strCommand += " " + l_lstTokens[2].ToUpperInvariant();
                    l_iArgs = 3;
                }
                List<string> l_lstArgs = l_lstTokens.Skip(l_iArgs).ToList();
                string l_strReply;
                lock (m_objServer.m_objStoreLock)
                {
                    l_strReply = Execute(l_strCommand, l_lstArgs);
                }
                if (l_strReply == null)
                    return;
                Send(l_strTag + " " + l_strReply + "\r\n");
                if (l_strCommand == "LOGOUT")
                    return;
            }
        }

        private string Execute(string p_strCommand, List<string> p_lstArgs)
        {
            try
            {
                if (p_strCommand == "LOGIN" && p_lstArgs.Count == 2)
                {
                    m_bLoggedIn = p_lstArgs[0] == m_objServer.m_strUser && p_lstArgs[1] == m_objServer.m_strPassword;
                    return m_bLoggedIn ? "OK " + p_lstArgs[0] + " authenticated (Success)" : "NO [AUTHENTICATIONFAILED] Invalid credentials (Failure)";
                }
                if (p_strCommand == "LOGOUT")
                {
                    Send("* BYE LOGOUT Requested\r\n");
                    return "OK 73 good day (Success)";
                }
                if (!m_bLoggedIn)
                    return "BAD Invalid Arguments";
                switch (p_strCommand)
                {
                    case "LIST":
                        // Every folder is listed with \HasNoChildren, whatever the reference and
                        // pattern arguments, where an IMAP server lists only names matching the
                        // pattern.
                        Send(string.Concat(m_objServer.m_lstFolders.Select(f => "* LIST (\\HasNoChildren) \"/\" \"" + f.Name + "\"\r\n")));
                        return "OK Success";
                    case "SELECT":
                        return Select(p_lstArgs[0]);
                    case "EXPUNGE":
                        return Expunge();
                }
                if (m_objSelected == null)
                    return "BAD Invalid Arguments";
                switch (p_strCommand)
                {
                    case "UID FETCH":
                        return Fetch(m_objSelected.Find(p_lstArgs[0]), string.Join(" ", p_lstArgs.Skip(1)).ToLowerInvariant());
                    case "UID STORE":
                        return Store(m_objSelected.Find(p_lstArgs[0]), p_lstArgs[1].ToUpperInvariant(), p_lstArgs[2]);
                    case "UID COPY":
                        return Copy(m_objSelected.Find(p_lstArgs[0]), p_lstArgs[1]);
                    case "UID SEARCH":
                        return Search(p_lstArgs);
                }
            }
            catch (Exception l_objException) when (l_objException is FormatException || l_objException is ArgumentException || l_objException is IndexOutOfRangeException)
            {
                // a malformed command
            }
            // Commands not handled above, such as NOOP, CAPABILITY, EXAMINE or FETCH without UID,
            // get BAD here, though an IMAP server carries them out.
            return "BAD Invalid Arguments";
        }

        private string Select(string p_strName)
        {
            m_objSelected = m_objServer.FindFolder(p_strName);
            if (m_objSelected == null)
                return "NO [NONEXISTENT] Unknown Mailbox: " + p_strName + " (Failure)";
            // Only FLAGS, EXISTS and UIDVALIDITY are sent, while an IMAP server's SELECT reply
            // also carries RECENT, PERMANENTFLAGS and UIDNEXT.
            Send("* FLAGS (\\Answered \\Flagged \\Draft \\Deleted \\Seen)\r\n* " + m_objSelected.Messages.Count + " EXISTS\r\n* OK [UIDVALIDITY " + m_objSelected.UidValidity + "] UIDs valid.\r\n");
            return "OK [READ-WRITE] " + p_strName + " selected. (Success)";
        }

        private string Fetch(List<ImapMessage> p_lstMessages, string p_strItems)
        {
            // BODY.PEEK[...] matches neither test, so it gets only UID and FLAGS here, whereas an
            // IMAP server returns the data without setting \Seen.
            bool l_bHeader = p_strItems.Contains("body[header]");
            bool l_bBody = l_bHeader || p_strItems.Contains("body[]");
            StringBuilder l_objFlagsReply = new StringBuilder();
            foreach (ImapMessage l_objMessage in p_lstMessages)
            {
                string l_strStart = "* " + Sequence(l_objMessage) + " FETCH (UID " + l_objMessage.Uid;
                if (!l_bBody)
                {
                    l_objFlagsReply.Append(l_strStart + " FLAGS (" + FlagList(l_objMessage) + "))\r\n");
                    continue;
                }
                byte[] l_arrData = l_bHeader ? l_objMessage.Header() : l_objMessage.Data;
                if (!m_objServer.TakeQuota(l_arrData.Length))
                {
                    Send("* BYE [OVERQUOTA] Account exceeded command or bandwidth limits\r\n");
                    return null;
                }
                l_objMessage.Flags.Add("\\Seen");
                string l_strItem = l_bHeader ? " FLAGS (" + FlagList(l_objMessage) + ") BODY[HEADER] {" : " BODY[] {";
                byte[] l_arrStart = Encoding.Latin1.GetBytes(l_strStart + l_strItem + l_arrData.Length + "}\r\n");
                Send(l_arrStart.Concat(l_arrData).Concat(Encoding.Latin1.GetBytes(")\r\n")).ToArray());
            }
            if (l_objFlagsReply.Length > 0)
                Send(l_objFlagsReply.ToString());
            return "OK Success";
        }

        private string Store(List<ImapMessage> p_lstMessages, string p_strMode, string p_strFlags)
        {
            string[] l_arrFlags = p_strFlags.Trim('(', ')').Split(' ', StringSplitOptions.RemoveEmptyEntries);
            foreach (ImapMessage l_objMessage in p_lstMessages)
            {
                // A plain FLAGS mode, which on an IMAP server replaces the flags, gives BAD here
                // once a message is reached; an empty set still gives OK.
                if (p_strMode.StartsWith("+"))
                    l_objMessage.Flags.UnionWith(l_arrFlags);
                else if (p_strMode.StartsWith("-"))
                    l_objMessage.Flags.ExceptWith(l_arrFlags);
                else
                    return "BAD Invalid Arguments";
                if (!p_strMode.EndsWith(".SILENT"))
                    Send("* " + Sequence(l_objMessage) + " FETCH (UID " + l_objMessage.Uid + " FLAGS (" + FlagList(l_objMessage) + "))\r\n");
            }
            return "OK Success";
        }

        private string Copy(List<ImapMessage> p_lstMessages, string p_strTarget)
        {
            ImapFolder l_objTarget = m_objServer.FindFolder(p_strTarget);
            if (l_objTarget == null)
                return "NO [TRYCREATE] Folder doesn't exist. (Failure)";
            if (p_lstMessages.Count == 0)
                return "OK Success";
            List<long> l_lstNewUids = new List<long>();
            foreach (ImapMessage l_objMessage in p_lstMessages)
            {
                ImapMessage l_objCopy = new ImapMessage { Uid = l_objTarget.NextUid++, Data = l_objMessage.Data, InternalDate = l_objMessage.InternalDate };
                l_objCopy.Flags.UnionWith(l_objMessage.Flags);
                l_objTarget.Messages.Add(l_objCopy);
                l_lstNewUids.Add(l_objCopy.Uid);
                // as in Gmail, a message copied into the trash leaves the folder it came from
                if (l_objTarget.Name == ImapServer.TRASH && l_objTarget != m_objSelected)
                    m_objSelected.Messages.Remove(l_objMessage);
            }
            return "OK [COPYUID " + l_objTarget.UidValidity + " " + string.Join(",", p_lstMessages.Select(m => m.Uid)) + " " + string.Join(",", l_lstNewUids) + "] (Success)";
        }

        private string Search(List<string> p_lstArgs)
        {
            IEnumerable<ImapMessage> l_objFound = m_objSelected.Messages;
            // Keys are read in key-value pairs: a key other than SINCE, BEFORE or UID gives BAD,
            // and a lone trailing key is skipped, so SEARCH UNSEEN returns every message, unlike
            // an IMAP server.
            for (int l_iIndex = 0; l_iIndex + 1 < p_lstArgs.Count; l_iIndex += 2)
            {
                string l_strValue = p_lstArgs[l_iIndex + 1];
                switch (p_lstArgs[l_iIndex].ToUpperInvariant())
                {
                    case "SINCE":
                        DateTime l_dtSince = DateTime.ParseExact(l_strValue, "d-MMM-yyyy", CultureInfo.InvariantCulture);
                        l_objFound = l_objFound.Where(m => m.InternalDate.Date >= l_dtSince).ToList();
                        break;
                    case "BEFORE":
                        DateTime l_dtBefore = DateTime.ParseExact(l_strValue, "d-MMM-yyyy", CultureInfo.InvariantCulture);
                        l_objFound = l_objFound.Where(m => m.InternalDate.Date < l_dtBefore).ToList();
                        break;
                    case "UID":
                        l_objFound = l_objFound.Intersect(m_objSelected.Find(l_strValue)).ToList();
                        break;
                    default:
                        return "BAD Invalid Arguments";
                }
            }
            Send("* SEARCH" + string.Concat(l_objFound.Select(m => " " + m.Uid)) + "\r\n");
            return "OK SEARCH completed (Success)";
        }

        private string Expunge()
        {
            if (m_objSelected == null)
                return "BAD Invalid Arguments";
            StringBuilder l_objReply = new StringBuilder();
            for (int l_iIndex = 0; l_iIndex < m_objSelected.Messages.Count; )
            {
                if (m_objSelected.Messages[l_iIndex].Flags.Contains("\\Deleted"))
                {
                    m_objSelected.Messages.RemoveAt(l_iIndex);
                    l_objReply.Append("* " + (l_iIndex + 1) + " EXPUNGE\r\n");
                }
                else
                    l_iIndex++;
            }
            if (l_objReply.Length > 0)
                Send(l_objReply.ToString());
            return "OK Success";
        }

        private int Sequence(ImapMessage p_objMessage)
        {
            return m_objSelected.Messages.IndexOf(p_objMessage) + 1;
        }

        private static string FlagList(ImapMessage p_objMessage)
        {
            return string.Join(" ", p_objMessage.Flags.OrderBy(f => f, StringComparer.Ordinal));
        }

        private void Send(string p_strText)
        {
            Send(Encoding.Latin1.GetBytes(p_strText));
        }

        private void Send(byte[] p_arrData)
        {
            m_objSsl.Write(p_arrData);
            m_objSsl.Flush();
        }

        /// <summary>
        /// Split a command line into atoms, quoted strings (unescaped) and parenthesised lists (kept whole).
        /// </summary>
        private static List<string> Tokenize(string p_strLine)
        {
            List<string> l_lstTokens = new List<string>();
            int l_iIndex = 0;
            while (l_iIndex < p_strLine.Length)
            {
                char l_chStart = p_strLine[l_iIndex];
                StringBuilder l_objToken = new StringBuilder();
                if (l_chStart == ' ')
                {
                    l_iIndex++;
                    continue;
                }
                if (l_chStart == '"')
                {
                    for (l_iIndex++; l_iIndex < p_strLine.Length && p_strLine[l_iIndex] != '"'; l_iIndex++)
                    {
                        if (p_strLine[l_iIndex] == '\\' && l_iIndex + 1 < p_strLine.Length)
                            l_iIndex++;
                        l_objToken.Append(p_strLine[l_iIndex]);
                    }
                    l_iIndex++;
                }
                else if (l_chStart == '(')
                {
                    int l_iDepth = 0;
                    do
                    {
                        l_iDepth += p_strLine[l_iIndex] == '(' ? 1 : p_strLine[l_iIndex] == ')' ? -1 : 0;
                        l_objToken.Append(p_strLine[l_iIndex++]);
                    } while (l_iIndex < p_strLine.Length && l_iDepth > 0);
                }
                else
                {
                    while (l_iIndex < p_strLine.Length && p_strLine[l_iIndex] != ' ')
                        l_objToken.Append(p_strLine[l_iIndex++]);
                }
                l_lstTokens.Add(l_objToken.ToString());
            }
            return l_lstTokens;
        }
    }
}
