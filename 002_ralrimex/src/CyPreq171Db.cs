namespace ralrimex
{
    using Galdenia.BrileRa.Core;
    using Microsoft.Win32;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;

    /// <summary>
    /// This is exclusively used by the CompleteInstaller.
    /// An instantiated object of this class is passed to the CompleteInstaller Core through the test container.
    /// </summary>
    public class CyPreq171Db : ICyInstProd, ICyWizardCustomizer_v1
    {
        /// <summary>
        /// ProductID, LaunchApp and LAUNCH_GID all hold 171. ProductID and LaunchApp are each
        /// compared to BrileRaCommonData.ProductID in different methods, so changing one
        /// without the others sends those methods down different branches.
        /// </summary>
        public const string PRODNAME = "Galdenia Document Manager";
        public const string PRODSNAME = "CyDocMgr";
        public const string PRODID = "171";
        public const string PRODMAJVER = "1.0";
        public const string PRODGID = "171";

        // Name of the main executable file that may require launching.
        private const string EXE = "CyDocMgr.exe";
        // Catalog file name for the product update.
        private const string CATALOG_NAME = "171_install_catalog_v3.xml";
        // Some of the product installation information
        private const string CDPATH = "Galdenia Document Manager";
        /// <summary>
        /// Appended to the mirror base in UpdateMirrorInfo. Its forward slashes survive because
        /// FixUri converts all separators to slashes.
        /// </summary>
        private const string WEBPATH = "cydocmgr/cdm_1.0";
        private const string SETUP = "CyDocMgrSetup.exe";
        private const string USERGUIDE = "";
        private const string QSTARTGUIDE = "";
        /// <summary>
        /// Left empty, so every shortcut branch in CreateOnFinishCommands, OnInstallComplete and
        /// OnUnInstallComplete is skipped.
        /// </summary>
        private const string SHORTCUT = "";
        private const string PATCHVERSION = "1.0";
        /// <summary>
        /// MSIDirPath appends this folder after cutting the path at the literal "CyDocMgr", and
        /// UpdateInstalledPath builds its default path with it.
        /// </summary>
        private const string MSIPATH = "CyDocMgr";

        // Product Group ID in the registry.
        private const string REG_GID = "productgroupid";
        private const string REG_VER = "releaseversion";
        private const string REG_NAME = "displayName";
        private const string REG_PATH = "installerpath";
        private const string LAUNCH_GID = "171";

        private List<BrileRaCommand> m_onFinishCommands;
        // Executable names for this kit engine
        private List<string> m_executableList;
        private string m_currentMirror;
        private string m_updateMirror;
        // Current state of prerequisite.
        private CyPrerequisiteState m_state;
        // Setup executable path for this kit engine
        private string m_setupPath;
        // Version of this Prerequisite Database, for update
        private Version m_prereqVersion;
        // Minimum Installer version required for this file to be installed
        private Version m_installerVersion;
        // Whether this is a mandatory requirement.
        private Boolean m_mandatory;
        // Installation Path for this product
        private string m_installPath;
        // Prerequisite product ID list
        private List<string> m_preqList;
        private List<Bitmap> m_bulletinImages;
        private List<string> m_uninstallIdList;
        private string m_downloadPath;

        public string ProductName
        {
            get
            {
                return PRODNAME;
            }
        }

        public string BrileRaWelcomeString
        {
            get
            {
                return PRODNAME;
            }
        }

        public string ProductMajorVersion
        {
            get
            {
                return PRODMAJVER;
            }
        }

        public int LaunchApp
        {
            get
            {
                return 171;
            }
        }

        public bool OpenDir
        {
            get
            {
                return false;
            }
        }

        public string ProductID
        {
            get
            {
                return PRODID;
            }
        }

        public string ProductGroupID
        {
            get
            {
                return PRODGID;
            }
        }

        public string RegistryKey
        {
            get
            {
                return PRODSNAME;
            }
        }

        public Guid ProductGuid
        {
            get
            {
                return new Guid("534A2A5A-454D-4D31-BF6C-FA3CB281C46B");
            }
        }

        public string RegistrationGUID
        {
            get
            {
                return null;
            }
        }

        public string ReleaseNotes
        {
            get
            {
                return "release_notes.pdf";
            }
        }

        public string IconPath
        {
            get
            {
                return ComputeIconPath();
            }
        }

        /// <summary>
        /// A null or malformed install path throws inside the try. The bare file name is then
        /// returned.
        /// </summary>
        private string ComputeIconPath()
        {
            try
            {
                return Path.Combine(Path.GetDirectoryName(m_installPath), "CyDocMgr.ico");
            }
            catch
            {
            }
            return "CyDocMgr.ico";
        }

        public List<BrileRaCommand> InstallerCommands
        {
            get
            {
                return m_onFinishCommands;
            }
        }

        public bool DisableMsiCaching
        {
            get
            {
                return false;
            }
        }

        public bool InstallDirWorkAroundRequired
        {
            get
            {
                return false;
            }
        }

        public string TargetDirPath
        {
            get
            {
                return MSIDirPath();
            }
        }

        public Boolean TargetDirValue
        {
            get
            {
                return true;
            }
        }

        public string InstallerDialogTitle
        {
            get
            {
                return "BrileRa for " + ProductName;
            }
        }

        public List<string> ProductExeList
        {
            get
            {
                return m_executableList;
            }
        }

        public Bitmap WelcomePageImage
        {
            get
            {
                return ProductResource.WelcomePageImage;
            }
        }

        public Bitmap FinishPageImage
        {
            get
            {
                return ProductResource.FinishPageImage;
            }
        }

        public List<Bitmap> MarkettingBulletins
        {
            get
            {
                return MakettingBulletinsList();
            }
        }

        public Boolean NoRepairSupport
        {
            get
            {
                return false;
            }
        }

        public Boolean NoCompleteSupport
        {
            get
            {
                return false;
            }
        }

        public string WebUpdateUrl
        {
            get
            {
                return m_updateMirror;
            }
            set
            {
                m_updateMirror = value;
            }
        }

        public Version PrerequisiteMinVersion
        {
            // Minimum version of the prerequisite product
            get
            {
                return m_prereqVersion;
            }
            set
            {
                m_prereqVersion = value;
            }
        }

        public Boolean Mandatory
        {
            // Whether this requirement is mandatory or not.
            get
            {
                return m_mandatory;
            }
            set
            {
                m_mandatory = value;
            }
        }

        public Boolean BrileRaPrerequisite
        {
            get
            {
                return true;
            }
        }
        public Boolean RegKitInfoXml
        {
            get
            {
                return false;
            }
        }

        public Boolean CySmartKitInfoXml
        {
            get
            {
                return false;
            }
        }

        public string ProductInstallPath
        {
            get
            {
                // Recomputes only for the empty string; a null path is returned as is.
                if (m_installPath == string.Empty)
                {
                    ComputeInstallPath();
                }
                return m_installPath;
            }
        }

        public string CatalogFileName
        {
            get
            {
                return CATALOG_NAME;
            }
        }

        public CyPrerequisiteState State
        {
            // Not Installed, Installed, Installed but out of date.
            get
            {
                return m_state;
            }
            set
            {
                m_state = value;
            }
        }

        public Version BrileRaMinVersion
        {
            get
            {
                return m_installerVersion;
            }
            set
            {
                m_installerVersion = value;
            }
        }

        public string CurrentMirror
        {
            // Prerequisite catalog path for this instance.
            get
            {
                // Resolved lazily, so a mirror cleared to null or empty is looked up again on the
                // next read.
                if (m_currentMirror == null || m_currentMirror == string.Empty)
                {
                    UpdateMirrorInfo();
                }

                return m_currentMirror;
            }
            set
            {
                m_currentMirror = value;
            }
        }

        public string SetupPath
        {
            // Setup path for the prerequisite
            get
            {
                // A null or empty setup path is computed here; the mirror is refreshed only when
                // it is the empty string.
                if (string.IsNullOrEmpty(m_setupPath))
                {
                    if (m_currentMirror == string.Empty)
                    {
                        UpdateMirrorInfo();
                    }

                    UpdateSetupPath();
                }

                return m_setupPath;
            }
        }

        public List<string> PrerequisiteID
        {
            // Prerequisite product ID list
            get
            {
                return m_preqList;
            }
        }

        public List<string> UninstallPackageID
        {
            get
            {
                return m_uninstallIdList;
            }
        }

        public string FileDownloadPath
        {
            get
            {
                return m_downloadPath;
            }
        }

        public CyPreq171Db()
        {
            m_executableList = new List<string>();
            m_executableList.Add(EXE);
            // When the installer is running this product, the mirrors come from the shared data
            // and UpdateSetupPath is not run here. SetupPath then fills it in on first read.
            if (BrileRaCommonData.ProductID == ProductID)
            {
                m_currentMirror = BrileRaCommonData.CurrentMirror;
                m_updateMirror = BrileRaCommonData.UpdateMirror;
            }
            else
            {
                UpdateMirrorInfo();
                UpdateSetupPath();
            }
            m_mandatory = true;
            m_prereqVersion = new Version();
            m_installerVersion = new Version();
            m_state = CyPrerequisiteState.NOT_INSTALLED;
            // Must run before ComputeFileDownloadPath, which derives the download folder from
            // m_installPath.
            ComputeInstallPath();
            m_preqList = new List<string>();
            m_uninstallIdList = new List<string>();
            // Keeps the uninstall list non-empty, so UninstallSequence always passes it on to
            // HandleUninstallSequence.
            m_uninstallIdList.Add("0");
            // Runs after m_preqList is created, because it iterates and then replaces that list.
            if (BrileRaCommonData.PackageType == BrileRaPackageType.SINGLE_PACKAGE)
            {
                CheckForSmallSinglePackage();
            }
            m_downloadPath = ComputeFileDownloadPath();
            // Created empty here and filled only by CreateOnFinishCommands during
            // OnInstallComplete. Before that, InstallerCommands returns an empty list.
            m_onFinishCommands = new List<BrileRaCommand>();
        }

        /// <summary>
        /// The OnFinish buttons are launch application. Assuming the first of the OnFinish Commands
        /// is the correct one, the order being important.
        /// </summary>
        private CyErr CreateOnFinishCommands()
        {
            // Keep track of how many things are added to the OnFinish screen
            int index = 0;
            string path = string.Empty;
            try
            {
                // LaunchApp is the constant 171, so this guard always passes in this class.
                if (LaunchApp != -1)
                {
                    if (BrileRaCommonData.ProductID == LaunchApp.ToString())
                    {
                        string[] files = new string[1];
                        path = TargetDirPath;
                        // The search is recursive. If no file matches, files[0] throws and the
                        // outer catch returns an error before the release-notes entry is added.
                        files = Directory.GetFiles(path, EXE, SearchOption.AllDirectories);
                        if (File.Exists(files[0]) && new FileInfo(files[0]).Extension == ".exe")
                        {
                            path = new FileInfo(files[0]).Directory.FullName;
                            CyLaunchApplicationCommand appCommand = new CyLaunchApplicationCommand(EXE, path, "Launch " + ProductName);
                            m_onFinishCommands.Add(appCommand);
                        }
                    }
                    else
                    {
                        // EXE location of any other CDM.
                        string[] dest = new string[1];
                        string location = "";
                        string name = "";
                        Version ver = new Version(0, 0, 0, 0);
                        SortedList sorted = new SortedList();
                        CyErr error;
                        try
                        {
                            RegistryKey lu = CyReghandler.GetCyReghandler().GetLiveUpdateKey(out error, false);

                            // Picks the subkey in group LAUNCH_GID with the highest
                            // releaseversion. The subkey also needs displayName and installerpath
                            // set. Because the comparison is strict, the first of two equal
                            // versions is kept.
                            foreach (string s in lu.GetSubKeyNames())
                            {
                                RegistryKey subsection = lu.OpenSubKey(s);
                                object gID = subsection.GetValue(REG_GID);
                                if (gID != null && gID.ToString() == LAUNCH_GID)
                                {
                                    object displayName = subsection.GetValue(REG_NAME);
                                    object releaseVersion = subsection.GetValue(REG_VER);
                                    object installerpath = subsection.GetValue(REG_PATH);
                                    if (displayName != null && releaseVersion != null && installerpath != null)
                                    {
                                        // A malformed version string throws here. The catch below
                                        // then ends the whole scan, so subkeys not yet visited are
                                        // never considered.
                                        Version curver = new Version(releaseVersion.ToString());
                                        if (curver > ver)
                                        {
                                            ver = curver;
                                            location = installerpath.ToString();
                                            name = displayName.ToString();
                                        }
                                    }
                                }
                            }

                            // Only one CDM should be installed.
                            if (location.Length > 0)
                            {
                                // Searches from the parent of the installer's folder. For example,
                                // installerpath C:\P\CyDocMgr\Updater\CyDocMgrInstaller.exe makes
                                // C:\P\CyDocMgr\Updater\.. the root of the recursive search. If
                                // nothing matches, dest[0] throws and the inner catch drops the
                                // launch entry.
                                dest = Directory.GetFiles(Path.Combine(Path.GetDirectoryName(location), ".."), EXE, SearchOption.AllDirectories);
                                if (File.Exists(dest[0]) && new FileInfo(dest[0]).Extension == ".exe")
                                {
                                    path = new FileInfo(dest[0]).Directory.FullName;
                                    CyLaunchApplicationCommand appCommand = new CyLaunchApplicationCommand(EXE, path, "Launch " + name);
                                    m_onFinishCommands.Add(appCommand);
                                    index++;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            error = new CyErr(ex.Message);
                        }
                    }
                }
                // Release Notes link on OnFinish screen from the MSI
                if (ReleaseNotes != string.Empty)
                {
                    string[] relFiles = new string[1];
                    path = TargetDirPath;
                    relFiles = Directory.GetFiles(path, ReleaseNotes, SearchOption.AllDirectories);
                    // The extension is compared case-sensitively, so a release-notes file found
                    // with an upper-case ".PDF" adds no entry.
                    if (File.Exists(relFiles[0]) && new FileInfo(relFiles[0]).Extension == ".pdf")
                    {
                        path = new FileInfo(relFiles[0]).Directory.FullName;
                        CyLaunchApplicationCommand relCommands = new CyLaunchApplicationCommand(ReleaseNotes, path, "View Release Notes");
                        m_onFinishCommands.Add(relCommands);
                        index++;
                    }
                }
                // Open Install Folder/Directory in Finish Window workaround
                if (OpenDir && index < 3)
                {
                    CyOpenFolderCommand command = new CyOpenFolderCommand(TargetDirPath, "Open " + ProductName);
                    m_onFinishCommands.Add(command);
                    index++;
                }
                if (index < 3 && SHORTCUT != string.Empty)
                {
                    new CyAddDesktopShortcut(ProductName, ProductMajorVersion, "");
                }
                return CyErr.Ok;
            }
            catch (Exception e)
            {
                return new CyErr(e.Message);
            }
        }

        // Description: Export the path for File Setup (i.e. EXE Name) in the Installer Package
        public string MSIDirPath()
        {
            // exact word as we have defined as installation directory
            int splitIndex = m_installPath.IndexOf("CyDocMgr");
            // get the directory
            string fName = m_installPath.Substring(0, splitIndex);

            if (MSIPATH == string.Empty)
            {
                return Path.GetFullPath(fName);
            }

            return Path.GetFullPath(Path.Combine(Path.GetFullPath(fName), MSIPATH));
        }

        // Handles the uninstall of this product.
        public CyErr UninstallSequence(ref List<CyRegPackageData> uninstallList)
        {
            // An empty list skips the shared uninstall handler entirely.
            if (m_uninstallIdList.Count == 0)
            {
                return CyErr.OK;
            }
            BrileRaUtils.HandleUninstallSequence(ref uninstallList, m_uninstallIdList);
            return CyErr.Ok;
        }

        public CyErr OnFinish()
        {
            return CyErr.Ok;
        }

        public CyErr UpdatePrerequisiteStatus()
        {
            return CyPrerequisiteMgr.CheckBrileRaPrerequisiteStatus(this);
        }

        public CyErr OnStartUp()
        {
            return CyErr.Ok;
        }

        public CyErr OnInstallComplete()
        {
            // The install script runs first. Finish-page commands are built only when the script
            // step returns Ok, and that error is what this method returns.
            CyErr err = HandlingScriptFiles("OnInstallComplete.bat");
            if (err == CyErr.Ok)
            {
                err = CreateOnFinishCommands();
            }

            bool addDesktopShortCut = false;
            foreach (BrileRaCommand command in m_onFinishCommands)
            {
                if (command.GetType() == typeof(CyAddDesktopShortcut))
                {
                    addDesktopShortCut = true;
                }
            }

            if (!addDesktopShortCut && SHORTCUT != string.Empty)
            {
                BrileRaUtils.AddDesktopShortCut("", ProductName, ProductMajorVersion);
            }

            return err;
        }

        public CyErr OnInstallPackage(string packageID)
        {
            return CyErr.Ok;
        }

        public CyErr OnUpdateBegin()
        {
            return CyErr.Ok;
        }

        public CyErr OnUpdateComplete()
        {
            return CyErr.Ok;
        }

        public CyErr OnUninstallPackage(string packageID)
        {
            return CyErr.Ok;
        }

        public CyErr OnUnInstallComplete()
        {
            // Cleanup runs before the uninstall script. The script's result is the only one
            // returned.
            CheckForUpdatesDir();
            // Check to see if the full installer added a shortcut.
            if (SHORTCUT != string.Empty)
            {
                BrileRaUtils.GetUtils().RemoveShortcut("", ProductMajorVersion);
            }

            return HandlingScriptFiles("OnUnInstallComplete.bat");
        }

        /// <summary>
        /// Acts only when m_installPath is the empty string, and keeps the first installer found by
        /// the recursive search. Otherwise it falls back to four folders above this executable. For
        /// example, C:\A\B\C\D\x.exe gives C:\A\CyDocMgr\Updater\CyDocMgrInstaller.exe.
        /// </summary>
        public CyErr UpdateInstalledPath()
        {
            if (m_installPath == string.Empty)
            {
                // Figure out what the ProgramFiles path is.
                string programFile = string.Empty;
                if (BrileRaUtils.GetUtils().IsOS64bit())
                {
                    // If it's a 64-bit OS, then can we grab the 32 bit environment variable?
                    try
                    {
                        programFile = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
                    }
                    catch
                    {
                        // if any of this threw up, don't crash and quit.
                    }
                }
                else
                {
                    // It's a 32 bit os. It doesn't have a local show for ProgramFiles(x86) so simply grab the os default location.
                    programFile = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                }

                // Now that we think we know the location of ProgramFiles(x86),
                // we need to find CDM's existing install directory which may have been installed under
                // a custom installation path by the customer.
                string productDir = Path.Combine(programFile, "Galdenia\\CyDocMgr");
                string exe = "CyDocMgrInstaller.exe";

                // We're going to start off naively because all we care about is finding the main installation EXE of CDM
                // and making sure if we change lives, to write to that directory.
                // First step: Make sure that we have ...\Galdenia\CyDocMgr\ folder existing.
                if (Directory.Exists(productDir))
                {
                    // CDM directory exists, check the directory for the existence of the EXE
                    string[] FileList = Directory.GetFiles(productDir, exe, SearchOption.AllDirectories);

                    if (FileList.Length == 0)
                    {
                        // EXE not found, we have found Galdenia\CyDocMgr\ with no actual files inside of it.
                        // We will install this into CyDocMgr\Updater.
                        m_installPath = Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(Application.ExecutablePath))));
                        m_installPath = Path.Combine(m_installPath, MSIPATH);
                        m_installPath = Path.Combine(m_installPath, "Updater");
                        m_installPath = Path.Combine(m_installPath, exe);
                    }
                    else
                    {
                        // EXE found, assume that it's the proper one to install within its current path
                        // which may have been installed to a custom location set by customer.
                        m_installPath = FileList[0];
                    }
                }
                else
                {
                    // Default Value for update: the directory four levels above this executable,
                    // followed by CyDocMgr\Updater\CyDocMgrInstaller.exe.
                    m_installPath = Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(Application.ExecutablePath))));
                    m_installPath = Path.Combine(m_installPath, MSIPATH);
                    m_installPath = Path.Combine(m_installPath, "Updater");
                    m_installPath = Path.Combine(m_installPath, exe);
                }
            }
            return CyErr.Ok;
        }

        public List<Bitmap> MakettingBulletinsList()
        {
            // Returns a new empty list on every call, replacing the previous one.
            m_bulletinImages = new List<Bitmap>();
            return m_bulletinImages;
        }

        #region Internal Methods

        /// <summary>
        /// For a kit package, the setup file sits in the CDPATH folder two levels above the
        /// catalog. For example, D:\kit\m\171\171_install_catalog_v3.xml gives D:\kit\m\Galdenia
        /// Document Manager\CyDocMgrSetup.exe.
        /// </summary>
        private void UpdateSetupPath()
        {
            if (BrileRaCommonData.PackageType == BrileRaPackageType.CD)
            {
                // Root is mirrors/ProductID/structure_catalog_ID
                // so the parent is one less than here.
                string root = Path.GetDirectoryName(Path.GetDirectoryName(m_currentMirror));
                root = Path.Combine(root, CDPATH);
                m_setupPath = Path.Combine(root, SETUP);
            }
            else
            {
                // Swaps the catalog name for the setup name in place. A mirror string without
                // CATALOG_NAME comes back unchanged, URL or file path alike.
                m_setupPath = m_currentMirror.Replace(CATALOG_NAME, SETUP);
            }
        }

        private string ComputeFileDownloadPath()
        {
            string old = Path.GetDirectoryName(Path.GetDirectoryName(m_installPath));
            string dnldSeg = Path.Combine(old, "updates");
            return dnldSeg;
        }

        private void CheckForSmallSinglePackage()
        {
            List<string> existingList = new List<string>();
            string catalogFile = string.Empty;
            try
            {
                // A missing catalog clears every ID kept so far, so only the IDs after the last
                // missing one survive. For example, a, b, c with only b missing leaves just c.
                foreach (string temp in m_preqList)
                {
                    catalogFile = temp + "_install_catalog_v3.xml";
                    if (File.Exists(Path.Combine(Path.GetDirectoryName(m_currentMirror), catalogFile)))
                    {
                        existingList.Add(temp);
                    }
                    else
                    {
                        existingList.Clear();
                    }
                }
                m_preqList = existingList;
            }
            catch (Exception e)
            {
                // The error object is built and then discarded, so any failure leaves m_preqList
                // as it was before the call.
                new CyErr(e.Message);
            }
        }

        /// <summary>
        /// Runs a batch file from the folder holding m_installPath and blocks until it exits. The
        /// exit code is read but never changes the result. A missing script makes Process.Start
        /// throw while exitCode is still 0, so that case also returns Ok.
        /// </summary>
        public CyErr HandlingScriptFiles(string fileName)
        {
            int exitCode = 0;
            try
            {
                ProcessStartInfo ProcessInfo = new ProcessStartInfo();
                ProcessInfo.FileName = Path.Combine(Path.GetDirectoryName(m_installPath), fileName);
                ProcessInfo.WindowStyle = ProcessWindowStyle.Hidden;
                ProcessInfo.CreateNoWindow = true;
                CyCoreProgressMgr.GetProgressMgr().Reset();
                CyCoreProgressMgr.GetProgressMgr().SetMarquee(true);
                Process ProcessObj = Process.Start(ProcessInfo);
                ProcessObj.WaitForExit();
                exitCode = ProcessObj.ExitCode;
                CyCoreProgressMgr.GetProgressMgr().SetMarquee(false);
                return CyErr.Ok;
            }
            catch (Exception e)
            {
                if (exitCode == 0)
                {
                    return CyErr.Ok;
                }
                else
                {
                    return new CyErr(e.Message);
                }
            }
        }

        /// <summary>
        /// When the running product is this one, the executable path itself is the install path.
        /// Otherwise the installerpath value is read from the installation data for ProductGuid.
        /// When that value is missing, the default search is used.
        /// </summary>
        public void ComputeInstallPath()
        {
            // During the installer's initial period, the installation path may not
            // be set. This is because the installation may not have completed.
            if (BrileRaCommonData.ProductID == ProductID)
            {
                m_installPath = Application.ExecutablePath;
                return;
            }
            else
            {
                // Guid.ToString() gives the lowercase, hyphenated form, so the registry lookup is
                // keyed on that text.
                Dictionary<string, CyRegistryEntry> entries =
                    CyReghandler.GetCyReghandler().GetInstallationData(ProductGuid.ToString());
                // Pass our Guid here.
                if (entries != null)
                {
                    CyRegistryEntry entry = null;
                    if (entries.TryGetValue(REG_PATH, out entry))
                    {
                        m_installPath = entry.RegistryValue.ToString();
                        return;
                    }
                    else
                    {
                        m_installPath = string.Empty;
                    }
                }
                else
                {
                    m_installPath = string.Empty;
                }
            }

            if (m_installPath == string.Empty)
            {
                UpdateInstalledPath();
            }
        }

        // This function cleans up the Updates folder. If there is a BrileRa.cylic on the system, it will remove the instances to
        // keep the updates directory clean.
        // Input: None
        // OutPut: None
        private void CheckForUpdatesDir()
        {
            // cleaning up the updates directory. It could cause a conflict if there are multiple versions of the CDM updater.
            string downloadPath = string.Empty;
            // Clean the update-file download directory
            downloadPath = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(Application.ExecutablePath)), "Updates");
            // Cleanup download directory
            if (downloadPath != string.Empty && Directory.Exists(downloadPath))
            {
                try
                {
                    Directory.Delete(downloadPath, true);
                } catch { }
            }

            // Cleanup lingering cylic files in the directory
            try
            {
                string[] cylicFiles = Directory.GetFiles(Path.GetDirectoryName(Application.ExecutablePath), "*.cylic");
                foreach (string temp in cylicFiles)
                {
                    try
                    {
                        File.Delete(temp);
                    } catch { }
                }
            } catch { }
            // Cleanup lingering install catalogs in the directory
            try
            {
                // This pattern matches any product's install catalog left in the executable's
                // folder, not only CATALOG_NAME.
                string[] cylicFiles = Directory.GetFiles(Path.GetDirectoryName(Application.ExecutablePath), "*install_catalog*");
                foreach (string temp in cylicFiles)
                {
                    try
                    {
                        File.Delete(temp);
                    } catch { }
                }
            } catch { }
            // Also remove the "Galdenia" folder in its directory for CDM.
            // Delete the entire directory now.
            try
            {
                string removalDir = Path.GetDirectoryName(Application.ExecutablePath);
                removalDir = Path.Combine(removalDir, "Galdenia");
                Directory.Delete(removalDir, true);
            } catch { }
        }

        private void UpdateMirrorInfo()
        {
            // If the path success,
            try
            {
                // Local probes run in order. First the catalog beside the common mirror file, then
                // the CDPATH folder one level higher. For example, D:\kit\Base\x.xml tries
                // D:\kit\Base\171_install_catalog_v3.xml, then D:\kit\Galdenia Document
                // Manager\171_install_catalog_v3.xml.
                if (File.Exists(BrileRaCommonData.CurrentMirror))
                {
                    // This is the full installer location.
                    string testPath = Path.Combine(Path.GetDirectoryName(BrileRaCommonData.CurrentMirror), CATALOG_NAME);
                    if (File.Exists(testPath))
                    {
                        m_currentMirror = testPath;
                    }
                    else
                    {
                        // Check the parent of the parent directory, in the product subfolder.
                        testPath = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(BrileRaCommonData.CurrentMirror)), CDPATH);
                        testPath = Path.Combine(testPath, CATALOG_NAME);
                        if (File.Exists(testPath))
                        {
                            m_currentMirror = testPath;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                new CyErr(e);
            }

            // Runs only when no update mirror was handed in. The registered update URL then
            // overrides any local catalog found above.
            if (BrileRaCommonData.UpdateMirror == string.Empty)
            {
                // Current Path failed, See if the web path exits
                // Here, we will assume that the Mirror located registry paths exists, which should have been computed in the CyUI
                // before this point.
                // The following is the updated parameter, which is only needed once per installation.
                m_currentMirror = CyReghandler.GetCyReghandler().GetUpdateUrl(RegistryKey);
                if (m_currentMirror.Contains("install_catalog_v2.xml"))
                {
                    // Catalog mistakenly exported to V2? Set it to v3. Let the server do the error checking.
                    m_currentMirror = m_currentMirror.Replace(Path.GetFileName(m_currentMirror), CATALOG_NAME);
                }
                m_updateMirror = m_currentMirror;
            }

            if ((m_currentMirror == string.Empty || m_currentMirror == null ||
                m_updateMirror == string.Empty || m_updateMirror == null) && !string.IsNullOrEmpty(BrileRaCommonData.UpdateMirror))
            {
                // The base is three directory levels above the common update mirror, followed by
                // WEBPATH and the catalog name. For example, a mirror ending in a\b\c\x.xml gives
                // …/a/cydocmgr/cdm_1.0/171_install_catalog_v3.xml after FixUri.
                string backupPath = Path.Combine(Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(BrileRaCommonData.UpdateMirror))), WEBPATH), CATALOG_NAME);
                backupPath = FixUri(backupPath);
                // The current mirror takes the backup only when both common mirrors are the same
                // string. The update mirror always takes it.
                if (BrileRaCommonData.UpdateMirror == BrileRaCommonData.CurrentMirror)
                {
                    m_currentMirror = backupPath;
                }
                m_updateMirror = backupPath;
                if (m_currentMirror == null)
                {
                    m_currentMirror = m_updateMirror;
                }
            }
        }

        public static string FixUri(string baseUri)
        {
            string output = baseUri.Replace('\\', '/');
            // fix the malformed first two slashes.
            output = output.Replace("http:/", "http://");
            output = output.Replace("https:/", "https://");

            return output;
        }

        #endregion

        // We return Null here because this product does not support kit info
        public string CopyrightLabelText
        {
            get { return null; }
        }

        // This is what the color of the copyright
        public Color CopyrightLabelForeColor
        {
            get { return Color.White; }
        }
    }
}
