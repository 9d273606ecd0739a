// Icons: one Icon (BufferTypes.cs) a vertex. Without a normal it faces the camera (a negative size is in pixels,
// a positive one in world units); with one it lies in the plane of its normal and up. Its index is the slice of _Icons.
Shader "QuickDraw/Icon"
{
    SubShader
    {
        Tags { "Queue" = "Transparent" "RenderType" = "Transparent" }
        Blend SrcAlpha OneMinusSrcAlpha
        ZWrite Off
        Cull Off

        CGINCLUDE
        #include "QuickDraw.cginc"

        struct QD_Icon
        {
            float3 center;
            float size;
            float3 normal;
            float3 up;
            uint color;
            uint matrixIndex;
            uint index;
        };

        StructuredBuffer<QD_Icon> _Items;
        UNITY_DECLARE_TEX2DARRAY(_Icons);

        [maxvertexcount(4)]
        void geom(point QD_Vertex input[1], inout TriangleStream<QD_Fragment> stream)
        {
            QD_Icon icon = _Items[input[0].id];
            float3 world = QD_ToWorld(icon.center, icon.matrixIndex);
            float4 clip = QD_WorldToClip(world);
            float4 color = QD_UnpackColor(icon.color);
            if (dot(icon.normal, icon.normal) == 0)
            {
                QD_EmitScreenQuad(clip, QD_ToPixels(icon.size, clip, _QD_MaxIcon3DPixelWidth) * 0.5, color, icon.index, stream);
                return;
            }
            float3x3 m = (float3x3)_QD_Matrices[icon.matrixIndex];
            float3 normal = normalize(mul(m, icon.normal));
            float3 right = normalize(cross(normal, mul(m, icon.up)));
            float3 up = cross(right, normal);
            float halfSize = 0.5 * icon.size * min(1, _QD_MaxIcon3DPixelWidth * QD_PixelWorldSize(clip) / icon.size);
            QD_EmitWorldQuad(world, right * halfSize, up * halfSize, color, icon.index, stream);
        }

        float4 frag(QD_Fragment i) : SV_Target { return UNITY_SAMPLE_TEX2DARRAY(_Icons, i.uv) * i.color; }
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
