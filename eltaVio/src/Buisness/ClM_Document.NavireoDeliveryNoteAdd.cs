/*
 * Creates a WZ delivery note through the InsERT Navireo COM API from a Hashtable of io_* values
 * sent by a mobile device. It fills the header from that data and from stored procedures, then
 * adds one position per row of sp_mob_DocumentPositionsList: a catalog item when
 * sp_mob_ProductExistenceCheck reports the product exists, otherwise a one-off service. After
 * Przelicz, the payable amount must equal io_valgros; the note is then saved and its number
 * checked against io_nrful. Only then, in one SQL transaction, are the device's positions deleted
 * and a history row added. The result holds the new document's id, number and status, or an
 * "incomplete" list when the save leaves missing-stock positions.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;

using InsERT;
using inMobilus.Common;
using MobileBase.Utilities;
using inMobilus.Common.Common;

using eltaVio.Entity;
using eltaVio.Utilities;

namespace eltaVio.Buisness
{
    internal partial class ClM_Document
    {
        /// <summary>
        /// Returns the result Hashtable on success or on the incomplete-positions case; every other
        /// failure is logged by Cl_ErrorLog and rethrown.
        /// </summary>
        internal static Hashtable NavireoDeliveryNoteAdd(InsERT.Navireo vrpNavireo, Hashtable vrpData, ClE_DocCategories vrpCategories)
        {
            // The COM locals start as null so the finally block can tell which ones were obtained
            // and pass only those to ReleaseObject.
            SuDokument edtDeliveryNote = null;
            SuDokumentyManager edtDokumentyManager = null;
            SuPozycja edtDeliveryNotePosition = null;
            SuPozycje edtDeliveryNotePositions = null;
            SuBraki edtIncompletePositions = null;
            SuBrak edtIncompletePosition = null;

            Hashtable rlhlResult = new Hashtable();

            // Holds the position count expected after the next Dodaj call, so it starts at 1 for
            // an empty document; the loop below updates it after each row.
            int lligPositionLast = 1;

            try
            {
                Cl_Diagnostics.LogEvent("Start dodawania WZ", vrcDiagnostics);

                // The warehouse id is assigned on the Navireo object before the manager is taken
                // and the document is created.
                vrpNavireo.MagazynId = Convert.ToInt32(vrpData["io_xwa_id"]);

                edtDokumentyManager = vrpNavireo.SuDokumentyManager;

                // dodawanie WZ
                if (Convert.ToInt32(vrpData["io_dotype2"]) == 2)
                    edtDeliveryNote = edtDokumentyManager.DodajWZv();
                else 
                    edtDeliveryNote = edtDokumentyManager.DodajWZ();

                edtDeliveryNote.AutoPrzeliczanie = true;
                edtDeliveryNote.KontrahentId = Convert.ToInt32(vrpData["io_cu_id"]);
                // The device sends dates as a long; Cl_Converter turns it into a DateTime, and the
                // same value is reused as the warehouse date.
                edtDeliveryNote.DataWystawienia = Cl_Converter.ConvertLongToDateTime(Convert.ToInt64(vrpData["io_datereal"]));
                edtDeliveryNote.DataMagazynowa = edtDeliveryNote.DataWystawienia;
                edtDeliveryNote.Uwagi = Convert.ToString(vrpData["io_note"]);
                edtDeliveryNote.WalutaSymbol = "PLN";
                edtDeliveryNote.PoziomCenyId = Convert.ToInt32(vrpData["io_tl_id"]);

                // status dokumentu
                int? lvlDocumentStatus = inMobilusCommon.InMobilusParameters.GetParameterValue<int?>(x => x.DocumentStatusOnDeliveryNote);

                if (lvlDocumentStatus != null)
                {
                    if (lvlDocumentStatus >= 0)
                    {
                        edtDeliveryNote.StatusDokumentu = (SubiektDokumentStatusEnum)lvlDocumentStatus.Value;
                    }
                }

                // Only the value 1 selects net-price calculation; any other value makes the
                // document calculated from gross prices.
                if (Convert.ToInt32(vrpData["io_calcnetto"]) == 1)
                {
                    edtDeliveryNote.LiczonyOdCenNetto = true;
                }
                else
                {
                    edtDeliveryNote.LiczonyOdCenBrutto = true;
                }

                #region kategoria
                // A DeliveryNote category of 0 means none was configured, so GetCategoryId
                // supplies one from the database.
                if (vrpCategories.DeliveryNote == 0)
                {
                    edtDeliveryNote.KategoriaId = GetCategoryId(vrcConnection);
                }
                else
                {
                    edtDeliveryNote.KategoriaId = vrpCategories.DeliveryNote;
                }

                #endregion

                // The receiver and number extension are set only when the incoming value is
                // non-empty, so an absent key leaves the document's own defaults.
                if (!string.IsNullOrEmpty(Convert.ToString(vrpData["io_cu_idrec"])))
                {
                    edtDeliveryNote.OdbiorcaId = Convert.ToInt32(vrpData["io_cu_idrec"]);
                }

                if (!string.IsNullOrEmpty(Convert.ToString(vrpData["io_extension"])))
                {
                    edtDeliveryNote.NumerRozszerzenie = Convert.ToString(vrpData["io_extension"]);
                }

                // Zero means the device sent no cash register; the lookup below then resolves one
                // from deviceID.
                int lligCashRegisterID = Convert.ToInt32(vrpData["io_cs_id"]);

                // pobieramy przypisaną kasę do urządzenia
                if (lligCashRegisterID == 0)
                {
                    SqlCommand lclCommand = new SqlCommand("sp_mob_UserCashRegisterIdGet");
                    lclCommand.CommandType = CommandType.StoredProcedure;
                    lclCommand.Connection = vrcConnection;

                    // The using block disposes the same command object that lclCommand refers to.
                    using (SqlCommand lclCommand2 = lclCommand)
                    {
                        SqlParameter parma_UsernameIn = new SqlParameter("@deviceid", SqlDbType.VarChar)
                        {
                            Direction = ParameterDirection.Input,
                            Value = Convert.ToString(vrpData["deviceID"])
                        };

                        lclCommand2.Parameters.Add(parma_UsernameIn);

                        object llgCashRegisterID = lclCommand2.ExecuteScalar();

                        // A DBNull result leaves the id at 0. If the procedure returns no row,
                        // ExecuteScalar gives null and Convert.ToInt32 also gives 0, so KasaId is
                        // set in neither case.
                        if (llgCashRegisterID != DBNull.Value)
                            lligCashRegisterID = Convert.ToInt32(llgCashRegisterID);
                    }
                }

                if (lligCashRegisterID > 0)
                {
                    edtDeliveryNote.KasaId = lligCashRegisterID;
                }

                // The device's address id is sent as an input-output parameter; the procedure's
                // returned value, not the input, becomes AdresDostawyId.
                if (Convert.ToInt32(vrpData["io_ca_id"]) > 0)
                {
                    SqlCommand lclCommand = new SqlCommand("sp_mob_CustomerDeliveryAddressIdGet");
                    lclCommand.CommandType = CommandType.StoredProcedure;
                    lclCommand.Connection = vrcConnection;

                    using (SqlCommand lclCommand2 = lclCommand)
                    {
                        SqlParameter parma_adrh_IdInOut = new SqlParameter("@adrh_Id", SqlDbType.Int)
                        {
                            Direction = ParameterDirection.InputOutput,
                            Value = Convert.ToInt32(vrpData["io_ca_id"])
                        };

                        lclCommand2.Parameters.Add(parma_adrh_IdInOut);

                        lclCommand2.ExecuteNonQuery();

                        edtDeliveryNote.AdresDostawyId = Convert.ToInt32(parma_adrh_IdInOut.Value);
                    }
                }

                // pozycje dokumentu
                SqlCommand lclPositionsCommand = new SqlCommand("sp_mob_DocumentPositionsList");
                lclPositionsCommand.CommandType = CommandType.StoredProcedure;
                lclPositionsCommand.Connection = vrcConnection;

                using (SqlCommand lclCommand2 = lclPositionsCommand)
                {
                    SqlParameter parma_de_deviceID = new SqlParameter("@de_deviceID", SqlDbType.VarChar)
                    {
                        Direction = ParameterDirection.Input,
                        Value = Convert.ToString(vrpData["deviceID"])
                    };

                    SqlParameter parma_iol_io_id = new SqlParameter("@iol_io_id", SqlDbType.Int)
                    {
                        Direction = ParameterDirection.Input,
                        Value = Convert.ToInt32(vrpData["io_id"])
                    };

                    lclCommand2.Parameters.Add(parma_de_deviceID);
                    lclCommand2.Parameters.Add(parma_iol_io_id);

                    // The existence check inside the loop runs on vrcConnection while this reader
                    // on the same connection is still open.
                    using (SqlDataReader lclDataReader = lclCommand2.ExecuteReader())
                    {
                        // The collection is kept in a method-level variable so the finally block
                        // releases it even if a row fails.
                        edtDeliveryNotePositions = edtDeliveryNote.Pozycje;

                        short llsgAddVat;

                        // The flag passed to PositionPricesCalculate is derived from how the
                        // document calculates prices. AutoPrzeliczanie was set to true above, so
                        // when it reads back true the flag is 0; otherwise it is -1 for net and -2
                        // for gross.
                        if (edtDeliveryNote.AutoPrzeliczanie)
                        {
                            llsgAddVat = 0;
                        }
                        else if (edtDeliveryNote.LiczonyOdCenNetto)
                        {
                            llsgAddVat = -1;
                        }
                        else
                        {
                            llsgAddVat = -2;
                        }

                        // Each reader row becomes exactly one document position, either a catalog
                        // item or a one-off service.
                        while (lclDataReader.Read())
                        {
                            bool lbnProductHasStock;

                            int lligProductID = Convert.ToInt32(lclDataReader["db_pr_id"]);

                            // sprawdzamy czy istnieje produkt
                            SqlCommand lclCommand = new SqlCommand("sp_mob_ProductExistenceCheck");
                            lclCommand.CommandType = CommandType.StoredProcedure;
                            lclCommand.Connection = vrcConnection;

                            using (SqlCommand lclExistenceCommand = lclCommand)
                            {
                                SqlParameter parma_pr_id = new SqlParameter("@pr_id", SqlDbType.Int)
                                {
                                    Value = lligProductID
                                };

                                // The output parameter starts at -1, so any result other than 1 is
                                // treated as "does not exist" and the row is added as a service.
                                SqlParameter parma_exists = new SqlParameter("@exists", SqlDbType.Int)
                                {
                                    Value = -1,
                                    Direction = ParameterDirection.Output
                                };

                                lclExistenceCommand.Parameters.Add(parma_pr_id);
                                lclExistenceCommand.Parameters.Add(parma_exists);

                                lclExistenceCommand.ExecuteNonQuery();

                                if (Convert.ToInt32(parma_exists.Value) == 1)
                                {
                                    lbnProductHasStock = true;
                                }
                                else
                                    lbnProductHasStock = false;
                            }

                            if (lbnProductHasStock)
                            {
                                #region towar
                                // Dodaj is given the product id from the row; the position it
                                // returns is normally the new one.
                                edtDeliveryNotePosition = (SuPozycja)edtDeliveryNotePositions.Dodaj(lligProductID);

                                // Handles the case where Dodaj leaves more positions than
                                // expected. The loop then walks back from index Liczba to 1
                                // until it finds a position with this product, releasing each
                                // wrapper that does not match. Example: after 3 lines, Liczba is 3
                                // and the expected count is 4. A normal add gives Liczba 4, which
                                // is not greater than 4, so the position Dodaj returned is kept.
                                // If Liczba reaches 5, the scan starts at index 5.
                                if (edtDeliveryNotePositions.Liczba > lligPositionLast)
                                {
                                    for (int llgi = edtDeliveryNotePositions.Liczba; llgi > 0; llgi--)
                                    {
                                        // Wczytaj is called with indexes from Liczba down to 1, so
                                        // positions are addressed 1-based.
                                        edtDeliveryNotePosition = (SuPozycja)edtDeliveryNotePositions.Wczytaj(llgi);

                                        if (edtDeliveryNotePosition.TowarId == lligProductID)
                                            break;

                                        elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(edtDeliveryNotePosition);
                                    }
                                }

                                // VAT from the row is applied unless the product kind is 4; for
                                // kind 4 the position keeps the VAT rate Dodaj assigned.
                                if (Convert.ToInt16(edtDeliveryNotePosition.TowarRodzaj) != 4)
                                {
                                    edtDeliveryNotePosition.VatId = Convert.ToInt32(lclDataReader["db_vat_id"]);
                                }

                                edtDeliveryNotePosition.Jm = Convert.ToString(lclDataReader["db_measurementunit"]);
                                edtDeliveryNotePosition.IloscJm = Convert.ToDecimal(lclDataReader["db_quantity"]);

                                // PositionPricesCalculate sets this row's prices and returns the
                                // flag, which is carried into the next row's call.
                                llsgAddVat = PositionPricesCalculate(edtDeliveryNotePosition, llsgAddVat, lclDataReader);

                                edtDeliveryNotePosition.Opis = Convert.ToString(lclDataReader["db_note"]);
                                #endregion
                            }
                            else
                            {
                                #region usługa
                                // A row without an existing product becomes a one-off service
                                // named from db_desc. Its net price before discount and its
                                // discount percent come straight from the row instead of from
                                // PositionPricesCalculate.
                                edtDeliveryNotePosition = (SuPozycja)edtDeliveryNotePositions.DodajUslugeJednorazowa();
                                edtDeliveryNotePosition.UslJednNazwa = Convert.ToString(lclDataReader["db_desc"]);

                                edtDeliveryNotePosition.VatId = Convert.ToInt32(lclDataReader["db_vat_id"]);
                                edtDeliveryNotePosition.Jm = Convert.ToString(lclDataReader["db_measurementunit"]);
                                edtDeliveryNotePosition.IloscJm = Convert.ToDecimal(lclDataReader["db_quantity"]);
                                edtDeliveryNotePosition.CenaNettoPrzedRabatem = Convert.ToDecimal(lclDataReader["db_nettvalue"]);
                                edtDeliveryNotePosition.RabatProcent = Convert.ToDecimal(lclDataReader["db_discount"]);
                                #endregion
                            }

                            // Example: after the first row Liczba is 1, so the next add is
                            // expected to leave 2 positions; a larger count triggers the backward
                            // scan above.
                            lligPositionLast = edtDeliveryNotePositions.Liczba + 1;

                            // Nulling after release keeps the finally block from releasing the
                            // same row's position again.
                            elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(edtDeliveryNotePosition);
                            edtDeliveryNotePosition = null;
                        }
                    }
                }

                #region walidacja i zapis
                // Any exception in this block, including the amount mismatch and the numbering
                // error below, is caught by the catch further down. That catch decides whether to
                // report missing positions or rethrow.
                try
                {
                    Cl_Diagnostics.LogEvent("Sfera liczy", vrcDiagnostics);

                    // Przelicz recalculates the totals so that KwotaDoZaplaty can be compared with
                    // the device's gross value.
                    edtDeliveryNote.Przelicz();

                    // The comparison is an exact decimal match. For example, io_valgros 123.45
                    // against KwotaDoZaplaty 123.40 throws, and the message ends with the computed
                    // 123.40.
                    if (Convert.ToDecimal(vrpData["io_valgros"]) != Convert.ToDecimal(edtDeliveryNote.KwotaDoZaplaty))
                        throw new Exception("Wartości dokumentów są różne, proszę skontaktować się z firmą elmeTia w celu diagnozy błędu " + Convert.ToString(edtDeliveryNote.KwotaDoZaplaty));

                    // A payment date of 0 or less leaves PlatnoscKredytTermin unset.
                    if (Convert.ToInt64(vrpData["io_datepay"]) > 0)
                    {
                        edtDeliveryNote.PlatnoscKredytTermin = Cl_Converter.ConvertLongToDateTime(Convert.ToInt64(vrpData["io_datepay"]));
                    }

                    // The io_dec fields are not mapped in number order: io_dec5 fills
                    // PlatnoscPrzelewKwota, while io_dec2, io_dec3 and io_dec4 fill the later
                    // three amounts.
                    edtDeliveryNote.PlatnoscKartaKwota = Convert.ToDecimal(vrpData["io_dec1"]);
                    edtDeliveryNote.PlatnoscPrzelewKwota = Convert.ToDecimal(vrpData["io_dec5"]);
                    edtDeliveryNote.PlatnoscRatyKwota = Convert.ToDecimal(vrpData["io_dec2"]);
                    edtDeliveryNote.PlatnoscGotowkaKwota = Convert.ToDecimal(vrpData["io_dec3"]);
                    edtDeliveryNote.PlatnoscKredytKwota = Convert.ToDecimal(vrpData["io_dec4"]);

                    // login z urządzenia
                    SqlCommand lclCommand = new SqlCommand("sp_mob_DeviceUserGet");
                    lclCommand.CommandType = CommandType.StoredProcedure;
                    lclCommand.Connection = vrcConnection;

                    using (SqlCommand lclCommand2 = lclCommand)
                    {
                        SqlParameter parma_UsernameIn = new SqlParameter("@device_id", SqlDbType.VarChar)
                        {
                            Direction = ParameterDirection.Input,
                            Value = Convert.ToString(vrpData["deviceID"])
                        };

                        lclCommand2.Parameters.Add(parma_UsernameIn);

                        // Convert.ToString turns a null or DBNull scalar into an empty string, so
                        // Wystawil is empty when the device has no user.
                        edtDeliveryNote.Wystawil = Convert.ToString(lclCommand2.ExecuteScalar());
                    }

                    // ZapiszSymulacja runs before Zapisz, so a simulated save can fail before the
                    // real one is attempted.
                    edtDeliveryNote.ZapiszSymulacja();
                    edtDeliveryNote.Zapisz();

                    Cl_Diagnostics.LogEvent("Policzone, zapisane, sprawdzamy numer", vrcDiagnostics);

                    // The full number typed on the device is compared with the number assigned on
                    // save. When they disagree, the saved document is deleted and an exception is
                    // thrown, so no device data is cleared.
                    if (DocumentNumberCheck(Convert.ToString(vrpData["io_nrful"]), Convert.ToInt32(edtDeliveryNote.Numer)))
                    {
                        // Deleting the device positions and writing history share one transaction,
                        // so either both persist or neither does.
                        using (SqlTransaction lclTransaction = vrcConnection.BeginTransaction("inMobilusDocumentFinish"))
                        {
                            try
                            {
                                #region usuwanie pozycji
                                SqlCommand lclCommand2 = new SqlCommand("sp_mob_DocumentPositionsDelete");
                                lclCommand2.CommandType = CommandType.StoredProcedure;
                                lclCommand2.Connection = vrcConnection;
                                // Each command runs inside the open transaction; SqlClient
                                // requires Transaction to be set on a command using a connection
                                // that has a pending local transaction.
                                lclCommand2.Transaction = lclTransaction;

                                using (SqlCommand lclCommand3 = lclCommand2)
                                {
                                    SqlParameter parma_de_deviceID = new SqlParameter("@device_id", SqlDbType.VarChar)
                                    {
                                        Direction = ParameterDirection.Input,
                                        Value = Convert.ToString(vrpData["deviceID"])
                                    };

                                    SqlParameter parma_io_id = new SqlParameter("@io_id", SqlDbType.Int)
                                    {
                                        Direction = ParameterDirection.Input,
                                        Value = Convert.ToInt32(vrpData["io_id"])
                                    };

                                    lclCommand3.Parameters.Add(parma_de_deviceID);
                                    lclCommand3.Parameters.Add(parma_io_id);

                                    lclCommand3.ExecuteNonQuery();
                                }
                                #endregion

                                #region historia dokumentu
                                SqlCommand lclCommand4 = new SqlCommand("sp_mob_DocumentHistoryAdd");
                                lclCommand4.CommandType = CommandType.StoredProcedure;
                                lclCommand4.Connection = vrcConnection;
                                lclCommand4.Transaction = lclTransaction;

                                using (SqlCommand lclCommand3 = lclCommand4)
                                {
                                    SqlParameter parma_de_deviceID = new SqlParameter("@device_id", SqlDbType.VarChar)
                                    {
                                        Direction = ParameterDirection.Input,
                                        Value = Convert.ToString(vrpData["deviceID"])
                                    };

                                    SqlParameter parma_dok_id = new SqlParameter("@dok_id", SqlDbType.Int)
                                    {
                                        Direction = ParameterDirection.Input,
                                        Value = Convert.ToInt32(edtDeliveryNote.Identyfikator)
                                    };

                                    SqlParameter parma_io_id = new SqlParameter("@io_id", SqlDbType.Int)
                                    {
                                        Direction = ParameterDirection.Input,
                                        Value = Convert.ToInt32(vrpData["io_id"])
                                    };

                                    SqlParameter parma_dok_type = new SqlParameter("@doc_type", SqlDbType.Int)
                                    {
                                        Value = 11
                                    };

                                    // The device timestamp is passed as the raw Hashtable value,
                                    // without conversion to long.
                                    SqlParameter parma_io_timestamp = new SqlParameter("@mobtimestamp", SqlDbType.BigInt)
                                    {
                                        Value = vrpData["io_timestamp"]
                                    };

                                    lclCommand3.Parameters.Add(parma_de_deviceID);
                                    lclCommand3.Parameters.Add(parma_dok_id);
                                    lclCommand3.Parameters.Add(parma_io_id);
                                    lclCommand3.Parameters.Add(parma_dok_type);
                                    lclCommand3.Parameters.Add(parma_io_timestamp);

                                    lclCommand3.ExecuteNonQuery();
                                }
                                #endregion

                                #region tworzenie zwrotki
                                // These keys are added before Zamknij and Commit. If either fails,
                                // the catch throws and the Hashtable is not returned.
                                rlhlResult.Add("io_idsys", Convert.ToInt32(edtDeliveryNote.Identyfikator));

                                rlhlResult.Add("io_nrful", edtDeliveryNote.NumerPelny);

                                rlhlResult.Add("io_id", Convert.ToInt32(vrpData["io_id"]));

                                rlhlResult.Add("io_status", edtDeliveryNote.StatusDokumentu);
                                #endregion

                                // Zamknij runs before Commit, so a failure while closing the
                                // document still rolls back the position delete and history
                                // insert.
                                edtDeliveryNote.Zamknij();

                                lclTransaction.Commit();
                            }
                            catch (Exception e)
                            {
                                // On any failure in the transaction, the SQL work is rolled back
                                // and the already saved document is deleted with Usun(false).
                                lclTransaction.Rollback();

                                edtDeliveryNote.Usun(false);

                                #region zwolnienie obiektów
                                // edtDeliveryNote is set to null here, so the outer catch below
                                // finds no document and rethrows this wrapped exception instead of
                                // checking for missing positions.
                                if (edtDeliveryNote != null)
                                {
                                    elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(edtDeliveryNote);
                                    edtDeliveryNote = null;
                                }
                                #endregion

                                // The inner message is appended after a newline so the device sees
                                // both the generic retry text and the cause.
                                throw new Exception("Wystąpił błąd w transakcji zapisu. Spróbuj ponownie." + Environment.NewLine + e.Message);
                            }
                        }
                    }
                    else
                    {
                        string lvrStringError = Convert.ToString(("Nie można dodać dokumentu z powodu zaburzenia numeracji." + 
                                                                    "\r\nNumer dokumentu inMobilus: " + Convert.ToString(vrpData["io_nrful"]) + 
                                                                    "\r\nNumer dokumentu w systemie: " + Convert.ToString(edtDeliveryNote.NumerPelny) + 
                                                                    "\r\nProszę zgłosić się do firmy w celu poprawy w systemie sprzedaży."));

                        // The saved document is deleted before the exception is thrown, and the
                        // reference is nulled, so the catch below rethrows without looking at
                        // missing positions.
                        edtDeliveryNote.Usun(false);

                        #region zwolnienie obiektów
                        if (edtDeliveryNote != null)
                        {
                            elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(edtDeliveryNote);
                            edtDeliveryNote = null;
                        }
                        #endregion

                        throw new Exception(lvrStringError);
                    }
                }
                catch
                {
                    #region Obsługa positionów niezłapanych
                    // A null document here means one of the branches above already deleted and
                    // released it, so the exception is only rethrown.
                    if (edtDeliveryNote != null)
                    {
                        edtIncompletePositions = edtDeliveryNote.PozycjeBrakujace;

                        // PozycjeBrakujace having entries turns the failure into a normal return:
                        // the device positions are deleted and the missing items are reported
                        // instead of throwing.
                        if (edtIncompletePositions.Liczba > 0)
                        {
                            #region usuwanie pozycji
                            SqlCommand lclCommand4 = new SqlCommand("sp_mob_DocumentPositionsDelete");
                            lclCommand4.CommandType = CommandType.StoredProcedure;
                            // This delete runs without a transaction, since only this single
                            // statement runs here.
                            lclCommand4.Connection = vrcConnection;

                            using (SqlCommand lclCommand3 = lclCommand4)
                            {
                                SqlParameter parma_de_deviceID = new SqlParameter("@device_id", SqlDbType.VarChar)
                                {
                                    Direction = ParameterDirection.Input,
                                    Value = Convert.ToString(vrpData["deviceID"])
                                };

                                SqlParameter parma_io_id = new SqlParameter("@io_id", SqlDbType.Int)
                                {
                                    Direction = ParameterDirection.Input,
                                    Value = Convert.ToInt32(vrpData["io_id"])
                                };

                                lclCommand3.Parameters.Add(parma_de_deviceID);
                                lclCommand3.Parameters.Add(parma_io_id);

                                lclCommand3.ExecuteNonQuery();
                            }
                            #endregion

                            // Clear removes anything added to the result before the failure, so
                            // the reply holds only the io_id, io_error, io_date and io_incomplete
                            // keys.
                            rlhlResult.Clear();

                            rlhlResult.Add("io_id", Convert.ToInt32(vrpData["io_id"]));
                            rlhlResult.Add("io_error", "incomplete");
                            rlhlResult.Add("io_date", Convert.ToInt64(vrpData["io_datereal"]));

                            ArrayList incompletePositions = new ArrayList();

                            // The missing-position collection is indexed from 1 to Liczba
                            // inclusive.
                            for (int i = 1; i <= edtIncompletePositions.Liczba; i++)
                            {
                                Hashtable hash = new Hashtable();

                                edtIncompletePosition = (SuBrak)edtIncompletePositions[i];

                                // A key is added only when its ToString value is non-empty, so a
                                // missing-position entry can lack some of the four keys.
                                if (!String.IsNullOrEmpty(edtIncompletePosition.MagazynStan.ToString()))
                                    hash.Add("quantity", edtIncompletePosition.MagazynStan.ToString());

                                if (!String.IsNullOrEmpty(edtIncompletePosition.MagazynRezerwacja.ToString()))
                                    hash.Add("reservation", edtIncompletePosition.MagazynRezerwacja.ToString());

                                if (!String.IsNullOrEmpty(edtIncompletePosition.TowarSymbol.ToString()))
                                    hash.Add("symbol", edtIncompletePosition.TowarSymbol.ToString());

                                if (!String.IsNullOrEmpty(edtIncompletePosition.TowarNazwa.ToString()))
                                    hash.Add("name", edtIncompletePosition.TowarNazwa.ToString());

                                // Each missing-position wrapper is released and nulled inside the
                                // loop, which leaves nothing for the finally block except the last
                                // one if the loop throws.
                                elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(edtIncompletePosition);
                                edtIncompletePosition = null;

                                incompletePositions.Add(hash);
                            }

                            rlhlResult.Add("io_incomplete", incompletePositions);

                            // After Zamknij the catch ends without rethrowing, so execution
                            // continues to the return below with the incomplete-position result.
                            edtDeliveryNote.Zamknij();
                        }
                        else
                        {
                            // With no missing positions the document is closed and the original
                            // exception is rethrown to the outer catch.
                            edtDeliveryNote.Zamknij();

                            throw;
                        }
                    }
                    else
                    {
                        throw;
                    }
                    #endregion
                }
                #endregion

                // This line is reached either after a committed save or after the
                // incomplete-positions report.
                Cl_Diagnostics.LogEvent("Wychodzimy z dodawania WZ", vrcDiagnostics);

                return rlhlResult;
            }
            catch (Exception e)
            {
                // Every failure is written to the error log before being rethrown to the caller.
                Cl_ErrorLog.LogError(e, false);
                throw e;
            }
            finally
            {
                #region zwolnienie obiektów
                // The finally block runs on success and on failure, releasing each COM object
                // still referenced; locals nulled earlier are skipped.
                if (edtDeliveryNote != null)
                {
                    elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(edtDeliveryNote);
                    edtDeliveryNote = null;
                }

                if (edtDokumentyManager != null)
                {
                    elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(edtDokumentyManager);
                    edtDokumentyManager = null;
                }

                if (edtDeliveryNotePositions != null)
                {
                    elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(edtDeliveryNotePositions);
                    edtDeliveryNotePositions = null;
                }

                if (edtDeliveryNotePosition != null)
                {
                    elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(edtDeliveryNotePosition);
                    edtDeliveryNotePosition = null;
                }

                if (edtIncompletePositions != null)
                {
                    elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(edtIncompletePositions);
                    edtIncompletePositions = null;
                }

                if (edtIncompletePosition != null)
                {
                    elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(edtIncompletePosition);
                    edtIncompletePosition = null;
                }
                #endregion
            }
        }
    }
}
