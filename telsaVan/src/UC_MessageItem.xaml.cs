/*
 * A list-row control that shows one message's date, single-line text excerpt and user, and keeps
 * only the message id. Its View button opens that message in a modal W_Message. Its Delete button
 * does not delete anything itself: it hands its id to the UC_Messages found by
 * Cl_Common.FindParent.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using telsaVan.Utilities;

namespace telsaVan
{	
	public partial class UC_MessageItem : UserControl
	{
        private readonly int vrcMessageId;

        public UC_MessageItem(int vrpMessageId, DateTime vrpSendDate, string vrpSnapshot, string vrpUser)
		{
			InitializeComponent();

            vrcMessageId = vrpMessageId;
            txtDate.Text = vrpSendDate.ToString();
            // Each line-break character becomes one space, so a "\r\n" pair turns into two spaces
            // and the text stays on one line.
            txtSnapShot.Text = vrpSnapshot.Replace('\n', ' ').Replace('\r', ' ');
            txtUser.Text = vrpUser;
		}


        #region Metody zdarzeń
        private void btnView_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			var vlW = new W_Message(false, vrcMessageId);
            vlW.ShowDialog();
		}
        private void btnDelete_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            //usuń wiadomość
            var vlMessages = Cl_Common.FindParent<UC_Messages>(this);
            // If no UC_Messages is found, the click does nothing.
            if (vlMessages != null)
                vlMessages.DeleteMessage(vrcMessageId, this);
        }
        #endregion
    }
}
