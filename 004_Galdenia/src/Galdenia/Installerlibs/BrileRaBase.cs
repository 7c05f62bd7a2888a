/*
 * Static helpers raise events with a null check and build per-application paths from the running
 * executable's name and folder, while two small immutable holders pass one item with an event and
 * pair a package version with a state for rollback.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Reflection;

namespace Galdenia.Installerlibs
{
    public class BrileRaBase
    {
        /// <summary>
        /// Reads the delegate under eventLock, then calls it outside the lock; with no handlers
        /// attached it returns without doing anything.
        /// </summary>
        public static void RaiseEvent<T>(EventHandler<T> eventToRaise, object sender, T eventArgs, object eventLock) where T : EventArgs
        {
            EventHandler<T> localToRaise;
            lock (eventLock)
            {
                localToRaise = eventToRaise;
            }

            if (null == localToRaise)
                {
                    return;
                }

            localToRaise(sender, eventArgs);
        }
        public static void RaiseEvent(EventHandler eventToRaise, object sender, EventArgs eventArgs, object eventLock)
        {
            EventHandler localToRaise;
            lock (eventLock)
            {
                localToRaise = eventToRaise;
            }

            if (null == localToRaise)
            {
                return;
            }

            localToRaise(sender, eventArgs);
        }
        /// <summary>
        /// For an executable at C:\App\setup.exe this returns setup.
        /// </summary>
        public static string GetExecutableName()
        {
            string installer = Path.GetFileNameWithoutExtension(Application.ExecutablePath);
            return installer;
        }
        /// <summary>
        /// The version is this library assembly's major.minor, so version 3.1 run from setup.exe
        /// gives LocalApplicationData, then a fixed vendor folder, then setup\3.1.
        /// </summary>
        public static string GetAppDataPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                Path.Combine("Galdenia Semiconductor",
                Path.Combine(GetExecutableName(),Assembly.GetExecutingAssembly().GetName().Version.Major+"."+ Assembly.GetExecutingAssembly().GetName().Version.Minor)));
        }
        /// <summary>
        /// Combining with an empty string leaves the directory as it is, so C:\App\setup.exe yields
        /// C:\App\norleno.
        /// </summary>
        public static string GetInstalledPath()
        {
            string bin = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), ""));
            bin = Path.Combine(bin, "norleno");
            return bin;
        }
    }
    /// <summary>
    /// Item is set once in the constructor and is read-only afterwards.
    /// </summary>
    public class CyEventArgs<T> : EventArgs
    {
        private T m_item;
        public T Item
        {
            get { return m_item; }
        }
        public CyEventArgs(T item)
        {
            m_item = item;
        }
    }
	public class CyRollBackData 
	{
		public PackageVersion PackageVersion 
		{ 
			get { return m_packageVersion; }	
		}
			
		public VERSION_STATE CurrentState 
		{
			get { return m_packageCurrentState; }
		}

		public CyRollBackData(PackageVersion pv , VERSION_STATE state)
		{
			m_packageVersion = pv; 
			m_packageCurrentState = state; 
		}
		
		private PackageVersion m_packageVersion;
		private VERSION_STATE m_packageCurrentState;
	}
}
