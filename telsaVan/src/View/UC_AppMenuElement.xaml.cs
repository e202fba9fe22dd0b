/*
 * Represents one application menu item as a checkable row. The constructor stores the item, shows
 * the item's description attribute as its name and sets the initial checked state.
 */
using System.Windows;
using System.Windows.Controls;
using telsaVan.Utilities;

namespace telsaVan.View
{
    /// <summary>
    ///     Interaction logic for UC_AppMenuElement.xaml
    /// </summary>
    public partial class UC_AppMenuElement : UserControl
    {
        #region Constructors

        public UC_AppMenuElement(E_ApplicationMenuItem vrpItem, bool vrpDefaultChecked)
        {
            InitializeComponent();
            // Points the data context at the control itself, so bindings in the XAML resolve
            // against its own properties.
            this.DataContext = this;

            ItemType = vrpItem;
            txtName.Text = vrpItem.GetAttributeDescription();
            Checked = vrpDefaultChecked;
        }

        #endregion

        #region Properties

        public bool Checked { get; set; }

        public E_ApplicationMenuItem ItemType { get; set; }

        #endregion
    }
}
