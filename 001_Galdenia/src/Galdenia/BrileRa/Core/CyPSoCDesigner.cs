using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.IO;

namespace Galdenia.BrileRa.Core
{
    /// <summary>
    /// Installer description for PSoC Designer. Unlike the other two products, it asks for no
    /// install-directory workaround. Its release-notes command is added only when install
    /// completes.
    /// </summary>
    public class CyPSoCDesigner : ICyInstProd
    {
        #region "Constants"
        private const string DESIGNEREXE = "PSoCDesigner.exe";
        private const string CATALOG_NAME = "2_install_catalog_v3.xml";
        private const string CDPATH = "PSoC Designer";
        private const string DESIGNERSETUP = "PSoCDesignerSetup.exe";
        /// <summary>
        /// ProductMajorVersion returns this, and the desktop-shortcut command is created with it.
        /// </summary>
        private const string m_newDisplayVersion = "5.1";//make sure this is the new version to be installed are there are OnFinish commands dependent on this version.
        private const string UPDATEEXE = "cyliveupdate.exe";
        private const string m_documentation_Dir = @"Documentation\Designer Specific Documents";
        #endregion

        #region "Data Members"
        private string m_currentMirror;
        private string m_updateMirror;
        private string m_installPath;
        private string m_downloadPath;
        private CyPrerequisiteState m_state;
        private Version m_prereqVersion;
        private Version m_installerVersion;
        private bool m_mandatory;
        /// <summary>
        /// Not a constant because CheckForReleaseNotes may switch it to the alternate file name.
        /// </summary>
        private string m_releaseNotes = "ReleaseNotes.pdf";
        private List<BrileRaCommand> m_onFinishCommands;
        #endregion

        #region "Properties"
        public string ProductName
        {
            get { return CDPATH; }
        }
        public string ProductMajorVersion
        {
            get { return m_newDisplayVersion; }
        }
        public string ProductID
        {
            get { return "2"; }
        }
        public string ProductGroupID
        {
            get { return "2"; }
        }
        public string RegistryKey
        {
            get { return "PSoC Designer 5.1"; }
        }
        public Guid ProductGuid
        {
            get { return new Guid("35A96E2D-9401-4624-8E94-F6336709152D"); }
        }
        private List<string> m_executableList;
        private List<string> m_preqList;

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
        /// Get PrerequisiteID list
        /// </summary>
        public List<string> PrerequisiteID
        {
            get { return m_preqList; }
        }
        /// <summary>
        /// Release Notes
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

        private string ComputeIconPath()
        {
            try
            {
                return Path.Combine(Path.GetDirectoryName(m_installPath), "PSoC Designer.ico");
            }
            catch
            {
            }

            return "PSoC Designer.ico";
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
            get { return false; } //#001 use caching for designer
        }

        /// <summary>
        /// Do we need to install to program files\galdenia only. Note this is a temporary change to install directly
        /// into the galdenia directory. This is a workaround that would need to be removed after all older installers have
        /// been removed.
        /// </summary>
        /// <remarks>Currently this issue is seen for PSoC Designer 5.1</remarks>
        public bool InstallDirWorkAroundRequired
        {
            get { return false; }
        }
        /// <summary>
        /// The title string to be shown in the Installer dialogs
        /// </summary>
        public string InstallerDialogTitle
        {
            get { return "BrileRa for PSoC Designer"; }
        }

        /// <summary>
        /// Get/Set Web update url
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
            // The file is checked only now, after install, so the command reflects what was
            // actually installed. Each call appends one more command.
            CheckForReleaseNotes();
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

        #region "Methods"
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
        public string SetupPath
        {
            // Swaps the catalog file name for the setup executable name in a path or URL. A mirror
            // without the catalog name comes back unchanged, and a null mirror throws.
            get { return m_currentMirror.Replace(CATALOG_NAME, DESIGNERSETUP); }
        }
        public string FileDownloadPath
        {
            get { return m_downloadPath; }
        }
        /// <summary>
        /// UpdateInstalledPath
        /// </summary>
        /// <returns>returns Cy_Result</returns>
        public CyErr UpdateInstalledPath()
        {
            //for designer we dont need to do anything
            return CyErr.Ok;
        }
        #endregion

        #region "Constructor"
        public CyPSoCDesigner()
        {
            m_executableList = new List<string>();
            m_executableList.Add(DESIGNEREXE);
            m_currentMirror = BrileRaCommonData.CurrentMirror;
            m_updateMirror = BrileRaCommonData.UpdateMirror;

            m_mandatory = true;
            m_prereqVersion = new Version();
            m_installerVersion = new Version();
            m_state = CyPrerequisiteState.NOT_INSTALLED;
            // The running executable stands in as the install path. ComputeDownloadPath reads it,
            // so this assignment must come first.
            m_installPath = Application.ExecutablePath;
            m_preqList = new List<string>();
            // Lists ProductID "0", the CyPSoCProgrammer product, as this product's prerequisite.
            m_preqList.Add("0");
            m_downloadPath = ComputeDownloadPath();
            m_onFinishCommands = new List<BrileRaCommand>();
            CreateOnFinishCommand();
        }

        /// <summary>
        /// The release-notes command is not added here. CheckForReleaseNotes adds it after install,
        /// so it ends up last in the list.
        /// </summary>
        private void CreateOnFinishCommand()
        {
            CyAddDesktopShortcutCommand com = new CyAddDesktopShortcutCommand(ProductName, ProductMajorVersion);
            m_onFinishCommands.Add(com);

            CyLaunchUpdateApplicationCommand upd_com = new CyLaunchUpdateApplicationCommand(UPDATEEXE, "Launch Update Manager");
            m_onFinishCommands.Add(upd_com);
            upd_com.EnableDefaultCheckBoxState();

        }

        /// <summary>
        /// Adds the command that opens the release notes, enabled only when the file exists
        /// </summary>
        public void CheckForReleaseNotes()
        {
            bool releaseNotesExistFlag = false;

            // Example: C:\A\Inst\x.exe gives C:\A\Inst\..\Documentation\Designer Specific
            // Documents, with ".." kept literally.
            String releaseNotes = Path.Combine(Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), ".."), m_documentation_Dir);

            // Tries ReleaseNotes.pdf, then "Release notes.pdf". When the second is found, it
            // replaces m_releaseNotes, so ReleaseNotes reports it too, and the switch lasts for
            // this object.
            if (File.Exists(Path.Combine(releaseNotes, ReleaseNotes)))
                releaseNotesExistFlag = true;
            else if (File.Exists(Path.Combine(releaseNotes, "Release notes.pdf")))
            {
                m_releaseNotes = "Release notes.pdf";
                releaseNotesExistFlag = true;
            }
            else
                releaseNotesExistFlag = false;

            // The command is added even when neither file exists, but then it starts unchecked and
            // still names the current file.
            CyLaunchApplicationCommand com = new CyLaunchApplicationCommand(m_releaseNotes, releaseNotes, "View Release Notes");
            if (releaseNotesExistFlag)
            {
                com.EnableDefaultCheckBoxState();
            }
            else
            {
                com.DisableCheckBoxState();
            }
            m_onFinishCommands.Add(com);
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
            // There is no disk search here. When registry data lacks an installerpath entry, the
            // earlier value, the running executable from the constructor, is kept. Only missing
            // data clears it.
            Dictionary<String, CyRegistryEntry> value = CyReghandler.GetCyReghandler().GetInstallationData(ProductGuid.ToString());

            if (value != null)
            {
                CyRegistryEntry re = null;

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
        #endregion
    }
}
