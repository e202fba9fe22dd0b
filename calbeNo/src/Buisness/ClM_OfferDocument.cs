/*
 * Reads sales-opportunity document headers and their lines from SQL Server stored procedures for
 * one device and returns them to the caller as JSON text. Headers and lines follow the same path:
 * a count method asks the shared base helper how many records remain, and a list method runs a
 * stored procedure with the device id and a record limit. The list method maps each reader row
 * into an entity, and a private converter turns the entities into hashtables that are JSON-encoded
 * in one call. OK and END methods update the base-class counters, keyed by the header id column or
 * the line id column. Every method is static and uses a connection that the caller supplies and
 * keeps open.
 */
using MobileBase.Buisness;
using MobileBase.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using calbeNo.Entity;

namespace calbeNo.Buisness
{
    /// <summary>
    /// Holds no instance state; every member is static and calls the ClM_Object helpers by class
    /// name, so each call depends only on its arguments and the database.
    /// </summary>
    public class ClM_OfferDocument : ClM_Object
    {
        /// <summary>
        /// Pobranie liczby dokumentow szans sprzedazy.
        /// </summary>
        /// <param name="vrpConnection">Obiekt połączenia z bazą.</param>
        /// <param name="vrpDeviceId">Adres device.</param>
        /// <param name="vrpPacketSize">Rozmiar paczki.</param>
        /// <param name="vrpExistingCount">Liczba istniejących paczek.</param>
        /// <returns>Liczba dokumentów.</returns>
        public static string SaleChanceDocumentCountGet(SqlConnection vrpConnection, string vrpDeviceId, Int32 vrpPacketSize, Int32 vrpExistingCount)
        {
            // The catch block only rethrows with a bare throw, which keeps the original exception
            // and stack trace, so the wrapper adds no handling of its own.
            try
            {
                // The remaining header count is requested from the shared helper by stored
                // procedure name, together with the number of packets the device already holds.
                Int32 vloDocsCount = ClM_Object.GetCount(vrpConnection, vrpDeviceId, "sp_mob_SaleChanceDocumentCount", vrpExistingCount);

                // A zero count means no headers are left, so the header counters are closed
                // through DocListEND first; the total is still built and returned afterwards.
                if (vloDocsCount == 0)
                    ClM_OfferDocument.DocListEND(vrpConnection, vrpDeviceId);

                // The total sent back adds the packets already taken to what remains. For example,
                // 40 remaining with 3 existing packets of 100 gives 40 + 3 * 100 = 340, which is
                // converted together with the packet size.
                return ClM_Object.ConvertCountToJSON((vloDocsCount + (vrpExistingCount * vrpPacketSize)), vrpPacketSize);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Pobranie liczby pozycji dokumentów.
        /// </summary>
        /// <param name="vrpConnection">Obiekt połączenia z bazą.</param>
        /// <param name="vrpDeviceId">Adres device.</param>
        /// <param name="vrpPacketSize">Rozmiar paczki.</param>
        /// <param name="vrpExistingCount">Liczba istniejących paczek.</param>
        /// <returns>Liczba pozycji dokumentów.</returns>
        public static string SaleChanceDocumentLineCountGet(SqlConnection vrpConnection, string vrpDeviceId, Int32 vrpPacketSize, Int32 vrpExistingCount)
        {
            // Same rethrow-only wrapper as in the header count.
            try
            {
                // Lines are counted by their own procedure, so headers and lines each have their
                // own count and their own END call.
                Int32 vloDocsCount = ClM_Object.GetCount(vrpConnection, vrpDeviceId, "sp_mob_SaleChanceDocumentPositionsCount", vrpExistingCount);

                // A zero line count closes the line counters through DocLineListEND, which is
                // keyed by ob_Id rather than dok_Id.
                if (vloDocsCount == 0)
                    ClM_OfferDocument.DocLineListEND(vrpConnection, vrpDeviceId);

                // Same total as for headers. For example, nothing left with 2 existing packets of
                // 50 gives 0 + 2 * 50 = 100.
                return ClM_Object.ConvertCountToJSON((vloDocsCount + (vrpExistingCount * vrpPacketSize)), vrpPacketSize);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Pobranie listy dokumentów szans sprzedazy.
        /// </summary>
        /// <param name="vrpConnection">Obiekt połączenia z bazą.</param>
        /// <param name="vrpDeviceId">Adres device.</param>
        /// <param name="vrpNumOfRecords">Liczba rekordów do pobrania.</param>
        /// <returns>Tablica json z dokumentami.</returns>
        public static string SaleChanceDocumentList(SqlConnection vrpConnection, string vrpDeviceId, int vrpNumOfRecords)
        {
            //Lista pobranych dokumentów.
            List<ClE_OfferDocument> vloDocuments = new List<ClE_OfferDocument>();

            //Stworzenie komendy.
            using (SqlCommand cmd = new SqlCommand("sp_mob_SaleChanceDocumentList"))
            {
                // The command text is a procedure name, so the command must run as a stored
                // procedure and not as SQL text.
                cmd.CommandType = CommandType.StoredProcedure;
                // The connection is only borrowed here and is not disposed. ExecuteReader needs it
                // to be already open and free of another open reader, unless multiple active
                // result sets are enabled.
                cmd.Connection = vrpConnection;

                //Utworzenie i przypisanie wartości parametrów.
                SqlParameter vloDeviceId = new SqlParameter("@device_id", SqlDbType.VarChar) { Value = vrpDeviceId };
                // The record limit goes to the procedure unchanged; how many rows come back is
                // decided inside the procedure.
                SqlParameter vloNumberOfRecords = new SqlParameter("@numberofrecords", SqlDbType.Int) { Value = vrpNumOfRecords };
                
                //Przypisanie parametrów.
                cmd.Parameters.Add(vloDeviceId);
                cmd.Parameters.Add(vloNumberOfRecords);

                //Wykonanie komendy.
                using (SqlDataReader vloResult = cmd.ExecuteReader())
                {
                    // Each row becomes one entity. A procedure that returns no rows leaves the
                    // list empty, and that empty list is still passed to the converter.
                    while (vloResult.Read())
                    {
                        // Columns holding DBNull are skipped, so the matching property keeps
                        // whatever default the entity gives it.
                        ClE_OfferDocument vloDocument = new ClE_OfferDocument();

                        // Reading by column name throws IndexOutOfRangeException if the procedure
                        // does not return that column, so the result set must contain every name
                        // read below.
                        if (vloResult["dok_Id"] != DBNull.Value)
                            vloDocument.SysId = Convert.ToInt32(vloResult["dok_Id"]);

                        if (vloResult["dok_PlatnikId"] != DBNull.Value)
                            vloDocument.CustomerId = Convert.ToInt32(vloResult["dok_PlatnikId"]);

                        if (vloResult["dok_OdbiorcaId"] != DBNull.Value)
                            vloDocument.RecipientId = Convert.ToInt32(vloResult["dok_OdbiorcaId"]);

                        if (vloResult["dok_Typ"] != DBNull.Value)
                            vloDocument.DocumentType = Convert.ToInt32(vloResult["dok_Typ"]);

                        if (vloResult["dok_Podtyp"] != DBNull.Value)
                            vloDocument.DocumentType2 = Convert.ToInt32(vloResult["dok_Podtyp"]);

                        // Date columns go through Convert.ToDateTime here and are turned into long
                        // values later, in the converter.
                        if (vloResult["dok_DataWyst"] != DBNull.Value)
                            vloDocument.Date = Convert.ToDateTime(vloResult["dok_DataWyst"]);

                        if (vloResult["dok_DataMag"] != DBNull.Value)
                            vloDocument.DateReal = Convert.ToDateTime(vloResult["dok_DataMag"]);

                        if (vloResult["dok_PlatTermin"] != DBNull.Value)
                            vloDocument.DatePay = Convert.ToDateTime(vloResult["dok_PlatTermin"]);

                        if (vloResult["dok_Tytul"] != DBNull.Value)
                            vloDocument.Title = Convert.ToString(vloResult["dok_Tytul"]);

                        if (vloResult["dok_Uwagi"] != DBNull.Value)
                            vloDocument.Note = Convert.ToString(vloResult["dok_Uwagi"]);

                        if (vloResult["dok_Waluta"] != DBNull.Value)
                            vloDocument.CurrencySymbol = Convert.ToString(vloResult["dok_Waluta"]);

                        // Money columns are read as decimal, so the amounts keep exact decimal
                        // precision on their way into the JSON.
                        if (vloResult["dok_WartNetto"] != DBNull.Value)
                            vloDocument.ValueNetto = Convert.ToDecimal(vloResult["dok_WartNetto"]);

                        if (vloResult["dok_WartBrutto"] != DBNull.Value)
                            vloDocument.ValueGros = Convert.ToDecimal(vloResult["dok_WartBrutto"]);

                        // The same column is read again into DelayedPay below, so io_valrest and
                        // io_dec4 carry the same amount.
                        if (vloResult["dok_KwDoZaplaty"] != DBNull.Value)
                            vloDocument.ValRest = Convert.ToDecimal(vloResult["dok_KwDoZaplaty"]);

                        if (vloResult["dok_CenyPoziom"] != DBNull.Value)
                            vloDocument.PriceLevelId = Convert.ToInt32(vloResult["dok_CenyPoziom"]);

                        if (vloResult["dok_MagId"] != DBNull.Value)
                            vloDocument.WarehouseId = Convert.ToInt32(vloResult["dok_MagId"]);

                        if (vloResult["dok_KwKarta"] != DBNull.Value)
                            vloDocument.Card = Convert.ToDecimal(vloResult["dok_KwKarta"]);

                        if (vloResult["dok_KwGotowka"] != DBNull.Value)
                            vloDocument.Cash = Convert.ToDecimal(vloResult["dok_KwGotowka"]);

                        if (vloResult["dok_KwDoZaplaty"] != DBNull.Value)
                            vloDocument.DelayedPay = Convert.ToDecimal(vloResult["dok_KwDoZaplaty"]);

                        if (vloResult["dok_KwPrzelew"] != DBNull.Value)
                            vloDocument.MoneyTransfer = Convert.ToDecimal(vloResult["dok_KwPrzelew"]);

                        if (vloResult["dok_Status"] != DBNull.Value)
                            vloDocument.Status = Convert.ToInt32(vloResult["dok_Status"]);

                        if (vloResult["dok_NrPelny"] != DBNull.Value)
                            vloDocument.DocumentNumberFull = Convert.ToString(vloResult["dok_NrPelny"]);

                        if (vloResult["dok_NrPelnyOryg"] != DBNull.Value)
                            vloDocument.OriginalNumber = Convert.ToString(vloResult["dok_NrPelnyOryg"]);

                        if (vloResult["dok_KatId"] != DBNull.Value)
                            vloDocument.CategoryId = Convert.ToInt32(vloResult["dok_KatId"]);

                        // Convert.ToInt16 throws OverflowException for values outside the short
                        // range. That exception leaves the whole list call, and the using blocks
                        // dispose the reader and the command.
                        if (vloResult["dok_StatusFiskal"] != DBNull.Value)
                            vloDocument.RegisterStatus = Convert.ToInt16(vloResult["dok_StatusFiskal"]);

                        if (vloResult["dok_Status"] != DBNull.Value)
                            vloDocument.Status = Convert.ToInt32(vloResult["dok_Status"]);

                        if (vloResult["dok_StatusEx"] != DBNull.Value)
                            vloDocument.StatusEx = Convert.ToInt32(vloResult["dok_StatusEx"]);

                        // Narrowed to short like RegisterStatus, with the same overflow behaviour.
                        if (vloResult["dok_CenyTyp"] != DBNull.Value)
                            vloDocument.CalcNetto = Convert.ToInt16(vloResult["dok_CenyTyp"]);

                        if (vloResult["dok_TypNrIdentNabywcy"] != DBNull.Value)
                            vloDocument.BuyerIdType = Convert.ToInt32(vloResult["dok_TypNrIdentNabywcy"]);

                        if (vloResult["dok_NrIdentNabywcy"] != DBNull.Value)
                            vloDocument.BuyerIdNumber = Convert.ToString(vloResult["dok_NrIdentNabywcy"]);

                        // Prepay and SystemPrice have no source column, so they are fixed at zero
                        // here and appear as io_dec2 and io_systemPrices.
                        vloDocument.Prepay = 0;
                        vloDocument.SystemPrice = 0;
                        // SyncType 1 makes ConvertToJSON write the id under io_idsys, and every
                        // header built in this loop takes that branch.
                        vloDocument.SyncType = 1;

                        vloDocuments.Add(vloDocument);
                    }
                };
            }

            //Konwersja listy do JSON.
            return ConvertToJSON(vloDocuments);
        }

        /// <summary>
        /// Pobranie listy pozycji dokumentów szans sprzedazy.
        /// </summary>
        /// <param name="vrpConnection">Obiekt połączenia z bazą.</param>
        /// <param name="vrpDeviceId">Adres device.</param>
        /// <param name="vrpNumOfRecords">Liczba rekordów do pobrania.</param>
        /// <returns>Tablica json z pozycjami dokumentów.</returns>
        public static string SaleChanceDocumentLineList(SqlConnection vrpConnection, string vrpDeviceId, int vrpNumOfRecords)
        {
            //Lista pobranych pozycji dokumentów.
            List<ClE_OfferDocumentLine> vloDocumentLines = new List<ClE_OfferDocumentLine>();

            //Stworzenie komendy.
            using (SqlCommand cmd = new SqlCommand("sp_mob_SaleChanceDocumentPositionsList"))
            {
                // As in the header list, the name is a stored procedure and not SQL text.
                cmd.CommandType = CommandType.StoredProcedure;
                // The connection has the same requirement as in the header list: it must be open,
                // and it is not closed here.
                cmd.Connection = vrpConnection;

                //Utworzenie i przypisanie wartości parametrów.
                SqlParameter vloDeviceId = new SqlParameter("@device_id", SqlDbType.VarChar) { Value = vrpDeviceId };
                SqlParameter vloNumberOfRecords = new SqlParameter("@numberofrecords", SqlDbType.Int) { Value = vrpNumOfRecords };
                
                //Przypisanie parametrów.
                cmd.Parameters.Add(vloDeviceId);
                cmd.Parameters.Add(vloNumberOfRecords);

                //Wykonanie komendy.
                using (SqlDataReader vloResult = cmd.ExecuteReader())
                {
                    // Each row becomes one line entity. Lines link to headers only through
                    // ob_DokHanId, and this list is built independently of the header list.
                    while (vloResult.Read())
                    {
                        ClE_OfferDocumentLine vloDocumentLine = new ClE_OfferDocumentLine();

                        // As with headers, DBNull columns are skipped and a missing column name
                        // throws.
                        if (vloResult["ob_Id"] != DBNull.Value)
                            vloDocumentLine.SysId = Convert.ToInt32(vloResult["ob_Id"]);

                        if (vloResult["ob_DokHanId"] != DBNull.Value)
                            vloDocumentLine.DocumentId = Convert.ToInt32(vloResult["ob_DokHanId"]);

                        if (vloResult["ob_TowId"] != DBNull.Value)
                            vloDocumentLine.ProductId = Convert.ToInt32(vloResult["ob_TowId"]);

                        if (vloResult["ob_VatId"] != DBNull.Value)
                            vloDocumentLine.VatId = Convert.ToInt32(vloResult["ob_VatId"]);

                        // Quantity, prices and values are decimal, and the discount arithmetic
                        // below depends on that.
                        if (vloResult["ob_Ilosc"] != DBNull.Value)
                            vloDocumentLine.Quantity = Convert.ToDecimal(vloResult["ob_Ilosc"]);

                        if (vloResult["ob_Jm"] != DBNull.Value)
                            vloDocumentLine.UoM = Convert.ToString(vloResult["ob_Jm"]);

                        if (vloResult["ob_CenaNetto"] != DBNull.Value)
                            vloDocumentLine.PriceNetto = Convert.ToDecimal(vloResult["ob_CenaNetto"]);

                        if (vloResult["ob_CenaBrutto"] != DBNull.Value)
                            vloDocumentLine.PriceGros = Convert.ToDecimal(vloResult["ob_CenaBrutto"]);

                        if (vloResult["ob_WartNetto"] != DBNull.Value)
                            vloDocumentLine.ValueNetto = Convert.ToDecimal(vloResult["ob_WartNetto"]);

                        if (vloResult["ob_WartBrutto"] != DBNull.Value)
                            vloDocumentLine.ValueGros = Convert.ToDecimal(vloResult["ob_WartBrutto"]);

                        // Discount must be read before the derived prices are computed, because
                        // its value chooses the branch below.
                        if (vloResult["ob_Rabat"] != DBNull.Value)
                            vloDocumentLine.Discount = Convert.ToDecimal(vloResult["ob_Rabat"]);

                        if (vloResult["ob_Opis"] != DBNull.Value)
                            vloDocumentLine.Description = Convert.ToString(vloResult["ob_Opis"]);

                        // SyncType 1 makes the converter write iol_idsys. Single and PositionId
                        // are fixed at zero and become iol_single and iol_iol_id.
                        vloDocumentLine.SyncType = 1;
                        vloDocumentLine.Single = 0;
                        vloDocumentLine.PositionId = 0;
                        // Every line gets this fixed symbol, whatever currency the header list
                        // reads into its own CurrencySymbol.
                        vloDocumentLine.CurrencySymbol = "PLN";
                        
                        // Only a positive discount changes the derived prices. With zero, negative
                        // or missing discount, both derived prices equal the list prices. For
                        // example, PriceNetto 200 and Discount 10 gives 200 * (1 - 10 / 100) = 180.
                        // The division is decimal, so it does not truncate to 0.
                        if (vloDocumentLine.Discount > 0)
                        {
                            // Net and gross are scaled by the same factor. A discount of exactly
                            // 100 gives zero, and a discount above 100 gives a negative price.
                            vloDocumentLine.PriceNettoDiscount = vloDocumentLine.PriceNetto * (1 - vloDocumentLine.Discount / 100);
                            vloDocumentLine.PriceGrosDiscount = vloDocumentLine.PriceGros * (1 - vloDocumentLine.Discount / 100);
                        }
                        else
                        {
                            // This branch copies the list prices, so the discounted fields are
                            // never left unset.
                            vloDocumentLine.PriceNettoDiscount = vloDocumentLine.PriceNetto;
                            vloDocumentLine.PriceGrosDiscount = vloDocumentLine.PriceGros;
                        }

                        vloDocumentLines.Add(vloDocumentLine);
                    }
                };
            }

            //Konwersja listy do JSON.
            return ConvertToJSON(vloDocumentLines);
        }

        /// <summary>
        /// Ustawienie liczników dla pobranych danych.
        /// </summary>
        /// <param name="vrpConnection">Obiekt połączenia z bazą.</param>
        /// <param name="vrpPacketSize">Rozmiar paczki.</param>
        /// <param name="vrpDeviceId">Adres device.</param>
        public static void DocListOK(SqlConnection vrpConnection, Int32 vrpPacketSize, string vrpDeviceId)
        {
            // Passes the packet size, the device and the header key column name to the shared
            // counter routine. dok_Id is the same column the header list reads as SysId.
            ClM_Object.ProcedureOK(vrpConnection, vrpPacketSize, vrpDeviceId, "dok_Id");
        }

        /// <summary>
        /// Ustawienie liczników dla zakończnia pobierania danych.
        /// </summary>
        /// <param name="vrpConnection">Obiekt połączenia z bazą.</param>
        /// <param name="vrpDeviceId">Adres device.</param>
        public static void DocListEND(SqlConnection vrpConnection, string vrpDeviceId)
        {
            // SaleChanceDocumentCountGet calls this when no headers remain; unlike DocListOK, it
            // takes no packet size.
            ClM_Object.ProcedureEND(vrpConnection, vrpDeviceId, "dok_Id");
        }

        /// <summary>
        /// Ustawienie liczników dla pobranych danych pozycji dok.
        /// </summary>
        /// <param name="vrpConnection">Obiekt połączenia z bazą.</param>
        /// <param name="vrpPacketSize">Rozmiar paczki.</param>
        /// <param name="vrpDeviceId">Adres device.</param>
        public static void DocLineListOK(SqlConnection vrpConnection, Int32 vrpPacketSize, string vrpDeviceId)
        {
            // The line counterpart of DocListOK. It is keyed by ob_Id, the column the line list
            // reads as SysId.
            ClM_Object.ProcedureOK(vrpConnection, vrpPacketSize, vrpDeviceId, "ob_Id");
        }

        /// <summary>
        /// Ustawienie liczników dla zakończnia pobierania danych pozycji dok.
        /// </summary>
        /// <param name="vrpConnection">Obiekt połączenia z bazą.</param>
        /// <param name="vrpDeviceId">Adres device.</param>
        public static void DocLineListEND(SqlConnection vrpConnection, string vrpDeviceId)
        {
            // SaleChanceDocumentLineCountGet calls this when the line count is zero.
            ClM_Object.ProcedureEND(vrpConnection, vrpDeviceId, "ob_Id");
        }

        /// <summary>
        /// Konwersja do JSON.
        /// </summary>
        /// <param name="vrpDocuments">Lista dokumentów do konwersji.</param>
        /// <returns>Tablica json z dokumentami.</returns>
        private static string ConvertToJSON(List<ClE_OfferDocument> vrpDocuments)
        {
            // Each document becomes one Hashtable of client field names, and the whole ArrayList
            // is encoded in a single call at the end.
            ArrayList json = new ArrayList();
            foreach (ClE_OfferDocument vloDoc in vrpDocuments)
            {
                Hashtable item = new Hashtable();

                // SyncType 0 would write a plain id key. SaleChanceDocumentList always sets 1, so
                // its headers go out under io_idsys.
                if (vloDoc.SyncType == 0)
                {
                    item.Add("id", vloDoc.SysId);
                    item.Add("syncType", 0);
                }
                else
                {
                    item.Add("io_idsys", vloDoc.SysId);
                    item.Add("syncType", 1);
                }

                // Each key is added once. Hashtable.Add throws ArgumentException on a repeated
                // key, so any new field needs a name not already used in this block.
                item.Add("io_cu_id", vloDoc.CustomerId);
                item.Add("io_cu_idrec", vloDoc.RecipientId);
                item.Add("io_dotyp", vloDoc.DocumentType);
                item.Add("io_dotype2", vloDoc.DocumentType2);
                // The shared converter turns dates into long values. It also receives the default
                // value of any date whose column was DBNull.
                item.Add("io_date", Cl_Converter.ConvertDateTimeToLong(vloDoc.Date));
                item.Add("io_datereal", Cl_Converter.ConvertDateTimeToLong(vloDoc.DateReal));
                item.Add("io_datepay", Cl_Converter.ConvertDateTimeToLong(vloDoc.DatePay));
                item.Add("io_title", vloDoc.Title);
                item.Add("io_note", vloDoc.Note);
                item.Add("io_cursymbol", vloDoc.CurrencySymbol);
                item.Add("io_valnet", vloDoc.ValueNetto);
                item.Add("io_valgros", vloDoc.ValueGros);
                item.Add("io_valrest", vloDoc.ValRest);
                item.Add("io_tl_id", vloDoc.PriceLevelId);
                item.Add("io_xwa_id", vloDoc.WarehouseId);
                // io_dec1 to io_dec5 carry card, prepay, cash, delayed and transfer amounts in
                // that order, and prepay is always zero here.
                item.Add("io_dec1", vloDoc.Card);
                item.Add("io_dec2", vloDoc.Prepay);
                item.Add("io_dec3", vloDoc.Cash);
                item.Add("io_dec4", vloDoc.DelayedPay);
                item.Add("io_dec5", vloDoc.MoneyTransfer);
                // Fields with no source in the header row are sent as fixed zeros. io_sync is
                // written as 1 whatever the SyncType is.
                item.Add("io_bit1", 0);
                item.Add("io_nrful", vloDoc.DocumentNumberFull);
                item.Add("io_nrorig", vloDoc.OriginalNumber);
                item.Add("io_idsysreal", 0);
                item.Add("io_ca_id", 0);
                item.Add("io_xca_id", vloDoc.CategoryId);
                item.Add("io_registerstatus", vloDoc.RegisterStatus);
                item.Add("io_status", vloDoc.Status);
                item.Add("io_statusex", vloDoc.StatusEx);
                item.Add("io_calcnetto", vloDoc.CalcNetto);
                item.Add("io_systemPrices", vloDoc.SystemPrice);
                item.Add("io_sync", 1);
                item.Add("io_cs_id", 0);
                item.Add("io_buyeridtype", vloDoc.BuyerIdType);
                item.Add("io_buyeridnumber", vloDoc.BuyerIdNumber);

                json.Add(item);
            }

            // The library encodes the list of hashtables. Hashtable enumeration does not follow
            // insertion order, so field order in the output need not match the order of the Add
            // calls.
            return JSON.JSON.JsonEncode(json);
        }

        /// <summary>
        /// Konwersja do JSON.
        /// </summary>
        /// <param name="vrpDocumentLines">Lista pozycji dokumentów do konwersji.</param>
        /// <returns>Tablica json z pozycjami dokumentów.</returns>
        private static string ConvertToJSON(List<ClE_OfferDocumentLine> vrpDocumentLines)
        {
            // Each line becomes one Hashtable, and all of them are encoded together, as for
            // headers.
            ArrayList json = new ArrayList();
            foreach (ClE_OfferDocumentLine vloDocLine in vrpDocumentLines)
            {
                Hashtable item = new Hashtable();

                // SaleChanceDocumentLineList always sets SyncType 1, so its lines are keyed as
                // iol_idsys.
                if (vloDocLine.SyncType == 0)
                {
                    item.Add("id", vloDocLine.SysId);
                    item.Add("syncType", 0);
                }
                else
                {
                    item.Add("iol_idsys", vloDocLine.SysId);
                    item.Add("syncType", 1);
                }

                // iol_io_id carries the header id taken from ob_DokHanId. The client can match it
                // against the io_idsys values sent by the header list.
                item.Add("iol_io_id", vloDocLine.DocumentId);
                item.Add("iol_pr_id", vloDocLine.ProductId);
                item.Add("iol_xva_id", vloDocLine.VatId);
                item.Add("iol_quan", vloDocLine.Quantity);
                item.Add("iol_tl_id", vloDocLine.PriceLevel);
                item.Add("iol_um", vloDocLine.UoM);
                item.Add("iol_pricenet", vloDocLine.PriceNetto);
                // Each discounted price sits next to the list price it was derived from in the
                // line loop.
                item.Add("iol_pricenetdis", vloDocLine.PriceNettoDiscount);
                item.Add("iol_pricegros", vloDocLine.PriceGros);
                item.Add("iol_pricegrosdis", vloDocLine.PriceGrosDiscount);
                item.Add("iol_valnet", vloDocLine.ValueNetto);
                item.Add("iol_valgros", vloDocLine.ValueGros);
                // For lines built in this class, this value always comes from the fixed assignment
                // in the line loop.
                item.Add("iol_pricecursymbol", vloDocLine.CurrencySymbol);
                item.Add("iol_discount", vloDocLine.Discount);
                item.Add("iol_single", vloDocLine.Single);
                item.Add("iol_iol_id", vloDocLine.PositionId);
                item.Add("iol_note", vloDocLine.Description);
                // As with headers, iol_sync is always 1, independent of SyncType.
                item.Add("iol_sync", 1);

                json.Add(item);
            }

            return JSON.JSON.JsonEncode(json);
        }
    }
}
