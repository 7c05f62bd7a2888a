/*
 * Contract exposing one flag named CySmartKitInfoXml to the installer.
 */
namespace Galdenia.BrileRa.Core
{
    public interface ICySmartKit
    {
        bool CySmartKitInfoXml { get; }
    }
}
