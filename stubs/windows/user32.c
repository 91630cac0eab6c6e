/*
 * Stand-in for the Windows host's user32.dll, for running Camera Mouse under Mono on X11.
 * Built into libuser32.so beside the exe (Mono resolves DllImport("user32.dll") to it). Each entry
 * point that the program calls does the nearest thing on the X display named by DISPLAY: screen
 * size, pointer position, key state (XQueryKeymap), clicks and motion (XTest), the focus window and
 * its name, and a low-level mouse hook called back from its own thread when the pointer moves (until unhooked).
 */
#include <X11/Xlib.h>
#include <X11/Xutil.h>
#include <X11/keysym.h>
#include <X11/extensions/XTest.h>
#include <pthread.h>
#include <stdint.h>
#include <string.h>
#include <time.h>
#include <unistd.h>

#define SM_CXSCREEN 0
#define SM_CYSCREEN 1
#define INPUT_MOUSE 0
#define MOUSEEVENTF_MOVE 0x0001
#define MOUSEEVENTF_LEFTDOWN 0x0002
#define MOUSEEVENTF_LEFTUP 0x0004
#define MOUSEEVENTF_RIGHTDOWN 0x0008
#define MOUSEEVENTF_RIGHTUP 0x0010
#define MOUSEEVENTF_MIDDLEDOWN 0x0020
#define MOUSEEVENTF_MIDDLEUP 0x0040
#define MOUSEEVENTF_ABSOLUTE 0x8000
#define VK_CONTROL 0x11
#define VK_MENU 0x12
#define VK_F1 0x70
#define VK_F12 0x7B
#define HC_ACTION 0
#define WM_MOUSEMOVE 0x0200

typedef struct { int32_t x, y; } POINT;
typedef struct { int32_t dx, dy; uint32_t mouseData, dwFlags, time; uintptr_t dwExtraInfo; } MOUSEINPUT;
typedef struct { uint32_t type; union { MOUSEINPUT mi; } u; } INPUT;
typedef struct { POINT pt; uint32_t mouseData, flags, time; uintptr_t dwExtraInfo; } MSLLHOOKSTRUCT;
typedef intptr_t (*HOOKPROC)(int code, intptr_t wParam, intptr_t lParam);

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static Display *display;

/* The display, opened once; callers hold the lock. */
static Display *dpy(void)
{
	if (!display)
		display = XOpenDisplay(NULL);
	return display;
}

int GetSystemMetrics(int index)
{
	int value = 0;
	pthread_mutex_lock(&lock);
	if (dpy())
	{
		if (index == SM_CXSCREEN)
			value = DisplayWidth(display, DefaultScreen(display));
		else if (index == SM_CYSCREEN)
			value = DisplayHeight(display, DefaultScreen(display));
	}
	pthread_mutex_unlock(&lock);
	return value;
}

static int query_pointer(POINT *p)
{
	Window root, child;
	int rx, ry, wx, wy;
	unsigned int mask;
	if (!dpy() || !XQueryPointer(display, DefaultRootWindow(display), &root, &child, &rx, &ry, &wx, &wy, &mask))
		return 0;
	p->x = rx;
	p->y = ry;
	return 1;
}

int GetCursorPos(POINT *p)
{
	int ok;
	pthread_mutex_lock(&lock);
	ok = query_pointer(p);
	pthread_mutex_unlock(&lock);
	return ok;
}

static int keysym_down(const char *keys, KeySym sym)
{
	KeyCode code = XKeysymToKeycode(display, sym);
	return code && (keys[code / 8] & (1 << (code % 8)));
}

short GetAsyncKeyState(int vk)
{
	char keys[32];
	int down = 0;
	pthread_mutex_lock(&lock);
	if (dpy())
	{
		XQueryKeymap(display, keys);
		if (vk == VK_CONTROL)
			down = keysym_down(keys, XK_Control_L) || keysym_down(keys, XK_Control_R);
		else if (vk == VK_MENU)
			down = keysym_down(keys, XK_Alt_L) || keysym_down(keys, XK_Alt_R);
		else if (vk >= VK_F1 && vk <= VK_F12)
			down = keysym_down(keys, XK_F1 + (vk - VK_F1));
	}
	pthread_mutex_unlock(&lock);
	return down ? (short)0x8000 : 0;
}

