/*
 * Draws a demo scene through the static QDraw API every frame, in edit mode too: a text label, a
 * square grid in the XZ plane and a spiral that winds outward from minRadius to maxRadius. Update
 * samples CalculatePosition at steps evenly spaced parameters and joins each sample both to the
 * next one and to the sample one turn earlier, which ties neighbouring rings together. In play
 * mode the camera is driven through ControlCamera and the spiral's vertical sine wave scrolls with
 * time.
 */
using UnityEngine;

namespace QuickDraw.Samples
{
    [ExecuteAlways]
    class HelloWorldDemo : DemoBase
    {
        [Header("Text")]
        public string text = "Quick Draw";
        [Range(0.1f, 1.0f)]
        public float textHeight = 0.1f;
        public Color textColor = Color.yellow;

        [Header("Shape")]
        [Range(0.0f, 10.0f)]
        public float minRadius = 0.5f;
        [Range(0.0f, 10.0f)]
        public float maxRadius = 3.0f;
        [Range(10, 10000)]
        public int steps = 2500;
        [Range(1.0f, 50.0f)]
        public float turns = 20.0f;
        [Space]
        public Color innerColor = Color.cyan;
        public Color outerColor = Color.green;
        [Range(0.0f, 5.0f)]
        public float lineWidth = 1.0f;
        [Range(0.0f, 10.0f)]
        public float pointSize = 6.0f;
        [Range(0.0f, 0.01f)]
        public float lineWidth3D = 0.005f;
        [Range(0.0f, 0.05f)]
        public float pointSize3D = 0.02f;

        [Header("Grid")]
        public Color gridColor = Color.grey;
        [Range(1, 32)]
        public int subdivisions = 15;

        [Header("Wave")]
        [Range(0.0f, 5.0f)]
        public float speed = 2.0f;
        [Range(0.0f, 2000.0f)]
        public float waveFrequency = 995.0f;
        [Range(0.0f, 0.2f)]
        public float waveAmplitude = 0.05f;

        public bool use3D = false;
        public float LineWidth { get => lineWidth; set => lineWidth = value; }
        public float LineWidth3D { get => lineWidth3D; set => lineWidth3D = value; }
        public float PointSize { get => pointSize; set => pointSize = value; }
        public float PointSize3D { get => pointSize3D; set => pointSize3D = value; }
        public bool Use3D { get => use3D; set => use3D = value; }
        public float Turns { get => turns; set => turns = value; }
        public float Speed { get => speed; set => speed = value; }
        public float Frequency { get => waveFrequency; set => waveFrequency = value; }
        public float Amplitude { get => waveAmplitude; set => waveAmplitude = value; }

        void Update()
        {
            // QDraw settings are static properties, so this setting and the widths below are
            // assigned again each frame before drawing.
            QDraw.VisibleThroughObstacles = false;

            if (Application.isPlaying)
                ControlCamera();

            QDraw.Matrix = transform.localToWorldMatrix;
            QDraw.Text3D(text, Vector3.zero, textHeight, textColor);

            // The grid is a square of side 2 * maxRadius centred on the local origin, so it covers
            // the widest ring of the spiral.
            var gridLowerLeft = new Vector3(-maxRadius, 0, -maxRadius);
            var rowVector = new Vector3(maxRadius * 2, 0, 0);
            var columnVector = new Vector3(0, 0, maxRadius * 2);
            QDraw.Grid(gridLowerLeft, rowVector, columnVector, subdivisions, gridColor);

            QDraw.LineWidth3D = lineWidth3D;
            QDraw.PointSize3D = pointSize3D;
            QDraw.LineWidth = lineWidth;
            QDraw.PointSize = pointSize;

            for (int i = 0; i < steps; i++)
            {
                // t runs from 0 up to (steps - 1) / steps; the endpoint t = 1 is drawn separately
                // after the loop.
                var t = (float)i / steps;
                Vector3 pos = CalculatePosition(t);
                var nextPos = CalculatePosition((i + 1.0f) / steps);
                // steps / turns is the number of samples per turn (2500 / 20 = 125 by default), so
                // this is the point one full turn back, on the next ring inward. For the first 125
                // samples the parameter is negative; Mathf.Lerp clamps the radius to minRadius
                // there while the angle keeps turning.
                var chasingPos = CalculatePosition((i - steps / turns) / steps);

                // Colour goes from innerColor at the centre to outerColor at the rim.
                QDraw.Color = Color.Lerp(innerColor, outerColor, t);
                if (use3D)
                {
                    QDraw.Point3D(pos);
                    QDraw.Line3D(pos, nextPos);
                    QDraw.Line3D(chasingPos, nextPos);
                }
                else
                {
                    QDraw.Point(pos);
                    QDraw.Line(pos, nextPos);
                    QDraw.Line(chasingPos, nextPos);
                }
            }

            if (use3D)
                QDraw.Point3D(CalculatePosition(1), outerColor);
            else
                QDraw.Point(CalculatePosition(1), outerColor);
        }

        Vector3 CalculatePosition(float t)
        {
            // Outside play mode time stays at 0, so the wave is frozen while editing.
            var time = Application.isPlaying ? Time.time : 0;

            var angle = t * turns * Mathf.PI * 2;
            var x = Mathf.Cos(angle);
            var z = Mathf.Sin(angle);

            // y is multiplied by radius twice, once here and once in the return, so wave height
            // grows with the square of the radius: waveAmplitude 0.05 at radius 3 gives up to 0.05
            // * 3 * 3 = 0.45.
            var radius = Mathf.Lerp(minRadius, maxRadius, t);
            var y = waveAmplitude * radius * Mathf.Sin(t * waveFrequency + time * speed);

            var localPos = new Vector3(x, y, z);
            return radius * localPos;
        }
    }
}
