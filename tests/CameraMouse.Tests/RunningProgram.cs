using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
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
		private Thread m_ui;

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
			m_ui = new Thread(delegate ()
			{
				try
				{
					Form = new MainForm();
				}
				catch (Exception e)
				{
					failure = e;
					shown.Set();
					return;
				}
				Form.Shown += delegate { shown.Set(); };
				Application.Run(Form);
			});
			m_ui.SetApartmentState(ApartmentState.STA);
			m_ui.Start();
			Assert.True(shown.WaitOne(30000), "the main window did not open");
			Assert.Null(failure);
		}

		public static string ConfigFile
		{
			get { return new CameraMouseConfig().FileName; }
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
				return Form._currentFrame == null ? Color.Empty : Form._currentFrame.GetPixel(x, y);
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

		public void Dispose()
		{
			if (!Form.IsDisposed)
				Form.Invoke(new MethodInvoker(Form.Close));
			Assert.True(m_ui.Join(20000), "the main window did not close");
		}
	}
}