/* Caller holds the lock. */
static void mouse_input(uint32_t flags, int32_t dx, int32_t dy)
{
	if (!dpy())
		return;
	if (flags & MOUSEEVENTF_MOVE)
	{
		if (flags & MOUSEEVENTF_ABSOLUTE)
		{
			int screen = DefaultScreen(display);
			int x = (int)((int64_t)dx * DisplayWidth(display, screen) / 65536);
			int y = (int)((int64_t)dy * DisplayHeight(display, screen) / 65536);
			XTestFakeMotionEvent(display, screen, x, y, CurrentTime);
		}
		else
			XTestFakeRelativeMotionEvent(display, dx, dy, CurrentTime);
	}
	if (flags & MOUSEEVENTF_LEFTDOWN) XTestFakeButtonEvent(display, 1, True, CurrentTime);
	if (flags & MOUSEEVENTF_LEFTUP) XTestFakeButtonEvent(display, 1, False, CurrentTime);
	if (flags & MOUSEEVENTF_RIGHTDOWN) XTestFakeButtonEvent(display, 3, True, CurrentTime);
	if (flags & MOUSEEVENTF_RIGHTUP) XTestFakeButtonEvent(display, 3, False, CurrentTime);
	if (flags & MOUSEEVENTF_MIDDLEDOWN) XTestFakeButtonEvent(display, 2, True, CurrentTime);
	if (flags & MOUSEEVENTF_MIDDLEUP) XTestFakeButtonEvent(display, 2, False, CurrentTime);
	XSync(display, False);	/* done when the call returns, as on Windows */
}

unsigned int SendInput(unsigned int count, INPUT *inputs, int size)
{
	unsigned int i, sent = 0;
	pthread_mutex_lock(&lock);
	for (i = 0; i < count; i++)
	{
		INPUT *in = (INPUT *)((char *)inputs + (size_t)i * size);
		if (in->type == INPUT_MOUSE)
		{
			mouse_input(in->u.mi.dwFlags, in->u.mi.dx, in->u.mi.dy);
			sent++;
		}
	}
	pthread_mutex_unlock(&lock);
	return sent;
}

void mouse_event(uint32_t flags, uint32_t dx, uint32_t dy, uint32_t data, uintptr_t extra)
{
	pthread_mutex_lock(&lock);
	mouse_input(flags, (int32_t)dx, (int32_t)dy);
	pthread_mutex_unlock(&lock);
}

int GetForegroundWindow(void)
{
	Window focus = 0;
	int revert;
	pthread_mutex_lock(&lock);
	if (dpy())
		XGetInputFocus(display, &focus, &revert);
	pthread_mutex_unlock(&lock);
	return focus == PointerRoot ? 0 : (int)focus;
}

int GetWindowText(int hwnd, char *text, int max)
{
	Window w = (Window)(unsigned int)hwnd, root, parent, *children;
	unsigned int n;
	char *name = NULL;
	int length = 0;
	if (max <= 0)
		return 0;
	text[0] = 0;
	pthread_mutex_lock(&lock);
	/* The focus is often a client's inner window: its name stands on an ancestor. */
	while (w && dpy() && !XFetchName(display, w, &name))
	{
		if (!XQueryTree(display, w, &root, &parent, &children, &n))
			break;
		if (children)
			XFree(children);
		w = parent == root ? 0 : parent;
	}
	if (name)
	{
		strncpy(text, name, max - 1);
		text[max - 1] = 0;
		length = strlen(text);
		XFree(name);
	}
	pthread_mutex_unlock(&lock);
	return length;
}

int SetForegroundWindow(int hwnd)
{
	pthread_mutex_lock(&lock);
	if (dpy())
	{
		XRaiseWindow(display, (Window)(unsigned int)hwnd);
		XSetInputFocus(display, (Window)(unsigned int)hwnd, RevertToParent, CurrentTime);
		XFlush(display);
	}
	pthread_mutex_unlock(&lock);
	return 1;
}

/* The low-level mouse hook: a thread that watches the pointer and calls the procedure on motion. */
static HOOKPROC hook_proc;
static pthread_t hook_thread;
static volatile int hooked;

static void *watch_pointer(void *arg)
{
	POINT last = { -1, -1 }, p;
	while (hooked)
	{
		int ok;
		pthread_mutex_lock(&lock);
		ok = query_pointer(&p);
		pthread_mutex_unlock(&lock);
		if (ok && (p.x != last.x || p.y != last.y) && hooked)
		{
			struct timespec now;
			MSLLHOOKSTRUCT info;
			clock_gettime(CLOCK_MONOTONIC, &now);
			memset(&info, 0, sizeof info);
			info.pt = p;
			info.time = (uint32_t)(now.tv_sec * 1000 + now.tv_nsec / 1000000);
			hook_proc(HC_ACTION, WM_MOUSEMOVE, (intptr_t)&info);
			last = p;
		}
		usleep(20000);
	}
	return NULL;
}

void *SetWindowsHookEx(int id, HOOKPROC proc, void *module, uint32_t thread)
{
	if (hooked || !proc)
		return NULL;
	hook_proc = proc;
	hooked = 1;
	if (pthread_create(&hook_thread, NULL, watch_pointer, NULL) != 0)
	{
		hooked = 0;
		return NULL;
	}
	return (void *)&hook_thread;
}

intptr_t CallNextHookEx(void *hook, int code, intptr_t wParam, intptr_t lParam)
{
	return 0;
}

int UnhookWindowsHookEx(void *hook)
{
	if (!hooked || hook != (void *)&hook_thread)
		return 0;
	hooked = 0;
	pthread_join(hook_thread, NULL);
	return 1;
}
