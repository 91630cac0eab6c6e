/*
 * Declares the user32.dll functions the program calls through P/Invoke. KeyboardInfo polls whether
 * a watched key is down at the moment of the call, without a keyboard hook or message loop.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace CameraMouse
{
	/// <summary>
	/// The user32.dll entry points Camera Mouse calls.
	/// </summary>
	public static class User32
	{
		/// <summary>
		/// Index values for GetSystemMetrics: 0 asks for the primary screen's width and 1 for its
		/// height, in pixels.
		/// </summary>
		public const int CX_SCREEN = 0;
		public const int CY_SCREEN = 1;

		[StructLayout(LayoutKind.Sequential)]
		public struct POINT
		{
			public int X;
			public int Y;
		}

		[DllImport("user32.dll")]
		public static extern int GetSystemMetrics(int index);
		[DllImport("user32.dll")]
		public static extern bool GetCursorPos(out POINT point);
		[DllImport("user32.dll")]
		public static extern int GetForegroundWindow();
		[DllImport("user32.dll")]
		public static extern int GetWindowText(int hWnd, StringBuilder text, int maxCount);
		[DllImport("user32.dll")]
		public static extern int SetForegroundWindow(int hWnd);
		[DllImport("user32.dll")]
		public static extern void mouse_event(uint flags, uint dx, uint dy, uint data, uint extraInfo);
		[DllImport("user32.dll")]
		public static extern short GetAsyncKeyState(int vKey);
	}

	/// <summary>
	/// The state of the keys Camera Mouse watches.
	/// </summary>
	public static class KeyboardInfo
	{
		public enum VKey
		{
			Control = 0x11,
			Alt = 0x12,
			F1 = 0x70,
			F2 = 0x71,
			F3 = 0x72,
			F4 = 0x73,
			F5 = 0x74,
			F6 = 0x75,
			F7 = 0x76,
			F8 = 0x77,
			F9 = 0x78,
			F10 = 0x79,
			F11 = 0x7A,
			F12 = 0x7B
		}

		public static bool IsKeyDown(VKey key)
		{
			// GetAsyncKeyState sets the high bit of its result while the key is down; masking with
			// 0x8000 ignores the low bit, which reports an earlier press.
			return (User32.GetAsyncKeyState((int)key) & 0x8000) != 0;
		}
	}
}
