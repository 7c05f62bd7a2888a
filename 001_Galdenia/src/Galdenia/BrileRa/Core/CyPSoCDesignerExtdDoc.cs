/*
 * Describes an add-on documentation product to the installer framework through ICyInstProd. Its
 * target and release-notes locations come from another product's registry entry, read under a
 * fixed GUID, rather than from where the installer executable sits. The constructor copies the
 * shared mirrors, sets m_installPath to the executable path, derives the download folder and adds
 * only an update-manager command. OnInstallComplete then appends the release-notes command.
 * TargetDirPath calls GetTargetDirPath on every read, so m_targetDir is refreshed from the
 * registry each time. Several lifecycle hooks return Ok without doing anything, and the
 * prerequisite list stays empty.
 */
namespace Galdenia.BrileRa.Core {
    using System;
    using System.Collections.Generic;
    using Microsoft.Win32;
    using System.IO;
    using Galdenia.BrileRa;
    using System.Windows.Forms;

    /// <summary>
    ///   This class represents product Extended Documentation.
    ///   Each installer would have an instance of this class,
    ///   and implement additional methods to do cutomizations
    /// </summary>

    public class CyPSoCDesignerExtdDoc : ICyInstProd {

        #region Members

        private const String DESIGNEREXE = "PSoCDesigner.exe";
        private const String CATALOG_NAME = "39_install_catalog_v3.xml";        
        private const String CDPATH = "PSoC Designer 5.1 Extended Documentation";        
        private const String DESIGNERSETUP = "PSoCDesignerExtdDocSetup.exe";
        /// <summary>
        /// Returned as-is by ProductMajorVersion.
        /// </summary>
        private const string m_newDisplayVersion = "5.1";
        private string m_currentMirror;
        private string m_updateMirror;
        private string m_installPath;
        private string m_downloadPath;
        private CyPrerequisiteState m_state;
        private Version m_prereqVersion;
        private Version m_installerVersion;
        /// <summary>
        /// Not const, but in the code shown it is only read, by ReleaseNotes and
        /// CheckForReleaseNotes.
        /// </summary>
        string m_releaseNotes = "ExtendedDocumentationReleaseNotes.pdf";
        const string UPDATEEXE = "cyliveupdate.exe";
        /// <summary>
        /// A relative path two folders deep, combined under the parent of the other product's
        /// install folder.
        /// </summary>
        const string m_documentation_Dir = "Documentation\\Designer Specific Documents";
        private bool m_mandatory;
        private List<BrileRaCommand> m_onFinishCommands;
        private List<String> m_executableList;
        private List<String> m_preqList;
        /// <summary>
        /// Starts null and is filled only by GetTargetDirPath, either from the registry or from
        /// m_installPath.
        /// </summary>
        private String m_targetDir;

        #endregion

        #region Properties

        public string ProductName {
            get {
                return "Extended Documentation";
            }
        }

        public String ProductMajorVersion {
            get {
                return m_newDisplayVersion;
            }
        }

        public string ProductID {
            get {
                return "39";
            }
        }

        public string ProductGroupID {
            get {
                return "39";
            }
        }

        public string RegistryKey {
            get {
                return CDPATH;
            }
        }

        public Guid ProductGuid {
            get {
                return new Guid("574F6D3A-4573-4476-843F-5F438D0BFAD7");                
            }
        }

        public List<string> PrerequisiteID {
            get { return m_preqList; }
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

        private string ComputeIconPath() {
            try {
                // Puts the icon beside m_installPath's folder. An empty, null or invalid path
                // throws and falls through to the bare file name.
                string str = Path.Combine(Path.GetDirectoryName(m_installPath), "PSoC Designer 5.1 Extended Documentation.ico");
                return str;
            } catch {
            }
            return "PSoC Designer 5.1 Extended Documentation.ico";
        }

        public String TargetDirPath {
            get { 
                GetTargetDirPath(); 
                // m_targetDir holds a file path, so taking its folder and then ".." gives the
                // folder above: C:\A\B\x.exe gives C:\A. When the registry lookup falls back,
                // m_installPath is used and the result is the folder above the installer's own
                // folder.
                return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(m_targetDir), "..")); 
            }
        }
        public Boolean TargetDirValue { get { return true; } }
        #endregion

        #region Commands

        public List<BrileRaCommand> InstallerCommands {
            get {
                return m_onFinishCommands;
            }
        }

        #endregion

        #region private functions for implementation

