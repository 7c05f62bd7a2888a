/*
 * A post-install command, shown as a checkbox ticked by default, that creates a desktop shortcut
 * by passing the product name twice and the version to BrileRaUtils.AddDesktopShortCut, and always
 * reports success.
 */
using System.Windows.Forms;

namespace Galdenia.BrileRa.Core
{
    public class CyAddDesktopShortcutCommand : BrileRaCommand
    {
        private string m_productName;
        private string m_productVersion;

        public CyAddDesktopShortcutCommand(string productName, string productVersion)
        {
            m_productName = productName;
            m_productVersion = productVersion;
            m_checkBoxDefaultState = true;
            m_checkBoxName = "Add Desktop Shortcut";
        }

        public override bool Execute()
        {
            BrileRaUtils.AddDesktopShortCut(m_productName, m_productName, m_productVersion);

            return true;
        }
    }
}
