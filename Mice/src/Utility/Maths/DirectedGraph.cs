/*
 * Stores a directed, weighted graph as a vertex set plus an adjacency map from each origin to its
 * destinations and weights, with a default weight for edges added without one. Edges may only join
 * vertices that are already present, and removing a vertex also drops its outgoing and incoming
 * edges. BreadthFirstSearch follows outgoing edges only, while GetConnectedComponents follows
 * edges in both directions to split the graph into weakly connected subgraphs. TopologicalOrder
 * works on a Copy so the caller's graph keeps its edges, and it throws GraphException if any edge
 * is left when the order is complete.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mice.Utility.Maths
{
    internal class DirectedGraph<T, D>
    {
        /// <summary>
        /// Edges[a][b] is the weight of the edge a→b. An origin becomes a key only on its first
        /// AddEdge and can keep an empty inner map after RemoveEdge, so every lookup checks
        /// ContainsKey first.
        /// </summary>
        private Dictionary<T, Dictionary<T, D>> Edges = new Dictionary<T, Dictionary<T, D>>();
        private HashSet<T> Vertices;
        private Type EdgeType = typeof(D);
        /// <summary>
        /// Used by AddEdge(v1, v2) and handed on to every graph built by Copy and
        /// GetConnectedComponents.
        /// </summary>
        private D defaultWeight;

        public DirectedGraph(D defaultWeight)
        {
            Vertices = new HashSet<T>();
            this.defaultWeight = defaultWeight;
        }

        public DirectedGraph(List<T> initial_nodes, D defaultWeight) : this(defaultWeight)
        {
            foreach (T node in initial_nodes)
                AddVertex(node);
        }

        public List<T> GetVertices()
        {
            return new List<T>(Vertices);
        }

        /// <summary>
        /// Vertices are added before edges because AddEdge rejects endpoints that are not yet
        /// vertices.
        /// </summary>
        public DirectedGraph<T, D> Copy()
        {
            DirectedGraph<T, D> target = new DirectedGraph<T, D>(defaultWeight);

            foreach (T vertex in Vertices)
                target.AddVertex(vertex);

            foreach (T origin in Edges.Keys)
            {
                foreach (T destination in Edges[origin].Keys)
                {
                    D weight = Edges[origin][destination];
                    target.AddEdge(origin, destination, weight);
                }
            }

            return target;
        }

        public void AddVertex(T v)
        {
            if (!Vertices.Contains(v))
                Vertices.Add(v);
        }

        public void RemoveVertex(T v)
        {
            // An unknown vertex throws GraphException, whereas AddVertex ignores a duplicate.
            if (Vertices.Contains(v))
                Vertices.Remove(v);
            else
                throw new GraphException("No such edge (" + v + ")");

            // Remove the outgoing edges.
            if (Edges.ContainsKey(v))
                Edges.Remove(v);

            // Remove the ingoing edges.
            foreach (T vertex in Vertices)
            {
                // The vertex is already gone from Vertices, so this loop scans only the remaining
                // vertices for edges that point at it.
                if (Edges.ContainsKey(vertex) && Edges[vertex].ContainsKey(v))
                    Edges[vertex].Remove(v);
            }
        }

        public void AddEdge(T v1, T v2, D weight)
        {
            if (!Vertices.Contains(v1))
                throw new GraphException("Graph contains no node '" + v1 + "'");

            if (!Vertices.Contains(v2))
                throw new GraphException("Graph contains no node '" + v2 + "'");

            if (!Edges.ContainsKey(v1))
                Edges.Add(v1, new Dictionary<T, D>());

            // Indexer assignment replaces the weight of an existing edge, so each ordered pair has
            // at most one edge; v1 == v2 passes both checks and gives a self-loop.
            Edges[v1][v2] = weight;
        }

        public void AddEdge(T v1, T v2)
        {
            AddEdge(v1, v2, defaultWeight);
        }

        public void RemoveEdge(T v1, T v2)
        {
            // Removing an edge that does not exist does nothing.
            if (Edges.ContainsKey(v1) && Edges[v1].ContainsKey(v2))
                Edges[v1].Remove(v2);
        }

        public int CountIncoming(T node)
        {
            // In-degree is found by scanning every vertex's outgoing map, so the cost grows with
            // the number of vertices.
            int total = 0;

            foreach (T vertex in Vertices)
            {
                if (Edges.ContainsKey(vertex) && Edges[vertex].ContainsKey(node))
                    total++;
            }

            return total;
        }

        public int NumVertices()
        {
            return Vertices.Count();
        }

        public int NumEdges()
        {
            int total = 0;

            // Empty inner maps left behind by RemoveEdge add zero to the total.
            foreach (T key in Edges.Keys)
                total += Edges[key].Count();

            return total;
        }

        public List<T> GetNeighbours(T node)
        {
            List<T> results = new List<T>();

            if (Edges.ContainsKey(node))
            {
                foreach (T key in Edges[node].Keys)
                    results.Add(key);
            }

            return results;
        }

        public List<T> GetIncomingVertices(T node)
        {
            List<T> results = new List<T>();

            foreach (T vertex in Vertices)
            {
                if (Edges.ContainsKey(vertex) && Edges[vertex].ContainsKey(node))
                    results.Add(vertex);
            }

            return results;
        }

        public bool VerticesConnected(T v1, T v2)
        {
            return BreadthFirstSearch(v1, n => n.Equals(v2));
        }

        /// <summary>
        /// A node is marked visited when it is dequeued, not when it is enqueued, so it may sit in
        /// the queue several times but is tested and expanded only once. The source is tested
        /// first, so VerticesConnected(v, v) returns true.
        /// </summary>
        private bool BreadthFirstSearch(T source, Delegate stopCallback)
        {
            HashSet<T> visited_nodes = new HashSet<T>();
            Queue<T> queue = new Queue<T>();

            queue.Enqueue(source);

            while (queue.Count > 0)
            {
                T node = queue.Dequeue();

                if (!visited_nodes.Contains(node))
                {
                    visited_nodes.Add(node);

                    if (stopCallback(node))
                        return true;

                    foreach (T neighbour in GetNeighbours(node))
                        queue.Enqueue(neighbour);
                }
            }

            return false;
        }

        public List<T> TopologicalOrder(T[] StartNodes)
        {
            return TopologicalOrder(new List<T>(StartNodes));
        }

        /// <summary>
        /// Kahn's method: a node is emitted when dequeued, and a neighbour is queued once removing
        /// the current edge leaves it with no incoming edges. Example: edges A→B, A→C, B→C with
        /// start [A]. A is emitted; removing A→B queues B; removing A→C leaves B→C, so C waits. B
        /// is emitted; removing B→C queues C; the result is A, B, C. A vertex with no edges that is
        /// not a start node does not appear in the result.
        /// </summary>
        public List<T> TopologicalOrder(List<T> StartNodes)
        {
            // This copy is very important. We'll remove nodes from the graph while processing it.
            DirectedGraph<T, D> graph_copy = Copy();
            List<T> result = new List<T>();
            Queue<T> queue = new Queue<T>(StartNodes);

            while (queue.Count() > 0)
            {
                T node = queue.Dequeue();
                result.Add(node);

                // GetNeighbours returns a new list, so the loop can remove edges from graph_copy
                // while it iterates.
                foreach (T neighbour in graph_copy.GetNeighbours(node))
                {
                    // Remove the edge between the current node and its neighbour,
                    // because we are changing the graph...
                    graph_copy.RemoveEdge(node, neighbour);

                    if (graph_copy.CountIncoming(neighbour) == 0)
                        queue.Enqueue(neighbour);
                }
            }

            // A leftover edge means its target never reached zero incoming edges, which happens
            // with a cycle or with an edge that points into a start node.
            if (graph_copy.NumEdges() > 0)
                throw new GraphException("The graph has at least one cycle, or the start nodes have incoming edges.");

            return result;
        }

        /// <summary>
        /// Each vertex ends up in exactly one component. For example, A→B and C→B form a single
        /// component that contains both edges.
        /// </summary>
        public List<DirectedGraph<T, D>> GetConnectedComponents()
        {
            // Contains already visited nodes.
            HashSet<T> visited_vertices = new HashSet<T>();
            List<DirectedGraph<T, D>> results = new List<DirectedGraph<T, D>>();

            foreach (T vertex in Vertices)
            {
                if (!visited_vertices.Contains(vertex))
                {
                    // New subgraph.
                    DirectedGraph<T, D> subgraph = new DirectedGraph<T, D>(defaultWeight);
                    subgraph.AddVertex(vertex);

                    // Search this subgraph.
                    Queue<T> queue = new Queue<T>();
                    queue.Enqueue(vertex);

                    while (queue.Count > 0)
                    {
                        T current_vertex = queue.Dequeue();

                        if (!visited_vertices.Contains(current_vertex))
                        {
                            visited_vertices.Add(current_vertex);
                            subgraph.AddVertex(current_vertex);

                            // Consider both out-going and in-coming vertices so that we also find paths...
                            List<T> neighbours = GetNeighbours(current_vertex);
                            // A vertex can be queued more than once here; the visited check on
                            // dequeue skips the repeats.
                            neighbours.AddRange(GetIncomingVertices(current_vertex));

                            foreach (T node in neighbours)
                            {
                                queue.Enqueue(node);
                            }
                        }
                    }

                    // Add edges.
                    foreach (T origin in subgraph.Vertices)
                    {
                        List<T> list = GetNeighbours(origin);
                        subgraph.AddVertex(origin);

                        foreach (T destination in list)
                        {
                            subgraph.AddVertex(destination);
                            subgraph.AddEdge(origin, destination, Edges[origin][destination]);
                        }
                    }

                    results.Add(subgraph);
                }
            }

            return results;
        }

        /// <summary>
        /// Callback type for BreadthFirstSearch; inside this class it hides System.Delegate.
        /// </summary>
        private delegate bool Delegate(T vertex);
    }
}
