/*
 * Progress state shared between threads, with every property read and write taken under one
 * private lock.
 */
namespace Galdenia.Installerlibs
{
    public class CyProgressProcessData
    {
		public long ProgressMax
		{
			get
			{
				lock (m_lockObj)
				{ return m_progressMax; }
			}
			set
			{
				lock (m_lockObj)
				{ m_progressMax = value; }
			}
		}
		/// <summary>
		/// Sets the maximum and zeroes the value in one locked step, so no reader sees the new
		/// maximum paired with the old value.
		/// </summary>
		public void Reset(long max)
		{
			lock (m_lockObj)
			{
				m_progressMax = max;
				m_progressValue = 0;
			}
		}
		public int ProgressValue
		{
			get
			{
				lock (m_lockObj)
				{ return m_progressValue; }
			}
			set
			{
				lock (m_lockObj)
				{ m_progressValue = value; }
			}
		}
		public bool Busy
		{
			get
			{
				lock (m_lockObj)
				{ return m_busy; }
			}
			set
			{
				lock (m_lockObj)
				{ m_busy = value; }
			}
		}
		public string Error
		{
			get
			{
				lock (m_lockObj)
				{ return m_error; }
			}
			set
			{
				lock (m_lockObj)
				{ m_error = value; }
			}
		}
        /// <summary>
        /// Starts with a maximum of 1 and with busy set to true until a caller clears it.
        /// </summary>
        private long m_progressMax = 1;
        private int m_progressValue;
        private bool m_busy = true;
        private string m_error;
		
		private readonly object m_lockObj = new object();
	}
}
