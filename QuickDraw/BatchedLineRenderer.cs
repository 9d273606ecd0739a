/*
 * Draws batches of lines. It keeps its own NativeBuffer of Line values, a ComputeBuffer and a
 * material instead of using BaseRenderer<T>. AppendMany copies a whole array of lines and stamps
 * one matrix index onto each of them. Render uploads the lines and draws them with one or two
 * shader passes. QuickDrawRenderer calls Clear in Update, then SetBuffers and Render while items
 * exist, and Dispose when it is disabled.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Unity.Collections.LowLevel.Unsafe;
using UnityEngine;

namespace QuickDraw
{
    internal sealed class BatchedLineRenderer : BaseRenderer
    {
        private readonly string shaderName;

        private Material material;
        private readonly NativeBuffer<Line> lineBuffer;
        private ComputeBuffer lineComputeBuffer;

        public BatchedLineRenderer(string shaderName)
        {
            this.shaderName = shaderName;
            lineBuffer = new NativeBuffer<Line>();
            var stride = Marshal.SizeOf<Line>();

            const int initialArrayLength = 16;
            lineComputeBuffer = CreateComputeBuffer(initialArrayLength * stride, stride);

            RecreateMaterial();
        }

        /// <summary>
        /// Writes the single value *source into count slots spaced destinationStride bytes apart,
        /// starting at destination; source never advances. Example: with stride 40 and count 3, the
        /// writes land at byte offsets 0, 40 and 80.
        /// </summary>
        private static unsafe void MemReplicateStride<T>(T* destination, int destinationStride, T* source,
            int count) where T : unmanaged
        {
            byte* pointer = (byte*) destination;

            for (int i = 0; i < count; i++)
            {
                *(T*) pointer = *source;
                pointer += destinationStride;
            }
        }

        public unsafe void AppendMany(int count, Line* lines, int matrixIndex)
        {
            // Called first so that there is room for count lines after firstFree before the raw
            // copy writes there.
            lineBuffer.EnsureExtraSpace(count);
            UnsafeUtility.MemCpy(lineBuffer.firstFree, lines, sizeof(Line) * count);
            // Overwrites the matrixIndex field of every newly copied line with the same index,
            // stepping by the size of one Line. Count is raised only afterwards, so firstFree
            // still points at the first new line during both writes.
            MemReplicateStride(&lineBuffer.firstFree->matrixIndex, sizeof(Line), &matrixIndex, count);
            lineBuffer.Count += count;
        }

        private void RecreateMaterial()
        {
            material = new Material(Shader.Find(shaderName));
        }

        public override int ItemCount => lineBuffer.Count;

        public override void SetBuffers()
        {
            if (material == null)
            {
                RecreateMaterial();
            }

            material.SetBuffer("_Items", lineComputeBuffer);
        }

        public override void Render(QuickDrawSettings settings)
        {
            // The subpixelWidth setting switches the AlphaFadeOut keyword on or off for this
            // material.
            if (settings.subpixelWidth)
            {
                material.EnableKeyword("AlphaFadeOut");
            }
            else
            {
                material.DisableKeyword("AlphaFadeOut");
            }

            // Pass 1 is used below, so a material with fewer than two passes logs its shader name
            // and active keywords, and nothing is drawn this frame.
            if (material.passCount < 2)
            {
                string keywordsDebugInfo = string.Join(", ", material.shaderKeywords);
                Debug.LogError($"Shader error: '{shaderName}'; keywords: {keywordsDebugInfo}");
                return;
            }

            // The buffer is grown before the upload because EnsureCapacity drops the old contents.
            EnsureCapacity(ref lineComputeBuffer, lineBuffer.Count);
            lineComputeBuffer.SetData(lineBuffer.AsNativeArray());

            material.SetPass(0);
            // Draws ItemCount point vertices in one instance, one per stored line; pass 0 is
            // always drawn.
            Graphics.DrawProceduralNow(MeshTopology.Points, ItemCount, 1);

            // The second draw with pass 1 happens only when visibleThroughObstacles is set.
            if (settings.visibleThroughObstacles)
            {
                material.SetPass(1);
                Graphics.DrawProceduralNow(MeshTopology.Points, ItemCount, 1);
            }
        }

        public override void Clear()
        {
            lineBuffer.Clear();
        }

        public override void Dispose()
        {
            ReleaseComputeBuffer(lineComputeBuffer);
            lineBuffer.Dispose();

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
