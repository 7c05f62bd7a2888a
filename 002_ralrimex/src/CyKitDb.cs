/*
 * Describes one development kit to an installer framework: fixed names, IDs and paths, and the
 * work needed to find where the kit lives and what to offer when installation ends. The
 * constructor sets up shared state in a fixed order: first the catalog mirrors (copied from
 * BrileRaCommonData or found by UpdateMirrorInfo) and the setup path, then the install path (from
 * the registry, or built by UpdateInstalledPath), then the prerequisite list, then the download
 * path derived from the install path. m_installPath is the anchor for most other paths:
 * MSIDirPath, the icon, the download folder and the batch scripts all come from it.
 * OnInstallComplete runs a batch script, optionally runs post-install steps for the product stored
 * by OptimizeOnFinish, and then builds finish-page commands by searching the target folder and the
 * live-update registry. OnUnInstallComplete deletes leftovers beside the running executable before
 * running the uninstall script.
 */
using System;
using System.Collections.Generic;
using Galdenia.BrileRa.Core;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;

namespace ralrimex
{
    public class CyKitDb: ICyInstProd, ICySmartKit
    {
        #region "Constants"
        /// <summary>
        /// File name searched for when launch commands are built, and the only entry placed in
        /// ProductExeList.
        /// </summary>
        private const string EXE = "psoc_creator.exe";
        /// <summary>
        /// Catalog file name used to find this kit's mirror; UpdateSetupPath swaps it for SETUP
        /// inside a web mirror path.
        /// </summary>
        private const string CATALOG_NAME = "285_install_catalog_v3.xml";
        /// <summary>
        /// Serves as product name and welcome string, as a folder name in disc layouts, and as the
        /// marker MSIDirPath cuts m_installPath at.
        /// </summary>
        private const string CDPATH = "CY8CKIT-149 PSoC 4100S Plus Prototyping Kit";
        /// <summary>
        /// Appended to the update mirror's third-level parent when a web mirror has to be built in
        /// UpdateMirrorInfo.
        /// </summary>
        private const string WEBPATH = "cy8ckit149/1.0";
        private const string SETUP = "CY8CKIT149Setup.exe";
        private const string USERGUIDE = "CY8CKIT-149_Kit_Guide.pdf";
        /// <summary>
        /// When empty, the KitProg guide lookup in CreateOnFinishCommands is skipped; when set, it
        /// is searched for under TargetDirPath like the other guides.
        /// </summary>
        private const string KITPROGGUIDE = "";
        /// <summary>
        /// Guards the desktop shortcut steps in CreateOnFinishCommands, OnInstallComplete and
        /// OnUnInstallComplete; an empty value turns them off.
        /// </summary>
        private const string SHORTCUT = "";
        private const string UPDATEEXE = "cyliveupdate.exe";
        /// <summary>
        /// Exposed as ProductMajorVersion, so it becomes the version folder in built install paths
        /// and the suffix of RegistryKey.
        /// </summary>
        private const string PATCHVERSION = "1.0";
        /// <summary>
        /// Relative path that MSIDirPath appends to the prefix it cuts from m_installPath; when
        /// empty, the prefix alone is returned.
        /// </summary>
        private const string MSIPATH = "CY8CKIT-149 PSoC 4100S Plus Prototyping Kit/1.0";
        /// <summary>
        /// Value names read from each live-update registry subkey when choosing the application to
        /// launch; REG_PATH also keys the installation data in ComputeInstallPath.
        /// </summary>
        private const string REG_GID = "productgroupid";
        private const string REG_VER = "releaseversion";
        private const string REG_NAME = "displayName";
        private const string REG_PATH = "installerpath";
        /// <summary>
        /// Registry group id a live-update subkey must have, compared as a string, to be a launch
        /// candidate.
        /// </summary>
        private const string LAUNCH_GID = "1";
        #endregion

        #region "PrivateMembers"
        /// <summary>
        /// Created empty in the constructor and appended to by CreateOnFinishCommands;
        /// InstallerCommands hands out this same list, not a copy.
        /// </summary>
        private List<BrileRaCommand> m_onFinishCommands;
        private List<string> m_executableList;
        /// <summary>
        /// Path or URL of this kit's catalog file, set in the constructor or by UpdateMirrorInfo;
        /// UpdateSetupPath and CheckForSmallSinglePackage derive from it.
        /// </summary>
        private string m_currentMirror;
        private string m_updateMirror;
        private CyPrerequisiteState m_state;
        private string m_setupPath;
        private Version m_prereqVersion;
        private Version m_installerVersion;
        private bool m_mandatory;
        /// <summary>
        /// Full path of an executable file, not a folder: the running program, the registry
        /// installer path, or a built Updater path. Callers take GetDirectoryName of it.
        /// </summary>
        private string m_installPath;
        /// <summary>
        /// Prerequisite product IDs, filled in the constructor and possibly pruned by
        /// CheckForSmallSinglePackage.
        /// </summary>
        private List<string> m_preqList;
        private List<Bitmap> m_bulletinImages;
        /// <summary>
        /// Created empty; nothing in this class adds to it, though callers holding the list through
        /// UninstallPackageID can.
        /// </summary>
        private List<string> m_uninstallIdList;
        /// <summary>
        /// The "updates" folder two levels above m_installPath, fixed once in the constructor.
        /// </summary>
        private string m_downloadPath;
        #endregion

