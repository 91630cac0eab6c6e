/*
 * Wraps a VideoSource for one camera chosen by moniker, and lists cameras as Device objects
 * holding a moniker and a display name. Start opens and starts the source. GrabFrame copies a
 * frame into the caller's buffer and, when autoRestart was set, restarts the source after a failed
 * grab.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace CameraMouse.VideoCapture
{
	/// <summary>
	/// A camera, by its moniker (the device path), over VideoSource.
	/// </summary>
	public sealed class CameraSource : IDisposable
	{
		private VideoSource m_source;
		private string m_name;
		private bool m_autoRestart;

		public CameraSource(string moniker)
		{
			m_name = moniker;
			// If no listed device has this moniker, the moniker itself stays as the display name.
			foreach (Device device in GetSources())
			{
				if (string.Equals(device.Moniker, moniker))
					m_name = device.Name;
			}
			m_source = new VideoSource(moniker);
		}

		public static List<Device> GetSources()
		{
			List<Device> devices = new List<Device>();
			foreach (VideoSource.CameraInfo camera in VideoSource.GetCameras())
				devices.Add(new Device(camera.DevicePath, camera.Name));
			return devices;
		}

		public Size FrameSize
		{
			get { return m_source.FrameSize; }
		}

		public string GetDisplayName()
		{
			return m_name;
		}

		/// <param name="autoRestart">restart the camera when a frame can't be had</param>
		public bool Start(bool autoRestart)
		{
			m_autoRestart = autoRestart;
			try
			{
				// Only a false return from Open ends Start here; if Open throws, Start is still
				// attempted.
				if (!m_source.Open(""))
					return false;
			}
			catch (Exception)
			{
			}
			return m_source.Start();
		}

		public bool Stop()
		{
			try
			{
				return m_source.Stop();
			}
			catch (Exception)
			{
			}
			return false;
		}

		public bool GrabFrame(IntPtr destination)
		{
			bool grabbed = m_source.GetFrame(destination);
			if (!grabbed && m_autoRestart)
			{
				// The failed grab still returns false; the restarted source serves later calls.
				Stop();
				m_source.Start();
			}
			return grabbed;
		}

		public void Dispose()
		{
			try
			{
				m_source.Dispose();
			}
			catch (Exception)
			{
			}
		}

		public class Device
		{
			private string m_moniker;
			private string m_name;

			public Device(string moniker, string name)
			{
				m_moniker = moniker;
				m_name = name;
			}

			public string Moniker
			{
				get { return m_moniker; }
			}

			public string Name
			{
				get { return m_name; }
			}

			/// <summary>
			/// ListBox and ComboBox display ToString, so the camera lists show names rather than
			/// monikers.
			/// </summary>
			public override string ToString()
			{
				return m_name;
			}
		}
	}
}
