/*
 * Discovers external installers by reflection over the entry assembly. Every type whose interfaces
 * include one with the simple name ICyExternalInstaller_v1 is created and stored under its
 * ProductName. The whole scan runs inside the constructor, so ProductInterfaceMap is complete once
 * the object exists.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;

namespace Galdenia.Installerlibs
{
    public class CyExternalInstallerLoader
    {
        #region Constants

        /// <summary>
        /// Interface version of the external installers that this file will look for.
        /// </summary>
        private const string INSTALLER_INTERFACE = "ICyExternalInstaller_v1";

        #endregion

        #region Private Members

        private Assembly m_assembly;

        private Dictionary<string, ICyExternalInstaller_v1> m_interfaceProductMap;

        #endregion

        #region Public Members

        /// <summary>
        /// Map from interface to Product Name.
        /// </summary>
        public Dictionary<string, ICyExternalInstaller_v1> ProductInterfaceMap
        {
            get
            {
                return m_interfaceProductMap;
            }
        }

        #endregion

        /// <summary>
        /// Constructor finds all external Installers.
        /// </summary>
        public CyExternalInstallerLoader()
        {
            m_assembly = Assembly.GetEntryAssembly();

            m_interfaceProductMap = new Dictionary<string, ICyExternalInstaller_v1>();

            GetAllInterfaceImplementation();
        }

        /// <summary>
        /// Finds all files that implement the ICyExternalInstaller_v1 interface
        /// and stores them into a Hash
        /// </summary>
        private void GetAllInterfaceImplementation()
        {
            Type[] types = m_assembly.GetTypes();
            ICyExternalInstaller_v1 ci = null;

            if (types.Length != 0)
            {
                foreach (Type type in types)
                {
                    Type[] interfaceTypes = type.GetInterfaces();

                    foreach (Type interfaceType in interfaceTypes)
                    {
                        // Only the simple interface name is compared, so an unrelated interface
                        // with the same name in another namespace also matches; its cast then
                        // throws, and the catch below skips that type.
                        if (interfaceType.Name == INSTALLER_INTERFACE)
                        {
                            ci = null;
                            try
                            {
                                // Creation needs a public parameterless constructor; types that
                                // cannot be created or cast are left out silently.
                                ci = (ICyExternalInstaller_v1)Activator.CreateInstance(type);
                            }
                            catch (Exception)
                            {
                            }

                            if (ci != null)
                            {
                                // Dictionary.Add throws when two installers report the same
                                // ProductName, and that exception leaves the constructor.
                                m_interfaceProductMap.Add(ci.ProductName, ci);
                            }
                        }
                    }
                }
            }
        }
    }
}
