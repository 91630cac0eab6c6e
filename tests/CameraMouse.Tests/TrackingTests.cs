using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;
using System.Windows.Forms;
using CameraMouse.UserInterface;
using OpenCV;
using Xunit;

namespace CameraMouse.Tests
{
	public class TrackingTests
	{
		/// <summary>A textured 24-bit frame, shifted by (dx, dy); blank when texture is false.</summary>
		private static Bitmap Frame(int dx, int dy, bool texture)
		{
			Bitmap frame = new Bitmap(320, 240, PixelFormat.Format24bppRgb);
			for (int y = 0; y < 240; y++)
				for (int x = 0; x < 320; x++)
				{
					// Pixel values depend only on x - dx and y - dy, so the pattern moves by (dx,
					// dy): what sits at (x, y) in Frame(0, 0, true) sits at (x + 3, y - 2) in
					// Frame(3, -2, true).
					int v = texture ? (((x - dx) * 7919 + (y - dy) * 104729) ^ ((x - dx) * (y - dy))) & 255 : 0;
					frame.SetPixel(x, y, Color.FromArgb(v, v, v));
				}
			return frame;
		}

		private static bool Process(FeatureTracker tracker, Bitmap frame)
		{
			// Rows are 320 × 3 = 960 bytes, already a multiple of 4, so rows lie back to back from
			// Scan0.
			BitmapData data = frame.LockBits(new Rectangle(0, 0, 320, 240), ImageLockMode.ReadOnly, frame.PixelFormat);
			try
			{
				return tracker.ProcessFrame(data.Scan0, 320, 240);
			}
			finally
			{
				frame.UnlockBits(data);
			}
		}

		[Fact]
		public void Tracker_FollowsTheFeature_AndReportsItsLossOnce()
		{
			if (Isolated.InParent(this))
				return;
			using (RunningProgram program = new RunningProgram(RunningProgram.Cameras()))
			{
				FeatureTracker tracker = new FeatureTracker(program.Form);
				tracker.SetTarget(new CvPoint2D32f(160, 120));
				tracker.Track = true;
				Assert.True(Process(tracker, Frame(0, 0, true)));
				for (int i = 1; i <= 5; i++)
					Assert.True(Process(tracker, Frame(3 * i, -2 * i, true)));
				Assert.True(tracker.IsTracking);
				// The last shift is i = 5, so (15, -10): 160 + 15 = 175 and 120 - 10 = 110.
				Assert.Equal(175f, tracker.Position.x);
				Assert.Equal(110f, tracker.Position.y);
				// The first blank frame reports the loss and the second returns true, so loss is
				// reported once.
				Assert.False(Process(tracker, Frame(0, 0, false)));
				Assert.False(tracker.IsTracking);
				Assert.True(Process(tracker, Frame(0, 0, false)));
			}
		}

		[Fact]
		public void PointerMapping_GainSmoothingAndMargins()
		{
			if (Isolated.InParent(this))
				return;
			string root = RunningProgram.Cameras("webcam");
			using (RunningProgram program = new RunningProgram(root))
			{
				MainForm form = program.Form;
				CameraMouseConfig config = form.CurrentConfig;
				config.HorizontalGain = 1f;
				config.VerticalGain = 1f;
				config.Smoothing = 1f;
				Rectangle desk = form.CurrentDeskTop;
				float cx = desk.X + desk.Width / 2f;
				float cy = desk.Y + desk.Height / 2f;
				// Desktop pixels per video pixel, with the video 320 wide.
				float ratio = desk.Width / 320f;
				CvPoint2D32f feature = new CvPoint2D32f(100, 80);
				form.ResetOffset(feature, MainForm.ResetOffsetType.CursorAtCenterOfMonitor);
				CvPoint2D32f target = form.ComputeCursorTarget(feature, new CvPoint2D32f());
				Assert.Equal(cx, target.x, 2);
				Assert.Equal(cy, target.y, 2);
				// gain
				config.HorizontalGain = 2f;
				target = form.ComputeCursorTarget(new CvPoint2D32f(110, 80), new CvPoint2D32f());
				// 10 video pixels to the right at gain 2 give 20 × ratio.
				Assert.Equal(cx + 20 * ratio, target.x, 2);
				// smoothing: half way from the last target
				config.Smoothing = 0.5f;
				target = form.ComputeCursorTarget(new CvPoint2D32f(110, 80), new CvPoint2D32f(cx, cy));
				Assert.Equal(cx + 10 * ratio, target.x, 2);
				// margins: held at the edge, and the offset gives way by a pixel
				config.Smoothing = 1f;
				config.RightMargin = 0.25f;
				target = form.ComputeCursorTarget(new CvPoint2D32f(300, 80), new CvPoint2D32f());
				Assert.Equal(0.75f * desk.Width, target.x, 2);
				target = form.ComputeCursorTarget(feature, new CvPoint2D32f());
				// With gain 2, a one-pixel shift of the offset moves the feature's own place by 2
				// × ratio.
				Assert.Equal(cx - 2 * ratio, target.x, 2);
				// a desktop that starts left of and above the primary monitor: margins from its own edges
				form.CurrentDeskTop = new Rectangle(-1024, -100, 2048, 868);
				// Ratios follow the new desktop width, and the offset is reset against it.
				form.ComputeVideoRatios();
				form.ResetOffset(feature, MainForm.ResetOffsetType.CursorAtCenterOfMonitor);
				config.BottomMargin = 0.25f;
				target = form.ComputeCursorTarget(new CvPoint2D32f(300, 230), new CvPoint2D32f());
				// Right edge held at -1024 + 1536 = 512, bottom at -100 + 651 = 551.
				Assert.Equal(-1024 + 0.75f * 2048, target.x, 2);
				Assert.Equal(-100 + 0.75f * 868, target.y, 2);
			}
		}

