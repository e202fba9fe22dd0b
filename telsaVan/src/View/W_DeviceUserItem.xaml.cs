/*
 * Runs one WPF settings window for a device and user record in three modes, chosen by a numeric
 * window type: 1 edits a device, 2 edits an existing user and 3 creates a new user. The
 * constructors load licence data, dictionaries and, in modes 1 and 2, the stored record. They call
 * FillLicences before FillForm, because FillLicences adds the application menu items that FillForm
 * later ticks. Ticking licences in the licence list turns document checkboxes and menu groups on
 * and off through the licence-changed handler. On OK, Validate gates EditDevice, EditUser or
 * SaveUser; each copies the controls into a new record, saves it and then saves the licence
 * assignments.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using telsaVan.Business;
using telsaVan.Entity;
using telsaVan.Interface;
using telsaVan.Presenter;
using telsaVan.Resources;
using telsaVan.Utilities;

#endregion

namespace telsaVan.View
{
    /// <summary>
    /// Interaction logic for W_DeviceUserItem.xaml
    /// </summary>
    public partial class W_DeviceUserItem : Window, I_DeviceUserItem
    {
        #region Fields

        /// <summary>
        /// Presenter form wywołujący widok
        /// </summary>
        private readonly ClP_DeviceUserItem vrcPresenter;

        /// <summary>
        /// Typ okna.
        /// </summary>
        private readonly short vrcWindowType;

        /// <summary>
        /// Identyfikator obecnie wyświetlanego obiektu.
        /// </summary>
        private readonly int vrcCurrentId;

        /// <summary>
        /// Id użytkownika.
        /// </summary>
        private int vrcUserId;

        /// <summary>
        /// Id urządzenia.
        /// </summary>
        private int vrcDeviceId;

        /// <summary>
        /// Flaga określająca czy nalezy wyświetlac ograniczenia licencji przy wyborze. Nie wyświetlamy gdy są to dodania domyslne i jakisy problem.
        /// </summary>
        private bool vrcCheckLicences;

        /// <summary>
        /// Lista atrybutów domyślnych.
        /// </summary>
        private Dictionary<string, string> vrcDefaults;

        /// <summary>
        /// Pole określające czy wywoływanie metody dowolnego eventu ma zostać wykonane.
        /// </summary>
        private bool vrcFireEvents = true;

        /// <summary>
        /// Pole zawierające pobrane z bazy danych licencje.
        /// </summary>
        private List<ClE_LicenceElement> vrcLicences;

        /// <summary>
        /// Pole zawierające pobrane z  bazy danych licencje przypisane danemu użytkownikowi.
        /// </summary>
        private List<ClE_LicenceElement> vrcUsersLicences;

        #endregion

        #region Enums

        /// <summary>
        /// Uprawnienia do operacji kasowych.
        /// </summary>
        [Flags]
        public enum Settlements
        {
            /// <summary>
            /// Stored when the settlements box is unticked; FillForm clears the settlements, KP and
            /// KW boxes for this value.
            /// </summary>
            None = 0,
            /// <summary>
            /// Value 4 is the bit that EditDevice, EditUser and SaveUser always OR in once
            /// settlements are ticked. Any value saved with settlements on is therefore at least 4,
            /// and exactly 4 when neither KP nor KW is ticked.
            /// </summary>
            CashOnly = 4,
            /// <summary>
            /// Value 7 is what OR-ing KP (6) and KW (5) gives: 6 | 5 = 7. FillForm ticks
            /// settlements, KP and KW for it, and saving with both boxes ticked yields 6 | 5 | 4 =
            /// 7 again, so this value round-trips.
            /// </summary>
            All = 7,
            /// <summary>
            /// Value 5 is bit 4 plus bit 1. Saving with only KW ticked gives 0 | 5 | 4 = 5, which
            /// FillForm reads back as settlements and KW ticked, KP unticked.
            /// </summary>
            KW = 5,
            /// <summary>
            /// Value 6 is bit 4 plus bit 2. Saving with only KP ticked gives 6 | 0 | 4 = 6.
            /// FillForm handles only 0, 4, 5, 6 and 7, so any other stored number, such as 1,
            /// leaves the three settlement boxes as they were.
            /// </summary>
            KP = 6
        }

        #endregion Enums

        #region Constructors

        /// <summary>
        /// Konstruktor klasy.
        /// </summary>
        public W_DeviceUserItem(string vrpDeviceId, string vrpUserName, int vrpId, short vrlType)
        {
            // Must run before anything else here, because every later line reads or sets named
            // controls from the XAML.
            InitializeComponent();
            // Window type decides which combo contents FillForm loads, which save path btnOK takes
            // (1 EditDevice, 2 EditUser, 3 SaveUser) and which binding check the device/user combo
            // runs.
            vrcWindowType = vrlType;
            // The presenter is handed this window. FillForm reads DeviceInformation and the
            // dictionary properties, and nothing in this class assigns them, so they have to be
            // set before FillForm runs; the presenter calls below are the only steps in between
            // that receive this view.
            vrcPresenter = new ClP_DeviceUserItem(this);

            // Header rule, traced: user "U1" and device "D1" give "U1, D1"; only "D1" gives "D1";
            // only "U1" gives "U1". The last branch is reached only when both are empty, so its
            // condition is always true at that point.
            if (!string.IsNullOrEmpty(vrpUserName) && !string.IsNullOrEmpty(vrpDeviceId))
                txtDialogHeader.Text = string.Format("{0}, {1}", vrpUserName, vrpDeviceId);
            else if (!string.IsNullOrEmpty(vrpDeviceId))
                txtDialogHeader.Text = vrpDeviceId;
            else if (!string.IsNullOrEmpty(vrpUserName))
                txtDialogHeader.Text = vrpUserName;
            else if (string.IsNullOrEmpty(vrpUserName))
                txtDialogHeader.Text = "Nowy użytkownik";

            // Any exception in the setup below is shown and the window is closed. DataContext and
            // FillForm after this block still execute on that path.
            try
            {
                Owner = Application.Current.MainWindow;
                // Mode 1: vrpId is a device id. The combo on this form then lists users, and the
                // id becomes DeviceId when EditDevice saves.
                if (vrlType == 1)
                {
                    lblinMobUsDev.Content = "Użytkownik (inMobilus):";
                    // Loads the stored record for the device before the licence and dictionary
                    // steps below.
                    vrcPresenter.GetDeviceInformation(vrpId);
                    // Stored so that EditDevice can write it back as DeviceId; the combo selection
                    // supplies the user id instead.
                    vrcCurrentId = vrpId;
                }
                else if (vrlType == 2 || vrlType == 3)
                {
                    // Modes 2 and 3: vrpId is a user id and the combo lists devices. In mode 2,
                    // vrcCurrentId becomes inMobUserId in EditUser; SaveUser in mode 3 never reads
                    // it.
                    lblinMobUsDev.Content = "ID urządzenia:";
                    vrcPresenter.GetUserInformation(vrpId);
                    vrcCurrentId = vrpId;
                    // Mode 2 prefills the user name from the caller. Mode 3 leaves the box empty,
                    // and because the box is made visible below, Validate then requires a name.
                    if (vrlType == 2)
                        txtUsername.Text = vrpUserName;
                    else
                        txtUsername.Text = string.Empty;

                    // Grows the window by 35 and gives the first settings row a 35-star height so
                    // the user-name row fits. The parameterless constructor repeats these four
                    // steps, so both places must change together.
                    Height += 35;
                    grdOverallSettings.RowDefinitions[0].Height = new GridLength(35, GridUnitType.Star);
                    lblUsername.Visibility = Visibility.Visible;
                    txtUsername.Visibility = Visibility.Visible;
                }

                // Licence loading has its own try so that any failure first disables the licence
                // tab. The rethrow then hands the exception to the outer catch, which shows it and
                // closes the window.
                try
                {
                    // Mode 2 knows the user and looks up the device; mode 1 does the reverse. Mode
                    // 3 sets neither, so vrcUserId stays 0 and FillLicences matches only
                    // assignments whose UserId is 0.
                    if (vrlType == 2)
                    {
                        vrcUserId = vrpId;
                        vrcDeviceId = ClM_Privileges.GetUserDevice(vrpId);
                    }
                    else if (vrlType == 1)
                    {
                        vrcDeviceId = vrpId;
                        vrcUserId = ClM_Privileges.GetDeviceUser(vrpId);
                    }

                    // Both lists are loaded in full. FillLicences filters the assignments by
                    // vrcUserId, so the id lookup above must finish first or the wrong user's
                    // licences would be matched.
                    vrcLicences = ClM_Licences.GetLicence();
                    vrcUsersLicences = ClM_Licences.GetUsersLicences();

                    // Must precede FillForm: FillLicences adds the menu items that FillForm ticks
                    // from ApplicationModules, and it re-enables the document checkboxes that
                    // FillForm and the save methods depend on.
                    FillLicences();
                }
                catch
                {
                    // Keeps the licence tab unusable when the licence data could not be built,
                    // even though the window is being closed.
                    tiLicences.IsEnabled = false;
                    throw;
                }

                // Runs after the licence step, so a licence failure skips loading the dictionaries
                // as well.
                vrcPresenter.GetDictionaries();
            }
            catch (Exception ex)
            {
                Cl_Common.DisplayError(ex);
                Close();
            }

            // Lets the XAML bind to the public dictionary lists and
            // AvailableCashRegistersDictionary on this window.
            DataContext = this;
            // Fills every control from the loaded record; with a null record, its own catch
            // reports the failure instead of crashing the constructor.
            FillForm(DeviceInformation);
        }

        /// <summary>
        /// Konstruktor klasy
        /// </summary>
        public W_DeviceUserItem()
        {
            // New-user mode without an id: window type is fixed at 3, so btnOK runs SaveUser and
            // vrcUserId stays 0 until SaveNewUser returns the new id.
            InitializeComponent();
            vrcWindowType = 3;
            vrcPresenter = new ClP_DeviceUserItem(this);
            // Mirrors the mode 2/3 setup of the other constructor: device combo label, 35 extra
            // height, 35-star first row and a visible, empty user-name box.
            txtDialogHeader.Text = "Nowy użytkownik";
            lblinMobUsDev.Content = "ID urządzenia:";
            Height += 35;
            grdOverallSettings.RowDefinitions[0].Height = new GridLength(35, GridUnitType.Star);
            lblUsername.Visibility = Visibility.Visible;
            txtUsername.Visibility = Visibility.Visible;

            try
            {
                // Here dictionaries load before licences, and the attribute defaults load last.
                // Any failure is shown and closes the window, but FillForm still runs afterwards
                // and reports its own error if vrcDefaults or a dictionary is missing.
                vrcPresenter.GetDictionaries();
                vrcLicences = ClM_Licences.GetLicence();
                vrcUsersLicences = ClM_Licences.GetUsersLicences();
                // Default values keyed by attribute name; FillForm() reads the keys "pa_Buffer",
                // "pa_Cubby", "pa_OrderReservation", "pa_Margin" and "pa_AutoSettlements".
                vrcDefaults = ClM_DeviceUserItem.DefaultsGet();
                // With vrcUserId at 0, only unassigned licences that still have free seats are
                // listed, plus any assignment stored with UserId 0.
                FillLicences();
            }
            catch (Exception ex)
            {
                Cl_Common.DisplayError(ex);
                Close();
            }

            // Same binding step as the other constructor, followed by the default-based fill
            // rather than a record-based one.
            DataContext = this;
            FillForm();
        }

        #endregion Constructors

        #region Public members

        /// <summary>
        /// Informacje o urządzeniu.
        /// </summary>
        public ClE_DeviceUser DeviceInformation { get; set; }

        /// <summary>
        /// Slownik dostępnych magazynów.
        /// </summary>
        public List<ClE_DictionaryObject> WarehousesDictionary { get; set; }

        /// <summary>
        /// Słownik dostępnych poziomow cen.
        /// </summary>
        public List<ClE_DictionaryObject> PriceLevelsDictionary { get; set; }

        /// <summary>
        /// Slownik profili kontrahentów
        /// </summary>
        public List<ClE_DictionaryObject> CustomerProfilingDictionary { get; set; }

        /// <summary>
        /// Słownik profili towarów.
        /// </summary>
        public List<ClE_DictionaryObject> ProductProfilingDictionary { get; set; }

        /// <summary>
        /// Słownik dostępnych użytkowników subiektowych.
        /// </summary>
        public List<ClE_DictionaryObject> SubiektUsersDictionary { get; set; }

        /// <summary>
        /// Słownik dostępnych użytkowników inMobilus.
        /// </summary>
        public List<ClE_DictionaryObject> inMobilusUsersDictionary { get; set; }

        /// <summary>
        /// Słownik dostępnych urządzeń inMobilus.
        /// </summary>
        public List<ClE_DictionaryObject> DevicesDictionary { get; set; }

        /// <summary>
        /// Cały słownik używanych kas rejestrujących.
        /// </summary>
        public List<ClE_DictionaryObject> CashRegisters { get; set; }

        /// <summary>
        /// Slownik dostępnych poziomow cen dla In3.
        /// </summary>
        public List<ClE_DictionaryObject> OnLinePriceLevelsDictionary { get; set; }

        /// <summary>
        /// Kontrahenci ustawieni dla edytowanego użytkownika
        /// </summary>
        public List<ClE_DictionaryObject> SingleCustomers { get; set; }

        /// <summary>
        /// Dostępne kasy rejestrujące.
        /// </summary>
        public ObservableCollection<ClE_DictionaryObject> AvailableCashRegistersDictionary { get; set; }

        #endregion Public members

        #region Others

        /// <summary>
        /// Wypełnia kontrolki z danymi dot. dostępnych licencji i ich ewentualnymi ograniczeniami. Zasilana metoda konstruktora klasy.
        /// </summary>
        internal void FillLicences()
        {
            // The finally block turns event handling back on even when the licence list is null or
            // a control update throws.
            try
            {
                // Clears the licence list so that repeated calls, such as from the device/user
                // combo handler, do not stack entries. The menu item list is not cleared here, so
                // menu items added earlier stay.
                lbxLicElems.Items.Clear();

                // A missing licence list is turned into an exception with a message asking the
                // user to fetch the licences on the main screen; the catch below displays it.
                if (vrcLicences == null)
                    throw new NullReferenceException("Należy pobrać licencje dla podmiotu na głównym ekranie aplikacji.");

                // Suppresses the guarded handlers while checkboxes are set in code, so the
                // confirmation dialog for the not-synced-documents combo cannot appear during the
                // rebuild.
                vrcFireEvents = false;
                foreach (ClE_LicenceElement vrlLicence in vrcLicences)
                {
                    // Looks for this user's assignment of the same licence. A match makes the row
                    // show the assignment and its status; otherwise the master licence is
                    // considered for display as a free seat.
                    var vrlElement = vrcUsersLicences.FirstOrDefault(x => x.Id == vrlLicence.Id && x.UserId == vrcUserId);

                    if (vrlElement != null)
                    {
                        // The due value lives on the master licence, so it is copied onto the
                        // assignment before the row control is built from it.
                        vrlElement.Due = vrlLicence.Due;
                        var vrcLicElement = new UC_DeviceUserLicences(vrlElement);

                        // Every row, assigned or free, reports tick changes to the same handler,
                        // which turns document checkboxes and menu groups on or off.
                        vrcLicElement.OnLicenceChanged += vrlELement_OnLicenceChanged;

                        lbxLicElems.Items.Add(vrcLicElement);
                        // Assignments with status -1 are listed but do not enable any document
                        // checkbox or menu group.
                        if (vrlElement.UsedStatus == -1)
                            continue;
                        // Active assignments enable their document checkboxes and add their menu
                        // groups unticked. Types 2 and 4 enable nothing; a type not in the switch
                        // also just moves to the next licence.
                        switch (vrlElement.LicenceType)
                        {
                            case 2:
                            case 4:
                                continue;
                            // Type 1 enables only the ZK checkbox and menu group 1.
                            case 1:
                                chkOrder.IsEnabled = true;
                                AddAppModulesByType(1, false);
                                continue;
                            // Type 3 enables ZK, FS, PA, PAi, WZ and WZv and menu group 1.
                            case 3:
                                chkOrder.IsEnabled = true;
                                chkInvoice.IsEnabled = true;
                                chkReicept.IsEnabled = true;
                                chkNamedReicept.IsEnabled = true;
                                chkDelivNote.IsEnabled = true;
                                chkWZv.IsEnabled = true;
                                AddAppModulesByType(1, false);
                                continue;
                            // Type 5 enables OS and menu groups 1 and 2.
                            case 5:
                                chkOffer.IsEnabled = true;

                                AddAppModulesByType(1, false);
                                AddAppModulesByType(2, false);
                                continue;
                            // Type 11 enables ZK, MM, PW, RW and PZ and menu group 4.
                            case 11:
                                chkOrder.IsEnabled = true;
                                chkMM.IsEnabled = true;
                                chkPW.IsEnabled = true;
                                chkRW.IsEnabled = true;
                                chkPZ.IsEnabled = true;
                                AddAppModulesByType(4, false);
                                continue;
                            // Type 15 enables WZ, MM, PW, PZ, RW, IWc and WZv and menu groups 1
                            // and 3.
                            case 15:
                                chkDelivNote.IsEnabled = true;
                                chkMM.IsEnabled = true;
                                chkPW.IsEnabled = true;
                                chkPZ.IsEnabled = true;
                                chkRW.IsEnabled = true;
                                chkIW.IsEnabled = true;
                                chkWZv.IsEnabled = true;
                                AddAppModulesByType(1, false);
                                AddAppModulesByType(3, false);
                                continue;
                        }
                    }
                    else if (vrlLicence.Amount > vrcUsersLicences.Count(x => Math.Abs(x.UsedStatus) == 1 && x.Id == vrlLicence.Id)
                             || vrlLicence.Amount == 0)
                    {
                        // The free-seat row is built from the master licence itself rather than
                        // from an assignment.
                        var vrcLicElement = new UC_DeviceUserLicences(vrlLicence);

                        vrcLicElement.OnLicenceChanged += vrlELement_OnLicenceChanged;

                        lbxLicElems.Items.Add(vrcLicElement);
                    }


                }

                // Restores ticks from the stored document codes, but only for codes backed by an
                // active assignment (UsedStatus exactly 1) of a matching type. For example,
                // "ZK,FS," splits into "ZK", "FS" and an empty entry that matches no case.
                if (DeviceInformation != null)
                    if (!string.IsNullOrEmpty(DeviceInformation.Documents))
                        foreach (string vrlofType in DeviceInformation.Documents.Split(','))
                            switch (vrlofType)
                            {
                                // ZK is restored when the user holds an active licence of type 1,
                                // 3 or 11.
                                case "ZK":

                                    if (vrcUsersLicences.Any(x => x.UserId == vrcUserId && (x.LicenceType == 1 || x.LicenceType == 3 || x.LicenceType == 11) && x.UsedStatus == 1))
                                    {
                                        chkOrder.IsChecked = true;
                                        chkOrder.IsEnabled = true;
                                    }
                                    break;
                                // FS, PA and PAi each need an active type 3 licence.
                                case "FS":
                                    if (vrcUsersLicences.Any(x => x.UserId == vrcUserId && x.LicenceType == 3 && x.UsedStatus == 1))
                                    {
                                        chkInvoice.IsChecked = true;
                                        chkInvoice.IsEnabled = true;
                                    }
                                    break;
                                case "PA":
                                    if (vrcUsersLicences.Any(x => x.UserId == vrcUserId && x.LicenceType == 3 && x.UsedStatus == 1))
                                    {
                                        chkReicept.IsChecked = true;
                                        chkReicept.IsEnabled = true;
                                    }
                                    break;
                                case "PAi":
                                    if (vrcUsersLicences.Any(x => x.UserId == vrcUserId && x.LicenceType == 3 && x.UsedStatus == 1))
                                    {
                                        chkNamedReicept.IsChecked = true;
                                        chkNamedReicept.IsEnabled = true;
                                    }
                                    break;
                                // OS needs an active type 5 licence.
                                case "OS":
                                    if (vrcUsersLicences.Any(x => x.UserId == vrcUserId && x.LicenceType == 5 && x.UsedStatus == 1))
                                    {
                                        chkOffer.IsChecked = true;
                                        chkOffer.IsEnabled = true;
                                    }
                                    break;
                                // WZ and WZv need an active licence of type 3 or 15.
                                case "WZ":
                                    if (vrcUsersLicences.Any(x => x.UserId == vrcUserId && (x.LicenceType == 3 || x.LicenceType == 15) && x.UsedStatus == 1))
                                    {
                                        chkDelivNote.IsChecked = true;
                                        chkDelivNote.IsEnabled = true;
                                    }
                                    break;
                                case "WZv":
                                    if (vrcUsersLicences.Any(x => x.UserId == vrcUserId && (x.LicenceType == 3 || x.LicenceType == 15) && x.UsedStatus == 1))
                                    {
                                        chkWZv.IsChecked = true;
                                        chkWZv.IsEnabled = true;
                                    }
                                    break;
                                // MM, PZ, PW and RW each need an active licence of type 11 or 15.
                                case "MM":
                                    if (vrcUsersLicences.Any(x => x.UserId == vrcUserId && (x.LicenceType == 11 || x.LicenceType == 15) && x.UsedStatus == 1))
                                    {
                                        chkMM.IsChecked = true;
                                        chkMM.IsEnabled = true;
                                    }
                                    break;
                                case "PZ":
                                    if (vrcUsersLicences.Any(x => x.UserId == vrcUserId && (x.LicenceType == 11 || x.LicenceType == 15) && x.UsedStatus == 1))
                                    {
                                        chkPZ.IsChecked = true;
                                        chkPZ.IsEnabled = true;
                                    }
                                    break;
                                case "PW":
                                    if (vrcUsersLicences.Any(x => x.UserId == vrcUserId && (x.LicenceType == 11 || x.LicenceType == 15) && x.UsedStatus == 1))
                                    {
                                        chkPW.IsChecked = true;
                                        chkPW.IsEnabled = true;
                                    }
                                    break;
                                case "RW":
                                    if (vrcUsersLicences.Any(x => x.UserId == vrcUserId && (x.LicenceType == 11 || x.LicenceType == 15) && x.UsedStatus == 1))
                                    {
                                        chkRW.IsChecked = true;
                                        chkRW.IsEnabled = true;
                                    }
                                    break;
                                // IWc needs an active type 15 licence; the save methods write this
                                // code without a trailing comma, as the last entry.
                                case "IWc":
                                    if (vrcUsersLicences.Any(x => x.UserId == vrcUserId && x.LicenceType == 15 && x.UsedStatus == 1))
                                    {
                                        chkIW.IsChecked = true;
                                        chkIW.IsEnabled = true;
                                    }
                                    break;
                            }
            }
            catch (Exception ex)
            {
                // Errors, including the missing-licence message, are shown without closing the
                // window; the caller goes on to FillForm.
                Cl_Common.DisplayError(ex);
            }
            finally
            {
                // Restores event handling. vrcCheckLicences is also set here, after the first
                // fill.
                vrcFireEvents = true;
                vrcCheckLicences = true;
            }
        }

        /// <summary>
        /// Usuwanie z listy modułów aplikacji.
        /// </summary>
        /// <param name="vrpType">Rodzaj modułu aplikacji.</param>
        private void RemoveAppModulesByType(short vrpType)
        {
            // Groups match AddAppModulesByType: 1 covers the general items, 2 holds SaleChance,
            // Calendar and Tasks, 3 holds Stocktaking, and 4 holds the B-prefixed items. Numbers
            // outside 1 to 4 remove nothing.
            switch (vrpType)
            {
                case 1:
                    // Walks backwards so that RemoveAt does not shift items that have not been
                    // visited yet. Group 1 removes every item that is not listed in groups 2 to 4,
                    // including Documents and NeeDocument, which group 4 also adds.
                    for (int i = lbxMenuItemss.Items.Count - 1; i >= 0; i--)
                        if (((UC_AppMenuElement)(lbxMenuItemss.Items[i])).ItemType != E_ApplicationMenuItem.SaleChance
                            && ((UC_AppMenuElement)(lbxMenuItemss.Items[i])).ItemType != E_ApplicationMenuItem.Calendar
                            && ((UC_AppMenuElement)(lbxMenuItemss.Items[i])).ItemType != E_ApplicationMenuItem.Tasks
                            && ((UC_AppMenuElement)(lbxMenuItemss.Items[i])).ItemType != E_ApplicationMenuItem.Stocktaking
                            && ((UC_AppMenuElement)(lbxMenuItemss.Items[i])).ItemType != E_ApplicationMenuItem.BCakeConfirmation
                            && ((UC_AppMenuElement)(lbxMenuItemss.Items[i])).ItemType != E_ApplicationMenuItem.BCakeOrder
                            && ((UC_AppMenuElement)(lbxMenuItemss.Items[i])).ItemType != E_ApplicationMenuItem.BCakesList
                            && ((UC_AppMenuElement)(lbxMenuItemss.Items[i])).ItemType != E_ApplicationMenuItem.BExcessLacks
                            && ((UC_AppMenuElement)(lbxMenuItemss.Items[i])).ItemType != E_ApplicationMenuItem.BOrder
                            && ((UC_AppMenuElement)(lbxMenuItemss.Items[i])).ItemType != E_ApplicationMenuItem.BOrders
                            && ((UC_AppMenuElement)(lbxMenuItemss.Items[i])).ItemType != E_ApplicationMenuItem.BReturns
                            && ((UC_AppMenuElement)(lbxMenuItemss.Items[i])).ItemType != E_ApplicationMenuItem.BStocktaking
                            && ((UC_AppMenuElement)(lbxMenuItemss.Items[i])).ItemType != E_ApplicationMenuItem.BHelperOrder)
                            lbxMenuItemss.Items.RemoveAt(i);

                    break;
                // Removes only the three group-2 items, whatever their tick state.
                case 2:
                    for (int i = lbxMenuItemss.Items.Count - 1; i >= 0; i--)
                        if (((UC_AppMenuElement)(lbxMenuItemss.Items[i])).ItemType == E_ApplicationMenuItem.SaleChance
                            || ((UC_AppMenuElement)(lbxMenuItemss.Items[i])).ItemType == E_ApplicationMenuItem.Calendar
                            || ((UC_AppMenuElement)(lbxMenuItemss.Items[i])).ItemType == E_ApplicationMenuItem.Tasks)
                            lbxMenuItemss.Items.RemoveAt(i);

                    break;
                // Removes only the Stocktaking item.
                case 3:
                    for (int i = lbxMenuItemss.Items.Count - 1; i >= 0; i--)
                        if (((UC_AppMenuElement)(lbxMenuItemss.Items[i])).ItemType == E_ApplicationMenuItem.Stocktaking)
                            lbxMenuItemss.Items.RemoveAt(i);

                    break;
                // Removes the nine B-prefixed items but leaves Documents and NeeDocument, which
                // group 4 adds too, so group 1 items survive a group 4 removal.
                case 4:
                    for (int i = lbxMenuItemss.Items.Count - 1; i >= 0; i--)
                        if (((UC_AppMenuElement)(lbxMenuItemss.Items[i])).ItemType == E_ApplicationMenuItem.BCakeConfirmation
                            || ((UC_AppMenuElement)(lbxMenuItemss.Items[i])).ItemType == E_ApplicationMenuItem.BCakeOrder
                            || ((UC_AppMenuElement)(lbxMenuItemss.Items[i])).ItemType == E_ApplicationMenuItem.BCakesList
                            || ((UC_AppMenuElement)(lbxMenuItemss.Items[i])).ItemType == E_ApplicationMenuItem.BExcessLacks
                            || ((UC_AppMenuElement)(lbxMenuItemss.Items[i])).ItemType == E_ApplicationMenuItem.BOrder
                            || ((UC_AppMenuElement)(lbxMenuItemss.Items[i])).ItemType == E_ApplicationMenuItem.BOrders
                            || ((UC_AppMenuElement)(lbxMenuItemss.Items[i])).ItemType == E_ApplicationMenuItem.BReturns
                            || ((UC_AppMenuElement)(lbxMenuItemss.Items[i])).ItemType == E_ApplicationMenuItem.BStocktaking
                            || ((UC_AppMenuElement)(lbxMenuItemss.Items[i])).ItemType == E_ApplicationMenuItem.BHelperOrder)
                            lbxMenuItemss.Items.RemoveAt(i);
                    break;
            }
        }

        /// <summary>
        /// Dodawanie modułów aplikacji do listy.
        /// </summary>
        /// <param name="vrpType">Rodzaj modułu aplikacji.</param>
        /// <param name="vrpDefaultChecked">Określa czy zaznaczyć przy dodaniu.</param>
        private void AddAppModulesByType(short vrpType, bool vrpDefaultChecked)
        {
            // Every add is guarded by an existence check, so calling this repeatedly never
            // duplicates an item. The tick flag applies only to newly added items; an item that is
            // already present keeps its current tick.
            switch (vrpType)
            {
                // Group 1 adds seven items: Products, Customers, NeeDocument, Cash, Documents,
                // Reports and Targets.
                case 1:
                    if (!lbxMenuItemss.Items.Cast<UC_AppMenuElement>().Any(x => x.ItemType == E_ApplicationMenuItem.Products))
                        lbxMenuItemss.Items.Add(new UC_AppMenuElement(E_ApplicationMenuItem.Products, vrpDefaultChecked));
                    if (!lbxMenuItemss.Items.Cast<UC_AppMenuElement>().Any(x => x.ItemType == E_ApplicationMenuItem.Customers))
                        lbxMenuItemss.Items.Add(new UC_AppMenuElement(E_ApplicationMenuItem.Customers, vrpDefaultChecked));
                    if (!lbxMenuItemss.Items.Cast<UC_AppMenuElement>().Any(x => x.ItemType == E_ApplicationMenuItem.NeeDocument))
                        lbxMenuItemss.Items.Add(new UC_AppMenuElement(E_ApplicationMenuItem.NeeDocument, vrpDefaultChecked));
                    if (!lbxMenuItemss.Items.Cast<UC_AppMenuElement>().Any(x => x.ItemType == E_ApplicationMenuItem.Cash))
                        lbxMenuItemss.Items.Add(new UC_AppMenuElement(E_ApplicationMenuItem.Cash, vrpDefaultChecked));
                    if (!lbxMenuItemss.Items.Cast<UC_AppMenuElement>().Any(x => x.ItemType == E_ApplicationMenuItem.Documents))
                        lbxMenuItemss.Items.Add(new UC_AppMenuElement(E_ApplicationMenuItem.Documents, vrpDefaultChecked));
                    if (!lbxMenuItemss.Items.Cast<UC_AppMenuElement>().Any(x => x.ItemType == E_ApplicationMenuItem.Reports))
                        lbxMenuItemss.Items.Add(new UC_AppMenuElement(E_ApplicationMenuItem.Reports, vrpDefaultChecked));
                    if (!lbxMenuItemss.Items.Cast<UC_AppMenuElement>().Any(x => x.ItemType == E_ApplicationMenuItem.Targets))
                        lbxMenuItemss.Items.Add(new UC_AppMenuElement(E_ApplicationMenuItem.Targets, vrpDefaultChecked));
                    break;
                // Group 2 adds SaleChance, Calendar and Tasks.
                case 2:
                    if (!lbxMenuItemss.Items.Cast<UC_AppMenuElement>().Any(x => x.ItemType == E_ApplicationMenuItem.SaleChance))
                        lbxMenuItemss.Items.Add(new UC_AppMenuElement(E_ApplicationMenuItem.SaleChance, vrpDefaultChecked));
                    if (!lbxMenuItemss.Items.Cast<UC_AppMenuElement>().Any(x => x.ItemType == E_ApplicationMenuItem.Calendar))
                        lbxMenuItemss.Items.Add(new UC_AppMenuElement(E_ApplicationMenuItem.Calendar, vrpDefaultChecked));
                    if (!lbxMenuItemss.Items.Cast<UC_AppMenuElement>().Any(x => x.ItemType == E_ApplicationMenuItem.Tasks))
                        lbxMenuItemss.Items.Add(new UC_AppMenuElement(E_ApplicationMenuItem.Tasks, vrpDefaultChecked));
                    break;
                // Group 3 adds only Stocktaking.
                case 3:
                    if (!lbxMenuItemss.Items.Cast<UC_AppMenuElement>().Any(x => x.ItemType == E_ApplicationMenuItem.Stocktaking))
                        lbxMenuItemss.Items.Add(new UC_AppMenuElement(E_ApplicationMenuItem.Stocktaking, vrpDefaultChecked));
                    break;
                // Group 4 adds Documents and NeeDocument (shared with group 1) plus the nine
                // B-prefixed items.
                case 4:
                    if (!lbxMenuItemss.Items.Cast<UC_AppMenuElement>().Any(x => x.ItemType == E_ApplicationMenuItem.Documents))
                        lbxMenuItemss.Items.Add(new UC_AppMenuElement(E_ApplicationMenuItem.Documents, vrpDefaultChecked));
                    if (!lbxMenuItemss.Items.Cast<UC_AppMenuElement>().Any(x => x.ItemType == E_ApplicationMenuItem.NeeDocument))
                        lbxMenuItemss.Items.Add(new UC_AppMenuElement(E_ApplicationMenuItem.NeeDocument, vrpDefaultChecked));
                    if (!lbxMenuItemss.Items.Cast<UC_AppMenuElement>().Any(x => x.ItemType == E_ApplicationMenuItem.BOrders))
                        lbxMenuItemss.Items.Add(new UC_AppMenuElement(E_ApplicationMenuItem.BOrders, vrpDefaultChecked));
                    if (!lbxMenuItemss.Items.Cast<UC_AppMenuElement>().Any(x => x.ItemType == E_ApplicationMenuItem.BOrder))
                        lbxMenuItemss.Items.Add(new UC_AppMenuElement(E_ApplicationMenuItem.BOrder, vrpDefaultChecked));
                    if (!lbxMenuItemss.Items.Cast<UC_AppMenuElement>().Any(x => x.ItemType == E_ApplicationMenuItem.BCakesList))
                        lbxMenuItemss.Items.Add(new UC_AppMenuElement(E_ApplicationMenuItem.BCakesList, vrpDefaultChecked));
                    if (!lbxMenuItemss.Items.Cast<UC_AppMenuElement>().Any(x => x.ItemType == E_ApplicationMenuItem.BCakeConfirmation))
                        lbxMenuItemss.Items.Add(new UC_AppMenuElement(E_ApplicationMenuItem.BCakeConfirmation, vrpDefaultChecked));
                    if (!lbxMenuItemss.Items.Cast<UC_AppMenuElement>().Any(x => x.ItemType == E_ApplicationMenuItem.BCakeOrder))
                        lbxMenuItemss.Items.Add(new UC_AppMenuElement(E_ApplicationMenuItem.BCakeOrder, vrpDefaultChecked));
                    if (!lbxMenuItemss.Items.Cast<UC_AppMenuElement>().Any(x => x.ItemType == E_ApplicationMenuItem.BExcessLacks))
                        lbxMenuItemss.Items.Add(new UC_AppMenuElement(E_ApplicationMenuItem.BExcessLacks, vrpDefaultChecked));
                    if (!lbxMenuItemss.Items.Cast<UC_AppMenuElement>().Any(x => x.ItemType == E_ApplicationMenuItem.BReturns))
                        lbxMenuItemss.Items.Add(new UC_AppMenuElement(E_ApplicationMenuItem.BReturns, vrpDefaultChecked));
                    if (!lbxMenuItemss.Items.Cast<UC_AppMenuElement>().Any(x => x.ItemType == E_ApplicationMenuItem.BStocktaking))
                        lbxMenuItemss.Items.Add(new UC_AppMenuElement(E_ApplicationMenuItem.BStocktaking, vrpDefaultChecked));
                    if (!lbxMenuItemss.Items.Cast<UC_AppMenuElement>().Any(x => x.ItemType == E_ApplicationMenuItem.BHelperOrder))
                        lbxMenuItemss.Items.Add(new UC_AppMenuElement(E_ApplicationMenuItem.BHelperOrder, vrpDefaultChecked));
                    break;
            }
        }

        /// <summary>
        /// Event wywoływany przy zmianie stanu CheckBoxa w kontrolce klasy użytkownika wykorzystywanej przy wyświetlaniu licencji. Wywoływana definicja logiki aplikacji.
        /// </summary>
        /// <param name="sender">Kontrolka wywołująca event.</param>
        /// <param name="e">Argumenty przekazywane w evencie.</param>
        private void vrlELement_OnLicenceChanged(object sender, Cl_LicenceEventArgs e)
        {
            // With WasChecked true, the handler looks at the remaining ticked rows and disables
            // document checkboxes or removes menu groups that no ticked row still covers. With
            // WasChecked false, it enables that licence type's checkboxes and adds its menu groups
            // ticked.
            if (e.WasChecked)
            {
                switch (e.LicElement.LicenceType)
                {
                    // Type 1: ZK stays only if a ticked row is named "Vanselling", "Preselling" or
                    // "Piekarnia"; group 1 stays only if a ticked row has type 1, 3, 5 or 15.
                    // Checks mix names and type numbers, so renaming a licence changes this
                    // outcome.
                    case 1:
                        if (!lbxLicElems.Items.Cast<UC_DeviceUserLicences>().Any(x => x.Checked && (x.Name == "Vanselling" || x.Name == "Preselling" || x.Name == "Piekarnia")))
                        {
                            chkOrder.IsEnabled = false;
                            chkOrder.IsChecked = false;
                        }
                        if (!lbxLicElems.Items.Cast<UC_DeviceUserLicences>().Any(x => x.Checked && (x.LicenceType == 1 || x.LicenceType == 3 || x.LicenceType == 5 || x.LicenceType == 15)))
                            RemoveAppModulesByType(1);
                        break;
                    // Type 3: ZK depends on rows named "Vanselling" or "Preselling", WZ/WZv on
                    // "Magazyn", and FS/PA/PAi on "Vanselling". WZ and WZv are disabled but keep
                    // their tick, so the save methods drop them through the IsEnabled check
                    // instead.
                    case 3:
                        if (!lbxLicElems.Items.Cast<UC_DeviceUserLicences>().Any(x => x.Checked && (x.Name == "Vanselling" || x.Name == "Preselling")))
                        {
                            chkOrder.IsEnabled = false;
                            chkOrder.IsChecked = false;
                        }
                        if (!lbxLicElems.Items.Cast<UC_DeviceUserLicences>().Any(x => x.Checked && x.Name == "Magazyn"))
                        {
                            chkDelivNote.IsEnabled = false;
                            chkWZv.IsEnabled = false;
                        }
                        if (!lbxLicElems.Items.Cast<UC_DeviceUserLicences>().Any(x => x.Checked && x.Name == "Vanselling"))
                        {
                            chkInvoice.IsEnabled = false;
                            chkReicept.IsEnabled = false;
                            chkNamedReicept.IsEnabled = false;
                            chkInvoice.IsChecked = false;
                            chkReicept.IsChecked = false;
                            chkNamedReicept.IsChecked = false;
                        }
                        if (!lbxLicElems.Items.Cast<UC_DeviceUserLicences>().Any(x => x.Checked && (x.LicenceType == 1 || x.LicenceType == 3 || x.LicenceType == 5 || x.LicenceType == 15)))
                            RemoveAppModulesByType(1);
                        break;
                    // Type 5: OS depends on a ticked row named "CRM", and group 2 depends on any
                    // ticked type 5 row.
                    case 5:
                        if (!lbxLicElems.Items.Cast<UC_DeviceUserLicences>().Any(x => x.Checked && x.Name == "CRM"))
                        {
                            chkOffer.IsEnabled = false;
                            chkOffer.IsChecked = false;
                        }
                        if (!lbxLicElems.Items.Cast<UC_DeviceUserLicences>().Any(x => x.Checked && (x.LicenceType == 5)))
                            RemoveAppModulesByType(2);
                        break;
                    // Type 11: MM, PZ, PW and RW depend on a ticked row named "Magazyn". Group 4
                    // goes when no ticked type 11 row is left, and group 1 goes when no ticked
                    // type 1 or 3 row is left.
                    case 11:
                        if (!lbxLicElems.Items.Cast<UC_DeviceUserLicences>().Any(x => x.Checked &&
                                                                                     (x.Name == "Magazyn")))
                        {
                            chkMM.IsEnabled = false;
                            chkPZ.IsEnabled = false;
                            chkPW.IsEnabled = false;
                            chkRW.IsEnabled = false;
                        }
                        if (!lbxLicElems.Items.Cast<UC_DeviceUserLicences>().Any(x => x.Checked && x.LicenceType == 11))
                            RemoveAppModulesByType(4);
                        if (!lbxLicElems.Items.Cast<UC_DeviceUserLicences>().Any(x => x.Checked && (x.LicenceType == 1 || x.LicenceType == 3)))
                            RemoveAppModulesByType(1);
                        break;
                    // Type 15: WZ/WZv depend on "Vanselling" and the warehouse boxes, IWc
                    // included, depend on "Magazyn". Group 3 is removed when no ticked row has
                    // type 5.
                    case 15:
                        if (!lbxLicElems.Items.Cast<UC_DeviceUserLicences>().Any(x => x.Checked && x.Name == "Vanselling"))
                        {
                            chkDelivNote.IsEnabled = false;
                            chkWZv.IsEnabled = false;
                        }
                        if (!lbxLicElems.Items.Cast<UC_DeviceUserLicences>().Any(x => x.Checked && x.Name == "Magazyn"))
                        {
                            chkMM.IsEnabled = false;
                            chkPZ.IsEnabled = false;
                            chkPW.IsEnabled = false;
                            chkRW.IsEnabled = false;
                            chkIW.IsEnabled = false;
                        }
                        if (!lbxLicElems.Items.Cast<UC_DeviceUserLicences>().Any(x => x.Checked && x.LicenceType == 5))
                            RemoveAppModulesByType(3);
                        break;
                }
            }
            else
            {
                // Enabling side: unlike FillLicences, which adds menu items unticked, items added
                // here start ticked. Licence types outside this switch change nothing.
                switch (e.LicElement.LicenceType)
                {
                    case 1:
                        chkOrder.IsEnabled = true;
                        AddAppModulesByType(1, true);

                        break;
                    case 3:
                        chkOrder.IsEnabled = true;
                        chkInvoice.IsEnabled = true;
                        chkReicept.IsEnabled = true;
                        chkNamedReicept.IsEnabled = true;
                        chkDelivNote.IsEnabled = true;
                        chkWZv.IsEnabled = true;
                        AddAppModulesByType(1, true);

                        break;
                    case 5:
                        chkOffer.IsEnabled = true;
                        AddAppModulesByType(1, true);
                        AddAppModulesByType(2, true);
                        break;
                    case 11:
                        chkOrder.IsEnabled = true;
                        chkMM.IsEnabled = true;
                        chkPZ.IsEnabled = true;
                        chkPW.IsEnabled = true;
                        chkRW.IsEnabled = true;
                        AddAppModulesByType(4, true);

                        break;
                    case 15:
                        chkDelivNote.IsEnabled = true;
                        chkMM.IsEnabled = true;
                        chkPZ.IsEnabled = true;
                        chkPW.IsEnabled = true;
                        chkRW.IsEnabled = true;
                        chkIW.IsEnabled = true;
                        chkWZv.IsEnabled = true;
                        AddAppModulesByType(1, true);
                        AddAppModulesByType(3, true);
                        break;
                }
            }
        }

        /// <summary>
        /// Wypełnia pola formularza danymi.
        /// </summary>
        /// <param name="vrpInfo">Informajca modelu.</param>
        internal void FillForm(ClE_DeviceUser vrpInfo)
        {
            // Any exception while filling is shown and the rest of the form is left as it stands;
            // the finally block restores event handling in case it was off.
            try
            {
                // Resets the strategy first; the stored strategy is applied further down, after
                // the other controls are filled.
                cmbStrategy.SelectedValue = 0;

                // Both combos are cleared before refilling because this method also runs from the
                // device/user combo handler.
                cmbSubUsers.Items.Clear();
                cmbInMobUsDev.Items.Clear();
                // Mode 1 lists users in the combo and selects the stored user; modes 2 and 3 list
                // devices and select the stored device. Each item keeps its id as text in Uid.
                if (vrcWindowType == 1)
                {
                    foreach (ClE_DictionaryObject vrlUser in inMobilusUsersDictionary)
                        cmbInMobUsDev.Items.Add(new ComboBoxItem { Uid = Convert.ToString(vrlUser.ObjectId), Content = vrlUser.PrimaryName });

                    cmbInMobUsDev.SelectedValue = vrpInfo.inMobUserId;
                }
                else if (vrcWindowType == 2 || vrcWindowType == 3)
                {
                    foreach (ClE_DictionaryObject vrlDevice in DevicesDictionary)
                        cmbInMobUsDev.Items.Add(new ComboBoxItem { Uid = Convert.ToString(vrlDevice.ObjectId), Content = vrlDevice.PrimaryName });

                    cmbInMobUsDev.SelectedValue = vrpInfo.DeviceId;
                }

                foreach (ClE_DictionaryObject vrlSubUser in SubiektUsersDictionary)
                    cmbSubUsers.Items.Add(new ComboBoxItem { Uid = Convert.ToString(vrlSubUser.ObjectId), Content = vrlSubUser.PrimaryName });

                cmbSubUsers.SelectedValue = vrpInfo.SubiektUserId;

                // Events are off around this assignment so that loading a non-zero stored action
                // does not raise the confirmation dialog.
                vrcFireEvents = false;
                cmbNotSyncDocsAction.SelectedIndex = vrpInfo.NotSyncDocAction;
                vrcFireEvents = true;

                txtPrefix.Text = vrpInfo.DocumentExtension;
                chkBuffer.IsChecked = vrpInfo.Buffer;
                chkCubby.IsChecked = vrpInfo.Cubby;
                chkBufferDelete.IsChecked = vrpInfo.CanDeleteFromBuffer;
                // Zero means the paid-documents option is off; the save methods write 0 back when
                // the box is unticked.
                if (vrpInfo.PayedDocuments != 0)
                {
                    chkPayedDocuments.IsChecked = true;
                    cmbDocuments.SelectedValue = vrpInfo.PayedDocuments;
                }
                txtMarginValue.Text = vrpInfo.MarginValue.ToString();
                cmbMargin.SelectedValue = vrpInfo.MarginType;

                // The colour is stored as "A,R,G,B". Example: "255,0,128,64" sets A 255, R 0, G
                // 128 and B 64. Fewer than four parts or a value above 255 throws, and the catch
                // below reports it.
                if (!string.IsNullOrEmpty(vrpInfo.Color))
                {
                    var vrlSplittedColor = vrpInfo.Color.Split(',');
                    rgbColor.A = Convert.ToByte(vrlSplittedColor[0]);
                    rgbColor.R = Convert.ToByte(vrlSplittedColor[1]);
                    rgbColor.G = Convert.ToByte(vrlSplittedColor[2]);
                    rgbColor.B = Convert.ToByte(vrlSplittedColor[3]);
                }

                // Whether PassString is empty decides the tick, while the password box shows
                // SettingsPass; on save, only SettingsPass is written.
                if (!string.IsNullOrEmpty(vrpInfo.PassString))
                {
                    chkPass.IsChecked = true;
                    txtPass.Password = vrpInfo.SettingsPass;
                }
                else
                {
                    chkPass.IsChecked = false;
                    txtPass.Password = string.Empty;
                }

                cmbNotSyncDocsExitAction.SelectedIndex = vrpInfo.NotSyncDocsExitAction;
                chkOverwriteVisitTime.IsChecked = vrpInfo.OverwriteVisitTime;

                // A list with no more than the three fixed entries (counter, none, all) has
                // nothing to choose, so the combo is disabled. Otherwise each entry is marked used
                // on its first matching id. An empty stored array runs no inner loop and leaves
                // the mark unchanged.
                if (CustomerProfilingDictionary.Count > 3)
                {
                    foreach (ClE_DictionaryObject vrlProfile in CustomerProfilingDictionary)
                        if (vrpInfo.CustomersProfiling != null)
                        {
                            foreach (string vrlProf in vrpInfo.CustomersProfiling)
                            {
                                if (vrlProfile.ObjectId.ToString() == vrlProf)
                                {
                                    vrlProfile.IsUsed = true;
                                    break;
                                }
                                vrlProfile.IsUsed = false;
                            }
                        }
                        else
                            vrlProfile.IsUsed = false;
                }
                else
                    cmbCustomers.IsEnabled = false;

                chkPhoneAdd.IsChecked = vrpInfo.PhonesAdd;
                chkPhoneEdit.IsChecked = vrpInfo.PhonesEdit;

                // Fills the single-customer combo; an id above 0 marks the option as set.
                foreach (var vrlItem in SingleCustomers)
                    cmbSingleCustomer.Items.Add(new ComboBoxItem() { Uid = Convert.ToString(vrlItem.ObjectId), Content = vrlItem.PrimaryName });
                if (vrpInfo.SingleCustomerId > 0)
                {
                    chkSingleCustomer.IsChecked = true;
                    cmbSingleCustomer.SelectedValue = vrpInfo.SingleCustomerId;
                }

                chkCuEdit.IsChecked = vrpInfo.CustomerEdit;
                chkCuAttrEdit.IsChecked = vrpInfo.CustomerAttrEdit;
                chkOneTimeCu.IsChecked = vrpInfo.OneTimeCustomer;
                chkCuAdd.IsChecked = vrpInfo.CustomerAdd;
                chkCustomerPaymentEdit.IsChecked = vrpInfo.CustomerPaymentEdit;

                // Warehouse marks are always rebuilt, with no count check, using the same
                // first-match rule as the profiling lists.
                foreach (ClE_DictionaryObject vrlElement in WarehousesDictionary)
                    if (vrpInfo.Warehouses != null)
                    {
                        foreach (string vrlWarehouse in vrpInfo.Warehouses)
                        {
                            if (vrlElement.ObjectId.ToString() == vrlWarehouse)
                            {
                                vrlElement.IsUsed = true;
                                break;
                            }
                            vrlElement.IsUsed = false;
                        }
                    }
                    else
                        vrlElement.IsUsed = false;

                // Price levels follow the profiling rule: with no more than three entries the
                // combo is disabled and no marks are touched.
                if (PriceLevelsDictionary.Count > 3)
                {
                    foreach (ClE_DictionaryObject vrlPriceLevel in PriceLevelsDictionary)
                        if (vrpInfo.PriceLevels != null)
                        {
                            foreach (string vrlPriceLevelU in vrpInfo.PriceLevels)
                            {
                                if (vrlPriceLevel.ObjectId.ToString() == vrlPriceLevelU)
                                {
                                    vrlPriceLevel.IsUsed = true;
                                    break;
                                }
                                vrlPriceLevel.IsUsed = false;
                            }
                        }
                        else
                            vrlPriceLevel.IsUsed = false;
                }
                else
                    cmbPrices.IsEnabled = false;

                // Product profiles follow the same rule; the loop variable name is reused from the
                // price-level block.
                if (ProductProfilingDictionary.Count > 3)
                {
                    foreach (ClE_DictionaryObject vrlPriceLevel in ProductProfilingDictionary)
                        if (vrpInfo.ProductsProfiling != null)
                        {
                            foreach (string vrlProfile in vrpInfo.ProductsProfiling)
                            {
                                if (vrlPriceLevel.ObjectId.ToString() == vrlProfile)
                                {
                                    vrlPriceLevel.IsUsed = true;
                                    break;
                                }
                                vrlPriceLevel.IsUsed = false;
                            }
                        }
                        else
                            vrlPriceLevel.IsUsed = false;
                }
                else
                    cmbProducts.IsEnabled = false;

                // The offline-invoice warehouse combo skips the entries named "<żaden>",
                // "<wszystkie>" and "liczba", so it lists only real warehouses.
                foreach (ClE_DictionaryObject vrlWarehouse in WarehousesDictionary.Where(x => x.PrimaryName != "<żaden>" && x.PrimaryName != "<wszystkie>" && x.PrimaryName != "liczba"))
                    cmbWarehouses.Items.Add(new ComboBoxItem { Content = vrlWarehouse.PrimaryName, Uid = vrlWarehouse.ObjectId.ToString() });
                // A warehouse id above 0 both ticks offline invoices and selects that warehouse.
                if (vrpInfo.WarehouseID > 0)
                {
                    chkOfflineInvoices.IsChecked = true;

                    cmbWarehouses.SelectedValue = vrpInfo.WarehouseID;
                }

                // An empty stored discount shows as "0", matching what the save methods write when
                // discount changes are off.
                if (!string.IsNullOrEmpty(vrpInfo.MaxDiscount))
                    txtMaxDiscount.Text = vrpInfo.MaxDiscount;
                else
                    txtMaxDiscount.Text = "0";

                chkCashMethod.IsChecked = vrpInfo.CashMethod;
                chkMargin.IsChecked = vrpInfo.ShowMargin;
                chkPayDate.IsChecked = vrpInfo.CanChangePaymentDate;
                chkDiscountChange.IsChecked = vrpInfo.CanChangeDiscount;
                cmbPriceChange.SelectedValue = vrpInfo.CanChangePrice;
                chkSellingStrategy.IsChecked = vrpInfo.CanChangeSellingStrategy;
                cmbStrategy.SelectedValue = vrpInfo.DefaultSellingStrategy;
                chkBufferNumber.IsChecked = vrpInfo.SetNumberInBuffer;
                cmbOrderReservation.SelectedValue = vrpInfo.OrderReservation;
                chkOneTimeProduct.IsChecked = vrpInfo.OneTimeProduct;
                chkCalculationMethodChange.IsChecked = vrpInfo.CanChangeCalculationType;

                // Online price levels are stored as one comma-separated string. When it is empty,
                // the marks from a previous fill are left untouched.
                if (!string.IsNullOrEmpty(vrpInfo.OnlinePriceLevels))
                {
                    string[] vrlOnLineLevels = vrpInfo.OnlinePriceLevels.Split(',');

                    foreach (ClE_DictionaryObject vrlOnLine in OnLinePriceLevelsDictionary)
                        foreach (string vrlOnLineLevel in vrlOnLineLevels)
                            if (vrlOnLine.ObjectId.ToString() == vrlOnLineLevel)
                            {
                                vrlOnLine.IsUsed = true;
                                break;
                            }
                            else
                                vrlOnLine.IsUsed = false;
                }
                // Maps the stored number onto the three boxes; see the Settlements values for each
                // case.
                switch (vrpInfo.Settlements)
                {
                    case (int)Settlements.None:
                        chkSettlements.IsChecked = false;
                        chkKP.IsChecked = false;
                        chkKW.IsChecked = false;
                        break;
                    case (int)Settlements.CashOnly:
                        chkSettlements.IsChecked = true;
                        chkKP.IsChecked = false;
                        chkKW.IsChecked = false;
                        break;
                    case (int)Settlements.KP:
                        chkSettlements.IsChecked = true;
                        chkKP.IsChecked = true;
                        chkKW.IsChecked = false;
                        break;
                    case (int)Settlements.KW:
                        chkSettlements.IsChecked = true;
                        chkKP.IsChecked = false;
                        chkKW.IsChecked = true;
                        break;
                    case (int)Settlements.All:
                        chkSettlements.IsChecked = true;
                        chkKP.IsChecked = true;
                        chkKW.IsChecked = true;
                        break;
                }
                // Marks each stored register and copies it into AvailableCashRegistersDictionary
                // as a new object that carries only the id and name. Validate requires that list
                // to be non-empty, and a null AvailableCashReg would throw here.
                if ((bool)chkSettlements.IsChecked)
                {
                    foreach (string vrlValue in vrpInfo.AvailableCashReg)
                        foreach (ClE_DictionaryObject vrlCash in CashRegisters)
                            if (vrlCash.ObjectId.ToString() == vrlValue)
                            {
                                vrlCash.IsUsed = true;
                                AvailableCashRegistersDictionary.Add(new ClE_DictionaryObject()
                                {
                                    ObjectId = vrlCash.ObjectId,
                                    PrimaryName = vrlCash.PrimaryName
                                });
                                break;
                            }

                    // The default register is selected only after the available list has been
                    // built.
                    cmbDefaultCash.SelectedValue = vrpInfo.DefaultCashRegister;
                }

                // An offline register id above 0 ticks the offline-cash option; the save methods
                // write -1 when it is unticked.
                if (vrpInfo.OfflineCashReg > 0)
                {
                    chkOfflineCash.IsChecked = true;
                    cmbOfflineCash.SelectedValue = vrpInfo.OfflineCashReg;
                }
                chkCardPayment.IsChecked = vrpInfo.CardPayment;
                chkAutoSettl.IsChecked = vrpInfo.AutoSettlements;
                // Module ids are compared as integers. Only menu items already added by
                // FillLicences can be ticked, so a stored module without a matching licence is
                // silently dropped. A non-numeric entry throws and is reported by the catch.
                if (!string.IsNullOrEmpty(vrpInfo.ApplicationModules))
                {
                    string[] vrlModules = vrpInfo.ApplicationModules.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                    for (int i = 0; i < vrlModules.Length; i++)
                    {
                        string vrlModule = vrlModules[i];
                        UC_AppMenuElement vrlElement = lbxMenuItemss.Items.Cast<UC_AppMenuElement>().FirstOrDefault(x => (int)x.ItemType == Convert.ToInt32(vrlModule));
                        if (vrlElement != null)
                            vrlElement.Checked = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Cl_Common.DisplayError(ex);
            }
            finally
            {
                vrcFireEvents = true;
            }
        }

        /// <summary>
        /// Wypełnia pola formularza danymi.
        /// </summary>
        internal void FillForm()
        {
            // New-user fill: the combos are populated without any selection, and the fixed
            // attribute defaults are applied.
            try
            {
                cmbStrategy.SelectedValue = 0;

                foreach (ClE_DictionaryObject vrlDevice in DevicesDictionary)
                    cmbInMobUsDev.Items.Add(new ComboBoxItem { Uid = Convert.ToString(vrlDevice.ObjectId), Content = vrlDevice.PrimaryName });

                foreach (ClE_DictionaryObject vrlSubUser in SubiektUsersDictionary)
                    cmbSubUsers.Items.Add(new ComboBoxItem { Uid = Convert.ToString(vrlSubUser.ObjectId), Content = vrlSubUser.PrimaryName });

                foreach (ClE_DictionaryObject vrlWarehouse in WarehousesDictionary.Where(x => x.PrimaryName != "<żaden>" && x.PrimaryName != "<wszystkie>" && x.PrimaryName != "liczba"))
                    cmbWarehouses.Items.Add(new ComboBoxItem { Uid = Convert.ToString(vrlWarehouse.ObjectId), Content = vrlWarehouse.PrimaryName });

                foreach (var item in SingleCustomers)
                    cmbSingleCustomer.Items.Add(new ComboBoxItem() { Uid = Convert.ToString(item.ObjectId), Content = item.PrimaryName });

                // Same rule as FillForm(vrpInfo): three entries or fewer leave nothing selectable,
                // so the combo is disabled. Here the combo is also explicitly enabled otherwise.
                if (CustomerProfilingDictionary.Count <= 3) cmbCustomers.IsEnabled = false;
                else cmbCustomers.IsEnabled = true;

                if (ProductProfilingDictionary.Count <= 3) cmbProducts.IsEnabled = false;
                else cmbProducts.IsEnabled = true;

                if (PriceLevelsDictionary.Count <= 3) cmbPrices.IsEnabled = false;
                else cmbPrices.IsEnabled = true;

                // A null vrcDefaults or a missing key throws, and the catch below reports it;
                // values must parse as boolean or integer text.
                chkBuffer.IsChecked = Convert.ToBoolean(vrcDefaults["pa_Buffer"]);
                chkCubby.IsChecked = Convert.ToBoolean(vrcDefaults["pa_Cubby"]);
                cmbOrderReservation.SelectedValue = Convert.ToInt32(vrcDefaults["pa_OrderReservation"]);
                cmbMargin.SelectedValue = Convert.ToInt32(vrcDefaults["pa_Margin"]);
                chkAutoSettl.IsChecked = Convert.ToBoolean(vrcDefaults["pa_AutoSettlements"]);
            }
            catch (Exception ex)
            {
                Cl_Common.DisplayError(ex);
            }
        }

        /// <summary>
        /// Edycja informacji o urządzeniu.
        /// </summary>
        internal void EditDevice()
        {
            // Builds a fresh record from the controls; fields not assigned below keep whatever
            // ClE_DeviceUser defaults to. EditUser and SaveUser repeat this sequence almost line
            // for line, so changes must be made in all three.
            var vrlDevice = new ClE_DeviceUser();
            var vrlWarehouses = string.Empty;
            var vrlProductProfiling = string.Empty;
            var vrlCustomerProfiling = string.Empty;
            var vrlPriceLevels = string.Empty;
            var vrlOnlinePrices = string.Empty;
            // Writes the colour in the same "A,R,G,B" order that FillForm and the activation
            // handler parse.
            var vrlFormatString = string.Format("{0},{1},{2},{3}", rgbColor.SelectedColor.A, rgbColor.SelectedColor.R, rgbColor.SelectedColor.G, rgbColor.SelectedColor.B);

            // Joins the marked ids, skipping entries whose id is not above 0. Example: ids 3 and 7
            // give "3,7," and then "3,7" after the trailing comma is removed. With none marked, ""
            // is split into a one-element array holding an empty string.
            foreach (ClE_DictionaryObject vrlItem in WarehousesDictionary)
                if (vrlItem.IsUsed && vrlItem.ObjectId > 0)
                    vrlWarehouses += vrlItem.ObjectId + ",";

            if (!string.IsNullOrEmpty(vrlWarehouses))
                vrlWarehouses = vrlWarehouses.Remove(vrlWarehouses.Length - 1, 1);

            vrlDevice.Warehouses = vrlWarehouses.Split(',');

            // Profiling arrays are written only when their combo is enabled; a disabled combo
            // leaves the property unassigned.
            if (cmbCustomers.IsEnabled)
            {
                foreach (ClE_DictionaryObject vrlItem in CustomerProfilingDictionary)
                    if (vrlItem.IsUsed && vrlItem.ObjectId > 0)
                        vrlCustomerProfiling += vrlItem.ObjectId + ",";

                if (!string.IsNullOrEmpty(vrlCustomerProfiling))
                    vrlCustomerProfiling = vrlCustomerProfiling.Remove(vrlCustomerProfiling.Length - 1, 1);

                vrlDevice.CustomersProfiling = vrlCustomerProfiling.Split(',');
            }

            if (cmbProducts.IsEnabled)
            {
                foreach (ClE_DictionaryObject vrlItem in ProductProfilingDictionary)
                    if (vrlItem.IsUsed && vrlItem.ObjectId > 0)
                        vrlProductProfiling += vrlItem.ObjectId + ",";

                if (!string.IsNullOrEmpty(vrlProductProfiling))
                    vrlProductProfiling = vrlProductProfiling.Remove(vrlProductProfiling.Length - 1, 1);

                vrlDevice.ProductsProfiling = vrlProductProfiling.Split(',');
            }

            if (cmbPrices.IsEnabled)
            {
                foreach (ClE_DictionaryObject vrlItem in PriceLevelsDictionary)
                    if (vrlItem.IsUsed && vrlItem.ObjectId > 0)
                        vrlPriceLevels += vrlItem.ObjectId + ",";

                if (!string.IsNullOrEmpty(vrlPriceLevels))
                    vrlPriceLevels = vrlPriceLevels.Remove(vrlPriceLevels.Length - 1, 1);

                vrlDevice.PriceLevels = vrlPriceLevels.Split(',');
            }

            // A null SelectedValue converts to 0, so an unselected combo saves id 0.
            vrlDevice.SubiektUserId = Convert.ToInt32(cmbSubUsers.SelectedValue);
            // Device mode: the user comes from the combo and the device is the id this window was
            // opened with.
            vrlDevice.inMobUserId = Convert.ToInt32(cmbInMobUsDev.SelectedValue);
            vrlDevice.DeviceId = vrcCurrentId;
            vrlDevice.Buffer = (bool)chkBuffer.IsChecked;

            // Numbering in the buffer is forced off whenever the buffer itself is off.
            if (!vrlDevice.Buffer)
                vrlDevice.SetNumberInBuffer = false;
            else
                vrlDevice.SetNumberInBuffer = (bool)chkBufferNumber.IsChecked;

            // Example: KP ticked and KW unticked gives 6 | 0 | 4 = 6; both ticked gives 7; neither
            // gives 4.
            if ((bool)chkSettlements.IsChecked)
            {
                vrlDevice.Settlements = (short)(((bool)chkKP.IsChecked ? (int)Settlements.KP : (int)Settlements.None)
                                              | ((bool)chkKW.IsChecked ? (int)Settlements.KW : (int)Settlements.None)
                                              | (int)Settlements.CashOnly);
            }
            else
                vrlDevice.Settlements = (int)Settlements.None;

            vrlDevice.CashMethod = (bool)chkCashMethod.IsChecked;
            vrlDevice.CanChangeDiscount = (bool)chkDiscountChange.IsChecked;
            vrlDevice.CanChangePaymentDate = (bool)chkPayDate.IsChecked;
            vrlDevice.CanChangePrice = Convert.ToInt16(cmbPriceChange.SelectedValue);
            vrlDevice.CanChangeSellingStrategy = (bool)chkSellingStrategy.IsChecked;
            vrlDevice.CanSeeMargin = (bool)chkMargin.IsChecked;
            vrlDevice.Color = vrlFormatString;
            vrlDevice.Cubby = (bool)chkCubby.IsChecked;
            vrlDevice.PhonesAdd = (bool)chkPhoneAdd.IsChecked;
            vrlDevice.PhonesEdit = (bool)chkPhoneEdit.IsChecked;
            vrlDevice.CustomerPaymentEdit = (bool)chkCustomerPaymentEdit.IsChecked;
            vrlDevice.NotSyncDocsExitAction = Convert.ToInt16(cmbNotSyncDocsExitAction.SelectedIndex);
            vrlDevice.OverwriteVisitTime = (bool)chkOverwriteVisitTime.IsChecked;
            vrlDevice.DefaultSellingStrategy = Convert.ToInt16(cmbStrategy.SelectedValue);
            vrlDevice.DocumentExtension = txtPrefix.Text;
            // The discount text is stored as typed; Validate has already required it to parse as
            // an integer when this box is ticked.
            if ((bool)chkDiscountChange.IsChecked)
                vrlDevice.MaxDiscount = txtMaxDiscount.Text;
            else
                vrlDevice.MaxDiscount = "0";
            // Validate requires int parsing, so "12" reaches here and becomes 12m; "12.5" is
            // rejected earlier. If this runs without Validate, bad text throws out of the method.
            if (!string.IsNullOrEmpty(txtMarginValue.Text))
                vrlDevice.MarginValue = Convert.ToDecimal(txtMarginValue.Text);
            else
                vrlDevice.MarginValue = 0;
            vrlDevice.MarginType = Convert.ToInt32(cmbMargin.SelectedValue);
            if ((bool)chkPayedDocuments.IsChecked)
                vrlDevice.PayedDocuments = Convert.ToInt32(cmbDocuments.SelectedValue);
            else
                vrlDevice.PayedDocuments = 0;

            if ((bool)chkOfflineInvoices.IsChecked)
                vrlDevice.WarehouseID = Convert.ToInt32(cmbWarehouses.SelectedValue);
            else
                vrlDevice.WarehouseID = 0;

            // Registers are collected from the marks only when settlements are on, using the same
            // join-and-split rule as the warehouses.
            if ((bool)chkSettlements.IsChecked)
            {
                string vrlDevRegister = string.Empty;
                foreach (ClE_DictionaryObject vrlItem in CashRegisters)
                    if (vrlItem.IsUsed && vrlItem.ObjectId > 0)
                        vrlDevRegister += vrlItem.ObjectId + ",";

                if (!string.IsNullOrEmpty(vrlDevRegister))
                    vrlDevRegister = vrlDevRegister.Remove(vrlDevRegister.Length - 1, 1);

                vrlDevice.AvailableCashReg = vrlDevRegister.Split(',');
                vrlDevice.DefaultCashRegister = Convert.ToInt32(cmbDefaultCash.SelectedValue);
                vrlDevice.AutoSettlements = (bool)chkAutoSettl.IsChecked;
            }
            else
            {
                // With settlements off, -1 means no default register, and the register list
                // becomes a single empty string.
                vrlDevice.DefaultCashRegister = -1;
                vrlDevice.AvailableCashReg = string.Empty.Split(',');
                vrlDevice.AutoSettlements = false;
            }
            // -1 means no offline register, the value FillForm treats as off because it is not
            // above 0.
            if ((bool)chkOfflineCash.IsChecked)
                vrlDevice.OfflineCashReg = Convert.ToInt32(cmbOfflineCash.SelectedValue);
            else
                vrlDevice.OfflineCashReg = -1;

            // Deleting from the buffer is only kept when the buffer is on.
            if ((bool)chkBuffer.IsChecked)
                vrlDevice.CanDeleteFromBuffer = (bool)chkBufferDelete.IsChecked;
            else
                vrlDevice.CanDeleteFromBuffer = false;
            if ((bool)chkPass.IsChecked)
                vrlDevice.SettingsPass = txtPass.Password;
            else vrlDevice.SettingsPass = string.Empty;

            if ((bool)chkSingleCustomer.IsChecked)
                vrlDevice.SingleCustomerId = Convert.ToInt32(cmbSingleCustomer.SelectedValue);
            else vrlDevice.SingleCustomerId = 0;

            vrlDevice.CustomerAdd = (bool)chkCuAdd.IsChecked;
            vrlDevice.CustomerEdit = (bool)chkCuEdit.IsChecked;
            vrlDevice.CustomerAttrEdit = (bool)chkCuAttrEdit.IsChecked;
            vrlDevice.OneTimeCustomer = (bool)chkOneTimeCu.IsChecked;
            vrlDevice.OrderReservation = Convert.ToInt16(cmbOrderReservation.SelectedValue);
            vrlDevice.NotSyncDocAction = Convert.ToInt16(cmbNotSyncDocsAction.SelectedIndex);
            vrlDevice.CardPayment = (bool)chkCardPayment.IsChecked;
            vrlDevice.OneTimeProduct = (bool)chkOneTimeProduct.IsChecked;
            vrlDevice.CanChangeCalculationType = (bool)chkCalculationMethodChange.IsChecked;

            // Only boxes that are both ticked and enabled are written, so a box disabled by a
            // licence change is dropped even if it is still ticked. Example: ZK and MM give
            // "ZK,MM,"; IWc is appended without a comma.
            vrlDevice.Documents = string.Empty;
            if ((bool)chkOrder.IsChecked && chkOrder.IsEnabled)
                vrlDevice.Documents += "ZK,";
            if ((bool)chkInvoice.IsChecked && chkInvoice.IsEnabled)
                vrlDevice.Documents += "FS,";
            if ((bool)chkReicept.IsChecked && chkReicept.IsEnabled)
                vrlDevice.Documents += "PA,";
            if ((bool)chkNamedReicept.IsChecked && chkNamedReicept.IsEnabled)
                vrlDevice.Documents += "PAi,";
            if ((bool)chkOffer.IsChecked && chkOffer.IsEnabled)
                vrlDevice.Documents += "OS,";
            if ((bool)chkDelivNote.IsChecked && chkDelivNote.IsEnabled)
                vrlDevice.Documents += "WZ,";
            if ((bool)chkWZv.IsChecked && chkWZv.IsEnabled)
                vrlDevice.Documents += "WZv,";
            if ((bool)chkMM.IsChecked && chkMM.IsEnabled)
                vrlDevice.Documents += "MM,";
            if ((bool)chkPZ.IsChecked && chkPZ.IsEnabled)
                vrlDevice.Documents += "PZ,";
            if ((bool)chkPW.IsChecked && chkPW.IsEnabled)
                vrlDevice.Documents += "PW,";
            if ((bool)chkRW.IsChecked && chkRW.IsEnabled)
                vrlDevice.Documents += "RW,";
            if ((bool)chkIW.IsChecked && chkIW.IsEnabled)
                vrlDevice.Documents += "IWc";

            // Online price levels are saved as a plain comma-separated string, not as an array
            // like the other lists.
            foreach (ClE_DictionaryObject vrlLevel in OnLinePriceLevelsDictionary)
                if (vrlLevel.IsUsed && vrlLevel.ObjectId > 0)
                    vrlOnlinePrices += vrlLevel.ObjectId + ",";

            if (!string.IsNullOrEmpty(vrlOnlinePrices))
                vrlOnlinePrices = vrlOnlinePrices.Remove(vrlOnlinePrices.Length - 1, 1);

            vrlDevice.OnlinePriceLevels = vrlOnlinePrices;

            // Writes the integer values of the ticked menu items; for ItemType values 3 and 5 the
            // text becomes "3,5," and then "3,5".
            IEnumerable<UC_AppMenuElement> vrlApplicationMenuelements = lbxMenuItemss.Items.Cast<UC_AppMenuElement>().Where(x => x.Checked);
            vrlDevice.ApplicationModules = string.Empty;
            foreach (UC_AppMenuElement vrlElement in vrlApplicationMenuelements)
                vrlDevice.ApplicationModules += string.Format("{0},", (int)vrlElement.ItemType);
            vrlDevice.ApplicationModules = vrlDevice.ApplicationModules.TrimEnd(',');

            // The record is saved before the licences. SaveLicences catches its own errors, and
            // errors here are shown but not rethrown, so btnOK still shows its success message and
            // closes.
            try
            {
                ClM_DeviceUserItem.SaveDevice(vrlDevice);
                SaveLicences();
            }
            catch (Exception ex)
            {
                Cl_Common.DisplayError(ex);
            }
        }

        /// <summary>
        /// Edycja informacji o użytkowniku.
        /// </summary>
        internal void EditUser()
        {
            // User-edit variant of EditDevice: the ids are swapped, the user name is written and
            // SaveUser is called. Any change to the shared steps must be repeated in EditDevice
            // and SaveUser.
            var vrlDevice = new ClE_DeviceUser();
            var vrlWarehouses = string.Empty;
            var vrlProductProfiling = string.Empty;
            var vrlCustomerProfiling = string.Empty;
            var vrlPriceLevels = string.Empty;
            var vrlOnlinePrices = string.Empty;
            var vrlFormatString = string.Format("{0},{1},{2},{3}", rgbColor.SelectedColor.A, rgbColor.SelectedColor.R,
                                                rgbColor.SelectedColor.G, rgbColor.SelectedColor.B);

            foreach (ClE_DictionaryObject vrlItem in WarehousesDictionary)
                if (vrlItem.IsUsed && vrlItem.ObjectId > 0)
                    vrlWarehouses += vrlItem.ObjectId + ",";

            if (!string.IsNullOrEmpty(vrlWarehouses))
                vrlWarehouses = vrlWarehouses.Remove(vrlWarehouses.Length - 1, 1);

            vrlDevice.Warehouses = vrlWarehouses.Split(',');

            if (cmbCustomers.IsEnabled)
            {
                foreach (ClE_DictionaryObject vrlItem in CustomerProfilingDictionary)
                    if (vrlItem.IsUsed && vrlItem.ObjectId > 0)
                        vrlCustomerProfiling += vrlItem.ObjectId + ",";

                if (!string.IsNullOrEmpty(vrlCustomerProfiling))
                    vrlCustomerProfiling = vrlCustomerProfiling.Remove(vrlCustomerProfiling.Length - 1, 1);

                vrlDevice.CustomersProfiling = vrlCustomerProfiling.Split(',');
            }

            if (cmbProducts.IsEnabled)
            {
                foreach (ClE_DictionaryObject vrlItem in ProductProfilingDictionary)
                    if (vrlItem.IsUsed && vrlItem.ObjectId > 0)
                        vrlProductProfiling += vrlItem.ObjectId + ",";

                if (!string.IsNullOrEmpty(vrlProductProfiling))
                    vrlProductProfiling = vrlProductProfiling.Remove(vrlProductProfiling.Length - 1, 1);

                vrlDevice.ProductsProfiling = vrlProductProfiling.Split(',');
            }

            if (cmbPrices.IsEnabled)
            {
                foreach (ClE_DictionaryObject vrlItem in PriceLevelsDictionary)
                    if (vrlItem.IsUsed && vrlItem.ObjectId > 0)
                        vrlPriceLevels += vrlItem.ObjectId + ",";

                if (!string.IsNullOrEmpty(vrlPriceLevels))
                    vrlPriceLevels = vrlPriceLevels.Remove(vrlPriceLevels.Length - 1, 1);

                vrlDevice.PriceLevels = vrlPriceLevels.Split(',');
            }

            vrlDevice.SubiektUserId = Convert.ToInt32(cmbSubUsers.SelectedValue);
            // User mode: the user is the id the window was opened with, and the device comes from
            // the combo.
            vrlDevice.inMobUserId = vrcCurrentId;
            vrlDevice.DeviceId = Convert.ToInt32(cmbInMobUsDev.SelectedValue);
            vrlDevice.Buffer = (bool)chkBuffer.IsChecked;

            if (!vrlDevice.Buffer)
                vrlDevice.SetNumberInBuffer = false;
            else
                vrlDevice.SetNumberInBuffer = (bool)chkBufferNumber.IsChecked;

            if ((bool)chkSettlements.IsChecked)
            {
                vrlDevice.Settlements = (short)(((bool)chkKP.IsChecked ? (int)Settlements.KP : (int)Settlements.None)
                                              | ((bool)chkKW.IsChecked ? (int)Settlements.KW : (int)Settlements.None)
                                              | (int)Settlements.CashOnly);
            }
            else
                vrlDevice.Settlements = (int)Settlements.None;

            vrlDevice.CashMethod = (bool)chkCashMethod.IsChecked;
            vrlDevice.CanChangeDiscount = (bool)chkDiscountChange.IsChecked;
            vrlDevice.CanChangePaymentDate = (bool)chkPayDate.IsChecked;
            vrlDevice.CanChangePrice = Convert.ToInt16(cmbPriceChange.SelectedValue);
            vrlDevice.CanChangeSellingStrategy = (bool)chkSellingStrategy.IsChecked;
            vrlDevice.CanSeeMargin = (bool)chkMargin.IsChecked;
            vrlDevice.Color = vrlFormatString;
            vrlDevice.Cubby = (bool)chkCubby.IsChecked;
            vrlDevice.PhonesAdd = (bool)chkPhoneAdd.IsChecked;
            vrlDevice.PhonesEdit = (bool)chkPhoneEdit.IsChecked;
            vrlDevice.CustomerPaymentEdit = (bool)chkCustomerPaymentEdit.IsChecked;
            vrlDevice.NotSyncDocsExitAction = Convert.ToInt16(cmbNotSyncDocsExitAction.SelectedIndex);
            vrlDevice.OverwriteVisitTime = (bool)chkOverwriteVisitTime.IsChecked;
            vrlDevice.DefaultSellingStrategy = Convert.ToInt16(cmbStrategy.SelectedValue);
            vrlDevice.DocumentExtension = txtPrefix.Text;
            if ((bool)chkDiscountChange.IsChecked)
                vrlDevice.MaxDiscount = txtMaxDiscount.Text;
            else
                vrlDevice.MaxDiscount = "0";
            if (!string.IsNullOrEmpty(txtMarginValue.Text))
                vrlDevice.MarginValue = Convert.ToDecimal(txtMarginValue.Text);
            else
                vrlDevice.MarginValue = 0;
            vrlDevice.MarginType = Convert.ToInt32(cmbMargin.SelectedValue);
            if ((bool)chkPayedDocuments.IsChecked)
                vrlDevice.PayedDocuments = Convert.ToInt32(cmbDocuments.SelectedValue);
            else
                vrlDevice.PayedDocuments = 0;
            // The visible user-name box feeds the stored name; Validate has already required it to
            // be non-empty.
            vrlDevice.inMobUserName = txtUsername.Text;

            if ((bool)chkOfflineInvoices.IsChecked)
                vrlDevice.WarehouseID = Convert.ToInt32(cmbWarehouses.SelectedValue);
            else
                vrlDevice.WarehouseID = 0;

            if ((bool)chkSettlements.IsChecked)
            {
                string vrlDevRegister = string.Empty;
                foreach (ClE_DictionaryObject vrlItem in CashRegisters)
                    if (vrlItem.IsUsed && vrlItem.ObjectId > 0)
                        vrlDevRegister += vrlItem.ObjectId + ",";

                if (!string.IsNullOrEmpty(vrlDevRegister))
                    vrlDevRegister = vrlDevRegister.Remove(vrlDevRegister.Length - 1, 1);

                vrlDevice.AvailableCashReg = vrlDevRegister.Split(',');
                vrlDevice.DefaultCashRegister = Convert.ToInt32(cmbDefaultCash.SelectedValue);
                vrlDevice.AutoSettlements = (bool)chkAutoSettl.IsChecked;
            }
            else
            {
                vrlDevice.DefaultCashRegister = -1;
                vrlDevice.AvailableCashReg = string.Empty.Split(',');
                vrlDevice.AutoSettlements = false;
            }
            if ((bool)chkOfflineCash.IsChecked)
                vrlDevice.OfflineCashReg = Convert.ToInt32(cmbOfflineCash.SelectedValue);
            else
                vrlDevice.OfflineCashReg = -1;

            if ((bool)chkBuffer.IsChecked)
                vrlDevice.CanDeleteFromBuffer = (bool)chkBufferDelete.IsChecked;
            else
                vrlDevice.CanDeleteFromBuffer = false;
            if ((bool)chkPass.IsChecked)
                vrlDevice.SettingsPass = txtPass.Password;
            else vrlDevice.SettingsPass = string.Empty;

            if ((bool)chkSingleCustomer.IsChecked)
                vrlDevice.SingleCustomerId = Convert.ToInt32(cmbSingleCustomer.SelectedValue);
            else vrlDevice.SingleCustomerId = 0;

            vrlDevice.CustomerAdd = (bool)chkCuAdd.IsChecked;
            vrlDevice.CustomerEdit = (bool)chkCuEdit.IsChecked;
            vrlDevice.CustomerAttrEdit = (bool)chkCuAttrEdit.IsChecked;
            vrlDevice.OneTimeCustomer = (bool)chkOneTimeCu.IsChecked;
            vrlDevice.OrderReservation = Convert.ToInt16(cmbOrderReservation.SelectedValue);
            vrlDevice.NotSyncDocAction = Convert.ToInt16(cmbNotSyncDocsAction.SelectedIndex);
            vrlDevice.CardPayment = (bool)chkCardPayment.IsChecked;
            vrlDevice.OneTimeProduct = (bool)chkOneTimeProduct.IsChecked;
            vrlDevice.CanChangeCalculationType = (bool)chkCalculationMethodChange.IsChecked;

            vrlDevice.Documents = string.Empty;
            if ((bool)chkOrder.IsChecked && chkOrder.IsEnabled)
                vrlDevice.Documents += "ZK,";
            if ((bool)chkInvoice.IsChecked && chkInvoice.IsEnabled)
                vrlDevice.Documents += "FS,";
            if ((bool)chkReicept.IsChecked && chkReicept.IsEnabled)
                vrlDevice.Documents += "PA,";
            if ((bool)chkNamedReicept.IsChecked && chkNamedReicept.IsEnabled)
                vrlDevice.Documents += "PAi,";
            if ((bool)chkOffer.IsChecked && chkOffer.IsEnabled)
                vrlDevice.Documents += "OS,";
            if ((bool)chkDelivNote.IsChecked && chkDelivNote.IsEnabled)
                vrlDevice.Documents += "WZ,";
            if ((bool)chkWZv.IsChecked && chkWZv.IsEnabled)
                vrlDevice.Documents += "WZv,";
            if ((bool)chkMM.IsChecked && chkMM.IsEnabled)
                vrlDevice.Documents += "MM,";
            if ((bool)chkPZ.IsChecked && chkPZ.IsEnabled)
                vrlDevice.Documents += "PZ,";
            if ((bool)chkPW.IsChecked && chkPW.IsEnabled)
                vrlDevice.Documents += "PW,";
            if ((bool)chkRW.IsChecked && chkRW.IsEnabled)
                vrlDevice.Documents += "RW,";
            if ((bool)chkIW.IsChecked && chkIW.IsEnabled)
                vrlDevice.Documents += "IWc";

            foreach (ClE_DictionaryObject vrlLevel in OnLinePriceLevelsDictionary)
                if (vrlLevel.IsUsed && vrlLevel.ObjectId > 0)
                    vrlOnlinePrices += vrlLevel.ObjectId + ",";

            if (!string.IsNullOrEmpty(vrlOnlinePrices))
                vrlOnlinePrices = vrlOnlinePrices.Remove(vrlOnlinePrices.Length - 1, 1);

            vrlDevice.OnlinePriceLevels = vrlOnlinePrices;

            IEnumerable<UC_AppMenuElement> vrlApplicationMenuelements = lbxMenuItemss.Items.Cast<UC_AppMenuElement>().Where(x => x.Checked);
            vrlDevice.ApplicationModules = string.Empty;
            foreach (UC_AppMenuElement vrlElement in vrlApplicationMenuelements)
                vrlDevice.ApplicationModules += string.Format("{0},", (int)vrlElement.ItemType);
            vrlDevice.ApplicationModules = vrlDevice.ApplicationModules.TrimEnd(',');

            // Saves the edited user, then its licences; vrcUserId was set in the constructor from
            // the user id.
            try
            {
                ClM_DeviceUserItem.SaveUser(vrlDevice);
                SaveLicences();
            }
            catch (Exception ex)
            {
                Cl_Common.DisplayError(ex);
            }
        }

        /// <summary>
        /// Zapisywanie informacji o użytkowniku.
        /// </summary>
        internal void SaveUser()
        {
            // New-user variant: inMobUserId is never assigned because the id comes back from
            // SaveNewUser. The other fields follow EditUser.
            var vrlDevice = new ClE_DeviceUser();
            var vrlWarehouses = string.Empty;
            var vrlProductProfiling = string.Empty;
            var vrlCustomerProfiling = string.Empty;
            var vrlPriceLevels = string.Empty;
            var vrlOnlinePrices = string.Empty;
            var vrlFormatString = string.Format("{0},{1},{2},{3}", rgbColor.SelectedColor.A, rgbColor.SelectedColor.R,
                                                rgbColor.SelectedColor.G, rgbColor.SelectedColor.B);

            foreach (ClE_DictionaryObject vrlItem in WarehousesDictionary)
                if (vrlItem.IsUsed && vrlItem.ObjectId > 0)
                    vrlWarehouses += vrlItem.ObjectId + ",";

            if (!string.IsNullOrEmpty(vrlWarehouses))
                vrlWarehouses = vrlWarehouses.Remove(vrlWarehouses.Length - 1, 1);

            vrlDevice.Warehouses = vrlWarehouses.Split(',');

            if (cmbCustomers.IsEnabled)
            {
                foreach (ClE_DictionaryObject vrlItem in CustomerProfilingDictionary)
                    if (vrlItem.IsUsed && vrlItem.ObjectId > 0)
                        vrlCustomerProfiling += vrlItem.ObjectId + ",";

                if (!string.IsNullOrEmpty(vrlCustomerProfiling))
                    vrlCustomerProfiling = vrlCustomerProfiling.Remove(vrlCustomerProfiling.Length - 1, 1);

                vrlDevice.CustomersProfiling = vrlCustomerProfiling.Split(',');
            }

            if (cmbProducts.IsEnabled)
            {
                foreach (ClE_DictionaryObject vrlItem in ProductProfilingDictionary)
                    if (vrlItem.IsUsed && vrlItem.ObjectId > 0)
                        vrlProductProfiling += vrlItem.ObjectId + ",";

                if (!string.IsNullOrEmpty(vrlProductProfiling))
                    vrlProductProfiling = vrlProductProfiling.Remove(vrlProductProfiling.Length - 1, 1);

                vrlDevice.ProductsProfiling = vrlProductProfiling.Split(',');
            }

            if (cmbPrices.IsEnabled)
            {
                foreach (ClE_DictionaryObject vrlItem in PriceLevelsDictionary)
                    if (vrlItem.IsUsed && vrlItem.ObjectId > 0)
                        vrlPriceLevels += vrlItem.ObjectId + ",";

                if (!string.IsNullOrEmpty(vrlPriceLevels))
                    vrlPriceLevels = vrlPriceLevels.Remove(vrlPriceLevels.Length - 1, 1);

                vrlDevice.PriceLevels = vrlPriceLevels.Split(',');
            }

            vrlDevice.SubiektUserId = Convert.ToInt32(cmbSubUsers.SelectedValue);
            // The device chosen in the combo; 0 when nothing is selected.
            vrlDevice.DeviceId = Convert.ToInt32(cmbInMobUsDev.SelectedValue);
            vrlDevice.Buffer = (bool)chkBuffer.IsChecked;

            if (!vrlDevice.Buffer)
                vrlDevice.SetNumberInBuffer = false;
            else
                vrlDevice.SetNumberInBuffer = (bool)chkBufferNumber.IsChecked;

            if ((bool)chkSettlements.IsChecked)
            {
                vrlDevice.Settlements = (short)(((bool)chkKP.IsChecked ? (int)Settlements.KP : (int)Settlements.None)
                                              | ((bool)chkKW.IsChecked ? (int)Settlements.KW : (int)Settlements.None)
                                              | (int)Settlements.CashOnly);
            }
            else
                vrlDevice.Settlements = (int)Settlements.None;

            vrlDevice.CashMethod = (bool)chkCashMethod.IsChecked;
            vrlDevice.CanChangeDiscount = (bool)chkDiscountChange.IsChecked;
            vrlDevice.CanChangePaymentDate = (bool)chkPayDate.IsChecked;
            vrlDevice.CanChangePrice = Convert.ToInt16(cmbPriceChange.SelectedValue);
            vrlDevice.CanChangeSellingStrategy = (bool)chkSellingStrategy.IsChecked;
            vrlDevice.CanSeeMargin = (bool)chkMargin.IsChecked;
            vrlDevice.Color = vrlFormatString;
            vrlDevice.Cubby = (bool)chkCubby.IsChecked;
            vrlDevice.PhonesAdd = (bool)chkPhoneAdd.IsChecked;
            vrlDevice.PhonesEdit = (bool)chkPhoneEdit.IsChecked;
            vrlDevice.CustomerPaymentEdit = (bool)chkCustomerPaymentEdit.IsChecked;
            vrlDevice.NotSyncDocsExitAction = Convert.ToInt16(cmbNotSyncDocsExitAction.SelectedIndex);
            vrlDevice.OverwriteVisitTime = (bool)chkOverwriteVisitTime.IsChecked;
            vrlDevice.DefaultSellingStrategy = Convert.ToInt16(cmbStrategy.SelectedValue);
            vrlDevice.DocumentExtension = txtPrefix.Text;
            if ((bool)chkDiscountChange.IsChecked)
                vrlDevice.MaxDiscount = txtMaxDiscount.Text;
            else
                vrlDevice.MaxDiscount = "0";
            if (!string.IsNullOrEmpty(txtMarginValue.Text))
                vrlDevice.MarginValue = Convert.ToDecimal(txtMarginValue.Text);
            else
                vrlDevice.MarginValue = 0;
            vrlDevice.MarginType = Convert.ToInt32(cmbMargin.SelectedValue);
            if ((bool)chkPayedDocuments.IsChecked)
                vrlDevice.PayedDocuments = Convert.ToInt32(cmbDocuments.SelectedValue);
            else
                vrlDevice.PayedDocuments = 0;
            // The name typed into the visible user-name box.
            vrlDevice.inMobUserName = txtUsername.Text;

            if ((bool)chkOfflineInvoices.IsChecked)
                vrlDevice.WarehouseID = Convert.ToInt32(cmbWarehouses.SelectedValue);
            else
                vrlDevice.WarehouseID = 0;

            if ((bool)chkSettlements.IsChecked)
            {
                string vrlDevRegister = string.Empty;
                foreach (ClE_DictionaryObject vrlItem in CashRegisters)
                    if (vrlItem.IsUsed && vrlItem.ObjectId > 0)
                        vrlDevRegister += vrlItem.ObjectId + ",";

                if (!string.IsNullOrEmpty(vrlDevRegister))
                    vrlDevRegister = vrlDevRegister.Remove(vrlDevRegister.Length - 1, 1);

                vrlDevice.AvailableCashReg = vrlDevRegister.Split(',');
                vrlDevice.DefaultCashRegister = Convert.ToInt32(cmbDefaultCash.SelectedValue);
                vrlDevice.AutoSettlements = (bool)chkAutoSettl.IsChecked;
            }
            else
            {
                vrlDevice.DefaultCashRegister = -1;
                vrlDevice.AvailableCashReg = string.Empty.Split(',');
                vrlDevice.AutoSettlements = false;
            }
            if ((bool)chkOfflineCash.IsChecked)
                vrlDevice.OfflineCashReg = Convert.ToInt32(cmbOfflineCash.SelectedValue);
            else
                vrlDevice.OfflineCashReg = -1;

            if ((bool)chkBuffer.IsChecked)
                vrlDevice.CanDeleteFromBuffer = (bool)chkBufferDelete.IsChecked;
            else
                vrlDevice.CanDeleteFromBuffer = false;
            if ((bool)chkPass.IsChecked)
                vrlDevice.SettingsPass = txtPass.Password;
            else vrlDevice.SettingsPass = string.Empty;

            if ((bool)chkSingleCustomer.IsChecked)
                vrlDevice.SingleCustomerId = Convert.ToInt32(cmbSingleCustomer.SelectedValue);
            else vrlDevice.SingleCustomerId = 0;

            vrlDevice.CustomerAdd = (bool)chkCuAdd.IsChecked;
            vrlDevice.CustomerEdit = (bool)chkCuEdit.IsChecked;
            vrlDevice.CustomerAttrEdit = (bool)chkCuAttrEdit.IsChecked;
            vrlDevice.OneTimeCustomer = (bool)chkOneTimeCu.IsChecked;
            vrlDevice.OrderReservation = Convert.ToInt16(cmbOrderReservation.SelectedValue);
            vrlDevice.NotSyncDocAction = Convert.ToInt16(cmbNotSyncDocsAction.SelectedIndex);
            vrlDevice.CardPayment = (bool)chkCardPayment.IsChecked;
            vrlDevice.OneTimeProduct = (bool)chkOneTimeProduct.IsChecked;
            vrlDevice.CanChangeCalculationType = (bool)chkCalculationMethodChange.IsChecked;

            vrlDevice.Documents = string.Empty;
            if ((bool)chkOrder.IsChecked && chkOrder.IsEnabled)
                vrlDevice.Documents += "ZK,";
            if ((bool)chkInvoice.IsChecked && chkInvoice.IsEnabled)
                vrlDevice.Documents += "FS,";
            if ((bool)chkReicept.IsChecked && chkReicept.IsEnabled)
                vrlDevice.Documents += "PA,";
            if ((bool)chkNamedReicept.IsChecked && chkNamedReicept.IsEnabled)
                vrlDevice.Documents += "PAi,";
            if ((bool)chkOffer.IsChecked && chkOffer.IsEnabled)
                vrlDevice.Documents += "OS,";
            if ((bool)chkDelivNote.IsChecked && chkDelivNote.IsEnabled)
                vrlDevice.Documents += "WZ,";
            if ((bool)chkWZv.IsChecked && chkWZv.IsEnabled)
                vrlDevice.Documents += "WZv,";
            if ((bool)chkMM.IsChecked && chkMM.IsEnabled)
                vrlDevice.Documents += "MM,";
            if ((bool)chkPZ.IsChecked && chkPZ.IsEnabled)
                vrlDevice.Documents += "PZ,";
            if ((bool)chkPW.IsChecked && chkPW.IsEnabled)
                vrlDevice.Documents += "PW,";
            if ((bool)chkRW.IsChecked && chkRW.IsEnabled)
                vrlDevice.Documents += "RW,";
            if ((bool)chkIW.IsChecked && chkIW.IsEnabled)
                vrlDevice.Documents += "IWc";

            foreach (ClE_DictionaryObject vrlLevel in OnLinePriceLevelsDictionary)
                if (vrlLevel.IsUsed && vrlLevel.ObjectId > 0)
                    vrlOnlinePrices += vrlLevel.ObjectId + ",";

            if (!string.IsNullOrEmpty(vrlOnlinePrices))
                vrlOnlinePrices = vrlOnlinePrices.Remove(vrlOnlinePrices.Length - 1, 1);

            vrlDevice.OnlinePriceLevels = vrlOnlinePrices;

            IEnumerable<UC_AppMenuElement> vrlApplicationMenuelements = lbxMenuItemss.Items.Cast<UC_AppMenuElement>().Where(x => x.Checked);
            vrlDevice.ApplicationModules = string.Empty;
            foreach (UC_AppMenuElement vrlElement in vrlApplicationMenuelements)
                vrlDevice.ApplicationModules += string.Format("{0},", (int)vrlElement.ItemType);
            vrlDevice.ApplicationModules = vrlDevice.ApplicationModules.TrimEnd(',');

            try
            {
                // The new id must be stored in vrcUserId before SaveLicences, which writes it as
                // us_id on every licence row.
                vrcUserId = ClM_DeviceUserItem.SaveNewUser(vrlDevice);
                SaveLicences();
            }
            catch (Exception ex)
            {
                Cl_Common.DisplayError(ex);
            }
        }

        /// <summary>
        /// Zapisuje informajce o licencjach powiązanych z użytkownikiem.
        /// </summary>
        internal void SaveLicences()
        {
            // Errors are shown but not rethrown, so the calling save method carries on as if the
            // licences were stored.
            try
            {
                // Each changed licence row becomes a Hashtable with keys us_id, mce_id, mce_me_id
                // and status, collected for a single call.
                var vrcResults = new ArrayList();

                // Rules per row: ticked with status -1 is sent as -1; ticked with status 0 or 1 is
                // sent as 1; unticked with status 1 is sent as -1. An unticked row with status 0
                // or -1 is not sent.
                foreach (UC_DeviceUserLicences vrlItem in lbxLicElems.Items)
                    if (vrlItem.Checked && vrlItem.Status == -1)
                    {
                        var vrlUserHash = new Hashtable
                        {
                            {"us_id", vrcUserId},
                            {"mce_id", vrlItem.Id},
                            {"mce_me_id", vrlItem.LicenceType},
                            {"status", -1}
                        };
                        vrcResults.Add(vrlUserHash);
                    }
                    else if (vrlItem.Checked && (vrlItem.Status == 0 || vrlItem.Status == 1))
                    {
                        var vrlUserHash = new Hashtable
                        {
                            {"us_id", vrcUserId},
                            {"mce_id", vrlItem.Id},
                            {"mce_me_id", vrlItem.LicenceType},
                            {"status", 1}
                        };
                        vrcResults.Add(vrlUserHash);
                    }
                    else if (!vrlItem.Checked && vrlItem.Status == 1)
                    {
                        var vrlUserHash = new Hashtable
                        {
                            {"us_id", vrcUserId},
                            {"mce_id", vrlItem.Id},
                            {"mce_me_id", vrlItem.LicenceType},
                            {"status", -1}
                        };
                        vrcResults.Add(vrlUserHash);
                    }

                // Called even with an empty list, together with the user id.
                ClM_Licences.SaveUserLicences(vrcResults, vrcUserId);
            }
            catch (Exception ex)
            {
                Cl_Common.DisplayError(ex);
            }
        }

        /// <summary>
        /// Metoda weryfikująca czy przynajmniej jedna z licencji została przypisana użytkownikowi.
        /// </summary>
        /// <returns></returns>
        internal bool CheckIfAnyLicenceApplied()
        {
            // Reads each row's inner checkbox directly and ignores disabled ones. Without at least
            // one ticked, enabled licence the result is false regardless of the document boxes.
            if (lbxLicElems.Items.Cast<UC_DeviceUserLicences>().Any(x => x.chkStatus.IsChecked.Value && x.chkStatus.IsEnabled))
            {
                // With a licence ticked, any ticked document box is enough, whether or not that
                // box is enabled.
                if (chkOrder.IsChecked.Value || chkInvoice.IsChecked.Value || chkReicept.IsChecked.Value ||
                    chkNamedReicept.IsChecked.Value || chkDelivNote.IsChecked.Value || chkOffer.IsChecked.Value ||
                    chkMM.IsChecked.Value || chkPZ.IsChecked.Value || chkPW.IsChecked.Value || chkRW.IsChecked.Value ||
                    chkIW.IsChecked.Value || chkWZv.IsChecked.Value)
                    return true;

                // A ticked, enabled type 11 licence also counts on its own, even with no document
                // box ticked.
                if (lbxLicElems.Items.Cast<UC_DeviceUserLicences>().Any(x => x.chkStatus.IsChecked.Value && x.chkStatus.IsEnabled && x.LicenceType == 11))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Metoda sprawdzająca poprawnoś wprowadzonych danych w widoku przed ich przekazaniem do dalszej obróbki.
        /// </summary>
        /// <returns>True-poprawne, False-niepoprawne.</returns>
        internal bool Validate()
        {
            // All checks below run and each failing one marks its field and tab, so the user sees
            // every problem at once; only the licence question returns early.
            bool result = true;

            // When no licence is applied, a yes/no dialog asks whether to go on. Declining marks
            // tab 5 and returns false before the other markers are reset.
            if (!CheckIfAnyLicenceApplied())
            {
                var vrlDialog = new W_Dialog(E_DialogType.Question, "Użytkownikowi nie przypisano żadnej licencji/typu dokumentu." + Environment.NewLine + "Czy chcesz kontynuować?", "Brak licencji");
                bool? vrlResult = vrlDialog.ShowDialog();
                if (!vrlResult.Value)
                {
                    imgTab5Error.Visibility = Visibility.Visible;
                    return false;
                }
            }

            // Clears every tab marker before the field checks set them again.
            imgTab1Error.Visibility = Visibility.Hidden;
            imgTab2Error.Visibility = Visibility.Hidden;
            imgTab3Error.Visibility = Visibility.Hidden;
            imgTab4Error.Visibility = Visibility.Hidden;
            imgTab5Error.Visibility = Visibility.Hidden;

            // A ticked password option needs a non-empty password.
            if (chkPass.IsChecked.Value)
            {
                if (string.IsNullOrEmpty(txtPass.Password))
                {
                    imgPassErr.Visibility = Visibility.Visible;
                    imgTab1Error.Visibility = Visibility.Visible;
                    result = false;
                }
                else
                    imgPassErr.Visibility = Visibility.Hidden;
            }
            else
                imgPassErr.Visibility = Visibility.Hidden;

            // The user name is required only when its box is visible, which is modes 2 and 3.
            if (txtUsername.Visibility == Visibility.Visible && string.IsNullOrEmpty(txtUsername.Text))
            {
                result = false;
                imgUsernameErr.Visibility = Visibility.Visible;
                imgTab1Error.Visibility = Visibility.Visible;
            }
            else
                imgUsernameErr.Visibility = Visibility.Hidden;

            // A Subiekt user must be selected in every mode.
            if (cmbSubUsers.SelectedIndex == -1)
            {
                result = false;
                imgSubUsersErr.Visibility = Visibility.Visible;
                imgTab1Error.Visibility = Visibility.Visible;
            }
            else
                imgSubUsersErr.Visibility = Visibility.Hidden;

            // The document prefix is required in every mode.
            if (string.IsNullOrEmpty(txtPrefix.Text))
            {
                result = false;
                imgPrefixErr.Visibility = Visibility.Visible;
                imgTab1Error.Visibility = Visibility.Visible;
            }
            else
                imgPrefixErr.Visibility = Visibility.Hidden;

            // The offline-invoice option needs a warehouse chosen from the filtered warehouse
            // combo.
            if ((bool)chkOfflineInvoices.IsChecked && cmbWarehouses.SelectedIndex == -1)
            {
                result = false;
                imgWarehousesErr.Visibility = Visibility.Visible;
                imgTab3Error.Visibility = Visibility.Visible;
            }
            else
                imgWarehousesErr.Visibility = Visibility.Hidden;

            // The paid-documents option needs a document selection.
            if ((bool)chkPayedDocuments.IsChecked && cmbDocuments.SelectedIndex == -1)
            {
                result = false;
                imgDocumentsErr.Visibility = Visibility.Visible;
                imgTab1Error.Visibility = Visibility.Visible;
            }
            else
                imgDocumentsErr.Visibility = Visibility.Hidden;

            // With settlements on, at least one register must be marked and the default register
            // value must be above 0.
            if ((bool)chkSettlements.IsChecked)
            {
                if (AvailableCashRegistersDictionary.Count <= 0)
                {
                    result = false;
                    imgAvailableCashErr.Visibility = Visibility.Visible;
                    imgTab4Error.Visibility = Visibility.Visible;
                }
                else
                    imgAvailableCashErr.Visibility = Visibility.Hidden;

                if (Convert.ToInt32(cmbDefaultCash.SelectedValue) <= 0)
                {
                    result = false;
                    imgDefaultCashErr.Visibility = Visibility.Visible;
                    imgTab4Error.Visibility = Visibility.Visible;
                }
                else
                    imgDefaultCashErr.Visibility = Visibility.Hidden;
            }

            // A ticked offline-cash option needs a register value above 0.
            if ((bool)chkOfflineCash.IsChecked && Convert.ToInt32(cmbOfflineCash.SelectedValue) <= 0)
            {
                result = false;
                imgOfflineCashErr.Visibility = Visibility.Visible;
                imgTab4Error.Visibility = Visibility.Visible;
            }
            else
                imgOfflineCashErr.Visibility = Visibility.Hidden;

            int vrlTempValue;
            // The discount must parse as an integer only when discount changes are on: "10"
            // passes, "10.5" and "" fail.
            if ((bool)chkDiscountChange.IsChecked && !int.TryParse(txtMaxDiscount.Text, out vrlTempValue))
            {
                result = false;
                imgMaxDiscountErr.Visibility = Visibility.Visible;
                imgTab3Error.Visibility = Visibility.Visible;
            }
            else
                imgMaxDiscountErr.Visibility = Visibility.Hidden;

            // The margin is always checked as an integer, so an empty box fails here even though
            // the save methods accept empty as 0.
            if (!int.TryParse(txtMarginValue.Text, out vrlTempValue))
            {
                result = false;
                imgMarginValueErr.Visibility = Visibility.Visible;
                imgTab3Error.Visibility = Visibility.Visible;
            }
            else
                imgMarginValueErr.Visibility = Visibility.Hidden;

            // An unselected device or user shows the markers but does not set the result to false.
            if (cmbInMobUsDev.SelectedIndex == -1)
            {
                imgInMobUsDevErr.Visibility = Visibility.Visible;
                imgTab1Error.Visibility = Visibility.Visible;
            }
            else
                imgInMobUsDevErr.Visibility = Visibility.Hidden;

            // An enabled customer-profile combo needs at least one marked entry whose id is above
            // 0.
            if (cmbCustomers.IsEnabled)
            {
                bool vrlCustomerLookUp = false;

                foreach (ClE_DictionaryObject vrlItem in CustomerProfilingDictionary)
                    if (vrlItem.IsUsed && vrlItem.ObjectId > 0)
                        vrlCustomerLookUp = true;

                if (vrlCustomerLookUp)
                    imgCustomersErr.Visibility = Visibility.Hidden;
                else
                {
                    result = false;
                    imgCustomersErr.Visibility = Visibility.Visible;
                    imgTab2Error.Visibility = Visibility.Visible;
                }
            }
            else
                imgCustomersErr.Visibility = Visibility.Hidden;

            // cmbWarehouse is the multi-select warehouse list, separate from cmbWarehouses used
            // for offline invoices; when enabled, at least one real warehouse must be marked.
            if (cmbWarehouse.IsEnabled)
            {
                bool vrlWarehousesLookUp = false;

                foreach (ClE_DictionaryObject vrlItem in WarehousesDictionary)
                    if (vrlItem.IsUsed && vrlItem.ObjectId > 0)
                        vrlWarehousesLookUp = true;

                if (vrlWarehousesLookUp)
                    imgWarehouseErr.Visibility = Visibility.Hidden;
                else
                {
                    result = false;
                    imgWarehouseErr.Visibility = Visibility.Visible;
                    imgTab3Error.Visibility = Visibility.Visible;
                }
            }
            else
                imgCustomersErr.Visibility = Visibility.Hidden;

            // An enabled product-profile combo needs at least one marked entry whose id is above
            // 0.
            if (cmbProducts.IsEnabled)
            {
                bool vrlProductsLookUp = false;

                foreach (ClE_DictionaryObject vrlItem in ProductProfilingDictionary)
                    if (vrlItem.IsUsed && vrlItem.ObjectId > 0)
                        vrlProductsLookUp = true;

                if (vrlProductsLookUp)
                    imgProductsErr.Visibility = Visibility.Hidden;
                else
                {
                    result = false;
                    imgProductsErr.Visibility = Visibility.Visible;
                    imgTab3Error.Visibility = Visibility.Visible;
                }
            }
            else
                imgProductsErr.Visibility = Visibility.Hidden;

            // An enabled price-level combo needs at least one marked entry whose id is above 0.
            if (cmbPrices.IsEnabled)
            {
                bool vrlPricesLookUp = false;

                foreach (ClE_DictionaryObject vrlItem in PriceLevelsDictionary)
                    if (vrlItem.IsUsed && vrlItem.ObjectId > 0)
                        vrlPricesLookUp = true;

                if (vrlPricesLookUp)
                    imgPricesErr.Visibility = Visibility.Hidden;
                else
                {
                    result = false;
                    imgPricesErr.Visibility = Visibility.Visible;
                    imgTab3Error.Visibility = Visibility.Visible;
                }
            }
            else
                imgPricesErr.Visibility = Visibility.Hidden;

            // The single-customer option needs a chosen customer.
            if (chkSingleCustomer.IsChecked.Value && cmbSingleCustomer.SelectedIndex == -1)
            {
                imgSingleCustomerErr.Visibility = Visibility.Visible;
                imgTab2Error.Visibility = Visibility.Visible;
                result = false;
            }
            else
                imgSingleCustomerErr.Visibility = Visibility.Hidden;

            return result;
        }

        #endregion

        #region Events

        /// <summary>
        /// Event wywoływany przy zmianie zaznaczenia w ComboBox-ie.
        /// </summary>
        /// <param name="sender">Kontrolka wywołująca event.</param>
        /// <param name="e">Argumenty przekazane w evencie.</param>
        private void cmbNotSyncDocsAction_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Guarded by vrcFireEvents so that values set by FillForm and FillLicences do not
            // trigger the confirmation.
            if (vrcFireEvents)
            {
                // Index 0 needs no confirmation; any higher index asks first.
                if (cmbNotSyncDocsAction.SelectedIndex > 0)
                {
                    var vrlResult = new W_Dialog(E_DialogType.Alert, "Opcja jest potencjalnie niebezpieczna przy nieostrożnym korzystaniu." + Environment.NewLine + "Czy na pewno chcesz ją aktywować?", "Wymagane potwierdzenie");
                    vrlResult.ShowDialog();
                    // Declining resets the combo to index 0. That raises this handler again, but
                    // index 0 does nothing.
                    if (!vrlResult.DialogResult.Value)
                        cmbNotSyncDocsAction.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// Event wywoływny przy kliknięciu na CheckBox-a.
        /// </summary>
        /// <param name="sender">Kontrolka wywołująca event.</param>
        /// <param name="e">Argumenty przekazane w evencie.</param>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // One click handler serves the checkboxes inside all the multi-select combos. It
            // identifies the list by the DicType of the parent ComboBoxItem's content; a checkbox
            // outside such an item throws, since nothing here catches.
            if ((Cl_Common.FindParent<ComboBoxItem>((CheckBox)sender).Content as ClE_DictionaryObject).DicType == "Cash")
            {
                // The registers list is rebuilt from the marks on every click so that Validate and
                // the default-register choice see the current set.
                AvailableCashRegistersDictionary.Clear();
                foreach (ClE_DictionaryObject vrlItem in CashRegisters)
                    if (vrlItem.IsUsed && vrlItem.ObjectId > 0)
                        AvailableCashRegistersDictionary.Add(new ClE_DictionaryObject()
                        {
                            ObjectId = vrlItem.ObjectId,
                            PrimaryName = vrlItem.PrimaryName
                        });

                // Counter text: the first three fixed entries are not counted. Example: 10
                // registers with 4 real ones marked show "Wybrano 4 z 7".
                int vrlMax = 0;
                vrlMax = CashRegisters.Count - 3;
                int vrlSelected = CashRegisters.Count(x => x.IsUsed && x.ObjectId > 0);
                (cmbAvailableCash.Items[0] as ClE_DictionaryObject).PrimaryName = string.Format("Wybrano {0} z {1}", vrlSelected, vrlMax);
            }
            // Customer profiles use the same counter rule: total entries minus three, marked
            // entries with an id above 0.
            if ((Cl_Common.FindParent<ComboBoxItem>((CheckBox)sender).Content as ClE_DictionaryObject).DicType == "Customer")
            {
                int vrlMax = 0;
                vrlMax = CustomerProfilingDictionary.Count - 3;
                int vrlSelected = CustomerProfilingDictionary.Count(x => x.IsUsed && x.ObjectId > 0);
                (cmbCustomers.Items[0] as ClE_DictionaryObject).PrimaryName = string.Format("Wybrano {0} z {1}", vrlSelected, vrlMax);
            }
            // The multi-select warehouse list updates its counter the same way.
            if ((Cl_Common.FindParent<ComboBoxItem>((CheckBox)sender).Content as ClE_DictionaryObject).DicType == "Warehouse")
            {
                int vrlMax = 0;
                vrlMax = WarehousesDictionary.Count - 3;
                int vrlSelected = WarehousesDictionary.Count(x => x.IsUsed && x.ObjectId > 0);
                (cmbWarehouse.Items[0] as ClE_DictionaryObject).PrimaryName = string.Format("Wybrano {0} z {1}", vrlSelected, vrlMax);
            }
            // The product-profile counter follows the same rule.
            if ((Cl_Common.FindParent<ComboBoxItem>((CheckBox)sender).Content as ClE_DictionaryObject).DicType == "Product")
            {
                int vrlMax = 0;
                vrlMax = ProductProfilingDictionary.Count - 3;
                int vrlSelected = ProductProfilingDictionary.Count(x => x.IsUsed && x.ObjectId > 0);
                (cmbProducts.Items[0] as ClE_DictionaryObject).PrimaryName = string.Format("Wybrano {0} z {1}", vrlSelected, vrlMax);
            }
            // The price-level counter follows the same rule.
            if ((Cl_Common.FindParent<ComboBoxItem>((CheckBox)sender).Content as ClE_DictionaryObject).DicType == "Price")
            {
                int vrlMax = 0;
                vrlMax = PriceLevelsDictionary.Count - 3;
                int vrlSelected = PriceLevelsDictionary.Count(x => x.IsUsed && x.ObjectId > 0);
                (cmbPrices.Items[0] as ClE_DictionaryObject).PrimaryName = string.Format("Wybrano {0} z {1}", vrlSelected, vrlMax);
            }
            // The online price-level counter follows the same rule.
            if ((Cl_Common.FindParent<ComboBoxItem>((CheckBox)sender).Content as ClE_DictionaryObject).DicType == "OnlinePrice")
            {
                int vrlMax = 0;
                vrlMax = OnLinePriceLevelsDictionary.Count - 3;
                int vrlSelected = OnLinePriceLevelsDictionary.Count(x => x.IsUsed && x.ObjectId > 0);
                (cmbOnlinePrices.Items[0] as ClE_DictionaryObject).PrimaryName = string.Format("Wybrano {0} z {1}", vrlSelected, vrlMax);
            }
        }

        /// <summary>
        /// Event wywoływny przy kliknięciu na CheckBox-a.
        /// </summary>
        /// <param name="sender">Kontrolka wywołująca event.</param>
        /// <param name="e">Argumenty przekazane w evencie.</param>
        private void chkBufferNumber_Click(object sender, RoutedEventArgs e)
        {
            // Ticking buffer numbering asks for confirmation; declining unticks it again.
            // Unticking never asks.
            if ((bool)chkBufferNumber.IsChecked)
            {
                var vrlDialog = new W_Dialog(E_DialogType.Alert, "Nadawanie numeracji w buforze jest operacją potencjalnie niebezpieczną i może spowodować zaburzenie spójności dokumentów w przypadku nieuwagi ze strony handlowca. \r\nKontynuować?", "Numeracja w buforzze");
                vrlDialog.ShowDialog();
                if (!vrlDialog.DialogResult.Value)
                    chkBufferNumber.IsChecked = false;
            }
        }

        /// <summary>
        /// Event wywoływny przy zmianie zaznaczenia w ComboBox-ie.
        /// </summary>
        /// <param name="sender">Kontrolka wywołująca event.</param>
        /// <param name="e">Argumenty przekazane w evencie.</param>
        private void cmbOnlinePrices_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 1 clears every mark and index 2 sets every mark, including the fixed entries.
            // Only ids above 0 are counted, so "all" on 6 entries shows "Wybrano 3 z 3". The reset
            // to 0 raises this handler again, which only recomputes the counter.
            if (cmbOnlinePrices.SelectedIndex == 1)
                foreach (var item in OnLinePriceLevelsDictionary)
                {
                    item.IsUsed = false;
                }
            if (cmbOnlinePrices.SelectedIndex == 2)
                foreach (var item in OnLinePriceLevelsDictionary)
                {
                    item.IsUsed = true;
                }

            int vrlMax = 0;
            vrlMax = OnLinePriceLevelsDictionary.Count - 3;
            int vrlSelected = OnLinePriceLevelsDictionary.Count(x => x.IsUsed && x.ObjectId > 0);
            (cmbOnlinePrices.Items[0] as ClE_DictionaryObject).PrimaryName = string.Format("Wybrano {0} z {1}", vrlSelected, vrlMax);
            cmbOnlinePrices.SelectedIndex = 0;

        }

        /// <summary>
        /// Event wywoływny przy zmianie zaznaczenia w ComboBox-ie.
        /// </summary>
        /// <param name="sender">Kontrolka wywołująca event.</param>
        /// <param name="e">Argumenty przekazane w evencie.</param>
        private void cmbProducts_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same none/all/counter logic for product profiles.
            if (cmbProducts.SelectedIndex == 1)
                foreach (var item in ProductProfilingDictionary)
                {
                    item.IsUsed = false;
                }
            if (cmbProducts.SelectedIndex == 2)
                foreach (var item in ProductProfilingDictionary)
                {
                    item.IsUsed = true;
                }

            int vrlMax = 0;
            vrlMax = ProductProfilingDictionary.Count - 3;
            int vrlSelected = ProductProfilingDictionary.Count(x => x.IsUsed && x.ObjectId > 0);
            (cmbProducts.Items[0] as ClE_DictionaryObject).PrimaryName = string.Format("Wybrano {0} z {1}", vrlSelected, vrlMax);
            cmbProducts.SelectedIndex = 0;

        }

        /// <summary>
        /// Event wywoływny przy zmianie zaznaczenia w ComboBox-ie.
        /// </summary>
        /// <param name="sender">Kontrolka wywołująca event.</param>
        /// <param name="e">Argumenty przekazane w evencie.</param>
        private void cmbCustomers_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same none/all/counter logic for customer profiles.
            if (cmbCustomers.SelectedIndex == 1)
                foreach (var item in CustomerProfilingDictionary)
                {
                    item.IsUsed = false;
                }
            if (cmbCustomers.SelectedIndex == 2)
                foreach (var item in CustomerProfilingDictionary)
                {
                    item.IsUsed = true;
                }

            int vrlMax = 0;
            vrlMax = CustomerProfilingDictionary.Count - 3;
            int vrlSelected = CustomerProfilingDictionary.Count(x => x.IsUsed && x.ObjectId > 0);
            (cmbCustomers.Items[0] as ClE_DictionaryObject).PrimaryName = string.Format("Wybrano {0} z {1}", vrlSelected, vrlMax);
            cmbCustomers.SelectedIndex = 0;
        }

        /// <summary>
        /// Event wywoływny przy zmianie zaznaczenia w ComboBox-ie.
        /// </summary>
        /// <param name="sender">Kontrolka wywołująca event.</param>
        /// <param name="e">Argumenty przekazane w evencie.</param>
        private void cmbPrices_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same none/all/counter logic for price levels.
            if (cmbPrices.SelectedIndex == 1)
                foreach (var item in PriceLevelsDictionary)
                {
                    item.IsUsed = false;
                }
            if (cmbPrices.SelectedIndex == 2)
                foreach (var item in PriceLevelsDictionary)
                {
                    item.IsUsed = true;
                }

            int vrlMax = 0;
            vrlMax = PriceLevelsDictionary.Count - 3;
            int vrlSelected = PriceLevelsDictionary.Count(x => x.IsUsed && x.ObjectId > 0);
            (cmbPrices.Items[0] as ClE_DictionaryObject).PrimaryName = string.Format("Wybrano {0} z {1}", vrlSelected, vrlMax);
            cmbPrices.SelectedIndex = 0;

        }

        /// <summary>
        /// Event wywoływny przy zmianie zaznaczenia w ComboBox-ie.
        /// </summary>
        /// <param name="sender">Kontrolka wywołująca event.</param>
        /// <param name="e">Argumenty przekazane w evencie.</param>
        private void cmbWarehouse_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same none/all/counter logic for the multi-select warehouse list.
            if (cmbWarehouse.SelectedIndex == 1)
                foreach (var item in WarehousesDictionary)
                {
                    item.IsUsed = false;
                }
            if (cmbWarehouse.SelectedIndex == 2)
                foreach (var item in WarehousesDictionary)
                {
                    item.IsUsed = true;
                }

            int vrlMax = 0;
            vrlMax = WarehousesDictionary.Count - 3;
            int vrlSelected = WarehousesDictionary.Count(x => x.IsUsed && x.ObjectId > 0);
            (cmbWarehouse.Items[0] as ClE_DictionaryObject).PrimaryName = string.Format("Wybrano {0} z {1}", vrlSelected, vrlMax);
            cmbWarehouse.SelectedIndex = 0;

        }

        /// <summary>
        /// Event wywoływny przy zmianie zaznaczenia w ComboBox-ie.
        /// </summary>
        /// <param name="sender">Kontrolka wywołująca event.</param>
        /// <param name="e">Argumenty przekazane w evencie.</param>
        private void cmbAvailableCash_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same none/all/counter logic for cash registers. AvailableCashRegistersDictionary is
            // not rebuilt here; only the checkbox click handler refreshes it.
            if (cmbAvailableCash.SelectedIndex == 1)
                foreach (var item in CashRegisters)
                {
                    item.IsUsed = false;
                }
            if (cmbAvailableCash.SelectedIndex == 2)
                foreach (var item in CashRegisters)
                {
                    item.IsUsed = true;
                }
            int vrlMax = 0;
            vrlMax = CashRegisters.Count - 3;
            int vrlSelected = CashRegisters.Count(x => x.IsUsed && x.ObjectId > 0);
            (cmbAvailableCash.Items[0] as ClE_DictionaryObject).PrimaryName = string.Format("Wybrano {0} z {1}", vrlSelected, vrlMax);
            cmbAvailableCash.SelectedIndex = 0;
        }

        /// <summary>
        /// Event wywoływny przy zaznaczeniu okna.
        /// </summary>
        /// <param name="sender">Kontrolka wywołująca event.</param>
        /// <param name="e">Argumenty przekazane w evencie.</param>
        private void DeviceItem_Activated(object sender, EventArgs e)
        {
            // The first activation replaces the "liczba" placeholder in each enabled combo's first
            // entry with the counter; later activations see the changed text and skip.
            if (cmbCustomers.IsEnabled)
                if ((cmbCustomers.Items[0] as ClE_DictionaryObject).PrimaryName == "liczba")
                {
                    int vrlMax = 0;
                    vrlMax = CustomerProfilingDictionary.Count - 3;
                    int vrlSelected = CustomerProfilingDictionary.Count(x => x.IsUsed && x.ObjectId > 0);
                    (cmbCustomers.Items[0] as ClE_DictionaryObject).PrimaryName = string.Format("Wybrano {0} z {1}", vrlSelected, vrlMax);
                }

            if (cmbWarehouse.IsEnabled)
                if ((cmbWarehouse.Items[0] as ClE_DictionaryObject).PrimaryName == "liczba")
                {
                    int vrlMax = 0;
                    vrlMax = WarehousesDictionary.Count - 3;
                    int vrlSelected = WarehousesDictionary.Count(x => x.IsUsed && x.ObjectId > 0);
                    (cmbWarehouse.Items[0] as ClE_DictionaryObject).PrimaryName = string.Format("Wybrano {0} z {1}", vrlSelected, vrlMax);
                }

            if (cmbProducts.IsEnabled)
                if ((cmbProducts.Items[0] as ClE_DictionaryObject).PrimaryName == "liczba")
                {
                    int vrlMax = 0;
                    vrlMax = ProductProfilingDictionary.Count - 3;
                    int vrlSelected = ProductProfilingDictionary.Count(x => x.IsUsed && x.ObjectId > 0);
                    (cmbProducts.Items[0] as ClE_DictionaryObject).PrimaryName = string.Format("Wybrano {0} z {1}", vrlSelected, vrlMax);
                }

            if (cmbPrices.IsEnabled)
                if ((cmbPrices.Items[0] as ClE_DictionaryObject).PrimaryName == "liczba")
                {
                    int vrlMax = 0;
                    vrlMax = PriceLevelsDictionary.Count - 3;
                    int vrlSelected = PriceLevelsDictionary.Count(x => x.IsUsed && x.ObjectId > 0);
                    (cmbPrices.Items[0] as ClE_DictionaryObject).PrimaryName = string.Format("Wybrano {0} z {1}", vrlSelected, vrlMax);
                }

            // The online price and cash register counters are updated without an enabled check,
            // unlike the four combos above.
            if ((cmbOnlinePrices.Items[0] as ClE_DictionaryObject).PrimaryName == "liczba")
            {
                int vrlMax = 0;
                vrlMax = OnLinePriceLevelsDictionary.Count - 3;
                int vrlSelected = OnLinePriceLevelsDictionary.Count(x => x.IsUsed && x.ObjectId > 0);
                (cmbOnlinePrices.Items[0] as ClE_DictionaryObject).PrimaryName = string.Format("Wybrano {0} z {1}", vrlSelected, vrlMax);
            }

            if ((cmbAvailableCash.Items[0] as ClE_DictionaryObject).PrimaryName == "liczba")
            {
                int vrlMax = 0;
                vrlMax = CashRegisters.Count - 3;
                int vrlSelected = CashRegisters.Count(x => x.IsUsed && x.ObjectId > 0);
                (cmbAvailableCash.Items[0] as ClE_DictionaryObject).PrimaryName = string.Format("Wybrano {0} z {1}", vrlSelected, vrlMax);
            }
            // Runs on every activation, not only the first, and sets the picker back to the stored
            // colour each time.
            if (DeviceInformation != null && !string.IsNullOrEmpty(DeviceInformation.Color))
            {
                string[] vrlSplitcolor = DeviceInformation.Color.Split(',');
                var vrlColor = Color.FromArgb(Convert.ToByte(vrlSplitcolor[0]), Convert.ToByte(vrlSplitcolor[1]), Convert.ToByte(vrlSplitcolor[2]), Convert.ToByte(vrlSplitcolor[3]));
                rgbColor.SelectedColor = vrlColor;
            }
        }

        /// <summary>
        /// Event wywoływany przy kliknięciu na przycisk.
        /// </summary>
        /// <param name="sender">Wywołujący event.</param>
        /// <param name="e">Argumenty przekazane w evencie.</param>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Errors from validation or saving are shown and the window stays open.
            try
            {
                // Each mode validates, saves with its own method and closes after the info dialog.
                // A failed validation shows a form-error dialog and keeps the window open.
                switch (vrcWindowType)
                {
                    case 1:
                        if (Validate())
                        {
                            EditDevice();
                            var vrlWindow = new W_Dialog(E_DialogType.Info, "Edytowano urządzenie.", "Edytowano");
                            vrlWindow.ShowDialog();
                            Close();
                        }
                        else
                        {
                            var vrlWindow = new W_Dialog(E_DialogType.Error, "Niektóre z pól zostały wypełnione niepoprawnie.", "Błąd formularza");
                            vrlWindow.ShowDialog();
                        }
                        break;
                    case 2:
                        if (Validate())
                        {
                            EditUser();
                            var vrlWindow = new W_Dialog(E_DialogType.Info, "Edytowano użytkownika.", "Edytowano");
                            vrlWindow.ShowDialog();
                            Close();
                        }
                        else
                        {
                            var vrlWindow = new W_Dialog(E_DialogType.Error, "Niektóre z pól zostały wypełnione niepoprawnie.", "Błąd formularza");
                            vrlWindow.ShowDialog();
                        }
                        break;
                    // Mode 3 inserts a new user through SaveUser.
                    case 3:
                        if (Validate())
                        {
                            SaveUser();
                            var vrlWindow = new W_Dialog(E_DialogType.Info, "Zapisano użytkownika.", "Zapisano");
                            vrlWindow.ShowDialog();
                            Close();
                        }
                        else
                        {
                            var vrlWindow = new W_Dialog(E_DialogType.Error, "Niektóre z pól zostały wypełnione niepoprawnie.", "Błąd formularza");
                            vrlWindow.ShowDialog();
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Cl_Common.DisplayError(ex);
            }
        }

        /// <summary>
        /// Event wywoływany przy zmianie zaznaczonej pozycji w ComboBox-ie.
        /// </summary>
        /// <param name="sender">Kontrolka wywołująca event.</param>
        /// <param name="e">Argumenty przekazane w evencie.</param>
        private void cmbInMobUsDev_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Any error is shown and closes the window.
            try
            {
                // In modes 2 and 3, choosing a device already bound to another user asks whether
                // to continue; declining sets SelectedItem back from
                // DeviceInformation.inMobUserId.
                if (vrcWindowType == 2 || vrcWindowType == 3)
                    if (Convert.ToInt32(cmbInMobUsDev.SelectedValue) != 0)
                        if (ClM_DeviceUserItem.CheckDeviceBinding(Convert.ToInt32(cmbInMobUsDev.SelectedValue)))
                        {
                            var vrlWindow = new W_Dialog(E_DialogType.Alert, "Wybrane urządzenie przypisane jest do innego użytkownika. Zapis ustawień spowoduje usunięcie tego powiązania.\n\rCzy mimo to chcesz zapisać ustawienia?", "Relacja już istnieje");
                            vrlWindow.ShowDialog();
                            if (!vrlWindow.DialogResult.Value)
                                cmbInMobUsDev.SelectedItem = DeviceInformation.inMobUserId;
                        }

                // In mode 1, choosing a user reloads that user's record, form and licences; a user
                // already bound to another device asks first.
                if (vrcWindowType == 1)
                    if (Convert.ToInt32(cmbInMobUsDev.SelectedValue) != 0)
                        if (ClM_DeviceUserItem.CheckUserBinding(Convert.ToInt32(cmbInMobUsDev.SelectedValue)))
                        {
                            var vrlWindow = new W_Dialog(E_DialogType.Alert, "Wybrany użytkownik przypisany jest do innego urządzenia. Zapis ustawień spowoduje usunięcie tego powiązania." +
                                                            "\n\rCzy mimo to chcesz zapisać ustawienia?", "Relacja już istnieje");
                            vrlWindow.ShowDialog();
                            if (vrlWindow.DialogResult.Value)
                            {
                                // Order matters: vrcUserId is set before FillLicences so that the
                                // new user's assignments are matched. FillForm runs before
                                // FillLicences here, so modules are ticked only among menu items
                                // already present.
                                vrcUserId = Convert.ToInt32(cmbInMobUsDev.SelectedValue);
                                DeviceInformation.inMobUserId = Convert.ToInt32(cmbInMobUsDev.SelectedValue);
                                vrcPresenter.GetUserInformation(DeviceInformation.inMobUserId);
                                FillForm(DeviceInformation);
                                FillLicences();
                                // The Subiekt user is selected again after both refills.
                                cmbSubUsers.SelectedValue = DeviceInformation.SubiektUserId;
                            }
                            else
                                cmbInMobUsDev.SelectedItem = DeviceInformation.inMobUserId;
                        }
                        else
                        {
                            // Same reload as the confirmed branch, for a user with no other
                            // binding.
                            vrcUserId = Convert.ToInt32(cmbInMobUsDev.SelectedValue);
                            DeviceInformation.inMobUserId = Convert.ToInt32(cmbInMobUsDev.SelectedValue);
                            vrcPresenter.GetUserInformation(DeviceInformation.inMobUserId);
                            FillForm(DeviceInformation);
                            FillLicences();
                            cmbSubUsers.SelectedValue = DeviceInformation.SubiektUserId;
                        }
            }
            catch (Exception ex)
            {
                Cl_Common.DisplayError(ex);
                Close();
            }
        }

        /// <summary>
        /// Event wywoływany przy kliknięciu na przycisk.
        /// </summary>
        /// <param name="sender">Kontrolka wywołująca event.</param>
        /// <param name="e">Argumenty przekazane w evencie.</param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes without saving; nothing entered is kept.
            Close();
        }

        /// <summary>
        /// Event wywoływany przy kliknięciu na kontrolkę.
        /// </summary>
        /// <param name="sender">Kontrolka wywołująca event.</param>
        /// <param name="e">Argumenty przekazane w evencie.</param>
        private void brdDeviceLbl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the user drag the window by this element while the left button is held.
            DragMove();
        }

        #endregion Events
    }
}
