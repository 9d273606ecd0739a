/*
 * Draws Icon records as procedural points, one per icon, binding the texture array given at
 * construction to the material's _Icons slot before each draw.
 */
using System;
using UnityEngine;

namespace QuickDraw
{
    sealed class IconRenderer : BaseRenderer<Icon>
    {
        readonly Texture2DArray icons;

        public IconRenderer(string shaderName, Texture2DArray icons) : base(shaderName)
        {
            this.icons = icons;
        }

        public override void Render(QuickDrawSettings settings)
        {
            // A destroyed material compares equal to null, so it is rebuilt before use.
            if (material == null)
            {
                RecreateMaterial();
            }
            
            // Pass 1 is used for the through-obstacles draw, so a material with fewer than two
            // passes makes this call draw nothing.
            if (material.passCount < 2)
            {
                return;
            }
            material.SetTexture("_Icons", icons);
            EnsureCapacity(ref computeBuffer, primitives.Count);
            computeBuffer.SetData(primitives.AsNativeArray());
            material.SetPass(0);
            Graphics.DrawProceduralNow(MeshTopology.Points, primitives.Count, 1);
            if (settings.visibleThroughObstacles)
            {
                material.SetPass(1);
                Graphics.DrawProceduralNow(MeshTopology.Points, primitives.Count, 1);
            }
        }
    }
}
