/*
 * Holds a count paired with a 64-bit timestamp as settable properties.
 */
using System;

namespace MobileBase.Entity
{
    public class ClE_ChangesCount
    {
        #region properties
        public int Count { get; set; }
        public Int64 Timestamp { get; set; }
        #endregion
    }
}
