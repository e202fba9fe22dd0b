/*
 * Edits the service and program settings in a WPF form. The ClP_Config presenter is created with
 * this control as its I_Config view and loads the stored configuration at startup. A configuration
 * handed in through ConfigurationData first has its user and price-level dictionaries loaded from
 * the database, then FillForm copies it into the controls. ReadForm turns the controls back into a
 * ClE_Config, both for reconnecting and for saving through ClM_Config.SetConfiguration. A bad
 * numeric field gets the error style and stops the operation with a FormatException, which
 * Cl_Common.DisplayError shows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using telsaVan.Entity;
using telsaVan.Interface;
using telsaVan.Presenter;
using telsaVan.Utilities;

namespace telsaVan
{
    /// <summary>
    /// Konfiguracja usługi i programu: połączenie z bazą, ustawienia usługi (plik
    /// inMobilusHostingService.exe.config) i reguły sprzedaży w bazie.
    /// </summary>
    public partial class UC_Config : UserControl, I_Config
    {
        private readonly ClP_Config vrcPresenter;
        /// <summary>
        /// Backing lists for the combo boxes; each property setter also rebinds the matching
        /// combos, so assigning the property is enough to refresh them.
        /// </summary>
        private List<ClE_DictionaryObject> vrcSubUsers;
        private List<ClE_DictionaryObject> vrcPriceLevels;

        public UC_Config()
        {
            InitializeComponent();
            vrcPresenter = new ClP_Config(this);
            try
            {
                // A failure here, such as an unreachable database, is shown to the user and the
                // control still opens; the label below then stays unset because the exception
                // skips it.
                vrcPresenter.GetConfiguration();
                lblInstanceContextMode.Content = ClM_Config.GetServiceInstanceContextMode();
            }
            catch (Exception vrlEx)
            {
                Cl_Common.DisplayError(vrlEx);
            }
        }

        #region I_Config

        public ClE_Config ConfigurationData
        {
            set
            {
                // Słowniki zależą od bazy, więc są pobierane tylko przy działającym połączeniu.
                if (!string.IsNullOrEmpty(value.ConnectionString))
                    GetDictionaries(value.ConnectionString, value.System);
                // FillForm runs after the dictionaries so the price-level combos already hold
                // their items when SelectedValue is assigned; with an empty connection string they
                // have no items to match.
                FillForm(value);
            }
        }

        public List<ClE_DictionaryObject> SubUsers
        {
            get { return vrcSubUsers; }
            set { vrcSubUsers = value; cmbSferaUser.ItemsSource = value; }
        }

        public List<ClE_DictionaryObject> PriceLevels
        {
            get { return vrcPriceLevels; }
            set
            {
                vrcPriceLevels = value;
                cmbMinPriceLevel.ItemsSource = value;
                cmbDefaultSellPrice.ItemsSource = value;
            }
        }

        public void FillForm(ClE_Config vrpConfig)
        {
            txtConnectionString.Text = vrpConfig.ConnectionString;
            cmbSystem.Text = vrpConfig.System;
            txtLicenseKey.Text = vrpConfig.LicenseKey;
            txtAddress.Text = vrpConfig.Address;
            txtPort.Text = vrpConfig.Port;
            cmbSferaUser.Text = vrpConfig.SferaUser;
            txtSferaPassword.Password = vrpConfig.SferaPassword;
            txtPhotoSize.Text = vrpConfig.PhotoSize;
            txtAccuracy.Text = vrpConfig.Accuracy;
            txtProductProfiler.Text = vrpConfig.ProductProfiler;
            txtCustomerProfiler.Text = vrpConfig.CustomerProfiler;
            cmbMinPriceLevel.SelectedValue = vrpConfig.MinPriceLevel;
            cmbDefaultSellPrice.SelectedValue = vrpConfig.DefaultSellPrice;
            txtProductTypes.Text = vrpConfig.ProductTypes;
            txtRecieverPayerSQL.Text = vrpConfig.RecieverPayerSQL;
            txtMargin.Text = vrpConfig.Margin.ToString();
            txtOrderReservation.Text = vrpConfig.OrderReservation.ToString();
            txtInBufferInventory.Text = vrpConfig.InBufferInventory.ToString();
            chkBuffer.IsChecked = vrpConfig.Buffer;
            chkCubby.IsChecked = vrpConfig.Cubby;
            chkPriceLevels.IsChecked = vrpConfig.PriceLevels;
            chkLockSaleBeyoundInv.IsChecked = vrpConfig.LockSaleBeyoundInv;
            chkIndividualPriceLock.IsChecked = vrpConfig.IndividualPriceLock;
            chkAutoSettlements.IsChecked = vrpConfig.AutoSettlements;
            chkAutoCustomerSymbol.IsChecked = vrpConfig.AutoCustomerSymbol;
            chkMoreThanOneDocInBuffer.IsChecked = vrpConfig.MoreThanOneDocInBuffer;
        }

        #endregion

        #region Methods

        private void GetDictionaries(string vrpConnectionString, string vrpSystem)
        {
            vrcPresenter.GetSubUsers(vrpConnectionString);
            // Exact, case-sensitive match: only the text Nexo takes the Nexo price-level query;
            // any other system name, including an empty one, uses the default query.
            if (vrpSystem == "Nexo")
                vrcPresenter.GetPriceLevelsNexo(vrpConnectionString);
            else
                vrcPresenter.GetPriceLevels(vrpConnectionString);
        }

        /// <summary>
        /// Konfiguracja z pól formatki.
        /// </summary>
        internal ClE_Config ReadForm()
        {
            ClE_Config vrlConfig = new ClE_Config();
            vrlConfig.ConnectionString = txtConnectionString.Text;
            vrlConfig.System = cmbSystem.Text;
            vrlConfig.LicenseKey = txtLicenseKey.Text;
            vrlConfig.Address = txtAddress.Text;
            vrlConfig.Port = txtPort.Text;
            vrlConfig.SferaUser = cmbSferaUser.Text;
            vrlConfig.SferaPassword = txtSferaPassword.Password;
            vrlConfig.PhotoSize = txtPhotoSize.Text;
            vrlConfig.Accuracy = txtAccuracy.Text;
            vrlConfig.ProductProfiler = txtProductProfiler.Text;
            vrlConfig.CustomerProfiler = txtCustomerProfiler.Text;
            // An unselected combo leaves the property at the value a new ClE_Config starts with,
            // instead of failing in Convert.ToInt32.
            if (cmbMinPriceLevel.SelectedValue != null) vrlConfig.MinPriceLevel = Convert.ToInt32(cmbMinPriceLevel.SelectedValue);
            if (cmbDefaultSellPrice.SelectedValue != null) vrlConfig.DefaultSellPrice = Convert.ToInt32(cmbDefaultSellPrice.SelectedValue);
            vrlConfig.ProductTypes = txtProductTypes.Text;
            vrlConfig.RecieverPayerSQL = txtRecieverPayerSQL.Text;
            // ToShort may throw FormatException, which ends ReadForm with no config returned; for
            // example an empty Margin gives 0, while 40000 fails because it is outside the short
            // range.
            vrlConfig.Margin = ToShort(txtMargin);
            vrlConfig.OrderReservation = ToShort(txtOrderReservation);
            vrlConfig.InBufferInventory = ToShort(txtInBufferInventory);
            // IsChecked is a nullable bool; comparing with true turns the indeterminate state
            // (null) into false.
            vrlConfig.Buffer = chkBuffer.IsChecked == true;
            vrlConfig.Cubby = chkCubby.IsChecked == true;
            vrlConfig.PriceLevels = chkPriceLevels.IsChecked == true;
            vrlConfig.LockSaleBeyoundInv = chkLockSaleBeyoundInv.IsChecked == true;
            vrlConfig.IndividualPriceLock = chkIndividualPriceLock.IsChecked == true;
            vrlConfig.AutoSettlements = chkAutoSettlements.IsChecked == true;
            vrlConfig.AutoCustomerSymbol = chkAutoCustomerSymbol.IsChecked == true;
            vrlConfig.MoreThanOneDocInBuffer = chkMoreThanOneDocInBuffer.IsChecked == true;
            return vrlConfig;
        }

        /// <summary>
        /// Pola, które usługa czyta jako liczby (port adresu bazowego, PhotoSize, Accuracy).
        /// </summary>
        private void Validate()
        {
            // Each check sets its field's style before the next runs, and the first invalid field
            // throws, so the fields after it keep their earlier style until the next save.
            CheckNumber(txtPort, int.TryParse(txtPort.Text, out _));
            CheckNumber(txtPhotoSize, int.TryParse(txtPhotoSize.Text, out _));
            // Accuracy must fit a byte, 0 to 255, so 300 or -1 fails, while Port and PhotoSize
            // accept any int.
            CheckNumber(txtAccuracy, byte.TryParse(txtAccuracy.Text, out _));
        }

        private void CheckNumber(TextBox vrpBox, bool vrpValid)
        {
            vrpBox.Style = (Style)FindResource(vrpValid ? "stlInput" : "stlInputError");
            if (!vrpValid)
                throw new FormatException("Niepoprawna wartość liczbowa: " + vrpBox.Text);
        }

        /// <summary>
        /// Liczba z pola; błędne pole dostaje styl błędu i zatrzymuje zapis.
        /// </summary>
        private short ToShort(TextBox vrpBox)
        {
            // The normal style is restored first, so a field corrected since the last failed save
            // loses its error look.
            vrpBox.Style = (Style)FindResource("stlInput");
            short vrlValue;
            if (string.IsNullOrEmpty(vrpBox.Text)) return 0;
            if (short.TryParse(vrpBox.Text, out vrlValue)) return vrlValue;
            vrpBox.Style = (Style)FindResource("stlInputError");
            throw new FormatException("Niepoprawna wartość liczbowa: " + vrpBox.Text);
        }

        #endregion

        #region Events

        private void btnConnect_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                // The connection is initialised from the typed string before anything is read, so
                // the queries that follow use it.
                ClM_Config.InitializeConnection(txtConnectionString.Text);
                ClE_Config vrlConfig = ReadForm();
                // The form's current values go to the presenter; because ReadForm runs first, an
                // invalid short field stops the reload with an error.
                vrcPresenter.GetConfiguration(vrlConfig);
            }
            catch (Exception vrlEx)
            {
                Cl_Common.DisplayError(vrlEx);
            }
            finally
            {
                // Clearing the cursor in finally keeps the wait cursor from sticking after either
                // success or failure.
                Mouse.OverrideCursor = null;
            }
        }

        private void btnScripts_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                // Scripts for the chosen system run first, then those in the custom folder; a
                // failure in the first skips the second.
                ClM_Config.ExecuteScripts(txtConnectionString.Text, cmbSystem.Text);
                ClM_Config.ExecuteScriptsFromCustomFolder(txtConnectionString.Text);
                // The cursor is reset before the modal dialog in both paths; otherwise the dialog
                // would open under the wait cursor.
                Mouse.OverrideCursor = null;
                new W_Dialog(E_DialogType.Info, "Obiekty bazy danych zostały utworzone.", "Sukces").ShowDialog();
            }
            catch (Exception vrlEx)
            {
                Mouse.OverrideCursor = null;
                Cl_Common.DisplayError(vrlEx);
            }
        }

        private void btnDocCategories_Click(object sender, RoutedEventArgs e)
        {
            W_DocCategories vrlWindow = new W_DocCategories(txtConnectionString.Text);
            vrlWindow.Owner = Application.Current.MainWindow;
            vrlWindow.ShowDialog();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Validate runs before ReadForm, so Port, PhotoSize and Accuracy are checked
                // first, and nothing is saved if any of them is not a number.
                Validate();
                ClM_Config.SetConfiguration(ReadForm());
                new W_Dialog(E_DialogType.Info, "Poprawnie zapisano konfigurację.", "Sukces").ShowDialog();
            }
            catch (Exception vrlEx)
            {
                Cl_Common.DisplayError(vrlEx);
            }
        }

        #endregion
    }
}
