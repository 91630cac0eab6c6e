/*
 * Turns a webcam into a mouse. The form opens a camera and shows its live image. The user clicks a
 * feature on the face, and a FeatureTracker follows it from frame to frame. The tracked point is
 * mapped onto the desktop to move the cursor, and a click is made when the cursor dwells in one
 * place. The work is split into named BaseThread workers kept in a table and started or stopped by
 * name. ImageAcquisition copies each frame into the shared _currentFrame bitmap under
 * _currentFrameLock, runs the tracker, then raises NewImage, which wakes the subscriber threads
 * for tracking setup, centre detection and eye detection. CursorControl maps tracker positions
 * through ImageToScreen and ComputeCursorTarget, MouseClicker clicks when the target dwells, and
 * KeyPressChecker switches ControlCursor from hotkeys. Shared state goes through properties that
 * lock the form, and UI updates from workers are marshalled with Invoke.
 */
using System;
using System.IO;
using System.Threading;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;
using CameraMouse.VideoCapture;
using OpenCV;
using WindowsInput;

namespace CameraMouse.UserInterface
{
	public partial class MainForm : Form 
	{
		#region constants
		private const float HACK_FACTOR = 2.0f;
		public const string PLEASE_CLICK_TF = "Please click on feature on face to track.";
		public const string CTRL_KEY_DESCRIPTION = "Ctrl key";
		public const string F9_KEY_DESCRIPTION = "key";
		/// <summary>
		/// Fraction of the camera frame width used as the width of the tracking box drawn over the
		/// video; a 320 pixel wide frame gives a box 12 pixels wide.
		/// </summary>
		private const float CAMERA_FIELD_OF_VISION = 0.0375f;
		/// <summary>
		/// Fraction of the frame height used as the box height; a 240 pixel high frame gives 12, so
		/// a 320 by 240 frame gets a 12 by 12 box.
		/// </summary>
		private const float TARGET_FIELD_OF_VISION = 0.05f;
		private const int JERKINESS_REDUCTION_TARGET_IMAGE_SIZE = 5;

		#endregion
		#region member variables

		#region position variables
		/// <summary>
		/// Compensation for bias in the image feature detection.
		/// </summary>
		private CvPoint2D32f m_offset = new CvPoint2D32f(0, 0);
		/// <summary>
		/// Ratio between half the desktop width and half the camera image width.
		/// </summary>
		private float camera_track_area_width_ratio;
		/// <summary>
		/// Ratio between half the desktop height and half the camera image height.
		/// </summary>
		private float camera_track_area_height_ratio;
		/// <summary>
		/// Half the width of the current camera image size
		/// </summary>
		private float imgHalfWidth;
		/// <summary>
		/// Half the height of the current camera image size
		/// </summary>
		private float imgHalfHeight;
		/// <summary>
		/// Horizontal center of the desktop
		/// </summary>
		private float fovHalfWidth;
		/// <summary>
		/// Vertical center of the desktop
		/// </summary>
		private float fovHalfHeight;

		#endregion position variables
		#region bitmap variables

		/// <summary>
		/// Settings window, created on the first click of the settings button and set back to null
		/// when it is disposed, so at most one is open at a time.
		/// </summary>
		private SettingsForm2 m_settingsForm;
		Pen GreenPen = new Pen(Brushes.Green,2);
		Pen RedPen = new Pen(Brushes.Red,2);
		Pen BluePen = new Pen(Brushes.Blue,2);
		Pen YellowPen = new Pen(Brushes.Yellow,2);
		FeatureDetector faceClassifier;	// for eye detection
		/// <summary>
		/// Animated image drawn centred in the video area while no camera frames are painted;
		/// loaded from an embedded resource and left null if that resource is missing.
		/// </summary>
		Image indicatorGifImg;
		/// <summary>
		/// Guards _currentFrame so that it is not accessed while another thread updates it.
		/// </summary>
		public Mutex _currentFrameLock = new Mutex();
		/// <summary>
		/// Bitmap of last image from camera. Care needs to be take because the camera is constantly updating this bitmap.
		/// </summary>
		public Bitmap _currentFrame;
		#endregion bitmap variables
		#region rest
		public readonly string NO_SOURCES_FOUND =
			"No video source found." + Environment.NewLine +
			"Please connect a webcam.";	
		#endregion rest
		#region UI widgets

		/// <summary>
		/// Camera size divided by display size on each axis. A 640 wide camera shown 320 wide gives
		/// X = 2, so display coordinates are doubled to reach camera pixels.
		/// </summary>
		private PointF m_camImgToShowImgRatio = new PointF(1, 1);	// ratios from camera image points into displayed image points
		/// <summary>
		/// Camera frame width over 320, recomputed in SetUserInterfaceFontSize to choose the pen
		/// width and the countdown font size.
		/// </summary>
		private float m_fontScale = 1f;
		private Image normalShrinkBtn;
		private Image maxIcon;
		private Image doubleClickEnable;
		private Image doubleClickDisable;
		#endregion UI widgets
		#region tracking widgets
		/// <summary>
		/// Start time of the auto-centre countdown; CenterSelect_Paint shows the remaining seconds
		/// for 5 seconds after it.
		/// </summary>
		private DateTime expireTimer;
		private Font myFont;
		private SolidBrush myBrush;
		#endregion tracking widgets

		/// <summary>
		/// Worker threads keyed by their Name. Hashtable.Add throws on a duplicate key and
		/// AddThread ignores that, so the first thread registered under a name is kept.
		/// </summary>
		private Hashtable m_threads = new Hashtable();

		private SoundPlayer _mouseClickSoundPlayer = new SoundPlayer();
		/// <summary>
		/// Form size, video size and video location saved when the form shrinks and restored when
		/// it grows again; m_formShrunk records which of the two layouts is current.
		/// </summary>
		private Size oldSize;
		private Size oldImageSize;
		private Point oldLocation;
		private bool m_formShrunk;

		/// <summary>
		/// Set when the form closes; worker loops that hold a reference to the form poll it through
		/// Quit and leave their loop.
		/// </summary>
		private bool m_quit;
		/// <summary>
		/// Key states seen on the previous poll of KeyPressCheckerThread, kept so that only changes
		/// of state trigger actions.
		/// </summary>
		private bool m_bOldCtrlKeyState = false;
		private bool m_bOldAltKeyState = false;
		private bool m_bOldF9KeyState = false;
		/// <summary>
		/// True while the foreground window's title is the on-screen keyboard; auto start is held
		/// back during that time.
		/// </summary>
		private bool m_bKeyboardFocus = false;
		private bool m_bOldRun54321KeyState = false;
		private bool m_bOldBeginKeyState = false;
		private bool m_bOldEndKeyState = false;

		/// <summary>
		/// Records whether the indicator animation is registered with ImageAnimator;
		/// HandleAnimatePaint and ChangeSelectedCamera set it to ANIMATE.
		/// </summary>
		private VideoWindowState _VideoWindowState = VideoWindowState.INIT;

		/// <summary>
		/// Replaced by a fresh tracker whenever the camera source changes, so a feature chosen on
		/// the old camera is dropped.
		/// </summary>
		private FeatureTracker m_tracker = null;
		/// <summary>
		/// Camera object for acquiring images.
		/// </summary>
		private CameraSource m_camera = null;
		/// <summary>
		/// Created and loaded by InitializeConfig in the constructor, before any other code reads
		/// CurrentConfig.
		/// </summary>
		private CameraMouseConfig m_config = null;

		/// <summary>
		/// Current size of camera footage
		/// </summary>
		private Size m_videoSize = new Size();
		/// <summary>
		/// Current size of the video display
		/// </summary>
		private Size m_imageSize = new Size();
		/// <summary>
		/// Current size of screen.
		/// </summary>
		private Size m_screenSize = new Size();
		/// <summary>
		/// Current size of a rectangle the desktop will fit in.
		/// </summary>
		private Rectangle m_desktopBounds = new Rectangle();
		/// <summary>
		/// Current tracking status.
		/// </summary>
		private TrackingStatus m_featureTrackingStatus;
		/// <summary>
		/// Set to true once a camera has started; the shrink and grow toggle does nothing while it
		/// is false.
		/// </summary>
		private bool m_bEnableVideoDisplayResize;
		/// <summary>
		/// if true then mouse clicks are prevented
		/// </summary>
		private bool BlockMouseClicks_;
		/// <summary>
		/// true if double cliking enabled
		/// </summary>
		private bool DoubleClicking_;
		/// <summary>
		/// true if mouse over double click enable button
		/// </summary>
		private bool MouseOverDoubleClickBtn_;
		/// <summary>
		/// Set by the video display's mouse enter and leave events; in double-click mode
		/// MouseClickerThread single-clicks instead of double-clicking while this is true.
		/// </summary>
		private bool MouseOverVideoDisplay_;
		/// <summary>
		/// When this is true and ClickOverMainForm is off, MouseClickerThread keeps restarting its
		/// dwell timer, so no click happens over the form.
		/// </summary>
		private bool MouseOverMainForm_;
		/// <summary>
		/// true if main form recently requested that control revert back to camera (could be for auto-tracking)
		/// </summary>
		private bool MainFormRequestsAutoTracking_;
		/// <summary>
		/// true if user clicked to set feature to track
		/// </summary>
		private bool JustClickedFeatureToTrack_;
		/// <summary>
		/// When camera controlling mouse, mouse cursor will be set to last known target.
		/// </summary>
		private CvPoint2D32f LastTarget_;

		/// <summary>
		/// True while the camera, not the hand mouse, drives the cursor. Change it only through
		/// ControlCursor so that the sound, the offset reset and the dwell clicker thread follow.
		/// </summary>
		private bool ControlCursor_;

		#endregion member variables

		#region designer fields
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Panel controlPanel;
		private System.Windows.Forms.Label userMessageLbl;
		private System.Windows.Forms.Label controlIndLabel;
		private System.Windows.Forms.Button settingsBtn;
		private System.Windows.Forms.PictureBox videoDisplay;
		public System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.Button runRoutineBtn;
		private System.Windows.Forms.Button shrinkMainFormBtn;
		private System.Windows.Forms.Button growMainFormBtn;
		private System.Windows.Forms.Button doubleClickBtn;
		private System.Windows.Forms.Label userMessage2;
		#endregion designer fields

		/// <summary>
		/// Win32 imports for opening and releasing a console window for the process.
		/// </summary>
		[DllImport("kernel32.dll")]
		public static extern bool AllocConsole();
		[DllImport("kernel32.dll")]
		public static extern bool FreeConsole();

		/// <summary>
		/// The order of steps matters here. Controls must exist before the buttons are shown or
		/// hidden from the config. The tracker and all threads must be registered before
		/// StartCamera and CreateCameraMotionThread start them by name. If no camera opens, the
		/// animation is shown, and CameraWatcher starts the camera once a device appears.
		/// </summary>
		public MainForm()
		{
			//InitializeComponent() must be the first thing called on MainForm.
			InitializeComponent();
			// Replaces the designer's StretchImage mode, so the frame keeps its aspect ratio
			// inside the display.
			videoDisplay.SizeMode = PictureBoxSizeMode.Zoom;
			Text = Application.ProductName;
			DoubleBuffered = true;
			// Lessen the flicker when moving the form.
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
			UpdateStyles();
			FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
			videoDisplay.SizeChanged += new System.EventHandler(this.VideoDisplay_SizeChanged);
			Disposed += new System.EventHandler(this.MainForm_Disposed);
			// Loads the config, or creates it from defaults; this must come before every use of
			// CurrentConfig below.
			InitializeConfig();
			Visible_54321_Btn(CurrentConfig.Show54321Button);
			runRoutineBtn.Visible = CurrentConfig.Show54321Button;
			// The grow button uses the shrink button's handler, so either button flips the form
			// between its full and small layouts.
			growMainFormBtn.Click += new System.EventHandler(this.toggleShrinkMainFormBtn_Click);
			GetImageResource();

			faceClassifier = new FeatureDetector();
			m_tracker = new FeatureTracker(this);
			MouseHook.Initialize(this, m_config);

			#region Thread Setup
			// Each thread is stored under the name passed to its BaseThread constructor, and
			// StartThread, StopThread and ThreadStopped look it up by that exact string.
			AddThread(new MainForm.ProcessKillerThread());
			AddThread(new MainForm.ImageAcquisitionThread(this));
			AddThread(new MainForm.KeyPressCheckerThread(this));
			AddThread(new MainForm.CursorControlThread(this));
			AddThread(new MainForm.MouseClickerThread(this));
			AddThread(new MainForm.EyeDetectThread(this));
			AddThread(new MainForm.CenterDetectThread(this));
			AddThread(new MainForm.CameraWatcherThread(this));
			AddThread(new MainForm.TrackingInitializationThread(this));
			AddThread(new MainForm.ChangeCameraSourceThread(this));
			#endregion Thread Setup
			
			if (StartCamera())	// Start camera and MouseTracker with default values.
			{
				// Starts the cursor control, tracking initialization, process killer, image
				// acquisition and key checking threads.
				CreateCameraMotionThread();
			}
			else
			{
				// No camera could be opened: the animated indicator is shown in place of video.
				StartAnimation();
			}
			ReadMouseButtonsSwapped();
			StartThread("CameraWatcher");
		}

		#region events
		public event SourceChangedHandler SourceChanged;
		public event NewImageHandler NewImage;
		#endregion events

		#region invokers
		/// <summary>
		/// Sets the control label from any thread. When called off the UI thread it re-invokes
		/// itself there and returns, then it refreshes the start or stop hint. The other invoker
		/// methods below follow the same pattern.
		/// </summary>
		public void ControlIndicator(string msg)
		{
			if (controlIndLabel.InvokeRequired)
			{
				// Invoke blocks the calling worker until the UI thread has run the update.
				this.Invoke(new FunctionInvoker<string>(ControlIndicator), new object[1] {msg});
				return;
			}
			controlIndLabel.Text = msg;
			SetControlMsg();
		}

		private void EnableRunRoutineBtn(bool enabled)
		{
			if (runRoutineBtn.InvokeRequired)
			{
				this.Invoke(new FunctionInvoker<bool>(EnableRunRoutineBtn), new object[1] {enabled});
				return;
			}
			runRoutineBtn.Enabled = enabled;
		}

		public void VisibleDoubleClickBtn(bool visible)
		{
			if (doubleClickBtn.InvokeRequired)
			{
				this.Invoke(new FunctionInvoker<bool>(VisibleDoubleClickBtn), new object[1] {visible});
				return;
			}
			doubleClickBtn.Visible = visible;
		}

		/// <summary>
		/// Detaches all three paint handlers before attaching the chosen one, so at most one
		/// handler draws the video area. Removing a delegate that is not attached has no effect.
		/// </summary>
		public void SetPaintHandler(PaintHandlerType ph)
		{
			if (videoDisplay.InvokeRequired)
			{
				this.Invoke(new FunctionInvoker<PaintHandlerType>(SetPaintHandler), new object[1] {ph});
				return;
			}

			videoDisplay.Paint -= new PaintEventHandler(TrackingPaint);
			videoDisplay.Paint -= new PaintEventHandler(HandleAnimatePaint);
			videoDisplay.Paint -= new PaintEventHandler(CenterSelect_Paint);

			switch (ph)
			{
				case PaintHandlerType.ANIMATION:
					videoDisplay.Paint += new PaintEventHandler(HandleAnimatePaint);
					break;
				case PaintHandlerType.CENTESELECT:
					videoDisplay.Paint += new PaintEventHandler(CenterSelect_Paint);
					break;
				case PaintHandlerType.TRACKING:
					videoDisplay.Paint += new PaintEventHandler(TrackingPaint);
					break;
				// NONE leaves the display with no custom painting.
				case PaintHandlerType.NONE:
				default:
					break;
			}
		}