        public string ProductName { get { return CDPATH; } }
        public string BrileRaWelcomeString { get { return CDPATH; } }
        public string ProductMajorVersion { get { return (PATCHVERSION); } }
        /// <summary>
        /// Compared as a string with BrileRaCommonData.ProductID in CreateOnFinishCommands; -1
        /// disables the launch entries.
        /// </summary>
        public int LaunchApp { get { return (135); } }
        public bool OpenDir { get { return (false); } }
        public string ProductID { get { return ("285"); } }
        public string ProductGroupID { get { return ("285"); } }
        /// <summary>
        /// Evaluates to the kit name, a space and the version, e.g. "CY8CKIT-149 PSoC 4100S Plus
        /// Prototyping Kit 1.0"; UpdateMirrorInfo looks up the update URL under it.
        /// </summary>
        public string RegistryKey { get { return ("CY8CKIT-149 PSoC 4100S Plus Prototyping Kit" + " " + ProductMajorVersion); } }
        public Guid ProductGuid { get { return (new Guid("160FF3EB-3C23-40B5-881A-1BFE0A932E2F")); } }
        public string RegistrationGUID { get { return (null); } }
        public string ReleaseNotes { get { return ("CY8CKIT-149_Release_Notes.pdf"); } }
        public string IconPath { get { return ComputeIconPath(); } }
        #region "ICyInstProd Members"

        public List<BrileRaCommand> InstallerCommands { get { return (m_onFinishCommands); } }
        public bool DisableMsiCaching { get { return false; } }
        public bool InstallDirWorkAroundRequired { get { return false; } }
        /// <summary>
        /// Recomputed on every read through MSIDirPath, so reading it throws when m_installPath
        /// does not contain CDPATH.
        /// </summary>
        public string TargetDirPath { get { return (MSIDirPath()); } }
        public bool TargetDirValue { get { return false; } }
        public string InstallerDialogTitle { get { return ("BrileRa for CY8CKIT-149 PSoC 4100S Plus Prototyping Kit"); } }
        public List<string> ProductExeList { get { return m_executableList; } }
        public Bitmap WelcomePageImage { get { return (ProductResource.WelcomePageImage); } }
        public Bitmap FinishPageImage { get { return (ProductResource.FinishPageImage); } }
        /// <summary>
        /// Each read builds a fresh list of four bitmaps.
        /// </summary>
        public List<Bitmap> MarkettingBulletins { get { return (MakettingBulletinsList()); } }
        public bool NoRepairSupport { get { return false; } }
        public bool NoCompleteSupport { get { return false; } }
        public string WebUpdateUrl { get { return (m_updateMirror); }
            set
            {
                m_updateMirror = value;
            }
        }
        public Version PrerequisiteMinVersion { get { return (m_prereqVersion); }
            set
            {
                m_prereqVersion = value;
            }
        }
        public bool Mandatory { get { return (m_mandatory); }
            set
            {
                m_mandatory = value;
            }
        }
        public bool BrileRaPrerequisite { get { return (true); } }
        public bool RegKitInfoXml { get { return (true); } }
        public bool CySmartKitInfoXml { get { return (true); } }
        /// <summary>
        /// Recomputes only when the path equals string.Empty; any other value, including null, is
        /// returned as is.
        /// </summary>
        public string ProductInstallPath { get { if (m_installPath == string.Empty) ComputeInstallPath(); return (m_installPath); } }
        public string CatalogFileName { get { return (CATALOG_NAME); } }
        public CyPrerequisiteState State { get { return (m_state); }
            set
            {
                m_state = value;
            }
        }
        public Version BrileRaMinVersion { get { return (m_installerVersion); } 
            set
            {
                m_installerVersion = value;
            }
        }
        /// <summary>
        /// Reruns UpdateMirrorInfo when the mirror is null or empty, and returns whatever that
        /// leaves, which can still be empty.
        /// </summary>
        public string CurrentMirror { get { if (m_currentMirror == null || m_currentMirror == string.Empty) UpdateMirrorInfo(); return (m_currentMirror); }
            set
            {
                m_currentMirror = value;
            }
        }
        /// <summary>
        /// Built on first read: the mirror is refreshed first only when it is exactly string.Empty,
        /// then UpdateSetupPath derives the setup path from it.
        /// </summary>
        public string SetupPath { get { if (string.IsNullOrEmpty(m_setupPath)) { if (m_currentMirror == string.Empty) UpdateMirrorInfo(); UpdateSetupPath(); }  return (m_setupPath);} }
        public List<string> PrerequisiteID { get { return m_preqList; } }
        public List<string> UninstallPackageID
        {
            get
            {
                return (m_uninstallIdList);
            }
        }
        public string FileDownloadPath
        {
            get
            {
                return (m_downloadPath);
            }
        }
        #endregion

