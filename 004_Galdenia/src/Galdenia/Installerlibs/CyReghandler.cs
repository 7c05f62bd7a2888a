using System;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Reflection;

namespace Galdenia.Installerlibs
{
    public class CyReghandler
    {
        
        const string m_cyliveUpdateReg = @"SOFTWARE\Galdenia\cyliveupdate\clients";
        const string m_cyliveUpdateReg64 = @"SOFTWARE\Wow6432Node\Galdenia\cyliveupdate\clients";

       
        const string m_displayName = @"displayname";
        const string m_icon = @"icon";
        const string m_guid = @"guid";
        const string m_installerPath = @"installerpath";
        const string m_dependencies = @"dependencies";
        const string m_protocolVersion = @"protocolversion";

        /// <summary>
        /// Interface that would be queried for, in the installer project to add additional reg entries
        /// </summary>
        const string m_installerinterface = @"IBrileRaRegistry_v1";

        /// <summary>
        /// Uninstallation registry key location.
        /// </summary>
        const string m_uninstallRegKey32 = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        const string m_uninstallRegKey64 = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall";

        const string m_displayVersion = @"DisplayVersion";
        const string m_displayIcon = @"DisplayIcon";
        
        /// <summary>
        /// Creates a product. Calls a virtual method to create additional reg keys, if they are being provided
        /// by the installer
        /// </summary>
        public static bool CreateProduct(string productName, string displayName, string guid, string iconPath, int protocolVersion, CyRelease release)
        {
            RegistryKey rootKey = null;
            RegistryKey productKey = null;

            String installerPath = Application.ExecutablePath;
            //check for bitness. If the OS is 32-bit then simply create  the reg-key. Don't go for the 64-bit one
            string strClients = string.Empty;
            
            
            // The key is chosen by the process pointer size. An 8-byte pointer selects the
            // Wow6432Node path, and a 4-byte pointer selects the plain path.
            if (IsOperatingSystem64bit())
            {
                strClients = m_cyliveUpdateReg64;
            }
            else
            {
                strClients = m_cyliveUpdateReg;
            }
            
            
            try
            {
                // Opening with write access can throw SecurityException when the process is not
                // elevated. Creating the key is then tried as a fallback.
                rootKey = Registry.LocalMachine.OpenSubKey(strClients, true);
            }
            catch (System.Security.SecurityException)
            {
            }

            if (rootKey == null)
            {
                try
                {
                    rootKey = Registry.LocalMachine.CreateSubKey(strClients);
                }
                catch (Exception)
                {
                }
                if (rootKey == null)
                {
                    return false;
                }
            }

            try
            {
                // CreateSubKey opens an existing product key, so calling this again for the same
                // product overwrites its values instead of failing.
                productKey = rootKey.CreateSubKey(productName);
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception.Message);
            }

            if (productKey == null)
            {
                return false;
            }

            try
            {
                productKey.SetValue(m_displayName, displayName, RegistryValueKind.String);
                productKey.SetValue(m_guid, guid, RegistryValueKind.String);
                productKey.SetValue(m_icon, iconPath, RegistryValueKind.String);
                // protocolversion is stored as a DWord. The other product values are stored as
                // strings.
                productKey.SetValue(m_protocolVersion, protocolVersion, RegistryValueKind.DWord);
                // This records the path of the running executable, not a path passed in by the
                // caller.
                productKey.SetValue(m_installerPath, installerPath, RegistryValueKind.String);
            }
            catch (Exception)
            {
                return false;
            }

            // Check if any other reg entries are to be created. 
            IBrileRaRegistry_v1 interfaceHandle = GetInterface();

