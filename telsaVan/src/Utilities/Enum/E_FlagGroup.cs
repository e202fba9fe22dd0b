/*
 * Flag groups with fixed, non-contiguous numbers from 1 to 50, each with a Polish group label in
 * its Description attribute. Zero and the gaps between values, such as 2 or 20, match no member.
 */
using System.ComponentModel;

namespace telsaVan.Utilities.Enum
{
    /// <summary>
    /// Grupy chorągiewek
    /// </summary>
    public enum E_FlagGroup
    {
        [Description("Rozrachunki")]
        Settlement = 1,
        [Description("Faktury sprzedaży")]
        Invoice = 4,
        [Description("Sprzedaż detaliczna")]
        Receipt = 6,
        [Description("Zamówienia od klientów")]
        CustomerOrder = 8,
        [Description("Wydania magazynowe")]
        WarehouseOutcome = 12,
        [Description("Przyjęcia magazynowe")]
        WarehouseIncome = 13,
        [Description("Dokumenty kasowe")]
        Cash = 14,
        [Description("Kontrahenci")]
        Customer = 18,
        [Description("Towary i uslugi")]
        Product = 19,
        [Description("Szanse sprzedaży")]
        Offer = 45,
        [Description("Inwentaryzacja")]
        Stocktaking = 50
    }
}
