using UnityEngine;
using static UnityEngine.Mathf;
using static QuickDraw.QDraw;
using Color = UnityEngine.Color;

namespace QuickDraw.Samples
{
    /// <summary>
    /// Runs in edit mode too. Camera control happens only while playing.
    /// </summary>
    [ExecuteAlways]
    class SimpleMeshInspector : DemoBase
    {
        [Header("Mesh")]
        public Mesh mesh;

        [Header("Vertices")]
        public Color vertexColor = Color.yellow;
        public Color vertexLineColor = new Color(1, 1, 0, 0.05f);
        public float vertexPointSize = 10;

        [Header("Triangles")]
        public float edgeWidth = 2;
        public Color arcColor = Color.cyan;
        public Color triangleIndexColor = Color.cyan;

        [Header("Normals")]
        public Color normalColor = new Color(0, 1, 0, 0.5f);

        Mesh cachedMesh;
        Vector3[] positions;
        Vector3[] normals;
        int[] indices;

        void Update()
        {
            if (Application.isPlaying)
                ControlCamera();

            // Check mesh existence
            if (mesh == null)
                return;

            // Arrays are copied only when a different mesh is assigned. Changes to the same mesh's
            // data are not picked up until another mesh is assigned.
            if (cachedMesh != mesh)
            {
                // Extract mesh data
                positions = mesh.vertices;
                normals = mesh.normals;
                indices = mesh.triangles;
                cachedMesh = mesh;
            }

            // Set draw matrix to this object transform
            Matrix = transform.localToWorldMatrix;

            // Draw complete 3D mesh
            using (Push())
            {
                LineWidth = edgeWidth;
                QDraw.Mesh(mesh);
            }

            // Draw vertices
            for (int i = 0; i < positions.Length; i++)
                Point(positions[i], vertexPointSize, vertexColor);

            // Draw triangles
            for (int i = 0; i < indices.Length; i += 3)
            {
                // Get vertex indices
                int idx0 = indices[i], idx1 = indices[i + 1], idx2 = indices[i + 2];

                // Get vertex positions
                Vector3 pa = positions[idx0], pb = positions[idx1], pc = positions[idx2];

                // Get inscribed circle
                (Vector3 center, float radius) = GetInscribedCircle(ref pa, ref pb, ref pc);

                // Get normal and arc radius
                Vector3 normal = Vector3.Cross(pa - pb, pb - pc).normalized;
                // Half the inradius keeps the arc, and the labels placed around it, inside the
                // triangle's inscribed circle.
                float arcRadius = radius / 2;

                DrawTriangle(ref i, ref pa, ref pc, ref center, ref radius, ref normal, ref arcRadius);
                DrawVertex(idx0, ref center, ref radius, ref arcRadius);
                DrawVertex(idx1, ref center, ref radius, ref arcRadius);
                DrawVertex(idx2, ref center, ref radius, ref arcRadius);
            }
        }

        void DrawTriangle(ref int i, ref Vector3 pa, ref Vector3 pc, ref Vector3 center,
            ref float radius, ref Vector3 normal, ref float arcRadius)
        {
            // Draw index
            float textSize = radius / 4;
            // i steps by 3, so i / 3 is the triangle index.
            Text3D(i / 3, center, textSize, triangleIndexColor);

            // Get arc angle
            float arcAngle = Vector3.SignedAngle(pa - center, pc - center, normal) * Deg2Rad;

            // SignedAngle gives -180 to 180 degrees. Wrapping negatives, for example -90 to 3π/2,
            // keeps the arc running forward from pa to pc around normal.
            if (arcAngle < 0)
                arcAngle += 2 * PI;

            // Draw arc around triangle
            DirectionalArc(center, normal, pa - center, arcRadius, arcAngle, arcColor);
        }

        void DrawVertex(int index, ref Vector3 center, ref float radius, ref float arcRadius)
        {
            Vector3 pos = positions[index];

            // Draw normal
            Arrow(pos, pos + normals[index] * radius, normalColor);

            // Get point on arc
            Vector3 dir = (pos - center).normalized;
            // 1.2 × arcRadius is 0.6 of the inradius, just outside the arc.
            Vector3 point = center + dir * arcRadius * 1.2f;

            // Draw vertex line
            Line(point, pos, vertexLineColor);

            // Draw vertex index
            float textSize = radius / 5;
            Text3D(index, point, textSize, vertexColor);
        }

        (Vector3 center, float radius) GetInscribedCircle(ref Vector3 pa, ref Vector3 pb, ref Vector3 pc)
        {
            float d1 = (pc - pb).magnitude;
            float d2 = (pc - pa).magnitude;
            float d3 = (pb - pa).magnitude;

            // Get inscribed radius
            float p = (d1 + d2 + d3) / 2;
            // Heron's formula. Three equal vertices give p = 0 and a NaN radius and center.
            // Collinear vertices give radius 0.
            float area = Sqrt(p * (p - d1) * (p - d2) * (p - d3));
            float radius = area / p;

            // Get inscribed center (https://math.stackexchange.com/a/988942/324569)
            float x4 = (d1 * pa.x + d2 * pb.x + d3 * pc.x) / (d1 + d2 + d3);
            float y4 = (d1 * pa.y + d2 * pb.y + d3 * pc.y) / (d1 + d2 + d3);
            float z4 = (d1 * pa.z + d2 * pb.z + d3 * pc.z) / (d1 + d2 + d3);
            Vector3 center = new Vector3(x4, y4, z4);

            return (center, radius);
        }
    }
}
