/*
 * Names the installer operations: install, uninstall and repair.
 */
namespace Galdenia.Installerlibs
{
    public enum BrileRaOperation
    {
        INSTALL,
        UNINSTALL,
        REPAIR
    }
}
