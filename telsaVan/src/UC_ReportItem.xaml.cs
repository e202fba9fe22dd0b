/*
 * A report row with buttons to manage the report's users, delete the report and edit it. The
 * report id passed to the constructor is the only state it keeps. Delete and edit go through the
 * UC_Reports found by Cl_Common.FindParent, which removes the report or reloads the report list.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using telsaVan.Utilities;
using telsaVan.View;

namespace telsaVan
{
	public partial class UC_ReportItem : UserControl
	{
        private int vrcReportId;

        public UC_ReportItem(int vrpId)
		{
			InitializeComponent();

            vrcReportId = vrpId;
		}

        #region Metody zdarzeń
        private void btnSettings_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The report name is read from the row's displayed text and passed along with the id.
            var vlReportUsers = new W_ReportUsers(vrcReportId, txtReportName.Text);
            vlReportUsers.Owner = Application.Current.MainWindow;
            vlReportUsers.ShowDialog();
        }
        private void btnDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var vlDialog = new W_Dialog(E_DialogType.Alert, "Czy na pewno chcesz usunąć tego użytkownika?\n\rSpowoduje to wyczyszczenie wszystkich danych z nim związanych.", "Potwierdź usunięcie");
            vlDialog.ShowDialog();

            // Removal runs only after the confirmation dialog is accepted. Any exception raised
            // while removing is caught and shown through Cl_Common.DisplayError.
            if (vlDialog.DialogResult.Value)
            {
                try
                {
                    //usuwanie raportu wraz z celami
                    Cl_Common.FindParent<UC_Reports>(this).RemoveReport(vrcReportId); 
                }
                catch (Exception vlEx)
                {
                    Cl_Common.DisplayError(vlEx);
                }

            }
        }
        /// <summary>
        /// The list is refreshed after the edit window closes, whatever the dialog's result was.
        /// </summary>
        private void btnEdit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //wyświetl okienko z edycją raportu
            var vlDialog = new W_AddOrEditReport(vrcReportId);
            vlDialog.ShowDialog();

            //odśwież listę wyświetlanych raportów, po edycji
            Cl_Common.FindParent<UC_Reports>(this).RefreshReports(); 
        }
        #endregion
    }
}
