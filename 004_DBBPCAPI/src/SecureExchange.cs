/*
 * Turns the event-driven send and request operations of a wrapped BPCAPI.SecureExchange into
 * blocking calls that return an integer result code. The constructor subscribes six handlers. Each
 * send-style method clears a shared flag and starts the operation. If IsOk accepts the immediate
 * code, the method sleeps in 1 ms steps until a handler sets the flag and overwrites the code: 0
 * on success, the reported code on error. Init, Logon and Logoff forward directly, and the last
 * two record the returned code.
 */
namespace DBBPCAPI
{
    using System.Threading;

    public class SecureExchange
    {
        /// <summary>
        /// The wrapped object; every public method forwards to it, and its six events feed the
        /// handlers below.
        /// </summary>
        private BPCAPI.SecureExchange secureExchange;
        private AutoResetEvent _operationCompletedEvent;
        /// <summary>
        /// Holds the last code: first the immediate return of a call, then whatever a handler
        /// stores when its event arrives.
        /// </summary>
        private int _resultCode;
        /// <summary>
        /// The wait loops poll this; it is set false before each send-style call and true by any of
        /// the six handlers.
        /// </summary>
        private bool _eventOccured;

        public SecureExchange()
        {
            this.secureExchange = new BPCAPI.SecureExchange();
            // Subscribing here, before any method can run, means events raised by later operations
            // always reach a handler.
            this.secureExchange.SendSucceed += secureExchange_SendSucceed;
            this.secureExchange.SendError += secureExchange_SendError;
            this.secureExchange.RequestSurveySucceed += secureExchange_RequestSurveySucceed;
            this.secureExchange.RequestSurveyError += secureExchange_RequestSurveyError;
            this.secureExchange.RequestFileSucceed += secureExchange_RequestFileSucceed;
            this.secureExchange.RequestFileError += secureExchange_RequestFileError;
        }

        private int ResultCode
        {
            get
            {
                return _resultCode;
            }
            set
            {
                _resultCode = value;
            }
        }

        #region Public Methods

        [System.STAThreadAttribute()]
        public void Init(string sLanguage, string sTempDirectory, short sHostTimeOut, string sUniqueInstallationId, string sApplicationName = "BPCAPI", string sEnvironment = "SERVER")
        {
            this.secureExchange.Init(sLanguage, sTempDirectory, sHostTimeOut, sUniqueInstallationId, sApplicationName, sEnvironment);
        }

        [System.STAThreadAttribute()]
        public int Logon(string sUserId, string sPassword)
        {
            // Logon and Logoff raise no awaited event, so their immediate code is the result.
            this.ResultCode = this.secureExchange.Logon(sUserId, sPassword);
            return this.ResultCode;
        }

        [System.STAThreadAttribute()]
        public int Logoff()
        {
            this.ResultCode = this.secureExchange.Logoff();
            return this.ResultCode;
        }

        [System.STAThreadAttribute()]
        public int SendFile(string sPaymentCompletionFile, string sDataFile, string sReplyFile, string sFileId)
        {
            // When the call is successful the event handler SendSucceed will be thrown
            _eventOccured = false;
            // The flag is cleared before this call, so an event raised during it still ends the
            // wait; clearing it afterwards could erase that event.
            this.ResultCode = this.secureExchange.SendFile(sPaymentCompletionFile, sDataFile, sReplyFile, sFileId);
            // Only a code accepted by IsOk leads to waiting; any other immediate code is returned
            // as is, with no wait.
            if (this.secureExchange.IsOk(this.ResultCode))
            {
                // Ends only when some handler sets the flag; any of the six handlers does, not
                // just the send ones.
                while (!_eventOccured)
                {
                    Thread.Sleep(1);
                }

            }
            // After a wait this is the handler's code, for example 0 from SendSucceed or lResult
            // from SendError.
            return ResultCode;
        }

        [System.STAThreadAttribute()]
        public int SendFileSurveyRequest(string sReplyFile, string sRequestId)
        {
            // This function is the reply to the event RequestSurveySucceed
            _eventOccured = false;
            // Same pattern as SendFile: clear the flag, start the operation, and wait only if IsOk
            // accepts the code.
            this.ResultCode = this.secureExchange.SendFileSurveyRequest(sReplyFile, sRequestId);
            if (this.secureExchange.IsOk(this.ResultCode))
            {
                while (!_eventOccured)
                {
                    Thread.Sleep(1);
                }
            }
            return ResultCode;
        }

        [System.STAThreadAttribute()]
        public int SendFileRequest(string sFileId, string sReplyFile, string sAppendToFile, string sRequestId)
        {
            //This function is the reply to the event RequestSurveySucceed or RequestFileSucceed
            _eventOccured = false;
            // Also waits for whichever of the six events comes next and returns the code that its
            // handler stored.
            this.ResultCode = this.secureExchange.SendFileRequest(sFileId, sReplyFile, sAppendToFile, sRequestId);
            if (this.secureExchange.IsOk(this.ResultCode))
            {
                while (!_eventOccured)
                {
                    Thread.Sleep(1);
                }
            }
            return ResultCode;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Error handlers copy the reported lResult, and success handlers store 0; the request id
        /// and file arguments are ignored.
        /// </summary>
        private void secureExchange_RequestFileError(string sRequestId, int lResult)
        {
            this.ResultCode = lResult;
            _eventOccured = true;
        }

        private void secureExchange_RequestFileSucceed(string sRequestId, string sAppendFile)
        {
            this.ResultCode = 0;
            _eventOccured = true;
        }

        private void secureExchange_RequestSurveyError(string sRequestId, int lResult)
        {
            this.ResultCode = lResult;
            _eventOccured = true;
        }

        private void secureExchange_RequestSurveySucceed(string sRequestId)
        {
            this.ResultCode = 0;
            _eventOccured = true;
        }

        /// <summary>
        /// strFileId arrives by ref but is left unchanged.
        /// </summary>
        private void secureExchange_SendError(ref string strFileId, int lResult)
        {
            this.ResultCode = lResult;
            _eventOccured = true;
        }

        private void secureExchange_SendSucceed(ref string strFileId)
        {
            this.ResultCode = 0;
            _eventOccured = true;
        }

        #endregion

    }
}
