/*
 * Represents one version of a package with its download address, installer type, size, changelog
 * and install state, plus an optional version-level Dependency. Owner must be set before FindDeps
 * or GetTitle1 is used, since both read it; Package.Add sets it.
 */
using System;
using System.Collections.Generic;

namespace Galdenia.BrileRa.Core
{
    public class PackageVersion : HasName, GetTreeData
    {
        private string m_name;
        private Version m_versionNumber;
        private string m_changelog;
        private ulong m_versionSize;
        private Uri m_url;
        private BrileRaType m_installerType;

        private Dependency m_depends;
        private Package m_owner;

        /// <summary>
        /// Starts as NOT_INSTALLED; only PackageVersionState changes it.
        /// </summary>
        private VERSION_STATE m_state;

        
        //PUBLIC AND INTERNAL MEMBERS
        public Package Owner { get { return m_owner; } set { m_owner = value; } }
        public string Name { get { return m_name; } }
        public string DisplayName { get { return Name; } }
        public Version Version { get { return m_versionNumber; } }
        public Uri Url { get { return m_url; } }
        public BrileRaType InstallerType { get { return m_installerType; } }
        public ulong VersionSize { get { return m_versionSize; } }
        public VERSION_STATE PackageVersionState
        {
            get { return m_state; }
            set { m_state = value; }
        }        
        public PackageVersion(string name, Version version, Uri url, string changeLog, BrileRaType insType, ulong size)
        {
            m_name = name;
            m_versionNumber = version;
            m_url = url;
            m_changelog = changeLog;
            m_installerType = insType;
            m_versionSize = size;
            m_state = VERSION_STATE.NOT_INSTALLED;
        }

        /// <summary>
        /// Replaces any earlier Dependency.
        /// </summary>
        public void AddDep(Dependency d) 
        { 
            m_depends = d; 
        }
        
        public bool HasDep() 
        { 
            return (null != m_depends); 
        }

        /// <summary>
        /// Only this version's own packages, or an empty list when no Dependency is set.
        /// </summary>
        internal List<Package> GetDeps()
        {
            if (m_depends != null)
                return m_depends.GetDeps();
            else
                return new List<Package>();
        }

        /// <summary>
        /// Package-level ranges come first, then this version's; both reach GetDependencies, which
        /// merges ranges for the same package.
        /// </summary>
        internal List<PackageRange> FindDeps()
        {
            List<PackageRange> rangeList = new List<PackageRange>();
            rangeList.AddRange(m_owner.FindDeps());
            if (m_depends != null)
            {
                rangeList.AddRange(m_depends.FindDeps());
            }
            return rangeList;
        }

        public string GetTitle1
        {
            get { return m_owner.Name; }
        }

        public string GetTitle2
        {
            get { return Name; }
        }

        public string GetBodyText
        {
            get { return m_changelog; }
        }
    }
}
