/*
 * Describes the programmer product to the BrileRa installer through ICyInstProd, with fixed
 * identity values; every On... hook returns Ok without doing work. Construction branches on
 * BrileRaCommonData.ProductID. In the matching case the shared mirrors and the running executable
 * path are taken as given. Otherwise UpdateMirrorInfo derives both mirrors, UpdateSetupPath
 * derives the setup file from them, and ComputeInstallPath reads the registry, then searches under
 * Program Files when the registry has nothing. The CurrentMirror and SetupPath getters rerun those
 * steps when their fields are empty, the download folder is fixed under Program Files, and the
 * finish page gets one release-notes command.
 */
namespace Galdenia.BrileRa.Core
{
    using System;
    using System.Windows.Forms;
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// BrileRaLib
    /// </summary>
    public class CyPSoCProgrammer : ICyInstProd
    {
        #region "Constants"
        /// <summary>
        /// Executable name placed in ProductExeList.
        /// </summary>
        private const string PROGRAMMEREXE = "PSoCProgrammer.exe";
        /// <summary>
        /// Catalog file name; UpdateSetupPath swaps it for PPPSETUP, UpdateMirrorInfo looks for it
        /// locally, appends it to the web location and swaps it into a registry URL.
        /// </summary>
        private const string CATALOG_NAME = "0_install_catalog_v3.xml";
        private const string CDPATH = "PSoC Programmer";
        /// <summary>
        /// Relative web folder placed three folders above the shared update mirror's file.
        /// </summary>
        private const string WEBPATH = "psocprogrammer/3.10";
        private const string PPPSETUP = "PSoCProgrammerSetup.exe";
        private const string m_newDisplayVersion = "3.12"; //make sure this is the new version to be installed are there are OnFinish commands dependent on this version.
        /// <summary>
        /// Release-notes file opened by the finish command, from the folder named after
        /// m_newDisplayVersion.
        /// </summary>
        private const string m_releaseNotes="releasenotes.pdf";
        #endregion

        #region "Data Members"
        private List<string> m_executableList;
        private string m_currentMirror;
        private string m_updateMirror;
        private CyPrerequisiteState m_state;
        private Version m_prereqVersion;
        private Version m_installerVersion;
        private bool m_mandatory;
        private string m_installPath;
        /// <summary>
        /// Only UpdateSetupPath assigns this; the SetupPath getter rebuilds it when it is the empty
        /// string.
        /// </summary>
        private string m_setupPath;
        /// <summary>
        /// Created empty and never filled, so this product declares no prerequisite IDs.
        /// </summary>
        private List<string> m_prerIdList;
        /// <summary>
        /// Fixed at construction by ComputeFileDownloadPath and independent of the install path.
        /// </summary>
        private string m_fileDownloadPath;
        private List<BrileRaCommand> m_onFinishCommands;
        #endregion

        #region "Properties"
        /// <summary>
        /// ProductName
        /// </summary>
        public string ProductName
        {
            get { return CDPATH; }
        }
        /// <summary>
        /// ProductMajorVersion
        /// </summary>
        public string ProductMajorVersion
        {
            get { return m_newDisplayVersion; }
        }
        /// <summary>
        /// ProductID
        /// </summary>
        public string ProductID
        {
            // The constructor and ComputeInstallPath compare BrileRaCommonData.ProductID with
            // this same "0" to decide whether to take the shared mirrors and the running
            // executable as given.
            get { return "0"; }
        }
        /// <summary>
        /// ProductGroupID
        /// </summary>
        public string ProductGroupID
        {
            get { return "0"; }
        }
        /// <summary>
        /// RegistryKey
        /// </summary>
        public string RegistryKey
        {
            // Registry key name passed to GetUpdateUrl when BrileRaCommonData has no update
            // mirror.
            get { return "Programmer 3.10"; }
        }
        /// <summary>
        /// GUID
        /// </summary>
        public Guid ProductGuid
        {
            get { return new Guid("DA516B86-CA87-42D0-8959-D8CE5D088E8C"); }
        }
        /// <summary>
        /// ReleaseNotes
        /// </summary>
        public string ReleaseNotes
        {
            get { return "release_notes.pdf"; }
        }
        /// <summary>
        /// IconPath
        /// </summary>
        public string IconPath
        {
            get
            {
                return ComputeIconPath();
            }
        }
        
