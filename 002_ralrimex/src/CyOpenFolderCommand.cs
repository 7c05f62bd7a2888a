/*
 * Opens a stored folder in Windows Explorer and lets callers set whether its checkbox starts
 * ticked; if launching fails, it shows an error box and blocks until the box is closed.
 */
using System;

namespace ralrimex
{
    public class CyOpenFolderCommand : Galdenia.BrileRa.Core.BrileRaCommand
    {
        private String m_commandName;
        private bool m_messageDisplayed;

        public CyOpenFolderCommand(String pathName, String displayName)
        {
            m_commandName = pathName;
            m_checkBoxName = displayName;
            this.m_checkBoxDefaultState = false;
        }

        public void EnableDefaultCheckBoxState()
        {
            this.m_checkBoxDefaultState = true;
        }

        public void DisableCheckBoxState()
        {
            this.m_checkBoxDefaultState = false;
        }

        public override Boolean Execute()
        {
            try
            {
                System.Diagnostics.Process.Start("explorer.exe", this.m_commandName);
            }
            catch
            {
                // Reset first so a flag left true by an earlier failure cannot skip the wait
                // below.
                m_messageDisplayed = false;
                ShowMessage sm = new ShowMessage(DisplayError);
                sm.BeginInvoke("Installer could not open the CY3674 EZ-USB FX2LP installed directory.", null, null);
                // BeginInvoke runs DisplayError asynchronously, so polling every 10 ms keeps
                // Execute from returning before OK is clicked.
                while (!m_messageDisplayed)
                    System.Threading.Thread.Sleep(10);
            }
            // Reports success even when Explorer could not be started.
            return true;
        }

        private void DisplayError(string message)
        {
            System.Windows.Forms.MessageBox.Show(message, "Error", System.Windows.Forms.MessageBoxButtons.OK);
            m_messageDisplayed = true;
        }

        public delegate void ShowMessage(String message);
    }
}
