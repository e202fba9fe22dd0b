using System;

namespace elmeTia.SystemInterfaces.Document.Utilities.MultiDocumentSaver
{
    /// <summary>
    /// Klasa stanowi zbiór metod dostępu do dokumentu oraz obsługującego go wyjątku.
    /// </summary>
	public class Cl_DocumentExceptionHandler
    {
        /// <summary>
        /// Konstruktor.
        /// </summary>
        /// <param name="vrpDocument">Dokument do zapamiętania.</param>
        /// <param name="vrpException">Wyjątego obsługujący dokument.</param>
		public Cl_DocumentExceptionHandler(I_Document vrpDocument, Exception vrpException)
        {
            // Both values are stored as given; neither is checked for null.
            Document = vrpDocument;
            Exception = vrpException;
        }

        /// <summary>
        /// Dokument.
        /// </summary>
        public I_Document Document { get; private set; }
        /// <summary>
        /// Obsługujący dokument wyjątek.
        /// </summary>
        public Exception Exception { get; private set; }
    }
}
