namespace InsERT
{
    /// <summary>
    /// Wartości podatku naliczanego od akcyzy kontrahenta.
    /// </summary>
    [System.Runtime.InteropServices.TypeIdentifier("f1e91071-83cc-4766-90ba-e038b005ace5", "InsERT.KontrahentPodatekAkcyzowyEnum")]
    public enum KontrahentPodatekAkcyzowyEnum
    {
        /// <summary>
        /// Nie naliczaj akcyzy
        /// </summary>
        gtaKontrahentPodatekAkcyzowyNieNaliczaj = 0,
        
        /// <summary>
        /// Wartość akcyzowy na podstawie karty towaru
        /// </summary>
        gtaKontrahentPodatekAkcyzowyWgKartotekiTowarow = 1,
        
        /// <summary>
        /// Stosuj zwolnienie z akcyzy
        /// </summary>
        gtaKontrahentPodatekAkcyzowyZwolnij = 2,
        
        /// <summary>
        /// Naliczaj akcyzę
        /// </summary>
        gtaKontrahentPodatekAkcyzowyNaliczaj = 3,
    }

    /// <summary>
    /// Status kontrahenta akcyzowego
    /// </summary>
    [System.Runtime.InteropServices.TypeIdentifier("f1e91071-83cc-4766-90ba-e038b005ace5", "InsERT.KontrahentStatusAkcyzowyEnum")]
    public enum KontrahentStatusAkcyzowyEnum
    {
        /// <summary>
        /// Nie określony, brak / nie podano
        /// </summary>
        gtaKontrahentStatusAkcyzowyNieokreslony = 0,
        
        /// <summary>
        /// Podmiot pośredniczący
        /// </summary>
        gtaKontrahentStatusAkcyzowyPosredniczacyPodmiot = 1,
        
        /// <summary>
        /// Finalny nabywca / odbiorca
        /// </summary>
        gtaKontrahentStatusAkcyzowyFinalnyNabywca = 2,
    }
}
