/*
 * Gathers native OpenGL, GLU, GDI and window-DC entry points as P/Invoke declarations, with the
 * enum values callers pass to them and a few helpers built on top. Setup runs in order: GetDC for
 * a window, SetupPixelFormat on that DC, then wglCreateContext and wglMakeCurrent, after which the
 * gl calls act on that context. UsePolarView and SetGLPerspective only multiply onto whichever
 * matrix is current, so callers pick the matrix mode and load identity first. Device contexts,
 * rendering contexts and quadrics are passed as plain int handles.
 */
using System;
using System.Runtime.InteropServices;	

namespace OpenGL
{
	internal class GL
    {
        // The OpenGL and GLU32 DLL names
        private const string OPENGL = "opengl32.dll";
		private const string GLU32 = "glu32.dll";
		private const string USER32 = "user32.dll";
		private const string GDI32 = "GDI32.Dll";
		
		// The GL enums we need
		public const int GL_TRIANGLE_FAN = 0x0006;
		public const int GL_DEPTH_TEST = 0x0B71;
		public const int GL_PROJECTION = 0x1701;
		public const int GL_MODELVIEW = 0x1700;	
		public const int GL_DEPTH_BUFFER_BIT = 0x100;
		/// <summary>
		/// Shares the value 0x4000 with GL_LIGHT0, but one is a glClear mask bit and the other a
		/// light name, so they go to different calls. ORed with the depth bit, the clear mask is
		/// 0x4100.
		/// </summary>
		public const int GL_COLOR_BUFFER_BIT = 0x4000;	
		public const int GL_LESS = 0x0201;
		public const int GL_TEXTURE_2D = 0x0DE1;
		public const int GL_TRUE = 1;
		public const int GL_COLOR_MATERIAL = 0x0B57;
		public const int GL_PERSPECTIVE_CORRECTION_HINT = 0x0C50;
		public const int GL_NICEST = 0x1102;
		public const int GL_SMOOTH = 0x1D01;
		/// <summary>
		/// With glBlendFunc(GL_SRC_ALPHA, GL_ONE_MINUS_SRC_ALPHA) the result is src*a + dst*(1-a),
		/// so an alpha of 0.25 keeps 25% of the new colour and 75% of what was already there.
		/// </summary>
		public const int GL_SRC_ALPHA = 0x0302;
		public const int GL_ONE_MINUS_SRC_ALPHA = 0x0303;
		public const int GL_BLEND = 0x0BE2;
		public const int GL_QUADS = 0x0007;

		public const int GL_TEXTURE_MAG_FILTER = 0x2800;
		public const int GL_TEXTURE_MIN_FILTER = 0x2801;
		public const int GL_LINEAR = 0x2601;
		public const int GL_RGBA = 0x1908;
		
		public const int GL_UNSIGNED_BYTE = 0x1401;
		public const int GL_LIGHT0 = 0x4000;
		public const int GL_LIGHTING = 0x0B50;
		public const int GL_AMBIENT = 0x1200;
		public const int GL_DIFFUSE = 0x1201;
		public const int GL_POSITION = 0x1203;
		
		// The GLU enums we need
		public const int GLU_SMOOTH = 100000;
		
