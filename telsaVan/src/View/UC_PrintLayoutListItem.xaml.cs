/*
 * A list row for one print layout that keeps the layout id and passes its delete and edit clicks
 * to the nearest UC_Reports ancestor.
 */
using System.Windows.Controls;
using System.Windows.Input;
using telsaVan.Utilities;
using UserControl = System.Windows.Controls.UserControl;

namespace telsaVan.View
{
    /// <summary>
    /// Interaction logic for UC_PrintLayoutListItem.xaml
    /// </summary>
    public partial class UC_PrintLayoutListItem : UserControl
    {
        private readonly int vrcPrintLayoutId;

        public UC_PrintLayoutListItem(int vrpPrintLayoutId)
        {
            InitializeComponent();
            vrcPrintLayoutId = vrpPrintLayoutId;
        }

        private void btnDelete_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Cl_Common.FindParent<UC_Reports>(this).PrintLayoutRemove(this);
        }

        private void btnEdit_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The editor opens modally for this id. Once it closes, whatever its result, the
            // parent list is rebuilt from the data, and a fresh row replaces this one.
            var toEdit = new W_PrintPattern(vrcPrintLayoutId)
            {
                Owner = System.Windows.Application.Current.MainWindow
            };
            toEdit.ShowDialog();
            var uc = Cl_Common.FindParent<UC_Reports>(this);
            uc.RefreshPrintLayouts();
        }

        public int PrintLayoutId
        {
            get { return vrcPrintLayoutId; }
        }
    }
}
