using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using Galdenia.BrileRa.Core;
using Microsoft.Win32;

namespace ralrimex
{
    /// <summary>
    /// Customize below properties as per your installer requirements.
    /// </summary>
    public class CyPreq278Db : ICyInstProd
    {
        #region Product Specific
        
        #region Fixed
        /// <summary>
        /// Should not be change after the product has been launched
        /// </summary>
        public const string PRODUCTMAJORVERSION = "4.2";

        /// <summary>
        /// DO NOT change
        /// </summary>
        public const string PRODID = "278";

        /// <summary>
        /// This will appear in the welcome page of the installer.
        /// </summary>
        public const string PRODUCT_NAME = "PSoC Creator";

        /// <summary>
        /// Should be the full
        /// name of the product executable and should be readable from the installation
        /// directory. For e.g.: "MiniProg1.exe"
        /// </summary>
        private const string EXE = "psoc_creator.exe";
        /// <summary>
        /// Given if the install_catalog_v3.xml is something other than "install_catalog_v3.xml".
        /// BrileRa will rename it to "install_catalog_v3.xml" before parsing.
        /// For e.g.: "050_install_catalog_v3.xml"
        /// </summary>
        private const string CATALOG_NAME = "278_install_catalog_v3.xml";
        /// <summary>
        /// Path on CD where the packages are located.For e.g.: Alias/AngelFalls/Binaries/05_CyWebInstPackages
        /// </summary>
        private const string CDPATH = "PSoC Creator";
        /// <summary>
        /// Path on the http/https mirror where the packages are located. For e.g.: Builds/Falls_06.215/win 
        /// </summary>
        private const string WEBPATH = "psoc_creator/4.2";

        /// <summary>
        /// Package setup.exe for the product. For e.g.: "MiniProg1Setup_v1_09.exe"
        /// 
        /// </summary>
        private const string SETUP = "PSoCCreatorSetup.exe";

        /// <summary>
        /// User Guide, Leave an empty string if there is no product user guide.
        /// For e.g.:"05_Doc/MiniProg1_UserGuide.pdf". Also note that the file should
        /// exist at the given relative path under the product installation directory.
        /// </summary>
        private const string USERGUIDE = "";
        /// <summary>
        /// Quick Start Guide, Leave an empty string if there is no product quick start
        /// guide . For e.g.: "05_Doc/MiniProg1_UserGuide.pdf". Also note that the file should
        /// exist at the given relative path under the product installation directory.
        /// </summary>
        private const string QSTARTGUIDE = "";
        /// <summary>
        /// Leave an empty string if there is no product executable
        /// to shortcut. For e.g.:"mouseprog.exe"        
        /// </summary>
        private const string SHORTCUT = "";
       
        
        #endregion Fixed
        
        #endregion Product Specific        

        #region ICyInstProd specific

        #region Fixed
        private const string PATCHVERSION = "4.2";

        List<BrileRaCommand> m_onFinishCommands;
        List<string> m_executableList;

        string m_currentMirror;
        string m_updateMirror;
        /// <summary>
        /// BrileRa current state
        /// </summary>
        CyPrerequisiteState m_state;

        /// <summary>
        /// brilera setup.exe path
        /// </summary>
        string m_setupPath;

        /// <summary>
        /// brilera prerequisite version
        /// </summary>
        System.Version m_prereqVersion;

        /// <summary>
        /// brilera version
        /// </summary>
        System.Version m_installerVersion;

        /// <summary>
        /// 1-Mandatory, 0-optional
        /// </summary>
        bool m_mandatory;

        /// <summary>
        /// 
        /// </summary>
        string m_installPath;

        /// <summary>
        /// PrerequisiteID
        /// </summary>
        List<string> m_preqList;

        /// <summary>
        /// marketting bulletin
        /// </summary>
        List<Bitmap> m_bulletinImages;

        /// <summary>
        /// 
        /// </summary>
        List<string> m_uninstallIdList;

        /// <summary>
        /// File Download path
        /// </summary>
        string m_downloadPath;

        #endregion
        #endregion ICyInstProd specific

        #region Product Specific

        public string ProductName { get { return PRODUCT_NAME; } }

        /// <summary>
        /// Displayed in the BrileRa Title header e.g: "Galdenia <BrileRaWelcomeString> Installer"
        /// </summary>
        public string BrileRaWelcomeString { get { return PRODUCT_NAME + " " + ProductMajorVersion; } }

        /// <summary>
        /// Product major version
        /// </summary>
        public string ProductMajorVersion { get { return PRODUCTMAJORVERSION; } }