		// PFD stands for PIXELFORMATDESCRIPTOR flags
		public const uint PFD_TYPE_RGBA         = 0;
		public const uint PFD_TYPE_COLORINDEX   = 1;
		public const uint PFD_MAIN_PLANE        = 0;
		public const uint PFD_OVERLAY_PLANE     = 1;
		/// <summary>
		/// 255, the signed -1 layer type stored in one byte.
		/// </summary>
		public const uint PFD_UNDERLAY_PLANE    = 0xFF;
		public const uint PFD_DOUBLEBUFFER          = 0x00000001;
		public const uint PFD_STEREO                = 0x00000002;
		public const uint PFD_DRAW_TO_WINDOW        = 0x00000004;
		public const uint PFD_DRAW_TO_BITMAP        = 0x00000008;
		public const uint PFD_SUPPORT_GDI           = 0x00000010;
		public const uint PFD_SUPPORT_OPENGL        = 0x00000020;
		public const uint PFD_GENERIC_FORMAT        = 0x00000040;
		public const uint PFD_NEED_PALETTE          = 0x00000080;
		public const uint PFD_NEED_SYSTEM_PALETTE   = 0x00000100;
		public const uint PFD_SWAP_EXCHANGE         = 0x00000200;
		public const uint PFD_SWAP_COPY             = 0x00000400;
		public const uint PFD_SWAP_LAYER_BUFFERS    = 0x00000800;
		public const uint PFD_GENERIC_ACCELERATED   = 0x00001000;
		public const uint PFD_SUPPORT_DIRECTDRAW    = 0x00002000;
		public const uint PFD_DEPTH_DONTCARE        = 0x20000000;
		public const uint PFD_DOUBLEBUFFER_DONTCARE = 0x40000000;
		/// <summary>
		/// This top bit is why the PFD flags are uint, since 0x80000000 does not fit in a signed
		/// int.
		/// </summary>
		public const uint PFD_STEREO_DONTCARE       = 0x80000000;

		// OpenGL set methods

		[DllImport(OPENGL)]
		public static extern void glLightfv(int light, int pname, float[] someParams);
		
		/// <summary>
		/// For GL_RGBA with GL_UNSIGNED_BYTE the pixels array needs width*height*4 bytes, e.g.
		/// 16384 for a 64x64 texture; the array is marshalled as a pointer to its data.
		/// </summary>
		[DllImport(OPENGL)]
		public static extern void glTexImage2D(int target, int level,
			int internalformat, int width, int height, int border, 
			int format, int type, byte[] pixels);
		
		[DllImport(OPENGL)]
		public static extern void glTexParameteri(int target, int pname, int param);
		
		/// <summary>
		/// The caller allocates the array with at least n slots, and [Out] makes the marshaller
		/// copy the generated names back into it.
		/// </summary>
		[DllImport(OPENGL)]
		public static extern void glGenTextures(int n, [Out()] int[] textures);
		
		[DllImport(OPENGL)]
		public static extern int glGetError();
		
		[DllImport(OPENGL)]
		public static extern void glTranslatef(float x, float y, float z);
		
		[DllImport(OPENGL)]
		public static extern void glVertex3f(float x, float y, float z);
		
		[DllImport(OPENGL)]
		public static extern void glRotatef(float angle, float x, float y, float z);
		
		[DllImport(OPENGL)]
		public static extern void glTexCoord2f(float s, float t);
		
		/// <summary>
		/// Sets the value glClear writes into the depth buffer; under glDepthFunc(GL_LESS), 1.0 is
		/// the farthest, so any fragment nearer than that passes the first test.
		/// </summary>
		[DllImport(OPENGL)]
		public static extern void glClearDepth(double depth);
		
		[DllImport(OPENGL)]
		public static extern void glBindTexture(int target, int texture);
		
		[DllImport(OPENGL)]
		public static extern void glClearColor(float red, float green, float blue, float alpha);
		
		/// <summary>
		/// These gl parameters are uint while the constants are int; non-negative int constants
		/// convert implicitly, so they can be passed directly.
		/// </summary>
		[DllImport(OPENGL)]
		public static extern void glDepthFunc(uint func);
		
		[DllImport(OPENGL)]
		public static extern void glBlendFunc(uint sfactor, uint dfactor);
		
		[DllImport(OPENGL)]
		public static extern void glHint(uint target, uint mode);
		
		[DllImport(OPENGL)]
		public static extern bool wglMakeCurrent(int glDC, int glRC);
		
		[DllImport(OPENGL)]
		public static extern bool wglDeleteContext(int glRC);
		
