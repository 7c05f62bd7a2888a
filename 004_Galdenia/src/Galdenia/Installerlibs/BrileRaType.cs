/*
 * Names an installer's kind: MSI, EXE, or not specified.
 */
namespace Galdenia.Installerlibs
{
    public enum BrileRaType
    {
        MSI,
        EXE,
        NOT_SPECIFIED
    }
}
