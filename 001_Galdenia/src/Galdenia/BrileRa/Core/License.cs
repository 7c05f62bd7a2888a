/*
 * Holds a license's name and URL, both fixed by the constructor with no setters, and DisplayName
 * returns the same text as Name.
 */
using System;

namespace Galdenia.BrileRa.Core
{
    public class License : HasName
    {
        private string m_name;
        private Uri m_url;

        #region Properties
        public string Name
        {
            get
            {
                return m_name;
            }

        }
        public string DisplayName
        {
            get
            {
                return Name;
            }

        }
        public Uri Url
        {
            get
            {
                return m_url;
            }

        }
        #endregion

        /// <summary>
        /// Both values are stored as given, with no check for null.
        /// </summary>
        public License(string name, Uri url)
        {
            m_name = name;
            m_url = url;
        }
    }
}
