namespace draroLio.Entity
{
	/// <summary>
	/// Model ciasta
	/// </summary>
    public class ClE_Cake
    {
        /// <summary>
        /// identyfiaktor bazy danych
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Symbol
        /// </summary>
        public string Symbol { get; set; }

        /// <summary>
        /// Nazwa
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Data dostawy
        /// </summary>
        public System.DateTime DeliveryDate { get; set; }

        /// <summary>
        /// data zamówienia
        /// </summary>
        public System.DateTime OrderDate { get; set; }

        /// <summary>
        /// Opis
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Opis na ciasto
        /// </summary>
        public string OnCakeDescription { get; set; }

        /// <summary>
        /// Potwierdzone
        /// </summary>
        public short Confirmed { get; set; }

        /// <summary>
        /// Login użytkownika, który potwierdził
        /// </summary>
        public string UserNameConfirm { get; set; }

        /// <summary>
        /// Data potwierdzenia
        /// </summary>
        public System.DateTime DateConfirm { get; set; }

        /// <summary>
        /// Możliwość uaktulnienia po potwierdzeniu
        /// </summary>
        public short EditAfterConfirm { get; set; }

        /// <summary>
        /// Identyfikator wzoru zdjęcia
        /// </summary>
        public int PhotoId { get; set; }

        /// <summary>
        /// Nazwa dostawcy
        /// </summary>
        public string DeliveryName { get; set; }

        /// <summary>
        /// Nazwa zamawiającego
        /// </summary>
        public string OrderName { get; set; }

        /// <summary>
        /// Numer telefonu
        /// </summary>
        public string PhoneNumber { get; set; }

        /// <summary>
        /// Adres email
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// Odbiorca
        /// </summary>
        public string Reciever { get; set; }

        /// <summary>
        /// Rzeczywista waga
        /// </summary>
        public decimal RealWeight { get; set; }

        /// <summary>
        /// Fleaga czy jest na dokumencie
        /// </summary>
        public short IsOnDocument { get; set; }

        /// <summary>
        /// Numer zamówienia
        /// </summary>
        public int OrderNumber { get; set; }

        /// <summary>
        /// Identyfikator dokumentu dostawy, w którym to ciasto jest wystawiony
        /// </summary>
        public int DocumentId { get; set; }

        /// <summary>
        /// Flaga czy jest zamówione
        /// </summary>
        public short IsOrdered { get; set; }

        /// <summary>
        /// Wskazuje, że po potwierdzeniu zamówienia ktoś zmodyfikował to ciasto
        /// </summary>
        public short IsOrderAfterChange { get; set; }

        /// <summary>
        /// Symbol wzoru
        /// </summary>
        public string CakePatternSymbol { get; set; }

        /// <summary>
        /// Wymiar
        /// </summary>
        public string CakeSizeSymbol { get; set; }

        /// <summary>
        /// Identyfikator wzoru zdjęcia smaku
        /// </summary>
        public int CakeTasteImageId { get; set; }

        /// <summary>
        /// Symbol smaku
        /// </summary>
        public string CakeTasteSymbol { get; set; }

        /// <summary>
        /// Nagłówek
        /// </summary>
        public string PatternCaption { get; set; }

        /// <summary>
        /// Opis nagłówka
        /// </summary>
        public string PatternCaptionDescription { get; set; }

        /// <summary>
        /// Uwagi
        /// </summary>
        public string CakePatternNotes { get; set; }

        /// <summary>
        /// Identyfikator wzoru zdjęcia ciasta
        /// </summary>
        public int CakePatternImageId { get; set; }

        /// <summary>
        /// Zaliczka
        /// </summary>
        public decimal Prepay { get; set; }

        /// <summary>
        /// Odbiorca - sklep
        /// </summary>
        public string ShopSymbol { get; set; }

        /// <summary>
        /// Przybliżona waga [waga z jednostką]
        /// </summary>
        public string ApproximateWeightWithUnitControl { get; set; }

        /// <summary>
        /// Nazwa zamawiającego sformatowana
        /// </summary>
        public string OrderNameFormated { get; set; }

        /// <summary>
        /// UoMType - Typ jednostki miary
        ///    0 - Kilogram
        ///    1 - Sztuka
        /// </summary>
        public short UoMType { get; set; }

        /// <summary>
        /// UoMTypeCaption - Nazwa kontrolki jednostki miary
        /// </summary>
        public string UoMTypeCaption { get; set; }

        /// <summary>
        /// Cena brutto
        /// </summary>
        public decimal PriceGros { get; set; }

