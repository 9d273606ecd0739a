/*
 * Draws Character records as procedural points, one per character, and passes the font texture
 * array, character aspect ratio and gap between characters from the settings to the material.
 */
using System;
using UnityEngine;

namespace QuickDraw
{
    sealed class TextRenderer : BaseRenderer<Character>
    {
        public TextRenderer(string shaderName) : base(shaderName) {}

        /// <summary>
        /// Builds the material from the shader alone, with no keyword enabled here.
        /// </summary>
        protected override void RecreateMaterial()
        {
            material = new Material(Shader.Find(shaderName));
        }

        public override void Render(QuickDrawSettings settings)
        {
            if (material.passCount < 2)
            {
                return;
            }
            if (material == null)
            {
                RecreateMaterial();
            }
            // These values are read from the settings on every call, so a changed font or spacing
            // takes effect on the next draw without rebuilding the material.
            material.SetTexture("_Chars", settings.FontArray);
            material.SetFloat("_AspectRatio", settings.charAspectRatio);
            material.SetFloat("_GapBetweenChars", settings.gapBetweenChars);
            EnsureCapacity(ref computeBuffer, primitives.Count);
            computeBuffer.SetData(primitives.AsNativeArray());
            material.SetPass(0);
            // One vertex per character in a single instance; pass 1 repeats the draw when text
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
