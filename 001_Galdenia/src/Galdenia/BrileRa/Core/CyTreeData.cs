/*
 * Keeps a package tree in memory: packages, groups and licenses are stored by name, and each
 * stored package or group raises an event. Problems are reported through the Error event instead
 * of as exceptions. All events share one lock that guards subscription and the read of the handler
 * list in RaiseEvent. CheckDepGraph gives each package an Order by topological sort and caches
 * that sequence; AllPackages and GetAllLatest rebuild it when the package count has changed. The
 * GetDependencies overloads walk version ranges in that Order, and GetAllLatest uses a temporary
 * package to gather the versions that a Dependency built from this tree requires.
 */
using NorleNo.Common.Base;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;

namespace Galdenia.BrileRa.Core
{
    public class CyTreeData
    {
        //private events
        private event EventHandler<CyEventArgs<string>> m_errorEvent;
        /// <summary>
        /// Together with m_errorEvent, these are the backing delegates for the Error, AddPackage
        /// and AddGroup events, read and written only under m_eventLock.
        /// </summary>
        private event EventHandler<CyEventArgs<Package>> m_addPackageEvent;
        private event EventHandler<CyEventArgs<Group>> m_addGroupEvent;

        //private data
        private int m_formatId;
        private Version m_minimumVer;
        private Version m_currentVer;
        private string m_vender;
        private string m_venderDescript;
        private string m_productName;
        private Guid m_productGuid = Guid.Empty;
        /// <summary>
        /// Only ever set to a non-null group, through RootGroup.
        /// </summary>
        private Group m_rootGroup;

        /// <summary>
        /// Packages in topological order as left by CheckDepGraph; it is empty after a cycle and
        /// stale once its count differs from m_packageDict.
        /// </summary>
        private List<Package> m_topoOrder = new List<Package>();
        /// <summary>
        /// All three tables are keyed by Name; Add reports a duplicate through Error and keeps the
        /// first entry.
        /// </summary>
        private Dictionary<string, Package> m_packageDict = new Dictionary<string, Package>();
        private Dictionary<string, Group> m_groupDict = new Dictionary<string, Group>();
        private Dictionary<string, License> m_licenseDict = new Dictionary<string, License>();

        private readonly object m_eventLock = new object();

        public Version MinimumVer { get { return m_minimumVer; } set { m_minimumVer = value; } }
        public Version CurrentVer { get { return m_currentVer; } set { m_currentVer = value; } }
        public string Vender { get { return m_vender; } set { m_vender = value; } }
        public string VenderDescription { get { return m_venderDescript; } set { m_venderDescript = value; } }
        public string ProductName { get { return m_productName; } set { m_productName = value; } }
        public Guid ProductGuid { get { return m_productGuid; } set { m_productGuid = value; } }

        public int FormatId
        {
            // Write-only: a value different from the stored format number raises Error, and the
            // value is never stored.
            set
            {
                if (m_formatId != value)
                    Complain(this, "Format id does not match expected value");
            }
        }

        public Group RootGroup
        {
            get { return m_rootGroup; }
            // A null group is reported through Error and the previous root stays.
            set
            {
                if (value == null)
                    Complain(this, "Root group not specified");
                else
                    m_rootGroup = value;
            }
        }

        /// <summary>
        /// Copies the delegate under the lock the accessors use, so a concurrent add or remove
        /// cannot change it mid-read. It then invokes the copy outside the lock; with no
        /// subscribers nothing happens.
        /// </summary>
        public static void RaiseEvent<T>(EventHandler<T> eventToRaise, object sender,
                                                    T eventArgs, object eventLock) where T : EventArgs
        {
            EventHandler<T> eventHandler;
            lock (eventLock)
            {
                eventHandler = eventToRaise;
            }

            if (null != eventHandler) eventHandler(sender, eventArgs);
        }

