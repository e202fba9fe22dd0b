/*
 * An int enum with explicit, non-contiguous values in three runs, 17 to 20, 39 to 42 and 45 to 46.
 * The numbers must stay as written, and 0 names no member.
 */
namespace InsERT
{
    public enum DokFinTypEnum : int
    {
        
        gtaDokFinTypKP = 17,
        
        gtaDokFinTypKW = 18,
        
        gtaDokFinTypBP = 19,
        
        gtaDokFinTypBW = 20,
        
        gtaDokFinTypNal = 39,
        
        gtaDokFinTypZob = 40,
        
        gtaDokFinTypSplNal = 41,
        
        gtaDokFinTypSplZob = 42,
        
        gtaDokFinTypRozKursDodat = 45,
        
        gtaDokFinTypRozKursUjemn = 46,
    }
}
