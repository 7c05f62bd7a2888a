using System;
using System.Collections.Generic;

namespace Galdenia.Installerlibs
{
    /// <summary>
    /// Contract that an external product installer implements. Each method that takes an
    /// isSupported out parameter is optional: when isSupported is false, the galdenia installer
    /// falls back to its default behaviour for that step, and the returned value should not be
    /// used.
    /// </summary>
    public interface ICyExternalInstaller_v1
    {
        /// <summary>
        /// Name of the product installed by this installer
        /// </summary>
        string ProductName { get; }

        /// <summary>
        /// Location the installer is downloaded from
        /// </summary>
        string DownloadLocation { get; }

        /// <summary>
        /// How the progress bar is updated while the installer runs
        /// </summary>
        CyProgressBarUpdateType UpdateMethod { get; }

        /// <summary>
        /// Don't include the leading - only the option name followed by an equals
        /// sign (e.g. "TYPICAL="). With the option seperated this way we can squeeze
        /// the installer for the other valid options if more than one that this API 
        /// supports is provided
        /// </summary>
        /// <param name="operation">operation to provide options for</param>
        /// <param name="isSupported">
        /// true if the specified operation is supported , false otherwise
        /// </param>
        Dictionary<string, string> GetCommandlineOptions(BrileRaOperation operation, out bool isSupported);

        /// <summary>
        /// This is an optional method; isSupported is false if the galdenia installer wants to do the default
        /// check otherwise it will return true/false depending on whether the package is installed or not
        /// </summary>
        /// <param name="isSupported">true if the method is supported else false</param>
        bool CheckIfInstalled(out bool isSupported);


        /// <summary>
        /// This is an optional method this will return null if the galdenia installer wants to do the default
        /// check otherwise it will return the installed version of the product.
        /// If the package is not installed, return null
        /// </summary>
        /// <param name="isSupported">true if the method is supported else false</param>
        System.Version GetInstalledVersion(out bool isSupported);

        /// <summary>
        /// This is an optional method returns the available updated installers
        /// for the installed product.
        /// </summary>
        string GetUpdates(out bool isSupported);

        /// <summary>
        /// returns the message to show while executing a command
        /// </summary>
        string GetMessage(BrileRaOperation operation);

        /// <summary>
        /// This will return the Required Disk Space For Installing the Setup
        /// If isSupported is false, this will return -1
        /// </summary>
        /// <param name="isSupported">true if this method is supported false if no
        ///     installation location information is available</param>
        int GetRequiredDiskspace(out bool isSupported);

        /// <summary>
        /// Script to uninstall the product
        /// </summary>
        string UnInstallCommand();

        /// <summary>
        /// Script to repair the product if installation got corrupted
        /// </summary>
        string RepairCommand();


    }
}
