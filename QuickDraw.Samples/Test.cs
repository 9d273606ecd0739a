/*
 * Draws icons, points and square frames side by side to compare pixel-sized drawing with
 * world-sized drawing. It then repeats some of them after shifting the matrix up by worldSize.
 */
using UnityEngine;
using static QuickDraw.QDraw;
using Color = UnityEngine.Color;

namespace QuickDraw.Samples
{
    [ExecuteAlways]
    class Test : MonoBehaviour
    {
        public Mesh mesh;
        public Texture2DArray icons;
        public Texture2DArray font;

        public string iconName = "unknown";
        public float pixelSize = 64;
        public float worldSize = 0.5f;

        void Update()
        {
            // Set default matrix
            Matrix = transform.localToWorldMatrix;

            // Set default sizes for this test
            MaxPoint3DPixelWidth = pixelSize;
            MaxIcon3DPixelSize = pixelSize;

            // Draw frames and icons
            Vector3 pos1 = new Vector3(0, 0, 0);
            Vector3 pos2 = new Vector3(worldSize, 0, 0);
            Vector3 pos3 = new Vector3(worldSize * 2, 0, 0);
            DrawFrame(pos2, worldSize, Color.magenta);
            DrawFrame(pos3, worldSize, Color.yellow);
            Icon(iconName, pos1, pixelSize, Color.cyan);
            Icon3D(iconName, pos2, worldSize, Color.magenta);
            Icon3D(iconName, pos3, Vector3.forward, Vector3.up, worldSize, Color.yellow);

            // Draw shifted frames and icons
            Matrix *= Matrix4x4.Translate(new Vector3(0, worldSize, 0));
            DrawFrame(pos2, worldSize, Color.magenta);
            Point(pos1, pixelSize, Color.cyan);
            Point3D(pos2, worldSize, Color.magenta);
        }

        void DrawFrame(Vector3 center, float size, Color color)
        {
            // The corner sits half a side below and to the left of the center. With size 0.5 and
            // center (0.5, 0, 0), the square runs from (0.25, -0.25) to (0.75, 0.25) in the XY
            // plane.
            Quad(center - new Vector3(size, size, 0) / 2, new Vector3(size, 0, 0), new Vector3(0, size, 0), color);
        }
    }
}
