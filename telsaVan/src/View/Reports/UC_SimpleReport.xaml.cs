/*
 * Draws a sample line chart once, during construction, from the stored procedure
 * sp_mob_exampledata. GetData groups the rows into a dictionary keyed by us_name. Each row becomes
 * one point dated the first day of its yearCol/monthCol month, with brutto as the amount. The
 * constructor then adds one LineSeries per key, and the two combo handlers only clear their
 * selections.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Input;
using telsaVan.Utilities;
using telsaVan.Entity;
using telsaVan.Business.Reports;


namespace telsaVan.View.Reports
{
    /// <summary>
    /// Przykładowy raport w formie wykresu
    /// </summary>
    public partial class UC_SimpleReport : UserControl
    {
        #region Objects
        /// <summary>
        /// Each read builds a fresh list of three entries, so IsUsed changes made on items from one
        /// read are not seen by the next read.
        /// </summary>
        public static List<ClE_DictionaryObject>  Docs
        {
            get {
                return new List<ClE_DictionaryObject>() {
                    new ClE_DictionaryObject(){ IsUsed = false,  ObjectId = 2, PrimaryName = "FS"},
                    new ClE_DictionaryObject(){ IsUsed = false,  ObjectId = 21, PrimaryName = "PA"},
                    new ClE_DictionaryObject(){ IsUsed = false,  ObjectId = 16, PrimaryName = "ZK"}
                };
            }
        } // lista wykorzystywanych dokumentów
        #endregion

        #region Constructors
        public UC_SimpleReport()
        {
            this.InitializeComponent();
            this.DataContext = this;
            // The query runs synchronously inside the constructor with no catch, so a database
            // error escapes the constructor.
            foreach (var _row in this.GetData())
            {
                var _lineSeries = new LineSeries();
                _lineSeries.Title = _row.Key;
                _lineSeries.ItemsSource = _row.Value;
                _lineSeries.IndependentValueBinding = new System.Windows.Data.Binding("Key");
                _lineSeries.DependentValueBinding = new System.Windows.Data.Binding("Value");
                this.chrtChart.Series.Add(_lineSeries);
            }
        }
        #endregion

        #region Methods

        internal Dictionary<string, List<KeyValuePair<DateTime, decimal>>> GetData()
        {
            Dictionary<string, List<KeyValuePair<DateTime, decimal>>> _result = new Dictionary<string, List<KeyValuePair<DateTime, decimal>>>();
            // The nested using blocks close the reader, the command and the connection even when a
            // read throws.
            using (SqlConnection dbConn = new SqlConnection(Cl_Common.GetConnectionString()))
            {
                dbConn.Open();
                using (SqlCommand dbCMD = new SqlCommand("sp_mob_exampledata")
                {
                     Connection = dbConn, CommandType = CommandType.StoredProcedure
                })
                {
                    using (SqlDataReader dbReader = dbCMD.ExecuteReader())
                    {
                        // Rows whose us_name is null are skipped entirely and add no point.
                        while(dbReader.Read())
                            if (dbReader["us_name"] != DBNull.Value)
                            {
                                // Groups the rows by user name and keeps them in reader order. For
                                // example, rows (A, month 1, 100), (B, month 1, 50) and (A, month
                                // 2, 120) give A two points and B one point.
                                if (_result.ContainsKey(Convert.ToString(dbReader["us_name"])))
                                {
                                    List<KeyValuePair<DateTime, decimal>> values = _result[Convert.ToString(dbReader["us_name"])];
                                    // Convert throws on a DBNull yearCol, monthCol or brutto. The
                                    // DateTime constructor throws if monthCol is outside 1 to 12
                                    // or yearCol is outside its range.
                                    KeyValuePair<DateTime, decimal> value = new KeyValuePair<DateTime,decimal>(new DateTime(Convert.ToInt32(dbReader["yearCol"]), Convert.ToInt32(dbReader["monthCol"]), 1), Convert.ToDecimal(dbReader["brutto"]));
                                    values.Add(value);
                                    _result[Convert.ToString(dbReader["us_name"])] = values;
                                }
                                else
                                {
                                    KeyValuePair<DateTime, decimal> value = new KeyValuePair<DateTime, decimal>(new DateTime(Convert.ToInt32(dbReader["yearCol"]), Convert.ToInt32(dbReader["monthCol"]), 1), Convert.ToDecimal(dbReader["brutto"]));
                                    List<KeyValuePair<DateTime, decimal>> values = new List<KeyValuePair<DateTime, decimal>>();
                                    values.Add(value);
                                    _result.Add(Convert.ToString(dbReader["us_name"]), values);
                                }
                            }
                    }
                }
            }
            // A query that returns no rows gives an empty dictionary, so the chart gets no series.
            return _result;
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
            // The pick is cleared at once, and this control never reads the selection itself.
            this.cmbPersons.SelectedIndex = -1;
        }

        /// <summary>
        /// Usuwanie wcześniej zaznaczonego dokumentu
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void cmbDocs_SelectionChanged(object sender, RoutedEventArgs e)
        {
            // Applies the same reset as the persons handler, here to the document combo.
            this.cmbDocs.SelectedIndex = -1;
        }

        /// <summary>
        /// Przycisk rysowania wykresu
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void imgRefesh_MouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            
        }

        #endregion
    }
}
