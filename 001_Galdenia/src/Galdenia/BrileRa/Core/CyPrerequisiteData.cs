/*
 * Immutable description of one prerequisite as a product catalog states it: its ID, display name,
 * two minimum versions, and flags for whether it is a BrileRa prerequisite and whether it is
 * mandatory. CyPrerequisiteMgr.UpdatePreqReq reads these from the main product catalog. For
 * entries with BrileraPrerequisite set, it copies MinimumVersion and MinimumReleaseID onto the
 * matching installed-product entry.
 */
using System;
using Galdenia.BrileRa.Core;


namespace Galdenia.BrileRa.Core
{
    public class CyPrerequisiteData
    {
        string m_prerequisiteID;
        string m_prerequisteDisplayName;
        Version m_minimumVersion;
        Version m_minimumReleaseID;
        bool m_brileraPrerequisite;
        bool m_mandatoryPrerequisite;

        public string PrerequisiteID
        {
            get
            {
                return m_prerequisiteID;
            }
        }

        public string PrerequisteDisplayName
        {
            get
            {
                return m_prerequisteDisplayName;
            }
        }

        public Version MinimumVersion
        {
            get
            {
                return m_minimumVersion;
            }
        }
        public Version MinimumReleaseID
        {
            get
            {
                return m_minimumReleaseID;
            }
        }
        public bool BrileraPrerequisite
        {
            get
            {
                return m_brileraPrerequisite;
            }
        }
        public bool MandatoryPrerequisite
        {
            get
            {
                return m_mandatoryPrerequisite;
            }
        }

        /// <summary>
        /// Arguments are stored as given with no checks, and since only getters are exposed, the
        /// values stay fixed after construction.
        /// </summary>
        public CyPrerequisiteData(string prerequisiteID, string prerequisiteDisplayName, Version minimumVersion, Version minimumReleaseID, bool brileraPrerequisite,
            bool mandatoryPrerequisite)
        {
            m_prerequisiteID = prerequisiteID;
            m_prerequisteDisplayName = prerequisiteDisplayName;
            m_minimumVersion = minimumVersion;
            m_minimumReleaseID = minimumReleaseID;
            m_brileraPrerequisite = brileraPrerequisite;
            m_mandatoryPrerequisite = mandatoryPrerequisite;
        }
    }
}
