using System.Collections.Generic;
using System.ComponentModel;

namespace telsaVan.Entity
{
    /// <summary>
    /// Pozycja słownika (użytkownik, towar, magazyn, kontrahent...) pokazywana na listach z wyborem
    /// </summary>
    public class ClE_DictionaryObject : INotifyPropertyChanged
    {
        private string vrcPrimaryName;
        private bool vrcIsUsed;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Identyfikator obiektu
        /// </summary>
        public int ObjectId { get; set; }
        /// <summary>
        /// Nazwa główna (też tekst podsumowania "Wybrano x z y")
        /// </summary>
        public string PrimaryName
        {
            get { return vrcPrimaryName; }
            set { vrcPrimaryName = value; OnPropertyChanged("PrimaryName"); }
        }
        /// <summary>
        /// Nazwa dodatkowa
        /// </summary>
        public string SecondaryName { get; set; }
        /// <summary>
        /// Słownik, z którego pochodzi pozycja (np. "Products", "Warehouses")
        /// </summary>
        public string DicType { get; set; }
        /// <summary>
        /// Czy pozycja jest wybrana (wiązanie dwukierunkowe z polem wyboru)
        /// </summary>
        public bool IsUsed
        {
            get { return vrcIsUsed; }
            set { vrcIsUsed = value; OnPropertyChanged("IsUsed"); }
        }
        /// <summary>
        /// Lista pozycji słownika, do której należy pozycja podsumowania
        /// </summary>
        public List<ClE_DictionaryObject> Curr { get; set; }

        private void OnPropertyChanged(string vrpName)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(vrpName));
        }
    }
}
