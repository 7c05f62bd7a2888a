// Stand-in for another product's setup program (a prerequisite's update_<version>.exe, or the
// kit's setup) or program (PSoC Creator's psoc_creator.exe, the update manager's
// cyliveupdate.exe); not the real program. It records the command line it was given, one line
// per run, in $SETUP_STUB_LOG (else setup-stub.log in the current folder), takes
// $SETUP_STUB_SECONDS seconds (default none) as a setup takes its time, makes the product's folder
// under -custompath (ProductFolder, given where it is built) and enters the product (ProductGuid,
// given there too) in Add/Remove Programs with itself as its uninstaller, or with -uninstall
// takes the entry away, as the setup would; it exits 0.
using System;
using System.IO;
using Microsoft.Win32;

static partial class SetupStandIn
{
    static int Main(string[] args)
    {
        string log = Environment.GetEnvironmentVariable("SETUP_STUB_LOG");
        if (string.IsNullOrEmpty(log))
        {
            log = "setup-stub.log";
        }
        string program = Path.GetFileName(Environment.GetCommandLineArgs()[0]);
        // Programs started together may write at the same time: try again a while.
        for (int attempt = 0; ; attempt++)
        {
            try
            {
                File.AppendAllText(log, program + " " + string.Join(" ", args) + Environment.NewLine);
                break;
            }
            catch (IOException)
            {
                if (attempt == 50) throw;
                System.Threading.Thread.Sleep(100);
            }
        }
        int custom = Array.IndexOf(args, "-custompath");
        if ((custom >= 0) && (ProductFolder.Length > 0))
        {
            string root = args[custom + 1];
            Directory.CreateDirectory(Path.Combine(root, ProductFolder));
        }
        System.Threading.Thread.Sleep(1000 * int.Parse(Environment.GetEnvironmentVariable("SETUP_STUB_SECONDS") ?? "0"));
        if (ProductGuid.Length > 0)
        {
            string entry = (Environment.Is64BitOperatingSystem ? @"SOFTWARE\Wow6432Node" : "SOFTWARE") + @"\Microsoft\Windows\CurrentVersion\Uninstall\{" + ProductGuid + "}";
            if (Array.IndexOf(args, "-uninstall") >= 0)
            {
                Registry.LocalMachine.DeleteSubKeyTree(entry, false);
            }
            else
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(entry))
                {
                    key.SetValue("UninstallString", "\"" + System.Reflection.Assembly.GetEntryAssembly().Location + "\" -uninstall");
                }
            }
        }
        return 0;
    }
}
