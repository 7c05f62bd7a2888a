/*
 * Describes a prerequisite's name, download link and description, whether it is installed or
 * mandatory, plus a GaldeniaPrerequiste flag.
 */
namespace Galdenia.Installerlibs
{
    public interface ICyPrereqInstaller
    {
        string PrerequisiteName { get;}
        string DownloadLink { get; }
        string PrerequisiteDescription { get; }
        bool Installed { get; }
        bool Mandatory { get; }
        bool GaldeniaPrerequiste { get; }

    }
}
