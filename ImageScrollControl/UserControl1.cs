/*
 * A WinForms user control that shows a tall bitmap through a window of fixed height, scrolled by a
 * vertical scroll bar. SetImage turns the given bitmap into padded 24bpp rows in a pinned byte
 * array, which a MemoryStream reads. Each paint copies the rows that start at the scroll position
 * into a buffer bitmap the size of the window, and a picture box shows that buffer. The image is
 * treated as a grid of 70-pixel cells. Mouse movement looks up a block name for the cell under the
 * pointer, shows it in the label and outlines the cell, and a double-click sends an INSERT command
 * with that name.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using GalmeZo.ApplicationServices;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;
using Microsoft.Win32;

namespace ImageScrollControl
{
	public class UserControl1 : UserControl
	{
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Pixel size of the loaded image; before SetImage runs these hold the size of the
        /// placeholder buffer.
        /// </summary>
        private int imgwid, imghei;
        /// <summary>
        /// Width and height of the viewing area: the client height less 31 pixels and titleHeight,
        /// which leaves room for the label strip.
        /// </summary>
        private int X, Y;
        /// <summary>
        /// First image row shown, copied from the scroll bar value.
        /// </summary>
        private int pos;
        /// <summary>
        /// Bytes per row in bigbyte: three times the width, rounded up to a multiple of 4.
        /// </summary>
        private int stride;
        /// <summary>
        /// Screen top of the client area minus the control's Top, measured once in
        /// InitializeComponent2.
        /// </summary>
        private int titleHeight;

        private PictureBox picbox;
        private VScrollBar sbar;
        private Label label;

        /// <summary>
        /// Holds the visible window of the image and is rewritten on every paint.
        /// </summary>
        public Bitmap bufferpic;
        public Bitmap tbmp;
        private BitmapData bitmapdata;
        private IntPtr ptr;
        private Rectangle rect1;
        public MemoryStream bms;
        public byte[] bigbyte;
        /// <summary>
        /// Keeps bigbyte from moving, so the scan pointer held by tbmp stays valid; IsAllocated
        /// shows whether an image is loaded.
        /// </summary>
        private GCHandle pinnedArray;

        private bool imageLoaded;
        /// <summary>
        /// Cell column and row under the mouse. They start at -1, so the first mouse move always
        /// counts as a cell change.
        /// </summary>
        private int m_x, m_y;
        /// <summary>
        /// Set by a mouse move and cleared by the paint that draws the outline.
        /// </summary>
        private bool cellChanged;
        private Document bcDoc;
        private string blkName;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // tbmp points into the pinned array, so it is disposed before the pin is freed.
            if (pinnedArray.IsAllocated)
            {
                tbmp.Dispose();
                pinnedArray.Free();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "UserControl1";
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Scratch buffer for one pixel's three bytes, or for up to three bytes of row padding.
        /// </summary>
        public byte[] b = new byte[3];
        
		public UserControl1()
		{
            InitializeComponent2();
            m_x = -1;
            m_y = -1;
            // The active document is captured once, and every later block lookup and command goes
            // to it.
            bcDoc = GalmeZo.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
        }
        
        private void ResizeForm_Resize(object sender, EventArgs e)
        {
            if (!imageLoaded) return;
            this.RectangleToScreen(this.ClientRectangle);
            X = this.ClientSize.Width;
            // Math.Max keeps the height at 1 or more, so the Bitmap below is never created with
            // zero or negative height.
            Y = Math.Max(this.ClientSize.Height - 31 - titleHeight, 1);

            this.sbar.Location = new Point(X - 15, 0);
            sbar.Size = new Size(15, Y);

            this.picbox.Size = new Size(X - 15, Y);

            label.Location = new Point( 5, Y + 3);
            
            if (bufferpic != null)
            {
                bufferpic.Dispose();
                System.GC.Collect();

                // The buffer keeps the image width, and the picture box stretches it to X - 15.
                bufferpic = new Bitmap(imgwid, Y, PixelFormat.Format24bppRgb);
                Graphics g = Graphics.FromImage(bufferpic);
                g.Clear(System.Drawing.Color.White);
                g.Dispose();
                picbox.Image = bufferpic;
            }
        
            this.Invalidate();
        }

        private void InitializeComponent2()
        {
            this.SuspendLayout();
            Rectangle rect = RectangleToScreen(this.ClientRectangle);
            titleHeight = rect.Top - this.Top;
            this.ClientSize = new System.Drawing.Size(365, 500);
            // The 31 pixels plus the title height below the picture hold the label and the frame
            // drawn in Form_Paint.
            this.X = ClientSize.Width; this.Y = ClientSize.Height - 31 - titleHeight;
            this.Text = "Fast Image Scroll";
            this.Resize += new System.EventHandler(this.ResizeForm_Resize);
            this.Paint += new PaintEventHandler(this.Form_Paint);

            sbar = new VScrollBar();
            // The scroll range stays empty until SetImage sets Maximum.
            sbar.Maximum = 0;             sbar.Minimum = 0;
            sbar.Name = "small scroll bar";             sbar.Size = new Size(15, Y);
            sbar.Value = 0;
            sbar.Scroll += new System.Windows.Forms.ScrollEventHandler(this.sbar_Scroll);

            sbar.Location = new Point(X - 15, 0);
            
            picbox = new System.Windows.Forms.PictureBox();
            picbox.BackColor = Color.White;
            picbox.MouseMove += new System.Windows.Forms.MouseEventHandler(this.picbox_MouseMove);
            picbox.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.picbox_MouseDblClick);

            label = new System.Windows.Forms.Label();
            label.Location = new Point(5, Y + 3);
            label.Size = new Size(X - 10, 20);
            label.Font = new Font(this.Font, FontStyle.Bold);
            label.Text = "Block: ";

            bufferpic = new Bitmap(X - 15, Y, PixelFormat.Format24bppRgb);

            imghei = bufferpic.Height;
            imgwid = bufferpic.Width;
            
            Graphics g = Graphics.FromImage(bufferpic);
            g.Clear(Color.White);
            g.Dispose();
            
            picbox.Image = bufferpic;
            
            picbox.Name = "picbox";
            picbox.Location = new System.Drawing.Point(0, 0);
            picbox.Size = new Size(X - 15, Y); 
            // Because of stretching, MouseMove scales the pointer X back into image pixels.
            picbox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            picbox.BackColor = Color.Gray;

            this.Controls.AddRange(new Control[] { picbox, sbar, label });
        }
        
        private void sbar_Scroll(object sender, System.Windows.Forms.ScrollEventArgs e)
        {
            if (!imageLoaded) return;
            // Only the offset is stored here; the copying happens in the paint that Invalidate
            // triggers.
            pos = sbar.Value;
            this.Invalidate();
        }

        unsafe private void Form_Paint(object sender, PaintEventArgs e)
        {
           if (!imageLoaded) return;

            rect1 = new System.Drawing.Rectangle(0, 0, bufferpic.Width, bufferpic.Height);

            bitmapdata = bufferpic.LockBits(rect1, ImageLockMode.ReadWrite, bufferpic.PixelFormat);

            long position = 0, k = 0;
            ptr = bitmapdata.Scan0;
            byte* pt = (byte*)ptr;

            // This puts the stream at the start of row pos; with stride 304 and pos 10 the
            // position is 3040.
            bms.Position = (long)pos * stride;

            // Copies imgwid pixels for each of min(Y, imghei) rows into the locked buffer, which
            // has the same padded 24bpp row layout as bigbyte.
            for (int counter = 0; counter < imgwid * Math.Min(Y, imghei); counter++)
            {
                bms.Read(b, 0, 3);

                *(pt + position + 2) = b[2];
                *(pt + position + 1) = b[1];
                *(pt + position + 0) = b[0];

                position += 3;
                k += 1;

                if (k == imgwid)
                {
                    // At the end of each row the padding is skipped in both the buffer and the
                    // stream. For a width of 101, a row is 303 bytes and 303 % 4 is 3, so one byte
                    // is skipped.
                    if (imgwid * 3 % 4 != 0) { position += 4 - (imgwid * 3 % 4); bms.Read(b, 0, 4 - (imgwid * 3 % 4)); };
                    k = 0;
                }

            }

            bufferpic.UnlockBits(bitmapdata);
            // The outline is drawn after UnlockBits, on a buffer that the next paint overwrites.
            // It therefore shows only until the next repaint after a cell change.
            if (cellChanged)
            {
                Graphics g = Graphics.FromImage(bufferpic);
                using (Pen pen = new Pen(Color.Black, 3))
                {
                    // For column 2, row 1 and pos 100, the 68-pixel square starts at (140, 40),
                    // which leaves a 2-pixel gap between cells.
                    g.DrawRectangle(pen, new Rectangle(m_x * 70, m_y * 70 - pos % 70, 68, 68));
                }
                g.Dispose();
                cellChanged = false;
            }
            picbox.Image =  bufferpic;
            picbox.Update();
           // Frames the label strip on the control's own surface, just below the picture.
           e.Graphics.DrawRectangle(Pens.Black, 1, Y + 1, X - 2, 25);
        }

        public void SetImage(IntPtr hBmp)
        {
            Bitmap bbm; 
            try
            {
                // If the handle can't be read, a message is shown and the previous image stays
                // loaded.
                bbm = System.Drawing.Image.FromHbitmap(hBmp);
            }
            catch
            { MessageBox.Show("Can't load Bitmap!"); return; }

            imgwid = bbm.Width; imghei = bbm.Height;

            // For a width of 101 the stride is 303 + 4 - 3 = 304.
            if (imgwid * 3 % 4 == 0) stride = 3 * imgwid;
            else stride = imgwid * 3 + 4 - (imgwid * 3) % 4;

            // The previous image's bitmap, stream and pin are released before the new ones are made.
            if (pinnedArray.IsAllocated)
            {
                tbmp.Dispose();
                bms.Dispose();
                pinnedArray.Free();
            }
            bigbyte =  new byte[stride * imghei];
            pinnedArray = GCHandle.Alloc(bigbyte, GCHandleType.Pinned);
            IntPtr pointer = Marshal.UnsafeAddrOfPinnedArrayElement(bigbyte, 0);
            // tbmp shares memory with bigbyte, so drawing into tbmp fills the array that bms
            // reads.
            tbmp = new Bitmap(imgwid, imghei, stride, PixelFormat.Format24bppRgb, pointer);
            bms = new System.IO.MemoryStream(bigbyte);

            Graphics g = Graphics.FromImage(tbmp);
            g.DrawImage(bbm, new Rectangle(0, 0, imgwid, imghei));
            g.Dispose();
            // Mono's GDI+ cannot draw into a 24bpp bitmap over caller memory, so the pixels are
            // also copied into bigbyte directly.
            BitmapData pixels = new BitmapData { Width = imgwid, Height = imghei, Stride = stride, PixelFormat = PixelFormat.Format24bppRgb, Scan0 = pointer };
            // UserInputBuffer makes LockBits write bbm's pixels as 24bpp into the memory described
            // by pixels, which is bigbyte.
            bbm.UnlockBits(bbm.LockBits(new Rectangle(0, 0, imgwid, imghei), ImageLockMode.ReadOnly | ImageLockMode.UserInputBuffer, PixelFormat.Format24bppRgb, pixels));
            bbm.Dispose();

            // Scrolling restarts at the top. For a 2000-pixel image and Y = 469, Maximum is 1539,
            // and it is 0 when the image fits.
            sbar.Value = 0; pos = 0; sbar.Maximum = Math.Max(imghei - Y + 8, 0);

            bufferpic.Dispose();
            // From here on the buffer is as wide as the image.
            bufferpic = new Bitmap(imgwid, Y, PixelFormat.Format24bppRgb);
            g = Graphics.FromImage(bufferpic);
            g.Clear(Color.White);
            g.Dispose();

            picbox.Image = bufferpic;

            imageLoaded = true;
            this.ResumeLayout(false);
            this.Invalidate();
        }

        void picbox_MouseDblClick(object sender, MouseEventArgs e)
        {
            // A double-click with no name found does nothing.
            if ((blkName != null) && (blkName != ""))
            {
                bcDoc.SendStringToExecute("INSERT");
                bcDoc.SendStringToCmdLine(blkName);
            }
        }

        void picbox_MouseMove(object sender, MouseEventArgs e)
        {
            // Adding pos % 70 lines the cursor up with the scrolled rows. With pos = 100 and e.Y =
            // 50, py = 80, so the cursor is in row 1. The picture box stretches the image to its
            // width, so the column is taken in image pixels.
            int px = e.X * imgwid / picbox.Width, py = e.Y + pos % 70;
            // Pointer positions with e.Y at or below the image height are ignored.
            if (e.Y >= imghei) return;

            int x = px / 70, y = py / 70;

            // The lookup and repaint run only when the pointer enters a different cell.
            if ((x != m_x) || (y != m_y))
            {
                m_x = x; m_y = y;

                int yw = e.Y + pos;
                int r1 = imghei / 70 * 5;
                int r2 = yw / 70 * 5;
                // The cell index is counted from the bottom cell row. With imghei 700, yw 100 and
                // m_x 2: r1 = 50, r2 = 5, so nx = 50 - 5 + 2 - 5 = 42.
                int nx = r1 - r2 + m_x - 5;

                blkName = bcDoc.GetBlockName(nx);
                label.Text = "Name:  " + blkName; 
                cellChanged = true; this.Invalidate();
            }
        }

    }
}
