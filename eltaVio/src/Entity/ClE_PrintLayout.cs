/*
 * A named print layout with an Int16 Type and raw Worker bytes.
 */
using System;

namespace eltaVio.Entity
{
    public class ClE_PrintLayout
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public Int16 Type { get; set; }
        public byte[] Worker { get; set; }
    }
}
