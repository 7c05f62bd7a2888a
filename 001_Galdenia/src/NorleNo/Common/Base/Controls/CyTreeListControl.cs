using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.ComponentModel.Design;

namespace NorleNo.Common.Base.Controls
{
    /// <summary>
    /// A hierarchical representation of a tree list, where
    /// for each node in the tree, there can be any number of
    /// horizontal sub-items of varying widths.  The heading
    /// for each node's sub-items are represented by a
    /// CyHeader object, which this class takes advantage of.
    /// The CyHeader object allows this control to set up all
    /// the sub-item columns appropriately.
    /// 
    /// This control is built on top of the .NET TreeView control.
    /// Items in event handlers with an e.Node are inheritors of the
    /// TreeNode class.  Most of the events themnselves are overriden
    /// versions of the OnXXX methods from the TreeView class.  We
    /// check the hit test info for each relevant event to find
    /// out which CyTreeListViewNode we're dealing with.
    /// 
    /// Properties derived from the regular TreeView class are:
    /// ShowLines, ShowPlusMinus, and ShowNodeToolTips.
    /// 
    ///In designer view, we have the following aspects that
    ///should take into consideration when dealing with
    ///current items.
    ///

    ///		We should show only top level nodes, that are
    ///		actually expanded to see the data.  So after
    ///		adding certain node the initial designer will
    ///		only contain the header.
    ///
    ///		We should form a kind of rectangular grid and
    ///		not based on any cell count as such, so that
    ///		we can handle composite nodes, with multiple
    ///		instances of a single editor.
    ///
    ///

    ///Share the same common UI functionality, as part
    ///of code library.
    /// 
    /// </summary>
    public class CyTreeListControl : TreeView
    {

        private const int m_borderWidth = 1;
        
        private CyHeader m_header;
        private bool m_showgrid;


        protected CyTreeListViewNodeCollection m_NodeCollection;

        private event EventHandler<CyTreeListViewNodeTextChanged> m_nodeTextChanged;
        public event EventHandler<CyNodeDoubleClickEventArgs> m_nodeDoubleClick;

        private System.ComponentModel.IContainer components;

        private object m_eventLock = new object();

        private TreeNode m_oldSelectedNode;

        private bool m_showChildLines;

        private const int LEFT_SHIFT = 28;
        private const int WIDTH = 10;
        public const int CHILD_INDENT = 19;

        private CyTreeListViewNode m_editNode;
        private int m_editCell;
        private bool m_allowUserToDeleteNodes;
        private ToolTip m_tip;

        // mouse down point used for OnHover tooltip
        private Point m_mouseDown = new Point(0, 0);

        // off-screen painting buffer
        private BufferedGraphics m_bufGfx = null;
        private BufferedGraphicsContext m_bufGfxContext = null;

        // node selection colors
        private Color m_treeSelectionWithFocusColor = SystemColors.Highlight;
        private Color m_treeSelectionWithoutFocusColor = SystemColors.ControlDark;
        private Color m_treeSelectionForeColor = SystemColors.HighlightText;

        // parameters that control how things like
        // the error icon is drawn
        private int m_errIconSize = 12;
        private TextFormatFlags m_textFlags = TextFormatFlags.EndEllipsis;
        FontStyle m_selectedNodeStyle = FontStyle.Bold;

        private int m_currentCell = -1;

        [Flags]
        public enum EditMode
        {
            OnEnter = 1,
            OnF2 = 2,
            OnDoubleClick = 4,
            OnKeystroke = 8,
            Programmatically = 16
        }

        // the cell editing behavior flags
        private EditMode m_editMode = EditMode.OnEnter;

        // default plus/minus expand/collapse button images
        private System.Drawing.Bitmap m_expandedImg =
            NorleNo.Common.Base.Controls.CyTreeListViewResource.Expanded;
        private System.Drawing.Bitmap m_collapsedImg =
            NorleNo.Common.Base.Controls.CyTreeListViewResource.Collapsed;
        const int WM_ERASEBKGND = 20;
        
        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        public CyTreeListControl()
        {
            InitializeComponent();

            using (Graphics g = this.CreateGraphics())
            {
                // set up double-buffering
                m_bufGfxContext = BufferedGraphicsManager.Current;
                // The buffer is one pixel larger than the control in each direction, so drawing on
                // the right and bottom edges (Right - 1, Bottom - 1) stays inside it.
                m_bufGfxContext.MaximumBuffer = new Size(this.Width + 1, this.Height + 1);
                m_bufGfx = m_bufGfxContext.Allocate(g, new Rectangle(0, 0,
                    this.Width + 1, this.Height + 1));

                // The wrapper collection has to exist before the NodeAdded and NodeDeleted
                // handlers are hooked up just below.
                m_NodeCollection = new CyTreeListViewNodeCollection(this, this.Nodes);
            }

            // Adding or deleting nodes resizes the control so that it is exactly as tall as its
            // visible rows; the control is not scrollable, so its height is what shows every row.
            NodeCollection.NodeAdded += new EventHandler<EventArgs>(OnNodesChanged);
            NodeCollection.NodeDeleted += new EventHandler<CyNodeDeletingEventArgs>(OnNodesChanged);

            // use double buffering to avoid nasty
            // flickering whenver the control is
            // resized or refreshed or painted
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw |
                ControlStyles.AllPaintingInWmPaint, true);

