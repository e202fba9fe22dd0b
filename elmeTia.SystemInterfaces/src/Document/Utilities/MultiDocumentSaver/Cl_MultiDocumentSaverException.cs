using System;
using System.Collections.Generic;
using System.Linq;

namespace elmeTia.SystemInterfaces.Document.Utilities.MultiDocumentSaver
{
    /// <summary>
    /// Wyjąek obsługujący moduł do zapisu dokumentów.
    /// </summary>
	public class Cl_MultiDocumentSaverException : Exception
    {
        #region Konstruktory
        /// <summary>
        /// Konstruktor.
        /// </summary>
		public Cl_MultiDocumentSaverException()
            : base()
        {
            // Every constructor without a handler list sets an empty sequence so callers can
            // enumerate DocumentExceptionHandlers without a null check.
            DocumentExceptionHandlers = Enumerable.Empty<Cl_DocumentExceptionHandler>();
        }

        /// <summary>
        /// Konstruktor.
        /// </summary>
        /// <param name="message">Komunikat operacji.</param>
        public Cl_MultiDocumentSaverException(string message)
            : base(message)
        { 
            DocumentExceptionHandlers = Enumerable.Empty<Cl_DocumentExceptionHandler>();
        }

        /// <summary>
        /// Konstruktor.
        /// </summary>
        /// <param name="message">Komunikat operacji.</param>
        /// <param name="innerException">Wyjątek wewnętrzny.</param>
        public Cl_MultiDocumentSaverException(string message, Exception innerException)
            : base(message, innerException)
        {
            DocumentExceptionHandlers = Enumerable.Empty<Cl_DocumentExceptionHandler>();
        }

        /// <summary>
        /// Konstruktor.
        /// </summary>
        /// <param name="message">Komunikat opreacji.</param>
        /// <param name="innerException">Wyjątek wewnętrzny.</param>
        /// <param name="vrpDocumentExceptionHandler">Przechwycone wyjątki dokumentów.</param>
        public Cl_MultiDocumentSaverException(string message, Exception innerException, IEnumerable<Cl_DocumentExceptionHandler> vrpDocumentExceptionHandler)
            : base(message, innerException)
        {
            // The sequence passed in is stored as is and can be null; in the saver it lists
            // documents whose rollback delete failed, and is empty when every rollback succeeded.
            DocumentExceptionHandlers = vrpDocumentExceptionHandler;
        }
        #endregion

        #region Private Props
        /// <summary>
        /// Enumeracja obsługi wyjątku dokumentów.
        /// </summary>
		public IEnumerable<Cl_DocumentExceptionHandler> DocumentExceptionHandlers { get; private set; } 
        #endregion
    }
}
