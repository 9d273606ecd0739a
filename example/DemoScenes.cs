// The scenes of the demos, built in code as Unity would load them from scene files: a main camera, the demo's
// GameObject with its script (added by type name, as a scene refers to its scripts), a plain object for each
// public reference field the demo leaves empty, and a HelpPanel with its Canvas, Slider and Toggles. The Megademo
// scene holds its controller, its UI and an FpsCounter.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace QuickDraw.Example
{
    public static class DemoScenes
    {
        /// <summary>
        /// Each entry names a scene and its script (the name, or the name plus Demo); BuildMegademo
        /// hands this same array instance to its controller.
        /// </summary>
        public static readonly string[] Names =
        {
            "HelloWorld", "Gallery", "Performance", "PointCloud", "MobiusStrip", "SimpleMeshInspector", "Test", "Track",
            "VectorField", "FlamingStar", "FractalTree", "DiscoSpiral", "DrunkenBunny", "ElectricalCircuit",
            "LorenzAttractor", "LoveTunnel", "Gizmos", "Gradients", "Graph"
        };

        public static void Register()
        {
            // C# makes the foreach variable fresh for each pass, so each builder keeps its own
            // name, not the last one.
            foreach (var name in Names)
                StandInEngine.RegisterScene(name, () => BuildDemo(name));
            StandInEngine.RegisterScene("Megademo", BuildMegademo);
        }

        // What a UI Button's click does: calls the named public method of the scene's script.
        public static void Click(string script, string method)
        {
            // Matches on the short type name only; First throws when no behaviour of that name
            // exists.
            var target = Resources.FindObjectsOfTypeAll<MonoBehaviour>().First(b => b.GetType().Name == script);
            // GetMethod finds only a public method, and Invoke passes no arguments, so the method
            // must take none; a missing name gives null here and the call throws.
            target.GetType().GetMethod(method).Invoke(target, null);
        }

        /// <summary>
        /// HelloWorld, for example, resolves to QuickDraw.Samples.HelloWorld in the
        /// QuickDraw.Samples assembly; Type.GetType gives null when no such type exists, which
        /// BuildDemo tests.
        /// </summary>
        static Type Script(string name) => Type.GetType($"QuickDraw.Samples.{name}, QuickDraw.Samples");

        static Component AddScript(GameObject gameObject, string name) => gameObject.AddComponent(Script(name));

        /// <summary>
        /// Only public fields are found, and the value must be assignable to the field's type.
        /// </summary>
        static void Set(Component script, string field, object value) => script.GetType().GetField(field).SetValue(script, value);

        static void BuildDemo(string name)
        {
            var mainCamera = NewCamera("Main Camera", new Vector3(0, 3, -10));
            mainCamera.gameObject.tag = "MainCamera";

            // For Gallery, a GalleryDemo type is used if it resolves, otherwise Gallery itself.
            var demo = AddScript(new GameObject(name), Script(name + "Demo") != null ? name + "Demo" : name);
            foreach (var field in demo.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                var current = field.GetValue(demo);
                // && binds tighter than ||, so a field counts as empty when it holds null or a
                // UnityEngine.Object that Object's == reports as null, such as a destroyed one;
                // boxed value types are never null and stay untouched. For types PlainObject does
                // not build it gives null, and ?? writes back the value already there.
                if (current == null || current is Object unityObject && unityObject == null)
                    field.SetValue(demo, PlainObject(field) ?? current);
            }

            // Listing RectTransform makes it the transform, so the zero-size children made by
            // Child hang under a RectTransform.
            var helpPanel = new GameObject("HelpPanel", typeof(RectTransform), typeof(Canvas));
            var panel = AddScript(helpPanel, "HelpPanel");
            Set(panel, "pixelSizeMultiplierSlider", Child<Slider>(helpPanel, "Pixel Size Multiplier"));
            Set(panel, "autoRotationToggle", Child<Toggle>(helpPanel, "Auto Rotation"));
            Set(panel, "alphaFadeoutToggle", Child<Toggle>(helpPanel, "Alpha Fade Out"));
        }

        static object PlainObject(FieldInfo field)
        {
            var type = field.FieldType;
            // Types are compared exactly, so a field declared as Component, say, falls through to
            // null.
            if (type == typeof(Camera))
                return NewCamera(field.Name, Vector3.zero);
            if (type == typeof(Mesh))
                return Octahedron();
            if (type == typeof(GameObject))
                return House();
            if (type == typeof(Transform[]))
                return Waypoints();
            if (type == typeof(Slider))
                return new GameObject(field.Name).AddComponent<Slider>();
            if (type == typeof(Texture2D))
                return new Texture2D(64, 64) { name = field.Name };
            return null;
        }

        static Camera NewCamera(string name, Vector3 position)
        {
            var camera = new GameObject(name).AddComponent<Camera>();
            camera.transform.position = position;
            // Aims at the origin: from (0, 3, -10) it looks along (0, -3, 10), slightly down; at
            // the origin itself there is no such direction, so it looks along +z.
            camera.transform.rotation = Quaternion.LookRotation(position == Vector3.zero ? Vector3.forward : -position, Vector3.up);
            return camera;
        }

        // A small closed mesh with normals.
        static Mesh Octahedron()
        {
            // Every vertex lies on a unit axis, so its position is also its outward unit normal
            // and the same array serves as normals.
            var vertices = new[] { Vector3.right, Vector3.up, Vector3.forward, Vector3.left, Vector3.down, Vector3.back };
            return new Mesh
            {
                name = "Octahedron", vertices = vertices, normals = vertices,
                triangles = new[] { 0, 1, 2, 2, 1, 3, 3, 1, 5, 5, 1, 0, 0, 2, 4, 2, 3, 4, 3, 5, 4, 5, 0, 4 }
            };
        }

        // A box room around the cameras at the origin: walls, floor and ceiling facing inwards, in one colour.
        static GameObject House()
        {
            var corners = new Vector3[8];
            // Bits 0, 1 and 2 of i pick x, y and z; i = 5 gives (6, -2, 6), so the box spans -6 to
            // 6 across and -2 to 4 in height.
            for (int i = 0; i < 8; i++)
                corners[i] = new Vector3((i & 1) == 0 ? -6 : 6, (i & 2) == 0 ? -2 : 4, (i & 4) == 0 ? -6 : 6);
            int[] faces = { 0, 1, 3, 2, 4, 6, 7, 5, 0, 4, 5, 1, 2, 3, 7, 6, 0, 2, 6, 4, 1, 5, 7, 3 };
            // Each side a b c d of faces, such as 0 1 3 2 at z = -6, becomes triangles a b c and a
            // c d: 36 indices.
            var triangles = Enumerable.Range(0, 6)
                .SelectMany(f => new[] { faces[f * 4], faces[f * 4 + 1], faces[f * 4 + 2], faces[f * 4], faces[f * 4 + 2], faces[f * 4 + 3] })
                .ToArray();
            var house = new GameObject("House");
            house.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = "House", vertices = corners, triangles = triangles };
            var material = new Material(Shader.Find("QuickDraw/Triangle")) { color = new Color(0.9f, 0.6f, 0.3f) };
            house.AddComponent<MeshRenderer>().sharedMaterials = new[] { material };
            return house;
        }

        // Four waypoints on a circle, each facing the next.
        static Transform[] Waypoints()
        {
            // Turning (0, 2, 10) by 0, 90, 180 and 270 degrees about y gives (0, 2, 10), (10, 2,
            // 0), (0, 2, -10) and (-10, 2, 0).
            var positions = Enumerable.Range(0, 4).Select(i => Quaternion.Euler(0, 90 * i, 0) * new Vector3(0, 2, 10)).ToArray();
            return positions.Select((position, i) =>
            {
                var waypoint = new GameObject($"Waypoint {i}").transform;
                waypoint.position = position;
                // The modulo makes the last waypoint face waypoint 0.
                waypoint.rotation = Quaternion.LookRotation(positions[(i + 1) % positions.Length] - position, Vector3.up);
                return waypoint;
            }).ToArray();
        }

        static RectTransform Panel(string name, GameObject parent, float width, float height)
        {
            // The cast holds because that GameObject gets a RectTransform as its transform.
            var panel = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
            // False keeps the local values, so the panel sits at its parent's origin.
            panel.SetParent(parent.transform, false);
            panel.sizeDelta = new Vector2(width, height);
            return panel;
        }

        static T Child<T>(GameObject parent, string name) where T : Component => Panel(name, parent, 0, 0).gameObject.AddComponent<T>();

        static void BuildMegademo()
        {
            var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas));
            var header = Panel("Header", canvas, 1920, 100);
            var footer = Panel("Footer", canvas, 1920, 50);
            var scenePanel = Panel("Scene Panel", header.gameObject, 600, 50);
            var anchor = Panel("Anchor", scenePanel.gameObject, 600, 50);
            var fps = Child<Text>(footer.gameObject, "FPS");
            AddScript(fps.gameObject, "FpsCounter");

            var megademo = new GameObject("Megademo");
            var controller = AddScript(megademo, "MegademoController");
            Set(controller, "sceneNames", Names);
            // The UserInputController lives on the same Megademo object as the controller.
            Set(controller, "userInputController", AddScript(megademo, "UserInputController"));
            Set(controller, "parentPanel", scenePanel);
            Set(controller, "anchor", anchor);
            Set(controller, "unityVersionText", Child<Text>(footer.gameObject, "Unity Version"));
            Set(controller, "leftText", Child<Text>(anchor.gameObject, "Left Text"));
            Set(controller, "rightText", Child<Text>(anchor.gameObject, "Right Text"));
            // At the main camera's spot in BuildDemo, but untagged.
            Set(controller, "helperCamera", NewCamera("Helper Camera", new Vector3(0, 3, -10)));
            Set(controller, "header", header);
            Set(controller, "footer", footer);
        }
    }
}
