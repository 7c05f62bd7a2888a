using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;
using System.Runtime.Serialization;

namespace Galdenia.BrileRa.Core
{
    /// <summary>
    /// Holds the settings of the installer. This will be serialized (and persisted) to let the installer know what it has installed
    /// in the past.
    /// </summary>
    [Serializable]
    public class BrileRaSettings
    {
        /// <summary>
        /// New settings start at release 0 with an empty package map. ReleaseDate stays
        /// DateTime.MinValue and DisplayName stays null until they are set.
        /// </summary>
        public BrileRaSettings()
        {
            m_releaseID = 0;
            m_installedPackageList = new Dictionary<string, CyRegPackageData>();
        }

        #region Properties
        /// <summary>
        /// Get or set the release ID of installer
        /// </summary>
        public uint ReleaseID
        {
            get { return m_releaseID; }
            set { m_releaseID = value; }
        }
        /// <summary>
        /// Get or set the release date of installer
        /// </summary>
        public DateTime ReleaseDate
        {
            get { return m_releaseDate; }
            set { m_releaseDate = value; }
        }
        /// <summary>
        /// /Get or set the product display name
        /// </summary>
        public string DisplayName
        {
            get { return m_displayName; }
            set { m_displayName = value; }
        }
        #endregion

        #region Public members

        /// <summary>
        /// Adds a package to saved data; a package found is overwritten. A null PackageID is
        /// returned as an error.
        /// </summary>
        /// <param name="packageData"></param>
        public CyErr AddPackage(CyRegPackageData packageData)
        {
            
            try
            {
                // Removing the existing entry first lets Add replace it, because Dictionary.Add
                // alone throws on a duplicate key. The most recently added data for a PackageID
                // therefore wins.
                if (this.m_installedPackageList.ContainsKey(packageData.PackageID))
                {
                    this.m_installedPackageList.Remove(packageData.PackageID);
                }
                this.m_installedPackageList.Add(packageData.PackageID, packageData);
            }
            catch (Exception e)
            {
                return new CyErr(e);
            }
            return CyErr.Ok;
        }

        /// <summary>
        /// Removes package form the data
        /// </summary>
        /// <param name="packageID"></param>
        /// <returns></returns>
        public CyErr RemovePackage(string packageID)
        {
            try
            {
                // An unknown package ID leaves the map unchanged and still returns CyErr.Ok.
                if (this.m_installedPackageList.ContainsKey(packageID))
                {
                    this.m_installedPackageList.Remove(packageID);
                }
            }
            catch (Exception e)
            {
                return new CyErr(e);
            }
            return CyErr.Ok;
        }

        /// <summary>
        /// Gets all pacakges in the saved data
        /// </summary>
        /// <returns></returns>
        public List<CyRegPackageData> GetAllPackageData()
        {
            // Returns a copy, so callers can change the list without touching the stored packages.
            // The order follows dictionary enumeration and is not defined.
            return new List<CyRegPackageData>(this.m_installedPackageList.Values);
        }


        #endregion

        #region Serialization + Deserialization
        /// <summary>
        /// Serializes an BrileRaSettings object into a binary data file.
        /// </summary>
        /// <param name="obj"></param>
        public static void Serialize(BrileRaSettings obj, string fileName)
        {
            // Serialize and Create share one static lock, so within this process a read never
            // overlaps a write of the data file.
            lock (m_lockObject)
            {
                // FileMode.Create truncates an existing file, so the whole object is rewritten
                // each time.
                using (FileStream fs = new FileStream(fileName, FileMode.Create))
                {
                    System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                    formatter.Serialize(fs, obj);
                }
            }
        }

