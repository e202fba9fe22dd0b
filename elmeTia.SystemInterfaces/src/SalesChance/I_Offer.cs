/*
 * Declares a disposable offer exposing read-only document positions and name-based field access.
 */
using elmeTia.SystemInterfaces.Document;
using elmeTia.SystemInterfaces.ObjectField;
using System;
using System.Collections.Generic;


namespace elmeTia.SystemInterfaces.SalesChance
{
    public interface  I_Offer: IDisposable
    {
        IEnumerable<I_DocumentPosition> Positions { get; }
        I_ObjectField OfferField { get; }
    }
}