        /// <summary>
        /// Same numbering as CyCatalogData.CheckDepGraph, but over packages keyed by Name; it
        /// replaces m_topoOrder and reports a cycle through Error.
        /// </summary>
        public void CheckDepGraph()
        {
            Dictionary<Package, CyGraphNode<Package, int>> depDict = new Dictionary<Package, CyGraphNode<Package, int>>();
            CyGraph<Package, int> depGraph = new CyGraph<Package, int>(true);
            // Each dependency must be stored here, or the depDict lookup below throws
            // KeyNotFoundException, which this method does not catch.
            foreach (Package node in m_packageDict.Values)
                depDict.Add(node, depGraph.AddNode(node)); //add all nodes

            //add edges to graph
            foreach (Package node1 in depDict.Keys)
            {
                List<Package> depedencies = node1.GetDeps();
                // Set of targets already linked from node1, so repeated dependencies add only one
                // edge.
                Dictionary<Package, int> deps = new Dictionary<Package, int>();
                foreach (Package node2 in depedencies)
                {
                    if (deps.ContainsKey(node2) == false)  //create dependency edge
                    {
                        depGraph.AddEdge(depDict[node1], depDict[node2]);   //true distance is packages
                        deps.Add(node2, 0);
                    }
                }
            }

            CyGraphTopologicalSort<Package, int> sorter = new CyGraphTopologicalSort<Package, int>(depGraph);
            LinkedList<CyGraphNode<Package, int>> topoSorted = sorter.TopologicalSort();
            m_topoOrder = new List<Package>();

            // An empty sort result is treated as a cycle: m_topoOrder stays empty and no Order is
            // changed.
            if (0 == topoSorted.Count)
            {
                Complain(this, "Graph contains a cycle");
                return;
            }
            do
            {
                Package p = topoSorted.First.Value.Data;
                // Order equals the position in m_topoOrder, so AllPackages lists dependents before
                // the packages they depend on.
                p.Order = m_topoOrder.Count;
                m_topoOrder.Add(p);
                topoSorted.RemoveFirst();

            } while (topoSorted.Count > 0);
        }

