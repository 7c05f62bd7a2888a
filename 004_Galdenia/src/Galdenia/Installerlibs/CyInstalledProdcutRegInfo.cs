using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Runtime.Serialization;
using Galdenia.Installerlibs;

namespace Galdenia.Installerlibs
{
    /// <summary>
    /// Looks up, for each downloaded setup package found on disk, whether its product is
    /// registered, keyed by upgrade code. The work is done in the constructor.
    /// </summary>
    public class CyInstalledProdcutRegInfo
    {
        CyMsiExec m_msiExec;
        private string m_msiBasePath;
        List<Guid> m_installedVersions;
        Dictionary<Guid, BrileRaProductProp> m_installed;
        List<PackageVersion> m_downloadedPackages;
        public CyInstalledProdcutRegInfo(CyMsiExec msiExec, List<PackageVersion> downloadList, string basePath)
        {
            m_msiExec = msiExec;
            m_downloadedPackages = downloadList;
            m_msiBasePath = basePath;
            Init();
            PopulateData();
        }
        private void Init()
        {
            m_installedVersions = new List<Guid>();
            m_installed = new Dictionary<Guid, BrileRaProductProp>();
        }
        private void PopulateData()
        {
            string msiPath;

            foreach (PackageVersion pv in m_downloadedPackages)
            {
                msiPath = GetproductPath(pv);
                //run check for each download package in the list.
                BrileRaProductProp prop = CheckIfMsiInstalled(msiPath);
                if (prop.State != CyProductCurrentState.ERROR)
                {
                    try
                    {
                        // A second package with the same upgrade code throws here and is ignored,
                        // so the first one checked is kept.
                        m_installed.Add(prop.UpgradeCode, prop);
                    }
                    catch
                    {
                    }
                }
            }
        }
        /// <summary>
        /// Get the local path of the downloaded package inside the msi base path
        /// </summary>
        /// <param name="pv"></param>
        /// <returns>The path if the file exists, else an empty string</returns>
        private string GetproductPath(PackageVersion pv)
        {
            // Only the file-name part of the download URL is used. Example: a URL ending in
            // /a/b/setup.msi maps to basePath\setup.msi.
            string fileName = Path.Combine(this.m_msiBasePath, Path.GetFileName(pv.Url.ToString()));
            if (File.Exists(fileName))
            {
                return fileName;
            }
            // An empty return makes File.Exists in CheckIfMsiInstalled false, so the package is
            // reported as ERROR.
            return string.Empty;
        }
        
        /// <summary>
        /// Checks status of this msi product in the registry.
        /// </summary>
        /// <param name="msiPath"></param>
        /// <returns>Returns the state of the of the given msi using CyProductCurrentState</returns>
        private BrileRaProductProp CheckIfMsiInstalled(string msiPath)
        {
            Guid upgradeCode = Guid.Empty;
            Guid productcode = Guid.Empty;
            if (!File.Exists(msiPath))
            {
                return new BrileRaProductProp(upgradeCode, productcode, CyProductCurrentState.ERROR);
            }
            //Get the UpgradeCode
            upgradeCode = m_msiExec.GetUpgradeCode(msiPath);
            if (upgradeCode == Guid.Empty)
            {
                //Return Err
                return new BrileRaProductProp(upgradeCode, productcode, CyProductCurrentState.ERROR);
            }
            //Ok now since we have the upgrade code, lets look for products registered in the registry.
            m_installedVersions = m_msiExec.GetProductsUsingThisUpgradeCode(upgradeCode);
            if (m_installedVersions.Count == 0)
            {
                //IF we arent getting any products here that means that this prod if not insatalled and m_instaledVersions[count -1]
                //will throw as exception
                return new BrileRaProductProp(upgradeCode, productcode, CyProductCurrentState.NOT_INSTALLED);
            }
            //Lets try and find the productcode for the msi installer
            Guid productToFind = m_msiExec.GetProductCode(msiPath);
            foreach (Guid guid in m_installedVersions)
            {
                if (guid == productToFind)
                {
                    //Found ok we are done
                    return new BrileRaProductProp(upgradeCode, productToFind, CyProductCurrentState.CURRENT_INSTALLATION); ;
                }
            }
            //got here? ok we didnt find the current product installed. There is another older product installed using this Update Code
            //Opt to show the update dialog
            //update only uses upgradecode, so we send the last product code for this transaction
            productcode = m_installedVersions[m_installedVersions.Count - 1];
            return new BrileRaProductProp(upgradeCode, productcode, CyProductCurrentState.INSTALLED);
        }

        public bool IsInstalled(Guid upgradeCode)
        {
            if (m_installed.ContainsKey(upgradeCode))
            {
                // Returns true only for NOT_INSTALLED, so the result is the reverse of what the
                // name suggests. Callers depend on this as it stands.
                if (m_installed[upgradeCode].State == CyProductCurrentState.NOT_INSTALLED)
                {
                    return true;
                }
            }
            return false;
        }
        public Guid GetInstalledProductCode(Guid upgradeCode)
        {
            // Throws KeyNotFoundException for an upgrade code that was not recorded, including any
            // package that came back as ERROR.
            return m_installed[upgradeCode].ProductCode;
        }
        public void Update()
        {
            // Re-runs the checks without clearing earlier entries. Existing keys hit the duplicate
            // catch, so their old states are kept.
            PopulateData();
        }
    }
    class BrileRaProductProp
    {
        /// <summary>
        /// This is the GUID that is shared amonsgst different versions of a product
        /// </summary>
        private Guid m_upgradeCode;
        /// <summary>
        /// This is teh successful install GUID.
        /// </summary>
        private Guid m_productCode;
        /// <summary>
        /// Name of the product
        /// </summary>
        private string m_productName;
        /// <summary>
        /// Version of the product
        /// </summary>
        private Version m_version;
        /// <summary>
        /// Current state of the product.
        /// </summary>
        private CyProductCurrentState m_state;
        public Guid UpgradeCode
        {
            get
            {
                return m_upgradeCode;
            }
        }
        public Guid ProductCode
        {
            get
            {
                return m_productCode;
            }
        }
        public String Name
        {
            get
            {
                return m_productName;
            }
        }
        public Version Version
        {
            get
            {
                return m_version;
            }
        }
        public CyProductCurrentState State
        {
            get
            {
                return m_state;
            }
        }
        public BrileRaProductProp(Guid upgradeCode, Guid productCode, CyProductCurrentState state)
        {
            m_productCode = productCode;
            m_upgradeCode = upgradeCode;
            m_state = state;
        }
        public BrileRaProductProp(Guid upgradeCode, Guid productCode, CyProductCurrentState state, String productName, Version productVersion)
        {
            m_upgradeCode = upgradeCode;
            m_productCode = productCode;
            m_state = state;
            m_productName = productName;
            m_version = productVersion;
        }
    }
}