        public CyKitDb()
        {
            m_executableList = new List<string>();
            // The program EXE is the single entry of ProductExeList.
            m_executableList.Add(EXE);
            // When this kit is the product being run, the shared mirrors are used as is.
            // UpdateSetupPath is not called on this path; SetupPath fills it on first read.
            if (BrileRaCommonData.ProductID == this.ProductID)
            {
                m_currentMirror = BrileRaCommonData.CurrentMirror;
                m_updateMirror = BrileRaCommonData.UpdateMirror;
            }
            else
            {
                // Otherwise the kit finds its own catalog from the shared mirror, then derives the
                // setup path from it right away.
                UpdateMirrorInfo();
                UpdateSetupPath();
            }
            m_mandatory = true;
            m_prereqVersion = new Version();
            m_installerVersion = new Version();
            m_state = CyPrerequisiteState.NOT_INSTALLED;
            // Must come before ComputeFileDownloadPath below, which takes its folder from
            // m_installPath.
            ComputeInstallPath();
            m_preqList = new List<string>();
            // Each ID is later checked against a catalog named "<id>_install_catalog_v3.xml"
            // beside the current mirror.
            m_preqList.Add("0");
            m_preqList.Add("278");
            m_preqList.Add("276");
            m_uninstallIdList = new List<string>();
            //we need to make sure the corresponding prereqs exist before proceeding
            if (BrileRaCommonData.PackageType == BrileRaPackageType.SINGLE_PACKAGE)
            {
                // Keeps only the prerequisites whose catalog files sit next to the current mirror.
                CheckForSmallSinglePackage();
            }
            m_downloadPath = ComputeFileDownloadPath();
            m_onFinishCommands = new List<BrileRaCommand>();
        }

