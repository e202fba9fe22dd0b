/*
 * Property bag for a calendar entry: a Begin–End span with comment, location, status and topic,
 * plus repetition settings such as interval, weekdays, month day, repetition type and count, and
 * an end date. It has no logic, so every field stays zero, false, null or DateTime.MinValue until
 * it is assigned.
 */
using System;

namespace eltaVio.Entity
{
    public class ClE_Calendar
    {
        public int Id { get; set; }
        public DateTime Begin { get; set; }
        public DateTime End { get; set; }
        public string Comment { get; set; }
        public string Localisation { get; set; }
        public int Status { get; set; }
        public string Topic { get; set; }
        public int Interval { get; set; }
        public int HowOften { get; set; }
        public Boolean Workdays { get; set; }
        public int Weekdays { get; set; }
        public int MontDay { get; set; }
        public Boolean CombinedDefinition { get; set; }
        public int DayOrder { get; set; }
        public int DayType { get; set; }
        public int Month { get; set; }
        public int RepetitionType { get; set; }
        public int HowManyRepetitions { get; set; }
        /// <summary>
        /// EndRepetition is a non-nullable DateTime, so an unset end reads as DateTime.MinValue,
        /// not null.
        /// </summary>
        public DateTime EndRepetition { get; set; }
        public short SyncType { get; set; }
    }
}
