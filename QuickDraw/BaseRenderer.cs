/*
 * Shared base for the primitive renderers. The non-generic class sets the per-frame contract that
 * QuickDrawRenderer drives: ItemCount, SetBuffers, Render, Clear and Dispose. It also supplies
 * helpers to create, grow and release compute buffers. The generic subclass keeps items of type T
 * in a NativeBuffer and owns a ComputeBuffer and a material, binding the buffer to the material as
 * "_Items". Items are appended during a frame, cleared by Clear, and all resources are released in
 * Dispose.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace QuickDraw
{
    internal abstract class BaseRenderer : IDisposable
    {
        public abstract int ItemCount { get; }
        public abstract void SetBuffers();
        public abstract void Render(QuickDrawSettings settings);
        public abstract void Clear();
        public abstract void Dispose();

        public static ComputeBuffer CreateComputeBuffer(int count, int stride)
        {
            var buffer = new ComputeBuffer(count, stride);
            // SuppressFinalize stops the garbage collector's finalizer from releasing the buffer,
            // so every buffer created here must be freed explicitly through ReleaseComputeBuffer
            // or Dispose.
            GC.SuppressFinalize(buffer);
            return buffer;
        }

        public static void ReleaseComputeBuffer(ComputeBuffer buffer)
        {
            // Accepts null and already released buffers, so teardown code can call this without
            // checking first.
            if (buffer != null && buffer.IsValid())
            {
                buffer.Dispose();
            }
        }

        /// <summary>
        /// Grows by replacing the buffer, not by copying it: the new buffer holds none of the old
        /// contents, so callers upload data after this call. The buffer must be non-null because
        /// its count is read. Example: count 1024 and capacity 1500 gives 2048. Count 1024 and
        /// capacity 5000 doubles to 2048, which is too small, so the new count is 5000. A buffer
        /// with count 0 restarts at 1024.
        /// </summary>
        public static void EnsureCapacity(ref ComputeBuffer buffer, int capacity)
        {
            int currentCapacity = buffer.count;

            if (currentCapacity >= capacity)
            {
                return;
            }

            const int initialArrayLength = 1024;
            int count = currentCapacity == 0 ? initialArrayLength : currentCapacity * 2;

            if (count < capacity)
            {
                count = capacity;
            }

            // The stride is read from the old buffer before that buffer is released on the next
            // line.
            var newBuffer = CreateComputeBuffer(count, buffer.stride);
            ReleaseComputeBuffer(buffer);
            buffer = newBuffer;
        }
    }

    internal abstract class BaseRenderer<T> : BaseRenderer where T : unmanaged
    {
        protected readonly string shaderName;

        protected readonly NativeBuffer<T> primitives;
        protected ComputeBuffer computeBuffer;

        protected Material material;

        protected BaseRenderer(string shaderName)
        {
            this.shaderName = shaderName;
            primitives = new NativeBuffer<T>();
            var stride = Marshal.SizeOf<T>();

            computeBuffer = CreateComputeBuffer(1024 * stride, stride);

            RecreateMaterial();
        }

        protected virtual void RecreateMaterial()
        {
            material = new Material(Shader.Find(shaderName));
        }

        /// <summary>
        /// A destroyed Material compares equal to null in Unity, so a lost material is rebuilt here
        /// before it is bound.
        /// </summary>
        public sealed override void SetBuffers()
        {
            if (material == null)
            {
                RecreateMaterial();
            }
            material.SetBuffer("_Items", computeBuffer);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Append(T item)
        {
            primitives.Append(item);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public unsafe T* Append()
        {
            return primitives.Append();
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public unsafe T* Append(int count)
        {
            return primitives.Append(count);
        }

        /// <summary>
        /// QuickDrawRenderer skips any renderer whose count is 0, both when deciding whether to
        /// render at all and when drawing.
        /// </summary>
        public sealed override int ItemCount => primitives.Count;

        public sealed override void Clear()
        {
            primitives.Clear();
        }

        public override void Dispose()
        {
            ReleaseComputeBuffer(computeBuffer);
            primitives.Dispose();

            // Destroy is deferred and meant for play mode; in edit mode DestroyImmediate is used
            // instead.
            if (Application.isPlaying)
            {
                UnityEngine.Object.Destroy(material);
            }
            else
            {
                UnityEngine.Object.DestroyImmediate(material);
            }
        }
    }
}
