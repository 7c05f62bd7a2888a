/*
 * Describes one installable package: its identity flags, the licenses it requires, its versions
 * kept sorted by Version, and an optional package-level Dependency. Adding a version makes this
 * package its Owner and raises AddVersion through CyTreeData.RaiseEvent. GetDeps gathers the
 * packages named by every version and by the package Dependency, for graph building. FindDeps
 * returns only the package-level ranges, which each PackageVersion puts ahead of its own. Order is
 * assigned by CheckDepGraph.
 */
using NorleNo.Common.Base;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Galdenia.BrileRa.Core
{
    public class Package : HasName, GetTreeData
    {
        private event EventHandler<CyEventArgs<PackageVersion>> m_addVersionEvent;

        /// <summary>
        /// Topological position written by CheckDepGraph; a lower value means GetDependencies takes
        /// the package earlier.
        /// </summary>
        private int m_order;
        private string m_name;
        private string m_displayName;
        private string m_description;
        private string m_packageID;
        private bool m_typical;
        private bool m_externalApp;
        private bool m_mandatory;
        private List<License> m_reqLiceses = new List<License>();

        /// <summary>
        /// Ascending by Version, so the last value is the newest.
        /// </summary>
        private SortedList<Version, PackageVersion> m_versionsList = new SortedList<Version, PackageVersion>();
        private Dependency m_depends;

        private readonly object m_eventLock = new object();

        public Package(string name, bool typical, string description, string packageID, bool externalApp, bool mandatory)
        {
            m_name = name;
            m_displayName = name;
            m_typical = typical;
            m_packageID = packageID;
            m_description = description;
            m_externalApp = externalApp;
            m_mandatory = mandatory;
        }

        //PUBLIC AND INTERNAL MEMBERS
        internal int Order { get { return m_order; } set { m_order = value; } }
        public string Name { get { return m_name; } }
        public string Description { get { return m_description; } }
        public bool Typical { get { return m_typical; } }
        public IEnumerable<License> ReqLiceses { get { return m_reqLiceses; } }
        public string PackageID { get { return m_packageID; } }
        public List<PackageVersion> VersionsList 
        {
            // Builds a new list in descending Version order, so index 0 is the newest version.
            get
            {
                List<PackageVersion> pkgVersion = new List<PackageVersion>();
                for (int i = m_versionsList.Count - 1; i >= 0; i--)
                {
                    pkgVersion.Add(m_versionsList.Values[i]);
                }
                return pkgVersion; 
            }
        }
        public string DisplayName { get { return m_displayName; } }
        public bool ExternalApp { get { return m_externalApp; } }
        public bool Mandatory { get { return m_mandatory; } }
        public event EventHandler<CyEventArgs<PackageVersion>> AddVersion
        {
            add
            {
                lock (m_eventLock)
                {
                    m_addVersionEvent += value;
                }
            }
            remove
            {
                lock (m_eventLock)
                {
                    m_addVersionEvent -= value;
                }
            }
        }

        /// <summary>
        /// SortedList.Add throws ArgumentException for a version already present, before Owner is
        /// set or the event is raised.
        /// </summary>
        public void Add(PackageVersion v)
        {
            m_versionsList.Add(v.Version, v);
            v.Owner = this;
            CyTreeData.RaiseEvent<CyEventArgs<PackageVersion>>(m_addVersionEvent, this, new CyEventArgs<PackageVersion>(v), m_eventLock);
        }

        /// <summary>
        /// May list a package more than once when several versions need it; CheckDepGraph filters
        /// such repeats.
        /// </summary>
        public List<Package> GetDeps()
        {
            List<Package> packageList = new List<Package>();

            foreach (PackageVersion pv in m_versionsList.Values)
            {
                packageList.AddRange(pv.GetDeps());
            }

            if (m_depends != null)
            {
                packageList.AddRange(m_depends.GetDeps());
            }

            return packageList;
        }

        public PackageVersion GetVersion(Version version)
        {
            PackageVersion pv = null;
            if (m_versionsList.TryGetValue(version, out pv))
                return pv;
            return null;
        }

        /// <summary>
        /// Ignores a license already present, compared by Equals.
        /// </summary>
        public void Add(License l)
        {
            if (!m_reqLiceses.Contains(l))
                m_reqLiceses.Add(l);
        }

        /// <summary>
        /// Same list object as ReqLiceses, so callers can change it.
        /// </summary>
        public List<License> Licenses
        {
            get { return m_reqLiceses; }
        }

        /// <summary>
        /// Replaces any earlier package-level Dependency.
        /// </summary>
        public void Add(Dependency d) { m_depends = d; }
        public bool HasDep() { return (null != m_depends); }

        /// <summary>
        /// Throws ArgumentOutOfRangeException when no version has been added.
        /// </summary>
        public PackageVersion GetLatest()
        {
            return m_versionsList.Values[m_versionsList.Count - 1];
        }

        /// <summary>
        /// Only package-level ranges; PackageVersion.FindDeps adds them to its own.
        /// </summary>
        internal List<PackageRange> FindDeps()
        {
            List<PackageRange> rangeList = new List<PackageRange>();
            if (m_depends != null)
            {
                rangeList.AddRange(m_depends.FindDeps());
            }
            return rangeList;
        }
        public string GetTitle1
        {
            get { return Name; }
        }

        public string GetTitle2
        {
            get { return ""; }
        }

        public string GetBodyText
        {
            get { return Description; }
        }
    }
}
