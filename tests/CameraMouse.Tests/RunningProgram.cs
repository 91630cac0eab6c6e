using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using CameraMouse.UserInterface;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CameraMouse.Tests
{
	/// <summary>
	/// Camera Mouse's main window as Program starts it, on a UI thread of its own, over camera folders
	/// of the DirectShow stand-in. Settings go to a temporary folder.
	/// </summary>
	internal sealed class RunningProgram : IDisposable
	{
		public static readonly string ConfigHome = Path.Combine(Path.GetTempPath(), "cm-tests-" + Guid.NewGuid().ToString("N"));
		public MainForm Form;
		private static Control s_ui = StartUiThread();

		static RunningProgram()
		{
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", ConfigHome);
			RegistryKey key = Registry.CurrentUser.CreateSubKey("Control Panel\\Mouse");
			if (key.GetValue("SwapMouseButtons") == null)
				key.SetValue("SwapMouseButtons", "0");
		}

		public RunningProgram(string cameras)
		{
			Environment.SetEnvironmentVariable("DSHOW_CAMERAS", cameras);
			ManualResetEvent shown = new ManualResetEvent(false);
			Exception failure = null;
			s_ui.Invoke(new MethodInvoker(delegate
			{
				try
				{
					Form = new MainForm();
					Form.Shown += delegate { shown.Set(); };
					Form.Show();
				}
				catch (Exception e)
				{
					failure = e;
					shown.Set();
				}
			}));
			Assert.True(shown.WaitOne(30000), "the main window did not open");
			Assert.Null(failure);
			Ui(delegate { Form.Location = Point.Empty; return true; });	// not cascaded over the desktop's centre
		}

		/// <summary>
		/// One UI thread for every program the tests start, as the program has one.
		/// </summary>
		private static Control StartUiThread()
		{
			Control ui = null;
			ManualResetEvent ready = new ManualResetEvent(false);
			Thread thread = new Thread(delegate ()
			{
				ui = new Control();
				ui.CreateControl();
				ready.Set();
				Application.Run();
			});
			thread.SetApartmentState(ApartmentState.STA);
			thread.IsBackground = true;
			thread.Start();
			ready.WaitOne();
			return ui;
		}

		public static string ConfigFile
		{
			get { return new CameraMouseConfig().FileName; }
		}

		/// <summary>Runs f on the programs' UI thread (which may be in a modal dialog).</summary>
		public static T OnUiThread<T>(Func<T> f)
		{
			return (T)s_ui.Invoke(f);
		}

		public T Ui<T>(Func<T> f)
		{
			return (T)Form.Invoke(f);
		}

		public string Message
		{
			get { return Ui(delegate { return Form.Controls.Find("user_message", true)[0].Text; }); }
		}

		/// <summary>The pixel of the shown camera image, as GrabFrame left it.</summary>
		public Color FramePixel(int x, int y)
		{
			Form._currentFrameLock.WaitOne();
			try
			{
				Bitmap frame = Form._currentFrame;
				if (frame == null)
					return Color.Empty;
				BitmapData data = frame.LockBits(new Rectangle(x, y, 1, 1), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
				byte[] bgr = new byte[3];
				Marshal.Copy(data.Scan0, bgr, 0, 3);
				frame.UnlockBits(data);
				return Color.FromArgb(bgr[2], bgr[1], bgr[0]);
			}
			finally
			{
				Form._currentFrameLock.ReleaseMutex();
			}
		}

		public static bool WaitFor(Func<bool> condition, int ms)
		{
			DateTime end = DateTime.Now.AddMilliseconds(ms);
			while (!condition())
			{
				if (DateTime.Now > end)
					return false;
				Thread.Sleep(50);
			}
			return true;
		}

		/// <summary>A folder of camera folders: one per name, each holding the given frames.</summary>
		public static string Cameras(params string[] names)
		{
			string root = Path.Combine(Path.GetTempPath(), "cm-cameras-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(root);
			foreach (string name in names)
				AddCamera(root, name, new Bitmap(Path.Combine(SampleCamera, "frame00.png")));
			return root;
		}

		public static string AddCamera(string root, string name, params Bitmap[] frames)
		{
			string folder = Path.Combine(root, name);
			Directory.CreateDirectory(folder);
			for (int i = 0; i < frames.Length; i++)
				frames[i].Save(Path.Combine(folder, "frame" + i.ToString("00") + ".png"), ImageFormat.Png);
			return folder;
		}

		public static string SampleCamera
		{
			get { return Path.Combine(RepoRoot, "stubs", "cameras", "sample"); }
		}

		private static string RepoRoot
		{
			get
			{
				string dir = Path.GetDirectoryName(typeof(RunningProgram).Assembly.Location);
				while (!File.Exists(Path.Combine(dir, "CameraMouse.csproj")))
					dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
				return dir;
			}
		}

		public Control Find(string name)
		{
			return Ui(delegate { return Form.Controls.Find(name, true)[0]; });
		}

		/// <summary>Clicks, with the X pointer, at this point of the video as shown.</summary>
		public void ClickVideo(int x, int y)
		{
			Control video = Find("videoDisplay");
			Point p = Ui(delegate { return video.PointToScreen(new Point(x, y)); });
			XUser.Click(p.X, p.Y);
		}

		public void Dispose()
		{
			// The program's threads call into the window: let the start-up one finish before it closes.
			WaitFor(() => Form.ThreadStopped("TrackingInitialization"), 10000);
			ManualResetEvent closed = new ManualResetEvent(false);
			Form.FormClosed += delegate { closed.Set(); };
			if (!Form.IsDisposed)
				Form.Invoke(new MethodInvoker(Form.Close));
			Assert.True(closed.WaitOne(20000), "the main window did not close");
		}
	}
}

namespace CameraMouse.Tests
{
	/// <summary>The user at the X display: keys and pointer through XTest.</summary>
	internal static class XUser
	{
		public const int Control = 0xffe3;
		public const int F9 = 0xffc6;
		private static IntPtr s_display = XOpenDisplay(IntPtr.Zero);

		[DllImport("libX11.so.6")]
		private static extern IntPtr XOpenDisplay(IntPtr name);
		[DllImport("libX11.so.6")]
		private static extern byte XKeysymToKeycode(IntPtr display, IntPtr keysym);
		[DllImport("libX11.so.6")]
		private static extern int XFlush(IntPtr display);
		[DllImport("libXtst.so.6")]
		private static extern int XTestFakeKeyEvent(IntPtr display, uint keycode, bool press, IntPtr delay);
		[DllImport("libXtst.so.6")]
		private static extern int XTestFakeMotionEvent(IntPtr display, int screen, int x, int y, IntPtr delay);
		[DllImport("libXtst.so.6")]
		private static extern int XTestFakeButtonEvent(IntPtr display, uint button, bool press, IntPtr delay);

		public static void Press(int keysym)
		{
			uint code = XKeysymToKeycode(s_display, new IntPtr(keysym));
			XTestFakeKeyEvent(s_display, code, true, IntPtr.Zero);
			XFlush(s_display);
			Thread.Sleep(400);
			XTestFakeKeyEvent(s_display, code, false, IntPtr.Zero);
			XFlush(s_display);
			Thread.Sleep(400);
		}

		public static void Move(int x, int y)
		{
			XTestFakeMotionEvent(s_display, -1, x, y, IntPtr.Zero);
			XFlush(s_display);
		}

		public static void Click(int x, int y)
		{
			Move(x, y);
			Thread.Sleep(200);
			XTestFakeButtonEvent(s_display, 1, true, IntPtr.Zero);
			XTestFakeButtonEvent(s_display, 1, false, IntPtr.Zero);
			XFlush(s_display);
		}
	}
}
