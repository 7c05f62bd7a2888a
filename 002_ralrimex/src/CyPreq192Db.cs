/*
 * Describes one product to the installer framework and carries out that product's own install and
 * uninstall steps. Most members return fixed identity data. The constructor works out this
 * instance's mirrors, setup path, install path, download path and prerequisites, and later members
 * read these fields. The install path is stored in m_installPath, and most derived paths (target
 * directory, download folder, icon, TOOLS.INI location) are built from it by walking up parent
 * directories. OnInstallComplete fills the finish-command list that InstallerCommands exposes.
 * OnUnInstallComplete deletes generated and leftover files.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Galdenia.BrileRa.Core;

namespace ralrimex
{
    /// <summary>
    /// Most properties return constants. The mutable state is the mirror, install, setup and
    /// download paths, the prerequisite list and the finish-command list, all set up in the
    /// constructor.
    /// </summary>
    public class CyPreq192Db : Galdenia.BrileRa.Core.ICyInstProd
    {
      /// <summary>
      /// PRODID is compared with BrileRaCommonData.ProductID to tell whether the running installer
      /// belongs to this product. The major version is used in WEBPATH, RegistryKey and the titles.
      /// </summary>
      public const string PRODUCTMAJORVERSION = "3.2"; public const string PRODID = "192";
      private const string EXE = "psoc_creator.exe";
      /// <summary>
      /// Mirror paths end in this name, and UpdateSetupPath swaps it for SETUP. For example,
      /// ".../192_install_catalog_v3.xml" becomes ".../PSoCCreatorSetup.exe".
      /// </summary>
      private const string CATALOG_NAME = "192_install_catalog_v3.xml";
      /// <summary>
      /// The same text serves as ProductName, as the cut marker in MSIDirPath and as the folder
      /// name in CD layouts and in RemoveKeilFolder.
      /// </summary>
      private const string CDPATH = "PSoC Creator";
      /// <summary>
      /// Appended to the update-mirror root in UpdateMirrorInfo, giving "psoc_creator/3.2".
      /// </summary>
      private const string WEBPATH = "psoc_creator/" + PRODUCTMAJORVERSION;
      private const string SETUP = "PSoCCreatorSetup.exe";
      /// <summary>
      /// An empty USERGUIDE, QSTARTGUIDE or SHORTCUT turns off the matching branch in
      /// CreateOnFinishCommands, OnInstallComplete and OnUnInstallComplete.
      /// </summary>
      private const string USERGUIDE = "";
      private const string QSTARTGUIDE = "";
      private const string SHORTCUT = "";
      private const string UPDATEEXE = "cyliveupdate.exe";
      private const string PATCHVERSION = "3.2";
      /// <summary>
      /// MSIDirPath appends this relative path to the root it cuts from the install path.
      /// </summary>
      private const string MSIPATH = @"PSoC Creator\" + PATCHVERSION + @"\PSoC Creator";
      
      // Defines the exes of the product.
      private List<string> m_executableList;
      public string ProductName
      {
        get
        {
          return CDPATH;
        }
      }

      public string BrileRaWelcomeString
      {
        get
        {
          return "PSoC Creator "+ProductMajorVersion;
        }
      }

      public string ProductMajorVersion
      {
        get
        {
          return PRODUCTMAJORVERSION;
        }
      }			
      /// <summary>
      /// The value 192 is not -1, so CreateOnFinishCommands always tries to add a launch command.
      /// It compares the value as a string with the running product's ID.
      /// </summary>
      public int LaunchApp
      {
        get
        {
          return 192;
        }
      }

      public bool OpenDir
      {
        get
        {
          return false;
        }
      }

      public string ProductID
      {
        get
        {
          return PRODID;
        }
      }

      public string ProductGroupID
      {
        get
        {
          return "1";
        }
      }

      public string RegistryKey
      {
        get
        {
          return "PSoC Creator " + ProductMajorVersion;
        }
      }
      public Guid ProductGuid
      {
        get
      	{
        	return new Guid("E4F55248-3F81-4424-89B2-E30225F8D5AC");
      	}
      }


      public string RegistrationGUID
      {
      	get
      	{
      		return "a5642b13-e03b-4e5b-aba2-09f62508ce7d";
      	}
      }

      public string ReleaseNotes
      {
        get
        {
          return "release_notes.pdf";
        }
      }
      
      /// <summary>
      /// Computed from m_installPath on every read, so the value follows later changes to the
      /// install path.
      /// </summary>
      public string IconPath
      {
        get
        {
          return ComputeIconPath();
        }
      }
      
      /// <summary>
      /// Puts the icon in the directory that holds the install path. If m_installPath is null or
      /// not a valid path, the exception is swallowed and the bare file name is returned instead.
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
      /// The list is empty until OnInstallComplete runs CreateOnFinishCommands.
      /// </summary>
      public List<BrileRaCommand> InstallerCommands
      {
        get
        {
          return m_onFinishCommands;
        }
      }

      private List<BrileRaCommand> m_onFinishCommands;

      public bool DisableMsiCaching
      {
        get
        {
          return false;
        }
      }

      public bool InstallDirWorkAroundRequired { get { return true; } }

      /// <summary>
      /// Recomputed from m_installPath on each read through MSIDirPath.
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
        get
        {
          return false;
        }
      }

      public string InstallerDialogTitle
      {
        get
        {
          return "BrileRa for " + ProductName +" "+ ProductMajorVersion;
        }
      }
      
      public List<string> ProductExeList
      {
        get
        {
          return m_executableList;
        }
      }

      public Bitmap WelcomePageImage
      {
        get
        {
          return ProductResource.WelcomePageImage;
        }
      }
      public Bitmap FinishPageImage
      {
      	get
      	{
      		return ProductResource.FinishPageImage;
      	}
      }
      
      /// <summary>
      /// Each read builds a new list and replaces m_bulletinImages.
      /// </summary>
      public List<Bitmap> MarkettingBulletins
      {
        get
        {
          return MakettingBulletinsList();
        }
      }

      private List<Bitmap> m_bulletinImages;

      public bool NoRepairSupport { get { return false; } }

      public bool NoCompleteSupport { get { return false; } }
      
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

      public bool BrileRaPrerequisite
      {
        get
        {
          return true;
        }
      }

      public bool RegKitInfoXml
      {
        get
        {
          return false;
        }
      }

      /// <summary>
      /// Computes the path again only when it is exactly string.Empty. The constructor has already
      /// set it.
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

      public string CatalogFileName
      {
        get
        {
          return CATALOG_NAME;
        }
      }

      public CyPrerequisiteState State
      {
        get { return m_state; }
        set { m_state = value; }
      }
      private string m_currentMirror;
      private string m_updateMirror;
      private CyPrerequisiteState m_state;
      private string m_setupPath;
      private Version m_prereqVersion;
      private Version m_installerVersion;
      private bool m_mandatory;
      private string m_installPath;
      private List<string> m_preqList;
      
      /// Product BrileRa Minimum version required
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
      /// Prodcut Current Mirror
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
      /// Product Setup Path
      public string SetupPath
      {
        // Built lazily. The constructor fills it only when this is not the running product. The
        // mirror is refreshed first only when m_currentMirror is exactly string.Empty; a null
        // mirror skips that step.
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
      /// Starts as the single ID "0". CheckForSmallSinglePackage may shorten or empty it.
      /// </summary>
      public List<string> PrerequisiteID
      {
        get
        {
          return m_preqList;
        }
      }

      private List<string> m_uninstallIdList;
      /// <summary>
      /// Holds IDs "11" down to "0" in that order, and UninstallSequence hands them to
      /// BrileRaUtils.HandleUninstallSequence.
      /// </summary>
      public List<string> UninstallPackageID
      {
        get
        {
          return m_uninstallIdList;
        }
      }

      private string m_downloadPath;
      /// <summary>
      /// Fixed at construction from the install path; nothing recomputes it later.
      /// </summary>
      public string FileDownloadPath
      {
        get
        {
          return m_downloadPath;
        }
      }

      /// Constructor
      public CyPreq192Db()
      {
        // Only EXE is listed. CreateOnFinishCommands also searches for this file name.
        m_executableList = new List<string>();
        m_executableList.Add(EXE);
        // When this product is the one running, both mirrors are copied from the shared data and
        // the setup path is left for the SetupPath getter.
        if (BrileRaCommonData.ProductID == ProductID)
        {
          m_currentMirror = BrileRaCommonData.CurrentMirror;
          m_updateMirror = BrileRaCommonData.UpdateMirror;
        }
        else
        {
          // The order matters: UpdateSetupPath reads m_currentMirror, which UpdateMirrorInfo sets.
          UpdateMirrorInfo();
          UpdateSetupPath();
        }
        m_mandatory = true;
        m_prereqVersion = new Version();
        m_installerVersion = new Version();
        m_state = CyPrerequisiteState.NOT_INSTALLED;
        // This must run before ComputeFileDownloadPath, which derives its folder from
        // m_installPath.
        ComputeInstallPath();

        m_preqList = new List<string>();
        m_preqList.Add("0");

        m_uninstallIdList = new List<string>();
        m_uninstallIdList.Add("11");
        m_uninstallIdList.Add("10");
        m_uninstallIdList.Add("9");
        m_uninstallIdList.Add("8");
        m_uninstallIdList.Add("7");
        m_uninstallIdList.Add("6");
        m_uninstallIdList.Add("5");
        m_uninstallIdList.Add("4");
        m_uninstallIdList.Add("3");
        m_uninstallIdList.Add("2");
        m_uninstallIdList.Add("1");
        m_uninstallIdList.Add("0");

        // Runs after both m_preqList and m_currentMirror are set, because it checks catalog files
        // next to the current mirror for each prerequisite ID.
        if (BrileRaCommonData.PackageType == BrileRaPackageType.SINGLE_PACKAGE)
        {
          CheckForSmallSinglePackage();
        }
        m_downloadPath = ComputeFileDownloadPath();
        // Starts empty; only CreateOnFinishCommands adds to it.
        m_onFinishCommands = new List<BrileRaCommand>(); 
      }
      
      /// The Commands that will be executed after Installation completes
      private CyErr CreateOnFinishCommands()
      {
      	// Counts the commands treated as added, and the optional entries are only added while it
      	// is below 3. Traced with the constants: launch (1), release notes (2), update manager
      	// (3), so a shortcut branch would be skipped even if SHORTCUT were set.
      	int currentCount = 0;
      	string currentDirectory = string.Empty;

      	try
      	{
      		if (LaunchApp != -1)
      		{
      			// For the running product, the launch directory is the folder where the exe was
      			// found. In the other branch it stays the TargetDirPath root.
      			if (BrileRaCommonData.ProductID == LaunchApp.ToString())
      			{
      				string[] productFile = new string[1];
      				currentDirectory = TargetDirPath;
      				// The search is recursive. With no match the array is empty, productFile[0]
      				// throws, and the inner catch drops only this command. A missing TargetDirPath
      				// makes GetFiles throw into the outer catch instead, which skips all later
      				// steps.
      				productFile = Directory.GetFiles(currentDirectory, EXE, SearchOption.AllDirectories);
      				try
      				{
      					if (File.Exists(productFile[0]) && new FileInfo(productFile[0]).Extension == ".exe")
      					{
      						currentDirectory = new FileInfo(productFile[0]).Directory.FullName;
      						CyLaunchApplicationCommand launchCommand = new CyLaunchApplicationCommand(EXE, currentDirectory,
      						                                                                      "Launch " + ProductName);
      						m_onFinishCommands.Add(launchCommand);
      					}
      				}
      				catch
      				{
      				}
      			}
      			else
      			{
      				string[] productFile = new string[1];
      				currentDirectory = TargetDirPath;
      				productFile = Directory.GetFiles(currentDirectory, EXE, SearchOption.AllDirectories);
      				try
      				{
      					if (File.Exists(productFile[0]) && new FileInfo(productFile[0]).Extension == ".exe")
      					{
      						CyLaunchApplicationCommand launchCommand = new CyLaunchApplicationCommand(EXE, currentDirectory,
      						                                                                       "Launch " + ProductName);
      						m_onFinishCommands.Add(launchCommand);
      					}
      				}
      				catch
      				{
      				}
      			}
      			// Counted whether or not the launch command was actually added.
      			currentCount++;
      		}
      		// The same search-and-check pattern as the launch command, but the count goes up only
      		// when the command is added.
      		if (ReleaseNotes != string.Empty)
      		{
      			string[] releaseNotesFile = new string[1];
      			currentDirectory = TargetDirPath;
      			releaseNotesFile = Directory.GetFiles(currentDirectory, ReleaseNotes, SearchOption.AllDirectories);
      			try
      			{
      				if (File.Exists(releaseNotesFile[0]) && new FileInfo(releaseNotesFile[0]).Extension == ".pdf")
      				{
      					currentDirectory = new FileInfo(releaseNotesFile[0]).Directory.FullName;
      					CyLaunchApplicationCommand releaseNotesCommand = new CyLaunchApplicationCommand(ReleaseNotes, currentDirectory,
      					                                                                       "View Release Notes");
      					m_onFinishCommands.Add(releaseNotesCommand);
      					currentCount++;
      				}
      			}
      			catch
      			{
      			}
      		}
      		// Skipped while USERGUIDE is empty.
      		if (USERGUIDE != string.Empty)
      		{
      			currentDirectory = TargetDirPath;
      			CyLaunchApplicationCommand userGuideCommand = new CyLaunchApplicationCommand(USERGUIDE, currentDirectory,
      			                                                                       "View User Guide");
      			m_onFinishCommands.Add(userGuideCommand);
      			currentCount++;
      		}

      		// Both this and the OpenDir branch are limited by the three-command cap. With the
      		// current constants neither runs.
      		if (QSTARTGUIDE != string.Empty && currentCount < 3)
      		{
      			currentDirectory = TargetDirPath;
      			CyLaunchApplicationCommand quickStartGuideCommand = new CyLaunchApplicationCommand(EXE, currentDirectory,
      			                                                                       "View Quick Start Guide");
      			m_onFinishCommands.Add(quickStartGuideCommand);
      			currentCount++;
      		}
      		if (OpenDir && currentCount < 3)
      		{
      			CyOpenFolderCommand launchOpenFolder = new CyOpenFolderCommand(TargetDirPath,
      			                                                               "Open " + ProductName + " directory");
      			m_onFinishCommands.Add(launchOpenFolder);
      			currentCount++;
      		}
      		// Added whenever no earlier step has thrown, with its checkbox ticked by default.
      		CyLaunchUpdateApplicationCommand launchUpdate = new CyLaunchUpdateApplicationCommand(UPDATEEXE, "Launch Update Manager");
      		launchUpdate.EnableDefaultCheckBoxState();
      		m_onFinishCommands.Add(launchUpdate);
      		currentCount++;

      		if (currentCount < 3 && SHORTCUT != string.Empty)
      		{
      			CyAddDesktopShortcut addDesktopShortcut = new CyAddDesktopShortcut(ProductName, ProductMajorVersion, SHORTCUT);
      		}
      	}
      	catch (Exception ex)
      	{
      		// The message is returned as the error. OnInstallComplete does not inspect the result,
      		// so commands added before the failure stay in the list.
      		return new CyErr(ex.Message);
      	}
      	return CyErr.Ok;
      }
      
      /// This function is used to create installpath
      public string MSIDirPath()
      {
        // The install path must contain ProductName; IndexOf then gives the cut point and
        // everything before it becomes the root. Without it IndexOf returns -1 and Substring
        // throws into the catch.
        try
        {
          int index = m_installPath.IndexOf(ProductName);
          // Example: m_installPath "X:\Apps\<ProductName>\3.2\Updater\a.exe" gives root "X:\Apps\"
          // and returns "X:\Apps\<ProductName>\3.2\<ProductName>" once MSIPATH is appended.
          // IndexOf uses the first occurrence of the name.
          string installPath = m_installPath.Substring(0, index);
          if (MSIPATH == string.Empty)
          {
            return Path.GetFullPath(installPath);
          }
          return Path.Combine(Path.GetFullPath(installPath), MSIPATH);
        }
        catch (Exception ex)
        {
          return ex.Message;
        }
      }

      /// This method reorders the products that needs to be
      /// uninstalled during the un-installation session.
      public CyErr UninstallSequence(ref List<CyRegPackageData> uninstallList)
      {
        // The list built in the constructor has twelve entries, so the call below is reached
        // unless something has emptied it.
        if (m_uninstallIdList.Count == 0)
        {
          return CyErr.OK;
        }
        BrileRaUtils.HandleUninstallSequence(ref uninstallList, m_uninstallIdList);
        return CyErr.Ok;
      }

      public CyErr OnFinish()
      {
        return CyErr.Ok;
      }
      
      /// Entry point for querying prereq status by client.
      public CyErr UpdatePrerequisiteStatus()
      {
        // Passes this instance so the manager can read its IDs, versions and paths.
        return CyPrerequisiteMgr.CheckBrileRaPrerequisiteStatus(this);
      }
      /// Startup method that will be called before catalogs are downloaded
      /// on the start of the session.
      public CyErr OnStartUp()
      {
        return CyErr.Ok;
      }
      
      /// Called after the installation sequences are completed.
      public CyErr OnInstallComplete()
      {
        // Runs the NGen script, then creates TOOLS.INI (false means do not delete), then builds
        // the finish commands. The list is never cleared, so a second call adds a second set.
        BrileRaUtils.NGenScript(false);
        HandleCreatorToolsIni(false);
        CreateOnFinishCommands();
        // The test is an exact type match, so a subclass of CyAddDesktopShortcut would not count.
        // The fallback shortcut is added only when no such command exists and SHORTCUT is not
        // empty.
        bool found = false;
        foreach (BrileRaCommand command in m_onFinishCommands)
        {
          if (command.GetType() == typeof(CyAddDesktopShortcut))
            found = true;
        }
        if (!found && SHORTCUT != string.Empty)
        {
          BrileRaUtils.AddDesktopShortCut(SHORTCUT, ProductName, ProductMajorVersion);
        }
        return CyErr.Ok;
      }
      /// Called when package gets installed.
      public CyErr OnInstallPackage(string packageID)
      {
      	return CyErr.Ok;
      }

      /// Called when user chooses to update a package
      public CyErr OnUpdateBegin()
      {
        return CyErr.Ok;
      }

      /// Called when package gets updated.
      public CyErr OnUpdateComplete()
      {
        return CyErr.Ok;
      }

      /// Called when package gets un-installed.
      public CyErr OnUninstallPackage(string packageID)
      {
      	return CyErr.Ok;
      }
      
      /// Called immediately after the un-installation is complete.
      public CyErr OnUnInstallComplete()
      {
        // Mirrors OnInstallComplete in reverse: NGen cleanup, TOOLS.INI removal, empty product
        // folder removal, shortcut removal if configured, and then leftover update files. The
        // CyErr results of these calls are not checked.
        BrileRaUtils.NGenScript(true);
        HandleCreatorToolsIni(true);
        RemoveKeilFolder();
        if (SHORTCUT != string.Empty)
        {
          BrileRaUtils.GetUtils().RemoveShortcut(SHORTCUT, ProductMajorVersion);
        }
        CheckForUpdatesDir();
        return CyErr.Ok;
      }
      
      /// Called to update the ProductInstallPath field, this method is called
      /// by the installer to update the field, if it is not updated by the client.
      public CyErr UpdateInstalledPath()
      {
        // Acts only when no path is known yet, for example when the registry lookup in
        // ComputeInstallPath found nothing.
        if (m_installPath == string.Empty)
        {
          string installerFolder = string.Empty;
          // A 64-bit OS looks under the x86 Program Files folder; a 32-bit OS uses the normal
          // Program Files folder.
          if (BrileRaUtils.GetUtils().IsOS64bit())
          {
            try
            {
              installerFolder = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            }
            catch
            {
            }
          }
          else
          {
            installerFolder = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
          }
          string LatestInstallerPath = Path.Combine(installerFolder, "Galdenia\\" + ProductName + "\\" + ProductMajorVersion);
        	string InstallerName = "PSoCCreatorInstaller.exe";
          if (Directory.Exists(LatestInstallerPath))
          {
          	// Searches recursively for the installer exe and takes the first match.
          	string[] getPath = Directory.GetFiles(LatestInstallerPath, InstallerName, SearchOption.AllDirectories);
            if (getPath.Length == 0)
            {
              // Fallback built from the running exe. Four GetDirectoryName calls on
              // "X:\A\B\C\D\run.exe" give "X:\A", and the result is
              // "X:\A\<ProductName>\3.2\Updater\PSoCCreatorInstaller.exe".
              m_installPath = Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(Application.ExecutablePath))));
              m_installPath = Path.Combine(m_installPath, ProductName);
              m_installPath = Path.Combine(m_installPath, ProductMajorVersion);
              m_installPath = Path.Combine(m_installPath, "Updater");
              m_installPath = Path.Combine(m_installPath, InstallerName);
            }
            else
              m_installPath = getPath[0];
          }
          else
          {
            m_installPath = Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(Application.ExecutablePath))));
            m_installPath = Path.Combine(m_installPath, ProductName);
            m_installPath = Path.Combine(m_installPath, ProductMajorVersion);
            m_installPath = Path.Combine(m_installPath, "Updater");
            m_installPath = Path.Combine(m_installPath, InstallerName);
          }
        }
        return CyErr.Ok;
      }

      /// Method to give the MarkettingBulletins for the BrileRa
      public List<Bitmap> MakettingBulletinsList()
      {
        // Four resource images are added in a fixed order.
        m_bulletinImages = new List<Bitmap>();
        m_bulletinImages.Add(ProductResource.MarkettingBulletin1);
        m_bulletinImages.Add(ProductResource.MarkettingBulletin3);
        m_bulletinImages.Add(ProductResource.MarkettingBulletin4);
        m_bulletinImages.Add(ProductResource.MarkettingBulletin5);
        return m_bulletinImages;
      }
      
      private void UpdateSetupPath()
      {
        // CD layout: go up two levels from the catalog and into the CDPATH folder.
        // "D:\Disk\Sub\cat.xml" becomes "D:\Disk\<CDPATH>\PSoCCreatorSetup.exe".
        if (BrileRaCommonData.PackageType == BrileRaPackageType.CD)
        {
          string complete_dir = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(m_currentMirror)), CDPATH);
          m_setupPath = Path.Combine(complete_dir, SETUP);
        }
        else
        {
          // For other package types the catalog file name is swapped in place. If the mirror does
          // not contain CATALOG_NAME, the setup path equals the mirror string unchanged.
          m_setupPath = m_currentMirror.Replace(CATALOG_NAME, SETUP);
        }
      }
      
      /// This method computes the Download Path for packages.
      private string ComputeFileDownloadPath()
      {
        string installDir = Path.GetDirectoryName(Path.GetDirectoryName(m_installPath));
        string downloadPath = Path.Combine(installDir, "updates");
        return downloadPath; 
      }
      
      /// For small  single package install, this function checks if a catalogs of
      /// other products exists, if it doesnt then all other products are removed
      /// from the list of prerequisite.
      private void CheckForSmallSinglePackage()
      {
        List<string> tempPreqList = new List<string>();
        string catalogName = string.Empty;
        try
        {
          // A missing catalog clears every ID gathered so far, so only IDs after the last missing
          // catalog survive. With the default ["0"] and no "0_install_catalog_v3.xml" beside the
          // mirror, the list becomes empty.
          foreach (string Id in m_preqList)
          {
            catalogName = Id + "_install_catalog_v3.xml";
            if (File.Exists(Path.Combine(Path.GetDirectoryName(m_currentMirror), catalogName)))
            {
              tempPreqList.Add(Id);
            }
            else
            {
              tempPreqList.Clear();
            }
          }
          m_preqList = tempPreqList;
        }
        catch (Exception ex)
        {
          // On an exception the assignment above is skipped, so m_preqList keeps its previous
          // contents and the error object is not returned.
          CyErr err = new CyErr(ex.Message);
        }
      }
      
      /// Computes the install path.
      /// This function assumes that this product is already installed on the system
      /// and it fetches the install path from registry, and computes the Setup.exe
      /// path from the install path fetched from registry
      public void ComputeInstallPath()
      {
      	// In the running product the install path is simply the running exe's path.
      	if (BrileRaCommonData.ProductID == ProductID)
      	{
      		m_installPath = Application.ExecutablePath;
      		return;
      	}
        // Looks up the registry data by the product GUID string; an "installerpath" entry is used
        // as is.
        Dictionary<string, CyRegistryEntry> retData = CyReghandler.GetCyReghandler().GetInstallationData(ProductGuid.ToString());
        if (retData != null)
        {
          CyRegistryEntry entry = null;
          if (retData.TryGetValue("installerpath", out entry))
          {
            m_installPath = entry.RegistryValue.ToString();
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
        // Neither registry outcome set a path, so UpdateInstalledPath builds one from the folder
        // layout.
        if (m_installPath == string.Empty)
        {
          UpdateInstalledPath();
        }
      }

      /// Method to remove Updates folder
      private void CheckForUpdatesDir()
      {
        string updatesDir = string.Empty;
        // The "Updates" folder sits next to the exe's own directory, one level above it. Each
        // delete below has its own catch so that one failure does not stop the rest.
        updatesDir = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(Application.ExecutablePath)), "Updates");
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
        try
        {
          // Licence-style "*.cylic" files in the exe's directory are removed one by one.
          string[] cyliveFiles = Directory.GetFiles(Path.GetDirectoryName(Application.ExecutablePath), "*.cylic");
          foreach (string file in cyliveFiles)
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
          // Any file whose name contains "install_catalog" in the exe's directory is removed,
          // including downloaded catalogs.
          string[] bakFiles = Directory.GetFiles(Path.GetDirectoryName(Application.ExecutablePath), "*install_catalog*");
          foreach (string file in bakFiles)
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
          // The "Galdenia" subfolder under the exe's directory is removed recursively. A missing
          // folder throws and is ignored.
          string dir = Path.GetDirectoryName(Application.ExecutablePath);
          dir = Path.Combine(dir, "Galdenia");
          Directory.Delete(dir, true);
        }
        catch
        {
        }
      }
      
      /// For all cases where update mirror is http, setup is local.
      /// In this case user would like to save the local setup, but since
      /// we can not compute setup path in this case from update mirror path(http)
      /// we do it like this. When select the option to save local setup, the
      /// mirror file selected on browse window has a path different to update mirror
      /// a check has been put to see if the mirrors are different, if yes, we derive
      /// Setup path from this selected mirror and overwrite both current and update mirror
      /// with the selected value.
      private void UpdateMirrorInfo()
      {
        string filePath;
        try
      	{
        	// First prefers a local catalog: CATALOG_NAME beside the shared current mirror, or
        	// else inside a CDPATH folder one level above it. If neither exists, m_currentMirror
        	// is left as it was.
        	if (File.Exists(BrileRaCommonData.CurrentMirror))
        	{
          		filePath = Path.Combine(Path.GetDirectoryName(BrileRaCommonData.CurrentMirror), CATALOG_NAME);
          		if (File.Exists(filePath))
          		{
          			m_currentMirror = filePath;
          		}
          		else
          		{
          			filePath = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(BrileRaCommonData.CurrentMirror)), CDPATH);
          			filePath = Path.Combine(filePath, CATALOG_NAME);
          			if (File.Exists(filePath))
          			{
          				m_currentMirror = filePath;
          			}
          		}
        	}
      	}
      	catch (Exception ex)
      	{
      		CyErr err = new CyErr(ex);
      	}

        // With no update mirror, the registry's update URL for RegistryKey is used for both
        // mirrors. A v2 catalog file name is replaced by CATALOG_NAME, so
        // ".../x_install_catalog_v2.xml" becomes ".../192_install_catalog_v3.xml".
        if (BrileRaCommonData.UpdateMirror == string.Empty)
        {
          m_currentMirror = CyReghandler.GetCyReghandler().GetUpdateUrl(RegistryKey);
          if (m_currentMirror.Contains("install_catalog_v2.xml"))
          {
            m_currentMirror = m_currentMirror.Replace(Path.GetFileName(m_currentMirror), CATALOG_NAME);
          }
          m_updateMirror = m_currentMirror;
          return;
        }
        // Goes up three levels from the update mirror and appends WEBPATH and the catalog name.
        // "X:\m\a\b\c.xml" becomes "X:\m\psoc_creator/3.2\192_install_catalog_v3.xml", then
        // "X:/m/psoc_creator/3.2/192_install_catalog_v3.xml" after FixUri.
        string localMirror = Path.Combine(Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(BrileRaCommonData.UpdateMirror))), WEBPATH), CATALOG_NAME);
        localMirror = FixUri(localMirror);
        // Only when the shared mirrors match does the current mirror follow the derived one. A
        // different, locally chosen current mirror is kept.
        if (BrileRaCommonData.UpdateMirror == BrileRaCommonData.CurrentMirror)
        {
          m_currentMirror = localMirror;
        }
        m_updateMirror = localMirror;
        // Null here means no earlier step found a current mirror.
        if (m_currentMirror == null)
        {
          m_currentMirror = m_updateMirror;
        }
      }

      public static string FixUri(string baseUri)
      {
        string fixedUri = baseUri.Replace('\\', '/');
        fixedUri = fixedUri.Replace("http:/", "http://");
        fixedUri = fixedUri.Replace("https:/", "https://");
        return fixedUri;
      }

      /// Method to remove Keil folder on uninstall if it exists
      private CyErr RemoveKeilFolder()
      {
        try
        {
          // Goes up two levels from the install path and into CDPATH. The folder is deleted only
          // when no files exist anywhere beneath it; empty subfolders do not stop the delete. A
          // missing folder makes GetFiles throw, which is returned as an error.
          string lastInstallDir = Path.GetDirectoryName(Path.GetDirectoryName(m_installPath));
          lastInstallDir = Path.Combine(lastInstallDir, CDPATH);
          if (Directory.GetFiles(lastInstallDir, "*", SearchOption.AllDirectories).Length == 0)
          {
            Directory.Delete(lastInstallDir, true);
          }
        }
        catch (Exception ex)
        {
          return new CyErr(ex);
        }
        return CyErr.Ok;
      }

      /// Method to add CreatorTools.Ini for Cy8c38 CY3210
      /// This is BUG: CY2208
      public bool HandleCreatorToolsIni(bool delete)
      {
        // The INI belongs two levels above the install path. Under a 64-bit or WOW64 process that
        // base is moved to the x86 Program Files tree.
        string x86Env = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
        string x64Env = Environment.GetEnvironmentVariable("ProgramFiles");
        string iniFile = "TOOLS.INI";
        string backUpFile = "_TOOLS.INI";
        string paramFolder = "PSoC Creator\\import\\keil\\pk51\\9.51";
        string cFolder = "C51";
        string targetDir = string.Empty;
        string pathLine = "PATH=";
        try
        {
          targetDir = Path.GetDirectoryName(Path.GetDirectoryName(m_installPath));
          if (IntPtr.Size == 8 || !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432")))
          {
            // The x86 path is tested first because the x86 folder's path usually starts with the
            // plain Program Files path, so the second test would also match it.
            if (targetDir.Contains(x86Env))
              targetDir = Path.GetDirectoryName(Path.GetDirectoryName(Application.ExecutablePath));
            else if (targetDir.Contains(x64Env))
              targetDir = targetDir.Replace(x64Env, x86Env);
          }
        }
        catch (Exception ex)
        {
        }
        string paramTarget = Path.Combine(targetDir, paramFolder);
        string paramBackFile = Path.Combine(paramTarget, backUpFile);
        string paramINIFile = Path.Combine(paramTarget, iniFile);

        // An existing TOOLS.INI is deleted only when delete is true, and it is never rewritten.
        // The delete flag has no effect in any other case.
        if (File.Exists(paramINIFile))
        {
          if (delete)
          {
            try
            {
              File.Delete(paramINIFile);
            }
            catch
            {
            }
          }
          return true;
        }
        // With only the backup present, TOOLS.INI is generated from it, even when delete is true.
        if (File.Exists(paramBackFile))
        {
          try
          {
            try
            {
              // Creates an empty file first. A failure here is ignored, and the StreamWriter below
              // opens the file again anyway.
              FileStream newINI = File.Create(paramINIFile);
              newINI.Close();
            }
            catch (Exception ex)
            {
            }
            StreamReader backFile = new StreamReader(paramBackFile);
            StreamWriter newFile = new StreamWriter(paramINIFile);
            string readLine = string.Empty;
            while (!backFile.EndOfStream)
            {
              readLine = backFile.ReadLine();
              if (readLine.StartsWith(pathLine))
              {
                // Each "PATH=" line is replaced with the quoted C51 folder with its trailing
                // backslash trimmed, for example PATH="<paramTarget>\C51". All other lines are
                // copied unchanged.
                readLine = string.Format("{0}\"{1}\"", pathLine, Path.Combine(paramTarget, cFolder).TrimEnd('\\'));
              }
              newFile.WriteLine(readLine);
            }
            backFile.Close();
            newFile.Close();
          }
          catch (Exception ex)
          {
            // Any read or write failure while copying reports false.
            return false;
          }
          return true;
        }
        // Neither file exists, so nothing is done and the result is still true.
        return true;
      }

      public bool CySmartKitInfoXml
      {
      	get
        {
          return false;
        }
      }
    }
}
