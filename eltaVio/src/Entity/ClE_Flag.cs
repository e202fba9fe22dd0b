/*
 * Plain record of a flag: its id, number, text, object type and SyncType.
 */
namespace eltaVio.Entity
{
    public class ClE_Flag
    {
        public int Id { get; set; }
        public int Number { get; set; }
        public string Text { get; set; }
        public int ObjectType { get; set; }
        public short SyncType { get; set; }
    }
}
