/*
 * Collects points into three parallel CPU-side buffers (positions, colors, and a size plus matrix
 * index record per point) and draws them as one procedural point list. AppendMany fills all three
 * buffers by the same count, so index i in each buffer describes the same point. SetBuffers binds
 * the three compute buffers to the material under the _Positions, _Colors and _Extras names.
 * Render copies each CPU buffer into its compute buffer and issues the draws. Clear empties the
 * batch, and Dispose frees the native buffers, the compute buffers and the material.
 */
using System;
using System.Runtime.InteropServices;
using Unity.Collections.LowLevel.Unsafe;
using UnityEngine;

namespace QuickDraw
{
    /// <summary>
    /// TVertex must be unmanaged so its bytes can be copied with MemCpy and sized with
    /// Marshal.SizeOf; its type name also picks the shader variant.
    /// </summary>
    sealed class BatchedPointRenderer<TVertex> : BaseRenderer where TVertex : unmanaged
    {
        readonly string shaderName;
        readonly NativeBuffer<TVertex> positionBuffer;
        readonly NativeBuffer<Color32> colorBuffer;
        readonly NativeBuffer<BatchedPoint> extraBuffer;
        /// <summary>
        /// The compute buffers are not readonly because EnsureCapacity takes them by ref and may
        /// replace them.
        /// </summary>
        ComputeBuffer positionComputeBuffer;
        ComputeBuffer colorComputeBuffer;
        ComputeBuffer extraComputeBuffer;
        Material material;

        public BatchedPointRenderer(string shaderName)
        {
            this.shaderName = shaderName;
            positionBuffer = new NativeBuffer<TVertex>();
            colorBuffer = new NativeBuffer<Color32>();
            extraBuffer = new NativeBuffer<BatchedPoint>();
            // Strides come from Marshal.SizeOf so each compute buffer element matches the
            // unmanaged size of the struct copied into it.
            var stride = Marshal.SizeOf<TVertex>();
            var colorStride = Marshal.SizeOf<Color32>();
            var extraStride = Marshal.SizeOf<BatchedPoint>();
            positionComputeBuffer = CreateComputeBuffer(1024 * stride, stride);
            colorComputeBuffer = CreateComputeBuffer(1024 * colorStride, colorStride);
            extraComputeBuffer = CreateComputeBuffer(1024 * extraStride, extraStride);
            RecreateMaterial();
        }

        /// <summary>
        /// Appends pointCount positions that all share one color, size and matrix index; for
        /// example, pointCount 3 copies 3 positions, writes the color 3 times and the extra record
        /// 3 times, and raises every Count by 3.
        /// </summary>
        public unsafe void AppendMany(int pointCount, TVertex* positions, float size, Color32 color, int matrixIndex)
        {
            positionBuffer.EnsureExtraSpace(pointCount);
            // Copies sizeof(TVertex) * pointCount bytes, so positions must point to at least
            // pointCount elements.
            UnsafeUtility.MemCpy(positionBuffer.firstFree, positions, sizeof(TVertex) * pointCount);
            positionBuffer.Count += pointCount;
            colorBuffer.EnsureExtraSpace(pointCount);
            // The color parameter is a local, so its address can be taken and its four bytes
            // replicated once per point.
            UnsafeUtility.MemCpyReplicate(colorBuffer.firstFree, &color, sizeof(Color32), pointCount);
            colorBuffer.Count += pointCount;
            extraBuffer.EnsureExtraSpace(pointCount);
            // One BatchedPoint is built and then replicated, so every point in this call gets the
            // same size and matrix index.
            var extra = new BatchedPoint(size, matrixIndex);
            UnsafeUtility.MemCpyReplicate(extraBuffer.firstFree, &extra, Marshal.SizeOf<BatchedPoint>(), pointCount);
            extraBuffer.Count += pointCount;
        }

