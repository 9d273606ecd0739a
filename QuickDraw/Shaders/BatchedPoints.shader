// Points and Points3D: _Positions (float3 or float4 by keyword), _Colors and _Extras (BatchedPoint: the size and
// matrixIndex) hold one point each, expanded to a round camera-facing quad.
Shader "QuickDraw/BatchedPoints"
{
    SubShader
    {
        Tags { "Queue" = "Transparent" "RenderType" = "Transparent" }
        Blend SrcAlpha OneMinusSrcAlpha
        ZWrite Off
        Cull Off

        CGINCLUDE
        #include "QuickDraw.cginc"

        struct QD_BatchedPoint
        {
            float radius;
            uint matrixIndex;
        };

#ifdef Vector4
        StructuredBuffer<float4> _Positions;
#else
        StructuredBuffer<float3> _Positions;
#endif
        StructuredBuffer<uint> _Colors;
        StructuredBuffer<QD_BatchedPoint> _Extras;

        [maxvertexcount(4)]
        void geom(point QD_Vertex input[1], inout TriangleStream<QD_Fragment> stream)
        {
            uint id = input[0].id;
            QD_BatchedPoint extra = _Extras[id];
            QD_EmitPoint(QD_ToWorld(_Positions[id].xyz, extra.matrixIndex), extra.radius, _Colors[id], stream);
        }

        float4 frag(QD_Fragment i) : SV_Target { return QD_RoundFragment(i); }
        float4 fragBehind(QD_Fragment i) : SV_Target { return QD_RoundFragment(i) * _QD_ZTestFailColor; }
        ENDCG

        Pass
        {
            ZTest LEqual
            CGPROGRAM
            #pragma target 4.5
            #pragma multi_compile Vector3 Vector4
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
            #pragma multi_compile Vector3 Vector4
            #pragma multi_compile __ AlphaFadeOut
            #pragma vertex QD_vert
            #pragma geometry geom
            #pragma fragment fragBehind
            ENDCG
        }
    }
}