        /// <summary>
        /// Same walk as CyCatalogData.GetDependencies, with each failure reported through Error
        /// before null is returned; it returns the ranges still needed in ascending Order and skips
        /// packages whose installed version fits the range.
        /// </summary>
        public List<PackageRange> GetDependencies(PackageVersion item, List<PackageVersion> alreadyInstalled)
        {
            Dictionary<Package, PackageVersion> already = new Dictionary<Package, PackageVersion>();
            try
            {
                // The first installed version per package wins; a null list throws here, and the
                // catch leaves the filter empty.
                foreach (PackageVersion p in alreadyInstalled)
                    if (!already.ContainsKey(p.Owner))
                        already.Add(p.Owner, p);
            }
            catch
            {
                //as good as it gets, don't set up filter          
            }

            SortedList<int, PackageRange> reqsSorted = new SortedList<int, PackageRange>();
            List<PackageRange> restSorted = new List<PackageRange>();
            while (null != item)
            {
                List<PackageRange> deps = item.FindDeps();
                foreach (PackageRange rg in deps)
                {
                    Package req = rg.Package;
                    if (req == null)
                    {
                        Complain(this, "Bad dependency");
                        return null;
                    }
                    if (already.ContainsKey(req) && rg.IsContained(already[req]))
                        continue;       //already installed, skip
                    int orn = req.Order;
                    // Holds once CheckDepGraph has numbered the packages, since a dependency
                    // always sorts after its dependent.
                    Trace.Assert(orn > item.Owner.Order);
                    if (!reqsSorted.ContainsKey(orn))
                        reqsSorted.Add(orn, rg);
                    else
                        reqsSorted[orn] = PackageRange.Combine(reqsSorted[orn], rg);
                    // A range that is not Valid after merging, or that has lost its package, ends
                    // the walk with Error and null.
                    if (!reqsSorted[orn].Valid || reqsSorted[orn].Package == null)
                    {
                        Complain(this, "Bad dependency");
                        return null;
                    }
                }

                // The current package's own key leaves the queue; every remaining key is higher,
                // so no package is taken twice.
                reqsSorted.Remove(item.Owner.Order);

                if (reqsSorted.Count > 0)     //something left on list
                {                              //take the first
                    PackageRange best = reqsSorted.Values[0];

                    // The next item is the range's MaxVersion when set, otherwise the package's
                    // newest version.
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
        /// Like the overload above but with no installed filter and no null-package check, so every
        /// range must name a package; GetAllLatest calls this one. Ranges for the same package are
        /// still merged by Order before that package is taken.
        /// </summary>
        public List<PackageRange> GetDependencies(PackageVersion item)
        {
            SortedList<int, PackageRange> reqsSorted = new SortedList<int, PackageRange>();
            List<PackageRange> restSorted = new List<PackageRange>();
            while (null != item)
            {
                List<PackageRange> deps = item.FindDeps();
                foreach (PackageRange rg in deps)
                {
                    Package req = rg.Package;

                    int orn = req.Order;
                    Trace.Assert(orn > item.Owner.Order);
                    if (!reqsSorted.ContainsKey(orn))
                        reqsSorted.Add(orn, rg);
                    else
                        reqsSorted[orn] = PackageRange.Combine(reqsSorted[orn], rg);
                    if (!reqsSorted[orn].Valid || reqsSorted[orn].Package == null)
                    {
                        Complain(this, "Bad dependency");
                        return null;
                    }
                }

                // Removing the current key keeps the queue limited to packages not yet taken.
                reqsSorted.Remove(item.Owner.Order);

                if (reqsSorted.Count > 0)     //something left on list
                {                              //take the first
                    PackageRange best = reqsSorted.Values[0];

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
        /// Sends the message to Error subscribers; with none attached it is dropped.
        /// </summary>
        internal void Complain(object complaintant, string message)
        {
            RaiseEvent<CyEventArgs<string>>(m_errorEvent, complaintant, new CyEventArgs<string>(message), m_eventLock);
        }

        //public
        public event EventHandler<CyEventArgs<string>> Error
        {
            add
            {
                lock (m_eventLock)
                {
                    m_errorEvent += value;
                }
            }
            remove
            {
                lock (m_eventLock)
                {
                    m_errorEvent -= value;
                }
            }
        }

        /// <summary>
        /// Raised by Add(Package) after the package is stored.
        /// </summary>
        public event EventHandler<CyEventArgs<Package>> AddPackage
        {
            add
            {
                lock (m_eventLock)
                {
                    m_addPackageEvent += value;
                }
            }
            remove
            {
                lock (m_eventLock)
                {
                    m_addPackageEvent -= value;
                }
            }
        }

        /// <summary>
        /// Raised by Add(Group) after the group is stored.
        /// </summary>
        public event EventHandler<CyEventArgs<Group>> AddGroup
        {
            add
            {
                lock (m_eventLock)
                {
                    m_addGroupEvent += value;
                }
            }
            remove
            {
                lock (m_eventLock)
                {
                    m_addGroupEvent -= value;
                }
            }
        }

        /// <summary>
        /// Keyed by Name. A duplicate name makes Add throw, the message goes to Error, and no event
        /// is raised; an exception from an AddPackage handler is reported the same way.
        /// </summary>
        public void Add(Package p)
        {
            try
            {
                if (p == null)
                    Complain(this, "Package to add is null");
                else
                {
                    m_packageDict.Add(p.Name, p);
                    RaiseEvent<CyEventArgs<Package>>(m_addPackageEvent, this, new CyEventArgs<Package>(p), m_eventLock);
                }
            }
            catch (Exception ex)
            {
                Complain(this, ex.Message);
            }
        }

        /// <summary>
        /// Same rules as Add(Package), applied to groups and the AddGroup event.
        /// </summary>
        public void Add(Group g)
        {
            try
            {
                if (g == null)
                    Complain(this, "Group to add is null");
                else
                {
                    m_groupDict.Add(g.Name, g);
                    RaiseEvent<CyEventArgs<Group>>(m_addGroupEvent, this, new CyEventArgs<Group>(g), m_eventLock);
                }
            }
            catch (Exception ex)
            {
                Complain(this, ex.Message);
            }
        }

        /// <summary>
        /// For each package the dummy's Dependency reaches, returns the range's MaxVersion or else
        /// the newest version, in Order. Example: if the walk yields a range for B without a
        /// MaxVersion and a range for C whose MaxVersion is 2.0, the result is [B's latest, C 2.0].
        /// </summary>
        public List<PackageVersion> GetAllLatest()
        {
            List<PackageVersion> restSorted = new List<PackageVersion>();

            if(m_topoOrder == null || m_topoOrder.Count != m_packageDict.Count)
                CheckDepGraph();

            // The dummy gets one version so that VersionsList[0] can start the walk, and the
            // Dependency built from this tree supplies its ranges.
            Package dummyPkg = new Package("dummy", false, "", "", false, false);
            Dependency depTree = new Dependency(this);
            dummyPkg.Add(new PackageVersion("1.0", new Version("1.0"), new Uri("http://www/blah"), "", BrileRaType.NOT_SPECIFIED, 0));

            dummyPkg.Add(depTree);

            // Add throws, with no catch here, if that key already exists. The dummy must be
            // present before CheckDepGraph so that it gets an Order lower than every package it
            // needs.
            m_packageDict.Add("BrileRaLibsDummyPackage", dummyPkg);  //temporarily add dummy package, remove later

            CheckDepGraph();

            // GetDependencies returns null on a conflicting range, which it reports through Error;
            // nothing is then added, and the dummy is still removed below.
            List<PackageRange> installed = GetDependencies(dummyPkg.VersionsList[0]);
            if (installed == null)
                installed = new List<PackageRange>();

            foreach (PackageRange p in installed)
            {
                if (null == p.MaxVersion)
                    restSorted.Add(p.Package.GetLatest());
                else
                    restSorted.Add(p.MaxVersion);
            }

            // Removing the dummy and renumbering keeps it out of AllPackages and out of later
            // Order values.
            m_packageDict.Remove("BrileRaLibsDummyPackage");    //remove dummy package
            CheckDepGraph();

            return restSorted;
        }

        public IEnumerable<Package> AllPackages
        {
            get
            {
                // Rebuilt whenever the cached sequence's size differs from the package count;
                // after a cycle it stays empty, so each read retries the sort.
                if (m_topoOrder == null || m_topoOrder.Count != m_packageDict.Count)
                    CheckDepGraph();
                return m_topoOrder;
            }
        }

        /// <summary>
        /// Keyed by Name; duplicates and nulls go to Error and the first license stays.
        /// </summary>
        public void Add(License l)
        {
            try
            {
                if (l == null)
                    Complain(this, "License to add is null");
                else
                {
                    m_licenseDict.Add(l.Name, l);
                }
            }
            catch (Exception ex)
            {
                Complain(this, ex.Message);
            }
        }

        /// <summary>
        /// Null for a null or unknown name.
        /// </summary>
        public Package GetPackageByName(string name)
        {
            if (name == null)
                return null;
            Package p = null;
            if (m_packageDict.TryGetValue(name, out p))
                return p;
            return null;
        }

        /// <summary>
        /// No null guard here: a null name throws ArgumentNullException from the dictionary, and
        /// the same holds for GetLicenseByName.
        /// </summary>
        public Group GetGroupByName(string name)
        {
            Group g = null;
            if (m_groupDict.TryGetValue(name, out g))
                return g;
            return null;
        }

        public License GetLicenseByName(string name)
        {
            License l = null;
            if (m_licenseDict.TryGetValue(name, out l))
                return l;
            return null;
        }
    }
}
