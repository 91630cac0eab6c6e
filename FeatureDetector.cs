using System;
using System.IO;
using OpenCV;

namespace CameraMouse
{
	/// <summary>
	/// Finds an eye in the camera image with OpenCV's Haar cascade for eyes (haarcascade_eye.xml beside the program).
	/// </summary>
	public class FeatureDetector
	{
		private const string EYE_CASCADE_FILE = "haarcascade_eye.xml";
		private CvHaarClassifierCascade m_eyeCascade;

		public FeatureDetector()
		{
			try
			{
				// A missing or unreadable cascade file is swallowed and leaves m_eyeCascade null;
				// DetectEye then always returns false.
				m_eyeCascade = CvHaarClassifierCascade.Load(Path.Combine(Path.GetDirectoryName(typeof(FeatureDetector).Assembly.Location), EYE_CASCADE_FILE));
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Looks for an eye in a 24-bit frame.
		/// </summary>
		/// <param name="pos">the top-left corner of the largest eye found, in camera image coordinates.</param>
		/// <returns>true if an eye was found.</returns>
		public bool DetectEye(CvImageWrapper frame, ref CvPoint2D32f pos)
		{
			if (m_eyeCascade == null)
				return false;
			CvImageWrapper gray = new CvImageWrapper(new CvSize(frame.Width, frame.Height), 8, 1);
			frame.CvtColor(gray, ColorConversion.RGB2GRAY);
			// Runs on a gray copy. Each pass grows the window by 10%, a hit needs 3 overlapping
			// detections, and boxes under 20x20 pixels are skipped.
			CvRect[] eyes = m_eyeCascade.DetectObjects(gray, 1.1, 3, new CvSize(20, 20));
			if (eyes.Length == 0)
				return false;
			// The widest box wins; on equal width the earlier one is kept.
			CvRect eye = eyes[0];
			foreach (CvRect r in eyes)
			{
				if (r.width > eye.width)
					eye = r;
			}
			pos = new CvPoint2D32f(eye.x, eye.y);
			return true;
		}
	}
}
