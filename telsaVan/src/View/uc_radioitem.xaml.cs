/*
 * Radio-item row that forwards its events to the enclosing W_Radio: focusing either text box calls
 * AddRadioItem on it, and releasing the left mouse button on the delete image calls
 * RemoveRadioItem.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

using telsaVan.Utilities;

namespace telsaVan.View
{
    public partial class UC_RadioItem
    {
        public UC_RadioItem()
        {
            InitializeComponent();
        }

        private void txtDesc_GotFocus(object sender, RoutedEventArgs e)
        {
            Cl_Common.FindParent<W_Radio>(this).AddRadioItem();
        }

        private void txtKey_GotFocus(object sender, RoutedEventArgs e)
        {
            Cl_Common.FindParent<W_Radio>(this).AddRadioItem();
        }

        private void imgDelete_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Passes this instance so the parent knows which row to remove.
            Cl_Common.FindParent<W_Radio>(this).RemoveRadioItem(this);
        }
    }
}
