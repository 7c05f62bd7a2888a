using System;
using System.Collections.Generic;

namespace Galdenia.BrileRa.Core
{
    /// <summary>
    /// Holds all the packages and the task to be performed for the 
    /// particular product
    /// </summary>
    public class BrileRaProductTask
    {
        #region Properties

        /// <summary>
        /// Release ID to Install
        /// </summary>
        public uint ReleaseId
        {
            get
            {
                return m_releaseToInstall;
            }
            set
            {
                m_releaseToInstall = value;
            }
        }

        /// <summary>
        /// Whether this task is an upgrade
        /// </summary>
        public bool Upgrade
        {
            get
            {
                return m_upgrade;
            }
            set
            {
                m_upgrade = value;
            }
        }

        #endregion
    
        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="productID"></param>
        public BrileRaProductTask(string productID)
        {
            // A new task installs release 0 as a non-upgrade until the caller sets both.
            m_productID = productID;
            m_releaseToInstall = 0;
            m_productTasks = new List<CyProductPackage>();
            m_upgrade = false;
        }

        #endregion

        #region Public Members

        /// <summary>
        /// Add that particular uninstall or install package to be handled
        /// </summary>
        /// <param name="package"></param>
        /// <returns></returns>
        /// 
        public CyErr AddProduct(CyProductPackage package)
        {
            // Keeps insertion order, does not reject duplicates and always returns CyErr.Ok.
            m_productTasks.Add(package);
            return CyErr.Ok;
        }

        /// <summary>
        /// Get the product tasks
        /// </summary>
        /// <returns></returns>
        public List<CyProductPackage> GetProductTask()
        {
            // Returns the live list, so changes by the caller alter this task.
            return m_productTasks;
        }

        /// <summary>
        /// Removes a particular product from the produdct task list
        /// </summary>
        /// <param name="package"></param>
        public void RemoveTask(CyProductPackage package)
        {
            try
            {
                // CyProductPackage does not override Equals, so removal is by reference. An entry
                // not in the list is left as is.
                m_productTasks.Remove(package);
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region Member Variables

        private string m_productID;
        private List<CyProductPackage> m_productTasks;
        private uint m_releaseToInstall;
        private bool m_upgrade;

        #endregion
    }
}
