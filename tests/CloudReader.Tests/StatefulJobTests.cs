using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using TORTEZA.MailExaminerCommon;
using TORTEZA.Reader;
using TORTEZA.Reader.Reader2;
using TORTEZA.Reader.Reader2.ICloudReader;
using TORTEZA.SysMessagingItems;
using TORTEZA.WebMailReader;
using Xunit;

namespace CloudReader.Tests
{
    public class StatefulJobTests
    {
        [Fact]
        public void ResumeFromTheSavedStateDownloadsOnlyTheNewMail()
        {
            using (TestAccount l_objAccount = new TestAccount())
            {
                ICloudReader l_objReader = l_objAccount.CreateReader();
                l_objReader.Scan(TestAccount.Scan());
                string l_strState = Path.Combine(l_objAccount.Destination, "state.bin");
                Assert.True(l_objReader.Serialize(l_strState));
                // The state file must not hold the password, which is why CreateParam carries it.
                Assert.DoesNotContain(TestAccount.PASSWORD, File.ReadAllText(l_strState));
                // The server reads its store only when created, so the added file is seen only
                // after Restart.
                l_objAccount.AddFile("INBOX/03-new.eml", TestAccount.MailText("New mail", "Wed, 9 Dec 2026 08:00:00 +0000", "New."));
                l_objAccount.Restart();
                l_objAccount.Clear();

                IReader2 l_objRestored = l_objAccount.Listen(new CloudReaderFactory().CreateInstance(new CreateParam { m_strDeSerialiseFilePath = l_strState, Password = TestAccount.PASSWORD }, TestAccount.KEY));
                Assert.True(l_objRestored.Resume());

                // Mails downloaded before the state was saved are not raised again.
                Assert.Equal(new[] { "New mail" }, l_objAccount.Mails.Select(m => m.Subject));
                Assert.Equal(ErrorCode_Messages.DownloadCompleted, TestAccount.ResultOf((ICloudReader)l_objRestored));
            }
        }

        [Fact]
        public void FolderByFolderDownloadsTheAskedFolderAndLogoutEndsTheSession()
        {
            using (TestAccount l_objAccount = new TestAccount())
            {
                ICloudReader l_objReader = l_objAccount.CreateReader();
                // A Resume scan reports the five folders but no mail. Mails then come folder by
                // folder through GetFolderItems.
                l_objReader.Scan(TestAccount.Scan(ScanType.Resume));
                Assert.Equal(5, l_objAccount.Folders.Count);
                Assert.Empty(l_objAccount.Mails);

                FolderID l_objInbox = l_objAccount.Folders.Single(f => f.m_strFolderName == "INBOX").m_objFolderID;
                l_objReader.GetFolderItems(new CloudGetParams(), l_objInbox);
                Assert.Equal(new[] { "Hello Bob", "Quarterly report" }, l_objAccount.Mails.Select(m => m.Subject));
                // GetFolderItems reports exactly one completion, for the folder asked.
                Assert.Same(l_objInbox, Assert.Single(l_objAccount.Completions).m_objFolderID);

                // The session stays open after GetFolderItems until LOGOUT.
                Assert.Equal(1, l_objAccount.Server.OpenSessions);
                l_objReader.LOGOUT();
                Stopwatch l_objWatch = Stopwatch.StartNew();
                // The server sees the close on its own thread, so this polls for up to five
                // seconds.
                while (l_objAccount.Server.OpenSessions > 0 && l_objWatch.ElapsedMilliseconds < 5000)
                    Thread.Sleep(50);
                Assert.Equal(0, l_objAccount.Server.OpenSessions);
            }
        }

        [Fact]
        public void DeletingLeavesTheDownloadedMailsNeitherInTheirFoldersNorInTheTrash()
        {
            using (TestAccount l_objAccount = new TestAccount())
            {
                l_objAccount.CreateReader().Scan(new DownloadParams { IsDeleteTheServerMails = true });
                // Mails are still raised when IsDeleteTheServerMails is set.
                Assert.Equal(3, l_objAccount.Mails.Count);
                Assert.Empty(l_objAccount.MailsOnServer());

                // Restart reloads the store from its files, bringing the three mails back.
                l_objAccount.Restart();
                ICloudReader l_objReader = l_objAccount.CreateReader();
                l_objReader.Scan(TestAccount.Scan());
                Assert.Equal(3, l_objAccount.MailsOnServer().Count);
                // DeleteServerMails removes the mails the last scan downloaded.
                l_objReader.DeleteServerMails();
                Assert.Empty(l_objAccount.MailsOnServer());
            }
        }

        [Fact]
        public void BrowsingRaisesTheMailboxFoldersAndMailsAgainFromTheSavedFiles()
        {
            using (TestAccount l_objAccount = new TestAccount())
            {
                ICloudReader l_objReader = l_objAccount.CreateReader();
                l_objReader.Scan(TestAccount.Scan());
                FolderID l_objInbox = l_objAccount.Folders.Single(f => f.m_strFolderName == "INBOX").m_objFolderID;
                l_objAccount.Clear();

                // Each call returns its count and raises its events again, here one mailbox and
                // five folders.
                Assert.Equal(1u, l_objReader.GetAllMailBoxes());
                Assert.Equal(5u, l_objReader.GetAllFolders(Assert.Single(l_objAccount.Mailboxes).m_objMailboxID));
                Assert.Equal(new[] { "INBOX", "Work", "2026", "[Gmail]", "Trash" }, l_objAccount.Folders.Select(f => f.m_strFolderName));

                Assert.Equal(2u, l_objReader.GetFolderItems(l_objInbox));
                Assert.Equal(new[] { "Hello Bob:False", "Quarterly report:True" }, l_objAccount.Mails.Select(m => m.Subject + ":" + m.UnRead));
                MailID[] l_arrIds = l_objAccount.Mails.Select(m => m.m_objMailID).ToArray();
                l_objAccount.Clear();

                // GetMail returns the mail itself. GetMailList raises eGetMail for each id in
                // order and returns the count.
                Assert.Equal("Quarterly report", l_objReader.GetMail(l_arrIds[1]).Subject);
                Assert.Equal(2u, l_objReader.GetMailList(l_arrIds));
                Assert.Equal(new[] { "Hello Bob", "Quarterly report" }, l_objAccount.Mails.Select(m => m.Subject));
            }
        }

