using System;
using System.Collections.Generic;
using System.Xml.XPath;

namespace Galdenia.BrileRa.Core
{
    /// <summary>
    /// Describes information about a BrileRa Release. 
    /// This is a wrapper around the information
    /// from a CyRelease.xml file, which contains all the 
    /// updates needed (ie: USBServices 2.14.0i).
    /// Also provides spceial compare functionality to C#'s sort method.
    /// </summary>
    public class CyRelease : IComparer<CyRelease>, IComparable<CyRelease>
    {
        private string m_releaseName;
        private DateTime m_releaseDate;
        private string m_releaseNotes;
        private uint m_releaseID;
        private List<PackageVersion> m_packages;
        private VERSION_STATE m_releaseVersionState;

        /// <summary>
        /// Gets the release name.
        /// </summary>
        public string ReleaseName
        {
            get { return m_releaseName; }
        }

        /// <summary>
        /// Gets or sets the release date.
        /// </summary>
        public DateTime ReleaseDate
        {
            get { return m_releaseDate; }
            set { m_releaseDate = value; }
        }

        /// <summary>
        /// Gets the release notes.
        /// </summary>
        public string ReleaseNotes
        {
            get { return m_releaseNotes; }
        }

        /// <summary>
        /// Gets the release Id.
        /// </summary>
        public uint ReleaseID
        {
            get { return m_releaseID; }
        }

        /// <summary>
        /// Gets or sets the release state.
        /// </summary>
        public VERSION_STATE ReleaseState
        {
            get { return m_releaseVersionState; }

            set
            {
                // The new state is pushed to every package version in the release before the
                // release's own state is recorded.
                foreach (PackageVersion pv in m_packages)
                {
                    pv.PackageVersionState = value;
                }
                m_releaseVersionState = value;
            }
        }


