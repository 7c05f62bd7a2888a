using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using Galdenia.BrileRa.Core;

namespace ralrimex
{
    /// <summary>
    /// Finish-page command that opens the release notes file, checked by default. The folder passed
    /// in is only a fallback that Execute may replace.
    /// </summary>
    public class CyLaunchProgrammerReleaseNotes : BrileRaCommand
    {
        /// <summary>
        /// Declares the name of the command.
        /// </summary>
        private string m_commandName;

        /// <summary>
        /// Holds the file path of the application.
        /// </summary>
        private string m_path;

        /// <summary>
        /// Declare a delegate type for displaying information.
        /// </summary>
        /// <param name="message"></param>
        public delegate void ShowMessage(string message);

        /// <summary>
        /// Set to true when the message is finsihed displaying.
        /// </summary>
        private bool m_messageDisplayed;

        /// <summary>
        /// To populate the Programmer version under 3.10 box.
        /// </summary>
        private List<string> m_allProductVersions = new List<string>
        {
            "3.10",
            "3.11",
            "3.12",
            "3.12.2",
            "3.12.3",
            "3.12.4",
            "3.13",
            "3.13.1",
            "3.13.2",
            "3.13.3",
            "3.14",
            "3.15",
            "3.15.1",
            "3.15.2",
            "3.16",
            "3.17",
            "3.18"
            
        };

        /// <summary>
        /// Constructor of CyLaunchProgrammerReleaseNotes.
        /// </summary>
        /// <param name="commandName"></param>
        /// <param name="path"></param>
        public CyLaunchProgrammerReleaseNotes(string commandName, string path, string displayName)
        {
            m_commandName = commandName;
            m_path = path;
            m_checkBoxDefaultState = true;
            m_checkBoxName = displayName;
        }

        /// <summary>
        /// Executes the command.
        /// </summary>
        /// <returns></returns>
        public override bool Execute()
        {
            // Searches every folder under the executable's grandparent. For example,
            // C:\P\Programmer\3.17\Updater\x.exe searches C:\P\Programmer. The first match whose
            // parent folder is a listed version replaces m_path; with no match the constructor
            // path is kept.
            string path1 = Directory.GetParent(Directory.GetParent(Application.ExecutablePath).FullName).Parent.FullName;
            string[] filePath = Directory.GetFiles(Path.GetFullPath(path1), m_commandName, SearchOption.AllDirectories);
            if (filePath.Length != 0)
            {
                foreach (string path2 in filePath)
                {
                    string name = Directory.GetParent(path2).Name;
                    // Exact string match, so a version folder missing from m_allProductVersions is
                    // skipped.
                    if (m_allProductVersions.Contains(name))
                    {
                        m_path = Path.GetDirectoryName(path2);
                        break;
                    }
                }
            }

            // Opening the file relies on the shell's file association; a failure shows the error.
            ProcessStartInfo startInfo = new ProcessStartInfo(Path.Combine(m_path,m_commandName));
            startInfo.WorkingDirectory = m_path;
            try
            {
                Process.Start(startInfo);
            }
            catch
            {
                ShowMessage display = new ShowMessage(DisplayError);
                display.BeginInvoke("Installer cannnot launch release notes as no application associated with pdf files is installed.", null, null);
                // Blocks until the user closes the box, since DisplayError sets the flag only
                // after Show returns.
                while (!m_messageDisplayed)
                {
                    Thread.Sleep(10);
                }
            }
            return true;
        }

        /// <summary>
        /// Function contains the shared code between the two messages.
        /// </summary>
        /// <param name="message"></param>
        private void DisplayError(string message)
        {
            MessageBox.Show(message, "Error", MessageBoxButtons.OK);
            m_messageDisplayed = true;
        }
    }
}
