/*
 * Print layout record: id, name, short type, a byte array in Worker, a path, and two user ids,
 * PrintUserId and UserID.
 */
using System;

namespace telsaVan.Entity
{
    public class ClE_PrintLayout
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public short Type { get; set; }
        public byte[] Worker { get; set; }
        public int PrintUserId { get; set; }
        public int UserID { get; set; }
        public string Path { get; set; }
    }
}
