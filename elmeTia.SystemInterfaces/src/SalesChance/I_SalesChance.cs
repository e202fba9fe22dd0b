/*
 * Declares a disposable sales chance with its offer, settable scenario and stage ids, and field
 * access.
 */
using System;
using elmeTia.SystemInterfaces.ObjectField;

namespace elmeTia.SystemInterfaces.SalesChance
{
    public interface I_SalesChance : IDisposable
    {
        int Id { get; }
        I_Offer Offer { get; }
        int ScenarioId { get; set; }
        int StageId { get; set; }
        I_ObjectField SalesChanceField { get; }
    }
}
