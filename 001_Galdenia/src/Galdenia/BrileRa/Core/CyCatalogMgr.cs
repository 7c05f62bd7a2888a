/*
 * Downloads product catalog XML files from the current mirror and from each prerequisite's mirror,
 * and parses them into a dictionary keyed by the product id that the catalog's GUID maps to. It
 * then turns that dictionary into an install, uninstall or repair plan for the chosen installation
 * mode. Control runs UpdateCatalogInformation → HandleCatalogDownload → HandleFileDownload →
 * ParseCatalog, and SetInstallationMode then rebuilds the operation dictionary, the download
 * dictionary, the display strings and the license list from the parsed catalogs. Install-type
 * modes index m_catalogInformation[m_productID] directly, so catalogs must be parsed before
 * SetInstallationMode is called for them. When downloads run asynchronously, the download-complete
 * handler drains the queues and raises CyOperationCompleteEvent once nothing is left to fetch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using NorleNo.Common.Base.Controls;
namespace Galdenia.BrileRa.Core
{
    /// <summary>
    /// Holds all catalog and planning state for one main product id. SetInstallationMode replaces
    /// the lists exposed by the properties with new instances rather than clearing them, so any
    /// reference obtained before a mode change keeps pointing at the old contents.
    /// </summary>
    public class CyCatalogMgr
    {
        /// <summary>
        /// Catalog URLs still waiting to be fetched. HandleCatalogDownload and
        /// DownloadPrerequisiteCatalog clear and refill it, and HandleFileDownload drains it in
        /// FIFO order.
        /// </summary>
        Queue<string> m_downloadQueue;
        /// <summary>
        /// URLs whose download call returned OK, in download order. Either HandleFileDownload or
        /// the completion handler dequeues and parses them.
        /// </summary>
        Queue<string> m_parseQueue;
        private string m_mirrorLocation;

        /// <summary>
        /// Parsed catalogs keyed by the product id that m_preqMgr returns for the catalog's GUID,
        /// not by the id taken from the file name. ParseCatalog swallows a duplicate Add, so the
        /// first catalog parsed for an id is the one kept.
        /// </summary>
        Dictionary<string, CyCatalogData> m_catalogInformation;

        /// <summary>
        /// Guards only subscribing and unsubscribing to the completion event; raising the event
        /// reads the delegate field without taking this lock.
        /// </summary>
        private readonly object m_eventLock = new object();
        CyPrerequisiteMgr m_preqMgr;
        string m_productID;
        CyInstallationType m_type;
        CyCustomPageHandler m_customPageDetails;
        BrileRaSettingsMgr m_installerSettingsMgr;
        List<CyRegPackageData> m_uninstallList;
        List<CyRegPackageData> m_uninstallSeq;
        /// <summary>
        /// One BrileRaProductTask per product id. The main product is stored under m_productID, and
        /// each prerequisite under its own catalog key.
        /// </summary>
        Dictionary<string, BrileRaProductTask> m_operationList;
        /// <summary>
        /// Flat sequence shown to the user: a heading string such as "Downloading", "Installing" or
        /// "Uninstalling" is followed by the item names that belong to it.
        /// </summary>
        List<string> m_displayOpList;
        List<PackageVersion> m_installList;
        /// <summary>
        /// License URLs, one per distinct license name. The field stays null until ComputeLicense
        /// or GetRelevantLicense first runs.
        /// </summary>
        List<string> m_licneseList;
        List<CyRegPackageData> m_repairList;
        /// <summary>
        /// Maps each download URL to the id of the product that owns it. Dictionary.Add throws if
        /// the same URL is scheduled twice.
        /// </summary>
        Dictionary<string, string> m_downloadItemProdIdDict;
        bool m_catalogInfoAvailable;
        /// <summary>
        /// Reset to zero by GetInstallationList, then increased by VersionSize for every package
        /// that is scheduled for download.
        /// </summary>
        ulong m_totalPackageDownloadSize;
        uint m_noOfPackagesToBeDonwloaded;

        private event EventHandler<EventArgs> m_operationCompleteHandler;
        /// <summary>
        /// Subscription goes through m_eventLock. The event is raised from the download-complete
        /// handler after every queued catalog has been fetched and parsed.
        /// </summary>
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

        public Dictionary<string, CyCatalogData> ProductCatalogDict
        {
            get
            {
                return m_catalogInformation;
            }
        }

        public uint NoOfPackagesToBeDownloaded
        {
            get
            {
                return m_noOfPackagesToBeDonwloaded;
            }
            set
            {
                m_noOfPackagesToBeDonwloaded = value;
            }
        }

        public ulong TotalDownloadPackageSize
        {
            get
            {
                return m_totalPackageDownloadSize;
            }
            set
            {
                m_totalPackageDownloadSize = value;
            }
        }

        /// <summary>
        /// Returns an empty string when the main product's catalog has not been parsed yet;
        /// GetMainProductCatalog is evaluated twice for a single read.
        /// </summary>
        public string OrderCDLink
        {
            get
            {
                if (this.GetMainProductCatalog()!=null)
                {
                    return this.GetMainProductCatalog().OrderCDLink;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets or sets Products operation list.
        /// </summary>
        public List<string> OperationList
        {
            get
            {
                return m_displayOpList;
            }
            set
            {
                m_displayOpList = value;
            }
        }

        public Dictionary<string, string> DownloadList
        {
            get
            {
                return m_downloadItemProdIdDict;
            }
            set
            {
                m_downloadItemProdIdDict = value;
            }
        }

        public Dictionary<string, BrileRaProductTask> InstallOperation
        {
            get
            {
                return m_operationList;
            }
            set
            {
                m_operationList = value;
            }
        }

        public CyInstallationType InstallationType
        {
            get
            {
                return m_type;
            }
        }

        public List<CyRegPackageData> UninstallList
        {
            get
            {
                return m_uninstallList;
            }
        }

        public List<CyRegPackageData> RepairList
        {
            get
            {
                return m_repairList;
            }
        }

        public CyCustomPageHandler CustomPageDetails
        {
            get
            {
                return m_customPageDetails;
            }
        }

        public bool CatalogInfoAvailable
        {
            get
            {
                return m_catalogInfoAvailable;
            }
        }

        /// <summary>
        /// Only stores its arguments and allocates empty containers, so no download happens here.
        /// m_repairList, m_licneseList and m_customPageDetails stay null until the matching mode or
        /// call fills them.
        /// </summary>
        public CyCatalogMgr(string mirrorLocation, string productId, CyPrerequisiteMgr preqMgr, BrileRaSettingsMgr settingsMgr)
        {
            m_mirrorLocation = mirrorLocation;
            m_preqMgr = preqMgr;
            m_productID = productId;
            m_installerSettingsMgr = settingsMgr;
            m_downloadQueue = new Queue<string>();
            m_parseQueue = new Queue<string>();
            m_catalogInformation = new Dictionary<string, CyCatalogData>();
            m_type = CyInstallationType._ZZZ_;
            m_uninstallList = new List<CyRegPackageData>();
            m_installList = new List<PackageVersion>();
            m_catalogInfoAvailable = false;
            m_displayOpList = new List<string>();
            m_operationList = new Dictionary<string, BrileRaProductTask>();
            m_downloadItemProdIdDict = new Dictionary<string, string>();
            m_totalPackageDownloadSize = 0;
            m_noOfPackagesToBeDonwloaded = 0;
        }

        /// <summary>
        /// Connect to the available mirror and downloada and parse catalog of the
        /// given product id.
        /// </summary>
        /// <returns></returns>
        public CyErr UpdateCatalogInformation()
        {
            return HandleCatalogDownload();
        }

        /// <summary>
        /// Clears the queue so that only sourceLocation is fetched, and passes false for the sync
        /// flag of the downloader.
        /// </summary>
        public CyErr DownloadPrerequisiteCatalog(string sourceLocation, string destlocation)
        {
            m_downloadQueue.Clear();
            m_downloadQueue.Enqueue(sourceLocation);
            return this.HandleFileDownload(false);
        }

        /// <summary>
        /// get the main product catalog
        /// </summary>
        /// <returns>main product catalog</returns>
        public CyCatalogData GetMainProductCatalog()
        {
            // A KeyNotFoundException for a missing main catalog is caught and wrapped in a CyErr,
            // and the method returns null instead of throwing.
            CyCatalogData myData = null;
            try
            {
                myData = m_catalogInformation[m_productID];
            }
            catch (Exception catalogError)
            {
                CyErr myJob = new CyErr(catalogError);
            }
            return myData;
        }

        /// <summary>
        /// Get the product catalog of the product id.
        /// </summary>
        /// <param name="productID">product id whose catalog is query.</param>
        /// <returns></returns>
        public CyCatalogData GetProductCatalog(string productID)
        {
            CyCatalogData myData = null;
            try
            {
                myData = m_catalogInformation[productID];
            }
            catch (Exception catalogError)
            {
                CyErr myJob = new CyErr(catalogError);
            }
            return myData;
        }

        /// <summary>
        /// Get the product catalog of the product id
        /// </summary>
        /// <param name="productID">prodcut id of whose catalog is quried</param>
        /// <returns>CyCatalogData object</returns>
        public CyCatalogData GetPrerequisiteCatalog(string productID)
        {
            // Unlike GetProductCatalog, this has no catch, so an unknown id throws
            // KeyNotFoundException to the caller.
            return m_catalogInformation[productID];
        }

        public List<PackageVersion> GetInstallationPackages()
        {
            return m_installList;
        }

        /// <summary>
        /// Walks every product task and, for each package marked TO_INSTALL, looks up that package
        /// in the owning product's catalog to collect its license URLs. Only the first license of
        /// each name is kept; for example, two packages that both carry a license named "EULA" give
        /// one URL. The catch sits per product, so an error skips only the rest of that product's
        /// packages.
        /// </summary>
        private void ComputeLicense()
        {
            // The list is recreated on every call, so licenses from a previous mode do not carry
            // over.
            m_licneseList = new List<string>();
            List<License> myListLic = new List<License>();
            List<string> myListLicName = new List<string>();
            foreach (KeyValuePair<string, BrileRaProductTask> item in m_operationList)
            {
                try
                {
                    foreach (CyProductPackage myProdPack in item.Value.GetProductTask())
                    {
                        if (myProdPack.CyTask == BrileRaTask.TO_INSTALL)
                        {
                            // Indexing throws when the task's product id has no parsed catalog;
                            // the per-product catch below handles it.
                            Package myPack = m_catalogInformation[item.Key].GetPackageByID(myProdPack.PackageID);
                            if (myPack != null)
                            {
                                foreach (License myLicense in myPack.Licenses)
                                {
                                    if (!myListLicName.Contains(myLicense.Name) && myLicense != null)
                                    {
                                        myListLic.Add(myLicense);
                                        myListLicName.Add(myLicense.Name);
                                        m_licneseList.Add(myLicense.Url.ToString());
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception myE)
                {
                    CyErr myJob = new CyErr(myE);
                }
            }
        }

        /// <summary>
        /// Replaces the display list, the operation dictionary, the download dictionary, the
        /// uninstall list and the install list. It does not touch m_repairList, m_licneseList or
        /// the download totals. The method returns CyErr.Ok whatever the list builders return.
        /// </summary>
        public CyErr SetInstallationMode(CyInstallationType type)
        {
            this.m_displayOpList = new List<string>();
            this.m_operationList = new Dictionary<string, BrileRaProductTask>();
            this.m_downloadItemProdIdDict = new Dictionary<string, string>();
            this.m_uninstallList = new List<CyRegPackageData>();
            this.m_installList = new List<PackageVersion>();

            m_type = type;
            switch (m_type)
            {
                // TYPICAL and COMPLETE take the same calls here; GetInstallationList reads m_type
                // itself to choose between typical packages and all packages.
                case CyInstallationType.TYPICAL:
                    GetInstallationList();
                    ComputeLicense();
                    break;
                case CyInstallationType.COMPLETE:
                    GetInstallationList();
                    ComputeLicense();
                    break;
                case CyInstallationType.CUSTOM:
                    // Catalogs are downloaded synchronously only when none are present.
                    // ComputeLicense runs after the handler is built and reads m_operationList,
                    // which was reset at the top of this method.
                    if (m_catalogInformation == null || m_catalogInformation.Count == 0)
                    {
                        HandleCatalogDownload();
                    }
                    m_customPageDetails = new CyCustomPageHandler(this, m_installerSettingsMgr,m_preqMgr);
                    ComputeLicense();
                    break;
                // Repair and remove plans only read installed registry data, so no license list is
                // computed for them.
                case CyInstallationType.REPAIR:
                    GetRepairList();
                    break;
                case CyInstallationType.REMOVE:
                    GetUninstallationList();
                    break;
                // UPDATE is not TYPICAL, so GetInstallationList schedules every package version of
                // the latest release.
                case CyInstallationType.UPDATE:
                    GetInstallationList();
                    ComputeLicense();
                    break;
                default:
                    break;
            }
            return CyErr.Ok;
        }

        /// <summary>
        /// Computes license URLs if none are cached, then downloads each URL synchronously to a
        /// local file named "&lt;url file name without extension&gt;.cylic". Files are deduplicated
        /// by content hash, and the method returns the local file names. For example, a.html and
        /// b.txt with identical bytes yield only "a.cylic". Two URLs that share a base file name
        /// are written to the same local file.
        /// </summary>
        public CyErr GetRelevantLicense(out List<string> licenselist)
        {
            if (m_licneseList == null)
            {
                m_licneseList = new List<string>();
            }
            if (m_licneseList.Count == 0)
            {
                ComputeLicense();
            }
            // Assigned before the loop so that on an early error return the out parameter still
            // holds the URL list; on success it is replaced with the file names.
            licenselist = m_licneseList;

            List<string> filelist = new List<string>();
            Dictionary<string, string> keylist = new Dictionary<string, string>();
            foreach (string licUrl in m_licneseList)
            {
                string fileName = string.Format("{0}.cylic",Path.GetFileNameWithoutExtension(licUrl));
                CyErr err = CyErr.Ok;
                err = CyDownload.GetDownloader().DownloadFile(licUrl, null, fileName, true);
                if (err.IsNotOK)
                {
                    return err;
                }
                // Keying by content hash rather than by URL means the same license text served
                // from two URLs is listed once.
                string fileCheckSum = CalculateChecksum(fileName);
                if (!keylist.ContainsKey(fileCheckSum))
                {
                    filelist.Add(fileName);
                    keylist.Add(fileCheckSum, fileName);
                }
            }
            licenselist = filelist;
            return CyErr.Ok;
        }

        /// <summary>
        /// Returns the MD5 of the file's contents as uppercase hex without separators. For example,
        /// BitConverter gives "0A-FF" for bytes 0x0A and 0xFF, which becomes "0AFF"; a full hash
        /// gives 32 characters. It is used only to compare file contents for equality.
        /// </summary>
        private static string CalculateChecksum(string fileName)
        {
            string checksum;
            using (MD5 myMd5 = MD5.Create())
            {
                using (FileStream myStream = File.OpenRead(fileName))
                {
                    checksum = BitConverter.ToString(myMd5.ComputeHash(myStream)).Replace("-", "");
                }
            }
            return checksum;
        }

        /// <summary>
        /// Get the avaialble prerequisite pf main product.
        /// </summary>
        /// <returns></returns>
        public CyErr UpdateProductPreqInfo()
        {
            /* At this point we have a map of dependent product and it's catalog. But we still do not
             * know if those dependnet products are pre-installed. Let's sort that part out. We will not
             * ask user to insall the prerequisite which are installed. */
            CyErr err = CyErr.Ok;
            // Drops catalogs whose GUID does not map to a known product id, but never the main
            // product's entry. Keys are collected first because removing from a Dictionary while
            // enumerating it throws InvalidOperationException.
            try
            {
                List<string> keyToBeRemoved = new List<string>();
                foreach (KeyValuePair<string, CyCatalogData> catalog in m_catalogInformation)
                {
                    if (m_preqMgr.GetProductIDFromGUID(catalog.Value.ProductGuid.ToString()) == string.Empty)
                    {
                        keyToBeRemoved.Add(catalog.Key);
                    }
                }
                foreach (string key in keyToBeRemoved)
                {
                    if (key != m_productID)
                    {
                        m_catalogInformation.Remove(key);
                    }
                }
            }
            catch (Exception myE)
            {
                err = new CyErr(myE);
            }
            return err;
        }

        #region private functions

        /// <summary>
        /// This finction populates the packages which need to be uninstalled.
        /// </summary>
        /// <returns></returns>
        private CyErr GetUninstallationList()
        {
            // Takes the main product's registered package data and lets the product reorder it
            // into uninstall order. The display list then gets "Uninstalling" followed by each
            // package name.
            ICyInstProd mainProd = m_preqMgr.GetProductDetails(m_productID);
            m_uninstallList = m_installerSettingsMgr.GetMainProdSettings().GetAllPackageData();
            // The list is passed by ref and may be replaced, which is why the null check comes
            // after this call rather than before it.
            mainProd.UninstallSequence(ref m_uninstallList);
            if (m_uninstallList == null)
            {
                return new CyErr("No uninstallation Data avaialable");
            }
            m_displayOpList.Add("Uninstalling");
            foreach (CyRegPackageData uPack in m_uninstallList)
            {
                m_displayOpList.Add(uPack.PackageName);
            }
            return CyErr.Ok;
        }

        /// <summary>
        /// This function populates the packages which need to be installed.
        /// </summary>
        /// <returns></returns>
        private CyErr GetInstallationList()
        {
            // Has two exits. If the running installer's file version is below the catalog's
            // MinimumVer, the plan is a single installer-update EXE for the main product and the
            // method returns. Otherwise it schedules prerequisites, then main-product uninstalls
            // and installs for every package not preserved, tallies download size and count, and
            // builds the display list.
            List<string> otherOp = new List<string>();
            BrileRaProductTask mainProduct = new BrileRaProductTask(m_productID);
            List<PackageVersion> packageListToInstall = null;
            m_operationList = new Dictionary<string, BrileRaProductTask>();
            m_downloadItemProdIdDict = new Dictionary<string, string>();
            ICyInstProd prod = m_preqMgr.GetProductDetails(m_productID);
            m_totalPackageDownloadSize = 0;
            m_noOfPackagesToBeDonwloaded = 0;
            // Indexing throws KeyNotFoundException when the main catalog is not parsed, so
            // catalogs must be loaded before this runs.
            if (BrileRaUtils.GetUtils().AssemblyFileVersion < m_catalogInformation[m_productID].MinimumVer)
            {
                /* Add installer update. */
                string updateString = ComputeUpdateUrl(m_productID);
                Uri modUri = new Uri(updateString);
                PackageVersion updPackageVersion = new PackageVersion(Path.GetFileName(updateString),
                    prod.BrileRaMinVersion, modUri,
                    string.Empty, BrileRaType.EXE, 0);
                mainProduct.AddProduct(new CyProductPackage(updPackageVersion, m_productID));
                m_displayOpList.Add("Downloading");
                m_displayOpList.Add("Installer Update");
                m_displayOpList.Add("Installing");
                m_displayOpList.Add("Installer Update");
                m_downloadItemProdIdDict.Add(updPackageVersion.Url.ToString(), m_productID);
                m_operationList.Add(m_productID, mainProduct);
                return CyErr.Ok;
            }

            CyRelease releaseVer = m_catalogInformation[m_productID].GetLatestRelease();
            mainProduct.ReleaseId = releaseVer.ReleaseID;
            if (m_type == CyInstallationType.TYPICAL)
            {
                packageListToInstall = releaseVer.GetTypicalPV();
            }
            else
            {
                packageListToInstall = releaseVer.GetAllPackageVersion();
            }
            // Lists the packages whose installed version already equals the catalog version. For
            // example, with A 1.0 and B 1.0 registered and a catalog holding A 1.0 and B 2.0, the
            // map is [A]. B is then uninstalled and reinstalled while A is left alone.
            List<string> packageMap = GeneratePreservePackageMap(packageListToInstall, m_productID);

            // Prerequisites run first, so their uninstall and install entries come before the main
            // product's in otherOp and in the display list.
            GetPrequisiteInstallList(m_type == CyInstallationType.TYPICAL, otherOp);

            mainProduct.Upgrade = false;

            /* Add all the main product stuff to be installed. */
            if (m_installerSettingsMgr.GetMainProdSettings() != null)
            {
                m_uninstallSeq = m_installerSettingsMgr.GetMainProdSettings().GetAllPackageData();
                prod.UninstallSequence(ref m_uninstallSeq); //this will return the objet in reverse order
                foreach (CyRegPackageData p in m_uninstallSeq)
                {
                    // Set inside the loop, so Upgrade becomes true only when at least one package
                    // is registered for the main product.
                    mainProduct.Upgrade = true;
                    if (!packageMap.Contains(p.PackageID))
                    {
                        otherOp.Add("Uninstalling");
                        mainProduct.AddProduct(new CyProductPackage(p, m_productID));
                        otherOp.Add(p.PackageName);
                    }
                }
            }
            foreach (PackageVersion pV in packageListToInstall)
            {
                if (!packageMap.Contains(pV.Owner.PackageID))
                {
                    otherOp.Add("Installing");
                    mainProduct.AddProduct(new CyProductPackage(pV, m_productID));
                    m_downloadItemProdIdDict.Add(pV.Url.ToString(), m_productID);
                    m_totalPackageDownloadSize += pV.VersionSize;
                    m_noOfPackagesToBeDonwloaded++;
                    otherOp.Add(pV.DisplayName);
                }
            }
            m_operationList.Add(m_productID, mainProduct);
            // The "Downloading" heading is added only when there is at least one download URL.
            if (m_downloadItemProdIdDict.Count != 0)
            {
                m_displayOpList.Add("Downloading");
            }
            /* now let's compile the information for main product download and preq download */
            foreach (KeyValuePair<string, string> item in m_downloadItemProdIdDict)
            {
                // For an owning id other than "0" the file name without extension is shown, for
                // example "foo_1.2" for ".../foo_1.2.msi". For id "0", a URL containing "update_"
                // shows as "ProductSetup" and any other URL shows its file name.
                if (item.Value != "0")
                {
                    m_displayOpList.Add(Path.GetFileNameWithoutExtension(item.Key));
                }
                else if (item.Key.Contains("update_"))
                {
                    /* this is an installer update - display only the installer */
                    m_displayOpList.Add("ProductSetup");
                }
                else
                {
                    m_displayOpList.Add(Path.GetFileNameWithoutExtension(item.Key));
                }
            }
            // Uninstall and install groups are appended after all download names, giving the
            // order: Downloading, names, then per-product operations.
            foreach (string s in otherOp)
            {
                m_displayOpList.Add(s);
            }
            return CyErr.Ok;
        }

        /// <summary>
        /// Returns the package ids from packageList whose registered version string equals the
        /// catalog version's ToString(). The comparison is plain string equality, so "1.0" and
        /// "1.0.0" do not match and such a package is not preserved. The map is empty when the
        /// product has no registered packages, and a duplicate registered PackageID makes the Add
        /// throw.
        /// </summary>
        private List<string> GeneratePreservePackageMap(List<PackageVersion> packageList, string productId)
        {
            Dictionary<string, string> regPackageMap = new Dictionary<string, string>();
            List<string> preservePackageMap = new List<string>();
            if (m_installerSettingsMgr.GetSettingFromProductID(productId).GetAllPackageData().Count == 0)
            {
                return preservePackageMap;
            }
            foreach (CyRegPackageData regPackageData in m_installerSettingsMgr.GetSettingFromProductID(productId).GetAllPackageData())
            {
                regPackageMap.Add(regPackageData.PackageID,regPackageData.Version);
            }
            string regVersion;
            foreach (PackageVersion packageVersion in packageList)
            {
                regVersion = string.Empty;
                if (regPackageMap.TryGetValue(packageVersion.Owner.PackageID, out regVersion) &&
                    regVersion == packageVersion.Version.ToString())
                {
                    //preserve these data
                    preservePackageMap.Add(packageVersion.Owner.PackageID);
                }
            }
            return preservePackageMap;
        }

        /// <summary>
        /// Compute the update url using producti id
        /// </summary>
        /// <param name="m_productID">product id whoose update url needs to be calculated.</param>
        /// <returns></returns>
        string ComputeUpdateUrl(string m_productID)
        {
            string mirrorCurrentUrl = BrileRaCommonData.CurrentMirror;
            string snippet = string.Format("update_{0}.exe", m_catalogInformation[m_productID].CurrentVer.ToString());
            string catalogUpdateUrl = mirrorCurrentUrl.Replace(string.Format("{0}_install_catalog_v3.xml", m_productID), snippet);
            return catalogUpdateUrl;
        }

        /// <summary>
        /// Gives the list of preq to be installed. Avoid prerequisites which are already installed.
        /// </summary>
        /// <param name="typical">install typical</param>
        /// <param name="otherOp">list of operations to display</param>
        private void GetPrequisiteInstallList(bool typical, List<string> otherOp)
        {
            // For each catalog other than the main one, reads that prerequisite's registered
            // settings and schedules uninstalls for registered packages that are not preserved.
            // For NOT_INSTALLED or UPDATE_REQUIRED it also schedules the setup EXE, sized through
            // an HTTP HEAD request. It then adds each catalog package that is not preserved and
            // records the task under the catalog key.
            BrileRaProductTask preqProductList = null;
            ICyInstProd preqCyInstProd = null;
            BrileRaSettings regSettings = null;
            List<PackageVersion> listOfPackageToInstall;
            foreach (KeyValuePair<string, CyCatalogData> item in m_catalogInformation)
            {
                if (item.Key != m_productID)
                {
                    preqProductList = new BrileRaProductTask(item.Key);
                    preqCyInstProd = m_preqMgr.GetPrerequisiteFromProductID(item.Key);
                    regSettings = m_installerSettingsMgr.ReadPrerequisiteSettings(preqCyInstProd);
                    listOfPackageToInstall = new List<PackageVersion>();
                    if (typical)
                    {
                        listOfPackageToInstall = m_catalogInformation[item.Key].GetLatestRelease().GetTypicalPV();
                    }
                    else
                    {
                        listOfPackageToInstall = m_catalogInformation[item.Key].GetLatestRelease().GetAllPackageVersion();
                    }
                    List<string> packageMap = GeneratePreservePackageMap(listOfPackageToInstall, preqCyInstProd.ProductID);
                    if (regSettings != null)
                    {
                        foreach (CyRegPackageData regdata in regSettings.GetAllPackageData())
                        {
                            if (!packageMap.Contains(regdata.PackageID))
                            {
                                otherOp.Add("Uninstalling");
                                preqProductList.AddProduct(new CyProductPackage(regdata, item.Key));
                                otherOp.Add(regdata.PackageName);
                            }
                        }
                    }
                    /* set if this an update operation */

                    if (preqCyInstProd.State == CyPrerequisiteState.NOT_INSTALLED
                        || preqCyInstProd.State == CyPrerequisiteState.UPDATE_REQUIRED)
                    {
                        if (preqCyInstProd.State == CyPrerequisiteState.UPDATE_REQUIRED)
                        {
                            preqProductList.Upgrade = true;
                        }
                        otherOp.Add("Installing");
                        string exeUrl = preqCyInstProd.SetupPath;

                        try
                        {
                            // When the setup file is not found locally, only the file name in the
                            // path is replaced. For example, ".../tools/setup.exe" with CurrentVer
                            // 3.0 becomes ".../tools/update_3.0.exe". If this throws, exeUrl keeps
                            // the original SetupPath.
                            if (!File.Exists(preqCyInstProd.SetupPath))
                            {
                                string snippet = string.Format("update_{0}.exe", m_catalogInformation[preqCyInstProd.ProductID].CurrentVer.ToString());
                                exeUrl = preqCyInstProd.SetupPath.Replace(Path.GetFileName(preqCyInstProd.SetupPath), snippet);
                            }

                        }
                        catch (Exception e)
                        {
                            CyErr err = new CyErr(e);
                        }
                        ulong package_size = 0;
                        Uri modUri = new Uri(exeUrl);

                        /* get file size from the http server. If it fails for any reason just assume the minimum size */
                        try
                        {
                            // A HEAD request fetches only the headers. The download size comes
                            // from Content-Length, and a missing or unparsable header, or any
                            // exception, gives 6291456 bytes instead.
                            System.Net.WebRequest req = System.Net.WebRequest.Create(exeUrl);
                            req.Method = "HEAD";
                            System.Net.WebResponse resp = req.GetResponse();
                            if (!ulong.TryParse(
                                    resp.Headers.Get("Content-Length"),
                                    out package_size))
                            {
                                /* 6 MB */
                                package_size = 6291456;
                            }
                            resp.Close();
                            req.Abort();
                        }
                        catch
                        {
                            /* 6 MB */
                            package_size = 6291456;
                        }

                        // The package name is taken from SetupPath while the Uri may point at the
                        // update EXE chosen above, so the two can name different files.
                        PackageVersion preqPackVer = new PackageVersion(Path.GetFileName(preqCyInstProd.SetupPath),
                            preqCyInstProd.BrileRaMinVersion, modUri,
                            string.Empty, BrileRaType.EXE, package_size);
                        preqProductList.AddProduct(new CyProductPackage(preqPackVer, item.Key));
                        otherOp.Add(Path.GetFileNameWithoutExtension(preqCyInstProd.SetupPath));
                        // Keyed by the final URL; Add throws if another product already scheduled
                        // the same URL.
                        m_downloadItemProdIdDict.Add(modUri.ToString(), item.Key);
                        m_totalPackageDownloadSize += preqPackVer.VersionSize;
                        m_noOfPackagesToBeDonwloaded++;
                    }
                    else if (preqCyInstProd.State == CyPrerequisiteState.UPDATE_ONLY_PRODUCT)
                    {
                        otherOp.Add("Installing");
                    }
                    preqProductList.ReleaseId = m_catalogInformation[item.Key].GetLatestRelease().ReleaseID;
                    foreach (PackageVersion pV in listOfPackageToInstall)
                    {
                        if (!packageMap.Contains(pV.Owner.PackageID))
                        {
                            preqProductList.AddProduct(new CyProductPackage(pV, item.Key));
                            m_downloadItemProdIdDict.Add(pV.Url.ToString(), item.Key);
                            m_totalPackageDownloadSize += pV.VersionSize;
                            m_noOfPackagesToBeDonwloaded++;
                            otherOp.Add(pV.DisplayName);
                        }
                    }
                    try
                    {
                        // Add sits in a try so that a product id already in m_operationList does
                        // not stop the loop over the remaining catalogs.
                        m_operationList.Add(item.Key, preqProductList);
                    }
                    catch (Exception e)
                    {
                        CyErr err = new CyErr(e);
                    }
                }

            }
        }

        /// <summary>
        /// Populate the list of packages to repair.
        /// </summary>
        /// <returns></returns>
        public CyErr GetRepairList()
        {
            // Public and does not reset m_displayOpList, so calling it directly appends
            // "Repairing" and the names to whatever is already listed.
            m_repairList = m_installerSettingsMgr.GetMainProdSettings().GetAllPackageData();
            if (m_repairList == null)
            {
                return new CyErr("No repair data");
            }
            m_displayOpList.Add("Repairing");
            foreach (CyRegPackageData uPack in m_repairList)
            {
                m_displayOpList.Add(uPack.PackageName);
            }
            return CyErr.Ok;
        }

        private CyErr HandleCatalogDownload()
        {
            // Queues the main catalog URL first and then each prerequisite's CurrentMirror, then
            // downloads synchronously. A prerequisite whose details lookup throws is left out of
            // the queue.
            CyErr mJob = CyErr.Ok;
            m_downloadQueue.Clear();
            // Re-read on every call, so a mirror switch in BrileRaCommonData takes effect on the
            // next download.
            m_mirrorLocation = BrileRaCommonData.CurrentMirror;
            m_downloadQueue.Enqueue(m_mirrorLocation);
            ICyInstProd cyProd = m_preqMgr.GetProductDetails(m_productID);
            foreach (string PreqId in cyProd.PrerequisiteID)
            {
                try
                {
                    ICyInstProd tmpCy = m_preqMgr.GetProductDetails(PreqId);
                    m_downloadQueue.Enqueue(tmpCy.CurrentMirror);
                }
                catch (Exception myE)
                {
                    mJob = new CyErr(myE);
                }

            }
            mJob = HandleFileDownload(true);
            return mJob;
        }

        private CyErr HandleFileDownload(bool sync)
        {
            // Every call adds another subscription, and the handler removes one on each successful
            // completion.
            CyDownload.GetDownloader().DownloadCompleteEvent += new EventHandler<System.ComponentModel.AsyncCompletedEventArgs>(VeltaVan_DownloadCompleteEvent);
            if (m_downloadQueue.Count != 0)
            {
                while (m_downloadQueue.Count != 0)
                {
                    string url = m_downloadQueue.Dequeue();
                    // Saves under the URL's last path segment; ParseCatalog later opens the file
                    // by that same name. The first failing URL returns at once and leaves later
                    // URLs queued.
                    CyErr myErr = CyDownload.GetDownloader().DownloadFile(url, null, Path.GetFileName(url), sync);
                    if (myErr.IsNotOk)
                    {
                        return myErr;
                    }
                    // Only URLs whose download call succeeded are queued for parsing. The parse
                    // results below are not checked, so this method still returns Ok after a parse
                    // failure.
                    m_parseQueue.Enqueue(url);
                }
                while (m_parseQueue.Count != 0)
                {
                    CyErr myErr = ParseCatalog(m_parseQueue.Dequeue());
                }
            }
            return CyErr.Ok;
        }

        /// <summary>
        /// On a successful completion, unsubscribes once. It then either parses what is left and
        /// raises CyOperationCompleteEvent when no URL remains queued, or resets progress and
        /// starts the next asynchronous download. A completion that carries an error does nothing
        /// and stays subscribed.
        /// </summary>
        private void VeltaVan_DownloadCompleteEvent(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                CyDownload.GetDownloader().DownloadCompleteEvent -= new EventHandler<System.ComponentModel.AsyncCompletedEventArgs>(VeltaVan_DownloadCompleteEvent);
                if (m_downloadQueue.Count == 0)
                {
                    CyErr ret = CyErr.Ok;

                    while (m_parseQueue.Count != 0)
                    {
                        ret = ParseCatalog(m_parseQueue.Dequeue());
                    }

                    BrileRaUtils.GetUtils().RaiseEvent(m_operationCompleteHandler, sender, e, new object());
                }
                else
                {
                    CyCoreProgressMgr.GetProgressMgr().Reset();
                    this.HandleFileDownload(false);
                }
            }
        }

        /// <summary>
        /// Parse the xml
        /// </summary>
        /// <param name="fileName">catalog xml to be parsed</param>
        /// <returns></returns>
        private CyErr ParseCatalog(string fileName)
        {
            // Derives the product id from the file name; for example, "P_install_catalog_v3.xml"
            // gives "P".
            string productId = FixGetProductID(fileName);
            string url;
            ICyInstProd prod = m_preqMgr.GetProductDetails(productId);
            url = prod.CurrentMirror;
            // A product with no mirror of its own falls back to the global current mirror.
            if (url == string.Empty)
            {
                url = BrileRaCommonData.CurrentMirror;
            }
            if (url.EndsWith("install_catalog_v3.xml"))
            {
                string fileNameInUrl = Path.GetFileName(url);
                // Cuts the catalog file name off so that the Uri is the mirror's directory, ending
                // in "/", which the parser gets as its base location. Replace removes every
                // occurrence of that name in the URL, not only the last one.
                url = url.Replace(fileNameInUrl, "");
            }
            Uri mirrorLocation = new Uri(url);
            CyCatalogParser_v1 parser = new CyCatalogParser_v1(mirrorLocation);
            CyCatalogData data = parser.ParseFile(Path.GetFileName(fileName));
            if (parser.CatalogInfo.HasParsingError)
            {
                return new CyErr("Parse failure");
            }
            string guidProductId = m_preqMgr.GetProductIDFromGUID(data.ProductGuid.ToString());

            /* Data for a product which is not used in our delivery is left out. */
            if (guidProductId != string.Empty)
            {
                try
                {
                    m_catalogInformation.Add(guidProductId, data);
                    m_catalogInfoAvailable = true;
                }
                catch (Exception)
                {
                }
            }
            return CyErr.Ok;
        }

        /// <summary>
        /// Extract product id from the catalog url.
        /// </summary>
        /// <param name="catalogName">catalog whose product id needs to be extacted.</param>
        /// <returns></returns>
        private string FixGetProductID(string catalogName)
        {
            // Regex.Split treats "." as any character, but EndsWith has already confirmed the
            // literal suffix, so the first piece is the prefix. For example,
            // "ABC_install_catalog_v3.xml" gives "ABC", and any other name gives an empty string.
            string catalogFileName = Path.GetFileName(catalogName).ToString();
            if (catalogFileName.EndsWith("_install_catalog_v3.xml"))
            {
                string[] sArray = System.Text.RegularExpressions.Regex.Split(catalogFileName, "_install_catalog_v3.xml");
                return sArray[0];
            }
            return string.Empty;
        }
        #endregion

        /// <summary>
        /// Requires SetInstallationMode(CUSTOM) first; otherwise m_customPageDetails is null and
        /// reading DisplayNodes throws NullReferenceException.
        /// </summary>
        public CyErr GetCustomPageDetails(out List<CyTreeListViewNode> nodeList, out List<CyRelease> releaseNames)
        {
            nodeList = m_customPageDetails.DisplayNodes;
            releaseNames = m_catalogInformation[m_productID].ReleaseList;
            return CyErr.Ok;
        }
    }
}
