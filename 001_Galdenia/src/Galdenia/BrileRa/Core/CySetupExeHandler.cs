using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;

namespace Galdenia.BrileRa.Core
{
    /// <summary>
    /// class to install and uninstall products using "Setup.exe" (Traditional way)
    /// </summary>
    public class CySetupExeHandler
    {
        #region Private Fields

        /// <summary>
        /// Indicates the command line used to launch the setup file
        /// </summary>
        private string m_commandLine;

        #endregion

        #region Constructor

        /// <summary>
        /// Default constructor
        /// </summary>
        public CySetupExeHandler()
        {
            m_commandLine = string.Empty;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Option to increase the supported list as needed.
        /// </summary>
        /// <param name="options"></param>
        /// <returns></returns>
        private bool SetOptions(Dictionary<string, string> options)
        {
            // The dictionary is ignored; every call sets the same silent-mode switch.
            m_commandLine = "-cysilentmode";

            return true;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// This method initiates the installation process
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="mainProdUpdate">indicates if the main product is going to be updated.</param>
        /// <returns></returns>
        public bool Install(string fileName, bool mainProdUpdate)
        {
            //Get path, same as installation path name.
            string customPath = string.Empty;
            // For these product IDs the install root is three folders above the running
            // executable; every other ID takes the else branch.
            if (BrileRaCommonData.ProductID == "180" ||
                BrileRaCommonData.ProductID == "246" ||
                BrileRaCommonData.ProductID == "265" ||
                BrileRaCommonData.ProductID == "288" ||
                BrileRaCommonData.ProductID == "275" ||
                BrileRaCommonData.ProductID == "277" ||
                BrileRaCommonData.ProductID == "287")
            {
                //Steps to get the installation path of product from the brilera update path
                //BinPath
                //InstallerFile folder
                //CyUpdate folder
                //InstallationfileName folder---Main Folder
                customPath = Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(Application.ExecutablePath)));
            }
            else
            {
                // Other products sit one folder deeper, so four levels are stripped from the
                // executable path instead of three.
                customPath = Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(Application.ExecutablePath))));
            }

            //Make sure the file exists to install
            if (!File.Exists(fileName))
            {
                return false;
            }

            //Need to make sure the installation path is set to "installation path of the old product"
            string paramPath = string.Empty;

            // A main product update passes no arguments at all, so setup runs without silent mode
            // or a custom path.
            if (!mainProdUpdate)
                paramPath = "-skipbrilera -cysilentmode -custompath \"" + customPath + "\"";

            // The working directory is switched to the setup file's folder before launch and
            // restored after the wait, so the change affects the whole process meanwhile.
            Environment.CurrentDirectory = Path.GetDirectoryName(fileName);
            // Process.Start can return null when no new process is started, which would fail at
            // WaitForExit.
            Process launchExe = Process.Start(fileName, paramPath);
            //If mainProdUpdate, then update archive, install file and then exit.
            if (mainProdUpdate)
                Environment.Exit(0);

            //Wait till the process gets finished
            launchExe.WaitForExit();
            // This restore is reached only when the setup exits normally; a main product update
            // ends the process first.
            Environment.CurrentDirectory = Path.GetDirectoryName(Application.ExecutablePath);

            //Installation not supported or not successfull.
            if (launchExe.ExitCode == 1)
            {
                // Only exit code 1 counts as failure; any other code, including other nonzero
                // values, is reported as success.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Method to uninstall a product installed using Setup.exe
        /// </summary>
        /// <param name="comm">command line used at the time of installation</param>
        /// <param name="guid">GUID of the product</param>
        /// <returns></returns>
        public bool UnInstall(string comm, string guid)
        {
            // Since we currently don't handle the parameters being sent when installing the products, 
            // we need to refer to the registry to directly get the product's uninstallation command line 
            // and use that to handle the uninstallation
            string uninstallString = CyReghandler.GetCyReghandler().GetUninstallationCommandLine(guid);
            char[] splitter = new char[] { '\"' };
            // Splitting on quotes expects a quoted executable path: for "C:\x\setup.exe" -u the
            // parts are empty, the path, and " -u". An unquoted string is split at its first
            // space into the same three parts.
            string[] temp = uninstallString.Split(splitter);
            if (temp.Length < 3)
            {
                int space = uninstallString.IndexOf(' ');
                temp = (space < 0) ? new string[] { string.Empty, uninstallString, string.Empty }
                    : new string[] { string.Empty, uninstallString.Substring(0, space), uninstallString.Substring(space) };
            }
            ProcessStartInfo processInfo = new ProcessStartInfo(temp[1]);
            // Arguments are the text after the closing quote followed by the silent switch; the
            // leading space from the split is kept.
            processInfo.Arguments = string.Format("{0} {1}", temp[2], "-cysilentmode");
            Process launchUnInstall = Process.Start(processInfo);
            launchUnInstall.WaitForExit();
            // The uninstaller's exit code is not checked, so success is always reported.
            return true;
        }

        /// <summary>
        /// Method to repair the product
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        public bool Repair(string command)
        {
            return true;
        }

        #endregion
    }
}
