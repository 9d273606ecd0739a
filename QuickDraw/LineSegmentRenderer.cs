/*
 * Declares an index-pair interface with an Add method and a renderer that uploads Line records to
 * the compute buffer and draws one procedural point per record.
 */
using System;
using UnityEngine;

namespace QuickDraw
{
    internal interface ILineIndexPair
    {
        void Add(int delta);
    }

    sealed class LineSegmentRenderer : BaseRenderer<Line>
    {
        public LineSegmentRenderer(string shaderName) : base(shaderName) {}

        /// <summary>
        /// Builds the material from the shader alone with no keyword enabled here, so only
        /// AlphaFadeOut, set in Render, picks a variant.
        /// </summary>
        protected override void RecreateMaterial()
        {
            material = new Material(Shader.Find(shaderName));
        }

        public override void Render(QuickDrawSettings settings)
        {
            // Pass 1 is used for the through-obstacles draw, so a material with fewer than two
            // passes makes this call draw nothing.
            if (material.passCount < 2)
            {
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
            EnsureCapacity(ref computeBuffer, primitives.Count);
            computeBuffer.SetData(primitives.AsNativeArray());
            material.SetPass(0);
            // Vertex count equals the record count, so each Line becomes one point.
            Graphics.DrawProceduralNow(MeshTopology.Points, primitives.Count, 1);
            if (settings.visibleThroughObstacles)
            {
                material.SetPass(1);
                Graphics.DrawProceduralNow(MeshTopology.Points, primitives.Count, 1);
            }
        }
    }
}
