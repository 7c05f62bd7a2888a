using System;
using System.Text;
using System.Threading;
using System.Diagnostics;
using System.Windows.Forms;
using System.IO;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Galdenia.Installerlibs
{
    /// <summary>
    /// Class provides a lot of Utilties that are used in the installer
    /// Only static methods for now.
    /// </summary>
    public class BrileRaUtils
    {
        /// <summary>
        /// Argument string passed when relaunching the installer for a silent upgrade.
        /// </summary>
        public const string UPGRADE_ARGS = "SilentUpgrade";
        private static String CATALOG_FILE_NAME = "install_catalog_v2.xml";
        #region Win32apis
        //variable used for GetallUser's Start menu entries in win32.
        const int CSIDL_COMMON_DESKTOPDIRECTORY = 25;
        const int CSIDL_COMMON_PROGRAMS = 0x0017;
       
        [DllImport("User32.dll")]
        public static extern Int32 SetForegroundWindow(int hWnd);

        [DllImport("user32.dll")]
        public static extern Int32 FindWindow(String lpClassName, String lpWindowName);

        [DllImport("shell32.dll")]
        static extern bool SHGetSpecialFolderPath(
           IntPtr hwndOwner,
           [Out] StringBuilder lpszPath,
           int nFolder,
           bool fCreate);

        #endregion

        /// <summary>
        /// Starts the given installer in silent upgrade mode and quits this application.
        /// </summary>
        /// <param name="filename">Installer to start</param>
        public static void UpdateTheInstaller(string filename)
        {
            StartFileAndQuit(filename, UPGRADE_ARGS);
        }
        /// <summary>
        /// Simply starts the file with provided arguments
        /// Used to handle Update.
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="args"></param>
        public static void StartFileAndQuit(string filename, string args)
        {
            ProcessStartInfo info = new ProcessStartInfo(filename,args);
            Process.Start(info);
            // Exit is requested only after the new process has started. If Process.Start throws,
            // the application keeps running.
            Application.Exit();
        }
        /// <summary>
        /// Checks if this product is changing its name form last time,
        /// And this is a silent install, it will cause issues.
        /// so check if this product exists in the registry,
        /// if exists, then check if this is one of the names of this
        /// product. if not, rename the product name to the current and pass back a false
        /// </summary>
        /// <param name="guid"></param>
        /// <param name="productName"></param>
        /// <param name="productVersion"></param>
        /// <returns>true if OK, false if rename</returns>
        public static bool HandleProductNameChange(string guid, string productName, string productVersion)
        {
            // Products are keyed in the registry by "name version"; an exact match means nothing
            // has changed.
            if (CyReghandler.GetProduct(productName + " " + productVersion) != null)
            {
                //product exists, no need to handle
                return true;
            }
            else
            {
                //ok so there is no product with with this name right now,
                //update
                string previousName = CyReghandler.FindProductwithGUID(guid);
                if (!(previousName == string.Empty))
                {
                    if (CyReghandler.RenameProduct(previousName, productName + " " + productVersion))
                    {
                        //renamed to the current version,looks like a product upgrade
                        return false;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Silently try to uninstall a product.
        /// </summary>
        /// <param name="guid"></param>
        public static void UnInstallProductCompletly(string guid)
        {
            try
            {
                String uninstallCmdline = CyReghandler.GetUninstallationCommandLine(guid);
                char[] arr = { '"' };
                // Expects a command line of the form "exe" args. Splitting on quotes gives an
                // empty string, then the exe, then the rest; any other shape throws and shows the
                // failure message.
                String[] arrArgs = uninstallCmdline.Split(arr);
                ProcessStartInfo info = new ProcessStartInfo(arrArgs[1]);
                info.Arguments = arrArgs[2];
                Process.Start(info);
            }
            catch
            {
                MessageBox.Show("Uninstallation Failed. Please use add/remove programs to un-install completely");
            }
            // Runs whether or not the uninstaller started.
            Application.Exit();
        }
        /// <summary>
        /// Set a mutex that tracks if a process is running or not.
        /// If an instance of the process is aleady running, it will exit.
        /// Else it will wait for the application to exit when the user so chooses.
        /// </summary>
        /// <param name="silent">Is our download app running in slient mode?</param>
        /// <returns>Returns the created Mutex if the process is the first and only instance</returns>
        public static Mutex CheckIfSingleInstance(bool silent)
        {
            // The Global\ prefix makes the mutex visible across sessions. Backslashes are removed
            // because they are not allowed in the name after the prefix, so each install path gets
            // its own mutex.
            String mutexName = "Global\\" + Application.ExecutablePath.Replace("\\", "");
            bool created;
            // The mutex is acquired immediately. The caller must keep the returned object alive,
            // or garbage collection can release it and admit a second instance.
            Mutex nMutex = new Mutex(true, mutexName,out created);
            if (!created)
            {
                nMutex = null;
                GC.Collect();
                if (silent)
                {
                    //if in silent mode, quit if there is an instance
                    Environment.Exit(0);
                }
                //find the main window and display it to the user
                FindAndLaunchWindow();
                // Both branches end the process, so only the first instance ever returns.
                Environment.Exit(-1);
            }
            return nMutex;
        }
        /// <summary>
        /// Tries to get a window handle to the applicaton
        /// if it exists, it will send a WIN32 command to the window to show
        /// </summary>
        private static void FindAndLaunchWindow()
        {
            // Picks the oldest process with this name, which may be the current process if it
            // started first. An empty list makes toSend null and throws.
            Process[] processes = Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName);
            Process toSend = null;
            foreach (Process p in processes)
            {
                if (toSend == null)
                {
                    toSend = p;
                }
                else if (toSend.StartTime > p.StartTime)
                {
                    toSend = p;
                }
            }
            SetForegroundWindow(toSend.MainWindowHandle.ToInt32());
        }
        /// <summary>
        /// checking for administrative privileges
        /// </summary>
        /// <returns>True if loged in as Advance user, false otherwise</returns>
        public static bool CheckIfAdminUser()
        {
            try
            {
                WindowsIdentity identity = WindowsIdentity.GetCurrent();
                WindowsPrincipal principal = new WindowsPrincipal(identity);
                // Power User membership also counts as allowed here.
                if (principal.IsInRole(WindowsBuiltInRole.Administrator) || principal.IsInRole(WindowsBuiltInRole.PowerUser))
                {
                    return true;
                }
            }
            catch (System.Exception e)
            {
                //running some very older version, return true and handle problems from the API call as a Byproduct
                return true;
            }
            return false;
        }

        /// <summary>
        /// handle URL present in the xml catalogs as well as url's present in user input
        /// </summary>
        /// <param name="catalogFileLocation"></param>
        public static void FixUrl(ref string catalogFileLocation)
        {
            bool isCompleteUrl = false;
            if (catalogFileLocation == "")
                return;
            catalogFileLocation = catalogFileLocation.Trim();
            // A URL scheme, a UNC prefix (\\) or a drive prefix (C:\) marks a complete location.
            // Anything else is treated as a host name.
            if (Regex.IsMatch(catalogFileLocation, "^\\w+://") | Regex.IsMatch(catalogFileLocation, "^\\\\\\\\") | Regex.IsMatch(catalogFileLocation, "^\\w:\\\\"))
            {
                /// a complete location , just need to add the filename provided it doesnt exist already
                isCompleteUrl = true;                
            }
            //add http://
            if (!isCompleteUrl)
            {
                catalogFileLocation = "http://" + catalogFileLocation;
            }
            //cases left are
            // http://a.b.c
            // http://a.b.c/
            // http://a.b.c/install_catalog_v2.xml
            // http://a.b.c/install_catalog_v2.xml/
            // http://a.b.c/filename.xml
            // http://a.b.c/filename.xml/

            if (!Regex.IsMatch(catalogFileLocation, BrileRaUtils.CATALOG_FILE_NAME + "$"))
            {
                // ends with a /, neeed not append anything
                if (Regex.IsMatch(catalogFileLocation, "/") && !Regex.IsMatch(catalogFileLocation, "/$"))
                {
                    if (Regex.IsMatch(catalogFileLocation, "\\.xml$"))
                    {
                        //remove last .xml
                        int iLast = catalogFileLocation.LastIndexOf('/');
                        string strLeft = catalogFileLocation.Substring(0, iLast);
                        catalogFileLocation = strLeft;
                    }

                    if (Regex.IsMatch(catalogFileLocation, "\\.xml$"))
                    {
                        //remove last .xml
                        int iLast = catalogFileLocation.LastIndexOf('/');
                        string strLeft = catalogFileLocation.Substring(0, iLast);
                        catalogFileLocation = strLeft;
                    }
                    catalogFileLocation = catalogFileLocation + "/";
                }
                else if (Regex.IsMatch(catalogFileLocation, "\\\\") && !Regex.IsMatch(catalogFileLocation, "\\\\$"))
                {
                    if (Regex.IsMatch(catalogFileLocation, "\\.xml$"))
                    {
                        //remove last .xml
                        int iLast = catalogFileLocation.LastIndexOf("\\");
                        string strLeft = catalogFileLocation.Substring(0, iLast);
                        catalogFileLocation = strLeft;
                    }
                    catalogFileLocation = catalogFileLocation + "\\";

                }
                catalogFileLocation = catalogFileLocation + BrileRaUtils.CATALOG_FILE_NAME;
            }
        }
        [DllImport("Shlwapi.dll", CharSet = CharSet.Auto, SetLastError = true)]        
        private static extern uint AssocQueryString(AssocF flags, AssocStr str, string pszAssoc, string pszExtra, [Out] StringBuilder pszOut, [In, Out] ref uint pcchOut);

        [Flags]
        private enum AssocF
        {
            Init_NoRemapCLSID = 0x1,
            Init_ByExeName = 0x2,
            Open_ByExeName = 0x2,
            Init_DefaultToStar = 0x4,
            Init_DefaultToFolder = 0x8,
            NoUserSettings = 0x10,
            NoTruncate = 0x20,
            Verify = 0x40,
            RemapRunDll = 0x80,
            NoFixUps = 0x100,
            IgnoreBaseClass = 0x200
        }

        private enum AssocStr
        {
            Command = 1,
            Executable,
            FriendlyDocName,
            FriendlyAppName,
            NoOpen,
            ShellNewValue,
            DDECommand,
            DDEIfExec,
            DDEApplication,
            DDETopic,
            InfoTip,
            QuickTip,
            TileInfo,
            ContentType,
            DefaultIcon,
            ShellExtension,
        }

        private const uint S_OK = 0;
        private const uint S_FALSE = 1;

        /// <summary>
        /// Given a FileExtension Strings such as eg.bmp this will return the Application name and installation location stored in the registry
        /// that would successfully handle the same (the application that is chosen to open the file by windows)
        /// </summary>
        /// <param name="fileExtension">File extension to  be opened</param>
        /// <returns>returns the path of the exectuable that is suppose to open this file eg.C:\Windows\System32\Mspaint.exe</returns>
        public static String GetApplicationAssociatedWithFile(String fileExtension)
        {
            uint bufferSize = 0;
            // The first call, with a null buffer, only asks for the required length, which comes
            // back with S_FALSE. Any other result leads to an empty return.
            if (AssocQueryString(0, BrileRaUtils.AssocStr.Executable, fileExtension, null, null, ref bufferSize) == S_FALSE)
            {
                StringBuilder returnString = new StringBuilder((int)bufferSize);
                if (AssocQueryString(0, BrileRaUtils.AssocStr.Executable, fileExtension, null, returnString, ref bufferSize) == S_OK)
                {
                    //ok we got the application that the system is resposible for opening the file with: stuff like c:\windows\etc   
                    //return the executable if the excutable is present
                    if (File.Exists(returnString.ToString()))
                    {
                        //sucess
                        return returnString.ToString();
                    }
                }
            }
            //Exception :failed
            return string.Empty;
        }
        #region ApplicationManAPI
        /// <summary>
        /// Checks if the supplied executable path is running or not
        /// </summary>
        /// <param name="executables">Executable paths</param>
        public static bool CheckIfApplicationRunning(List<string> executables)
        {
            //if this executable wasnt added by any files that were downloaded, return true immediately;
            if (executables.Count == 0)
                return true;

            foreach (string p in executables)
            {
                string s = Path.GetFileNameWithoutExtension(p);
                Process[] processes = System.Diagnostics.Process.GetProcessesByName(s);
                foreach (Process proc in processes)
                {
                    if (proc.ProcessName.ToLower() == s.ToLower())
                    {
                        return false;
                    }
                }
            }
            return true;
        }
        #endregion

        /// <summary>
        /// Add Desktop shortcut to the product with the supplied parameters
        /// </summary>
        /// <param name="productName">Name of the product</param>
        /// <param name="productVersion">Version of the product</param>
        /// <returns>return true if ok, else false</returns>
        public static bool AddDesktopShortCut(string productName, string productVersion)
        {
            try
            {
                String shortcuttogenerate = String.Format("{0} {1}.lnk", productName, productVersion);
                String locationInStartMenu = String.Format("{0}\\{1} {2}\\{3}", @"Galdenia", productName, productVersion, shortcuttogenerate);
                String shortcutLocation = Path.Combine(GetAllUsersSpecialFolder(CSIDL_COMMON_PROGRAMS), locationInStartMenu);
                String desktopLocation = Path.Combine((GetAllUsersSpecialFolder(CSIDL_COMMON_DESKTOPDIRECTORY)), shortcuttogenerate);
                // Copies the Start menu shortcut created under the Galdenia product folder. If
                // that shortcut is missing the copy throws, so the method returns false. An
                // existing desktop copy is overwritten.
                File.Copy(shortcutLocation, desktopLocation, true);
            }
            catch (System.Exception)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// WIN32SPECIAL_FOLDER-Using PInvoke
        /// </summary>
        /// <param name="folderCSIDLNUM"></param>
        /// <returns></returns>
        public static string GetAllUsersSpecialFolder(int folderCSIDLNUM)
        {
            // 200 characters is enough for the folder path this call returns. The call's result is
            // not checked, so a failure gives an empty string.
            StringBuilder builder = new StringBuilder(200);
            SHGetSpecialFolderPath(IntPtr.Zero, builder, folderCSIDLNUM, false);

            return builder.ToString();

        }
        /// <summary>
        /// Remove a shortcut of the product specified
        /// </summary>
        /// <param name="productName">Name of the product to be removed</param>
        /// <param name="productVersion">Version of the product to be removed</param>
        /// <returns>true if OK, else false</returns>
        public static bool RemoveShortcut(string productName, string productVersion)
        {
            try
            {
                String shortcutLocation = Path.Combine((GetAllUsersSpecialFolder(CSIDL_COMMON_DESKTOPDIRECTORY)), String.Format("{0} {1}.lnk", productName, productVersion));
                // File.Delete does not throw for a missing file; any other error is swallowed, so
                // the method always returns true.
                File.Delete(shortcutLocation);
            }
            catch (System.Exception)
            {
                //pass
            }
            return true;
        }

        public static long GetEstimatedSize(string topDirectory)
        {
            long estimatedFileSize = 0;
            try
            {
                // The files of topDirectory and of every folder below it are summed.
                List<string> dirs = new List<string>(Directory.GetDirectories(topDirectory, "*", SearchOption.AllDirectories));
                dirs.Add(topDirectory);
                foreach (String dir in dirs)
                {
                    string[] files = Directory.GetFiles(dir);
                    foreach (String file in files)
                    {
                        FileInfo info = new FileInfo(file);
                        estimatedFileSize += info.Length;
                    }
                }
                //byte to mb
                estimatedFileSize = estimatedFileSize / (1024 * 1024);
            }
            catch (System.Exception e)
            {
                //might be some other developer's pad, who cares about us dude.
            }
            return estimatedFileSize;
        }
        public static bool HandleCreatorToolsIni(bool delete)
        {
            const string filename = "TOOLS.INI";
            const string retainFilename = "_TOOLS.INI";
            const string iniLocation = @"PSoC Creator\import\keil\pk51\8.16";
            const string keilFolder = "C51";
            string currentDirectory = string.Empty;
            const string ReplaceString = "PATH=";
            //getCurrent directory
            try
            {
                // Two levels above the executable, taken as the installation root.
                currentDirectory = Path.GetDirectoryName(Path.GetDirectoryName(Application.ExecutablePath));
            }
            catch (System.Exception e)
            {
                //didnt want to get into this nightmare
            }
            string basePath = Path.Combine(currentDirectory, iniLocation);
            string retainPath = Path.Combine(basePath, retainFilename);
            string iniPath = Path.Combine(basePath, filename);

            //Check if its already a modified INI file. Don't modify multiple times.
            if (File.Exists(iniPath))
            {
                if (delete)
                {
                    //Remove this file before trying to delete the main directory.
                    try { File.Delete(iniPath); }
                    catch { }
                }
                return true;
            }


            //Open the file, modify the PATH string to point to our C51 compiler
            if (File.Exists(retainPath))
            {
                //We need to modify the INI file.
                //if ok, use regex to change the file to this path instead
                //"PATH=\"@Creator\import\keil\pk51\8.16\C51/BIN\"" 
                try
                {
                    FileStream newEmpty;
                    try
                    {
                        newEmpty = File.Create(iniPath);
                        newEmpty.Close();
                    }
                    catch (System.Exception e)
                    {
                    }
                    //New file was created. lets start writing out to it.
                    StreamReader sr = new StreamReader(retainPath);
                    StreamWriter sw = new StreamWriter(iniPath);
                    //Start reading.
                    string line = string.Empty;

                    while (!sr.EndOfStream)
                    {
                        line = sr.ReadLine();
                        // The match is case-sensitive and only at the start of the line; other
                        // lines are copied unchanged.
                        if (line.StartsWith(ReplaceString))
                        {
                            //Need to replace.
                            line = string.Format("{0}\"{1}\"", ReplaceString, Path.Combine(basePath, keilFolder));
                        }
                        sw.WriteLine(line);
                    }
                    sr.Close();
                    sw.Close();
                }
                catch (System.Exception e)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
