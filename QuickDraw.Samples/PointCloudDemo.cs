/*
 * Builds a point cloud by casting random rays from the camera each frame and keeping the hit
 * points in a fixed-size ring buffer. Update recreates the persistent arrays whenever
 * maxPointsCount differs from the buffer length. It then chains three jobs: one fills ray
 * commands, Unity's batch raycast runs them, and a third copies hits with their material colours
 * into the buffer. The chain completes within the frame, so DrawPoints sees current data, and a
 * static counter carries the ring position between frames.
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
    class PointCloudDemo : MonoBehaviour
    {
        [Range(0, 10000)]
        public int raycastsPerFrame = 1000;

        [Range(1, 1000000)]
        public int maxPointsCount = 500000;

        [Range(0, 0.1f)]
        public float pointSize = 0.05f;

        public bool drawMesh = true;
        public Color meshColor = new Color(1, 1, 1, 0.01f);

        public GameObject house;
        public Camera mainCamera;

        [Space]
        NativeArray<Vector3> points;
        NativeArray<Color32> colors;
        int currentIndex;
        int[] triangles;
        NativeArray<Color32> triangleColors;
        Mesh mesh;

        public float RaycastsPerFrame
        {
            get => raycastsPerFrame;
            set => raycastsPerFrame = (int) value;
        }

        public float MaxPointsCount
        {
            get => maxPointsCount;
            set => maxPointsCount = (int) value;
        }

        public float PointSize
        {
            get => pointSize;
            set => pointSize = value;
        }

        public bool DrawMesh
        {
            get => drawMesh;
            set => drawMesh = value;
        }

        unsafe void Update()
        {
            // This is also true on the first frame, when the default array has length 0.
            if (points.Length != maxPointsCount)
            {
                DisposeArrays();
                InitializeArrays();
            }

            FireRaycasts();
            DrawPoints();

            if (drawMesh)
                QDraw.Mesh(mesh, Vector3.zero, meshColor);

            void FireRaycasts()
            {
                Vector3 origin = mainCamera.transform.position;

                // Setup raycasting
                var raycasts = new NativeArray<RaycastCommand>(raycastsPerFrame,
                    Allocator.TempJob, NativeArrayOptions.ClearMemory);
                var generateRaycastsJob = new GenerateRaycastsJob { raycasts = raycasts, origin = origin };
                var handle = generateRaycastsJob.Schedule(raycasts.Length, 16);

                // Fire raycasts in batches of 10
                var results = new NativeArray<RaycastHit>(raycastsPerFrame,
                    Allocator.TempJob, NativeArrayOptions.ClearMemory);
                // Each job receives the previous handle, so the raycasts wait for their commands
                // and the hit copying waits for the raycasts.
                handle = RaycastCommand.ScheduleBatch(raycasts, results, 10, handle);

                // Copy results to point array
                var resultsToPoints = new HitsToPointsJob
                {
                    hits = results, points = points, triangleColors = triangleColors,
                    colors = colors, maxPointsCount = maxPointsCount
                };
                
                // The counter is static so that parallel Execute calls can bump it atomically. It
                // is copied in before scheduling and read back only after Complete.
                HitsToPointsJob.currentIndex = currentIndex;
                handle = resultsToPoints.Schedule(results.Length, 16, handle);
                handle.Complete();
                currentIndex = HitsToPointsJob.currentIndex;

                // Both arrays use TempJob memory and are freed after Complete, once no job still
                // reads them.
                raycasts.Dispose();
                results.Dispose();
            }

            void DrawPoints()
            {
                var positionsPtr = (Vector3*) points.GetUnsafeReadOnlyPtr();
                var colorsPtr = (Color32*) colors.GetUnsafeReadOnlyPtr();
                // The full buffer length is passed, including slots that no hit has filled yet.
                QDraw.Points3D(points.Length, positionsPtr, pointSize, colorsPtr);
            }
        }

        void InitializeArrays()
        {
            points = new NativeArray<Vector3>(maxPointsCount, Allocator.Persistent);

            for (int i = 0; i < points.Length; i++)
                points[i] = new Vector3(float.NaN, float.NaN, float.NaN);

            mesh = house.GetComponentInChildren<MeshFilter>().sharedMesh;
            triangles = mesh.triangles;
            triangleColors = new NativeArray<Color32>(triangles.Length, Allocator.Persistent);

            colors = new NativeArray<Color32>(maxPointsCount, Allocator.Persistent);
            var sharedMaterials = house.GetComponentInChildren<MeshRenderer>().sharedMaterials;

            int subMeshCount = mesh.subMeshCount;
            for (int i = 0; i < subMeshCount; i++)
            {
                int indexStart = (int) mesh.GetIndexStart(i);
                int indexCount = (int) mesh.GetIndexCount(i);

                for (int j = 0; j < indexCount; j++)
                    triangleColors[indexStart + j] = sharedMaterials[i].color;
            }
        }
        
        void OnDisable() => DisposeArrays();

        void DisposeArrays()
        {
            // Only points is checked, because the three arrays are created and freed together.
            if (points.IsCreated)
            {
                points.Dispose();
                colors.Dispose();
                triangleColors.Dispose();
            }
        }

        struct GenerateRaycastsJob : IJobParallelFor
        {
            [WriteOnly]
            public NativeArray<RaycastCommand> raycasts;

            public Vector3 origin;

            /// <summary>
            /// Each worker thread gets its own generator, seeded with its thread id, instead of
            /// sharing one System.Random across threads.
            /// </summary>
            [ThreadStatic]
            static System.Random random;

            public void Execute(int index)
            {
                raycasts[index] = new RaycastCommand(origin, OnUnitSphere());
            }

            static Vector3 OnUnitSphere()
            {
                // Used to get different random values on different threads
                if (random == null)
                    random = new System.Random(Thread.CurrentThread.ManagedThreadId);

                float u = (float) random.NextDouble();
                float v = (float) random.NextDouble();

                float theta = 2 * Mathf.PI * u;
                // Taking acos of a uniform value in -1..1 spreads directions evenly over the
                // sphere rather than bunching them at the poles. For example, v = 0.5 gives phi =
                // π/2, a point on the equator.
                float phi = Mathf.Acos(2 * v - 1);

                float sinusPhi = Mathf.Sin(phi);
                float x = sinusPhi * Mathf.Cos(theta);
                float y = sinusPhi * Mathf.Sin(theta);
                float z = Mathf.Cos(phi);

                return new Vector3(x, y, z);
            }
        }

        struct HitsToPointsJob : IJobParallelFor
        {
            [ReadOnly]
            public NativeArray<RaycastHit> hits;
            [WriteOnly, NativeDisableParallelForRestriction]
            public NativeArray<Vector3> points;
            [WriteOnly, NativeDisableParallelForRestriction]
            public NativeArray<Color32> colors;
            [ReadOnly, NativeDisableParallelForRestriction]
            public NativeArray<Color32> triangleColors;
            public int maxPointsCount;
            public static int currentIndex;

            public void Execute(int index)
            {
                // Results start zero-cleared, so a ray that hit nothing keeps a distance of 0 and
                // is skipped.
                if (hits[index].distance == 0)
                    return;

                // The modulo wraps the buffer: with 500000 slots, the 500001st hit lands in slot 0
                // and overwrites the oldest point.
                int pointIndex = (Interlocked.Increment(ref currentIndex) - 1) % maxPointsCount;
                // Multiplying by 3 gives the triangle's first entry in the index buffer, which is
                // how triangleColors is laid out.
                int index0 = hits[index].triangleIndex * 3;
                colors[pointIndex] = triangleColors[index0];
                points[pointIndex] = hits[index].point;
            }
        }
    }
}
