// Plain stand-in of the ERP's document objects (sales and warehouse documents with their lines,
// cash documents with their settlements). It is not the ERP: it knows no VAT rates (gross equals
// net), no products and no stock (nothing is ever short). Zapisz gives a document the next id of
// the session and the next number of its symbol, e.g. "FS 3/2024".
namespace InsERT
{
    using System;
    using System.Collections.Generic;

    public class SuDokumentClass : SuDokument
    {
        private readonly ErpSession vrcSession;
        private readonly string vrcSymbol;
        private readonly SuPozycjeClass vrcPozycje = new SuPozycjeClass();

        internal SuDokumentClass(ErpSession vrpSession, string vrpSymbol)
        {
            vrcSession = vrpSession;
            vrcSymbol = vrpSymbol;
        }

        public dynamic AdresDostawyId { get; set; }
        public dynamic AutoPrzeliczanie { get; set; }
        public dynamic DataMagazynowa { get; set; }
        public dynamic DataWystawienia { get; set; }
        public dynamic DataZakonczeniaDostawy { get; set; }
        public dynamic KasaId { get; set; }
        public dynamic KategoriaId { get; set; }
        public dynamic KontrahentId { get; set; }
        public dynamic LiczonyOdCenBrutto { get; set; }
        public dynamic LiczonyOdCenNetto { get; set; }
        public dynamic MagazynOdbiorczyId { get; set; }
        public dynamic MetodaKasowa { get; set; }
        public dynamic NumerRozszerzenie { get; set; }
        public dynamic OdbiorcaId { get; set; }
        public dynamic PlatnoscGotowkaKwota { get; set; }
        public dynamic PlatnoscKartaKwota { get; set; }
        public dynamic PlatnoscKredytKwota { get; set; }
        public dynamic PlatnoscKredytTermin { get; set; }
        public dynamic PlatnoscPrzelewKwota { get; set; }
        public dynamic PlatnoscRatyKwota { get; set; }
        public dynamic PoziomCenyId { get; set; }
        public dynamic StatusDokumentu { get; set; }
        public dynamic StatusFiskalny { get; set; }
        public dynamic Uwagi { get; set; }
        public dynamic WalutaSymbol { get; set; }
        public dynamic Wystawil { get; set; }
        private int vrcId;
        private int vrcNumer;
        private string vrcNumerPelny;
        public dynamic Identyfikator { get { return vrcId == 0 ? null : (object)vrcId; } }
        public dynamic Numer { get { return vrcNumer; } }
        public dynamic NumerPelny { get { return vrcNumerPelny; } }
        public SuPozycje Pozycje { get { return vrcPozycje; } }
        public SuBraki PozycjeBrakujace { get { return new SuBrakiClass(); } }

        /// <summary>
        /// The sum of the lines' gross values after discount.
        /// </summary>
        public dynamic KwotaDoZaplaty
        {
            get
            {
                decimal vrlSum = 0;
                foreach (SuPozycjaClass vrlPozycja in vrcPozycje.Items)
                {
                    vrlSum += Math.Round(vrlPozycja.Ilosc * vrlPozycja.CenaPoRabacie, 2, MidpointRounding.AwayFromZero);
                }
                return vrlSum;
            }
        }

        /// <summary>
        /// Przelicz does nothing in this stub; in the ERP it recalculates the document's values.
        /// Here each line's price after discount is already worked out when a price or discount is
        /// set (e.g. 10.00 at 15% gives 8.50), and KwotaDoZaplaty sums the lines on every read.
        /// </summary>
        public void Przelicz()
        {
        }

        public void ZapiszSymulacja()
        {
        }

        public void Zapisz()
        {
            if (vrcId == 0)
            {
                vrcId = vrcSession.NextId();
                vrcNumer = vrcSession.NextNumber(vrcSymbol);
                vrcNumerPelny = FullNumber(vrcSymbol, vrcNumer, (object)DataWystawienia);
            }
        }

        /// <summary>
        /// Usun does nothing in this stub, so the document keeps its id and number; in the ERP,
        /// Usun deletes the document.
        /// </summary>
        public void Usun(bool Potwierdzenie)
        {
        }

        public void Zamknij()
        {
        }

        internal static string FullNumber(string vrpSymbol, int vrpNumber, object vrpDate)
        {
            int vrlYear = vrpDate is DateTime ? ((DateTime)vrpDate).Year : DateTime.Today.Year;
            return vrpSymbol + " " + vrpNumber + "/" + vrlYear;
        }
    }

    /// <summary>
    /// Lines of a document; Wczytaj and the indexer take a 1-based position.
    /// </summary>
    public class SuPozycjeClass : SuPozycje
    {
        internal readonly List<SuPozycjaClass> Items = new List<SuPozycjaClass>();

        public object this[int idx] { get { return Items[idx - 1]; } }
        public int Liczba { get { return Items.Count; } }

        public dynamic Dodaj(object Val)
        {
            var vrlPozycja = new SuPozycjaClass { TowarId = Val };
            Items.Add(vrlPozycja);
            return vrlPozycja;
        }

        public dynamic Wczytaj(object Id)
        {
            return Items[Convert.ToInt32(Id) - 1];
        }

        public dynamic DodajUslugeJednorazowa()
        {
            var vrlPozycja = new SuPozycjaClass();
            Items.Add(vrlPozycja);
            return vrlPozycja;
        }
    }

