/*
 * Plain data holder for one sales target. It holds values only, with no checks, so a DateTo
 * earlier than DateFrom or an unknown type code is stored as given.
 */
using System;

namespace telsaVan.Entity
{
    /// <summary>
    /// Cel sprzedażowy (tb_mob_salestarget): zakres towarów, magazynów i kontrahentów, okres i kwota
    /// </summary>
    public class ClE_Target
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Desc { get; set; }
        public short ProductsType { get; set; }
        public string Products { get; set; }
        public short WarehouseType { get; set; }
        public string Warehouses { get; set; }
        public short CustomersType { get; set; }
        public string Customers { get; set; }
        /// <summary>
        /// DateFrom and DateTo default to DateTime.MinValue until they are set.
        /// </summary>
        public DateTime DateFrom { get; set; }
        public DateTime DateTo { get; set; }
        public short AmountType { get; set; }
        public decimal Amount { get; set; }
        public int AmountType2 { get; set; }
        public string DocTypes { get; set; }
        public string UM { get; set; }
    }
}
