/*
 * Declares the operations on documents: one creation method per document kind, position editing,
 * linking to a base document, loading, showing, saving, simulated saving, printing, recalculation
 * and deletion. Cl_SampleMultiDocumentSaver uses SaveDocument to save a batch and DeleteDocument
 * to roll it back.
 */
using System;

namespace elmeTia.SystemInterfaces.Document
{
    public interface I_DocumentFactory : IDisposable
    {
        /// <summary>
        /// The warehouse argument defaults to 0, so callers may omit it; how 0 is resolved is left
        /// to the implementation.
        /// </summary>
        I_Document CreateSalesOrder(int vrpWarehouseId = 0);
        I_Document CreatePucharseOrder(int vrpWarehouseId = 0);
        I_Document CreateWarehouseShipment(int vrpWarehouseId = 0);
        I_Document CreateSalesInvoice(int vrpWarehouseId = 0);
        I_Document CreateBillOfSale(int vrpWarehouseId = 0);
        I_Document CreateNamedBillOfSale(int vrpWarehouseId = 0);
        I_Document CreateWarehouseReceipt(int vrpWarehouseId = 0);
        I_Document CreateDefinableDocument(int vrpDefinableDocumentId, int vrpWarehouseId = 0);
        /// <summary>
        /// Metoda tworzy objekt typu MM
        /// </summary>
        /// <param name="vrpSourceWarehouseId">Id magazynu źródłowego</param>
        /// <param name="vrpDestinationWarehouseId">id magazynu docelowego</param>
        /// <returns></returns>
        I_Document CreateTransferOrder(int vrpSourceWarehouseId, int vrpDestinationWarehouseId);
        /// <summary>
        /// Unlike the creation methods above, these three take the warehouse id with no default.
        /// </summary>
        I_Document CreateReceiveNote(int vrpWarehouseId);
        I_Document CreateIssueNote(int vrpWarehouseId);
        I_Document CreatePartialFinalSalesInvoice(int vrpWarehouseId);
        /// <summary>
        /// Returns the new position, whose quantity, price and other settable values can then be
        /// filled in before saving.
        /// </summary>
        I_DocumentPosition AddPositionToDocument(I_Document vrpDocument, int vrpSystemProductId);
        void BasedOnAnotherDocument(I_Document vrlChildDocument, int vrpBaseDocumentId);
        void RemovePositionFromDocument(I_Document vrpDocument, I_DocumentPosition vrpPosition);

        I_Document LoadDocument(int vrpDocumentId);

        /// <summary>
        /// Metoda wczytuje dokument do moduły oraz zwraca referencję tjego objektu
        /// </summary>
        /// <param name="vrpDocument">Dokument dostarczony przez portal</param>
        /// <returns>Dokument w module</returns>
        I_Document LoadDocument(object vrpDocument);

        /// <summary>
        /// vrpShowOnly defaults to true, as does vrpShowUI in PrintDocument.
        /// </summary>
        void ShowDocument(int vrpDocumentid, bool vrpShowOnly = true);
        void ShowDocument(I_Document vrpDocument, bool vrpShowOnly = true);


        void SaveDocument(I_Document vrpDocument);

        void DeleteDocument(I_Document vrpDocument);

        void SimulationSaveDocument(I_Document vrpDocument);
        
        void PrintDocument(I_Document vrpDocument, bool vrpShowUI = true);

        void RecalculateDocument(I_Document vrpDocument);
    }
}
