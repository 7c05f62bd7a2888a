using System;
using System.Xml.Schema;

namespace Galdenia.BrileRa.Core
{
    /// <summary>
    /// Class encapsulting the event arguments for a xml parse message
    /// </summary>
    public class CyXmlParseEventArgs : System.EventArgs
    {
        /// <summary>
        /// Both values are set only by the constructor, so an instance does not change after it is
        /// raised.
        /// </summary>
        private string m_message;
        private XmlSeverityType m_level;

        /// <summary>
        /// Message in the XMl Parse
        /// </summary>
        public string Message
        {
            get
            {
                return m_message;
            }
        }

        /// <summary>
        /// Severity level for XmlParse
        /// </summary>
        public XmlSeverityType Level
        {
            get
            {
                return m_level;
            }
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message"></param>
        /// <param name="level"></param>
        public CyXmlParseEventArgs(string message, XmlSeverityType level)
        {
            m_message = message;
            m_level = level;
        }

        //end
    }

    //end of namespace
}
