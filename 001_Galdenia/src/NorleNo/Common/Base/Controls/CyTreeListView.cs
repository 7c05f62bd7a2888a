/*
 * Wraps a tree control in a panel that scrolls it, with a column header above and a thin line used
 * as a resize guide, and presents them as one list view. Most events and properties forward
 * straight to the inner tree, so subscribers and setters act on it directly. The panel's vertical
 * position is tracked in one shared field that the selection, scroll, focus and mouse-wheel
 * handlers all read and write, so each keeps the view where the last of them put it. Init must be
 * called with the columns before the tree can lay out cells or the header can report resizing.
 * GetPreferredSize measures header and cell text to size a column to its content.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace NorleNo.Common.Base.Controls
{
    public partial class CyTreeListView : UserControl
    {
        #region member fields
        /// <summary>
        /// Guards only the add and remove accessors of the forwarded events below, so concurrent
        /// subscriptions to the inner tree's events do not interleave.
        /// </summary>
        private readonly Object m_lock = new Object();
        /// <summary>
        /// Last known vertical offset of the panel in pixels. It can fall outside the current
        /// scroll range after nodes change, so every handler clamps it before writing it to
        /// VerticalScroll.Value.
        /// </summary>
        private int m_vertScrollVal = 0;
        /// <summary>
        /// Defaults to true, so clicking the empty area below the last row clears the selection
        /// unless a caller turns it off.
        /// </summary>
        private bool m_clearSelectionWhenWhiteSpaceClicked = true;
        #endregion member fields

        /// <summary>
        /// The parameterless form turns on the empty-area behaviour.
        /// </summary>
        public CyTreeListView() : this(true){}
        /// <summary>
        /// When whiteSpaceNode is true the panel gets a bottom scroll margin one row high, which
        /// leaves a clickable empty strip below the last node, and its clicks and size changes are
        /// handled. When false the panel stops scrolling altogether.
        /// </summary>
        public CyTreeListView(bool whiteSpaceNode)
        {
            InitializeComponent();

            // Set the top based on header visibility
            m_scrollableControl.Top = m_header.Visible ? m_header.Bottom : m_header.Top;
            // Dispose removes these same handlers by building new delegates to the same methods;
            // delegate removal matches on target and method, so that works.
            m_scrollableControl.Scroll += new ScrollEventHandler(m_scrollableControl_Scroll);
            m_tree.GotFocus += new EventHandler(m_tree_GotFocus);
            m_tree.BeforeSelect += new TreeViewCancelEventHandler(m_tree_BeforeSelect);
            m_tree.MouseWheel += new MouseEventHandler(m_tree_MouseWheel);
            this.DoubleBuffered = true;

            // If we need the scrolling stuff then enable it
            if (whiteSpaceNode)
            {
                // Because the inner tree does not scroll itself, the panel's scroll range is what
                // lets the user reach the last rows; this margin adds one extra row of range. The
                // CellHeight setter keeps it equal to the row height.
                m_scrollableControl.SetAutoScrollMargin(0, m_tree.ItemHeight);
                m_scrollableControl.MouseClick += new MouseEventHandler(m_scrollableControl_MouseClick);
                // Keeps the tree exactly as wide as the panel's client area, so a vertical
                // scrollbar narrows the tree instead of forcing horizontal scrolling.
                m_scrollableControl.ClientSizeChanged += new EventHandler(m_scrollableControl_ClientSizeChanged);
            }
            else
            {
                // With AutoScroll off the panel shows no scrollbars and the tree is only as
                // visible as the panel's size allows.
                m_scrollableControl.AutoScroll = false;
            }
        }

        /// <summary>
        /// Each of these events adds and removes handlers directly on the inner tree's event, so
        /// handlers receive the sender and arguments the tree raises, not this view.
        /// </summary>
        public event EventHandler<CyNodeDoubleClickEventArgs> NodeColumnDoubleClicked
        {
            add
            {
                lock (m_lock)
                {
                    m_tree.NodeColumnDoubleClick += value;
                }
            }
            remove
            {
                lock (m_lock)
                {
                    m_tree.NodeColumnDoubleClick -= value;
                }
            }
        }

        public event EventHandler<CyTreeListViewNodeTextChanged> NodeTextChanged
        {
            add
            {
                lock (m_lock)
                {
                    m_tree.NodeTextChanged += value;
                }
            }
            remove
            {
                lock (m_lock)
                {
                    m_tree.NodeTextChanged -= value;
                }
            }
        }

        public event EventHandler<CyNodeDeletingEventArgs> NodeDeleting
        {
            add
            {
                lock (m_lock)
                {
                    m_tree.NodeDeleting += value;
                }
            }
            remove
            {
                lock (m_lock)
                {
                    m_tree.NodeDeleting -= value;
                }
            }
        }

        public event EventHandler<CyNodeDeletingEventArgs> NodeDeleted
        {
            add
            {
                lock (m_lock)
                {
                    m_tree.NodeDeleted += value;
                }
            }
            remove
            {
                lock (m_lock)
                {
                    m_tree.NodeDeleted -= value;
                }
            }
        }

        /// <summary>
        /// Maps to the tree's AfterSelect, so it fires after the selection has changed.
        /// </summary>
        public event TreeViewEventHandler NodeSelectedHandler
        {
            add
            {
                lock (m_lock)
                {
                    m_tree.AfterSelect += value;
                }
            }
            remove
            {
                lock (m_lock)
                {
                    m_tree.AfterSelect -= value;
                }
            }
        }

        public event KeyPressEventHandler KeyPressHandler
        {
            add
            {
                lock (m_lock)
                {
                    m_tree.KeyPress += value;
                }
            }
            remove
            {
                lock (m_lock)
                {
                    m_tree.KeyPress -= value;
                }
            }
        }

        public event KeyEventHandler KeyDownHandler
        {
            add
            {
                lock (m_lock)
                {
                    m_tree.KeyDown += value;
                }
            }
            remove
            {
                lock (m_lock)
                {
                    m_tree.KeyDown -= value;
                }
            }
        }

        /// <summary>
        /// Only clicks that land on the tree arrive here; clicks on the empty strip below it go to
        /// the panel's own click handler.
        /// </summary>
        public event MouseEventHandler MouseClickHandler
        {
            add
            {
                lock (m_lock)
                {
                    m_tree.MouseClick += value;
                }
            }
            remove
            {
                lock (m_lock)
                {
                    m_tree.MouseClick -= value;
                }
            }
        }

        public event MouseEventHandler MouseDoubleClickHandler
        {
            add
            {
                lock (m_lock)
                {
                    m_tree.MouseDoubleClick += value;
                }
            }
            remove
            {
                lock (m_lock)
                {
                    m_tree.MouseDoubleClick -= value;
                }
            }
        }

        public event TreeViewCancelEventHandler BeforeExpandHandler
        {
            add
            {
                lock (m_lock)
                {
                    m_tree.BeforeExpand += value;
                }
            }
            remove
            {
                lock (m_lock)
                {
                    m_tree.BeforeExpand -= value;
                }
            }
        }

        public event TreeViewEventHandler AfterExpandHandler
        {
            add
            {
                lock (m_lock)
                {
                    m_tree.AfterExpand += value;
                }
            }
            remove
            {
                lock (m_lock)
                {
                    m_tree.AfterExpand -= value;
                }
            }
        }

        public event TreeViewEventHandler AfterCollapseHandler
        {
            add
            {
                lock (m_lock)
                {
                    m_tree.AfterCollapse += value;
                }
            }
            remove
            {
                lock (m_lock)
                {
                    m_tree.AfterCollapse -= value;
                }
            }
        }

        public event TreeViewCancelEventHandler BeforeCollapseHandler
        {
            add
            {
                lock (m_lock)
                {
                    m_tree.BeforeCollapse += value;
                }
            }
            remove
            {
                lock (m_lock)
                {
                    m_tree.BeforeCollapse -= value;
                }
            }
        }

        public event ItemDragEventHandler ItemDragHandler
        {
            add
            {
                lock (m_lock)
                {
                    m_tree.ItemDrag += value;
                }
            }
            remove
            {
                lock (m_lock)
                {
                    m_tree.ItemDrag -= value;
                }
            }
        }

        public event DragEventHandler DragOverHandler
        {
            add
            {
                lock (m_lock)
                {
                    m_tree.DragOver += value;
                }
            }
            remove
            {
                lock (m_lock)
                {
                    m_tree.DragOver -= value;
                }
            }
        }

        public event DragEventHandler DragEnterHandler
        {
            add
            {
                lock (m_lock)
                {
                    m_tree.DragEnter += value;
                }
            }
            remove
            {
                lock (m_lock)
                {
                    m_tree.DragEnter -= value;
                }
            }
        }

        public event DragEventHandler DragDropHandler
        {
            add
            {
                lock (m_lock)
                {
                    m_tree.DragDrop += value;
                }
            }
            remove
            {
                lock (m_lock)
                {
                    m_tree.DragDrop -= value;
                }
            }
        }

        /// <summary>
        /// Read on each click on the empty strip; when false, that click only moves focus to the
        /// panel.
        /// </summary>
        public bool ClearSelectionWhenWhiteSpaceClicked
        {
            get { return m_clearSelectionWhenWhiteSpaceClicked; }
            set { m_clearSelectionWhenWhiteSpaceClicked = value; }
        }

        public Color LineColor
        {
            get { return m_tree.LineColor; }
            set { m_tree.LineColor = value; }
        }
        
        /// <summary>
        /// The getter casts, so a selected node of another TreeNode type would throw
        /// InvalidCastException; a null selection passes through as null.
        /// </summary>
        public CyTreeListViewNode SelectedNode
        {
            get { return (CyTreeListViewNode)m_tree.SelectedNode; }
            set { m_tree.SelectedNode = value; }
        }

        /// <summary>
        /// Node count from the tree times the row height, plus the header height. Example: 10 nodes
        /// at 16 px with a 27 px header gives 187.
        /// </summary>
        public int DesiredHeight
        {
            get { return this.m_tree.CountNodes(this.m_tree.Nodes) * this.CellHeight + m_header.Height; }
        }
        
        public CyTreeListViewNodeCollection Nodes
        {
            get { return m_tree.NodeCollection; }
        }

        public ImageList ImageList
        {
            get { return m_tree.ImageList; }
            set { m_tree.ImageList = value; }
        }
        
        /// <summary>
        /// The setter goes through CellHeight so the panel's scroll margin follows the new row
        /// height.
        /// </summary>
        public int TreeCellHeight
        {
            get { return m_tree.ItemHeight; }
            set { CellHeight = value; }
        }

        public bool FullRowSelect
        {
            get { return m_tree.FullRowSelect; }
            set { m_tree.FullRowSelect = value; }
        }
        
        public bool ShowGrid
        {
            get { return m_tree.ShowGrid; }
            set { m_tree.ShowGrid = value;}
        }

        /// <summary>
        /// Maps to the tree's ShowChildLines, not its own ShowLines, which stays false.
        /// </summary>
        public bool ShowLines
        {
            get { return m_tree.ShowChildLines; }
            set { m_tree.ShowChildLines = value; }
        }

        /// <summary>
        /// Drag and drop is enabled on the tree, which is where the forwarded drag events are
        /// raised.
        /// </summary>
        public override bool AllowDrop
        {
            get { return m_tree.AllowDrop; }
            set { m_tree.AllowDrop = value; }
        }

        public CyHeader Header
        {
            get { return m_header; }
        }

        /// <summary>
        /// Applies only to the tree; the header's text colour is separate.
        /// </summary>
        public override Color ForeColor
        {
            get { return m_tree.ForeColor; }
            set { m_tree.ForeColor = value; }
        }
        
        /// <summary>
        /// Only the setter is overridden; the inherited getter returns the base value, which this
        /// setter keeps in step with the tree and panel colours so no area shows a different
        /// background.
        /// </summary>
        public override Color BackColor
        {
            set
            {
                m_tree.BackColor = value;
                m_scrollableControl.BackColor = value;
                base.BackColor = value;
            }
        }

        /// <summary>
        /// Colours only the tree, unlike BackColor, which also colours the panel.
        /// </summary>
        public Color TreeBackColor
        {
            get { return m_tree.BackColor; }
            set { m_tree.BackColor = value; }
        }
        
        /// <summary>
        /// This is the panel colour that shows in the empty strip below the last row.
        /// </summary>
        public Color TreeBackGroundColor
        {
            get { return m_scrollableControl.BackColor; }
            set { m_scrollableControl.BackColor = value; }
        }

        public Color TreeSelectionWithFocusColor
        {
            get { return m_tree.TreeSelectionWithFocusColor; }
            set { m_tree.TreeSelectionWithFocusColor = value; }
        }

        public Color TreeSelectionWithoutFocusColor
        {
            get { return m_tree.TreeSelectionWithoutFocusColor; }
            set { m_tree.TreeSelectionWithoutFocusColor = value; }
        }

        public FontStyle SelectedNodeFontStyle
        {
            get { return m_tree.SelectedNodeFontStyle; }
            set { m_tree.SelectedNodeFontStyle = value; }
        }

        public Color TreeSelectionForeColor
        {
            get { return m_tree.TreeSelectionForeColor; }
            set { m_tree.TreeSelectionForeColor = value; }
        }

        public TextFormatFlags TextFlags
        {
            get { return m_tree.TextFlags; }
            set { m_tree.TextFlags = value; }
        }

        public int ErrorIconSize
        {
            get { return m_tree.ErrorIconSize; }
            set { m_tree.ErrorIconSize = value; }
        }

        public bool AllowUsersToDeleteNodes
        {
            get { return m_tree.AllowUsersToDeleteNodes; }
            set { m_tree.AllowUsersToDeleteNodes = value; }
        }
        
        public CyTreeListControl.EditMode CellEditMode
        {
            get { return m_tree.CellEditMode; }
            set { m_tree.CellEditMode = value; }
        }
        
        /// <summary>
        /// Reads and writes the tree's font only; the header keeps its own font, which
        /// GetPreferredSize measures header text with.
        /// </summary>
        public Font Font
        {
            get 
            {
                return m_tree.Font;
            }
            set
            {
                m_tree.Font = value;
            }
        }
        /// <summary>
        /// Setting the row height also resets the panel's bottom scroll margin to one row so the
        /// empty strip matches the rows.
        /// </summary>
        public int CellHeight
        {
            get { return m_tree.ItemHeight; }
            set
            {
                m_tree.ItemHeight = value;
                m_scrollableControl.SetAutoScrollMargin(0, m_tree.ItemHeight);;
            }
        }

        public int NodeCount // Convenience method
        {
            get { return m_tree.NodeCount; }
        }

        /// <summary>
        /// Same call the empty-strip click makes, so selection listeners are told the selection was
        /// cleared.
        /// </summary>
        public void DeselectSelectedNode()
        {
            m_tree.ClearNodeSelectionAndRaiseEvent();
        }

        /// <summary>
        /// Columns must be assigned to the header before the tree is given it, as the tree lays out
        /// its cells from the header. The resize events are hooked only here, so without Init no
        /// resize guide appears.
        /// </summary>
        public void Init(CyHeaderColumn[] cols)
        {
            m_header.Columns = cols;
            m_tree.Init(m_header);

            m_header.ColumnSizeChanging += new EventHandler<CyColumnChangedArgs>(m_header_ColumnSizeChanging);
            m_header.ColumnSizeChanged += new EventHandler<CyColumnChangedArgs>(m_header_ColumnSizeChanged);
        }

        public void EditCell(CyTreeListViewNode node, int col)
        {
            m_tree.EditCell(node, col);
        }

        public void EditCell(CyTreeListViewNode node, int col, string text)
        {
            m_tree.EditCell(node, col, text, false);
        }

        /// <summary>
        /// The point is passed unchanged to the tree, so it must be in the tree's client
        /// coordinates.
        /// </summary>
        public TreeViewHitTestInfo HitTest(Point pt)
        {
            return m_tree.HitTest(pt);
        }

        /// <summary>
        /// Pair with EndUpdate; both forward to the tree's redraw suppression.
        /// </summary>
        public void BeginUpdate()
        {
            m_tree.BeginUpdate();
        }

        public void EndUpdate()
        {
            m_tree.EndUpdate();
        }

        /// <summary>
        /// Lazy: the tree is walked again on each enumeration and each node is cast, so every node
        /// must be a CyTreeListViewNode.
        /// </summary>
        public IEnumerable<CyTreeListViewNode> AllNodesInTree
        {
            get
            {
                foreach(CyTreeListViewNode node in CyBasic.GetAllNodesInTree((TreeView)m_tree))
                {
                    yield return node;
                }
            }
        }

        public void ExpandAllNodes()
        {
            m_tree.ExpandAll();
        }

        /// <summary>
        /// Toggles the same panel scrolling flag that the constructor turns off when whiteSpaceNode
        /// is false.
        /// </summary>
        public bool pvt_ScrollControlEnabled
        {
            get { return m_scrollableControl.AutoScroll; }
            set { m_scrollableControl.AutoScroll = value; }
        }

        public void CommitEdit()
        {
            m_tree.CommitEdit();
        }

        #region overrides

        /// <summary>
        /// Unhooks every handler this class attached, including the empty-strip and header ones
        /// even if they were never attached; removing a handler that is not subscribed has no
        /// effect.
        /// </summary>
        protected override void Dispose(bool wasUser)
        {
            if (wasUser)
            {
                m_header.ColumnSizeChanging -= new EventHandler<CyColumnChangedArgs>(m_header_ColumnSizeChanging);
                m_header.ColumnSizeChanged -= new EventHandler<CyColumnChangedArgs>(m_header_ColumnSizeChanged);
                m_scrollableControl.Scroll -= new ScrollEventHandler(m_scrollableControl_Scroll);
                m_tree.GotFocus -= new EventHandler(m_tree_GotFocus);
                m_tree.BeforeSelect -= new TreeViewCancelEventHandler(m_tree_BeforeSelect);
                m_tree.MouseWheel -= new MouseEventHandler(m_tree_MouseWheel);
                m_scrollableControl.MouseClick -= new MouseEventHandler(m_scrollableControl_MouseClick);
                m_scrollableControl.ClientSizeChanged -= new EventHandler(m_scrollableControl_ClientSizeChanged);

                // Null unless a designer container was created; the field starts null.
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(wasUser);
        }

        #endregion overrides

        #region event handlers

        /// <summary>
        /// Runs when a scrollbar appears or disappears or the panel resizes, keeping the tree from
        /// extending under the scrollbar.
        /// </summary>
        private void m_scrollableControl_ClientSizeChanged(Object sender, EventArgs e)
        {
            m_tree.Width = m_scrollableControl.ClientSize.Width;
        }

        /// <summary>
        /// Raised only for clicks on the panel's own surface, which is the empty strip below the
        /// tree. Focus moves to the panel so keyboard input leaves the tree.
        /// </summary>
        private void m_scrollableControl_MouseClick(Object sender, MouseEventArgs e)
        {
            if (ClearSelectionWhenWhiteSpaceClicked)
            {
                m_tree.ClearNodeSelectionAndRaiseEvent();
            }
            m_scrollableControl.Focus();
        }

        /// <summary>
        /// Drag is over: the guide is hidden and the tree repainted once at the final column
        /// widths.
        /// </summary>
        private void m_header_ColumnSizeChanged(Object sender, CyColumnChangedArgs e)
        {
            m_resizeLine.Visible = false;
            m_tree.Refresh();
        }

        /// <summary>
        /// With a resizing guide, the drag only moves a vertical line instead of repainting the
        /// tree on each step. The line moves only while the x position is between 1 and the tree's
        /// right edge; outside that it stays where it was but is still shown. Without a guide the
        /// tree is repainted on every change.
        /// </summary>
        private void m_header_ColumnSizeChanging(Object sender, CyColumnChangedArgs e)
        {
            if (e.UseResizingGuide)
            {
   
                if ((e.LocationX >= 1) && (e.LocationX < m_tree.Bounds.Right))
                {
                   m_resizeLine.Left = e.LocationX;
                }
                m_resizeLine.Visible = true;
            }
            else
            {
                m_tree.Refresh();
            }
        }

        /// <summary>
        /// Scrolls the panel so the node about to be selected is in view. Because the tree does not
        /// scroll itself, the node's Bounds.Y is its offset from the top of the whole tree,
        /// directly comparable to the panel's scroll value. The visible window is taken as the
        /// panel height less two rows: for a 171 px panel with 16 px rows it is 139 px.
        /// </summary>
        private void m_tree_BeforeSelect(Object sender, TreeViewCancelEventArgs e)
        {
            //  Get the correct Y coordinate.
            int treeSelectedNodeBoundsYCoordinate = e.Node.Bounds.Y;
            
            //  Find the scrolled Height.
            int nodeScrollHeight = m_scrollableControl.Height - (m_tree.ItemHeight * 2);

            // if the vertical scroll value is greater than the vertical scroll maximum value,
            //  set the vertical scroll value to the vertical scroll maximum value.
            if (m_vertScrollVal > m_scrollableControl.VerticalScroll.Maximum)
            {
                // Nodes may have been removed since the last scroll, shrinking the range below the
                // stored value.
                m_vertScrollVal = m_scrollableControl.VerticalScroll.Maximum;
            }

            //  if the selected node is above the current vertical scrolled node,
            //  set the vertical value equal to the selected node.
            if (treeSelectedNodeBoundsYCoordinate < m_vertScrollVal)
            {
                // Node is above the view: scroll so its top is at the top. Example: stored 61,
                // node at 40 gives 40.
                m_vertScrollVal = treeSelectedNodeBoundsYCoordinate;
            }
            //  if the selected node is below the current vertical scrolled node,
            //  set the vertical value so the selected node will be in seen and pushed toward the top.
            else if (treeSelectedNodeBoundsYCoordinate > (m_vertScrollVal + nodeScrollHeight))
            {
                // Node is below the window: scroll so the node sits one window height below the
                // top, about two rows above the bottom edge. Example: stored 0, node at 200,
                // window 139 gives 61. Clamped at 0.
                m_vertScrollVal = (treeSelectedNodeBoundsYCoordinate - nodeScrollHeight) > 0 ? (treeSelectedNodeBoundsYCoordinate - nodeScrollHeight) : 0;
            }
            //  Set the new scroll  value.
            m_scrollableControl.VerticalScroll.Value = Math.Min(Math.Max(m_scrollableControl.VerticalScroll.Minimum, m_vertScrollVal), m_scrollableControl.VerticalScroll.Maximum);
        }

        // Record new scroll value so the tree always has the latest value
        private void m_scrollableControl_Scroll(Object sender, ScrollEventArgs e)
        {
            // Keeps the shared offset in step when the user drags or clicks the panel's scrollbar.
            m_vertScrollVal = e.NewValue;
        }

        // When the tree gets the focus set the scroll bar equal to the last scroll value
        private void m_tree_GotFocus(Object sender, EventArgs e)
        {
            // VerticalScroll.Value throws ArgumentOutOfRangeException outside Minimum to Maximum,
            // so the stored offset is clamped first. Restoring it keeps the view where the user
            // last scrolled when the tree takes focus, for example after an empty-strip click.
            if (m_vertScrollVal < m_scrollableControl.VerticalScroll.Minimum)
            {
                m_scrollableControl.VerticalScroll.Value = m_scrollableControl.VerticalScroll.Minimum;
            }
            else if (m_vertScrollVal > m_scrollableControl.VerticalScroll.Maximum)
            {
                m_scrollableControl.VerticalScroll.Value = m_scrollableControl.VerticalScroll.Maximum;
            }
            else
            {
                m_scrollableControl.VerticalScroll.Value = m_vertScrollVal;
            }
        }

        // super janky fix that mimics built in scroll functionality
        private void m_tree_MouseWheel(Object sender, MouseEventArgs e)
	    {
            //get the cellheight
            int nCellHeight = m_tree.ItemHeight;
            // Any negative delta scrolls down and any positive one up by exactly one row, whatever
            // its size; a delta of -240 still moves one row.
            if (e.Delta < 0)
            {
                //  Scroll down
                m_vertScrollVal = m_vertScrollVal + nCellHeight;
            }
            else if (e.Delta > 0)
            {
                //  Scroll up
                m_vertScrollVal = m_vertScrollVal - nCellHeight;
            }
            //  If we scroll above the tree set it to zero.
            if (m_vertScrollVal < 0)
            {
                // Never above the first row.
                m_vertScrollVal = 0;
            }
            //  If we scroll beyond the max length of the tree: the last page starts one page
            //  before the end.
            int lastPage = Math.Max(0, m_scrollableControl.VerticalScroll.Maximum - m_scrollableControl.VerticalScroll.LargeChange + 1);
            // lastPage is the highest value a scrollbar can reach by dragging, Maximum -
            // LargeChange + 1. Example: Maximum 400, LargeChange 171 gives 230; the stored offset
            // is capped there so the wheel cannot scroll past the last page.
            if (m_vertScrollVal > lastPage)
            {
                m_vertScrollVal = lastPage;
            }

            //  Set the vertical scroll value.
            m_scrollableControl.VerticalScroll.Value = m_vertScrollVal;
        }
        #endregion event handlers

        #region Optimal Resizing stuff

        /// <summary>
        /// Returns the size needed to show one column's content. Header text, if requested, gets 6
        /// px width and 8 px height padding; each node's cell in that column is measured only when
        /// it spans a single column. Example: header text measured 30x13 becomes 36x21, then grows
        /// to any larger cell text.
        /// </summary>
        public Size GetPreferredSize(int column, bool includeHeaderText)
        {
            Size ret = new Size(0,0);

            if (includeHeaderText) // get header text size
            {
                ret = TextRenderer.MeasureText(this.Header[column].Text, this.Header.Font);
                ret.Width += 6; // Dont remove this it looks better with some padding
                ret.Height += 8;
            }
             
            // Largest left edge of any node, spanning or not, in tree coordinates.
            int maxX = 0;
            // Deepest nesting level among nodes whose cell was measured.
            int indentLevel = 0;

            foreach (CyTreeListViewNode node in this.AllNodesInTree)
            {
                CyTreeListViewCell cell = node.GetAssociatedCell(column);

                maxX = Math.Max(node.Bounds.Left, maxX);

                if (cell.ColSpan == 1)
                {
                    indentLevel = Math.Max(indentLevel, GetChildLevel(node));
                    Size cellSize = TextRenderer.MeasureText(cell.Text, cell.Font);
                    ret = new Size(Math.Max(cellSize.Width, ret.Width),
                        Math.Max(cellSize.Height, ret.Height));
                }
            }
            
            // Only the first column holds the indentation and expand glyphs, so it gets the
            // largest node left edge plus 19 px per level. Example: max left 40 and depth 2 add 40
            // + 38 = 78 px.
            if (column == 0)
            {
                ret.Width += maxX; // expand + - for long item and add expander icons
                
                ret.Width += indentLevel * 19;
            }

            return ret;
        }

        /// <summary>
        /// Counts ancestors by walking Parent upward: a top-level node is 0, its child 1.
        /// </summary>
        private int GetChildLevel(CyTreeListViewNode node)
        {
            int level = 0;
            CyTreeListViewNode parent = node.Parent;

            while (parent != null)
            {
                parent = parent.Parent;
                level += 1;
            }

            return level;
        }

        /// <summary>
        /// Forwards to the header, which applies it when columns resize.
        /// </summary>
        public bool MaintainColumnProportions
        {
            get { return m_header.MaintainColumnProportions; }
            set { m_header.MaintainColumnProportions = value; }
        }
        #endregion optimal resizing stuff
    }
}
