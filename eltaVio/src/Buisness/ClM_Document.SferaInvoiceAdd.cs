/*
 * Builds a sales invoice (FS) through the Sfera COM objects from a Hashtable of mobile-document
 * fields. It fills the header from those fields and from stored procedures keyed by deviceID, then
 * adds one position per row of sp_mob_DocumentPositionsList. After recalculation, the payable
 * total must equal io_valgros and the saved number must pass DocumentNumberCheck. Then, in one SQL
 * transaction on the shared vrcConnection, the mobile positions are deleted, history and order
 * realisation are recorded, and the result keys are gathered. A save that fails with missing stock
 * positions returns an "incomplete" result instead of throwing.
 */
using System;
using System.Collections;
using InsERT;
using elmeTia.Utilities.Sphere;
using inMobilus.Common.Common;
using eltaVio.Utilities;
using System.Data.SqlClient;
using System.Data;
using MobileBase.Utilities;
using System.Runtime.InteropServices;
using eltaVio.Entity;

namespace eltaVio.Buisness
{
    internal partial class ClM_Document
    {
        /// <summary>
        /// On success this returns io_idsys, io_wznumber, wz_number, ms_sysid, io_nrful, io_id,
        /// io_status, and ms_nrful when a cash number exists. On a stock shortage it returns io_id,
        /// io_error, io_date and io_incomplete. vrpData must hold deviceID and io_id plus the io_
        /// fields read below. Any other failure is logged and rethrown.
        /// </summary>
        internal static Hashtable SferaInvoiceAdd(Cl_Sphere vrpSfera, Hashtable vrpData, ClE_DocCategories vrpCategories)
        {
            // COM references are declared outside the try so the finally block can release
            // whichever ones were obtained; each release goes through
            // Cl_ComObjectManager.ReleaseObject.
            SuDokument vlcDocument = null;
            SuDokumentyManager vlcDocuments = null;
            SuPozycja vlcItem = null;
            SuPozycje vlcItems = null;
            SuBraki vlcMissing = null;
            SuBrak vlcMissingP = null;
            // Result map; it is cleared and refilled if saving ends with missing positions.
            Hashtable vrlReturn = new Hashtable();
            // Position number the next added item is expected to get. After each row it becomes
            // Liczba + 1, so with two positions already on the document it is 3.
            int vlIndex = 1;
            try
            {
                //Ustawiamy magazyn dla subiekta
                Cl_Diagnostics.LogEvent("Start dodawania FS", vrcDiagnostics);
                // The warehouse is set on the shared Subiekt object before DodajFS creates the
                // document.
                vrpSfera.Subiekt.MagazynId = Convert.ToInt32(vrpData["io_xwa_id"]);
                vlcDocuments = vrpSfera.Subiekt.SuDokumentyManager;
                //tworzymy dokument
                vlcDocument = vlcDocuments.DodajFS();
                //ustawiamy parametry

                vlcDocument.AutoPrzeliczanie = true;

                vlcDocument.KontrahentId = Convert.ToInt32(vrpData["io_cu_id"]);
                // The issue, warehouse and delivery-completion dates all take the io_datereal
                // value converted by Cl_Converter, copied from one property to the next.
                vlcDocument.DataWystawienia = Cl_Converter.ConvertLongToDateTime(Convert.ToInt64(vrpData["io_datereal"]));
                vlcDocument.DataMagazynowa = vlcDocument.DataWystawienia;
                vlcDocument.DataZakonczeniaDostawy = vlcDocument.DataMagazynowa;
                vlcDocument.Uwagi = Convert.ToString(vrpData["io_note"]);
                vlcDocument.WalutaSymbol = "PLN";
                vlcDocument.PoziomCenyId = Convert.ToInt32(vrpData["io_tl_id"]);

                // Optional status from the mobile parameters. A missing or negative value leaves
                // the document's own status; any other value is cast directly to
                // SubiektDokumentStatusEnum.
                Nullable<int> vlnDocumentStatus = inMobilusCommon.InMobilusParameters.GetParameterValue(p => p.DocumentStatusOnSalesDocument);

                if (vlnDocumentStatus.HasValue && (vlnDocumentStatus >= 0))
                {
                    vlcDocument.StatusDokumentu = (SubiektDokumentStatusEnum)vlnDocumentStatus.Value;
                }

                // Only io_calcnetto equal to 1 selects net pricing. Any other number, or a missing
                // key (which converts to 0), selects gross. The same flag later chooses net or
                // gross prices for one-off services.
                Boolean vllNetto = (Convert.ToInt32(vrpData["io_calcnetto"]) == 1);
                
                if (vllNetto)
                {
                    vlcDocument.LiczonyOdCenNetto = true;
                }
                else
                {
                    vlcDocument.LiczonyOdCenBrutto = true;
                }

                // An invoice category of 0 means none was supplied, so GetCategoryId reads one
                // through the connection.
                if (vrpCategories.Invoice == 0)
                {
                    vlcDocument.KategoriaId = GetCategoryId(vrcConnection);
                }
                else
                {
                    vlcDocument.KategoriaId = vrpCategories.Invoice;

                }
                //reszta
                if (!String.IsNullOrEmpty(Convert.ToString(vrpData["io_cu_idrec"])))
                {
                    // The recipient and number extension are set only when the field text is
                    // non-empty; Convert.ToString turns a missing key into an empty string, so
                    // absent fields are skipped.
                    vlcDocument.OdbiorcaId = Convert.ToInt32(vrpData["io_cu_idrec"]);
                }

                if (!String.IsNullOrEmpty(Convert.ToString(vrpData["io_extension"])))
                {
                    vlcDocument.NumerRozszerzenie = Convert.ToString(vrpData["io_extension"]);
                }

                //jesli jest wskźnik kasy to ustawiamy domyślną kasę

                Int32 vliCashDesk = Convert.ToInt32(vrpData["io_cs_id"]);
                // A cash desk of 0 makes the code fetch the device's register. A NULL column
                // (DBNull) keeps 0; no row at all gives null, which Convert.ToInt32 also turns
                // into 0.
                if (vliCashDesk == 0)
                {
                    SqlCommand vllcCmd = new SqlCommand("sp_mob_UserCashRegisterIdGet");
                    vllcCmd.CommandType = CommandType.StoredProcedure;
                    vllcCmd.Connection = vrcConnection;
                    SqlParameter vlpDeviceId = new SqlParameter("@deviceid", SqlDbType.VarChar);
                    vlpDeviceId.Direction = ParameterDirection.Input;
                    vlpDeviceId.Value = Convert.ToString(vrpData["deviceID"]);
                    vllcCmd.Parameters.Add(vlpDeviceId);
                    Object vloValue = vllcCmd.ExecuteScalar();
                    if (vloValue != System.DBNull.Value)
                    {
                        vliCashDesk = Convert.ToInt32(vloValue);
                    }
                    vllcCmd.Dispose();
                }

                // Only a positive id is assigned, so a failed lookup leaves the document's own
                // cash desk untouched.
                if (vliCashDesk > 0)
                {
                    vlcDocument.KasaId = vliCashDesk;
                }

                //jesli jest wskźnik casha to ustawiamy metodę kasową
                SqlCommand vlcCmd1 = new SqlCommand("sp_mob_UserCashMethodGet");
                vlcCmd1.CommandType = CommandType.StoredProcedure;
                vlcCmd1.Connection = vrcConnection;
                SqlParameter vlpDeviceId1 = new SqlParameter("@deviceid", SqlDbType.VarChar);
                vlpDeviceId1.Direction = ParameterDirection.Input;
                vlpDeviceId1.Value = Convert.ToString(vrpData["deviceID"]);
                vlcCmd1.Parameters.Add(vlpDeviceId1);
                // The cash-method flag is looked up for every invoice. DBNull leaves the
                // document's setting as it is; an empty result (null) converts to false and
                // switches the method off.
                Object vloValue1 = vlcCmd1.ExecuteScalar();
                if (vloValue1 != System.DBNull.Value)
                {
                    vlcDocument.MetodaKasowa = Convert.ToBoolean(vloValue1);
                }
                vlcCmd1.Dispose();

                // A positive io_ca_id goes in as an in/out parameter; the procedure replaces it
                // with the delivery-address id, which is read back from the same parameter after
                // execution.
                if (Convert.ToInt32(vrpData["io_ca_id"]) > 0)
                {
                    SqlCommand vlcCmd2 = new SqlCommand("sp_mob_CustomerDeliveryAddressIdGet");
                    vlcCmd2.CommandType = CommandType.StoredProcedure;
                    vlcCmd2.Connection = vrcConnection;
                    SqlParameter vlpIoId2 = new SqlParameter("@adrh_Id", SqlDbType.Int);
                    vlpIoId2.Direction = ParameterDirection.InputOutput;
                    vlpIoId2.Value = Convert.ToInt32(vrpData["io_ca_id"]);
                    vlcCmd2.Parameters.Add(vlpIoId2);
                    vlcCmd2.ExecuteNonQuery();
                    vlcDocument.AdresDostawyId = Convert.ToInt32(vlpIoId2.Value);
                    vlcCmd2.Dispose();

                }



                //sp_mob_DocumentPositionsList inMobilusMG31.094
                SqlCommand vlcCmd = new SqlCommand("sp_mob_DocumentPositionsList");
                vlcCmd.CommandType = CommandType.StoredProcedure;
                vlcCmd.Connection = vrcConnection;
                // The using block disposes this command together with the reader once all rows are
                // read.
                using (vlcCmd)
                {
                    SqlParameter vlpIoId = new SqlParameter("@de_deviceID", SqlDbType.VarChar);
                    vlpIoId.Direction = ParameterDirection.Input;
                    vlpIoId.Value = Convert.ToString(vrpData["deviceID"]);
                    vlcCmd.Parameters.Add(vlpIoId);
                    SqlParameter vlpDeviceId = new SqlParameter("@iol_io_id", SqlDbType.Int);
                    vlpDeviceId.Direction = ParameterDirection.Input;
                    vlpDeviceId.Value = Convert.ToInt32(vrpData["io_id"]);
                    vlcCmd.Parameters.Add(vlpDeviceId);


                    // Each row is one position of mobile document io_id sent by this device.
                    using (SqlDataReader vlqReader = vlcCmd.ExecuteReader())
                    {
                        //pozycje
                        vlcItems = vlcDocument.Pozycje;

                        // Price mode handed to PositionPricesCalculate and replaced by its return
                        // value, so each row receives the mode left by the previous one. It starts
                        // at 0 and becomes -1 (net) or -2 (gross) only if the document reports
                        // automatic recalculation off.
                        Int16 vliPriceMode = 0;
                        if (!vlcDocument.AutoPrzeliczanie)
                        {
                            if (vlcDocument.LiczonyOdCenNetto)
                            {
                                vliPriceMode = -1;
                            }
                            else
                            {
                                vliPriceMode = -2;
                            }
                        }

                        while (vlqReader.Read())
                        {
                            Boolean vllExists = true;

                            // The product id from the row; the existence check below decides
                            // whether it becomes a stock item or a one-off service.
                            Int32 vliProdId = Convert.ToInt32(vlqReader["db_pr_id"]);

                            // Sprawdzenie czy towar z dokumentu istnieje w subiekcie, jeżeli nie to zostanie dodana usługa jednorazowa
                            using (var vlpCommand = new SqlCommand("sp_mob_ProductExistenceCheck"))
                            {
                                vlpCommand.CommandType = CommandType.StoredProcedure;
                                vlpCommand.Connection = vrcConnection;

                                var vlpId = new SqlParameter("@pr_id", SqlDbType.Int) { Value = vliProdId };
                                // @exists starts at -1 and is output-only; any value returned
                                // other than 1 counts as the product being absent.
                                var vlpExists = new SqlParameter("@exists", SqlDbType.Int) { Value = -1, Direction = ParameterDirection.Output };
                                

                                vlpCommand.Parameters.Add(vlpId);
                                vlpCommand.Parameters.Add(vlpExists);

                                vlpCommand.ExecuteNonQuery();

                                if (Convert.ToInt32(vlpExists.Value) == 1)
                                {
                                    vllExists = true;
                                }
                                else
                                {
                                    vllExists = false;
                                }
                            }



                            if (vllExists)
                            {
                                vlcItem = vlcItems.Dodaj(vliProdId);

                                // If adding the product leaves Liczba above vlIndex, more than one
                                // position appeared. The positions are then read backwards from
                                // the last one until one with this TowarId is found, and the ones
                                // passed over are released. For example, with vlIndex 3 and a
                                // count of 5, positions 5, 4 and 3 are checked in that order.
                                if (vlcItems.Liczba > vlIndex)
                                {
                                    for (Int32 vliIndex = vlcItems.Liczba; vliIndex > 0; vliIndex--)
                                    {
                                        vlcItem = vlcItems.Wczytaj(vliIndex);
                                        // The search stops at the first match from the end;
                                        // vlcItem then refers to that position for the settings
                                        // below.
                                        if (vlcItem.TowarId == vliProdId)
                                        {
                                            break; //po prostu chcę wyjść z obecnej pętli
                                        }
                                        else
                                        {
                                            elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(vlcItem);
                                        }
                                    }
                                }



                                // The row's VAT id is applied except for items whose TowarRodzaj
                                // is 4; those keep whatever VAT Dodaj gave them.
                                if (Convert.ToInt16(vlcItem.TowarRodzaj) != 4)
                                {
                                    vlcItem.VatId = Convert.ToInt32(vlqReader["db_vat_id"]);
                                }
                                // The unit, quantity and note come straight from the row; prices
                                // are left to PositionPricesCalculate, which reads the same row.
                                vlcItem.Jm = Convert.ToString(vlqReader["db_measurementunit"]);
                                vlcItem.IloscJm = Convert.ToDecimal(vlqReader["db_quantity"]);

                                vliPriceMode = PositionPricesCalculate(vlcItem, vliPriceMode, vlqReader);

                                vlcItem.Opis = Convert.ToString(vlqReader["db_note"]);
                            }
                            else
                            {
                                // One-off service for a product the check reported as absent. Its
                                // name comes from db_desc. Only the price matching the document's
                                // net/gross mode is set, as a price before discount, with
                                // db_discount applied as a percentage.
                                vlcItem = vlcItems.DodajUslugeJednorazowa();
                                vlcItem.UslJednNazwa = Convert.ToString(vlqReader["db_desc"]);
                                vlcItem.VatId = Convert.ToInt32(vlqReader["db_vat_id"]);
                                vlcItem.Jm = Convert.ToString(vlqReader["db_measurementunit"]);
                                vlcItem.IloscJm = Convert.ToDecimal(vlqReader["db_quantity"]);
                                if (vllNetto)
                                {
                                    vlcItem.CenaNettoPrzedRabatem = Convert.ToDecimal(vlqReader["db_nettvalue"]);
                                }
                                else
                                {
                                    vlcItem.CenaBruttoPrzedRabatem = Convert.ToDecimal(vlqReader["db_grossvalue"]);
                                }
                                vlcItem.RabatProcent = Convert.ToDecimal(vlqReader["db_discount"]);
                            }


                            // Next expected position number. The item reference is released after
                            // each row, so only the collection stays referenced across iterations.
                            vlIndex = vlcItems.Liczba + 1;
                            elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(vlcItem);
                            vlcItem = null;
                        }
                    }
                }





                // Failures from here on reach the catch below, which can turn a stock shortage
                // into an incomplete result.
                try
                {
                    Cl_Diagnostics.LogEvent("Sfera liczy", vrcDiagnostics);
                    // Przelicz recalculates the whole document. Its payable amount must equal
                    // io_valgros exactly as a decimal; otherwise an exception carrying the
                    // computed amount is thrown before any save is attempted.
                    vlcDocument.Przelicz();


                    if (Convert.ToDecimal(vlcDocument.KwotaDoZaplaty) != Convert.ToDecimal(vrpData["io_valgros"]))
                    {
                        throw new Exception("Wartości dokumentów są różne, proszę skontaktować się z firmą elmeTia w celu diagnozy błędu " + vlcDocument.KwotaDoZaplaty.ToString());
                    }


                    //gdy data płatności w przyszłości
                    if (Convert.ToInt64(vrpData["io_datepay"]) > 0)
                    {
                        // A positive io_datepay sets the credit due date; 0 or a missing key
                        // (converted to 0) leaves it unset.
                        vlcDocument.PlatnoscKredytTermin = Cl_Converter.ConvertLongToDateTime(Convert.ToInt64(vrpData["io_datepay"]));
                    }

                    // Payment split by method: io_dec1 card, io_dec5 transfer, io_dec2
                    // instalments, io_dec3 cash, io_dec4 credit. Missing keys convert to 0.
                    vlcDocument.PlatnoscKartaKwota = Convert.ToDecimal(vrpData["io_dec1"]);
                    vlcDocument.PlatnoscPrzelewKwota = Convert.ToDecimal(vrpData["io_dec5"]);
                    vlcDocument.PlatnoscRatyKwota = Convert.ToDecimal(vrpData["io_dec2"]);
                    vlcDocument.PlatnoscGotowkaKwota = Convert.ToDecimal(vrpData["io_dec3"]);
                    vlcDocument.PlatnoscKredytKwota = Convert.ToDecimal(vrpData["io_dec4"]);


                    SqlCommand vlcCmdU = new SqlCommand("sp_mob_DeviceUserGet");
                    vlcCmdU.CommandType = CommandType.StoredProcedure;
                    vlcCmdU.Connection = vrcConnection;

                    SqlParameter vlpDeviceIdU = new SqlParameter("@device_id", SqlDbType.VarChar);
                    vlpDeviceIdU.Direction = ParameterDirection.Input;
                    vlpDeviceIdU.Value = Convert.ToString(vrpData["deviceID"]);
                    vlcCmdU.Parameters.Add(vlpDeviceIdU);
                    // The issuing user comes from the device; a query with no row returns null,
                    // which Convert.ToString turns into an empty string.
                    vlcDocument.Wystawil = Convert.ToString(vlcCmdU.ExecuteScalar());

                    vlcCmdU.Dispose();

                    Cl_Diagnostics.LogEvent("Próbujemy zapisać", vrcDiagnostics);

                    // The simulated save runs first. If it throws, Zapisz is never reached and the
                    // catch below inspects PozycjeBrakujace.
                    vlcDocument.ZapiszSymulacja();
                    vlcDocument.Zapisz();

                    Cl_Diagnostics.LogEvent("Policzone, zapisane, sprawdzamy numer", vrcDiagnostics);

                    //dalsza część przetwarzania dokumentu - działanie w transakcji
                    if (DocumentNumberCheck(Convert.ToString(vrpData["io_nrful"]), Convert.ToInt32(vlcDocument.Numer)))
                    {
                        // Finishing work runs only when DocumentNumberCheck accepts io_nrful
                        // against the saved Numer. Every command below joins this named
                        // transaction through its Transaction property.
                        using (SqlTransaction vllcTransaction = vrcConnection.BeginTransaction("inMobilusDocumentFinish"))
                        {
                            try
                            {
                                //usuwamy pozycje w mobile
                                SqlCommand vlcCommand9 = new SqlCommand("sp_mob_DocumentPositionsDelete");
                                vlcCommand9.CommandType = CommandType.StoredProcedure;
                                vlcCommand9.Connection = vrcConnection;
                                // The mobile positions are deleted inside the transaction, so a
                                // later failure restores them on rollback.
                                vlcCommand9.Transaction = vllcTransaction;
                                SqlParameter vlpDeviceId9 = new SqlParameter("@device_id", SqlDbType.VarChar);
                                vlpDeviceId9.Direction = ParameterDirection.Input;
                                vlpDeviceId9.Value = Convert.ToString(vrpData["deviceID"]);
                                vlcCommand9.Parameters.Add(vlpDeviceId9);
                                SqlParameter vlpIoId9 = new SqlParameter("@io_id", SqlDbType.Int);
                                vlpIoId9.Direction = ParameterDirection.Input;
                                vlpIoId9.Value = Convert.ToInt32(vrpData["io_id"]);
                                vlcCommand9.Parameters.Add(vlpIoId9);
                                vlcCommand9.ExecuteNonQuery();
                                vlcCommand9.Dispose();



                                //sp_mob_DocumentHistoryAdd



                                SqlCommand vlcCommand2 = new SqlCommand("sp_mob_DocumentHistoryAdd");
                                vlcCommand2.CommandType = CommandType.StoredProcedure;
                                vlcCommand2.Connection = vrcConnection;
                                vlcCommand2.Transaction = vllcTransaction;
                                SqlParameter vlpDeviceId = new SqlParameter("@device_id", SqlDbType.VarChar);
                                vlpDeviceId.Direction = ParameterDirection.Input;
                                vlpDeviceId.Value = Convert.ToString(vrpData["deviceID"]);
                                vlcCommand2.Parameters.Add(vlpDeviceId);
                                SqlParameter vlpDokId = new SqlParameter("@dok_id", SqlDbType.Int);
                                vlpDokId.Direction = ParameterDirection.Input;
                                // History links the mobile io_id to the id GetNzfId finds for the
                                // saved document's Identyfikator; the lookup runs inside the same
                                // transaction.
                                vlpDokId.Value = Convert.ToInt32(GetNzfId(vrcConnection, Convert.ToInt32(vlcDocument.Identyfikator), vllcTransaction));
                                vlcCommand2.Parameters.Add(vlpDokId);
                                SqlParameter vlpIoId1 = new SqlParameter("@io_id", SqlDbType.Int);
                                vlpIoId1.Direction = ParameterDirection.Input;
                                vlpIoId1.Value = Convert.ToInt32(vrpData["io_id"]);
                                vlcCommand2.Parameters.Add(vlpIoId1);
                                SqlParameter vlpDocType = new SqlParameter("@doc_type", SqlDbType.Int);
                                // doc_type is fixed at 2 for this invoice path.
                                vlpDocType.Value = 2;
                                vlcCommand2.Parameters.Add(vlpDocType);

                                SqlParameter vlpMobTimestamp = new SqlParameter("@mobtimestamp", SqlDbType.BigInt);
                                // io_timestamp is passed through without conversion.
                                vlpMobTimestamp.Value = vrpData["io_timestamp"];
                                vlcCommand2.Parameters.Add(vlpMobTimestamp);


                                vlcCommand2.ExecuteNonQuery();
                                vlcCommand2.Dispose();


                                //Dodawanie info dla ASRW
                                vrlReturn.Add("io_idsys", GetNzfId(vrcConnection, Convert.ToInt32(vlcDocument.Identyfikator), vllcTransaction));






                                //od apiclient nr WZ
                                //numer dodanego dokumentu w systemie subiekt wraz z wz
                                vrlReturn.Add("io_wznumber", vrpData["io_wznumber"]);


                                // wz_number is always present: it holds the delivery-note number
                                // when GetDelivNoteNumber finds one, otherwise an empty string.
                                Nullable<int> vlnDelivNoteNumber = GetDelivNoteNumber(vrcConnection, Convert.ToInt32(vlcDocument.Identyfikator), vllcTransaction);
                                if (vlnDelivNoteNumber.HasValue)
                                {
                                    vrlReturn.Add("wz_number", vlnDelivNoteNumber);
                                }
                                else
                                {
                                    vrlReturn.Add("wz_number", "");
                                }



                                //od apiclient nr KW
                                String vlsCashNumber = GetCashNumber(vrcConnection, Convert.ToInt32(vlcDocument.Identyfikator), vllcTransaction);
                                // ms_nrful is added only when a cash number exists, whereas
                                // ms_sysid below is added whatever GetCashId returns.
                                if (!String.IsNullOrEmpty(vlsCashNumber))
                                {
                                    vrlReturn.Add("ms_nrful", vlsCashNumber);
                                }

                                vrlReturn.Add("ms_sysid", GetCashId(vrcConnection, Convert.ToInt32(vlcDocument.Identyfikator), vllcTransaction));






                                //w DB dodani



                                vrlReturn.Add("io_nrful", vlcDocument.NumerPelny);
                                vrlReturn.Add("io_id", Convert.ToInt32(vrpData["io_id"]));
                                // io_status carries the document's status enum value after saving.
                                vrlReturn.Add("io_status", vlcDocument.StatusDokumentu);



                                // A positive io_idsysreal names an order this invoice realises.
                                // sp_mob_OrderRealisation gets @whole 1 when
                                // CompareDocumentsPositions reports that the positions match the
                                // order, otherwise 0; the two branches differ only in that bit.
                                if (Convert.ToInt32(vrpData["io_idsysreal"]) > 0)
                                {
                                    if (CompareDocumentsPositions(vlcDocument.Pozycje, Convert.ToInt32(vrpData["io_idsysreal"]), vrcConnection, vllcTransaction))
                                    {
                                        SqlCommand vlcCommand5 = new SqlCommand("sp_mob_OrderRealisation");
                                        vlcCommand5.Connection = vrcConnection;
                                        vlcCommand5.CommandType = CommandType.StoredProcedure;
                                        vlcCommand5.Transaction = vllcTransaction;
                                        SqlParameter vlpWhole5 = new SqlParameter("@whole", SqlDbType.Bit) { Value = (1) };
                                        SqlParameter vlpOrderId5 = new SqlParameter("@order_id", SqlDbType.Int) { Value = (Convert.ToInt32(vrpData["io_idsysreal"])) };
                                        SqlParameter vlpDocId5 = new SqlParameter("@doc_id", SqlDbType.Int) { Value = (Convert.ToInt32(vlcDocument.Identyfikator)) };
                                        vlcCommand5.Parameters.Add(vlpWhole5);
                                        vlcCommand5.Parameters.Add(vlpOrderId5);
                                        vlcCommand5.Parameters.Add(vlpDocId5);
                                        vlcCommand5.ExecuteNonQuery();
                                        vlcCommand5.Dispose();
                                    }
                                    else
                                    {
                                        SqlCommand vlcCommand5 = new SqlCommand("sp_mob_OrderRealisation");
                                        vlcCommand5.Connection = vrcConnection;
                                        vlcCommand5.CommandType = CommandType.StoredProcedure;
                                        vlcCommand5.Transaction = vllcTransaction;
                                        SqlParameter vlpWhole5 = new SqlParameter("@whole", SqlDbType.Bit) { Value = (0) };
                                        SqlParameter vlpOrderId5 = new SqlParameter("@order_id", SqlDbType.Int) { Value = (Convert.ToInt32(vrpData["io_idsysreal"])) };
                                        SqlParameter vlpDocId5 = new SqlParameter("@doc_id", SqlDbType.Int) { Value = (Convert.ToInt32(vlcDocument.Identyfikator)) };
                                        vlcCommand5.Parameters.Add(vlpWhole5);
                                        vlcCommand5.Parameters.Add(vlpOrderId5);
                                        vlcCommand5.Parameters.Add(vlpDocId5);
                                        vlcCommand5.ExecuteNonQuery();
                                        vlcCommand5.Dispose();
                                    }
                                }




                                // The document is closed before the commit; if Zamknij throws, the
                                // catch rolls back the SQL work and calls Usun(false).
                                vlcDocument.Zamknij();
                                vllcTransaction.Commit();
                            }
                            catch (Exception vlcException2)
                            {
                                // Rollback undoes only the SQL steps. The document was saved
                                // before the transaction began, so Usun(false) removes it
                                // separately. The reference is then nulled, so the outer catch
                                // rethrows instead of reading missing positions.
                                vllcTransaction.Rollback();
                                vlcDocument.Usun(false);
                                if (vlcDocument != null)
                                {
                                    elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(vlcDocument);
                                    vlcDocument = null;
                                }
                                throw new Exception("Wystąpił błąd w transakcji zapisu. Spróbuj ponownie." + Environment.NewLine + vlcException2.Message);
                            }
                        }
                    }
                    else
                    {
                        //rollback
                        String vlsMessage = "Nie można dodać dokumentu z powodu zaburzenia numeracji." + 
                                            Environment.NewLine + "Numer dokumentu inMobilus: " + Convert.ToString(vrpData["io_nrful"]) +
                                            Environment.NewLine + "Numer dokumentu w systemie: " + Convert.ToString(vlcDocument.NumerPelny) +
                                            Environment.NewLine + "Proszę zgłosić się do firmy w celu poprawy w systemie sprzedaży.";
                        // A numbering mismatch deletes the saved document and throws a message
                        // showing both numbers. vlcDocument is nulled before the throw, so the
                        // catch below simply rethrows it.
                        vlcDocument.Usun(false);
                        if (vlcDocument != null)
                        {
                            elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(vlcDocument);
                            vlcDocument = null;
                        }
                        throw new Exception(vlsMessage);
                    }
                }
                catch (Exception vlcException1)//w momencie zapisu
                {
                    // Covers recalculation, saving and finishing. While the document is still held
                    // and Sfera reports missing positions, the failure becomes a normal return.
                    // Otherwise the document is closed if still held, and the exception is
                    // rethrown.
                    Cl_Diagnostics.LogEvent("catch 5823: " + vlcException1.Message, vrcDiagnostics);
                    if (vlcDocument != null)
                    {
                        vlcMissing = vlcDocument.PozycjeBrakujace;

                        if (vlcMissing.Liczba > 0)
                        {

                            // This delete runs outside any transaction, so the mobile positions
                            // are removed at once in the shortage case.
                            SqlCommand vlcCommand9 = new SqlCommand("sp_mob_DocumentPositionsDelete");
                            vlcCommand9.CommandType = CommandType.StoredProcedure;
                            vlcCommand9.Connection = vrcConnection;
                            SqlParameter vlpDeviceId9 = new SqlParameter("@device_id", SqlDbType.VarChar);
                            vlpDeviceId9.Direction = ParameterDirection.Input;
                            vlpDeviceId9.Value = Convert.ToString(vrpData["deviceID"]);
                            vlcCommand9.Parameters.Add(vlpDeviceId9);
                            SqlParameter vlpIoId9 = new SqlParameter("@io_id", SqlDbType.Int);
                            vlpIoId9.Direction = ParameterDirection.Input;
                            vlpIoId9.Value = Convert.ToInt32(vrpData["io_id"]);
                            vlcCommand9.Parameters.Add(vlpIoId9);
                            vlcCommand9.ExecuteNonQuery();
                            vlcCommand9.Dispose();



                            // Keys gathered before the failure are dropped. The result then
                            // carries io_id, io_error set to "incomplete", io_date taken from
                            // io_datereal, and the missing-item list.
                            vrlReturn.Clear();
                            vrlReturn.Add("io_id", Convert.ToInt32(vrpData["io_id"]));
                            vrlReturn.Add("io_error", "incomplete");
                            vrlReturn.Add("io_date", Convert.ToInt64(vrpData["io_datereal"]));

                            ArrayList vlpBraki = new ArrayList();

                            // PozycjeBrakujace is indexed from 1 to Liczba. Each entry becomes a
                            // Hashtable of quantity, symbol, name and reservation, with each key
                            // added only when its ToString text is non-empty. The entry's COM
                            // reference is released as soon as it has been copied.
                            for (Int32 vliIndex = 1; vliIndex <= vlcMissing.Liczba; vliIndex++)
                            {
                                Hashtable vlMissP = new Hashtable();
                                vlcMissingP = vlcMissing[vliIndex];

                                if (!String.IsNullOrEmpty(vlcMissingP.MagazynStan.ToString()))
                                {
                                    vlMissP.Add("quantity", vlcMissingP.MagazynStan.ToString());
                                }
                                if (!String.IsNullOrEmpty(vlcMissingP.TowarSymbol.ToString()))
                                {
                                    vlMissP.Add("symbol", vlcMissingP.TowarSymbol.ToString());
                                }
                                if (!String.IsNullOrEmpty(vlcMissingP.TowarNazwa.ToString()))
                                {
                                    vlMissP.Add("name", vlcMissingP.TowarNazwa.ToString());
                                }
                                if (!String.IsNullOrEmpty(vlcMissingP.MagazynRezerwacja.ToString()))
                                {
                                    vlMissP.Add("reservation", vlcMissingP.MagazynRezerwacja.ToString());
                                }
                                elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(vlcMissingP);
                                vlcMissingP = null;
                                vlpBraki.Add(vlMissP);
                            }

                            vrlReturn.Add("io_incomplete", vlpBraki);
                            // The document is closed and the incomplete result is returned
                            // normally rather than as an error.
                            vlcDocument.Zamknij();
                        }
                        else
                        {
                            vlcDocument.Zamknij();
                            throw vlcException1;
                        }
                    }
                    else
                    {
                        throw vlcException1;
                    }

                }
                Cl_Diagnostics.LogEvent("Wychodzimy z dodawania FS", vrcDiagnostics);
                return vrlReturn;
            }
            catch (Exception exception)
            {
                // Every failure that escapes is written to the diagnostics log and the error log,
                // then rethrown to the caller.
                Cl_Diagnostics.LogEvent("Wychodzimy z dodawania FS catch", vrcDiagnostics);
                Cl_ErrorLog.LogError(exception, false);
                throw exception;
            }
            finally
            {
                
                // Releases each COM reference still held; references already released and set to
                // null above are skipped by these checks.
                if (vlcDocument != null)
                {
                    elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(vlcDocument);
                    vlcDocument = null;
                }
                if (vlcDocuments != null)
                {
                    elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(vlcDocuments);
                    vlcDocuments = null;
                }
                if (vlcItems != null)
                {
                    elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(vlcItems);
                    vlcItems = null;
                }
                if (vlcItem != null)
                {
                    elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(vlcItem);
                    vlcItem = null;
                }
                if (vlcMissing != null)
                {
                    elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(vlcMissing);
                    vlcMissing = null;
                }
                if (vlcMissingP != null)
                {
                    elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(vlcMissingP);
                    vlcMissingP = null;
                }
            }
        }
    }
}
