/*
 * Hosts a report control in a window that the user can drag by its header and resize from the
 * bottom-right corner. Once the native window source exists, the window keeps it and adds a hook.
 * A resize then sends a message to its handle so that the operating system performs the resize.
 * Dispose releases that source.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows.Input;
using System.Windows.Media;

namespace telsaVan
{
    /// <summary>
    /// Interaction logic for W_Report.xaml
    /// </summary>
    public partial class W_Report : Window, IDisposable
    {
        /// <summary>
        /// Assigned in InitializeWindowSource. ResizeWindow uses its Handle, so resizing works only
        /// after SourceInitialized has fired.
        /// </summary>
        private HwndSource hwndSource;
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);
        public W_Report(UserControl vrpReportControl, string vrpTitle)
        {
            this.Title = vrpTitle;
            InitializeComponent();
            // The native handle does not exist yet in the constructor, so the source is captured
            // when SourceInitialized fires.
            this.SourceInitialized += this.InitializeWindowSource;
            stkContent.Children.Add(vrpReportControl);

        }

        private void DisplayResizeCursor(object sender, MouseEventArgs e)
        {
           
            this.Cursor = Cursors.SizeNWSE;
        }

        private void Resize(object sender, MouseButtonEventArgs e)
        {
            
            ResizeWindow(ResizeDirection.BottomRight);
        }
        private void ResizeWindow(ResizeDirection direction)
        {
            // wParam is 61440 plus the direction value, so BottomRight (8) gives 61448; lParam is
            // zero.
            SendMessage(hwndSource.Handle, 0x112, (IntPtr)(61440 + (int)direction), IntPtr.Zero);
            
        }
        public enum ResizeDirection
        {
            Left = 1,
            Right = 2,
            Top = 3,
            TopLeft = 4,
            TopRight = 5,
            Bottom = 6,
            BottomLeft = 7,
            BottomRight = 8,
        }

        #region Dispose

        /// <summary>
        /// Returns zero without setting handled, so every message continues to normal processing.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam,
                               IntPtr lParam, ref bool handled)
        {
            return IntPtr.Zero;
        }

        private void InitializeWindowSource(object sender, EventArgs e)
        {
            this.hwndSource = PresentationSource.FromVisual(sender as Visual) as HwndSource;
            this.hwndSource.AddHook(WndProc);
        }

        public void Dispose()
        {
            // The null check makes a second Dispose call do nothing.
            if (this.hwndSource != null)
            {
                this.hwndSource.Dispose();
                this.hwndSource = null;
            }
        }
        #endregion

        private void brdReportLbl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void Rectangle_MouseLeave(object sender, MouseEventArgs e)
        {
            // Resets the cursor that DisplayResizeCursor set, once the pointer leaves the grip.
            this.Cursor = null;
        }

        private void closeBtn_MouseDown(object sender, MouseEventArgs e)
        {
            Close();
        }

    }
}
