/*
 * Draws the accumulated Vertex data as a triangle list with pass 0, then repeats it with pass 1
 * when settings ask for visibility through obstacles; every three vertices make one triangle, so
 * six vertices give two triangles.
 */
using System;
using UnityEngine;

namespace QuickDraw
{
    sealed class DoubleSidedTriangleRenderer : BaseRenderer<Vertex>
    {
        public DoubleSidedTriangleRenderer(string shaderName) : base(shaderName) {}

        public override void Render(QuickDrawSettings settings)
        {
            EnsureCapacity(ref computeBuffer, primitives.Count);
            computeBuffer.SetData(primitives.AsNativeArray());
            material.SetPass(0);
            Graphics.DrawProceduralNow(MeshTopology.Triangles, primitives.Count, 1);
            if (settings.visibleThroughObstacles)
            {
                material.SetPass(1);
                Graphics.DrawProceduralNow(MeshTopology.Triangles, primitives.Count, 1);
            }
        }
    }
}
