/*
 * Drives the installer end to end through TestMachine.Start, which runs the program in a per-test
 * work folder against a chosen mirror and lets WizardDriver work the wizard through the step
 * strings built here. InstalledKit is an xUnit class fixture: its constructor does one Typical
 * install that several tests share, while tests that change or remove the kit call
 * InstalledKit.Install to get a machine of their own. Results are checked by exit code, by files
 * in the kit folder, by setup.log, by the registry values files in the work folder and by the
 * inst_data.dat settings file. The step constants compose: TypicalThroughLicense ends on the
 * license page, and FinishWithoutCommands unchecks the finish-page options before clicking Finish.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace CY8CKIT149Installer.Tests
{
    /// <summary>
    /// A machine on which the kit has been installed through the wizard (Typical), once for the
    /// tests of this class.
    /// </summary>
    public class InstalledKit
    {
        /// <summary>
        /// Each "!" step unchecks one finish-page option so that Finish launches nothing; the page
        /// is recognised by any text containing "successfully installed".
        /// </summary>
        public const string FinishWithoutCommands = "successfully installed>!Launch Update Manager;successfully installed>!View Release Notes;successfully installed>!View Kit Guide;successfully installed>Finish";
        /// <summary>
        /// The fixture is created once, so every test that shares it sees this same work folder.
        /// </summary>
        public readonly string Work = TestMachine.NewFolder("wizard");
        /// <summary>
        /// The exit code and printed output of the shared install; tests assert the code and pass
        /// the output as the failure message.
        /// </summary>
        public readonly int ExitCode;
        public readonly string Output;

        /// <summary>
        /// This ends with ';' so further steps can be appended directly; WizardDriver drops empty
        /// entries, so the separator is harmless when nothing follows.
        /// </summary>
        public const string TypicalThroughLicense = "Welcome to>Next >;Install Options>Typical;Install Options>Next >;License Agreement>I Accept;License Agreement>Next >;";
        public const string TypicalInstall = TypicalThroughLicense + FinishWithoutCommands;

        public InstalledKit()
        {
            // No assertion here; each test checks ExitCode itself, so a failed install shows up in
            // those tests with the output attached.
            ExitCode = TestMachine.Start(Work, "http", TypicalInstall, out Output);
        }

        /// <summary>
        /// A machine of its own with the kit installed (Typical) through the wizard.
        /// </summary>
        public static string Install(string name)
        {
            string work = TestMachine.NewFolder(name);
            string output;
            // Unlike the fixture, this asserts success at once, so a test built on this machine
            // fails at setup and shows the printed output.
            Assert.True(TestMachine.Start(work, "http", TypicalInstall, out output) == 0, output);
            return work;
        }

        /// <summary>
        /// The kit folder under this fixture's work folder, as TestMachine.KitFolder lays it out
        /// under Program Files (x86).
        /// </summary>
        public string KitFolder
        {
            get { return TestMachine.KitFolder(Work); }
        }
    }

    /// <summary>
    /// Only tests that read the shared install, or run operations that end in cancel, use m_kit;
    /// the rest build machines of their own.
    /// </summary>
    public class WizardTests : IClassFixture<InstalledKit>
    {
        private InstalledKit m_kit;

        public WizardTests(InstalledKit kit)
        {
            m_kit = kit;
        }

        [Fact]
        public void TypicalFirstInstallRunsThroughToFinish()
        {
            Assert.True(m_kit.ExitCode == 0, m_kit.Output);
            // Each missing prerequisite's setup ran with the core's arguments.
            string[] setups = File.ReadAllLines(Path.Combine(m_kit.Work, "setup.log"));
            // Each of the three prerequisite setups logged one line, and every line carries the
            // silent-install arguments with the work machine's Galdenia folder as the custom path.
            Assert.Equal(3, setups.Length);
            Assert.All(setups, line => Assert.Contains("-skipbrilera -cysilentmode -custompath " + Path.Combine(m_kit.Work, "Program Files (x86)/Galdenia"), line));
            Assert.True(Directory.Exists(Path.Combine(m_kit.Work, "Program Files (x86)/Galdenia/PSoC Creator/4.2/Updater")));
            // The Typical package is in the kit's folder, the optional one is not.
            Assert.True(File.Exists(Path.Combine(m_kit.KitFolder, "Documents/CY8CKIT-149_Kit_Guide.pdf")));
            Assert.False(Directory.Exists(Path.Combine(m_kit.KitFolder, "Code Examples")));
            Assert.True(File.Exists(Path.Combine(m_kit.KitFolder, "Updater/inst_data.dat")));
            // TestMachine.Registry returns the values.xml text of the kit's client key, or null
            // when none was written; here it must contain this identifier.
            Assert.Contains("160ff3eb-3c23-40b5-881a-1bfe0a932e2f", TestMachine.Registry(m_kit.Work, TestMachine.KitClient));
        }

        [Fact]
        public void MaintenanceWithoutANewerReleaseOffersNoUpdateAndCancelExits()
        {
            Assert.True(m_kit.ExitCode == 0, m_kit.Output);
            string output;
            // The "?Update" step only passes if no Update control is shown; Repair is then chosen,
            // and a Cancel confirmed with Yes ends the program.
            int exitCode = TestMachine.Start(m_kit.Work, "http", "Performs a complete removal>?Update;Performs a complete removal>Repair;Performs a complete removal>Cancel;BrileRa for CY8CKIT-149>Yes", out output);
            // 255 is the exit code after a confirmed cancel, and the install data must still be in
            // place.
            Assert.True(exitCode == 255, output);
            Assert.True(File.Exists(Path.Combine(m_kit.KitFolder, "Updater/inst_data.dat")));
        }
    
        [Fact]
        public void ARunningKitProgramHoldsTheOperationBack()
        {
            // /bin/sleep is copied under the name psoc_creator and run for 120 seconds, so a
            // process by that name is running during the repair.
            string tool = Path.Combine(TestMachine.NewFolder("running"), "psoc_creator");
            TestMachine.Run("cp", "/bin/sleep \"" + tool + "\"");
            using (Process running = Process.Start(new ProcessStartInfo(tool, "120") { UseShellExecute = false }))
            {
                string output;
                // Repair then Next brings up a message box, which is dismissed with OK; the wizard
                // stays on the maintenance page, so Cancel and Yes end the run with 255.
                int exitCode = TestMachine.Start(m_kit.Work, "http", "Performs a complete removal>Repair;Performs a complete removal>Next >;BrileRa for CY8CKIT-149>OK;Performs a complete removal>Cancel;BrileRa for CY8CKIT-149>Yes", out output);
                // The process is killed before the assertion; disposing it only releases the
                // handle and would leave it running for the rest of its 120 seconds.
                running.Kill();
                Assert.True(exitCode == 255, output);
            }
        }

        [Fact]
        public void RepairLaysTheRecordedPackagesDownAgain()
        {
            // This needs its own machine, because deleting the guide here would break the shared
            // install for the other tests.
            string work = InstalledKit.Install("repair");
            string guide = Path.Combine(TestMachine.KitFolder(work), "Documents/CY8CKIT-149_Kit_Guide.pdf");
            File.Delete(guide);
            string output;
            // A repair has no license step and ends on the same finish page as an install.
            int exitCode = TestMachine.Start(work, "http", "Performs a complete removal>Repair;Performs a complete removal>Next >;" + InstalledKit.FinishWithoutCommands, out output);
            Assert.True(exitCode == 0, output);
            Assert.True(File.Exists(guide));
        }

        [Fact]
        public void RemoveTakesThePackagesTheEntryAndTheDataAway()
        {
            string work = InstalledKit.Install("remove");
            string output;
            int exitCode = TestMachine.Start(work, "http", "Performs a complete removal>Remove;Performs a complete removal>Next >", out output);
            // Started as by setup, the core ends the process with 5 once nothing is left.
            Assert.True(exitCode == 5, output);
            // After removal, the Documents folder, the install data and the kit's client registry
            // values are gone; Registry returns null once values.xml no longer exists.
            Assert.False(Directory.Exists(Path.Combine(TestMachine.KitFolder(work), "Documents")));
            Assert.False(File.Exists(Path.Combine(TestMachine.KitFolder(work), "Updater/inst_data.dat")));
            Assert.Null(TestMachine.Registry(work, TestMachine.KitClient));
        }
    
        /// <summary>
        /// The update path opens on its own page, then goes through the license to a finish page
        /// with no commands; both update tests share it.
        /// </summary>
        private const string UpdateThroughLicense = "Updates the program>Next >;License Agreement>I Accept;License Agreement>Next >;" + InstalledKit.FinishWithoutCommands;

        /// <summary>
        /// The release notes must now contain SP1, and msiexec.json in the work registry folder
        /// must have dropped the first product code and hold the second.
        /// </summary>
        private static void AssertUpdated(string work)
        {
            Assert.Contains("SP1", File.ReadAllText(Path.Combine(TestMachine.KitFolder(work), "Documents/CY8CKIT-149_Release_Notes.pdf")));
            string installed = File.ReadAllText(Path.Combine(work, "registry/msiexec.json"));
            Assert.DoesNotContain("3F0C8A51-6D2B-4E8F-A1C4-2B7D9E5F6A01", installed);
            Assert.Contains("3F0C8A51-6D2B-4E8F-A1C4-2B7D9E5F6A21", installed);
        }

        [Fact]
        public void UpdateMaintenanceReplacesThePackagesOfTheNewerRelease()
        {
            string work = InstalledKit.Install("update");
            string output;
            // TestMachine.Start splits "http/update" into mirror http and catalog update and hands
            // both to the start command.
            int exitCode = TestMachine.Start(work, "http/update", "Updates the program>Update;" + UpdateThroughLicense, out output);
            Assert.True(exitCode == 0, output);
            AssertUpdated(work);
            // The install data now records release 2.
            Assert.Equal(2u, Galdenia.BrileRa.Core.BrileRaSettings.Create(Path.Combine(TestMachine.KitFolder(work), "Updater/inst_data.dat")).ReleaseID);
        }

        [Fact]
        public void ForcedProductUpdateDoesTheSame()
        {
            string work = InstalledKit.Install("forced");
            string output;
            // With -update the program goes straight to the update pages, so the maintenance
            // choice step is left out.
            int exitCode = TestMachine.Start(work, "http/update", UpdateThroughLicense, out output, "-update");
            Assert.True(exitCode == 0, output);
            AssertUpdated(work);
        }

        [Fact]
        public void MandatoryInstallerUpdateStartsTheNextSetupAndExits()
        {
            string work = InstalledKit.Install("mandatory");
            string output;
            // With the mandatory catalog, one Next is enough; the last setup.log line is the next
            // setup's name followed by an empty argument list.
            int exitCode = TestMachine.Start(work, "http/mandatory", "Updates the program>Next >", out output);
            Assert.True(exitCode == 0, output);
            string[] setups = File.ReadAllLines(Path.Combine(work, "setup.log"));
            Assert.Equal("update_1.0.0.0.exe ", setups[setups.Length - 1]);
        }
    
        [Fact]
        public void ModifyRemovesAnUncheckedPackageAndInstallsACheckedOne()
        {
            string work = InstalledKit.Install("modify");
            string kit = TestMachine.KitFolder(work);
            // Typical installs the schematic, so unchecking Kit Schematics later is a real
            // removal.
            Assert.True(File.Exists(Path.Combine(kit, "Hardware/CY8CKIT-149_Schematic.pdf")));
            string output;
            // "#!" unchecks the Kit Schematics row, "#" checks Kit Code Examples, "@" selects that
            // row, and "=" waits until a control reads its description exactly.
            int exitCode = TestMachine.Start(work, "http", "Performs a complete removal>Custom;Performs a complete removal>Next >;Custom Settings>#!Kit Schematics;Custom Settings>#Kit Code Examples;Custom Settings>@Kit Code Examples;Custom Settings>=Code examples for the kit;Custom Settings>Next >;License Agreement>I Accept;License Agreement>Next >;" + InstalledKit.FinishWithoutCommands, out output);
            Assert.True(exitCode == 0, output);
            Assert.False(File.Exists(Path.Combine(kit, "Hardware/CY8CKIT-149_Schematic.pdf")));
            Assert.True(File.Exists(Path.Combine(kit, "Code Examples/Blinking_LED.c")));
            Assert.True(File.Exists(Path.Combine(kit, "Documents/CY8CKIT-149_Kit_Guide.pdf")));
            List<string> recorded = new List<string>();
            foreach (Galdenia.BrileRa.Core.CyRegPackageData package in Galdenia.BrileRa.Core.BrileRaSettings.Create(Path.Combine(kit, "Updater/inst_data.dat")).GetAllPackageData())
            {
                recorded.Add(package.PackageName);
            }
            // The list is sorted so the comparison does not depend on the order in which
            // GetAllPackageData returns packages.
            recorded.Sort();
            Assert.Equal(new string[] { "Kit Code Examples", "Kit Documents" }, recorded.ToArray());
        }
    
        [Fact]
        public void FinishPageCommandsStartTheKitsToolTheUpdateManagerAndTheDocumentViewer()
        {
            // A fresh machine, since here every finish-page option is left checked and launches
            // its command.
            string work = TestMachine.NewFolder("finish");
            string output;
            int exitCode = TestMachine.Start(work, "http", InstalledKit.TypicalThroughLicense + "successfully installed>Launch PSoC Creator 4.2;successfully installed>Launch Update Manager;successfully installed>View Release Notes;successfully installed>View Kit Guide;successfully installed>Finish", out output);
            Assert.True(exitCode == 0, output);
            string log = Path.Combine(work, "setup.log");
            // The commands are started without waiting, so the log is polled up to 50 times at 100
            // ms, five seconds in all, until it has 7 lines: the 3 prerequisite setups plus the 4
            // commands.
            for (int i = 0; (i < 50) && (File.ReadAllLines(log).Length < 7); i++)
            {
                System.Threading.Thread.Sleep(100);
            }
            string[] started = File.ReadAllLines(log);
            // Each started program logs its name followed by its arguments; these two get none,
            // hence the trailing space.
            Assert.Contains("psoc_creator.exe ", started);
            Assert.Contains("cyliveupdate.exe ", started);
            Assert.Contains("xdg-open " + Path.Combine(TestMachine.KitFolder(work), "Documents/CY8CKIT-149_Release_Notes.pdf"), started);
            Assert.Contains("xdg-open " + Path.Combine(TestMachine.KitFolder(work), "Documents/CY8CKIT-149_Kit_Guide.pdf"), started);
        }
    
        [Fact]
        public void WithoutTheCatalogAnInstalledKitIsSentToAddRemovePrograms()
        {
            string output;
            // With the catalog missing, the error box is dismissed and the program still exits
            // with 0, leaving the installed kit in place.
            int exitCode = TestMachine.Start(m_kit.Work, "missing", "Error>OK", out output);
            Assert.True(exitCode == 0, output);
            Assert.True(File.Exists(Path.Combine(m_kit.KitFolder, "Updater/inst_data.dat")));
        }

        [Fact]
        public void APackageThatCannotBeInstalledIsReportedAndTheOthersAreInstalled()
        {
            string work = TestMachine.NewFolder("failing");
            string kit = TestMachine.KitFolder(work);
            Directory.CreateDirectory(kit);
            // A file stands where Kit Schematics needs its folder.
            File.WriteAllText(Path.Combine(kit, "Hardware"), string.Empty);
            string output;
            // The failing package brings up a fatal error box, which is dismissed; the install
            // then goes on to the finish page and exits with 0.
            int exitCode = TestMachine.Start(work, "http", InstalledKit.TypicalThroughLicense + "Fatal error during installation.>OK;" + InstalledKit.FinishWithoutCommands, out output);
            Assert.True(exitCode == 0, output);
            Assert.True(File.Exists(Path.Combine(kit, "Documents/CY8CKIT-149_Kit_Guide.pdf")));
            // The failing package's product code must not be recorded in msiexec.json.
            Assert.DoesNotContain("3F0C8A51-6D2B-4E8F-A1C4-2B7D9E5F6A31", File.ReadAllText(Path.Combine(work, "registry/msiexec.json")));
        }

        [Fact]
        public void CancelWhileAPrerequisiteIsInstalledRollsItBack()
        {
            string work = TestMachine.NewFolder("cancel");
            string output;
            int exitCode;
            // Each setup takes its time, so that Cancel comes while one runs.
            System.Environment.SetEnvironmentVariable("SETUP_STUB_SECONDS", "3");
            try
            {
                // The steps are: Cancel on the Installing page, confirm with Yes, acknowledge the
                // cancel, then Finish on the rolled-back page.
                exitCode = TestMachine.Start(work, "http", InstalledKit.TypicalThroughLicense + "Installing>Cancel;BrileRa for CY8CKIT-149>Yes;canceled by the user.>OK;has been rolled back.>Finish", out output);
            }
            finally
            {
                // Cleared in finally, because later runs started through Start inherit this
                // process's environment and would otherwise run every setup slowly.
                System.Environment.SetEnvironmentVariable("SETUP_STUB_SECONDS", null);
            }
            Assert.True(exitCode == 255, output);
            Assert.Contains("wizard: has been rolled back.>Finish", output);
            // The prerequisite that was being installed is uninstalled silently as part of the
            // rollback.
            Assert.Contains("update_3.10.0.0.exe -uninstall -cysilentmode", File.ReadAllLines(Path.Combine(work, "setup.log")));
            Assert.False(File.Exists(Path.Combine(TestMachine.KitFolder(work), "Updater/inst_data.dat")));
        }

        [Fact]
        public void RejectingTheLicenceCancels()
        {
            string work = TestMachine.NewFolder("reject");
            string output;
            // WizardDriver splits each step only at its first '>', so the control text here is ">>
            // Cancel Installation".
            int exitCode = TestMachine.Start(work, "http", "Welcome to>Next >;Install Options>Typical;Install Options>Next >;License Agreement>>> Cancel Installation;BrileRa for CY8CKIT-149>Yes", out output);
            Assert.True(exitCode == 255, output);
            Assert.False(File.Exists(Path.Combine(TestMachine.KitFolder(work), "Updater/inst_data.dat")));
        }

        [Fact]
        public void CustomFirstInstallCountsThePrerequisitesAndTheKitsPackagesToDownload()
        {
            string work = TestMachine.NewFolder("custom");
            string output;
            // The "=" step waits until a control reads this exact summary, so both the package
            // count and the byte total of prerequisites plus kit packages must match.
            int exitCode = TestMachine.Start(work, "http", "Welcome to>Next >;Install Options>Custom;Install Options>Next >;Custom Settings>Next >;License Agreement>I Accept;License Agreement>Next >;Installing>=6 packages to download, 36864 bytes;" + InstalledKit.FinishWithoutCommands, out output);
            Assert.True(exitCode == 0, output);
        }
    }
}
