/*
 * Plain record of one customer phone: type, number and name, with Fax and Default stored as shorts
 * rather than bools.
 */
namespace eltaVio.Entity
{
    public class ClE_Phone
    {
        public int PhoneType { get; set; }
        public string PhoneNo { get; set; }
        public int Id { get; set; }
        public int CustomerId { get; set; }
        public short Fax { get; set; }
        public string  Name { get; set; }
        public short  Default { get; set; }
            
                
    }
}
