/*
 * Plain property bag holding integer, string, decimal, DateTime and short fields. It has no
 * behavior or validation, so nothing stops DataDo from being earlier than DataOd.
 */
using System;
using System.Xml.Serialization;

namespace CustomPricesNew.Entity
{
    public class ClE_Promotion
    {
        public int PrId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int Typ { get; set; }
        public int TowarTyp { get; set; }
        public int GrtId { get; set; }
        public int CtwId { get; set; }
        public int KontrahentTyp { get; set; }
        public int GrkId { get; set; }
        public int CkhId { get; set; }
        public int OkresTyp { get; set; }
        /// <summary>
        /// The DateTime properties are not nullable, so an unset one reads as DateTime.MinValue
        /// rather than null.
        /// </summary>
        public DateTime DataOd { get; set; }
        public string Dni { get; set; }
        public DateTime DataDo { get; set; }
        public DateTime GodzinaOd { get; set; }
        public DateTime GodzinaDo { get; set; }
        public int MagazynTyp { get; set; }
        public int CenaPoziom { get; set; }
        /// <summary>
        /// Wartosc is a decimal, so it keeps exact base-10 amounts without floating-point rounding.
        /// </summary>
        public decimal Wartosc { get; set; }
        public string CurrencySymbol { get; set; }
        public int WbnId { get; set; }
        public short Aktywny { get; set; }
        public int SourceId { get; set; }
        public int ShopId { get; set; }
        public short DontShowDiscount { get; set; }
        public short Producent { get; set; }
        public short Dostawca { get; set; }
        public short AutoGenerate { get; set; }
        public int Number { get; set; }
    }
}
