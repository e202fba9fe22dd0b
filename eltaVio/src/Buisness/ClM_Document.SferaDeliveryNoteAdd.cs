/*
 * Builds and saves a delivery note through the COM document objects reached from a Cl_Sphere
 * session. Header fields come from the vrpData Hashtable, and position rows come from the stored
 * procedure sp_mob_DocumentPositionsList. The shared vrcConnection serves every SQL call. After
 * recalculation the document total must equal the mobile gross value, and its number must pass
 * DocumentNumberCheck before the staged positions are deleted and a history row is written in one
 * transaction. If saving fails while the document reports missing positions, an "incomplete"
 * result listing them is returned instead of an exception, and every COM reference obtained is
 * released in the finally block.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using inMobilus.Common.Common;
using MobileBase.Utilities;
using elmeTia.Utilities.Sphere;
using Newtonsoft.Json.Linq;

namespace eltaVio.Buisness
{
    partial class ClM_Document
    {
        /// <summary>
        /// On success the returned Hashtable holds io_idsys, io_nrful, io_id and io_status. When
        /// the document reports missing positions it holds io_id, io_error = "incomplete", io_date
        /// and io_incomplete instead. Every other failure is logged and rethrown.
        /// </summary>
        internal static Hashtable SferaDeliveryNoteAdd(Cl_Sphere vrpSfera ,Hashtable vrpData, eltaVio.Entity.ClE_DocCategories vrpCategories)
        {
            // The COM references are declared outside the try so the finally block can release
            // whichever were actually obtained; each stays null until assigned.
            InsERT.SuDokument lrcInsERTDocument = null;
            InsERT.SuDokumentyManager lrcSuDokumentyManager = null;
            InsERT.SuPozycja lrcSuPozycja = null;
            InsERT.SuPozycje lrcSuPositions = null;
            InsERT.SuBraki lrcSuUndonePositions = null;
            InsERT.SuBrak lrcSuUndonePosition = null;
            Hashtable lrcResult = new System.Collections.Hashtable();
            // Index the next added position is expected to take, i.e. the collection count plus
            // one. It starts at 1 for an empty document and lets the loop detect when one Dodaj
            // call produced more than one position.
            int lvsPositionNumber = 1;

            try
            {
                eltaVio.Utilities.Cl_Diagnostics.LogEvent("Start dodawania WZ", vrcDiagnostics);
                // The warehouse id is set on the session before the document manager is taken and
                // any document is created from it.
                vrpSfera.Subiekt.MagazynId = Convert.ToInt32(vrpData["io_xwa_id"]);
                lrcSuDokumentyManager = vrpSfera.Subiekt.SuDokumentyManager;

                // io_dotype2 equal to 2 selects DodajWZv. Any other value, including a missing key
                // (Convert.ToInt32 of null gives 0), selects DodajWZ.
                if (Convert.ToInt32(vrpData["io_dotype2"]) == 2)
                {
                    lrcInsERTDocument = lrcSuDokumentyManager.DodajWZv();
                }
                else
                {
                    lrcInsERTDocument = lrcSuDokumentyManager.DodajWZ();
                }


                // Automatic recalculation is switched on before any position is added; the price
                // mode chosen for the positions below reads this flag back.
                lrcInsERTDocument.AutoPrzeliczanie = true;
                lrcInsERTDocument.KontrahentId = Convert.ToInt32(vrpData["io_cu_id"]);
                lrcInsERTDocument.DataWystawienia = MobileBase.Utilities.Cl_Converter.ConvertLongToDateTime(Convert.ToInt64(vrpData["io_datereal"]));
                // The warehouse date copies the issue date converted from the io_datereal long
                // value.
                lrcInsERTDocument.DataMagazynowa = lrcInsERTDocument.DataWystawienia;
                lrcInsERTDocument.Uwagi = Convert.ToString(vrpData["io_note"]);
                lrcInsERTDocument.WalutaSymbol = "PLN";
                lrcInsERTDocument.PoziomCenyId = Convert.ToInt32(vrpData["io_tl_id"]);

                // The configured status is applied only when it is present and not negative;
                // otherwise the document keeps the status it was created with.
                int? lvsDocumentStatus = inMobilus.Common.Common.inMobilusCommon.InMobilusParameters.GetParameterValue<int?>
                    (x => x.DocumentStatusOnDeliveryNote);

                if(lvsDocumentStatus != null && (int)lvsDocumentStatus >= 0)
                    lrcInsERTDocument.StatusDokumentu = (InsERT.SubiektDokumentStatusEnum)lvsDocumentStatus;

                // Only io_calcnetto equal to 1 gives net pricing; any other value gives gross. The
                // price mode below reads LiczonyOdCenNetto to tell the two apart.
                if (Convert.ToInt32(vrpData["io_calcnetto"]) == 1)
                {
                    lrcInsERTDocument.LiczonyOdCenNetto = true;
                }
                else
                {
                    lrcInsERTDocument.LiczonyOdCenBrutto = true;
                }

                // A DeliveryNote category of 0 means none is configured, so the id is looked up
                // through GetCategoryId on the shared connection.
                if (vrpCategories.DeliveryNote == 0)
                {
                    lrcInsERTDocument.KategoriaId = GetCategoryId(vrcConnection);
                }
                else
                {
                    lrcInsERTDocument.KategoriaId = vrpCategories.DeliveryNote;
                }
                

                // Convert.ToString turns null and DBNull into an empty string, so a missing
                // receiver or extension key leaves the property unset rather than failing.
                if (!string.IsNullOrEmpty(Convert.ToString(vrpData["io_cu_idrec"])))
                {
                    lrcInsERTDocument.OdbiorcaId = Convert.ToInt32(vrpData["io_cu_idrec"]);
                }

                if (!string.IsNullOrEmpty(Convert.ToString(vrpData["io_extension"])))
                {
                    lrcInsERTDocument.NumerRozszerzenie = Convert.ToString(vrpData["io_extension"]);
                }

                // An explicit io_cs_id wins. Only 0 triggers a lookup of the register tied to the
                // device, and the register is assigned only when the final value is positive.
                int lvsCashRegisterId = Convert.ToInt32(vrpData["io_cs_id"]);

                if(lvsCashRegisterId == 0)
                {
                    using (SqlCommand up_mob_UserCashRegisterIDGet = new SqlCommand("sp_mob_UserCashRegisterIdGet")
                    {
                        CommandType = CommandType.StoredProcedure,
                        Connection = vrcConnection
                    }
                    )
                    {
                        up_mob_UserCashRegisterIDGet.Parameters.Add(new SqlParameter("@deviceid", SqlDbType.VarChar) { Direction = ParameterDirection.Input, Value = Convert.ToString(vrpData["deviceID"]) });

                        object lrcResultSqlCommand = up_mob_UserCashRegisterIDGet.ExecuteScalar();

                        // A DBNull result leaves the id at 0. A null result (no rows) also
                        // converts to 0, so in both cases no register is set.
                        if (lrcResultSqlCommand != DBNull.Value)
                            lvsCashRegisterId = Convert.ToInt32(lrcResultSqlCommand);
                    }
                }
                

                if(lvsCashRegisterId > 0)
                {
                    lrcInsERTDocument.KasaId = lvsCashRegisterId;
                }

                if (Convert.ToInt32(vrpData["io_ca_id"]) > 0)
                {
                    // The address id is sent as an InputOutput parameter, and the procedure
                    // returns the id to use in the same parameter.
                    using (SqlCommand up_mob_CustomerDeliveryAddressIdGet = new SqlCommand("sp_mob_CustomerDeliveryAddressIdGet")
                    {
                        CommandType = CommandType.StoredProcedure,
                        Connection = vrcConnection
                    }
                    )
                    {
                        up_mob_CustomerDeliveryAddressIdGet.Parameters.Add(new SqlParameter("@adrh_Id", SqlDbType.Int) { Direction = ParameterDirection.InputOutput, Value = Convert.ToInt32(vrpData["io_ca_id"]) });

                        up_mob_CustomerDeliveryAddressIdGet.ExecuteNonQuery();

                        // The parameter value is read only after ExecuteNonQuery, because that is
                        // when the output value is filled in.
                        lrcInsERTDocument.AdresDostawyId = Convert.ToInt32(up_mob_CustomerDeliveryAddressIdGet.Parameters["@adrh_Id"].Value);
                    }
                }

                using (SqlCommand lrcCommandGetPositions = new SqlCommand("sp_mob_DocumentPositionsList")
                {
                    CommandType = CommandType.StoredProcedure,
                    Connection = vrcConnection
                }
                )
                {
                    SqlParameter lprcDeviceID = new SqlParameter("@de_deviceID", SqlDbType.VarChar) { Direction = ParameterDirection.Input, Value = Convert.ToString(vrpData["deviceID"]) };
                    SqlParameter lprcIP_IO_ID = new SqlParameter("@iol_io_id", SqlDbType.Int) { Direction = ParameterDirection.Input, Value = Convert.ToInt32(vrpData["io_id"]) };

                    lrcCommandGetPositions.Parameters.Add(lprcDeviceID);
                    lrcCommandGetPositions.Parameters.Add(lprcIP_IO_ID);

                    // The reader stays open while further commands run on vrcConnection inside the
                    // loop, which in ADO.NET needs the connection to allow multiple active result
                    // sets.
                    using (SqlDataReader lrcReaderGetPositions = lrcCommandGetPositions.ExecuteReader())
                    {
                        lrcSuPositions = lrcInsERTDocument.Pozycje;
                        // Mode passed to PositionPricesCalculate: -1 for net and -2 for gross when
                        // automatic recalculation is off, otherwise 0. The call returns the mode
                        // to use for the next row.
                        short lvsPriceMode = 0;

                        if (!lrcInsERTDocument.AutoPrzeliczanie)
                        {
                            if (lrcInsERTDocument.LiczonyOdCenNetto)
                                lvsPriceMode = -1;
                            else
                                lvsPriceMode = -2;
                        }

                        while (lrcReaderGetPositions.Read())
                        {
                            bool lvsExists;
                            int lvsProductId = Convert.ToInt32(lrcReaderGetPositions["db_pr_id"]);

                            // Decides per row whether the product can be added as a catalogue item
                            // or must become a one-off service.
                            using (SqlCommand up_mob_ProductExistenceCheck = new SqlCommand("sp_mob_ProductExistenceCheck")
                            {
                                CommandType = CommandType.StoredProcedure,
                                Connection = vrcConnection
                            }
                            )
                            {
                                SqlParameter lprpProductId = new SqlParameter("@pr_id", SqlDbType.Int) { Value = lvsProductId };
                                SqlParameter lprExists = new SqlParameter("@exists", SqlDbType.Int) { Value = -1, Direction = ParameterDirection.Output };

                                up_mob_ProductExistenceCheck.Parameters.Add(lprpProductId);
                                up_mob_ProductExistenceCheck.Parameters.Add(lprExists);

                                up_mob_ProductExistenceCheck.ExecuteNonQuery();
                                
                                // Only an output of exactly 1 counts as existing. Any other value,
                                // including the untouched -1, sends the row to the one-off service
                                // branch.
                                if (Convert.ToInt32(lprExists.Value) == 1)
                                    lvsExists = true;
                                else
                                    lvsExists = false;
                            }

                            if (lvsExists)
                            {
                                // Dodaj returns the position it created, but the collection may
                                // grow by more than one entry.
                                lrcSuPozycja = lrcSuPositions.Dodaj(lvsProductId);

                                // Example: with 3 positions, lvsPositionNumber is 4. If Dodaj
                                // leaves Liczba at 5, the loop scans 5, 4, … downward until a
                                // position with this product id is found. Each non-matching
                                // position read on the way is released.
                                if (lrcSuPositions.Liczba > lvsPositionNumber)
                                {
                                    for(int i = lrcSuPositions.Liczba; i > 0; i--)
                                    {
                                        lrcSuPozycja = lrcSuPositions.Wczytaj(i);

                                        if (lrcSuPozycja.TowarId == lvsProductId)
                                            break;
                                        else
                                            elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(lrcSuPozycja);
                                    }
                                }

                                // Positions whose TowarRodzaj is 4 keep their own VAT id; all
                                // others take db_vat_id from the row.
                                if (Convert.ToInt16(lrcSuPozycja.TowarRodzaj) != 4)
                                {
                                    lrcSuPozycja.VatId = Convert.ToInt32(lrcReaderGetPositions["db_vat_id"]);
                                }

                                lrcSuPozycja.Jm = Convert.ToString(lrcReaderGetPositions["db_measurementunit"]);
                                lrcSuPozycja.IloscJm = Convert.ToDecimal(lrcReaderGetPositions["db_quantity"]);

                                // Prices are set through PositionPricesCalculate, which also
                                // returns the price mode for the next row.
                                lvsPriceMode = PositionPricesCalculate(lrcSuPozycja, lvsPriceMode, lrcReaderGetPositions);

                                lrcSuPozycja.Opis = Convert.ToString(lrcReaderGetPositions["db_note"]);
                            }
                            else
                            {
                                // One-off services take their name, VAT, unit, quantity, net price
                                // before discount and percentage discount straight from the row,
                                // without PositionPricesCalculate.
                                lrcSuPozycja = lrcSuPositions.DodajUslugeJednorazowa();
                                lrcSuPozycja.UslJednNazwa = Convert.ToString(lrcReaderGetPositions["db_desc"]);
                                lrcSuPozycja.VatId = Convert.ToInt32(lrcReaderGetPositions["db_vat_id"]);
                                lrcSuPozycja.Jm = Convert.ToString(lrcReaderGetPositions["db_measurementunit"]);
                                lrcSuPozycja.IloscJm = Convert.ToDecimal(lrcReaderGetPositions["db_quantity"]);
                                lrcSuPozycja.CenaNettoPrzedRabatem = Convert.ToDecimal(lrcReaderGetPositions["db_nettvalue"]);
                                lrcSuPozycja.RabatProcent = Convert.ToDecimal(lrcReaderGetPositions["db_discount"]);
                            }

                            // The expected index is recomputed from the real count rather than
                            // incremented. Example: after a product that added two positions to 4
                            // existing ones, Liczba is 6 and the next expected index is 7.
                            lvsPositionNumber = lrcSuPositions.Liczba + 1;
                            // Each position is released and nulled per row, so the finally block
                            // only sees one left over when the loop is interrupted.
                            elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(lrcSuPozycja);
                            lrcSuPozycja = null;
                        }
                    }
                }

                // The inner try covers recalculation, the amount check and saving, so its catch
                // can still turn a failure caused by missing positions into a returned result.
                try
                {
                    eltaVio.Utilities.Cl_Diagnostics.LogEvent("Sfera liczy", vrcDiagnostics);
                    lrcInsERTDocument.Przelicz();

                    // Exact decimal equality is required. For example, 123.45 against 123.44
                    // throws, and the message includes the document's own amount; the catch below
                    // then inspects missing positions.
                    if (Convert.ToDecimal(lrcInsERTDocument.KwotaDoZaplaty) != Convert.ToDecimal(vrpData["io_valgros"]))
                    {
                        throw new Exception("Wartości dokumentów są różne, proszę skontaktować się z firmą elmeTia w celu diagnozy błędu " + lrcInsERTDocument.KwotaDoZaplaty.ToString());
                    }

                    // The credit due date is set only for a positive io_datepay. Zero or a missing
                    // key leaves the document's default.
                    if (Convert.ToInt64(vrpData["io_datepay"]) > 0)
                    {
                        lrcInsERTDocument.PlatnoscKredytTermin = MobileBase.Utilities.Cl_Converter.ConvertLongToDateTime(Convert.ToInt64(vrpData["io_datepay"]));
                    }

                    // Payments are filled only after the total has been verified. The keys do not
                    // map in numeric order: io_dec5 feeds the second property and io_dec2 to
                    // io_dec4 the last three.
                    lrcInsERTDocument.PlatnoscKartaKwota = Convert.ToDecimal(vrpData["io_dec1"]);
                    lrcInsERTDocument.PlatnoscPrzelewKwota = Convert.ToDecimal(vrpData["io_dec5"]);
                    lrcInsERTDocument.PlatnoscRatyKwota = Convert.ToDecimal(vrpData["io_dec2"]);
                    lrcInsERTDocument.PlatnoscGotowkaKwota = Convert.ToDecimal(vrpData["io_dec3"]);
                    lrcInsERTDocument.PlatnoscKredytKwota = Convert.ToDecimal(vrpData["io_dec4"]);

                    using (SqlCommand up_mob_DeviceUserGet = new SqlCommand("sp_mob_DeviceUserGet")
                    {
                        CommandType = CommandType.StoredProcedure,
                        Connection = vrcConnection
                    }
                    )
                    {
                        up_mob_DeviceUserGet.Parameters.Add(new SqlParameter("@device_id", SqlDbType.VarChar) { Direction = ParameterDirection.Input, Value = Convert.ToString(vrpData["deviceID"]) });
                        // The issuer is the user tied to the device. Convert.ToString turns a null
                        // or DBNull result into an empty string.
                        lrcInsERTDocument.Wystawil = Convert.ToString(up_mob_DeviceUserGet.ExecuteScalar());
                    }
                    eltaVio.Utilities.Cl_Diagnostics.LogEvent("Zapisz symulacja", vrcDiagnostics);
                    // ZapiszSymulacja runs before Zapisz; a failure in either goes to the catch
                    // below, where missing positions are checked.
                    lrcInsERTDocument.ZapiszSymulacja();

                    eltaVio.Utilities.Cl_Diagnostics.LogEvent("Zapisz", vrcDiagnostics);
                    lrcInsERTDocument.Zapisz();
                    eltaVio.Utilities.Cl_Diagnostics.LogEvent("Policzone, zapisane, sprawdzamy numer", vrcDiagnostics);

                    // The full number assigned on the mobile side is checked against the saved
                    // document's Numer. A mismatch deletes the saved document instead of keeping
                    // it.
                    if (DocumentNumberCheck(Convert.ToString(vrpData["io_nrful"]), Convert.ToInt32(lrcInsERTDocument.Numer)))
                    {
                        // Deleting the staged positions and adding the history row commit or roll
                        // back together. Each command must carry the transaction, because
                        // SqlClient rejects commands on a connection with a pending local
                        // transaction unless they are enlisted.
                        using (SqlTransaction lrcTransaction = 
                        vrcConnection.BeginTransaction("inMobilusDocumentFinish"))
                        {
                            try
                            {
                                using (SqlCommand lrcSQLCommand = new SqlCommand("sp_mob_DocumentPositionsDelete")
                                {
                                    CommandType = CommandType.StoredProcedure,
                                    Connection = vrcConnection,
                                    Transaction = lrcTransaction
                                }
                                )
                                {
                                    SqlParameter lrcParamDeviceId = new SqlParameter("@device_id", SqlDbType.VarChar)
                                    { Direction = ParameterDirection.Input, Value = Convert.ToString(vrpData["deviceID"]) };

                                    SqlParameter lrcParamDocumentId = new SqlParameter("@io_id", SqlDbType.Int)
                                    { Direction = ParameterDirection.Input, Value = Convert.ToInt32(vrpData["io_id"]) };

                                    lrcSQLCommand.Parameters.Add(lrcParamDeviceId);
                                    lrcSQLCommand.Parameters.Add(lrcParamDocumentId);

                                    lrcSQLCommand.ExecuteNonQuery();
                                }

                                using (SqlCommand lrcSQLCommand = new SqlCommand("sp_mob_DocumentHistoryAdd")
                                {
                                    CommandType = CommandType.StoredProcedure,
                                    Connection = vrcConnection,
                                    Transaction = lrcTransaction
                                }
                                )
                                {
                                    SqlParameter lrcParamDeviceId = new SqlParameter("@device_id", SqlDbType.VarChar) { Direction = ParameterDirection.Input, Value = Convert.ToString(vrpData["deviceID"]) };
                                    SqlParameter lrcParamDocumentSysId = new SqlParameter("@dok_id", SqlDbType.Int) { Direction = ParameterDirection.Input, Value = Convert.ToInt32(lrcInsERTDocument.Identyfikator) };

                                    SqlParameter lrcParamDocumentId = new SqlParameter("@io_id", SqlDbType.Int) { Direction = ParameterDirection.Input, Value = Convert.ToInt32(vrpData["io_id"]) };
                                    // The document type is always 11 for entries written here. The
                                    // timestamp is passed through as stored in vrpData, without
                                    // conversion.
                                    SqlParameter lrcParamDocumentType = new SqlParameter("@doc_type", SqlDbType.Int) { Value = 11 };
                                    SqlParameter lrcParamDocumentTimestamp = new SqlParameter("@mobtimestamp", SqlDbType.BigInt) { Value = vrpData["io_timestamp"] };

                                    lrcSQLCommand.Parameters.Add(lrcParamDeviceId);
                                    lrcSQLCommand.Parameters.Add(lrcParamDocumentSysId);
                                    lrcSQLCommand.Parameters.Add(lrcParamDocumentId);
                                    lrcSQLCommand.Parameters.Add(lrcParamDocumentType);
                                    lrcSQLCommand.Parameters.Add(lrcParamDocumentTimestamp);

                                    lrcSQLCommand.ExecuteNonQuery();
                                }

                                // The result keys are filled before Zamknij and Commit. If either
                                // of those throws, the catch below rolls back and the caller
                                // receives an exception rather than this table.
                                lrcResult.Add("io_idsys", Convert.ToInt32(lrcInsERTDocument.Identyfikator));
                                lrcResult.Add("io_nrful",lrcInsERTDocument.NumerPelny);
                                lrcResult.Add("io_id", Convert.ToInt32(vrpData["io_id"]));
                                lrcResult.Add("io_status", lrcInsERTDocument.StatusDokumentu);

                                // Zamknij is called before Commit, so a failure while closing the
                                // document still rolls back the position delete and history
                                // insert.
                                lrcInsERTDocument.Zamknij();
                                lrcTransaction.Commit();
                            }
                            catch (Exception vrpEx)
                            {
                                // The document is removed with Usun(false) and its reference
                                // released and nulled. Because the reference is then null, the
                                // enclosing catch rethrows the new exception instead of looking
                                // for missing positions.
                                lrcTransaction.Rollback();
                                lrcInsERTDocument.Usun(false);
                                if (lrcInsERTDocument != null) { elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(lrcInsERTDocument); lrcInsERTDocument = null; }

                                throw new Exception("Wystąpił błąd w transakcji zapisu. Spróbuj ponownie." + Environment.NewLine + vrpEx.Message);
                            }
                        }
                    }
                    else
                    {
                        // The message names both numbers. The document is then removed and nulled,
                        // so the rethrow follows the same path as a failed transaction.
                        string lvsDocumentNumber = "Nie można dodać dokumentu z powodu zaburzenia numeracji.\r\n" +
                            "Numer dokumentu inMobilus: " + Convert.ToString(vrpData["io_nrful"]) + "\r\n" +
                            "Numer dokumentu w systemie: " + Convert.ToString(lrcInsERTDocument.NumerPelny) +
                            "\r\nProszę zgłosić się do firmy w celu poprawy w systemie sprzedaży.";

                        lrcInsERTDocument.Usun(false);
                        if (lrcInsERTDocument != null) { elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(lrcInsERTDocument); lrcInsERTDocument = null; }
                        throw new Exception(lvsDocumentNumber);
                    }
                }
                catch
                {
                    // The reference is non-null only for failures in recalculation, the amount
                    // check, payment setup or saving. Failures after Usun have already nulled it,
                    // so they are rethrown unchanged.
                    if (lrcInsERTDocument != null)
                    {
                        // A non-zero count of missing positions turns the failure into a normal
                        // return; otherwise the original exception is rethrown.
                        lrcSuUndonePositions = lrcInsERTDocument.PozycjeBrakujace;

                        if (lrcSuUndonePositions.Liczba > 0)
                        {
                            // The staged positions for this device and io_id are deleted here
                            // without a transaction.
                            using (SqlCommand up_mob_DocumentPositionsDelete = new SqlCommand("sp_mob_DocumentPositionsDelete")
                            {
                                CommandType = CommandType.StoredProcedure,
                                Connection = vrcConnection
                            }
                            )
                            {
                                up_mob_DocumentPositionsDelete.Parameters.Add(new SqlParameter("@device_id", SqlDbType.VarChar) { Direction = ParameterDirection.Input, Value = Convert.ToString(vrpData["deviceID"]) });
                                up_mob_DocumentPositionsDelete.Parameters.Add(new SqlParameter("@io_id", SqlDbType.Int) { Direction = ParameterDirection.Input, Value = Convert.ToInt32(vrpData["io_id"]) });

                                up_mob_DocumentPositionsDelete.ExecuteNonQuery();
                            }

                            // Clearing leaves only the error shape in the result, and no exception
                            // reaches the caller, so the caller has to check io_error.
                            lrcResult.Clear();

                            lrcResult.Add("io_id", Convert.ToInt32(vrpData["io_id"]));
                            lrcResult.Add("io_error", "incomplete");
                            lrcResult.Add("io_date", Convert.ToInt64(vrpData["io_datereal"]));

                            ArrayList lrcArrayList = new ArrayList();
                            // The missing-positions collection is read with 1-based indexes from 1
                            // to Liczba.
                            for (int lvsIncompleteCount = 1; lvsIncompleteCount <= lrcSuUndonePositions.Liczba; lvsIncompleteCount++)
                            {
                                Hashtable lrcResultItem = new Hashtable();
                                lrcSuUndonePosition = lrcSuUndonePositions[lvsIncompleteCount];
                                // Each field is added only when its text is non-empty, so an item
                                // may lack any of quantity, symbol, name or reservation.
                                if (!String.IsNullOrEmpty(lrcSuUndonePosition.MagazynStan.ToString()))
                                {
                                    lrcResultItem.Add("quantity", lrcSuUndonePosition.MagazynStan.ToString());
                                }
                                if (!String.IsNullOrEmpty(lrcSuUndonePosition.TowarSymbol.ToString()))
                                {
                                    lrcResultItem.Add("symbol", lrcSuUndonePosition.TowarSymbol.ToString());
                                }
                                if (!String.IsNullOrEmpty(lrcSuUndonePosition.TowarNazwa.ToString()))
                                {
                                    lrcResultItem.Add("name", lrcSuUndonePosition.TowarNazwa.ToString());
                                }
                                if (!String.IsNullOrEmpty(lrcSuUndonePosition.MagazynRezerwacja.ToString()))
                                {
                                    lrcResultItem.Add("reservation", lrcSuUndonePosition.MagazynRezerwacja.ToString());
                                }
                                // Each missing-position object is released and nulled right after
                                // use, so the finally block releases at most the last one.
                                elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(lrcSuUndonePosition);
                                lrcSuUndonePosition = null;
                                lrcArrayList.Add(lrcResultItem);
                            }

                            lrcResult.Add("io_incomplete", lrcArrayList);
                            // The document is closed with Zamknij, not removed with Usun, before
                            // the method returns the incomplete result.
                            lrcInsERTDocument.Zamknij();
                        }
                        else
                        {
                            // With no missing positions the document is closed and the original
                            // exception is rethrown unchanged to the outer catch.
                            lrcInsERTDocument.Zamknij();
                            throw;
                        }
                    }
                    else
                        throw;
                }
                eltaVio.Utilities.Cl_Diagnostics.LogEvent("Wychodzimy z dodawania WZ", vrcDiagnostics);
                return lrcResult;
            }
            catch (Exception vrpEx)
            {
                // Every exception reaching this point is logged through Cl_ErrorLog and then
                // thrown on to the caller.
                eltaVio.Utilities.Cl_Diagnostics.LogEvent("Wychodzimy z dodawania WZ catch", vrcDiagnostics);
                eltaVio.Utilities.Cl_ErrorLog.LogError(vrpEx, false);
                throw vrpEx;
            }
            finally
            {
                // Runs on every exit path and releases whatever COM references remain. References
                // already released and nulled above are skipped by the null checks.
                if(lrcInsERTDocument != null) { elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(lrcInsERTDocument); lrcInsERTDocument = null; }
                if (lrcSuDokumentyManager != null) { elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(lrcSuDokumentyManager); lrcSuDokumentyManager = null; }
                if (lrcSuPositions != null) { elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(lrcSuPositions); lrcSuPositions = null; }
                if (lrcSuPozycja != null) { elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(lrcSuPozycja); lrcSuPozycja = null; }
                if (lrcSuUndonePositions != null) { elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(lrcSuUndonePositions); lrcSuUndonePositions = null; }
                if (lrcSuUndonePosition != null) { elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(lrcSuUndonePosition); lrcSuUndonePosition = null; }
            }
        }
    }
}
