/*
 * A WPF window for exporting the photos linked to one user id into a chosen folder. The folder can
 * be picked through a folder browser or typed in, and the only check is that a path is entered. On
 * success, a confirmation owned by the main window is shown and this window closes. An invalid
 * form shows an error dialog and keeps the window open. Exceptions are reported through
 * Cl_Common.DisplayError.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using telsaVan.Utilities;
using telsaVan.Business;

namespace telsaVan.View
{
    /// <summary>
    /// Interaction logic for W_PhotoExport.xaml
    /// </summary>
    public partial class W_PhotoExport : Window
    {
        /// <summary>
        /// This user id is set once by the constructor and passed to the export.
        /// </summary>
        private int vrcUserId;

        public W_PhotoExport(int vrpUserId)
        {
            InitializeComponent();

            vrcUserId = vrpUserId;
        }

        private void brdArchiveLbl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void imgPath_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                System.Windows.Forms.FolderBrowserDialog openFileDialog = new System.Windows.Forms.FolderBrowserDialog();
                // The dialog is shown with this window as owner, and cancelling keeps the existing
                // path.
                if (openFileDialog.ShowDialog(Cl_BrowseDialog.GetIWin32Window(this)) == System.Windows.Forms.DialogResult.OK)
                {
                    txtPath.Text = openFileDialog.SelectedPath;
                }
            }
            catch (Exception ex)
            {
                Cl_Common.DisplayError(ex);
            }
        }

        internal bool Validate()
        {
            bool vrlValidation = true;

            // Only emptiness is checked; whether the folder exists is not verified here.
            if (String.IsNullOrEmpty(txtPath.Text))
                vrlValidation = false;

            return vrlValidation;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Validate())
                {
                    // If the export throws, the catch shows the error, and the window stays open
                    // without a success message.
                    ClM_PhotoExport.PhotosGenerate(vrcUserId, txtPath.Text);
                    W_Dialog wDialog = new W_Dialog(E_DialogType.Info, "Poprawnie wyeksportowano zdjęcia.", "Sukces");
                    // The dialog is owned by the main window because this window closes right
                    // after it.
                    wDialog.Owner = Application.Current.MainWindow;
                    wDialog.ShowDialog();
                    Close();
                }
                else
                {
                    W_Dialog wDialog = new W_Dialog(E_DialogType.Error, "Niektóre pola zostały uzupełnione niepoprawnie.", "Błąd");
                    wDialog.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                Cl_Common.DisplayError(ex);
            }
        }
    }
}
