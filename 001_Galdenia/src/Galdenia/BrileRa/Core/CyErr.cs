/*
 * Represents an operation result as an id, a message, an optional wrapped exception and an
 * optional captured stack trace, where ID_OK means success and any other id means failure. The
 * public constructors funnel into the protected formatting constructor, which formats the message
 * when arguments are given. When no message is given, it falls back to the exception's message or
 * a fixed text, and it captures a stack trace unless told not to. A shared success value is built
 * once, without a trace, and exposed as Ok and OK. Equality compares the id, the message and the
 * string forms of the exception and trace, so two errors created at different call sites normally
 * compare unequal.
 */
using System;
using System.Diagnostics;

namespace Galdenia.BrileRa.Core
{
    [DebuggerDisplay("Message = {Message}")]
    public class CyErr
    {
        const string m_okMsg = "Success!";
        const string m_unknownFailureMsg = "Unknown failure.";

        /// <summary>
        /// The only id that IsOk accepts; every other id, positive or negative, counts as failure.
        /// </summary>
        public const int ID_OK = 0;

        /// <summary>
        /// Id given by every constructor that takes no id argument.
        /// </summary>
        public const int ID_FAIL = -1;

        /// <summary>
        /// A single shared instance, returned by both Ok and OK.
        /// </summary>
        private static CyErr m_ok;

        private System.Exception m_exception;
        private StackTrace m_trace;

        /// <summary>
        /// ID_FAIL by default, which the private parameterless constructor leaves in place along
        /// with a null message.
        /// </summary>
        private int m_errId = ID_FAIL;
        private string m_msg;

        #region Constructors -----------------------------------------------------

        static CyErr()
        {
            // These arguments select the protected constructor that takes a StackTrace, so the
            // success value carries no trace and its message is not formatted.
            m_ok = new CyErr(ID_OK, null, null, m_okMsg);
        }

        private CyErr()
        {  
        }

        /// <summary>
        /// A single string is taken as is and never passed to string.Format, so braces in it need
        /// no escaping.
        /// </summary>
        public CyErr(string msg)
            : this(ID_FAIL, true, 2, null, msg, null) { }

        /// <summary>
        /// Resolves to the overload taking a null exception and an args array, which then reaches
        /// the protected constructor with capture on.
        /// </summary>
        public CyErr(int errId, string msg)
            : this(errId, true, null, msg, null) { }

        public CyErr(int errId, bool captureStack, string msg)
            : this(errId, captureStack, 2, null, msg, null) { }

        /// <summary>
        /// With fmt "{0} of {1}" and args 3 and 5, the message becomes "3 of 5".
        /// </summary>
        public CyErr(string fmt, params object[] args)
            : this(ID_FAIL, true, 2, null, fmt, args) { }

        public CyErr(int errId, string fmt, params object[] args)
            : this(errId, true, 2, null, fmt, args) { }

        public CyErr(int errId, bool captureStack, string fmt, params object[] args)
            : this(errId, captureStack, 2, null, fmt, args) { }

        /// <summary>
        /// No text is given, so the message falls back to e.Message.
        /// </summary>
        public CyErr(Exception e)
            : this(ID_FAIL, true, 2, e, null, null) { }

        public CyErr(int errId, Exception e)
            : this(errId, true, 2, e, null, null) { }

        public CyErr(int errId, bool captureStack, Exception e)
            : this(errId, captureStack, 2, e, null, null) { }

        public CyErr(Exception e, string msg)
            : this(ID_FAIL, true, 2, e, msg, null) { }

        public CyErr(int errId, Exception e, string msg)
            : this(errId, true, 2, e, msg, null) { }

        public CyErr(int errId, bool captureStack, Exception e, string msg)
            : this(errId, captureStack, 2, e, msg, null) { }

        public CyErr(Exception e, string fmt, params object[] args)
            : this(ID_FAIL, true, 2, e, fmt, args) { }

        public CyErr(int errId, Exception e, string fmt, params object[] args)
            : this(errId, true, 2, e, fmt, args) { }

        public CyErr(int errId, bool captureStack, Exception e, string fmt, params object[] args)
            : this(errId, captureStack, 2, e, fmt, args) { }