		/// <summary>
		/// The DC must already have a pixel format set by SetupPixelFormat, and a return of 0 means
		/// no context was created.
		/// </summary>
		[DllImport(OPENGL)]
		public static extern int wglCreateContext(int glDC);
		
		[DllImport(OPENGL)]
		public static extern void glClear(uint mask);
		
		[DllImport(OPENGL)]
		public static extern void glEnable(uint cap);
		
		[DllImport(OPENGL)]
		public static extern void glDisable(uint cap);
		
		[DllImport(OPENGL)]
		public static extern void glShadeModel(uint mode);
		
		[DllImport(OPENGL)]
		public static extern void glLoadIdentity();
		
		[DllImport(OPENGL)]
		public static extern void glRotated(double angle, double x, double y, double z);
		
		[DllImport(OPENGL)]
		public static extern void glTranslated(double x, double y, double z);
		
		[DllImport(OPENGL)]
		public static extern void glBegin(uint mode);
		
		[DllImport(OPENGL)]
		public static extern void glColor3ub(byte red, byte green, byte blue);
		
		[DllImport(OPENGL)]
		public static extern void glVertex3d(double x, double y, double z);
		
		[DllImport(OPENGL)]
		public static extern void glEnd();
		
		[DllImport(OPENGL)]
		public static extern void glViewport(int x, int y, int width, int height);
		
		[DllImport(OPENGL)]
		public static extern void glMatrixMode(uint mode);
		
		[DllImport(OPENGL)]
		public static extern void glFrustum(double left, double right, double bottom,
			double top, double zNear, double zFar);
		
		[DllImport(OPENGL)]
		public static extern void glPushMatrix();
		
		[DllImport(OPENGL)]
		public static extern void glPopMatrix();
		
		/// <summary>
		/// The ref passes the address of a single int, which matches a call with n of 1.
		/// </summary>
		[DllImport(OPENGL)]
		public static extern void glDeleteTextures(int n, ref int textures);
		
		// GLU32 functions
		[DllImport(GLU32)]
		public static extern void gluLookAt(double eyex, double eyey, double eyez,
			double centerx, double centery, double centerz, double upx, double upy, double upz);
		
		[DllImport(GLU32)]
		public static extern void gluPerspective(double fovy, double aspect, double zNear, double zFar);
		
		/// <summary>
		/// The quadric comes back as an int handle that the gluQuadric and gluSphere calls take and
		/// gluDeleteQuadric releases.
		/// </summary>
		[DllImport(GLU32)]
		public static extern int gluNewQuadric();
		
		[DllImport(GLU32)]
		public static extern void gluQuadricNormals(int quadObject, int normals);
		
		[DllImport(GLU32)]
		public static extern void gluQuadricTexture(int quadObject, int textureCoords);
		
		[DllImport(GLU32)]
		public static extern void gluSphere(int quadObject, double radius, int slices, int stacks);
		
		[DllImport(GLU32)]
		public static extern void gluDeleteQuadric(int quadObject);
		
		// GDI32 functions
		[DllImport(GDI32)]
		public static extern int ChoosePixelFormat(int hDC, ref PIXELFORMATDESCRIPTOR ppfd);
		
		[DllImport(GDI32)]
		public static extern uint SetPixelFormat(int hDC, int iPixelFormat, ref PIXELFORMATDESCRIPTOR ppfd);
		
		// USER32 functions
		[DllImport(USER32)]
		public static extern int GetDC(int hWnd);
		
		[DllImport(USER32)]
		public static extern int ReleaseDC(int hWnd, int hDC);
		
		// OpenGL Utility subroutines
		static double fovy = 1.25;
		/// <summary>
		/// Because it is static, one value is shared by every caller; SetGLPerspective never reads
		/// it, because its own fovy parameter hides this field.
		/// </summary>
		public static double Fovy
		{
			get{ return fovy;}
			set{ fovy=value;}
		}
		
		[DllImport(OPENGL)]
		public static extern uint wglSwapBuffers(int hdc);
		