		public void RemovePaintHandler(PaintEventHandler ph)
		{
			if (videoDisplay.InvokeRequired)
			{
				this.Invoke(new FunctionInvoker<PaintEventHandler>(RemovePaintHandler), new object[1] {ph});
				return;
			}
			videoDisplay.Paint -= ph;
		}

		private void VisibleShrinkBtn(bool visible)
		{
			if (shrinkMainFormBtn.InvokeRequired)
			{
				this.Invoke(new FunctionInvoker<bool>(VisibleShrinkBtn), new object[1] {visible});
				return;
			}
			shrinkMainFormBtn.Visible = visible;
		}

		public void Visible_54321_Btn(bool visible)
		{
			if (runRoutineBtn.InvokeRequired)
			{
				this.Invoke(new FunctionInvoker<bool>(Visible_54321_Btn), new object[1] {visible});
				return;
			}
			runRoutineBtn.Visible = visible;
		}

		/// <summary>
		/// Shows the message box on the UI thread, owned by the form; a worker that calls this
		/// waits until the box is dismissed.
		/// </summary>
		private void PrintMessageBox(string msg, string caption)
		{
			if (InvokeRequired)
			{
				Invoke(new MessageBoxInvoker(PrintMessageBox), new object[2] {msg, caption});
				return;
			}
			MessageBox.Show(this, msg, caption);
		}

		private void HideForm()
		{
			if (InvokeRequired)
			{
				Invoke(new CameraOffInvoker(HideForm));
				return;
			}
			Visible = false;
		}

		/// <summary>
		/// Sets m_quit directly and then calls Close; Close raises FormClosing, which signals every
		/// registered thread to stop.
		/// </summary>
		private void CloseForm(object sender, EventArgs e)
		{
			if (InvokeRequired)
			{
				Invoke(new EventInvoker(CloseForm), new object[2] {sender, e});
				return;
			}
			m_quit = true;
			Close();
		}
		#endregion invokers

		#region member properties
		/// <summary>
		///	use this to access <c> bool Quit </c> in a thread-safe manner
		/// </summary>
		public bool Quit
		{	
			// The properties below share one pattern: a lock on the form around a single read or
			// write. They all use the same lock object, so they also serialize with ImageToScreen,
			// ScreenToImage and ResetOffset.
			get 
			{ 
				bool retval = false;
				lock(this)
				{
					retval = m_quit;	
				}
				return retval;
			}
			set
			{	
				lock(this)
				{
					m_quit = value;	
				}
			}
		}
		/// <summary>
		///	use this to access <c> bool LastCtrlKeyState </c> in a thread-safe manner
		/// </summary>
		public bool LastCtrlKeyState
		{	
			get 
			{ 
				bool retval = false;
				lock(this)
				{
					retval = m_bOldCtrlKeyState;	
				}
				return retval;
			}
			set
			{	
				lock(this)
				{
					m_bOldCtrlKeyState = value;	
				}
			}
		}
		/// <summary>
		///	use this to access <c> bool LastAltKeyState </c> in a thread-safe manner
		/// </summary>
		public bool LastAltKeyState
		{	
			get 
			{ 
				bool retval = false;
				lock(this)
				{
					retval = m_bOldAltKeyState;	
				}
				return retval;
			}
			set
			{	
				lock(this)
				{
					m_bOldAltKeyState = value;	
				}
			}
		}
		/// <summary>
		///	use this to access <c>bool LastF9KeyState</c> in a thread-safe manner
		/// </summary>
		public bool LastF9KeyState
		{	
			get 
			{ 
				bool retval = false;
				lock(this)
				{
					retval = m_bOldF9KeyState;	
				}
				return retval;
			}
			set
			{	
				lock(this)
				{
					m_bOldF9KeyState = value;	
				}
			}
		}
		/// <summary>
		///	use this to access <c>bool m_bKeyboardFocus</c> in a thread-safe manner
		/// </summary>
		public bool VKeyboardFocus
		{	
			get 
			{ 
				bool retval = false;
				lock(this)
				{
					retval = m_bKeyboardFocus;	
				}
				return retval;
			}
			set
			{	
				lock(this)
				{
					m_bKeyboardFocus = value;	
				}
			}
		}
		/// <summary>
		///	use this to access <c> bool LastRun54321KeyState </c> in a thread-safe manner
		/// </summary>
		public bool LastRun54321KeyState
		{	
			get 
			{ 
				bool retval = false;
				lock(this)
				{
					retval = m_bOldRun54321KeyState;	
				}
				return retval;
			}
			set
			{	
				lock(this)
				{
					m_bOldRun54321KeyState = value;	
				}
			}
		}
		/// <summary>
		///	use this to access <c> bool LastBeginKeyState </c> in a thread-safe manner
		/// </summary>
		public bool LastBeginKeyState
		{	
			get 
			{ 
				bool retval = false;
				lock(this)
				{
					retval = m_bOldBeginKeyState;	
				}
				return retval;
			}
			set
			{	
				lock(this)
				{
					m_bOldBeginKeyState = value;	
				}
			}
		}
		/// <summary>
		///	use this to access <c> bool LastEndKeyState </c> in a thread-safe manner
		/// </summary>
		public bool LastEndKeyState
		{	
			get 
			{ 
				bool retval = false;
				lock(this)
				{
					retval = m_bOldEndKeyState;	
				}
				return retval;
			}
			set
			{	
				lock(this)
				{
					m_bOldEndKeyState = value;	
				}
			}
		}
		/// <summary>
		///	use this to access <c> _VideoWindowState </c> in a thread-safe manner
		/// </summary>
		private VideoWindowState videoDisplay_State
		{
			get 
			{ 
				VideoWindowState retval = VideoWindowState.INIT;
				lock(this)
				{
					retval = _VideoWindowState;	
				}
				return retval;
			}
			set
			{
				lock(this)
				{
					_VideoWindowState = value;	
				}
			}
		}
		/// <summary>
		///	use this to access <c>FeatureTracker m_tracker</c> in a thread-safe manner
		/// </summary>
		public FeatureTracker Tracker
		{	
			get 
			{ 
				FeatureTracker retval = null;
				lock(this)
				{
					retval = m_tracker;	
				}
				return retval;
			}
			set
			{	
				lock(this)
				{
					m_tracker = value;	
				}
			}
		}
		/// <summary>
		///	use this to access <c> CameraSource m_camera </c> in a thread-safe manner
		/// </summary>
		public CameraSource Camera
		{	
			get 
			{ 
				CameraSource retval = null;
				lock(this)
				{
					retval = m_camera;	
				}
				return retval;
			}
			set
			{	
				lock(this)
				{
					m_camera = value;	
				}
			}
		}
		public CameraMouseConfig CurrentConfig
		{
			get { return m_config; }
		}
		/// <summary>
		///	use this to access <c>m_videoSize</c> in a thread-safe manner
		/// </summary>
		public Size CurrentVideoSize
		{	
			get 
			{ 
				Size retval = new Size();
				lock(this)
				{
					retval = m_videoSize;	
				}
				return retval;
			}
			set
			{	
				lock(this)
				{
					m_videoSize = value;	
				}
			}
		}
		/// <summary>
		///	use this to access <c>m_imageSize</c> in a thread-safe manner
		/// </summary>
		public Size CurrentImageSize
		{	
			get 
			{ 
				Size retval = new Size();
				lock(this)
				{
					retval = m_imageSize;	
				}
				return retval;
			}
			set
			{	
				lock(this)
				{
					m_imageSize = value;	
				}
			}
		}
		/// <summary>
		///	use this to access <c>m_screenSize</c> in a thread-safe manner
		/// </summary>
		public Size CurrentScreenSize
		{	
			get 
			{ 
				Size retval = new Size();
				lock(this)
				{
					retval = m_screenSize;	
				}
				return retval;
			}
			set
			{	
				lock(this)
				{
					m_screenSize = value;	
				}
			}
		}
		/// <summary>
		///	use this to access <c>m_desktopBounds</c> in a thread-safe manner
		/// </summary>
		public Rectangle CurrentDeskTop
		{	
			get 
			{ 
				Rectangle retval = new Rectangle();
				lock(this)
				{
					retval = m_desktopBounds;	
				}
				return retval;
			}
			set
			{	
				lock(this)
				{
					m_desktopBounds = value;	
				}
			}
		}
		/// <summary>
		///	use this to access <c>TrackingStatus m_featureTrackingStatus</c> in a thread-safe manner
		/// </summary>
		public TrackingStatus FeatureTrackingStatus
		{	
			get 
			{
				TrackingStatus retval;
				lock(this)
				{
					retval = m_featureTrackingStatus;	
				}
				return retval;
			}
			set
			{	
				lock(this)
				{
					m_featureTrackingStatus = value;	
				}
			}
		}
		/// <summary>
		///	use this to access <c>bool m_bEnableVideoDisplayResize</c> in a thread-safe manner
		/// </summary>
		public bool EnableVideoDisplayResize
		{	
			get 
			{ 
				bool retval;
				lock(this)
				{
					retval = m_bEnableVideoDisplayResize;	
				}
				return retval;
			}
			set
			{	
				lock(this)
				{
					m_bEnableVideoDisplayResize = value;	
				}
			}
		}
		/// <summary>
		///	use this to access <c>bool BlockMouseClicks</c> in a thread-safe manner
		/// </summary>
		public bool BlockMouseClicks
		{	
			get 
			{ 
				bool retval = false;
				lock(this)
				{
					retval = BlockMouseClicks_;	
				}
				return retval;
			}
			set
			{	
				lock(this)
				{
					BlockMouseClicks_ = value;	
				}
			}
		}
		/// <summary>
		///	use this to access <c>bool DoubleClicking</c> in a thread-safe manner
		/// </summary>
		public bool DoubleClicking
		{	
			get 
			{ 
				bool retval = false;
				lock(this)
				{
					retval = DoubleClicking_;	
				}
				return retval;
			}
			set
			{	
				lock(this)
				{
					DoubleClicking_ = value;	
				}
			}
		}
		/// <summary>
		///	use this to access <c>bool MouseOverDoubleClickBtn</c> in a thread-safe manner
		/// </summary>
		/// <seealso cref="MouseOverDoubleClickBtn_"/>
		public bool MouseOverDoubleClickBtn
		{	
			get 
			{ 
				bool retval = false;
				lock(this)
				{
					retval = MouseOverDoubleClickBtn_;	
				}
				return retval;
			}
			set
			{	
				lock(this)
				{
					MouseOverDoubleClickBtn_ = value;	
				}
			}
		}
		/// <summary>
		///	use this to access <c>MouseOverVideoDisplay_</c> in a thread-safe manner
		/// </summary>
		public bool MouseOverVideoDisplay
		{	
			get 
			{ 
				bool retval = false;
				lock(this)
				{
					retval = MouseOverVideoDisplay_;	
				}
				return retval;
			}
			set
			{	
				lock(this)
				{
					MouseOverVideoDisplay_ = value;	
				}
			}
		}
		/// <summary>
		///	use this to access <c>MouseOverMainForm_</c> in a thread-safe manner
		/// </summary>
		public bool MouseOverMainForm
		{	
			get 
			{ 
				bool retval = false;
				lock(this)
				{
					retval = MouseOverMainForm_;	
				}
				return retval;
			}
			set
			{	
				lock(this)
				{
					MouseOverMainForm_ = value;	
				}
			}
		}
		/// <summary>
		///	use this to access <c>bool MainFormRequestsAutoTracking_</c> in a thread-safe manner
		/// </summary>
		public bool MainFormRequestsAutoTracking
		{	
			get 
			{ 
				bool retval;
				lock(this)
				{
					retval = MainFormRequestsAutoTracking_;	
				}
				return retval;
			}
			set
			{	
				lock(this)
				{
					MainFormRequestsAutoTracking_ = value;	
				}
			}
		}
		/// <summary>
		///	use this to access <c>bool JustClickedFeatureToTrack</c> in a thread-safe manner
		/// </summary>
		public bool JustClickedFeatureToTrack
		{	
			get 
			{ 
				bool retval;
				lock(this)
				{
					retval = JustClickedFeatureToTrack_;	
				}
				return retval;
			}
			set
			{	
				lock(this)
				{
					JustClickedFeatureToTrack_ = value;	
				}
			}
		}
		/// <summary>
		/// Last cursor target in desktop pixels. CursorControlThread and the control switch write
		/// it; the dwell clicker and the manual-move check read it.
		/// </summary>
		private CvPoint2D32f LastTarget
		{
			get 
			{ 
				CvPoint2D32f retval;
				lock( this )
				{
					retval = LastTarget_;					
				}
				return retval;
			}
			set
			{
				lock( this )
				{
					LastTarget_ = value;					
				}
			}
		}
		public bool ControlCursor
		{
			get 
			{ 
				bool retval = false;
				lock( this )
				{
					retval = ControlCursor_;					
				}
				return retval;
			}
			set
			{
				// Runs inside the form lock. The nested property calls take the same lock again,
				// which C# locks allow on the thread that already holds them.
				lock( this )
				{
					// The change sound plays only on a real transition, not when the same value is
					// set again.
					if (value != ControlCursor_)
					{
						if (CurrentConfig.PlayControlSound)
							_mouseClickSoundPlayer.PlayControlChange();
					}
					// Switching on. Because && binds tighter than ||, the centre branch runs for
					// AutoCenter.None, or for ClickOnFeature right after a click. That branch maps
					// the tracked point to the desktop centre and starts LastTarget there;
					// otherwise the offset keeps the cursor where it already is.
					if (!ControlCursor_ && value)
					{
						if (CurrentConfig.AutoCenterMode == CameraMouseConfig.AutoCenter.None ||
								CurrentConfig.AutoCenterMode == CameraMouseConfig.AutoCenter.ClickOnFeature &&
									JustClickedFeatureToTrack)
						{
							// Cleared so that a later start without a new click maps from the
							// current cursor position.
							JustClickedFeatureToTrack = false;
							ResetOffset(Tracker.Position, ResetOffsetType.CursorAtCenterOfMonitor);
							Rectangle rect = CurrentDeskTop;
							LastTarget = new CvPoint2D32f(rect.X + rect.Width / 2f, rect.Y + rect.Height / 2f);
						}
						else
						{
							ResetOffset(Tracker.Position, ResetOffsetType.CurrentCursorPos);
						}
						// The dwell clicker thread runs only while the camera controls the cursor.
						StartThread("MouseClicker");
					}
					else if (ControlCursor_ && !value)
					{
						StopThread("MouseClicker");
					}
					ControlCursor_ = value;					
				}
			}
		}
		#endregion member properties

