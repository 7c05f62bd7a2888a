/*
 * Exercises three installer host classes directly on the machine that TestMachine sets up: an MSI
 * built with wixl is installed, repaired and removed through CyMSIHandler, a registered uninstall
 * command is run through CySetupExeHandler, and Add/Remove values are written through
 * CyAddRemoveItemsHandler. The two registry tests call TestMachine.StartKit first and create their
 * Uninstall keys on the path chosen by pointer size. A failed removal's message reaches the test
 * only through the ErrorEvent of the CyCoreErrorMgr singleton.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Galdenia.BrileRa.Core;
using Microsoft.Win32;
using Xunit;

namespace CY8CKIT149Installer.Tests
{
    public class InstallerHostTests
    {
        [Fact]
        public void MsiIsInstalledRepairedAndRemovedThroughMsiexec()
        {
            string work = TestMachine.NewFolder("msi");
            string package = Path.Combine(TestMachine.DataDir, "package");
            string msi = Path.Combine(work, "kit.msi");
            // wixl compiles kit.wxs into kit.msi, with SourceDir set to the Data/package folder so
            // the packaged files are found; TestMachine.Run asserts a zero exit code, so a failed
            // build stops the test here.
            TestMachine.Run("wixl", string.Format("-o \"{0}\" -D SourceDir=\"{1}\" \"{2}\"", msi, package, Path.Combine(package, "kit.wxs")));
            string kitFolder = Path.Combine(work, "Kit 1.0");
            string installed = Path.Combine(Path.Combine(kitFolder, "Documents"), "kitfile.txt");

            CyMSIHandler handler = new CyMSIHandler(new List<string>());
            handler.EnableBrileRaLaunchcondition();
            handler.ShowInAddRemove(false);
            // The target folder is the per-test work folder, which is where the assertions look
            // for Kit 1.0/Documents/kitfile.txt.
            handler.SetTargetDir(kitFolder, false);
            Guid productCode;
            // InstallMsi returns success and hands back the product code through out; the next
            // line checks it against a fixed value.
            Assert.True(handler.InstallMsi(msi, true, out productCode));
            Assert.Equal(new Guid("5A1C2E3D-0B4F-4C6A-9E8D-7F6A5B4C3D21"), productCode);
            Assert.True(File.Exists(installed));

            // Deleting the installed file before reinstalling by product code shows that the
            // repair lays the file down again.
            File.Delete(installed);
            Assert.True(handler.ReinstallMsi(productCode, true));
            Assert.True(File.Exists(installed));

            Assert.True(handler.RemoveMsi(productCode, true));
            Assert.False(File.Exists(installed));

            // A second removal of the same product must fail, and its message arrives only through
            // the singleton's event.
            string message = null;
            EventHandler<CyErrorEventArgs> onError = delegate(object sender, CyErrorEventArgs e) { message = e.ErrorMsg; };
            // Attached just for this call and detached in finally, so later tests do not get this
            // handler's messages.
            CyCoreErrorMgr.GetInstance().ErrorEvent += onError;
            try
            {
                Assert.False(handler.RemoveMsi(productCode, true));
            }
            finally
            {
                CyCoreErrorMgr.GetInstance().ErrorEvent -= onError;
            }
            Assert.Equal("There is no product with this id", message);
        }

        [Fact]
        public void ASetupIsRemovedThroughItsUninstallCommandQuotedOrNot()
        {
            TestMachine.StartKit();
            // In a 64-bit process (IntPtr.Size 8) the key sits under Wow6432Node; otherwise it
            // sits directly under SOFTWARE.
            string uninstall = (IntPtr.Size == 8) ? @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall" : @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
            string folder = TestMachine.NewFolder("uninstall");
            string log = Path.Combine(folder, "ran");
            // The uninstaller: writes the file its first argument names.
            File.WriteAllText(Path.Combine(folder, "setup.py"), "import sys; open(sys.argv[1], 'w').close()");
            string arguments = Path.Combine(folder, "setup.py") + " " + log;
            // The same uninstaller is registered twice, once with the interpreter path quoted and
            // once without, each writing its own marker file (log + "1" or log + "2"), so both
            // forms of UninstallString are exercised.
            foreach (string command in new string[] { "\"/usr/bin/python3\" " + arguments + "1", "/usr/bin/python3 " + arguments + "2" })
            {
                string guid = Guid.NewGuid().ToString();
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(uninstall + @"\{" + guid + "}"))
                {
                    key.SetValue("UninstallString", command);
                }
                // UnInstall gets the GUID without braces, although the key name has braces around
                // it.
                Assert.True(new CySetupExeHandler().UnInstall(string.Empty, guid));
            }
            Assert.True(File.Exists(log + "1"));
            Assert.True(File.Exists(log + "2"));
        }

        [Fact]
        public void AddRemoveValuesAreWrittenIntoTheProductsKey()
        {
            TestMachine.StartKit();
            string guid = Guid.NewGuid().ToString();
            string uninstall = (IntPtr.Size == 8) ? @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall" : @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
            // The kit's setup makes the entry; the installer fills it in.
            Registry.LocalMachine.CreateSubKey(uninstall + @"\{" + guid + "}").Close();

            // The values are written under the names given, lower-case here, and are read back
            // under those same names.
            Dictionary<string, string> names = new Dictionary<string, string>();
            names.Add("displayname", "CY8CKIT-149 1.0 SP1");
            names.Add("displayversion", "1.0.0.1");
            Assert.Equal(CyErr.Ok, new CyAddRemoveItemsHandler(names, guid).UpdateAddRemove());
            Dictionary<string, string> size = new Dictionary<string, string>();
            size.Add("EstimatedSize", "1464");
            // EstimatedSize is passed as the string "1464" but must read back as the integer 1464
            // of kind DWord.
            Assert.Equal(CyErr.Ok, new CyAddRemoveItemsHandler(size, guid).UpdateSizeAddRemove());

            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(uninstall + @"\{" + guid + "}"))
            {
                Assert.Equal("CY8CKIT-149 1.0 SP1", key.GetValue("displayname"));
                Assert.Equal("1.0.0.1", key.GetValue("displayversion"));
                Assert.Equal(1464, key.GetValue("EstimatedSize"));
                Assert.Equal(RegistryValueKind.DWord, key.GetValueKind("EstimatedSize"));
            }
        }
    }
}
