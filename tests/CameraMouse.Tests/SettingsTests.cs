using System.Drawing;
using System.IO;
using System.Windows.Forms;
using CameraMouse.UserInterface;
using Xunit;

namespace CameraMouse.Tests
{
	public class SettingsTests
	{
		[Fact]
		public void AnotherCameraChosen_TheProgramMovesToIt_AndASavedSettingLoadsAgain()
		{
			if (Isolated.InParent(this))
				return;
			string root = RunningProgram.Cameras("desk", "laptop");
			CameraMouseConfig config = new CameraMouseConfig();
			// Saved before start so the program opens on "desk".
			config.ImageSource = Path.Combine(root, "desk");
			config.Save();
			using (RunningProgram program = new RunningProgram(root))
			{
				Assert.Equal("desk", program.Form.Camera.GetDisplayName());
				program.Ui(delegate { ((Button)program.Form.Controls.Find("settings_btn", true)[0]).PerformClick(); return true; });
				SettingsForm2 settings = RunningProgram.OnUiThread(() => CameraTests.FindOpen<SettingsForm2>());
				program.Ui(delegate
				{
					foreach (Control c in settings.Controls)
					{
						// Index 1 of the only two-item combo box must be "laptop", the camera
						// waited for below.
						if (c is ComboBox && ((ComboBox)c).Items.Count == 2)
							((ComboBox)c).SelectedIndex = 1;
						if (c.Text == "Use")
							((Button)c).PerformClick();
					}
					return true;
				});
				Assert.True(RunningProgram.WaitFor(() => program.Form.Camera != null && program.Form.Camera.GetDisplayName() == "laptop", 10000));
				// A separate instance loading the file shows the choice reached disk.
				Assert.True(config.Load());
				Assert.Equal(Path.Combine(root, "laptop"), config.ImageSource);

				program.Form.CurrentConfig.DwellTime = 3f;
				program.Form.SaveConfig();
				string copy = Path.Combine(root, "mine.xml");
				// The copy keeps DwellTime 3. Loading it after setting 1 must bring back 3, which
				// shows LoadConfig reads the file.
				File.Copy(RunningProgram.ConfigFile, copy);
				program.Form.CurrentConfig.DwellTime = 1f;
				program.Form.LoadConfig(copy);
				Assert.Equal(3f, program.Form.CurrentConfig.DwellTime);

				// A chosen camera gone by the time it is used: the selector, cancelled, leaves no capture
				// running; another camera chosen then shows its video.
				program.Form.SourceChangerFunction(settings, new MainForm.SourceChangedEvent(Path.Combine(root, "gone")));
				// The poll itself cancels the selector, and it succeeds once one is found.
				Assert.True(RunningProgram.WaitFor(() => RunningProgram.OnUiThread(delegate
				{
					CameraSelector selector = CameraTests.FindOpen<CameraSelector>();
					if (selector != null)
						selector.Invoke(new MethodInvoker(delegate { selector.CancelButton.PerformClick(); }));
					return selector != null;
				}), 10000), "no camera selector");
				Assert.True(RunningProgram.WaitFor(() => program.Form.ThreadStopped("ChangeCameraSource"), 10000));
				Assert.True(program.Form.ThreadStopped("ImageAcquisition"));
				Assert.True(program.Form.ThreadStopped("CursorControl"));
				program.Form.SourceChangerFunction(settings, new MainForm.SourceChangedEvent(Path.Combine(root, "desk")));
				// Non-black at the centre of the 320x240 frame means video arrives again.
				Assert.True(RunningProgram.WaitFor(() => program.Form.Camera != null && program.FramePixel(160, 120).ToArgb() != Color.Black.ToArgb(), 10000));
			}
		}
	}
}
