/*
 * Lets the user pick a category for each of thirteen document kinds and save those choices as one
 * configuration. The constructor loads the category list and the current configuration through the
 * stored connection string. FillForm then fills every combo with the same categories, using each
 * id as a string Tag, and preselects each combo from the configuration. On save, Validate must
 * pass before the selected ids are turned into integers in a new configuration object, which is
 * written back through the same connection string.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using telsaVan.Utilities;
using telsaVan.Business;
using telsaVan.Entity;

namespace telsaVan
{
    /// <summary>
    /// Interaction logic for W_DocCategories.xaml
    /// </summary>
    public partial class W_DocCategories : Window
    {
        /// <summary>
        /// Configuration read at construction; used only by FillForm to preselect the combos, since
        /// saving builds a fresh object instead of editing this one.
        /// </summary>
        private ClE_DocCategories vrcConfig;
        /// <summary>
        /// Kept from the constructor so the save handler writes to the same source the categories
        /// and configuration were read from.
        /// </summary>
        private string vrcConnectionString;

        /// <summary>
        /// Category list shared by all thirteen combos; public, with DataContext set to this
        /// window, so XAML bindings can reach it.
        /// </summary>
        public List<ClE_DictionaryObject> Categories { get; set; }

        /// <summary>
        /// W_DocCategories constructor
        /// </summary>
        public W_DocCategories(string vrpConnectionString)
        {
            // Any failure while loading shows the error and closes the window from inside its own
            // constructor.
            try
            {
                vrcConnectionString = vrpConnectionString;
                // Must run before FillForm, because the combos it fills exist only after the XAML
                // is loaded.
                InitializeComponent();

                //Pobranie list kategorii
                Categories = ClM_DocCategories.GetCategoriesList(vrcConnectionString);
                // Both loads must finish before FillForm, which reads Categories and vrcConfig.
                vrcConfig = ClM_DocCategories.GetConfig(vrcConnectionString);

                //Uzpełnienie formularza
                FillForm();
                
                // Set last, after the combos are already filled in code.
                this.DataContext = this;

            }
            catch (Exception ex)
            {
                Cl_Common.DisplayError(ex);
                this.Close();
            }
        }
        
        private void brdCategoriesLbl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Dragging the label border moves the whole window.
            this.DragMove();
        }

        /// <summary>
        /// Adds one item per category to each combo, then selects each combo's configured id. The
        /// selection is set as a string to match the Tag form, so a configured 7 becomes "7". An id
        /// that matches no category leaves that combo with nothing selected, which Validate then
        /// flags.
        /// </summary>
        private void FillForm()
        {
            //Dodanie kategorii do kontrolek
            foreach (var Cat in Categories)
            {
                // Each combo gets its own ComboBoxItem instances, because a WPF element can belong
                // to only one parent.
                cmbOrder.Items.Add(new ComboBoxItem() { Content = Cat.PrimaryName, Tag = Cat.ObjectId.ToString() });
                cmbInvoice.Items.Add(new ComboBoxItem() { Content = Cat.PrimaryName, Tag = Cat.ObjectId.ToString() });
                cmbReicept.Items.Add(new ComboBoxItem() { Content = Cat.PrimaryName, Tag = Cat.ObjectId.ToString() });
                cmbNamedReicept.Items.Add(new ComboBoxItem() { Content = Cat.PrimaryName, Tag = Cat.ObjectId.ToString() });
                cmbOffer.Items.Add(new ComboBoxItem() { Content = Cat.PrimaryName, Tag = Cat.ObjectId.ToString() });
                cmbDelivNote.Items.Add(new ComboBoxItem() { Content = Cat.PrimaryName, Tag = Cat.ObjectId.ToString() });
                cmbKP.Items.Add(new ComboBoxItem() { Content = Cat.PrimaryName, Tag = Cat.ObjectId.ToString() });
                cmbKW.Items.Add(new ComboBoxItem() { Content = Cat.PrimaryName, Tag = Cat.ObjectId.ToString() });
                cmbMM.Items.Add(new ComboBoxItem() { Content = Cat.PrimaryName, Tag = Cat.ObjectId.ToString() });
                cmbPW.Items.Add(new ComboBoxItem() { Content = Cat.PrimaryName, Tag = Cat.ObjectId.ToString() });
                cmbRW.Items.Add(new ComboBoxItem() { Content = Cat.PrimaryName, Tag = Cat.ObjectId.ToString() });
                cmbPZ.Items.Add(new ComboBoxItem() { Content = Cat.PrimaryName, Tag = Cat.ObjectId.ToString() });
                cmbIWc.Items.Add(new ComboBoxItem() { Content = Cat.PrimaryName, Tag = Cat.ObjectId.ToString() });
            }

            //Ustawienie wartości w combo
            cmbOrder.SelectedValue = vrcConfig.Order.ToString();
            // Each combo is set from its own configuration property, for example Invoice for
            // cmbInvoice; pairing a combo with the wrong property would silently swap categories.
            cmbInvoice.SelectedValue = vrcConfig.Invoice.ToString();
            cmbReicept.SelectedValue = vrcConfig.Reicept.ToString();
            cmbNamedReicept.SelectedValue = vrcConfig.NamedReicept.ToString();
            cmbOffer.SelectedValue = vrcConfig.Offer.ToString();
            cmbDelivNote.SelectedValue = vrcConfig.DeliveryNote.ToString();
            cmbKP.SelectedValue = vrcConfig.KP.ToString();
            cmbKW.SelectedValue = vrcConfig.KW.ToString();
            cmbMM.SelectedValue = vrcConfig.MM.ToString();
            cmbPW.SelectedValue = vrcConfig.PW.ToString();
            cmbRW.SelectedValue = vrcConfig.RW.ToString();
            cmbPZ.SelectedValue = vrcConfig.PZ.ToString();
            cmbIWc.SelectedValue = vrcConfig.IWc.ToString();

        }

        /// <summary>
        /// Returns true only when every combo has a selection, and shows an error image next to
        /// each combo that has none.
        /// </summary>
        private bool Validate()
        {
            bool Valid = true;

            // All markers are hidden first so that markers from an earlier failed save do not stay
            // visible after the user corrects that combo.
            imgOrderErr.Visibility = Visibility.Hidden;
            imgInvoiceErr.Visibility = Visibility.Hidden;
            imgReiceptErr.Visibility = Visibility.Hidden;
            imgNamedReiceptErr.Visibility = Visibility.Hidden;
            imgOfferErr.Visibility = Visibility.Hidden;
            imgDelivNoteErr.Visibility = Visibility.Hidden;
            imgKPErr.Visibility = Visibility.Hidden;
            imgKWErr.Visibility = Visibility.Hidden;
            imgMMErr.Visibility = Visibility.Hidden;
            imgPZErr.Visibility = Visibility.Hidden;
            imgPWErr.Visibility = Visibility.Hidden;
            imgRWErr.Visibility = Visibility.Hidden;
            imgIWcErr.Visibility = Visibility.Hidden;

            // Each check runs on its own instead of stopping at the first failure, so one save
            // attempt flags every empty combo at once.
            if (cmbOrder.SelectedIndex < 0) { Valid = false; imgOrderErr.Visibility = Visibility.Visible; }
            if (cmbInvoice.SelectedIndex < 0) { Valid = false; imgInvoiceErr.Visibility = Visibility.Visible; }
            if (cmbReicept.SelectedIndex < 0) { Valid = false; imgReiceptErr.Visibility = Visibility.Visible; }
            if (cmbNamedReicept.SelectedIndex < 0) { Valid = false; imgNamedReiceptErr.Visibility = Visibility.Visible; }
            if (cmbOffer.SelectedIndex < 0) { Valid = false; imgOfferErr.Visibility = Visibility.Visible; }
            if (cmbDelivNote.SelectedIndex < 0) { Valid = false; imgDelivNoteErr.Visibility = Visibility.Visible; }
            if (cmbKP.SelectedIndex < 0) { Valid = false; imgKPErr.Visibility = Visibility.Visible; }
            if (cmbKW.SelectedIndex < 0) { Valid = false; imgKWErr.Visibility = Visibility.Visible; }
            if (cmbMM.SelectedIndex < 0) { Valid = false; imgMMErr.Visibility = Visibility.Visible; }
            if (cmbPZ.SelectedIndex < 0) { Valid = false; imgPZErr.Visibility = Visibility.Visible; }
            if (cmbPW.SelectedIndex < 0) { Valid = false; imgPWErr.Visibility = Visibility.Visible; }
            if (cmbRW.SelectedIndex < 0) { Valid = false; imgRWErr.Visibility = Visibility.Visible; }
            if (cmbIWc.SelectedIndex < 0) { Valid = false; imgIWcErr.Visibility = Visibility.Visible; }

            // False if at least one combo was empty; the caller then shows a general error dialog.
            return Valid;

        }
        #region Events....
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Saves only after Validate succeeds, so every SelectedValue converted below comes from a
        /// selected item.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Validate())
                {
                    // A new object is built from the combos instead of changing vrcConfig, so the
                    // loaded configuration stays unchanged if saving fails.
                    ClE_DocCategories vrcNew = new ClE_DocCategories();
                    // The selected id string is converted back to an integer, for example "7"
                    // becomes 7; a non-numeric value throws and is caught below.
                    vrcNew.Order = Convert.ToInt32(cmbOrder.SelectedValue);
                    vrcNew.Invoice = Convert.ToInt32(cmbInvoice.SelectedValue);
                    vrcNew.Reicept = Convert.ToInt32(cmbReicept.SelectedValue);
                    vrcNew.NamedReicept = Convert.ToInt32(cmbNamedReicept.SelectedValue);
                    vrcNew.Offer = Convert.ToInt32(cmbOffer.SelectedValue);
                    vrcNew.DeliveryNote = Convert.ToInt32(cmbDelivNote.SelectedValue);
                    vrcNew.KP = Convert.ToInt32(cmbKP.SelectedValue);
                    vrcNew.KW = Convert.ToInt32(cmbKW.SelectedValue);
                    vrcNew.MM = Convert.ToInt32(cmbMM.SelectedValue);
                    vrcNew.PW = Convert.ToInt32(cmbPW.SelectedValue);
                    vrcNew.RW = Convert.ToInt32(cmbRW.SelectedValue);
                    vrcNew.PZ = Convert.ToInt32(cmbPZ.SelectedValue);
                    vrcNew.IWc = Convert.ToInt32(cmbIWc.SelectedValue);

                    // If this call throws, the catch shows the error, no success dialog appears,
                    // and the window stays open.
                    ClM_DocCategories.SaveConfig(vrcConnectionString, vrcNew);

                    W_Dialog vrlDialog = new W_Dialog(E_DialogType.Info, "Poprawnie zapisano kategorie dokumentów.", "Sukces");
                    // ShowDialog blocks until the user dismisses the dialog, so the window closes
                    // only after the success message has been seen.
                    vrlDialog.ShowDialog();

                    this.Close();
                }
                else
                {
                    // The window stays open so the user can fill the combos flagged by Validate
                    // and try again.
                    W_Dialog vrlDialog = new W_Dialog(E_DialogType.Error, "Proszę uzupełnić kategorie", "Błąd");
                    vrlDialog.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                // Errors are shown without closing the window, so the user's selections are kept.
                Cl_Common.DisplayError(ex);
            }
        }
        #endregion Events....
    }
}
