/*
 * Turns a mobile warehouse document stored in SQL into an InsERT document, saves it, and reports
 * the outcome. The header comes from vrpData. Each line from sp_mob_DocumentPositionsList is added
 * if its product passes sp_mob_ProductExistenceCheck. The document is then recalculated and saved,
 * and its assigned number is checked against the mobile number io_nrful. On a match, the mobile
 * positions are deleted and a history row is written in one SQL transaction, and the new id, full
 * number and status are returned; on a mismatch, the saved document is deleted and an exception is
 * thrown. If saving fails while the document reports shortages, a shortage list is returned
 * instead of an error; all SQL goes through the class-level connection vrcConnection.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using InsERT;
using MobileBase.Utilities;
using elmeTia.Utilities.Sphere;
using eltaVio.Entity;

namespace eltaVio.Buisness
{
    internal partial class ClM_Document
    {

        /// <summary>
        /// Returns a Hashtable keyed by io_ names. vrpData is read for deviceID, io_id, io_xwa_id,
        /// io_cu_id, io_datereal, io_tl_id, io_nrful and io_timestamp, and optionally
        /// io_systemPrices, io_extension and io_note. Convert.ToInt32 turns a missing key (null)
        /// into 0 rather than throwing.
        /// </summary>
        internal static Hashtable SferaWarehouseMovementAdd(Cl_Sphere vrpSfera, Hashtable vrpData, ClE_DocCategories vrpCategories)
        {
            // These COM references are declared outside the try so the finally block can release
            // whichever of them are still set when the method leaves, by return or by exception.
            SuDokument vlSuDokument = null;
            SuDokumentyManager vlSuDokumentyManager = null;
            SuPozycja vlSuPozycja = null;
            SuPozycje vlSuPozycje = null;
            SuBraki vlSuBraki = null;
            SuBrak vlSuBrak = null;

            Hashtable vlReturnData = new Hashtable();

            // Holds the position count plus one, the row number a newly added line is expected to
            // get; it starts at 1 for an empty document and is refreshed after every reader row.
            int vlSubyjectRow = 1;

            //klient zywy

            bool vlClientLive = true;
            // Defaults to true when io_systemPrices is absent; with the key present only the value
            // 1 keeps it true, so 0 or any other number switches to prices taken from the mobile
            // lines.
            if (vrpData.ContainsKey("io_systemPrices"))
            {
                vlClientLive = Convert.ToInt16(vrpData["io_systemPrices"]) == 1;
            }

            try
            {
                eltaVio.Utilities.Cl_Diagnostics.LogEvent("Start dodawania MM", vrcDiagnostics);

                // MagazynId is set on the shared Subiekt object before DodajMM creates the
                // document, and it stays set on vrpSfera after this method returns.
                vrpSfera.Subiekt.MagazynId = Convert.ToInt32(vrpData["io_xwa_id"]);
                vlSuDokumentyManager = vrpSfera.Subiekt.SuDokumentyManager;
                vlSuDokument = vlSuDokumentyManager.DodajMM();

                // With vlClientLive true the loop below leaves net price and discount unset; with
                // it false both are copied from db_nettvalue and db_discount.
                vlSuDokument.AutoPrzeliczanie = vlClientLive;
                vlSuDokument.MagazynOdbiorczyId = Convert.ToInt32(vrpData["io_cu_id"]);
                // io_datereal is a long converted by Cl_Converter.ConvertLongToDateTime; the same
                // raw long is returned as io_date on the shortage path.
                vlSuDokument.DataWystawienia = Cl_Converter.ConvertLongToDateTime(Convert.ToInt64(vrpData["io_datereal"]));
                vlSuDokument.Uwagi = Convert.ToString(vrpData["io_note"]);
                // The currency is fixed here and does not come from vrpData.
                vlSuDokument.WalutaSymbol = "PLN";
                vlSuDokument.PoziomCenyId = Convert.ToInt32(vrpData["io_tl_id"]);


                // A configured category of 0 means none was set, so GetCategoryId is asked for one
                // on vrcConnection; any other value is used as is.
                if (vrpCategories.MM == 0)
                {
                    vlSuDokument.KategoriaId = GetCategoryId(vrcConnection);
                }
                else
                {
                    vlSuDokument.KategoriaId = vrpCategories.MM;
                }

                // Convert.ToString gives an empty string for a missing key or null, so
                // NumerRozszerzenie is set only when io_extension holds text.
                if (!string.IsNullOrEmpty(Convert.ToString(vrpData["io_extension"])))
                {
                    vlSuDokument.NumerRozszerzenie = Convert.ToString(vrpData["io_extension"]);
                }

                //pozycje

                SqlCommand vlSQLCommand = new SqlCommand("sp_mob_DocumentPositionsList");
                vlSQLCommand.CommandType = CommandType.StoredProcedure;
                vlSQLCommand.Connection = vrcConnection;

                using (vlSQLCommand)
                {
                    SqlParameter vlSQLParameter1 = new SqlParameter("@de_deviceID", SqlDbType.VarChar) { Direction = ParameterDirection.Input, Value = Convert.ToString(vrpData["deviceID"]) };
                    SqlParameter vlSQLParameter2 = new SqlParameter("@iol_io_id", SqlDbType.Int) { Direction = ParameterDirection.Input, Value = Convert.ToInt32(vrpData["io_id"]) };

                    vlSQLCommand.Parameters.Add(vlSQLParameter1);
                    vlSQLCommand.Parameters.Add(vlSQLParameter2);

                    // The reader stays open for the whole loop while the existence check runs
                    // further commands on vrcConnection, which SqlClient allows only when the
                    // connection has multiple active result sets enabled.
                    using (SqlDataReader vlSqlReader = vlSQLCommand.ExecuteReader())
                    {
                        vlSuPozycje = vlSuDokument.Pozycje;

                        while (vlSqlReader.Read())
                        {
                            int vlSubjId;
                            bool vlSubjExists = true;

                            // This product id feeds both the existence check and Dodaj.
                            vlSubjId = Convert.ToInt32(vlSqlReader["db_pr_id"]);

                            //Sprawdzenie czy produkt istnieje

                            SqlCommand vlSQLCommand2 = new SqlCommand("sp_mob_ProductExistenceCheck");
                            vlSQLCommand2.CommandType = CommandType.StoredProcedure;
                            vlSQLCommand2.Connection = vrcConnection;

                            using (vlSQLCommand2)
                            {
                                SqlParameter vlSQLParameter21 = new SqlParameter("@pr_id", SqlDbType.Int) { Value = vlSubjId };
                                // @exists starts at -1 as an output; only 1 counts as existing, so
                                // a null or any other value skips the line silently, with no entry
                                // in the result.
                                SqlParameter vlSQLParameter22 = new SqlParameter("@exists", SqlDbType.Int) { Value = -1, Direction = ParameterDirection.Output };

                                vlSQLCommand2.Parameters.Add(vlSQLParameter21);
                                vlSQLCommand2.Parameters.Add(vlSQLParameter22);
                                vlSQLCommand2.ExecuteNonQuery();

                                if (Convert.ToInt32(vlSQLParameter22.Value) == 1)
                                {
                                    vlSubjExists = true;
                                }
                                else
                                {
                                    vlSubjExists = false;
                                }
                            }

                            //Jeżeli produkt istnieje - dodanie

                            if (vlSubjExists)
                            {

                                // The object returned by Dodaj is used unless Liczba has grown
                                // past vlSubyjectRow, in which case rows are read backwards until
                                // one has TowarId equal to vlSubjId, releasing each non-matching
                                // one. Example: with 2 rows, vlSubyjectRow is 3; if Dodaj leaves
                                // Liczba at 4, row 4 then row 3 are read.
                                vlSuPozycja = vlSuPozycje.Dodaj(vlSubjId);

                                if (vlSuPozycje.Liczba > vlSubyjectRow)
                                {
                                    for (int i = vlSuPozycje.Liczba; i > 0; i--)
                                    {
                                        vlSuPozycja = vlSuPozycje.Wczytaj(i);
                                        if (vlSuPozycja.TowarId == vlSubjId)
                                        {
                                            break;
                                        }
                                        elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(vlSuPozycja);
                                    }
                                }

                                // VatId is taken from db_vat_id for every product kind except
                                // TowarRodzaj 4.
                                if (Convert.ToInt16(vlSuPozycja.TowarRodzaj) != 4)
                                {
                                    vlSuPozycja.VatId = Convert.ToInt32(vlSqlReader["db_vat_id"]);
                                }

                                // Unit, quantity and note always come from the mobile line,
                                // whatever the pricing mode.
                                vlSuPozycja.Jm = Convert.ToString(vlSqlReader["db_measurementunit"]);
                                vlSuPozycja.IloscJm = Convert.ToDecimal(vlSqlReader["db_quantity"]);

                                if (!vlClientLive)
                                {
                                    vlSuPozycja.CenaNettoPrzedRabatem = Convert.ToDecimal(vlSqlReader["db_nettvalue"]);
                                    vlSuPozycja.RabatProcent = Convert.ToDecimal(vlSqlReader["db_discount"]);
                                }
                                vlSuPozycja.Opis = Convert.ToString(vlSqlReader["db_note"]);


                            }
                            // Updated after every reader row, skipped products included, so the
                            // next comparison starts from the real count. Example: once rows 1 to
                            // 3 exist, vlSubyjectRow is 4.
                            vlSubyjectRow = vlSuPozycje.Liczba + 1;
                            // Releasing and nulling here keeps one position reference per row; for
                            // a skipped product vlSuPozycja is already null from the previous
                            // pass.
                            if (vlSuPozycja != null)
                            {
                                elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(vlSuPozycja);
                            }
                            vlSuPozycja = null;
                        };
                    }
                }

                //zapisujemy

                try
                {
                    eltaVio.Utilities.Cl_Diagnostics.LogEvent("Sfera liczy", vrcDiagnostics);
                    // A failure in Przelicz, the issuer lookup or either save goes to the catch
                    // below, where shortages are checked.
                    vlSuDokument.Przelicz();

                    SqlCommand vlSQLCommand1 = new SqlCommand("sp_mob_DeviceUserGet");
                    vlSQLCommand1.CommandType = CommandType.StoredProcedure;
                    vlSQLCommand1.Connection = vrcConnection;

                    using (vlSQLCommand1)
                    {
                        SqlParameter vlSQLParameter1 = new SqlParameter("@device_id", SqlDbType.VarChar) { Direction = ParameterDirection.Input, Value = Convert.ToString(vrpData["deviceID"]) };

                        vlSQLCommand1.Parameters.Add(vlSQLParameter1);

                        // ExecuteScalar returns null when sp_mob_DeviceUserGet yields no rows, and
                        // Convert.ToString turns that into an empty string for Wystawil.
                        vlSuDokument.Wystawil = Convert.ToString(vlSQLCommand1.ExecuteScalar());

                    }


                    eltaVio.Utilities.Cl_Diagnostics.LogEvent("Zapisz symulacja", vrcDiagnostics);
                    // ZapiszSymulacja runs first, so Zapisz is reached only if the simulated save
                    // did not throw.
                    vlSuDokument.ZapiszSymulacja();
                    eltaVio.Utilities.Cl_Diagnostics.LogEvent("Zapisz", vrcDiagnostics);
                    vlSuDokument.Zapisz();


                    eltaVio.Utilities.Cl_Diagnostics.LogEvent("Policzone, zapisane, sprawdzamy numer", vrcDiagnostics);

                    // DocumentNumberCheck compares io_nrful with the number the document received;
                    // only on a match is the mobile document closed off on the SQL side.
                    if (DocumentNumberCheck(Convert.ToString(vrpData["io_nrful"]), Convert.ToInt32(vlSuDokument.Numer)))
                    {
                        // The deletion of mobile positions and the history row share one
                        // transaction, so either both are stored or neither.
                        using (SqlTransaction transaction = vrcConnection.BeginTransaction("inMobilusDocumentFinish"))
                        {
                            try
                            {
                                //mob_pd_position_deleted

                                SqlCommand vlSQLCommand2 = new SqlCommand("sp_mob_DocumentPositionsDelete");
                                vlSQLCommand2.CommandType = CommandType.StoredProcedure;
                                vlSQLCommand2.Connection = vrcConnection;
                                // SqlClient refuses to run a command on a connection with a
                                // pending local transaction unless the command's Transaction is
                                // set to it, which is why both commands here assign it.
                                vlSQLCommand2.Transaction = transaction;

                                using (vlSQLCommand2)
                                {
                                    SqlParameter vlSQLParameter21 = new SqlParameter("@device_id", SqlDbType.VarChar) { Direction = ParameterDirection.Input, Value = Convert.ToString(vrpData["deviceID"]) };
                                    SqlParameter vlSQLParameter22 = new SqlParameter("@io_id", SqlDbType.Int) { Direction = ParameterDirection.Input, Value = Convert.ToInt32(vrpData["io_id"]) };

                                    vlSQLCommand2.Parameters.Add(vlSQLParameter21);
                                    vlSQLCommand2.Parameters.Add(vlSQLParameter22);
                                    vlSQLCommand2.ExecuteNonQuery();
                                }

                                //mob_document_history, mob_sp_closed

                                SqlCommand vlSQLCommand3 = new SqlCommand("sp_mob_DocumentHistoryAdd");
                                vlSQLCommand3.CommandType = CommandType.StoredProcedure;
                                vlSQLCommand3.Connection = vrcConnection;
                                vlSQLCommand3.Transaction = transaction;

                                using (vlSQLCommand3)
                                {
                                    SqlParameter vlSQLParameter31 = new SqlParameter("@device_id", SqlDbType.VarChar) { Direction = ParameterDirection.Input, Value = Convert.ToString(vrpData["deviceID"]) };
                                    SqlParameter vlSQLParameter32 = new SqlParameter("@dok_id", SqlDbType.Int); vlSQLParameter32.Direction = ParameterDirection.Input; vlSQLParameter32.Value = Convert.ToInt32(vlSuDokument.Identyfikator);
                                    SqlParameter vlSQLParameter33 = new SqlParameter("@io_id", SqlDbType.Int) { Direction = ParameterDirection.Input, Value = Convert.ToInt32(vrpData["io_id"]) };
                                    // @doc_type is the constant 9 and @mobtimestamp takes the raw
                                    // io_timestamp value without conversion.
                                    SqlParameter vlSQLParameter34 = new SqlParameter("@doc_type", SqlDbType.Int) { Value = 9 };
                                    SqlParameter vlSQLParameter35 = new SqlParameter("@mobtimestamp", SqlDbType.BigInt) { Value = vrpData["io_timestamp"] };

                                    vlSQLCommand3.Parameters.Add(vlSQLParameter31);
                                    vlSQLCommand3.Parameters.Add(vlSQLParameter32);
                                    vlSQLCommand3.Parameters.Add(vlSQLParameter33);
                                    vlSQLCommand3.Parameters.Add(vlSQLParameter34);
                                    vlSQLCommand3.Parameters.Add(vlSQLParameter35);
                                    vlSQLCommand3.ExecuteNonQuery();
                                }

                                //zwrot danych

                                vlReturnData.Add("io_idsys", Convert.ToInt32(vlSuDokument.Identyfikator));
                                // The result carries the document's id, full number and status
                                // together with the mobile io_id.
                                vlReturnData.Add("io_nrful", vlSuDokument.NumerPelny);
                                vlReturnData.Add("io_id", Convert.ToInt32(vrpData["io_id"]));
                                vlReturnData.Add("io_status", vlSuDokument.StatusDokumentu);

                                //zamknięcie obiektów sfery

                                vlSuDokument.Zamknij();
                                transaction.Commit();

                            }
                            catch (Exception ed)
                            {
                                // The SQL changes are rolled back and the document already saved
                                // by Zapisz is deleted with Usun(false); vlSuDokument is then
                                // nulled so the outer catch rethrows instead of looking for
                                // shortages.
                                transaction.Rollback();
                                vlSuDokument.Usun(false);
                                if (vlSuDokument != null)
                                {
                                    elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(vlSuDokument);
                                    vlSuDokument = null;
                                }
                                throw new Exception("Wystąpił błąd w transakcji zapisu. Spróbuj ponownie." + Environment.NewLine + ed.Message);
                            }
                        }
                    }
                    else
                    {
                        // The message carries both the mobile and the assigned number; after
                        // deletion vlSuDokument is nulled, so the outer catch rethrows this
                        // exception unchanged.
                        string vlMessage = "Nie można dodać dokumentu z powodu zaburzenia numeracji." + "\r\n" + "Numer dokumentu inMobilus: " + Convert.ToString(vrpData["io_nrful"]) + "\r\n" + "Numer dokumentu w systemie: " + Convert.ToString((vlSuDokument.NumerPelny)) + "\r\n" + "Proszę zgłosić się do firmy w celu poprawy w systemie sprzedaży.";
                        vlSuDokument.Usun(false);
                        if (vlSuDokument != null)
                        {
                            elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(vlSuDokument);
                            vlSuDokument = null;
                        }
                        throw new Exception(vlMessage);
                    }
                }
                catch
                {
                    // Reached with a non-null document when Przelicz, the issuer lookup or a save
                    // failed; a document with no shortages is closed and the exception rethrown.
                    if (vlSuDokument != null)
                    {
                        vlSuBraki = vlSuDokument.PozycjeBrakujace;
                        // With shortages present the method does not throw: it deletes the mobile
                        // positions, outside any transaction, and returns an incomplete result
                        // listing them.
                        if (vlSuBraki.Liczba > 0) //czyli braki występują
                        {

                            //Kasowanie pozycji dokumentu

                            SqlCommand vlSQLCommand2 = new SqlCommand("sp_mob_DocumentPositionsDelete");
                            vlSQLCommand2.CommandType = CommandType.StoredProcedure;
                            vlSQLCommand2.Connection = vrcConnection;

                            using (vlSQLCommand2)
                            {
                                SqlParameter vlSQLParameter21 = new SqlParameter("@device_id", SqlDbType.VarChar) { Direction = ParameterDirection.Input, Value = Convert.ToString(vrpData["deviceID"]) };
                                SqlParameter vlSQLParameter22 = new SqlParameter("@io_id", SqlDbType.Int) { Direction = ParameterDirection.Input, Value = Convert.ToInt32(vrpData["io_id"]) };

                                vlSQLCommand2.Parameters.Add(vlSQLParameter21);
                                vlSQLCommand2.Parameters.Add(vlSQLParameter22);
                                vlSQLCommand2.ExecuteNonQuery();

                            }

                            // Drops anything already put in vlReturnData, so the result holds only
                            // io_id, io_error, io_date and io_incomplete.
                            vlReturnData.Clear();

                            vlReturnData.Add("io_id", Convert.ToInt32(vrpData["io_id"]));
                            vlReturnData.Add("io_error", "incomplete");
                            vlReturnData.Add("io_date", Convert.ToInt64(vrpData["io_datereal"]));

                            ArrayList vlIncomplete = new ArrayList();

                            // PozycjeBrakujace is indexed from 1 to Liczba. Each item gets only
                            // those of quantity, symbol, name and reservation whose text is
                            // non-empty, so readers of the result must allow missing keys.
                            for (int i = 1; i <= vlSuBraki.Liczba; i++)
                            {
                                Hashtable vlIncompleteItem = new Hashtable();

                                vlSuBrak = vlSuBraki[i];
                                if (!string.IsNullOrEmpty(vlSuBrak.MagazynStan.ToString()))
                                {
                                    vlIncompleteItem.Add("quantity", vlSuBrak.MagazynStan.ToString());
                                }
                                if (!string.IsNullOrEmpty(vlSuBrak.TowarSymbol.ToString()))
                                {
                                    vlIncompleteItem.Add("symbol", vlSuBrak.TowarSymbol.ToString());
                                }
                                if (!string.IsNullOrEmpty(vlSuBrak.TowarNazwa.ToString()))
                                {
                                    vlIncompleteItem.Add("name", vlSuBrak.TowarNazwa.ToString());
                                }
                                if (!string.IsNullOrEmpty(vlSuBrak.MagazynRezerwacja.ToString()))
                                {
                                    vlIncompleteItem.Add("reservation", vlSuBrak.MagazynRezerwacja.ToString());
                                }

                                // Each shortage is released right after copying and nulled so the
                                // finally block does not release it again.
                                elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(vlSuBrak);
                                vlSuBrak = null;
                                vlIncomplete.Add(vlIncompleteItem);
                            }

                            vlReturnData.Add("io_incomplete", vlIncomplete);

                            vlSuDokument.Zamknij();
                        }
                        else
                        {
                            vlSuDokument.Zamknij();
                            throw;
                        }
                    }
                    else
                    {
                        throw;
                    }
                }
                eltaVio.Utilities.Cl_Diagnostics.LogEvent("Wychodzimy z dodawania MM", vrcDiagnostics);
                return vlReturnData;
            }
            catch (Exception ex)
            {
                // Every exception leaving the method is logged through Cl_Diagnostics and
                // Cl_ErrorLog before being rethrown.
                eltaVio.Utilities.Cl_Diagnostics.LogEvent("Wychodzimy z dodawania MM catch", vrcDiagnostics);
                eltaVio.Utilities.Cl_ErrorLog.LogError(ex, false);
                throw ex;
            }
            finally
            {
                // Each reference is released only if still non-null, which is why the earlier
                // paths null the references they release themselves.
                if (vlSuDokument != null) { elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(vlSuDokument); vlSuDokument = null; }
                if (vlSuDokumentyManager != null) { elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(vlSuDokumentyManager); vlSuDokumentyManager = null; }
                if (vlSuPozycje != null) { elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(vlSuPozycje); vlSuPozycje = null; }
                if (vlSuPozycja != null) { elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(vlSuPozycja); vlSuPozycja = null; }
                if (vlSuBraki != null) { elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(vlSuBraki); vlSuBraki = null; }
                if (vlSuBrak != null) { elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(vlSuBrak); vlSuBrak = null; }
            }
        }
    }
}
