using System;

namespace telsaVan.Entity
{
    /// <summary>
    /// Encja reprezentujaca filltry raportow sprzedaży
    /// </summary>
    public class ClE_ReportFilter
    {
        /// <summary>
        /// Identyfikator filtruy
        /// </summary>
        public int FilterId { get; set; }
        /// <summary>
        /// Identyfikator raportu
        /// </summary>
        public int ReportId { get; set; }
        /// <summary>
        /// Typ filtra
        /// </summary>
        public string Type { get; set; }
        /// <summary>
        /// Nazwa filtra
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Obowiazkowy
        /// </summary>
        public short Required { get; set; }
        /// <summary>
        /// Typ pozycji filtra 
        /// </summary>
        public short FilterType { get; set; }
        /// <summary>
        /// Klucz dla filtra
        /// </summary>
        public string Key { get; set; }
    }
}