        /// <summary>
        /// Appends finish-page commands in a fixed order: application launch, release notes, kit
        /// guide, KitProg guide, folder, update manager. appCount tracks most of the added entries
        /// so the folder command appears only when fewer than three came before it. The
        /// release-notes and kit-guide lookups have their own empty catch, so a missing file skips
        /// just that entry. An exception anywhere else returns an error, and entries already added
        /// stay in the list.
        /// </summary>
        private CyErr CreateOnFinishCommands()
        {
            int appCount = 0;      
            string fPath = string.Empty;
            try
            {

                if (LaunchApp != -1)
                {
                    //launch self to install a product
                    if (BrileRaCommonData.ProductID == LaunchApp.ToString())
                    {
                        string[] exes = new string[1];
                        fPath = TargetDirPath;
                        // Unlike the document lookups, this search has no inner try, so a missing
                        // target folder ends the whole method through the outer catch.
                        exes = Directory.GetFiles(fPath, CyKitDb.EXE, SearchOption.AllDirectories);
                        if (exes.Length > 0 && File.Exists(exes[0]))
                        {
                            FileInfo fi = new FileInfo(exes[0]);
                            if (fi.Extension == ".exe")
                            {
                                fPath = fi.Directory.FullName;
                                CyLaunchApplicationCommand cLaunchAppCommand;
                                cLaunchAppCommand = new CyLaunchApplicationCommand(CyKitDb.EXE, fPath, "Launch" + " " + ProductName);
                                m_onFinishCommands.Add(cLaunchAppCommand);
                            }
                        }
                    }
                    else
                    {
                        // locating the newest installed product with group id = 1
                        string[] exes = new string[1];
                        string filepath = "";
                        string dName = "";
                        Version ver = new Version(0, 0, 0, 0);
                        CyErr err;
                        try
                        {
                            RegistryKey luRoot = CyReghandler.GetCyReghandler().GetLiveUpdateKey(out err, false);
                            foreach (string subkeyName in luRoot.GetSubKeyNames())
                            {
                                RegistryKey subKey = luRoot.OpenSubKey(subkeyName);
                                Object gidObj = subKey.GetValue(REG_GID);
                                if (null != gidObj)
                                {
                                    if (gidObj.ToString() == LAUNCH_GID)
                                    {
                                        Object dNameObj = subKey.GetValue(REG_NAME);
                                        Object verObj = subKey.GetValue(REG_VER);
                                        Object pathObj = subKey.GetValue(REG_PATH);
                                        if (null != dNameObj && null != verObj && null != pathObj)
                                        {
                                            Version v = new Version(verObj.ToString());
                                            // The comparison is strictly greater, so among equal
                                            // versions the first subkey listed wins.
                                            if (v > ver)
                                            {
                                                ver = v;
                                                filepath = pathObj.ToString();
                                                dName = dNameObj.ToString();
                                            }
                                        }
                                    }
                                }
                            }

                            //we have an eleigible app launch command
                            if (filepath.Length > 0)
                            {
                                // Searches from one folder above the installer's folder, e.g.
                                // installer "C:\P\4.2\bin\inst.exe" searches all of "C:\P\4.2". If
                                // nothing is found, reading exes[0] throws into the empty catch
                                // and no command is added.
                                exes = Directory.GetFiles(Path.Combine(Path.GetDirectoryName(filepath), ".."), CyKitDb.EXE, SearchOption.AllDirectories);
                                if (File.Exists(exes[0]))
                                {
                                    FileInfo fi = new FileInfo(exes[0]);
                                    if (fi.Extension == ".exe")
                                    {
                                        fPath = fi.Directory.FullName;
                                        CyLaunchApplicationCommand cLaunchAppCommand;
                                        cLaunchAppCommand = new CyLaunchApplicationCommand(CyKitDb.EXE, fPath, "Launch" + " " + dName);
                                        m_onFinishCommands.Add(cLaunchAppCommand);
                                        ++appCount;
                                    }
                                }

                            }
                        }
                        catch { }

                    }

                }

                // we have release notes
                if (ReleaseNotes != string.Empty)
                {
                    try
                    {
                        string[] fNames = new string[1];
                        fPath = TargetDirPath;
                        // Recursive search by exact file name; the first match decides the folder
                        // the command opens in.
                        fNames = Directory.GetFiles(fPath, ReleaseNotes, SearchOption.AllDirectories);
                        if (File.Exists(fNames[0]))
                        {
                            FileInfo fi = new FileInfo(fNames[0]);
                            if (fi.Extension == ".pdf")
                            {
                                fPath = fi.Directory.FullName;
                                CyLaunchApplicationCommand cLaunchAppCommand;
                                cLaunchAppCommand = new CyLaunchApplicationCommand(ReleaseNotes, fPath, "View Release Notes");
                                m_onFinishCommands.Add(cLaunchAppCommand);
                                ++appCount;
                            }

                        }
                    }
                    catch { }
                }

                // user guide
                if (USERGUIDE != string.Empty)
                {
                    try
                    {
                        string[] fNames = new string[1];
                        fPath = TargetDirPath;
                        fNames = Directory.GetFiles(fPath, USERGUIDE, SearchOption.AllDirectories);
                        if (File.Exists(fNames[0]))
                        {
                            FileInfo fi = new FileInfo(fNames[0]);
                            if (fi.Extension == ".pdf")
                            {
                                fPath = fi.Directory.FullName;
                                CyLaunchApplicationCommand cLaunchAppCommand;
                                cLaunchAppCommand = new CyLaunchApplicationCommand(USERGUIDE, fPath, "View Kit Guide");
                                m_onFinishCommands.Add(cLaunchAppCommand);
                                ++appCount;
                            }

                        }
                    }
                    catch { }
                }

                // This lookup has no inner try, so a failure here reaches the outer catch and
                // stops the update-manager entry from being added.
                if (KITPROGGUIDE != string.Empty)
                {
                    string[] fNames = new string[1];
                    fPath = TargetDirPath;
                    fNames = Directory.GetFiles(fPath, KITPROGGUIDE, SearchOption.AllDirectories);
                    if (File.Exists(fNames[0]))
                    {
                        FileInfo fi = new FileInfo(fNames[0]);
                        if (fi.Extension == ".pdf")
                        {
                            fPath = fi.Directory.FullName;
                            CyLaunchApplicationCommand cLaunchAppCommand;
                            cLaunchAppCommand = new CyLaunchApplicationCommand(KITPROGGUIDE, fPath, "View KitProg2 User Guide");
                            m_onFinishCommands.Add(cLaunchAppCommand);
                            ++appCount;
                        }

                    }
                }
                //launch the directory
                if (OpenDir && (appCount < 3))
                {
                    CyOpenFolderCommand cOpenFolderCommand = new CyOpenFolderCommand(TargetDirPath, "Open" + " " + ProductName);
                    m_onFinishCommands.Add(cOpenFolderCommand);
                    ++appCount;
                }

                //launch cyupdate
                CyLaunchUpdateApplicationCommand cLaunchUpdateAppCommand;
                // The update-manager command is added on every path that gets this far, with its
                // checkbox enabled by default, and counts toward appCount.
                cLaunchUpdateAppCommand = new CyLaunchUpdateApplicationCommand(UPDATEEXE, "Launch Update Manager");
                cLaunchUpdateAppCommand.EnableDefaultCheckBoxState();
                m_onFinishCommands.Add(cLaunchUpdateAppCommand);
                ++appCount;
                if ((appCount < 3) && (SHORTCUT != string.Empty))
                {
                    CyAddDesktopShortcut shortcutCmd = new CyAddDesktopShortcut(this.ProductName, this.ProductMajorVersion, SHORTCUT);
                }
            }
             catch (Exception e)
             {
                 // The message is wrapped into a CyErr, and OnInstallComplete returns it.
                 CyErr err = new CyErr(e.Message);
                 return err;
             }
            return CyErr.Ok;
        }

