/*
 * Names how a progress bar advances: smoothly, as a marquee, or frozen.
 */
namespace Galdenia.Installerlibs
{
    public enum CyProgressBarUpdateType
    {
        SMOOTH = 0,
        MARQUEE,
        FREEZE
    }
}
