/*
 * Position record for a user: decimal coordinates, a long timestamp, a name, a colour, and a
 * linked document's number and id, plus DatesDocuments as ClE_DictionaryObject entries.
 */
using System.Collections.Generic;

namespace telsaVan.Entity
{
    public class ClE_Location
    {
        public int UserId { get; set; }
        public decimal Longtitude { get; set; }
        public decimal Latitude { get; set; }
        public long Timestamp { get; set; }
        public string Name { get; set; }
        public string DocumentNumber { get; set; }
        public int DocumentId { get; set; }
        public string Color { get; set; }
        public List<ClE_DictionaryObject> DatesDocuments { get; set; } 
    }
}
