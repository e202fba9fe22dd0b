/*
 * Declares a disposable document line; product id, line number and service flags are read-only,
 * while quantity, price, discount, term and description can be set.
 */
using System;

namespace elmeTia.SystemInterfaces.Document
{
    public interface I_DocumentPosition: IDisposable
    {
        int Id { get; }
        int SystemProductId { get; }
        string UoM { get; set; }
        decimal Quantity { get; set; }
        decimal Price { get; set; }
        string Description { get; set; }
        bool IsDisposableService { get; }
        string DisposableServiceName { get; }
        int No { get; }
        decimal Discount { get; set; }
        int NetId { get; set; }
        DateTime Term { get; set; }
        decimal MeasureQuantity { get; set; }
        /// <summary>
        /// Same extra-field access as I_Document: OwnFields by Id or Symbol, PositionField by
        /// property name.
        /// </summary>
        Collection.Cl_BaseCollection<OwnField.I_OwnField> OwnFields { get; }
        ObjectField.I_ObjectField PositionField { get; }
        bool LineOwnFieldsWasSet { get; set; }
    }
}
