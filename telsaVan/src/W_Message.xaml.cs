/*
 * Shows a message window that either composes a new message to chosen users or displays a stored
 * one without allowing edits. The constructor passes the window to a ClP_Message presenter. For a
 * stored message it asks the presenter for the message and then runs FillForm to copy it into the
 * controls; for a new one it asks for the user list. Any failure is reported and the window is
 * closed. Recipients are picked by ticking UsersList entries, where "<żaden>" and "<wszystkie>"
 * act as clear-all and select-all switches. Sending runs Validate first and then passes the text,
 * the whole UsersList, a time and a repeat count to ClM_Message.SendMessage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using telsaVan.Business;
using telsaVan.Entity;
using telsaVan.Interface;
using telsaVan.Presenter;
using telsaVan.Utilities;

namespace telsaVan
{
    /// <summary>
    /// Interaction logic for W_Message.xaml
    /// </summary>
    public partial class W_Message : Window, I_Message
    {
        /// <summary>
        /// Read by FillForm right after the presenter is asked for the message; its Read, ReadDate,
        /// MessageText, Time and Count fields drive what is shown.
        /// </summary>
        public ClE_Message Message { get; set; }       
        /// <summary>
        /// Recipient entries with an IsUsed flag. Validate needs at least one of them set, and the
        /// whole list, not just the ticked entries, is passed to SendMessage.
        /// </summary>
        public List<ClE_DictionaryObject> UsersList { get; set; }
        /// <summary>
        /// True when composing. False when viewing a stored message, which FillForm then locks
        /// against changes.
        /// </summary>
        public bool New { get; set; }
        private readonly int vrcMessageId;
        private readonly ClP_Message vrcPresenter;
    

        public W_Message(bool vrpNew, int vrpMessageId)
        {
            InitializeComponent();
            New = vrpNew;
            vrcMessageId = vrpMessageId;
            vrcPresenter = new ClP_Message(this);
            try
            {
                // A stored message is loaded and shown, while a new one only needs the users to
                // pick recipients from.
                if (!vrpNew)
                {
                    vrcPresenter.GetMessage(vrcMessageId);
                    FillForm();

                }
                else
                {
                    vrcPresenter.GetUsers();
                }
            }
            catch (Exception ex)
            {

                // On failure the error is shown and Close is called, but DataContext is still
                // assigned below.
                Cl_Common.DisplayError(ex);
                Close();
            }

            // Assigned last, so bindings see Message and UsersList as they are after loading.
            DataContext = this;
        }
        /// <summary>
        /// Copies a stored message into the controls and disables editing; when New is true it only
        /// hides the recipient picker.
        /// </summary>
        internal void FillForm()
        {
            cmbRecipients.Visibility = System.Windows.Visibility.Collapsed;
            if (!New)
            {
                // Read equal to 1 shows the read date beside the recipients label, and any other
                // value hides that label instead.
                if (Message.Read == 1)
                {
                    lblReciepients.Content = "Przeczytano: ";
                    lblDate.Visibility = System.Windows.Visibility.Visible;
                    lblDate.Content = Message.ReadDate.ToString();
                    txtMessage.Text = Message.MessageText;

                    txtMessage.Focusable = false;
                }
                else
                {
                    txtMessage.Text = Message.MessageText;
                    lblReciepients.Visibility = System.Windows.Visibility.Hidden;
                    txtMessage.Focusable = false;                    
                }

                btnSend.Visibility = System.Windows.Visibility.Collapsed;

                // Time is expected as hour:minutes, so "8:30" gives time[0] "8" and time[1] "30";
                // the parts are only used when Count is not zero.
                string[] time = Message.Time.Split(':');

                // Count 0 is how a one-time message is stored, since btnSend_Click sends "0:0"
                // with count 0. In that case only the check box is ticked and the repeat fields
                // stay empty.
                if(Message.Count == 0)
                {
                    chkOneTime.IsChecked = true;
                }
                else                
                {
                    chkOneTime.IsChecked = false;
                    txtHour.Text = time[0];
                    txtMinutes.Text = time[1];
                    txtCount.Text = Message.Count.ToString();
                    txtCount.IsEnabled = false;
                    txtHour.IsEnabled = false;
                    txtMinutes.IsEnabled = false;
                }

                // Locked in both branches so the schedule of a stored message cannot be changed.
                chkOneTime.IsEnabled = false;
                
            }
        }
        /// <summary>
        /// Checks every input, marking each failing field with a 1-pixel red border and clearing
        /// that border on fields that pass, so repeated calls reflect the current state. Returns
        /// false if any check fails.
        /// </summary>
        internal bool Validate()
        {
            bool vrlIsValid = true;

            // Stops at the first ticked recipient. If none is ticked, the combo box stays red and
            // the result is false, but an empty UsersList leaves the result true here.
            foreach (ClE_DictionaryObject _object in UsersList)
            {
                if (_object.IsUsed)
                {
                    vrlIsValid = true;
                    cmbRecipients.ClearValue(Border.BorderBrushProperty);
                    cmbRecipients.ClearValue(Border.BorderThicknessProperty);
                    break;
                }
                else
                {
                    vrlIsValid = false;
                    cmbRecipients.BorderBrush = System.Windows.Media.Brushes.Red;
                    cmbRecipients.BorderThickness = new Thickness(1);
                }

            }

            if (txtMessage.Text.Length <= 0)
            {
                vrlIsValid = false;
                txtMessage.BorderBrush = System.Windows.Media.Brushes.Red;
                txtMessage.BorderThickness = new Thickness(1);
            }
            else
            {
                txtMessage.ClearValue(Border.BorderBrushProperty);
                txtMessage.ClearValue(Border.BorderThicknessProperty);
            }

            // Hour, minutes and count are checked only for a repeating message; a one-time message
            // skips them.
            if(!chkOneTime.IsChecked.Value)
            {

                try
                {
                    int vrlHour;
                    // The hour must parse and lie within 0 to 24 inclusive, so "25" or "ab" fail.
                    if (!int.TryParse(txtHour.Text, out vrlHour))
                    {
                        vrlIsValid = false;
                        txtHour.BorderBrush = System.Windows.Media.Brushes.Red;
                        txtHour.BorderThickness = new Thickness(1);
                    }
                    else if (vrlHour > 24 || vrlHour < 0)
                    {
                        vrlIsValid = false;
                        txtHour.BorderBrush = System.Windows.Media.Brushes.Red;
                        txtHour.BorderThickness = new Thickness(1);
                    }
                    else
                    {
                        txtHour.ClearValue(Border.BorderBrushProperty);
                        txtHour.ClearValue(Border.BorderThicknessProperty);
                    }

                    int vrlMinutes;
                    // Minutes must parse and lie within 0 to 59.
                    if (!int.TryParse(txtMinutes.Text, out vrlMinutes))
                    {
                        vrlIsValid = false;
                        txtMinutes.BorderBrush = System.Windows.Media.Brushes.Red;
                        txtMinutes.BorderThickness = new Thickness(1);
                    }
                    else if (vrlMinutes > 59 || vrlMinutes < 0)
                    {
                        vrlIsValid = false;
                        txtMinutes.BorderBrush = System.Windows.Media.Brushes.Red;
                        txtMinutes.BorderThickness = new Thickness(1);
                    }
                    else
                    {
                        txtMinutes.ClearValue(Border.BorderBrushProperty);
                        txtMinutes.ClearValue(Border.BorderThicknessProperty);
                    }

                    int vrlCount;
                    // The repeat count must be a whole number of at least 1, which keeps the
                    // Convert.ToInt32 call in btnSend_Click from failing.
                    if (!int.TryParse(txtCount.Text, out vrlCount))
                    {
                        vrlIsValid = false;
                        txtCount.BorderBrush = System.Windows.Media.Brushes.Red;
                        txtCount.BorderThickness = new Thickness(1);
                    }
                    else if (vrlCount < 1)
                    {
                        vrlIsValid = false;
                        txtCount.BorderBrush = System.Windows.Media.Brushes.Red;
                        txtCount.BorderThickness = new Thickness(1);
                    }
                    else
                    {
                        txtCount.ClearValue(Border.BorderBrushProperty);
                        txtCount.ClearValue(Border.BorderThicknessProperty);
                    }
                }
                catch { vrlIsValid = false; }
            }
            return vrlIsValid;
                
        }
        /// <summary>
        /// Zdarzenie zmiany odbiorców wiadomości
        /// </summary>
        private void cmbRecipients_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Kasujemy wskazany indeks, aby nie było zaznaczonego elementu
            cmbRecipients.SelectedIndex = -1;
        }
        /// <summary>
        /// Pressing the header element lets the user drag the window.
        /// </summary>
        private void brdMeassagesLbl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
        /// <summary>
        /// Zdarzenie kliknięcia przycisku anuluj
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void btnSend_Click(object sender, RoutedEventArgs e)
        {
            if (Validate())
            {
                
                // A one-time message is sent with time "0:0" and count 0. Otherwise the hour and
                // minute texts are joined as typed, so "7" and "05" give "7:05", together with the
                // validated count.
                if (chkOneTime.IsChecked.Value)
                {
                    ClM_Message.SendMessage(txtMessage.Text, UsersList, "0:0", 0);
                }
                else
                {
                    ClM_Message.SendMessage(txtMessage.Text, UsersList, string.Format("{0}:{1}", txtHour.Text, txtMinutes.Text), Convert.ToInt32(txtCount.Text));

                }

                // The window closes only after a send. When validation fails it stays open, with
                // the red borders set by Validate.
                W_Dialog dialog = new W_Dialog(E_DialogType.Info, "Wysłano wiadomości.", "Sukces");
                dialog.ShowDialog();
                Close();
            }
            else
            {
                W_Dialog dialog = new W_Dialog(E_DialogType.Error, "Pola nie zostały poprawnie uzupełnione", "Błąd walidacji");
                dialog.ShowDialog();
            }
        }
        /// <summary>
        /// Acts only on the two special entries, found by PrimaryName; ticking an ordinary user
        /// changes nothing else.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox chkbox = sender as CheckBox;
            ClE_DictionaryObject vrlObject = chkbox.DataContext as ClE_DictionaryObject;
            switch (vrlObject.PrimaryName)
            {
                case "<żaden>":
                    // "<żaden>" clears every other entry and then itself, leaving no recipient
                    // selected.
                    foreach (ClE_DictionaryObject _object in UsersList.Where(x => x.ObjectId != vrlObject.ObjectId))
                    {
                        if (_object.ObjectId > 0)
                        {
                            _object.IsUsed = false;
                        }
                        else
                        {
                            _object.IsUsed = false;
                        }
                    }
                    vrlObject.IsUsed = false;
                    break;

                case "<wszystkie>":
                    // "<wszystkie>" ticks every other entry with a positive ObjectId and unticks
                    // the rest, then unticks itself. For example, ids -1, 3 and 5 end as false,
                    // true and true.
                    foreach (ClE_DictionaryObject _object in UsersList.Where(x => x.ObjectId != vrlObject.ObjectId))
                    {
                        if (_object.ObjectId > 0)
                        {
                            _object.IsUsed = true;
                        }
                        else
                        {
                            _object.IsUsed = false;
                        }
                    }
                    vrlObject.IsUsed = false;
                    break;

                default:

                    break;
            }
        }
    }
}
