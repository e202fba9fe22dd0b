/*
 * Provides a window where the user ticks users in a combo box and loads the sales thresholds that
 * a given target holds for each ticked user. The constructor stores the target id, creates the
 * presenter and asks it for the user list, which lives directly in the combo box's ItemsSource.
 * When "Oblicz" is clicked, loading runs on a separate thread while a modal wait dialog blocks the
 * UI thread. The dialog closes either when the worker finishes or when the user cancels, and
 * cancelling aborts the worker. The results are then shown as list items.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;

using telsaVan.Utilities;
using telsaVan.Interface;
using telsaVan.Entity;
using telsaVan.Presenter;

namespace telsaVan.View
{
    /// <summary>
    /// Interaction logic for W_ProgiSprzedazy.xaml
    /// </summary>
    public partial class W_SalesThresholds : Window, I_SalesThresholds
    {
        /// <summary>
        /// Created after InitializeComponent, so the combo box already exists when the presenter is
        /// asked for the user list.
        /// </summary>
        readonly ClP_SalesThresholds vrcPresenter;

        /// <summary>
        /// Has no backing field of its own; it reads and writes the combo box source, so the getter
        /// yields null if that source is anything other than a List&lt;ClE_DictionaryObject&gt;.
        /// </summary>
        public List<ClE_DictionaryObject> UsersList
        {
            get { return cmbUser.ItemsSource as List<ClE_DictionaryObject>; }
            set { cmbUser.ItemsSource = value; }
        }

        int vrcTargetId;
        /// <summary>
        /// Set only in the constructor; RefreshSalesThresholds reads it from the worker thread.
        /// </summary>
        public int TargetId
        {
            get
            {
                return vrcTargetId;
            }
        }

        /// <summary>
        /// Konstruktor okna progów sprzedaży dla wskazanego celu
        /// </summary>
        public W_SalesThresholds(int vrpTargetId, string vrpTargetName)
        {
            InitializeComponent();
            // Appends the target name to whatever header text the XAML defines.
            txtDialogHeader.Text += vrpTargetName;
            vrcTargetId = vrpTargetId;
            vrcPresenter = new ClP_SalesThresholds(this);
            vrcPresenter.GetUsersList();
        }

        /// <summary>
        /// Metoda, którą uruchamiamy po kliknięciu w obszar nagłówka okna,
        /// dzięki czemu możemy przenosić je w dowolne miejsce
        /// </summary>
        private void brdSaleTargetsValueLbl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        

        /// <summary>
        /// Metoda, która w momencie kliknięcia w przycisk "Oblicz", wczytuje
        /// progi sprzedaży dla wybranych użytkowników i celu oraz wyświetla je na liście
        /// </summary>
        private void btnCount_Click(object sender, RoutedEventArgs e)
        {
            // Stops before any thread is started when no entry is marked IsUsed.
            if(!UsersList.Any(u => u.IsUsed))
            {
                W_Dialog nullDialog = new W_Dialog(telsaVan.Utilities.E_DialogType.Error, "Nie wybrano użytkowników dla wybranego progu sprzedaży.", "Błąd");
                nullDialog.ShowDialog();
                return;
            }

            W_Dialog insertDialog = new W_Dialog(E_DialogType.Info, "Proszę czekać, trwa wczytywanie danych.", "Komunikat");
            // With Cancel visible and OK hidden, a dialog closed by the user gives a false result,
            // and one closed by the worker gives true.
            insertDialog.btnCancel.Visibility = System.Windows.Visibility.Visible; 
            insertDialog.btnOK.Visibility = System.Windows.Visibility.Hidden;
            // The list is read on the UI thread so that the worker never touches the combo box
            // control, which WPF only allows from its owning thread.
            List<ClE_DictionaryObject> vrlUsers = UsersList;
            Exception vrlError = null;
            
            List<ClE_TargetSalesThreshold> vrlTargetsForUserList = new List<ClE_TargetSalesThreshold>();
            // Closing the dialog goes through Dispatcher.Invoke because the dialog belongs to the
            // UI thread. The inner try ignores the case where the user has already closed it.
            Thread vrlNewThread = new Thread(delegate() 
            {
                try
                {
                    vrlTargetsForUserList = RefreshSalesThresholds(vrlUsers);
                    this.Dispatcher.Invoke(new Action( delegate() 
                    {   
                        try
                        {
                            insertDialog.DialogResult = true;
                            insertDialog.Close();
                        }
                        catch {/*dialog jest juz zamkniety*/}
                    }));
                }
                catch (ThreadAbortException) { }
                catch (Exception ex)
                {
                    // Stored rather than shown here; it is reported on the UI thread after Join.
                    vrlError = ex;
                    this.Dispatcher.Invoke(new Action(delegate()
                    {
                        try
                        {
                            insertDialog.DialogResult = true;
                            insertDialog.Close();
                        }
                        catch {/*dialog jest juz zamkniety*/}
                    }));
                }
            });
            // A background thread does not keep the process alive if the application exits during
            // loading.
            vrlNewThread.IsBackground = true;
            vrlNewThread.SetApartmentState(ApartmentState.STA);
            vrlNewThread.Start();

            // Blocks until the worker closes the dialog or the user cancels.
            insertDialog.ShowDialog();

            // This is the cancel path, taken only when the dialog result is false and the worker
            // has not already ended. The list box keeps its previous content.
            if (!insertDialog.DialogResult.Value && vrlNewThread.ThreadState != System.Threading.ThreadState.Aborted && vrlNewThread.ThreadState != System.Threading.ThreadState.Stopped)
            {
                if(vrlNewThread.IsAlive)
                    vrlNewThread.Abort();
                return;

            }
            else
            {
                // Join guarantees that the worker's writes to vrlTargetsForUserList and vrlError
                // are complete before they are read.
                vrlNewThread.Join();//czekaj az watek zakonczy prace

                if (vrlError != null)
                {
                    W_Dialog errorDialog = new W_Dialog(E_DialogType.Error, "Wystąpił błąd podczas wczytywania danych.", "Błąd");
                    errorDialog.ShowDialog();
                    return;
                }

                //jesli bylo cos do uzupelnienia
                if (vrlTargetsForUserList.Count > 0)
                {
                    lbxSalesThresholds.Items.Clear();

                    foreach (var vrlTargetsForUser in vrlTargetsForUserList)
                    {
                        UC_SalesThresholdsListItem vrlListItem = new UC_SalesThresholdsListItem(vrlTargetsForUser);
                        lbxSalesThresholds.Items.Add(vrlListItem);
                    }//for
                }//if
            }
        }


        private void cmbUser_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 1 and index 2 are command entries rather than users; picking one sets IsUsed
            // on every entry in the list at once.
            if (cmbUser.SelectedIndex == 1)//zaznaczono nic (odznaczono wszystko)
            {
                foreach (ClE_DictionaryObject vrlIndexValuePair in UsersList)
                {
                    vrlIndexValuePair.IsUsed = false;
                }
            }
            if (cmbUser.SelectedIndex == 2)//zaznaczono wszystko
            {
                foreach (ClE_DictionaryObject vrlIndexValuePair in UsersList)
                {
                    vrlIndexValuePair.IsUsed = true;
                }
            }

            int vrlQuantity = 0;
            int vrlQuantityChecked = 0;

            // The first three entries are not counted as users, and only ticked entries with a
            // positive ObjectId count as checked. For example, with 8 entries and 2 users ticked,
            // the first entry reads "Wybrano 2 z 5".
            vrlQuantity = UsersList.Count - 3;
            vrlQuantityChecked = UsersList.Count(x => x.IsUsed && x.ObjectId > 0);
            (cmbUser.Items[0] as ClE_DictionaryObject).PrimaryName = string.Format("Wybrano {0} z {1}", vrlQuantityChecked, vrlQuantity);

            // Returning to index 0 keeps the summary entry displayed. This raises the handler once
            // more with index 0, where only the summary is recomputed.
            cmbUser.SelectedIndex = 0;
        }

        /// <summary>
        /// Metoda, dzięki której zamykamy nasze okno okna
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Metoda, która zwraca nam listę progów sprzedaży
        /// dla wszystkich wybranych przez nas użytkowników oraz wybranego celu
        /// </summary>
        private List<ClE_TargetSalesThreshold> RefreshSalesThresholds(List<ClE_DictionaryObject> vrpCheckedUsers)
        {
            List<ClE_TargetSalesThreshold> vrlTargetsForUserList = new List<ClE_TargetSalesThreshold>();
            List<ClE_TargetSalesThreshold> vrlTargetsList = new List<ClE_TargetSalesThreshold>();

            // One TargetsListByUser call per ticked user, run on the worker thread. The results
            // are appended in user order.
            foreach (var vrlUser in vrpCheckedUsers)
            {
                if (vrlUser.IsUsed)
                {
                    vrlTargetsList = telsaVan.Business.ClM_Target.TargetsListByUser(vrlUser, TargetId);

                    foreach (var vrlTt in vrlTargetsList)
                    {
                        vrlTargetsForUserList.Add(vrlTt);
                    }
                }
            }

            return vrlTargetsForUserList;
        }


        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // Walks up from the clicked check box to its ComboBoxItem. Only entries of type
            // "MobUsers" refresh the summary text, using the same count as
            // cmbUser_SelectionChanged.
            var item = Cl_Common.FindParent<ComboBoxItem>((CheckBox)sender);

            if ((item.Content as ClE_DictionaryObject).DicType == "MobUsers")
            {
                int vrlQuantity = 0;
                int vrlQuantityChecked = 0;

                vrlQuantity = UsersList.Count - 3;
                vrlQuantityChecked = UsersList.Count(x => x.IsUsed && x.ObjectId > 0);
                (cmbUser.Items[0] as ClE_DictionaryObject).PrimaryName = string.Format("Wybrano {0} z {1}", vrlQuantityChecked, vrlQuantity);
            }
        }
    }
}
