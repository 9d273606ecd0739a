// World-space lines: one Line (BufferTypes.cs) a vertex, expanded to a camera-facing quad whose widths are in
// world units; width and colour go from start to end.
Shader "QuickDraw/LineWS"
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
            float3 a = QD_ToWorld(l.start, l.matrixIndex);
            float3 b = QD_ToWorld(l.end, l.matrixIndex);
            float3 across = cross(b - a, _WorldSpaceCameraPos - a);
            float3 side = length(across) > 0 ? normalize(across) : float3(0, 1, 0);

            float4 startColor = QD_UnpackColor(l.startColor), endColor = QD_UnpackColor(l.endColor);
            float startPixelSize = QD_PixelWorldSize(QD_WorldToClip(a)), endPixelSize = QD_PixelWorldSize(QD_WorldToClip(b));
            float startPixels = l.startWidth / startPixelSize, endPixels = l.endWidth / endPixelSize;
            QD_FadeOut(startPixels, startColor);
            QD_FadeOut(endPixels, endColor);

            float3 startOffset = side * startPixels * startPixelSize * 0.5;
            float3 endOffset = side * endPixels * endPixelSize * 0.5;
            QD_Emit(QD_WorldToClip(a - startOffset), startColor, 0, stream);
            QD_Emit(QD_WorldToClip(a + startOffset), startColor, 0, stream);
            QD_Emit(QD_WorldToClip(b - endOffset), endColor, 0, stream);
            QD_Emit(QD_WorldToClip(b + endOffset), endColor, 0, stream);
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
