/*
 * Maps nine integer codes to names. Members appear alphabetically rather than by value, and each
 * of 0 through 8 occurs exactly once, so every integer in that range has one name.
 */
namespace InsERT
{
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.InteropServices;
    
    public enum SubiektDokumentStatusEnum
    {
        gtaSubiektDokumentStatusAnulowany = 2,
        gtaSubiektDokumentStatusBezRezerwacji = 6,
        gtaSubiektDokumentStatusOdlozony = 3,
        gtaSubiektDokumentStatusWycofany = 0,
        gtaSubiektDokumentStatusWywolany = 1,
        gtaSubiektDokumentStatusWywolanyNa = 4,
        gtaSubiektDokumentStatusZamNiezr = 5,
        gtaSubiektDokumentStatusZarezerwowany = 7,
        gtaSubiektDokumentStatusZrealizowany = 8
    }
}
