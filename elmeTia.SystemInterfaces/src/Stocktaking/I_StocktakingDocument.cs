/*
 * Declares a disposable stocktaking document whose number, warehouse, status and type are
 * read-only. The named values are 52 and 53 for Type and 1 and 2 for Status.
 */
using System;
using System.Collections.Generic;
using elmeTia.SystemInterfaces.ObjectField;

namespace elmeTia.SystemInterfaces.Stocktaking
{
    public interface I_StocktakingDocument : IDisposable
    {
        int Id { get; }
        DateTime IssueDate { get; set;}
        string PersonIssuedName { get; set; }
        DateTime WarehouseDate { get; set; }
        string Remarks { get; set; }
        int WarehouseId { get;}
        string FullNumber { get; }
        E_StocktakingDocumentStatus Status { get; }
        E_StocktakingDocumentType Type { get; }
        IEnumerable<I_StocktakingDocumentPosition> Positions { get; } 
        I_ObjectField StocktakingField { get; }
    }
}
