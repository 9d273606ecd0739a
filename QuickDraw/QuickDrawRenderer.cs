/*
 * A hidden MonoBehaviour singleton that owns every primitive renderer and the shared list of
 * matrices. Each frame Update resets the QDraw state, clears every renderer and seeds the matrix
 * list with identity, and drawing code then appends items. OnRenderObject uploads the matrices and
 * global shader values and lets each non-empty renderer bind its buffers and draw, in list order.
 * Initialize builds all of this and runs again lazily whenever primitiveRenderers is null, for
 * example after OnDisable.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

namespace QuickDraw
{
    /// <summary>
    /// ExecuteAlways makes Update and OnRenderObject run in edit mode too. Execution order -100
    /// runs this Update before the Update of scripts at the default order 0.
    /// </summary>
    [ExecuteAlways]
    [DefaultExecutionOrder(-100)]
    internal class QuickDrawRenderer : MonoBehaviour
    {
        private ComputeBuffer matrixComputeBuffer;
        private QuickDrawSettings settings;

        /// <summary>
        /// Items refer to matrices by index, as with the matrixIndex that BatchedLineRenderer
        /// stamps on lines. After each Update, index 0 holds the identity matrix.
        /// </summary>
        internal NativeBuffer<Matrix4x4> matrixBuffer;

        public QuickDrawSettings Settings
        {
            // Loads or creates the settings on first read if none were assigned.
            get
            {
                if (settings == null)
                {
                    settings = QuickDrawSettings.GetOrCreateSettings();
                }

                return settings;
            }
            internal set
            {
                settings = value;
            }
        }

        /// <summary>
        /// The order of this list is the order in which renderers are cleared and drawn.
        /// </summary>
        private List<BaseRenderer> primitiveRenderers;

        internal SingleSidedTriangleRenderer singleSidedTriangleRenderer;
        internal DoubleSidedTriangleRenderer doubleSidedTriangleRenderer;

        internal LineSegmentRenderer screenSpaceLineRenderer;
        internal LineSegmentRenderer worldSpaceLineRenderer;

        internal PointRenderer pointRenderer;

        internal IconRenderer iconRenderer;

        internal TextRenderer textRenderer;

        internal BatchedPointRenderer<Vector3> batchedPointsV3Renderer;
        internal BatchedPointRenderer<Vector4> batchedPointsV4Renderer;

        internal BatchedLineRenderer batchedScreenSpaceLinesRenderer;
        internal BatchedLineRenderer batchedWorldSpaceLinesRenderer;

        private static QuickDrawRenderer instance;

        /// <summary>
        /// A destroyed instance compares equal to null, so the lookup runs again after destruction.
        /// </summary>
        public static QuickDrawRenderer Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = GetOrCreateInstance();
                }

                return instance;
            }
        }

        private static QuickDrawRenderer GetOrCreateInstance()
        {
            // FindObjectsOfTypeAll also returns inactive and hidden objects, so an instance hidden
            // with HideAndDontSave is still found. The first one is kept and the GameObjects of
            // all the others are destroyed.
            QuickDrawRenderer[] instances = Resources.FindObjectsOfTypeAll<QuickDrawRenderer>();

            // Destroy duplicates.

            for (int i = 1; i < instances.Length; i++)
            {
                if (Application.isPlaying)
                {
                    Destroy(instances[i].gameObject);
                }
                else
                {
                    DestroyImmediate(instances[i].gameObject);
                }
            }

            instance = instances.Length > 0 ? instances[0] : null;

            if (instance == null)
            {
                // Created only when no instance exists.
                instance = new GameObject("QuickDrawRenderer (autocreated)").AddComponent<QuickDrawRenderer>();
            }

            // Don't save to scene.
            instance.gameObject.hideFlags = HideFlags.HideAndDontSave;

            // Initialize runs only when the instance has no renderer list yet, so a live instance
            // is not rebuilt.
            if (instance.primitiveRenderers == null)
            {
                instance.Initialize();
            }

            return instance;
        }

        internal void Initialize()
        {
            Settings = QuickDrawSettings.GetOrCreateSettings();

            // The name-to-index map is cleared so that no mapping from before this initialization
            // remains.
            QDraw.nameToIndexMap = null;

            primitiveRenderers = new List<BaseRenderer>();

            matrixBuffer = new NativeBuffer<Matrix4x4>();

            // Starts with a count of 4; Render grows it through EnsureCapacity when more matrices
            // are used.
            matrixComputeBuffer = BaseRenderer.CreateComputeBuffer(count: 4, stride: Marshal.SizeOf<Matrix4x4>());

            singleSidedTriangleRenderer = new SingleSidedTriangleRenderer("QuickDraw/Triangle");
            primitiveRenderers.Add(singleSidedTriangleRenderer);

            doubleSidedTriangleRenderer = new DoubleSidedTriangleRenderer("QuickDraw/Triangle");
            primitiveRenderers.Add(doubleSidedTriangleRenderer);

            batchedWorldSpaceLinesRenderer = new BatchedLineRenderer("QuickDraw/LineWS");
            primitiveRenderers.Add(batchedWorldSpaceLinesRenderer);

            batchedScreenSpaceLinesRenderer = new BatchedLineRenderer("QuickDraw/LineSS");
            primitiveRenderers.Add(batchedScreenSpaceLinesRenderer);

            worldSpaceLineRenderer = new LineSegmentRenderer("QuickDraw/LineWS");
            primitiveRenderers.Add(worldSpaceLineRenderer);

            screenSpaceLineRenderer = new LineSegmentRenderer("QuickDraw/LineSS");
            primitiveRenderers.Add(screenSpaceLineRenderer);

            batchedPointsV3Renderer = new BatchedPointRenderer<Vector3>("QuickDraw/BatchedPoints");
            primitiveRenderers.Add(batchedPointsV3Renderer);

            batchedPointsV4Renderer = new BatchedPointRenderer<Vector4>("QuickDraw/BatchedPoints");
            primitiveRenderers.Add(batchedPointsV4Renderer);

            pointRenderer = new PointRenderer("QuickDraw/Point");
            primitiveRenderers.Add(pointRenderer);

            // Reading IconArray builds the icon texture array from the settings on first access;
            // it is null if the icon textures are missing or contain a null entry.
            iconRenderer = new IconRenderer("QuickDraw/Icon", Settings.IconArray);
            primitiveRenderers.Add(iconRenderer);

            textRenderer = new TextRenderer("QuickDraw/Char");
            primitiveRenderers.Add(textRenderer);

            // The QDraw state and matrix stacks start empty after every initialization.
            QDraw.stateStack = new Stack<QDraw.State>();
            QDraw.matrixStack = new Stack<Matrix4x4>();
        }

        private void OnEnable()
        {
        }


        /// <summary>
        /// Disposes every renderer and the matrix list and releases the matrix compute buffer.
        /// primitiveRenderers is set to null so that the next Update or OnRenderObject calls
        /// Initialize again.
        /// </summary>
        private void OnDisable()
        {
            if (primitiveRenderers != null)
            {
                foreach (var pr in primitiveRenderers)
                {
                    pr.Dispose();
                }
                matrixBuffer.Dispose();
            }

            primitiveRenderers = null;
            matrixComputeBuffer?.Dispose();
            BaseRenderer.ReleaseComputeBuffer(matrixComputeBuffer);
        }

        // Reset rendering state every frame
        void Update()
        {
            if (primitiveRenderers == null)
            {
                Initialize();
            }

            // Runs every frame so that items from the last frame are not drawn again.
            QDraw.Reset();
            matrixBuffer.Clear();
            // Identity goes first so that index 0 is always a valid matrix.
            matrixBuffer.Append(Matrix4x4.identity);

            foreach (var pr in primitiveRenderers)
            {
                pr.Clear();
            }
        }

        /// <summary>
        /// Render is called at most once per callback, and only when at least one renderer holds
        /// items; the return stops the scan after the first one it finds.
        /// </summary>
        void OnRenderObject()
        {
            if (primitiveRenderers == null)
            {
                Initialize();
            }

            foreach (var pr in primitiveRenderers)
            {
                if (pr.ItemCount > 0)
                {
                    Render();
                    return;
                }
            }
        }

        private void Render()
        {
            // At most 65536 matrices are uploaded. With 70000 appended, only the first 65536 reach
            // the GPU.
            int matrixCount = Mathf.Min(matrixBuffer.Count, 65536);
            BaseRenderer.EnsureCapacity(ref matrixComputeBuffer, matrixCount);

            matrixComputeBuffer.SetData(matrixBuffer.Slice(0, matrixCount));
            // Bound globally so that every renderer's material can read the matrices.
            Shader.SetGlobalBuffer("_QD_Matrices", matrixComputeBuffer);

            Shader.SetGlobalColor("_QD_ZTestFailColor", Settings.tint);
            Shader.SetGlobalFloat("_QD_PixelSizeMultiplier", Settings.pixelSizeMultiplier);
            Shader.SetGlobalFloat("_QD_MaxPoint3DPixelWidth", Settings.maxPoint3DPixelSize);
            Shader.SetGlobalFloat("_QD_MaxIcon3DPixelWidth", Settings.maxIcon3DPixelSize);

            foreach (var pr in primitiveRenderers)
            {
                // Empty renderers are skipped. SetBuffers runs before Render so that a lost
                // material is recreated and bound first.
                if (pr.ItemCount > 0)
                {
                    pr.SetBuffers();
                    pr.Render(Settings);
                }
            }
        }
    }
}
