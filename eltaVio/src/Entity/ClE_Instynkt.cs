/*
 * Plain record of a source id, a level, entry text and a rank.
 */
namespace eltaVio.Entity
{
    public class ClE_Instynkt
    {
        public int SourceId { get; set; }
        public int Level { get; set; }
        public string Entry { get; set; }
        public int Rank { get; set; }
    }
}
