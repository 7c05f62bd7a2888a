/*
 * Supplies two title strings and a body text, all read-only.
 */
namespace Galdenia.Installerlibs
{
    public interface GetTreeData
    {
        string GetTitle1
        {
            get;
        }

        string GetTitle2
        {
            get;
        }

        string GetBodyText
        {
            get;
        }
    }
}
