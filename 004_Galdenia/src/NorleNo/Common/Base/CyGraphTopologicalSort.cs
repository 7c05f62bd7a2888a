using System.Collections.Generic;

namespace NorleNo.Common.Base
{
    /// <summary>
    /// Orders nodes by reverse DFS finish time, so for every edge source to sink the source comes
    /// before the sink when the graph is acyclic.
    /// </summary>
    public class CyGraphTopologicalSort<N, E>
    {
        private CyGraph<N,E> m_graph;
        public CyGraphTopologicalSort(CyGraph<N,E> g)
        {
            m_graph = g;
        }

        /// <summary>
        /// Perform a topological sort of the nodes in the graph.
        /// </summary>
        /// <returns>Returns a LinkedList of Nodes</returns>
        public LinkedList<CyGraphNode<N,E>> TopologicalSort()
        {
            // Cycles are not collected on this path. A back edge aborts the walk and the returned
            // list is empty.
            List<List<CyGraphNode<N, E>>> cycles;
            return TopologicalSort(false, out cycles);
        }

        /// <summary>
        /// Perform a topological sort of the nodes in the graph.  If cycles
        /// are found in the graph, this function will return back a list of cycles, each cycle
        /// being a list of nodes that comprises a single cycle if one exists.
        /// </summary>
        /// <param name="cycles">List of cycles where each cycle is a list of nodes forming a cycle</param>
        /// <returns>Returns a LinkedList of Nodes sorted in topological order.</returns>
        public LinkedList<CyGraphNode<N, E>> TopologicalSort(out List<List<CyGraphNode<N, E>>> cycles)
        {
            return TopologicalSort(true, out cycles);
        }

        /// <summary>
        /// Perform a topological sort of the nodes in the graph.  If cycles
        /// are found in the graph, this function will return back a list of cycles, each cycle
        /// being a list of nodes that comprises a single cycle if one exists.
        /// </summary>
        /// <param name="cycles">List of cycles where each cycle is a list of nodes forming a cycle</param>
        /// <returns>Returns a LinkedList of Nodes sorted in topological order.</returns>
        LinkedList<CyGraphNode<N, E>> TopologicalSort(bool reportCycles, out List<List<CyGraphNode<N, E>>> cycles)
        {
            CyGraphDfsTraversal<N, E> trav = new CyGraphDfsTraversal<N, E>(m_graph);
            LinkedList<CyGraphNode<N, E>> ret = new LinkedList<CyGraphNode<N, E>>();
            // Track nodes visited during an iteration so we may easily tell us where cycles
            // are in the graph
            LinkedList<CyGraphNode<N, E>> path = new LinkedList<CyGraphNode<N, E>>();

            // These will only be valid if we are tracking down cycles
            List<List<CyGraphNode<N, E>>> tmpcycles;
            if (reportCycles)
            {
                tmpcycles = new List<List<CyGraphNode<N, E>>>();
            }
            else
            {
                tmpcycles = null;
            }

            // path mirrors the grey nodes in discovery order, which lets a back edge be traced
            // back to its target.
            trav.OnVisitNode += (object sender, CyGraphNode<N, E> node) =>
                {
                    path.AddLast(node);
                };

            // If we find any back edges in the graph, then we need to stop and return an error
            trav.OnVisitEdge += (object sender, CyGraphEdge<N, E> visitedEdge, CyGraphDfsTraversal<N,E>.EdgeType edgeType) =>
                {
                    if (edgeType == CyGraphDfsTraversal<N, E>.EdgeType.BACK)
                    {
                        // Each back edge adds one cycle list. The same cycle can show up again
                        // through another back edge, and the sort result is still returned even
                        // though it is not a valid order when cycles exist.
                        if (reportCycles)
                        {
                            // Ok we need to add in the path from the adjacent node to the
                            // current node in traversal.
                            CyGraphNode<N, E> adjacent = visitedEdge.Sink;
                            // Start at the end of the current node path, iterate backwards
                            // until the adjacent node is found, adding in the items along the path
                            LinkedListNode<CyGraphNode<N, E>> p = path.Last;
                            List<CyGraphNode<N, E>> l = new List<CyGraphNode<N, E>>(16);
                            // The loop relies on the sink being grey and therefore somewhere on
                            // path; otherwise p becomes null and this throws. It assumes Sink is
                            // the node adjacent to the current one, as the traversal's
                            // GetAdjacentNode gives.
                            while (p.Value != adjacent)
                            {
                                l.Add(p.Value);
                                p = p.Previous;
                            }
                            // Don't forget to add the adjacent node because we *will* always have
                            // a list of atleast two nodes forming a cycle
                            l.Add(adjacent);
                            tmpcycles.Add(l);
                        }
                        else
                        {
                            // Stops the walk and clears the partial order. Nodes that finish after
                            // the abort are not added, because the loop exits first.
                            trav.AbortTraversal();
                            ret.Clear();
                        }
                    }
                };

            // Insert the node at the front of the list and remove it from the 
            // tracked visited nodes of the last iteration when its been completed.
            trav.OnFinishNode += (object sender, CyGraphNode<N,E> finishedNode) =>
                {
                    // Finished nodes are put at the front, so the last node to finish ends up
                    // first. Example: for edges A->B->C, C finishes, then B, then A, giving A,B,C.
                    ret.AddFirst(finishedNode);
                    // The finished node is always the last one on path, because nodes finish in
                    // the reverse of their discovery order within one DFS branch.
                    path.RemoveLast();
                };

            trav.Traverse();

            cycles = tmpcycles;
            return ret;
        }
    }
}
