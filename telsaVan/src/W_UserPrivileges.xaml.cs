/*
 * Lets an operator view and edit the module licences (preselling, vanselling, CRM) and the
 * document permissions of one user or device in a WPF window. The constructor finds the paired
 * user and device ids and loads the company licences. It subtracts the licences already assigned
 * to get the number still free, then calls FillForm to set the checkboxes. The vrcCheckLicences
 * flag is cleared while FillForm ticks boxes and restored afterwards, so the Checked handlers
 * apply the free-licence limit only to changes made after the form is filled. btnOK_Click turns
 * the checkbox states back into a comma-separated document list and licence flags of 1 or -1.
 */
using telsaVan.Business;
using telsaVan.Entity;
using telsaVan.Utilities;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace telsaVan
{
    ///
    /// Interaction logic for W_UserPrivileges.xaml
    ///
    public partial class W_UserPrivileges : Window
    {
        //Uprawnienia danego użytkownika lub urządzenia
        private ClE_Privileges vrcUserPrivileges;
        //Id użytkownika
        private int vrcUserId;
        //Id urządzenia
        private int vrcDeviceId;
        //Licencje firmy
        private ClE_Licence vrcCompanyLicence;
        //Dostępne licencje
        private ClE_Licence vrcAvailibleLicences;
        //Czy potrzeba sprawdzić stan licencji MOB FIX
        private bool vrcCheckLicences;

        //Konstruktor
        public W_UserPrivileges(int vrpId, short vrpType)
        {
            InitializeComponent();

            try
            {
                // Keeps this dialog window out of the taskbar.
                this.ShowInTaskbar = false;

                // vrpType 0 means vrpId is a user id and 1 means a device id; the other id is then
                // looked up, and any other type leaves both ids at 0.
                if (vrpType == 0)
                {
                    //Użytkownik
                    this.vrcUserId = vrpId;
                    this.vrcDeviceId = ClM_Privileges.GetUserDevice(vrpId);
                }
                else if (vrpType == 1)
                {
                    //Urządzenie
                    this.vrcDeviceId = vrpId;
                    this.vrcUserId = ClM_Privileges.GetDeviceUser(vrpId);
                }

                //Licencje firmy
                this.vrcCompanyLicence = ClM_Privileges.GetCompanyLicences();
                //Obliczenie dostępnych licencji
                this.vrcAvailibleLicences = this.vrcCompanyLicence - ClM_Privileges.SumUserLicences();

                // Runs last because FillForm reads vrcCompanyLicence to disable modules, and the
                // Checked handlers it can trigger read vrcAvailibleLicences.
                this.FillForm();
            }
            catch
            {
                throw;
            }
        }

        //Wypełnienie informacji w formularzu
        internal void FillForm()
        {
            try
            {
                //Wyłączenie sprawdzania licencji
                this.vrcCheckLicences = false;

                //Wyłączenie odpowiednich chechboxów, jeżeli użytkownik nie wykupił licencji
                if (this.vrcCompanyLicence.Preselling == -1)
                {
                    // A disabled module checkbox also keeps its document checkboxes from being
                    // ticked below, and btnOK_Click ignores any disabled box.
                    chkPre.IsEnabled = false;
                }
                if (this.vrcCompanyLicence.Vanselling == -1)
                {
                    chkVan.IsEnabled = false;
                }
                if (this.vrcCompanyLicence.CRM == -1)
                {
                    chkCrm.IsEnabled = false;
                }

                // vrcUserPrivileges is read here and in btnOK_Click; when it is null the form
                // keeps its XAML defaults apart from the module disabling above.
                if (this.vrcUserPrivileges != null)
                {
                    //Ustawienie licencji
                    if (this.vrcUserPrivileges.Licences.Preselling == 1)
                    {
                        // A user licence value of 1 means the module is active, so its box is
                        // simply ticked.
                        chkPre.IsChecked = true;
                    }
                    if (this.vrcUserPrivileges.Licences.Vanselling == 1)
                    {
                        chkVan.IsChecked = true;
                    }
                    if (this.vrcUserPrivileges.Licences.CRM == 1)
                    {
                        chkCrm.IsChecked = true;
                    }

                    //Zablokowanie moli do deaktywacji modułów
                    if (this.vrcUserPrivileges.Licences.Preselling == -1)
                    {
                        // A value of -1 marks a module waiting for deactivation: the box shows
                        // ticked but disabled, so the document rules below treat the module as
                        // off.
                        chkPre.IsEnabled = false;
                        chkPre.IsChecked = true;
                        chkPre.ToolTip = "Oczekuje na deaktywację.";
                    }
                    if (this.vrcUserPrivileges.Licences.Vanselling == -1)
                    {
                        chkVan.IsEnabled = false;
                        chkVan.IsChecked = true;
                        chkVan.ToolTip = "Oczekuje na deaktywację.";
                    }
                    if (this.vrcUserPrivileges.Licences.CRM == -1)
                    {
                        chkCrm.IsEnabled = false;
                        chkCrm.IsChecked = true;
                        chkCrm.ToolTip = "Oczekuje na deaktywację.";
                    }

                    //Ustawienie uprawnień
                    foreach (string clsDocument in this.vrcUserPrivileges.Documents.Split(','))
                    {
                        // Licence boxes are set before this loop because each document is ticked
                        // only when a module that allows it is both enabled and ticked. Unknown
                        // codes and the empty piece left by a trailing comma match no case. For
                        // example, "ZK,FS," with only Preselling active ticks the order box and
                        // skips the invoice.
                        switch (clsDocument)
                        {
                            case "ZK":
                                // Orders (ZK) are allowed under either Preselling or Vanselling.
                                if ((chkPre.IsEnabled && chkPre.IsChecked == true) || (chkVan.IsEnabled && chkVan.IsChecked == true))
                                {
                                    chkOrder.IsChecked = true;
                                }
                                break;

                            case "FS":
                                // FS, PA, PAi and WZ depend on Vanselling alone, and OS on CRM
                                // alone.
                                if (chkVan.IsEnabled && chkVan.IsChecked == true)
                                {
                                    chkInvoice.IsChecked = true;
                                }
                                break;

                            case "PA":
                                if (chkVan.IsEnabled && chkVan.IsChecked == true)
                                {
                                    chkReicept.IsChecked = true;
                                }
                                break;

                            case "PAi":
                                if (chkVan.IsEnabled && chkVan.IsChecked == true)
                                {
                                    chkNamedReicept.IsChecked = true;
                                }
                                break;

                            case "OS":
                                if (chkCrm.IsEnabled && chkCrm.IsChecked == true)
                                {
                                    chkOffer.IsChecked = true;
                                }
                                break;

                            case "WZ":
                                if (chkVan.IsEnabled && chkVan.IsChecked == true)
                                {
                                    chkDelivNote.IsChecked = true;
                                }
                                break;
                        }
                    }

                    if (this.vrcUserPrivileges.OneTimeProduct)
                    {
                        this.chkOneTimeProduct.IsChecked = true;
                    }
                }
            }
            catch (Exception exc)
            {
                // Errors are shown instead of rethrown, so the window still opens with whatever
                // was filled in before the failure.
                Cl_Common.DisplayError(exc);
            }
            finally
            {
                //Włączenie sprawdzania licencji
                this.vrcCheckLicences = true;
            }
        }

        //Zamknięcie okna
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        //Przesunięcie okna
        private void brdPrivilegesLbl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove works only while the left mouse button is held, which is why it runs from
            // MouseLeftButtonDown; the label border acts as the window's drag handle.
            this.DragMove();
        }

        //Zatwierdzenie uprawnień
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A fresh privileges object is built from the current checkbox states instead of
                // changing vrcUserPrivileges.
                ClE_Privileges clsUserPrivileges = new ClE_Privileges();
                clsUserPrivileges.Documents = string.Empty;

                // A permission counts only when its box is both ticked and enabled. Every code
                // except WZ gets a trailing comma: ticking order and invoice gives "ZK,FS,", and
                // ticking all six gives "ZK,FS,PA,PAi,OS,WZ". FillForm's split copes with the
                // empty last piece.
                if ((bool)this.chkOrder.IsChecked && this.chkOrder.IsEnabled)
                {
                    clsUserPrivileges.Documents += "ZK,";
                }
                if ((bool)this.chkInvoice.IsChecked && this.chkInvoice.IsEnabled)
                {
                    clsUserPrivileges.Documents += "FS,";
                }
                if ((bool)this.chkReicept.IsChecked && this.chkReicept.IsEnabled)
                {
                    clsUserPrivileges.Documents += "PA,";
                }
                if ((bool)this.chkNamedReicept.IsChecked && this.chkNamedReicept.IsEnabled)
                {
                    clsUserPrivileges.Documents += "PAi,";
                }
                if ((bool)this.chkOffer.IsChecked && this.chkOffer.IsEnabled)
                {
                    clsUserPrivileges.Documents += "OS,";
                }
                if ((bool)this.chkDelivNote.IsChecked && this.chkDelivNote.IsEnabled)
                {
                    clsUserPrivileges.Documents += "WZ";
                }

                if ((bool)this.chkOneTimeProduct.IsChecked)
                {
                    clsUserPrivileges.OneTimeProduct = true;
                }
                else
                {
                    clsUserPrivileges.OneTimeProduct = false;
                }


                //Licencje MOB WIN
                clsUserPrivileges.Licences = new ClE_Licence();
                // Licences are stored against the user id even when the window was opened for a
                // device.
                clsUserPrivileges.Licences.UserId = this.vrcUserId;

                // A ticked box gives 1. Unticking a module that was active (1) gives -1, a pending
                // deactivation. A module neither ticked nor active before keeps the default value
                // of the new ClE_Licence. The else branch reads vrcUserPrivileges.Licences.
                if ((bool)chkPre.IsChecked)
                {
                    clsUserPrivileges.Licences.Preselling = 1;
                }
                else if (vrcUserPrivileges.Licences.Preselling == 1)
                {
                    clsUserPrivileges.Licences.Preselling = -1;
                }
                if ((bool)chkVan.IsChecked)
                {
                    clsUserPrivileges.Licences.Vanselling = 1;
                }
                else if (vrcUserPrivileges.Licences.Vanselling == 1)
                {
                    clsUserPrivileges.Licences.Vanselling = -1;
                }
                if ((bool)chkCrm.IsChecked)
                {
                    clsUserPrivileges.Licences.CRM = 1;
                }
                else if (vrcUserPrivileges.Licences.CRM == 1)
                {
                    clsUserPrivileges.Licences.CRM = -1;
                }

                // Confirms with a modal info dialog, then closes this window.
                W_Dialog wndDialog = new W_Dialog(E_DialogType.Info, "Pomyślnie zapisano uprawnienia.", "Sukces");
                wndDialog.ShowDialog();

                this.Close();
            }
            catch (Exception exc)
            {
                Cl_Common.DisplayError(exc);
            }
        }

        //Informacja o możliwości wykupienia większej ilości licenncji, gdy zaznaczony codk.
        private void chkPre_Checked(object sender, RoutedEventArgs e)
        {
            // A company value of 0 skips the limit check entirely, and the check is also skipped
            // while FillForm is setting boxes. When no licences are left, the tick is refused and
            // undone. For example, 5 bought and 5 assigned leaves vrcAvailibleLicences.Preselling
            // at 0.
            if (this.vrcCompanyLicence.Preselling != 0)
                if (vrcCheckLicences)
                {
                    if (this.vrcAvailibleLicences.Preselling <= 0)
                    {
                        W_Dialog wndDialog = new W_Dialog(E_DialogType.Error, "Przekroczono limit dostępnych licencji.", "Limit");
                        wndDialog.ShowDialog();

                        // Unticking raises Unchecked, not Checked, so this handler is not entered
                        // again.
                        chkPre.IsChecked = false;
                    }
                }
        }

        /// <summary>
        /// Applies the same limit check as chkPre_Checked to the Vanselling module and its free
        /// count.
        /// </summary>
        private void chkVan_Checked(object sender, RoutedEventArgs e)
        {
            if (this.vrcCompanyLicence.Vanselling != 0)
                if (vrcCheckLicences)
                {
                    if (this.vrcAvailibleLicences.Vanselling <= 0)
                    {
                        W_Dialog wndDialog = new W_Dialog(E_DialogType.Error, "Przekroczono limit dostępnych licencji.", "Limit");
                        wndDialog.ShowDialog();

                        chkVan.IsChecked = false;
                    }
                }
        }

        /// <summary>
        /// Applies the same limit check as chkPre_Checked to the CRM module and its free count.
        /// </summary>
        private void chkCrm_Checked(object sender, RoutedEventArgs e)
        {
            if (this.vrcCompanyLicence.CRM != 0)
                if (vrcCheckLicences)
                {
                    if (this.vrcAvailibleLicences.CRM <= 0)
                    {
                        W_Dialog wndDialog = new W_Dialog(E_DialogType.Error, "Przekroczono limit dostępnych licencji.", "Limit");
                        wndDialog.ShowDialog();

                        chkCrm.IsChecked = false;
                    }
                }
        }
        
    }
}
