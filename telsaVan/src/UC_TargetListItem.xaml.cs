/*
 * Shows one target as a list row that keeps the target's id and displays its name, and opens
 * per-target windows as modal dialogs owned by the application's main window. Deletion is handed
 * to the enclosing UC_Reports, which is found by walking up the tree of parents.
 */
using System.Windows.Controls;
using System.Windows.Input;
using telsaVan.Utilities;

namespace telsaVan
{
    public partial class UC_TargetListItem : UserControl
    {
        /// <summary>
        /// The id is set in the constructor and passed to every window this row opens, so changing
        /// it later redirects the edit, users and result dialogs.
        /// </summary>
        public int vrcTargetId = 0;
        public UC_TargetListItem(int vrpStId, string vrpName)
        {
            this.InitializeComponent();
            txtTargetName.Text = vrpName;
            vrcTargetId = vrpStId;            
        }
        private void btnDelete_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The row must sit inside a UC_Reports for this lookup to find the parent that removes
            // it.
            var lvrParent = Cl_Common.FindParent<telsaVan.View.UC_Reports>(this);
            lvrParent.TargetRemove(this);
        }

        private void btnEdit_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            W_Target lvrW_Target = new W_Target(vrcTargetId);
            lvrW_Target.Owner = System.Windows.Application.Current.MainWindow;
            lvrW_Target.ShowDialog();
        }

        private void btnUsers_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The users and thresholds windows also get the name as currently displayed, not just
            // the id.
            telsaVan.View.W_TargetUser lvrW_TargetUser = new telsaVan.View.W_TargetUser(vrcTargetId, txtTargetName.Text);
            lvrW_TargetUser.Owner = System.Windows.Application.Current.MainWindow;
            lvrW_TargetUser.ShowDialog();
        }

        private void btnResult_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            telsaVan.View.W_SalesThresholds lvrW_SalesThresholds = new telsaVan.View.W_SalesThresholds(vrcTargetId, txtTargetName.Text);
            lvrW_SalesThresholds.Owner = System.Windows.Application.Current.MainWindow;
            lvrW_SalesThresholds.ShowDialog();            
        }
    }
}