        /// <summary>
        /// For a given major version, calculates the overall version of the release.
        /// Only supports majorVersion strings that are formatted with two or three numeric
        /// identifiers (e.g. 1.2 or 1.2.3).
        /// </summary>
        /// <param name="majorVersion">The major version.</param>
        /// <param name="revIsZero">For a two-part major version: if set to <c>true</c> the release number is the third part and the revision is zero (1.0.23.0), otherwise the release number is put at the end (1.0.0.23).</param>
        /// <returns></returns>
        public Version GetReleaseVersionFromReleaseID(string majorVersion, bool revIsZero)
        {
            string ver = String.Empty;

            // Disassemble the majorVersion.
            string[] separator = { "." };
            string[] ver_split = majorVersion.Split(separator, StringSplitOptions.None);
            // A string with no dot, including an empty one, splits into one part and is rejected
            // as too short; four or more parts are rejected as too long.
            if (ver_split.Length > 1)
            {
                if (ver_split.Length == 3)
                {
                    // Append the release ID as the last part.
                    ver = String.Format("{0}.{1}", majorVersion, m_releaseID.ToString());
                }
                else if (ver_split.Length == 2)
                {
                    if (revIsZero)
                    {
                        ver = String.Format("{0}.{1}.0", majorVersion, m_releaseID.ToString());
                    }
                    else
                    {
                        ver = String.Format("{0}.0.{1}", majorVersion, m_releaseID.ToString());
                    }
                }
                else
                {
                    throw new ArgumentException("majorVersion string for the product is too long.");
                }
            }
            else
            {
                throw new ArgumentException("majorVersion string for the product is too short.");
            }

            // Return the inferred release version.
            return new Version(ver);
        }


        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        /// <param name="releaseName">Name of the release.</param>
        /// <param name="releaseDate">The release date.</param>
        /// <param name="releaseNotes">The release notes.</param>
        public CyRelease(uint releaseId, string releaseName, string releaseDate, string releaseNotes)
        {
            m_releaseID = releaseId;
            m_releaseName = releaseName;
            m_releaseNotes = releaseNotes;
            // A new release starts as not installed; the parameterless constructor sets none of
            // these fields, so m_packages stays null there.
            this.m_releaseVersionState = VERSION_STATE.NOT_INSTALLED;
            // A date that cannot be parsed is swallowed, leaving the release date at DateTime's
            // default value.
            this.ParseDateTime(releaseDate);
            this.m_packages = new List<PackageVersion>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CyRelease"/> class.
        /// </summary>
        public CyRelease()
        { }

        /// <summary>
        /// Adds the package.
        /// </summary>
        /// <param name="pack">The pack.</param>
        /// <returns></returns>
        public bool AddPackage(PackageVersion pack)
        {
            // Duplicate package versions are refused; the return value reports whether the version
            // was added.
            if (!m_packages.Contains(pack))
            {
                m_packages.Add(pack);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Parses the DateTime.
        /// </summary>
        /// <param name="releaseDate">The release date.</param>
        private void ParseDateTime(string releaseDate)
        {
            System.Globalization.DateTimeFormatInfo fmt = System.Globalization.DateTimeFormatInfo.InvariantInfo;

            try
            {
                 // Catalog dates are read the same whatever the machine's culture.
                 m_releaseDate = DateTime.Parse(releaseDate, fmt);
            }
            catch (Exception)
            {
            }

        }



        /// <summary>
        /// Gets the remaining package version info.
        /// </summary>
        /// <param name="currentVersion">The current version.</param>
        /// <returns></returns>
        public List<PackageVersion> GetRemainingPV(List<PackageVersion> currentVersion)
        {
            List<PackageVersion> diffVersion = new List<PackageVersion>();

            foreach (PackageVersion pv in m_packages)
            {
                // Returns this release's package versions that are missing from currentVersion,
                // keeping their original order.
                if (!currentVersion.Contains(pv))
                    diffVersion.Add(pv);
            }

            return diffVersion;
        }

        /// <summary>
        /// Gets the upgrades for the typical installation.
        /// </summary>
        /// <returns></returns>
        public List<PackageVersion> GetTypicalPV()
        {
            List<PackageVersion> typicalPackages = new List<PackageVersion>();

            foreach (PackageVersion pv in m_packages)
            {
                if (pv.Owner.Typical == true)
                    typicalPackages.Add(pv);
            }
            return typicalPackages;
        }


        /// <summary>
        ///  Gets a list of all PackageVersion objects.
        /// </summary>
        /// <returns></returns>
        public List<PackageVersion> GetAllPackageVersion()
        {
            // The internal list itself is returned, so changes made by callers alter this release.
            return m_packages;
        }

        /// <summary>
        /// Gets a list of updated package versions given currently installed packages.
        /// </summary>
        /// <param name="installedRelease">The currently installed release.</param>
        /// <returns></returns>
        public List<PackageVersion> GetUpdate(CyRelease installedRelease)
        {
            List<PackageVersion> packagesToUpdate = new List<PackageVersion>();

            return packagesToUpdate;
        }

        /// <summary>
        /// Updates the state of a package given the name and the new state.
        /// </summary>
        /// <param name="packageName">Name of the package.</param>
        /// <param name="state">The state.</param>
        /// <returns></returns>
        public bool UpdatePackageState(string packageName, VERSION_STATE state)
        {
            foreach (PackageVersion pv in this.m_packages)
            {
                // Matches on the package version's own Name and stops at the first hit;
                // GetPackageVersionByName compares the owner's name instead.
                if (pv.Name == packageName)
                {
                    pv.PackageVersionState = state;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Gets the package version by name.
        /// </summary>
        /// <param name="packageName">Name of the package.</param>
        /// <returns></returns>
        public PackageVersion GetPackageVersionByName(string packageName)
        {
            foreach (PackageVersion pv in this.m_packages)
            {
                if (pv.Owner.Name == packageName)
                    return pv;
            }
            return null;
        }

        /// <summary>
        /// Gets the package version by package id.
        /// </summary>
        /// <param name="packageId">The package id.</param>
        /// <returns></returns>
        public PackageVersion GetPackageVersionById(string packageId)
        {
            foreach (PackageVersion pv in this.m_packages)
            {
                if (pv.Owner.PackageID == packageId)
                    return pv;
            }
            return null;
        }

        /// <summary>
        /// Checks the state of the package.
        /// </summary>
        /// <param name="pack">The pack.</param>
        /// <returns></returns>
        public bool CheckPackageInstalled(Package pack)
        {
            foreach (PackageVersion pv in m_packages)
            {
                if (pv.Owner == pack)
                {
                    if (pv.PackageVersionState == VERSION_STATE.INSTALLED)
                        return true;
                }
            }
            return false;
        }



        #region IComparer<CyRelease>


        /// <summary>
        /// Compares to releases and determines which release is greater. 
        /// </summary>
        /// <param name="x">The left CyRelease object.</param>
        /// <param name="y">The right CyRelease object.</param>
        /// <returns></returns>
        public int Compare(CyRelease x, CyRelease y)
        {

            if (x.ReleaseDate == y.ReleaseDate)
            {
                if (x.ReleaseID == y.ReleaseID)
                    return 0;
                else if (y.ReleaseID > x.ReleaseID)
                    return 1;
                else
                    return -1;

            }
            else
                return DateTime.Compare(y.m_releaseDate, x.m_releaseDate);
        }


        #endregion

        /// <summary>
        /// Compares to CyRelease to this object
        /// </summary>
        /// <param name="y">The y.</param>
        /// <returns></returns>
        public int CompareTo(CyRelease y)
        {

            if (this.ReleaseDate == y.ReleaseDate)
            {
                if (this.ReleaseID == y.ReleaseID)
                    return 0;
                else if (y.ReleaseID > this.ReleaseID)
                    return 1;
                else
                    return -1;

            }
            else
                return DateTime.Compare(y.m_releaseDate, this.m_releaseDate);
        }
    }

}
