/*
 * Shows a fixed-size list of cameras with the first one preselected, and records the chosen
 * device's moniker when OK is pressed; Cancel or Escape closes it with Selection still empty.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using CameraMouse.VideoCapture;

namespace CameraMouse.UserInterface
{
	/// <summary>
	/// Asks which camera to use when there are several and none is configured.
	/// </summary>
	public class CameraSelector : Form
	{
		private ListBox m_list = new ListBox();
		private string m_selection = "";

		public CameraSelector(List<CameraSource.Device> devices)
		{
			Text = "Select a camera";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterScreen;
			MinimizeBox = false;
			MaximizeBox = false;
			ClientSize = new Size(320, 180);
			m_list.SetBounds(10, 10, 300, 120);
			foreach (CameraSource.Device device in devices)
				m_list.Items.Add(device);
			if (m_list.Items.Count > 0)
				m_list.SelectedIndex = 0;
			Button ok = new Button();
			ok.Text = "OK";
			ok.SetBounds(150, 140, 75, 28);
			ok.Click += new EventHandler(OkBtn_Click);
			Button cancel = new Button();
			cancel.Text = "Cancel";
			cancel.DialogResult = DialogResult.Cancel;
			cancel.SetBounds(235, 140, 75, 28);
			Controls.Add(m_list);
			Controls.Add(ok);
			Controls.Add(cancel);
			AcceptButton = ok;
			CancelButton = cancel;
		}

		/// <summary>
		/// The chosen camera's moniker; "" when none was chosen.
		/// </summary>
		public string Selection
		{
			get { return m_selection; }
		}

		private void OkBtn_Click(object sender, EventArgs e)
		{
			// With no item selected the cast gives null, so the dialog closes with OK and an empty
			// Selection.
			CameraSource.Device device = m_list.SelectedItem as CameraSource.Device;
			if (device != null)
				m_selection = device.Moniker;
			// Setting DialogResult on a form shown with ShowDialog closes it.
			DialogResult = DialogResult.OK;
		}
	}
}
