/*
 * Copies price values from the current row of a SQL Server reader onto a document position and
 * works out which of four ways of setting them reproduces the stored after-discount prices. The
 * one static method reads five columns, writes some of them to the position's price properties,
 * then compares the after-discount values the position reports with the stored ones. A positive
 * order applies one way and falls back to a full search on mismatch; zero runs the search; -1 and
 * -2 set a price and discount without checking. The result is the number of the way that matched,
 * or 0 when none did.
 */
using InsERT;
using System;
using System.Data.SqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace eltaVio.Buisness
{
    partial class ClM_Document
    {
        /// <summary>
        /// Przeniesienie cen pozycji z danych SQL Server na pozycję dokumentu
        /// NET = Kwota netto, BRUT = Kwota brutto
        /// RABAT = Wartość upustu (%)
        /// </summary>
        internal static short PositionPricesCalculate(SuPozycja vrpPosition, short vrpCalcOrder, SqlDataReader vrpBufferedPrices)
        {
            // The reader must be positioned on a row; a DBNull in any of these five columns makes
            // Convert.ToDecimal throw, so nothing is written to the position.
            decimal vlcRabat = Convert.ToDecimal(vrpBufferedPrices["db_discount"]);                    //-- Wartość upustu
            decimal vlcWartoscNetta = Convert.ToDecimal(vrpBufferedPrices["db_nettvalue"]);            //-- Wartość "przed rabatem"
            decimal vlcWartoscBrutto = Convert.ToDecimal(vrpBufferedPrices["db_grossvalue"]);          //-- Wartość "przed rabatem"
            decimal vlcWartoscNettoPoRabacie = Convert.ToDecimal(vrpBufferedPrices["db_nettdisvalue"]);//-- Wartość "po rabacie"
            decimal vlcWartoscBruttoPoRabacie = Convert.ToDecimal(vrpBufferedPrices["db_grossdisvalue"]);//-- Wartość "po rabacie"

            /**
             * CalcOrder = 0
             *   Próba kolejnych sposobów ustawienia cen (1..4),
             *   zwraca numer sposobu, dla którego ceny po rabacie się zgadzają
             * CalcOrder > 0
             *   Ustawienie cen wskazanym sposobem, przy niezgodności ponowne szukanie (CalcOrder = 0)
             * CalcOrder -1..-2
             *   Ustawienie netto lub brutto z rabatem bez sprawdzania
             */

            if (vrpCalcOrder > 0)
                switch (vrpCalcOrder)
                {
                    case 1:
                        vrpPosition.CenaNettoPrzedRabatem = vlcWartoscNetta;
                        vrpPosition.RabatProcent = vlcRabat;
                        // Exact decimal equality is used, so a rounding difference of one unit
                        // counts as a mismatch. The search result is returned instead of 1; for
                        // example, if way 3 matches, 3 comes back, and 0 if none does.
                        if (vrpPosition.CenaNettoPoRabacie != vlcWartoscNettoPoRabacie || vrpPosition.CenaBruttoPoRabacie != vlcWartoscBruttoPoRabacie)
                            return PositionPricesCalculate(vrpPosition, 0, vrpBufferedPrices);
                        return vrpCalcOrder;
                    case 2:
                        vrpPosition.CenaBruttoPrzedRabatem = vlcWartoscBrutto;
                        vrpPosition.RabatProcent = vlcRabat;
                        if (vrpPosition.CenaNettoPoRabacie != vlcWartoscNettoPoRabacie || vrpPosition.CenaBruttoPoRabacie != vlcWartoscBruttoPoRabacie)
                            return PositionPricesCalculate(vrpPosition, 0, vrpBufferedPrices);
                        return vrpCalcOrder;
                    case 3:
                        vrpPosition.CenaNettoPrzedRabatem = vlcWartoscNetta;
                        vrpPosition.CenaNettoPoRabacie = vlcWartoscNettoPoRabacie;
                        // The net after-discount value was just assigned, so this mostly checks
                        // that the position kept it and that the discount percent it ends up with
                        // equals the stored one.
                        if (vrpPosition.CenaNettoPoRabacie != vlcWartoscNettoPoRabacie || vrpPosition.RabatProcent != vlcRabat)
                            return PositionPricesCalculate(vrpPosition, 0, vrpBufferedPrices);
                        return vrpCalcOrder;
                    case 4:
                        vrpPosition.CenaBruttoPrzedRabatem = vlcWartoscBrutto;
                        vrpPosition.CenaBruttoPoRabacie = vlcWartoscBruttoPoRabacie;
                        if (vrpPosition.CenaNettoPoRabacie != vlcWartoscNettoPoRabacie || vrpPosition.RabatProcent != vlcRabat)
                            return PositionPricesCalculate(vrpPosition, 0, vrpBufferedPrices);
                        return vrpCalcOrder;
                    // Orders above 4 return 0 without touching the position.
                    default:
                        //razie co
                        return 0;
                }
            else
                if (vrpCalcOrder == 0)
            {
                // The four attempts run in order without resetting the position in between, so
                // each one starts from what the previous ones left.
                vrpPosition.CenaNettoPrzedRabatem = vlcWartoscNetta;
                vrpPosition.RabatProcent = vlcRabat;
                if (vrpPosition.CenaNettoPoRabacie == vlcWartoscNettoPoRabacie && vrpPosition.CenaBruttoPoRabacie == vlcWartoscBruttoPoRabacie)
                {
                    return 1;
                }
                // The discount is set again after the gross price, before the after-discount
                // values are read back.
                vrpPosition.CenaBruttoPrzedRabatem = vlcWartoscBrutto;
                vrpPosition.RabatProcent = vlcRabat;
                if (vrpPosition.CenaNettoPoRabacie == vlcWartoscNettoPoRabacie && vrpPosition.CenaBruttoPoRabacie == vlcWartoscBruttoPoRabacie)
                {
                    return 2;
                }
                vrpPosition.CenaNettoPrzedRabatem = vlcWartoscNetta;
                vrpPosition.CenaNettoPoRabacie = vlcWartoscNettoPoRabacie;
                if (vrpPosition.CenaNettoPoRabacie == vlcWartoscNettoPoRabacie && vrpPosition.RabatProcent == vlcRabat)
                {
                    return 3;
                }
                // Way 4 checks the net after-discount value, although it sets gross values.
                vrpPosition.CenaBruttoPrzedRabatem = vlcWartoscBrutto;
                vrpPosition.CenaBruttoPoRabacie = vlcWartoscBruttoPoRabacie;
                // If this check fails too, the position keeps the values from way 4 and control
                // reaches the final return 0.
                if (vrpPosition.CenaNettoPoRabacie == vlcWartoscNettoPoRabacie && vrpPosition.RabatProcent == vlcRabat)
                {
                    return 4;
                }
            }
            else
                if (vrpCalcOrder == -1)
                {
                    // Unlike the positive orders, no comparison is made, so the caller gets -1
                    // whatever the position computes.
                    vrpPosition.CenaNettoPrzedRabatem = vlcWartoscNetta;
                    vrpPosition.RabatProcent = vlcRabat;
                    return -1;
                }
                else
                    if (vrpCalcOrder == -2)
                    {
                        vrpPosition.CenaBruttoPrzedRabatem = vlcWartoscBrutto;
                        vrpPosition.RabatProcent = vlcRabat;
                        return -2;
                    }
            // Reached when the search finds no match, or for orders below -2, which leave the
            // position untouched.
            return 0;
        }
    }
}
