using System;
using System.Net;
using System.Threading;
using Galdenia.Installerlibs;

namespace Galdenia.BrileRa.InstallationTracker
{
    /// <summary>
    /// The values used when the inventory (install record) is sent: how the record reaches the
    /// tracking server.
    /// </summary>
    public class CyCustomerDataBackpack
    {
        private bool m_useProxy = false;
        private WebProxy m_proxy = null;

        public bool UseProxy
        {
            get { return m_useProxy; }
            set { m_useProxy = value; }
        }

        public WebProxy Proxy
        {
            get { return m_proxy; }
            set { m_proxy = value; }
        }
    }

    /// <summary>
    /// One install record, made when an install starts and sent once it has succeeded.
    /// </summary>
    public class ProductTrackerPayload
    {
        private CyCustomerDataBackpack m_backPack;
        private Uri m_record;

        public ProductTrackerPayload(CyCustomerDataBackpack backPack, Uri record)
        {
            m_backPack = backPack;
            m_record = record;
        }

        public CyCustomerDataBackpack BackPack
        {
            get { return m_backPack; }
        }

        public Uri Record
        {
            get { return m_record; }
        }
    }

    /// <summary>
    /// Tracks the installs of registered products through CyInstallUpdateLogger. A product with
    /// no registration GUID is not tracked.
    /// </summary>
    public static class ProductTracker
    {
        /// <summary>
        /// Makes the install record: an upgrade when a release is already installed
        /// (installedName), else an install. Returns null when the product is not tracked.
        /// </summary>
        public static ProductTrackerPayload SendInstallStart(CyCustomerDataBackpack backPack, string productGuid, string installedName, string latestVersion)
        {
            if (string.IsNullOrEmpty(productGuid))
            {
                return null;
            }
            string type = string.IsNullOrEmpty(installedName) ? CyInstallUpdateLogger.INSTALL : CyInstallUpdateLogger.UPGRADE;
            Uri record = new Uri(string.Format(CyInstallUpdateLogger.URLFORMAT, Uri.EscapeDataString(productGuid), type, Uri.EscapeDataString(latestVersion)));
            return new ProductTrackerPayload(backPack, record);
        }

        /// <summary>
        /// Sends the record on a worker thread, so that the install never waits for it.
        /// </summary>
        public static void SendInstallSuccess(ProductTrackerPayload payload)
        {
            if (payload == null)
            {
                return;
            }
            CyInstallUpdateLogger logger = new CyInstallUpdateLogger();
            logger.UseProxy = payload.BackPack.UseProxy;
            logger.Proxy = payload.BackPack.Proxy;
            ThreadPool.QueueUserWorkItem(new WaitCallback(logger.LogUpdate), payload.Record);
        }
    }
}
