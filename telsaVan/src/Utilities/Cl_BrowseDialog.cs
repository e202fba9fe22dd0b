/*
 * Wraps the native window handle behind a WPF visual in a WinForms IWin32Window, which WinForms
 * dialogs accept as an owner. GetIWin32Window finds the HwndSource that hosts the visual and
 * passes its Handle to a private OldWindow, which returns that handle through the interface.
 */
using System;
using System.Windows.Forms;
using System.Windows;
using System.Windows.Media;
using System.Windows.Interop;

namespace telsaVan.Utilities
{
    /// <summary>
    /// Klasa rozszerzająca okienko wyboru pliku oni okienko WPSF
    /// </summary>
    public static class Cl_BrowseDialog
    {
        public static System.Windows.Forms.IWin32Window GetIWin32Window(this System.Windows.Media.Visual visual)
        {
            // The visual must already be shown in a window. Otherwise the as-cast yields null and
            // reading Handle throws a NullReferenceException.
            System.Windows.Interop.HwndSource source = System.Windows.PresentationSource.FromVisual(visual) as System.Windows.Interop.HwndSource;
            System.Windows.Forms.IWin32Window win = new OldWindow(source.Handle);
            return win;
        }

        /// <summary>
        /// Rozszerzenie obsługujące stary Winform
        /// </summary>
        private class OldWindow : System.Windows.Forms.IWin32Window
        {
            private readonly System.IntPtr _handle;
            public OldWindow(System.IntPtr handle)
            {
                _handle = handle;
            }

            #region IWin32Window Members

            System.IntPtr System.Windows.Forms.IWin32Window.Handle
            {
                get { return _handle; }
            }

            #endregion
        }
    }
}