        #region "ICySmartKit Members
        public string MSIDirPath()
        {
            // m_installPath must contain CDPATH, or IndexOf returns -1 and Substring throws.
            // Everything before the first match is kept, e.g.
            // "C:\X\Galdenia\<CDPATH>\1.0\Updater\a.exe" gives "C:\X\Galdenia\", and MSIPATH is
            // appended to that.
            int index = m_installPath.IndexOf(CDPATH);           
            string intermPath = m_installPath.Substring(0, index);      

            //we need this for the setup.exe where installer cannot support
            if (MSIPATH == string.Empty)
            {
                return (Path.GetFullPath(intermPath));
            }
            // With the example above and MSIPATH "CY8CKIT-149 PSoC 4100S Plus Prototyping
            // Kit/1.0", the result is "C:\X\Galdenia\CY8CKIT-149 PSoC 4100S Plus Prototyping
            // Kit\1.0" after GetFullPath normalises the separators.
            return (Path.GetFullPath(Path.Combine(Path.GetFullPath(intermPath), MSIPATH)));
        }

        /// <summary>
        /// With no IDs the list is left untouched. Otherwise the list and the IDs go to
        /// BrileRaUtils.HandleUninstallSequence, which can change the list through ref. Either way
        /// the method reports success.
        /// </summary>
        public CyErr UninstallSequence(ref List<CyRegPackageData> uninstallList)
        {
            if ((m_uninstallIdList.Count == 0))
            {
                return CyErr.OK;
            }
            else
            {

                BrileRaUtils.HandleUninstallSequence(ref uninstallList, m_uninstallIdList);
            }
            return CyErr.Ok;
        }
        #endregion
        #region ICyinstProd Members

        public CyErr OnFinish()
        {
            return (CyErr.Ok);
        }

        public CyErr UpdatePrerequisiteStatus()
        {
            // Hands this instance to the shared prerequisite manager, which decides the status.
            return (CyPrerequisiteMgr.CheckBrileRaPrerequisiteStatus(this));
        }

        public CyErr OnStartUp()
        {
            return (CyErr.Ok);
        }

        /// <summary>
        /// Static, so one value is shared by every instance; written by OptimizeOnFinish and read
        /// by OnInstallComplete.
        /// </summary>
        public static ICyInstProd CreatorProduct { get; set; }

        public void OptimizeOnFinish(ICyInstProd product)
        {
            CreatorProduct = product;
        }

        /// <summary>
        /// Runs the install script first. The stored creator product's post-install steps run only
        /// when it is not yet INSTALLED. Finish commands are built only when the script reported
        /// Ok. The returned error comes from the script or, after it, from command building.
        /// </summary>
        public CyErr OnInstallComplete()
        {
            CyErr err = HandlingScriptFiles("OnInstallComplete.bat");
            if ((null != CreatorProduct) && (CreatorProduct.State != CyPrerequisiteState.INSTALLED))
            {                    
                postinstallfunction.NGenScript(false, CreatorProduct.ProductInstallPath);
                postinstallfunction.HandleCreatorToolsIni(true, CreatorProduct.ProductInstallPath);
            }
            
            if (err == CyErr.Ok)
            {
                err = CreateOnFinishCommands();
            }

            bool desktopShortcutExists = false;
            // The exact-type test does not match subclasses of CyAddDesktopShortcut; if no such
            // command is in the list, the shortcut is added directly below.
            foreach (BrileRaCommand command in m_onFinishCommands)
            {
                if (command.GetType() == typeof(CyAddDesktopShortcut))
                {
                    desktopShortcutExists = true;
                }
            }
            if (false == desktopShortcutExists)
            {
                if (SHORTCUT != string.Empty)
                {
                    BrileRaUtils.AddDesktopShortCut(SHORTCUT, this.ProductName, this.ProductMajorVersion);
                }
            }
            return (err);
        }

