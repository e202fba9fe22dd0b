/*
 * Data holder for a contact person at a customer, linked by CustomerId. It holds the position,
 * names, email, phone and messenger fields, a note, an address string, the date added and a byte
 * Primary flag.
 */
using System;

namespace eltaVio.Entity
{
    public class ClE_CustomerPerson
    {
        public int Id { get; set; }
        public int CustomerId { get; set; }
        public string Position { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string EMail { get; set; }
        public string Phone { get; set; }
        public string Skype { get; set; }
        public string GG { get; set; }
        public string CellPhone { get; set; }
        public string Note { get; set; }
        public System.DateTime DateAdd { get; set; }
        public string Address { get; set; }
        public byte Primary { get; set; }
    }
}
