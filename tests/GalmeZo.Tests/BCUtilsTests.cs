/*
 * Exercises the BCUtils geometry commands against an in-memory drawing. Each test builds entities
 * in a fresh active document and then runs a command through CommandManager, through a Module1
 * entry point or by calling GeometryAlgo.GetPolygonAroundPoint directly. It compares the resulting
 * polylines as rounded coordinate strings. Results are read back by layer ("clean" or "polygon")
 * and by entity id; ids start at 1 in the order entities are appended. Module1 entry points run on
 * their own thread, so RunAsCadProgram polls the shared g_NetCommandStatus until it reaches 99
 * before any assertion looks at the drawing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using BCUtils;
using GalmeZo.ApplicationServices;
using GalmeZo.DatabaseServices;
using GalmeZo.Geometry;
using GalmeZo.Runtime;
using Xunit;

namespace GalmeZo.Tests
{
    public class BCUtilsTests
    {
        /// <summary>
        /// Replaces the active document first, so the commands run afterwards work on this empty
        /// drawing. Loading the assembly that holds GeometryAlgo makes its commands known to
        /// CommandManager.Execute.
        /// </summary>
        private static Document NewDrawing()
        {
            Document doc = GalmeZoApiTests.NewDrawing();
            CommandManager.LoadAssembly(typeof(GeometryAlgo).Assembly.Location);
            return doc;
        }

        private static Point3d P(double x, double y)
        {
            return new Point3d(x, y, 0);
        }

        /// <summary>
        /// xy must hold an even count of numbers, read as x,y pairs; every bulge is 0, and closed
        /// is set only after all vertices are added.
        /// </summary>
        private static Polyline Pline(bool closed, params double[] xy)
        {
            Polyline p = new Polyline();
            for (int i = 0; i < xy.Length; i += 2)
            {
                p.AddVertex(new Vertex2d(xy[i], xy[i + 1], 0));
            }
            p.closed = closed;
            return p;
        }

        /// <summary>
        /// Rounds each coordinate to three places so floating-point results compare as text; for
        /// example, a vertex at (0.20408, 0.39983) prints as (0.204,0.4). Bulges are left out and
        /// checked separately.
        /// </summary>
        internal static string Shape(IEnumerable<Vertex2d> vertices)
        {
            return string.Join(" ", vertices.Select(v => "(" + Math.Round(v.x, 3) + "," + Math.Round(v.y, 3) + ")"));
        }

        /// <summary>
        /// Casts every entity on the layer to Polyline, so it expects the command to put only
        /// polylines there; an entity of any other type on that layer makes the cast throw.
        /// </summary>
        private static List<string> Shapes(Database db, string layer)
        {
            return db.ModelSpace.Where(e => e.Layer == layer).Select(e => Shape(((Polyline)e).vertices)).ToList();
        }

        /// <summary>
        /// Starts a thread as the CAD program does and waits until the status says it has ended.
        /// </summary>
        private static void RunAsCadProgram(Func<int> start)
        {
            // Cleared first so that a 99 left by an earlier run cannot end the wait at once.
            Module1.g_NetCommandStatus = 0;
            // The int the entry point returns is ignored; completion is judged only by the status.
            start();
            Stopwatch watch = Stopwatch.StartNew();
            // Waits at most 30 seconds; if the status never reaches 99, the assertion below fails
            // instead of the test hanging.
            while (Module1.g_NetCommandStatus != 99 && watch.ElapsedMilliseconds < 30000)
            {
                Thread.Sleep(10);
            }
            Assert.Equal(99, Module1.g_NetCommandStatus);
        }

        /// <summary>
        /// A square drawn as an open polyline back to its start, a line touching its right edge
        /// from outside, and a line from the bottom edge to the top edge.
        /// </summary>
        private static void DrawSquareWithTouchingLines(Database db)
        {
            // The polyline repeats (0,0) as its last vertex instead of setting closed. The two
            // lines meet it at (10,5), (5,0) and (5,10), the points where the commands are
            // expected to split it.
            db.AppendEntity(Pline(false, 0, 0, 10, 0, 10, 10, 0, 10, 0, 0));
            db.AppendEntity(new Line(P(10, 5), P(15, 5)));
            db.AppendEntity(new Line(P(5, 0), P(5, 10)));
        }

        [Fact]
        public void CleanDuplicatesKeepsOneOfLinesWithMatchingEnds()
        {
            Database db = NewDrawing().Database;
            db.AppendEntity(new Line(P(0, 0), P(10, 0)));
            db.AppendEntity(new Line(P(10.05, 0), P(0, 0.05)));
            db.AppendEntity(Pline(false, 0, 0, 5, 3, 10, 0));
            db.AppendEntity(new Line(P(0, 5), P(10, 5)));

            Assert.True(CommandManager.Execute("CLEANDUPLICATES"));

            Assert.Equal(new[] { 1, 4 }, db.ModelSpace.Select(e => e.ObjectId));
        }

        [Fact]
        public void PolygonTopoCleanSplitsWhereLinesTouchOntoLayerClean()
        {
            Database db = NewDrawing().Database;
            DrawSquareWithTouchingLines(db);
            db.AppendEntity(new Polyline3D(new List<Point3d> { P(20, 0), P(30, 0) }));
            db.AppendEntity(new Line(P(25, 0), P(25, 5)));
            db.AppendEntity(Pline(true, 40, 0, 50, 0, 50, 10));

            Assert.True(CommandManager.Execute("POLYGONTOPOCLEAN"));

            // Each entity is cut wherever another one ends on it: the square at (5,0), (10,5) and
            // (5,10), and the 3D polyline at (25,0). The untouched closed triangle comes back
            // whole, with its first vertex repeated at the end. Ten entities remain, exactly the
            // pieces on "clean", so the six originals are removed.
            Assert.Equal(new[] { "(0,0) (5,0)", "(5,0) (10,0) (10,5)", "(10,5) (10,10) (5,10)", "(5,10) (0,10) (0,0)", "(10,5) (15,5)", "(5,0) (5,10)",
                "(20,0) (25,0)", "(25,0) (30,0)", "(25,0) (25,5)", "(40,0) (50,0) (50,10) (40,0)" }, Shapes(db, "clean"));
            Assert.Equal(10, db.ModelSpace.Count);
        }

        [Fact]
        public void ConvToPolygonFromModule1AddsTheLoopsOnLayerPolygon()
        {
            Database db = NewDrawing().Database;
            DrawSquareWithTouchingLines(db);

            // Only the two closed regions become loops. The line to (15,5) bounds nothing, yet its
            // touch point (10,5) stays a vertex of the right-hand loop. These loops list each
            // corner once without repeating the first, and the originals (ids 1 to 3) stay in the
            // drawing.
            RunAsCadProgram(Module1.ConvToPolygon);

            Assert.Equal(new[] { "(5,0) (0,0) (0,10) (5,10)", "(10,5) (10,0) (5,0) (5,10) (10,10)" }, Shapes(db, "polygon"));
            Assert.True(db.ModelSpace.All(e => e.Layer == "polygon" || e.ObjectId <= 3));

            // A room whose left wall is an arc drawn downwards, so the trace walks it backwards.
            db = NewDrawing().Database;
            db.AppendEntity(new Line(P(0, 0), P(10, 0)));
            db.AppendEntity(new Line(P(10, 0), P(10, 10)));
            db.AppendEntity(new Line(P(10, 10), P(0, 10)));
            db.AppendEntity(new Polyline(new List<Vertex2d> { new Vertex2d(0, 10, 0.5), new Vertex2d(0, 0, 0) }, false));

            RunAsCadProgram(Module1.ConvToPolygon);

            Polyline room = db.ModelSpace.OfType<Polyline>().Single(e => e.Layer == "polygon");
            Assert.Equal("(10,0) (0,0) (0,10) (10,10)", Shape(room.vertices));
            // The 0.5 bulge belongs to the segment starting at (0,10). Walked from (0,0) to
            // (0,10), that segment starts at the second vertex and turns the other way, hence -0.5
            // there.
            Assert.Equal(new[] { 0, -0.5, 0, 0 }, room.vertices.Select(v => v.bulge));
        }

        [Fact]
        public void CleanLineDuplicatesFromModule1RunsCleanDuplicates()
        {
            Database db = NewDrawing().Database;
            db.AppendEntity(new Line(P(0, 0), P(10, 0)));
            db.AppendEntity(new Line(P(10, 0), P(0, 0)));

            RunAsCadProgram(Module1.CleanLineDuplicates);

            Assert.Single(db.ModelSpace);
        }

        /// <summary>
        /// Offers every model-space entity to the tracer together with the entity limit. The loops
        /// come back through the out parameter: the loop around the point first, then any holes
        /// kept inside it.
        /// </summary>
        private static List<List<Vertex2d>> LoopsAround(Database db, double x, double y, int max)
        {
            List<List<Vertex2d>> loops;
            new GeometryAlgo().GetPolygonAroundPoint(new Vertex2d(x, y, 0), db.ModelSpace.Select(e => e.ObjectId).ToArray(), max, out loops);
            return loops;
        }

        [Fact]
        public void PolygonAroundPointIsTracedFromCrossingEntitiesOfEveryKind()
        {
            Database db = NewDrawing().Database;
            db.AppendEntity(Pline(true, 0, 0, 10, 0, 10, 10, 0, 10));
            db.AppendEntity(new Line(P(-5, 5), P(15, 5)));
            db.AppendEntity(new Polyline3D(new List<Point3d> { P(10, 0), P(20, 0), P(20, 10) }));
            db.AppendEntity(new Arc(P(20, 5), 5, 90, 180));
            db.AppendEntity(new Circle(P(50, 50), 2));
            db.AppendEntity(new Circle(P(100, 0), 5));
            db.AppendEntity(new Circle(P(106, 0), 5));

            // The line at y = 5 crosses the closed square, so the loop around (5,7) is only the
            // upper half; loops from this method end with their first vertex repeated.
            Assert.Equal("(10,10) (10,5) (0,5) (0,10) (10,10)", Shape(LoopsAround(db, 5, 7, 100).Single()));
            List<Vertex2d> withArc = LoopsAround(db, 17, 2, 100).Single();
            Assert.Equal("(20,0) (10,0) (10,5) (15,5) (20,10) (20,0)", Shape(withArc));
            // The arc runs counter-clockwise from (20,10) at 90° to (15,5) at 180°. The loop walks
            // it the other way, so its bulge is -tan(90°/4) = -tan(π/8) ≈ -0.414, held by the
            // vertex (15,5) that starts it.
            Assert.Equal(-Math.Tan(Math.PI / 8), withArc[3].bulge, 6);
            // A circle touched by nothing is split into two half arcs between (52,50) and (48,50).
            Assert.Equal("(52,50) (48,50) (52,50)", Shape(LoopsAround(db, 50, 50, 100).Single()));
            // Crossing circles split each other; the loop's closing vertex starts no arc.
            List<Vertex2d> crescent = LoopsAround(db, 97, 0, 100).Single();
            // The circles of radius 5 around x = 100 and x = 106 cross at x = 103, y = ±4, since
            // 3² + 4² = 5². The crescent around (97,0) takes the left circle's long way clockwise,
            // with bulge -2 = -tan(253.7°/4), and the right circle's inner arc counter-clockwise,
            // with bulge 0.5 = tan(106.3°/4).
            Assert.Equal("(103,-4) (103,4) (103,-4)", Shape(crescent));
            Assert.Equal(new[] { -2, 0.5, 0 }, crescent.Select(v => Math.Round(v.bulge, 6)));
        }

        [Fact]
        public void PolygonAroundPointKeepsOnlyTheHolesOfTheTightestLoop()
        {
            Database db = NewDrawing().Database;
            db.AppendEntity(Pline(true, 0, 0, 100, 0, 100, 100, 0, 100));
            db.AppendEntity(Pline(true, 60, 10, 70, 10, 70, 20, 60, 20));
            db.AppendEntity(Pline(true, 80, 10, 90, 10, 90, 20, 80, 20));
            db.AppendEntity(Pline(true, 20, 20, 50, 20, 50, 50, 20, 50));
            db.AppendEntity(Pline(true, 30, 30, 35, 30, 35, 35, 30, 35));

            // Around (25,25) the tightest loop is the 20–50 square, and the 30–35 square inside it
            // comes back as its hole. The 60–70 and 80–90 squares lie only inside the outer 0–100
            // square, so they are dropped.
            Assert.Equal(new[] { "(50,20) (20,20) (20,50) (50,50) (50,20)", "(35,30) (30,30) (30,35) (35,35) (35,30)" },
                LoopsAround(db, 25, 25, 100).Select(l => Shape(l)));
        }

        [Fact]
        public void PolygonAroundPointKeepsOnlyTheNearestEntitiesPastItsMaximum()
        {
            Database db = NewDrawing().Database;
            db.AppendEntity(new Line(P(0, 0), P(100, 0)));
            db.AppendEntity(new Line(P(100, 0), P(100, 100)));
            db.AppendEntity(new Line(P(100, 100), P(0, 100)));
            db.AppendEntity(new Line(P(0, 100), P(0, 0)));
            db.AppendEntity(Pline(true, 10, 10, 12, 10, 12, 12, 10, 12));

            // With a limit of 5 all five entities count, and two loops of five vertices come back:
            // the outer square traced from four lines and the small square inside it as a hole.
            Assert.Equal(new[] { 5, 5 }, LoopsAround(db, 20, 20, 5).Select(l => l.Count));
            // With a limit of 1 only the nearest entity is kept. That is the small square, about
            // 11.3 from (20,20) at its corner (12,12) against 20 for the nearest wall. It does not
            // surround the point, so no loop is found.
            Assert.Empty(LoopsAround(db, 20, 20, 1));
        }

        [Fact]
        public void PolygonAroundPointFollowsBlockReferencesAndSplines()
        {
            Database db = NewDrawing().Database;
            Block square = new Block("SQ", P(1, 1));
            square.AddObject(new Line(P(1, 1), P(3, 1)));
            square.AddObject(new Line(P(3, 1), P(3, 3)));
            square.AddObject(Pline(false, 3, 3, 1, 3, 1, 1));
            db.AppendBlock(square);
            // The reference maps each block point p to (100,50) + rotate90(2·(p − (1,1))). For
            // example, (3,1) becomes (100,54) and (3,3) becomes (96,54), so the 2-unit square
            // turns into the 4-unit square traced around (98,52).
            db.AppendEntity(new BlockRef("SQ", P(100, 50), 2, 2, 90));
            // The three points act as control points: with knots 0,0,0,1,1,1 they form one
            // quadratic Bézier, x = 10t, y = 20t(1 − t), from (0,0) over the peak (5,5) to (10,0).
            // The line closes it.
            db.AppendEntity(new Spline(2, new List<Point3d>(), new List<Point3d> { P(0, 0), P(5, 10), P(10, 0) }, new List<double> { 0, 0, 0, 1, 1, 1 }));
            db.AppendEntity(new Line(P(10, 0), P(0, 0)));

            Assert.Equal("(100,54) (100,50) (96,50) (96,54) (100,54)", Shape(LoopsAround(db, 98, 52, 100).Single()));
            List<Vertex2d> arch = LoopsAround(db, 5, 1, 100).Single();
            // The spline comes back as 50 points at t = i/49, followed by the closing (0,0), for
            // 51 vertices. For example, t = 1/49 gives (0.204,0.4) and t = 24/49 gives
            // (4.898,4.998).
            Assert.Equal(51, arch.Count);
            Assert.Equal("(0,0) (0.204,0.4)", Shape(arch.Take(2)));
            Assert.Equal("(4.898,4.998)", Shape(new[] { arch[24] }));
        }
    }
}
