using System.Drawing;

namespace Galdenia.BrileRa.Core
{
    /// <summary>
    /// This interface is used to customize some of the GUI aspects of the installer GUI.
    /// </summary>
    public interface ICyWizardCustomizer_v1
    {
        /// <summary>
        /// Overriden Copyright lable text
        /// </summary>
        string CopyrightLabelText { get; }

        /// <summary>
        /// Overriden Copyright lable foreground color
        /// </summary>
        Color CopyrightLabelForeColor { get; }

    }
}
