/*
 * Draws triangles, quads and lines whose colors, and for one line the width, blend between
 * per-vertex values. Everything is in the object's local space above a small reference grid. The
 * shapes reuse the same three points a, b and c. Each one after the first is moved by its own Push
 * scope, which lays them out in a 2×2 block plus a row of lines underneath.
 */
using QuickDraw;
using UnityEngine;

namespace QuickDraw.Samples
{
    /// <summary>
    /// Demo that shows how to draw different primitives using per-vertex colors.
    /// </summary>
    [ExecuteAlways]
    internal class GradientsDemo : DemoBase
    {
        /// <summary>Colors of triangles/quadrilaterals, from corners A, B, C and D.</summary>
        [Header("Colors")]
        public Color    colorA = Color.cyan;
        public Color    colorB = Color.yellow;
        public Color    colorC = Color.green;
        /// <summary>
        /// The fourth color only feeds the quad calls; the triangles use A to C.
        /// </summary>
        public Color    colorD = Color.red;
        
        /// <summary>Line widths.</summary>
        [Header("Lines")]
        public float    lineWidthA = 2f;
        /// <summary>
        /// The width of the first line at point a is lineWidthA and at point b it is lineWidthB.
        /// </summary>
        public float    lineWidthB = 10f;
        
        void Update()
        {
            if (Application.isPlaying)
                ControlCamera();

            QDraw.Matrix = transform.localToWorldMatrix;
            // Turned on before any solid shape is drawn, and left on for all of them.
            QDraw.DoubleSidedGeometry = true;
            // A 2×2 reference grid lying 0.25 under the shapes.
            QDraw.Grid(
                new Vector3(-1f, -0.25f, -1f),
                new Vector3(2f, 0f, 0f),
                new Vector3(0f, 0f, 2f),
                4, Color.grey);

            // Shifts the whole block left by one unit so it sits around the object's origin.
            QDraw.Matrix *= Matrix4x4.Translate(new Vector3(-1f, 0f, 0f));

            Vector3 a = new Vector3(0f, 0f, 0f);
            Vector3 b = new Vector3(1f, 0f, 0f);
            Vector3 c = new Vector3(0.1f, 1f, 0f);

            // Set outside any Push scope, so the wireframe quad and the shapes that follow start
            // from this width.
            QDraw.LineWidth = lineWidthA;
            QDraw.Quad(a, b, c, colorA, colorB, colorC, colorD);

            using (QDraw.Context context = QDraw.Push())
            {
                // A 1.1 offset leaves a 0.1 gap between neighbours, because a and b are 1 unit
                // apart.
                QDraw.Matrix *= Matrix4x4.Translate(new Vector3(1.1f, 0f, 0f));
                QDraw.SolidQuad(a, b, c, colorA, colorB, colorC, colorD);
            }

            using (QDraw.Context context = QDraw.Push())
            {
                QDraw.Matrix *= Matrix4x4.Translate(new Vector3(0f, 1.1f, 0f));
                QDraw.Triangle(a, b, c, colorA, colorB, colorC);
            }

            using (QDraw.Context context = QDraw.Push()) { 
                QDraw.Matrix *= Matrix4x4.Translate(new Vector3(1.1f, 1.1f, 0f));
                QDraw.SolidTriangle(a, b, c, colorA, colorB, colorC);
            }

            using (QDraw.Context context = QDraw.Push())
            {
                // The lines sit 0.1 under the quads, one under each column.
                QDraw.Matrix *= Matrix4x4.Translate(new Vector3(0f, -0.1f, 0f));
                QDraw.Line(a, b, colorA, colorB);
            }

            using (QDraw.Context context = QDraw.Push())
            {
                QDraw.Matrix *= Matrix4x4.Translate(new Vector3(1.1f, -0.1f, 0f));
                QDraw.Line(a, b, lineWidthA, lineWidthB, colorA, colorB);
            }
        }
    }
}
