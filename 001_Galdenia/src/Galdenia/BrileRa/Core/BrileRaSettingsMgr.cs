using System;
using System.IO;
using System.Windows.Forms;

namespace Galdenia.BrileRa.Core
{
    public class BrileRaSettingsMgr
    {
        public BrileRaSettingsMgr(string productGuid, string productID, CyPrerequisiteMgr preqMgr)
        {
            m_productGuid = productGuid;
            m_productID = productID;
            m_settings = new System.Collections.Generic.Dictionary<string, BrileRaSettings>();
            m_installData = new System.Collections.Generic.Dictionary<string, string>();
            m_preqMgr = preqMgr;
            ReadMainProductSetting();
        }

        public BrileRaSettingsMgr()
        {
            m_settings = new System.Collections.Generic.Dictionary<string, BrileRaSettings>();
        }

        /// <summary>
        /// Gets the setting of the main product we are using, if no file exit, sets intialize new settings file and creats the 
        /// setting dictionary.
        /// </summary>
        private void ReadMainProductSetting()
        {
            // The main product's data file sits beside the running executable and is keyed by
            // BrileRaCommonData.ProductID, not by the productID argument.
            string instDataFile = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), INSTDATA_FILE);
             BrileRaSettings setting = BrileRaSettings.Create(instDataFile);
             this.m_installData.Add(BrileRaCommonData.ProductID, instDataFile);
            this.m_settings.Add(BrileRaCommonData.ProductID, setting);                
        }

        /// <summary>
        /// Returns product settings we are using to install from the disk
        /// </summary>
        /// <returns></returns>
        public BrileRaSettings GetMainProdSettings()
        {
            return m_settings[BrileRaCommonData.ProductID];
        }

        /// <summary>
        /// Function will read the given product ID inst_data file
        /// </summary>
        /// <param name="preq"></param>
        /// <returns></returns>
        public BrileRaSettings ReadPrerequisiteSettings(ICyInstProd preq)
        {
            string instDataFile = String.Empty;
            // With no install path the file name is relative to the working directory, e.g.
            // ProductName "Foo" gives "Foo_inst_data.dat". Otherwise the file goes in the folder
            // above the path's last segment: "C:\Tools\Prod" gives "C:\Tools\inst_data.dat".
            if (preq.ProductInstallPath == String.Empty)
            {
                instDataFile = string.Format("{0}_{1}", preq.ProductName, INSTDATA_FILE);
            }
            else
            {
                instDataFile = Path.Combine(Path.GetDirectoryName(preq.ProductInstallPath), INSTDATA_FILE);
            }
            BrileRaSettings setting = BrileRaSettings.Create(instDataFile);
            if (setting != null)
            {
                // The first read is the one cached. For a product already present, the instance
                // just read from disk is returned, not the cached one.
                if (!this.m_settings.ContainsKey(preq.ProductID))
                {
                    this.m_settings.Add(preq.ProductID, setting);
                    this.m_installData.Add(preq.ProductID, instDataFile);
                }
                return setting;
            }
            return null;
        }

        internal BrileRaSettings GetSettingFromProductID(string productId)
        {
            // Cached settings are returned without disk access. Otherwise the product is resolved
            // through the prerequisite manager, then read and cached.
            if (this.m_settings.ContainsKey(productId))
            {
                return this.m_settings[productId];
            }
            else
            {
                ICyInstProd prod = this.m_preqMgr.GetPrerequisiteFromProductID(productId);
                return this.ReadPrerequisiteSettings(prod);
            }
        }

        internal CyErr SaveData(string productID)
        {
           
            // productID must be present in both maps. A product added only through AddSettings has
            // no file path.
            BrileRaSettings.Serialize(m_settings[productID], m_installData[productID]);
            return CyErr.Ok;
        }


        internal CyErr MoveData(string productID,string destinationLocation)
        {
            // The destination is always named inst_data.dat, even when the source carried a
            // product-name prefix. File.Move throws if that file already exists. Later saves and
            // deletes use the new place.
            string destinationFilePath = System.IO.Path.Combine(destinationLocation, BrileRaSettingsMgr.INSTDATA_FILE);
            try
            {
                File.Move(m_installData[productID], destinationFilePath);
                m_installData[productID] = destinationFilePath;
            }
            catch (Exception ex)
            {
                return new CyErr(ex);
            }
            return CyErr.Ok;
        }

        internal CyErr DeleteData(string productID)
        {
            try
            {
                string dataFile = this.m_installData[productID];
                // File.Delete does not throw for a missing file. An unknown productID throws
                // KeyNotFoundException and is returned as a CyErr. The cached settings stay in
                // m_settings.
                File.Delete(dataFile);
            }
            catch(Exception ex)
            {
                return new CyErr(ex);
            }
            return CyErr.Ok;
        }

        internal void AddSettings(string p, BrileRaSettings setting)
        {
            // Dictionary.Add throws when this product ID is already present.
            this.m_settings.Add(p, setting);
        }

        /// <summary>
        /// Installer data file name
        /// </summary>
        public static string INSTDATA_FILE = "inst_data.dat";




        string m_productID;
        string m_productGuid;
        System.Collections.Generic.Dictionary<string, BrileRaSettings> m_settings;
        System.Collections.Generic.Dictionary<string, string> m_installData;
        CyPrerequisiteMgr m_preqMgr;
    }
}
