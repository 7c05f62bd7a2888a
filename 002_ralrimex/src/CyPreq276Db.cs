/*
 * Supplies one product's installer settings to the installer framework. Fixed names, IDs, file
 * names and images come straight from properties, while the constructor works out the catalog
 * mirror, setup path, install path and download path from BrileRaCommonData, the registry and the
 * file system. Several getters rerun those helpers when their field is empty, so the helpers run
 * both at construction and on later reads. OnInstallComplete runs a batch script beside the
 * install executable and then builds the finish-page commands; OnUnInstallComplete deletes
 * leftover update files and runs a second script. A second class offers static helpers that
 * rewrite a tools INI file and run a setup script under a folder derived from an install path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Galdenia.BrileRa.Core;

namespace ralrimex
{
    // Customizer for Peripheral Driver Library (PDL) 3.0.1
    public class CyPreq276Db : ICyInstProd, ICySmartKit
    {
        #region Private Members
        /// <summary>
        /// Empty from construction until CreateOnFinishCommands fills it after installation.
        /// InstallerCommands returns this same list object, so a caller holding it sees the
        /// commands added later.
        /// </summary>
        private List<BrileRaCommand> m_onFinishCommands;
        /// <summary>
        /// Holds only the EXE constant, added in the constructor.
        /// </summary>
        private List<String> m_executableList;
        /// <summary>
        /// Path or URL of this product's install catalog file. It is copied from BrileRaCommonData
        /// when the running installer is this product and is otherwise resolved by
        /// UpdateMirrorInfo. UpdateSetupPath and CheckForSmallSinglePackage both derive locations
        /// from it.
        /// </summary>
        private String m_currentMirror;
        /// <summary>
        /// Catalog address used for updates. UpdateMirrorInfo sets it alongside m_currentMirror,
        /// and WebUpdateUrl can overwrite it.
        /// </summary>
        private String m_updateMirror;
        /// <summary>
        /// Starts as NOT_INSTALLED in the constructor and changes only through the State setter.
        /// </summary>
        private CyPrerequisiteState m_state;
        /// <summary>
        /// Stays null until UpdateSetupPath runs. The constructor skips that call when the running
        /// installer is this product, so the SetupPath getter fills it on first read.
        /// </summary>
        private String m_setupPath;
        private Version m_prereqVersion;
        private Version m_installerVersion;
        private bool m_mandatory;
        /// <summary>
        /// Full path of an installer executable file, not a folder: every user takes
        /// Path.GetDirectoryName of it first. The empty string marks it as unresolved, and
        /// ProductInstallPath and UpdateInstalledPath test for exactly that value.
        /// </summary>
        private String m_installPath;
        /// <summary>
        /// Created empty in the constructor. CheckForSmallSinglePackage may replace it with a new
        /// filtered list.
        /// </summary>
        private List<string> m_preqList;
        /// <summary>
        /// Rebuilt with fresh contents each time MakettingBulletinsList runs.
        /// </summary>
        private List<Bitmap> m_bulletinImages;
        /// <summary>
        /// Created empty in the constructor. While it stays empty, UninstallSequence returns
        /// without touching the caller's list.
        /// </summary>
        private List<string> m_uninstallIdList;
        /// <summary>
        /// Computed once in the constructor from m_installPath. Later changes to the install path
        /// do not update it.
        /// </summary>
        private string m_downloadPath;

        #endregion //Private Members

        #region Public Members

        // The main product information that is to be exposed to the front-end

        public const string PRODID = @"276";

        // Product Name
        public string ProductName
        {
            get
            {
                return "PDL";
            }
        }

        //String that will appear in the welcome screen of the installer dialog
        public string BrileRaWelcomeString
        {
            get
            {
                return ("Peripheral Driver Library 3.0.1");
            }
        }
        //Product Version

        public string ProductMajorVersion
        {
            get
            {
                // The same string is used as the version folder name when UpdateInstalledPath
                // builds paths and when shortcuts are added or removed.
                return (PATCHVERSION);
            }
        }
        public int LaunchApp
        {
            get
            {
                // The value -1 makes CreateOnFinishCommands skip the whole launch-application
                // block.
                return -1;
            }
        }
        public bool OpenDir
        {
            get
            {
                // While this is false, CreateOnFinishCommands never adds the open-folder command.
                return false;
            }
        }
        // Main Product ID that is used for prereq check
        public string ProductID
        {
            get
            {
                // Compared with BrileRaCommonData.ProductID to tell whether the running
                // installer is this product.
                return "276";  // PDL ID
            }
        }

        public string ProductGroupID
        {
            get
            {
                // The same value as LAUNCH_GID, which CreateOnFinishCommands compares with the
                // productgroupid value of each registry subkey.
                return LAUNCH_GID;
            }
        }
        // Product Registry Key name all lower case
        public string RegistryKey
        {
            get
            {
                // Returns CDPATH, which is also the product's folder name in a CD layout.
                // UpdateMirrorInfo passes it to GetUpdateUrl to look up the stored update address.
                return CDPATH;
            }
        }

        // Product GUID
        public Guid ProductGuid
        {
            get
            {
                // ComputeInstallPath passes this GUID, as a string, to GetInstallationData to find
                // the registered install path.
                return (new Guid("95B4523B-F680-43F5-8FC4-E27B6594A9AF"));
            }
        }

        // If registation is not via GUID ex. GDR product. This returns null
        public string RegistrationGUID
        {
            get
            {
                return null;
            }
        }
        // Release notes file
        public string ReleaseNotes
        {
            get
            {
                // Used as the literal search pattern when CreateOnFinishCommands looks for the
                // release notes under TargetDirPath.
                return ("pdl_release_notes.pdf");
            }
        }

        // Short-cut for Icon Path
        public string IconPath
        {
            get
            {
                return (ComputeIconPath());
            }
        }
        /// <summary>
        /// Expects the icon to sit beside the install executable. If the folder cannot be taken
        /// from m_installPath, the exception is swallowed and the bare file name is returned, which
        /// then resolves against the working directory.
        /// </summary>
        private string ComputeIconPath()
        {
            try
            {
                return Path.Combine(Path.GetDirectoryName(m_installPath), @"PDL.ico");
            }
            catch { }
            return "PDL.ico";
        }
        /// <summary>
        /// list of commands to be invoked when we install. Each command is its own
        /// </summary>
        public List<BrileRaCommand> InstallerCommands
        {
            get
            {
                return m_onFinishCommands;
            }
        }

        //Enables/Disables the Windows Installer Caching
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
                // Parent of the folder that holds the install executable. Example:
                // C:\Root\Ver\Updater\setup.exe gives C:\Root\Ver\Updater, then combining ".." and
                // GetFullPath gives C:\Root\Ver.
                return (Path.GetFullPath(Path.Combine(Path.GetDirectoryName(m_installPath), @"..")));
            }
        }
        public bool TargetDirValue
        {
            get
            {
                return false;
            }
        }
        //Title of the installer wizard.
        public string InstallerDialogTitle
        {
            get
            {
                return "BrileRa for Peripheral Driver Library 3.0.1";
            }
        }
        //List of exes that we have.
        public List<String> ProductExeList
        {
            get
            {
                return m_executableList;
            }
        }

        //image which will appear on the installer dialog when we show the welcome page.
        public Bitmap WelcomePageImage
        {
            get
            {
                return ProductResource.WelcomePageImage;
            }
        }

        //image which will appear on the installer dialog when we finish the installation/uninstallation/repair.
        public Bitmap FinishPageImage
        {
            get
            {
                return ProductResource.FinishPageImage;
            }
        }

        //Images that could be plugged in so that it can be shown in the installer dialog.
        public List<Bitmap> MarkettingBulletins
        {
            get
            {
                // Each read builds a new list and replaces m_bulletinImages.
                return MakettingBulletinsList();
            }
        }

        #endregion //Public Members

        #region Public Properties

        // If the product does not support repair then this will be set to True. Otherwise the default implemenation is used.
        public bool NoRepairSupport
        {
            get
            {
                return false;
            }
        }

        // If the product does not support complete uninstall then this will be set to True. Otherwise the default implemenation is used.
        public bool NoCompleteSupport
        {
            get
            {
                return false;
            }
        }

        // Mirror to look for updates for the product
        public string WebUpdateUrl
        {
            // The setter replaces the address UpdateMirrorInfo worked out, without checking it.
            get { return m_updateMirror; }
            set { m_updateMirror = value; }
        }
        // Min Version of the prerequisite that needs to installed
        public Version PrerequisiteMinVersion
        {
            // The constructor sets this to new Version(), which is 0.0, until a caller assigns
            // another value.
            get { return m_prereqVersion; }
            set { m_prereqVersion = value; }
        }

        // If the product is mandatory while installing the Update Manager then this is set to True
        public bool Mandatory
        {
            get { return m_mandatory; }
            set { m_mandatory = value; }
        }

        // Boolean flag to indicate wether the Product is a BrileRa prerequisite or not
        public bool BrileRaPrerequisite
        {
            get { return true; }
        }
        public bool RegKitInfoXml
        {
            get { return false; }
        }
        public bool CySmartKitInfoXml
        {
            get { return false; }
        }
        public string ProductInstallPath
        {
            get
            {
                // Only the exact empty string triggers recomputation. ComputeInstallPath may fall
                // through to UpdateInstalledPath, which always leaves a non-empty path.
                if (m_installPath == string.Empty)
                {
                    ComputeInstallPath();
                }
                return m_installPath;
            }
        }

        public string CatalogFileName
        {
            get { return CATALOG_NAME; }
        }
        // State in which the Product exists in the system
        public CyPrerequisiteState State
        {
            get { return m_state; }
            set { m_state = value; }
        }

        // Min BrileRa version that is required to install this product
        public Version BrileRaMinVersion
        {
            get { return m_installerVersion; }
            set { m_installerVersion = value; }
        }

        // The currently used mirror that would be used to  get the installation files
        public string CurrentMirror
        {
            get
            {
                // Both null and empty trigger UpdateMirrorInfo. It may still leave the field empty
                // when no catalog, registry URL or shared update mirror is available.
                if ((m_currentMirror == null) || (m_currentMirror == String.Empty))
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

        // Path for the Setup that is used to install the product
        public string SetupPath
        {
            get
            {
                // Built lazily. The mirror is refreshed only when it is exactly the empty string,
                // so a null mirror goes straight to UpdateSetupPath.
                if (String.IsNullOrEmpty(m_setupPath))
                {
                    if (m_currentMirror == String.Empty)
                    {
                        UpdateMirrorInfo();
                    }
                    UpdateSetupPath();
                }
                return m_setupPath;
            }
        }

        // List of IDS that this prerequisite would install
        public List<string> PrerequisiteID
        {
            get
            {
                return m_preqList;
            }
        }

        // List of Package IDS that this kit would uninstall
        public List<string> UninstallPackageID
        {
            get
            {
                return m_uninstallIdList;
            }
        }

        // Path where files are downloaded to
        public string FileDownloadPath
        {
            get
            {
                return m_downloadPath;
            }
        }

        /// <summary>
        /// File name searched for under the install tree when building a launch command. It is also
        /// the only entry of ProductExeList.
        /// </summary>
        private const String EXE = @"PDL 3.0.1.exe";
        /// <summary>
        /// Catalog file name. UpdateSetupPath swaps it for SETUP inside the mirror string, and
        /// UpdateMirrorInfo appends it to folders when it looks for or builds a catalog location.
        /// </summary>
        private const string CATALOG_NAME = @"276_install_catalog_v3.xml";
        /// <summary>
        /// Name of this product's folder in a CD layout. It is also used as the registry key name
        /// for the update URL.
        /// </summary>
        private const string CDPATH = @"PDL 3.0.1";
        /// <summary>
        /// Relative web folder that UpdateMirrorInfo appends to the shared update mirror's base
        /// before adding CATALOG_NAME.
        /// </summary>
        private const string WEBPATH = @"pdl/3.0.1";
        private const string SETUP = @"PDLSetup3.0.1.exe";
        private const string QUICKSTARTGUIDE = @"pdl_user_guide.pdf";
        /// <summary>
        /// The empty KITPROGGUIDE and SHORTCUT values switch off the kit-guide command, the
        /// shortcut command and the desktop-shortcut handling in OnInstallComplete and
        /// OnUnInstallComplete.
        /// </summary>
        private const string KITPROGGUIDE = @"";
        private const string SHORTCUT = @"";
        private const string UPDATEEXE = @"cyliveupdate.exe";

        // Registry constants
        private const String PATCHVERSION = @"3.0.1";
        /// <summary>
        /// Value names read from each subkey of the live-update registry key when looking for an
        /// installed product with this group ID.
        /// </summary>
        private const String REG_GID = @"productgroupid";
        private const String REG_VER = @"releaseversion";
        private const String REG_NAME = @"displayName";
        private const String REG_PATH = @"installerpath";
        private const String LAUNCH_GID = @"276";

        #endregion // Public Members

        #region Public Functions

        // Constructor if no prerequisite needs to be installed along with this product
        public CyPreq276Db()
        {
            // Order matters here. m_preqList must exist before CheckForSmallSinglePackage reads
            // it, and ComputeInstallPath must run before ComputeFileDownloadPath uses
            // m_installPath.
            m_executableList = new List<string>();
            m_executableList.Add(EXE);                
            // When the running installer is this product, the shared mirrors are used as they are
            // and the setup path is left for the SetupPath getter to fill. Otherwise both are
            // resolved now from the shared data and the registry.
            if (BrileRaCommonData.ProductID == this.ProductID)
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
            ComputeInstallPath();
            m_preqList = new List<string>();
            m_uninstallIdList = new List<string>();
            // Runs only for single-package installs. It filters m_preqList against the catalog
            // files found beside m_currentMirror.
            if (BrileRaCommonData.PackageType == BrileRaPackageType.SINGLE_PACKAGE)
            {
                this.CheckForSmallSinglePackage();
            }
            m_downloadPath = ComputeFileDownloadPath();
            m_onFinishCommands = new List<BrileRaCommand>();
        }

        // Call to create commands that would handle post-installation operations
        private CyErr CreateOnFinishCommands()
        {
            // Counts the commands added. The open-folder and shortcut options are only considered
            // while fewer than three have been added.
            int cnt = 0;
            string execPath = String.Empty;

            try
            {
                // Product to launch when finish button clicked
                if (this.LaunchApp != -1) {
                    if (BrileRaCommonData.ProductID.Equals(LaunchApp.ToString()))
                    {
                        // Launch this product
                        String[] Files = new String[1];
                        execPath = this.TargetDirPath;
                        // Searches all subfolders of TargetDirPath using the literal EXE name as
                        // the pattern. The folder of the first match becomes the working folder
                        // for the launch command.
                        Files = Directory.GetFiles(execPath, EXE, SearchOption.AllDirectories);
                        if (File.Exists(Files[0]) && ((new FileInfo(Files[0])).Extension == ".exe"))
                        {
                            execPath = (new FileInfo(Files[0])).Directory.FullName;
                            CyLaunchApplicationCommand exeApp = new CyLaunchApplicationCommand(EXE, execPath, "Extract PDL 3.0.1");
                            this.m_onFinishCommands.Add(exeApp);
                        }
                    }
                    else
                    {
                        String[] Files = new String[1];
                        string installPath = "";
                        string productName = "";
                        // Check and see if the Launch Product is already installed
                        Version installedVersion = new Version(0, 0, 0, 0);
                        CyErr err;
                        try
                        {
                            // Opened without admin access because it is only read.
                            RegistryKey liveUpdateReg = CyReghandler.GetCyReghandler().GetLiveUpdateKey(out err, false /*don't set admin access - not needed for read only*/);
                            string[] applications = liveUpdateReg.GetSubKeyNames();
                            // Keeps the matching subkey with the highest releaseversion. Example:
                            // two subkeys with group ID LAUNCH_GID and versions 3.0.0 and 3.0.1
                            // leave the path and name of the 3.0.1 entry.
                            foreach (string application in applications)
                            {
                                RegistryKey appKey = liveUpdateReg.OpenSubKey(application);
                                object gid = appKey.GetValue(REG_GID);
                                if ((gid != null) && (gid.ToString() == LAUNCH_GID))
                                {
                                    object productname = appKey.GetValue(REG_NAME);
                                    object version = appKey.GetValue(REG_VER);
                                    object path = appKey.GetValue(REG_PATH);
                                    if ((productname != null) && (version != null) && (path != null))
                                    {
                                        // A version string that Version cannot parse throws. That
                                        // ends the whole scan through the catch below, and no
                                        // launch command is added.
                                        Version tempVersion = new Version(version.ToString());
                                        if (tempVersion > installedVersion)
                                        {
                                            installedVersion = tempVersion;
                                            installPath = path.ToString();
                                            productName = productname.ToString();
                                        }
                                    }
                                }
                            }
                            if (installPath.Length > 0)
                            {
                                // Searches from the parent of the registered installer's folder.
                                // The ".." is left in the combined path rather than resolved.
                                Files = Directory.GetFiles(Path.Combine(Path.GetDirectoryName(installPath), @".."), EXE, SearchOption.AllDirectories);

                                if (File.Exists(Files[0]) && ((new FileInfo(Files[0])).Extension == ".exe"))
                                {
                                    execPath = (new FileInfo(Files[0])).Directory.FullName;
                                    CyLaunchApplicationCommand exeApp = new CyLaunchApplicationCommand(EXE, execPath, "Launch " + productName);
                                    this.m_onFinishCommands.Add(exeApp);
                                    cnt++;
                                }
                            }

                        }
                        catch (Exception e)
                        {
                            // The error is kept only in a local, so a registry or search failure
                            // here does not stop the release-notes and guide commands that follow.
                            err = new CyErr(e.Message);
                        }

                    }
                }
                // Release Notes
                if (ReleaseNotes != null && ReleaseNotes != String.Empty)
                {
                    String[] Files = new String[1];
                    execPath = this.TargetDirPath;
                    Files = Directory.GetFiles(execPath, ReleaseNotes, SearchOption.AllDirectories);
                    // The extension check compares with lowercase ".pdf" and is case-sensitive.
                    if (File.Exists(Files[0]) && ((new FileInfo(Files[0])).Extension == ".pdf"))
                    {
                        execPath = (new FileInfo(Files[0])).Directory.FullName;
                        CyLaunchApplicationCommand releaseApp = new CyLaunchApplicationCommand(ReleaseNotes, execPath, "Open Release Notes");
                        this.m_onFinishCommands.Add(releaseApp);
                        cnt++;
                    }
                }

                // Quick Start
                if (QUICKSTARTGUIDE != string.Empty)
                {
                    String[] Files = new String[1];
                    execPath = this.TargetDirPath;
                    Files = Directory.GetFiles(execPath, QUICKSTARTGUIDE, SearchOption.AllDirectories);
                    if (File.Exists(Files[0]) && ((new FileInfo(Files[0])).Extension == ".pdf"))
                    {
                        execPath = (new FileInfo(Files[0])).Directory.FullName;
                        CyLaunchApplicationCommand quickStartGuideApp = new CyLaunchApplicationCommand(QUICKSTARTGUIDE, execPath, "Open User Guide");
                        this.m_onFinishCommands.Add(quickStartGuideApp);
                        cnt++;
                    }
                }
                // The update-manager command is always added, with its checkbox set on by default.
                CyLaunchUpdateApplicationCommand exeLiveUpdate = new CyLaunchUpdateApplicationCommand(UPDATEEXE, "Launch Update Manager");
                exeLiveUpdate.EnableDefaultCheckBoxState();
                this.m_onFinishCommands.Add(exeLiveUpdate);
                cnt++;

                // Kit Programmming Guide
                if (KITPROGGUIDE != string.Empty)
                {
                    String[] Files = new String[1];
                    execPath = this.TargetDirPath;
                    Files = Directory.GetFiles(execPath, KITPROGGUIDE, SearchOption.AllDirectories);
                    if (File.Exists(Files[0]) && ((new FileInfo(Files[0])).Extension == ".pdf"))
                    {
                        execPath = (new FileInfo(Files[0])).Directory.FullName;
                        CyLaunchApplicationCommand kitProgrammingApp = new CyLaunchApplicationCommand(KITPROGGUIDE, execPath, "Open Quick Start Guide");
                        this.m_onFinishCommands.Add(kitProgrammingApp);
                        cnt++;
                    }
                }

                // With OpenDir false this is skipped. Otherwise it adds a command that opens
                // TargetDirPath.
                if (this.OpenDir && cnt < 3)
                {
                    CyOpenFolderCommand kitOpenDir = new CyOpenFolderCommand(TargetDirPath, "Open " + ProductName);
                    m_onFinishCommands.Add(kitOpenDir);
                    cnt++;
                }

                // Launch Kit Short-cut

                if (cnt < 3 && SHORTCUT != string.Empty)
                {
                    CyAddDesktopShortcut Shortcut = new CyAddDesktopShortcut(this.ProductName, ProductMajorVersion, SHORTCUT);
                }
            }
            catch (Exception exInst)
            {
                // Any exception, such as a missing target folder, ends command building with an
                // error that carries its message. Commands already added stay in
                // m_onFinishCommands.
                return (new CyErr(exInst.Message));
            }
            return (CyErr.Ok);
        }

        // Post Uninstallation Sequence
        public CyErr UninstallSequence(ref List<CyRegPackageData> uninstallList)
        {
            if (m_uninstallIdList.Count == 0)
            {
                return CyErr.OK;
            }
            // The caller's list is passed by ref together with this product's uninstall IDs, so
            // the helper can change or replace it.
            BrileRaUtils.HandleUninstallSequence(ref uninstallList, m_uninstallIdList);
            return (CyErr.Ok);
        }

        // On Finishing the operations. EX. cleanup
        public CyErr OnFinish()
        {
            return (CyErr.Ok);
        }

        // Update the status of the prerequisites required for this product
        public CyErr UpdatePrerequisiteStatus()
        {
            // Delegates to the prerequisite manager, which receives this object to read its IDs
            // and versions.
            return (CyPrerequisiteMgr.CheckBrileRaPrerequisiteStatus(this));
        }

        // Call on already installed products so as to verfiy, handle the scenario were it was already installed or whatever
        public CyErr OnStartUp()
        {
            return CyErr.Ok;
        }

        // Call after OnInstallComplete has been called. This is a post-installation operation after the OnInstallComplete shold have been called.
        public CyErr OnInstallComplete()
        {
            // The finish commands are built only when the script step returns Ok. Either error is
            // what this method returns, because the shortcut step below does not change the
            // result.
            CyErr completeErr = HandlingScriptFiles("OnInstallComplete.bat");
            if (completeErr == CyErr.Ok)
            {
                completeErr = CreateOnFinishCommands();
            }
            // Handling the desktop shortcut
            bool shortCutFound = false;
            foreach (BrileRaCommand command in m_onFinishCommands)
            {
                // An exact type match, so a subclass of CyAddDesktopShortcut would not count as
                // found.
                if (command.GetType() == typeof(CyAddDesktopShortcut))
                {
                    shortCutFound = true;
                    break;
                }
            }
            // With SHORTCUT empty, no shortcut is added whatever the command list holds.
            if (shortCutFound == false && SHORTCUT != string.Empty)
            {
                BrileRaUtils.AddDesktopShortCut(SHORTCUT, this.ProductName, ProductMajorVersion);
            }
            
            return completeErr;
        }

        // Call for Installing a specific package post OnInstallComplete is called
        public CyErr OnInstallPackage(String packageID)
        {
            return (CyErr.Ok);
        }

        /// <summary>
        /// Call for beginning of update process
        /// </summary>
        /// <returns>Ok if everything goes well</returns>
        public CyErr OnUpdateBegin()
        {
            //This wont have a updater
            return CyErr.Ok;
        }
        /// <summary>
        /// Program to run when updte complete OnUpdateComplete
        /// </summary>
        /// <returns>Ok if every thing goes well</returns>
        public CyErr OnUpdateComplete()
        {
            //This wont have a updater
            return CyErr.Ok;
        }
        // Call for Uninstalling the product
        public CyErr OnUninstallPackage(String packageID)
        {
            return (CyErr.Ok);
        }
        /// <summary>
        /// Cleans the update and download leftovers, removes the shortcut when one is configured,
        /// and then returns the result of the uninstall script.
        /// </summary>
        public CyErr OnUnInstallComplete()
        {
            // Remove OnStartCommands file if it not removed (over-riding this function is optional)
            CheckForUpdatesDir();
            //Delete short-cut if not already deleted
            if (SHORTCUT != string.Empty)
            {
                BrileRaUtils.GetUtils().RemoveShortcut(SHORTCUT, ProductMajorVersion);
            }
            return HandlingScriptFiles("OnUnInstallComplete.bat");
        }

        // Gets the installation path for the product
        public CyErr UpdateInstalledPath()
        {
            if (m_installPath == string.Empty)
            {
                // Picks the 32-bit program files folder: the ProgramFiles(x86) variable on a
                // 64-bit OS, and the ProgramFiles special folder otherwise.
                String ProgramFilesx86 = String.Empty;
                if (BrileRaUtils.GetUtils().IsOS64bit())
                {
                    try
                    {
                        ProgramFilesx86 = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
                    }
                    catch { }
                }
                else
                {
                    ProgramFilesx86 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                }

                // Check in the registry key
                string basePath = System.IO.Path.Combine(ProgramFilesx86, @"Fabrikam\" + ProductName + @"\" + ProductMajorVersion);
                string defaultName = @"PDL301Installer.exe";
                if (Directory.Exists(basePath))
                {
                    // The first match is used when several copies exist.
                    string[] fileNames = Directory.GetFiles(basePath, defaultName, SearchOption.AllDirectories);
                    if (fileNames.Length == 0)
                    {
                        // Fallback built from the running executable: four GetDirectoryName calls,
                        // then ProductName, version, Updater and the default name. Example:
                        // C:\a\b\c\d\app.exe becomes C:\a, then
                        // C:\a\<ProductName>\<version>\Updater\<default name>.
                        this.m_installPath = Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(Application.ExecutablePath))));
                        this.m_installPath = System.IO.Path.Combine(this.m_installPath, ProductName);
                        this.m_installPath = System.IO.Path.Combine(this.m_installPath, ProductMajorVersion);
                        this.m_installPath = System.IO.Path.Combine(this.m_installPath, @"Updater");
                        this.m_installPath = System.IO.Path.Combine(this.m_installPath, defaultName);
                    }
                    else
                    {
                        m_installPath = fileNames[0];
                    }
                }
                else
                {
                    this.m_installPath = Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(Application.ExecutablePath))));
                    this.m_installPath = System.IO.Path.Combine(this.m_installPath, ProductName);
                    this.m_installPath = System.IO.Path.Combine(this.m_installPath, ProductMajorVersion);
                    this.m_installPath = System.IO.Path.Combine(this.m_installPath, @"Updater");
                    this.m_installPath = System.IO.Path.Combine(this.m_installPath, defaultName);
                }
            }
            // Returns Ok on every path. Failures from path or directory calls are not caught here.
            return CyErr.Ok;
        }

        // list of Bulletins
        public List<Bitmap> MakettingBulletinsList()
        {
            // Adds the four resource images in a fixed order, which is the order returned to the
            // dialog.
            m_bulletinImages = new List<Bitmap>();
            m_bulletinImages.Add(ProductResource.MarkettingBulletin1);
            m_bulletinImages.Add(ProductResource.MarkettingBulletin2);
            m_bulletinImages.Add(ProductResource.MarkettingBulletin3);
            m_bulletinImages.Add(ProductResource.MarkettingBulletin4);
            return (m_bulletinImages);
        }

        #endregion // Public Functions

        #region Private Functions
        // Update setup path
        private void UpdateSetupPath()
        {
            // In a CD layout, the setup file sits in the CDPATH folder under the mirror's
            // grandparent. Example: D:\Kit\Sub\catalog.xml gives D:\Kit\<CDPATH>\<SETUP>.
            if (BrileRaCommonData.PackageType == BrileRaPackageType.CD)
            {
                string tempMirror = System.IO.Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(m_currentMirror)), CDPATH);
                m_setupPath = System.IO.Path.Combine(tempMirror, SETUP);
            }
            else
            {
                // Works for both URLs and local paths by swapping the catalog file name for the
                // setup file name. If CATALOG_NAME is not in the mirror string, the setup path
                // equals the mirror unchanged.
                m_setupPath = m_currentMirror.Replace(CATALOG_NAME, SETUP);
            }
        }

        // Compute the download path
        private string ComputeFileDownloadPath()
        {
            string downloadPath = Path.GetDirectoryName(Path.GetDirectoryName(this.m_installPath));
            string xmlpath = Path.Combine(downloadPath, "updates");
            return xmlpath;
        }

        // Single Package Functions.
        private void CheckForSmallSinglePackage()
        {
            List<string> dependantIds = new List<string>();
            string fileName = string.Empty;
            try
            {
                // A prerequisite ID is kept only when "<id>_install_catalog_v3.xml" exists beside
                // the current mirror. A missing file clears every ID collected so far. Example:
                // for [A, B, C] with only B missing, the result is [C].
                foreach (string str in m_preqList)
                {
                    fileName = str + "_install_catalog_v3.xml";
                    if (File.Exists(Path.Combine(Path.GetDirectoryName(m_currentMirror), fileName)))
                    {
                        dependantIds.Add(str);
                    }
                    else
                    {
                        dependantIds.Clear();
                    }
                }
                // Assigned only after the loop finishes. If an exception is thrown, m_preqList
                // keeps its previous contents.
                m_preqList = dependantIds;
            }
            catch (Exception ex)
            {
                CyErr temp = new CyErr(ex.Message);
            }
        }

        // Handle OnInstallComplete.bat and OnUnistallComplete.bat
        public CyErr HandlingScriptFiles(string fileName)
        {
            int exitCode = 0;
            try
            {
                ProcessStartInfo processInfo = new ProcessStartInfo();
                // The script is expected beside the install executable. It runs hidden, with the
                // progress bar in marquee mode while the call waits.
                processInfo.FileName = Path.Combine(Path.GetDirectoryName(this.m_installPath), fileName);
                processInfo.WindowStyle = ProcessWindowStyle.Hidden;
                processInfo.CreateNoWindow = true;
                CyCoreProgressMgr.GetProgressMgr().Reset();
                CyCoreProgressMgr.GetProgressMgr().SetMarquee(true);
                Process runBatFile = Process.Start(processInfo);
                // Blocks the calling thread until the script ends. The exit code is read but does
                // not change the Ok result on this path.
                runBatFile.WaitForExit();
                exitCode = runBatFile.ExitCode;
                CyCoreProgressMgr.GetProgressMgr().SetMarquee(false);
                return CyErr.Ok;
            }
            catch (Exception ex)
            {
                // exitCode is still 0 unless the failure happened after the process exited, so a
                // missing script or a failed start still returns Ok.
                if (exitCode == 0)
                {
                    return CyErr.Ok;
                }
                return (new CyErr(ex.Message));
            }
        }

        // Compute Install Path
        public void ComputeInstallPath()
        {
            // The running installer is this product, so its own executable path is the install
            // path.
            if (BrileRaCommonData.ProductID == this.ProductID)
            {
                m_installPath = Application.ExecutablePath;
            }
            else
            {
                // Check in the registry key
                Dictionary<string, CyRegistryEntry> regEntries = CyReghandler.GetCyReghandler().GetInstallationData(ProductGuid.ToString());
                if (regEntries != null)
                {
                    CyRegistryEntry pathEntry = null;
                    if (regEntries.TryGetValue(REG_PATH, out pathEntry))
                    {
                        m_installPath = pathEntry.RegistryValue.ToString();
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
                // Reached only when the registry gave no path. UpdateInstalledPath then searches
                // program files or builds a path from the running executable.
                if (m_installPath == string.Empty)
                {
                    this.UpdateInstalledPath();
                }
            }
        }

        // Check for Updates Path for syncing if its there perform a Clean Up operation
        private void CheckForUpdatesDir()
        {
            string updatesPath = string.Empty;

            // The Updates folder is a sibling of the folder holding the running executable.
            // Example: C:\X\Bin\app.exe gives C:\X\Updates. Each deletion below swallows its own
            // errors, so one failure does not stop the rest.
            updatesPath = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(Application.ExecutablePath)), "Updates");
            if (updatesPath != string.Empty && Directory.Exists(updatesPath))
            {
                try
                {
                    Directory.Delete(updatesPath, true);
                }
                catch { }
            }

            // Delete Downloaded files
            try
            {
                // Deletes *.cylic files from the running executable's folder, one at a time so
                // that a locked file is skipped.
                string[] cylicFiles = Directory.GetFiles(Path.GetDirectoryName(Application.ExecutablePath), "*.cylic");
                foreach (string file in cylicFiles)
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch { }
                }
            }
            catch { }
            try
            {
                // Delete the metadata files
                string[] metadataFiles = Directory.GetFiles(Path.GetDirectoryName(Application.ExecutablePath), "*install_catalog*");
                foreach (string file in metadataFiles)
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch { }
                }
            }
            catch { }
            try
            {
                // Delete the vendor directory
                string cylicPath = System.IO.Path.GetDirectoryName(Application.ExecutablePath);
                cylicPath = System.IO.Path.Combine(cylicPath, "Fabrikam");
                Directory.Delete(cylicPath, true);
            }
            catch { }
        }

        private void UpdateMirrorInfo()
        {
            try
            {
                // First attempt, only when the shared current mirror is an existing local file:
                // use this product's catalog beside it, otherwise the catalog in the CDPATH folder
                // next to its parent folder.
                if (File.Exists(BrileRaCommonData.CurrentMirror))
                {
                    string temp = Path.Combine(Path.GetDirectoryName(BrileRaCommonData.CurrentMirror), CATALOG_NAME);
                    if (File.Exists(temp))
                    {
                        m_currentMirror = temp;
                    }
                    else
                    {
                        temp = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(BrileRaCommonData.CurrentMirror)), CDPATH);
                        temp = Path.Combine(temp, CATALOG_NAME);
                        if (File.Exists(temp))
                        {
                            m_currentMirror = temp;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is only created, not returned. The steps below run whatever the file
                // checks did.
                CyErr error = new CyErr(ex);
            }
            // With no shared update mirror, the registry's stored URL for RegistryKey overrides
            // anything found above and also becomes the update mirror.
            if (BrileRaCommonData.UpdateMirror == String.Empty)
            {
                m_currentMirror = CyReghandler.GetCyReghandler().GetUpdateUrl(RegistryKey);
                // A stored address that names a v2 catalog has its file name swapped for
                // CATALOG_NAME, so it points at this product's v3 catalog in the same folder.
                if (m_currentMirror.Contains("install_catalog_v2.xml"))
                {
                    m_currentMirror = m_currentMirror.Replace(Path.GetFileName(m_currentMirror), CATALOG_NAME);
                }
                m_updateMirror = m_currentMirror;
            }
            // Last resort, used only while either mirror is unset and a shared update mirror
            // exists: take the shared update mirror's address three levels up, then append WEBPATH
            // and CATALOG_NAME.
            if ((m_currentMirror == String.Empty || m_currentMirror == null || m_updateMirror == String.Empty || m_updateMirror == null)
                && !String.IsNullOrEmpty(BrileRaCommonData.UpdateMirror))
            {
                string webPath;
                webPath = Path.Combine(Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(BrileRaCommonData.UpdateMirror))), WEBPATH), CATALOG_NAME);
                webPath = FixUri(webPath);
                // The current mirror switches to the web catalog only when the shared current and
                // update mirrors are the same. The update mirror always takes it in this branch.
                if (BrileRaCommonData.UpdateMirror == BrileRaCommonData.CurrentMirror)
                {
                    m_currentMirror = webPath;
                }
                m_updateMirror = webPath;
                // A current mirror still null then falls back to the web catalog. An empty string
                // is left as it is.
                if (m_currentMirror == null)
                {
                    m_currentMirror = m_updateMirror;
                }
            }
        }

        #endregion // Private Functions

        // Turns a combined path back into a web address
        public static string FixUri(string baseUri)
        {
            string fixedUri = baseUri.Replace('\\', '/');
            fixedUri = fixedUri.Replace("http:/", "http://");
            fixedUri = fixedUri.Replace("https:/", "https://");
            return fixedUri;
        }

    }

    /// <summary>
    /// Static helpers that move two folders up from an install path and work on tool files under
    /// fixed subfolders there. They use no instance state.
    /// </summary>
    public class postinstallfunction
    {
        public static bool HandleCreatorToolsIni(bool delete, String installDir)
        {
            // These variables hold the 32-bit and native program files folders used to redirect
            // the root folder below.
            string ProgramFiles86 = System.Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            string ProgramFilesx64 = System.Environment.GetEnvironmentVariable("ProgramFiles");

            string actualInstallDir = installDir;
            string setupFile = @"TOOLS.INI";
            string iniFile = @"_TOOLS.INI";
            string basePath = @"PSoC Creator\import\keil\pk51\9.51";
            string Keil = "C51";
            string toolPath = "PATH=";
            try
            {
                // Two levels up from the given path. If this throws, the catch keeps the given
                // path unchanged.
                installDir = Path.GetDirectoryName(Path.GetDirectoryName(installDir));
                // Applies in a 64-bit process, or in a 32-bit process on a 64-bit OS, where
                // PROCESSOR_ARCHITEW6432 is set.
                if (IntPtr.Size == 8 || !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432")))
                {
                    // The x86 check must come first. "C:\Program Files (x86)" contains "C:\Program
                    // Files", so checking the other branch first would rewrite an x86 path into a
                    // doubled suffix.
                    if (installDir.Contains(ProgramFiles86))
                    {
                        installDir = Path.GetDirectoryName(Path.GetDirectoryName(actualInstallDir));
                    }
                    else if (installDir.Contains(ProgramFilesx64))
                    {
                        // A root under the native program files folder is moved to the 32-bit one.
                        installDir = installDir.Replace(ProgramFilesx64, ProgramFiles86);
                    }
                }

            }
            catch (Exception)
            {

            }

            string configurePath = Path.Combine(installDir, basePath);
            string readFile = Path.Combine(configurePath, iniFile);
            string writeFile = Path.Combine(configurePath, setupFile);

            // The delete flag is read only when TOOLS.INI already exists, and true is returned
            // either way. When the file is missing, the template copy below runs whatever the flag
            // says.
            if (File.Exists(writeFile))
            {
                if (delete)
                {
                    try
                    {
                        File.Delete(writeFile);
                    }
                    catch
                    {
                        // Handling exceptions
                    }
                }
                return true;
            }
            try
            {
                if (File.Exists(readFile))
                {
                    try
                    {
                        // A failure to pre-create the file is ignored. The StreamWriter below
                        // opens the same file, and a failure there returns false.
                        FileStream fs = File.Create(writeFile);
                        fs.Close();
                    }
                    catch (Exception)
                    {
                    }

                    StreamReader iniReader = new StreamReader(readFile);
                    StreamWriter setupWriter = new StreamWriter(writeFile);
                    string readLine = String.Empty;

                    while (!iniReader.EndOfStream)
                    {
                        readLine = iniReader.ReadLine();
                        // Each line that starts with "PATH=" (case-sensitive) becomes
                        // PATH="<config folder>\<tool subfolder>", quoted and with any trailing
                        // backslash trimmed. Every other line is copied unchanged.
                        if (readLine.StartsWith(toolPath))
                        {
                            readLine = string.Format("{0}\"{1}\"", toolPath, Path.Combine(configurePath, Keil).TrimEnd('\\'));
                        }
                        setupWriter.WriteLine(readLine);
                    }
                    iniReader.Close();
                    setupWriter.Close();
                }
            }
            catch (Exception)
            {
                return false;
            }
            // Also returns true when the template file is missing and nothing is written.
            return true;
        }

        /// <summary>
        /// Runs a setup script under the scripts subfolder of the root two levels above installDir,
        /// passing INSTALL or UNINSTALL and the current runtime directory.
        /// </summary>
        public static bool NGenScript(bool uninstall, string installDir)
        {
            string ngenScriptName = @"optimize_setup.bat";
            string basePath = @"PSoC Creator\scripts";
            string dotNetRunPath = System.Runtime.InteropServices.RuntimeEnvironment.GetRuntimeDirectory();
            try
            {
                // If this throws, the catch leaves installDir as given.
                installDir = Path.GetDirectoryName(Path.GetDirectoryName(installDir));
            }
            catch (Exception)
            {

            }
            string scriptPath = Path.Combine(installDir, basePath);
            string newScriptPath = Path.Combine(scriptPath, ngenScriptName);
            // With no script present, nothing runs and true is returned.
            if (File.Exists(newScriptPath))
            {
                if (!uninstall)
                {
                    ProcessStartInfo processInfo = new ProcessStartInfo();
                    processInfo.Arguments = string.Format("{0} {1}", "INSTALL", dotNetRunPath);
                    processInfo.FileName = newScriptPath;
                    processInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    processInfo.CreateNoWindow = true;
                    CyCoreProgressMgr.GetProgressMgr().Reset();
                    CyCoreProgressMgr.GetProgressMgr().SetMarquee(true);
                    // Starting the process is not guarded, so its exceptions reach the caller.
                    // Once the script exits, true is returned whatever its exit code.
                    Process runBatFile = Process.Start(processInfo);
                    runBatFile.WaitForExit();
                    int exitCode = runBatFile.ExitCode;
                    CyCoreProgressMgr.GetProgressMgr().SetMarquee(false);
                    return true;
                }
                else
                {
                    ProcessStartInfo processInfo = new ProcessStartInfo();
                    processInfo.Arguments = string.Format("{0} {1}", "UNINSTALL", dotNetRunPath);
                    processInfo.FileName = newScriptPath;
                    processInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    processInfo.CreateNoWindow = true;
                    CyCoreProgressMgr.GetProgressMgr().Reset();
                    CyCoreProgressMgr.GetProgressMgr().SetMarquee(true);
                    Process runBatFile = Process.Start(processInfo);
                    runBatFile.WaitForExit();
                    int exitCode = runBatFile.ExitCode;
                    CyCoreProgressMgr.GetProgressMgr().SetMarquee(false);
                    return true;
                }
            }
            return true;
        }
    }
}
