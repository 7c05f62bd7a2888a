using System;

namespace Galdenia.BrileRa.Core
{
    public class CyErrorEventArgs : EventArgs
    {
        private string m_errorMsg;
        private CyErrorMsgType m_type;

        /// <summary>
        /// Error messge that needs to be displayed
        /// </summary>
        public string ErrorMsg { get { return m_errorMsg; } }

        /// <summary>
        /// Type (Warning, Information, Error) for the message that needs to be displayed.
        /// </summary>
        public CyErrorMsgType MessageType { get { return m_type; } }

        /// <summary>
        /// Constructor to set the error message and its type.
        /// </summary>
        public CyErrorEventArgs(string errorMsg, CyErrorMsgType type)
        {
            m_errorMsg = errorMsg;
            m_type = type;
        }
    }

    /// <summary>
    /// Process-wide singleton that keeps the latest message and raises ErrorEvent so the screens
    /// can show it.
    /// </summary>
    public class CyCoreErrorMgr
    {
        static readonly CyCoreErrorMgr instance;
        private object m_lockObject = new object();
        private string m_errorMsg;
        private CyErrorMsgType m_errorType = CyErrorMsgType.INFORMATION;
        private readonly object m_busyLock = new object();
        private bool m_isBusy = false;
        private CyUserResponse m_response;
        private object m_eventLock = new object();

        static CyCoreErrorMgr()
        {
            instance = new CyCoreErrorMgr();
        }

        private CyCoreErrorMgr()
        {
        }

        public bool IsBusy
        {
            get{ lock (m_busyLock) { return m_isBusy; } }
            set { lock (m_busyLock) { m_isBusy = value; } }
        }

        public CyUserResponse UserResponse
        {
            get { lock (m_lockObject) { return m_response; } }
            // Setting a response also clears the busy flag, but under m_lockObject rather than
            // m_busyLock.
            set { lock (m_lockObject) { m_response = value; m_isBusy = false; } }
        }

        public static CyCoreErrorMgr GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// Clears out the Information that needs to be displayed.
        /// </summary>
        public void ResetErrorMgr()
        {
            m_errorMsg = string.Empty;
            // The marker value stands for "no response yet".
            m_response = CyUserResponse._ZZZ_;
        }

        /// <summary>
        /// Sets the Information that needs to be displayed.
        /// </summary>
        /// <param name="errorMsg">Message that needs to be displayed</param>
        /// <param name="type">Type (Warning, Information, Error) of the given message</param>
        public void SetErrorMsg(string errorMsg, CyErrorMsgType type)
        {
            CyErrorEventArgs arg;

            // Subscribers run while m_lockObject is held, so a handler that reads or sets
            // UserResponse from another thread blocks until this returns.
            lock (m_lockObject)
            {
                m_errorMsg = errorMsg;
                m_errorType = type;

                arg = new CyErrorEventArgs(errorMsg, type);
                BrileRaUtils.GetUtils().RaiseEvent<CyErrorEventArgs>(m_errorGenerated, this, arg, m_eventLock);
            }
        }

        /// <summary>
        /// Get the Information that needs to be displayed.
        /// </summary>
        /// <param name="errorMsg">Message that needs to be displayed</param>
        /// <param name="type">Type (Warning, Information, Error) of the given message</param>
        public CyErr GetErrorMsg(out string errorMsg, out CyErrorMsgType type)
        {
            errorMsg = string.Empty;

            lock (m_lockObject)
            {
                errorMsg = m_errorMsg;             
                type = m_errorType;
            }

            return CyErr.Ok;
        }

        public CyErr RaiseEvent()
        {
            // Passes no handler and a fresh lock object, so no subscriber is notified.
            BrileRaUtils.GetUtils().RaiseEvent<EventArgs>(null, this, new EventArgs(), new Object());
            return CyErr.Ok;
        }

        /// <summary>
        /// Event generated after the IDE has internally set an Error/Warning/Message.
        /// </summary>
        private event EventHandler<CyErrorEventArgs> m_errorGenerated;

        /// <summary>
        /// Interface to register the Error event.
        /// </summary>
        public event EventHandler<CyErrorEventArgs> ErrorEvent
        {
            add { lock (m_eventLock) { m_errorGenerated += value; } }
            remove { lock (m_eventLock) { m_errorGenerated -= value; } }
        }
    }
}
