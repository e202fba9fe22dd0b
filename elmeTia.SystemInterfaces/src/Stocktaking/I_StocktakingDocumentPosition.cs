/*
 * Declares a disposable stocktaking line whose product, unit, number and QuantityByComputer are
 * read-only, while QuantityOnWarehouse and Price can be set.
 */
using System;
using elmeTia.SystemInterfaces.ObjectField;

namespace elmeTia.SystemInterfaces.Stocktaking
{
    public interface I_StocktakingDocumentPosition : IDisposable
    {
        int Id { get; }
        int SystemProductId { get; }
        string UoM { get; }
        int No { get; }
        decimal QuantityByComputer { get; }
        decimal QuantityOnWarehouse { get; set; }
        decimal Price { get; set; }
        I_ObjectField StocktakingPositionField { get; }
    }
}
