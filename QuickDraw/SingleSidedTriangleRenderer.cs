/*
 * Draws Vertex data as a triangle list with passes 2 and 3 instead of 0 and 1, so it needs a
 * shader with at least four passes and draws nothing otherwise; pass 3 is added only for
 * visibility through obstacles.
 */
using System;
using UnityEngine;

namespace QuickDraw
{
    sealed class SingleSidedTriangleRenderer : BaseRenderer<Vertex>
    {
        public SingleSidedTriangleRenderer(string shaderName) : base(shaderName) {}

        public override void Render(QuickDrawSettings settings)
        {
            if (material.passCount < 4)
            {
                return;
            }
            EnsureCapacity(ref computeBuffer, primitives.Count);
            computeBuffer.SetData(primitives.AsNativeArray());
            material.SetPass(2);
            Graphics.DrawProceduralNow(MeshTopology.Triangles, primitives.Count, 1);
            if (settings.visibleThroughObstacles)
            {
                material.SetPass(3);
                Graphics.DrawProceduralNow(MeshTopology.Triangles, primitives.Count, 1);
            }
        }
    }
}
