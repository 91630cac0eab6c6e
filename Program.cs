/*
 * Runs the main form on an STA thread only when no other process holds the named mutex, then saves
 * the configuration after the form closes and releases the mutex.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using CameraMouse.Internals;
using CameraMouse.UserInterface;

namespace CameraMouse
{
	internal static class Program
	{
		[STAThread]
		private static void Main()
		{
			bool firstInstance;
			MutexHolder.Mutex = new Mutex(true, "CameraMouse_SingleInstance", out firstInstance);
			if (!firstInstance)
				return;
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			MainForm form = new MainForm();
			Application.Run(form);
			form.SaveConfig();
			MutexHolder.Mutex.ReleaseMutex();
		}
	}
}
