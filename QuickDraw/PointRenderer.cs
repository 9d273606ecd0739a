/*
 * Draws Point records as procedural points, toggling the AlphaFadeOut keyword from
 * settings.subpixelWidth on every call so the material never keeps a stale setting.
 */
using System;
using UnityEngine;

namespace QuickDraw
{
    sealed class PointRenderer : BaseRenderer<Point>
    {
        public PointRenderer(string shaderName) : base(shaderName) {}

        public override void Render(QuickDrawSettings settings)
        {
            // Pass 1 is used for the through-obstacles draw, so a material with fewer than two
            // passes makes this call draw nothing.
            if (material.passCount < 2)
            {
                return;
            }
            if (settings.subpixelWidth)
            {
                material.EnableKeyword("AlphaFadeOut");
            }
            else
            {
                material.DisableKeyword("AlphaFadeOut");
            }
            EnsureCapacity(ref computeBuffer, primitives.Count);
            computeBuffer.SetData(primitives.AsNativeArray());
            material.SetPass(0);
            // One vertex per record in a single instance; pass 1 repeats the draw when points
            // should show through obstacles.
            Graphics.DrawProceduralNow(MeshTopology.Points, primitives.Count, 1);
            if (settings.visibleThroughObstacles)
            {
                material.SetPass(1);
                Graphics.DrawProceduralNow(MeshTopology.Points, primitives.Count, 1);
            }
        }
    }
}
