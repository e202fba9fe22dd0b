namespace elmeTia.SystemInterfaces.Stocktaking
{
#pragma warning disable 1591
    public enum E_StocktakingDocumentType
    {
        /// <summary>
        /// These values do not overlap E_DocumentType.
        /// </summary>
        PartialStocktaking = 52, // Protokół Spisu Cząstkowy 
        CumulativeStocktaking = 53 // Protokół Spisu Zbiorczy
    }
    public enum E_StocktakingDocumentStatus
    {
        unrelated = 1, // Niepowiązany
        related = 2 // Powiązany
    }
#pragma warning restore 1591
}
