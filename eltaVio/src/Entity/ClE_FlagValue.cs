/*
 * Plain record attaching a flag and its text to an object within a group.
 */
namespace eltaVio.Entity
{
    public class ClE_FlagValue
    {
        public int GroupId { get; set; }
        public int ObjectId { get; set; }
        public int FlagId { get; set; }
        public string Text { get; set; }
        public short SyncType { get; set; }
    }
}