        /// <summary>
        /// If need to be launched on successful isntall then give the product id to be launched.
        /// MAKE sure the value is set even before Oninstallcomplete is called.
        /// </summary>
        public int LaunchApp { get { return 278; } }

        /// <summary>
        /// Open target static directory after successful install.
        /// </summary>
        public bool OpenDir { get { return false; } }

        /// <summary>
        /// Get the product ID
        /// </summary>
        public string ProductID { get { return PRODID; } }

        /// <summary>
        /// Get the group id.
        /// This will not be used in BrileRa any where, keeping it for COM compatibility.
        /// </summary>
        public string ProductGroupID { get { return "1"; } }// Does not useful information, kept for the sake of COM or for some future use.


        /// <summary>
        /// Registry product group Key: For Galdenia\Prerequisites, RegistryKey = "Prerequisites"; else
        /// "{ProductName} {ProductMajorVersion}". For example: "PSoC Creator 3.0";
        /// </summary>
        public string RegistryKey { get { return PRODUCT_NAME + " " + ProductMajorVersion; } }

        /// <summary>
        /// Returns Product Guid.
        /// </summary>
        public Guid ProductGuid { get { return new Guid("B7A3FFE6-1968-4295-8639-C58DDEFDD074"); } }

        /// <summary>
        /// Registration GUID
        /// </summary>
        public string RegistrationGUID { get { return "a5642b13-e03b-4e5b-aba2-09f62508ce7d"; } }


        /// <summary>
        /// ProductName_patch_etc.pdf
        /// </summary>
        public string ReleaseNotes { get { return "release_notes.pdf"; } }

        /// <summary>
        /// .ico
        /// </summary>
        public string IconPath { get { return ComputeIconPath(); } }

        string ComputeIconPath()
        {
            try
            {
                // The icon is expected beside the installer executable. A null install path makes
                // Path.Combine throw, which falls back to the bare file name.
                return Path.Combine(Path.GetDirectoryName(m_installPath), PRODUCT_NAME + ".ico");
            }
            catch
            {
                return PRODUCT_NAME + ".ico";
            }
        }

        /// <summary>
        /// List of product installer command
        /// </summary>
        public List<BrileRaCommand> InstallerCommands { get { return m_onFinishCommands; } }


        /// <summary>
        /// Disable creating anchor and pid key for other applicaitons, PSoC Designer only required it.
        /// No other product to set this param.
        /// </summary>
        public bool DisableMsiCaching { get { return false; } }
        /// <summary>
        /// Default vs user specific install path is handled internally
        /// </summary>
        public bool InstallDirWorkAroundRequired { get { return true; } }

        /// <summary>
        /// if is installdirworkaround is required
        /// </summary>
        public string TargetDirPath { get { return MSIDirPath(); } }
        public bool TargetDirValue { get { return false; } }
        /// <summary>
        /// Installer Dialog title
        /// </summary>
        public string InstallerDialogTitle { get { return "BrileRa for " + ProductName + " " + ProductMajorVersion; } }


        /// <summary>
        /// Product executable list
        /// </summary>
        public List<string> ProductExeList { get { return m_executableList; } }

        /// <summary>
        /// Image for the WelcomePage. SHOULD NOT be more than 400x175 for default BrileRa UI.
        /// </summary>
        public Bitmap WelcomePageImage { get { return ProductResource.WelcomePageImage; } }
        /// <summary>
        /// Image for FinishPage. SHOULD NOT be more that 400x175 for default BrileRa UI.
        /// </summary>
        public Bitmap FinishPageImage { get { return ProductResource.FinishPageImage; } }
       
        /// <summary>
        /// Market bulletins. Used to show in BrileRa dialog box.
        /// </summary>
        public List<Bitmap> MarkettingBulletins { get { return MakettingBulletinsList(); } }

        public bool NoRepairSupport { get { return false; } }

        public bool NoCompleteSupport { get { return false; } }

        /// <summary>
        /// Update url to go and check for new updates
        /// </summary>
        public string WebUpdateUrl
        {
            get { return m_updateMirror; }            
            set { m_updateMirror = value; }
        }

        /// <summary>
        /// Prerequisite minimum version
        /// </summary>
        public System.Version PrerequisiteMinVersion
        {
            get { return m_prereqVersion; }
            set { m_prereqVersion = value; }
        }

        /// <summary>
        /// 1-Mandatory, 0-optional
        /// </summary>
        public bool Mandatory
        {
            get { return m_mandatory; }
            set { m_mandatory = value; }
        }

        /// <summary>
        /// Determines whether BrileRa or not
        /// </summary>
        public bool BrileRaPrerequisite { get { return true; } }

