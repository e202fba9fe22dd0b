/*
 * Hosts the reports panel with four lists: surveys, saved reports, targets and print layouts. Each
 * list is filled by its own Refresh method, which clears the list box and adds one row control per
 * record from the business layer, and the constructor fills all four in turn. Add handlers open a
 * modal editor and reload the matching list once it closes, while the four chart buttons open a
 * report window through ShowReport. Public Remove and Refresh methods let rows act on the panel,
 * as UC_PrintLayoutListItem does. The Refresh and Remove methods other than RemoveReport catch
 * exceptions and show them with Cl_Common.DisplayError.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using telsaVan.Business;
using telsaVan.Entity;
using telsaVan.Utilities;
using telsaVan.View.Reports;

namespace telsaVan.View
{
    public partial class UC_Reports
    {
        public UC_Reports()
        {
            // Each Refresh catches its own errors, so a failure loading one list does not stop the
            // later lists from loading.
            InitializeComponent();
            RefreshSurveys();
            RefreshReports();
            RefreshTargets();
            RefreshPrintLayouts();
        }

        private void imgAdd_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            //otwieram pusta ankiete
            var win_survey = new W_Survey(0)
                                 {
                                     Owner =
                                         Cl_Common.FindParent
                                             <Window>(this)
                                 };
            // The owner is the window that contains this panel, so the dialog stays above it, and
            // the list is reloaded after it closes whether or not anything was saved.
            win_survey.ShowDialog();
            //odswieze liste
            RefreshSurveys();
        }

        private void RefreshSurveys()
        {
            try
            {
                //pobieram liste ankiet wraz z ID
                var listOfSurvey = ClM_ReportsControl.SurveysList();
                //czyszcze liste
                lbxSurveys.Items.Clear();
                foreach (var itemOfSurvey in listOfSurvey)
                {
                    //wypelniam pole Uc tytulem i id ankiety
                    var itemToAdd = new UC_SurveyListItem(itemOfSurvey.Id) {txtSurveyName = {Text = itemOfSurvey.Name}};
                    lbxSurveys.Items.Add(itemToAdd);
                }
            }
            catch (Exception ex)
            {
                Cl_Common.DisplayError(ex);
            }
        }

        /// <summary>
        /// Public so that a print layout row can rebuild this list after its editor closes.
        /// </summary>
        public void RefreshPrintLayouts()
        {
            try
            {
                //pobieram liste wzorcow wydruku wraz z ID
                var printLayouts = ClM_ReportsControl.PrintLayoutsList();
                //czyszcze liste
                lbxPrintLayouts.Items.Clear();
                foreach (var item in printLayouts)
                {
                    //wypelniam pole Uc nazwa i id wzorca
                    var itemToAdd = new UC_PrintLayoutListItem(item.Id);
                    //trud, by obciąć wyswietlana nazwe w UC jesli jest za dluga
                    if (item.Name.Length > 24)
                    {
                        // For example, a 30-character name shows its first 24 characters with the
                        // full name as a tooltip. A name of exactly 24 characters is shown whole
                        // with no tooltip.
                        itemToAdd.txtPrintLayoutName.Text = item.Name.Remove(24);
                        itemToAdd.txtPrintLayoutName.ToolTip = item.Name;
                    }
                    else
                    {
                        itemToAdd.txtPrintLayoutName.Text = item.Name;
                    }
                    // The stored type is an integer cast to E_PrintLayoutTypes, and the label is
                    // that enum value's attribute description.
                    itemToAdd.txtPrintLayoutType.Text = ((E_PrintLayoutTypes) item.Type).GetAttributeDescription();
                    lbxPrintLayouts.Items.Add(itemToAdd);
                }
            }
            catch (Exception ex)
            {
                Cl_Common.DisplayError(ex);
            }
        }

        public void SurveyRemove(UC_SurveyListItem vrpToRemove)
        {
            try
            {
                var winDialogd = new W_Dialog(E_DialogType.Question,
                                              "Ankieta zostanie usunięta jednak dane z odpowiedziami będą dalej dostępne z poziomu bazy danych." +
                                              "\n\rKontynuować?",
                                              "Usunięcie");
                //wyswietlam message
                winDialogd.ShowDialog();
                // DialogResult is a nullable bool, so both the null check and the cast are needed;
                // a null or false result leaves the data and the list untouched.
                if (winDialogd.DialogResult != null && (bool) winDialogd.DialogResult)
                {
                    // The data is deleted first, then only this row leaves the list, with no full
                    // reload.
                    ClM_ReportsControl.RemoveSurvey(vrpToRemove.SurveyId);
                    lbxSurveys.Items.Remove(vrpToRemove);
                }
            }
            catch (Exception ex)
            {
                Cl_Common.DisplayError(ex);
            }
        }

        public void PrintLayoutRemove(UC_PrintLayoutListItem vrpToRemove)
        {
            try
            {
                var winDialogd = new W_Dialog(E_DialogType.Question,
                                              "Czy na pewno usunąć wybrany wzorzec wydruku?",
                                              "Usunięcie");
                //wyswietlam message
                winDialogd.ShowDialog();
                if (winDialogd.DialogResult != null && (bool) winDialogd.DialogResult)
                {
                    ClM_ReportsControl.RemovePrintLayout(vrpToRemove.PrintLayoutId);
                    lbxSurveys.Items.Remove(vrpToRemove);
                    // Rebuilding the list from the data drops the deleted layout's row.
                    RefreshPrintLayouts();
                }
            }
            catch (Exception ex)
            {
                Cl_Common.DisplayError(ex);
            }
        }

        //Dodaje nowy raport
        private void imgAddReport_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            //otwieram okno, w ktorym podaje nazwe raportu i query
            var winReport = new W_AddOrEditReport();
            winReport.ShowDialog();
            //odswieze liste
            RefreshReports();
        }

        /// <summary>
        /// The report charts open in W_Report; a chart builds its filters (and UC_SimpleReport its
        /// data) from the database when it is created, so an error there is shown instead.
        /// </summary>
        private void ShowReport(Func<UserControl> vrpReport, string vrpTitle)
        {
            try
            {
                // The report window is modal and owned by the application's main window.
                var winReport = new W_Report(vrpReport(), vrpTitle) {Owner = System.Windows.Application.Current.MainWindow};
                winReport.ShowDialog();
            }
            catch (Exception ex)
            {
                Cl_Common.DisplayError(ex);
            }
        }

        private void btnTopBuyers_Click(object sender, RoutedEventArgs e)
        {
            // Each chart button passes a factory rather than a built control, so the control is
            // constructed inside ShowReport's try block.
            ShowReport(() => new UC_TopBuyers(), "Najlepsi klienci");
        }

        private void btnTopProducts_Click(object sender, RoutedEventArgs e)
        {
            ShowReport(() => new UC_TopProducts(), "Najlepsze towary");
        }

        private void btnSalesByMonth_Click(object sender, RoutedEventArgs e)
        {
            ShowReport(() => new UC_SalesByMonth(), "Sprzedaż w miesiącach");
        }

        private void btnSimpleReport_Click(object sender, RoutedEventArgs e)
        {
            ShowReport(() => new UC_SimpleReport(), "Przykładowy raport");
        }

        private void imgPrintLayoutAdd_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            //otwieram okno z wzorcem do wypelniania
            var toEdit = new W_PrintPattern {Owner = System.Windows.Application.Current.MainWindow};
            toEdit.ShowDialog();
            //odswiezam liste
            RefreshPrintLayouts();
        }

        public void RefreshReports()
        {
            // ReportsList returns a built list, so it is fetched before the clear and a failed
            // fetch leaves the old rows in place; each pair holds the report id as Key and its
            // name as Value.
            try
            {
                //pobieram liste raportow wraz z ID
                List<KeyValuePair<int, string>> listOfReports = ClM_ReportsControl.ReportsList();
                //czyszcze liste
                lbxReports.Items.Clear();
                foreach (var reportItem in listOfReports)
                {
                    //wypelniam pole Uc tytulem i id raportu
                    var itemToAdd = new UC_ReportItem(reportItem.Key) {txtReportName = {Text = reportItem.Value}};
                    lbxReports.Items.Add(itemToAdd);
                }
            }
            catch (Exception ex)
            {
                Cl_Common.DisplayError(ex);
            }
        }

        private void imgTargetAdd_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Unlike the other add handlers, this one creates and shows its window inside the
                // try, so an error there is shown rather than escaping.
                var win_target = new W_Target {Owner = System.Windows.Application.Current.MainWindow};
                //otwieram okno nowego celu
                win_target.ShowDialog();
                //odswieze liste
                RefreshTargets();
            }
            catch (Exception ex)
            {
                Cl_Common.DisplayError(ex);
            }
        }

        private void RefreshTargets()
        {
            try
            {
                //czyszcze liste
                lbxTargets.Items.Clear();
                foreach (var itemTsrget in ClM_Target.ListTargets())
                {
                    //wypelniam pole Uc nazwa i id celu
                    var itemToAdd = new UC_TargetListItem(itemTsrget.Key, itemTsrget.Value);
                    lbxTargets.Items.Add(itemToAdd);
                }
            }
            catch (Exception ex)
            {
                Cl_Common.DisplayError(ex);
            }
        }

        public void TargetRemove(UC_TargetListItem vrpTarget)
        {
            try
            {
                var winDialogd = new W_Dialog(E_DialogType.Question, "Czy na pewno usunąć wybraną pozycję?", "Usunięcie");
                //wyswietlam message
                winDialogd.ShowDialog();

                if (winDialogd.DialogResult != null && (bool) winDialogd.DialogResult)
                {
                    // The row exposes its target id as the field vrcTargetId, and the record is
                    // deleted before the row leaves the list.
                    ClM_Target.RemoveTarget(vrpTarget.vrcTargetId);
                    lbxTargets.Items.Remove(vrpTarget);
                }
            }
            catch (Exception ex)
            {
                Cl_Common.DisplayError(ex);
            }
        }

        public void RemoveReport(int vrpReportId)
        {
            // Unlike the other removals, this asks for no confirmation and has no try block, so an
            // exception from the data call reaches the caller and the list is not refreshed; on
            // success the whole report list is reloaded.
            ClM_EditReport.RemoveReport(vrpReportId);
            RefreshReports();
        }
    }
}
