/*
 * Describes one installable product to the installer framework through ICyInstProd. It combines
 * fixed identity values (IDs, GUID, catalog name) with paths derived from where the running
 * installer executable sits. The constructor copies the mirrors from BrileRaCommonData, sets
 * m_installPath to the executable path, derives the download folder from it and fills the
 * finish-page command list. OnInstallComplete later appends a release-notes command to that same
 * list. m_callCount links the install and uninstall hooks so that the uninstall NGen step runs
 * once per reset.
 */
namespace Galdenia.BrileRa.Core {
    using System;
    using System.Collections.Generic;
    using Microsoft.Win32;
    using System.IO;
    using Galdenia.BrileRa;
    using System.Windows.Forms;
    using System.Security.Permissions;

    /// <summary>
    ///   This class represents product PSoC Creator 1.1.
    ///   Each installer would have an instance of this class,
    ///   and implement additional methods to do cutomizations
    /// </summary>

    public class CyPSoCCreator_1_1 : ICyInstProd {
        #region Members

        /// <summary>
        /// Reset to 0 by OnInstallComplete and set to 1 by the first OnUninstallPackage, so
        /// NGenScript(true) runs only for the first package uninstalled after construction or after
        /// an install completes.
        /// </summary>
        private int m_callCount;
        private const String EXE = "psoc_creator.exe";
        private List<String> m_executableList;
        private String m_currentMirror;
        private String m_updateMirror;
        private const String CATALOG_NAME = "9_install_catalog_v3.xml";
        
        private const String CDPATH = "PSoC Creator";
        /// <summary>
        /// Used both as the folder appended to the update mirror and as the source of
        /// ProductMajorVersion.
        /// </summary>
        private const String WEBPATH = "psoc_creator/1.1";
        
        private const String PCSETUP = "PSoCCreatorSetup.exe";
        private CyPrerequisiteState m_state;
        private Version m_prereqVersion;
        private Version m_installerVersion;

        private bool m_mandatory;
        private string m_installPath;
        private List<String> m_preqList;
        private const string m_releaseNotes = "release_notes.pdf";
        private string m_downloadPath;
        private List<BrileRaCommand> m_onFinishCommands;
        private const string m_documentation_Dir = "documentation";
        private const string UPDATEEXE = "cyliveupdate.exe";  
        #endregion

        #region Properties

        public string ProductName {
            get {
                return CDPATH;
            }
        }

        public String ProductMajorVersion {
            get {
                // Takes the last three characters of WEBPATH, which gives "1.1" here; a longer
                // version such as "1.10" would come out as ".10".
                return WEBPATH.Substring(WEBPATH.Length - 3);
            }
        }

        public string ProductID {
            get {
                return "9";
            }
        }

        public string ProductGroupID {
            get {
                return "1";
            }
        }

        public string RegistryKey {
            get {
                return "PSoC Creator 1.1";
            }
        }

        public Guid ProductGuid {
            get {
                return new Guid("5C342994-AE34-4934-8DFF-50BCE21AE4C0");            }
        }

        public string ReleaseNotes {
            get {
                return m_releaseNotes;
            }
        }

        public string IconPath {
            get {
                return ComputeIconPath();
            }
        }

        /// <summary>
        /// Puts the icon in the folder of m_installPath, which by default is the installer
        /// executable's folder; a null, empty or invalid m_installPath makes the path calls throw,
        /// and the bare file name is returned instead, relative to the current directory.
        /// </summary>
        private string ComputeIconPath() {
            try {
                string str = Path.Combine(Path.GetDirectoryName(m_installPath), "PSoC Creator.ico");
                return str;
            } catch {
            }
            return "PSoC Creator.ico";
        }

        #endregion

        #region Commands

        public List<BrileRaCommand> InstallerCommands {
            get {
                return m_onFinishCommands;
            }
        }

        #endregion

        #region private functions for Implemantations