		/// <summary>
		/// Reads the user's swapped mouse buttons preference so that clicks are sent to the primary button.
		/// </summary>
		private void ReadMouseButtonsSwapped()
		{
			// The value is read with 'as string', so a missing value or one stored as another type
			// gives null.
			string registryKeyPath = "Control Panel\\Mouse";
			string swapMouseButtonsProperty = "SwapMouseButtons";
			RegistryKey key = Registry.CurrentUser.OpenSubKey(registryKeyPath, true);
			if (key == null)
			{
				MessageBox.Show("Can't find registry key " + swapMouseButtonsProperty);
				return;
			}
			string mouseRightClickReversed = key.GetValue(swapMouseButtonsProperty) as string;
			key.Close();
			// Anything other than the exact text "1", null included, leaves the buttons counted as
			// not swapped.
			if (!string.Equals(mouseRightClickReversed, "1"))
			{
				CurrentConfig.MouseButtonsSwapped = false;
				return;
			}
			CurrentConfig.MouseButtonsSwapped = true;
		}

		private void CreateCameraMotionThread()
		{
			// StartThread catches the exception BaseThread.Start throws for a thread that is still
			// alive, so a second call does not start duplicates.
			StartThread("CursorControl");
			StartThread("TrackingInitialization");
			StartThread("ProcessKiller");
			StartThread("ImageAcquisition");
			StartThread("KeyPressChecker");
		}

		#region event handlers
		/// <summary>
		/// Keeps CurrentImageSize in step with the display, so synthetic clicks aimed at its centre
		/// stay centred.
		/// </summary>
		private void VideoDisplay_SizeChanged(object sender, EventArgs e)
		{
			CurrentImageSize = videoDisplay.Size;
			SetUserInterfaceFontSize();
		}

		private void MainForm_Disposed(object sender, EventArgs e)
		{
			_currentFrameLock.WaitOne();	// the image threads may still be using it
			if (_currentFrame != null)
				_currentFrame.Dispose();
			_currentFrameLock.ReleaseMutex();
		}

		/// <summary>
		/// Restores the start or stop hint that VideoDisplay_MouseEnter replaced.
		/// </summary>
		private void VideoDisplay_MouseLeave(object sender, EventArgs e)
		{
			MouseOverVideoDisplay = false;
			if( null != m_tracker )
			{
				if( m_tracker.IsTracking )
				{
					SetControlMsg();
				}
			}
		}

		private void VideoDisplay_MouseEnter(object sender, EventArgs e)
		{
			MouseOverVideoDisplay = true;
			if( !ControlCursor )
			{
				if( null != m_tracker )
				{
					if( m_tracker.IsTracking )
					{
						SetMessage("You can click on a new feature on the face to track.");
					}
				}
			}
		}

		/// <summary>
		/// Handles real clicks and also synthetic ones from the detection and key threads;
		/// coordinates are in display pixels. It converts them to camera pixels, sets the offset
		/// for the auto-centre mode, retargets the tracker and starts tracking. Any exception is
		/// swallowed.
		/// </summary>
		private void VideoDisplay_MouseDown(object sender, MouseEventArgs e)
		{
			try
			{
				// Ignored while centre or eye detection runs; those threads set BlockMouseClicks
				// and clear it just before their own synthetic click.
				if( BlockMouseClicks )
					return;
				CvPoint2D32f feature_pos = new CvPoint2D32f( e.X, e.Y );
				// With a 640 by 480 camera in a 320 by 240 display the ratio is 2, so a click at
				// (100, 50) becomes camera point (200, 100).
				ScaleDisplayToCamera(ref feature_pos);
				JustClickedFeatureToTrack = true;
				// ClickOnFeature maps the clicked feature to the desktop centre; None keeps the
				// cursor where it is; any other mode leaves the offset unchanged.
				if (CurrentConfig.AutoCenterMode == CameraMouseConfig.AutoCenter.ClickOnFeature)
				{
					ResetOffset(feature_pos, ResetOffsetType.CursorAtCenterOfMonitor);
				}
				else if (CurrentConfig.AutoCenterMode == CameraMouseConfig.AutoCenter.None)
				{
					ResetOffset(feature_pos, ResetOffsetType.CurrentCursorPos);
				}
				m_tracker.SetTarget(feature_pos);
				m_tracker.Track = true;
				if( ThreadStopped("FeatureTracker") )
				 	StartThread("FeatureTracker");
				SetControlMsg();
			}
			catch
			{
			}
		}

		private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Quit is set first so that loops exit on their next check. KillAllThreads only
			// signals the threads and does not wait for them to end.
			Quit = true;
			KillAllThreads();
			OnClosing(e);
		}

		/// <summary>
		/// Opens the settings window beside the main form, or restores and activates the one
		/// already open.
		/// </summary>
		private void SettingsBtn_Click(object sender, EventArgs e)
		{
			if( m_settingsForm == null )
			{
				m_settingsForm = new SettingsForm2(this);
				m_settingsForm.FormClosed += new FormClosedEventHandler(OnSettingsFormClosed);
				m_settingsForm.SourceChanged += new MainForm.SourceChangedHandler(SourceChangerFunction);
				
				// If the form sits in the right half of the screen, settings go to its left with a
				// 10 pixel gap; otherwise they go to its right.
				if (Location.X > CurrentScreenSize.Width / 2)
					m_settingsForm.Location = new Point(Location.X - m_settingsForm.Size.Width - 10, Location.Y);
				else
					m_settingsForm.Location = new Point(Location.X + Size.Width + 10, Location.Y);

				m_settingsForm.Disposed += new EventHandler(OnSettingsFormDisposed);
				m_settingsForm.Show();
				return;
			}
			// restore from minimize if needed
			if( m_settingsForm.WindowState == FormWindowState.Minimized )
				m_settingsForm.WindowState = FormWindowState.Normal;
				
			m_settingsForm.Activate();
		}

		/// <summary>
		/// Stores the new source in the config and runs the switch on a worker thread, because
		/// ChangeSelectedCamera can wait up to 5 seconds for each of three threads.
		/// </summary>
		public void SourceChangerFunction(object sender, SourceChangedEvent e)
		{
			CurrentConfig.ImageSource = e.Moniker;
			StartThread("ChangeCameraSource");
		}

		/// <summary>
		/// Stops the acquisition, tracker and cursor threads in that order, each with a 5 second
		/// limit. It then shows the animation, replaces the tracker and restarts the camera and
		/// threads. StartCamera reads the source from the config.
		/// </summary>
		private void ChangeSelectedCamera(string moniker)
		{
			// Turning control off first also stops the dwell clicker thread.
			ControlCursor = false;
			// If a thread does not stop in time, the switch ends after a message, and threads
			// already stopped stay stopped.
			if( !this.StopThread("ImageAcquisition", 5000) )
			{
				MessageBox.Show("Error changing video source (\"ImageAcquisition\" thread will not stop).", Application.ProductName);
				return;
			}
			if( !this.StopThread("FeatureTracker", 5000) )
			{
				MessageBox.Show("Error changing video source (\"FeatureTracker\" thread will not stop).", Application.ProductName);
				return;
			}
			if( !this.StopThread("CursorControl", 5000) )
			{
				MessageBox.Show("Error changing video source (\"CursorControl\" thread will not stop).", Application.ProductName);
				return;
			}
			
			StartAnimation();
			videoDisplay_State = VideoWindowState.ANIMATE;
			
			Visible_54321_Btn(false);
			VisibleDoubleClickBtn(false);
			VisibleShrinkBtn(false);
			m_tracker.StopAndCleanup();
			m_tracker = null;
			m_tracker = new FeatureTracker(this);

			bool success = StartCamera();
			// If the camera fails to start, the animation stays and no threads are restarted.
			if (!success)
				return;

			StartThread("CursorControl");
			StartThread("ImageAcquisition");
			StartThread("TrackingInitialization");
		}

		private void OnSettingsFormClosed(object sender, FormClosedEventArgs e)
		{
			// Applies display choices that may have changed in the settings window.
			shrinkMainFormBtn.Visible = EnableVideoDisplayResize;
			doubleClickBtn.Visible = m_config.ShowDoubleClickButton;
		}

		/// <summary>
		/// when settings window closed, set reference to NULL so that we don't try disposing twice
		/// </summary>
		private void OnSettingsFormDisposed(object sender, EventArgs e)
		{
			m_settingsForm = null;
		}

		/// <summary>
		/// ImageAnimator calls OnFrameChanged as the GIF advances; that invalidates the display, so
		/// HandleAnimatePaint draws the next frame.
		/// </summary>
		private void StartAnimation()
		{
			ImageAnimator.Animate(indicatorGifImg, new EventHandler(OnFrameChanged));
			SetPaintHandler(PaintHandlerType.ANIMATION);
		}

		private void HandleAnimatePaint(object sender, PaintEventArgs e)
		{
			int centerX = videoDisplay.Size.Width / 2;
			int centerY = videoDisplay.Size.Height / 2;
			int imageWidth = indicatorGifImg.Size.Width;
			int imageHeight = indicatorGifImg.Size.Height;
			// Registers the animation if painting was switched here without StartAnimation.
			if (videoDisplay_State != VideoWindowState.ANIMATE)
			{
				ImageAnimator.Animate(indicatorGifImg, new EventHandler(OnFrameChanged));
				videoDisplay_State = VideoWindowState.ANIMATE;
			}
			// Moves the GIF to its current frame before drawing it centred in the display.
			ImageAnimator.UpdateFrames();
			e.Graphics.DrawImage(indicatorGifImg, centerX - imageWidth / 2, centerY - imageHeight / 2, imageWidth, imageHeight);
		}

		/// <summary>
		/// Draws a red box at the frame centre and a countdown number straight into the shared
		/// frame, under the frame lock. It then scales the frame into the display.
		/// </summary>
		private void CenterSelect_Paint(object sender, PaintEventArgs e)
		{
			_currentFrameLock.WaitOne();
			Graphics g = Graphics.FromImage(_currentFrame);
			int boxWidth = (int)(CAMERA_FIELD_OF_VISION * m_camera.FrameSize.Width);
			int boxHeight = (int)(TARGET_FIELD_OF_VISION * m_camera.FrameSize.Height);
			// The centre comes from CurrentVideoSize, the camera frame size, because the drawing
			// is done in frame pixels, not display pixels.
			int x = (int)(CurrentVideoSize.Width / 2f);
			int y = (int)(CurrentVideoSize.Height / 2f);
			g.DrawRectangle(RedPen, x - boxWidth / 2, y - boxHeight / 2, boxWidth, boxHeight);
			if (myBrush == null)
			{
				myBrush = new SolidBrush(Color.Yellow);
			}
			// Countdown from expireTimer: at 0.3 s elapsed, (int)(5 - 0.3 + 1) gives 5; at 4.5 s
			// it gives 1; after 5 s no number is drawn.
			TimeSpan elapsed = DateTime.Now - expireTimer;
			if (elapsed.TotalSeconds <= 5d)
			{
				int secondsLeft = (int)(5d - elapsed.TotalSeconds + 1d);
				string countdown = secondsLeft.ToString();
				// The form's Graphics is used only to measure the text; the number is drawn on the
				// frame, centred just above the box.
				using (Graphics formGraphics = CreateGraphics())
				{
					SizeF textSize = formGraphics.MeasureString(countdown, myFont);
					x -= (int)(textSize.Width / 2f);
					y -= (int)(boxHeight / 2 + textSize.Height);
					PointF textPos = new PointF(x, y);
					g.DrawString(countdown, myFont, myBrush, textPos);
				}
			}
			g.Dispose();
			e.Graphics.DrawImage(_currentFrame, 0, 0, videoDisplay.Size.Width, videoDisplay.Size.Height);
			_currentFrameLock.ReleaseMutex();
		}

		/// <summary>
		/// Paint handler for normal tracking. Under the frame lock it draws an optional yellow
		/// centre marker and, while tracking, a green box around the tracker position into the
		/// frame, then scales the frame into the display. Exceptions are swallowed, and the finally
		/// releases the lock, also on the early return.
		/// </summary>
		public void TrackingPaint(object sender, PaintEventArgs e)
		{
			_currentFrameLock.WaitOne();
			Graphics g;
			RectangleF box = new RectangleF();
			try
			{
				try
				{
					if (_currentFrame == null)
					{
						return;
					}
					g = Graphics.FromImage(_currentFrame);
					box.Width = CAMERA_FIELD_OF_VISION * m_camera.FrameSize.Width;
					box.Height = TARGET_FIELD_OF_VISION * m_camera.FrameSize.Height;
					// The marker is one third of the box: a 12 by 12 box gives a 4 by 4 marker
					// centred on the frame.
					if (CurrentConfig.CenterSelectEnabled)
					{
						if (CurrentConfig.ShowCenterTarget)
						{
							int x = CurrentVideoSize.Width / 2;
							int y = CurrentVideoSize.Height / 2;
							int w = (int)box.Width / 3;
							int h = (int)box.Height / 3;
							x -= w / 2;
							y -= h / 2;
							g.FillRectangle(Brushes.Yellow, x, y, w, h);
						}
					}
					if (m_tracker.IsTracking)
					{
						CvPoint2D32f pos = m_tracker.Position;
						// Clamping keeps the box centre at least 3 pixels from the left and top
						// edges and 5 from the right and bottom.
						pos = ClampToFrame(pos);
						int boxWidth = (int)box.Width;
						int boxHeight = (int)box.Height;
						int left = (int)pos.x - boxWidth / 2;
						int top = (int)pos.y - boxHeight / 2;
						g.DrawRectangle(GreenPen, left, top, boxWidth, boxHeight);
					}
					g.Dispose();
					e.Graphics.DrawImage(_currentFrame, 0, 0, videoDisplay.Size.Width, videoDisplay.Size.Height);
				}
				catch (Exception)
				{
				}
			}
			finally
			{
				_currentFrameLock.ReleaseMutex();
			}
		}

		/// <summary>
		/// Toggles double-click mode; MouseClickerThread switches it off again after its next dwell
		/// click in that mode.
		/// </summary>
		private void doubleClickBtn_Click(object sender, EventArgs e)
		{
			DoubleClicking = !DoubleClicking;
			if (DoubleClicking)
			{
				doubleClickBtn.BackgroundImage = doubleClickEnable;
				return;
			}
			doubleClickBtn.BackgroundImage = doubleClickDisable;
		}

		private void doubleClickBtn_MouseEnter(object sender, EventArgs e)
		{
			MouseOverDoubleClickBtn = true;
		}

		private void doubleClickBtn_MouseLeave(object sender, EventArgs e)
		{
			MouseOverDoubleClickBtn = false;
		}

		/// <summary>
		/// Starts the timed auto-centre routine; CenterDetectThread enables the button again when
		/// it finishes or cannot get video.
		/// </summary>
		private void runRoutineBtn_Click(object sender, EventArgs e)
		{
			runRoutineBtn.Enabled = false;
			StopControl();
			MainFormRequestsAutoTracking = true;
			StartThread("CenterDetect");
		}

		private void SetDoubleClickImage(bool enabled)
		{
			if (InvokeRequired)
			{
				Invoke(new FunctionInvoker<bool>(SetDoubleClickImage), new object[1] {enabled});
				return;
			}
			if (enabled)
			{
				doubleClickBtn.BackgroundImage = doubleClickEnable;
				return;
			}
			doubleClickBtn.BackgroundImage = doubleClickDisable;
		}

