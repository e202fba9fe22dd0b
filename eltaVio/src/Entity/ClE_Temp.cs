/*
 * Plain record of NzfId, a decimal Value, a DocNumber string and IoId.
 */
namespace eltaVio.Entity
{
    public class ClE_Temp
    {
        public int NzfId { get; set; }
        public decimal Value { get; set; }
        public string DocNumber { get; set; }
        public int IoId { get; set; }
    }
}
