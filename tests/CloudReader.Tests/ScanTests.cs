/*
 * Runs ICloudReader scans against a TestAccount and checks three things: what the reader reported
 * through the events recorded in the account's lists, the .eml files it wrote to Destination, and
 * its last error code. Each test builds its own account in a using block, so the server stops and
 * the temporary files are deleted when the test ends. When one account is scanned more than once,
 * Clear is called in between so the assertions see only the latest scan.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using TORTEZA.MailExaminerCommon;
using TORTEZA.Reader.Reader2;
using TORTEZA.Reader.Reader2.ICloudReader;
using Xunit;

namespace CloudReader.Tests
{
    public class ScanTests
    {
        [Fact]
        public void FullScanReportsEveryFolderMailAndAttachmentAndSavesCleanEmlFiles()
        {
            using (TestAccount l_objAccount = new TestAccount())
            {
                ICloudReader l_objReader = l_objAccount.CreateReader();
                // Scan returns true on success, and the detailed outcome is read afterwards
                // through ResultOf.
                Assert.True(l_objReader.Scan(TestAccount.Scan()));

                Assert.Equal(TestAccount.USER, Assert.Single(l_objAccount.Mailboxes).m_strMailboxName);
                // Nested folders such as Work/2026 are reported as Work followed by 2026, in this
                // order.
                Assert.Equal(new[] { "INBOX", "Work", "2026", "[Gmail]", "Trash" }, l_objAccount.Folders.Select(f => f.m_strFolderName));
                // Only the first INBOX file, whose name carries .seen, counts as read; the other
                // two mails are unread.
                Assert.Equal(new[] { "Hello Bob:False", "Quarterly report:True", "Plan for 2026:True" }, l_objAccount.Mails.Select(m => m.Subject + ":" + m.UnRead));
                Assert.Equal("report.csv", Assert.Single(l_objAccount.Attachments).m_strFileName);
                Assert.Equal(100, l_objAccount.Percentages.Last());
                foreach (var l_objMail in l_objAccount.Mails)
                {
                    string l_strEml = File.ReadAllText(l_objMail.m_strEMLFilePath);
                    Assert.StartsWith("From: ", l_strEml);
                    // The saved file must hold the raw message alone, with no IMAP response text
                    // such as FETCH lines or tagged OK replies around it.
                    Assert.DoesNotContain("FETCH", l_strEml);
                    Assert.DoesNotContain("$ OK", l_strEml);
                    // Files go straight into Destination, not into one subdirectory per folder.
                    Assert.Equal(Path.GetFullPath(l_objAccount.Destination), Path.GetDirectoryName(l_objMail.m_strEMLFilePath));
                }
                Assert.Equal(ErrorCode_Messages.DownloadCompleted, TestAccount.ResultOf(l_objReader));
                // A second reader sees the same unread flags, so the scan left the unread mails
                // unread on the server.
                Assert.Equal(new[] { false, true, true }, l_objAccount.MailsOnServer().Select(m => m.UnRead));
            }
        }

        [Fact]
        public void HeadersOnlyScanSavesTheHeadersAndStillReportsTheSubjects()
        {
            using (TestAccount l_objAccount = new TestAccount())
            {
                l_objAccount.CreateReader().Scan(new DownloadParams { DownloadOnlyHeaders = true });

                Assert.Equal(new[] { "Hello Bob", "Quarterly report", "Plan for 2026" }, l_objAccount.Mails.Select(m => m.Subject));
                // The first mail's body text must not reach its saved file, and no attachment may
                // be reported.
                Assert.All(l_objAccount.Mails, m => Assert.DoesNotContain("Hi Bob.", File.ReadAllText(m.m_strEMLFilePath)));
                Assert.Empty(l_objAccount.Attachments);
            }
        }

        [Fact]
        public void DateRangeDownloadsOnlyTheMailsDatedWithinIt()
        {
            using (TestAccount l_objAccount = new TestAccount())
            {
                // Only the first INBOX mail has a Date header inside this range. The report mail
                // falls after it and the Work mail before it, so exactly one mail and one .eml
                // file result.
                l_objAccount.CreateReader().Scan(new DownloadParams { FromFilterDate = "2026-03-02", ToFilterDate = "2026-03-09" });

                Assert.Equal("Hello Bob", Assert.Single(l_objAccount.Mails).Subject);
                Assert.Single(Directory.GetFiles(l_objAccount.Destination, "*.eml"));
            }
        }

        [Fact]
        public void AllMailIsSkippedUnlessAskedFor()
        {
            // Quota 0 and two files: one in INBOX and one in the All Mail folder nested under
            // [Gmail].
            using (TestAccount l_objAccount = new TestAccount(0, ("INBOX/01.eml", TestAccount.MailText("Inbox mail", "Mon, 2 Mar 2026 10:00:00 +0000", "x")),
                ("[Gmail]/All Mail/01.eml", TestAccount.MailText("Archived mail", "Mon, 2 Mar 2026 10:00:00 +0000", "x"))))
            {
                l_objAccount.CreateReader().Scan(TestAccount.Scan());
                Assert.Equal(new[] { "Inbox mail" }, l_objAccount.Mails.Select(m => m.Subject));
                Assert.DoesNotContain(l_objAccount.Folders, f => f.m_strFolderName == "All Mail");

                // Clear empties the recorded lists so the second scan is checked on its own; the
                // server and its files stay unchanged.
                l_objAccount.Clear();
                l_objAccount.CreateReader().Scan(new DownloadParams { IsDownloadAll_MAIL = true });
                Assert.Equal(new[] { "Inbox mail", "Archived mail" }, l_objAccount.Mails.Select(m => m.Subject));
            }
        }

        [Fact]
        public void WrongPasswordEndsTheScanWithLoginFailed()
        {
            using (TestAccount l_objAccount = new TestAccount())
            {
                ICloudReader l_objReader = l_objAccount.CreateReader("wrong");
                // A rejected login makes Scan return false, no mail is reported, and the error
                // message must carry the rejection text checked below.
                Assert.False(l_objReader.Scan(TestAccount.Scan()));

                Assert.Empty(l_objAccount.Mails);
                string l_strMessage;
                Assert.Equal((int)ErrorCode_Messages.LoginFailed, l_objReader.GetLastErrorCode(out l_strMessage));
                Assert.Contains("Incorrect password", l_strMessage);
            }
        }

        [Fact]
        public void ThrottledDownloadKeepsToTheByteRate()
        {
            string l_strBody = new string('x', 16 * 1024);
            using (TestAccount l_objAccount = new TestAccount(0, ("INBOX/01.eml", TestAccount.MailText("Large", "Mon, 2 Mar 2026 10:00:00 +0000", l_strBody))))
            {
                // 64 kbps is 64 / 8 * 1024 = 8192 bytes a second: 16 KiB take two seconds at least
                ThrottleOptions l_objSlot = new ThrottleOptions { Throttlingkbps = 64, StartTime = DateTime.Now.AddHours(-1), EndTime = DateTime.Now.AddHours(1) };
                // The same limit is tried twice: once as a fixed rate, and once as a time-slot
                // list whose only slot runs from an hour before now to an hour after, so it is in
                // force for the whole scan.
                foreach (DownloadParams l_objParams in new[] { new DownloadParams { Throttlingkbps = 64 }, new DownloadParams { IsUseTimeSloatThrottleList = true, ThrottleValueList = new[] { l_objSlot } } })
                {
                    // Clearing before each pass lets the single-mail assertion hold for that pass
                    // alone.
                    l_objAccount.Clear();
                    Stopwatch l_objWatch = Stopwatch.StartNew();
                    l_objAccount.CreateReader().Scan(l_objParams);

                    Assert.Single(l_objAccount.Mails);
                    Assert.True(l_objWatch.ElapsedMilliseconds >= 2000, "took " + l_objWatch.ElapsedMilliseconds + " ms");
                }
            }
        }
    }
}
