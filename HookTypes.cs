using System.Linq.Expressions;
using WindowsInput;
using WindowsInput.Native;
using System.Runtime.InteropServices;

namespace CameraMouse
{
    public enum HookType
    {
        /// <summary>
        /// Win32 hook ids for SetWindowsHookEx; the shown code installs only the mouse one.
        /// </summary>
        WH_KEYBOARD_LL = 13,
        WH_MOUSE_LL = 14,
    }

    // Structure contained in HOOKPROC
    [StructLayout(LayoutKind.Sequential)]
    public struct KBDLLHookStruct
    {
        // DWord is an unsigned 32-bit integer
        public int vkCode;        // [in] Specifies a virtual-key code. The code must be a value in the range 1 to 254
        /// <summary>
        /// Field order and sizes follow KBDLLHOOKSTRUCT, as Sequential marshalling needs.
        /// </summary>
        public int scanCode;       // [in] Specifies a hardware scan code for the key
        public int flags;
        public int time;          // [in] Specifies the time stamp for this message
        public System.IntPtr dwExtraInfo;   // [in] Specifies extra information associated with the message.
    }
}
