using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.CompilerServices;

namespace NorleNo.Common.Base.Controls
{
    /// <summary>
    /// Collection of tree list view nodes raising add and delete events.
    /// </summary>
	public class CyTreeListViewNodeCollection
    {
        
        private TreeNodeCollection m_collection;
        private CyTreeListControl m_parent;
        private object m_eventLock = new object();
        private event EventHandler<CyNodeDeletingEventArgs> m_nodeDeleting;
        private event EventHandler<CyNodeDeletingEventArgs> m_nodeDeleted;
        private event EventHandler<EventArgs> m_nodeAdded;

        /// <summary>
        /// Wraps a WinForms TreeNodeCollection to raise add and delete events; the wrapped
        /// collection still holds the nodes.
        /// </summary>
        public CyTreeListViewNodeCollection(CyTreeListControl parent, TreeNodeCollection collec)
        {
            this.m_collection = collec;
            this.m_parent = parent;
        }

        /// <summary>
        /// The control given to the nodes added from now on.
        /// </summary>
        internal CyTreeListControl ParentControl
        {
            set { m_parent = value; }
        }

        public event EventHandler<CyNodeDeletingEventArgs> NodeDeleting
        {
            add
            {
                lock (m_eventLock)
                {
                    m_nodeDeleting += value;
                }
            }
            remove
            {
                lock (m_eventLock)
                {
                    m_nodeDeleting -= value;
                }
            }
        }

        public event EventHandler<CyNodeDeletingEventArgs> NodeDeleted
        {
            add
            {
                lock (m_eventLock)
                {
                    m_nodeDeleted += value;
                }
            }
            remove
            {
                lock (m_eventLock)
                {
                    m_nodeDeleted -= value;
                }
            }
        }

        public event EventHandler<EventArgs> NodeAdded
        {
            add
            {
                lock (m_eventLock)
                {
                    m_nodeAdded += value;
                }
            }
            remove
            {
                lock (m_eventLock)
                {
                    m_nodeAdded -= value;
                }
            }
        }

        #region TreeNodeCollection Stuff

        /// <summary>
        /// Gets the number of Nodes that this node contains.
        /// </summary>
        [Browsable(false)]
        public int Count
        {
            get
            {
                return this.m_collection.Count;
            }
        }

