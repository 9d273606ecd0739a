/*
 * Runs drawing calls inside Engine.Frame, which returns the draws recorded for that frame, then
 * checks a named draw's items, buffers or pass numbers against hand-worked values. The noise test
 * uses SimplexNoise directly, without a frame. Each test starts from a fresh frame, so state set
 * in one frame does not carry into the next.
 */
using System.Linq;
using QuickDraw.Samples;
using UnityEngine;
using Xunit;

namespace QuickDraw.Tests
{
    // The rules the drawing rests on: the state stack, dashes, numbers, sidedness, icon names and the noise.
    public class RuleTests
    {
        /// <summary>
        /// A shared point that is not at the origin, so any translation applied by the matrix stack
        /// shows up in the checked positions.
        /// </summary>
        static readonly Vector3 a = new Vector3(1, 2, 3);

        [Fact]
        public void PushAndPopRestoreTheMatrixAndTheState()
        {
            var draws = Engine.Frame(() =>
            {
                QDraw.Color = Color.red;
                using (QDraw.Push())
                {
                    QDraw.Matrix *= Matrix4x4.Translate(Vector3.up);
                    QDraw.Color = Color.blue;
                    QDraw.PointSize = 9;
                    using (QDraw.Push())
                    {
                        QDraw.Matrix *= Matrix4x4.Translate(Vector3.right);
                        QDraw.Point(a);
                    }
                    QDraw.Point(a);
                }
                QDraw.Point(a);
                QDraw.Push();
                QDraw.Matrix = Matrix4x4.Scale(Vector3.one * 2);
                QDraw.Pop();
                QDraw.Point(a);
            });

            var draw = draws.Draw("Point");
            var points = draw.Items<PointItem>();
            var matrices = new Matrix4x4[8];
            draw.Buffers["_QD_Matrices"].GetData(matrices);
            // The innermost point is translated up and then right: (1,2,3) + (0,1,0) + (1,0,0) =
            // (2,3,3). The middle one is only moved up, to (1,3,3). The last two are back at a,
            // because Pop undoes the scale set after a bare Push just as the using blocks do.
            Assert.Equal(new[] { new Vector3(2, 3, 3), new Vector3(1, 3, 3), a, a }, points.Select(p => matrices[p.matrixIndex].MultiplyPoint3x4(p.center)));
            Assert.Equal(new Color32[] { Color.blue, Color.blue, Color.red, Color.red }, points.Select(p => p.color));
            // The width field holds the point size negated: 9 inside the pushed scope and 4
            // outside, so the pop restores the earlier size as well.
            Assert.Equal(new[] { -9f, -9f, -4f, -4f }, points.Select(p => p.width));

            // More matrices in a frame than the buffer takes: the first 65536 go up and the frame still draws.
            draws = Engine.Frame(() =>
            {
                for (int i = 1; i <= 70000; i++)
                    QDraw.Matrix = Matrix4x4.Translate(Vector3.one * i);
                QDraw.Point(a);
            });
            Assert.Equal(1, draws.Count("Point"));
        }

        [Fact]
        public void DashedLinesSplitIntoDashesAndSpacesWithAShorterLastDash()
        {
            // A 0.22-long line is cut into 0.05 dashes with 0.05 gaps: 0–0.05, 0.1–0.15, then 0.2,
            // where the last dash is clipped at the line end, 0.22.
            var draws = Engine.Frame(() => QDraw.DashedLine(Vector3.zero, new Vector3(0.22f, 0, 0), Color.red));

            var dashes = draws.Draw("LineSS").Items<Line>().Select(l => (Round(l.start.x), Round(l.end.x)));
            Assert.Equal(new[] { (0f, 0.05f), (0.1f, 0.15f), (0.2f, 0.22f) }, dashes);
        }

        /// <summary>
        /// Rounds to four places so float sums such as 0.15000001 compare equal to the literal.
        /// </summary>
        static float Round(float f) => (float)System.Math.Round(f, 4);

