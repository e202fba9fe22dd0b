/*
 * Hosts the main window. At start-up it checks whether the current Windows user belongs to the
 * built-in Administrators group and validates the configuration. From those two results it picks
 * the first view to show, then opens the shared SQL connection. Navigation handlers swap a single
 * user control into the main container through DisplayUC. A selected menu button is highlighted
 * through three fields that are set together. Administrators may open the configuration view only
 * while the synchronisation service is stopped, and non-administrators get a dashboard built with
 * true and a disabled configuration button.
 */
using telsaVan.Business;
using telsaVan.Entity;
using telsaVan.Resources;
using telsaVan.Utilities;
using telsaVan.View;

using elmeTia.Utilities;
using System;
using System.Configuration;
using System.Linq;
using System.Security.Principal;
using System.ServiceProcess;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace telsaVan
{
    /// <summary>
    ///     Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Constructors

        public MainWindow()
        {
            InitializeComponent();
            Delay.MinimizeToTray.Enable(this);
            // The Administrators group SID is built from its well-known type, so the test does not
            // depend on the group's localized display name.
            SecurityIdentifier vrlSID = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
            using (var identity = WindowsIdentity.GetCurrent())
            {
                // Each group in the current token is translated to SID form and compared with the
                // Administrators SID. Membership decides whether configuration is allowed for this
                // session.
                if (identity.Groups.Select(g => (SecurityIdentifier)g.Translate(typeof(SecurityIdentifier))).Any(s => s == vrlSID))
                {
                    // With a valid configuration an administrator starts on the dashboard.
                    // Otherwise the configuration view opens with its button selected, so the
                    // setup can be completed.
                    if (ClM_MainWindow.ValidateConfig())
                    {
                        ClM_Config.GetConfiguration();
                        // A missing key gives a null string, which Convert.ToBoolean turns into
                        // false, so the label stays collapsed. Text other than a boolean literal
                        // throws FormatException.
                        lblForTest.Visibility = Convert.ToBoolean(ConfigurationManager.AppSettings["Kjs.AppLife.Update.Tester"]) ? Visibility.Visible : Visibility.Collapsed;
                        DisplayUC(new UC_Dashboard(false));
                    }
                    else
                    {
                        // This is the same selection step the menu handlers use. The previously
                        // selected button and its images are restored before the configuration
                        // button takes over.
                        if (vrcActiveButton != null)
                        {
                            vrcActiveButton.IsEnabled = true;
                            vrcActiveImage.Visibility = Visibility.Collapsed;
                            vrcInactiveImage.Visibility = Visibility.Visible;
                        }
                        // The button and its two images are always assigned together, so the
                        // restore step can rely on both image fields when the button field is
                        // non-null.
                        vrcActiveButton = btnConf;
                        vrcActiveButton.IsEnabled = false;
                        vrcActiveImage = activeCnfBG;
                        vrcInactiveImage = inActiveCnfBG;
                        vrcActiveImage.Visibility = Visibility.Visible;
                        vrcInactiveImage.Visibility = Visibility.Collapsed;
                        DisplayUC(new UC_Config());
                    }
                }
                else
                {
                    // The dialog is modal, so the constructor waits here until the user dismisses
                    // it, before the window is shown.
                    W_Dialog vrlDialog = new W_Dialog(E_DialogType.Info, "Program uruchomiono spod konta nieposiadającego uprawnień administracyjnych.\n\rFunkcjonalność konfiguracyjna została ograniczona.", "Kontrola konta użytkownika");
                    vrlDialog.ShowDialog();
                    // The button stays disabled for the whole session. Handlers re-enable only the
                    // button stored in vrcActiveButton, and btnConf is stored there only on
                    // administrator paths.
                    btnConf.IsEnabled = false;
                    if (ClM_MainWindow.ValidateConfig())
                    {
                        DisplayUC(new UC_Dashboard(true));
                    }
                    else
                    {
                        // Without a valid configuration, a non-administrator is left with an empty
                        // main container after this dialog.
                        W_Dialog vrlDialog2 = new W_Dialog(E_DialogType.Error, "Aplikacja nie została skonfigurowana, proszę dokonać konfiguracji spod konta administracyjnego.", "Błąd w konfiguracji");
                        vrlDialog2.ShowDialog();
                    }
                }
                // This runs for every branch, including the unconfigured non-administrator case
                // after the error dialog. An open failure is reported in a dialog.
                InitializeConnection();
            }            
        }

        #endregion

        #region Constants

        #endregion

        #region Structures

        #endregion

        #region Delegates and Interfaces

        #endregion

        #region Variables

        /// <summary>
        /// This is the menu button currently shown as selected. It is kept disabled so it cannot be
        /// clicked again. It is null when no menu item is selected, such as at start-up or after
        /// the logo is clicked.
        /// </summary>
        private Button vrcActiveButton;
        /// <summary>
        /// The selected button's image pair: the active image is visible and the inactive one
        /// collapsed while it is selected. They are swapped back when another button takes over.
        /// They are only read while vrcActiveButton is non-null.
        /// </summary>
        private Image vrcActiveImage;
        private Image vrcInactiveImage;

        #endregion

        #region Methods

        #region Public Methods

        /// <summary>
        /// Keeps exactly one view in the main container. Existing children are removed before the
        /// new control is added, so two calls in a row leave only the second view. An empty
        /// container skips the removal.
        /// </summary>
        public void DisplayUC(UserControl vrpElement)
        {
            if(gpcMainContainer.Children.Count > 0)
            {
                gpcMainContainer.Children.RemoveRange(0, gpcMainContainer.Children.Count);
            }
            gpcMainContainer.Children.Add(vrpElement);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Sets the shared static connection settings for SQL Server and opens the connection. A
        /// null or empty connection string leaves Connection as it was and shows nothing. If Open
        /// fails, the exception message is shown and the unopened connection object stays assigned.
        /// </summary>
        private void InitializeConnection()
        {
            Cl_Connection.ConnectionType = E_ConnectionType.sqlConnection;
            Cl_Connection.ConnectionString = telsaVan.Utilities.Cl_Common.GetConnectionString();
            if (!String.IsNullOrEmpty(Cl_Connection.ConnectionString))
            {
                Cl_Connection.Connection = new System.Data.SqlClient.SqlConnection(Cl_Connection.ConnectionString);
                try
                {
                    Cl_Connection.Connection.Open();
                }
                catch (Exception vrlE)
                {
                    W_Dialog vrlDialog = new W_Dialog(E_DialogType.Error, vrlE.Message, "Błąd");
                    vrlDialog.ShowDialog();
                }
            }
        }

        #endregion

        #endregion

        #region Events

        /// <summary>
        /// Returns to the dashboard with no menu button selected. Administrator membership is
        /// checked again on every click, so the dashboard flag matches the current user. Exceptions
        /// from the check or the view constructor are shown in an error dialog.
        /// </summary>
        private void Logo_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (vrcActiveButton != null)
            {
                vrcActiveButton.IsEnabled = true;
                vrcActiveImage.Visibility = Visibility.Collapsed;
                vrcInactiveImage.Visibility = Visibility.Visible;
            }
            // Clearing only the button is enough: the next handler skips the restore step while
            // the button is null, so the image fields are not touched.
            vrcActiveButton = null;
            try
            {
                SecurityIdentifier vrlSID = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);

                using (var identity = WindowsIdentity.GetCurrent())
                {
                    if (identity.Groups.Select(g => (SecurityIdentifier)g.Translate(typeof(SecurityIdentifier))).Any(s => s == vrlSID))
                    {
                        DisplayUC(new UC_Dashboard(false));
                    }
                    else
                    {
                        DisplayUC(new UC_Dashboard(true));
                    }
                }
            }
            catch (Exception vrlE)
            {
                W_Dialog vrlDialog = new W_Dialog(E_DialogType.Error, vrlE.Message, "Błąd");
                vrlDialog.ShowDialog();
            }
        }

        /// <summary>
        /// Every menu handler follows this pattern. It restores the previously selected button's
        /// enabled state and images, then stores and highlights this button and its images before
        /// creating the view.
        /// </summary>
        private void btnDev_Click(object sender, RoutedEventArgs e)
        {
            if (vrcActiveButton != null)
            {
                vrcActiveButton.IsEnabled = true;
                vrcActiveImage.Visibility = Visibility.Collapsed;
                vrcInactiveImage.Visibility = Visibility.Visible;
            }
            vrcActiveButton = btnDev;
            vrcActiveButton.IsEnabled = false;
            vrcActiveImage = activeDevBG;
            vrcInactiveImage = inActiveDevBG;
            vrcActiveImage.Visibility = Visibility.Visible;
            vrcInactiveImage.Visibility = Visibility.Collapsed;
            try
            {
                DisplayUC(new UC_Devices());
            }
            catch (Exception vrlE)
            {
                W_Dialog vrlDialog = new W_Dialog(E_DialogType.Error, vrlE.Message, "Błąd");
                vrlDialog.ShowDialog();
            }
        }

        private void minimizeBtn_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void DragRectangle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left mouse button to be held down, which is why it is wired to
            // MouseLeftButtonDown.
            DragMove();
        }

        private void closeBtn_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // This ends the process directly with exit code 0 instead of closing the window, so
            // window closing events are not raised.
            Environment.Exit(0);
        }

        /// <summary>
        /// Opens the configuration view only when the Windows service named inMobilusService is
        /// neither running nor starting. Otherwise it falls back to the dashboard with no button
        /// selected.
        /// </summary>
        private void btnConf_Click(object sender, RoutedEventArgs e)
        {
            using (ServiceController vrlServiceController = new ServiceController("inMobilusService"))
            {
                // Reading Status throws InvalidOperationException if the service is not installed,
                // in which case no sync is live.
                bool vrlServiceActive = false;
                try
                {
                    // StartPending counts as active, so configuration cannot begin while the
                    // service is still starting. Stopped, StopPending, Paused and the other states
                    // allow configuration.
                    vrlServiceActive = vrlServiceController.Status == ServiceControllerStatus.Running || vrlServiceController.Status == ServiceControllerStatus.StartPending;
                }
                catch (InvalidOperationException)
                {
                }
                if (vrlServiceActive)
                {
                    W_Dialog vrlDialog = new W_Dialog(E_DialogType.Error, "Usługa synchronizacji jest obecnie włączona.\n\rKonfiguracja usługi możliwa jest jedynie po jej zatrzymaniu.", "Usługa jest uruchomiona");
                    vrlDialog.ShowDialog();
                    if (vrcActiveButton != null)
                    {
                        vrcActiveButton.IsEnabled = true;
                        vrcActiveImage.Visibility = Visibility.Collapsed;
                        vrcInactiveImage.Visibility = Visibility.Visible;
                    }
                    // Clears the selection so that no menu button is highlighted while the
                    // dashboard is shown in place of the configuration view.
                    vrcActiveButton = null;
                    try
                    {
                        // Only administrators can reach this handler, because non-administrators
                        // have btnConf disabled. That is why the dashboard is built with false
                        // here.
                        DisplayUC(new UC_Dashboard(false));
                    }
                    catch (Exception vrlE)
                    {
                        W_Dialog vrlDialog2 = new W_Dialog(E_DialogType.Error, vrlE.Message, "Błąd");
                        vrlDialog2.ShowDialog();
                    }
                }
                else
                {
                    if (vrcActiveButton != null)
                    {
                        vrcActiveButton.IsEnabled = true;
                        vrcActiveImage.Visibility = Visibility.Collapsed;
                        vrcInactiveImage.Visibility = Visibility.Visible;
                    }
                    vrcActiveButton = btnConf;
                    vrcActiveButton.IsEnabled = false;
                    vrcActiveImage = activeCnfBG;
                    vrcInactiveImage = inActiveCnfBG;
                    vrcActiveImage.Visibility = Visibility.Visible;
                    vrcInactiveImage.Visibility = Visibility.Collapsed;
                    try
                    {
                        DisplayUC(new UC_Config());
                    }
                    catch (Exception vrlE)
                    {
                        W_Dialog vrlDialog = new W_Dialog(E_DialogType.Error, vrlE.Message, "Błąd");
                        vrlDialog.ShowDialog();
                    }
                }
            }
        }

        /// <summary>
        /// Selects the messages button and shows UC_Messages, using the same selection steps as
        /// btnDev_Click.
        /// </summary>
        private void btnMsg_Click(object sender, RoutedEventArgs e)
        {
            if (vrcActiveButton != null)
            {
                vrcActiveButton.IsEnabled = true;
                vrcActiveImage.Visibility = Visibility.Collapsed;
                vrcInactiveImage.Visibility = Visibility.Visible;
            }
            vrcActiveButton = btnMsg;
            vrcActiveButton.IsEnabled = false;
            vrcActiveImage = activeMsgBG;
            vrcInactiveImage = inActiveMsgBG;
            vrcActiveImage.Visibility = Visibility.Visible;
            vrcInactiveImage.Visibility = Visibility.Collapsed;
            try
            {
                DisplayUC(new UC_Messages());
            }
            catch (Exception vrlE)
            {
                W_Dialog vrlDialog = new W_Dialog(E_DialogType.Error, vrlE.Message, "Błąd");
                vrlDialog.ShowDialog();
            }
        }

        /// <summary>
        /// Selects the locations button and shows UC_Locations, using the same selection steps as
        /// btnDev_Click.
        /// </summary>
        private void btnLoc_Click(object sender, RoutedEventArgs e)
        {
            if (vrcActiveButton != null)
            {
                vrcActiveButton.IsEnabled = true;
                vrcActiveImage.Visibility = Visibility.Collapsed;
                vrcInactiveImage.Visibility = Visibility.Visible;
            }
            vrcActiveButton = btnLoc;
            vrcActiveButton.IsEnabled = false;
            vrcActiveImage = activeLocBG;
            vrcInactiveImage = inActiveLocBG;
            vrcActiveImage.Visibility = Visibility.Visible;
            vrcInactiveImage.Visibility = Visibility.Collapsed;
            try
            {
                DisplayUC(new UC_Locations());
            }
            catch (Exception vrlE)
            {
                W_Dialog vrlDialog = new W_Dialog(E_DialogType.Error, vrlE.Message, "Błąd");
                vrlDialog.ShowDialog();
            }
        }

        /// <summary>
        /// Selects the statistics button with its Sta image pair and shows UC_Reports.
        /// </summary>
        private void btnStat_Click(object sender, RoutedEventArgs e)
        {
            if (vrcActiveButton != null)
            {
                vrcActiveButton.IsEnabled = true;
                vrcActiveImage.Visibility = Visibility.Collapsed;
                vrcInactiveImage.Visibility = Visibility.Visible;
            }
            vrcActiveButton = btnStat;
            vrcActiveButton.IsEnabled = false;
            vrcActiveImage = activeStaBG;
            vrcInactiveImage = inActiveStaBG;
            vrcActiveImage.Visibility = Visibility.Visible;
            vrcInactiveImage.Visibility = Visibility.Collapsed;
            try
            {
                DisplayUC(new UC_Reports());
            }
            catch (Exception vrlE)
            {
                W_Dialog vrlDialog = new W_Dialog(E_DialogType.Error, vrlE.Message, "Błąd");
                vrlDialog.ShowDialog();
            }
        }

        /// <summary>
        /// Selects the users button and shows UC_Users, using the same selection steps as
        /// btnDev_Click.
        /// </summary>
        private void btnUsers_Click(object sender, RoutedEventArgs e)
        {
            if (vrcActiveButton != null)
            {
                vrcActiveButton.IsEnabled = true;
                vrcActiveImage.Visibility = Visibility.Collapsed;
                vrcInactiveImage.Visibility = Visibility.Visible;
            }
            vrcActiveButton = btnUsers;
            vrcActiveButton.IsEnabled = false;
            vrcActiveImage = activeUsrBG;
            vrcInactiveImage = inActiveUsrBG;
            vrcActiveImage.Visibility = Visibility.Visible;
            vrcInactiveImage.Visibility = Visibility.Collapsed;
            try
            {
                DisplayUC(new UC_Users());
            }
            catch (Exception vrlE)
            {
                W_Dialog vrlDialog = new W_Dialog(E_DialogType.Error, vrlE.Message, "Błąd");
                vrlDialog.ShowDialog();
            }
        }

        #endregion
    }
}
