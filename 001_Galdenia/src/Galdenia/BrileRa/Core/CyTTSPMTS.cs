using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;

namespace Galdenia.BrileRa.Core
{
    /// <summary>
    /// Concrete Class for TTSP-MTS Product
    /// </summary>
    public class CyTTSPMTS : ICyInstProd
    {
        #region Constants

        private const string TTSPMTSEXE = "TSMTE.exe";

        private const string CATALOG_NAME = "3_install_catalog_v3.xml";
        private const string CDPATH = "TTSP-MTS";

        private const string DESIGNERSETUP = "TTSP-MTSSetup.exe";
        private const string m_newDisplayVersion = "1.0";
        private const string m_releaseNotes = "CY3295_MTS_Release_Notes.pdf";
        private const string m_documentation_Dir = "documentation";
        private const string m_releaseNotes_Dir = "ReleaseNotes";
        #endregion

        #region private data members

        private string m_currentMirror;                 //Product BrileRa CD Path
        private string m_updateMirror;                  //URL for downloading product update info
        private string m_installPath;                   //Installed location of the product
        private string m_downloadPath;                  //Location where updates are downloaded
        private CyPrerequisiteState m_state;            //Current Installation State of prerequisite
        private Version m_prereqVersion;                //Version mentioned in Repository to treaded as product installed 
        private Version m_installerVersion;             //Minimum Installer version required to update this prerequisite
        private bool m_mandatory;                       //Specifies if the product is mandatory
        List<BrileRaCommand> m_onFinishCommands;    //BrileRa runs this command once installation of this product is complete
        private List<string> m_executableList;
        private List<string> m_preqList;
        #endregion

        #region Product definition
        /// <summary>
        /// Name of the Product
        /// </summary>
        public string ProductName
        {
            get { return "CY3295-MTS"; }
        }

        public string ProductMajorVersion
        {
            get { return m_newDisplayVersion; }
        }


        /// <summary>
        /// ID of the product
        /// </summary>
        public string ProductID
        {
            get { return "3"; }
        }

        /// <summary>
        /// ID of the product group
        /// </summary>
        public string ProductGroupID
        {
            get { return "3"; }
        }
        
        /// <summary>
        /// Registry key used by the product to store product information into registry
        /// </summary>
        public string RegistryKey
        {
            // Product name and display version, matching ProductName and m_newDisplayVersion.
            get { return "CY3295-MTS 1.0"; }
        }

        /// <summary>
        /// GUID of the product
        /// </summary>
        public Guid ProductGuid
        {
            get { return new Guid("ED622BBB-6F5E-4E1D-89CB-A1AC6228F1D5"); }
        }

        /// <summary>
        /// IDs of the prerequisites of this product
        /// </summary>
        public List<string> PrerequisiteID
        {
            get
            {
                return m_preqList;
            }
        }

        /// <summary>
        /// Release notes for the product
        /// </summary>
        public string ReleaseNotes
        {
            get { return m_releaseNotes; }
        }

        /// <summary>
        /// Icon of the product
        /// </summary>
        public string IconPath
        {
            get { return ComputeIconPath();  }
        }

        private string ComputeIconPath()
        {
            try
            {
                // The icon is expected beside the install path; for "C:\P\MTS\bin\x.exe" this
                // gives "C:\P\MTS\bin\True Touch Standard Products.ico".
                return Path.Combine (Path.GetDirectoryName(m_installPath), "True Touch Standard Products.ico");
            }
            catch
            {
            }
            return "True Touch Standard Products.ico";
        }

        /// <summary>
        /// List of BrileRa commands which are to be executed after the product is installed
        /// </summary>
        public List<BrileRaCommand> InstallerCommands
        {
            get { return m_onFinishCommands; }
        }
        #endregion

        #region BrileRa structure management
        /// <summary>
        /// Defines if the product needs Msicaching to be disabled
        /// </summary>
        public bool DisableMsiCaching
        {
            get { return false; }
        }

        /// <summary>
        /// Defines if the product needs an additional installdir workaround
        /// </summary>
        public bool InstallDirWorkAroundRequired
        {
            get { return true; }
        }

        /// <summary>
        /// Title of the BrileRa Installer
        /// </summary>
        public string InstallerDialogTitle
        {
            get { return "BrileRa for CY3295-MTS";}
        }
        #endregion


