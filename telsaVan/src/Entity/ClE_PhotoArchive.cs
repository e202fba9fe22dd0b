using System;

namespace telsaVan.Entity
{
    /// <summary>
    /// Archiwum zdjęć
    /// </summary>
    public class ClE_PhotoArchive
    {
        /// <summary>
        /// Identyfikator archiwum
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// Utworzone
        /// </summary>
        public DateTime StartDate { get; set; }
        /// <summary>
        /// Temat zdjęcia
        /// </summary>
        public string Topic { get; set; }
    }
}
