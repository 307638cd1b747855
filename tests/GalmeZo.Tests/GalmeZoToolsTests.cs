/*
 * Tests the READDWG and SCRIPT commands. A drawing is built with the WW.Cad model classes and
 * written to a temporary file with XmlSerializer. Its path is queued as command-line input,
 * READDWG reads it, and the tests check what reached the database and the editor's views. Where a
 * command opens a window, OnWindow starts a user thread before Execute; that thread finds the
 * window and acts on it on the window's own thread, and the test joins it afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using GalmeZo.ApplicationServices;
using GalmeZo.DatabaseServices;
using GalmeZo.Runtime;
using GalmeZoTools;
using WW.Cad.Model;
using WW.Cad.Model.Entities;
using WW.Cad.Model.Objects;
using WW.Cad.Model.Tables;
using WW.Math;
using Xunit;
using Form = System.Windows.Forms.Form;

namespace GalmeZo.Tests
{
    public class GalmeZoToolsTests
    {
        private static Document NewDrawing()
        {
            Document doc = GalmeZoApiTests.NewDrawing();
            // Loads the assembly holding MyCommands so its commands, READDWG among them, can be
            // run by name.
            CommandManager.LoadAssembly(typeof(MyCommands).Assembly.Location);
            return doc;
        }

        private static Point3D P(double x, double y)
        {
            return new Point3D { X = x, Y = y };
        }

        /// <summary>
        /// Swaps in a new layer object with the given name; its color and linetype are the DxfLayer
        /// defaults.
        /// </summary>
        private static T On<T>(T e, string layer) where T : DxfEntity
        {
            e.Layer = new DxfLayer { Name = layer };
            return e;
        }

        private static string WriteDrawing()
        {
            DxfModel m = new DxfModel();
            // TotalLength 3 and the element lengths 2 and -1 reappear after reading as the
            // linetype's patternLen and dashDotSpace.
            DxfLineType dashed = new DxfLineType { Name = "Dashed", Description = "- -", TotalLength = 3 };
            dashed.Elements.Add(new DxfLineType.Element { Length = 2 });
            dashed.Elements.Add(new DxfLineType.Element { Length = -1 });
            m.LineTypes.Add(new DxfLineType { Name = "Continuous" });
            m.LineTypes.Add(dashed);
            m.Layers.Add(new DxfLayer { Name = "Walls", Color = new EntityColor { ColorIndex = 1 }, LineWeight = 50, LineType = dashed });
            // Ghost names a linetype that is not in the table, and READDWG leaves it out: only
            // Walls comes back.
            m.Layers.Add(new DxfLayer { Name = "Ghost", LineType = new DxfLineType { Name = "Missing" } });
            m.DimensionStyles.Add(new DxfDimensionStyle { Name = "Arch", LinearUnitFormat = LinearUnitFormat.Architectural, TextVerticalAlignment = DimensionTextVerticalAlignment.Above, ArrowBlock = new DxfBlock { Name = "Tick" }, DecimalPlaces = 3, TextColor = new EntityColor { ColorIndex = 4 } });
            m.DimensionStyles.Add(new DxfDimensionStyle { Name = "Sci", LinearUnitFormat = LinearUnitFormat.Scientific });
            DxfBlock door = new DxfBlock { Name = "Door", BasePoint = P(1, 2) };
            door.Entities.Add(On(new DxfLine { Start = P(0, 0), End = P(1, 0) }, "Walls"));
            // A bare DxfEntity has no counterpart, so the read block keeps only the line.
            door.Entities.Add(new DxfEntity());
            m.Blocks.Add(door);
            m.Entities.Add(On(new DxfLine { Start = P(0, 0), End = P(20, 0) }, "Walls"));
            m.Entities.Add(new DxfCircle { Center = P(5, 5), Radius = 2 });
            // The insert refers to Door only by name, through a fresh DxfBlock, and comes in as a
            // BlockRef.
            m.Entities.Add(new DxfInsert { Block = new DxfBlock { Name = "Door" }, InsertionPoint = P(3, 3), ScaleFactor = new WW.Math.Vector3D { X = 2, Y = 2 } });
            // The first, empty layout is not counted, so the sheet's entities come in as layout 0.
            m.Layouts.Add(new DxfLayout());
            DxfLayout sheet = new DxfLayout();
            sheet.Entities.Add(new DxfText { AlignmentPoint1 = P(1, 1), Text = "Title", Height = 0.5 });
            // Of the two viewports, only the one with Status 2 becomes a Viewport entity. Its view
            // width is ViewHeight × Size.X / Size.Y = 6 × 4 / 2 = 12. Its view center and height,
            // (10,5,6), go to the editor's ViewportWindows under key 0.
            sheet.Viewports.Add(new DxfViewport { Center = P(5, 4), Size = new Vector2D { X = 10, Y = 8 }, ViewHeight = 8, Status = 1 });
            sheet.Viewports.Add(new DxfViewport { Center = P(3, 2), Size = new Vector2D { X = 4, Y = 2 }, ViewCenter = new Point2D { X = 10, Y = 5 }, ViewHeight = 6, Status = 2 });
            m.Layouts.Add(sheet);
            // The VPort's center and height become the editor's ModelView, (7, 8, 30).
            m.VPorts.Add(new DxfVPort { Center = new Point2D { X = 7, Y = 8 }, Height = 30 });
            // GetTempFileName creates an empty file, which CreateText then overwrites.
            string path = Path.GetTempFileName();
            using (StreamWriter w = File.CreateText(path))
            {
                new XmlSerializer(typeof(DxfModel)).Serialize(w, m);
            }
            return path;
        }

        [Fact]
        public void ReadDwgPutsTheDrawingsTablesEntitiesLayoutAndViewsIntoTheDrawing()
        {
            Document doc = NewDrawing();
            doc.SendStringToCmdLine(WriteDrawing());

            Assert.True(CommandManager.Execute("READDWG"));

            Database db = doc.Database;
            Assert.Equal(new[] { "Continuous", "Dashed" }, db.Linetypes.Select(l => l.name));
            Assert.Equal(new[] { 2.0, -1 }, db.Linetypes[1].dashDotSpace);
            Assert.Equal(3, db.Linetypes[1].patternLen);
            Layer walls = db.Layers.Single();
            Assert.Equal(new object[] { "Walls", 1, 50, "Dashed" }, new object[] { walls.name, walls.color, walls.linewidth, walls.linetype });
            DimStyle arch = db.DimStyles[0];
            // Architectural reads as DIMLUNIT 4 and Above as DIMTAD 1. The arrow block's name goes
            // to DIMBLK1, a missing second arrow block gives an empty DIMBLK2, and text color
            // index 4 becomes DIMCLRT.
            Assert.Equal(new object[] { "Arch", (short)4, 1, "Tick", "", (short)3, 4 }, new object[] { arch.styleName, arch.DIMLUNIT, arch.DIMTAD, arch.DIMBLK1, arch.DIMBLK2, arch.DIMDEC, arch.DIMCLRT });
            Assert.Equal(new object[] { (short)2, 0 }, new object[] { db.DimStyles[1].DIMLUNIT, db.DimStyles[1].DIMTAD });
            Block door = db.Blocks.Single();
            Assert.Equal("Door", door.BlockName);
            Assert.Equal(2, door.BasePoint.y);
            Assert.IsType<Line>(door.Objects.Single());
            Assert.Equal(new[] { typeof(Line), typeof(Circle), typeof(BlockRef) }, db.ModelSpace.Select(e => e.GetType()));
            Assert.Equal(new[] { typeof(Text), typeof(Viewport) }, db.LayoutEntities.Select(e => e.GetType()));
            Assert.True(db.LayoutEntities.All(e => e.LayoutIndex == 0));
            Assert.Equal(12, ((Viewport)db.LayoutEntities[1]).viewWidth);
            Assert.Equal(new[] { 7.0, 8, 30 }, doc.Editor.ModelView);
            Assert.Equal(new[] { 10.0, 5, 6 }, doc.Editor.ViewportWindows.Single(v => v.Key == 0).Value);
        }

        [Fact]
        public void ReadDwgWithNoFileAddsNothing()
        {
            Document doc = NewDrawing();
            // Two inputs are queued, one for each run: an empty name and a path to a file that
            // does not exist. Both runs still return true and leave tables, entities and model
            // view untouched.
            doc.SendStringToCmdLine("");
            doc.SendStringToCmdLine(Path.Combine(Path.GetTempPath(), "no-such-drawing.dwg"));

            Assert.True(CommandManager.Execute("READDWG"));
            Assert.True(CommandManager.Execute("READDWG"));

            Assert.Empty(doc.Database.Linetypes);
            Assert.Empty(doc.Database.ModelSpace);
            Assert.Null(doc.Editor.ModelView);
        }

        [Fact]
        public void ReadDwgOfAFileItCannotReadSaysSoAndAddsNothing()
        {
            Document doc = NewDrawing();
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "not a drawing");
            doc.SendStringToCmdLine(path);
            bool told = false;
            // Started before Execute, since the message window opens while the command runs. The
            // first visible form found is taken to be that message and closed, and told shows it
            // appeared.
            Thread user = OnWindow(f => f.Visible, box =>
            {
                told = true;
                box.Close();
            });

            Assert.True(CommandManager.Execute("READDWG"));
            user.Join();

            Assert.True(told);
            Assert.Empty(doc.Database.Linetypes);
        }

        /// <summary>
        /// Walks the control tree depth first, yielding each control before its descendants.
        /// </summary>
        private static IEnumerable<Control> AllControls(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (Control child in AllControls(c))
                {
                    yield return child;
                }
            }
        }

        /// <summary>
        /// Starts a user who waits (10 s at most) for the first open window that fits and then
        /// acts on it, on the window's own thread.
        /// </summary>
        internal static Thread OnWindow(Func<Form, bool> fits, Action<Form> act)
        {
            Thread user = new Thread(() =>
            {
                Form window = null;
                // After 200 tries of 50 ms the thread ends without acting, so a waiting Join still
                // returns.
                for (int i = 0; window == null; i++)
                {
                    if (i == 200)
                    {
                        return;
                    }
                    Thread.Sleep(50);
                    // OpenForms is copied first, as forms may open or close on other threads while
                    // this one looks through them.
                    window = System.Windows.Forms.Application.OpenForms.Cast<Form>().ToList().FirstOrDefault(fits);
                }
                // Invoke runs act on the thread that owns the window, as Windows Forms controls
                // require, and this thread waits until it has run.
                window.Invoke((Action)(() => act(window)));
            });
            // A background thread cannot keep the test process alive while it is still waiting.
            user.IsBackground = true;
            user.Start();
            return user;
        }

        /// <summary>
        /// Types the text into the box labelled "File name:" and presses Enter there.
        /// </summary>
        private static void TypeFileName(Form dialog, string text)
        {
            // The combo box whose top is nearest the label's top is the one on the label's row.
            // Comparing the exact type skips controls derived from ComboBox.
            Control label = AllControls(dialog).First(c => c is Label && c.Text == "File name:");
            Control box = AllControls(dialog).Where(c => c.GetType() == typeof(ComboBox)).OrderBy(c => Math.Abs(c.Top - label.Top)).First();
            box.Focus();
            box.Text = text;
            // 0x100 is the Windows key-down message; passing it through PreProcessMessage lets the
            // dialog handle Enter as if it were pressed in the box.
            Message enter = Message.Create(box.Handle, 0x100, (IntPtr)Keys.Enter, IntPtr.Zero);
            box.PreProcessMessage(ref enter);
        }

        [Fact]
        public void ScriptQueuesItsLinesAsCommandLineInput()
        {
            Document doc = NewDrawing();
            string script = Path.Combine(Path.GetTempPath(), "read.scr");
            // The path line starts with three spaces, and READDWG still finds the file, so the
            // leading spaces do not get in the way.
            File.WriteAllLines(script, new[] { "READDWG", "   " + WriteDrawing() });
            // Mono's dialog opens on the desktop folder and, where a new machine has none, first asks for an OK
            Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", Path.GetTempPath());
            Thread user = OnWindow(f => f.Text == "Open script", dialog => TypeFileName(dialog, script));

            Assert.True(CommandManager.Execute("SCRIPT"));
            user.Join();

            // SCRIPT only queues the lines. The first comes back from GetString, and running
            // READDWG then takes the path line as its file name, giving the three model-space
            // entities Line, Circle and BlockRef.
            Assert.Equal("READDWG", doc.Editor.GetString("Command: "));
            Assert.True(CommandManager.Execute("READDWG"));
            Assert.Equal(3, doc.Database.ModelSpace.Count);
        }
    }
}
