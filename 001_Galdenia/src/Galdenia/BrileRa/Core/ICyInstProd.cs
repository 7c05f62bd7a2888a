using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.IO;
using NorleNo.Common.Base.Controls;
using System.Drawing;
using System.Windows.Forms;
using System.Timers;

namespace Galdenia.BrileRa.Core
{
	/// <summary>
	/// The interface that every product of BrileRa platform has to implement.
	/// Divided into sections for better undserstanding.
	/// The sections just contain related events that gets invoked one after the other.
	/// The order defines what all will be happening for a given event at different stages.
	/// 
	/// 1.Installer Related.
	///     OnStartUp() event.
	///     OnInstallComplete() event.
	///     OnFinish() event.
	///     OnInstallPackage() event.
	///     UpdatePrerequisiteStatus() event.
	///     UpdateInstalledPath() event.
	///      
	/// 2.Related to Installing or fresh installation.
	///     OnStartUp() event. 
	///     OnInstallPackage() event.
	///     OnInstallComplete() event.
	///     UpdatePrerequisiteStatus() event.
	///  
	/// 3.Related to Update Mode.
	///     OnStartUp() event.
	///     OnUpdateBegin() event.
	///     OnUpdateComplete() event.
	///     OnInstallComplete() event.
	///     
	/// 4.Related to Uninstallation.
	///     OnStartUp() event.
	///     OnUninstallPackage() event.
	///     OnUnInstallComplete() event.
	///     UpdatePrerequisiteStatus() event.
	///     UpdateInstalledPath() event.
	/// </summary>
	public interface ICyInstProd
	{
		#region General and Shared.
		/// <summary>
		/// Identity and presentation data the installer reads for every product.
		/// </summary>
		string ProductName { get;} // The product name - Only for the UI purpose.
		string ProductMajorVersion { get;} //The major version representation of the product
		string ProductID { get;} //Unique string ID.
		string ProductGroupID { get;} // Product Group Id this product belongs to (e.g. a HEXTOOL belongs to group PSOC_ARCH_3 which contains all the 3 devices of PSOC architecture 3.
		string RegistryKey { get;} //The top level registry key that stores the data of this product.
		Guid ProductGuid { get; } //The unique GUID that identifies your product.      
        string RegistrationGUID { get; } // GUID used to register to a server.
        string ReleaseNotes { get;} //Used to store the notes about what is in this installer or the updates.
		string IconPath { get;} //The installer icon path.
		List<BrileRaCommand> InstallerCommands { get;}//The list of commands/executables that are to be run at different stages as defined in upper level op commands.
        List<string> PrerequisiteID { get;}//The list of packages' IDs on which this product is depending.
		List<string> UninstallPackageID { get;}//The list of packages' IDs of this product, all of them are get uninstalled when this product is being uninstalled.
		List<Bitmap> MarkettingBulletins { get;}//The list of marketing banners for the welcome page.
		Bitmap WelcomePageImage { get;}//The welcome page image banner.
		Bitmap FinishPageImage { get;}//The finish page image banner.
		bool DisableMsiCaching { get;}//If windows installer should not cache MSIs. When new type get setup, set it to true by default.
		bool NoRepairSupport { get;}//If we want Repair feature not to get supported.
		bool NoCompleteSupport { get;}//If Complete installation should not be vissible in the Complete Control panel.
		bool InstallDirWorkAroundRequired { get;}//Few type of setups do not work well with direct the installation path selection.
        bool RegKitInfoXml { get; }

        string InstallerDialogTitle { get;}//Setup title.
		string BrileRaWelcomeString { get;}//Welcome text.
		List<string> ProductExeList { get;}//List of exes to be listed in add or remove control panel as an option to uninstall this product
        string WebUpdateUrl { get; set; }
        string CurrentMirror { get; set; }
        Version PrerequisiteMinVersion { get; set; }
        bool Mandatory { get; set; }
        bool BrileRaPrerequisite { get; }
        string ProductInstallPath { get; }
        string CatalogFileName { get; } // name of catalog file for WHQL accreditation (Only for Windows Drivers)
		#endregion

		#region Before Install Related.
		/// <summary>
		/// Prerequisite state drives whether this product is installed, updated or skipped.
		/// </summary>
		CyPrerequisiteState State { get;set;}//The prerequisite state of this product (i.e not installed or installed or needs to be get updated).
        Version BrileRaMinVersion { get; set; }//The minimum version of BrileRa required to install.
        string SetupPath { get;}
        string FileDownloadPath { get; }
		/// <summary>
		/// Must run first; the other phase methods assume start-up has already happened.
		/// </summary>
		CyErr OnStartUp();//Event that has to be called before any of the installation events specially the Beginning one.
		#endregion

		#region First Time Installation Related.
		CyErr OnInstallComplete();//This event has to be called always and has to be given preference unless you know what you are doing.
		/// <summary>
		/// May be called once per package ID listed in the product, in any mode.
		/// </summary>
		CyErr OnInstallPackage(string packageID);//Common for First time Installation, update and maintenance modes. This is the event that can be invoked multiple times for a package.
		#endregion

		#region Installer Update Related.
		CyErr OnUpdateBegin();
		CyErr OnUpdateComplete();//This is common event for the update and installation modes(Both installation and update phases).
		#endregion

		#region Uninstallation related.
		CyErr OnUninstallPackage(string packageID);//Used when uninstalling a package.
		CyErr OnUnInstallComplete();//Uninstallation complete. Imporatant event but just like the installation this event is optional.
		/// <summary>
		/// Fills unList with packages in reverse install order so dependants are removed before
		/// what they depend on.
		/// </summary>
		CyErr UninstallSequence(ref List<CyRegPackageData> unList);//Returns the list of packages in reversed order of their installation order.
		#endregion

		#region After install/update/uninstall process complete.
		/// <summary>
		/// Runs last, after install, update or uninstall has finished.
		/// </summary>
		CyErr OnFinish();//This event will be invoked when all the above operations are done.
		/// <summary>
		/// Called after install and uninstall so the registry reflects the new prerequisite state.
		/// </summary>
		CyErr UpdatePrerequisiteStatus();//Updates the status of the prerequisite along with product in the registry.
		CyErr UpdateInstalledPath();//Updates the installed path of the product in the registry.
		#endregion

        #region Target Directory option setting
        string TargetDirPath { get; }
        bool TargetDirValue { get; }
        #endregion
    }


}