        /// <summary>
        /// Skipping stackFramesToSkip frames, 2 from the public constructors, drops this
        /// constructor and its direct caller so the trace starts further up the call chain.
        /// </summary>
        protected CyErr(int errId, bool captureStack, int stackFramesToSkip, System.Exception e, string fmtOrMsg, object[] args)
        {
            // Formatting happens only when an args array was passed; callers without one keep the
            // text literally.
            if (args != null)
                fmtOrMsg = string.Format(fmtOrMsg, args);

            // Fallback order is the formatted text, then the exception's message, then "Unknown
            // failure."
            if (fmtOrMsg == null)
            {
                if (e != null)
                    fmtOrMsg = e.Message;
                else
                    fmtOrMsg = m_unknownFailureMsg;
            }

            m_errId = errId;
            m_exception = e;
            m_msg = fmtOrMsg;

            if (captureStack)
                m_trace = new StackTrace(stackFramesToSkip, true);
        }

        /// <summary>
        /// Stores the parts as given, with no formatting and no defaulting, so the message may stay
        /// null.
        /// </summary>
        protected CyErr(int errId, System.Diagnostics.StackTrace stackTrace, System.Exception exception, string msg)
        {
            m_errId = errId;
            m_trace = stackTrace;
            m_exception = exception;
            m_msg = msg;
        }

        #endregion Constructors --------------------------------------------------

        #region Static methods

        /// <summary>
        /// Rebuilds an error from an existing id, trace, exception and message, keeping the
        /// caller's trace instead of capturing a new one.
        /// </summary>
        public static CyErr CreateFromCyCustErr(int errId, StackTrace stackTrace, Exception exception, string msg)
        {
            return new CyErr(errId, stackTrace, exception, msg);
        }

        #endregion

        #region Public properties --------------------------------------------

	    public StackTrace StackTrace
	    {
		    get { return m_trace; }
	    }

        public bool HasStackTrace
        {
            get { return m_trace != null; }
        }

	    public Exception WrappedException
	    {
		    get { return m_exception; }
	    }

        public bool HasWrappedException
        {
            get { return m_exception != null; }
        }

        // ErrorId
	    public int ErrorId
	    {
		    get { return m_errId; }
	    }
        // Message
        public string Message
        {
            get { return m_msg; }
        }

        public override string ToString()
        {
            return m_msg;
        }

        public static CyErr Ok
        {
            get { return m_ok; }
        }

        public static CyErr OK
        {
            get { return m_ok; }
        }

        //IsOk
        public bool IsOk
        {
            get { return ( m_errId == ID_OK ); }
        }
        public bool IsOK
        {
            get { return ( this.IsOk ); }
        }
        //IsNotOk
        public bool IsNotOk
        {
            get { return ( m_errId != ID_OK ); }
        }
        public bool IsNotOK
        {
            get { return ( this.IsNotOk ); }
        }

        public override bool Equals(object obj)
        {
            // True for an object of this exact type or any subclass of it, and false for null.
            if (!this.GetType().IsInstanceOfType(obj))
                return false;

            CyErr a = this;
            CyErr b = (CyErr)obj;

            if ((object)b == null)
                return false;

            // Exceptions are compared by their ToString text, so two distinct exception objects
            // with identical text count as equal.
            string exceptionString1 = a.m_exception == null ? "" : a.m_exception.ToString();
            string exceptionString2 = b.m_exception == null ? "" : b.m_exception.ToString();

            // Trace text lists frames, and with file information their lines, so errors built at
            // different call sites usually differ here.
            string stackString1 = a.m_trace == null ? "" : a.m_trace.ToString();
            string stackString2 = b.m_trace == null ? "" : b.m_trace.ToString();

            return (
                a.m_errId == b.m_errId &&
                exceptionString1 == exceptionString2 &&
                a.m_msg == b.m_msg &&
                stackString1 == stackString2
                );
        }

        public override int GetHashCode()
        {
            string exceptionString = m_exception == null ? "" : m_exception.ToString();
            string stackString = m_trace == null ? "" : m_trace.ToString();

            // XOR of the same four parts that Equals compares, so equal errors produce equal
            // hashes.
            return (m_errId.GetHashCode() ^
                    exceptionString.GetHashCode() ^
                    m_msg.GetHashCode() ^
                    stackString.GetHashCode());
        }

        /// <summary>
        /// Two nulls are equal, one null is unequal, otherwise the left operand's Equals decides.
        /// </summary>
        public static bool operator ==(CyErr a, CyErr b)
        {
            if ((object)a == null)
            {
                if ((object)b == null)
                    return true;
                return false;
            }
            else
            {
                return a.Equals(b);
            }
        }

        /// <summary>
        /// Exact negation of the == operator, using the same null handling.
        /// </summary>
        public static bool operator !=(CyErr a, CyErr b)
        {
            if ((object)a == null)
            {
                if ((object)b == null)
                    return false;
                return true;
            }
            else
            {
                return !a.Equals(b);
            }
        }

        #endregion
    }
}
