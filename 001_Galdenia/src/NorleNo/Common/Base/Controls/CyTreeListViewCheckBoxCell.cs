/*
 * A tree-list cell showing a centred check box. While idle it is painted with CheckBoxRenderer
 * from m_state. For editing it creates a hidden, auto-sized CheckBox. DrawDummyControl records the
 * cell size, and ResetEditablePosition later uses it to centre the real check box. ActivateControl
 * flips m_state and pushes it to the check box. The box's CheckStateChanged handler copies its
 * state back and raises the public CheckStateChanged event under m_eventLock.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace NorleNo.Common.Base.Controls
{
    public class CyTreeListViewCheckBoxCell : CyTreeListViewCell
    {
        #region Members
        private CheckBox m_editControl;
        private String m_text;
        private bool m_state;
        /// <summary>
        /// Both stay 0 until DrawDummyControl runs. Before the first paint, ResetEditablePosition
        /// centres against a zero-sized cell: a 15-pixel-wide control gets an offset of -7.
        /// </summary>
        private int m_cellWidth;
        private int m_cellHeight;
        #endregion

        #region Events
        private event EventHandler m_CheckStateChanged;
        public event EventHandler CheckStateChanged
        {
            add
            {
                lock (m_eventLock)
                {
                    m_CheckStateChanged += value;
                }
            }
            remove
            {
                lock (m_eventLock)
                {
                    m_CheckStateChanged -= value;
                }
            }
        }
        #endregion

        #region Constructors
        public CyTreeListViewCheckBoxCell(bool editable)
            : this(string.Empty, Color.Empty, Color.Empty, new Font(FontFamily.GenericSansSerif, 8.0F), editable, false)
        {           
        }
        
        /// <summary>
        /// The cell starts unchecked whatever text is given.
        /// </summary>
        public CyTreeListViewCheckBoxCell(string text, Color fore, Color back, Font font, bool editable, bool strViewer)
            : base(fore, back, font, editable)
        {
            m_text = text;            
            m_state = false;                      
        }
        #endregion

        #region Properties
        /// <summary>
        /// The control to be used for editing the cell.
        /// </summary>
        public override Control EditControl
        {
            get 
            { 
                return m_editControl; 
            }
        }        

        public override string Text
        {
            get
            {
                return m_text;
            }
            // Refreshes the whole tree view so the painted text updates. The text of an existing
            // edit control is left as it was.
            set
            {                
                m_text = value;                
                if (Parent != null && Parent.TreeView != null)
                {
                    Parent.TreeView.Refresh();
                }
            }
        }

        public bool Checked
        {
            get
            {
                return m_state;
            }
            // Only stores the state. The edit control, the CheckStateChanged event and the painted
            // cell update later, on the next GenerateControl or repaint.
            set
            {
                m_state = value;
            }
        }
        #endregion

        #region Methods
        protected internal override void DrawDummyControl(Graphics g, Rectangle cellBounds, Font font, TextFormatFlags flags)
        {
            CheckBoxState temp;
            Size glyphSize;

            if (m_state)
            {
                temp = CheckBoxState.CheckedNormal;
            }
            else
            {
                temp = CheckBoxState.UncheckedNormal;
            }

            glyphSize = CheckBoxRenderer.GetGlyphSize(g, temp);
            // The glyph is centred. In a 60x20 cell with a 13x13 glyph, it sits 23 pixels right of
            // Left and 3 pixels below Top.
            Point glyphLocation = new Point(cellBounds.Left + (cellBounds.Width - glyphSize.Width) / 2, cellBounds.Top + (cellBounds.Height - glyphSize.Height) / 2);
            m_cellWidth = cellBounds.Width;
            m_cellHeight = cellBounds.Height;
            // The whole cell is passed as the text bounds, and the box is drawn as focused.
            CheckBoxRenderer.DrawCheckBox(g, glyphLocation, cellBounds, m_text, font, flags, true, temp);            
        }

        protected internal override void GenerateControl()
        {
            m_editControl = new CheckBox();                      
            m_editControl.Appearance = Appearance.Normal;
            m_editControl.UseVisualStyleBackColor = true;
            m_editControl.Visible = false;
            m_editControl.AutoSize = true;
            m_editControl.Enabled = true;
            m_editControl.Text = m_text;
            // Checked is set before the handler is attached on the next lines, so this initial
            // value raises no event.
            m_editControl.Checked = m_state;
            base.GenerateControl();
            m_editControl.CheckStateChanged += new EventHandler(m_editControl_CheckStateChanged);
        }

        /// <summary>
        /// Resets the editable position of the control, to the appropriate place in the control
        /// </summary>
        /// <param name="parent">The parent object</param>
        /// <param name="node">The node whose position has to be changed</param>
        /// <param name="cell">The associated cell in the node</param>
        internal override void ResetEditablePosition(CyTreeListControl parent, CyTreeListViewNode node, int cell)
        {
            // A 60-pixel cell with a 15-pixel control gives a horizontal offset of 22. The
            // vertical centring then adds to the Top set by the base call: a 20-pixel cell and a
            // 17-pixel control add 1.
            base.ResetEditablePosition(parent, node, cell, (m_cellWidth- m_editControl.Width) / 2);
            m_editControl.Top = m_editControl.Top + (m_cellHeight - m_editControl.Height) / 2;
        }

        private void m_editControl_CheckStateChanged(object sender, EventArgs e)
        {
            // m_state is updated before raising, so handlers that read Checked see the new value.
            m_state = m_editControl.Checked;
            CyBasic.RaiseEvent(m_CheckStateChanged, m_editControl, e, m_eventLock);
        }

        protected internal override void ActivateControl()
        {
            // Setting Checked to the flipped value makes the CheckBox fire CheckStateChanged. The
            // handler above then resyncs m_state and raises the public event once.
            m_state = !m_state;
            m_editControl.Checked = m_state;
        }

        protected internal override void OptionsImageClicked()
        {
        }

        /// <summary>
        /// Returns null, so the cell has no options image, and OptionsImageClicked does nothing.
        /// </summary>
        protected internal override Image OptionsImage
        {
            get
            {
                return null;
            }
        }
        #endregion
    }
}
