/*
 * Shows the user's messages in three list boxes: unread, read and all. The constructor creates a
 * ClP_Messages presenter with this control as its I_Messages view, calls GetMessages, and then
 * FillForm builds rows from MessagesList. Deleting one message or all messages follows the same
 * order: delete through ClM_Messages, clear all three lists, fetch again through the presenter,
 * refill, and show an info dialog. Each UC_MessageItem row calls back into DeleteMessage.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using telsaVan.Utilities;
using telsaVan.Presenter;
using telsaVan.Entity;
using telsaVan.Business;
using telsaVan.Interface;
namespace telsaVan
{	
	public partial class UC_Messages : UserControl, I_Messages
	{
        #region Zmienne globalne

        /// <summary>
        /// Created once in the constructor and reused for every reload.
        /// </summary>
        private readonly ClP_Messages vrcPresenter; //referencja do presentera
        /// <summary>
        /// Nothing in this class assigns this list. FillForm relies on the presenter's GetMessages
        /// having filled it through the I_Messages view.
        /// </summary>
        public List<ClE_Message> MessagesList { get; set; } //lista z wiadomościami
        
        #endregion

        #region Konstruktor
        public UC_Messages()
		{
			InitializeComponent();
            //inicjacja zmiennych globalnych
            vrcPresenter = new ClP_Messages(this);
            //pobierz treści wiadomości
            try
            {
                // Loading errors are caught and shown, so the control is still created with empty
                // lists.
                vrcPresenter.GetMessages(); 
                FillForm(); //uzupełnij formatkę
            }
            catch (Exception vlEx)
            {
                Cl_Common.DisplayError(vlEx); //wyświetl błąd
            }
		}

        #endregion

        #region Metody
        //uzupełnij formatkę
        internal void FillForm()
        {
            // Messages whose Read value is neither 0 nor 1 get no row in any list.
            foreach (var vlMessage in MessagesList) //przejdź po liście wiadomości
            {
                if (vlMessage.Read == 0)
                {
                    // Excerpts are cut to 33 characters only when the text is longer than 34. A
                    // 40-character text shows its first 33 characters, while a 34-character text
                    // is kept whole.
                    var vlUCNewMessage = new UC_MessageItem(vlMessage.MessageId, vlMessage.SendDate, vlMessage.MessageText.Length > 34 ? vlMessage.MessageText.Substring(0, 33) : vlMessage.MessageText, vlMessage.UserName);
                    // A second row instance is needed because a WPF element can sit in only one
                    // parent, so the "all" list cannot share the row placed in the unread or read
                    // list.
                    var vlUCNewMessage2 = new UC_MessageItem(vlMessage.MessageId, vlMessage.SendDate, vlMessage.MessageText.Length > 34 ? vlMessage.MessageText.Substring(0, 33) : vlMessage.MessageText, vlMessage.UserName);
                    lbxMessagesUnread.Items.Add(vlUCNewMessage);
                    lbxMessagesAll.Items.Add(vlUCNewMessage2);
                }
                else if (vlMessage.Read == 1)
                {
                    var vlUCNewMessage = new UC_MessageItem(vlMessage.MessageId, vlMessage.SendDate, vlMessage.MessageText.Length > 34 ? vlMessage.MessageText.Substring(0, 33) : vlMessage.MessageText, vlMessage.UserName);
                    var vlUCNewMessage2 = new UC_MessageItem(vlMessage.MessageId, vlMessage.SendDate, vlMessage.MessageText.Length > 34 ? vlMessage.MessageText.Substring(0, 33) : vlMessage.MessageText, vlMessage.UserName);
                    lbxMessagesRead.Items.Add(vlUCNewMessage);
                    lbxMessagesAll.Items.Add(vlUCNewMessage2);
                }
            }
        }


        //usuń wiadomość
        internal void DeleteMessage(int vrpMessageId, UC_MessageItem vrpMessage)
        {
            //usuń wiadomość
            ClM_Messages.DeleteMessage(vrpMessageId);

            //przeładuj listy wiadomości
            lbxMessagesAll.Items.Clear();
            // FillForm only adds rows, so without this clearing every reload would duplicate the
            // entries.
            lbxMessagesRead.Items.Clear();
            lbxMessagesUnread.Items.Clear();
            vrcPresenter.GetMessages();
            FillForm();

            //wyświetl info
            var vlDialog = new W_Dialog(E_DialogType.Info, "Usunięto wiadomość.", "Usuń");
            vlDialog.ShowDialog();
        }

        #endregion

        #region Metody zdarzeń

        /// <summary>
        /// Uses the same single-message ClM_Messages.DeleteMessage call but passes 0 as the id,
        /// then reloads the lists exactly as DeleteMessage does.
        /// </summary>
        private void imgDelete_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            //usuń wiadomości
            ClM_Messages.DeleteMessage(0);
            //przeładuj listy wiadomości
            lbxMessagesAll.Items.Clear();
            lbxMessagesRead.Items.Clear();
            lbxMessagesUnread.Items.Clear();
            vrcPresenter.GetMessages();
            FillForm();

            //wyświetl info
            var vlDialog = new W_Dialog(E_DialogType.Info, "Usunięto wiadomości.", "Usuń");
            vlDialog.ShowDialog(); 
        }

        private void imgAdd_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Opens W_Message with true and id 0, while viewing an existing message passes false
            // and its id. Owner is set to the main window.
            var vlMessage = new W_Message(true, 0);
            vlMessage.Owner = Application.Current.MainWindow;
            vlMessage.ShowDialog();
        }

        #endregion
	}
}
