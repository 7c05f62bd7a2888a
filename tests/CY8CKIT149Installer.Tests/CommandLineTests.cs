/*
 * End-to-end checks of the installer's command-line jobs, each started through TestMachine in a
 * fresh work folder against a package mirror chosen by name ("http", "disk" or "missing"). Each
 * test asserts the process exit code (with the captured output as the failure message) and then
 * inspects what was left behind: kit files, setup.log, the inst_data.dat install record,
 * mirror.log and registry keys read back through TestMachine.Registry. Several tests install first
 * and then run a second job on the same work folder, so the order of the two Run calls inside a
 * test matters.
 */
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Galdenia.BrileRa.Core;
using Galdenia.Installerlibs;
using Xunit;

namespace CY8CKIT149Installer.Tests
{
    /// <summary>
    /// The command-line jobs, each run through the README's start command.
    /// </summary>
    public class CommandLineTests
    {
        /// <summary>
        /// Passes null for TestMachine.Start's third argument on every run; the exit code is
        /// returned and the captured console text comes back in output.
        /// </summary>
        private static int Run(string work, string mirror, out string output, params string[] arguments)
        {
            return TestMachine.Start(work, mirror, null, out output, arguments);
        }

        [Fact]
        public void SilentCompleteInstallOverHttpInstallsEveryPackageAndRecordsIt()
        {
            string work = TestMachine.NewFolder("complete");
            string output;
            // The complete install must exit 0; on failure the whole output is shown as the
            // assertion message.
            Assert.True(Run(work, "http", out output, "-cysilentmode", "-completeinstall") == 0, output);

            string kit = TestMachine.KitFolder(work);
            Assert.True(File.Exists(Path.Combine(kit, "Documents/CY8CKIT-149_Kit_Guide.pdf")));
            Assert.True(File.Exists(Path.Combine(kit, "Code Examples/Blinking_LED.c")));
            // Three lines means three setup programs were started, since each setup run adds one
            // line to the log.
            Assert.Equal(3, File.ReadAllLines(Path.Combine(work, "setup.log")).Length);
            // The install record is written under the kit's Updater folder and must name release
            // 1.
            Assert.Equal(1u, BrileRaSettings.Create(Path.Combine(kit, "Updater/inst_data.dat")).ReleaseID);
            Assert.Contains("releaseversion", TestMachine.Registry(work, TestMachine.KitClient));
            string addRemove = TestMachine.Registry(work, "microsoft/windows/currentversion/uninstall/{160ff3eb-3c23-40b5-881a-1bfe0a932e2f}");
            Assert.Contains("\"displayversion\"\ntype=\"string\">1.0.0.1", addRemove);
            Assert.Contains("EstimatedSize", addRemove);

            // The update check finds nothing newer than what is installed.
            Assert.True(Run(work, "http", out output, "-check", "-notes", Path.Combine(work, "notes.txt"), "-announce", Path.Combine(work, "announce.txt"), "-error", Path.Combine(work, "error.txt")) == 0, output);
        }

        [Fact]
        public void SilentCompleteInstallFromDiskReadsNothingFromTheServer()
        {
            string work = TestMachine.NewFolder("disk");
            string output;
            // The "disk" mirror serves the packages from local files, so mirror.log must show no
            // GET request at all.
            Assert.True(Run(work, "disk", out output, "-cysilentmode", "-completeinstall") == 0, output);

            Assert.True(File.Exists(Path.Combine(TestMachine.KitFolder(work), "Code Examples/Blinking_LED.c")));
            Assert.Equal(3, File.ReadAllLines(Path.Combine(work, "setup.log")).Length);
            Assert.DoesNotContain("GET", File.ReadAllText(Path.Combine(work, "mirror.log")));
        }

        [Fact]
        public void SilentModeWithoutATypeInstallsTheTypicalPackages()
        {
            string work = TestMachine.NewFolder("typical");
            string output;
            // Without -completeinstall only the documents package goes in, so the Code Examples
            // folder must not exist.
            Assert.True(Run(work, "http", out output, "-cysilentmode") == 0, output);

            string kit = TestMachine.KitFolder(work);
            Assert.True(File.Exists(Path.Combine(kit, "Documents/CY8CKIT-149_Kit_Guide.pdf")));
            Assert.False(Directory.Exists(Path.Combine(kit, "Code Examples")));
        }

        [Fact]
        public void SilentUninstallRemovesThePackagesTheEntryAndTheData()
        {
            string work = TestMachine.NewFolder("uninstall");
            string output;
            Assert.True(Run(work, "http", out output, "-cysilentmode", "-completeinstall") == 0, output);

            // A successful silent uninstall with -removeproduct exits 5, not 0.
            Assert.True(Run(work, "http", out output, "-cysilentmode", "-uninstall", "-removeproduct") == 5, output);
            string kit = TestMachine.KitFolder(work);
            Assert.False(Directory.Exists(Path.Combine(kit, "Documents")));
            Assert.False(Directory.Exists(Path.Combine(kit, "Code Examples")));
            Assert.False(File.Exists(Path.Combine(kit, "Updater/inst_data.dat")));
            // The kit's client key is gone from the registry once every package has been removed.
            Assert.Null(TestMachine.Registry(work, TestMachine.KitClient));
        }

