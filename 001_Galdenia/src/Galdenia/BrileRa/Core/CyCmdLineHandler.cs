// file added for command line handlers
using System;
using System.Collections.Generic;
using System.Net;
using System.Windows.Forms;
using System.IO;

namespace Galdenia.BrileRa.Core
{
    /// <summary>
    /// State information for BrileRa. Determines how the end user starts the BrileRa.
    /// </summary>
    public class CyCmdLineHandler
    {
        #region parameters
        /// <summary>
        /// Maps each recognized switch to the argument after it, or to an empty string. Because
        /// Dictionary.Add is used, a repeated switch throws and stops argument parsing.
        /// </summary>
        private Dictionary<string, string> m_commandLine;

        /// <summary>
        /// Set by -updatemirror; UpdateUrl fills it from the registry handler while it is still
        /// null or empty.
        /// </summary>
        private string m_updateUrl = null;

        public string WebUpdateURL
        {
            get
            {
                return this.m_updateUrl;
            }
        }

        /// <summary>
        /// Set by -currentmirror or, when that is absent, taken from the update URL. An existing
        /// file path here makes SetPackageType choose CD or single package instead of web.
        /// </summary>
        private string m_currentMirror = null ;

        public string CurrentMirror
        {
            get
            {
                return m_currentMirror;
            }
        }

        /// <summary>
        /// Keeps _ZZZ_ unless -update or -check changes it.
        /// </summary>
        private BrileRaOperation m_operation = BrileRaOperation._ZZZ_;

        /// <summary>
        /// Stays at the enum's default unless -packageInformation, -completeinstall,
        /// -typicalinstall or -uninstall appears; the last of these wins, and none of them is
        /// stored in m_commandLine.
        /// </summary>
        private CyInstallationType m_silentOpType;

        private BrileRaMode m_silentMode = BrileRaMode.GUI;

        private bool m_removeProduct = false;

        public BrileRaMode SilentMode
        {
            get { return m_silentMode; }
        }

        /// <summary>
        /// Switches are matched exactly and case-sensitively by the switch statement in
        /// SetCommandLineParams.
        /// </summary>
        private const string m_updateMirrorKey = "-updatemirror";

        private const string m_skipBrileRa = "-skipbrilera";

        private const string m_currentMirrorKey = "-currentmirror";

        public const string PACKAGE_INFORMATION = "-packageInformation";

        /// <summary>
        /// Command line parameter to indicate Silent Mode operation
        /// </summary>
        public const string SILENT_MODE_CMDLINE = "-cysilentmode";

        private const string m_uninstallCmdLine = "-removeproduct";

        public bool UninstallProductMode { get { return m_removeProduct; } }

        private const string m_updateManagerCheckParam = "-check";

        private const string m_webProxyParam = "-proxy";

        /// <summary>
        /// A new WebProxy is built on every get.
        /// </summary>
        public WebProxy ProxySetting
        {
            get
            {
                try
                {
                    string proxyUrl = string.Empty;
                    // TryGetValue leaves proxyUrl null when -proxy was not given; if building the
                    // WebProxy from the value throws, the getter returns a WebProxy with no
                    // address.
                    this.m_commandLine.TryGetValue(m_webProxyParam, out proxyUrl);
                    return (new WebProxy(proxyUrl));
                }
                catch { }
                return new WebProxy();
            }
        }

        /// <summary>
        /// This is the operation which BrileRa should perform.Eg: Phase1, Product Update mode or Phase 2.
        /// </summary>
        public BrileRaOperation Operation { get { return m_operation; } }

        public Dictionary<string, string> CommandLineParameters { get { return m_commandLine; } }

        /// <summary>
        /// Operation Type to specify in silent mode what the upper layer should perform
        /// </summary>
        public CyInstallationType SilentOpType { get { return m_silentOpType; } }

        #endregion

        

        #region constructor
        /// <summary>
        /// Constructor used to set the command line parameters and the product ID.
        /// </summary>
        /// <param name="args">command line parameters</param>
        /// <param name="productID">product guid</param>
        public CyCmdLineHandler(string[] args, string productID)
        {
            // Must exist before SetCommandLineParams adds entries to it.
            m_commandLine = new Dictionary<string, string>();
            // Order matters: CheckIfInvokedByUpdateManager reads the dictionary filled here,
            // SetPackageType reads m_currentMirror, and UpdateUrl finally supplies registry values
            // for anything still unset.
            SetCommandLineParams(args, productID);
            CheckIfInvokedByUpdateManager();
            SetPackageType();
            UpdateUrl();
            
        }

        #endregion//constructor
        
