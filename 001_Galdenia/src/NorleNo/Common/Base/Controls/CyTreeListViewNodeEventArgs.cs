using System;

namespace NorleNo.Common.Base.Controls
{
    /// <summary>
    /// Shared by the deleting and deleted events; Cancel only matters before removal.
    /// </summary>
    public class CyNodeDeletingEventArgs : EventArgs
    {
        //The node being deleted
        public readonly CyTreeListViewNode Node;
        //Whether the deletion was cancelled, used only for the deleting event
        private bool m_cancel;

        public CyNodeDeletingEventArgs(CyTreeListViewNode n)
        {
            Node = n;
            Cancel = false;
        }

        /// <summary>
        /// Returns and allows setting of whether the deletion was cancelled
        /// </summary>
        public bool Cancel
        {
            get { return m_cancel; }
            set { m_cancel = value; }
        }
    }

    public class CyNodeDoubleClickEventArgs : EventArgs
    {
        public readonly CyTreeListViewNode Node;
        public readonly int Cell;

        public CyNodeDoubleClickEventArgs(CyTreeListViewNode node, int cell)
        {
            Node = node;
            Cell = cell;
        }
    }
}