        /// <summary>
        /// Przybliżona cena brutto 
        /// </summary>
        public string ApproxPriceGross { get; set; }

        /// <summary>
        /// Rzeczywista cena brutto
        /// </summary>
        public decimal RealPriceGros { get; set; }

        /// <summary>
        /// SyncType - Typ synchronizacji
        ///    0 - Bez zmian
        ///    1 - Dodanie
        ///    2 - Uaktualnienie
        ///    3 - Usunięcie
        /// </summary>
        public short SyncType { get; set; }

        /// <summary>
        /// Numer seryjny urządzenia, które przekazuje dane
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// Id Sklepu Dostarczającego
        /// </summary>
        public int ShopDeliveryId { get; set; }

        /// <summary>
        /// Identyfikator dokumentu zamówienia
        /// </summary>
        public int OrderDocumentId { get; set; }
    }

	/// <summary>
	/// Model ciasta - macierz ciast
	/// </summary>
    public class ClE_CakeMatrix
    {
		#region Pole deklaracyjne
        /// <summary>
        /// identyfiaktor bazy danych
        /// </summary>
        public int Id { get; set; }
        
        /// <summary>
        /// wzór
        /// </summary>
        public int CakePatternId { get; set; }

        /// <summary>
        /// rozmiar
        /// </summary>
        public int CakeSizeId { get; set; }

        /// <summary>
        /// smak
        /// </summary>
        public int CakeTasteId { get; set; }

        /// <summary>
        /// Czy dostępny
        /// </summary>
        public byte Available { get; set; }

        /// <summary>
        /// Zakres wartości od - do
        /// </summary>
        public decimal ValueFrom { get; set; }

        /// <summary>
        /// zakres wartości od - do
        /// </summary>
        public decimal ValueTo { get; set; }

        /// <summary>
        /// Identyfikator powiązanego asortymentu
        /// </summary>
        public int ProductId { get; set; }

        /// <summary>
        /// cena
        /// </summary>
        public decimal Price { get; set; }

        /// <summary>
        /// Rzeczywista waga ciasta
        /// </summary>
        public decimal RealWeight { get; set; }

        /// <summary>
        /// Typ synchronizacji
        ///    0 - Bez zmian
        ///    1 - Dodanie
        ///    2 - Uaktualnienie
        ///    3 - Usunięcie
        /// </summary>
        public short SyncType { get; set; }
		#endregion
    }

	/// <summary>
	/// Model ciasta - lista ciast
	/// </summary>
    public class ClE_CakePattern
    {
		#region Pole deklaracyjne
        /// <summary>
        /// identyfiaktor bazy danych
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Symbol
        /// </summary>
        public string Symbol { get; set; }

        /// <summary>
        /// Nazwa
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// kod
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// ID typu torta
        /// </summary>
        public int TypeId { get; set; }

        /// <summary>
        /// ID ozdoby
        /// </summary>
        public int DecorationId { get; set; }

        /// <summary>
        /// okazja
        /// </summary>
        public string Occasion { get; set; }

        /// <summary>
        /// notatki
        /// </summary>
        public string Notes { get; set; }

        /// <summary>
        /// ID zdjęcia
        /// </summary>
        public int PhotoId { get; set; }

        /// <summary>
        /// aktywny
        /// </summary>
        public byte Active { get; set; }

        /// <summary>
        /// Maksymalna liczba dni przed zamówieniem
        /// </summary>
        public int MaxDaysBeforeOrder { get; set; }

        /// <summary>
        /// Jednostka miary
        /// </summary>
        public int UoMId { get; set; }

        /// <summary>
        /// identyfikator stawki vat
        /// </summary>
        public int VatId { get; set; }

        /// <summary>
        /// Nagłówek
        /// </summary>
        public int Caption { get; set; }

        /// <summary>
        /// Typ synchronizacji
        ///    0 - Bez zmian
        ///    1 - Dodanie
        ///    2 - Uaktualnienie
        ///    3 - Usunięcie
        /// </summary>
        public short SyncType { get; set; }

        /// <summary>
        /// atrybut cechy dostawy
        /// </summary>
        public int DeliveryAttribute { get; set; }
		#endregion
    }

	/// <summary>
	/// Numer seryjny ciasta
	/// </summary>
    public class ClE_CakeSerialNumber
    {
        /// <summary>
        /// identyfiaktor bazy danych
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Identyfikator urządzenia
        /// </summary>
        public int DeviceId { get; set; }

        /// <summary>
        /// numer seryjny od
        /// </summary>
        public int ValueFrom { get; set; }

