/*
 * Turns a mesh's triangle edges into short line segments and draws them each frame, displaced by
 * animated 3D noise and coloured by how far each point moved. GenerateLines subdivides each
 * distinct edge into endpoint pairs held in persistent native arrays. It reruns when a different
 * mesh is assigned or Divisor is set. Each Update, Draw runs DistortJob in parallel over those
 * points, waits for it, then draws consecutive pairs as lines. OnDisable frees the arrays and
 * clears cachedMesh, which forces a rebuild on the next Update.
 */
using System.Collections.Generic;

using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

namespace QuickDraw.Samples
{
    [ExecuteAlways]
    class DrunkenBunnyDemo : DemoBase
    {
        [Header("Geometry")]
        public Mesh mesh;
        [Range(1, 20)]
        public int divisor = 20;

        [Header("Noise Settings")]
        [Range(1, 4)]
        public int octaves = 3;
        [Range(0.0f, 5.0f)]
        public float frequency = 1.0f;
        [Range(0.0f, 1.0f)]
        public float amplitude = 0.3f;

        [Header("Visuals")]
        [Range(0.0f, 0.01f)]
        public float lineWidth3D = 0.002f;
        [Range(0.0f, 1.0f)]
        public float speed = 0.1f;

        private Mesh cachedMesh;
        private float time;

        private NativeArray<Vector3> points;
        private NativeArray<Color32> colors;
        /// <summary>
        /// Three differently seeded fields, so the x, y and z displacements vary independently of
        /// each other.
        /// </summary>
        internal static readonly SimplexNoise noiseX = new SimplexNoise(1);
        internal static readonly SimplexNoise noiseY = new SimplexNoise(2);
        internal static readonly SimplexNoise noiseZ = new SimplexNoise(3);

        public float Divisor
        {
            get
            {
                return divisor;
            }
            set
            {
                divisor = (int) value;
                GenerateLines(mesh);
            }
        }
        public float Octaves
        {
            get
            {
                return octaves;
            }
            set
            {
                octaves = (int) value;
            }
        }
        public float Frequency
        {
            get
            {
                return frequency;
            }
            set
            {
                frequency = value;
            }
        }
        public float Amplitude
        {
            get
            {
                return amplitude;
            }
            set
            {
                amplitude = value;
            }
        }
        public float LineWidth3D
        {
            get
            {
                return lineWidth3D;
            }
            set
            {
                lineWidth3D = value;
            }
        }
        public float Speed
        {
            get
            {
                return speed;
            }
            set
            {
                speed = value;
            }
        }

        void Update()
        {
            if (mesh == null)
            {
                return;
            }

            // This compares references, so only assigning a different mesh triggers a rebuild.
            if (cachedMesh != mesh)
            {
                cachedMesh = mesh;
                GenerateLines(mesh);
            }

            QDraw.Matrix = transform.localToWorldMatrix;
            QDraw.LineWidth3D = lineWidth3D;

            // Time advances only in play mode, so in the editor the distortion is drawn but
            // frozen.
            if (Application.isPlaying)
            {
                ControlCamera();
                time += Time.deltaTime * speed;
            }
            Draw();
        }

        private void Draw()
        {
            var distorted = new NativeArray<Vector3>(points.Length, Allocator.TempJob);
            var job = new DistortJob()
            {
                originalPositions = points,
                distortedPositions = distorted,
                colors = colors,
                octaves = octaves,
                frequency = frequency,
                amplitude = amplitude,
                time = time
            };
            var handle = job.Schedule(points.Length, 64);
            // Completed at once because the distorted positions and the colours are read just
            // below on the main thread. The temporary array is disposed within the same frame.
            handle.Complete();

            // Points are stored as consecutive start/end pairs, so stepping by 2 draws one segment
            // per iteration.
            for (int i = 0; i < distorted.Length; i += 2)
            {
                QDraw.Line3D(distorted[i], distorted[i + 1], colors[i], colors[i + 1]);
            }
            distorted.Dispose();
        }

        private void OnDisable()
        {
            if (points.IsCreated)
            {
                points.Dispose();
                colors.Dispose();
                cachedMesh = null;
            }
        }

