/*
 * Holds a failure entry's id, name and sync type as settable properties.
 */
using System;

namespace calbeNo.Entity
{
    public class ClE_Failiure
    {
        public int Id { get; set; }
        public String Name { get; set; }
        public Int16 SyncType { get; set; }
    }
}
