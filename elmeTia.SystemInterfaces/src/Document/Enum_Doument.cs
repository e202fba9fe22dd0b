namespace elmeTia.SystemInterfaces.Document
{
#pragma warning disable 1591
    public enum E_DocumentType
    {
        /// <summary>
        /// The numbers are not consecutive; keep existing values when adding members.
        /// </summary>
        NoType = 0,
        PI = 1,          // Protokół Inwentaryzacji
        SI = 2,          // Arkusz spisu z natury
        PR = 5,          // Przyjęcie z magazynu
        PS = 6,          // Przychód ze sprzedaży
        WT = 9,          // WZ dla ZT
        WR = 10,          // Rozchód do magazynu
        WS = 11,          // Rozchód na sprzedaż
        GRN = 12,
        GIN = 13,
        RSR = 14,          // Dowód wewnętrzny
        PO = 15,          // Przyjęcie zewnętrzne
        SO = 16,          // Wydanie zewnętrzne
        SR = 21,          // KALKULACJA FIRMOWA
        ST = 29,
        BoS = 30,          // Paragon
        BoSN = 31          // Paragon imienny
    }
    /// <summary>
    /// Many names share one value, so converting a value back to a name cannot tell which subtype
    /// was meant; compare by number.
    /// </summary>
    public enum E_DocumentSubtype
    {
        /// <summary>
        /// The meaning of a subtype value depends on E_DocumentType.
        /// </summary>
        Basic = 0,
        FZr = 1,
        FSd = 1,
        KFZn = 1, // faktura zaliczkowa/czesciowa
        KFSn = 1, // Faktura VAT Wał z góry
        PZa = 1, // doc typu PZ
        WZa = 1, // doc typu WZ
        ZWn = 1, // zgłoszenie wewnętrzne a wyżej
        PAf = 1, // protokół awarii a wyżej
        ZKzal = 1, // karta zalecenia confirmation

        FZz = 2, // faktura zaliczkowa/calkowita
        FSz = 2, // Faktura VAT zaliczkowa/calkowita
        PZv = 2, // dokument przychodu zewnetrzny a wyzej
        WZv = 2, // dokument rozchodu zewnetrzny a wyzej
        PAi = 2, // Protokól awarii zewnętrzny
        KFSzc = 2, //Korekta wartości sprzedaży zaliczkowa /całkowita

        FSzal = 3,
        PZk = 3, // dokument przychodu w konfiguracji a wyżej
        WZk = 3, // dokument rozchodu w konfiguracji a wyżej
        PAk = 3, // Protokół awarii z konfiguracji

        FSzc = 4,
        FSzk = 5
    }
    public enum E_DocumentStatus
    {
        DelayedWarehouseMovement = 1, // Odłożone na magazyn
        CallWarehouseMovement = 2,  // Wywołane z magazynu
        WithoutReservation = 3,
        Reserved = 4,
        Realized = 5, // Zrealizowane
        WithdrawedWarehouseMovement = 6
    }
#pragma warning restore 1591
}
