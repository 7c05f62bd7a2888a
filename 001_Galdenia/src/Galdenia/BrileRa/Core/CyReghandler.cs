/*
 * Reads and writes installer data in the HKEY_LOCAL_MACHINE registry: one subkey per product under
 * the live-update clients key, the Galdenia root key, and the Windows uninstall entries. Each path
 * switches to its Wow6432Node form when BrileRaUtils reports a 64-bit OS, so the 32-bit view of
 * the registry is used there. Most public methods build on GetLiveUpdateKey, or on GetProduct,
 * which calls it. They report failures through CyErr or return null, false or an empty string;
 * they do not let registry exceptions escape. One shared instance is handed out by
 * GetCyReghandler, and it holds no mutable state.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Security;

namespace Galdenia.BrileRa.Core
{
    /// <summary>
    /// This class is used to perform Registry specific Functions 
    /// while Installer is running
    /// </summary>
    public class CyReghandler
    {
        #region Private Members

        /// <summary>
        /// Paths are relative to HKEY_LOCAL_MACHINE; each 32-bit path has a Wow6432Node twin below
        /// it, chosen at run time by IsOS64bit.
        /// </summary>
        private const string m_cyliveUpdateReg = "SOFTWARE\\Galdenia\\cyliveupdate\\clients";
        private const string m_cyliveUpdateReg64 = "SOFTWARE\\Wow6432Node\\Galdenia\\cyliveupdate\\clients";
        private const string m_uninstallRegKey32 = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall";
        private const string m_uninstallRegKey64 = "SOFTWARE\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall";
        private const string m_galdeniaReg = "SOFTWARE\\Galdenia";
        private const string m_galdeniaReg64 = "SOFTWARE\\Wow6432Node\\Galdenia";

        /// <summary>
        /// Set once by the static constructor and never reassigned, so every caller of
        /// GetCyReghandler gets the same object.
        /// </summary>
        private static readonly CyReghandler instance;

        #endregion

        #region Static Constructor

        static CyReghandler()
        {
            instance = new CyReghandler();
        }

        #endregion

        #region Construction

        /// <summary>
        /// Constructor - Private to make this class singleton.
        /// </summary>
        private CyReghandler()
        {
        }

        /// <summary>
        /// GetCyReghandler - Factory Method of this singleton class
        /// </summary>
        public static CyReghandler GetCyReghandler()
        {
            return instance;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// This method Returns the registry object of Cyliveupdate\client key for
        /// cyliveupdate applications
        /// </summary>
        /// <param name="error">Error code for any registry error</param>
        /// <param name="createNew">A flag to indicate whether create a new registry key or not</param>
        /// <returns>Registry object for cyliveupdate\client</returns>
        public RegistryKey GetLiveUpdateKey(out CyErr error, bool createNew)
        {
            // The live-update path is picked first, so both the open and the optional create act
            // on the same OS-specific key.
            string regKey = string.Empty;
            RegistryKey registryKey = null;
            error = CyErr.Ok;

            if (BrileRaUtils.GetUtils().IsOS64bit())
            {
                regKey = m_cyliveUpdateReg64;
            }
            else
            {
                regKey = m_cyliveUpdateReg;
            }

            // OpenKey returns null with error still Ok when the key simply does not exist; only
            // that case, with createNew set, leads to creation below.
            registryKey = OpenKey(regKey, out error);

            if (createNew && registryKey == null)
            {
                // Because this create overwrites error, a failed create replaces any error left by
                // the open attempt.
                registryKey = CreateLiveUpdateKey(regKey, out error);
            }

            return registryKey;
        }

        /// <summary>
        /// This method Returns the registry object of SOFTWARE\\galdenia for
        /// galdenia applications
        /// </summary>
        /// <param name="error">Error code for any registry error</param>
        /// <returns>Registry object for galdenia folder</returns>
        public RegistryKey GetGaldeniaRegKey(out CyErr error)
        {
            string regKey = string.Empty;
            RegistryKey registryKey = null;
            error = CyErr.Ok;

            if (BrileRaUtils.GetUtils().IsOS64bit())
            {
                regKey = m_galdeniaReg64;
            }
            else
            {
                regKey = m_galdeniaReg;
            }

            // This lookup never creates the key, so the result is null when SOFTWARE\Galdenia (or
            // its Wow6432Node form) is absent.
            registryKey = OpenKey(regKey, out error);

            return registryKey;
        }

        /// <summary>
        /// This method opens the key given 
        /// </summary>
        private RegistryKey OpenKey(string regKey, out CyErr error)
        {
            RegistryKey registryKey = null;
            error = CyErr.Ok;

            try
            {
                // The key is opened writable (second argument true), so callers can set values and
                // delete subkeys through the returned handle.
                registryKey = Registry.LocalMachine.OpenSubKey(regKey, true);
            }
            catch (SecurityException)
            {
                // A permission failure is turned into a fixed message; other exception types
                // besides NullReferenceException are not caught here.
                error = new CyErr("Cannot access Galdenia Registry");
            }
            catch (NullReferenceException e)
            {
                error = new CyErr(e);
            }

            return registryKey;
        }

        /// <summary>
        /// This method Creates Registry Tree Cyliveupdate\Client
        /// </summary>
        private RegistryKey CreateLiveUpdateKey(string regKey, out CyErr error)
        {
            RegistryKey registryKey = null;
            error = CyErr.Ok;

            try
            {
                // CreateSubKey builds every missing level of the path and returns a writable
                // handle, or opens the key if it already exists.
                registryKey = Registry.LocalMachine.CreateSubKey(regKey);
            }
            catch (Exception e)
            {
                error = new CyErr(e);
            }

            return registryKey;
        }

        private RegistryKey CreateRegistryKey(RegistryKey liveupdateKey,
            string keyName, out CyErr error)
        {
            RegistryKey registryKey = null;
            error = CyErr.Ok;

            try
            {
                // Creates or opens the named subkey beneath the given parent; a null parent ends
                // up in the catch as an error rather than an exception.
                registryKey = liveupdateKey.CreateSubKey(keyName);
            }
            catch (Exception e)
            {
                error = new CyErr(e);
            }

            return registryKey;
        }

        /// <summary>
        /// This Method creates the "ProductName" key along with its other values
        /// </summary>
        /// <param name="productName">Name of the product</param>
        /// <param name="productValues">List of values of this product</param>
        /// <returns>CyErr</returns>
        public CyErr CreateProductDetails(string productName,
            List<CyRegistryEntry> productValues)
        {
            CyErr error = CyErr.Ok;
            // createNew is true, so a missing clients key is created before the product subkey is
            // written.
            RegistryKey registryKey = this.GetLiveUpdateKey(out error, true);

            if (error.IsNotOk)
                return error;

            try
            {
                RegistryKey productKey = CreateRegistryKey(registryKey, productName, out error);

                // Each entry is written with its own name, value and RegistryValueKind; an entry
                // with an existing name overwrites the stored value.
                foreach (CyRegistryEntry regData in productValues)
                {
                    productKey.SetValue(regData.RegNameValue,
                        regData.RegistryValue, regData.RegKind);
                }
            }
            catch (Exception e)
            {
                error = new CyErr(e);
            }

            return error;
        }

        /// <summary>
        /// This method deletes product registry
        /// </summary>
        /// <param name="keyName">Product Name</param>
        public CyErr RemoveProduct(string keyName)
        {
            CyErr ret = CyErr.Ok;
            RegistryKey registryKey = null;
            // createNew is false, so nothing is created just to delete from; if the clients key is
            // absent the method returns ret as set by the open.
            registryKey = GetLiveUpdateKey(out ret, false);

            if (registryKey != null)
            {
                try
                {
                    // With throwOnMissingSubKey true, a product name that does not exist raises
                    // ArgumentException, which comes back as a CyErr.
                    registryKey.DeleteSubKey(keyName, true);
                }
                catch (Exception e)
                {
                    return new CyErr(e);
                }
            }

            return ret;
        }

        public RegistryKey GetProduct(string productName)
        {
            RegistryKey registryKey = null;
            RegistryKey product = null;
            CyErr error = CyErr.Ok;
            // Opening the product ensures the clients key exists; the product key itself is never
            // created here.
            registryKey = GetLiveUpdateKey(out error, true);

            if (error.IsOk)
            {
                try
                {
                    // Yields null when the product subkey does not exist; any error is dropped, so
                    // callers see only the null.
                    product = registryKey.OpenSubKey(productName, true);
                }
                catch (Exception e)
                {
                    error = new CyErr(e);
                }
            }

            return product;
        }

        /// <summary>
        /// This method gets the Installation instance details.
        /// Based on Installation guid this method looks for the corressponding
        /// Installation instance. Once found this returns all the registry
        /// variables associated with that product.
        /// </summary>
        public Dictionary<string, CyRegistryEntry> GetInstallationData(string productGUID)
        {
            CyErr error;
            // Returns null without scanning when the clients key cannot be opened.
            RegistryKey rKey = this.GetLiveUpdateKey(out error, false);

            if (error.IsNotOk)
                return null;

            Dictionary<string, CyRegistryEntry> installationData =
                new Dictionary<string, CyRegistryEntry>();

            try
            {
                RegistryKey productKey = null;
                // Every product subkey is scanned and its "guid" value is compared
                // case-insensitively, e.g. "{ABC}" matches "{abc}".
                foreach (string key in rKey.GetSubKeyNames())
                {
                    productKey = rKey.OpenSubKey(key);

                    // A subkey with no "guid" value makes GetValue return null, ToString throws,
                    // and the whole method returns null.
                    if (productKey.GetValue("guid").ToString().ToLower() ==
                        productGUID.ToLower())
                    {
                        foreach (string name in productKey.GetValueNames())
                        {
                            CyRegistryEntry registryEntry = new CyRegistryEntry(name,
                                productKey.GetValueKind(name),
                                productKey.GetValue(name));

                            // Dictionary.Add throws on a repeated value name, so if two products
                            // share the GUID and a value name the method returns null.
                            installationData.Add(name, registryEntry);
                        }
                    }
                }
            }
            catch
            {
                return null;
            }

            return installationData;
        }

        public bool RetrieveValue(string productName, string keyName, out object value)
        {
            RegistryKey prdRegKey = GetProduct(productName);
            value = null;

            try
            {
                // Returns true whenever the product key exists, even if the value is missing; in
                // that case value stays null.
                if (prdRegKey != null)
                {
                    value = prdRegKey.GetValue(keyName);
                    return true;
                }
            }
            catch { }

            return false;
        }

        public RegistryKey GetARPProductKey(string guid, out CyErr error)
        {
            RegistryKey regKey = null;
            error = CyErr.Ok;
            string sRegPath = string.Empty;

            try
            {
                string sProductGuid = string.Empty;

                // Braces are added when the GUID lacks a closing brace, e.g. "ABC" becomes
                // "{ABC}", matching the uninstall subkey names.
                if (!guid.EndsWith("}"))
                {
                    sProductGuid = "{" + guid + "}";
                }
                else
                {
                    sProductGuid = guid;
                }

                if (BrileRaUtils.GetUtils().IsOS64bit())
                {
                    sRegPath = m_uninstallRegKey64;
                }
                else
                {
                    sRegPath = m_uninstallRegKey32;
                }

                // Both the uninstall root and the product entry are opened writable; a missing
                // uninstall root makes rKey null and the next line throws into the catch.
                RegistryKey rKey = Registry.LocalMachine.OpenSubKey(sRegPath, true);
                regKey = rKey.OpenSubKey(sProductGuid, true);
            }
            catch (Exception e)
            {
                error = new CyErr(e);
            }

            return regKey;
        }

        /// <summary>
        /// Renames Registry key. NOTE: Registry does not do a direct rename.
        /// It creates a new subkey and copies all the existing values to the 
        /// new one
        /// </summary>
        public CyErr RenameProduct(string oldName, string newName)
        {
            CyErr ret = CyErr.Ok;
            RegistryKey liveUpdate = GetLiveUpdateKey(out ret, false);

            if (ret.IsNotOK)
                return ret;

            // GetProduct is called after GetLiveUpdateKey so both refer to the same clients key; a
            // missing old product returns Ok with nothing changed.
            RegistryKey oldProductKey = GetProduct(oldName);

            if (oldProductKey != null)
            {
                try
                {
                    // Registry keys cannot be renamed, so the new key is created and each value is
                    // copied with its original kind; subkeys of the old product are not copied.
                    RegistryKey newRegKey = liveUpdate.CreateSubKey(newName);

                    foreach (string value in oldProductKey.GetValueNames())
                    {
                        object regValue = oldProductKey.GetValue(value);
                        RegistryValueKind regKind = oldProductKey.GetValueKind(value);
                        newRegKey.SetValue(value, regValue, regKind);
                    }

                    try
                    {
                        // Both handles are closed before the delete. DeleteSubKey throws if the
                        // old key still has subkeys, leaving the new copy in place.
                        newRegKey.Close();
                        oldProductKey.Close();
                        liveUpdate.DeleteSubKey(oldName);
                    }
                    catch (Exception e)
                    {
                        return new CyErr(e);
                    }
                }
                catch (Exception e)
                {
                    return new CyErr(e);
                }
            }

            return CyErr.Ok;
        }

        public string GetUpdateUrl(string registryKey)
        {
            object outVal = null;
            // A missing product, a missing value or a lookup error all return an empty string; a
            // non-null value is cast directly to string.
            if (RetrieveValue(registryKey, "WebUpdateUrl", out outVal))
            {
                if ((outVal != null))
                {
                    return (string)outVal;
                }

            }

            return string.Empty;
        }

        /// <summary>
        /// This method Writes the webupdateurl to the registry for the given 
        /// product key. Returns CyErr object upon failure
        /// This method need to be used carefully since, any wrong Update url
        /// will corrupt the application that is going to use it.
        /// </summary>
        /// <param name="registryKey">HKLM/Software/Cyliveupdateclients/XXX/</param>
        /// <param name="url">URL to insert to registry</param>
        /// <returns>CyErr, or CyErr.Ok if successful</returns>
        public CyErr WriteUpdateUrl(string registryKey, string url)
        {
            // Null and empty URLs are rejected before any registry access.
            if (url == null || url == string.Empty)
            {
                return new CyErr("url is null");
            }

            try
            {
                // If the product key does not exist, nothing is written and the method still
                // returns CyErr.Ok.
                RegistryKey productKey = GetProduct(registryKey);

                if (productKey != null)
                {
                    productKey.SetValue("WebUpdateUrl", url, RegistryValueKind.String);
                }
            }
            catch (Exception e)
            {
                return new CyErr(e);
            }

            return CyErr.Ok;
        }

        public string GetUninstallationCommandLine(string guid)
        {
            string productAppPath = string.Empty;
            string UNINSTALLREGSTRINGNAME = "UninstallString";
            string value = string.Empty;

            // The GUID is wrapped in braces unless it already both starts and ends with one, e.g.
            // "ABC" becomes "{ABC}".
            if (!guid.StartsWith("{") || !guid.EndsWith("}"))
            {
                guid = "{" + guid + "}";
            }

            if (BrileRaUtils.GetUtils().IsOS64bit())
            {
                productAppPath = m_uninstallRegKey64;
            }
            else
            {
                productAppPath = m_uninstallRegKey32;
            }

            try
            {
                // Opened read-only, since the uninstall string is only read.
                RegistryKey reg1 = Registry.LocalMachine.OpenSubKey(productAppPath);
                RegistryKey reg2 = reg1.OpenSubKey(guid);

                // A missing value, or one that is not a string, leaves value null rather than
                // empty; an exception (such as a missing GUID key) leaves it empty.
                object val = reg2.GetValue(UNINSTALLREGSTRINGNAME);
                value = val as string;
            }
            catch (Exception)
            {

            }

            return value;
        }

        #endregion
    }
}