        /// <summary>
        /// Create Finish page commands
        /// </summary>
        private void CreateOnFinishCommand() {
            string execPath = string.Empty;
            string kitPath = Path.Combine(Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), ".."),m_documentation_Dir);
            execPath = Path.Combine(kitPath, "bin");

            // Adding Launch Update Manager
            CyLaunchUpdateApplicationCommand updCmd = new CyLaunchUpdateApplicationCommand(UPDATEEXE, "Launch Update Manager");
            m_onFinishCommands.Add(updCmd);
            updCmd.EnableDefaultCheckBoxState();
        }


        public void CheckForReleaseNotes() {
            bool bFound = false;
            string designerPath = string.Empty;
            string releaseNotesPath = string.Empty;
            // Reads the other product's install data under the same fixed GUID as
            // GetTargetDirPath.
            Dictionary<string, CyRegistryEntry> productRegInfo = CyReghandler.GetCyReghandler().GetInstallationData("35a96e2d-9401-4624-8e94-f6336709152d");
            CyRegistryEntry designerInstallPath;
            try {
                    if (productRegInfo != null) {
                        designerInstallPath = null;
                        if (productRegInfo.TryGetValue("installerpath", out designerInstallPath)) {
                            designerPath = designerInstallPath.RegistryValue.ToString();
                        }
                    } else {
                        // With no registry data at all, the method returns before adding any
                        // release-notes command.
                        new CyErr("PSoC Designer registry entry not available");
                        return;
                    } 
                
            } catch (Exception ex) {
                // An exception while reading the value is wrapped in a CyErr built from its
                // message, and the method carries on with designerPath possibly still empty.
                new CyErr(ex.Message);
            }
            // For example, "C:\A\B\x.exe" gives "C:\A\B\..\Documentation\Designer Specific
            // Documents". Without an install path value the notes are not found.
            if (designerPath != string.Empty) {
                releaseNotesPath = Path.Combine(Path.Combine(Path.GetDirectoryName(designerPath), ".."),m_documentation_Dir);
            }
            // When designerPath stayed empty, releaseNotesPath is empty too, and Path.Combine
            // yields just the file name, checked against the current directory.
            if (File.Exists(Path.Combine(releaseNotesPath, ReleaseNotes))) {
                bFound = true;
            } else {
                bFound = false;
            }
            // The command is added whether or not the file was found; only its checkbox state
            // differs.
            CyLaunchApplicationCommand viewReleaseNotes = new CyLaunchApplicationCommand(m_releaseNotes, releaseNotesPath, "View Release Notes");
            if (bFound) {
                viewReleaseNotes.EnableDefaultCheckBoxState();
            } else {
                viewReleaseNotes.DisableCheckBoxState();
            }
            m_onFinishCommands.Add(viewReleaseNotes);
        }

        /// <summary>
        /// Sets m_targetDir from the registry entry under this GUID, which the error text calls the
        /// PSoC Designer entry. Without that entry, or without a first "installerpath" value, it
        /// falls back to m_installPath; otherwise m_targetDir keeps its previous value.
        /// </summary>
        public void GetTargetDirPath() {
            Dictionary<string, CyRegistryEntry> productRegInfo = CyReghandler.GetCyReghandler().GetInstallationData("35a96e2d-9401-4624-8e94-f6336709152d");
            try {
                if (productRegInfo != null) {
                    CyRegistryEntry designerInstallPath = null;
                    if (productRegInfo.TryGetValue("installerpath", out designerInstallPath)) {
                        m_targetDir = designerInstallPath.RegistryValue.ToString();
                    }
                } else {
                    new CyErr("PSoC Designer registry entry not available");
                    m_targetDir = m_installPath;
                    return;
                }

            } catch (Exception ex) {
                new CyErr(ex.Message);
            }
            // Only null triggers the fallback, so an empty registry value is kept as the target.
            if (m_targetDir == null) {
                m_targetDir = m_installPath;
            }
        }

        private string ComputeDownloadPath() {
            // base directory
            string installPath = Path.GetDirectoryName(Path.GetDirectoryName(m_installPath));
            string path = Path.Combine(installPath, "updates");
            return path;
        }

        /// <summary>
        /// Looks up this product's own GUID. A missing "installerpath" value leaves m_installPath
        /// as it was, and missing data empties it.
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

        #endregion

        #region ICyInstProd Members

        public bool BrileRaPrerequisite {
            get { return true; }
        }

        public string ProductInstallPath {
            get {
                // The registry is read only when the path is empty, which happens only after
                // ComputeInstallPath has found no data.
                if (m_installPath == string.Empty) {
                    ComputeInstallPath();
                }
                return m_installPath;
            }
        }

        public List<string> ProductExeList {
            get { return m_executableList; }
        }

        public string WebUpdateUrl {
            set {
                m_updateMirror = value;
            }
            get {
                return m_updateMirror;
            }
        }

        public Version PrerequisiteMinVersion {
            get {
                return m_prereqVersion;
            }
            set {
                m_prereqVersion = value;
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
                return false;
            }
        }

        public string InstallerDialogTitle {
            get {
                return "BrileRa for Extended Documentation";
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
        public string SetupPath {
            get {
                // Swaps the catalog name in m_currentMirror for DESIGNERSETUP, expecting the setup
                // beside the catalog. A mirror without that name comes back unchanged.
                return m_currentMirror.Replace(CATALOG_NAME, DESIGNERSETUP);
            }
        }

        public string FileDownloadPath {
            get { return m_downloadPath; }
        }

        public CyErr UpdateInstalledPath() {
            return CyErr.Ok;
        }

        public Version BrileRaMinVersion {
            get {
                return m_installerVersion;
            }
            set {
                m_installerVersion = value;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// m_installPath must be set before ComputeDownloadPath, and m_preqList is left empty, so
        /// PrerequisiteID returns no entries.
        /// </summary>
        public CyPSoCDesignerExtdDoc() {
            m_executableList = new List<string>();
            m_executableList.Add(DESIGNEREXE);
            m_currentMirror = BrileRaCommonData.CurrentMirror;
            m_updateMirror = BrileRaCommonData.UpdateMirror;
            m_mandatory = true;
            m_prereqVersion = new Version();
            m_installerVersion = new Version();
            m_state = CyPrerequisiteState.NOT_INSTALLED;
            m_installPath = Application.ExecutablePath;
            m_preqList = new List<String>();
            m_downloadPath = ComputeDownloadPath();
            m_onFinishCommands = new List<BrileRaCommand>();
            CreateOnFinishCommand();            
        }

        public CyErr OnStartUp() {
            return CyErr.Ok;
        }

        public CyErr OnInstallComplete() {
            // The only install-time work here: appending the release-notes command.
            CheckForReleaseNotes();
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
            return CyErr.Ok;
        }

        public CyErr OnUnInstallComplete() {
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
