/*
 * Shows a string in a modal dialog that is built once and then reused. On its first call, Show
 * builds the form, a close button, a word-wrap check box and a RichTextBox, and keeps them in
 * static fields. Every call then loads the text, sets read-only from the editable flag and opens
 * the dialog. The check box sets word wrapping through its CheckedChanged handler, and Show copies
 * its state again before each display, so the wrap choice carries over between calls.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace NorleNo.Common.Base.Controls
{
    static class CyStringViewer
    {
        /// <summary>
        /// Share of the screen working area the dialog takes, capped by MAX_WIDTH and MAX_HEIGHT; a
        /// 1920x1040 area gives 1152x624 at 0.6, so the caps give 480x320.
        /// </summary>
        private const double SCALE = 0.6;
        /// <summary>
        /// Pixel margin between the controls and the client edges; the button row and text box use
        /// twice this on the right and bottom.
        /// </summary>
        private const int BORDER = 3;
        private const int MAX_WIDTH = 480;
        private const int MAX_HEIGHT = 320;

        private static RichTextBox m_txtBox;
        private static Form m_form;
        private static CheckBox m_chkWrap;
        private static Button m_btnClose;

        private static void Initialize()
        {
            //make the form
            m_form = new Form();
            m_form.Text = CyTreeListViewResource.CyStringViewerTitle;
            m_form.MinimizeBox = false;
            m_form.ShowIcon = false;
            m_form.ShowInTaskbar = false;
            m_form.StartPosition = FormStartPosition.CenterParent;
            Size size = Screen.GetWorkingArea(m_form).Size;
            m_form.Width = (int)System.Math.Min(size.Width * SCALE, MAX_WIDTH);
            m_form.Height = (int)System.Math.Min(size.Height * SCALE, MAX_HEIGHT);

            //make the close button
            m_btnClose = new Button();
            m_btnClose.Text = CyTreeListViewResource.CyStringViewerClose;
            // Clicking it, like Escape, closes the modal dialog.
            m_btnClose.DialogResult = DialogResult.Cancel;
            m_form.CancelButton = m_btnClose;
            // Placed from the client size in the bottom right corner and anchored there, so it
            // follows that corner when the dialog is resized.
            m_btnClose.Left = m_form.ClientSize.Width - m_btnClose.Width - 2 * BORDER;
            m_btnClose.Top = m_form.ClientSize.Height - m_btnClose.Height - 2 * BORDER;
            m_btnClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            m_form.Controls.Add(m_btnClose);

            //make wordwrap toggle
            m_chkWrap = new CheckBox();
            m_chkWrap.Text = CyTreeListViewResource.CyStringViewerWrap;
            m_chkWrap.Checked = true;
            m_chkWrap.Left = BORDER;
            m_chkWrap.Top = m_btnClose.Top;
            m_chkWrap.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            m_form.Controls.Add(m_chkWrap);

            //adding RichTextBox to be able to handle bigger strings
            m_txtBox = new RichTextBox();
            m_txtBox.Left = BORDER;
            m_txtBox.Top = BORDER;
            m_txtBox.Width = m_form.ClientSize.Width - 2 * BORDER;
            // The text box ends one margin above the button row (the check box shares the button's
            // Top), and the four-way anchor makes it grow with the form.
            m_txtBox.Height = m_btnClose.Top - BORDER;
            m_txtBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            m_form.Controls.Add(m_txtBox);

            //connect the event handlers
            m_chkWrap.CheckedChanged += new EventHandler(m_chkWrap_CheckedChanged);
        }

        static void m_chkWrap_CheckedChanged(object sender, EventArgs e)
        {
            m_txtBox.WordWrap = m_chkWrap.Checked;
        }

        internal static void Show(string txt, bool editable)
        {
            // Built on the first call only; later calls reuse the same form and controls, so the
            // text, read-only state and colour below overwrite whatever the previous call left.
            if (m_form == null)
            {
                Initialize();
            }
            m_txtBox.WordWrap = m_chkWrap.Checked;
            m_txtBox.Text = txt;
            m_txtBox.ReadOnly = !editable;
            m_txtBox.BackColor = System.Drawing.Color.White;
            m_form.ShowDialog();
        }
    }
}
