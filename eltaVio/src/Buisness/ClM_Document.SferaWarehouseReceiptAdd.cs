/*
 * Creates a receipt document through the InsERT Sfera objects from a header Hashtable, fills its
 * positions from rows that the stored procedures return for the device and io_id, then
 * recalculates and saves it. On success, if the assigned number passes DocumentNumberCheck, one
 * SQL transaction deletes the staged positions and writes a history row, and the new document's
 * identifiers are returned. If saving fails and Sfera reports missing positions, the staged rows
 * are deleted and a result marked "incomplete" lists the missing products instead. Every Sfera COM
 * object is released in the finally block, and the class members vrcConnection and vrcDiagnostics
 * are shared with the rest of the class.
 */
using System; 
using System.Data; 
using System.Data.SqlClient;
using System.Collections;

//link do biblioteki IxEntry
using InsERT;
using elmeTia.Utilities.Sphere;
using System.Runtime.InteropServices; 

namespace eltaVio.Buisness
{
    /// <summary>
    /// Klasa do obsługi dokumentów
    /// </summary>
    partial class ClM_Document
    {
        /// <summary>
        /// Reads these keys from vrpData: io_xwa_id, io_cu_id, io_datereal, io_note, io_tl_id,
        /// io_cu_idrec, io_extension, io_cs_id, deviceID, io_id, io_nrful and io_timestamp. A saved
        /// document returns io_idsys, io_nrful, io_id and io_status. An incomplete one returns
        /// io_id, io_error, io_date and io_incomplete. Any other failure is logged and rethrown.
        /// </summary>
        internal static Hashtable SferaWarehouseReceiptAdd(Cl_Sphere vrpSfera, Hashtable vrpData, eltaVio.Entity.ClE_DocCategories vrpCategories)
        {
            // Each Sfera object is kept in a local declared here, so the finally block can release
            // whatever is still held however the method exits.
            SuDokument lcDocument = null;
            SuDokumentyManager dokManager = null;
            SuPozycja lcPosition = null;
            SuPozycje lcPositions = null;
            SuBraki lcNotFoundedPositions = null;
            SuBrak lcFNDP = null;
            Hashtable lcReturn = new Hashtable(); 

            // Holds the position count expected after the next Dodaj call. It starts at 1 and is
            // reset to Liczba + 1 after every row, so a jump in Liczba beyond it shows that one
            // Dodaj added more than one entry.
            int lcPation_hinbr = 01;

            try
            {
                eltaVio.Utilities.Cl_Diagnostics.LogEvent("Start dodawania PZ", vrcDiagnostics);

                // The warehouse is set on the shared Subiekt object, not on the document, so it
                // stays set for later work done through the same vrpSfera.
                vrpSfera.Subiekt.MagazynId = Convert.ToInt32(vrpData["io_xwa_id"]);
                dokManager = vrpSfera.Subiekt.SuDokumentyManager;
                lcDocument = dokManager.DodajPZ();
                lcDocument.AutoPrzeliczanie = true;
                lcDocument.KontrahentId = Convert.ToInt32(vrpData["io_cu_id"]);
                // The date arrives as a long and is turned into a DateTime by the shared
                // converter. The warehouse date is then copied from it, so both dates are always
                // equal.
                lcDocument.DataWystawienia = MobileBase.Utilities.Cl_Converter.ConvertLongToDateTime(Convert.ToInt64(vrpData["io_datereal"]));
                lcDocument.DataMagazynowa = lcDocument.DataWystawienia;
                lcDocument.Uwagi = Convert.ToString(vrpData["io_note"]);
                lcDocument.WalutaSymbol = "PLN";
                lcDocument.PoziomCenyId = Convert.ToInt32(vrpData["io_tl_id"]);  //	Walidator my wybieram zazwyczaj ID pozycji a nie jej symbol -- w aktualnej strukturze mamy dostępną informację jako numer pozycji cennika


                // A configured status is applied only when the parameter is present and not
                // negative. A null or negative value leaves the document's default status in
                // place.
                int? statusDocumentInt = inMobilus.Common.Common.inMobilusCommon.InMobilusParameters.GetParameterValue<int?>(x => x.DocumentStatusOnWarehouseReceipt);
                if (statusDocumentInt != null)
                {
                    if (statusDocumentInt >= 0)
                    {
                        lcDocument.StatusDokumentu = (SubiektDokumentStatusEnum)statusDocumentInt;
                    }
                }

                // A category of 0 means none was configured for this document type, so the
                // category comes from GetCategoryId on the class connection.
                if (vrpCategories.PZ == 0)
                {
                    lcDocument.KategoriaId = GetCategoryId(vrcConnection);
                }
                else
                {
                    lcDocument.KategoriaId = vrpCategories.PZ;
                }

                // Convert.ToString turns a missing key, null or DBNull into an empty string, so
                // the recipient and number extension are set only when a real value was sent.
                if (!String.IsNullOrEmpty(Convert.ToString(vrpData["io_cu_idrec"])))
                {
                    lcDocument.OdbiorcaId = Convert.ToInt32(vrpData["io_cu_idrec"]);
                }
                if (!String.IsNullOrEmpty(Convert.ToString(vrpData["io_extension"])))
                {
                    lcDocument.NumerRozszerzenie = Convert.ToString(vrpData["io_extension"]);
                }

                // sprawdzam kase wystawiajacą dokument
                int lcCashRegisterId = Convert.ToInt32(vrpData["io_cs_id"]);
                // A cash register id of 0 means the client sent none, so the register linked to
                // the device is looked up instead.
                if (lcCashRegisterId == 0)
                {

                    SqlCommand vrlCommand = new SqlCommand("sp_mob_UserCashRegisterIdGet");
                    vrlCommand.CommandType = CommandType.StoredProcedure;
                    vrlCommand.Connection = vrcConnection;

                    using (vrlCommand)
                    {
                        SqlParameter paramDeviceID = new SqlParameter("@deviceid", SqlDbType.VarChar)
                        {
                            Direction = ParameterDirection.Input,
                            Value = Convert.ToString(vrpData["deviceID"])
                        };
                        vrlCommand.Parameters.Add(paramDeviceID);

                        object cashRegister = vrlCommand.ExecuteScalar();
                        // When the procedure returns no row, ExecuteScalar gives null rather than
                        // DBNull. Convert.ToInt32(null) is 0, so the id stays 0 and KasaId is left
                        // unset.
                        if (cashRegister != DBNull.Value)
                        {
                            lcCashRegisterId = Convert.ToInt32(cashRegister);
                        }
                    }
                }
                // Only a positive id is assigned. This covers both an id sent by the client and
                // one found by the lookup.
                if (lcCashRegisterId > 0)
                {
                    lcDocument.KasaId = lcCashRegisterId;
                }

                // Returns the positions staged for this device and io_id. Each row becomes one
                // Dodaj call, and the rows are processed in the order they are read.
                SqlCommand aCommand = new SqlCommand("sp_mob_DocumentPositionsList");
                aCommand.CommandType = CommandType.StoredProcedure;
                aCommand.Connection = vrcConnection;

                using (aCommand)
                {
                    SqlParameter aDeviceID = new SqlParameter("@de_deviceID", SqlDbType.VarChar)
                    {
                        Direction = ParameterDirection.Input,
                        Value = Convert.ToString(vrpData["deviceID"])
                    };
                    SqlParameter aIOID = new SqlParameter("@iol_io_id", SqlDbType.Int)
                    {
                        Direction = ParameterDirection.Input,
                        Value = Convert.ToInt32(vrpData["io_id"])
                    };
                    aCommand.Parameters.Add(aDeviceID);
                    aCommand.Parameters.Add(aIOID);

                    using (SqlDataReader drDocumentPosition = aCommand.ExecuteReader())
                    {
                        // The position collection is fetched once and reused for every row. It is
                        // released only in the finally block.
                        lcPositions = lcDocument.Pozycje;
                        while (drDocumentPosition.Read())
                        {
                            Int32 lcProductNumerosys;
                            //  sprawdzam czy towar istnieje w systemie
                            bool lcPosition_hisys_check = true;
                            lcProductNumerosys = Convert.ToInt32(drDocumentPosition["db_pr_id"]);
                            // A separate procedure call is made for every row while the reader is
                            // still open on the same connection.
                            SqlCommand productExistCheck = new SqlCommand("sp_mob_ProductExistenceCheck");
                            productExistCheck.CommandType = CommandType.StoredProcedure;
                            productExistCheck.Connection = vrcConnection;
                            using (productExistCheck)
                            {
                                SqlParameter prodId = new SqlParameter("@pr_id", SqlDbType.Int)
                                {
                                    Value = lcProductNumerosys
                                };
                                // The output parameter starts at -1. Any value other than 1 after
                                // the call counts as "does not exist", and the row is then skipped
                                // without notice and never reaches the document.
                                SqlParameter exists = new SqlParameter("@exists", SqlDbType.Int)
                                {
                                    Value = -1,
                                    Direction = ParameterDirection.Output
                                };
                                productExistCheck.Parameters.Add(prodId);
                                productExistCheck.Parameters.Add(exists);
                                productExistCheck.ExecuteNonQuery();
                                if (Convert.ToInt32(exists.Value) == 1)
                                {
                                    lcPosition_hisys_check = true;
                                }
                                else
                                {
                                    lcPosition_hisys_check = false;
                                }
                            }
                            if (lcPosition_hisys_check)
                            {
                                // Dodaj returns the new entry, but it may not be the entry for
                                // this product when more than one entry was added.
                                lcPosition = (SuPozycja)lcPositions.Dodaj(lcProductNumerosys);
                                // Example: before the row Liczba is 3, so lcPation_hinbr is 4. If
                                // Dodaj raises Liczba to 5, the loop scans index 5, then 4 and
                                // lower, and stops at the first entry whose TowarId equals the
                                // product id. Each entry that does not match is released as the
                                // loop passes it.
                                if (lcPositions.Liczba > lcPation_hinbr)
                                {
                                    for (Int32 lcPosition_hinbr_count = lcPositions.Liczba; lcPosition_hinbr_count > 0; lcPosition_hinbr_count--)
                                    {
                                        lcPosition = (SuPozycja)lcPositions.Wczytaj(lcPosition_hinbr_count);
                                        if (lcPosition.TowarId == lcProductNumerosys)
                                        {
                                            break;
                                        }
                                        elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(lcPosition);
                                    }
                                }
                                // VatId is set from the row only for items whose kind code is not
                                // 4. Items of kind 4 keep the VAT rate Sfera gave them.
                                if (Convert.ToInt16(lcPosition.TowarRodzaj) != 4)
                                {
                                    lcPosition.VatId = Convert.ToInt32(drDocumentPosition["db_vat_id"]);
                                }
                                lcPosition.Jm = Convert.ToString(drDocumentPosition["db_measurementunit"]);
                                lcPosition.IloscJm = Convert.ToDecimal(drDocumentPosition["db_quantity"]);
                                lcPosition.CenaNettoPrzedRabatem = Convert.ToDecimal(drDocumentPosition["db_nettvalue"]);
                                lcPosition.RabatProcent = Convert.ToDecimal(drDocumentPosition["db_discount"]);
                                lcPosition.Opis = Convert.ToString(drDocumentPosition["db_note"]);
                            }
                            // This runs even for skipped rows, so the expected count always
                            // follows the real collection size before the next Dodaj.
                            lcPation_hinbr = lcPositions.Liczba + 1;
                            // Releases the position handled in this pass, including the one the
                            // backward scan stopped on. The variable is then set to null, so the
                            // finally block does not release it again.
                            if (lcPosition != null)
                            {
                                elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(lcPosition);
                            }
                            lcPosition = null;
                        }
                    }
                }
                // Any exception in this block goes to the bare catch below. That includes the
                // numbering and transaction errors thrown here, which first set lcDocument to null
                // so that the catch rethrows them unchanged.
                try
                {
                    eltaVio.Utilities.Cl_Diagnostics.LogEvent("Sfera liczy", vrcDiagnostics);
                    // Przelicz runs after all positions are set, so the totals and the save below
                    // use the final quantities, prices and discounts.
                    lcDocument.Przelicz();
                    SqlCommand deviceUserCommand = new SqlCommand("sp_mob_DeviceUserGet");
                    deviceUserCommand.CommandType = CommandType.StoredProcedure;
                    deviceUserCommand.Connection = vrcConnection;
                    using (deviceUserCommand)
                    {
                        SqlParameter deviceparam = new SqlParameter("@device_id", SqlDbType.VarChar)
                        {
                            Direction = ParameterDirection.Input,
                            Value = Convert.ToString(vrpData["deviceID"])
                        };
                        deviceUserCommand.Parameters.Add(deviceparam);
                        // The issuer is the user linked to the device. If there is no match,
                        // ExecuteScalar gives null and Convert.ToString makes it an empty string.
                        lcDocument.Wystawil = Convert.ToString(deviceUserCommand.ExecuteScalar());
                    }
                    // ZapiszSymulacja is called before Zapisz. An exception from either one goes
                    // to the bare catch, where missing positions are checked.
                    lcDocument.ZapiszSymulacja();
                    lcDocument.Zapisz();

                    eltaVio.Utilities.Cl_Diagnostics.LogEvent("Policzone, zapisane, sprawdzamy numer", vrcDiagnostics);

                    // The saved document's number is compared with the number the device sent.
                    // Only a match lets the staged data be cleared and the history be written.
                    if (DocumentNumberCheck(Convert.ToString(vrpData["io_nrful"]), Convert.ToInt32(lcDocument.Numer)))
                    {
                        // Deleting the staged positions and adding the history row share this
                        // transaction. Either both are committed or both are rolled back.
                        using (SqlTransaction updateHistoryTransaction = vrcConnection.BeginTransaction("dalnoTiaDocumentFinish"))
                        {
                            try
                            {
                                SqlCommand deletePositionCommand = new SqlCommand("sp_mob_DocumentPositionsDelete");
                                deletePositionCommand.CommandType = CommandType.StoredProcedure;
                                deletePositionCommand.Connection = vrcConnection;
                                deletePositionCommand.Transaction = updateHistoryTransaction;
                                using (deletePositionCommand)
                                {
                                    SqlParameter deletePositiondeviceID = new SqlParameter("@device_id", SqlDbType.VarChar)
                                    {
                                        Direction = ParameterDirection.Input,
                                        Value = Convert.ToString(vrpData["deviceID"])
                                    };
                                    SqlParameter deletePositionioID = new SqlParameter("@io_id", SqlDbType.Int)
                                    {
                                        Direction = ParameterDirection.Input,
                                        Value = Convert.ToInt32(vrpData["io_id"])
                                    };
                                    deletePositionCommand.Parameters.Add(deletePositiondeviceID);
                                    deletePositionCommand.Parameters.Add(deletePositionioID);
                                    deletePositionCommand.ExecuteNonQuery();
                                }

                                SqlCommand updateHistoryCommand = new SqlCommand("sp_mob_DocumentHistoryAdd");
                                updateHistoryCommand.CommandType = CommandType.StoredProcedure;
                                updateHistoryCommand.Connection = vrcConnection;
                                updateHistoryCommand.Transaction = updateHistoryTransaction;
                                using (updateHistoryCommand)
                                {
                                    SqlParameter productIdParam = new SqlParameter("@device_id", SqlDbType.VarChar)
                                    {
                                        Direction = ParameterDirection.Input,
                                        Value = Convert.ToString(vrpData["deviceID"])
                                    };
                                    SqlParameter docIdParam = new SqlParameter("@dok_id", SqlDbType.Int)
                                    {
                                        Direction = ParameterDirection.Input,
                                        Value = Convert.ToInt32(lcDocument.Identyfikator)
                                    };
                                    SqlParameter ioIdParam = new SqlParameter("@io_id", SqlDbType.Int)
                                    {
                                        Direction = ParameterDirection.Input,
                                        Value = Convert.ToInt32(vrpData["io_id"])
                                    };
                                    // The fixed value 10 is passed as @doc_type for every history
                                    // row this method writes.
                                    SqlParameter docTypeParam = new SqlParameter("@doc_type", SqlDbType.Int)
                                    {
                                        Value = 10
                                    };
                                    // The timestamp is passed as it is stored in vrpData, without
                                    // conversion.
                                    SqlParameter timestamp = new SqlParameter("@mobtimestamp", SqlDbType.BigInt)
                                    {
                                        Value = vrpData["io_timestamp"]
                                    };
                                    updateHistoryCommand.Parameters.Add(productIdParam);
                                    updateHistoryCommand.Parameters.Add(docIdParam);
                                    updateHistoryCommand.Parameters.Add(ioIdParam);
                                    updateHistoryCommand.Parameters.Add(docTypeParam);
                                    updateHistoryCommand.Parameters.Add(timestamp);
                                    updateHistoryCommand.ExecuteNonQuery();
                                }

                                // The result keys are filled before Commit. If Commit throws, the
                                // catch below runs and the caller gets the exception, not this
                                // table.
                                lcReturn.Add("io_idsys", Convert.ToInt32(lcDocument.Identyfikator));
                                lcReturn.Add("io_nrful", lcDocument.NumerPelny);
                                lcReturn.Add("io_id", Convert.ToInt32(vrpData["io_id"]));
                                lcReturn.Add("io_status", lcDocument.StatusDokumentu);

                                // The document is closed before the commit. A failure from here on
                                // still reaches the rollback below.
                                lcDocument.Zamknij();

                                updateHistoryTransaction.Commit();

                            }
                            catch (Exception vrlEx)
                            {
                                // The database changes are rolled back, and the already saved
                                // Sfera document is deleted with Usun(false). It is then released
                                // and set to null, so the outer bare catch rethrows this wrapped
                                // message instead of looking for missing positions.
                                updateHistoryTransaction.Rollback();
                                lcDocument.Usun(false);
                                if (lcDocument != null)
                                {
                                    elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(lcDocument);
                                    lcDocument = null;
                                }
                                throw new Exception("Wystąpił błąd w transakcji zapisu. Spróbuj ponownie." + Environment.NewLine + vrlEx.Message);
                            }
                        }
                    }
                    else
                    {
                        // The message shows both numbers so that the mismatch can be found. The
                        // document is then deleted and released just as in the transaction failure
                        // path.
                        string vrlMessage = "Nie można dodać dokumentu z powodu zaburzenia numeracji." + "\r\n" +
                         "Numer dokumentu dalnoTia: " + Convert.ToString(vrpData["io_nrful"]) + "\r\n" +
                         "Numer dokumentu w systemie: " + Convert.ToString(lcDocument.NumerPelny) + "\r\n" +
                         "Proszę zgłosić się do firmy w celu poprawy w systemie sprzedaży.";
                        lcDocument.Usun(false);
                        if (lcDocument != null)
                        {
                            elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(lcDocument);
                            lcDocument = null;
                        }
                        throw new Exception(vrlMessage);
                    }
                }
                catch
                {
                    // A null lcDocument means one of the handled failures above already deleted
                    // and released the document, so the exception is simply rethrown.
                    if (lcDocument != null)
                    {
                        lcNotFoundedPositions = lcDocument.PozycjeBrakujace;
                        // Missing positions are the only failure turned into a normal return. With
                        // none, the document is closed and the original exception is rethrown.
                        if (lcNotFoundedPositions.Liczba > 0)
                        {
                            // This deletion runs without a transaction. The staged positions are
                            // removed so that the client can resend a corrected document.
                            SqlCommand vrlCommand = new SqlCommand("sp_mob_DocumentPositionsDelete");
                            vrlCommand.CommandType = CommandType.StoredProcedure;
                            vrlCommand.Connection = vrcConnection;
                            using (vrlCommand)
                            {
                                SqlParameter paramDeviceID1 = new SqlParameter("@device_id", SqlDbType.VarChar)
                                {
                                    Direction = ParameterDirection.Input,
                                    Value = Convert.ToString(vrpData["deviceID"])
                                };
                                SqlParameter param2IOID1 = new SqlParameter("@io_id", SqlDbType.Int)
                                {
                                    Direction = ParameterDirection.Input,
                                    Value = Convert.ToInt32(vrpData["io_id"])
                                };
                                vrlCommand.Parameters.Add(paramDeviceID1);
                                vrlCommand.Parameters.Add(param2IOID1);
                                vrlCommand.ExecuteNonQuery();
                            }

                            // Clearing first makes the result hold only the error keys, whatever
                            // was added before.
                            lcReturn.Clear();
                            lcReturn.Add("io_id", Convert.ToInt32(vrpData["io_id"]));
                            lcReturn.Add("io_error", "incomplete");
                            lcReturn.Add("io_date", Convert.ToInt64(vrpData["io_datereal"]));

                            ArrayList vrpArray2D = new ArrayList();
                            // Missing entries are read with a 1-based index from 1 to Liczba. Each
                            // one becomes its own Hashtable in the io_incomplete list.
                            for (Int32 lcFNDP_i = 1; lcFNDP_i <= lcNotFoundedPositions.Liczba; lcFNDP_i++)
                            {
                                Hashtable vrpDataFNDP = new Hashtable();
                                lcFNDP = (SuBrak)lcNotFoundedPositions[lcFNDP_i];

                                // Each field is added only when its text is not empty, so a
                                // consumer must allow for any of quantity, symbol, name or
                                // reservation to be absent.
                                if (!((String.IsNullOrEmpty((lcFNDP.MagazynStan).ToString()))))
                                {
                                    vrpDataFNDP.Add("quantity", (lcFNDP.MagazynStan).ToString());
                                }
                                if (!((String.IsNullOrEmpty((lcFNDP.TowarSymbol).ToString()))))
                                {
                                    vrpDataFNDP.Add("symbol", (lcFNDP.TowarSymbol).ToString());
                                }
                                if (!((String.IsNullOrEmpty((lcFNDP.TowarNazwa).ToString()))))
                                {
                                    vrpDataFNDP.Add("name", (lcFNDP.TowarNazwa).ToString());
                                }
                                if (!((String.IsNullOrEmpty((lcFNDP.MagazynRezerwacja).ToString()))))
                                {
                                    vrpDataFNDP.Add("reservation", (lcFNDP.MagazynRezerwacja).ToString());
                                }
                                // Each entry is released and set to null at once, so the finally
                                // block handles only an entry still held when an exception breaks
                                // the loop.
                                elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(lcFNDP);
                                lcFNDP = null;

                                vrpArray2D.Add(vrpDataFNDP);
                            }

                            lcReturn.Add("io_incomplete", vrpArray2D);

                            // The document is closed, not deleted, before the incomplete result is
                            // returned.
                            lcDocument.Zamknij();
                        }
                        else
                        {
                            lcDocument.Zamknij();
                            throw;
                        }
                    }
                    else
                    {
                        throw;
                    }
                }

                // This is reached after a successful save or after the incomplete result was
                // built. Every other path has thrown by now.
                eltaVio.Utilities.Cl_Diagnostics.LogEvent("Wychodzimy z dodawania PZ", vrcDiagnostics);

                return lcReturn;
            }
            catch (Exception vrlEx)
            {
                // Every exception from the method is logged here and then rethrown. The finally
                // block still runs after the throw.
                eltaVio.Utilities.Cl_Diagnostics.LogEvent("Wychodzimy z dodawania PZ catch", vrcDiagnostics);
                eltaVio.Utilities.Cl_ErrorLog.LogError(vrlEx, false); 
                throw vrlEx;
            }
            finally
            {
                // Releases every Sfera object still referenced. Objects released earlier were set
                // to null, so none is released twice.
                if (lcDocument != null)
                {
                    elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(lcDocument);
                    lcDocument = null;
                }
                if (dokManager != null)
                {
                    elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(dokManager);
                    dokManager = null;
                }
                if (lcPositions != null)
                {
                    elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(lcPositions);
                    lcPositions = null;
                }
                if (lcPosition != null)
                {
                    elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(lcPosition);
                    lcPosition = null;
                }
                if (lcNotFoundedPositions != null)
                {
                    elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(lcNotFoundedPositions);
                    lcNotFoundedPositions = null;
                }
                if (lcFNDP != null)
                {
                    elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(lcFNDP);
                    lcFNDP = null;
                }
            }
        }
    }
}
