using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Xunit;

namespace CameraMouse.Tests
{
	/// <summary>
	/// Runs each test in a process of its own, as Camera Mouse runs one main window a process:
	/// the test calls InParent first, which runs the same test in a child (this assembly's Main).
	/// </summary>
	internal static class Isolated
	{
		private static bool s_inChild;

		public static bool InParent(object test, [CallerMemberName] string method = "")
		{
			if (s_inChild)
				return false;
			string exe = typeof(Isolated).Assembly.Location;
			// Mono (libgdiplus, X) now and then dies of a segmentation fault in a program's first
			// seconds: a child that crashed (exit code other than 0 or 1, a test failure) runs again, up to three times.
			for (int attempt = 1; ; attempt++)
			{
				ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + exe + "\" " + test.GetType().FullName + " " + method);
				start.UseShellExecute = false;
				start.RedirectStandardOutput = true;
				if (!Directory.Exists("/dev/snd"))	// no sound card: ALSA's null device, as stubs/start.sh does
					start.EnvironmentVariables["ALSA_CONFIG_PATH"] = Path.Combine(Path.GetDirectoryName(exe), "null.conf");
				using (Process child = Process.Start(start))
				{
					string output = child.StandardOutput.ReadToEnd();
					Assert.True(child.WaitForExit(180000), "the test did not end");
					if (child.ExitCode > 1 && attempt < 3)
						continue;
					Assert.True(child.ExitCode == 0, "exit code " + child.ExitCode + ": " + output);
				}
				break;
			}
			return true;
		}

		public static int Main(string[] args)
		{
			s_inChild = true;
			try
			{
				Type type = typeof(Isolated).Assembly.GetType(args[0]);
				type.GetMethod(args[1]).Invoke(Activator.CreateInstance(type), null);
			}
			catch (TargetInvocationException e)
			{
				Console.WriteLine(e.InnerException);
				Console.Out.Flush();
				_exit(1);
			}
			_exit(0);	// Mono's Environment.Exit can wait for the program's threads
			return 0;
		}

		[DllImport("libc")]
		private static extern void _exit(int status);
	}
}
