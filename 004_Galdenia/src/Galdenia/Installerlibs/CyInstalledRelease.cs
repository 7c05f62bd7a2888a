/*
 * Keeps a record of installed packages keyed by package name and stores it with BinaryFormatter in
 * instdata.dat beside the executable. Create reads that file back through a binder that admits
 * only expected types, and falls back to an empty record if anything goes wrong. Add and Remove
 * rewrite the whole file each time they run, and so does reading ReleaseID. All file access goes
 * through one static lock, so reads and writes within one process never interleave.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Runtime.Serialization;
using Galdenia.Installerlibs;

namespace Galdenia.Installerlibs
{
    /// <summary>
    /// Marked serializable because each package is stored inside CyInstalledRelease's dictionary,
    /// and BinaryFormatter refuses an object graph that contains a type without this attribute.
    /// </summary>
    [Serializable]
    public class CyReleasePackage
    {
        private string m_packageName = null;
        private string m_packageVersion = null;
        private string m_packageGUID = null;
        private BrileRaType m_type;
        private Boolean m_externalApp;
        
        public string PackageName
        {
            get { return m_packageName; }
            set { m_packageName = value; }
        }
        public string PackageVersion
        {
            get { return m_packageVersion; }
            set { m_packageVersion = value; }
        }
        public string PackageGuid
        {
            get { return m_packageGUID; }
            set { m_packageGUID = value; }
        }
        public BrileRaType InstallerType
        {
            get { return m_type; }
            set { m_type = value; }
        }
        public Boolean IsExternalApp
        {
            get { return m_externalApp; }
            set { m_externalApp = value; }
        }        
        public CyReleasePackage(string packageName, string packageVersion, string productid, BrileRaType type, Boolean externalApp)
        {
            m_packageName = packageName;
            m_packageVersion = packageVersion;
            m_packageGUID = productid;
            m_type = type;
            m_externalApp = externalApp;
           
        }
    }
    
    /// <summary>
    /// Only the instance fields are written to the file: the release fields and the package
    /// dictionary. Static fields such as the lock and the file path are not part of the stored
    /// data.
    /// </summary>
    [Serializable]
    public class CyInstalledRelease
    {
        /// <summary>
        /// Static, so one lock guards every instance and every Create and Serialize call within the
        /// process. It does not coordinate separate processes that open the same file.
        /// </summary>
        private static readonly object m_lockObj = new object();
        /// <summary>
        /// Resolved once, when the class is first used, from the folder of the running executable.
        /// </summary>
        public static readonly string INSTALL_DATA_FILE = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath),"instdata.dat");
        private UInt32 m_releaseID;
        private DateTime m_releaseTime;
        private Guid m_catalogGuid;
        private String m_vendorName;
        
        /// <summary>
        /// Keyed by PackageName, so two packages with the same name cannot both be held.
        /// </summary>
        Dictionary<string, CyReleasePackage> m_packageList;

        public UInt32 ReleaseID
        {
            // Reading this property writes the whole object to INSTALL_DATA_FILE before returning
            // the value; the setter does not write.
            get
            {
                Serialize(this);
                return m_releaseID;
            }
            set
            {
                m_releaseID = value;
            }
        }

        public Guid CatalogGuid
        {
            get
            {
                return m_catalogGuid;
            }
            set
            {
                m_catalogGuid = value;
            }
        }

        public String VendorName
        {
            get
            {
                return m_vendorName;
            }
            set
            {
                m_vendorName = value;
            }
        }
        public Dictionary<string, CyReleasePackage> ReleaseList
        {
            get
            {
                return m_packageList;
            }
        }

        public DateTime ReleaseDate
        {
            get
            {
                return m_releaseTime;
            }
            set
            {
                m_releaseTime = value;
            }
        }
        
        public CyInstalledRelease()
        {
            m_packageList = new Dictionary<string, CyReleasePackage>();
        }

        /// <summary>
        /// A duplicate or null PackageName makes Dictionary.Add throw. The catch swallows this, so
        /// the package already stored is kept and the new one is dropped, but the file is still
        /// rewritten.
        /// </summary>
        public void Add(CyReleasePackage package)
        {
            try
            {
                m_packageList.Add(package.PackageName, package);
            }
            catch { }
            //always serialize after a change
            Serialize(this);
        }

        /// <summary>
        /// Keeps the key of the last entry whose PackageGuid equals guid, so if several packages
        /// share a GUID only one is removed. The removal happens after the loop, so the dictionary
        /// is not changed while it is being enumerated. An unknown guid leaves the list unchanged,
        /// but the file is rewritten anyway.
        /// </summary>
        public void Remove(string guid)
        {
            string pkgName = string.Empty;
            foreach (string key in m_packageList.Keys)
            {
                if (m_packageList[key].PackageGuid == guid)
                {
                    pkgName = key;
                }
            }
            if (pkgName != string.Empty)
            {
                m_packageList.Remove(pkgName);
            }
            //always serialize after a change
            Serialize(this);
        }
        /// <summary>
        /// FileMode.Create truncates an existing file, so each call replaces the stored record with
        /// the current state of obj.
        /// </summary>
        private static void Serialize(CyInstalledRelease obj)
        {
            lock (m_lockObj)
            {
                using (FileStream stream = new FileStream(INSTALL_DATA_FILE, FileMode.Create))
                {
                    System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                    formatter.Serialize(stream, obj);
                }
            }
        }

        /// <summary>
        /// Works like the overload above but writes to the given path instead of INSTALL_DATA_FILE,
        /// under the same lock.
        /// </summary>
        private static void Serialize(CyInstalledRelease obj, string fileName)
        {
            lock (m_lockObj)
            {                
                using (FileStream stream = new FileStream(fileName, FileMode.Create))
                {
                    System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                    formatter.Serialize(stream, obj);
                }
            }
        }

        /// <summary>
        /// Returns a fresh empty record when the file is missing, when deserialization throws
        /// (including a type rejected by the binder), or when the stored object is of another type.
        /// Otherwise it returns the stored record.
        /// </summary>
        public static CyInstalledRelease Create()
        {
            lock (m_lockObj)
            {
                if (File.Exists(INSTALL_DATA_FILE))
                {
                    try
                    {
                        using (FileStream stream = new FileStream(INSTALL_DATA_FILE, FileMode.Open))
                        {
                            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                            formatter.Binder = new CyInstallDataBinder();
                            object objDeseralized = formatter.Deserialize(stream);

                            if (objDeseralized is CyInstalledRelease)
                            {
                                CyInstalledRelease releaseObj = objDeseralized as CyInstalledRelease;
                                // A record with no packages has its ReleaseID reset to 0 through
                                // the setter, which does not write the file.
                                if (releaseObj.ReleaseList.Count == 0)
                                {
                                    releaseObj.ReleaseID = 0;
                                }
                                return releaseObj;
                            }
                        }
                    }
                    catch { }
                    //if something failed in the try
                    return new CyInstalledRelease();
                }
                return new CyInstalledRelease();
            }
        }
        public static CyInstalledRelease Create(string fileName)
        {
            lock (m_lockObj)
            {
                if (File.Exists(fileName))
                {
                    try
                    {
                        using (FileStream stream = new FileStream(fileName, FileMode.Open))
                        {
                            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                            formatter.Binder = new CyInstallDataBinder();
                            object objDeseralized = formatter.Deserialize(stream);

                            if (objDeseralized is CyInstalledRelease)
                            {
                                CyInstalledRelease releaseObj = objDeseralized as CyInstalledRelease;
                                if (releaseObj.ReleaseList.Count == 0)
                                {
                                    releaseObj.ReleaseID = 0;
                                }
                                return releaseObj;
                            }
                        }
                    }
                    catch { }
                    //if something failed in the try
                    return new CyInstalledRelease();
                }
                return new CyInstalledRelease();
            }
        }

        /// <summary>
        /// Only lets the types that make up the install data through when reading it back.
        /// </summary>
        private sealed class CyInstallDataBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // The type name comes from the stream. Passing false for throwOnError turns a name
                // that cannot be resolved into null, which is then rejected like a disallowed
                // type.
                Type type = Type.GetType(typeName + ", " + assemblyName, false);
                if (type == null || !IsAllowed(type))
                {
                    throw new SerializationException("Unexpected type in install data: " + typeName);
                }
                return type;
            }

            /// <summary>
            /// Admits arrays of allowed elements, any type from this assembly, primitives, enums,
            /// string, Guid and DateTime, and core-library System.Collections.Generic types whose
            /// generic arguments are all allowed. For example, Dictionary&lt;string,
            /// CyReleasePackage&gt; passes because string is listed and CyReleasePackage is in this
            /// assembly.
            /// </summary>
            private static bool IsAllowed(Type type)
            {
                if (type.IsArray)
                {
                    return IsAllowed(type.GetElementType());
                }
                if (type.Assembly == typeof(CyInstalledRelease).Assembly)
                {
                    return true;
                }
                if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(Guid) || type == typeof(DateTime))
                {
                    return true;
                }
                if (type.Assembly == typeof(object).Assembly && type.Namespace == "System.Collections.Generic")
                {
                    foreach (Type arg in type.GetGenericArguments())
                    {
                        if (!IsAllowed(arg))
                        {
                            return false;
                        }
                    }
                    return true;
                }
                return false;
            }
        }
        
    }
    
}
