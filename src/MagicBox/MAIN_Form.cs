/*
 * Builds a borderless window whose frame is drawn from skin bitmaps. The window's padding matches
 * those bitmaps, so the docked GL image control and the bottom status strip fill only the inside.
 * Caption buttons on the top band drive the control: they load a file, pause the spin (with the
 * LED following), turn the box, reset the view, and run the window commands. With no system frame,
 * moving and maximizing are done here. A left drag on the top band moves the window, and Maximize
 * keeps the normal bounds in restore, which also turns dragging off while maximized.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using GDImage;
using MagicBox.Properties;

namespace MagicBox
{
    /// <summary>
    /// The main window: a skinned, borderless frame around the GL image control, with a status
    /// strip along the bottom.
    /// </summary>
    public class MAIN_Form : Form
    {
        const double Step = 10.0;

        GI image = new GI();
        PictureBox led = new PictureBox();
        Point grip;
        Rectangle restore;

        public MAIN_Form()
        {
            Text = Application.ProductName;
            // The frame's stretched sides depend on the window size, so every resize repaints the
            // whole frame.
            ResizeRedraw = true;
            FormBorderStyle = FormBorderStyle.None;
            ClientSize = new Size(640, 480);
            BackgroundImage = Resources.Center;
            // The padding is the frame's thickness on each side, taken from the skin pieces, so
            // docked children start inside the frame that OnPaint draws.
            Padding = new Padding(Resources.SideLeft.Width, Resources.TopSide.Height,
                Resources.SideRight.Width, Resources.BottomSide.Height);

            Panel status = new Panel { Dock = DockStyle.Bottom, BackgroundImage = Resources.STATUS_Dark,
                Height = Resources.STATUS_Dark.Height };
            led.Name = "LED";
            led.Image = Resources.LED_On;
            led.SizeMode = PictureBoxSizeMode.CenterImage;
            led.Dock = DockStyle.Left;
            led.BackColor = Color.Transparent;
            status.Controls.Add(led);
            status.Controls.Add(new PictureBox { Image = Resources.Signature, Dock = DockStyle.Right,
                SizeMode = PictureBoxSizeMode.CenterImage, BackColor = Color.Transparent,
                Width = Resources.Signature.Width });
            // The last-added control is docked first, so the status strip takes the bottom before
            // the image fills what is left; in the other order the image would fill the whole
            // inside.
            image.Dock = DockStyle.Fill;
            Controls.Add(image);
            Controls.Add(status);

            // Left buttons start at the frame's left edge, and each call moves x on by the face
            // width plus 2.
            int x = Padding.Left;
            AddButton("BTN_SelectFile", ref x, AnchorStyles.Left, SelectFile);
            AddButton("BTN_Pause", ref x, AnchorStyles.Left, Pause);
            AddButton("BTN_Up", ref x, AnchorStyles.Left, delegate { image.Turn(Step, 0.0); });
            AddButton("BTN_Down", ref x, AnchorStyles.Left, delegate { image.Turn(-Step, 0.0); });
            AddButton("BTN_Left", ref x, AnchorStyles.Left, delegate { image.Turn(0.0, -Step); });
            AddButton("BTN_Right", ref x, AnchorStyles.Left, delegate { image.Turn(0.0, Step); });
            AddButton("BTN_Reset", ref x, AnchorStyles.Left, delegate { image.ResetView(); });
            // Reserves 26 pixels for each of the four right-hand buttons; with 24-pixel faces they
            // end flush with the right side, starting at 536 minus the right padding in a 640-wide
            // window.
            x = ClientSize.Width - Padding.Right - 4 * 26;
            AddButton("BTN_About", ref x, AnchorStyles.Right, delegate
            {
                MessageBox.Show(Application.ProductName + " " + Application.ProductVersion, "About");
            });
            AddButton("BTN_Iconize", ref x, AnchorStyles.Right, delegate { WindowState = FormWindowState.Minimized; });
            AddButton("BTN_Maximize", ref x, AnchorStyles.Right, Maximize);
            AddButton("BTN_Close", ref x, AnchorStyles.Right, delegate { Close(); });
        }

        /// <summary>
        /// Adds a caption button showing the bitmap of the same name at x on the top side, and
        /// moves x past it.
        /// </summary>
        void AddButton(string name, ref int x, AnchorStyles side, EventHandler click)
        {
            // The name must match an image resource, because the face's size sizes and places the
            // button.
            Image face = (Image)Resources.ResourceManager.GetObject(name, Resources.Culture);
            // Anchoring to Top plus the given side keeps the right-hand buttons at a fixed
            // distance from the right edge as the window grows. Each button is centred in the top
            // band: a 30-pixel band and a 20-pixel face give y = 5.
            Button button = new Button { Name = name, Image = face, Size = face.Size, TabStop = false,
                FlatStyle = FlatStyle.Flat, Anchor = AnchorStyles.Top | side,
                Location = new Point(x, (Padding.Top - face.Height) / 2) };
            button.FlatAppearance.BorderSize = 0;
            button.Click += click;
            Controls.Add(button);
            x += face.Width + 2;
        }

        void SelectFile(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Filter = "Pictures|*.bmp;*.jpg;*.jpeg;*.png;*.gif";
                // Cancelling leaves the current picture in place.
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    image.LoadPicture(dialog.FileName);
            }
        }

        void Pause(object sender, EventArgs e)
        {
            // The LED shows LED_Off while paused and LED_On while spinning, matching the state
            // just set.
            image.Paused = !image.Paused;
            led.Image = image.Paused ? Resources.LED_Off : Resources.LED_On;
        }

        // The window keeps its own maximized bounds, since Mono on 64-bit Linux reads no
        // maximized WindowState back from the window manager, and so can't restore.
        void Maximize(object sender, EventArgs e)
        {
            // An empty restore means normal size. The first click applies the working area and
            // saves the normal bounds; the second click brings the saved bounds back and empties
            // restore.
            bool maximize = restore.IsEmpty;
            Rectangle bounds = maximize ? Screen.FromControl(this).WorkingArea : restore;
            restore = maximize ? Bounds : Rectangle.Empty;
            // sender is cast to Button, so this handler must only be wired to a button.
            Bounds = bounds;
            ((Button)sender).Image = maximize ? Resources.BTN_Restore : Resources.BTN_Maximize;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            // Nearest-neighbour keeps stretched skin pixels sharp instead of blending them.
            g.InterpolationMode = InterpolationMode.NearestNeighbor;
            int w = ClientSize.Width, h = ClientSize.Height, top = Padding.Top, bottom = Padding.Bottom;
            Bitmap topLeft = Resources.TopLeft, topRight = Resources.TopRight;
            Bitmap bottomLeft = Resources.BottomLeft, bottomRight = Resources.BottomRight;
            // Corner pieces keep their bitmap width and are stretched only to the band's height.
            // The side pieces between them stretch to fill the rest: a 640-wide window with
            // 10-pixel corners leaves 620 for TopSide.
            g.DrawImage(topLeft, 0, 0, topLeft.Width, top);
            g.DrawImage(Resources.TopSide, topLeft.Width, 0, w - topLeft.Width - topRight.Width, top);
            g.DrawImage(topRight, w - topRight.Width, 0, topRight.Width, top);
            // The left and right sides run between the top and bottom bands, h - top - bottom
            // tall.
            g.DrawImage(Resources.SideLeft, 0, top, Padding.Left, h - top - bottom);
            g.DrawImage(Resources.SideRight, w - Padding.Right, top, Padding.Right, h - top - bottom);
            g.DrawImage(bottomLeft, 0, h - bottom, bottomLeft.Width, bottom);
            g.DrawImage(Resources.BottomSide, bottomLeft.Width, h - bottom, w - bottomLeft.Width - bottomRight.Width, bottom);
            g.DrawImage(bottomRight, w - bottomRight.Width, h - bottom, bottomRight.Width, bottom);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Recorded in client coordinates; presses on child controls go to those controls, not
            // here.
            grip = e.Location;
            base.OnMouseDown(e);
        }

        // Dragging the top side moves the window.
        protected override void OnMouseMove(MouseEventArgs e)
        {
            // Only a press inside the top band starts a drag, and none does while maximized. The
            // window moves by the cursor's offset from the grip, which brings the cursor back over
            // the grip: with grip (100, 10) and cursor (105, 12), the window moves by (5, 2).
            if (e.Button == MouseButtons.Left && grip.Y < Padding.Top && restore.IsEmpty)
                Location += new Size(e.X - grip.X, e.Y - grip.Y);
            base.OnMouseMove(e);
        }
    }
}
