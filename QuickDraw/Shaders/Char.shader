// Text3D: one Character (BufferTypes.cs) a vertex, a camera-facing quad of its height and _AspectRatio, shifted
// along the camera's right by its relative shift (center.w) in character widths plus _GapBetweenChars. Its
// character code is the slice of _Chars.
Shader "QuickDraw/Char"
{
    SubShader
    {
        Tags { "Queue" = "Transparent" "RenderType" = "Transparent" }
        Blend SrcAlpha OneMinusSrcAlpha
        ZWrite Off
        Cull Off

        CGINCLUDE
        #include "QuickDraw.cginc"

        struct QD_Character
        {
            float4 center;
            uint color;
            uint charIndex;
            uint matrixIndex;
            float height;
        };

        StructuredBuffer<QD_Character> _Items;
        UNITY_DECLARE_TEX2DARRAY(_Chars);
        float _AspectRatio;
        float _GapBetweenChars;

        [maxvertexcount(4)]
        void geom(point QD_Vertex input[1], inout TriangleStream<QD_Fragment> stream)
        {
            QD_Character c = _Items[input[0].id];
            float3 right = UNITY_MATRIX_V[0].xyz, up = UNITY_MATRIX_V[1].xyz;
            float width = c.height * _AspectRatio;
            float3 world = QD_ToWorld(c.center.xyz, c.matrixIndex) + right * c.center.w * (width + _GapBetweenChars * c.height);
            QD_EmitWorldQuad(world, right * width * 0.5, up * c.height * 0.5, QD_UnpackColor(c.color), c.charIndex, stream);
        }

        float4 frag(QD_Fragment i) : SV_Target { return UNITY_SAMPLE_TEX2DARRAY(_Chars, i.uv) * i.color; }
        float4 fragBehind(QD_Fragment i) : SV_Target { return frag(i) * _QD_ZTestFailColor; }
        ENDCG

        Pass
        {
            ZTest LEqual
            CGPROGRAM
            #pragma target 4.5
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
            #pragma vertex QD_vert
            #pragma geometry geom
            #pragma fragment fragBehind
            ENDCG
        }
    }
}
