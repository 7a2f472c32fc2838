/*
 * Popup that, each time it opens, moves and sizes its own native window with SetWindowPos. The
 * position is the screen point of PlacementTarget shifted by HorizontalOffset and VerticalOffset,
 * and the size is Width and Height. It then focuses itself and toggles Visibility to Hidden and
 * back to Visible.
 */
using System;
using System.Windows.Controls.Primitives;
using System.Windows;
using System.Runtime.InteropServices;

namespace IXVEVO.PelnoRex.Zalrilix
{
    public class InlinePopup : Popup
    {
        [DllImport("user32")]
        static extern int SetWindowPos(IntPtr hwnd, int hwndInsertAfter, int x, int y, int cx, int cy, int wFlags);
       

        public InlinePopup()
        {
            this.LostFocus += new RoutedEventHandler(InlinePopup_LostFocus);
        }

        void InlinePopup_LostFocus(object sender, RoutedEventArgs e)
        {
        }
        public FrameworkElement HwndVisual = null;
        protected override void OnOpened(EventArgs e)
        {
            base.OnOpened(e);
            UpdatePosition();
        }

        public void UpdatePosition()
        {
            // PlacementTarget must already be set and shown on screen, because this conversion
            // runs outside the try.
            Point p = this.PlacementTarget.PointToScreen(new Point(this.HorizontalOffset, this.VerticalOffset));            
           
            try
            {
                IntPtr handle = ((System.Windows.Interop.HwndSource)PresentationSource.FromVisual(this.Child)).Handle;

                // Coordinates are truncated to whole pixels. Any exception from the handle lookup
                // or from this call is discarded by the empty catch.
                SetWindowPos(handle, -2, (int)p.X, (int)p.Y, (int)(this.Width), (int)(this.Height), 0x0010);
                this.Focus();
                this.Visibility = System.Windows.Visibility.Hidden;
                this.Visibility = System.Windows.Visibility.Visible;                

            }
            catch { }                        
        }


    }
}
