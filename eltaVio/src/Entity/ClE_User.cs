/*
 * One user's name, symbol, address parts and email, plus a list of ClE_Phone entries.
 */
using System.Collections.Generic;

namespace eltaVio.Entity
{
    public class ClE_User
    {
        public int Us_Id { get; set; }
        public string Name { get; set; }
        public string Symbol { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Street { get; set; }
        public string StreetNumber { get; set; }
        public string Housenumber { get; set; }
        public string City { get; set; }
        public string PostalCode { get; set; }
        public string Email { get; set; }
        /// <summary>
        /// Phones has no initializer, so it stays null until assigned; code that adds to it has to
        /// create the list first.
        /// </summary>
        public List<ClE_Phone> Phones { get; set; }
    }
}
