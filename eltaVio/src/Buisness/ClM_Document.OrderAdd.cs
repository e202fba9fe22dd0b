/*
 * Creates an order document from a hashtable of "io_" fields sent by a mobile device, inside one
 * SQL transaction. A stored procedure first adds the document header and returns its id and
 * number. That id is then passed to the calls that add positions and history, and, when the input
 * names a source order, to the realisation call. Only after every step succeeds is the transaction
 * committed and a hashtable of result fields returned. Any exception inside the try block rolls
 * everything back and is rethrown. The diagnostics member of the class receives a log entry at
 * each stage.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using eltaVio.Entity;
using eltaVio.Utilities;
using MobileBase.Utilities;

namespace eltaVio.Buisness
{
    internal partial class ClM_Document
    {
        #region Methods

        /// <summary>
        /// Needs an open connection with no transaction already running on it, because
        /// BeginTransaction is called on it directly. Missing keys in vrpData do not fail: Convert
        /// turns null into 0 or an empty string. A value that cannot be converted throws and causes
        /// a rollback.
        /// </summary>
        internal static Hashtable OrderAdd(SqlConnection vrpConnection, Hashtable vrpData, ClE_DocCategories vrpCategoriesDic)
        {
            // utworzenie transakcji
            using (SqlTransaction vrlTransaction = vrpConnection.BeginTransaction("dalnoTiaOrderAdd"))
            {
                #region Add document

                // definiuje polecenie zapytania dodającego dokument
                SqlCommand vrlSqlCommand = new SqlCommand("sp_mob_OrderDocumentAdd");
                // The header, positions and realisation commands get a 60-second timeout. The
                // history command keeps the 30-second default because its timeout is never set.
                vrlSqlCommand.CommandType = CommandType.StoredProcedure;
                vrlSqlCommand.Connection = vrpConnection;
                vrlSqlCommand.Transaction = vrlTransaction;
                vrlSqlCommand.CommandTimeout = 60;

                // The using block disposes the header command even when an exception leaves the
                // block.
                using (vrlSqlCommand)
                {
                    // parametry
                    var vrlDeviceId = new SqlParameter("@device_id", SqlDbType.VarChar) { Direction = ParameterDirection.Input, Value = Convert.ToString(vrpData["deviceID"]) };
                    // Only the device id gets its value here. Every other parameter value is
                    // assigned inside the try block below, so a conversion failure there ends in
                    // Rollback instead of escaping with the transaction still open.
                    var vrlWarehouseId = new SqlParameter("@warehouseid", SqlDbType.Int) { Direction = ParameterDirection.Input };
                    var vrlDateWyst = new SqlParameter("@datawyst", SqlDbType.DateTime) { Direction = ParameterDirection.Input };
                    var vrlKhId = new SqlParameter("@kh_id", SqlDbType.Int) { Direction = ParameterDirection.Input };
                    var vrlPriceLevel = new SqlParameter("@pricelevel", SqlDbType.Int) { Direction = ParameterDirection.Input };
                    var vrlNetto = new SqlParameter("@netto", SqlDbType.Money) { Direction = ParameterDirection.Input };
                    var vrlGross = new SqlParameter("@gross", SqlDbType.Money) { Direction = ParameterDirection.Input };
                    var vrlCash = new SqlParameter("@cash", SqlDbType.Money) { Direction = ParameterDirection.Input };
                    var vrlBankCredit = new SqlParameter("@bankcredit", SqlDbType.Money) { Direction = ParameterDirection.Input };
                    var vrlMoneyTransfer = new SqlParameter("@moneytransfer", SqlDbType.Money) { Direction = ParameterDirection.Input };
                    var vrlCurrency = new SqlParameter("@currency", SqlDbType.VarChar) { Direction = ParameterDirection.Input };
                    var vrlReservation = new SqlParameter("@reservation", SqlDbType.Bit) { Direction = ParameterDirection.Input };
                    var vrlRealisationDate = new SqlParameter("@realisationdate", SqlDbType.DateTime) { Direction = ParameterDirection.Input };
                    var vrlCard = new SqlParameter("@card", SqlDbType.Money) { Direction = ParameterDirection.Input };
                    var vrlComment = new SqlParameter("@comment", SqlDbType.VarChar) { Direction = ParameterDirection.Input };
                    var vrlCredit = new SqlParameter("@credit", SqlDbType.Money) { Direction = ParameterDirection.Input };
                    var vrlDokPlatterMin = new SqlParameter("@dokplattermin", SqlDbType.DateTime) { Direction = ParameterDirection.Input };
                    var vrlReceiverId = new SqlParameter("@reciever_id", SqlDbType.Int) { Direction = ParameterDirection.Input };
                    // Starts with the order category from vrpCategoriesDic. A non-zero "io_xca_id"
                    // later replaces it.
                    var vrlKatId = new SqlParameter("@katid", SqlDbType.Int) { Value = vrpCategoriesDic.Order };
                    // These four parameters set no Direction, so they use the default, Input.
                    var vrlTitle = new SqlParameter("@title", SqlDbType.VarChar);
                    var vrlNumberOrig = new SqlParameter("@numberOrig", SqlDbType.VarChar);
                    var vrlCustomerAddressId = new SqlParameter("@customerAddressId", SqlDbType.Int);
                    var vrlPriceType = new SqlParameter("@priceType", SqlDbType.Int);


                    // parametry
                    vrlSqlCommand.Parameters.Add(vrlDeviceId);
                    // The order of Add calls does not match the declaration order. This is
                    // harmless because SqlClient passes stored-procedure parameters by name.
                    vrlSqlCommand.Parameters.Add(vrlComment);
                    vrlSqlCommand.Parameters.Add(vrlWarehouseId);
                    vrlSqlCommand.Parameters.Add(vrlDateWyst);
                    vrlSqlCommand.Parameters.Add(vrlKhId);
                    vrlSqlCommand.Parameters.Add(vrlPriceLevel);
                    vrlSqlCommand.Parameters.Add(vrlNetto);
                    vrlSqlCommand.Parameters.Add(vrlGross);
                    vrlSqlCommand.Parameters.Add(vrlBankCredit);
                    vrlSqlCommand.Parameters.Add(vrlCash);
                    vrlSqlCommand.Parameters.Add(vrlMoneyTransfer);
                    vrlSqlCommand.Parameters.Add(vrlCurrency);
                    vrlSqlCommand.Parameters.Add(vrlReservation);
                    vrlSqlCommand.Parameters.Add(vrlRealisationDate);
                    vrlSqlCommand.Parameters.Add(vrlCard);
                    vrlSqlCommand.Parameters.Add(vrlCredit);
                    vrlSqlCommand.Parameters.Add(vrlDokPlatterMin);
                    vrlSqlCommand.Parameters.Add(vrlReceiverId);
                    vrlSqlCommand.Parameters.Add(vrlKatId);
                    vrlSqlCommand.Parameters.Add(vrlTitle);
                    vrlSqlCommand.Parameters.Add(vrlNumberOrig);
                    vrlSqlCommand.Parameters.Add(vrlCustomerAddressId);
                    vrlSqlCommand.Parameters.Add(vrlPriceType);
                    try
                    {
                        Cl_Diagnostics.LogEvent("Start dodawania ZK", vrcDiagnostics);

                        // If the procedure returns no rows, the id stays 0. That 0 is then sent to
                        // the positions, history and realisation calls.
                        var vrlDocumentId = 0;

                        // The literal prefix is kept and the returned "DocNrFull" is appended to
                        // it. For example, "123/A" gives "ZK 123/A".
                        var vrlDocumentNumber = "ZK ";

                        var vrlReceivedData = new Hashtable();

                        // zapisanie wyliczeń
                        vrlWarehouseId.Value = Convert.ToInt32(vrpData["io_xwa_id"]);
                        // Dates arrive as long values and are turned into DateTime by
                        // Cl_Converter. A missing key reaches the converter as 0.
                        vrlDateWyst.Value = Cl_Converter.ConvertLongToDateTime(Convert.ToInt64(vrpData["io_date"]));
                        vrlKhId.Value = Convert.ToInt32(vrpData["io_cu_id"]);
                        vrlPriceLevel.Value = Convert.ToInt32(vrpData["io_tl_id"]);
                        vrlNetto.Value = Convert.ToDecimal(vrpData["io_valnet"]);
                        vrlGross.Value = Convert.ToDecimal(vrpData["io_valgros"]);
                        // The numbered decimal fields map as follows: dec3 is cash, dec2 is bank
                        // credit, dec5 is money transfer, dec1 is card and dec4 is credit.
                        vrlCash.Value = Convert.ToDecimal(vrpData["io_dec3"]);
                        vrlBankCredit.Value = Convert.ToDecimal(vrpData["io_dec2"]);
                        vrlMoneyTransfer.Value = Convert.ToDecimal(vrpData["io_dec5"]);
                        vrlCurrency.Value = Convert.ToString(vrpData["io_cursymbol"]);
                        // The same "io_bit1" value is sent again as the Int "@reservation"
                        // parameter of the positions procedure.
                        vrlReservation.Value = Convert.ToInt16(vrpData["io_bit1"]);
                        vrlRealisationDate.Value = Cl_Converter.ConvertLongToDateTime(Convert.ToInt64(vrpData["io_datereal"]));
                        vrlCard.Value = Convert.ToDecimal(vrpData["io_dec1"]);
                        vrlCredit.Value = Convert.ToDecimal(vrpData["io_dec4"]);
                        vrlDokPlatterMin.Value = Cl_Converter.ConvertLongToDateTime(Convert.ToInt64(vrpData["io_datepay"]));
                        vrlReceiverId.Value = Convert.ToInt32(vrpData["io_cu_idrec"]);
                        vrlTitle.Value = Convert.ToString(vrpData["io_title"]);
                        vrlNumberOrig.Value = Convert.ToString(vrpData["io_nrorig"]);
                        vrlCustomerAddressId.Value = Convert.ToInt32(vrpData["io_ca_id"]);
                        vrlPriceType.Value = Convert.ToInt32(vrpData["io_calcnetto"]);
                        // An "io_xca_id" of 0 keeps the dictionary's order category. A value of 7
                        // sends 7 as "@katid" instead.
                        if (Convert.ToInt32(vrpData["io_xca_id"]) != 0)
                            vrlKatId.Value = Convert.ToInt32(vrpData["io_xca_id"]);

                        // Values 1, 2 and 3 of "io_dotype2" append a target-document suffix to the
                        // note. Any other value sends the note unchanged. For example, note
                        // "pilne" with value 2 becomes "pilne Dok. docelowy: PA".
                        if (Convert.ToInt16(vrpData["io_dotype2"]) == 1)
                            vrlComment.Value = Convert.ToString(vrpData["io_note"]) + " Dok. docelowy: FS";
                        else if (Convert.ToInt16(vrpData["io_dotype2"]) == 2)
                            vrlComment.Value = Convert.ToString(vrpData["io_note"]) + " Dok. docelowy: PA";
                        else if (Convert.ToInt16(vrpData["io_dotype2"]) == 3)
                            vrlComment.Value = Convert.ToString(vrpData["io_note"]) + " Dok. docelowy: WZ";
                        else
                            vrlComment.Value = Convert.ToString(vrpData["io_note"]);

                        // wykonanie polecenia
                        Cl_Diagnostics.LogEvent("execute reader", vrcDiagnostics);

                        // The reader is disposed before the next command runs. A SqlConnection
                        // without MARS allows only one open reader, so the following
                        // ExecuteNonQuery calls would fail while it stayed open.
                        using (SqlDataReader vrlSqlDataReader = vrlSqlCommand.ExecuteReader())
                        {
                            while (vrlSqlDataReader.Read())
                            {
                                // Each row overwrites the id and appends its number. With more
                                // than one row, the id comes from the last row, and the number
                                // holds every row's number after the prefix.
                                vrlDocumentId = Convert.ToInt32(vrlSqlDataReader["DocId"]);
                                vrlDocumentNumber += Convert.ToString(vrlSqlDataReader["DocNrFull"]);
                            }
                        }

                        Cl_Diagnostics.LogEvent("po readerze", vrcDiagnostics);

                        // dodanie do zwracanej tablicy danych
                        vrlReceivedData.Add("io_id", vrpData["io_id"]);
                        vrlReceivedData.Add("io_idsys", vrlDocumentId);
                        vrlReceivedData.Add("io_nrful", vrlDocumentNumber);
                        vrlReceivedData.Add("io_status", vrpData["io_status"]);
                        vrlReceivedData.Add("io_error", "");

                        #endregion

                        #region Add document position

                        // definiuje polecenie zapytania dodającego pozycje dokumentu
                        SqlCommand vrlSqlCommDocumentPosition = new SqlCommand("sp_mob_DocumentPositionsAdd");
                        vrlSqlCommDocumentPosition.CommandType = CommandType.StoredProcedure;
                        vrlSqlCommDocumentPosition.Connection = vrpConnection;
                        vrlSqlCommDocumentPosition.Transaction = vrlTransaction;
                        vrlSqlCommDocumentPosition.CommandTimeout = 60;

                        using (vrlSqlCommDocumentPosition)
                        {
                            Cl_Diagnostics.LogEvent("pozycje", vrcDiagnostics);
                            // dodanie parametrów
                            SqlParameter deDeviceID = new SqlParameter("@de_deviceID", SqlDbType.VarChar) { Direction = ParameterDirection.Input, Value = Convert.ToString(vrpData["deviceID"]) };
                            // This must use the id just returned by the header procedure, so this
                            // step can only run after the reader loop.
                            SqlParameter dok_id = new SqlParameter("@dok_id", SqlDbType.Int) { Direction = ParameterDirection.Input, Value = vrlDocumentId };
                            SqlParameter iol_io_id = new SqlParameter("@iol_io_id", SqlDbType.Int) { Direction = ParameterDirection.Input, Value = Convert.ToInt32(vrpData["io_id"]) };
                            SqlParameter mag_id = new SqlParameter("@mag_id", SqlDbType.Int) { Direction = ParameterDirection.Input, Value = Convert.ToInt32(vrpData["io_xwa_id"]) };
                            // This is the reservation flag from "io_bit1", typed Int here, whereas
                            // the header call uses Bit.
                            SqlParameter reservation = new SqlParameter("@reservation", SqlDbType.Int) { Direction = ParameterDirection.Input, Value = Convert.ToInt16(vrpData["io_bit1"]) };
                            // dodanie parametrów do polecenia
                            vrlSqlCommDocumentPosition.Parameters.Add(deDeviceID);
                            vrlSqlCommDocumentPosition.Parameters.Add(reservation);
                            vrlSqlCommDocumentPosition.Parameters.Add(dok_id);
                            vrlSqlCommDocumentPosition.Parameters.Add(iol_io_id);
                            vrlSqlCommDocumentPosition.Parameters.Add(mag_id);

                            // wykonanie polecenia
                            vrlSqlCommDocumentPosition.ExecuteNonQuery();
                        }

                        #endregion

                        #region Add history

                        // definiuje polecenie zapytania dodającego historię dokumentu
                        SqlCommand vrlSqlCommandHistory = new SqlCommand("sp_mob_DocumentHistoryAdd");
                        // The history command has no CommandTimeout, so the SqlCommand default
                        // applies.
                        vrlSqlCommandHistory.CommandType = CommandType.StoredProcedure;
                        vrlSqlCommandHistory.Connection = vrpConnection;
                        vrlSqlCommandHistory.Transaction = vrlTransaction;

                        using (vrlSqlCommandHistory)
                        {
                            Cl_Diagnostics.LogEvent("historia", vrcDiagnostics);
                            // dodanie parametrów
                            SqlParameter device_id = new SqlParameter("@device_id", SqlDbType.VarChar) { Direction = ParameterDirection.Input, Value = Convert.ToString(vrpData["deviceID"]) };
                            SqlParameter dok_id = new SqlParameter("@dok_id", SqlDbType.Int) { Direction = ParameterDirection.Input, Value = vrlDocumentId };
                            SqlParameter io_id = new SqlParameter("@io_id", SqlDbType.Int) { Direction = ParameterDirection.Input, Value = Convert.ToInt32(vrpData["io_id"]) };
                            // The document type is the fixed value 16 on every call from this
                            // method.
                            SqlParameter doc_type = new SqlParameter("@doc_type", SqlDbType.Int) { Value = 16 };
                            // "io_timestamp" is passed without conversion, so the BigInt parameter
                            // gets whatever object the hashtable holds for that key.
                            SqlParameter mobTimestamp = new SqlParameter("@mobtimestamp", SqlDbType.BigInt) { Value = vrpData["io_timestamp"] };
                            // dodanie parametrów do polecenia
                            vrlSqlCommandHistory.Parameters.Add(device_id);
                            vrlSqlCommandHistory.Parameters.Add(dok_id);
                            vrlSqlCommandHistory.Parameters.Add(io_id);
                            vrlSqlCommandHistory.Parameters.Add(doc_type);
                            vrlSqlCommandHistory.Parameters.Add(mobTimestamp);

                            // wykonanie polecenia
                            vrlSqlCommandHistory.ExecuteNonQuery();
                        }

                        #endregion

                        // Every command above shares vrlTransaction. Nothing is visible to other
                        // connections until Commit, which runs only after the optional realisation
                        // step.
                        Cl_Diagnostics.LogEvent("przed realizacją", vrcDiagnostics);

                        // Realisation runs only when "io_idsysreal" is greater than 0. A missing
                        // key converts to 0 and skips it.
                        if (Convert.ToInt32(vrpData["io_idsysreal"]) > 0)
                        {
                            // obsługa realizacji dokumentu
                            SqlCommand vrlSqlCommandRealisation = new SqlCommand("sp_mob_OrderRealisation");
                            vrlSqlCommandRealisation.Connection = vrpConnection;
                            vrlSqlCommandRealisation.CommandType = System.Data.CommandType.StoredProcedure;
                            vrlSqlCommandRealisation.Transaction = vrlTransaction;
                            vrlSqlCommandRealisation.CommandTimeout = 60;

                            using (vrlSqlCommandRealisation)
                            {
                                Cl_Diagnostics.LogEvent("realizacja", vrcDiagnostics);
                                // "@whole" is always 0 from this method.
                                SqlParameter whole = new SqlParameter("@whole", SqlDbType.Bit) { Value = 0 };
                                SqlParameter orderId = new SqlParameter("@order_id", SqlDbType.Int) { Value = Convert.ToInt32(vrpData["io_idsysreal"]) };
                                // This reads the id back from the result hashtable. It is the same
                                // value as vrlDocumentId, stored there boxed as an int.
                                SqlParameter docId = new SqlParameter("@doc_id", SqlDbType.Int) { Value = Convert.ToInt32(vrlReceivedData["io_idsys"]) };

                                vrlSqlCommandRealisation.Parameters.Add(whole);
                                vrlSqlCommandRealisation.Parameters.Add(orderId);
                                vrlSqlCommandRealisation.Parameters.Add(docId);

                                vrlSqlCommandRealisation.ExecuteNonQuery();
                            }
                        }


                        // transakcja została zakończona sukcesem
                        vrlTransaction.Commit();

                        // Logged after Commit, so this entry means the document was saved.
                        Cl_Diagnostics.LogEvent("Koniec dodawania ZK", vrcDiagnostics);

                        // zwrócenie kolekcji z danymi
                        return vrlReceivedData;
                    }
                    catch
                    {
                        // Undoes the header, positions, history and realisation changes made so
                        // far. The bare throw then rethrows the original exception with its stack
                        // trace. An exception thrown before the try block, while the first
                        // parameter is built, skips this catch. In that case the using block
                        // disposes the uncommitted transaction, which rolls it back.
                        vrlTransaction.Rollback();
                        throw;
                    }
                }
            }
        }

        #endregion
    }
}
