/*
 * Charts monthly sales as one line series per key returned by ClM_SalesByMonth.ReportDataGet,
 * filtered by the checked users, the checked document types and a year. The constructor loads
 * Users, builds Docs and binds the control to itself. The refresh image runs GetData, which
 * validates the filters and stores the report in vrcSales, and then FillForm, which redraws the
 * chart from it. Docs and Users are static, so all instances share them and each new instance
 * replaces both lists.
 */
using telsaVan.Business.Reports;
using telsaVan.Entity;
using telsaVan.Utilities;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Input;

namespace telsaVan.View.Reports
{
    /// <summary>
    /// Interaction logic for UC_SalesByMonth.xaml
    /// </summary>
    public partial class UC_SalesByMonth : UserControl
    {

        #region Objects

        /// <summary>
        /// Holds the report result as a map from series title to its (date, amount) points. Null
        /// means there is no usable result, and FillForm then leaves the chart as it was.
        /// </summary>
        internal Dictionary<string, List<KeyValuePair<DateTime, decimal>>> vrcSales;
        public static List<ClE_DictionaryObject> Docs
        {
            get;
            set;
        }      // lista wykorzystywanych dokumentów
        public static List<ClE_DictionaryObject> Users
        {
            get;
            set;
        }      // lista pracowników

        #endregion



        #region Constructors

        public UC_SalesByMonth()
        {
            this.InitializeComponent();
            // Users and Docs must be filled before DataContext is set, since the ComboBoxes bind
            // to them when the context is assigned.
            Users = ClM_SalesByMonth.GetInMobUsers();
            // Two placeholder entries come first, with ids -99 and -98. GetData gives them no
            // special handling, so if they are checked their ids go into the document filter
            // string like any other id.
            Docs = new List<ClE_DictionaryObject>();
            ClE_DictionaryObject _doc = new ClE_DictionaryObject();
            _doc.ObjectId = -99;
            _doc.PrimaryName = "<żaden>";
            _doc.IsUsed = false;
            _doc.Curr = Docs;
            Docs.Add(_doc);
            ClE_DictionaryObject __doc = new ClE_DictionaryObject();
            __doc.ObjectId = -98;
            __doc.PrimaryName = "<wszystkie>";
            __doc.IsUsed = false;
            __doc.Curr = Docs;
            Docs.Add(__doc);
            Docs.Add(new ClE_DictionaryObject() { IsUsed = false, ObjectId = 2, PrimaryName = "FS" });
            Docs.Add(new ClE_DictionaryObject() { IsUsed = false, ObjectId = 21, PrimaryName = "PA" });
            Docs.Add(new ClE_DictionaryObject() { IsUsed = false, ObjectId = 16, PrimaryName = "ZK" });
            this.DataContext = this;
        }

        #endregion


        #region EventHandlers

        /// <summary>
        /// Usuwanie wcześniej zaznaczonego pracownika
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void cmbPersons_SelectionChanged(object sender, RoutedEventArgs e)
        {
            // Each pick is cleared at once, because GetData reads only the IsUsed flags on Users
            // and never the selected item. Setting -1 when the index is already -1 raises no
            // further change, so this handler does not loop.
            this.cmbPersons.SelectedIndex = -1;
        }

        /// <summary>
        /// Usuwanie wcześniej zaznaczonego dokumentu
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void cmbDocs_SelectionChanged(object sender, RoutedEventArgs e)
        {
            this.cmbDocs.SelectedIndex = -1;
        }

        /// <summary>
        /// Przycisk rysowania wykresu
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void imgRefesh_MouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            // Order matters here: FillForm only draws what GetData has just stored in vrcSales.
            this.GetData();
            this.FillForm();
        }

        #endregion

        #region Methods

        internal void GetData()
        {
            try
            {
                // Cleared first so that a rejected filter or a failed report leaves vrcSales null,
                // and FillForm then skips redrawing.
                this.vrcSales = null;
                bool _goOut = true;
                string _docString = string.Empty;
                int _year = 0;
                // Builds a comma-terminated id list. With FS (2) and ZK (16) checked the result is
                // "2,16,", and it is passed on with the trailing comma.
                foreach (ClE_DictionaryObject _doc in Docs)
                {
                    if (_doc.IsUsed)
                        _docString = _docString + _doc.ObjectId.ToString() + ",";
                }
                if (string.IsNullOrEmpty(_docString))
                    _goOut = false;
                // The year must parse as an integer above zero, so "0", "-5" or "abc" fail. There
                // is no upper bound.
                if (!(int.TryParse(this.txtYear.Text, out _year) && _year > 0))
                    _goOut = false;
                string _personString = string.Empty;
                foreach (ClE_DictionaryObject _person in Users)
                {
                    if (_person.IsUsed)
                        _personString = _personString + _person.ObjectId.ToString() + ",";
                }
                if (string.IsNullOrEmpty(_personString))
                    _goOut = false;
                // All three checks must pass. Any failure shows the same dialog, which does not
                // say which filter was wrong.
                if (_goOut)
                    this.vrcSales = ClM_SalesByMonth.ReportDataGet(_personString, _docString, _year);
                else
                {
                    W_Dialog d = new W_Dialog(E_DialogType.Error, "Niektóre z filtrów zostały błędnie uzupełnione.", "Błąd filtrów");
                    d.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                // Exceptions, including those from the report call, are shown to the user rather
                // than propagated, and vrcSales stays null.
                Cl_Common.DisplayError(ex);
            }
        }

        internal void FillForm()
        {
            try
            {
                if (this.vrcSales != null)
                {
                    // Cleared first so that series from an earlier refresh do not pile up.
                    this.chrtChart.Series.Clear();
                    foreach (var _row in this.vrcSales)
                    {
                        var _lineSeries = new LineSeries();
                        _lineSeries.Title = _row.Key;
                        _lineSeries.ItemsSource = _row.Value;
                        // Key and Value are the KeyValuePair properties, which put the date on the
                        // independent axis and the amount on the dependent axis.
                        _lineSeries.IndependentValueBinding = new System.Windows.Data.Binding("Key");
                        _lineSeries.DependentValueBinding = new System.Windows.Data.Binding("Value");
                        this.chrtChart.Series.Add(_lineSeries);
                    }
                }
            }
            catch (Exception ex)
            {
                Cl_Common.DisplayError(ex);
            }
        }
        #endregion
    }
}
