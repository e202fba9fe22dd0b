/*
 * Data holder for one customer address. It is tied to its customer by CustomerId and holds the
 * type, the name parts, the postal parts, an email and a phone. Default, Active and OperationType
 * are bytes rather than bools, so readers compare them as numbers.
 */
using System;

namespace eltaVio.Entity
{
    public class ClE_CustomerAddress
    {
        public int Id { get; set; }
        public int CustomerId { get; set; }
        public int Type { get; set; }
        public byte Default { get; set; }
        public string Symbol { get; set; }
        public string Name { get; set; }
        public string NameFull { get; set; }
        public string Street { get; set; }
        public string House { get; set; }
        public string Appart { get; set; }
        public string PostalCode { get; set; }
        public string PostName { get; set; }
        public string City { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public byte Active { get; set; }
        public int IdSys { get; set; }
        public System.DateTime Timestmap { get; set; }
        public byte OperationType { get; set; }
    }
}
