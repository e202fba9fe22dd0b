using telsaVan.Utilities;

namespace telsaVan.Interface
{
    /// <summary>
    /// Interface dla obsługi formularza dodawania/modyfikacji szablonu wydruku
    /// </summary>
    public interface I_PrintPattern
    {
        /// <summary>
        /// Pobranie identyfikatora szablonu wydruku
        /// </summary>
        int PatternID
        {
            // Read-only. It identifies the pattern being edited.
            get;
        }
        /// <summary>
        /// Pobranie lub ustawienie nazwy szablonu
        /// </summary>
        string PatternName
        {
            // The name of the pattern.
            get;
            // Set when the form is filled.
            set;
        }
        /// <summary>
        /// Pobranie lub ustawienie typu szablonu
        /// </summary>
        short PatternType
        {
            // A short holding an E_PrintLayoutTypes value. Negative values are the text variants.
            get;
            // Values outside the enum are not rejected by the type.
            set;
        }
        /// <summary>
        /// Pobranie lub ustawienie ścieżki do szablonu
        /// </summary>
        string PatternPath
        {
            // The path to the pattern file.
            get;
            // Stored as text.
            set;
        }
    }
}
