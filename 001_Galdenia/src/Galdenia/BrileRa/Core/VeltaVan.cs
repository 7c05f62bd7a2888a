/*
 * Runs one session of the BrileRa installer for a single product. The constructor points the
 * working directory at the executable's folder and copies command-line values into the shared
 * BrileRaCommonData. It then builds the prerequisite, settings, catalog and install managers in
 * dependency order. After that it ends the process for non-administrators and rewrites a stored
 * update URL that names install_catalog_v2.xml. A caller next runs SetFirstExecutionMode to pick
 * the starting operation from the command line, the installed package data and the catalog release
 * numbers, and then calls InstallProduct, UninstallProduct or RepairProduct. Those methods
 * subscribe to the install manager and pass its events on through this class's own events, all
 * guarded by one lock, while PerformSilentOp runs the same steps without UI and polls until the
 * completion event arrives.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using Galdenia.BrileRa.InstallationTracker;
using NorleNo.Common.Base.Controls;
using Microsoft.Win32;
using System.Security.Principal;
using System.Runtime.InteropServices;
namespace Galdenia.BrileRa.Core
{
    public class VeltaVan
    {
        /// <summary>
        /// Copied from the command line's SilentMode in IntializeMgrs and only read afterwards
        /// through ExecutionMode.
        /// </summary>
        private BrileRaMode m_executionMode;

        /// <summary>
        /// The settings, catalog and install managers all receive this instance, and ProductDetails
        /// reads through it, so it must be created before any of them.
        /// </summary>
        private CyPrerequisiteMgr m_prequisiteMgr = null;

        private CyCmdLineHandler m_cmdParams = null;

        private BrileRaSettingsMgr m_installedDataMgr = null;

        /// <summary>
        /// SetFirstOperation, CheckForUpdateAvailablityFromSetup and SetFirstExecutionMode
        /// overwrite this directly; only the NextOperation setter also records the previous value
        /// in m_lastOperation.
        /// </summary>
        private BrileRaOperation m_currentOperation;
        private BrileRaOperation m_lastOperation;

        private string m_brileraDownloadDirectory;

        private CyCatalogMgr m_catalogMgr = null;

        private BrileRaMgr m_installMgr = null;

        private string m_productID;

        private bool m_rollbackMode = false;
        /// <summary>
        /// Reset to false in IntializeMgrs and set true only when the running assembly's file
        /// version is below the catalog's MinimumVer.
        /// </summary>
        private bool m_installerUpdateMode = false;

        /// <summary>
        /// True only after SetFirstOperation succeeds inside SetFirstExecutionMode;
        /// CheckForValidOperation ends the process when this is false and packages are installed.
        /// </summary>
        private bool m_catalogInfoAvailable = false;

        /// <summary>
        /// This total and the package count below stay zero until GetOperationList copies them from
        /// the catalog manager.
        /// </summary>
        private ulong m_totalDownloadPackageSize = 0;

        private uint m_noOfPackagesToBeDownloaded = 0;

        /// <summary>
        /// Filled from the catalog manager near the end of SetFirstExecutionMode; null until then
        /// and on every early return there.
        /// </summary>
        private string m_orderCDLink = null;
        /// <summary>
        /// Static, so one flag is shared by every instance; the static completion handler sets it
        /// and PerformSilentOp polls it.
        /// </summary>
        private static bool m_operationDone = false;

        public CyCustomerDataBackpack BackPack
        {
            get
            {
                // Reads through m_installMgr, which exists once the constructor has finished.
                return m_installMgr.BackPack;
            }
        }

        /// <summary>
        /// The four public events below use custom add and remove accessors that change the backing
        /// delegate under m_eventLock, the same lock handed to RaiseEvent when an event is passed
        /// on.
        /// </summary>
        private event EventHandler<EventArgs> m_operationCompleteHandler;
        public event EventHandler<EventArgs> CyOperationCompleteEvent
        {
            add
            {
                lock (m_eventLock)
                {
                    m_operationCompleteHandler += value;
                }
            }
            remove
            {
                lock (m_eventLock)
                {
                    m_operationCompleteHandler -= value;
                }
            }
        }

        /// <summary>
        /// Raised when the install manager raises CyOpCompleteEvent, with the install manager's
        /// sender passed through.
        /// </summary>
        private event EventHandler<EventArgs> m_filedownloadCompleteEvent;
        public event EventHandler<EventArgs> CyInstallDownloadOpCompleteEvent
        {
            add
            {
                lock (m_eventLock)
                {
                    m_filedownloadCompleteEvent += value;
                }
            }
            remove
            {
                lock (m_eventLock)
                {
                    m_filedownloadCompleteEvent -= value;
                }
            }
        }

        private event EventHandler<CyRollbackEventArgs> m_rollbackStarted;
        public event EventHandler<CyRollbackEventArgs> BrileRaRollbackEvent
        {
            add
            {
                lock (m_eventLock)
                {
                    m_rollbackStarted += value;
                }
            }
            remove
            {
                lock (m_eventLock)
                {
                    m_rollbackStarted -= value;
                }
            }
        }

        /// <summary>
        /// Raised from the install manager's CyDownloadOpCompleteEvent, which only InstallProduct
        /// subscribes to; unlike the other three, it is raised with this object as sender.
        /// </summary>
        private event EventHandler<EventArgs> m_downloadCompleteOpEvent;
        public event EventHandler<EventArgs> CyDownloadOpCompleteEvent
        {
            add
            {
                lock (m_eventLock)
                {
                    m_downloadCompleteOpEvent += value;
                }
            }
            remove
            {
                lock (m_eventLock)
                {
                    m_downloadCompleteOpEvent -= value;
                }
            }
        }

        public BrileRaMode ExecutionMode
        {
            get
            {
                return m_executionMode;
            }
        }

        public uint NoOfPackagesToBeDownloaded
        {
            get { return m_noOfPackagesToBeDownloaded; }
        }

        public ulong TotalDownloadPackageSize
        {
            get { return m_totalDownloadPackageSize; }
        }

        public string OrderCDLink
        {
            get { return m_orderCDLink; }
        }

        public BrileRaOperation NextOperation
        {
            get { return m_currentOperation; }
            // Keeps one level of history: the value being replaced moves into m_lastOperation.
            set
            {
                m_lastOperation = m_currentOperation;
                m_currentOperation = value;
            }
        }

        public ICyInstProd ProductDetails
        {
            get
            {
                // Looked up again on each read, keyed by the lower-cased product ID string, e.g.
                // "42" for a productID of 42.
                return m_prequisiteMgr.GetProductDetails(m_productID.ToString().ToLower());
            }
        }

        public CyPrerequisiteMgr PreqManager
        {
            get
            {
                return m_prequisiteMgr;
            }
        }

        public bool UninstallProductMode
        {
            get
            {
                // Comes straight from the parsed command line, so it is fixed for the life of the
                // object.
                return m_cmdParams.UninstallProductMode;
            }
        }

        public CyCustomPageHandler CustomPageDetails
        {
            get { return m_catalogMgr.CustomPageDetails; }
        }

        public bool RollbackMode
        {
            get { return m_rollbackMode; }
            set { m_rollbackMode = value; }
        }

        public bool InstallerUpdateRequired
        {
            get { return m_installerUpdateMode; }
        }

        public bool CatalogInfoAvaialble
        {
            get { return m_catalogInfoAvailable; }
        }


        #region constructor

        /// <summary>
        /// The order matters: managers are built first because the privilege check reads the parsed
        /// command line and the URL rewrite reads ProductDetails.
        /// </summary>
        public VeltaVan(string[] args, int productID)
        {
            //Set the working directory to that of the exe. This allows us to use Directory.Getcurrent for all missing prequisites.
            //When the custom page is to be decided.

            Environment.CurrentDirectory = Path.GetDirectoryName(Application.ExecutablePath);

            // Decimal text of the ID, e.g. 7 becomes "7"; every manager and BrileRaCommonData
            // receive this same string.
            m_productID = Convert.ToString(productID);

            //Parse the command line arguments for processing.
            IntializeMgrs(args);

            // Runs after IntializeMgrs, so when the command line asks for CHECK_FOR_UPDATES that
            // check has already run before privileges are tested.
            VerifyUserCredentials();

            FixWebUpdateUrl();
        }

        object m_eventLock = new object();

        /// <summary>
        /// A non-administrator in silent mode ends the process with exit code 1 and no message;
        /// otherwise a message box is shown first and the exit code is -1.
        /// </summary>
        private void VerifyUserCredentials()
        {
            if (BrileRaUtils.GetUtils().CheckIfAdminUser() == false)
            {
                if (m_cmdParams.SilentMode == BrileRaMode.SILENT)
                {
                    Environment.Exit(1);
                    return;

                }
                MessageBox.Show("You have insufficient privileges to run BrileRa. Please contact you administrator. BrileRa will now exit.", "Error");
                Environment.Exit(-1);
            }
        }

        private void FixWebUpdateUrl()
        {
            try
            {
                // Reads the update URL stored for the product's registry key; a null or empty
                // result leaves the registry untouched.
                string oldurl = CyReghandler.GetCyReghandler().GetUpdateUrl(ProductDetails.RegistryKey);
                if ((oldurl != null) && (oldurl != string.Empty))
                {
                    if (oldurl.Contains("install_catalog_v2.xml"))
                    {
                        // Overwrites the stored URL with the update mirror from the command line,
                        // which may be empty at this point, because SetParameters only copies the
                        // registry value into it when it started out empty.
                        CyReghandler.GetCyReghandler().WriteUpdateUrl(ProductDetails.RegistryKey, BrileRaCommonData.UpdateMirror);
                    }
                }
            }
            catch (Exception err)
            {
                // The CyErr is built from the exception and then dropped, so construction carries
                // on.
                new CyErr(err);
            }
        }


        public void SendFinishStatus()
        {
            m_installMgr.SendFinishStatus();
        }

        /// <summary>
        /// BrileRaCommonData must be filled before the managers are built, and m_prequisiteMgr
        /// must exist before ProductDetails is read for the settings manager and SetParameters.
        /// </summary>
        private void IntializeMgrs(string[] args)
        {
            m_installerUpdateMode = false;
            //Parse command line arguments.
            m_cmdParams = new CyCmdLineHandler(args, m_productID);
            // These shared values must be set before the managers below are constructed.
            BrileRaCommonData.ProductID = m_productID;
            BrileRaCommonData.CurrentMirror = m_cmdParams.CurrentMirror;
            BrileRaCommonData.UpdateMirror = m_cmdParams.WebUpdateURL;
            //Initialize prequisite mgr.
            m_prequisiteMgr = new CyPrerequisiteMgr(m_productID);

            //Initialize installed data mgr
            m_installedDataMgr = new BrileRaSettingsMgr(ProductDetails.ProductGuid.ToString(), m_productID.ToString(), m_prequisiteMgr);

            if (BrileRaCommonData.RunningFromSetup)
            {
                UpdateAddRemoveToFixVersionAndReleaseName();
            }

            //Create suitaple folders for downloads.
            m_brileraDownloadDirectory = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

            //Initialize catalog mgr.
            m_catalogMgr = new CyCatalogMgr(m_cmdParams.CurrentMirror, m_productID.ToString(), m_prequisiteMgr, m_installedDataMgr);

            //Initialize Installation mgr
            m_installMgr = new BrileRaMgr(m_productID, m_catalogMgr, m_installedDataMgr, m_prequisiteMgr, false);

            m_executionMode = m_cmdParams.SilentMode;

            // Runs after BrileRaCommonData is filled from the command line, because it only acts
            // when the update mirror is still empty.
            SetParameters();

            try
            {
                // A CHECK_FOR_UPDATES run already performs the silent check during construction;
                // SetFirstExecutionMode repeats it if it is called later. Any exception is wrapped
                // in CyErr and dropped.
                if (m_cmdParams.Operation == BrileRaOperation.CHECK_FOR_UPDATES)
                {
                    CyLiveUpdateHandler handler = new CyLiveUpdateHandler(m_cmdParams.CommandLineParameters);
                    CheckSilentlyForUpdate(handler);
                }
            }
            catch (Exception err)
            {
                new CyErr(err);
            }
        }

        /// <summary>
        /// This updates the Addremove entry to include the display name and version.
        /// </summary>
        private void UpdateAddRemoveToFixVersionAndReleaseName()
        {
            // Any exception, including one from missing settings, is swallowed, so the Add/Remove
            // entry is simply left as it was.
            try
            {
                BrileRaSettings installedDataSettings = m_installedDataMgr.GetMainProdSettings();
                string prodname = installedDataSettings.DisplayName;
                string version = string.Empty;

                Dictionary<string, string> allfields = new Dictionary<string, string>();
                allfields.Add("displayname", installedDataSettings.DisplayName);
               
                List<CyRegPackageData> allpackages = installedDataSettings.GetAllPackageData();
                foreach (CyRegPackageData packageData in allpackages)
                {
                    // Package "0" supplies the version; the break stops at the first match, so a
                    // second "0" entry cannot make Dictionary.Add throw on a duplicate key.
                    if (packageData.PackageID == "0")
                    {
                        allfields.Add("displayversion", packageData.Version);
                        break;
                    }
                }

                {
                    // The entry is located by the product GUID, and only the fields collected
                    // above are passed.
                    CyAddRemoveItemsHandler installRemoveItems = new CyAddRemoveItemsHandler(allfields, ProductDetails.ProductGuid.ToString());
                    installRemoveItems.UpdateAddRemove();
                }

            }
            catch
            {
            }
        }
        #endregion

        /// <summary>
        /// Only an empty UpdateMirror triggers the registry fallback; the update mirror, the
        /// product's WebUpdateUrl and a current mirror not given on the command line then take the
        /// stored value, which may itself be null or empty.
        /// </summary>
        private void SetParameters()
        {
            if (BrileRaCommonData.UpdateMirror == string.Empty)
            {
                BrileRaCommonData.UpdateMirror = CyReghandler.GetCyReghandler().GetUpdateUrl(ProductDetails.RegistryKey);
                // A mirror given on the command line wins; the stored URL fills it only when it is
                // null or empty.
                if (string.IsNullOrEmpty(BrileRaCommonData.CurrentMirror))
                    BrileRaCommonData.CurrentMirror = BrileRaCommonData.UpdateMirror;
                ProductDetails.WebUpdateUrl = BrileRaCommonData.UpdateMirror;
            }
        }

        /// <summary>
        /// For any operation other than CHECK_FOR_UPDATES, this picks the first operation, fetches
        /// catalog data and refreshes prerequisites. It returns an error only when the catalog
        /// fetch fails and either nothing is installed or a product update was forced. Example: an
        /// installed product with three packages and no network ends in MAINTAINACE_MODE and
        /// returns Ok.
        /// </summary>
        public CyErr SetFirstExecutionMode()
        {
            if (m_cmdParams.Operation != BrileRaOperation.CHECK_FOR_UPDATES)
            {

                // Set before the attempt and cleared on failure, so the flag reflects the result
                // of the catalog fetch.
                m_catalogInfoAvailable = true;
                CyErr err = SetFirstOperation();
                if (err.IsNotOk)
                {
                    m_catalogInfoAvailable = false;
                    if ((m_installedDataMgr.GetMainProdSettings().GetAllPackageData().Count == 0) || (m_currentOperation == BrileRaOperation.PRODUCT_UPDATE_MODE))
                    {
                        return err;
                    }
                    m_currentOperation = BrileRaOperation.MAINTAINACE_MODE;
                    return CyErr.Ok;
                }

                //If for updator case no need for these things
                if ((m_currentOperation == BrileRaOperation.PRODUCT_UNINSTALL) && BrileRaCommonData.RunningFromSetup)
                {
                    return CyErr.Ok;
                }

                // This may replace the operation chosen by SetFirstOperation, e.g. with
                // FIRST_INSTALL_MODE or UPDATE_MAITAINANCE_MODE.
                CheckForUpdateAvailablityFromSetup();

                // The order is needed: requirements come from the catalog first, prerequisites are
                // re-evaluated next, and the product's prerequisite info in the catalog is updated
                // last, before OrderCDLink is read.
                m_prequisiteMgr.UpdatePreqReq(m_catalogMgr);
                m_prequisiteMgr.UpdatePrerequisites();
                m_catalogMgr.UpdateProductPreqInfo();
                m_orderCDLink = m_catalogMgr.OrderCDLink;

                //No update available from setup.
                if ((m_currentOperation == BrileRaOperation.FIRST_INSTALL_MODE) && (m_installedDataMgr.GetMainProdSettings().GetAllPackageData().Count > 0) && (!BrileRaCommonData.RunningFromSetup))
                {
                    m_currentOperation = BrileRaOperation.MAINTAINACE_MODE;
                }
            }
            else
            {
                // In this branch the catalog flag stays false and the method always returns Ok;
                // results go out only through the handler's Write calls.
                CyLiveUpdateHandler handler = new CyLiveUpdateHandler(m_cmdParams.CommandLineParameters);
                CheckSilentlyForUpdate(handler);
            }
            return CyErr.Ok;
        }

        /// <summary>
        /// Downloads the catalog file named by the last segment of the update mirror URL, parses it
        /// from the URL's folder, and reports through the handler. Example: an installed ReleaseID
        /// of 5 and a latest release of 6 writes "name:notes" and flags the new product list true.
        /// </summary>
        private void CheckSilentlyForUpdate(CyLiveUpdateHandler handle)
        {
            // Reset so the file passed to the parser by bare name is resolved against the
            // executable's folder.
            Environment.CurrentDirectory = Path.GetDirectoryName(Application.ExecutablePath);
            string url = BrileRaCommonData.UpdateMirror;
            string filename;
            if (url == null || url == string.Empty)
            {
                handle.WriteError("The installer is unable to find the update server path. Please repair the current installation to fix the problem.");
            }

            filename = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath),
                        Path.GetFileName(url));
            CyErr err = CyDownload.GetDownloader().DownloadFile(url, null,
                                                   Path.GetFileName(url),
                                                   false);
            if (err == CyErr.Ok)
            {
                // The folder part of the URL goes through BrileRaUtils before the Uri is built,
                // and the parser resolves the file name against it.
                string moduleUri = Path.GetDirectoryName(url);

                moduleUri = BrileRaUtils.FixUri(moduleUri);
                Uri module = new Uri(moduleUri);

                CyCatalogParser_v1 m_catalogParser = new CyCatalogParser_v1(module);

                CyCatalogData m_catalogDetails = m_catalogParser.ParseFile(Path.GetFileName(url));

                if (m_catalogDetails.HasParsingError == true)
                {
                    handle.WriteError("Unable to get updates from update server. Please check for network connections / Contact Galdenia Support.");

                }
                else
                {
                    // An installer older than the catalog's MinimumVer reports the latest release,
                    // the same as a newer product release does.
                    if (BrileRaUtils.GetUtils().AssemblyFileVersion < m_catalogDetails.MinimumVer)
                    {
                        string relname = m_catalogDetails.GetLatestRelease().ReleaseName;
                        string relnotes = m_catalogDetails.GetLatestRelease().ReleaseNotes;
                        handle.WriteUpdate(relname + ":" + relnotes);
                        handle.WriteNewProductData(m_catalogDetails.NewProductList, true);
                    }
                    else
                    {
                        if (m_installedDataMgr.GetMainProdSettings().ReleaseID < m_catalogDetails.GetLatestRelease().ReleaseID)
                        {
                            string relname = m_catalogDetails.GetLatestRelease().ReleaseName;
                            string relnotes = m_catalogDetails.GetLatestRelease().ReleaseNotes;
                            handle.WriteUpdate(relname + ":" + relnotes);
                            handle.WriteNewProductData(m_catalogDetails.NewProductList, true);
                        }
                        else
                        {
                            // With nothing newer, the new product list is still written, flagged
                            // false.
                            handle.WriteNewProductData(m_catalogDetails.NewProductList, false);
                        }
                    }
                }
            }
            else
            {
                // Both a failed download and a parse error produce the same message for the
                // caller.
                handle.WriteError("Unable to get updates from update server. Please check for network connections / Contact Galdenia Support.");
            }

        }

        /// <summary>
        /// Rules are tried in order: uninstall mode, a forced update, no usable mirror, then a
        /// catalog fetch. Only the last two rules can return a failure from the catalog manager;
        /// the mirror rule returns Ok without any network access.
        /// </summary>
        private CyErr SetFirstOperation()
        {
            // Clears the operation history, so NextOperation's first use records this start value.
            m_lastOperation = BrileRaOperation._ZZZ_;

            if (UninstallProductMode)
            {
                m_currentOperation = BrileRaOperation.PRODUCT_UNINSTALL;
                return CyErr.Ok;
            }

            //Force update operation.
            if (m_cmdParams.Operation == BrileRaOperation.PRODUCT_UPDATE_MODE)
            {
                m_currentOperation = BrileRaOperation.PRODUCT_UPDATE_MODE;
                return m_catalogMgr.UpdateCatalogInformation();
            }

            //Webupdate url is null in case of windows user.
            if ((BrileRaCommonData.CurrentMirror == null) || (BrileRaCommonData.UpdateMirror == string.Empty))
            {
                m_currentOperation = BrileRaOperation.MAINTAINACE_MODE;
                return CyErr.Ok;
            }


            if (CheckIfFile() == true)
            {
                return m_catalogMgr.UpdateCatalogInformation();
            }
            return m_catalogMgr.UpdateCatalogInformation();
        }



        /// <summary>
        /// True only when CurrentMirror names an existing local file; exceptions are wrapped and
        /// the result is false.
        /// </summary>
        private bool CheckIfFile()
        {
            try
            {
                if (File.Exists(BrileRaCommonData.CurrentMirror) == true)
                {
                    return true;
                }
            }
            catch (Exception err)
            {
                new CyErr(err);
            }
            return false;
        }


        /// <summary>
        /// Refines m_currentOperation from installed data and the main catalog. Example: installed
        /// release 3, catalog latest 4 and no forced update gives UPDATE_MAITAINANCE_MODE; with a
        /// null catalog the operation is left unchanged.
        /// </summary>
        private void CheckForUpdateAvailablityFromSetup()
        {
            //If basic product is not installed.
            if (m_installedDataMgr.GetMainProdSettings().DisplayName == null)
            {
                m_currentOperation = BrileRaOperation.FIRST_INSTALL_MODE;
                return;
            }

            //If user has selected a specific operation. No need to check for update from setup.
            if (m_currentOperation == BrileRaOperation.MAINTAINACE_MODE)
            {
                return;
            }

            //check if catalog information was succesfully obtained.


            if (m_catalogMgr.GetMainProductCatalog() != null)
            {
                //Check if an installer update is required.
                if (BrileRaUtils.GetUtils().AssemblyFileVersion < m_catalogMgr.GetMainProductCatalog().MinimumVer)
                {
                    m_installerUpdateMode = true;
                    // A forced product update keeps its mode but still sets the installer-update
                    // flag.
                    if (m_currentOperation != BrileRaOperation.PRODUCT_UPDATE_MODE)
                    {
                        m_currentOperation = BrileRaOperation.INSTALLER_MANDATORY_UPDATE;
                    }
                    return;
                }

                //Check if a product specific update is required

                if (m_installedDataMgr.GetMainProdSettings().ReleaseID < m_catalogMgr.GetMainProductCatalog().GetLatestRelease().ReleaseID)
                {
                    if (m_currentOperation != BrileRaOperation.PRODUCT_UPDATE_MODE)
                    {
                        m_currentOperation = BrileRaOperation.UPDATE_MAITAINANCE_MODE;
                        return;
                    }
                    else
                    {
                        return;
                    }
                }
                else //No product update required.
                {
                    // With no newer release, maintenance is chosen only if packages are recorded;
                    // otherwise the earlier choice stays.
                    if (m_installedDataMgr.GetMainProdSettings().GetAllPackageData().Count != 0)
                    {
                        m_currentOperation = BrileRaOperation.MAINTAINACE_MODE;
                        return;
                    }
                }
            }
        }

        public CyErr SetInstallationType(CyInstallationType type)
        {
            // The mode goes to the catalog manager; the result is always Ok.
            m_catalogMgr.SetInstallationMode(type);
            return CyErr.Ok;
        }

        /// <summary>
        /// Gets the licences relevant to the current operation
        /// </summary>
        /// <param name="license"></param>
        /// <returns></returns>
        public CyErr GetRelevantLicenses(out List<string> license)
        {
            return m_catalogMgr.GetRelevantLicense(out license);
        }

        public CyErr GetCustomPageNodes(out List<CyTreeListViewNode> nodes, out List<CyRelease> releaseNames)
        {
            // Always returns Ok, whatever the catalog manager yields.
            m_catalogMgr.GetCustomPageDetails(out nodes, out releaseNames);
            return CyErr.Ok;
        }

        public CyErr GetOperationList(out List<string> operations)
        {
            operations = null;
            //Generate operation List.
            operations = m_installMgr.GetOperationList();
            // The totals are copied on every call right after the list is built, even when the
            // list comes back null.
            m_totalDownloadPackageSize = m_catalogMgr.TotalDownloadPackageSize;
            m_noOfPackagesToBeDownloaded = m_catalogMgr.NoOfPackagesToBeDownloaded;
            if (operations == null)
            {
                return new CyErr("Install is unable to compute the Operation List");
            }
            return CyErr.Ok;
        }

        /// <summary>
        /// Each call adds another set of subscriptions, so calling it twice makes every passed-on
        /// event fire twice. Returns the install manager's result.
        /// </summary>
        public CyErr InstallProduct()
        {
            m_installMgr.CyInstallationCompleteEvent += new EventHandler<EventArgs>(m_installMgr_CyInstallationCompleteEvent);
            m_installMgr.CyOpCompleteEvent += new EventHandler<EventArgs>(m_installMgr_CyOpCompleteEvent);
            m_installMgr.CyRollbackEvent += new EventHandler<CyRollbackEventArgs>(m_installMgr_CyRollbackEvent);
            m_installMgr.CyDownloadOpCompleteEvent += new EventHandler<EventArgs>(m_installMgr_CyDownloadOpCompleteEvent);

            return m_installMgr.Install();
        }

        void m_installMgr_CyDownloadOpCompleteEvent(object sender, EventArgs e)
        {
            BrileRaUtils.GetUtils().RaiseEvent<EventArgs>(m_downloadCompleteOpEvent, this, e, m_eventLock);
        }

        void m_installMgr_CyRollbackEvent(object sender, CyRollbackEventArgs e)
        {
            BrileRaUtils.GetUtils().RaiseEvent<CyRollbackEventArgs>(m_rollbackStarted, sender, e, m_eventLock);
        }

        void m_installMgr_CyOpCompleteEvent(object sender, EventArgs e)
        {
            BrileRaUtils.GetUtils().RaiseEvent<EventArgs>(m_filedownloadCompleteEvent, sender, e, m_eventLock);
        }

        void m_installMgr_CyInstallationCompleteEvent(object sender, EventArgs e)
        {
            BrileRaUtils.GetUtils().RaiseEvent<EventArgs>(m_operationCompleteHandler, sender, e, m_eventLock);
        }

        /// <summary>
        /// No download subscription here, and the method returns Ok regardless of how Uninstall
        /// ends.
        /// </summary>
        public CyErr UninstallProduct()
        {
            m_installMgr.CyInstallationCompleteEvent += new EventHandler<EventArgs>(m_installMgr_CyInstallationCompleteEvent);
            m_installMgr.CyOpCompleteEvent += new EventHandler<EventArgs>(m_installMgr_CyOpCompleteEvent);
            m_installMgr.CyRollbackEvent += new EventHandler<CyRollbackEventArgs>(m_installMgr_CyRollbackEvent);
            m_installMgr.Uninstall();
            return CyErr.Ok;
        }

        /// <summary>
        /// Only completion and op-complete are passed on; rollback is not subscribed for repair.
        /// </summary>
        public CyErr RepairProduct()
        {
            m_installMgr.CyInstallationCompleteEvent += new EventHandler<EventArgs>(m_installMgr_CyInstallationCompleteEvent);
            m_installMgr.CyOpCompleteEvent += new EventHandler<EventArgs>(m_installMgr_CyOpCompleteEvent);
            m_installMgr.RepairInstallation();
            return CyErr.Ok;
        }

        /// <summary>
        /// Subscribes first so a completion raised during the work still sets the flag. TYPICAL and
        /// COMPLETE run full mode selection and install, REMOVE goes straight to uninstall, INFO
        /// prints the major version, and any other type finishes at once. Step results are ignored
        /// and the return value is always 0.
        /// </summary>
        public int PerformSilentOp()
        {
            m_operationDone = false;
            CyOperationCompleteEvent += new EventHandler<EventArgs>(core_CyOperationCompleteEvent);
            if ((m_cmdParams.SilentOpType == CyInstallationType.TYPICAL) ||
                (m_cmdParams.SilentOpType == CyInstallationType.COMPLETE))
            {
                SetFirstExecutionMode();
                SetInstallationType(m_cmdParams.SilentOpType);
                InstallProduct();
            }
            else if (m_cmdParams.SilentOpType == CyInstallationType.REMOVE)
            {
                SetInstallationType(m_cmdParams.SilentOpType);
                UninstallProduct();
            }
            else if (m_cmdParams.SilentOpType == CyInstallationType.INFO)
            {
                System.Console.WriteLine(ProductDetails.ProductMajorVersion);
                m_operationDone = true;
            }
            else
            {
                m_operationDone = true;
            }
            // Polls once a second; the loop ends only when the completion handler sets the shared
            // flag.
            while (m_operationDone == false)
            {
                System.Threading.Thread.Sleep(1000);
            }
             return 0;
        }

        /// <summary>
        /// Static because it only touches the static flag.
        /// </summary>
        static void core_CyOperationCompleteEvent(object sender, EventArgs e)
        {
            m_operationDone = true;
        }

        public void CleanUp()
        {
            try
            {
                // Files are removed only when no package data is recorded for the main product;
                // any error is wrapped and dropped.
                if (m_installedDataMgr.GetMainProdSettings().GetAllPackageData().Count == 0)
                {
                    BrileRaMgr.CleanUpFiles();
                }
            }
            catch (Exception err)
            {
                new CyErr(err);
            }
        }

        /// <summary>
        /// Ends the process only when setup is not the caller, or when packages are installed but
        /// catalog info was unavailable. Every other case returns, including a catalog that shows
        /// no newer release or that throws while being compared.
        /// </summary>
        public void CheckForValidOperation()
        {
            //In these cases the tool will not be run through setup or will be run from setupbootstrapper.
            if (!BrileRaCommonData.RunningFromSetup)
            {
                ExitInstaller();
                return;
            }

            //In these cases we cannot perform actual verification as the packages will never be installed.
            //So blindly run the uninstaller
            if (UninstallProductMode)
            {
                return;
            }

            if (m_installedDataMgr != null)
            {
                if (m_installedDataMgr.GetMainProdSettings() != null)
                {
                    if (m_installedDataMgr.GetMainProdSettings().GetAllPackageData().Count == 0)
                    {
                        return;
                    }
                    
                    if (m_catalogInfoAvailable)
                    {
                        try
                        {
                            if (m_catalogMgr.GetMainProductCatalog().GetLatestRelease().ReleaseID > m_installedDataMgr.GetMainProdSettings().ReleaseID)
                            {
                                return;
                            }
                        }
                        catch
                        {
                        }
                    }
                    else
                    {
                        ExitInstaller();
                    }
                }
            }
        }

        public bool CheckForPDFReader()
        {
            RegistryKey key =  null;
            string defaultkey = string.Empty;
            BrileRaUtils utils = BrileRaUtils.GetUtils();
            String pdfKey = @"SOFTWARE\Classes\.pdf";
            
            try
            {
                // The result depends only on whether the .pdf class key exists under HKLM; a
                // registry error yields false.
                key = Registry.LocalMachine.OpenSubKey(pdfKey);
                if (key != null)
                {
                    return true;
                }
                return false;
            }
            catch (Exception err)
            {
                new CyErr(err.Message);
            }
            return false;
        }

        public bool CheckForExcelViewer()
        {
            RegistryKey key = null;
            RegistryKey key2 = null;
            string defaultkey = string.Empty;
            BrileRaUtils utils = BrileRaUtils.GetUtils();
            String excelKey = @"SOFTWARE\Classes\.xls";
            string excelKey2 = @"SOFTWARE\Classes\.xlsx";
            try
            {
                key = Registry.LocalMachine.OpenSubKey(excelKey);
                key2 = Registry.LocalMachine.OpenSubKey(excelKey2);
                // Both .xls and .xlsx class keys must exist; either one alone gives false.
                if ((key != null) && (key2 != null))
                {
                    return true;
                }
                return false;
            }
            catch (Exception err)
            {
                new CyErr(err.Message);
            }
            return false;
        }


        private void ExitInstaller()
        {
            // A "-check" run exits with code 0 at once, without showing the message.
            if (m_cmdParams.CommandLineParameters.ContainsKey("-check"))
            {
                Environment.Exit(0);
                return;
            }

            ShowMessage showMessage = new ShowMessage(DisplayError);
            // The delegate runs DisplayError asynchronously, and this thread waits in 10 ms steps
            // until the user has closed the box before exiting with code 0.
            showMessage.BeginInvoke("Please use Add/Remove products in control panel to uninstall the product", null, null);
            while (!m_messageDisplayed)
            {
                Thread.Sleep(10);
            }
            Environment.Exit(0);
        }

        /// <summary>
        /// Set only by DisplayError after MessageBox.Show returns; ExitInstaller polls it.
        /// </summary>
        private bool m_messageDisplayed = false;
        public delegate void ShowMessage(string message);
        private void DisplayError(string message)
        {
            System.Windows.Forms.MessageBox.Show(message, "Error", System.Windows.Forms.MessageBoxButtons.OK);
            m_messageDisplayed = true;
        }
    }
}
