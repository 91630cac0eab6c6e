using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using OpenCV;
using Xunit;

namespace CameraMouse.Tests
{
	public class EyeDetectionTests
	{
		private static CvImageWrapper Frame(Bitmap image)
		{
			Bitmap frame = image.Clone(new Rectangle(0, 0, image.Width, image.Height), PixelFormat.Format24bppRgb);
			BitmapData data = frame.LockBits(new Rectangle(0, 0, frame.Width, frame.Height), ImageLockMode.ReadOnly, frame.PixelFormat);
			CvImageWrapper wrapper = new CvImageWrapper(data.Scan0, frame.Width, frame.Height);
			frame.UnlockBits(data);
			return wrapper;
		}

		[Fact]
		public void DetectEye_GivesThePointThatTheClickLandsOnAnEyeFrom_NoneOnABlankFrame()
		{
			FeatureDetector detector = new FeatureDetector();
			CvPoint2D32f pos = new CvPoint2D32f();
			Assert.True(detector.DetectEye(Frame(new Bitmap(Path.Combine(RunningProgram.SampleCamera, "frame00.png"))), ref pos));
			// The face's eyes in that frame (left and right), as the caller clicks: 12 pixels in.
			Rectangle[] eyes = { new Rectangle(116, 76, 26, 24), new Rectangle(161, 80, 26, 24) };
			Point click = new Point((int)(pos.x + 12), (int)(pos.y + 12));
			Assert.True(eyes[0].Contains(click) || eyes[1].Contains(click), "click at " + click);
			Assert.False(detector.DetectEye(Frame(new Bitmap(320, 240)), ref pos));
		}

		[Fact]
		public void EyeDetectionStartMode_FindsAnEyeAndTracksIt()
		{
			if (Isolated.InParent(this))
				return;
			CameraMouseConfig.TrackingMode = CameraMouseConfig.TrackingType.EyeDetect;
			string root = RunningProgram.Cameras();
			Directory.Delete(root);
			Directory.CreateDirectory(root);
			File.Copy(Path.Combine(RunningProgram.SampleCamera, "frame00.png"), Path.Combine(RunningProgram.AddCamera(root, "webcam"), "frame00.png"));
			using (RunningProgram program = new RunningProgram(root))
			{
				Assert.True(RunningProgram.WaitFor(() => program.Form.Tracker.IsTracking, 30000), program.Message);
				// The shown video is a mirror of the frame: the eyes are at 320 - x.
				CvPoint2D32f p = program.Form.Tracker.Position;
				Assert.True(new Rectangle(320 - 188, 76, 72, 30).Contains((int)p.x, (int)p.y), "tracking " + p.x + "," + p.y);
			}
		}
	}
}