        /// <summary>
        /// Whether kit information needs to be updated to registry or kitinfo.xml
        /// </summary>
        public bool RegKitInfoXml { get { return false; } }

        /// <summary>
        /// product install path obtained by querying the registry
        /// </summary>
        public string ProductInstallPath
        {
            get
            {
                // Recomputed only when the value is exactly an empty string.
                if (m_installPath == string.Empty)
                {
                    ComputeInstallPath();
                }
                return m_installPath;
            }
        }

        /// <summary>
        /// brilera catalog file name
        /// </summary>
        public string CatalogFileName { get { return CATALOG_NAME; } }

        public CyPrerequisiteState State
        {
            get { return m_state; }
            set { m_state = value; }
        }


        /// <summary>
        /// Latest BrileRa version, no one uses, other than informational purpose.
        /// </summary>
        public System.Version BrileRaMinVersion
        {
            get { return m_installerVersion; }
            set { m_installerVersion = value; }
        }

        /// <summary>
        /// url to get the install_catalog_v3_0.xml
        /// </summary>
        public string CurrentMirror
        {
            get
            {
                // A null or empty value triggers UpdateMirrorInfo, which can still leave it
                // unchanged when no mirror is found.
                if (string.IsNullOrEmpty(m_currentMirror))
                {
                    UpdateMirrorInfo();
                }
                return m_currentMirror;
            }
            set { m_currentMirror = value; }
        }