        [Fact]
        public void SilentUninstallKeepsAPackageThatCouldNotBeRemoved()
        {
            string work = TestMachine.NewFolder("uninstall-fails");
            string output;
            Assert.True(Run(work, "http", out output, "-cysilentmode", "-completeinstall") == 0, output);
            // Windows Installer no longer knows the code examples' package: removing it fails.
            TestMachine.Run("python3", "-c \"import json, sys; f = sys.argv[1]; db = json.load(open(f)); json.dump(dict((k, v) for k, v in db.items() if 'Blinking_LED.c' not in str(v['files'])), open(f, 'w'))\" \"" + Path.Combine(work, "registry/msiexec.json") + "\"");

            // The exit code is left unchecked here; the test judges only the state left behind
            // after one removal fails.
            Run(work, "http", out output, "-cysilentmode", "-uninstall", "-removeproduct");
            string kit = TestMachine.KitFolder(work);
            Assert.False(Directory.Exists(Path.Combine(kit, "Documents")));
            // The install record survives and now lists only the package whose removal failed.
            Assert.Equal("Kit Code Examples", BrileRaSettings.Create(Path.Combine(kit, "Updater/inst_data.dat")).GetAllPackageData().Single().PackageName);
            // Because one package is still recorded, the kit's client key is kept.
            Assert.NotNull(TestMachine.Registry(work, TestMachine.KitClient));
        }

        [Fact]
        public void PackageInformationPrintsTheKitsVersionAndChangesNothing()
        {
            string work = TestMachine.NewFolder("info");
            string output;
            Assert.Equal(0, Run(work, "http", out output, "-cysilentmode", "-packageInformation"));
            // The kit's version "1.0" is printed directly before the exit code line, and nothing
            // gets installed.
            Assert.Contains("1.0\nexit code: 0", output);
            Assert.False(File.Exists(Path.Combine(TestMachine.KitFolder(work), "Updater/inst_data.dat")));
        }

        [Fact]
        public void UpdateCheckReportsANewerReleaseOrAnError()
        {
            string work = TestMachine.NewFolder("check");
            string output;
            string[] check = { "-check", "-notes", Path.Combine(work, "notes.txt"), "-announce", Path.Combine(work, "announce.txt"), "-error", Path.Combine(work, "error.txt") };
            // With nothing installed the check finds release 1.0 and exits 1, writing "name
            // version:URL" to the notes file.
            Assert.True(Run(work, "http", out output, check) == 1, output);
            Assert.StartsWith("CY8CKIT-149 PSoC 4100S Plus Prototyping Kit 1.0:http://127.0.0.1:", File.ReadAllText(Path.Combine(work, "notes.txt")));
            Assert.True(File.Exists(Path.Combine(work, "announce.txt")));

            // With the "missing" mirror the catalog cannot be fetched: exit code 2 and an error
            // message written to the error file.
            Assert.True(Run(work, "missing", out output, check) == 2, output);
            Assert.Contains("Unable to get updates", File.ReadAllText(Path.Combine(work, "error.txt")));
        }

        [Fact]
        public void SkipExitsAtOnce()
        {
            string work = TestMachine.NewFolder("skip");
            string output;
            // -skipbrilera exits 0 before any catalog is requested from the mirror.
            Assert.Equal(0, Run(work, "http", out output, "-skipbrilera"));
            Assert.DoesNotContain("GET", File.ReadAllText(Path.Combine(work, "mirror.log")));
        }

        [Fact]
        public void OldInstallDataBesideTheProgramIsMigrated()
        {
            string work = TestMachine.NewFolder("migrate");
            string updater = Path.Combine(TestMachine.KitFolder(work), "Updater");
            Directory.CreateDirectory(updater);
            // Builds an install record in the older format, file name instdata.dat with no
            // underscore, written with BinaryFormatter.
            CyInstalledRelease old = new CyInstalledRelease();
            old.ReleaseID = 1;
            old.ReleaseList.Add("Kit Documents", new CyReleasePackage("Kit Documents", "1.0.0.1", "{3F0C8A51-6D2B-4E8F-A1C4-2B7D9E5F6A01}", Galdenia.Installerlibs.BrileRaType.MSI, false));
            using (FileStream stream = new FileStream(Path.Combine(updater, "instdata.dat"), FileMode.Create))
            {
                new BinaryFormatter().Serialize(stream, old);
            }

            string output;
            Assert.Equal(0, Run(work, "http", out output, "-cysilentmode", "-packageInformation"));
            // Any run reads the record, so even -packageInformation moves it to inst_data.dat and
            // deletes the old file.
            Assert.False(File.Exists(Path.Combine(updater, "instdata.dat")));
            BrileRaSettings migrated = BrileRaSettings.Create(Path.Combine(updater, "inst_data.dat"));
            Assert.Equal(1u, migrated.ReleaseID);
            Assert.Equal("Kit Documents", migrated.GetAllPackageData()[0].PackageName);
        }
    }
}
