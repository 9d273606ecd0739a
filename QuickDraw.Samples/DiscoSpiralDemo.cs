/*
 * Captures the system audio output as a frequency spectrum and draws it each frame as a spiral of
 * coloured quad columns, plus two spinning bursts of rays. OnEnable starts a loopback capture
 * whose callback replaces spectrumData with a new array of values scaled by 4. Update smooths the
 * spectrum's mean into averageLevel, which drives the spiral's rotation and scale. OnDisable stops
 * the capture that OnEnable started.
 */
using System;
using System.Linq;

using UnityEngine;
using Random = UnityEngine.Random;

namespace QuickDraw.Samples
{
    [ExecuteAlways]
    class DiscoSpiralDemo : DemoBase
    {
        [Header("Spiral")]
        public int rows = 200;
        public int columns = 200;
        public float quadWidth = 0.05f;
        public float quadHeight = 0.05f;
        public bool alternativeStyle = false;

        [Header("Rays")]
        public Color rayColor = new Color(0.06f, 0.05f, 0.08f, 0.30f);

        /// <summary>
        /// Random unit directions, picked once in OnEnable and shared by both ray bursts.
        /// </summary>
        private readonly Vector3[] rays = new Vector3[100];

        private WasapiAudio.WasapiAudio wasapiAudio;
        private float[] spectrumData;
        private float averageLevel, velocity;

        public bool AlternativeStyle
        {
            get
            {
                return alternativeStyle;
            }

            set
            {
                alternativeStyle = value;
            }
        }

        public void OnEnable()
        {
            for (int i = 0; i < rays.Length; i++)
            {
                rays[i] = Random.onUnitSphere;
            }

            // Sized to columns before the first callback arrives, so Update and DrawColumn have an
            // array to read from the first frame.
            spectrumData = new float[columns];
            wasapiAudio = new WasapiAudio.WasapiAudio(WasapiAudio.WasapiCaptureType.Loopback, columns, WasapiAudio.Core.ScalingStrategy.Linear, 100, 20000, null, data => spectrumData = data.Select(value => value * 4).ToArray());
            wasapiAudio.StartListen();
        }

        public void OnDisable()
        {
            wasapiAudio.StopListen();
        }

        void Update()
        {
            QDraw.Matrix = transform.localToWorldMatrix;

            // A smoothing time of 0.1 s keeps the spiral from jumping with every spectrum update;
            // velocity carries SmoothDamp's state between frames.
            averageLevel = Mathf.SmoothDamp(averageLevel, spectrumData.Sum() / spectrumData.Length, ref velocity, 0.1f);

            DrawAll();
        }

        private void DrawAll()
        {
            DrawSpectrum();
            DrawDiscoBalls();
        }

        private void DrawSpectrum()
        {
            for (int c = 0; c < columns; c++)
            {
                // Runs from 0 to 1 across the columns. With 200 columns, column 100 gives about
                // 0.503, which turns it about 726 degrees and starts it 2 units up. Later columns
                // therefore sit farther out, and the columns wind into a spiral.
                float angle = c / (columns - 1f);
                using (var ctx = QDraw.Push())
                {
                    QDraw.Matrix *= Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0, 0, angle * 1444 - averageLevel * 100 + Time.time * 10), Vector3.one * (0.6f + averageLevel * 4));
                    DrawColumn(c, new Vector3(0, angle * 4, 0));
                }
            }
        }

        private void DrawColumn(int index, Vector3 start)
        {
            // A band value of 0.25 with 200 rows draws 50 quads, so each column's length follows
            // its band's loudness.
            int count = (int) (spectrumData[index] * rows);
            for (int r = 0; r < count; r++)
            {
                float relativeRow = r / (rows - 1f);

                float hue;
                if (alternativeStyle)
                {
                    hue = Mathf.Repeat((1 - spectrumData[index] - relativeRow) + Time.time * 0.05f - (index + Time.time) * 0.005f, 1);
                }
                else
                {
                    hue = Mathf.Repeat((1 - relativeRow * 4) + Time.time * 0.05f - (index + Time.time) * 0.005f, 1);
                }
                Color color = Color.HSVToRGB(hue, 1, 1);

                Vector3 position = start + r * quadHeight * Vector3.up;

                // Lerp clamps its factor, so quads grow from half size to 1.5 times size over the
                // first tenth of the rows and then stay at 1.5. The 0.75 on height leaves gaps
                // between rows.
                float width = quadWidth * Mathf.Lerp(0.5f, 1.5f, relativeRow * 10);
                float height = quadHeight * 0.75f * Mathf.Lerp(0.5f, 1.5f, relativeRow * 10);

                QDraw.SolidQuad(position, new Vector3(width, 0, 0), new Vector3(0, height, 0), color);
            }
        }

        private void DrawDiscoBalls()
        {
            void DrawRays()
            {
                for (int i = 0; i < rays.Length; i++)
                {
                    var start = rays[i] * 0.5f;
                    var end = rays[i] * 10f;
                    // Each ray runs from 0.5 to 10 units along its direction and fades from
                    // rayColor to transparent.
                    QDraw.Line3D(start, end, 0, 0.1f, rayColor, Color.clear);
                }
            }

            using (QDraw.Push())
            {
                var rotation = Quaternion.Euler(0, Time.time * 10, 0);

                // The matrix is assigned, not multiplied, so the bursts sit at fixed points
                // regardless of this object's transform; Push restores the previous state
                // afterwards.
                QDraw.Matrix = Matrix4x4.TRS(new Vector3(-3, 3, 0), rotation, Vector3.one);
                DrawRays();

                QDraw.Matrix = Matrix4x4.TRS(new Vector3(3, 3, 0), rotation, Vector3.one);
                DrawRays();
            }
        }
    }
}
