/*
 * Holds a survey for a visit and customer, with its body as an XML string, realisation date, note
 * and name.
 */
using System;

namespace calbeNo.Entity
{
    public class ClE_Survey
    {
        public String XML { get; set; }
        public int Id { get; set; }
        public int VisitId { get; set; }
        public int CustomerId { get; set; }
        public DateTime RealisationDate { get; set; }
        public String Note { get; set; }
        public String Name { get; set; }
    }
}
