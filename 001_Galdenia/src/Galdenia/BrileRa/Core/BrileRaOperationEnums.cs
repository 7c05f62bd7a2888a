/*
 * Enums for installer operations, version state, user responses and update-check results. No
 * explicit values are set, so each member's number is its position, starting at zero.
 */
namespace Galdenia.BrileRa.Core
{
    public enum BrileRaOperation
    {
        /// <summary>
        /// The trailing _ZZZ_ entry in this enum and in CyUserResponse holds the count of the real
        /// members (11 and 7).
        /// </summary>
        DOWNLOAD_INSTALL,
        CHECK_FOR_UPDATES,
        FIRST_INSTALL_MODE,
        MAINTAINACE_MODE,
        FINISH_PAGE,
        PRODUCT_UPDATE_MODE,
        CUSTOM_INSTALLATION,
        UPDATE_MAITAINANCE_MODE,
        LICENSE_MODE,
        PRODUCT_UNINSTALL,
        INSTALLER_MANDATORY_UPDATE,
        _ZZZ_
    }

    public enum VERSION_STATE
    {
        NOT_INSTALLED, //0
        INSTALLED,  //1
        WILL_REMOVE,   //2
        WILL_INSTALL,  //3
        PARTIAL_INSTALL  //4

    }
    public enum CyUserResponse
    {
        NEXT,
        BACK,
        CANCEL,
        CUSTOM,
        YES,
        NO,
        OK,
        _ZZZ_
    }

    public enum CyUpdateManagerReturnCode
    {
        NO_UPDATE,
        UPDATE,
        ERROR
    }

}
