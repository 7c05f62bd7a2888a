/*
 * Enums for installer return codes, run mode, phase, per-package task, message kind, installation
 * type, prerequisite state, package format and delivery type. Only BrileRaReturnCode sets explicit
 * values, and some of them repeat.
 */
using System.Windows.Forms;

namespace Galdenia.BrileRa.Core
{
    public enum BrileRaReturnCode
    {
        /// <summary>
        /// Members share numbers, so comparison cannot tell them apart: SUCCESS equals
        /// NO_UPDATES_AVAILABLE (0) and ERROR equals UPDATE_AVAILABLE (1). A cast or ToString of 1
        /// may show either name.
        /// </summary>
        SUCCESS = 0,
        CANCELLED = -1,
        UPDATE_AVAILABLE = 1,
        ERROR = 1,
        NO_UPDATES_AVAILABLE = 0,
        UN_INSTALLSETUP = 5
    }

    public enum BrileRaMode
    {
        SILENT,
        GUI
    }

    public enum BrileRaPhase
    {
        DOWNLOAD_PHASE,
        INSTALL_PHASE,
        ROLLBACK_PHASE,
        REQUEST_ROLLBACK_PHASE
    }

    public enum BrileRaTask
    {
        INSTALLED,
        UNINSTALLED,
        TO_INSTALL,
        TO_UNINSTALL,
        REPAIR
    }

    public enum CyErrorMsgType
    {
        INFORMATION,
        BLOCKING_ERROR_RETURN,
        USER_RESPONSE_REQUIRED_TO_CONTINUE,
    }

    public enum CyInstallationType
    {
        TYPICAL,
        COMPLETE,
        /// <summary>
        /// With no explicit values, CUSTOM is 2 and _ZZZ_ is 7, the count of the members before it.
        /// </summary>
        CUSTOM,REMOVE,REPAIR,UPDATE,INFO,_ZZZ_
    }

    public enum CyPrerequisiteState
    {
        INSTALLED,UPDATE_REQUIRED,UPDATE_ONLY_PRODUCT,NOT_INSTALLED
    }

    public enum BrileRaType
    {
        MSI,
        EXE,
        NOT_SPECIFIED
    }

    public enum BrileRaPackageType
    {
        CD,
        SINGLE_PACKAGE,
        WEB
    }
}
