/*
 * Builds a UC_Locations control with a true flag when the window loads, sizing it and its cnvRoot
 * to grdGrid's Height and Width.
 */
using System.Windows;

namespace telsaVan.View
{
    /// <summary>
    /// Interaction logic for LocationFullScreenWindow.xaml
    /// </summary>
    public partial class LocationFullScreenWindow
    {
        public LocationFullScreenWindow()
        {
            InitializeComponent();
        }

        void LocationFullScreenWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            // The nested cnvRoot initializer sets size on the control's existing cnvRoot instead
            // of replacing it.
            var ucLocations = new UC_Locations(true)
                {
                    Height = grdGrid.Height,
                    Width = grdGrid.Width,
                    cnvRoot =
                        {
                            Height = grdGrid.Height,
                            Width = grdGrid.Width
                        }
                };
            // The control joins grdGrid only after Loaded fires.
            grdGrid.Children.Add(ucLocations);
        }
    }
}
