using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using Galdenia.BrileRa.Core;
namespace ralrimex {
    /// <summary>
    /// Describes the programmer prerequisite to the installer framework: names, versions, catalog
    /// and setup locations, install folder, images, and finish and uninstall hooks. A shared
    /// ProductID of "0" means the running installer is this product itself, and the constructor and
    /// ComputeInstallPath branch on that.
    /// </summary>
    public class CyPrereqDb0 : ICyInstProd
	{
        #region Data Members

        private const string PROGRAMMEREXE = "PSoCProgrammer.exe";

        private const string CATALOG_NAME = "0_install_catalog_v3.xml";

        /// <summary>
        /// Used both as the product name and as the folder name searched for the offline catalog
        /// and setup, so changing it changes all of these.
        /// </summary>
        private const string CDPATH = "PSoC Programmer";

        /// <summary>
        /// Relative web folder used to rebuild the catalog URL when no mirror is known. '/'
        /// separators are kept here because FixUri turns the result into URL form anyway.
        /// </summary>
        private const string WEBPATH = "psocprogrammer/3.10";

        private const string PPPSETUP = "PSoCProgrammerSetup.exe";

        private const string m_newDisplayVersion = "3.17";
                                            
        private const string m_progDirectoryPathVer = "3.17";                                                            

        private const string m_releaseNotes = "releasenotes.pdf";

        /// <summary>
        /// Holds the complete list of executables belonging to the product.
        /// </summary>
        private List<string> m_executableList;

        /// <summary>
        /// Holds the path to the current mirror catalog file.
        /// </summary>
        private string m_currentMirror;

        /// <summary>
        /// Holds the path to the update mirror catalog file.
        /// </summary>
        private string m_updateMirror;

        /// <summary>
        /// Holds the state of the current prerequisite product.
        /// </summary>
        private CyPrerequisiteState m_state;

        /// <summary>
        /// Holds the minimum version for the prerequisite product.
        /// </summary>
        private Version m_prereqVersion;

        /// <summary>
        /// Holds the minimum version of the installer required for the prerequisite.
        /// </summary>
        private Version m_installerVersion;

        /// <summary>
        /// Is set to true if the prerequisite product is mandatory.
        /// </summary>
        private bool m_mandatory;

        /// <summary>
        /// Holds the complete list of market bulletins belonging to the product.
        /// </summary>
        private List<Bitmap> m_bulletinImages;

        /// <summary>
        /// Holds the installation path.
        /// </summary>
        private string m_installPath;

        /// <summary>
        /// Holds the path of the setup executable.
        /// </summary>
        private string m_setupPath;

        /// <summary>
        /// Holds a list of all the package Ids that are meant to be installed as part of this prerequisite.
        /// </summary>
        private List<string> m_prerIdList;

        /// <summary>
        /// Holds a list of all the package Ids that are meant to be uninstalled.
        /// </summary>
        private List<string> m_uninstallIdList;

        /// <summary>
        /// This maintains the path for the files present in update folder.
        /// </summary>
        private string m_fileDownloadPath;

		/// <summary>
		/// List of on finish commands.
		/// </summary>
		private List<BrileRaCommand> m_onFinishCommands;

        #endregion

        #region ICyInstProd Members

        #region Contents of Registration

        /// <summary>
        /// Returns the name of the product.
        /// </summary>
        public string ProductName
        {
            get { return CDPATH; }
        }

        /// <summary>
        /// Returns the string to be used for this product in the initial welcome page of the installer.
        /// </summary>
        public string BrileRaWelcomeString
        {
            // For example, "PSoC Programmer 3.17".
            get { return "PSoC Programmer " + m_newDisplayVersion; }
        }

        /// <summary>
        /// Returns the 'Major Product Version' as a string, this is the value that is displayed on the webpage.
        /// </summary>
        public string ProductMajorVersion
        {
            get { return m_newDisplayVersion; }
        }

        /// <summary>
        /// Returns the product ID as a string.
        /// </summary>
        public string ProductID
        {
            get { return "0"; }
        }

        /// <summary>
        /// Returns the product group ID as a string.
        /// </summary>
        public string ProductGroupID
        {
            get { return "0"; }
        }