        /// <summary>
        /// An empty or null install path, which ComputeInstallPath can leave when nothing is found,
        /// makes the Path call throw, and the bare icon file name is returned instead.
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
        /// InstallerCommands
        /// </summary>
        public List<BrileRaCommand> InstallerCommands
        {
            get { return m_onFinishCommands; }
        }
        /// <summary>
        /// This flag is set to true for products which do not want MSI caching, say for example updater(HiQ). This
        /// flag has an effect only during uninstall
        /// </summary>
        public bool DisableMsiCaching
        {
            get { return false; } // Programmer should use caching so update-path can be maintained during repair.
        }
        /// <summary>
        /// Do we need to install to program files\galdenia only. Note this is a temporary change to install directly
        /// into the galdenia directory. This is a workaround that would need to be removed after all older installers have
        /// been removed.
        /// </summary>
        /// <remarks>Currently this issue is seen for PSoC Designer 5.1</remarks>
        public bool InstallDirWorkAroundRequired
        {
            get { return true; }
        }
        /// <summary>
        /// The title string to be shown in the Installer dialogs
        /// </summary>
        public string InstallerDialogTitle
        {
            get { return "BrileRa for PSoC Programmer"; }
        }


        /// <summary>
        /// Executable list fo this product
        /// </summary>
        public List<string> ProductExeList
        {
            get
            {   
                return m_executableList;
            }
        }
        /// <summary>
        /// Get/Set  WebUpdateUrl
        /// </summary>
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
        /// <summary>
        /// Get/Set PrerequisiteMinVersion
        /// </summary>
        public Version PrerequisiteMinVersion
        {
            get
            {
                return m_prereqVersion;
            }
            set
            {
                m_prereqVersion = value;
            }
        }
        /// <summary>
        /// Get/Set Mandatory
        /// </summary>
        public bool Mandatory
        {
            get
            {
                return m_mandatory;
            }
            set
            {
                m_mandatory = value;
            }
        }
        /// <summary>
        /// This is a BrileRa prerequisite
        /// </summary>
        public bool BrileRaPrerequisite
        {
            get { return true; }
        }
        /// <summary>
        /// ProductInstallPath
        /// </summary>
        public string ProductInstallPath
        {
            get
            {
                // Only an empty string triggers the lookup, and ComputeInstallPath ends with the
                // Program Files search, so each read while nothing is found repeats both the
                // registry query and the disk search.
                if (m_installPath == string.Empty)
                {
                    ComputeInstallPath();
                }
                return m_installPath;
            }
        }
        /// <summary>
        /// CatalogFileName
        /// </summary>
        public string CatalogFileName
        {
            get { return CATALOG_NAME; }
        }
        /// <summary>
        /// Get/Set State
        /// </summary>
        public CyPrerequisiteState State
        {
            get
            {
                return m_state;
            }
            set
            {
                m_state = value;
            }
        }
        /// <summary>
        /// Get/Set BrileRaMinVersion
        /// </summary>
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
        /// <summary>
        /// OnStartUp
        /// </summary>
        /// <returns>returns Cy_Result</returns>
        public CyErr OnStartUp()
        {
            return CyErr.Ok;
        }
        /// <summary>
        /// OnInstallComplete
        /// </summary>
        /// <returns>returns Cy_Result</returns>
        public CyErr OnInstallComplete()
        {
            return CyErr.Ok;
        }
        /// <summary>
        /// OnInstallPackage
        /// </summary>
        /// <param name="packageID"></param>
        /// <returns>returns Cy_Result</returns>
        public CyErr OnInstallPackage(string packageID)
        {
            return CyErr.Ok;
        }
        /// <summary>
        /// OnUpdateBegin
        /// </summary>
        /// <returns>returns Cy_Result</returns>
        public CyErr OnUpdateBegin()
        {   
            return CyErr.Ok;
        }
        /// <summary>
        /// OnUpdateComplete
        /// </summary>
        /// <returns>returns Cy_Result</returns>
        public CyErr OnUpdateComplete()
        {
            return CyErr.Ok;
        }
        /// <summary>
        /// OnUninstallPackage
        /// </summary>
        /// <param name="packageID"></param>
        /// <returns>returns Cy_Result</returns>
        public CyErr OnUninstallPackage(string packageID)
        {
            return CyErr.Ok;
        }
        /// <summary>
        /// OnUnInstallComplete
        /// </summary>
        /// <returns>returns Cy_Result</returns>
        public CyErr OnUnInstallComplete()
        {
            return CyErr.Ok;
        }
        /// <summary>
        /// OnFinish
        /// </summary>
        /// <returns>returns Cy_Result</returns>
        public CyErr OnFinish()
        {
            return CyErr.Ok;
        }
        /// <summary>
        /// UpdatePrerequisiteStatus
        /// </summary>
        /// <returns>returns Cy_Result</returns>
        public CyErr UpdatePrerequisiteStatus()
        {
            return CyPrerequisiteMgr.CheckBrileRaPrerequisiteStatus(this);
        }
        #endregion

