using System.Windows;

namespace telsaVan
{
    /// <summary>
    /// The panel's application; it starts with MainWindow (App.xaml).
    /// </summary>
    public partial class App : Application
    {
    }
}