    /// <summary>
    /// One line. With no VAT rates, the net and gross prices are one price; the price after
    /// discount follows from the price before it and RabatProcent, and setting it sets
    /// RabatProcent.
    /// </summary>
    public class SuPozycjaClass : SuPozycja
    {
        internal decimal Ilosc;
        internal decimal CenaPrzedRabatem;
        internal decimal CenaPoRabacie;
        internal decimal Rabat;

        public dynamic TowarId { get; internal set; }
        public dynamic TowarRodzaj { get; internal set; }
        public dynamic Jm { get; set; }
        public dynamic VatId { get; set; }
        public dynamic Opis { get; set; }
        public dynamic UslJednNazwa { get; set; }
        public dynamic IloscJm { get { return Ilosc; } set { Ilosc = Convert.ToDecimal((object)value); } }
        public dynamic RabatProcent { get { return Rabat; } set { Rabat = Convert.ToDecimal((object)value); Discount(); } }
        public dynamic CenaNettoPrzedRabatem { get { return CenaPrzedRabatem; } set { CenaPrzedRabatem = Convert.ToDecimal((object)value); Discount(); } }
        public dynamic CenaBruttoPrzedRabatem { get { return CenaPrzedRabatem; } set { CenaPrzedRabatem = Convert.ToDecimal((object)value); Discount(); } }
        public dynamic CenaNettoPoRabacie { get { return CenaPoRabacie; } set { DiscountedPrice(Convert.ToDecimal((object)value)); } }
        public dynamic CenaBruttoPoRabacie { get { return CenaPoRabacie; } set { DiscountedPrice(Convert.ToDecimal((object)value)); } }

        private void Discount()
        {
            CenaPoRabacie = Math.Round(CenaPrzedRabatem * (100 - Rabat) / 100, 2, MidpointRounding.AwayFromZero);
        }

        private void DiscountedPrice(decimal vrpPrice)
        {
            CenaPoRabacie = vrpPrice;
            Rabat = CenaPrzedRabatem == 0 ? 0 : Math.Round((CenaPrzedRabatem - vrpPrice) * 100 / CenaPrzedRabatem, 2, MidpointRounding.AwayFromZero);
        }
    }

    /// <summary>
    /// The stand-in keeps no stock, so no line is ever short.
    /// </summary>
    public class SuBrakiClass : SuBraki
    {
        public int Liczba { get { return 0; } }
        public dynamic this[int Indeks] { get { throw new ArgumentOutOfRangeException("Indeks"); } }
    }

    /// <summary>
    /// A cash document. Its current value starts at the initial value, and each settlement lowers
    /// it and the settled document's by the settled amount.
    /// </summary>
    public class FinDokumentClass : FinDokument
    {
        private readonly ErpSession vrcSession;
        private readonly string vrcSymbol;
        internal decimal Biezaca;
        internal readonly List<string> Settled = new List<string>();

        internal FinDokumentClass(ErpSession vrpSession, string vrpSymbol)
        {
            vrcSession = vrpSession;
            vrcSymbol = vrpSymbol;
        }

        private int vrcId;
        private int vrcNumer;
        internal string NrPelny;
        public dynamic Identyfikator { get { return vrcId == 0 ? null : (object)vrcId; } }
        public dynamic Data { get; set; }
        public dynamic KategoriaId { get; set; }
        public dynamic Numer { get { return vrcNumer; } }
        public dynamic NumerPelny { get { return NrPelny; } }
        public dynamic Tytulem { get; set; }
        public dynamic Wystawil { get; set; }
        public dynamic WartoscBiezaca { get { return Biezaca; } }
        public FinRozliczenia Rozliczenia { get { return new FinRozliczeniaClass(this); } }

        private decimal vrcPoczatkowa;
        public dynamic WartoscPoczatkowaWaluta
        {
            get { return vrcPoczatkowa; }
            set { vrcPoczatkowa = Biezaca = Convert.ToDecimal((object)value); }
        }

        /// <summary>
        /// The full numbers of the settled documents.
        /// </summary>
        public string GenerujTytul()
        {
            return string.Join(", ", Settled);
        }

        public void ObiektPowiazanyWstaw(DokFinObiektTypEnum Typ, object Id)
        {
        }

        public void Zapisz()
        {
            if (vrcId == 0)
            {
                vrcId = vrcSession.NextId();
                vrcNumer = vrcSession.NextNumber(vrcSymbol);
                NrPelny = SuDokumentClass.FullNumber(vrcSymbol, vrcNumer, (object)Data);
                vrcSession.FinDocuments[vrcId] = this;
            }
        }

        public void Usun(bool Potwierdzenie)
        {
            vrcSession.FinDocuments.Remove(vrcId);
        }
    }

    public class FinRozliczeniaClass : FinRozliczenia
    {
        private readonly FinDokumentClass vrcDokument;

        internal FinRozliczeniaClass(FinDokumentClass vrpDokument)
        {
            vrcDokument = vrpDokument;
        }

        public FinRozliczenie Rozlicz(FinDokument Dokument, object Kwota)
        {
            var vrlSettled = (FinDokumentClass)Dokument;
            decimal vrlKwota = Convert.ToDecimal(Kwota);
            vrlSettled.Biezaca -= vrlKwota;
            vrcDokument.Biezaca -= vrlKwota;
            vrcDokument.Settled.Add(vrlSettled.NrPelny);
            return new FinRozliczenieClass();
        }
    }

    public class FinRozliczenieClass : FinRozliczenie
    {
    }
}
