/*
 * Shows one sales target row: user, date range, current and goal amounts, unit, and two
 * percentages, time elapsed and goal reached. All values are computed once, when the control is
 * built.
 */
using System;
using System.Windows.Controls;
using telsaVan.Entity;

namespace telsaVan.View
{
    /// <summary>
    /// Interaction logic for UC_SalesThresholdsListItem.xaml
    /// </summary>
    public partial class UC_SalesThresholdsListItem : UserControl
    {
        private readonly ClE_TargetSalesThreshold vrcTarget;

        public UC_SalesThresholdsListItem(ClE_TargetSalesThreshold vrpTarget)
        {
            InitializeComponent();
            vrcTarget = vrpTarget;
            FillUserControl();
        }

        private void FillUserControl()
        {
            txtName.Text = vrcTarget.UserName;
            txtDateFrom.Text = vrcTarget.DateFrom.ToString("dd-MM-yyyy");
            txtDateTo.Text = vrcTarget.DateTo.ToString("dd-MM-yyyy");
            txtAmountCurrent.Text = String.Format("{0:0.00}", vrcTarget.Current) + "/" +
                                    String.Format("{0:0.00}", vrcTarget.Goal);
            // A null or empty unit falls back to "zł".
            txtUoM.Text = String.IsNullOrEmpty(vrcTarget.UM) ? "zł" : vrcTarget.UM;
            txtPercentTime.Text = CountPercentTime().ToString() + " %";
            txtPercentProgress.Text = CountProgress().ToString() + " %";
        }

        private decimal CountPercentTime()
        {
            // Elapsed days divided by total days, times 100, rounded by Math.Round's default
            // banker's rounding; e.g. 3 of 10 days gives 30. The result is not clamped, so it is
            // negative before the start and over 100 after the end. A zero-length range gives 100
            // once DateFrom is reached and 0 before it.
            decimal vrlSpan = (decimal) (vrcTarget.DateTo - vrcTarget.DateFrom).TotalDays;
            if (vrlSpan == 0)
                return DateTime.Today >= vrcTarget.DateFrom ? 100 : 0;
            return
                Math.Round(
                    ((decimal) (DateTime.Today - vrcTarget.DateFrom).TotalDays*100)/
                    vrlSpan);
        }

        private decimal CountProgress()
        {
            // Current over Goal as a rounded percentage, e.g. 750 of 1000 gives 75, and amounts
            // past the goal give more than 100.
            return Math.Round((vrcTarget.Current/vrcTarget.Goal)*100);
        }
    }
}
