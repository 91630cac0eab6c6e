/*
 * Wraps one DirectShow capture device and keeps its latest frame in unmanaged memory. Open builds
 * a filter graph from the named device through a sample grabber forced to RGB24, lists the
 * device's VideoInfo formats, picks one and allocates a frame buffer sized from the negotiated
 * format. While the graph runs, the grabber's BufferCB copies each frame into that buffer, and
 * GetFrame starts the graph if needed and copies the buffer out; both copies hold frameMutex. The
 * object lock guards the state and format fields, and Dispose tears down the graph, the buffer,
 * the media types and the handles.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using DirectShowLib;

namespace CameraMouse.VideoCapture
{
	/// <summary>
	/// Frames arrive through ISampleGrabberCB on the graph's streaming thread. Start, Stop and
	/// GetFrame use mediaControl and frameBuffer directly, so Open must have been called first.
	/// </summary>
	public sealed class VideoSource : ISampleGrabberCB, IDisposable
	{
		/* VideoSource属性 - Begin */
		private IFilterGraph2 graph;
		private IMediaControl mediaControl;
		private IAMVideoControl videoControl;
		private IPin stillPin;
		/// <summary>
		/// Created signaled, so the wait in Dispose returns at once unless something resets the
		/// event.
		/// </summary>
		private ManualResetEvent disposeEvent;
		private Int32 videoWidth;
		private Int32 videoHeight;
		/// <summary>
		/// Bytes per row, computed as width times bytes per pixel with no row padding, so stride *
		/// height is the whole frame size.
		/// </summary>
		private Int32 stride;
		private Int32 bytesPerPixel;
		private String deviceName = "";
		/// <summary>
		/// CoTaskMem block of stride * height bytes, written by BufferCB and read by GetFrame; it
		/// stays zero until Open gets as far as allocating it.
		/// </summary>
		private IntPtr frameBuffer = IntPtr.Zero;
		/// <summary>
		/// Each entry owns its AMMediaType, which must be freed with FreeAMMediaType before the
		/// list is cleared, as Open and Dispose do.
		/// </summary>
		private List<VideoFormat> formats = new List<VideoFormat>();
		private bool opened;
		private VideoSourceState state = VideoSourceState.None;
		private UInt64 frameCount;
		/* VideoSource属性 - End */

		private VideoFormat selectedFormat;
		private bool disposed;
		/// <summary>
		/// Serializes the frame copies between the grabber callback thread and GetFrame callers, so
		/// a reader never sees a half-written frame.
		/// </summary>
		private Mutex frameMutex = new Mutex();

		/// <summary>
		/// Copies length bytes with no bounds check, so both blocks must hold at least that many
		/// bytes.
		/// </summary>
		[DllImport("Kernel32.dll", EntryPoint = "RtlMoveMemory")]
		private static extern void CopyMemory(IntPtr destination, IntPtr source, [MarshalAs(UnmanagedType.U4)] Int32 length);
		[DllImport("oleaut32.dll", EntryPoint = "OleCreatePropertyFrame")]
		public static extern int OleCreatePropertyFrame(IntPtr hwndOwner, int x, int y, [MarshalAs(UnmanagedType.LPWStr)] String lpszCaption, int cObjects, [MarshalAs(UnmanagedType.Interface)] ref Object ppUnk, int cPages, IntPtr lpPageClsID, int lcid, int dwReserved, IntPtr lpvReserved);

		public VideoSource(String deviceName)
		{
			this.deviceName = deviceName;
			// The true argument creates the event in the signaled state.
			this.disposeEvent = new ManualResetEvent(true);
		}

		private Boolean IsOpened
		{
			get
			{
				lock (this)
				{
					return this.opened;
				}
			}
			set
			{
				lock (this)
				{
					this.opened = value;
				}
			}
		}

		private VideoSourceState State
		{
			get
			{
				lock (this)
				{
					return this.state;
				}
			}
			set
			{
				lock (this)
				{
					this.state = value;
				}
			}
		}

		private UInt64 FrameCount
		{
			get
			{
				lock (this)
				{
					return this.frameCount;
				}
			}
			set
			{
				lock (this)
				{
					this.frameCount = value;
				}
			}
		}

		public Size FrameSize
		{
			get
			{
				lock (this)
				{
					return new Size(this.videoWidth, this.videoHeight);
				}
			}
		}

		public Int32 BytesPerPixel
		{
			get
			{
				lock (this)
				{
					return this.bytesPerPixel;
				}
			}
		}

		/// <summary>
		/// Unlike the other properties, this one reads its field without taking the lock.
		/// </summary>
		public Int32 Stride
		{
			get
			{
				return this.stride;
			}
		}

		/// <summary>
		/// The descriptions are copied under the lock, so the caller gets a snapshot that later
		/// Open calls cannot change.
		/// </summary>
		public String[] Formats
		{
			get
			{
				List<String> descriptions = new List<String>();
				lock (this)
				{
					foreach (VideoFormat format in this.formats)
						descriptions.Add(format.Description);
				}
				return descriptions.ToArray();
			}
		}

		public String GetFormat()
		{
			lock (this)
			{
				if (this.selectedFormat != null)
					return this.selectedFormat.Description;
				else
					return "";
			}
		}

		/// <summary>
		/// Only records selectedFormat; nothing is applied to the device here, because Open applies
		/// a format through its resolution argument. A description with no match leaves the earlier
		/// selection in place.
		/// </summary>
		public void SetFormat(String description)
		{
			lock (this)
			{
				foreach (VideoFormat format in this.formats)
					if (String.Equals(format.Description, description))
					{
						this.selectedFormat = format;
						break;
					}
			}
		}

		/// <summary>
		/// Returns false if any step throws, such as an unknown device or a failing HRESULT. The
		/// partly built graph then stays in the fields until the next CloseGraph releases it.
		/// </summary>
		public bool Open(String resolution)
		{
			Guid guid;
			IBaseFilter sourceFilter = null;
			ICaptureGraphBuilder2 captureGraphBuilder2 = null;
			ISampleGrabber sampleGrabber = null;
			IAMStreamConfig streamConfig;
			DsDevice vidDev;
			IBaseFilter grabberFilter;
			AMMediaType mt;
			int hr;
			object comObj = null;
			lock (this)
			{
				// Releases any earlier graph and frees the previous format list first, so Open can
				// be called again on the same instance.
				this.CloseGraph();
				foreach (VideoFormat format in this.formats)
					DsUtils.FreeAMMediaType(format.MediaFormat);
				this.formats.Clear();
				this.graph = (IFilterGraph2)new FilterGraph();
				this.mediaControl = ((IMediaControl)this.graph);
				try
				{
					captureGraphBuilder2 = (ICaptureGraphBuilder2)new CaptureGraphBuilder2();
					sampleGrabber = (ISampleGrabber)new SampleGrabber();
					hr = captureGraphBuilder2.SetFiltergraph(this.graph);
					DsError.ThrowExceptionForHR(hr);
					vidDev = VideoSource.FindDevice(this.deviceName);
					hr = this.graph.AddSourceFilterForMoniker(vidDev.Mon, null, "Source Filter", out sourceFilter);
					DsError.ThrowExceptionForHR(hr);
					grabberFilter = ((IBaseFilter)sampleGrabber);
					// Requesting RGB24 in VideoInfo form makes the connection deliver 3-byte
					// pixels, which the stride and buffer sizes below depend on.
					mt = new AMMediaType();
					mt.majorType = MediaType.Video;
					mt.subType = MediaSubType.RGB24;
					mt.formatType = FormatType.VideoInfo;
					hr = sampleGrabber.SetMediaType(mt);
					DsError.ThrowExceptionForHR(hr);
					DsUtils.FreeAMMediaType(mt);
					mt = null;
					// Callback mode 1 selects BufferCB, so each frame arrives as a raw byte
					// pointer rather than as an IMediaSample.
					hr = sampleGrabber.SetCallback(this, 1);
					DsError.ThrowExceptionForHR(hr);
					guid = typeof(IAMStreamConfig).GUID;
					hr = captureGraphBuilder2.FindInterface(FindDirection.DownstreamOnly, MediaType.Video, sourceFilter, guid, out comObj);
					streamConfig = ((IAMStreamConfig)comObj);
					// Formats are listed and one is set on the stream config before RenderStream
					// connects the pins, so the connection is made with the chosen format.
					this.LoadFormats(streamConfig);
					this.SelectFormat(streamConfig, resolution);
					hr = this.graph.AddFilter(grabberFilter, "Ds.NET Grabber");
					DsError.ThrowExceptionForHR(hr);
					// No renderer is given, so the grabber is the end of the capture chain and
					// DirectShow inserts any converters it needs between the source and the
					// grabber.
					hr = captureGraphBuilder2.RenderStream(PinCategory.Capture, MediaType.Video, sourceFilter, null, grabberFilter);
					DsError.ThrowExceptionForHR(hr);
					mt = new AMMediaType();
					hr = sampleGrabber.GetConnectedMediaType(mt);
					DsError.ThrowExceptionForHR(hr);
					if ((mt.formatType != FormatType.VideoInfo) || (mt.formatPtr == IntPtr.Zero))
					{
						throw new NotSupportedException("Unknown Grabber Media Format");
					}
					// The sizes come from the format the grabber actually connected with. For
					// 640x480 at 24 bits, bytesPerPixel is 3, stride is 1920 and the buffer holds
					// 1920 * 480 = 921600 bytes.
					VideoInfoHeader videoInfoHeader = (VideoInfoHeader)Marshal.PtrToStructure(mt.formatPtr, typeof(VideoInfoHeader));
					this.videoWidth = videoInfoHeader.BmiHeader.Width;
					this.videoHeight = videoInfoHeader.BmiHeader.Height;
					this.stride = this.videoWidth * (videoInfoHeader.BmiHeader.BitCount / 8);
					this.bytesPerPixel = videoInfoHeader.BmiHeader.BitCount / 8;
					DsUtils.FreeAMMediaType(mt);
					mt = null;
					// Frees the buffer from an earlier Open before allocating one at the new size.
					this.FreeBuffer();
					this.frameBuffer = Marshal.AllocCoTaskMem(this.stride * this.videoHeight);
				}
				catch (Exception)
				{
					return false;
				}
				finally
				{
					if (sourceFilter != null)
					{
						Marshal.ReleaseComObject(sourceFilter);
						sourceFilter = null;
					}
					if (sampleGrabber != null)
					{
						Marshal.ReleaseComObject(sampleGrabber);
						sampleGrabber = null;
					}
					if (captureGraphBuilder2 != null)
					{
						Marshal.ReleaseComObject(captureGraphBuilder2);
						captureGraphBuilder2 = null;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Reads every capability into a description such as "640x480 [15fps~30fps] (YUY2)". NV12
		/// entries and those whose format type is not VideoInfo are freed right away, so only kept
		/// entries own media types.
		/// </summary>
		private void LoadFormats(IAMStreamConfig config)
		{
			int count, size;
			int hr = config.GetNumberOfCapabilities(out count, out size);
			VideoInfoHeader v = new VideoInfoHeader();
			VideoStreamConfigCaps scc = new VideoStreamConfigCaps();
			// One block of the reported capability size is reused for every index and freed after
			// the loop.
			IntPtr pSCC = Marshal.AllocCoTaskMem(size);
			for (int i = 0; i < count; i++)
			{
				AMMediaType mediaType = null;
				hr = config.GetStreamCaps(i, out mediaType, pSCC);
				if (hr == 0)
				{
					Marshal.PtrToStructure(mediaType.formatPtr, v);
					Marshal.PtrToStructure(pSCC, scc);
					// DirectShow intervals are in 100-ns units, the same as TimeSpan ticks, so
					// dividing gives frames per second with truncation: an interval of 333333
					// gives 10000000 / 333333 = 30.
					long minFrameRate = TimeSpan.TicksPerSecond / scc.MaxFrameInterval;
					long maxFrameRate = TimeSpan.TicksPerSecond / scc.MinFrameInterval;
					String description = String.Format("{0}x{1} [{2}fps~{3}fps] ({4})", v.BmiHeader.Width, v.BmiHeader.Height,
						minFrameRate, maxFrameRate, DsToString.MediaSubTypeToString(mediaType.subType));
					if (!description.Contains("(NV12)"))
					{
						if (String.Equals(DsToString.MediaFormatTypeToString(mediaType.formatType), "VideoInfo"))
						{
							VideoFormat format = new VideoFormat();
							format.MediaFormat = mediaType;
							format.Description = description;
							format.Width = v.BmiHeader.Width;
							format.Height = v.BmiHeader.Height;
							format.FrameRate = (int)maxFrameRate;
							this.formats.Add(format);
						}
						else
							DsUtils.FreeAMMediaType(mediaType);
					}
					else
						DsUtils.FreeAMMediaType(mediaType);
				}
			}
			Marshal.FreeCoTaskMem(pSCC);
		}

		/// <summary>
		/// Chooses a format in this order: an exact description match; otherwise the 640x480 entry
		/// with the highest FrameRate; otherwise the smallest-area entry of at least 320x240;
		/// otherwise whatever format the device currently reports. selectedFormat is set before the
		/// HRESULT check, so it records the choice even if SetFormat fails.
		/// </summary>
		private void SelectFormat(IAMStreamConfig config, String resolution)
		{
			Boolean found = false;
			foreach (VideoFormat f in this.formats)
				if (String.Equals(f.Description, resolution))
				{
					int hr = config.SetFormat(f.MediaFormat);
					this.selectedFormat = f;
					found = true;
					DsError.ThrowExceptionForHR(hr);
					break;
				}
			if (!found)
			{
				VideoFormat selected = null;
				List<VideoFormat> list = new List<VideoFormat>();
				foreach (VideoFormat format in this.formats)
				{
					if (format.Width == 640 && format.Height == 480)
					{
						list.Add(format);
					}
				}
				if (list.Count != 0)
				{
					// Uses a strict less-than comparison, so among equal frame rates the first
					// listed entry is kept.
					foreach (VideoFormat format in list)
					{
						if (selected == null)
							selected = format;
						else if (selected.FrameRate < format.FrameRate)
							selected = format;
					}
				}
				else
				{
					foreach (VideoFormat format in this.formats)
					{
						if (format.Width >= 320 && format.Height >= 240)
						{
							list.Add(format);
						}
					}
					// Only formats whose area is below this starting value can win. For example,
					// with 320x240 and 800x600 listed, 76800 beats 480000 and 320x240 is chosen.
					int smallestArea = 999999;
					foreach (VideoFormat format in list)
					{
						int area = format.Width * format.Height;
						if (area < smallestArea)
						{
							smallestArea = area;
							selected = format;
						}
					}
				}
				if (selected != null)
				{
					int hr = config.SetFormat(selected.MediaFormat);
					this.selectedFormat = selected;
					DsError.ThrowExceptionForHR(hr);
				}
				else
				{
					// This fallback keeps the default empty Description and zero sizes, so
					// GetFormat returns an empty string after it.
					VideoFormat format = new VideoFormat();
					int hr = config.GetFormat(out format.MediaFormat);
					this.selectedFormat = format;
					DsError.ThrowExceptionForHR(hr);
				}
			}
		}

		/// <summary>
		/// Returns the name of the first public field of type whose value equals guid, or the guid
		/// text if none does. Reading with a null instance means only static fields can be read.
		/// </summary>
		private static String WalkClass(Type type, Guid guid)
		{
			object value = null;
			FieldInfo[] myFields = type.GetFields();
			foreach (FieldInfo myField in myFields)
			{
				value = myField.GetValue(value);
				if (Guid.Equals((Guid)value, guid))
				{
					return myField.Name;
				}
			}
			return guid.ToString();
		}

		/// <summary>
		/// Matches either the friendly name or the device path and returns the first match. It
		/// throws when nothing matches, which Open's catch turns into a false result.
		/// </summary>
		private static DsDevice FindDevice(String name)
		{
			DsDevice[] videoInputDevices = DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice);
			foreach (DsDevice videoInputDevice in videoInputDevices)
			{
				if (String.Equals(videoInputDevice.Name, name) || String.Equals(videoInputDevice.DevicePath, name))
				{
					return videoInputDevice;
				}
			}
			throw new Exception("没有找到相机");
		}

		/// <summary>
		/// Lists the video input devices, skipping any whose device path contains the marker text,
		/// and keeps both name and path because FindDevice accepts either one.
		/// </summary>
		public static List<CameraInfo> GetCameras()
		{
			DsDevice[] vidInDevices = DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice);
			List<CameraInfo> list = new List<CameraInfo>();
			foreach (DsDevice vidDevice in vidInDevices)
			{
				if (vidDevice.DevicePath.Contains("虚拟摄像头"))
				{
					continue;
				}
				CameraInfo cameraInfo = new CameraInfo();
				cameraInfo.DevicePath = vidDevice.DevicePath;
				cameraInfo.Name = vidDevice.Name;
				list.Add(cameraInfo);
			}
			return list;
		}

		/// <summary>
		/// Checking State first makes repeated calls, such as one from every GetFrame, a no-op once
		/// the graph is running. Any nonzero HRESULT, including S_FALSE, leaves State unchanged and
		/// returns false.
		/// </summary>
		public Boolean Start()
		{
			Boolean started = false;
			if (this.State != VideoSourceState.Running && this.mediaControl.Run() == 0)
			{
				this.State = VideoSourceState.Running;
				started = true;
			}
			return started;
		}

		/// <summary>
		/// Stop is called whatever the current State is, and State changes only when Stop returns
		/// S_OK.
		/// </summary>
		public bool Stop()
		{
			bool stopped = false;
			if (this.mediaControl.Stop() == 0)
			{
				this.State = VideoSourceState.Stopped;
				stopped = true;
			}
			return stopped;
		}

		/// <summary>
		/// Errors from stopping are swallowed so that the COM references below are still released.
		/// </summary>
		private void CloseGraph()
		{
			try
			{
				if (this.graph != null)
				{
					((IMediaControl)this.graph).Stop();
				}
			}
			catch (Exception)
			{
			}
			if (this.graph != null)
			{
				Marshal.ReleaseComObject(this.graph);
				this.graph = null;
			}
			if (this.videoControl != null)
			{
				Marshal.ReleaseComObject(this.videoControl);
				this.videoControl = null;
			}
			if (this.stillPin != null)
			{
				Marshal.ReleaseComObject(this.stillPin);
				this.stillPin = null;
			}
		}

		private void FreeBuffer()
		{
			if (this.frameBuffer != IntPtr.Zero)
			{
				Marshal.FreeCoTaskMem(this.frameBuffer);
				this.frameBuffer = IntPtr.Zero;
			}
		}

		/// <summary>
		/// Waits up to 500 ms for the mutex and returns false on a timeout or when no buffer has
		/// been allocated yet. destination must hold width * height * bytesPerPixel bytes, which is
		/// 921600 for 640x480 RGB24 and equals stride * height because stride has no padding.
		/// </summary>
		public Boolean GetFrame(IntPtr destination)
		{
			Boolean copied = false;
			if (this.frameMutex.WaitOne(500))
			{
				try
				{
					this.Start();
					Size size = this.FrameSize;
					if (this.frameBuffer != IntPtr.Zero)
					{
						CopyMemory(destination, this.frameBuffer, size.Width * size.Height * this.bytesPerPixel);
						copied = true;
					}
				}
				catch (Exception ex)
				{
					this.LogMsg(ex.Message);
					// On an error the graph is stopped, and the mutex is still released on the
					// line after this catch.
					this.Stop();
				}
				this.frameMutex.ReleaseMutex();
			}
			return copied;
		}

		private void LogMsg(String msg)
		{
			var stackTrace = new StackTrace();
			String methodName = stackTrace.GetFrame(1).GetMethod().Name;
			DateTime dateTime = DateTime.Now;
			String time = dateTime.ToString("HH:mm:ss:ffff");
		}

		/// <summary>
		/// Adds a second source filter for the same device only to reach its property pages, and
		/// removes it again in the finally block. When the filter has no property pages, the VFW
		/// config dialog is shown instead. Errors are swallowed, and the method returns at once if
		/// Open has not built a graph.
		/// </summary>
		public void ShowPropertyPage(IntPtr owner)
		{
			IBaseFilter baseFilter = null;
			try
			{
				if (this.graph == null)
				{
					return;
				}
				DsDevice device = FindDevice(this.deviceName);
				Int32 hr = this.graph.AddSourceFilterForMoniker(device.Mon, null, "Source Filter", out baseFilter);
				DsError.ThrowExceptionForHR(hr);
				ISpecifyPropertyPages specifyPropertyPages = baseFilter as ISpecifyPropertyPages;
				if (specifyPropertyPages == null)
				{
					IAMVfwCompressDialogs compressDialogs = baseFilter as IAMVfwCompressDialogs;
					if (compressDialogs != null)
					{
						hr = compressDialogs.ShowDialog(VfwCompressDialogs.Config, IntPtr.Zero);
						DsError.ThrowExceptionForHR(hr);
					}
				}
				else
				{
					FilterInfo filterInfo;
					hr = baseFilter.QueryFilterInfo(out filterInfo);
					DsError.ThrowExceptionForHR(hr);
					DsCAUUID propPageCLSIDList;
					hr = specifyPropertyPages.GetPages(out propPageCLSIDList);
					DsError.ThrowExceptionForHR(hr);
					Object filterObject = baseFilter;
					// Blocks until the user closes the property frame.
					hr = VideoSource.OleCreatePropertyFrame(owner, 0, 0, filterInfo.achName, 1, ref filterObject, propPageCLSIDList.cElems, propPageCLSIDList.pElems, 0, 0, IntPtr.Zero);
					DsError.ThrowExceptionForHR(hr);
					// The page CLSID array and the graph reference from QueryFilterInfo belong to
					// the caller under COM rules, so both are released here.
					Marshal.FreeCoTaskMem(propPageCLSIDList.pElems);
					Marshal.ReleaseComObject(specifyPropertyPages);
					if (filterInfo.pGraph != null)
					{
						Marshal.ReleaseComObject(filterInfo.pGraph);
					}
				}
			}
			catch
			{
			}
			finally
			{
				if (baseFilter != null)
				{
					this.graph.RemoveFilter(baseFilter);
					Marshal.ReleaseComObject(baseFilter);
					baseFilter = null;
				}
			}
		}

		/// <summary>
		/// The disposed flag makes repeated calls harmless. The graph is closed before the buffer
		/// is freed, so the grabber is stopped before the memory it writes to goes away.
		/// </summary>
		protected void Dispose(bool disposing)
		{
			if (!this.disposed)
			{
				if (disposing && this.disposeEvent != null)
				{
					this.disposeEvent.WaitOne();
				}
				this.CloseGraph();
				if (this.frameBuffer != IntPtr.Zero)
				{
					Marshal.FreeCoTaskMem(this.frameBuffer);
					this.frameBuffer = IntPtr.Zero;
				}
				foreach (VideoFormat format in this.formats)
					DsUtils.FreeAMMediaType(format.MediaFormat);
				this.formats.Clear();
				this.frameMutex.Close();
				this.disposeEvent.Close();
				this.disposed = true;
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Called only in callback mode 0; Open selects mode 1, so the sample is just released.
		/// </summary>
		int ISampleGrabberCB.SampleCB(double SampleTime, IMediaSample pSample)
		{
			Marshal.ReleaseComObject(pSample);
			return 0;
		}

		/// <summary>
		/// Runs on the streaming thread and waits on the mutex with no timeout. A sample shorter
		/// than stride * height is skipped, so the buffer keeps the previous frame. It returns 0 in
		/// every case, including after an exception.
		/// </summary>
		int ISampleGrabberCB.BufferCB(double SampleTime, IntPtr pBuffer, int BufferLen)
		{
			try
			{
				if (this.frameMutex.WaitOne())
				{
					if (BufferLen >= this.stride * this.videoHeight)
					{
						CopyMemory(this.frameBuffer, pBuffer, this.stride * this.videoHeight);
					}
					else
					{
						this.LogMsg("OnNewSample样本大小不足-OUT");
					}
					this.frameMutex.ReleaseMutex();
				}
			}
			catch (Exception ex)
			{
				this.LogMsg("OnNewSample异常：" + ex.Message);
			}
			return 0;
		}

		public sealed class NewFrameEventArgs : EventArgs
		{
			private Bitmap frame;
			private UInt64 frameIndex;

			public NewFrameEventArgs(Bitmap frame, UInt64 frameIndex)
			{
				this.frame = frame;
				this.frameIndex = frameIndex;
			}

			public Bitmap Frame
			{
				get
				{
					return this.frame;
				}
			}

			public UInt64 FrameIndex
			{
				get
				{
					return this.frameIndex;
				}
			}
		}

		/// <summary>
		/// FrameRate holds the truncated maximum fps from LoadFormats, and SelectFormat uses it to
		/// rank the 640x480 entries.
		/// </summary>
		public sealed class VideoFormat
		{
			public AMMediaType MediaFormat;
			public int Width;
			public int Height;
			public int FrameRate;
			public String Description = String.Empty;

			public VideoFormat()
			{
			}
		}

		public enum VideoSourceState
		{
			None = 0,
			Running = 1,
			Stopped = 2,
			Paused = 3,
		}

		public delegate void NewFrameEventHandler(Object sender, NewFrameEventArgs e);

		/// <summary>
		/// GetCameras fills these entries, and either field can be passed to the constructor
		/// because FindDevice matches both the name and the path.
		/// </summary>
		public struct CameraInfo
		{
			public String DevicePath;
			public String Name;
		}
	}
}
