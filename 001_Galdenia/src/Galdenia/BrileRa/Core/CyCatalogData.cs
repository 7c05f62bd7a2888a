/*
 * Holds a parsed product catalog: header values such as versions, vendor and product identity,
 * plus keyed tables of releases, licenses, packages and prerequisites that the Add methods fill
 * and the Get methods read. SortList copies releases into a sorted list on demand and fixes the
 * latest release that ReleaseList and GetLatestRelease return. CheckDepGraph must run after all
 * packages are added, because it numbers each package's Order in topological sequence.
 * GetDependencies relies on those numbers to walk from a version to the ranges it needs, merging
 * ranges aimed at the same package. The Add methods keep the first entry for a key rather than
 * replacing it.
 */
using NorleNo.Common.Base;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Resources;
using System.Windows.Forms;

namespace Galdenia.BrileRa.Core
{
    public class CyCatalogData
    {
        private int m_formatId;  // Catalog file format number
        private Version m_minimumVer;
        private Version m_currentVer;
        private string m_vender;
        private string m_venderDescript;
        private string m_orderCDLink;
        private string m_productName;
        /// <summary>
        /// Stays Guid.Empty until a caller assigns ProductGuid.
        /// </summary>
        private Guid m_productGuid = Guid.Empty;
        /// <summary>
        /// Keyed by ReleaseID and unordered, so SortList builds the ordered view.
        /// </summary>
        private Dictionary<uint, CyRelease> m_releases;
        /// <summary>
        /// Keyed by each license's DisplayName, which GetLicenseByName looks up.
        /// </summary>
        private Dictionary<string, License> m_licenses;
        private Dictionary<string, CyPrerequisiteData> m_prerequisiteDict;
        /// <summary>
        /// Keyed by PackageID; this is the only table CheckDepGraph reads when numbering packages.
        /// </summary>
        private Dictionary<string, Package> m_packageDict = new Dictionary<string, Package>();
        /// <summary>
        /// Element 0 of the sorted list as of the last SortList call, or null when no releases were
        /// stored.
        /// </summary>
        private CyRelease m_latestRelease;
        private bool m_externalApp;
        private bool m_errorParsing;
        /// <summary>
        /// Cache rebuilt by SortList; empty means it has not been built yet.
        /// </summary>
        private List<CyRelease> m_releaseSortedList;
        private List<CyNewProduct> m_newProductList;

        //Sorted Lists

        // Get the sorted Release List
        public List<CyRelease> ReleaseList
        {
            get
            {
                // Sorts only while the cache is empty, so releases added after the first sort show
                // up only after SortList is called again.
                if (m_releaseSortedList.Count == 0)
                    SortList();
                return m_releaseSortedList;
            }
        }

        public Version MinimumVer
        {
            get { return m_minimumVer; }
            set { m_minimumVer = value; }
        }

        public Version CurrentVer
        {
            get { return m_currentVer; }
            set { m_currentVer = value; }
        }

        public string Vender
        {
            get { return m_vender; }
            set { m_vender = value; }
        }

        public string VenderDescription
        {
            get { return m_venderDescript; }
            set { m_venderDescript = value; }
        }

        public string ProductName
        {
            get { return m_productName; }
            set { m_productName = value; }
        }

        public string OrderCDLink
        {
            get { return m_orderCDLink; }
            set { m_orderCDLink = value; }
        }

        public Guid ProductGuid
        {
            get { return m_productGuid; }
            set { m_productGuid = value; }
        }

        public bool IsExternalPackageAvialable
        {
            get { return m_externalApp; }
            set { m_externalApp = value; }
        }

        public int FormatId
        {
            // Write-only: the value is compared with the stored format number and a message box is
            // shown on a mismatch, but the value is never stored.
            set
            {
                if (m_formatId != value)
                    MessageBox.Show("The catalog Format is incorrect");
            }
        }

        public bool HasParsingError
        {
            get { return m_errorParsing; }
            set { m_errorParsing = value; }
        }

        public CyCatalogData()
        {
            m_releases = new Dictionary<uint, CyRelease>();
            m_licenses = new Dictionary<string, License>();
            m_prerequisiteDict = new Dictionary<string, CyPrerequisiteData>();
            m_releaseSortedList = new List<CyRelease>();
            m_newProductList = new List<CyNewProduct>();
            m_externalApp = false;
            m_errorParsing = false;
        }

        /// <summary>
        /// Returns false when the ReleaseID is already present (Dictionary.Add throws) or when
        /// release is null; the stored entry stays untouched.
        /// </summary>
        public bool AddReleases(CyRelease release)
        {
            try
            {
                m_releases.Add(release.ReleaseID, release);
            }
            catch (Exception e)
            {
                return false;
            }
            return true;
        }
        public List<CyNewProduct> NewProductList
        {
            get { return m_newProductList; }
        }

        public void AddNewProduct(CyNewProduct product)
        {
            m_newProductList.Add(product);
        }

