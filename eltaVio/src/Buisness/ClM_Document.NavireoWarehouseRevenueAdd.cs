/*
 * Creates a warehouse receipt (PW) through the Navireo document manager from a Hashtable of
 * mobile-document fields, then fills its header and adds lines read from
 * sp_mob_DocumentPositionsList, keeping only those whose product passes
 * sp_mob_ProductExistenceCheck. After the document is recalculated and saved, DocumentNumberCheck
 * compares its number with the mobile number. On a match, one SQL transaction deletes the mobile
 * positions and adds a history record, and the new id, full number, mobile id and status are
 * returned. On a mismatch or a failure the saved document is deleted with Usun(false) and an
 * exception is thrown. Every command runs on the shared vrcConnection, so it must already be open.
 */
using InsERT;
using inMobilus.Common.Common;
using inMobilus.Common.Parameter.Interface;
using eltaVio.Entity;
using eltaVio.Utilities;
using MobileBase.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Data.SqlClient;
using System.Data;
using System.Runtime.InteropServices;

namespace eltaVio.Buisness
{
    internal partial class ClM_Document
    {
        /// <summary>
        /// Dodanie przyjęcia magazynowego.
        /// </summary>
        internal static Hashtable NavireoWarehouseRevenueAdd(InsERT.Navireo vrpNavireo, Hashtable vrpData, ClE_DocCategories vrpCategories)
        {
            // The COM wrappers are declared outside the try so that the finally block can release
            // whichever of them were obtained, even when a failure happens part way through.
            SuDokument vrdDocument = null;
            SuDokumentyManager vrdDocumentsManager = null;
            SuPozycja vrdPosition = null;
            SuPozycje vrdPositions = null;
            Boolean vrlAddPosition = true;

            Hashtable vrlReturn = new Hashtable();
            // Holds the position count plus one, as recorded after the previous row. If a row's
            // Dodaj raises Liczba above this value, more than one position appeared, and a search
            // is needed to find the one for the current product.
            int vrlMinPositionNumber = 1;

            try
            {
                Cl_Diagnostics.LogEvent("Start dodawania PW", vrcDiagnostics);

                // The warehouse is set on the Navireo object before DodajPW is called.
                // Convert.ToInt32 turns a missing io_xwa_id (null) into 0 rather than throwing.
                vrpNavireo.MagazynId = Convert.ToInt32(vrpData["io_xwa_id"]);
                vrdDocumentsManager = vrpNavireo.SuDokumentyManager;
                vrdDocument = vrdDocumentsManager.DodajPW();
                vrdDocument.AutoPrzeliczanie = true;

                // io_datereal arrives as a long and is converted by Cl_Converter. The same value
                // then becomes the warehouse date.
                vrdDocument.DataWystawienia = Cl_Converter.ConvertLongToDateTime(Convert.ToInt64(vrpData["io_datereal"]));
                vrdDocument.DataMagazynowa = vrdDocument.DataWystawienia;
                vrdDocument.Uwagi = Convert.ToString(vrpData["io_note"]);
                // The currency is always PLN. The price level comes from io_tl_id.
                vrdDocument.WalutaSymbol = "PLN";
                vrdDocument.PoziomCenyId = Convert.ToInt32(vrpData["io_tl_id"]);

                Nullable<int> vrlDocumentStatusOnWarehouseReceipt = inMobilusCommon.InMobilusParameters.GetParameterValue<int?>(x => x.DocumentStatusOnWarehouseReceipt);

                // A status is applied only when the parameter is set and non-negative. A null or
                // negative value leaves the document's default status untouched.
                if (vrlDocumentStatusOnWarehouseReceipt != null)
                {
                    if (vrlDocumentStatusOnWarehouseReceipt >= (int?)0)
                    {
                        vrdDocument.StatusDokumentu = (SubiektDokumentStatusEnum)vrlDocumentStatusOnWarehouseReceipt.Value;
                    }
                }

                // A PW category of 0 means none was supplied, so GetCategoryId looks one up on
                // vrcConnection. Any other value is used as is.
                if (vrpCategories.PW == 0)
                    vrdDocument.KategoriaId = GetCategoryId(vrcConnection);
                else
                    vrdDocument.KategoriaId = vrpCategories.PW;


                // Convert.ToString of a missing key returns an empty string, so the recipient and
                // the number extension are set only when a value is present.
                if (!string.IsNullOrEmpty(Convert.ToString(vrpData["io_cu_idrec"])))
                    vrdDocument.OdbiorcaId = Convert.ToInt32(vrpData["io_cu_idrec"]);

                if (!string.IsNullOrEmpty(Convert.ToString(vrpData["io_extension"])))
                    vrdDocument.NumerRozszerzenie = Convert.ToString(vrpData["io_extension"]);

                #region Wczytanie danych dokumentu
                // Reads the lines of mobile document io_id for the device. Each row supplies the
                // product, VAT id, unit, quantity, net price, discount and note.
                SqlCommand vrlCommand = new SqlCommand("sp_mob_DocumentPositionsList");
                vrlCommand.CommandType = CommandType.StoredProcedure;
                vrlCommand.Connection = vrcConnection;
                using (vrlCommand)
                {
                    SqlParameter vrlParameter1 = new SqlParameter("@de_deviceID", SqlDbType.VarChar)
                    { Direction = ParameterDirection.Input, Value = Convert.ToString(vrpData["deviceID"]) };
                    SqlParameter vrlParameter2 = new SqlParameter("@iol_io_id", SqlDbType.Int)
                    { Direction = ParameterDirection.Input, Value = Convert.ToInt32(vrpData["io_id"]) };

                    vrlCommand.Parameters.Add(vrlParameter1);
                    vrlCommand.Parameters.Add(vrlParameter2);

                    using (SqlDataReader vrlReader = vrlCommand.ExecuteReader())
                    {
                        // The positions collection is fetched once and kept in a variable, so the
                        // finally block can release it.
                        vrdPositions = vrdDocument.Pozycje;

                        while (vrlReader.Read())
                        {
                            Int32 vrpProductId;
                            // The flag is reset for every row, so a product skipped on an earlier
                            // row does not carry over.
                            vrlAddPosition = true;

                            vrpProductId = Convert.ToInt32(vrlReader["db_pr_id"]);

                            #region Co my tu sprawdzamy?
                            // The procedure answers through the @exists output, which starts at
                            // -1. Only the value 1 lets the row be added; any other result skips
                            // the row without an error.
                            SqlCommand cmd = new SqlCommand("sp_mob_ProductExistenceCheck");
                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.Connection = vrcConnection;
                            using (cmd)
                            {
                                SqlParameter parameter1 = new SqlParameter("@pr_id", SqlDbType.Int)
                                { Value = vrpProductId };
                                SqlParameter parameter2 = new SqlParameter("@exists", SqlDbType.Int)
                                { Value = -1, Direction = ParameterDirection.Output };

                                cmd.Parameters.Add(parameter1);
                                cmd.Parameters.Add(parameter2);

                                cmd.ExecuteNonQuery();

                                if (Convert.ToInt32(parameter2.Value) == 1)
                                    vrlAddPosition = true;
                                else
                                    vrlAddPosition = false;
                            }
                            #endregion

                            if (vrlAddPosition == true)
                            {
                                #region Jak dodajemy te wszystkie pozycje?
                                // Dodaj normally returns the new position directly. The check
                                // below covers the case where adding one product creates more than
                                // one position.
                                vrdPosition = (SuPozycja)vrdPositions.Dodaj(vrpProductId);

                                // Example: after three rows, vrlMinPositionNumber is 4. If Dodaj
                                // raises Liczba to 5, then 5 > 4, and the loop scans positions 5,
                                // 4 and so on, stopping at the first whose TowarId equals the
                                // product. Positions that do not match are released along the way.
                                if (vrdPositions.Liczba > vrlMinPositionNumber)
                                {
                                    for (Int32 vrpIndex = vrdPositions.Liczba; vrpIndex > 0; vrpIndex--)
                                    {
                                        vrdPosition = (SuPozycja)vrdPositions.Wczytaj(vrpIndex);
                                        if (vrdPosition.TowarId == vrpProductId)
                                            break;
                                        elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(vrdPosition);
                                    }
                                }

                                // For a product of kind 4 the VAT id from the row is not applied.
                                // Every other kind takes db_vat_id.
                                if (Convert.ToInt16(vrdPosition.TowarRodzaj) != 4)
                                    vrdPosition.VatId = Convert.ToInt32(vrlReader["db_vat_id"]);

                                // The unit is assigned before the quantity, because IloscJm is
                                // expressed in that unit.
                                vrdPosition.Jm = Convert.ToString(vrlReader["db_measurementunit"]);
                                vrdPosition.IloscJm = Convert.ToDecimal(vrlReader["db_quantity"]);
                                vrdPosition.CenaNettoPrzedRabatem = Convert.ToDecimal(vrlReader["db_nettvalue"]);
                                vrdPosition.RabatProcent = Convert.ToDecimal(vrlReader["db_discount"]);
                                vrdPosition.Opis = Convert.ToString(vrlReader["db_note"]);

                                #endregion
                            }
                            // Set after every row, including skipped rows. A skipped row leaves
                            // Liczba unchanged, so the threshold stays the same.
                            vrlMinPositionNumber = vrdPositions.Liczba + 1;
                            // Each position is released at the end of its row, so only the
                            // collection is held across iterations.
                            if (vrdPosition != null)
                                elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(vrdPosition);
                            vrdPosition = null;
                        }
                    }
                }
                #endregion

                try
                {
                    Cl_Diagnostics.LogEvent("Sfera liczy", vrcDiagnostics);
                    // The document is recalculated after all lines are in and before the operator
                    // is filled in and the document is saved.
                    vrdDocument.Przelicz();

                    #region Peudo-rejestracja operatora
                    // Wystawil comes from the scalar result of sp_mob_DeviceUserGet for the
                    // device. If no row is returned, ExecuteScalar gives null, which
                    // Convert.ToString turns into an empty string.
                    SqlCommand vrpCmd = new SqlCommand("sp_mob_DeviceUserGet");
                    vrpCmd.CommandType = CommandType.StoredProcedure;
                    vrpCmd.Connection = vrcConnection;
                    using (vrpCmd)
                    {
                        SqlParameter p1 = new SqlParameter("@device_id", SqlDbType.VarChar)
                        { Direction = ParameterDirection.Input, Value = Convert.ToString(vrpData["deviceID"]) };
                        vrpCmd.Parameters.Add(p1);
                        vrdDocument.Wystawil = Convert.ToString(vrpCmd.ExecuteScalar());
                    }
                    #endregion

                    // A simulated save runs first, then the real Zapisz. If either throws, the
                    // catch further down closes the document and rethrows.
                    vrdDocument.ZapiszSymulacja();
                    vrdDocument.Zapisz();
                    // DocumentNumberCheck compares the mobile full number io_nrful with the saved
                    // Numer. The mobile-side updates happen only when it returns true.
                    Cl_Diagnostics.LogEvent("Policzone, zapisane, sprawdzamy numer", vrcDiagnostics);
                    //Sprawdzenie, czy numer dokumentu na bazie mobilnej jest taki sam jak numer dokumentu w tzw. systemie (BD / sfera)

                    if (DocumentNumberCheck(Convert.ToString(vrpData["io_nrful"]), Convert.ToInt32(vrdDocument.Numer)))
                    {
                        #region Aktualizacja wystąpień
                        // Both stored procedures are enlisted in this named transaction. Zamknij
                        // is called before Commit inside the same try, so a failure while closing
                        // also rolls back the mobile changes.
                        using (SqlTransaction vrlTransaction = vrcConnection.BeginTransaction("inMobilusDocumentFinish"))
                        {
                            try
                            {
                                #region Usuwanie wystąpień z aktualizacji
                                // Removes the mobile-side positions of document io_id for this
                                // device. They have now been carried into the saved document.
                                SqlCommand cmd = new SqlCommand("sp_mob_DocumentPositionsDelete");
                                cmd.CommandType = CommandType.StoredProcedure;
                                cmd.Connection = vrcConnection;
                                cmd.Transaction = vrlTransaction;
                                using (cmd)
                                {
                                    SqlParameter parameter1 = new SqlParameter("@device_id", SqlDbType.VarChar)
                                    { Direction = ParameterDirection.Input, Value = Convert.ToString(vrpData["deviceID"]) };

                                    SqlParameter parameter2 = new SqlParameter("@io_id", SqlDbType.Int)
                                    { Direction = ParameterDirection.Input, Value = Convert.ToInt32(vrpData["io_id"]) };

                                    cmd.Parameters.Add(parameter1);
                                    cmd.Parameters.Add(parameter2);

                                    cmd.ExecuteNonQuery();
                                }


                                #endregion

                                #region Historia dokumentu
                                // Records the link between the device, the saved document's
                                // Identyfikator and the mobile io_id. It passes document type 10
                                // and the mobile timestamp unchanged as a BigInt.
                                SqlCommand command = new SqlCommand("sp_mob_DocumentHistoryAdd");
                                command.CommandType = CommandType.StoredProcedure;
                                command.Connection = vrcConnection;
                                command.Transaction = vrlTransaction;
                                using (command)
                                {
                                    SqlParameter parameter1 = new SqlParameter("@device_id", SqlDbType.VarChar)
                                    { Direction = ParameterDirection.Input, Value = Convert.ToString(vrpData["deviceID"]) };

                                    SqlParameter parameter2 = new SqlParameter("@dok_id", SqlDbType.Int)
                                    { Direction = ParameterDirection.Input, Value = Convert.ToInt32(vrdDocument.Identyfikator) };

                                    SqlParameter parameter3 = new SqlParameter("@io_id", SqlDbType.Int)
                                    { Direction = ParameterDirection.Input, Value = Convert.ToInt32(vrpData["io_id"]) };

                                    SqlParameter parameter4 = new SqlParameter("@doc_type", SqlDbType.Int)
                                    { Value = 10 };

                                    SqlParameter parameter5 = new SqlParameter("@mobtimestamp", SqlDbType.BigInt)
                                    { Value = vrpData["io_timestamp"] };

                                    command.Parameters.Add(parameter1);
                                    command.Parameters.Add(parameter2);
                                    command.Parameters.Add(parameter3);
                                    command.Parameters.Add(parameter4);
                                    command.Parameters.Add(parameter5);

                                    command.ExecuteNonQuery();
                                }

                                #endregion

                                #region Aktualizacja Documents.siId i Documents.sfNumber

                                // The caller receives the system id, the full system number, the
                                // mobile id, and the status as the enum value rather than an int.
                                vrlReturn.Add("io_idsys", Convert.ToInt32(vrdDocument.Identyfikator));
                                vrlReturn.Add("io_nrful", vrdDocument.NumerPelny);
                                vrlReturn.Add("io_id", Convert.ToInt32(vrpData["io_id"]));
                                vrlReturn.Add("io_status", vrdDocument.StatusDokumentu);
                                #endregion

                                vrdDocument.Zamknij();
                                vrlTransaction.Commit();
                            }
                            catch (Exception vrpException)
                            {
                                // After the rollback, the already saved document is deleted with
                                // Usun(false), so neither side keeps a result. The original
                                // message is appended to the one thrown.
                                vrlTransaction.Rollback();
                                vrdDocument.Usun(false);
                                if (vrdDocument != null)
                                {
                                    elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(vrdDocument);
                                    vrdDocument = null;
                                }
                                throw new Exception("Wystąpił błąd w transakcji zapisu. Spróbuj ponownie." + Environment.NewLine + vrpException.Message);
                            }
                        }

                        #endregion
                    }
                    else
                    {
                        // The message shows both numbers so the mismatch can be traced. The saved
                        // document is deleted before the exception is thrown.
                        string vrpMsg = ("Nie można dodać dokumentu z powodu zaburzenia numeracji.\r\n"
                            + "Numer dokumentu inMobilus: " + Convert.ToString(vrpData["io_nrful"])
                            + "\r\nNumer dokumentu w systemie: " + Convert.ToString(vrdDocument.NumerPelny)
                            + "\r\nProszę zgłosić się do firmy w celu poprawy w systemie sprzedaży.");
                        vrdDocument.Usun(false);
                        if (vrdDocument != null)
                        {
                            elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(vrdDocument);
                            vrdDocument = null;
                        }
                        throw new System.Exception(vrpMsg);
                    }
                }
                catch
                {
                    // When a branch above has already deleted and nulled the document, Zamknij is
                    // skipped. Otherwise the document is closed, and in both cases the same
                    // exception is rethrown.
                    if (vrdDocument != null)
                    {
                        vrdDocument.Zamknij();
                        throw;
                    }
                    throw;
                }
                // Reached only when the transaction committed and the return table was filled.
                Cl_Diagnostics.LogEvent("Wychodzimy z dodawania PW", vrcDiagnostics);
                return vrlReturn;
            }
            catch (Exception vrpException)
            {
                // Every failure is logged through Cl_Diagnostics and Cl_ErrorLog, then passed on
                // to the caller.
                Cl_Diagnostics.LogEvent("Wychodzimy z dodawania PW catch", vrcDiagnostics);
                Cl_ErrorLog.LogError(vrpException, false);
                throw vrpException;
            }
            finally
            {
                // Releases each COM object that has not already been released and nulled. On
                // success the document was closed by Zamknij but is still released here.
                if (vrdDocument != null)
                {
                    elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(vrdDocument);
                    vrdDocument = null;
                }
                if (vrdDocumentsManager != null)
                {
                    elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(vrdDocumentsManager);
                    vrdDocumentsManager = null;
                }
                if (vrdPositions != null)
                {
                    elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(vrdPositions);
                    vrdPositions = null;
                }
                if (vrdPosition != null)
                {
                    elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(vrdPosition);
                    vrdPosition = null;
                }
            }
        }
    }
}
