/*
 * Drives WinForms controls from tests: a block gallery that names and inserts blocks under the
 * mouse, and a sample form whose button opens a window. RunSta runs each body on a
 * single-threaded-apartment thread, which WinForms controls need, and rethrows any failure on the
 * test thread. Raise calls a control's protected On handlers by reflection, so scroll, mouse and
 * paint events are simulated without real input. Effects on the drawing are checked after the
 * thread ends through the document's recorded Input.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using GalmeZo.ApplicationServices;
using GalmeZo.DatabaseServices;
using GalmeZo.Geometry;
using ImageScrollControl;
using Xunit;

namespace GalmeZo.Tests
{
    public class WindowsTests
    {
        /// <summary>
        /// Blocks until the body finishes; ExceptionDispatchInfo keeps the original stack trace, so
        /// a failed assertion on the worker thread fails the test as if thrown here.
        /// </summary>
        private static void RunSta(Action body)
        {
            ExceptionDispatchInfo error = null;
            Thread thread = new Thread(() =>
            {
                try
                {
                    body();
                }
                catch (Exception e)
                {
                    error = ExceptionDispatchInfo.Capture(e);
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (error != null)
            {
                error.Throw();
            }
        }

        /// <summary>
        /// Finds the handler by name among non-public instance methods, inherited protected ones
        /// included, and invokes it with the single event argument.
        /// </summary>
        private static void Raise(Control control, string handler, EventArgs args)
        {
            control.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { args });
        }

        [Fact]
        public void GalleryNamesTheBlockUnderTheMouseAndInsertsItOnDoubleClick()
        {
            // Seven blocks A to G give the gallery names to look up by mouse position.
            Document doc = GalmeZoApiTests.NewDrawing();
            foreach (string name in new[] { "A", "B", "C", "D", "E", "F", "G" })
            {
                doc.Database.AppendBlock(new Block(name, new Point3d()));
            }
            RunSta(() =>
            {
                UserControl1 gallery = new UserControl1();
                // A taller picture scrolled down first: the next picture starts at its top, and the
                // first one's pixel stream is released.
                using (Bitmap tall = new Bitmap(350, 700))
                {
                    gallery.SetImage(tall.GetHbitmap());
                }
                VScrollBar sbar = gallery.Controls.OfType<VScrollBar>().Single();
                sbar.Value = 100;
                Raise(sbar, "OnScroll", new ScrollEventArgs(ScrollEventType.ThumbPosition, 100));
                MemoryStream tallPixels = gallery.bms;
                using (Bitmap picture = new Bitmap(350, 140))
                {
                    gallery.SetImage(picture.GetHbitmap());
                }
                Assert.False(tallPixels.CanRead);
                Control picbox = gallery.Controls.OfType<PictureBox>().Single();
                Label label = gallery.Controls.OfType<Label>().Single();

                // Expected names per point: (10,10) is over F, (230,10) is over no block so the
                // name is blank, and (150,80) is over C.
                Raise(picbox, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, 10, 10, 0));
                Assert.Equal("Name:  F", label.Text);
                Raise(picbox, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, 230, 10, 0));
                Assert.Equal("Name:  ", label.Text);
                Raise(picbox, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, 150, 80, 0));
                Assert.Equal("Name:  C", label.Text);
                // Double-clicking over C must queue INSERT then C on the document.
                Raise(picbox, "OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, 150, 80, 0));

                // Stretched to twice its width, the picture's cells are twice as wide on screen;
                // shrunk to no height, the gallery still paints.
                gallery.Width += 350;
                Raise(picbox, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, 200, 10, 0));
                Assert.Equal("Name:  G", label.Text);
                gallery.Height = 20;
                using (Bitmap screen = new Bitmap(400, 40))
                using (Graphics g = Graphics.FromImage(screen))
                {
                    Raise(gallery, "OnPaint", new PaintEventArgs(g, new Rectangle(0, 0, 400, 40)));
                }
            });

            Assert.Equal(new[] { "INSERT", "C" }, doc.Input);
        }

        [Fact]
        public void WinFormsButtonShowsItsMessage()
        {
            string shown = null;
            RunSta(() =>
            {
                using (SomeNamespace.WinForm form = new SomeNamespace.WinForm())
                {
                    form.Show();
                    // The closer thread is started before the click so it is already watching when
                    // a second visible window appears; it records that window's title and closes
                    // it.
                    Thread closer = GalmeZoToolsTests.OnWindow(f => f != form && f.Visible, box =>
                    {
                        shown = box.Text;
                        box.Close();
                    });
                    form.Controls.OfType<Button>().Single(b => b.Text == "showMsg").PerformClick();
                    // Join waits for the closer to finish before the form is disposed and before
                    // shown is read.
                    closer.Join();
                }
            });

            Assert.Equal("WinForm", shown);
        }
    }
}
