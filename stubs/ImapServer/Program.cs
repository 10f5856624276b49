// STAND-IN for Gmail's IMAP server: starts it on a folder of .eml files until stopped.
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace ImapStandIn
{
    class Program
    {
        /// <summary>
        /// --port &lt;port&gt; --user &lt;user&gt; --password &lt;password&gt; --mail &lt;dir&gt; [--quota &lt;bytes&gt;]
        /// </summary>
        static int Main(string[] args)
        {
            string l_strPort = Option(args, "--port"), l_strUser = Option(args, "--user"), l_strPassword = Option(args, "--password"), l_strMail = Option(args, "--mail");
            if (l_strPort == null || l_strUser == null || l_strPassword == null || l_strMail == null)
            {
                Console.Error.WriteLine("usage: --port <port> --user <user> --password <password> --mail <dir> [--quota <bytes>]");
                return 2;
            }
            ImapServer l_objServer = new ImapServer(l_strUser, l_strPassword, l_strMail, long.Parse(Option(args, "--quota") ?? "0"), int.Parse(l_strPort));
            ManualResetEvent l_objStop = new ManualResetEvent(false);
            // Ctrl+C or a kill stops the server, which then takes its certificate out of the trusted store
            using (PosixSignalRegistration.Create(PosixSignal.SIGINT, c => { c.Cancel = true; l_objStop.Set(); }))
            using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; l_objStop.Set(); }))
            {
                Console.WriteLine("IMAP stand-in listening on 127.0.0.1:" + l_objServer.Port);
                l_objStop.WaitOne();
            }
            l_objServer.Dispose();
            return 0;
        }

        private static string Option(string[] p_arrArgs, string p_strName)
        {
            int l_iIndex = Array.IndexOf(p_arrArgs, p_strName);
            return l_iIndex >= 0 && l_iIndex + 1 < p_arrArgs.Length ? p_arrArgs[l_iIndex + 1] : null;
        }
    }
}
