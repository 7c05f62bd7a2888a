using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using Galdenia.BrileRa.Core;

namespace ralrimex
{
    /// <summary>
    /// Finish-page command that starts a program from a given folder. Its checkbox is labelled with
    /// the display name and starts unchecked unless EnableDefaultCheckBoxState is called.
    /// </summary>
    public class CyLaunchApplicationCommand : BrileRaCommand
    {
        /// <summary>
        /// Declars the name of the command.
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
        /// Constructor of CyLaunchApplicationCommand.
        /// </summary>
        /// <param name="commandName"></param>
        /// <param name="pathName"></param>
        public CyLaunchApplicationCommand(string commandName,string pathName, string displayName)
        {
            m_commandName = commandName;
            m_checkBoxName = displayName;
            m_checkBoxDefaultState = false;
            m_path = pathName;
        }
        /// <summary>
        /// Enables the default state of the command.
        /// </summary>
        public void EnableDefaultCheckBoxState()
        {
            m_checkBoxDefaultState = true;
        }

        /// <summary>
        /// Disables the default state of the command.
        /// </summary>
        public void DisableCheckBoxState()
        {
            m_checkBoxDefaultState = false;
        }

        /// <summary>
        /// Executes the command.
        /// </summary>
        /// <returns></returns>
        public override bool Execute()
        {
            // The program is resolved as m_path joined with m_commandName. The working directory
            // is set to the same folder, so relative lookups by the launched program resolve
            // there.
            ProcessStartInfo startInfo = new ProcessStartInfo(Path.Combine(m_path,m_commandName));
            startInfo.WorkingDirectory = m_path;
            // Mono 6.8's shell execute does not hand a document to the desktop's opener: start it.
            if ((System.Environment.OSVersion.Platform == System.PlatformID.Unix) && File.Exists(startInfo.FileName) && (Path.GetExtension(m_commandName) != ".exe"))
            {
                startInfo = new ProcessStartInfo("xdg-open", "\"" + startInfo.FileName + "\"");
            }
            try
            {
                Process.Start(startInfo);
            }
            catch
            {
                // The box is shown through BeginInvoke on a thread-pool thread. This thread polls
                // m_messageDisplayed every 10 ms, so Execute returns only after the user closes
                // the box.
                ShowMessage display = new ShowMessage(DisplayError);
                display.BeginInvoke("Installer could not launch application.",null,null);
                while (!m_messageDisplayed)
                {
                    Thread.Sleep(10);
                }
            }
            // Returns true whether or not the launch succeeded; a failure is reported only through
            // the message box.
            return true;
        }

        /// <summary>
        /// Function contains the shared code between the two messages.
        /// </summary>
        /// <param name="message"></param>
        private void DisplayError(string message)
        {
            MessageBox.Show(message, "Error", MessageBoxButtons.OK);
            // Set only after Show returns, which releases the wait loop in Execute.
            m_messageDisplayed = true;
        }
    }
}