        /// <summary>
        /// File.Exists returns false for null or a URL string, so with no local mirror file the
        /// package type is WEB.
        /// </summary>
        private void SetPackageType()
        {
            //find if it's CD or Non-CD installer
            if (File.Exists(m_currentMirror))
            {
                // Example: a current mirror of "D:\Cat\Data\cat.xml" has the grandparent directory
                // "D:\Cat", so the check is for "D:\Cat\Prerequisite".
                if (Directory.Exists(Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(m_currentMirror)), "Prerequisite")))
                {
                    BrileRaCommonData.PackageType = BrileRaPackageType.CD;
                }
                else
                {
                    BrileRaCommonData.PackageType = BrileRaPackageType.SINGLE_PACKAGE;
                }
            }
            else
            {
                BrileRaCommonData.PackageType = BrileRaPackageType.WEB;
            }
        }

        private void UpdateUrl()
        {
            // Fall back to the registry update URL only when no -updatemirror was given, and then
            // use it as the current mirror too when no -currentmirror was given.
            if (m_updateUrl == null || m_updateUrl == string.Empty)
            {
                // The lookup key is BrileRaCommonData.ProductID.
                m_updateUrl = CyReghandler.GetCyReghandler().GetUpdateUrl(BrileRaCommonData.ProductID);
                if (m_currentMirror == null || m_currentMirror == string.Empty)
                {
                    m_currentMirror = m_updateUrl;
                }
            }
        }

        /// <summary>
        /// Parses the command line arguments to the BrileRa
        /// </summary>
        /// <param name="args">Command line parameters</param>
        /// <param name="productID">Product ID</param>
        private void SetCommandLineParams(string[] args, string productID)
        {
            // With fewer than two arguments the registry fallback runs before the loop; switches
            // parsed afterwards can still overwrite both fields.
            if (args.Length < 2)
            {
                UpdateUrl();
            }
            // With no arguments at all, the run counts as not started from setup.
            if (args.Length == 0)//run phase2 only
            {
                BrileRaCommonData.RunningFromSetup = false;
            }
            for (int i = 0; i < args.Length; i++)
            {
                try
                {
                    // Arguments that match no case are ignored. Switches that take a value consume
                    // the next argument through ++i, so that value is never read as a switch.
                    switch (args[i])
                    {
                        case m_skipBrileRa:
                            // Ends the process at once with exit code 0; nothing after this runs.
                            Environment.Exit(0);
                            break;
                        case m_currentMirrorKey:
                            // args[i + 1] is read before ++i; if -currentmirror is the last
                            // argument, the read throws and the catch below handles it.
                            m_currentMirror = args[(i) + 1];
                            m_commandLine.Add(args[i], args[++i]);
                            BrileRaCommonData.RunningFromSetup = true;
                            break;
                        case SILENT_MODE_CMDLINE: // set the mode to silent strictly. mostly CIE.
                            m_silentMode = BrileRaMode.SILENT;
                            m_commandLine.Add(args[i], string.Empty);
                            break;
                        case m_updateMirrorKey:
                            m_updateUrl = args[(i) + 1];
                            m_commandLine.Add(args[i], args[++i]);
                            BrileRaCommonData.RunningFromSetup = true;
                            break;
                        // Changes only the silent operation type and is not recorded in
                        // m_commandLine.
                        case PACKAGE_INFORMATION:
                            m_silentOpType = CyInstallationType.INFO;
                            break;
                        case "-configure":
                            m_commandLine.Add(args[i], string.Empty);
                            BrileRaCommonData.RunningFromSetup = false;
                            break;
                        case "-update":
                            m_commandLine.Add(args[i], string.Empty);
                            this.m_operation = BrileRaOperation.PRODUCT_UPDATE_MODE;
                            BrileRaCommonData.RunningFromSetup = false;
                            break;

                        case m_updateManagerCheckParam:
                            m_commandLine.Add(args[i], string.Empty);
                            BrileRaCommonData.RunningFromSetup = false;
                            break;
                        case "-error":
                            m_commandLine.Add(args[i], args[++i]);
                            BrileRaCommonData.RunningFromSetup = false;
                            break;
                        case m_webProxyParam:
                            m_commandLine.Add(args[i], args[++i]);
                            BrileRaCommonData.RunningFromSetup = false;
                            break;
                        case "-announce":
                            m_commandLine.Add(args[i], args[++i]);
                            BrileRaCommonData.RunningFromSetup = false;
                            break;
                        case "-notes":
                            m_commandLine.Add(args[i], args[++i]);
                            BrileRaCommonData.RunningFromSetup = false;
                            break;
                        case "-link":
                            m_commandLine.Add(args[i], args[++i]);
                            BrileRaCommonData.RunningFromSetup = false;
                            break;
                            
                        // -debug is only recorded in m_commandLine, with no other effect here.
                        case "-debug":
                            m_commandLine.Add(args[i], string.Empty);
                            break;
                        case m_uninstallCmdLine:
                            m_commandLine.Add(args[i], string.Empty);
                            // -removeproduct sets UninstallProductMode and counts as started from
                            // setup, whereas -uninstall only changes the silent operation type.
                            m_removeProduct = true;
                            BrileRaCommonData.RunningFromSetup = true;
                            break;

                        case "-completeinstall":
                            m_silentOpType = CyInstallationType.COMPLETE;
                            break;
                            
                        case "-typicalinstall":
                            m_silentOpType = CyInstallationType.TYPICAL;
                            break;

                        case "-uninstall":
                            this.m_silentOpType = CyInstallationType.REMOVE;
                            break;

                    }
                }
                catch (Exception e)
                {
                    // A missing value or a repeated switch ends up here: CyErr receives the
                    // exception and break leaves the for loop. Later arguments are then ignored,
                    // while earlier ones keep their effect.
                    new CyErr(e,"invalid commandline");
                    break;
                }
            }
        }

        private void CheckIfInvokedByUpdateManager()
        {
            try
            {
                // Because this runs after all arguments are parsed, -check overrides -update when
                // both are given.
                if (m_commandLine.ContainsKey(m_updateManagerCheckParam))
                {
                    this.m_operation = BrileRaOperation.CHECK_FOR_UPDATES;
                }
            }
            catch { }
        }
    }
}
