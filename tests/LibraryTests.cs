/*
 * Checks QDraw's calls one frame at a time. Engine.Frame resets the engine, touches QDraw so its
 * renderer exists before the frame, installs a lambda as the static Script.update and runs one
 * frame. Each test then reads the draw calls' buffers, material values and keywords. Items copies
 * a buffer into a new array sized to the draw's Count. Counts are of items: lines for the line
 * shaders and vertices for Triangle. Two tests keep the same Script and run another frame after
 * replacing Script.update.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace QuickDraw.Tests
{
    // A script's Update calls QDraw, one frame runs, and what reached the shaders is checked.
    public class LibraryTests
    {
        /// <summary>
        /// Three fixed points with distinct coordinates, so a swapped start and end or a wrong
        /// vertex order shows up in the assertions.
        /// </summary>
        static readonly Vector3 a = new Vector3(1, 2, 3), b = new Vector3(-4, 5, 6), c = new Vector3(7, -8, 9);

        /// <summary>
        /// A one-triangle mesh over a, b and c. QDraw.Mesh turns it into 3 wire lines and
        /// QDraw.SolidMesh into 3 vertices.
        /// </summary>
        static Mesh Triangle() => new Mesh { vertices = new[] { a, b, c }, triangles = new[] { 0, 1, 2 } };

        [Fact]
        public void ScreenSpaceLines()
        {
            var draws = Engine.Frame(() => QDraw.Line(Vector3.zero, Vector3.one, Color.red));

            var draw = draws.Draw("LineSS");
            // A screen-space line is one item drawn with Points topology. Given only a colour,
            // both ends take it, the width defaults to 1 and the matrix index is 0, which the last
            // test shows holds the identity.
            Assert.Equal(MeshTopology.Points, draw.Topology);
            var line = Assert.Single(draw.Items<Line>());
            Assert.Equal(Vector3.zero, line.start);
            Assert.Equal(Vector3.one, line.end);
            Assert.Equal((Color32)Color.red, line.startColor);
            Assert.Equal((Color32)Color.red, line.endColor);
            Assert.Equal(1f, line.startWidth);
            Assert.Equal(0, line.matrixIndex);

            draws = Engine.Frame(() =>
            {
                QDraw.Line(a, b, 2f, 3f, Color.red, Color.blue);
                QDraw.Ray(a, b, Color.green);
                QDraw.DottedLine(Vector3.zero, new Vector3(0.2f, 0, 0));
            });
            var lines = draws.Draw("LineSS").Items<Line>();
            Assert.Equal((2f, 3f, (Color32)Color.blue), (lines[0].startWidth, lines[0].endWidth, lines[0].endColor));
            // Ray ends at its start plus the direction, here a + b.
            Assert.Equal(a + b, lines[1].end);
            var dots = draws.Draw("BatchedPoints");
            // DottedLine over 0.2 units gives five dots 0.05 apart, with both ends included.
            // Rounding to four places absorbs float error, and each dot's size is -4.
            Assert.Equal(new[] { 0f, 0.05f, 0.1f, 0.15f, 0.2f }, dots.Items<Vector3>("_Positions").Select(p => (float)Math.Round(p.x, 4)));
            Assert.All(dots.Items<ExtraItem>("_Extras"), e => Assert.Equal(-4f, e.size));
            // 100000 units at 0.05 spacing make 100000 / 0.05 = 2000000 gaps, which means 2000001
            // dots.
            Assert.Equal(2000001, Engine.Frame(() => QDraw.DottedLine(Vector3.zero, new Vector3(100000, 0, 0))).Count("BatchedPoints"));
        }

        [Fact]
        public unsafe void BatchedLinesTakeTheCurrentMatrix()
        {
            // The first line has a single width of 2, so its end width is also 2. The second runs
            // from 3 to 4.
            var lines = new[] { new Line(a, b, 2, Color.red), new Line(b, c, 3, 4, Color.blue) };
            var draws = Engine.Frame(() =>
            {
                // The matrix set before the calls applies to both batched calls. fixed pins the
                // array while the pointer overloads run.
                QDraw.Matrix = Matrix4x4.Translate(Vector3.up);
                fixed (Line* pointer = lines)
                {
                    QDraw.Lines(2, pointer);
                    QDraw.Lines3D(2, pointer);
                }
            });

            foreach (var shader in new[] { "LineSS", "LineWS" })
            {
                var items = draws.Draw(shader).Items<Line>();
                // Items keep their untransformed start points and record matrix index 1. The
                // translation sits in slot 1 of _QD_Matrices.
                Assert.Equal(new[] { a, b }, items.Select(l => l.start));
                Assert.Equal(new[] { 2f, 4f }, items.Select(l => l.endWidth));
                Assert.All(items, l => Assert.Equal(1, l.matrixIndex));
            }
            var matrices = new Matrix4x4[2];
            draws.Draw("LineSS").Buffers["_QD_Matrices"].GetData(matrices);
            Assert.Equal(Matrix4x4.Translate(Vector3.up), matrices[1]);
        }

        [Fact]
        public void WorldSpaceLines()
        {
            var draws = Engine.Frame(() =>
            {
                QDraw.Line3D(a, b);
                QDraw.Line3D(a, b, 0.2f, 0.3f, Color.red, Color.blue);
                QDraw.Line3D(a, b, Color.green, Color.red);
            });

            var lines = draws.Draw("LineWS").Items<Line>();
            // Line3D defaults to an end width of 0.01 and to white. The two-colour overload sets
            // start and end separately.
            Assert.Equal(new[] { 0.01f, 0.3f, 0.01f }, lines.Select(l => l.endWidth));
            Assert.Equal(new[] { (Color32)Color.white, (Color32)Color.blue, (Color32)Color.red }, lines.Select(l => l.endColor));
            Assert.Equal((Color32)Color.green, lines[2].startColor);
        }

        [Fact]
        public unsafe void Points()
        {
            var positions3 = new[] { a, b };
            var positions4 = new[] { new Vector4(1, 2, 3, 0), new Vector4(4, 5, 6, 0) };
            var colors = new[] { (Color32)Color.red, (Color32)Color.green };
            var draws = Engine.Frame(() =>
            {
                QDraw.Point(a);
                QDraw.Point3D(b, 0.2f, Color.red);
                fixed (Vector3* p3 = positions3)
                fixed (Vector4* p4 = positions4)
                fixed (Color32* pc = colors)
                {
                    QDraw.Points(2, p3, 5, Color.blue);
                    QDraw.Points3D(2, p4, 0.3f, pc);
                }
            });

            var points = draws.Draw("Point").Items<PointItem>();
            // Screen-space Point stores its default size negated as -4, while Point3D stores 0.2
            // as given.
            Assert.Equal(new[] { -4f, 0.2f }, points.Select(p => p.width));
            Assert.Equal(new[] { a, b }, points.Select(p => p.center));

            // The two batched calls become separate BatchedPoints draws, told apart by a Vector3
            // or Vector4 keyword. The single blue is repeated for each point and the screen size 5
            // is stored as -5. Points3D copies the per-point colours and keeps 0.3 positive.
            var batched = draws.Where(d => d.Shader == "QuickDraw/BatchedPoints" && d.Pass == 0).ToList();
            var v3 = batched.Single(d => d.Keywords.Contains("Vector3"));
            Assert.Equal(positions3, v3.Items<Vector3>("_Positions"));
            Assert.All(v3.Items<Color32>("_Colors"), color => Assert.Equal((Color32)Color.blue, color));
            Assert.All(v3.Items<ExtraItem>("_Extras"), e => Assert.Equal(-5f, e.size));
            var v4 = batched.Single(d => d.Keywords.Contains("Vector4"));
            Assert.Equal(positions4, v4.Items<Vector4>("_Positions"));
            Assert.Equal(colors, v4.Items<Color32>("_Colors"));
            Assert.All(v4.Items<ExtraItem>("_Extras"), e => Assert.Equal(0.3f, e.size));
        }

        [Fact]
        public void Icons()
        {
            var draws = Engine.Frame(() =>
            {
                QDraw.Icon(0, a, 32);
                QDraw.Icon3D("house", b, 0.5f, Color.red);
                QDraw.Icon3D(0, c, Vector3.forward, Vector3.up, 0.5f);
            });

            var draw = draws.Draw("Icon");
            var icons = draw.Items<IconItem>();
            // The screen-sized icon of 32 is stored as -32, and both Icon3D calls keep 0.5.
            Assert.Equal(new[] { -32f, 0.5f, 0.5f }, icons.Select(i => i.size));
            Assert.Equal(new[] { a, b, c }, icons.Select(i => i.center));
            Assert.Equal((Color32)Color.red, icons[1].color);
            // The name overload resolves "house" to index 2 and leaves the normal zero. The
            // explicit overload stores forward and up as given.
            Assert.Equal((Vector3.zero, Vector3.forward), (icons[1].normal, icons[2].normal));
            Assert.Equal(Vector3.up, icons[2].up);
            Assert.Equal(new uint[] { 0, 2, 0 }, icons.Select(i => i.index));
            // The icon texture array has 5 layers, and "defaultIcon" is index 0.
            Assert.Equal(5, ((Texture2DArray)draw.Textures["_Icons"]).depth); // the settings asset's icons
            Assert.Equal(0, QDraw.GetIconIndexByName("defaultIcon"));
        }

        [Fact]
        public void Text()
        {
            var draws = Engine.Frame(() =>
            {
                QDraw.Text3D("Hi", a, 0.2f, Color.red);
                QDraw.Text3D(305, b);
            });

            var draw = draws.Draw("Char");
            var chars = draw.Items<CharItem>();
            Assert.Equal("Hi", new string(chars.Take(2).Select(ch => (char)ch.charIndex).ToArray()));
            // The two characters of "Hi" are centred at -0.5 and 0.5, with height 0.2 and red.
            Assert.Equal(new[] { -0.5f, 0.5f }, chars.Take(2).Select(ch => ch.center.w));
            Assert.Equal((0.2f, (Color32)Color.red), (chars[0].height, chars[0].color));
            // The digits of 305 are sorted by w, so the check is of their positions -1, 0 and 1
            // rather than their buffer order. Their default height is 0.1.
            var digits = chars.Skip(2).OrderBy(ch => ch.center.w).ToArray();
            Assert.Equal("305", new string(digits.Select(ch => (char)ch.charIndex).ToArray()));
            Assert.Equal(new[] { -1f, 0f, 1f }, digits.Select(ch => ch.center.w));
            Assert.Equal(0.1f, digits[0].height);

            var font = (Texture2DArray)draw.Textures["_Chars"];
            // Glyphs are 16 by 32 texels in 256 layers, and the _AspectRatio of 0.5 equals 16 /
            // 32.
            Assert.Equal((16, 32, 256), (font.width, font.height, font.depth));
            Assert.Equal(0.5f, draw.Floats["_AspectRatio"]);
        }

        [Fact]
        public void WireShapes()
        {
            // Each case draws in its own fresh frame, and the screen-space and world-space line
            // counts are compared together.
            void Expect(int screenLines, int worldLines, Action draw)
            {
                var draws = Engine.Frame(draw);
                Assert.Equal((screenLines, worldLines), (draws.Count("LineSS"), draws.Count("LineWS")));
            }

            Expect(3, 0, () => QDraw.Triangle(a, b, c));
            Expect(4, 0, () => QDraw.Quad(a, b, c));
            Expect(4, 0, () => QDraw.Polygon(a, b, c, Vector3.zero));
            Expect(3, 0, () => QDraw.Polyline(a, b, c, Vector3.zero));
            // Circle has 32 segments, and Sphere's 96 equals 3 * 32. Cube, Bounds and Frustum each
            // draw 12 edges.
            Expect(32, 0, () => QDraw.Circle(a, Vector3.up, 2));
            Expect(6, 0, () => QDraw.Arc(a, Vector3.up, Vector3.right, 2, 1));
            Expect(3, 1, () => QDraw.DirectionalArc(a, Vector3.up, Vector3.right, 2, 1));
            Expect(96, 0, () => QDraw.Sphere(a, 1));
            Expect(64, 0, () => QDraw.Hemisphere(a, Vector3.up, 1));
            Expect(68, 0, () => QDraw.Cylinder(a, b, 1));
            Expect(132, 0, () => QDraw.Capsule(a, b, 1));
            Expect(16, 0, () => QDraw.Pyramid(a, b, 4, 1));
            Expect(36, 0, () => QDraw.Cone(a, b, 1));
            Expect(38, 0, () => QDraw.Wheel(a, Vector3.up, 1, 6));
            Expect(10, 0, () => QDraw.Grid(a, b, c, 4));
            Expect(12, 0, () => QDraw.Cube(a, Vector3.one));
            Expect(12, 0, () => QDraw.Bounds(new Bounds(a, Vector3.one)));
            Expect(12, 0, () => QDraw.Frustum(new GameObject("Camera").AddComponent<Camera>()));
            // Arrow draws its shaft as a screen-space line and its head as one world-space line.
            // In the mixed case, three shafts and four heads mean the double-headed arrow adds two
            // heads.
            Expect(3, 3, () => QDraw.Pivot(a, Vector3.right, Vector3.up, 1));
            Expect(1, 1, () => QDraw.Arrow(a, b));
            Expect(3, 4, () =>
            {
                QDraw.Arrow(a, b, QDraw.ArrowStyle.Middle);
                QDraw.Arrow(a, b, QDraw.ArrowStyle.Tail, 0.1f, 0.1f);
                QDraw.Arrow(a, b, QDraw.ArrowStyle.DoubleHeaded, Color.red);
            });
            Expect(0, 1, () => QDraw.ArrowHead(a, Vector3.up, 1, 0.5f, Color.red));
            Expect(3, 0, () => QDraw.Mesh(Triangle()));

            var circle = Engine.Frame(() => QDraw.Circle(a, Vector3.up, 2)).Draw("LineSS").Items<Line>();
            // Every circle segment starts 2 from the centre at the centre's height, so the circle
            // lies in the plane normal to up.
            Assert.All(circle, l => Assert.Equal(2f, (l.start - a).magnitude, 4));
            Assert.All(circle, l => Assert.Equal(a.y, l.start.y, 4));
            var head = Engine.Frame(() => QDraw.Arrow(Vector3.zero, new Vector3(10, 0, 0))).Draw("LineWS").Items<Line>().Single();
            // For a 10-unit arrow the head starts at 8, 2 units back from the tip, and its width
            // runs from 0.4 to 0.
            Assert.Equal((new Vector3(8, 0, 0), 0.4f, 0f), (head.start, head.startWidth, head.endWidth));
            var shafts = Engine.Frame(() =>
            {
                QDraw.Arrow(a, b, QDraw.ArrowStyle.Tail);
                QDraw.Arrow(a, b, QDraw.ArrowStyle.Middle);
            }).Draw("LineSS").Items<Line>();
            // Tail and Middle styles still end their shafts at b.
            Assert.All(shafts, l => Assert.Equal(b, l.end));
        }

        [Fact]
        public void Solids()
        {
            void Expect(int doubleSided, int singleSided, Action draw)
            {
                var draws = Engine.Frame(draw);
                Assert.Equal((doubleSided, singleSided), (draws.Count("Triangle", 0), draws.Count("Triangle", 2)));
                // Pass 0 and pass 2 of Triangle are counted separately, and every draw call must
                // use Triangles topology.
                Assert.All(draws, d => Assert.Equal(MeshTopology.Triangles, d.Topology));
            }

            // Counts are vertices, three per triangle: SolidQuad's 6 is two triangles,
            // SolidCircle's 96 is 32 and SolidSphere's 324 is 108. Cube, sphere and mesh go to
            // pass 2, and the flat shapes to pass 0.
            Expect(3, 0, () => QDraw.SolidTriangle(a, b, c));
            Expect(6, 0, () => QDraw.SolidQuad(a, b, c));
            Expect(96, 0, () => QDraw.SolidCircle(a, Vector3.up, 1));
            Expect(18, 0, () => QDraw.SolidArc(a, Vector3.up, Vector3.right, 1, 1));
            Expect(0, 36, () => QDraw.SolidCube(a, Vector3.one));
            Expect(0, 324, () => QDraw.SolidSphere(a, 1));
            Expect(0, 3, () => QDraw.SolidMesh(Triangle()));

            var vertices = Engine.Frame(() => QDraw.SolidTriangle(a, b, c, Color.red, Color.green, Color.blue)).Draw("Triangle").Items<VertexItem>();
            Assert.Equal(new[] { a, b, c }, vertices.Select(v => v.position));
            // The per-corner colours stay with their vertices, in order.
            Assert.Equal(new Color32[] { Color.red, Color.green, Color.blue }, vertices.Select(v => v.color));
            var sphereDraw = Engine.Frame(() => QDraw.SolidSphere(a, 2)).Draw("Triangle", 2);
            var sphere = sphereDraw.Items<VertexItem>();
            var matrices = new Matrix4x4[2];
            sphereDraw.Buffers["_QD_Matrices"].GetData(matrices);
            // Each sphere vertex, transformed by the matrix its index names, must lie 2 from a, to
            // four decimals.
            Assert.All(sphere, v => Assert.Equal(2f, (matrices[v.matrixIndex].MultiplyPoint3x4(v.position) - a).magnitude, 4));
        }

        [Fact]
        public void StateAndSettingsReachTheShaders()
        {
            var draws = Engine.Frame(() =>
            {
                // Every setting is changed inside the frame's update and must reach the draw.
                // Colour and width go into the line item, and Tint becomes _QD_ZTestFailColor. The
                // pixel limits become floats, and AlphaFadeOut = false removes the keyword.
                QDraw.Color = Color.red;
                QDraw.LineWidth = 3;
                QDraw.Tint = Color.green;
                QDraw.PixelSizeMultiplier = 2;
                QDraw.MaxPoint3DPixelWidth = 10;
                QDraw.MaxIcon3DPixelSize = 20;
                QDraw.AlphaFadeOut = false;
                QDraw.Line(a, b);
            });

            var draw = draws.Draw("LineSS");
            var line = draw.Items<Line>().Single();
            Assert.Equal(((Color32)Color.red, 3f), (line.startColor, line.startWidth));
            Assert.Equal(Color.green, draw.Colors["_QD_ZTestFailColor"]);
            Assert.Equal((2f, 10f, 20f), (draw.Floats["_QD_PixelSizeMultiplier"], draw.Floats["_QD_MaxPoint3DPixelWidth"], draw.Floats["_QD_MaxIcon3DPixelWidth"]));
            Assert.DoesNotContain("AlphaFadeOut", draw.Keywords);

            // The reset is called outside any frame. The next frame, drawn by the same Script with
            // a new static update, must show the defaults: white, width 1, the keyword back and a
            // half-grey, half-transparent fail colour.
            QDraw.ResetAllSettingsToDefault();
            Assert.Equal((1f, true, float.PositiveInfinity), (QDraw.PixelSizeMultiplier, QDraw.AlphaFadeOut, QDraw.MaxIcon3DPixelSize));
            Script.update = () => QDraw.Line(a, b);
            draw = Engine.Run().Draw("LineSS");
            Assert.Equal(((Color32)Color.white, 1f), (draw.Items<Line>()[0].startColor, draw.Items<Line>()[0].startWidth));
            Assert.Contains("AlphaFadeOut", draw.Keywords);
            Assert.Equal(new Color(0.5f, 0.5f, 0.5f, 0.5f), draw.Colors["_QD_ZTestFailColor"]);
        }

        [Fact]
        public void TheRendererIsCreatedOnFirstUseAndResetEachFrame()
        {
            // Unlike Engine.Frame, this test does not touch QDraw before the frame, so no renderer
            // exists until the script's first QDraw call during Run.
            StandInEngine.Reset();
            Script.update = () => QDraw.Point(a, 3, Color.red);
            new GameObject("Script").AddComponent<Script>();
            Assert.Empty(Resources.FindObjectsOfTypeAll<QuickDrawRenderer>());
            Engine.Run();

            var renderer = Assert.Single(Resources.FindObjectsOfTypeAll<QuickDrawRenderer>());
            Assert.Equal(HideFlags.HideAndDontSave, renderer.gameObject.hideFlags);
            // The renderer's GameObject is hidden and not saved. The single point yields a draw
            // for pass 0 and one for pass 1, each with one item.
            Assert.Equal(new[] { "QuickDraw/Point pass 0: 1", "QuickDraw/Point pass 1: 1" }, StandInEngine.Draws.Select(d => d.ToString()));
            Assert.Equal(a, StandInEngine.Draws.Draw("Point").Items<PointItem>().Single().center);

            Script.update = null;
            Engine.Run();
            // With no update, the next frame draws nothing, so no item carries over from the
            // previous frame.
            Assert.Empty(StandInEngine.Draws);

            Script.update = () => QDraw.Point(b);
            var draw = Engine.Run().Draw("Point");
            var point = draw.Items<PointItem>().Single();
            // The earlier point's colour and size do not stick: the default point is -4 wide,
            // white and at matrix 0, which holds the identity. Only one renderer exists after
            // three frames.
            Assert.Equal((b, -4f, (Color32)Color.white, 0u), (point.center, point.width, point.color, point.matrixIndex));
            var matrices = new Matrix4x4[1];
            draw.Buffers["_QD_Matrices"].GetData(matrices);
            Assert.Equal(Matrix4x4.identity, matrices[0]);
            Assert.Single(Resources.FindObjectsOfTypeAll<QuickDrawRenderer>());
            Assert.Empty(StandInEngine.Log);
        }
    }
}
