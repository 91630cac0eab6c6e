/*
 * Holds the user's Camera Mouse settings and moves them to and from an XML file, by default
 * CameraMouse.xml in a "Camera Mouse" folder under the roaming application-data folder. The
 * constructor fills every property through SetDefaults. Save writes the public instance properties
 * with XmlSerializer. Load reads a second instance from the file and copies its writable
 * properties onto this one. The static TrackingMode is shared by all instances and, being static,
 * is neither written by Save nor read by Load.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;

namespace CameraMouse
{
	/// <summary>
	/// The user's settings, kept as a plain XML file.
	/// </summary>
	public class CameraMouseConfig
	{
		public enum AutoCenter
		{
			None,
			ClickOnFeature
		}

		public enum TrackingType
		{
			ManualClick,
			EyeDetect,
			CenterPoint
		}

		/// <summary>
		/// How tracking starts once the video is there.
		/// </summary>
		public static TrackingType TrackingMode = TrackingType.ManualClick;

		private string m_fileName = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Camera Mouse"), "CameraMouse.xml");

		public CameraMouseConfig()
		{
			// XmlSerializer builds the object it returns through this constructor and then sets
			// only the elements found in the file, so a file that lacks a setting still loads with
			// that setting at its default.
			SetDefaults();
		}

		/// <summary>
		/// Kept out of the XML so that a loaded file carries no path; Load skips it as well, so
		/// this instance keeps saving where it was pointed.
		/// </summary>
		[XmlIgnore]
		public string FileName
		{
			get { return m_fileName; }
			set { m_fileName = value; }
		}

		public bool AutoCameraRestart { get; set; }
		public AutoCenter AutoCenterMode { get; set; }
		public bool AutoStart { get; set; }
		public int AutoStartSeconds { get; set; }
		public float BottomMargin { get; set; }
		public float LeftMargin { get; set; }
		public float RightMargin { get; set; }
		public float TopMargin { get; set; }
		public bool CenterSelectEnabled { get; set; }
		public bool ClickOverMainForm { get; set; }
		public float ClickRecoveryTime { get; set; }
		public bool ClickingEnabled { get; set; }
		/// <summary>Fraction of the desktop width.</summary>
		public float DwellRadius { get; set; }
		/// <summary>Seconds.</summary>
		public float DwellTime { get; set; }
		public bool ExtraDwellEnabled { get; set; }
		public float ExtraDwellTime { get; set; }
		public bool FlipImage { get; set; }
		public float HorizontalGain { get; set; }
		public float VerticalGain { get; set; }
		public float Smoothing { get; set; }
		public int ImageDepth { get; set; }
		public int ImageChannels { get; set; }
		public string ImageSource { get; set; }
		public string VideoSourceName { get; set; }
		public bool MouseButtonsSwapped { get; set; }
		public bool PeriodicRecenter { get; set; }
		public int RecenterIntervalMinutes { get; set; }
		public bool RecenterOnTrackingLoss { get; set; }
		public bool PlayClickSound { get; set; }
		public bool PlayControlSound { get; set; }
		public string Run54321Key { get; set; }
		public bool Run54321KeyEnabled { get; set; }
		public bool Show54321Button { get; set; }
		public bool ShowCenterTarget { get; set; }
		public bool ShowDoubleClickButton { get; set; }
		public string StartKey { get; set; }
		public string StopKey { get; set; }
		public bool StartWithCtrl { get; set; }
		public bool StartWithKey { get; set; }
		public bool StopWithCtrl { get; set; }
		public bool StopWithKey { get; set; }
		public bool StopOnMouseMove { get; set; }
		public bool UseAllMonitors { get; set; }

		public void SetDefaults()
		{
			AutoCameraRestart = true;
			AutoCenterMode = AutoCenter.ClickOnFeature;
			AutoStart = false;
			AutoStartSeconds = 5;
			BottomMargin = 0f;
			LeftMargin = 0f;
			RightMargin = 0f;
			TopMargin = 0f;
			CenterSelectEnabled = false;
			ClickOverMainForm = false;
			ClickRecoveryTime = 1f;
			ClickingEnabled = true;
			// By the summary above, 0.02 of a 1920-pixel-wide desktop is a radius of about 38
			// pixels.
			DwellRadius = 0.02f;
			DwellTime = 1f;
			ExtraDwellEnabled = false;
			ExtraDwellTime = 1f;
			FlipImage = false;
			HorizontalGain = 2f;
			VerticalGain = 2f;
			Smoothing = 0.5f;
			ImageDepth = 8;
			ImageChannels = 1;
			ImageSource = "";
			VideoSourceName = "";
			MouseButtonsSwapped = false;
			PeriodicRecenter = false;
			RecenterIntervalMinutes = 10;
			RecenterOnTrackingLoss = false;
			PlayClickSound = true;
			PlayControlSound = true;
			Run54321Key = "F10";
			Run54321KeyEnabled = false;
			Show54321Button = true;
			ShowCenterTarget = false;
			ShowDoubleClickButton = false;
			StartKey = "F9";
			StopKey = "F9";
			StartWithCtrl = true;
			StartWithKey = true;
			StopWithCtrl = true;
			StopWithKey = true;
			StopOnMouseMove = true;
			UseAllMonitors = false;
		}

		public void Save()
		{
			// Any exception, such as a missing permission or a locked file, is caught and dropped,
			// so callers get no sign of whether the file was written.
			try
			{
				// GetFullPath comes first because a bare file name has an empty directory part,
				// which CreateDirectory rejects; the full path puts it in the current directory
				// instead. CreateDirectory does nothing when the folder exists.
				Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FileName)));
				using (StreamWriter writer = new StreamWriter(FileName))
				{
					new XmlSerializer(typeof(CameraMouseConfig)).Serialize(writer, this);
				}
			}
			catch (Exception)
			{
			}
		}

		/// <returns>false if the file is missing or unreadable; nothing is changed then.</returns>
		public bool Load()
		{
			CameraMouseConfig loaded;
			try
			{
				using (StreamReader reader = new StreamReader(FileName))
				{
					// Deserializing into a separate instance means a file that fails part-way
					// leaves this object's values untouched.
					loaded = (CameraMouseConfig)new XmlSerializer(typeof(CameraMouseConfig)).Deserialize(reader);
				}
			}
			catch (Exception)
			{
				return false;
			}
			// Every public writable property of the loaded copy is copied except FileName, so the
			// path this instance reads and saves is kept.
			foreach (PropertyInfo property in GetType().GetProperties())
			{
				if (property.CanWrite && property.Name != "FileName")
					property.SetValue(this, property.GetValue(loaded, null), null);
			}
			return true;
		}
	}
}