        public CyErr OnInstallPackage(string packageID)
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

        public CyErr OnUninstallPackage(string packageID)
        {
            return (CyErr.Ok);
        }

        public CyErr OnUnInstallComplete()
        {
            // Cleanup beside the running executable comes before the shortcut removal and the
            // uninstall script.
            CheckForUpdatesDir();
            if (SHORTCUT != string.Empty)
            {
                BrileRaUtils.GetUtils().RemoveShortcut(SHORTCUT, this.ProductMajorVersion);
            }
            return (HandlingScriptFiles("OnUnInstallComplete.bat"));
        }

        /// <summary>
        /// Acts only when m_installPath equals string.Empty. The first installer found under
        /// "&lt;Program Files&gt;\Galdenia\&lt;product&gt;\&lt;version&gt;" is used. When there is
        /// none, the path is built from the running executable instead. On a 64-bit OS the
        /// ProgramFiles(x86) variable is read, otherwise the standard Program Files folder.
        /// </summary>
        public CyErr UpdateInstalledPath()
        {
            if (m_installPath == string.Empty)
            {
                string pFiles = string.Empty;
                if (BrileRaUtils.GetUtils().IsOS64bit())
                {
                    try
                    {
                        pFiles = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
                    }
                    catch { }
                }
                else
                { 
                    pFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles); 
                }
                string galdeniaPath = Path.Combine(pFiles, @"Galdenia\" + ProductName + @"\" + this.ProductMajorVersion);
                string exeName = "CY8CKIT149Installer.exe";
                if (Directory.Exists(galdeniaPath))
                {
                    string[] fNames = Directory.GetFiles(galdeniaPath, exeName, SearchOption.AllDirectories);
                    if (fNames.Length == 0)
                    {
                        // Walks up four levels from the executable path and appends product,
                        // version, "Updater" and the installer name. For example,
                        // "C:\A\B\C\D\app.exe" becomes "C:\A\CY8CKIT-149 PSoC 4100S Plus
                        // Prototyping Kit\1.0\Updater\CY8CKIT149Installer.exe".
                        m_installPath = Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName((Path.GetDirectoryName(Application.ExecutablePath)))));
                        m_installPath = Path.Combine(m_installPath, ProductName);
                        m_installPath = Path.Combine(m_installPath, this.ProductMajorVersion);
                        m_installPath = Path.Combine(m_installPath, "Updater");
                        m_installPath = Path.Combine(m_installPath, exeName);
                    }
                    else
                    {
                        // The first entry returned by the recursive search is taken when several
                        // copies exist.
                        m_installPath = fNames[0];
                    }
                }
                else
                {
                    m_installPath = Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName((Path.GetDirectoryName(Application.ExecutablePath)))));
                    m_installPath = Path.Combine(m_installPath, ProductName);
                    m_installPath = Path.Combine(m_installPath, this.ProductMajorVersion);
                    m_installPath = Path.Combine(m_installPath, "Updater");
                    m_installPath = Path.Combine(m_installPath, exeName);
                }
            }
            return (CyErr.Ok);
        }

        public List<Bitmap> MakettingBulletinsList()
        {
            // Replaces the field with a new list on every call, so earlier lists are not reused.
            m_bulletinImages = new List<Bitmap>();
            m_bulletinImages.Add(ProductResource.MarkettingBulletin1);
            m_bulletinImages.Add(ProductResource.MarkettingBulletin2);
            m_bulletinImages.Add(ProductResource.MarkettingBulletin3);
            m_bulletinImages.Add(ProductResource.MarkettingBulletin4);
            return (m_bulletinImages);
        }

        #endregion
        #region "Private Members"
        /// <summary>
        /// Puts the icon beside the file m_installPath names. If the path cannot be split, for
        /// example when it is null, the bare icon file name is returned instead.
        /// </summary>
        private string ComputeIconPath(){
            try
            {
                return (Path.Combine (Path.GetDirectoryName(m_installPath), "CY8CKIT-149 PSoC 4100S Plus Prototyping Kit.ico"));
            }
            catch { }
            return (@"CY8CKIT-149 PSoC 4100S Plus Prototyping Kit.ico");
        }
        private void UpdateSetupPath(){
            if (BrileRaCommonData.PackageType == BrileRaPackageType.CD)
            {
                // Disc layout: goes up two levels from the mirror file, then into the kit folder.
                // For example, "D:\Kits\Other\x.xml" gives "D:\Kits\CY8CKIT-149 PSoC 4100S Plus
                // Prototyping Kit\CY8CKIT149Setup.exe".
                string dPath = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(m_currentMirror)), CDPATH);
                m_setupPath = Path.Combine(dPath, SETUP);
            }
            else
            {
                // Web layout: the catalog name inside the mirror becomes SETUP, e.g.
                // ".../cy8ckit149/1.0/285_install_catalog_v3.xml" becomes
                // ".../cy8ckit149/1.0/CY8CKIT149Setup.exe". A mirror without that name is kept
                // unchanged.
                m_setupPath = m_currentMirror.Replace (CatalogFileName, SETUP);
            }
        }
        private string ComputeFileDownloadPath()
        {
            string prod = Path.GetDirectoryName(Path.GetDirectoryName(m_installPath));
            string downloadPath = Path.Combine(prod, "updates");
            return (downloadPath);
        }
        /// <summary>
        /// Checks each prerequisite's catalog beside the current mirror. A missing catalog clears
        /// every ID kept so far, so only the IDs after the last missing one survive. For example, 0
        /// present, 278 missing and 276 present leaves just "276". If an exception occurs,
        /// m_preqList keeps its old contents.
        /// </summary>
        private void CheckForSmallSinglePackage(){
            List<string> pListHolder = new List<string>();
            string catalogName = string.Empty;
            try
            {
                foreach (string id in m_preqList)
                {
                    catalogName = id + "_install_catalog_v3.xml";
                    if (File.Exists(Path.Combine(Path.GetDirectoryName(m_currentMirror), catalogName)))
                    {
                        pListHolder.Add(id);
                    }
                    else
                    {
                        pListHolder.Clear();
                    }
                }
                m_preqList = pListHolder;
            }
            catch (Exception ex)
            {
                CyErr err = new CyErr(ex.Message);
            }
        }
        /// <summary>
        /// Runs the named batch file from m_installPath's folder with no window, keeping the
        /// progress marquee on until it exits, and returns Ok whatever the exit code is. In the
        /// catch, exitCode is still 0 unless the exception came after the exit code was read, so a
        /// script that fails to start also reports Ok.
        /// </summary>
        public CyErr HandlingScriptFiles(string fileName)
        {
            int exitCode = 0;
            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName =  Path.Combine(Path.GetDirectoryName(m_installPath), fileName); 
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                startInfo.CreateNoWindow = true;
                CyCoreProgressMgr.GetProgressMgr().Reset();
                CyCoreProgressMgr.GetProgressMgr().SetMarquee(true);
                var proc = Process.Start(startInfo);
                proc.WaitForExit();
                exitCode = proc.ExitCode;
                CyCoreProgressMgr.GetProgressMgr().SetMarquee(false);
                return CyErr.Ok;
            }
            catch (Exception ex)
            {
                if (exitCode == 0)
                    return CyErr.Ok;
                else
                    return new CyErr(ex.Message);
            }
        }
        /// <summary>
        /// The running kit uses its own executable path. Any other product reads the
        /// "installerpath" entry from its registry installation data, found by ProductGuid.
        /// Otherwise the path is set to string.Empty, because UpdateInstalledPath acts only on that
        /// exact value.
        /// </summary>
        public void ComputeInstallPath()
        {
            /// Live update needs both pathnames, build and non-build versions
            if (BrileRaCommonData.ProductID == this.ProductID)
            {
                m_installPath = Application.ExecutablePath;
                return;
            }
            Dictionary<string, CyRegistryEntry> installData = CyReghandler.GetCyReghandler().GetInstallationData(ProductGuid.ToString());
            if (installData != null)
            {
                CyRegistryEntry keyData = null;
                if (installData.TryGetValue(REG_PATH, out keyData))
                {
                    m_installPath = keyData.RegistryValue.ToString();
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
        private void CheckForUpdatesDir()
        {
            string updatesDir = string.Empty;
            // Two levels up from the executable, e.g. "C:\A\B\app.exe" gives "C:\A\Updates"; it is
            // removed along with its contents.
            updatesDir = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(Application.ExecutablePath)), "Updates");
            if ((updatesDir != String.Empty) && Directory.Exists(updatesDir))
            {
                try
                {
                    Directory.Delete(updatesDir, true);
                }
                catch { }
            }
            /**delete all cylic files in the same dir as the exe**/
            try
            {
                // Each deletion has its own try, so one locked file does not stop the rest or the
                // later steps.
                string[] delList = Directory.GetFiles(Path.GetDirectoryName(Application.ExecutablePath), "*.cylic");
                foreach (string dpath in delList)
                {
                    try
                    {
                        File.Delete(dpath);
                    }
                    catch { }
                }
            }
            catch { }

            /**delete all the catalog files in the same dir as the exe**/
            try
            {
                // The pattern matches catalog files such as "285_install_catalog_v3.xml".
                string[] delList = Directory.GetFiles(Path.GetDirectoryName(Application.ExecutablePath), "*install_catalog*");
                foreach (string dpath in delList)
                {
                    try
                    {
                        File.Delete(dpath);
                    }
                    catch { }
                }
            }
            catch { }

            /**delete the Galdenia Directory in the same cdir as the exe**/
            try
            {
                // Removes the Galdenia folder beside the exe together with everything inside it.
                string dpath = Path.GetDirectoryName(Application.ExecutablePath);
                dpath = Path.Combine(dpath, "Galdenia");
                Directory.Delete(dpath, true);
            }
            catch { }
           

        }
        ///<summary>
        ///UpdateMirrorInfo serves to set the mirrors based on a mirror that is passed in.  We compute the
        ///catalog name based on the mirrors path.  If no mirror can be found we build one from the
        ///update mirror and the web path of this product
        ///</summary>
        private void UpdateMirrorInfo()
        {
            //does the catalog exist?  It will have thiscatalogname_productid_install_catalog.xml
            try
            {
                // Runs only when the shared mirror is an existing local file. This kit's catalog
                // is tried in the same folder, then in the CDPATH folder beside that folder's
                // parent. For example, "D:\Disc\Main\main.xml" tries
                // "D:\Disc\Main\285_install_catalog_v3.xml", then "D:\Disc\CY8CKIT-149 PSoC 4100S
                // Plus Prototyping Kit\285_install_catalog_v3.xml".
                if (File.Exists(BrileRaCommonData.CurrentMirror))
                {
                    string intermFile = Path.Combine(Path.GetDirectoryName(BrileRaCommonData.CurrentMirror), CatalogFileName);
                    if (File.Exists(intermFile))
                    {
                        m_currentMirror = intermFile;
                    }
                    else
                    {
                        intermFile = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(BrileRaCommonData.CurrentMirror)), CDPATH);
                        intermFile = Path.Combine(intermFile, CatalogFileName);
                        if (File.Exists(intermFile))
                        {
                            m_currentMirror = intermFile;
                        }

                    }
                }
            }
            catch (Exception e)
            {
                //no catalog so we need to build the mirror for the updates if available
                CyErr err = new CyErr(e);
            }
            // With no shared update mirror, the registry URL stored under RegistryKey overrides
            // any mirror found above. A v2 catalog file name in it is replaced by CatalogFileName,
            // and both mirrors get the result.
            if (BrileRaCommonData.UpdateMirror == String.Empty)
            {
                m_currentMirror = CyReghandler.GetCyReghandler().GetUpdateUrl(RegistryKey);
                if (m_currentMirror.Contains("install_catalog_v2.xml"))
                {
                    m_currentMirror = m_currentMirror.Replace(Path.GetFileName(m_currentMirror), CatalogFileName);
                }
                this.m_updateMirror = m_currentMirror;
            }
            if ((m_currentMirror == string.Empty || m_currentMirror == null || m_updateMirror == string.Empty || m_updateMirror == null)
                && !string.IsNullOrEmpty(BrileRaCommonData.UpdateMirror))
            {
                // Goes up three levels from the shared update mirror, then appends WEBPATH and the
                // catalog name; FixUri turns the backslashes this produces back into URL slashes.
                string exPath = Path.Combine(Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(BrileRaCommonData.UpdateMirror))), WEBPATH), CatalogFileName);
                exPath = FixUri(exPath);
                // The current mirror is replaced only when the shared current and update mirrors
                // are the same string; the update mirror is replaced in every case that reaches
                // this block.
                if (BrileRaCommonData.UpdateMirror == BrileRaCommonData.CurrentMirror)
                {
                    this.m_currentMirror = exPath;
                }
                this.m_updateMirror = exPath;
                //critical we cannot have a null current mirror
                if (m_currentMirror == null)
                {
                    // Only null is replaced here; an empty current mirror stays empty.
                    this.m_currentMirror = this.m_updateMirror;
                }
            }
        }
        public static string FixUri(string baseUri)
        {
            string path = baseUri.Replace('\\', '/');
            path = path.Replace("http:/", "http://");
            path = path.Replace("https:/", "https://");
            return (path);
        }
        #endregion
    }

}
