using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.ComponentModel;
using Galdenia.BrileRa.Core;

namespace NorleNo.Common.Base.Controls
{
    /// <summary>
    ///  Header Control that can be added to the top of a control or form
    /// that has columns that can be resized by the user or be sized
    /// automatically fill the area available proportionately.
    /// </summary>
    public class CyHeader : UserControl
    {
        #region Constructor

        /// <summary>
        /// Create more or less useless CyHeader, add some columns and you're
        /// good to go.
        /// </summary>
        public CyHeader()
        {
            m_columns = new CyHeaderColumn[0];
            m_headerColor = Color.LightGray;
            m_highlightColor = Color.LightBlue;
            m_useResizingGuide = true;
            m_maintainProportions = false;
            m_fillArea = false;
            m_resizable = true;
            // The control can never get narrower than MIN_WIDTH pixels.
            MinimumSize = new Size(MIN_WIDTH, 0);

            //highlight columns
            m_highlightColumn = INVALID_COL;

            m_resizingColumn = INVALID_COL;

            //proportional resizing.
            m_proportions = new double[0];

            InitializeComponent();

            //full area
            SizeChanged += new EventHandler(CyHeader_SizeChanged);
        }

        #endregion


        #region Properties
        /// <summary>
        /// Returns column metadata
        /// </summary>
        public CyHeaderColumn this[int index]
        {
            get
            {
                // Returns the live column object, so changing its Width changes the layout without
                // recalculating the proportions.
                return m_columns[index];
            }
        }

        /// <summary>
        /// Returns number of columns
        /// </summary>
        public int Count
        {
            get
            {
                return m_columns.Length;
            }
        }

        /// <summary>
        /// Show a resizing guide instead of actually resizing, this is useful
        /// if you want your columns to be something other than ratio perfect or
        /// have a min width.
        /// 
        /// For example, you can have a header in a resizable grid where UseResizingGuide
        /// is set to false.
        /// </summary>
        public bool UseResizingGuide
        {
            get
            {
                return m_useResizingGuide;
            }
            set
            {
                m_useResizingGuide = value;
            }
        }

        /// <summary>
        /// Turn resizing on or off.
        /// </summary>
        public bool Resizeable
        {
            get
            {
                return m_resizable;
            }
            set
            {
                m_resizable = value;
            }
        }

        /// <summary>
        /// Whether to maintain columns' proportions along
        /// all the area of the header.
        /// 
        /// For example, a header with two columns of equal
        /// width at a width of 400 px would get a width of
        /// 200 px for each column. If the control is resized to
        /// a width of 200 px, each column would be 100 px wide.
        /// </summary>
        public bool MaintainColumnProportions
        {
            get
            {
                return m_maintainProportions;
            }
            set
            {
                m_maintainProportions = value;
                if (m_maintainProportions)
                    GatherProportions();
            }
        }

        /// <summary>
        /// Whether to fill the client area with proportions.
        /// </summary>
        public bool FillArea
        {
            get
            {
                return m_fillArea;
            }
            set
            {
                m_fillArea = value;
                if (m_fillArea)
                    GatherProportions();
            }
        }

        /// <summary>
        /// Set the highlight color
        /// </summary>
        public Color HighlightColor
        {
            get
            {
                return m_highlightColor;
            }
            set
            {
                m_highlightColor = value;
            }
        }

        /// <summary>
        /// Set the header color
        /// </summary>
        public Color HeaderColor
        {
            get
            {
                return m_headerColor;
            }
            set
            {
                m_headerColor = value;
            }
        }

        /// <summary>
        /// Event generated after the columns have been resized.
        /// </summary>
        private event EventHandler<CyColumnChangedArgs> m_columnSizeChanged;

        /// <summary>
        /// Event generated when a column is being resized.
        /// </summary>
        private event EventHandler<CyColumnChangedArgs> m_columnSizeChanging;

        /// <summary>
        /// Interface to register the Column Size Changed event.
        /// </summary>
        public event EventHandler<CyColumnChangedArgs> ColumnSizeChanged
        {
            add { lock (m_lock) { m_columnSizeChanged += value; } }
            remove { lock (m_lock) { m_columnSizeChanged -= value; } }
        }

        public event EventHandler<CyColumnChangedArgs> ColumnSizeChanging
        {
            add { lock (m_lock) { m_columnSizeChanging += value; } }
            remove { lock (m_lock) { m_columnSizeChanging -= value; } }
        }

