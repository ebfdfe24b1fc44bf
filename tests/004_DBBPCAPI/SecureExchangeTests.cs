/*
 * Exercises the secure exchange against a bank that lives in a folder. Each test gets a fresh
 * temporary folder holding a two-line payment file. Init must come before Logon, and Logon must
 * succeed before any transfer. A sent file is stored under bank/user, named by its reference,
 * where surveys and file requests then find it. Every call returns 0 on success.
 */
namespace Tests.DBBPCAPI
{
    using System;
    using System.IO;
    using Xunit;

    public class SecureExchangeTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test has its own folder and exchange.
        /// </summary>
        private readonly string folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "bpcapi-" + Guid.NewGuid().ToString("N"));
        private readonly global::DBBPCAPI.SecureExchange exchange = new global::DBBPCAPI.SecureExchange();

        public SecureExchangeTests()
        {
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path("pay.txt"), "PAYMENT;DK;100,00\r\nPAYMENT;DK;250,50\r\n");
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// This helper hides System.IO.Path inside the class, which is why the path calls elsewhere
        /// are fully qualified.
        /// </summary>
        private string Path(string name)
        {
            return System.IO.Path.Combine(folder, name);
        }

        private void LogOn()
        {
            // The folder given to Init is where the exchange keeps the bank's files, as the
            // bank/user path checked after SendFile shows.
            exchange.Init("DA", folder, 30, "install-1");
            Assert.Equal(0, exchange.Logon("user", "secret"));
        }

        [Fact]
        public void LogonRefusesEmptyPasswordAndCallsBeforeInit()
        {
            // Nothing has been initialised yet, so even valid credentials are refused.
            Assert.NotEqual(0, exchange.Logon("user", "secret"));
            exchange.Init("DA", folder, 30, "install-1");
            Assert.NotEqual(0, exchange.Logon("user", ""));
            // The logon with an empty password failed, so no session exists and the survey is
            // refused as well.
            Assert.NotEqual(0, exchange.SendFileSurveyRequest(Path("survey.txt"), "R1"));
        }

        [Fact]
        public void SendFileLeavesTheFileWithTheBank()
        {
            LogOn();
            // The arguments are the completion file, the file to send, the reply file and the
            // reference. The reference becomes the stored file's name.
            Assert.Equal(0, exchange.SendFile(Path("completion.txt"), Path("pay.txt"), Path("reply.txt"), "PAY001"));
            Assert.Equal(File.ReadAllText(Path("pay.txt")), File.ReadAllText(System.IO.Path.Combine(folder, "bank", "user", "PAY001")));
            Assert.Contains("PAY001", File.ReadAllText(Path("reply.txt")));
            Assert.Contains("PAY001", File.ReadAllText(Path("completion.txt")));
        }

        [Fact]
        public void SendFileOfAMissingFileEndsInTheErrorEvent()
        {
            LogOn();
            Assert.NotEqual(0, exchange.SendFile(Path("completion.txt"), Path("none.txt"), Path("reply.txt"), "PAY002"));
        }

        [Fact]
        public void SurveyListsTheBanksFiles()
        {
            LogOn();
            // The return value is not checked here; this call only puts a file with the bank so
            // there is something to survey.
            exchange.SendFile(Path("completion.txt"), Path("pay.txt"), Path("reply.txt"), "PAY001");
            Assert.Equal(0, exchange.SendFileSurveyRequest(Path("survey.txt"), "R1"));
            Assert.StartsWith("PAY001", File.ReadAllText(Path("survey.txt")));
        }

        [Fact]
        public void FileRequestWritesTheReplyAndAppendsToTheAppendFile()
        {
            LogOn();
            exchange.SendFile(Path("completion.txt"), Path("pay.txt"), Path("reply.txt"), "PAY001");
            // The append file starts with content so the test can tell appending apart from
            // overwriting.
            File.WriteAllText(Path("all.txt"), "BEFORE\r\n");
            Assert.Equal(0, exchange.SendFileRequest("PAY001", Path("got.txt"), Path("all.txt"), "R2"));
            Assert.Equal(File.ReadAllText(Path("pay.txt")), File.ReadAllText(Path("got.txt")));
            Assert.Equal("BEFORE\r\n" + File.ReadAllText(Path("pay.txt")), File.ReadAllText(Path("all.txt")));
            // An unknown reference gives the FileNotFound code, and an empty append path is
            // accepted.
            Assert.Equal(global::BPCAPI.SecureExchange.FileNotFound, exchange.SendFileRequest("NONE", Path("got.txt"), "", "R3"));
        }

        [Fact]
        public void LogoffEndsTheSession()
        {
            LogOn();
            Assert.Equal(0, exchange.Logoff());
            // The first Logoff ended the session, so a second one has nothing to end and fails.
            Assert.NotEqual(0, exchange.Logoff());
        }
    }
}
