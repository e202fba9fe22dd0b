/*
 * Holds one state of a scenario, linked by ScenarioId, with its position and percentage.
 */
using System;

namespace calbeNo.Entity
{
    public class ClE_ScenarioState
    {
        public int Id { get; set; }
        public String Name { get; set; }
        public int ScenarioId { get; set; }
        public int Order { get; set; }
        public int Percentage { get; set; }
        /// <summary>
        /// CreateOrderDocument and End are Int16 flags rather than bool.
        /// </summary>
        public Int16 CreateOrderDocument { get; set; }
        public Int16 End { get; set; }
        public Int16 SyncType { get; set; }
    }
}
