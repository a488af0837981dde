/*
 * Runs the real form on screen under xUnit and checks it through its buttons, the GI control's
 * properties and pixels read from the screen. Each test gets a fresh, shown form. Settle pumps
 * messages, forces repaints and sleeps, so timer ticks and drawing have happened before any check.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GDImage;
using MagicBox;
using Xunit;

// GL contexts belong to one thread: the forms are tested one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MagicBox.Tests
{
    public class MagicBoxTests : IDisposable
    {
        readonly MAIN_Form form = new MAIN_Form();
        readonly GI image;

        public MagicBoxTests()
        {
            // Fails at once where the GL library is missing, before any window is shown.
            Assert.True(GI.RegisterGLImageClass());
            form.Show();
            // Single requires exactly one GI among the form's direct children.
            image = form.Controls.OfType<GI>().Single();
            Settle();
        }

        public void Dispose()
        {
            form.Dispose();
        }

        void Settle()
        {
            // Five rounds of about 20 ms give the 30 ms spin timer time to tick between checks.
            for (int i = 0; i < 5; i++)
            {
                Application.DoEvents();
                // Refresh paints synchronously, so the GL frame is on screen before any pixels are
                // read.
                image.Refresh();
                System.Threading.Thread.Sleep(20);
            }
        }

        Button Click(string name)
        {
            // Searches nested controls too, and Single requires the name to be unique.
            Button button = (Button)form.Controls.Find(name, true).Single();
            button.PerformClick();
            Settle();
            return button;
        }

        // What the screen shows at a point of the control.
        static Color ScreenAt(Control control, int x, int y)
        {
            // Copies from the screen, not from the control, so the form must be shown and
            // uncovered.
            using (Bitmap pixel = new Bitmap(1, 1))
            {
                using (Graphics g = Graphics.FromImage(pixel))
                    g.CopyFromScreen(control.PointToScreen(new Point(x, y)), Point.Empty, new Size(1, 1));
                return pixel.GetPixel(0, 0);
            }
        }

        static Color Face(Image image)
        {
            // The top-left pixel serves to tell two bitmaps apart.
            return ((Bitmap)image).GetPixel(0, 0);
        }

        /// <summary>
        /// The 0.25 blue from glClearColor, scaled to 255, rounds to 64.
        /// </summary>
        static readonly Color Clear = Color.FromArgb(0, 0, 64);

        [Fact]
        public void StartShowsTheFormWithTheGLImageDrawing()
        {
            // Point (2, 2) lies outside the box, so only the clear colour shows there, while the
            // centre is covered by the box.
            Assert.Equal(Clear.ToArgb(), ScreenAt(image, 2, 2).ToArgb());
            Assert.NotEqual(Clear.ToArgb(), ScreenAt(image, image.Width / 2, image.Height / 2).ToArgb());
        }

        [Fact]
        public void LoadedPictureShowsInItsOwnColours()
        {
            string file = Path.Combine(Path.GetTempPath(), "magicbox-red.png");
            // 8x8 is already a power of two, so LoadPicture uploads the picture unscaled.
            using (Bitmap red = new Bitmap(8, 8))
            {
                using (Graphics g = Graphics.FromImage(red))
                    g.Clear(Color.Red);
                red.Save(file, ImageFormat.Png);
            }
            image.LoadPicture(file);
            Settle();
            Color centre = ScreenAt(image, image.Width / 2, image.Height / 2);
            // The check allows a range rather than pure red, since lighting shades the face.
            Assert.True(centre.R > 100 && centre.G < 50 && centre.B < 50, centre.ToString());
        }

        [Fact]
        public void PauseStopsTheSpinAndSwitchesTheLed()
        {
            PictureBox led = (PictureBox)form.Controls.Find("LED", true).Single();
            Color on = Face(led.Image);
            Click("BTN_Pause");
            // Read after the pause, so no later tick can change it.
            double longitude = image.Longitude;
            Settle();
            Assert.Equal(longitude, image.Longitude);
            Assert.NotEqual(on, Face(led.Image));
            Click("BTN_Pause");
            // Click's Settle gives the restarted timer time to tick.
            Assert.NotEqual(longitude, image.Longitude);
            Assert.Equal(on, Face(led.Image));
        }

        [Fact]
        public void ArrowsTurnAndResetGivesBackTheStartView()
        {
            // Pausing first keeps the timer from moving the longitude during the test.
            Click("BTN_Pause");
            double latitude = image.Latitude;
            Click("BTN_Up");
            Click("BTN_Right");
            Assert.NotEqual(latitude, image.Latitude);
            Click("BTN_Reset");
            Assert.Equal(latitude, image.Latitude);
            // 0 is the start longitude that ResetView restores.
            Assert.Equal(0.0, image.Longitude);
        }

        [Fact]
        public void MaximizeThenRestore()
        {
            Rectangle normal = form.Bounds;
            Button button = Click("BTN_Maximize");
            Color restore = Face(button.Image);
            Assert.Equal(Screen.FromControl(form).WorkingArea, form.Bounds);
            Click("BTN_Maximize");
            Assert.Equal(normal, form.Bounds);
            Assert.NotEqual(restore, Face(button.Image));
        }

        [Fact]
        public void CloseClosesTheForm()
        {
            Click("BTN_Close");
            // Closing hides the form, so it is no longer visible.
            Assert.False(form.Visible);
        }
    }
}
