/*
 * A ScriptableObject that holds QuickDraw defaults and asset references and builds GPU resources
 * from them on demand: a sphere mesh, an icon texture array and a font texture array with one
 * slice per character. Each lazy property builds its resource on first read and caches it. The
 * Create methods can also be called directly to rebuild, and they destroy the previous texture
 * array only after the new one is complete. GetOrCreateSettings loads the asset from Resources, or
 * falls back to an unsaved instance with the default font and icon textures.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace QuickDraw
{
    // Internal. Use settings from QDraw instead.
    internal class QuickDrawSettings : ScriptableObject
    {
        /// <summary>
        /// Loaded through Resources as "QuickDraw/QuickDrawSettings".
        /// </summary>
        private const string DEFAULT_SETTINGS_NAME = "QuickDrawSettings";
        private const string ICON_ARRAY_NAME = "Icons";
        private const string FONT_ARRAY_NAME = "Font";
        private const string SPHERE_MESH_NAME = "Sphere";

        // Assets

        [SerializeField]
        internal Texture2D fontAtlasTexture;

        [SerializeField]
        internal float gapBetweenChars;

        [SerializeField]
        internal Texture2D[] iconTextures;

        /// <summary>
        /// Rewritten by CreateIconTextureArray from the texture names, so entry i names slice i of
        /// the icon array.
        /// </summary>
        [SerializeField]
        internal string[] iconNames;

        // Colors

        [SerializeField]
        internal Color defaultColor = Color.white;

        // Sizes

        [SerializeField]
        internal float defaultPointSize = 4f; // In pixels

        [SerializeField]
        internal float defaultPointSize3D = 0.05f; // In world units

        [SerializeField]
        internal float defaultLineWidth = 1f; // In pixels

        [SerializeField]
        internal float defaultLineWidth3D = 0.01f; // In world units

        [SerializeField]
        internal float defaultTextHeight3D = 0.1f; // In world units

        // Configuration

        [SerializeField]
        internal bool doubleSided = true;

        /// <summary>
        /// Read by BatchedLineRenderer.Render to toggle the AlphaFadeOut shader keyword.
        /// </summary>
        [SerializeField]
        [Tooltip("Simulate subpixel width by alpha channel fade out")]
        internal bool subpixelWidth = true;

        /// <summary>
        /// Sent to shaders as the global _QD_PixelSizeMultiplier.
        /// </summary>
        [SerializeField]
        internal float pixelSizeMultiplier = 1f;

        /// <summary>
        /// Sent to shaders as the global _QD_MaxIcon3DPixelWidth.
        /// </summary>
        [SerializeField]
        internal float maxIcon3DPixelSize = float.PositiveInfinity;

        /// <summary>
        /// Sent to shaders as the global _QD_MaxPoint3DPixelWidth.
        /// </summary>
        [SerializeField]
        internal float maxPoint3DPixelSize = float.PositiveInfinity;

        // Dashes

        [SerializeField]
        internal float dashLength = 0.05f;

        [SerializeField]
        internal float dashSpacing = 0.05f;

        // Arrows

        [SerializeField]
        [Range(0f, 1f)]
        [Tooltip("Length of the arrow head relative to the total length of the arrow")]
        internal float relativeHeadLength = 0.2f;

        [SerializeField]
        [Range(0f, 1f)]
        [Tooltip("Width of the arrow head relative to the length of the head")]
        internal float relativeHeadWidth = 0.2f;

        // Obstacles

        [SerializeField]
        internal bool visibleThroughObstacles = true;

        /// <summary>
        /// Sent to shaders as the global _QD_ZTestFailColor.
        /// </summary>
        [SerializeField]
        internal Color tint = new Color(0.5f, 0.5f, 0.5f, 0.5f);

        /// <summary>
        /// With the defaults, the 16 by 16 grid of 16 by 32 pixel cells covers 256 by 512 pixels of
        /// the atlas and gives 256 slices.
        /// </summary>
        [SerializeField]
        internal int fontRows = 16;
        [SerializeField]
        internal int fontColumns = 16;
        [SerializeField]
        internal Vector2Int charSize = new Vector2Int(16, 32);

        // Should be read-only.
        [SerializeField]
        internal float charAspectRatio = 0.5f;
        [SerializeField]
        internal FilterMode charFilterMode = FilterMode.Bilinear;

        [SerializeField]
        [Range(1, 64)]
        internal int sectorsPer90 = 8;

        /// <summary>
        /// The number of quads along each cube edge in the sphere mesh; the range is 1 to 64.
        /// </summary>
        [SerializeField]
        [Range(1, 64)]
        internal int sphereSectorsPer90 = 3;

        private Mesh sphereMesh;
        internal Mesh SphereMesh
        {
            // Builds the mesh on first read and reuses it afterwards.
            get
            {
                if (sphereMesh == null)
                {
                    CreateSphereMesh();
                }

                return sphereMesh;
            }
        }

        private Texture2DArray iconArray;
        internal Texture2DArray IconArray
        {
            // If CreateIconTextureArray returns null, the field stays null and the array is built
            // again on the next read.
            get
            {
                if (iconArray == null)
                {
                    CreateIconTextureArray(iconTextures);
                }

                return iconArray;
            }
        }

        private Texture2DArray fontArray;
        internal Texture2DArray FontArray
        {
            // Same lazy pattern for the font; a null fontAtlasTexture leaves this null.
            get
            {
                if (fontArray == null)
                {
                    CreateFontTextureArray(fontAtlasTexture);
                }

                return fontArray;
            }
        }

        /// <summary>
        /// Without an asset, every call creates a new unsaved instance, so callers such as
        /// QuickDrawRenderer keep the result they get.
        /// </summary>
        internal static QuickDrawSettings GetOrCreateSettings()
        {
            // In builds, the settings asset is not actually compiled in. It's outside the Assets folder. Thus Resources.Load().

            var settings = Resources.Load<QuickDrawSettings>(GetPathRelativeToResources(DEFAULT_SETTINGS_NAME));

            if (settings == null)
            {
                settings = CreateSettings();
            }

            return settings;
        }

        private static QuickDrawSettings CreateSettings()
        {
            var settings = ScriptableObject.CreateInstance<QuickDrawSettings>();

            // A new instance has no serialized references, so the default font and icon are loaded
            // from Resources.
            if (settings.fontAtlasTexture == null)
            {
                var defaultFontAtlas = Resources.Load<Texture2D>("QuickDraw/Default/defaultFont");
                settings.fontAtlasTexture = defaultFontAtlas;
            }

            if (settings.iconTextures == null)
            {
                var defaultIconTexture = Resources.Load<Texture2D>("QuickDraw/Default/defaultIcon");
                settings.iconTextures = new[] {defaultIconTexture};
            }

            return settings;

        }

        private static string GetPathRelativeToResources(string assetName)
        {
            return $"QuickDraw/{assetName}";
        }

        /// <summary>
        /// CallerFilePath supplies the path of this source file at compile time. Example: for a
        /// project at /p with this file in /p/Assets/QuickDraw, the result is
        /// "Assets/QuickDraw/Resources/QuickDraw/QuickDrawSettings.asset".
        /// </summary>
        private static string GetPathRelativeToAssets(string assetName, [CallerFilePath] string filename = null)
        {
            string FindProjectRootDirectory(DirectoryInfo directory)
            {
                // Walks upward and throws once it passes the file system root without finding a
                // folder named Assets whose parent holds ProjectSettings.
                var parent = Directory.GetParent(directory.FullName) ??
                             throw new Exception("Project root directory not found");

                if (directory.Name == "Assets" && Directory.Exists(System.IO.Path.Combine(parent.FullName, "ProjectSettings")))
                {
                    return parent.FullName;
                }

                return FindProjectRootDirectory(parent);
            }

            string path = System.IO.Path.GetDirectoryName(filename);
            string projectDirectory = FindProjectRootDirectory(new DirectoryInfo(path));
            // The +1 also strips the separator after the project root, which leaves a path
            // relative to the project.
            return new FileInfo(System.IO.Path.Combine(path, $"Resources/QuickDraw/{assetName}.asset")).FullName.Substring(projectDirectory.Length + 1);
        }

        // In settings because we need to keep data for buffers available after initialization.
        internal void CreateSphereMesh()
        {
            // The existing Mesh object is kept and cleared, so code holding SphereMesh still has a
            // valid reference after a rebuild.
            if (sphereMesh == null)
            {
                sphereMesh = new Mesh {name = SPHERE_MESH_NAME};
            }
            else
            {
                sphereMesh.Clear();
            }

            var vertices = new List<Vector3>();
            var indices = new List<int>();

            // Builds a unit cube centered at the origin. Each face is a flat grid moved to ±0.5 on
            // one axis and rotated so that its +Y side faces outward; for example, Euler(0, 0, 90)
            // turns +Y into -X for the face at x = -0.5.
            void GenerateBox()
            {
                GeneratePlane(new Vector3(0, -0.5f, 0), Quaternion.Euler(180, 0, 0));
                GeneratePlane(new Vector3(0, 0.5f, 0), Quaternion.identity);
                GeneratePlane(new Vector3(-0.5f, 0, 0), Quaternion.Euler(0, 0, 90));
                GeneratePlane(new Vector3(0.5f, 0, 0), Quaternion.Euler(0, 0, -90));
                GeneratePlane(new Vector3(0, 0, -0.5f), Quaternion.Euler(-90, 0, 0));
                GeneratePlane(new Vector3(0, 0, 0.5f), Quaternion.Euler(90, 0, 0));
            }

            // Lays out (n+1) by (n+1) vertices in the XZ plane, where n is sphereSectorsPer90.
            // With n = 3, the vertices sit at -0.5, -1/6, 1/6 and 0.5 along each axis.
            void GeneratePlane(Vector3 translation, Quaternion rotation)
            {
                int startIndex = vertices.Count;

                const float squareSize = 1f;
                float columnCorner = -squareSize / 2;
                float columnStep = squareSize / sphereSectorsPer90;

                float rowCorner = -squareSize / 2;
                float rowStep = squareSize / sphereSectorsPer90;

                for (int row = 0; row < sphereSectorsPer90 + 1; row++)
                {
                    for (int column = 0; column < sphereSectorsPer90 + 1; column++)
                    {
                        var position = rotation * new Vector3(columnCorner + column * columnStep, 0,
                                           rowCorner + row * rowStep) + translation;
                        vertices.Add(position);
                    }
                }

                for (int row = 0; row < sphereSectorsPer90; row++)
                {
                    for (int column = 0; column < sphereSectorsPer90; column++)
                    {
                        // Each row holds n+1 vertices. Example with n = 3, startIndex 0, row 1 and
                        // column 2: the top-left index is 6, and the quad's triangles are (7, 6,
                        // 10) and (11, 7, 10).
                        int topLeftVertexIndex = startIndex + row * (sphereSectorsPer90 + 1) + column;

                        indices.Add(topLeftVertexIndex + 1);
                        indices.Add(topLeftVertexIndex);
                        indices.Add(topLeftVertexIndex + sphereSectorsPer90 + 1);

                        indices.Add(topLeftVertexIndex + sphereSectorsPer90 + 2);
                        indices.Add(topLeftVertexIndex + 1);
                        indices.Add(topLeftVertexIndex + sphereSectorsPer90 + 1);
                    }
                }
            }

            // The box has 6(n+1)² vertices, with edge vertices repeated on each face, and 12n²
            // triangles. With n = 3 that is 96 vertices and 108 triangles. At the maximum of 64 it
            // is 25350 vertices, which is below the 65536 limit of 16-bit mesh indices.
            GenerateBox();

            // To get normals before normalizing vertices and losing the magnitude.
            var normals = new List<Vector3>(vertices.Count);

            for (int i = 0; i < vertices.Count; i++)
            {
                // Pushes each cube vertex onto a sphere of radius 0.5, the size of the original
                // cube. Example: the corner (0.5, 0.5, 0.5) gets normal (0.577, 0.577, 0.577) and
                // position (0.289, 0.289, 0.289).
                Vector3 normal = vertices[i].normalized;
                vertices[i] = normal * 0.5f;
                normals.Add(normal);
            }

            sphereMesh.SetVertices(vertices);
            sphereMesh.SetNormals(normals);
            sphereMesh.SetTriangles(indices, 0);
        }

        internal Texture2DArray CreateIconTextureArray(Texture2D[] icons)
        {
            // All icons must be of the same size.

            if (icons == null || icons.Length == 0 || icons.Any(i => i == null))
            {
                // Returns null without touching iconArray or iconNames.
                return null;
            }

            // The first icon sets the size. Graphics.CopyTexture copies whole textures, so every
            // icon needs the same size and a format compatible with RGBA32.
            int width = icons[0].width;
            int height = icons[0].height;

            var newIconArray = new Texture2DArray(width, height, icons.Length, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp
            };

            for (int i = 0; i < icons.Length; i++)
            {
                Graphics.CopyTexture(icons[i], 0, 0, newIconArray, i, dstMip: 0);
            }

            newIconArray.name = ICON_ARRAY_NAME;
            iconNames = icons.Select(texture => texture.name).ToArray();

            // Each repeated name is warned about once. Example: for the names [a, b, a], the first
            // pass over "a" removes 2 entries and warns, "b" removes 1, and the second "a" removes
            // 0.
            if (iconNames.Length > iconNames.Distinct().Count())
            {
                var list = new List<string>(iconNames);

                foreach (var iconName in iconNames)
                {
                    var count = list.RemoveAll(n => string.CompareOrdinal(n, iconName) == 0);

                    if (count > 1)
                    {
                        Debug.LogWarning($"Icon '{iconName}' has {count} duplicates. Only the last of them will be accessible by name.");
                    }
                }

            }

            // The old array is destroyed only after the new one is filled; Destroy is deferred and
            // for play mode, so edit mode uses DestroyImmediate.
            if (iconArray != null)
            {
                if (Application.isPlaying)
                {
                    Destroy(iconArray);
                }
                else
                {
                    DestroyImmediate(iconArray);
                }
            }

            iconArray = newIconArray;
            return newIconArray;
        }

        internal Texture2DArray CreateFontTextureArray(Texture2D font)
        {
            if (font == null)
            {
                return null;
            }

            // Slice index = row × fontColumns + column, with row 0 at the top of the atlas.
            int textureCount = fontRows * fontColumns;
            // The array uses the atlas's own format so that CopyTexture can copy the regions
            // directly.
            var textureArray = new Texture2DArray(charSize.x, charSize.y, textureCount, font.format, false, false)
            {
                wrapMode = TextureWrapMode.Clamp, filterMode = charFilterMode
            };

            for (int row = 0; row < fontRows; row++)
            {
                for (int column = 0; column < fontColumns; column++)
                {
                    int textureIndex = row * fontColumns + column;

                    int xOffsetInAtlas = column * charSize.x;
                    // Example with the defaults and an atlas 512 pixels high: row 0 starts at y =
                    // 480 and row 15 at y = 0, and slice 17 (row 1, column 1) is read from x = 16,
                    // y = 448.
                    int yOffsetInAtlas = font.height - (row + 1) * charSize.y; // The coordinate is from the bottom left.

                    Graphics.CopyTexture(font, 0 /*src*/, 0, xOffsetInAtlas /*src*/, yOffsetInAtlas /*src*/, charSize.x, charSize.y, textureArray /*dst*/, textureIndex /*dst*/, 0, 0, 0);
                }
            }

            // As with icons, the previous array is destroyed only after the new one is complete.
            if (fontArray != null)
            {
                if (Application.isPlaying)
                {
                    Destroy(fontArray);
                }
                else
                {
                    DestroyImmediate(fontArray);
                }
            }

            textureArray.name = FONT_ARRAY_NAME;
            fontArray = textureArray;
            return textureArray;
        }
    }
}
