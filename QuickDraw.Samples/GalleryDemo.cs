/*
 * Draws a ring of labeled boxes, one per drawing call on show, each filled with randomly placed
 * shapes and with markers for the inputs that call received. OnEnable allocates persistent native
 * arrays of random points, lines and colors for the batched calls. It then finds the showcase
 * methods by reflection and builds titles by invoking each showcase once with default bounds. Each
 * Update sets QDraw.Matrix so box i sits on a circle around the object's Y axis, reseeds Random,
 * draws the box and its title, and invokes that box's showcase. OnDisable releases the native
 * arrays, so OnEnable must run before Update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using UnityEngine;
using Random = UnityEngine.Random;

namespace QuickDraw.Samples
{
    /// <summary>
    /// ExecuteAlways makes Unity run OnEnable, Update and OnDisable in edit mode too, so the
    /// gallery draws without entering play mode.
    /// </summary>
    [ExecuteAlways]
    internal class GalleryDemo : DemoBase
    {
        /// <summary>
        /// Serves as both the length of the three native arrays and the upper bound of the
        /// batchedItemCount slider. The batched showcases pass batchedItemCount to pointer-based
        /// calls, so the count must never exceed this length.
        /// </summary>
        private const int BATCHED_ITEMS_LIMIT = 32000;

        [Header("Helpers")] 
        public Camera sampleCamera;
        public Mesh sampleMesh;

        [Header("General")]
        [Range(1, 100)] public int itemsPerBox = 10;
        /// <summary>
        /// Number of batched items drawn each frame. It must stay at or below BATCHED_ITEMS_LIMIT,
        /// because the pointer calls read this many elements from the arrays.
        /// </summary>
        [Range(1, BATCHED_ITEMS_LIMIT)] public int batchedItemCount = 10000;
        /// <summary>
        /// Passed to Random.InitState before each box is drawn, so the random layout is the same
        /// every frame; a different seed gives a different layout.
        /// </summary>
        public int seed = 1;
        
        [Header("Sizes")]
        public int iconSize = 32;
        /// <summary>
        /// Size unit for most shapes and helper markers, and the reach of the batched line
        /// endpoints. Those endpoints are computed once in OnEnable, so changing this value later
        /// does not affect them.
        /// </summary>
        [Range(0.1f, 1f)] public float referenceScale = 0.3f;
        [Range(0.05f, 0.2f)] public float titleHeight = 0.1f;
        /// <summary>
        /// Distance from the top face of each box to its title.
        /// </summary>
        public float titlePosition = 0.5f;
        public float helpTextHeight = 0.1f;
        /// <summary>
        /// Local size of each showcase box. OnEnable uses it for the batched data, and Update uses
        /// it for the boxes and the ring radius.
        /// </summary>
        public Vector3 boxSize = new Vector3(4, 4, 2);
        public float gapBetweenBoxes = 2.5f;
        
        [Header("Colors")]
        public Color titleColor = Color.white;
        public Color boxColor = Color.gray;
        [Space]
        public Color wireColor = Color.white;
        public Color solidColor = Color.gray;
        [Space]
        public Color helpColor1 = Color.yellow;
        public Color helpColor2 = Color.cyan;
        public Color helpColor3 = Color.green;

        /// <summary>
        /// Rebuilt on every OnEnable, which replaces any serialized contents; entry i is the title
        /// of showcases[i].
        /// </summary>
        public List<string> showcaseTitles;
        /// <summary>
        /// Filled by reflection in OnEnable. Index order sets both the box order around the ring
        /// and which title each box shows.
        /// </summary>
        private List<Func<Bounds, string>> showcases;

        /// <summary>
        /// Batched point positions. Each Vector3 position is stored with w set to 0 by the implicit
        /// conversion.
        /// </summary>
        private NativeArray<Vector4> batchedVertices;
        private NativeArray<Line> batchedLines;
        private NativeArray<Color32> batchedColors;

        /// <summary>
        /// Fills the batched arrays first and builds the showcase list second. The title pass
        /// invokes every showcase, including the batched ones that read these arrays.
        /// </summary>
        private void OnEnable()
        {
            // Box bounds at enable time. The batched data is laid out in this box and reused by
            // every box, because Update uses the same local bounds for each one.
            var boundsStart = new Bounds(Vector3.zero, boxSize);

            batchedVertices = new NativeArray<Vector4>(BATCHED_ITEMS_LIMIT, Allocator.Persistent);
            batchedLines = new NativeArray<Line>(BATCHED_ITEMS_LIMIT, Allocator.Persistent);
            batchedColors = new NativeArray<Color32>(BATCHED_ITEMS_LIMIT, Allocator.Persistent);
            // Every element up to the limit is filled, so any later batchedItemCount within the
            // slider range reads initialized data.
            for (var i = 0; i < BATCHED_ITEMS_LIMIT; i++)
            {
                var position = GetRandomPosition(boundsStart);
                // insideUnitSphere has length at most 1, so each line's end lies within
                // referenceScale / 2 of its start.
                var endPosition = position + Random.insideUnitSphere * referenceScale / 2;
                
                batchedVertices[i] = position;
                batchedLines[i] = new Line(position, endPosition, 3, 3,
                    Color.HSVToRGB(Random.value, 1, 1), Color.HSVToRGB(Random.value, 1, 1));
                batchedColors[i] = Color.HSVToRGB(Random.value, 1, 1);
            }
            
            // Picks up every non-public instance method that returns string and takes exactly one
            // Bounds, so adding such a method adds a box. Box order follows the order GetMethods
            // returns the methods. The static GetRandomPosition is excluded by the Instance flag,
            // and the void helpers by the return type.
            showcases = typeof(GalleryDemo).GetMethods(BindingFlags.NonPublic | BindingFlags.Instance)
                .Where(method => method.ReturnParameter.ParameterType == typeof(string))
                .Select(method => new {method, parameters = method.GetParameters()})
                .Where(a => a.parameters.Length == 1 && a.parameters[0].ParameterType == typeof(Bounds))
                .Select(a => Delegate.CreateDelegate(typeof(Func<Bounds, string>), this, a.method))
                .Cast<Func<Bounds, string>>()
                .ToList();

            // Each showcase returns its own title, so the only way to get a title is to run it.
            // The default Bounds has zero center and zero size, which makes every
            // GetRandomPosition call return the origin during this pass.
            showcaseTitles = new List<string>();
            for (var i = 0; i < showcases.Count; i++)
            {
                var text = showcases[i].Invoke(default);
                showcaseTitles.Add($"QDraw.{text}");
            }
        }

        /// <summary>
        /// The IsCreated checks let OnDisable run safely even when an array was never allocated,
        /// and keep it from disposing the same array twice.
        /// </summary>
        private void OnDisable()
        {
            if (batchedVertices.IsCreated)
                batchedVertices.Dispose();
            if (batchedLines.IsCreated)
                batchedLines.Dispose();
            if (batchedColors.IsCreated)
                batchedColors.Dispose();
        }

        /// <summary>
        /// Every box restarts Random from the same seed, so the shapes stay still from frame to
        /// frame.
        /// </summary>
        private void Update()
        {
            // ControlCamera, inherited from DemoBase, runs only in play mode, while drawing also
            // runs in the editor.
            if(Application.isPlaying)
                ControlCamera();

            // Sets the default color that showcases use when they pass no color, for example
            // Point, Line and the QDraw.Color arguments to Quad, Wheel and Grid.
            QDraw.Color = wireColor;
            var boundsStart = new Bounds(Vector3.zero, boxSize);
            // Treats the ring's circumference as (count - 1) box widths plus gaps and divides by
            // 2π. For example, with boxSize.x 4, a gap of 2.5 and 41 showcases, that is 6.5 * 40 /
            // 6.283, about 41.4. A single showcase gives radius 0.
            var radius = (boxSize.x + gapBetweenBoxes) * (showcases.Count - 1) / (Mathf.PI * 2);
            for (var i = 0; i < showcases.Count; i++)
            {
                // Matrices apply right to left: the box is first pushed out along local +Z by
                // radius, then turned around Y, then placed by the object's transform.
                var rTrans = Matrix4x4.TRS(new Vector3(0, 0, radius), Quaternion.identity, Vector3.one);
                // Spreads the boxes evenly. With 4 showcases, box 1 turns -90 degrees and box 2
                // turns -180 degrees.
                var rRot = Quaternion.Euler(0, -i / (float) showcases.Count * 360, 0);
                var mRot = Matrix4x4.TRS(Vector3.zero, rRot, Vector3.one);
                QDraw.Matrix = transform.localToWorldMatrix * mRot * rTrans;
                
                // Reseeding per box, rather than once per frame, makes each box's random sequence
                // independent of how many values earlier boxes consumed.
                Random.InitState(seed);
                QDraw.Bounds(boundsStart, boxColor);
                // Places the title above the box top. With boxSize.y 4 and titlePosition 0.5, the
                // title sits at y = 2 + 0.5 = 2.5.
                QDraw.Text3D(showcaseTitles[i], 
                    boundsStart.center + new Vector3(0, boundsStart.extents.y + titlePosition, 0),
                    titleHeight, titleColor);
                // The showcase draws under the box matrix set above, so it works in box-local
                // coordinates around boundsStart.
                showcases[i].Invoke(boundsStart);
            }
        }

        /// <summary>
        /// Each random component in [0, 1] is shifted to [-0.5, 0.5] and scaled to [-0.4, 0.4] of
        /// the box size, which keeps points inside the central 80% of the box. With size 4 on x, x
        /// falls in center ± 1.6.
        /// </summary>
        private static Vector3 GetRandomPosition(Bounds bounds) =>
            bounds.center + Vector3.Scale((new Vector3(Random.value, Random.value, Random.value) - Vector3.one * .5f) * .8f, bounds.size);

        /// <summary>
        /// One shared comparer whose fields GetRandomPolygon sets right before each sort.
        /// </summary>
        private static readonly AngleComparer angleComparer = new AngleComparer();
        /// <summary>
        /// Orders points by their signed angle around middle, measured from first about normal.
        /// Sorting by it puts a polygon's vertices in winding order around its centroid.
        /// </summary>
        private class AngleComparer : IComparer<Vector3>
        {
            public Vector3 first;
            public Vector3 middle;
            public Vector3 normal;
            
            public int Compare(Vector3 a, Vector3 b)
            {
                // SignedAngle gives values from -180 to 180 degrees. The first vertex itself
                // scores 0, so after sorting it can land anywhere in the array, not necessarily at
                // the start.
                var angleA = Vector3.SignedAngle(first - middle, a - middle, normal);
                var angleB = Vector3.SignedAngle(first - middle, b - middle, normal);
                return angleA.CompareTo(angleB);
            }
        }

        /// <summary>
        /// Returns vertexCount points in the plane through center perpendicular to normal, sorted
        /// by angle around their centroid. Callers pass 2, 3 or 6; with 2 the points serve as
        /// segment endpoints for Cylinder, Capsule, Pyramid and Cone.
        /// </summary>
        private Vector3[] GetRandomPolygon(Vector3 center, int vertexCount, Vector3 normal)
        {
            var vertices = new Vector3[vertexCount];
            var middle = Vector3.zero;
            for (var i = 0; i < vertexCount; i++)
            {
                // The double cross product equals -|n|² times the part of the random vector that
                // is perpendicular to n. It therefore lies in the plane, and its length is at most
                // 1 because both inputs have length at most 1. A non-unit normal only shrinks it.
                var dir = Vector3.Cross(Vector3.Cross(Random.insideUnitSphere, normal), normal);
                // Each vertex lies within referenceScale * 4 of center.
                var vertex = center + dir * referenceScale * 4;
                vertices[i] = vertex;
                middle += vertex;
            }
            // The centroid is the pivot for the angle sort. It must be computed over all vertices
            // before sorting.
            middle /= vertexCount;
            angleComparer.normal = normal;
            angleComparer.middle = middle;
            angleComparer.first = vertices[0];
            Array.Sort(vertices, angleComparer);
            return vertices;
        }

        /// <summary>
        /// Draws a small point, and when text is given, a label one helpTextHeight below it.
        /// Showcases pass no text where several unlabeled corners would clutter the box.
        /// </summary>
        private void DrawReferencePoint(Vector3 position, string text = null)
        {
            QDraw.Point3D(position, 0.01f, helpColor1);
            
            if (text != null)
            {
                var textPosition = position + new Vector3(0, -helpTextHeight);
                QDraw.Text3D(text, textPosition, helpTextHeight, helpColor1);
            }
        }

        /// <summary>
        /// Draws the arrow at double the current line width inside a Push scope, then places the
        /// label past the tip.
        /// </summary>
        private void DrawReferenceVector(Vector3 position, Vector3 vector, Color color, string text)
        {
            using (QDraw.Push())
            {
                QDraw.LineWidth *= 2;
                QDraw.Arrow(position, position + vector, color);
            }

            if (text != null)
            {
                // Moves the label 0.4 * referenceScale beyond the tip along the vector. A zero
                // vector normalizes to zero, so the label then sits on the tip.
                var textPosition = position + vector + vector.normalized * referenceScale * .4f;
                QDraw.Text3D(text, textPosition, helpTextHeight, color);
            }
        }

        #region showcases definitions

        /// <summary>
        /// Each showcase draws in box-local space and returns the name appended to "QDraw." for its
        /// title. The title pass in OnEnable also calls it with default bounds.
        /// </summary>
        private string DrawPoint(Bounds bounds)
        {
            for (var i = 0; i < itemsPerBox; i++)
                QDraw.Point(GetRandomPosition(bounds));
            return "Point";
        }

        /// <summary>
        /// Ignores bounds and draws the first batchedItemCount entries of the shared arrays, so
        /// every batched box shows the same layout. The arrays must still be allocated, which
        /// OnEnable guarantees before any Update.
        /// </summary>
        private unsafe string DrawBatchedPoints(Bounds bounds)
        {
            var vertices = (Vector4*) batchedVertices.GetUnsafePtr();
            var colors = (Color32*) batchedColors.GetUnsafePtr();
            // The point size passed is QDraw's current PointSize, so this draws at the same size
            // as the default Point call.
            QDraw.Points(batchedItemCount, vertices, QDraw.PointSize, colors);
            return "Points";
        }

        private string DrawPoint3D(Bounds bounds)
        {
            for (var i = 0; i < itemsPerBox; i++)
            {
                var position = GetRandomPosition(bounds);
                QDraw.Point3D(position);
                DrawReferencePoint(position, "center");
            }
            return "Point3D";
        }

        private unsafe string DrawBatchedPoints3D(Bounds bounds)
        {
            var vertices = (Vector4*) batchedVertices.GetUnsafePtr();
            var colors = (Color32*) batchedColors.GetUnsafePtr();
            // Same shared data as DrawBatchedPoints, passed with QDraw.PointSize3D instead.
            QDraw.Points3D(batchedItemCount, vertices, QDraw.PointSize3D, colors);
            return "Points3D";
        }

        private string DrawIcon(Bounds bounds)
        {
            for (var i = 0; i < itemsPerBox; i++)
            {
                var position = GetRandomPosition(bounds);
                // The loop counter is passed as the first argument, so each item in a box gets a
                // different value.
                QDraw.Icon(i, position, iconSize);
                DrawReferencePoint(position, "center");
            }
            return "Icon";
        }

        private string DrawIcon3D(Bounds bounds)
        {
            for (var i = 0; i < itemsPerBox; i++)
            {
                var position = GetRandomPosition(bounds);
                var normal = Random.onUnitSphere;
                // normal, the perpendicular and up are mutually perpendicular, so the icon gets a
                // well-formed orientation for any normal.
                var arbitraryPerpendicular = QDraw.GetArbitraryPerpendicular(normal);
                var up = Vector3.Cross(normal, arbitraryPerpendicular);
                QDraw.Icon3D(i, position, normal, up, referenceScale * 2);
                DrawReferencePoint(position, "center");
                DrawReferenceVector(position, normal * referenceScale, helpColor2, "normal");
                DrawReferenceVector(position, up * referenceScale, helpColor3, "up");
            }
            return "Icon3D";
        }

        private string DrawText(Bounds bounds)
        {
            // Reads the clock once per call, so all labels in the box agree and the text changes
            // as the time does, unlike the other seeded content.
            var currentTime = DateTime.Now.ToLongTimeString();
            for (var i = 0; i < itemsPerBox; i++)
            {
                var position = GetRandomPosition(bounds);
                QDraw.Text3D(currentTime, position, referenceScale / 2);
                DrawReferencePoint(position, "center");
            }
            return "Text3D";
        }

        private string DrawLine(Bounds bounds)
        {
            for (var i = 0; i < itemsPerBox; i++)
            {
                var start = GetRandomPosition(bounds);
                var end = GetRandomPosition(bounds);
                QDraw.Line(start, end);
                DrawReferencePoint(start, "start");
                DrawReferencePoint(end, "end");
            }
            return "Line";
        }

        private string DrawDashedLine(Bounds bounds)
        {
            for (var i = 0; i < itemsPerBox; i++)
            {
                var start = GetRandomPosition(bounds);
                var end = GetRandomPosition(bounds);
                QDraw.DashedLine(start, end);
                DrawReferencePoint(start, "start");
                DrawReferencePoint(end, "end");
            }
            return "DashedLine";
        }

        private string DrawDottedLine(Bounds bounds)
        {
            for (var i = 0; i < itemsPerBox; i++)
            {
                var start = GetRandomPosition(bounds);
                var end = GetRandomPosition(bounds);
                QDraw.DottedLine(start, end);
                DrawReferencePoint(start, "start");
                DrawReferencePoint(end, "end");
            }
            return "DottedLine";
        }

        /// <summary>
        /// Passes a read-only pointer to the pre-built Line structs, which already carry their own
        /// widths and per-end colors.
        /// </summary>
        private unsafe string DrawBatchedLine(Bounds bounds)
        {
            QDraw.Lines(batchedItemCount, (Line*)batchedLines.GetUnsafeReadOnlyPtr());
            return "Lines";
        }

        private string DrawRay(Bounds bounds)
        {
            for (var i = 0; i < itemsPerBox; i++)
            {
                var position = GetRandomPosition(bounds);
                // The direction is a difference of two random points, so its length varies from
                // ray to ray.
                var direction = GetRandomPosition(bounds) - position;
                QDraw.Ray(position, direction);
                DrawReferencePoint(position, "origin");
                // The reference arrow is scaled by referenceScale, which is at most 1, so it never
                // extends past the ray itself.
                DrawReferenceVector(position, direction * referenceScale, helpColor2, "direction");
            }
            return "Ray";
        }

        private string DrawArrow(Bounds bounds)
        {
            for (var i = 0; i < itemsPerBox; i++)
            {
                var start = GetRandomPosition(bounds);
                var end = GetRandomPosition(bounds);
                QDraw.Arrow(start, end);
                DrawReferencePoint(start, "start");
                DrawReferencePoint(end, "end");
            }
            return "Arrow";
        }

        private string DrawArrowHead(Bounds bounds)
        {
            for (var i = 0; i < itemsPerBox; i++)
            {
                var start = GetRandomPosition(bounds);
                var end = GetRandomPosition(bounds);
                // Only the direction between the two points is kept; its length comes from
                // referenceScale. If the points coincide, normalized returns zero.
                var direction = (end - start).normalized;
                var length = referenceScale;
                var arrowHeadWidth = referenceScale / 4;
                QDraw.ArrowHead(end, direction, length, arrowHeadWidth, wireColor);
                DrawReferencePoint(end, "end");
                DrawReferenceVector(end, direction * referenceScale, helpColor2, "direction");
            }
            return "ArrowHead";
        }

        private string DrawPivot(Bounds bounds)
        {
            using (QDraw.Push())
            {
                for (var i = 0; i < itemsPerBox; i++)
                {
                    var position = GetRandomPosition(bounds);
                    var forward = (GetRandomPosition(bounds) - position).normalized;
                    var up = (GetRandomPosition(bounds) - position).normalized;
                    // up is not made orthogonal to forward first, so right is perpendicular to
                    // both but has length equal to the sine of the angle between them.
                    var right = Vector3.Cross(forward, up);
                    QDraw.Pivot(position, forward, right, referenceScale);
                }
            }

            return "Pivot";
        }

        private string DrawFrustum(Bounds bounds)
        {
            for (var i = 0; i < itemsPerBox; i++)
            {
                // Push is taken per item so each frustum's TRS is multiplied inside its own scope.
                using (QDraw.Push())
                {
                    var position = GetRandomPosition(bounds);
                    var rotation = Random.rotation;
                    // Puts the frustum's origin at position with a random rotation and a uniform
                    // scale of 0.4 * referenceScale.
                    QDraw.Matrix *= Matrix4x4.TRS(position, rotation, Vector3.one * referenceScale * .4f);
                    QDraw.Frustum(sampleCamera);
                    // Drawn under the same matrix as the frustum, so the local origin marks
                    // position.
                    DrawReferencePoint(Vector3.zero);
                }
            }
            return "Frustum";
        }

        private string DrawMesh(Bounds bounds)
        {
            using (QDraw.Push())
            {
                var scale = Vector3.one * referenceScale;
                for (var i = 0; i < itemsPerBox; i++)
                {
                    var position = GetRandomPosition(bounds);
                    // Identity rotation and a uniform referenceScale scale, so only the position
                    // varies between meshes.
                    QDraw.Mesh(sampleMesh, position, Quaternion.identity, scale);
                    DrawReferencePoint(position, "position");
                }
            }
            return "Mesh";
        }

        private string DrawSolidMesh(Bounds bounds)
        {
            using (QDraw.Push())
            {
                var scale = Vector3.one * referenceScale;
                for (var i = 0; i < itemsPerBox; i++)
                {
                    var position = GetRandomPosition(bounds);
                    QDraw.SolidMesh(sampleMesh, position, Quaternion.identity, scale, solidColor);
                    DrawReferencePoint(position, "position");
                }
            }
            return "SolidMesh";
        }

        private string DrawTriangle(Bounds bounds)
        {
            using (QDraw.Push())
            {
                for (var i = 0; i < itemsPerBox; i++)
                {
                    var position = GetRandomPosition(bounds);
                    // A random, non-normalized plane normal; GetRandomPolygon only needs its
                    // direction, as its length only shrinks the spread.
                    var polygon = GetRandomPolygon(position, 3, Random.insideUnitSphere);
                    QDraw.Triangle(polygon[0], polygon[1], polygon[2]);
                    DrawReferencePoint(polygon[0]);
                    DrawReferencePoint(polygon[1]);
                    DrawReferencePoint(polygon[2]);
                }
            }
            return "Triangle";
        }

        private string DrawSolidTriangle(Bounds bounds)
        {
            using (QDraw.Push())
            {
                for (var i = 0; i < itemsPerBox; i++)
                {
                    var position = GetRandomPosition(bounds);
                    var polygon = GetRandomPolygon(position, 3, Random.insideUnitSphere);
                    QDraw.SolidTriangle(polygon[0], polygon[1], polygon[2], solidColor);
                    DrawReferencePoint(polygon[0]);
                    DrawReferencePoint(polygon[1]);
                    DrawReferencePoint(polygon[2]);
                }
            }
            return "SolidTriangle";
        }

        private string DrawQuad(Bounds bounds)
        {
            using (QDraw.Push())
            {
                for (var i = 0; i < itemsPerBox; i++)
                {
                    var start = GetRandomPosition(bounds);
                    // The sides are independent random vectors up to 2 * referenceScale long, so
                    // quads vary in shape and are not always rectangles.
                    var sideA = Random.insideUnitSphere * referenceScale * 2;
                    var sideB = Random.insideUnitSphere * referenceScale * 2;
                    QDraw.Quad(start, sideA, sideB, QDraw.Color);
                    DrawReferencePoint(start, "start");
                    DrawReferenceVector(start, sideA, helpColor2, "sideA");
                    DrawReferenceVector(start, sideB, helpColor3, "sideB");
                }
            }
            return "Quad";
        }

        private string DrawSolidQuad(Bounds bounds)
        {
            using (QDraw.Push())
            {
                for (var i = 0; i < itemsPerBox; i++)
                {
                    var start = GetRandomPosition(bounds);
                    var sideA = Random.insideUnitSphere * referenceScale * 2;
                    var sideB = Random.insideUnitSphere * referenceScale * 2;
                    QDraw.SolidQuad(start, sideA, sideB, solidColor);
                    DrawReferencePoint(start, "start");
                    DrawReferenceVector(start, sideA, helpColor2, "sideA");
                    DrawReferenceVector(start, sideB, helpColor3, "sideB");
                }
            }
            return "SolidQuad";
        }

        private string DrawCircle(Bounds bounds)
        {
            using (QDraw.Push())
            {
                for (var i = 0; i < itemsPerBox; i++)
                {
                    var position = GetRandomPosition(bounds);
                    var normal = Random.onUnitSphere;
                    QDraw.Circle(position, normal, referenceScale);
                    DrawReferencePoint(position, "center");
                    DrawReferenceVector(position, normal * referenceScale, helpColor2, "normal");
                }
            }
            return "Circle";
        }

        private string DrawSolidCircle(Bounds bounds)
        {
            using (QDraw.Push())
            {
                for (var i = 0; i < itemsPerBox; i++)
                {
                    var position = GetRandomPosition(bounds);
                    var normal = Random.onUnitSphere;
                    QDraw.SolidCircle(position, normal, referenceScale, solidColor);
                    DrawReferencePoint(position, "center");
                    DrawReferenceVector(position, normal * referenceScale, helpColor2, "normal");
                }
            }
            return "SolidCircle";
        }

        private string DrawWheel(Bounds bounds)
        {
            using (QDraw.Push())
            {
                for (var i = 0; i < itemsPerBox; i++)
                {
                    var position = GetRandomPosition(bounds);
                    var normal = Random.onUnitSphere;
                    // The default color is passed explicitly, which is wireColor as set in Update.
                    QDraw.Wheel(position, normal, referenceScale, 8, QDraw.Color);
                    DrawReferencePoint(position, "center");
                    DrawReferenceVector(position, normal * referenceScale, helpColor2, "normal");
                }
            }
            return "Wheel";
        }

        private string DrawGrid(Bounds bounds)
        {
            using (QDraw.Push())
            {
                for (var i = 0; i < itemsPerBox; i++)
                {
                    var start = GetRandomPosition(bounds);
                    // Grid sides reach up to 3 * referenceScale, larger than the quad sides.
                    var sideA = Random.insideUnitSphere * referenceScale * 3;
                    var sideB = Random.insideUnitSphere * referenceScale * 3;
                    QDraw.Grid(start, sideA, sideB, 4, QDraw.Color);
                    DrawReferencePoint(start, "start");
                    DrawReferenceVector(start, sideA, helpColor2, "sideA");
                    DrawReferenceVector(start, sideB, helpColor3, "sideB");
                }
            }
            return "Grid";
        }

        private string DrawArc(Bounds bounds)
        {
            using (QDraw.Push())
            {
                for (var i = 0; i < itemsPerBox; i++)
                {
                    var position = GetRandomPosition(bounds);
                    var normal = Random.onUnitSphere;
                    // Supplies the direction the arc starts from, and the "from" reference arrow
                    // shows it.
                    var arbitraryPerpendicular = QDraw.GetArbitraryPerpendicular(normal);
                    // The sweep is drawn between π/4 and 2π, so arcs range from an eighth of a
                    // turn up to a full circle.
                    var angle = Random.Range(Mathf.PI / 4, 2 * Mathf.PI);
                    var radius = referenceScale * 1.2f;

                    QDraw.Arc(position, normal, arbitraryPerpendicular, radius, angle);
                    DrawReferencePoint(position, "center");
                    DrawReferenceVector(position, normal * referenceScale, helpColor2, "normal");
                    DrawReferenceVector(position, arbitraryPerpendicular * referenceScale, helpColor3, "from");
                }
            }
            return "Arc";
        }

        private string DrawDirectionalArc(Bounds bounds)
        {
            using (QDraw.Push())
            {
                for (var i = 0; i < itemsPerBox; i++)
                {
                    var position = GetRandomPosition(bounds);
                    var normal = Random.onUnitSphere;
                    var arbitraryPerpendicular = QDraw.GetArbitraryPerpendicular(normal);
                    var angle = Random.Range(Mathf.PI / 4, 2 * Mathf.PI);
                    var radius = referenceScale * 1.2f;

                    QDraw.DirectionalArc(position, normal, arbitraryPerpendicular, radius, angle);
                    DrawReferencePoint(position, "center");
                    DrawReferenceVector(position, normal * referenceScale, helpColor2, "normal");
                    DrawReferenceVector(position, arbitraryPerpendicular * referenceScale, helpColor3, "from");
                }
            }
            return "DirectionalArc";
        }

        private string DrawSolidArc(Bounds bounds)
        {
            using (QDraw.Push())
            {
                for (var i = 0; i < itemsPerBox; i++)
                {
                    var position = GetRandomPosition(bounds);
                    var normal = Random.onUnitSphere;
                    var arbitraryPerpendicular = QDraw.GetArbitraryPerpendicular(normal);
                    var angle = Random.Range(Mathf.PI / 4, 2 * Mathf.PI);
                    var radius = referenceScale * 1.2f;

                    QDraw.SolidArc(position, normal, arbitraryPerpendicular, radius, angle, solidColor);
                    DrawReferencePoint(position, "center");
                    DrawReferenceVector(position, normal * referenceScale, helpColor2, "normal");
                    DrawReferenceVector(position, arbitraryPerpendicular * referenceScale, helpColor3, "from");
                }
            }
            return "SolidArc";
        }

        private string DrawCube(Bounds bounds)
        {
            for (var i = 0; i < itemsPerBox; i++)
            {
                var position = GetRandomPosition(bounds);
                var rotation = Random.rotation;

                using (QDraw.Push())
                {
                    // The rotation goes through the matrix because Cube receives only a center and
                    // a size. The center is therefore the local origin.
                    QDraw.Matrix *= Matrix4x4.TRS(position, rotation, Vector3.one);
                    QDraw.Cube(Vector3.zero, Vector3.one * referenceScale);
                }

                // Drawn after the Push scope, so position is interpreted in box space, where it
                // matches the rotated cube's center.
                DrawReferencePoint(position, "center");
            }
            return "Cube";
        }

        private string DrawSolidCube(Bounds bounds)
        {
            for (var i = 0; i < itemsPerBox; i++)
            {
                var position = GetRandomPosition(bounds);
                var rotation = Random.rotation;

                using (QDraw.Push())
                {
                    QDraw.Matrix *= Matrix4x4.TRS(position, rotation, Vector3.one);
                    QDraw.SolidCube(Vector3.zero, Vector3.one * referenceScale, solidColor);
                }

                DrawReferencePoint(position, "center");
            }
            return "SolidCube";
        }

        private string DrawSphere(Bounds bounds)
        {
            using (QDraw.Push())
            {
                for (var i = 0; i < itemsPerBox; i++)
                {
                    var position = GetRandomPosition(bounds);
                    QDraw.Sphere(position, referenceScale);
                    DrawReferencePoint(position, "center");
                }
            }
            return "Sphere";
        }

        private string DrawSolidSphere(Bounds bounds)
        {
            using (QDraw.Push())
            {
                for (var i = 0; i < itemsPerBox; i++)
                {
                    var position = GetRandomPosition(bounds);
                    QDraw.SolidSphere(position, referenceScale, solidColor);
                    DrawReferencePoint(position, "center");
                }
            }
            return "SolidSphere";
        }

        private string DrawPolygon(Bounds bounds)
        {
            using (QDraw.Push())
            {
                for (var i = 0; i < itemsPerBox; i++)
                {
                    var position = GetRandomPosition(bounds);
                    var polygon = GetRandomPolygon(position, 6, Random.insideUnitSphere);
                    QDraw.Polygon(polygon);
                    foreach (var vector in polygon)
                        DrawReferencePoint(vector);
                }
            }
            return "Polygon";
        }

        private string DrawPolyline(Bounds bounds)
        {
            using (QDraw.Push())
            {
                for (var i = 0; i < itemsPerBox; i++)
                {
                    var position = GetRandomPosition(bounds);
                    var polygon = GetRandomPolygon(position, 6, Random.insideUnitSphere);
                    QDraw.Polyline(polygon);
                    foreach (var vector in polygon)
                        DrawReferencePoint(vector);
                }
            }
            return "Polyline";
        }

        private string DrawBounds(Bounds bounds)
        {
            using (QDraw.Push())
            {
                for (var i = 0; i < itemsPerBox; i++)
                {
                    var point1 = GetRandomPosition(bounds);
                    var point2 = GetRandomPosition(bounds);
                    // A zero-size bounds at point1 that encapsulates point2 becomes the
                    // axis-aligned box with the two points as opposite corners. For example, (0,
                    // 0, 0) and (1, -1, 2) give center (0.5, -0.5, 1) and size (1, 1, 2).
                    var encapsulatingBounds = new Bounds(point1, Vector3.zero);
                    encapsulatingBounds.Encapsulate(point2);
                    QDraw.Bounds(encapsulatingBounds);
                    DrawReferencePoint(point1);
                    DrawReferencePoint(point2);
                }
            }
            return "Bounds";
        }

        private string DrawHemisphere(Bounds bounds)
        {
            using (QDraw.Push())
            {
                for (var i = 0; i < itemsPerBox; i++)
                {
                    var position = GetRandomPosition(bounds);
                    // The axis is the unit direction between two random points in the box.
                    var normal = (GetRandomPosition(bounds) - position).normalized;
                    QDraw.Hemisphere(position, normal, referenceScale);
                    DrawReferencePoint(position, "center");
                    DrawReferenceVector(position, normal * referenceScale, helpColor2, "axis");
                }
            }
            return "Hemisphere";
        }

        private string DrawCylinder(Bounds bounds)
        {
            using (QDraw.Push())
            {
                for (var i = 0; i < itemsPerBox; i++)
                {
                    var position = GetRandomPosition(bounds);
                    // Two in-plane points serve as the shape's start and end, at most 8 *
                    // referenceScale apart.
                    var polygon = GetRandomPolygon(position, 2, Random.insideUnitSphere);
                    QDraw.Cylinder(polygon[0], polygon[1], referenceScale / 2);
                    DrawReferencePoint(polygon[0], "start");
                    DrawReferencePoint(polygon[1], "end");
                }
            }
            return "Cylinder";
        }

        private string DrawCapsule(Bounds bounds)
        {
            using (QDraw.Push())
            {
                for (var i = 0; i < itemsPerBox; i++)
                {
                    var position = GetRandomPosition(bounds);
                    var polygon = GetRandomPolygon(position, 2, Random.insideUnitSphere);
                    QDraw.Capsule(polygon[0], polygon[1], referenceScale / 2);
                    DrawReferencePoint(polygon[0], "start");
                    DrawReferencePoint(polygon[1], "end");
                }
            }
            return "Capsule";
        }

        private string DrawPyramid(Bounds bounds)
        {
            using (QDraw.Push())
            {
                for (var i = 0; i < itemsPerBox; i++)
                {
                    var position = GetRandomPosition(bounds);
                    var polygon = GetRandomPolygon(position, 2, Random.insideUnitSphere);
                    QDraw.Pyramid(polygon[0], polygon[1], 6, referenceScale / 2);
                    DrawReferencePoint(polygon[0], "start");
                    DrawReferencePoint(polygon[1], "end");
                }
            }
            return "Pyramid";
        }

        private string DrawCone(Bounds bounds)
        {
            using (QDraw.Push())
            {
                for (var i = 0; i < itemsPerBox; i++)
                {
                    var position = GetRandomPosition(bounds);
                    var polygon = GetRandomPolygon(position, 2, Random.insideUnitSphere);
                    QDraw.Cone(polygon[0], polygon[1], referenceScale / 2);
                    DrawReferencePoint(polygon[0], "start");
                    DrawReferencePoint(polygon[1], "end");
                }
            }
            return "Cone";
        }
        
        #endregion
    }
}
