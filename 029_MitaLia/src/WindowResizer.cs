using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Shapes;

namespace MitaLia
{
    /// <summary>Resizes a window without a border by the grips at its edges (named left, topRight, ...).</summary>
    public class WindowResizer
    {
        private const int WM_SYSCOMMAND = 0x0112;
        private const int SC_SIZE = 0xF000;

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        private readonly Window window;

        public WindowResizer(Window window)
        {
            this.window = window;
        }

        /// <summary>The edge's number for the system's size command (left 1, right 2, top 3 ...).</summary>
        private static int Direction(object grip)
        {
            switch ((grip as Rectangle)?.Name)
            {
                case "left": return 1;
                case "right": return 2;
                case "top": return 3;
                case "topLeft": return 4;
                case "topRight": return 5;
                case "bottom": return 6;
                case "bottomLeft": return 7;
                case "bottomRight": return 8;
                default: return 0;
            }
        }

        public void resizeWindow(object sender)
        {
            int direction = Direction(sender);
            if (direction != 0 && window.WindowState == WindowState.Normal)
                SendMessage(new WindowInteropHelper(window).Handle, WM_SYSCOMMAND, new IntPtr(SC_SIZE + direction), IntPtr.Zero);
        }

        public void displayResizeCursor(object sender)
        {
            switch (Direction(sender))
            {
                case 1:
                case 2:
                    window.Cursor = Cursors.SizeWE;
                    break;
                case 3:
                case 6:
                    window.Cursor = Cursors.SizeNS;
                    break;
                case 4:
                case 8:
                    window.Cursor = Cursors.SizeNWSE;
                    break;
                case 5:
                case 7:
                    window.Cursor = Cursors.SizeNESW;
                    break;
            }
        }

        public void resetCursor()
        {
            window.Cursor = Cursors.Arrow;
        }
    }
}
