/*
 * Builds an internal warehouse issue document (RW) in the Sfera session from a mobile document
 * stored in the local database, saves it, and records the outcome back in that database. The
 * header comes from the vrpData hashtable and the lines from sp_mob_DocumentPositionsList, and
 * each line is added only when sp_mob_ProductExistenceCheck reports that its product exists. After
 * Sfera recalculates and saves the document, its number is compared with the mobile number. On a
 * match, one SQL transaction deletes the mobile positions and writes a history row, and the new
 * id, full number, mobile id and status are returned. If saving fails while the document still
 * reports missing positions, an "incomplete" result listing them is returned instead, and the
 * finally block releases all Sfera COM objects still held.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using System.Data;
using elmeTia.Utilities.Sphere;
using System.Runtime.InteropServices;
using eltaVio.Utilities;
using InsERT;
using eltaVio.Entity;
using MobileBase.Entity;
using MobileBase.Utilities;
using System.Linq.Expressions;

namespace eltaVio.Buisness
{
    partial class ClM_Document
    {
        #region RW (Rozchód wewnętrzny)

        /// <summary>
        ///  Dodaje dokument typu RW (Rozchód wewnętrzny) do Subiekta
        /// </summary>
        /// <param name="vrpSfera">instancja Sfery</param>
        /// <param name="vrpData">Lista argumentów dokumentu</param>
        /// <returns></returns>
        internal static Hashtable SubiektWarehouseLossAdd(Cl_Sphere vrpSfera, Hashtable vrpData, ClE_DocCategories vrpCategories)
        {

            // Every Sfera COM object is held in a local declared outside the try, so the finally
            // block can release whichever ones were obtained, on success and on failure alike.
            SuDokument document = null;
            SuDokumentyManager documents = null;
            SuPozycja document_position = null;
            SuPozycje document_positions = null;
            SuBraki document_missing_positions = null;
            SuBrak document_missing_position = null;
            // Filled with io_idsys, io_nrful, io_id and io_status on success, or cleared and
            // refilled with io_id, io_error, io_date and io_incomplete when missing positions are
            // reported.
            Hashtable returnValue = new Hashtable();
            // Holds the expected line count plus one and is reset to Liczba + 1 after each row, so
            // a Liczba above it after Dodaj shows that adding one product produced more than one
            // line.
            int documentNumberingPosition = 1; //dolaczac polozenie numeracji dokumentu

            try
            {
                Cl_Diagnostics.LogEvent("Start dodawania RW", vrcDiagnostics);

                // The warehouse id is set on the session before DodajRW creates the document; a
                // key absent from vrpData converts to 0 here.
                vrpSfera.Subiekt.MagazynId = Convert.ToInt32(vrpData["io_xwa_id"]);
                documents = vrpSfera.Subiekt.SuDokumentyManager;

                /* new doc */
                document = documents.DodajRW();
                document.AutoPrzeliczanie = true;

                // io_datereal is a long timestamp turned into a DateTime by Cl_Converter, and the
                // warehouse date is copied from the issue date so the two always match.
                document.DataWystawienia = Cl_Converter.ConvertLongToDateTime(Convert.ToInt64(vrpData["io_datereal"]));
                document.DataMagazynowa = document.DataWystawienia;
                document.Uwagi = Convert.ToString(vrpData["io_note"]);

                // The currency symbol is fixed to PLN whatever vrpData holds.
                document.WalutaSymbol= "PLN";

                // wartość od maszyny
                document.PoziomCenyId = Convert.ToInt32(vrpData["io_tl_id"]);

                // The status comes from a global parameter, not from vrpData: null or a negative
                // value leaves the status untouched, and any other value is cast to
                // SubiektDokumentStatusEnum.
                int? tmpDocStatus = inMobilus.Common.Common.inMobilusCommon.InMobilusParameters.GetParameterValue(x => x.DocumentStatusOnDeliveryNote);
                if (tmpDocStatus != null)
                    if (tmpDocStatus >= 0)
                        document.StatusDokumentu = (SubiektDokumentStatusEnum)tmpDocStatus;

                #region KategoriaDokumentu

                // A value of 0 in vrpCategories.RW means no category is configured, so the id is
                // taken from GetCategoryId with the class's vrcConnection instead.
                if (vrpCategories.RW == 0) document.KategoriaId = GetCategoryId(vrcConnection);
                else document.KategoriaId = vrpCategories.RW;

                #endregion KategoriaDokumentu

                // Convert.ToString gives an empty string for a missing key or a null value, so the
                // recipient is set only when io_cu_idrec holds something.
                if (!String.IsNullOrEmpty(Convert.ToString(vrpData["io_cu_idrec"])))
                {
                    document.OdbiorcaId = Convert.ToInt32(vrpData["io_cu_idrec"]);

                }

                // The same rule applies to the number extension: an empty or absent io_extension
                // leaves NumerRozszerzenie untouched.
                if (!String.IsNullOrEmpty(Convert.ToString(vrpData["io_extension"])))
                {
                    document.NumerRozszerzenie = Convert.ToString(vrpData["io_extension"]);
                }

                #region positions
                // get positions
                using (SqlCommand cmd = new SqlCommand("sp_mob_DocumentPositionsList"))
                {
                    // The lines for this device and mobile io_id are read through vrcConnection,
                    // which must be open and must allow the existence check below to run while
                    // this reader is still open.
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Connection = vrcConnection;

                    SqlParameter SqlPar_Input_DeviceId = new SqlParameter("@de_deviceID", System.Data.SqlDbType.VarChar)
                    {
                        Direction = ParameterDirection.Input,
                        Value = Convert.ToString(vrpData["deviceID"])
                    };

                    SqlParameter SqlPar_Input_io_id = new SqlParameter("@iol_io_id", System.Data.SqlDbType.Int)
                    {
                        Direction = ParameterDirection.Input,
                        Value = Convert.ToInt32(vrpData["io_id"])
                    };

                    cmd.Parameters.Add(SqlPar_Input_DeviceId);
                    cmd.Parameters.Add(SqlPar_Input_io_id);

                    // Each row carries db_pr_id, db_vat_id, db_measurementunit, db_quantity,
                    // db_nettvalue, db_discount and db_note, and rows become lines in the order
                    // the procedure returns them.
                    using (SqlDataReader SqlDataReader_DocumentPositions = cmd.ExecuteReader())
                    {
                        // pozycje Sfery
                        document_positions = document.Pozycje;
                        bool requireProductExist = true;
                        while (SqlDataReader_DocumentPositions.Read())
                        {
                            int productID;
                            // The flag is reset to true for every row so the existence check
                            // always runs; its result then decides whether the row becomes a line.
                            requireProductExist = true;

                            // nowa pozycja Sfery
                            productID = Convert.ToInt32(SqlDataReader_DocumentPositions["db_pr_id"]);

                            #region sprawdzanie czy towar istnieje
                            if (requireProductExist)
                            {
                                using (SqlCommand checkproductExists = new SqlCommand("sp_mob_ProductExistenceCheck"))
                                {
                                    checkproductExists.CommandType = CommandType.StoredProcedure;
                                    checkproductExists.Connection = vrcConnection;

                                    SqlParameter SqlPar_Input_IdProduct = new SqlParameter("@pr_id", System.Data.SqlDbType.Int)
                                    {
                                        Value = productID
                                    };

                                    // @exists is an output parameter seeded with -1, and only a
                                    // returned 1 counts as an existing product, so -1, 0 or any
                                    // other number skips the row.
                                    SqlParameter paramOut = new SqlParameter("@exists", System.Data.SqlDbType.Int)
                                    {
                                        Value = -1,
                                        Direction = ParameterDirection.Output
                                    };

                                    checkproductExists.Parameters.Add(SqlPar_Input_IdProduct);
                                    checkproductExists.Parameters.Add(paramOut);

                                    checkproductExists.ExecuteNonQuery();

                                    if (Convert.ToInt32(paramOut.Value) == 1)
                                    {
                                        requireProductExist = true;
                                    }
                                    else
                                    {
                                        requireProductExist = false;
                                    }
                                }
                            }
                            #endregion sprawdzanie czy towar istnieje
                            // Rows whose product fails the check are skipped without an error and
                            // are not reported back, but the numbering counter still advances from
                            // the current Liczba.
                            if (requireProductExist)
                            {
                                // Dodaj appends a line for the product; if the add produced extra
                                // lines, the returned object is replaced below so the fields set
                                // afterwards land on the right line.
                                document_position = document_positions.Dodaj(productID);
                                #region policzenie pozycji do podglądu
                                // na wszelki wypadek powtarzamy ostatnia pozycje
                                if (document_positions.Liczba > documentNumberingPosition)
                                {
                                    for (int i = document_positions.Liczba; i > 0; i--)
                                    {
                                        document_position = document_positions.Wczytaj(i);
                                        if (document_position.TowarId == productID)
                                            break;
                                        elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(document_position);
                                    }
                                }
                                #endregion policzenie pozycji do podglądu

                                // czy bierzemy vat z pozycji?
                                if (Convert.ToInt16(document_position.TowarRodzaj) != 4)
                                    document_position.VatId = Convert.ToInt32(SqlDataReader_DocumentPositions["db_vat_id"]);


                                // jednostka pozycji
                                document_position.Jm = Convert.ToString(SqlDataReader_DocumentPositions["db_measurementunit"]);

                                // ilość pozycji
                                document_position.IloscJm = Convert.ToDecimal(SqlDataReader_DocumentPositions["db_quantity"]);

                                // Unit, quantity, price, discount and note are copied straight
                                // from the row; the VAT id above is copied only when TowarRodzaj
                                // is not 4, otherwise the line keeps its existing VatId.
                                document_position.CenaNettoPrzedRabatem = Convert.ToDecimal(SqlDataReader_DocumentPositions["db_nettvalue"]);
                                document_position.RabatProcent = Convert.ToDecimal(SqlDataReader_DocumentPositions["db_discount"]);
                                document_position.Opis = Convert.ToString(SqlDataReader_DocumentPositions["db_note"]);

                            }    
                            // The counter is resynced with the real line count after every row,
                            // whether or not a line was added, so the next row's comparison starts
                            // from the true count.
                            documentNumberingPosition = document_positions.Liczba + 1;
                            // The line object is released and nulled for each row, so the finally
                            // block only sees one still held if an exception interrupted a row.
                            elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(document_position);
                            document_position = null;
                        }
                    }
                }
                #endregion positions

                #region zapis
                // Errors in recalculation, the issuer lookup, saving, the number check or the SQL
                // transaction fall into the bare catch below, which chooses between an incomplete
                // result and rethrowing.
                try
                {
                    Cl_Diagnostics.LogEvent("Sfera liczy", vrcDiagnostics);
                    // Przelicz runs before the issuer is set and before either save call.
                    document.Przelicz();

                    // wystawil - id urządzenia
                    using (SqlCommand getUser = new SqlCommand("sp_mob_DeviceUserGet"))
                    {
                        // sp_mob_DeviceUserGet maps the device id to the value stored in Wystawil,
                        // and a null scalar becomes an empty string through Convert.ToString.
                        getUser.CommandType = CommandType.StoredProcedure;
                        getUser.Connection = vrcConnection;

                        SqlParameter SqlPar_Input_DeviceID = new SqlParameter("@device_id", System.Data.SqlDbType.VarChar)
                        {
                            Direction = ParameterDirection.Input,
                            Value = Convert.ToString(vrpData["deviceID"])
                        };

                        getUser.Parameters.Add(SqlPar_Input_DeviceID);
                        document.Wystawil = Convert.ToString(getUser.ExecuteScalar());
                    }

                    // policzenie
                    document.ZapiszSymulacja();
                    // ZapiszSymulacja is called before Zapisz, and the document's Numer is read
                    // for the check only after Zapisz.
                    document.Zapisz();

                    Cl_Diagnostics.LogEvent("Policzone, zapisane, sprawdzamy numer", vrcDiagnostics);

                    // DocumentNumberCheck receives the mobile full number io_nrful and the saved
                    // document's numeric Numer; a false result leads to the saved document being
                    // deleted.
                    if (DocumentNumberCheck(Convert.ToString(vrpData["io_nrful"]),
                        Convert.ToInt32(document.Numer)))
                    {
                        #region zapis w bazie danych
                        // The transaction covers only the two SQL commands, and each is given it
                        // explicitly because SqlClient rejects a command on a connection with a
                        // pending transaction unless its Transaction is set.
                        using (SqlTransaction transaction = vrcConnection.BeginTransaction("dalnoTiaDocumentFinish"))
                        {
                            try
                            {
                                // The mobile positions for this device and io_id are removed, and
                                // that removal stands only if the history row is also committed.
                                using (SqlCommand cmdDocumentPositionsDelete = new SqlCommand("sp_mob_DocumentPositionsDelete"))
                                {
                                    cmdDocumentPositionsDelete.CommandType = CommandType.StoredProcedure;
                                    cmdDocumentPositionsDelete.Connection = vrcConnection;
                                    cmdDocumentPositionsDelete.Transaction = transaction;

                                    SqlParameter SqlPar_Input_DeviceID = new SqlParameter("@device_id", System.Data.SqlDbType.VarChar)
                                    {
                                        Direction = ParameterDirection.Input,
                                        Value = Convert.ToString(vrpData["deviceID"])
                                    };

                                    SqlParameter SqlPar_Input_io_id = new SqlParameter("@io_id", System.Data.SqlDbType.Int)
                                    {
                                        Direction = ParameterDirection.Input,
                                        Value = Convert.ToInt32(vrpData["io_id"])
                                    };

                                    cmdDocumentPositionsDelete.Parameters.Add(SqlPar_Input_DeviceID);
                                    cmdDocumentPositionsDelete.Parameters.Add(SqlPar_Input_io_id);

                                    cmdDocumentPositionsDelete.ExecuteNonQuery();

                                }


                                // The history row links the device, the mobile io_id and the new
                                // Sfera document id, tagged as DocumentType.WarehouseLoss, with
                                // io_timestamp passed through unchanged.
                                using (SqlCommand insertDocumentHistoryAdd = new SqlCommand("sp_mob_DocumentHistoryAdd"))
                                {
                                    insertDocumentHistoryAdd.CommandType = CommandType.StoredProcedure;
                                    insertDocumentHistoryAdd.Connection = vrcConnection;
                                    insertDocumentHistoryAdd.Transaction = transaction;

                                    SqlParameter SqlPar_Input_DeviceId = new SqlParameter("@device_id", System.Data.SqlDbType.VarChar)
                                    {
                                        Direction = ParameterDirection.Input,
                                        Value = Convert.ToString(vrpData["deviceID"])
                                    };

                                    SqlParameter SqlPar_Input_DocumentID = new SqlParameter("@dok_id", System.Data.SqlDbType.Int)
                                    {
                                        Direction = ParameterDirection.Input,
                                        Value = Convert.ToInt32(document.Identyfikator)
                                    };

                                    SqlParameter SqlPar_Input_io_id = new SqlParameter("@io_id", System.Data.SqlDbType.Int)
                                    {
                                        Direction = ParameterDirection.Input,
                                        Value = Convert.ToInt32(vrpData["io_id"])
                                    };

                                    SqlParameter SqlPar_Input_DocumentType = new SqlParameter("@doc_type", System.Data.SqlDbType.Int)
                                    {
                                        Value = (int)DocumentType.WarehouseLoss
                                    };

                                    SqlParameter SqlPar_MobTimeStamp = new SqlParameter("@mobtimestamp", System.Data.SqlDbType.BigInt)
                                    {
                                        Value = vrpData["io_timestamp"]
                                    };

                                    insertDocumentHistoryAdd.Parameters.Add(SqlPar_Input_DeviceId);
                                    insertDocumentHistoryAdd.Parameters.Add(SqlPar_Input_DocumentID);
                                    insertDocumentHistoryAdd.Parameters.Add(SqlPar_Input_io_id);
                                    insertDocumentHistoryAdd.Parameters.Add(SqlPar_Input_DocumentType);
                                    insertDocumentHistoryAdd.Parameters.Add(SqlPar_MobTimeStamp);

                                    insertDocumentHistoryAdd.ExecuteNonQuery();

                                }

                                // Result values are filled before Zamknij and Commit; if either
                                // throws, the catch below rolls back and the method rethrows, so
                                // these values are never returned.
                                returnValue.Add("io_idsys", Convert.ToInt32(document.Identyfikator));
                                returnValue.Add("io_nrful", document.NumerPelny);
                                returnValue.Add("io_id", Convert.ToInt32(vrpData["io_id"]));
                                returnValue.Add("io_status", document.StatusDokumentu);

                                document.Zamknij();

                                // Commit comes last, after the Sfera document is closed, so a
                                // failure in any earlier step still reaches the rollback.
                                transaction.Commit();
                            }
                            catch (Exception ex)
                            {
                                // On failure the SQL changes are undone and Usun(false) deletes
                                // the Sfera document that Zapisz already wrote.
                                transaction.Rollback();
                                document.Usun(false);
                                if (document != null)
                                {
                                    elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(document);
                                    // Setting document to null makes the outer bare catch take its
                                    // rethrow branch instead of building a missing-positions
                                    // result.
                                    document = null;
                                }
                                throw new Exception("Wystąpił błąd w transakcji zapisu. Spróbuj ponownie." + Environment.NewLine + ex.Message);
                            }
                        }
                        #endregion zapis w bazie danych
                    }
                    else
                    {
                        // The message, in Polish, quotes both the mobile number and the system
                        // number so the mismatch can be traced.
                        string errorMessage = "Nie można dodać dokumentu z powodu zaburzenia numeracji." +
                                            "\r\nNumer dokumentu dalnoTia: " + Convert.ToString(vrpData["io_nrful"]) +
                                            "\r\nNumer dokumentu w systemie: " + Convert.ToString(document.NumerPelny) +
                                            "\r\nProszę zgłosić się do firmy w celu poprawy w systemie sprzedaży.";

                        // As on a transaction failure, the saved document is deleted and document
                        // is nulled, so the outer bare catch rethrows this exception.
                        document.Usun(false);
                        if (document != null)
                        {
                            elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(document);
                            document = null;
                        }

                        throw new Exception(errorMessage);

                    }
                }
                catch
                {
                    // jeśli coś poszło nie tak, 
                    // to dokumentu z pozycjami nie zapisujemy, 
                    // pozostałe pozycje zostają w dokumencie aby mobilny wiedział co brakuje
                    if (document != null)
                    {
                        // A live document reaches this point only when the failure came from
                        // Przelicz, the issuer lookup, ZapiszSymulacja, Zapisz,
                        // DocumentNumberCheck itself, or from a Usun call that threw.
                        document_missing_positions = document.PozycjeBrakujace;

                        // With at least one missing position the exception is swallowed and turned
                        // into a result; with none it is rethrown after the document is closed.
                        if (document_missing_positions.Liczba > 0)
                        {
                            // The mobile positions are deleted here without a transaction, using
                            // the same device id and io_id as the success path.
                            using (SqlCommand cmdLocation = new SqlCommand("sp_mob_DocumentPositionsDelete"))
                            {
                                cmdLocation.CommandType = CommandType.StoredProcedure;
                                cmdLocation.Connection = vrcConnection;

                                SqlParameter SqlPar_Input_DeviceID = new SqlParameter("@device_id", System.Data.SqlDbType.VarChar)
                                {
                                    Direction = ParameterDirection.Input,
                                    Value = Convert.ToString(vrpData["deviceID"])
                                };

                                SqlParameter SqlPar_Input_io_id = new SqlParameter("@io_id", System.Data.SqlDbType.Int)
                                {
                                    Direction = ParameterDirection.Input,
                                    Value = Convert.ToInt32(vrpData["io_id"])
                                };

                                cmdLocation.Parameters.Add(SqlPar_Input_DeviceID);
                                cmdLocation.Parameters.Add(SqlPar_Input_io_id);

                                cmdLocation.ExecuteNonQuery();

                            }

                            // Clear drops any earlier keys, so the result carries only io_id,
                            // io_error set to incomplete, io_date as the original long timestamp,
                            // and io_incomplete.
                            returnValue.Clear();

                            returnValue.Add("io_id", Convert.ToInt32(vrpData["io_id"]));
                            returnValue.Add("io_error", "incomplete");
                            returnValue.Add("io_date", Convert.ToInt64(vrpData["io_datereal"]));

                            var returnedItems = new ArrayList();

                            // Missing positions are indexed from 1 to Liczba, and each becomes a
                            // hashtable with quantity from MagazynStan, symbol, name and
                            // reservation from MagazynRezerwacja, all as strings.
                            for (int i = 1; i <= document_missing_positions.Liczba; i++)
                            {
                                Hashtable returnItem = new Hashtable();
                                document_missing_position = document_missing_positions[i];
                                // A key is added only when the value's string form is non-empty,
                                // so any of the four keys may be absent from an item.
                                if (!String.IsNullOrEmpty(document_missing_position.MagazynStan.ToString()))
                                    returnItem.Add("quantity", document_missing_position.MagazynStan.ToString());
                                if (!String.IsNullOrEmpty(document_missing_position.TowarSymbol.ToString()))
                                    returnItem.Add("symbol", document_missing_position.TowarSymbol.ToString());
                                if (!String.IsNullOrEmpty(document_missing_position.TowarNazwa.ToString()))
                                    returnItem.Add("name", document_missing_position.TowarNazwa.ToString());
                                if (!String.IsNullOrEmpty(document_missing_position.MagazynRezerwacja.ToString()))
                                    returnItem.Add("reservation", document_missing_position.MagazynRezerwacja.ToString());
                                // Each missing-position object is released and nulled inside the
                                // loop, so the finally block has at most one left to release.
                                elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(document_missing_position);
                                document_missing_position = null;
                                returnedItems.Add(returnItem); // brak
                            }

                            returnValue.Add("io_incomplete", returnedItems);

                            // The document is closed and the method then returns the incomplete
                            // result normally instead of throwing.
                            document.Zamknij();
                        }
                        else
                        {
                            // musimy przekazać na zewnątrz
                            document.Zamknij();
                            // A bare throw keeps the original exception for the outer catch.
                            throw;
                        }
                    }
                    else
                    {
                        // musimy przekazać na zewnątrz
                        throw;
                    }
                }
                #endregion zapis

                // Reached both after a successful save and after an incomplete result.
                Cl_Diagnostics.LogEvent("Wychodzimy z dodawania PZ", vrcDiagnostics);
                return returnValue;
            }
            catch (Exception ex)
            {
                // Every failure that escapes the save block is logged here and through Cl_ErrorLog
                // before it is thrown to the caller.
                Cl_Diagnostics.LogEvent("Wychodzimy z dodawania RW catch", vrcDiagnostics);
                Cl_ErrorLog.LogError(ex, false);
                throw ex;
            }
            finally
            {
                // Runs on every exit and releases each Sfera object still referenced; objects
                // already released and nulled along the way are skipped by the null checks.
                if (document != null)
                {
                    elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(document);
                    document = null;
                }

                if (documents != null)
                {
                    elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(documents);
                    documents = null;
                }

                if (document_positions != null)
                {
                    elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(document_positions);
                    document_positions = null;
                }

                if (document_position != null)
                {
                    elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(document_position);
                    document_position = null;
                }

                if (document_missing_positions != null)
                {
                    elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(document_missing_positions);
                    document_missing_positions = null;
                }

                if (document_missing_position != null)
                {
                    elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(document_missing_position);
                    document_missing_position = null;
                }
            }
        }
        #endregion RW (Rozchód wewnętrzny)
    }
}
