/*
 * Integrates the Lorenz system with fixed-step Euler steps from a fixed start point and redraws
 * the whole curve every frame as coloured 3D line segments. In play mode curveLength grows each
 * frame, so the curve lengthens. The drawing is shifted so that the centre of its bounding box,
 * tracked smoothly through currentCenter, stays at the object's origin.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuickDraw.Samples
{
    [ExecuteAlways]
    class LorenzAttractorDemo : DemoBase
    {
        [Header("Shape")]
        [Range(0.0001f, 0.01f)]
        public float step = 0.005f;
        [Range(1, 20)]
        public float a = 10;
        [Range(10, 100)]
        public float b = 28;
        [Range(0, 20)]
        public float c = 8.0f / 3;

        [Range(0, 1000)]
        public float curveLength = 0;
        [Header("Visuals")]
        [Range(0, 0.3f)]
        public float lineWidth3D = 0.1f;
        public Slider curveLengthSlider;

        public float CurveLength { get => curveLength; set => curveLength = value; }
        public float LineWidth3D { get => lineWidth3D; set => lineWidth3D = value; }
        public float A { get => a; set => a = value; }
        public float B { get => b; set => b = value; }
        public float C { get => c; set => c = value; }

        Bounds bounds;

        Vector3 currentCenter = new Vector3(0.2f, 0.1f, 24);
        Vector3 centerVelocity = Vector3.zero;
        void Update()
        {
            if (Application.isPlaying)
            {
                ControlCamera();
                // The number of segments drawn is curveLength / step, so this adds 100 segments
                // per second whatever step is: with step 0.005, 0.5 per second / 0.005 = 100.
                curveLength += step * Time.deltaTime * 100.0f;
                curveLengthSlider.value = curveLength;

                // bounds comes from the previous frame's draw, so the view follows one frame
                // behind, and SmoothDamp eases it over about half a second.
                currentCenter = Vector3.SmoothDamp(currentCenter, bounds.center, ref centerVelocity, 0.5f);
            }

            QDraw.Matrix = transform.localToWorldMatrix;
            QDraw.Matrix *= Matrix4x4.Translate(-currentCenter);
            QDraw.LineWidth3D = lineWidth3D;
            DrawLorenzAttractor();
        }

        Bounds DrawLorenzAttractor()
        {
            var pos = new Vector3(0.1f, 0, 0);
            var prevColor = Color.clear;
            bounds = new Bounds(pos, Vector3.zero);

            var remainingLength = curveLength;
            while (remainingLength > 0)
            {
                Vector3 next;
                // Euler step of dx = a(y - x), dy = x(b - z) - y, dz = xy - cz.
                next.x = pos.x + step * a * (pos.y - pos.x);
                next.y = pos.y + step * (pos.x * (b - pos.z) - pos.y);
                next.z = pos.z + step * (pos.x * pos.y - c * pos.z);

                // Hue comes from the squared distance to the view centre and wraps every 1250
                // squared units; for example, distance 25 gives 625 * 0.0008 = 0.5. The first
                // segment starts from Color.clear, so it fades in.
                var color = Color.HSVToRGB(Mathf.Repeat((next - currentCenter).sqrMagnitude * 0.0008f, 1.0f), 1.0f, 1.0f);
                QDraw.Line3D(pos, next, prevColor, color);

                bounds.Encapsulate(next);
                pos = next;
                prevColor = color;
                remainingLength -= step;
            }
            QDraw.Point3D(pos, lineWidth3D * 5.0f, prevColor);

            return bounds;
        }
    }
}