        [Fact]
        public void NegativeNumbersLeadWithAMinusAndStayCentered()
        {
            var draws = Engine.Frame(() =>
            {
                QDraw.Text3D(-305, a);
                QDraw.Text3D(0, a);
            });

            var chars = draws.Draw("Char").Items<CharItem>();
            // The four characters of -305 come first; ordering them by w, their offset, reads them
            // left to right. Offsets -1.5 to 1.5 keep the four characters centered, and the single
            // '0' sits at offset 0.
            var negative = chars.Take(4).OrderBy(c => c.center.w).ToArray();
            Assert.Equal("-305", new string(negative.Select(c => (char)c.charIndex).ToArray()));
            Assert.Equal(new[] { -1.5f, -0.5f, 0.5f, 1.5f }, negative.Select(c => c.center.w));
            Assert.Equal(('0', 0f), ((char)chars[4].charIndex, chars[4].center.w));
        }

        [Fact]
        public void SolidsAreDoubleOrSingleSidedAndDrawnBehindObstaclesAsSet()
        {
            var draws = Engine.Frame(() => QDraw.SolidQuad(a, Vector3.up, Vector3.right));
            // By default a solid makes two draws, with passes 0 and 1; single-sided geometry gives
            // passes 2 and 3.
            Assert.Equal(new[] { 0, 1 }, draws.Select(d => d.Pass));

            draws = Engine.Frame(() =>
            {
                QDraw.DoubleSidedGeometry = false;
                QDraw.SolidQuad(a, Vector3.up, Vector3.right);
            });
            Assert.Equal(new[] { 2, 3 }, draws.Select(d => d.Pass));

            draws = Engine.Frame(() =>
            {
                QDraw.VisibleThroughObstacles = false;
                QDraw.SolidTriangle(a, a, a);
                QDraw.SolidCube(a, Vector3.one);
                QDraw.Line(a, a);
                QDraw.Line3D(a, a);
                QDraw.Point(a);
                QDraw.Icon(0, a, 1);
                QDraw.Text3D("x", a);
            });
            // Seven draws are expected: the first with pass 2 and the rest with pass 0.
            Assert.Equal(new[] { 2, 0, 0, 0, 0, 0, 0 }, draws.Select(d => d.Pass));
        }

        [Fact]
        public void AnIconNameThatIsMissingDrawsNothing()
        {
            var draws = Engine.Frame(() =>
            {
                // An unknown name maps to -1, and each icon overload then adds nothing, so the
                // frame records no draws.
                Assert.Equal(-1, QDraw.GetIconIndexByName("missing"));
                QDraw.Icon("missing", a, 16);
                QDraw.Icon3D("missing", a, 1, Color.red);
                QDraw.Icon3D("missing", a, Vector3.up, Vector3.forward, 1);
            });

            Assert.Empty(draws);
        }

        [Fact]
        public void SimplexNoiseIsSeededBoundedAndSumsItsOctaves()
        {
            var noise = new SimplexNoise(7);
            // Samples 2000 points along a straight line through space. The same seed gives equal
            // values and another seed gives different ones.
            float[] Sample(SimplexNoise n) => Enumerable.Range(0, 2000).Select(i => n.GetValue(i * 0.37f, i * -0.11f, i * 0.05f)).ToArray();
            var values = Sample(noise);

            Assert.Equal(values, Sample(new SimplexNoise(7)));
            Assert.NotEqual(values, Sample(new SimplexNoise(8)));
            Assert.All(values, v => Assert.InRange(v, -1f, 1f));
            Assert.True(values.Max() > 0.5f && values.Min() < -0.5f);

            // Three octaves from frequency 1 and amplitude 0.8, each doubling the frequency and
            // halving the amplitude, give the coordinates (1,2,3), (2,4,6) and (4,8,12) with
            // weights 0.8, 0.4 and 0.2.
            float expected = noise.GetValue(1, 2, 3) * 0.8f + noise.GetValue(2, 4, 6) * 0.4f + noise.GetValue(4, 8, 12) * 0.2f;
            Assert.Equal(expected, noise.GetFractalValue(1, 2, 3, 3, 1, 0.8f), 5);
            // The two-coordinate overload must match the three-coordinate one with z = 0.
            Assert.Equal(noise.GetFractalValue(1, 2, 0, 2, 0.5f, 1), noise.GetFractalValue(1, 2, 2, 0.5f, 1));
        }
    }
}
