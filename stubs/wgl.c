/* Stand-in for the Windows calls that MagicBox's GL.cs makes and Linux lacks: the wgl* calls of
 * opengl32.dll, ChoosePixelFormat and SetPixelFormat of GDI32.Dll, GetDC and ReleaseDC of
 * user32.dll, written on GLX and Xlib. Every gl* name is answered by Mesa's libGL, which this
 * library links against. Under Mono a window handle is an X window id; a device context is that
 * window id, and a rendering context is an index into a small table of GLX contexts, since a
 * pointer doesn't fit in the int that GL.cs passes. */
#include <GL/glx.h>

static Display *display;
static GLXContext contexts[64];

static XVisualInfo *window_visual(int window)
{
	XWindowAttributes attributes;
	XVisualInfo wanted;
	int count;
	if (!display && !(display = XOpenDisplay(NULL)))
		return NULL;
	if (!XGetWindowAttributes(display, window, &attributes))
		return NULL;
	wanted.visualid = XVisualIDFromVisual(attributes.visual);
	return XGetVisualInfo(display, VisualIDMask, &wanted, &count);
}

int GetDC(int window) { return window; }

int ReleaseDC(int window, int dc) { return 1; }

/* The window's own visual stands for its pixel format: 1 when it has GL and a double buffer. */
int ChoosePixelFormat(int dc, void *descriptor)
{
	XVisualInfo *visual = window_visual(dc);
	int gl = 0, doubled = 0;
	if (!visual)
		return 0;
	glXGetConfig(display, visual, GLX_USE_GL, &gl);
	glXGetConfig(display, visual, GLX_DOUBLEBUFFER, &doubled);
	XFree(visual);
	return gl && doubled;
}

int SetPixelFormat(int dc, int format, void *descriptor) { return format == 1; }

int wglCreateContext(int dc)
{
	XVisualInfo *visual = window_visual(dc);
	int i;
	for (i = 1; i < 64 && contexts[i]; i++)
		;
	if (!visual || i == 64)
		return 0;
	contexts[i] = glXCreateContext(display, visual, NULL, True);
	XFree(visual);
	return contexts[i] ? i : 0;
}

int wglMakeCurrent(int dc, int rc)
{
	if (!display)
		return 0;
	return rc ? contexts[rc] && glXMakeCurrent(display, dc, contexts[rc])
		: glXMakeCurrent(display, None, NULL);
}

int wglDeleteContext(int rc)
{
	if (!display || rc <= 0 || rc >= 64 || !contexts[rc])
		return 0;
	glXDestroyContext(display, contexts[rc]);
	contexts[rc] = NULL;
	return 1;
}

int wglSwapBuffers(int dc)
{
	glXSwapBuffers(display, dc);
	return 1;
}
