using System;
using System.Windows.Forms;

using Galdenia.BrileRa.Gui;
using Galdenia.BrileRa.Core;
using ralrimex;

namespace CY8CKIT149Installer
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] commandLine)
        {
            // Any exception from setup, the silent run or the wizard ends here and becomes exit
            // code 1, so callers see only success or a generic failure.
            try
            {
                // Check with BrileRaUtils whether this is single installer instance
                BrileRaUtils.GetUtils().CheckIfSingleInstance(false);
                                
                // Set the ProductID for this installer before invoking anything else.
                BrileRaCommonData.ProductID = "285";

                // Create CyKitDb object to use to get CyKitDb information
                CyKitDb UserCyKit = new CyKitDb();
                // update the existing data to the latest data format
                BrileRaUtils.GetUtils().UpdateDataFormat();
                // Runs after the general data format update and uses the kit's prerequisite list,
                // so stored prerequisite data matches the current format before the core reads it.
                BrileRaUtils.GetUtils().UpdatePrerequisiteFormat(UserCyKit.PrerequisiteID);
                // Create a BrileRa Core instance
                VeltaVan Core = new VeltaVan(commandLine,
                                                            int.Parse(UserCyKit.ProductID));

                // Look up the driver prerequisite
                ICyInstProd DriverPrerequisite = Core.PreqManager.GetPrerequisiteFromProductID("278");
                // A missing driver prerequisite (null) is skipped rather than treated as an error;
                // only one known but not on the machine is marked for the later step.
                if ((DriverPrerequisite != null) && (DriverPrerequisite.State != CyPrerequisiteState.INSTALLED))
                {
                    // Set Optimization
                    UserCyKit.OptimizeOnFinish(DriverPrerequisite);
                }

                if (Core.ExecutionMode == BrileRaMode.SILENT)
                {
                    // In silent mode no exit code is set here, so normal completion falls through
                    // to the process default.
                    Core.PerformSilentOp();
                }
                else
                {
                    // Function call to set the options if you wish to use Windows XP special styles.
                    Application.EnableVisualStyles();

                    // Creates a BrileRaWizard  object. 
                    BrileRaWizard Wizard = new BrileRaWizard(Core);
                    Application.Run(Wizard);
                    // Exits with the wizard's own code once the form closes, instead of returning
                    // from Main.
                    Environment.Exit(Wizard.ExitCode);
                }
            }
            catch (Exception)
            {
                //catches exceptions which may be thrown during installations. 
                Environment.Exit((int)BrileRaReturnCode.ERROR);
            }
        }
    }
}