		/// <summary>
		/// Switches between the full form and a 160 by 120 always-on-top view with the control
		/// panel hidden. The full layout is saved on the way down and restored on the way up, and
		/// the button row is then placed under the video.
		/// </summary>
		private void toggleShrinkMainFormBtn_Click(object sender, EventArgs e)
		{
			if (!EnableVideoDisplayResize)
			{
				return;
			}
			int x, y;
			Size smallSize = new Size();
			if (m_formShrunk)
			{
				m_formShrunk = !m_formShrunk;
				videoDisplay.Size = oldImageSize;
				videoDisplay.Location = oldLocation;
				Size = oldSize;
				TopMost = false;
				controlPanel.Visible = true;
				growMainFormBtn.Visible = false;
				x = videoDisplay.Location.X + videoDisplay.Width - shrinkMainFormBtn.Width;
				y = videoDisplay.Location.Y + videoDisplay.Height + 8;
			}
			else
			{
				m_formShrunk = !m_formShrunk;
				oldSize = Size;
				oldImageSize = videoDisplay.Size;
				oldLocation = videoDisplay.Location;
				smallSize.Width = 160;
				smallSize.Height = 120;
				videoDisplay.Size = smallSize;
				videoDisplay.Location = new Point(16, 5);
				// The small form is 200 wide and 170 plus the button height tall; with a 33 pixel
				// button that is 200 by 203.
				Size = new Size(smallSize.Width + 40, smallSize.Height + 50 + shrinkMainFormBtn.Size.Height);
				controlPanel.Visible = false;
				TopMost = true;
				x = videoDisplay.Location.X + videoDisplay.Width - growMainFormBtn.Width;
				y = videoDisplay.Location.Y + videoDisplay.Height + 2;
				growMainFormBtn.Location = new Point(x, y);
				growMainFormBtn.Visible = true;
			}
			// Dividing by 2.25 instead of 2 moves the button right of centre: a 57 pixel button is
			// offset 25 instead of 28.
			x = videoDisplay.Location.X + videoDisplay.Width / 2 - (int)(runRoutineBtn.Width / 2.25f);
			runRoutineBtn.Location = new Point(x, y);
			doubleClickBtn.Location = new Point(videoDisplay.Location.X, y);
			Invalidate();
			// The display size has changed, so the camera-to-display ratios used for click mapping
			// must be computed again.
			ComputeVideoRatios();
		}
		#endregion event handlers

