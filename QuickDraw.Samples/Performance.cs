/*
 * Benchmarks the QDraw drawing calls, one shape kind at a time, and reports how many items each
 * kind can draw per millisecond. OnEnable seeds Unity's random generator and fills shared managed
 * and native arrays with random positions, vectors, colors and widths. It then uses reflection to
 * collect every private instance method named Draw* that takes one int and returns a string, and
 * calls each once with 0 to get its title. Start runs a coroutine that times each method over
 * growing counts, then at a fixed count for about two seconds, and appends the rate to a file. The
 * Draw methods read the arrays by index, so a count must never exceed BATCHED_ITEMS_LIMIT.
 */
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace QuickDraw.Samples
{
    internal class Performance : MonoBehaviour
    {
        /// <summary>
        /// Length of every generated array and the largest count the benchmark passes; the count
        /// loop steps by 100, so it lands exactly on this value.
        /// </summary>
        private const int BATCHED_ITEMS_LIMIT = 500000;

        [Header("General")]
        public int seed = 1;

        [Header("Sizes")]
        public int iconSize = 32;
        /// <summary>
        /// Length of every random vector and the base size of most drawn shapes.
        /// </summary>
        [Range(0.1f, 1.0f)]
        public float referenceScale = 0.3f;
        /// <summary>
        /// Size of the origin-centred box in which all random positions are placed.
        /// </summary>
        public Vector3 boxSize = new Vector3(6, 4, 6);

        [Header("Title")]
        public float titleHeight = 0.1f;
        public Color titleColor = Color.white;

        [Header("Shape Colors")]
        public Color wireColor = Color.white;
        public Color solidColor = Color.grey;

        [Header("Helpers")]
        public Camera sampleCamera;
        public Mesh sampleMesh;

        /// <summary>
        /// Parallel to showcases: entry i is the string that showcases[i] returned when called with
        /// 0.
        /// </summary>
        private List<string> showcaseTitles;
        private List<Func<int, string>> showcases;

        /// <summary>
        /// Native copies read through raw pointers by the batched Draw methods; they are allocated
        /// in OnEnable and disposed in OnDisable.
        /// </summary>
        private NativeArray<Vector3> positions;
        private NativeArray<Line> lines;
        private NativeArray<Color32> colors;
        private NativeArray<float> widths;

        /// <summary>
        /// Managed data filled by GeneratePositions and read by index i in the per-item Draw
        /// methods.
        /// </summary>
        private Vector3[] positionsA;
        private Vector3[] positionsB;
        private Vector3[] vectorsA;
        /// <summary>
        /// Cross product of vectorsA[i] with a vector from GetArbitraryPerpendicular, so it is
        /// perpendicular to vectorsA[i]; used as an up or start axis.
        /// </summary>
        private Vector3[] vectorsOrthA;
        private Vector3[] vectorsB;
        private int[] iconIndices;
        private Quaternion[] rotations;

        /// <summary>
        /// InitState must run before GeneratePositions, and GeneratePositions must run before the
        /// fill loop, because the loop copies positionsA and vectorsA into the native arrays.
        /// </summary>
        protected void OnEnable()
        {
            var bounds = new Bounds(Vector3.zero, boxSize);
            UnityEngine.Random.InitState(seed);
            GeneratePositions(BATCHED_ITEMS_LIMIT, bounds);

            positions = new NativeArray<Vector3>(BATCHED_ITEMS_LIMIT, Allocator.Persistent);
            lines = new NativeArray<Line>(BATCHED_ITEMS_LIMIT, Allocator.Persistent);
            colors = new NativeArray<Color32>(BATCHED_ITEMS_LIMIT, Allocator.Persistent);
            widths = new NativeArray<float>(BATCHED_ITEMS_LIMIT, Allocator.Persistent);

            for (int i = 0; i < BATCHED_ITEMS_LIMIT; i++)
            {
                // Red and blue are random, green and alpha are 1; the Color is converted to
                // Color32 when stored.
                colors[i] = new Color(UnityEngine.Random.value, 1, UnityEngine.Random.value, 1);
                // Unity's integer Range excludes its maximum, so every width is a whole number
                // from 1 to 9, stored as a float.
                widths[i] = UnityEngine.Random.Range(1, 10);
                positions[i] = positionsA[i];
                // Each prebuilt line runs from positionsA[i] to positionsA[i] + vectorsA[i] and
                // uses the same color and width at both ends.
                lines[i] = new Line()
                {
                    start = positionsA[i],
                    end = positionsA[i] + vectorsA[i],
                    startColor = colors[i],
                    endColor = colors[i],
                    startWidth = widths[i],
                    endWidth = widths[i],
                };
            }

            // Picks private instance methods named Draw* that return string and take a single int,
            // and binds each to this instance as a Func<int, string>. The unsafe batched methods
            // also match. The index i written to the results follows the order GetMethods returns.
            showcases = typeof(Performance)
                .GetMethods(BindingFlags.Instance | BindingFlags.NonPublic)
                .Where(method => method.Name.StartsWith("Draw") && method.ReturnParameter.ParameterType == typeof(string))
                .Select(method => new { method, parameters = method.GetParameters() })
                .Where(a => a.parameters.Length == 1 && a.parameters[0].ParameterType == typeof(int))
                .Select(a => (Func<int, string>)Delegate.CreateDelegate(typeof(Func<int, string>), this, a.method))
                .ToList();

            showcaseTitles = new List<string>();
            // Calling with 0 runs no loop iteration in the per-item methods, and passes a count of
            // 0 to the batched calls, so only the title is produced.
            for (int i = 0; i < showcases.Count; i++)
            {
                var s = showcases[i](0);
                showcaseTitles.Add(s);
            }
        }

        /// <summary>
        /// The IsCreated checks skip any array that was never allocated.
        /// </summary>
        protected void OnDisable()
        {
            if (positions.IsCreated)
                positions.Dispose();
            if (lines.IsCreated)
                lines.Dispose();
            if (colors.IsCreated)
                colors.Dispose();
            if (widths.IsCreated)
                widths.Dispose();
        }

        /// <summary>
        /// Start runs after OnEnable, so showcases and the data arrays already exist when the
        /// coroutine begins.
        /// </summary>
        protected void Start()
        {
            var bounds = new Bounds(Vector3.zero, boxSize);
            StartCoroutine(Benchmark(bounds));
        }

        protected void Update()
        {
            // Assigned from Time.time rather than accumulated, so the scene turns 20 degrees per
            // second around Y. Methods that multiply QDraw.Matrix inside a Push compose with this
            // rotation.
            QDraw.Matrix = Matrix4x4.Rotate(Quaternion.Euler(0, Time.time * 20, 0));
        }

        /// <summary>
        /// Works through every showcase in order. First it raises count by 100 per frame until one
        /// call takes more than 1 ms or reaches the limit. It then times that count repeatedly for
        /// about two seconds of frame time, writes the result, and moves to the next showcase.
        /// </summary>
        IEnumerator Benchmark(Bounds bounds)
        {
            // Turns off vsync so frame pacing does not limit how quickly the coroutine steps.
            QualitySettings.vSyncCount = 0;
            var stopwatch = new Stopwatch();
            string benchmarkResult = string.Empty;
            // Places the caption above the box. With boxSize.y = 4 and titleHeight = 0.1,
            // extents.y is 2, so the caption sits at y = 2.4.
            var timeCenter = bounds.center + new Vector3(0, bounds.extents.y + 4 * titleHeight, 0);
            for (int i = 0; i < showcases.Count; i++)
            {
                // Warm up
                Benchmark(i, 10, stopwatch);
                for (int count = 100; count <= BATCHED_ITEMS_LIMIT; count += 100)
                {
                    // ElapsedTicks are Stopwatch ticks, so they are converted to seconds with
                    // Stopwatch.Frequency rather than TimeSpan ticks.
                    var ticks = Benchmark(i, count, stopwatch);
                    double seconds = (double)ticks / Stopwatch.Frequency;
                    double milliseconds = seconds * 1000.0;
                    // Rate during the ramp is items per millisecond. For example, 1000 items in
                    // 0.5 ms gives 2000.
                    benchmarkResult = $"{i}; {showcaseTitles[i]}; {count}; {count / milliseconds:F0}";
                    QDraw.Text3D($"{showcaseTitles[i]} ({count} per millisecond)", timeCenter, titleHeight, titleColor);
                    // Yields once per measurement, so each count is drawn and captioned in its own
                    // frame.
                    yield return null;

                    // The last count, 500000, always meets this condition, so every showcase ends
                    // with the sustained phase.
                    if (milliseconds > 1.0 || count == BATCHED_ITEMS_LIMIT)
                    {
                        float timeout = 2;
                        int repeatCount = 0;
                        ticks = 0;
                        // Adds the ticks of each repeat and averages them per call and per item.
                        // For example, three repeats at count 1000 totalling 6 ms give 0.002 ms
                        // per item, shown as 500 per millisecond. The loop ends once the summed
                        // Time.deltaTime passes 2 seconds.
                        do
                        {
                            ticks += Benchmark(i, count, stopwatch);
                            timeout -= Time.deltaTime;
                            repeatCount++;
                            seconds = (double)ticks / Stopwatch.Frequency / repeatCount / count;
                            milliseconds = seconds * 1000.0;
                            QDraw.Text3D($"{showcaseTitles[i]} ({1.0 / milliseconds:F0} per millisecond)", timeCenter, titleHeight, titleColor);
                            benchmarkResult = $"{i}; {showcaseTitles[i]}; {1.0 / milliseconds:F0}";
                            yield return null;
                        } while (timeout > 0);
                       // Leaves the count loop, so later counts are not tried after the sustained
                       // phase.
                       break;
                    }
                }
                // Appends to results.txt, a relative path resolved against the process working
                // directory. The string comes from the last sustained-phase repeat, in the form
                // index; title; rate.
                File.AppendAllLines("results.txt", new[] { benchmarkResult });
                UnityEngine.Debug.Log(benchmarkResult);
            }
        }

        /// <summary>
        /// Times a single call. Restart clears any earlier elapsed time, so the returned ticks
        /// cover only this call.
        /// </summary>
        private long Benchmark(int index, int count, Stopwatch stopwatch)
        {
            stopwatch.Restart();
            showcases[index](count);
            stopwatch.Stop();
            return stopwatch.ElapsedTicks;
        }

        /// <summary>
        /// Draws from the random generator in a fixed order per item, so reordering these calls
        /// changes every value produced for a given seed.
        /// </summary>
        private void GeneratePositions(int count, Bounds bounds)
        {
            positionsA = new Vector3[count];
            positionsB = new Vector3[count];
            vectorsA = new Vector3[count];
            vectorsOrthA = new Vector3[count];
            vectorsB = new Vector3[count];
            iconIndices = new int[count];
            rotations = new Quaternion[count];
            for (int i = 0; i < count; i++)
            {
                positionsA[i] = GetRandomPosition(bounds);
                positionsB[i] = GetRandomPosition(bounds);
                vectorsA[i] = UnityEngine.Random.onUnitSphere * referenceScale;
                vectorsOrthA[i] = Vector3.Cross(QDraw.GetArbitraryPerpendicular(vectorsA[i]), vectorsA[i]);
                vectorsB[i] = UnityEngine.Random.onUnitSphere * referenceScale;
                rotations[i] = UnityEngine.Random.rotation;
                // Cycles icon indices 0 to 9; for example, i = 23 gives 3.
                iconIndices[i] = i % 10;
            }
        }

        private Vector3 GetRandomPosition(Bounds bounds)
        {
            // Spreads points evenly in the box. With boxSize (6,4,6), min is (-3,-2,-3), and
            // random values of 0.5 give the origin.
            return bounds.min + Vector3.Scale(new Vector3(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value), bounds.size);
        }

        /// <summary>
        /// Passes read-only pointers into the persistent native arrays. The pointers are valid only
        /// until OnDisable disposes the arrays, and QDraw reads count elements from them, so count
        /// must stay within the array length.
        /// </summary>
        unsafe string DrawBatchedPoints(int count)
        {
            var _positions = (Vector3*)positions.GetUnsafeReadOnlyPtr();
            var _colors = (Color32*)colors.GetUnsafeReadOnlyPtr();

            QDraw.Points(count, _positions, QDraw.PointSize, _colors);
            return "Batched Points";
        }

        unsafe string DrawBatchedPoints3D(int count)
        {
            var _positions = (Vector3*)positions.GetUnsafeReadOnlyPtr();
            var _colors = (Color32*)colors.GetUnsafeReadOnlyPtr();

            QDraw.Points3D(count, _positions, QDraw.PointSize3D, _colors);
            return "Batched 3D Points";
        }

        /// <summary>
        /// Draws the lines prebuilt in OnEnable, each with its own color and width.
        /// </summary>
        unsafe string DrawBatchedLine(int count)
        {
            var _lines = (Line*)lines.GetUnsafeReadOnlyPtr();

            QDraw.Lines(count, _lines);
            return "Batched Lines";
        }

        /// <summary>
        /// The per-item methods make one QDraw call per item, read entry i of the shared arrays,
        /// and return their title whatever the count.
        /// </summary>
        string DrawPoint(int count)
        {
            for (int i = 0; i < count; i++)
            {
                var position = positionsA[i];
                QDraw.Point(position, wireColor);
            }
            return "Point";
        }

        string DrawPoint3D(int count)
        {
            for (int i = 0; i < count; i++)
            {
                var position = positionsA[i];
                QDraw.Point3D(position, wireColor);
            }
            return "Point3D";
        }

        string DrawIcon(int count)
        {
            for (int i = 0; i < count; i++)
            {
                var position = positionsA[i];
                QDraw.Icon(iconIndices[i], position, iconSize, wireColor);
            }
            return "Icon";
        }

        string DrawIcon3D(int count)
        {
            for (int i = 0; i < count; i++)
            {
                var position = positionsA[i];
                QDraw.Icon3D(iconIndices[i], position, referenceScale, wireColor);
            }
            return "Icon3D";
        }

        string DrawIcon3DOriented(int count)
        {
            for (int i = 0; i < count; i++)
            {
                var position = positionsA[i];
                var normal = vectorsA[i];
                var up = QDraw.GetArbitraryPerpendicular(normal);
                QDraw.Icon3D(iconIndices[i], position, normal, up, referenceScale, wireColor);
            }
            return "Oriented Icon3D";
        }

        /// <summary>
        /// The time string is built once per call and reused for every label, so string creation is
        /// not part of the per-item cost.
        /// </summary>
        string DrawText(int count)
        {
            var time = DateTime.Now.ToLongTimeString();
            for (int i = 0; i < count; i++)
            {
                var position = positionsA[i];
                QDraw.Text3D(time, position, referenceScale / 2.0f, wireColor);
            }
            return "Text3D";
        }

        string DrawLine(int count)
        {
            for (int i = 0; i < count; i++)
            {
                var a = positionsA[i];
                var b = positionsB[i];
                QDraw.Line(a, b, wireColor);
            }
            return "Line";
        }

        string DrawDashedLine(int count)
        {
            for (int i = 0; i < count; i++)
            {
                var a = positionsA[i];
                var b = positionsB[i];
                QDraw.DashedLine(a, b, wireColor);
            }
            return "DashedLine";
        }

        string DrawDottedLine(int count)
        {
            for (int i = 0; i < count; i++)
            {
                var a = positionsA[i];
                var b = positionsB[i];
                QDraw.DottedLine(a, b, wireColor);
            }
            return "DottedLine";
        }

        string DrawRay(int count)
        {
            for (int i = 0; i < count; i++)
            {
                var position = positionsA[i];
                var direction = vectorsA[i];
                QDraw.Ray(position, direction, wireColor);
            }
            return "Ray";
        }

        string DrawArrow(int count)
        {
            for (int i = 0; i < count; i++)
            {
                var a = positionsA[i];
                var b = positionsB[i];
                QDraw.Arrow(a, b, wireColor);
            }
            return "Arrow";
        }

        /// <summary>
        /// The head's length equals referenceScale and its width is a quarter of it; with 0.3, that
        /// is 0.3 and 0.075.
        /// </summary>
        string DrawArrowHead(int count)
        {
            for (int i = 0; i < count; i++)
            {
                var position = positionsA[i];
                var direction = vectorsA[i];
                var length = referenceScale;
                var width = referenceScale / 4f;
                QDraw.ArrowHead(position, direction, length, width, wireColor);
            }
            return "ArrowHead";
        }

        string DrawPivot(int count)
        {
            for (int i = 0; i < count; i++)
            {
                var position = positionsA[i];
                var direction = vectorsA[i];
                var up = vectorsOrthA[i];
                QDraw.Pivot(position, direction, up, referenceScale);
            }
            return "Pivot";
        }

        /// <summary>
        /// For each item, QDraw.Matrix is multiplied inside a Push scope that is disposed at the
        /// end of that item. The frustum is placed at the item's position and rotation, scaled to
        /// 0.4 × referenceScale (0.12 at the default 0.3).
        /// </summary>
        string DrawFrustum(int count)
        {
            for (int i = 0; i < count; i++)
            {
                using (QDraw.Push())
                {
                    var position = positionsA[i];
                    var rotation = rotations[i];
                    QDraw.Matrix *= Matrix4x4.TRS(position, rotation, Vector3.one * referenceScale * 0.4f);
                    QDraw.Frustum(sampleCamera, wireColor);
                }
            }
            return "Frustum";
        }

        /// <summary>
        /// The scale vector is built once, outside the loop, and shared by every mesh.
        /// </summary>
        string DrawMesh(int count)
        {
            var scale = Vector3.one * referenceScale;
            for (int i = 0; i < count; i++)
            {
                var position = positionsA[i];
                QDraw.Mesh(sampleMesh, position, Quaternion.identity, scale, wireColor);
            }
            return "Mesh";
        }

        string DrawSolidMesh(int count)
        {
            var scale = Vector3.one * referenceScale;
            for (int i = 0; i < count; i++)
            {
                var position = positionsA[i];
                QDraw.SolidMesh(sampleMesh, position, Quaternion.identity, scale, solidColor);
            }
            return "SolidMesh";
        }

        /// <summary>
        /// One corner is at positionsA[i], and the other two are offset from it by the two random
        /// vectors.
        /// </summary>
        string DrawTriangle(int count)
        {
            for (int i = 0; i < count; i++)
            {
                var a = positionsA[i];
                var b = a + vectorsA[i];
                var c = a + vectorsB[i];
                QDraw.Triangle(a, b, c, wireColor);
            }
            return "Triangle";
        }

        string DrawSolidTriangle(int count)
        {
            for (int i = 0; i < count; i++)
            {
                var a = positionsA[i];
                var b = a + vectorsA[i];
                var c = a + vectorsB[i];
                QDraw.SolidTriangle(a, b, c, solidColor);
            }
            return "SolidTriangle";
        }

        /// <summary>
        /// The two axes are independent random vectors, so most quads are not rectangles.
        /// </summary>
        string DrawQuad(int count)
        {
            for (int i = 0; i < count; i++)
            {
                var position = positionsA[i];
                var axisA = vectorsA[i];
                var axisB = vectorsB[i];
                QDraw.Quad(position, axisA, axisB, wireColor);
            }
            return "Quad";
        }

        string DrawSolidQuad(int count)
        {
            for (int i = 0; i < count; i++)
            {
                var position = positionsA[i];
                var axisA = vectorsA[i];
                var axisB = vectorsB[i];
                QDraw.SolidQuad(position, axisA, axisB, solidColor);
            }
            return "SolidQuad";
        }

        string DrawCircle(int count)
        {
            for (int i = 0; i < count; i++)
            {
                var position = positionsA[i];
                var normal = vectorsA[i];
                QDraw.Circle(position, normal, referenceScale, wireColor);
            }
            return "Circle";
        }

        string DrawSolidCircle(int count)
        {
            for (int i = 0; i < count; i++)
            {
                var position = positionsA[i];
                var normal = vectorsA[i];
                QDraw.SolidCircle(position, normal, referenceScale, solidColor);
            }
            return "SolidCircle";
        }

        string DrawWheel(int count)
        {
            for (int i = 0; i < count; i++)
            {
                var position = positionsA[i];
                var normal = vectorsA[i];
                QDraw.Wheel(position, normal, referenceScale, 8, wireColor);
            }
            return "Wheel";
        }

        string DrawGrid(int count)
        {
            for (int i = 0; i < count; i++)
            {
                var position = positionsA[i];
                var axisA = vectorsA[i];
                var axisB = vectorsB[i];
                QDraw.Grid(position, axisA, axisB, 4, wireColor);
            }
            return "Grid";
        }

        /// <summary>
        /// The normal is normalized here, while the vectors passed as axis and radius are used as
        /// stored.
        /// </summary>
        string DrawArc(int count)
        {
            for (int i = 0; i < count; i++)
            {
                var position = positionsA[i];
                var normal = vectorsA[i].normalized;
                var axis = vectorsOrthA[i];
                var radius = referenceScale;
                QDraw.Arc(position, normal, axis, radius, Mathf.PI, wireColor);
            }
            return "Arc";
        }

        string DrawDirectionalArc(int count)
        {
            for (int i = 0; i < count; i++)
            {
                var position = positionsA[i];
                var normal = vectorsA[i];
                var axis = vectorsOrthA[i];
                var radius = referenceScale;
                QDraw.DirectionalArc(position, normal, axis, radius, Mathf.PI, wireColor);
            }
            return "DirectionalArc";
        }

        string DrawSolidArc(int count)
        {
            for (int i = 0; i < count; i++)
            {
                var position = positionsA[i];
                var normal = vectorsA[i];
                var axis = vectorsOrthA[i];
                var radius = referenceScale;
                QDraw.SolidArc(position, normal, axis, radius, Mathf.PI, solidColor);
            }
            return "SolidArc";
        }

        /// <summary>
        /// The cube is drawn at the local origin, and a translation multiplied onto QDraw.Matrix
        /// inside a Push scope places it at the item's position.
        /// </summary>
        string DrawCube(int count)
        {
            for (int i = 0; i < count; i++)
            {
                var position = positionsA[i];
                using (QDraw.Push())
                {
                    QDraw.Matrix *= Matrix4x4.Translate(position);
                    QDraw.Cube(Vector3.zero, Vector3.one * referenceScale, wireColor);
                }
            }
            return "Cube";
        }

        string DrawSolidCube(int count)
        {
            for (int i = 0; i < count; i++)
            {
                var position = positionsA[i];
                using (QDraw.Push())
                {
                    QDraw.Matrix *= Matrix4x4.Translate(position);
                    QDraw.SolidCube(Vector3.zero, Vector3.one * referenceScale, solidColor);
                }
            }
            return "SolidCube";
        }

        string DrawSphere(int count)
        {
            for (int i = 0; i < count; i++)
            {
                var position = positionsA[i];
                QDraw.Sphere(position, referenceScale, wireColor);
            }
            return "Sphere";
        }

        string DrawSolidSphere(int count)
        {
            for (int i = 0; i < count; i++)
            {
                var position = positionsA[i];
                QDraw.SolidSphere(position, referenceScale, solidColor);
            }
            return "SolidSphere";
        }

        /// <summary>
        /// Starting from a zero-size box at A and encapsulating B gives the axis-aligned box with A
        /// and B at opposite corners.
        /// </summary>
        string DrawBounds(int count)
        {
            for (int i = 0; i < count; i++)
            {
                var bounds = new Bounds(positionsA[i], Vector3.zero);
                bounds.Encapsulate(positionsB[i]);
                QDraw.Bounds(bounds, wireColor);
            }
            return "Bounds";
        }

        string DrawHemisphere(int count)
        {
            for (int i = 0; i < count; i++)
            {
                var position = positionsA[i];
                var normal = vectorsA[i];
                QDraw.Hemisphere(position, normal, referenceScale, wireColor);
            }
            return "Hemisphere";
        }

        /// <summary>
        /// The end points are two independent random positions, so the cylinders vary in length;
        /// the radius is half of referenceScale.
        /// </summary>
        string DrawCylinder(int count)
        {
            for (int i = 0; i < count; i++)
            {
                var positionA = positionsA[i];
                var positionB = positionsB[i];
                QDraw.Cylinder(positionA, positionB, referenceScale / 2, wireColor);
            }
            return "Cylinder";
        }

        /// <summary>
        /// Uses the same end points and radius as the cylinder benchmark, so the two rates can be
        /// compared for the same input.
        /// </summary>
        string DrawCapsule(int count)
        {
            for (int i = 0; i < count; i++)
            {
                var positionA = positionsA[i];
                var positionB = positionsB[i];
                QDraw.Capsule(positionA, positionB, referenceScale / 2, wireColor);
            }
            return "Capsule";
        }

        string DrawPyramid(int count)
        {
            for (int i = 0; i < count; i++)
            {
                var positionA = positionsA[i];
                var positionB = positionsB[i];
                QDraw.Pyramid(positionA, positionB, 6, referenceScale / 2, wireColor);
            }
            return "Pyramid";
        }

        /// <summary>
        /// The cone spans from positionsA[i] to positionsB[i] with radius referenceScale / 2,
        /// matching the other two-point shapes.
        /// </summary>
        string DrawCone(int count)
        {
            for (int i = 0; i < count; i++)
            {
                var positionA = positionsA[i];
                var positionB = positionsB[i];
                QDraw.Cone(positionA, positionB, referenceScale / 2, wireColor);
            }
            return "Cone";
        }
    }
}
