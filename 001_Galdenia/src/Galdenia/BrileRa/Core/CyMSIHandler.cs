using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Galdenia.BrileRa.Core
{
    /// <summary>
    /// Installs, repairs and removes the Windows Installer packages of a product through the
    /// installer's command-line host, msiexec. Every call waits for msiexec to end; a failure is
    /// handed to CyCoreErrorMgr with the text of its exit code from CyMsiHandlerResource.
    /// </summary>
    public class CyMSIHandler
    {
        #region Private Members
        private const string MSIEXEC = "msiexec";
        private const string LAUNCH_CONDITION_PROPERTY = "BRILERA";

        /// <summary>
        /// msiexec exit codes and the CyMsiHandlerResource key that describes each.
        /// </summary>
        private static readonly Dictionary<int, string> m_errorKeys = new Dictionary<int, string>();

        private List<string> m_productExeList;
        private string m_targetDirProperty = null;
        private string m_targetDir = null;
        private bool m_showInAddRemove = true;
        private bool m_launchCondition = false;
        #endregion

        #region Construction
        static CyMSIHandler()
        {
            string[] keys = { "INSTALL_SERVICE_FAILURE", "INSTALL_USEREXIT", "INSTALL_FAILURE", "INSTALL_SUSPEND",
                "UNKNOWN_PRODUCT", "UNKNOWN_FEATURE", "UNKNOWN_COMPONENT", "UNKNOWN_PROPERTY", "INVALID_HANDLE_STATE",
                "BAD_CONFIGURATION", "INDEX_ABSENT", "INSTALL_SOURCE_ABSENT", "INSTALL_PACKAGE_VERSION",
                "PRODUCT_UNINSTALLED", "BAD_QUERY_SYNTAX", "INVALID_FIELD", null, "INSTALL_ALREADY_RUNNING",
                "INSTALL_PACKAGE_OPEN_FAILED", "INSTALL_PACKAGE_INVALID", "INSTALL_UI_FAILURE", "INSTALL_LOG_FAILURE",
                "INSTALL_LANGUAGE_UNSUPPORTED", "INSTALL_TRANSFORM_FAILURE", "INSTALL_PACKAGE_REJECTED",
                "FUNCTION_NOT_CALLED", "FUNCTION_FAILED", "INVALID_TABLE", "DATATYPE_MISMATCH", "UNSUPPORTED_TYPE",
                "CREATE_FAILED", "INSTALL_TEMP_UNWRITABLE", "INSTALL_PLATFORM_UNSUPPORTED", "INSTALL_NOTUSED",
                "PATCH_PACKAGE_OPEN_FAILED", "PATCH_PACKAGE_INVALID", "PATCH_PACKAGE_UNSUPPORTED", "PRODUCT_VERSION",
                "INVALID_COMMAND_LINE", "INSTALL_REMOTE_DISALLOWED", "SUCCESS_REBOOT_INITIATED",
                "PATCH_TARGET_NOT_FOUND", "PATCH_PACKAGE_REJECTED", "INSTALL_TRANSFORM_REJECTED",
                "INSTALL_REMOTE_PROHIBITED", "PATCH_REMOVAL_UNSUPPORTED", "UNKNOWN_PATCH", "PATCH_NO_SEQUENCE",
                "PATCH_REMOVAL_DISALLOWED", "INVALID_PATCH_XML", "PATCH_MANAGED_ADVERTISED_PRODUCT" };
            // The installer's own codes run without a gap from 1601.
            for (int i = 0; i < keys.Length; i++)
            {
                if (keys[i] != null)
                {
                    m_errorKeys.Add(1601 + i, keys[i]);
                }
            }
            m_errorKeys.Add(13, "INVALID_DATA");
            m_errorKeys.Add(32, "FILE_IN_USE_ERROR");
            m_errorKeys.Add(87, "INVALID_PARAMETER");
            m_errorKeys.Add(120, "CALL_NOT_IMPLEMENTED");
            m_errorKeys.Add(1259, "APPHELP_BLOCK");
            m_errorKeys.Add(1500, "ANOTHER_INSTANCE_RUNNING");
        }

        /// <summary>
        /// productExeList: the product's programs; while one of them runs its packages are not
        /// changed.
        /// </summary>
        public CyMSIHandler(List<string> productExeList)
        {
            m_productExeList = productExeList;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Sets the property that the packages' launch condition asks for, so that they install
        /// only when started by BrileRa.
        /// </summary>
        public void EnableBrileRaLaunchcondition()
        {
            m_launchCondition = true;
        }

        /// <summary>
        /// false hides the packages from Add/Remove Programs (ARPSYSTEMCOMPONENT=1); the product
        /// has its own entry there.
        /// </summary>
        public void ShowInAddRemove(bool show)
        {
            m_showInAddRemove = show;
        }

        /// <summary>
        /// The folder the next packages install into: the packages' root folder (TARGETDIR) when
        /// value is true, else their installation folder (INSTALLDIR).
        /// </summary>
        public void SetTargetDir(string path, bool value)
        {
            m_targetDir = path;
            m_targetDirProperty = value ? "TARGETDIR" : "INSTALLDIR";
        }

        /// <summary>
        /// Installs the package at msiPath and hands back its product code.
        /// </summary>
        public bool InstallMsi(string msiPath, bool silent, out Guid productCode)
        {
            productCode = Guid.Empty;
            StringBuilder properties = new StringBuilder();
            if (m_targetDir != null)
            {
                properties.AppendFormat(" {0}=\"{1}\"", m_targetDirProperty, m_targetDir.TrimEnd('\\', '/'));
            }
            if (!m_showInAddRemove)
            {
                properties.Append(" ARPSYSTEMCOMPONENT=1");
            }
            if (m_launchCondition)
            {
                properties.AppendFormat(" {0}=1", LAUNCH_CONDITION_PROPERTY);
            }
            string log;
            if (!RunMsiExec(string.Format("/i \"{0}\"", msiPath), properties.ToString(), silent, out log))
            {
                return false;
            }
            Match match = Regex.Match(log, @"ProductCode = (\{[0-9A-Fa-f-]+\})");
            if (match.Success)
            {
                productCode = new Guid(match.Groups[1].Value);
            }
            return true;
        }

        /// <summary>
        /// Repairs the installed product: every file is laid down again.
        /// </summary>
        public bool ReinstallMsi(Guid productCode, bool silent)
        {
            string log;
            return RunMsiExec(string.Format("/fa {0}", productCode.ToString("B")), string.Empty, silent, out log);
        }

        /// <summary>
        /// Removes the installed product.
        /// </summary>
        public bool RemoveMsi(Guid productCode, bool silent)
        {
            string log;
            return RunMsiExec(string.Format("/x {0}", productCode.ToString("B")), string.Empty, silent, out log);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Runs msiexec with a verbose log and returns that log's text. A rollback asked for by
        /// the user is started here, before the next package is touched.
        /// </summary>
        private bool RunMsiExec(string action, string properties, bool silent, out string log)
        {
            log = string.Empty;
            CyCoreProgressMgr progress = CyCoreProgressMgr.GetProgressMgr();
            if (progress.Currentphase == BrileRaPhase.REQUEST_ROLLBACK_PHASE)
            {
                progress.Currentphase = BrileRaPhase.ROLLBACK_PHASE;
                return ReportError(1602);
            }
            if (!BrileRaUtils.GetUtils().CheckIfApplicationRunning(m_productExeList))
            {
                return ReportError(32);
            }
            string logFile = Path.GetTempFileName();
            try
            {
                ProcessStartInfo start = new ProcessStartInfo(MSIEXEC,
                    string.Format("{0} {1} /l*v \"{2}\"{3}", action, silent ? "/qn" : "/qb", logFile, properties));
                start.UseShellExecute = false;
                start.CreateNoWindow = true;
                int exitCode;
                using (Process proc = Process.Start(start))
                {
                    proc.WaitForExit();
                    exitCode = proc.ExitCode;
                }
                log = File.ReadAllText(logFile);
                // The log has the whole code where the host keeps only 8 bits of the exit status.
                Match returned = Regex.Match(log, @"MainEngineThread is returning (\d+)");
                if ((exitCode != 0) && returned.Success)
                {
                    exitCode = int.Parse(returned.Groups[1].Value);
                }
                // 3010 and 1641: done, a restart is needed or under way.
                if ((exitCode == 0) || (exitCode == 3010) || (exitCode == 1641))
                {
                    return true;
                }
                return ReportError(exitCode);
            }
            catch (Exception e)
            {
                CyCoreErrorMgr.GetInstance().SetErrorMsg(new CyErr(e).Message, CyErrorMsgType.INFORMATION);
                return false;
            }
            finally
            {
                File.Delete(logFile);
            }
        }

        private bool ReportError(int exitCode)
        {
            string key;
            string message = null;
            if (m_errorKeys.TryGetValue(exitCode, out key))
            {
                message = CyMsiHandlerResource.ResourceManager.GetString(key, CyMsiHandlerResource.Culture);
            }
            if (message == null)
            {
                message = string.Format("Windows Installer error {0}", exitCode);
            }
            CyCoreErrorMgr.GetInstance().SetErrorMsg(message, CyErrorMsgType.INFORMATION);
            return false;
        }
        #endregion
    }
}
