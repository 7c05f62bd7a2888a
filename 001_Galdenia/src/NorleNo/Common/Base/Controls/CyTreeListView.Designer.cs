
namespace NorleNo.Common.Base.Controls
{
    partial class CyTreeListView
    {
        private System.ComponentModel.IContainer components = null;

        private void InitializeComponent()
        {
            this.m_scrollableControl = new System.Windows.Forms.ScrollableControl();
            this.m_tree = new CyTreeListControl();
            this.m_resizeLine = new System.Windows.Forms.PictureBox();
            this.m_header = new CyHeader();
            this.m_scrollableControl.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_resizeLine)).BeginInit();
            this.SuspendLayout();
            // 
            // m_scrollableControl
            // 
            this.m_scrollableControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_scrollableControl.AutoScroll = true;
            this.m_scrollableControl.BackColor = System.Drawing.SystemColors.Window;
            this.m_scrollableControl.Controls.Add(this.m_tree);
            this.m_scrollableControl.Location = new System.Drawing.Point(0, 28);
            this.m_scrollableControl.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.m_scrollableControl.Name = "m_scrollableControl";
            this.m_scrollableControl.Size = new System.Drawing.Size(200, 171);
            this.m_scrollableControl.TabIndex = 2;
            this.m_scrollableControl.TabStop = false;
            this.m_scrollableControl.Text = "scrollableControl1";
            // 
            // m_tree
            // 
            this.m_tree.AllowUsersToDeleteNodes = false;
            this.m_tree.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_tree.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.m_tree.CellEditMode = CyTreeListControl.EditMode.OnEnter;
            this.m_tree.ErrorIconSize = 12;
            this.m_tree.LineColor = System.Drawing.Color.FromArgb(172, 168, 153);
            this.m_tree.Location = new System.Drawing.Point(0, 0);
            this.m_tree.Margin = new System.Windows.Forms.Padding(0);
            this.m_tree.Name = "m_tree";
            this.m_tree.Scrollable = false;
            this.m_tree.SelectedNodeFontStyle = System.Drawing.FontStyle.Bold;
            this.m_tree.ShowChildLines = true;
            this.m_tree.ShowGrid = true;
            this.m_tree.ShowLines = false;
            this.m_tree.ShowNodeToolTips = true;
            this.m_tree.Size = new System.Drawing.Size(200, 171);
            this.m_tree.TabIndex = 1;
            this.m_tree.TextFlags = System.Windows.Forms.TextFormatFlags.EndEllipsis;
            this.m_tree.TreeSelectionForeColor = System.Drawing.SystemColors.HighlightText;
            this.m_tree.TreeSelectionWithFocusColor = System.Drawing.SystemColors.Highlight;
            this.m_tree.TreeSelectionWithoutFocusColor = System.Drawing.SystemColors.ControlDark;
            // 
            // m_resizeLine
            // 
            this.m_resizeLine.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)));
            this.m_resizeLine.BackColor = System.Drawing.Color.DarkGray;
            this.m_resizeLine.ErrorImage = null;
            this.m_resizeLine.Location = new System.Drawing.Point(-5, 0);
            this.m_resizeLine.Margin = new System.Windows.Forms.Padding(0);
            this.m_resizeLine.Name = "m_resizeLine";
            this.m_resizeLine.Size = new System.Drawing.Size(3, 199);
            this.m_resizeLine.TabIndex = 2;
            this.m_resizeLine.TabStop = false;
            this.m_resizeLine.Visible = false;
            // 
            // m_header
            // 
            this.m_header.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_header.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_header.Columns = new CyHeaderColumn[0];
            this.m_header.FillArea = true;
            this.m_header.HeaderColor = System.Drawing.Color.LightGray;
            this.m_header.HighlightColor = System.Drawing.Color.LightBlue;
            this.m_header.Location = new System.Drawing.Point(0, 0);
            this.m_header.MaintainColumnProportions = true;
            this.m_header.Margin = new System.Windows.Forms.Padding(1);
            this.m_header.MinimumSize = new System.Drawing.Size(3, 0);
            this.m_header.Name = "m_header";
            this.m_header.Resizeable = true;
            this.m_header.Size = new System.Drawing.Size(200, 27);
            this.m_header.TabIndex = 0;
            this.m_header.TabStop = false;
            this.m_header.UseResizingGuide = true;
            // 
            // CyTreeListView
            // 
            this.Controls.Add(this.m_resizeLine);
            this.Controls.Add(this.m_scrollableControl);
            this.Controls.Add(this.m_header);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "CyTreeListView";
            this.Size = new System.Drawing.Size(200, 199);
            this.m_scrollableControl.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_resizeLine)).EndInit();
            this.ResumeLayout(false);
        }

        private CyHeader m_header;
        private CyTreeListControl m_tree;
        private System.Windows.Forms.ScrollableControl m_scrollableControl;
        private System.Windows.Forms.PictureBox m_resizeLine;
    }
}
