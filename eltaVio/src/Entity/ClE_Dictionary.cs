/*
 * Data holder for a dictionary definition: symbol, name, description, type, program id, activity,
 * timestamp and SyncType. Translated, SimpleRel and Active are shorts.
 */
using System;

namespace eltaVio.Entity
{
    public class ClE_Dictionary
    {
        public int Id { get; set; }
        public string Symbol { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int Type { get; set; }
        public short Translated { get; set; }
        public short SimpleRel { get; set; }
        public int ProgramId { get; set; }
        public short Active { get; set; }
        public DateTime Timestamp { get; set; }
        public short SyncType { get; set; }

        /// <summary>
        /// Sets nothing, so every property keeps its default until it is assigned.
        /// </summary>
        public ClE_Dictionary()
        {}
    }
}
