using System.Windows;
using System.Windows.Controls;

namespace telsaVan
{
    /// <summary>
    /// Interaction logic for UC_DocumentPosition.xaml
    /// </summary>
    public partial class UC_DocumentPosition : UserControl
    {
        /// <summary>
        /// Shows one document line item in seven grid columns; only the name column stretches.
        /// </summary>
        public UC_DocumentPosition()
        {
            // Needed so the named text blocks exist before use.
            InitializeComponent();
        }
    }
}
