/*
 * Pins each field to a fixed byte offset: width at 0, the four-byte color at 4 and the matrix
 * index at 8.
 */
using System.Runtime.InteropServices;
using UnityEngine;

namespace QuickDraw
{
    [StructLayout(LayoutKind.Explicit)]
    struct LineAttributes
    {
        [FieldOffset(0)] internal float width;
        [FieldOffset(4)] internal Color32 color;
        [FieldOffset(8)] internal int matrixIndex;
    }
}
