/*
 * Holds one integer per document kind: order, invoice, Reicept, NamedReicept, offer and delivery
 * note, plus seven more under short codes. Nothing links or checks these values.
 */
namespace eltaVio.Entity
{
    public class ClE_DocCategories
    {
        public int Order { get; set; }
        public int Invoice { get; set; }
        public int Reicept { get; set; }
        public int NamedReicept { get; set; }
        public int Offer { get; set; }
        public int DeliveryNote { get; set; }

        public int KP { get; set; }
        public int KW { get; set; }
        public int MM { get; set; }
        public int PZ { get; set; }
        public int PW { get; set; }
        public int RW { get; set; }
        public int IWc { get; set; }
    }
}