        /// <summary>
        /// Get List of columns with width
        /// </summary>
        public CyHeaderColumn[] Columns
        {
            get
            {
                return m_columns;
            }
            set
            {
                // The array is kept as given rather than copied, so the caller's column objects
                // are the ones this control resizes.
                m_columns = value;

                if( m_maintainProportions || m_fillArea )
                    GatherProportions();
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Gets the bounds of a column.
        /// </summary>
        public Rectangle GetBounds(int col)
        {
            return new Rectangle(ColumnStart(col), Top, m_columns[col].Width, Height);
        }

        /// <summary>
        /// Ask which column is at some x position
        /// </summary>
        public int HitTest(int x)
        {
            int end = 0;

            for (int i = 0; i < m_columns.Length; ++i)
            {
                end += m_columns[i].Width;
                // Column positions for the hit test start at x = 0 and ignore Padding.Left, while
                // painting starts at Padding.Left.
                if (x < end)
                    return i;
            }

            return INVALID_COL;
        }

        /// <summary>
        /// overriden onpaint that draws a header, highlights the
        /// current column and draws lines between the columns.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            Rectangle bounds = new Rectangle(0, 0, Width, Height);
            using (Brush backBrush = new LinearGradientBrush(bounds, m_headerColor, Color.White, GRADIENT_ANGLE))
            {
                e.Graphics.FillRectangle(backBrush, bounds);
            }

            int x = Padding.Left;
            using (Pen pen = new Pen(Color.LightGray))
            {
                for (int i = 0; i < m_columns.GetLength(0); ++i)
                {
                    bounds = new Rectangle(x, 0, m_columns[i].Width, Height);
                    // The negative borders shrink the text area by 3 px on each side and 4 px at
                    // the top and bottom.
                    bounds.Inflate(TEXT_BORDER_X, TEXT_BORDER_Y);

                    TextRenderer.DrawText(e.Graphics, m_columns[i].Text, Font,
                                          bounds, Color.Black, TextFormatFlags.EndEllipsis);


                    x += m_columns[i].Width;
                    e.Graphics.DrawLine(pen, x, 0, x, Height);
                }

                // The bottom line is drawn 3 px above the lower edge.
                e.Graphics.DrawLine(pen, 0, Height - 3, Width, Height - 3);
            }

            if (m_highlightColumn != INVALID_COL)
                DrawColumn(e.Graphics, m_highlightColumn, m_highlightColor);
        }

        /// <summary>
        /// Overriden OnMouseMove highlights the current column the mouse is over
        /// and makes the mouse cursor change into a junction when the cursor is near
        /// a column boundry.  This indicates that the user can now resize the column
        /// by draging the cursor.  Also updates the guideline for resizing and fires ColumnSizeChanging event.
        /// If m_useResizingGuide is false then the columns are actually resized.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            HighlightColumn(e.X);

            int col;
            if (m_resizingColumn == INVALID_COL)
            {
                if (m_resizable)
                {
                    col = 0;
                    // With FillArea the last boundary is left out, because the last column absorbs
                    // the rest of the width and cannot be dragged.
                    for (int i = 0, count = m_fillArea ? m_columns.Length - 1 : m_columns.Length; i < count; ++i)
                    {
                        col += m_columns[i].Width;

                        // A boundary can be grabbed within RESIZE_HALO px on either side; at 100
                        // that is any x from 97 to 103.
                        if (e.X > (col - RESIZE_HALO) && e.X < (col + RESIZE_HALO))
                        {
                            Cursor = Cursors.SizeWE;
                            return;
                        }
                    }
                }

                Cursor = Cursors.Default;
                return;
            }

            //get delta width
            int deltaWidth = e.X - m_resizeX;

            // Live resizing; in guide mode only the event fires, and the width is applied when the
            // mouse is released.
            if (!m_useResizingGuide)    //perform resize
            {
                PerformResize(m_resizingColumn, deltaWidth);
            }

            //raise events; in guide mode the delta is not applied yet
            CyColumnChangedArgs eventArgs = new CyColumnChangedArgs(m_resizingColumn,
                m_columns[m_resizingColumn].Width + (m_useResizingGuide ? deltaWidth : 0), deltaWidth, e.X, m_useResizingGuide);
            CyBasic.RaiseEvent<CyColumnChangedArgs>(m_columnSizeChanging, this, eventArgs, m_lock);

            Refresh();
        }

        /// <summary>
        /// Resets highlighting if the cursor leaves the header bounds.
        /// </summary>
        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);

