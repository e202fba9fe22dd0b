using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using telsaVan.Utilities;
using telsaVan.View;

namespace telsaVan
{	
	public partial class UC_SurveyListItem : UserControl
	{
        private readonly int vrcSurveyId;

        public UC_SurveyListItem(int vrpSurevyId)
		{
			InitializeComponent();

            vrcSurveyId = vrpSurevyId;
		}

        public int SurveyId
        {
            get { return vrcSurveyId; }
        }

        #region Metody zdarzeń
        /// <summary>
        /// Removal is left to the enclosing UC_Reports, which receives this item itself; if there
        /// is no such parent the call throws.
        /// </summary>
        private void btnDelete_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            //usuń ankietę
            Cl_Common.FindParent<UC_Reports>(this).SurveyRemove(this);
        }
        private void btnEdit_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            //edytuj ankietę
            var vlDialog = new W_Survey(vrcSurveyId);
            vlDialog.Owner = Application.Current.MainWindow; //ustawiam ownera, dzięki czemu dialog okna wywołującego jest szary kiedy okno jest w trybie dialogu
            vlDialog.ShowDialog();
        }
        private void btnResult_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            //pokaż statystyki dla danej ankiety
            var vlDialog = new W_SurveyResult(vrcSurveyId);
            // The result window header takes the name currently shown in this row, not a value
            // loaded by id.
            vlDialog.txtDialogHeader.Text = txtSurveyName.Text;
            vlDialog.Owner = Application.Current.MainWindow; //ustawiam ownera, dzięki czemu dialog okna wywołującego jest szary kiedy okno jest w trybie dialogu
            vlDialog.ShowDialog();
        }
        #endregion
    }
}
