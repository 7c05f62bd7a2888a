using System;
using System.Collections.Generic;

namespace Galdenia.Installerlibs
{
    /// <summary>
    /// describes a registry entry and/or value
    /// 
    /// hive must be one of the enumerated values under "RegistryHive"
    /// RegistryHive classes_root = RegistryHive.ClassesRoot
    /// RegistryHive current_config = RegistryHive.CurrentConfig
    /// RegistryHive current_user = RegistryHive.CurrentUser
    /// RegistryHive dyn_data = RegistryHive.DynData
    /// RegistryHive local_machine = RegistryHive.LocalMachine
    /// RegistryHive performance_data = RegistryHive.PerformanceData
    /// RegistryHive users =RegistryHive.Users
    /// 
    /// value_type must by one of the enumerated values under "RegistryValueKind"
    /// RegistryValueKind binary = RegistryValueKind.Binary
    /// RegistryValueKind dword = RegistryValueKind.DWord
    /// RegistryValueKind expand_sz = RegistryValueKind.ExpandString
    /// RegistryValueKind multi_sz = MultiString
    /// RegistryValueKind qword = QWord
    /// RegistryValueKind sz = String
    /// RegistryValueKind unknown = Unknown
    /// 
    /// key can be empty or null to specify the just the key value
    /// 
    /// Format:
    /// 
    /// hive:key:value_name:value_type:value_value
    /// 
    /// </summary>
    public interface IBrileRaRegistry_v1
    {
        /// <summary>
        /// Entries follow the format hive:key:value_name:value_type:value_value. The hive must be a
        /// RegistryHive value and the type a RegistryValueKind value.
        /// </summary>
        List<CyRegistryEntry> RegistryEntries { get;}
    }
}
