/*
 * Creates a Subiekt warehouse receipt (PW) through the Sfera object model from a mobile document,
 * saves it, and then finishes the mobile side. Header fields come from the vrpData Hashtable.
 * Position rows come from sp_mob_DocumentPositionsList, and each product is checked with
 * sp_mob_ProductExistenceCheck before it is added. After Przelicz, ZapiszSymulacja and Zapisz, the
 * saved number is compared with the mobile number, and only on a match are the mobile positions
 * deleted and a history row written in one SQL transaction. All commands share the class members
 * vrcConnection and vrcDiagnostics, and every Sfera object is released in the finally block
 * whichever way the method exits.
 */
namespace eltaVio.Buisness
{
    using inMobilus.Common;
    using inMobilus.Common.Common;
    using eltaVio.Entity;
    using eltaVio.Utilities;
    using InsERT;
    using Microsoft.CSharp.RuntimeBinder;
    using MobileBase.Utilities;
    using elmeTia.Utilities.Sphere;
    using System;
    using System.Collections;
    using System.Data;
    using System.Data.SqlClient;
    using System.Linq.Expressions;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    internal partial class ClM_Document
    {
        /// <summary>
        /// Returns a Hashtable with exactly four keys (io_idsys, io_nrful, io_id, io_status),
        /// because its only return follows a committed transaction. Every other path logs the error
        /// and throws. A vrpCategories.PW value of 0 means no category is configured, and
        /// GetCategoryId is used instead.
        /// </summary>
        internal static Hashtable SubiektWarehouseRevenueAdd(Cl_Sphere vrpSfera, Hashtable vrpData, ClE_DocCategories vrpCategories)
        {
            // These Sfera references are declared outside the try so the finally block can release
            // whatever was acquired, even when an exception leaves the method partway through.
            SuDokument document = null;
            SuDokumentyManager manager = null;
            SuPozycja item = null;
            SuPozycje positions = null;
            Hashtable result = new Hashtable();
            // Expected position count plus one. After each row it is reset to Liczba + 1, so
            // Liczba > expectedPositionCount only when one Dodaj call produced more than one
            // position.
            int expectedPositionCount = 1;
            try
            {
                Cl_Diagnostics.LogEvent("Start dodawania PW", vrcDiagnostics);
                // MagazynId is set on the Subiekt object before DodajPW, so the warehouse from
                // io_xwa_id is already in place when the document is created.
                vrpSfera.Subiekt.MagazynId = Convert.ToInt32(vrpData["io_xwa_id"]);
                manager = vrpSfera.Subiekt.SuDokumentyManager;
                document = manager.DodajPW();
                document.AutoPrzeliczanie = true;
                // io_datereal arrives as a long and is converted by Cl_Converter. The same value
                // is then copied into the warehouse date, so both dates are always equal.
                document.DataWystawienia = Cl_Converter.ConvertLongToDateTime(Convert.ToInt64(vrpData["io_datereal"]));
                document.DataMagazynowa = document.DataWystawienia;
                document.Uwagi = Convert.ToString(vrpData["io_note"]);
                document.WalutaSymbol = "PLN";
                document.PoziomCenyId = Convert.ToInt32(vrpData["io_tl_id"]);
                int? parameterValue = inMobilusCommon.InMobilusParameters.GetParameterValue<int?>(x => x.DocumentStatusOnWarehouseReceipt);
                // A missing parameter (null) or a negative one, such as -1, leaves the status that
                // DodajPW gave the document. Only values of 0 or more are cast to the status enum.
                if (parameterValue.HasValue && (parameterValue.GetValueOrDefault() >= 0))
                {
                    document.StatusDokumentu = (SubiektDokumentStatusEnum)parameterValue.Value;
                }
                if (vrpCategories.PW == 0)
                {
                    document.KategoriaId = GetCategoryId(vrcConnection);
                }
                else
                {
                    document.KategoriaId = vrpCategories.PW;
                }
                // Convert.ToString returns an empty string for null or DBNull, so a missing
                // io_cu_idrec leaves OdbiorcaId unset rather than failing in Convert.ToInt32.
                if (!string.IsNullOrEmpty(Convert.ToString(vrpData["io_cu_idrec"])))
                {
                    document.OdbiorcaId = Convert.ToInt32(vrpData["io_cu_idrec"]);
                }
                if (!string.IsNullOrEmpty(Convert.ToString(vrpData["io_extension"])))
                {
                    document.NumerRozszerzenie = Convert.ToString(vrpData["io_extension"]);
                }
                // The mobile positions are selected by device ID and mobile document id io_id. The
                // same pair is later passed to sp_mob_DocumentPositionsDelete.
                using (SqlCommand positionsCommand = new SqlCommand("sp_mob_DocumentPositionsList"))
                {
                    positionsCommand.CommandType = CommandType.StoredProcedure;
                    positionsCommand.Connection = vrcConnection;
                    SqlParameter deviceIdParameter = new SqlParameter("@de_deviceID", SqlDbType.VarChar) {
                        Direction = ParameterDirection.Input,
                        Value = Convert.ToString(vrpData["deviceID"])
                    };
                    SqlParameter documentIdParameter = new SqlParameter("@iol_io_id", SqlDbType.Int) {
                        Direction = ParameterDirection.Input,
                        Value = Convert.ToInt32(vrpData["io_id"])
                    };
                    positionsCommand.Parameters.Add(deviceIdParameter);
                    positionsCommand.Parameters.Add(documentIdParameter);
                    using (SqlDataReader reader = positionsCommand.ExecuteReader())
                    {
                        // The collection is kept in the outer variable so the finally block
                        // releases it.
                        positions = document.Pozycje;
                        while (reader.Read())
                        {
                            int productId;
                            bool productExists = true;
                            productId = Convert.ToInt32(reader["db_pr_id"]);
                            // A separate procedure call per row reports through the @exists output
                            // parameter, which is preset to -1. Only a returned 1 counts as
                            // existing, so any other value skips the row without adding a
                            // position.
                            using (SqlCommand existenceCommand = new SqlCommand("sp_mob_ProductExistenceCheck"))
                            {
                                existenceCommand.CommandType = CommandType.StoredProcedure;
                                existenceCommand.Connection = vrcConnection;
                                SqlParameter productIdParameter = new SqlParameter("@pr_id", SqlDbType.Int) {
                                    Value = productId
                                };
                                SqlParameter existsParameter = new SqlParameter("@exists", SqlDbType.Int) {
                                    Value = -1,
                                    Direction = ParameterDirection.Output
                                };
                                existenceCommand.Parameters.Add(productIdParameter);
                                existenceCommand.Parameters.Add(existsParameter);
                                existenceCommand.ExecuteNonQuery();
                                if (Convert.ToInt32(existsParameter.Value) == 1)
                                {
                                    productExists = true;
                                }
                                else
                                {
                                    productExists = false;
                                }
                            }
                            // For a skipped row item stays null, since it is cleared at the end of
                            // every iteration. The release below is then skipped, but
                            // expectedPositionCount is still reset.
                            if (productExists)
                            {
                                item = positions.Dodaj(productId);
                                // When Dodaj added extra positions, the returned item may not be
                                // the line for this product. The search walks back from index
                                // Liczba to 1 until TowarId matches and releases each
                                // non-matching position. If nothing matches, item ends as the
                                // position read at index 1.
                                if (positions.Liczba > expectedPositionCount)
                                {
                                    int positionIndex = positions.Liczba;
                                    while (positionIndex > 0)
                                    {
                                        item = positions.Wczytaj(positionIndex);
                                        if (item.TowarId == productId)
                                        {
                                            break;
                                        }
                                        elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(item);
                                        positionIndex--;
                                    }
                                }
                                // VatId is taken from the row only when TowarRodzaj is not 4.
                                // Unit, quantity, net price before discount, discount percent and
                                // note are set for every added position.
                                if (Convert.ToInt16(item.TowarRodzaj) != 4)
                                {
                                    item.VatId = Convert.ToInt32(reader["db_vat_id"]);
                                }
                                item.Jm = Convert.ToString(reader["db_measurementunit"]);
                                item.IloscJm = Convert.ToDecimal(reader["db_quantity"]);
                                item.CenaNettoPrzedRabatem = Convert.ToDecimal(reader["db_nettvalue"]);
                                item.RabatProcent = Convert.ToDecimal(reader["db_discount"]);
                                item.Opis = Convert.ToString(reader["db_note"]);
                            }
                            // Worked example: the counter starts at 1. The first Dodaj gives
                            // Liczba 1, which is not greater than 1, so the returned item is used,
                            // and the counter becomes 2. If the next Dodaj brings Liczba to 3,
                            // then 3 > 2 and the backward search runs.
                            expectedPositionCount = positions.Liczba + 1;
                            // Releasing the position on every row keeps Sfera references from
                            // piling up over a long document. Positions skipped in the search were
                            // already released inside the loop.
                            if (item != null)
                            {
                                elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(item);
                            }
                            item = null;
                        }
                    }
                }
                // Any failure from here on reaches the catch below. There, a document still held
                // is closed with Zamknij before the exception is rethrown to the outer catch,
                // which logs it.
                try
                {
                    Cl_Diagnostics.LogEvent("Sfera liczy", vrcDiagnostics);
                    // Przelicz runs before saving. Wystawil takes the scalar returned by
                    // sp_mob_DeviceUserGet for the device, and a null result becomes an empty
                    // string.
                    document.Przelicz();
                    using (SqlCommand userCommand = new SqlCommand("sp_mob_DeviceUserGet"))
                    {
                        userCommand.CommandType = CommandType.StoredProcedure;
                        userCommand.Connection = vrcConnection;
                        SqlParameter userDeviceIdParameter = new SqlParameter("@device_id", SqlDbType.VarChar) {
                            Direction = ParameterDirection.Input,
                            Value = Convert.ToString(vrpData["deviceID"])
                        };
                        userCommand.Parameters.Add(userDeviceIdParameter);
                        document.Wystawil = Convert.ToString(userCommand.ExecuteScalar());
                    }
                    // ZapiszSymulacja runs before the real Zapisz. After Zapisz, document.Numer is
                    // read to check it against the mobile number io_nrful.
                    document.ZapiszSymulacja();
                    document.Zapisz();
                    Cl_Diagnostics.LogEvent("Policzone, zapisane, sprawdzamy numer", vrcDiagnostics);
                    // On a mismatch, the else branch deletes the saved document with Usun(false),
                    // releases it and sets it to null before throwing. The inner catch then skips
                    // Zamknij, and the finally block skips the release.
                    if (DocumentNumberCheck(Convert.ToString(vrpData["io_nrful"]), Convert.ToInt32(document.Numer)))
                    {
                        // Deleting the mobile positions and adding the history row share one SQL
                        // transaction, so both happen or neither does. The Subiekt document was
                        // saved by Zapisz outside this transaction, so on failure it is removed
                        // with Usun(false) instead.
                        using (SqlTransaction transaction = vrcConnection.BeginTransaction("inMobilusDocumentFinish"))
                        {
                            try
                            {
                                SqlParameter deleteDeviceIdParameter;
                                SqlParameter deleteDocumentIdParameter;
                                SqlParameter historyDeviceIdParameter;
                                SqlParameter erpDocumentIdParameter;
                                SqlParameter historyDocumentIdParameter;
                                SqlParameter docTypeParameter;
                                using (SqlCommand positionsDeleteCommand = new SqlCommand("sp_mob_DocumentPositionsDelete"))
                                {
                                    positionsDeleteCommand.CommandType = CommandType.StoredProcedure;
                                    positionsDeleteCommand.Connection = vrcConnection;
                                    // SqlCommand requires Transaction to be set when its
                                    // connection has a pending local transaction, otherwise
                                    // ExecuteNonQuery throws. Both commands in this block set it
                                    // for that reason.
                                    positionsDeleteCommand.Transaction = transaction;
                                    deleteDeviceIdParameter = new SqlParameter("@device_id", SqlDbType.VarChar) {
                                        Direction = ParameterDirection.Input,
                                        Value = Convert.ToString(vrpData["deviceID"])
                                    };
                                    deleteDocumentIdParameter = new SqlParameter("@io_id", SqlDbType.Int) {
                                        Direction = ParameterDirection.Input,
                                        Value = Convert.ToInt32(vrpData["io_id"])
                                    };
                                    positionsDeleteCommand.Parameters.Add(deleteDeviceIdParameter);
                                    positionsDeleteCommand.Parameters.Add(deleteDocumentIdParameter);
                                    positionsDeleteCommand.ExecuteNonQuery();
                                }
                                using (SqlCommand historyCommand = new SqlCommand("sp_mob_DocumentHistoryAdd"))
                                {
                                    historyCommand.CommandType = CommandType.StoredProcedure;
                                    historyCommand.Connection = vrcConnection;
                                    historyCommand.Transaction = transaction;
                                    historyDeviceIdParameter = new SqlParameter("@device_id", SqlDbType.VarChar) {
                                        Direction = ParameterDirection.Input,
                                        Value = Convert.ToString(vrpData["deviceID"])
                                    };
                                    // The history row links the Subiekt identifier of the
                                    // just-saved document to the mobile io_id and device.
                                    erpDocumentIdParameter = new SqlParameter("@dok_id", SqlDbType.Int) {
                                        Direction = ParameterDirection.Input,
                                        Value = Convert.ToInt32(document.Identyfikator)
                                    };
                                    historyDocumentIdParameter = new SqlParameter("@io_id", SqlDbType.Int) {
                                        Direction = ParameterDirection.Input,
                                        Value = Convert.ToInt32(vrpData["io_id"])
                                    };
                                    docTypeParameter = new SqlParameter("@doc_type", SqlDbType.Int) {
                                        Value = 10
                                    };
                                    // io_timestamp is passed as stored in vrpData, without
                                    // conversion, as a BigInt.
                                    SqlParameter timestampParameter = new SqlParameter("@mobtimestamp", SqlDbType.BigInt) {
                                        Value = vrpData["io_timestamp"]
                                    };
                                    historyCommand.Parameters.Add(historyDeviceIdParameter);
                                    historyCommand.Parameters.Add(erpDocumentIdParameter);
                                    historyCommand.Parameters.Add(historyDocumentIdParameter);
                                    historyCommand.Parameters.Add(docTypeParameter);
                                    historyCommand.Parameters.Add(timestampParameter);
                                    historyCommand.ExecuteNonQuery();
                                }
                                // The result is filled only after both SQL steps succeed. It
                                // combines values from the saved document (identifier, full
                                // number, status) with the mobile io_id.
                                result.Add("io_idsys", Convert.ToInt32(document.Identyfikator));
                                result.Add("io_nrful", document.NumerPelny);
                                result.Add("io_id", Convert.ToInt32(vrpData["io_id"]));
                                result.Add("io_status", document.StatusDokumentu);
                                // Zamknij is called before Commit, so the document is closed while
                                // the transaction is still open.
                                document.Zamknij();
                                transaction.Commit();
                            }
                            catch (Exception exception)
                            {
                                // Rollback undoes the position deletion and history row. The saved
                                // document is then removed, released and set to null so that the
                                // outer handlers skip it. The new exception carries only the
                                // original message text.
                                transaction.Rollback();
                                document.Usun(false);
                                if (document != null)
                                {
                                    elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(document);
                                    document = null;
                                }
                                throw new Exception("Wystąpił błąd w transakcji zapisu. Spróbuj ponownie." + Environment.NewLine + exception.Message);
                            }
                        }
                    }
                    else
                    {
                        string message = "Nie można dodać dokumentu z powodu zaburzenia numeracji.\r\nNumer dokumentu inMobilus: " + Convert.ToString(vrpData["io_nrful"]) + "\r\nNumer dokumentu w systemie: " + Convert.ToString(document.NumerPelny) + "\r\nProszę zgłosić się do firmy w celu poprawy w systemie sprzedaży.";
                        document.Usun(false);
                        if (document != null)
                        {
                            elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(document);
                            document = null;
                        }
                        throw new Exception(message);
                    }
                }
                catch
                {
                    // The null check separates the failures that still hold an open document,
                    // which get Zamknij, from the number-mismatch and transaction paths, which
                    // have already deleted and released it.
                    if (document != null)
                    {
                        document.Zamknij();
                        throw;
                    }
                    throw;
                }
                // This is reached only after a successful commit.
                Cl_Diagnostics.LogEvent("Wychodzimy z dodawania PW", vrcDiagnostics);
                return result;
            }
            catch (Exception importException)
            {
                // Every failure, including those rethrown by the inner handlers, is logged here
                // before it leaves the method.
                Cl_Diagnostics.LogEvent("Wychodzimy z dodawania PW catch", vrcDiagnostics);
                Cl_ErrorLog.LogError(importException, false);
                // throw importException resets the stack trace. The error log call above records
                // the original exception.
                throw importException;
            }
            finally
            {
                // The release order is document, manager, positions, item. References that were
                // already released and set to null on an error path are skipped by the null
                // checks.
                if (document != null)
                {
                    elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(document);
                    document = null;
                }
                if (manager != null)
                {
                    elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(manager);
                    manager = null;
                }
                if (positions != null)
                {
                    elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(positions);
                    positions = null;
                }
                if (item != null)
                {
                    elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(item);
                    item = null;
                }
            }
        }
    }
}
