/*
 * Builds and saves a receipt or named receipt through the InsERT Su* COM objects, using a
 * hashtable of mobile-document fields and position rows read by stored procedures over
 * vrcConnection. SferaReceiptAdd fills the header and adds each row as a product position or a
 * one-off service. It then recalculates and requires the computed amount due to equal io_valgros
 * before it simulates and performs the save. If the saved number passes DocumentNumberCheck, a SQL
 * transaction records the buyer id, clears the staged positions, writes history and updates an
 * originating order, and the returned hashtable carries the resulting numbers and ids. If a failed
 * save leaves missing-stock positions, the method returns an incomplete result listing them; other
 * failures are logged and rethrown, and finally releases every COM wrapper still held.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using MobileBase.Utilities;
using InsERT;
using elmeTia.Utilities.Sphere;
using eltaVio.Utilities;
using inMobilus.Common.Common;

namespace eltaVio.Buisness
{
    /// <summary>
    /// Klasa odpowiedzialna za operacje na dokumentach handlowych
    /// </summary>
    internal partial class ClM_Document
    {
        /// <summary>
        /// Dodaje paragon
        /// </summary>
        internal static Hashtable SferaReceiptAdd(Cl_Sphere vrpSfera, Hashtable vrpData, Entity.ClE_DocCategories vrpCategories)
        {
            //Do zwrotki
            Hashtable vrcRet = new Hashtable();

            //Sfera
            SuDokument vrcSfDokument = default(SuDokument);
            // Every Sfera wrapper is declared outside the try so the finally block can release
            // whichever ones were actually obtained; any still null there are skipped.
            SuDokumentyManager vrcSfDokumentyManager = default(SuDokumentyManager);
            SuPozycja vrcSfPozycja = default(SuPozycja);
            SuPozycje vrcSfPozycje = default(SuPozycje);
            SuBraki vrcSfBraki = default(SuBraki);
            SuBrak vrcSfBrak = default(SuBrak);

            // The expected 1-based index of the next position. After each row it becomes
            // Pozycje.Liczba + 1, so if adding a product pushes the count above it, Sfera added
            // extra positions and the row's own position has to be searched for. Example: with 2
            // positions it is 3; if Dodaj then leaves 4, the backward scan runs.
            int vrcPozycja = 1;

            // The outer try only logs and rethrows. The method uses the class members
            // vrcConnection and vrcDiagnostics without opening or closing them, and it writes the
            // warehouse id onto the shared Subiekt object without restoring it afterwards.
            try
            {
                Cl_Diagnostics.LogEvent("Start dodawania PA", vrcDiagnostics);

                //Submagazyn
                vrpSfera.Subiekt.MagazynId = Convert.ToInt32(vrpData["io_xwa_id"]);

                //Menedżer dokumentów
                vrcSfDokumentyManager = vrpSfera.Subiekt.SuDokumentyManager;

                //Dodajemy paragon
                if (Convert.ToInt32(vrpData["io_dotype2"]) != 2)
                {
                    // Any io_dotype2 other than 2 creates a plain receipt, including a missing
                    // value, which Convert.ToInt32 turns into 0.
                    vrcSfDokument = vrcSfDokumentyManager.DodajPA();
                }
                //lub paragon imienny
                else
                {
                    // Type 2 creates a named receipt. The same test is repeated later to choose
                    // the contractor, the category source, the receiver, the cash method and the
                    // delivery address.
                    vrcSfDokument = vrcSfDokumentyManager.DodajPAi();
                }

                //Kasa
                Int32 vrcICashRegister = Convert.ToInt32(vrpData["io_cs_id"]);

                //Nie podano kasy - próbujemy pobrać default
                if (vrcICashRegister == 0)
                {
                    // A missing or zero io_cs_id falls back to the cash register configured for
                    // the device. If the procedure returns no row, ExecuteScalar gives null, which
                    // is not DBNull and converts to 0, so the id stays 0.
                    using (SqlCommand vrcCommand = new SqlCommand("sp_mob_UserCashRegisterIdGet"))
                    {
                        vrcCommand.CommandType = CommandType.StoredProcedure;
                        vrcCommand.Connection = vrcConnection;

                        SqlParameter vrcSqlParams = new SqlParameter("@deviceid", SqlDbType.VarChar);
                        vrcSqlParams.Direction = ParameterDirection.Input;
                        vrcSqlParams.Value = Convert.ToString(vrpData["deviceID"]);
                        vrcCommand.Parameters.Add(vrcSqlParams);

                        //Id kasy
                        Object vrcExecute = vrcCommand.ExecuteScalar();

                        // A NULL column leaves the id at 0, so no register is assigned below.
                        if (vrcExecute != DBNull.Value) 
                        {
                            vrcICashRegister = Convert.ToInt32(vrcExecute);
                        }
                    }
                }

                //Podano kasę - ustawiamy (tu jeszcze może wystajmy wyjątek "sprawdź wpis kasowy")
                if (vrcICashRegister > 0)
                {
                    // Only a positive id is assigned; otherwise the document keeps whatever KasaId
                    // it had when it was created.
                    vrcSfDokument.KasaId = vrcICashRegister;
                }

                //Paragon imienny, ustalamy kontrahenta
                if (Convert.ToInt32(vrpData["io_dotype2"]) == 2)
                {
                    // A named receipt takes its contractor from io_cu_id.
                    vrcSfDokument.KontrahentId = Convert.ToInt32(vrpData["io_cu_id"]);
                }

                //Auto przeliczanie
                vrcSfDokument.AutoPrzeliczanie = true;

                //Data dokumentu
                vrcSfDokument.DataWystawienia = Cl_Converter.ConvertLongToDateTime(Convert.ToInt64(vrpData["io_datereal"]));

                //Data magazynowa
                vrcSfDokument.DataMagazynowa = vrcSfDokument.DataWystawienia;

                //Data zakończenia dostawy
                vrcSfDokument.DataZakonczeniaDostawy = vrcSfDokument.DataWystawienia;

                //Uwagi do dokumentu
                vrcSfDokument.Uwagi = Convert.ToString(vrpData["io_note"]);

                //Waluta
                vrcSfDokument.WalutaSymbol = "PLN";

                //Poziom ceny
                vrcSfDokument.PoziomCenyId = Convert.ToInt32(vrpData["io_tl_id"]);

                //Status fiskalny dokumentu
                vrcSfDokument.StatusFiskalny = Convert.ToInt16(vrpData["io_registerstatus"]);

                //Ustawienia globalne - status przyjmowanego dokumentu
                Int32? statusdoc = inMobilusCommon.InMobilusParameters.GetParameterValue<int?>(x => x.DocumentStatusOnSalesDocument);
                // The global DocumentStatusOnSalesDocument parameter overrides the status only
                // when it is set and not negative; null or a negative value keeps the document's
                // own status.
                if (statusdoc != null)
                {
                    if (statusdoc >= 0)
                    {
                        // The integer is cast directly to SubiektDokumentStatusEnum without any
                        // range check.
                        vrcSfDokument.StatusDokumentu = (InsERT.SubiektDokumentStatusEnum)statusdoc.Value;
                    }
                }

                //Kalkulacja ceny (netto/brutto)
                Boolean vrcCalculateNetto = (Convert.ToInt32(vrpData["io_calcnetto"]) == 1);

                // Prices are net-based only when io_calcnetto equals 1; any other value, including
                // a missing one, makes them gross-based. The same flag later decides which price a
                // one-off service row takes.
                if (vrcCalculateNetto == true)
                {
                    vrcSfDokument.LiczonyOdCenNetto = true;
                }
                else
                {
                    vrcSfDokument.LiczonyOdCenBrutto = true;
                }

                //Kategoria dokumentu
                if (Convert.ToInt32(vrpData["io_dotype2"]) == 2)
                {
                    // A zero NamedReicept in vrpCategories means no category is configured, so
                    // GetCategoryId reads one through the connection; any other value is used as
                    // the category id directly.
                    if (vrpCategories.NamedReicept == 0)
                    {
                        vrcSfDokument.KategoriaId = GetCategoryId(vrcConnection);
                    }
                    else
                    {
                        vrcSfDokument.KategoriaId = vrpCategories.NamedReicept;
                    }
                }
                else
                {
                    // The same rule applies to plain receipts, using Reicept.
                    if (vrpCategories.Reicept == 0)
                    {
                        vrcSfDokument.KategoriaId = GetCategoryId(vrcConnection);
                    }
                    else
                    {
                        vrcSfDokument.KategoriaId = vrpCategories.Reicept;
                    }
                }

                //Przypisz idReceipient
                if (!String.IsNullOrEmpty(Convert.ToString(vrpData["io_cu_idrec"])) && Convert.ToInt32(vrpData["io_dotype2"]) == 2)
                {
                    // The receiver is set only for named receipts with a non-empty io_cu_idrec;
                    // Convert.ToString of a missing key gives an empty string, so the assignment
                    // is skipped.
                    vrcSfDokument.OdbiorcaId = Convert.ToInt32(vrpData["io_cu_idrec"]);
                }

                //Przypisz io_extension
                if (!String.IsNullOrEmpty(Convert.ToString(vrpData["io_extension"])))
                {
                    // An empty or missing extension leaves the document's numbering extension as
                    // created.
                    vrcSfDokument.NumerRozszerzenie = Convert.ToString(vrpData["io_extension"]);
                }

                //Ewentualne dodatkowe ustawienia dla paragonu imiennego
                if (Convert.ToInt32(vrpData["io_dotype2"]) == 2)
                {
                    //Metoda kasowa
                    using (SqlCommand vrcCommand = new SqlCommand("sp_mob_UserCashMethodGet"))
                    {
                        // Reads the cash accounting method configured for the device; a NULL
                        // result leaves the document's own setting in place.
                        vrcCommand.CommandType = CommandType.StoredProcedure;
                        vrcCommand.Connection = vrcConnection;

                        SqlParameter vrcSqlParams = new SqlParameter("@deviceid", SqlDbType.VarChar);
                        vrcSqlParams.Direction = ParameterDirection.Input;
                        vrcSqlParams.Value = Convert.ToString(vrpData["deviceID"]);
                        vrcCommand.Parameters.Add(vrcSqlParams);

                        Object vrcExecute = vrcCommand.ExecuteScalar();

                        if (vrcExecute != DBNull.Value)
                        {
                            // Convert.ToBoolean turns a bit or a numeric value into true when it
                            // is non-zero.
                            vrcSfDokument.MetodaKasowa = Convert.ToBoolean(vrcExecute);
                        }
                    }

                    //Adres dostawy
                    if (Convert.ToInt32(vrpData["io_ca_id"]) > 0 && Convert.ToInt32(vrpData["io_dotype2"]) == 2)
                    {
                        // Runs only for a positive io_ca_id; the io_dotype2 check repeats the
                        // condition of the enclosing block.
                        using (SqlCommand vrcCommand = new SqlCommand("sp_mob_CustomerDeliveryAddressIdGet"))
                        {
                            vrcCommand.CommandType = CommandType.StoredProcedure;
                            vrcCommand.Connection = vrcConnection;

                            SqlParameter vrcSqlParams = new SqlParameter("@adrh_Id", SqlDbType.Int);
                            // InputOutput: the mobile address id goes in, and the procedure may
                            // overwrite it. Whatever value the parameter holds after the call
                            // becomes AdresDostawyId.
                            vrcSqlParams.Direction = ParameterDirection.InputOutput;
                            vrcSqlParams.Value = Convert.ToInt32(vrpData["io_ca_id"]);
                            vrcCommand.Parameters.Add(vrcSqlParams);

                            vrcCommand.ExecuteNonQuery();

                            // If the procedure leaves the value unchanged, the mobile id itself is
                            // assigned.
                            vrcSfDokument.AdresDostawyId = Convert.ToInt32(vrcSqlParams.Value);
                        }
                    }
                }

                //Procedura pobierająca listę pozycji
                using (SqlCommand vrcCommand = new SqlCommand("sp_mob_DocumentPositionsList"))
                {
                    // Selects the mobile document's rows by device id and io_id. Each row becomes
                    // one Sfera position, in the order the procedure returns them.
                    vrcCommand.CommandType = CommandType.StoredProcedure;
                    vrcCommand.Connection = vrcConnection;

                    SqlParameter vrcParamDeviceId = new SqlParameter("@de_deviceID", SqlDbType.VarChar);
                    vrcParamDeviceId.Direction = ParameterDirection.Input;
                    vrcParamDeviceId.Value = Convert.ToString(vrpData["deviceID"]);

                    SqlParameter vrcParamIOID = new SqlParameter("@iol_io_id", SqlDbType.Int);
                    vrcParamIOID.Direction = ParameterDirection.Input;
                    vrcParamIOID.Value = Convert.ToInt32(vrpData["io_id"]);

                    vrcCommand.Parameters.Add(vrcParamDeviceId);
                    vrcCommand.Parameters.Add(vrcParamIOID);

                    // The reader stays open while the existence check for each row runs on the
                    // same connection, so the connection has to permit a second command while a
                    // reader is active.
                    using (SqlDataReader vrcReader = vrcCommand.ExecuteReader())
                    {
                        //Pozycje dokumentu
                        vrcSfPozycje = vrcSfDokument.Pozycje;

                        // A rounding step that is passed to PositionPricesCalculate and replaced
                        // by its return value, so it carries over from row to row.
                        // AutoPrzeliczanie was set true above, so the test below is false and the
                        // step starts at 0; -1 for net or -2 for gross would apply only with
                        // auto-recalculation off.
                        Int16 vrcCalculateStep = 0;

                        //Uwzględnienie zaokraglen
                        if (!vrcSfDokument.AutoPrzeliczanie)
                        {
                            if (vrcSfDokument.LiczonyOdCenNetto)
                            {
                                vrcCalculateStep = -1;
                            }
                            else
                            {
                                vrcCalculateStep = -2;
                            }
                        }

                        // For each row: check that the product exists, then add it either as a
                        // product position or as a one-off service.
                        while (vrcReader.Read())
                        {
                            // The initial true is always overwritten by the existence check below.
                            Boolean vrcExists = true;

                            //Towar
                            Int32 vrcGoodsId = Convert.ToInt32(vrcReader["db_pr_id"]);

                            //Procedura sprawdzająca, czy dany towar istnieje
                            using (SqlCommand vrcComm = new SqlCommand("sp_mob_ProductExistenceCheck"))
                            {
                                vrcComm.CommandType = CommandType.StoredProcedure;
                                vrcComm.Connection = vrcConnection;

                                SqlParameter vrcV1 = new SqlParameter("@pr_id", SqlDbType.Int);
                                vrcV1.Value = vrcGoodsId;

                                // @exists starts at -1, and only a returned 1 counts as an
                                // existing product; any other value turns the row into a one-off
                                // service.
                                SqlParameter vrcV2 = new SqlParameter("@exists", SqlDbType.Int);
                                vrcV2.Value = -1;
                                vrcV2.Direction = ParameterDirection.Output;

                                vrcComm.Parameters.Add(vrcV1);
                                vrcComm.Parameters.Add(vrcV2);
                                vrcComm.ExecuteNonQuery();

                                //Towar istnieje
                                if (Convert.ToInt32(vrcV2.Value) == 1)
                                {
                                    vrcExists = true;
                                }
                                else
                                {
                                    vrcExists = false;
                                }
                            }

                            //Towar istnieje
                            if (vrcExists == true)
                            {
                                // A product position takes its VAT, unit, quantity, prices and
                                // note from the row. Prices are set by PositionPricesCalculate,
                                // which receives the current rounding step and returns the step
                                // for the next row.
                                vrcSfPozycja = (SuPozycja)vrcSfPozycje.Dodaj(vrcGoodsId);

                                //Usunięcie ewentualnych pozycji w dokumencie bez ustawionego towaru (pojawiają się w przypadku usług jednorazowych)
                                if (vrcSfPozycje.Liczba > vrcPozycja)
                                {
                                    // Walks from the last position down and stops at the first one
                                    // whose TowarId matches this row's product, leaving it in
                                    // vrcSfPozycja; wrappers of non-matching positions read on the
                                    // way are released. Example: vrcPozycja is 3 and Liczba is 4
                                    // after Dodaj, so positions 4, 3 and so on are read until the
                                    // id matches.
                                    for (Int32 y = vrcSfPozycje.Liczba; y > 0; y--)
                                    {
                                        vrcSfPozycja = (SuPozycja)vrcSfPozycje.Wczytaj(y);

                                        if (vrcSfPozycja.TowarId == vrcGoodsId)
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(vrcSfPozycja);
                                        }
                                    }
                                }
                                
                                //Stawka vat
                                if (Convert.ToInt16(vrcSfPozycja.TowarRodzaj) != 4)
                                {
                                    // The row's VatId is applied unless the position's TowarRodzaj
                                    // converts to 4; for that kind, VatId stays as Dodaj left it.
                                    vrcSfPozycja.VatId = Convert.ToInt32(vrcReader["db_vat_id"]);
                                }

                                //Jm
                                vrcSfPozycja.Jm = Convert.ToString(vrcReader["db_measurementunit"]);

                                //Ilość (jm)
                                vrcSfPozycja.IloscJm = Convert.ToDecimal(vrcReader["db_quantity"]);

                                //Procedura licząca ceny
                                vrcCalculateStep = PositionPricesCalculate(vrcSfPozycja, vrcCalculateStep, vrcReader);

                                //Opis
                                vrcSfPozycja.Opis = Convert.ToString(vrcReader["db_note"]);
                            }
                            //Towaru nie ma - usługa jednorazowa
                            else
                            {
                                // A product that does not exist becomes a one-off service named
                                // from db_desc, with the row's VAT, unit, quantity and percentage
                                // discount.
                                vrcSfPozycja = (SuPozycja)vrcSfPozycje.DodajUslugeJednorazowa();

                                //Nazwa
                                vrcSfPozycja.UslJednNazwa = Convert.ToString(vrcReader["db_desc"]);

                                //Stawka
                                vrcSfPozycja.VatId = Convert.ToInt32(vrcReader["db_vat_id"]);

                                //Jm
                                vrcSfPozycja.Jm = Convert.ToString(vrcReader["db_measurementunit"]);

                                //Ilośc (jm)
                                vrcSfPozycja.IloscJm = Convert.ToDecimal(vrcReader["db_quantity"]);

                                //Procedura licząca ceny
                                if (vrcCalculateNetto == true)
                                {
                                    // Only one price is set, matching the document's calculation
                                    // mode: net mode uses db_nettvalue and ignores db_grossvalue,
                                    // and gross mode does the reverse.
                                    vrcSfPozycja.CenaNettoPrzedRabatem = Convert.ToDecimal(vrcReader["db_nettvalue"]);
                                }
                                else
                                {
                                    vrcSfPozycja.CenaBruttoPrzedRabatem = Convert.ToDecimal(vrcReader["db_grossvalue"]);
                                }

                                vrcSfPozycja.RabatProcent = Convert.ToDecimal(vrcReader["db_discount"]);
                            }

                            //Krok zapisania pozycji dokumentu
                            vrcPozycja = vrcSfPozycje.Liczba + 1;

                            // vrcPozycja has just been reset to the real count plus one, so the
                            // next row's test sees any positions Sfera added. The position wrapper
                            // is then released and nulled, so finally does not release it a second
                            // time.
                            elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(vrcSfPozycja);

                            vrcSfPozycja = null;
                        }
                    }
                }

                //Transakcja - zapis dokumentu
                try
                {
                    // Inner try: any failure from recalculation through to the end of the
                    // transaction goes to the catch below. That catch either returns a
                    // missing-stock result or rethrows.
                    Cl_Diagnostics.LogEvent("Sfera liczy", vrcDiagnostics);

                    //Przeliczamy dokument
                    vrcSfDokument.Przelicz();

                    //Porównujemy wartości 
                    if (Convert.ToDecimal(vrcSfDokument.KwotaDoZaplaty) != Convert.ToDecimal(vrpData["io_valgros"]))
                    {
                        // Sfera's recalculated amount due must equal io_valgros exactly as a
                        // decimal. For example, 123.45 against 123.40 throws here, before payments
                        // are set and before anything is saved.
                        throw new Exception("Wartości dokumentów są różne, proszę skontaktować się z firmą elmeTia w celu diagnozy błędu " + vrcSfDokument.KwotaDoZaplaty.ToString());
                    }

                    //Płatności
                    if (Convert.ToInt64(vrpData["io_datepay"]) > 0)
                    {
                        // The credit due date is set only when io_datepay is positive; a zero or
                        // missing value leaves it unset.
                        vrcSfDokument.PlatnoscKredytTermin = Cl_Converter.ConvertLongToDateTime(Convert.ToInt64(vrpData["io_datepay"]));
                    }

                    // The payment split is io_dec1 card, io_dec5 transfer, io_dec2 instalments,
                    // io_dec3 cash and io_dec4 credit. These are assigned after the total check,
                    // so they play no part in that comparison.
                    vrcSfDokument.PlatnoscKartaKwota = Convert.ToDecimal(vrpData["io_dec1"]);
                    vrcSfDokument.PlatnoscPrzelewKwota = Convert.ToDecimal(vrpData["io_dec5"]);
                    vrcSfDokument.PlatnoscRatyKwota = Convert.ToDecimal(vrpData["io_dec2"]);
                    vrcSfDokument.PlatnoscGotowkaKwota = Convert.ToDecimal(vrpData["io_dec3"]);
                    vrcSfDokument.PlatnoscKredytKwota = Convert.ToDecimal(vrpData["io_dec4"]);

                    //Wystawił
                    using (SqlCommand vrcCommand = new SqlCommand("sp_mob_DeviceUserGet"))
                    {
                        // The issuer comes from the user assigned to the device; a missing row or
                        // a NULL value becomes an empty string through Convert.ToString.
                        vrcCommand.CommandType = CommandType.StoredProcedure;
                        vrcCommand.Connection = vrcConnection;

                        SqlParameter vrcSqlParams = new SqlParameter("@device_id", SqlDbType.VarChar);
                        vrcSqlParams.Direction = ParameterDirection.Input;
                        vrcSqlParams.Value = Convert.ToString(vrpData["deviceID"]);
                        vrcCommand.Parameters.Add(vrcSqlParams);

                        vrcSfDokument.Wystawil = Convert.ToString(vrcCommand.ExecuteScalar());
                    }

                    //Symulacja zapisu
                    vrcSfDokument.ZapiszSymulacja();

                    //Zapis dokumentu
                    vrcSfDokument.Zapisz();

                    // ZapiszSymulacja runs before Zapisz. An exception from either one goes to the
                    // catch below, which inspects PozycjeBrakujace while the document object is
                    // still held.
                    Cl_Diagnostics.LogEvent("Policzone, zapisane, sprawdzamy numer", vrcDiagnostics);

                    //W ramach bezpieczeństwa sprawdzamy numer zapisanego dokumentu
                    if (DocumentNumberCheck(Convert.ToString(vrpData["io_nrful"]), Convert.ToInt32(vrcSfDokument.Numer)))
                    {
                        // The saved number must agree with io_nrful according to
                        // DocumentNumberCheck. The transaction inMobilusDocumentFinish covers only
                        // the SQL bookkeeping; the Sfera save has already happened outside it.
                        using (SqlTransaction vrcTransaction = vrcConnection.BeginTransaction("inMobilusDocumentFinish"))
                        {
                            try
                            {
                                //Gdy mamy buyeridtype >= 1 zapisujemy do sbs
                                if (Convert.ToInt16(vrpData["io_buyeridtype"]) > 0)
                                {
                                    // A buyer id record is written only when io_buyeridtype is
                                    // positive, keyed by the Sfera document Identyfikator.
                                    using (SqlCommand vrcCommand = new SqlCommand("sp_mob_ReceiptBuyerIdAdd"))
                                    {
                                        vrcCommand.CommandType = CommandType.StoredProcedure;
                                        vrcCommand.Connection = vrcConnection;
                                        vrcCommand.Transaction = vrcTransaction;

                                        SqlParameter vrcP1 = new SqlParameter("@dokId", SqlDbType.Int);
                                        vrcP1.Value = Convert.ToInt32(vrcSfDokument.Identyfikator);

                                        SqlParameter vrcP2 = new SqlParameter("@idType", SqlDbType.Int);
                                        vrcP2.Value = Convert.ToInt32(vrpData["io_buyeridtype"]);

                                        SqlParameter vrcP3 = new SqlParameter("@idNumber", SqlDbType.VarChar);
                                        vrcP3.Value = Convert.ToString(vrpData["io_buyeridnumber"]);

                                        vrcCommand.Parameters.Add(vrcP1);
                                        vrcCommand.Parameters.Add(vrcP2);
                                        vrcCommand.Parameters.Add(vrcP3);

                                        vrcCommand.ExecuteNonQuery();
                                    }
                                }

                                //Usunięcie starych pozycji (jakby jakaś się zapisała)
                                using (SqlCommand vrcCommand = new SqlCommand("sp_mob_DocumentPositionsDelete"))
                                {
                                    // Clears the staged mobile positions for this device and io_id
                                    // now that the document has been saved.
                                    vrcCommand.CommandType = CommandType.StoredProcedure;
                                    vrcCommand.Connection = vrcConnection;
                                    vrcCommand.Transaction = vrcTransaction;

                                    SqlParameter vrcParamDeviceId = new SqlParameter("@device_id", SqlDbType.VarChar);
                                    vrcParamDeviceId.Direction = ParameterDirection.Input;
                                    vrcParamDeviceId.Value = Convert.ToString(vrpData["deviceID"]);

                                    SqlParameter vrcParamIOId = new SqlParameter("@io_id", SqlDbType.Int);
                                    vrcParamIOId.Direction = ParameterDirection.Input;
                                    vrcParamIOId.Value = Convert.ToInt32(vrpData["io_id"]);

                                    vrcCommand.Parameters.Add(vrcParamDeviceId);
                                    vrcCommand.Parameters.Add(vrcParamIOId);

                                    vrcCommand.ExecuteNonQuery();
                                }

                                //Dodawanie do historii
                                using (SqlCommand vrcCommand = new SqlCommand("sp_mob_DocumentHistoryAdd"))
                                {
                                    // History links the mobile io_id and timestamp to the id that
                                    // GetNzfId returns for the saved document, with the fixed
                                    // document type 21.
                                    vrcCommand.CommandType = CommandType.StoredProcedure;
                                    vrcCommand.Connection = vrcConnection;
                                    vrcCommand.Transaction = vrcTransaction;

                                    SqlParameter vrcP1 = new SqlParameter("@device_id", SqlDbType.VarChar);
                                    vrcP1.Direction = ParameterDirection.Input;
                                    vrcP1.Value = Convert.ToString(vrpData["deviceID"]);

                                    SqlParameter vrcP2 = new SqlParameter("@dok_id", SqlDbType.Int);
                                    vrcP2.Direction = ParameterDirection.Input;
                                    vrcP2.Value = Convert.ToInt32(GetNzfId(vrcConnection, Convert.ToInt32(vrcSfDokument.Identyfikator), vrcTransaction));

                                    SqlParameter vrcP3 = new SqlParameter("@io_id", SqlDbType.Int);
                                    vrcP3.Direction = ParameterDirection.Input;
                                    vrcP3.Value = Convert.ToInt32(vrpData["io_id"]);

                                    SqlParameter vrcP4 = new SqlParameter("@doc_type", SqlDbType.Int);
                                    vrcP4.Value = 21;

                                    // io_timestamp is passed to the BigInt parameter as it is,
                                    // with no conversion.
                                    SqlParameter vrcP5 = new SqlParameter("@mobtimestamp", SqlDbType.BigInt);
                                    vrcP5.Value = vrpData["io_timestamp"];

                                    vrcCommand.Parameters.Add(vrcP1);
                                    vrcCommand.Parameters.Add(vrcP2);
                                    vrcCommand.Parameters.Add(vrcP3);
                                    vrcCommand.Parameters.Add(vrcP4);
                                    vrcCommand.Parameters.Add(vrcP5);

                                    vrcCommand.ExecuteNonQuery();
                                }

                                //Numer Wz
                                vrcRet.Add("io_wznumber", vrpData["io_wznumber"]);

                                //Numer pełny dokumentu
                                vrcRet.Add("io_nrful", vrcSfDokument.NumerPelny);

                                //Id dokumentu
                                vrcRet.Add("io_idsys", GetNzfId(vrcConnection, Convert.ToInt32(vrcSfDokument.Identyfikator), vrcTransaction));

                                //Status
                                vrcRet.Add("io_status", vrcSfDokument.StatusDokumentu);

                                //Numer Wz
                                Int32? vrcInt = GetDelivNoteNumber(vrcConnection, Convert.ToInt32(vrcSfDokument.Identyfikator), vrcTransaction);

                                // The result already holds io_wznumber echoed from the input,
                                // io_nrful from Sfera, io_idsys from GetNzfId and io_status.
                                // wz_number is the delivery note number when there is one and an
                                // empty string otherwise, so the key is always present.
                                if (vrcInt != null)
                                {
                                    vrcRet.Add("wz_number", vrcInt);
                                }
                                else
                                {
                                    vrcRet.Add("wz_number", "");
                                }

                                //Numer kasowy
                                String vrcString = GetCashNumber(vrcConnection, Convert.ToInt32(vrcSfDokument.Identyfikator), vrcTransaction);

                                // ms_nrful is added only for a non-empty cash number; ms_sysid,
                                // io_id and an empty io_error are added unconditionally
                                // afterwards.
                                if (!String.IsNullOrEmpty(vrcString))
                                {
                                    vrcRet.Add("ms_nrful", vrcString);
                                }

                                //Id kasowe
                                vrcRet.Add("ms_sysid", GetCashId(vrcConnection, Convert.ToInt32(vrcSfDokument.Identyfikator), vrcTransaction));

                                //Id mobilne
                                vrcRet.Add("io_id", vrpData["io_id"]);

                                //Pozycje brakujące
                                vrcRet.Add("io_error", "");

                                //Ewentualnie zmiana statusu zamówienia
                                if (Convert.ToInt32(vrpData["io_idsysreal"]) > 0)
                                {
                                    //Zamówienie całe
                                    if (CompareDocumentsPositions(vrcSfDokument.Pozycje, Convert.ToInt32(vrpData["io_idsysreal"]), vrcConnection, vrcTransaction) == true)
                                    {
                                        // When io_idsysreal names an order,
                                        // CompareDocumentsPositions decides whether this receipt
                                        // realises it whole (@whole 1) or only partly (@whole 0).
                                        // The procedure call is otherwise identical in both
                                        // branches.
                                        using (SqlCommand vrcCommand = new SqlCommand("sp_mob_OrderRealisation"))
                                        {
                                            vrcCommand.Connection = vrcConnection;
                                            vrcCommand.CommandType = CommandType.StoredProcedure;
                                            vrcCommand.Transaction = vrcTransaction;

                                            SqlParameter vrcP1 = new SqlParameter("@whole", SqlDbType.Bit);
                                            vrcP1.Value = 1;

                                            SqlParameter vrcP2 = new SqlParameter("@order_id", SqlDbType.Int);
                                            vrcP2.Value = Convert.ToInt32(vrpData["io_idsysreal"]);

                                            SqlParameter vrcP3 = new SqlParameter("@doc_id", SqlDbType.Int);
                                            vrcP3.Value = Convert.ToInt32(vrcSfDokument.Identyfikator);

                                            vrcCommand.Parameters.Add(vrcP1);
                                            vrcCommand.Parameters.Add(vrcP2);
                                            vrcCommand.Parameters.Add(vrcP3);

                                            vrcCommand.ExecuteNonQuery();
                                        }
                                    }
                                    //Zamówienie częściowe
                                    else
                                    {
                                        // Partial realisation of the same order, linked to the
                                        // same document id.
                                        using (SqlCommand vrcCommand = new SqlCommand("sp_mob_OrderRealisation"))
                                        {
                                            vrcCommand.Connection = vrcConnection;
                                            vrcCommand.CommandType = CommandType.StoredProcedure;
                                            vrcCommand.Transaction = vrcTransaction;

                                            SqlParameter vrcP1 = new SqlParameter("@whole", SqlDbType.Bit);
                                            vrcP1.Value = 0;

                                            SqlParameter vrcP2 = new SqlParameter("@order_id", SqlDbType.Int);
                                            vrcP2.Value = Convert.ToInt32(vrpData["io_idsysreal"]);

                                            SqlParameter vrcP3 = new SqlParameter("@doc_id", SqlDbType.Int);
                                            vrcP3.Value = Convert.ToInt32(vrcSfDokument.Identyfikator);

                                            vrcCommand.Parameters.Add(vrcP1);
                                            vrcCommand.Parameters.Add(vrcP2);
                                            vrcCommand.Parameters.Add(vrcP3);

                                            vrcCommand.ExecuteNonQuery();
                                        }
                                    }
                                }

                                // The Sfera document is closed before the commit; its wrapper is
                                // still released in finally.
                                vrcSfDokument.Zamknij();

                                //Zatwierdzenie transakcji (gdy zapisy w sbs nastąpią)
                                vrcTransaction.Commit();
                            }
                            catch (Exception vrcException)
                            {
                                // Rollback undoes only the SQL steps; Usun(false) then removes the
                                // document that Sfera had already saved.
                                vrcTransaction.Rollback();

                                vrcSfDokument.Usun(false);

                                // Nulling the reference makes the outer catch rethrow the error
                                // instead of looking for missing positions.
                                if (vrcSfDokument != null)
                                {
                                    elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(vrcSfDokument);
                                    vrcSfDokument = null;
                                }

                                // Wraps the original message. Because vrcSfDokument is now null,
                                // the catch below rethrows this exception unchanged.
                                throw new Exception("Wystąpił błąd w transakcji zapisu. Spróbuj ponownie." + Environment.NewLine + vrcException.Message);
                            }
                        }
                    }
                    else
                    {
                        // Number mismatch: the message is built before deletion because it reads
                        // NumerPelny from the saved document.
                        String vrcMessage = "Nie można dodać dokumentu z powodu zaburzenia numeracji." + Environment.NewLine + "Numer dokumentu inMobilus: " + Convert.ToString(vrpData["io_nrful"]) + Environment.NewLine + "Numer dokumentu w systemie: " + Convert.ToString(vrcSfDokument.NumerPelny) + Environment.NewLine + "Proszę zgłosić się do firmy w celu poprawy w systemie sprzedaży.";

                        // The saved document is deleted and its wrapper released; with the
                        // reference null, the catch below passes the message on.
                        vrcSfDokument.Usun(false);

                        if (vrcSfDokument != null)
                        {
                            elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(vrcSfDokument);
                            vrcSfDokument = null;
                        }

                        throw new Exception(vrcMessage);
                    }
                }
                catch
                {
                    //Sfera nic nie zapisała - usuwanie resztek dokumentu
                    if (vrcSfDokument != null)
                    {
                        //Pozycje brakujące
                        vrcSfBraki = vrcSfDokument.PozycjeBrakujace;

                        //Gdy są
                        if (vrcSfBraki.Liczba > 0)
                        {
                            //Procedura usuwająca pozycje dokumentu
                            using (SqlCommand vrcCommand = new SqlCommand("sp_mob_DocumentPositionsDelete"))
                            {
                                // Reached while the document object is still held, for example
                                // after a failed recalculation, total check or save, and only when
                                // PozycjeBrakujace is non-empty. The staged positions are deleted
                                // here without any transaction.
                                vrcCommand.CommandType = CommandType.StoredProcedure;
                                vrcCommand.Connection = vrcConnection;

                                SqlParameter vrcParamDeviceId = new SqlParameter("@device_id", SqlDbType.VarChar);
                                vrcParamDeviceId.Direction = ParameterDirection.Input;
                                vrcParamDeviceId.Value = Convert.ToString(vrpData["deviceID"]);

                                SqlParameter vrcParamIOId = new SqlParameter("@io_id", SqlDbType.Int);
                                vrcParamIOId.Direction = ParameterDirection.Input;
                                vrcParamIOId.Value = Convert.ToInt32(vrpData["io_id"]);

                                vrcCommand.Parameters.Add(vrcParamDeviceId);
                                vrcCommand.Parameters.Add(vrcParamIOId);

                                vrcCommand.ExecuteNonQuery();
                            }

                            // Instead of throwing, the method returns an incomplete result: io_id,
                            // io_error set to incomplete, io_date taken from io_datereal, and the
                            // list of missing items.
                            vrcRet.Add("io_id", vrpData["io_id"]);
                            vrcRet.Add("io_error", "incomplete");
                            vrcRet.Add("io_date", Convert.ToInt64(vrpData["io_datereal"]));

                            //Lista pozycji brakujących
                            ArrayList vrcList = new ArrayList();

                            // PozycjeBrakujace is indexed from 1 to Liczba inclusive.
                            for (Int32 y = 1; y <= vrcSfBraki.Liczba; y++)
                            {
                                Hashtable vrcHash = new Hashtable();

                                vrcSfBrak = (SuBrak)vrcSfBraki[y];

                                // Each item hash gets quantity, symbol, name and reservation only
                                // when their text form is non-empty, so a consumer may find any of
                                // these keys absent.
                                if (!String.IsNullOrEmpty(vrcSfBrak.MagazynStan.ToString()))
                                {
                                    vrcHash.Add("quantity", vrcSfBrak.MagazynStan.ToString());
                                }

                                if (!String.IsNullOrEmpty(vrcSfBrak.TowarSymbol.ToString()))
                                {
                                    vrcHash.Add("symbol", vrcSfBrak.TowarSymbol.ToString());
                                }

                                if (!String.IsNullOrEmpty(vrcSfBrak.TowarNazwa.ToString()))
                                {
                                    vrcHash.Add("name", vrcSfBrak.TowarNazwa.ToString());
                                }

                                if (!String.IsNullOrEmpty(vrcSfBrak.MagazynRezerwacja.ToString()))
                                {
                                    vrcHash.Add("reservation", vrcSfBrak.MagazynRezerwacja.ToString());
                                }

                                // Each item wrapper is released inside the loop and nulled, so
                                // finally does not touch it again.
                                elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(vrcSfBrak);
                                vrcSfBrak = null;

                                vrcList.Add(vrcHash);
                            }

                            vrcRet.Add("io_incomplete", vrcList);

                            // On this path the document is closed but not deleted, since it never
                            // reached the transaction.
                            vrcSfDokument.Zamknij();
                        }
                        else
                        {
                            // No missing items: the document is closed and the original exception
                            // is rethrown unchanged.
                            vrcSfDokument.Zamknij();

                            throw;
                        }
                    }
                    else
                    {
                        // The document was already deleted and released earlier, so the error
                        // passes through as it is.
                        throw;
                    }
                }
            }
            catch (Exception vrcE)
            {
                // Every error that reaches this point, including rethrows from the inner catch, is
                // logged through Cl_ErrorLog before being thrown again.
                Cl_Diagnostics.LogEvent("Wychodzimy z dodawania PA catch", vrcDiagnostics);

                //Logujemy błąd
                Cl_ErrorLog.LogError(vrcE, false);

                throw vrcE;
            }
            finally
            {
                //Sfera
                if (vrcSfDokument != null)
                {
                    // Releases each COM wrapper still referenced, in this order; wrappers already
                    // released and nulled earlier are skipped.
                    elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(vrcSfDokument);
                    vrcSfDokument = null;
                }

                if (vrcSfDokumentyManager != null)
                {
                    elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(vrcSfDokumentyManager);
                    vrcSfDokumentyManager = null;
                }

                if (vrcSfPozycje != null)
                {
                    elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(vrcSfPozycje);
                    vrcSfPozycje = null;
                }

                if (vrcSfPozycja != null)
                {
                    elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(vrcSfPozycja);
                    vrcSfPozycja = null;
                }

                if (vrcSfBraki != null)
                {
                    elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(vrcSfBraki);
                    vrcSfBraki = null;
                }

                if (vrcSfBrak != null)
                {
                    elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(vrcSfBrak);
                    vrcSfBrak = null;
                }
            }

            // Logged only on a normal return, which also includes the incomplete result built in
            // the inner catch.
            Cl_Diagnostics.LogEvent("Wychodzimy z dodawania PA", vrcDiagnostics);

            //Zwracamy hash z wartościami
            return vrcRet;
        }
    }
}