            // do not permit full row select, i.e. selecting
            // all subitems if any subitem is selected
            FullRowSelect = false;

            // display plus/minus lines
            ShowPlusMinus = true;
            // show root node connecting line to parent node
            ShowRootLines = true;
                
            // set horizonal lines shown or not
            ShowLines = false;
            ShowGrid = true;

            // Magenta pixels in the plus/minus bitmaps are treated as transparent. This changes
            // the shared resource bitmaps in place.
            m_collapsedImg.MakeTransparent(Color.Magenta);
            m_expandedImg.MakeTransparent(Color.Magenta);

            // create a tooltip object
            m_tip = new ToolTip();
        }

        #region Event handling
        public event EventHandler<CyTreeListViewNodeTextChanged> NodeTextChanged
        {
            add
            {
                lock (this.m_eventLock)
                {
                    this.m_nodeTextChanged += value;
                }
            }
            remove
            {
                lock (this.m_eventLock)
                {
                    this.m_nodeTextChanged -= value;
                }
            }
        }

        public event EventHandler<CyNodeDeletingEventArgs> NodeDeleting
        {
            add
            {
                lock (this.m_eventLock)
                {
                    this.NodeCollection.NodeDeleting += value;
                }
            }
            remove
            {
                lock (this.m_eventLock)
                {
                    this.NodeCollection.NodeDeleting -= value;
                }
            }
        }

        public event EventHandler<CyNodeDeletingEventArgs> NodeDeleted
        {
            add
            {
                lock (this.m_eventLock)
                {
                    this.NodeCollection.NodeDeleted += value;
                }
            }
            remove
            {
                lock (this.m_eventLock)
                {
                    this.NodeCollection.NodeDeleted -= value;
                }
            }
        }

        public event EventHandler<CyNodeDoubleClickEventArgs> NodeColumnDoubleClick
        {
            add
            {
                lock (this.m_eventLock)
                {
                    this.m_nodeDoubleClick += value;
                }
            }
            remove
            {
                lock (this.m_eventLock)
                {
                    this.m_nodeDoubleClick -= value;
                }
            }
        }
        #endregion

        #region Properties

        protected internal CyHeader ColumnHeader
        {
            get { return m_header; }
        }

        /// <summary>
        /// Gets or sets the action for initiating an edit
        /// on a cell.
        /// </summary>
        public EditMode CellEditMode
        {
            get { return m_editMode; }
            set { m_editMode = value; }
        }

        /// <summary>
        /// Determines whether the user should be allowed to
        /// delete CyTreeListViewNodes by pressing the <delete>
        /// or <backspace> key.
        /// </summary>
        public bool AllowUsersToDeleteNodes
        {
            get { return m_allowUserToDeleteNodes; }
            set { m_allowUserToDeleteNodes = value; }
        }

        /// <summary>
        /// How the text is truncated if it doesn't
        /// fit into a cell.  Defaults to '...' ellipsis
        /// at the end if text does not fit.
        /// </summary>
        public TextFormatFlags TextFlags
        {
            get { return m_textFlags; }
            set { m_textFlags = value; }
        }

        /// <summary>
        /// Gets or sets the size of the error icon.
        /// </summary>
        public int ErrorIconSize
        {
            get { return m_errIconSize; }
            set { m_errIconSize = value; Refresh(); }
        }

        /// <summary>
        /// Gets or sets whether the child node
        /// hierarchy should be drawn.
        /// </summary>
        public bool ShowChildLines
        {
            get { return m_showChildLines; }
            set { m_showChildLines = value; }
        }

        /// <summary>
        /// Gets or sets whether node cell borders
        /// should be drawn.
        /// </summary>
        public bool ShowGrid
        {
            get { return m_showgrid; }
            set { m_showgrid = value; }
        }

        /// <summary>
        /// Counts the number of nodes (top-level and child)
        /// in the entire tree regardless of whether they
        /// are expanded.
        /// </summary>
        public int NodeCount
        {
            get { return CountNodes(Nodes); }
        }

        /// <summary>
        /// Gets or sets the UI property to change when a
        /// node is selected.
        /// </summary>
        public FontStyle SelectedNodeFontStyle
        {
            get { return m_selectedNodeStyle; }
            set { m_selectedNodeStyle = value; }
        }

        /// <summary>
        /// Gets or sets the parameter that controls rendering
        /// of a selected node when the control has the keyboard focus.
        /// </summary>
        public Color TreeSelectionWithFocusColor
        {
            get { return m_treeSelectionWithFocusColor; }
            set { m_treeSelectionWithFocusColor = value; }
        }

        /// <summary>
        /// Gets or sets the parameter that controls rendering
        /// of a selected node when the control does not have the
        /// keyboard focus.
        /// </summary>
        public Color TreeSelectionWithoutFocusColor
        {
            get { return m_treeSelectionWithoutFocusColor; }
            set { m_treeSelectionWithoutFocusColor = value; }
        }
        /// <summary>
        /// Gets or sets the parameter that controls rendering
        /// of the text of a selected node.
        /// </summary>
        public Color TreeSelectionForeColor
        {
            get { return m_treeSelectionForeColor; }
            set { m_treeSelectionForeColor = value; }
        }

