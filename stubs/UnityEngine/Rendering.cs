// Stand-in for Unity's rendering types (not Unity's code). The renderer is not rebuilt: Shader.Find reads the
// project's .shader files beside the build (their Shader "name" line and their Pass blocks), Material keeps what is
// set on it, ComputeBuffer keeps what SetData gave it, and Graphics.DrawProceduralNow records each draw.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Unity.Collections;

namespace UnityEngine
{
    public enum MeshTopology
    {
        Triangles = 0,
        Points = 5
    }

    /// <summary>One recorded draw: the shader and pass, and what the material and the globals held at that moment.</summary>
    public sealed class DrawCall
    {
        public string Shader { get; internal set; }
        public int Pass { get; internal set; }
        public MeshTopology Topology { get; internal set; }
        public int Count { get; internal set; }
        public Dictionary<string, ComputeBuffer> Buffers { get; internal set; }
        public Dictionary<string, float> Floats { get; internal set; }
        public Dictionary<string, Color> Colors { get; internal set; }
        public Dictionary<string, Texture> Textures { get; internal set; }
        public string[] Keywords { get; internal set; }

        public override string ToString() => $"{Shader} pass {Pass}: {Count}";
    }

    public sealed class Shader : Object
    {
        static Dictionary<string, Shader> shaders;
        static readonly Dictionary<string, ComputeBuffer> globalBuffers = new Dictionary<string, ComputeBuffer>();
        static readonly Dictionary<string, float> globalFloats = new Dictionary<string, float>();
        static readonly Dictionary<string, Color> globalColors = new Dictionary<string, Color>();

        internal int passCount;

        public static Shader Find(string name)
        {
            if (shaders == null)
            {
                shaders = new Dictionary<string, Shader>();
                foreach (var file in Directory.EnumerateFiles(AppContext.BaseDirectory, "*.shader", SearchOption.AllDirectories))
                {
                    var text = File.ReadAllText(file);
                    var shaderName = Regex.Match(text, "^\\s*Shader\\s+\"([^\"]+)\"", RegexOptions.Multiline);
                    if (shaderName.Success)
                        shaders[shaderName.Groups[1].Value] = new Shader { name = shaderName.Groups[1].Value, passCount = Regex.Matches(text, "^\\s*Pass\\b", RegexOptions.Multiline).Count };
                }
            }
            return shaders.TryGetValue(name, out var shader) ? shader : null;
        }

        public static void SetGlobalBuffer(string name, ComputeBuffer value) => globalBuffers[name] = value;
        public static void SetGlobalFloat(string name, float value) => globalFloats[name] = value;
        public static void SetGlobalColor(string name, Color value) => globalColors[name] = value;

        internal static void ClearGlobals()
        {
            globalBuffers.Clear();
            globalFloats.Clear();
            globalColors.Clear();
        }

        internal static DrawCall Record(Material material, int pass, MeshTopology topology, int count) => new DrawCall
        {
            Shader = material.shader.name, Pass = pass, Topology = topology, Count = count,
            Buffers = globalBuffers.Concat(material.buffers).ToDictionary(p => p.Key, p => p.Value),
            Floats = globalFloats.Concat(material.floats).ToDictionary(p => p.Key, p => p.Value),
            Colors = new Dictionary<string, Color>(globalColors),
            Textures = new Dictionary<string, Texture>(material.textures),
            Keywords = material.shaderKeywords
        };
    }

    public class Material : Object
    {
        internal readonly Dictionary<string, ComputeBuffer> buffers = new Dictionary<string, ComputeBuffer>();
        internal readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        internal readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        readonly List<string> keywords = new List<string>();

        public Material(Shader shader)
        {
            if (shader == null)
                throw new ArgumentNullException(nameof(shader));
            this.shader = shader;
        }

        public Shader shader { get; }
        public int passCount => shader.passCount;
        public Color color { get; set; } = Color.white;
        public string[] shaderKeywords => keywords.ToArray();