        /// <summary>
        /// numer seryjny do
        /// </summary>
        public int ValueTo { get; set; }

        /// <summary>
        /// Aktualny numer seryjny
        /// </summary>
        public string ActualNumber { get; set; }

        /// <summary>
        /// Aktualna wartość
        /// </summary>
        public int ActualValue { get; set; }

        /// <summary>
        /// Aktywny
        /// </summary>
        public short Active { get; set; }

        /// <summary>
        /// Znacznik czasowy
        /// </summary>
        public System.DateTime Timestamp { get; set; }

        /// <summary>
        /// Typ synchronizacji
        ///    0 - Bez zmian
        ///    1 - Dodanie
        ///    2 - Uaktualnienie
        ///    3 - Usunięcie
        /// </summary>
        public short SyncType { get; set; }
    }
    /// <summary>
	/// Rozmiar ciasta
	/// </summary>
    public class ClE_CakeSize
    {
        public int Id { get; set; }
        public string Symbol { get; set; }
        public string Name { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
        public int Z { get; set; }
        public int SolidId { get; set; }
        public int PortionFrom { get; set; }
        public int PortionTo { get; set; }
        public byte Active { get; set; }
        public string Notes { get; set; }

        /// <summary>
        /// Typ synchronizacji, jak w ClE_CakeTaste
        /// </summary>
        public short SyncType { get; set; }
    }

    /// <summary>
	/// Smaki ciasta
	/// </summary>
    public class ClE_CakeTaste
    {
		#region Pole deklaracyjne
        /// <summary>
        /// identyfiaktor bazy danych
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Symbol
        /// </summary>
        public string Symbol { get; set; }

        /// <summary>
        /// Nazwa
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Aktywny
        /// </summary>
        public byte Active { get; set; }

        /// <summary>
        /// Opis
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Identyfikator zdjęcia
        /// </summary>
        public int PhotoId { get; set; }

        /// <summary>
        /// Typ synchronizacji
        ///    0 - Bez zmian
        ///    1 - Dodanie
        ///    2 - Uaktualnienie
        ///    3 - Usunięcie
        /// </summary>
        public short SyncType { get; set; }
		#endregion
    }
	
	/// <summary>
	/// Model potwierdzenia
	/// </summary>
	class ClE_Confirmation
    {
    }

	/// <summary>
	/// Model dokumentu
	/// </summary>
    public class ClE_Document
    {
		#region Pole deklaracyjne
        /// <summary>
        /// identyfiaktor bazy danych
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// id systemowe
        /// </summary>
        public int SysId { get; set; }

        /// <summary>
        /// id obiektu
        /// </summary>
        public int ObId { get; set; }

        /// <summary>
        /// Typ Obiektu
        /// </summary>
        public int ObType { get; set; }

        /// <summary>
        /// id odbiorcy
        /// </summary>
        public int RecipientId { get; set; }

        /// <summary>
        /// id płatnika
        /// </summary>
        public int PayerId { get; set; }

        /// <summary>
        /// id kupującego
        /// </summary>
        public int BuyerId { get; set; }

        /// <summary>
        /// numer kupującego
        /// </summary>
        public string BuyerNumber { get; set; }

        /// <summary>
        /// dane kupującego
        /// </summary>
        public string BuyerData { get; set; }

        /// <summary>
        /// magazyn
        /// </summary>
        public int WarehouseId { get; set; }

        /// <summary>
        /// status
        /// </summary>
        public int Status { get; set; }

        /// <summary>
        /// ID urządzenia [mobilne]
        /// </summary>
        public int DeviceId { get; set; }

        /// <summary>
        /// Nazwa urządzenia [mobilne]
        /// </summary>
        public string DeviceName { get; set; }

        /// <summary>
        /// numer
        /// </summary>
        public int Number { get; set; }

        /// <summary>
        /// id dokumentu
        /// </summary>
        public int DocumentId { get; set; }
       
        /// <summary>
        /// data
        /// </summary>
        public System.DateTime Date { get; set; }

        /// <summary>
        /// czy aktywny
        /// </summary>
        public byte Active { get; set; }

        /// <summary>
        /// czy zrealizowane
        /// </summary>
        public byte Actual { get; set; }

        /// <summary>
        /// kierunek dokumentu
        /// </summary>
        public byte Direction { get; set; }

        /// <summary>
        /// opis
        /// </summary>
        public string Description { get; set; }
        
        /// <summary>
        /// znacznik czasowy
        /// </summary>
        public System.DateTime Timestamp { get; set; }

