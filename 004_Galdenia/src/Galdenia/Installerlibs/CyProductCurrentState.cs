/*
 * Lists the states a product can be in, including an error state.
 */
namespace Galdenia.Installerlibs
{
    public enum CyProductCurrentState
    {
        INSTALLED,
        CURRENT_INSTALLATION,
        NOT_INSTALLED,
        ERROR
    }
}
