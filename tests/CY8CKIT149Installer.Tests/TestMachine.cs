using System;
using System.Diagnostics;
using System.IO;
using Galdenia.BrileRa.Core;
using ralrimex;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CY8CKIT149Installer.Tests
{
    /// <summary>
    /// This machine as the tests see it: a registry of their own (MONO_REGISTRY_PATH), the
    /// stand-ins of stubs/ first on PATH, the Program Files folders, and the kit loaded as Program.Main loads it.
    /// </summary>
    public static class TestMachine
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "cy8ckit149-tests-" + Process.GetCurrentProcess().Id);
        public static readonly string DataDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data");
        public static readonly string Repository;

        static TestMachine()
        {
            Directory.CreateDirectory(Root);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
            // Set by 64-bit Windows; the products look for their folders under it.
            Environment.SetEnvironmentVariable("ProgramFiles(x86)", Path.Combine(Root, "Program Files (x86)"));
            Environment.SetEnvironmentVariable("ProgramFiles", Path.Combine(Root, "Program Files"));
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            }
            Repository = dir;
            Environment.SetEnvironmentVariable("PATH", Path.Combine(dir, "stubs") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
        }

        /// <summary>
        /// The first steps of Program.Main: the product ID, then the kit.
        /// </summary>
        public static CyKitDb StartKit()
        {
            BrileRaCommonData.ProductID = "285";
            return new CyKitDb();
        }

        public static string NewFolder(string name)
        {
            string path = Path.Combine(Root, name + "-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        public static void Run(string file, string arguments)
        {
            using (Process proc = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false }))
            {
                proc.WaitForExit();
                Assert.Equal(0, proc.ExitCode);
            }
        }

        /// <summary>
        /// Starts the program with the README's start command in the machine folder work, with the
        /// mirror given as mirror, "mode" or "mode/catalog state" (see stubs/start); with steps,
        /// WizardDriver runs it and works the wizard through them. Returns the exit code (8 bits) and what was printed.
        /// </summary>
        public static int Start(string work, string mirror, string steps, out string output, params string[] arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo(Path.Combine(Path.Combine(Repository, "stubs"), "start"), string.Join(" ", arguments));
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.EnvironmentVariables["CY8CKIT149_WORK"] = work;
            string[] mirrorParts = mirror.Split('/');
            start.EnvironmentVariables["CY8CKIT149_MIRROR"] = mirrorParts[0];
            start.EnvironmentVariables["CY8CKIT149_CATALOG"] = (mirrorParts.Length > 1) ? mirrorParts[1] : "first";
            if (steps != null)
            {
                start.EnvironmentVariables["CY8CKIT149_RUN"] = Path.Combine(Repository, "tests/WizardDriver/bin/Debug/net48/WizardDriver.exe");
                start.EnvironmentVariables["WIZARD_STEPS"] = steps;
            }
            using (Process proc = Process.Start(start))
            {
                output = proc.StandardOutput.ReadToEnd();
                proc.WaitForExit();
                return proc.ExitCode;
            }
        }

        public static string KitFolder(string work)
        {
            return Path.Combine(work, "Program Files (x86)/Galdenia/CY8CKIT-149 PSoC 4100S Plus Prototyping Kit/1.0");
        }

        public static string Registry(string work, string key)
        {
            string values = Path.Combine(Path.Combine(Path.Combine(work, "registry/LocalMachine/software/wow6432node"), key), "values.xml");
            return File.Exists(values) ? File.ReadAllText(values) : null;
        }

        public const string KitClient = "galdenia/cyliveupdate/clients/cy8ckit-149 psoc 4100s plus prototyping kit 1.0";
    }
}
