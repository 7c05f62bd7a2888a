/*
 * Starts an installer executable and blocks the calling thread until that process exits; it also
 * keeps a dictionary of options supplied by the caller.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Galdenia.Installerlibs
{
    public class CyExeHandler
    {
        private CyProgressProcessData m_data;
        private Dictionary<string, string> m_commandLineOptions;

        public CyExeHandler(ref CyProgressProcessData progressData)
        {
            m_data = progressData;
            m_commandLineOptions = new Dictionary<string, string>();
        }
        /// <summary>
        /// This is for CyPlayer package installation
        /// option <"file,filepath>
        ///        <"cmd", "installcmd>
        ///        <"groupname", "groupnamevalue">
        ///        <"pkgname", "pkgname">
        ///        <"pkgversion", "pkgversionvalue>
        /// </summary>
        /// <param name="options"></param>
        /// <returns></returns>
        public bool SetOptions(Dictionary<string, string> options)
        {
            // A null or empty dictionary leaves the current options in place; otherwise the
            // caller's dictionary is kept by reference, not copied. Both paths return true.
            if (options == null || options.Count == 0)
                return true;

            m_commandLineOptions = options;

            return true;
        }
        public bool Install(string fileName)
        {
            // Check if file exists
            if (!File.Exists(fileName))
            {
                // Only a missing file yields false; once the process has started, the result is
                // true whatever exit code it returns.
                return false; 
            }

            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = fileName;
            Process exeProcess = Process.Start(startInfo);
            // WaitForExit has no timeout, so this call returns only when the installer finishes.
            exeProcess.WaitForExit();
            return true;
        }

        public bool UnInstall(string command)
        {
            return true;       
        }

        public bool Repair(string command)
        {
            return true;
        }
    }
}