        public void EnableKeyword(string keyword)
        {
            if (!keywords.Contains(keyword))
                keywords.Add(keyword);
        }

        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
        public void SetBuffer(string name, ComputeBuffer value) => buffers[name] = value;
        public void SetFloat(string name, float value) => floats[name] = value;
        public void SetTexture(string name, Texture value) => textures[name] = value;

        public bool SetPass(int pass)
        {
            Graphics.current = (this, pass);
            return pass >= 0 && pass < passCount;
        }
    }

    public sealed class ComputeBuffer : IDisposable
    {
        byte[] data;
        bool released;

        public ComputeBuffer(int count, int stride)
        {
            this.count = count;
            this.stride = stride;
        }

        public int count { get; }
        public int stride { get; }

        public bool IsValid() => !released;

        public void Release() => released = true;
        public void Dispose() => Release();

        public unsafe void SetData<T>(NativeArray<T> data) where T : struct
        {
            long bytes = (long)data.Length * Unsafe.SizeOf<T>();
            if (released || bytes > (long)count * stride)
                throw new ArgumentException("SetData: the buffer is released or too small for the data");
            this.data ??= new byte[(long)count * stride];
            Marshal.Copy((IntPtr)data.buffer, this.data, 0, (int)bytes);
        }

        public void GetData(Array data)
        {
            var handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                int bytes = Math.Min(Marshal.SizeOf(data.GetType().GetElementType()) * data.Length, count * stride);
                Marshal.Copy(this.data ?? new byte[count * stride], 0, handle.AddrOfPinnedObject(), bytes);
            }
            finally
            {
                handle.Free();
            }
        }
    }

    public static class Graphics
    {
        internal static (Material material, int pass) current;

        /// <summary>
        /// The instance count is ignored here and each recorded draw keeps only the vertex count,
        /// whereas Unity draws instanceCount instances of the procedural geometry.
        /// </summary>
        public static void DrawProceduralNow(MeshTopology topology, int vertexCount, int instanceCount = 1) =>
            StandInEngine.Draws.Add(Shader.Record(current.material, current.pass, topology, vertexCount));

        /// <summary>
        /// This overload copies nothing in this stub, unlike Unity, which copies the texels of the
        /// given element and mip level from src to dst.
        /// </summary>
        public static void CopyTexture(Texture src, int srcElement, int srcMip, Texture dst, int dstElement, int dstMip) {}

        /// <summary>
        /// This overload also copies nothing here, whereas Unity copies the given pixel region
        /// between the textures.
        /// </summary>
        public static void CopyTexture(Texture src, int srcElement, int srcMip, int srcX, int srcY, int srcWidth, int srcHeight,
            Texture dst, int dstElement, int dstMip, int dstX, int dstY) {}
    }

    public enum TextureFormat
    {
        RGBA32 = 4
    }

    public enum TextureWrapMode
    {
        Repeat,
        Clamp
    }

    public enum FilterMode
    {
        Point,
        Bilinear
    }

    // Textures keep their sizes and settings; their pixels are the renderer's business.
    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public TextureFormat format => TextureFormat.RGBA32;
    }

    public sealed class Texture2DArray : Texture
    {
        /// <summary>
        /// The texture format, mip chain and linear flags are ignored in this stub, while Unity
        /// creates the array with them.
        /// </summary>
        public Texture2DArray(int width, int height, int depth, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
        }

        public Texture2DArray(int width, int height, int depth, TextureFormat textureFormat, bool mipChain, bool linear)
            : this(width, height, depth, textureFormat, mipChain) {}

        public int depth { get; }
    }

    public sealed class Mesh : Object
    {
        Vector3[] meshVertices = new Vector3[0];
        Vector3[] meshNormals = new Vector3[0];
        readonly List<int[]> subMeshes = new List<int[]>();

        public Vector3[] vertices { get => (Vector3[])meshVertices.Clone(); set => meshVertices = (Vector3[])value.Clone(); }
        public Vector3[] normals { get => (Vector3[])meshNormals.Clone(); set => meshNormals = (Vector3[])value.Clone(); }

        public int[] triangles
        {
            get => subMeshes.SelectMany(s => s).ToArray();
            set
            {
                // The indices are stored without being checked against the vertex count, unlike
                // Unity, which reports an error when an index points past the vertices.
                subMeshes.Clear();
                subMeshes.Add((int[])value.Clone());
            }
        }

        public int subMeshCount => subMeshes.Count;

        public void Clear()
        {
            meshVertices = new Vector3[0];
            meshNormals = new Vector3[0];
            subMeshes.Clear();
        }

        public void SetVertices(List<Vector3> inVertices) => meshVertices = inVertices.ToArray();
        public void SetNormals(List<Vector3> inNormals) => meshNormals = inNormals.ToArray();

        public void SetTriangles(List<int> triangles, int submesh)
        {
            // As with the triangles setter, the indices are not checked against the vertices here,
            // whereas Unity rejects indices that are out of range.
            while (subMeshes.Count <= submesh)
                subMeshes.Add(new int[0]);
            subMeshes[submesh] = triangles.ToArray();
        }

        public void GetVertices(List<Vector3> vertices)
        {
            vertices.Clear();
            vertices.AddRange(meshVertices);
        }

        public void GetIndices(List<int> indices, int submesh)
        {
            indices.Clear();
            indices.AddRange(subMeshes[submesh]);
        }

        public uint GetIndexStart(int submesh) => (uint)subMeshes.Take(submesh).Sum(s => s.Length);
        public uint GetIndexCount(int submesh) => (uint)subMeshes[submesh].Length;
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public sealed class MeshRenderer : Component
    {
        public Material[] sharedMaterials { get; set; } = new Material[0];
    }

    public sealed class Canvas : Behaviour {}

    public sealed class Camera : Behaviour
    {
        public enum MonoOrStereoscopicEye
        {
            Left,
            Right,
            Mono
        }

        public static Camera main => StandInEngine.AllComponents().OfType<Camera>().FirstOrDefault(c => c.isActiveAndEnabled && c.gameObject.tag == "MainCamera");

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        /// <summary>
        /// Read-only here and always taken from Screen; in Unity aspect can also be set and
        /// otherwise follows the camera's own pixel rectangle.
        /// </summary>
        public float aspect => Screen.width / (float)Screen.height;

        // Corners of the viewport rectangle at distance z, in the camera's local space: bottom left, top left,
        // top right, bottom right.
        public void CalculateFrustumCorners(Rect viewport, float z, MonoOrStereoscopicEye eye, Vector3[] outCorners)
        {
            // The eye argument is ignored, so a stereo eye gives the same corners as Mono, whereas
            // Unity uses that eye's projection.
            float halfHeight = z * (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float halfWidth = halfHeight * aspect;
            Vector3 Corner(float u, float v) => new Vector3((2f * u - 1f) * halfWidth, (2f * v - 1f) * halfHeight, z);
            outCorners[0] = Corner(viewport.x, viewport.y);
            outCorners[1] = Corner(viewport.x, viewport.y + viewport.height);
            outCorners[2] = Corner(viewport.x + viewport.width, viewport.y + viewport.height);
            outCorners[3] = Corner(viewport.x + viewport.width, viewport.y);
        }
    }

    // Gizmos draw nothing here: the stand-in has no scene view.
    public static class Gizmos
    {
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static Color color { get; set; } = Color.white;

        public static void DrawGUITexture(Rect screenRect, Texture texture) {}
        public static void DrawLine(Vector3 from, Vector3 to) {}
        public static void DrawRay(Vector3 from, Vector3 direction) {}
        public static void DrawCube(Vector3 center, Vector3 size) {}
        public static void DrawWireCube(Vector3 center, Vector3 size) {}
        public static void DrawSphere(Vector3 center, float radius) {}
        public static void DrawWireSphere(Vector3 center, float radius) {}
        public static void DrawMesh(Mesh mesh, Vector3 position) {}
        public static void DrawWireMesh(Mesh mesh, Vector3 position) {}
        public static void DrawFrustum(Vector3 center, float fov, float maxRange, float minRange, float aspect) {}
    }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text { get; set; } = "";
    }

    public class Slider : Behaviour
    {
        public float value { get; set; }
    }

    public class Toggle : Behaviour
    {
        public bool isOn { get; set; }
    }
}
