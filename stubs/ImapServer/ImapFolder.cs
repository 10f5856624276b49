// STAND-IN for Gmail's IMAP server: a folder of its store.
using System.Collections.Generic;

namespace ImapStandIn
{
    /// <summary>
    /// A folder: its name ("Work/2026"), its messages in UID order and the UIDs it gives.
    /// </summary>
    class ImapFolder
    {
        public string Name;
        public long UidValidity;
        public long NextUid = 1;
        public List<ImapMessage> Messages = new List<ImapMessage>();

        /// <summary>
        /// The messages whose UIDs are in an IMAP set "n", "n:m" or "n:*" (comma-separated parts allowed).
        /// </summary>
        public List<ImapMessage> Find(string p_strSet)
        {
            List<ImapMessage> l_lstFound = new List<ImapMessage>();
            long l_lHighest = Messages.Count == 0 ? 0 : Messages[Messages.Count - 1].Uid;
            foreach (string l_strPart in p_strSet.Split(','))
            {
                string[] l_arrEnds = l_strPart.Split(':');
                long l_lFirst = l_arrEnds[0] == "*" ? l_lHighest : long.Parse(l_arrEnds[0]);
                long l_lLast = l_arrEnds.Length == 1 ? l_lFirst : l_arrEnds[1] == "*" ? l_lHighest : long.Parse(l_arrEnds[1]);
                long l_lLow = System.Math.Min(l_lFirst, l_lLast), l_lHigh = System.Math.Max(l_lFirst, l_lLast);
                foreach (ImapMessage l_objMessage in Messages)
                {
                    if (l_objMessage.Uid >= l_lLow && l_objMessage.Uid <= l_lHigh && !l_lstFound.Contains(l_objMessage))
                        l_lstFound.Add(l_objMessage);
                }
            }
            return l_lstFound;
        }
    }
}
