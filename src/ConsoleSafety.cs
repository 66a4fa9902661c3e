using System;
using System.Runtime.InteropServices;

namespace VoiceMaster
{
    public static class ConsoleSafety
    {
        [DllImport("kernel32.dll")]
        private static extern IntPtr GetStdHandle(int nStdHandle);

        [DllImport("kernel32.dll")]
        private static extern bool GetConsoleMode(IntPtr hConsoleHandle, out uint lpMode);

        [DllImport("kernel32.dll")]
        private static extern bool SetConsoleMode(IntPtr hConsoleHandle, uint dwMode);

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetConsoleWindow();

        [DllImport("user32.dll")]
        private static extern bool PostMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        private const int STD_INPUT_HANDLE = -10;
        private const uint ENABLE_QUICK_EDIT_MODE = 0x0040;
        private const uint ENABLE_EXTENDED_FLAGS = 0x0080;
        private const uint WM_KEYDOWN = 0x0100;
        private const uint WM_KEYUP = 0x0101;
        private const int VK_ESCAPE = 0x1B;

        // A click in MelonLoader's console selects text (QuickEdit) and blocks every console write, freezing the game.
        public static void DisableConsoleFreezing()
        {
            try
            {
                IntPtr input = GetStdHandle(STD_INPUT_HANDLE);
                if (GetConsoleMode(input, out uint mode))
                {
                    SetConsoleMode(input, (mode & ~ENABLE_QUICK_EDIT_MODE) | ENABLE_EXTENDED_FLAGS);
                }
            }
            catch
            {
                // No Windows console (or no kernel32): nothing to protect
            }
        }

        // A PAUSE key that reaches the console suspends its output until the next key press: press one for it.
        public static void EnsureConsoleNotPaused()
        {
            try
            {
                IntPtr console = GetConsoleWindow();
                if (console != IntPtr.Zero)
                {
                    PostMessage(console, WM_KEYDOWN, (IntPtr)VK_ESCAPE, IntPtr.Zero);
                    PostMessage(console, WM_KEYUP, (IntPtr)VK_ESCAPE, IntPtr.Zero);
                }
            }
            catch
            {
                // No Windows console: nothing can be paused
            }
        }
    }
}
