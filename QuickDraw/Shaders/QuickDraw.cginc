// Shared code of the QuickDraw shaders. What they read is fixed by the C# code: the globals that
// QuickDrawRenderer.Render sets, and each renderer's _Items laid out as in BufferTypes.cs.
#ifndef QUICKDRAW_INCLUDED
#define QUICKDRAW_INCLUDED

#include "UnityCG.cginc"

StructuredBuffer<float4x4> _QD_Matrices;
float4 _QD_ZTestFailColor;
float _QD_PixelSizeMultiplier;
float _QD_MaxPoint3DPixelWidth;
float _QD_MaxIcon3DPixelWidth;

// Line in BufferTypes.cs, read by both line shaders.
struct QD_Line
{
    float3 start;
    float startWidth;
    float3 end;
    float endWidth;
    uint startColor;
    uint endColor;
    uint matrixIndex;
};

struct QD_Vertex
{
    uint id : TEXCOORD0;
};

struct QD_Fragment
{
    float4 position : SV_POSITION;
    float4 color : COLOR;
    float3 uv : TEXCOORD0; // z: texture array slice
};

// Points topology: one item a vertex, expanded by the geometry shader.
QD_Vertex QD_vert(uint id : SV_VertexID)
{
    QD_Vertex o;
    o.id = id;
    return o;
}

// Color32 is one uint, r in the low byte.
float4 QD_UnpackColor(uint c)
{
    return float4(c & 0xFF, (c >> 8) & 0xFF, (c >> 16) & 0xFF, c >> 24) / 255.0;
}

// An item's matrixIndex picks its matrix, applied before the camera's.
float3 QD_ToWorld(float3 position, uint matrixIndex)
{
    return mul(_QD_Matrices[matrixIndex], float4(position, 1)).xyz;
}

float4 QD_WorldToClip(float3 world)
{
    return mul(UNITY_MATRIX_VP, float4(world, 1));
}

// World size of one pixel at a clip position.
float QD_PixelWorldSize(float4 clip)
{
    return 2.0 * clip.w / (_ScreenParams.y * UNITY_MATRIX_P._m11);
}

// A negative size is in pixels, a positive one in world units (at most maxPixels on screen).
float QD_ToPixels(float size, float4 clip, float maxPixels)
{
    return size < 0 ? -size * _QD_PixelSizeMultiplier : min(size / QD_PixelWorldSize(clip), maxPixels);
}

// AlphaFadeOut: widths under one pixel fade by alpha instead.
void QD_FadeOut(inout float pixels, inout float4 color)
{
#ifdef AlphaFadeOut
    if (pixels < 1)
    {
        color.a *= pixels;
        pixels = 1;
    }
#endif
}

float2 QD_PixelsToClip(float2 pixels, float w)
{
    return pixels * 2.0 / _ScreenParams.xy * w;
}

void QD_Emit(float4 position, float4 color, float3 uv, inout TriangleStream<QD_Fragment> stream)
{
    QD_Fragment o;
    o.position = position;
    o.color = color;
    o.uv = uv;
    stream.Append(o);
}

// A camera-facing quad of halfPixels around a clip position.
void QD_EmitScreenQuad(float4 center, float2 halfPixels, float4 color, float slice, inout TriangleStream<QD_Fragment> stream)
{
    float2 e = QD_PixelsToClip(halfPixels, center.w);
    QD_Emit(center + float4(-e.x, -e.y, 0, 0), color, float3(0, 0, slice), stream);
    QD_Emit(center + float4(-e.x, e.y, 0, 0), color, float3(0, 1, slice), stream);
    QD_Emit(center + float4(e.x, -e.y, 0, 0), color, float3(1, 0, slice), stream);
    QD_Emit(center + float4(e.x, e.y, 0, 0), color, float3(1, 1, slice), stream);
}

// A quad in world space from its center and half axes.
void QD_EmitWorldQuad(float3 center, float3 right, float3 up, float4 color, float slice, inout TriangleStream<QD_Fragment> stream)
{
    QD_Emit(QD_WorldToClip(center - right - up), color, float3(0, 0, slice), stream);
    QD_Emit(QD_WorldToClip(center - right + up), color, float3(0, 1, slice), stream);
    QD_Emit(QD_WorldToClip(center + right - up), color, float3(1, 0, slice), stream);
    QD_Emit(QD_WorldToClip(center + right + up), color, float3(1, 1, slice), stream);
}

// A round point of the given size (see QD_ToPixels).
void QD_EmitPoint(float3 world, float size, uint color, inout TriangleStream<QD_Fragment> stream)
{
    float4 clip = QD_WorldToClip(world);
    float pixels = QD_ToPixels(size, clip, _QD_MaxPoint3DPixelWidth);
    float4 c = QD_UnpackColor(color);
    QD_FadeOut(pixels, c);
    QD_EmitScreenQuad(clip, pixels * 0.5, c, 0, stream);
}

float4 QD_RoundFragment(QD_Fragment i)
{
    clip(1 - length(i.uv.xy * 2 - 1));
    return i.color;
}

#endif