            if (m_highlightColumn != INVALID_COL)
            {
                Invalidate();
                m_highlightColumn = INVALID_COL;
            }
        }

        /// <summary>
        /// OverRidden mousedown to determine if the user is starting to
        /// resize a column.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            if (m_resizable)
            {
                int col = 0;
                // No break, so when two boundaries are within the halo the rightmost one wins.
                for (int i = 0, count = m_fillArea ? m_columns.Length - 1 : m_columns.Length; i < count; ++i)
                {
                    col += m_columns[i].Width;

                    if (e.X > (col - RESIZE_HALO) && e.X < (col + RESIZE_HALO))
                    {
                        m_resizingColumn = i;
                        m_resizeX = e.X;
                    }
                }
            }
        }

        /// <summary>
        /// If we're performing a resize operation, fire ColumnSizeChanged event
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            if (m_resizingColumn != INVALID_COL)
            {
                //get delta width
                int deltaWidth = e.X - m_resizeX;
                // In live mode the deltas were already applied during the drag, so applying this
                // one again would double them.
                if (m_useResizingGuide)
                {
                    PerformResize(m_resizingColumn, deltaWidth);
                }

                if( m_maintainProportions )
                    GatherProportions();

                //raise events
                CyColumnChangedArgs eventArgs = new CyColumnChangedArgs(m_resizingColumn, m_columns[m_resizingColumn].Width, deltaWidth, e.X, m_useResizingGuide);
                CyBasic.RaiseEvent<CyColumnChangedArgs>(m_columnSizeChanged, this, eventArgs, m_lock);

                Invalidate();

                m_resizingColumn = INVALID_COL;
            }
        }

        /// <summary>
        /// Overridden from Control.  If m_useResizingGuide is false, then resize operations touch
        /// multiple controls.  To keep items compatible, we redraw the entire form when used as a
        /// regular control.  This does impact performance, so only do so when absolutely neccessary.
        /// </summary>
        public override void Refresh()
        {
            // Live resizing redraws the whole parent so that linked controls stay lined up.
            if (Parent != null && !this.UseResizingGuide)
                Parent.Refresh();
            else
                base.Refresh();
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// gives the x position of the leftmost edge of the column
        /// </summary>
        private int ColumnStart(int col)
        {
            int x = Padding.Left;

            for (int i = 0; i < col; ++i)
                x += m_columns[i].Width;

            return x;
        }

        /// <summary>
        /// Draws the column at the x boundry delimited by width with a background
        /// gradient of color
        /// </summary>
        private void DrawColumn(Graphics g, int col, Color color)
        {
            Rectangle bounds = new Rectangle(ColumnStart(col), 0,
                                             m_columns[col].Width, Height);

            bounds.Inflate(BORDER_X, BORDER_Y);

            using (Brush insBrush = new LinearGradientBrush(bounds, color, Color.White, GRADIENT_ANGLE))
            {
                g.FillRectangle(insBrush, bounds);
                bounds.Inflate(-2, TEXT_BORDER_Y);
                TextRenderer.DrawText(g, m_columns[col].Text, Font,
                                      bounds, Color.Black, TextFormatFlags.EndEllipsis);
            }
        }

        /// <summary>
        /// Calculates the proportions of each column
        /// </summary>
        private void GatherProportions()
        {
            // The proportions are reset to zeros and only filled by the loop at the end, so the
            // array length always matches the column count.
            m_proportions = new double[m_columns.Length];

            //allocate empty columns
            if (m_fillArea)
            {
                int headerSize = 0;
                for (int i = 0; i < m_columns.Length; ++i)
                    headerSize += m_columns[i].Width;

                if (m_maintainProportions)
                {
                    for (int i = 0; i < m_columns.Length; ++i)
                        m_columns[i].Width = (int)((double)(m_columns[i].Width) * (double)(Width) / headerSize);
                }
                else if( m_columns.Length >= 1 )
                {
                    // Without proportions, all spare or missing width goes to the first column.
                    m_columns[0].Width += Width - headerSize;
                }

                FillClientArea();
            }

            for (int i = 0; i < m_columns.Length; ++i)
            {
                // Proportions are floored at 1%, so even a very narrow column keeps some width
                // when the control grows.
                m_proportions[i] = m_columns[i].Width / (double)(Width);

                if (m_proportions[i] < MIN_PROPORTION)
                    m_proportions[i] = MIN_PROPORTION;
            }
        }

        //auto size columns
        protected void CyHeader_SizeChanged(object sender, EventArgs e)
        {
            if (m_maintainProportions)
            {
                for (int i = 0; i < m_columns.Length; i++)
                {
                    // At a width of 400 with a proportion of 0.25, the column gets 100 px, but
                    // never less than its minimum width.
                    m_columns[i].Width = (int)(Width * m_proportions[i]);

                    if (m_columns[i].Width < m_columns[i].MinimumWidth)
                        m_columns[i].Width = m_columns[i].MinimumWidth;
                }

                Refresh();
            }

            if (m_fillArea)
                FillClientArea();
        }

        /// <summary>
        /// Resizes the columns and updates.
        /// </summary>
        private void PerformResize(int col, int delta)
        {
            // This uses m_resizingColumn rather than col. When proportions are kept, the next
            // column, if there is one, loses what this one gains, so the total stays the same.
            m_columns[m_resizingColumn].Width += delta;

            if (m_maintainProportions && m_resizingColumn + 1 < m_columns.Length)
            {
                m_columns[m_resizingColumn + 1].Width -= delta;
            }

            // The anchor moves with each delta applied, so the next mouse move only adds the new
            // movement.
            m_resizeX += delta;
        }

        /// <summary>
        /// Helper function to encapsulate highlighting changes
        /// </summary>
        private void HighlightColumn(int x)
        {
            int col = HitTest(x);
            if (col != m_highlightColumn)
            {
                m_highlightColumn = col;
                Invalidate();
            }
        }

        /// <summary>
        /// Garentees that the header is always filling the area
        /// of the parent control.
        /// </summary>
        private void FillClientArea()
        {
            int headerSize = 0;

            if (Parent != null)
            {
                int parentWidth = Parent.Width;
                // The header is shrunk to the parent's width but never widened to it.
                if (parentWidth < Width)
                    Width = parentWidth;
            }

            for (int i = 0; i < m_columns.Length; ++i)
                headerSize += m_columns[i].Width;

            if( m_columns.Length > 0 )
                m_columns[m_columns.Length-1].Width += Width - headerSize;
        }
        #endregion

        #region Dispose
        protected override void Dispose(bool wasUser)
        {
            if (wasUser)
            {
                components.Dispose();

                //auto size columns
                SizeChanged -= new EventHandler(CyHeader_SizeChanged);
            }

            base.Dispose(wasUser);
        }
        #endregion

        #region Component Designer generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Guards adding and removing handlers for the column events and is handed to RaiseEvent.
        /// </summary>
        private object m_lock = new object();    // lock

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;

            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.DoubleBuffer, true);
        }

        #endregion

        #region Private Members

        public const int LeftRightPadding = 3;
        public const int TopBottomPadding = 4;

        private const int BORDER_X = -1;
        private const int BORDER_Y = 0;

        private const int TEXT_BORDER_X = -3;
        private const int TEXT_BORDER_Y = -4;

        private const int RESIZE_HALO = 4;
        private const int RESIZE_BAR_WIDTH = 3;

        private const int INVALID_COL = -1;

        private const int GRADIENT_ANGLE = -90;

        private const int MIN_WIDTH = 3;
        private const float MIN_PROPORTION = 0.01f;

        private Color m_headerColor;
        private Color m_highlightColor;

        private int m_highlightColumn;
        private int m_resizingColumn;
        private int m_resizeX;

        private CyHeaderColumn[] m_columns;

        private bool m_resizable;
        private bool m_maintainProportions;
        private bool m_fillArea;
        private bool m_useResizingGuide;

        private double[] m_proportions;
        #endregion
    }

    /// <summary>
    /// Event args for changing columns
    /// Column--the column that has changed (or is changing)
    /// NewWidth--the new width of the column
    /// DeltaWidth--the change in width
    /// LocationX--the end location where column landed
    /// UseResizingGuide--whether the resizing guide is in use.
    /// </summary>
    public class CyColumnChangedArgs : EventArgs
    {
        public readonly int Column;
        public readonly int NewWidth;
        public readonly int DeltaWidth;
        public readonly int LocationX;
        public readonly bool UseResizingGuide;

        public CyColumnChangedArgs(int col, int newWidth, int delta, int locX, bool useResizingGuide)
        {
            Column = col;
            NewWidth = newWidth;
            DeltaWidth = delta;
            LocationX = locX;
            UseResizingGuide = useResizingGuide;
        }
    }

    /// <summary>
    /// Simple object to represent the header label and the width
    /// of a column in pixels.
    /// </summary>
    public class CyHeaderColumn
    {
        public CyHeaderColumn(string text, int width)
        {
            m_width = width;
            m_text = text;
            m_minWidth = 7;
        }

        /// <summary>
        /// get the text of the header
        /// </summary>
        public string Text
        {
            get
            {
                return m_text;
            }
        }

        /// <summary>
        /// get/set width of column
        /// </summary>
        public int Width
        {
            get { return m_width; }
            // Values below the minimum are raised to it, so a width is never below MinimumWidth;
            // the default minimum is 7.
            set { m_width = value >= m_minWidth ? value : m_minWidth; }
        }

        /// <summary>
        /// get/set minimum width of column
        /// </summary>
        public int MinimumWidth
        {
            get { return m_minWidth; }
            set 
            { 
                m_minWidth = value;
                // Raising the minimum also widens a column that is currently narrower.
                if (m_width < m_minWidth)
                    m_width = m_minWidth;
            }
        }

        private int m_width;
        private string m_text;
        private int m_minWidth;
    }
}
