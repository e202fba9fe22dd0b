/*
 * Plain data holders for report definitions, their filters and their values. The Buisness classes
 * fill them row by row from stored procedure readers and then turn them into Hashtables for JSON.
 * Properties that a null column left unset keep their defaults, 0 or null.
 */
using System;

namespace mimeRo.Entity
{
    public class ClE_Filter
    {
        public int FilterId { get; set; }        
        public int ReportId { get; set; }        
        /// <summary>
        /// Type selects the substitution rule in SqlStatementPrepare, such as KH, DAT, TXT or DEC.
        /// </summary>
        public string Type { get; set; }        
        public string Name { get; set; }        
        public short Required { get; set; }        
        /// <summary>
        /// ReportDataGet substitutes placeholders only from filters whose FilterType is 0.
        /// </summary>
        public short FilterType { get; set; }        
        public string Key { get; set; }
    }

    public class ClE_Report
    {
        public int Id { get; set; }        
        public string Name { get; set; }        
        public string X { get; set; }        
        public string XName { get; set; }        
        public short Type { get; set; }        
        public long Due { get; set; }
    }

    public class ClE_Value
    {
        public int ValueId { get; set; }        
        public int ReportId { get; set; }        
        public string Key { get; set; }        
        public string Name { get; set; }        
        public string Color { get; set; }        
        public int Order { get; set; }        
        public int Width { get; set; }        
        public short IsNumber { get; set; }
    }
}
