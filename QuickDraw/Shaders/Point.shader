// Point and Point3D: one Point (BufferTypes.cs) a vertex, expanded to a round camera-facing quad.
Shader "QuickDraw/Point"
{
    SubShader
    {
        Tags { "Queue" = "Transparent" "RenderType" = "Transparent" }
        Blend SrcAlpha OneMinusSrcAlpha
        ZWrite Off
        Cull Off

        CGINCLUDE
        #include "QuickDraw.cginc"

        struct QD_Point
        {
            float3 center;
            float width;
            uint color;
            uint matrixIndex;
        };

        StructuredBuffer<QD_Point> _Items;

        [maxvertexcount(4)]
        void geom(point QD_Vertex input[1], inout TriangleStream<QD_Fragment> stream)
        {
            QD_Point p = _Items[input[0].id];
            QD_EmitPoint(QD_ToWorld(p.center, p.matrixIndex), p.width, p.color, stream);
        }

        float4 frag(QD_Fragment i) : SV_Target { return QD_RoundFragment(i); }
        float4 fragBehind(QD_Fragment i) : SV_Target { return QD_RoundFragment(i) * _QD_ZTestFailColor; }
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
