/*
 * Defines the cells shown in the columns of a tree list row: an abstract base holding colours,
 * font, column span, enabled and edit flags, and two concrete cells whose editors are a drop-down
 * list or a text box. The owning control calls DrawCell to paint a cell that is not being edited.
 * Edit calls GenerateControl to build a fresh editor, parents it to the control and lays it over
 * the cell's columns through ResetEditablePosition. Each cell keeps its own text, which the Text
 * setters push into the editor once one exists, then invalidate the owning node. Editor events are
 * re-raised through CyBasic.RaiseEvent under the shared m_eventLock.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace NorleNo.Common.Base.Controls
{
    /// <summary>
    /// Custom TreeListView cell
    /// </summary>
    public abstract class CyTreeListViewCell
    {
        private string m_toolTipText = string.Empty;

        private Color m_fore;
        private Color m_back;
        private Font m_font;
        private bool m_editable;
        /// <summary>
        /// When true, DrawCell also paints a look-alike editor over the cell through
        /// DrawDummyControl.
        /// </summary>
        private bool m_AlwaysEditable;
        /// <summary>
        /// Number of header columns the cell covers; starts at 1, and ResetEditablePosition sums it
        /// over earlier cells to find where this cell begins.
        /// </summary>
        private int m_colSpan;
        /// <summary>
        /// When false, DrawCell paints the text in DarkGray; GenerateControl overwrites it with
        /// IsEditable.
        /// </summary>
        private bool m_enabled;
        private bool m_OverrideEditMode;

        /// <summary>
        /// The node holding this cell as a subitem, set by the node's AddSubitem; the Text setters
        /// use it to invalidate the row.
        /// </summary>
        private CyTreeListViewNode m_parent;

        //support a generic Tag property to be associated with the node
        private object m_Tag;

        /// <summary>
        /// Shared by the derived cells' event accessors and their RaiseEvent calls, so adding,
        /// removing and raising handlers are serialized on one object.
        /// </summary>
        protected internal object m_eventLock = new object();

        /// <summary>
        /// Gets or sets the contents of this cell.
        /// </summary>
        public abstract string Text { get; set; }

        /// <summary>
        /// Gets a control to use when editing this control.
        /// </summary>
        public abstract Control EditControl
        {
            get;
        }

        /// <summary>
        /// Option image
        /// </summary>
        protected internal abstract Image OptionsImage
        {
            get;
        }

        /// <summary>
        /// Option image has been clicked
        /// </summary>
        protected internal abstract void OptionsImageClicked();

        /// <summary>
        /// Empty colours mean "use the control's" in DrawCell, so a cell built this way inherits
        /// the control's fore and back colours.
        /// </summary>
        public CyTreeListViewCell(bool editable) :
            this(System.Drawing.Color.Empty, System.Drawing.Color.Empty, new Font(FontFamily.GenericSansSerif, 8), editable)
        {

        }

        public CyTreeListViewCell(System.Drawing.Color fore, System.Drawing.Color back, Font font, bool editable)
        {
            m_fore = fore;
            m_back = back;
            m_font = font;
            m_editable = editable;
            m_colSpan = 1;
            m_OverrideEditMode = false;
            // Starts enabled so a new cell paints with its normal fore colour until
            // GenerateControl changes that.
            ControlEnabled = true;
        }

        public string ToolTipText
        {
            get
            {
                return m_toolTipText;
            }
            set
            {
                m_toolTipText = value;
            }
        }

        public CyTreeListViewNode Parent
        {
            get
            {
                return this.m_parent;
            }
            set
            {
                this.m_parent = value;
            }
        }

        public bool ControlEnabled
        {
            get
            {
                return this.m_enabled;
            }
            set
            {
                this.m_enabled = value;
            }
        }

        public bool OverrideEditMode
        {
            get
            {
                return this.m_OverrideEditMode;
            }
            set
            {
                this.m_OverrideEditMode = value;
            }
        }

        /// <summary>
        /// Gets or sets the foreground color of this cell.
        /// </summary>
        public System.Drawing.Color ForeColor
        {
            get
            {
                return this.m_fore;
            }
            set
            {
                this.m_fore = value;
            }
        }

        /// <summary>
        /// Gets or sets the background color of this cell.
        /// </summary>
        public System.Drawing.Color BackColor
        {
            get
            {
                return this.m_back;
            }
            set
            {
                this.m_back = value;
            }
        }

        /// <summary>
        /// Gets or sets the font of this cell.
        /// </summary>
        public System.Drawing.Font Font
        {
            get
            {
                return this.m_font;
            }
            set
            {
                this.m_font = value;
            }
        }

        /// <summary>
        /// Gets or sets whether this cell is editable.
        /// </summary>
        public bool IsEditable
        {
            get
            {
                return this.m_editable;
            }
            set
            {
                this.m_editable = value;
            }
        }

        /// <summary>
        /// Gets or sets the generic Tag property
        /// </summary>
        public object Tag
        {
            get
            {
                return this.m_Tag;
            }
            set
            {
                this.m_Tag = value;
            }
        }

        /// <summary>
        /// Get or set whether this cell is always editable
        /// </summary>
        public bool AlwaysEditable
        {
            get
            {
                return this.m_AlwaysEditable;
            }
            set
            {
                this.m_AlwaysEditable = value;
            }
        }

        /// <summary>
        /// Gets or sets the columns that this cell spans.
        /// </summary>
        public int ColSpan
        {
            get
            {
                return this.m_colSpan;
            }
            set
            {
                this.m_colSpan = value;
            }
        }

        /// <summary>
        /// Places a square of ErrorIconSize at the cell's right edge, inset by the border width
        /// plus 3 px and moved further left by the options image's width. Example: Right 200, icon
        /// 16, border 1 and a 16 px image give left 200-16-1-3-16 = 164.
        /// </summary>
        internal System.Drawing.Rectangle GetErrorIconBounds(Rectangle cellBounds, Image optionsImage, CyTreeListControl parent)
        {
            //right hand side, give it a few px for a non cramped view
            int left = (cellBounds.Right - parent.ErrorIconSize) - parent.BorderWidth - 3;
            if (optionsImage != null)
            {
                left -= optionsImage.Width;
            }

            //Center
            int top = cellBounds.Top + ((parent.ItemHeight - parent.ErrorIconSize) / 2);

            // Top centres the icon on ItemHeight, not on cellBounds.Height; an ItemHeight of 20
            // and an icon of 16 start it 2 px below the cell top, and odd differences round down.
            Rectangle bounds = new Rectangle(
                left, top,
                parent.ErrorIconSize, parent.ErrorIconSize);

            return bounds;
        }

        internal void DrawCell(Graphics g, Rectangle cellBounds, bool selected, CyTreeListControl parent)
        {
            SolidBrush brush;
            Color foreColor;

            //Improved this so it properly uses cell colours if set
            Font font = (this.Font != null) ? this.Font : parent.Font;
            // An empty cell fore colour falls back to the control's, and a disabled cell replaces
            // either with DarkGray.
            Color color = this.ForeColor;
            Color parentForeColor;
            parentForeColor = color.IsEmpty ? parent.ForeColor : this.ForeColor;

            parentForeColor = ControlEnabled ? parentForeColor : System.Drawing.Color.DarkGray;
            // A selected cell in a focused control uses the selection fore colour, even when
            // disabled; without focus it keeps the normal or gray colour.
            if (selected)
            {
                //determine back color based on focus
                if (parent.ContainsFocus)
                {
                    brush = new System.Drawing.SolidBrush(parent.TreeSelectionWithFocusColor);
                    foreColor = parent.TreeSelectionForeColor;
                }
                else
                {
                    brush = new System.Drawing.SolidBrush(parent.TreeSelectionWithoutFocusColor);
                    foreColor = parentForeColor;
                }

                // Selected cells draw with a new Font built from the cell font in the control's
                // selected-node style.
                font = new Font(font, parent.SelectedNodeFontStyle);
            }
            else
            {
                // Unselected cells fill with their own back colour, or with the control's when
                // that is empty.
                brush = new System.Drawing.SolidBrush(this.BackColor.IsEmpty ? parent.BackColor : this.BackColor);
                foreColor = parentForeColor;
            }

            g.FillRectangle(brush, cellBounds);
            // The brush is created on each call, so it is disposed as soon as the fill is done.
            brush.Dispose();
            if (this.OptionsImage != null)
            {
                // The image sits against the right edge, centred vertically; a 20 px cell and a 16
                // px image put it 2 px below the top.
                Point imagePoint = new Point(
                    cellBounds.Right - this.OptionsImage.Width,
                    cellBounds.Top + ((cellBounds.Height - this.OptionsImage.Height) / 2));

                // The text is clipped to the width left of the image so the two do not overlap.
                Rectangle textBounds = new Rectangle(cellBounds.Left, cellBounds.Top, cellBounds.Width - this.OptionsImage.Width, cellBounds.Height);

                TextRenderer.DrawText(g, this.Text, font, textBounds, foreColor, parent.TextFlags);
                g.DrawImage(this.OptionsImage, imagePoint);
            }
            else
            {
                TextRenderer.DrawText(g, this.Text, font, cellBounds, foreColor, parent.TextFlags);
            }

            if (AlwaysEditable)
            {
                // Drawn last so the fake editor covers the text painted above.
                DrawDummyControl(g, cellBounds, font, parent.TextFlags);
            }
        }

        /// <summary>
        /// Copies the cell's font, colours, tag and editability onto the editor. Derived classes
        /// create their control first and then call this, because EditControl is null before that.
        /// It also sets ControlEnabled to IsEditable, so a read-only cell paints gray afterwards.
        /// </summary>
        protected internal virtual void GenerateControl()
        {
            this.EditControl.Font = this.Font;
            this.EditControl.ForeColor = this.ForeColor;
            this.EditControl.BackColor = this.BackColor;
            this.EditControl.Enabled = IsEditable;
            ControlEnabled = IsEditable;
            this.EditControl.Tag = Tag;
        }

        /// <summary>
        /// Disposes the current editor; Edit builds a new one through GenerateControl each time.
        /// </summary>
        protected internal void DestroyControl()
        {
            this.EditControl.Dispose();
        }

        /// <summary>
        /// Empty here; DrawCell calls it only for AlwaysEditable cells, and the option cell
        /// overrides it.
        /// </summary>
        protected internal virtual void DrawDummyControl(Graphics g, Rectangle cellBounds, Font font, TextFormatFlags flags)
        {
        }

        /// <summary>
        /// Does nothing here; the option cell's override drops its list down.
        /// </summary>
        protected internal virtual void ActivateControl()
        {
        }

        /// <summary>
        /// Starts editing, sized to the column header size
        /// </summary>
        /// <param name="node"></param>
        /// <param name="cell"></param>
        /// <param name="parent"></param>
        internal void Edit(CyTreeListViewNode node, int cell, CyTreeListControl parent)
        {
            // The editor is recreated on every edit and parented to the control before it is
            // positioned, since the position is worked out from the control's column header and
            // node bounds.
            this.GenerateControl();
            this.EditControl.Parent = parent;

            ResetEditablePosition(parent, node, cell);
            // Shown only after sizing; both derived GenerateControl overrides create the editor
            // hidden.
            this.EditControl.Visible = true;
        }

        /// <summary>
        /// Lays the editor over the header columns this cell spans. The first column is the sum of
        /// the ColSpan values of the earlier cells. Example: earlier spans of 1 and 2 give pt 3,
        /// and a span of 2 ends at column 4. The editor runs from one pixel past column pt's left
        /// edge plus shift to column 4's right edge.
        /// </summary>
        internal void ResetEditablePosition(CyTreeListControl parent, CyTreeListViewNode node, int cell, int shift)
        {
            if (EditControl != null)
            {
                int pt = 0;

                // Reads node[0] through node[cell-1], so cell must not exceed the node's subitem
                // count.
                for (int i = 0; i < cell; i++)
                {
                    pt += node[i].ColSpan;
                }

                Rectangle cols = parent.ColumnHeader.GetBounds(pt);
                Rectangle cole = parent.ColumnHeader.GetBounds(pt + this.ColSpan - 1);

                this.EditControl.Left = cols.Left + 1 + shift;
                // The width runs to the right edge of the last spanned column, so any shift
                // narrows the editor rather than pushing it past that edge.
                this.EditControl.Width = cole.Right - this.EditControl.Left;

                //since the control sizes change based on the content, we need to make sure
                //the control is not wider than the treeview and contained in the same region as the cell
                if (this.EditControl.Right > parent.Width)
                {
                    // Example: a control 300 wide and an editor ending at 320 lose 20 px, so the
                    // editor ends at the control's edge.
                    this.EditControl.Width -= this.EditControl.Right - parent.Width;
                }

                // Top and height come from the node's Bounds, the row's rectangle inside the
                // control.
                this.EditControl.Top = node.Bounds.Location.Y;

                //adjust one pixel to ensure proper containment
                this.EditControl.Height = node.Bounds.Height - 1;
            }
        }

        internal virtual void ResetEditablePosition(CyTreeListControl parent, CyTreeListViewNode node, int cell)
        {
            // For the first cell of a node with children, the editor is shifted right by the
            // node's Bounds.Left; every other cell uses no shift.
            if (cell == 0 && node.Nodes.Count > 0)
            {
                ResetEditablePosition(parent, node, cell, node.Bounds.Left);
            }
            else
            {
                ResetEditablePosition(parent, node, cell, 0);
            }
        }
    }

    /// <summary>
    /// An option Cell.
    /// </summary>
    public class CyTreeListViewOptionCell : CyTreeListViewCell
    {
        /// <summary>
        /// Null until GenerateControl runs; Text and SelectedItem check it and otherwise work on
        /// m_text.
        /// </summary>
        private System.Windows.Forms.ComboBox m_editControl;
        /// <summary>
        /// The items to offer; enumerated in the constructor and again each time an editor is
        /// built.
        /// </summary>
        private System.Collections.IEnumerable m_enum;
        private string m_text;
        /// <summary>
        /// Default entry exactly as given; when it is non-empty, GenerateControl adds it ahead of
        /// the m_enum items.
        /// </summary>
        private string m_defText;

        private event EventHandler m_SelectedIndexChanged;

        public event EventHandler SelectedIndexChanged
        {
            add
            {
                lock (m_eventLock)
                {
                    m_SelectedIndexChanged += value;
                }
            }
            remove
            {
                lock (m_eventLock)
                {
                    m_SelectedIndexChanged -= value;
                }
            }
        }

        public CyTreeListViewOptionCell(System.Collections.IEnumerable enums, bool editable)
            : this(enums, string.Empty, System.Drawing.Color.Empty, System.Drawing.Color.Empty, new Font(FontFamily.GenericSansSerif, 8), editable)
            {
            }

        public CyTreeListViewOptionCell(System.Collections.IEnumerable enums, string defaultEntry, bool editable)
            : this(enums, defaultEntry, System.Drawing.Color.Empty, System.Drawing.Color.Empty, new Font(FontFamily.GenericSansSerif, 8), editable)
            {
            }

        /// <summary>
        /// The starting text is defaultEntry, or the first item's string when defaultEntry is null
        /// or empty; an empty sequence leaves m_text null.
        /// </summary>
        public CyTreeListViewOptionCell(System.Collections.IEnumerable enums, string defaultEntry, System.Drawing.Color fore, System.Drawing.Color back, Font font, bool editable)
            :
            base(fore, back, font, editable)
        {
            this.m_enum = enums;
            if (string.IsNullOrEmpty(defaultEntry))
            {
                // Takes the first element only, then leaves the loop.
                foreach (object o in enums)
                {
                    this.m_text = o.ToString();
                    break;
                }
            }
            else
            {
                this.m_text = defaultEntry;
            }
            m_defText = defaultEntry;
        }

        public override System.Windows.Forms.Control EditControl
        {
            get
            {
                return this.m_editControl;
            }
        }

        protected internal override Image OptionsImage
        {
            get
            {
                return null;
            }
        }

        public override string Text
        {
            get
            {
                return this.m_text;
            }
            set
            {
                this.m_text = value;
                if (this.m_editControl != null)
                {
                    // Keeps the editor's selection in step with the stored text while an editor
                    // exists.
                    this.m_editControl.SelectedItem = value;
                }

                if (this.Parent != null)
                {
                    this.Parent.Invalidate();
                }
            }
        }

        /// <summary>
        /// Returns the editor's selection when it has one, otherwise the stored text. The setter
        /// changes m_text only while no editor exists, and it refreshes the whole tree view rather
        /// than one row.
        /// </summary>
        public object SelectedItem
        {
            get
            {
                if (this.m_editControl != null && this.m_editControl.SelectedItem != null)
                {
                    return this.m_editControl.SelectedItem;
                }
                return this.Text;
            }
            set
            {
                if (this.m_editControl != null)
                {
                    this.m_editControl.SelectedItem = value;
                }
                else
                {
                    this.m_text = value.ToString();
                }
                if (Parent != null && Parent.TreeView != null)
                {
                    Parent.TreeView.Refresh();
                }
            }
        }
        /// <summary>
        /// Builds a new drop-down list holding the default entry, if any, followed by every m_enum
        /// item. It selects the stored text, keeps the list hidden for Edit to show and hooks the
        /// selection event. Then the base copies the colours, font, tag and editability onto it.
        /// </summary>
        protected internal override void GenerateControl()
        {
            this.m_editControl = new System.Windows.Forms.ComboBox();
            this.m_editControl.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;

            if (m_defText != null && string.Empty != m_defText)
            {
                this.m_editControl.Items.Add(m_defText);
            }
            foreach (object o in m_enum)
            {
                this.m_editControl.Items.Add(o);
            }
            // Selection happens after the items are filled so the stored text can be matched
            // against them.
            m_editControl.SelectedItem = this.m_text;
            this.m_editControl.Visible = false;
            this.m_editControl.SelectedIndexChanged += new EventHandler(m_editControl_SelectedIndexChanged);

            base.GenerateControl();
        }

        void m_editControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            CyBasic.RaiseEvent(m_SelectedIndexChanged, m_editControl, e, m_eventLock);
        }

        /// <summary>
        /// Paints a fake combo box: a drop-down button 3 px narrower than the system menu button on
        /// the right, and the text area filling the rest, each 1 px in. Example: a menu button 19
        /// wide and a 100 px cell at x 0 give a 16 px button at x 84 and an 83 px text area at x 1.
        /// </summary>
        protected internal override void DrawDummyControl(Graphics g, Rectangle cellBounds, Font font, TextFormatFlags flags)
        {
            int width = SystemInformation.MenuButtonSize.Width;
            Rectangle buttonBounds = new Rectangle(cellBounds.Right - (width - 3), cellBounds.Y + 1, width - 3, cellBounds.Height - 1);
            Rectangle textBounds = new Rectangle(cellBounds.Left + 1, cellBounds.Y + 1, cellBounds.Width - buttonBounds.Width - 1, cellBounds.Height - 1);

            if (ComboBoxRenderer.IsSupported)
            {
                ComboBoxRenderer.DrawTextBox(g, textBounds, this.m_text, font, flags, System.Windows.Forms.VisualStyles.ComboBoxState.Normal);
                ComboBoxRenderer.DrawDropDownButton(g, buttonBounds, System.Windows.Forms.VisualStyles.ComboBoxState.Normal);
            }
            else
            {
                // Without visual styles only the button is drawn; the text is the one DrawCell
                // painted before this call.
                ControlPaint.DrawComboButton(g, buttonBounds, ButtonState.Normal);
            }

        }

        protected internal override void ActivateControl()
        {
            // Opens the list; GenerateControl must have run first, since m_editControl is null
            // before it.
            this.m_editControl.DroppedDown = true;
        }

        protected internal override void OptionsImageClicked()
        {

        }
    }

    /// <summary>
    /// A textcell
    /// </summary>
    public class CyTreeListViewTextCell : CyTreeListViewCell
    {
        /// <summary>
        /// Null until GenerateControl runs; Text and EnableMultiline keep their values in fields
        /// until then.
        /// </summary>
        private System.Windows.Forms.TextBox m_editControl;
        private string m_text;
        /// <summary>
        /// Set only when the cell is built with strViewer; DrawCell then reserves room for the
        /// image, and OptionsImageClicked opens the full text in CyStringViewer.
        /// </summary>
        private System.Drawing.Image m_optionsImage;
        /// <summary>
        /// The multiline choice made before an editor exists; GenerateControl applies it to the new
        /// box.
        /// </summary>
        private bool m_multiLine;

        public event EventHandler m_TextEntered;

        public event EventHandler TextEntered
        {
            add
            {
                lock (m_eventLock)
                {
                    m_TextEntered += value;
                }
            }
            remove
            {
                lock (m_eventLock)
                {
                    m_TextEntered -= value;
                }
            }
        }

        public CyTreeListViewTextCell(string text, bool editable, bool strViewer) :
            this(text, System.Drawing.Color.Empty, System.Drawing.Color.Empty, new Font(FontFamily.GenericSansSerif, 8), editable, strViewer)
            {
            }

        public CyTreeListViewTextCell(string text, System.Drawing.Color fore, System.Drawing.Color back, Font font, bool editable, bool strViewer) :
            base(fore, back, font, editable)
        {

            this.m_text = text;
            if (strViewer)
            {
                Bitmap b = CyTreeListViewResource.search;
                // Magenta pixels of the icon become transparent before the image is kept for
                // drawing.
                b.MakeTransparent(System.Drawing.Color.Magenta);
                this.m_optionsImage = b;
            }
            else
            {
                this.m_optionsImage = null;
            }
        }

        void m_editControl_Enter(object sender, EventArgs e)
        {
            // Selects the whole text when the editor receives focus.
            m_editControl.SelectAll();
        }

        protected internal override void GenerateControl()
        {
            this.m_editControl = new System.Windows.Forms.TextBox();
            this.m_editControl.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.m_editControl.Visible = false;
            // Goes through the Text setter, so the new box receives the stored text with the caret
            // after its last character, and the row is invalidated.
            this.Text = m_text;
            m_editControl.Multiline = m_multiLine;
            base.GenerateControl();
            // The handlers are attached after the starting text is set, so filling the box does
            // not raise TextEntered.
            m_editControl.Enter += new EventHandler(m_editControl_Enter);
            m_editControl.TextChanged += new EventHandler(m_editControl_TextChanged);
        }

        void m_editControl_TextChanged(object sender, EventArgs e)
        {
            // Raised on every text change with the text box as sender, not only when editing ends.
            CyBasic.RaiseEvent(m_TextEntered, m_editControl, e, m_eventLock);
        }

        public override string Text
        {
            get
            {
                return this.m_text;
            }

            set
            {
                // Stores the text, mirrors it into a live editor with the caret moved after the
                // last character, and repaints the owning row.
                this.m_text = value;
                if (this.m_editControl != null)
                {
                    this.m_editControl.Text = value;
                    this.m_editControl.SelectionStart = value.Length;
                }

                if (this.Parent != null)
                {
                    this.Parent.Invalidate();
                }
            }
        }

        protected internal override System.Drawing.Image OptionsImage
        {
            get
            {
                return this.m_optionsImage;
            }
        }

        public override System.Windows.Forms.Control EditControl
        {
            get
            {
                return this.m_editControl;
            }
        }

        public bool EnableMultiline
        {
            get
            {
                // Reads the live editor when one exists, otherwise the stored flag; the setter
                // updates both.
                return m_editControl != null ? m_editControl.Multiline : m_multiLine;
            }
            set
            {
                if (m_editControl != null)
                {
                    m_editControl.Multiline = value;
                }
                m_multiLine = value;
            }
        }

        /// <summary>
        /// Reads and writes the editor directly, so GenerateControl must have built it first.
        /// </summary>
        public System.Drawing.Color EditControlBackColor
        {
            get { return m_editControl.BackColor; }
            set { m_editControl.BackColor = value; }
        }

        protected internal override void OptionsImageClicked()
        {
            // Opens the modal viewer with the stored text, editable only when the cell is; Show
            // returns nothing, so the cell's text is not changed by it.
            CyStringViewer.Show(this.m_text, this.IsEditable);
        }
    }
}