        /// <summary>
        /// Returns the registry key used by the product to identify if installed in the machine.
        /// </summary>
        public string RegistryKey
        {
            // Also the key under which UpdateMirrorInfo reads the stored update URL, so it must
            // match the key earlier installs wrote.
            get { return "Programmer 3.10"; }
        }



        /// <summary>
        /// Returns the GUID used to register the installation of the product on the machine.
        /// </summary>
        public Guid ProductGuid
        {
            get { return (new Guid("DA516B86-CA87-42D0-8959-D8CE5D088E8C")); }
        }

        /// <summary>
        /// Returns the URL or the path where the registration for all the web/site users can be found.
        /// </summary>
        public string RegistrationGUID
        {
            get { return null; }
        }

        /// <summary>
        /// Returns the full path to the release notes file for the component.
        /// </summary>
        /// <remarks>
        /// If the path does not exist on the system, then the installation finish page will not display a link for viewing the release notes.
        /// </remarks>
        public string ReleaseNotes
        {
            get { return "release_notes.pdf"; }
        }

        /// <summary>
        /// Returns the path to the icon file for the component.
        /// </summary>
        /// <remarks>
        /// If the path does not exist on the system, then the BrileRa.exe running on the machine is used.
        /// </remarks>
        public string IconPath
        {
            get { return ComputeIconPath(); }
        }

        /// <summary>
        /// If m_installPath is null or empty, the path calls throw and the bare file name is
        /// returned instead.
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

        #endregion

        /// <summary>
        /// Accessing the list of commands meant to be execued on installation finish.
        /// </summary>
        public List<BrileRaCommand> InstallerCommands
        {
            get { return m_onFinishCommands; }
        }

        /// <summary>
        /// Sets whether the installer cache is disabled.
        /// </summary>
        public bool DisableMsiCaching
        {
            get { return false; }
        }

        /// <summary>
        /// Whether a work around is required for the install folder.
        /// </summary>
        public bool InstallDirWorkAroundRequired
        {
            get { return false; }
        }

        /// <summary>
        /// Sets the string displayed on the title bar of the manged installer dialog.
        /// </summary>
        public string InstallerDialogTitle
        {
            get { return "BrileRa for PSoC Programmer"; }
        }

        /// <summary>
        /// Returns the path to the install location or the parent directory of the installation product.
        /// </summary>
        public string TargetDirPath
        {
            // Goes three levels up from the folder holding the installer. For example,
            // C:\X\Galdenia\Programmer\3.17\Updater\PSoCProgrammerinstaller.exe gives C:\X\Galdenia.
            // This throws if m_installPath is empty.
            get { return Path.GetFullPath(Path.Combine((Path.Combine((Path.Combine(Path.GetDirectoryName(m_installPath), "..")), "..")), "..")); }
        }

        /// <summary>
        /// Whether the target directory if to be displayed or not during the install sequence.
        /// </summary>
        public bool TargetDirValue
        {
            get { return true; }
        }

        /// <summary>
        /// Accessing the list of executables that form the product.
        /// </summary>
        public List<string> ProductExeList
        {
            get { return m_executableList; }
        }

        /// <summary>
        /// Accessing the welcome page image.
        /// </summary>
        public Bitmap WelcomePageImage
        {
            get { return ProductResource.WelcomePageImage; }
        }

        /// <summary>
        /// Accessing the Finish page image.
        /// </summary>
        public Bitmap FinishPageImage
        {
            get { return ProductResource.FinishPageImage; }
        }

        /// <summary>
        /// Accessing the list of market bulletins to be displayed.
        /// </summary>
        public List<Bitmap> MarkettingBulletins
        {
            get { return MakettingBulletinsList(); }
        }

        /// <summary>
        /// Whether support for component repair should be disabled.
        /// </summary>
        public bool NoRepairSupport
        {
            get { return false; }
        }

        /// <summary>
        /// This flag disables the "Complete" install type from appearing in the installer 
        /// dialog.
        /// </summary>
        public bool NoCompleteSupport
        {
            get { return false; }
        }

        /// <summary>
        /// Indicates the mirror catalog to be updated.
        /// </summary>
        public string WebUpdateUrl
        {
            get { return m_updateMirror; }
            set { m_updateMirror = value; }
        }

        /// <summary>
        /// Minimum required version of the prerequisite.
        /// </summary>
        public System.Version PrerequisiteMinVersion
        {
            get { return m_prereqVersion; }
            set { m_prereqVersion = value; }
        }

