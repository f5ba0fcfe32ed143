using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace ImagesConverter
{
    /// <summary>
    /// Extends the glass frame of a window into its client area through the Desktop Window
    /// Manager (Windows Vista or later).
    /// </summary>
    public static class AeroForms
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct Margins
        {
            public int Left;
            public int Right;
            public int Top;
            public int Bottom;
        }

        [DllImport("dwmapi.dll", PreserveSig = false)]
        private static extern void DwmExtendFrameIntoClientArea(IntPtr hwnd, ref Margins margins);

        [DllImport("dwmapi.dll", PreserveSig = false)]
        private static extern bool DwmIsCompositionEnabled();

        /// <summary>
        /// Shows glass over the given thickness of the window's edges; does nothing while desktop
        /// composition is off. The window must already have a handle (call it once loaded).
        /// </summary>
        public static void ApplyAero(Window window, Thickness thickness)
        {
            if (!DwmIsCompositionEnabled())
                return;

            IntPtr handle = new WindowInteropHelper(window).Handle;
            // Glass shows only where WPF draws nothing, so both the window and its host are cleared.
            window.Background = Brushes.Transparent;
            HwndSource.FromHwnd(handle).CompositionTarget.BackgroundColor = Colors.Transparent;

            Margins margins = new Margins
            {
                Left = (int)thickness.Left,
                Right = (int)thickness.Right,
                Top = (int)thickness.Top,
                Bottom = (int)thickness.Bottom
            };
            DwmExtendFrameIntoClientArea(handle, ref margins);
        }
    }
}
