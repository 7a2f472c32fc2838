/*
 * Captures on-screen pixels as WPF BitmapSource objects. CaptureBrowserImage renders a WinForms
 * WebBrowser through DrawToBitmap, and CaptureWindow copies a window's device context with GDI
 * BitBlt. Both pass a GDI bitmap handle to Imaging.CreateBitmapSourceFromHBitmap and then delete
 * that handle. The nested User32 and GDI32 classes declare the native calls used.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Drawing;
using System.Windows;
using System.Windows.Media.Imaging;
namespace IXVEVO.PelnoRex.Zalrilix
{
    public class ScreenHelper
    {

        /// <summary>
        /// A COM interface bound by its IID and derived from IUnknown. Its methods follow the
        /// native vtable order, so they must not be reordered.
        /// </summary>
        [ComImport]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        [Guid("3050f669-98b5-11cf-bb82-00aa00bdce0b")]
        [ComVisible(true)]
        private interface IHTMLElementRender
        {
            void DrawToDC([In] IntPtr hDC);

            void SetDocumentPrinter(
               [In, MarshalAs(UnmanagedType.BStr)] string bstrPrinterName,
               [In] IntPtr hDC);
        };

        /// <summary>
        /// Width (cx) and height (cy) in the Win32 layout.
        /// </summary>
        public struct SIZE
        {
            public int cx;
            public int cy;
        }

        /// <summary>
        /// Returns null when the page looks blank (white top-left pixel) and also when any step
        /// throws, because the catch swallows every exception. The GDI+ bitmap is disposed on
        /// every path.
        /// </summary>
        public static BitmapSource CaptureBrowserImage(System.Windows.Forms.WebBrowser browser)
        {
            BitmapSource imageSource = null;
            Bitmap bmp = null;
            try
            {
                // The capture matches the control's current size, so an 800 by 600 browser gives
                // an 800 by 600 bitmap.
                System.Drawing.Size size = new System.Drawing.Size(browser.Width, browser.Height);
                bmp = new Bitmap(size.Width, size.Height);
                browser.DrawToBitmap(bmp, new Rectangle(0, 0, size.Width, size.Height));
                 // A white top-left pixel is taken to mean an empty page. No GDI handle exists yet
                 // at this point, so the outer finally only has to dispose bmp.
                 if (bmp.GetPixel(0, 0) == System.Drawing.Color.White)
                    {
                        return null;
                    }
                 else
                 {
                     // GetHbitmap creates a separate GDI handle that the caller must delete. The
                     // inner finally deletes it even if the conversion throws.
                     IntPtr bmpHandle = bmp.GetHbitmap();
                     if (bmpHandle != IntPtr.Zero)
                     {
                         try
                         {
                             imageSource = Imaging.CreateBitmapSourceFromHBitmap(bmpHandle, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                         }
                         finally
                         {
                             GDI32.DeleteObject(bmpHandle);
                         }
                     }
                 }
            }
            catch
            {
            }
            finally
            {
                if (bmp != null)
                    bmp.Dispose();
            }
            return imageSource;

        }

        public static BitmapSource CaptureWindow(IntPtr handle)
        {
            // GetWindowDC covers the whole window, including the title bar and borders. That is
            // why the size comes from GetWindowRect, which gives the outer bounds.
            IntPtr hdcSrc = User32.GetWindowDC(handle);
            User32.RECT windowRect = new User32.RECT();
            User32.GetWindowRect(handle, ref windowRect);
            // Example: left 100, right 900, top 50 and bottom 650 give an 800 by 600 copy.
            int width = windowRect.right - windowRect.left;
            int height = windowRect.bottom - windowRect.top;
            IntPtr hdcDest = GDI32.CreateCompatibleDC(hdcSrc);
            IntPtr hBitmap = GDI32.CreateCompatibleBitmap(hdcSrc, width, height);
            // The new bitmap is selected into the memory DC so that BitBlt draws into it. The
            // previous object is put back before DeleteDC, so the bitmap is no longer selected
            // when it is converted and deleted.
            IntPtr hOld = GDI32.SelectObject(hdcDest, hBitmap);
            GDI32.BitBlt(hdcDest, 0, 0, width, height, hdcSrc, 0, 0, GDI32.SRCCOPY);
            GDI32.SelectObject(hdcDest, hOld);
            GDI32.DeleteDC(hdcDest);
            User32.ReleaseDC(handle, hdcSrc);

            BitmapSource returnBMP = null;
            // CreateCompatibleBitmap returns zero on failure, and in that case null is returned.
            if (hBitmap != IntPtr.Zero)
            {
                returnBMP = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }

            // The BitmapSource has already been built from the handle, so the GDI bitmap is
            // released here.
            GDI32.DeleteObject(hBitmap);
             
            return returnBMP;
        }

        public class User32
        {

            /// <summary>
            /// Win32 struct layouts. CURSORINFO.cbSize must be set to the struct size before
            /// GetCursorInfo fills it.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            public struct CURSORINFO
            {
                public Int32 cbSize;
                public Int32 flags;
                public IntPtr hCursor;
                public POINT ptScreenPos;
            }

            [StructLayout(LayoutKind.Sequential)]
            public struct ICONINFO
            {
                public bool fIcon;
                public int xHotspot;
                public int yHotspot;
                public IntPtr hbmMask;
                public IntPtr hbmColor;
            }

            [StructLayout(LayoutKind.Sequential)]
            public struct POINT
            {
                public int x;
                public int y;
            }
            [StructLayout(LayoutKind.Sequential)]
            public struct RECT
            {
                public int left;
                public int top;
                public int right;
                public int bottom;
            }

            /// <summary>
            /// GetSystemMetrics indexes for the width and height of the primary screen.
            /// </summary>
            public const Int32 SM_CXSCREEN = 0;
            public const Int32 SM_CYSCREEN = 1;
            // win32 constants
            public const int CURSOR_SHOWING = 0x00000001;

            [DllImport("user32.dll")]
            public static extern IntPtr GetDesktopWindow();
            [DllImport("user32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
            public static extern IntPtr GetWindowDC(IntPtr hWnd);
            [DllImport("user32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
            public static extern IntPtr ReleaseDC(IntPtr hWnd, IntPtr hDC);
            [DllImport("user32.dll")]
            public static extern IntPtr GetDC(IntPtr ptr);
            /// <summary>
            /// Fills rect with the window's outer bounds in screen coordinates.
            /// </summary>
            [DllImport("user32.dll")]
            public static extern IntPtr GetWindowRect(IntPtr hWnd, ref RECT rect);
            [DllImport("user32.dll")]
            public static extern bool GetCursorInfo(out CURSORINFO pci);
            [DllImport("user32.dll")]
            public static extern IntPtr CopyIcon(IntPtr hIcon);
            [DllImport("user32.dll")]
            public static extern bool GetIconInfo(IntPtr hIcon, out ICONINFO piconinfo);
            [DllImport("user32.dll")]
            public static extern int GetSystemMetrics(int nIndex);
            [DllImport("user32.dll")]
            public static extern bool DestroyIcon(IntPtr hIcon);
        }

        public class GDI32
        {
            /// <summary>
            /// The BitBlt raster operation that copies source pixels unchanged.
            /// </summary>
            public const int SRCCOPY = 13369376;
            public const int SRCCOPY2 = 13369376;
            [DllImport("gdi32.dll")]
            public static extern bool BitBlt(IntPtr hObject, int nXDest, int nYDest, int nWidth, int nHeight, IntPtr hObjectSource, int nXSrc, int nYSrc, int dwRop);
            [DllImport("gdi32.dll")]
            public static extern IntPtr CreateCompatibleBitmap(IntPtr hDC, int nWidth, int nHeight);
            [DllImport("gdi32.dll")]
            public static extern IntPtr CreateCompatibleDC(IntPtr hDC);
            [DllImport("gdi32.dll")]
            public static extern IntPtr CreateDC(IntPtr lpszDriver, string lpszDevice, IntPtr lpszOutput, IntPtr lpInitData);
            [DllImport("gdi32.dll")]
            public static extern bool DeleteDC(IntPtr hDC);
            [DllImport("gdi32.dll")]
            public static extern bool DeleteObject(IntPtr hObject);
            [DllImport("gdi32.dll")]
            public static extern IntPtr SelectObject(IntPtr hDC, IntPtr hObject);
        }
    }
}