        #region ICyProduct Members

        /// <summary>
        /// Gets or sets the WebUpdate Url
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
        /// Version mentioned in Repository to treaded as product installed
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
        /// Specifies if the product is mandatory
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
        /// Gets or sets the True if this is a BrileRa prerequisite
        /// </summary>
        public bool BrileRaPrerequisite
        {
            get { return true; }
        }

        /// <summary>
        ///Gets or sets the InstallPath for the product
        /// </summary>
        public string ProductInstallPath
        {
            get
            {
                // Only an empty string triggers a registry lookup; the constructor sets the path
                // to the executable path, so the lookup runs only after ComputeInstallPath has
                // emptied it.
                if (m_installPath == string.Empty)
                {
                    ComputeInstallPath();
                }
                return m_installPath;
            }
        }

        /// <summary>
        /// Gets the name of the Product catalog file
        /// </summary>
        public string CatalogFileName
        {
            get { return CATALOG_NAME; }
        }

        /// <summary>
        /// BrileRaState of the product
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
        /// Minimum Installer version required to update this prerequisite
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
        /// This method is called by the  BrileRa on launch
        /// </summary>
        /// <returns>Command executed status</returns>
        public CyErr OnStartUp()
        {
            return CyErr.Ok;
        }

        /// <summary>
        /// This method is called by the  BrileRa after the installatio is complete
        /// </summary>
        /// <returns>Command execution status</returns>
        public CyErr OnInstallComplete()
        {
            return CyErr.Ok;
        }

        /// <summary>
        /// This method is called by the  BrileRa when a product package is 
        /// beginning installation
        /// </summary>
        /// <param name="packageID">Product package ID</param>
        /// <returns>Command execution status</returns>
        public CyErr OnInstallPackage(string packageID)
        {
            return CyErr.Ok;
        }

        /// <summary>
        /// This method is called by the  BrileRa before the product is updated
        /// </summary>
        /// <returns>Command execution status</returns>
        public CyErr OnUpdateBegin()
        {
            return CyErr.Ok;
        }

        /// <summary>
        /// This method is called by the  BrileRa after the product is updated
        /// </summary>
        /// <returns>Command execution status</returns>
        public CyErr OnUpdateComplete()
        {
            return CyErr.Ok;
        }

        /// <summary>
        /// This method is called by the  BrileRa when a product package is 
        /// beginning uninstallation
        /// </summary>
        /// <param name="packageID">product package ID</param>
        /// <returns>Command execution status</returns>
        public CyErr OnUninstallPackage(string packageID)
        {
            return CyErr.Ok;
        }

        /// <summary>
        /// This method is called by the  BrileRa when uninstallation is 
        /// completed
        /// </summary>
        /// <returns>Command execution status</returns>
        public CyErr OnUnInstallComplete()
        {
            // The result of the folder cleanup is dropped, so uninstall completion always reports
            // success.
            RemoveCY3295MTSDir();
            return CyErr.Ok;
        }

        /// <summary>
        /// Lastly the  BrileRa runs this method and perfroms post operations for prerequisite
        /// </summary>
        /// <returns>Command execution status</returns>
        public CyErr OnFinish()
        {
            return CyErr.Ok;
        }

        /// <summary>
        /// This method is called to determine the status of the product
        /// </summary>
        /// <returns></returns>
        public CyErr UpdatePrerequisiteStatus()
        {
            return CyPrerequisiteMgr.CheckBrileRaPrerequisiteStatus(this);
        }

        /// <summary>
        /// Gets and Sets the CD Path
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
        /// Path to SetupPath
        /// </summary>
        public string SetupPath
        {
            get
            {
                // Setup sits next to the catalog: "D:\TTSP-MTS\3_install_catalog_v3.xml" becomes
                // "D:\TTSP-MTS\TTSP-MTSSetup.exe". A mirror without the catalog name comes back
                // unchanged.
                return m_currentMirror.Replace(CATALOG_NAME, DESIGNERSETUP); 
            }
        }


        /// <summary>
        /// Get the download path for the product
        /// </summary>
        public string FileDownloadPath
        {
            get
            {
                return m_downloadPath;
            }
        }

