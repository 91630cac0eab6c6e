// Stand-in for DirectShowLib (the .NET DirectShow interop library), which no registry here serves.
// It has only the members that VideoSource (VideoCapture/VideoSource.cs) calls and builds a working capture
// graph over folders: each sub-folder of the folder named by the environment variable DSHOW_CAMERAS
// is a video input device (Name = folder name, DevicePath = full path); its frames are the image files
// in it, in name order, looped, offered as one RGB24 VideoInfo format of the first image's size at
// 30 fps. After IMediaControl.Run the graph hands each frame to the sample grabber's callback as a
// DirectShow RGB24 buffer (bottom-up rows, B G R) from a background thread. A removed folder is an
// unplugged camera: it is no longer listed and gives no more frames.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace DirectShowLib
{
	public static class FilterCategory
	{
		public static readonly Guid VideoInputDevice = new Guid("6a1d6c52-0d9a-4c2e-9b1f-3b8f6f6b1a01");
	}

	public static class MediaType
	{
		public static readonly Guid Video = new Guid("6a1d6c52-0d9a-4c2e-9b1f-3b8f6f6b1a02");
	}

	public static class MediaSubType
	{
		public static readonly Guid RGB24 = new Guid("6a1d6c52-0d9a-4c2e-9b1f-3b8f6f6b1a03");
	}

	public static class FormatType
	{
		public static readonly Guid VideoInfo = new Guid("6a1d6c52-0d9a-4c2e-9b1f-3b8f6f6b1a04");
	}

	public static class PinCategory
	{
		public static readonly Guid Capture = new Guid("6a1d6c52-0d9a-4c2e-9b1f-3b8f6f6b1a05");
	}

	public static class FindDirection
	{
		public static readonly Guid DownstreamOnly = new Guid("6a1d6c52-0d9a-4c2e-9b1f-3b8f6f6b1a06");
	}

	public enum VfwCompressDialogs
	{
		Config = 1,
	}

	public class AMMediaType
	{
		public Guid majorType;
		public Guid subType;
		public Guid formatType;
		public IntPtr formatPtr = IntPtr.Zero;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct BitmapInfoHeader
	{
		public int Width;
		public int Height;
		public short BitCount;
	}

	[StructLayout(LayoutKind.Sequential)]
	public class VideoInfoHeader
	{
		public long AvgTimePerFrame;
		public BitmapInfoHeader BmiHeader;
	}

	[StructLayout(LayoutKind.Sequential)]
	public class VideoStreamConfigCaps
	{
		public long MinFrameInterval;
		public long MaxFrameInterval;
	}

	public struct FilterInfo
	{
		public string achName;
		public object pGraph;
	}

	public struct DsCAUUID
	{
		public int cElems;
		public IntPtr pElems;
	}

	public interface IBaseFilter
	{
		int QueryFilterInfo(out FilterInfo pInfo);
	}

	public interface IPin
	{
	}

	public interface IAMVideoControl
	{
	}

	public interface IMediaSample
	{
	}

	public interface ISpecifyPropertyPages
	{
		int GetPages(out DsCAUUID pPages);
	}

	public interface IAMVfwCompressDialogs
	{
		int ShowDialog(VfwCompressDialogs dialog, IntPtr hwnd);
	}

	public interface IMediaControl
	{
		int Run();
		int Stop();
	}

	public interface IFilterGraph2
	{
		int AddSourceFilterForMoniker(string moniker, object bindContext, string filterName, out IBaseFilter filter);
		int AddFilter(IBaseFilter filter, string name);
		int RemoveFilter(IBaseFilter filter);
	}

	public interface ICaptureGraphBuilder2
	{
		int SetFiltergraph(IFilterGraph2 graph);
		int FindInterface(Guid category, Guid type, IBaseFilter filter, Guid riid, out object found);
		int RenderStream(Guid category, Guid type, object source, IBaseFilter compressor, IBaseFilter renderer);
	}

	public interface ISampleGrabberCB
	{
		int SampleCB(double sampleTime, IMediaSample sample);
		int BufferCB(double sampleTime, IntPtr buffer, int bufferLength);
	}

	public interface ISampleGrabber
	{
		int SetMediaType(AMMediaType mediaType);
		int SetCallback(ISampleGrabberCB callback, int whichMethod);
		int GetConnectedMediaType(AMMediaType mediaType);
	}

	public interface IAMStreamConfig
	{
		int GetNumberOfCapabilities(out int count, out int size);
		int GetStreamCaps(int index, out AMMediaType mediaType, IntPtr streamCaps);
		int SetFormat(AMMediaType mediaType);
		int GetFormat(out AMMediaType mediaType);
	}

	public static class DsError
	{
		public static void ThrowExceptionForHR(int hr)
		{
			if (hr < 0)
				throw new COMException("DirectShow error " + hr.ToString("X8"), hr);
		}
	}

	public static class DsUtils
	{
		public static void FreeAMMediaType(AMMediaType mediaType)
		{
			// The real FreeAMMediaType also releases the type's unkPtr, a field this stub's
			// AMMediaType lacks.
			if (mediaType != null && mediaType.formatPtr != IntPtr.Zero)
			{
				Marshal.FreeCoTaskMem(mediaType.formatPtr);
				mediaType.formatPtr = IntPtr.Zero;
			}
		}
	}

	public static class DsToString
	{
		public static string MediaSubTypeToString(Guid subType)
		{
			return subType == MediaSubType.RGB24 ? "RGB24" : subType.ToString();
		}

		public static string MediaFormatTypeToString(Guid formatType)
		{
			return formatType == FormatType.VideoInfo ? "VideoInfo" : formatType.ToString();
		}
	}

	public class DsDevice
	{
		private string m_path;

		private DsDevice(string path)
		{
			m_path = path;
		}

		public string Name
		{
			get { return Path.GetFileName(m_path); }
		}

		public string DevicePath
		{
			get { return m_path; }
		}

		/// <summary>The moniker that binds to the device: its folder.</summary>
		public string Mon
		{
			// In DirectShowLib, Mon is an IMoniker; here it is a plain string.
			get { return m_path; }
		}

		/// <summary>
		/// DirectShowLib enumerates the devices registered on the system for any category; this
		/// stub lists only folders and gives an empty array for every category other than its
		/// VideoInputDevice value.
		/// </summary>
		public static DsDevice[] GetDevicesOfCat(Guid category)
		{
			List<DsDevice> devices = new List<DsDevice>();
			string root = Environment.GetEnvironmentVariable("DSHOW_CAMERAS");
			if (category == FilterCategory.VideoInputDevice && !string.IsNullOrEmpty(root) && Directory.Exists(root))
			{
				string[] folders = Directory.GetDirectories(root);
				Array.Sort(folders, StringComparer.Ordinal);
				foreach (string folder in folders)
					devices.Add(new DsDevice(Path.GetFullPath(folder)));
			}
			return devices.ToArray();
		}
	}

	/// <summary>
	/// The capture filter of a camera folder: its one format, and its frames as RGB24 buffers.
	/// </summary>
	internal sealed class FolderCaptureFilter : IBaseFilter, IAMStreamConfig
	{
		private const long FRAME_INTERVAL = 333333;	// 100 ns units: 30 fps
		private string m_folder;
		private List<string> m_files = new List<string>();
		private Dictionary<int, byte[]> m_frames = new Dictionary<int, byte[]>();
		private int m_width;
		private int m_height;

		public FolderCaptureFilter(string folder)
		{
			m_folder = folder;
			foreach (string file in Directory.GetFiles(folder))
			{
				string ext = Path.GetExtension(file).ToLowerInvariant();
				if (ext == ".png" || ext == ".bmp" || ext == ".jpg" || ext == ".jpeg" || ext == ".gif")
					m_files.Add(file);
			}
			m_files.Sort(StringComparer.Ordinal);
			if (m_files.Count > 0)
			{
				using (Image first = Image.FromFile(m_files[0]))
				{
					m_width = first.Width;
					m_height = first.Height;
				}
			}
		}

		public int QueryFilterInfo(out FilterInfo pInfo)
		{
			pInfo = new FilterInfo();
			pInfo.achName = Path.GetFileName(m_folder);
			return 0;
		}

		public AMMediaType CreateMediaType()
		{
			VideoInfoHeader header = new VideoInfoHeader();
			header.AvgTimePerFrame = FRAME_INTERVAL;
			header.BmiHeader.Width = m_width;
			header.BmiHeader.Height = m_height;
			header.BmiHeader.BitCount = 24;
			AMMediaType mediaType = new AMMediaType();
			mediaType.majorType = MediaType.Video;
			mediaType.subType = MediaSubType.RGB24;
			mediaType.formatType = FormatType.VideoInfo;
			mediaType.formatPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(VideoInfoHeader)));
			Marshal.StructureToPtr(header, mediaType.formatPtr, false);
			return mediaType;
		}

		public int GetNumberOfCapabilities(out int count, out int size)
		{
			count = m_files.Count > 0 ? 1 : 0;
			size = Marshal.SizeOf(typeof(VideoStreamConfigCaps));
			return 0;
		}

		public int GetStreamCaps(int index, out AMMediaType mediaType, IntPtr streamCaps)
		{
			mediaType = null;
			if (index != 0 || m_files.Count == 0)
				return unchecked((int)0x80070057);	// E_INVALIDARG
			VideoStreamConfigCaps caps = new VideoStreamConfigCaps();
			caps.MinFrameInterval = FRAME_INTERVAL;
			caps.MaxFrameInterval = FRAME_INTERVAL;
			Marshal.StructureToPtr(caps, streamCaps, false);
			mediaType = CreateMediaType();
			return 0;
		}

		public int SetFormat(AMMediaType mediaType)
		{
			return mediaType != null && mediaType.subType == MediaSubType.RGB24 ? 0 : unchecked((int)0x80040200);
		}

		public int GetFormat(out AMMediaType mediaType)
		{
			mediaType = CreateMediaType();
			return 0;
		}

		/// <summary>
		/// Frame n of the loop as a bottom-up B G R buffer; null once the folder is gone.
		/// </summary>
		public byte[] GetFrame(long n)
		{
			if (m_files.Count == 0 || !Directory.Exists(m_folder))
				return null;
			int index = (int)(n % m_files.Count);
			byte[] buffer;
			if (m_frames.TryGetValue(index, out buffer))
				return buffer;
			int rowBytes = m_width * 3;
			buffer = new byte[rowBytes * m_height];
			using (Image image = Image.FromFile(m_files[index]))
			using (Bitmap frame = new Bitmap(m_width, m_height, PixelFormat.Format24bppRgb))
			{
				using (Graphics g = Graphics.FromImage(frame))
					g.DrawImage(image, 0, 0, m_width, m_height);
				BitmapData data = frame.LockBits(new Rectangle(0, 0, m_width, m_height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
				for (int y = 0; y < m_height; y++)
					Marshal.Copy(new IntPtr(data.Scan0.ToInt64() + (long)y * data.Stride), buffer, (m_height - 1 - y) * rowBytes, rowBytes);
				frame.UnlockBits(data);
			}
			m_frames[index] = buffer;
			return buffer;
		}
	}

	public class SampleGrabber : ISampleGrabber, IBaseFilter
	{
		private ISampleGrabberCB m_callback;
		private AMMediaType m_connected;

		/// <summary>
		/// The real sample grabber records the requested type for the later connection; this stub
		/// records nothing and returns an error for anything other than video RGB24.
		/// </summary>
		public int SetMediaType(AMMediaType mediaType)
		{
			return mediaType.majorType == MediaType.Video && mediaType.subType == MediaSubType.RGB24 ? 0 : unchecked((int)0x80040200);
		}

		/// <summary>
		/// whichMethod is ignored here. DirectShowLib's grabber calls SampleCB for 0 and BufferCB
		/// for 1, while this stub always calls BufferCB.
		/// </summary>
		public int SetCallback(ISampleGrabberCB callback, int whichMethod)
		{
			m_callback = callback;
			return 0;
		}

		public int GetConnectedMediaType(AMMediaType mediaType)
		{
			if (m_connected == null)
				return unchecked((int)0x80040209);	// VFW_E_NOT_CONNECTED
			VideoInfoHeader header = (VideoInfoHeader)Marshal.PtrToStructure(m_connected.formatPtr, typeof(VideoInfoHeader));
			mediaType.majorType = m_connected.majorType;
			mediaType.subType = m_connected.subType;
			mediaType.formatType = m_connected.formatType;
			mediaType.formatPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(VideoInfoHeader)));
			Marshal.StructureToPtr(header, mediaType.formatPtr, false);
			return 0;
		}

		public int QueryFilterInfo(out FilterInfo pInfo)
		{
			pInfo = new FilterInfo();
			pInfo.achName = "Sample Grabber";
			return 0;
		}

		internal void Connect(AMMediaType mediaType)
		{
			m_connected = mediaType;
		}

		internal void Deliver(double sampleTime, byte[] buffer)
		{
			ISampleGrabberCB callback = m_callback;
			if (callback == null)
				return;
			GCHandle pinned = GCHandle.Alloc(buffer, GCHandleType.Pinned);
			try
			{
				callback.BufferCB(sampleTime, pinned.AddrOfPinnedObject(), buffer.Length);
			}
			finally
			{
				pinned.Free();
			}
		}
	}

	public class CaptureGraphBuilder2 : ICaptureGraphBuilder2
	{
		private FilterGraph m_graph;

		public int SetFiltergraph(IFilterGraph2 graph)
		{
			m_graph = graph as FilterGraph;
			return m_graph == null ? unchecked((int)0x80004003) : 0;
		}

		public int FindInterface(Guid category, Guid type, IBaseFilter filter, Guid riid, out object found)
		{
			found = null;
			// Only IAMStreamConfig, on a filter that implements it, is found, and category and
			// type are ignored; the real builder searches the graph's filters and pins for any
			// requested interface.
			if (riid == typeof(IAMStreamConfig).GUID && filter is IAMStreamConfig)
				found = filter;
			return found == null ? unchecked((int)0x80004002) : 0;	// E_NOINTERFACE
		}

		public int RenderStream(Guid category, Guid type, object source, IBaseFilter compressor, IBaseFilter renderer)
		{
			// The compressor argument is ignored here, while the real builder places it between
			// the source and the renderer.
			FolderCaptureFilter camera = source as FolderCaptureFilter;
			SampleGrabber grabber = renderer as SampleGrabber;
			if (m_graph == null || camera == null || grabber == null)
				return unchecked((int)0x80004005);	// E_FAIL
			grabber.Connect(camera.CreateMediaType());
			m_graph.Connect(camera, grabber);
			return 0;
		}
	}

	public class FilterGraph : IFilterGraph2, IMediaControl
	{
		private FolderCaptureFilter m_camera;
		private SampleGrabber m_grabber;
		private Thread m_thread;
		private volatile bool m_running;

		public int AddSourceFilterForMoniker(string moniker, object bindContext, string filterName, out IBaseFilter filter)
		{
			filter = null;
			if (!Directory.Exists(moniker))
				return unchecked((int)0x80040217);	// VFW_E_CANNOT_CONNECT
			filter = new FolderCaptureFilter(moniker);
			return 0;
		}

		/// <summary>
		/// AddFilter and RemoveFilter do nothing and report success, whereas the real graph adds or
		/// removes the filter; here filters are linked only through RenderStream.
		/// </summary>
		public int AddFilter(IBaseFilter filter, string name)
		{
			return 0;
		}

		public int RemoveFilter(IBaseFilter filter)
		{
			return 0;
		}

		internal void Connect(FolderCaptureFilter camera, SampleGrabber grabber)
		{
			m_camera = camera;
			m_grabber = grabber;
		}

		public int Run()
		{
			lock (this)
			{
				if (!m_running)
				{
					m_running = true;
					m_thread = new Thread(Stream);
					m_thread.IsBackground = true;
					m_thread.Start();
				}
			}
			return 0;
		}

		public int Stop()
		{
			Thread thread;
			lock (this)
			{
				m_running = false;
				thread = m_thread;
				m_thread = null;
			}
			if (thread != null && thread != Thread.CurrentThread)
				thread.Join();
			return 0;
		}

		private void Stream()
		{
			long n = 0;
			DateTime start = DateTime.Now;
			while (m_running)
			{
				if (m_camera != null && m_grabber != null)
				{
					byte[] frame = m_camera.GetFrame(n);
					if (frame != null)
						m_grabber.Deliver(n / 30.0, frame);
				}
				n++;
				int wait = (int)(start.AddMilliseconds(n * 1000 / 30) - DateTime.Now).TotalMilliseconds;
				Thread.Sleep(Math.Max(wait, 1));
			}
		}
	}
}
