/*
 * Defines fixed-layout value types for lines, points, characters, icons and vertices, each with
 * explicit byte offsets so its memory layout is exact and it suits unmanaged storage such as
 * NativeBuffer<T>. Most of them carry a matrix index next to their geometry. Line is the only
 * public type: its public constructors set matrixIndex to 0, while the internal ones let library
 * code choose the index. Line16 and Line32 hold index pairs of two widths and can shift both
 * indices by one delta.
 */
using Unity.Collections;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace QuickDraw
{
    /// <summary>
    /// Two 16-bit indices packed into 4 bytes, with start at byte 0 and end at byte 2.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    internal struct Line16 : ILineIndexPair
    {
        [FieldOffset(0)] ushort start;
        [FieldOffset(2)] ushort end;

        public Line16(ushort start, ushort end)
        {
            this.start = start;
            this.end = end;
        }

        /// <summary>
        /// Both indices are shifted by the same delta; the sum is computed as int and truncated to
        /// ushort, so in an unchecked context it wraps modulo 65536, e.g. start 65530 with delta 10
        /// becomes 4.
        /// </summary>
        public void Add(int delta)
        {
            start = (ushort)(start + delta);
            end = (ushort)(end + delta);
        }
    }

    /// <summary>
    /// Same pair as Line16 but with 32-bit indices, 8 bytes in total, allowing indices above 65535.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    internal struct Line32 : ILineIndexPair
    {
        [FieldOffset(0)] uint start;
        [FieldOffset(4)] uint end;

        public Line32(uint start, uint end)
        {
            this.start = start;
            this.end = end;
        }

        /// <summary>
        /// uint plus int is computed as long and then truncated to uint, so a negative delta larger
        /// than the index wraps, e.g. start 2 with delta -3 becomes 4294967295.
        /// </summary>
        public void Add(int delta)
        {
            start = (uint)(start + delta);
            end = (uint)(end + delta);
        }
    }

    /// <summary>
    /// 8-byte record with the radius at byte 0 and the matrix index at byte 4.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    readonly struct BatchedPoint
    {
        [FieldOffset(0)] readonly float radius;

        [FieldOffset(4)] readonly uint matrixIndex;

        /// <summary>
        /// The int matrix index is reinterpreted as uint, so a negative value such as -1 is stored
        /// as 4294967295.
        /// </summary>
        public BatchedPoint(float radius, int matrixIndex)
        {
            this.radius = radius;
            this.matrixIndex = (uint)matrixIndex;
        }
    }

    /// <summary>
    /// 32-byte record for one glyph: a 16-byte Vector4, a 4-byte color, then three 4-byte fields.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    readonly struct Character
    {
        [FieldOffset(0)] readonly Vector4 center;

        [FieldOffset(16)] readonly Color32 color;

        [FieldOffset(20)] readonly uint charIndex;

        [FieldOffset(24)] readonly uint matrixIndex;
        [FieldOffset(28)] readonly float height;

        public Character(Vector3 center, float relativeShift, Color32 color, float height, char character, int matrixIndex)
        {
            // relativeShift is packed into w, so the position and the shift share one 16-byte
            // slot.
            this.center = new Vector4(center.x, center.y, center.z, relativeShift);
            this.color = color;
            // The char converts implicitly to its UTF-16 code unit value, e.g. 'A' is stored as
            // 65.
            charIndex = character;
            this.matrixIndex = (uint)matrixIndex;
            this.height = height;
        }
    }

    /// <summary>
    /// 52-byte record; normal and up follow center and size with no padding, since each Vector3 is
    /// three packed floats.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    readonly struct Icon
    {
        [FieldOffset(0)] readonly Vector3 center;

        [FieldOffset(12)] readonly float size;

        [FieldOffset(16)] readonly Vector3 normal;

        [FieldOffset(28)] readonly Vector3 up;

        [FieldOffset(40)] readonly Color32 color;

        [FieldOffset(44)] readonly uint matrixIndex;
        [FieldOffset(48)] readonly uint index;

        public Icon(Vector3 center, Color32 color, float size, int index, int matrixIndex)
        {
            this.center = center;
            this.color = color;
            // A struct constructor must assign every field, so this overload, which takes no
            // orientation, sets both vectors to zero.
            this.normal = this.up = Vector3.zero;
            this.size = size;
            this.matrixIndex = (uint)matrixIndex;
            this.index = (uint)index;
        }

        /// <summary>
        /// Overload that carries explicit normal and up vectors, stored exactly as given.
        /// </summary>
        public Icon(Vector3 center, Color32 color, float size, int index, Vector3 normal, Vector3 up, int matrixIndex)
        {
            this.center = center;
            this.color = color;
            this.normal = normal;
            this.up = up;
            this.size = size;
            this.matrixIndex = (uint)matrixIndex;
            this.index = (uint)index;
        }
    }

    /// <summary>
    /// Represents a Line that can be drawn, potentially with differing start/end width/color.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct Line
    {
        /// <summary>
        /// 44-byte layout: start point and width, end point and width, the two colors, then the
        /// matrix index at byte 40.
        /// </summary>
        [FieldOffset(0)] public Vector3 start;
        [FieldOffset(12)] public float startWidth;
        [FieldOffset(16)] public Vector3 end;
        [FieldOffset(28)] public float endWidth;

        [FieldOffset(32)] public Color32 startColor;
        [FieldOffset(36)] public Color32 endColor;

        /// <summary>
        /// Internal, so outside code can only get 0 here through the public constructors.
        /// </summary>
        [FieldOffset(40)] internal int matrixIndex;

        /// <summary>
        /// The internal overloads match the public ones but also take a matrix index; this one uses
        /// one color and one width for both ends.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal Line(Vector3 start, Vector3 end, float width, Color32 color, int matrixIndex)
        {
            this.start = start;
            this.end = end;
            startColor = endColor = color;
            startWidth = endWidth = width;
            this.matrixIndex = matrixIndex;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal Line(Vector3 start, Vector3 end, float width, Color32 startColor, Color32 endColor, int matrixIndex)
        {
            this.start = start;
            this.end = end;
            this.startColor = startColor;
            this.endColor = endColor;
            startWidth = endWidth = width;
            this.matrixIndex = matrixIndex;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal Line(Vector3 start, Vector3 end, Color32 color, float startWidth, float endWidth, int matrixIndex)
        {
            this.start = start;
            this.end = end;
            this.startColor = this.endColor = color;
            this.startWidth = startWidth;
            this.endWidth = endWidth;
            this.matrixIndex = matrixIndex;
        }

        /// <summary>
        /// The fully explicit form, with width and color given separately for each end.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal Line(Vector3 start, Vector3 end, float startWidth, float endWidth, Color32 startColor, Color32 endColor, int matrixIndex)
        {
            this.start = start;
            this.end = end;
            this.startColor = startColor;
            this.endColor = endColor;
            this.startWidth = startWidth;
            this.endWidth = endWidth;
            this.matrixIndex = matrixIndex;
        }

        /// <summary>
        /// The public overloads fix matrixIndex at 0; the four of them differ only in whether width
        /// and color are shared by both ends or given per end.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Line(Vector3 start, Vector3 end, float width, Color32 color)
        {
            this.start = start;
            this.end = end;
            startColor = endColor = color;
            startWidth = endWidth = width;
            this.matrixIndex = 0;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Line(Vector3 start, Vector3 end, float width, Color32 startColor, Color32 endColor)
        {
            this.start = start;
            this.end = end;
            this.startColor = startColor;
            this.endColor = endColor;
            startWidth = endWidth = width;
            this.matrixIndex = 0;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Line(Vector3 start, Vector3 end, float startWidth, float endWidth, Color32 color)
        {
            this.start = start;
            this.end = end;
            startColor = endColor = color;
            this.startWidth = startWidth;
            this.endWidth = endWidth;
            this.matrixIndex = 0;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Line(Vector3 start, Vector3 end, float startWidth, float endWidth, Color32 startColor, Color32 endColor)
        {
            this.start = start;
            this.end = end;
            this.startColor = startColor;
            this.endColor = endColor;
            this.startWidth = startWidth;
            this.endWidth = endWidth;
            this.matrixIndex = 0;
        }
    }

    /// <summary>
    /// 24-byte record: center and width fill the first 16 bytes, followed by the color and the
    /// matrix index.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    readonly struct Point
    {
        [FieldOffset(0)] readonly Vector3 center;
        [FieldOffset(12)] readonly float width;

        [FieldOffset(16)] readonly Color32 color;

        [FieldOffset(20)] readonly uint matrixIndex;

        public Point(Vector3 center, Color32 color, float width, int matrixIndex)
        {
            this.center = center;
            this.color = color;
            this.width = width;
            this.matrixIndex = (uint)matrixIndex;
        }
    }

    /// <summary>
    /// 20-byte record; unlike the other types it keeps matrixIndex as a signed int and places it
    /// before the color.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    struct Vertex
    {
        [FieldOffset(0)] internal Vector3 position;
        [FieldOffset(12)] internal int matrixIndex;
        [FieldOffset(16)] internal Color32 color;

        public Vertex(Vector3 position, Color32 color, int matrixIndex)
        {
            this.position = position;
            this.color = color;
            this.matrixIndex = matrixIndex;
        }
    }
}