        /// <summary>
        /// Gets the width of the border in pixels.
        /// </summary>
        public int BorderWidth
        {
            get { return m_borderWidth; }
        }

        /// <summary>
        /// Gets the node collection associated with this control.
        /// </summary>
        public CyTreeListViewNodeCollection NodeCollection
        {
            get { return m_NodeCollection; }
        }
        #endregion

        /// <summary>
        /// Sets the column header associated with this
        /// tree list control.
        /// </summary>
        /// <param name="header">The headers for the columns
        /// in this tree list.</param>
        public void Init(CyHeader header)
        {
            m_header = header;
        }

        /// <summary>
        /// Edits the node + cell currently selected in the tree.
        /// If one of those is not selected, then it does nothing.
        /// 
        /// (An in-place editor will appear for the user to change the text contained
        /// in the cell.)
        /// </summary>
        /// <returns>True if a cell editor is ready to receive keystrokes, false if not.</returns>
        private bool EditCurrentCell()
        {
            return EditCurrentCell(String.Empty);
        }

        /// <summary>
        /// An edit starts only when a node is selected, the current column maps to an existing cell
        /// that is editable, and that node is not already being edited. The return value tells key
        /// handlers whether the keystroke was consumed.
        /// </summary>
        private bool EditCurrentCell(string text)
        {
            CyTreeListViewNode node = (CyTreeListViewNode)SelectedNode;

            if (node != null &&
                0 <= m_currentCell && m_currentCell < node.SubitemCount &&
                node[m_currentCell].IsEditable &&
                node != m_editNode)
            {
                // With no text the editor opens on the cell's own value; otherwise the typed
                // character becomes the starting text and the editor stays open.
                if (String.IsNullOrEmpty(text))
                {
                    EditCell(node, m_currentCell);
                }
                else
                {
                    EditCell(node, m_currentCell, text, true);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Edits the cell in the give node + cell index.
        /// An in-place editor will appear for the user to change the text contained
        /// in the cell.
        /// </summary>
        /// <param name="node">The node containing the cell to edit.</param>
        /// <param name="cell">The cell index to edit.</param>
        public void EditCell(CyTreeListViewNode node, int cell)
        {
            node[cell].Edit(node, cell, this);
            Control editControl = node[cell].EditControl;

            // highlight the row we are editing
            SelectedNode = null;
            OnAfterSelect(new TreeViewEventArgs(node));
            m_editNode = node;
            m_editCell = cell;
            // These handlers are removed again in CommitEdit and ClearEditControl. Each EditCell
            // call adds a fresh pair, so every edit has to end through those methods.
            editControl.KeyPress += new KeyPressEventHandler(EditControl_KeyPress);
            editControl.Leave += new EventHandler(EditControl_Leave);

            m_editNode[m_editCell].ActivateControl();

            editControl.Focus();            
        }

        /// <summary>
        /// Edits the node+cell and sets a the starting value of
        /// the cell to the given string.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="cell"></param>
        /// <param name="text"></param>
        public void EditCell(CyTreeListViewNode node, int cell, string text, bool leaveEditable)
        {
            EditCell(node, cell);
            Control editControl = node[cell].EditControl;
            editControl.Text = text;

            if (editControl is TextBox)
            {
                ((TextBox)editControl).SelectionStart = text.Length;
            }
            editControl.Select();

            // With leaveEditable false the text is set and committed at once, so the edit behaves
            // like a programmatic assignment that raises NodeTextChanged.
            if (!leaveEditable)
            {
                EditControl_Leave(this, EventArgs.Empty);
            }
        }

        private void OnNodesChanged(object sender, EventArgs e)
        {
            // The height is the number of visible rows times the row height. For example 3 roots
            // with one expanded holding 4 children and ItemHeight 20 gives 7 * 20 = 140 pixels.
            this.Height = CountNodes(this.Nodes) * this.ItemHeight;
        }

        /// <summary>
        /// Every invalidated rectangle is redrawn into the off-screen buffer here, before the paint
        /// message copies the buffer to the screen.
        /// </summary>
        protected override void OnInvalidated(InvalidateEventArgs e)
        {
            base.OnInvalidated(e);
            PaintTree(this, e);
        }

        protected override void OnEnter(EventArgs e)
        {
            base.OnEnter(e);
            if (SelectedNode != null) 
            {
                Invalidate(SelectedNode.Bounds);
            }
        }

        protected override void OnLeave(EventArgs e)
        {
            base.OnLeave(e);
            if (SelectedNode != null)
            {
                Invalidate(SelectedNode.Bounds);
                // The selected row is repainted straight away so it changes to the without-focus
                // selection colour when focus leaves.
                OnPaint(new PaintEventArgs(Graphics.FromHwnd(this.Handle), SelectedNode.Bounds)); 
            }
        }

        protected override void OnBeforeSelect(TreeViewCancelEventArgs e)
        {
            base.OnBeforeSelect(e);

            // save the old node
            m_oldSelectedNode = SelectedNode;

        }

        protected override void OnAfterSelect(TreeViewEventArgs e)
        {
            base.OnAfterSelect(e);

            if (e.Node != null)
            {
                if (m_oldSelectedNode != null)
                {
                    Invalidate(m_oldSelectedNode.Bounds);
                }
                Invalidate(e.Node.Bounds);
            }
            else
            {
                // A null node gives no bounds to invalidate, so the whole control is redrawn
                // instead.
                Invalidate();
            }
            OnPaint(new PaintEventArgs(Graphics.FromHwnd(this.Handle), this.Bounds));
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);

            // The context is null only before the constructor has set it up; a resize raised
            // during InitializeComponent must not touch the buffer.
            if (m_bufGfxContext != null)
            {
                if (m_tip != null)
                {
                    // The tooltip is replaced on every resize, which drops any tip text it was
                    // holding.
                    m_tip.Dispose();
                    m_tip = new ToolTip();
                }
                // when the control is resized, fix
                // the dimensions of the underlying
                // buffer, and also recreate it

                m_bufGfxContext.MaximumBuffer = new Size(
                    this.Width + 1, this.Height + 1);

                if (m_bufGfx != null)
                {
                    // The old buffer is sized to the old dimensions and cannot grow, so it is
                    // disposed and a new one allocated at the new size.
                    m_bufGfx.Dispose();
                    m_bufGfx = null;
                }

                using (Graphics g = this.CreateGraphics())
                {
                    m_bufGfx = m_bufGfxContext.Allocate(
                        g, new Rectangle(0, 0, this.Width + 1, this.Height + 1));

                    // The full redraw has to fill the new buffer before OnPaint copies it,
                    // otherwise an empty buffer would reach the screen.
                    PaintTree(this, EventArgs.Empty);
                    OnPaint(new PaintEventArgs(System.Drawing.Graphics.FromHwnd(this.Handle), this.Bounds));

                }
            }
            if (m_editNode != null)
            {
                // An open in-place editor is moved to follow its cell after the resize.
                m_editNode[m_editCell].ResetEditablePosition(this, m_editNode, m_editCell);
            }
        }

        /// <summary>
        /// Override the OnAfterCollapse method so that Tree view height is re-calculated only
        /// at the proper time.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnAfterCollapse(TreeViewEventArgs e)
        {
            base.OnAfterCollapse(e);
            // Collapsing changes the number of visible rows, so the height is worked out again.
            // Any open edit is then committed, because its cell may now be hidden or have moved.
            this.Height = CountNodes(this.Nodes) * this.ItemHeight;
            EditControl_Leave(this, null);
        }

        /// <summary>
        /// Override the OnAfterExpand method so that Tree view height is re-calculated only
        /// at the proper time.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnAfterExpand(TreeViewEventArgs e)
        {
            base.OnAfterExpand(e);
            this.Height = CountNodes(this.Nodes) * this.ItemHeight;
            EditControl_Leave(this, null);
        }

        /// <summary>
        /// Handles the commmand keys.
        /// 
        /// If AllowUsersToDeleteNodes == true
        /// ------------------------
        /// 
        /// KeyCode == Keys.Back, Keys.Delete
        /// ---------------------------------
        /// 
        /// If any node is selected, it will be deleted
        /// along with all of its children.
        /// 
        /// Make sure that you pop up a confirmation
        /// dialog in your form to ask the user if he/she
        /// really wants to delete the node.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                // delete
                case Keys.Back:
                case Keys.Delete:
                    if (AllowUsersToDeleteNodes)
                    {
                        CyTreeListViewNode node = SelectedNode as CyTreeListViewNode;

                        if (node != null)
                        {
                            // The whole subtree is removed with no confirmation here; the host
                            // form is expected to ask through the NodeDeleting event.
                            NodeCollection.Remove(node);
                        }
                    }
                    break;
                case Keys.F2:
                    if ((this.CellEditMode & EditMode.OnF2) == EditMode.OnF2)
                    {
                        EditCurrentCell();
                    }
                    break;
            }
            
            // The base handler still runs after a delete, so the usual TreeView key navigation
            // happens as well.
            base.OnKeyDown(e);
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            CyTreeListViewNode node = (CyTreeListViewNode)SelectedNode;
            if (node != null &&
                (this.CellEditMode & EditMode.OnKeystroke) == EditMode.OnKeystroke
                && IsInputChar(e.KeyChar))
            {
                // The typed character seeds the editor. The key counts as handled only if an
                // editor actually opened, so otherwise the TreeView's own type-to-search still
                // sees it.
                e.Handled = EditCurrentCell(e.KeyChar.ToString());
            }
            
            base.OnKeyPress(e);
        }

