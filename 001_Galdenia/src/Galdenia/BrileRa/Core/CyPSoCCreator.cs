/*
 * Describes one installable product to the BrileRa installer through ICyInstProd, exposing fixed
 * identity values (names, IDs, GUID, registry key, catalog file), mirror and path data, and
 * lifecycle hooks. The constructor seeds the mirrors from BrileRaCommonData, takes the running
 * executable as the install path, derives the download folder from it, and builds the finish-page
 * commands, in that order because each later step reads an earlier field. Install completion calls
 * the tools-ini and NGen helpers with false. Uninstall calls NGen with true once per pass, guarded
 * by m_callCount, then the ini helper with true and an empty-folder cleanup. The install path can
 * later be replaced from the registry entry keyed by ProductGuid.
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
    public class CyPSoCCreator : ICyInstProd
    {
        #region "Constants"
        /// <summary>
        /// Executable name placed in ProductExeList and started from the product's bin folder by
        /// the first finish command.
        /// </summary>
        private const string EXE = "psoc_creator.exe";
        /// <summary>
        /// Catalog file name; SetupPath swaps exactly this substring for PCSETUP, and
        /// UpdateMirrorInfo looks for a file with this name beside a local mirror.
        /// </summary>
        private const string CATALOG_NAME = "1_install_catalog_v3.xml";
        /// <summary>
        /// Also returned as ProductName, so it is the folder name under which the bin and
        /// documentation folders, the cleanup target and the local catalog fallback are looked up.
        /// </summary>
        private const string CDPATH = "PSoC Creator";
        /// <summary>
        /// Relative web folder appended after climbing two levels from the shared update mirror.
        /// </summary>
        private const string WEBPATH = "psoc_creator/1.0";
        private const string PCSETUP = "PSoCCreatorSetup.exe";
        private const string m_releaseNotes = "release_notes.pdf";
        private const string m_documentation_Dir = "documentation";
        private const string UPDATEEXE = "cyliveupdate.exe";
        #endregion

        #region "Data Members"
        /// <summary>
        /// Makes OnUninstallPackage run NGenScript(true) only once even when several packages are
        /// uninstalled; only OnInstallComplete sets it back to zero.
        /// </summary>
        private int m_callCount;
        private List<string> m_executableList;
        private string m_currentMirror;
        private string m_updateMirror;
        private CyPrerequisiteState m_state;
        private Version m_prereqVersion;
        private Version m_installerVersion;
        private bool m_mandatory;
        /// <summary>
        /// Starts as the running executable's path; ComputeInstallPath may replace it with the
        /// registry value or clear it, and ComputeIconPath and ComputeDownloadPath both work from
        /// its directory.
        /// </summary>
        private string m_installPath;
        /// <summary>
        /// The constructor fills this with the single ID "0", the same value
        /// CyPSoCProgrammer.ProductID returns.
        /// </summary>
        private List<string> m_preqList;
        private string m_downloadPath;
        /// <summary>
        /// Built once in the constructor; InstallerCommands hands out this same list rather than a
        /// new one.
        /// </summary>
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
            get { return "1.0"; }
        }
        /// <summary>
        /// ProductID
        /// </summary>
        public string ProductID
        {
            get { return "1"; }
        }
        /// <summary>
        /// ProductGroupID
        /// </summary>
        public string ProductGroupID
        {
            get { return "1"; }
        }
        /// <summary>
        /// RegistryKey
        /// </summary>
        public string RegistryKey
        {
            get { return "PSoC Creator 1.0"; }
        }
        /// <summary>
        /// GUID
        /// </summary>
        public Guid ProductGuid
        {
            // A new Guid object on each read but always the same value; ComputeInstallPath passes
            // its string form as the registry lookup key.
            get { return new Guid("78D63247-F787-4B12-ABBB-D61BA7E98B21"); }
        }
        /// <summary>
        /// ReleaseNotes
        /// </summary>
        public string ReleaseNotes
        {
            get { return m_releaseNotes; }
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
        /// The icon is expected beside the file named by m_installPath. An empty or null path makes
        /// Path.GetDirectoryName or Path.Combine throw, and the catch then falls back to the bare
        /// icon file name.
        /// </summary>
        private string ComputeIconPath()
        {
            try
            {
                return Path.Combine(Path.GetDirectoryName(m_installPath), "PSoC Creator.ico");
            }
            catch
            {
            }

            return "PSoC Creator.ico";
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
            get { return false; } //001 use caching for creator.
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
            get { return "BrileRa for PSoC Creator 1.0"; }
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
            // The registry is queried only when the field is exactly string.Empty, which
            // ComputeInstallPath leaves when the registry returned no data; while that stays so,
            // every read queries the registry again.
            get
            {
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
            // Install passes false to both helpers; the uninstall hooks pass true to the same two.
            BrileRaUtils.HandleCreatorToolsIni(false);

            BrileRaUtils.NGenScript(false);

            // Rearms the once-only NGen call in OnUninstallPackage for a later uninstall on this
            // same instance.
            m_callCount = 0;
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
            // The first package callback raises the counter to 1 after the NGen call; later
            // callbacks skip the call until OnInstallComplete resets the counter, not
            // OnUnInstallComplete.
            if (m_callCount == 0)
            {
                BrileRaUtils.NGenScript(true);
                m_callCount++;
            }
            return CyErr.Ok;
        }
        /// <summary>
        /// OnUnInstallComplete
        /// </summary>
        /// <returns>returns Cy_Result</returns>
        public CyErr OnUnInstallComplete()
        {
            BrileRaUtils.HandleCreatorToolsIni(true);
            // The CyErr returned by the folder cleanup is not checked, so this hook returns Ok
            // whether or not the folder was removed.
            RemoveKeilFolder();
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
        /// CyPSoCCreator
        /// </summary>
        public CyPSoCCreator()
        {
            // Order matters here: m_installPath must be set before ComputeDownloadPath reads it,
            // and the command list must exist before CreateOnFinishCommand adds to it.
            m_executableList = new List<string>();
            m_executableList.Add(EXE);
            m_currentMirror = BrileRaCommonData.CurrentMirror;
            m_updateMirror = BrileRaCommonData.UpdateMirror;

            m_mandatory = true;
            // new Version() is 0.0, so both minimum versions stay zero until set through
            // PrerequisiteMinVersion and BrileRaMinVersion.
            m_prereqVersion = new Version();
            m_installerVersion = new Version();
            m_state = CyPrerequisiteState.NOT_INSTALLED;
            // Until ComputeInstallPath is called, the install path is the installer's own
            // executable, which is what the icon and download folders are derived from.
            m_installPath = Application.ExecutablePath;
            m_preqList = new List<string>();
            m_preqList.Add("0");
            m_downloadPath = ComputeDownloadPath();
            m_onFinishCommands = new List<BrileRaCommand>();
            CreateOnFinishCommand();
        }

        /// <summary>
        /// Builds three commands in display order: start the executable from the product's bin
        /// folder, open the release notes from its documentation folder, and start the update
        /// manager, each with EnableDefaultCheckBoxState called on it. The product folder is a
        /// sibling of the running executable's folder: for an executable at A\B\setup.exe the base
        /// becomes A\B\.. plus ProductName, which resolves to A\ plus ProductName.
        /// </summary>
        private void CreateOnFinishCommand()
        {
            String path = String.Empty;
            String exePath = EXE;

            String releaseNotesPath = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "..");
            releaseNotesPath = Path.Combine(releaseNotesPath, ProductName);

            path = Path.Combine(releaseNotesPath, "bin");
            CyLaunchApplicationCommand com = new CyLaunchApplicationCommand(exePath, path, "Launch PSoC Creator");
            com.EnableDefaultCheckBoxState();
            m_onFinishCommands.Add(com);

            path = Path.Combine(releaseNotesPath, m_documentation_Dir);
            com = new CyLaunchApplicationCommand(m_releaseNotes, path, "View Release Notes");
            com.EnableDefaultCheckBoxState();
            m_onFinishCommands.Add(com);

            CyLaunchUpdateApplicationCommand upd_com = new CyLaunchUpdateApplicationCommand(UPDATEEXE, "Launch Update Manager");
            m_onFinishCommands.Add(upd_com);
            upd_com.EnableDefaultCheckBoxState();
        }

        /// <summary>
        /// Goes from the executable's folder up to its parent and targets the ProductName folder
        /// there, the same folder CreateOnFinishCommand points at. Any exception, including the one
        /// GetFiles throws for a missing folder, comes back as a CyErr instead of escaping.
        /// </summary>
        private CyErr RemoveKeilFolder()
        {
            try
            {
                string path = Path.GetDirectoryName(Path.GetDirectoryName(Application.ExecutablePath));
                path = Path.Combine(path, "PSoC Creator");
                // Deletes only when no file exists anywhere beneath the folder; empty subfolders
                // do not block it and are removed with it by the recursive delete.
                if (Directory.GetFiles(path, "*", System.IO.SearchOption.AllDirectories).Length == 0)
                {
                    Directory.Delete(path, true);
                }
            }
            catch (Exception ex)
            {
                return new CyErr(ex);
            }
            return CyErr.Ok;
        }
        private string ComputeDownloadPath()
        {
            string iexprepdir = Path.GetDirectoryName(Path.GetDirectoryName(m_installPath));
            string tmpdir = Path.Combine(iexprepdir, "updates");
            return tmpdir;
        }
        /// <summary>
        /// get installation path from the registry
        /// </summary>
        public void ComputeInstallPath()
        {
            // Looks up this product's installation data by its GUID string.
            Dictionary<String, CyRegistryEntry> value = CyReghandler.GetCyReghandler().GetInstallationData(ProductGuid.ToString());

            if (value != null)
            {
                CyRegistryEntry re = null;

                // With data but no installerpath entry the field keeps its current value; only a
                // null result clears it, which then makes ProductInstallPath retry on its next
                // read.
                if (value.TryGetValue("installerpath", out re))
                {
                    m_installPath = re.RegistryValue.ToString();
                }
            }
            else
            {
                m_installPath = string.Empty;
            }
        }

        /// <summary>
        /// Resolves both mirrors from BrileRaCommonData. The local step runs only when the shared
        /// current mirror is an existing file; any error in it is swallowed so the web step still
        /// runs, while an error in the web step lands in the outer catch.
        /// </summary>
        private void UpdateMirrorInfo()
        {
            try
            {
                string catlog_path;

                try
                {
                    // CDROM, LOCAL(CD Image)
                    if (File.Exists(BrileRaCommonData.CurrentMirror))
                    {
                        // Prefers a catalog beside the local mirror file, then one inside a
                        // ProductName subfolder beside it; if neither exists, m_currentMirror
                        // keeps the value it already had.
                        catlog_path = Path.Combine(Path.GetDirectoryName(BrileRaCommonData.CurrentMirror), CATALOG_NAME);
                        if (File.Exists(catlog_path))
                        {
                            m_currentMirror = catlog_path;
                        }
                        else
                        {
                            catlog_path = Path.Combine(Path.GetDirectoryName(BrileRaCommonData.CurrentMirror), CDPATH);
                            catlog_path = Path.Combine(catlog_path, CATALOG_NAME);
                            if (File.Exists(catlog_path))
                            {
                                m_currentMirror = catlog_path;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }

                // Takes the shared update mirror two folders up and appends WEBPATH, so the result
                // names a folder rather than a catalog file; FixUri turns any backslashes the Path
                // calls leave into slashes and restores the double slash after the scheme.
                catlog_path = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(BrileRaCommonData.UpdateMirror)), WEBPATH);
                catlog_path = FixUri(catlog_path);

                // When both shared mirrors are the same source, the current mirror follows the web
                // folder as well.
                if (BrileRaCommonData.UpdateMirror == BrileRaCommonData.CurrentMirror)
                {
                    m_currentMirror = catlog_path;
                }

                m_updateMirror = catlog_path;
            }
            catch (Exception ex)
            {
                new CyErr(ex);

                // After a failure the update mirror keeps whatever it held and is replaced by a
                // fixed catalog address only when it is null or empty.
                if ((m_updateMirror == null) || (m_updateMirror == string.Empty))
                {
                    m_updateMirror = "http://updates.example/updates/psocprogrammer/3.10/0_install_catalog_v3.xml";
                }
            }
        }

        /// <summary>
        /// FixUri
        /// </summary>
        /// <param name="baseUri"></param>
        /// <returns></returns>
        public static string FixUri(string baseUri)
        {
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
            // Replaces the catalog file name inside the current mirror with the setup executable
            // name, so the setup file is expected beside the catalog; a mirror without the catalog
            // name comes back unchanged, and a null mirror throws.
            get { return m_currentMirror.Replace(CATALOG_NAME, PCSETUP); }
        }

        /// <summary>
        /// UpdateInstalledPath
        /// </summary>
        /// <returns>returns Cy_Result</returns>
        public CyErr UpdateInstalledPath()
        {
            //for creator we don't need to do anything
            return CyErr.Ok;
        }
        /// <summary>
        /// PrerequisiteID
        /// </summary>
        public List<string> PrerequisiteID
        {
            get { return m_preqList; }
        }
        /// <summary>
        /// FileDownloadPath
        /// </summary>
        public string FileDownloadPath
        {
            get { return m_downloadPath; }
        }
        #endregion
    }
}
