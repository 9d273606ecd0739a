/*
 * Keeps three persistent native buffers for arrow lines, particle positions and particle colours,
 * creating them in OnEnable and releasing them in OnDisable. Each Update fills them through two
 * parallel jobs and waits for both jobs to finish. It then hands the raw buffers to QDraw, under
 * this object's transform. GetVectorFieldValue gives the field direction from sines of the
 * coordinates shifted by time. GenerateParticles scatters particles with random hues over a square
 * centred on the origin. The script also runs in edit mode, where time stays frozen.
 */
using System;
using System.Threading;

using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;

using UnityEngine;

namespace QuickDraw.Samples
{
    [ExecuteAlways]
    class VectorFieldDemo : DemoBase
    {
        [Header("Field")]
        public float areaSize = 10;

        [Range(2, 100)]
        public int cellCount = 30;

        public float frequency = 0.5f;
        public Gradient gradient = new Gradient
        {
            colorKeys = new[] { new GradientColorKey(Color.blue, 0), new GradientColorKey(Color.red, 1) }
        };

        [Header("Arrows")]
        [Range(0, 1)]
        public float fieldOpacity = 0.5f;

        public float vectorLength = 0.1f;
        public float arrowWidth = 0.01f;
        public float arrowHeadWidth = 0.04f;

        [Header("Particles")]
        [Range(1, 100000)]
        public int particleCount = 10000;

        [Range(0, 1)]
        public float particleOpacity = 0.8f;

        public float particleSpeed = 1;
        public float particleSize = 0.03f;

        public static Gradient gradientStatic;

        /// <summary>
        /// ThreadStatic gives each thread its own generator, so the null check below creates one
        /// lazily on every thread that runs the method.
        /// </summary>
        [ThreadStatic]
        static System.Random random;

        NativeArray<Line> vectors;
        NativeArray<Vector3> particles;
        NativeArray<Color32> colors;
        float time;

        /// <summary>
        /// Both components lie in [-1, 1]; e.g. position (0, 0) at time 0 gives (sin 0, cos 0) =
        /// (0, 1).
        /// </summary>
        public static Vector2 GetVectorFieldValue(Vector2 position, float frequency, float time)
        {
            return new Vector2(Mathf.Sin(position.y * frequency + time), Mathf.Cos(position.x * frequency - time * 0.5f));
        }

        // New random particles inside the area; runs inside jobs, so the random generator is per thread.
        public static void GenerateParticles(NativeArray<Vector3> particles, NativeArray<Color32> colors, float areaSize, int index, int count)
        {
            if (random == null)
                random = new System.Random(Thread.CurrentThread.ManagedThreadId);

            for (int i = index; i < index + count; i++)
            {
                // NextDouble is in [0, 1), so with areaSize 10 each coordinate falls in [-5, 5),
                // and every particle lies on the y = 0 plane.
                float x = ((float) random.NextDouble() - 0.5f) * areaSize;
                float z = ((float) random.NextDouble() - 0.5f) * areaSize;
                particles[i] = new Vector3(x, 0, z);
                colors[i] = Color.HSVToRGB((float) random.NextDouble(), 0.5f, 1);
            }
        }

        void OnEnable()
        {
            // The buffer sizes come from cellCount and particleCount as they stand at enable time,
            // with room for two Line entries per cell; e.g. 30 cells a side gives 1800 lines.
            vectors = new NativeArray<Line>(2 * cellCount * cellCount, Allocator.Persistent);
            particles = new NativeArray<Vector3>(particleCount, Allocator.Persistent);
            colors = new NativeArray<Color32>(particleCount, Allocator.Persistent);
            GenerateParticles(particles, colors, areaSize, 0, particleCount);
        }

        void OnDisable()
        {
            vectors.Dispose();
            particles.Dispose();
            colors.Dispose();
        }

        unsafe void Update()
        {
            // Only play mode turns the camera and advances time; in edit mode time keeps its value
            // and the particle job gets a deltaTime of 0.
            if (Application.isPlaying)
            {
                ControlCamera();
                time += Time.deltaTime;
            }

            gradientStatic = gradient;

            var arrowsJob = new FieldArrowsJob
            {
                vectors = vectors, areaSize = areaSize, cellCount = cellCount, time = time, frequency = frequency,
                fieldOpacity = fieldOpacity, vectorLength = vectorLength, arrowWidth = arrowWidth, arrowHeadWidth = arrowHeadWidth
            };
            var particlesJob = new FieldParticlesJob
            {
                particles = particles, colors = colors, particleOpacity = particleOpacity, particleSpeed = particleSpeed,
                deltaTime = Application.isPlaying ? Time.deltaTime : 0, areaSize = areaSize,
                bounds = new Bounds(Vector3.zero, new Vector3(areaSize, areaSize, 1)), time = time, frequency = frequency
            };
            // Both jobs are scheduled before either is completed, so they can run at once in
            // batches of 64 indices; Complete must come before the main thread reads the buffers.
            var arrowsHandle = arrowsJob.Schedule(cellCount * cellCount, 64);
            var particlesHandle = particlesJob.Schedule(particles.Length, 64);
            arrowsHandle.Complete();
            particlesHandle.Complete();

            // The matrix is set before the draws, so the lines and points, given in local space,
            // follow this object's transform.
            QDraw.Matrix = transform.localToWorldMatrix;
            QDraw.Lines3D(vectors.Length, (Line*) vectors.GetUnsafeReadOnlyPtr());
            QDraw.Points3D(particles.Length, (Vector3*) particles.GetUnsafeReadOnlyPtr(), particleSize, (Color32*) colors.GetUnsafeReadOnlyPtr());
        }
    }
}
