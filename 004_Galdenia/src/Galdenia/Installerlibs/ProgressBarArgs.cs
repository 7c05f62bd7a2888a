/*
 * Two immutable event argument types, one carrying a progress total and current count, the other
 * an installer error code.
 */
using System;

namespace Galdenia.Installerlibs
{
    public class ProgressBarArgs : EventArgs
    {
        private int m_progressTotal;
        private int m_progressCurrent;
        public int ProgressTotal
        {
            get { return m_progressTotal; }
        }
        public int ProgressCurrent
        {
            get { return m_progressCurrent; }
        }
        /// <summary>
        /// Both values are stored as given; current is not checked against total, and either may be
        /// zero or negative.
        /// </summary>
        public ProgressBarArgs(int total, int current)
        {
            m_progressTotal = total;
            m_progressCurrent = current;
        }
    }
    public class CyMsiErrorArgs : EventArgs
    {
        private int m_errorcode = 0;
        public int Errorcode
        {
            get { return m_errorcode; }
        }
        public CyMsiErrorArgs(int errorcode)
        {
            m_errorcode = errorcode;
        }
    }
}
