/*
 * Loads each example scene through Engine.Scene, which resets the global engine, registers the
 * demo scenes and runs a given number of frames. Each test then checks the draw calls of the last
 * frame, reading counts, buffer contents, text and component state. Draw and Find both use Single,
 * so a missing or duplicated shader pass or component fails the test at that lookup. Some tests
 * run more frames with Engine.Run, press keys or read private fields. The two tests that change
 * the working directory or the WAV variable put them back in finally blocks.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using QuickDraw.Samples;
using UnityEngine;
using Xunit;

namespace QuickDraw.Tests
{
    // Each demo's scene is built by the example's own code, a few frames run, and what it drew is checked.
    public class DemoTests
    {
        /// <summary>
        /// Single fails the test unless exactly one T is found, so the scene must hold exactly one
        /// of the component being checked.
        /// </summary>
        static T Find<T>() where T : Component => Resources.FindObjectsOfTypeAll<T>().Single();

        [Fact]
        public void HelloWorldWritesItsTextAndDrawsTheSpiral()
        {
            // Engine.Scene returns the draws of the last frame run, here the second.
            var draws = Engine.Scene("HelloWorld", 2);

            Assert.Equal("Quick Draw", draws.Text());
            var chars = draws.Draw("Char").Items<CharItem>();
            // The ten characters of "Quick Draw" sit at w = i - 4.5, from -4.5 to 4.5 in steps of
            // one, so the text is centred on its anchor, as "Hi" is at -0.5 and 0.5 in
            // LibraryTests.
            Assert.Equal(Enumerable.Range(0, 10).Select(i => i - 4.5f), chars.Select(c => c.center.w));
            Assert.All(chars, c => Assert.Equal((Color32)Color.yellow, c.color));
            var points = draws.Draw("Point").Items<PointItem>();
            // The first 2500 points form the spiral: point i lies at horizontal radius Lerp(0.5,
            // 3, i / 2500), so i = 1250 gives 1.75, checked to three decimals. The 2501st point is
            // not checked for radius.
            Assert.Equal(2501, points.Length);
            for (int i = 0; i < 2500; i++)
            {
                var p = points[i].center;
                Assert.Equal(Mathf.Lerp(0.5f, 3f, i / 2500f), Mathf.Sqrt(p.x * p.x + p.z * p.z), 3);
            }
            // Screen-space point calls store their size negated (QDraw.Point's default arrives as
            // -4 in LibraryTests), and all 2501 points here carry -6.
            Assert.All(points, p => Assert.Equal(-6f, p.width));
            Assert.Equal(5032, draws.Count("LineSS"));
            Assert.DoesNotContain(draws, d => d.Pass == 1);
        }

        [Fact]
        public void GalleryShowsEveryPrimitiveWithItsTitle()
        {
            var draws = Engine.Scene("Gallery", 2);

            foreach (var shader in new[] { "Triangle", "LineSS", "LineWS", "Point", "BatchedPoints", "Icon", "Char" })
                Assert.True(draws.Count(shader) > 0, shader);
            var text = draws.Text();
            foreach (var title in new[] { "QDraw.Points3D", "QDraw.SolidSphere", "QDraw.Frustum", "QDraw.DirectionalArc", "QDraw.Capsule" })
                Assert.Contains(title, text);
            // 41 showcase titles are registered, and the empty log means nothing at all was logged
            // over the two frames, not only no exceptions.
            Assert.Equal(41, Find<GalleryDemo>().showcaseTitles.Count);
            Assert.Empty(StandInEngine.Log);
        }

        [Fact]
        public void PerformanceCountsEachPrimitiveAndLogsItsRate()
        {
            // The demo runs in a fresh temporary directory, so the results.txt it writes to the
            // working directory is isolated and read back from there. The finally block restores
            // the previous directory even when an assertion fails.
            var directory = Directory.CreateTempSubdirectory().FullName;
            var previous = Environment.CurrentDirectory;
            Environment.CurrentDirectory = directory;
            try
            {
                var draws = Engine.Scene("Performance", 3);
                // After three frames the first benchmark shows 300 batched points, and its caption
                // reads 300 per millisecond.
                Assert.Equal(300, draws.Count("BatchedPoints"));
                Assert.StartsWith("Batched Points (300 per millisecond)", draws.Text());

                // Runs up to 2000 more frames until the first log line appears. If none appears,
                // Assert.Single below fails on the empty log.
                for (int frame = 0; frame < 2000 && StandInEngine.Log.Count == 0; frame++)
                    Engine.Run();
                var log = Assert.Single(StandInEngine.Log);
                // The line must be "Log: 0; Batched Points; " followed by digits. results.txt must
                // hold exactly that text, minus the "Log: " prefix, as its only line.
                Assert.Matches(@"^Log: 0; Batched Points; \d+$", log);
                Assert.Equal(log.Substring("Log: ".Length), File.ReadAllLines(Path.Combine(directory, "results.txt")).Single());

                // Runs up to 3000 frames until the caption moves on to Batched Lines. Every
                // screen-space line of that frame must then be 0.3 long, to three decimals.
                for (int frame = 0; frame < 3000 && !StandInEngine.Draws.Text().StartsWith("Batched Lines"); frame++)
                    Engine.Run();
                Assert.All(StandInEngine.Draws.Draw("LineSS").Items<Line>(), l => Assert.Equal(0.3f, (l.end - l.start).magnitude, 3));
            }
            finally
            {
                Environment.CurrentDirectory = previous;
            }
        }

        [Fact]
        public void PointCloudLandsOnTheHouseWallsInTheirColour()
        {
            var draws = Engine.Scene("PointCloud", 3);

            var cloud = draws.Draw("BatchedPoints");
            var positions = cloud.Items<Vector3>("_Positions");
            var colors = cloud.Items<Color32>("_Colors");
            Color32 houseColor = Find<MeshRenderer>().sharedMaterials[0].color;
            // Entries whose x is NaN are left out as unplaced, and exactly 3000 placed points must
            // remain.
            var hits = Enumerable.Range(0, positions.Length).Where(i => !float.IsNaN(positions[i].x)).ToArray();
            Assert.Equal(3000, hits.Length);
            foreach (int i in hits)
            {
                var p = positions[i];
                // A point is on a wall when, within 1e-3, |x| or |z| equals 6, or y equals -2 or
                // 4. For example, (6.0004, 1, 2) passes by its x, while (3, 1, 2) fails every
                // test.
                bool onWall = Math.Abs(Math.Abs(p.x) - 6) < 1e-3 || Math.Abs(Math.Abs(p.z) - 6) < 1e-3 ||
                              Math.Abs(p.y + 2) < 1e-3 || Math.Abs(p.y - 4) < 1e-3;
                Assert.True(onWall, $"{p} is not on a wall");
                // Each placed point takes the colour of the first material of the scene's single
                // MeshRenderer.
                Assert.Equal(houseColor, colors[i]);
            }
            Assert.Equal(36, draws.Count("LineSS"));
        }

        [Fact]
        public void MobiusStripIsASingleSidedSurfaceWithEdges()
        {
            var draws = Engine.Scene("MobiusStrip", 2);

            // The tuple checks three counts at once. Pass 0 has no Triangle items and pass 2 has
            // 12000, which are vertices, as SolidTriangle yields 3 in LibraryTests. There are also
            // 8000 world-space lines.
            Assert.Equal((0, 12000, 8000), (draws.Count("Triangle", 0), draws.Count("Triangle", 2), draws.Count("LineWS")));
            // Every vertex has alpha 51 of 255, which is the Color32 form of 0.2.
            Assert.All(draws.Draw("Triangle", 2).Items<VertexItem>(), v => Assert.Equal(51, v.color.a));
        }

        [Fact]
        public void SimpleMeshInspectorMarksVerticesTrianglesAndIndices()
        {
            var draws = Engine.Scene("SimpleMeshInspector", 2);

            var mesh = Find<SimpleMeshInspector>().mesh;
            // There is one point per mesh vertex, and their centres equal the vertices in the same
            // order.
            Assert.Equal(mesh.vertices, draws.Draw("Point").Items<PointItem>().Select(p => p.center));
            // Expected totals: 8 + 6 * 4 = 32 characters, 24 screen-space lines of width 2 and 8 +
            // 24 = 32 world-space lines.
            Assert.Equal(8 + 6 * 4, draws.Count("Char"));
            Assert.Equal(24, draws.Draw("LineSS").Items<Line>().Count(l => l.startWidth == 2));
            Assert.Equal(8 + 24, draws.Count("LineWS"));
        }

        [Fact]
        public void TestSceneDrawsFramesAndPointsButNoUnknownIcon()
        {
            var draws = Engine.Scene("Test", 2);

            Assert.Equal((12, 2, 0), (draws.Count("LineSS"), draws.Count("Point"), draws.Count("Icon")));
            // The two widths come in draw order: one negated as screen-space calls store it, one
            // positive as Point3D stores it.
            Assert.Equal(new[] { -64f, 0.5f }, draws.Draw("Point").Items<PointItem>().Select(p => p.width));
        }

        [Fact]
        public void TrackMovesItsCameraWhilePlayingAndDrawsTheTrackInEditMode()
        {
            // While playing, the track draws nothing for 30 frames. Instead its camera must end up
            // between 0.1 and 5 units from the first waypoint.
            var draws = Engine.Scene("Track", 30);
            Assert.Empty(draws);
            var track = Find<Track>();
            var start = track.waypoints[0].position;
            Assert.InRange((track.trackCamera.transform.position - start).magnitude, 0.1f, 5f);

            // The scene is rebuilt by hand rather than through Engine.Scene, so that
            // SetPlaying(false) comes after Reset and before LoadScene. One frame in edit mode
            // then draws the track.
            StandInEngine.Reset();
            StandInEngine.SetPlaying(false);
            StandInEngine.LoadScene("Track");
            draws = Engine.Run();
            // Find runs again on the reloaded scene instead of reusing track. Each waypoint gets
            // one point, in waypoint order.
            Assert.Equal(Find<Track>().waypoints.Select(w => w.position), draws.Draw("Point").Items<PointItem>().Select(p => p.center));
            Assert.Equal((64, 16), (draws.Count("LineSS"), draws.Count("LineWS")));
        }

        [Fact]
        public void VectorFieldDrawsArrowsAndMovesItsParticles()
        {
            // Items copies into a new array, so the frame-1 positions survive for comparison with
            // those of frame 2.
            var first = Engine.Scene("VectorField", 1).Draw("BatchedPoints").Items<Vector3>("_Positions");
            var draws = Engine.Run();

            // 2 * 30 * 30 = 1800 world-space lines, two for each of 900 arrows. The odd indices
            // are the heads, which taper from 0.04 to 0.
            Assert.Equal(2 * 30 * 30, draws.Count("LineWS"));
            var particles = draws.Draw("BatchedPoints").Items<Vector3>("_Positions");
            Assert.Equal(10000, particles.Length);
            // All 10000 particles stay within |x|, |z| <= 5 on the y = 0 plane. Compared index by
            // index, more than 9000 must differ from frame 1.
            Assert.All(particles, p => Assert.True(Math.Abs(p.x) <= 5 && Math.Abs(p.z) <= 5 && p.y == 0));
            Assert.True(particles.Zip(first, (p, q) => p != q).Count(moved => moved) > 9000);
            var arrows = draws.Draw("LineWS").Items<Line>();
            Assert.All(arrows.Where((_, i) => i % 2 == 1), head => Assert.Equal((0.04f, 0f), (head.startWidth, head.endWidth)));
        }

        [Fact]
        public void FlamingStarDrawsItsParticlesAsWorldSpaceLines()
        {
            var draws = Engine.Scene("FlamingStar", 2);

            var lines = draws.Draw("LineWS").Items<Line>();
            // Exactly 100000 lines are drawn. Only the first 1000 are checked for a width of 0.003
            // tapering to 0.
            Assert.Equal(100000, lines.Length);
            Assert.All(lines.Take(1000), l => Assert.Equal((0.003f, 0f), (l.startWidth, l.endWidth)));
        }

        [Fact]
        public void FractalTreeGrowsFourBranchesAtEachSegment()
        {
            var draws = Engine.Scene("FractalTree", 2);

            // 1365 = 1 + 4 + 16 + 64 + 256 + 1024, the segment count of six levels in which each
            // segment grows four branches. The tree also has 96 triangle vertices and 38
            // screen-space lines.
            Assert.Equal((1365, 96, 38), (draws.Count("LineWS"), draws.Count("Triangle"), draws.Count("LineSS")));
            Assert.All(draws.Draw("Icon").Items<IconItem>(), leaf => Assert.Equal(1u, leaf.index)); // chestnut-leaf
            Assert.DoesNotContain(draws, d => d.Pass == 1);
        }

        [Fact]
        public void DiscoSpiralDrawsOnlyItsDiscoBallsWithoutSound()
        {
            // With the variable unset, WasapiAudio.StartListen returns before starting its thread,
            // so no spectrum arrives. Only the 200 world-space lines are drawn, and no triangles.
            Environment.SetEnvironmentVariable(WasapiAudio.WasapiAudio.WavFileVariable, null);
            var draws = Engine.Scene("DiscoSpiral", 3);

            Assert.Equal(200, draws.Count("LineWS"));
            Assert.Equal(0, draws.Count("Triangle"));
        }

        [Fact]
        public void DiscoSpiralColumnsFollowTheSound()
        {
            var wav = Path.Combine(Directory.CreateTempSubdirectory().FullName, "tone.wav");
            // Writes half a second of a 1000 Hz sine at half gain, 44100 Hz mono, as a 16-bit WAV
            // in a fresh temporary directory. WasapiAudio reads this file once listening starts.
            var tone = new SignalGenerator(44100, 1) { Frequency = 1000, Gain = 0.5, Type = SignalGeneratorType.Sin };
            WaveFileWriter.CreateWaveFile16(wav, tone.Take(TimeSpan.FromSeconds(0.5)));
            Environment.SetEnvironmentVariable(WasapiAudio.WasapiAudio.WavFileVariable, wav);
            try
            {
                Engine.Scene("DiscoSpiral", 1);
                // Polls up to 200 times, sleeping 10 ms before each frame, because the audio
                // thread paces itself to real time. Triangle items are vertices, so six make one
                // two-triangle quad. Returns -1 if the condition never holds, which fails either
                // assertion below.
                int RunUntil(Func<int, bool> done)
                {
                    for (int i = 0; i < 200; i++)
                    {
                        Thread.Sleep(10);
                        Engine.Run();
                        int quads = StandInEngine.Draws.Count("Triangle") / 6;
                        if (done(quads))
                            return quads;
                    }
                    return -1;
                }

                // First some columns must appear, between 1 and 1000 quads. After the file ends,
                // Play hands on an all-zero spectrum, and the columns must drop to none. The 200
                // polls of at least 10 ms give at least 2 s, four times the length of the sound.
                Assert.InRange(RunUntil(quads => quads > 0), 1, 1000);
                Assert.Equal(0, RunUntil(quads => quads == 0));
            }
            finally
            {
                // Clears the variable and resets the engine even on failure, so later tests get
                // neither the tone nor this scene.
                Environment.SetEnvironmentVariable(WasapiAudio.WasapiAudio.WavFileVariable, null);
                StandInEngine.Reset();
            }
        }

        [Fact]
        public void DrunkenBunnyDistortsTheMeshEdges()
        {
            var draws = Engine.Scene("DrunkenBunny", 2);

            var lines = draws.Draw("LineWS").Items<Line>();
            // 12 * 21 = 252 lines. Over half the start points must lie more than 0.01 off the
            // octahedron. Every segment must stay between 1e-4 and 0.5 long, so edges are moved
            // without collapsing or stretching far.
            Assert.Equal(12 * 21, lines.Length);
            // Undistorted, every point lies on the octahedron (|x| + |y| + |z| = 1) and no segment is empty.
            Assert.True(lines.Count(l => Math.Abs(Math.Abs(l.start.x) + Math.Abs(l.start.y) + Math.Abs(l.start.z) - 1) > 0.01f) > lines.Length / 2);
            Assert.All(lines, l => Assert.InRange((l.start - l.end).magnitude, 1e-4f, 0.5f));

            var demo = Find<DrunkenBunnyDemo>();
            // Disabling and re-enabling the component must leave 252 lines on the next frame, so
            // edges are neither dropped nor doubled.
            demo.enabled = false;
            demo.enabled = true;
            Assert.Equal(12 * 21, Engine.Run().Count("LineWS"));
        }

        [Fact]
        public void ElectricalCircuitDrawsWiresAndJunctions()
        {
            var draws = Engine.Scene("ElectricalCircuit", 2);

            Assert.True(draws.Count("LineSS") > 1000);
            // Junctions carry -4, the negated default of a screen-space point, and wires carry
            // width 1, QDraw.Line's default.
            Assert.All(draws.Draw("Point").Items<PointItem>(), p => Assert.Equal(-4f, p.width));
            Assert.All(draws.Draw("LineSS").Items<Line>(), l => Assert.Equal(1f, l.startWidth));
        }

        [Fact]
        public void LorenzAttractorGrowsItsCurve()
        {
            // After ten more frames the curve must have more world-space lines than after the
            // first ten. The curve length must match its slider, and exactly one point is drawn.
            var before = Engine.Scene("LorenzAttractor", 10).Count("LineWS");
            Engine.Run(10);

            Assert.True(StandInEngine.Draws.Count("LineWS") > before);
            var demo = Find<LorenzAttractorDemo>();
            Assert.Equal(demo.curveLength, demo.curveLengthSlider.value);
            Assert.Equal(1, StandInEngine.Draws.Count("Point"));
        }

        [Fact]
        public void LoveTunnelPlaysItsIntroThenTheTunnel()
        {
            // After 59 frames the intro still draws nothing. A fresh scene run for 90 frames must
            // show at least one blue screen-space line.
            var draws = Engine.Scene("LoveTunnel", 59);
            Assert.Empty(draws);

            draws = Engine.Scene("LoveTunnel", 90);
            Assert.Contains(draws.Draw("LineSS").Items<Line>(), l => l.startColor.Equals((Color32)Color.blue));

            // The tunnel speeds up through the intro's last phase and does not slow down when the intro ends.
            var demo = Find<LoveTunnelDemo>();
            // currentPosition is private, so it is read by reflection after each of 700 frames.
            var position = typeof(LoveTunnelDemo).GetField("currentPosition", BindingFlags.Instance | BindingFlags.NonPublic);
            var positions = new float[700];
            for (int frame = 0; frame < positions.Length; frame++)
            {
                Engine.Run();
                positions[frame] = (float)position.GetValue(demo);
            }
            // Only forward steps are kept, and each must be at least 0.9 times the step before it.
            // After a step of 0.10, a step of 0.09 passes and one of 0.08 fails, so the speed may
            // dip by at most 10% between moves.
            var steps = positions.Zip(positions.Skip(1), (p, next) => next - p).Where(step => step > 0).ToArray();
            Assert.All(steps.Zip(steps.Skip(1)), pair => Assert.True(pair.Second >= 0.9f * pair.First));
            Assert.Equal(10000, StandInEngine.Draws.Count("Point"));
            Assert.True(StandInEngine.Draws.Count("Triangle") > 0);
        }

        [Fact]
        public void LoveTunnelTakesTheBeatFromSpaceTaps()
        {
            // Zero frames only load the scene, so playIntro can be turned off before the first
            // Update runs.
            Engine.Scene("LoveTunnel", 0);
            Find<LoveTunnelDemo>().playIntro = false;
            for (int frame = 1; frame <= 62; frame++)
            {
                // Space is pressed before frames 2, 32 and 62, 30 frames apart, and BpmMeter must
                // then report 120 to one decimal place.
                if (frame % 30 == 2)
                    StandInEngine.PressKey(KeyCode.Space);
                Engine.Run();
            }

            Assert.Equal(120f, BpmMeter.LastBeatsPerMinute, 1);
        }

        [Fact]
        public void GizmosDemoDrawsWithQDrawBesideTheGizmos()
        {
            var draws = Engine.Scene("Gizmos", 2);

            var text = draws.Text();
            Assert.Contains("Rendered with QDraw.XXX", text);
            Assert.Contains("Rendered with Gizmos.DrawXXX", text);
            // 36 and 324 match the pass-2 vertex counts of SolidCube and SolidSphere in
            // LibraryTests, plus 24 more, alongside one icon.
            Assert.Equal((36 + 324 + 24, 1), (draws.Count("Triangle", 2), draws.Count("Icon")));
        }

        [Fact]
        public void GradientsBlendTheCornerColours()
        {
            var draws = Engine.Scene("Gradients", 2);

            var vertices = draws.Draw("Triangle").Items<VertexItem>();
            Assert.Equal(9, vertices.Length);
            // Nine vertices, three triangles: the first three are cyan, yellow and green. The last
            // screen-space line widens from 2 to 10.
            Assert.Equal(new Color32[] { Color.cyan, Color.yellow, Color.green }, vertices.Take(3).Select(v => v.color));
            var gradientLine = draws.Draw("LineSS").Items<Line>().Last();
            Assert.Equal((2f, 10f), (gradientLine.startWidth, gradientLine.endWidth));
        }

        [Fact]
        public void GraphDrawsNodesNumbersAndTheTreeOfEdges()
        {
            var draws = Engine.Scene("Graph", 2);

            Assert.Equal(100, draws.Count("Point"));
            // 9 + 90 * 2 + 3 = 192 characters, written as 9 one-character and 90 two-character
            // labels plus 3 more.
            Assert.Equal(9 + 90 * 2 + 3, draws.Count("Char"));
            // 99 edges of width 0.02, the edge count of a tree on 100 nodes.
            Assert.Equal(99, draws.Draw("LineWS").Items<Line>().Count(l => l.startWidth == 0.02f));
            Assert.Equal(new uint[] { 2, 3, 4 }, draws.Draw("Icon").Items<IconItem>().Select(i => i.index)); // house, checkered-flag, bus

            // Through the five seconds still: the phase runs from 0 to 1 and the bus moves every frame until the end.
            var bus = new Vector3[297];
            // Runs 297 frames. At frame 147, about halfway, stillPhase must read 0.5 to two
            // decimals. The bus icon, index 4 and found with Single, must change position between
            // every pair of consecutive frames.
            for (int frame = 0; frame < bus.Length; frame++)
            {
                bus[frame] = Engine.Run().Draw("Icon").Items<IconItem>().Single(i => i.index == 4).center;
                if (frame == 147)
                    Assert.Equal(0.5f, Find<GraphDemo>().stillPhase, 2);
            }
            Assert.All(bus.Zip(bus.Skip(1)), pair => Assert.NotEqual(pair.First, pair.Second));
        }

        [Fact]
        public void MegademoGoesToTheNextSceneAndHidesItsPanels()
        {
            Engine.Scene("Megademo", 3);
            var controller = Find<MegademoController>();
            var input = Find<UserInputController>();
            Assert.IsType<HelloWorldDemo>(input.demoBase);
            Assert.Equal("Quick Draw", StandInEngine.Draws.Text());

            // Two NextScene calls, followed by 5 and then 70 frames, must land on Gallery. No
            // HelloWorldDemo may remain anywhere, the left text must read Gallery and the right
            // text must be disabled.
            controller.NextScene();
            Engine.Run(5);
            controller.NextScene();
            Engine.Run(70);
            Assert.IsType<GalleryDemo>(input.demoBase);
            Assert.Empty(Resources.FindObjectsOfTypeAll<HelloWorldDemo>());
            Assert.Equal("Gallery", controller.leftText.text);
            Assert.False(controller.rightText.enabled);

            var canvas = Find<HelpPanel>().GetComponent<Canvas>();
            // Each H press needs one frame to take effect. The presses cycle from only the help
            // canvas hidden, to canvas, header and footer all hidden, to everything shown again.
            bool[] Hidden() => new[] { !canvas.enabled, !controller.header.gameObject.activeSelf, !controller.footer.gameObject.activeSelf };
            StandInEngine.PressKey(KeyCode.H);
            Engine.Run();
            Assert.Equal(new[] { true, false, false }, Hidden());
            StandInEngine.PressKey(KeyCode.H);
            Engine.Run();
            Assert.Equal(new[] { true, true, true }, Hidden());
            StandInEngine.PressKey(KeyCode.H);
            Engine.Run();
            Assert.Equal(new[] { false, false, false }, Hidden());

            // The first V press sets vSyncCount to 0 and the second sets it back to 1, each after
            // one frame.
            StandInEngine.PressKey(KeyCode.V);
            Engine.Run();
            Assert.Equal(0, QualitySettings.vSyncCount);
            StandInEngine.PressKey(KeyCode.V);
            Engine.Run();
            Assert.Equal(1, QualitySettings.vSyncCount);
            Assert.Empty(StandInEngine.Log);
        }
    }
}
