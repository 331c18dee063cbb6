/*
 * Win32 interop for setting an edit control's placeholder text: EM_SETCUEBANNER is sent through
 * SendMessage, with a Unicode string as lParam.
 */
using System.Runtime.InteropServices;

namespace CALLAZA.EFAKTURY.Mapper
{
    internal static class NativeMethods
    {
        public const int i_EM_SETCUEBANNER = 0x1501;

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern System.IntPtr SendMessage(System.IntPtr hWnd, int msg, System.IntPtr wParam, string lParam);
    }
}
