using System;
using System.Collections.Generic;
using System.Linq;
using QuickDraw.Example;
using UnityEngine;
using Xunit;

// The stand-in engine is global state: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuickDraw.Tests
{
    // The items as the shaders read them (BufferTypes.cs); Line is the library's own public struct.
    struct PointItem { public Vector3 center; public float width; public Color32 color; public uint matrixIndex; }
    /// <summary>
    /// Field order and types must match the shader buffers byte for byte, because GetData copies
    /// raw items into these structs.
    /// </summary>
    struct VertexItem { public Vector3 position; public int matrixIndex; public Color32 color; }
    struct IconItem { public Vector3 center; public float size; public Vector3 normal; public Vector3 up; public Color32 color; public uint matrixIndex; public uint index; }
    struct CharItem { public Vector4 center; public Color32 color; public uint charIndex; public uint matrixIndex; public float height; }
    struct ExtraItem { public float size; public uint matrixIndex; }

    class Script : MonoBehaviour
    {
        /// <summary>
        /// This is a single shared slot. Each Frame call or assignment replaces the previous
        /// script's drawing.
        /// </summary>
        public static Action update;

        void Update() => update?.Invoke();
    }

    static class Engine
    {
        // A new engine and a script whose Update draws; runs one frame and returns what reached the shaders.
        // The renderer is there before the frame, as in the editor, so that its Update resets the state first.
        public static List<DrawCall> Frame(Action update)
        {
            StandInEngine.Reset();
            // Reading a setting creates the renderer ahead of the script's Update.
            _ = QDraw.PixelSizeMultiplier;
            Script.update = update;
            new GameObject("Script").AddComponent<Script>();
            return Run();
        }

        // Builds a scene with the example's own code and runs frames; beforeFrame gets each frame's number.
        public static List<DrawCall> Scene(string name, int frames, Action<int> beforeFrame = null)
        {
            StandInEngine.Reset();
            DemoScenes.Register();
            StandInEngine.LoadScene(name);
            for (int frame = 1; frame <= frames; frame++)
            {
                beforeFrame?.Invoke(frame);
                Run();
            }
            // This returns only the last frame's draws. With frames = 0 it returns whatever Reset
            // left.
            return StandInEngine.Draws;
        }

        // Runs frames. Unity only logs what a script throws (an Assert in an Update too): here it fails the test.
        public static List<DrawCall> Run(int frames = 1)
        {
            for (int frame = 0; frame < frames; frame++)
                StandInEngine.RunFrame();
            // Checked once after all frames, so an exception in any of them fails the test.
            Assert.DoesNotContain(StandInEngine.Log, line => line.StartsWith("Exception"));
            return StandInEngine.Draws;
        }

        /// <summary>
        /// Fails unless exactly one draw uses this shader and pass.
        /// </summary>
        public static DrawCall Draw(this List<DrawCall> draws, string shader, int pass = 0) =>
            draws.Single(d => d.Shader == "QuickDraw/" + shader && d.Pass == pass);

        /// <summary>
        /// Sums over all matching draws. The count is 0 when there are none.
        /// </summary>
        public static int Count(this List<DrawCall> draws, string shader, int pass = 0) =>
            draws.Where(d => d.Shader == "QuickDraw/" + shader && d.Pass == pass).Sum(d => d.Count);

        public static T[] Items<T>(this DrawCall draw, string buffer = "_Items") where T : struct
        {
            // Reads only draw.Count items, even if the buffer is larger.
            var items = new T[draw.Count];
            draw.Buffers[buffer].GetData(items);
            return items;
        }

        public static string Text(this List<DrawCall> draws) =>
            new string(draws.Draw("Char").Items<CharItem>().Select(c => (char)c.charIndex).ToArray());
    }
}
