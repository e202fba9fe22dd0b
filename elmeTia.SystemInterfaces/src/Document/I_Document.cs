/*
 * Declares a disposable trade or warehouse document with header data and read-only positions. It
 * offers two ways to reach extra fields: an OwnFields collection keyed by Id or Symbol, and a
 * DocumentField indexer keyed by property name.
 */
using System;
using System.Collections.Generic;

namespace elmeTia.SystemInterfaces.Document
{
    public interface I_Document: IDisposable
    {
        int Id { get; }
        DateTime IssueDate { get; set; }
        DateTime DueDate { get; set; }
        int CategoryId { get; set; }
        string PersonIssuedName { get; set; }
        string Remarks { get; set; }
        int CustomerId { get; set; }
        int RecipientId { get; set; }
        E_DocumentStatus Status { get; set; }
        /// <summary>
        /// Type, subtype, warehouse and full number have no setter, so they are fixed by the
        /// implementation and cannot be changed through the interface.
        /// </summary>
        E_DocumentType DocumentType { get; }
        E_DocumentSubtype DocumentSubtype { get; }
        int WarehouseId { get; }
        string FullNumber { get;}
        string OriginalNumber { get; set; }
        string CurrencySymbol { get; set; }
        int SourceWarehouseId { get; set; }
        int DestinationWarehouseId { get; set; }
        bool AutoRecalculation { get; set; }
        decimal CurrencyRate { get; set; }
        DateTime CurrencyRateDate { get; set; }
        int[] SourceDocuments { get; }
        IEnumerable<I_DocumentPosition> Positions { get; }
        Collection.Cl_BaseCollection<OwnField.I_OwnField> OwnFields { get; }
        ObjectField.I_ObjectField DocumentField { get; }
        bool DocumentOwnFieldsWasSet { get; set; }
    }
}
