/*
 * Holds one package queued for a product. Built from a catalog PackageVersion, it is an install
 * with an empty GUID and the MSI name taken from the package URL. Built from registry package
 * data, it is an uninstall that carries the registered GUID, MSI name and version.
 * AddOperationString reads CyTask and PackageName, and FindTaskAndRemove matches CyTask,
 * MSiVersion and PackageName.
 */
using System;

namespace Galdenia.BrileRa.Core
{
    public class CyProductPackage
    {
        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="packageVersion"></param>
        /// <param name="productID"></param>
        public CyProductPackage(PackageVersion packageVersion, string productID)
        {
            m_packageName = packageVersion.DisplayName;
            m_task = BrileRaTask.TO_INSTALL;
            m_productGuid = Guid.Empty;
            // A URL ending in /pkgs/a.msi gives a.msi.
            m_msiName = System.IO.Path.GetFileName(packageVersion.Url.ToString());
            m_productID = productID;
            // If the version or its owner is null, the exception goes to CyErr and the version or
            // package ID stays null.
            try
            {
                m_version = packageVersion.Version.ToString();
                m_packageId = packageVersion.Owner.PackageID;
            }
            catch (Exception ex)
            {
                new CyErr(ex);
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="packageData"></param>
        /// <param name="productID"></param>
        public CyProductPackage(CyRegPackageData packageData, string productID)
        {
            m_packageName = packageData.PackageName;
            m_task = BrileRaTask.TO_UNINSTALL;
            m_productID = productID;
            m_packageId = packageData.PackageID;
            // Guid(string) throws for a null or malformed registry GUID, so such data produces no
            // package.
            m_productGuid = new Guid(packageData.PackageGUID);
            m_msiName = packageData.MsiName;
            m_packageId = packageData.PackageID;
            m_version = packageData.Version;

        }

        #endregion

        private string m_packageName;
        private string m_msiName;
        private string m_productID;
        private BrileRaTask m_task;
        private Guid m_productGuid;
        private string m_packageId;
        private string m_version;


        /// <summary>
        /// Package Name
        /// </summary>
        public string PackageName
        {
            get
            {
                return m_packageName;
            }
        }

        /// <summary>
        /// Msi Name
        /// </summary>
        public string MsiName
        {
            get
            {
                return m_msiName;
            }
        }

        /// <summary>
        /// Task enum
        /// </summary>
        public BrileRaTask CyTask
        {
            get
            {
                return m_task;
            }
            set
            {
                m_task = value;
            }
        }

        /// <summary>
        /// Product GUID 
        /// </summary>
        public Guid PackageGuid
        {
            get
            {
                return m_productGuid;
            }
            set
            {
                m_productGuid = value;
            }
        }

        /// <summary>
        /// Product ID
        /// </summary>
        public string ProductID
        {
            get
            {
                return m_productID;
            }
        }

        public string PackageID
        {
            get
            {
                return m_packageId;
            }
            set
            {
                m_packageId = value;
            }
        }

        /// <summary>
        /// For installs this holds the catalog version's ToString form, and for uninstalls the
        /// registry's version string; FindTaskAndRemove compares the two forms as text.
        /// </summary>
        public string MSiVersion
        {
            get
            {
                return m_version;
            }
        }
    }
}