        /// <summary>
        /// Create Finish page commands
        /// </summary>
        private void CreateOnFinishCommand() {
            string execPath = string.Empty;
            // Builds <exe folder>\..\<ProductName>\bin, e.g. C:\X\Setup\a.exe gives
            // C:\X\Setup\..\<ProductName>\bin, a folder beside the installer's own folder.
            string targetDirPath = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "..");
            targetDirPath = Path.Combine(targetDirPath, ProductName);
            execPath = Path.Combine(targetDirPath, "bin");
            // Adding Launch PSoC Creator
            CyLaunchApplicationCommand fileCmd = new CyLaunchApplicationCommand(EXE, execPath, "Launch PSoC Creator");
            // The launch command starts checked on the finish page.
            fileCmd.EnableDefaultCheckBoxState();
            m_onFinishCommands.Add(fileCmd);

            // Adding Launch PSoC Creator Update
            CyLaunchUpdateApplicationCommand updCmd = new CyLaunchUpdateApplicationCommand(UPDATEEXE, "Launch Update Manager");
            m_onFinishCommands.Add(updCmd);
            updCmd.EnableDefaultCheckBoxState();
        }

        private CyErr RemoveKeilFolder() {
            try {
                // Two GetDirectoryName calls climb from the executable to the parent of its
                // folder: C:\X\Setup\a.exe gives C:\X, and then C:\X\<CDPATH>, the same folder the
                // ".." paths point to.
                string path = Path.GetDirectoryName(Path.GetDirectoryName(Application.ExecutablePath));
                path = Path.Combine(path, CDPATH);
                // Counts files in all subfolders, and deletes the tree (empty subfolders included)
                // only when none remain. A missing folder makes GetFiles throw, and that comes
                // back as a CyErr.
                if (Directory.GetFiles(path, "*", SearchOption.AllDirectories).Length == 0) {
                    Directory.Delete(path, true);
                }
            } catch (Exception error) {
                return new CyErr(error);
            }
            return CyErr.Ok;
        }

