/*
 * Creates, loads (by id or from a supplied object) and saves sales chances. A position is added by
 * system product id, which returns the new I_DocumentPosition, and is removed by passing that
 * position back.
 */
using System;
using elmeTia.SystemInterfaces.Document;

namespace elmeTia.SystemInterfaces.SalesChance
{
    public interface I_SalesChanceFactory : IDisposable
    {
        I_SalesChance CreateSalesChance();
        I_SalesChance LoadSalesChance(int vrpSalesChanceId);
        I_SalesChance LoadSalesChance(object vrpSalesChance);
        void SaveSalesChance(I_SalesChance vrpSalesChance);
        I_DocumentPosition AddPositionToSalesChance(I_SalesChance vrpSalesChance, int vrpSystemProductId);
        void RemovePositionFromSalesChance(I_SalesChance vrpSalesChance, I_DocumentPosition vrpPosition);
    }
}
