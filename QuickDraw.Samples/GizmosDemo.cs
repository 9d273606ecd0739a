/*
 * Draws the same set of primitives twice, side by side, to compare QDraw with Unity's Gizmos API.
 * Update draws one row with QDraw every frame. OnDrawGizmos draws a second row three units lower
 * with the matching Gizmos.DrawXXX calls. Both rows use the object's localToWorldMatrix, so they
 * rotate together while playing. QDraw.Text3D labels both rows, which keeps the text identical and
 * makes only the primitives differ.
 */
using QuickDraw;
using UnityEngine;

namespace QuickDraw.Samples
{
    /// <summary>
    /// Demo that compares Gizmos usage with QuickDraw.
    /// </summary>
    [ExecuteInEditMode]
    internal class GizmosDemo : MonoBehaviour
    {
        /// <summary>
        /// The QDraw row uses quickDraw. The gizmos color goes to both Gizmos.color and
        /// QDraw.Color, so the Gizmos row's QDraw labels match its shapes.
        /// </summary>
        public Color           quickDraw = Color.yellow;
        public Color           gizmos    = Color.cyan;
        /// <summary>
        /// Both rows draw sampleMesh. Only DrawGUITexture uses sampleIcon, standing in for Icon3D.
        /// </summary>
        public Mesh            sampleMesh;
        public Texture2D       sampleIcon;
        /// <summary>
        /// Each row draws the frustum of its own camera.
        /// </summary>
        public Camera          quickDrawCamera;
        public Camera          gizmosCamera;

        void Update()
        {
            // ExecuteInEditMode makes Update run in the editor too, but the spin (100 degrees per
            // second around local Y) only happens in play mode.
            if (Application.isPlaying) {
                // Rotate the demo root
                transform.Rotate(0f, 100f * Time.deltaTime, 0f);
            }

            // Every position below is in the demo object's local space.
            QDraw.Matrix = transform.localToWorldMatrix;
            QDraw.Color = quickDraw;

            // This text should be in the center of the visual display
            QDraw.Text3D("Rendered with QDraw.XXX", new Vector3(0f, 6f, 0f), 0.45f);

            // The row starts at x = -7 and usually moves 2 units per item, so the items sit at x =
            // -7, -5, -3, -1, 3 and 7.
            Vector3 spot = new Vector3(-7f, 3f, 0f);
            Vector3 step = new Vector3(2f, 0f, 0f);
            Color   translucent = new Color(1f, 1f, 0f, 0.5f);

            QDraw.Icon3D(0, spot, 1f);
            QDraw.Text3D("Icon3D", spot + Vector3.up, 0.25f);
            spot += step;

            QDraw.Line(spot, spot + Vector3.forward);
            QDraw.Text3D("Line", spot + Vector3.up, 0.25f);
            spot += step;

            QDraw.Ray(spot, Vector3.forward);
            QDraw.Text3D("Ray", spot + Vector3.up, 0.25f);
            spot += step;

            QDraw.Cube(spot, Vector3.one);
            QDraw.SolidCube(spot, Vector3.one, translucent);
            QDraw.Text3D("Cube + SolidCube", spot + Vector3.up, 0.25f);
            // Cube and sphere are drawn twice (wire plus translucent solid), so they get a double
            // step of 4 units.
            spot += step * 2f;

            QDraw.Sphere(spot, 0.5f);
            QDraw.SolidSphere(spot, 0.5f, translucent);
            QDraw.Text3D("Sphere + SolidSphere", spot + Vector3.up, 0.25f);
            spot += step * 2f;

            QDraw.SolidMesh(sampleMesh, spot, translucent);
            QDraw.Mesh(sampleMesh, spot);
            QDraw.Text3D("Mesh + SolidMesh", spot + Vector3.up, 0.25f);

            var camera = quickDrawCamera;
            // The Push scope keeps the camera's matrix to the frustum and its label; the object
            // matrix comes back afterwards.
            using (QDraw.Push())
            {
                QDraw.Matrix = camera.transform.localToWorldMatrix;
                QDraw.Frustum(quickDrawCamera);
                QDraw.Text3D("Frustum", Vector3.forward, 0.25f);
            }
        }

        void OnDrawGizmos()
        {
            // Gizmos and QDraw keep separate matrices and colors, so both are set.
            Gizmos.matrix = transform.localToWorldMatrix;
            QDraw.Matrix = transform.localToWorldMatrix;
            Gizmos.color = gizmos;
            QDraw.Color = gizmos;

            // This text should be low in the center of the visual display
            QDraw.Text3D("Rendered with Gizmos.DrawXXX", new Vector3(0f, -3f, 0f), 0.45f);

            // This row sits at y = 0, three units under the QDraw row, with the same x positions.
            Vector3 spot = new Vector3(-7f, 0f, 0f);
            Vector3 step = new Vector3(2f, 0f, 0f);

            // There is no Gizmos.DrawIcon3D in Unity API.
            Gizmos.DrawGUITexture(new Rect(-8f, 0f, 1f, -1f), sampleIcon);
            QDraw.Text3D("DrawGUITexture", spot + Vector3.up, 0.25f);
            spot += step;

            Gizmos.DrawLine(spot, spot + Vector3.forward);
            QDraw.Text3D("DrawLine", spot + Vector3.up, 0.25f);
            spot += step;

            Gizmos.DrawRay(spot, Vector3.forward);
            QDraw.Text3D("DrawRay", spot + Vector3.up, 0.25f);
            spot += step;

            Gizmos.DrawCube(spot, Vector3.one);
            Gizmos.DrawWireCube(spot, Vector3.one);
            QDraw.Text3D("DrawCube + DrawWireCube", spot + Vector3.up, 0.25f);
            spot += step * 2f;

            Gizmos.DrawSphere(spot, 0.5f);
            Gizmos.DrawWireSphere(spot, 0.5f);
            QDraw.Text3D("DrawSphere + DrawWireSphere", spot + Vector3.up, 0.25f);
            spot += step * 2f;

            Gizmos.DrawMesh(sampleMesh, spot);
            Gizmos.DrawWireMesh(sampleMesh, spot);
            QDraw.Text3D("DrawMesh + DrawWireMesh", spot + Vector3.up, 0.25f);

            var camera = gizmosCamera;
            // The frustum is drawn at the origin of the camera's own space, using the camera's
            // field of view, clip planes and aspect.
            Gizmos.matrix = camera.transform.localToWorldMatrix;
            Gizmos.DrawFrustum(Vector3.zero, camera.fieldOfView, camera.farClipPlane, camera.nearClipPlane, camera.aspect);

            // Gizmos.matrix is shared Gizmos state, so it is put back to identity once the frustum
            // is drawn.
            Gizmos.matrix = Matrix4x4.identity;
            using (QDraw.Push())
            {
                QDraw.Matrix = camera.transform.localToWorldMatrix;
                QDraw.Text3D("DrawFrustum", Vector3.forward, 0.25f);
            }
        }
    }
}
