/*
 * Saves queued documents as one all-or-nothing batch through an I_DocumentFactory.
 * AddDocumentToQueue only enqueues. SaveDocuments saves in queue order and pushes each success
 * onto a stack; on the first failure it deletes the saved documents newest first, then throws
 * Cl_MultiDocumentSaverException carrying the original error and any delete failures. The queue is
 * emptied whether or not the batch succeeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace elmeTia.SystemInterfaces.Document.Utilities.MultiDocumentSaver
{
    /// <summary>
    /// Klasa stanowi referencyjną implementację zapisu dokumentów dodanych do kolejki.
    /// </summary>
    public class Cl_SampleMultiDocumentSaver : I_MultiDocumentSaver
    {
        private readonly I_DocumentFactory vrcDocumentFactory;
        private readonly Queue<I_Document> vrcDocumentsToSave = new Queue<I_Document>();
        /// <summary>
        /// Holds the documents saved in the current call; a stack makes rollback delete them in
        /// reverse save order.
        /// </summary>
        private readonly Stack<I_Document> vrcSavedDocuments = new Stack<I_Document>();

        /// <summary>
        /// Konstruktor.
        /// </summary>
        /// <param name="vrpDocumentFactory">Fabryka dokumentów.</param>
        public Cl_SampleMultiDocumentSaver(I_DocumentFactory vrpDocumentFactory)
        {
            vrcDocumentFactory = vrpDocumentFactory;
        }

        /// <summary>
        /// Dodaj dokument do kolejki.
        /// </summary>
        /// <param name="vrpDocument">Dokument do dodania.</param>
        public void AddDocumentToQueue(I_Document vrpDocument)
        {
            vrcDocumentsToSave.Enqueue(vrpDocument);
        }

        /// <summary>
        /// Zapisz dokumenty z kolejki.
        /// </summary>
        /// <exception cref="Cl_MultiDocumentSaverException">
        /// Wystąpił podczas zapisu dokumentów.
        /// </exception>
        public void SaveDocuments()
        {
            vrcSavedDocuments.Clear();
            try
            {
                I_Document myDocument = null;
                
                try
                {
                    // Iterating a snapshot lets the loop dequeue from the live queue without
                    // invalidating its enumerator; each pass dequeues exactly one document.
                    foreach (var myVariable in vrcDocumentsToSave.ToList())
                    {
                        myDocument = vrcDocumentsToSave.Dequeue();
                        vrcDocumentFactory.SaveDocument(myDocument);
                        vrcSavedDocuments.Push(myDocument);
                    }
                }
                catch (Exception vrlException)
                {
                    // For example, with queue A, B, C, if A and B save and C throws, the stack
                    // holds B over A, so B is deleted, then A, and the message names C.
                    var myDocumentFactoryException = DeleteUnnecessaryDocuments();

                    throw new Cl_MultiDocumentSaverException(string.Format("Wystąpił błąd podczas zapisu dokumentu {0}. Nie wygenerowano żadnego dokumentu."
                        , myDocument.FullNumber), vrlException, myDocumentFactoryException);
                }
            }
            finally
            {
                // Runs on success and failure alike, so a failed batch is not retried by a later
                // call.
                vrcDocumentsToSave.Clear();
            }
        }

        IEnumerable<Cl_DocumentExceptionHandler> DeleteUnnecessaryDocuments()
        {
            var myOccurredExceptions = new List<Cl_DocumentExceptionHandler>();
            
            foreach (var myDocument in vrcSavedDocuments.ToList())
            {
                I_Document myPopedDocument = null;
                
                try
                {
                    myPopedDocument = vrcSavedDocuments.Pop();
                    vrcDocumentFactory.DeleteDocument(myPopedDocument);
                }
                catch (Exception myException)
                {
                    // A failed delete is recorded with its document and the loop moves on, so one
                    // failure does not stop the remaining deletions.
                    myOccurredExceptions.Add(new Cl_DocumentExceptionHandler(myPopedDocument, myException)); 
                }
            }

            return myOccurredExceptions;
        }
    }
}
