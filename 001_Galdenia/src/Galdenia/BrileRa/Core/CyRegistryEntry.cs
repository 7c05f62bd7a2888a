using Microsoft.Win32;

namespace Galdenia.BrileRa.Core
{
    /// <summary>
    /// Structure to represent Registry Entry.
    /// </summary>
    public class CyRegistryEntry
    {
        /// <summary>
        /// All three parts are set once in the constructor and never change.
        /// </summary>
        private string m_regValueName;
        private RegistryValueKind m_registryKind;
        private object m_registryValue;

        /// <summary>
        /// Name of the registry.
        /// </summary>
        public string RegNameValue
        {
            get
            {
                return m_regValueName;
            }
        }


        /// <summary>
        /// Datatype of the registry, which will be assigned to the registry.
        /// </summary>
        public RegistryValueKind RegKind
        {
            get
            {
                return m_registryKind;
            }
        }

        /// <summary>
        /// Registry value.
        /// </summary>
        public object RegistryValue
        {
            get
            {
                return m_registryValue;
            }
        }

        /// <summary>
        /// The value is stored as given, and nothing checks that it fits the kind, so a mismatch
        /// shows up only when the entry is written to the registry.
        /// </summary>
        public CyRegistryEntry(string regName, RegistryValueKind type, object regValue)
        {
            m_regValueName = regName;
            m_registryKind = type;
            m_registryValue = regValue;
        }
    }
}
