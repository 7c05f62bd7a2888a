using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Galdenia.BrileRa.Core;
using Xunit;

namespace CY8CKIT149Installer.Tests
{
    public class CoreTests
    {
        [Fact]
        public void CoreStartsForTheKitAndReportsItsVersion()
        {
            TestMachine.StartKit();
            string cwd = Environment.CurrentDirectory;
            TextWriter stdout = Console.Out;
            StringWriter output = new StringWriter();
            try
            {
                VeltaVan core = new VeltaVan(new string[] { "-cysilentmode", "-packageInformation" }, 285);
                Assert.Equal(BrileRaMode.SILENT, core.ExecutionMode);
                Console.SetOut(output);
                Assert.Equal(0, core.PerformSilentOp());
            }
            finally
            {
                Console.SetOut(stdout);
                Environment.CurrentDirectory = cwd;
            }
            Assert.Equal("1.0", output.ToString().Trim());
        }

        [Fact]
        public void DiscoveryKeepsTheKitsPrerequisitesInItsOrder()
        {
            TestMachine.StartKit();
            // A web mirror: its catalogs are only named here, not fetched.
            string mirror = "http://localhost/cy8ckit149/1.0/285_install_catalog_v3.xml";
            string cwd = Environment.CurrentDirectory;
            CyPrerequisiteMgr mgr;
            try
            {
                mgr = new VeltaVan(new string[] { "-currentmirror", mirror, "-updatemirror", mirror }, 285).PreqManager;
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
            }

            List<string> ids = mgr.GetAllPrerequisite(false).Select(p => p.ProductID).ToList();
            Assert.Equal(new string[] { "0", "278", "276" }, ids);
            Assert.Equal("285", mgr.GetProductDetails("285").ProductID);
            Assert.Null(mgr.GetPrerequisiteFromProductID("171"));
            Assert.Null(mgr.GetPrerequisiteFromProductID("192"));
        }

        [Fact]
        public void CatalogParsesIntoReleasesPackagesAndLicences()
        {
            string dir = Path.Combine(TestMachine.DataDir, "catalog");
            CyCatalogData data = new CyCatalogParser_v1(new Uri(dir)).ParseFile(Path.Combine(dir, "285_install_catalog_v3.xml"));

            Assert.False(data.HasParsingError);
            Assert.Equal(new Guid("160FF3EB-3C23-40B5-881A-1BFE0A932E2F"), data.ProductGuid);
            Assert.Equal(new Version("1.0.0.0"), data.CurrentVer);
            Assert.Equal(2, data.ReleaseList.Count);
            Assert.Equal(2u, data.GetLatestRelease().ReleaseID);
            Assert.Equal(new string[] { "0", "1" }, data.GetAllPackages().Select(p => p.PackageID).OrderBy(id => id).ToArray());
            Assert.NotNull(data.GetLicenseByName("EULA"));
            Assert.Equal("278", data.GetAllPrerequisites()[0].PrerequisiteID);
        }

        [Fact]
        public void BrokenCatalogReportsAParsingError()
        {
            string dir = Path.Combine(TestMachine.DataDir, "catalog");
            CyCatalogParser_v1 parser = new CyCatalogParser_v1(new Uri(dir));
            List<string> problems = new List<string>();
            parser.ParseProblem += delegate(object sender, CyXmlParseEventArgs e) { problems.Add(e.Message); };

            CyCatalogData data = parser.ParseFile(Path.Combine(dir, "broken_install_catalog_v3.xml"));

            Assert.True(data.HasParsingError);
            Assert.Contains(problems, m => m.Contains("Could not parse version: 1.x"));
        }
    }
}
