// Stand-in for Unity's Unity.Collections, Unity.Jobs and batched raycasts (not Unity's code): NativeArray on
// unmanaged memory, UnsafeUtility, jobs whose Schedule runs Execute for every index, and RaycastCommand batches
// that hit the triangles of the loaded scenes' MeshFilter meshes.
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Unity.Collections;
using Unity.Jobs;

namespace Unity.Collections
{
    public enum Allocator
    {
        None = 1,
        TempJob = 3,
        Persistent = 4
    }

    public enum NativeArrayOptions
    {
        ClearMemory = 1
    }

    public unsafe struct NativeArray<T> : IDisposable where T : struct
    {
        internal void* buffer;
        int length;
        Allocator allocator;

        public NativeArray(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory)
        {
            long size = (long)length * Unsafe.SizeOf<T>();
            buffer = LowLevel.Unsafe.UnsafeUtility.Malloc(size, 16, allocator);
            if (options == NativeArrayOptions.ClearMemory)
                NativeMemory.Clear(buffer, (nuint)size);
            this.length = length;
            this.allocator = allocator;
        }

        internal NativeArray(void* buffer, int length, Allocator allocator)
        {
            this.buffer = buffer;
            this.length = length;
            this.allocator = allocator;
        }

        public int Length => length;
        public bool IsCreated => buffer != null;

        public T this[int index]
        {
            get
            {
                if ((uint)index >= (uint)length)
                    throw new IndexOutOfRangeException($"Index {index} is out of range of '{length}' Length.");
                return Unsafe.Read<T>((byte*)buffer + (long)index * Unsafe.SizeOf<T>());
            }
            set
            {
                if ((uint)index >= (uint)length)
                    throw new IndexOutOfRangeException($"Index {index} is out of range of '{length}' Length.");
                Unsafe.Write((byte*)buffer + (long)index * Unsafe.SizeOf<T>(), value);
            }
        }

        public void Dispose()
        {
            if (allocator > Allocator.None)
                LowLevel.Unsafe.UnsafeUtility.Free(buffer, allocator);
            buffer = null;
            length = 0;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ReadOnlyAttribute : Attribute {}

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class WriteOnlyAttribute : Attribute {}

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class NativeDisableParallelForRestrictionAttribute : Attribute {}
}

namespace Unity.Collections.LowLevel.Unsafe
{
    public static unsafe class UnsafeUtility
    {
        public static void* Malloc(long size, int alignment, Allocator allocator) => NativeMemory.AlignedAlloc((nuint)Math.Max(size, 1), (nuint)alignment);
        public static void Free(void* memory, Allocator allocator) => NativeMemory.AlignedFree(memory);
        public static void MemCpy(void* destination, void* source, long size) => Buffer.MemoryCopy(source, destination, size, size);

        public static void MemCpyReplicate(void* destination, void* source, int size, int count)
        {
            for (int i = 0; i < count; i++)
                Buffer.MemoryCopy(source, (byte*)destination + (long)i * size, size, size);
        }
    }

    public static unsafe class NativeArrayUnsafeUtility
    {
        public static NativeArray<T> ConvertExistingDataToNativeArray<T>(void* dataPointer, int length, Allocator allocator) where T : struct =>
            new NativeArray<T>(dataPointer, length, allocator);

        public static void* GetUnsafePtr<T>(this NativeArray<T> nativeArray) where T : struct => nativeArray.buffer;
        public static void* GetUnsafeReadOnlyPtr<T>(this NativeArray<T> nativeArray) where T : struct => nativeArray.buffer;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class NativeDisableUnsafePtrRestrictionAttribute : Attribute {}
}

namespace Unity.Jobs
{
    public interface IJobParallelFor
    {
        void Execute(int index);
    }

    // Jobs run when they are scheduled, in parallel, so a handle is complete as soon as it exists.
    public struct JobHandle
    {
        public void Complete() {}
    }

    public static class IJobParallelForExtensions
    {
        public static JobHandle Schedule<T>(this T jobData, int arrayLength, int innerloopBatchCount, JobHandle dependsOn = default)
            where T : struct, IJobParallelFor
        {
            // Runs every Execute before returning and ignores innerloopBatchCount and dependsOn,
            // unlike Unity, which queues the job on worker threads, starts it only after dependsOn
            // completes and splits indices into batches of innerloopBatchCount.
            Parallel.For(0, arrayLength, index => jobData.Execute(index));
            return default;
        }
    }
}

namespace UnityEngine
{
    public struct RaycastHit
    {
        internal Vector3 m_Point;
        internal float m_Distance;
        internal int m_TriangleIndex;

        public Vector3 point => m_Point;
        public float distance => m_Distance;
        public int triangleIndex => m_TriangleIndex;
    }

    public struct RaycastCommand
    {
        public Vector3 from;
        public Vector3 direction;
        public float distance;

        public RaycastCommand(Vector3 from, Vector3 direction, float distance = float.MaxValue)
        {
            this.from = from;
            this.direction = direction;
            this.distance = distance;
        }

        // The closest hit of each ray on the triangles of the active MeshFilter meshes; a miss leaves the default.
        public static JobHandle ScheduleBatch(NativeArray<RaycastCommand> commands, NativeArray<RaycastHit> results, int minCommandsPerJob, JobHandle dependsOn = default)
        {
            // Casts against the triangles of MeshFilter meshes and fills every result before
            // returning, ignoring minCommandsPerJob and dependsOn, unlike Unity, which casts
            // against physics colliders in a scheduled job.
            var meshes = StandInEngine.AllComponents().OfType<MeshFilter>()
                .Where(f => f.gameObject.activeInHierarchy && f.sharedMesh != null)
                .Select(f => (matrix: f.transform.localToWorldMatrix, vertices: f.sharedMesh.vertices, triangles: f.sharedMesh.triangles))
                .Select(m => (vertices: m.vertices.Select(m.matrix.MultiplyPoint3x4).ToArray(), m.triangles))
                .ToArray();
            Parallel.For(0, commands.Length, i =>
            {
                var command = commands[i];
                var direction = command.direction.normalized;
                var hit = new RaycastHit { m_Distance = command.distance };
                bool found = false;
                foreach (var (vertices, triangles) in meshes)
                {
                    for (int t = 0; t < triangles.Length; t += 3)
                    {
                        float d = Intersect(command.from, direction, vertices[triangles[t]], vertices[triangles[t + 1]], vertices[triangles[t + 2]]);
                        if (d > 0f && d < hit.m_Distance)
                        {
                            hit = new RaycastHit { m_Point = command.from + direction * d, m_Distance = d, m_TriangleIndex = t / 3 };
                            found = true;
                        }
                    }
                }
                results[i] = found ? hit : default;
            });
            return default;
        }

        // Distance along the ray to the triangle, or -1 (both faces hit).
        static float Intersect(Vector3 origin, Vector3 direction, Vector3 a, Vector3 b, Vector3 c)
        {
            Vector3 edge1 = b - a, edge2 = c - a;
            var p = Vector3.Cross(direction, edge2);
            float determinant = Vector3.Dot(edge1, p);
            if (Math.Abs(determinant) < 1e-9f)
                return -1f;
            float inverse = 1f / determinant;
            var s = origin - a;
            float u = Vector3.Dot(s, p) * inverse;
            if (u < 0f || u > 1f)
                return -1f;
            var q = Vector3.Cross(s, edge1);
            float v = Vector3.Dot(direction, q) * inverse;
            if (v < 0f || u + v > 1f)
                return -1f;
            return Vector3.Dot(edge2, q) * inverse;
        }
    }
}
