/*
 * Provides a static immediate-mode drawing API: each call turns a shape into primitive records
 * (lines, points, icons, triangle vertices, characters) and appends them to one of the buffers
 * owned by QuickDrawRenderer.Instance, reached through the Renderer property. Every record is
 * stamped with matrixIndex, which points at the entry the Matrix setter last appended to the
 * renderer's matrix buffer, so positions are not transformed here; the transform travels with each
 * record. Drawing state (color, widths, sizes, text height) lives in currentState and, together
 * with the matrix, is saved by Push and restored by Pop through two stacks that Reset clears.
 * Composite shapes are built by calling the simpler Line, Line3D, Circle, Arc and solid-triangle
 * methods.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Serialization;

namespace QuickDraw {
    public static class QDraw {
        /// <summary>
        /// Scratch lists reused by every Mesh and SolidMesh call; GetVertices and GetIndices
        /// overwrite them each time, so their contents are only valid until the next mesh call.
        /// </summary>
        private static readonly List<Vector3> vertexBuffer = new List<Vector3>();
        private static readonly List<int> indexBuffer = new List<int>();

        /// <summary>
        /// Saved matrices for Push and Pop. Reset, Push and Pop dereference this and stateStack, so
        /// both must be assigned before any of them runs. Reset leaves one identity entry here but
        /// none on stateStack, so a Pop without a matching Push throws when it pops the empty state
        /// stack.
        /// </summary>
        internal static Stack<Matrix4x4> matrixStack;
        /// <summary>
        /// Current model transform. Assigning a different value appends it to the renderer's matrix
        /// buffer and repoints matrixIndex at it; primitives drawn afterwards carry that index,
        /// while earlier ones keep the index that was in effect when they were drawn.
        /// </summary>
        public static Matrix4x4 Matrix {
            get => currentMatrix;
            set {
                // Matrix4x4.Equals compares all sixteen components exactly; skipping equal values
                // keeps repeated assignments, such as Pop restoring an unchanged matrix, from
                // adding duplicate buffer entries.
                if (value.Equals(currentMatrix)) return;
                currentMatrix = value;
                var mBuffer = Renderer.matrixBuffer;
                // The count read before Append is the index the new entry will occupy, e.g. with 3
                // entries already present the new matrix lands at index 3.
                matrixIndex = mBuffer.Count;
                mBuffer.Append(value);
            }
        }
        private static Matrix4x4 currentMatrix;
        /// <summary>
        /// Index into the renderer's matrix buffer written into every primitive; only the Matrix
        /// setter and Reset change it.
        /// </summary>
        private static int matrixIndex = 0;

        /// <summary>
        /// Saved State values for Push and Pop, pushed and popped in lockstep with matrixStack.
        /// </summary>
        internal static Stack<State> stateStack;
        /// <summary>
        /// Drawing parameters used as defaults by the overloads that take no explicit color, width
        /// or size; the public properties below read and write its fields directly.
        /// </summary>
        private static State currentState;

        /// <summary>
        /// Reused output arrays for Camera.CalculateFrustumCorners in Frustum, which fills exactly
        /// four slots.
        /// </summary>
        private static readonly Vector3[] nearCorners = new Vector3[4];
        private static readonly Vector3[] farCorners = new Vector3[4];

        /// <summary>
        /// Everything Push saves besides the matrix. Being a struct, pushing it stores a copy, so
        /// later property writes never alter saved entries.
        /// </summary>
        [Serializable]
        internal struct State {
            public Color32 color;
            public float lineWidth;
            public float lineWidth3d;
            public float pointSize;
            public float pointSize3d;
            public float textHeight3d;
        }
        
        public static Color32 Color {
            get => currentState.color;
            set => currentState.color = value;
        }

        public static float PointSize {
            get => currentState.pointSize;
            set => currentState.pointSize = value;
        }

        public static float PointSize3D {
            get => currentState.pointSize3d;
            set => currentState.pointSize3d = value;
        }

        public static float LineWidth {
            get => currentState.lineWidth;
            set => currentState.lineWidth = value;
        }

        public static float LineWidth3D {
            get => currentState.lineWidth3d;
            set => currentState.lineWidth3d = value;
        }

        public static float TextHeight3D {
            get => currentState.textHeight3d;
            set => currentState.textHeight3d = value;
        }

        /// <summary>
        /// Unlike the State properties, this and the following flags live on the shared renderer
        /// settings, so Push and Pop do not save or restore them. SolidTriangle and SolidQuad read
        /// this flag on every call to pick the double- or single-sided triangle buffer.
        /// </summary>
        public static bool DoubleSidedGeometry {
            get => Renderer.Settings.doubleSided; 
            set => Renderer.Settings.doubleSided = value;
        }
        
        public static bool AlphaFadeOut {
            get => Renderer.Settings.subpixelWidth; 
            set => Renderer.Settings.subpixelWidth = value;
        }

        /// <summary>
        /// Multiplied into the head width by the Arrow overloads that derive head size from the
        /// style alone, and by DirectionalArc; Arrow(start, end, color) does not use it.
        /// </summary>
        public static float PixelSizeMultiplier {
            get => Renderer.Settings.pixelSizeMultiplier;
            set => Renderer.Settings.pixelSizeMultiplier = value;
        }
        
        public static bool VisibleThroughObstacles {
            get => Renderer.Settings.visibleThroughObstacles; 
            set => Renderer.Settings.visibleThroughObstacles = value;
        }

        public static Color Tint {
            get => Renderer.Settings.tint;
            set => Renderer.Settings.tint = value;
        }

        public static float MaxPoint3DPixelWidth {
            get => Renderer.Settings.maxPoint3DPixelSize;
            set => Renderer.Settings.maxPoint3DPixelSize = value;
        }

        public static float MaxIcon3DPixelSize {
            get => Renderer.Settings.maxIcon3DPixelSize;
            set => Renderer.Settings.maxIcon3DPixelSize = value;
        }

        /// <summary>
        /// Overwrites the values in the settings object, including the defaults that Reset copies
        /// into the current state; currentState itself is untouched, so call Reset afterwards for
        /// the new default color and sizes to take effect.
        /// </summary>
        public static void ResetAllSettingsToDefault() {
            QuickDrawSettings settings = Renderer.Settings;
            settings.defaultColor = UnityEngine.Color.white;
            settings.defaultPointSize = 4;
            settings.defaultPointSize3D = 0.05f;
            settings.defaultLineWidth = 1;
            settings.defaultLineWidth3D = 0.01f;
            settings.defaultTextHeight3D = 0.1f;
            settings.doubleSided = true;
            settings.subpixelWidth = true;
            settings.pixelSizeMultiplier = 1;
            settings.maxIcon3DPixelSize = Mathf.Infinity;
            settings.maxPoint3DPixelSize = Mathf.Infinity;
            settings.dashLength = 0.05f;
            settings.dashSpacing = 0.05f;
            settings.relativeHeadLength = 0.2f;
            settings.relativeHeadWidth = 0.4f;
            settings.visibleThroughObstacles = true;
            settings.tint = new Color(0.5f, 0.5f, 0.5f, 0.5f);

            settings.fontRows = 16;
            settings.fontColumns = 16;
            settings.charSize = new Vector2Int(16, 32);
            settings.charAspectRatio = 0.5f;
            settings.gapBetweenChars = 0.0f;
        
            settings.charFilterMode = FilterMode.Bilinear;
        }

        /// <summary>
        /// Returns the drawing state to a known start: identity matrix, stacks emptied apart from
        /// one identity matrix on matrixStack, and the default color and sizes from the settings.
        /// Rendering flags such as DoubleSidedGeometry are left as they are.
        /// </summary>
        public static void Reset() {
            currentMatrix = Matrix4x4.identity;
            // Set directly instead of through the Matrix setter, so nothing is appended;
            // primitives drawn next refer to entry 0 of the renderer's matrix buffer.
            matrixIndex  = 0;
            matrixStack.Clear();
            stateStack.Clear();
            matrixStack.Push(Matrix4x4.identity);
            var settings = Renderer.Settings;
            Color = settings.defaultColor;
            LineWidth = settings.defaultLineWidth;
            LineWidth3D = settings.defaultLineWidth3D;
            PointSize = settings.defaultPointSize;
            PointSize3D = settings.defaultPointSize3D;
            TextHeight3D = settings.defaultTextHeight3D;
        }

        /// <summary>
        /// Every draw call goes through this getter, so QuickDrawRenderer.Instance must be
        /// available whenever any drawing method runs.
        /// </summary>
        private static QuickDrawRenderer Renderer {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => QuickDrawRenderer.Instance;
        }

        /// <summary>
        /// Returned by Push so a using statement pops automatically. The disposed flag belongs to
        /// each copy of the struct, so it only stops repeated Dispose on the same variable;
        /// disposing two copies, or disposing after a manual Pop, pops twice.
        /// </summary>
        public struct Context : IDisposable {
            public void Dispose() {
                if (!disposed) {
                    Pop();
                    disposed = true;
                }
            }

            private bool disposed;
        }
        
        /// <summary>
        /// Saves the current matrix and State. Each Push must be matched by exactly one Pop, either
        /// called directly or through disposing the returned Context, or the stacks keep growing
        /// until Reset clears them.
        /// </summary>
        public static Context Push() {
            // Evaluates QuickDrawRenderer.Instance before the stacks are touched; the comparison
            // result itself is discarded.
            _ = QuickDrawRenderer.Instance == null;
            matrixStack.Push(Matrix);
            stateStack.Push(currentState);
            // default(Context) has disposed = false, so its first Dispose performs the Pop.
            return default;
        }

        /// <summary>
        /// Restores the most recently pushed matrix and State. Going through the Matrix setter
        /// means a changed matrix is appended again as a new buffer entry rather than reusing its
        /// old index; an unchanged one adds nothing.
        /// </summary>
        public static void Pop() {
            Matrix = matrixStack.Pop();
            currentState = stateStack.Pop();
        }

        #region Icon
        
        public static void Icon(int iconIndex, Vector3 center, float sizeInPixels) {
            Icon(iconIndex, center, sizeInPixels, Color);
        }

        /// <summary>
        /// Name overloads resolve the index through GetIconIndexByName and draw nothing when the
        /// name is unknown and the index is -1.
        /// </summary>
        public static void Icon(string iconName, Vector3 center, float sizeInPixels) {
            int index = GetIconIndexByName(iconName);
            if (index >= 0) Icon(index, center, sizeInPixels, Color);
        }

        public static void Icon(int iconIndex, Vector3 center, float sizeInPixels, Color32 color) {
            // The pixel size is stored negated; that sign is the only thing separating these
            // entries from Icon3D's world-sized ones, which share iconRenderer and pass the size
            // unchanged.
            Renderer.iconRenderer.Append(new Icon(center, color, -sizeInPixels, iconIndex, matrixIndex));
        }

        public static void Icon(string iconName, Vector3 center, float sizeInPixels, Color32 color) {
            int index = GetIconIndexByName(iconName);
            if (index >= 0) Icon(index, center, sizeInPixels, color);
        }

        public static void Icon3D(int iconIndex, Vector3 center, float worldSize) {
            Icon3D(iconIndex, center, worldSize, Color);
        }

        public static void Icon3D(string iconName, Vector3 center, float worldSize) {
            int index = GetIconIndexByName(iconName);
            if (index >= 0) Icon3D(index, center, worldSize, Color);
        }
        
        /// <summary>
        /// World-sized icon: the size passes through with its sign unchanged.
        /// </summary>
        public static void Icon3D(int iconIndex, Vector3 center, float worldSize, Color32 color) {
            Renderer.iconRenderer.Append(new Icon(center, color, worldSize, iconIndex, matrixIndex));
        }

        public static void Icon3D(string iconName, Vector3 center, float worldSize, Color32 color) {
            int index = GetIconIndexByName(iconName);
            if (index >= 0) Renderer.iconRenderer.Append(new Icon(center, color, worldSize, index, matrixIndex));
        }

        public static void Icon3D(int iconIndex, Vector3 center, Vector3 normal, Vector3 up, float worldSize) {
            Icon3D(iconIndex, center, normal, up, worldSize, Color);
        }

        public static void Icon3D(string iconName, Vector3 center, Vector3 normal, Vector3 up, float worldSize) {
            int index = GetIconIndexByName(iconName);
            if (index >= 0) Icon3D(index, center, normal, up, worldSize, Color);
        }

        /// <summary>
        /// This overload also passes normal and up, which the other Icon3D calls do not supply.
        /// </summary>
        public static void Icon3D(int iconIndex, Vector3 center, Vector3 normal, Vector3 up, float worldSize, Color32 color) {
            Renderer.iconRenderer.Append(new Icon(center, color, worldSize, iconIndex, normal, up, matrixIndex));
        }

        public static void Icon3D(string iconName, Vector3 center, Vector3 normal, Vector3 up, float worldSize, Color32 color) {
            int index = GetIconIndexByName(iconName);
            if (index >= 0) Renderer.iconRenderer.Append(new Icon(center, color, worldSize, index, normal, up, matrixIndex));
        }

        /// <summary>
        /// Name-to-index cache for GetIconIndexByName, built on first lookup. It is never rebuilt
        /// here, so changes to the settings' iconNames are not seen until something sets it back to
        /// null.
        /// </summary>
        internal static Dictionary<string, int> nameToIndexMap;

        /// <summary>
        /// Maps an icon name to its position in Settings.iconNames, returning -1 when absent.
        /// Matching is ordinal, so it is case-sensitive and culture-independent.
        /// </summary>
        public static int GetIconIndexByName(string iconName) {
            static Dictionary<string, int> CreateDictionary(string[] names) {
                var dictionary = new Dictionary<string, int>(StringComparer.Ordinal);
                for (int i = 0; i < names.Length; i++) {
                    // Assignment rather than Add, so duplicate names do not throw; the last
                    // occurrence wins, e.g. names a, b, a map a to 2.
                    dictionary[names[i]] = i;
                }
                return dictionary;
            }
            nameToIndexMap ??= CreateDictionary(QuickDrawRenderer.Instance.Settings.iconNames);

            // A null iconName makes Dictionary.TryGetValue throw ArgumentNullException rather than
            // return -1.
            if (nameToIndexMap.TryGetValue(iconName, out int index)) return index;
            
            return -1;
        }
        #endregion

        #region Screen space lines
        /// <summary>
        /// Hands count caller-built Line records to the batched screen-space renderer in one call,
        /// applying the current matrixIndex to all of them; lines must point at at least count
        /// entries.
        /// </summary>
        public static unsafe void Lines(int count, Line* lines) {
            Renderer.batchedScreenSpaceLinesRenderer.AppendMany(count, lines, matrixIndex);
        }
        
        public static void Line(Vector3 start, Vector3 end) {
            Line(start, end,  Color);
        }

        /// <summary>
        /// Uses the given width with the current Color; overloads without a width use LineWidth.
        /// </summary>
        public static void Line(Vector3 start, Vector3 end, float width) {
            Renderer.screenSpaceLineRenderer.Append(new Line(start, end, width, Color, matrixIndex));
        }

        public static void Line(Vector3 start, Vector3 end, Color32 color) {
            Renderer.screenSpaceLineRenderer.Append(new Line(start, end, LineWidth, color, matrixIndex));
        }

        public static void Line(Vector3 start, Vector3 end, float width, Color32 color) {
            Renderer.screenSpaceLineRenderer.Append(new Line(start, end, width, color, matrixIndex));
        }

        public static void Line(Vector3 start, Vector3 end, Color32 startColor, Color32 endColor) {
            Renderer.screenSpaceLineRenderer.Append(new Line(start, end, LineWidth, startColor, endColor, matrixIndex));
        }

        /// <summary>
        /// The Line constructor overloads differ in argument order: here color comes before the two
        /// widths, while the six-argument form below takes both widths first, then both colors.
        /// </summary>
        public static void Line(Vector3 start, Vector3 end, float startWidth, float endWidth) {
            Renderer.screenSpaceLineRenderer.Append(new Line(start, end, Color, startWidth, endWidth, matrixIndex));
        }

        public static void Line(Vector3 start, Vector3 end, float startWidth, float endWidth, Color32 startColor, Color32 endColor) {
            Renderer.screenSpaceLineRenderer.Append(new Line(start, end, startWidth, endWidth, startColor, endColor, matrixIndex));
        }
        #endregion

        #region Misc lines

        /// <summary>
        /// dir is not normalized: its length is the drawn length, e.g. dir (0, 2, 0) gives a 2-unit
        /// segment.
        /// </summary>
        public static void Ray(Vector3 origin, Vector3 dir) {
            Line(origin, origin + dir, Color);
        }

        public static void Ray(Vector3 origin, Vector3 dir, Color32 color) {
            Line(origin, origin + dir, color);
        }
        
        public static void DashedLine(Vector3 start, Vector3 end) {
            DashedLine(start, end, Color);
        }

        /// <summary>
        /// Splits start..end into dashes of settings.dashLength separated by dashSpacing, each
        /// appended as its own screen-space line with the current LineWidth. With both at 0.05 and
        /// a length of 0.23, the loop emits dashes at 0 to 0.05, 0.1 to 0.15 and 0.2 to 0.23, the
        /// last cut short.
        /// </summary>
        public static void DashedLine(Vector3 start, Vector3 end, Color32 color) {
            var renderer = Renderer.screenSpaceLineRenderer;
            var settings = QuickDrawRenderer.Instance.Settings;
            
            float dashLength = settings.dashLength;
            float spacing = settings.dashSpacing;
            // One dash plus one gap; len drops by this each iteration, and the loop ends once it
            // is no longer positive.
            float period = dashLength + spacing;
            Vector3 delta = end - start;
            float len = delta.magnitude;
            // For zero length this divides by zero, but len > 0 then fails at once and nothing is
            // drawn.
            Vector3 normDelta = delta / len;
             
            Vector3 step = normDelta * period;
            Vector3 offset = start;
            Vector3 subEnd = start + normDelta * dashLength;
            while (len > 0) {
                // Only the final dash can be shorter than dashLength; it is clipped to end exactly
                // at end instead of running past it.
                if (len < dashLength) subEnd = offset + normDelta * len;
                renderer.Append(new Line(offset, subEnd, LineWidth, color, matrixIndex));
                len -= period;
                offset += step;
                subEnd += step;
            }
        }

        public static void DottedLine(Vector3 start, Vector3 end) {
            DottedLine(start, end, Color);
        }

        /// <summary>
        /// Places evenly spaced screen-space points from start to end inclusive, using dashSpacing
        /// as the largest allowed gap and the current PointSize.
        /// </summary>
        public static unsafe void DottedLine(Vector3 start, Vector3 end, Color32 color) {
            float spacing = Renderer.Settings.dashSpacing;
            Vector3 delta = end - start;
            // Rounds up so the actual gap never exceeds dashSpacing: length 0.23 with spacing 0.05
            // gives 5 intervals of 0.046 and 6 points. Zero length gives 0 intervals, and only
            // start is drawn.
            int pointsToDrawCount = Mathf.CeilToInt(delta.magnitude / spacing);
            Vector3 step = delta / pointsToDrawCount; 
            Vector3 cursor = start;
            // count + 1 slots because both endpoints are drawn. Fewer than 1024 intervals use
            // stack memory; larger counts use a heap array so long lines do not exhaust the stack.
            Span<Vector3> pointsToDraw = pointsToDrawCount < 1024 ? stackalloc Vector3[pointsToDrawCount + 1] : new Vector3[pointsToDrawCount + 1];
            for (int i = 0; i <= pointsToDrawCount; i++) {
                pointsToDraw[i] = cursor;
                cursor += step;
            }
            // fixed pins the span whether it is stack- or heap-backed, so the pointer stays valid
            // for the Points call.
            fixed (Vector3* points = pointsToDraw) Points(pointsToDrawCount + 1, points, PointSize, color);
        }

        #endregion

        #region 3D Lines
        /// <summary>
        /// World-space counterpart of Lines: the same Line records go to the batched world-space
        /// renderer.
        /// </summary>
        public static unsafe void Lines3D(int count, Line* lines) {
            Renderer.batchedWorldSpaceLinesRenderer.AppendMany(count, lines, matrixIndex);
        }
        
        /// <summary>
        /// Line3D overloads mirror Line but go to worldSpaceLineRenderer and default the width to
        /// LineWidth3D instead of LineWidth.
        /// </summary>
        public static void Line3D(Vector3 start, Vector3 end) {
            Renderer.worldSpaceLineRenderer.Append(new Line(start, end, LineWidth3D, Color, matrixIndex));
        }
        public static void Line3D(Vector3 start, Vector3 end, float width) {
            Renderer.worldSpaceLineRenderer.Append(new Line(start, end, width, Color, matrixIndex));
        }

        public static void Line3D(Vector3 start, Vector3 end, Color32 color) {
            Renderer.worldSpaceLineRenderer.Append(new Line(start, end, LineWidth3D, color, matrixIndex));
        }

        public static void Line3D(Vector3 start, Vector3 end, float width, Color32 color) {
            Renderer.worldSpaceLineRenderer.Append(new Line(start, end, width, color, matrixIndex));
        }

        public static void Line3D(Vector3 start, Vector3 end, Color32 startColor, Color32 endColor) {
            Renderer.worldSpaceLineRenderer.Append(new Line(start, end, LineWidth3D, startColor, endColor,matrixIndex));
        }

        public static void Line3D(Vector3 start, Vector3 end, float startWidth, float endWidth) {
            Renderer.worldSpaceLineRenderer.Append(new Line(start, end, Color, startWidth, endWidth, matrixIndex));
        }

        public static void Line3D(Vector3 start, Vector3 end, float startWidth, float endWidth, Color32 startColor, Color32 endColor) {
            Renderer.worldSpaceLineRenderer.Append(new Line(start, end, startWidth, endWidth, startColor, endColor, matrixIndex));
        }
        #endregion

        #region Mesh
        public static void Mesh(Mesh mesh, Vector3 position) {
            Mesh(mesh, position, Color);
        }

        public static void SolidMesh(Mesh mesh, Vector3 position) {
            SolidMesh(mesh, position, Color);
        }

        /// <summary>
        /// Draws the wireframe with a temporary translation: Push saves state, Color and Matrix are
        /// changed for the nested call, and disposing the Context at the end of the method restores
        /// both.
        /// </summary>
        public static void Mesh(Mesh mesh, Vector3 position, Color32 color) {
            using var _ = Push();
            Color = color;
            // Right-multiplying applies the translation before the current matrix, so position is
            // expressed in the current matrix's space, not in world space.
            Matrix *= Matrix4x4.Translate(position);
            Mesh(mesh);
        }

        public static void SolidMesh(Mesh mesh, Vector3 position, Color32 color) {
            using var _ = Push();
            Color = color;
            Matrix *= Matrix4x4.Translate(position);
            SolidMesh(mesh);
        }

        public static void Mesh(Mesh mesh, Vector3 position, Quaternion rotation, Vector3 scale) {
            Mesh(mesh, position, rotation, scale, Color);
        }

        public static void SolidMesh(Mesh mesh, Vector3 position, Quaternion rotation, Vector3 scale) {
            SolidMesh(mesh, position, rotation, scale, Color);
        }

        /// <summary>
        /// Same scheme with a full translate-rotate-scale matrix: scale is applied first, then
        /// rotation, then translation, then the current matrix.
        /// </summary>
        public static void Mesh(Mesh mesh, Vector3 position, Quaternion rotation, Vector3 scale, Color32 color) {
            using var _ = Push();
            Color = color;
            Matrix *= Matrix4x4.TRS(position, rotation, scale);
            Mesh(mesh);
        }

        public static void SolidMesh(Mesh mesh, Vector3 position, Quaternion rotation, Vector3 scale, Color32 color) {
            using var _ = Push();
            Color = color;
            Matrix *= Matrix4x4.TRS(position, rotation, scale);
            SolidMesh(mesh);
        }

        /// <summary>
        /// Draws every submesh in turn through Mesh(mesh, i).
        /// </summary>
        public static void Mesh(Mesh mesh) {
            mesh.GetVertices(vertexBuffer);
            int subMeshCount = mesh.subMeshCount;
            for (int i = 0; i < subMeshCount; i++) {
                Mesh(mesh, i);
            }
        }

        public static void SolidMesh(Mesh mesh) {
            mesh.GetVertices(vertexBuffer);
            int subMeshCount = mesh.subMeshCount;
            for (int i = 0; i < subMeshCount; i++) {
                SolidMesh(mesh, i);
            }
        }

        /// <summary>
        /// Fills the shared scratch lists with this mesh's vertices and the submesh's indices, then
        /// draws them as a wireframe. Positions stay mesh-local values; placement comes from
        /// matrixIndex.
        /// </summary>
        public static void Mesh(Mesh mesh, int submesh) {
            mesh.GetVertices(vertexBuffer);
            mesh.GetIndices(indexBuffer, submesh);
            Mesh(indexBuffer, vertexBuffer);
        }

        public static void SolidMesh(Mesh mesh, int submesh) {
            mesh.GetVertices(vertexBuffer);
            mesh.GetIndices(indexBuffer, submesh);
            SolidMesh(indexBuffer, vertexBuffer);
        }
        
        /// <summary>
        /// Wireframe of a triangle list: three screen-space lines per index triple, a to b, b to c
        /// and c to a, all with the current Color and LineWidth. Edges shared by two triangles are
        /// drawn once per triangle.
        /// </summary>
        public static unsafe void Mesh(IList<int> indices, IList<Vector3> positions) {
            var color = Color;

            var renderer = Renderer.screenSpaceLineRenderer;
            // Reads indices in triples, so Count must be a multiple of 3; a trailing partial
            // triple reads past the end of the list, which for a List<int> throws
            // ArgumentOutOfRangeException.
            for (int i = 0; i < indices.Count; i += 3) {
                Vector3 a = positions[indices[i + 0]];
                Vector3 b = positions[indices[i + 1]];
                Vector3 c = positions[indices[i + 2]];
                
                // Append() with no argument returns a pointer to a new slot in the renderer's
                // buffer, and every Line field is then written through that pointer.
                var line0 = renderer.Append();
                line0->start = a;
                line0->startColor = color;
                line0->end = b;
                line0->endColor = color;
                line0->startWidth = LineWidth;
                line0->endWidth = LineWidth;
                line0->matrixIndex = matrixIndex;
                
                var line1 = renderer.Append();
                line1->start = b;
                line1->startColor = color;
                line1->end = c;
                line1->endColor = color;
                line1->startWidth = LineWidth;
                line1->endWidth = LineWidth;
                line1->matrixIndex = matrixIndex;

                var line2 = renderer.Append();
                line2->start = c;
                line2->startColor = color;
                line2->end = a;
                line2->endColor = color;
                line2->startWidth = LineWidth;
                line2->endWidth = LineWidth;
                line2->matrixIndex = matrixIndex;
            }
        }

        /// <summary>
        /// Solid counterpart of the triangle-list draw: each index triple becomes three vertices
        /// with the current Color.
        /// </summary>
        public static void SolidMesh(IList<int> indices, IList<Vector3> positions) {
            var color = Color;
            // Always the single-sided buffer, regardless of DoubleSidedGeometry; SolidSphere
            // inherits this through SolidMesh.
            var renderer = Renderer.singleSidedTriangleRenderer;
            for (int i = 0; i < indices.Count; i += 3) {
                Vector3 a = positions[indices[i + 0]];
                Vector3 b = positions[indices[i + 1]];
                Vector3 c = positions[indices[i + 2]];
                renderer.Append(new Vertex(a, color, matrixIndex));
                renderer.Append(new Vertex(b, color, matrixIndex));
                renderer.Append(new Vertex(c, color, matrixIndex));
            }
        }
        #endregion

        #region Points
        public static void Point(Vector3 center) {
            Point(center, PointSize, Color);
        }
        
        public static void Point(Vector3 center, Color32 color) {
            Point(center, PointSize, color);
        }
        
        public static void Point(Vector3 center, float width) {
            Point(center, width, Color);
        }
        
        /// <summary>
        /// Screen-space point: the width is stored negated, the only difference from Point3D, which
        /// shares pointRenderer and passes its width as is.
        /// </summary>
        public static void Point(Vector3 center, float width, Color32 color) {
            Renderer.pointRenderer.Append(new Point(center, color, -width, matrixIndex));
        }

        /// <summary>
        /// Batched points sharing one width and color; an empty batch returns before touching the
        /// renderer. The width is negated here as in Point.
        /// </summary>
        public static unsafe void Points(int count, Vector3* positions, float width, Color32 color) {
            if (count == 0) return;
            Renderer.batchedPointsV3Renderer.AppendMany(count, positions, -width, color, matrixIndex);
        }
        
        public static unsafe void Points(int count, Vector4* positions, float width, Color32 color) {
            if (count == 0) return;
            Renderer.batchedPointsV4Renderer.AppendMany(count, positions, -width, color, matrixIndex);
        }
        
        /// <summary>
        /// This form takes one color per position, so colors must hold at least count entries.
        /// </summary>
        public static unsafe void Points(int count, Vector3* positions, float width, Color32* colors) {
            if (count == 0) return;
            Renderer.batchedPointsV3Renderer.AppendMany(count, positions, -width, colors, matrixIndex);
        }
        
        public static unsafe void Points(int count, Vector4* positions, float width, Color32* colors) {
            if (count == 0) return;
            Renderer.batchedPointsV4Renderer.AppendMany(count, positions, -width, colors, matrixIndex);
        }
        #endregion

        #region 3D Points
        public static void Point3D(Vector3 center) {
            Point3D(center, PointSize3D, Color);
        }

        public static void Point3D(Vector3 center, Color32 color) {
            Point3D(center, PointSize3D, color);
        }

        public static void Point3D(Vector3 center, float width) {
            Point3D(center, width, Color);
        }

        /// <summary>
        /// World-sized point: width passes unchanged, with PointSize3D as the default in the
        /// overloads above.
        /// </summary>
        public static void Point3D(Vector3 center, float width, Color32 color) {
            Renderer.pointRenderer.Append(new Point(center, color, width, matrixIndex));
        }

        /// <summary>
        /// Points3D overloads mirror Points with the width left positive.
        /// </summary>
        public static unsafe void Points3D(int count, Vector3* positions, float width, Color32 color) {
            if (count == 0) return;
            Renderer.batchedPointsV3Renderer.AppendMany(count, positions, width, color, matrixIndex);
        }
        
        public static unsafe void Points3D(int count, Vector4* positions, float width, Color32 color) {
            if (count == 0) return;
            Renderer.batchedPointsV4Renderer.AppendMany(count, positions, width, color, matrixIndex);
        }

        public static unsafe void Points3D(int count, Vector3* positions, float width, Color32* colors) {
            if (count == 0) return;
            Renderer.batchedPointsV3Renderer.AppendMany(count, positions, width, colors, matrixIndex);
        }
        
        public static unsafe void Points3D(int count, Vector4* positions, float width, Color32* colors) {
            if (count == 0) return;
            Renderer.batchedPointsV4Renderer.AppendMany(count, positions, width, colors, matrixIndex);
        }
        #endregion

        #region Arrows
        /// <summary>
        /// Where Arrow(start, end, style, ...) puts the head: at end, at the midpoint, at start, or
        /// at both ends.
        /// </summary>
        public enum ArrowStyle {
            Default, 
            Middle,
            Tail,
            DoubleHeaded
        }
        
        public static void Arrow(Vector3 start, Vector3 end) {
            Arrow(start, end, Color);
        }
        
        /// <summary>
        /// Simple arrow: head length is relativeHeadLength of the arrow's length and head width
        /// relativeHeadWidth of that. With length 10 and factors 0.2 and 0.4, the head is 2 long
        /// and 0.8 wide, and the body is a screen-space line ending 2 before end.
        /// </summary>
        public static void Arrow(Vector3 start, Vector3 end, Color32 color) {
            var settings = QuickDrawRenderer.Instance.Settings;
            float arrowHeadLength = (start - end).magnitude * settings.relativeHeadLength;
            float arrowHeadWidth = arrowHeadLength * settings.relativeHeadWidth;
            Vector3 directionNormalized = (end - start).normalized;
            Vector3 lineEnd = end - directionNormalized * arrowHeadLength;
            Line(start, lineEnd, color);
            // The head is a world-space line tapering from arrowHeadWidth at its base to 0 at end,
            // so it is sized in world units while the body uses the screen-space LineWidth.
            Line3D(lineEnd, end, arrowHeadWidth, 0, color, color);
        }

        public static void Arrow(Vector3 start, Vector3 end, ArrowStyle arrowStyle, float headLength, float headWidth) {
            Arrow(start, end, arrowStyle, headLength, headWidth, Color);
        }

        public static void Arrow(Vector3 start, Vector3 end, ArrowStyle arrowStyle) {
            var settings = QuickDrawRenderer.Instance.Settings;
            float headLength = (start - end).magnitude * settings.relativeHeadLength;
            // Head width also scales by pixelSizeMultiplier here, unlike Arrow(start, end, color).
            float headWidth = headLength * settings.relativeHeadWidth * settings.pixelSizeMultiplier;
            Arrow(start, end, arrowStyle, headLength, headWidth, Color);
        }

        public static void Arrow(Vector3 start, Vector3 end, ArrowStyle arrowStyle, Color color) {
            var settings = QuickDrawRenderer.Instance.Settings;
            var headLength = (start - end).magnitude * settings.relativeHeadLength;
            var headWidth = headLength * settings.relativeHeadWidth * settings.pixelSizeMultiplier;
            Arrow(start, end, arrowStyle, headLength, headWidth, color);
        }

        /// <summary>
        /// headLength and headWidth are used as given. The body always starts at start; it stops
        /// short of end only where a head sits at end.
        /// </summary>
        public static void Arrow(Vector3 start, Vector3 end, ArrowStyle arrowStyle, float headLength, float headWidth, Color32 color) {
            Vector3 headVector = (end - start).normalized * headLength;
            // Tail and Middle keep the body to end because their heads do not sit at end; Default
            // and DoubleHeaded trim it by headVector so the body meets the head's base.
            Line(start, arrowStyle == ArrowStyle.Tail || arrowStyle == ArrowStyle.Middle ? end : end - headVector, color);
            switch (arrowStyle) {
                case ArrowStyle.Default:
                    Line3D(end - headVector, end, headWidth, 0, color, color);
                    break;
                // Tail: the head is wide at start and narrows to a point at start + headVector, so
                // it points toward end.
                case ArrowStyle.Tail:
                    Line3D(start, start + headVector, headWidth, 0, color, color);
                    break;
                // Middle: a head of headLength centered on the midpoint, pointing toward end; the
                // braces scope middle and v to this case.
                case ArrowStyle.Middle: {
                    Vector3 middle = (start + end) * 0.5f;
                    Vector3 v = headVector * 0.5f;
                    Line3D(middle - v, middle + v, headWidth, 0, color, color);
                    break;
                }
                // DoubleHeaded: the start head reverses the taper, 0 to headWidth, so its tip is
                // at start.
                case ArrowStyle.DoubleHeaded:
                    Line3D(start, start + headVector, 0, headWidth, color, color);
                    Line3D(end - headVector, end, headWidth, 0, color, color);
                    break;
                // Values outside the four named members throw ArgumentOutOfRangeException.
                default: throw new ArgumentOutOfRangeException(nameof(arrowStyle), arrowStyle, null);
            }
        }
        
        /// <summary>
        /// Tapered world-space head ending at end. direction should be unit length, since the base
        /// is placed length * direction back from end.
        /// </summary>
        public static void ArrowHead(Vector3 end, Vector3 direction, float length, float width, Color32 color) {
            Line3D(
                end - length * direction,
                end,
                width, 0,
                color, color);
        }
        #endregion
        
        #region Triangle
        public static void Triangle(Vector3 a, Vector3 b, Vector3 c) {
            Triangle(a, b, c, Color);
        }

        /// <summary>
        /// Outline as three screen-space lines with the current LineWidth.
        /// </summary>
        public static void Triangle(Vector3 a, Vector3 b, Vector3 c, Color32 color) {
            Line(a, b, color);
            Line(b, c, color);
            Line(c, a, color);
        }

        /// <summary>
        /// Each edge takes the colors of its two corners as its start and end colors.
        /// </summary>
        public static void Triangle(Vector3 a, Vector3 b, Vector3 c, Color32 colorA,
            Color32 colorB, Color32 colorC) {
            Line(a, b, colorA, colorB);
            Line(b, c, colorB, colorC);
            Line(c, a, colorC, colorA);
    }
        
        #endregion

        #region Quad
        public static void Quad(Vector3 start, Vector3 sideA, Vector3 sideB) {
            Quad(start, sideA, sideB, Color);
        }

        /// <summary>
        /// Parallelogram outline with corners start, start + sideA, start + sideB and the opposite
        /// corner start + sideA + sideB; the sides need not be perpendicular.
        /// </summary>
        public static void Quad(Vector3 start, Vector3 sideA, Vector3 sideB, Color32 color) {
            Vector3 a = start + sideA;
            Vector3 b = start + sideB;
            Vector3 c = b + sideA;
            Line(start, a, color);
            Line(start, b, color);
            Line(a, c, color);
            Line(b, c, color);
        }

        /// <summary>
        /// Per-corner colors: startColor at start, colorA at start + sideA, colorB at start +
        /// sideB, endColor at the opposite corner.
        /// </summary>
        public static void Quad(Vector3 start, Vector3 sideA, Vector3 sideB, 
            Color32 startColor, Color32 colorA, Color32 colorB, Color32 endColor) {
            Vector3 a = start + sideA;
            Vector3 b = start + sideB;
            Vector3 c = b + sideA;
            Line(start, a, startColor, colorA);
            Line(start, b, startColor, colorB);
            Line(a, c, colorA, endColor);
            Line(b, c, colorB, endColor);
        }
        #endregion
        #region Polygon
        /// <summary>
        /// Closed outline through all points, the last joined back to the first.
        /// </summary>
        public static void Polygon(params Vector3[] points) {
            Poly(true, points, 0, points.Length, Color);
        }

        public static void Polygon(IList<Vector3> points) {
            Poly(true, points, 0, points.Count, Color);
        }

        public static void Polygon(IList<Vector3> points, Color32 color) {
            Poly(true, points, 0, points.Count, color);
        }
        #endregion
        
        #region Line chain
        /// <summary>
        /// Open chain through the points; offset and count select a sub-range, which must lie
        /// inside the list.
        /// </summary>
        public static void Polyline(params Vector3[] points) {
            Poly(false, points, 0, points.Length, Color);
        }

        public static void Polyline(IList<Vector3> points) {
            Poly(false, points, 0, points.Count, Color);
        }

        public static void Polyline(IList<Vector3> points, Color32 color) {
            Poly(false, points, 0, points.Count, color);
        }
        
        public static void Polyline(IList<Vector3> points, int offset, int count) {
            Poly(false, points, offset, count, Color);
        }
        
        public static void Polyline(IList<Vector3> points, int offset, int count, Color32 color) {
            Poly(false, points, offset, count, color);
        }

        /// <summary>
        /// Draws count - 1 segments from points[offset] onward, plus a closing segment when closed.
        /// Fewer than two points draw nothing. With closed and count 2 the closing segment retraces
        /// the single edge in reverse.
        /// </summary>
        private static void Poly(bool closed, IList<Vector3> points, int offset, int count, Color32 color) {
            if (points.Count < 2 || count < 2) return;
            var previous = points[offset];
            var next = Vector3.zero;
            for (int i = 1; i < count; i++) {
                next = points[i + offset];
                Line(previous, next, color);
                previous = next;
            }
            // next holds the last visited point here, since count >= 2 guarantees the loop ran at
            // least once.
            if (closed) Line(next, points[offset], color);
        }
        
        /// <summary>
        /// Pointer form used by Pyramid for its stack-allocated corners; same rules as the list
        /// form, without the offset.
        /// </summary>
        private static unsafe void Poly(bool closed, Vector3* points, int count, Color32 color) {
            if (count < 2) return;
            var previous = *points;
            var next = Vector3.zero;
            for (int i = 1; i < count; i++) {
                next = points[i];
                Line(previous, next, color);
                previous = next;
            }
            if (closed) Line(next, *points, color);
        }
        #endregion
        
        #region Circle, arc, sphere
        public static void Sphere(Vector3 center, float radius) {
            Sphere(center, radius, Color);
        }

        /// <summary>
        /// Three great circles in the planes perpendicular to Z, Y and X, all centered on center.
        /// </summary>
        public static void Sphere(Vector3 center, float radius, Color32 color) {
            Circle(center, new Vector3(0, 0, 1), radius, color);
            Circle(center, new Vector3(0, 1, 0), radius, color);
            Circle(center, new Vector3(1, 0, 0), radius, color);
        }
        
        public static void Hemisphere(Vector3 center, Vector3 axis, float radius) {
            Hemisphere(center, axis, radius, Color);
        }

        /// <summary>
        /// Base circle around axis plus two half arcs over the top. For axis Y: direction is X (the
        /// fallback perpendicular), binormal is X cross Y = Z, the first arc turns -Z about X
        /// through +Y to +Z, and the second turns X about Z through +Y to -X, so the dome bulges
        /// toward axis.
        /// </summary>
        public static void Hemisphere(Vector3 center, Vector3 axis, float radius, Color32 color) {
            var normal = axis.normalized;
            var direction = GetArbitraryPerpendicular(normal);
            var binormal = Vector3.Cross(direction, normal);
            Circle(center, normal, radius, color);
            Arc(center, direction, -binormal, radius, Mathf.PI, color);
            Arc(center, binormal, direction, radius, Mathf.PI, color);
        }

        public static void Cylinder(Vector3 start, Vector3 end, float radius) {
            Cylinder(start, end, radius, Color);
        }

        public static void Cylinder(Vector3 start, Vector3 end, float radius, Color32 color) {
            Vector3 axis = end - start;
            Circle(start, axis, radius, color);
            Circle(end, axis, radius, color);
            var rotation = Quaternion.AngleAxis(90, axis.normalized);
            // radius times a unit perpendicular, the starting offset that the loop turns a quarter
            // step at a time.
            var point = radius * GetArbitraryPerpendicular(axis);
            for (int i = 0; i < 4; i++) {
                var line = rotation * point;
                Line(start + line, end + line, color);
                point = line;
            }
        }

        public static void Capsule(Vector3 start, Vector3 end, float radius) {
            Capsule(start, end, radius, Color);
        }

        /// <summary>
        /// Capsule whose rounded tips touch start and end: the hemisphere centers sit radius inward
        /// from each end. If the distance is under twice the radius, the centers pass each other
        /// and the straight part runs backwards.
        /// </summary>
        public static void Capsule(Vector3 start, Vector3 end, float radius, Color32 color) {
            var delta = end - start;
            var distance = delta.magnitude;
            var dir = delta / distance;
            var startCenter = start + dir * radius;
            var endCenter = end - dir * radius;
        
            var rotation = Quaternion.AngleAxis(90, dir);
            var point = radius * GetArbitraryPerpendicular(dir);
            for (int i = 0; i < 4; i++) {
                var line = rotation * point;
                Line(startCenter + line, endCenter + line, color);
                point = line;
            }
            // Caps face outward: the end cap's axis is dir and the start cap's is -dir.
            Hemisphere(endCenter, dir, radius, color);
            Hemisphere(startCenter, -dir, radius, color);
        }

        public static void Pyramid(Vector3 start, Vector3 end, int sides, float outerRadius) {
            Pyramid(start, end, sides, outerRadius, Color);
        }

        /// <summary>
        /// Wireframe pyramid whose base has sides corners on a circle of outerRadius around start,
        /// perpendicular to start-end, with the apex at end.
        /// </summary>
        public static unsafe void Pyramid(Vector3 start, Vector3 end, int sides, float outerRadius, Color32 color) {
            // Fewer than two sides returns without drawing.
            if (sides < 2) return; 
            var forward = (end - start).normalized;
            var right = GetArbitraryPerpendicular(forward);
            // Stack buffer of sides corners, released when the method returns.
            var points = stackalloc Vector3[sides];
            var v = outerRadius * right;
            for (int i = 0; i < sides; i++) {
                // Corner angles start at 45 degrees: with 4 sides they are 45, 135, 225 and 315.
                // The float cast makes the step fractional, e.g. 360 / 7f is about 51.43 for 7
                // sides.
                var angle = 45 + 360 * i / (float) sides;
                points[i] = start + Quaternion.AngleAxis(angle, forward) * v;
            }
            Poly(true, points, sides, color);
            // Each Triangle call redraws its base edge, so base edges are drawn twice: once by
            // Poly and once here.
            for (int i = 0; i < sides; i++) {
                var j = (i + 1) % sides;
                Triangle(points[i], points[j], end, color);
            }
        }

        public static void Cone(Vector3 start, Vector3 end, float radius) {
            Cone(start, end, radius, Color);
        }

        /// <summary>
        /// Base circle at start plus four slant lines to the tip at end, from rim points 90 degrees
        /// apart.
        /// </summary>
        public static void Cone(Vector3 start, Vector3 end, float radius, Color32 color) {
            Vector3 normCtoTip = (end - start).normalized;
            Vector3 right = GetArbitraryPerpendicular(normCtoTip) * radius;
            // The cross product of a unit axis and a perpendicular of length radius is another rim
            // offset of length radius, a quarter turn from right.
            Vector3 up = Vector3.Cross(normCtoTip, right);
            Circle(start, normCtoTip, radius, color);
            Line(start + right, end, color);
            Line(start - right, end, color);
            Line(start + up, end, color);
            Line(start - up, end, color);
        }

        public static void Circle(Vector3 center, Vector3 normal, float radius) {
            Circle(center, normal, radius, Color);
        }
        
        /// <summary>
        /// Full circle of sectorsPer90 * 4 screen-space segments, e.g. 8 per quarter gives 32
        /// segments of 11.25 degrees. Each point is the previous one turned by a fixed rotation,
        /// starting along GetArbitraryPerpendicular(normal).
        /// </summary>
        public static unsafe void Circle(Vector3 center, Vector3 normal, float radius, Color32 color) {
            var lineRenderer = Renderer.screenSpaceLineRenderer;
            
            int iters = Renderer.Settings.sectorsPer90 * 4;
            // normal is normalized for the rotation, so its length has no effect.
            Quaternion rot = Quaternion.AngleAxis(360.0f / iters, normal.normalized);

            Vector3 prev = radius * GetArbitraryPerpendicular(normal);
            for (int i = 0; i < iters; i++) {
                var next = rot * prev;
                var line = lineRenderer.Append();
                line->start = center + prev;
                line->end = center + next;
                line->startColor = line->endColor = color;
                line->startWidth = line->endWidth = LineWidth;
                line->matrixIndex = matrixIndex;
                prev = next;
            }
        }

        public static void Arc(Vector3 center, Vector3 normal, Vector3 from, float radius, float radians) {
            Arc(center, normal, from, radius, radians, Color);
        }

        /// <summary>
        /// Arc of radians, whose sign sets the direction, starting at from scaled to radius and
        /// turned about normal. It lies in the plane perpendicular to normal only when from is
        /// perpendicular to normal, because from is normalized, not projected.
        /// </summary>
        public static unsafe void Arc(Vector3 center, Vector3 normal, Vector3 from, float radius, float radians, Color32 color) {
            var lineRenderer = Renderer.screenSpaceLineRenderer;
            // Segment count keeps the circle's density: sectorsPer90 * 2 * |radians| / pi, rounded
            // up. With 8 per quarter, a quarter arc of pi/2 gets 8 segments; 0 radians gives 0 and
            // draws nothing.
            int iters = Mathf.CeilToInt(Renderer.Settings.sectorsPer90 * 4 * 0.5f * Mathf.Abs(radians) / Mathf.PI);
            var v = from.normalized * radius;
            Vector3 prev = v;
            for (int i = 1; i <= iters; i++) {
                // Each point is rotated from v directly by i/iters of the total angle, so rounding
                // does not build up along the arc.
                Vector3 next = Quaternion.AngleAxis(radians * i / iters * Mathf.Rad2Deg, normal) * v;
                var line = lineRenderer.Append();
                line->start = center + prev;
                line->end = center + next;
                line->startColor = line->endColor = color;
                line->startWidth = line->endWidth = LineWidth;
                line->matrixIndex = matrixIndex;
                prev = next;
            }
        }

        public static void DirectionalArc(Vector3 center, Vector3 normal, Vector3 from, float radius, float radians) {
            DirectionalArc(center, normal, from, radius, radians, Color);
        }

        /// <summary>
        /// Arc ending in an arrow head: the last part of the sweep is replaced by a head that spans
        /// at most 30 degrees and at most half the angle.
        /// </summary>
        public static unsafe void DirectionalArc(Vector3 center, Vector3 normal, Vector3 from, float radius, float radians, Color32 color) {
            var lineRenderer = Renderer.screenSpaceLineRenderer;
           
            // arrow part should be at most 30deg 
            float arrowRadians = Mathf.Sign(radians) * Mathf.Min(Mathf.PI / 6, Mathf.Abs(radians) / 2);
            // Example: radians = pi gives a 30-degree head and 150 degrees of arc; radians = pi/4
            // gives pi/8 to each. The sign follows radians, so negative sweeps split the same way.
            float arcRadians = radians - arrowRadians;
            
            // Same segment-count rule as Arc, applied to the shortened sweep.
            int iters = Mathf.CeilToInt(Renderer.Settings.sectorsPer90 * 4 * 0.5f * Mathf.Abs(arcRadians) / Mathf.PI);
            var v = from.normalized * radius;
            Vector3 prev = v;
            for (int i = 1; i <= iters; i++) {
                Vector3 next = Quaternion.AngleAxis(arcRadians * i / iters * Mathf.Rad2Deg, normal) * v;
                var line = lineRenderer.Append();
                line->start = center + prev;
                line->end = center + next;
                line->startColor = line->endColor = color;
                line->startWidth = line->endWidth = LineWidth;
                line->matrixIndex = matrixIndex;
                prev = next;
            }
            
            // endLine is where the drawn arc stops and arrowEnd where the full sweep ends; the
            // head lies along the chord between them, so its length is the chord's length, not the
            // arc length.
            var endLine = Quaternion.AngleAxis(arcRadians * Mathf.Rad2Deg, normal) * v;
            var arrowEnd = Quaternion.AngleAxis(radians * Mathf.Rad2Deg, normal) * v;
            var headLength = (arrowEnd - endLine).magnitude;
            // Width derives from the chord length like the styled Arrow overloads, including
            // pixelSizeMultiplier.
            var headWidth = headLength * Renderer.Settings.relativeHeadWidth * Renderer.Settings.pixelSizeMultiplier;
            
            // The head tip lands at center + arrowEnd, the end of the full sweep.
            ArrowHead(center + arrowEnd, (arrowEnd - endLine).normalized, headLength, headWidth, color);
        }
        
        #endregion

        #region Pivot
        /// <summary>
        /// Axis gizmo: red along right, green along up, blue along their cross product, each arrow
        /// size long. If right and up are not perpendicular, the third arrow is shorter than size,
        /// since the cross product of unit vectors has the length of the sine of their angle.
        /// </summary>
        public static void Pivot(Vector3 position, Vector3 right, Vector3 up, float size) {
            var r = right.normalized;
            var u = up.normalized;
            var f = Vector3.Cross(r, u);
            Arrow(position, position + r * size, new Color32(255, 0, 0, 255));
            Arrow(position, position + u * size, new Color32(0, 255, 0, 255));
            Arrow(position, position + f * size, new Color32(0, 64, 255, 255));
        }

        /// <summary>
        /// All three directions are given explicitly and each is normalized.
        /// </summary>
        public static void Pivot(Vector3 position, Vector3 right, Vector3 up, Vector3 forward, float size) {
            var r = right.normalized;
            var u = up.normalized;
            var f = forward.normalized;
            Arrow(position, position + r * size, new Color32(255, 0, 0, 255));
            Arrow(position, position + u * size, new Color32(0, 255, 0, 255));
            Arrow(position, position + f * size, new Color32(0, 64, 255, 255));
        }

        /// <summary>
        /// Uses the transform's world position and axes; the arrows still pass through the current
        /// Matrix like every other primitive.
        /// </summary>
        public static void Pivot(Transform transform, float size) {
            Vector3 position = transform.position;
            var r = transform.right;
            var u = transform.up;
            var f = transform.forward;
            Arrow(position, position + r * size, new Color32(255, 0, 0, 255));
            Arrow(position, position + u * size, new Color32(0, 255, 0, 255));
            Arrow(position, position + f * size, new Color32(0, 64, 255, 255));
        }
        #endregion

        #region Cube
        public static void Bounds(Bounds bounds) {
            Cube(bounds.center, bounds.size, Color);
        }
        
        public static void Bounds(Bounds bounds, Color32 color) {
            Cube(bounds.center, bounds.size, color);
        }

        public static void Cube(Vector3 center, Vector3 size) {
            Cube(center, size, Color);
        }

        /// <summary>
        /// Axis-aligned box outline in the current matrix's space: the faces at z offsets 0 and z
        /// as two quads, then the four edges joining them, 12 edges in total.
        /// </summary>
        public static void Cube(Vector3 center, Vector3 size, Color32 color) {
            Vector3 start = center - size * 0.5f;
            float x = size.x, y = size.y, z = size.z;
            Vector3 sideX = new Vector3(x, 0, 0);
            Vector3 sideY = new Vector3(0, y, 0);
            Vector3 sideZ = new Vector3(0, 0, z);
            // Face at the start's z, then the same face shifted by sideZ.
            Quad(start, sideX, sideY, color);
            Quad(start + sideZ, sideX, sideY, color);
            Line(start, start + sideZ, color);
            Line(start + sideY, start + new Vector3(0, y, z), color);
            Line(start + sideX, start + new Vector3(x, 0, z), color);
            Line(start + new Vector3(x, y, 0), start + new Vector3(x, y, z), color);
        }
        #endregion

        #region Wheel
        public static void Wheel(Vector3 center, Vector3 normal, float radius, int sectors) {
            Wheel(center, normal, radius, sectors, 0, Color);
        }
        
        public static void Wheel(Vector3 center, Vector3 normal, float radius, int sectors, Color32 color) {
            Wheel(center, normal, radius, sectors, 0, color);
        }
        
        public static void Wheel(Vector3 center, Vector3 normal, float radius, int sectors, float angle) {
            Wheel(center, normal, radius, sectors, angle, Color);
        }
        
        /// <summary>
        /// Circle plus sectors spokes from center to rim. angle is in radians and rotates all
        /// spokes; the first spoke sits angle past GetArbitraryPerpendicular(normal). With 4
        /// sectors and angle 0, spokes lie every 90 degrees.
        /// </summary>
        public static void Wheel(Vector3 center, Vector3 normal, float radius, int sectors, float angle, Color32 color) {
            Circle(center, normal, radius, color);
            var rotation = Quaternion.AngleAxis(360.0f / sectors, normal.normalized);
            var line = Quaternion.AngleAxis(Mathf.Rad2Deg * angle, normal.normalized) * 
                       GetArbitraryPerpendicular(normal) * radius;
            for (int i = 0; i < sectors; i++) {
                Line(center, center + line, color);
                line = rotation * line;
            }
        }
        #endregion

        #region Grid
        public static void Grid(Vector3 start, Vector3 sideA, Vector3 sideB, int subdivisions) {
            Grid(start, sideA, sideB, subdivisions, Color);
        }

        /// <summary>
        /// Draws subdivisions + 1 lines parallel to sideB, stepped along sideA, and as many
        /// parallel to sideA, stepped along sideB; 4 subdivisions give 5 + 5 lines, border
        /// included.
        /// </summary>
        public static void Grid(Vector3 start, Vector3 sideA, Vector3 sideB, int subdivisions, Color32 color) {
            Vector3 da = sideA / subdivisions, db = sideB / subdivisions;

            var point = start;
            for (int i = 0; i <= subdivisions; i++) {
                Line(point, point + sideB, color);
                point += da;
            }
            
            point = start;
            for (int i = 0; i <= subdivisions; i++) {
                Line(point, point + sideA, color);
                point += db;
            }
        }
        #endregion

        #region Utility
        
        /// <summary>
        /// Returns a unit vector perpendicular to v taken from the XZ plane: (z, 0, -x) has zero
        /// dot product with (x, y, z). For v = (3, 0, 4) it is (4, 0, -3) / 5 = (0.8, 0, -0.6).
        /// Shapes use it as the start direction for circles, arcs and spokes, so their orientation
        /// depends only on v's x and z.
        /// </summary>
        public static Vector3 GetArbitraryPerpendicular(Vector3 v) {
            var result = new Vector3(v.z, 0, -v.x);
            var len = result.magnitude;
            // When v is parallel to Y (x = z = 0) the candidate has no length, and (1, 0, 0),
            // which is perpendicular to Y, is returned instead; the threshold is the smallest
            // positive normal float.
            return 
                len > 1.1754944e-38f 
                ? result / len 
                : new Vector3(1.0f, 0.0f, 0.0f);
        }
        #endregion

        #region Misc
        public static void Frustum(Camera camera) {
            Frustum(camera, Color);
        }

        /// <summary>
        /// Near and far rectangles plus the four edges joining matching corners.
        /// CalculateFrustumCorners gives corners in camera space, so where they appear depends on
        /// the current Matrix.
        /// </summary>
        public static void Frustum(Camera camera, Color32 color) {
            // The full viewport rect and the Mono eye give the plain, non-stereo frustum; both
            // calls fill the corners in the same order, so index i pairs matching near and far
            // corners.
            camera.CalculateFrustumCorners(new Rect(0, 0, 1, 1), camera.nearClipPlane, Camera.MonoOrStereoscopicEye.Mono, nearCorners);
            Polygon(nearCorners, color);
            camera.CalculateFrustumCorners(new Rect(0, 0, 1, 1), camera.farClipPlane, Camera.MonoOrStereoscopicEye.Mono, farCorners);
            Polygon(farCorners, color);
            for (int i = 0; i < 4; i++) {
                Line(nearCorners[i], farCorners[i], color);
            }
        }
        #endregion

        #region Solid

#region Triangle
        public static void SolidTriangle(Vector3 a, Vector3 b, Vector3 c) {
            SolidTriangle(a, b, c, Color);
        }

        /// <summary>
        /// Picks the double- or single-sided buffer from DoubleSidedGeometry at call time; the
        /// vertices go in as a, b, c.
        /// </summary>
        public static void SolidTriangle(Vector3 a, Vector3 b, Vector3 c, Color32 color) {
            if (DoubleSidedGeometry) {
                DoubleSidedSolidTriangle(a, b, c, color);
            }
            else {
                SingleSidedSolidTriangle(a, b, c, color);
            }
        }
        
        public static void SolidTriangle(Vector3 a, Vector3 b, Vector3 c, Color32 colorA, Color32 colorB, Color32 colorC) {
            if (DoubleSidedGeometry) {
                DoubleSidedSolidTriangle(a, b, c, colorA, colorB, colorC);
            }
            else {
                SingleSidedSolidTriangle(a, b, c, colorA, colorB, colorC);
            }
        }
#endregion
#region Quad
        public static void SolidQuad(Vector3 start, Vector3 sideA, Vector3 sideB) {
            SolidQuad(start, sideA, sideB, Color);
        }

        /// <summary>
        /// Filled parallelogram as two triangles sharing the diagonal from start + sideA to start +
        /// sideB: (start, a, b) and (b, a, c) in the quad helpers' order.
        /// </summary>
        public static void SolidQuad(Vector3 start, Vector3 sideA, Vector3 sideB, Color32 color) {
            Vector3 a = start + sideA;
            Vector3 b = start + sideB;
            Vector3 c = b + sideA;
            if (DoubleSidedGeometry) {
                DoubleSidedSolidQuad(start, a, b, c, color);
            }
            else {
                SingleSidedSolidQuad(start, a, b, c, color);
            }
        }

        public static void SolidQuad(Vector3 start, Vector3 sideA, Vector3 sideB, 
            Color32 startColor, Color32 colorA, Color32 colorB, Color32 endColor) {
            Vector3 a = start + sideA;
            Vector3 b = start + sideB;
            Vector3 c = b + sideA;
            if (DoubleSidedGeometry) {
                DoubleSidedSolidQuad(start, a, b, c, startColor, colorA, colorB, endColor);
            }
            else {
                SingleSidedSolidQuad(start, a, b, c, startColor, colorA, colorB, endColor);
            }
        }
#endregion

#region Circle, sphere, arc

        public static void SolidCircle(Vector3 center, Vector3 normal, float radius) {
            SolidCircle(center, normal, radius, Color);
        }

        /// <summary>
        /// Triangle fan of sectorsPer90 * 4 slices from center, laid out like Circle and following
        /// DoubleSidedGeometry through SolidTriangle.
        /// </summary>
        public static void SolidCircle(Vector3 center, Vector3 normal, float radius, Color32 color) {
            int iters = Renderer.Settings.sectorsPer90 * 4;
            Vector3 right = GetArbitraryPerpendicular(normal);
            Quaternion rot = Quaternion.AngleAxis(360.0f / iters, normal.normalized);

            Vector3 prev = radius * right;
            for (int i = 0; i < iters; i++) {
                Vector3 next = rot * prev;
                SolidTriangle(center, center + prev, center + next, color);
                prev = next;
            }
        }

        public static void SolidArc(Vector3 center, Vector3 normal, Vector3 from, float radius, float radians) {
            SolidArc(center, normal, from, radius, radians, Color);
        }

        /// <summary>
        /// Fan version of Arc with the same segment count and starting direction rules.
        /// </summary>
        public static void SolidArc(Vector3 center, Vector3 normal, Vector3 from, float radius, float radians, Color32 color) {
            int iters = Mathf.CeilToInt(Renderer.Settings.sectorsPer90 * 4 * 0.5f * Mathf.Abs(radians) / Mathf.PI);
            var v = from.normalized * radius;
            Vector3 prev = v;
            for (int i = 1; i <= iters; i++) {
                Vector3 next = Quaternion.AngleAxis(radians * i / iters * Mathf.Rad2Deg, normal) * v;
                SolidTriangle(center, center + prev, center + next, color);
                prev = next;
            }
        }
#endregion

#region Cube

        public static void SolidCube(Vector3 center, Vector3 size) {
            SolidCube(center, size, Color);
        }

        /// <summary>
        /// Six faces of two triangles each, always sent to the single-sided buffer whatever
        /// DoubleSidedGeometry says. The corner order differs per face and sets each triangle's
        /// winding, so keep it when editing.
        /// </summary>
        public static void SolidCube(Vector3 center, Vector3 size, Color32 color) { 
            Vector3 start = center - size * 0.5f;
            float x = size.x, y = size.y, z = size.z;
            SingleSidedSolidQuad(start + new Vector3(0, 0, 0), start + new Vector3(0, y, 0), start + new Vector3(x, 0, 0), start + new Vector3(x, y, 0), color);
            SingleSidedSolidQuad(start + new Vector3(0, 0, z), start + new Vector3(x, 0, z), start + new Vector3(0, y, z), start + new Vector3(x, y, z), color);
        
            SingleSidedSolidQuad(start + new Vector3(0, 0, 0), start + new Vector3(x, 0, 0), start + new Vector3(0, 0, z), start + new Vector3(x, 0, z), color);
            SingleSidedSolidQuad(start + new Vector3(0, y, 0), start + new Vector3(0, y, z), start + new Vector3(x, y, 0), start + new Vector3(x, y, z), color);
        
            SingleSidedSolidQuad(start + new Vector3(0, 0, z), start + new Vector3(0, y, z), start + new Vector3(0, 0, 0), start + new Vector3(0, y, 0), color);
            SingleSidedSolidQuad(start + new Vector3(x, y, 0), start + new Vector3(x, y, z), start + new Vector3(x, 0, 0), start + new Vector3(x, 0, z), color);
        }

        public static void SolidSphere(Vector3 center, float radius) {
            SolidSphere(center, radius, Color);
        }

        /// <summary>
        /// Scales the settings' sphere mesh by the diameter on every axis, so a mesh of radius 0.5
        /// comes out with the given radius; drawn through SolidMesh, hence single-sided.
        /// </summary>
        public static void SolidSphere(Vector3 center, float radius, Color32 color) {
            // Throws a plain Exception when no sphere mesh is configured, before anything is
            // drawn.
            if (Renderer.Settings.SphereMesh == null) throw new Exception("Sphere Mesh is not specified in Quick Draw settings.");
            Vector3 scale;
            scale.x = radius * 2;
            scale.y = radius * 2;
            scale.z = radius * 2;
            SolidMesh(Renderer.Settings.SphereMesh, center, Quaternion.identity, scale, color);
        }
#endregion 
#endregion

#region Solid implementation
        /// <summary>
        /// These helpers append a, b, c (and for quads also c, b, d) with the current matrixIndex;
        /// they differ only in the target buffer and in whether colors are per vertex.
        /// </summary>
        private static void SingleSidedSolidTriangle(Vector3 a, Vector3 b, Vector3 c, Color32 color) {
            var renderer = Renderer.singleSidedTriangleRenderer;
            renderer.Append(new Vertex(a, color, matrixIndex));
            renderer.Append(new Vertex(b, color, matrixIndex));
            renderer.Append(new Vertex(c, color, matrixIndex));
        }

        private static void DoubleSidedSolidTriangle(Vector3 a, Vector3 b, Vector3 c, Color32 color) {
            var renderer = Renderer.doubleSidedTriangleRenderer;
            renderer.Append(new Vertex(a, color, matrixIndex));
            renderer.Append(new Vertex(b, color, matrixIndex));
            renderer.Append(new Vertex(c, color, matrixIndex));
        }
        
        private static void SingleSidedSolidTriangle(Vector3 a, Vector3 b, Vector3 c, 
            Color32 colorA, Color32 colorB, Color32 colorC) {
            var renderer = Renderer.singleSidedTriangleRenderer;
            renderer.Append(new Vertex(a, colorA, matrixIndex));
            renderer.Append(new Vertex(b, colorB, matrixIndex));
            renderer.Append(new Vertex(c, colorC, matrixIndex));
        }

        private static void DoubleSidedSolidTriangle(Vector3 a, Vector3 b, Vector3 c,
            Color32 colorA, Color32 colorB, Color32 colorC) {
            var renderer = Renderer.doubleSidedTriangleRenderer;
            renderer.Append(new Vertex(a, colorA, matrixIndex));
            renderer.Append(new Vertex(b, colorB, matrixIndex));
            renderer.Append(new Vertex(c, colorC, matrixIndex));
        }

        /// <summary>
        /// Quad a, b, c, d is split along the b-c diagonal into (a, b, c) and (c, b, d), so d must
        /// be the corner opposite a.
        /// </summary>
        private static void SingleSidedSolidQuad(Vector3 a, Vector3 b, Vector3 c, Vector3 d, Color32 color) {
            var renderer = Renderer.singleSidedTriangleRenderer;
            renderer.Append(new Vertex(a, color, matrixIndex));
            renderer.Append(new Vertex(b, color, matrixIndex));
            renderer.Append(new Vertex(c, color, matrixIndex));
            renderer.Append(new Vertex(c, color, matrixIndex));
            renderer.Append(new Vertex(b, color, matrixIndex));
            renderer.Append(new Vertex(d, color, matrixIndex));
        }

        private static void DoubleSidedSolidQuad(Vector3 a, Vector3 b, Vector3 c, Vector3 d, Color32 color) {
            var renderer = Renderer.doubleSidedTriangleRenderer;
            renderer.Append(new Vertex(a, color, matrixIndex));
            renderer.Append(new Vertex(b, color, matrixIndex));
            renderer.Append(new Vertex(c, color, matrixIndex));
            renderer.Append(new Vertex(c, color, matrixIndex));
            renderer.Append(new Vertex(b, color, matrixIndex));
            renderer.Append(new Vertex(d, color, matrixIndex));
        }

        private static void SingleSidedSolidQuad(Vector3 a, Vector3 b, Vector3 c, Vector3 d,
            Color32 colorA, Color32 colorB, Color32 colorC, Color32 colorD) {
            var renderer = Renderer.singleSidedTriangleRenderer;
            renderer.Append(new Vertex(a, colorA, matrixIndex));
            renderer.Append(new Vertex(b, colorB, matrixIndex));
            renderer.Append(new Vertex(c, colorC, matrixIndex));
            renderer.Append(new Vertex(c, colorC, matrixIndex));
            renderer.Append(new Vertex(b, colorB, matrixIndex));
            renderer.Append(new Vertex(d, colorD, matrixIndex));
        }

        private static void DoubleSidedSolidQuad(Vector3 a, Vector3 b, Vector3 c, Vector3 d,
            Color32 colorA, Color32 colorB, Color32 colorC, Color32 colorD) {
            var renderer = Renderer.doubleSidedTriangleRenderer;
            renderer.Append(new Vertex(a, colorA, matrixIndex));
            renderer.Append(new Vertex(b, colorB, matrixIndex));
            renderer.Append(new Vertex(c, colorC, matrixIndex));
            renderer.Append(new Vertex(c, colorC, matrixIndex));
            renderer.Append(new Vertex(b, colorB, matrixIndex));
            renderer.Append(new Vertex(d, colorD, matrixIndex));
        }
#endregion
        #region Text3D
        /// <summary>
        /// Text overloads default to TextHeight3D and the current Color.
        /// </summary>
        public static void Text3D(string text, Vector3 center) {
            Text3D(text, center, TextHeight3D, Color);
        }
        
        public static void Text3D(string text, Vector3 center, Color32 color) {
            Text3D(text, center, TextHeight3D, color);
        }

        public static void Text3D(int number, Vector3 center) {
            Text3D(number, center, TextHeight3D, Color);
        }

        public static void Text3D(int number, Vector3 center, Color32 color) {
            Text3D(number, center, TextHeight3D, color);
        }
        
        public static void Text3D(string text, Vector3 center, float height) {
            Text3D(text, center, height, Color);
        }

        /// <summary>
        /// One character record per char, centered on center: offsets step by one and are symmetric
        /// about zero, e.g. abc gets -1, 0, 1 and ab gets -0.5, 0.5. An empty string draws nothing,
        /// and a surrogate pair becomes two records.
        /// </summary>
        public static void Text3D(string text, Vector3 center, float height, Color32 color) {
            for (int i = 0; i < text.Length; i++) {
                var offset = (i - text.Length * 0.5f + 0.5f);
                Renderer.textRenderer.Append(new Character(center, offset, color, height, text[i], matrixIndex));
            }
        }
        
        public static void Text3D(int number, Vector3 center, float height) {
            Text3D(number, center, height, Color);
        }

        /// <summary>
        /// Draws an integer without building a string, using the same centered offsets as the
        /// string form.
        /// </summary>
        public static void Text3D(int number, Vector3 center, float height, Color32 color) {
            // Digit count from log10: 123 gives floor(2.09) + 1 = 3; 0 is special-cased because
            // log10(0) is negative infinity. Math.Abs throws OverflowException for int.MinValue.
            int digitsCount = number == 0 ? 1 : (int) Math.Log10(Math.Abs(number)) + 1;
            if (number >= 0) {
                // Digits come out least significant first, so the loop walks positions from right
                // to left: 123 puts 3 at offset 1, 2 at 0 and 1 at -1.
                for (int i = digitsCount - 1; i >= 0; i--) {
                    var offset = i - digitsCount * 0.5f + 0.5f;
                    int digit = number % 10;
                    Renderer.textRenderer.Append(new Character(center, offset, color, height, (char) ('0' + digit), matrixIndex));
                    number /= 10;
                }
            }
            else {
                // The minus sign takes one extra slot, so offsets below are centered over
                // digitsCount + 1 characters.
                number = -number;
                // For -45: three slots, so the minus goes at -3 / 2 + 0.5 = -1, then 4 at 0 and 5
                // at 1.
                Renderer.textRenderer.Append(new Character(center, -(digitsCount + 1) / 2f + 0.5f, color, height, '-', matrixIndex));
                for (int i = digitsCount - 1; i >= 0; i--) {
                    // Digits sit one slot right of where the positive case would put them, leaving
                    // the first slot for the minus sign.
                    var offset = 1 + i - (digitsCount + 1) * 0.5f + 0.5f;
                    int digit = number % 10;
                    Renderer.textRenderer.Append(new Character(center, offset, color, height, (char) ('0' + digit), matrixIndex));
                    number /= 10;
                }
            }
        }
        #endregion
    }
}
