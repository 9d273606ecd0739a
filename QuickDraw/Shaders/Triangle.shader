// Solids: vertex i is Vertex item i (BufferTypes.cs). Passes 0 and 1 are double-sided, 2 and 3 cull back faces;
// 1 and 3 draw what is behind obstacles, tinted.
Shader "QuickDraw/Triangle"
{
    SubShader
    {
        Tags { "Queue" = "Transparent" "RenderType" = "Transparent" }
        Blend SrcAlpha OneMinusSrcAlpha
        ZWrite Off

        CGINCLUDE
        #include "QuickDraw.cginc"

        struct QD_TriangleVertex
        {
            float3 position;
            uint matrixIndex;
            uint color;
        };

        StructuredBuffer<QD_TriangleVertex> _Items;

        QD_Fragment vert(uint id : SV_VertexID)
        {
            QD_TriangleVertex v = _Items[id];
            QD_Fragment o;
            o.position = QD_WorldToClip(QD_ToWorld(v.position, v.matrixIndex));
            o.color = QD_UnpackColor(v.color);
            o.uv = 0;
            return o;
        }

        float4 frag(QD_Fragment i) : SV_Target { return i.color; }
        float4 fragBehind(QD_Fragment i) : SV_Target { return i.color * _QD_ZTestFailColor; }
        ENDCG

        Pass
        {
            ZTest LEqual
            Cull Off
            CGPROGRAM
            #pragma target 4.5
            #pragma vertex vert
            #pragma fragment frag
            ENDCG
        }

        Pass
        {
            ZTest Greater
            Cull Off
            CGPROGRAM
            #pragma target 4.5
            #pragma vertex vert
            #pragma fragment fragBehind
            ENDCG
        }

        Pass
        {
            ZTest LEqual
            Cull Back
            CGPROGRAM
            #pragma target 4.5
            #pragma vertex vert
            #pragma fragment frag
            ENDCG
        }

        Pass
        {
            ZTest Greater
            Cull Back
            CGPROGRAM
            #pragma target 4.5
            #pragma vertex vert
            #pragma fragment fragBehind
            ENDCG
        }
    }
}
