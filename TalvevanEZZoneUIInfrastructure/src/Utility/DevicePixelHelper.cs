/*
 * Reads the screen's dots per inch through Win32 GDI calls and converts between WPF logical units
 * (1/96 inch) and device pixels. DpiX and DpiY query the screen device context on first use and
 * cache both values in static fields, so the values are read only once. The transform methods
 * scale by DPI over 96 and truncate the result toward zero.
 */
using System;
using System.Runtime.InteropServices;

namespace Talvevan.EZZone.UI.Infrastructure.Utility
{
    public static class DevicePixelHelper
    {
        /// <summary>
        /// GetDeviceCaps indexes that ask for pixels per logical inch horizontally and vertically.
        /// </summary>
        private const int LogPixelsX = 88;
        private const int LogPixelsY = 90;
        private static int dpiX = 0;
        private static int dpiY = 0;

        [DllImport("gdi32.dll")]
        static extern int GetDeviceCaps(IntPtr hDc, int nIndex);

        [DllImport("user32.dll", EntryPoint = "GetDC")]
        private static extern IntPtr GetDc(IntPtr hWnd);

        [DllImport("user32.dll", EntryPoint = "ReleaseDC")]
        private static extern int ReleaseDc(IntPtr hWnd, IntPtr hDc);

        /// <summary>
        /// Gets the X dpi.
        /// </summary>
        public static int DpiX
        {
            get
            {
                // Zero means not yet read. Either property calls GetDpi, which fills both fields
                // at once.
                if (dpiX == 0)
                {
                    GetDpi();
                }

                return dpiX;
            }
        }

        /// <summary>
        /// Gets the Y dpi.
        /// </summary>
        public static int DpiY
        {
            get
            {
                if (dpiY == 0)
                {
                    GetDpi();
                }

                return dpiY;
            }
        }

        public static double HorizontalDevicePixelsPerLogicalUnit
        {
            get
            {
                return DpiX / 96.0;
            }
        }

        public static double VerticalDevicePixelsPerLogicalUnit
        {
            get
            {
                return DpiY / 96.0;
            }
        }

        /// <summary>
        ///     Gets the actual system dpi
        /// </summary>
        private static void GetDpi()
        {
            // A zero window handle gets the device context for the whole screen. It is released
            // right after both reads, and a failure to get it throws.
            var dc = GetDc(IntPtr.Zero);
            if (dc != IntPtr.Zero)
            {
                dpiX = GetDeviceCaps(dc, LogPixelsX);
                dpiY = GetDeviceCaps(dc, LogPixelsY);
                ReleaseDc(IntPtr.Zero, dc);
            }
            else
                throw new Exception("Failed to get DC");
        }

        public static void TransformLogicalUnitsToDevicePixels(double unitX, double unitY, out int pixelX,
            out int pixelY)
        {
            // For example, at 144 dpi the factor is 1.5, so 10.3 units becomes 15.45 pixels,
            // truncated to 15.
            pixelX = (int) (HorizontalDevicePixelsPerLogicalUnit*unitX);
            pixelY = (int) (VerticalDevicePixelsPerLogicalUnit*unitY);
        }

        public static void TransformDevicePixelsToLogicalUnits(double pixelX, double pixelY, out int unitX,
            out int unitY)
        {
            unitX = (int) (pixelX/HorizontalDevicePixelsPerLogicalUnit);
            unitY = (int) (pixelY/VerticalDevicePixelsPerLogicalUnit);
        }
    }
}