            if (interfaceHandle != null)
            {
                foreach (CyRegistryEntry entry in interfaceHandle.RegistryEntries)
                {
                    // An entry with a null value means the value comes from the release and not
                    // from the installer.
                    if (entry.RegistryValue != null)
                    {
                        try
                        {
                            // A failure on one extra entry is ignored so that the remaining
                            // entries are still written. The method still returns true.
                            productKey.SetValue(entry.RegNameValue, entry.RegistryValue, entry.RegKind);
                        }
                        catch
                        {

                        }
                    }
                    else
                    {
                        // this is for ReleaseDate
                        if (release != null)
                        {
                            // GetEntry never returns null. For any name other than "releasedate"
                            // it returns an empty string, so such entries are written with an
                            // empty value whenever a release is given.
                            object value = GetEntry(entry.RegNameValue, release);
                            if (value != null)
                            {
                                productKey.SetValue(entry.RegNameValue, value);
                            }
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Maps an entry name to a value taken from the release. Only "releasedate" is recognised,
        /// and the name must be lowercase to match.
        /// </summary>
        static private object GetEntry(String name, CyRelease rel)
        {
            switch (name)
            {
                case "releasedate":
                    // The date is stored as text in year-month-day order, for example 2021-03-07,
                    // and not as a registry date type.
                    return rel.ReleaseDate.ToString("yyyy-MM-dd");                    
            }

            return String.Empty;
        }
        

        /// <summary>
        /// This function checks if any other product registry entries are to be created. Creates a handle
        /// of the entry assembly (assuming it would be exposing an interface to add ... entries
        /// </summary>
        private static IBrileRaRegistry_v1 GetInterface()
        {
            // The scan runs over the entry assembly, the executable that started the process, and
            // not over this library. Installers therefore expose extra entries by implementing the
            // interface in their own executable.
            Assembly assembly = Assembly.GetEntryAssembly();
            System.Type[] types = assembly.GetTypes();
            if (types.Length != 0)
            {
                foreach (Type type in types)
                {
                    Type[] interfaces = type.GetInterfaces();

                    foreach (Type interfaceType in interfaces)
                    {
                        // Types are matched by the interface's simple name only, not by namespace
                        // or assembly, and the cast below can still fail for a same-named
                        // interface.
                        if (interfaceType.Name == m_installerinterface)
                        {
                            IBrileRaRegistry_v1 handle = null;

                            try
                            {
                                // The type needs a public parameterless constructor. Types that
                                // cannot be created are skipped, and the first one created
                                // successfully is used.
                                handle = (IBrileRaRegistry_v1)Activator.CreateInstance(type);
                            }
                            catch (Exception)
                            {
                            }

                            if (handle != null)
                            {
                                return handle;
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Removes the product. This will cascade even if there are sub-keys. 
        /// </summary>
        public static bool RemoveProduct(string keyName)
        {
            RegistryKey rootKey = null;
            string strClients = string.Empty;
            if (IsOperatingSystem64bit())
            {
                strClients = m_cyliveUpdateReg64;
            }
            else
            {
                strClients = m_cyliveUpdateReg;
            }
            
            
            try
            {
                rootKey = Registry.LocalMachine.OpenSubKey(strClients, true);
            }
            catch (Exception)
            {
                return false;
            }

            // With recursive set, the product key is removed together with any subkeys.
            bool recursive = true;

            // A missing clients key counts as success, because there is nothing to remove.
            if (rootKey != null)
            {
                try
                {
                    rootKey.DeleteSubKey(keyName, recursive);
                }
                catch (Exception)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Updates the ARPCache entry. This will take the guid of the product. Also changes the icon path for the AddRemove prpog
        /// </summary>
        public static bool UpdateAddRemoveVersion(string guid, string version, string displayName, string iconPath)
        {
            RegistryKey productSubKey = GetProductKey(guid);

            // A product with no uninstall entry is skipped, and the method still returns true.
            if (productSubKey != null)
            {
                try
                {
                    productSubKey.SetValue(m_displayVersion, version, RegistryValueKind.String);
                    // This writes "displayname" in lowercase, the same name used for client
                    // entries. Registry value names are case-insensitive, so it replaces an
                    // existing DisplayName.
                    productSubKey.SetValue(m_displayName, displayName, RegistryValueKind.String);
                    productSubKey.SetValue(m_displayIcon, iconPath, RegistryValueKind.String);
                }
                catch (Exception)
                {
                    return false;
                }
           }
            return true;
        }

        /// <summary>
        /// Not used as of now
        /// </summary>
        public static bool AddDependencies()
        {
       
            return true;
        }

        /// <summary>
        /// Not used as of now
        /// </summary>
        public static bool RemoveDependencies()
        {
            return true;
        }

        /// <summary>
        /// Gets the product key for the current product. Either call this function or GetProduct(). Do not
        /// use both. 
        /// </summary>
        public static RegistryKey GetProductKey(string guid)
        {
            RegistryKey productKey = null;
            string strClients = string.Empty;
            
            try
            {
                string guidwithbraces = string.Empty;
                // The guid gets braces unless it already ends with "}". Only the ending is
                // checked, so a guid with a leading brace but no closing one gets a second leading
                // brace.
                if (guid.EndsWith("}"))
                {
                    guidwithbraces = guid;
                }
                else
                {
                    guidwithbraces = "{" + guid + "}";
                }
                
                if (IsOperatingSystem64bit())
                {
                    strClients = m_uninstallRegKey64;
                }
                else
                {
                    strClients = m_uninstallRegKey32;
                }
                RegistryKey uninstallKey = Registry.LocalMachine.OpenSubKey(strClients, true);
                // If the uninstall root is missing, uninstallKey is null and the exception is swallowed.
                // The caller then receives null, the same as for an unknown guid.
                productKey = uninstallKey.OpenSubKey(guidwithbraces, true);
            }
            catch
            {
            }

            return productKey;
        }

        /// <summary>
        /// Add another reg value to existing product entry
        /// </summary>
        public static bool AddValue(string productName, string key, object value, RegistryValueKind type)
        {

            RegistryKey rootKey = null;
            RegistryKey productKey = null;

            String installerPath = Application.ExecutablePath;
            string strClients = string.Empty;
            if (IsOperatingSystem64bit())
            {
                strClients = m_cyliveUpdateReg64;
            }
            else
            {
                strClients = m_cyliveUpdateReg;
            }
            
            try
            {
                rootKey = Registry.LocalMachine.OpenSubKey(strClients, true);
            }
            catch (System.Security.SecurityException)
            {
                
            }

            if (rootKey == null)
            {
                try
                {
                    rootKey = Registry.LocalMachine.CreateSubKey(strClients);
                }
                catch (Exception)
                {
                    
                }
                if (rootKey == null)
                {
                    return false;
                }
            }

            try
            {
                // OpenSubKey returns null for an unknown product. The SetValue call below then
                // throws, and the method returns false.
                productKey = rootKey.OpenSubKey(productName, true);
            }
            catch
            {
                return false;
            }

            try
            {
                productKey.SetValue(key, value, type);
            }
            catch
            {
                return false;
            }

            return true;
            
        }

        /// <summary>
        /// Retrieves the given reg value
        /// </summary>
        public static bool RetrieveValue(string productName, string keyName, out object value)
        {
            // When the product is missing, this returns false and value stays null.
            RegistryKey productKey = GetProduct(productName);

            value = null;

            try
            {
                if (productKey != null)
                {
                    // A missing value name still returns true, with value set to null.
                    value = productKey.GetValue(keyName);
                    return true;
                }
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Gets the product. Either call this function or GetProductKey(). Do not use both.
        /// </summary>
        public static RegistryKey GetProduct(string productName)
        {
            RegistryKey rootKey = null;
            RegistryKey productKey = null;

            String installerPath = Application.ExecutablePath;

            string strClients = string.Empty;
            if (IsOperatingSystem64bit())
            {
                strClients = m_cyliveUpdateReg64;
            }
            else
            {
                strClients = m_cyliveUpdateReg;
            }

            try
            {
                rootKey = Registry.LocalMachine.OpenSubKey(strClients, true);
            }
            catch (System.Security.SecurityException)
            {
            }

            // Looking up a product may create the empty clients key as a side effect.
            if (rootKey == null)
            {
                try
                {
                    rootKey = Registry.LocalMachine.CreateSubKey(strClients);
                }
                catch (Exception)
                {
                    
                }
                if (rootKey == null)
                {
                    return null;
                }
            }

            try
            {
                productKey = rootKey.OpenSubKey(productName, true);
            }
            catch
            {
                return null;
            }

            // This returns null when the product does not exist. The key is opened writable, and
            // the caller must close it.
            return productKey;
        }

        /// <summary>
        /// Determines whether the OS is 64-bit or not. This will be used to determine the right uninstall reg keys
        /// based on bitness.
        /// </summary>
        /// <returns>True if it is 64-bit, false if its not.</returns>
        public static bool IsOperatingSystem64bit()
        {
            //check for bitness
            if(IntPtr.Size == 8) // 32-bit: 4  
            {
                //It is a 64-bit OS
                return true;
            }

            return false;
        }

        public static string GetUninstallationCommandLine(string guid)
        {
            //Registry Key values
            string strClients = string.Empty;
            const string UNINSTALL_STRING_VALUENAME = "UninstallString";
            string uninstallString = string.Empty;
            // Braces are added only when the guid does not both start and end with one.
            if (!(guid.StartsWith("{") && guid.EndsWith("}")))
            {
                guid = "{" + guid + "}";
            }
            if (IsOperatingSystem64bit())
            {
                strClients = m_uninstallRegKey64;
            }
            else
            {
                strClients = m_uninstallRegKey32;
            }
            
            try
            {
                // The key is opened read-only. A missing key or value leads to an exception that
                // is swallowed, and so does a value that is not a string, which gives null from
                // the "as" cast. The result is then an empty string or null.
                RegistryKey root = Registry.LocalMachine.OpenSubKey(strClients);
                RegistryKey subKey = root.OpenSubKey(guid);
                object uninstallObject = subKey.GetValue(UNINSTALL_STRING_VALUENAME);
                uninstallString = uninstallObject as string;
            }
            catch (Exception)
            {
            }

            return uninstallString;
        }

        public static string FindProductwithGUID(string guid)
        {
            string strClients = string.Empty;
            string guidName = m_guid;

            if (IsOperatingSystem64bit())
            {
                strClients = m_cyliveUpdateReg64;
            }
            else
            {
                strClients = m_cyliveUpdateReg;
            }
            
            try
            {
                RegistryKey rootKey = Registry.LocalMachine.OpenSubKey(strClients);
                foreach (string key in rootKey.GetSubKeyNames())
                {
                    object value;
                    // Each candidate is reopened by name through RetrieveValue, which reads from
                    // the same clients path. The comparison is an exact, case-sensitive string
                    // match.
                    if (RetrieveValue(key, guidName, out value) &&
                        ((string)value) == guid)
                    {
                        return key;
                    }
                }
            }
            catch (Exception)
            {
            }

            // An empty string means no product has this guid, or the clients key could not be
            // read.
            return string.Empty;
        }

        /// <summary>
        /// Rename the given product to a new name
        /// This function  is used to change the name of the product (in the reg) in case the product
        /// name is to be changed. 
        /// </summary>
        public static bool RenameProduct(string oldName, string newName)
        {
            // The parent key is opened writable before the product is copied, because the old
            // subkey is deleted through this handle once the copy is done.
            RegistryKey hive = Registry.LocalMachine.OpenSubKey(GetLiveUpdateKey(), true);
            RegistryKey productKey = GetProduct(oldName);
            if (productKey != null)
            {
                try
                {
                    // CreateSubKey opens the key if newName already exists. Values with the same
                    // names are then overwritten, and any other values stay in place.
                    RegistryKey subKey = hive.CreateSubKey(newName);
                    // cloning
                    foreach (string valueName in productKey.GetValueNames())
                    {
                        object value = productKey.GetValue(valueName);
                        // The value kind is read along with the value, so a DWord such as
                        // protocolversion stays a DWord in the copy instead of being turned into a
                        // string.
                        RegistryValueKind kind = productKey.GetValueKind(valueName);
                        subKey.SetValue(valueName, value, kind);
                    }
                    try
                    {
                        // Both handles are closed before the old subkey is deleted. DeleteSubKey
                        // is not recursive here, so it throws if oldName has subkeys, and the
                        // method then returns false with the copy left under newName.
                        subKey.Close();
                        productKey.Close();
                        hive.DeleteSubKey(oldName);
                    }
                    catch
                    {
                        return false;
                    }
                }
                catch
                {
                    return false;
                }
            }

            // This also returns true when oldName does not exist and nothing was copied.
            return true;
        }

        /// <summary>
        /// Retrieves the registry key of the cyliveupdate client based on the bitness of the operating system
        /// </summary>
        /// <returns>A string containing the 32/64bit registry path</returns>
        private static string GetLiveUpdateKey()
        {
            string strClients = String.Empty;

            if (IsOperatingSystem64bit())
            {
                strClients = m_cyliveUpdateReg64;
            }
            else
            {
                strClients = m_cyliveUpdateReg;
            }

            return strClients;
        }
    }




    /// <summary>
    /// class that encapsulates the registry value name, value and regvalue kind. 
    /// This class will be exposed to the installer project 
    /// </summary>
    public class CyRegistryEntry
    {
        string m_regValueName;
        RegistryValueKind m_registryKind;
        object m_registryValue;

        public string RegNameValue
        {
            get
            {
                return m_regValueName;
            }
        }

        public RegistryValueKind RegKind
        {
            get
            {
                return m_registryKind;
            }
        }

        public object RegistryValue
        {
            get
            {
                return m_registryValue;
            }
        }

        /// <summary>
        /// A null regValue marks an entry whose value CreateProduct fills in from the release.
        /// </summary>
        public CyRegistryEntry(string regName, RegistryValueKind type, object regValue)
        {
            m_regValueName = regName;
            m_registryKind = type;
            m_registryValue = regValue;
        }
    }
}
