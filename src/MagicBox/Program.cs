/*
 * Runs MAIN_Form only after GDImage.GI.RegisterGLImageClass reports success; on failure it shows
 * an error box and returns, so Main ends without ever starting a message loop.
 */
using System;
using System.Windows.Forms;

namespace MagicBox
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            if (GDImage.GI.RegisterGLImageClass())
            {
                Application.EnableVisualStyles();
                // This must run before the first window is created, which is why it comes before
                // constructing MAIN_Form.
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new MAIN_Form());
            }
            else
            {
                MessageBox.Show("MagicBox is unable to register OpenGL",
                    "Initialization Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
