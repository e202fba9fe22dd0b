/*
 * Shows where the selected employees reported their positions on a map control. The constructor
 * asks the presenter for the user list. Refresh collects the users whose IsUsed flag is set and
 * the date range, calls the presenter, and then draws vrcLocations, the field the Locations setter
 * writes. FillForm merges reports into pushpins per position and user and groups them per user in
 * vrcRoads. ManageRoads then draws or removes one polyline per user from those groups. Clicking a
 * pin opens a dialog on the map, and the information panel and the full-screen window are toggled
 * from button handlers. The full-screen state is shared through a singleton.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Maps.MapControl.WPF;

namespace telsaVan
{
    /// <summary>
    /// Interaction logic for UC_Locations.xaml
    /// Kontrolka umożliwiająca podgląd lokalizacji pracowników
    /// </summary>
    public partial class UC_Locations : UserControl, Interface.I_Locations
    {
        #region Variables

        /// <summary>
        /// Ids of the users ticked at the last Refresh; FillForm uses them as the keys of vrcRoads.
        /// </summary>
        private List<int> vrcUsedUsers;
        /// <summary>
        /// Per user id, the locations in the order they were received; FillForm rebuilds it and
        /// ManageRoads reads it.
        /// </summary>
        private Dictionary<int, List<Entity.ClE_Location>> vrcRoads;
        /// <summary>
        /// Written only through the Locations setter; Refresh reads it right after the presenter
        /// call.
        /// </summary>
        private List<Entity.ClE_Location> vrcLocations;
        private Presenter.ClP_Locations vrcPresenter;

        /// <summary>
        /// Instance is shared, so every UC_Locations, including the one inside the full-screen
        /// window, sees the same FullscreenMode flag.
        /// </summary>
        Utilities.Cl_FullscreenManager vrcFullscreenManager = Utilities.Cl_FullscreenManager.Instance;
        View.LocationFullScreenWindow vrcFullScreenWindow;
        #endregion

        #region Constructors

        public UC_Locations()
        {
            InitializeComponent();

            // The presenter is given this control, so it must exist before GetUsersList is called.
            vrcPresenter = new Presenter.ClP_Locations(this);
            try
            {
                vrcPresenter.GetUsersList();
                // Both collections are created once here; later calls clear and refill them rather
                // than replacing them.
                if (vrcUsedUsers == null)
                    vrcUsedUsers = new List<int>();

                if (vrcRoads == null)
                    vrcRoads = new Dictionary<int, List<Entity.ClE_Location>>();
            }
            catch (Exception l_ex)
            {
                Utilities.Cl_Common.DisplayError(l_ex);
            }

            // Bindings in the XAML resolve against this control, for example Users and
            // FullScreenMode.
            DataContext = this;
        }

        public UC_Locations(Boolean vrpFullScreen)
            : this()
        {
            // The chained constructor runs first, so users are already requested before
            // FullScreenMode is set.
            FullScreenMode = vrpFullScreen;
        }

        #endregion

        #region Properites

        /// <summary>
        /// For each entry, ObjectId is the user id and IsUsed marks it as chosen; both Validate and
        /// Refresh read only these flags.
        /// </summary>
        public List<Entity.ClE_DictionaryObject> Users { get; set; }

        public List<Entity.ClE_Location> Locations
        {
            set { vrcLocations = value; }
        }

        public bool FullScreenMode { get; set;}

        #endregion

        #region PublicMethods

        /// <summary>
        /// Ukrycie/pokazywanie panelu z informacjami na temat dokumentu widniejącego w pinezce
        /// </summary>
        /// <param name="vrpDocumentId"></param>
        internal void InformationsShow(Int32 vrpDocumentId)
        {
            // A positive id loads that document and opens the panel; zero or a negative value,
            // such as the -1 sent by the panel click, only toggles the panel.
            if (vrpDocumentId > 0)
            {
                lbxPositions.Items.Clear();

                // Row numbers shown in the position list start at 1.
                int i = 1;

                // Each returned row becomes one line item. The header text boxes are overwritten
                // on every pass, so they end with the last row's values. With no rows, the list
                // stays empty and the header keeps the previous document's text.
                foreach (var l_Document in Business.ClM_Locations.GetDocument(vrpDocumentId))
                {
                    txtCustomer.Text = l_Document.Customer;
                    txtDate.Text = l_Document.Date;
                    txtNumber.Text = l_Document.NumberMob;
                    txtSysNumber.Text = l_Document.NumberSys;
                    txtWorkerName.Text = l_Document.Worker;

                    UC_DocumentPosition l_uc = new UC_DocumentPosition();
                    l_uc.txtNum.Text = i.ToString();
                    l_uc.txtName.Text = l_Document.ProductName;
                    l_uc.txtAmount.Text = l_Document.Amount;
                    l_uc.txtUnit.Text = l_Document.Unit;
                    l_uc.txtDiscount.Text = l_Document.Discount;
                    l_uc.txtNettoVal.Text = l_Document.NettoVal;
                    l_uc.txtGrossVal.Text = l_Document.GrossVal;
                    lbxPositions.Items.Add(l_uc);
                    i++;
                }

                // A height of 0 means the panel is collapsed. It is only opened here, so loading
                // another document while the panel is open just replaces its contents.
                if (cnvInformations.Height == 0)
                {
                    ((Storyboard)this.FindResource("InfoUp")).Begin();
                    this.imgMoreLessInfo.RenderTransform = null;

                }
            }
            else
            {
                // Toggle: a collapsed panel opens with the arrow reset, while an open one closes
                // and its arrow is rotated 180 degrees about the point (9,4).
                if (cnvInformations.Height == 0)
                {
                    ((Storyboard)this.FindResource("InfoUp")).Begin();
                    this.imgMoreLessInfo.RenderTransform = null;

                }
                else
                {
                    ((Storyboard)this.FindResource("InfoDown")).Begin();
                    RotateTransform l_rt = new RotateTransform(180, 9, 4);
                    this.imgMoreLessInfo.RenderTransform = l_rt;
                }
            }
        }

        /// <summary>
        /// Validacja panelu filtrów pod kontolką mapy
        /// </summary>
        /// <returns></returns>
        internal bool Validate()
        {
            // Every rule is checked without returning early, so every invalid control gets its red
            // border in one pass.
            bool vrlValidated = true;

            // Both dates are required and From must not be later than To; equal dates pass.
            // ClearValue drops the red border so the XAML styling applies again.
            if (dateFrom.SelectedDate.HasValue && dateTo.SelectedDate.HasValue)
            {
                if (dateFrom.SelectedDate.Value > dateTo.SelectedDate.Value)
                {
                    vrlValidated = false;
                    dateFrom.BorderBrush = Brushes.Red;
                    dateFrom.BorderThickness = new Thickness(1);

                    dateTo.BorderBrush = Brushes.Red;
                    dateTo.BorderThickness = new Thickness(1);
                }
                else
                {
                    dateFrom.ClearValue(Control.BorderBrushProperty);
                    dateFrom.ClearValue(Control.BorderThicknessProperty);
                    dateTo.ClearValue(Control.BorderBrushProperty);
                    dateTo.ClearValue(Control.BorderThicknessProperty);
                }
            }
            else
            {
                vrlValidated = false;
                dateFrom.BorderBrush = Brushes.Red;
                dateFrom.BorderThickness = new Thickness(1);

                dateTo.BorderBrush = Brushes.Red;
                dateTo.BorderThickness = new Thickness(1);
            }

            // The joined string only tests whether at least one user is ticked; its content is not
            // used further.
            string vrlUser = string.Empty;

            foreach (var l_user in Users)
            {
                if (l_user.IsUsed)
                {
                    vrlUser = vrlUser + l_user.ObjectId.ToString() + ",";
                }
            }

            if (string.IsNullOrEmpty(vrlUser))
            {
                vrlValidated = false;
                cmbPersons.BorderBrush = Brushes.Red;
                cmbPersons.BorderThickness = new Thickness(1);
            }
            else
            {
                cmbPersons.ClearValue(Control.BorderBrushProperty);
                cmbPersons.ClearValue(Control.BorderThicknessProperty);
            }

            return vrlValidated;
        }

        /// <summary>
        /// Wypełnienie kontrolki mapy
        /// </summary>
        /// <param name="vrpLocations"></param>
        internal void FillForm(List<Entity.ClE_Location> vrpLocations)
        {
            // Before this runs, vrcUsedUsers must hold every UserId in the list, because a
            // location whose user has no key makes the indexer below throw KeyNotFoundException.
            vrcRoads.Clear();

            //Dodaj użytkowników
            foreach (int l_UserId in vrcUsedUsers)
            {
                vrcRoads.Add(l_UserId, new List<Entity.ClE_Location>());
            }

            foreach (var l_Location in vrpLocations)
            {
                Location l_loc = new Location(Convert.ToDouble(l_Location.Latitude), Convert.ToDouble(l_Location.Longtitude));

                // Reports from the same user at a position the == comparison treats as equal share
                // one pin. For example, two reports from user 5 there give one pin with two
                // DatesDocuments entries.
                telsaVan.Resources.Cl_Pushpin l_pin = CheckIfPushpinExist(l_loc, l_Location.UserId);

                //dodawanie dokumentów pod pinezką
                if (l_pin != null)
                {
                    // An entry holds the document number and id, or the text Brak dokumentu. with
                    // no id, plus the converted timestamp.
                    if (l_Location.DocumentNumber != null)
                    {
                        Entity.ClE_DictionaryObject l_dicObj = new Entity.ClE_DictionaryObject()
                        {
                            ObjectId = l_Location.DocumentId,
                            PrimaryName = l_Location.DocumentNumber,
                            SecondaryName = Utilities.Cl_Converter.ConvertLongToDateTime(l_Location.Timestamp).ToString()
                        };

                        l_pin.DatesDocuments.Add(l_dicObj);
                    }
                    else
                    {
                        Entity.ClE_DictionaryObject l_dicObj = new Entity.ClE_DictionaryObject()
                        {
                            PrimaryName = "Brak dokumentu.",
                            SecondaryName = Utilities.Cl_Converter.ConvertLongToDateTime(l_Location.Timestamp).ToString()
                        };

                        l_pin.DatesDocuments.Add(l_dicObj);
                    }
                }
                else //jeśli pinezka nie istnieje na pozycji dodaj nową
                {
                    l_pin = new telsaVan.Resources.Cl_Pushpin()
                    {
                        Location = l_loc,
                        UserId = l_Location.UserId,
                        DeviceName = l_Location.Name,
                        Cursor = Cursors.Hand
                    };
                    // The click handler is attached only when a pin is created, so merged reports
                    // never add duplicate handlers.
                    l_pin.MouseLeftButtonDown += new MouseButtonEventHandler(Pin_MouseLeftButtonDown);

                    // Color must be four comma-separated byte values in A,R,G,B order, for example
                    // 255,0,128,0. Fewer parts throw IndexOutOfRangeException, and a part above
                    // 255 throws OverflowException.
                    string[] vrlColor = l_Location.Color.Split(',');
                    l_pin.Background = new SolidColorBrush(Color.FromArgb(Convert.ToByte(vrlColor[0]), Convert.ToByte(vrlColor[1]), Convert.ToByte(vrlColor[2]), Convert.ToByte(vrlColor[3])));
                    l_pin.DatesDocuments = new List<Entity.ClE_DictionaryObject>();

                    if (l_Location.DocumentNumber != null)
                    {
                        Entity.ClE_DictionaryObject l_dicObj = new Entity.ClE_DictionaryObject()
                        {
                            ObjectId = l_Location.DocumentId,
                            PrimaryName = l_Location.DocumentNumber,
                            SecondaryName = Utilities.Cl_Converter.ConvertLongToDateTime(l_Location.Timestamp).ToString()
                        };

                        l_pin.DatesDocuments.Add(l_dicObj);
                    }
                    else
                    {
                        Entity.ClE_DictionaryObject l_dicObj = new Entity.ClE_DictionaryObject()
                        {
                            PrimaryName = "Brak dokumentu.",
                            SecondaryName = Utilities.Cl_Converter.ConvertLongToDateTime(l_Location.Timestamp).ToString()
                        };

                        l_pin.DatesDocuments.Add(l_dicObj);
                    }

                    mapMap.Children.Add(l_pin);
                }

                // Every location is added to its user's road, whether it created a pin or merged
                // into one, so roads keep all points in input order.
                vrcRoads[l_Location.UserId].Add(l_Location);
            }
        }

        /// <summary>
        /// Sprawdza czy na danej pozycji istnieje już pinezka użytkownika 
        /// </summary>
        /// <param name="vrpLocation">pozycja geografiyczna</param>
        /// <param name="vrpUserId">id użytkownika</param>
        /// <returns></returns>
        internal telsaVan.Resources.Cl_Pushpin CheckIfPushpinExist(Location vrpLocation, int vrpUserId)
        {
            // Every child is cast to Cl_Pushpin, so the map must hold only pins when this runs.
            // Refresh ensures this by clearing the map before FillForm and drawing roads only
            // afterwards.
            foreach (var l_p in mapMap.Children)
            {
                telsaVan.Resources.Cl_Pushpin l_pin = (telsaVan.Resources.Cl_Pushpin)l_p;

                if (l_pin.Location == vrpLocation && l_pin.UserId == vrpUserId)
                {
                    return l_pin;
                }
            }

            return null;
        }

        /// <summary>
        /// Pobierz nowe dane i sprawdź czy mają wypływ na obecny sotan mapy
        /// </summary>
        internal void Refresh()
        {
            // Rebuilds the ticked-user list and joins the ids with commas; users 3 and 7 give 3,7,
            // before the trim below.
            string vrlUsers = string.Empty;

            vrcUsedUsers.Clear();
            foreach (var l_user in Users)
            {
                if (l_user.IsUsed)
                {
                    vrcUsedUsers.Add(l_user.ObjectId);
                    vrlUsers = vrlUsers + l_user.ObjectId.ToString() + ",";
                }
            }

            if (!string.IsNullOrEmpty(vrlUsers))
            {
                // Removes the trailing comma, so 3,7, becomes 3,7.
                vrlUsers = vrlUsers.Remove(vrlUsers.Length - 1, 1);
            }

            // Clears old pins, roads and any open pin dialogs before the new data arrives.
            mapMap.Children.Clear();

            try
            {
                // SelectedDate.Value throws if a date is missing, which is why the button runs
                // Validate first. Adding 23.99 hours moves To from midnight to 23:59:24 of the
                // same day, so that day's reports are included. The documents-only box is passed
                // as 0 or 1.
                vrcPresenter.GetLocations(
                                            Utilities.Cl_Converter.ConvertDateTimeToLong(dateFrom.SelectedDate.Value),
                                            Utilities.Cl_Converter.ConvertDateTimeToLong(dateTo.SelectedDate.Value.AddHours(23.99)),
                                            vrlUsers,
                                            Convert.ToInt16(chkDocumentsOnly.IsChecked.Value));
            }
            catch (Exception vrpEx)
            {

                // If loading fails, the error is shown and the map is left empty.
                Utilities.Cl_Common.DisplayError(vrpEx);
                // FillForm and ManageRoads are skipped, so the map stays cleared.
                return;
            }

            FillForm(vrcLocations);
            ManageRoads();
        }

        /// <summary>
        /// dodawanie/usuwanie ścieżek na mapie
        /// </summary>
        internal void ManageRoads()
        {
            // When checked, one polyline is drawn per ticked user. The stroke is reset at each
            // point, so the user's last location decides the colour, and a user with no locations
            // gets an empty line.
            if (chkRoads.IsChecked.Value)
            {
                foreach (var l_UserId in vrcUsedUsers)
                {
                    MapPolyline vrlPolyline = new MapPolyline();
                    LocationCollection vrlLocations = new LocationCollection();

                    foreach (var l_Location in vrcRoads[l_UserId])
                    {
                        string[] vrlColor = l_Location.Color.Split(',');
                        vrlPolyline.Stroke = new SolidColorBrush(Color.FromArgb(Convert.ToByte(vrlColor[0]), Convert.ToByte(vrlColor[1]), Convert.ToByte(vrlColor[2]), Convert.ToByte(vrlColor[3])));
                        vrlLocations.Add(new Location(Convert.ToDouble(l_Location.Latitude), Convert.ToDouble(l_Location.Longtitude)));
                    }

                    vrlPolyline.Locations = vrlLocations;
                    vrlPolyline.StrokeThickness = 1;
                    mapMap.Children.Add(vrlPolyline);
                }
            }
            else
            {
                // Polylines are collected first and removed afterwards, because removing from
                // Children while enumerating it would break the enumeration.
                List<MapPolyline> vrlRoadToRemove = new List<MapPolyline>();

                foreach (var l in mapMap.Children)
                {
                    if (l is MapPolyline)
                        vrlRoadToRemove.Add((MapPolyline)l);
                }

                foreach (var l in vrlRoadToRemove)
                {
                    mapMap.Children.Remove(l);
                }
            }
        }
        #endregion

        #region Events

        /// <summary>
        /// Obsługa zdarzenia kliknięcia na panel rozwinięcia dodatkowych filtrów
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cnvMoreOptions_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A toolbar height of 35 means the extra filters are collapsed. MenuDown expands them
            // and flips the arrow; otherwise MenuUp collapses them and resets the arrow to 0
            // degrees.
            if(cnvToolbar.Height == 35)
            {
                ((Storyboard)this.FindResource("MenuDown")).Begin();
                RotateTransform l_rt = new RotateTransform(180, 9, 4);
                this.imgMoreLess.RenderTransform = l_rt;
            }
            else
            {
                ((Storyboard)this.FindResource("MenuUp")).Begin();
                RotateTransform l_rt = new RotateTransform(0, 9, 4);
                this.imgMoreLess.RenderTransform = l_rt;
            }
        }

        /// <summary>
        /// obsługa zdarzenia kliknięcia na panel rozwinięcia informacji na temat dokumentu
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cnvMoreInformations_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A value of -1 makes InformationsShow toggle the panel without loading a document.
            InformationsShow(-1);
        }


        /// <summary>
        /// Obsługa zdarzena kliknięcia na pinezkę
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Pin_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The sender must be a Cl_Pushpin. Each click adds a new dialog built from the pin's
            // entries and position as a map child, and the next Refresh clears it.
            telsaVan.Resources.Cl_Pushpin l_pin = (telsaVan.Resources.Cl_Pushpin)sender;
            if (l_pin != null)
            {
                UC_PushpinDialog l_ud = new UC_PushpinDialog(l_pin.DatesDocuments, l_pin.Location);
                mapMap.Children.Add(l_ud);
            }
        }

        private void chkRoads_Click(object sender, RoutedEventArgs e)
        {
            // Draws or removes roads from the current vrcRoads without reloading data.
            ManageRoads();
        }

        /// <summary>
        /// Obsługa zdarzenia wyboru operatora
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmbPersons_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The selection is cleared at once; which users count comes from each item's IsUsed
            // flag, not from SelectedIndex.
            cmbPersons.SelectedIndex = -1;
        }

        /// <summary>
        /// Obsługa zdarzenia odświeżenia mapy i nałożenia filtrów
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            // Refresh runs only after Validate passes, since it reads both dates without checking
            // them.
            if (this.Validate())
                this.Refresh();
            else
            {
                W_Dialog vrl_dialog = new W_Dialog(Utilities.E_DialogType.Error, "Filtry nie zostały poprawnie uzupełnione.", "Błąd");
                vrl_dialog.ShowDialog();
            }
        }

        /// <summary>
        /// Włącza/wychodzi z trybu pełnoekranowego
        /// </summary>
        /// <param name="vrpSender"></param>
        /// <param name="vrpE"></param>
        private void btnFullScreen_Click(object vrpSender, RoutedEventArgs vrpE)
        {
            // The flag is set before ShowDialog because ShowDialog blocks. The full-screen
            // window's own control then sees true and, on its button, clears the flag and closes
            // the window that hosts it.
            if(vrcFullscreenManager.FullscreenMode == false)
            {
                vrcFullScreenWindow = new View.LocationFullScreenWindow();
                vrcFullscreenManager.FullscreenMode = true;
                vrcFullScreenWindow.ShowDialog();
            }
            else
            {
                vrcFullscreenManager.FullscreenMode = false;
                Window vrlWindow = Window.GetWindow(this);
                if (vrlWindow != null)
                    vrlWindow.Close();
            }
        }
        #endregion
    }
}
