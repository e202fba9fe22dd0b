// Interop declarations of the ERP's COM API (InsERT type library) that the project's code uses and
// no part declares. Only the members that the code calls. The interfaces without ComImport are this
// stand-in's own plain declarations, since their interface ids are not known here; GT, Navireo and
// Dodatki are ComImport so that `new GT()`, `new Navireo()` and `new Dodatki()` compile, and their
// CoClass is the stand-in application in this folder (GTClass, NavireoClass, DodatkiClass). The ids
// of the Navireo and Dodatki interfaces are this stand-in's own.
namespace InsERT
{
    using System;
    using System.Runtime.InteropServices;

    public interface _GTA
    {
    }

    public interface Baza
    {
    }

    public interface _Kolekcja
    {
    }

    /// <summary>
    /// Login object of the ERP (CLSID F8605331-7454-4A45-98DB-A69EBB3D2947, on GTClass).
    /// </summary>
    [ComImport, Guid("A60CB276-B0FB-498E-8885-33B01B4525E9"), CoClass(typeof(GTClass))]
    public interface GT : _GT
    {
    }

    /// <summary>
    /// The Navireo application object (CLSID 02A5FA83-938F-4AB2-87CE-BAB5A0B3DC57, on NavireoClass).
    /// </summary>
    [ComImport, Guid("1ACE4124-3A4C-4EAB-B967-8FCA9C6305C0"), CoClass(typeof(NavireoClass))]
    public interface Navireo : _GTA
    {
        /// <summary>
        /// Signs in to the database server, then as the operator. The code passes empty strings for
        /// Parametr1 and Parametr2.
        /// </summary>
        void Zaloguj(string Serwer, AutentykacjaEnum AutentykacjaSerwera, string Uzytkownik, string UzytkownikHaslo,
            string Baza, string Parametr1, string Parametr2, AutentykacjaEnum AutentykacjaOperatora, int OperatorId,
            string OperatorHaslo);

        bool Zakoncz();

        dynamic MagazynId { get; set; }

        SuDokumentyManager SuDokumentyManager { get; }

        FinManager FinManager { get; }

        InwentaryzacjaManager InwentaryzacjaManager { get; }

        KontrahenciManager KontrahenciManager { get; }

        TowaryManager TowaryManager { get; }

        SzanseSprzedazyManager SzanseSprzedazyManager { get; }
    }

    /// <summary>
    /// The rest of the Subiekt application object; its first part is 006 InsERT/Subiekt.cs.
    /// </summary>
    public partial interface Subiekt
    {
        InwentaryzacjaManager InwentaryzacjaManager { get; }

        KontrahenciManager KontrahenciManager { get; }

        TowaryManager TowaryManager { get; }

        DanePodmiotu DanePodmiotu { get; }
    }

    /// <summary>
    /// Helper object of the ERP (CLSID E75FAF1E-827E-4971-A436-7921540C40DE, on DodatkiClass).
    /// </summary>
    [ComImport, Guid("6D6729B6-887C-4BBA-9282-464A48C2A780"), CoClass(typeof(DodatkiClass))]
    public interface Dodatki
    {
        string Szyfruj(string Tekst);
    }

    public interface SuDokumentyManager : _GTA
    {
        SuDokument DodajFS();
        SuDokument DodajFSzk();
        SuDokument DodajMM();
        SuDokument DodajPA();
        SuDokument DodajPAi();
        SuDokument DodajPW();
        SuDokument DodajPZ();
        SuDokument DodajRW();
        SuDokument DodajWZ();
        SuDokument DodajWZv();
        SuDokument DodajZD();
        SuDokument DodajZK();
    }

    /// <summary>
    /// The rest of the document object; its first part is 012 ADODB/Accounting.cs. Values are
    /// VARIANTs.
    /// </summary>
    public partial interface SuDokument
    {
        dynamic AdresDostawyId { get; set; }
        dynamic AutoPrzeliczanie { get; set; }
        dynamic DataMagazynowa { get; set; }
        dynamic DataWystawienia { get; set; }
        dynamic DataZakonczeniaDostawy { get; set; }
        dynamic KasaId { get; set; }
        dynamic KategoriaId { get; set; }
        dynamic KontrahentId { get; set; }
        dynamic LiczonyOdCenBrutto { get; set; }
        dynamic LiczonyOdCenNetto { get; set; }
        dynamic MagazynOdbiorczyId { get; set; }
        dynamic MetodaKasowa { get; set; }
        dynamic NumerRozszerzenie { get; set; }
        dynamic OdbiorcaId { get; set; }
        dynamic PlatnoscGotowkaKwota { get; set; }
        dynamic PlatnoscKartaKwota { get; set; }
        dynamic PlatnoscKredytKwota { get; set; }
        dynamic PlatnoscKredytTermin { get; set; }
        dynamic PlatnoscPrzelewKwota { get; set; }
        dynamic PlatnoscRatyKwota { get; set; }
        dynamic PoziomCenyId { get; set; }
        dynamic StatusDokumentu { get; set; }
        dynamic StatusFiskalny { get; set; }
        dynamic Uwagi { get; set; }
        dynamic WalutaSymbol { get; set; }
        dynamic Wystawil { get; set; }
        dynamic KwotaDoZaplaty { get; }
        dynamic Numer { get; }
        dynamic NumerPelny { get; }
        SuPozycje Pozycje { get; }
        SuBraki PozycjeBrakujace { get; }
        void Przelicz();
        void Usun(bool Potwierdzenie);
        void Zamknij();
        void Zapisz();
        void ZapiszSymulacja();
    }

    /// <summary>
    /// Items that were short in stock when a document was saved; the index is 1-based.
    /// </summary>
    public interface SuBraki : _Kolekcja
    {
        int Liczba { get; }

        dynamic this[int Indeks] { get; }
    }

    public interface SuBrak : _GTA
    {
        dynamic MagazynRezerwacja { get; }
        dynamic MagazynStan { get; }
        dynamic TowarNazwa { get; }
        dynamic TowarSymbol { get; }
    }

    public interface FinManager : _GTA
    {
        FinDokument DodajDokumentKasowy(DokFinTypEnum Typ, object KasaId);

        object Wczytaj(object Id);
    }

    public interface FinDokument : _Obiekt
    {
        dynamic Data { get; set; }
        dynamic KategoriaId { get; set; }
        dynamic Numer { get; }
        dynamic NumerPelny { get; }
        dynamic Tytulem { get; set; }
        dynamic WartoscBiezaca { get; }
        dynamic WartoscPoczatkowaWaluta { get; set; }
        dynamic Wystawil { get; set; }
        FinRozliczenia Rozliczenia { get; }
        string GenerujTytul();
        void ObiektPowiazanyWstaw(DokFinObiektTypEnum Typ, object Id);
        void Usun(bool Potwierdzenie);
        void Zapisz();
    }

    public interface FinRozliczenia : _Kolekcja
    {
        FinRozliczenie Rozlicz(FinDokument Dokument, object Kwota);
    }

    public interface FinRozliczenie : _GTA
    {
    }

    public interface KontrahenciManager : _GTA
    {
    }

    public interface TowaryManager : _GTA
    {
    }

    public interface SzanseSprzedazyManager : _GTA
    {
    }
}