		#region threads
		/// <summary>
		/// Hashtable.Add throws on a duplicate name and the exception is ignored, so the thread
		/// registered first under a name is kept.
		/// </summary>
		public void AddThread(BaseThread T)
		{
			try
			{
				m_threads.Add(T.Name, T);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// An unknown name does nothing. An exception from Start, thrown when the thread is still
		/// alive, is swallowed.
		/// </summary>
		public void StartThread(string key)
		{
			try
			{
				BaseThread thread = (BaseThread)m_threads[key];
				if (thread != null)
				{
					thread.Start();
				}
			}
			catch (Exception)
			{
			}
		}

		public void StopThread(string key)
		{
			StopThread(key, BaseThread.NO_TIMEOUT);
		}

		/// <summary>
		/// With NO_TIMEOUT it only signals and returns true. With a timeout it returns whether the
		/// thread ended in time. An unknown name or an exception also returns true.
		/// </summary>
		public bool StopThread(string key, int timeout_ms)
		{
			try
			{
				BaseThread thread = (BaseThread)m_threads[key];
				if (thread != null)
				{
					if (timeout_ms == BaseThread.NO_TIMEOUT)
					{
						thread.Stop();
					}
					else
					{
						return thread.Stop(timeout_ms);
					}
				}
			}
			catch (Exception)
			{
			}
			return true;
		}

		/// <summary>
		/// Returns false for an unknown name, so a caller that starts a thread only when it is
		/// stopped does nothing for a name that was never registered.
		/// </summary>
		public bool ThreadStopped(string key)
		{
			bool stopped = false;
			try
			{
				BaseThread thread = (BaseThread)m_threads[key];
				if (thread != null)
				{
					stopped = thread.Stopped();
				}
			}
			catch (Exception)
			{
			}
			return stopped;
		}

		/// <summary>
		/// Signals each registered thread to quit, without waiting for any of them.
		/// </summary>
		private void KillAllThreads()
		{
			foreach (string key in m_threads.Keys)
			{
				StopThread(key);
			}
		}
		#endregion threads

		/// <summary>
		/// Removes each handler before adding it, so repeated StartCamera calls leave one handler
		/// per event instead of stacking duplicates.
		/// </summary>
		private void RegisterVideoDisplayEvents()
		{
			videoDisplay.MouseDown -= new MouseEventHandler(VideoDisplay_MouseDown);
			videoDisplay.MouseEnter -= new EventHandler(VideoDisplay_MouseEnter);
			videoDisplay.MouseLeave -= new EventHandler(VideoDisplay_MouseLeave);
			videoDisplay.MouseDown += new MouseEventHandler(VideoDisplay_MouseDown);
			videoDisplay.MouseEnter += new EventHandler(VideoDisplay_MouseEnter);
			videoDisplay.MouseLeave += new EventHandler(VideoDisplay_MouseLeave);
		}

		/// <summary>
		/// Inverse of ScaleDisplayToCamera: with ratio 2, camera point (200, 100) becomes display
		/// point (100, 50).
		/// </summary>
		private void ScaleCameraToDisplay(ref CvPoint2D32f p)
		{
			p.x = p.x / m_camImgToShowImgRatio.X;
			p.y = p.y / m_camImgToShowImgRatio.Y;
		}

		private void ScaleDisplayToCamera(ref CvPoint2D32f p)
		{
			p.x = p.x * m_camImgToShowImgRatio.X;
			p.y = p.y * m_camImgToShowImgRatio.Y;
		}

		/// <summary>
		/// Copies the latest camera frame into the pixel buffer of _currentFrame under the frame
		/// lock, then flips it. Failures are swallowed, and the finally releases the lock.
		/// </summary>
		private void GrabFrame()
		{
			Rectangle rect = new Rectangle();
			try
			{
				try
				{
					_currentFrameLock.WaitOne();
					rect = new Rectangle(0, 0, _currentFrame.Width, _currentFrame.Height);
					BitmapData data = _currentFrame.LockBits(rect, ImageLockMode.ReadWrite, _currentFrame.PixelFormat);
					// The camera writes straight into the locked buffer; UnlockBits must come
					// before RotateFlip touches the bitmap.
					m_camera.GrabFrame(data.Scan0);
					_currentFrame.UnlockBits(data);
					// With FlipImage set, Rotate180FlipX equals a vertical flip alone. Without it,
					// the two flips below together turn the image 180 degrees.
					if (CurrentConfig.FlipImage)
					{
						_currentFrame.RotateFlip(RotateFlipType.Rotate180FlipX);
					}
					else
					{
						// Rotate180FlipNone as two flips: libgdiplus (Mono) double-frees on it once the bitmap has been drawn.
						_currentFrame.RotateFlip(RotateFlipType.RotateNoneFlipX);
						_currentFrame.RotateFlip(RotateFlipType.RotateNoneFlipY);
					}
				}
				catch
				{
				}
			}
			finally
			{
				_currentFrameLock.ReleaseMutex();
			}
		}

		/// <summary>
		/// Uses BeginInvoke, so the acquisition thread does not wait for the paint. The paint
		/// handler takes the frame lock itself, and the caller has released it before calling this.
		/// </summary>
		private void RefreshVideoDisplay()
		{
			if (videoDisplay.InvokeRequired)
			{
				BeginInvoke(new IndInvoker(RefreshVideoDisplay));
				return;
			}
			videoDisplay.Refresh();
		}

		/// <summary>
		/// Called by ImageAnimator when the GIF advances; invalidating the display triggers
		/// HandleAnimatePaint.
		/// </summary>
		private void OnFrameChanged(object sender, EventArgs e)
		{
			videoDisplay.Invalidate();
		}

		#region messages
		/// <summary>
		/// Black text; unlike the two-argument overload, it leaves the second message line as it
		/// is.
		/// </summary>
		public void SetMessage(string msg)
		{
			if (InvokeRequired)
			{
				Invoke(new FunctionInvoker<string>(SetMessage), new object[1] {msg});
				return;
			}
			userMessageLbl.ForeColor = Color.Black;
			userMessageLbl.Text = msg;
		}

		/// <summary>
		/// Also clears and hides the second line, so a message set here replaces both lines.
		/// </summary>
		public void SetMessage(string msg, Color c)
		{
			if (InvokeRequired)
			{
				Invoke(new FunctionInvoker<string, Color>(SetMessage), new object[2] {msg, c});
				return;
			}
			userMessageLbl.Text = msg;
			userMessageLbl.ForeColor = c;
			userMessage2.Text = "";
			userMessage2.Visible = false;
		}

		public void SetMessage2(string msg, Color c)
		{
			if (InvokeRequired)
			{
				Invoke(new FunctionInvoker<string, Color>(SetMessage2), new object[2] {msg, c});
				return;
			}
			userMessage2.Text = msg;
			userMessage2.ForeColor = c;
			userMessage2.Visible = true;
		}

		/// <summary>
		/// Builds the hint for stopping control while the camera has the cursor, or for starting it
		/// otherwise, joining the enabled methods with commas. Example: Ctrl, key F9 and mouse move
		/// all enabled give "Ctrl key, F9 key, Move mouse by hand".
		/// </summary>
		public void SetControlMsg()
		{
			string msg = "";
			string keyDescription = "";
			if (ControlCursor)
			{
				msg = "To stop Camera Mouse control:" + Environment.NewLine;
				if (m_config.StopWithCtrl)
				{
					msg = msg + CTRL_KEY_DESCRIPTION;
				}
				if (m_config.StopWithKey)
				{
					if (msg.IndexOf(CTRL_KEY_DESCRIPTION) != -1)
					{
						msg = msg + ", ";
					}
					keyDescription = CurrentConfig.StopKey + " key";
					msg = msg + keyDescription;
				}
				if (m_config.StopOnMouseMove)
				{
					// A comma is added only when some method already precedes it in the message.
					if (keyDescription.Length > 0 && msg.IndexOf(keyDescription) != -1 || msg.IndexOf(CTRL_KEY_DESCRIPTION) != -1)
					{
						msg = msg + ", ";
					}
					msg = msg + "Move mouse by hand";
				}
				SetMessage(msg, Color.Black);
				return;
			}
			// When the camera does not have control and the main label is empty, it is left empty.
			if (string.Equals(userMessageLbl.Text, string.Empty))
			{
				return;
			}
			msg = "To start Camera Mouse control:" + Environment.NewLine;
			if (m_config.StartWithCtrl)
			{
				msg = msg + CTRL_KEY_DESCRIPTION;
			}
			if (m_config.StartWithKey)
			{
				if (msg.IndexOf(CTRL_KEY_DESCRIPTION) != -1)
				{
					msg = msg + ", ";
				}
				keyDescription = CurrentConfig.StartKey + " key";
				msg = msg + keyDescription;
			}
			if (m_config.AutoStart)
			{
				if (keyDescription.Length > 0 && msg.IndexOf(keyDescription) != -1 || msg.IndexOf(CTRL_KEY_DESCRIPTION) != -1)
				{
					msg = msg + ", ";
				}
				msg = msg + "Auto start ";
			}
			SetMessage(msg, Color.Black);
		}
		#endregion messages

		#region setup functions
		/// <summary>
		/// Pushes the current settings into the settings window, if one is open.
		/// </summary>
		public void SynchSettings()
		{
			if (m_settingsForm != null)
			{
				m_settingsForm.SynchSettings();
			}
		}

		/// <summary>
		/// A missing file is first written from defaults. A file that fails to load falls back to
		/// defaults in memory only, and the file on disk is not overwritten.
		/// </summary>
		private void InitializeConfig()
		{
			if (m_config == null)
			{
				m_config = new CameraMouseConfig();
			}
			if (!File.Exists(m_config.FileName))
			{
				m_config.SetDefaults();
				m_config.Save();
			}
			if (!m_config.Load())
			{
				m_config.SetDefaults();
			}
		}

		/// <summary>
		/// Reloads from another path; a path with no file gets a new defaults file written there.
		/// </summary>
		public void LoadConfig(string path)
		{
			m_config.FileName = path;
			InitializeConfig();
		}

		public void SaveConfig()
		{
			CurrentConfig.Save();
		}

		/// <summary>
		/// Bounding rectangle of the working areas of the primary screen, or of all screens when
		/// UseAllMonitors is set. Example: two 1920 by 1040 working areas at (0, 0) and (1920, 0)
		/// give (0, 0, 3840, 1040).
		/// </summary>
		public void ComputeCurrentScreenSize()
		{
			int maxX = int.MinValue;
			int minX = int.MaxValue;
			int maxY = int.MinValue;
			int minY = int.MaxValue;
			foreach (Screen s in Screen.AllScreens)
			{
				if (s.Primary || CurrentConfig.UseAllMonitors)
				{
					int rectX = s.WorkingArea.X + s.WorkingArea.Width;
					maxX = rectX > maxX ? rectX : maxX;

					rectX = s.WorkingArea.X;
					minX = rectX < minX ? rectX : minX;

					int rectY = s.WorkingArea.Y + s.WorkingArea.Height;
					maxY = rectY > maxY ? rectY : maxY;

					rectY = s.WorkingArea.Y;
					minY = rectY < minY ? rectY : minY;
				}
			}
			Rectangle totalSize = new Rectangle();
			totalSize.X = minX;
			totalSize.Y = minY;
			totalSize.Width = maxX - minX;
			totalSize.Height = maxY - minY;
			CurrentDeskTop = totalSize;
		}

		/// <summary>
		/// Opens a camera and prepares the frame buffer. It releases any previous camera and frame,
		/// then picks the source: the configured one if connected, the only one if there is one,
		/// else the user's choice. It starts the camera, sizes the ratios and fonts to its frame
		/// and switches painting to tracking. It returns false when no source exists or the dialog
		/// closes with no selection.
		/// </summary>
		private bool StartCamera()
		{
			ComputeCurrentScreenSize();
			// Primary screen size, which ToAbsolute uses to normalize cursor coordinates.
			CurrentScreenSize = new Size(User32.GetSystemMetrics(User32.CX_SCREEN), User32.GetSystemMetrics(User32.CY_SCREEN));
			CurrentImageSize = videoDisplay.Size;

			if (m_camera != null)
			{
				m_camera.Stop();
				m_camera.Dispose();
				m_camera = null;
			}

			// The frame is disposed under the lock because paint handlers and worker threads may
			// be reading it.
			_currentFrameLock.WaitOne();

			if( _currentFrame != null )
			{
				_currentFrame.Dispose();
				_currentFrame = null;
			}

			_currentFrameLock.ReleaseMutex();
			List<CameraSource.Device> monikers = CameraSource.GetSources();
			if (monikers.Count == 0)
			{
				return false;
			}
			if (CheckConfigForOneToStart(monikers, m_config.ImageSource))
			{
				m_camera = new CameraSource(m_config.ImageSource);
			}
			else if (monikers.Count == 1)
			{
				CameraSource.Device device = monikers[0];
				m_camera = new CameraSource(device.Moniker);
			}
			else
			{
				CameraSelector cameraSelector = new CameraSelector(monikers);
				// Modal dialog; the choice is saved in the config, so the next start opens the
				// same camera without asking.
				cameraSelector.ShowDialog();
				if( cameraSelector.Selection != "" )
				{
					m_camera = new CameraSource(cameraSelector.Selection);
					m_config.ImageSource = cameraSelector.Selection;
				}
				else
				{
					return false;
				}
			}

			m_camera.Start(m_config.AutoCameraRestart);
			m_config.VideoSourceName = m_camera.GetDisplayName();
			CurrentVideoSize = m_camera.FrameSize;
			ComputeVideoRatios();
			SetUserInterfaceFontSize();

			_currentFrameLock.WaitOne();

			if( _currentFrame == null )
			{
				// Allocated at the camera's frame size, so LockBits exposes a buffer with the
				// frame's dimensions.
				_currentFrame = new Bitmap(m_camera.FrameSize.Width, m_camera.FrameSize.Height, PixelFormat.Format24bppRgb);
			}

			_currentFrameLock.ReleaseMutex();

			RegisterVideoDisplayEvents();
			SetPaintHandler(PaintHandlerType.TRACKING);
			EnableVideoDisplayResize = true;

			return true;
		}

		/// <summary>
		/// </summary>
		/// <param name="monikers"></param>
		/// <param name="selection">moniker of the configured video source.</param>
		/// <returns>true if we wish to set camera without user selection.</returns>
		private bool CheckConfigForOneToStart(List<CameraSource.Device> monikers, string selection)
		{
			bool foundIt = false;
			foreach (CameraSource.Device moniker in monikers)
			{
				if (string.Equals(moniker.Moniker, selection))
				{
					foundIt = true;
					break;
				}
			}
			return foundIt;
		}

		/// <summary>
		/// Derives the mapping constants: camera-to-display ratios, half frame size,
		/// desktop-to-frame ratios and desktop centre. Example: a 320 by 240 frame and a 1920 by
		/// 1080 desktop at (0, 0) give ratios 960/160 = 6 and 540/120 = 4.5, and centre (960, 540).
		/// </summary>
		public void ComputeVideoRatios()
		{
			float xv = m_camera.FrameSize.Width;
			float xd = videoDisplay.Size.Width;
			m_camImgToShowImgRatio.X = xv / xd;	// horizontal ratio between video and display size
			float yv = m_camera.FrameSize.Height;
			float yd = videoDisplay.Size.Height;
			m_camImgToShowImgRatio.Y = yv / yd;	// vertical ratio between video and display size

			// image center
			imgHalfWidth = CurrentVideoSize.Width / 2f;
			imgHalfHeight = CurrentVideoSize.Height / 2f;

			// desktop half size
			fovHalfWidth = CurrentDeskTop.Width / 2f;
			fovHalfHeight = CurrentDeskTop.Height / 2f;
			camera_track_area_width_ratio = fovHalfWidth / imgHalfWidth;
			camera_track_area_height_ratio = fovHalfHeight / imgHalfHeight;

			// desktop center
			fovHalfWidth = CurrentDeskTop.X + fovHalfWidth;
			// The half sizes are overwritten only after the ratios were taken from them; from here
			// on they hold the desktop centre, desktop X and Y included.
			fovHalfHeight = CurrentDeskTop.Y + fovHalfHeight;
		}

		/// <summary>
		/// Gives the cursor back to the hand mouse only if the camera had it, so repeated calls do
		/// not replay the change sound.
		/// </summary>
		private void StopControl()
		{
			if (ControlCursor)
			{
				ControlCursor = false;
				ControlIndicator("Control: Mouse");
			}
		}

		/// <summary>
		/// Loads embedded images by manifest name, leaving a field null when its resource is
		/// missing. The disabled double-click image and the normal shrink image are taken from the
		/// designer's buttons.
		/// </summary>
		private void GetImageResource()
		{
			Assembly assembly = Assembly.GetExecutingAssembly();
			Stream stream = assembly.GetManifestResourceStream("CameraMouse.UserInterface.indicator.gif");
			if (stream != null)
			{
				indicatorGifImg = Image.FromStream(stream);
			}
			stream = assembly.GetManifestResourceStream("CameraMouse.UserInterface.FormMaxBox.bmp");
			if (stream != null)
			{
				maxIcon = Image.FromStream(stream);
			}
			doubleClickDisable = doubleClickBtn.BackgroundImage;
			stream = assembly.GetManifestResourceStream("CameraMouse.UserInterface.double_click_enabled_small.bmp");
			if (stream != null)
			{
				doubleClickEnable = Image.FromStream(stream);
			}
			normalShrinkBtn = shrinkMainFormBtn.BackgroundImage;
		}

		/// <summary>
		/// Example in a 320 by 240 frame: (-4, 250) becomes (3, 235).
		/// </summary>
		private CvPoint2D32f ClampToFrame(CvPoint2D32f p)
		{
			if (p.x < 3f)
			{
				p.x = 3f;
			}
			if (p.x > m_camera.FrameSize.Width - 5)
			{
				p.x = m_camera.FrameSize.Width - 5;
			}
			if (p.y < 3f)
			{
				p.y = 3f;
			}
			if (p.y > m_camera.FrameSize.Height - 5)
			{
				p.y = m_camera.FrameSize.Height - 5;
			}
			return p;
		}

		/// <summary>
		/// Polls the device list every half second until the form quits. If the count drops and the
		/// configured source is gone, or no device is left, it stops acquisition and control, hides
		/// the form, tells the user and closes it. If devices appear where there were none, it
		/// starts the camera and threads. An exception ends the poll, and CameraWatcherThread calls
		/// this again.
		/// </summary>
		private void WatchCameras()
		{
			try
			{
				List<CameraSource.Device> sources = CameraSource.GetSources();
				int lastCount = sources.Count;
				while (!Quit)
				{
					sources = CameraSource.GetSources();
					int count = sources.Count;
					if (count < lastCount)
					{
						// A drop in the count that leaves the configured camera connected is
						// ignored.
						if (count > 0)
						{
							bool sourceStillThere = false;
							foreach (CameraSource.Device device in sources)
							{
								if (string.Equals(m_config.ImageSource, device.Moniker))
								{
									sourceStillThere = true;
									break;
								}
							}
							if (sourceStillThere)
							{
								lastCount = count;
								Thread.Sleep(500);
								continue;
							}
						}
						StopThread("ImageAcquisition");
						m_tracker.Track = false;
						StopControl();
						HideForm();
						PrintMessageBox(Application.ProductName + " has closed because the video source has been disconnected.", Application.ProductName);
						CloseForm(this, EventArgs.Empty);
					}
					else if (lastCount == 0 && count > 0)
					{
						if (StartCamera())
						{
							CreateCameraMotionThread();
							SetMessage(PLEASE_CLICK_TF, SystemColors.HotTrack);
						}
					}
					// Shown again on each poll while no device is connected.
					if (count == 0)
					{
						SetMessage(NO_SOURCES_FOUND);
					}
					lastCount = count;
					Thread.Sleep(500);
				}
			}
			catch (Exception)
			{
			}
		}
		#endregion setup functions

		#region cursor mapping
		/// <summary>
		/// Maps an image point to desktop pixels. It adds the offset, takes the distance from the
		/// frame centre, scales it by gain times the desktop-to-frame ratio, then adds the desktop
		/// centre. Example with ratios 6 and 4.5, gains 1 and zero offset: (170, 110) maps to (960
		/// + 60, 540 - 45) = (1020, 495).
		/// </summary>
		private CvPoint2D32f ImageToScreen(CvPoint2D32f p)
		{
			lock (this)
			{
				p.x = p.x + m_offset.x;
				p.y = p.y + m_offset.y;
				p.x = (imgHalfWidth - p.x) * (m_config.HorizontalGain * camera_track_area_width_ratio) * -1f;
				p.x = p.x + fovHalfWidth;
				p.y = -1f * (imgHalfHeight - p.y) * (m_config.VerticalGain * camera_track_area_height_ratio);
				p.y = p.y + fovHalfHeight;
			}
			return p;
		}

		/// <summary>
		/// Inverse of ImageToScreen without the offset; with the same numbers, desktop (1020, 495)
		/// returns image point (170, 110).
		/// </summary>
		private PointF ScreenToImage(PointF p)
		{
			PointF result = new PointF();
			lock (this)
			{
				result.X = (p.X - fovHalfWidth) / (m_config.HorizontalGain * camera_track_area_width_ratio);
				result.X = result.X + imgHalfWidth;
				result.Y = (p.Y - fovHalfHeight) / (m_config.VerticalGain * camera_track_area_height_ratio);
				result.Y = result.Y + imgHalfHeight;
			}
			return result;
		}

		/// <summary>
		/// Maps the tracked point, blends it with the last target by Smoothing and clamps it inside
		/// the desktop margins. Each clamp also moves m_offset one pixel back toward the inside, so
		/// holding the head past an edge slowly shifts the mapping. Example: smoothing 0.25, new x
		/// 1020, last x 960 gives 0.25 * 1020 + 0.75 * 960 = 975.
		/// </summary>
		public CvPoint2D32f ComputeCursorTarget(CvPoint2D32f cur, CvPoint2D32f last)
		{
			float smoothing = m_config.Smoothing;
			cur = ImageToScreen(cur);
			cur.x = cur.x * smoothing + last.x * (1f - smoothing);
			cur.y = cur.y * smoothing + last.y * (1f - smoothing);
			// Margins are fractions of the desktop size: a left margin of 0.1 on a 1920 wide
			// desktop at x 0 makes 192 the leftmost allowed target.
			float right = CurrentDeskTop.X + (1f - m_config.RightMargin) * CurrentDeskTop.Width;
			float left = CurrentDeskTop.X + m_config.LeftMargin * CurrentDeskTop.Width;
			float top = CurrentDeskTop.Y + m_config.TopMargin * CurrentDeskTop.Height;
			float bottom = CurrentDeskTop.Y + (1f - m_config.BottomMargin) * CurrentDeskTop.Height;
			if (cur.x > right)
			{
				m_offset.x = m_offset.x + -1f;
				cur.x = right;
			}
			else if (cur.x < left)
			{
				m_offset.x = m_offset.x + 1f;
				cur.x = left;
			}
			if (cur.y > bottom)
			{
				m_offset.y = m_offset.y + -1f;
				cur.y = bottom;
			}
			else if (cur.y < top)
			{
				m_offset.y = m_offset.y + 1f;
				cur.y = top;
			}
			return cur;
		}

		/// <summary>
		/// Chooses m_offset so that the given image point maps either to the desktop centre or to
		/// the current cursor position, then turns tracking on. Example, centre case with a 320 by
		/// 240 frame: a feature at (200, 100) gives offset (-40, 20). The feature then counts as
		/// (160, 120), which ImageToScreen maps to the desktop centre.
		/// </summary>
		public void ResetOffset(CvPoint2D32f p, ResetOffsetType offsetType)
		{
			User32.POINT cursor;
			PointF cursorInImage;
			lock (this)
			{
				if (offsetType == ResetOffsetType.CursorAtCenterOfMonitor)
				{
					m_offset.x = imgHalfWidth - p.x;
					m_offset.y = imgHalfHeight - p.y;
				}
				else if (offsetType == ResetOffsetType.CurrentCursorPos)
				{
					User32.GetCursorPos(out cursor);
					// ScreenToImage ignores the offset, so the offset is just the gap between the
					// cursor's position in image terms and the feature.
					cursorInImage = ScreenToImage(new PointF(cursor.X, cursor.Y));
					m_offset.x = cursorInImage.X - p.x;
					m_offset.y = cursorInImage.Y - p.y;
				}
				m_tracker.Track = true;
			}
		}
		#endregion cursor mapping

		#region help functions
		/// <summary>
		/// Do all UI font sizes here.
		/// </summary>
		private void SetUserInterfaceFontSize()
		{
			// Scale is frame width over 320: a 640 wide frame gives 2, a 4 pixel pen and a 36
			// point font; a frame 160 or less wide gives at most 0.5 and a 1 pixel pen.
			m_fontScale = CurrentVideoSize.Width / 320f;
			if (m_fontScale >= 2f)
				GreenPen.Width = 4f;
			else if (m_fontScale <= 0.5f)
				GreenPen.Width = 1f;
			else 
				GreenPen.Width = 2f;

			int fontSize = m_fontScale >= 2f ? 36 : 18;
			// The previous font is disposed before it is replaced, because each Font holds a GDI
			// handle.
			if (myFont != null)
				myFont.Dispose();
			myFont = new Font(this.Font.FontFamily, fontSize);
		}
		#endregion help functions

		/// <summary>
		/// Designer components are disposed only on explicit disposal, not on the finalizer path.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
			this.controlPanel = new System.Windows.Forms.Panel();
			this.shrinkMainFormBtn = new System.Windows.Forms.Button();
			this.userMessageLbl = new System.Windows.Forms.Label();
			this.controlIndLabel = new System.Windows.Forms.Label();
			this.settingsBtn = new System.Windows.Forms.Button();
			this.runRoutineBtn = new System.Windows.Forms.Button();
			this.videoDisplay = new System.Windows.Forms.PictureBox();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.growMainFormBtn = new System.Windows.Forms.Button();
			this.doubleClickBtn = new System.Windows.Forms.Button();
			this.userMessage2 = new System.Windows.Forms.Label();
			this.controlPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.videoDisplay)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.SuspendLayout();
			// 
			// controlPanel
			// 
			this.controlPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.controlPanel.Controls.Add(this.shrinkMainFormBtn);
			this.controlPanel.Controls.Add(this.userMessageLbl);
			this.controlPanel.Controls.Add(this.controlIndLabel);
			this.controlPanel.Controls.Add(this.settingsBtn);
			this.controlPanel.Location = new System.Drawing.Point(3, 275);
			this.controlPanel.Name = "control_panel";
			this.controlPanel.Size = new System.Drawing.Size(376, 166);
			this.controlPanel.TabIndex = 11;
			// 
			// shrinkMainFormBtn
			// 
			this.shrinkMainFormBtn.BackColor = System.Drawing.Color.Transparent;
			this.shrinkMainFormBtn.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("shrinkMainFormBtn.BackgroundImage")));
			this.shrinkMainFormBtn.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
			this.shrinkMainFormBtn.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.shrinkMainFormBtn.Location = new System.Drawing.Point(315, 0);
			this.shrinkMainFormBtn.Margin = new System.Windows.Forms.Padding(0);
			this.shrinkMainFormBtn.Name = "shrinkMainFormBtn";
			this.shrinkMainFormBtn.Size = new System.Drawing.Size(33, 33);
			this.shrinkMainFormBtn.TabIndex = 14;
			this.shrinkMainFormBtn.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
			this.shrinkMainFormBtn.UseVisualStyleBackColor = false;
			this.shrinkMainFormBtn.Visible = false;
			this.shrinkMainFormBtn.Click += new System.EventHandler(this.toggleShrinkMainFormBtn_Click);
			// 
			// userMessageLbl
			// 
			this.userMessageLbl.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.userMessageLbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.userMessageLbl.ForeColor = System.Drawing.SystemColors.HotTrack;
			this.userMessageLbl.Location = new System.Drawing.Point(3, 107);
			this.userMessageLbl.Name = "user_message";
			this.userMessageLbl.Size = new System.Drawing.Size(360, 53);
			this.userMessageLbl.TabIndex = 8;
			this.userMessageLbl.Text = PLEASE_CLICK_TF;
			this.userMessageLbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// controlIndLabel
			// 
			this.controlIndLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.controlIndLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.controlIndLabel.Location = new System.Drawing.Point(22, 39);
			this.controlIndLabel.Name = "control_lbl";
			this.controlIndLabel.Size = new System.Drawing.Size(328, 32);
			this.controlIndLabel.TabIndex = 7;
			this.controlIndLabel.Text = "Control:  Mouse";
			this.controlIndLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// settingsBtn
			// 
			this.settingsBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.settingsBtn.Location = new System.Drawing.Point(116, 77);
			this.settingsBtn.Name = "settings_btn";
			this.settingsBtn.Size = new System.Drawing.Size(136, 24);
			this.settingsBtn.TabIndex = 6;
			this.settingsBtn.Text = "Settings";
			this.settingsBtn.Click += new System.EventHandler(this.SettingsBtn_Click);
			// 
			// runRoutineBtn
			// 
			this.runRoutineBtn.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
			this.runRoutineBtn.FlatAppearance.BorderSize = 0;
			this.runRoutineBtn.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.runRoutineBtn.Image = ((System.Drawing.Image)(resources.GetObject("_run_54321_routine_button.Image")));
			this.runRoutineBtn.Location = new System.Drawing.Point(167, 276);
			this.runRoutineBtn.Margin = new System.Windows.Forms.Padding(0);
			this.runRoutineBtn.Name = "_run_54321_routine_button";
			this.runRoutineBtn.Size = new System.Drawing.Size(57, 33);
			this.runRoutineBtn.TabIndex = 11;
			this.runRoutineBtn.UseVisualStyleBackColor = true;
			this.runRoutineBtn.Visible = false;
			this.runRoutineBtn.Click += new System.EventHandler(this.runRoutineBtn_Click);
			// 
			// videoDisplay
			// 
			this.videoDisplay.Location = new System.Drawing.Point(31, 24);
			this.videoDisplay.Name = "videoDisplay";
			this.videoDisplay.Size = new System.Drawing.Size(320, 240);
			this.videoDisplay.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.videoDisplay.TabIndex = 10;
			this.videoDisplay.TabStop = false;
			// 
			// pictureBox1
			// 
			this.pictureBox1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.pictureBox1.Location = new System.Drawing.Point(313, 204);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(24, 16);
			this.pictureBox1.TabIndex = 9;
			this.pictureBox1.TabStop = false;
			this.pictureBox1.Visible = false;
			// 
			// growMainFormBtn
			// 
			this.growMainFormBtn.Image = ((System.Drawing.Image)(resources.GetObject("growMainFormBtn.Image")));
			this.growMainFormBtn.Location = new System.Drawing.Point(331, 151);
			this.growMainFormBtn.Name = "growMainFormBtn";
			this.growMainFormBtn.Size = new System.Drawing.Size(33, 33);
			this.growMainFormBtn.TabIndex = 12;
			this.growMainFormBtn.UseVisualStyleBackColor = true;
			this.growMainFormBtn.Visible = false;
			// 
			// doubleClickBtn
			// 
			this.doubleClickBtn.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("doubleClickBtn.BackgroundImage")));
			this.doubleClickBtn.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
			this.doubleClickBtn.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.doubleClickBtn.Location = new System.Drawing.Point(34, 275);
			this.doubleClickBtn.Margin = new System.Windows.Forms.Padding(0);
			this.doubleClickBtn.Name = "doubleClickBtn";
			this.doubleClickBtn.Size = new System.Drawing.Size(41, 33);
			this.doubleClickBtn.TabIndex = 13;
			this.doubleClickBtn.UseVisualStyleBackColor = true;
			this.doubleClickBtn.Visible = false;
			this.doubleClickBtn.Click += new System.EventHandler(this.doubleClickBtn_Click);
			this.doubleClickBtn.MouseEnter += new System.EventHandler(this.doubleClickBtn_MouseEnter);
			this.doubleClickBtn.MouseLeave += new System.EventHandler(this.doubleClickBtn_MouseLeave);
			// 
			// userMessage2
			// 
			this.userMessage2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.userMessage2.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.userMessage2.ForeColor = System.Drawing.SystemColors.HotTrack;
			this.userMessage2.Location = new System.Drawing.Point(5, 417);
			this.userMessage2.Name = "user_message2";
			this.userMessage2.Size = new System.Drawing.Size(374, 31);
			this.userMessage2.TabIndex = 15;
			this.userMessage2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.userMessage2.Visible = false;
			// 
			// MainForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(384, 462);
			this.Controls.Add(this.userMessage2);
			this.Controls.Add(this.growMainFormBtn);
			this.Controls.Add(this.runRoutineBtn);
			this.Controls.Add(this.doubleClickBtn);
			this.Controls.Add(this.controlPanel);
			this.Controls.Add(this.videoDisplay);
			this.Controls.Add(this.pictureBox1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "MainForm";
			this.controlPanel.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.videoDisplay)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.ResumeLayout(false);
		}

		#region nested types
		/// <summary>
		/// Event data carrying the moniker of the camera picked in the settings window.
		/// </summary>
		public class SourceChangedEvent : System.EventArgs
		{
			private string m_moniker = string.Empty;

			public SourceChangedEvent(string moniker)
			{
				m_moniker = moniker;
			}

			public string Moniker
			{
				get { return m_moniker; }
			}
		}

		/// <summary>
		/// Mouse arguments that threads build to fake a left click on the video display.
		/// </summary>
		private sealed class SyntheticMouseEventArgs : MouseEventArgs
		{
			public SyntheticMouseEventArgs(MouseButtons button, int clicks, int x, int y, int delta, bool synthetic)
				: base(button, clicks, x, y, delta)
			{
			}
		}

		/// <summary>
		/// Restartable worker: each Start creates a new Thread that runs thread_task. Stopping is
		/// cooperative: Stop only sets Quit, and the task's own loop must check it.
		/// </summary>
		public abstract class BaseThread
		{
			/// <summary>
			/// Passed to MainForm.StopThread to signal a thread without waiting for it.
			/// </summary>
			public const int NO_TIMEOUT = -1;
			protected Thread _T;
			protected bool _quit;
			protected abstract void thread_task();
			protected string _name = "";

			public BaseThread(string name)
			{
				_name = name;
			}

			public virtual bool Quit
			{
				get
				{
					bool retval = false;
					lock (this)
					{
						retval = _quit;
					}
					return retval;
				}
				set
				{
					lock (this)
					{
						_quit = value;
					}
				}
			}

			public string Name
			{
				get
				{
					string retval = "";
					lock (this)
					{
						retval = _name;
					}
					return retval;
				}
				set
				{
					lock (this)
					{
						_name = value;
						if (_T != null)
						{
							_T.Name = _name;
						}
					}
				}
			}

			/// <summary>
			/// Quit is reset before the running check. A thread that is still alive makes Start
			/// throw instead of starting a second copy.
			/// </summary>
			public void Start()
			{
				Quit = false;
				if (!Stopped())
				{
					throw new Exception("BaseThread::start " + Name + " is already running");
				}
				_T = new Thread(new ThreadStart(thread_task));
				_T.Name = _name;
				_T.Start();
			}

			public void Stop()
			{
				Quit = true;
			}

			/// <summary>
			/// Signals, then checks every 10 ms whether the thread has ended. Once more than
			/// timeout_ms has passed it returns false, leaving the thread signalled but still
			/// running.
			/// </summary>
			public bool Stop(int timeout_ms)
			{
				Stop();
				DateTime start = DateTime.Now;
				while (!Stopped())
				{
					Thread.Sleep(10);
					TimeSpan elapsed = DateTime.Now - start;
					if (elapsed.TotalMilliseconds > timeout_ms)
					{
						return false;
					}
				}
				return true;
			}

			/// <summary>
			/// True before the first Start and again after the task has returned.
			/// </summary>
			public bool Stopped()
			{
				bool stopped = true;
				if (_T != null)
				{
					stopped = !_T.IsAlive;
				}
				return stopped;
			}
		}

		/// <summary>
		/// Ends webcam vendor programs that would otherwise hold on to the camera.
		/// </summary>
		private sealed class ProcessKillerThread : BaseThread
		{
			/// <summary>
			/// Process names, without extension, checked once a second; every matching process is
			/// killed, and a failed kill is ignored.
			/// </summary>
			private string[] m_processNames;

			public ProcessKillerThread() : base("ProcessKiller")
			{
				m_processNames = new string[] {
					"QuickCam",
					"LWS",
					"Launcher_Main",
					"YouCam",
					"LifeEnC2",
					"MSCam32",
					"CTLVCentral3",
					"Dell Webcam Central",
					"Dell Webcam Manager"
				};
			}

			protected override void thread_task()
			{
				while (!Quit)
				{
					foreach (string name in m_processNames)
					{
						Process[] processes = Process.GetProcessesByName(name);
						foreach (Process process in processes)
						{
							try
							{
								process.Kill();
							}
							catch (Exception)
							{
							}
						}
					}
					Thread.Sleep(1000);
				}
			}
		}

		private sealed class ImageAcquisitionThread : BaseThread
		{
			private MainForm m_form;

			public ImageAcquisitionThread(MainForm form) : base("ImageAcquisition")
			{
				m_form = form;
			}

			/// <summary>
			/// About every 50 ms plus processing time, it grabs a frame and holds the frame lock
			/// while the tracker reads the pixels. It starts recentering on tracking loss or after
			/// the set interval, releases the frame, repaints, and raises NewImage to wake the
			/// subscriber threads.
			/// </summary>
			protected override void thread_task()
			{
				DateTime lastRecenter = DateTime.Now;
				Rectangle rect = new Rectangle();
				while (!Quit && !m_form.Quit)
				{
					bool imageLockHeld = false;
					BitmapData data = null;
					try
					{
						try
						{
							m_form.GrabFrame();
							// GrabFrame has already released the lock, so it is taken again here
							// for the tracker pass.
							imageLockHeld = m_form._currentFrameLock.WaitOne();
							rect = new Rectangle(0, 0, m_form._currentFrame.Width, m_form._currentFrame.Height);
							data = m_form._currentFrame.LockBits(rect, ImageLockMode.ReadWrite, m_form._currentFrame.PixelFormat);
							FeatureTracker tracker = m_form.Tracker;
							IntPtr scan0 = data.Scan0;
							Size frameSize = m_form.Camera.FrameSize;
							// On a false result from ProcessFrame, control returns to the hand
							// mouse and, if configured, the auto-centre routine starts.
							if (!tracker.ProcessFrame(scan0, frameSize.Width, frameSize.Height))
							{
								m_form.StopControl();
								if (m_form.CurrentConfig.RecenterOnTrackingLoss)
								{
									m_form.StartThread("CenterDetect");
								}
							}
							if (m_form.CurrentConfig.PeriodicRecenter)
							{
								TimeSpan sinceRecenter = DateTime.Now - lastRecenter;
								// Example: RecenterIntervalMinutes 10 starts CenterDetect once
								// more than 600 seconds have passed since the last recenter or
								// since the thread started.
								if (sinceRecenter.TotalSeconds > m_form.CurrentConfig.RecenterIntervalMinutes * 60)
								{
									lastRecenter = DateTime.Now;
									m_form.StartThread("CenterDetect");
								}
							}
							m_form._currentFrame.UnlockBits(data);
							data = null;
							m_form._currentFrameLock.ReleaseMutex();
							imageLockHeld = false;
							m_form.RefreshVideoDisplay();
							// Handlers run on this worker thread; each subscriber thread's handler
							// sets its own wait handle.
							m_form.NewImage(this);
						}
						catch (Exception)
						{
							// Undoes only what was actually acquired, so the next pass can lock
							// the frame again.
							if (data != null)
								m_form._currentFrame.UnlockBits(data);
							if (imageLockHeld)
								m_form._currentFrameLock.ReleaseMutex();
						}
					}
					finally
					{
						Thread.Sleep(50);
					}
				}
			}
		}

		/// <summary>
		/// Subscribes to the form's NewImage in its constructor, so its auto-reset event is set on
		/// every frame even while the thread is stopped. Each task resets the event when it starts,
		/// which ignores frames from before.
		/// </summary>
		public abstract class ImageSubscriberThread : BaseThread
		{
			protected EventWaitHandle _wait;

			public ImageSubscriberThread(string name, MainForm mf) : base(name)
			{
				mf.NewImage += new NewImageHandler(NewImage);
				_wait = new EventWaitHandle(false, EventResetMode.AutoReset);
			}

			protected virtual void NewImage(object sender)
			{
				_wait.Set();
			}
		}

		private sealed class TrackingInitializationThread : ImageSubscriberThread
		{
			private MainForm m_form;

			public TrackingInitializationThread(MainForm form) : base("TrackingInitialization", form)
			{
				m_form = form;
			}

			/// <summary>
			/// Waits for the first frame after start, shows the configured buttons, then starts eye
			/// detection, centre detection or plain tracking according to TrackingMode, and quits.
			/// </summary>
			protected override void thread_task()
			{
				_wait.Reset();
				while (!Quit && !m_form.Quit)
				{
					// Waits in 100 ms slices so that Quit is noticed even when no frames arrive.
					if (_wait.WaitOne(100))
					{
						m_form.Visible_54321_Btn(m_form.CurrentConfig.Show54321Button);
						m_form.VisibleDoubleClickBtn(m_form.CurrentConfig.ShowDoubleClickButton);
						m_form.VisibleShrinkBtn(m_form.EnableVideoDisplayResize);
						// TrackingMode is read from the config type itself, not from this form's
						// config instance.
						CameraMouseConfig.TrackingType trackingType = CameraMouseConfig.TrackingMode;
						if (trackingType == CameraMouseConfig.TrackingType.EyeDetect)
						{
							m_form.StartThread("EyeDetect");
						}
						else if (trackingType == CameraMouseConfig.TrackingType.CenterPoint)
						{
							m_form.StartThread("CenterDetect");
						}
						else
						{
							m_form.SetPaintHandler(PaintHandlerType.TRACKING);
							m_form.StartThread("FeatureTracker");
						}
						Quit = true;
					}
					Thread.Sleep(0);
				}
			}
		}

		private sealed partial class CenterDetectThread : ImageSubscriberThread
		{
			private MainForm m_form;

			public CenterDetectThread(MainForm form) : base("CenterDetect", form)
			{
				m_form = form;
			}

			/// <summary>
			/// The 54321 routine: wait for video that is not all black, block real clicks, then on
			/// the next frame run the countdown and click the centre of the display.
			/// </summary>
			protected override void thread_task()
			{
				_wait.Reset();
				m_form.SetMessage2("Acquiring video signal.", Color.Black);
				if (!WaitForVideo())
				{
					Quit = true;
					m_form.EnableRunRoutineBtn(true);
					return;
				}
				m_form.BlockMouseClicks = true;
				while (!Quit && !m_form.Quit)
				{
					if (_wait.WaitOne(100))
					{
						AutoCenterClick();
						Quit = true;
					}
					Thread.Sleep(0);
				}
			}

			/// <summary>
			/// Converts the current frame to grey every 10 ms until CountNonZeroPixels reports a
			/// non-zero pixel. After 20 seconds of all-black frames it gives up and shows a
			/// message.
			/// </summary>
			protected bool WaitForVideo()
			{
				bool gotVideo = false;
				CvSize size = new CvSize(m_form.CurrentVideoSize.Width, m_form.CurrentVideoSize.Height);
				CvImageWrapper grayImage = new CvImageWrapper(size, m_form.CurrentConfig.ImageDepth, m_form.CurrentConfig.ImageChannels);
				DateTime start = DateTime.Now;
				bool done = false;
				Rectangle rect = new Rectangle();
				while (!done)
				{
					m_form._currentFrameLock.WaitOne();
					rect = new Rectangle(0, 0, m_form._currentFrame.Width, m_form._currentFrame.Height);
					BitmapData data = m_form._currentFrame.LockBits(rect, ImageLockMode.ReadWrite, m_form._currentFrame.PixelFormat);
					CvImageWrapper frame = new CvImageWrapper(data.Scan0, rect.Width, rect.Height);
					m_form._currentFrame.UnlockBits(data);
					m_form._currentFrameLock.ReleaseMutex();
					frame.CvtColor(grayImage, ColorConversion.RGB2GRAY);
					if (CountNonZeroPixels(grayImage) == 0L)
					{
						TimeSpan waited = DateTime.Now - start;
						if (waited.TotalSeconds > 20d)
						{
							m_form.SetMessage("Video stream problem");
							m_form.SetMessage2("Can't run 54321, please check video source.", SystemColors.HotTrack);
							done = true;
						}
					}
					else
					{
						gotVideo = true;
						done = true;
					}
					Thread.Sleep(10);
				}
				return gotVideo;
			}

			/// <summary>
			/// Stops tracking and control and shows a 5 second countdown through
			/// CenterSelect_Paint. It then fakes a click at the display centre to choose the
			/// feature there, restores tracking paint and gives the camera control.
			/// </summary>
			private void AutoCenterClick()
			{
				m_form.Tracker.Track = false;
				m_form.ControlCursor = false;
				m_form.SetMessage("Auto-tracking in progress");
				m_form.expireTimer = DateTime.Now;
				m_form.SetPaintHandler(PaintHandlerType.CENTESELECT);
				// The red box gets the green pen's width, which follows the frame size.
				m_form.RedPen.Width = m_form.GreenPen.Width;
				Thread.Sleep(5000);
				// Display centre coordinates, because VideoDisplay_MouseDown converts display
				// pixels to camera pixels.
				SyntheticMouseEventArgs click = new SyntheticMouseEventArgs(MouseButtons.Left, 1, m_form.CurrentImageSize.Width / 2, m_form.CurrentImageSize.Height / 2, 0, true);
				// Unblocked just before the synthetic click, which VideoDisplay_MouseDown would
				// otherwise ignore.
				m_form.BlockMouseClicks = false;
				m_form.VideoDisplay_MouseDown(this, click);
				m_form.EnableRunRoutineBtn(true);
				m_form.SetPaintHandler(PaintHandlerType.TRACKING);
				m_form.MainFormRequestsAutoTracking = true;
				m_form.ControlCursor = true;
				m_form.ControlIndicator("Control: Camera Mouse");
			}
		}

		private sealed partial class EyeDetectThread : ImageSubscriberThread
		{
			private MainForm m_form;

			public EyeDetectThread(MainForm form) : base("EyeDetect", form)
			{
				m_form = form;
			}

			/// <summary>
			/// Waits up to 30 seconds for frames that are not all black, then asks the detector for
			/// an eye on each frame. On the seventh successful detection it fakes a click beside
			/// the eye and quits. It gives up 20 seconds after detection started.
			/// </summary>
			protected override void thread_task()
			{
				m_form.ControlCursor = false;
				m_form.SetMessage2("Acquiring video signal.", Color.Black);
				m_form.SetPaintHandler(PaintHandlerType.TRACKING);
				int width = m_form.Camera.FrameSize.Width;
				int height = m_form.Camera.FrameSize.Height;
				int detections = 0;
				CvPoint2D32f eyePos = new CvPoint2D32f();
				_wait.Reset();
				m_form.BlockMouseClicks = true;
				CvSize size = new CvSize(m_form.CurrentVideoSize.Width, m_form.CurrentVideoSize.Height);
				CvImageWrapper grayImage = new CvImageWrapper(size, m_form.CurrentConfig.ImageDepth, m_form.CurrentConfig.ImageChannels);
				bool detecting = false;
				DateTime start = DateTime.Now;
				DateTime detectStart = DateTime.Now;
				Rectangle rect = new Rectangle();
				while (!Quit && !m_form.Quit)
				{
					if (_wait.WaitOne(100))
					{
						m_form._currentFrameLock.WaitOne();
						rect = new Rectangle(0, 0, m_form._currentFrame.Width, m_form._currentFrame.Height);
						BitmapData data = m_form._currentFrame.LockBits(rect, ImageLockMode.ReadWrite, m_form._currentFrame.PixelFormat);
						CvImageWrapper frame = new CvImageWrapper(data.Scan0, width, height);
						m_form._currentFrame.UnlockBits(data);
						m_form._currentFrameLock.ReleaseMutex();
						frame.CvtColor(grayImage, ColorConversion.RGB2GRAY);
						if (CountNonZeroPixels(grayImage) == 0L)
						{
							TimeSpan waited = DateTime.Now - start;
							if (waited.TotalSeconds > 30d)
							{
								m_form.SetMessage("Eye detection Failed");
								m_form.SetMessage2(PLEASE_CLICK_TF, SystemColors.HotTrack);
								Quit = true;
							}
						}
						else
						{
							if (!detecting)
							{
								m_form.SetMessage("Eye detection in progress");
								detectStart = DateTime.Now;
								detecting = true;
							}
							if (m_form.faceClassifier.DetectEye(frame, ref eyePos))
							{
								// Post-increment: 0 through 5 fail the test, so the click happens
								// when the count reaches 6 before the increment.
								if (detections++ > 5)
								{
									// The detector gives camera pixels; they are converted to
									// display pixels for VideoDisplay_MouseDown, then the click is
									// shifted 12 pixels right and down.
									m_form.ScaleCameraToDisplay(ref eyePos);
									SyntheticMouseEventArgs click = new SyntheticMouseEventArgs(MouseButtons.Left, 1, (int)(eyePos.x + 12d), (int)(eyePos.y + 12d), 0, true);
									m_form.SetMessage("Eye detection Succeeded");
									m_form.BlockMouseClicks = false;
									m_form.VideoDisplay_MouseDown(this, click);
									Quit = true;
								}
							}
							TimeSpan detectTime = DateTime.Now - detectStart;
							if (detectTime.TotalSeconds > 20d)
							{
								Quit = true;
								m_form.SetMessage("Eye detection Failed 15 sec");
								m_form.SetMessage2(PLEASE_CLICK_TF, SystemColors.HotTrack);
							}
							Thread.Sleep(0);
						}
					}
				}
				// Real clicks are unblocked whichever way the loop ended.
				m_form.BlockMouseClicks = false;
			}
		}

		private sealed class CameraWatcherThread : BaseThread
		{
			private MainForm m_form;

			public CameraWatcherThread(MainForm form) : base("CameraWatcher")
			{
				m_form = form;
			}

			/// <summary>
			/// Calls WatchCameras again whenever it returns, which happens on an exception or when
			/// the form quits.
			/// </summary>
			protected override void thread_task()
			{
				while (!Quit && !m_form.Quit)
				{
					m_form.WatchCameras();
					Thread.Sleep(0);
				}
			}
		}

		private sealed class CursorControlThread : BaseThread
		{
			private MainForm m_form;
			private InputSimulator m_inputSimulator;
			private int m_lastForegroundWindow;

			public CursorControlThread(MainForm form) : base("CursorControl")
			{
				m_form = form;
				m_inputSimulator = new InputSimulator();
			}

			/// <summary>
			/// About every 70 ms: while the camera has control, it computes the next target from
			/// the tracker and moves the cursor there, checking for a hand move if configured.
			/// Otherwise, while tracking, it watches the cursor for auto start.
			/// </summary>
			protected override void thread_task()
			{
				CvPoint2D32f target;
				Point lastPos = new Point(0, 0);
				DateTime stillSince = DateTime.Now;
				Point pos;
				Rectangle desktop = m_form.CurrentDeskTop;
				// LastTarget starts at half the desktop width and height.
				m_form.LastTarget = new CvPoint2D32f(desktop.Width / 2, desktop.Height / 2);
				while (!Quit && !m_form.Quit)
				{
					// Checked on every pass so that auto start knows whether the on-screen
					// keyboard is in front.
					m_form.VKeyboardFocus = IsOnScreenKeyboardFocused();
					if (m_form.ControlCursor)
					{
						// If the on-screen keyboard has focus, focus is handed back to the last
						// other titled foreground window.
						RestoreFocus();
						target = m_form.ComputeCursorTarget(m_form.Tracker.Position, m_form.LastTarget);
						if (MoveCursor(target))
						{
							m_form.ControlCursor = false;
							m_form.ControlIndicator("Control: Mouse");
						}
						m_form.LastTarget = target;
						Thread.Sleep(70);
						if (m_form.CurrentConfig.StopOnMouseMove)
						{
							CheckManualMouseMove();
						}
					}
					else
					{
						if (m_form.Tracker.IsTracking)
						{
							pos = Cursor.Position;
							if (m_form.MainFormRequestsAutoTracking)
							{
								m_form.MainFormRequestsAutoTracking = false;
								CheckAutoStart(ref stillSince, pos, lastPos, true);
							}
							else if (m_form.CurrentConfig.AutoStart)
							{
								CheckAutoStart(ref stillSince, pos, lastPos);
							}
							lastPos = pos;
						}
						Thread.Sleep(70);
					}
				}
			}

			/// <summary>
			/// Scales desktop pixels to the 0 to 65535 absolute range of simulated mouse moves, by
			/// primary screen size: on 1920 by 1080, (960, 540) becomes about (32767, 32767).
			/// </summary>
			private CvPoint2D32f ToAbsolute(CvPoint2D32f p)
			{
				float screenWidth = m_form.CurrentScreenSize.Width;
				float screenHeight = m_form.CurrentScreenSize.Height;
				float relX = p.x / screenWidth;
				float relY = p.y / screenHeight;
				p.x = relX * 65535f;
				p.y = relY * 65535f;
				return p;
			}

			private bool MoveCursor(CvPoint2D32f p)
			{
				p = ToAbsolute(p);
				m_inputSimulator.Mouse.MoveMouseTo(p.x, p.y);
				return false;
			}

			/// <summary>
			/// More than 5 pixels between the cursor and the last target (100 with all monitors)
			/// counts as a hand move and gives control back to the mouse. Example: a cursor 3 right
			/// and 4 down is exactly 5 away and keeps control.
			/// </summary>
			private void CheckManualMouseMove()
			{
				CvPoint2D32f target = m_form.LastTarget;
				Point expected = new Point((int)target.x, (int)target.y);
				Point actual = Cursor.Position;
				double distance = Math.Sqrt(Math.Pow(expected.X - actual.X, 2d) + Math.Pow(expected.Y - actual.Y, 2d));
				double threshold = 5d;
				if (m_form.CurrentConfig.UseAllMonitors)
				{
					threshold = 100d;
				}
				if (distance > threshold)
				{
					m_form.ControlCursor = false;
					m_form.ControlIndicator("Control: Mouse");
				}
			}

			/// <summary>
			/// Finds the on-screen keyboard by its exact foreground window title. Any other window
			/// with a non-empty title is remembered as the one to restore focus to; untitled
			/// windows are neither.
			/// </summary>
			private bool IsOnScreenKeyboardFocused()
			{
				int window = 0;
				StringBuilder title = new StringBuilder(256);
				bool focused = false;
				window = User32.GetForegroundWindow();
				if (User32.GetWindowText(window, title, 256) > 0)
				{
					if (string.Equals(title.ToString(), "On-Screen Keyboard"))
					{
						focused = true;
					}
					else
					{
						m_lastForegroundWindow = window;
					}
				}
				return focused;
			}

			private void RestoreFocus()
			{
				if (IsOnScreenKeyboardFocused())
				{
					if (m_lastForegroundWindow != 0)
					{
						User32.SetForegroundWindow(m_lastForegroundWindow);
					}
				}
			}

			private void CheckAutoStart(ref DateTime stillSince, Point pos, Point lastPos)
			{
				CheckAutoStart(ref stillSince, pos, lastPos, false);
			}

			/// <summary>
			/// Gives the camera control once the cursor has stayed on the same pixel for more than
			/// AutoStartSeconds, or at once when forced, unless the on-screen keyboard has focus.
			/// Any move restarts the still timer, and a forced call skips the position check.
			/// </summary>
			private void CheckAutoStart(ref DateTime stillSince, Point pos, Point lastPos, bool force)
			{
				if (pos.X == lastPos.X && pos.Y == lastPos.Y || force)
				{
					TimeSpan stillTime = DateTime.Now - stillSince;
					// TimeSpan.TicksPerSecond is 10,000,000, so AutoStartSeconds 3 gives
					// 30,000,000 ticks.
					long autoStartTicks = m_form.CurrentConfig.AutoStartSeconds * TimeSpan.TicksPerSecond;
					if ((autoStartTicks < stillTime.Ticks || force) && !m_form.VKeyboardFocus)
					{
						m_form.ControlCursor = true;
						m_form.ControlIndicator("Control: Camera Mouse");
					}
				}
				else
				{
					stillSince = DateTime.Now;
				}
			}
		}

		private sealed class MouseClickerThread : BaseThread
		{
			private MainForm m_form;
			/// <summary>
			/// Target where the current dwell began. m_elapsed counts milliseconds spent within
			/// DwellRadius of it, and m_clicked records that this dwell has already clicked.
			/// </summary>
			private CvPoint2D32f m_anchor;
			private int m_elapsed;
			private bool m_clicked;

			/// <summary>
			/// Win32 SendInput called with a single INPUT passed by reference.
			/// </summary>
			[DllImport("user32.dll", SetLastError = true)]
			private static extern uint SendInput(uint nInputs, ref INPUT pInputs, int cbSize);

			/// <summary>
			/// Poll period in milliseconds, which is also the amount added to m_elapsed on each
			/// pass.
			/// </summary>
			private int m_interval = 200;
			private SoundPlayer m_soundPlayer = new SoundPlayer();

			public MouseClickerThread(MainForm form) : base("MouseClicker")
			{
				m_form = form;
			}

			protected override void thread_task()
			{
				while (!Quit && !m_form.Quit)
				{
					CheckDwell();
					Thread.Sleep(m_interval);
				}
			}

			/// <summary>
			/// Moving outside the radius, or being over the main form when that is not allowed,
			/// restarts the dwell. After DwellTime plus any extra dwell, one click is made; after a
			/// further ClickRecoveryTime the dwell restarts. Example: 1 s dwell, 0.5 s recovery,
			/// 200 ms polls give a click on poll 5 (1000 ms) and a reset on poll 8 (1600 ms).
			/// </summary>
			private void CheckDwell()
			{
				CvPoint2D32f pos = m_form.LastTarget;
				m_elapsed += m_interval;
				// The radius is a fraction of the desktop width: 0.02 on a 1920 pixel desktop is
				// 38.4 pixels.
				float radius = m_form.CurrentConfig.DwellRadius * m_form.CurrentDeskTop.Width;
				if (!IsWithin(pos, m_anchor, radius) || m_form.MouseOverMainForm && !m_form.CurrentConfig.ClickOverMainForm)
				{
					m_elapsed = 0;
					m_anchor = pos;
					m_clicked = false;
				}
				// With clicking disabled the dwell still counts as clicked, so the recovery timing
				// stays the same.
				if (m_elapsed >= (m_form.CurrentConfig.DwellTime + ExtraDwellTime()) * 1000f && !m_clicked)
				{
					if (m_form.CurrentConfig.ClickingEnabled)
					{
						// In double-click mode, a dwell over the double-click button only plays
						// the sound, over the video display it single-clicks, and elsewhere it
						// double-clicks; then the mode switches off.
						if (m_form.CurrentConfig.ShowDoubleClickButton && m_form.DoubleClicking)
						{
							if (m_form.MouseOverDoubleClickBtn)
							{
								if (m_form.CurrentConfig.PlayClickSound)
								{
									m_soundPlayer.Play();
								}
							}
							else if (m_form.MouseOverVideoDisplay)
							{
								if (m_form.CurrentConfig.PlayClickSound)
								{
									m_soundPlayer.Play();
								}
								SingleClick((int)pos.x, (int)pos.y);
							}
							else
							{
								if (m_form.CurrentConfig.PlayClickSound)
								{
									m_soundPlayer.SingleClick = false;
									m_soundPlayer.Play();
								}
								DoubleClick((int)pos.x, (int)pos.y);
							}
							m_form.DoubleClicking = false;
							m_form.SetDoubleClickImage(false);
						}
						else
						{
							if (m_form.CurrentConfig.PlayClickSound)
							{
								m_soundPlayer.Play();
							}
							SingleClick((int)pos.x, (int)pos.y);
						}
					}
					m_clicked = true;
					return;
				}
				if (m_elapsed >= (m_form.CurrentConfig.DwellTime + m_form.CurrentConfig.ClickRecoveryTime + ExtraDwellTime()) * 1000f && m_clicked)
				{
					m_elapsed = 0;
					m_clicked = false;
				}
			}

			private float ExtraDwellTime()
			{
				if (!m_form.CurrentConfig.ExtraDwellEnabled)
				{
					return 0f;
				}
				return m_form.CurrentConfig.ExtraDwellTime;
			}

			/// <summary>
			/// Strictly inside: a point exactly radius away counts as outside and restarts the
			/// dwell.
			/// </summary>
			private static bool IsWithin(CvPoint2D32f p, CvPoint2D32f anchor, float radius)
			{
				float dx = p.x - anchor.x;
				float dy = p.y - anchor.y;
				float distance = (float)Math.Sqrt(dx * dx + dy * dy);
				return distance < radius;
			}

			/// <summary>
			/// With swapped buttons the right-button events are sent instead of the left-button
			/// ones.
			/// </summary>
			private void SingleClick(int x, int y)
			{
				if (m_form.CurrentConfig.MouseButtonsSwapped)
				{
					RightClickEvent(x, y);
					return;
				}
				LeftClickInput(x, y);
			}

			private void DoubleClick(int x, int y)
			{
				if (m_form.CurrentConfig.MouseButtonsSwapped)
				{
					RightDoubleClickEvent(x, y);
					return;
				}
				LeftDoubleClickEvent(x, y);
			}

			/// <summary>
			/// Sends button down and up in one INPUT, with MouseHook.SimulatingInput set around the
			/// call.
			/// </summary>
			private void LeftClickInput(int x, int y)
			{
				INPUT input = new INPUT();
				input.type = InputType.Mouse;
				input.data.mouse.dwFlags = MouseEventFlags.LeftDown | MouseEventFlags.LeftUp | MouseEventFlags.Absolute;
				input.data.mouse.dx = x;
				input.data.mouse.dy = y;
				MouseHook.SimulatingInput = true;
				SendInput(1u, ref input, Marshal.SizeOf(typeof(INPUT)));
				MouseHook.SimulatingInput = false;
			}

			/// <summary>
			/// Two down-and-up pairs are sent back to back. Without the Move flag the coordinates
			/// are not applied, so the clicks land where the cursor already is.
			/// </summary>
			private static void LeftDoubleClickEvent(int x, int y)
			{
				uint flags = (uint)(MouseEventFlags.LeftDown | MouseEventFlags.LeftUp);
				MouseHook.SimulatingInput = true;
				User32.mouse_event(flags, (uint)x, (uint)y, 0u, 0u);
				User32.mouse_event(flags, (uint)x, (uint)y, 0u, 0u);
				MouseHook.SimulatingInput = false;
			}

			private static void RightClickEvent(int x, int y)
			{
				uint flags = (uint)(MouseEventFlags.RightDown | MouseEventFlags.RightUp);
				User32.mouse_event(flags, (uint)x, (uint)y, 0u, 0u);
			}

			private static void RightDoubleClickEvent(int x, int y)
			{
				uint flags = (uint)(MouseEventFlags.RightDown | MouseEventFlags.RightUp);
				User32.mouse_event(flags, (uint)x, (uint)y, 0u, 0u);
				User32.mouse_event(flags, (uint)x, (uint)y, 0u, 0u);
			}

			/// <summary>
			/// Bit flags combined with | and passed as dwFlags to SendInput or mouse_event.
			/// </summary>
			[Flags]
			public enum MouseEventFlags : int
			{
				LeftDown = 2,
				LeftUp = 4,
				MiddleDown = 32,
				MiddleUp = 64,
				Move = 1,
				Absolute = 32768,
				RightDown = 8,
				RightUp = 16,
			}

			/// <summary>
			/// Managed layout of the Win32 INPUT structure: a type tag followed by the union;
			/// Marshal.SizeOf of it is passed to SendInput as the structure size.
			/// </summary>
			private struct INPUT
			{
				public InputType type;
				public InputUnion data;
			}

			private enum InputType : int
			{
				Mouse = 0,
				Keyboard = 1,
				Hardware = 2,
			}

			/// <summary>
			/// All three members start at offset 0, so they overlay each other like a C union, and
			/// its size is that of the largest member.
			/// </summary>
			[StructLayout(LayoutKind.Explicit)]
			private struct InputUnion
			{
				[FieldOffset(0)]
				public MOUSEINPUT mouse;
				[FieldOffset(0)]
				public KEYBDINPUT keyboard;
				[FieldOffset(0)]
				public HARDWAREINPUT hardware;
			}

			private struct KEYBDINPUT
			{
				public ushort wVk;
				public ushort wScan;
				public uint dwFlags;
				public uint time;
				public IntPtr dwExtraInfo;
			}

			private struct HARDWAREINPUT
			{
				public int uMsg;
				public short wParamL;
				public short wParamH;
			}

			private struct MOUSEINPUT
			{
				public int dx;
				public int dy;
				public uint mouseData;
				public MouseEventFlags dwFlags;
				public uint time;
				public IntPtr dwExtraInfo;
			}
		}

		private sealed class KeyPressCheckerThread : BaseThread
		{
			private MainForm m_form;

			public KeyPressCheckerThread(MainForm form) : base("KeyPressChecker")
			{
				m_form = form;
			}

			/// <summary>
			/// Polls every 100 ms. CheckKeys acts only when some watched key has changed state
			/// since the last poll, so holding a key down acts once.
			/// </summary>
			protected override void thread_task()
			{
				while (!Quit && !m_form.Quit)
				{
					CheckKeys();
					Thread.Sleep(100);
				}
			}

			/// <summary>
			/// Maps the names F1 to F12; any other name, null included, falls back to F9.
			/// </summary>
			private KeyboardInfo.VKey ToVirtualKey(string keyName)
			{
				KeyboardInfo.VKey key = KeyboardInfo.VKey.F9;
				switch (keyName)
				{
					case "F1":
						key = KeyboardInfo.VKey.F1;
						break;
					case "F2":
						key = KeyboardInfo.VKey.F2;
						break;
					case "F3":
						key = KeyboardInfo.VKey.F3;
						break;
					case "F4":
						key = KeyboardInfo.VKey.F4;
						break;
					case "F5":
						key = KeyboardInfo.VKey.F5;
						break;
					case "F6":
						key = KeyboardInfo.VKey.F6;
						break;
					case "F7":
						key = KeyboardInfo.VKey.F7;
						break;
					case "F8":
						key = KeyboardInfo.VKey.F8;
						break;
					case "F9":
						key = KeyboardInfo.VKey.F9;
						break;
					case "F10":
						key = KeyboardInfo.VKey.F10;
						break;
					case "F11":
						key = KeyboardInfo.VKey.F11;
						break;
					case "F12":
						key = KeyboardInfo.VKey.F12;
						break;
				}
				return key;
			}

			/// <summary>
			/// Precedence: a new press of the 54321 key, if enabled, starts centre detection and
			/// ends the check. Otherwise Ctrl held switches control and ends the check. Otherwise
			/// the start and stop keys act, and then Alt with centre select picks the frame centre
			/// and gives the camera control.
			/// </summary>
			private void CheckKeys()
			{
				bool ctrlDown = KeyboardInfo.IsKeyDown(KeyboardInfo.VKey.Control);
				bool altDown = KeyboardInfo.IsKeyDown(KeyboardInfo.VKey.Alt);
				KeyboardInfo.VKey key = ToVirtualKey(m_form.CurrentConfig.StartKey);
				bool startDown = KeyboardInfo.IsKeyDown(key);
				key = ToVirtualKey(m_form.CurrentConfig.StopKey);
				bool stopDown = KeyboardInfo.IsKeyDown(key);
				key = ToVirtualKey(m_form.CurrentConfig.Run54321Key);
				bool run54321Down = KeyboardInfo.IsKeyDown(key);
				// Each state is compared with the previous poll; if none changed, the method
				// returns before anything is stored or done.
				bool ctrlChanged = ctrlDown != m_form.LastCtrlKeyState;
				bool startChanged = startDown != m_form.LastBeginKeyState;
				bool stopChanged = stopDown != m_form.LastEndKeyState;
				bool run54321Changed = run54321Down != m_form.LastRun54321KeyState;
				bool altChanged = altDown != m_form.LastAltKeyState;
				if (!ctrlChanged)
				{
					if (!startChanged && !stopChanged && !run54321Changed && !altChanged)
					{
						return;
					}
				}
				m_form.LastCtrlKeyState = ctrlDown;
				m_form.LastBeginKeyState = startDown;
				m_form.LastEndKeyState = stopDown;
				m_form.LastRun54321KeyState = run54321Down;
				m_form.LastAltKeyState = altDown;
				if (run54321Changed)
				{
					if (run54321Down)
					{
						if (m_form.CurrentConfig.Run54321KeyEnabled)
						{
							bool stopped = m_form.ThreadStopped("CenterDetect");
							if (stopped)
							{
								m_form.StartThread("CenterDetect");
							}
							return;
						}
					}
				}
				// Ctrl held: start control if allowed and tracking, otherwise stop it if allowed.
				// The start path returns at once, so the same press cannot also stop control.
				if (ctrlDown)
				{
					if (!m_form.ControlCursor)
					{
						if (m_form.CurrentConfig.StartWithCtrl)
						{
							if (m_form.Tracker.IsTracking)
							{
								m_form.ControlCursor = true;
								m_form.ControlIndicator("Control: Camera Mouse");
								return;
							}
						}
					}
					if (m_form.ControlCursor)
					{
						if (m_form.CurrentConfig.StopWithCtrl)
						{
							m_form.ControlCursor = false;
							m_form.ControlIndicator("Control: Mouse");
						}
					}
					return;
				}
				// When start and stop are the same key, it works as a toggle: a press starts
				// control if allowed and tracking, otherwise stops it if allowed.
				if (string.Equals(m_form.CurrentConfig.StartKey, m_form.CurrentConfig.StopKey))
				{
					if (startDown)
					{
						if (!m_form.ControlCursor && m_form.CurrentConfig.StartWithKey && m_form.Tracker.IsTracking)
						{
							m_form.ControlCursor = true;
							m_form.ControlIndicator("Control: Camera Mouse");
						}
						else if (m_form.ControlCursor && m_form.CurrentConfig.StopWithKey)
						{
							m_form.ControlCursor = false;
							m_form.ControlIndicator("Control: Mouse");
						}
					}
				}
				else
				{
					if (startDown)
					{
						if (!m_form.ControlCursor)
						{
							if (m_form.CurrentConfig.StartWithKey)
							{
								if (m_form.Tracker.IsTracking)
								{
									m_form.ControlCursor = true;
									m_form.ControlIndicator("Control: Camera Mouse");
								}
							}
						}
					}
					if (stopDown)
					{
						if (m_form.ControlCursor)
						{
							if (m_form.CurrentConfig.StopWithKey)
							{
								m_form.ControlCursor = false;
								m_form.ControlIndicator("Control: Mouse");
							}
						}
					}
				}
				// Alt picks the feature at the display centre like the 54321 routine, but with no
				// countdown.
				if (altDown)
				{
					if (m_form.CurrentConfig.CenterSelectEnabled)
					{
						SyntheticMouseEventArgs click = new SyntheticMouseEventArgs(MouseButtons.Left, 1, m_form.CurrentImageSize.Width / 2, m_form.CurrentImageSize.Height / 2, 0, true);
						m_form.VideoDisplay_MouseDown(this, click);
						m_form.MainFormRequestsAutoTracking = true;
						m_form.ControlCursor = true;
					}
				}
			}
		}

		private sealed class ChangeCameraSourceThread : BaseThread
		{
			private MainForm m_form;

			public ChangeCameraSourceThread(MainForm form) : base("ChangeCameraSource")
			{
				m_form = form;
			}

			/// <summary>
			/// Runs the source switch and then quits, so the loop body executes at most once per
			/// start.
			/// </summary>
			protected override void thread_task()
			{
				while (!Quit && !m_form.Quit)
				{
					m_form.ChangeSelectedCamera(m_form.CurrentConfig.ImageSource);
					Quit = true;
					Thread.Sleep(0);
				}
			}
		}
		#endregion nested types

		#region delegates
		/// <summary>
		/// Delegates for marshalling calls onto the UI thread with Invoke and BeginInvoke;
		/// NewImageHandler and SourceChangedHandler type the form's two events.
		/// </summary>
		private delegate void IndInvoker();
		private delegate void FunctionInvoker <A> (A param);
		private delegate void FunctionInvoker <A, T1> (A p1, T1 p2);
		private delegate void MessageBoxInvoker(string message, string caption);
		private delegate void CameraOffInvoker();
		private delegate void EventInvoker(object sender, EventArgs e);
		public delegate void NewImageHandler( object sender );
		public delegate void SourceChangedHandler(object sender, MainForm.SourceChangedEvent e);
		#endregion delegates

		#region enums
		/// <summary>
		/// Chooses which single paint handler SetPaintHandler attaches to the video display.
		/// </summary>
		public enum PaintHandlerType
		{
			TRACKING,
			ANIMATION,
			CENTESELECT,
			NONE
		}
		/// <summary>
		/// How ResetOffset anchors the mapping: the tracked point goes either to the desktop centre
		/// or to wherever the cursor is now.
		/// </summary>
		public enum ResetOffsetType
		{
			CursorAtCenterOfMonitor,
			CurrentCursorPos
		}
		public enum TrackingStatus
		{
			OFF,
			TRACKING,
			AUTOTRACKING
		}
		public enum VideoWindowState
		{
			INIT,
			ANIMATE,
			VIDEO
		}
		#endregion enums
	}
}