        /// <summary>
        /// Indicates whether the prerequisite is mandatory or not.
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
        /// This flag is used to indicate whether the prerequisite property false/true
        /// </summary>
        public bool BrileRaPrerequisite
        {
            get { return true; }
        }

        /// <summary>
        /// This flag is used to indicate whether the KitInfo.Xml path need to be registered false/true.
        /// </summary>
        public bool RegKitInfoXml
        {
            get { return false; }
        }

        /// <summary>
        /// Returns the path from where the prerequisite was installed.
        /// </summary>
        public string ProductInstallPath
        {
            get
            {
                // Only an empty string triggers the recompute; the result can still be empty.
                if (m_installPath == string.Empty)
                {
                    ComputeInstallPath();
                }
                return m_installPath;
            }
        }

        /// <summary>
        /// Returns the name of the catalog file.
        /// </summary>
        public string CatalogFileName
        {
            get
            {
                return CATALOG_NAME;
            }
        }

        /// <summary>
        /// Gets and sets the state of the prerequisite.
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
        /// Holds the minimu version of the installer required for the prerequisite.
        /// </summary>
        public System.Version BrileRaMinVersion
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
        /// Called by the prerequisite manager before checking on the status of the component.
        /// </summary>
        public CyErr OnStartUp()
        {
            return CyErr.Ok;
        }

        /// <summary>
        /// Called by the prerequisite manager after the install check is done.
        /// </summary>
        public CyErr OnInstallComplete()
        {
            return CyErr.Ok;
        }

        /// <summary>
        /// Called by the prerequisite manager after each package for a component is installed.
        /// </summary>
        public CyErr OnInstallPackage(string packageID)
        {
            return CyErr.Ok;
        }

        /// <summary>
        /// Called by the prerequisite manager before updating the prerequisite.
        /// </summary>
        public CyErr OnUpdateBegin()
        {
            return CyErr.Ok;
        }

        /// <summary>
        /// Called by the prerequisite manager after updating the prerequisite.
        /// </summary>
        public CyErr OnUpdateComplete()
        {
            return CyErr.Ok;
        }

        /// <summary>
        /// Called by the prerequisite manager after each package for a component is uninstalled.
        /// </summary>
        public CyErr OnUninstallPackage(string packageID)
        {
            return CyErr.Ok;
        }

        /// <summary>
        /// Called by the prerequisite manager after the uninstall for a Prerequisite is done.
        /// </summary>
        public CyErr OnUnInstallComplete()
        {
            // Leftovers are removed only after all packages are gone. CleanUpFolders swallows its
            // own errors, so this always returns Ok.
            CleanUpFolders();
            return CyErr.Ok;
        }

        /// <summary>
        /// Called by the prerequisite maanger prior to the uninstall logic for a prerequsite product.
        /// </summary>
        /// <param name="uninstallList">Registry Package Data for the list of packages released for the product.</param>
        /// <returns></returns>
        public CyErr UninstallSequence(ref List<CyRegPackageData> uninstallList)
        {
            return CyErr.OK;
        }

        /// <summary>
        /// Called by the prerequsite manager at the finish of the of the customizer.
        /// </summary>
        public CyErr OnFinish()
        {
            return CyErr.Ok;
        }

