/*
 * Opens a release-notes file after installation, shown as a checkbox ticked by default. Execute
 * searches the folder tree above the executable for files matching the command name, prefers one
 * that sits in a listed version folder, and starts it through the shell. If no matching file is
 * found, it falls back to the path given at construction. If the launch fails, an error box runs
 * on another thread while Execute waits for it to be closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;
using System.Threading;

namespace Galdenia.BrileRa.Core
{
    public class CyLaunchProgrammerReleaseNotes : BrileRaCommand
    {
        //List of delegates
        public delegate void ShowMessage(String message);

        private string m_commandName;
        private string m_path;
        private bool m_messageDisplayed;
        /// <summary>
        /// A file is matched by its immediate folder name, so "3.12.2" only matches a folder named
        /// exactly that.
        /// </summary>
        List<string> m_allProductVersions = new List<string> { "3.10","3.11","3.12","3.12.2","3.12.3","3.13"};
        public CyLaunchProgrammerReleaseNotes(string commandName, string path, string displayName)
        {
            m_commandName = commandName;
            m_path = path;
            m_checkBoxDefaultState = true;
            m_checkBoxName = displayName;
        }

        public override bool Execute()
        {
            // Example: for C:\A\B\C\app.exe the search root is C:\A, two levels above the
            // executable's folder.
            string parentDir = Directory.GetParent(Directory.GetParent(Application.ExecutablePath).FullName).Parent.FullName;
            string[] files = Directory.GetFiles(Path.GetFullPath(parentDir), m_commandName, SearchOption.AllDirectories);
            if (files.Length> 0)
            {
                string FolderName = null;
                foreach (string file in files)
                {
                    FolderName = Directory.GetParent(file).Name;
                    if (m_allProductVersions.Contains(FolderName))
                    {
                        // The first file in a listed version folder wins, and m_path keeps this
                        // value for later calls.
                        m_path = Path.GetDirectoryName(file);
                        break;
                    }
                }
            }

            ProcessStartInfo info = new ProcessStartInfo(Path.Combine(m_path, m_commandName));
            info.WorkingDirectory = m_path;
            try
            {
                Process.Start(info);
            }
            catch
            {
                ShowMessage deleg = new ShowMessage(DisplayError);
                // DisplayError runs on a thread-pool thread and sets m_messageDisplayed only after
                // the box is dismissed.
                deleg.BeginInvoke("Installer cannnot launch release notes as no application associated with pdf files is installed.", null, null);

                while (m_messageDisplayed == false)
                {
                    // Polls every 10 ms so Execute returns only after the error box closes.
                    Thread.Sleep(10);
                }
            }

            // Reports success even when the launch failed.
            return true;
        }

        private void DisplayError(string message)
        {
            MessageBox.Show(message, "Error", MessageBoxButtons.OK);
            m_messageDisplayed = true;
        }
    }
}
