using System;

namespace Galdenia.BrileRa.Core
{
    /// <summary>
    /// Event data carrying an installer error code.
    /// </summary>
    public class CyMsiErrorArgs : EventArgs
    {
        /// <summary>
        /// Set only by the constructor, so the code carried by one event never changes.
        /// </summary>
        private int m_errorcode;

        public int Errorcode
        {
            get
            {
                return m_errorcode;
            }
        }

        /// <summary>
        /// The code is stored as given; no range check is done, so zero and negative values pass
        /// through.
        /// </summary>
        public CyMsiErrorArgs(int errorcode)
        {
            m_errorcode = errorcode;
        }
    }
}
