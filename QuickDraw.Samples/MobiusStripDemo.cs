/*
 * Draws an animated Möbius strip as a grid of translucent coloured quads with outlined edges.
 * Update sets the drawing state and then visits every sector and segment. DrawQuad samples four
 * corners through GetPosition, which maps grid indices onto the surface and colours each point by
 * its height. Time shifts the angle, so in play mode the colours slide around the strip, while the
 * editor shows a static frame.
 */
using UnityEngine;

namespace QuickDraw.Samples
{
    [ExecuteAlways]
    class MobiusStripDemo : DemoBase
    {
        [Header("Möbius Strip")]
        [Range(5, 500)]
        public int sectors = 100;

        [Range(2, 200)]
        public int segments = 20;

        [Range(0, 1)]
        public float speed = 0.1f;

        [Header("Visuals")]
        [Range(0, 0.01f)]
        public float lineWidth3D = 0.003f;

        [Range(0, 1)]
        public float opacity = 0.2f;

        public bool doubleSided;

        float time;

        public float Sectors
        {
            get => sectors;
            // The float is truncated to an int, so 99.7 sectors becomes 99.
            set => sectors = (int) value;
        }

        public float Segments
        {
            get => segments;
            set => segments = (int) value;
        }

        public float Speed
        {
            get => speed;
            set => speed = value;
        }

        public float LineWidth3D
        {
            get => lineWidth3D;
            set => lineWidth3D = value;
        }

        public float Opacity
        {
            get => opacity;
            set => opacity = value;
        }

        public bool DoubleSided
        {
            get => doubleSided;
            set => doubleSided = value;
        }

        void Update()
        {
            if (Application.isPlaying)
            {
                ControlCamera();
                // Time only advances while playing; a speed of 0.1 adds a tenth of a radian per
                // second to the strip angle.
                time += Time.deltaTime * speed;
            }

            // Set draw settings
            QDraw.Matrix = transform.localToWorldMatrix;
            QDraw.LineWidth3D = lineWidth3D;
            QDraw.DoubleSidedGeometry = doubleSided;

            // Draw every quad of the strip
            for (int sector = 0; sector < sectors; sector++)
            {
                // The defaults of 100 × 20 give 2000 quads, each drawn as two triangles and four
                // lines.
                for (int segment = 0; segment < segments; segment++)
                    DrawQuad(sector, segment);
            }
        }

        void DrawQuad(int s, int t)
        {
            (Vector3 p0, Color c0) = GetPosition(s, t);
            (Vector3 p1, Color c1) = GetPosition(s + 1, t);
            (Vector3 p2, Color c2) = GetPosition(s + 1, t + 1);
            (Vector3 p3, Color c3) = GetPosition(s, t + 1);

            // Draw transparent surface
            QDraw.SolidTriangle(p0, p1, p2, ChangeAlpha(c0, opacity), ChangeAlpha(c1, opacity), ChangeAlpha(c2, opacity));
            QDraw.SolidTriangle(p0, p2, p3, ChangeAlpha(c0, opacity), ChangeAlpha(c2, opacity), ChangeAlpha(c3, opacity));

            // Draw edges
            QDraw.Line3D(p0, p1, c0, c1);
            QDraw.Line3D(p1, p2, c1, c2);
            QDraw.Line3D(p2, p3, c2, c3);
            QDraw.Line3D(p3, p0, c3, c0);
        }

        (Vector3 position, Color color) GetPosition(float s, float t)
        {
            // Map indices to the strip parameters
            s = s * 2 / sectors * Mathf.PI + time;
            // Index 0 maps to -1 and index segments maps to 1, so t spans the full width. The
            // angle spans 2π across sectors, so DrawQuad's s + 1 on the last sector closes the
            // loop.
            t = t * 2 / segments - 1;

            // Because cos(s/2) flips sign over one turn, the t = -1 edge arrives at the t = 1 side
            // after 2π, which gives the half twist. At s = 0 and t = -1 the point is (0.5, 0, 0).
            float x = (1 + t / 2 * Mathf.Cos(s / 2)) * Mathf.Cos(s);
            float y = (1 + t / 2 * Mathf.Cos(s / 2)) * Mathf.Sin(s);
            float z = t / 2 * Mathf.Sin(s / 2);

            // z stays within -0.5..0.5, so the hue covers the full 0..1 range.
            Color color = Color.HSVToRGB(z + 0.5f, 1, 1);
            return (new Vector3(x, y, z), color);
        }

        Color ChangeAlpha(Color color, float alpha) => new Color(color.r, color.g, color.b, alpha);
    }
}
