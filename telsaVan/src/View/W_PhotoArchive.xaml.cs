/*
 * A WPF window for archiving photos up to a chosen date into a chosen folder. On opening, it shows
 * the date of the last archive or a placeholder text. That label also serves as the lower bound
 * for the new date. Pressing OK validates the path and the date, then calls
 * ClM_PhotoArchive.ArchivePhotos with the directory checkbox state. Errors are shown through
 * Cl_Common.DisplayError.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using telsaVan.Business;
using telsaVan.Utilities;

namespace telsaVan.View
{
    /// <summary>
    /// Interaction logic for W_PhotoArchive.xaml
    /// </summary>
    public partial class W_PhotoArchive : Window
    {
        public W_PhotoArchive()
        {
            try
            {
                InitializeComponent();

                // If loading the last archive date throws, the error is shown and the window
                // closes.
                DateTime? dt = ClM_PhotoArchive.LastArchiveGet();
                if (dt.HasValue)
                    lblLastDate.Content = dt.ToString();
                else
                    lblLastDate.Content = "brak";
            }
            catch (Exception ex)
            {
                Cl_Common.DisplayError(ex);
                Close();
            }
        }

        private void brdArchiveLbl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Validate())
                {
                    // Validate has already ensured that SelectedDate has a value. The window stays
                    // open after archiving, and no confirmation is shown.
                    ClM_PhotoArchive.ArchivePhotos(txtPath.Text, dateBorder.SelectedDate.Value, chkDirectories.IsChecked.Value);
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

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void imgPath_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                System.Windows.Forms.FolderBrowserDialog openFileDialog = new System.Windows.Forms.FolderBrowserDialog();
                // Cancelling the folder browser leaves the current path unchanged.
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

            if (String.IsNullOrEmpty(txtPath.Text))
                vrlValidation = false;

            // A missing date fails validation.
            if (dateBorder.SelectedDate.HasValue)
            {
                // For example, today's date passes, but tomorrow's fails.
                if (dateBorder.SelectedDate.Value > DateTime.Now)
                    vrlValidation = false;
                else if ((String)lblLastDate.Content != "brak")
                {
                    if (dateBorder.SelectedDate.Value < Convert.ToDateTime(lblLastDate.Content))
                        vrlValidation = false;
                }
            }
            else
                vrlValidation = false;

            return vrlValidation;
        }
    }
}
