namespace telsaVan.Interface
{
    /// <summary>
    /// Interface dla obsługi formularza dodawania/modyfikowania zestawienia
    /// </summary>
    public interface I_AddOrEditReport
    {
        /// <summary>
        /// Pobranie lub ustawienie nazwy zestawienia
        /// </summary>
        string ReportName
        {
            // The name of the report.
            get;
            // Set when the form is filled for editing.
            set;
        }
        /// <summary>
        /// Pobranie lub ustawienie zapytania SQL definiującego zestawienie
        /// </summary>
        string Sql
        {
            // The SQL query that defines the report.
            get;
            // The SQL is held as text.
            set;
        }
        /// <summary>
        /// Pobranie lub ustawienie typu zestawienia
        /// </summary>
        int PatternType
        {
            // An int here, whereas I_PrintPattern.PatternType is a short.
            get;
            // Set from the report's definition.
            set;
        }
        /// <summary>
        /// Pobranie lub ustawienie klucza w definicji zestawienia
        /// </summary>
        string XKey
        {
            // The key used in the report definition.
            get;
            // Works together with XLabel.
            set;
        }
        /// <summary>
        /// Pobranie lub ustawienie Etykiety klucza w definicji zestawienia
        /// </summary>
        string XLabel
        {
            // The label for XKey.
            get;
            // Set together with XKey.
            set;
        }
        /// <summary>
        /// Pobranie lub ustawienie filtra zastosowanego w definicji zestawienia
        /// </summary>
        string ReportFilter
        {
            // Paired with ReportValue.
            get;
            // Stored as a string.
            set;
        }
        /// <summary>
        /// Pobranie lub ustawienie wartości dla filtra zastosowanego w definicji zestawienia
        /// </summary>
        string ReportValue
        {
            // The value applied through ReportFilter.
            get;
            // Set together with ReportFilter.
            set;
        }
        /// <summary>
        /// Pobranie identyfikatora zestawienia
        /// </summary>
        int ReportID
        {
            // Read-only, so the form cannot change which report it edits.
            get;
        }
    }
}
