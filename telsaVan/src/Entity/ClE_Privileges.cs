namespace telsaVan.Entity
{
    /// <summary>
    /// Uprawnienia użytkownika
    /// </summary>
    public class ClE_Privileges
    {
        /// <summary>
        /// Kategorie wystawiania dokumentów
        /// </summary>
        public string Documents { get; set; }
        /// <summary>
        /// Licencje udrzątkownika
        /// </summary>
        public ClE_Licence Licences { get; set; }
        /// <summary>
        /// Wybór indywidualnego produktu 
        /// </summary>
        public bool OneTimeProduct { get; set; }
    }
}