        /// <summary>
        /// Installation setup path. This is where CyInstall.exe is located when the
        /// product was installed and from which BrileRa is triggered.
        /// </summary>
        public string SetupPath
        {
            get
            {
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
        /// Gets the prerequisite id of the prerequisites that apply to this product. BrileRa
        /// iterates through the products and every time for every product, it queries the
        /// target machine for the prerequisite. If the prerequisites is not met then the
        /// prerequisite exe is added to the list of prerequisites that is displayed in the
        /// BrileRa UI
        /// </summary> 
        public List<string> PrerequisiteID { get { return m_preqList; } }

        /// <summary>
        /// Id of the packages to uninstall with this roduct
        /// </summary>
        public List<string> UninstallPackageID { get { return m_uninstallIdList; } }

        /// <summary>
        /// Returns the path to where the BrileRa packages are to be stored temporarily for the
        /// purpose of installing/update the packages during the preq phase. r
        /// </summary>
        public string FileDownloadPath { get { return m_downloadPath; } }
        
        #endregion Product Specific

        #region Customization Starts

        /// <summary>
        /// Relative MSI install directory.
        /// </summary>
        public readonly string MSIPATH = Path.Combine(Path.Combine(PRODUCT_NAME, PRODUCTMAJORVERSION), PRODUCT_NAME);

        /// <summary>
        /// Print its own product information
        /// </summary>
        public CyPreq278Db()
        {
            // Add executable.m_executableList thorugh for loop
            m_executableList = new List<string>();
            m_executableList.Add(EXE);




            #region Update mirror and currentMirror settings here
            /// Note:
            /// Although the prereqDB constructor is called once for each product
            /// the object is disposed after the prereq check carried out for every product
            /// So the same constructor is called twice for the same product and hence
            /// care should be taken to see that the same code section is not executed more than once.
            /// The PRODID field here is compared to the BrileRa private data's product ID value to check
            /// if the current prerequisite object belongs to the current product.If so enter this section.
            if (BrileRaCommonData.ProductID == PRODID)
            {
                // When this object is the running product, both mirrors come from the installer's
                // common data, and the setup path is not computed in this branch.
                m_currentMirror = BrileRaCommonData.CurrentMirror;
                m_updateMirror = BrileRaCommonData.UpdateMirror;
            }
            else
            {
                // Update the mirror info.
                UpdateMirrorInfo();

                // update setup path
                UpdateSetupPath();
            }
            #endregion

            m_mandatory= true;

            // Stays 0.0 until the installer sets PrerequisiteMinVersion.
            m_prereqVersion= new System.Version();

            m_installerVersion= new System.Version();

            m_state = CyPrerequisiteState.NOT_INSTALLED;

            //Compute the install path
            ComputeInstallPath();
                        
            // Create prerequisite list. 
            // Dependent prerequisite is dragSitDB/(278 has 276 as prereq), mandatory prereq is 0 for brilera, 278 for productid check.
            // do not repeat installation of 1 product.
            m_preqList = new List<string>();
            m_preqList.Add("0");
            m_preqList.Add("276");

            // Append prepackages
            m_uninstallIdList = new List<string>();
            // Registers 101 ids, "100" down to "0", highest first, as this product's uninstall ids
            // for HandleUninstallSequence.
            for (int i = 100; i>=0; i--)
            {
                m_uninstallIdList.Add(i.ToString());
            }

            // single package.
            if (BrileRaCommonData.PackageType == BrileRaPackageType.SINGLE_PACKAGE)
            {
                // Must run after m_preqList is filled and the mirror is set, because it trims that
                // list by the catalogs found beside m_currentMirror.
                CheckForSmallSinglePackage();
            }

            //  Initialize other members
            m_downloadPath = ComputeFileDownloadPath();

            //Let the list be empty.
            m_onFinishCommands = new List<BrileRaCommand>();
           
        }


      
        private CyErr CreateOnFinishCommands()
        {
            string msg = string.Empty;
            // Adds no commands, so m_onFinishCommands stays empty and the shortcut check in
            // OnInstallComplete finds none.
            try
            {
                //Things which extra like registering kitinfo by file.

                return CyErr.Ok;


            }
            catch (Exception e)
            {
                return new CyErr(e.Message);
            }
        }

        /// <summary>
        /// Get the MSI directory path
        /// </summary>
        /// <returns>MSIDirPath</returns>
        public string MSIDirPath()
        {
            // m_installPath must contain the product name. Otherwise IndexOf returns -1 and
            // Substring throws into the catch. The cut is at the first occurrence, so "C:\Program
            // Files (x86)\Galdenia\PSoC Creator\4.2\..." gives "C:\Program Files (x86)\Galdenia\".
            try
            {
                int index = m_installPath.IndexOf(ProductName);
                string substr = m_installPath.Substring(0, index);
                if (MSIPATH == string.Empty)
                {
                    return Path.GetFullPath(substr);
                }
                else
                {
                    // With that prefix the result is "C:\Program Files (x86)\Galdenia\PSoC
                    // Creator\4.2\PSoC Creator".
                    return Path.Combine(Path.GetFullPath(substr), MSIPATH); // By default PSoC Creator\4.2\PSoC Creator.
                }
            }
            catch (Exception re)
            {

                return re.Message;
            }
        }

        /// <summary>
        /// Sets the uninstall order of packages
        /// </summary>
        /// <param name="uninstallList">list of packages</param>
        /// <returns>CyErr.Ok</returns>
        public CyErr UninstallSequence(ref List<CyRegPackageData> uninstallList)
        {
            BrileRaUtils.HandleUninstallSequence(ref uninstallList, UninstallPackageID);

            return CyErr.Ok;
        }

        /// <summary>
        /// post installation processing.
        /// </summary>
        /// <returns></returns>
        public CyErr OnFinish()
        {
            return CyErr.Ok;
        }

        /// <summary>
        /// Check product prerequisites.
        /// </summary>
        /// <returns></returns>
        public CyErr UpdatePrerequisiteStatus()
        {
            // Try and get the registered information
            // about the prerequisites
            // Get the name of the Product Group for this entry
            //This call is configuration specific. It checks if all the required
            //things are present on the customer machine. If not it adds the entries into
            // the m_preqList declared above.  

            return CyPrerequisiteMgr.CheckBrileRaPrerequisiteStatus(this);
        }

        /// <summary>
        ///  Post screen launch
        /// </summary>
        /// <returns></returns>
        public CyErr OnStartUp()
        {
            // Not implemented needed.
            return CyErr.Ok;
        }

        /// <summary>
        /// BrileRa installation complete
        /// </summary>
        /// <returns></returns>
        public CyErr OnInstallComplete()
        {          
            // run ngen script
            BrileRaUtils.NGenScript(false);
            // The result is ignored, so OnInstallComplete reports Ok even if TOOLS.INI could not
            // be written.
            HandleCreatorToolsIni(false);

            // create installer command
            CreateOnFinishCommands();

            // create shortcut
            bool createDesktopShortcut = false;
            // A CyAddDesktopShortcut command already queued by the product suppresses the shortcut
            // added below, so only one shortcut is made.
            foreach (BrileRaCommand iCmd in m_onFinishCommands)
            {

                if (iCmd.GetType() == typeof(CyAddDesktopShortcut))
                {
                    createDesktopShortcut = true;
                }
            }
            // add shortcut only if shortcut is specified by the product
            if (!createDesktopShortcut && SHORTCUT != String.Empty)
            {
                // SHORTCUT is empty, so this call is not reached.
                BrileRaUtils.AddDesktopShortCut(SHORTCUT, PRODUCT_NAME, PRODUCTMAJORVERSION);
            }

            return CyErr.Ok;

        }

        /// <summary>
        /// After successful package install.
        /// </summary>
        /// <param name="packageID"></param>
        /// <returns></returns>
        public CyErr OnInstallPackage(string packageID)
        {

            return CyErr.Ok;
        }

        /// <summary>
        /// Begin the update process.
        /// </summary>
        /// <returns></returns>
        public CyErr OnUpdateBegin()
        {
            return CyErr.Ok;
        }

        /// <summary>
        /// Successful completion of the update process
        /// </summary>
        /// <returns></returns>
        public CyErr OnUpdateComplete()
        {
            return CyErr.Ok;
        }

        /// <summary>
        /// Upon uninstall of the package
        /// </summary>
        /// <param name="packageID"></param>
        /// <returns></returns>
        public CyErr OnUninstallPackage(string packageID)
        {
            return CyErr.Ok;
        }

        /// <summary>
        /// Installation completed
        /// </summary>
        /// <returns></returns>
        public CyErr OnUnInstallComplete()
        {            
            // run ngen uninstall script
            BrileRaUtils.NGenScript(true);
            // Must run before RemoveKeilFolder. TOOLS.INI sits under the same "PSoC Creator"
            // folder, and that folder is removed only when it holds no files at all.
            HandleCreatorToolsIni(true);

            // delete the product folder if it is left empty.
            RemoveKeilFolder();

            // remove shortcut.
            if (SHORTCUT != String.Empty)
            {
                // remove shortcut.
                BrileRaUtils.GetUtils().RemoveShortcut(SHORTCUT, PRODUCTMAJORVERSION);
            }

            // Remove updates folder and leftover files
            CheckForUpdatesDir();

            return CyErr.Ok;
        }

        /// <summary>
        /// If not patch then compute install path,and update the fields.
        /// </summary>
        /// <returns></returns>
        public CyErr UpdateInstalledPath()
        {
            // Get the installed Path.
            if (m_installPath == string.Empty)
            {


                // Get the system specific program files and get the software installation path
                string programFilesDir;
                if (BrileRaUtils.GetUtils().IsOS64bit())
                {
                    try
                    {
                        programFilesDir = System.Environment.GetEnvironmentVariable("ProgramFiles(x86)");
                    }
                    catch
                    {
                        programFilesDir = string.Empty;
                    }
                }
                else
                {
                    programFilesDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles);
                }

                // For example, "C:\Program Files (x86)\Galdenia\PSoC Creator\4.2" on a 64-bit OS.
                string fallsInstDir = Path.Combine(programFilesDir, @"Galdenia\" + PRODUCT_NAME + @"\" + PRODUCTMAJORVERSION);
                string installer = "PSoCCreatorInstaller.exe";
                //Look for falls installer inside of it
                if (Directory.Exists(fallsInstDir))
                {
                    // Searches all subfolders. If there are several matches, the first one
                    // returned is used, and GetFiles does not guarantee any order.
                    string[] files = Directory.GetFiles(fallsInstDir, installer, System.IO.SearchOption.AllDirectories);
                    if (files.Length == 0)
                    {
                        // this ensures on recovery the installerpath field is updated
                        m_installPath = Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath))));
                        m_installPath = Path.Combine(m_installPath, PRODUCT_NAME);
                        m_installPath = Path.Combine(m_installPath, PRODUCTMAJORVERSION);
                        m_installPath = Path.Combine(m_installPath, @"Updater");
                        m_installPath = Path.Combine(m_installPath, installer);

                    }
                    else
                    {
                        m_installPath = files[0];
                    }
                }
                else
                {   // this ensures on recovery the installerpath field is updated
                    m_installPath = Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath))));
                    m_installPath = Path.Combine(m_installPath, PRODUCT_NAME);
                    m_installPath = Path.Combine(m_installPath, PRODUCTMAJORVERSION);
                    m_installPath = Path.Combine(m_installPath, @"Updater");
                    m_installPath = Path.Combine(m_installPath, installer);

                }
            }


            return CyErr.Ok;
        }

        /// <summary>
        /// Add new if more than 1 bulletins needs to be added.
        /// </summary>
        /// <returns></returns>
        public List<Bitmap> MakettingBulletinsList()
        {
            // In this case we are adding only default bulletins.
            m_bulletinImages = new System.Collections.Generic.List<System.Drawing.Bitmap>();
            m_bulletinImages.Add(ProductResource.MarkettingBulletin1);
            m_bulletinImages.Add(ProductResource.MarkettingBulletin3);
            m_bulletinImages.Add(ProductResource.MarkettingBulletin4);
            return m_bulletinImages;
        }


        #endregion Customization Ends

        private void UpdateSetupPath()
        {
            // when running from dvds
            if (BrileRaCommonData.PackageType == BrileRaPackageType.CD)
            {
                // In a single-package layout, the setup sits two folders above the catalog, inside
                // the product folder. "D:\X\Y\278_install_catalog_v3.xml" gives "D:\X\PSoC
                // Creator\PSoCCreatorSetup.exe".
                string setupRoot = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(m_currentMirror)), PRODUCT_NAME);
                m_setupPath = Path.Combine(setupRoot, SETUP);
            }
            else // when running against web mirrors setup is the same project location till the same builds available.
            {
                // also included here the multi package single folder thus resulting in the setup path same as current root.
                m_setupPath = m_currentMirror.Replace(CATALOG_NAME, SETUP);
            }

        }

        private string ComputeFileDownloadPath()
        {
            string rootPath = Path.GetDirectoryName(Path.GetDirectoryName(m_installPath)); // updater is an additional directorylevel
            string downloadPath = Path.Combine(rootPath, "updates");

            return downloadPath;
        }



        private void CheckForSmallSinglePackage()
        {
            List<string> trimmedPreqList = new List<string>();
            string preqCatalogName = string.Empty;
            try
            {
                foreach (string currPreq in m_preqList)
                {

                    // Each prereq is looked for as "<id>_install_catalog_v3.xml" in the folder of
                    // the current mirror, for example "276_install_catalog_v3.xml".
                    preqCatalogName = currPreq + "_install_catalog_v3.xml";
                    if (File.Exists(Path.Combine(Path.GetDirectoryName(m_currentMirror), preqCatalogName)))
                    {
                        trimmedPreqList.Add(currPreq);
                    }
                    else
                    {
                        // A missing catalog discards every prereq kept so far, so only the ones
                        // after the last missing catalog survive. With "0" and "276": if both are
                        // present, both are kept; if "0" is missing, "276" is kept; if "276" is
                        // missing, none are kept.
                        trimmedPreqList.Clear();
                    }
                }

                // The list is replaced only after the whole loop. If anything throws, m_preqList
                // stays as the constructor built it.
                m_preqList = trimmedPreqList;

                return;
            }

            catch (Exception e)
            {
                new CyErr(e.Message);
            }
        }


        /// <summary>
        /// Computes the installed path
        /// </summary>
        public void ComputeInstallPath()
        {
            // For the running product, the install path is the installer's own executable path.
            // The registry is not read, and the later download, icon and INI paths derive from the
            // executable's location.
            if (BrileRaCommonData.ProductID == ProductID)
            {
                m_installPath = System.Windows.Forms.Application.ExecutablePath; // compute from running brilera path.

                return;
            }

            Dictionary<string, CyRegistryEntry> regEntries = CyReghandler.GetCyReghandler().GetInstallationData(ProductGuid.ToString());
            CyRegistryEntry ce;

            if (regEntries != null) // product is installed already.
            {
                ce = null;
                // Reads the "installerpath" value stored for this product's GUID. When it is
                // absent, the default location is built instead.
                if (regEntries.TryGetValue("installerpath", out ce))
                {
                    m_installPath = ce.RegistryValue.ToString();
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

            // Always true at this point, so UpdateInstalledPath runs its search.
            if (m_installPath == string.Empty)
            {
                // update insatlled path.
                UpdateInstalledPath();
            }
        }

        private void CheckForUpdatesDir()
        {
            string updatesDir = string.Empty;

            // delete Updates{version} folder

            updatesDir = Path.Combine(System.IO.Path.GetDirectoryName(System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath)), "Updates");
            if (updatesDir != string.Empty && Directory.Exists(updatesDir))
            {
                try
                {
                    Directory.Delete(updatesDir, true);
                }
                catch
                {

                }
            }

            // delete licence files.
            try
            {
                string[] files = Directory.GetFiles(System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath), "*.cylic");
                // Each delete is wrapped on its own, so one locked or read-only file does not stop
                // the rest.
                foreach (string file in files)
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch
                    {

                    }
                }
            }
            catch
            {

            }


            try
            {
                // delete install catalogs.
                string[] files = Directory.GetFiles(System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath), "*install_catalog*");
                foreach (string file in files)
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch
                    {

                    }
                }
            }
            catch
            {

            }

            // delete the Galdenia folder beside the executable.
            try
            {
                string cyFolder = System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
                cyFolder = Path.Combine(cyFolder, "Galdenia");
                // Recursively deletes the "Galdenia" subfolder of the executable's folder. If the
                // folder is missing, the exception is ignored.
                Directory.Delete(cyFolder, true);
            }
            catch
            {

            }
        }

        private void UpdateMirrorInfo()
        {
            try
            {
                // Keep default mirrors if reg does not exist
                // Current mirror will be the same as that given on the command line. But when running against the DVD contents
                // this won't be the same as what the registry has
                if (File.Exists(BrileRaCommonData.CurrentMirror))
                {
                    // Looks for this product's catalog beside the catalog given to the installer,
                    // then in a sibling folder named after the product. From "D:\X\Y\a.xml" it
                    // tries "D:\X\Y\278_install_catalog_v3.xml", then "D:\X\PSoC
                    // Creator\278_install_catalog_v3.xml".
                    string mirrorPath = Path.Combine(Path.GetDirectoryName(BrileRaCommonData.CurrentMirror), CATALOG_NAME);
                    if (File.Exists(mirrorPath))
                    {
                        m_currentMirror = mirrorPath;
                    }
                    else
                    {
                        mirrorPath = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(BrileRaCommonData.CurrentMirror)), ProductName);
                        mirrorPath = Path.Combine(mirrorPath, CATALOG_NAME);
                        if (File.Exists(mirrorPath))
                        {
                            m_currentMirror = mirrorPath;
                        }

                    }


                }
            }
            catch (Exception exc)
            {
                new CyErr(exc);
            }
            // Always read the update mirror field and not the product registry key during brilera operation
            // Update mirror could be different from the mirror in registry; we will be checking for updates on the 
            // update mirror
            if (string.IsNullOrEmpty(BrileRaCommonData.UpdateMirror))
            {
                m_currentMirror = CyReghandler.GetCyReghandler().GetUpdateUrl(RegistryKey);
                // Everytime if reg mirror has install_catalog_v2.xml , replace it with the product catalog.
                if (m_currentMirror.Contains("install_catalog_v2.xml"))
                {
                    // A registered v2 catalog name is swapped for this product's catalog name, and
                    // the rest of the URL is kept.
                    m_currentMirror = m_currentMirror.Replace(Path.GetFileName(m_currentMirror), CATALOG_NAME);
                }
                m_updateMirror = m_currentMirror;

            }

            // For all WEB packages , m_currentMirror should not be void!!
            // If the registered mirror is corrupted or does not exist then update with the default mirrors,
            // which need an update mirror to be derived from.
            if ((string.IsNullOrEmpty(m_currentMirror) || string.IsNullOrEmpty(m_updateMirror))
                && !string.IsNullOrEmpty(BrileRaCommonData.UpdateMirror))
            {
                // Goes three levels above the update mirror's catalog file, then adds WEBPATH and
                // the catalog name. "root/a/b/x.xml" becomes
                // "root/psoc_creator/4.2/278_install_catalog_v3.xml".
                string webMirror = Path.Combine(Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(BrileRaCommonData.UpdateMirror))), WEBPATH), CATALOG_NAME);
                webMirror = FixUri(webMirror);
                // The current mirror follows the default only when both mirrors given to the
                // installer are the same. Otherwise only the update mirror changes.
                if (BrileRaCommonData.UpdateMirror == BrileRaCommonData.CurrentMirror)
                {
                    m_currentMirror = webMirror;
                }

                m_updateMirror = webMirror;

                // Covers the case where the current mirror was never set. An empty string is kept
                // as it is.
                if (m_currentMirror == null)
                {
                    m_currentMirror = m_updateMirror;
                }
            }
        }

        public static string FixUri(string baseUri)
        {
            string final = baseUri.Replace('\\', '/');
            final = final.Replace("http:/", "http://");
            final = final.Replace("https:/", "https://");
            return final;
        }

        CyErr RemoveKeilFolder()
        {
            try
            {
                // Uses the same base as HandleCreatorToolsIni. From
                // "...\4.2\Updater\PSoCCreatorInstaller.exe" this gives "...\4.2\PSoC Creator".
                string rootDir = Path.GetDirectoryName(Path.GetDirectoryName(m_installPath));
                rootDir = Path.Combine(rootDir, "PSoC Creator");
                // Counts files in all subfolders. Empty subfolders alone do not keep the folder,
                // and the recursive delete removes them too. A missing folder throws, and the
                // error is returned as a CyErr.
                if (Directory.GetFiles(rootDir, "*", System.IO.SearchOption.AllDirectories).Length == 0)
                {
                    // PSoC Creator folder is empty!!
                    Directory.Delete(rootDir, true);
                }
            }
            catch (Exception ex)
            {
                return new CyErr(ex);
            }

            return CyErr.Ok;
        }

        public bool HandleCreatorToolsIni(bool delete)
        {
            // install IsOs64bits folder.
            string programFilesX86 = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            string programFiles = Environment.GetEnvironmentVariable("ProgramFiles");
            string TOOLSINI = "TOOLS.INI";
            string TOOLSINI_TEMP = "_TOOLS.INI";
            string keil62Dir = @"PSoC Creator\import\keil\pk51\9.51";
            string c51Path = "C51";
            string rootDir = string.Empty;
            // replace in files
            string find = "PATH=";

            // error handling.
            try
            {
                // Goes two levels above the installer executable. From "...\Galdenia\PSoC
                // Creator\4.2\Updater\PSoCCreatorInstaller.exe" this gives "...\Galdenia\PSoC
                // Creator\4.2".
                rootDir = Path.GetDirectoryName(Path.GetDirectoryName(m_installPath));
                // A 64-bit process has 8-byte pointers. A 32-bit process on 64-bit Windows sees
                // PROCESSOR_ARCHITEW6432. Either case means the two Program Files variables point
                // to different folders.
                if (IntPtr.Size == 8 || !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"))) // ensuring 64bit machine)
                {
                    // Check the x86 folder first. On a 64-bit OS the plain Program Files path is a
                    // prefix of the x86 one, so testing it first would also match paths already
                    // under Program Files (x86).
                    if (rootDir.Contains(programFilesX86))
                    {
                        rootDir = Path.GetDirectoryName(Path.GetDirectoryName(Application.ExecutablePath)); //getting it from the running executable.
                    }
                    // replace to x86 path.
                    else if (rootDir.Contains(programFiles))
                    {
                        // Moves the root from Program Files to Program Files (x86). For example,
                        // "C:\Program Files\Galdenia\PSoC Creator\4.2" becomes "C:\Program Files
                        // (x86)\Galdenia\PSoC Creator\4.2".
                        rootDir = rootDir.Replace(programFiles, programFilesX86);
                    }
                }
            }
            catch (Exception)
            {

            }

            // With the root above, the INI folder is "...\4.2\PSoC Creator\import\keil\pk51\9.51".
            string iniPath = Path.Combine(rootDir, keil62Dir);
            string tempToolsIni = Path.Combine(iniPath, TOOLSINI_TEMP);
            string ToolsIni = Path.Combine(iniPath, TOOLSINI);

            // An existing TOOLS.INI is never rewritten on install. True is returned whether or not
            // the delete succeeds.
            if (File.Exists(ToolsIni))
            {
                // remove at the time of uninstallation.
                if (delete)
                {
                    try
                    {
                        File.Delete(ToolsIni);
                    }
                    catch
                    {

                    }
                }
                return true;
            }
            else
            {
                // TOOLS.INI is generated only from the _TOOLS.INI template in the same folder. If
                // neither file is present, nothing is written and the method still returns true.
                if (File.Exists(tempToolsIni))
                {
                    try
                    {
                        // create tools.ini
                        string line = string.Empty;
                        ToolsIni = Path.Combine(iniPath, TOOLSINI);
                        try
                        {
                            // Creates TOOLS.INI, or truncates it to zero length, before the copy.
                            // A failure here is ignored, and the StreamWriter below opens the file
                            // again.
                            FileStream fs1 = File.Create(ToolsIni);
                            fs1.Close();
                        }
                        catch (Exception)
                        {

                        }


                        StreamReader sr = new StreamReader(tempToolsIni);
                        StreamWriter sw = new StreamWriter(ToolsIni);

                        // copy all lines to tools.ini, replacing the PATH= line with the C51 path.
                        while (!sr.EndOfStream)
                        {
                            line = sr.ReadLine();
                            // Only lines that begin exactly with "PATH=" (case-sensitive) are
                            // replaced. All other lines are copied unchanged and in order.
                            if (line.StartsWith(find))
                            {
                                // Writes the quoted C51 folder under the INI folder, for example
                                // PATH="...\9.51\C51", with any trailing backslash trimmed.
                                line = string.Format("{0}\"{1}\"", find, Path.Combine(iniPath, c51Path).TrimEnd(new char[] { '\\' }));
                            }
                            sw.WriteLine(line);
                        }

                        sr.Close();
                        sw.Close();
                    }
                    catch (System.Exception)
                    {
                        // Only a failure while copying the template returns false. The install and
                        // uninstall callers ignore the result.
                        return false;
                    }
                }
            }
            return true;
        }

        public bool CySmartKitInfoXml { get { return false; } }
    }
}
