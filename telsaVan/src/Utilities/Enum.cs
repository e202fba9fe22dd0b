/*
 * Enumerations shared by the program: target system, dialog kind, print layout type and
 * application menu module. Description attributes from System.ComponentModel attach a Polish label
 * to each value, which can be read through reflection.
 */
using System.ComponentModel;

namespace telsaVan.Utilities
{
    #region Subsystemy
    /// <summary>
    /// Values start at 1, so a default-initialised E_System (0) matches no member.
    /// </summary>
    public enum E_System { Subiekt = 1, Navireo = 2, Nexo = 3 }
    #endregion

    #region Dialogi
    public enum E_DialogType { Alert = 1, Error = 2, Info = 3, Question = 4 }
    #endregion

    #region Typy wydruku
    /// <summary>
    /// Values are fixed rather than sequential. Each text variant is the negative of its base
    /// layout, for example FS = 2 and FStxt = -2, so the absolute value of a text layout gives its
    /// base type.
    /// </summary>
    public enum E_PrintLayoutTypes
    {
        [Description("Faktura Sprzedaży")]
        FS = 2,
        [Description("Wydanie Zewnętrzne")]
        WZ = 11,
        [Description("Zamówienie od Klienta")]
        ZK = 16,
        [Description("Paragon / Paragon Imienny")]
        PA = 21,
        [Description("Oferta Sprzedaży")]
        TS = 90,
        /// <summary>
        /// CashReport through Report use 98 to 101; only CashReport and CashDocument have text
        /// variants.
        /// </summary>
        [Description("Raport Rozliczeniowy")]
        CashReport = 98,
        [Description("KP oraz KW")]
        CashDocument = 99,
        [Description("Katalog Produktów")]
        Catalogue = 100,
        [Description("Zestawienie")]
        Report = 101,
        [Description("Faktura Sprzedaży tekstowy")]
        FStxt = -2,
        [Description("Wydanie Zewnętrzne tekstowy")]
        WZtxt = -11,
        [Description("Zamówienie od Klienta tekstowy")]
        ZKtxt = -16,
        [Description("Paragon / Paragon Imienny tekstowy")]
        PAtxt = -21,
        [Description("Oferta Sprzedaży tekstowy")]
        TStxt = -90,
        [Description("Raport Rozliczeniowy tekstowy")]
        CashReporttxt = -98,
        [Description("KP oraz KW tekstowy")]
        CashDocumenttxt = -99
    }
    #endregion

    #region Moduły aplikacji
    /// <summary>
    /// Members have no explicit values, so they number from 0 in declaration order (Products = 0 up
    /// to BHelperOrder = 19); inserting or reordering members changes every later number.
    /// </summary>
    public enum E_ApplicationMenuItem
    {
        [Description("Towary i usługi")]
        Products,
        [Description("Kontrahenci")]
        Customers,
        [Description("Nowy dokument")]
        NeeDocument,
        [Description("Kasa")]
        Cash,
        [Description("Dokumenty")]
        Documents,
        [Description("Oferty sprzedaży")]
        SaleChance,
        [Description("Kalendarz")]
        Calendar,
        [Description("Zadania")]
        Tasks,
        [Description("Zestawienia")]
        Reports,
        [Description("Progi sprzedaży")]
        Targets,
        [Description("Inwentaryzacja")]
        Stocktaking,
        /// <summary>
        /// The B-prefixed members form one block after Stocktaking, starting at BOrders = 11.
        /// </summary>
        [Description("Lista zamówień")]
        BOrders,
        [Description("Zamówienie klienta")]
        BOrder,
        [Description("Lista zam. tortów")]
        BCakesList,
        [Description("Potwierdzenie tortu")]
        BCakeConfirmation,
        [Description("Zamówienie tortu")]
        BCakeOrder,
        [Description("Nadwyżki i braki")]
        BExcessLacks,
        [Description("Zwroty")]
        BReturns,
        [Description("Inwentaryzacja piek.")]
        BStocktaking,
        [Description("Zamówienie pomocnicze")]
        BHelperOrder
    }
    #endregion
}
