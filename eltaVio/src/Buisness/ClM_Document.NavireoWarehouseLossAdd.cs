/*
 * Creates an RW document in Navireo from one mobile document held in a Hashtable. It adds one
 * position for each product row that sp_mob_DocumentPositionsList returns for the device and
 * mobile document id, skipping products that do not exist in the system. The header is filled from
 * vrpData, then the document is recalculated, saved and checked against the mobile number before
 * it is closed. Only when the numbers match does a SQL transaction delete the staged positions,
 * write a history row and commit, returning the system id, full number and status. If the
 * calculate-and-save block throws while Navireo reports missing positions, an "incomplete" result
 * listing them is returned instead of an exception. Every COM object obtained here is released in
 * the finally block.
 */
using eltaVio.Entity;
using eltaVio.Utilities;
using MobileBase.Utilities;
using System;
using System.Collections;

namespace eltaVio.Buisness
{
    partial class ClM_Document
    {
        /// <summary>
        /// Metoda odpowiedzialna za dodawanie dokumentu RW do sfery.
        /// </summary>
        /// <param name="vrpNavireo">Komponent Navireo</param>
        /// <param name="vrpData">Dane</param>
        /// <param name="vrpCategories">Kategorie</param>
        /// <returns>Dane wynikowe dokumentu</returns>
        internal static Hashtable NavireoWarehouseLossAdd(InsERT.Navireo vrpNavireo, Hashtable vrpData, ClE_DocCategories vrpCategories)
        {
            // All Navireo COM references are declared outside the try so the finally block can
            // release whichever of them were obtained before a failure; each one is set to null
            // after release so it is never released twice.
            InsERT.SuDokument vlNavireoDocument = null;
            InsERT.SuDokumentyManager vlSuDokumentyManager = null;
            InsERT.SuPozycja vlSuPozycja = null;
            InsERT.SuPozycje vlSuPozycje = null;
            InsERT.SuBraki vlSuBraki = null;
            InsERT.SuBrak vlSuBrak = null;
            // Stays empty until the transaction succeeds or the missing-positions path fills it,
            // so a normal return always carries one of those two shapes.
            Hashtable vlHsOutput = new Hashtable();
            // Count of positions seen so far plus one, starting at 1 because the Navireo
            // collection is 1-based. Comparing it with Liczba after Dodaj shows whether more than
            // one position appeared for a row.
            int vlFirstIndex = 1;

            try
            {
                Cl_Diagnostics.LogEvent("Start dodawania RW", vrcDiagnostics);

                // The warehouse is set on the Navireo component before DodajRW, so the new
                // document is created for the warehouse given by io_xwa_id.
                vrpNavireo.MagazynId = Convert.ToInt32(vrpData["io_xwa_id"]);
                vlSuDokumentyManager = vrpNavireo.SuDokumentyManager;
                vlNavireoDocument = vlSuDokumentyManager.DodajRW();

                // Turning on automatic recalculation lets the position prices and discounts set
                // below update the document totals as they are written.
                vlNavireoDocument.AutoPrzeliczanie = true;
                // The issue date comes from a numeric value converted by Cl_Converter, and the
                // warehouse date is copied from it, so both dates are always equal.
                vlNavireoDocument.DataWystawienia = Cl_Converter.ConvertLongToDateTime(Convert.ToInt64(vrpData["io_datereal"]));
                vlNavireoDocument.DataMagazynowa = vlNavireoDocument.DataWystawienia;
                vlNavireoDocument.Uwagi = Convert.ToString(vrpData["io_note"]);
                vlNavireoDocument.WalutaSymbol = "PLN";
                vlNavireoDocument.PoziomCenyId = Convert.ToInt32(vrpData["io_tl_id"]);

                // The status comes from a global inMobilus parameter. It is applied only when the
                // parameter is set and not negative; otherwise Navireo keeps its default status.
                // The integer is cast straight to SubiektDokumentStatusEnum without a range check.
                int? vlDocumentStatusOnDeliveryNote = inMobilus.Common.Common.inMobilusCommon.InMobilusParameters.GetParameterValue(x => x.DocumentStatusOnDeliveryNote);
                if (vlDocumentStatusOnDeliveryNote.HasValue && vlDocumentStatusOnDeliveryNote >= 0)
                {
                    vlNavireoDocument.StatusDokumentu = (InsERT.SubiektDokumentStatusEnum)vlDocumentStatusOnDeliveryNote.Value;
                }

                // A category of 0 in vrpCategories means none is configured for RW, so
                // GetCategoryId is asked to find one on the shared connection.
                if (vrpCategories.RW == 0)
                {
                    vlNavireoDocument.KategoriaId = GetCategoryId(vrcConnection);
                }
                else
                {
                    vlNavireoDocument.KategoriaId = vrpCategories.RW;
                }

                // Convert.ToString turns a missing key or a null value into an empty string, so
                // the recipient and number extension are set only when the mobile data actually
                // holds a value.
                if (!string.IsNullOrEmpty(Convert.ToString(vrpData["io_cu_idrec"])))
                {
                    vlNavireoDocument.OdbiorcaId = Convert.ToInt32(vrpData["io_cu_idrec"]);
                }
                if (!string.IsNullOrEmpty(Convert.ToString(vrpData["io_extension"])))
                {
                    vlNavireoDocument.NumerRozszerzenie = Convert.ToString(vrpData["io_extension"]);
                }

                // Reads the staged positions for this device and mobile document. The reader stays
                // open while a second command runs on the same vrcConnection for each row.
                using (System.Data.SqlClient.SqlCommand vlQuery = new System.Data.SqlClient.SqlCommand("sp_mob_DocumentPositionsList"))
                {
                    vlQuery.CommandType = System.Data.CommandType.StoredProcedure;
                    vlQuery.Connection = vrcConnection;

                    System.Data.SqlClient.SqlParameter vlParam1 = new System.Data.SqlClient.SqlParameter("@de_deviceID", System.Data.SqlDbType.VarChar)
                    {
                        Direction = System.Data.ParameterDirection.Input,
                        Value = Convert.ToString(vrpData["deviceID"])
                    };
                    System.Data.SqlClient.SqlParameter vlParam2 = new System.Data.SqlClient.SqlParameter("@iol_io_id", System.Data.SqlDbType.Int)
                    {
                        Direction = System.Data.ParameterDirection.Input,
                        Value = Convert.ToInt32(vrpData["io_id"])
                    };

                    vlQuery.Parameters.Add(vlParam1);
                    vlQuery.Parameters.Add(vlParam2);

                    using (System.Data.SqlClient.SqlDataReader vlResult = vlQuery.ExecuteReader())
                    {

                        // The positions collection is kept in a method-level variable so the
                        // finally block releases it even if a row fails.
                        vlSuPozycje = vlNavireoDocument.Pozycje;

                        while (vlResult.Read())
                        {
                            // vlInt holds the product id of the current row, and vlBool holds
                            // whether that product exists in the system.
                            int vlInt;
                            bool vlBool = true;

                            vlInt = Convert.ToInt32(vlResult["db_pr_id"]);

                            //Flaga istnieji towaru na serwerze
                            //Sprawdzenie czy istnieje towar w bazie
                            using (System.Data.SqlClient.SqlCommand vlQueryExistsCheck = new System.Data.SqlClient.SqlCommand("sp_mob_ProductExistenceCheck"))
                            {
                                vlQueryExistsCheck.CommandType = System.Data.CommandType.StoredProcedure;
                                vlQueryExistsCheck.Connection = vrcConnection;

                                System.Data.SqlClient.SqlParameter vlParam5 = new System.Data.SqlClient.SqlParameter("@pr_id", System.Data.SqlDbType.Int)
                                {
                                    Value = vlInt
                                };
                                // The output parameter starts at -1. Any returned value other than
                                // 1 marks the product as absent, and the row is skipped without
                                // adding a position.
                                System.Data.SqlClient.SqlParameter vlParam6 = new System.Data.SqlClient.SqlParameter("@exists", System.Data.SqlDbType.Int)
                                {
                                    Value = (-1),
                                    Direction = System.Data.ParameterDirection.Output
                                };

                                vlQueryExistsCheck.Parameters.Add(vlParam5);
                                vlQueryExistsCheck.Parameters.Add(vlParam6);

                                //Flag dla sprawdzenia czy istnieje towar w navireo
                                vlQueryExistsCheck.ExecuteNonQuery();
                                if (Convert.ToInt32(vlParam6.Value) == 1)
                                {
                                    //Towar identyfikowany po ID istnieje w sferze
                                    vlBool = true;
                                }
                                else
                                {
                                    //Towar identyfikowany po ID NIE istnieje w sferze
                                    vlBool = false;
                                }
                            }

                            // Rows whose product is absent add nothing to the document and leave
                            // no trace in the result; they are dropped silently.
                            if (vlBool)//flag === true
                            {
                                //Dodawanie pozycji
                                vlSuPozycja = (InsERT.SuPozycja)vlSuPozycje.Dodaj(vlInt);

                                // Dodaj can return a position that is not the one holding this
                                // product, for example when the product is merged. This walks
                                // backwards from the last position to find a position
                                // with the same TowarId. Each non-matching position is released as
                                // it is passed over. If nothing matches, vlSuPozycja is left
                                // pointing at the released position 1.
                                if (vlSuPozycje.Liczba > vlFirstIndex)//kolekcja zaczyna sie od 1
                                {
                                    for (int i = vlSuPozycje.Liczba; i > 0; i--)
                                    {
                                        vlSuPozycja = (InsERT.SuPozycja)vlSuPozycje.Wczytaj(i);
                                        if (vlSuPozycja.TowarId == vlInt)
                                        {
                                            //Znaleziono towar - przerwanie przeszukiwania
                                            break;
                                        }
                                        //Zwalniamy tymczasowy obiekt, poniewaz nie bedzie juz wiecej uzywany
                                        elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(vlSuPozycja);
                                    }
                                }

                                // The VAT rate is written only when the product kind is not 4; for
                                // kind 4 the VAT chosen by Navireo stays in place.
                                if (Convert.ToInt16(vlSuPozycja.TowarRodzaj) != 4)
                                {
                                    vlSuPozycja.VatId = Convert.ToInt32(vlResult["db_vat_id"]);
                                }
                                // Unit, quantity, net price before discount, discount percent and
                                // note are copied straight from the staged row. Because
                                // AutoPrzeliczanie is on, each assignment can recalculate the
                                // position.
                                vlSuPozycja.Jm = Convert.ToString(vlResult["db_measurementunit"]);
                                vlSuPozycja.IloscJm = Convert.ToDecimal(vlResult["db_quantity"]);
                                vlSuPozycja.CenaNettoPrzedRabatem = Convert.ToDecimal(vlResult["db_nettvalue"]);
                                vlSuPozycja.RabatProcent = Convert.ToDecimal(vlResult["db_discount"]);
                                vlSuPozycja.Opis = Convert.ToString(vlResult["db_note"]);
                            }
                            // Updated after every row, including skipped ones. For a skipped row
                            // Liczba is unchanged, so the value stays the same.
                            vlFirstIndex = vlSuPozycje.Liczba + 1;

                            // The position is released at the end of each row and nulled, so the
                            // finally block sees null unless the loop failed partway through a
                            // row.
                            if (vlSuPozycja != null)
                            {
                                elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(vlSuPozycja);
                            }
                            vlSuPozycja = null;
                        }
                    }
                }

                //Obliczanie dokumentu
                try
                {
                    Cl_Diagnostics.LogEvent("Sfera liczy", vrcDiagnostics);
                    // Recalculation, the user lookup and both saves run inside this inner try. An
                    // exception from any of them reaches the catch below, which checks
                    // PozycjeBrakujace before deciding whether to rethrow.
                    vlNavireoDocument.Przelicz();

                    using (System.Data.SqlClient.SqlCommand vlQueryGetUser = new System.Data.SqlClient.SqlCommand("sp_mob_DeviceUserGet"))
                    {
                        vlQueryGetUser.CommandType = System.Data.CommandType.StoredProcedure;
                        vlQueryGetUser.Connection = vrcConnection;

                        System.Data.SqlClient.SqlParameter vlParam3 = new System.Data.SqlClient.SqlParameter("@device_id", System.Data.SqlDbType.VarChar)
                        {
                            Direction = System.Data.ParameterDirection.Input,
                            Value = Convert.ToString(vrpData["deviceID"])
                        };

                        vlQueryGetUser.Parameters.Add(vlParam3);
                        // The issuing user is the scalar returned for the device id.
                        // Convert.ToString turns a null result into an empty string.
                        vlNavireoDocument.Wystawil = Convert.ToString(vlQueryGetUser.ExecuteScalar());
                    }

                    //Zapis roboczy dokumentu
                    vlNavireoDocument.ZapiszSymulacja();
                    // ZapiszSymulacja runs before Zapisz, so a failure there stops the real save.
                    // After Zapisz, Numer and NumerPelny are available for the number check.
                    vlNavireoDocument.Zapisz();

                    Cl_Diagnostics.LogEvent("Policzone, zapisane, sprawdzamy numer", vrcDiagnostics);

                    // The mobile full number (io_nrful) is compared with the number Navireo
                    // assigned. Only when DocumentNumberCheck returns true does finalisation
                    // continue; otherwise the saved document is deleted.
                    if (DocumentNumberCheck(Convert.ToString(vrpData["io_nrful"]), Convert.ToInt32(vlNavireoDocument.Numer)))
                    {
                        // Both cleanup commands are enlisted in this transaction on vrcConnection.
                        // Zamknij is called before Commit, so a failure while closing also rolls
                        // back the SQL changes.
                        using (System.Data.SqlClient.SqlTransaction vlTransactionDocument = vrcConnection.BeginTransaction("inMobilusDocumentFinish"))
                        {
                            try
                            {
                                //Usuwanie danych z listy
                                using (System.Data.SqlClient.SqlCommand vlQuery = new System.Data.SqlClient.SqlCommand("sp_mob_DocumentPositionsDelete"))
                                {
                                    vlQuery.CommandType = System.Data.CommandType.StoredProcedure;
                                    vlQuery.Connection = vrcConnection;
                                    vlQuery.Transaction = vlTransactionDocument;

                                    System.Data.SqlClient.SqlParameter vlParamDeletePositions = new System.Data.SqlClient.SqlParameter("@device_id", System.Data.SqlDbType.VarChar)
                                    {
                                        Direction = System.Data.ParameterDirection.Input,
                                        Value = Convert.ToString(vrpData["deviceID"])
                                    };
                                    System.Data.SqlClient.SqlParameter vlParam4 = new System.Data.SqlClient.SqlParameter("@io_id",
                                        System.Data.SqlDbType.Int)
                                    {
                                        Direction = System.Data.ParameterDirection.Input,
                                        Value = Convert.ToInt32(vrpData["io_id"])
                                    };

                                    vlQuery.Parameters.Add(vlParamDeletePositions);
                                    vlQuery.Parameters.Add(vlParam4);

                                    // Removes the staged positions for this device and mobile
                                    // document once the system document exists, so the same
                                    // positions are not read again.
                                    vlQuery.ExecuteNonQuery();
                                }

                                using (System.Data.SqlClient.SqlCommand vlQuery = new System.Data.SqlClient.SqlCommand("sp_mob_DocumentHistoryAdd"))
                                {
                                    vlQuery.CommandType = System.Data.CommandType.StoredProcedure;
                                    vlQuery.Connection = vrcConnection;
                                    vlQuery.Transaction = vlTransactionDocument; ;

                                    System.Data.SqlClient.SqlParameter vlParam1 = new System.Data.SqlClient.SqlParameter("@device_id", System.Data.SqlDbType.VarChar)
                                    {
                                        Direction = System.Data.ParameterDirection.Input,
                                        Value = Convert.ToString(vrpData["deviceID"])
                                    };


                                    // Links the mobile document id to the Navireo document
                                    // identifier in the history, together with a fixed document
                                    // type of 13 and the mobile timestamp.
                                    System.Data.SqlClient.SqlParameter vlParam2 = new System.Data.SqlClient.SqlParameter("@dok_id", System.Data.SqlDbType.Int)
                                    {
                                        Direction = System.Data.ParameterDirection.Input,
                                        Value = Convert.ToInt32(vlNavireoDocument.Identyfikator)
                                    };

                                    System.Data.SqlClient.SqlParameter vlParam3 = new System.Data.SqlClient.SqlParameter("@io_id", System.Data.SqlDbType.Int)
                                    {
                                        Direction = System.Data.ParameterDirection.Input,
                                        Value = Convert.ToInt32(vrpData["io_id"])
                                    };
                                    System.Data.SqlClient.SqlParameter vlParam4 = new System.Data.SqlClient.SqlParameter("@doc_type", System.Data.SqlDbType.Int)
                                    {
                                        Value = 13
                                    };

                                    // The timestamp is passed as the raw object from vrpData,
                                    // without the conversion used for the other parameters.
                                    System.Data.SqlClient.SqlParameter vlParam5 = new System.Data.SqlClient.SqlParameter("@mobtimestamp", System.Data.SqlDbType.BigInt)
                                    {
                                        Value = vrpData["io_timestamp"]
                                    };

                                    vlQuery.Parameters.Add(vlParam1);
                                    vlQuery.Parameters.Add(vlParam2);
                                    vlQuery.Parameters.Add(vlParam3);
                                    vlQuery.Parameters.Add(vlParam4);
                                    vlQuery.Parameters.Add(vlParam5);

                                    vlQuery.ExecuteNonQuery();
                                }

                                // The success result: system identifier, system full number,
                                // echoed mobile id and the final status. These values are read
                                // before Zamknij.
                                vlHsOutput.Add("io_idsys", Convert.ToInt32(vlNavireoDocument.Identyfikator));
                                vlHsOutput.Add("io_nrful", vlNavireoDocument.NumerPelny);
                                vlHsOutput.Add("io_id", Convert.ToInt32(vrpData["io_id"]));
                                vlHsOutput.Add("io_status", vlNavireoDocument.StatusDokumentu);

                                //Finalizacja zamkniecie dokumentu
                                vlNavireoDocument.Zamknij();

                                vlTransactionDocument.Commit();
                            }
                            catch (Exception err)
                            {
                                // On any failure in the transaction the SQL changes are undone and
                                // the saved Navireo document is deleted. The reference is nulled
                                // so that the outer catch rethrows rather than inspecting missing
                                // positions, and the finally block skips it.
                                vlTransactionDocument.Rollback();

                                //Usuwanie dokumentu
                                vlNavireoDocument.Usun(false);
                                if (vlNavireoDocument != null)
                                {
                                    elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(vlNavireoDocument);
                                    vlNavireoDocument = null;
                                }
                                // The new exception carries only the inner message, appended after
                                // a retry prompt.
                                throw new Exception("Wystąpił błąd w transakcji zapisu. Spróbuj ponownie." + Environment.NewLine + err.Message);
                            }
                        }
                    }
                    else
                    {
                        // The message shows both numbers, so a user can see how the mobile and
                        // system numbering differ.
                        string vlMessage = "Nie można dodać dokumentu z powodu zaburzenia numeracji." + "\r\n" + "Numer dokumentu inMobilus: " + Convert.ToString(vrpData["io_nrful"]) + "\r\n" + "Numer dokumentu w systemie: " + Convert.ToString(vlNavireoDocument.NumerPelny) + "\r\n" + "Proszę zgłosić się do firmy w celu poprawy w systemie sprzedaży.";
                        //Usuwanie dokumentu
                        vlNavireoDocument.Usun(false);
                        if (vlNavireoDocument != null)
                        {
                            elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(vlNavireoDocument);
                            vlNavireoDocument = null;
                        }
                        throw new Exception(vlMessage);
                    }


                }
                catch
                {

                    // Reached with a live document only when the failure came from recalculation,
                    // the user lookup or the saves; both inner failure paths null the document
                    // first.
                    if (vlNavireoDocument != null)
                    {
                        vlSuBraki = vlNavireoDocument.PozycjeBrakujace;
                        // Missing positions turn the failure into a normal "incomplete" result.
                        // With none, the document is closed and the original exception is
                        // rethrown.
                        if (vlSuBraki.Liczba > 0)
                        {
                            // This delete runs outside any transaction, so the staged positions
                            // are removed even though no system document was finalised.
                            using (System.Data.SqlClient.SqlCommand vlQuery = new System.Data.SqlClient.SqlCommand("sp_mob_DocumentPositionsDelete"))
                            {
                                vlQuery.CommandType = System.Data.CommandType.StoredProcedure;
                                vlQuery.Connection = vrcConnection;

                                System.Data.SqlClient.SqlParameter vlParam4 = new System.Data.SqlClient.SqlParameter("@device_id", System.Data.SqlDbType.VarChar)
                                {
                                    Direction = System.Data.ParameterDirection.Input,
                                    Value = Convert.ToString(vrpData["deviceID"])
                                };

                                System.Data.SqlClient.SqlParameter vlParam1 = new System.Data.SqlClient.SqlParameter("@io_id", System.Data.SqlDbType.Int)
                                {
                                    Direction = System.Data.ParameterDirection.Input,
                                    Value = Convert.ToInt32(vrpData["io_id"])
                                };

                                vlQuery.Parameters.Add(vlParam4);
                                vlQuery.Parameters.Add(vlParam1);

                                vlQuery.ExecuteNonQuery();
                            }

                            //Czyszczenie Hashtable
                            vlHsOutput.Clear();

                            vlHsOutput.Add("io_id", Convert.ToInt32(vrpData["io_id"]));
                            vlHsOutput.Add("io_error", "incomplete");
                            // The original numeric date is returned unchanged, so the caller can
                            // match the rejected document.
                            vlHsOutput.Add("io_date", Convert.ToInt64(vrpData["io_datereal"]));

                            ArrayList vlAbsentItems = new ArrayList();

                            // The missing-positions collection is 1-based, so the loop runs from 1
                            // to Liczba inclusive.
                            for (int i = 1; i <= vlSuBraki.Liczba; i++)
                            {
                                Hashtable vlSubHs = new Hashtable();
                                vlSuBrak = (InsERT.SuBrak)vlSuBraki[i];

                                // Each field is added only when its ToString form is not empty, so
                                // an entry in the list may lack some of the quantity, symbol, name
                                // or reservation keys.
                                if (!string.IsNullOrEmpty(vlSuBrak.MagazynStan.ToString()))
                                {
                                    vlSubHs.Add("quantity", vlSuBrak.MagazynStan.ToString());
                                }

                                if (!string.IsNullOrEmpty(vlSuBrak.TowarSymbol.ToString()))
                                {
                                    vlSubHs.Add("symbol", vlSuBrak.TowarSymbol.ToString());
                                }

                                if (!string.IsNullOrEmpty(vlSuBrak.TowarNazwa.ToString()))
                                {
                                    vlSubHs.Add("name", vlSuBrak.TowarNazwa.ToString());
                                }
                                if (!string.IsNullOrEmpty(vlSuBrak.MagazynRezerwacja.ToString()))
                                {
                                    vlSubHs.Add("reservation", vlSuBrak.MagazynRezerwacja.ToString());
                                }

                                // Each missing-position object is released as soon as its values
                                // are copied. Nulling it keeps the finally block from releasing it
                                // again.
                                elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(vlSuBrak);
                                vlSuBrak = null;

                                vlAbsentItems.Add(vlSubHs);
                            }
                            vlHsOutput.Add("io_incomplete", vlAbsentItems);
                            // The document is closed and control falls through to the return
                            // below, so the caller gets the incomplete result instead of an
                            // exception.
                            vlNavireoDocument.Zamknij();
                            //Zwracamy bład jeżeli nie wszystkie pozycje zostają dodane
                        }
                        else
                        {
                            vlNavireoDocument.Zamknij();
                            // With no missing positions the failure is not about stock, so the
                            // original exception is rethrown after the document is closed.
                            throw;
                        }
                    }
                    else
                    {
                        // Also reached after the number mismatch and transaction failure paths,
                        // which null the document before throwing.
                        throw;
                    }
                }

                Cl_Diagnostics.LogEvent("Wychodzimy z dodawania PZ", vrcDiagnostics);
                // Holds either the success keys or the incomplete keys with the io_incomplete
                // list.
                return vlHsOutput;
            }
            catch (Exception err)
            {
                Cl_Diagnostics.LogEvent("Wychodzimy z dodawania RW catch", vrcDiagnostics);
                // Every exception leaving the method is logged here before it is thrown again to
                // the caller.
                Cl_ErrorLog.LogError(err, false);
                throw err;
            }
            finally
            {
                // The document is released first, then the manager, positions, current position,
                // missing positions and current missing position. The null checks skip whatever
                // was never obtained or was already released on another path.
                if (vlNavireoDocument != null)
                {
                    elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(vlNavireoDocument);
                    vlNavireoDocument = null;
                }
                if (vlSuDokumentyManager != null)
                {
                    elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(vlSuDokumentyManager);
                    vlSuDokumentyManager = null;
                }
                if (vlSuPozycje != null)
                {
                    elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(vlSuPozycje);
                    vlSuPozycje = null;
                }
                if (vlSuPozycja != null)
                {
                    elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(vlSuPozycja);
                    vlSuPozycja = null;
                }
                if (vlSuBraki != null)
                {
                    elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(vlSuBraki);
                    vlSuBraki = null;
                }
                if (vlSuBrak != null)
                {
                    elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(vlSuBrak);
                    vlSuBrak = null;
                }
            }
        }

    }
}
