using System;
using System.Linq;
using System.Windows;

namespace telsaVan
{
    /// <summary>
    /// The panel's application; it starts with MainWindow (App.xaml), or with the uninstall window
    /// when an uninstaller starts it as "telsaVan.exe /uninstall".
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            if (e.Args.Contains("/uninstall"))
                StartupUri = new Uri("View/W_Uninstall.xaml", UriKind.Relative);
            base.OnStartup(e);
        }
    }
}
