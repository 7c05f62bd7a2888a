/*
 * Holds one entry from the catalog's NewProductVersion section; the values are set once in the
 * constructor and exposed only through getters.
 */
namespace Galdenia.BrileRa.Core
{
    /// <summary>
    /// Information about a newer product version announced in the catalog.
    /// </summary>
    public class CyNewProduct
    {
        private string m_productName;
        private string m_releaseNotes;
        private string m_downloadLink;
        private string m_productID;
        private string m_groupID;

        /// <summary>
        /// Values are stored as given; the parser passes null for missing attributes and fills
        /// productName from ReleaseName.
        /// </summary>
        public CyNewProduct(string productName, string releaseNotes, string downloadLink, string productID, string groupID)
        {
            m_productName = productName;
            m_releaseNotes = releaseNotes;
            m_downloadLink = downloadLink;
            m_productID = productID;
            m_groupID = groupID;
        }

        public string ProductID { get { return m_productID; } }

        public string ProductName { get { return m_productName; } }

        public string ReleaseNotes { get { return m_releaseNotes; } }

        public string DownloadLink { get { return m_downloadLink; } }

        public string GroupID { get { return m_groupID; } }
    }
}
