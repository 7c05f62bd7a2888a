using System;
using System.Drawing;
using System.Windows.Forms;

namespace NorleNo.Common.Base.Controls
{
    /// <summary>
    /// A node of the CyTreeListView
    /// </summary>
    public class CyTreeListViewNode : TreeNode
    {
        /// <summary>
        /// Subitems of the node
        /// </summary>
        private CyTreeListViewCell[] m_subitems;
        private bool m_enabled;
        private CyTreeListViewNodeCollection m_collection;
        private CyTreeListControl m_parent;

        public CyTreeListViewNode()
            :
            this(-1, -1)
        {
        }

        /// <summary>
        /// Starts with no subitems. The child collection is built here while m_parent is still
        /// null; setting ParentControl passes the control on to it.
        /// </summary>
        public CyTreeListViewNode(int imageIndex, int selectedImageIndex)
            :
            base(string.Empty, imageIndex, selectedImageIndex)
        {
            this.m_subitems = new CyTreeListViewCell[0];
            this.m_enabled = true;
            m_collection = new CyTreeListViewNodeCollection(m_parent, base.Nodes);
        }

        public CyTreeListControl ParentControl
        {
            get
            {
                return m_parent;
            }
            set
            {
                m_parent = value;
                m_collection.ParentControl = value;
            }
        }

        /// <summary>
        /// Gets the node's parent.
        /// </summary>
        public new CyTreeListViewNode Parent
        {
            get
            {
                // Throws InvalidCastException if the parent is a plain TreeNode.
                return (CyTreeListViewNode)base.Parent;
            }
        }

        /// <summary>
        /// Gets the collection of nodes this node owns.
        /// </summary>
        public new CyTreeListViewNodeCollection Nodes
        {
            get
            {
                return this.m_collection;
            }
        }

        /// <summary>
        /// Gets the next node.
        /// </summary>
        public new CyTreeListViewNode NextNode
        {
            get
            {
                return (CyTreeListViewNode)base.NextNode;
            }
        }

        /// <summary>
        /// Gets the previous node.
        /// </summary>
        public new CyTreeListViewNode PrevNode
        {
            get
            {
                return (CyTreeListViewNode)base.PrevNode;
            }
        }

        /// <summary>
        /// Gets the number of subitems this node has.
        /// </summary>
        public int SubitemCount
        {
            get
            {
                return m_subitems.Length;
            }
        }

        /// <summary>
        /// Gets the subitem at the given index.
        /// </summary>
        /// <param name="index">The index of the subitem to get.</param>
        /// <returns></returns>
        public CyTreeListViewCell this[int index]
        {
            get
            {
                return m_subitems[index];
            }
            set
            {
                // Does not set the cell's Parent, unlike AddSubitem.
                m_subitems[index] = value;
            }
        }

        /// <summary>
        /// Gets the subitem associated with the column provided.
        /// </summary>
        /// <param name="colIndex">The index of the column.</param>
        /// <returns>The subitem associated with the column provided.</returns>
        public CyTreeListViewCell GetAssociatedCell(int colIndex)
        {
            Point colSpan = new Point(-1, -1);
            for (int i = 0; i < this.SubitemCount; ++i)
            {
                // Example: spans 1 then 2 give columns (0,0) then (1,2).
                colSpan = new Point(colSpan.Y + 1, colSpan.Y + this[i].ColSpan);
                if (i <= colSpan.X && colIndex <= colSpan.Y) return this[i];
            }
            return null;
        }

        /// <summary>
        /// Gets or sets whether this node is enabled.
        /// </summary>
        public bool Enabled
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

        /// <summary>
        /// Adds a subitem to this node.
        /// </summary>
        /// <param name="item">The subitem to add.</param>
        public void AddSubitem(CyTreeListViewCell item)
        {
            int length = m_subitems.Length;
            Array.Resize<CyTreeListViewCell>(ref m_subitems, length + 1);
            this.m_subitems[length] = item;
            item.Parent = this;
        }

        /// <summary>
        /// Removes all subitems from this node.
        /// </summary>
        public void ClearSubitems()
        {
            // The old cells keep their Parent reference.
            this.m_subitems = new CyTreeListViewCell[0];
        }

        /// <summary>
        /// Invalidates this node.
        /// </summary>
        public void Invalidate()
        {
            // Without a ParentControl nothing is repainted.
            if (m_parent != null)
            {
                this.m_parent.InvalidatePaint(Bounds);
            }
        }
    }

    /// <summary>
    /// For the new node text changed event to convey information about the change.
    /// </summary>
    public class CyTreeListViewNodeTextChanged : EventArgs
    {
        public readonly CyTreeListViewNode Node;
        public readonly int Column;
        public readonly string OldText;
        public readonly string NewText;
        private bool m_cancel;

        public CyTreeListViewNodeTextChanged(CyTreeListViewNode n, int col, string otext, string ntext)
        {
            Node = n;
            Column = col;
            OldText = otext;
            NewText = ntext;
            m_cancel = false;
        }

        /// <summary>
        /// Lets a handler veto the text change.
        /// </summary>
        public bool Cancel
        {
            get { return m_cancel; }
            set { m_cancel = value; }
        }
    }
}
