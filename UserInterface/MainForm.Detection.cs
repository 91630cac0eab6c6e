using OpenCV;

namespace CameraMouse.UserInterface
{
	public partial class MainForm
	{
		/// <summary>
		/// Number of non-zero pixels of an image: zero while the camera sends only black frames.
		/// </summary>
		private static long CountNonZeroPixels(CvImageWrapper image)
		{
			// The detection threads use this to wait until the camera delivers something other
			// than black frames.
			return image.CountNonZero();
		}
	}
}