        void GenerateLines(Mesh mesh) {
            Vector3[] positions = mesh.vertices;
            int[] indices = mesh.triangles;

            var segmentEndPoints = new List<Vector3>();
            // Edges are keyed with the smaller vertex index first. An edge shared by two
            // triangles, seen as (5,2) in one and (2,5) in the other, is therefore subdivided only
            // once. Lookup is a linear search over this list.
            var processedEdges = new List<(int indexFrom, int indexTo)>();
            void CalculateSegments(int indexFrom, int indexTo) {
                IEnumerable<Vector3> GetSegmentPoints(Vector3 from, Vector3 to)
                {
                    var t = 0f;
                    // With divisor 4, dt is 0.25 and the loop emits the pairs (0,0.25),
                    // (0.25,0.5), (0.5,0.75) and (0.75,1). The two yields after the loop add one
                    // more pair, so each edge gives 2*divisor+2 points. That count is always even,
                    // which keeps Draw's pairing aligned.
                    var dt = 1f / divisor;

                    for (int seg = 0; seg < divisor; seg++)
                    {
                        yield return Vector3.LerpUnclamped(from, to, t);
                        yield return Vector3.LerpUnclamped(from, to, t + dt);
                        t += dt;
                    }

                    yield return Vector3.LerpUnclamped(from, to, 1 - dt);
                    yield return to;
                }

                if (indexFrom > indexTo)
                {
                    var tmp = indexTo;
                    indexTo = indexFrom;
                    indexFrom = tmp;
                }

                if (processedEdges.Contains( (indexFrom, indexTo) ))
                {
                    return;
                }

                processedEdges.Add( (indexFrom, indexTo) );
                segmentEndPoints.AddRange(GetSegmentPoints(positions[indexFrom], positions[indexTo]));
            }

            for (int i = 0; i < indices.Length; i += 3)
            {
                var v0 = indices[i];
                var v1 = indices[i + 1];
                var v2 = indices[i + 2];

                CalculateSegments(v0, v1);
                CalculateSegments(v1, v2);
                CalculateSegments(v2, v0);
            }

            // The previous persistent buffers are freed before new ones are allocated. colors is
            // left unfilled here because DistortJob writes every entry each frame.
            if (points.IsCreated)
            {
                points.Dispose();
                colors.Dispose();
            }

            points = new NativeArray<Vector3>(segmentEndPoints.Count, Allocator.Persistent);
            colors = new NativeArray<Color32>(segmentEndPoints.Count, Allocator.Persistent);
            for (int i = 0; i < segmentEndPoints.Count; i++)
            {
                points[i] = segmentEndPoints[i];
            }
        }

        struct DistortJob : IJobParallelFor
        {
            public NativeArray<Vector3> originalPositions;
            public NativeArray<Vector3> distortedPositions;
            public NativeArray<Color32> colors;
            public int octaves;
            public float frequency, amplitude, time;

            /// <summary>
            /// Noise depends only on position, so endpoints shared by neighbouring segments get the
            /// same displacement and the lines stay joined.
            /// </summary>
            public void Execute(int index)
            {
                var position = originalPositions[index];
                var disp = CalculateDistortion(position);
                distortedPositions[index] = position + disp;
                // Scaling by 10 means a displacement of 0.05 gives mag 0.5, which yields hue 0.5
                // blended halfway from white. Lerp clamps, so a displacement of 0.1 or more shows
                // the full hue, while small displacements stay near white.
                var mag = disp.magnitude * 10;

                Color color = Color.HSVToRGB(Mathf.Repeat(mag, 1), 1, 1);
                Color final = Color.Lerp(Color.white, color, mag);
                colors[index] = final;
            }

            private Vector3 CalculateDistortion(Vector3 position)
            {
                // Each axis shifts its own coordinate by time, so each field slides along a
                // different axis as time grows.
                float x = noiseX.GetFractalValue(position.x + time, position.y, position.z, octaves, frequency, amplitude);
                float y = noiseY.GetFractalValue(position.x, position.y + time, position.z, octaves, frequency, amplitude);
                float z = noiseZ.GetFractalValue(position.x, position.y, position.z + time, octaves, frequency, amplitude);
                return new Vector3(x, y, z);
            }
        }
    }
}
