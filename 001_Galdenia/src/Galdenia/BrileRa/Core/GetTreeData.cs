/*
 * Read-only contract for two title strings and body text shown by tree items.
 */
using System.Windows.Forms;

namespace Galdenia.BrileRa.Core
{
    public interface GetTreeData
    {
        string GetTitle1 { get; }
        string GetTitle2 { get; }
        string GetBodyText { get; }
    }
}
