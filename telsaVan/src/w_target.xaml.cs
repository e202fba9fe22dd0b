/*
 * Lets a user create or edit a sales target: its name, description, scope of products, warehouses
 * and customers, date range, amount and document types. The edit constructor loads the target
 * through ClM_Target.TargetGet and FillForm copies it into the controls. The add constructor
 * starts from empty controls. Each scope is chosen by a radio button that loads a list into
 * Products, Warehouses or Customers, and checkboxes in a combo set IsUsed on the list items. OK
 * runs Validate, then Save, which turns the controls and ticked items back into a ClE_Target and
 * passes it to ClM_Target.TargetSave. Chosen ids move between the form and the entity as
 * comma-joined strings such as "3,7,12".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using telsaVan.Business;
using telsaVan.Entity;
using telsaVan.Utilities;

namespace telsaVan
{
    public partial class W_Target : Window
    {
        /// <summary>
        /// Target loaded by the edit constructor; it stays null in add mode, and Save tests it to
        /// decide whether to carry over an Id.
        /// </summary>
        private telsaVan.Entity.ClE_Target vrcData;
        /// <summary>
        /// While false, the radio Checked handlers skip clearing the previous selection list, so
        /// setting radio buttons during setup does not wipe data.
        /// </summary>
        private bool vrcEnableRadioEvents;
        /// <summary>
        /// Comma-joined document types for the target, taken from the loaded target or from the
        /// W_DocTypes dialog; Validate rejects the form while it is null or empty.
        /// </summary>
        private string vrcDocuments;
        
        /// <summary>
        /// Selection list for the product scope; one list serves products, product groups and
        /// product attributes, depending on which radio button is checked.
        /// </summary>
        public List<ClE_DictionaryObject> Products { get; set; }
        /// <summary>
        /// Selection list for the warehouse scope, used only when the chosen-warehouses option is
        /// active.
        /// </summary>
        public List<ClE_DictionaryObject> Warehouses { get; set; }
        /// <summary>
        /// Selection list for the customer scope; one list serves customers, customer groups and
        /// customer attributes, depending on which radio button is checked.
        /// </summary>
        public List<ClE_DictionaryObject> Customers { get; set; }
        /// <summary>
        /// Units-of-measure list from ClM_Target.UMList, exposed for binding once DataContext is
        /// set.
        /// </summary>
        public List<ClE_DictionaryObject> UM { get; set; }
        
        /// <summary>
        /// Konstruktor edycji
        /// </summary>
        /// <param name="vrpTargetid">Identyfikator celu sprzedazowego.</param>
        public W_Target(int vrpTargetid)
        {
            // Cleared before InitializeComponent and FillForm so radio buttons checked during
            // setup do not clear lists that FillForm is filling.
            vrcEnableRadioEvents = false;
            InitializeComponent();
            // FillForm reads fields of this object without a null check, so TargetGet must return
            // a target for the given id.
            vrcData = ClM_Target.TargetGet(vrpTargetid);
            FillForm();
            // From here on, user clicks on the radio buttons clear the old selection list before
            // loading the new one.
            vrcEnableRadioEvents = true;
            UM = ClM_Target.UMList();
            // Copied into the field so the document-type dialog and Save work on this value, not
            // on the loaded entity.
            vrcDocuments = vrcData.DocTypes;
            // Assigned last so bindings read the lists and UM after they are filled.
            DataContext = this;
        }

        /// <summary>
        /// Konstruktor dodawania
        /// </summary>
        public W_Target()
        {
            // Add mode: no target is loaded and FillForm is not called, so vrcData and
            // vrcDocuments stay null until the user opens the document-type dialog.
            vrcEnableRadioEvents = false;
            InitializeComponent();
            vrcEnableRadioEvents = true;
            UM = ClM_Target.UMList();
            DataContext = this;
        }

        #region Events

        /// <summary>
        /// Obsluga przesuwanie okna.
        /// </summary>
        private void txtDialogHeader_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove requires the left mouse button to be down, which this MouseLeftButtonDown
            // handler ensures.
            DragMove();
        }

        /// <summary>
        /// Obsluga klikniecia przycisku Anuluj.
        /// Zamyka formularz.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Obsluga klikniecia przycisku OK.
        /// Dokonuje zapisu celu do bazy.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // A failed check marks its field and shows one error dialog; a passing check saves,
            // confirms and closes the window.
            if (Validate())
            {
                try
                {
                    Save();
                }
                catch (Exception)
                {
                    // Save has already shown the error; the form stays open with the entered data.
                    return;
                }
                // Reached only after Save returned without throwing.
                W_Dialog winfo = new W_Dialog(E_DialogType.Info, "Zapisano poprawnie.", "Sukces");
                winfo.ShowDialog();
                Close();
            }
            else
            {
                // Validate has already shown the error icons next to each bad field; this dialog
                // only reports that the form is invalid.
                W_Dialog winfo = new W_Dialog(E_DialogType.Error, "Formularz został niepoprawnie uzupełniony.", "Błąd");
                winfo.ShowDialog();
            }
        }

        #endregion Events

        #region FormMethods

        /// <summary>
        ///  Metoda wczytuje dane edytowanego celu.
        /// </summary>
        private void FillForm()
        {
            try
            {
                // Null or empty values leave the text boxes as they are, so the controls keep
                // their default content.
                if (!string.IsNullOrEmpty(vrcData.Name)) txtName.Text = vrcData.Name;
                if (!string.IsNullOrEmpty(vrcData.Desc)) txtDesc.Text = vrcData.Desc;

                //products
                switch (vrcData.ProductsType)
                {
                    // Type 1 means any product: no list is loaded and nothing is marked.
                    case 1:
                        rdbProdAny.IsChecked = true;
                        break;
                    // Type 2 loads all products and ticks those whose ObjectId is in the stored
                    // list; for Products "3,7", items 3 and 7 get IsUsed true and all others
                    // false.
                    case 2:
                        rdbProdChosen.IsChecked = true;
                        Products = ClM_Target.ProductsList();
                        foreach (var item in Products)
                        {
                            if (vrcData.Products != null)
                            {
                                // The stored string is split and converted again for every list
                                // item; each part must be an integer string or Convert.ToInt32
                                // throws.
                                int[] numbers = Array.ConvertAll(vrcData.Products.Split(','), StringToInt);
                                // IsUsed ends true only if a match is found, because the loop
                                // stops at the match; when no id matches, the last comparison
                                // leaves it false.
                                foreach (var itemEx in numbers)
                                {
                                    if (item.ObjectId == itemEx)
                                    {
                                        item.IsUsed = true;
                                        break;
                                    }
                                    else
                                    {
                                        item.IsUsed = false;
                                    }
                                }
                            }
                            else
                            {
                                // A null stored list means no item is ticked.
                                item.IsUsed = false;
                            }
                        }
                        // The list is given to the combo directly as ItemsSource.
                        cmbProd.ItemsSource = Products;
                        break;
                    // Type 3 does the same marking against product groups and fills the
                    // product-group combo.
                    case 3:
                        rdbProdGroup.IsChecked = true;
                        Products = ClM_Target.ProductGroupsList();
                        foreach (var item in Products)
                        {
                            if (vrcData.Products != null)
                            {
                                int[] numbers = Array.ConvertAll(vrcData.Products.Split(','), StringToInt);
                                foreach (var itemEx in numbers)
                                {
                                    if (item.ObjectId == itemEx)
                                    {
                                        item.IsUsed = true;
                                        break;
                                    }
                                    else
                                    {
                                        item.IsUsed = false;
                                    }
                                }
                            }
                            else
                            {
                                item.IsUsed = false;
                            }
                        }
                        cmbProdGroup.ItemsSource = Products;
                        break;
                    // Type 4 does the same marking against product attributes and fills the
                    // product-attribute combo.
                    case 4:
                        rdbProdAttr.IsChecked = true;
                        Products = ClM_Target.ProductAttributesList();
                        foreach (var item in Products)
                        {
                            if (vrcData.Products != null)
                            {
                                int[] numbers = Array.ConvertAll(vrcData.Products.Split(','), StringToInt);
                                foreach (var itemEx in numbers)
                                {
                                    if (item.ObjectId == itemEx)
                                    {
                                        item.IsUsed = true;
                                        break;
                                    }
                                    else
                                    {
                                        item.IsUsed = false;
                                    }
                                }
                            }
                            else
                            {
                                item.IsUsed = false;
                            }
                        }
                        cmbProdAttribute.ItemsSource = Products;
                        break;
                }

                //warehouses
                switch (vrcData.WarehouseType)
                {
                    // Warehouses use only two codes: 1 for any warehouse, 2 for chosen warehouses
                    // marked from the stored comma-joined ids.
                    case 1:
                        rdbWarAny.IsChecked = true;
                        break;
                    case 2:
                        rdbWarChosen.IsChecked = true;
                        Warehouses = ClM_Target.WarehousesList();
                        foreach (var item in Warehouses)
                        {
                            if (vrcData.Warehouses != null)
                            {
                                int[] numbers = Array.ConvertAll(vrcData.Warehouses.Split(','), StringToInt);
                                foreach (var itemEx in numbers)
                                {
                                    if (item.ObjectId == itemEx)
                                    {
                                        item.IsUsed = true;
                                        break;
                                    }
                                    else
                                    {
                                        item.IsUsed = false;
                                    }
                                }
                            }
                            else
                            {
                                item.IsUsed = false;
                            }
                        }
                        cmbWarehouse.ItemsSource = Warehouses;
                        break;
                }

                //customers
                switch (vrcData.CustomersType)
                {
                    // Customer codes match the product ones: 1 any, 2 chosen customers, 3 customer
                    // groups, 4 customer attributes.
                    case 1:
                        rdbCusAny.IsChecked = true;
                        break;
                    case 2:
                        rdbCusChosen.IsChecked = true;
                        Customers = ClM_Target.CustomersList();
                        foreach (var item in Customers)
                        {
                            if (vrcData.Customers != null)
                            {
                                int[] numbers = Array.ConvertAll(vrcData.Customers.Split(','), StringToInt);
                                foreach (var itemEx in numbers)
                                {
                                    if (item.ObjectId == itemEx)
                                    {
                                        item.IsUsed = true;
                                        break;
                                    }
                                    else
                                    {
                                        item.IsUsed = false;
                                    }
                                }
                            }
                            else
                            {
                                item.IsUsed = false;
                            }
                        }
                        cmbCu.ItemsSource = Customers;
                        break;
                    // Same marking as in case 2, against the customer-group list.
                    case 3:
                        rdbCusGroup.IsChecked = true;
                        Customers = ClM_Target.CustomerGroupsList();
                        foreach (var item in Customers)
                        {
                            if (vrcData.Customers != null)
                            {
                                int[] numbers = Array.ConvertAll(vrcData.Customers.Split(','), StringToInt);
                                foreach (var itemEx in numbers)
                                {
                                    if (item.ObjectId == itemEx)
                                    {
                                        item.IsUsed = true;
                                        break;
                                    }
                                    else
                                    {
                                        item.IsUsed = false;
                                    }
                                }
                            }
                            else
                            {
                                item.IsUsed = false;
                            }
                        }
                        cmbCuGroup.ItemsSource = Customers;
                        break;
                    // Same marking as in case 2, against the customer-attribute list.
                    case 4:
                        rdbCusAttr.IsChecked = true;
                        Customers = ClM_Target.CustomerAttributesList();
                        foreach (var item in Customers)
                        {
                            if (vrcData.Customers != null)
                            {
                                int[] numbers = Array.ConvertAll(vrcData.Customers.Split(','), StringToInt);
                                foreach (var itemEx in numbers)
                                {
                                    if (item.ObjectId == itemEx)
                                    {
                                        item.IsUsed = true;
                                        break;
                                    }
                                    else
                                    {
                                        item.IsUsed = false;
                                    }
                                }
                            }
                            else
                            {
                                item.IsUsed = false;
                            }
                        }
                        cmbCuAttr.ItemsSource = Customers;
                        break;
                }

                // The date pickers get the stored range; Validate later requires both dates and
                // rejects a start after the end.
                dateFrom.SelectedDate = vrcData.DateFrom;
                dateTo.SelectedDate = vrcData.DateTo;

                // AmountType 1 is a quantity in a unit of measure (txtAm plus txtUM); 2 is a
                // currency amount (txtCurr plus net or gross in cmbNett).
                if (vrcData.AmountType == 1)
                {
                    UM = ClM_Target.UMList();
                    rdbAmUM.IsChecked = true;
                    // Written with the current culture, which is what decimal.TryParse in Validate
                    // and Convert.ToDecimal in Save read back.
                    txtAm.Text = vrcData.Amount.ToString();
                    txtUM.Text = vrcData.UM;
                }
                else if(vrcData.AmountType == 2)
                {
                    rdbAmCurrency.IsChecked = true;
                    txtCurr.Text = vrcData.Amount.ToString();
                    // AmountType2 0 selects "netto" and 1 selects "gross"; any other value leaves
                    // the combo without a selection, which Validate then rejects.
                    if (vrcData.AmountType2 == 0)
                    {
                        cmbNett.SelectedValue = "netto";
                    }
                    else if (vrcData.AmountType2 == 1)
                    {
                        cmbNett.SelectedValue = "gross";
                    }
                }
            }
            catch
            {
                // Any exception is passed on unchanged to the constructor that called FillForm.
                throw;
            }
        }

        /// <summary>
        /// Konwertuje stringa do inta.
        /// </summary>
        /// <param name="s">String wysylany do konwersji.</param>
        /// <returns>Zwraca liczbe typu int.</returns>
        public static int StringToInt(string s)
        {
            // Used by Array.ConvertAll to turn the parts of a comma-joined id string into ints; a
            // part that is not a number throws FormatException.
            return Convert.ToInt32(s);
        }

        #endregion FormMethods

        /// <summary>
        /// Choosing any product only clears the old list; Products is not reloaded, so it holds no
        /// items after the clear.
        /// </summary>
        private void rdbProdAny_Checked(object sender, RoutedEventArgs e)
        {
            if (vrcEnableRadioEvents)
            {
                if (Products != null) Products.Clear();
            }
        }

        /// <summary>
        /// When enabled, the old list is emptied first; the fresh product list is loaded either way
        /// and ticks from another product mode are lost.
        /// </summary>
        private void rdbProdChosen_Checked(object sender, RoutedEventArgs e)
        {
            if (vrcEnableRadioEvents)
            {
                if (Products != null) Products.Clear();
            }
            // A new list object replaces Products, so the combo must be given it again through
            // ItemsSource.
            Products = ClM_Target.ProductsList();
            this.cmbProd.ItemsSource = Products;
        }

        /// <summary>
        /// Same as the chosen-products handler, with product groups and their combo.
        /// </summary>
        private void rdbProdGroup_Checked(object sender, RoutedEventArgs e)
        {
            if (vrcEnableRadioEvents)
            {
                if (Products != null) Products.Clear();
            }
            Products = ClM_Target.ProductGroupsList();
            this.cmbProdGroup.ItemsSource = Products;
        }

        /// <summary>
        /// Same as the chosen-products handler, with product attributes and their combo.
        /// </summary>
        private void rdbProdAttr_Checked(object sender, RoutedEventArgs e)
        {
            if (vrcEnableRadioEvents)
            {
                if (Products != null) Products.Clear();
            }
            Products = ClM_Target.ProductAttributesList();
            this.cmbProdAttribute.ItemsSource = Products;
        }

        /// <summary>
        /// Choosing any warehouse only empties the current list, with no reload.
        /// </summary>
        private void rdbWarAny_Checked(object sender, RoutedEventArgs e)
        {
            if (vrcEnableRadioEvents)
            {
                if (Warehouses != null) Warehouses.Clear();
            }
        }

        /// <summary>
        /// Reloads all warehouses with nothing ticked and binds them to the warehouse combo.
        /// </summary>
        private void rdbWarChosen_Checked(object sender, RoutedEventArgs e)
        {
            if (vrcEnableRadioEvents)
            {
                if (Warehouses != null) Warehouses.Clear();
            }
            Warehouses = ClM_Target.WarehousesList();
            cmbWarehouse.ItemsSource = Warehouses;
        }

        /// <summary>
        /// Choosing any customer only empties the current list, with no reload.
        /// </summary>
        private void rdbCusAny_Checked(object sender, RoutedEventArgs e)
        {
            if (vrcEnableRadioEvents)
            {
                if (Customers != null) Customers.Clear();
            }
        }

        /// <summary>
        /// Reloads all customers and binds them; ticks from the group or attribute modes are lost
        /// because the same Customers list is replaced.
        /// </summary>
        private void rdbCusChosen_Checked(object sender, RoutedEventArgs e)
        {
            if (vrcEnableRadioEvents)
            {
                if (Customers != null) Customers.Clear();
            }
            Customers = ClM_Target.CustomersList();
            cmbCu.ItemsSource = Customers;
        }

        /// <summary>
        /// Same as the chosen-customers handler, with customer groups and their combo.
        /// </summary>
        private void rdbCusGroup_Checked(object sender, RoutedEventArgs e)
        {
            if (vrcEnableRadioEvents)
            {
                if (Customers != null) Customers.Clear();
            }
            Customers = ClM_Target.CustomerGroupsList();
            cmbCuGroup.ItemsSource = Customers;
        }

        /// <summary>
        /// Same as the chosen-customers handler, with customer attributes and their combo.
        /// </summary>
        private void rdbCusAttr_Checked(object sender, RoutedEventArgs e)
        {
            if (vrcEnableRadioEvents) 
            {
                if (Customers != null) Customers.Clear();
            }
            Customers = ClM_Target.CustomerAttributesList();
            cmbCuAttr.ItemsSource = Customers;
        }

        private void rdbAmUM_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void rdbAmCurrency_Checked(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Validates target.
        /// </summary>
        /// <returns>Bool. Returns true if data is validated.</returns>
        private bool Validate()
        {
            // Every check runs even after one fails, so all bad fields are marked at once; res
            // only changes from true to false.
            bool res = true;
            // All error icons are hidden first, so markers from an earlier failed attempt
            // disappear once their fields are fixed.
            imgNameErr.Visibility = Visibility.Hidden;
            imgDescErr.Visibility = Visibility.Hidden;
            imgPrdErr.Visibility = Visibility.Hidden;
            imgPrdGrpErr.Visibility = Visibility.Hidden;
            imgWarehouseErr.Visibility = Visibility.Hidden;
            imgCuErr.Visibility = Visibility.Hidden;
            imgCuGrpErr.Visibility = Visibility.Hidden;
            imgDateErr.Visibility = Visibility.Hidden;
            imgUMErr.Visibility = Visibility.Hidden;
            imgUMCmbErr.Visibility = Visibility.Hidden;
            imgCurrErr.Visibility = Visibility.Hidden;
            imgVatErr.Visibility = Visibility.Hidden;
            imgDocErr.Visibility = Visibility.Hidden;
            imgCuAtrErr.Visibility = Visibility.Hidden;
            imgPrdAtrErr.Visibility = Visibility.Hidden;

            // Name and description must not be empty; text made only of spaces still passes.
            if (string.IsNullOrEmpty(txtName.Text))
            {
                res = false;
                imgNameErr.Visibility = Visibility.Visible;
            }
            if (string.IsNullOrEmpty(txtDesc.Text))
            {
                res = false;
                imgDescErr.Visibility = Visibility.Visible;
            }
            // Each product mode needs at least one ticked item in the shared Products list, and
            // each mode has its own error icon.
            if (rdbProdChosen.IsChecked.Value)
            {
                // Counts every item with IsUsed set, whatever its ObjectId.
                if (Products.Where(x => x.IsUsed == true).Count() == 0)
                {
                    res = false;
                    imgPrdErr.Visibility = Visibility.Visible;
                }
            }
            if (rdbProdGroup.IsChecked.Value)
            {
                if (Products.Where(x => x.IsUsed == true).Count() == 0)
                {
                    res = false;
                    imgPrdGrpErr.Visibility = Visibility.Visible;
                }
            }
            if (rdbProdAttr.IsChecked.Value)
            {
                if (Products.Where(x => x.IsUsed == true).Count() == 0)
                {
                    res = false;
                    imgPrdAtrErr.Visibility = Visibility.Visible;
                }
            }
            // The chosen-warehouses mode needs at least one ticked warehouse.
            if (rdbWarChosen.IsChecked.Value)
            {
                if (Warehouses.Where(x => x.IsUsed == true).Count() == 0)
                {
                    res = false;
                    imgWarehouseErr.Visibility = Visibility.Visible;
                }
            }
            // Each customer mode needs at least one ticked entry in the shared Customers list.
            if (rdbCusChosen.IsChecked.Value)
            {
                if (Customers.Where(x => x.IsUsed == true).Count() == 0)
                {
                    res = false;
                    imgCuErr.Visibility = Visibility.Visible;
                }
            }
            if (rdbCusGroup.IsChecked.Value)
            {
                if (Customers.Where(x => x.IsUsed == true).Count() == 0)
                {
                    res = false;
                    imgCuGrpErr.Visibility = Visibility.Visible;
                }
            }
            if (rdbCusAttr.IsChecked.Value)
            {
                if (Customers.Where(x => x.IsUsed == true).Count() == 0)
                {
                    res = false;
                    imgCuAtrErr.Visibility = Visibility.Visible;
                }
            }
            // Both dates are required and the start may not be after the end; equal dates pass, so
            // a one-day range from 5 May to 5 May is accepted.
            if (dateFrom.SelectedDate.HasValue)
            {
                if (dateTo.SelectedDate.HasValue)
                {
                    if (dateFrom.SelectedDate.Value > dateTo.SelectedDate.Value)
                    {
                        res = false;
                        imgDateErr.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    res = false;
                    imgDateErr.Visibility = Visibility.Visible;
                }
            }
            else
            {
                res = false;
                imgDateErr.Visibility = Visibility.Visible;
            }
            // A quantity target needs a number in txtAm and a non-empty unit in txtUM; "12.5"
            // passes only where the current culture reads the dot as a decimal separator.
            if (rdbAmUM.IsChecked.Value)
            {
                if (string.IsNullOrEmpty(txtAm.Text))
                {
                    res = false;
                    imgUMErr.Visibility = Visibility.Visible;
                }
                else
                {
                    decimal val = 0;
                    // TryParse only checks the text; the value is parsed again in Save.
                    if (!decimal.TryParse(txtAm.Text, out val))
                    {
                        res = false;
                        imgUMErr.Visibility = Visibility.Visible;
                    }
                }
                if (string.IsNullOrEmpty(txtUM.Text))
                {
                    res = false;
                    imgUMCmbErr.Visibility = Visibility.Visible;
                }
            }
            // A currency target needs a parsable amount and a net or gross choice in cmbNett.
            if(rdbAmCurrency.IsChecked.Value)
            {
                if (string.IsNullOrEmpty(txtCurr.Text))
                {
                    res = false;
                    imgCurrErr.Visibility = Visibility.Visible;
                }
                else
                {
                    decimal val = 0;
                    if (!decimal.TryParse(txtCurr.Text, out val))
                    {
                        res = false;
                        imgCurrErr.Visibility = Visibility.Visible;
                    }
                }
                // SelectedIndex -1 means no net or gross option is chosen.
                if (cmbNett.SelectedIndex == -1)
                {
                    res = false;
                    imgVatErr.Visibility = Visibility.Visible;
                }
            }
            // Document types are set only through the dialog opened by btnDocuments_Click, so in
            // add mode that dialog must have been used.
            if (string.IsNullOrEmpty(vrcDocuments))
            {
                res = false;
                imgDocErr.Visibility = Visibility.Visible;
            }
            
            return res;
        }

        /// <summary>
        /// Zapisuje cel.
        /// </summary>
        private void Save() 
        {
            try
            {
                // A new entity is built from the controls alone; only the Id is taken from the
                // loaded target.
                ClE_Target target = new ClE_Target();
                // In add mode Id keeps its default value.
                if (vrcData != null)
                    target.Id = vrcData.Id;
                target.Name = txtName.Text;
                target.Desc = txtDesc.Text;
                #region products
                // The first checked radio button decides the code, in order any, chosen, group,
                // attribute; the "any" option stores an empty id list.
                if (rdbProdAny.IsChecked.Value)
                {
                    target.ProductsType = 1;
                    target.Products = string.Empty;
                }
                else if (rdbProdChosen.IsChecked.Value)
                {
                    // Codes 2 to 4 match the ones FillForm reads, so a saved target opens with the
                    // same radio button checked.
                    target.ProductsType = 2;
                    string productValues = string.Empty;
                    foreach (var item in Products)
                    {
                        // Items with ObjectId 0 or below are skipped, which drops entries that
                        // carry no real id.
                        if (item.IsUsed && item.ObjectId > 0)
                        {
                            productValues = productValues + item.ObjectId.ToString() + ",";
                        }
                    }
                    // The trailing comma is cut off: ticked ids 3 and 7 build "3,7," and become
                    // "3,7", the format FillForm splits on load.
                    target.Products = productValues.Remove(productValues.Length - 1, 1);
                }
                else if(rdbProdGroup.IsChecked.Value)
                {
                    target.ProductsType = 3;
                    string productValues = string.Empty;
                    foreach (var item in Products)
                    {
                        if (item.IsUsed && item.ObjectId > 0)
                        {
                            productValues = productValues + item.ObjectId.ToString() + ",";
                        }
                    }
                    target.Products = productValues.Remove(productValues.Length - 1, 1);
                }
                else if (rdbProdAttr.IsChecked.Value)
                {
                    target.ProductsType = 4;
                    string productValues = string.Empty;
                    foreach (var item in Products)
                    {
                        if (item.IsUsed && item.ObjectId > 0)
                        {
                            productValues = productValues + item.ObjectId.ToString() + ",";
                        }
                    }
                    target.Products = productValues.Remove(productValues.Length - 1, 1);
                }
                #endregion

                #region warehouses
                // Warehouses use code 1 with an empty list for any warehouse, and code 2 with the
                // comma-joined ticked ids for chosen warehouses.
                if (rdbWarAny.IsChecked.Value)
                {
                    target.WarehouseType = 1;
                    target.Warehouses = string.Empty;
                }
                else if (rdbWarChosen.IsChecked.Value)
                {
                    target.WarehouseType = 2;
                    string warehousesValues = string.Empty;
                    foreach (var item in Warehouses)
                    {
                        if (item.IsUsed && item.ObjectId > 0)
                        {
                            warehousesValues = warehousesValues + item.ObjectId.ToString() + ",";
                        }
                    }
                    target.Warehouses = warehousesValues.Remove(warehousesValues.Length - 1, 1);
                }
                #endregion

                #region customers
                // Customer codes and id strings are built the same way as for products.
                if (rdbCusAny.IsChecked.Value)
                {
                    target.CustomersType = 1;
                    target.Customers = string.Empty;
                }
                else if (rdbCusChosen.IsChecked.Value)
                {
                    target.CustomersType = 2;
                    string customerValues = string.Empty;
                    foreach (var item in Customers)
                    {
                        if (item.IsUsed && item.ObjectId > 0)
                        {
                            customerValues = customerValues + item.ObjectId.ToString() + ",";
                        }
                    }
                    target.Customers = customerValues.Remove(customerValues.Length - 1, 1);
                }
                else if (rdbCusGroup.IsChecked.Value)
                {
                    target.CustomersType = 3;
                    string customerValues = string.Empty;
                    foreach (var item in Customers)
                    {
                        if (item.IsUsed && item.ObjectId > 0)
                        {
                            customerValues = customerValues + item.ObjectId.ToString() + ",";
                        }
                    }
                    target.Customers = customerValues.Remove(customerValues.Length - 1, 1);
                }
                else if (rdbCusAttr.IsChecked.Value)
                {
                    target.CustomersType = 4;
                    string customerValues = string.Empty;
                    foreach (var item in Customers)
                    {
                        if (item.IsUsed && item.ObjectId > 0)
                        {
                            customerValues = customerValues + item.ObjectId.ToString() + ",";
                        }
                    }
                    target.Customers = customerValues.Remove(customerValues.Length - 1, 1);
                }
                #endregion

                // Validate has confirmed both dates are set before Save runs, so the conversion
                // gets real dates.
                target.DateFrom = Convert.ToDateTime(dateFrom.SelectedDate);
                target.DateTo = Convert.ToDateTime(dateTo.SelectedDate);

                // The amount text is parsed again here; Validate has already checked it with
                // decimal.TryParse.
                if(rdbAmUM.IsChecked.Value)
                {
                    target.AmountType = 1;
                    target.Amount = Convert.ToDecimal(txtAm.Text);
                    target.UM = txtUM.Text;
                }
                else if (rdbAmCurrency.IsChecked.Value)
                {
                    target.AmountType = 2;
                    target.Amount = Convert.ToDecimal(txtCurr.Text);
                    // Net maps to AmountType2 0 and gross to 1, the same mapping FillForm uses to
                    // select the combo item.
                    if ((string)cmbNett.SelectedValue == "netto")
                    {
                        target.AmountType2 = 0; // netto
                    }
                    else if ((string)cmbNett.SelectedValue == "gross")
                    {
                        target.AmountType2 = 1; // brutto
                    }
                    // Currency targets store no unit of measure.
                    target.UM = string.Empty;
                }

                // Whatever the document-type dialog last returned is saved as is.
                target.DocTypes = vrcDocuments;

                // Any exception from building or storing the target reaches the catch below.
                ClM_Target.TargetSave(target);
            }
            catch (Exception e)
            {
                // Errors are shown here and thrown again, so btnOK_Click keeps the window open
                // after a failed save.
                Cl_Common.DisplayError(e);
                throw;
            }
        }
         
        #region CmbEventsForAttr
        /// <summary>
        /// The first three combo positions act as controls: index 0 shows the summary, index 1
        /// unticks every item and index 2 ticks every item, including the three leading entries.
        /// </summary>
        private void cmbProd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Picking index 1 clears all flags, so the summary then reads 0.
            if (cmbProd.SelectedIndex == 1)
            {
                foreach (var item in Products)
                {
                    item.IsUsed = false;
                }
            }
            // Picking index 2 sets every flag, so the summary shows all real items as chosen.
            if (cmbProd.SelectedIndex == 2)
            {
                foreach (var item in Products)
                {
                    item.IsUsed = true;
                }
            }
            var selCount = 0;
            selCount = Products.Count;
            // The three leading entries are left out of the total: a list of 13 entries gives a
            // total of 10.
            selCount = selCount - 3;
            // Only items with a positive ObjectId count, so the flags that select-all sets on the
            // leading entries do not raise the count.
            var used = Products.Count(x => x.IsUsed == true && x.ObjectId > 0);
            (cmbProd.Items[0] as ClE_DictionaryObject).PrimaryName = string.Format("Wybrano {0} z {1}", used, selCount);
            // Moving back to index 0 keeps the summary item on the combo face; this raises the
            // handler again with index 0, where only the recount runs.
            cmbProd.SelectedIndex = 0;
        }
        /// <summary>
        /// Same as cmbProd_SelectionChanged, for the product-group combo and the shared Products
        /// list.
        /// </summary>
        private void cmbProdGroup_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmbProdGroup.SelectedIndex == 1)
            {
                foreach (var item in Products)
                {
                    item.IsUsed = false;
                }
            }
            if (cmbProdGroup.SelectedIndex == 2)
            {
                foreach (var item in Products)
                {
                    item.IsUsed = true;
                }
            }
            var selCount = 0;
            selCount = Products.Count;
            selCount = selCount - 3;
            var used = Products.Count(x => x.IsUsed == true && x.ObjectId > 0);
            (cmbProdGroup.Items[0] as ClE_DictionaryObject).PrimaryName = string.Format("Wybrano {0} z {1}", used, selCount);
            cmbProdGroup.SelectedIndex = 0;
        }
        /// <summary>
        /// Same as cmbProd_SelectionChanged, for the warehouse combo and Warehouses.
        /// </summary>
        private void cmbWarehouse_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmbWarehouse.SelectedIndex == 1)
            {
                foreach (var item in Warehouses)
                {
                    item.IsUsed = false;
                }
            }
            if (cmbWarehouse.SelectedIndex == 2)
            {
                foreach (var item in Warehouses)
                {
                    item.IsUsed = true;
                }
            }
            var selCount = 0;
            selCount = Warehouses.Count;
            selCount = selCount - 3;
            var used = Warehouses.Count(x => x.IsUsed == true && x.ObjectId > 0);
            (cmbWarehouse.Items[0] as ClE_DictionaryObject).PrimaryName = string.Format("Wybrano {0} z {1}", used, selCount);
            cmbWarehouse.SelectedIndex = 0;
        }
        /// <summary>
        /// Same as cmbProd_SelectionChanged, for the customer combo and Customers.
        /// </summary>
        private void cmbCu_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmbCu.SelectedIndex == 1)
            {
                foreach (var item in Customers)
                {
                    item.IsUsed = false;
                }
            }
            if (cmbCu.SelectedIndex == 2)
            {
                foreach (var item in Customers)
                {
                    item.IsUsed = true;
                }
            }
            var selCount = 0;
            selCount = Customers.Count;
            selCount = selCount - 3;
            var used = Customers.Count(x => x.IsUsed == true && x.ObjectId > 0);
            (cmbCu.Items[0] as ClE_DictionaryObject).PrimaryName = string.Format("Wybrano {0} z {1}", used, selCount);
            cmbCu.SelectedIndex = 0;
        }
        /// <summary>
        /// Same as cmbProd_SelectionChanged, for the customer-group combo and the shared Customers
        /// list.
        /// </summary>
        private void cmbCuGroup_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmbCuGroup.SelectedIndex == 1)
            {
                foreach (var item in Customers)
                {
                    item.IsUsed = false;
                }
            }
            if (cmbCuGroup.SelectedIndex == 2)
            {
                foreach (var item in Customers)
                {
                    item.IsUsed = true;
                }
            }
            var selCount = 0;
            selCount = Customers.Count;
            selCount = selCount - 3;
            var used = Customers.Count(x => x.IsUsed == true && x.ObjectId > 0);
            (cmbCuGroup.Items[0] as ClE_DictionaryObject).PrimaryName = string.Format("Wybrano {0} z {1}", used, selCount);
            cmbCuGroup.SelectedIndex = 0;
        }
        /// <summary>
        /// Same as cmbProd_SelectionChanged, for the customer-attribute combo and the shared
        /// Customers list.
        /// </summary>
        private void cmbCuAttr_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmbCuAttr.SelectedIndex == 1)
            {
                foreach (var item in Customers)
                {
                    item.IsUsed = false;
                }
            }
            if (cmbCuAttr.SelectedIndex == 2)
            {
                foreach (var item in Customers)
                {
                    item.IsUsed = true;
                }
            }
            var selCount = 0;
            selCount = Customers.Count;
            selCount = selCount - 3;
            var used = Customers.Count(x => x.IsUsed == true && x.ObjectId > 0);
            (cmbCuAttr.Items[0] as ClE_DictionaryObject).PrimaryName = string.Format("Wybrano {0} z {1}", used, selCount);
            cmbCuAttr.SelectedIndex = 0;
        }
        /// <summary>
        /// Same as cmbProd_SelectionChanged, for the product-attribute combo and the shared
        /// Products list.
        /// </summary>
        private void cmbProdAttribute_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmbProdAttribute.SelectedIndex == 1)
            {
                foreach (var item in Products)
                {
                    item.IsUsed = false;
                }
            }
            if (cmbProdAttribute.SelectedIndex == 2)
            {
                foreach (var item in Products)
                {
                    item.IsUsed = true;
                }
            }
            var selCount = 0;
            selCount = Products.Count;
            selCount = selCount - 3;
            var used = Products.Count(x => x.IsUsed == true && x.ObjectId > 0);
            (cmbProdAttribute.Items[0] as ClE_DictionaryObject).PrimaryName = string.Format("Wybrano {0} z {1}", used, selCount);
            cmbProdAttribute.SelectedIndex = 0;
        }
        #endregion CmbEventsForAttr

        /// <summary>
        /// Opens the document-type dialog modally, empty when nothing is chosen yet or preloaded
        /// with the current value, and keeps what it returns.
        /// </summary>
        private void btnDocuments_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(vrcDocuments))
            {
                W_DocTypes w_doctypes = new W_DocTypes();
                // The dialog is owned by the application's main window, not by this window.
                w_doctypes.Owner = Application.Current.MainWindow;
                w_doctypes.ShowDialog();
                // The dialog's vrcDocTypes replaces the field; if it comes back null or empty,
                // Validate will reject the form.
                vrcDocuments = w_doctypes.vrcDocTypes;
            }
            else
            {
                W_DocTypes w_doctypes = new W_DocTypes(vrcDocuments);
                w_doctypes.Owner = Application.Current.MainWindow;
                w_doctypes.ShowDialog();
                vrcDocuments = w_doctypes.vrcDocTypes;
            }
        }

        /// <summary>
        /// Finds the combo item that holds the clicked checkbox, reads the DicType of its
        /// ClE_DictionaryObject and updates only the matching combo's summary.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // The ComboBoxItem ancestor and its content are looked up again for each DicType test;
            // this needs the checkbox to sit inside a ComboBoxItem whose content is a
            // ClE_DictionaryObject.
            if ((Cl_Common.FindParent<ComboBoxItem>((CheckBox)sender).Content as ClE_DictionaryObject).DicType == "Products")
            {
                var selCount = 0;
                selCount = Products.Count;
                selCount = selCount - 3;
                var used = Products.Count(x => x.IsUsed == true && x.ObjectId > 0);
                (cmbProd.Items[0] as ClE_DictionaryObject).PrimaryName = string.Format("Wybrano {0} z {1}", used, selCount);
            }
            // Product groups share the Products list, so the count reads Products but the text
            // goes to the product-group combo.
            if ((Cl_Common.FindParent<ComboBoxItem>((CheckBox)sender).Content as ClE_DictionaryObject).DicType == "ProdGroups")
            {
                var selCount = 0;
                selCount = Products.Count;
                selCount = selCount - 3;
                var used = Products.Count(x => x.IsUsed == true && x.ObjectId > 0);
                (cmbProdGroup.Items[0] as ClE_DictionaryObject).PrimaryName = string.Format("Wybrano {0} z {1}", used, selCount);
            }
            // Product attributes also count from Products, with the text going to the
            // product-attribute combo.
            if ((Cl_Common.FindParent<ComboBoxItem>((CheckBox)sender).Content as ClE_DictionaryObject).DicType == "ProdAttributes")
            {
                var selCount = 0;
                selCount = Products.Count;
                selCount = selCount - 3;
                var used = Products.Count(x => x.IsUsed == true && x.ObjectId > 0);
                (cmbProdAttribute.Items[0] as ClE_DictionaryObject).PrimaryName = string.Format("Wybrano {0} z {1}", used, selCount);
            }
            // Warehouses count from their own list and update the warehouse combo.
            if ((Cl_Common.FindParent<ComboBoxItem>((CheckBox)sender).Content as ClE_DictionaryObject).DicType == "Warehouses")
            {
                var selCount = 0;
                selCount = Warehouses.Count;
                selCount = selCount - 3;
                var used = Warehouses.Count(x => x.IsUsed == true && x.ObjectId > 0);
                (cmbWarehouse.Items[0] as ClE_DictionaryObject).PrimaryName = string.Format("Wybrano {0} z {1}", used, selCount);
            }
            // Customers use the same total minus three entries and positive-id count as the other
            // combos.
            if ((Cl_Common.FindParent<ComboBoxItem>((CheckBox)sender).Content as ClE_DictionaryObject).DicType == "Customers")
            {
                var selCount = 0;
                selCount = Customers.Count;
                selCount = selCount - 3;
                var used = Customers.Count(x => x.IsUsed == true && x.ObjectId > 0);
                (cmbCu.Items[0] as ClE_DictionaryObject).PrimaryName = string.Format("Wybrano {0} z {1}", used, selCount);
            }
            // Customer groups share the Customers list and update the customer-group combo.
            if ((Cl_Common.FindParent<ComboBoxItem>((CheckBox)sender).Content as ClE_DictionaryObject).DicType == "CustomerGroups")
            {
                var selCount = 0;
                selCount = Customers.Count;
                selCount = selCount - 3;
                var used = Customers.Count(x => x.IsUsed == true && x.ObjectId > 0);
                (cmbCuGroup.Items[0] as ClE_DictionaryObject).PrimaryName = string.Format("Wybrano {0} z {1}", used, selCount);
            }
            // Customer attributes share the Customers list and update the customer-attribute
            // combo.
            if ((Cl_Common.FindParent<ComboBoxItem>((CheckBox)sender).Content as ClE_DictionaryObject).DicType == "CustomerAttributes")
            {
                var selCount = 0;
                selCount = Customers.Count;
                selCount = selCount - 3;
                var used = Customers.Count(x => x.IsUsed == true && x.ObjectId > 0);
                (cmbCuAttr.Items[0] as ClE_DictionaryObject).PrimaryName = string.Format("Wybrano {0} z {1}", used, selCount);
            }
        }
    }
}
