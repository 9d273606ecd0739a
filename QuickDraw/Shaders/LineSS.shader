// Screen-space lines: one Line (BufferTypes.cs) a vertex, expanded to a quad whose widths are in pixels;
// width and colour go from start to end.
Shader "QuickDraw/LineSS"
{
    SubShader
    {
        Tags { "Queue" = "Transparent" "RenderType" = "Transparent" }
        Blend SrcAlpha OneMinusSrcAlpha
        ZWrite Off
        Cull Off

        CGINCLUDE
        #include "QuickDraw.cginc"

        StructuredBuffer<QD_Line> _Items;

        [maxvertexcount(4)]
        void geom(point QD_Vertex input[1], inout TriangleStream<QD_Fragment> stream)
        {
            QD_Line l = _Items[input[0].id];
            float4 a = QD_WorldToClip(QD_ToWorld(l.start, l.matrixIndex));
            float4 b = QD_WorldToClip(QD_ToWorld(l.end, l.matrixIndex));
            float2 direction = (b.xy / b.w - a.xy / a.w) * _ScreenParams.xy;
            float2 side = length(direction) > 0 ? normalize(float2(-direction.y, direction.x)) : float2(0, 1);

            float4 startColor = QD_UnpackColor(l.startColor), endColor = QD_UnpackColor(l.endColor);
            float startPixels = l.startWidth * _QD_PixelSizeMultiplier, endPixels = l.endWidth * _QD_PixelSizeMultiplier;
            QD_FadeOut(startPixels, startColor);
            QD_FadeOut(endPixels, endColor);

            float4 startOffset = float4(QD_PixelsToClip(side * startPixels * 0.5, a.w), 0, 0);
            float4 endOffset = float4(QD_PixelsToClip(side * endPixels * 0.5, b.w), 0, 0);
            QD_Emit(a - startOffset, startColor, 0, stream);
            QD_Emit(a + startOffset, startColor, 0, stream);
            QD_Emit(b - endOffset, endColor, 0, stream);
            QD_Emit(b + endOffset, endColor, 0, stream);
        }

        float4 frag(QD_Fragment i) : SV_Target { return i.color; }
        float4 fragBehind(QD_Fragment i) : SV_Target { return i.color * _QD_ZTestFailColor; }
        ENDCG

        Pass
        {
            ZTest LEqual
            CGPROGRAM
            #pragma target 4.5
            #pragma multi_compile __ AlphaFadeOut
            #pragma vertex QD_vert
            #pragma geometry geom
            #pragma fragment frag
            ENDCG
        }

        Pass
        {
            ZTest Greater
            CGPROGRAM
            #pragma target 4.5
            #pragma multi_compile __ AlphaFadeOut
            #pragma vertex QD_vert
            #pragma geometry geom
            #pragma fragment fragBehind
            ENDCG
        }
    }
}