		[Fact]
		public void Run54321_WithoutVideoSignal_GivesUp_LeavingTheButtonAndFeatureClicksFree()
		{
			if (Isolated.InParent(this))
				return;
			string root = RunningProgram.Cameras();
			// This camera gives only blank frames, so the routine sees no video signal.
			RunningProgram.AddCamera(root, "covered", Frame(0, 0, false));
			using (RunningProgram program = new RunningProgram(root))
			{
				Button run = (Button)program.Find("_run_54321_routine_button");
				program.Ui(delegate { run.PerformClick(); return true; });
				// The button is disabled while the routine runs and enabled again once its thread
				// stops.
				Assert.False(program.Ui(() => run.Enabled));
				Assert.True(RunningProgram.WaitFor(() => program.Form.ThreadStopped("CenterDetect"), 30000));
				Assert.Equal("Video stream problem", program.Message);
				Assert.True(program.Ui(() => run.Enabled));
				Assert.False(program.Form.BlockMouseClicks);
			}
		}

		[Fact]
		public void ControlByKeys_PointerFollows_DwellClicks_NotOverTheMainWindow()
		{
			if (Isolated.InParent(this))
				return;
			string root = RunningProgram.Cameras("webcam");
			using (RunningProgram program = new RunningProgram(root))
			{
				Control label = program.Find("control_lbl");
				Func<string> control = () => program.Ui(() => label.Text);
				Assert.True(RunningProgram.WaitFor(() => program.FramePixel(160, 120).ToArgb() != Color.Black.ToArgb(), 5000));
				Size shown = program.Find("videoDisplay").Size;
				program.ClickVideo(shown.Width / 2, shown.Height / 3);
				Assert.True(RunningProgram.WaitFor(() => program.Form.Tracker.IsTracking, 5000), "not tracking");

				// Ctrl starts control: the pointer goes to the centre of the desktop, the feature's place.
				Form target = null;
				int clicks = 0;
				program.Ui(delegate
				{
					target = new Form();
					target.FormBorderStyle = FormBorderStyle.None;
					target.StartPosition = FormStartPosition.Manual;
					Rectangle desk = program.Form.CurrentDeskTop;
					// A 200×200 window centred on the desktop catches the pointer sent there and
					// counts dwell clicks.
					target.Bounds = new Rectangle(desk.X + desk.Width / 2 - 100, desk.Y + desk.Height / 2 - 100, 200, 200);
					target.MouseDown += delegate { Interlocked.Increment(ref clicks); };
					target.Show();
					return true;
				});
				XUser.Press(XUser.Control);
				Assert.Equal("Control: Camera Mouse", control());
				Assert.True(RunningProgram.WaitFor(() => target.Bounds.Contains(Cursor.Position), 3000), "pointer at " + Cursor.Position + ", not in " + target.Bounds);
				Assert.True(RunningProgram.WaitFor(() => clicks > 0, 5000), "no dwell click " + Cursor.Position + " over main " + program.Form.MouseOverMainForm + " control " + program.Form.ControlCursor + " " + program.Form.CurrentConfig.DwellTime + " " + program.Form.CurrentConfig.ClickingEnabled);

				// Ctrl stops control, the start/stop key (F9) starts and stops it.
				XUser.Press(XUser.Control);
				Assert.Equal("Control: Mouse", control());
				XUser.Press(XUser.F9);
				Assert.Equal("Control: Camera Mouse", control());
				XUser.Press(XUser.F9);
				Assert.Equal("Control: Mouse", control());

				// No dwell click over the main window.
				int formClicks = 0;
				program.Ui(delegate
				{
					// The main window takes the target's place and the target closes, so the held
					// pointer is over the main window.
					program.Form.Location = new Point(target.Left, target.Top);
					program.Form.MouseDown += delegate { Interlocked.Increment(ref formClicks); };
					program.Form.Controls.Find("videoDisplay", true)[0].MouseDown += delegate { Interlocked.Increment(ref formClicks); };
					target.Close();
					return true;
				});
				clicks = 0;
				XUser.Move(target.Left + 100, target.Top + 100);
				XUser.Press(XUser.Control);
				Assert.True(RunningProgram.WaitFor(() => program.Form.MouseOverMainForm, 3000), "pointer not over the main window");
				// No click may reach the main window, its video or the target during the wait.
				Thread.Sleep(3000);
				Assert.Equal(0, formClicks + clicks);
			}
		}
	}
}
