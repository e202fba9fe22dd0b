/*
 * Builds and saves a receipt sales document through the COM document objects, using header values
 * from the vrpData hashtable and position rows read with sp_mob_DocumentPositionsList. An
 * io_dotype2 of 2 selects the DodajPAi variant, which adds a customer, recipient, cash-method flag
 * and delivery address; any other value selects DodajPA. After recalculation the total must equal
 * io_valgros, and the saved number must pass DocumentNumberCheck. Follow-up SQL then runs in one
 * transaction on the shared static vrcConnection: buyer id, deleting the listed rows, history and
 * order realisation. If saving fails with stock shortages, a hashtable marked "incomplete" is
 * returned instead of an exception, and finally releases every COM reference held.
 */
using inMobilus.Common.Common;
using eltaVio.Entity;
using eltaVio.Utilities;
using InsERT;
using Microsoft.Win32;
using System;
using System.Collections;
using System.Data.SqlClient;
using System.Runtime.InteropServices;

namespace eltaVio.Buisness
{
    internal partial class ClM_Document
    {
        #region funkcje pomocnicze

        #region NavireoReceiptAdd
        /// <summary>
        /// Dodaje dokument sprzedaży
        /// </summary>
        /// <param name="vrpData">Dane dokumentu do zapisania</param>
        public static Hashtable NavireoReceiptAdd(Navireo vrpNavireo, Hashtable vrpData, ClE_DocCategories vrpCategories)
        {
            // Result returned to the caller. It is filled only on the success path inside the
            // transaction, or on the stock-shortage path in the recovery catch.
            Hashtable htRet = new Hashtable();
            // COM references are declared outside the try so the finally block can release
            // whichever ones were obtained before an exception.
            SuDokument suDokument = null;
            SuDokumentyManager duMan = null;
            SuPozycja suPozycja = null;
            SuPozycje suPozycje = null;
            SuBraki suBraki = null;
            SuBrak suBrak = null;
            // Holds one more than the position count after the previous row was added. It is the
            // count expected right after the next Dodaj, and a higher count means Dodaj created
            // extra positions.
            int intPosition = 1;

            try
            {
                Cl_Diagnostics.LogEvent("Start dodawania PA", vrcDiagnostics);
                bool blnPAi = false;
                // Only the value 2 selects the PAi variant. A missing key converts null to 0,
                // which selects plain PA.
                if (Convert.ToInt32(vrpData["io_dotype2"]) == 2)
                {
                    blnPAi = true;
                }
                // The warehouse id is assigned on the Navireo object before the manager is read
                // and the document is created from it.
                vrpNavireo.MagazynId = Convert.ToInt32(vrpData["io_xwa_id"]);
                duMan = vrpNavireo.SuDokumentyManager;
                if (!blnPAi)
                {
                    suDokument = duMan.DodajPA();
                }
                else
                {
                    suDokument = duMan.DodajPAi();
                }

                #region ustawienie nagłówka dokumentu
                // An io_cs_id of 0, or a missing key, triggers a lookup of the cash register id by
                // device id.
                int intKasaId = Convert.ToInt32(vrpData["io_cs_id"]);

                if (intKasaId == 0)
                {
                    SqlCommand AddCommand = new SqlCommand("sp_mob_UserCashRegisterIdGet");
                    AddCommand.CommandType = System.Data.CommandType.StoredProcedure;
                    AddCommand.Connection = vrcConnection;
                    using (AddCommand)
                    {
                        SqlParameter pDeviceId = new SqlParameter("@deviceid", System.Data.SqlDbType.VarChar);
                        pDeviceId.Direction = System.Data.ParameterDirection.Input;
                        pDeviceId.Value = Convert.ToString(vrpData["deviceID"]);
                        AddCommand.Parameters.Add(pDeviceId);
                        // With no row, ExecuteScalar returns null rather than DBNull.
                        // Convert.ToInt32(null) yields 0, so intKasaId stays 0 and KasaId is not
                        // assigned below.
                        object res = AddCommand.ExecuteScalar();
                        if (res != DBNull.Value)
                        {
                            intKasaId = Convert.ToInt32(res);
                        }
                    }
                }
                // Only a positive id is written, so a zero or negative lookup result leaves the
                // document's own KasaId untouched.
                if (intKasaId > 0)
                {
                    suDokument.KasaId = intKasaId;
                }

                // Auto-recalculation is switched on before any positions are added. The position
                // loop reads this flag to choose the starting price kind.
                suDokument.AutoPrzeliczanie = true;
                if (blnPAi)
                {
                    // Only the PAi variant gets a customer id from io_cu_id.
                    suDokument.KontrahentId = Convert.ToInt32(vrpData["io_cu_id"]);
                }
                // Issue date, warehouse date and delivery-completion date all come from the single
                // io_datereal value, converted from a long.
                suDokument.DataWystawienia = MobileBase.Utilities.Cl_Converter.ConvertLongToDateTime(Convert.ToInt64(vrpData["io_datereal"]));
                suDokument.DataMagazynowa = suDokument.DataWystawienia;
                suDokument.DataZakonczeniaDostawy = suDokument.DataWystawienia;
                suDokument.Uwagi = Convert.ToString(vrpData["io_note"]);
               
                // Currency is fixed to PLN regardless of the incoming data.
                suDokument.WalutaSymbol = "PLN";

                suDokument.PoziomCenyId = Convert.ToInt32(vrpData["io_tl_id"]);
                suDokument.StatusFiskalny = Convert.ToInt16(vrpData["io_registerstatus"]);

                // The configured status is applied only when the parameter has a value of 0 or
                // more, and is cast directly to the status enum. A null or negative value keeps
                // the document's default status.
                var onStatus = inMobilusCommon.InMobilusParameters.GetParameterValue(x => x.DocumentStatusOnSalesDocument);
                if(onStatus != null && onStatus >= 0)
                {
                    suDokument.StatusDokumentu = (SubiektDokumentStatusEnum)onStatus.Value;
                }

                // A value of 1 means net-based pricing and any other value means gross. The same
                // flag later chooses which price column fills one-off service positions.
                bool blnCalculateNetto = Convert.ToInt32(vrpData["io_calcnetto"]) == 1 ? true : false;
                if (blnCalculateNetto)
                {
                    suDokument.LiczonyOdCenNetto = true;
                }
                else
                {
                    suDokument.LiczonyOdCenBrutto = true;
                }
                if (blnPAi)
                {
                    // Category comes from vrpCategories for the chosen variant. A configured value
                    // of 0 falls back to GetCategoryId on the shared connection.
                    if (vrpCategories.NamedReicept == 0)
                    {
                        suDokument.KategoriaId = GetCategoryId(vrcConnection);
                    }
                    else
                    {
                        suDokument.KategoriaId = vrpCategories.NamedReicept;
                    }
                }
                else
                {
                    if (vrpCategories.Reicept == 0)
                    {
                        suDokument.KategoriaId = GetCategoryId(vrcConnection);
                    }
                    else
                    {
                        suDokument.KategoriaId = vrpCategories.Reicept;
                    }
                }
                // The recipient is set only for PAi and only when io_cu_idrec converts to a
                // non-empty string.
                if (!string.IsNullOrEmpty(Convert.ToString(vrpData["io_cu_idrec"])) && blnPAi)
                {
                    suDokument.OdbiorcaId = Convert.ToInt32(vrpData["io_cu_idrec"]);
                }
                if (!string.IsNullOrEmpty(Convert.ToString(vrpData["io_extension"])))
                {
                    suDokument.NumerRozszerzenie = Convert.ToString(vrpData["io_extension"]);
                }

                if (blnPAi)
                {
                    #region płatno-platności (metoda kasowa)
                    // For PAi the cash-method flag is read per device. A DBNull result leaves the
                    // document default, while a null result (no row) converts to false.
                    SqlCommand AddCommand = new SqlCommand("sp_mob_UserCashMethodGet");
                    AddCommand.CommandType = System.Data.CommandType.StoredProcedure;
                    AddCommand.Connection = vrcConnection;
                    using (AddCommand)
                    {
                        SqlParameter pDeviceId = new SqlParameter("@deviceid", System.Data.SqlDbType.VarChar);
                        pDeviceId.Direction = System.Data.ParameterDirection.Input;
                        pDeviceId.Value = Convert.ToString(vrpData["deviceID"]);
                        AddCommand.Parameters.Add(pDeviceId);
                        object res = AddCommand.ExecuteScalar();
                        if (res != DBNull.Value)
                        {
                            suDokument.MetodaKasowa = Convert.ToBoolean(res);
                        }
                    }
                    #endregion

                    #region "poza adrhID"
                    // A delivery address is looked up only when io_ca_id is positive. The
                    // procedure receives that id and its returned parameter value becomes
                    // AdresDostawyId.
                    if (Convert.ToInt32(vrpData["io_ca_id"]) > 0 && blnPAi)
                    {
                        #region pobranie adresu dostarczenia

                        SqlCommand DeliveryCommand = new SqlCommand("sp_mob_CustomerDeliveryAddressIdGet");
                        DeliveryCommand.CommandType = System.Data.CommandType.StoredProcedure;
                        DeliveryCommand.Connection = vrcConnection;
                        using (DeliveryCommand)
                        {
                            SqlParameter pDeliveryId = new SqlParameter("@adrh_Id", System.Data.SqlDbType.Int);
                            pDeliveryId.Direction = System.Data.ParameterDirection.InputOutput;
                            pDeliveryId.Value = Convert.ToInt32(vrpData["io_ca_id"]);
                            DeliveryCommand.Parameters.Add(pDeliveryId);
                            DeliveryCommand.ExecuteNonQuery();
                            suDokument.AdresDostawyId = Convert.ToInt32(pDeliveryId.Value);
                        }
                        #endregion
                    }
                    #endregion
                }
                #endregion

                #region ustawienie pozycji dokumentu

                // Reads the position rows for this device and mobile document id. Each row becomes
                // exactly one added position, either a catalog product or a one-off service.
                SqlCommand PositionCommand = new SqlCommand("sp_mob_DocumentPositionsList");
                PositionCommand.CommandType = System.Data.CommandType.StoredProcedure;
                PositionCommand.Connection = vrcConnection;
                using (PositionCommand)
                {
                    SqlParameter pDeviceId = new SqlParameter("@de_deviceID", System.Data.SqlDbType.VarChar);
                    pDeviceId.Direction = System.Data.ParameterDirection.Input;
                    pDeviceId.Value = Convert.ToString(vrpData["deviceID"]);
                    SqlParameter pDocId = new SqlParameter("@iol_io_id", System.Data.SqlDbType.Int);
                    pDocId.Direction = System.Data.ParameterDirection.Input;
                    pDocId.Value = Convert.ToInt32(vrpData["io_id"]);

                    PositionCommand.Parameters.Add(pDeviceId);
                    PositionCommand.Parameters.Add(pDocId);
                    using (SqlDataReader drdPositions = PositionCommand.ExecuteReader())
                    {
                        suPozycje = suDokument.Pozycje;
                        // The price kind starts at 0. If auto-recalculation were off it would
                        // start at -1 for net or -2 for gross. PositionPricesCalculate returns the
                        // value carried into the next row.
                        short sh_positionkind = 0;
                        if (!suDokument.AutoPrzeliczanie)
                        {
                            if (suDokument.LiczonyOdCenNetto)
                            {
                                sh_positionkind = -1;
                            }
                            else
                            {
                                sh_positionkind = -2;
                            }
                        }
                        while (drdPositions.Read())
                        {                            
                            // Each row's product id is checked with sp_mob_ProductExistenceCheck.
                            // Only an @exists output of exactly 1 adds a catalog position; any
                            // other value, including the initial -1 left untouched, adds a one-off
                            // service instead.
                            bool positionToAdd = true;
                            int intProductId = Convert.ToInt32(drdPositions["db_pr_id"]);
                            #region sprawdzenie czy towar istnieje
                            SqlCommand ProductCommand = new SqlCommand("sp_mob_ProductExistenceCheck");
                            ProductCommand.CommandType = System.Data.CommandType.StoredProcedure;
                            ProductCommand.Connection = vrcConnection;
                            using (ProductCommand)
                            {
                                SqlParameter pDeliveryId = new SqlParameter("@pr_id", System.Data.SqlDbType.Int);
                                pDeliveryId.Value = intProductId;
                                SqlParameter pResult = new SqlParameter("@exists", System.Data.SqlDbType.Int);
                                pResult.Value = -1;
                                pResult.Direction = System.Data.ParameterDirection.Output;
                                ProductCommand.Parameters.Add(pDeliveryId);
                                ProductCommand.Parameters.Add(pResult);
                                ProductCommand.ExecuteNonQuery();

                                if (Convert.ToInt32(pResult.Value) == 1)
                                {
                                    positionToAdd = true;
                                }
                                else
                                {
                                    positionToAdd = false;
                                }
                            }
                            #endregion
                            if (positionToAdd)
                            {
                                // Adds the catalog product by id; the returned object is taken as
                                // the new position unless the count check below finds extra
                                // positions.
                                suPozycja = (SuPozycja)suPozycje.Dodaj(intProductId);

                                #region ustawienie pozycji na wykorzystywaną w systemie
                                // Example: with intPosition 3, a Dodaj that raises the count to 4
                                // or more triggers a backward scan. The scan runs from the last
                                // position and stops at the first one whose TowarId equals the
                                // product, so that position receives the row's values.
                                if (suPozycje.Liczba > intPosition)
                                {
                                    for (int i = suPozycje.Liczba; i > 0; i--)
                                    {
                                        suPozycja = (SuPozycja)suPozycje.Wczytaj(i);
                                        if (suPozycja.TowarId == intProductId)
                                        {
                                            break;
                                        }
                                        // Positions read during the scan that do not match are
                                        // released immediately. The matching one is kept in
                                        // suPozycja.
                                        elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(suPozycja);
                                    }
                                }
                                #endregion

                                #region VT i jednostka
                                // VAT is taken from the row except when TowarRodzaj converts to 4,
                                // in which case the position keeps the VAT it already has.
                                if (Convert.ToInt16(suPozycja.TowarRodzaj) != 4)
                                {
                                    suPozycja.VatId = Convert.ToInt32(drdPositions["db_vat_id"]);
                                }
                                suPozycja.Jm = Convert.ToString(drdPositions["db_measurementunit"]);
                                suPozycja.IloscJm = Convert.ToDecimal(drdPositions["db_quantity"]);
                                #endregion

                                #region cena
                                // Price setting is delegated with the current position, the price
                                // kind and the open reader row. The returned kind replaces
                                // sh_positionkind for the following rows.
                                sh_positionkind = PositionPricesCalculate(suPozycja, sh_positionkind, drdPositions);
                                #endregion

                                #region uwagi

                                suPozycja.Opis = Convert.ToString(drdPositions["db_note"]);
                                #endregion



                            }
                            else
                            {
                                // A missing product becomes a one-off service named from db_desc,
                                // with VAT, unit and quantity from the row.
                                suPozycja = (SuPozycja)suPozycje.DodajUslugeJednorazowa();
                                suPozycja.UslJednNazwa = Convert.ToString(drdPositions["db_desc"]);
                                suPozycja.VatId = Convert.ToInt32(drdPositions["db_vat_id"]);
                                suPozycja.Jm = Convert.ToString(drdPositions["db_measurementunit"]);
                                suPozycja.IloscJm = Convert.ToDecimal(drdPositions["db_quantity"]);

                                // Only one price column is used, net or gross, matching the
                                // document's pricing basis. The discount percent is applied in
                                // either case.
                                if (blnCalculateNetto)
                                {
                                    suPozycja.CenaNettoPrzedRabatem = Convert.ToDecimal(drdPositions["db_nettvalue"]);
                                }
                                else
                                {
                                    suPozycja.CenaBruttoPrzedRabatem = Convert.ToDecimal(drdPositions["db_grossvalue"]);
                                }
                                suPozycja.RabatProcent = Convert.ToDecimal(drdPositions["db_discount"]);
                            }

                            // Example: if the collection now holds 5 positions, intPosition
                            // becomes 6, which is the count the next single-position add should
                            // produce.
                            intPosition = suPozycje.Liczba + 1;
                            // The position is released after every row and nulled, so the finally
                            // block does not release it a second time.
                            elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(suPozycja);
                            suPozycja = null;
                        }
                    }
                }
                #endregion

                #region wyliczenie dokumentu i zapis
                // Any exception from recalculation, saving, the number check or the transaction
                // lands in the catch below. There the document's stock shortages decide between
                // returning an "incomplete" result and rethrowing.
                try
                {
                    Cl_Diagnostics.LogEvent("Sfera liczy", vrcDiagnostics);
                    // After Przelicz the amount to pay must match io_valgros exactly as decimals.
                    // Example: a calculated 123.45 against a sent 123.40 throws, with the
                    // calculated amount appended to the message.
                    suDokument.Przelicz();
                    if (Convert.ToDecimal(suDokument.KwotaDoZaplaty) != Convert.ToDecimal(vrpData["io_valgros"]))
                    {
                        throw new Exception("Wartości dokumentów są różne, proszę skontaktować się z firmą elmeTia w celu diagnozy błędu " + suDokument.KwotaDoZaplaty.ToString());
                    }
                    #region statusy płatności
                    // The credit due date is set only when io_datepay is positive. A zero or
                    // missing value leaves it unset.
                    if (Convert.ToInt64(vrpData["io_datepay"]) > 0)
                    {
                        suDokument.PlatnoscKredytTermin = MobileBase.Utilities.Cl_Converter.ConvertLongToDateTime(Convert.ToInt64(vrpData["io_datepay"]));
                    }
                    // Payment amounts are assigned after the total check: card from io_dec1,
                    // transfer from io_dec5, installments from io_dec2, cash from io_dec3 and
                    // credit from io_dec4.
                    suDokument.PlatnoscKartaKwota = Convert.ToDecimal(vrpData["io_dec1"]);
                    suDokument.PlatnoscPrzelewKwota = Convert.ToDecimal(vrpData["io_dec5"]);
                    suDokument.PlatnoscRatyKwota = Convert.ToDecimal(vrpData["io_dec2"]);
                    suDokument.PlatnoscGotowkaKwota = Convert.ToDecimal(vrpData["io_dec3"]);
                    suDokument.PlatnoscKredytKwota = Convert.ToDecimal(vrpData["io_dec4"]);
                    #endregion
                    #region wystawiający dokument
                    // The issuer name is read per device. A missing row converts to an empty
                    // string through Convert.ToString(null).
                    SqlCommand AddCommand = new SqlCommand("sp_mob_DeviceUserGet");
                    AddCommand.CommandType = System.Data.CommandType.StoredProcedure;
                    AddCommand.Connection = vrcConnection;
                    using (AddCommand)
                    {
                        SqlParameter pDeviceId = new SqlParameter("@device_id", System.Data.SqlDbType.VarChar);
                        pDeviceId.Direction = System.Data.ParameterDirection.Input;
                        pDeviceId.Value = Convert.ToString(vrpData["deviceID"]);
                        AddCommand.Parameters.Add(pDeviceId);
                        suDokument.Wystawil = Convert.ToString(AddCommand.ExecuteScalar());
                    }
                    #endregion
                    // A simulated save runs before the real save. A failure in either goes to the
                    // recovery catch while the document is still referenced, so shortages can be
                    // reported.
                    suDokument.ZapiszSymulacja();

                    suDokument.Zapisz();
                    Cl_Diagnostics.LogEvent("Policzone, zapisane, sprawdzamy numer", vrcDiagnostics);
                    // The mobile full number io_nrful is compared with the numeric Numer of the
                    // saved document. A mismatch deletes the saved document and throws a numbering
                    // error.
                    if (DocumentNumberCheck(Convert.ToString(vrpData["io_nrful"]), Convert.ToInt32(suDokument.Numer)))
                    {
                        // The follow-up SQL commands are each enlisted in this named transaction
                        // explicitly. The document save above is outside it, which is why a
                        // failure here also calls Usun on the document.
                        using (SqlTransaction tSave = vrcConnection.BeginTransaction("inMobilusDocumentFinish"))
                        {
                            try
                            {
                                #region dodanie danych personalnych
                                // The buyer identification is stored only when io_buyeridtype is
                                // greater than 0, keyed by the saved document's Identyfikator.
                                if (Convert.ToInt16(vrpData["io_buyeridtype"]) > 0)
                                {
                                    SqlCommand PersonCommand = new SqlCommand("sp_mob_ReceiptBuyerIdAdd");
                                    PersonCommand.CommandType = System.Data.CommandType.StoredProcedure;
                                    PersonCommand.Connection = vrcConnection;
                                    PersonCommand.Transaction = tSave;
                                    using (PersonCommand)
                                    {
                                        SqlParameter pDeliveryId = new SqlParameter("@dokId", System.Data.SqlDbType.Int);
                                        pDeliveryId.Value = Convert.ToInt32(suDokument.Identyfikator);
                                        SqlParameter pIdType = new SqlParameter("@idType", System.Data.SqlDbType.Int);
                                        pIdType.Value = Convert.ToInt32(vrpData["io_buyeridtype"]);
                                        SqlParameter pIdNumber = new SqlParameter("@idNumber", System.Data.SqlDbType.VarChar);
                                        pIdNumber.Value = Convert.ToString(vrpData["io_buyeridnumber"]);

                                        PersonCommand.Parameters.Add(pDeliveryId);
                                        PersonCommand.Parameters.Add(pIdType);
                                        PersonCommand.Parameters.Add(pIdNumber);
                                        PersonCommand.ExecuteNonQuery();
                                    }
                                }
                                #endregion
                                #region usunięcie pozycji ze wskazanej identyfikacji
                                // Deletes the position rows for this device and mobile document
                                // id, the same keys used to list them, inside the transaction.
                                SqlCommand PositionDeleteCommand = new SqlCommand("sp_mob_DocumentPositionsDelete");
                                PositionDeleteCommand.CommandType = System.Data.CommandType.StoredProcedure;
                                PositionDeleteCommand.Connection = vrcConnection;
                                PositionDeleteCommand.Transaction = tSave;
                                using (PositionDeleteCommand)
                                {
                                    SqlParameter pDeviceId = new SqlParameter("@device_id", System.Data.SqlDbType.VarChar);
                                    pDeviceId.Direction = System.Data.ParameterDirection.Input;
                                    pDeviceId.Value = Convert.ToString(vrpData["deviceID"]);
                                    SqlParameter pDocId = new SqlParameter("@io_id", System.Data.SqlDbType.Int);
                                    pDocId.Direction = System.Data.ParameterDirection.Input;
                                    pDocId.Value = Convert.ToInt32(vrpData["io_id"]);
                                    PositionDeleteCommand.Parameters.Add(pDeviceId);
                                    PositionDeleteCommand.Parameters.Add(pDocId);
                                    PositionDeleteCommand.ExecuteNonQuery();
                                }
                                #endregion
                                #region dodanie do ogólnej historii
                                // Writes the history entry. @dok_id comes from GetNzfId within the
                                // transaction, @doc_type is the constant 21, and @mobtimestamp
                                // passes io_timestamp without conversion.
                                SqlCommand bHistory = new SqlCommand("sp_mob_DocumentHistoryAdd");
                                bHistory.CommandType = System.Data.CommandType.StoredProcedure;
                                bHistory.Connection = vrcConnection;
                                bHistory.Transaction = tSave;
                                using (bHistory)
                                {
                                    SqlParameter pDeviceId = new SqlParameter("@device_id", System.Data.SqlDbType.VarChar);
                                    pDeviceId.Direction = System.Data.ParameterDirection.Input;
                                    pDeviceId.Value = Convert.ToString(vrpData["deviceID"]);
                                    SqlParameter cmdparam3 = new SqlParameter("@dok_id", System.Data.SqlDbType.Int);
                                    cmdparam3.Direction = System.Data.ParameterDirection.Input;
                                    cmdparam3.Value = Convert.ToInt32(GetNzfId(vrcConnection, Convert.ToInt32(suDokument.Identyfikator), tSave));
                                    SqlParameter pDocId = new SqlParameter("@io_id", System.Data.SqlDbType.Int);
                                    pDocId.Direction = System.Data.ParameterDirection.Input;
                                    pDocId.Value = Convert.ToInt32(vrpData["io_id"]);
                                    SqlParameter cmdparam4 = new SqlParameter("@doc_type", System.Data.SqlDbType.Int);
                                    cmdparam4.Value = 21;
                                    SqlParameter cmdparam5 = new SqlParameter("@mobtimestamp", System.Data.SqlDbType.BigInt);
                                    cmdparam5.Value = vrpData["io_timestamp"];
                                    bHistory.Parameters.Add(pDeviceId);
                                    bHistory.Parameters.Add(cmdparam3);
                                    bHistory.Parameters.Add(pDocId);
                                    bHistory.Parameters.Add(cmdparam4);
                                    bHistory.Parameters.Add(cmdparam5);

                                    bHistory.ExecuteNonQuery();
                                }
                                #endregion
                                #region podstawowe informacje

                                // GetNzfId is called again here for the io_idsys key, again within
                                // the transaction, using the same document id as the history
                                // entry.
                                htRet.Add("io_idsys", GetNzfId(vrcConnection, Convert.ToInt32(suDokument.Identyfikator), tSave));
                                htRet.Add("io_wznumber", vrpData["io_wznumber"]);
                                // wz_number is the delivery note number when GetDelivNoteNumber
                                // returns one, otherwise an empty string, so the key is always
                                // present.
                                int? intWzNumber = GetDelivNoteNumber(vrcConnection, Convert.ToInt32(suDokument.Identyfikator), tSave);
                                if (intWzNumber.HasValue)
                                {
                                    htRet.Add("wz_number", intWzNumber);
                                }
                                else
                                {
                                    htRet.Add("wz_number", "");
                                }
                                // ms_nrful is added only for a non-empty cash number, while
                                // ms_sysid is always added with whatever GetCashId returns.
                                string strMS = GetCashNumber(vrcConnection, Convert.ToInt32(suDokument.Identyfikator), tSave);
                                if (!string.IsNullOrEmpty(strMS))
                                {
                                    htRet.Add("ms_nrful", strMS);
                                }
                                htRet.Add("ms_sysid", GetCashId(vrcConnection, Convert.ToInt32(suDokument.Identyfikator), tSave));
                                htRet.Add("io_nrful", suDokument.NumerPelny);
                                htRet.Add("io_id", vrpData["io_id"]);
                                htRet.Add("io_status", suDokument.StatusDokumentu);
                                htRet.Add("io_error", "");
                                #region gdy za towar w magazynie zostało pobrane wszystko, zmieniamy status zamówienia
                                // Order realisation runs only when io_idsysreal is positive.
                                // CompareDocumentsPositions decides whether
                                // sp_mob_OrderRealisation gets @whole 1 or 0, and the two branches
                                // differ only in that flag.
                                if (Convert.ToInt32(vrpData["io_idsysreal"]) > 0)
                                {
                                    if (CompareDocumentsPositions(suDokument.Pozycje, Convert.ToInt32(vrpData["io_idsysreal"]), vrcConnection, tSave))
                                    {
                                        #region pelna realizacja
                                        SqlCommand bRealisation = new SqlCommand("sp_mob_OrderRealisation");
                                        bRealisation.Connection = vrcConnection;
                                        bRealisation.CommandType = System.Data.CommandType.StoredProcedure;
                                        bRealisation.Transaction = tSave;
                                        using (bRealisation)
                                        {
                                            SqlParameter cmdparam1 = new SqlParameter("@whole", System.Data.SqlDbType.Bit);
                                            cmdparam1.Value = 1;
                                            SqlParameter cmdparam2 = new SqlParameter("@order_id", System.Data.SqlDbType.Int);
                                            cmdparam2.Value = Convert.ToInt32(vrpData["io_idsysreal"]);
                                            SqlParameter cmdparam3 = new SqlParameter("@doc_id", System.Data.SqlDbType.Int);
                                            cmdparam3.Value = Convert.ToInt32(suDokument.Identyfikator);

                                            bRealisation.Parameters.Add(cmdparam1);
                                            bRealisation.Parameters.Add(cmdparam2);
                                            bRealisation.Parameters.Add(cmdparam3);
                                            bRealisation.ExecuteNonQuery();
                                        }
                                        #endregion
                                    }
                                    else
                                    {
                                        #region częsciowa realizacja

                                        SqlCommand bRealisation = new SqlCommand("sp_mob_OrderRealisation");
                                        bRealisation.Connection = vrcConnection;
                                        bRealisation.CommandType = System.Data.CommandType.StoredProcedure;
                                        bRealisation.Transaction = tSave;
                                        using (bRealisation)
                                        {
                                            SqlParameter cmdparam1 = new SqlParameter("@whole", System.Data.SqlDbType.Bit);
                                            cmdparam1.Value = 0;
                                            SqlParameter cmdparam2 = new SqlParameter("@order_id", System.Data.SqlDbType.Int);
                                            cmdparam2.Value = Convert.ToInt32(vrpData["io_idsysreal"]);
                                            SqlParameter cmdparam3 = new SqlParameter("@doc_id", System.Data.SqlDbType.Int);
                                            cmdparam3.Value = Convert.ToInt32(suDokument.Identyfikator);

                                            bRealisation.Parameters.Add(cmdparam1);
                                            bRealisation.Parameters.Add(cmdparam2);
                                            bRealisation.Parameters.Add(cmdparam3);
                                            bRealisation.ExecuteNonQuery();
                                        }

                                        #endregion
                                    }
                                }
                                #endregion
                                #endregion
                                // The document is closed before the commit, so a failure while
                                // closing still rolls back the SQL changes.
                                suDokument.Zamknij();
                                
                                tSave.Commit();
                            }
                            catch (Exception ex)
                            {
                                // The rollback undoes only the SQL follow-up; Usun(false) deletes
                                // the already saved document. Because suDokument is then nulled,
                                // the recovery catch outside rethrows this exception instead of
                                // checking shortages.
                                tSave.Rollback();
                                suDokument.Usun(false);
                                if (suDokument != null)
                                {
                                    elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(suDokument);
                                    suDokument = null;
                                }
                                throw new Exception("Wystąpił błąd w transakcji zapisu. Spróbuj ponownie." + Environment.NewLine + ex.Message);
                            }
                            // A successful save returns here, from inside the using block, which
                            // disposes the committed transaction.
                            Cl_Diagnostics.LogEvent("Wychodzimy z dodawania PA", vrcDiagnostics);
                            return htRet;
                        }
                    }
                    else
                    {
                        // The message shows both the mobile number and the number assigned on
                        // save. The document is deleted and its reference nulled before the throw,
                        // so the recovery catch rethrows it.
                        string strError = "Nie można dodać dokumentu z powodu zaburzenia numeracji.\r\n" +
                                          "Numer dokumentu inMobilus: " + Convert.ToString(vrpData["io_nrful"]) + "\r\n" +
                                          "Numer dokumentu w systemie: " + Convert.ToString(suDokument.NumerPelny) + "\r\n" +
                                          "Proszę zgłosić się do firmy w celu poprawy w systemie sprzedaży.";
                        suDokument.Usun(false);
                        if (suDokument != null)
                        {
                            elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(suDokument);
                            suDokument = null;
                        }
                        throw new Exception(strError);
                    }
                }
                catch
                {
                    // Recovery runs only while the document is still referenced, which covers
                    // failures before the number check such as a total mismatch or a failed save.
                    // Shortages turn the failure into a returned result; otherwise the document is
                    // closed and the exception rethrown.
                    if (suDokument != null)
                    {
                        suBraki = suDokument.PozycjeBrakujace;
                        if (suBraki.Liczba > 0)
                        {
                            #region iterowanie pozycji
                            #region usunięcie pozycji
                            // Runs outside any transaction and removes the same device and io_id
                            // rows, so an incomplete result leaves no rows listed for that
                            // document.
                            SqlCommand PositionDeleteCommand = new SqlCommand("sp_mob_DocumentPositionsDelete");
                            PositionDeleteCommand.CommandType = System.Data.CommandType.StoredProcedure;
                            PositionDeleteCommand.Connection = vrcConnection;
                            using (PositionDeleteCommand)
                            {
                                SqlParameter pDeviceId = new SqlParameter("@device_id", System.Data.SqlDbType.VarChar);
                                pDeviceId.Direction = System.Data.ParameterDirection.Input;
                                pDeviceId.Value = Convert.ToString(vrpData["deviceID"]);
                                SqlParameter pDocId = new SqlParameter("@io_id", System.Data.SqlDbType.Int);
                                pDocId.Direction = System.Data.ParameterDirection.Input;
                                pDocId.Value = Convert.ToInt32(vrpData["io_id"]);
                                PositionDeleteCommand.Parameters.Add(pDeviceId);
                                PositionDeleteCommand.Parameters.Add(pDocId);
                                PositionDeleteCommand.ExecuteNonQuery();
                            }
                            #endregion
                            htRet.Add("io_id", Convert.ToInt32(vrpData["io_id"]));
                            htRet.Add("io_error", "incomplete");
                            htRet.Add("io_date", Convert.ToInt64(vrpData["io_datereal"]));
                            ArrayList alIncomplete = new ArrayList();
                            // The shortage collection is indexed from 1 to Liczba. Each entry is a
                            // hashtable with quantity, symbol, name and reservation keys, each
                            // added only when its string form is non-empty.
                            for (int i = 1; i <= suBraki.Liczba; i++)
                            {
                                Hashtable ale = new Hashtable();
                                suBrak = (SuBrak)suBraki[i];
                                if (!string.IsNullOrEmpty(suBrak.MagazynStan.ToString()))
                                {
                                    ale.Add("quantity", suBrak.MagazynStan.ToString());
                                }
                                if (!string.IsNullOrEmpty(suBrak.TowarSymbol.ToString()))
                                {
                                    ale.Add("symbol", suBrak.TowarSymbol.ToString());
                                }
                                if (!string.IsNullOrEmpty(suBrak.TowarNazwa.ToString()))
                                {
                                    ale.Add("name", suBrak.TowarNazwa.ToString());
                                }
                                if (!string.IsNullOrEmpty(suBrak.MagazynRezerwacja.ToString()))
                                {
                                    ale.Add("reservation", suBrak.MagazynRezerwacja.ToString());
                                }
                                // Each shortage item is released and nulled inside the loop, so
                                // the finally block only handles one left over by an exception.
                                elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(suBrak);
                                suBrak = null;
                                alIncomplete.Add(ale);
                            }
                            htRet.Add("io_incomplete", alIncomplete);
                            // After closing, control falls through to the return below, carrying
                            // io_error "incomplete" and the io_incomplete list instead of an
                            // exception.
                            suDokument.Zamknij();
                            #endregion
                        }
                        else
                        {

                            suDokument.Zamknij();
                            throw;
                        }
                    }
                    else
                    {
                        throw;
                    }
                }
                #endregion
                // Only the shortage path reaches this return. Success returns from inside the
                // transaction block, and every other outcome throws.
                Cl_Diagnostics.LogEvent("Wychodzimy z dodawania PA", vrcDiagnostics);
                return htRet;
            }
            catch (Exception ex)
            {
                // Every exception from the method, including those rethrown by the recovery catch,
                // is logged here and passed on to the caller.
                Cl_Diagnostics.LogEvent("Wychodzimy z dodawania PA catch", vrcDiagnostics);
                Cl_ErrorLog.LogError(ex, false);
                throw ex;
            }
            finally
            {
                // Releases each of the six COM references still held, in order: document, manager,
                // positions, position, shortages, shortage. Ones already released in the body were
                // set to null and are skipped.
                if (suDokument != null)
                {
                    elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(suDokument);
                    suDokument = null;
                }
                if (duMan != null)
                {
                    elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(duMan);
                    duMan = null;
                }
                if (suPozycje != null)
                {
                    elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(suPozycje);
                    suPozycje = null;
                }
                if (suPozycja != null)
                {
                    elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(suPozycja);
                    suPozycja = null;
                }
                if (suBraki != null)
                {
                    elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(suBraki);
                    suBraki = null;
                }
                if (suBrak != null)
                {
                    elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(suBrak);
                    suBrak = null;
                }
            }
        }

        #endregion


        #endregion


    }
}
