/*
 * Builds a sales invoice from one device order (vrpData) and its position rows, saves it through
 * the Navireo document objects and reports the outcome back as a Hashtable. Header fields come
 * from vrpData and from stored procedures keyed by the device id. Position rows come from
 * sp_mob_DocumentPositionsList, and rows whose product is not found become one-off service lines.
 * After recalculation the total must equal io_valgros and the assigned number must pass
 * DocumentNumberCheck. Only then, in one SQL transaction, are the received positions deleted,
 * history and order realisation written and the return values gathered. If saving fails while the
 * document reports stock shortages, an "incomplete" result listing them is returned instead of an
 * exception.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using InsERT;
using inMobilus.Common;
using inMobilus.Common.Common;
using inMobilus.Common.Parameter;
using MobileBase.Utilities;
using eltaVio.Utilities;
using eltaVio.Entity;

namespace eltaVio.Buisness
{
    internal partial class ClM_Document
    {
        /// <summary>
        /// Dodawanie faktur sprzedażowych
        /// </summary>
        /// <param name="vrpNavireo">Obiekt instancji Navireo</param>
        /// <param name="vrpData">Dane z tabeli ___in__dok_</param>
        /// <param name="vrpCategories">Kategorie dokumentów (w tym domyślna)</param>
        /// <returns>Wylistowane wartości id, numeru, daty i ewentualnie braków</returns>
        public static Hashtable NavireoInvoiceAdd(Navireo vrpNavireo, Hashtable vrpData, Entity.ClE_DocCategories vrpCategories)
        {
            // Filled only on the committed path or on the stock-shortage path; every other failure
            // leaves the method by an exception.
            Hashtable lcHtReturn = new Hashtable();

            // These COM references are declared outside the try so the finally block can release
            // whichever of them is still held, whatever point the method failed at.
            SuDokument loDocument = null;
            SuDokumentyManager loDocumentManager = null;
            SuPozycja loPosition = null;
            SuPozycje loPositions = null;
            SuBraki loMissings = null;
            SuBrak loMissing = null;

            // Number of positions expected after the next single add: it starts at 1 and is reset
            // after each row to Liczba + 1, so a larger Liczba means one add created several
            // positions.
            int lnLastPosition = 1;

            try
            {
                Cl_Diagnostics.LogEvent("Start dodawania FS", vrcDiagnostics);
                // The warehouse is set on the Navireo instance itself, and this happens before
                // DodajFS creates the document.
                vrpNavireo.MagazynId = Convert.ToInt32(vrpData["io_xwa_id"]);
                loDocumentManager = vrpNavireo.SuDokumentyManager;
                loDocument = loDocumentManager.DodajFS();
                loDocument.AutoPrzeliczanie = true;
                loDocument.KontrahentId = Convert.ToInt32(vrpData["io_cu_id"]);
                // The device sends the date as a long, which Cl_Converter turns into a DateTime;
                // the warehouse date and delivery-end date are then copied from the issue date, so
                // all three are equal.
                loDocument.DataWystawienia = Cl_Converter.ConvertLongToDateTime(Convert.ToInt64(vrpData["io_datereal"]));
                loDocument.DataMagazynowa = loDocument.DataWystawienia;
                loDocument.DataZakonczeniaDostawy = loDocument.DataWystawienia;
                loDocument.Uwagi = Convert.ToString(vrpData["io_note"]);
                // The currency is fixed to PLN whatever vrpData contains.
                loDocument.WalutaSymbol = "PLN";
                loDocument.PoziomCenyId = Convert.ToInt32(vrpData["io_tl_id"]);

                // The configured status is applied only when it is set and not negative; for
                // example a null or -1 leaves the document's default status in place.
                int? lnStatus = inMobilusCommon.InMobilusParameters.GetParameterValue<int?>(x => x.DocumentStatusOnSalesDocument);
                if (lnStatus != null && lnStatus >= 0)
                {
                    loDocument.StatusDokumentu = (SubiektDokumentStatusEnum)lnStatus;
                }

                // Only a value of exactly 1 selects net pricing; 0 or any other value gives gross
                // pricing. The flag is reused for one-off service lines further down to pick which
                // price column to read.
                Boolean calc_netto = Convert.ToInt32(vrpData["io_calcnetto"]) == 1;

                // Exactly one of the two pricing modes is switched on, depending on calc_netto.
                if (calc_netto)
                {
                    loDocument.LiczonyOdCenNetto = true;
                }
                else
                {
                    loDocument.LiczonyOdCenBrutto = true;
                }

                //Kategoria sprzedażowa
                if (vrpCategories.Invoice == 0)
                {
                    //Ustawiamy domyślną kategorię sprzedażową
                    loDocument.KategoriaId = GetCategoryId(vrcConnection);
                }
                else
                {
                    //Ustawiamy kategorię zdefiniowaną w bazie danych
                    loDocument.KategoriaId = vrpCategories.Invoice;
                }

                // Convert.ToString gives an empty string for null and DBNull, so a missing
                // receiver id leaves OdbiorcaId untouched instead of failing in Convert.ToInt32.
                if (!String.IsNullOrEmpty(Convert.ToString(vrpData["io_cu_idrec"])))
                {
                    loDocument.OdbiorcaId = Convert.ToInt32(vrpData["io_cu_idrec"]);
                }

                // The number extension is copied only when the device sent a non-empty value.
                if (!String.IsNullOrEmpty(Convert.ToString(vrpData["io_extension"])))
                {
                    loDocument.NumerRozszerzenie = Convert.ToString(vrpData["io_extension"]);
                }

                // A cash register id of 0 from the device means "not chosen", and the register
                // assigned to the device is looked up instead.
                int lcCashRegisterId = Convert.ToInt32(vrpData["io_cs_id"]);

                if (lcCashRegisterId == 0)
                {
                    using (SqlCommand loCreateReceipt = new SqlCommand("sp_mob_UserCashRegisterIdGet"))
                    {
                        loCreateReceipt.CommandType = System.Data.CommandType.StoredProcedure;
                        loCreateReceipt.Connection = vrcConnection;
                        SqlParameter lcDeviceId = new SqlParameter("@deviceid", System.Data.SqlDbType.VarChar)
                        { Direction = System.Data.ParameterDirection.Input, Value = Convert.ToString(vrpData["deviceID"]) };
                        loCreateReceipt.Parameters.Add(lcDeviceId);
                        // With no rows ExecuteScalar returns null, which Convert.ToInt32 turns
                        // into 0; a DBNull result is skipped. Either way lcCashRegisterId stays 0,
                        // and KasaId is not set.
                        object lcReceiptRegisterId = loCreateReceipt.ExecuteScalar();
                        if (lcReceiptRegisterId != DBNull.Value)
                        {
                            lcCashRegisterId = Convert.ToInt32(lcReceiptRegisterId);
                        }
                    }
                }

                // KasaId is assigned only for a positive id, so a device without a register leaves
                // the document's own default.
                if (lcCashRegisterId > 0)
                {
                    loDocument.KasaId = lcCashRegisterId;
                }

                // This lookup runs for every invoice, whatever io_cs_id held.
                using (SqlCommand loCreateReceipt = new SqlCommand("sp_mob_UserCashMethodGet"))
                {
                    loCreateReceipt.CommandType = System.Data.CommandType.StoredProcedure;
                    loCreateReceipt.Connection = vrcConnection;
                    SqlParameter lcDeviceId = new SqlParameter("@deviceid", System.Data.SqlDbType.VarChar)
                    { Direction = System.Data.ParameterDirection.Input, Value = Convert.ToString(vrpData["deviceID"]) };
                    loCreateReceipt.Parameters.Add(lcDeviceId);
                    object lcReceiptRegisterId = loCreateReceipt.ExecuteScalar();
                    if (lcReceiptRegisterId != DBNull.Value)
                    {
                        // A null result (no row) passes the DBNull check and
                        // Convert.ToBoolean(null) yields false, so a device without a row sets
                        // MetodaKasowa to false; a DBNull result leaves it unchanged.
                        loDocument.MetodaKasowa = Convert.ToBoolean(lcReceiptRegisterId);
                    }
                }

                // The delivery address is resolved only for a positive io_ca_id.
                if (Convert.ToInt32(vrpData["io_ca_id"]) > 0)
                {
                    using (SqlCommand loCreateReceipt = new SqlCommand("sp_mob_CustomerDeliveryAddressIdGet"))
                    {
                        loCreateReceipt.CommandType = System.Data.CommandType.StoredProcedure;
                        loCreateReceipt.Connection = vrcConnection;
                        SqlParameter lcDeviceId = new SqlParameter("@adrh_Id", System.Data.SqlDbType.Int)
                        { Direction = System.Data.ParameterDirection.InputOutput, Value = Convert.ToInt32(vrpData["io_ca_id"]) };
                        loCreateReceipt.Parameters.Add(lcDeviceId);
                        // The procedure writes its result back into the same InputOutput
                        // parameter, which is read after execution as the document's delivery
                        // address id.
                        loCreateReceipt.ExecuteNonQuery();

                        loDocument.AdresDostawyId = Convert.ToInt32(lcDeviceId.Value);
                    }
                }

                //Pobieramy pozycje dokumentu
                using (SqlCommand loDocumentPosition = new SqlCommand("sp_mob_DocumentPositionsList"))
                {
                    // Rows are selected by the device id and io_id, so only the positions of this
                    // order are read.
                    loDocumentPosition.CommandType = System.Data.CommandType.StoredProcedure;
                    loDocumentPosition.Connection = vrcConnection;
                    SqlParameter lcDeviceId = new SqlParameter("@de_deviceID", System.Data.SqlDbType.VarChar)
                    { Direction = System.Data.ParameterDirection.Input, Value = Convert.ToString(vrpData["deviceID"]) };
                    SqlParameter lcOrderId = new SqlParameter("@iol_io_id", System.Data.SqlDbType.Int)
                    { Direction = System.Data.ParameterDirection.Input, Value = Convert.ToInt32(vrpData["io_id"]) };
                    loDocumentPosition.Parameters.Add(lcDeviceId);
                    loDocumentPosition.Parameters.Add(lcOrderId);

                    using (SqlDataReader loPositionReader = loDocumentPosition.ExecuteReader())
                    {
                        // The positions collection is kept in a local so the finally block can
                        // release it.
                        loPositions = loDocument.Pozycje;
                        // nSubServices is threaded through PositionPricesCalculate, which returns
                        // the value used for the next row.
                        Int16 nSubServices = 0;
                        Boolean lcGenerateDocument = true;
                        if (!loDocument.AutoPrzeliczanie)
                        {
                            if (loDocument.LiczonyOdCenNetto)
                            {
                                nSubServices = -1;
                            }
                            else
                            {
                                nSubServices = -2;
                            }
                        }

                        //Pętla odczytu
                        while (loPositionReader.Read())
                        {
                            // Reset per row so the existence check alone decides between a
                            // catalogue position and a one-off service line.
                            lcGenerateDocument = true;
                            // The row's db_pr_id is used as the product id both for the existence
                            // check and for adding the position.
                            int lcContractor = Convert.ToInt32(loPositionReader["db_pr_id"]);

                            //Sprawdzamy czy towar istnieje
                            using (SqlCommand loProductExistenceCheck = new SqlCommand("sp_mob_ProductExistenceCheck"))
                            {
                                loProductExistenceCheck.CommandType = System.Data.CommandType.StoredProcedure;
                                loProductExistenceCheck.Connection = vrcConnection;

                                SqlParameter pr_id = new SqlParameter("@pr_id", System.Data.SqlDbType.Int) { Value = lcContractor };

                                // The output parameter starts at -1; any value other than 1 after
                                // the call, including that untouched -1, turns the row into a
                                // one-off service line.
                                SqlParameter exists = new SqlParameter("@exists", System.Data.SqlDbType.Int)
                                { Value = -1, Direction = System.Data.ParameterDirection.Output };

                                loProductExistenceCheck.Parameters.Add(pr_id);
                                loProductExistenceCheck.Parameters.Add(exists);

                                loProductExistenceCheck.ExecuteNonQuery();

                                if (Convert.ToInt32(exists.Value) == 1)
                                {
                                    lcGenerateDocument = true;
                                }
                                else
                                {
                                    lcGenerateDocument = false;
                                }
                            }

                            if (lcGenerateDocument)
                            {
                                // Dodaj returns the position it created, but adding one product
                                // can create more than one position, which the following check
                                // detects.
                                loPosition = loPositions.Dodaj(lcContractor);

                                // Example: with three positions already present lnLastPosition is
                                // 4; if Dodaj brings Liczba to 5, the returned object is released
                                // and positions 5 and then 4 are read until one with this TowarId
                                // is found.
                                if (loPositions.Liczba > lnLastPosition)
                                {
                                    elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(loPosition);
                                    loPosition = null;
                                    // The scan runs backwards from the newest position, and each
                                    // non-matching position is released right away so only the
                                    // match stays referenced.
                                    for (int i = loPositions.Liczba; i > 0; i--)
                                    {
                                        loPosition = loPositions.Wczytaj(i);

                                        if (loPosition.TowarId == lcContractor)
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(loPosition);
                                        }
                                    }
                                }


                                // VatId from the row is applied unless TowarRodzaj is 4; in that
                                // case the position keeps the VAT it was given when added.
                                if (Convert.ToInt16(loPosition.TowarRodzaj) != 4)
                                {
                                    loPosition.VatId = Convert.ToInt32(loPositionReader["db_vat_id"]);
                                }

                                loPosition.Jm = Convert.ToString(loPositionReader["db_measurementunit"]);
                                loPosition.IloscJm = Convert.ToDecimal(loPositionReader["db_quantity"]);

                                // Prices and discounts for catalogue positions are set by
                                // PositionPricesCalculate from the same reader row, after unit and
                                // quantity are in place.
                                nSubServices = PositionPricesCalculate(loPosition, nSubServices, loPositionReader);

                                loPosition.Opis = Convert.ToString(loPositionReader["db_note"]);
                            }
                            else
                            {
                                // Products not found in the system are still invoiced, as a
                                // one-off service named from db_desc with the row's VAT, unit,
                                // quantity, price and discount.
                                loPosition = loPositions.DodajUslugeJednorazowa();
                                loPosition.UslJednNazwa = Convert.ToString(loPositionReader["db_desc"]);
                                loPosition.VatId = Convert.ToInt32(loPositionReader["db_vat_id"]);
                                loPosition.Jm = Convert.ToString(loPositionReader["db_measurementunit"]);
                                loPosition.IloscJm = Convert.ToDecimal(loPositionReader["db_quantity"]);

                                // Only the price matching the document mode is set: the net price
                                // for net documents, the gross price otherwise.
                                if (calc_netto)
                                {
                                    loPosition.CenaNettoPrzedRabatem = Convert.ToDecimal(loPositionReader["db_nettvalue"]);
                                }
                                else
                                {
                                    loPosition.CenaBruttoPrzedRabatem = Convert.ToDecimal(loPositionReader["db_grossvalue"]);
                                }

                                loPosition.RabatProcent = Convert.ToDecimal(loPositionReader["db_discount"]);
                            }

                            // Reading Liczba after each row keeps the counter right even when a
                            // row added several positions.
                            lnLastPosition = loPositions.Liczba + 1;

                            // The position is released at the end of each row so only one position
                            // reference is held at a time.
                            elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(loPosition);
                            loPosition = null;
                        }
                    }
                }

                

                // Any exception below, including the amount check, a numbering mismatch or a
                // failed transaction, goes to the catch that looks for stock shortages before
                // rethrowing.
                try
                {
                    Cl_Diagnostics.LogEvent("Sfera liczy", vrcDiagnostics);
                    // The totals are recalculated after all positions are in, before the amount
                    // due is compared with the device total.
                    loDocument.Przelicz();

                    // The device total io_valgros must match to the last decimal; for example
                    // 123.45 from Przelicz against 123.40 on the device throws, and the message
                    // carries the computed amount.
                    if (Convert.ToDecimal(loDocument.KwotaDoZaplaty) != Convert.ToDecimal(vrpData["io_valgros"]))
                    {
                        throw new System.Exception("Wartości dokumentów są różne, proszę skontaktować się z firmą elmeTia w celu diagnozy błędu " + loDocument.KwotaDoZaplaty.ToString());
                    }

                    // A payment due date is set only when io_datepay is positive; 0 leaves the
                    // credit term unset.
                    if (Convert.ToInt64(vrpData["io_datepay"]) > 0)
                    {
                        loDocument.PlatnoscKredytTermin = Cl_Converter.ConvertLongToDateTime(Convert.ToInt64(vrpData["io_datepay"]));
                    }
                    // The split of the payment is set after the total check: io_dec1 card, io_dec5
                    // transfer, io_dec2 instalments, io_dec3 cash, io_dec4 credit.
                    loDocument.PlatnoscKartaKwota = Convert.ToDecimal(vrpData["io_dec1"]);
                    loDocument.PlatnoscPrzelewKwota = Convert.ToDecimal(vrpData["io_dec5"]);
                    loDocument.PlatnoscRatyKwota = Convert.ToDecimal(vrpData["io_dec2"]);
                    loDocument.PlatnoscGotowkaKwota = Convert.ToDecimal(vrpData["io_dec3"]);
                    loDocument.PlatnoscKredytKwota = Convert.ToDecimal(vrpData["io_dec4"]);

                    //Pobranie informacji o użytkowniku
                    using (SqlCommand loGetUser = new SqlCommand("sp_mob_DeviceUserGet"))
                    {
                        loGetUser.CommandType = System.Data.CommandType.StoredProcedure;
                        loGetUser.Connection = vrcConnection;
                        SqlParameter lcDeviceId = new SqlParameter("@device_id", System.Data.SqlDbType.VarChar)
                        { Direction = System.Data.ParameterDirection.Input, Value = Convert.ToString(vrpData["deviceID"]) };
                        loGetUser.Parameters.Add(lcDeviceId);
                        // With no row for the device Convert.ToString of the null result yields an
                        // empty string, so the issuer is set to empty rather than failing.
                        loDocument.Wystawil = Convert.ToString(loGetUser.ExecuteScalar());
                    }

                    //Zapisujemy dokument
                    loDocument.ZapiszSymulacja();
                    // The real save follows the simulated one; an exception from either reaches
                    // the shortage check in the inner catch.
                    loDocument.Zapisz();
                    Cl_Diagnostics.LogEvent("Policzone, zapisane, sprawdzamy numer", vrcDiagnostics);

                    // The full number sent by the device is checked against the number the system
                    // gave the saved document; only a passing check leads to the finishing
                    // transaction.
                    if (DocumentNumberCheck(Convert.ToString(vrpData["io_nrful"]), Convert.ToInt32(loDocument.Numer)))
                    {
                        // The received-row deletion, the history entry and the order realisation
                        // are committed together or rolled back together.
                        using (SqlTransaction lcTransaction = vrcConnection.BeginTransaction("inMobilusDocumentFinish"))
                        {
                            try
                            {
                                using (SqlCommand loDeleteReceivedDocument = new SqlCommand("sp_mob_DocumentPositionsDelete"))
                                {
                                    // Deletes the device's received positions for this order so
                                    // the same rows are not processed again.
                                    loDeleteReceivedDocument.CommandType = System.Data.CommandType.StoredProcedure;
                                    loDeleteReceivedDocument.Connection = vrcConnection;
                                    loDeleteReceivedDocument.Transaction = lcTransaction;
                                    SqlParameter lcDeviceId = new SqlParameter("@device_id", System.Data.SqlDbType.VarChar)
                                    { Direction = System.Data.ParameterDirection.Input, Value = Convert.ToString(vrpData["deviceID"]) };
                                    SqlParameter lcOrderId = new SqlParameter("@io_id", System.Data.SqlDbType.Int)
                                    { Direction = System.Data.ParameterDirection.Input, Value = Convert.ToInt32(vrpData["io_id"]) };
                                    loDeleteReceivedDocument.Parameters.Add(lcDeviceId);
                                    loDeleteReceivedDocument.Parameters.Add(lcOrderId);
                                    loDeleteReceivedDocument.ExecuteNonQuery();
                                }

                                using (SqlCommand loGetUser = new SqlCommand("sp_mob_DocumentHistoryAdd"))
                                {
                                    loGetUser.CommandType = System.Data.CommandType.StoredProcedure;
                                    loGetUser.Connection = vrcConnection;
                                    loGetUser.Transaction = lcTransaction;
                                    SqlParameter lcDeviceId = new SqlParameter("@device_id", System.Data.SqlDbType.VarChar)
                                    { Direction = System.Data.ParameterDirection.Input, Value = Convert.ToString(vrpData["deviceID"]) };
                                    // The id stored in history is the one GetNzfId returns for the
                                    // saved document, not Identyfikator itself.
                                    SqlParameter lcDocId = new SqlParameter("@dok_id", System.Data.SqlDbType.Int)
                                    { Direction = System.Data.ParameterDirection.Input, Value = Convert.ToInt32(GetNzfId(vrcConnection, Convert.ToInt32(loDocument.Identyfikator), lcTransaction)) };
                                    SqlParameter lcOrderId = new SqlParameter("@io_id", System.Data.SqlDbType.Int)
                                    { Direction = System.Data.ParameterDirection.Input, Value = Convert.ToInt32(vrpData["io_id"]) };
                                    // The fixed doc_type of 2 is passed unchanged to the history
                                    // procedure.
                                    SqlParameter lcDocType = new SqlParameter("@doc_type", System.Data.SqlDbType.Int)
                                    { Direction = System.Data.ParameterDirection.Input, Value = 2 };
                                    SqlParameter lcMobTimestamp = new SqlParameter("@mobtimestamp", System.Data.SqlDbType.BigInt)
                                    { Direction = System.Data.ParameterDirection.Input, Value = vrpData["io_timestamp"] };
                                    loGetUser.Parameters.Add(lcDeviceId);
                                    loGetUser.Parameters.Add(lcDocId);
                                    loGetUser.Parameters.Add(lcOrderId);
                                    loGetUser.Parameters.Add(lcDocType);
                                    loGetUser.Parameters.Add(lcMobTimestamp);
                                    loGetUser.ExecuteNonQuery();
                                }


                                // GetNzfId is called again here with the same arguments, inside
                                // the same transaction, for the returned io_idsys.
                                lcHtReturn.Add("io_idsys", GetNzfId(vrcConnection, Convert.ToInt32(loDocument.Identyfikator), lcTransaction));
                                lcHtReturn.Add("io_wznumber", vrpData["io_wznumber"]);

                                // When GetDelivNoteNumber gives no number, wz_number is returned
                                // as an empty string so the key is always present.
                                int? lcWzNumber = GetDelivNoteNumber(vrcConnection, Convert.ToInt32(loDocument.Identyfikator), lcTransaction);

                                if (lcWzNumber.HasValue)
                                {
                                    lcHtReturn.Add("wz_number", lcWzNumber);
                                }
                                else
                                {
                                    lcHtReturn.Add("wz_number", "");
                                }

                                // ms_nrful is added only when GetCashNumber returns a non-empty
                                // string, so callers must allow for the key being absent; ms_sysid
                                // is always added.
                                string ms_nrful = GetCashNumber(vrcConnection, Convert.ToInt32(loDocument.Identyfikator), lcTransaction);

                                if (!String.IsNullOrEmpty(ms_nrful))
                                {
                                    lcHtReturn.Add("ms_nrful", ms_nrful);
                                }

                                lcHtReturn.Add("ms_sysid", GetCashId(vrcConnection, Convert.ToInt32(loDocument.Identyfikator), lcTransaction));
                                lcHtReturn.Add("io_nrful", loDocument.NumerPelny);
                                lcHtReturn.Add("io_id", vrpData["io_id"]);
                                lcHtReturn.Add("io_status", loDocument.StatusDokumentu);

                                // Order realisation runs only when the invoice was made from an
                                // existing order, given by a positive io_idsysreal.
                                if (Convert.ToInt32(vrpData["io_idsysreal"]) > 0)
                                {
                                    // CompareDocumentsPositions decides the @whole flag: 1 when
                                    // the positions are found to match the order, 0 otherwise;
                                    // everything else passed is the same.
                                    if (CompareDocumentsPositions(loDocument.Pozycje, Convert.ToInt32(vrpData["io_idsysreal"]), vrcConnection, lcTransaction))
                                    {
                                        using (SqlCommand loOrderRealisation = new SqlCommand("sp_mob_OrderRealisation"))
                                        {
                                            loOrderRealisation.Connection = vrcConnection;
                                            loOrderRealisation.CommandType = System.Data.CommandType.StoredProcedure;
                                            loOrderRealisation.Transaction = lcTransaction;

                                            SqlParameter whole = new SqlParameter("@whole", System.Data.SqlDbType.Bit)
                                            { Value = 1 };

                                            SqlParameter order_id = new SqlParameter("@order_id", System.Data.SqlDbType.Int)
                                            { Value = Convert.ToInt32(vrpData["io_idsysreal"]) };

                                            SqlParameter doc_id = new SqlParameter("@doc_id", System.Data.SqlDbType.Int)
                                            { Value = Convert.ToInt32(loDocument.Identyfikator) };

                                            loOrderRealisation.Parameters.Add(whole);
                                            loOrderRealisation.Parameters.Add(order_id);
                                            loOrderRealisation.Parameters.Add(doc_id);


                                            loOrderRealisation.ExecuteNonQuery();
                                        }
                                    }
                                    else
                                    {
                                        using (SqlCommand loOrderRealisation = new SqlCommand("sp_mob_OrderRealisation"))
                                        {
                                            loOrderRealisation.Connection = vrcConnection;
                                            loOrderRealisation.CommandType = System.Data.CommandType.StoredProcedure;
                                            loOrderRealisation.Transaction = lcTransaction;

                                            SqlParameter whole = new SqlParameter("@whole", System.Data.SqlDbType.Bit)
                                            { Value = 0 };

                                            SqlParameter order_id = new SqlParameter("@order_id", System.Data.SqlDbType.Int)
                                            { Value = Convert.ToInt32(vrpData["io_idsysreal"]) };

                                            SqlParameter doc_id = new SqlParameter("@doc_id", System.Data.SqlDbType.Int)
                                            { Value = Convert.ToInt32(loDocument.Identyfikator) };

                                            loOrderRealisation.Parameters.Add(whole);
                                            loOrderRealisation.Parameters.Add(order_id);
                                            loOrderRealisation.Parameters.Add(doc_id);

                                            loOrderRealisation.ExecuteNonQuery();
                                        }
                                    }
                                }

                                // The document is closed before the commit, so a failure while
                                // closing still rolls back the SQL work.
                                loDocument.Zamknij();
                                lcTransaction.Commit();
                            }
                            catch (Exception ex)
                            {
                                // On any failure in the transaction the SQL work is rolled back
                                // and the saved document is deleted; loDocument is released and
                                // nulled, so the outer catch rethrows without a shortage check.
                                lcTransaction.Rollback();
                                loDocument.Usun(false);
                                if (loDocument != null) { elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(loDocument); loDocument = null; }
                                throw new Exception("Wystąpił błąd w transakcji zapisu. Spróbuj ponownie." + Environment.NewLine + ex.Message);
                            }
                        }
                    }
                    else
                    {
                        // The message shows both numbers, the device's io_nrful and the system's
                        // NumerPelny, side by side.
                        string ex = "Nie można dodać dokumentu z powodu zaburzenia numeracji." + Environment.NewLine + "Numer dokumentu inMobilus: " + Convert.ToString(vrpData["io_nrful"]) + Environment.NewLine + "Numer dokumentu w systemie: " + Convert.ToString(loDocument.NumerPelny) + Environment.NewLine + "Proszę zgłosić się do firmy w celu poprawy w systemie sprzedaży.";
                        // The saved document is deleted and released before throwing; with
                        // loDocument null the inner catch just rethrows this exception.
                        loDocument.Usun(false);
                        if (loDocument != null) { elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(loDocument); loDocument = null; }
                        throw new Exception(ex);
                    }
                }
                catch
                {
                    //Sprawdzamy czy są problemy z magazynem
                    if (loDocument != null)
                    {
                        // Shortages are looked for only while the document object is still held,
                        // which after the amount check or a failed save it is.
                        loMissings = loDocument.PozycjeBrakujace;
                        // With at least one shortage the failure becomes a normal "incomplete"
                        // result instead of an exception.
                        if (loMissings.Liczba > 0)
                        {
                            Cl_Diagnostics.LogEvent("braki", vrcDiagnostics);
                            using (SqlCommand loDeleteReceivedDocument = new SqlCommand("sp_mob_DocumentPositionsDelete"))
                            {
                                // The received positions are deleted here as well, outside any
                                // transaction.
                                loDeleteReceivedDocument.CommandType = System.Data.CommandType.StoredProcedure;
                                loDeleteReceivedDocument.Connection = vrcConnection;
                                SqlParameter lcDeviceId = new SqlParameter("@device_id", System.Data.SqlDbType.VarChar)
                                { Direction = System.Data.ParameterDirection.Input, Value = Convert.ToString(vrpData["deviceID"]) };
                                SqlParameter lcOrderId = new SqlParameter("@io_id", System.Data.SqlDbType.Int)
                                { Direction = System.Data.ParameterDirection.Input, Value = Convert.ToInt32(vrpData["io_id"]) };
                                loDeleteReceivedDocument.Parameters.Add(lcDeviceId);
                                loDeleteReceivedDocument.Parameters.Add(lcOrderId);
                                loDeleteReceivedDocument.ExecuteNonQuery();
                            }

                            // Anything gathered before the failure is dropped so the reply holds
                            // only the shortage fields.
                            lcHtReturn.Clear();
                            lcHtReturn.Add("io_id", vrpData["io_id"]);
                            lcHtReturn.Add("io_error", "incomplete");
                            lcHtReturn.Add("io_date", Convert.ToInt64(vrpData["io_datereal"]));
                            ArrayList lcList = new ArrayList(); 

                            // The shortage collection is indexed from 1 up to Liczba.
                            for (int i = 1; i <= loMissings.Liczba; i++)
                            {
                                Hashtable lcObject = new Hashtable();
                                loMissing = loMissings[i];
                                // Each key is added only for a non-empty value, so a shortage
                                // entry may lack quantity, symbol, name or reservation.
                                if (!String.IsNullOrEmpty(loMissing.MagazynStan.ToString()))
                                {
                                    lcObject.Add("quantity", loMissing.MagazynStan.ToString());
                                }
                                if (!String.IsNullOrEmpty(loMissing.TowarSymbol.ToString()))
                                {
                                    lcObject.Add("symbol", loMissing.TowarSymbol.ToString());
                                }
                                if (!String.IsNullOrEmpty(loMissing.TowarNazwa.ToString()))
                                {
                                    lcObject.Add("name", loMissing.TowarNazwa.ToString());
                                }
                                if (!String.IsNullOrEmpty(loMissing.MagazynRezerwacja.ToString()))
                                {
                                    lcObject.Add("reservation", loMissing.MagazynRezerwacja.ToString());
                                }

                                // Each shortage is released as soon as its values are copied.
                                elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(loMissing);
                                loMissing = null;

                                lcList.Add(lcObject);
                            }

                            lcHtReturn.Add("io_incomplete", lcList);
                            // The document is closed and the incomplete result falls through to
                            // the normal return below.
                            loDocument.Zamknij();
                        }
                        else
                        {
                            // With no shortages the document is closed and the original exception
                            // is rethrown.
                            loDocument.Zamknij();
                            throw;
                        }
                    }
                    else
                    {
                        // A released document means the error was already handled by deleting the
                        // document, so it is rethrown as it is.
                        throw;
                    }
                }

                // Reached both after a committed invoice and after an incomplete-stock result.
                Cl_Diagnostics.LogEvent("Wychodzimy z dodawania FS", vrcDiagnostics);
                return lcHtReturn;
            }
            catch (Exception ex)
            {
                // Every failure is logged here before it is rethrown to the caller.
                Cl_Diagnostics.LogEvent("Wychodzimy z dodawania FS catch", vrcDiagnostics);
                Cl_ErrorLog.LogError(ex, false);
                throw ex;
            }
            finally
            {
                // Runs on every path; each reference is checked for null because the earlier code
                // may already have released and cleared it.
                if (loDocument != null) { elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(loDocument); loDocument = null; }
                if (loDocumentManager != null) { elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(loDocumentManager); loDocumentManager = null; }
                if (loPositions != null) { elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(loPositions); loPositions = null; }
                if (loPosition != null) { elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(loPosition); loPosition = null; }
                if (loMissings != null) { elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(loMissings); loMissings = null; }
                if (loMissing != null) { elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(loMissing); loMissing = null; }
            }
        }
    }
}
