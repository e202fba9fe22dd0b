using System.Windows.Controls;

namespace telsaVan
{
    /// <summary>
    /// Użytkownik na listach okna W_TargetUser (przypisanie użytkowników do celu sprzedażowego)
    /// </summary>
    public partial class UC_TargetUser : UserControl
    {
        private int vrcUserId;
        /// <summary>
        /// Identyfikator przypisania (tu_id); 0 gdy użytkownik nie jest jeszcze przypisany
        /// </summary>
        private int vrcTuId;

        public UC_TargetUser(int vrpUsId, string vrpUserName, int vrpTuId)
        {
            InitializeComponent();

            lblName.Content = vrpUserName;
            vrcUserId = vrpUsId;
            vrcTuId = vrpTuId;
        }

        public int TargetUserId
        {
            get { return vrcUserId; }
        }

        public int TuId
        {
            get { return vrcTuId; }
            set { vrcTuId = value; }
        }
    }
}
