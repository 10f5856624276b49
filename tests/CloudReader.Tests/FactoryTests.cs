/*
 * Checks that CloudReaderFactory.CreateInstance gives a reader only for TestAccount.KEY together
 * with a non-empty host, user name and password. Every other combination tried here gives null. No
 * server is started in this test.
 */
using TORTEZA.Reader.Reader2;
using TORTEZA.WebMailReader;
using Xunit;

namespace CloudReader.Tests
{
    public class FactoryTests
    {
        /// <summary>
        /// Port and destination never vary, so each null result below comes from the one argument
        /// that differs from the first call.
        /// </summary>
        private static CreateCloudParams Params(string p_strHost, string p_strUser, string p_strPassword)
        {
            return new CreateCloudParams { HostName = p_strHost, PortNumber = 993, UserName = p_strUser, Password = p_strPassword, m_strDestinationPath = "out" };
        }

        [Fact]
        public void CreatesAReaderOnlyWithTheKeyAndAFullAccount()
        {
            CloudReaderFactory l_objFactory = new CloudReaderFactory();
            Assert.NotNull(l_objFactory.CreateInstance(Params("imap.gmail.com", "bob", "secret"), TestAccount.KEY));
            // A key other than KEY is refused even when the account details are complete.
            Assert.Null(l_objFactory.CreateInstance(Params("imap.gmail.com", "bob", "secret"), "{00000000-0000-0000-0000-000000000000}"));
            Assert.Null(l_objFactory.CreateInstance(Params("imap.gmail.com", "bob", "secret"), ""));
            Assert.Null(l_objFactory.CreateInstance(Params("", "bob", "secret"), TestAccount.KEY));
            Assert.Null(l_objFactory.CreateInstance(Params("imap.gmail.com", "", "secret"), TestAccount.KEY));
            Assert.Null(l_objFactory.CreateInstance(Params("imap.gmail.com", "bob", ""), TestAccount.KEY));
        }
    }
}
