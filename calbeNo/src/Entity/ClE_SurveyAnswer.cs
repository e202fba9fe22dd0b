/*
 * Holds one answer text for the survey given by SurveyId, with its customer, visit, note and
 * realisation date.
 */
using System;

namespace calbeNo.Entity
{
    public class ClE_SurveyAnswer
    {
        public int Id { get; set; }
        public int SurveyId { get; set; }
        public String Answer { get; set; }
        public DateTime RealisationDate { get; set; }
        public String Note { get; set; }
        public int CustomerId { get; set; }
        public int VisitId { get; set; }
    }
}
