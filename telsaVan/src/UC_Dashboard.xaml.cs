/*
 * Dashboard control that shows counters, mirrors and toggles the state of a local Windows service,
 * and exchanges two flags with that service over a named pipe. It also runs an update check that
 * the server's licence settings can limit. The constructor works out from the limited flag which
 * controls may be enabled, paints the service state, and then loads the counters. The constructor
 * and the refresh handler both call the presenter's GetInformations before FillForm, which reads
 * the Informations property of the view interface. The checkboxes get their state through a
 * getParams request and send both flags back through setParams. Updates are found by the update
 * controller, filtered by Update, and started by writing a command to a second pipe.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using telsaVan.Business;
using telsaVan.Entity;
using telsaVan.Presenter;
using telsaVan.Utilities;
using dalnoTiaServer.Utilities;
using telsaVan.View;
using Kjs.AppLife.Update.Controller;
using Cursors = System.Windows.Input.Cursors;

namespace telsaVan
{
    /// <summary>
    /// Interaction logic for UC_Dashboard.xaml
    /// </summary>
    public partial class UC_Dashboard : UserControl, Interface.I_Dashboard, IDisposable
    {
        #region properties

        //prezenter
        private readonly ClP_Dashboard vrcPresenter;

        //kontroler usługi inMobilus
        private readonly ServiceController vrcServiceController;

        //tryb ograniczony - bez sterowania usługą
        private readonly bool vrcLimited;

        #endregion

        #region ctor

        /// <summary>
        /// konstruktor widoku
        /// </summary>
        public UC_Dashboard(bool vrpLimited)
        {
            // InitializeComponent must run first so the named controls exist before the presenter
            // and the steps below touch them.
            InitializeComponent();
            // The presenter receives this control as its I_Dashboard view; it is assigned outside
            // the try, so the field is set even when a later step fails.
            vrcPresenter = new ClP_Dashboard(this);

            try
            {
                vrcLimited = vrpLimited;
                // The service controls start disabled and are enabled only in full mode; nothing
                // in this class enables them again when vrcLimited is true.
                chkLock.IsEnabled = false;
                chkMaintenance.IsEnabled = false;
                btnService.IsEnabled = false;

                if (!vrpLimited)
                {
                    chkLock.IsEnabled = true;
                    chkMaintenance.IsEnabled = true;
                    btnService.IsEnabled = true;
                }


                // The controller is bound by service name only; reading its Status throws when no
                // such service is installed, and that exception ends up in the catch below.
                vrcServiceController = new ServiceController("inMobilusService");
                // Paints the service button and, when the service runs and the mode is full, reads
                // the current flags into the checkboxes.
                SwitchButtonOnServiceStatus();

                vrcPresenter.GetInformations();
                FillForm();
            }
            catch(Exception ex)
            {
                // A failure during construction is shown to the user instead of propagating, so
                // the control still appears, possibly with empty fields.
                Cl_Common.DisplayError(ex);
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// metoda monitoruje stan usługi i dla danego stanu ustawia przycisk
        /// </summary>
        private void SwitchButtonOnServiceStatus()
        {
            // The wait cursor covers the blocking waits in the pending cases and is cleared at the
            // end.
            Mouse.OverrideCursor = Cursors.Wait;
            // Refresh drops the cached status so the switch sees the current state, not the one
            // read at the previous call.
            vrcServiceController.Refresh();
            switch (vrcServiceController.Status)
            {
                case ServiceControllerStatus.Running:
                    btnService.Background = new SolidColorBrush(Colors.Lime);
                    lblServiceStatusDesc.Content = "Usługa jest uruchomiona";
                    if (!vrcLimited)
                    {
                        // In full mode the checkboxes are synchronised with the flags held by the
                        // service before their enabled state is decided.
                        GetServerStatus();
                        var serviceInstanceContextMode = ClM_Config.GetServiceInstanceContextMode();
                        // The checkboxes are enabled only when the configured instance context
                        // mode is Single or empty; with any other value, for example PerCall, they
                        // keep the enabled state they already had.
                        if(serviceInstanceContextMode=="Single" || String.IsNullOrEmpty(serviceInstanceContextMode))
                        {
                           chkMaintenance.IsEnabled = true;
                           chkLock.IsEnabled = true;
                        }
                    }
                    break;
                case ServiceControllerStatus.Stopped:
                    btnService.Background = new SolidColorBrush(Colors.Red);
                    lblServiceStatusDesc.Content = "Usługa jest zatrzymana";
                    // The flag checkboxes are disabled while the service is stopped, whichever
                    // mode is active.
                    chkMaintenance.IsEnabled = false;
                    chkLock.IsEnabled = false;
                    break;
                case ServiceControllerStatus.StopPending:
                    btnService.Background = new SolidColorBrush(Colors.Yellow);
                    // WaitForStatus is called without a timeout, so this returns only once the
                    // service reports Stopped; the recursive call then paints the settled state.
                    vrcServiceController.WaitForStatus(ServiceControllerStatus.Stopped);
                    vrcServiceController.Refresh();
                    // The inner call does its own cursor handling and clears the cursor before
                    // this outer call does.
                    SwitchButtonOnServiceStatus();
                    break;
                case ServiceControllerStatus.StartPending:
                    btnService.Background = new SolidColorBrush(Colors.Yellow);
                    vrcServiceController.WaitForStatus(ServiceControllerStatus.Running);
                    vrcServiceController.Refresh();
                    SwitchButtonOnServiceStatus();
                    break;
                // Other states, such as Paused, only turn the button yellow and leave the label
                // and checkboxes unchanged.
                default:
                    btnService.Background = new SolidColorBrush(Colors.Yellow);
                    break;
            }
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// metoda wypełnia pola formtatki danymi
        /// </summary>
        internal void FillForm()
        {
            // Informations must be set before this runs; the first access throws
            // NullReferenceException when it is null.
            txtActiveDev.Content = Informations.ActiveDevices.ToString();
            txtActiveUs.Content = Informations.ActiveUsers.ToString();
            txtInActiveDev.Content = Informations.InActiveDevices.ToString();
            txtInActiveUs.Content = Informations.InActiveUsers.ToString();
            txtWaitingDev.Content = Informations.WaitingDevices.ToString();
            txtBufferCount.Content = Informations.BufferCount.ToString();
            // The licence text comes from a static model call rather than from Informations, so it
            // is read again on every fill.
            txtServerlicense.Content = ClM_Dashboard.GetServerLicence();
            lblArchiveSize.Content = Informations.PhotoSize + " MB";
            lblVersion.Content = "Bieżąca wersja: " + Informations.Version;
        }

        /// <summary>
        /// metoda przełączająca stan usługi
        /// </summary>
        private void SwitchServiceStatus()
        {
            try
            {
                // Only Stopped and Running are acted on, so a click during a pending or paused
                // state does nothing. The status is the cached value from the last Refresh.
                switch (vrcServiceController.Status)
                {
                    case ServiceControllerStatus.Stopped:
                        // Start and Stop return without waiting. The following Refresh may see a
                        // pending state, and SwitchButtonOnServiceStatus then blocks until the
                        // service settles.
                        vrcServiceController.Start();
                        vrcServiceController.Refresh();
                        SwitchButtonOnServiceStatus();
                        break;
                    case ServiceControllerStatus.Running:
                        vrcServiceController.Stop();
                        vrcServiceController.Refresh();
                        SwitchButtonOnServiceStatus();
                        break;
                }
            }
            catch(Exception ex)
            {
                // Starting or stopping can throw, for example without sufficient rights; the error
                // is shown and the button keeps its previous colour.
                Cl_Common.DisplayError(ex);   
            }
        }

        /// <summary>
        /// metoda wypełnia pola z informacjami o serwerze
        /// </summary>
        internal void GetServerStatus()
        {
            // The server name "." means the local machine; the pipe is opened both ways for a
            // request and its reply.
            using (NamedPipeClientStream pipe = new NamedPipeClientStream(".", "inMobilusMaintenancePipe", PipeDirection.InOut))
            {
                try
                {
                    // Connect waits up to 1000 ms and throws TimeoutException when nobody accepts;
                    // the error is then shown and the checkboxes keep their current state.
                    pipe.Connect(1000);
                    StringStreamHelper stringStreamHelper = new StringStreamHelper(pipe);
                    // The request is a JSON object carrying only the method name; the reply is
                    // decoded and cast to a Hashtable.
                    stringStreamHelper.WriteString(JSON.JSON.JsonEncode(new Hashtable { { "method", "getParams" } }));
                    Hashtable vrlParams = (Hashtable)JSON.JSON.JsonDecode(stringStreamHelper.ReadString());
                    // Setting IsChecked from code does not raise Click, so this sync does not send
                    // setParams back. A value of 1 ticks a box; any other value, or a missing key
                    // (null converts to 0), clears it.
                    chkLock.IsChecked = Convert.ToInt16(vrlParams["sending"]) == 1;
                    chkMaintenance.IsChecked = Convert.ToInt16(vrlParams["maintenance"]) == 1;
                }
                catch (System.Exception ex)
                {
                    Cl_Common.DisplayError(ex);
                }
            }
        }
        /// <summary>
        /// Compares the installed hosting service executable with the update feed and filters the
        /// result through the licence settings. On confirmation, it asks the running service over a
        /// pipe to perform the update.
        /// </summary>
        internal void CheckForUpdates()
        {
            //Odczyt klucza licencyjnego
            string vrlLicKey = Cl_Common.GetLicenceKey();


            // The update controller is disposed when the check ends, whichever branch runs.
            using (UpdateController updReference = new UpdateController())
            {
                try
                {
                    //Klucz publiczny
                    updReference.ApplicationId = new Guid("00000000-0000-0000-0000-000000000000");
                    updReference.PublicKeyToken = "<RSAKeyValue><Modulus>PUBLIC_KEY_PLACEHOLDER</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

                    //Serwer aktualizacji
                    updReference.UpdateLocation = "http://updates.example/updates";

                    // The version compared with the feed is read from the hosting service
                    // executable in the application folder, not from the running assembly;
                    // GetAssemblyName throws when that file is missing.
                    updReference.UseHostAssemblyVersion = false;
                    updReference.Version = AssemblyName.GetAssemblyName(AppDomain.CurrentDomain.BaseDirectory + "inMobilusHostingService.exe").Version;
                    updReference.ElevationType = UpdateElevationType.Admin;
                    updReference.UpdateLocationDomain = "";

                    // A true result means the feed holds at least one newer release; Update then
                    // decides which one, if any, is offered.
                    if (updReference.CheckForUpdate())
                    {
                        // Update returns null when the licence settings allow none of the
                        // available releases.
                        UpdateInformation updInformation = Update(vrlLicKey, updReference.AvailableUpdates);

                        if (updInformation != null)
                        {
                            W_Dialog dialog =
                                new W_Dialog(E_DialogType.Question, 
                                    "Znaleziono aktualizację, zainstalować?" +
                                    Environment.NewLine +
                                    "Aplikacja zostanie wyłączona celem aktualizacji plików. Ponownego uruchomienia proszę dokonać nie wcześniej niż po jednej minucie.",
                                    "Aktualizacja " + updInformation.Version.ToString() + " dostępna");

                            //jeżeli klikneliśmy tak to wykonujemy aktualizację
                            if (dialog.ShowDialog().Value)
                            {
                                // The status is refreshed right before the decision, because the
                                // service may have changed state while the dialog was open.
                                vrcServiceController.Refresh();
                                if (vrcServiceController.Status == ServiceControllerStatus.Running)
                                {
                                    using (NamedPipeClientStream pipe = new NamedPipeClientStream(".", "inMobilusUpdatePipe", PipeDirection.Out))
                                    {
                                        // The pipe is write-only and no reply is read; Connect
                                        // throws after 1000 ms when the server is absent, and that
                                        // exception is logged below.
                                        pipe.Connect(1000);
                                        if (pipe.IsConnected && pipe.CanWrite)
                                        {
                                            StringStreamHelper stringStreamHelper = new StringStreamHelper(pipe);
                                            // The command is the plain string update, not JSON as
                                            // on the maintenance pipe.
                                            stringStreamHelper.WriteString("update");
                                            pipe.Close();
                                            pipe.Dispose();
                                        }
                                    }
                                }
                                else
                                {
                                    W_Dialog dialogus = new W_Dialog(E_DialogType.Info,"Aby móc przeprowadzić aktualizację należy uruchomić usługę inMobilusa.", "Uruchom usługę");
                                    dialogus.ShowDialog();
                                }
                            }
                        }
                        else
                        {
                            // The feed is queried again only to choose the message: a positive
                            // result means newer releases exist but Update rejected them.
                            if (updReference.CheckForUpdate())
                            {
                                W_Dialog dialog =
                                    new W_Dialog(E_DialogType.Info,
                                          "Istnieje nowsza wersja programu jednak licencja ogranicza wersję do obecnej w systemie.",
                                          "Blokada licencji");
                                dialog.ShowDialog();
                            }
                            else
                            {
                                W_Dialog dialog =
                                    new W_Dialog(E_DialogType.Info,
                                        "Wersja jest aktualna.",
                                        "Brak aktualizacji");
                                dialog.ShowDialog();
                            }
                        }
                    }
                    else
                    {
                        W_Dialog dialog =
                            new W_Dialog(E_DialogType.Info,
                                "Wersja jest aktualna.",
                                "Brak aktualizacji");
                        dialog.ShowDialog();
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions from the whole check are passed to the error log together with
                    // the licence key.
                    Cl_ErrorLog.LogError(ex, false, vrlLicKey);
                }
            }

        }

        /// <summary>
        /// Asks the server for the company settings tied to the licence key and picks the available
        /// update that those settings allow.
        /// </summary>
        internal static UpdateInformation Update(string vrpLicKey, AvailableUpdateCollection vrpCurrentUpds)
        {
            //pobranie informcji o firmie
            Hashtable vrlData = new Hashtable {
                { "timestamp", ConvertDateTimeToLong(DateTime.Now)},
                { "method", "serverGetCompany" },
                { "deviceID", "SERVICE_APP" },
                { "licenseKey", vrpLicKey }
            };

            vrlData = Cl_HttpCommunication.SendMessageToServer(vrlData);
            // The reply's data entry holds the company settings read below.
            vrlData = (Hashtable)vrlData["data"];
            // mc_updates equal to 1 returns the first available update unfiltered; the collection
            // is cast to ReadOnlyCollection so it can be indexed.
            if (Convert.ToInt16(vrlData["mc_updates"]) == 1)
            {
                //jeżeli danz serwera mówi, że istnieją nowe aktualizacje
               return ((ReadOnlyCollection<UpdateInformation>) vrpCurrentUpds)[0];
            }

            //o ile wiem wersja maksymalna to 3 liczby oddzielone kropkami (np. 1.26.0)
            Version vrlMaxVersion = new Version(Convert.ToString(vrlData["mc_maxversion"]));
            // Otherwise the first available update whose Minor equals the Minor of mc_maxversion
            // is chosen; Major and Build of that value are not compared. For example, 1.26.0
            // matches an available 1.26.3.
            UpdateInformation vrlMaxVersionUpd = ((ReadOnlyCollection<UpdateInformation>)vrpCurrentUpds)
                                                    .FirstOrDefault(x => x.Version.Minor == vrlMaxVersion.Minor);

            // The installed version is read from the same executable as in CheckForUpdates.
            Version vrlVersion = AssemblyName.GetAssemblyName(AppDomain.CurrentDomain.BaseDirectory + "inMobilusHostingService.exe").Version;

            //jeżeli jest jakaś dostępna wersja aktualizacji
            if (vrlMaxVersionUpd != null)
            {
                //jeżeli możliwa aktualizacja jest z wyższego patcha
                if (vrlMaxVersionUpd.Version.Major > vrlVersion.Major)
                    return vrlMaxVersionUpd;

                //jeżeli możliwa aktualizacja jest z tego samego patcha, lecz wyższy build
                if (vrlMaxVersionUpd.Version.Minor>=vrlVersion.Minor)
                    return vrlMaxVersionUpd;

                // Reached when the match has no higher Major and a lower Minor. For example,
                // installed 1.27.0 against match 1.26.3 gives 1 > 1 false and 26 >= 27 false, so
                // null; installed 1.26.0 would have returned the match.
                return null;
            }
            
            // No available update carries the allowed Minor number, so nothing is offered.
            return null;
        }
        /// <summary>
        /// Returns whole seconds since the Unix epoch for the timestamp field; Convert.ToInt64
        /// rounds half-seconds to even. One day after the epoch gives 86400. The subtraction
        /// ignores DateTime kinds, so the result follows whatever clock the caller passes.
        /// </summary>
        public static long ConvertDateTimeToLong(DateTime vrpDateTime)
        {
            DateTime vrlDate = new DateTime(1970, 1, 1);
            return Convert.ToInt64((vrpDateTime - vrlDate).TotalSeconds);
        }

        #endregion

        #region events

        #region IDisposible Members
        /// <summary>
        /// Releases only the service controller; the presenter is not disposed here.
        /// </summary>
        public void Dispose()
        {
            vrcServiceController.Dispose();
        }

        #endregion

        /// <summary>
        /// Opens the photo archive modally, owned by the main window, so input to the main window
        /// is blocked until it closes.
        /// </summary>
        private void btnArchive_Click(object sender, RoutedEventArgs e)
        {
            W_PhotoArchive vrlPhotoArchive = new W_PhotoArchive
            {
                Owner = Application.Current.MainWindow
            };

            vrlPhotoArchive.ShowDialog();
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            CheckForUpdates();
        }

        private void btnLicences_Click(object sender, RoutedEventArgs e)
        {
            // The licences window is likewise modal and owned by the main window.
            W_Licences vrlLicences = new W_Licences
            {
                Owner = Application.Current.MainWindow
            };
            vrlLicences.ShowDialog();
        }

        private void btnClearBuffer_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The number returned by ClearBuffer is shown as the count of deleted entries. The
                // counter is then set to 0 locally without reloading Informations; when
                // ClearBuffer throws, the counter keeps its old value.
                W_Dialog wDialog=new W_Dialog(E_DialogType.Info, String.Format("Usunięto {0} wpisów.", vrcPresenter.ClearBuffer()),"Wyczyszczono bufor");
                wDialog.ShowDialog();
                txtBufferCount.Content = "0";
            }
            catch(Exception ex)
            {
                Cl_Common.DisplayError(ex);
            }
        }

        private void imgRefesh_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // In limited mode the service state is not read again, so the button stays as painted
            // earlier; the counters are reloaded in both modes.
            if(!vrcLimited)
            {
                SwitchButtonOnServiceStatus();
            }
            vrcPresenter.GetInformations();
            FillForm();
        }

        /// <summary>
        /// Sends both flags, not only the lock flag, so each request carries the full pair;
        /// chkMaintenance_Click sends the same message.
        /// </summary>
        private void chkLock_Click(object sender, RoutedEventArgs e)
        {
            using (NamedPipeClientStream pipe = new NamedPipeClientStream(".", "inMobilusMaintenancePipe", PipeDirection.InOut))
            {
                try
                {
                    // By the time Click runs, the toggle has already changed IsChecked, so the new
                    // value is sent; comparing with true maps both null and false to 0.
                    Hashtable vrlParams = new Hashtable
                        {
                            { "method", "setParams" }, 
                            {"sending", chkLock.IsChecked==true?1:0 },
                            {"maintenance", chkMaintenance.IsChecked==true?1:0 }
                        };
                    string vrlMessage = JSON.JSON.JsonEncode(vrlParams);

                    pipe.Connect(1000);
                    // When the pipe is connected but not writable, nothing is sent and the box
                    // keeps its new state.
                    if (pipe.IsConnected && pipe.CanWrite)
                    {
                        StringStreamHelper stringStreamHelper = new StringStreamHelper(pipe);
                        stringStreamHelper.WriteString(vrlMessage);
                        String result=stringStreamHelper.ReadString();
                        pipe.Close();
                        pipe.Dispose();
                        // Only these two replies revert the box; any other reply leaves the new
                        // state in place.
                        if (result == "error" || result == "unknownCommand")
                        {
                            chkLock.IsChecked = !chkLock.IsChecked; //w razie jakby wystąpił błąd przywrócić stan przycisku
                        }
                    }

                }
                catch (System.Exception ex)
                {
                    Cl_Common.DisplayError(ex);
                }
            }
        }

        /// <summary>
        /// Same exchange as chkLock_Click; on an error reply only the maintenance box is flipped
        /// back.
        /// </summary>
        private void chkMaintenance_Click(object sender, RoutedEventArgs e)
        {
            using (NamedPipeClientStream pipe = new NamedPipeClientStream(".", "inMobilusMaintenancePipe", PipeDirection.InOut))
            {
                try
                {
                    Hashtable vrlParams = new Hashtable
                        {
                            { "method", "setParams" }, 
                            {"sending", chkLock.IsChecked==true?1:0 },
                            {"maintenance", chkMaintenance.IsChecked==true?1:0 }
                        };
                    string vrlMessage = JSON.JSON.JsonEncode(vrlParams);

                    pipe.Connect(1000);
                    if (pipe.IsConnected && pipe.CanWrite)
                    {
                        StringStreamHelper stringStreamHelper = new StringStreamHelper(pipe);
                        stringStreamHelper.WriteString(vrlMessage);
                        String result=stringStreamHelper.ReadString();
                        pipe.Close();
                        pipe.Dispose();
                        if (result == "error" || result == "unknownCommand")
                        {
                            chkMaintenance.IsChecked = !chkMaintenance.IsChecked;
                        }
                    }

                }
                catch (System.Exception ex)
                {
                    Cl_Common.DisplayError(ex);
                }
            }
        }

        private void btnService_Click(object sender, RoutedEventArgs e)
        {
            // Starting or stopping goes through SwitchServiceStatus, which also repaints the
            // button.
            SwitchServiceStatus();
        }
        #endregion
        #region I_Dashboard Members

        /// <summary>
        /// Set through the I_Dashboard interface and read by FillForm without a null check.
        /// </summary>
        public ClE_Dashboard Informations { get; set; }


        #endregion

        /// <summary>
        /// Loaded can fire again when the control is re-added to a visual tree, which repeats the
        /// subscription check and its dialog.
        /// </summary>
        private void UcDashboard_Loaded(object sender, RoutedEventArgs e)
        {
            if (!ClM_Dashboard.SubscriptionStatusGet())
            {
                // The label stays visible for the life of the control; nothing here hides it
                // again.
                this.lblSubscription.Visibility = Visibility.Visible;
                W_Dialog dialog = new W_Dialog(E_DialogType.Alert, "Brak aktywnego abonamentu na ulepszenia. Skontaktuj się z firmą elmeTia w celu zapewnienia sobie dostępu do najnowszej wersji aplikacji oraz wsparcia technicznego.", "Brak abonamentu");
                dialog.ShowDialog();
            }
        }
    }
}
