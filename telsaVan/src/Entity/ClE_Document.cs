namespace telsaVan.Entity
{
    /// <summary>
    /// Dokument na urządzeniu 
    /// </summary>
    public class ClE_Document
    {
        /// <summary>
        /// Identyfikator sytemowy dokumentu
        /// </summary>
        public string NumberSys { get; set; }
        /// <summary>
        /// Numer dokumentu
        /// </summary>
        public string NumberMob { get; set; }
        /// <summary>
        /// Data dokumentu
        /// </summary>
        public string Date { get; set; }
        /// <summary>
        /// Klient
        /// </summary>
        public string Customer { get; set; }
        /// <summary>
        /// Pracownik
        /// </summary>
        public string Worker { get; set; }
        /// <summary>
        /// Produkt
        /// </summary>
        public string ProductName { get; set; }
        /// <summary>
        /// Ilość
        /// </summary>
        public string Amount { get; set; }
        /// <summary>
        /// Jednostka miary
        /// </summary>
        public string Unit { get; set; }
        /// <summary>
        /// Cena Netto
        /// </summary>
        public string NettoVal { get; set; }
        /// <summary>
        /// Cena brutto
        /// </summary>
        public string GrossVal { get; set; }
        /// <summary>
        /// Rabat
        /// </summary>
        public string Discount { get; set; }
    }
}