        /// <summary>
        /// Creates a new instance of the settings from the binary data file. If the file does not exist or cannot be read,
        /// a new instance is returned.
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static BrileRaSettings Create(string fileName)
        {
            lock (m_lockObject)
            {
                // A missing file, an unreadable file, a rejected type or a root object of another
                // type all yield a fresh empty instance. This method never returns null.
                if (File.Exists(fileName))
                {
                    try
                    {
                        using (FileStream fs = new FileStream(fileName, FileMode.Open))
                        {
                            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                            // The binder must be set before Deserialize so that every type named
                            // in the stream is checked. A disallowed type throws
                            // SerializationException, which the catch below turns into fresh
                            // settings.
                            formatter.Binder = new BrileRaSettingsBinder();
                            object data = formatter.Deserialize(fs);
                            if (data is BrileRaSettings)
                            {
                                return data as BrileRaSettings;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // something is wrong with the data file, start with fresh settings
                    }
                    return new BrileRaSettings();
                }
                else //No data available, create a new one
                {
                    return new BrileRaSettings();
                }
            }
        }
        #endregion

        #region Private Members
        /// <summary>
        /// Static object used to serialize access to the installer data file by various I/O
        /// </summary>
        [NonSerialized]
        static object m_lockObject = new object();

        /// <summary>
        /// BinaryFormatter writes these fields by name. Renaming or retyping one makes existing
        /// data files fail to load, and Create then falls back to empty settings.
        /// </summary>
        uint m_releaseID;

        string m_displayName;

        DateTime m_releaseDate;

        Dictionary<string, CyRegPackageData> m_installedPackageList;

        #endregion
    }

    /// <summary>
    /// Restricts the types that may be read back from the installer data file to those the settings consist of.
    /// </summary>
    internal sealed class BrileRaSettingsBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            // With throwOnError false, an unresolvable name gives null, which IsAllowed rejects.
            Type type = Type.GetType(string.Format("{0}, {1}", typeName, assemblyName), false);
            if (!IsAllowed(type))
            {
                throw new SerializationException("Unexpected type in installer data file.");
            }
            return type;
        }

        private static bool IsAllowed(Type type)
        {
            if (type == null)
            {
                return false;
            }
            // An array is allowed only when its element type is.
            if (type.IsArray)
            {
                return IsAllowed(type.GetElementType());
            }
            if (type.IsGenericType)
            {
                // Dictionary<,> serializes its entries as a KeyValuePair<,> array together with
                // its comparer, which is why these generic types are accepted.
                Type definition = type.GetGenericTypeDefinition();
                bool knownGeneric = definition == typeof(Dictionary<,>)
                    || definition == typeof(KeyValuePair<,>)
                    || (definition.Namespace == "System.Collections.Generic" && definition.Name.Contains("EqualityComparer"));
                if (!knownGeneric)
                {
                    return false;
                }
                // Every type argument is checked too, so a Dictionary of any other value type is
                // rejected.
                foreach (Type argument in type.GetGenericArguments())
                {
                    if (!IsAllowed(argument))
                    {
                        return false;
                    }
                }
                return true;
            }
            // Enums and other framework types are not primitive and fall outside this set. A new
            // settings field of another type must be listed here, or files containing it cannot be
            // read.
            return type.IsPrimitive
                || type == typeof(string)
                || type == typeof(DateTime)
                || type == typeof(BrileRaSettings)
                || type == typeof(CyRegPackageData);
        }
    }

    /// <summary>
    /// Data class which represents a package that was installed by the installer
    /// </summary>
    [Serializable]
    public class CyRegPackageData
    {
        public CyRegPackageData(string packageID, string packageName, string packageGUID, string misName, string version)
        {
            m_packageID = packageID;
            m_packageName = packageName;
            m_packageGUID = packageGUID;
            m_msiVersion = version;
            m_msiName = misName;
        }

        public string PackageID
        {
            get { return m_packageID; }
        }
        /// <summary>
        /// Get the Package Name
        /// </summary>
        public string PackageName
        {
            get { return m_packageName; }
        }
        /// <summary>
        /// Get the Package GUID
        /// </summary>
        public string PackageGUID
        {
            get { return m_packageGUID; }
        }
        /// <summary>
        /// Get the release version of the installer msi
        /// </summary>
        public string Version
        {
            get { return m_msiVersion; }
        }
        /// <summary>
        /// Get the MSI Name
        /// </summary>
        public string MsiName
        {
            get
            {
                return m_msiName;
            }
        }

        string m_packageID;
        string m_packageName;
        string m_packageGUID;
        string m_msiName;
        string m_msiVersion;
    }
}
