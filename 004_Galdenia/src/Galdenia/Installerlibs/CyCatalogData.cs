using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;

using NorleNo.Common.Base;

namespace Galdenia.Installerlibs
{
    /// <summary>
    /// Holds the parsed catalog: releases keyed by ID, licences and packages keyed by display name,
    /// and the release list sorted newest first.
    /// </summary>
    public class CyCatalogData
    {
    #region Keys
        // Contains the release
        Dictionary<uint, CyRelease> m_releases;
        // Contains the list of licences
        Dictionary<string, License> m_licenses;

        Dictionary<string, Package> m_packageDict = new Dictionary<string, Package>();

        // This contains only the distinct release name which can be used in GUI
        List<CyRelease> m_releaseSortedList;
        private CyRelease m_latestRelease;
        bool m_externalApp;

        private int m_formatId;
        private Version m_minimumVer;
        private Version m_currentVer;
        private string m_vender;
        private string m_venderDescript;
        private string m_productName;
        private Guid m_productGuid = Guid.Empty;

        //  This contains true in case we ran into any parsing error 
        private bool m_errorParsing = false;
    #endregion 
    #region Properties
        /// <summary>
        /// This returns the Releasename versus release notes list for display
        /// </summary>
        public List<CyRelease> ReleaseList
        {
            get
            {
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
      
      /// <summary>
      /// This setter never stores the value, so m_formatId stays 0 and any nonzero format ID shows
      /// the warning.
      /// </summary>
      public int FormatId
      {
        set
        {
          if (m_formatId != value)
          {
            MessageBox.Show("The catalog Format is incorrect");
          }
        }
      }

      // Will be set to true in case any parsing error occurs
      // This is used to indicate whether the catalog downloaded successfully
      public bool HasParsingError
      {
          get { return m_errorParsing; }
          set { m_errorParsing = value; }
      }
 #endregion

    #region Constructors
        public CyCatalogData()
        {
            m_releases = new Dictionary<uint, CyRelease>();
            m_licenses = new Dictionary<string, License>();
            m_releaseSortedList = new List<CyRelease>();
            m_externalApp = false;
            m_errorParsing = false;
        }
    #endregion

        #region Public Method

        /// <summary>
        /// This method adds the Release to the catalog
        /// </summary>
        /// <param name="release"></param>

        public bool AddReleases(CyRelease release)
        {
            try
            {
                m_releases.Add(release.ReleaseID, release);
            }
            catch (Exception)
            {

                return false;
            }

            return true;
        }

        /// <summary>
        /// A second package with the same display name is dropped silently, and the first one is
        /// kept.
        /// </summary>
        public void AddPackage(Package pack)
        {
            try
            {
                m_packageDict.Add(pack.DisplayName, pack);
            }
            catch (Exception)
            {


            }

        }

        /// <summary>
        /// Returns false when a licence with the same display name is already present.
        /// </summary>
        public bool AddLicense(License lic)
        {
            try
            {
                m_licenses.Add(lic.DisplayName, lic);
            }
            catch (Exception)
            {

                return false;
            }
            return true;
        }

        /// <summary>
        /// Sorts lazily only while the sorted list is empty, so releases added after the first sort
        /// are not seen until SortList is called again.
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
            // If the package has no releases, just return null right away
            if (m_releases.Count == 0)
            {
                return null;
            }
            try
            {
                
                if (m_releases.ContainsKey(releaseID))
                {
                    return m_releases[releaseID];
                }
            }
            catch (Exception)
            {

            }
            return null;
        }


        public List<Package> GetDependencies(Package pack)
        {


            return null;
        }

        public License GetLicenseByName(string licenseName)
        {
            try
            {
                if (m_licenses.ContainsKey(licenseName))
                {
                    return m_licenses[licenseName];
                }
            }
            catch (Exception)
            {

            }
            return null;
        }

      /// <summary>
      /// Numbers every package in dependency order by setting Package.Order from a topological sort
      /// of the dependency graph.
      /// </summary>
      public void CheckDepGraph()
      {
        // This dictionary is to store the node with its package 
        // This is done in order to get the node with the package quickly.
        Dictionary<Package, CyGraphNode<Package, int>> nodeDic =
          new Dictionary<Package, CyGraphNode<Package, int>>();

        // Create the graph here 
        CyGraph<Package, int> graph = new CyGraph<Package, int>(true);

        // Add all the nodes in the graph with node<Packege,int> and int -> Dummy
        // Kind of initialising the graph
        foreach (Package item in m_packageDict.Values)
        {
          // Every package must be a node before any edge is added, because the edge loop looks
          // both ends up in nodeDic.
          nodeDic.Add(item, graph.AddNode(item));
        }

        // For each node now find its dependency & call addEdge
        // For the destination you wil get the package and from dictionary get the equivalent node
        // & then call add edge
        
        foreach (Package packIter in nodeDic.Keys)
        {
          // A dependency on a package that is not in the catalog makes the nodeDic lookup below
          // throw.
          List<Package> packageDeps = packIter.GetDeps();

          // Used as a set so that a dependency listed twice adds only one edge.
          Dictionary<Package, int> dummy = new Dictionary<Package, int>();

          foreach (Package pack in packageDeps)
          {
              if (dummy.ContainsKey(pack) == false)
              {
                  graph.AddEdge(nodeDic[packIter], nodeDic[pack]);
                  dummy.Add(pack, 0);
              }
          }
        }

        // Now call the topological sort with this graph this will give us the package order boss !
        CyGraphTopologicalSort<Package, int> topoSorter = new CyGraphTopologicalSort<Package, int>(graph);

        // Here we dont care about the return value we need to just set the
        // Topological order number in the Package which we add to the graph.
        LinkedList<CyGraphNode<Package, int>> topologicalPackages = topoSorter.TopologicalSort();

        List<Package> packList = new List<Package>();
        if (topologicalPackages.Count == 0)
        {

        }
        else
        {
            do
            {
                Package pack = topologicalPackages.First.Value.Data;
                // Order is the position in the topological result, counting from 0.
                // GetDependencies relies on this numbering.
                pack.Order = packList.Count;
                packList.Add(pack);
                topologicalPackages.RemoveFirst();
            } while (topologicalPackages.Count > 0);
        }




      }

        public void SortList()
        {
            m_releaseSortedList.Clear();
            // First get all the release added to the list
            foreach (CyRelease release in m_releases.Values)
            {
                    m_releaseSortedList.Add(release);
            }

            if (m_releaseSortedList.Count == 0)
            {
                m_latestRelease = null;
                return;
            }

            // Any element can serve as the comparer because Compare only reads its arguments.
            // Index 0 then holds the newest release.
            m_releaseSortedList.Sort(m_releaseSortedList[0]);
            m_latestRelease = m_releaseSortedList[0];
        }

        public Package GetPackageByName(string packageName)
        {
            Package item = null;

            try
            {
                m_packageDict.TryGetValue(packageName, out item);
            }
            catch(Exception)
            {

            }
            // If nothing found null is returned
            return item;
        }

        public List<Package> GetAllPackages()
        {
            List<Package> packages = new List<Package>();

            foreach (Package pack in m_packageDict.Values)
            {
                packages.Add(pack);
            }
            return packages;
        }

        /// <summary>
        /// Walks the dependency chain of a package version and returns the package ranges to
        /// install. It returns null when two ranges for one package cannot be combined, or when a
        /// range has no package.
        /// </summary>
        public List<PackageRange> GetDependencies(Galdenia.Installerlibs.PackageVersion item, List<Galdenia.Installerlibs.PackageVersion> alreadyInstalled)
        {
            Dictionary<Package, PackageVersion> HasInstalled = new Dictionary<Package, PackageVersion>();      
            try
            {
                // Keeps only the first installed version seen for each package.
                foreach (PackageVersion items in alreadyInstalled)
                {
                    if (HasInstalled.ContainsKey(items.Owner) == false)
                    {
                        HasInstalled.Add(items.Owner, items);
                    }
                }
            }
            catch { }
            SortedList<int, PackageRange> deps = new SortedList<int, PackageRange>();
            List<PackageRange> ans = new List<PackageRange>();

            while (item != null)
            {
                List<PackageRange> curDeps = item.FindDeps();

                foreach (PackageRange curDep in curDeps)
                {
                    if (curDep.Package == null)
                        return null;

                    // A dependency is skipped when the installed version already falls inside the
                    // required range.
                    if ((HasInstalled.ContainsKey(curDep.Package) == true) && (curDep.IsContained(HasInstalled[curDep.Package]) == true))
                        continue;

                    // Keying by Order means the sorted list always yields the next dependency in
                    // install order.
                    int key = curDep.Package.Order;

                    // Each dependency must come after its dependent in the topological order,
                    // which CheckDepGraph must already have set up.
                    Trace.Assert(key > item.Owner.Order);

                    if (deps.ContainsKey(key) == false)
                        deps.Add(key, curDep);
                    else
                        deps[key] = PackageRange.Combine(deps[key], curDep);

                    if (deps[key].Valid == false)
                        return null;

                    if (deps[key].Package == null)
                        return null;
                }

                deps.Remove(item.Owner.Order);

                if (deps.Count > 0)
                {
                    // Takes the dependency with the lowest order. It uses the range's highest
                    // allowed version, or the package's latest when there is no upper bound.
                    PackageRange dep = deps.Values[0];
                    if (dep.MaxVersion != null)
                    {
                        ans.Add(dep);
                        item = dep.MaxVersion;
                    }
                    else
                    {
                        ans.Add(dep);
                        item = dep.Package.GetLatest();
                    }
                }
                else
                    item = null;
            }

            return ans;
        }

        #endregion
    }
}