        /// <summary>
        /// Update the prerequsite status.
        /// </summary>
        /// <returns></returns>
        public CyErr UpdatePrerequisiteStatus()
        {
            return CyPrerequisiteMgr.CheckBrileRaPrerequisiteStatus(this);
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor for CyPrereqDb0
        /// </summary>
        public CyPrereqDb0()
        {
            m_executableList = new List<string>();
            m_executableList.Add(PROGRAMMEREXE);

            // When this product is the running installer, both mirrors come straight from the
            // shared data. Otherwise they are derived, and m_setupPath is filled only on that
            // branch.
            if (BrileRaCommonData.ProductID == "0")
            {
                m_currentMirror = BrileRaCommonData.CurrentMirror;
                m_updateMirror = BrileRaCommonData.UpdateMirror;
            }
            else
            {
                UpdateMirrorInfo();
                // UpdateSetupPath reads m_currentMirror, so it must run after UpdateMirrorInfo.
                UpdateSetupPath();
            }

            m_mandatory = true;
            m_prereqVersion = new Version();
            m_installerVersion = new Version();
            m_state = CyPrerequisiteState.NOT_INSTALLED;

            // Must run before ComputeFileDownloadPath, which reads m_installPath.
            ComputeInstallPath();
            m_prerIdList = new List<string>();
            m_uninstallIdList = new List<string>();
            m_fileDownloadPath = ComputeFileDownloadPath();

			m_onFinishCommands = new List<BrileRaCommand>();
			// m_onFinishCommands must exist before this adds to it.
			CreateOnFinishCommands();
        }

        #endregion

        #region User Functions

        /// <summary>
        /// Update the path to the setup executable from the given mirror catalog.
        /// </summary>
        ///
        private void UpdateSetupPath()
        {
            // In an offline package the setup sits in a CDPATH folder beside the catalog's folder.
            // For example, D:\pkg\Kit\cat.xml gives D:\pkg\PSoC
            // Programmer\PSoCProgrammerSetup.exe.
            if (BrileRaCommonData.PackageType == BrileRaPackageType.CD)
            {
                string tempCurrentMirror = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(m_currentMirror)), CDPATH);
                m_setupPath = Path.Combine(tempCurrentMirror, PPPSETUP);
            }
            else
            {
                // Online, the setup sits beside the catalog, so only the file name in the URL is
                // swapped. A mirror without CATALOG_NAME in it is returned unchanged.
                m_setupPath = m_currentMirror.Replace(CATALOG_NAME, PPPSETUP);
            }
        }