		/// <summary>
		/// Orbits a viewer around the origin. OpenGL applies the last call to vertices first, so
		/// points are turned by longitude about z, tilted by -latitude about x, spun by -twist
		/// about z, then moved radius units along -z.
		/// </summary>
		public static void UsePolarView(double radius, double twist, double latitude, double longitude)
		{
			glTranslated(0.0, 0.0, -radius);			
			glRotated(-twist, 0.0, 0.0, 1.0);
			glRotated(-latitude, 1.0, 0.0, 0.0);
			glRotated(longitude, 0.0, 0.0, 1.0);
		}
		
		public static void SetGLPerspective(double fovy, double aspect, double zNear, double zFar)
		{
			// fovy/360*PI is half the field of view in radians; e.g. fovy 90 and zNear 1 give top
			// = tan(45°) = 1.
			double top = zNear * Math.Tan( fovy / 360.0 * Math.PI);			
			
			double bottom = -top;
			// Width follows height by aspect: with top 1 and aspect 1.5, x spans -1.5 to 1.5, the
			// same volume gluPerspective builds; zNear must be positive.
			double left = bottom * aspect;
			double right = top * aspect;
			glFrustum(left, right,bottom, top, zNear, zFar);
		}
		
		/// <summary>
		/// Must run on a DC before wglCreateContext is called for it; SetPixelFormat is skipped
		/// when ChoosePixelFormat returns 0.
		/// </summary>
		public static bool SetupPixelFormat(int useDC)
		{
			PIXELFORMATDESCRIPTOR pixelFormat = new PIXELFORMATDESCRIPTOR();
			bool retVal = true;
			
			// 40 is the struct's marshalled size: two ushorts (4) plus a uint (4) plus twenty
			// bytes (20) plus three uints (12), with no padding because the bytes end on a 4-byte
			// boundary.
			pixelFormat.nSize = 40;
			pixelFormat.nVersion = 1;
			pixelFormat.dwFlags = PFD_DRAW_TO_WINDOW | PFD_SUPPORT_OPENGL | PFD_DOUBLEBUFFER;
			pixelFormat.dwLayerMask = PFD_MAIN_PLANE;
			pixelFormat.iPixelType = (byte)PFD_TYPE_RGBA;
			// ChoosePixelFormat picks the closest supported format, so the colour and depth bits
			// actually granted can differ from these requested counts.
			pixelFormat.cColorBits = 24;
			pixelFormat.cDepthBits = 16;
			
			int format = GL.ChoosePixelFormat(useDC, ref pixelFormat);
			if(format == 0)
			{
				retVal = false;
			}
			else if(GL.SetPixelFormat(useDC, format, ref pixelFormat) == 0)
			{
				retVal = false;
			}
			
			return retVal;
		}
		
		// PIXELFORMATDESCRIPTOR structure, indicates our pixel format
		[StructLayout(LayoutKind.Sequential)]
		public struct PIXELFORMATDESCRIPTOR 
		{
			/// <summary>
			/// Field order and types mirror the Win32 PIXELFORMATDESCRIPTOR, and Sequential layout
			/// keeps that order so the ref parameters pass a matching block of memory.
			/// </summary>
			public ushort nSize;
			public ushort nVersion;
			public uint dwFlags;
			public byte iPixelType;
			public byte cColorBits;
			public byte cRedBits;
			public byte cRedShift;
			public byte cGreenBits;
			public byte cGreenShift;
			public byte cBlueBits;
			public byte cBlueShift;
			public byte cAlphaBits;
			public byte cAlphaShift;
			public byte cAccumBits;
			public byte cAccumRedBits;
			public byte cAccumGreenBits;
			public byte cAccumBlueBits;
			public byte cAccumAlphaBits;
			public byte cDepthBits;
			public byte cStencilBits;
			public byte cAuxBuffers;
			public byte iLayerType;
			public byte bReserved;
			public uint dwLayerMask;
			public uint dwVisibleMask;
			public uint dwDamageMask;
		}
    }
}
