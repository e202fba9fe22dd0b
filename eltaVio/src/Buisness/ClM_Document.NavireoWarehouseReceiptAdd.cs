/*
 * Builds a warehouse receipt (PZ) from one mobile document record and saves it through the Navireo
 * document API. Header fields come from the vrpData hashtable. The cash register, the positions
 * and the issuing user come from stored procedures on vrcConnection, and each position is added
 * only if its product passes an existence check. After recalculation, a simulated save and a real
 * save, the document number is compared with the mobile one. The staged positions are then deleted
 * and a history row is written in one SQL transaction. If saving fails while the document reports
 * missing positions, an "incomplete" result listing them is returned instead of an exception.
 */
using InsERT;
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using MobileBase.Utilities;

namespace eltaVio.Buisness
{
    /// <summary>
    /// Klasa odpowiadająca za dokumetny
    /// </summary>
    internal partial class ClM_Document
    {
        #region vrlmNavireoDocuments
        /// <summary>
        /// Dodaje PZ
        /// </summary>
        /// <param name="vrpNavireo">obiekt Navireo</param>
        /// <param name="vrpData">dane dotyczące nowo dodawanego dokumentu</param>
        /// <param name="vrpCategories">indeksy kategorii dokumentów</param>
        /// <returns>Hashtable danych wynikowych po zakończonym procesowaniu rekordu</returns>
        internal static Hashtable NavireoWarehouseReceiptAdd(Navireo vrpNavireo, Hashtable vrpData, eltaVio.Entity.ClE_DocCategories vrpCategories)
        {
            // The Su* objects are declared outside the try so the finally block can release
            // whichever of them were created, no matter where processing stopped.
            SuDokument slcDocument = null;
            SuDokumentyManager slcDocumentManager = null;
            SuPozycja slcPosition = null;
            SuPozycje slcPositions = null;
            SuBraki slcMissings = null;
            SuBrak slcMissing = null;

            // On success this holds io_idsys, io_nrful, io_id and io_status. On the
            // missing-positions path it is cleared and refilled with io_id, io_error, io_date and
            // io_incomplete.
            Hashtable rlvResult = new Hashtable();

            // Holds the position count before the next row is added, plus one. It is compared
            // after each Dodaj to detect whether one row produced more than one position.
            int positionEnumerationIndex = 1;

            try
            {
                Utilities.Cl_Diagnostics.LogEvent("Start dodawania PZ", vrcDiagnostics);                

                // The warehouse id is set on the Navireo object before DodajPZ creates the
                // document.
                vrpNavireo.MagazynId = Convert.ToInt32(vrpData["io_xwa_id"]);
                slcDocumentManager = vrpNavireo.SuDokumentyManager;
                slcDocument = slcDocumentManager.DodajPZ();
                slcDocument.AutoPrzeliczanie = true;

                slcDocument.KontrahentId = Convert.ToInt32(vrpData["io_cu_id"]);                
                // io_datereal arrives as a long and is converted by Cl_Converter. The same value
                // is used as the warehouse date on the next line and is returned as io_date on the
                // incomplete path.
                slcDocument.DataWystawienia = Cl_Converter.ConvertLongToDateTime(Convert.ToInt64(vrpData["io_datereal"]));
                slcDocument.DataMagazynowa = slcDocument.DataWystawienia;
                slcDocument.Uwagi = Convert.ToString(vrpData["io_note"]);
                slcDocument.WalutaSymbol = "PLN";
                slcDocument.PoziomCenyId = Convert.ToInt32(vrpData["io_tl_id"]);

                // A null or negative parameter leaves the document status at whatever DodajPZ set.
                // For example, -1 is ignored, while 2 is cast to SubiektDokumentStatusEnum and
                // assigned.
                Nullable<Int32> rlmParameterDocumentStatusOnWarehouseReceipt = inMobilus.Common.Common.inMobilusCommon.InMobilusParameters.GetParameterValue<int?>(x => x.DocumentStatusOnWarehouseReceipt);

                if (rlmParameterDocumentStatusOnWarehouseReceipt != null)
                {
                    if (rlmParameterDocumentStatusOnWarehouseReceipt >= 0)
                    {
                        slcDocument.StatusDokumentu = ((SubiektDokumentStatusEnum)rlmParameterDocumentStatusOnWarehouseReceipt);
                    }
                }

                // A category index of 0 means none was configured, so the id is looked up through
                // GetCategoryId on the same connection.
                if (vrpCategories.PZ == 0)
                {
                    slcDocument.KategoriaId = GetCategoryId(vrcConnection);
                }
                else
                {
                    slcDocument.KategoriaId = vrpCategories.PZ;
                }

                // A missing key gives null, and Convert.ToString(null) gives an empty string.
                // Absent or empty receiver and extension values therefore leave those document
                // fields untouched.
                if (!String.IsNullOrEmpty(Convert.ToString(vrpData["io_cu_idrec"])))
                {
                    slcDocument.OdbiorcaId = Convert.ToInt32(vrpData["io_cu_idrec"]);
                }
                if (!String.IsNullOrEmpty(Convert.ToString(vrpData["io_extension"])))
                {
                    slcDocument.NumerRozszerzenie = Convert.ToString(vrpData["io_extension"]);
                }

                //Kasa
                Int32 rlvCSId = Convert.ToInt32(vrpData["io_cs_id"]);

                // A cash register id of 0 triggers a lookup by device ID. If the procedure returns
                // no row, ExecuteScalar gives null, Convert.ToInt32(null) is 0, and the check
                // below leaves KasaId unset. A DBNull result also keeps the id at 0.
                if (rlvCSId == 0)
                {
                    SqlCommand rlcCommandCheckCS = new SqlCommand("sp_mob_UserCashRegisterIdGet");

                    rlcCommandCheckCS.CommandType = CommandType.StoredProcedure;
                    rlcCommandCheckCS.Connection = vrcConnection;

                    using (SqlCommand rlrCommandCS = rlcCommandCheckCS)
                    {
                        SqlParameter rlcCSParamDeviceId = new SqlParameter("@deviceid", SqlDbType.VarChar) { Direction = ParameterDirection.Input, Value = Convert.ToString(vrpData["deviceID"]) };

                        rlrCommandCS.Parameters.Add(rlcCSParamDeviceId);


                        Object rlvResultCheckCS = rlrCommandCS.ExecuteScalar();

                        if (rlvResultCheckCS != DBNull.Value) 
                        {
                            rlvCSId = Convert.ToInt32(rlvResultCheckCS);
                        }
                    }

                }

                // Only a positive id is assigned, so both a zero and a failed lookup leave KasaId
                // at its default.
                if (rlvCSId > 0)
                {
                    slcDocument.KasaId = rlvCSId;
                }
                

                //Pozycje
                SqlCommand rlcCommandGetPositions = new SqlCommand("sp_mob_DocumentPositionsList");

                rlcCommandGetPositions.CommandType = CommandType.StoredProcedure;
                rlcCommandGetPositions.Connection = vrcConnection;

                using (SqlCommand rlrCommandGetPositions = rlcCommandGetPositions)
                {
                    // The staged positions are selected by device ID and the mobile document id
                    // io_id. The same pair is used later to delete them.
                    SqlParameter rlcParamDeviceId = new SqlParameter("@de_deviceID", SqlDbType.VarChar) { Direction = ParameterDirection.Input, Value = Convert.ToString(vrpData["deviceID"]) };
                    SqlParameter rlcParamIolIoId = new SqlParameter("@iol_io_id", SqlDbType.Int) { Direction = ParameterDirection.Input, Value = Convert.ToInt32(vrpData["io_id"]) };

                    rlrCommandGetPositions.Parameters.Add(rlcParamDeviceId);
                    rlrCommandGetPositions.Parameters.Add(rlcParamIolIoId);

                    using (SqlDataReader rlcReaderPosition = rlrCommandGetPositions.ExecuteReader())
                    {
                        // slcPositions is kept in the outer variable so the finally block releases
                        // it.
                        slcPositions = slcDocument.Pozycje;

                        while (rlcReaderPosition.Read())
                        {
                            Int32 rlvProductId;
                            Boolean rlvIsDocumentTrue = true;

                            // Each reader row is one mobile line. Its product is checked with
                            // sp_mob_ProductExistenceCheck before anything is added to the
                            // document.
                            rlvProductId = Convert.ToInt32(rlcReaderPosition["db_pr_id"]);

                            SqlCommand rlcCommandSearch = new SqlCommand("sp_mob_ProductExistenceCheck");

                            rlcCommandSearch.CommandType = CommandType.StoredProcedure;
                            rlcCommandSearch.Connection = vrcConnection;

                            using (SqlCommand rlrCommandSearch = rlcCommandSearch)
                            {
                                SqlParameter rlcParamProductId = new SqlParameter("@pr_id", SqlDbType.Int) { Value = rlvProductId };
                                // The output parameter starts at -1. Only a returned value of
                                // exactly 1 marks the product as existing; any other value causes
                                // the row to be skipped silently.
                                SqlParameter rlcParamIExists = new SqlParameter("@exists", SqlDbType.Int) { Value = -1, Direction = ParameterDirection.Output };

                                rlrCommandSearch.Parameters.Add(rlcParamProductId);
                                rlrCommandSearch.Parameters.Add(rlcParamIExists);

                                rlrCommandSearch.ExecuteNonQuery();

                                if (Convert.ToInt32(rlcParamIExists.Value) == 1)
                                {
                                    rlvIsDocumentTrue = true;
                                }
                                else
                                {
                                    rlvIsDocumentTrue = false;
                                }
                            }


                            if (rlvIsDocumentTrue)
                            {
                                // Dodaj returns the new position. The check below replaces it when
                                // the add created more than one position.
                                slcPosition = slcPositions.Dodaj(rlvProductId);

                                // Example: with 3 positions already present,
                                // positionEnumerationIndex is 4. A normal add makes Liczba 4, so
                                // the returned position is used. If the add made Liczba 5, the
                                // list is scanned from index 5 downward, and the first position
                                // whose TowarId matches the product is the one filled in.
                                if (slcPositions.Liczba > positionEnumerationIndex)
                                {
                                    //SuPozycje Wczytaj dla wskaznikow rezerwacji jakoscowe z roznymi czasami waznosci

                                    for (int i = slcPositions.Liczba; i > 0; i--)
                                    {
                                        slcPosition = slcPositions.Wczytaj(i);
                                        if (slcPosition.TowarId == rlvProductId)
                                        {
                                            break;
                                        }
                                        // Each position read during the scan that does not match
                                        // is released before the next Wczytaj.
                                        elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(slcPosition);
                                    }
                                }

                                // VatId is assigned only when TowarRodzaj, converted to Int16, is
                                // not 4. Unit, quantity, net price, discount and note are set for
                                // every added position.
                                if (Convert.ToInt16(slcPosition.TowarRodzaj) != 4) 
                                {
                                    slcPosition.VatId = Convert.ToInt32(rlcReaderPosition["db_vat_id"]);
                                }
                                slcPosition.Jm = Convert.ToString(rlcReaderPosition["db_measurementunit"]);
                                slcPosition.IloscJm = Convert.ToDecimal(rlcReaderPosition["db_quantity"]);
                                slcPosition.CenaNettoPrzedRabatem = Convert.ToDecimal(rlcReaderPosition["db_nettvalue"]);
                                slcPosition.RabatProcent = Convert.ToDecimal(rlcReaderPosition["db_discount"]);
                                slcPosition.Opis = Convert.ToString(rlcReaderPosition["db_note"]);

                            }

                            // This is updated after every row, including skipped ones, so the next
                            // comparison starts from the current count. For example, Liczba 4
                            // gives 5.
                            positionEnumerationIndex = slcPositions.Liczba + 1;

                            // The position is released and nulled at the end of each row. A
                            // skipped product leaves it null, so nothing is released for that row.
                            if (slcPosition != null)
                            {
                                elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(slcPosition);
                            }
                            slcPosition = null;

                        }
                    }



                }

                // Any exception in this block, including the two thrown deliberately below, lands
                // in the catch that follows. That catch decides from PozycjeBrakujace whether to
                // return an incomplete result or rethrow.
                try {

                    Utilities.Cl_Diagnostics.LogEvent("Sfera liczy", vrcDiagnostics);

                    // Recalculation runs before the issuing user is set and before either save.
                    slcDocument.Przelicz();
                    SqlCommand rlcCommandWystawil = new SqlCommand("sp_mob_DeviceUserGet");

                    rlcCommandWystawil.CommandType = CommandType.StoredProcedure;
                    rlcCommandWystawil.Connection = vrcConnection;

                    using (SqlCommand rlrCommandWystawil = rlcCommandWystawil)
                    {
                        SqlParameter rlcParamDeviceId = new SqlParameter("@device_id", SqlDbType.VarChar) { Direction = ParameterDirection.Input, Value = Convert.ToString(vrpData["deviceID"]) };

                        rlrCommandWystawil.Parameters.Add(rlcParamDeviceId);

                        // The issuing user comes from the device's user lookup. A null scalar
                        // becomes an empty string through Convert.ToString.
                        slcDocument.Wystawil = Convert.ToString(rlrCommandWystawil.ExecuteScalar());                        

                    }

                    // The simulated save runs first, and the real save runs only if it does not
                    // throw. A failure in either one reaches the catch while slcDocument is still
                    // set.
                    slcDocument.ZapiszSymulacja();
                    slcDocument.Zapisz();

                    Utilities.Cl_Diagnostics.LogEvent("Policzone, zapisane, sprawdzamy numer", vrcDiagnostics);
                    
                    // The mobile full number io_nrful is compared with the saved document's Numer.
                    // A mismatch deletes the saved document and raises an error that includes both
                    // numbers.
                    if (DocumentNumberCheck(Convert.ToString(vrpData["io_nrful"]), Convert.ToInt32(slcDocument.Numer)))
                    {
                        // Deleting the staged positions and adding the history row share this
                        // transaction, so either both persist or, on failure, neither does.
                        using (SqlTransaction rlpTransaction = vrcConnection.BeginTransaction("inMobilusDocumentFinish"))
                        {

                            try
                            {

                                // The staged mobile positions for this device and io_id are
                                // removed once the document has been saved with a matching number.
                                SqlCommand rlcCommandDeletePositions = new SqlCommand("sp_mob_DocumentPositionsDelete");

                                rlcCommandDeletePositions.CommandType = CommandType.StoredProcedure;
                                rlcCommandDeletePositions.Connection = vrcConnection;
                                rlcCommandDeletePositions.Transaction = rlpTransaction;

                                using (SqlCommand rlrCommandDeletePositions = rlcCommandDeletePositions)
                                {
                                    SqlParameter rlcParamDeviceId = new SqlParameter("@device_id", SqlDbType.VarChar) { Direction = ParameterDirection.Input, Value = Convert.ToString(vrpData["deviceID"]) };
                                    SqlParameter rlcParamIoIdForDelete = new SqlParameter("@io_id", SqlDbType.Int) { Direction = ParameterDirection.Input, Value = Convert.ToInt32(vrpData["io_id"]) };

                                    rlrCommandDeletePositions.Parameters.Add(rlcParamDeviceId);
                                    rlrCommandDeletePositions.Parameters.Add(rlcParamIoIdForDelete);

                                    rlrCommandDeletePositions.ExecuteNonQuery();

                                }

                                    SqlCommand rlcCommandDocumentHistory = new SqlCommand("sp_mob_DocumentHistoryAdd");

                                    rlcCommandDocumentHistory.CommandType = CommandType.StoredProcedure;
                                    rlcCommandDocumentHistory.Connection = vrcConnection;
                                    rlcCommandDocumentHistory.Transaction = rlpTransaction;

                                    using (SqlCommand rlrCommandDocumentHistory = rlcCommandDocumentHistory)
                                    {
                                        SqlParameter rlcParamDeviceId2 = new SqlParameter("@device_id", SqlDbType.VarChar) { Direction = ParameterDirection.Input, Value = Convert.ToString(vrpData["deviceID"]) };
                                        SqlParameter rlcParamDokId = new SqlParameter("@dok_id", SqlDbType.Int) { Direction = ParameterDirection.Input, Value = Convert.ToInt32(slcDocument.Identyfikator) };
                                        SqlParameter rlcParamIoId2 = new SqlParameter("@io_id", SqlDbType.Int) { Direction = ParameterDirection.Input, Value = Convert.ToInt32(vrpData["io_id"]) };
                                        // The history row records the device, the saved document
                                        // id, the mobile id, a doc_type of 10 and the mobile
                                        // timestamp.
                                        SqlParameter rlcParamDocType = new SqlParameter("@doc_type", SqlDbType.Int) { Value = 10 };
                                        SqlParameter rlcParamMobtimestamp;
                                        // io_timestamp is passed as stored in the hashtable,
                                        // without conversion.
                                        rlcParamMobtimestamp =  new SqlParameter("@mobtimestamp", SqlDbType.BigInt) { Value = vrpData["io_timestamp"] };

                                        rlrCommandDocumentHistory.Parameters.Add(rlcParamDeviceId2);
                                        rlrCommandDocumentHistory.Parameters.Add(rlcParamDokId);
                                        rlrCommandDocumentHistory.Parameters.Add(rlcParamIoId2);
                                        rlrCommandDocumentHistory.Parameters.Add(rlcParamDocType);
                                        rlrCommandDocumentHistory.Parameters.Add(rlcParamMobtimestamp);

                                        rlrCommandDocumentHistory.ExecuteNonQuery();

                                    }

                                // The result is filled before Zamknij and Commit. If either of
                                // those throws, the catch rolls back and the caller gets an
                                // exception instead of this hashtable.
                                rlvResult.Add("io_idsys", Convert.ToInt32(slcDocument.Identyfikator));
                                rlvResult.Add("io_nrful", slcDocument.NumerPelny);
                                rlvResult.Add("io_id", Convert.ToInt32(vrpData["io_id"]));
                                rlvResult.Add("io_status", slcDocument.StatusDokumentu);
                                
                                slcDocument.Zamknij();

                                rlpTransaction.Commit();

                            }
                            catch (Exception ex)
                            {
                                // After the rollback, the already saved document is deleted so
                                // that no receipt remains without its history row.
                                rlpTransaction.Rollback();

                                //Usuwamy dokument
                                slcDocument.Usun(false);
                                elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(slcDocument);
                                slcDocument = null;

                                // The original message is appended to the retry text. The inner
                                // exception object itself is not attached.
                                throw new Exception("Wystąpił błąd w transakcji zapisu. Spróbuj ponownie." + Environment.NewLine + ex.Message);
                            }
                                                                
                        }

                    }
                    else
                    {
                        // Both numbers are placed in the message so the mismatch can be reported.
                        String rlmErrorMessageStart = "Nie można dodać dokumentu z powodu zaburzenia numeracji.\r\nNumer dokumentu inMobilus: " + Convert.ToString(vrpData["io_nrful"]) + "\r\nNumer dokumentu w systemie: ";

                        String rlmError = rlmErrorMessageStart + Convert.ToString(slcDocument.NumerPelny) + "\r\nProszę zgłosić się do firmy w celu poprawy w systemie sprzedaży.";

                        // Deleting the document and nulling the reference makes the catch below
                        // rethrow this error rather than treat it as missing stock.
                        slcDocument.Usun(false);
                        elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(slcDocument);
                        slcDocument = null;

                        throw new Exception(rlmError);
                    }

                }
                catch 
                {
                    // A null slcDocument means the failure happened after the document was
                    // deleted, so the exception is rethrown unchanged.
                    if (slcDocument != null)
                    {
                        slcMissings = slcDocument.PozycjeBrakujace;

                        // Only when the document reports missing positions is the failure turned
                        // into a normal return value. With no missing positions, the document is
                        // closed and the exception is rethrown.
                        if (slcMissings.Liczba > 0)
                        {
                            //Usuwamy sobie tymczasowe pozycje, dokumenty uspójnione z Subiektem przechodzą dalej ścierzką uspójnienia
                            SqlCommand rlcCommandDeletePositions = new SqlCommand("sp_mob_DocumentPositionsDelete");

                            rlcCommandDeletePositions.CommandType = CommandType.StoredProcedure;
                            // This deletion runs outside any transaction, because the earlier
                            // transaction is never reached on this path.
                            rlcCommandDeletePositions.Connection = vrcConnection;

                            using (SqlCommand rlrCommandDeletePositions = rlcCommandDeletePositions)
                            {
                                SqlParameter rlcParamDeviceId = new SqlParameter("@device_id", SqlDbType.VarChar) { Direction = ParameterDirection.Input, Value = Convert.ToString(vrpData["deviceID"]) };
                                SqlParameter rlcParamIoIdForDelete = new SqlParameter("@io_id", SqlDbType.Int) { Direction = ParameterDirection.Input, Value = Convert.ToInt32(vrpData["io_id"]) };

                                rlrCommandDeletePositions.Parameters.Add(rlcParamDeviceId);
                                rlrCommandDeletePositions.Parameters.Add(rlcParamIoIdForDelete);

                                rlrCommandDeletePositions.ExecuteNonQuery();

                            }

                            // Clearing first guarantees that the Add calls below cannot hit a
                            // duplicate key, whatever was added before the failure.
                            rlvResult.Clear();
                            rlvResult.Add("io_id", Convert.ToInt32(vrpData["io_id"]));
                            rlvResult.Add("io_error", "incomplete");
                            rlvResult.Add("io_date", Convert.ToInt64(vrpData["io_datereal"]));

                            // Each entry is a hashtable with up to four keys: quantity, symbol,
                            // name and reservation. A key is included only when its source value
                            // is non-null and prints as a non-empty string.
                            ArrayList rlcReservations = new ArrayList();

                            // PozycjeBrakujace is indexed from 1 to Liczba inclusive.
                            for (int i = 1; i <= slcMissings.Liczba; i++) 
                            {
                                Hashtable rlvReservationRecord = new Hashtable();

                                slcMissing = slcMissings[i];

                                if (!((slcMissing.MagazynStan == null) || (String.IsNullOrEmpty(slcMissing.MagazynStan.ToString()))))
                                {
                                    rlvReservationRecord.Add("quantity", slcMissing.MagazynStan.ToString());
                                }

                                if (!((slcMissing.TowarSymbol == null) || (String.IsNullOrEmpty(slcMissing.TowarSymbol.ToString()))))
                                {
                                    rlvReservationRecord.Add("symbol", slcMissing.TowarSymbol.ToString());
                                }

                                if (!((slcMissing.TowarNazwa == null) || (String.IsNullOrEmpty(slcMissing.TowarNazwa.ToString()))))
                                {
                                    rlvReservationRecord.Add("name", slcMissing.TowarNazwa.ToString());
                                }

                                if (!((slcMissing.MagazynRezerwacja == null) || (String.IsNullOrEmpty(slcMissing.MagazynRezerwacja.ToString()))))
                                {
                                    rlvReservationRecord.Add("reservation", slcMissing.MagazynRezerwacja.ToString());
                                }

                                // Each missing entry is released inside the loop. Nulling it keeps
                                // the finally block from releasing the last one again.
                                elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(slcMissing);
                                slcMissing = null;

                                rlcReservations.Add(rlvReservationRecord);
                            }


                            // The list goes under io_incomplete next to io_error set to
                            // "incomplete". The method then continues to the normal return.
                            rlvResult.Add("io_incomplete", rlcReservations);

                            // The document is closed but not deleted on this path, and its
                            // reference stays set so the finally block releases it.
                            slcDocument.Zamknij();
                        }
                        else
                        {
                            // The document is closed before the bare throw, which preserves the
                            // original exception for the outer catch.
                            slcDocument.Zamknij();
                            throw;
                        }
                    }
                    else
                    {
                        throw;
                    }
                }

                // This is reached both on a successful save and on an incomplete result with
                // missing positions.
                Utilities.Cl_Diagnostics.LogEvent("Wychodzimy z dodawania PZ", vrcDiagnostics);
                
                return rlvResult;
            }
            catch (Exception rlmException)
            {
                // Every failure is logged as an event and through Cl_ErrorLog before being
                // rethrown to the caller.
                Utilities.Cl_Diagnostics.LogEvent("Wychodzimy z dodawania PZ catch", vrcDiagnostics);

                Utilities.Cl_ErrorLog.LogError(rlmException, false);
                throw rlmException;
            }
            finally
            {
                // Each Su* object still referenced is released here, on success and failure alike.
                // Paths that released an object themselves set it to null first, so nothing is
                // released twice.
                if (slcDocument != null)
                {
                    elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(slcDocument);
                    slcDocument = null;
                }
                if (slcDocumentManager != null)
                {
                    elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(slcDocumentManager);
                    slcDocumentManager = null;
                }
                if (slcPositions != null)
                {
                    elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(slcPositions);
                    slcPositions = null;
                }
                if (slcPosition != null)
                {
                    elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(slcPosition);
                    slcPosition = null;
                }
                if (slcMissings != null)
                {
                    elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(slcMissings);
                    slcMissings = null;
                }
                if (slcMissing != null)
                {
                    elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(slcMissing);
                    slcMissing = null;
                }
            }
        }
        #endregion
                
    }
}
