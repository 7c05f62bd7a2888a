/*
 * Builds the tree-list rows an installer page shows, one release node per main-product catalog
 * release and one per prerequisite whose catalog has a newer release than the installed one. It
 * ticks check boxes to mirror what the settings manager reports as installed. It later turns the
 * user's selection into per-product install and uninstall tasks. The constructor builds the rows
 * through CreateReleases and then sets boxes with EnableCheckBoxes; the caller then sets
 * SelectedNodes, with the main product's release at index 0 and prerequisite releases after it,
 * and calls ComputeOperationList. That method hands the tasks, download map, progress strings and
 * download totals to the catalog manager, reading back the CyRelease kept in each release row's
 * Tag and the PackageVersion kept in each package row.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using NorleNo.Common.Base.Controls;


namespace Galdenia.BrileRa.Core
{
    public class CyCustomPageHandler
    {
        /// <summary>
        /// Supplies the main and prerequisite catalogs and receives the computed plan:
        /// InstallOperation, OperationList, DownloadList and the download totals.
        /// </summary>
        private CyCatalogMgr m_catalogMgr;
        private BrileRaSettingsMgr m_settingsMgr;

        /// <summary>
        ///  Key: ReleaseID
        ///  Value: Cy Release treelist view node
        /// </summary>
        private Dictionary<string, CyTreeListViewNode> m_releaseNodes;
        /// <summary>
        /// treelist view node to be displayed
        /// </summary>
        private List<CyTreeListViewNode> m_displayNodes;
        /// <summary>
        /// Main-product release names in the order of the sorted catalog release list, filled once
        /// while the nodes are built.
        /// </summary>
        private List<string> m_mainProductReleaseList;

        /// <summary>
        /// Installed Release node
        /// </summary>
        private CyTreeListViewNode m_installedNode;
        /// <summary>
        /// Key can be ReleaseID, PrereqProduct
        /// </summary>
        private Dictionary<string, CyTreeListViewNode> m_installedNodes;
        /// <summary>
        /// Seleted Releasenode
        /// </summary>
        private List<CyTreeListViewNode> m_selectedNodes;
        /// <summary>
        /// List of all Operations to be donw
        /// </summary>

        private List<string> m_displayOperations;
        //Prerequsite Manager to get list of prerequsite
        private CyPrerequisiteMgr m_preqMgr;
        /// <summary>
        /// Key is the Uri and the Value is the ID of the prereq product to be downloaded
        /// </summary>
        private Dictionary<string, string> m_downloadOperations;

        /// <summary>
        /// Key: PackageVersion value :CyRegPackageData
        /// </summary>
        private Dictionary<PackageVersion, CyRegPackageData> m_installedPackageVersion;
        /// <summary>
        /// Product Details for each product to be processed
        /// </summary>
        private Dictionary<string, BrileRaProductTask> m_productDetails; 
        /// <summary>
        /// Key: CyRelease Value : prerequsite_Product
        /// </summary>
        private Dictionary<CyRelease, ICyInstProd> m_preqRelMap;
        /// <summary>
        ///  maintains the total downloaded package size
        /// </summary>
        private UInt64 m_totalPackageDownloadSize;
        /// <summary>
        /// number of packages to be downloaded
        /// </summary>
        private uint m_noOfPackagesToBeDonwloaded;

        /// <summary>
        /// Last description built by GetPackageDescription; returned again when that method gets a
        /// null node, and null until the first call with a non-null node.
        /// </summary>
        private string m_packageDesc;


        /// <summary>
        /// Go through the row and then check which are the packages to be
        /// selected and install or uninstall depending on the package versio
        /// </summary>
        public Dictionary<string, BrileRaProductTask> ProductDetails
        {
            get
            {
                return m_productDetails;
            }
        }

        /// <summary>
        /// List of strings to be Displayed in Progress Page during installation
        /// </summary>
        public List<string> DisplayOperations
        {
            get
            {
                // ComputeOperationList and Reset assign a new list to the field, so a reference
                // taken before either call no longer reflects the current operations.
                return m_displayOperations;
            }
        }

        /// <summary>
        /// No of packages to be downloaded
        /// </summary>
        public uint NoOfPackagesToBeDownloaded
        {
            get
            {
                // Counts only installs queued when the installed release is selected again;
                // ComputeOperationList zeroes it and then adds it into the catalog manager's
                // count.
                return m_noOfPackagesToBeDonwloaded;
            }
            set
            {
                m_noOfPackagesToBeDonwloaded = value;
            }
        }

        /// <summary>
        /// Total Size for downloading
        /// </summary>
        public UInt64 TotalDownloadPackageSize
        {
            get
            {
                // Sum of VersionSize over those same installs; the other install paths add their
                // sizes straight to the catalog manager.
                return m_totalPackageDownloadSize;
            }
            set
            {
                m_totalPackageDownloadSize = value;
            }
        }

        /// <summary>
        /// Current Installed release
        /// </summary>
        public string InstalledRelease
        {
            get
            {
                try
                {
                    // A null DisplayName, or any exception from the settings manager, falls
                    // through to the fixed fallback text.
                    if (m_settingsMgr.GetMainProdSettings().DisplayName != null) 
                        return m_settingsMgr.GetMainProdSettings().DisplayName;
                }
                catch (Exception ex)
                {
                    new CyErr(ex);
                    // ignore the exceptios. Just display No Release Installed to user.
                }
                return "No Release Installed";
            }
        }

        /// <summary>
        /// Selected Nodes
        /// </summary>
        public List<CyTreeListViewNode> SelectedNodes
        {
            get
            {
                return m_selectedNodes;
            }
            set
            {
                // ComputeOperationList expects index 0 to be a main-product release node and any
                // later entries to be prerequisite release nodes from DisplayNodes; it reads index
                // 0 without checking the count.
                m_selectedNodes = value;
            }
        }

        /// <summary>
        /// No of products(nodes)
        /// </summary>
        public int ProductCount
        {
            get 
            {
                // One node for the displayed main-product release plus one per prerequisite whose
                // latest catalog release is newer than the installed one.
                return m_displayNodes.Count; 
            }
        }

        /// <summary>
        /// List of all release
        /// </summary>
        public List<string> ReleaseList
        {
            get
            {
                return m_mainProductReleaseList;
            }
        }

        /// <summary>
        /// Node to be displayed 
        /// </summary>
        public List<CyTreeListViewNode> DisplayNodes
        {
            get
            {
                return m_displayNodes;
            }
        }

        /// <summary>
        /// Latest Release
        /// </summary>
        public string LatestReleaseName
        {
            get
            {
                return m_catalogMgr.GetMainProductCatalog().GetLatestRelease().ReleaseName;
            }
        }

        /// <summary>
        /// Constuctor 
        /// </summary>
        /// <param name="mgr"></param>
        /// 
        public CyCustomPageHandler(CyCatalogMgr mgr, BrileRaSettingsMgr settingsMgr, CyPrerequisiteMgr preqMgr)
        {
            m_catalogMgr = mgr;          
            m_preqMgr = preqMgr;
            m_displayNodes = new List<CyTreeListViewNode>();
            m_mainProductReleaseList = new List<string>();
            m_settingsMgr = settingsMgr;
            m_displayOperations = new List<string>();
            m_productDetails = new Dictionary<string, BrileRaProductTask>();
            m_displayOperations = new List<string>();
            m_downloadOperations = new Dictionary<string, string>();
            m_installedPackageVersion = new Dictionary<PackageVersion, CyRegPackageData>();
            m_installedNodes = new Dictionary<string, CyTreeListViewNode>();
            m_selectedNodes = new List<CyTreeListViewNode>();
            m_preqRelMap = new Dictionary<CyRelease, ICyInstProd>();
            m_totalPackageDownloadSize = 0;
            m_noOfPackagesToBeDonwloaded = 0;
            
            // Rows must exist before boxes are set, since EnableCheckBoxes walks m_displayNodes
            // and m_installedNode filled by CreateReleases. Any exception is handed to CyErr and
            // stops the remaining setup. One example is a latest release missing from the release
            // list. The handler then keeps only the nodes built so far.
            try
            {
                CreateReleases();
                EnableCheckBoxes();
            }                       
            catch (Exception ex)
            {
                new CyErr(ex);
            }
         }

        /// <summary>
        /// Gets you the installed package from the package ID
        /// </summary>
        /// <param name="productID"></param>
        /// <returns></returns>
        private Dictionary<string, string> CreateInstalledMap(string productID)
        {
            // Maps package ID to installed version string for one product's registered packages.
            // Any failure is swallowed and returns whatever was added before it, possibly an empty
            // map. This includes missing settings, or a package ID seen twice, which makes Add
            // throw.
            Dictionary<string, string> map = new Dictionary<string, string>();
            
            try
            {
                BrileRaSettings settings = m_settingsMgr.GetSettingFromProductID(productID);
                foreach (CyRegPackageData pkgData in settings.GetAllPackageData())
                {
                    map.Add(pkgData.PackageID, pkgData.Version);
                }                           
            }
            catch(Exception)
            { }            
            return map;
        }

        /// <summary>
        /// Enables the checkboxes
        /// </summary>
        private void EnableCheckBoxes()
        {
            List<CyRegPackageData> list = new List<CyRegPackageData>();
            CyTreeListViewCheckBoxCell cell;
            // An empty list means nothing of the main product is registered. Every optional
            // package row of every displayed release is then ticked, so a first install takes all
            // packages by default.
            list = m_settingsMgr.GetMainProdSettings().GetAllPackageData();
            if(list.Count == 0)
            {
                foreach (CyTreeListViewNode node in m_displayNodes)
                {
                    foreach (CyTreeListViewNode nchild in node.Nodes)
                    {
                        try
                        {
                            // Mandatory rows hold a text cell at index 2, so the cast gives null
                            // and setting Checked throws; the catch hands that to CyErr and the
                            // row is left unticked.
                            cell = nchild[2] as CyTreeListViewCheckBoxCell;
                            cell.Checked = true;
                        }
                        catch(Exception ex)
                        {
                            new CyErr(ex);
                            // just ignore the packages whose state cannot be determined from the catalog files
                        }
                        node.ExpandAll();
                    }
                    node.ExpandAll();
                }
            }
            else
            {                        
                //first find the release that is installed
                //check if the releaseid for the displaynode
                if (m_installedNode != null)
                {
                    // Something is registered, so only the installed release's rows are updated.
                    // If no catalog release matched the registered release ID, m_installedNode is
                    // null and nothing is ticked.
                    PackageVersion pkgVersion;
                    CyTreeListViewCheckBoxCell checkBoxCell;
                    CyTreeListViewCell cell1;
                    foreach (CyTreeListViewNode prodNode in m_installedNode.Nodes)
                    {
                        try
                        {
                            pkgVersion = prodNode.Tag as PackageVersion;
                            foreach (CyRegPackageData pkgData in list)
                            {
                                // Registry entries are matched to rows by package ID only, so a
                                // registered package marks this row installed whatever its
                                // version.
                                if (pkgData.PackageID == pkgVersion.Owner.PackageID)
                                {
                                    if (prodNode[2] is CyTreeListViewCheckBoxCell)
                                    {
                                        checkBoxCell = prodNode[2] as CyTreeListViewCheckBoxCell;
                                        checkBoxCell.Checked = true;
                                        // Records the installed catalog version with its registry
                                        // data. ComputeOperationList uses this map to tell
                                        // installed rows from new ones and to build uninstalls
                                        // from the registry data.
                                        m_installedPackageVersion.Add(pkgVersion, pkgData);
                                        break;
                                    }
                                    else
                                    {
                                        if (prodNode[2] != null)
                                        {
                                            cell1 = prodNode[2];
                                            // Mandatory rows have no box to tick but are still
                                            // recorded. They are keyed by the cell's Tag, which
                                            // AddTreeChild sets to the same PackageVersion as the
                                            // row.
                                            if (cell1.Text == "Mandatory")
                                            {
                                                if (m_installedPackageVersion.ContainsKey(cell1.Tag as PackageVersion) == false)
                                                {
                                                    m_installedPackageVersion.Add(cell1.Tag as PackageVersion, pkgData);
                                                }
                                            }
                                        }                                        
                                    }                                    
                                }
                            }
                        }
                        catch(Exception ex)
                        {
                            new CyErr(ex);
                            // ignore the exceptions and move on to the next node
                        }
                    }
                }                                                         
            }         
        }

        /// <summary>
        /// Creates all the releases which is read from the product info xml
        /// </summary>
        private void CreateReleases()
        {
            // Order matters: the main-product pass sets m_installedNode and puts its node first in
            // m_displayNodes, so prerequisite nodes land at index 1 and up.
            m_releaseNodes = new Dictionary<string, CyTreeListViewNode>();
            m_downloadOperations = new Dictionary<string, string>();
            m_displayOperations = new List<string>();
            

            CreateNodeForEachProductRelease();
            CreatePrerequisiteProductRelease();            
        }

        /// <summary>
        /// Resetrs the Custom manager to its intilal state
        /// </summary>
        public void Reset()
        {
            // Only the computed plan collections are replaced. Tree nodes, selection,
            // installed-package map and counters are kept, and the catalog manager keeps the
            // objects it was given before.
            m_displayOperations = new List<string>();
            m_downloadOperations = new Dictionary<string, string>();
            m_productDetails = new Dictionary<string, BrileRaProductTask>();
            m_productDetails = new Dictionary<string, BrileRaProductTask>();            
        }
        /// <summary>
        /// Creates treeview node for the prerequisite for the product selected
        /// </summary>
        private void CreatePrerequisiteProductRelease()
        {            
            CyTreeListViewNode node = null;
            uint installedPreqProduct;
            Dictionary<string, string> installedProds;
            CyCatalogData cyCatalog;
            CyRelease rel;
                       
            // Each prerequisite gets one release node built from its catalog's latest release,
            // compared with the release ID registered for that product.
            foreach (ICyInstProd preqProduct in m_preqMgr.GetAllPrerequisite(true))
            {
                //Get the installed product
                installedPreqProduct = m_settingsMgr.GetSettingFromProductID(preqProduct.ProductID).ReleaseID;  
                //Get the installed map from the ProductID
                installedProds = CreateInstalledMap(preqProduct.ProductID);   
                //Get the catalog information for the Prerequsite Product 
                cyCatalog = m_catalogMgr.GetPrerequisiteCatalog(preqProduct.ProductID);
                node = new CyTreeListViewNode();
                rel = cyCatalog.GetLatestRelease();
                node = CreateNodeFromRelease(rel, installedProds);
                // If its an update then add it to the Release list
                if (rel.ReleaseID > installedPreqProduct)
                {
                    // Only a newer release is shown. With installed release 3 and latest 5, the
                    // node gets package rows, is mapped back to its prerequisite in m_preqRelMap
                    // and is displayed; with installed 5 and latest 5 it takes the else branch.
                    AddTreeChild(node, rel, false, installedProds);  
                    //Add the release to the Release Nodes Map
                    m_preqRelMap.Add(rel, preqProduct);
                    m_displayNodes.Add(node);
                }
                else
                {
                    // An up-to-date prerequisite is kept only as a bare release node without
                    // package rows, keyed by product ID, and is not displayed.
                    m_installedNodes.Add(preqProduct.ProductID,node);
                }
            }                   
        }
        /// <summary>
        /// Creates treeview node for the product release from various catalog for 
        /// the product you are going to install
        /// </summary>
        private void CreateNodeForEachProductRelease()
        {
            CyTreeListViewNode node = null;
            Dictionary<string, string> installedMap = CreateInstalledMap(BrileRaCommonData.ProductID);
            List<CyRelease> releaseList = m_catalogMgr.GetMainProductCatalog().ReleaseList;
            uint releaseID = m_settingsMgr.GetMainProdSettings().ReleaseID;
            
            // Sorts the returned list in place by CyRelease's default comparison; release names
            // are collected in this order.
            releaseList.Sort();

            foreach (CyRelease rel in releaseList)
            {
                node = CreateNodeFromRelease(rel, installedMap);
                AddTreeChild(node, rel, false, installedMap);
                m_mainProductReleaseList.Add(rel.ReleaseName);
                // Keyed by the decimal release ID. Two releases with the same ID make Add throw,
                // which ends construction early through the constructor's catch.
                m_releaseNodes.Add(rel.ReleaseID.ToString(), node);

                // The release whose ID equals the registered release ID becomes the installed
                // node. If none matches, m_installedNode stays null and ComputeOperationList
                // treats the product as having no installed release.
                if (rel.ReleaseID == releaseID)
                {
                    m_installedNode = node;
                    //add the installed node to the list
                    m_installedNodes.Add(BrileRaCommonData.ProductID, node);
                }
            }
            // Only the latest release is displayed at first; UpdateNode can swap another release
            // into this first slot.
            m_displayNodes.Add(m_releaseNodes[m_catalogMgr.GetMainProductCatalog().GetLatestRelease().ReleaseID.ToString()]);
        }

        /// <summary>
        /// Gets the Package Descriotio
        /// </summary>
        /// <param name="treeNode"></param>
        /// <returns></returns>
        public string GetPackageDescription(CyTreeListViewNode treeNode)
        {
            // A package row, whose Tag is a PackageVersion, shows its owner's description. Any
            // other row, such as a release row, shows VenderDescription of a newly constructed
            // CyCatalogData. A null node leaves m_packageDesc unchanged.
            if (treeNode != null)
            {
                CyCatalogData cyCatalog = new CyCatalogData();
                CyTreeListViewNode node = treeNode;

                PackageVersion pkgVer = node.Tag as PackageVersion;
                if (pkgVer != null)
                {
                    m_packageDesc = GenHtmlPage(pkgVer.Owner.Description);
                }
                else
                {
                    m_packageDesc = GenHtmlPage(cyCatalog.VenderDescription);
                }                    
               
            }
            return m_packageDesc;
        }

        /// <summary>
        /// Generate a sample htmlpage which has the text
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private string GenHtmlPage(string text)
        {
            StringBuilder htmlText = new StringBuilder();
            // Wraps the text in one paragraph of a minimal HTML page whose inline style sets the
            // paragraph font; the text is inserted unchanged.
            htmlText.Append("<html><body>");
            htmlText.Append("<style> P  {font: 8.25pt Microsoft Sans Serif, serif;} </style> ");
            htmlText.Append("<p>" + text + "</p>");
            htmlText.Append("</body></html>");
            return htmlText.ToString();
        }

        /// <summary>
        /// Generates a node from the release
        /// </summary>
        /// <param name="rel"></param>
        /// <param name="installedComp"></param>
        /// <returns></returns>
        private CyTreeListViewNode CreateNodeFromRelease(CyRelease rel, Dictionary<string,string> installedComp)
        {
            try
            {
                // Tag keeps the CyRelease read by AddToInstallList, ComputePreqOperationList and
                // UpdateNode. Text shows the release ID. The cells are blank, release name, blank,
                // so index 2 lines up with the package rows' Mandatory or check-box cell.
                CyTreeListViewNode node = new CyTreeListViewNode();
                node.Tag = rel;
                node.Text = rel.ReleaseID.ToString();
                node.AddSubitem(new CyTreeListViewTextCell(string.Empty,false,false)); 
                node.AddSubitem(new CyTreeListViewTextCell(rel.ReleaseName,false,false));
                node.AddSubitem(new CyTreeListViewTextCell(string.Empty,false,false));     
                return node;
            }
            catch(Exception ex)
            {
                new CyErr(ex);
            }
            // A failure while building the row is handed to CyErr and null is returned.
            return null;
        }

        /// <summary>
        /// Adds the child node for each release
        /// </summary>
        /// <param name="node"></param>
        /// <param name="rel"></param>
        private void AddTreeChild(CyTreeListViewNode node, CyRelease rel, bool isInstalled, Dictionary<string, string> installed)
        {
            CyTreeListViewNode childNode;
            // One child row per package version of the release, each tagged with its
            // PackageVersion.
            foreach (PackageVersion pkgVersion in rel.GetAllPackageVersion())
            {
                childNode = new CyTreeListViewNode();
                childNode.Tag = pkgVersion;
                childNode.AddSubitem(new CyTreeListViewTextCell(string.Empty, false, false));
                childNode.AddSubitem(new CyTreeListViewTextCell(pkgVersion.Name,false,false));
                // A mandatory package gets a locked text cell reading Mandatory at index 2.
                // EnableCheckBoxes and AddToInstallList tell mandatory from optional rows by this
                // cell's type and that exact text.
                if (pkgVersion.Owner.Mandatory == true)
                {
                    childNode.AddSubitem(new CyTreeListViewTextCell("Mandatory",false,false));
                    CyTreeListViewCell cell = childNode[2];
                    cell.IsEditable = false;
                    cell.AlwaysEditable = false;
                    cell.ToolTipText = "This is a mandatory package and cannot be un-installed";
                    // The cell carries the row's PackageVersion, so code holding only the cell can
                    // still find the package.
                    cell.Tag = pkgVersion;
                }
                else
                {                    
                    try
                    {
                        // Optional packages start unticked; EnableCheckBoxes or SelectCheckBoxes
                        // tick them afterwards. The check-box cell's Tag also holds the
                        // PackageVersion, which ComputeOperationList and AddToInstallList read.
                        CyTreeListViewCheckBoxCell childCell = new CyTreeListViewCheckBoxCell(false);
                        childCell.CheckStateChanged += new EventHandler(childCell_CheckStateChanged);
                        childCell.Tag = pkgVersion;                        
                        childNode.AddSubitem(childCell);

                        CyTreeListViewCell cell = childNode[2];
                        cell.IsEditable = true;
                        cell.AlwaysEditable = true;                                          
                    }
                    catch(Exception)
                    {
                        // just ignore Packages whose install state cannot be determined
                    }
                }
               
               node.Nodes.Add(childNode);
               // The release row is collapsed after each child is added. It stays closed unless
               // expanded later, as EnableCheckBoxes and SelectCheckBoxes do.
               node.Collapse();
            }
        }

        /// <summary>
        /// Called when checked state changed for a checkbox treelistviewcell
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void childCell_CheckStateChanged(object sender, EventArgs e)
        {
         }

        /// <summary>
        /// If the check box state is changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void cell_CheckStateChanged(object sender, EventArgs e)
        {
         }

        /// <summary>
        /// Computes the operationlist that has be done for installer
        /// </summary>
        /// 
        public void ComputeOperationList()
        {
 
            // Each call starts from empty collections and zero totals, so calling again after the
            // selection changes does not accumulate earlier results.
            m_downloadOperations.Clear();
            m_displayOperations.Clear();
            m_productDetails.Clear();
            // The prerequisites and AddToInstallList add to the catalog manager's totals, the
            // installed release's own installs to these counters.
            m_catalogMgr.TotalDownloadPackageSize = 0;
            m_catalogMgr.NoOfPackagesToBeDownloaded = 0;
            m_totalPackageDownloadSize = 0;
            m_noOfPackagesToBeDonwloaded = 0;

            // Skipped when the main product ID is "0". Otherwise prerequisite tasks are computed
            // first, so they enter m_productDetails ahead of the main product's.
            if (BrileRaCommonData.ProductID != "0")
            {
                //compute prequisite operationlist
                ComputePreqOperationList();                
            }

            //compute Product operation List
            BrileRaProductTask details = new BrileRaProductTask(BrileRaCommonData.ProductID);
            BrileRaSettings curProdSetting = m_settingsMgr.GetMainProdSettings();
            List<CyRegPackageData> pkgData = curProdSetting.GetAllPackageData();
            ICyInstProd mainProduct = m_preqMgr.GetProductDetails(BrileRaCommonData.ProductID);
            CyProductPackage prodPkg;
            CyTreeListViewCheckBoxCell cell;
            PackageVersion pkgVersion;

            // Three cases follow. If the installed release is selected again, single packages are
            // added or removed. If another release is selected while one is installed, the
            // installed release's packages are uninstalled and the selected one installed. If no
            // catalog release matches the registry, everything registered is uninstalled and the
            // selected release installed.
            if (m_installedNode != null)
            {
                // Check if the selected releaseid and the installed releaseid is same 
                if (m_selectedNodes[0] == m_installedNode)
                {
                
                    // Staying on the installed release keeps its release ID and is not an upgrade.
                    details.ReleaseId = curProdSetting.ReleaseID;
                    details.Upgrade = false;                    
                    //compute what to uninstall
                    //loop throught each child node under the release                    
                    foreach (CyTreeListViewNode node in m_selectedNodes[0].Nodes)
                    {
                        // Only optional rows are considered here; mandatory rows stay as they are
                        // installed.
                        prodPkg = null;
       
                        //see if it is a mandatory pacakge
                        if (node[2] is CyTreeListViewCheckBoxCell)
                        {
                            cell = node[2] as CyTreeListViewCheckBoxCell;
                            pkgVersion = cell.Tag as PackageVersion;
                            if (cell.Checked)
                            {
                                // check if the Package is already installed. 
                                // If yes dont add to the list
                                if (!m_installedPackageVersion.ContainsKey(pkgVersion))
                                {
                                    // A ticked row not found installed becomes an install, counted
                                    // in this handler's own totals. The download map is keyed by
                                    // URL, so two rows with the same URL make Add throw out of
                                    // this method.
                                    m_displayOperations.Add("Installing");
                                    m_downloadOperations.Add(pkgVersion.Url.ToString(),BrileRaCommonData.ProductID);
                                    m_displayOperations.Add(Path.GetFileName(pkgVersion.Url.ToString()));
                                    prodPkg = new CyProductPackage(pkgVersion,BrileRaCommonData.ProductID);
                                    m_totalPackageDownloadSize += pkgVersion.VersionSize;
                                    m_noOfPackagesToBeDonwloaded++;
                                }
                            }
                            else
                            {
                                if (m_installedPackageVersion.ContainsKey(pkgVersion))
                                {
                                    // An unticked installed row is removed, and the queued task is
                                    // built from its registry data, so it carries the registered
                                    // GUID, MSI name and version.
                                    m_displayOperations.Add("Uninstalling");
                                    // give an uninstall sequence so that the packages are unistalled properly 
                                    mainProduct.UninstallSequence(ref pkgData);
                                    prodPkg = new CyProductPackage(m_installedPackageVersion[pkgVersion], BrileRaCommonData.ProductID);
                                    m_displayOperations.Add(Path.GetFileName(pkgVersion.Url.ToString()));
                                }
                            }
                        }                      
                        // A row whose tick matches its installed state produces no package and
                        // adds nothing.
                        if (prodPkg != null)
                        {
                            details.AddProduct(prodPkg);
                        }
                    }
                }
                else 
                {
                    // One Uninstalling heading covers all removals, added when the installed
                    // release has any package rows.
                    if (m_installedNode.Nodes.Count != 0)
                    {
                        m_displayOperations.Add("Uninstalling");
                    }
                    foreach (CyTreeListViewNode node in m_installedNode.Nodes)
                    {
                        prodPkg = null;
                        pkgVersion = node.Tag as PackageVersion;
                        // Only rows that EnableCheckBoxes matched to a registry entry are
                        // uninstalled, optional or mandatory alike.
                        if (m_installedPackageVersion.ContainsKey(pkgVersion))
                        {                          
                            CyRegPackageData regPackageData = null;
                            regPackageData = m_installedPackageVersion[pkgVersion];                            
                            if (regPackageData != null)
                            {
                                prodPkg = new CyProductPackage(regPackageData, BrileRaCommonData.ProductID);
                            }
                        }
                        if (prodPkg != null)
                        {
                            details.AddProduct(prodPkg);
                        }
                    }
                    // Adds installs for the selected release. A package already registered at the
                    // same version is skipped, and its uninstall queued above is removed again, so
                    // it stays in place.
                    AddToInstallList(details);                    
                }
            }
            else
            {
                //No installed version here just plain install
                if (curProdSetting.GetAllPackageData().Count != 0)
                {
                    // No catalog release matches the registered one, yet packages are registered.
                    // All of them are queued for removal in the order UninstallSequence leaves
                    // them in, and then the selected release is installed.
                    m_displayOperations.Add("Uninstalling");
                    prodPkg = null;
                    List<CyRegPackageData> uninstalllist = new List<CyRegPackageData>();
                    uninstalllist = curProdSetting.GetAllPackageData();
                    mainProduct.UninstallSequence(ref uninstalllist);
                    foreach (CyRegPackageData regPackageData in uninstalllist)
                    {
                        prodPkg = new CyProductPackage(regPackageData, BrileRaCommonData.ProductID);
                        if (prodPkg != null)
                        {
                            details.AddProduct(prodPkg);
                        }

                    }
                }
                // With nothing registered, this only installs the selected release.
                AddToInstallList(details);
            }

            // The main product's task is added last even when it holds no packages, and the whole
            // map goes to the catalog manager. A prerequisite task with the same product ID would
            // make this Add throw.
            m_productDetails.Add(BrileRaCommonData.ProductID, details);
            m_catalogMgr.InstallOperation = m_productDetails;

            {
                // The final progress list is rebuilt here and replaces the strings collected
                // above. It holds Downloading and one file name without extension per download,
                // then Installing or Uninstalling plus the package name for each queued package.
                // Example: a first install of a release with mandatory A and ticked B, no
                // prerequisites, gives Downloading, A's file, B's file, Installing, A, Installing,
                // B.
                List<string> downloadMessages = new List<string>();
                if (m_downloadOperations.Count > 0)
                    downloadMessages.Add("Downloading");
                foreach (KeyValuePair<string, string> file in m_downloadOperations)
                {
                    downloadMessages.Add(Path.GetFileNameWithoutExtension(file.Key));
                }

                AddOperationString(downloadMessages);
                m_displayOperations = downloadMessages;
                m_catalogMgr.OperationList = m_displayOperations;
                m_catalogMgr.DownloadList = m_downloadOperations;
                m_catalogMgr.NoOfPackagesToBeDownloaded += m_noOfPackagesToBeDonwloaded;
                m_catalogMgr.TotalDownloadPackageSize += m_totalPackageDownloadSize;
            }
        }

        /// <summary>
        /// Add a list of string to be displayed in progress page and also add the download 
        /// package files
        /// </summary>
        /// <param name="task"></param>
        private void AddToInstallList(BrileRaProductTask task)
        {
            //Text to be displayed
            string DisplayText = "Installing";
            
            //Go through the first node since in case may be mandatory it will have more than one
            //node in the list

             CyRelease rel = m_selectedNodes[0].Tag as CyRelease;
             // The task takes the selected release's ID; m_selectedNodes must hold at least one
             // node whose Tag is a CyRelease.
             task.ReleaseId = rel.ReleaseID;
            task.Upgrade = false;

            //Now process all the nodes in the treelview
            Dictionary<string, string> installedPkgs = CreateInstalledMap(BrileRaCommonData.ProductID);

            // Registered versions are compared by package ID and the exact version string.
            foreach (CyTreeListViewNode node in m_selectedNodes[0].Nodes)
            {
                CyProductPackage prodPkg = null;
                if (node[2] is CyTreeListViewCheckBoxCell)
                {
                    CyTreeListViewCheckBoxCell checkBoxCell = node[2] as CyTreeListViewCheckBoxCell;

                    if (checkBoxCell.Checked)
                    {
                        PackageVersion pkgVer = checkBoxCell.Tag as PackageVersion;
                        string version;

                        if (installedPkgs.TryGetValue(pkgVer.Owner.PackageID, out version) && version == pkgVer.Version.ToString())
                        {
                            //This Package is already installed
                            FindTaskAndRemove(task, node[2].Tag as PackageVersion);
                            // Example: the registry has package P at 2.1 and the selected release
                            // offers P 2.1. The strings match, the queued uninstall of P is
                            // dropped, and nothing is downloaded for it. With 2.0 registered they
                            // differ, and P is queued for install next to its uninstall.
                            continue;
                        }

                        m_displayOperations.Add(DisplayText);
                        prodPkg = new CyProductPackage(pkgVer, BrileRaCommonData.ProductID);
                        m_displayOperations.Add(pkgVer.DisplayName);
                        // Installs on this path count toward the catalog manager's totals
                        // directly, not toward this handler's counters.
                        m_downloadOperations.Add(pkgVer.Url.ToString(), BrileRaCommonData.ProductID);
                        m_catalogMgr.TotalDownloadPackageSize += pkgVer.VersionSize;
                        m_catalogMgr.NoOfPackagesToBeDownloaded += 1;
                    }
                }
                else
                {
                    CyTreeListViewTextCell cell = node[2] as CyTreeListViewTextCell;
                    if (cell != null)
                    {
                        // A mandatory row is installed whenever the same version is not already
                        // registered; there is no tick to consult.
                        if (cell.Text == "Mandatory")
                        {
                            PackageVersion pkgVer = node[2].Tag as PackageVersion;
                            string version;
                            if (installedPkgs.TryGetValue(pkgVer.Owner.PackageID, out version) && version == pkgVer.Version.ToString())
                            {
                                //This Package is already installed
                                FindTaskAndRemove(task, node[2].Tag as PackageVersion);
                                continue;
                            }

                            prodPkg = new CyProductPackage(pkgVer, BrileRaCommonData.ProductID);
                            m_displayOperations.Add(pkgVer.DisplayName);
                            m_downloadOperations.Add(pkgVer.Url.ToString(), BrileRaCommonData.ProductID);
                            m_catalogMgr.TotalDownloadPackageSize += pkgVer.VersionSize;
                            m_catalogMgr.NoOfPackagesToBeDownloaded += 1;                            
                        }
                    }
                }
                if (prodPkg != null)
                {
                    task.AddProduct(prodPkg);
                }              
            }
        }


        /// <summary>
        /// Find a task in the Product Task for this particular product and remove it from the Task List
        /// </summary>
        /// <param name="task"></param>
        /// <param name="packageVersion"></param>
        private void FindTaskAndRemove(BrileRaProductTask task , PackageVersion packageVersion)
        {
            //find the package in BrileRaProductTask
            CyProductPackage pkgTask = null;
            // Drops the first queued uninstall whose version string and name match the catalog
            // version. The registry PackageName is compared with the catalog DisplayName, so if
            // the two differ, nothing is removed. At most one entry is removed.
            foreach (CyProductPackage product in task.GetProductTask())
            {
                if (product.CyTask == BrileRaTask.TO_UNINSTALL && 
                    (product.MSiVersion == packageVersion.Version.ToString() && product.PackageName == packageVersion.DisplayName))
                {
                    pkgTask = product;
                    break;
                }
            }

            if (pkgTask != null)
            {
                task.RemoveTask(pkgTask);
            }           
        }

        /// <summary>
        /// Helper function
        /// </summary>
        /// <param name="temp"></param>
        private void AddOperationString(List<string> temp)
        { 
                string installMsg = "Installing";
                string uninstallMsg = "Uninstalling";
                // Walks products in dictionary enumeration order and each task's packages in queue
                // order, adding a heading line then the package name for each.
                foreach (KeyValuePair<string, BrileRaProductTask> productTask in m_productDetails)
                {
                    foreach (CyProductPackage package in productTask.Value.GetProductTask())
                    {
                        if (package.CyTask == BrileRaTask.TO_INSTALL)
                        {
                            temp.Add(installMsg);
                            temp.Add(package.PackageName);
                        }
                        else
                        {
                            temp.Add(uninstallMsg);
                            temp.Add(package.PackageName);
                        }
                    }
                }
        }

        #region Prereq

        /// <summary>
        /// Compute prequisite things
        /// </summary>
        private void ComputePreqOperationList()
        {            
            // Index 0 is the main product, so one or no selected nodes means there are no
            // prerequisites to handle.
            if (m_selectedNodes.Count <= 1)
                return;            
            for (int index = 1; index < m_selectedNodes.Count; index++)
            {
                ICyInstProd product = null;
                try
                {
                    // Each selected node after index 0 must be a release node built for an
                    // out-of-date prerequisite. The first one missing from m_preqRelMap ends the
                    // loop through the catch, and later nodes are skipped.
                    product = m_preqRelMap[m_selectedNodes[index].Tag as CyRelease];
                }
                catch (Exception)
                {
                    break;
                }                
                
                BrileRaProductTask details = new BrileRaProductTask(product.ProductID);
                BrileRaSettings curProdSetting = m_settingsMgr.GetSettingFromProductID(product.ProductID);
                List<CyRegPackageData> pkgData = curProdSetting.GetAllPackageData();

                // Every registered package of the prerequisite is queued for uninstall ahead of
                // anything installed.
                if (pkgData.Count != 0)
                {
                    CyProductPackage prodPkg = null;
                    foreach (CyRegPackageData pkgData1 in pkgData)
                    {
                        prodPkg = new CyProductPackage(pkgData1, product.ProductID);
                        details.AddProduct(prodPkg);
                    }
                }
                if (m_selectedNodes[index] != null)
                {
                    CyRelease rel = m_selectedNodes[index].Tag as CyRelease;
                    details.ReleaseId = rel.ReleaseID;
                    details.Upgrade = false;

                    //just install without any upgrade
                    if (product.State == CyPrerequisiteState.NOT_INSTALLED ||
                        product.State == CyPrerequisiteState.UPDATE_REQUIRED)
                    {
                        // An out-of-date prerequisite is marked as an upgrade, a missing one is a
                        // plain install. Other states skip the setup step but still process the
                        // package rows below.
                        if (product.State == CyPrerequisiteState.UPDATE_REQUIRED)
                        {
                            details.Upgrade = true;
                        }

                        string setuppath = product.SetupPath;
                        try
                        {
                            // If the setup file named by SetupPath is missing, its file name is
                            // replaced by an update file named after the catalog's current
                            // version. A path ending in setup.exe with CurrentVer 2.3 becomes the
                            // same folder with update_2.3.exe. A failure while checking keeps the
                            // original path.
                            if (!File.Exists(product.SetupPath))
                            {
                                string setupFile = string.Format("update_{0}.exe", m_catalogMgr.GetProductCatalog(product.ProductID).CurrentVer.ToString());
                                setuppath = product.SetupPath.Replace(Path.GetFileName(product.SetupPath), setupFile);
                            }
                        }
                        catch (Exception ex)
                        {
                            new CyErr(ex);
                        }
                        //create a einstallerprod
                        Uri url = new Uri(setuppath);
                        // The setup executable becomes an EXE package named after the original
                        // SetupPath file name but fetched from the possibly replaced path. It
                        // enters the download map but not the download size or count.
                        PackageVersion pv = new PackageVersion(Path.GetFileName(product.SetupPath), product.BrileRaMinVersion, url, string.Empty, BrileRaType.EXE, 0);
                        details.AddProduct(new CyProductPackage(pv, product.ProductID));
                        m_downloadOperations.Add(pv.Url.ToString(), product.ProductID);
                    }

                    foreach (CyTreeListViewNode node in m_selectedNodes[index].Nodes)
                    {
                        CyProductPackage prodPkg = null;
                        // Ticked optional rows and every non-check-box row are installed. Unlike
                        // the main product, installed versions are not compared here.
                        if (node[2] is CyTreeListViewCheckBoxCell)
                        {
                            CyTreeListViewCheckBoxCell checkBoxCell = node[2] as CyTreeListViewCheckBoxCell;
                            if (checkBoxCell.Checked)
                            {
                                PackageVersion pkgVer = checkBoxCell.Tag as PackageVersion;
                                prodPkg = new CyProductPackage(pkgVer, product.ProductID);
                                details.AddProduct(prodPkg);
                                m_downloadOperations.Add(pkgVer.Url.ToString(), product.ProductID);
                                m_catalogMgr.TotalDownloadPackageSize += pkgVer.VersionSize;
                                m_catalogMgr.NoOfPackagesToBeDownloaded += 1;
                            }
                        }
                        else
                        {
                            PackageVersion pkgVer = node[2].Tag as PackageVersion;
                            prodPkg = new CyProductPackage(pkgVer, product.ProductID);
                            if (prodPkg != null)
                            {
                                details.AddProduct(prodPkg);
                            }
                            m_downloadOperations.Add(pkgVer.Url.ToString(), product.ProductID);
                            m_catalogMgr.TotalDownloadPackageSize += pkgVer.VersionSize;
                            m_catalogMgr.NoOfPackagesToBeDownloaded += 1;
                        }
                    }
                }
                // A prerequisite with nothing queued adds no task.
                if (details.GetProductTask().Count != 0)
                {
                    m_productDetails.Add(product.ProductID, details);
                }
            }
        }
        #endregion

        /// <summary>
        /// Update the treelist view rows Currently using for the cmd line version only
        /// </summary>
        /// <param name="p"></param>
        public bool UpdateNode(string p)
        {
            // Finds the release node whose name equals p. If it is not the node now in the first
            // display slot, it is placed there and all its optional packages are ticked. Returns
            // false if the name is unknown or already displayed. SelectedNodes and the installed
            // node are left unchanged.
            CyTreeListViewNode node = m_displayNodes[0];
            foreach (KeyValuePair<string, CyTreeListViewNode> pnode in m_releaseNodes)
            {
                CyRelease rel = pnode.Value.Tag as CyRelease;
                if (rel.ReleaseName == p)
                {
                    if (node != pnode.Value)
                    {
                        m_displayNodes[0] = pnode.Value;
                        SelectCheckBoxes(pnode.Value);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Do you need to do anyting more than this basically this is used only for the cmd line version
        /// which has default everything
        /// </summary>
        /// <param name="nodes"></param>
        private void SelectCheckBoxes(CyTreeListViewNode nodes)
        {
            CyTreeListViewCheckBoxCell checkBoxCell;
            foreach (CyTreeListViewNode node in nodes.Nodes)
            {
                // Mandatory rows are skipped, since their cell at index 2 is not a check box.
                if (node[2] is CyTreeListViewCheckBoxCell)
                {
                    checkBoxCell = node[2] as CyTreeListViewCheckBoxCell;                  
                    checkBoxCell.Checked = true;
                }
            }

            nodes.ExpandAll();
        }
    }
}
