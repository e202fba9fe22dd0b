namespace elmeTia.SystemInterfaces.Document.Utilities.MultiDocumentSaver
{
    /// <summary>
    /// Intefejs stanowi fasadę dla modułu do zapisu dokumentów.
    /// </summary>
    public interface I_MultiDocumentSaver
    {
        /// <summary>
        /// Dodaj dokument do kolejki.
        /// </summary>
        /// <param name="vrpDocument">Dokument do zapisania.</param>
        void AddDocumentToQueue(I_Document vrpDocument);
        
        /// <summary>
        /// Zapisz dodane dokumenty.
        /// </summary>
        void SaveDocuments();
    }
}