        /// <summary>
        /// Same as the overload above, but colors points to one Color32 per point and is copied as
        /// a block instead of replicated.
        /// </summary>
        public unsafe void AppendMany(int pointCount, TVertex* positions, float size, Color32* colors, int matrixIndex)
        {
            positionBuffer.EnsureExtraSpace(pointCount);
            UnsafeUtility.MemCpy(positionBuffer.firstFree, positions, sizeof(TVertex) * pointCount);
            positionBuffer.Count += pointCount;
            colorBuffer.EnsureExtraSpace(pointCount);
            UnsafeUtility.MemCpy(colorBuffer.firstFree, colors, sizeof(Color32) * pointCount);
            colorBuffer.Count += pointCount;
            extraBuffer.EnsureExtraSpace(pointCount);
            var extra = new BatchedPoint(size, matrixIndex);
            UnsafeUtility.MemCpyReplicate(extraBuffer.firstFree, &extra, Marshal.SizeOf<BatchedPoint>(), pointCount);
            extraBuffer.Count += pointCount;
        }

        void RecreateMaterial()
        {
            material = new Material(Shader.Find(shaderName));
            // Enables a keyword equal to the vertex type's name, so the shader variant matches the
            // position layout; with TVertex as Vector3 the keyword is "Vector3".
            material.EnableKeyword(typeof(TVertex).Name);
        }

        /// <summary>
        /// The extra buffer's count serves as the point count because each AppendMany raises all
        /// three counts by the same amount.
        /// </summary>
        public override int ItemCount => extraBuffer.Count;

        public override void SetBuffers()
        {
            // A destroyed Unity material compares equal to null, so it is rebuilt here before the
            // buffers are bound.
            if (material == null)
            {
                RecreateMaterial();
            }
            material.SetBuffer("_Positions", positionComputeBuffer);
            material.SetBuffer("_Colors", colorComputeBuffer);
            material.SetBuffer("_Extras", extraComputeBuffer);
        }

        public override void Render(QuickDrawSettings settings)
        {
            // Pass 1 is used below for the through-obstacles draw, so a material with fewer than
            // two passes logs the shader name and its enabled keywords and draws nothing.
            if (material.passCount < 2)
            {
                var keywordsList = String.Join(", ", material.shaderKeywords);
                Debug.LogError($"Shader error: '{shaderName}'; keywords: {keywordsList}");
                return;
            }
            // The keyword is set or cleared on every call because the material keeps its keywords
            // from earlier frames.
            if (settings.subpixelWidth)
            {
                material.EnableKeyword("AlphaFadeOut");
            }
            else
            {
                material.DisableKeyword("AlphaFadeOut");
            }
            // Each compute buffer gets room for its CPU buffer's count before SetData copies the
            // whole CPU buffer into it.
            EnsureCapacity(ref positionComputeBuffer, positionBuffer.Count);
            positionComputeBuffer.SetData(positionBuffer.AsNativeArray());
            EnsureCapacity(ref colorComputeBuffer, colorBuffer.Count);
            colorComputeBuffer.SetData(colorBuffer.AsNativeArray());
            EnsureCapacity(ref extraComputeBuffer, extraBuffer.Count);
            extraComputeBuffer.SetData(extraBuffer.AsNativeArray());
            material.SetPass(0);
            // Draws ItemCount vertices as points in one instance with pass 0; pass 1 repeats the
            // same draw when points should show through obstacles.
            Graphics.DrawProceduralNow(MeshTopology.Points, ItemCount, 1);
            if (settings.visibleThroughObstacles)
            {
                material.SetPass(1);
                Graphics.DrawProceduralNow(MeshTopology.Points, ItemCount, 1);
            }
        }

        public override void Clear()
        {
            // All three buffers are cleared together so their counts stay equal; the compute
            // buffers and material are kept for the next batch.
            positionBuffer.Clear();
            colorBuffer.Clear();
            extraBuffer.Clear();
        }

        public override void Dispose()
        {
            ReleaseComputeBuffer(positionComputeBuffer);
            ReleaseComputeBuffer(colorComputeBuffer);
            ReleaseComputeBuffer(extraComputeBuffer);
            positionBuffer.Dispose();
            colorBuffer.Dispose();
            extraBuffer.Dispose();
            // Destroy only works in play mode, so edit mode uses DestroyImmediate.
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
