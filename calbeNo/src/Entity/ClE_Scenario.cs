/*
 * Internal holder for a scenario's id, name and sync type, visible only in its assembly.
 */
using System;

namespace calbeNo.Entity
{
    class ClE_Scenario
    {
        public int Id { get; set; }
        public String Name { get; set; }
        public Int16 SyncType { get; set; }
    }
}
