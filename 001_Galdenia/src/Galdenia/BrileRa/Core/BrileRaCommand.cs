/*
 * Defines wizard-page commands that pair a check box label and default state with an action:
 * launching a program, adding a desktop shortcut through BrileRaUtils, opening a folder in
 * Explorer, or launching an update program whose folder is read from the registry. Subclasses set
 * the protected label and default fields in their constructors. The Enable/Disable methods change
 * only the default check state, not the action. The launch and folder commands report a start
 * failure in a message box shown through an asynchronous delegate call. They then poll a flag
 * until the box is dismissed, so Execute blocks until the user clicks OK and returns true either
 * way.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using System.Threading;

namespace Galdenia.BrileRa.Core
{
    // This class is the base class for the various classes that the wizard pages can associate
    // themselves with and associate UI elements with, so that when that UI element is checked/clicked
    // the classes will execute the code inside their execute() methods respectively.
    public abstract class BrileRaCommand
    {
        /// <summary>
        /// Label text for the check box that triggers this command, set by each subclass
        /// constructor.
        /// </summary>
        protected string m_checkBoxName;
        /// <summary>
        /// Whether the check box starts checked when the page shows it.
        /// </summary>
        protected bool m_checkBoxDefaultState;

        /// <summary>
        /// Runs the action tied to the check box when the user has it checked.
        /// </summary>
        public abstract bool Execute();

        public string CheckBoxName
        {
            get
            {
                return m_checkBoxName;
            }
        }

        public bool CheckBoxDefaultState
        {
            get
            {
                return m_checkBoxDefaultState;
            }
        }
    }

    public class CyLaunchApplicationCommand : BrileRaCommand
    {
        private string m_commandName;
        private bool m_messageDisplayed;
        private string m_path;

        public CyLaunchApplicationCommand(string commandName, string launchPath, string displayName)
        {
            m_commandName = commandName;
            // Launching starts pre-checked, unlike the folder and update commands, which start
            // unchecked.
            m_checkBoxDefaultState = true;
            m_checkBoxName = displayName;
            m_path = launchPath;
        }
        public void EnableDefaultCheckBoxState()
        {
            m_checkBoxDefaultState = true;
        }

        public void DisableCheckBoxState()
        {
            m_checkBoxDefaultState = false;
        }

        /// <summary>
        /// The second argument is a regular expression, not literal text, and the match is
        /// case-insensitive anywhere in the text, so "Guide.PDF" matches the pattern "\.pdf".
        /// </summary>
        public bool RegExMatch(string text, string substring)
        {
            try
            {
                if (Regex.IsMatch(text, substring, RegexOptions.IgnoreCase))
                    return true;
                else
                    return false;
            }
            catch
            {
                // An invalid pattern or a null argument makes IsMatch throw, which is reported
                // here as no match.
                return false;
            }
        }

        public bool Win8OrHigher()
        {
            // Versions compare field by field, so an NT system reporting 10.0.19045.0 is at or
            // above 6.2.9200.0 and yields true, while 6.1.7601.0 yields false.
            Version win80 = new Version(6, 2, 9200, 0);
            try
            {
                if (Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version >= win80)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }

        }

        public override bool Execute()
        {
            string message = "";
            string oldLayer = null;
            string newLayer = null;
            // The target is the launch folder joined with the command name, so "C:\App" and
            // "Tool.exe" give "C:\App\Tool.exe". The working directory is the folder itself so the
            // program finds files beside it.
            ProcessStartInfo startInfo = new ProcessStartInfo(Path.Combine(m_path, m_commandName));
            startInfo.WorkingDirectory = m_path;
            try
            {
                //Removing the Installer layer from the __COMPAT_LAYER env variable while launching
                if (Win8OrHigher())
                {
                    // The old value is kept so it can be put back after the launch. Null means the
                    // variable is not set, and then nothing is changed or restored.
                    oldLayer = Environment.GetEnvironmentVariable("__COMPAT_LAYER");
                    if (oldLayer != null)
                    {
                        // Each occurrence is removed, so "RunAsInvoker Installer" becomes
                        // "RunAsInvoker ". The started program inherits this process's environment
                        // and so sees the reduced value.
                        newLayer = oldLayer.Replace("Installer", "");
                        Environment.SetEnvironmentVariable("__COMPAT_LAYER", newLayer);
                    }
                }
            }
            catch { }
            try
            {
                Process.Start(startInfo);
            }
            catch
            {
                //cyUserApplication could not be launched. Ask User to check whether the application is installed.
                message = "Could not launch:\n" + Path.Combine(m_path, m_commandName);
                try
                {
                    // A command name containing ".pdf" in any case is taken to be a document
                    // opened by the system viewer, so the message points at the viewer instead of
                    // the path.
                    if (RegExMatch(m_commandName, "\\.pdf"))
                    {
                        message = "Unable to launch PDF viewer. Please ensure PDF viewer is correctly installed.";
                    }
                }
                catch
                {
                    ;
                }
                ShowMessage show = new ShowMessage(DisplayError);
                // The delegate runs DisplayError on a thread-pool thread; the loop below polls
                // every 10 ms until that method sets the flag after OK is clicked.
                show.BeginInvoke(message, null, null);
                while (!m_messageDisplayed)
                {
                    Thread.Sleep(10);
                }
            }
            try
            {
                // Puts back the exact original value, so later launches from this process see the
                // variable unchanged.
                if (Win8OrHigher() && oldLayer != null)
                {
                    Environment.SetEnvironmentVariable("__COMPAT_LAYER", oldLayer);
                }
            }
            catch { }
            // Returns true even when the start failed, since the user has already been told.
            return true;
        }

        private void DisplayError(string message)
        {
            MessageBox.Show(message, "Error", MessageBoxButtons.OK);
            // Set only after MessageBox.Show returns, which is what releases the waiting loop in
            // Execute.
            m_messageDisplayed = true;
        }
        public delegate void ShowMessage(string message);
    }

    public class CyAddDesktopShortcut : BrileRaCommand
    {
        //Execute returns true if desktop short cut was successfully created.
        private string m_productName;
        /// <summary>
        /// Name given to the shortcut, passed through with the product name and version.
        /// </summary>
        private string m_shortcut;
        private string m_productVersion;
        public void EnableDefaultCheckBoxState()
        {
            m_checkBoxDefaultState = true;
        }

        public void DisableCheckBoxState()
        {
            m_checkBoxDefaultState = false;
        }


        public CyAddDesktopShortcut(string productName, string productVersion, string shortCutName)
        {
            m_productName = productName;
            m_productVersion = productVersion;
            m_shortcut = shortCutName;
            m_checkBoxDefaultState = true;
            m_checkBoxName = "Add Desktop Shortcut";
        }

        //Creates a short cut on desktop for the product.
        public override bool Execute()
        {
            // Unlike the other commands, the result here comes straight from the utility call, so
            // a failed shortcut yields false.
            return BrileRaUtils.AddDesktopShortCut(m_shortcut, m_productName, m_productVersion);
        }
    }

    public class CyOpenFolderCommand : BrileRaCommand
    {
        private string m_commandName;
        private bool m_messageDisplayed;

        public CyOpenFolderCommand(string pathName, string displayName)
        {
            m_commandName = pathName;
            m_checkBoxName = displayName;
            m_checkBoxDefaultState = false;
        }

        public void EnableDefaultCheckBoxState()
        {
            m_checkBoxDefaultState = true;
        }

        public void DisableCheckBoxState()
        {
            m_checkBoxDefaultState = false;
        }
        public override bool Execute()
        {
            try
            {
                // The folder path is passed as Explorer's argument; only a failure to start
                // explorer.exe reaches the catch, since the path is not checked here.
                Process.Start("explorer.exe", m_commandName);
            }
            catch
            {
                //installation folder could not be opened.
                ShowMessage show = new ShowMessage(DisplayError);
                show.BeginInvoke("Installer could not open the installed directory.", null, null);
                // Blocks like the launch command until the error box is dismissed.
                while (!m_messageDisplayed)
                {
                    Thread.Sleep(10);
                }
            }
            return true;
        }

        private void DisplayError(string message)
        {
            MessageBox.Show(message, "Error", MessageBoxButtons.OK);
            m_messageDisplayed = true;
        }
        public delegate void ShowMessage(string message);
    }

    public class CyLaunchUpdateApplicationCommand : BrileRaCommand
    {
        private string m_commandName;
        private string m_path;
        private bool m_messageDisplayed;
        /// <summary>
        /// Registry key read on 32-bit systems; the next key is the 32-bit view used on 64-bit
        /// systems.
        /// </summary>
        private string m_cyliveupdatePath = @"SOFTWARE\Galdenia\cyliveupdate";
        private string m_cyliveupdatePath64 = @"SOFTWARE\Wow6432Node\Galdenia\cyliveupdate";


        public CyLaunchUpdateApplicationCommand(string commandName, string displayName)
        {
            m_commandName = commandName;
            m_checkBoxName = displayName;
            m_checkBoxDefaultState = false;
            // The registry is read once at construction, so an install made after this object
            // exists is not seen.
            m_path = CheckForRegistry();
        }

        private string CheckForRegistry()
        {
            RegistryKey localvalue = null;
            BrileRaUtils instance = BrileRaUtils.GetUtils();
            string path = string.Empty;
            try
            {
                // On a 64-bit OS the Wow6432Node key is opened, where 32-bit programs record their
                // settings.
                if (instance.IsOS64bit())
                {
                    localvalue = Registry.LocalMachine.OpenSubKey(m_cyliveupdatePath64);
                }
                else
                {
                    localvalue = Registry.LocalMachine.OpenSubKey(m_cyliveupdatePath);
                }
                // If the key is missing, localvalue is null and this throws, leaving path empty.
                // If the value is missing, Path.Combine throws on null and path stays null. Either
                // way the error is caught below.
                path = (string)localvalue.GetValue("InstallPath");
                path = Path.Combine(path, @"Galdenia Update Manager");
            }
            catch (Exception err)
            {
                CyErr error = new CyErr(err.Message);
            }
            finally
            {
                // Closes the key whether the lookup succeeded or threw.
                if (localvalue != null)
                    localvalue.Close();
            }
            return path;
        }

        public void EnableDefaultCheckBoxState()
        {
            m_checkBoxDefaultState = true;
        }

        public void DisableCheckBoxState()
        {
            m_checkBoxDefaultState = false;
        }
        public override bool Execute()
        {
            try
            {
                // An empty or null m_path from a failed lookup either makes this throw or points
                // at a file that does not exist, and both end in the error message below.
                ProcessStartInfo startInfo = new ProcessStartInfo(Path.Combine(m_path, m_commandName));
                startInfo.WorkingDirectory = m_path;
                Process.Start(startInfo);
            }
            catch
            {
                //Update Manager could not be launched. Ask User to check whether the application is installed.
                ShowMessage show = new ShowMessage(DisplayError);
                show.BeginInvoke("Installer could not launch Update Manager. Check whether Update Manager is installed.", null, null);
                while (!m_messageDisplayed)
                {
                    Thread.Sleep(10);
                }
            }
            return true;
        }

        private void DisplayError(string message)
        {
            MessageBox.Show(message, "Error", MessageBoxButtons.OK);
            m_messageDisplayed = true;
        }
        public delegate void ShowMessage(string message);
    }

}
