/*
 * Collects installer helper routines, most reached through one shared instance from GetUtils and
 * some as static members. Process helpers keep a single running copy and check whether listed
 * executables are running. Shell and registry helpers copy shortcuts, resolve the program tied to
 * a file extension, and rate a prerequisite from version keys in the registry. A migration path
 * turns older install-data files into BrileRaSettings files: UpdatePrerequisiteFormat dispatches
 * by ID to the Update...From methods, which map package names to indexes with LookUpPackageID and
 * to MSI names with LookUpPackageById and its version tables, then serialize. Those methods change
 * the process-wide current directory and reset it to the executable's folder afterwards, while the
 * remaining statics prepare an INI file, run an optimization script, reorder uninstall lists and
 * normalise URIs.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.Reflection;
using System.IO;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Win32;
using System.Security;
using System.Security.Principal;
using System.Windows.Forms;

namespace Galdenia.BrileRa.Core
{
    /// <summary>
    /// Holds no instance state; callers use the single object from GetUtils or the static members,
    /// and the private constructor keeps other code from creating more.
    /// </summary>
    public class BrileRaUtils
    {
        /// <summary>
        /// Win32 import that brings the window with the given handle to the foreground; the handle
        /// is taken as a 32-bit int, so callers narrow an IntPtr with ToInt32.
        /// </summary>
        [DllImport("User32.dll")]
        public static extern int SetForegroundWindow(int hWnd);
        [DllImport("user32.dll")]
        public static extern int FindWindow(string lpClassName, string lpWindowName);
        /// <summary>
        /// Writes the path of the shell folder named by nFolder into lpszPath; with fCreate false a
        /// missing folder is not created.
        /// </summary>
        [DllImport("shell32.dll")]
        static extern bool SHGetSpecialFolderPath(IntPtr hwndOwner,
           [Out] System.Text.StringBuilder lpszPath, int nFolder, bool fCreate);


        /// <summary>
        /// File names returned by GetDesignerMsi; which one is chosen depends only on whether the
        /// package version matches one exact string.
        /// </summary>
        private const string DESIGNER_PRE2_0_DOWNLOADDIR = "Galdenia\\22d3000921b44f9cbeae58c7c778961e",
            DESIGNER_MSI_BETA1 = "PSoCDesigner5.1.1309.0.msi",
            DESIGNER_MSI_BETA2 = "PSoCDesigner5.1.1657.0.msi";

        /// <summary>
        /// Shell folder IDs for the all-users desktop and the all-users Start menu Programs folder,
        /// passed to GetAllUsersSpecialFolder.
        /// </summary>
        private const int CSIDL_COMMON_DESKTOPDIRECTORY = 25;
        private const int CSIDL_COMMON_PROGRAMS = 23;

        /// <summary>
        /// Registry value names read from each product subkey in
        /// CheckBrileRaPrerequisiteStatus.
        /// </summary>
        private const string m_regGroupID = "productgroupid",
            m_releaseID = "releaseversion";

        /// <summary>
        /// Flags for AssocQueryString with bit values matching the shell's ASSOCF values;
        /// Init_ByExeName and Open_ByExeName share 0x2, so they cannot be told apart once combined.
        /// </summary>
        [Flags]
        enum AssocF
        {
            None = 0x0,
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

        /// <summary>
        /// Selects which string AssocQueryString returns; numbering starts at 1 and each later
        /// member takes the next integer, so Executable is 2 and the member order must not change.
        /// </summary>
        enum AssocStr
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

        /// <summary>
        /// Looks up a string tied to a file association, such as the executable for an extension.
        /// Passing a null buffer asks only for the needed length, which comes back in pcchOut;
        /// GetApplicationAssociatedWithFile uses this in two calls.
        /// </summary>
        [DllImport("Shlwapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern UInt32 AssocQueryString(
            AssocF flags,
            AssocStr str,
            string pszAssoc,
            string pszExtra,
            [Out] StringBuilder pszOut,
            [In, Out] ref UInt32 pcchOut);

        /// <summary>
        /// HRESULT values compared with AssocQueryString's result: S_OK means the string was
        /// written, and S_FALSE is what the length-only call returns.
        /// </summary>
        const UInt32 S_OK = (UInt32)0;
        const UInt32 S_FALSE = (UInt32)1;

        /// <summary>
        /// Created by the static initializer before GetUtils can hand it out, so every caller sees
        /// the same object.
        /// </summary>
        static private readonly BrileRaUtils instance = new BrileRaUtils();
    
        /// <summary>
        /// Every call returns the same object, so instance methods never run on separate copies.
        /// </summary>
        public static BrileRaUtils GetUtils()
        {
            return instance;
        }

        private BrileRaUtils()
        { }

        /// <summary>
        /// Picks the oldest process that shares the current process name and brings its main window
        /// forward. The current process is among the candidates, so it is picked only when no copy
        /// started earlier.
        /// </summary>
        private void FindAndLaunchWindow()
        {
            Process[] currentProcs = Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName);
            Process runningProc = null;
            foreach (Process proc in currentProcs)
            {
                if (runningProc == null)
                {
                    runningProc = proc;
                }
                else
                {
                    // Keeps the earliest StartTime: with copies started at times 1, 5 and 7, the
                    // one started at 1 is kept.
                    if (runningProc.StartTime > proc.StartTime)
                        runningProc = proc;
                }
            }
            // MainWindowHandle is zero when the chosen process has no main window.
            SetForegroundWindow(runningProc.MainWindowHandle.ToInt32());
        }

        /// <summary>
        /// When another process with the same name exists, focuses the oldest copy and ends this
        /// process; with only one copy it returns with no effect. The silent flag takes no part.
        /// </summary>
        public void CheckIfSingleInstance(bool silent)
        {
            string processName = Process.GetCurrentProcess().ProcessName;
            Process[] currentProcs = Process.GetProcessesByName(processName);
            // GetProcessesByName includes the current process, so a count above 1 means at least
            // one other copy.
            if (currentProcs.Length > 1)
            {
                FindAndLaunchWindow();
                // Exit ends the whole process at once, so no caller code after this call runs.
                Environment.Exit((int)BrileRaReturnCode.CANCELLED);
            }
        }

        public bool CheckIfAdminUser()
        {
            try
            {
                WindowsIdentity loggedOnUser = WindowsIdentity.GetCurrent();
                WindowsPrincipal currentUser = new WindowsPrincipal(loggedOnUser);
                // Either role is enough; both are tested against the current Windows identity's
                // token.
                if (currentUser.IsInRole(WindowsBuiltInRole.Administrator) || currentUser.IsInRole(WindowsBuiltInRole.PowerUser))
                    return true;
            }
            catch (Exception)
            {
                // Any failure while reading the identity counts as having rights, so the caller
                // proceeds as if the user were an administrator.
                return true;
            }
            return false;
        }

        /// <summary>
        /// Copies a shortcut the setup placed in the all-users Programs menu onto the all-users
        /// desktop. Returns false on any failure, including a missing source link, and true once
        /// the copy succeeds.
        /// </summary>
        public static bool AddDesktopShortCut(string shtcutName, string prodName, string prodVer)
        {
            try
            {
                string linkName = string.Format("{0}.lnk", shtcutName);

                // Example: shtcutName "Tool", prodName "Suite", prodVer "2.0" give a relative path
                // ending in "Suite 2.0\Tool.lnk" beneath the fixed top folder.
                string relPath = string.Format("{0}\\{1} {2}\\{3}", "Galdenia", prodName, prodVer, linkName);

                // The source lies under the Programs folder, while the destination uses the bare
                // link name, so it lands directly on the all-users desktop.
                string srcFile = Path.Combine(GetAllUsersSpecialFolder(CSIDL_COMMON_PROGRAMS),
                    relPath);

                string destFile = Path.Combine(GetAllUsersSpecialFolder(CSIDL_COMMON_DESKTOPDIRECTORY),
                    linkName);
                // Overwrite true replaces an existing desktop link with the same name instead of
                // failing.
                File.Copy(srcFile, destFile, true);
            }
            catch (Exception)
            {
                return false;
            }

            return true;

        }

        /// <summary>
        /// Returns the path for a shell folder ID such as CSIDL_COMMON_DESKTOPDIRECTORY. The native
        /// call's boolean result is not read, so the caller gets whatever text ended up in the
        /// buffer.
        /// </summary>
        public static string GetAllUsersSpecialFolder(int folderCSIDLNUM)
        {
            // Capacity 200 is the buffer the native call writes the path into.
            StringBuilder specialPath = new StringBuilder(200);
            SHGetSpecialFolderPath(IntPtr.Zero, specialPath, folderCSIDLNUM, false);
            return specialPath.ToString();
        }

        /// <summary>
        /// Deletes "&lt;all-users desktop&gt;\{productName}.lnk". Errors are swallowed and true is
        /// returned in every case, so callers cannot learn whether a file was removed.
        /// </summary>
        public bool RemoveShortcut(String productName, String productVersion)
        {
            try
            {
                // Only productName enters the link name.
                String desktop_shortcut_path = Path.Combine(BrileRaUtils.GetAllUsersSpecialFolder(CSIDL_COMMON_DESKTOPDIRECTORY),
                    string.Format("{0}.lnk", productName, productVersion));
                // File.Delete does not throw for an absent file, so a shortcut that is already
                // gone passes without effect.
                File.Delete(desktop_shortcut_path);
            }
            catch (Exception)
            {
            }

            return true;
        }

        /// <summary>
        /// Adds up the byte lengths of every file under topDirectory, subfolders included, and
        /// returns the total in whole kilobytes.
        /// </summary>
        public long GetEstimatedSize(string topDirectory)
        {
            long download_size_kb = 0;
            try
            {
                DirectoryInfo di = new DirectoryInfo(topDirectory);
                FileInfo[] downloadDirFiles = di.GetFiles("*.*", SearchOption.AllDirectories);
                foreach (FileInfo downLoadFile in downloadDirFiles)
                {
                    // Lengths are in bytes and summed in a long, so large trees do not overflow an
                    // int.
                    download_size_kb += downLoadFile.Length;
                }

                // Integer division truncates: 2,500 bytes gives 2, and anything under 1,024 bytes
                // gives 0.
                download_size_kb = download_size_kb / 1024;
            }
            catch (Exception ex)
            {
                // The error object is built and dropped; if the directory listing failed, the
                // total is still 0 when returned.
                new CyErr(ex);
            }
            return download_size_kb;            
        }

        /// <summary>
        /// Finds the executable registered for fileExtension, for example ".txt". Returns its path
        /// only when that file exists; otherwise error holds a CyErr naming the extension and the
        /// result is empty.
        /// </summary>
        public string GetApplicationAssociatedWithFile(string fileExtension, out CyErr error)
        {
            uint pcchOut = 0;
            error = null;
            // The first call passes a null buffer, so it only writes the required length in
            // characters into pcchOut and returns S_FALSE.
            if (AssocQueryString(AssocF.None, AssocStr.Executable, fileExtension, null, null, ref pcchOut) == S_FALSE)
            {
                // Capacity is taken from pcchOut, which already counts the terminating null.
                StringBuilder pszOut = new StringBuilder((int)pcchOut);
                // The second call fills pszOut; pcchOut carries the capacity in and the written
                // length out.
                if (AssocQueryString(AssocF.None, AssocStr.Executable, fileExtension, null, pszOut, ref pcchOut) == S_OK)
                {
                    // An association can name an executable no longer on disk; such a result falls
                    // through to the error below.
                    if (File.Exists(pszOut.ToString()))
                    {
                        return pszOut.ToString();                        
                    }
                }
            }
            // Reached when no association exists, the second call fails, or the named file is
            // missing.
            error = new CyErr("Unable to find any application associated with {0}", fileExtension);
            return string.Empty;
        }

        /// <summary>
        /// True when pointers are 8 bytes, that is, when the current process runs as 64-bit.
        /// </summary>
        public bool IsOS64bit()
        {
            if (IntPtr.Size == 8) return true;
            else return false;
        }


        /// <summary>
        /// Returns false as soon as any listed executable has a running process, and true when none
        /// does or the list is empty.
        /// </summary>
        public bool CheckIfApplicationRunning(List<string> executables)
        {
            // An empty list counts as nothing running.
            if (executables.Count == 0) return true;
            string appDir = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), ".."));
            foreach (String executable in executables)
            {
                try
                {
                    // The extension is dropped because process names lack it: "tool.exe" is
                    // searched as "tool".
                    string executableName = Path.GetFileNameWithoutExtension(executable);
                    Process[] currentProcs = Process.GetProcessesByName(executableName);
                    foreach (Process proc in currentProcs)
                    {
                        // Case-insensitive comparison of the found process name with the searched
                        // one.
                        if (proc.ProcessName.ToLower() == executableName.ToLower())
                        {
                            // One match is enough; later executables in the list are not checked.
                            return false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failing lookup for one entry is skipped, and the loop moves on to the next
                    // executable.
                    new CyErr(ex);
                }
            }
            return true;
        }

        /// <summary>
        /// Invokes the handler if it has subscribers. The delegate is read while holding eventLock
        /// and called after the lock is released, so a handler that takes eventLock itself does not
        /// block on this thread.
        /// </summary>
        public void RaiseEvent<T>(EventHandler<T> eventToRaise, object sender, T eventArgs, object eventLock) where T : System.EventArgs
        {
            EventHandler<T> threadSafeEventHandle;
            lock (eventLock)
            {
                threadSafeEventHandle = eventToRaise;
            }
            // Null means no subscribers, and raising is then a no-op.
            if (threadSafeEventHandle != null)
            {
                threadSafeEventHandle(sender, eventArgs);
            }
        }

        /// <summary>
        /// Non-generic counterpart of the method above for plain EventHandler events, with the same
        /// lock-then-call order.
        /// </summary>
        public void RaiseEvent(EventHandler eventToRaise, object sender, EventArgs eventArgs, object eventLock)
        {
            EventHandler threadSafeEventHandle;
            lock (eventLock)
            {
                threadSafeEventHandle = eventToRaise;
            }
            if (threadSafeEventHandle != null)
                threadSafeEventHandle(sender, eventArgs);
        }

        /// <summary>
        /// Sets prerquisite.State from the registry. The highest version under the product's own
        /// key is compared with BrileRaMinVersion, and the highest release version in the same
        /// product group is compared with PrerequisiteMinVersion. An error is returned only when
        /// registry access is denied.
        /// </summary>
        public CyErr CheckBrileRaPrerequisiteStatus(ICyInstProd prerquisite)
        {
            CyErr err = CyErr.Ok;
            Version installed_brilera_version = new Version("0.0.0.0");
            Version min_req_prereqbundle_ver = new Version("0.0.0.0");

            RegistryKey cykey = null;
            RegistryKey subkey = null;

            // Set first so that every early return below leaves NOT_INSTALLED unless the checks
            // reach a verdict.
            prerquisite.State = CyPrerequisiteState.NOT_INSTALLED;

            try
            {
                // Only a SecurityException becomes an error; any other failure is reported as not
                // installed with CyErr.Ok.
                cykey = CyReghandler.GetCyReghandler().GetLiveUpdateKey(out err, false);
            }
            catch (SecurityException)
            {
                return new CyErr("Cannot access Galdenia Registry");
            }
            catch
            {
                prerquisite.State = CyPrerequisiteState.NOT_INSTALLED;
                return CyErr.Ok;
            }

            try
            {
                // Opens "<product root key>\<ProductName>" under HKLM; a null root key makes
                // ToString throw the NullReferenceException handled below.
                subkey = Registry.LocalMachine.OpenSubKey(Path.Combine(CyReghandler.GetCyReghandler().GetGaldeniaRegKey(out err).ToString(),
                    prerquisite.ProductName));
            }
            catch (SecurityException)
            {
                return new CyErr("Cannot access Galdenia Registry");
            }
            catch (NullReferenceException)
            {
                prerquisite.State = CyPrerequisiteState.NOT_INSTALLED;
                return CyErr.Ok;
            }
            // A product that was never installed has no key: it stays NOT_INSTALLED.
            if (subkey == null)
            {
                return CyErr.Ok;
            }
            // Keeps the highest version among the subkey names, so subkeys "1.0", "2.1" and "1.5"
            // give 2.1. Each name must parse as a Version, because this loop is outside the try
            // blocks.
            foreach (String valueName in subkey.GetSubKeyNames())
            {
                if (installed_brilera_version.CompareTo(new Version(valueName)) < 0)
                {
                    installed_brilera_version = new Version(valueName);
                }
            }
            // Closed before the variable is reused for the product-group scan.
            subkey.Close();

            try
            {
                // Scans every product under the live-update key and keeps the highest
                // releaseversion among those whose productgroupid equals the prerequisite's group.
                foreach (string subKeyName in cykey.GetSubKeyNames())
                {
                    subkey = Registry.LocalMachine.OpenSubKey(Path.Combine(cykey.ToString(), subKeyName));

                    // A product key without productgroupid makes ToString throw, and the catch at
                    // the end then reports NOT_INSTALLED.
                    if (subkey.GetValue(m_regGroupID).ToString() == prerquisite.ProductGroupID)
                    {
                        // Products in the group without a releaseversion value are skipped rather
                        // than counted as 0.
                        if (subkey.GetValue(m_releaseID) != null &&
                            min_req_prereqbundle_ver.CompareTo(new Version(subkey.GetValue(m_releaseID).ToString())) < 0)
                            min_req_prereqbundle_ver = new Version(subkey.GetValue(m_releaseID).ToString());
                    }
                    subkey.Close();
                }
                // The product's own version is checked first, so when both minimums are unmet the
                // state is UPDATE_REQUIRED, not UPDATE_ONLY_PRODUCT.
                if (prerquisite.BrileRaMinVersion.CompareTo(installed_brilera_version) > 0)
                {
                    prerquisite.State = CyPrerequisiteState.UPDATE_REQUIRED;
                }
                else if (prerquisite.PrerequisiteMinVersion.CompareTo(min_req_prereqbundle_ver) > 0)
                {
                    // Reached when the product's own version is high enough but the group's
                    // highest release is below PrerequisiteMinVersion, for example a minimum of
                    // 2.0 against a group maximum of 1.8.
                    prerquisite.State = CyPrerequisiteState.UPDATE_ONLY_PRODUCT;
                }
                else
                {
                    prerquisite.State = CyPrerequisiteState.INSTALLED;
                }
            }
            catch
            {
                // Any failure in the scan, such as an unparsable releaseversion, reports the
                // prerequisite as not installed rather than returning an error.
                prerquisite.State = CyPrerequisiteState.NOT_INSTALLED;
            }
            return CyErr.Ok;
        }

        /// <summary>
        /// Creates one instance of every type in the loaded assemblies that implements an interface
        /// whose simple Name equals interfaceName, and appends each one to instances. Namespaces
        /// are not compared, so same-named interfaces in different namespaces all match.
        /// </summary>
        public void GetInterface<T>(string interfaceName, ref List<T> instances)
        {
            Type[] typeList = null;
            Assembly[] currentAssemblies = AppDomain.CurrentDomain.GetAssemblies();

            T instance = default(T);

            foreach (Assembly currentAssembly in currentAssemblies)
            {
                // Only assemblies already loaded into the current AppDomain are searched.
                typeList = currentAssembly.GetTypes();

                if (typeList != null && typeList.Length > 0)
                {
                    foreach (Type type in typeList)
                    {
                        Type[] interfaces = type.GetInterfaces();
                        foreach (Type inf in interfaces)
                        {
                            if (inf.Name == interfaceName)
                            {
                                instance = default(T);
                                try
                                {
                                    // Needs a public parameterless constructor; abstract types,
                                    // types without one, and types not castable to T throw here
                                    // and are skipped.
                                    instance = (T)Activator.CreateInstance(type);
                                }
                                catch (Exception e)
                                {
                                    new CyErr(e);
                                }
                                // Reset just above, so a failed creation cannot add the previous
                                // type's instance a second time.
                                if (instance != null)
                                    instances.Add(instance);
                            }
                        }
                    }
                }
            }
        }

        public Version AssemblyFileVersion
        {
            get
            {
                object[] assemblyAttributes = Assembly.GetEntryAssembly().GetCustomAttributes(
                    typeof(AssemblyInformationalVersionAttribute),
                    false);

                // No informational-version attribute on the entry assembly gives 0.0.0.0.
                if (assemblyAttributes.Length == 0)
                    return new Version(0, 0, 0, 0);

                AssemblyInformationalVersionAttribute assemblyVersion = (AssemblyInformationalVersionAttribute)assemblyAttributes[0];

                return new Version(assemblyVersion.InformationalVersion);

            }
        }

        /// <summary>
        /// Starts the uninstaller registered for guid without waiting for it, then ends this
        /// process with code 0 whether or not the start succeeded.
        /// </summary>
        public void UnInstallProductCompletly(String guid)
        {
            try
            {
                // The registered uninstall command line, expected to begin with a quoted program
                // path.
                string command_line = CyReghandler.GetCyReghandler().GetUninstallationCommandLine(guid);
                char[] seperator = new char[] { '"' };
                // Splitting on double quotes turns "C:\Tools\setup.exe" /x id (program path in
                // quotes) into an empty part, C:\Tools\setup.exe and " /x id", so index 1 is the
                // program and index 2 its arguments. A line without a quoted path gives too few
                // parts and the catch runs.
                string[] executable_params = command_line.Split(seperator);
                ProcessStartInfo uninstProc = new ProcessStartInfo();
                uninstProc.FileName = executable_params[1];
                uninstProc.Arguments = executable_params[2];
                Process.Start(uninstProc);
            }
            catch
            {
                // On failure a message box is shown, and control still reaches the Exit below.
                System.Windows.Forms.MessageBox.Show("Uninstallation Failed. Please use add/remove programs to un-install completely");
            }
            // Runs after both the success and the failure path, so callers never get control back.
            Environment.Exit(0);
        }

        /// <summary>
        /// Runs the data migration for each known ID in prereqId ("0", "1", "2" and "41"), in this
        /// fixed order whatever the list order. The called methods' results are not checked, and
        /// CyErr.Ok is always returned.
        /// </summary>
        public CyErr UpdatePrerequisiteFormat(List<String> prereqId)
        {

            if (prereqId.Contains("0"))
            {
                UpdateProgrammerDataFromCreator();
            }

            if (prereqId.Contains("1"))
            {
                UpdateCreatorDataFromKit();
            }

            if (prereqId.Contains("2"))
            {
                UpdateDesignerDataFromKit();
            }

            if (prereqId.Contains("41"))
            {
                UpdateSCDFromKit();
            }

            return CyErr.Ok;
        }


        /// <summary>
        /// Converts an older install-data file beside the executable into the settings file named
        /// by BrileRaSettingsMgr.INSTDATA_FILE. It only runs when the new file is absent and the
        /// old one is present.
        /// </summary>
        public CyErr UpdateDataFormat()
        {
            string pscInsdata = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath),
                                        "instdata.dat");
            string instData = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), BrileRaSettingsMgr.INSTDATA_FILE);
            // The new file's existence marks the migration as done: once it exists, this method
            // does nothing.
            if (!File.Exists(instData))
            {
                if (File.Exists(pscInsdata))
                {
                    // ReleaseID 0 means no usable release; then no settings are written, yet the
                    // old file is still deleted below.
                    Galdenia.Installerlibs.CyInstalledRelease cyRelease = Galdenia.Installerlibs.CyInstalledRelease.Create();

                    if (cyRelease.ReleaseID != 0)
                    {
                        BrileRaSettings cyinstSettings = new BrileRaSettings();

                        CyRegPackageData pkgdata = null;

                        cyinstSettings.ReleaseID = cyRelease.ReleaseID;
                        cyinstSettings.ReleaseDate = cyRelease.ReleaseDate;
                        // DisplayName follows BrileRaCommonData.ProductID; "1" and "9" share a
                        // name, and IDs not listed leave DisplayName at whatever BrileRaSettings
                        // holds after construction.
                        switch (BrileRaCommonData.ProductID)
                        {
                            case "0":
                                cyinstSettings.DisplayName = "PSoC Programmer";
                                break;
                            case "1":
                            case "9":
                                cyinstSettings.DisplayName = "PSoC Creator";
                                break;
                            case "2":
                                cyinstSettings.DisplayName = "PSoC Designer 5.1";
                                break;
                            case "4":
                                cyinstSettings.DisplayName = "PSoC 3 FirstTouch Starter Kit";
                                break;
                            case "10":
                                cyinstSettings.DisplayName = "PSoC 3 Voltmeter Demo Kit";
                                break;
                            case "11":
                                cyinstSettings.DisplayName = "PSoC 5 FirstTouch Starter Kit";
                                break;
                            case "12":
                                cyinstSettings.DisplayName = "PSoC Development Kit CY8C55";
                                break;
                            case "13":
                                cyinstSettings.DisplayName = "PSoC Development Kit";
                                break;
                            case "26":
                                cyinstSettings.DisplayName = "TrueTouch";
                                break;
                            case "28":
                                cyinstSettings.DisplayName = "TrueTouch SDK";
                                break;
                            case "41":
                                cyinstSettings.DisplayName = "Sense And Control Dashboard";
                                break;
                            case "56":
                                cyinstSettings.DisplayName = "PSoC LCD Segment Drive EBK";
                                break;
                        }

                        // Each release-list entry becomes one CyRegPackageData; only the entry's
                        // value is used, not its key.
                        foreach (KeyValuePair<string, Galdenia.Installerlibs.CyReleasePackage> package in cyRelease.ReleaseList)
                        {
                            // The package name gives its index within the product, and index plus
                            // product ID give the MSI file name.
                            int packageID = LookUpPackageID(package.Value.PackageName);
                            string msiName = LookUpPackageById(packageID, BrileRaCommonData.ProductID,
                                package.Value);
                            pkgdata = new CyRegPackageData(packageID.ToString(),
                                package.Value.PackageName,
                                package.Value.PackageGuid,
                                msiName,
                                package.Value.PackageVersion);
                            if (pkgdata != null)
                            {
                                cyinstSettings.AddPackage(pkgdata);
                                // Serialized after every added package, so the file is rewritten
                                // on each pass and the last write holds all packages.
                                BrileRaSettings.Serialize(cyinstSettings, instData);
                            }
                        }
                    }
                    // Deleting the old file is what keeps this migration from running again.
                    File.Delete(pscInsdata);
                }

            }
            return CyErr.Ok;

        }

        /// <summary>
        /// Picks the MSI lookup for the product by productID, and that lookup then uses packageID
        /// and the package version. Product IDs without a case here, such as "4" and "9", yield an
        /// empty name.
        /// </summary>
        private string LookUpPackageById(int packageID, string productID, Galdenia.Installerlibs.CyReleasePackage package)
        {
            string msiname = string.Empty;

            // productID picks the per-product helper; everything else is decided inside that
            // helper.
            switch (productID)
            {
                case "0":
                    msiname = GetProgrammerMsi(packageID, package);
                    break;
                case "1":
                    msiname = GetCreatorMsi(packageID, package);
                    break;
                case "2":
                    msiname = GetDesignerMsi(package);
                    break;
                case "10":
                    msiname = GetPSoC3VoltmeterDemoKitMsi(package);
                    break;
                case "11":
                    msiname = GetPSoC5FTKMsi(package);
                    break;
                case "12":
                    msiname = GetPSoCDVKCY8C55Msi(package);
                    break;
                case "13":
                    msiname = GetPSoCDVKMsi(package);
                    break;
                case "26":
                    msiname = GetTTMsi(package);
                    break;
                case "28":
                    msiname = GetTTSDKMsi(packageID, package);
                    break;
                case "41":
                    msiname = GetSCDMsi(package);
                    break;
                case "56":
                    msiname = GetLCDSegmentDriveEBKMsi(package);
                    break;
            }


            return msiname;
        }

        /// <summary>
        /// Returns one fixed file name for every package of product "41"; the package argument is
        /// not used.
        /// </summary>
        private string GetSCDMsi(Galdenia.Installerlibs.CyReleasePackage package)
        {
            string msi = "SCD20Setup.msi";
            return msi;
        }

        /// <summary>
        /// Package 0 is looked up by version, packages 1 to 4 each have one fixed file name, and
        /// any other index gives an empty string.
        /// </summary>
        private string GetProgrammerMsi(int packageID, Galdenia.Installerlibs.CyReleasePackage package)
        {
            switch (packageID)
            {
                case 0:
                    {
                        return DoProgrammerVersionLookUp(package);
                    }
                case 1:
                    {
                        return "ClockProgrammer1.3.0.813.msi";
                    }
                case 2:
                    {
                        return "USBBootloader.813.msi";
                    }
                case 3:
                    {
                        return "BridgeControlPanel1.2.0.813.msi";
                    }
                case 4:
                    {
                        return "ExampleCode.813.msi";
                    }
                default:
                    return String.Empty;
            }
        }

        /// <summary>
        /// Each of the five package indexes has its own version table; unknown indexes give an
        /// empty string.
        /// </summary>
        private string GetCreatorMsi(int packageID, Galdenia.Installerlibs.CyReleasePackage package)
        {
            switch (packageID)
            {
                case 0:
                    {

                        return DoCreatorCoreVersionLookUp(package);

                    }
                case 1:
                    {
                        return DoGNUCSVersionLookUp(package);
                    }
                case 2:
                    {
                        return DoDebuggerVersionLookUp(package);
                    }
                case 3:
                    {
                        return DoComponentCatalogVersionLookUp(package);
                    }
                case 4:
                    {
                        return DoReleaseDocsVersionLookUp(package);
                    }
                default:
                    {
                        return String.Empty;
                    }
            }

        }

        /// <summary>
        /// Exact string match on PackageVersion; a version not in the table, even a newer one,
        /// yields an empty name. The next three tables accept the same set of versions.
        /// </summary>
        private string DoCreatorCoreVersionLookUp(Galdenia.Installerlibs.CyReleasePackage package)
        {
            switch (package.PackageVersion)
            {
                case "1.0.0.2664":
                    return "psoccreator_installer.2664.msi";
                case "1.0.0.2667":
                    return "psoccreator_installer.2667.msi";
                case "1.0.0.3021":
                    return "psoccreator_installer.3021.msi";
                case "1.0.0.3031":
                    return "psoccreator_installer.3031.msi";
                case "1.0.0.4248":
                    return "psoccreator_installer.4248.msi";
                case "1.0.0.5307":
                    return "psoccreator_installer.5307.msi";
                case "1.0.0.5311":
                    return "psoccreator_installer.5311.msi";
                case "1.0.0.5810":
                    return "psoccreator_installer.5810.msi";
                case "1.0.0.6049":
                    return "psoccreator_installer.6049.msi";
                default:
                    return string.Empty;
            }
        }

        private string DoGNUCSVersionLookUp(Galdenia.Installerlibs.CyReleasePackage package)
        {
            switch (package.PackageVersion)
            {
                case "1.0.0.2664":
                    return "gnu_cs_cm3_4.2_installer.2664.msi";
                case "1.0.0.2667":
                    return "gnu_cs_cm3_4.2_installer.2667.msi";
                case "1.0.0.3021":
                    return "gnu_cs_cm3_4.2_installer.3021.msi";
                case "1.0.0.3031":
                    return "gnu_cs_cm3_4.2_installer.3031.msi";
                case "1.0.0.4248":
                    return "gnu_cs_cm3_4.2_installer.4248.msi";
                case "1.0.0.5307":
                    return "gnu_cs_cm3_4.2_installer.5307.msi";
                case "1.0.0.5311":
                    return "gnu_cs_cm3_4.2_installer.5311.msi";
                case "1.0.0.5810":
                    return "gnu_cs_cm3_4.2_installer.5810.msi";
                case "1.0.0.6049":
                    return "gnu_cs_cm3_4.2_installer.6049.msi";
                default:
                    return string.Empty;
            }
        }

        private string DoDebuggerVersionLookUp(Galdenia.Installerlibs.CyReleasePackage package)
        {
            switch (package.PackageVersion)
            {
                case "1.0.0.2664":
                    return "gnu_cs_c8051_1.0_installer.2664.msi";
                case "1.0.0.2667":
                    return "gnu_cs_c8051_1.0_installer.2667.msi";
                case "1.0.0.3021":
                    return "gnu_cs_c8051_1.0_installer.3021.msi";
                case "1.0.0.3031":
                    return "gnu_cs_c8051_1.0_installer.3031.msi";
                case "1.0.0.4248":
                    return "gnu_cs_c8051_1.0_installer.4248.msi";
                case "1.0.0.5307":
                    return "gnu_cs_c8051_1.0_installer.5307.msi";
                case "1.0.0.5311":
                    return "gnu_cs_c8051_1.0_installer.5311.msi";
                case "1.0.0.5810":
                    return "gnu_cs_c8051_1.0_installer.5810.msi";
                case "1.0.0.6049":
                    return "gnu_cs_c8051_1.0_installer.6049.msi";
                default:
                    return string.Empty;
            }
        }

        private string DoComponentCatalogVersionLookUp(Galdenia.Installerlibs.CyReleasePackage package)
        {
            switch (package.PackageVersion)
            {
                case "1.0.0.2664":
                    return "psoccreator_component_library_installer.2664.msi";
                case "1.0.0.2667":
                    return "psoccreator_component_library_installer.2667.msi";
                case "1.0.0.3021":
                    return "psoccreator_component_library_installer.3021.msi";
                case "1.0.0.3031":
                    return "psoccreator_component_library_installer.3031.msi";
                case "1.0.0.4248":
                    return "psoccreator_component_library_installer.4248.msi";
                case "1.0.0.5307":
                    return "psoccreator_component_library_installer.5307.msi";
                case "1.0.0.5311":
                    return "psoccreator_component_library_installer.5311.msi";
                case "1.0.0.5810":
                    return "psoccreator_component_library_installer.5810.msi";
                case "1.0.0.6049":
                    return "psoccreator_component_library_installer.6049.msi";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Only two versions are known; the switch has no default, so any other version falls
        /// through to the empty return after it.
        /// </summary>
        private string DoReleaseDocsVersionLookUp(Galdenia.Installerlibs.CyReleasePackage package)
        {
            switch (package.PackageVersion)
            {
                case "1.0.0.5811":
                    return "release_notes_installer.5811.msi";
                case "1.0.0.6050":
                    return "release_notes_installer.6050.msi";
            }
            return string.Empty;
        }
        /// <summary>
        /// Version table for package 0 of product "0", reached through GetProgrammerMsi.
        /// </summary>
        private string DoProgrammerVersionLookUp(Galdenia.Installerlibs.CyReleasePackage package)
        {
            switch (package.PackageVersion)
            {
                case "3.10.0.332":
                    return "PSoCProgrammer3.10.0.332.msi";
                case "3.10.0.440":
                    return "PSoCProgrammer3.10.0.440.msi";
                case "3.10.0.465":
                    return "PSoCProgrammer3.10.0.465.msi";
                case "3.10.0.469":
                    return "PSoCProgrammer3.10.0.469.msi";
                case "3.10.0.519":
                    return "PSoCProgrammer3.10.0.519.msi";
                case "3.10.1.616":
                    return "PSoCProgrammer3.10.1.616.msi";
                case "3.11.0.724":
                    return "PSoCProgrammer3.11.0.724.msi";
                case "3.12.0.813":
                    return "PSoCProgrammer3.12.0.813.msi";
                default:
                    return String.Empty;
            }
        }

        /// <summary>
        /// Version table for package index 1 of product "28", reached through GetTTSDKMsi.
        /// </summary>
        private string DoTTSDKVersionCheck(Galdenia.Installerlibs.CyReleasePackage package)
        {
            switch (package.PackageVersion)
            {
                case "0.2.1657.0":
                    return "TrueTouchStandardProducts0.2.1657.0.msi";
                case "2.0.1667.0":
                    return "TrueTouchStandardProducts2.0.1667.0.msi";
                case "3.0.3021.0":
                    return "TrueTouchStandardProducts3.0.3021.0.msi";
                case "4.0.3119.0":
                    return "TrueTouchStandardProducts4.0.3119.0.msi";
                default:
                    return String.Empty;
            }
        }

    


        /// <summary>
        /// Only version "1.0.0.1309" maps to the first constant; every other version, unknown ones
        /// included, gets DESIGNER_MSI_BETA2.
        /// </summary>
        private string GetDesignerMsi(Galdenia.Installerlibs.CyReleasePackage package)
        {
            if (package.PackageVersion == "1.0.0.1309")
                return DESIGNER_MSI_BETA1;
            else
                return DESIGNER_MSI_BETA2;
        }
        
        /// <summary>
        /// Version table for product "26", also reused for package 0 of product "28".
        /// </summary>
        private string GetTTMsi(Galdenia.Installerlibs.CyReleasePackage package)
        {
            switch (package.PackageVersion)
            {
                case "1.1.1657.0":
                    return "TrueTouch1.1.1657.0.msi";
                case "1.1.1667.0":
                    return "TrueTouch1.1.1667.0.msi";
                case "3.0.3021.0":
                    return "TrueTouch3.0.3021.0.msi";
                case "4.0.3119.0":
                    return "TrueTouch4.0.3119.0.msi";
                default:
                    return String.Empty;
            }
        }

        /// <summary>
        /// Package 0 uses the same table as product "26", package 1 uses DoTTSDKVersionCheck, and
        /// other indexes give an empty string.
        /// </summary>
        private string GetTTSDKMsi(int packageId, Galdenia.Installerlibs.CyReleasePackage package)
        {
            switch (packageId)
            {
                case 0:
                    return GetTTMsi(package);
                case 1:
                    return DoTTSDKVersionCheck(package);
                default:
                    return String.Empty;
            }
        }

        /// <summary>
        /// Single-installer kits return one fixed name and ignore the package.
        /// </summary>
        private string GetPSoC3VoltmeterDemoKitMsi(Galdenia.Installerlibs.CyReleasePackage package)
        {
            return "CY8CKIT-007.msi";
        }

        private string GetPSoC5FTKMsi(Galdenia.Installerlibs.CyReleasePackage package)
        {
            return "PSoC 5 FirstTouch Starter Kit.msi";
        }

        private string GetPSoCDVKCY8C55Msi(Galdenia.Installerlibs.CyReleasePackage package)
        {
            return "CY8CKIT-010_Installer.msi";
        }

        private string GetPSoCDVKMsi(Galdenia.Installerlibs.CyReleasePackage package)
        {
            return "CY8CKIT-001_Installer.msi";
        }

        private string GetLCDSegmentDriveEBKMsi(Galdenia.Installerlibs.CyReleasePackage package)
        {
            return "PSoC LCD Segment Drive EBK.msi";
        }

        /// <summary>
        /// Maps a release-list package name to its index within its product. Indexes repeat across
        /// products, so a result only has meaning together with the product ID given to
        /// LookUpPackageById.
        /// </summary>
        private int LookUpPackageID(string p)
        {
            switch (p)
            {
                //PSCC
                case "PSoC Creator Core":
                    return 0;
                case "GNU CS":
                    return 1;
                case "GNU CS 8051 Debugger":
                    return 2;
                case "Galdenia Component Catalog":
                    return 3;
                case "PSoC Creator Release Docs":
                    return 4;


                //Programmer
                case "PSoC Programmer 3.10":
                case "PSoC Programmer 3.11":
                    // Two names share index 0, so both resolve through DoProgrammerVersionLookUp.
                    return 0;
                case "Clock Programmer":
                    return 1;
                case "USB Bootloader":
                    return 2;
                case "Bridge Control Panel":
                    return 3;
                case "Example Code":
                    return 4;

                //PSC
                case "PSoC 3 FirstTouch Starter Kit":
                case "PSoC Designer 5.1":
                case "PSoC 3 Voltmeter Demo Kit":
                case "PSoC 5 FirstTouch Starter Kit":
                case "PSoC Development Kit CY8C55":
                case "PSoC Development Kit":
                case "TrueTouch":
                case "Sense And Control Dashboard":
                case "PSoC LCD Segment Drive EBK":
                    // Every single-package product, and the first package of product "28", is
                    // index 0.
                    return 0;

                case "TrueTouch Standard Products":
                    return 1;

                default:
                    // Names not listed also return 1, the same index as the second package in
                    // several groups.
                    return 1;
            }
        }

        /// <summary>
        /// Migrates the install-data file of the installation registered under the given key into
        /// the settings file, always resolving its packages as product "0". Returns "Error" when
        /// the registration lacks installerpath, a CyErr built from the exception on failure, and
        /// Ok otherwise, including when nothing is registered.
        /// </summary>
        public CyErr UpdateProgrammerDataFromCreator()
        {
            try
            {
                // The argument picks the registered installation; a null map means none is
                // registered, and the method goes straight to the directory reset.
                Dictionary<string, CyRegistryEntry> regMap = CyReghandler.GetCyReghandler().GetInstallationData("DA516B86-CA87-42D0-8959-D8CE5D088E8C");
                String installerPath = string.Empty;
                if (regMap != null)
                {
                    CyRegistryEntry reg = null;
                    // Registration data without installerpath ends the method before the current
                    // directory is touched.
                    if (regMap.TryGetValue("installerpath", out reg))
                    {
                        installerPath = reg.RegistryValue.ToString();
                    }
                    else
                    {
                        return new CyErr("Error");
                    }

                    String curDir = Environment.CurrentDirectory;
                    // change the directory to the installer path so we can use file.exists
                    String strInstDir = Path.GetDirectoryName(installerPath);
                    // Environment.CurrentDirectory is process-wide, so any other code running
                    // meanwhile also sees the installer's folder.
                    Environment.CurrentDirectory = strInstDir;

                    // Only the file-name part of INSTALL_DATA_FILE is kept, and it is looked for
                    // in the installer's folder.
                    string installdatafile = Path.Combine(strInstDir,
                                                Path.GetFileName(Galdenia.Installerlibs.CyInstalledRelease.INSTALL_DATA_FILE));
                    if (File.Exists(installdatafile))
                    {
                        Galdenia.Installerlibs.CyInstalledRelease cyRelease =
                            Galdenia.Installerlibs.CyInstalledRelease.Create(installdatafile);

                        // ReleaseID 0 means no release data; nothing is written, but the file is
                        // still deleted below.
                        if (cyRelease.ReleaseID != 0)
                        {
                            BrileRaSettings cyinstSettings = new BrileRaSettings();
                            CyRegPackageData pkgdata = null;

                            foreach (KeyValuePair<string, Galdenia.Installerlibs.CyReleasePackage> package in cyRelease.ReleaseList)
                            {
                                int packageID = LookUpPackageID(package.Value.PackageName);
                                // Product ID "0" is fixed here rather than taken from
                                // BrileRaCommonData.ProductID.
                                string msiName = LookUpPackageById(packageID, "0",
                                    package.Value);
                                pkgdata = new CyRegPackageData(packageID.ToString(),
                                    package.Value.PackageName,
                                    package.Value.PackageGuid,
                                    msiName,
                                    package.Value.PackageVersion);
                                if (pkgdata != null)
                                {
                                    cyinstSettings.AddPackage(pkgdata);
                                    // INSTDATA_FILE is passed as given, so a relative name
                                    // resolves against the current directory, which is the
                                    // installer's folder at this point.
                                    BrileRaSettings.Serialize(cyinstSettings, BrileRaSettingsMgr.INSTDATA_FILE);
                                }
                            }
                        }
                        // Deleting the source file stops the same migration from running twice.
                        File.Delete(installdatafile);
                    }
                }
                // reset the current directory to the path where PSoCInstaller.exe resides 
                Environment.CurrentDirectory = Path.GetDirectoryName(Application.ExecutablePath);
            }
            catch (Exception ex)
            {
                // Failures come back as a CyErr built from the exception instead of being thrown.
                return new CyErr(ex);
            }
            return CyErr.Ok;
        }

        

        /// <summary>
        /// Same migration as UpdateProgrammerDataFromCreator, for the installation registered under
        /// this method's key, with packages resolved as product "41".
        /// </summary>
        public CyErr UpdateSCDFromKit()
        {
            try
            {
                Dictionary<string, CyRegistryEntry> regMap = CyReghandler.GetCyReghandler().GetInstallationData("7a60ad82-a1b2-4bbc-874e-d3cefd506b33");
                String installerPath = string.Empty;
                if (regMap != null)
                {
                    CyRegistryEntry reg = null;
                    if (regMap.TryGetValue("installerpath", out reg))
                    {
                        installerPath = reg.RegistryValue.ToString();
                    }
                    else
                    {
                        return new CyErr("Error");
                    }

                    String curDir = Environment.CurrentDirectory;
                    // change the directory to the installer path so we can use file.exists
                    String strInstDir = Path.GetDirectoryName(installerPath);
                    Environment.CurrentDirectory = strInstDir;

                    string installdatafile = Path.Combine(strInstDir,
                                                Path.GetFileName(Galdenia.Installerlibs.CyInstalledRelease.INSTALL_DATA_FILE));
                    if (File.Exists(installdatafile))
                    {
                        Galdenia.Installerlibs.CyInstalledRelease cyRelease =
                            Galdenia.Installerlibs.CyInstalledRelease.Create(installdatafile);

                        if (cyRelease.ReleaseID != 0)
                        {
                            BrileRaSettings cyinstSettings = new BrileRaSettings();
                            CyRegPackageData pkgdata = null;

                            foreach (KeyValuePair<string, Galdenia.Installerlibs.CyReleasePackage> package in cyRelease.ReleaseList)
                            {
                                int packageID = LookUpPackageID(package.Value.PackageName);
                                // Product "41" resolves every package to the single fixed name
                                // from GetSCDMsi.
                                string msiName = LookUpPackageById(packageID, "41",
                                    package.Value);
                                pkgdata = new CyRegPackageData(packageID.ToString(),
                                    package.Value.PackageName,
                                    package.Value.PackageGuid,
                                    msiName,
                                    package.Value.PackageVersion);
                                if (pkgdata != null)
                                {
                                    cyinstSettings.AddPackage(pkgdata);
                                    BrileRaSettings.Serialize(cyinstSettings, BrileRaSettingsMgr.INSTDATA_FILE);
                                }
                            }
                        }
                        File.Delete(installdatafile);
                    }
                }
                // reset the current directory to the path where PSoCInstaller.exe resides 
                Environment.CurrentDirectory = Path.GetDirectoryName(Application.ExecutablePath);
            }
            catch (Exception ex)
            {
                return new CyErr(ex);
            }
            return CyErr.Ok;
        }



        /// <summary>
        /// Same migration for the key read here, with packages resolved as product "1", so names go
        /// through the five version tables behind GetCreatorMsi.
        /// </summary>
        public CyErr UpdateCreatorDataFromKit()
        {
            try
            {
                Dictionary<string, CyRegistryEntry> regMap = CyReghandler.GetCyReghandler().GetInstallationData("78D63247-F787-4B12-ABBB-D61BA7E98B21");
                String installerPath = string.Empty;
                if (regMap != null)
                {
                    CyRegistryEntry reg = null;
                    if (regMap.TryGetValue("installerpath", out reg))
                    {
                        installerPath = reg.RegistryValue.ToString();
                    }
                    else
                    {
                        return new CyErr("Error");
                    }

                    String curDir = Environment.CurrentDirectory;
                    // change the directory to the installer path so we can use file.exists
                    String strInstDir = Path.GetDirectoryName(installerPath);
                    Environment.CurrentDirectory = strInstDir;

                    string installdatafile = Path.Combine(strInstDir,
                                                Path.GetFileName(Galdenia.Installerlibs.CyInstalledRelease.INSTALL_DATA_FILE));
                    if (File.Exists(installdatafile))
                    {
                        Galdenia.Installerlibs.CyInstalledRelease cyRelease =
                            Galdenia.Installerlibs.CyInstalledRelease.Create(installdatafile);

                        if (cyRelease.ReleaseID != 0)
                        {
                            BrileRaSettings cyinstSettings = new BrileRaSettings();
                            CyRegPackageData pkgdata = null;

                            foreach (KeyValuePair<string, Galdenia.Installerlibs.CyReleasePackage> package in cyRelease.ReleaseList)
                            {
                                int packageID = LookUpPackageID(package.Value.PackageName);
                                string msiName = LookUpPackageById(packageID, "1",
                                    package.Value);
                                pkgdata = new CyRegPackageData(packageID.ToString(),
                                    package.Value.PackageName,
                                    package.Value.PackageGuid,
                                    msiName,
                                    package.Value.PackageVersion);
                                if (pkgdata != null)
                                {
                                    cyinstSettings.AddPackage(pkgdata);
                                    BrileRaSettings.Serialize(cyinstSettings, BrileRaSettingsMgr.INSTDATA_FILE);
                                }
                            }
                        }
                        File.Delete(installdatafile);
                    }
                }
                // reset the current directory to the path where PSoCInstaller.exe resides 
                Environment.CurrentDirectory = Path.GetDirectoryName(Application.ExecutablePath);
            }
            catch (Exception ex)
            {
                return new CyErr(ex);
            }
            return CyErr.Ok;
        }

        /// <summary>
        /// Same migration for the key read here, with packages resolved as product "2", whose MSI
        /// name comes from GetDesignerMsi.
        /// </summary>
        public CyErr UpdateDesignerDataFromKit()
        {
            try
            {
                Dictionary<string, CyRegistryEntry> regMap = CyReghandler.GetCyReghandler().GetInstallationData("35A96E2D-9401-4624-8E94-F6336709152D");
                String installerPath = string.Empty;
                if (regMap != null)
                {
                    CyRegistryEntry reg = null;
                    if (regMap.TryGetValue("installerpath", out reg))
                    {
                        installerPath = reg.RegistryValue.ToString();
                    }
                    else
                    {
                        return new CyErr("Error");
                    }

                    String curDir = Environment.CurrentDirectory;
                    // change the directory to the installer path so we can use file.exists
                    String strInstDir = Path.GetDirectoryName(installerPath);
                    Environment.CurrentDirectory = strInstDir;

                    string installdatafile = Path.Combine(strInstDir,
                                                Path.GetFileName(Galdenia.Installerlibs.CyInstalledRelease.INSTALL_DATA_FILE));
                    if (File.Exists(installdatafile))
                    {
                        Galdenia.Installerlibs.CyInstalledRelease cyRelease =
                            Galdenia.Installerlibs.CyInstalledRelease.Create(installdatafile);

                        if (cyRelease.ReleaseID != 0)
                        {
                            BrileRaSettings cyinstSettings = new BrileRaSettings();
                            CyRegPackageData pkgdata = null;

                            foreach (KeyValuePair<string, Galdenia.Installerlibs.CyReleasePackage> package in cyRelease.ReleaseList)
                            {
                                int packageID = LookUpPackageID(package.Value.PackageName);
                                string msiName = LookUpPackageById(packageID, "2",
                                    package.Value);
                                pkgdata = new CyRegPackageData(packageID.ToString(),
                                    package.Value.PackageName,
                                    package.Value.PackageGuid,
                                    msiName,
                                    package.Value.PackageVersion);
                                if (pkgdata != null)
                                {
                                    cyinstSettings.AddPackage(pkgdata);
                                    BrileRaSettings.Serialize(cyinstSettings, BrileRaSettingsMgr.INSTDATA_FILE);
                                }
                            }
                        }
                        File.Delete(installdatafile);
                    }
                }
                // reset the current directory to the path where PSoCInstaller.exe resides 
                Environment.CurrentDirectory = Path.GetDirectoryName(Application.ExecutablePath);
            }
            catch (Exception ex)
            {
                return new CyErr(ex);
            }
            return CyErr.Ok;
        }

        /// <summary>
        /// Creates TOOLS.INI from the _TOOLS.INI template in a tools folder under the application
        /// root, and rewrites its PATH= lines to point at that folder's toolsData subfolder. When
        /// TOOLS.INI already exists nothing is copied, and delete true removes it; otherwise delete
        /// has no effect. Returns false only when copying fails.
        /// </summary>
        public static bool HandleCreatorToolsIni(bool delete)
        {
            string x86Path = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            string x64Path = Environment.GetEnvironmentVariable("ProgramFiles");
            string toolsIni = "TOOLS.INI";
            string toolsIni_ = "_TOOLS.INI";
            string toolsPath = @"PSoC Creator\import\keil\pk51\8.16";
            string toolsData = "C51";
            string appDir = string.Empty;

            const string PATH_STR = "PATH=";

           
            try
            {
                // Two GetDirectoryName calls step from the executable to the folder above its
                // folder, so "...\App\bin\setup.exe" gives "...\App".
                appDir = Path.GetDirectoryName(Path.GetDirectoryName(Application.ExecutablePath));

                // True for a 64-bit process, or for a 32-bit process under WOW64, where
                // PROCESSOR_ARCHITEW6432 is set.
                if (IntPtr.Size == 8 || !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432")))
                {
                    // The x86 test must come first, because the ProgramFiles(x86) path begins with
                    // the plain ProgramFiles path and the second test alone would match it too.
                    if (appDir.Contains(x86Path)) 
                        appDir = Path.GetDirectoryName(Path.GetDirectoryName(Application.ExecutablePath));
                    // .NET framework only passes the ProgramFiles folder to x86 installations.
                    else if (appDir.Contains(x64Path)) appDir = appDir.Replace(x64Path, x86Path);
                }
            }
            catch (Exception)
            {
            }

            // The tools folder lies under the resolved application root; if that lookup failed,
            // appDir is empty and these paths become relative.
            string toolsIni_Source = Path.Combine(appDir, toolsPath);

            string toolsIni_Src = Path.Combine(toolsIni_Source, toolsIni_);
            string toolsIni_Dest = Path.Combine(toolsIni_Source, toolsIni);

            if (File.Exists(toolsIni_Dest))
            {
                if (delete)
                {
                    try
                    {
                        File.Delete(toolsIni_Dest);
                    }
                    catch
                    {
                    }
                }
                // Returns true for an existing file whether or not it was deleted, since deletion
                // errors are ignored.
                return true;
            }

            // With neither file present, the method does nothing and returns true.
            if (File.Exists(toolsIni_Src))
            {
                try
                {
                    try
                    {
                        // Creates or truncates the destination first; the StreamWriter below opens
                        // the same path for writing.
                        FileStream temp = File.Create(toolsIni_Dest);
                        temp.Close();
                    }
                    catch (Exception)
                    {
                    }
                    StreamReader sr = new StreamReader(toolsIni_Src);
                    StreamWriter sw = new StreamWriter(toolsIni_Dest);

                    string sWriteString = String.Empty;

                    while (!sr.EndOfStream)
                    {
                        sWriteString = sr.ReadLine();
                        if (sWriteString.StartsWith(PATH_STR))
                        {
                            // A template line starting with PATH= becomes PATH= followed by the
                            // quoted full path of toolsData under the tools folder; all other
                            // lines are copied unchanged.
                            sWriteString = string.Format("{0}\"{1}\"", PATH_STR, Path.Combine(toolsIni_Source, toolsData));
                        }
                        sw.WriteLine(sWriteString);

                    }
                    sr.Close();
                    sw.Close();
                }
                catch (Exception)
                {
                    // Any read or write error during the copy reports failure.
                    return false;
                }

            }

            // Reached after a successful copy or when no template exists.
            return true;
        }

        /// <summary>
        /// Runs the optimization batch script from the application's scripts folder with INSTALL or
        /// UNINSTALL plus the runtime directory, waits for it to finish, and returns true. A
        /// missing script is skipped, and the script's exit code does not change the result.
        /// </summary>
        public static bool NGenScript(bool uninstall)
        {
            string appDir = string.Empty;
            string optScriptName = "optimize_setup.bat";
            string appRelPath = @"PSoC Creator\scripts";
            string arg;

            // Perf optimizations
            string CORROOT_PATH = System.Runtime.InteropServices.RuntimeEnvironment.GetRuntimeDirectory();

            try
            {
                // The application root is the folder above the executable's folder, as in
                // HandleCreatorToolsIni.
                appDir = Path.GetDirectoryName(Path.GetDirectoryName(Application.ExecutablePath));
            }
            catch (Exception)
            {
            }

            String fileToRun = Path.Combine(appDir, appRelPath);
            String fileName = Path.Combine(fileToRun, optScriptName);
            if (File.Exists(fileName))
            {
                ProcessStartInfo psi = new ProcessStartInfo();

                // Both branches set the same hidden-window options; only the first argument
                // differs, followed by the runtime directory path.
                if (uninstall == false)
                {
                    arg = string.Format("{0} {1}", "INSTALL", CORROOT_PATH);

                    psi.Arguments = arg;
                    psi.FileName = fileName;
                    psi.WindowStyle = ProcessWindowStyle.Hidden;
                    psi.CreateNoWindow = true;
                    // The progress bar shows an indeterminate marquee while the script runs, and
                    // WaitForExit blocks the calling thread until the script ends.
                    CyCoreProgressMgr.GetProgressMgr().Reset();
                    CyCoreProgressMgr.GetProgressMgr().SetMarquee(true);
                    Process proc = Process.Start(psi);
                    proc.WaitForExit();
                    Int32 ipRetVal = proc.ExitCode;
                    CyCoreProgressMgr.GetProgressMgr().SetMarquee(false);
                    return true;
                }
                else
                {
                    arg = string.Format("{0} {1}", "UNINSTALL", CORROOT_PATH);

                    psi.Arguments = arg;
                    psi.FileName = fileName;
                    psi.WindowStyle = ProcessWindowStyle.Hidden;
                    psi.CreateNoWindow = true;
                    CyCoreProgressMgr.GetProgressMgr().Reset();
                    CyCoreProgressMgr.GetProgressMgr().SetMarquee(true);
                    Process proc = Process.Start(psi);
                    proc.WaitForExit();
                    Int32 ipRetVal = proc.ExitCode;
                    CyCoreProgressMgr.GetProgressMgr().SetMarquee(false);
                    return true;
                }
            }
            // No script means no work, and that is still reported as success.
            return true;
        }

        /// <summary>
        /// Rebuilds uninstallList in the order of orderPackID: IDs with no package are skipped, and
        /// packages whose ID is not listed are dropped. Example: packages with IDs "3", "1", "7"
        /// and the order "1", "3", "5" leave the packages with "1" then "3".
        /// </summary>
        public static CyErr HandleUninstallSequence(ref List<CyRegPackageData> uninstallList, List<string> orderPackID)
        {
            Dictionary<string, CyRegPackageData> orderPackages = new Dictionary<string, CyRegPackageData>();
            try
            {
                CyRegPackageData temp;
                foreach (string id in orderPackID)
                {
                    // Find returns the first package with the ID, so if several packages share an
                    // ID only the first is kept.
                    temp = uninstallList.Find(delegate(CyRegPackageData p) { return p.PackageID == id; });
                    if (temp != null)
                        orderPackages.Add(id, temp);
                }

                // Runs only after the dictionary is complete; a duplicate ID in orderPackID makes
                // Add throw first, and the list then stays as it was.
                uninstallList.Clear();
                uninstallList.AddRange(orderPackages.Values);
            }
            catch (Exception ex)
            {
                // The error is built but not returned; the method reports success either way.
                new CyErr(ex.Message);
            }
            return CyErr.OK;
        }

        public static string FixUri(string baseUri)
        {
            string uriPath = baseUri.Replace('\\', '/');
            uriPath = uriPath.Replace("http:/", "http://");
            // "https:/" needs its own replacement because "http:/" does not occur inside it.
            uriPath = uriPath.Replace("https:/", "https://");
            return uriPath;
        }
    }
}
