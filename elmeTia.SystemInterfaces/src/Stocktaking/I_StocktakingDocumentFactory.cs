/*
 * Covers partial stocktaking documents only: create, add a position by system product id, load by
 * id or from a supplied object, show, save, delete and print. The warehouse id on creation
 * defaults to 0, and show and print default their flag to true, matching I_DocumentFactory.
 */
using System;

namespace elmeTia.SystemInterfaces.Stocktaking
{
    public interface I_StocktakingDocumentFactory : IDisposable
    {
        I_StocktakingDocument CreatePartialStocktakingDocument(int vrpWarehouseId = 0);
        I_StocktakingDocumentPosition AddPositionToPartialStocktakingDocument(I_StocktakingDocument vrpStocktakingDocument, int vrpSystemProductId);
        I_StocktakingDocument LoadPartialStocktakingDocument(int vrpPartialStocktakingDocumentId);
        I_StocktakingDocument LoadPartialStocktakingDocument(object vrpPartialStocktakingDocument);
        void ShowPartialStocktakingDocument(int vrpPartialStocktakingDocumentId, bool vrpShowOnly = true);
        void ShowPartialStocktakingDocument(I_StocktakingDocument vrpPartialStocktakingDocument, bool vrpShowOnly = true);
        void SavePartialStocktakingDocument(I_StocktakingDocument vrpPartialStocktakingDocument);
        void DeletePartialStocktakingDocument(I_StocktakingDocument vrpPartialStocktakingDocument);
        void PrintPartialStocktakingDocument(I_StocktakingDocument vrpStocktakingDocument, bool vrpShowUI = true);
    }
}
