/*
 * A pop-up list placed on a Bing Maps MapLayer at a given location, with one row per dictionary
 * object. Rows that have a PrimaryName show it as the document and store the object's id. Rows
 * without one show a placeholder text. Picking a row that has a document asks the UC_Locations
 * found by Cl_Common.FindParent to show that document. Close removes the control from its parent
 * MapLayer.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Maps.MapControl.WPF;
using telsaVan.Utilities;
using telsaVan.Entity;

namespace telsaVan
{
	public partial class UC_PushpinDialog : UserControl
	{
        public UC_PushpinDialog(List<ClE_DictionaryObject> vrpDatesDocuments, Location vrpLocation) //konstruktor z listą obiektów z słownika z artybutami
		{
            // The attached map position is set on the control itself, so the layer places the
            // dialog at the given location when it is added.
            MapLayer.SetPosition(this, vrpLocation);
            InitializeComponent();
            FillForm(vrpDatesDocuments);
		}

        //zamknij dialog
        internal void Close()
        {
            // Works only while the parent is a MapLayer, the container that the constructor
            // positions the control for.
            var vlParent = Parent as MapLayer;            
            vlParent.Children.Remove(this);
            
        }

        //wypełnij formatkę
        internal void FillForm(List<ClE_DictionaryObject> vrpData)
        {
            foreach (var vlItem in vrpData) //przejdź po wszystkich obiektach
            {
                var vlElem = new UC_PushpinDialogItem(); //nowy element
                // Whether a row counts as a document depends only on PrimaryName. SecondaryName is
                // used as the date in both cases.
                if (vlItem.PrimaryName != null)
                {
                    vlElem.txtDate.Text = vlItem.SecondaryName;
                    vlElem.txtDocument.Text = vlItem.PrimaryName;
                    vlElem.DocumentId = vlItem.ObjectId;
                }
                else
                {
                    // DocumentId is left unassigned here, which the selection handler treats as id
                    // 0.
                    vlElem.txtDate.Text = vlItem.SecondaryName;
                    vlElem.txtDocument.Text = "Brak dokumentu.";
                }
                lbxObjects.Items.Add(vlElem);
            }
        }


        #region Metody zdarzeń

        /// <summary>
        /// Selecting a row with DocumentId 0 clears the selection instead of opening anything.
        /// Setting SelectedIndex to -1 raises this event again with no selected item, which passes
        /// both checks and does nothing.
        /// </summary>
        private void lbxObjects_SelectionChanged(object sender, SelectionChangedEventArgs e) //wybierz element z listy - otwórz dokument
        {
            var vlSelectedElem = (UC_PushpinDialogItem)lbxObjects.SelectedItem;
            if (vlSelectedElem != null && vlSelectedElem.DocumentId == 0)
            {
                lbxObjects.SelectedIndex = -1;
                return;
            }
            if (vlSelectedElem != null)
            {
                //po kliknięciu elementu na liście PushpinDialog, pokazuj informacje z danego dokumentu
                var vlUCLocations = Cl_Common.FindParent<UC_Locations>(this); //szukaj najwyższego w hierarchii elementu UC_Locations
                if (vlUCLocations != null)
                {
                    vlUCLocations.InformationsShow(vlSelectedElem.DocumentId);
                }
            }
        }

        private void closeBtn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Close();
        }
        #endregion

    }
}
