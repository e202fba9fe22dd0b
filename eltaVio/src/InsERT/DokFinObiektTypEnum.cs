/*
 * An int enum numbered 1 to 4; its default value 0 names no member.
 */
namespace InsERT
{
    public enum DokFinObiektTypEnum : int
    {
        
        gtaDokFinObiektKontrahent = 1,
        
        gtaDokFinObiektPracownik = 2,
        
        gtaDokFinObiektInstytucja = 3,
        
        gtaDokFinObiektWspolnik = 4,
    }
}
