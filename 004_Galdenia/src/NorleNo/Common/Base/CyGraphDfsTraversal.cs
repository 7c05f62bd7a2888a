/*
 * Walks a CyGraph depth first without recursion, using a linked list as a stack. It reports
 * through events each node as it is entered, each out edge classified as tree, back or
 * forward/cross, and each node once everything below it has finished. Colors indexed by node Id
 * mark nodes as unvisited, open or finished.
 */
using System.Collections.Generic;

namespace NorleNo.Common.Base
{
    public class CyGraphDfsTraversal<N, E>
    {
        public delegate void VisitNodeEventHandler(object sender, CyGraphNode<N, E> visitedNode);
        public delegate void FinishNodeEventHandler(object sender, CyGraphNode<N, E> visitedNode);
        public enum EdgeType { TREE, BACK, FORWARD_CROSS }
        public delegate void VisitedEdgeEventHandler(object sender,
                                                     CyGraphEdge<N, E> visitedEdge,
                                                     EdgeType edgeType);

        public event VisitNodeEventHandler OnVisitNode;
        public event FinishNodeEventHandler OnFinishNode;
        public event VisitedEdgeEventHandler OnVisitEdge;

        public enum Color { WHITE, GREY, BLACK};

        private CyGraph<N, E> m_graph;
        /// <summary>
        /// Checked before each pop, so an abort from an event handler takes effect after the
        /// current node's edges are handled. In Traverse(), every later DfsVisit call then returns
        /// at once.
        /// </summary>
        private bool m_halted;

        public CyGraphDfsTraversal(CyGraph<N,E> g)
        {
            m_graph = g;
        }

        public void AbortTraversal()
        {
            m_halted = true;
        }

        /// <summary>
        /// Only nodes reachable from start are entered. The color array is sized by Nodes.Count and
        /// indexed by Id, so every Id must be below that count.
        /// </summary>
        public void Traverse(CyGraphNode<N, E> start)
        {
            m_halted = false;
            var nodeStack = new LinkedList<CyGraphNode<N, E>>();
            nodeStack.AddFirst(start);
            Color[] c = new Color[m_graph.Nodes.Count];
            for (int i = 0; i < c.Length; i++)
            {
                c[i] = Color.WHITE;
            }
            DfsVisit(nodeStack, c);
        }

        /// <summary>
        /// Starts a new search from each node that is still white, so unless the traversal is
        /// aborted, every node is entered even when the graph is disconnected.
        /// </summary>
        public void Traverse()
        {
            m_halted = false;
            Color[] c = new Color[m_graph.Nodes.Count];
            int i;
            for (i = 0; i < c.Length; i++)
            {
                c[i] = Color.WHITE;
            }

            foreach (CyGraphNode<N,E> v in m_graph.Nodes)
            {
                // RemoveNodeById leaves a null in the node list.
                if (v != null && c[v.Id] == Color.WHITE)
                {
                    LinkedList<CyGraphNode<N, E>> nodeStack = new LinkedList<CyGraphNode<N, E>>();
                    nodeStack.AddFirst(v);
                    DfsVisit(nodeStack, c);
                }
            }
        }

        private void DfsVisit(LinkedList<CyGraphNode<N, E>> nodeStack, Color[] color)
        {
            // The edge each node was last pushed through; the copy pushed last is the one popped
            // first.
            Dictionary<CyGraphNode<N, E>, CyGraphEdge<N, E>> pushedBy = new Dictionary<CyGraphNode<N, E>, CyGraphEdge<N, E>>();
            while (!m_halted && nodeStack.Count > 0)
            {
                CyGraphNode<N, E> v = nodeStack.First.Value;
                nodeStack.RemoveFirst();
                if (color[v.Id] == Color.WHITE)
                {
                    if (OnVisitNode != null)
                        OnVisitNode(this, v);
                    color[v.Id] = Color.GREY;
                    // The node goes back on the stack beneath its children. When it is popped
                    // again as grey, everything pushed after it has finished, so it turns black
                    // and OnFinishNode fires.
                    nodeStack.AddFirst(v);

                    foreach (CyGraphEdge<N,E> e in v.OutEdges)
                    {
                        // In an undirected graph the edge that led here leads straight back to the
                        // grey parent; it is no cycle.
                        if (!m_graph.IsDirected && pushedBy.ContainsKey(v) && pushedBy[v] == e)
                            continue;
                        CyGraphNode<N,E> u = e.GetAdjacentNode(v);
                        // A node reached through several edges while still white is pushed once
                        // per edge, with a TREE report each time. Copies popped after it turns
                        // black match no branch and are skipped.
                        if (color[u.Id] == Color.WHITE)
                        {
                            if (OnVisitEdge != null)
                                OnVisitEdge(this, e, EdgeType.TREE);
                            pushedBy[u] = e;
                            nodeStack.AddFirst(u);
                        }
                        else if (color[u.Id] == Color.GREY)
                        {
                            // A grey target is an ancestor still open on the stack, so this edge
                            // closes a cycle.
                            if (OnVisitEdge != null)
                                OnVisitEdge(this, e, EdgeType.BACK);
                        }
                        else if (color[u.Id] == Color.BLACK)
                        {
                            // Black targets have already finished; forward and cross edges are not
                            // told apart.
                            if (OnVisitEdge != null)
                                OnVisitEdge(this, e, EdgeType.FORWARD_CROSS);
                        }
                    }
                }
                else if (color[v.Id] == Color.GREY)
                {
                    color[v.Id] = Color.BLACK;
                    if (OnFinishNode != null)
                        OnFinishNode(this, v);
                }
            }
        }
    }
}
