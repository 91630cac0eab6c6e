using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using CameraMouse.UserInterface;
using CameraMouse.VideoCapture;
using DirectShowLib;
using Xunit;

namespace CameraMouse.Tests
{
	public class CameraTests
	{
		[Fact]
		public void Cameras_AreTheFolders_AndAnUnpluggedOneIsGone()
		{
			if (Isolated.InParent(this))
				return;
			string root = RunningProgram.Cameras("desk", "laptop");
			Environment.SetEnvironmentVariable("DSHOW_CAMERAS", root);
			Assert.Equal(new[] { "desk", "laptop" }, CameraSource.GetSources().ConvertAll(d => d.Name).ToArray());
			Assert.Equal(Path.Combine(root, "laptop"), CameraSource.GetSources()[1].Moniker);
			Directory.Delete(Path.Combine(root, "laptop"), true);
			Assert.Equal(new[] { "desk" }, CameraSource.GetSources().ConvertAll(d => d.Name).ToArray());
		}

		[Fact]
		public void Video_IsShownTheRightWayUp_AsAMirror()
		{
			if (Isolated.InParent(this))
				return;
			Bitmap frame = new Bitmap(320, 240);
			using (Graphics g = Graphics.FromImage(frame))
			{
				g.FillRectangle(Brushes.Red, 0, 0, 320, 120);
				g.FillRectangle(Brushes.Blue, 0, 120, 320, 120);
				g.FillRectangle(Brushes.Lime, 0, 0, 40, 240);
			}
			string root = RunningProgram.Cameras();
			RunningProgram.AddCamera(root, "webcam", frame);
			using (RunningProgram program = new RunningProgram(root))
			{
				Assert.True(RunningProgram.WaitFor(() => program.FramePixel(160, 10).ToArgb() == Color.Red.ToArgb(), 5000));
				Assert.Equal(Color.Blue.ToArgb(), program.FramePixel(160, 230).ToArgb());
				Assert.Equal(Color.Lime.ToArgb(), program.FramePixel(310, 120).ToArgb());
			}
		}

		[Fact]
		public void Video_AFrameIsTakenFromABufferThatHoldsIt_NotFromAShorterOne()
		{
			if (Isolated.InParent(this))
				return;
			string root = RunningProgram.Cameras("webcam");
			Environment.SetEnvironmentVariable("DSHOW_CAMERAS", root);
			VideoSource source = new VideoSource(Path.Combine(root, "webcam"));
			try
			{
				source.Open("");
			}
			catch (ArgumentException)	// Mono: Marshal.ReleaseComObject of the stand-in's objects
			{
			}
			Directory.Delete(root, true);	// the graph delivers no more frames of its own
			int size = source.FrameSize.Width * source.FrameSize.Height * 3;
			Assert.Equal(320 * 240 * 3, size);
			IntPtr frame = Marshal.AllocHGlobal(size);
			Deliver(source, 0x5A, size + 960);	// longer than a frame
			Assert.True(source.GetFrame(frame));
			Assert.Equal(0x5A, Marshal.ReadByte(frame, size - 1));
			Deliver(source, 0x11, size - 960);
			Assert.True(source.GetFrame(frame));
			Assert.Equal(0x5A, Marshal.ReadByte(frame, 0));
		}

		private static void Deliver(VideoSource source, byte value, int length)
		{
			byte[] buffer = new byte[length];
			for (int i = 0; i < length; i++)
				buffer[i] = value;
			GCHandle pinned = GCHandle.Alloc(buffer, GCHandleType.Pinned);
			((ISampleGrabberCB)source).BufferCB(0, pinned.AddrOfPinnedObject(), length);
			pinned.Free();
		}

		[Fact]
		public void SeveralCamerasNoneConfigured_TheSelectorsChoiceIsUsed()
		{
			if (Isolated.InParent(this))
				return;
			string root = RunningProgram.Cameras("desk", "laptop");
			File.Delete(RunningProgram.ConfigFile);
			Thread answer = new Thread(delegate ()
			{
				RunningProgram.WaitFor(() => RunningProgram.OnUiThread(delegate
				{
					CameraSelector selector = FindOpen<CameraSelector>();
					if (selector == null)
						return false;
					foreach (Control c in selector.Controls)
					{
						if (c is ListBox)
							((ListBox)c).SelectedIndex = 1;
					}
					foreach (Control c in selector.Controls)
					{
						if (c.Text == "OK")
							((Button)c).PerformClick();
					}
					return true;
				}), 20000);
			});
			answer.Start();
			using (RunningProgram program = new RunningProgram(root))
			{
				Assert.Equal(Path.Combine(root, "laptop"), program.Form.CurrentConfig.ImageSource);
				Assert.Equal("laptop", program.Form.Camera.GetDisplayName());
			}
		}

		internal static T FindOpen<T>() where T : Form
		{
			foreach (Form f in Application.OpenForms)
			{
				if (f is T)
					return (T)f;
			}
			return null;
		}
	}
}
