/*
 * Builds an MM document through the InsERT COM objects from a record staged by a mobile device.
 * Header fields come from a Hashtable and positions from a stored-procedure result set; the
 * document is then computed, saved and its number checked against the device's number. On a match,
 * the staged positions are deleted and a history row is written in one SQL transaction, and the
 * new document's id, full number and status are returned. If saving fails while the document
 * reports missing stock, a shortage map is returned instead of an exception. The method uses the
 * class-level vrcConnection, which it never opens, and vrcDiagnostics; the finally block releases
 * the COM objects still held.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using InsERT;
using MobileBase.Utilities;

namespace eltaVio.Buisness
{
    internal partial class ClM_Document
    {
        /// <summary>
        /// Returns either the success map (io_idsys, io_nrful, io_id, io_status) or the shortage
        /// map (io_id, io_error "incomplete", io_date, io_incomplete); any other failure is logged
        /// and rethrown. A key missing from vrpData reads as null, which Convert turns into 0 or an
        /// empty string rather than an error.
        /// </summary>
        internal static Hashtable NavireoWarehouseMovementAdd(Navireo vrpNavireo, Hashtable vrpData, eltaVio.Entity.ClE_DocCategories vrpCategories)
        {
            InsERT.SuDokument _sfDocument = null;
            SuDokumentyManager _sfDocumentsManager = null;
            SuPozycja _sfDocumentPos = null;
            SuPozycje _sfDocumentPosList = null;
            SuBraki _sfDocumentMissingList = null;
            SuBrak _sfDocumentMissing = null;
            Hashtable _lvrDocumentData = new Hashtable();
            // Expected 1-based index of the next position; after every source row it is reset to
            // Liczba + 1, so a Dodaj call that grows the list by more than one entry can be
            // detected.
            int _lviListPos = 1;
            // System prices stay on when the key is absent; when present, only the value 1 keeps
            // them on, so 0 or 2 both switch to prices taken from the rows.
            bool _lvbSystemPrices = true;
            if (vrpData.ContainsKey("io_systemPrices"))
                _lvbSystemPrices = ((Convert.ToInt16(vrpData["io_systemPrices"]) == 1) ? true : false);

            try
            {
                Utilities.Cl_Diagnostics.LogEvent("Start dodawania MM", vrcDiagnostics);
                //Wczytujemy magazyn o zadanym ID
                vrpNavireo.MagazynId = Convert.ToInt32(vrpData["io_xwa_id"]);
                _sfDocumentsManager = vrpNavireo.SuDokumentyManager;
                
                //Dodajemy nowy dokument MM
                _sfDocument = _sfDocumentsManager.DodajMM();

                //Automatyczne przeliczanie dokumentu zależne od cen systemowych
                _sfDocument.AutoPrzeliczanie = _lvbSystemPrices;

                //Magazyn docelowy
                _sfDocument.MagazynOdbiorczyId = Convert.ToInt32(vrpData["io_cu_id"]);

                //Data wystawienia dokumentu
                _sfDocument.DataWystawienia = Cl_Converter.ConvertLongToDateTime(Convert.ToInt64(vrpData["io_datereal"]));
                
                //Uwagi do dokumentu
                _sfDocument.Uwagi = Convert.ToString(vrpData["io_note"]);

                //Kod waluty dokumentu
                _sfDocument.WalutaSymbol = "PLN";

                //Poziom cen, na którym dodajemy dokument
                _sfDocument.PoziomCenyId = Convert.ToInt32(vrpData["io_tl_id"]);

                Utilities.Cl_Diagnostics.LogEvent("Nagłówek dodany", vrcDiagnostics);
                //Kategoria wprowadzanego dokumentu
                if (vrpCategories.MM == 0)
                    _sfDocument.KategoriaId = GetCategoryId(vrcConnection);
                else
                    _sfDocument.KategoriaId = vrpCategories.MM;
                
                //Status dokumentu
                int? _lviDocumentStatus = inMobilus.Common.Common.inMobilusCommon.InMobilusParameters.GetParameterValue<int?>(x => x.DocumentStatusOnWarehouseMovement);
                // A missing parameter leaves the new document's status as it is, and negative
                // values are ignored too, so only values of 0 and above are cast to
                // SubiektDokumentStatusEnum.
                if (_lviDocumentStatus != null)
                {
                    if(_lviDocumentStatus >= 0)
                    _sfDocument.StatusDokumentu = (SubiektDokumentStatusEnum)_lviDocumentStatus.Value;
                }

                //Rozszerzenie numeru dokumentu
                if (!String.IsNullOrEmpty(Convert.ToString(vrpData["io_extension"])))
                    _sfDocument.NumerRozszerzenie = Convert.ToString(vrpData["io_extension"]);
                
                Utilities.Cl_Diagnostics.LogEvent("Przed listą pozycji", vrcDiagnostics);

                // SELECT pozycji
                SqlCommand _lcmdDocumentPositionsList = new SqlCommand("sp_mob_DocumentPositionsList");
                _lcmdDocumentPositionsList.CommandType = CommandType.StoredProcedure;
                _lcmdDocumentPositionsList.Connection = vrcConnection;

                using (SqlCommand _lcmd = _lcmdDocumentPositionsList)
                {

                    // Rows are selected by the device id string and the staged document's io_id.
                    SqlParameter _lspWarehouseID = new SqlParameter("@de_deviceID", System.Data.SqlDbType.VarChar) { Direction = System.Data.ParameterDirection.Input, Value = Convert.ToString(vrpData["deviceID"]) };
                    SqlParameter _lspDocumentID = new SqlParameter("@iol_io_id", System.Data.SqlDbType.Int) { Direction = System.Data.ParameterDirection.Input, Value = Convert.ToInt32(vrpData["io_id"]) };
                    _lcmd.Parameters.Add(_lspWarehouseID);
                    _lcmd.Parameters.Add(_lspDocumentID);

                    using (SqlDataReader _ldrList = _lcmd.ExecuteReader())
                    {
                        // The position collection is fetched once, reused for every row and
                        // released in the finally block.
                        _sfDocumentPosList = _sfDocument.Pozycje;
                        while (_ldrList.Read())
                        {
                            Utilities.Cl_Diagnostics.LogEvent("Począek pętly listy pozycji", vrcDiagnostics);
                            //Właściwe dodanie pozycji do dokumentu
                            int _lviProduct_ID;
                            bool _lbExists = true;
                            _lviProduct_ID = Convert.ToInt32(_ldrList["db_pr_id"]);
                            // This command runs on vrcConnection while the positions reader is
                            // still open, which SqlClient only allows when the connection enables
                            // multiple active result sets.
                            SqlCommand _lcmdProductExistenceCheck = new SqlCommand("sp_mob_ProductExistenceCheck");
                            _lcmdProductExistenceCheck.CommandType = CommandType.StoredProcedure;
                            _lcmdProductExistenceCheck.Connection = vrcConnection;

                            using (SqlCommand _lcmd_Check = _lcmdProductExistenceCheck)
                            {

                                SqlParameter _lspInProduct_ID = new SqlParameter("@pr_id", System.Data.SqlDbType.Int) { Value = _lviProduct_ID };
                                // The output starts at -1, and only a returned 1 counts as
                                // existing; any other integer skips the row.
                                SqlParameter _lspResult = new SqlParameter("@exists", SqlDbType.Int) { Value = -1, Direction = System.Data.ParameterDirection.Output };
                                _lcmd_Check.Parameters.Add(_lspInProduct_ID);
                                _lcmd_Check.Parameters.Add(_lspResult);

                                _lcmd_Check.ExecuteNonQuery();

                                if (Convert.ToInt32(_lspResult.Value) == 1)
                                {
                                    _lbExists = true;
                                }
                                else
                                {
                                    _lbExists = false;
                                }
                            }
                            Utilities.Cl_Diagnostics.LogEvent("sprawdzono prod existence", vrcDiagnostics);
                            // Rows whose product fails the check are only logged, yet they still
                            // reach the reset of _lviListPos below.
                            if (_lbExists)
                            {
                                _sfDocumentPos = _sfDocumentPosList.Dodaj(_lviProduct_ID);
                                
                                // Example: with 3 positions already added, _lviListPos is 4. If
                                // Dodaj leaves Liczba at 4, the returned object is used as is. If
                                // Liczba becomes 6, the loop reads positions 6, 5, 4 and so on
                                // until TowarId matches, releasing each one that does not match.
                                if (_sfDocumentPosList.Liczba > _lviListPos) {
                                    // The loop reads every index from the last down to 1; if no
                                    // row matches, the row left in _sfDocumentPos is the one
                                    // released last in the loop.
                                    for (int i = _sfDocumentPosList.Liczba; i >= 1; i--)
                                    {
                                        _sfDocumentPos = _sfDocumentPosList.Wczytaj(i);
                                        if ((_sfDocumentPos.TowarId == _lviProduct_ID))
                                            break;
                                        else
                                            elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(_sfDocumentPos);
                                    }
                                }

                                // The row's VAT id is applied to every product kind except 4,
                                // whose VatId is left untouched.
                                if (Convert.ToInt16(_sfDocumentPos.TowarRodzaj) != 4)
                                {
                                    _sfDocumentPos.VatId = Convert.ToInt32(_ldrList["db_vat_id"]);
                                }
                                //Wczytujemy jednostkę miary
                                _sfDocumentPos.Jm = Convert.ToString(_ldrList["db_measurementunit"]);
                                // The quantity is given in the unit of measure set on the line
                                // above.
                                _sfDocumentPos.IloscJm = Convert.ToDecimal(_ldrList["db_quantity"]);
                                // With system prices on, the row's net price and discount are
                                // ignored and the document keeps the prices it computes itself.
                                if (!_lvbSystemPrices)
                                {
                                    _sfDocumentPos.CenaNettoPrzedRabatem = Convert.ToDecimal(_ldrList["db_nettvalue"]);
                                    _sfDocumentPos.RabatProcent = Convert.ToDecimal(_ldrList["db_discount"]);
                                }
                                _sfDocumentPos.Opis = Convert.ToString(_ldrList["db_note"]);
                                Utilities.Cl_Diagnostics.LogEvent("koniec tej pozycji", vrcDiagnostics);
                            }
                            else
                            { Utilities.Cl_Diagnostics.LogEvent("nie istnieje", vrcDiagnostics); }
                            // The index is recomputed from the actual count rather than
                            // incremented. A skipped row does not change Liczba, and a row that
                            // added several positions moves the index past all of them.
                            _lviListPos = _sfDocumentPosList.Liczba + 1;

                            // Released and nulled after each row, so the next row starts from null
                            // and the finally block does not release the same object again.
                            if (_sfDocumentPos != null)
                                elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(_sfDocumentPos);
                            _sfDocumentPos = null;
                            Utilities.Cl_Diagnostics.LogEvent("zwolnienie pamieci", vrcDiagnostics);
                        }
                    }


                }
                // Failures from computing, the user lookup, saving or the number check land in the
                // bare catch below, where missing stock can turn them into a shortage result.
                try
                {
                    Utilities.Cl_Diagnostics.LogEvent("Sfera liczy", vrcDiagnostics);
                    _sfDocument.Przelicz();


                    SqlCommand _lcmdGetDeviceUserName = new SqlCommand("sp_mob_DeviceUserGet");
                    _lcmdGetDeviceUserName.CommandType = CommandType.StoredProcedure;
                    _lcmdGetDeviceUserName.Connection = vrcConnection;

                    using (SqlCommand _lcmd = _lcmdGetDeviceUserName)
                    {
                        SqlParameter _lspParameterGetUserName = new SqlParameter("@device_id", System.Data.SqlDbType.VarChar) { Direction = System.Data.ParameterDirection.Input, Value = Convert.ToString(vrpData["deviceID"]) };
                        _lcmd.Parameters.Add(_lspParameterGetUserName);
                        // The issuer name comes from sp_mob_DeviceUserGet; a null scalar becomes
                        // an empty string through Convert.ToString.
                        _sfDocument.Wystawil = Convert.ToString(_lcmd.ExecuteScalar());
                    }

                    Utilities.Cl_Diagnostics.LogEvent("Zapisz symulacja", vrcDiagnostics);
                    // The simulated save runs before the real one. A failure in either reaches the
                    // catch below with the document still open, which is what lets
                    // PozycjeBrakujace be read there.
                    _sfDocument.ZapiszSymulacja();
                    Utilities.Cl_Diagnostics.LogEvent("Zapisz", vrcDiagnostics);
                    _sfDocument.Zapisz();
                    Utilities.Cl_Diagnostics.LogEvent("Policzone, zapisane, sprawdzamy numer", vrcDiagnostics);


                    // The staged data is cleared only when DocumentNumberCheck accepts the
                    // device's full number against the saved document's Numer.
                    if (DocumentNumberCheck(Convert.ToString(vrpData["io_nrful"]), Convert.ToInt32(_sfDocument.Numer)))
                    {
                        // Both cleanup commands enlist in this transaction, so the staged
                        // positions are deleted only if the history row is also written.
                        using (SqlTransaction _lstFinishDocumentTransaction = vrcConnection.BeginTransaction("inMobilusDocumentFinish"))
                        {

                            try
                            {
                                SqlCommand _lcmdDocumentPositionsDelete = new SqlCommand("sp_mob_DocumentPositionsDelete");
                                _lcmdDocumentPositionsDelete.CommandType = CommandType.StoredProcedure;
                                _lcmdDocumentPositionsDelete.Connection = vrcConnection;
                                _lcmdDocumentPositionsDelete.Transaction = _lstFinishDocumentTransaction;

                                using (SqlCommand _lcmd = _lcmdDocumentPositionsDelete)
                                {
                                    SqlParameter _lspWarehouseID = new SqlParameter("@device_id", System.Data.SqlDbType.VarChar) { Direction = System.Data.ParameterDirection.Input, Value = Convert.ToString(vrpData["deviceID"]) };
                                    SqlParameter _lspDocumentID = new SqlParameter("@io_id", System.Data.SqlDbType.Int) { Direction = System.Data.ParameterDirection.Input, Value = Convert.ToInt32(vrpData["io_id"]) };
                                    _lcmd.Parameters.Add(_lspWarehouseID);
                                    _lcmd.Parameters.Add(_lspDocumentID);
                                    _lcmd.ExecuteNonQuery();
                                }

                                SqlCommand _lcmdDocumentHistoryAdd = new SqlCommand("sp_mob_DocumentHistoryAdd");
                                _lcmdDocumentHistoryAdd.CommandType = CommandType.StoredProcedure;
                                _lcmdDocumentHistoryAdd.Connection = vrcConnection;
                                _lcmdDocumentHistoryAdd.Transaction = _lstFinishDocumentTransaction;

                                using (SqlCommand _lcmd = _lcmdDocumentHistoryAdd)
                                {
                                    SqlParameter _lspWarehouseID = new SqlParameter("@device_id", System.Data.SqlDbType.VarChar) { Direction = System.Data.ParameterDirection.Input, Value = Convert.ToString(vrpData["deviceID"]) };
                                    SqlParameter _lspDocumentID = new SqlParameter("@dok_id", System.Data.SqlDbType.Int) { Direction = System.Data.ParameterDirection.Input, Value = Convert.ToInt32(_sfDocument.Identyfikator) };
                                    SqlParameter _lbInDocumentID = new SqlParameter("@io_id", System.Data.SqlDbType.Int) { Direction = System.Data.ParameterDirection.Input, Value = Convert.ToInt32(vrpData["io_id"]) };
                                    SqlParameter _lbDocumentType = new SqlParameter("@doc_type", System.Data.SqlDbType.Int) { Value = 9 };
                                    // The timestamp is passed without Convert, so the stored value
                                    // must already be something SqlClient can send as BigInt.
                                    SqlParameter _lbTimestamp = new SqlParameter("@mobtimestamp", System.Data.SqlDbType.BigInt) { Value = vrpData["io_timestamp"] };
                                    _lcmd.Parameters.Add(_lspWarehouseID);
                                    _lcmd.Parameters.Add(_lspDocumentID);
                                    _lcmd.Parameters.Add(_lbInDocumentID);
                                    _lcmd.Parameters.Add(_lbDocumentType);
                                    _lcmd.Parameters.Add(_lbTimestamp);
                                    _lcmd.ExecuteNonQuery();
                                }

                                // The success map carries the saved document's identifier and full
                                // number next to the device's io_id, so the caller can link both
                                // records.
                                _lvrDocumentData.Add("io_idsys", Convert.ToInt32(_sfDocument.Identyfikator));
                                _lvrDocumentData.Add("io_nrful", _sfDocument.NumerPelny);
                                _lvrDocumentData.Add("io_id", Convert.ToInt32(vrpData["io_id"]));
                                _lvrDocumentData.Add("io_status", _sfDocument.StatusDokumentu);

                                // The document is closed before Commit, so a failure in Zamknij
                                // still rolls back the staging changes.
                                _sfDocument.Zamknij();
                                

                                _lstFinishDocumentTransaction.Commit();
                            }
                            catch (Exception _lexFinishDocument)
                            {
                                _lstFinishDocumentTransaction.Rollback();
                                // After the rollback, the already saved document is deleted, so it
                                // does not remain without its history row and with its staged
                                // positions intact.
                                _sfDocument.Usun(false);

                                if (_sfDocument != null)
                                {
                                    elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(_sfDocument);
                                    // Nulling the reference makes the outer catch rethrow instead
                                    // of looking for missing stock, and stops the finally block
                                    // from releasing it a second time.
                                    _sfDocument = null;
                                }


                                // The new exception keeps only the inner exception's message, not
                                // its stack trace.
                                throw new Exception("Wystąpił błąd w transakcji zapisu. Spróbuj ponownie." + Environment.NewLine + _lexFinishDocument.Message);

                            }
                        }
                    }
                    else
                    {
                        // The message shows both the device number and the number the saved
                        // document received, and the document is deleted before the exception is
                        // thrown.
                        string _lstMessage = "Nie można dodać dokumentu z powodu zaburzenia numeracji." + Environment.NewLine + "Numer dokumentu inMobilus: " + Convert.ToString(vrpData["io_nrful"]) + Environment.NewLine + "Numer dokumentu w systemie: " + Convert.ToString(_sfDocument.NumerPelny) + Environment.NewLine + "Proszę zgłosić się do firmy w celu poprawy w systemie sprzedaży.";
                        _sfDocument.Usun(false);
                        if (_sfDocument != null)
                        {
                            elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(_sfDocument);
                            // As in the transaction branch, nulling here routes the exception past
                            // the shortage handling.
                            _sfDocument = null;
                        }

                        throw new Exception(_lstMessage);
                    }
                }
                catch
                {
                    // Both branches above null _sfDocument once Usun succeeds, so a live document
                    // here means an earlier step in the try failed.
                    if (_sfDocument != null)
                    {
                        _sfDocumentMissingList = _sfDocument.PozycjeBrakujace;
                        // With no missing items the document is closed and the original exception
                        // rethrown unchanged.
                        if (_sfDocumentMissingList.Liczba > 0)
                        {
                            // The staged positions for this device and io_id are deleted without a
                            // transaction, although no document was saved.
                            SqlCommand _lcmdDocumentPositionsDelete = new SqlCommand("sp_mob_DocumentPositionsDelete");
                            _lcmdDocumentPositionsDelete.CommandType = CommandType.StoredProcedure;
                            _lcmdDocumentPositionsDelete.Connection = vrcConnection;

                            using (SqlCommand _lcmd = _lcmdDocumentPositionsDelete)
                            {
                                SqlParameter _lspWarehouseID = new SqlParameter("@device_id", System.Data.SqlDbType.VarChar) { Direction = System.Data.ParameterDirection.Input, Value = Convert.ToString(vrpData["deviceID"]) };
                                SqlParameter _lspDocumentID = new SqlParameter("@io_id", System.Data.SqlDbType.Int) { Direction = System.Data.ParameterDirection.Input, Value = Convert.ToInt32(vrpData["io_id"]) };
                                _lcmd.Parameters.Add(_lspWarehouseID);
                                _lcmd.Parameters.Add(_lspDocumentID);
                                _lcmd.ExecuteNonQuery();
                            }
                            // The map is rebuilt from scratch into the shortage shape; io_date
                            // carries the raw io_datereal value, not a converted date.
                            _lvrDocumentData.Clear();
                            _lvrDocumentData.Add("io_id", Convert.ToInt32(vrpData["io_id"]));
                            _lvrDocumentData.Add("io_error", "incomplete");
                            _lvrDocumentData.Add("io_date", Convert.ToInt64(vrpData["io_datereal"]));
                            ArrayList _lalNotFoundProducts = new ArrayList();

                            // The collection is indexed from 1. Each missing item becomes a
                            // Hashtable holding only the non-empty fields among quantity, symbol,
                            // name and reservation, all stored as strings.
                            for (int i = 1; i <= _sfDocumentMissingList.Liczba; i++)
                            {
                                Hashtable _lhtNotFoundProducts = new Hashtable();
                                _sfDocumentMissing = _sfDocumentMissingList[i];

                                if (!String.IsNullOrEmpty(_sfDocumentMissing.MagazynStan.ToString()))
                                    _lhtNotFoundProducts.Add("quantity", _sfDocumentMissing.MagazynStan.ToString());
                                if (!String.IsNullOrEmpty(_sfDocumentMissing.TowarSymbol.ToString()))
                                    _lhtNotFoundProducts.Add("symbol", _sfDocumentMissing.TowarSymbol.ToString());
                                if (!String.IsNullOrEmpty(_sfDocumentMissing.TowarNazwa.ToString()))
                                    _lhtNotFoundProducts.Add("name", _sfDocumentMissing.TowarNazwa.ToString());
                                if (!String.IsNullOrEmpty(_sfDocumentMissing.MagazynRezerwacja.ToString()))
                                    _lhtNotFoundProducts.Add("reservation", _sfDocumentMissing.MagazynRezerwacja.ToString());

                                // Each item is released inside the loop and nulled, so the finally
                                // block only handles one left over by an exception.
                                elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(_sfDocumentMissing);
                                _sfDocumentMissing = null;
                                _lalNotFoundProducts.Add(_lhtNotFoundProducts);
                            }

                            _lvrDocumentData.Add("io_incomplete", _lalNotFoundProducts);

                            // After closing, control falls out of the catch without rethrowing, so
                            // the method returns the shortage map as a normal result.
                            _sfDocument.Zamknij();
                        }
                        else
                        {
                            _sfDocument.Zamknij();
                            throw;
                        }
                    }
                    else
                    {
                        throw;
                    }
                }

                Utilities.Cl_Diagnostics.LogEvent("Wychodzimy z dodawania MM", vrcDiagnostics);
                return _lvrDocumentData;
            }
            catch (Exception vrpException)
            {

                // Every exception leaving the method is logged here before being thrown again.
                Utilities.Cl_Diagnostics.LogEvent("Wychodzimy z dodawania MM catch", vrcDiagnostics);
                eltaVio.Utilities.Cl_ErrorLog.LogError(vrpException, false);
                throw vrpException;
            }
            finally
            {
                // Releases each COM reference still held, in the order document, manager, position
                // list, position, missing list, missing item; references nulled earlier are
                // skipped.
                if (_sfDocument != null) { elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(_sfDocument); _sfDocument = null; }
                if (_sfDocumentsManager != null) { elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(_sfDocumentsManager); _sfDocumentsManager = null; }
                if (_sfDocumentPosList != null) { elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(_sfDocumentPosList); _sfDocumentPosList = null; }
                if (_sfDocumentPos != null) { elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(_sfDocumentPos); _sfDocumentPos = null; }
                if (_sfDocumentMissingList != null) { elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(_sfDocumentMissingList); _sfDocumentMissingList = null; }
                if (_sfDocumentMissing != null) { elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(_sfDocumentMissing); _sfDocumentMissing = null; }
            }
        }
    }
}
