namespace eltaVio.Entity
{
    /// <summary>
    /// Document type codes written to the device document history (@doc_type).
    /// </summary>
    public enum DocumentType
    {
        WarehouseLoss = 13
    }
}
