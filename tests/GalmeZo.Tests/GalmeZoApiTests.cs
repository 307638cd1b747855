/*
 * Checks the GalmeZo application layer that plug-in commands run against: the command runner,
 * selection, the entity database, the layer and linetype tables, editor input and block names.
 * RunnerProbeCommands is a small plug-in inside the test assembly whose commands only record, in
 * static fields, what the runner gave them. Tests read those fields after CommandManager.Execute
 * returns. Every test starts from NewDrawing, which the other test classes reuse, so each sees
 * only the entities it appended.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using GalmeZo.ApplicationServices;
using GalmeZo.DatabaseServices;
using GalmeZo.EditorInput;
using GalmeZo.Geometry;
using GalmeZo.Runtime;
using Xunit;

namespace GalmeZo.Tests
{
    /// <summary>
    /// Commands of the test assembly itself, loaded through the runner like a plug-in's.
    /// </summary>
    public class RunnerProbeCommands
    {
        /// <summary>
        /// Written by the commands and read by the tests; being static, they keep the previous
        /// test's values until a command overwrites them.
        /// </summary>
        internal static int threadId;
        internal static bool wasActive;
        internal static int[] selected;

        [CommandMethod("PROBE")]
        public void Probe()
        {
            threadId = Thread.CurrentThread.ManagedThreadId;
            // Captured inside the command to show the runner sets the active flag while a command
            // runs.
            wasActive = Module1.netCommandActive;
        }

        [CommandMethod("PROBESELECT")]
        public void ProbeSelect(SelectionSet ss)
        {
            // The runner builds the selection set itself and passes it to a command that takes one
            // as its parameter.
            selected = ss.GetObjectIds();
        }
    }

    public class GalmeZoApiTests
    {
        /// <summary>
        /// Each call makes a new Document and sets it as the active one, dropping whatever the
        /// previous test drew.
        /// </summary>
        internal static Document NewDrawing()
        {
            Document doc = new Document();
            Application.DocumentManager.MdiActiveDocument = doc;
            return doc;
        }

        [Fact]
        public void RunnerRunsACommandOnItsOwnThreadThroughThreadClass()
        {
            NewDrawing();
            // 2 is the number of commands found in the assembly: PROBE and PROBESELECT.
            Assert.Equal(2, CommandManager.LoadAssembly(typeof(RunnerProbeCommands).Assembly.Location));
            // Set to something other than 0 or 99, so the 99 checked below must come from this
            // run.
            Module1.g_NetCommandStatus = 5;

            // The lower-case name still finds PROBE, so lookup ignores case.
            Assert.True(CommandManager.Execute("probe"));

            // The command ran on a thread other than the test's, yet Execute returned only after
            // it ended: the active flag is off again and the status reads 99.
            Assert.NotEqual(Thread.CurrentThread.ManagedThreadId, RunnerProbeCommands.threadId);
            Assert.True(RunnerProbeCommands.wasActive);
            Assert.False(Module1.netCommandActive);
            Assert.Equal(99, Module1.g_NetCommandStatus);
            Assert.False(CommandManager.Execute("NOSUCHCOMMAND"));
        }

        [Fact]
        public void SelectionIsEveryModelSpaceEntityButTheErasedOnes()
        {
            Database db = NewDrawing().Database;
            Line a = new Line(new Point3d(0, 0, 0), new Point3d(1, 0, 0));
            Line b = new Line(new Point3d(0, 1, 0), new Point3d(1, 1, 0));
            Line c = new Line(new Point3d(0, 2, 0), new Point3d(1, 2, 0));
            Line onSheet = new Line(new Point3d(0, 3, 0), new Point3d(1, 3, 0));
            db.AppendEntity(a);
            db.AppendEntity(b);
            db.AppendEntityToLayout(onSheet, 0);
            db.AppendEntity(c);
            // Removing b and putting onSheet on layout 0 leave a and c, in the order appended, as
            // the whole selection.
            db.RemoveEntity(b.ObjectId);
            CommandManager.LoadAssembly(typeof(RunnerProbeCommands).Assembly.Location);

            Assert.True(CommandManager.Execute("PROBESELECT"));

            Assert.Equal(new[] { a.ObjectId, c.ObjectId }, RunnerProbeCommands.selected);
        }

        [Fact]
        public void DatabaseKeepsCopiesUnderTheIdsItGives()
        {
            Database db = NewDrawing().Database;
            Line line = new Line(new Point3d(0, 0, 0), new Point3d(4, 0, 0));
            Circle circle = new Circle(new Point3d(1, 1, 0), 2);
            db.AppendEntity(line);
            db.AppendEntity(circle);
            // Ids are handed out from 1 upward in the order of appending and written back into the
            // appended object.
            Assert.Equal(1, line.ObjectId);
            Assert.Equal(2, circle.ObjectId);

            // The database keeps its own copy at append time and GetEntity hands out another copy.
            // Neither the edit to the fetched line nor the later edit to the original reaches the
            // stored entity.
            Line copy = (Line)db.GetEntity(line.ObjectId);
            copy.endPt.x = 9;
            line.startPt.x = 7;
            Assert.Equal(0, ((Line)db.GetEntity(line.ObjectId)).startPt.x);
            Assert.Equal(4, ((Line)db.GetEntity(line.ObjectId)).endPt.x);

            // Writing the copy back replaces the stored entity and recomputes its extent.
            db.UpdateEntity(copy);
            Assert.Equal(9, ((Line)db.GetEntity(line.ObjectId)).endPt.x);
            Assert.Equal(9, db.GetEntity(line.ObjectId).Extent.x2);

            db.RemoveEntity(circle.ObjectId);
            Assert.Null(db.GetEntity(circle.ObjectId));
            // Both a removed id and one never given read as null rather than throwing.
            Assert.Null(db.GetEntity(77));
        }

        [Fact]
        public void ExtentIsTheBoundingRectangleOfAnEntitysPoints()
        {
            Database db = NewDrawing().Database;
            Polyline pline = new Polyline(new List<Vertex2d> { new Vertex2d(3, -1, 0), new Vertex2d(-2, 5, 0), new Vertex2d(1, 2, 0) }, false);
            Arc arc = new Arc(new Point3d(10, 10, 0), 3, 0, 90);
            db.AppendEntity(pline);
            db.AppendEntity(arc);

            Rect p = db.GetEntity(pline.ObjectId).Extent;
            Assert.Equal(new[] { -2.0, -1, 3, 5 }, new[] { p.x1, p.y1, p.x2, p.y2 });
            Rect a = db.GetEntity(arc.ObjectId).Extent;
            // The arc spans only 0° to 90°, yet its extent is the whole circle's box, 10 ± 3 on
            // each axis, rather than 10 to 13.
            Assert.Equal(new[] { 7.0, 7, 13, 13 }, new[] { a.x1, a.y1, a.x2, a.y2 });
        }

        [Fact]
        public void LayerWaitsForItsLinetypeToReachTheTable()
        {
            Database db = NewDrawing().Database;
            db.AddLinetype(new Linetype { name = "Dashed" });
            db.AddLayer(new Layer("Walls", 1, 25, "Dashed", true));
            // A layer naming a linetype is refused while that linetype has only been added, not
            // yet moved into the table by UpdateLinetypes.
            Assert.Empty(db.Layers);

            db.UpdateLinetypes();
            db.AddLayer(new Layer("Walls", 1, 25, "Dashed", true));
            db.AddLayer(new Layer("Walls", 3, 25, "Dashed", true));

            // Adding a layer under a name already present replaces it, so one Walls layer with the
            // later color 3 remains.
            Assert.Equal(3, db.Layers.Single().color);
        }

        [Fact]
        public void GetStringTakesQueuedInputBeforeStandardInput()
        {
            Document doc = NewDrawing();
            TextReader keyboard = Console.In;
            // Standard input is swapped for one line and restored in finally, so later tests do
            // not read from this reader.
            Console.SetIn(new StringReader("typed\n"));
            try
            {
                // Strings sent by either call wait in one queue. GetString hands them out in
                // sending order before reading a line from standard input, and gives null once
                // input runs out.
                doc.SendStringToExecute("INSERT");
                doc.SendStringToCmdLine("Door");
                Assert.Equal("INSERT", doc.Editor.GetString("Command: "));
                Assert.Equal("Door", doc.Editor.GetString("Block name: "));
                Assert.Equal("typed", doc.Editor.GetString("Command: "));
                Assert.Null(doc.Editor.GetString("Command: "));
            }
            finally
            {
                Console.SetIn(keyboard);
            }
        }

        [Fact]
        public void BlockNamesFollowTheOrderAppended()
        {
            Document doc = NewDrawing();
            doc.Database.AppendBlock(new Block("Door", new Point3d()));
            doc.Database.AppendBlock(new Block("Window", new Point3d()));

            // Index 1 is the second block appended; an index past the end yields an empty string
            // rather than an error.
            Assert.Equal("Window", doc.GetBlockName(1));
            Assert.Equal("", doc.GetBlockName(2));
        }
    }
}
