/*
 * Data holder for one value of a dictionary, tied to its parent by DictionaryId. It holds a
 * symbol, name and description, an object id and type, an Active short, three free text slots, one
 * integer slot, a timestamp and SyncType.
 */
using System;

namespace eltaVio.Entity
{
    public class ClE_DictionaryValue
    {
        public int Id { get; set; }
        public int DictionaryId { get; set; }
        public string Symbol { get; set; }
        public string Name { get; set; }
        public string Decription { get; set; }
        public int ObId { get; set; }
        public short ObType { get; set; }
        public short Active { get; set; }
        public string Txt1 { get; set; }
        public string Txt2 { get; set; }
        public string Txt3 { get; set; }
        public int Int1 { get; set; }
        public DateTime Timestamp { get; set; }
        public short SyncType { get; set; }
    }
}
