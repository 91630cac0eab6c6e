using System;
using CameraMouse.UserInterface;
using OpenCV;

namespace CameraMouse
{
	/// <summary>
	/// Follows a feature of the face from frame to frame: the gray patch around the point the user
	/// clicked is looked for near its last place in each new frame by normalized correlation.
	/// </summary>
	public class FeatureTracker
	{
		/// <summary>
		/// The reference patch is 2 * 10 + 1 = 21 pixels square.
		/// </summary>
		private const int PATCH_HALF_SIZE = 10;
		/// <summary>
		/// The search area starts 16 pixels above and left of the patch corner and is 32 pixels
		/// square.
		/// </summary>
		private const int SEARCH_RADIUS = 16;
		/// <summary>
		/// A normalized correlation below 0.6 counts as losing the feature.
		/// </summary>
		private const double MIN_MATCH_SCORE = 0.6;

		private MainForm m_form;
		private bool m_track;
		private bool m_hasTarget;
		private bool m_newTarget;
		private CvPoint2D32f m_position;
		private CvImageWrapper m_patch;

		public FeatureTracker(MainForm form)
		{
			m_form = form;
		}

		public bool Track
		{
			get
			{
				bool retval = false;
				lock (this)
				{
					retval = m_track;
				}
				return retval;
			}
			set
			{
				lock (this)
				{
					m_track = value;
				}
			}
		}

		/// <summary>
		/// True while a feature is being followed.
		/// </summary>
		public bool IsTracking
		{
			get
			{
				bool retval = false;
				lock (this)
				{
					retval = m_track && m_hasTarget;
				}
				return retval;
			}
		}

		/// <summary>
		/// The feature's place in camera image coordinates.
		/// </summary>
		public CvPoint2D32f Position
		{
			get
			{
				CvPoint2D32f retval;
				lock (this)
				{
					retval = m_position;
				}
				return retval;
			}
		}

		/// <summary>
		/// The feature at this point of the camera image is taken from the next frame.
		/// </summary>
		public void SetTarget(CvPoint2D32f p)
		{
			lock (this)
			{
				m_position = p;
				m_hasTarget = true;
				m_newTarget = true;
			}
		}

		/// <summary>
		/// Finds the feature in a 24-bit frame.
		/// </summary>
		/// <returns>false when the feature has just been lost, true otherwise.</returns>
		public bool ProcessFrame(IntPtr scan0, int width, int height)
		{
			// Snapshots are taken under the lock and the image work runs outside it, so readers of
			// Position and IsTracking are not held up by a frame.
			CvPoint2D32f position;
			bool newTarget;
			lock (this)
			{
				if (!m_track || !m_hasTarget)
					return true;
				position = m_position;
				newTarget = m_newTarget;
				m_newTarget = false;
			}
			CvImageWrapper frame = new CvImageWrapper(scan0, width, height);
			CvImageWrapper gray = new CvImageWrapper(new CvSize(width, height), m_form.CurrentConfig.ImageDepth, m_form.CurrentConfig.ImageChannels);
			frame.CvtColor(gray, ColorConversion.RGB2GRAY);
			int size = 2 * PATCH_HALF_SIZE + 1;
			// The patch corner is clamped inside the frame: in a 320-wide frame x = 5 gives left
			// 0, and x = 315 gives min(305, 299) = 299.
			int left = Math.Min(Math.Max((int)Math.Round(position.x) - PATCH_HALF_SIZE, 0), width - size);
			int top = Math.Min(Math.Max((int)Math.Round(position.y) - PATCH_HALF_SIZE, 0), height - size);
			// The frame after SetTarget only captures the reference patch; motion is measured from
			// the next one.
			if (newTarget)
			{
				CvImageWrapper patch = gray.GetSubRect(new CvRect(left, top, size, size));
				lock (this)
				{
					m_patch = patch;
				}
				return true;
			}
			CvImageWrapper target;
			lock (this)
			{
				target = m_patch;
			}
			if (target == null)
				return true;
			CvPoint best;
			double score = gray.MatchTemplate(target, new CvRect(left - SEARCH_RADIUS, top - SEARCH_RADIUS, 2 * SEARCH_RADIUS, 2 * SEARCH_RADIUS), out best);
			lock (this)
			{
				// Matching ran outside the lock, so a newer target set meanwhile must not be moved
				// by this result.
				if (m_newTarget || !m_hasTarget)
					return true;	// the user picked another feature meanwhile
				// Loss clears all state, so tracking resumes only after a new SetTarget. False is
				// returned only on this transition.
				if (score < MIN_MATCH_SCORE)
				{
					m_track = false;
					m_hasTarget = false;
					m_patch = null;
					return false;
				}
				// best is the match's top-left in frame coordinates and left is the old one, so
				// the point moves by their difference: left 100 and best.x 104 move x by +4.
				m_position = new CvPoint2D32f(m_position.x + best.x - left, m_position.y + best.y - top);
			}
			return true;
		}

		public void StopAndCleanup()
		{
			lock (this)
			{
				m_track = false;
				m_hasTarget = false;
				m_newTarget = false;
				m_patch = null;
			}
		}
	}
}
