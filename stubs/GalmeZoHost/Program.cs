// Stand-in for the native CAD program, which cannot be had here: its window, command line,
// drawing display and renderer are not rebuilt. This console program loads the plug-ins named on
// its command line through GalmeZo's command runner, reads commands from the command line
// (standard input) and runs them: plug-in commands through the runner, and a few of the CAD
// program's own, kept small.
using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using GalmeZo.ApplicationServices;
using GalmeZo.DatabaseServices;
using GalmeZo.Geometry;
using GalmeZo.Runtime;
using Application = GalmeZo.ApplicationServices.Application;
using ImageScrollControl;

namespace GalmeZoHost
{
    internal static class Program
    {
        private const int Cell = 70;
        private const int Columns = 5;

        [STAThread]
        private static int Main(string[] args)
        {
            foreach (string path in args)
            {
                int count = CommandManager.LoadAssembly(path);
                Console.WriteLine("Loaded " + Path.GetFileName(path) + ": " + count + " commands.");
            }
            Document doc = Application.DocumentManager.MdiActiveDocument;
            string command;
            while ((command = doc.Editor.GetString("\nCommand: ")) != null)
            {
                command = command.Trim();
                if (command != "")
                {
                    Run(command.ToUpperInvariant());
                }
            }
            Console.WriteLine();
            return 0;
        }

        private static void Run(string command)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            switch (command)
            {
                case "LIST":
                    List(doc);
                    break;
                case "INSERT":
                    string name = doc.Editor.GetString("\nBlock name: ");
                    if (doc.Database.Blocks.Any(b => string.Equals(b.BlockName, name, StringComparison.OrdinalIgnoreCase)))
                    {
                        doc.Database.AppendEntity(new BlockRef(name, new Point3d(0, 0, 0), 1, 1, 0));
                    }
                    else
                    {
                        doc.Editor.WriteMessage("\nUnknown block \"" + name + "\".");
                    }
                    break;
                case "BLOCKS":
                    ShowBlocks(doc);
                    break;
                case "WINFORM":
                    new SomeNamespace.WinForm().ShowDialog();
                    break;
                case "CONVTOPOLYGON":
                    RunAndWait(Module1.ConvToPolygon);
                    break;
                case "CLEANLINEDUPLICATES":
                    RunAndWait(Module1.CleanLineDuplicates);
                    break;
                default:
                    if (!CommandManager.Execute(command))
                    {
                        doc.Editor.WriteMessage("\nUnknown command \"" + command + "\".");
                    }
                    break;
            }
        }

        /// <summary>
        /// Starts a .NET command's thread, as the CAD program does, and waits until it has finished.
        /// </summary>
        private static void RunAndWait(Func<int> start)
        {
            Module1.g_NetCommandStatus = 0;
            start();
            while (Module1.g_NetCommandStatus != 99)
            {
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// The block gallery, with a placeholder for the picture that the CAD program's renderer
        /// would draw: one cell a block holding its name, five a row, block 0 in the bottom-left.
        /// </summary>
        private static void ShowBlocks(Document doc)
        {
            int count = doc.Database.Blocks.Count;
            int rows = Math.Max(1, (count + Columns - 1) / Columns);
            using (Bitmap picture = new Bitmap(Columns * Cell, rows * Cell))
            using (Graphics g = Graphics.FromImage(picture))
            using (Form window = new Form())
            {
                g.Clear(Color.White);
                for (int i = 0; i < count; i++)
                {
                    Rectangle cell = new Rectangle(i % Columns * Cell, (rows - 1 - i / Columns) * Cell, Cell - 2, Cell - 2);
                    g.DrawRectangle(Pens.Gray, cell);
                    g.DrawString(doc.GetBlockName(i), SystemFonts.DefaultFont, Brushes.Black, cell);
                }
                UserControl1 gallery = new UserControl1();
                window.Text = "Blocks";
                window.ClientSize = new Size(gallery.Width + 1, gallery.Height);
                window.Controls.Add(gallery);
                window.Shown += (s, e) =>
                {
                    gallery.SetImage(picture.GetHbitmap());
                    // Mono's GDI+ draws nothing for a 24bpp picture shown at its own size, so the
                    // gallery is made one pixel wider than its picture.
                    gallery.Width++;
                };
                window.ShowDialog();
            }
        }

        private static void List(Document doc)
        {
            Database db = doc.Database;
            Console.WriteLine();
            foreach (Linetype lt in db.Linetypes)
            {
                Console.WriteLine("Linetype " + lt.name + " \"" + lt.description + "\" " + Format(lt.dashDotSpace));
            }
            foreach (Layer layer in db.Layers)
            {
                Console.WriteLine("Layer " + layer.name + " colour " + layer.color + " width " + layer.linewidth + " linetype " + layer.linetype);
            }
            foreach (DimStyle ds in db.DimStyles)
            {
                Console.WriteLine("Dimension style " + ds.styleName + " text " + Format(ds.DIMTXT) + " arrow " + Format(ds.DIMASZ) + " unit " + ds.DIMLUNIT + " decimals " + ds.DIMDEC);
            }
            foreach (Block block in db.Blocks)
            {
                Console.WriteLine("Block " + block.BlockName + " at " + Format(block.BasePoint) + ": " + block.Objects.Count + " entities");
            }
            foreach (Entity e in db.ModelSpace)
            {
                Console.WriteLine(Describe(e));
            }
            foreach (Entity e in db.LayoutEntities)
            {
                Console.WriteLine("Layout " + e.LayoutIndex + ": " + Describe(e));
            }
            if (doc.Editor.ModelView != null)
            {
                Console.WriteLine("Model view " + Format(doc.Editor.ModelView));
            }
            foreach (var view in doc.Editor.ViewportWindows)
            {
                Console.WriteLine("Viewport " + view.Key + " view " + Format(view.Value));
            }
        }

        private static string Describe(Entity e)
        {
            string text = "#" + e.ObjectId + " " + e.GetType().Name + " layer " + e.Layer + " colour " + e.Color;
            foreach (PropertyInfo p in e.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
            {
                text += " " + p.Name + "=" + Format(p.GetValue(e, null));
            }
            return text;
        }

        /// <summary>
        /// A value as text: points as (x,y,z), lists in brackets, other objects by their
        /// properties in braces (an entity by its own, not those all entities share).
        /// </summary>
        private static string Format(object value)
        {
            if (value == null || value is string)
            {
                return value == null ? "-" : (string)value;
            }
            if (value is double)
            {
                return ((double)value).ToString("0.###", CultureInfo.InvariantCulture);
            }
            if (value.GetType().IsPrimitive)
            {
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            if (value is IEnumerable)
            {
                return "[" + string.Join(" ", ((IEnumerable)value).Cast<object>().Select(Format)) + "]";
            }
            BindingFlags own = BindingFlags.Public | BindingFlags.Instance | (value is Entity ? BindingFlags.DeclaredOnly : 0);
            string[] parts = value.GetType().GetProperties(own).Select(p => Format(p.GetValue(value, null))).ToArray();
            return value is Point3d || value is Point2d || value is Vertex2d ? "(" + string.Join(",", parts) + ")" : "{" + string.Join(" ", parts) + "}";
        }
    }
}