        #region "Constructor"
        /// <summary>
        /// CyPSoCProgrammer
        /// </summary>
        public CyPSoCProgrammer()
        {
            m_executableList = new List<string>();
            m_executableList.Add(PROGRAMMEREXE);

            // In the else branch UpdateSetupPath must follow UpdateMirrorInfo, because both of its
            // branches read m_currentMirror and a null mirror throws; in the first branch
            // m_setupPath is not assigned here.
            if (BrileRaCommonData.ProductID == "0")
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
            // Needs only the ProductID test and the registry, not the mirrors set above.
            ComputeInstallPath();
            m_prerIdList = new List<string>();
            // Depends only on the OS bitness and Program Files, never on the install path.
            m_fileDownloadPath = ComputeFileDownloadPath();
            // The list must exist before CreateOnFinishCommands adds to it.
            m_onFinishCommands = new List<BrileRaCommand>();
            CreateOnFinishCommands();
        }

        /// <summary>
        /// For a CD package the setup sits in a CDPATH folder two levels above the catalog: a
        /// mirror X\Y\Z\catalog.xml gives X\Y, then X\Y\CDPATH\PPPSETUP. For every other package
        /// type the setup is expected beside the catalog, named by replacing CATALOG_NAME in the
        /// mirror string.
        /// </summary>
        private void UpdateSetupPath()
        {
            // CDROM, LOCAL(CD Image)
            if ((PackageType)BrileRaCommonData.PackageType == PackageType.CDROM)
            {
                string partSetPath = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(m_currentMirror)), CDPATH);
                m_setupPath = Path.Combine(partSetPath, PPPSETUP);
            }
            // LOCAL(No CD Image), WEB
            else
            {
                m_setupPath = m_currentMirror.Replace(CATALOG_NAME, PPPSETUP);
            }
        }
        /// <summary>
        /// On a 64-bit OS the ProgramFiles(x86) environment variable is used so the folder lands in
        /// the 32-bit Program Files tree; otherwise the ProgramFiles special folder is used. Either
        /// way Galdenia\Programmer\Updates is appended. If the variable is unset, Path.Combine
        /// receives null and throws, which fails the constructor.
        /// </summary>
        private string ComputeFileDownloadPath()
        {
            string downloadPath = string.Empty;
            if (BrileRaUtils.GetUtils().IsOS64bit())
            {
                downloadPath = Path.Combine(Environment.GetEnvironmentVariable("ProgramFiles(x86)"), @"Galdenia\Programmer\Updates");
            }
            else
            {
                downloadPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), @"Galdenia\Programmer\Updates");
            }
            return downloadPath;
        }
        /// <summary>
        /// get installation path from the registry
        /// </summary>
        public void ComputeInstallPath()
        {
            // The running executable is taken as the install path, and neither the registry nor
            // the disk is consulted.
            if (BrileRaCommonData.ProductID == "0")
            {
                m_installPath = Application.ExecutablePath;
                return;
            }

            Dictionary<String, CyRegistryEntry> value = CyReghandler.GetCyReghandler().GetInstallationData(ProductGuid.ToString());

            if (value != null)
            {
                CyRegistryEntry re = null;

                // A found installerpath entry wins and skips the disk search; a missing entry and
                // a null result both leave the field empty, which sends control on to
                // UpdateInstalledPath.
                if (value.TryGetValue("installerpath", out re))
                {
                    m_installPath = re.RegistryValue.ToString();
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

        /// <summary>
        /// Resolves m_currentMirror and m_updateMirror from BrileRaCommonData in two stages. The
        /// first stage runs only when the shared current mirror is an existing local file, and its
        /// errors are wrapped in a CyErr without stopping the second stage.
        /// </summary>
        private void UpdateMirrorInfo()
        {
            string installCatalogLocation;
            string cdCatalogLocation;

            try
            {
                // CDROM, LOCAL(CD Image)
                if (File.Exists(BrileRaCommonData.CurrentMirror))
                {
                   // Prefers a catalog beside the local mirror file.
                   installCatalogLocation = Path.Combine(Path.GetDirectoryName(BrileRaCommonData.CurrentMirror), CATALOG_NAME);
                    if (File.Exists(installCatalogLocation))
                    {
                        m_currentMirror = installCatalogLocation;
                    }
                    else
                    {
                        // Falls back to CDPATH two folders up: a local file X\Y\Z\file.xml leads
                        // to a check for X\Y\CDPATH\CATALOG_NAME; if neither exists,
                        // m_currentMirror keeps its earlier value.
                        cdCatalogLocation = Path.Combine(Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(BrileRaCommonData.CurrentMirror)), CDPATH), CATALOG_NAME);
                        if (File.Exists(cdCatalogLocation))
                        {
                            m_currentMirror = cdCatalogLocation;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                new CyErr(e);
            }


            // With no shared update mirror, the update URL stored in the registry under
            // RegistryKey becomes both mirrors and overwrites any local catalog found above. When
            // that URL contains install_catalog_v2.xml, its whole file name is swapped for
            // CATALOG_NAME, so a name such as 0_install_catalog_v2.xml becomes
            // 0_install_catalog_v3.xml.
            if (BrileRaCommonData.UpdateMirror == string.Empty)
            {
                m_currentMirror = CyReghandler.GetCyReghandler().GetUpdateUrl(RegistryKey);
                if (m_currentMirror.Contains("install_catalog_v2.xml"))
                    m_currentMirror = m_currentMirror.Replace(Path.GetFileName(m_currentMirror), CATALOG_NAME);
                m_updateMirror = m_currentMirror;
            }
            else
            {
                // Climbs three folders from the shared update mirror, then appends WEBPATH and
                // CATALOG_NAME: a mirror ending in a/b/c/file.xml yields one ending in
                // a/WEBPATH/CATALOG_NAME once FixUri has restored the slashes and the scheme's
                // double slash.
                string latestCatalogLocation = Path.Combine(Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(BrileRaCommonData.UpdateMirror))), WEBPATH), CATALOG_NAME);
                latestCatalogLocation = FixUri(latestCatalogLocation);

                // When both shared mirrors are the same source, the current mirror moves to the
                // latest catalog too; otherwise it keeps any local catalog.
                if (BrileRaCommonData.UpdateMirror == BrileRaCommonData.CurrentMirror)
                {
                    m_currentMirror = latestCatalogLocation;
                }

                m_updateMirror = latestCatalogLocation;

                // Only a current mirror that is still null, for example when no local catalog was
                // found during construction, falls back to the update mirror; an empty string is
                // kept.
                if (m_currentMirror == null)
                {
                    m_currentMirror = m_updateMirror;
                }
            }
        }

        private void CreateOnFinishCommands()
        {
            // The release-notes folder is two levels above the executable's folder plus
            // m_newDisplayVersion: an executable at A\B\C\setup.exe gives A\B\C\..\.., which
            // resolves to A, and then A\3.12.
            String path = Path.Combine(Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), ".."), "..");
            path = Path.Combine(path, m_newDisplayVersion);
            CyLaunchProgrammerReleaseNotes com = new CyLaunchProgrammerReleaseNotes(m_releaseNotes, path, "View Release Notes");
            m_onFinishCommands.Add(com);
        }

        /// <summary>
        /// FixUri
        /// </summary>
        /// <param name="baseUri"></param>
        /// <returns></returns>
        public static string FixUri(string baseUri)
        {
            // Every backslash becomes a slash, then a scheme followed by a single slash gets its
            // second slash back.
            string newUri = baseUri.Replace('\\', '/');
            newUri = newUri.Replace("http:/", "http://");
            newUri = newUri.Replace("https:/", "https://");

            return newUri;
        }
        #endregion

        #region "Methods"

        /// <summary>
        /// CurrentMirror
        /// </summary>
        public string CurrentMirror
        {
            get
            {
                // Resolves the mirrors on a read that finds the field null or empty, e.g. after
                // the constructor copied an empty shared mirror in its first branch.
                if (m_currentMirror == null || m_currentMirror == string.Empty)
                    UpdateMirrorInfo();

                return m_currentMirror;
            }
            set
            {
                m_currentMirror = value;
            }
        }
        /// <summary>
        /// SetupPath
        /// </summary>
        public string SetupPath
        {
            get 
            {
                // Rebuilds only when the field is exactly the empty string, and re-resolves the
                // mirror first only when that too is exactly empty.
                if (m_setupPath == string.Empty)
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
        /// UpdateInstalledPath
        /// </summary>
        /// <returns>returns Cy_Result</returns>
        public CyErr UpdateInstalledPath()
        {
            // Disk search used when the registry gave no installer path. It looks recursively
            // beneath Galdenia\Programmer in the 32-bit Program Files folder on a 64-bit OS, or in
            // the normal one otherwise, and takes the first PSoCProgrammerinstaller.exe found. No
            // match leaves the field empty, and the result is Ok either way.
            if (m_installPath == string.Empty)
            {
                string InstallBaseDir = string.Empty;
                //If 64 bit, search in x86 dir instead.
                if (BrileRaUtils.GetUtils().IsOS64bit())
                {
                    try
                    {
                        // If reading the variable throws, the base stays empty and the combined
                        // path becomes relative, resolved against the current directory.
                        InstallBaseDir = Environment.GetEnvironmentVariable("ProgramFiles(x86)"); 
                    }
                    catch
                    {
                    }
                }
                else
                {
                    InstallBaseDir = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                }

                string path = Path.Combine(InstallBaseDir, @"Galdenia\Programmer\");
                string file = @"PSoCProgrammerinstaller.exe";
                // A missing folder skips the search and leaves the install path empty.
                if (Directory.Exists(path))
                {
                    // Directory.GetFiles does not define an order, so with several installers
                    // present the one chosen is whichever comes first.
                    string[] files = Directory.GetFiles(path, file, SearchOption.AllDirectories);
                    if (files.Length > 0)
                    {
                        m_installPath = files[0];
                    }
                }
            }
            return CyErr.Ok;
        }
        /// <summary>
        /// PrerequisiteID
        /// </summary>
        public List<string> PrerequisiteID
        {
            get { return m_prerIdList; }
        }
        /// <summary>
        /// FileDownloadPath
        /// </summary>
        public string FileDownloadPath
        {
            get { return m_fileDownloadPath; }
        }
        #endregion
    }
}
