/*
 * Builds a random circuit-diagram layout on a grid and draws it with schematic symbols.
 * CircuitGenerator lays out junction and element cells on a grid of twice the requested size plus
 * one, then removes random elements. It then reclassifies each junction by its remaining
 * connections, and each element as horizontal or vertical. Its Draw walks the cells and passes
 * element and ground positions to callbacks from ElectricalCircuitDemo, which picks a symbol for
 * each element. The demo builds a new generator on the first Update and whenever Columns or Rows
 * changes to a different whole number.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using Random = UnityEngine.Random;

namespace QuickDraw.Samples
{
    /// <summary>
    /// Generate runs only from the constructor, so a new layout needs a new instance. The layout
    /// comes from an unseeded System.Random, so each instance differs.
    /// </summary>
    class CircuitGenerator
    {
        enum Cell : byte
        {
            Empty = 0,
            Element,
            Junction,
            JunctionWithoutDot,
            Ground,
            VerticalWire,
            HorizontalWire,
            VerticalElement,
            HorizontalElement
        }

        private readonly System.Random rnd = new System.Random();
        private readonly int columns, rows;
        private readonly Cell[,] cells;

        private readonly Action<Vector3> drawVerticalElement;
        private readonly Action<Vector3> drawHorizontalElement;
        private readonly Action<Vector3, float> drawGround;

        public CircuitGenerator(int columns, int rows, Action<Vector3> drawVerticalElement, Action<Vector3> drawHorizontalElement, Action<Vector3, float> drawGround)
        {
            // Cells alternate between junction slots and connection slots, so a request of 25
            // gives 51 cells per side. The outer ring stays Empty, which lets neighbour checks on
            // interior cells look one step out without leaving the array.
            this.columns = (columns * 2) + 1;
            this.rows = (rows * 2) + 1;
            this.drawVerticalElement = drawVerticalElement;
            this.drawHorizontalElement = drawHorizontalElement;
            this.drawGround = drawGround;

            cells = new Cell[this.rows, this.columns];
            Generate();
        }

        /// <summary>
        /// Yields only interior cells, row by row, in a fixed order; drawing depends on that order
        /// to repeat the same symbol picks each frame.
        /// </summary>
        private IEnumerable<(int x, int y)> GetCells()
        {
            for (int y = 1; y < rows - 1; y++)
            {
                for (int x = 1; x < columns - 1; x++)
                {
                    yield return (x, y);
                }
            }
        }

        private void Generate()
        {
            GenerateElementsAndJunctions();
            RemoveRandomElements();
            ConvertJunctions();
            ConvertElements();
        }

        private void GenerateElementsAndJunctions()
        {
            foreach (var (x, y) in GetCells())
            {
                // Cells with both coordinates odd become junctions. Cells with exactly one odd
                // coordinate become elements linking two neighbouring junctions. Cells with both
                // coordinates even stay Empty as holes.
                if (x % 2 != 0 || y % 2 != 0)
                {
                    cells[y, x] = x % 2 != 0 && y % 2 != 0 ? Cell.Junction : Cell.Element;
                }
            }
        }

        private void RemoveRandomElements()
        {
            // Counts the whole expanded grid, so 51 by 51 gives 520 removals. Picks fall in
            // 2..size-2, so elements in row 1 and column 1 are never removed. A pick that misses
            // an element is retried, and after 1000 misses that removal is skipped.
            var toRemove = (columns * rows) / 5;
            for (int i = 0; i < toRemove; i++)
            {
                for (int tryAttempt = 0; tryAttempt < 1000; tryAttempt++)
                {
                    int x = 2 + rnd.Next(columns - 3);
                    int y = 2 + rnd.Next(rows - 3);

                    if (IsElement(x, y))
                    {
                        cells[y, x] = Cell.Empty;
                        break;
                    }
                }
            }
        }

        private void ConvertJunctions()
        {
            foreach (var (x, y) in GetCells())
            {
                if (cells[y, x] == Cell.Junction)
                {
                    // No element neighbours clears the junction, and one makes it a ground. Two in
                    // line make a straight wire, and two at a corner make an undotted junction.
                    // Three or four keep the dotted Junction.
                    int n = CountNeighbourElements(x, y);
                    if (n == 0)
                    {
                        cells[y, x] = Cell.Empty;
                    }
                    else if (n == 1)
                    {
                        cells[y, x] = Cell.Ground;
                    }
                    else if (n == 2)
                    {
                        if (IsElement(x, y - 1) && IsElement(x, y + 1))
                        {
                            cells[y, x] = Cell.VerticalWire;
                        }
                        else if (IsElement(x - 1, y) && IsElement(x + 1, y))
                        {
                            cells[y, x] = Cell.HorizontalWire;
                        }
                        else
                        {
                            cells[y, x] = Cell.JunctionWithoutDot;
                        }
                    }
                }
            }
        }

        private void ConvertElements()
        {
            foreach ((int x, int y) in GetCells())
            {
                if (cells[y, x] == Cell.Element)
                {
                    // An element on an even row lies between two junctions stacked vertically, so
                    // it is vertical. On an odd row it joins junctions side by side.
                    cells[y, x] = y % 2 == 0 ? Cell.VerticalElement : Cell.HorizontalElement;
                }
            }
        }

        private static IEnumerable<(int x, int y)> GetNeighbours(int x, int y)
        {
            yield return (x - 1, y);
            yield return (x + 1, y);
            yield return (x, y - 1);
            yield return (x, y + 1);
        }

        private int CountNeighbourElements(int x, int y)
        {
            return GetNeighbours(x, y).Count(p => IsElement(p.x, p.y));
        }

        public void Draw()
        {
            // Shifts by half the grid to centre the circuit on the origin. The shift multiplies
            // the current matrix, so the caller must reset QDraw.Matrix first, as Update does, or
            // the shift builds up.
            QDraw.Matrix = QDraw.Matrix * Matrix4x4.Translate(new Vector3(-columns / 2f, -rows / 2f, 0));

            foreach (var (x, y) in GetCells())
            {
                Vector3 position = new Vector3(x, y, 0);
                switch (cells[y, x])
                {
                    case Cell.VerticalElement:
                        drawVerticalElement?.Invoke(new Vector3(x, y, 0));
                        break;

                    case Cell.HorizontalElement:
                        drawHorizontalElement?.Invoke(new Vector3(x, y, 0));
                        break;

                    case Cell.Junction:
                        QDraw.Point(position);
                        DrawJunction(x, y);
                        break;

                    case Cell.JunctionWithoutDot:
                        DrawJunction(x, y);
                        break;

                    // A ground cell has exactly one element neighbour, so one branch fires. The
                    // angle turns the symbol's lead toward that element: 0 for left, 180 for
                    // right, -90 for below and 90 for above.
                    case Cell.Ground:
                        if (IsElement(x - 1, y))
                        {
                            drawGround.Invoke(position, 0);
                        }
                        if (IsElement(x + 1, y))
                        {
                            drawGround.Invoke(position, 180);
                        }
                        if (IsElement(x, y - 1))
                        {
                            drawGround.Invoke(position, -90);
                        }
                        if (IsElement(x, y + 1))
                        {
                            drawGround.Invoke(position, 90);
                        }
                        break;

                    case Cell.VerticalWire:
                        // Wires reach half a unit each way, meeting the element symbols that end
                        // at the cell border.
                        QDraw.Line(position + new Vector3(0, -0.5f, 0), position + new Vector3(0, 0.5f, 0));
                        break;

                    case Cell.HorizontalWire:
                        QDraw.Line(position + new Vector3(-0.5f, 0, 0), position + new Vector3(0.5f, 0, 0));
                        break;
                }
            }
        }

        /// <summary>
        /// Counts elements both before and after ConvertElements, so the junction pass and drawing
        /// give the same answers.
        /// </summary>
        private bool IsElement(int x, int y)
        {
            switch (cells[y, x])
            {
                case Cell.Element:
                case Cell.VerticalElement:
                case Cell.HorizontalElement:
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Draws a half-unit stub toward each element neighbour, so symbols ending at the cell edge
        /// connect to the junction point.
        /// </summary>
        private void DrawJunction(int x, int y)
        {
            Vector3 pos = new Vector3(x, y, 0);
            if (IsElement(x, y - 1))
            {
                QDraw.Ray(pos, Vector3.down * 0.5f);
            }
            if (IsElement(x, y + 1))
            {
                QDraw.Ray(pos, Vector3.up * 0.5f);
            }
            if (IsElement(x - 1, y))
            {
                QDraw.Ray(pos, Vector3.left * 0.5f);
            }
            if (IsElement(x + 1, y))
            {
                QDraw.Ray(pos, Vector3.right * 0.5f);
            }
        }
    }

    [ExecuteAlways]
    class ElectricalCircuitDemo : DemoBase
    {
        [Header("Electrical Circuit")]
        [Range(1, 5)]
        public float lineWidth = 1f;
        [Range(1, 20)]
        public float pointSize = 4;
        [Range(1, 64)]
        public int columns = 25;
        [Range(1, 64)]
        public int rows = 25;

        private CircuitGenerator circuitGenerator;

        /// <summary>
        /// Picked from by DrawRandomElement. Changing this list changes which symbol each cell
        /// shows, because the picks follow a fixed random sequence.
        /// </summary>
        readonly Action[] drawers = new Action[]
        {
            DrawResistor,
            DrawCapacitor,
            DrawVoltageSource,
            DrawInductor,
            DrawDiode,
            DrawLamp,
            DrawSwitch
        };

        public float LineWidth
        {
            get
            {
                return lineWidth;
            }
            set
            {
                lineWidth = value;
            }
        }
        public float PointSize
        {
            get
            {
                return pointSize;
            }
            set
            {
                pointSize = value;
            }
        }
        public float Columns
        {
            get
            {
                return columns;
            }
            set
            {
                // Rebuilds only when the whole-number value changes, so fractional slider moves
                // keep the current layout.
                if (columns != (int)value)
                {
                    columns = (int)value;
                    GenerateCircuit();
                }
            }
        }
        public float Rows
        {
            get
            {
                return rows;
            }
            set
            {
                if (rows != (int) value)
                {
                    rows = (int) value;
                    GenerateCircuit();
                }
            }
        }

        void Update()
        {
            if (circuitGenerator == null)
            {
                GenerateCircuit();
            }

            if (Application.isPlaying)
            {
                ControlCamera();
            }

            QDraw.Matrix = transform.localToWorldMatrix;
            QDraw.LineWidth = lineWidth;
            QDraw.PointSize = pointSize;

            // Reseeding every frame makes DrawRandomElement repeat the same sequence of picks, so
            // each element keeps its symbol from frame to frame.
            Random.InitState(0);
            circuitGenerator.Draw();
        }

        private void GenerateCircuit()
        {
            circuitGenerator = new CircuitGenerator(
                columns,
                rows,
                DrawVerticalElement,
                DrawHorizontalElement,
                DrawGround
                );
        }

        private void DrawHorizontalElement(Vector3 start)
        {
            using (var ctx = QDraw.Push())
            {
                // Symbols are drawn from (0,0) to (1,0). The half-unit shift centres a symbol on
                // its cell, so it spans x-0.5 to x+0.5.
                QDraw.Matrix *= Matrix4x4.Translate(start + new Vector3(-0.5f, 0, 0));
                DrawRandomElement();
            }
        }

        private void DrawVerticalElement(Vector3 start)
        {
            using (var ctx = QDraw.Push())
            {
                // Points are shifted first and then rotated -90 degrees, so (0,0) lands at y+0.5
                // and (1,0) at y-0.5.
                QDraw.Matrix *=
                    Matrix4x4.TRS(start, Quaternion.Euler(0, 0, -90), Vector3.one) *
                    Matrix4x4.Translate(new Vector3(-0.5f, 0, 0));

                DrawRandomElement();
            }
        }

        private static void DrawGround(Vector3 start, float angle)
        {
            using (var ctx = QDraw.Push())
            {
                // After the shift the lead points along -x; rotating by -angle turns it toward the
                // side chosen in Draw.
                QDraw.Matrix *=
                    Matrix4x4.TRS(start, Quaternion.Euler(0, 0, -angle), Vector3.one) *
                    Matrix4x4.Translate(new Vector3(-0.5f, 0, 0));

                DrawGround();
            }
        }

        private void DrawRandomElement()
        {
            drawers[Random.Range(0, drawers.Length)].Invoke();
        }

        private static void DrawResistor()
        {
            var p1 = new Vector3(0, 0, 0);
            var p2 = new Vector3(1, 0, 0);

            // Leads cover 0..0.25 and 0.75..1, with a 0.5 by 0.25 box between them centred on the
            // axis.
            var p3 = p1 + Vector3.right * (0.5f / 2);
            var p4 = p3 + Vector3.right * 0.5f;

            QDraw.Line(p1, p3);
            QDraw.Quad(p3 - Vector3.up * (0.25f / 2), new Vector3(0.5f, 0, 0), new Vector3(0, 0.25f, 0));
            QDraw.Line(p4, p2);
        }

        private static void DrawGround()
        {
            var p1 = new Vector3(0, 0, 0);
            var p2 = p1 + Vector3.right * (0.5f / 2);

            QDraw.Line(p1, p2);
            // After DrawGround's half-unit shift, the lead ends a quarter unit short of the ground
            // cell's centre, where the 0.5-tall bar crosses it.
            QDraw.Ray(p2 - Vector3.up * (0.5f / 2), new Vector3(0, 0.5f, 0));
        }

        private static void DrawSwitch()
        {
            var p1 = new Vector3(0, 0, 0);
            var p2 = new Vector3(1, 0, 0);

            var p3 = p1 + Vector3.right * (0.5f / 2);
            var p4 = p3 + Vector3.right * 0.5f;

            QDraw.Line(p1, p3);
            // Contacts at 0.25 and 0.75, with the blade raised 0.2 at its far end so it is drawn
            // open.
            QDraw.Point(p3);
            QDraw.Line(p3, p4 + Vector3.up * 0.2f);
            QDraw.Point(p4);
            QDraw.Line(p4, p2);
        }

        private static void DrawCapacitor()
        {
            var p1 = new Vector3(0, 0, 0);
            var p2 = new Vector3(1, 0, 0);

            // Plates at 0.45 and 0.55, each 0.5 tall and centred on the axis.
            var p3 = p1 + Vector3.right * (0.9f / 2);
            var p4 = p3 + Vector3.right * 0.1f;

            QDraw.Line(p1, p3);
            QDraw.Ray(p3 - Vector3.up * (0.5f / 2), new Vector3(0, 0.5f, 0));
            QDraw.Ray(p4 - Vector3.up * (0.5f / 2), new Vector3(0, 0.5f, 0));
            QDraw.Line(p4, p2);
        }

        private static void DrawVoltageSource()
        {
            var p1 = new Vector3(0, 0, 0);
            var p2 = new Vector3(1, 0, 0);

            var p3 = p1 + Vector3.right * (0.9f / 2);
            var p4 = p3 + Vector3.right * 0.1f;

            QDraw.Line(p1, p3);
            // A 0.25-tall plate at 0.45 and a 0.5-tall plate at 0.55, with a plus sign of
            // 0.05-unit arms at (0.75, 0.2).
            QDraw.Ray(p3 - Vector3.up * (0.5f / 4), new Vector3(0, 0.25f, 0));
            QDraw.Ray(p4 - Vector3.up * (0.5f / 2), new Vector3(0, 0.5f, 0));
            QDraw.Line(p4, p2);

            var p5 = p4 + new Vector3(0.2f, 0.2f, 0);
            QDraw.Ray(p5, Vector3.left * 0.1f / 2);
            QDraw.Ray(p5, Vector3.right * 0.1f / 2);
            QDraw.Ray(p5, Vector3.up * 0.1f / 2);
            QDraw.Ray(p5, Vector3.down * 0.1f / 2);
        }

        private static void DrawDiode()
        {
            var p1 = new Vector3(0, 0, 0);
            var p2 = new Vector3(1, 0, 0);

            var p3 = p1 + Vector3.right * (0.5f / 2);
            var p4 = p3 + Vector3.right * 0.5f;

            QDraw.Line(p1, p3);
            // A triangle with its 0.5-tall base at 0.25 and its tip at 0.75, closed by a bar at
            // the tip.
            QDraw.Triangle(p3 - Vector3.up * 0.5f / 2, p3 + Vector3.up * 0.5f / 2, p4);
            QDraw.Ray(p4 - Vector3.up * 0.5f / 2, new Vector3(0, 0.5f, 0));
            QDraw.Line(p4, p2);
        }

        private static void DrawInductor()
        {
            var p0 = new Vector3(0, 0, 0);
            var p4 = new Vector3(1, 0, 0);

            var p1 = p0 + Vector3.right * (0.25f / 2);
            var p3 = p1 + Vector3.right * (0.75f);

            QDraw.Line(p0, p1);

            // The arcs use 0.09375 as radius, and their centres step one diameter from 0.21875.
            // Four arcs therefore fill the coil span from 0.125 to exactly 0.875.
            var eh = Vector3.right * (0.75f / 8) * 2;
            var ep = p1 + eh / 2;

            for (int i = 0; i < 4; i++)
            {
                QDraw.Arc(ep, Vector3.forward, Vector3.right, 0.75f / 8, Mathf.PI);
                ep += eh;
            }

            QDraw.Line(p3, p4);
        }

        private static void DrawLamp()
        {
            var vl = new Vector3(0, 0, 0);
            var vr = new Vector3(1, 0, 0);

            var c = (vl + vr) / 2;
            // Quarter-unit leads from each end stop at 0.25 and 0.75, leaving the middle half for
            // the wheel drawn around the centre.
            QDraw.Ray(vl, Vector3.right * 0.25f);
            QDraw.Ray(vr, Vector3.left * 0.25f);
            QDraw.Wheel(c, Vector3.forward, 0.25f, 4, Mathf.PI / 4);
        }
    }
}