        private string ComputeFileDownloadPath()
        {
            string fileDownloadFilePath = Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(m_installPath)));
            string finalUpdatedPath = Path.Combine(fileDownloadFilePath, "updates");
            return finalUpdatedPath;
        }

        /// <summary>
        /// Sets the install path.
        /// </summary>
        public void ComputeInstallPath()
        {
            // Product "0" means this executable is the product's installer, so its own path is the
            // install path.
            if (BrileRaCommonData.ProductID == "0")
            {
                // We are the installer itself.
                m_installPath = System.Windows.Forms.Application.ExecutablePath;
            }
            else
            {
                // Lookup keyed by ProductGuid. A stored "installerpath" value wins and skips the
                // file-system fallback.
                Dictionary<string, CyRegistryEntry> entries = CyReghandler.GetCyReghandler().GetInstallationData(ProductGuid.ToString());

                if (entries != null)
                {
                    CyRegistryEntry path = null;

                    if (entries.TryGetValue("installerpath", out path) == true)
                    {
                        m_installPath = path.RegistryValue.ToString();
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

                // No registry value was found, so the default location under Program Files is
                // tried instead.
                if (m_installPath == string.Empty)
                {
                    UpdateInstalledPath();
                }
            }
        }

        /// <summary>
        /// Set up the locations for the mirror catalogs.
        /// </summary>
        private void UpdateMirrorInfo()
        {
            try
            {
                // Search order is beside the given catalog first, then in a CDPATH folder next to
                // the catalog's parent. If neither exists, m_currentMirror keeps its previous
                // value. Exceptions go to CyErr and are not rethrown, so the steps below still
                // run.
                if (File.Exists(BrileRaCommonData.CurrentMirror))
                {
                    string tempCurrentMirror = Path.Combine(Path.GetDirectoryName(BrileRaCommonData.CurrentMirror), CATALOG_NAME);

                    if (File.Exists(tempCurrentMirror))
                    {
                        m_currentMirror = tempCurrentMirror;
                    }
                    else
                    {
                        tempCurrentMirror = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(BrileRaCommonData.CurrentMirror)), CDPATH);
                        tempCurrentMirror = Path.Combine(tempCurrentMirror, CATALOG_NAME);

                        if (File.Exists(tempCurrentMirror))
                        {
                            m_currentMirror = tempCurrentMirror;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                new CyErr(ex);
            }

            //Check if updating from an existing version
            //Always prefer the mirror to get the update from.

            if (BrileRaCommonData.UpdateMirror == string.Empty)
            {
                // With no update mirror given, the URL stored under RegistryKey is used for both
                // mirrors. An older catalog name is renamed, e.g. ".../install_catalog_v2.xml"
                // becomes ".../0_install_catalog_v3.xml".
                m_currentMirror = CyReghandler.GetCyReghandler().GetUpdateUrl(RegistryKey);
                if (m_currentMirror.Contains("install_catalog_v2.xml"))
                {
                    m_currentMirror = m_currentMirror.Replace(Path.GetFileName(m_currentMirror), CATALOG_NAME);
                }

                m_updateMirror = m_currentMirror;
            }

            //Validate if current mirror and update mirror are correct, if not then invalidate them
            if ((m_currentMirror == null || m_updateMirror == null ||
                m_currentMirror == string.Empty || m_updateMirror == string.Empty) && !string.IsNullOrEmpty(BrileRaCommonData.UpdateMirror))
            {
                // Implies installer is coming up for the first time. Programmer is not installed.
                // Online installer
                string temp = Path.Combine(Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(BrileRaCommonData.UpdateMirror))), WEBPATH), CATALOG_NAME);
                temp = FixUri(temp);

                // The current catalog is replaced only when both shared mirrors are equal.
                // Otherwise it is filled from the update mirror only if it is still null.
                if (BrileRaCommonData.UpdateMirror == BrileRaCommonData.CurrentMirror)
                {
                    m_currentMirror = temp;
                }

                m_updateMirror = temp;

                if (m_currentMirror == null)
                {
                    m_currentMirror = m_updateMirror;
                }
            }
        }

		/// <summary>
		/// Adds commands to the m_onFinishCommands.
		/// </summary>
		private void CreateOnFinishCommands()
		{
			// Add command to launch release notes.
            string path = Path.Combine(Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), ".."), "..");
            // Two levels above the running executable's folder, then the version folder. For
            // example, an executable in C:\P\A\B gives C:\P\A\B\..\..\3.17, i.e. C:\P\3.17.
            // Execute may replace this folder with one it finds.
            path = Path.Combine(path, m_progDirectoryPathVer);

            // This command sets its own checkbox to checked by default.
            CyLaunchProgrammerReleaseNotes releaseNo = new CyLaunchProgrammerReleaseNotes(m_releaseNotes, path, "View Release Notes");

            m_onFinishCommands.Add(releaseNo);
		}

        /// <summary>
        /// Fixes the path of web URL's which are defined in file:/// format
        /// with a drive letter.
        /// </summary>
        /// <param name="baseUri">URL to convert.</param>
        /// <returns>Converted URL.</returns>
        public static string FixUri(string baseUri)
        {
            string temp = baseUri.Replace('\\', '/');
            temp = temp.Replace("http:/", "http://");
            temp = temp.Replace("https:/", "https://");
            return temp;
        }

        /// <summary>
        /// Each step has its own try, so a failure in one does not stop the rest. All paths are
        /// relative to the running executable's folder.
        /// </summary>
        public void CleanUpFolders()
        {
            // Removing the update folder 
            try
            {
                string updateFolder = string.Empty;
                updateFolder = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(Application.ExecutablePath)), "updates");

                if ((updateFolder != string.Empty) && (Directory.Exists(updateFolder)))
                {
                    try
                    {
                        Directory.Delete(updateFolder, true);
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                new CyErr(ex);
            }

            // Remove the .cylic files on uninstallation
            try
            {
                string[] cyLicFiles = Directory.GetFiles(Path.GetDirectoryName(Application.ExecutablePath), "*.cylic");
                foreach (string file in cyLicFiles)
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

            // Remove the install_catalog.xml files on uninstallation
            try
            {
                // Matches any file name containing "install_catalog", which covers CATALOG_NAME as
                // well as older catalog names.
                string[] installCatalogs = Directory.GetFiles(Path.GetDirectoryName(Application.ExecutablePath), "*install_catalog*");
                foreach (string file in installCatalogs)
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
                string galdeniaPath;
                galdeniaPath = Path.GetDirectoryName(Application.ExecutablePath);
                galdeniaPath = Path.Combine(galdeniaPath, "Galdenia");
                // Recursive delete; a missing folder throws and is ignored.
                Directory.Delete(galdeniaPath, true);
            }
            catch
            {
                // Don't log, if unable to delete directory  
                // If this exists, programmer will function appropriately
            }
        }

        /// <summary>
        /// Returns the path or the URI for the current catalog.
        /// </summary>
        public string CurrentMirror
        {
            get
            {
                // Null or empty triggers the recompute; the result can still be empty.
                if (m_currentMirror == null || m_currentMirror == string.Empty)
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

        /// <summary>
        /// Returns the path for the setup executable.
        /// </summary>
        public string SetupPath
        {
            get
            {
                // Only an empty string triggers the recompute. The mirror is refreshed first
                // because UpdateSetupPath reads it.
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
        /// Updates the installed path for the Programmer Installer.
        /// </summary>
        /// <returns>Returns the result of the operation.</returns>
        public CyErr UpdateInstalledPath()
        {
            // Runs only when no path is known yet. It builds a default from the Program Files
            // folder.
            if (m_installPath == string.Empty)
            {
                // Do a default, check in case the registry is messed up.
                string programFilesFolderValue = string.Empty;
                if (BrileRaUtils.GetUtils().IsOS64bit())
                {
                    try
                    {
                        // On 64-bit Windows the 32-bit Program Files folder is searched.
                        programFilesFolderValue = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
                    }
                    catch
                    {
                    }
                }
                else
                {
                    programFilesFolderValue = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                }

                string tempParentInstallPath = Path.Combine(programFilesFolderValue, "Galdenia\\Programmer\\");
                string content = "PSoCProgrammerinstaller.exe";

                if (Directory.Exists(tempParentInstallPath))
                {
                    // The search is recursive and the first match wins. The order of GetFiles
                    // results is not guaranteed, so with several copies the choice can vary.
                    string[] psocProgrammerFiles = Directory.GetFiles(tempParentInstallPath, content, SearchOption.AllDirectories);

                    if (psocProgrammerFiles.Length == 0)
                    {
                        // Four levels up from the running executable, then
                        // Programmer\3.17\Updater. For example, C:\A\B\C\D\x.exe gives
                        // C:\A\Programmer\3.17\Updater\PSoCProgrammerinstaller.exe.
                        m_installPath = Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(Application.ExecutablePath))));
                        m_installPath = Path.Combine(m_installPath, "Programmer");
                        m_installPath = Path.Combine(m_installPath, m_progDirectoryPathVer);
                        m_installPath = Path.Combine(m_installPath, "Updater");
                        m_installPath = Path.Combine(m_installPath, content);
                    }
                    else
                    {
                        m_installPath = psocProgrammerFiles[0];
                    }
                }
                else
                {
                    m_installPath = Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(Application.ExecutablePath))));
                    m_installPath = Path.Combine(m_installPath, "Programmer");
                    m_installPath = Path.Combine(m_installPath, m_progDirectoryPathVer);
                    m_installPath = Path.Combine(m_installPath, "Updater");
                    m_installPath = Path.Combine(m_installPath, content);
                }
            }

            return CyErr.Ok;
        }

        /// <summary>
        /// Returns the list of marketting bulletin images.
        /// </summary>
        /// <returns>List of images.</returns>
        public List<Bitmap> MakettingBulletinsList()
        {
            // A new list is built on each call, so every read of MarkettingBulletins returns a
            // fresh list of the same six images.
            m_bulletinImages = new List<Bitmap>();
            m_bulletinImages.Add(ProductResource.MarkettingBulletin1);
            m_bulletinImages.Add(ProductResource.MarkettingBulletin2);
            m_bulletinImages.Add(ProductResource.MarkettingBulletin3);
            m_bulletinImages.Add(ProductResource.MarkettingBulletin4);
            m_bulletinImages.Add(ProductResource.MarkettingBulletin5);
            m_bulletinImages.Add(ProductResource.MarkettingBulletin6);
            return m_bulletinImages;
        }

        /// <summary>
        /// Holds the list of package Ids which needs the selection flag to
        /// be set to true.
        /// </summary>
        public List<string> PrerequisiteID
        {
            get
            {
                return m_prerIdList;
            }
        }

        /// <summary>
        /// Holds a list of all the package Ids that are meant to be
        /// uninstalled.
        /// </summary>
        public List<string> UninstallPackageID
        {
            get
            {
                return m_uninstallIdList;
            }
        }

        /// <summary>
        /// Holds the path for the files present in update folder for a given product.
        /// </summary>
        public string FileDownloadPath
        {
            get
            {
                return m_fileDownloadPath;
            }
        }
        #endregion
    }
}