        [Fact]
        public void AttachmentsAreSavedUnderTheDestinationOnRequest()
        {
            using (TestAccount l_objAccount = new TestAccount())
            {
                ICloudReader l_objReader = l_objAccount.CreateReader();
                l_objReader.Scan(TestAccount.Scan());
                AttachmentID l_objId = Assert.Single(l_objAccount.Attachments).m_objAttachmentID;
                l_objAccount.Clear();

                Attachment l_objAttachment = l_objReader.GetAttachment(l_objId);
                Assert.Equal("report.csv", l_objAttachment.m_strFileName);
                Assert.Equal(TestAccount.ATTACHMENT_TEXT, File.ReadAllText(l_objAttachment.m_strFilePath));
                Assert.StartsWith(Path.GetFullPath(l_objAccount.Destination), Path.GetFullPath(l_objAttachment.m_strFilePath));

                // Returns the count and raises eGetAttachment again for each id.
                Assert.Equal(1u, l_objReader.GetAttachmentsFromAttachmentIds(new[] { l_objId }));
                Assert.Equal(TestAccount.ATTACHMENT_TEXT, File.ReadAllText(Assert.Single(l_objAccount.Attachments).m_strFilePath));
            }
        }

        [Fact]
        public void AMailThatFailsToDownloadIsNotRaisedAndIsListedAsSkipped()
        {
            // a quota of one byte: the first download passes it, every later one is refused
            using (TestAccount l_objAccount = new TestAccount(1, ("INBOX/01.eml", TestAccount.MailText("First", "Mon, 2 Mar 2026 10:00:00 +0000", "1")),
                ("INBOX/02.eml", TestAccount.MailText("Second", "Mon, 2 Mar 2026 11:00:00 +0000", "2"))))
            {
                ICloudReader l_objReader = l_objAccount.CreateReader();
                l_objReader.Scan(TestAccount.Scan());

                Assert.Equal(new[] { "First" }, l_objAccount.Mails.Select(m => m.Subject));
                // the scan retried the skipped mail on its own session, which it closed: deleting logs in anew
                l_objReader.DeleteServerMails();
                // The downloaded mail was deleted. UID 2, whose download was refused, is kept on
                // the server.
                Assert.Equal(new long[] { 2 }, l_objAccount.Server.FindFolder("INBOX").Messages.Select(m => m.Uid));
                Mail l_objSkipped = (Mail)Assert.Single(l_objReader.GetSkippedMailList());
                Assert.Equal("2-0", l_objSkipped.m_objMailID.m_strMailID);

                // once the server gives the mail again, GetSkippedMailList downloads it whole
                l_objAccount.Restart();
                l_objAccount.Clear();
                // The retry empties the skipped list and raises the mail as a normal download.
                Assert.Empty(l_objReader.GetSkippedMailList());
                Mail l_objRetried = Assert.Single(l_objAccount.Mails);
                Assert.Equal("Second", l_objRetried.Subject);
                string l_strEml = File.ReadAllText(l_objRetried.m_strEMLFilePath);
                Assert.StartsWith("From: ", l_strEml);
                Assert.DoesNotContain("FETCH", l_strEml);
            }
        }

        [Fact]
        public void StopProcessEndsTheScanAndAfterResetANewScanRuns()
        {
            using (TestAccount l_objAccount = new TestAccount())
            {
                ICloudReader l_objReader = l_objAccount.CreateReader();
                Thread l_objStopper = null;
                // On the first mail, the handler starts StopProcess on another thread. It then
                // sleeps 500 ms so the stop lands before a second mail, which is why exactly one
                // mail is expected.
                l_objReader.eGetMail += m =>
                {
                    if (l_objStopper != null)
                        return;
                    l_objStopper = new Thread(() => l_objReader.StopProcess());
                    l_objStopper.Start();
                    Thread.Sleep(500);
                };
                l_objReader.Scan(TestAccount.Scan());

                // The stopper must return within ten seconds, not wait on the stopped scan.
                Assert.True(l_objStopper.Join(10000));
                Assert.Single(l_objAccount.Mails);
                Assert.Equal(ErrorCode_Messages.DownloadingStopExplicitly, TestAccount.ResultOf(l_objReader));

                // Reset comes after a stop and before the next scan.
                l_objReader.Reset();
                l_objAccount.Clear();
                l_objReader.Scan(TestAccount.Scan());
                Assert.Equal(3, l_objAccount.Mails.Count);
                Assert.Equal(ErrorCode_Messages.DownloadCompleted, TestAccount.ResultOf(l_objReader));

                // with nothing running, a stop returns at once
                Thread l_objIdleStopper = new Thread(() => l_objReader.StopProcess()) { IsBackground = true };
                l_objIdleStopper.Start();
                Assert.True(l_objIdleStopper.Join(5000));
            }
        }
    }
}
