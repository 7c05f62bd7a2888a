/*
 * Unit checks of the installer core, each calling its classes in-process rather than starting a
 * program. They cover the VeltaVan core (mode, version output, prerequisite discovery, mirror
 * handling), the v1 catalog parser on good and broken catalogs, the generic CyGraph cycle check
 * and DFS traversal, and the CyTreeListView node collection. Process-wide state is saved before
 * each step that alters it and restored in finally blocks: the console writer, the current
 * directory and the thread culture. The mirror tests go through the static BrileRaCommonData
 * fields and the live-update registry key, so they set those values themselves before asserting.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Galdenia.BrileRa.Core;
using Microsoft.Win32;
using NorleNo.Common.Base;
using NorleNo.Common.Base.Controls;
using ralrimex;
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
                // 285 is the kit's product ID, the same one GetProductDetails("285") looks up in
                // the discovery test.
                VeltaVan core = new VeltaVan(new string[] { "-cysilentmode", "-packageInformation" }, 285);
                Assert.Equal(BrileRaMode.SILENT, core.ExecutionMode);
                // Console output is redirected only around PerformSilentOp, so just the version
                // line it prints is captured.
                Console.SetOut(output);
                Assert.Equal(0, core.PerformSilentOp());
            }
            finally
            {
                Console.SetOut(stdout);
                // Constructing the core can move the current directory; it is put back so later
                // tests resolve relative paths as before.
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
                // The same URL is given as both current and update mirror; the prerequisite
                // manager is built by the constructor.
                mgr = new VeltaVan(new string[] { "-currentmirror", mirror, "-updatemirror", mirror }, 285).PreqManager;
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
            }

            List<string> ids = mgr.GetAllPrerequisite(false).Select(p => p.ProductID).ToList();
            // Prerequisites keep the catalog's order, "0" then "278" then "276", and IDs the kit
            // does not list, such as 171 and 192, resolve to null.
            Assert.Equal(new string[] { "0", "278", "276" }, ids);
            Assert.Equal("285", mgr.GetProductDetails("285").ProductID);
            Assert.Null(mgr.GetPrerequisiteFromProductID("171"));
            Assert.Null(mgr.GetPrerequisiteFromProductID("192"));
        }

        [Fact]
        public void ACurrentMirrorGivenAloneIsKept()
        {
            TestMachine.StartKit();
            string catalog = Path.Combine(TestMachine.DataDir, "catalog/285_install_catalog_v3.xml");
            string cwd = Environment.CurrentDirectory;
            try
            {
                new VeltaVan(new string[] { "-currentmirror", catalog }, 285);
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
            }
            // A current mirror given without -updatemirror must be stored as given, a local
            // catalog path here.
            Assert.Equal(catalog, BrileRaCommonData.CurrentMirror);
        }

        [Fact]
        public void APrerequisitesMirrorComesFromTheKitsOrFromItsOwnRegisteredOne()
        {
            TestMachine.StartKit();
            BrileRaCommonData.CurrentMirror = BrileRaCommonData.UpdateMirror = "https://localhost/cy8ckit149/1.0/285_install_catalog_v3.xml";
            Assert.Equal("https://localhost/psoc_creator/4.2/278_install_catalog_v3.xml", new CyPreq278Db().CurrentMirror);

            // No mirror from the kit: the prerequisite's registered one, which may name the v2
            // catalog, or none.
            BrileRaCommonData.CurrentMirror = BrileRaCommonData.UpdateMirror = string.Empty;
            CyPreq278Db creator = new CyPreq278Db();
            // With both mirrors empty and no registered URL, the prerequisite has no mirror at
            // all.
            Assert.Equal(string.Empty, creator.CurrentMirror);
            CyErr err;
            using (RegistryKey key = CyReghandler.GetCyReghandler().GetLiveUpdateKey(out err, true).CreateSubKey(creator.RegistryKey))
            {
                key.SetValue("WebUpdateUrl", "http://localhost/psoc_creator/4.2/278_install_catalog_v2.xml");
            }
            // A registered URL naming the v2 catalog is read back with v3 in its place, host and
            // path kept.
            Assert.Equal("http://localhost/psoc_creator/4.2/278_install_catalog_v3.xml", new CyPreq278Db().CurrentMirror);
            // Removes the key written above so that later tests again start with no registered
            // URL.
            CyReghandler.GetCyReghandler().GetLiveUpdateKey(out err, true).DeleteSubKeyTree(creator.RegistryKey);
        }

        [Fact]
        public void CatalogParsesIntoReleasesPackagesAndLicences()
        {
            string dir = Path.Combine(TestMachine.DataDir, "catalog");
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            CyCatalogData data;
            // Catalog dates are read alike on a machine whose dates put the day first.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");
            try
            {
                // The parser is given the catalog's folder as a Uri and then the file's full path.
                data = new CyCatalogParser_v1(new Uri(dir)).ParseFile(Path.Combine(dir, "285_install_catalog_v3.xml"));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }

            Assert.False(data.HasParsingError);
            Assert.Equal(new Guid("160FF3EB-3C23-40B5-881A-1BFE0A932E2F"), data.ProductGuid);
            Assert.Equal(new Version("1.0.0.0"), data.CurrentVer);
            Assert.Equal(2, data.ReleaseList.Count);
            Assert.Equal(2u, data.GetLatestRelease().ReleaseID);
            Assert.Equal(new DateTime(2017, 6, 1), data.GetLatestRelease().ReleaseDate);
            Assert.Equal(new string[] { "0", "1" }, data.GetAllPackages().Select(p => p.PackageID).OrderBy(id => id).ToArray());
            Assert.NotNull(data.GetLicenseByName("EULA"));
            Assert.Equal("278", data.GetAllPrerequisites()[0].PrerequisiteID);
            // A version without an installer type has none, whatever the one before had.
            Assert.Equal(BrileRaType.NOT_SPECIFIED, data.GetPackageByID("1").VersionsList[0].InstallerType);

            // Kit Files needs Kit Examples up to 1.0.0.2 (no minimum), a package read after it.
            data.CheckDepGraph();
            // An empty list of already chosen versions is passed, so every dependency of package
            // 0's first version is returned.
            List<PackageRange> deps = data.GetDependencies(data.GetPackageByID("0").VersionsList[0], new List<PackageVersion>());
            Assert.Equal("Kit Examples", deps.Single().Package.Name);
            Assert.Equal(new Version("1.0.0.2"), deps.Single().MaxVersion.Version);
        }

        [Fact]
        public void BrokenCatalogReportsAParsingError()
        {
            string dir = Path.Combine(TestMachine.DataDir, "catalog");
            CyCatalogParser_v1 parser = new CyCatalogParser_v1(new Uri(dir));
            List<string> problems = new List<string>();
            // Each parse problem is collected from the event so its message text can be checked.
            parser.ParseProblem += delegate(object sender, CyXmlParseEventArgs e) { problems.Add(e.Message); };

            CyCatalogData data = parser.ParseFile(Path.Combine(dir, "broken_install_catalog_v3.xml"));

            Assert.True(data.HasParsingError);
            // A version string of "1.x" must raise a problem and set HasParsingError rather than
            // throw.
            Assert.Contains(problems, m => m.Contains("Could not parse version: 1.x"));
        }

        [Fact]
        public void AnUndirectedGraphHasACycleOnlyWhereAnEdgeClosesOne()
        {
            // false makes the graph undirected, so the path a-b-c alone holds no cycle.
            CyGraph<string, string> graph = new CyGraph<string, string>(false);
            CyGraphNode<string, string> a = graph.AddNode("a");
            CyGraphNode<string, string> b = graph.AddNode("b");
            CyGraphNode<string, string> c = graph.AddNode("c");
            graph.AddEdge(a, b);
            graph.AddEdge(b, c);
            Assert.False(graph.HasCycle(a));
            CyGraphEdge<string, string> ca = graph.AddEdge(c, a);
            // Adding the edge c-a closes the triangle, and HasCycle from a now finds it.
            Assert.True(graph.HasCycle(a));
            // The third edge added gets id 2, and it carries no data.
            Assert.EndsWith(" id=2 data=]", ca.ToString());

            graph.RemoveEdgeById(ca.Id);
            // The edge is removed before node c, leaving only a and b joined by one edge.
            graph.RemoveNodeById(c.Id);
            List<string> visited = new List<string>();
            CyGraphDfsTraversal<string, string> dfs = new CyGraphDfsTraversal<string, string>(graph);
            dfs.OnVisitNode += delegate(object sender, CyGraphNode<string, string> node) { visited.Add(node.Data); };
            dfs.Traverse();
            // The depth-first traversal visits a, then b, in the order they were added.
            Assert.Equal(new string[] { "a", "b" }, visited);
        }

        [Fact]
        public void TreeNodesKnowTheirControlAndClearingCanBeCancelled()
        {
            CyTreeListView tree = new CyTreeListView();
            tree.Init(new CyHeaderColumn[] { new CyHeaderColumn("Release", 90), new CyHeaderColumn("Package", 300) });
            CyTreeListViewNode release = new CyTreeListViewNode();
            tree.Nodes.Add(release);
            // A node added to the tree's top-level collection learns the tree as its
            // ParentControl.
            Assert.NotNull(release.ParentControl);
            CyTreeListViewNode package = new CyTreeListViewNode();
            release.Nodes.Add(package);
            // A child added under a node gets the same ParentControl, and so does a node put in by
            // Insert.
            Assert.Same(release.ParentControl, package.ParentControl);
            CyTreeListViewNode inserted = new CyTreeListViewNode();
            tree.Nodes.Insert(0, inserted);
            Assert.Same(release.ParentControl, inserted.ParentControl);

            tree.Nodes.NodeDeleting += delegate(object sender, CyNodeDeletingEventArgs e) { e.Cancel = true; };
            // Every deletion is cancelled by the handler, so Clear leaves both top-level nodes;
            // the child under release is not counted here.
            tree.Nodes.Clear();
            Assert.Equal(2, tree.Nodes.Count);
        }
    }
}