        /// <summary>
        /// Just creates a tool tip with the text of whatever
        /// node and cell we are on if it is a cyTreeListViewNode.
        /// 
        /// Persists the text until the mouse moves off.
        /// </summary>
        protected override void OnMouseHover(EventArgs e)
        {
            base.OnMouseHover(e);

            // create a new tooltip clearing the old tip
            TreeViewHitTestInfo info = HitTest(m_mouseDown);

            // create a new tooltip clearing the old tip
            if (info.Node != null && info.Node is CyTreeListViewNode)
            {
                CyTreeListViewNode node = (CyTreeListViewNode)info.Node;

                int col = m_header.HitTest(m_mouseDown.X);

                // GetCellIdx turns the header column into the index of the cell under it.
                if (col != -1 && GetCellIdx(node, col) != -1)
                {
                    col = GetCellIdx(node, col);

                    // The tip is set only when its text changes, so the tooltip does not flicker
                    // while the mouse rests on one cell.
                    string currentTip = m_tip.GetToolTip(this);
                    if (currentTip != node[col].ToolTipText)
                    {
                        m_tip.SetToolTip(this, node[col].ToolTipText);
                    }
                }
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            m_mouseDown = e.Location;
            base.OnMouseMove(e);
        }


        /// <summary>
        /// Overrides the OnMouseClick method of its
        /// parent TreeView class.
        /// 
        /// If the CyTreeListViewCell in a CyTreeListViewNode that
        /// was clicked has its CyTreeListViewOptionsImage != null, it will
        /// raise the CyTreeListViewCell.OptionsImageClick event and
        /// passing it a sender object of the CyTreeListViewCell that
        /// was clicked and an EventArgs that doesn't contain any event data but is
        /// only used in the handler to get to certain properties of the CyTreeListViewCell object.
        ///
        /// Also, if the click occured on a CyTreeListViewCell, performs a CyTreeListViewCell
        /// edit in the cell.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseClick(MouseEventArgs e)
        {
            TreeViewHitTestInfo info = HitTest(m_mouseDown);

            if (info.Node != null && info.Node is CyTreeListViewNode)
            {
                CyTreeListViewNode node = (CyTreeListViewNode)info.Node;
                // The clicked node is selected first, because EditCurrentCell works on
                // SelectedNode and m_currentCell.
                this.SelectedNode = node;

                int col = m_header.HitTest(e.X);

                // EditCurrentCell uses the index of the cell under the click.
                m_currentCell = GetCellIdx(node, col);
                if (m_currentCell != -1)
                {
                    Rectangle bounds = m_header.GetBounds(col);

                    col = m_currentCell;

                    // if clicking the same cell, just go out of editing
                    if (node == m_editNode && col == m_editCell)
                    {
                        EditControl_Leave(this, null);
                        return;
                    }
                    else if ((node[col].OptionsImage != null) && 
                        e.X >= (bounds.Right - node[col].OptionsImage.Width))
                    {
                        node[col].OptionsImageClicked();
                    }
                    // A cell with OverrideEditMode starts editing on a single click even when the
                    // OnEnter flag is off.
                    if ((this.CellEditMode & EditMode.OnEnter) == EditMode.OnEnter ||
                        node[col].OverrideEditMode)
                    {
                        EditCurrentCell();
                    }
                }
            }
            
            base.OnMouseClick(e);
        }

        /// <summary>
        /// Allow for checkboxes, checkcombos, and dismiss the editbox
        /// when clicking elsewhere besides the editbox.
        /// </summary>
        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            TreeViewHitTestInfo info = HitTest(m_mouseDown);

            if (info.Node != null && info.Node is CyTreeListViewNode)
            {
                CyTreeListViewNode node = (CyTreeListViewNode)info.Node;
                int col = m_header.HitTest(e.X);
                int cell = GetCellIdx(node, col);

                if ((CellEditMode & EditMode.OnDoubleClick) == EditMode.OnDoubleClick)
                {
                    EditCurrentCell();
                }
                
                // now raise the vent
                CyBasic.RaiseEvent<CyNodeDoubleClickEventArgs>(m_nodeDoubleClick, this,
                    new CyNodeDoubleClickEventArgs(node, cell), m_eventLock);
            }
            
            base.OnMouseDoubleClick(e);
        }

