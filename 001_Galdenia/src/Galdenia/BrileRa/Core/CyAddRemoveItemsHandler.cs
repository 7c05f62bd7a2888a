using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace Galdenia.BrileRa.Core
{
    /// <summary>
    /// Writes values into a product's Add/Remove Programs entry (the Uninstall key named by the
    /// product's GUID). An entry that does not exist is left alone.
    /// </summary>
    public class CyAddRemoveItemsHandler
    {
        private Dictionary<string, string> m_regValues;
        private string m_productGuid;

        public CyAddRemoveItemsHandler(Dictionary<string, string> regValues, string productGuid)
        {
            m_regValues = regValues;
            m_productGuid = productGuid;
        }

        /// <summary>
        /// Writes the values as strings, e.g. "displayname" and "displayversion".
        /// </summary>
        public CyErr UpdateAddRemove()
        {
            return WriteValues(RegistryValueKind.String);
        }

        /// <summary>
        /// Writes the values as numbers, e.g. "EstimatedSize" in KB.
        /// </summary>
        public CyErr UpdateSizeAddRemove()
        {
            return WriteValues(RegistryValueKind.DWord);
        }

        private CyErr WriteValues(RegistryValueKind kind)
        {
            CyErr error;
            RegistryKey productKey = CyReghandler.GetCyReghandler().GetARPProductKey(m_productGuid, out error);
            if (productKey == null)
            {
                return error;
            }
            try
            {
                foreach (KeyValuePair<string, string> entry in m_regValues)
                {
                    object value = entry.Value;
                    if (kind == RegistryValueKind.DWord)
                    {
                        value = Convert.ToInt32(entry.Value);
                    }
                    productKey.SetValue(entry.Key, value, kind);
                }
            }
            catch (Exception e)
            {
                return new CyErr(e);
            }
            finally
            {
                productKey.Close();
            }
            return CyErr.Ok;
        }
    }
}
