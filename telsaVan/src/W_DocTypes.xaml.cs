/*
 * Dialog that maps a comma-separated list of numeric document-type codes to checkboxes and back.
 * The second constructor parses the list into checkbox states. Save rebuilds the list in the
 * public field vrcDocTypes from the checkboxes and closes the window, so the caller reads that
 * field after the dialog closes. Closing without saving leaves the field as it was passed in.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
 
 

namespace telsaVan
{
    public partial class W_DocTypes : Window
    {
        public W_DocTypes()
        {
            // Required to initialize variables
            InitializeComponent();
        }
        
        public W_DocTypes(string vrpDocTypes)
        {
            // Required to initialize variables
            InitializeComponent();

            vrcDocTypes = vrpDocTypes;
            
            try
            {
                // RemoveEmptyEntries drops blanks from stray commas, so "160,,2," yields
                // ["160","2"]; an empty string checks nothing.
                string[] vrlDocTypes = vrcDocTypes.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);

                for (int i = 0; i < vrlDocTypes.Length; i++)
                {
                    // A non-numeric or out-of-range entry makes Convert throw, and the catch
                    // rethrows it, so construction fails. Unlisted codes are ignored.
                    switch (System.Convert.ToInt16(vrlDocTypes[i]))
                    {
                        case 160:
                            { chkOrder.IsChecked = true; break; }
                        // Code 161 implies 160, so both boxes are checked.
                        case 161:
                            { chkOrder.IsChecked = true; chkOrderReal.IsChecked = true; break; }
                        case 2:
                            { chkInvoice.IsChecked = true; break; }
                        case 210:
                            { chkReicept.IsChecked = true; break; }
                        case 211:
                            { chkNamedReicept.IsChecked = true; break; }
                        case 51:
                            { chkOffer.IsChecked = true; break; }
                        case 11:
                            { chkDelivNote.IsChecked = true; break; }
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// DragMove is only valid while the left button is down, which this handler guarantees.
        /// </summary>
        private void brdCategoriesLbl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        { DragMove(); }

        public string vrcDocTypes;

        private void btnClose_Click(object sender, RoutedEventArgs e)
        { Close(); }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // The list is rebuilt from scratch in fixed code order, whatever order it arrived in.
            vrcDocTypes = string.Empty;

            // chkOrderReal counts only together with chkOrder; checked alone it emits nothing.
            if (chkOrder.IsChecked.Value == true && chkOrderReal.IsChecked.Value == false)
            { vrcDocTypes += "160,"; }
            if (chkOrder.IsChecked.Value == true && chkOrderReal.IsChecked.Value == true)
            { vrcDocTypes += "161,"; }
            if (chkInvoice.IsChecked.Value == true)
            { vrcDocTypes += "2,"; }
            if (chkReicept.IsChecked.Value == true)
            { vrcDocTypes += "210,"; }
            if (chkNamedReicept.IsChecked.Value == true)
            { vrcDocTypes += "211,"; }
            if (chkOffer.IsChecked.Value == true)
            { vrcDocTypes += "51,"; }
            if (chkDelivNote.IsChecked.Value == true)
            { vrcDocTypes += "11"; }

            // Only the last code, 11, is appended without a comma, so other selections end with
            // one. For example, order plus invoice gives "160,2," and becomes "160,2".
            if (vrcDocTypes.EndsWith(",")) { vrcDocTypes = vrcDocTypes.Remove(vrcDocTypes.Length - 1, 1); }

            Close();
        }
    }
}
