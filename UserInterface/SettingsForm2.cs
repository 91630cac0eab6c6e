/*
 * Builds the settings window in code: a camera list with a Use button, a tracking-mode list, a
 * PropertyGrid bound directly to the main form's live configuration, and Load and Close buttons.
 * Each grid edit and each camera switch saves the configuration at once through the main form; a
 * camera switch also goes out through the SourceChanged event. SynchSettings refreshes the
 * controls from the current configuration and can be called from any thread.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using CameraMouse.VideoCapture;

namespace CameraMouse.UserInterface
{
	/// <summary>
	/// The settings window: every option of the configuration, the camera and the tracking start mode.
	/// </summary>
	public class SettingsForm2 : Form
	{
		private MainForm m_form;
		private PropertyGrid m_grid = new PropertyGrid();
		private ComboBox m_cameras = new ComboBox();
		private ComboBox m_trackingMode = new ComboBox();

		public event MainForm.SourceChangedHandler SourceChanged;

		public SettingsForm2(MainForm form)
		{
			m_form = form;
			Text = Application.ProductName + " Settings";
			StartPosition = FormStartPosition.Manual;
			ClientSize = new Size(360, 520);
			Label cameraLbl = new Label();
			cameraLbl.Text = "Camera:";
			cameraLbl.SetBounds(8, 12, 90, 20);
			m_cameras.DropDownStyle = ComboBoxStyle.DropDownList;
			m_cameras.SetBounds(100, 8, 170, 24);
			Button useCamera = new Button();
			useCamera.Text = "Use";
			useCamera.SetBounds(278, 7, 74, 26);
			useCamera.Click += new EventHandler(UseCameraBtn_Click);
			Label modeLbl = new Label();
			modeLbl.Text = "Start tracking:";
			modeLbl.SetBounds(8, 44, 90, 20);
			m_trackingMode.DropDownStyle = ComboBoxStyle.DropDownList;
			m_trackingMode.SetBounds(100, 40, 170, 24);
			m_trackingMode.Items.AddRange(new object[] { CameraMouseConfig.TrackingType.ManualClick, CameraMouseConfig.TrackingType.EyeDetect, CameraMouseConfig.TrackingType.CenterPoint });
			// SelectionChangeCommitted fires only for a user's choice, so setting SelectedItem in
			// SynchSettings does not write TrackingMode back.
			m_trackingMode.SelectionChangeCommitted += new EventHandler(TrackingMode_Changed);
			m_grid.SetBounds(8, 72, 344, 404);
			m_grid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			m_grid.PropertyValueChanged += new PropertyValueChangedEventHandler(Grid_PropertyValueChanged);
			Button load = new Button();
			load.Text = "Load...";
			load.SetBounds(8, 484, 90, 28);
			load.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			load.Click += new EventHandler(LoadBtn_Click);
			Button close = new Button();
			close.Text = "Close";
			close.SetBounds(262, 484, 90, 28);
			close.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			close.Click += new EventHandler(CloseBtn_Click);
			Controls.AddRange(new Control[] { cameraLbl, m_cameras, useCamera, modeLbl, m_trackingMode, m_grid, load, close });
			SynchSettings();
		}

		/// <summary>
		/// Shows what the configuration holds now.
		/// </summary>
		public void SynchSettings()
		{
			if (InvokeRequired)
			{
				// Invoke runs this method again on the form's UI thread and blocks until it
				// returns.
				Invoke(new MethodInvoker(SynchSettings));
				return;
			}
			CameraMouseConfig config = m_form.CurrentConfig;
			// The grid edits the configuration object in place; no copy is kept, so there is
			// nothing to apply or cancel.
			m_grid.SelectedObject = config;
			m_grid.Refresh();
			// The camera list is rebuilt on each call; when no device's moniker equals
			// ImageSource, nothing is selected.
			m_cameras.Items.Clear();
			foreach (CameraSource.Device device in CameraSource.GetSources())
			{
				m_cameras.Items.Add(device);
				if (string.Equals(device.Moniker, config.ImageSource))
					m_cameras.SelectedItem = device;
			}
			// TrackingMode is static rather than part of the config object, so loading a settings
			// file does not change this list.
			m_trackingMode.SelectedItem = CameraMouseConfig.TrackingMode;
		}

		private void UseCameraBtn_Click(object sender, EventArgs e)
		{
			CameraSource.Device device = m_cameras.SelectedItem as CameraSource.Device;
			if (device != null && SourceChanged != null)
			{
				// The event is raised before SaveConfig, so the save follows any changes the
				// handlers make; with no subscriber, neither step runs.
				SourceChanged(this, new MainForm.SourceChangedEvent(device.Moniker));
				m_form.SaveConfig();
			}
		}

		private void TrackingMode_Changed(object sender, EventArgs e)
		{
			CameraMouseConfig.TrackingMode = (CameraMouseConfig.TrackingType)m_trackingMode.SelectedItem;
		}

		private void Grid_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
		{
			m_form.SaveConfig();
		}

		private void LoadBtn_Click(object sender, EventArgs e)
		{
			using (OpenFileDialog dialog = new OpenFileDialog())
			{
				dialog.Filter = "Settings (*.xml)|*.xml|All files (*.*)|*.*";
				if (dialog.ShowDialog(this) == DialogResult.OK)
				{
					m_form.LoadConfig(dialog.FileName);
					// SynchSettings reads CurrentConfig afresh, so the grid follows the loaded
					// values whether LoadConfig changed the existing object or replaced it.
					SynchSettings();
				}
			}
		}

		private void CloseBtn_Click(object sender, EventArgs e)
		{
			Close();
		}
	}
}