        /// <summary>
        /// Updates the product installed path from registry details
        /// </summary>
        /// <returns>Command execution status</returns>
        public CyErr UpdateInstalledPath()
        {
            return CyErr.Ok;
        }

        /// <summary>
        /// List of products Executable
        /// </summary>
        public List<string> ProductExeList
        {
            get
            {
                return m_executableList;
            }
        }
        #endregion

        /// <summary>
        /// Initializes base private data members
        /// </summary>
        public CyTTSPMTS()
        {
            m_executableList = new List<string>();
            m_executableList.Add(TTSPMTSEXE);

            m_currentMirror = BrileRaCommonData.CurrentMirror;

            m_updateMirror = BrileRaCommonData.UpdateMirror;
            m_mandatory = true;
            m_prereqVersion = new System.Version();
            m_installerVersion = new System.Version();
            m_state = CyPrerequisiteState.NOT_INSTALLED;
            // Must be set before ComputeDownloadPath below, which derives the update folder from
            // it.
            m_installPath = Application.ExecutablePath;
            m_preqList = new List<string>();
            m_downloadPath = ComputeDownloadPath();

            //Set the list of BrileRa commands that need to be executed on completion of product installation
            m_onFinishCommands = new List<BrileRaCommand>();
            CreateOnFinishCommand();
        }
        /// <summary>
        /// Creates the Finish action commands
        /// BrileRa will execute the commands on completion of installation 
        /// </summary>
        private void CreateOnFinishCommand()
        {
            // Release notes are looked for in the documentation folder one level above the
            // executable's folder, under ReleaseNotes.
            string docDir = Path.Combine(Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), ".."), m_documentation_Dir);
            string relNotesDir = Path.Combine(docDir, m_releaseNotes_Dir);

            CyLaunchApplicationCommand releaseNotesCmd = new CyLaunchApplicationCommand(m_releaseNotes, relNotesDir, "View Release Notes");
            m_onFinishCommands.Add(releaseNotesCmd);
            // Enabled after the command is added to the list, so the action starts out checked.
            releaseNotesCmd.EnableDefaultCheckBoxState();
        }

        /// <summary>
        /// Remove the directory after all the files are removed
        /// </summary>
        private CyErr RemoveCY3295MTSDir()
        {
            try
            {
                // Two levels above the running executable; for "C:\P\MTS\bin\x.exe" this gives
                // "C:\P\MTS", and its parent "C:\P" is checked next.
                string dirPath = Path.GetDirectoryName((Path.GetDirectoryName(Application.ExecutablePath)));
                string parentPath = Path.GetDirectoryName(dirPath);

                // A folder is deleted only when no file remains anywhere beneath it, so empty
                // subfolders alone never keep it alive and the recursive delete never removes a
                // file.
                if ((Directory.GetFiles(dirPath, "*", SearchOption.AllDirectories).Length) == 0)
                {
                    Directory.Delete(dirPath, true);
                }
                // The parent is checked after the child so that an empty child already deleted
                // does not count against it; a parent that still holds files of other products
                // stays.
                if ((Directory.GetFiles(parentPath, "*", SearchOption.AllDirectories).Length) == 0)
                {
                    Directory.Delete(parentPath, true);
                }
            }
            catch (Exception exp)
            {
                return new CyErr(exp);
            }

            return CyErr.Ok;
        }

        private string ComputeDownloadPath()
        {
            string pkgRootDir = Path.GetDirectoryName(Path.GetDirectoryName(m_installPath));

            //Updates are downloaded to the updates folder directly under the package root folder
            string updDir = Path.Combine(pkgRootDir, "updates");

            return updDir;
        }

        /// <summary>
        /// Identifies product installed path from registry details
        /// </summary>
        public void ComputeInstallPath()
        {
            //Get the information under product group registry key - CyPackageServices
            Dictionary<string, CyRegistryEntry> registryDetails = CyReghandler.GetCyReghandler().GetInstallationData(this.ProductGuid.ToString());
            if (registryDetails != null)
            {
                CyRegistryEntry value = null;
                //Get the package path details

                if (registryDetails.TryGetValue("installerpath", out value))
                {
                    m_installPath = value.RegistryValue.ToString();
                }
            }
            else
            {
                // An empty path here makes the next ProductInstallPath read query the registry
                // again.
                m_installPath = string.Empty;
            }
        }
    }
}
