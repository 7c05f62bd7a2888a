/*
 * Describes a span of versions of one package, named by string and bounded by an optional minimum
 * and maximum. On construction it resolves the name against the catalog and then each bound
 * against that package's versions, and it waits on PackageAdded and AddVersion events for whatever
 * is not there yet. Package returns the package only once every given bound has been matched.
 * IsContained tests a version against the raw bounds, and Combine intersects two ranges.
 */
using System;
using System.Diagnostics;


namespace Galdenia.BrileRa.Core
{
    public class PackageRange
    {
        private CyCatalogData m_owner;
        private string m_packageName;
        private Version m_rawMinVersion;
        private Version m_rawMaxVersion;

        private Package m_package;
        private PackageVersion m_minVersion;
        private PackageVersion m_maxVersion;

        /// <summary>
        /// Becomes true once every given bound is resolved; until then Package reports null.
        /// </summary>
        private bool m_ready = false;
        public Uri Url
        {
            // This needs a range with a maximum bound that has already been matched.
            get { return m_maxVersion.Url; }
        }

        public PackageVersion MaxVersion
        {
            get { return m_maxVersion; }
        }

        public bool Valid
        {
            get { return m_valid; }
        }
        /// <summary>
        /// Bounds are inclusive and a missing bound is open. For the range 1.0 to 2.0, version 2.0
        /// is contained and 2.1 is not. Versions owned by another package never match.
        /// </summary>
        public bool IsContained(PackageVersion pv)
        {
            if (pv.Owner != m_package)
            {
                return false;
            }
            if ((m_rawMaxVersion != null) && (pv.Version > m_rawMaxVersion))
            {
                return false;
            }
            if ((m_rawMinVersion != null) && (pv.Version < m_rawMinVersion))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Takes the higher minimum and the lower maximum, and a bound missing on p1 is taken from
        /// p2. For 1.0 to 2.0 combined with 1.5 to 3.0, the minimum becomes 1.5 and the maximum
        /// stays 2.0.
        /// </summary>
        public static PackageRange Combine(PackageRange p1, PackageRange p2)
        {
            Trace.Assert(p1.Package == p2.Package);
            Trace.Assert(p1.m_owner == p2.m_owner);

            Version minVersion = p1.m_rawMinVersion;
            Version maxVersion = p1.m_rawMaxVersion;
            if (p1.m_rawMinVersion != null && p2.m_rawMinVersion != null && p1.m_rawMinVersion < p2.m_rawMinVersion)
            {
                minVersion = p2.m_rawMinVersion;
            }
            if (p1.m_rawMaxVersion != null && p2.m_rawMaxVersion != null && p1.m_rawMaxVersion > p2.m_rawMaxVersion)
            {
                maxVersion = p2.m_rawMaxVersion;
            }
            if (p1.m_rawMinVersion == null)
            {
                minVersion = p2.m_rawMinVersion;
            }
            if (p1.m_rawMaxVersion == null)
            {
                maxVersion = p2.m_rawMaxVersion;
            }
            return new PackageRange(p1.m_owner, p1.m_packageName, minVersion, maxVersion);
        }
        public Package Package
        {
            get { return m_ready ? m_package : null; }
        }
        private void ConvertVersions()
        {
            if (m_rawMinVersion != null && m_minVersion == null)
            {
                m_minVersion = m_package.GetVersion(m_rawMinVersion);
            }
            if (m_rawMaxVersion != null && m_maxVersion == null)
            {
                m_maxVersion = m_package.GetVersion(m_rawMaxVersion);
            }
            // If a given bound still has no match, the range waits for the package to add
            // versions, and m_ready stays false meanwhile.
            if (m_rawMinVersion != null && m_minVersion == null || m_rawMaxVersion != null && m_maxVersion == null)
            {
                m_package.AddVersion += new EventHandler<CyEventArgs<PackageVersion>>(m_package_AddVersion);
            }
            else
            {
                m_ready = true;
            }
        }

        /// <summary>
        /// Detaches on the first version equal to either bound and reruns ConvertVersions, which
        /// attaches again if the other bound is still missing.
        /// </summary>
        private void m_package_AddVersion(object sender, CyEventArgs<PackageVersion> e)
        {
            if ((m_rawMinVersion != null && e.Item.Version == m_rawMinVersion) || (m_rawMaxVersion != null && e.Item.Version == m_rawMaxVersion))
            {
                m_package.AddVersion -= new EventHandler<CyEventArgs<PackageVersion>>(m_package_AddVersion);
                ConvertVersions();
            }
        }
        private void ConvertPackageName()
        {
            // The loop does not exit early, so if several packages share the name, the last one
            // found is kept.
            foreach (Package p in m_owner.GetAllPackages())
            {
                if (p.Name == m_packageName)
                {
                    m_package = p;
                }
            }
            if (m_package != null)
            {
                ConvertVersions();
            }
            else
            {
                // A package the catalog has not read yet is found when the owner adds it.
                m_owner.PackageAdded += new EventHandler<CyEventArgs<Package>>(m_owner_AddPackage);
            }
        }

        private void m_owner_AddPackage(object sender, CyEventArgs<Package> e)
        {
            if (e.Item.Name == m_packageName)
            {
                m_owner.PackageAdded -= new EventHandler<CyEventArgs<Package>>(m_owner_AddPackage);
                m_package = e.Item;
                ConvertVersions();
            }
        }
        public PackageRange(CyCatalogData owner, string package)
            : this(owner, package, null, null)
        {
        }
        private bool m_valid = true;
        public PackageRange(CyCatalogData owner, string package, Version minVersion, Version maxVersion)
        {
            m_owner = owner;
            m_packageName = package;
            // A minimum above the maximum, such as 2.0 to 1.0, marks the range invalid and skips
            // all resolution, so Package stays null.
            if (maxVersion != null && (minVersion != null && minVersion > maxVersion))
            {
                m_valid = false;
            }

            m_rawMinVersion = minVersion;

            m_rawMaxVersion = maxVersion;

            if (Valid)
            {
                ConvertPackageName();
            }
        }
    }
}