        /// <summary>
        /// Overwrite the paint method to simply copy
        /// the off-screen buffer onto the actual drawing
        /// area.
        /// </summary>
        /// <param name="e">The current paint event args.</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            // The buffer must already hold the finished tree: PaintTree fills it on every
            // invalidation and resize, and this method only copies it out, so any drawing that
            // skips PaintTree never reaches the screen.
            m_bufGfx.Render(e.Graphics);
        }

        /// <summary>
        /// This function actually do the drawing of the tree control.
        /// </summary>
        /// <param name="sender">The sender of this custom handling.</param>
        /// <param name="e">The arguments to use in this custom handling.</param>
        internal void PaintTree(object sender, EventArgs e)
        {
            Rectangle invalidRect;

            // figure out the extents of the drawing
            // area or bounding rectangle
            if (e == EventArgs.Empty)
            {
                // if no event then prepare to redraw all of the
                // off-screen buffer rendering the entire control
                m_bufGfx.Graphics.Clear(this.BackColor);
                // The height adds the absolute Y offset of the control, so when the control sits
                // above its parent's visible top the redrawn area still reaches the bottom rows.
                // For example Y = -40 and Height = 200 gives a 240-pixel-high rectangle.
                Rectangle ctrlBounds = this.Bounds;
                invalidRect = new Rectangle(ctrlBounds.X, 0, Bounds.Width,
                    Bounds.Height + Math.Abs(ctrlBounds.Y));
            }
            else
            {
                // since the off-screen buffer never carries over from
                // previous rendering session, we can start with a buffer
                // that has nothing in it, and then accumulate all of the
                // drawing into our off-screen buffer; this also means
                // that we must redraw the background for the entire
                // bounding rectangle
                invalidRect = ((InvalidateEventArgs)e).InvalidRect;

                // fill only the invalid rectangle area
                SolidBrush brush = new SolidBrush(this.BackColor);
                try
                {
                    // The fill starts at x = 0 and is Width + X wide, so it covers from the left
                    // edge to the right side of the invalid rectangle, including the indent and
                    // line area to its left.
                    m_bufGfx.Graphics.FillRectangle(brush,
                        0, invalidRect.Y, invalidRect.Width + invalidRect.X,
                        invalidRect.Height);
                }
                finally
                {
                    if (brush != null)
                    {
                        brush.Dispose();
                    }
                }
            }

            // iterate over all visible nodes in the tree; a node might be
            // expanded if its parent is expanded, but will not be visible if
            // the parent is not expanded; we DO have to iterate over ALL
            // nodes because the designer might expand a parent either in
            // the code or from Visual Studio
            for (TreeNode node = TopNode; node != null; node = node.NextVisibleNode)
            {
                // skip this node if we are somehow NOT visible
                if (!node.IsVisible)
                {
                    continue;
                }

                // if the node bounds intersect the rectangle,
                // then it must be redrawn; due to the nature of
                // the tree view control, the nodes will ALWAYS
                // expand on mouse clicks that expand the tree;
                // there is no way to programmatically expand a
                // node other than the designer or setting the
                // appropriate property in code anyway
                Rectangle nodeBounds = node.Bounds;
                // Only nodes whose row touches the invalid area are redrawn, and only those rows
                // of the buffer were cleared above, so the two regions must stay in step.
                if (nodeBounds.IntersectsWith(invalidRect))
                {
                    // display a focus rectangle around the SELECTED node
                    // only while in the tree view parent control's HANDLE;
                    // it has to be done BEFORE we draw the node itself

                    // in the case that the current node is selected we
                    // MUST draw FIRST the selection rectangle in order to
                    // enable proper overlay with the subitems which will
                    // be drawn from our callback

                    // now draw the node using the GDI+ graphics
                    OnDrawNode(new DrawTreeNodeEventArgs(m_bufGfx.Graphics, node, node.Bounds, TreeNodeStates.Default));

                    
                    // draw the node image if there is any
                    if (node.ImageIndex >= 0 && ImageList != null)
                    {
                        Image img = ImageList.Images[node.ImageIndex];
                        // The image is placed just left of the node bounds, 4 pixels below the row
                        // top, which is where the indent leaves room for it.
                        m_bufGfx.Graphics.DrawImage(img,
                            new Rectangle(node.Bounds.X - img.Width, node.Bounds.Y + 4,
                            img.Width, img.Height));
                    }

                    // if the plus-minus option is specified and the node can
                    // be expanded, then draw the corresponding image
                    if (ShowPlusMinus && node.Nodes.Count > 0 && node.Parent != null)
                    {
                        // determine if we should draw the plus or minus symbol
                        Bitmap img = (node.IsExpanded) ? m_expandedImg : m_collapsedImg;

                        // draw it centered at the indent level
                        m_bufGfx.Graphics.DrawImage(img,
                            new Rectangle(node.Bounds.X / 2 - img.Width / 3,
                            node.Bounds.Y + 4, img.Width, img.Height));
                    }
                    else if (ShowPlusMinus && node.Nodes.Count > 0)
                    {
                        // determine if we should draw the plus or minus symbol
                        Bitmap img = (node.IsExpanded) ? m_expandedImg : m_collapsedImg;

                        // draw it centered at the indent level
                        m_bufGfx.Graphics.DrawImage(img,
                            new Rectangle(node.Bounds.X / 6, node.Bounds.Y + 4,
                            img.Width, img.Height));
                    }
                }
            }
        }

        /// <summary>
        /// Custom node drawing.  Overrides the node drawing function in its
        /// parent TreeView class to draw any subitems that the corresponding
        /// CyTreeListViewNode might have.  After drawing, paints lines around
        /// the node and its subitems.
        /// </summary>
        protected override void OnDrawNode(DrawTreeNodeEventArgs e)
        {
            // let the parent TreeView do any stuff it wants
            // to do, such as drawing the text in the node normally
            base.OnDrawNode(e);

            // get the CyTreeListViewNode sub class object that
            // this TreeNode has
            CyTreeListViewNode node = (CyTreeListViewNode)e.Node;

            DrawSubItems(e.Graphics, e.Bounds, node);

            Pen p = new Pen(LineColor, 1f);

            // do UI drawing of lines
            if (ShowChildLines)
            {
                Rectangle r = e.Bounds;
                r = new Rectangle(
                    r.Left - LEFT_SHIFT,
                    e.Bounds.Top, WIDTH /* width */, e.Bounds.Height);
                DrawLines(node, r, e.Graphics, p);
            }

            // draw the lines around the bounding rectangle of
            // the node and all of its subitems

            // draw last line under node
            if (ShowGrid)
            {
                e.Graphics.DrawLine(p, 0,
                    e.Bounds.Bottom - 1, this.Width, e.Bounds.Bottom - 1);

                // draw the right-most line
                int dx = 0;
                // i walks the cells and j walks the header columns. A cell with ColSpan 2 moves dx
                // across two column widths, so a vertical line is drawn only where one cell ends
                // and the next begins.
                for (int i = 0, j = 0; i < node.SubitemCount;
                    ++i)
                {
                    e.Graphics.DrawLine(p, dx, e.Bounds.Top,
                        dx, e.Bounds.Bottom - 1);

                    for (int k = j + node[i].ColSpan; j < k && j < m_header.Count;
                        ++j)
                    {
                        dx += m_header[j].Width;
                    }
                }

                // The right border is drawn at the control's Right, which is in the parent's
                // coordinates.
                e.Graphics.DrawLine(p, Right - 1, e.Bounds.Top,
                    Right - 1, e.Bounds.Bottom - 1);
            }
        }

        public void InvalidatePaint(System.Drawing.Rectangle invalid)
        {
            Invalidate(invalid);

            OnPaint(new PaintEventArgs(System.Drawing.Graphics.FromHwnd(this.Handle), invalid));
        }
        
        /// <summary>
        /// Clean up the resources used by this control
        /// when disposing of this control from memory.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }

                m_bufGfx.Dispose();

                NodeCollection.NodeAdded -= new EventHandler<EventArgs>(OnNodesChanged);
                NodeCollection.NodeDeleted -= new EventHandler<CyNodeDeletingEventArgs>(OnNodesChanged);
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Draws the sub items on the tree list.  This method takes
        /// care of using the header passed in at initialization to
        /// draw the appropriate widths of columns.
        /// </summary>
        /// <param name="g"></param>
        /// <param name="bounds"></param>
        /// <param name="node"></param>
        private void DrawSubItems(Graphics g, Rectangle bounds, CyTreeListViewNode node)
        {
            // Only as many cells are drawn as there are both cells and header columns, so extra
            // cells on either side are ignored.
            int count = Math.Min(node.SubitemCount, m_header.Count);

            // A root leaf without an image has no indent or icon to keep clear, so its first cell
            // may start at the column's own left edge.
            bool first =
                node.Parent == null &&
                node.Nodes.Count == 0 &&
                node.ImageIndex == -1;

            for (int i = 0, j = 0; i < count; ++i)
            {
                CyTreeListViewCell cell = node[i];

                // workaround for header bug with tabcontrol?
                Rectangle tmp = m_header.GetBounds(j);
                // j moves forward by the cell's span, so the rectangle reaches from the left edge
                // of its first column to the right edge of its last. With ColSpan 2 starting at
                // column 1 it covers columns 1 and 2.
                j += cell.ColSpan;
                Rectangle tmp2 = m_header.GetBounds(j - 1);

                int x;
                if (i != 0 || first)
                {
                    x = tmp.Left;
                }
                else
                {
                    // The first cell of other rows starts no further left than the node's own
                    // bounds, so it is not drawn over the indent, lines or plus/minus image.
                    x = Math.Max(tmp.Left, bounds.Left);
                }
                Rectangle cellsz = new Rectangle(
                    x,
                    bounds.Top, tmp2.Right - x,
                    bounds.Height);

                // The cell is cut back so that it ends at the control's right edge.
                if (cellsz.Right > this.Right)
                {
                    cellsz.Width -= cellsz.Right - this.Right;
                }

                cell.DrawCell(g,
                    cellsz, (SelectedNode == node && m_editNode == null), this);
            }
        }

        private void DrawLines(CyTreeListViewNode node, Rectangle r, Graphics g, Pen p)
        {
            if (node.Parent != null)
            {
                // Lines run through the vertical middle of the row. A leaf gets a horizontal stub
                // and a vertical line that stops at the middle when it is the last sibling.
                int y = (r.Top + r.Bottom) / 2;
                int x = r.Left;

                if (node.GetNodeCount(false) == 0)
                {
                    g.DrawLine(p, x, y, x + r.Width, y);
                    g.DrawLine(p, x, r.Top, x, (node.NextNode == null) ? y : r.Bottom);
                }
                else
                {
                    // A node with children leaves a 5-pixel gap around the middle for the
                    // plus/minus image.
                    g.DrawLine(p, x + 5, y, x + r.Width, y);
                    g.DrawLine(p, x, r.Top, x, y - 5);
                    if (node.NextNode != null)
                        g.DrawLine(p, x, y + 5, x, r.Bottom);
                }

                while (node.Parent != null)
                {
                    // Each ancestor level sits CHILD_INDENT pixels further left. A vertical line
                    // is drawn there only when that non-root ancestor has a following sibling, so
                    // the branch continues below this row.
                    x -= CHILD_INDENT;
                    node = node.Parent;

                    if (node.Parent != null && node.NextNode != null)
                    {
                        g.DrawLine(p, x, r.Top, x, r.Bottom);
                    }
                }
            }
        }

        /// <summary>
        /// A node's children are counted only when the node is expanded, so the result is the
        /// number of visible rows, not every node in the tree. NodeCount relies on this too,
        /// despite its summary. An empty collection gives 0.
        /// </summary>
        public int CountNodes(TreeNodeCollection parentNode)
        {
            int numberOfNodes = 0;
            foreach (TreeNode currentNode in parentNode)
            {
                numberOfNodes++;
                if (currentNode.IsExpanded)
                {
                    numberOfNodes = numberOfNodes + CountNodes(currentNode.Nodes);
                }
            }
            return numberOfNodes;
        }

        private void EditControl_KeyPress(object sender, KeyPressEventArgs args)
        {
            if (args.KeyChar == '\r')
            {
                EditControl_Leave(sender, EventArgs.Empty);
                // Enter commits and then moves the selection down to the next sibling. Because the
                // commit already reselected the edited node, SelectedNode is not null at this
                // point.
                if (SelectedNode.NextNode != null)
                {
                    SelectedNode = SelectedNode.NextNode;
                }
                this.Focus();
                args.Handled = true;
            }
            else if (args.KeyChar == (char)Keys.Escape)
            {
                // Escape throws away the editor without raising NodeTextChanged, so the cell keeps
                // its old text.
                ClearEditControl((Control)sender);
                args.Handled = true;
            }
        }

        private void EditControl_Leave(object sender, EventArgs e)
        {
            CommitEdit(sender);
        }

        public void CommitEdit()
        {
            CommitEdit(null);
        }

        private void CommitEdit(object sender)
        {
            // Nothing happens when no edit is open or its editor is already being disposed. This
            // lets the Leave handler, expand/collapse and public callers all call it without
            // double-committing.
            if (m_editNode != null && m_editCell != -1 &&
                !m_editNode[m_editCell].EditControl.Disposing)
            {
                Control control = m_editNode[m_editCell].EditControl;
                // Leave is removed before anything can move focus away, so committing cannot run
                // this method again for the same edit.
                control.Leave -= EditControl_Leave;

                CyTreeListViewNodeTextChanged args = new CyTreeListViewNodeTextChanged(
                    m_editNode, m_editCell, m_editNode[m_editCell].Text, control.Text);

                // The event is raised only when the text actually changed. A handler may set
                // Cancel to keep the old text, but the editor is closed either way.
                if (control != null && !control.Disposing && args.NewText != args.OldText)
                {
                    CyBasic.RaiseEvent<CyTreeListViewNodeTextChanged>(m_nodeTextChanged, this,
                        args, m_eventLock);
                }

                if (!args.Cancel)
                {
                    // assign the old node its new text
                    m_editNode[m_editCell].Text = args.NewText;
                }

                // When the control itself triggers the commit (expand, collapse or a same-cell
                // click) the selection is left alone; otherwise the edited node is selected again.
                if (sender != this)
                {
                    // reselect the node back
                    SelectedNode = m_editNode;
                }

                ClearEditControl(control);
            }
        }

        private void ClearEditControl(Control control)
        {
            control.KeyPress -= EditControl_KeyPress;
            control.Leave -= EditControl_Leave;

            m_editNode[m_editCell].DestroyControl();

            // refresh the node
            this.Focus();
            InvalidatePaint(m_editNode.Bounds);

            // The edit state is cleared only after the repaint request, so InvalidatePaint can
            // still use the node's bounds. Setting m_editCell to -1 is what later commits check
            // for.
            m_editNode = null;
            m_editCell = -1;
        }

        /// <summary>
        /// This turns a header column into the index of the cell that covers it, adding up the
        /// spans. For example spans of 1, 2, 1 and column 2 give cell 1. A column that no cell
        /// covers gives -1.
        /// </summary>
        private int GetCellIdx(CyTreeListViewNode node, int col)
        {
            int cell = -1;
            for (int j = 0; j <= col; )
            {
                if (++cell == node.SubitemCount)
                    return -1;
                j += node[cell].ColSpan;
            }
            return cell;
        }

        /// <summary>
        /// Swallowing the background-erase message stops Windows from clearing the client area
        /// before a paint; all drawing comes from the off-screen buffer, so an erase would only
        /// cause a visible flash.
        /// </summary>
        protected override void WndProc(ref Message messg)
        {
            if (WM_ERASEBKGND == messg.Msg)
            {
                return;
            }
            else
            {
                base.WndProc(ref messg);
            }
        }


        /// <summary>
        /// This method gets around the mouse up handling that does.. something... that we didn't
        /// want in the first place.  This will clear the selection and raise the OnAfterSelect
        /// event to get around this.
        /// </summary>
        public void ClearNodeSelectionAndRaiseEvent()
        {
            // The previous node is passed on, so OnAfterSelect invalidates its row even though the
            // selection is now empty.
            TreeNode node = SelectedNode;
            SelectedNode = null;
            OnAfterSelect(new TreeViewEventArgs(node));
        }

        /// <summary>
        /// Don't allow return to mess the node up.
        /// </summary>
        protected override bool ProcessDialogKey(Keys keyData)
        {
            switch (keyData)
            {
                case Keys.Return:
                    // While an editor is open, Return only moves focus back to the tree, so the
                    // base dialog handling never acts on the node.
                    if (m_editNode != null)
                    {
                        Focus();
                        return true;
                    }
                    break;
            }

            return base.ProcessDialogKey(keyData);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();

            // set the appropriate default values
            LineColor = SystemColors.GrayText;

            this.Margin = new Padding(0);
            this.Name = "CyTreeListView";
            this.Scrollable = false;
            this.ShowNodeToolTips = true;
            this.Size = new System.Drawing.Size(240, 155);
            this.ResumeLayout(false);
        }
    }


}
