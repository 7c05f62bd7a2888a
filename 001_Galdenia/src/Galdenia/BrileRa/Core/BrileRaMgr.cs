/*
 * Installs, uninstalls and repairs a product's packages on a thread-pool worker and reports
 * progress through four events. Install downloads every file in the catalog manager's download
 * list, then PerformInstall runs the catalog's install map, sending each package to the MSI or
 * setup-exe handler and saving the per-product settings after every package. Successful steps are
 * recorded in m_rollBackData. If the shared progress manager reports ROLLBACK_PHASE afterwards,
 * those steps are replayed newest first as a new task. m_productId, m_releaseId, m_tracker and
 * m_rollBackData are written by PerformInstall or UninstallOp and read by the rollback helpers, so
 * they describe only the most recent run.
 */
namespace Galdenia.BrileRa.Core
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Threading;
	using System.Windows.Forms;
	using Galdenia.BrileRa.InstallationTracker;

	public class BrileRaMgr
	{
		List<PackageVersion> m_installationList;
		List<CyRegPackageData> m_uninstallList;
		List<CyRegPackageData> m_repairList;
		/// <summary>
		/// Supplies the download list, the install map, the uninstall and repair lists, and the
		/// per-product catalogs that the operations read.
		/// </summary>
		CyCatalogMgr m_catalogMgr;
		/// <summary>
		/// Cleared when InstallOp or UninstallOp starts and set by ComputeRollbackData;
		/// SendFinishStatus reports success only while it is false.
		/// </summary>
		bool m_rollBackStatus = false;
		/// <summary>
		/// Runs MSI install, remove and reinstall. SetTargetDir points it at the current product's
		/// folder before that product's packages run.
		/// </summary>
		CyMSIHandler m_msiWrapper;
		/// <summary>
		/// Used for packages whose file name ends in ".exe"; all other packages go through
		/// m_msiWrapper.
		/// </summary>
		CySetupExeHandler m_exeHandler;
		/// <summary>
		/// Main product, resolved once in the constructor. Its OnStartUp, OnInstallPackage,
		/// OnUninstallPackage and completion hooks bracket the operations.
		/// </summary>
		ICyInstProd m_product;
		/// <summary>
		/// Holds each product's installed package records; PerformInstall saves them after every
		/// package, so the file on disk tracks each finished step.
		/// </summary>
		BrileRaSettingsMgr m_installerSettingsMgr;
		/// <summary>
		/// Resolves product IDs to product descriptions: download and install paths, GUIDs and
		/// registry keys.
		/// </summary>
		CyPrerequisiteMgr m_prereqMgr;

		#region Events
		event EventHandler<EventArgs> m_singleOpCompleteEvent;
		event EventHandler<EventArgs> m_installationCompleteEvent;
		event EventHandler<CyRollbackEventArgs> m_operationListResetEvent;
		event EventHandler<EventArgs> m_downloadCompleteEvent;
		/// <summary>
		/// Guards every add and remove below and is also handed to RaiseEvent with the delegate,
		/// because the events are raised from a thread-pool thread.
		/// </summary>
		object m_eventLock = new object();

		#region Properties
		/// <summary>
		/// BackPack
		/// Used to store the set of values that would be used during inventory update.
		/// </summary>
		public CyCustomerDataBackpack BackPack { get; private set; }
		#endregion

		/// <summary>
		/// Fired when complete productis installed.
		/// </summary>
		public event EventHandler<EventArgs> CyInstallationCompleteEvent
		{
			add { lock (m_eventLock) { m_installationCompleteEvent += value; } }
			remove { lock (m_eventLock) { m_installationCompleteEvent -= value; } }
		}

		/// <summary>
		/// Fired at end of each operation like NetInstall, CollectHeaders
		/// etc.
		/// </summary>
		public event EventHandler<EventArgs> CyOpCompleteEvent
		{
			// Raised once per downloaded file, once per non-null package processed in
			// PerformInstall, and once per successful package in UninstallOp and RepairOp.
			add { lock (m_eventLock) { m_singleOpCompleteEvent += value; } }
			remove { lock (m_eventLock) { m_singleOpCompleteEvent -= value; } }
		}

		/// <summary>
		/// Fired when an error occurs.
		/// </summary>
		public event EventHandler<CyRollbackEventArgs> CyRollbackEvent
		{
			// Raised just before a rollback run, carrying the list built by ComputeOperationList.
			add { lock (m_eventLock) { m_operationListResetEvent += value; } }
			remove { lock (m_eventLock) { m_operationListResetEvent -= value; } }
		}

		/// <summary>
		/// Fired when all downloads are complete.
		/// </summary>
		public event EventHandler<EventArgs> CyDownloadOpCompleteEvent
		{
			// Raised once by InstallOp, only after every download has succeeded.
			add { lock (m_eventLock) { m_downloadCompleteEvent += value; } }
			remove { lock (m_eventLock) { m_downloadCompleteEvent -= value; } }
		}

		/// <summary>
		/// Tracker - for traking the brileRa installation
		/// </summary>
		public ProductTrackerPayload Tracker
		{
			// Set by PerformInstall for each product in the task, so it reflects the last product
			// started; it stays null until PerformInstall has run.
			get { return m_tracker; }
		}

		#endregion

		/// <summary>
		/// Only HandleInstall, HandleUninstall and HandlerRepair check this flag; they then update
		/// the package state without real work, so settings, registry and events still run.
		/// UninstallOp and RepairOp call m_msiWrapper directly.
		/// </summary>
		private bool m_simulationMode;

		/// <summary>
		/// Resolves the main product from productID and prepares the MSI and exe handlers; no
		/// operation starts until Install, Uninstall or RepairInstallation is called.
		/// </summary>
		public BrileRaMgr(string productID, CyCatalogMgr manager, BrileRaSettingsMgr mgr, CyPrerequisiteMgr preqMgr, bool simulationMode)
		{
			m_installationList = new List<PackageVersion>();
			m_uninstallList = new List<CyRegPackageData>();
			m_repairList = new List<CyRegPackageData>();

			m_catalogMgr = manager;
			m_product = preqMgr.GetProductDetails(productID);
			m_msiWrapper = new CyMSIHandler(m_product.ProductExeList);
			// Must follow the wrapper's creation, since it configures that instance.
			EnableMsiWrapperProp();
			m_exeHandler = new CySetupExeHandler();
			m_installerSettingsMgr = mgr;
			m_prereqMgr = preqMgr;
			m_simulationMode = simulationMode;
			// Allocated only here; PerformInstall clears it after each product instead of
			// replacing it.
			m_rollBackData = new List<CyProductPackage>();

			#region BackPack Initial Data
			BackPack = new CyCustomerDataBackpack();
			#endregion
		}

		/// <summary>
		/// Enables the launch condition on the MSI wrapper and passes false to ShowInAddRemove
		/// before any package is handled.
		/// </summary>
		private void EnableMsiWrapperProp()
		{
			m_msiWrapper.EnableBrileRaLaunchcondition();
			m_msiWrapper.ShowInAddRemove(false);
		}

		/// <summary>
		/// Chooses which product description supplies the MSI target folder. "0" is tested first,
		/// so it always resolves through the prerequisite manager, even if the main product's ID
		/// were "0". The main product uses m_product, and any other ID goes through
		/// GetPrerequisiteFromProductID.
		/// </summary>
		private void SetTargetDir(string productId)
		{
			if (productId == "0")
			{
				ICyInstProd prerequisite = m_prereqMgr.GetPrerequisiteFromProductID(productId);
				m_msiWrapper.SetTargetDir(prerequisite.TargetDirPath, prerequisite.TargetDirValue);
			}
			else if (productId == m_product.ProductID)
			{
				m_msiWrapper.SetTargetDir(m_product.TargetDirPath, m_product.TargetDirValue);
			}
			else
			{
				ICyInstProd product = m_prereqMgr.GetPrerequisiteFromProductID(productId);
				m_msiWrapper.SetTargetDir(product.TargetDirPath, product.TargetDirValue);
			}
		}

		/// <summary>
		/// Resets progress, queues the work and returns Ok at once; the result says nothing about
		/// the outcome, which arrives through CyInstallationCompleteEvent.
		/// </summary>
		public CyErr RepairInstallation()
		{
			CyCoreProgressMgr.GetProgressMgr().Reset();
			ThreadPool.QueueUserWorkItem(new WaitCallback(RepairOp), null);
			return CyErr.Ok;
		}

		/// <summary>
		/// Same pattern as RepairInstallation: Ok only means InstallOp was queued.
		/// </summary>
		public CyErr Install()
		{
			CyCoreProgressMgr.GetProgressMgr().Reset();
			ThreadPool.QueueUserWorkItem(new WaitCallback(InstallOp), null);
			return CyErr.Ok;
		}

		public CyErr Uninstall()
		{
			CyCoreProgressMgr.GetProgressMgr().Reset();
			ThreadPool.QueueUserWorkItem(new WaitCallback(UninstallOp), null);
			return CyErr.Ok;
		}

		public CyErr RollBack()
		{
			return CyErr.Ok;
		}

		public List<string> GetOperationList()
		{
			return m_catalogMgr.OperationList;
		}

		/// <summary>
		/// Runs on the pool thread: download, wait for the error manager, install, then roll back
		/// if the shared phase calls for it.
		/// </summary>
		private void InstallOp(object state)
		{
			m_rollBackStatus = false;
			CyErr err = DownloadProduct();
			if (err.IsNotOK)
			{
				CyCoreErrorMgr.GetInstance().ResetErrorMgr();
				CyCoreErrorMgr.GetInstance().SetErrorMsg(err.Message, CyErrorMsgType.BLOCKING_ERROR_RETURN);
				return;
			}
			BrileRaUtils.GetUtils().RaiseEvent<EventArgs>(m_downloadCompleteEvent, this, new EventArgs(), m_eventLock);

			// Waits, calling Application.DoEvents, until the error manager is no longer busy
			// before installing.
			while (CyCoreErrorMgr.GetInstance().IsBusy)
				Application.DoEvents();

			PerformInstall(m_catalogMgr.InstallOperation);
			// PerformInstall only ever sets INSTALL_PHASE, so ROLLBACK_PHASE here comes from the
			// shared progress manager. The subscribers get the reversed step list first, then the
			// recorded packages run through a second PerformInstall.
			if (CyCoreProgressMgr.GetProgressMgr().Currentphase == BrileRaPhase.ROLLBACK_PHASE)
			{
				BrileRaUtils.GetUtils().RaiseEvent<CyRollbackEventArgs>(
					m_operationListResetEvent, 
					this, 
					new CyRollbackEventArgs(ComputeOperationList()), 
					m_eventLock
					);

				PerformInstall(ComputeRollbackData());
			}
		}

		/// <summary>
		/// Builds a task map with one entry keyed by m_productId and tagged with m_releaseId,
		/// adding m_rollBackData newest first. For example, recorded steps A, B, C become C, B, A.
		/// Setting m_rollBackStatus stops SendFinishStatus from reporting success.
		/// </summary>
		private Dictionary<string, BrileRaProductTask> ComputeRollbackData()
		{
			Dictionary<string, BrileRaProductTask> rollBackPack = new Dictionary<string, BrileRaProductTask>();
			BrileRaProductTask localtask = new BrileRaProductTask(m_productId);
			localtask.ReleaseId = m_releaseId;
			for (int i = (m_rollBackData.Count - 1); i >= 0; i--)
			{
				localtask.AddProduct(m_rollBackData[i]);
			}
			rollBackPack.Add(m_productId, localtask);
			m_rollBackStatus = true;
			return rollBackPack;
		}

		/// <summary>
		/// Each entry's key is the URL and its value the product ID. A URL ending in "/setup.msi"
		/// is saved as setup.msi under that product's FileDownloadPath. The loop stops at the first
		/// failed download and returns its error; files already fetched stay on disk.
		/// </summary>
		private CyErr DownloadProduct()
		{
			foreach (KeyValuePair<string, string> productDownloadData in m_catalogMgr.DownloadList)
			{
				CyCoreProgressMgr.GetProgressMgr().Currentphase = BrileRaPhase.DOWNLOAD_PHASE;
				ICyInstProd localProduct;
				localProduct = m_prereqMgr.GetPrerequisiteFromProductID(productDownloadData.Value);
				string url = productDownloadData.Key;
				// A missing folder is created hidden; an existing folder keeps its attributes.
				if (!System.IO.Directory.Exists(localProduct.FileDownloadPath))
				{
					System.IO.DirectoryInfo dir = System.IO.Directory.CreateDirectory(localProduct.FileDownloadPath);
					dir.Attributes = System.IO.FileAttributes.Hidden | System.IO.FileAttributes.Directory;
				}

				string fullFilepath = System.IO.Path.Combine(localProduct.FileDownloadPath, System.IO.Path.GetFileName(url));
				// Progress is reset before each file, so it reflects the current download only.
				CyCoreProgressMgr.GetProgressMgr().Reset();
				CyErr Err = CyDownload.GetDownloader().DownloadFile(url, null, fullFilepath, false);
				if (Err.IsNotOK)
				{
					return Err;
				}
				BrileRaUtils.GetUtils().RaiseEvent<EventArgs>(m_singleOpCompleteEvent, this, new EventArgs(), m_eventLock);
			}
			return CyErr.Ok;
		}

		ProductTrackerPayload m_tracker;

		/// <summary>
		/// Set per task entry in PerformInstall and to the main product in UninstallOp;
		/// ComputeRollbackData keys the rollback task with it.
		/// </summary>
		string m_productId;
		/// <summary>
		/// Read from the settings before the package loop overwrites their ReleaseID, so a rollback
		/// task carries the release that was installed before this run.
		/// </summary>
		uint m_releaseId;
		/// <summary>
		/// For each product: resolve its settings and catalog, send the install-start notice, set
		/// the target folder, then act on each package's CyTask. After packages it clears rollback
		/// data, deletes empty settings, writes registry data and moves settings. A handler failure
		/// during ROLLBACK_PHASE returns early. That skips OnInstallComplete, the completion event
		/// and the Clear, leaving m_rollBackData for ComputeRollbackData. An install failure
		/// returns Ok and an uninstall failure returns an error; InstallOp ignores both.
		/// </summary>
		private CyErr PerformInstall(Dictionary<string, BrileRaProductTask> task)
		{
			Guid Guidkey = Guid.Empty;
			string productguid = null;

			//startup must be the first op when performing install
			m_product.OnStartUp();

			List<Guid> KeyHolder = new List<Guid>();
			CyCoreProgressMgr.GetProgressMgr().Currentphase = BrileRaPhase.INSTALL_PHASE;
			List<CyRegPackageData> rollBackData = new List<CyRegPackageData>();

			foreach (KeyValuePair<string, BrileRaProductTask> entry in task)
			{
				string productId = entry.Key;
				m_productId = entry.Key;
				BrileRaSettings localsettings = m_installerSettingsMgr.GetSettingFromProductID(productId);
				CyCatalogData catalog = m_catalogMgr.GetProductCatalog(productId);
				// Stays empty when the catalog, its latest release or the release name is missing;
				// the empty value is still passed to SendInstallStart.
				string latestVersion = "";

				if (((catalog != null) && (catalog.GetLatestRelease() != null)) && (catalog.GetLatestRelease().ReleaseName != null))
				{
					latestVersion = catalog.GetLatestRelease().ReleaseName;
				}

				// The main product's registration GUID is sent for every entry, prerequisites
				// included.
				productguid = m_product.RegistrationGUID;
				// Send a notification that an install has started
				m_tracker = ProductTracker.SendInstallStart(BackPack, productguid, localsettings.DisplayName, latestVersion);

				m_releaseId = localsettings.ReleaseID;

				CyRelease rel = null;
				#region setting target dir
				// Must run before the package loop so MSI installs for this product use its
				// folder.
				SetTargetDir(productId);
				#endregion

				foreach (CyProductPackage package in entry.Value.GetProductTask())
				{
					if (package != null)
					{
						#region Installation operation

						if (package.CyTask == BrileRaTask.TO_INSTALL)
						{
							if (HandleInstall(package, productId) == CyErr.Ok)
							{
								CyRegPackageData localdata = new CyRegPackageData(package.PackageID, package.PackageName, package.PackageGuid.ToString(), package.MsiName, package.MSiVersion);
								// An .exe package is recorded for rollback only when the task is
								// not an upgrade, while MSI packages are always recorded. Every
								// successful install is added to the settings either way.
								if (Path.GetExtension(package.MsiName) == ".exe")
								{
									if (entry.Value.Upgrade == false)
									{
										m_rollBackData.Add(new CyProductPackage(localdata, productId));
									}
								}
								else
								{
									m_rollBackData.Add(new CyProductPackage(localdata, productId));                                
								}

								localsettings.AddPackage(localdata);
							}
							else
							{
								// Outside ROLLBACK_PHASE a failure is passed over; the release
								// refresh, save and event below still run for that package.
								if (CyCoreProgressMgr.GetProgressMgr().Currentphase == BrileRaPhase.ROLLBACK_PHASE)
								{
									return CyErr.Ok;
								}
							}
						}
						#endregion

						#region Uninstallation Operation
						else if (package.CyTask == BrileRaTask.TO_UNINSTALL)
						{
							if (HandleUninstall(package, productId) == CyErr.Ok)
							{
								localsettings.RemovePackage(package.PackageID);
								UpdateUninstallRollbackData(package, productId, package.PackageID);
							}
							else
							{
								if (CyCoreProgressMgr.GetProgressMgr().Currentphase == BrileRaPhase.ROLLBACK_PHASE)
								{
									return new CyErr("failed");
								}
							}
						}
						#endregion

						#region Repair
						else if (package.CyTask == BrileRaTask.REPAIR)
						{
							// The repair result is not checked, so processing always continues.
							HandlerRepair(package);
						}
						#endregion

						#region Get release
						try
						{
							// A missing catalog throws here, and the catch keeps the settings'
							// previous release. A release that is not found copies only the task's
							// release ID, leaving DisplayName and ReleaseDate unchanged.
							rel = m_catalogMgr.GetProductCatalog(productId).GetReleaseByID(entry.Value.ReleaseId);

							if (rel != null)
							{
								localsettings.DisplayName = rel.ReleaseName;
								localsettings.ReleaseID = rel.ReleaseID;
								localsettings.ReleaseDate = rel.ReleaseDate;
							}
							else
							{
								localsettings.ReleaseID = entry.Value.ReleaseId;
							}
						}
						catch (Exception e)
						{
							CyErr err = new CyErr(e);
						}
						#endregion Get release

						#region Save Local Setting
						m_installerSettingsMgr.SaveData(productId);
						#endregion
						BrileRaUtils.GetUtils().RaiseEvent<EventArgs>(m_singleOpCompleteEvent, this, new EventArgs(), m_eventLock);
					}
				}

				// Because this runs per product, a later rollback covers only the product in
				// progress when the failure was detected.
				m_rollBackData.Clear();

				//if product has no packages remaining after uninstallation, remove the local setting (cdd) file
				if (localsettings.GetAllPackageData().Count == 0)
				{
					m_installerSettingsMgr.DeleteData(productId);
				}
				// Runs only when the task listed packages. rel holds the last successful release
				// lookup, and null skips the registry update.
				if (entry.Value.GetProductTask().Count != 0)
				{
					//Once product installation is done, update add_remove click once final release of that product
					ICyInstProd instProd = m_prereqMgr.GetPrerequisiteFromProductID(productId);

					if (rel != null)
					{
						UpdateRegistry(productId, rel);
					}

					//move cdd(localsettings) and config files from productgroup directory to product install path directory
					if ((productId != BrileRaCommonData.ProductID) && (instProd.ProductInstallPath != string.Empty))
					{
						m_installerSettingsMgr.MoveData(productId, Path.GetDirectoryName(instProd.ProductInstallPath));
					}
				}

			}
			m_product.OnInstallComplete();
			BrileRaUtils.GetUtils().RaiseEvent<EventArgs>(m_installationCompleteEvent, this, new EventArgs(), m_eventLock);

			return CyErr.Ok;
		}

		/// <summary>
		/// Reports success only if no rollback was computed since the last InstallOp or UninstallOp
		/// began; it uses the tracker of the last product started.
		/// </summary>
		public void SendFinishStatus()
		{
			if (m_rollBackStatus == false)
			{
				ProductTracker.SendInstallSuccess(m_tracker);
			}
		}
		private void HandleUninstallReg(CyProductPackage package)
		{
		}

		/// <summary>
		/// Refreshes the install path first, because installerpath and releaseversion (through
		/// GetProductMajorMinor, which runs that file) depend on it. CreateProductDetails is called
		/// twice on the same key; the second list also holds any kit entries appended in between.
		/// </summary>
		private void UpdateRegistry(string productId, CyRelease rel)
		{
			ICyInstProd instProd = m_prereqMgr.GetPrerequisiteFromProductID(productId);
			instProd.UpdateInstalledPath();
			List<CyRegistryEntry> data = new List<CyRegistryEntry>();

			if (rel != null)
			{
				data.Add(new CyRegistryEntry("displayName", Microsoft.Win32.RegistryValueKind.String, rel.ReleaseName));
				data.Add(new CyRegistryEntry("installerpath", Microsoft.Win32.RegistryValueKind.String, instProd.ProductInstallPath));
				data.Add(new CyRegistryEntry("guid", Microsoft.Win32.RegistryValueKind.String, instProd.ProductGuid.ToString()));
				data.Add(new CyRegistryEntry("icon", Microsoft.Win32.RegistryValueKind.String, instProd.IconPath));
				// GetEntry writes the release date as year-month-day text.
				data.Add(new CyRegistryEntry("releaseDate", Microsoft.Win32.RegistryValueKind.String, GetEntry(rel.ReleaseDate).ToString()));
				data.Add(new CyRegistryEntry("protocolversion", Microsoft.Win32.RegistryValueKind.DWord, 1));
				data.Add(new CyRegistryEntry("productid", Microsoft.Win32.RegistryValueKind.String, productId));

				// Written only when the update URL is neither null nor empty.
				if ((instProd.WebUpdateUrl != null) && (instProd.WebUpdateUrl != string.Empty))
				{
					data.Add(new CyRegistryEntry("WebUpdateUrl", Microsoft.Win32.RegistryValueKind.String, instProd.WebUpdateUrl));
				}
				data.Add(new CyRegistryEntry("productgroupid", Microsoft.Win32.RegistryValueKind.String, instProd.ProductGroupID));
				data.Add(new CyRegistryEntry("releaseversion", Microsoft.Win32.RegistryValueKind.String, rel.GetReleaseVersionFromReleaseID(GetProductMajorMinor(instProd), false).ToString()));

				// The main product records this assembly's file version. Other products use their
				// catalog's CurrentVer and fall back to the assembly version when the lookup
				// throws, for example when there is no catalog.
				if (BrileRaCommonData.ProductID == productId)
				{
					data.Add(new CyRegistryEntry("installerversion", Microsoft.Win32.RegistryValueKind.String, BrileRaUtils.GetUtils().AssemblyFileVersion.ToString()));
				}
				else
				{
					try
					{
						CyCatalogData catalogEntry = m_catalogMgr.GetProductCatalog(productId);
						data.Add(new CyRegistryEntry("installerversion", Microsoft.Win32.RegistryValueKind.String, catalogEntry.CurrentVer.ToString()));
					}
					catch (Exception)
					{
						data.Add(new CyRegistryEntry("installerversion", Microsoft.Win32.RegistryValueKind.String, BrileRaUtils.GetUtils().AssemblyFileVersion.ToString()));
					}
				}
				data.Add(new CyRegistryEntry("installdate", Microsoft.Win32.RegistryValueKind.String, DateTime.Now.ToString()));
				CyReghandler.GetCyReghandler().CreateProductDetails(instProd.RegistryKey, data);

				#region Adding Special keys for Kit Generation
				// Kit entries are added only for the main product and only when the matching
				// product flag is set.
				if ((m_product.RegKitInfoXml) && (BrileRaCommonData.ProductID == productId))
				{
					data.Add(new CyRegistryEntry("kitdescription", Microsoft.Win32.RegistryValueKind.String, GetKitInfo()));
				}

				if (((m_product is ICySmartKit) && ((ICySmartKit)m_product).CySmartKitInfoXml) && (BrileRaCommonData.ProductID == productId))
				{
					data.Add(new CyRegistryEntry("cysmartkitinfo", Microsoft.Win32.RegistryValueKind.String, GetCySmartKitInfo()));
				}

				#endregion

				CyReghandler.GetCyReghandler().CreateProductDetails(instProd.RegistryKey, data);

				UpdateAddRemovePrograms(rel, instProd);
			}
		}

		/// <summary>
		/// Starts from ProductMajorVersion. If the install path exists, it runs that file with
		/// query arguments and uses its trimmed output, but only when the exit code is 0 and the
		/// output is not empty. Any exception, such as a failed start, keeps the default. There is
		/// no timeout, so the call blocks until the process exits.
		/// </summary>
		private string GetProductMajorMinor(ICyInstProd prod)
		{
			string productMajorMinorVersion = prod.ProductMajorVersion;

			if (System.IO.File.Exists(prod.ProductInstallPath))
			{
				try
				{

					int exitCode;
					string stdOut = "";

					System.Diagnostics.ProcessStartInfo start = new System.Diagnostics.ProcessStartInfo();

					start.FileName = prod.ProductInstallPath;
					start.UseShellExecute = false;
					start.Arguments = "-cysilentmode -packageInformation 0"; // packageId of base installer(exe) is always 0
					start.RedirectStandardOutput = true;

					// Run the external process & wait for it to finish
					using (System.Diagnostics.Process proc = System.Diagnostics.Process.Start(start))
					{
						// Retrieve the app's exit code
						using (System.IO.StreamReader outReader = proc.StandardOutput)
						{
							// Reading stdout to the end before WaitForExit keeps the child from
							// blocking on a full output pipe.
							stdOut = outReader.ReadToEnd().Trim();  // only one value expected. exit code should be 0 if this one value is valid else code would be 1
						}
						proc.WaitForExit();
						exitCode = proc.ExitCode;
					}

					if ((exitCode == 0) && (stdOut != string.Empty))
					{   // only one value expected. exit code e.g. should be 0 if this one value is valid else code would be 1
						productMajorMinorVersion = stdOut.ToString().Trim();

					}
				}
				catch
				{
					// Intentionally Ignored
				}
			}
			return productMajorMinorVersion;
		}

		/// <summary>
		/// Builds the path of kitinfo.xml one folder above the executable's folder. The 64-bit
		/// branch covers both a 64-bit process and a 32-bit process under WOW64, where
		/// PROCESSOR_ARCHITEW6432 is set.
		/// </summary>
		private string GetKitInfo()
		{
			string pf_x86 = System.Environment.GetEnvironmentVariable("ProgramFiles(x86)");
			string pf_x = System.Environment.GetEnvironmentVariable("ProgramFiles");
			string kitPath = System.Windows.Forms.Application.ExecutablePath;
			kitPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(kitPath), "..");
			kitPath = System.IO.Path.Combine(kitPath, "kitinfo.xml");

			//  For windows 64bit or windows 32bit
			if (IntPtr.Size == 8 || (!String.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"))))
			{
				// The x86 folder is tested first because its path begins with the plain
				// ProgramFiles path. For example, under the x86 folder a replace would double the
				// "(x86)" suffix. A path under the plain folder is rewritten to the x86 one, with
				// ".." left unnormalized.
				if (kitPath.Contains(pf_x86))
				{
					return kitPath;
				}
				else if (kitPath.Contains(pf_x))
				{
					kitPath = kitPath.Replace(pf_x, pf_x86);
					return kitPath;
				}
			}
			return kitPath;
		}

		/// <summary>
		/// Same rules as GetKitInfo, applied to cysmart_kitinfo.xml.
		/// </summary>
		private string GetCySmartKitInfo()
		{
			string pf_x86 = System.Environment.GetEnvironmentVariable("ProgramFiles(x86)");
			string pf_x = System.Environment.GetEnvironmentVariable("ProgramFiles");
			string kitPath = System.Windows.Forms.Application.ExecutablePath;
			kitPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(kitPath), "..");
			kitPath = System.IO.Path.Combine(kitPath, "cysmart_kitinfo.xml");

			//  For windows 64bit or windows 32bit
			if (IntPtr.Size == 8 || (!String.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"))))
			{
				if (kitPath.Contains(pf_x86))
				{
					return kitPath;
				}
				else if (kitPath.Contains(pf_x))
				{
					kitPath = kitPath.Replace(pf_x, pf_x86);
					return kitPath;
				}
			}
			return kitPath;
		}

		private object GetEntry(DateTime relDate)
		{
			return relDate.ToString("yyyy-MM-dd");
		}

		/// <summary>
		/// Sizes the product's target folder and writes EstimatedSize, then writes the display name
		/// and the first typical package's version. Both writes are keyed by the product GUID
		/// through separate handlers. For product group "1" the size is measured one folder up.
		/// </summary>
		private void UpdateAddRemovePrograms(CyRelease rel, ICyInstProd prod)
		{
			CyErr result = CyErr.Ok;
			string publisher = string.Empty;
			string startTarget = prod.TargetDirPath;
			if (prod.ProductGroupID == "1")
			{
				// Minimal product don't have any dlls associated with it. So target directory would be 1 level up
				startTarget = Path.GetFullPath(Path.GetDirectoryName(startTarget));
			}
			long estimatedSize = BrileRaUtils.GetUtils().GetEstimatedSize(startTarget);
			Dictionary<string, string> RegEntryPair = new Dictionary<string, string>();
			RegEntryPair.Add("EstimatedSize", estimatedSize.ToString());

			CyAddRemoveItemsHandler handler = new CyAddRemoveItemsHandler(RegEntryPair, prod.ProductGuid.ToString());
			handler.UpdateSizeAddRemove();
			Dictionary<string, string> RegEntryPair2 = new Dictionary<string, string>();
			RegEntryPair2.Add("displayname", rel.ReleaseName);
			RegEntryPair2.Add("displayversion", rel.GetTypicalPV()[0].Version.ToString());

			CyAddRemoveItemsHandler handler2 = new CyAddRemoveItemsHandler(RegEntryPair2, prod.ProductGuid.ToString());
			handler2.UpdateAddRemove();
		}

		/// <summary>
		/// Packages finished for the product in progress, in completion order. ComputeRollbackData
		/// and ComputeOperationList walk it backwards.
		/// </summary>
		private List<CyProductPackage> m_rollBackData;

		private void ClearRollBackData()
		{
		}

		/// <summary>
		/// Builds a package that can reinstall the removed file. It looks in the product's download
		/// path first, then in the folder GetDownloadPath names beside the install path. new
		/// Version throws on a malformed MSiVersion, and new Uri throws when the path is not
		/// rooted.
		/// </summary>
		private void UpdateUninstallRollbackData(CyProductPackage package, string productId, string packageId)
		{
			ICyInstProd productDetails = m_prereqMgr.GetProductDetails(productId);
			string filepath = Path.Combine(productDetails.FileDownloadPath, package.MsiName);
			if (File.Exists(filepath) == false)
			{

				string cylperpath = Path.GetDirectoryName(productDetails.ProductInstallPath);
				string downloadPath = Path.Combine(cylperpath, GetDownloadPath(productId));
				filepath = Path.Combine(downloadPath, package.MsiName);
			}

			Uri uri = new Uri(filepath);

			PackageVersion packageVersion = new PackageVersion(package.PackageName, new Version(package.MSiVersion), uri, "rollback", BrileRaType.NOT_SPECIFIED, 0);
			CyProductPackage productPackage = new CyProductPackage(packageVersion, productId);
			productPackage.PackageID = packageId;

			if (packageVersion != null)
			{
				m_rollBackData.Add(productPackage);
			}
		}



		/// <summary>
		/// In simulation mode it returns Ok without doing anything; otherwise it reinstalls by the
		/// package GUID and returns an error if that fails.
		/// </summary>
		private CyErr HandlerRepair(CyProductPackage package)
		{
			if (m_simulationMode)
			{
				return CyErr.Ok;
			}

			if (m_msiWrapper.ReinstallMsi(package.PackageGuid, true))
			{
				return CyErr.Ok;
			}
			return new CyErr("Could not find error");
		}

		/// <summary>
		/// Takes one of three paths: simulation marks the package uninstalled, .exe packages go
		/// through the exe handler, and the rest are removed by GUID through the MSI wrapper. Only
		/// the MSI path can fail.
		/// </summary>
		private CyErr HandleUninstall(CyProductPackage package, string productID)
		{
			if (m_simulationMode)
			{
				package.CyTask = BrileRaTask.UNINSTALLED;
				return CyErr.Ok;
			}

			if (Path.GetExtension(package.MsiName) == ".exe")
			{
				// Get the filedownload path of product
				ICyInstProd downloadPrerequisite = m_prereqMgr.GetPrerequisiteFromProductID(productID);
				string fileDownloadPath = downloadPrerequisite.FileDownloadPath;

				string filepath = Path.Combine(fileDownloadPath, package.MsiName);
				CyCoreProgressMgr.GetProgressMgr().SetMarquee(true);
				// The exe uninstall's outcome is not checked, so the package is always marked
				// uninstalled.
				m_exeHandler.UnInstall(filepath, m_prereqMgr.GetProductDetails(productID).ProductGuid.ToString());
				package.CyTask = BrileRaTask.UNINSTALLED;
				CyCoreProgressMgr.GetProgressMgr().SetMarquee(false);
				return CyErr.Ok;
			}

			// For the minimal product, the progressbar should show [marquee behaviour] until the directory is deleted.
			if (BrileRaCommonData.ProductGroupID == "2" && package.PackageID == "1")
			{
				CyCoreProgressMgr.GetProgressMgr().SetMarquee(true);
			}
			// The hook runs before removal, even when the removal then fails.
			m_product.OnUninstallPackage(package.PackageID);
			if (m_msiWrapper.RemoveMsi(package.PackageGuid, true))
			{
				CyCoreProgressMgr.GetProgressMgr().SetMarquee(false);
				package.CyTask = BrileRaTask.UNINSTALLED;
				return CyErr.Ok;
			}
			else
			{
				CyCoreProgressMgr.GetProgressMgr().SetMarquee(false);
				return new CyErr("Remove not complete");
			}
		}

		/// <summary>
		/// In simulation mode it only marks the package installed. .exe packages run through the
		/// exe handler, overwriting only for the main product, and their outcome is not checked.
		/// MSI packages are installed from the download path or the fallback folder. The returned
		/// key is stored as the package GUID, which later removal and rollback use, and
		/// OnInstallPackage runs only after an MSI succeeds.
		/// </summary>
		private CyErr HandleInstall(CyProductPackage package, string productID)
		{
			if (m_simulationMode)
			{
				package.CyTask = BrileRaTask.INSTALLED;
				return CyErr.Ok;
			}
			CyCoreProgressMgr.GetProgressMgr().Reset();
			ICyInstProd downloadPrerequisite = m_prereqMgr.GetPrerequisiteFromProductID(productID);
			string fileDownloadPath = downloadPrerequisite.FileDownloadPath;

			if (Path.GetExtension(package.MsiName) == ".exe")
			{
				CyCoreProgressMgr.GetProgressMgr().SetMarquee(true);
				string exePath = Path.Combine(fileDownloadPath, package.MsiName);
				bool overWrite = false;
				if (productID == BrileRaCommonData.ProductID)
				{
					overWrite = true;
				}
				m_exeHandler.Install(exePath, overWrite);
				package.CyTask = BrileRaTask.INSTALLED;
				CyCoreProgressMgr.GetProgressMgr().SetMarquee(false);
			}
			else
			{
				Guid key = Guid.Empty;
				string filepath = Path.Combine(fileDownloadPath, package.MsiName);

				// If the setup is installed standalone, the product could be huge like usblphat40 a setup 200MB+. 
				// So investigated that User is returning back cancelling in between the setup without proper completion of the setup. 
				// If the file is not in the download path, it is looked up in the product's download folder beside its install path.
				if (File.Exists(filepath) == false)
				{
					ICyInstProd prodIns = m_prereqMgr.GetPrerequisiteFromProductID(productID);

					string cylperpath = Path.GetDirectoryName(prodIns.ProductInstallPath);
					string downloadPath = Path.Combine(cylperpath, GetDownloadPath(productID));
					filepath = Path.Combine(downloadPath, package.MsiName);
				}

				// Progress is set to 0 before and 100 after a successful MSI install; a failure
				// leaves it at the wrapper's last value.
				CyCoreProgressMgr.GetProgressMgr().ProgressPercentage = 0;

				if (m_msiWrapper.InstallMsi(filepath, true, out key))
				{
					package.PackageGuid = key;
					package.CyTask = BrileRaTask.INSTALLED;
					CyCoreProgressMgr.GetProgressMgr().ProgressPercentage = 100;
				}
				else
				{
					return new CyErr("Error");
				}

				m_product.OnInstallPackage(package.PackageID);
			}
			return CyErr.Ok;
		}

		/// <summary>
		/// Maps only the product IDs "0", "1", "2" and "41" to fixed relative folders. Any other ID
		/// gives an empty string, so Path.Combine returns the install folder itself.
		/// </summary>
		private string GetDownloadPath(string productID)
		{
			string headerFile = string.Empty;

			switch (productID)
			{
				case "0":
					headerFile = "Galdenia\\ee279ad25517402fa504f1787ea02174";
					break;
				case "1":
					headerFile = "Galdenia\\2052924427d248e8b6a372a17b819319";
					break;
				case "2":
					headerFile = "Galdenia\\22d3000921b44f9cbeae58c7c778961e";
					break;
				case "41":
					headerFile = "Galdenia\\88c44e10320d4f49aa154c5e5a08e680";
					break;
			}
			return headerFile;
		}

		/// <summary>
		/// Removes each package in the catalog's uninstall list from the main product. A failure
		/// during ROLLBACK_PHASE reinstalls what was already removed through PerformInstall, which
		/// raises its own completion event, and then returns. Other failures are passed over. Once
		/// no packages remain, it removes registry data, settings and files and calls LaunchSetup,
		/// which may end the process before the final event.
		/// </summary>
		private void UninstallOp(object state)
		{
			m_rollBackStatus = false;
			BrileRaSettings localsettings = m_installerSettingsMgr.GetMainProdSettings();
			CyCoreProgressMgr.GetProgressMgr().Currentphase = BrileRaPhase.INSTALL_PHASE;
			m_productId = BrileRaCommonData.ProductID;
			foreach (CyRegPackageData package in m_catalogMgr.UninstallList)
			{
				if ((BrileRaCommonData.ProductGroupID == "2") && package.PackageID == "1")
				{
					CyCoreProgressMgr.GetProgressMgr().SetMarquee(true);
				}
				m_product.OnUninstallPackage(package.PackageID);
				// new Guid throws on a malformed PackageGUID, which ends the worker without the
				// completion event.
				if (!m_msiWrapper.RemoveMsi(new Guid(package.PackageGUID), true))
				{
					CyCoreProgressMgr.GetProgressMgr().SetMarquee(false);
					if (CyCoreProgressMgr.GetProgressMgr().Currentphase == BrileRaPhase.ROLLBACK_PHASE)
					{
						BrileRaUtils.GetUtils().RaiseEvent<CyRollbackEventArgs>(
							m_operationListResetEvent, 
							this, 
							new CyRollbackEventArgs(ComputeOperationList()), 
							m_eventLock
							);
						PerformInstall(ComputeRollbackData());
						return;
					}
					CyErr Err = new CyErr("Error");
					// The package is still installed, so it stays in the settings.
					continue;
				}
				CyCoreProgressMgr.GetProgressMgr().SetMarquee(false);
				localsettings.RemovePackage(package.PackageID);
				m_installerSettingsMgr.SaveData(BrileRaCommonData.ProductID);
				CyProductPackage localpackage = new CyProductPackage(package, BrileRaCommonData.ProductID);
				UpdateUninstallRollbackData(localpackage, BrileRaCommonData.ProductID, package.PackageID);
				BrileRaUtils.GetUtils().RaiseEvent<EventArgs>(m_singleOpCompleteEvent, this, new EventArgs(), m_eventLock);
			}

			if (localsettings.GetAllPackageData().Count == 0)
			{
				CyReghandler.GetCyReghandler().RemoveProduct(m_product.RegistryKey);
				m_installerSettingsMgr.DeleteData(BrileRaCommonData.ProductID);
				CleanUpFiles();
				m_product.OnUnInstallComplete();
				LaunchSetup(m_product.ProductGuid.ToString());
			}
			BrileRaUtils.GetUtils().RaiseEvent<EventArgs>(m_installationCompleteEvent, this, new EventArgs(), m_eventLock);
		}

		/// <summary>
		/// Walks m_rollBackData newest first and inserts a heading whenever the step kind changes.
		/// For example, [A TO_INSTALL, B, C] gives ["Uninstalling", C, B, "Installing", A]. Any
		/// task other than TO_INSTALL counts as uninstalling.
		/// </summary>
		private List<string> ComputeOperationList()
		{
			List<string> opList = new List<string>();
			string current = string.Empty;
			string installingString = "Installing";
			string uninstallingString = "Uninstalling";
			for (int i = (m_rollBackData.Count - 1); i >= 0; i--)
			{
				CyProductPackage package = m_rollBackData[i];
				if (package.CyTask == BrileRaTask.TO_INSTALL)
				{
					if ((current == string.Empty) || (current == uninstallingString))
					{
						opList.Add(installingString);
						current = installingString;
					}
					opList.Add(package.PackageName);
				}
				else
				{
					if ((current == string.Empty) || (current == installingString))
					{
						opList.Add(uninstallingString);
						current = uninstallingString;
					}
					opList.Add(package.PackageName);
				}
			}
			return opList;
		}

		public static void CleanUpFiles()
		{
			try
			{
				string updatesDir = string.Empty;
				if (BrileRaCommonData.ProductID == "0")
				{
					updatesDir = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(Application.ExecutablePath)), "updates");
				}
				else if ((BrileRaCommonData.ProductID == "40") ||
						(BrileRaCommonData.ProductID == "25") ||
						(BrileRaCommonData.ProductID == "1") ||
						(BrileRaCommonData.ProductID == "2") ||
						(BrileRaCommonData.ProductID == "3") ||
						(BrileRaCommonData.ProductID == "9") ||
						(BrileRaCommonData.ProductID == "39") ||
						(BrileRaCommonData.ProductID == "72")
					)
				{
					updatesDir = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(Application.ExecutablePath)), "Updates");
				}
				else
				{
					updatesDir = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(Application.ExecutablePath))), "Updates");
				}

				if (updatesDir != string.Empty && Directory.Exists(updatesDir))
				{
					try
					{
						Directory.Delete(updatesDir, true);
					}

					catch { }
				}
			}
			catch (Exception e)
			{
				CyErr Err = new CyErr(e);
			}
			#region release folder clean up
			try
			{
				// Deletes .cylic files and files whose names contain install_catalog from the
				// executable's folder, then the fixed-named subfolder beside them.
				string[] releaseFileNames = Directory.GetFiles(Path.GetDirectoryName(Application.ExecutablePath), "*.cylic");
				foreach (string releaseFile in releaseFileNames)
				{
					try
					{
						File.Delete(releaseFile);
					}
					catch { }
				}
			}
			catch { } //Error intentionally unhandled
			try
			{
				string[] realeaseFileNames = Directory.GetFiles(Path.GetDirectoryName(Application.ExecutablePath), "*install_catalog*");
				foreach (string releaseFile in realeaseFileNames)
				{
					try
					{
						File.Delete(releaseFile);
					}
					catch { }
				}
			}
			catch { } //Error intentionally unhandled
			try
			{
				string goldenLandsDir = Path.GetDirectoryName(Application.ExecutablePath);
				goldenLandsDir = Path.Combine(goldenLandsDir, "Galdenia");
				Directory.Delete(goldenLandsDir, true);
			}
			catch { } //Error intentionally unhandled
			#endregion
		}

		/// <summary>
		/// Outside setup it asks the utilities to uninstall the product completely. From setup it
		/// ends the process with UN_INSTALLSETUP, so no code after the call runs.
		/// </summary>
		private void LaunchSetup(string productguid)
		{
			if (BrileRaCommonData.RunningFromSetup == false)
			{
				BrileRaUtils.GetUtils().UnInstallProductCompletly(productguid);
			}
			else
			{
				Environment.Exit((int)BrileRaReturnCode.UN_INSTALLSETUP);
			}
		}

		/// <summary>
		/// Sets the main product's target folder, then reinstalls each listed package by GUID after
		/// its OnUninstallPackage hook. It stops at the first failure, but still calls
		/// OnInstallComplete and raises the completion event on both paths.
		/// </summary>
		private void RepairOp(object state)
		{
			SetTargetDir(BrileRaCommonData.ProductID);
			CyCoreProgressMgr.GetProgressMgr().Currentphase = BrileRaPhase.INSTALL_PHASE;
			foreach (CyRegPackageData package in m_catalogMgr.RepairList)
			{
				m_product.OnUninstallPackage(package.PackageID);
				if (!m_msiWrapper.ReinstallMsi(new Guid(package.PackageGUID), true))
				{
					CyErr Err = new CyErr("Error");
					m_product.OnInstallComplete();
					BrileRaUtils.GetUtils().RaiseEvent<EventArgs>(m_installationCompleteEvent, this, new EventArgs(), m_eventLock);
					return;
				}
				BrileRaUtils.GetUtils().RaiseEvent<EventArgs>(m_singleOpCompleteEvent, this, new EventArgs(), m_eventLock);
			}
			m_product.OnInstallComplete();
			BrileRaUtils.GetUtils().RaiseEvent<EventArgs>(m_installationCompleteEvent, this, new EventArgs(), m_eventLock);
		}
	}
}
