/*
 * Builds random node graphs and animates the move from one to the next. Graph scatters nodes in a
 * flattened ellipsoid and links them into a nearest-neighbour spanning tree. It then walks that
 * tree from a random node to get a path, and samples that path by a 0..1 parameter. GraphDemo
 * keeps two graphs of the same node count. UpdateTime switches between a still phase and a
 * transition phase; when a transition ends, the next graph becomes the current one and a new next
 * graph is made. Node i of one graph is blended with node i of the other, and the edges and path
 * fade or grow over it. Simplex noise, scaled by the still phase, moves every drawn position.
 */
using QuickDraw;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace QuickDraw.Samples
{
    /// <summary>
    /// Synthetic graph with linearly interpolating points.
    /// </summary>
    internal class Graph
    {
        /// <summary>
        /// Positions are indexed by node number. Indices in edges and path refer into this array.
        /// </summary>
        readonly Vector3[]                  positions;
        /// <summary>
        /// A spanning tree with NodeCount - 1 edges, each stored with the smaller node index first.
        /// </summary>
        public readonly List<(int from, int to)>   edges;
        public readonly List<int>           path;
        /// <summary>
        /// Counts path segments (nodes minus one). Every segment counts as one unit, whatever its
        /// real length, both here and in GraphDemo.DrawPath.
        /// </summary>
        public readonly float               pathLength;

        public Graph(int count, float radius)
        {
            // The order matters: edges need positions, and the path walks the edges.
            positions = GenerateNodes(count, radius);
            edges = GenerateEdges();
            path = GenerateRandomPath();
            pathLength = path.Count - 1;
        }

        public int NodeCount => positions.Length;
        public int PathNodeCount => path.Count;
        
        public Vector3 GetPosition(int node)
        {
            return positions[node];
        }
        
        public int GetPathNode(int index)
        {
            return path[index];
        }

        /// <summary>
        /// Example with a 5-node path (pathLength 4) and t = 0.6: 4 × 0.6 = 2.4, so iA = 2, and the
        /// result is 40% of the way from path node 2 to path node 3. At t = 1, iA = 4 reaches the
        /// last index, and the last node is returned.
        /// </summary>
        public Vector3 InterpolatePath(float t)
        {
            t = Mathf.Clamp01(t);
            int iA = Mathf.FloorToInt(pathLength * t);
            if (iA >= path.Count - 1)
                return positions[GetPathNode(path.Count - 1)];

            Vector3 start = positions[GetPathNode(iA)];
            Vector3 end = positions[GetPathNode(iA + 1)];
            return Vector3.Lerp(start, end, pathLength * t - iA);
        }
        
        /// <summary>
        /// The normalized screen size acts as an aspect weighting. For 1920×1080 it gives about
        /// (0.87, 0.49), so extend is about (0.87, 0.25, 0.87): points spread wide in X and Z and
        /// stay flat in Y. A zero-sized screen normalizes to zero and puts every node at the
        /// origin.
        /// </summary>
        static Vector3[] GenerateNodes(int count, float radius)
        {
            Vector2 screen = new Vector2(Screen.width, Screen.height).normalized;
            Vector3 extend = new Vector3(screen.x, screen.y * 0.5f, screen.x);

            var nodes = new Vector3[count];
            for (int i = 0; i < count; i++) {
                Vector3 point = Vector3.Scale(Random.insideUnitSphere, extend) * radius;
                nodes[i] = point;
            }
            return nodes;
        }

        /// <summary>
        /// Grows a minimum spanning tree one node at a time, starting from node 0. Each round finds
        /// the closest pair between an unjoined node and a joined node, adds that edge, and moves
        /// the node to the joined set. Each round scans every open/processed pair, so the build
        /// costs about n³/6 distance checks in total.
        /// </summary>
        List<(int,int)> GenerateEdges()
        {
            var edges = new List<(int,int)>();
            var processedNodes = new List<int>() { 0 };
            var openNodes = new List<int>();
            (int, int) FindClosestPair()
            {
                float closestDistance = float.MaxValue;
                int closestOpenIndex = -1;
                int closestOpenNode;
                int closestClosedIndex = -1;
                int closestClosedNode;
                
                for (int i = 0; i < openNodes.Count; i++) {
                    Vector3 position1 = positions[openNodes[i]];
                    for (int j = 0; j < processedNodes.Count; j++) {
                        Vector3 position2 = positions[processedNodes[j]];
                        // Squared distance is enough to compare distances, and it skips the square
                        // root.
                        float distance = Vector3.SqrMagnitude(position1 - position2);
                        if (closestDistance > distance) {
                            closestDistance = distance;
                            closestOpenIndex = i;
                            closestClosedIndex = j;
                        }
                    }
                }
                closestOpenNode = openNodes[closestOpenIndex];
                closestClosedNode = processedNodes[closestClosedIndex];
                return (closestOpenNode, closestClosedNode);
            }

            for (int i = 1; i < positions.Length; i++) {
                openNodes.Add(i);
            }

            // Each pass joins exactly one node, so this runs NodeCount - 1 times.
            while (openNodes.Any()) {
                (int open, int closed) = FindClosestPair();
                if (open < closed)
                    edges.Add((open, closed));
                else
                    edges.Add((closed, open));
                openNodes.Remove(open);
                processedNodes.Add(open);
            }
            return edges;
        }

        /// <summary>
        /// Starts at a random node and keeps adding a tree neighbour that is not on the path yet,
        /// for at most 20 steps (up to 21 nodes). Each step takes the first matching edge in list
        /// order, so only the start node is random. The walk stops growing at a dead end, but the
        /// remaining iterations still run.
        /// </summary>
        List<int> GenerateRandomPath()
        {
            var result = new List<int>();

            int? FindNextNode()
            {
                int head = result.Last();
                foreach ((int a, int b) in edges) {
                    if (head == a && !result.Contains(b))
                        return b;
                    else if (head == b && !result.Contains(a))
                        return a;
                }
                return null;
            }
            do {
                int first = Random.Range(0, positions.Length);
                result.Clear();
                result.Add(first);
                for (int i = 0; i < 20; i++) {
                    int? next = FindNextNode();
                    // Note still requiring at least two points
                    if (next.HasValue)
                        result.Add(next.Value);
                }
            } while (result.Count < 2);
            
            return result;
        }
    }
    
    /// <summary>
    /// Demo that manages all graph-related animations.
    /// </summary>
    [ExecuteAlways]
    internal class GraphDemo : DemoBase
    {
        /// <summary>
        /// Simplex noise generators
        /// </summary>
        private readonly static SimplexNoise noiseX = new SimplexNoise(0);
        private readonly static SimplexNoise noiseY = new SimplexNoise(1);
        private readonly static SimplexNoise noiseZ = new SimplexNoise(2);
        
        /// <summary>
        /// Configures the graph synthesis.
        /// </summary>
        [Header("Graph")]
        [Range(10f, 1000f)]
        public int       nodeCount = 100;
        [Range(1f, 100f)]
        public float     areaRadius = 10f;
        
        /// <summary>
        /// Configures the graph nodes and grid.
        /// </summary>
        [Header("Nodes")]
        public float     nodeSize = 0.3f;
        public Color     nodeColor = new Color(0f, 0.5f, 0.25f, 0.5f);
        public float     nodeTextHeight = 0.4f;
        public Color     nodeTextColor = Color.white;
        public Color     projectionColor = new Color(0.5f, 0.5f, 0.5f, 0.5f);
        
        /// <summary>
        /// Configures the graph edges.
        /// </summary>
        [Header("Edges")]
        public float     edgeWidth3D = 0.02f;
        public Color     edgeColor = Color.cyan;
        public Color     edgeTextColor = Color.white;

        /// <summary>
        /// Configures the graph path.
        /// </summary>
        [Header("Path")]
        public float     pathWidth = 2f;
        public Color     pathNodeColor = new Color(0f, 0.5f, 0f, 0.5f);
        public Color     pathColor = Color.yellow;
        public Color     pathStartColor = Color.green;
        public Color     pathTargetColor = Color.red;

        /// <summary>
        /// Configures the sample grid.
        /// </summary>
        [Header("Grid")]
        public float     gridWidth = 1f;
        public Color     gridColor = Color.grey;
        public float     gridMainWidth = 2f;
        public Color     gridMainColor = Color.grey;

        [Space]
        /// <summary>
        /// Animation of positions.
        /// </summary>
        public AnimationCurve positionCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

        /// <summary>
        /// Animation of colors.
        /// </summary>
        public AnimationCurve colorCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

        /// <summary>
        /// Timings of transition and stillness phases.
        /// </summary>
        [Range(0.1f, 60f)]
        public float     stillTime = 5f;
        [Range(0.1f, 10f)]
        public float     transitionTime = 2f;

        /// <summary>
        /// Configures the noise effect.
        /// </summary>
        [Header("Noise")]
        public float     positionFrequency = 0.05f;
        public float     timeFrequency = 1f;
        public AnimationCurve noiseCurve = AnimationCurve.Constant(0f, 0f, 1f);

        /// <summary>
        /// Current graph instance.
        /// </summary>
        private Graph currentGraph, nextGraph;
        /// <summary>
        /// Transition mode.
        /// </summary>
        private bool  inTransition;
        /// <summary>
        /// Animation phase for still and transition setups.
        /// </summary>
        public  float stillPhase, transitionPhase;
        /// <summary>
        /// Remaining time phase.
        /// </summary>
        private float timeLeft;
        /// <summary>
        /// Current time.
        /// </summary>
        private float time;

        /// <summary>
        /// Draws the whole graph demo.
        /// </summary>
        private void DrawAll()
        {
            using (QDraw.Push()) {
                DrawNodes(currentGraph, nextGraph, transitionPhase);
                DrawEdges(currentGraph, nextGraph, transitionPhase);
                // The last argument is the fraction of stillTime used so far. It only places the
                // bus, and the bus is drawn only during the still phase.
                DrawPath(currentGraph, nextGraph, transitionPhase, 1f - timeLeft/stillTime);
                DrawGrid();
            }
        }

        void DrawNodes(Graph graphA, Graph graphB, float phase)
        {
            for (int i = 0; i < graphA.NodeCount; i++) {
                Vector3 posA = GetPosition(graphA, i);
                Vector3 posB = GetPosition(graphB, i);
                Vector3 pos = Interpolate(posA, posB, phase);

                Color color;
                // The path membership checks are linear searches, done for every node.
                bool pathA = graphA.path.Contains(i);
                bool pathB = graphB.path.Contains(i);
                // A node on both paths keeps the path color. A node only on the current path fades
                // to the plain color as the transition advances, and a node only on the next path
                // fades the other way.
                if (pathA && pathB)
                    color = pathNodeColor;
                else if (!pathA && !pathB)
                    color = nodeColor;
                else if (pathA)
                    color = Color.Lerp(pathNodeColor, nodeColor, phase);
                else
                    color = Color.Lerp(nodeColor, pathNodeColor, phase);

                QDraw.Point3D(pos, nodeSize, color);
                // Labels count from 1 while node indices count from 0.
                QDraw.Text3D(i + 1, pos, nodeTextHeight, nodeTextColor);
                
                // Highlight the height
                Vector3 projectionStart = pos;
                // Drops the node straight down to the y = 0 plane. The dashed line and circle mark
                // how high it stands above the grid.
                projectionStart.y = 0f;
                QDraw.DashedLine(projectionStart, pos, projectionColor);
                QDraw.Circle(projectionStart, Vector3.up, 0.1f, projectionColor);
            }
        }
        
        void DrawEdges(Graph graphA, Graph graphB, float phase)
        {
            var edgesA = graphA.edges;
            var edgesB = graphB.edges;
            using (QDraw.Push()) {
                QDraw.LineWidth3D = edgeWidth3D;

                // The current edges fade out and the next edges fade in, each through colorCurve.
                // With the default linear curve, at phase 0.25 the alphas are 0.75 and 0.25.
                float colorPhase = colorCurve.Evaluate(1f - phase);
                float nextColorPhase = colorCurve.Evaluate(phase);
                Color color = edgeColor;
                color.a = colorPhase;
                for (int i = 0; i < edgesA.Count; i++) {
                    (int from, int to) = edgesA[i];
                    // Both ends blend between the two graphs, so the current edges follow the
                    // moving nodes.
                    Vector3 posA = Interpolate(GetPosition(graphA, from), GetPosition(graphB, from), phase);
                    Vector3 posB = Interpolate(GetPosition(graphA, to), GetPosition(graphB, to), phase);
                    QDraw.Line3D(posA, posB, color);
                }
                
                color.a = nextColorPhase;
                // At phase 0 the next graph's edges would have the alpha of colorCurve(0), so they
                // are skipped.
                if (phase > 0f) {
                    for (int i = 0; i < edgesB.Count; i++) {
                        (int from, int to) = edgesB[i];
                        Vector3 posB = Interpolate(GetPosition(graphA, to), GetPosition(graphB, to), phase);
                        QDraw.Line3D(
                            Interpolate(GetPosition(graphA, from), GetPosition(graphB, from), phase), posB,
                            color);
                    }
                }
            }
        }

        void DrawPath(Graph graphA, Graph graphB, float phase, float stillPhase)
        {
            var pathA = graphA.path;
            var pathB = graphB.path;
            using (QDraw.Push()) {
                QDraw.LineWidth = pathWidth;
                QDraw.Color = Color.LerpUnclamped(pathTargetColor, pathColor, 1f - phase);
                
                // The current path shrinks from its start toward its end. With 4 path nodes and
                // phase 0.5, distance is 1.5: the last segment is drawn in full, the one before it
                // becomes a 0.5-unit arrow starting at its later node, and the rest is skipped.
                float distance = graphA.pathLength * (1f - phase);
                for (int i = pathA.Count - 1; i > 0; i--) {
                    Vector3 a = GetPosition(graphA, pathA[i]);
                    Vector3 b = GetPosition(graphA, pathA[i - 1]);
                    const float length = 1f;
                    if (length > distance) {
                        // The shortened arrow is cut to distance world units along the segment,
                        // not to that fraction of it.
                        b = a + (b - a).normalized * distance;
                        distance = 0f;
                    } else {
                        distance -= length;
                    }

                    QDraw.Arrow( b, a);
                    if (distance <= 0f)
                        break;
                }

                if (phase > 0f) {
                    QDraw.Color = Color.LerpUnclamped(pathStartColor, pathColor, phase);
                    // The next path grows from its start by the same unit-per-segment count. The
                    // arrows point forward along the path, and the color blends from
                    // pathStartColor toward pathColor as the phase goes up.
                    distance = graphB.pathLength * phase;

                    for (int i = 0; i < pathB.Count - 1; i++) {
                        Vector3 a = GetPosition(graphB, pathB[i]);
                        Vector3 b = GetPosition(graphB, pathB[i + 1]);
                        const float length = 1f;
                        if (length > distance) {
                            b = a + ( b - a).normalized * distance;
                            distance = 0f;
                        } else {
                            distance -= length;
                        }

                        QDraw.Arrow(a, b);
                        if (distance <= 0f)
                            break;
                    }
                }

                QDraw.LineWidth = edgeWidth3D;

                // Start house
                int iA1 = graphA.GetPathNode(0), iB1 = graphB.GetPathNode(0);
                int iA2 = graphA.GetPathNode(1), iB2 = graphB.GetPathNode(1);
                Vector3 houseA = Interpolate(GetPosition(graphA, iA1), GetPosition(graphB, iB1), phase);
                Vector3 dir = (Interpolate(GetPosition(graphA, iA2), GetPosition(graphB, iB2), phase) - houseA).normalized;
                QDraw.Icon3D("house", houseA - dir*0.5f, nodeSize*2f, Color.white);

                // Finish flag
                int iA3 = graphA.GetPathNode(graphA.PathNodeCount - 1), iB3 = graphB.GetPathNode(graphB.PathNodeCount - 1);
                int iA4 = graphA.GetPathNode(graphA.PathNodeCount - 2), iB4 = graphB.GetPathNode(graphB.PathNodeCount - 2);
                Vector3 flagA = Interpolate(GetPosition(graphA, iA3), GetPosition(graphB, iB3), phase);
                Vector3 flagB = Interpolate(GetPosition(graphA, iA4), GetPosition(graphB, iB4), phase);
                dir = (flagA - flagB).normalized;
                QDraw.Icon3D("checkered-flag", flagA + dir*0.5f, nodeSize*2f, Color.white);

                // Current position for still phase
                if (!inTransition) {
                    // The bus moves along the current path as the still phase runs. It is hidden
                    // during transitions.
                    Vector3 busPos = graphA.InterpolatePath(stillPhase);
                    QDraw.Icon3D("bus", busPos, nodeSize*4f, Color.white);
                }
            }
        }

        void DrawGrid()
        {
            using (QDraw.Push()) {
                QDraw.LineWidth = gridWidth;
                QDraw.Color = gridColor;
                // A square of side 2 × areaRadius, centred on the origin on the y = 0 plane. The
                // darker axis lines through the centre are drawn over it afterwards.
                Vector3 start = new Vector3(-areaRadius, 0f, -areaRadius);
                Vector3 stepRight = new Vector3(areaRadius * 2f, 0f, 0f);
                Vector3 stepUp = new Vector3(0f, 0f, areaRadius * 2f);
                QDraw.Grid(start, stepRight, stepUp, 16);
                
                QDraw.Color = gridMainColor;
                QDraw.LineWidth = gridMainWidth;
                QDraw.Line(new Vector3(-areaRadius, 0f, 0f), new Vector3(areaRadius, 0f, 0f));
                QDraw.Line(new Vector3(0f, 0f, -areaRadius), new Vector3(0f, 0f, areaRadius));
            }
        }

        /// <summary>
        /// Every drawn node position goes through the noise first, so nodes, edges, path arrows and
        /// icons all move together.
        /// </summary>
        Vector3 GetPosition(Graph graph, int index)
        {
            Vector3 posA = graph.GetPosition(index);
            posA = Distort(posA);
            return posA;
        }

        Vector3 Interpolate(Vector3 a, Vector3 b, float t)
        {
            // positionCurve changes how fast the blend moves. Because the lerp is unclamped, curve
            // values outside 0..1 make nodes overshoot their start or end position.
            return Vector3.LerpUnclamped(a, b, positionCurve.Evaluate(t));
        }

        Vector3 Distort(Vector3 p)
        {
            // Only x, z and time are sampled, so nodes with the same x and z get the same offset
            // whatever their height.
            float x = noiseX.GetValue(p.x * positionFrequency, time * timeFrequency, p.z * positionFrequency);
            float y = noiseY.GetValue(p.x * positionFrequency, time * timeFrequency, p.z * positionFrequency);
            float z = noiseZ.GetValue(p.x * positionFrequency, time * timeFrequency, p.z * positionFrequency);
            // The offset is scaled by noiseCurve at the current stillPhase field, so its strength
            // follows the still/transition timing.
            return p + new Vector3(x, y, z) * noiseCurve.Evaluate(stillPhase);
        }

        private void OnEnable()
        {
            // Both graphs are built when the component is enabled, and the cycle starts at the
            // beginning of a still phase.
            currentGraph = new Graph(nodeCount, areaRadius);
            nextGraph = new Graph(nodeCount, areaRadius);
            inTransition = false;
            timeLeft = stillTime;
        }

        void Update()
        {
            // Time and phases only move in play mode. In edit mode the graphs are drawn frozen at
            // their last phase.
            if (Application.isPlaying) {
                UpdateTime();
                ControlCamera();
            }
            
            // Everything is drawn in the object's local space.
            QDraw.Matrix = transform.localToWorldMatrix;
            DrawAll();
        }

        private void UpdateTime()
        {
            time = Time.time;
            timeLeft -= Time.deltaTime;
            // Adding the next phase's length, rather than setting it, carries over the overshoot.
            // For example, timeLeft = -0.02 with transitionTime = 2 gives 1.98.
            if (timeLeft < 0f) {
                if (inTransition) {
                    timeLeft += stillTime;
                    inTransition = false;
                    // The finished transition's target becomes the current graph, and a new target
                    // is generated straight away for the next transition.
                    currentGraph = nextGraph;
                    nextGraph = new Graph(nodeCount, areaRadius);
                } else {
                    timeLeft += transitionTime;
                    inTransition = true;
                }
            }

            if (inTransition) {
                // For example, with transitionTime 2 and 0.5 s left, transitionPhase is 0.75 and
                // stillPhase is 0.25.
                transitionPhase = 1f - timeLeft / transitionTime;
                stillPhase = 1f - transitionPhase;
            } else {
                transitionPhase = 0f;
                stillPhase = 1f - timeLeft / stillTime;
            }
        }
    }
}
