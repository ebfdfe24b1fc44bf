// Stand-in for the bank's COM component BPCAPI.SecureExchange, which can't be had here. It keeps the
// calls and events that DBBPCAPI.SecureExchange uses and does their work against a local "bank" folder
// (<temp directory>\bank\<user id>) under the temp directory given to Init. Accepted requests return 0
// and raise their success or error event from another thread after the call has returned, as the
// component does once the bank has answered.
namespace BPCAPI
{
    using System.IO;
    using System.Threading;

    public delegate void SendSucceedEventHandler(ref string strFileId);
    public delegate void SendErrorEventHandler(ref string strFileId, int lResult);
    public delegate void RequestSurveySucceedEventHandler(string sRequestId);
    public delegate void RequestSurveyErrorEventHandler(string sRequestId, int lResult);
    public delegate void RequestFileSucceedEventHandler(string sRequestId, string sAppendFile);
    public delegate void RequestFileErrorEventHandler(string sRequestId, int lResult);

    public class SecureExchange
    {
        public const int Ok = 0;
        public const int NotInitialised = 1;
        public const int NotLoggedOn = 2;
        public const int LogonRefused = 3;
        public const int FileNotFound = 4;
        public const int TransferFailed = 5;

        /// <summary>
        /// How long the "bank" takes to answer an accepted request, in milliseconds.
        /// </summary>
        private const int AnswerDelay = 50;

        private string bankDirectory;
        private string userId;

        public event SendSucceedEventHandler SendSucceed;
        public event SendErrorEventHandler SendError;
        public event RequestSurveySucceedEventHandler RequestSurveySucceed;
        public event RequestSurveyErrorEventHandler RequestSurveyError;
        public event RequestFileSucceedEventHandler RequestFileSucceed;
        public event RequestFileErrorEventHandler RequestFileError;

        public void Init(string sLanguage, string sTempDirectory, short sHostTimeOut, string sUniqueInstallationId, string sApplicationName, string sEnvironment)
        {
            bankDirectory = Path.Combine(sTempDirectory, "bank");
            Directory.CreateDirectory(bankDirectory);
        }

        public int Logon(string sUserId, string sPassword)
        {
            if (bankDirectory == null)
                return NotInitialised;
            if (string.IsNullOrEmpty(sUserId) || string.IsNullOrEmpty(sPassword))
                return LogonRefused;
            userId = sUserId;
            Directory.CreateDirectory(UserDirectory);
            return Ok;
        }

        public int Logoff()
        {
            if (userId == null)
                return NotLoggedOn;
            userId = null;
            return Ok;
        }

        public bool IsOk(int lResult)
        {
            return lResult == Ok;
        }

        public int SendFile(string sPaymentCompletionFile, string sDataFile, string sReplyFile, string sFileId)
        {
            int result = CheckSession();
            if (result != Ok)
                return result;
            string userDirectory = UserDirectory;
            string fileId = sFileId;
            Answer(() =>
            {
                if (!File.Exists(sDataFile))
                {
                    SendError?.Invoke(ref fileId, FileNotFound);
                    return;
                }
                File.Copy(sDataFile, Path.Combine(userDirectory, sFileId), true);
                long length = new FileInfo(sDataFile).Length;
                File.WriteAllText(sReplyFile, "RECEIVED " + sFileId + " " + length + "\r\n");
                File.WriteAllText(sPaymentCompletionFile, "COMPLETED " + sFileId + "\r\n");
                SendSucceed?.Invoke(ref fileId);
            }, code => SendError?.Invoke(ref fileId, code));
            return Ok;
        }

        public int SendFileSurveyRequest(string sReplyFile, string sRequestId)
        {
            int result = CheckSession();
            if (result != Ok)
                return result;
            string userDirectory = UserDirectory;
            Answer(() =>
            {
                using (StreamWriter reply = new StreamWriter(sReplyFile, false))
                {
                    foreach (string file in Directory.GetFiles(userDirectory))
                        reply.WriteLine(Path.GetFileName(file) + " " + new FileInfo(file).Length);
                }
                RequestSurveySucceed?.Invoke(sRequestId);
            }, code => RequestSurveyError?.Invoke(sRequestId, code));
            return Ok;
        }

        public int SendFileRequest(string sFileId, string sReplyFile, string sAppendToFile, string sRequestId)
        {
            int result = CheckSession();
            if (result != Ok)
                return result;
            string bankFile = Path.Combine(UserDirectory, sFileId);
            Answer(() =>
            {
                if (!File.Exists(bankFile))
                {
                    RequestFileError?.Invoke(sRequestId, FileNotFound);
                    return;
                }
                string content = File.ReadAllText(bankFile);
                File.WriteAllText(sReplyFile, content);
                if (!string.IsNullOrEmpty(sAppendToFile))
                    File.AppendAllText(sAppendToFile, content);
                RequestFileSucceed?.Invoke(sRequestId, sAppendToFile);
            }, code => RequestFileError?.Invoke(sRequestId, code));
            return Ok;
        }

        private string UserDirectory
        {
            get { return Path.Combine(bankDirectory, userId); }
        }

        private int CheckSession()
        {
            if (bankDirectory == null)
                return NotInitialised;
            return userId == null ? NotLoggedOn : Ok;
        }

        /// <summary>
        /// Does the bank's part of an accepted request on another thread, once the call has returned;
        /// a transfer that fails on the way raises the request's error event.
        /// </summary>
        private static void Answer(System.Action work, System.Action<int> fail)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                Thread.Sleep(AnswerDelay);
                try
                {
                    work();
                }
                catch (System.Exception ex) when (ex is IOException || ex is System.UnauthorizedAccessException)
                {
                    fail(TransferFailed);
                }
            });
        }
    }
}
