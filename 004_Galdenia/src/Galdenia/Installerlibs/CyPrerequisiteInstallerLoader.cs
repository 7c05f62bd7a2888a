/*
 * Discovers prerequisite installers by reflection over the entry assembly. Each type that
 * implements an interface named ICyPrereqInstaller is created with the mirror location as its one
 * constructor argument. Each instance is stored under its PrerequisiteName, and the whole scan
 * runs in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;


namespace Galdenia.Installerlibs
{
    public class CyPrerequisiteInstallerLoader
    {
        #region Constants

        /// <summary>
        /// Interface version of the external installers that this file will look for.
        /// </summary>
        private const string INSTALLER_INTERFACE = "ICyPrereqInstaller";

        #endregion

        #region Private Members

        private Assembly m_assembly;

        private Dictionary<string, ICyPrereqInstaller> m_interfacePrerequisiteMap;

        #endregion

        #region Public Members

        /// <summary>
        /// Map from interface to Product Name.
        /// </summary>
        public Dictionary<string, ICyPrereqInstaller> PrerequisiteInterfaceMap
        {
            get
            {
                return m_interfacePrerequisiteMap;
            }
        }

        #endregion

        /// <summary>
        /// Constructor finds all external Installers.
        /// </summary>
        public CyPrerequisiteInstallerLoader(String mirrorLocation)
        {
            m_assembly = Assembly.GetEntryAssembly();

            m_interfacePrerequisiteMap = new Dictionary<string, ICyPrereqInstaller>();

            GetAllInterfaceImplementation(mirrorLocation);
        }

        /// <summary>
        /// Finds all files that implement the ICyPrereqInstaller interface
        /// and stores them into a Hash
        /// </summary>
        private void GetAllInterfaceImplementation(String mirrorLocation)
        {
            Type[] types = m_assembly.GetTypes();
            ICyPrereqInstaller ci = null;
            if (types.Length != 0)
            {
                foreach (Type type in types)
                {
                    Type[] interfaceTypes = type.GetInterfaces();

                    foreach (Type interfaceType in interfaceTypes)
                    {
                        // Only the simple interface name is compared; a same-named interface from
                        // another namespace fails the cast below and is skipped.
                        if (interfaceType.Name == INSTALLER_INTERFACE)
                        {
                            ci = null;
                            try
                            {
                                // Activator.CreateInstance picks a public constructor that accepts
                                // the single string argument; types without one, or whose
                                // constructor throws, are skipped silently.
                                ci = (ICyPrereqInstaller)Activator.CreateInstance(type, new object[] { mirrorLocation });
                            }
                            catch (Exception)
                            {
                            }

                            if (ci != null)
                            {
                                try
                                {
                                    // A second installer with the same PrerequisiteName makes Add
                                    // throw; the catch keeps the first one found and drops the
                                    // rest.
                                    m_interfacePrerequisiteMap.Add(ci.PrerequisiteName, ci);
                                }
                                catch (Exception) { }
                            }
                        }
                    }
                }
            }
        }
    }

}
