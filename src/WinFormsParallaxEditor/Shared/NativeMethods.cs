/*
 * user32 imports plus message constants; sending WM_NCLBUTTONDOWN with HTCAPTION makes Windows
 * treat a mouse press as one on the title bar.
 */
using System.Runtime.InteropServices;

namespace WinFormsParallaxEditor.Shared
{
    public static class NativeMethods
    {
        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();

        [DllImport("user32.dll")]
        public static extern int SendMessage(System.IntPtr hWnd, int Msg, System.IntPtr wParam, System.IntPtr lParam);

        public const int WM_NCLBUTTONDOWN = 0xA1;
        public const int HTCAPTION = 0x2;
    }
}
