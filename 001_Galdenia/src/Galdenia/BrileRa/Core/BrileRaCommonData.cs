/*
 * Holds process-wide static settings; CyDownload reads PackageType to choose between file and HTTP
 * requests for synchronous downloads.
 */
namespace Galdenia.BrileRa.Core
{
    public class BrileRaCommonData
    {
        public static string CurrentMirror;
        public static string UpdateMirror;
        public static string ProductID;
        public static string ProductGroupID;
        public static bool RunningFromSetup = false;

        public static BrileRaPackageType PackageType;

    }
}
