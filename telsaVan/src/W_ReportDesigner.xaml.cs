/*
 * Dialog for defining a report, where OK saves through ClM_Report.SaveReport once Validate passes
 * and Cancel closes the window.
 */
using System.Windows;
using System.Windows.Controls;
using telsaVan.Business;
using telsaVan.Presenter;
using System.Windows.Input;

namespace telsaVan
{
    /// <summary>
    /// Interaction logic for W_ReportDesigner.xaml
    /// </summary>
    public partial class W_ReportDesigner : Window
    {
        /// <summary>
        /// Only this constructor sets the header to the new-report caption.
        /// </summary>
        public W_ReportDesigner()
        {
            InitializeComponent();
            txtDialogHeader.Text = "Nowe zestawienie";
        }

        public W_ReportDesigner(int vrpReportId)
        {
            InitializeComponent();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // The dialog stays open after saving, since only Cancel calls Close.
            if(Validate())
            {
                ClM_Report.SaveReport();
            }
        }

        private void brdReportLbl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        /// <summary>
        /// Always returns true, so OK always reaches SaveReport.
        /// </summary>
        internal bool Validate()
        {
            return true;
        }

        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
