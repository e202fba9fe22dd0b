/*
 * Modal message window with a caption, a text and an icon; its buttons depend on the dialog type.
 * Info and Error show a single OK button, while Alert and Question show Confirm and Cancel. A type
 * outside these four leaves the buttons and icon as the XAML defines them. Callers read
 * DialogResult after ShowDialog: it is true for OK or Confirm and false for Cancel.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using telsaVan.Utilities;

namespace telsaVan
{
    public partial class W_Dialog : Window
    {
        public W_Dialog(E_DialogType vrpType, String vrpMessage, String vrpCaption)
        {
            InitializeComponent();

            try
            {
                // Any exception here, such as Application.Current being null, is swallowed, and
                // the dialog then opens without an owner.
                this.Owner = Application.Current.MainWindow;
            }
            catch(Exception) {}

            if (vrpType == E_DialogType.Info)
            {
                this.btnConfirm.Visibility = Visibility.Hidden;
                this.btnCancel.Visibility = Visibility.Hidden;
                this.btnOK.Visibility = Visibility.Visible;
                // Only the visible button is made default, so Enter triggers OK here and Confirm
                // for Alert and Question.
                this.btnOK.IsDefault = true;
                BitmapImage bmi = new BitmapImage();
                // UriSource must be set between BeginInit and EndInit; EndInit applies it.
                bmi.BeginInit();
                // Pack-style relative URI to an image resource compiled into the
                // telsaVan assembly.
                bmi.UriSource = new Uri("/telsaVan;component/images/info.png", UriKind.Relative);
                bmi.EndInit();
                this.imgDialogIcon.Source = bmi;
            } //if
            else if (vrpType == E_DialogType.Error)
            {
                this.btnConfirm.Visibility = Visibility.Hidden;
                this.btnCancel.Visibility = Visibility.Hidden;
                this.btnOK.Visibility = Visibility.Visible;
                this.btnOK.IsDefault = true;
                BitmapImage bmi = new BitmapImage();
                bmi.BeginInit();
                bmi.UriSource = new Uri("/telsaVan;component/images/error.png", UriKind.Relative);
                bmi.EndInit();
                this.imgDialogIcon.Source = bmi;
            }
            else if (vrpType == E_DialogType.Alert)
            {
                this.btnConfirm.Visibility = Visibility.Visible;
                this.btnCancel.Visibility = Visibility.Visible;
                this.btnOK.Visibility = Visibility.Hidden;
                this.btnConfirm.IsDefault = true;
                BitmapImage bmi = new BitmapImage();
                bmi.BeginInit();
                bmi.UriSource = new Uri("/telsaVan;component/images/warning.png", UriKind.Relative);
                bmi.EndInit();
                this.imgDialogIcon.Source = bmi;
            } //if
            else if (vrpType == E_DialogType.Question)
            {
                this.btnConfirm.Visibility = Visibility.Visible;
                this.btnCancel.Visibility = Visibility.Visible;
                this.btnOK.Visibility = Visibility.Hidden;
                this.btnConfirm.IsDefault = true;
                BitmapImage bmi = new BitmapImage();
                bmi.BeginInit();
                bmi.UriSource = new Uri("/telsaVan;component/images/question.png", UriKind.Relative);
                bmi.EndInit();
                this.imgDialogIcon.Source = bmi;
            } //if

            // The text is set after the type branches, so it applies to every type, including ones
            // outside the four.
            this.txtDialogContent.Text = vrpMessage;
            this.txtDialogLbl.Text = vrpCaption;
        } //W_Dialog(E_DialogType, String, String)

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window shown with ShowDialog also closes it.
            this.DialogResult = true;
        }

        private void btnConfirm_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // False lets callers such as the delete confirmation skip their action.
            this.DialogResult = false;
        }

        private void brdDialogLbl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left mouse button held down, which is why it runs on
            // MouseLeftButtonDown; it lets the caption border move the window.
            this.DragMove();
        }
    } //partial class W_Dialog
}
