using System.Collections.Generic;
using System.Diagnostics;

namespace NorleNo.Common.Base
{
    #region Graph

    /// <summary>
    /// Mathematical abstract data type: G=(V, E) where V and E are a finite sets of nodes and edges respectively.
    /// Note that nodes and edges hold generic data of type N and E respectively.
    /// This class provides a basic graph used to represent semantic information about nodes and edges.
    /// The key attribute is that it allows bijective mapping of edges and nodes to their neighbors.
    /// Cycles (or loops) are also supported in this model.
    /// </summary>
    /// <typeparam name="N">Node data type</typeparam>
    /// <typeparam name="E">Edge data type</typeparam>
    public class CyGraph<N, E>
    {
        /// <summary>
        /// Ids start at 0, go up by one per add and are never reused. Since every add appends, an
        /// id is also the index into m_nodes or m_edges.
        /// </summary>
        private int m_nodeAllocId = 0;
        private int m_edgeAllocId = 0;

        private bool m_isDirected;
        public bool IsDirected
        {
            get { return m_isDirected; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public CyGraph() : this(true) { }

        /// <summary>
        /// Removal sets the slot to null instead of shrinking the list, which keeps each id equal
        /// to its index. Nodes and Edges may therefore hold nulls.
        /// </summary>
        private List<CyGraphNode<N, E>> m_nodes = new List<CyGraphNode<N, E>>();
        private List<CyGraphEdge<N, E>> m_edges = new List<CyGraphEdge<N, E>>();
        public CyGraph(bool isDirected)
        {
            this.m_isDirected = isDirected;
        }

        #region Manipulators

        /// <summary>
        /// Add a node (V) to the graph with data of type N.  The new node id is guaranteed to be unique.
        /// </summary>
        /// <param name="nodeData">node data of type N</param>
        /// <returns>A reference to the new node</returns>
        public CyGraphNode<N, E> AddNode(N nodeData)
        {
            N data = nodeData;
            // The third node added gets id 2 and sits at m_nodes[2].
            CyGraphNode<N, E> node = new CyGraphNode<N, E>(data, m_nodeAllocId++, m_isDirected);
            m_nodes.Add(node);
            return node;
        }

        /// <summary>
        /// Add an edge (E) to the graph between nodes u and v with null data (default).
        /// </summary>
        /// <param name="u">source node.  If m_isDirected is true, edge is (n, v).  Otherwise it is (v, n).</param>
        /// <param name="v">sink node.  If m_isDirected is true, edge is (n, v).  Otherwise it is (v, n).</param>
        /// <returns>A reference to the new edge</returns>
        public CyGraphEdge<N, E> AddEdge(CyGraphNode<N, E> u, CyGraphNode<N, E> v)
        {
            // default(E) is null for reference types and zero for numeric ones.
            return AddEdge(default(E), u, v);
        }

        /// <summary>
        /// Adds an edge (E) to the graph between nodes u and v with the given data.
        /// </summary>
        /// <param name="edgeData">edge data of type E</param>
        /// <param name="u">source node.  If m_isDirected is true, edge is (n, v).  Otherwise it is (v, n).</param>
        /// <param name="v">sink node.  If m_isDirected is true, edge is (n, v).  Otherwise it is (v, n).</param>
        /// <returns>A reference to the new edge</returns>
        public CyGraphEdge<N, E> AddEdge(E edgeData, CyGraphNode<N, E> u, CyGraphNode<N, E> v)
        {
            E data = edgeData;
            CyGraphEdge<N, E> edge = new CyGraphEdge<N, E>(data, m_edgeAllocId++, m_isDirected);
            m_edges.Add(edge);
            // Directed edges use Source and Sink, undirected ones U and V; using the other pair
            // trips an assert.
            if (m_isDirected)
            {
                edge.Source = u;
                edge.Sink = v;
            }
            else
            {
                edge.U = u;
                edge.V = v;
            }
            // In an undirected graph InEdges is the same list as OutEdges, so each endpoint lists
            // the edge once, and a self-loop is listed twice on its node.
            u.OutEdges.Add(edge);
            v.InEdges.Add(edge);
            return edge;
        }
        #endregion

        #region Accessors

        public List<CyGraphNode<N, E>> Nodes
        {
            get { return m_nodes; }
        }

        public List<CyGraphEdge<N, E>> Edges
        {
            get { return m_edges; }
        }

        /// <summary>
        /// Returns null for a removed node and throws for an id never handed out.
        /// </summary>
        public CyGraphNode<N, E> GetNodeById(int nodeId)
        {
            return m_nodes[nodeId];
        }

        public CyGraphEdge<N, E> GetEdgeById(int edgeId)
        {
            return m_edges[edgeId];
        }

        /// <summary>
        /// List.Remove drops only the first match, so an undirected self-loop listed twice on its
        /// node loses both entries through these two calls. Removing an already removed id does
        /// nothing.
        /// </summary>
        public void RemoveEdgeById(int edgeId)
        {
            CyGraphEdge<N, E> e = m_edges[edgeId];
            if (e != null)
            {
                (m_isDirected ? e.Source : e.U).OutEdges.Remove(e);
                (m_isDirected ? e.Sink : e.V).InEdges.Remove(e);
                m_edges[edgeId] = null;
            }
        }

        public void RemoveNodeById(int nodeId)
        {
            CyGraphNode<N, E> n = m_nodes[nodeId];
            if (n != null)
            {
                // keep the edges alive until the node is removed
                List<int> listOfEdgesToDelete = new List<int>();

                foreach (CyGraphEdge<N, E> e in n.InEdges)
                {
                    listOfEdgesToDelete.Add(e.Id);
                }
                foreach (CyGraphEdge<N, E> e in n.OutEdges)
                {
                    listOfEdgesToDelete.Add(e.Id);
                }
                // Ids are copied first because RemoveEdgeById edits InEdges and OutEdges, which
                // would break a foreach over them. In an undirected graph both are one list, so
                // each id appears twice; the second removal finds a null slot and does nothing.
                foreach (int id in listOfEdgesToDelete)
                {
                    this.RemoveEdgeById(id);
                }
                m_nodes[nodeId] = null;
            }
        }

        #endregion

        #region Advanced

        /// <summary>
        /// Detects the first cycle found in graph starting from a given starting node.
        /// </summary>
        /// <param name="start">Start node</param>
        /// <returns>True if a cycle is detected</returns>
        public bool HasCycle(CyGraphNode<N, E> start)
        {
            CyGraphEdge<N, E> cycleDetectEdge = null;
            return HasCycle(start, ref cycleDetectEdge);
        }

        /// <summary>
        /// Detects the first cycle found in graph starting from a given starting node.
        /// </summary>
        /// <param name="start">Start node</param>
        /// <param name="cycleDetectEdge">The edge describing the first cycle found in the graph.  NULL if no cycle is found in the graph.</param>
        /// <returns>True if a cycle is detected</returns>
        public bool HasCycle(CyGraphNode<N, E> start, ref CyGraphEdge<N, E> cycleDetectEdge)
        {
            // Only nodes reachable from start are searched. The first back edge found aborts the
            // traversal and is returned; with none, the edge stays null.
            CyGraphDfsTraversal<N, E> dfs = new CyGraphDfsTraversal<N, E>(this);
            CyGraphEdge<N, E> detectEdge = null;
            bool hasCycle = false;
            CyGraphDfsTraversal<N, E>.VisitedEdgeEventHandler cycleDetector = delegate(object sender, CyGraphEdge<N, E> visitedEdge, CyGraphDfsTraversal<N, E>.EdgeType edgeType)
            {
                // A back edge leads to a node still on the current DFS path, which closes a cycle.
                if (edgeType == CyGraphDfsTraversal<N, E>.EdgeType.BACK)
                {
                    dfs.AbortTraversal();
                    hasCycle = true;
                    detectEdge = visitedEdge;
                }
            };
            dfs.OnVisitEdge += cycleDetector;
            dfs.Traverse(start);

            cycleDetectEdge = detectEdge;
            return hasCycle;
        }

        #endregion
    }
    #endregion

    #region Generic Component
    /// <summary>
    /// Abstract component class for all items that are in the graph.
    /// </summary>
    public abstract class CyGraphComponent
    {
        private int m_id;
        public CyGraphComponent(int id)
        {
            m_id = id;
        }

        public int Id
        {
            get { return m_id; }
        }
    }

    /// <summary>
    /// Abstract generic component.
    /// </summary>
    /// <typeparam name="T">Data type of contained store</typeparam>
    public abstract class CyGraphComponent<T> : CyGraphComponent
    {
        private T m_data;
        public CyGraphComponent(T data, int id)
            : base(id)
        {
            m_data = data;
        }

        public T Data
        {
            get { return m_data; }
            set { m_data = value; }
        }

        /// <summary>
        /// GetType().Name keeps the generic arity, e.g. "[CyGraphNode`2 id=3 data=a]".
        /// </summary>
        public override string ToString()
        {
            // Null data, as AddEdge(u, v) gives, shows as nothing.
            return "[" + GetType().Name + " id=" + Id + " data=" + m_data + "]";
        }
    }
    #endregion

    #region Node

    /// <summary>
    /// Commonly referred to as a Vertex
    /// </summary>
    public sealed class CyGraphNode<N, E> : CyGraphComponent<N>
    {
        private List<CyGraphEdge<N, E>> m_inEdges;
        private List<CyGraphEdge<N, E>> m_outEdges;

        public CyGraphNode(N nodeData, int id, bool isGraphDirected)
            : base(nodeData, id)
        {
            // In an undirected graph both properties return the same list, so a change through one
            // shows in the other.
            m_outEdges = new List<CyGraphEdge<N, E>>();

            // in undirected graph, all edges for a node is sotored in OutEdges only
            if (isGraphDirected)
            {
                m_inEdges = new List<CyGraphEdge<N, E>>();
            }
            else
                m_inEdges = m_outEdges;
        }

        /// <summary>
        /// Get edges that come into this node.
        /// </summary>
        public List<CyGraphEdge<N, E>> InEdges
        {
            get { return m_inEdges; }
        }

        /// <summary>
        /// Get edges that go out of this node.
        /// </summary>
        public List<CyGraphEdge<N, E>> OutEdges
        {
            get { return m_outEdges; }
        }
    }

    #endregion

    #region Edge

    /// <summary>
    /// Commonly referred to as an Arc. This class supports both directed and undirected edges / arcs.
    /// </summary>
    public sealed class CyGraphEdge<N, E> : CyGraphComponent<E>
    {
        /// <summary>
        /// Source and U share m_source, Sink and V share m_sink; which pair may be used depends on
        /// isDirectedEdge. A failed Trace.Assert reports but does not stop the access.
        /// </summary>
        private CyGraphNode<N, E> m_source;
        private CyGraphNode<N, E> m_sink;

        private bool m_isDirectedEdge;

        public CyGraphEdge(E edgeData, int id, bool isDirectedEdge)
            : base(edgeData, id)
        {
            m_isDirectedEdge = isDirectedEdge;
        }

        /// <summary>
        /// For undirected graph
        /// </summary>
        public CyGraphNode<N, E> U
        {
            get { Trace.Assert(!m_isDirectedEdge); return m_source; }
            set { Trace.Assert(!m_isDirectedEdge); this.m_source = value; }
        }

        /// <summary>
        /// For directed graph
        /// </summary>
        public CyGraphNode<N, E> Source
        {
            get { Trace.Assert(m_isDirectedEdge); return m_source; }
            set { Trace.Assert(m_isDirectedEdge); this.m_source = value; }
        }

        /// <summary>
        /// For undirected graph
        /// </summary>
        public CyGraphNode<N, E> V
        {
            get { Trace.Assert(!m_isDirectedEdge); return m_sink; }
            set { Trace.Assert(!m_isDirectedEdge); this.m_sink = value; }
        }

        /// <summary>
        /// For directed graph
        /// </summary>
        public CyGraphNode<N, E> Sink
        {
            get { Trace.Assert(m_isDirectedEdge); return m_sink; }
            set { Trace.Assert(m_isDirectedEdge); this.m_sink = value; }
        }

        /// <summary>
        /// Get the node on the oppiste end that goes to the specified fromNode
        /// </summary>
        /// <param name="fromNode">A reference to the node on this node</param>
        /// <returns>The oppiste node</returns>
        public CyGraphNode<N, E> GetAdjacentNode(CyGraphNode<N, E> fromNode)
        {
            // Directed: only the source gets an answer, the sink; any other node gets null.
            // Undirected: any node other than U gets U, even one not on the edge. For edge (a, b):
            // a gives b, b gives a, c gives a.
            if (m_isDirectedEdge)
            {
                if (m_source != fromNode)
                    return null;
                else
                    return m_sink;
            }
            else if (m_source == fromNode)
            {
                return m_sink;
            }
            else
            {
                // work under the assumption that the edge is original coming out of m_sink
                return m_source;
            }
        }
    }

    #endregion
}
