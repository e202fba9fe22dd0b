// Stand-in for the outside MinimizeToTray helper (namespace Delay) that the panel's MainWindow
// calls: a minimized window leaves the taskbar for a tray icon; a click on the icon restores it.
using System;
using System.Windows;
using System.Windows.Forms;

namespace Delay
{
    public static class MinimizeToTray
    {
        public static void Enable(Window window)
        {
            NotifyIcon lcr_Icon = null;
            window.StateChanged += (s, e) =>
            {
                if (window.WindowState == WindowState.Minimized)
                {
                    if (lcr_Icon == null)
                    {
                        lcr_Icon = new NotifyIcon { Icon = System.Drawing.SystemIcons.Application };
                        lcr_Icon.Click += (s2, e2) =>
                        {
                            window.Show();
                            window.WindowState = WindowState.Normal;
                        };
                    }
                    lcr_Icon.Text = window.Title.Length > 63 ? window.Title.Substring(0, 63) : window.Title;
                    lcr_Icon.Visible = true;
                    window.ShowInTaskbar = false;
                }
                else if (lcr_Icon != null)
                {
                    lcr_Icon.Visible = false;
                    window.ShowInTaskbar = true;
                }
            };
            window.Closed += (s, e) => { if (lcr_Icon != null) lcr_Icon.Dispose(); };
        }
    }
}
