// Plain stand-in of the ERP application behind its COM API (the login object GT, the Subiekt and
// Navireo application objects, their managers, and Dodatki). It is not the ERP: it holds no company
// data, knows no products, prices, VAT rates or stock, and writes nothing to the database. It keeps
// the documents of one session in memory and numbers them, so that the project's code runs on.
namespace InsERT
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Stand-in of the login object GT: Uruchom starts a Subiekt session.
    /// </summary>
    [Guid("F8605331-7454-4A45-98DB-A69EBB3D2947")]
    public class GTClass : GT
    {
        public string Serwer { get; set; }
        public string Baza { get; set; }
        public string Uzytkownik { get; set; }
        public string UzytkownikHaslo { get; set; }
        public string Operator { get; set; }
        public string OperatorHaslo { get; set; }
        public AutentykacjaEnum Autentykacja { get; set; }

        public Aplikacja Uruchom(int TypDopasowania = 0, int TypUruchomienia = 0)
        {
            return new SubiektClass();
        }
    }

    /// <summary>
    /// Stand-in of the Subiekt application object, as returned by GT.Uruchom.
    /// </summary>
    public class SubiektClass : Subiekt
    {
        private readonly ErpSession vrcSession = new ErpSession();

        /// <summary>
        /// Not used by the project; the stand-in has no database object.
        /// </summary>
        public Baza Baza { get { return null; } }
        public dynamic MagazynId { get { return vrcSession.MagazynId; } set { vrcSession.MagazynId = value; } }
        public SuDokumentyManager SuDokumentyManager { get { return new SuDokumentyManagerClass(vrcSession); } }
        public FinManager FinManager { get { return new FinManagerClass(vrcSession); } }
        public InwentaryzacjaManager InwentaryzacjaManager { get { return new InwentaryzacjaManagerClass(vrcSession); } }
        public KontrahenciManager KontrahenciManager { get { return new KontrahenciManagerClass(); } }
        public TowaryManager TowaryManager { get { return new TowaryManagerClass(); } }
        public DanePodmiotu DanePodmiotu { get { return new DanePodmiotuClass(); } }

        public bool Zakoncz()
        {
            return true;
        }
    }

    /// <summary>
    /// Stand-in of the Navireo application object: its managers are there after Zaloguj.
    /// </summary>
    [Guid("02A5FA83-938F-4AB2-87CE-BAB5A0B3DC57")]
    public class NavireoClass : Navireo
    {
        private ErpSession vrcSession;

        public void Zaloguj(string Serwer, AutentykacjaEnum AutentykacjaSerwera, string Uzytkownik, string UzytkownikHaslo,
            string Baza, string Parametr1, string Parametr2, AutentykacjaEnum AutentykacjaOperatora, int OperatorId,
            string OperatorHaslo)
        {
            vrcSession = new ErpSession();
        }

        public bool Zakoncz()
        {
            vrcSession = null;
            return true;
        }

        public dynamic MagazynId { get { return Session.MagazynId; } set { Session.MagazynId = value; } }
        public SuDokumentyManager SuDokumentyManager { get { return new SuDokumentyManagerClass(Session); } }
        public FinManager FinManager { get { return new FinManagerClass(Session); } }
        public InwentaryzacjaManager InwentaryzacjaManager { get { return new InwentaryzacjaManagerClass(Session); } }
        public KontrahenciManager KontrahenciManager { get { return new KontrahenciManagerClass(); } }
        public TowaryManager TowaryManager { get { return new TowaryManagerClass(); } }
        public SzanseSprzedazyManager SzanseSprzedazyManager { get { return new SzanseSprzedazyManagerClass(); } }

        private ErpSession Session
        {
            get
            {
                if (vrcSession == null)
                {
                    throw new InvalidOperationException("Navireo: nie zalogowano.");
                }
                return vrcSession;
            }
        }
    }

    /// <summary>
    /// Stand-in of the ERP's helper object. Szyfruj is NOT the ERP's cipher: it returns the text
    /// unchanged.
    /// </summary>
    [Guid("E75FAF1E-827E-4971-A436-7921540C40DE")]
    public class DodatkiClass : Dodatki
    {
        public string Szyfruj(string Tekst)
        {
            return Tekst;
        }
    }

    /// <summary>
    /// What one signed-in session holds in place of the company database: the current warehouse,
    /// the last object id, the last number of each document symbol, and the saved cash documents.
    /// </summary>
    internal class ErpSession
    {
        // The stand-in has one warehouse, id 1, until the code sets another.
        internal object MagazynId = 1;
        internal readonly Dictionary<int, FinDokumentClass> FinDocuments = new Dictionary<int, FinDokumentClass>();
        private readonly Dictionary<string, int> vrcNumbers = new Dictionary<string, int>();
        private int vrcLastId;

        internal int NextId()
        {
            return ++vrcLastId;
        }

        internal int NextNumber(string vrpSymbol)
        {
            int vrlNumber;
            vrcNumbers.TryGetValue(vrpSymbol, out vrlNumber);
            vrcNumbers[vrpSymbol] = ++vrlNumber;
            return vrlNumber;
        }
    }

    public class SuDokumentyManagerClass : SuDokumentyManager
    {
        private readonly ErpSession vrcSession;

        internal SuDokumentyManagerClass(ErpSession vrpSession)
        {
            vrcSession = vrpSession;
        }

        public SuDokument DodajFS() { return new SuDokumentClass(vrcSession, "FS"); }
        public SuDokument DodajFSzk() { return new SuDokumentClass(vrcSession, "FSzk"); }
        public SuDokument DodajMM() { return new SuDokumentClass(vrcSession, "MM"); }
        public SuDokument DodajPA() { return new SuDokumentClass(vrcSession, "PA"); }
        public SuDokument DodajPAi() { return new SuDokumentClass(vrcSession, "PAi"); }
        public SuDokument DodajPW() { return new SuDokumentClass(vrcSession, "PW"); }
        public SuDokument DodajPZ() { return new SuDokumentClass(vrcSession, "PZ"); }
        public SuDokument DodajRW() { return new SuDokumentClass(vrcSession, "RW"); }
        public SuDokument DodajWZ() { return new SuDokumentClass(vrcSession, "WZ"); }
        public SuDokument DodajWZv() { return new SuDokumentClass(vrcSession, "WZv"); }
        public SuDokument DodajZD() { return new SuDokumentClass(vrcSession, "ZD"); }
        public SuDokument DodajZK() { return new SuDokumentClass(vrcSession, "ZK"); }
    }

    public class FinManagerClass : FinManager
    {
        private readonly ErpSession vrcSession;

        internal FinManagerClass(ErpSession vrpSession)
        {
            vrcSession = vrpSession;
        }

        public FinDokument DodajDokumentKasowy(DokFinTypEnum Typ, object KasaId)
        {
            return new FinDokumentClass(vrcSession, Typ.ToString().Replace("gtaDokFinTyp", string.Empty));
        }

        /// <summary>
        /// Loads a cash document saved in this session; the stand-in holds no others.
        /// </summary>
        public object Wczytaj(object Id)
        {
            FinDokumentClass vrlDocument;
            if (!vrcSession.FinDocuments.TryGetValue(Convert.ToInt32(Id), out vrlDocument))
            {
                throw new ArgumentException("Nie znaleziono dokumentu finansowego o identyfikatorze " + Id + ".");
            }
            return vrlDocument;
        }
    }

    public class InwentaryzacjaManagerClass : InwentaryzacjaManager
    {
        private readonly ErpSession vrcSession;

        internal InwentaryzacjaManagerClass(ErpSession vrpSession)
        {
            vrcSession = vrpSession;
        }

        public IWcDokument Dodaj(object vData)
        {
            return new WcDokumentClass(vrcSession.NextId());
        }
    }

    public class WcDokumentClass : IWcDokument
    {
        internal WcDokumentClass(int vrpId)
        {
            Identyfikator = vrpId;
        }

        public object Identyfikator { get; private set; }
    }

    /// <summary>
    /// The company's data; the stand-in holds no licences of the ERP's add-ons.
    /// </summary>
    public class DanePodmiotuClass : DanePodmiotu
    {
        public object Identyfikator { get { return 1; } }
        public int LiczbaLicencji { get { return 0; } }
        public LicInfo this[int lVal] { get { throw new ArgumentOutOfRangeException("lVal"); } }
    }

    public class KontrahenciManagerClass : KontrahenciManager
    {
    }

    public class TowaryManagerClass : TowaryManager
    {
    }

    public class SzanseSprzedazyManagerClass : SzanseSprzedazyManager
    {
    }
}
