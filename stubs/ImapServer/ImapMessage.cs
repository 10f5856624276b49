// STAND-IN for Gmail's IMAP server: a message of its store.
using System;
using System.Collections.Generic;

namespace ImapStandIn
{
    /// <summary>
    /// A message of a folder: its UID, its bytes (CRLF lines), its internal date and its flags.
    /// </summary>
    class ImapMessage
    {
        public long Uid;
        public byte[] Data;
        public DateTimeOffset InternalDate;
        public HashSet<string> Flags = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The header block of the message, with its blank line.
        /// </summary>
        public byte[] Header()
        {
            for (int l_iIndex = 0; l_iIndex + 3 < Data.Length; l_iIndex++)
            {
                if (Data[l_iIndex] == '\r' && Data[l_iIndex + 1] == '\n' && Data[l_iIndex + 2] == '\r' && Data[l_iIndex + 3] == '\n')
                    return Data.AsSpan(0, l_iIndex + 4).ToArray();
            }
            return Data;
        }
    }
}
