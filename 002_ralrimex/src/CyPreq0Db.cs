/*
 * Describes one installable product to the installer framework through ICyInstProd: fixed identity
 * values, registry names, mirror and setup locations, install and download paths, uninstall
 * package IDs and the commands shown when installation finishes. The constructor resolves
 * everything up front. Mirrors come from BrileRaCommonData when this product owns the running
 * installer, and otherwise from catalog files or the registry. The install path comes from the
 * running executable, the registry or a Program Files search, and the download path is derived
 * from it. The install path then feeds TargetDirPath, IconPath, the batch-script location and the
 * download path. OnInstallComplete runs a script before building finish commands.
 * OnUnInstallComplete deletes downloaded files before running its own script. CurrentMirror,
 * SetupPath and ProductInstallPath recompute lazily when their fields are empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Microsoft.Win32;
using Galdenia.BrileRa.Core;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;


namespace ralrimex
{
    public class CyPreq0Db : ICyInstProd
    {
        public const string PRODNAME = "PSoC Programmer";
        public const string PRODSNAME = "Programmer";
        /// <summary>
        /// Compared with BrileRaCommonData.ProductID to tell whether this product owns the
        /// running installer.
        /// </summary>
        public const string PRODID = "0";
        /// <summary>
        /// Exposed as ProductMajorVersion and passed with SHORTCUT to the shortcut helpers in
        /// OnInstallComplete and OnUnInstallComplete.
        /// </summary>
        public const string PRODMAJVER = "3.27";
        public const string PRODGID = "0";

        const string EXE = "PSoCProgrammer.exe";
        const string CATALOG_NAME = "0_install_catalog_v3.xml";

        /// <summary>
        /// Folder name looked for next to the mirror's folder in a CD layout, both when locating
        /// the catalog in UpdateMirrorInfo and when building the setup path in UpdateSetupPath.
        /// </summary>
        const string CDPATH = "PSoC Programmer";
        /// <summary>
        /// Relative web folder that UpdateMirrorInfo appends to the base it derives from the common
        /// update mirror before adding the catalog name.
        /// </summary>
        const string WEBPATH = "psocprogrammer/3.10";
        const string SETUP = "PSoCProgrammerSetup.exe";
        const string USERGUIDE = "";
        const string QSTARTGUIDE = "";

        /// <summary>
        /// Empty, so every branch guarded by SHORTCUT != string.Empty is skipped.
        /// </summary>
        const string SHORTCUT = "";
        const string PATCHVERSION = "3.27";
        /// <summary>
        /// MSIDirPath cuts the install path at the first occurrence of this text and appends it
        /// again.
        /// </summary>
        const string MSIPATH = "Programmer";

        /// <summary>
        /// Value names read from each live-update registry subkey in CreateOnFinishCommands;
        /// REG_PATH is also the key looked up in the installation data in ComputeInstallPath.
        /// </summary>
        const string REG_GID = "productgroupid";
        const string REG_VER = "releaseversion";
        const string REG_NAME = "displayName";
        const string REG_PATH = "installerpath";
        
        /// <summary>
        /// Product group whose live-update entries are scanned for an executable to launch when
        /// LaunchApp names another product.
        /// </summary>
        const string LAUNCH_GID = "2";

        /// <summary>
        /// Created empty in the constructor, filled only by CreateOnFinishCommands during
        /// OnInstallComplete, and exposed through InstallerCommands.
        /// </summary>
        List<BrileRaCommand> m_onFinishCommands;
        #region ICyInstProd Members

        List<string> m_executableList;
        /// <summary>
        /// Path or URL of this product's catalog; UpdateSetupPath and CheckForSmallSinglePackage
        /// derive locations from it.
        /// </summary>
        string m_currentMirror;
        string m_updateMirror;

        public string ProductName
        {
            get { return PRODNAME; }
        }

        public string BrileRaWelcomeString
        {
            get { return PRODNAME; }
        }

        public string ProductMajorVersion
        {
            get { return PRODMAJVER; }
        }

        /// <summary>
        /// -1 makes CreateOnFinishCommands skip the whole launch-command block.
        /// </summary>
        public int LaunchApp
        {
            get { return -1; }
        }

        /// <summary>
        /// False, so CreateOnFinishCommands never adds an open-folder command.
        /// </summary>
        public bool OpenDir
        {
            get { return false; }
        }

        public string ProductID
        {
            get { return PRODID; }
        }

        public string ProductGroupID
        {
            get { return PRODGID; }
        }

        /// <summary>
        /// Evaluates to "Programmer 3.10"; UpdateMirrorInfo reads the stored update URL under this
        /// name.
        /// </summary>
        public string RegistryKey
        {
            get { return PRODSNAME + " 3.10"; }
        }

        public System.Guid ProductGuid
        {
            get { return new Guid("DA516B86-CA87-42D0-8959-D8CE5D088E8C"); }
        }

        public string RegistrationGUID
        {
            get { return null; }
        }

        /// <summary>
        /// File name searched for recursively under TargetDirPath when the release-notes command is
        /// built.
        /// </summary>
        public string ReleaseNotes
        {
            get { return "releasenotes.pdf"; }
        }

        public string IconPath
        {
            get
            {
               return ComputeIconPath();
            }
        }

        /// <summary>
        /// Uses the folder of m_installPath, e.g.
        /// "C:\G\Programmer\Updater\psocprogrammerinstaller.exe" gives
        /// "C:\G\Programmer\Updater\Programmer.ico". Any exception, such as Path.Combine rejecting
        /// a null directory, falls back to the bare file name.
        /// </summary>
        private string ComputeIconPath()
        {
            try
            {
                return Path.Combine(Path.GetDirectoryName(m_installPath), "Programmer.ico");
            }
            catch
            {

            }
            return "Programmer.ico";


        }

        /// <summary>
        /// Empty until OnInstallComplete has run CreateOnFinishCommands.
        /// </summary>
        public List<BrileRaCommand> InstallerCommands
        {
            get {return m_onFinishCommands;}
        }

        public bool DisableMsiCaching
        {
            get { return false;}
        }

        public bool InstallDirWorkAroundRequired
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Computed on every read through MSIDirPath, so it throws whenever the install path does
        /// not contain MSIPATH.
        /// </summary>
        public string TargetDirPath
        {
            get
            {
                return MSIDirPath();
            }
        }

        public bool TargetDirValue
        {
            get { return true; }
        }

        public string InstallerDialogTitle
        {
            get { return "BrileRa for " + PRODNAME; }
        }

        public List<string> ProductExeList
        {
            get { return m_executableList; }
        }

        public Bitmap WelcomePageImage
        {
            get { return ProductResource.WelcomePageImage; }
        }

        public Bitmap FinishPageImage
        {
            get { return ProductResource.FinishPageImage; }
        }

        /// <summary>
        /// Each read replaces the stored list with a new empty one.
        /// </summary>
        public List<Bitmap> MarkettingBulletins
        {
            get
            {
                return MakettingBulletinsList();
            }
        }

        public bool NoRepairSupport
        {
            get
            {
                return false;
            }
        }

        public bool NoCompleteSupport
        {
            get
            {
                return false;
            }
        }

        string m_setupPath;
        /// <summary>
        /// Backed by m_updateMirror, which the constructor or UpdateMirrorInfo fills in.
        /// </summary>
        public string WebUpdateUrl
        {
            get { return m_updateMirror; }
            set
            {
                m_updateMirror = value;
            }
        }

        System.Version m_prereqVersion;
        public System.Version PrerequisiteMinVersion
        {
            get { return m_prereqVersion; }
            set { m_prereqVersion = value; }
        }

        bool m_mandatory;
        public bool Mandatory
        {
            get { return m_mandatory; }
            set { m_mandatory = value; }
        }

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

        string m_installPath;
        public string ProductInstallPath
        {
            get
            {
                // Only the empty string triggers recomputation; a null path is returned unchanged.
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

        CyPrerequisiteState m_state;
        public CyPrerequisiteState State
        {
            get { return m_state; }
            set { m_state = value; }
        }

        System.Version m_installerVersion;
        public System.Version BrileRaMinVersion
        {
            get { return m_installerVersion; }
            set { m_installerVersion = value; }
        }

        public string CurrentMirror
        {
            get
            {
                // UpdateMirrorInfo may still leave the mirror empty, in which case the empty value
                // is returned.
                if (m_currentMirror == null || m_currentMirror == string.Empty)
                {
                    UpdateMirrorInfo();
                }
                return m_currentMirror;
            }
            set { m_currentMirror = value; }
        }

        public string SetupPath
        {
            get
            {
                // The setup path is built once and then cached. The mirror is refreshed first only
                // when it is exactly the empty string; a null mirror goes straight to
                // UpdateSetupPath.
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

        /// <summary>
        /// Starts empty in the constructor; CheckForSmallSinglePackage may replace it with a
        /// filtered list.
        /// </summary>
        List<string> m_preqList;
        public List<string> PrerequisiteID
        {
            get { return m_preqList; }
        }

        public List<string> UninstallPackageID
        {
            get { return m_uninstallIdList; }
        }

        List<Bitmap> m_bulletinImages;
        /// <summary>
        /// Holds the package IDs "0" to "5", passed to BrileRaUtils.HandleUninstallSequence.
        /// </summary>
        List<string> m_uninstallIdList;
        #endregion

        public CyPreq0Db()
        {
            
            m_executableList = new List<string>();
            m_executableList.Add(EXE);
            m_executableList.Add("ClockProgrammer.exe");
            m_executableList.Add("USBtoI2C.exe");

            // When the running installer belongs to this product, its mirrors are taken as given.
            // Otherwise they are resolved from catalog files or the registry, and the setup path
            // is computed right away.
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
            m_prereqVersion = new System.Version();
            m_installerVersion = new System.Version();
            m_state = CyPrerequisiteState.NOT_INSTALLED;
            // Must run before ComputeFileDownloadPath below, which derives the download folder
            // from m_installPath.
            ComputeInstallPath();
            m_preqList = new List<string>();
            
                      
            m_uninstallIdList = new List<string>();
            m_uninstallIdList.Add("0");
            m_uninstallIdList.Add("1");
            m_uninstallIdList.Add("2");
            m_uninstallIdList.Add("3");
            m_uninstallIdList.Add("4");
            m_uninstallIdList.Add("5");

            // Filters m_preqList, which at this point is the list created just above.
            if (BrileRaCommonData.PackageType == BrileRaPackageType.SINGLE_PACKAGE)
            {
                CheckForSmallSinglePackage();   
            }

            m_downloadPath = ComputeFileDownloadPath();
            m_onFinishCommands = new List<BrileRaCommand>();
        }

        /// <summary>
        /// Builds the finish-page commands. With LaunchApp at -1, OpenDir false and USERGUIDE,
        /// QSTARTGUIDE and SHORTCUT empty, only the release-notes block can add an entry. count
        /// limits the later optional entries to three in total. Any exception is returned as a
        /// CyErr, and commands already added stay in the list.
        /// </summary>
        CyErr CreateOnFinishCommands()
        {
            int count = 0;
            string startPath = string.Empty;

            try
            {
                if (LaunchApp != -1)
                {
                    if (BrileRaCommonData.ProductID == LaunchApp.ToString())
                    {
                        string[] files = new string[1];
                        startPath = TargetDirPath;

                        // Searches all subfolders of TargetDirPath for the executable; with no
                        // match, files[0] throws and the outer catch returns the error.
                        files = Directory.GetFiles(startPath, EXE, SearchOption.AllDirectories);
                        if (File.Exists(files[0]) && new FileInfo(files[0]).Extension == ".exe")
                        {
                            startPath = new FileInfo(files[0]).Directory.FullName;
                            CyLaunchApplicationCommand launchCommand = new CyLaunchApplicationCommand(EXE, startPath, "Launch " + ProductName);
                            m_onFinishCommands.Add(launchCommand);
                        }
                    }
                    else
                    {
                        // Picks the live-update entry with the highest releaseversion among
                        // subkeys whose group ID is LAUNCH_GID and that carry a name, version and
                        // path. For example, entries at 3.26 and 3.27 leave the 3.27 entry's path
                        // and name.
                        string[] files = new string[1];
                        string regValue = "";
                        string appName = "";
                        CyErr err;
                        Version maxVersion = new Version(0, 0, 0, 0);
                        try
                        {
                            RegistryKey key = CyReghandler.GetCyReghandler().GetLiveUpdateKey(out err, false);
                            foreach (string linktoLiveUpKey in key.GetSubKeyNames())
                            {
                                RegistryKey tempKey = key.OpenSubKey(linktoLiveUpKey);
                                Object gid = tempKey.GetValue(REG_GID);
                                if (gid != null)
                                {
                                    if (gid.ToString() == LAUNCH_GID)
                                    {													   
                                        Object dispName = tempKey.GetValue(REG_NAME);
                                        Object version = tempKey.GetValue(REG_VER);
                                        Object path = tempKey.GetValue(REG_PATH);

                                        if ((dispName != null) && (version != null) && (path != null))
                                        {
                                            // Version parsing throws on a malformed string; the
                                            // catch below ends the search without adding a command
                                            // and without failing the method.
                                            Version ver = new Version(version.ToString());
                                            if (ver > maxVersion)
                                            {
                                                maxVersion = ver;
                                                regValue = path.ToString();
                                                appName = dispName.ToString();
                                            }
                                        }
                                    }
                                }
                            }

                            if (regValue.Length > 0)
                            {
                                // Searches from the parent of the folder holding the registered
                                // installer path.
                                files = Directory.GetFiles(Path.Combine(Path.GetDirectoryName(regValue), ".."), EXE, SearchOption.AllDirectories);
                                if (File.Exists(files[0]) && new FileInfo(files[0]).Extension == ".exe")
                                {
                                    startPath = new FileInfo(files[0]).Directory.FullName;
                                    CyLaunchApplicationCommand launchCommand = new CyLaunchApplicationCommand(EXE, startPath, "Launch " + appName);
                                    m_onFinishCommands.Add(launchCommand);
                                    count++;
                                }
                            }
                        }
                        catch (Exception ee)
                        {
                            err = new CyErr(ee.Message);
                        }


                    }
                }

                // ReleaseNotes is a non-empty constant, so this search always runs. A missing file
                // makes releaseNotesFiles[0] throw, and the method returns that error.
                if (ReleaseNotes != string.Empty)
                {
                    string[] releaseNotesFiles = new string[1];
                    startPath = TargetDirPath;

                    releaseNotesFiles = Directory.GetFiles(startPath, ReleaseNotes, SearchOption.AllDirectories);
                    if (File.Exists(releaseNotesFiles[0]) && new FileInfo(releaseNotesFiles[0]).Extension == ".pdf")
                    {
                        startPath = new FileInfo(releaseNotesFiles[0]).Directory.FullName;
                        CyLaunchApplicationCommand releaseNote = new CyLaunchApplicationCommand(ReleaseNotes, startPath, "View Release Notes");
                        m_onFinishCommands.Add(releaseNote);
                        count++;
                    }
                }

                if (USERGUIDE != string.Empty)
                {
                    startPath = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "..");
                    startPath = Path.Combine(startPath, "Documentation");
                    CyLaunchApplicationCommand userGuide = new CyLaunchApplicationCommand(USERGUIDE, startPath, "View User Guide");
                    m_onFinishCommands.Add(userGuide);
                    count++;
                }

                // Like the open-folder and shortcut checks below, this only applies while fewer
                // than three counted commands exist.
                if ((QSTARTGUIDE != string.Empty) && (count < 3))
                {
                    startPath = TargetDirPath;
                    CyLaunchApplicationCommand qStartGuide = new CyLaunchApplicationCommand(EXE, startPath, "View Quick Start Guide");
                    m_onFinishCommands.Add(qStartGuide);
                    count++;
                }




                if (OpenDir && (count < 3))
                {
                    CyOpenFolderCommand openFolderCommand = new CyOpenFolderCommand(TargetDirPath, "Open " + ProductName);
                    m_onFinishCommands.Add(openFolderCommand);
                    count++;
                }
                if ((count < 3) && (SHORTCUT != string.Empty))
                {
                    CyAddDesktopShortcut addShortcut = new CyAddDesktopShortcut(ProductName, ProductMajorVersion, SHORTCUT);
                }
                return (CyErr.Ok);
            }
            catch (Exception ee)
            {
                return (new CyErr(ee.Message));
            }
        }

        public string MSIDirPath()
        {
            // Requires m_installPath to contain MSIPATH; otherwise IndexOf returns -1 and
            // Substring throws. The path is cut at the first "Programmer" and rebuilt, e.g.
            // "C:\Program Files (x86)\Galdenia\Programmer\Updater\psocprogrammerinstaller.exe"
            // becomes "C:\Program Files (x86)\Galdenia\Programmer".
            int index = m_installPath.IndexOf(MSIPATH);
            string thePath = m_installPath.Substring(0, index);

            if (MSIPATH == "")
            {
                return Path.GetFullPath(thePath);
            }

            return Path.GetFullPath(Path.Combine(Path.GetFullPath(thePath), MSIPATH));
        }

        #region ICyInstProd Members

        /// <summary>
        /// An empty ID list leaves uninstallList untouched; otherwise the shared helper adjusts the
        /// list by reference.
        /// </summary>
        public CyErr UninstallSequence(ref List<CyRegPackageData> uninstallList)
        {
            if (m_uninstallIdList.Count == 0)
            {
                return CyErr.OK;
            }
            BrileRaUtils.HandleUninstallSequence(ref uninstallList, m_uninstallIdList);
            return (CyErr.Ok);
        }
        
        public CyErr OnFinish()
        {
            return CyErr.Ok;
        }

        /// <summary>
        /// Delegates to the shared prerequisite manager, passing this product so it can read the
        /// version and state properties.
        /// </summary>
        public CyErr UpdatePrerequisiteStatus()
        {
            return CyPrerequisiteMgr.CheckBrileRaPrerequisiteStatus(this);
        }

        public CyErr OnStartUp()
        {
            return CyErr.Ok;
        }

        /// <summary>
        /// Finish commands are built only if the post-install script reports Ok. The shortcut check
        /// after it is skipped because SHORTCUT is empty.
        /// </summary>
        public CyErr OnInstallComplete()
        {
            CyErr err = HandlingScriptFiles("OnInstallComplete.bat");
            if (err == CyErr.Ok)
            {
                err = CreateOnFinishCommands();
            }

            if (SHORTCUT != string.Empty)
            {
                bool shortcut = false;
                foreach (BrileRaCommand det in m_onFinishCommands)
                {
                    if (det.GetType() == typeof(CyAddDesktopShortcut))
                    {
                        shortcut = true;
                    }
                }
                if (!shortcut)
                {
                    BrileRaUtils.AddDesktopShortCut(SHORTCUT, ProductName, ProductMajorVersion);
                }
            }
            
            return (err);
        }

        public CyErr OnInstallPackage(String packageID)
        {
            return (CyErr.Ok);
        }

        public CyErr OnUpdateBegin()
        {
            return (CyErr.Ok);
        }

        public CyErr OnUpdateComplete()
        {
            return (CyErr.Ok);
        }

        public CyErr OnUninstallPackage(String packageID)
        {
            return (CyErr.Ok);
        }

        /// <summary>
        /// Cleanup runs before the uninstall script, and the script's result becomes the method's
        /// result.
        /// </summary>
        public CyErr OnUnInstallComplete()
        {
            //delete the downloaded files
            CheckForUpdatesDir();
            
            if (SHORTCUT != string.Empty)
            {
                BrileRaUtils.GetUtils().RemoveShortcut(SHORTCUT, ProductMajorVersion);
            }

            return (HandlingScriptFiles("OnUnInstallComplete.bat"));
        }

        //adding this api to set installed path if not done
        public CyErr UpdateInstalledPath()
        {
            // Does nothing when a path is already set. The first installer found under Program
            // Files (x86) on 64-bit systems, or Program Files otherwise, in Galdenia\Programmer is
            // used. Without one, the path is built four levels above the executable: for
            // "D:\a\b\c\d\x.exe" it is "D:\a\Programmer\Updater\psocprogrammerinstaller.exe".
            if (this.m_installPath == string.Empty)
            {
                string installDir = string.Empty;
                if (BrileRaUtils.GetUtils().IsOS64bit())
                {
                    try
                    {
                        installDir = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
                    }
                    catch
                    {
                    }
                }
                else
                {
                    installDir = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                }
                string progDir = Path.Combine(installDir, "Galdenia\\Programmer");
                string installerName = ("psocprogrammerinstaller.exe");
                if (Directory.Exists(progDir) == true)
                {
                    string[] installerPath = Directory.GetFiles(progDir, installerName, SearchOption.AllDirectories);
                    if (installerPath.Length == 0)
                    {
                        m_installPath = Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(Application.ExecutablePath))));
                        m_installPath = Path.Combine(m_installPath, "Programmer");
                        m_installPath = Path.Combine(m_installPath, "Updater");
                        m_installPath = Path.Combine(m_installPath, installerName);
                    }
                    else
                    {
                        m_installPath = installerPath[0];
                    }
                }
                else
                {
                    m_installPath = Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(Application.ExecutablePath))));
                    m_installPath = Path.Combine(m_installPath, "Programmer");
                    m_installPath = Path.Combine(m_installPath, "Updater");
                    m_installPath = Path.Combine(m_installPath, installerName);
                }
            }

            return CyErr.Ok;
        }
        #endregion

        #region Marketting bulletins
        /// <summary>
        /// Returns a new empty list on every call and replaces the stored one.
        /// </summary>
        public List<Bitmap> MakettingBulletinsList()
        {
            m_bulletinImages = new List<Bitmap>();
            return m_bulletinImages;
        }
        #endregion

        /// <summary>
        /// In a CD layout the setup file sits in CDPATH beside the mirror's folder. For the mirror
        /// "E:\disk\Prog\0_install_catalog_v3.xml" this gives "E:\disk\PSoC
        /// Programmer\PSoCProgrammerSetup.exe". Otherwise the catalog file name in the mirror is
        /// swapped for the setup name; a mirror without that name is used unchanged.
        /// </summary>
        private void UpdateSetupPath()
        {
            if (BrileRaCommonData.PackageType == BrileRaPackageType.CD)
            {
                string rootofWeb = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(m_currentMirror)), CDPATH);
                m_setupPath = Path.Combine(rootofWeb, SETUP);
            }
            else
            {
                m_setupPath = m_currentMirror.Replace(CATALOG_NAME, SETUP);
            }
        }
        

        private string m_downloadPath;

        #region ICyInstProd Members


        public string FileDownloadPath
        {
            get { return m_downloadPath; }
        }

        #endregion

        private string ComputeFileDownloadPath()
        {
            string mirrorDir = Path.GetDirectoryName(Path.GetDirectoryName(m_installPath));
            string downloadDir = Path.Combine(mirrorDir, "updates");
            return downloadDir;
        }

        /// <summary>
        /// Keeps the IDs whose catalog file exists in the mirror's folder. A missing catalog clears
        /// everything collected so far, so only IDs after the last missing one survive: [A, B, C]
        /// with B missing leaves [C]. An exception leaves m_preqList unchanged.
        /// </summary>
        private void CheckForSmallSinglePackage()
        {
            List<string> tempList = new List<string>();

            string temp = string.Empty;
            try
            {
                foreach (string ID in m_preqList)
                {
                    temp = ID + "_install_catalog_v3.xml";
                    if (File.Exists(Path.Combine(Path.GetDirectoryName(m_currentMirror), temp)))
                    {
                        tempList.Add(ID);
                    }
                    else
                    {
                        tempList.Clear();
                    }
                }

                m_preqList = tempList;
            }
            catch (Exception ee)
            {
                CyErr myerr = new CyErr(ee.Message);
            }
        }

       
        /// <summary>
        /// Runs the named script from the install path's folder with no window and waits for it,
        /// showing a marquee meanwhile. The exit code is read but Ok is returned regardless. An
        /// exception thrown before the exit code is read leaves val at 0, so that path also returns
        /// Ok.
        /// </summary>
        public CyErr HandlingScriptFiles(string fileName)
        {
            int val = 0;
            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = Path.Combine(Path.GetDirectoryName(m_installPath), fileName);
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                startInfo.CreateNoWindow = true;
                CyCoreProgressMgr.GetProgressMgr().Reset();
                CyCoreProgressMgr.GetProgressMgr().SetMarquee(true);
                Process proc = Process.Start(startInfo);
                proc.WaitForExit();
                val = proc.ExitCode;
                CyCoreProgressMgr.GetProgressMgr().SetMarquee(false);
                return (CyErr.Ok);
            }
            catch (Exception ee)
            {
                if (val == 0)
                {
                    return (CyErr.Ok);
                }
                return (new CyErr(ee.Message));
            }
        }

        /// <summary>
        /// The owning product uses its own executable path. Any other product reads REG_PATH from
        /// the registry data stored under its GUID and returns as soon as it is found. Without it,
        /// the path is set empty and UpdateInstalledPath searches the file system.
        /// </summary>
        public void ComputeInstallPath()
        {            
            if (BrileRaCommonData.ProductID == ProductID)
            {
                m_installPath = Application.ExecutablePath;
            }
            else
            {
                Dictionary<string, CyRegistryEntry> reqEntry = CyReghandler.GetCyReghandler().GetInstallationData(ProductGuid.ToString());
                if (reqEntry != null)
                {
                    CyRegistryEntry value = null;
                    if (reqEntry.TryGetValue(REG_PATH, out value))
                    {
                        m_installPath = value.RegistryValue.ToString();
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

                if (m_installPath == string.Empty)
                {
                    UpdateInstalledPath();
                }
            }
        }

        /// <summary>
        /// Each deletion has its own try block, so one failure does not stop the rest. It removes
        /// the "Updates" folder in the parent of the executable's folder, then the *.cylic and
        /// *install_catalog* files and the Galdenia subfolder beside the executable.
        /// </summary>
        private void CheckForUpdatesDir()
        {
            string DirToDelete = string.Empty;
            DirToDelete = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(Application.ExecutablePath)), "Updates");

            if (DirToDelete != string.Empty && Directory.Exists(DirToDelete))
            {
                try
                {
                    Directory.Delete(DirToDelete, true);
                }
                catch
                {
                }
            }
            //delete the downloaded license files if any
            try
            {
                string[] cylicFiles = Directory.GetFiles(Path.GetDirectoryName(Application.ExecutablePath), "*.cylic");
                foreach (string filename in cylicFiles)
                {
                    try
                    {
                        File.Delete(filename);
                    }
                    catch { }
                }
            }
            catch
            {
            }

            try
            {
                string[] cyiucFiles = Directory.GetFiles(Path.GetDirectoryName(Application.ExecutablePath), "*install_catalog*");
                foreach (string item in cyiucFiles)
                {
                    try
                    {
                        File.Delete(item);
                    }
                    catch
                    { }
                }
            }
            catch { }

            string filepath;
            try
            {
                filepath = Path.GetDirectoryName(Application.ExecutablePath);
                filepath = Path.Combine(filepath, "Galdenia");
                Directory.Delete(filepath, true);
            }
            catch
            {
            }
        }
        
        /// <summary>
        /// Resolves mirrors in three stages. First, it looks for this product's catalog beside the
        /// common current mirror, or in the CDPATH folder next to it, when that mirror is a local
        /// file. Second, without a common update mirror, it takes the registry URL and uses it for
        /// both mirrors. Third, if either mirror is still empty and a common update mirror exists,
        /// it derives a web URL from it.
        /// </summary>
        private void UpdateMirrorInfo()
        {
            CyErr err;
            try
            {
                if (File.Exists(BrileRaCommonData.CurrentMirror))
                {
                    string currentMirrorPath = Path.Combine(Path.GetDirectoryName(BrileRaCommonData.CurrentMirror), CATALOG_NAME);

                    if (File.Exists(currentMirrorPath))
                    {
                        m_currentMirror = currentMirrorPath;
                    }
                    else
                    {
                        currentMirrorPath = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(BrileRaCommonData.CurrentMirror)), CDPATH);
                        currentMirrorPath = Path.Combine(currentMirrorPath, CATALOG_NAME);
                        if (File.Exists(currentMirrorPath))
                        {
                            m_currentMirror = currentMirrorPath;
                        }
                    }
                }
            }
            catch (Exception ee)
            {
                err = new CyErr(ee);
            }
           
            // Runs even when the first stage found a local catalog, overwriting it. A stored v2
            // catalog name is upgraded to the v3 file name.
            if (BrileRaCommonData.UpdateMirror == string.Empty)
            {
                m_currentMirror = CyReghandler.GetCyReghandler().GetUpdateUrl(RegistryKey);
                if (m_currentMirror.Contains("install_catalog_v2.xml"))
                {
                    m_currentMirror = m_currentMirror.Replace(Path.GetFileName(m_currentMirror), CATALOG_NAME);
                }
                m_updateMirror = m_currentMirror;
            }

            if (((m_currentMirror == string.Empty) || (m_currentMirror == null) 
                || (m_updateMirror == string.Empty) || (m_updateMirror == null)) && !string.IsNullOrEmpty(BrileRaCommonData.UpdateMirror))
            {
                // Goes three directory levels above the common update mirror, then appends WEBPATH
                // and the catalog name. Path.Combine inserts backslashes, which FixUri turns back
                // into URL form.
                string updatemirror = Path.Combine(Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(BrileRaCommonData.UpdateMirror))), WEBPATH), CATALOG_NAME);
                updatemirror = FixUri(updatemirror);
                // The current mirror follows the derived URL only when both common mirrors are the
                // same, or when it is still null.
                if (BrileRaCommonData.UpdateMirror == BrileRaCommonData.CurrentMirror)
                {
                    m_currentMirror = updatemirror;
                }
                m_updateMirror = updatemirror;
                if (m_currentMirror == null)
                {
                    m_currentMirror = m_updateMirror;
                }
            }
        }

        // fix up Uri string
        public static string FixUri(string baseUri)
        {
            string newUri = baseUri.Replace('\\', '/');
            newUri = newUri.Replace("http:/", "http://");
            newUri = newUri.Replace("https:/", "https://");
            return newUri;
        }
    }
}
