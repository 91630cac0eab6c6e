using System.Drawing;
using System.IO;
using CameraMouse.UserInterface;
using Xunit;

namespace CameraMouse.Tests
{
	public class StartTests
	{
		[Fact]
		public void WithoutCamera_SaysSo_ThenShowsVideoWhenOneIsPlugged()
		{
			if (Isolated.InParent(this))
				return;
			// No camera names gives an empty source root.
			string cameras = RunningProgram.Cameras();
			using (RunningProgram program = new RunningProgram(cameras))
			{
				Assert.True(RunningProgram.WaitFor(() => program.Message == program.Form.NO_SOURCES_FOUND, 5000));
				// Moving a camera folder made under another root into the watched one acts as
				// plugging a camera in.
				Directory.Move(Path.Combine(RunningProgram.Cameras("webcam"), "webcam"), Path.Combine(cameras, "webcam"));
				Assert.True(RunningProgram.WaitFor(() => program.Message == MainForm.PLEASE_CLICK_TF, 10000));
				Assert.True(RunningProgram.WaitFor(() => program.FramePixel(160, 120).ToArgb() != Color.Black.ToArgb(), 10000));
			}
		}

		[Fact]
		public void Configuration_FirstStartWritesDefaults_ChangeIsKept_UnreadableFileGivesDefaults()
		{
			if (Isolated.InParent(this))
				return;
			// With no file, this is a first start and must write defaults.
			File.Delete(RunningProgram.ConfigFile);
			string cameras = RunningProgram.Cameras();
			using (RunningProgram program = new RunningProgram(cameras))
			{
				Assert.True(File.Exists(RunningProgram.ConfigFile));
				Assert.Equal(1f, program.Form.CurrentConfig.DwellTime);
				program.Form.CurrentConfig.DwellTime = 2.5f;
				program.Form.SaveConfig();
			}
			using (RunningProgram program = new RunningProgram(cameras))
			{
				Assert.Equal(2.5f, program.Form.CurrentConfig.DwellTime);
			}
			// An unreadable file must fall back to defaults, not keep 2.5.
			File.WriteAllText(RunningProgram.ConfigFile, "not a configuration");
			using (RunningProgram program = new RunningProgram(cameras))
			{
				Assert.Equal(1f, program.Form.CurrentConfig.DwellTime);
				Assert.True(program.Form.CurrentConfig.ClickingEnabled);
			}
		}
	}
}
