/*
 * Connects a mobile client to the SQL Server database and to the central licence server. It
 * handles device activation, deactivation and status checks, loads the device's configuration,
 * stores GPS readings, lists cash register balances and delivers licences. The reading methods
 * call a stored procedure and turn its rows into ClE_Params, ClE_Cashbox or ClE_LicenceElement
 * objects. ConvertToJSONParams, ConvertToJSONDeactive and ConvertCashBoxToJSON turn results into
 * JSON text for the client. ActivateDevice reads the configuration first and then registers the
 * device through ActivateOnServer, while DeactivateDevice unregisters on the server before it
 * touches the database. Every database method takes an open connection owned by the caller and
 * none of them closes it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Text;
using eltaVio.Utilities;
using MobileBase.Utilities;
using eltaVio.Entity;
using JSON;


namespace eltaVio.Buisness
{
    /// <summary>
    /// The class holds no fields, so each call depends only on its arguments, the database and the
    /// licence server, and calls on different connections share no data through this class.
    /// </summary>
    public static class ClM_Device
    {
        #region ActivateDevice
        /// <summary> Aktywuje urządzenie mobilne w bazie danych, wywołuje procedurę sklepową sp_mob_DeviceActivation,
        /// pobiera otrzymane z niej parametry konfiguracyjne, oraz parametry firmy i składa je na wspólny obiekt ClE_Params wynikowy.
        /// </summary>
        /// <param name="vrpConnection"> Połączenie do bazy danych.</param>
        /// <param name="vrpDeviceId"> ID aktywowanego urządzenia mobilnego.</param>
        /// <param name="vrpLicenceKey"> Klucz licencyjny.</param>
        /// <param name="vrpAccuracy"> Dokładność danych.</param>
        /// <returns> Obiekt typu ClE_Params.</returns>

        internal static ClE_Params ActivateDevice(SqlConnection vrpConnection, string vrpDeviceId, string vrpLicenceKey, byte vrpAccuracy)
        {
            // A new command is built on every call. The using block below disposes it when the
            // method leaves, but the connection stays open and still belongs to the caller.
            SqlCommand vlCommand = new SqlCommand("sp_mob_DeviceActivation");
            vlCommand.CommandType = CommandType.StoredProcedure;
            vlCommand.Connection = vrpConnection;
            using (vlCommand)
            {
                ClE_Params res = new ClE_Params();
                // @activate is sent as bit 1; DeactivateDevice sends 0 to the same procedure.
                // Because the command is a stored procedure call, SqlClient binds parameters by
                // name, so the order of the Add calls below does not matter.
                SqlParameter vlActivation = new SqlParameter("@activate", SqlDbType.Bit) { Direction = ParameterDirection.Input, Value = 1 };
                SqlParameter vlDeviceId = new SqlParameter("@device_id", SqlDbType.VarChar) { Direction = ParameterDirection.Input, Value = vrpDeviceId };
                vlCommand.Parameters.Add(vlDeviceId);
                vlCommand.Parameters.Add(vlActivation);

                // Precision is not read from the database. It is copied from the caller's argument
                // before any row is read, so it is set even when the procedure returns no rows at
                // all.
                res.Precision = vrpAccuracy;

                try
                {
                    // The procedure returns a key/value result set in which every row carries
                    // three columns. The table column names the source group, the name column
                    // names the setting and the value column holds it. Each row is matched on both
                    // names, so row order does not matter, and a repeated table/name pair lets the
                    // later row overwrite the earlier one. A result without the table, name or
                    // value column makes the indexer throw IndexOutOfRangeException.
                    using (SqlDataReader dr = vlCommand.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            // A row whose table is NULL is skipped. A row whose table or name
                            // matches none of the case-sensitive labels below is also ignored
                            // without error. Any property that no row reaches keeps the default
                            // ClE_Params gives it.
                            if (dr["table"] != DBNull.Value)
                            {
                                switch (Convert.ToString(dr["table"]))
                                {
                                    #region Parameters
                                    // tb_mob_user rows hold the device user's state: the status
                                    // that ConvertToJSONParams maps to limit, ok or wait, the last
                                    // used number of each document series, the document prefix and
                                    // the user id.
                                    case "tb_mob_user":
                                        if (dr["name"] != DBNull.Value)
                                        {
                                            switch (Convert.ToString(dr["name"]))
                                            {
                                                case "status":
                                                    // A NULL value leaves the property untouched rather
                                                    // than resetting it. Convert.ToInt16 throws
                                                    // OverflowException for a number outside
                                                    // -32768..32767 and FormatException for non-numeric
                                                    // text. Either exception leaves the method before
                                                    // the licence server is contacted.
                                                    if (dr["value"] != DBNull.Value)
                                                        res.Status = Convert.ToInt16(dr["value"]);
                                                    break;
                                                // The five us_last* counters use Convert.ToInt32, so
                                                // a value above 2147483647 throws OverflowException.
                                                // They are later sent unchanged as lastFSNumber,
                                                // lastPANumber, lastWZNumber, lastKPNumber and
                                                // lastKWNumber.
                                                case "us_lastFS":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.LastFS = Convert.ToInt32(dr["value"]);
                                                    break;
                                                case "us_lastPA":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.LastPA = Convert.ToInt32(dr["value"]);
                                                    break;
                                                case "us_lastWZ":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.LastWZ = Convert.ToInt32(dr["value"]);
                                                    break;
                                                case "us_lastKP":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.LastKP = Convert.ToInt32(dr["value"]);
                                                    break;
                                                case "us_lastKW":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.LastKW = Convert.ToInt32(dr["value"]);
                                                    break;
                                                // The prefix text is sent to the client as
                                                // docPrefix, and us_uz_id below becomes userID.
                                                case "us_prefix":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.Prefix = Convert.ToString(dr["value"]);
                                                    break;
                                                case "us_uz_id":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.UserID = Convert.ToInt32(dr["value"]);
                                                    break;
                                            }
                                        }
                                        break;
                                    // adr__Ewid and rb__RachBankowy rows fill the company block of
                                    // the JSON: name, address, city, postal code, phone, tax
                                    // number, account number and bank. All of them are copied as
                                    // text without trimming or validation.
                                    case "adr__Ewid":
                                        if (dr["name"] != DBNull.Value)
                                        {
                                            switch (Convert.ToString(dr["name"]))
                                            {
                                                case "adr_NazwaPelna":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.CompanyName = Convert.ToString(dr["value"]);
                                                    break;
                                                case "adr_Adres":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.CompanyAddress = Convert.ToString(dr["value"]);
                                                    break;
                                                case "adr_Miejscowosc":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.CompanyCity = Convert.ToString(dr["value"]);
                                                    break;
                                                case "adr_Kod":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.CompanyPostal = Convert.ToString(dr["value"]);
                                                    break;
                                                case "adr_Telefon":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.CompanyPhone = Convert.ToString(dr["value"]);
                                                    break;
                                                case "adr_NIP":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.CompanyNIP = Convert.ToString(dr["value"]);
                                                    break;
                                            }
                                        }
                                        break;
                                    case "rb__RachBankowy":
                                        if (dr["name"] != DBNull.Value)
                                        {
                                            switch (Convert.ToString(dr["name"]))
                                            {
                                                case "rb_Numer":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.CompanyAccNumber = Convert.ToString(dr["value"]);
                                                    break;
                                                case "rb_Bank":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.CompanyBank = Convert.ToString(dr["value"]);
                                                    break;
                                            }
                                        }
                                        break;
                                    // kh_Parametr rows are numeric action codes converted to
                                    // Int16, and ConvertToJSONParams passes them on unchanged.
                                    // khp_AkcjaJeden becomes oneDocCredValAction,
                                    // khp_AkcjaSpoznienie latenessAction and khp_StosujAkcjeDoZK
                                    // ordersAction. khp_ZezwalajOdroczone becomes
                                    // allowNewCustomerCredit, khp_AkcjaLiczba
                                    // creditDocCountAction, khp_AkcjaWszystkie creditDocSumAction
                                    // and khp_KontrolaNIP TINControl.
                                    case "kh_Parametr":
                                        if (dr["name"] != DBNull.Value)
                                        {
                                            switch (Convert.ToString(dr["name"]))
                                            {
                                                case "khp_AkcjaJeden":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.CreditMaxOneDocAction = Convert.ToInt16(dr["value"]);
                                                    break;
                                                case "khp_AkcjaSpoznienie":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.LatenessMaxAction = Convert.ToInt16(dr["value"]);
                                                    break;
                                                case "khp_StosujAkcjeDoZK":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.ActionsForOrder = Convert.ToInt16(dr["value"]);
                                                    break;
                                                case "khp_ZezwalajOdroczone":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.DelayedPayments = Convert.ToInt16(dr["value"]);
                                                    break;
                                                case "khp_AkcjaLiczba":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.CreditDocCountAction = Convert.ToInt16(dr["value"]);
                                                    break;
                                                case "khp_AkcjaWszystkie":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.CreditDocSumAction = Convert.ToInt16(dr["value"]);
                                                    break;
                                                case "khp_KontrolaNIP":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.TINControl = Convert.ToInt16(dr["value"]);
                                                    break;
                                            }
                                        }
                                        break;
                                    // tb_mob_parameters rows mix three kinds of value. Flags are
                                    // read with Convert.ToBoolean, which accepts bit and numeric
                                    // values (non-zero is true) and the text True or False but
                                    // throws FormatException for text such as 1. Numeric codes are
                                    // read with Convert.ToInt16 or Convert.ToInt32. Free text such
                                    // as pa_doctypes or pa_appmodules is kept as a string.
                                    case "tb_mob_parameters":
                                        if (dr["name"] != DBNull.Value)
                                        {
                                            switch (Convert.ToString(dr["name"]))
                                            {
                                                case "pa_pricelevels":
                                                    if (dr["value"] != DBNull.Value)
                                                    {
                                                        // Once this branch has run, PriceLevels is never
                                                        // null, because a value that converts to null or
                                                        // empty becomes an empty string. activePriceLevels
                                                        // in the JSON is then a string.
                                                        res.PriceLevels = Convert.ToString(dr["value"]);
                                                        if (String.IsNullOrEmpty(res.PriceLevels))
                                                            res.PriceLevels = "";
                                                    }
                                                    break;
                                                case "pa_settlements":
                                                    // pa_settlements becomes canSettleDoc, and pa_cubby
                                                    // and pa_buffer become cubbyActive and bufferActive,
                                                    // sent as 1 or 0.
                                                    if (dr["value"] != DBNull.Value)
                                                        res.Settlements = Convert.ToInt16(dr["value"]);
                                                    break;
                                                case "pa_cubby":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.Cubby = Convert.ToBoolean(dr["value"]);
                                                    break;
                                                case "pa_buffer":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.Buffer = Convert.ToBoolean(dr["value"]);
                                                    break;
                                                // When the value arrives as text, Convert.ToDecimal
                                                // parses it with the current culture. pa_markup
                                                // below uses an explicit decimal separator instead.
                                                // The result is sent as priceMarginValue.
                                                case "pa_marginvalue":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.MarginValue = Convert.ToDecimal(dr["value"]);
                                                    break;
                                                // pa_canchangeprice is an Int16 code, not a flag,
                                                // and is sent unchanged as canChangePrice. The
                                                // neighbouring pa_canchangesellingstrategy and
                                                // pa_canseemargin are flags sent as
                                                // canChangeSellingStrategy and showMargin.
                                                case "pa_canchangeprice":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.PriceChange = Convert.ToInt16(dr["value"]);
                                                    break;
                                                case "pa_canchangesellingstrategy":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.SellingStrategyChange = Convert.ToBoolean(dr["value"]);
                                                    break;
                                                case "pa_canseemargin":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.Margin = Convert.ToBoolean(dr["value"]);
                                                    break;
                                                case "pa_paymentdate":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.CanChangePaymentDate = Convert.ToBoolean(dr["value"]);
                                                    break;
                                                case "pa_canchangediscount":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.DiscountChange = Convert.ToBoolean(dr["value"]);
                                                    break;
                                                // A positive pa_ownwarehouse id also switches on
                                                // canPrintInvoicesOffline in ConvertToJSONParams;
                                                // zero or a negative id leaves that key at 0.
                                                case "pa_ownwarehouse":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.OwnWarehouseId = Convert.ToInt32(dr["value"]);
                                                    break;
                                                case "pa_defaultsellingstrategy":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.DefaultSellingStrategy = Convert.ToInt16(dr["value"]);
                                                    break;
                                                case "pa_maxdiscount":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.MaxDiscount = Convert.ToInt32(dr["value"]);
                                                    break;
                                                // The buffer flags here and pa_bufferdelete below
                                                // map to setNumberInBuffer and canDeleteFromBuffer.
                                                // pa_onetimeproduct becomes canAddSingleProd.
                                                case "pa_buffersetnumber":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.SetNumberInBuffer = Convert.ToBoolean(dr["value"]);
                                                    break;
                                                case "pa_doctypes":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.DocTypes = Convert.ToString(dr["value"]);
                                                    break;
                                                case "pa_onetimeproduct":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.OneTimeProduct = Convert.ToBoolean(dr["value"]);
                                                    break;
                                                case "pa_bufferdelete":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.CanDeleteFromBuffer = Convert.ToBoolean(dr["value"]);
                                                    break;
                                                // The payment and phone flags map to
                                                // allowCashMethod, canAddPhone and canEditPhone.
                                                // Like every flag in this result, each is sent as 1
                                                // or 0.
                                                case "pa_cashmethod":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.CashMethod = Convert.ToBoolean(dr["value"]);
                                                    break;
                                                case "pa_phoneadd":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.PhonesAdd = Convert.ToBoolean(dr["value"]);
                                                    break;
                                                case "pa_phoneedit":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.PhonesEdit = Convert.ToBoolean(dr["value"]);
                                                    break;
                                                case "pa_settingspass":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.PassString = Convert.ToString(dr["value"]);
                                                    break;
                                                case "pa_customeredit":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.CustomerEdit = Convert.ToBoolean(dr["value"]);
                                                    break;
                                                // The customer flags map to customerEdit,
                                                // customerAdd, attributesEdit and
                                                // canOneTimeCustomer. pa_orderreservation below is
                                                // an Int16 code sent as canReserveInZK.
                                                case "pa_customeradd":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.CustomerAdd = Convert.ToBoolean(dr["value"]);
                                                    break;
                                                case "pa_attributesedit":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.CustomerAttrEdit = Convert.ToBoolean(dr["value"]);
                                                    break;
                                                case "pa_onetimecustomer":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.OneTimeCustomer = Convert.ToBoolean(dr["value"]);
                                                    break;
                                                case "pa_orderreservation":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.OrderReservation = Convert.ToInt16(dr["value"]);
                                                    break;
                                                case "pa_customerpaymentsedit":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.CustomerPaymentEdit = Convert.ToBoolean(dr["value"]);
                                                    break;
                                                // pa_defaultcash and pa_offlinecash are cash
                                                // register ids. A positive pa_offlinecash later
                                                // becomes ownCashId and sets canSetNumberCash to 1,
                                                // while zero or less sends ownCashId as an empty
                                                // string.
                                                case "pa_defaultcash":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.DefaultCashRegister = Convert.ToInt32(dr["value"]);
                                                    break;
                                                case "pa_offlinecash":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.OfflineCashReg = Convert.ToInt32(dr["value"]);
                                                    break;
                                                // pa_notsyncdocsaction is sent as
                                                // canEditWaitingNotSyncDoc, and pa_cardpayment as
                                                // canAcceptCardPayment.
                                                case "pa_notsyncdocsaction":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.NotSyncDocAction = Convert.ToInt16(dr["value"]);
                                                    break;
                                                case "pa_cardpayment":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.CardPayment = Convert.ToBoolean(dr["value"]);
                                                    break;
                                                // A positive pa_singlecustomer id is sent as the
                                                // text of that id in workAsCustomer; zero or less
                                                // sends an empty string.
                                                case "pa_singlecustomer":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.SingleCustomerId = Convert.ToInt32(dr["value"]);
                                                    break;
                                                case "pa_markup":
                                                    if (dr["value"] != DBNull.Value)
                                                    {
                                                        // The markup arrives as text and is parsed with the
                                                        // separator it contains. A value holding a comma is
                                                        // read with a comma as the decimal separator; any
                                                        // other value is read with a dot, so "12.5" gives
                                                        // 12.5. Empty or non-numeric text throws
                                                        // FormatException.
                                                        String vlMarkup = Convert.ToString(dr["value"]);
                                                        if (vlMarkup.Contains(","))
                                                            res.Markup = decimal.Parse(vlMarkup, new NumberFormatInfo() { NumberDecimalSeparator = "," });
                                                        else
                                                            res.Markup = decimal.Parse(vlMarkup, new NumberFormatInfo() { NumberDecimalSeparator = "." });

                                                    }
                                                    break;
                                                case "pa_notsyncdocsexitaction":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.NotSyncDocsExitAction = Convert.ToInt16(dr["value"]);
                                                    break;
                                                case "pa_canchangecalculationtype":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.CanChangeCalculationType = Convert.ToBoolean(dr["value"]);
                                                    break;
                                                // pa_usesystemprices and pa_systempricelevel become
                                                // useSystemPrices and systemPricesLevel. The
                                                // zero-value and visit-time flags after them become
                                                // allowZeroValueDocument and overwriteVisitTime.
                                                case "pa_usesystemprices":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.UseSytemPrices = Convert.ToBoolean(dr["value"]);
                                                    break;
                                                case "pa_systempricelevel":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.SystemPriceLevel = Convert.ToInt16(dr["value"]);
                                                    break;
                                                case "pa_allowzerodocumentvalue":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.AllowZeroValueDOcument = Convert.ToBoolean(dr["value"]);
                                                    break;
                                                case "pa_overwritevisittime":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.OverwriteVisitTime = Convert.ToBoolean(dr["value"]);
                                                    break;
                                                case "pa_appmodules":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.AppModules = Convert.ToString(dr["value"]);
                                                    break;
                                            }
                                        }
                                        break;
                                    // tb_prm_Parametr rows hold pricing and stock rules. A
                                    // pa_MinPriceLvl of -1 is later sent as an empty
                                    // minPriceLevel, and any other value as the number itself.
                                    case "tb_prm_Parametr":
                                        if (dr["name"] != DBNull.Value)
                                        {
                                            switch (Convert.ToString(dr["name"]))
                                            {
                                                case "pa_MinPriceLvl":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.MinPriceLvl = Convert.ToInt32(dr["value"]);
                                                    break;
                                                case "pa_IndividualPriceLock":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.IndividualPricesLock = Convert.ToBoolean(dr["value"]);
                                                    break;
                                                // pa_LockSaleBeyoundInv becomes
                                                // lockSaleBeyoundInventory and pa_OneBufferDocument
                                                // becomes inBufferOnlyOne. pa_InBufferInventory is
                                                // an Int16 code sent as inBufferInventory.
                                                case "pa_LockSaleBeyoundInv":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.LockSellBeyoundInv = Convert.ToBoolean(dr["value"]);
                                                    break;
                                                case "pa_InBufferInventory":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.InBufferInventory = Convert.ToInt16(dr["value"]);
                                                    break;
                                                case "pa_OneBufferDocument":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.OneDocInBuffer = Convert.ToBoolean(dr["value"]);
                                                    break;
                                                // pa_Margin is an Int16 code sent as marginType,
                                                // separate from the pa_canseemargin flag.
                                                // pa_DefaultSellPrice below is sent as
                                                // defaultPriceLevel.
                                                case "pa_Margin":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.MarginLevel = Convert.ToInt16(dr["value"]);
                                                    break;
                                                case "pa_AutoCustomerSymbol":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.AutoCustomerSymbol = Convert.ToBoolean(dr["value"]);
                                                    break;
                                                case "pa_DefaultSellPrice":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.DefaultSellPrice = Convert.ToInt32(dr["value"]);
                                                    break;
                                            }
                                        }
                                        break;

                                    // tb_par_Parameter rows carry the custom price options and the
                                    // bakery settings. pa_BakeryTransferDocumentsRemovePeriod and
                                    // pa_BakeryDocumentRequireConfirmation are kept as text, while
                                    // pa_BakeryReturnRequireConfirmation is an Int16 code, so each
                                    // value must fit the conversion used here.
                                    case "tb_par_Parameter":
                                        if (dr["name"] != DBNull.Value)
                                        {
                                            switch (Convert.ToString(dr["name"]))
                                            {
                                                // The four custom price flags become
                                                // useCustomerDiscount,
                                                // useCustomerDiscountAtCustomPrice,
                                                // overwriteZeroPrice and allowDefaultPrice.
                                                case "pa_usecustomerdiscount":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.CustomPricesUseCustomerDiscount = Convert.ToBoolean(dr["value"]);
                                                    break;
                                                case "pa_usecustomerdiscountatcustomprice":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.CustomPricesDiscountAtCustomPrice = Convert.ToBoolean(dr["value"]);
                                                    break;
                                                case "pa_zastapZeroweCeny":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.CustomPricesOverwriteZeroPrice = Convert.ToBoolean(dr["value"]);
                                                    break;
                                                case "pa_uwzgledniajDomyslneCeny":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.CustomPricesAllowDafaultPrice = Convert.ToBoolean(dr["value"]);
                                                    break;
                                                // The category ids and
                                                // pa_BakeryDeliveryPointAttributeId are Int32 values
                                                // sent as bakeryIndividualOrderCategory,
                                                // bakeryCakeOrderCategory and bakeryCusDevileryAttr.
                                                // pa_CakeOrderRequiredFields passes through as text.
                                                case "pa_IndividualOrderCategory":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.BakeryIndivOrdCategory = Convert.ToInt32(dr["value"]);
                                                    break;
                                                case "pa_CakeOrderCategory":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.BakeryCakeOrdCategory = Convert.ToInt32(dr["value"]);
                                                    break;
                                                case "pa_CakeOrderRequiredFields":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.CakeOrderRequiredFIleds = Convert.ToString(dr["value"]);
                                                    break;
                                                case "pa_BakeryDeliveryPointAttributeId":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.BakeryDeliveryPointAttrId = Convert.ToInt32(dr["value"]);
                                                    break;
                                                case "pa_BakeryTransferDocumentsRemovePeriod":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.TransferDocumentRemovePeriod = Convert.ToString(dr["value"]);
                                                    break;
                                                case "pa_BakeryReturnRequireConfirmation":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.BakeryReturnRequireConfirmation = Convert.ToInt16(dr["value"]);
                                                    break;
                                                case "pa_BakeryDocumentRequireConfirmation":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.BakeryDocumentRequireConfirmation = Convert.ToString(dr["value"]);
                                                    break;
                                                // The two enable flags and two timer values below
                                                // keep their pa_ names as keys in the JSON. The
                                                // timers are Int32 and the flags are sent as 1 or 0.
                                                case "pa_BakeryCheckDocumentStatusActivityEnable":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.BakeryCheckDocumentStatusActivityEnable = Convert.ToBoolean(dr["value"]);
                                                    break;
                                                case "pa_BakeryCheckDocStatusActivityTimerValue":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.BakeryCheckDocStatusActivityTimerValue = Convert.ToInt32(dr["value"]);
                                                    break;
                                                case "pa_BakeryCheckDocumentPreparationActivityEnable":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.BakeryCheckDocumentPreparationActivityEnable = Convert.ToBoolean(dr["value"]);
                                                    break;
                                                case "pa_BakeryCheckDocumentPreparationActivityTimerValue":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.BakeryCheckDocumentPreparationActivityTimerValue = Convert.ToInt32(dr["value"]);
                                                    break;
                                            }
                                        }
                                        break;
                                    #endregion
                                    #region Discounts
                                    // LEO_SystemRabatowy_Ustawienia rows fill three discount
                                    // settings. ConvertToJSONParams sends LeoRabatyUst1 and
                                    // LeoRabatyUst2 as leoPricesConf1 and leoPricesConf2.
                                    case "LEO_SystemRabatowy_Ustawienia":
                                        if (dr["name"] != DBNull.Value)
                                        {
                                            switch (Convert.ToString(dr["name"]))
                                            {
                                                case "us_Ustawienie1":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.LeoRabatyUst1 = Convert.ToInt32(dr["value"]);
                                                    break;
                                                case "us_Ustawienie2":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.LeoRabatyUst2 = Convert.ToInt32(dr["value"]);
                                                    break;
                                                case "us_Ustawienie3":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.LeoRabatyUst3 = Convert.ToInt32(dr["value"]);
                                                    break;
                                            }
                                        }
                                        break;
                                    #endregion
                                }
                            }
                        }
                        // The licence server is contacted only after every row has been read
                        // without a conversion error. By then sp_mob_DeviceActivation has already
                        // run with @activate 1, and nothing in this method reverts that call when
                        // ActivateOnServer throws.
                        ActivateOnServer(vrpDeviceId,vrpLicenceKey);
                        return res;
                    }
                }
                catch
                {
                    // The bare throw keeps the original stack trace, so callers see the
                    // SqlException or conversion error from the loop unchanged.
                    throw;
                }
            }
        }


        #endregion

        #region DeactivateDevice
        /// <summary>  Deaktywuje urządzenie mobilne na serwerze licencji oraz w bazie danych, wywołuje procedurę sklepową sp_mob_DeviceActivation
        /// i zwraca otrzymany z niej wynik.
        /// </summary>
        /// <param name="vrpConnection"> Połączenie do bazy danych.</param>
        /// <param name="vrpDeviceId"> ID aktywowanego urządzenia mobilnego.</param>
        /// <param name="vrpLicenseKey">Klucz licencyjny urządzenia</param>
        /// <returns> Int wskazujący stan deaktywacji urządzenia.</returns>
        internal static int DeactivateDevice(SqlConnection vrpConnection, string vrpDeviceId, string vrpLicenseKey)
        {
            // This uses the same stored procedure as ActivateDevice but with @activate 0. It reads
            // only the first cell of the result instead of a key/value result set.
            SqlCommand vlCommand = new SqlCommand("sp_mob_DeviceActivation");
            vlCommand.CommandType = CommandType.StoredProcedure;
            vlCommand.Connection = vrpConnection;
            using (vlCommand)
            {
                SqlParameter vlActivation = new SqlParameter("@activate", SqlDbType.Bit) { Direction = ParameterDirection.Input, Value = 0 };
                SqlParameter vlDeviceId = new SqlParameter("@device_id", SqlDbType.VarChar) { Direction = ParameterDirection.Input, Value = vrpDeviceId };
                vlCommand.Parameters.Add(vlDeviceId);
                vlCommand.Parameters.Add(vlActivation);

                try
                {
                    // The licence server is called first. If it gives no answer or reports an
                    // error, DeactivateOnServer throws and the stored procedure never runs, so
                    // this call leaves the database unchanged.
                    DeactivateOnServer(vrpDeviceId,vrpLicenseKey);
                    // ExecuteScalar returns null when the procedure yields no rows, and
                    // Convert.ToInt32 turns that into 0. A NULL in the first cell arrives as
                    // DBNull and throws InvalidCastException.
                    return Convert.ToInt32(vlCommand.ExecuteScalar());
                }
                catch (Exception vlex)
                {
                    throw vlex;
                }
            }
        }
        #endregion

        #region GetDeviceStatus
        /// <summary> Sprawdza, czy urządzenie jest aktywne, wywołuje procedurę sklepową sp_mob_CheckDeviceActive.
        /// </summary>
        /// <param name="vrpConnection"> Połączenie do bazy danych.</param>
        /// <param name="vrpDeviceId"> ID aktywowanego urządzenia mobilnego.</param>
        /// <returns> Int wskazujący aktywność urządzenia.</returns>
        internal static int GetDeviceStatus(SqlConnection vrpConnection, string vrpDeviceId)
        {
            // Only @device_id is sent, and the first result cell is read as the status number. As
            // in DeactivateDevice, no rows gives 0 and a NULL cell throws.
            SqlCommand vlCommand = new SqlCommand("sp_mob_CheckDeviceActive");
            vlCommand.CommandType = CommandType.StoredProcedure;
            vlCommand.Connection = vrpConnection;
            using (vlCommand)
            {
                SqlParameter vlDeviceId = new SqlParameter("@device_id", SqlDbType.VarChar) { Direction = ParameterDirection.Input, Value = vrpDeviceId };
                vlCommand.Parameters.Add(vlDeviceId);
                try
                {
                    return Convert.ToInt32(vlCommand.ExecuteScalar());
                }
                catch (Exception vlex)
                {
                    throw vlex;
                }
            }
        }
        #endregion

        #region ConvertToJSONDeactive
        /// <summary> Przekształca int deaktywacji urządzenia na JSON.
        /// </summary>
        /// <param name="vrpDeactivationStatus"> Int deaktywacji urządzenia.</param>
        /// <returns> String zawierający wartości pretransformowane na JSON.</returns>
        internal static String ConvertToJSONDeactive(int vrpDeactivationStatus)
        {
            // This returns the JSON string literal "ok", quotes included, whatever status is
            // passed in. Nothing inside the try block can throw.
            try
            {
                return "\"ok\"";
            }
            catch (Exception vlEx)
            {
                throw vlEx;
            }
        }
        #endregion

        #region UserParametersGet
        /// <summary> Pobiera parametry urządzenia mobilnego, wywołuje procedurę sklepową sp_mob_UserParametersList,
        /// pobiera otrzymane z niej parametry konfiguracyjne i składa je na wspólny obiekt ClE_Params wynikowy.
        /// </summary>
        /// <param name="vrpConnection"> Połączenie do bazy danych.</param>
        /// <param name="vrpDeviceId"> ID aktywowanego urządzenia mobilnego.</param>
        /// <param name="vrpAccuracy"> Dokładność danych.</param>
        /// <param name="vrpVersion"> Wersja aplikacji.</param>
        /// <returns> Obiekt typu ClE_Params.</returns>
        internal static ClE_Params UserParametersGet(SqlConnection vrpConnection, string vrpDeviceId, byte vrpAccuracy, String vrpVersion)
        {
            // This reads the same key/value result set as ActivateDevice, but from
            // sp_mob_UserParametersList and without the @activate flag. It does not contact the
            // licence server, so it has no effect on the device's registration there.
            SqlCommand vlCommand = new SqlCommand("sp_mob_UserParametersList");
            vlCommand.CommandType = CommandType.StoredProcedure;
            vlCommand.Connection = vrpConnection;
            using (vlCommand)
            {

                ClE_Params res = new ClE_Params();
                SqlParameter vlDeviceId = new SqlParameter("@device_id", SqlDbType.VarChar) { Direction = ParameterDirection.Input, Value = vrpDeviceId };
                // @version carries the application version from the caller. Its Direction is left
                // at the SqlParameter default, which is Input.
                SqlParameter vlVersion = new SqlParameter("@version", SqlDbType.VarChar) { Value = vrpVersion };
                vlCommand.Parameters.Add(vlDeviceId);
                vlCommand.Parameters.Add(vlVersion);
                // Precision again comes from the argument and never from a row.
                res.Precision = vrpAccuracy;

                try
                {
                    using (SqlDataReader dr = vlCommand.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            // Row handling matches ActivateDevice case by case with two
                            // exceptions: pa_markup, parsed differently below, and
                            // pa_cenapoziomSub in tb_prm_Parametr, which only this method reads.
                            // When a setting is added, both lists need the same change to stay in
                            // step.
                            if (dr["table"] != DBNull.Value)
                            {
                                switch (Convert.ToString(dr["table"]))
                                {
                                    #region Parameters
                                    case "tb_mob_user":
                                        if (dr["name"] != DBNull.Value)
                                        {
                                            switch (Convert.ToString(dr["name"]))
                                            {
                                                // The status read here is the value
                                                // ConvertToJSONParams maps to the status key: 0
                                                // limit, 1 ok, 2 wait.
                                                case "status":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.Status = Convert.ToInt16(dr["value"]);
                                                    break;
                                                case "us_lastFS":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.LastFS = Convert.ToInt32(dr["value"]);
                                                    break;
                                                case "us_lastPA":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.LastPA = Convert.ToInt32(dr["value"]);
                                                    break;
                                                case "us_lastWZ":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.LastWZ = Convert.ToInt32(dr["value"]);
                                                    break;
                                                case "us_lastKP":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.LastKP = Convert.ToInt32(dr["value"]);
                                                    break;
                                                case "us_lastKW":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.LastKW = Convert.ToInt32(dr["value"]);
                                                    break;
                                                case "us_prefix":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.Prefix = Convert.ToString(dr["value"]);
                                                    break;
                                                case "us_uz_id":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.UserID = Convert.ToInt32(dr["value"]);
                                                    break;
                                            }
                                        }
                                        break;
                                    // The company rows are read here as well, so a refresh through
                                    // this method also updates the company block the client
                                    // receives.
                                    case "adr__Ewid":
                                        if (dr["name"] != DBNull.Value)
                                        {
                                            switch (Convert.ToString(dr["name"]))
                                            {
                                                case "adr_NazwaPelna":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.CompanyName = Convert.ToString(dr["value"]);
                                                    break;
                                                case "adr_Adres":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.CompanyAddress = Convert.ToString(dr["value"]);
                                                    break;
                                                case "adr_Miejscowosc":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.CompanyCity = Convert.ToString(dr["value"]);
                                                    break;
                                                case "adr_Kod":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.CompanyPostal = Convert.ToString(dr["value"]);
                                                    break;
                                                case "adr_Telefon":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.CompanyPhone = Convert.ToString(dr["value"]);
                                                    break;
                                                case "adr_NIP":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.CompanyNIP = Convert.ToString(dr["value"]);
                                                    break;
                                            }
                                        }
                                        break;
                                    case "rb__RachBankowy":
                                        if (dr["name"] != DBNull.Value)
                                        {
                                            switch (Convert.ToString(dr["name"]))
                                            {
                                                case "rb_Numer":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.CompanyAccNumber = Convert.ToString(dr["value"]);
                                                    break;
                                                case "rb_Bank":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.CompanyBank = Convert.ToString(dr["value"]);
                                                    break;
                                            }
                                        }
                                        break;
                                    case "kh_Parametr":
                                        if (dr["name"] != DBNull.Value)
                                        {
                                            switch (Convert.ToString(dr["name"]))
                                            {
                                                case "khp_AkcjaJeden":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.CreditMaxOneDocAction = Convert.ToInt16(dr["value"]);
                                                    break;
                                                case "khp_AkcjaSpoznienie":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.LatenessMaxAction = Convert.ToInt16(dr["value"]);
                                                    break;
                                                case "khp_StosujAkcjeDoZK":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.ActionsForOrder = Convert.ToInt16(dr["value"]);
                                                    break;
                                                case "khp_ZezwalajOdroczone":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.DelayedPayments = Convert.ToInt16(dr["value"]);
                                                    break;
                                                case "khp_AkcjaLiczba":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.CreditDocCountAction = Convert.ToInt16(dr["value"]);
                                                    break;
                                                case "khp_AkcjaWszystkie":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.CreditDocSumAction = Convert.ToInt16(dr["value"]);
                                                    break;
                                                case "khp_KontrolaNIP":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.TINControl = Convert.ToInt16(dr["value"]);
                                                    break;
                                            }
                                        }
                                        break;
                                    // A NULL value for any of these settings leaves the default
                                    // ClE_Params gives it, exactly as in ActivateDevice.
                                    case "tb_mob_parameters":
                                        if (dr["name"] != DBNull.Value)
                                        {
                                            switch (Convert.ToString(dr["name"]))
                                            {
                                                case "pa_pricelevels":
                                                    if (dr["value"] != DBNull.Value)
                                                    {
                                                        res.PriceLevels = Convert.ToString(dr["value"]);
                                                        if (String.IsNullOrEmpty(res.PriceLevels))
                                                            res.PriceLevels = "";
                                                    }
                                                    break;
                                                case "pa_settlements":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.Settlements = Convert.ToInt16(dr["value"]);
                                                    break;
                                                case "pa_cubby":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.Cubby = Convert.ToBoolean(dr["value"]);
                                                    break;
                                                case "pa_buffer":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.Buffer = Convert.ToBoolean(dr["value"]);
                                                    break;
                                                case "pa_marginvalue":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.MarginValue = Convert.ToDecimal(dr["value"]);
                                                    break;
                                                case "pa_canchangeprice":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.PriceChange = Convert.ToInt16(dr["value"]);
                                                    break;
                                                case "pa_canchangesellingstrategy":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.SellingStrategyChange = Convert.ToBoolean(dr["value"]);
                                                    break;
                                                case "pa_canseemargin":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.Margin = Convert.ToBoolean(dr["value"]);
                                                    break;
                                                case "pa_paymentdate":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.CanChangePaymentDate = Convert.ToBoolean(dr["value"]);
                                                    break;
                                                case "pa_canchangediscount":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.DiscountChange = Convert.ToBoolean(dr["value"]);
                                                    break;
                                                case "pa_ownwarehouse":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.OwnWarehouseId = Convert.ToInt32(dr["value"]);
                                                    break;
                                                case "pa_defaultsellingstrategy":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.DefaultSellingStrategy = Convert.ToInt16(dr["value"]);
                                                    break;
                                                case "pa_maxdiscount":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.MaxDiscount = Convert.ToInt32(dr["value"]);
                                                    break;
                                                case "pa_buffersetnumber":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.SetNumberInBuffer = Convert.ToBoolean(dr["value"]);
                                                    break;
                                                case "pa_doctypes":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.DocTypes = Convert.ToString(dr["value"]);
                                                    break;
                                                case "pa_onetimeproduct":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.OneTimeProduct = Convert.ToBoolean(dr["value"]);
                                                    break;
                                                case "pa_bufferdelete":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.CanDeleteFromBuffer = Convert.ToBoolean(dr["value"]);
                                                    break;
                                                case "pa_cashmethod":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.CashMethod = Convert.ToBoolean(dr["value"]);
                                                    break;
                                                case "pa_phoneadd":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.PhonesAdd = Convert.ToBoolean(dr["value"]);
                                                    break;
                                                case "pa_phoneedit":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.PhonesEdit = Convert.ToBoolean(dr["value"]);
                                                    break;
                                                case "pa_settingspass":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.PassString = Convert.ToString(dr["value"]);
                                                    break;
                                                case "pa_customeredit":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.CustomerEdit = Convert.ToBoolean(dr["value"]);
                                                    break;
                                                case "pa_customeradd":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.CustomerAdd = Convert.ToBoolean(dr["value"]);
                                                    break;
                                                case "pa_attributesedit":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.CustomerAttrEdit = Convert.ToBoolean(dr["value"]);
                                                    break;
                                                case "pa_onetimecustomer":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.OneTimeCustomer = Convert.ToBoolean(dr["value"]);
                                                    break;
                                                case "pa_orderreservation":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.OrderReservation = Convert.ToInt16(dr["value"]);
                                                    break;
                                                case "pa_customerpaymentsedit":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.CustomerPaymentEdit = Convert.ToBoolean(dr["value"]);
                                                    break;
                                                case "pa_defaultcash":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.DefaultCashRegister = Convert.ToInt32(dr["value"]);
                                                    break;
                                                case "pa_offlinecash":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.OfflineCashReg = Convert.ToInt32(dr["value"]);
                                                    break;
                                                case "pa_notsyncdocsaction":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.NotSyncDocAction = Convert.ToInt16(dr["value"]);
                                                    break;
                                                case "pa_cardpayment":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.CardPayment = Convert.ToBoolean(dr["value"]);
                                                    break;
                                                case "pa_singlecustomer":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.SingleCustomerId = Convert.ToInt32(dr["value"]);
                                                    break;
                                                case "pa_markup":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.Markup = decimal.Parse(Convert.ToString(dr["value"]).Replace(',', '.'), CultureInfo.InvariantCulture);
                                                    break;
                                                case "pa_notsyncdocsexitaction":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.NotSyncDocsExitAction = Convert.ToInt16(dr["value"]);
                                                    break;
                                                case "pa_canchangecalculationtype":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.CanChangeCalculationType = Convert.ToBoolean(dr["value"]);
                                                    break;
                                                case "pa_usesystemprices":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.UseSytemPrices = Convert.ToBoolean(dr["value"]);
                                                    break;
                                                case "pa_systempricelevel":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.SystemPriceLevel = Convert.ToInt16(dr["value"]);
                                                    break;
                                                case "pa_allowzerodocumentvalue":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.AllowZeroValueDOcument = Convert.ToBoolean(dr["value"]);
                                                    break;
                                                case "pa_overwritevisittime":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.OverwriteVisitTime = Convert.ToBoolean(dr["value"]);
                                                    break;
                                                case "pa_appmodules":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.AppModules = Convert.ToString(dr["value"]);
                                                    break;
                                            }
                                        }
                                        break;
                                    case "tb_prm_Parametr":
                                        if (dr["name"] != DBNull.Value)
                                        {
                                            switch (Convert.ToString(dr["name"]))
                                            {
                                                case "pa_MinPriceLvl":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.MinPriceLvl = Convert.ToInt32(dr["value"]);
                                                    break;
                                                case "pa_IndividualPriceLock":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.IndividualPricesLock = Convert.ToBoolean(dr["value"]);
                                                    break;
                                                case "pa_LockSaleBeyoundInv":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.LockSellBeyoundInv = Convert.ToBoolean(dr["value"]);
                                                    break;
                                                case "pa_InBufferInventory":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.InBufferInventory = Convert.ToInt16(dr["value"]);
                                                    break;
                                                case "pa_OneBufferDocument":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.OneDocInBuffer = Convert.ToBoolean(dr["value"]);
                                                    break;
                                                case "pa_Margin":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.MarginLevel = Convert.ToInt16(dr["value"]);
                                                    break;
                                                case "pa_AutoCustomerSymbol":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.AutoCustomerSymbol = Convert.ToBoolean(dr["value"]);
                                                    break;
                                                case "pa_DefaultSellPrice":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.DefaultSellPrice = Convert.ToInt32(dr["value"]);
                                                    break;
                                                // Only this method reads pa_cenapoziomSub. After
                                                // ActivateDevice, IndividualPricesDefaultPrice keeps
                                                // the default ClE_Params gives it, and
                                                // ConvertToJSONParams sends whichever value the
                                                // object holds as individualPricesDefaultPrice.
                                                case "pa_cenapoziomSub":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.IndividualPricesDefaultPrice = Convert.ToInt32(dr["value"]);
                                                    break;


                                            }
                                        }
                                        break;

                                    case "tb_par_Parameter":
                                        if (dr["name"] != DBNull.Value)
                                        {
                                            switch (Convert.ToString(dr["name"]))
                                            {
                                                case "pa_usecustomerdiscount":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.CustomPricesUseCustomerDiscount = Convert.ToBoolean(dr["value"]);
                                                    break;
                                                case "pa_usecustomerdiscountatcustomprice":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.CustomPricesDiscountAtCustomPrice = Convert.ToBoolean(dr["value"]);
                                                    break;
                                                case "pa_zastapZeroweCeny":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.CustomPricesOverwriteZeroPrice = Convert.ToBoolean(dr["value"]);
                                                    break;
                                                case "pa_uwzgledniajDomyslneCeny":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.CustomPricesAllowDafaultPrice = Convert.ToBoolean(dr["value"]);
                                                    break;
                                                case "pa_IndividualOrderCategory":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.BakeryIndivOrdCategory = Convert.ToInt32(dr["value"]);
                                                    break;
                                                case "pa_CakeOrderCategory":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.BakeryCakeOrdCategory = Convert.ToInt32(dr["value"]);
                                                    break;
                                                case "pa_CakeOrderRequiredFields":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.CakeOrderRequiredFIleds = Convert.ToString(dr["value"]);
                                                    break;
                                                case "pa_BakeryDeliveryPointAttributeId":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.BakeryDeliveryPointAttrId = Convert.ToInt32(dr["value"]);
                                                    break;
                                                case "pa_BakeryTransferDocumentsRemovePeriod":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.TransferDocumentRemovePeriod = Convert.ToString(dr["value"]);
                                                    break;
                                                case "pa_BakeryReturnRequireConfirmation":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.BakeryReturnRequireConfirmation = Convert.ToInt16(dr["value"]);
                                                    break;
                                                case "pa_BakeryDocumentRequireConfirmation":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.BakeryDocumentRequireConfirmation = Convert.ToString(dr["value"]);
                                                    break;
                                                case "pa_BakeryCheckDocumentStatusActivityEnable":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.BakeryCheckDocumentStatusActivityEnable = Convert.ToBoolean(dr["value"]);
                                                    break;
                                                case "pa_BakeryCheckDocStatusActivityTimerValue":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.BakeryCheckDocStatusActivityTimerValue = Convert.ToInt32(dr["value"]);
                                                    break;
                                                case "pa_BakeryCheckDocumentPreparationActivityEnable":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.BakeryCheckDocumentPreparationActivityEnable = Convert.ToBoolean(dr["value"]);
                                                    break;
                                                case "pa_BakeryCheckDocumentPreparationActivityTimerValue":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.BakeryCheckDocumentPreparationActivityTimerValue = Convert.ToInt32(dr["value"]);
                                                    break;
                                            }
                                        }
                                        break;
                                    #endregion
                                    #region Discounts
                                    case "LEO_SystemRabatowy_Ustawienia":
                                        if (dr["name"] != DBNull.Value)
                                        {
                                            switch (Convert.ToString(dr["name"]))
                                            {
                                                case "us_Ustawienie1":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.LeoRabatyUst1 = Convert.ToInt32(dr["value"]);
                                                    break;
                                                case "us_Ustawienie2":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.LeoRabatyUst2 = Convert.ToInt32(dr["value"]);
                                                    break;
                                                case "us_Ustawienie3":
                                                    if (dr["value"] != DBNull.Value)
                                                        res.LeoRabatyUst3 = Convert.ToInt32(dr["value"]);
                                                    break;
                                            }
                                        }
                                        break;
                                    #endregion
                                }
                            }
                        }

                    }
                    // The reader is disposed before the result is returned, so the connection can
                    // run another command at once. An empty result set still returns an object
                    // whose only set value is Precision.
                    return res;
                }
                catch
                {
                    throw;
                }
            }
        }
        #endregion

        #region ConvertToJSONParams
        /// <summary> Przekształca obiekt typu ClE_Params na JSON.
        /// </summary>
        /// <param name="vrpActivationStatus"> Obiekt typu ClE_Params.</param>
        /// <param name="vrpParameters"> Lista obiektów typu ClE_Params.</param>
        /// <param name="vrpFields"> Obiekt typu ClE_Params.</param>
        /// <returns> String zawierający wartości pretransformowane na JSON.</returns>
        internal static String ConvertToJSONParams(ClE_Params vrpActivationStatus, List<ClE_Params> vrpParameters, ClE_Params vrpFields)
        {
            try
            {
                // The output is a JSON object with status (when known), company and params. params
                // holds the flat settings plus docNumberSetType, an array with one object per
                // entry of vrpParameters. vrpActivationStatus supplies most values, vrpParameters
                // the per-document numbering and vrpFields the customer and product fields. A null
                // for any of the three throws NullReferenceException.
                ArrayList vlDocNumberSetType = new ArrayList();
                Hashtable vlParametersObject = new Hashtable();
                Hashtable vlParameters = new Hashtable();

                #region ActivationStatus
                // Status 0, 1 and 2 map to limit, ok and wait. Any other value adds no status key,
                // so the client receives an object without it rather than an error.
                if (vrpActivationStatus.Status == 0)
                    vlParametersObject.Add("status", "limit");
                else if (vrpActivationStatus.Status == 1)
                    vlParametersObject.Add("status", "ok");
                else if (vrpActivationStatus.Status == 2)
                    vlParametersObject.Add("status", "wait");
                #endregion
                #region  Adding different DocTypes and translating to json objects
                // Each entry describes the numbering of one document type, encoded as a flag
                // string. For types other than 17 and 18 the first character is 2 when Extensible
                // and UserExtension are both 1, 1 when only Extensible is 1, and 0 otherwise. One
                // character each follows for RegistryExtension, Month and Year. Type 2 with
                // Extensible 1, UserExtension 0, RegistryExtension 1, Month 0 and Year 1 gives
                // "1101". Type 17 with 0, 1 and 1 for the last three flags gives the
                // three-character "011".
                foreach (ClE_Params clObject in vrpParameters)
                {
                    Hashtable vlObject = new Hashtable();
                    String vlNumeration = String.Empty;
                    if (clObject.DocType != 17 && clObject.DocType != 18)
                    {
                        if (clObject.Extensible == 1)
                        {
                            if (clObject.UserExtension == 1)
                                vlNumeration += "2";
                            else
                                vlNumeration += "1";
                        }
                        else
                            vlNumeration += "0";
                    }
                    // Each of these flags counts as set only when it equals exactly 1; 2 or any
                    // other value writes 0.
                    if (clObject.RegistryExtension == 1)
                        vlNumeration += "1";
                    else
                        vlNumeration += "0";
                    if (clObject.Month == 1)
                        vlNumeration += "1";
                    else
                        vlNumeration += "0";
                    if (clObject.Year == 1)
                        vlNumeration += "1";
                    else
                        vlNumeration += "0";
                    vlObject.Add("docType", clObject.DocType);
                    vlObject.Add("numeration", vlNumeration);
                    vlObject.Add("numerationType", clObject.NumerationType);
                    vlObject.Add("documentCalculationTypeNetto", (clObject.DocumentCalculationTypeNetto));

                    // inventoryCheck comes from the stock-check property that matches the document
                    // type. Types 2 and 21 use SaleDocumentInventory, 9 uses
                    // MovementDocumentInventory, 10 and 12 use IncomeDocumentInventory, and 11 and
                    // 13 use OutcomeDocumentInventory. Types 17, 18, 51 and 52 always send 0, and
                    // any other type gets no inventoryCheck key.
                    switch (clObject.DocType)
                    {
                        case 2:
                            vlObject.Add("inventoryCheck", clObject.SaleDocumentInventory);
                            break;
                        case 9:
                            vlObject.Add("inventoryCheck", clObject.MovementDocumentInventory);
                            break;
                        case 10:
                            vlObject.Add("inventoryCheck", clObject.IncomeDocumentInventory);
                            break;
                        case 11:
                            vlObject.Add("inventoryCheck", clObject.OutcomeDocumentInventory);
                            break;
                        case 12:
                            vlObject.Add("inventoryCheck", clObject.IncomeDocumentInventory);
                            break;
                        case 13:
                            vlObject.Add("inventoryCheck", clObject.OutcomeDocumentInventory);
                            break;
                        case 17:
                            vlObject.Add("inventoryCheck", 0);
                            break;
                        case 18:
                            vlObject.Add("inventoryCheck", 0);
                            break;
                        case 21:
                            vlObject.Add("inventoryCheck", clObject.SaleDocumentInventory);
                            break;
                        case 51:
                            vlObject.Add("inventoryCheck", 0);
                            break;
                        case 52:
                            vlObject.Add("inventoryCheck", 0);
                            break;
                    }

                    vlDocNumberSetType.Add(vlObject);
                }
                #endregion
                #region Parameters
                // Every key is added with Hashtable.Add, which throws ArgumentException on a
                // repeated key, so a new setting needs a name not yet used in this table. A
                // Hashtable keeps no insertion order, so the order of keys in the encoded text is
                // not fixed.
                vlParameters.Add("docPrefix", vrpActivationStatus.Prefix);
                vlParameters.Add("lastPANumber", vrpActivationStatus.LastPA);
                vlParameters.Add("lastFSNumber", vrpActivationStatus.LastFS);
                vlParameters.Add("lastWZNumber", vrpActivationStatus.LastWZ);
                vlParameters.Add("lastKPNumber", vrpActivationStatus.LastKP);
                vlParameters.Add("lastKWNumber", vrpActivationStatus.LastKW);
                vlParameters.Add("docNumberSetType", vlDocNumberSetType);
                // Boolean settings are sent as the numbers 1 and 0 rather than as booleans.
                // Numeric codes such as canSettleDoc pass through unchanged.
                vlParameters.Add("showMargin", vrpActivationStatus.Margin ? 1 : 0);
                vlParameters.Add("canSettleDoc", vrpActivationStatus.Settlements);
                vlParameters.Add("oneDocCredValAction", vrpActivationStatus.CreditMaxOneDocAction);
                vlParameters.Add("latenessAction", vrpActivationStatus.LatenessMaxAction);
                vlParameters.Add("ordersAction", vrpActivationStatus.ActionsForOrder);
                vlParameters.Add("canChangePayDate", vrpActivationStatus.CanChangePaymentDate ? 1 : 0);
                vlParameters.Add("cubbyActive", vrpActivationStatus.Cubby ? 1 : 0);
                vlParameters.Add("bufferActive", vrpActivationStatus.Buffer ? 1 : 0);
                vlParameters.Add("priceMarginValue", vrpActivationStatus.MarginValue);
                vlParameters.Add("canChangePrice", vrpActivationStatus.PriceChange);
                vlParameters.Add("canChangeDiscount", vrpActivationStatus.DiscountChange ? 1 : 0);
                vlParameters.Add("canChangeSellingStrategy", vrpActivationStatus.SellingStrategyChange ? 1 : 0);
                vlParameters.Add("activePriceLevels", vrpActivationStatus.PriceLevels);
                vlParameters.Add("ownWarehouseId", vrpActivationStatus.OwnWarehouseId);
                // canPrintInvoicesOffline is derived rather than stored: an OwnWarehouseId of 5
                // gives 1, and an id of 0 gives 0.
                vlParameters.Add("canPrintInvoicesOffline", vrpActivationStatus.OwnWarehouseId > 0 ? 1 : 0);
                vlParameters.Add("defaultSellingStrategy", vrpActivationStatus.DefaultSellingStrategy);
                vlParameters.Add("allowNewCustomerCredit", vrpActivationStatus.DelayedPayments);
                vlParameters.Add("maxDiscount", vrpActivationStatus.MaxDiscount);
                vlParameters.Add("lockSaleBeyoundInventory", vrpActivationStatus.LockSellBeyoundInv ? 1 : 0);
                // -1 marks no minimum price level and is sent as an empty string, so minPriceLevel
                // holds either a number or "".
                if (vrpActivationStatus.MinPriceLvl == -1) vlParameters.Add("minPriceLevel", "");
                else vlParameters.Add("minPriceLevel", vrpActivationStatus.MinPriceLvl);
                vlParameters.Add("individualPriceLock", vrpActivationStatus.IndividualPricesLock ? 1 : 0);
                vlParameters.Add("creditDocSumAction", vrpActivationStatus.CreditDocSumAction);
                vlParameters.Add("creditDocCountAction", vrpActivationStatus.CreditDocCountAction);
                vlParameters.Add("userID", vrpActivationStatus.UserID);
                // whoPayCheck and numerationType are always 0 in this output.
                vlParameters.Add("whoPayCheck", 0);
                vlParameters.Add("numerationType", 0); //obecnie nie używane
                vlParameters.Add("setNumberInBuffer", vrpActivationStatus.SetNumberInBuffer ? 1 : 0);
                vlParameters.Add("docTypes", vrpActivationStatus.DocTypes);
                vlParameters.Add("canAddSingleProd", vrpActivationStatus.OneTimeProduct ? 1 : 0);
                vlParameters.Add("inBufferOnlyOne", vrpActivationStatus.OneDocInBuffer ? 1 : 0);
                vlParameters.Add("inBufferInventory", vrpActivationStatus.InBufferInventory);
                vlParameters.Add("canDeleteFromBuffer", vrpActivationStatus.CanDeleteFromBuffer ? 1 : 0);
                vlParameters.Add("allowCashMethod", vrpActivationStatus.CashMethod ? 1 : 0);
                vlParameters.Add("canAddPhone", vrpActivationStatus.PhonesAdd ? 1 : 0);
                vlParameters.Add("canEditPhone", vrpActivationStatus.PhonesEdit ? 1 : 0);
                vlParameters.Add("countPrecision", vrpActivationStatus.Precision);
                vlParameters.Add("settingsPass", vrpActivationStatus.SettingsPass);
                vlParameters.Add("customerEdit", vrpActivationStatus.CustomerEdit ? 1 : 0);
                vlParameters.Add("customerAdd", vrpActivationStatus.CustomerAdd ? 1 : 0);
                vlParameters.Add("attributesEdit", vrpActivationStatus.CustomerAttrEdit ? 1 : 0);
                vlParameters.Add("canOneTimeCustomer", vrpActivationStatus.OneTimeCustomer ? 1 : 0);
                vlParameters.Add("marginType", vrpActivationStatus.MarginLevel);
                vlParameters.Add("canReserveInZK", vrpActivationStatus.OrderReservation);
                vlParameters.Add("autoCustomerSymbol", vrpActivationStatus.AutoCustomerSymbol ? 1 : 0);
                // With OfflineCashReg 3 the output has ownCashId 3 and canSetNumberCash 1. With 0
                // it has ownCashId "" and canSetNumberCash 0.
                if (vrpActivationStatus.OfflineCashReg > 0)
                    vlParameters.Add("ownCashId", vrpActivationStatus.OfflineCashReg);
                else
                    vlParameters.Add("ownCashId", "");
                vlParameters.Add("defaultCashId", vrpActivationStatus.DefaultCashRegister);
                vlParameters.Add("canSetNumberCash", (vrpActivationStatus.OfflineCashReg > 0) ? 1 : 0);
                vlParameters.Add("canEditCusPayments", vrpActivationStatus.CustomerPaymentEdit ? 1 : 0);
                vlParameters.Add("canEditWaitingNotSyncDoc", vrpActivationStatus.NotSyncDocAction);
                vlParameters.Add("canAcceptCardPayment", vrpActivationStatus.CardPayment ? 1 : 0);
                vlParameters.Add("defaultPriceLevel", vrpActivationStatus.DefaultSellPrice);
                vlParameters.Add("TINControl", vrpActivationStatus.TINControl);
                // A SingleCustomerId of 42 is sent as the string "42", and zero or less sends "",
                // so workAsCustomer is always a string.
                vlParameters.Add("workAsCustomer", (vrpActivationStatus.SingleCustomerId > 0 ) ? vrpActivationStatus.SingleCustomerId.ToString() : ""); 
                vlParameters.Add("bakeryIndividualOrderCategory", vrpActivationStatus.BakeryIndivOrdCategory);
                vlParameters.Add("bakeryCakeOrderCategory", vrpActivationStatus.BakeryCakeOrdCategory);
                vlParameters.Add("markupValue", vrpActivationStatus.Markup);
                vlParameters.Add("useCustomerDiscount", vrpActivationStatus.CustomPricesUseCustomerDiscount ? 1 : 0);
                vlParameters.Add("useCustomerDiscountAtCustomPrice", vrpActivationStatus.CustomPricesDiscountAtCustomPrice ? 1 : 0);
                vlParameters.Add("overwriteZeroPrice", vrpActivationStatus.CustomPricesOverwriteZeroPrice ? 1 : 0);
                vlParameters.Add("allowDefaultPrice", vrpActivationStatus.CustomPricesAllowDafaultPrice ? 1 : 0);
                vlParameters.Add("notSyncDocsExitAction", vrpActivationStatus.NotSyncDocsExitAction);
                vlParameters.Add("canChangeCalculationType", vrpActivationStatus.CanChangeCalculationType ? 1 : 0);
                vlParameters.Add("cakeOrderRequiredFields", vrpActivationStatus.CakeOrderRequiredFIleds);
                vlParameters.Add("bakeryCusDevileryAttr", vrpActivationStatus.BakeryDeliveryPointAttrId);
                vlParameters.Add("useSystemPrices", vrpActivationStatus.UseSytemPrices ? 1 : 0);
                vlParameters.Add("systemPricesLevel", vrpActivationStatus.SystemPriceLevel);
                vlParameters.Add("allowZeroValueDocument", vrpActivationStatus.AllowZeroValueDOcument ? 1 : 0);
                vlParameters.Add("overwriteVisitTime", vrpActivationStatus.OverwriteVisitTime ? 1 : 0);
                vlParameters.Add("bakeryDocumentRemoveParam", vrpActivationStatus.TransferDocumentRemovePeriod);
                vlParameters.Add("appModules", vrpActivationStatus.AppModules);
                vlParameters.Add("individualPricesDefaultPrice", vrpActivationStatus.IndividualPricesDefaultPrice);
                vlParameters.Add("bakeryReturnRequireConfirmation", vrpActivationStatus.BakeryReturnRequireConfirmation);
                vlParameters.Add("bakeryDocumentRequireConfirmation", vrpActivationStatus.BakeryDocumentRequireConfirmation);
                // These four keys keep the pa_ prefix of the database names, unlike the other
                // keys. The two flags among them are sent as 1 or 0.
                vlParameters.Add("pa_BakeryCheckDocumentStatusActivityEnable", vrpActivationStatus.BakeryCheckDocumentStatusActivityEnable ? 1 : 0);
                vlParameters.Add("pa_BakeryCheckDocStatusActivityTimerValue", vrpActivationStatus.BakeryCheckDocStatusActivityTimerValue);
                vlParameters.Add("pa_BakeryCheckDocumentPreparationActivityEnable", vrpActivationStatus.BakeryCheckDocumentPreparationActivityEnable ? 1 : 0);
                vlParameters.Add("pa_BakeryCheckDocumentPreparationActivityTimerValue", vrpActivationStatus.BakeryCheckDocumentPreparationActivityTimerValue);
                #endregion
                #region Discounts
                vlParameters.Add("leoPricesConf1", vrpActivationStatus.LeoRabatyUst1);
                vlParameters.Add("leoPricesConf2", vrpActivationStatus.LeoRabatyUst2);
                #endregion
                #region Fields
                // The field values come from vrpFields, a separate ClE_Params, and not from
                // vrpActivationStatus. The eight customer fields and eight product fields are
                // copied unchanged.
                vlParameters.Add("customerField1", vrpFields.CustomerField1);
                vlParameters.Add("customerField2", vrpFields.CustomerField2);
                vlParameters.Add("customerField3", vrpFields.CustomerField3);
                vlParameters.Add("customerField4", vrpFields.CustomerField4);
                vlParameters.Add("customerField5", vrpFields.CustomerField5);
                vlParameters.Add("customerField6", vrpFields.CustomerField6);
                vlParameters.Add("customerField7", vrpFields.CustomerField7);
                vlParameters.Add("customerField8", vrpFields.CustomerField8);
                vlParameters.Add("productField1", vrpFields.ProductField1);
                vlParameters.Add("productField2", vrpFields.ProductField2);
                vlParameters.Add("productField3", vrpFields.ProductField3);
                vlParameters.Add("productField4", vrpFields.ProductField4);
                vlParameters.Add("productField5", vrpFields.ProductField5);
                vlParameters.Add("productField6", vrpFields.ProductField6);
                vlParameters.Add("productField7", vrpFields.ProductField7);
                vlParameters.Add("productField8", vrpFields.ProductField8);
                #endregion
                #region companyData
                // Company data goes into its own nested object beside params, with capitalised key
                // names unlike the rest of the output.
                Hashtable vlCompanyData = new Hashtable();
                vlCompanyData.Add("Name", vrpActivationStatus.CompanyName);
                vlCompanyData.Add("Address", vrpActivationStatus.CompanyAddress);
                vlCompanyData.Add("City", vrpActivationStatus.CompanyCity);
                vlCompanyData.Add("PostalCode", vrpActivationStatus.CompanyPostal);
                vlCompanyData.Add("Phone", vrpActivationStatus.CompanyPhone);
                vlCompanyData.Add("TIN", vrpActivationStatus.CompanyNIP);
                vlCompanyData.Add("AccountNumber", vrpActivationStatus.CompanyAccNumber);
                vlCompanyData.Add("BankName", vrpActivationStatus.CompanyBank);
                vlParametersObject.Add("company", vlCompanyData);
                #endregion
                vlParametersObject.Add("params", vlParameters);
                // The nested Hashtable and ArrayList values are encoded into the final text in one
                // call.
                return JSON.JSON.JsonEncode(vlParametersObject);
            }
            catch (Exception vlEx)
            {
                throw vlEx;
            }
        }
        #endregion

        #region GeoCheckAdd

        /// <summary> Dodaje pomiar GPS z urządzenia mobilnego.
        /// </summary>
        /// <param name="vrpConnection"> Połączenie do bazy danych.</param>
        /// <param name="vrpData"> Hashtable zawierający otrzymane z urządzenia dane.</param>
        /// <returns> String wskazujący na poprawność zadania.</returns>
        internal static String GeoCheckAdd(SqlConnection vrpConnection, Hashtable vrpData)
        {
            // This stores one GPS reading from a Hashtable sent by the device, under the keys lng,
            // lat, deviceID, timestamp and optional docID.
            SqlCommand vlCommand = new SqlCommand("sp_mob_GeoCheckAdd");
            vlCommand.CommandType = CommandType.StoredProcedure;
            vlCommand.Connection = vrpConnection;
            using (vlCommand)
            {
                // Coordinates may arrive with a comma or a dot as the decimal separator. Every
                // comma becomes a dot before invariant parsing, so "52,2297" is stored as 52.2297.
                // A missing key converts to an empty string, which throws FormatException.
                SqlParameter vlLongtitude = new SqlParameter("@longtitude", SqlDbType.Float) { Direction = ParameterDirection.Input, Value = Convert.ToDecimal(Convert.ToString(vrpData["lng"]).Replace(',', '.'), CultureInfo.InvariantCulture) };
                SqlParameter vlLatitude = new SqlParameter("@latitude", SqlDbType.Float) { Direction = ParameterDirection.Input, Value = Convert.ToDecimal(Convert.ToString(vrpData["lat"]).Replace(',', '.'), CultureInfo.InvariantCulture) };
                SqlParameter vlDeviceId = new SqlParameter("@deviceid", SqlDbType.VarChar) { Direction = ParameterDirection.Input, Value = Convert.ToString(vrpData["deviceID"]) };
                // A missing timestamp gives null, which Convert.ToInt64 turns into 0, and a
                // missing deviceID becomes an empty string. Neither is rejected here.
                SqlParameter vlTimestamp = new SqlParameter("@timestamp", SqlDbType.BigInt) { Direction = ParameterDirection.Input, Value = Convert.ToInt64(vrpData["timestamp"]) };
                SqlParameter vlDocId = new SqlParameter("@doc_id", SqlDbType.Int) { Direction = ParameterDirection.Input };
                SqlParameter vlDocType = new SqlParameter("@doc_type", SqlDbType.SmallInt) { Value = DBNull.Value };

                // When docID is present it is converted to Int32 and sent as @doc_id, so a
                // non-numeric docID throws FormatException before the procedure runs. Without
                // docID, @doc_id is sent as NULL.
                if (vrpData.ContainsKey("docID"))
                {
                    vlDocId.Value = Convert.ToInt32(vrpData["docID"]);
                    vlDocType.Value = DBNull.Value;
                }
                else
                {
                    vlDocId.Value = DBNull.Value;
                    vlDocType.Value = DBNull.Value;
                }

                vlCommand.Parameters.Add(vlDocType);
                vlCommand.Parameters.Add(vlDocId);
                vlCommand.Parameters.Add(vlTimestamp);
                vlCommand.Parameters.Add(vlLongtitude);
                vlCommand.Parameters.Add(vlLatitude);
                vlCommand.Parameters.Add(vlDeviceId);

                try
                {
                    // ExecuteNonQuery returns the number of affected rows, or -1 when the
                    // procedure turns row counting off. Both a count and -1 count as success, and
                    // only 0 gives "not ok". On success the client gets its docID back as a quoted
                    // string such as "17", or "ok" when no document was given.
                    if (vlCommand.ExecuteNonQuery() != 0)
                    {
                        if (vrpData.ContainsKey("docID"))
                            return String.Format("\"{0}\"", Convert.ToString(vrpData["docID"]));
                        else
                            return "\"ok\"";
                    }
                    else
                        return "\"not ok\"";
                }
                catch (Exception vlEx)
                {
                    throw vlEx;
                }
            }
        }
        /// <summary> Dodaje pomiary GPS z urządzenia mobilnego.
        /// </summary>
        /// <param name="vrpConnection"> Połączenie do bazy danych.</param>
        /// <param name="vrpData">ArrayList Hashtable'i zawierający otrzymane z urządzenia dane</param>
        /// <param name="vrpDocument"> Wskazuje czy wykonywane wysłanie jest dla Geo dokumentu (true) czy Geo pozycji (False)</param>
        /// <param name="vrpDeviceId"> ID wysyłającego urządzenia</param>
        /// <returns> String wskazujący na poprawność zadania.</returns>

        internal static String GeoCheckAdd(SqlConnection vrpConnection, ArrayList vrpData, Boolean vrpDocument , string vrpDeviceId)
        {
            // Many readings go through one command: the six parameters are created once and only
            // their values change on each pass. Every item costs one call to the procedure.
            SqlCommand vlCommand = new SqlCommand("sp_mob_GeoCheckAdd");
            vlCommand.CommandType = CommandType.StoredProcedure;
            vlCommand.Connection = vrpConnection;
            using (vlCommand)
            {
                // This collects an entry only for readings whose call returned a non-zero row
                // count; readings with a count of 0 are left out of the returned array.
                ArrayList vlSendedIos = new ArrayList();
                SqlParameter vlLongtitude = new SqlParameter("@longtitude", SqlDbType.Float);
                SqlParameter vlLatitude = new SqlParameter("@latitude", SqlDbType.Float);
                // The device id comes from the argument and applies to every item; the items
                // themselves carry none.
                SqlParameter vlDeviceId = new SqlParameter("@deviceid", SqlDbType.VarChar) { Value = vrpDeviceId };
                SqlParameter vlTimestamp = new SqlParameter("@timestamp", SqlDbType.BigInt);
                SqlParameter vlDocId = new SqlParameter("@doc_id", SqlDbType.Int);
                SqlParameter vlDocType = new SqlParameter("@doc_type", SqlDbType.SmallInt);

                vlCommand.Parameters.Add(vlDocType);
                vlCommand.Parameters.Add(vlDocId);
                vlCommand.Parameters.Add(vlTimestamp);
                vlCommand.Parameters.Add(vlLongtitude);
                vlCommand.Parameters.Add(vlLatitude);
                vlCommand.Parameters.Add(vlDeviceId);
                try
                {
                    // Each element must be a Hashtable, otherwise the foreach cast throws
                    // InvalidCastException. This method opens no transaction, so if one item fails
                    // to convert or execute, the items before it stay stored and the exception
                    // replaces the list of accepted ids.
                    foreach (Hashtable vlObject in vrpData)
                    {
                        // vrpDocument chooses the key set. Document readings use dog_io_id,
                        // dog_lng, dog_lat, io_date and io_dotyp and fill @doc_id and @doc_type.
                        // Position readings use geo_lng, geo_lat and geo_timestamp, with both
                        // document parameters set to NULL.
                        if (vrpDocument)
                        {
                            vlDocId.Value = Convert.ToInt32(vlObject["dog_io_id"]);
                            vlLongtitude.Value = Convert.ToDecimal(Convert.ToString(vlObject["dog_lng"]).Replace(',', '.'), CultureInfo.InvariantCulture);
                            vlLatitude.Value = Convert.ToDecimal(Convert.ToString(vlObject["dog_lat"]).Replace(',', '.'), CultureInfo.InvariantCulture);
                            vlTimestamp.Value = Convert.ToInt64(vlObject["io_date"]);
                            vlDocType.Value = Convert.ToInt16(vlObject["io_dotyp"]);
                            if (vlCommand.ExecuteNonQuery() != 0)
                            {
                                Hashtable vlSended = new Hashtable();
                                // The echoed dog_io_id is the Int32 value sent to the database, so
                                // a text id such as "7" comes back as the number 7.
                                vlSended.Add("dog_io_id", vlDocId.Value);
                                vlSendedIos.Add(vlSended);
                            }
                        }
                        else
                        {
                            // DBNull.Value sends an explicit NULL. A parameter left with a null
                            // Value would not be sent to the procedure at all.
                            vlDocId.Value = DBNull.Value;
                            vlDocType.Value = DBNull.Value;

                            vlLongtitude.Value = Convert.ToDecimal(Convert.ToString(vlObject["geo_lng"]).Replace(',', '.'), CultureInfo.InvariantCulture);
                            vlLatitude.Value = Convert.ToDecimal(Convert.ToString(vlObject["geo_lat"]).Replace(',', '.'), CultureInfo.InvariantCulture);
                            vlTimestamp.Value = Convert.ToInt64(vlObject["geo_timestamp"]);
                            if (vlCommand.ExecuteNonQuery() != 0)
                            {
                                Hashtable vlSended = new Hashtable();
                                // geo_id is echoed exactly as the device sent it, without
                                // conversion, and is never passed to the database.
                                vlSended.Add("geo_id", vlObject["geo_id"]);
                                vlSendedIos.Add(vlSended);
                            }
                        }
                    }
                    // For two accepted position readings with ids 4 and 5, the result is an array
                    // of two objects, each holding one geo_id.
                    return JSON.JSON.JsonEncode(vlSendedIos);
                }
                catch (Exception vlEx)
                {
                    throw vlEx;
                }
            }
        }
        #endregion

        #region UserCashstateGet
        /// <summary> Pobiera liste kas dostępnych z systemu.
        /// </summary>
        /// <param name="vrpConnection"> Połączenie do bazy danych.</param>
        /// <param name="vrpDeviceId"> ID aktywowanego urządzenia mobilnego.</param>
        /// <returns> IEnumerable obiektów ClE_Cashbox.</returns>
        internal static IEnumerable<ClE_Cashbox> UserCashStateGet(SqlConnection vrpConnection, string vrpDeviceId)
        {
            // This lists the device's cash registers with their balances, one ClE_Cashbox per
            // result row.
            SqlCommand vlCommand = new SqlCommand("sp_mob_UserCashStateGet");
            vlCommand.Connection = vrpConnection;
            vlCommand.CommandType = CommandType.StoredProcedure;
            using (vlCommand)
            {
                List<ClE_Cashbox> response = new List<ClE_Cashbox>();
                SqlParameter vlDeviceId = new SqlParameter("@deviceid", SqlDbType.VarChar) { Value = vrpDeviceId };
                vlCommand.Parameters.Add(vlDeviceId);
                try
                {
                    using (SqlDataReader dr = vlCommand.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            // A NULL Id or Amount leaves that property at the default ClE_Cashbox
                            // gives it. The row is still added, so the list has exactly one entry
                            // per result row.
                            ClE_Cashbox addObject = new ClE_Cashbox();
                            if (dr["Id"] != DBNull.Value)
                            {
                                addObject.Id = Convert.ToInt32(dr["Id"]);
                            }
                            if (dr["Amount"] != DBNull.Value)
                            {
                                addObject.Amount = Convert.ToDecimal(dr["Amount"]);
                            }
                            response.Add(addObject);
                        }
                        dr.Close();
                    }
                    // All rows are read into a list before returning, so the reader is closed and
                    // the caller can enumerate the result while the connection runs other
                    // commands.
                    return response;
                }
                catch
                {
                    throw;
                }
            }
        }
        #endregion

        #region ConvertCashBoxToJSON
        /// <summary> Konwertuje obiekty ClE_Cashbox na JSON.
        /// </summary>
        /// <param name="vrpObjectsList"> IEnumerable obiektów ClE_Cashbox do konwertu.</param>
        /// <returns> JSON w postaci stringa.</returns>
        internal static String ConvertCashBoxToJSON(IEnumerable<ClE_Cashbox> vrpObjectsList)
        {
            // This builds a JSON array of objects with Id and Amount, one per element, in the
            // order the sequence yields them. A null sequence throws NullReferenceException in the
            // foreach.
            ArrayList vlResponse = new ArrayList();
            foreach (ClE_Cashbox vlEntry in vrpObjectsList)
            {
                Hashtable vlAddedEntry = new Hashtable();
                vlAddedEntry.Add("Id", vlEntry.Id);
                vlAddedEntry.Add("Amount", vlEntry.Amount);
                vlResponse.Add(vlAddedEntry);
            }
            return JSON.JSON.JsonEncode(vlResponse);
        }
        #endregion

        #region LicenceElementsGet
        /// <summary>  Pobiera licencje dostępne dla urządzenia mobilnego.
        /// </summary>
        /// <param name="vrpConnection"> Połączenie do bazy danych.</param>
        /// <param name="vrpDeviceId"> ID aktywowanego urządzenia mobilnego.</param>
        /// <returns> String w formacie JSON zawierający używane licencje odczytane z parametru us_licence.</returns>
        public static String LicenceElementsGet(SqlConnection vrpConnection, String vrpDeviceId)
        {
            try
            {
                // Before reading, the stored licences are converted to the current form: when
                // CheckUpdatedLicences reports false, UpdateLicencesToNew runs on the same
                // connection, so the read below sees its result.
                if (!Cl_LicenceUpgrade.CheckUpdatedLicences(vrpConnection))
                    Cl_LicenceUpgrade.UpdateLicencesToNew(vrpConnection);
                // If the procedure returns several rows, the last non-NULL us_id and us_licence
                // win. With no rows the id stays 0 and the licence text stays empty.
                String vlLicences = String.Empty;
                int vlIdMob = 0;

                SqlCommand vlCommand = new SqlCommand("sp_mob_UserLicenceGet");
                vlCommand.Connection = vrpConnection;
                vlCommand.CommandType = CommandType.StoredProcedure;
                using (vlCommand)
                {
                    SqlParameter vlFProceduryDeviceId = new SqlParameter("@device_id", SqlDbType.VarChar) { Value = vrpDeviceId };
                    vlCommand.Parameters.Add(vlFProceduryDeviceId);

                    using (SqlDataReader dr = vlCommand.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            if (dr["us_id"] != DBNull.Value)
                            {
                                vlIdMob = Convert.ToInt32(dr["us_id"]);
                            }
                            if (dr["us_licence"] != DBNull.Value)
                            {
                                vlLicences = Convert.ToString(dr["us_licence"]);
                            }
                        }
                    }
                }

                // The stored text is decoded in the reverse order of ConfirmLicences' encoding.
                // RC4.pack turns the hex text back into data, RC4.Decrypt decrypts it, and the
                // result is Base64-decoded and read as UTF-8 JSON. Corrupt text fails at the
                // Base64 step with FormatException or at the cast below.
                vlLicences = RC4.pack("H*",vlLicences);
                vlLicences = RC4.Decrypt("",vlLicences,false);
                vlLicences = Encoding.UTF8.GetString(Convert.FromBase64String(vlLicences));
                // The decoded JSON must be an array of objects. Each one becomes a
                // ClE_LicenceElement built from its Hashtable, and any other shape throws
                // InvalidCastException.
                ArrayList vlDeserialized = (ArrayList) JSON.JSON.JsonDecode(vlLicences);
                List<ClE_LicenceElement> vlRes = new List<ClE_LicenceElement>();
                ArrayList vlScript = new ArrayList();
                foreach (Object vlString in vlDeserialized)
                {
                    ClE_LicenceElement vlLicence = new ClE_LicenceElement((Hashtable)vlString);
                    // Only elements with UsedStatus 1 are returned and confirmed. Each one adds a
                    // confirmation entry here (us_id, mce_id, mce_me_id, status 1) and a client
                    // entry below, so both lists have the same length and order.
                    if (vlLicence.UsedStatus == 1) 
                    {
                        vlRes.Add(vlLicence);

                        Hashtable vlHashScript = new Hashtable();
                        vlHashScript.Add("us_id", vlIdMob);
                        vlHashScript.Add("mce_id", vlLicence.Id);
                        vlHashScript.Add("mce_me_id", vlLicence.LicenceType);
                        vlHashScript.Add("status", 1);
                        vlScript.Add(vlHashScript);
                    }
                }

                // The client gets me_code, me_name, me_desc, me_id and me_active. me_active is
                // always 1 because only used licences reach this list.
                ArrayList vlArrayToJSON = new ArrayList();
                foreach (ClE_LicenceElement vlLicence in vlRes)
                {
                    Hashtable vlLoopHashtable = new Hashtable();
                    vlLoopHashtable.Add("me_code",vlLicence.Code);
                    vlLoopHashtable.Add("me_name", vlLicence.LicenceName);
                    vlLoopHashtable.Add("me_desc",vlLicence.Desc);
                    vlLoopHashtable.Add("me_id",vlLicence.Id);
                    vlLoopHashtable.Add("me_active",1);
                    vlArrayToJSON.Add(vlLoopHashtable);
                }

                String vlConfirms = JSON.JSON.JsonEncode(vlScript);

                // The confirmation is written before the list is returned. If ConfirmLicences
                // throws, the caller gets the exception and no licence list. When no licence is
                // used, an empty JSON array is still confirmed.
                ConfirmLicences(vrpConnection,vrpDeviceId,vlConfirms);
                return JSON.JSON.JsonEncode(vlArrayToJSON);
            }
            catch
            {
                throw;
            }
        }
        #endregion

        #region ConfirmLicences
        /// <summary>  Potwierdza pobranie licencji dostępnych dla urządzenia mobilnego,
        /// poprzez wywołanie procedury składowej sp_mob_DeviceLicenceConfirm.
        /// </summary>
        /// <param name="vrpConnection"> Połączenie do bazy danych.</param>
        /// <param name="vrpDeviceId"> ID aktywowanego urządzenia mobilnego.</param>
        /// <param name="vrpLicence"> String w formacie JSON zawierający informacje zwrotne o pobranych licencjach.</param>
        internal static void ConfirmLicences(SqlConnection vrpConnection, String vrpDeviceId, String vrpLicence)
        {
            try
            {
                SqlCommand vlCommand = new SqlCommand("sp_mob_DeviceLicenceConfirm");
                vlCommand.Connection = vrpConnection;
                vlCommand.CommandType = CommandType.StoredProcedure;
                using (vlCommand)
                {
                    // The JSON text is encoded in the reverse order of LicenceElementsGet's
                    // decoding: UTF-8 bytes to Base64, then RC4.Encrypt, then RC4.bin2hex to
                    // produce the hex text sent as @licence.
                    String vlLicenceToSend = Convert.ToBase64String(Encoding.UTF8.GetBytes(vrpLicence));
                    vlLicenceToSend = RC4.Encrypt("YOUR_LICENCE_RC4_KEY", vlLicenceToSend, false);
                    vlLicenceToSend = RC4.bin2hex(vlLicenceToSend);

                    SqlParameter vlDeviceIdParam = new SqlParameter("@device_id", SqlDbType.VarChar) { Value = vrpDeviceId };
                    SqlParameter vlLicence = new SqlParameter("@licence", SqlDbType.VarChar) { Value = vlLicenceToSend };
                    vlCommand.Parameters.Add(vlDeviceIdParam);
                    vlCommand.Parameters.Add(vlLicence);
                    // The row count is not checked, so the method returns normally whenever the
                    // procedure runs without a SQL error.
                    vlCommand.ExecuteNonQuery();
                }
            }
            catch
            {
                throw;
            }
        }
        #endregion

        #region ActivateOnServer
        /// <summary> Wysyła żądanie aktywacji urządzenia na centralny serwer.
        /// </summary>
        /// <param name="vrpDeviceId">ID urządzenia do aktywacji.</param>
        /// <param name="vrpLicenseKey">Klucz licencyjny urządzenia.</param>
        /// <returns> Short wskazujący poprawność aktywacji.</returns>
        internal static short ActivateOnServer(String vrpDeviceId, String vrpLicenseKey)
        {
            try
            {
                // The request carries the device id, the licence key, the method name
                // serverActivateDevice and the current local time converted by
                // Cl_Converter.ConvertDateTimeToLong.
                Hashtable vlResult = Cl_HttpCommunication.SendMessageToServer(new Hashtable()
                {
                    {"deviceID",vrpDeviceId},
                    {"licenseKey",vrpLicenseKey},
                    {"method","serverActivateDevice"},
                    {"timestamp",Cl_Converter.ConvertDateTimeToLong(DateTime.Now)}
                });
                // No reply at all throws with a fixed message. A reply whose error entry converts
                // to true throws with errorMsg and data joined by a newline. Convert.ToBoolean
                // turns a missing error entry into false, so such a reply counts as success, and 1
                // is the only value ever returned.
                if (vlResult != null)
                {
                    if (Convert.ToBoolean((vlResult["error"])))
                        throw new Exception(Convert.ToString(vlResult["errorMsg"]) + Environment.NewLine + Convert.ToString(vlResult["data"]));
                    else
                        return 1;
                }
                else
                    throw new Exception("Niepowodzenie aktywacji urządzenia na serwerze licencji.");
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// This sends the same request fields as ActivateOnServer but with the method name
        /// serverDeactivateDevice. It handles a missing reply, an error reply and a missing error
        /// entry the same way and returns only 1. DeactivateDevice calls it before touching the
        /// database, so a failure here stops the deactivation.
        /// </summary>
        internal static short DeactivateOnServer(string vrpDeviceId, string vrpLicenseKey)
        {
            try
            {
                // The timestamp uses DateTime.Now, the local time, exactly like the activation
                // request.
                Hashtable vlResult = Cl_HttpCommunication.SendMessageToServer(new Hashtable()
                {
                    {"deviceID",vrpDeviceId},
                    {"licenseKey",vrpLicenseKey},
                    {"method","serverDeactivateDevice"},
                    {"timestamp",Cl_Converter.ConvertDateTimeToLong(DateTime.Now)}
                });
                if (vlResult != null)
                {
                    if (Convert.ToBoolean((vlResult["error"])))
                        throw new Exception(Convert.ToString(vlResult["errorMsg"]) + Environment.NewLine + Convert.ToString(vlResult["data"]));
                    else
                        return 1;
                }
                else
                    throw new Exception("Niepowodzenie deaktywacji urządzenia na serwerze licencji.");
            }
            catch
            {
                throw;
            }
        }
        #endregion
    }
}