        /// <summary>
        /// Raised for each package that AddPackage stores, so that a range naming it resolves.
        /// </summary>
        public event EventHandler<CyEventArgs<Package>> PackageAdded;

        /// <summary>
        /// A duplicate PackageID makes Add throw, so the first package stays and no event is
        /// raised; an exception thrown by a handler is swallowed as well.
        /// </summary>
        public void AddPackage(Package pack)
        {
            try
            {
                m_packageDict.Add(pack.PackageID, pack);
                if (PackageAdded != null)
                {
                    PackageAdded(this, new CyEventArgs<Package>(pack));
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Returns false on a duplicate display name or a null license, so the first license with a
        /// given name wins.
        /// </summary>
        public bool AddLicense(License lic)
        {
            try
            {
                // Add the License with the displayname
                m_licenses.Add(lic.DisplayName, lic);
            }
            catch (Exception e)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Triggers SortList only while the sorted cache is empty; otherwise returns the value
        /// fixed by the last sort.
        /// </summary>
        public CyRelease GetLatestRelease()
        {
            if (m_releaseSortedList.Count == 0)
            {
                SortList();
            }
            return m_latestRelease;
        }

        public CyRelease GetReleaseByID(uint releaseID)
        {
            if (m_releases.Count == 0)
                return null;
            try
            {
                CyRelease rel;
                if (m_releases.TryGetValue(releaseID, out rel))
                    return rel;
            }
            catch (Exception e)
            {
                
            }
            return null;
        }

        public List<Package> GetDependencies(Package pack)
        {
            return null;
        }

        /// <summary>
        /// A null name makes TryGetValue throw ArgumentNullException, which is caught, so both a
        /// null name and an unknown name give null.
        /// </summary>
        public License GetLicenseByName(string licenseName)
        {
            try
            {
                License lic;
                if (m_licenses.TryGetValue(licenseName, out lic))
                    return lic;
            }
            catch (Exception e)
            {
                
            }
            return null;
        }

        /// <summary>
        /// Numbers every stored package so that each one comes before the packages it depends on;
        /// GetDependencies asserts that ordering.
        /// </summary>
        public void CheckDepGraph()
        {
            Dictionary<Package, CyGraphNode<Package, int>> depDict = new Dictionary<Package, CyGraphNode<Package, int>>();
            CyGraph<Package, int> depGraph = new CyGraph<Package, int>(true);
            // Every package becomes a node first because the edge loop looks up both ends in
            // depDict; a dependency not stored in m_packageDict makes that lookup throw
            // KeyNotFoundException.
            foreach (Package node in m_packageDict.Values)
                depDict.Add(node, depGraph.AddNode(node)); //add all nodes

            //add edges to graph
            foreach (Package node1 in depDict.Keys)
            {
                List<Package> depedencies = node1.GetDeps();
                // Used as a set, so a package listed by several versions of node1 yields one edge
                // instead of several.
                Dictionary<Package, int> deps = new Dictionary<Package, int>();
                foreach (Package node2 in depedencies)
                {
                    if (!deps.ContainsKey(node2))  //create dependency edge
                    {
                        depGraph.AddEdge(depDict[node1], depDict[node2]);   //true distance is packages
                        deps.Add(node2, 0);
                    }
                }
            }

            CyGraphTopologicalSort<Package, int> sorter = new CyGraphTopologicalSort<Package, int>(depGraph);
            LinkedList<CyGraphNode<Package, int>> topoSorted = sorter.TopologicalSort();
            List<Package> order = new List<Package>();

            // An empty sort result, which CyTreeData reports as a cycle, leaves every Order as it
            // was.
            if (0 == topoSorted.Count)
            {
                return;
            }
            
            // Order follows position in the sort: the first package gets 0, the next 1, and so on;
            // the order list only supplies that count.
            do
            {
                Package p = topoSorted.First.Value.Data;
                p.Order = order.Count;
                order.Add(p);
                topoSorted.RemoveFirst();

            } while (topoSorted.Count > 0);
        }

        /// <summary>
        /// Copies all releases into the cache, sorts them with the comparer that the first release
        /// itself provides, then records index 0 as the latest.
        /// </summary>
        public void SortList()
        {
            Dictionary<uint, CyRelease>.ValueCollection values = m_releases.Values;
            m_releaseSortedList.Clear();
            foreach (CyRelease release in values)
            {
                m_releaseSortedList.Add(release);
            }
            // Sorting needs an element to supply the comparer, so an empty table clears the latest
            // release and stops here.
            if (m_releaseSortedList.Count == 0)
            {
                m_latestRelease = null;
                return;
            }
            m_releaseSortedList.Sort(m_releaseSortedList[0]);

            m_latestRelease = m_releaseSortedList[0];
        }

        /// <summary>
        /// A null ID throws inside TryGetValue and is caught, so it gives null just as an unknown
        /// ID does.
        /// </summary>
        public Package GetPackageByID(string packageID)
        {
            Package pack = null;
            try
            {
                m_packageDict.TryGetValue(packageID, out pack);
            }
            catch (Exception ex)
            {
            }
            return pack;
        }

        /// <summary>
        /// Returns a fresh list, so callers can change it without touching the table; the order is
        /// the dictionary's enumeration order.
        /// </summary>
        public List<Package> GetAllPackages()
        {
            List<Package> packageList = new List<Package>();
            foreach (Package pack in m_packageDict.Values)
            {
                packageList.Add(pack);
            }
            return packageList;
        }

        /// <summary>
        /// Walks from item through its required ranges and returns, in ascending Order, one range
        /// per package still to install; null means a range with no package or a merged range that
        /// is not Valid. Packages whose installed version lies in the range are skipped. Example: A
        /// (Order 0) needs B (1) and C (2), and B needs C. The first pass queues keys 1 and 2 and
        /// takes B. The second pass merges B's range for C into key 2 and takes C. The third pass
        /// finds nothing, giving [B, C].
        /// </summary>
        public List<PackageRange> GetDependencies(PackageVersion item, List<PackageVersion> alreadyInstalled)
        {
            // Maps each package to its first listed installed version; a null list throws inside
            // the loop and leaves the map empty, so nothing is filtered.
            Dictionary<Package, PackageVersion> already = new Dictionary<Package, PackageVersion>();
            try
            {
                foreach (PackageVersion p in alreadyInstalled)
                    if (!already.ContainsKey(p.Owner))
                        already.Add(p.Owner, p);
            }
            catch
            {
                //as good as it gets, don't set up filter          
            }

            // Keyed by Order, so Values[0] is always the pending package with the lowest Order.
            SortedList<int, PackageRange> reqsSorted = new SortedList<int, PackageRange>();
            List<PackageRange> restSorted = new List<PackageRange>();
            while (null != item)
            {
                List<PackageRange> deps = item.FindDeps();
                foreach (PackageRange rg in deps)
                {
                    Package req = rg.Package;
                    // A package missing from the catalog is a conflict too.
                    if (req == null)
                    {
                        return null;
                    }
                    if (already.ContainsKey(req) && rg.IsContained(already[req]))
                        continue;       //already installed, skip
                    // A dependency must carry a higher Order than its dependent, which holds after
                    // CheckDepGraph. Because packages are taken lowest first, every dependent of a
                    // package is processed, and its range merged here, before that package is
                    // taken.
                    int orn = req.Order;
                    Trace.Assert(orn > item.Owner.Order);
                    if (!reqsSorted.ContainsKey(orn))
                        reqsSorted.Add(orn, rg);
                    else
                        reqsSorted[orn] = PackageRange.Combine(reqsSorted[orn], rg);
                    if (!reqsSorted[orn].Valid || reqsSorted[orn].Package == null)
                    {
                        return null;
                    }
                }

                // Drops the entry of the package just walked; its range was already appended to
                // the result when it was chosen.
                reqsSorted.Remove(item.Owner.Order);

                if (reqsSorted.Count > 0)     //something left on list
                {                              //take the first
                    PackageRange best = reqsSorted.Values[0];

                    // Continues from the range's MaxVersion when it is set, otherwise from the
                    // package's newest version.
                    if (best.MaxVersion != null)
                    {
                        restSorted.Add(best);
                        item = best.MaxVersion;
                    }
                    else
                    {
                        restSorted.Add(best);
                        item = best.Package.GetLatest();
                    }
                }
                else
                    item = null;                //end loop
            }
            return restSorted;
        }


        /// <summary>
        /// Copy of the stored prerequisites in dictionary order.
        /// </summary>
        public List<CyPrerequisiteData> GetAllPrerequisites()
        {
            List<CyPrerequisiteData> preqList = new List<CyPrerequisiteData>();
            foreach (KeyValuePair<string, CyPrerequisiteData> item in m_prerequisiteDict)
            {
                preqList.Add(item.Value);
            }
            return preqList;
        }

        /// <summary>
        /// Null for an unknown ID, and also for a null ID, since that exception is caught.
        /// </summary>
        public CyPrerequisiteData GetPrerequisiteByID(string prereqID)
        {
            CyPrerequisiteData prereq = null;
            try
            {
                m_prerequisiteDict.TryGetValue(prereqID, out prereq);
            }
            catch (Exception ex)
            {
            }
            return prereq;
        }

        /// <summary>
        /// Keyed by PrerequisiteID; a duplicate or null entry is dropped without notice, so the
        /// first one stays.
        /// </summary>
        public void AddPrerequisite(CyPrerequisiteData prerequisite)
        {
            try
            {
                m_prerequisiteDict.Add(prerequisite.PrerequisiteID, prerequisite);
            }
            catch
            {
            }
        }
    }
}
