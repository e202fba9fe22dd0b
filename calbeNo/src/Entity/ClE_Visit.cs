/*
 * Plain data holder for a visit or calendar entry, covering its time span, status, topic,
 * recurrence settings, customer, plain and HTML description, and caretaker.
 */
using System;
using System.Collections;

namespace calbeNo.Entity
{
    public class ClE_Visit
    {
        public int Id {get; set;}
        public DateTime Begin { get; set; }
        public DateTime End { get; set; }
        public String ResultText { get; set; }
        public String Localisation { get; set; }
        public int Status { get; set; }
        public String Topic { get; set; }
        public int Interval { get; set; }
        public int MontDay { get; set; }
        public int HowManyRepetitions { get; set; }
        public int SourceId { get; set; }
        public Int16 AllDay { get; set; }
        public String Color { get; set; }
        public int CustomerId { get; set; }
        public String Description { get; set; }
        public String Time { get; set; }
        /// <summary>
        /// Timestamp is a long, while Time is free text.
        /// </summary>
        public long Timestamp { get; set; }
        public Int16 WeekDays { get; set; }
        public String HtmlDesc { get; set; }
        public Int16 WorkDays { get; set; }
        public Int16 Type { get; set; }
        public int Caretaker { get; set; }
        /// <summary>
        /// Priority is a byte, so it holds 0 to 255.
        /// </summary>
        public byte Priority { get; set; }
        /// <summary>
        /// Customer is an untyped Hashtable, so its keys and value types are set by whatever fills
        /// it, not by this class.
        /// </summary>
        public Hashtable Customer { get; set; }
        public Int32 HowOften { get; set; }
        /// <summary>
        /// CycleEndDate is non-nullable, so it reads as DateTime.MinValue unless set.
        /// </summary>
        public DateTime  CycleEndDate { get; set; }
        public Int32 CycleType { get; set; }

    }
}