        /// <summary>
        /// Adds a "View Release Notes" command for &lt;exe
        /// folder&gt;\..\&lt;ProductName&gt;\documentation\release_notes.pdf, checked when that
        /// file exists and disabled otherwise. Each call appends one more command to the list the
        /// constructor filled.
        /// </summary>
        public void CheckForReleaseNotes() {
            bool bFound = false;
            string releaseNotesPath = string.Empty;
            string targetDirPath = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "..");
            targetDirPath = Path.Combine(targetDirPath, ProductName);
            releaseNotesPath = Path.Combine(targetDirPath, m_documentation_Dir);
            if (File.Exists(Path.Combine(releaseNotesPath, ReleaseNotes))) {
                bFound = true;
            } else {
                bFound = false;
            }
            CyLaunchApplicationCommand viewReleaseNotes = new CyLaunchApplicationCommand(m_releaseNotes, releaseNotesPath, "View Release Notes");
            if (bFound) {
                viewReleaseNotes.EnableDefaultCheckBoxState();
            } else {
                viewReleaseNotes.DisableCheckBoxState();
            }
            m_onFinishCommands.Add(viewReleaseNotes);
        }

        private string ComputeDownloadPath() {
            // base directory
            string installPath = Path.GetDirectoryName(Path.GetDirectoryName(m_installPath));
            string path = Path.Combine(installPath, "updates");
            return path;
        }

        /// <summary>
        /// Reads the registry data filed under this product's GUID. When that data exists but lacks
        /// "installerpath", m_installPath is left as it was. When there is no data at all, it is
        /// set to empty, and ProductInstallPath then retries on every read.
        /// </summary>
        public void ComputeInstallPath() {
            Dictionary<string, CyRegistryEntry> productRegInfo = CyReghandler.GetCyReghandler().GetInstallationData(ProductGuid.ToString());
            if (productRegInfo != null) {
                CyRegistryEntry regPath = null;
                if (!productRegInfo.TryGetValue("installerpath", out regPath)) {
                    return;
                }
                m_installPath = regPath.RegistryValue.ToString();
            } else {
                m_installPath = string.Empty;
            }
        }

        /// <summary>
        /// First looks for the catalog beside the file named by BrileRaCommonData.CurrentMirror,
        /// then in a CDPATH subfolder there. Errors in that lookup leave m_currentMirror as it was.
        /// </summary>
        private void UpdateMirrorInfo() {
            try {
                // Compute Current Mirror
                string path;
                try {
                    // in case new xml is coming from the web, give preference to that
                    if (File.Exists(BrileRaCommonData.CurrentMirror)) {
                        path = Path.Combine(Path.GetDirectoryName(BrileRaCommonData.CurrentMirror), CATALOG_NAME);
                        if (File.Exists(path))
                            m_currentMirror = path;
                        else {
                            path = Path.Combine(Path.GetDirectoryName(BrileRaCommonData.CurrentMirror), CDPATH);
                            path = Path.Combine(path, CATALOG_NAME);
                            if (File.Exists(path))
                                m_currentMirror = path;
                        }
                    }
                } catch (Exception) {
                }
                // Compute Web Update Mirror
                string tmp = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(BrileRaCommonData.UpdateMirror)), WEBPATH);
                tmp = FixUri(tmp);
                // When both shared mirrors are the same location, the web folder also replaces the
                // current mirror.
                if (BrileRaCommonData.UpdateMirror == BrileRaCommonData.CurrentMirror)
                    m_currentMirror = tmp;
                m_updateMirror = tmp;
            } catch (Exception error) {
                new CyErr(error);
                // The fixed fallback made from WEBPATH and CATALOG_NAME is used only when no
                // update mirror is set yet.
                if (m_updateMirror == null || m_updateMirror == string.Empty) {
                    m_updateMirror = "http://updates.example/updates/" + WEBPATH + "/" + CATALOG_NAME;
                }
            }
        }

        /// <summary>
        /// Expects the single slash after "http:" or "https:" that path handling leaves.
        /// </summary>
        static public string FixUri(string baseUri) {
            string modifiedUri = baseUri.Replace('\\', '/');
            modifiedUri = modifiedUri.Replace("http:/", "http://");
            modifiedUri = modifiedUri.Replace("https:/", "https://");
            return modifiedUri;
        }

        #endregion

        #region ICyInstProd Members

        public string WebUpdateUrl {
            set {
                m_updateMirror = value;
            }
            get {
                return m_updateMirror;
            }
        }

        public string CurrentMirror {
            set {
                m_currentMirror = value;
            }

            get {
                return m_currentMirror;
            }
        }
        /// <summary>
        /// Expects the setup executable beside the catalog: the catalog name inside m_currentMirror
        /// is swapped for PCSETUP. A mirror without that name comes back unchanged, and a null
        /// mirror throws NullReferenceException.
        /// </summary>
        public string SetupPath {
            get {
                return m_currentMirror.Replace(CATALOG_NAME, PCSETUP);
            }
        }

        public CyErr UpdateInstalledPath() {
            return CyErr.Ok;
        }

        public Version PrerequisiteMinVersion {
            get {
                return m_prereqVersion;
            }
            set {
                m_prereqVersion = value;
            }
        }

        public List<string> PrerequisiteID {
            get {
                return m_preqList;
            }
        }

        public bool Mandatory {
            set {
                m_mandatory = value;
            }
            get {
                return m_mandatory;
            }
        }

        public bool BrileRaPrerequisite {
            get { return true; }
        }

        /// <summary>
        /// Only an empty string triggers the registry lookup. Because the constructor stores the
        /// executable path, the lookup runs only after ComputeInstallPath itself has emptied the
        /// field.
        /// </summary>
        public string ProductInstallPath {
            get {
                if (m_installPath == string.Empty) {
                    ComputeInstallPath();
                }
                return m_installPath;
            }
        }

        public List<string> ProductExeList {
            get { return m_executableList; }
        }

        public string CatalogFileName {
            get {
                return CATALOG_NAME;
            }
        }

        public CyPrerequisiteState State {
            get {
                return m_state;
            }
            set {
                m_state = value;
            }
        }
        public bool DisableMsiCaching {
            get {
                return false;
            }
        }

        public bool InstallDirWorkAroundRequired {
            get {
                return true;
            }
        }

        public string InstallerDialogTitle {
            get {
                return "BrileRa for PSoC Creator 1.1";
            }
        }

        public string FileDownloadPath {
            get { return m_downloadPath; }
        }
        public String TargetDirPath {
            // The same folder CreateOnFinishCommand uses, normalised by GetFullPath:
            // C:\X\Setup\a.exe gives C:\X\<ProductName>.
            get { return Path.GetFullPath(Path.Combine(Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), ".."), ProductName)); }
        }
        public Boolean TargetDirValue { get { return false; } }
        #endregion

        public Version BrileRaMinVersion {
            get {
                return m_installerVersion;
            }
            set {
                m_installerVersion = value;
            }
        }

        #region Methods
        /// <summary>
        /// m_installPath must be set before ComputeDownloadPath, and the command list must exist
        /// before CreateOnFinishCommand adds to it.
        /// </summary>
        public CyPSoCCreator_1_1() {
            m_executableList = new List<string>();
            m_executableList.Add(EXE);
            m_currentMirror = BrileRaCommonData.CurrentMirror;
            m_updateMirror = BrileRaCommonData.UpdateMirror;
            m_mandatory = true;
            m_prereqVersion = new Version();
            m_installerVersion = new Version();
            m_state = CyPrerequisiteState.NOT_INSTALLED;
            m_installPath = Application.ExecutablePath;
            m_preqList = new List<String>();
            // PrerequisiteID returns this list with its single entry "0".
            m_preqList.Add("0");
            m_downloadPath = ComputeDownloadPath();
            m_onFinishCommands = new List<BrileRaCommand>();
            CreateOnFinishCommand();
        }

        public CyErr OnStartUp() {
            return CyErr.Ok;
        }

        public CyErr OnInstallComplete() {
            // After the tool ini and NGen steps, the release-notes command is added and the
            // uninstall counter is reset, so a later uninstall runs NGenScript(true) again.
            BrileRaUtils.HandleCreatorToolsIni(false);
            BrileRaUtils.NGenScript(false);
            CheckForReleaseNotes();
            m_callCount = 0;
            return CyErr.Ok;
        }

        public CyErr OnInstallPackage(string packageID) {
            return CyErr.Ok;
        }

        public CyErr OnUpdateBegin() {
            return CyErr.Ok;
        }

        public CyErr OnUpdateComplete() {
            return CyErr.Ok;
        }

        public CyErr OnUninstallPackage(string packageID) {
            // Later packages in the same uninstall pass skip the NGen step.
            if (m_callCount == 0) {
                BrileRaUtils.NGenScript(true);
                m_callCount++;
            }
            return CyErr.Ok;
        }

        public CyErr OnUnInstallComplete() {
            BrileRaUtils.HandleCreatorToolsIni(true);
            // The CyErr from the folder removal is not checked, so this hook returns Ok even when
            // deletion fails.
            RemoveKeilFolder();
            return CyErr.Ok;
        }

        public CyErr OnFinish() {
            return CyErr.Ok;
        }

        public CyErr UpdatePrerequisiteStatus() {
            // Passes this product to the shared prerequisite check, which can read its versions,
            // ID list and State.
            return CyPrerequisiteMgr.CheckBrileRaPrerequisiteStatus(this);
        }
        #endregion

    }
}