        /// <summary>
        /// Gets whether this collecton is read-only or not.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                return this.m_collection.IsReadOnly;
            }
        }

        /// <summary>
        /// Gets the node at the given index.
        /// </summary>
        /// <param name="index">The index of the node.</param>
        /// <returns>The node at the given index.</returns>
        public virtual TreeNode this[int index]
        {
            get
            {
                return m_collection[index];
            }
            set
            {
                m_collection[index] = value;
            }
        }

        /// <summary>
        /// Gets the node with the specified key.
        /// </summary>
        /// <param name="key">The name of the node.</param>
        /// <returns>The node with the specified key.</returns>
        public virtual TreeNode this[string key]
        {
            get
            {
                return m_collection[key];
            }
        }

        /// <summary>
        /// Adds a node to this collection.
        /// </summary>
        /// <param name="node">The node to add.</param>
        /// <returns>The index of the newly added node.</returns>
        public virtual int Add(CyTreeListViewNode node)
        {
            // Gives the node and its direct children this collection's control so they can
            // repaint; grandchildren are not updated.
            int i = this.m_collection.Add(node);
            node.ParentControl = m_parent;
            foreach (CyTreeListViewNode n in node.Nodes)
            {
                n.ParentControl = m_parent;
            }
            // NodeAdded carries no node; handlers have to inspect the collection.
            CyBasic.RaiseEvent(m_nodeAdded, this, EventArgs.Empty, m_eventLock);
            return i;
        }

        /// <summary>
        /// Adds a range of nodes to this collection.
        /// </summary>
        /// <param name="nodes">The nodes to add.</param>
        public virtual void AddRange(CyTreeListViewNode[] nodes)
        {
            // Unlike Add, only the top-level nodes get ParentControl set.
            this.m_collection.AddRange(nodes);
            foreach (CyTreeListViewNode node in nodes)
            {
                node.ParentControl = m_parent;
            }
            CyBasic.RaiseEvent(m_nodeAdded, this, EventArgs.Empty, m_eventLock);
        }

        /// <summary>
        /// Clears this collection.
        /// </summary>
        public virtual void Clear()
        {
            // As for one node, NodeDeleting may cancel; the args name no node.
            CyNodeDeletingEventArgs cne = new CyNodeDeletingEventArgs(null);
            CyBasic.RaiseEvent(m_nodeDeleting, this, cne, m_eventLock);
            if (!cne.Cancel)
            {
                m_collection.Clear();
                CyBasic.RaiseEvent(m_nodeDeleted, this, cne, m_eventLock);
            }
        }

        /// <summary>
        /// Determines whether a certain node is contained.
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public bool Contains(CyTreeListViewNode node)
        {
            return this.m_collection.Contains(node);
        }

        /// <summary>
        /// Determines whether a node with specific key is in collection.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public virtual bool ContainsKey(string key)
        {
            return this.m_collection.ContainsKey(key);
        }

        /// <summary>
        /// Copies all nodes in this collection to an array.
        /// </summary>
        /// <param name="dest"></param>
        /// <param name="index"></param>
        public void CopyTo(Array dest, int index)
        {
            m_collection.CopyTo(dest, index);
        }

        /// <summary>
        /// Finds all nodes with the specified key.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="searchAllChildren"></param>
        /// <returns></returns>
        public TreeNode[] Find(string key, bool searchAllChildren)
        {
            return m_collection.Find(key, searchAllChildren);
        }

        /// <summary>
        /// gets an enumerable based off the collection
        /// </summary>
        /// <returns></returns>
        public System.Collections.IEnumerator GetEnumerator()
        {
            return m_collection.GetEnumerator();
        }

        /// <summary>
        /// Gets the index of the specified node in this collection.
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public int IndexOf(CyTreeListViewNode node)
        {
            return m_collection.IndexOf(node);
        }

        /// <summary>
        /// gets the index of the node called [key]
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public virtual int IndexOfKey(string key)
        {
            return this.m_collection.IndexOfKey(key);
        }

        /// <summary>
        /// Inserts a node to the collection at the specified index.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="node"></param>
        public virtual void Insert(int index, CyTreeListViewNode node)
        {
            m_collection.Insert(index, node);
            node.ParentControl = m_parent;
            CyBasic.RaiseEvent(m_nodeAdded, this, EventArgs.Empty, m_eventLock);
        }

        /// <summary>
        /// Removes a given node.
        /// </summary>
        /// <param name="node"></param>
        public void Remove(CyTreeListViewNode node)
        {
            // NodeDeleting runs first and may cancel; NodeDeleted runs only after a real removal,
            // with the same args.
            CyNodeDeletingEventArgs cne = new CyNodeDeletingEventArgs(node);
            CyBasic.RaiseEvent(m_nodeDeleting, this, cne, m_eventLock);
            if (!cne.Cancel)
            {
                m_collection.Remove(node);
                CyBasic.RaiseEvent(m_nodeDeleted, this, cne, m_eventLock);
            }
        }

        /// <summary>
        /// removes the node at the specified index.
        /// </summary>
        /// <param name="index"></param>
        public virtual void RemoveAt(int index)
        {
            // The index is read before the event, so an out-of-range index throws before any
            // handler runs; a non-CyTreeListViewNode gives a null Node.
            CyNodeDeletingEventArgs cne = new CyNodeDeletingEventArgs(m_collection[index] as CyTreeListViewNode);
            CyBasic.RaiseEvent(m_nodeDeleting, this, cne, m_eventLock);
            if (!cne.Cancel)
            {
                m_collection.RemoveAt(index);
                CyBasic.RaiseEvent(m_nodeDeleted, this, cne, m_eventLock);
            }
        }

        /// <summary>
        /// removes the node with the key.
        /// </summary>
        /// <param name="key"></param>
        public virtual void RemoveByKey(string key)
        {
            // An unknown key gives a null Node in the args.
            CyNodeDeletingEventArgs cne = new CyNodeDeletingEventArgs(m_collection[key] as CyTreeListViewNode);
            CyBasic.RaiseEvent(m_nodeDeleting, this, cne, m_eventLock);
            if (!cne.Cancel)
            {
                m_collection.RemoveByKey(key);
                CyBasic.RaiseEvent(m_nodeDeleted, this, cne, m_eventLock);
            }
        }
        #endregion
    }
}
