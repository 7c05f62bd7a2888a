/*
 * Holds one release: an ID, a name, notes, a date parsed from a string, and the list of package
 * versions it ships. The class is also its own comparer, and it orders releases newest first.
 * Setting ReleaseState pushes one state onto every package version. UpdatePackageState changes
 * only the first version whose Name matches. The query methods scan the package list in order,
 * matching on owner name, the owner's Typical flag, installed state, or absence from a given list.
 * Only the four-argument constructor creates the package list, so the list-based members need an
 * instance built that way.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Galdenia.Installerlibs
{
    public class CyRelease : IComparer<CyRelease>
    {
        #region Variables
        private string m_releaseName;
        private DateTime m_releaseDate;
        private string m_releaseNotes;
        private uint m_releaseID;
        private List<PackageVersion> m_packages;

        /// <summary>
        /// Release-wide state, set to NOT_INSTALLED by the four-argument constructor.
        /// </summary>
        VERSION_STATE m_releaseVersionState;

        #endregion
        
        #region Properties
        public String ReleaseName
        {
            get
            {
                return m_releaseName;
            }
        }

        public DateTime ReleaseDate
        {
            get
            {
                return m_releaseDate;
            }
            set
            {
                m_releaseDate = value;
            }
        }

        public String ReleaseNotes
        {
            get
            {
                return m_releaseNotes;
            }
        }

        public uint ReleaseID
        {
            get
            {
                return m_releaseID;
            }
        }

        public VERSION_STATE ReleaseState
        {
            get
            {
                return m_releaseVersionState;
            }
            set
            {
                // Every package version is overwritten here, so states set earlier one package at
                // a time through UpdatePackageState are replaced.
                foreach (PackageVersion item in m_packages)
                {
                    item.PackageVersionState = value;
                    
                }
                m_releaseVersionState = value;

                
            }
        }
       
        #endregion
        
        #region Constructors

        public CyRelease(uint releaseId, string releaseName, string releaseDate, string releaseNotes)
        {
            m_releaseID = releaseId;
            m_releaseName = releaseName;
            m_releaseNotes = releaseNotes;
            m_releaseVersionState = VERSION_STATE.NOT_INSTALLED;
            // Parse the date to get the right format
            ParseDateTime(releaseDate);
            

            // This is the only place the package list is created.
            m_packages = new List<PackageVersion>();
        }

        public CyRelease()
        {

        }
        #endregion
        #region Security
        #endregion
        #region Performance
        #endregion
        #region Public Method
        /// <summary>
        /// Duplicates are detected with List.Contains, so PackageVersion equality decides; a
        /// version already present is not added again and false is returned.
        /// </summary>
        public bool AddPackage(PackageVersion pack)
        {
            if (m_packages.Contains(pack) == false)
            {
                m_packages.Add(pack);
                return true;
            }
            return false; ;
        }

       
        #endregion

        #region Private Methods

        /// <summary>
        /// Parses with invariant culture. A failure is swallowed and leaves the date at
        /// default(DateTime), which Compare then treats as older than any real date.
        /// </summary>
        private void ParseDateTime(string releaseDate)
        {
            try
            {
                 DateTimeFormatInfo DTinfo = DateTimeFormatInfo.InvariantInfo;
                 m_releaseDate = DateTime.Parse(releaseDate, DTinfo);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns this release's versions that are not in currentVersion; if the release holds A,
        /// B and C and currentVersion holds B, the result is A and C.
        /// </summary>
        public List<PackageVersion> GetRemainingPV(List<PackageVersion> currentVersion)
        {
            List<PackageVersion> toRemove = new List<PackageVersion>();

            foreach (PackageVersion item in m_packages)
            {
                if (currentVersion.Contains(item) == false)
                {
                    toRemove.Add(item);
                }
            }
            return toRemove;
        }

        /// <summary>
        /// Keeps only versions whose owning package is marked Typical.
        /// </summary>
        public List<PackageVersion> GetTypicalPV()
        {
            List<PackageVersion> listPack = new List<PackageVersion>();
           foreach (PackageVersion pack in m_packages)
            {
                if (pack.Owner.Typical == true)
                {
                    listPack.Add(pack);
                }
            }
            return listPack;
        }

        /// <summary>
        /// Returns the internal list itself, so changes made by the caller alter this release.
        /// </summary>
        public List<PackageVersion> GetAllPackageVersion()
        {
            return m_packages;
        }

        public List<PackageVersion> GetUpdate(CyRelease installedRelease)
        {
            List<PackageVersion> up = new List<PackageVersion>();

            return up;
        }

       
       
        /// <summary>
        /// Matches on the version's own Name and stops at the first hit; returns false when nothing
        /// matches.
        /// </summary>
        public bool UpdatePackageState(string packageName, VERSION_STATE state)
        {
            foreach (PackageVersion item in m_packages)
            {
                if (item.Name == packageName)
                {
                    item.PackageVersionState = state;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Matches on Owner.Name, unlike UpdatePackageState, which matches the version's Name;
        /// returns the first hit or null.
        /// </summary>
        public PackageVersion GetPackageVersionByName(string packageName)
        {
            foreach (PackageVersion pack in m_packages)
            {
                if (pack.Owner.Name == packageName)
                {
                    return pack;
                }
            }
            return null;
        }


        /// <summary>
        /// True only if a version owned by pack, compared with ==, is in the INSTALLED state.
        /// </summary>
        public bool CheckPackageInstalled(Package pack)
        {
            foreach (PackageVersion packV in m_packages)
            {
                if (packV.Owner == pack && packV.PackageVersionState == VERSION_STATE.INSTALLED)
                {
                    return true;
                }
            }
            return false;
        }

        #endregion
        #region IComparer members

        /// <summary>
        /// Sorts later dates first. For equal dates the higher ID comes first: with IDs 3 and 5,
        /// Compare(x=3, y=5) returns 1, placing x after y. Element 0 of a sorted list is therefore
        /// the newest release.
        /// </summary>
        public int Compare(CyRelease x, CyRelease y)
        {
            if (x.ReleaseDate == y.ReleaseDate)
            {
                if (x.ReleaseID == y.ReleaseID)
                {
                    return 0;
                }
                if (y.ReleaseID > x.ReleaseID)
                {
                    return 1;
                }
                return -1;
            }
            else
            {
                return DateTime.Compare(y.m_releaseDate, x.m_releaseDate);
            }


        }

        #endregion
        
       
    }
}
