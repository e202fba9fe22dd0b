/*
 * Draws a pie chart with one slice per key of the list returned by ClM_TopProducts.ReportDataGet,
 * for the checked product groups, a year and a month choice. The constructor fills the month
 * combo, loads Groups through GetProductGroups and binds the control to itself. The refresh image
 * runs GetData, which validates the filters and stores the result in vrcTopProducts, and then
 * FillChart, which redraws from it. vrcTopProducts and Groups are static, so every instance shares
 * them and a new instance replaces Groups.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using telsaVan.Entity;
using telsaVan.Business.Reports;
using System.Windows.Input;
using System.Windows.Controls.DataVisualization.Charting;
using telsaVan.Utilities;

namespace telsaVan.View.Reports
{
    /// <summary>
    /// Interaction logic for UC_TopProducts.xaml
    /// </summary>
    public partial class UC_TopProducts : UserControl
    {
        #region Objects

        /// <summary>
        /// Holds the last report result as label/amount pairs. It is null until GetData succeeds,
        /// and becomes null again whenever a refresh is rejected.
        /// </summary>
        internal static List<KeyValuePair<string, decimal>> vrcTopProducts;
        public static List<ClE_DictionaryObject> Groups
        {
            get;
            set;
        }        // lista wykorzystywanych grup produktów

        #endregion

        #region Constructors

        public UC_TopProducts()
        {
            this.InitializeComponent();
            SetMonths();
            // Runs after SetMonths so that the items to select from already exist.
            this.cmbMonths.SelectedValue = 0;
            Groups = ClM_TopProducts.GetProductGroups();
            this.DataContext = this;
        }

        #endregion


        #region Methods

        /// <summary>
        /// Wypełnianie listy wyboru miesiąca
        /// </summary>
        internal void SetMonths()
        {
            // Items are added at indexes 0 to 12, each index matching its Uid. Uid 0 is the whole
            // year and 1 to 12 are the months.
            this.cmbMonths.FontSize = 11;
            this.cmbMonths.Items.Add(new ComboBoxItem() { Uid = "0", Content = "Cały rok", FontSize = 11 });
            this.cmbMonths.Items.Add(new ComboBoxItem() { Uid = "1", Content = "Styczeń", FontSize = 11 });
            this.cmbMonths.Items.Add(new ComboBoxItem() { Uid = "2", Content = "Luty", FontSize = 11 });
            this.cmbMonths.Items.Add(new ComboBoxItem() { Uid = "3", Content = "Marzec", FontSize = 11 });
            this.cmbMonths.Items.Add(new ComboBoxItem() { Uid = "4", Content = "Kwiecień", FontSize = 11 });
            this.cmbMonths.Items.Add(new ComboBoxItem() { Uid = "5", Content = "Maj", FontSize = 11 });
            this.cmbMonths.Items.Add(new ComboBoxItem() { Uid = "6", Content = "Czerwiec", FontSize = 11 });
            this.cmbMonths.Items.Add(new ComboBoxItem() { Uid = "7", Content = "Lipiec", FontSize = 11 });
            this.cmbMonths.Items.Add(new ComboBoxItem() { Uid = "8", Content = "Sierpień", FontSize = 11 });
            this.cmbMonths.Items.Add(new ComboBoxItem() { Uid = "9", Content = "Wrzesień", FontSize = 11 });
            this.cmbMonths.Items.Add(new ComboBoxItem() { Uid = "10", Content = "Październik", FontSize = 11 });
            this.cmbMonths.Items.Add(new ComboBoxItem() { Uid = "11", Content = "Listopad", FontSize = 11 });
            this.cmbMonths.Items.Add(new ComboBoxItem() { Uid = "12", Content = "Grudzień", FontSize = 11 });
        }

        #endregion
        

        #region EventHandlers

        /// <summary>
        /// Usuwanie wcześniej zaznaczonej grupy
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">SelectionChangedEventArgs</param>
        private void cmbGroups_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The pick is cleared at once, because GetData reads only the IsUsed flags on Groups.
            this.cmbGroups.SelectedIndex = -1;
        }

        /// <summary>
        /// Rysowanie wykresu
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">MouseButtonEventArgs</param>
        private void imgRefesh_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // GetData must run first, since FillChart draws only what GetData stored.
            this.GetData();
            this.FillChart();
        }

        internal void FillChart()
        {
            // A null result leaves the previous pie on screen.
            if (vrcTopProducts != null)
            {
                this.chrtChart.Series.Clear();
                var _pieSeries = new PieSeries();
                // Value sets the size of each slice and Key sets its label.
                _pieSeries.DependentValueBinding = new System.Windows.Data.Binding("Value");
                _pieSeries.IndependentValueBinding = new System.Windows.Data.Binding("Key");
                _pieSeries.ItemsSource = vrcTopProducts;
                this.chrtChart.Series.Add(_pieSeries);
            }
        }

        internal void GetData()
        {
            bool _goOut = true;
            vrcTopProducts = null;
            string _groupString = string.Empty;
            int _year = 0;
            // For example, checked groups with ids 4 and 9 give "4,9,", with the trailing comma
            // kept.
            foreach (ClE_DictionaryObject _group in Groups)
            {
                if (_group.IsUsed)
                    _groupString = _groupString + _group.ObjectId.ToString() + ",";
            }
            if (string.IsNullOrEmpty(_groupString))
                _goOut = false;
            // The year must parse as an integer above zero, and there is no upper bound.
            if (!(int.TryParse(this.txtYear.Text, out _year) && _year > 0))
                _goOut = false;
            // Convert.ToInt32 turns a null SelectedValue into 0, the same number as the whole-year
            // Uid. There is no try/catch here, so an exception from the report call propagates out
            // of the click handler.
            if(_goOut)
                vrcTopProducts = ClM_TopProducts.ReportDataGet(_groupString, Convert.ToInt32( this.cmbMonths.SelectedValue), _year);
            else
            {
                // Any failed check shows this one dialog, which does not name the failing filter.
                W_Dialog d = new W_Dialog(E_DialogType.Error, "Niektóre z filtrów zostały błędnie uzupełnione.", "Błąd filtrów");
                d.ShowDialog();
            }
        }
        #endregion
    }
}
