// Stand-in for WindowsInput (InputSimulator), which no registry here serves. Only what Camera Mouse
// calls: Mouse.MoveMouseTo with absolute coordinates 0-65535 over the primary screen, sent through
// user32's SendInput (on this machine the Windows stand-in, libuser32.so, moves the X pointer).
using System;
using System.Runtime.InteropServices;
using WindowsInput.Native;

namespace WindowsInput
{
	public interface IMouseSimulator
	{
		IMouseSimulator MoveMouseTo(double absoluteX, double absoluteY);
	}

	public class InputSimulator
	{
		private IMouseSimulator m_mouse = new MouseSimulator();

		public IMouseSimulator Mouse
		{
			get { return m_mouse; }
		}
	}

	internal sealed class MouseSimulator : IMouseSimulator
	{
		public IMouseSimulator MoveMouseTo(double absoluteX, double absoluteY)
		{
			NativeMethods.INPUT input = new NativeMethods.INPUT();
			input.type = NativeMethods.INPUT_MOUSE;
			input.mouse.dx = (int)Math.Truncate(absoluteX);
			input.mouse.dy = (int)Math.Truncate(absoluteY);
			input.mouse.dwFlags = NativeMethods.MOUSEEVENTF_MOVE | NativeMethods.MOUSEEVENTF_ABSOLUTE;
			NativeMethods.SendInput(1, new NativeMethods.INPUT[] { input }, Marshal.SizeOf(typeof(NativeMethods.INPUT)));
			return this;
		}
	}
}

namespace WindowsInput.Native
{
	internal static class NativeMethods
	{
		public const int INPUT_MOUSE = 0;
		public const uint MOUSEEVENTF_MOVE = 0x0001;
		public const uint MOUSEEVENTF_ABSOLUTE = 0x8000;

		[StructLayout(LayoutKind.Sequential)]
		public struct MOUSEINPUT
		{
			public int dx;
			public int dy;
			public uint mouseData;
			public uint dwFlags;
			public uint time;
			public IntPtr dwExtraInfo;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct INPUT
		{
			public int type;
			public MOUSEINPUT mouse;
		}

		[DllImport("user32.dll", SetLastError = true)]
		public static extern uint SendInput(uint nInputs, INPUT[] pInputs, int cbSize);
	}
}
