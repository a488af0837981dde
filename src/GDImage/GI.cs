/*
 * Draws a six-faced box in an OpenGL context that belongs to the control's window, turned to a
 * view set by latitude and longitude. A WinForms timer adds 2 to the longitude every 30 ms and
 * repaints, so the box spins unless paused; Turn and ResetView change the view by hand. The
 * context is made in OnHandleCreated and freed in OnHandleDestroyed. Drawing, resizing and texture
 * upload first go through MakeCurrent, which fails while no context exists. LoadPicture uploads an
 * image as a texture, and OnPaint then puts it on every face in place of the plain face colours.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using OpenGL;

namespace GDImage
{
	/// <summary>
	/// The GL image control: a lit box spinning in perspective, with a picture on its faces.
	/// </summary>
	public class GI : Control
	{
		const double Radius = 6.0, StartLatitude = 60.0, StartLongitude = 0.0;
		
		// Each face's corners, top-left, top-right, bottom-right, bottom-left as seen from
		// outside, with Z up; a picture's first row goes on the top edge.
		static readonly float[] Corners = {
			-1,-1, 1,  1,-1, 1,  1,-1,-1, -1,-1,-1,
			 1,-1, 1,  1, 1, 1,  1, 1,-1,  1,-1,-1,
			 1, 1, 1, -1, 1, 1, -1, 1,-1,  1, 1,-1,
			-1, 1, 1, -1,-1, 1, -1,-1,-1, -1, 1,-1,
			-1, 1, 1,  1, 1, 1,  1,-1, 1, -1,-1, 1,
			-1,-1,-1,  1,-1,-1,  1, 1,-1, -1, 1,-1 };
		/// <summary>
		/// One RGB triple per face, in the same face order as Corners; OnPaint picks triple i / 4 *
		/// 3, so corner 5, on face 1, takes bytes 3 to 5.
		/// </summary>
		static readonly byte[] Colours = {
			200,60,60, 60,200,60, 60,60,200, 200,200,60, 60,200,200, 200,60,200 };
		
		/// <summary>
		/// hRC and texture use 0 for none: MakeCurrent refuses while hRC is 0, and OnPaint falls
		/// back to the plain face colours while texture is 0.
		/// </summary>
		int hDC, hRC, texture;
		double latitude = StartLatitude, longitude = StartLongitude;
		Timer spin = new Timer();
		
		public GI()
		{
			spin.Interval = 30;
			// At 2 degrees every 30 ms the box makes a full turn in 180 ticks, about 5.4 s; the
			// longitude keeps growing and is not wrapped to 360.
			spin.Tick += delegate { longitude += 2.0; Invalidate(); };
			spin.Start();
		}
		
		/// <summary>
		/// True when OpenGL answers a first harmless call, false when its library can't be loaded.
		/// </summary>
		public static bool RegisterGLImageClass()
		{
			try
			{
				// Only DllNotFoundException is caught; any other exception from this call reaches
				// the caller.
				GL.glGetError();
				return true;
			}
			catch (DllNotFoundException)
			{
				return false;
			}
		}
		
		public double Latitude { get { return latitude; } }
		
		public double Longitude { get { return longitude; } }
		
		public bool Paused
		{
			get { return !spin.Enabled; }
			set { spin.Enabled = !value; }
		}
		
		public void Turn(double latitudeStep, double longitudeStep)
		{
			latitude += latitudeStep;
			longitude += longitudeStep;
			Invalidate();
		}
		
		public void ResetView()
		{
			latitude = StartLatitude;
			longitude = StartLongitude;
			Invalidate();
		}
		
		/// <summary>
		/// Puts the picture in the file on the faces, scaled to a power-of-two size.
		/// </summary>
		public void LoadPicture(string file)
		{
			byte[] pixels;
			int width, height;
			// This Bitmap constructor stretches the picture to the rounded size, so a 300x200
			// picture becomes 512x256.
			using (Bitmap picture = new Bitmap(file))
			using (Bitmap scaled = new Bitmap(picture, width = PowerOfTwo(picture.Width), height = PowerOfTwo(picture.Height)))
			{
				BitmapData data = scaled.LockBits(new Rectangle(0, 0, width, height),
					ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
				// At 32 bits per pixel each row is width * 4 bytes, so the locked rows are copied
				// as one block.
				pixels = new byte[width * height * 4];
				Marshal.Copy(data.Scan0, pixels, 0, pixels.Length);
				scaled.UnlockBits(data);
			}
			// GDI+ holds B, G, R, A; OpenGL takes R, G, B, A.
			for (int i = 0; i < pixels.Length; i += 4)
			{
				byte blue = pixels[i];
				pixels[i] = pixels[i + 2];
				pixels[i + 2] = blue;
			}
			// Without a context the pixels are dropped, and the faces keep their colours.
			if (!MakeCurrent())
				return;
			// Each load frees the texture from the load before.
			if (texture != 0)
				GL.glDeleteTextures(1, ref texture);
			int[] names = new int[1];
			GL.glGenTextures(1, names);
			texture = names[0];
			GL.glBindTexture(GL.GL_TEXTURE_2D, texture);
			GL.glTexParameteri(GL.GL_TEXTURE_2D, GL.GL_TEXTURE_MIN_FILTER, GL.GL_LINEAR);
			GL.glTexParameteri(GL.GL_TEXTURE_2D, GL.GL_TEXTURE_MAG_FILTER, GL.GL_LINEAR);
			// Row 0 of the array, the picture's top row, gets t = 0, which OnPaint gives to the
			// top edge of each face.
			GL.glTexImage2D(GL.GL_TEXTURE_2D, 0, GL.GL_RGBA, width, height, 0,
				GL.GL_RGBA, GL.GL_UNSIGNED_BYTE, pixels);
			Invalidate();
		}
		
		/// <summary>
		/// Returns the smallest power of two not below size: 300 gives 512, 256 stays 256, and 0 or
		/// 1 give 1.
		/// </summary>
		static int PowerOfTwo(int size)
		{
			int power = 1;
			while (power < size)
				power <<= 1;
			return power;
		}
		
		bool MakeCurrent()
		{
			return hRC != 0 && GL.wglMakeCurrent(hDC, hRC);
		}
		
		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			hDC = GL.GetDC(Handle.ToInt32());
			// hRC is assigned inside the test. If any step fails, the method stops before any GL
			// state is set, and the control stays blank.
			if (!GL.SetupPixelFormat(hDC) || (hRC = GL.wglCreateContext(hDC)) == 0 || !MakeCurrent())
				return;
			// A clear of 0.25 blue reads back on screen as (0, 0, 64), the colour the tests expect
			// at the control's edge.
			GL.glClearColor(0.0f, 0.0f, 0.25f, 1.0f);
			GL.glClearDepth(1.0);
			GL.glEnable((uint)GL.GL_DEPTH_TEST);
			GL.glDepthFunc((uint)GL.GL_LESS);
			GL.glShadeModel((uint)GL.GL_SMOOTH);
			GL.glHint((uint)GL.GL_PERSPECTIVE_CORRECTION_HINT, (uint)GL.GL_NICEST);
			GL.glMatrixMode((uint)GL.GL_MODELVIEW);
			GL.glLoadIdentity();
			GL.glLightfv(GL.GL_LIGHT0, GL.GL_AMBIENT, new float[] { 0.5f, 0.5f, 0.5f, 1.0f });
			GL.glLightfv(GL.GL_LIGHT0, GL.GL_DIFFUSE, new float[] { 1.0f, 1.0f, 1.0f, 1.0f });
			// The light is set while the modelview is identity, so w = 1 places it 10 units along
			// +Z in eye space.
			GL.glLightfv(GL.GL_LIGHT0, GL.GL_POSITION, new float[] { 0.0f, 0.0f, 10.0f, 1.0f });
			GL.glEnable((uint)GL.GL_LIGHT0);
			GL.glEnable((uint)GL.GL_LIGHTING);
			GL.glEnable((uint)GL.GL_COLOR_MATERIAL);
			GL.glBlendFunc((uint)GL.GL_SRC_ALPHA, (uint)GL.GL_ONE_MINUS_SRC_ALPHA);
			GL.glEnable((uint)GL.GL_BLEND);
			GL.glEnable((uint)GL.GL_TEXTURE_2D);
			// A resize that came before the context existed was skipped, so the projection is set
			// here once the context is current.
			OnResize(EventArgs.Empty);
		}
		
		protected override void OnHandleDestroyed(EventArgs e)
		{
			if (hRC != 0)
			{
				GL.wglMakeCurrent(0, 0);
				GL.wglDeleteContext(hRC);
				// Deleting the context frees its texture as well, so the texture name is cleared
				// along with it.
				hRC = texture = 0;
			}
			GL.ReleaseDC(Handle.ToInt32(), hDC);
			base.OnHandleDestroyed(e);
		}
		
		protected override void Dispose(bool disposing)
		{
			if (disposing)
				spin.Dispose();
			base.Dispose(disposing);
		}
		
		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			// The Height check keeps the aspect ratio from dividing by zero; a 640x480 control
			// gives 1.333.
			if (Height > 0 && MakeCurrent())
			{
				GL.glViewport(0, 0, Width, Height);
				GL.glMatrixMode((uint)GL.GL_PROJECTION);
				GL.glLoadIdentity();
				GL.SetGLPerspective(45.0, (double)Width / Height, 1.0, 20.0);
				GL.glMatrixMode((uint)GL.GL_MODELVIEW);
				Invalidate();
			}
		}
		
		/// <summary>
		/// Left empty so WinForms paints nothing over the GL surface before each frame.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}
		
		protected override void OnPaint(PaintEventArgs e)
		{
			if (!MakeCurrent())
				return;
			GL.glClear((uint)(GL.GL_COLOR_BUFFER_BIT | GL.GL_DEPTH_BUFFER_BIT));
			GL.glLoadIdentity();
			GL.UsePolarView(Radius, 0.0, latitude, longitude);
			GL.glBegin((uint)GL.GL_QUADS);
			for (int i = 0; i < 24; i++)
			{
				// A texture shows in its own colours on white; else each face has its colour.
				int c = i / 4 * 3;
				// The texture's colours are multiplied by the current colour, so white shows them
				// unchanged.
				if (texture != 0)
					GL.glColor3ub(255, 255, 255);
				else
					GL.glColor3ub(Colours[c], Colours[c + 1], Colours[c + 2]);
				// Corners i % 4 = 0 to 3 get (0,0), (1,0), (1,1) and (0,1) in turn, so the
				// texture's top-left lands on the face's top-left corner.
				GL.glTexCoord2f(i % 4 == 1 || i % 4 == 2 ? 1 : 0, i % 4 < 2 ? 0 : 1);
				GL.glVertex3f(Corners[i * 3], Corners[i * 3 + 1], Corners[i * 3 + 2]);
			}
			GL.glEnd();
			GL.wglSwapBuffers(hDC);
		}
	}
}