        /// <summary>
        /// dodatkowe informacje
        /// </summary>
        public string Metadata { get; set; }      

        /// <summary>
        /// Flaga type synchronizacji
        ///    0 - Bez zmian
        ///    1 - Dodanie
        ///    2 - Uaktualnienie
        ///    3 - Usunięcie
        /// </summary>
        public byte Sync { get; set; }
		#endregion
        /// <summary>
        /// Konstruktor modelu
        /// </summary>
        public ClE_Document()
        {
        }
    }

	/// <summary>
	/// Model definiujący pozycję dokumentu
	/// </summary>
    public class ClE_DocumentLine
    {
		#region Pole deklaracyjne
		
		/// <summary>
        /// identyfiaktor bazy danych
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// SysId - ID systemowe
        /// </summary>
        public int SysId { get; set; }

        /// <summary>
        /// No - Numer systemowy
        /// </summary>
        public int No { get; set; }

        /// <summary>
        /// ConnectedLineId - ID wiersza powiązanego
        /// </summary>
        public int ConnectedLineId { get; set; }

        /// <summary>
        /// DocumentId - ID dokumentu
        /// </summary>
        public int DocumentId { get; set; }

        /// <summary>
        /// ObId - ID obiektu
        /// </summary>
        public int ObId { get; set; }

        /// <summary>
        /// ObType - typ obiektu
        /// </summary>
        public int ObType { get; set; }

        /// <summary>
        /// ProductId - Asortyment
        /// </summary>
        public int ProductId { get; set; }

        /// <summary>
        /// Type - typ wiersza dokumentu
        /// </summary>
        public int Type { get; set; }

        /// <summary>
        /// Dec1 - decimal1_ Wartość decimal w bazie danych
        /// </summary>
        public decimal Dec1 { get; set; }

        /// <summary>
        /// UoM1 - Jednostka miary
        /// </summary>
        public string UoM1 { get; set; }

        /// <summary>
        /// Dec2 - decimal2_ Wartość decimal w bazie danych
        /// </summary>
        public decimal Dec2 { get; set; }

        /// <summary>
        /// UoM2 - Jednostka miary
        /// </summary>
        public string UoM2 { get; set; }

        /// <summary>
        /// String1. — Wartość string w bazie danych
        /// </summary>
        public string String1 { get; set; }

        /// <summary>
        /// String2. — Wartość string w bazie danych
        /// </summary>
        public string String2 { get; set; }

        /// <summary>
        /// Date — Data w bazie danych
        /// </summary>
        public System.DateTime Date { get; set; }

        /// <summary>
        /// Description — Opis w bazie danych
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Privilege - uprawnienia
        /// </summary>
        public byte Privilege { get; set; }

        /// <summary>
        /// Flaga type synchronizacji
        ///    0 - Bez zmian
        ///    1 - Dodanie
        ///    2 - Uaktualnienie
        ///    3 - Usunięcie
        /// </summary>
        public byte Sync { get; set; }
		#endregion
    }

	/// <summary>
	/// Użytkownik
	/// </summary>
    class ClE_User
    {
        /// <summary>
        /// Identyfikator rekordu
        /// </summary>
        public int TauId { get; set; }

        /// <summary>
        /// Login
        /// </summary>
        public string Login { get; set; }

        /// <summary>
        /// Kod kreskowy
        /// </summary>
        public string Barcode { get; set; }

        /// <summary>
        /// Inicjały
        /// </summary>
        public string Initials { get; set; }

        /// <summary>
        /// Rodzaj akcji
        /// </summary>
        public short syncType { get; set; }
    }

	/// <summary>
	/// Model jednostki miary
	/// </summary>
    public class ClE_WeightingUoM
    {
        /// <summary>
        /// Identyfikator pozycji
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Jednostka miary
        /// </summary>
        public string UoM { get; set; }

        /// <summary>
        /// Czy wybrana?
        /// </summary>
        public short Selected { get; set; }

        /// <summary>
        /// Czy aktywna (czy obecna w wadze)
        /// </summary>
        public short Active { get; set; }

        /// <summary>
        /// Typ jednostki miary w wadze
        ///    1.0 - brak zaokrąglenia
        ///    0.1
        ///    0.01
        ///    0.001 - Domyślna
        /// </summary>
        public int UoMType { get; set; }

        /// <summary>
        /// Znacznik czasowy
        /// </summary>
        public System.DateTime Timestamp { get; set; }

        /// <summary>
        /// Typ synchronizacji
        /// </summary>
        public short SyncType { get; set; }
    }
}
