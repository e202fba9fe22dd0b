/*
 * Serves sale-chance records (tr_ columns) and their descriptions (tro_ columns) to a mobile
 * device through SQL Server stored procedures, and takes the device's changes back. Download runs
 * in packets: a count method asks the base class how many rows are left and reports a running
 * total, a list method reads one packet into entity objects and encodes them as a JSON array of
 * hashtables, and the OK/END methods hand progress to shared base-class routines keyed by column
 * name. SaleChanceSave writes each uploaded hashtable in its own SQL transaction and stores an
 * empty HTML description for it. SaleChanceUpdate reads one change record, with its document
 * header and positions, into nested JSON. Every method runs on the caller's open connection, and
 * the only state shared between calls is the constant empty description.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using calbeNo.Entity;
using System.Collections;
using JSON;
using MobileBase.Utilities;
using MobileBase.Buisness;

namespace calbeNo.Buisness
{
    /// <summary>
    /// Transakcja
    /// </summary>
    public class ClM_SaleChance : ClM_Object
    {

        #region | Empty Description |
        /// <summary>
        /// HTML page with a style block and an empty body, written by SaleChanceSave as the
        /// description of every record it saves, in the same transaction as the record itself.
        /// Doubled quotes are the escape for a quote character inside a verbatim string, so the
        /// stored text contains single quote characters. The field is never reassigned in this
        /// class, so each save writes identical text.
        /// </summary>
        private static string vrcEmptyDescription = @"<!DOCTYPE HTML PUBLIC "" -//W3C//DTD HTML 4.0 Transitional//EN""><HTML><HEAD><META content=""text/html; charset=windows-1250"" http-equiv=content-type><STYLE type=text/css>body{ font-family: Arial, MS Sans Serif, Trebuchet MS, Helvetica, sans-serif; font-size:14px; margin-top:4px; margin-left:6px;} td{ font-family: Arial, MS Sans Serif, Trebuchet MS, Helvetica, sans-serif; font-size:14px; }p { margin-top: 0px; margin-bottom:0px; border:0px; font-family: Arial, MS Sans Serif, Trebuchet MS, Helvetica, sans-serif; font-size:14px; } </STYLE><META name=GENERATOR content=""MSHTML 11.00.10570.1001""></HEAD><BODY></BODY></HTML>";
        #endregion

        #region | Metody
        #region | public static string SaleChanceCountGet(SqlConnection vrpConnection, string vrpDeviceId, int vrpPacketSize, int vrpExistingCount)
        /// <summary>
        /// Zwraca iloœæ transakcji
        /// </summary>
        /// <param name="vrpConnection">Connection do SQL Servera</param>
        /// <param name="vrpDeviceId">Identyfikator urz¹dzenia</param>
        /// <param name="vrpPacketSize">Rozmiar paczki</param>
        /// <param name="vrpExistingCount">Numer paczki</param>
        /// <returns>Licznik w postaci JSON</returns>
        public static string SaleChanceCountGet(SqlConnection vrpConnection, string vrpDeviceId, int vrpPacketSize, int vrpExistingCount)
        {
            // The catch only rethrows, so an exception from the count call or from ListEND reaches
            // the caller unchanged, with its original stack trace; nothing is logged or translated
            // here.
            try
            {
                // The base-class GetCount is given the name of the count procedure and the packet
                // number; the code below treats its result as the number of rows in the current
                // packet, with zero meaning nothing more is waiting for this device.
                int vrlCount = GetCount(vrpConnection, vrpDeviceId, "sp_mob_SaleChancePacketCount", vrpExistingCount);

                // A zero count closes the download through ListEND before the count is returned,
                // so the device learns that it is finished and the server has been told in the
                // same call; a caller that sees zero needs no separate END call for the list.
                if (vrlCount == 0) ListEND(vrpConnection, vrpDeviceId);

                // The reported total is the rows already delivered plus the rows in the current
                // packet. Example: packet size 100, two packets already taken and 37 rows now
                // waiting gives 37 + 2 * 100 = 237, passed on together with the packet size. On a
                // first call with nothing to send, the total is 0 + 0 * size = 0.
                return ConvertCountToJSON(vrlCount + (vrpExistingCount * vrpPacketSize), vrpPacketSize);
            }
            catch
            {
                throw;
            }
        }
        #endregion

        #region | public static string SaleChanceDescriptionCountGet(SqlConnection vrpConnection, string vrpDeviceId, int vrpPacketSize, int vrpExistingCount)
        /// <summary>
        /// Zwraca iloœæ opisów do transakcji
        /// </summary>
        /// <param name="vrpConnection">Connection do SQL Servera</param>
        /// <param name="vrpDeviceId">Identyfikator urz¹dzenia</param>
        /// <param name="vrpPacketSize">Rozmiar paczki</param>
        /// <param name="vrpExistingCount">Numer paczki</param>
        /// <returns>Licznik w postaci JSON</returns>
        public static string SaleChanceDescriptionCountGet(SqlConnection vrpConnection, string vrpDeviceId, int vrpPacketSize, int vrpExistingCount)
        {
            // Same flow as SaleChanceCountGet, applied to descriptions: the count comes from the
            // description count procedure, and zero closes the description download instead of the
            // list download.
            try
            {
                // The procedure name is spelled as it must be in the database; changing its
                // spelling here without renaming the procedure makes the call fail.
                int vrlCount = GetCount(vrpConnection, vrpDeviceId, "sp_mob_SaleChanceDecriptionPacketCount", vrpExistingCount);

                // Zero ends only the description stream through DescListEND; the sale-chance list
                // has its own end marker set from SaleChanceCountGet.
                if (vrlCount == 0) DescListEND(vrpConnection, vrpDeviceId);

                // Same arithmetic as the sale-chance count: for example 12 descriptions waiting
                // after three packets of 50 gives 12 + 3 * 50 = 162.
                return ConvertCountToJSON(vrlCount + (vrpExistingCount * vrpPacketSize), vrpPacketSize);
            }
            catch
            {
                // Bare rethrow: the caller gets the original exception and its stack trace.
                throw;
            }
        }
        #endregion

        #region | public static string SaleChanceList(SqlConnection vrpConnection, string vrpDeviceId, int vrpNumOfRecords)
        /// <summary>
        /// Zwraca liste transakcji
        /// </summary>
        /// <param name="vrpDeviceId">Identyfikator urz¹dzenia</param>
        /// <param name="vrpNumOfRecords">Numer paczki</param>
        /// <param name="vrpConnection">Connection SQL Server</param>
        /// <returns>Lista transakcji w postaci formatu JSON</returns>
        public static string SaleChanceList(SqlConnection vrpConnection, string vrpDeviceId, int vrpNumOfRecords)
        {

            // The whole packet is collected in memory first and encoded in one step at the end, so
            // the reader is closed before any JSON is built.
            List<ClE_SaleChance> vrlChances = new List<ClE_SaleChance>();

            // The command is disposed by the using block, but the connection is not; it belongs to
            // the caller, who must have opened it and must close it.
            using (SqlCommand vrlCommand = new SqlCommand("sp_mob_SaleChanceList"))
            {
                // No Transaction is assigned, so this read must not run while a local transaction
                // is pending on the same connection, which SqlClient rejects.
                vrlCommand.CommandType = CommandType.StoredProcedure;
                vrlCommand.Connection = vrpConnection;
                // The device id and packet number are the only inputs; which rows come back, and
                // in what order, is decided inside sp_mob_SaleChanceList.
                SqlParameter vrlDeviceId = new SqlParameter("@device_id", SqlDbType.VarChar)
                {
                    Value = vrpDeviceId
                };
                // vrpNumOfRecords is sent unchanged as @numberofrecords; nothing here checks its
                // range.
                SqlParameter vrlNumberOfRecords = new SqlParameter("@numberofrecords", SqlDbType.Int)
                {
                    Value = vrpNumOfRecords
                };
                vrlCommand.Parameters.Add(vrlDeviceId);
                vrlCommand.Parameters.Add(vrlNumberOfRecords);
                // Columns are read by name, so the procedure's result set must contain every
                // column named below; a missing column makes the reader's indexer throw
                // IndexOutOfRangeException and the whole call fails.
                using (SqlDataReader vrlReader = vrlCommand.ExecuteReader())
                {
                    // One entity per row; an empty result set yields an empty list, which is still
                    // passed to the encoder.
                    while (vrlReader.Read())
                    {
                        ClE_SaleChance vrlChance = new ClE_SaleChance();
                        // Every column is guarded against DBNull; a NULL leaves the property at
                        // the entity's own default, and because ConvertToJSON writes every
                        // property, that default is still sent to the device rather than omitted.
                        if (vrlReader["tr_Id"] != System.DBNull.Value)
                        {
                            // Convert.ToInt32 accepts any numeric column type that fits in an int;
                            // a value out of range throws OverflowException and aborts the whole
                            // packet.
                            vrlChance.Id = Convert.ToInt32(vrlReader["tr_Id"]);
                        }
                        if (vrlReader["tr_Nazwa"] != System.DBNull.Value)
                        {
                            vrlChance.Name = Convert.ToString(vrlReader["tr_Nazwa"]);
                        }
                        if (vrlReader["tr_Klient"] != System.DBNull.Value)
                        {
                            vrlChance.CustomerId = Convert.ToInt32(vrlReader["tr_Klient"]);
                        }
                        if (vrlReader["tr_Stan"] != System.DBNull.Value)
                        {
                            vrlChance.State = Convert.ToInt32(vrlReader["tr_Stan"]);
                        }
                        if (vrlReader["tr_Status"] != System.DBNull.Value)
                        {
                            vrlChance.Status = Convert.ToInt32(vrlReader["tr_Status"]);
                        }
                        if (vrlReader["tr_Scenariusz"] != System.DBNull.Value)
                        {
                            vrlChance.Scenario = Convert.ToInt32(vrlReader["tr_Scenariusz"]);
                        }
                        if (vrlReader["tr_Etap"] != System.DBNull.Value)
                        {
                            vrlChance.Stage = Convert.ToInt32(vrlReader["tr_Etap"]);
                        }
                        if (vrlReader["tr_DataOtwarcia"] != System.DBNull.Value)
                        {
                            // Dates are kept as DateTime here and only turned into numbers by
                            // Cl_Converter.ConvertDateTimeToLong during encoding, which is the
                            // inverse of the conversion SaleChanceSave applies to incoming dates.
                            vrlChance.OpenDate = Convert.ToDateTime(vrlReader["tr_DataOtwarcia"]);
                        }
                        if (vrlReader["tr_PlanowanaDataZamkniecia"] != System.DBNull.Value)
                        {
                            vrlChance.PlannedEndDate = Convert.ToDateTime(vrlReader["tr_PlanowanaDataZamkniecia"]);
                        }
                        if (vrlReader["tr_DataUtworzenia"] != System.DBNull.Value)
                        {
                            vrlChance.CreationDate = Convert.ToDateTime(vrlReader["tr_DataUtworzenia"]);
                        }
                        if (vrlReader["tr_Utworzyl"] != System.DBNull.Value)
                        {
                            vrlChance.CreatedByUserId = Convert.ToInt32(vrlReader["tr_Utworzyl"]);
                        }
                        if (vrlReader["tr_DataModyfikacji"] != System.DBNull.Value)
                        {
                            vrlChance.ModifyDate = Convert.ToDateTime(vrlReader["tr_DataModyfikacji"]);
                        }
                        if (vrlReader["tr_Zmodyfikowal"] != System.DBNull.Value)
                        {
                            vrlChance.ModifiedByUserId = Convert.ToInt32(vrlReader["tr_Zmodyfikowal"]);
                        }
                        if (vrlReader["tr_DataZamkniecia"] != System.DBNull.Value)
                        {
                            vrlChance.CloseDate = Convert.ToDateTime(vrlReader["tr_DataZamkniecia"]);
                        }
                        if (vrlReader["tr_Zamknal"] != System.DBNull.Value)
                        {
                            vrlChance.ClosedByUserId = Convert.ToInt32(vrlReader["tr_Zamknal"]);
                        }
                        if (vrlReader["tr_MaObsluzyc"] != System.DBNull.Value)
                        {
                            vrlChance.CaretakerId = Convert.ToInt32(vrlReader["tr_MaObsluzyc"]);
                        }
                        if (vrlReader["tr_Oferta"] != System.DBNull.Value)
                        {
                            vrlChance.OfferId = Convert.ToInt32(vrlReader["tr_Oferta"]);
                        }
                        if (vrlReader["tr_WartoscNetto"] != System.DBNull.Value)
                        {
                            // Money amounts stay decimal, so no rounding happens between the
                            // database and the hashtable; formatting is left to the JSON encoder.
                            vrlChance.NettoValue = Convert.ToDecimal(vrlReader["tr_WartoscNetto"]);
                        }
                        if (vrlReader["tr_WartoscBrutto"] != System.DBNull.Value)
                        {
                            vrlChance.GrosValue = Convert.ToDecimal(vrlReader["tr_WartoscBrutto"]);
                        }
                        if (vrlReader["tr_WartoscVat"] != System.DBNull.Value)
                        {
                            vrlChance.VatValue = Convert.ToDecimal(vrlReader["tr_WartoscVat"]);
                        }
                        if (vrlReader["tr_Waluta"] != System.DBNull.Value)
                        {
                            vrlChance.CurrwencySymbol = Convert.ToString(vrlReader["tr_Waluta"]);
                        }
                        if (vrlReader["tr_DokKoncowy"] != System.DBNull.Value)
                        {
                            vrlChance.EndDocumentType = Convert.ToInt32(vrlReader["tr_DokKoncowy"]);
                        }
                        if (vrlReader["tr_DokZamowienieId"] != System.DBNull.Value)
                        {
                            vrlChance.OrderId = Convert.ToInt32(vrlReader["tr_DokZamowienieId"]);
                        }
                        if (vrlReader["tr_DokKoncowyId"] != System.DBNull.Value)
                        {
                            vrlChance.EndDocumentId = Convert.ToInt32(vrlReader["tr_DokKoncowyId"]);
                        }
                        if (vrlReader["tr_DokZamowienieSymbol"] != System.DBNull.Value)
                        {
                            vrlChance.OrderDocumentNumber = Convert.ToString(vrlReader["tr_DokZamowienieSymbol"]);
                        }
                        if (vrlReader["tr_DokKoncowySymbol"] != System.DBNull.Value)
                        {
                            vrlChance.EndDocumentNumber = Convert.ToString(vrlReader["tr_DokKoncowySymbol"]);
                        }
                        if (vrlReader["tr_DlaczegoNieudana"] != System.DBNull.Value)
                        {
                            vrlChance.FailureId = Convert.ToInt32(vrlReader["tr_DlaczegoNieudana"]);
                        }
                        if (vrlReader["tr_WarunkiDostawy"] != System.DBNull.Value)
                        {
                            vrlChance.DeliveryConditions = Convert.ToString(vrlReader["tr_WarunkiDostawy"]);
                        }
                        if (vrlReader["tr_WarunkiPlatnosci"] != System.DBNull.Value)
                        {
                            vrlChance.PaymentConditions = Convert.ToString(vrlReader["tr_WarunkiPlatnosci"]);
                        }
                        if (vrlReader["tr_UwagiDok"] != System.DBNull.Value)
                        {
                            vrlChance.Comment = Convert.ToString(vrlReader["tr_UwagiDok"]);
                        }
                        // The realisation date is handled as text, not as a DateTime, both here
                        // and in SaleChanceSave, so whatever string form the database returns is
                        // passed to the device unchanged.
                        if (vrlReader["tr_DataRealizacji"] != System.DBNull.Value)
                        {
                            vrlChance.RealisationDate = Convert.ToString(vrlReader["tr_DataRealizacji"]);
                        }
                        if (vrlReader["tr_PokazujWKal"] != System.DBNull.Value)
                        {
                            // Convert.ToInt16 accepts either a bool or a number, turning true into
                            // 1 and false into 0, so the flag always reaches the device as a
                            // number.
                            vrlChance.ShowInCalendar = Convert.ToInt16(vrlReader["tr_PokazujWKal"]);
                        }
                        if (vrlReader["tr_Kolor"] != System.DBNull.Value)
                        {
                            vrlChance.Color = Convert.ToString(vrlReader["tr_Kolor"]);
                        }
                        // SyncType 1 selects the branch in ConvertToJSON that writes tr_id,
                        // syncType 1 and tr_sync 1; every record produced here takes that branch.
                        vrlChance.SyncType = 1;
                        vrlChances.Add(vrlChance);
                    }
                }
            }

            // Overload resolution picks the ConvertToJSON taking List<ClE_SaleChance> from the
            // list's static type.
            return ConvertToJSON(vrlChances);

        }
        #endregion

        #region | public static string SaleChanceDescriptionList(SqlConnection vrpConnection, string vrpDeviceId, int vrpNumOfRecords)
        /// <summary>
        /// Zwraca liste opisów do transakcji
        /// </summary>
        /// <param name="vrpDeviceId">Identyfikator urz¹dzenia</param>
        /// <param name="vrpNumOfRecords">Numer paczki</param>
        /// <param name="vrpConnection">Connection SQL Server</param>
        /// <returns>Lista opisów do transakcji w postaci formatu JSON</returns>
        public static string SaleChanceDescriptionList(SqlConnection vrpConnection, string vrpDeviceId, int vrpNumOfRecords)
        {

            // Same packet pattern as SaleChanceList but with only three columns per row; the list
            // is complete before the reader closes.
            List<ClE_SaleChanceDescription> vrlChanceDescriptions = new List<ClE_SaleChanceDescription>();

            // The command is disposed here; the caller's connection stays open, and as with the
            // list read no transaction is attached.
            using (SqlCommand vrlCommand = new SqlCommand("sp_mob_SaleChanceDescriptionList"))
            {
                vrlCommand.CommandType = CommandType.StoredProcedure;
                vrlCommand.Connection = vrpConnection;
                // Parameter names match the list procedure, so both streams are driven by the same
                // device id and packet number pair.
                SqlParameter vrlDeviceId = new SqlParameter("@device_id", SqlDbType.VarChar)
                {
                    Value = vrpDeviceId
                };
                SqlParameter vrlNumberOfRecords = new SqlParameter("@numberofrecords", SqlDbType.Int)
                {
                    Value = vrpNumOfRecords
                };
                vrlCommand.Parameters.Add(vrlDeviceId);
                vrlCommand.Parameters.Add(vrlNumberOfRecords);
                // Column lookup is by name; the procedure must return tro_Id, tro_Opis and
                // tro_Transakcja or the indexer throws.
                using (SqlDataReader vrlReader = vrlCommand.ExecuteReader())
                {
                    while (vrlReader.Read())
                    {
                        ClE_SaleChanceDescription vrlChance = new ClE_SaleChanceDescription();
                        // NULL columns leave the entity defaults in place, and those defaults are
                        // encoded like real values.
                        if (vrlReader["tro_Id"] != System.DBNull.Value)
                        {
                            vrlChance.Id = Convert.ToInt32(vrlReader["tro_Id"]);
                        }
                        if (vrlReader["tro_Opis"] != System.DBNull.Value)
                        {
                            vrlChance.Description = Convert.ToString(vrlReader["tro_Opis"]);
                        }
                        if (vrlReader["tro_Transakcja"] != System.DBNull.Value)
                        {
                            // TransactionId carries the owning sale chance's id, so the device can
                            // link each description to a record received from SaleChanceList.
                            vrlChance.TransactionId = Convert.ToInt32(vrlReader["tro_Transakcja"]);
                        }
                        // SyncType 1 makes ConvertToJSON emit tro_id with syncType 1 for every
                        // description read here.
                        vrlChance.SyncType = 1;
                        vrlChanceDescriptions.Add(vrlChance);
                    }
                }
            }

            // Encoded by the description overload of ConvertToJSON, chosen from the list's element
            // type.
            return ConvertToJSON(vrlChanceDescriptions);

        }
        #endregion

        #region | public static void ListOK(SqlConnection vrpConnection, int vrpPacketSize, string vrpDeviceId)
        /// <summary>
        /// Informuje SQL Server o pobraniu paczki danych
        /// </summary>
        /// <param name="vrpConnection">Connection SQL Server</param>
        /// <param name="vrpPacketSize">Rozmiar paczki</param>
        /// <param name="vrpDeviceId">Id urz¹dzenia</param>
        public static void ListOK(SqlConnection vrpConnection, int vrpPacketSize, String vrpDeviceId)
        {

            // Only the key column name tells the shared base-class routine which record kind the
            // acknowledgement is for; DescListOK makes the same call with tro_Id. The packet size
            // is passed through unchanged.
            ProcedureOK(vrpConnection, vrpPacketSize, vrpDeviceId, "tr_Id");

        }
        #endregion

        #region | public static void ListEND(SqlConnection vrpConnection, string vrpDeviceId)
        /// <summary>
        /// Informuje SQL Server o pobraniu ostatniej paczki danych
        /// </summary>
        /// <param name="vrpConnection">Connection SQL Server</param>
        /// <param name="vrpDeviceId">Id urz¹dzenia</param>
        public static void ListEND(SqlConnection vrpConnection, String vrpDeviceId)
        {

            // Also called from SaleChanceCountGet when the count drops to zero, so a caller
            // normally reaches it without calling it directly.
            ProcedureEND(vrpConnection, vrpDeviceId, "tr_Id");

        }
        #endregion

        #region | public static void DescListOK(SqlConnection vrpConnection, int vrpPacketSize, string vrpDeviceId)
        /// <summary>
        /// Informuje SQL Server o pobraniu paczki danych
        /// </summary>
        /// <param name="vrpConnection">Connection SQL Server</param>
        /// <param name="vrpPacketSize">Rozmiar paczki</param>
        /// <param name="vrpDeviceId">Id urz¹dzenia</param>
        public static void DescListOK(SqlConnection vrpConnection, int vrpPacketSize, String vrpDeviceId)
        {

            // Identical to ListOK except for the tro_Id key, which routes the acknowledgement to
            // the description stream.
            ProcedureOK(vrpConnection, vrpPacketSize, vrpDeviceId, "tro_Id");

        }
        #endregion

        #region | public static void DescListEND(SqlConnection vrpConnection, string vrpDeviceId)
        /// <summary>
        /// Informuje SQL Server o pobraniu ostatniej paczki danych
        /// </summary>
        /// <param name="vrpConnection">Connection SQL Server</param>
        /// <param name="vrpDeviceId">Id urz¹dzenia</param>
        public static void DescListEND(SqlConnection vrpConnection, String vrpDeviceId)
        {

            // Called from SaleChanceDescriptionCountGet when no descriptions remain; passing
            // tro_Id keeps the description end separate from the sale-chance end.
            ProcedureEND(vrpConnection, vrpDeviceId, "tro_Id");

        }
        #endregion

        #region | private static string ConvertToJSON(List<ClE_SaleChance> vrpChances)
        /// <summary>
        /// Konwertuje liste transakcji na obiekt JSON
        /// </summary>
        /// <param name="vrpChances">Lista transakcji</param>
        /// <returns>String w postaci JSON</returns>
        private static string ConvertToJSON(List<ClE_SaleChance> vrpChances)
        {

            // Each record becomes one Hashtable in an ArrayList, and the array as a whole is
            // encoded, so the output is a JSON array of objects, one per record.
            ArrayList vrlChanceArray = new ArrayList();
            foreach (ClE_SaleChance vrlChance in vrpChances)
            {
                Hashtable vrlChanceHashtable = new Hashtable();
                // SyncType 0 writes the key as "id" with syncType 0 and no tr_sync; any other
                // value writes tr_id with syncType 1 and tr_sync 1. A SyncType of 2, for example,
                // still goes out as syncType 1.
                if (vrlChance.SyncType == 0)
                {
                    vrlChanceHashtable.Add("id", vrlChance.Id);
                    vrlChanceHashtable.Add("syncType", 0);
                }
                else
                {
                    vrlChanceHashtable.Add("tr_id", vrlChance.Id);
                    vrlChanceHashtable.Add("syncType", 1);
                    vrlChanceHashtable.Add("tr_sync", 1);
                }
                // Every remaining property is written whether or not the database column was NULL;
                // Hashtable.Add throws on a duplicate key, so each key may appear only once per
                // record.
                vrlChanceHashtable.Add("tr_nazwa", vrlChance.Name);
                vrlChanceHashtable.Add("tr_klient", vrlChance.CustomerId);
                vrlChanceHashtable.Add("tr_stan", vrlChance.State);
                vrlChanceHashtable.Add("tr_status", vrlChance.Status);
                vrlChanceHashtable.Add("tr_scenariusz", vrlChance.Scenario);
                vrlChanceHashtable.Add("tr_etap", vrlChance.Stage);
                // Dates go out as numbers produced by Cl_Converter.ConvertDateTimeToLong, and
                // SaleChanceSave reads them back with ConvertLongToDateTime, so the device must
                // return dates in the same numeric form it received.
                vrlChanceHashtable.Add("tr_dataOtwarcia", Cl_Converter.ConvertDateTimeToLong(vrlChance.OpenDate));
                vrlChanceHashtable.Add("tr_planowanaDataZamkniecia", Cl_Converter.ConvertDateTimeToLong(vrlChance.PlannedEndDate));
                vrlChanceHashtable.Add("tr_dataUtworzenia", Cl_Converter.ConvertDateTimeToLong(vrlChance.CreationDate));
                vrlChanceHashtable.Add("tr_utworzyl", vrlChance.CreatedByUserId);
                vrlChanceHashtable.Add("tr_dataModyfikacji", Cl_Converter.ConvertDateTimeToLong(vrlChance.ModifyDate));
                vrlChanceHashtable.Add("tr_zmodyfikowal", vrlChance.ModifiedByUserId);
                vrlChanceHashtable.Add("tr_dataZamkniecia", Cl_Converter.ConvertDateTimeToLong(vrlChance.CloseDate));
                vrlChanceHashtable.Add("tr_zamknal", vrlChance.ClosedByUserId);
                vrlChanceHashtable.Add("tr_maObsluzyc", vrlChance.CaretakerId);
                vrlChanceHashtable.Add("tr_oferta", vrlChance.OfferId);
                // Net, gross and VAT amounts are written as decimal values; nothing here checks
                // that gross equals net plus VAT.
                vrlChanceHashtable.Add("tr_wartoscNetto", vrlChance.NettoValue);
                vrlChanceHashtable.Add("tr_wartoscBrutto", vrlChance.GrosValue);
                vrlChanceHashtable.Add("tr_wartoscVat", vrlChance.VatValue);
                vrlChanceHashtable.Add("tr_waluta", vrlChance.CurrwencySymbol);
                vrlChanceHashtable.Add("tr_dokKoncowy", vrlChance.EndDocumentType);
                vrlChanceHashtable.Add("tr_dokZamowienieId", vrlChance.OrderId);
                vrlChanceHashtable.Add("tr_dokKoncowyId", vrlChance.EndDocumentId);
                vrlChanceHashtable.Add("tr_dokZamowienieSymbol", vrlChance.OrderDocumentNumber);
                vrlChanceHashtable.Add("tr_dokKoncowySymbol", vrlChance.EndDocumentNumber);
                vrlChanceHashtable.Add("tr_dlaczegoNieudana", vrlChance.FailureId);
                vrlChanceHashtable.Add("tr_warunkiDostawy", vrlChance.DeliveryConditions);
                vrlChanceHashtable.Add("tr_warunkiPlatnosci", vrlChance.PaymentConditions);
                vrlChanceHashtable.Add("tr_uwagiDok", vrlChance.Comment);
                // The realisation date is passed on as the string read from the database.
                vrlChanceHashtable.Add("tr_dataRealizacji", vrlChance.RealisationDate);
                // The calendar flag is already 0 or 1 from SaleChanceList, so the device sees a
                // number rather than a boolean.
                vrlChanceHashtable.Add("tr_pokazujWKal", vrlChance.ShowInCalendar);
                vrlChanceHashtable.Add("tr_kolor", vrlChance.Color);
                vrlChanceArray.Add(vrlChanceHashtable);
            }
            // The whole packet is encoded in one call; an empty list produces whatever the encoder
            // writes for an empty array.
            return JSON.JSON.JsonEncode(vrlChanceArray);

        }
        #endregion

        #region | private static string ConvertToJSON(List<ClE_SaleChanceDescription> vrpChanceDescriptions)
        /// <summary>
        /// Konwertuje liste opisów do transakcji na obiekt JSON
        /// </summary>
        /// <param name="vrpChanceDescriptions">Lista opisów do transakcji</param>
        /// <returns>String w postaci JSON</returns>
        private static string ConvertToJSON(List<ClE_SaleChanceDescription> vrpChanceDescriptions)
        {

            // Same shape as the sale-chance encoder, one Hashtable per description inside an
            // ArrayList.
            ArrayList vrlChanceDescriptions = new ArrayList();
            foreach (ClE_SaleChanceDescription vrlChanceDescription in vrpChanceDescriptions)
            {
                Hashtable vrlChanceHashtable = new Hashtable();
                // The SyncType 0 branch writes "id" and syncType 0; every other value writes
                // tro_id and syncType 1. Unlike the sale-chance encoder, neither branch writes a
                // sync flag of its own.
                if (vrlChanceDescription.SyncType == 0)
                {
                    vrlChanceHashtable.Add("id", vrlChanceDescription.Id);
                    vrlChanceHashtable.Add("syncType", 0);
                }
                else
                {
                    vrlChanceHashtable.Add("tro_id", vrlChanceDescription.Id);
                    vrlChanceHashtable.Add("syncType", 1);
                }
                // Description text and owning sale-chance id are written for every record,
                // including defaults left by NULL columns.
                vrlChanceHashtable.Add("tro_opis", vrlChanceDescription.Description);
                vrlChanceHashtable.Add("tro_transakcja", vrlChanceDescription.TransactionId);
                vrlChanceDescriptions.Add(vrlChanceHashtable);
            }
            return JSON.JSON.JsonEncode(vrlChanceDescriptions);

        }
        #endregion

        #region | public static string SaleChanceSave(SqlConnection vrpConnection, ArrayList vrpData, String vrpDeviceID)
        /// <summary>
        /// Metoda zapisuje transakcje 
        /// </summary>
        /// <param name="vrpConnection"></param>
        /// <param name="vrpData"></param>
        /// <param name="vrpDeviceID"></param>
        /// <returns>Odebrana transakcja w postaci</returns>
        public static string SaleChanceSave(SqlConnection vrpConnection, ArrayList vrpData, String vrpDeviceID)
        {

            // The response collects one Hashtable per saved record, pairing the id the device sent
            // with the id the procedure returned.
            ArrayList vrlSaleChanceList = new ArrayList();

            // Each element is cast to Hashtable, so an element of another type throws
            // InvalidCastException before its transaction starts. An empty vrpData does no
            // database work and returns an encoded empty array.
            foreach (Hashtable vrlData in vrpData)
            {

                // One transaction per uploaded record: if the third record fails, only its work is
                // rolled back, the first two stay committed, and the rethrown exception means the
                // caller never receives the response listing them. BeginTransaction needs an open
                // connection with no other local transaction pending.
                using (SqlTransaction vrlTransaction = vrpConnection.BeginTransaction("dalnoTiaOfferSave"))
                {
                    // Declared outside the try so the second command can read tr_idsys from it
                    // after the save procedure has filled it.
                    Hashtable vrlSaleChance = new Hashtable();

                    try
                    {
                        using (SqlCommand vrlCommand = new SqlCommand("sp_mob_SaleChanceSave"))
                        {
                            vrlCommand.CommandType = CommandType.StoredProcedure;
                            vrlCommand.Connection = vrpConnection;
                            // SqlClient requires every command on a connection with a pending
                            // local transaction to carry that transaction, so both commands in
                            // this block set it.
                            vrlCommand.Transaction = vrlTransaction;

                            // This procedure's parameter is @deviceID, unlike the @device_id used
                            // by the read procedures; each name must match its own procedure's
                            // declaration.
                            SqlParameter vrlDeviceID = new SqlParameter("@deviceID", SqlDbType.VarChar)
                            {
                                Value = vrpDeviceID
                            };
                            // InputOutput sends the device's tr_id and lets the procedure replace
                            // it; the value left after execution is read back as tr_idsys. A
                            // missing key becomes 0, because Convert.ToInt32 returns 0 for null,
                            // while non-numeric text throws FormatException and rolls the record
                            // back.
                            SqlParameter vrlTransactionId = new SqlParameter("@tr_id", SqlDbType.Int)
                            {
                                Direction = ParameterDirection.InputOutput,
                                Value = Convert.ToInt32(vrlData["tr_id"])
                            };
                            // Convert.ToString returns an empty string for null, so a missing text
                            // key is stored as an empty string rather than NULL; the same holds
                            // for every VarChar field below.
                            SqlParameter vrlTransactionName = new SqlParameter("@tr_nazwa", SqlDbType.VarChar)
                            {
                                Value = Convert.ToString(vrlData["tr_nazwa"])
                            };
                            // Integer keys that are absent from the hashtable arrive as 0, since
                            // Hashtable returns null for a missing key and Convert.ToInt32(null)
                            // is 0.
                            SqlParameter vrlTransactionCustomerId = new SqlParameter("@tr_klient", SqlDbType.Int)
                            {
                                Value = Convert.ToInt32(vrlData["tr_klient"])
                            };
                            SqlParameter vrlTransactionState = new SqlParameter("@tr_stan", SqlDbType.Int)
                            {
                                Value = Convert.ToInt32(vrlData["tr_stan"])
                            };
                            SqlParameter vrlTransactionStatus = new SqlParameter("@tr_status", SqlDbType.Int)
                            {
                                Value = Convert.ToInt32(vrlData["tr_status"])
                            };
                            SqlParameter vrlTransactionScenario = new SqlParameter("@tr_scenariusz", SqlDbType.Int)
                            {
                                Value = Convert.ToInt32(vrlData["tr_scenariusz"])
                            };
                            SqlParameter vrlTransactionStage = new SqlParameter("@tr_etap", SqlDbType.Int)
                            {
                                Value = Convert.ToInt32(vrlData["tr_etap"])
                            };
                            // A missing date key arrives as Convert.ToInt64(null) = 0 before
                            // Cl_Converter turns it into a DateTime. SqlDbType.DateTime only holds
                            // dates from 1753 onward, so a converted value earlier than that makes
                            // ExecuteNonQuery fail and the record roll back.
                            SqlParameter vrlTransactionOpenDate = new SqlParameter("@tr_dataOtwarcia", SqlDbType.DateTime)
                            {
                                Value = Cl_Converter.ConvertLongToDateTime(Convert.ToInt64(vrlData["tr_dataOtwarcia"]))
                            };
                            SqlParameter vrlTransactionPlannedEndDate = new SqlParameter("@tr_planowanaDataZamkniecia", SqlDbType.DateTime)
                            {
                                Value = Cl_Converter.ConvertLongToDateTime(Convert.ToInt64(vrlData["tr_planowanaDataZamkniecia"]))
                            };
                            SqlParameter vrlTransactionCreationDate = new SqlParameter("@tr_dataUtworzenia", SqlDbType.DateTime)
                            {
                                Value = Cl_Converter.ConvertLongToDateTime(Convert.ToInt64(vrlData["tr_dataUtworzenia"]))
                            };
                            SqlParameter vrlTransactionCreatedByUserId = new SqlParameter("@tr_utworzyl", SqlDbType.Int)
                            {
                                Value = Convert.ToInt32(vrlData["tr_utworzyl"])
                            };
                            SqlParameter vrlTransactionModifyDate = new SqlParameter("@tr_dataModyfikacji", SqlDbType.DateTime)
                            {
                                Value = Cl_Converter.ConvertLongToDateTime(Convert.ToInt64(vrlData["tr_dataModyfikacji"]))
                            };
                            SqlParameter vrlTransactionModifiedByUserId = new SqlParameter("@tr_zmodyfikowal", SqlDbType.Int)
                            {
                                Value = Convert.ToInt32(vrlData["tr_zmodyfikowal"])
                            };
                            SqlParameter vrlTransactionCloseDate = new SqlParameter("@tr_dataZamkniecia", SqlDbType.DateTime)
                            {
                                Value = Cl_Converter.ConvertLongToDateTime(Convert.ToInt64(vrlData["tr_dataZamkniecia"]))
                            };
                            SqlParameter vrlTransactionClosedByUserId = new SqlParameter("@tr_zamknal", SqlDbType.Int)
                            {
                                Value = Convert.ToInt32(vrlData["tr_zamknal"])
                            };
                            SqlParameter vrlTransactionCaretakerId = new SqlParameter("@tr_maObsluzyc", SqlDbType.Int)
                            {
                                Value = Convert.ToInt32(vrlData["tr_maObsluzyc"])
                            };
                            SqlParameter vrlTransactionOfferId = new SqlParameter("@tr_oferta", SqlDbType.Int)
                            {
                                Value = Convert.ToInt32(vrlData["tr_oferta"])
                            };
                            // Money parameters take decimals; a missing amount becomes 0. If the
                            // JSON layer hands over a string, Convert.ToDecimal parses it with the
                            // server's current culture.
                            SqlParameter vrlTransactionNettoValue = new SqlParameter("@tr_wartoscNetto", SqlDbType.Money)
                            {
                                Value = Convert.ToDecimal(vrlData["tr_wartoscNetto"])
                            };
                            SqlParameter vrlTransactionGrosValue = new SqlParameter("@tr_wartoscBrutto", SqlDbType.Money)
                            {
                                Value = Convert.ToDecimal(vrlData["tr_wartoscBrutto"])
                            };
                            SqlParameter vrlTransactionVatValue = new SqlParameter("@tr_wartoscVat", SqlDbType.Money)
                            {
                                Value = Convert.ToDecimal(vrlData["tr_wartoscVat"])
                            };
                            SqlParameter vrlTransactionCurrencySymbol = new SqlParameter("@tr_waluta", SqlDbType.VarChar)
                            {
                                Value = Convert.ToString(vrlData["tr_waluta"])
                            };
                            SqlParameter vrlTransactionEndDocumentType = new SqlParameter("@tr_dokKoncowy", SqlDbType.Int)
                            {
                                Value = Convert.ToInt32(vrlData["tr_dokKoncowy"])
                            };
                            SqlParameter vrlTransactionOrderId = new SqlParameter("@tr_dokZamowienieId", SqlDbType.Int)
                            {
                                Value = Convert.ToInt32(vrlData["tr_dokZamowienieId"])
                            };
                            SqlParameter vrlTransactionEndDocumentId = new SqlParameter("@tr_dokKoncowyId", SqlDbType.Int)
                            {
                                Value = Convert.ToInt32(vrlData["tr_dokKoncowyId"])
                            };
                            SqlParameter vrlTransactionOrderDocumentNumber = new SqlParameter("@tr_dokZamowienieSymbol", SqlDbType.VarChar)
                            {
                                Value = Convert.ToString(vrlData["tr_dokZamowienieSymbol"])
                            };
                            SqlParameter vrlTransactionEndDocumentNumber = new SqlParameter("@tr_dokKoncowySymbol", SqlDbType.VarChar)
                            {
                                Value = Convert.ToString(vrlData["tr_dokKoncowySymbol"])
                            };
                            SqlParameter vrlTransactionFailureId = new SqlParameter("@tr_dlaczegoNieudana", SqlDbType.Int)
                            {
                                Value = Convert.ToInt32(vrlData["tr_dlaczegoNieudana"])
                            };
                            SqlParameter vrlTransactionDeliveryConditions = new SqlParameter("@tr_warunkiDostawy", SqlDbType.VarChar)
                            {
                                Value = Convert.ToString(vrlData["tr_warunkiDostawy"])
                            };
                            SqlParameter vrlTransactionPaymentConditions = new SqlParameter("@tr_warunkiPlatnosci", SqlDbType.VarChar)
                            {
                                Value = Convert.ToString(vrlData["tr_warunkiPlatnosci"])
                            };
                            // The realisation date is stored as the text the device sent, matching
                            // how SaleChanceList reads it back as a string.
                            SqlParameter vrlTransactionRealisationDate = new SqlParameter("@tr_dataRealizacji", SqlDbType.VarChar)
                            {
                                Value = Convert.ToString(vrlData["tr_dataRealizacji"])
                            };
                            SqlParameter vrlTransactionComment = new SqlParameter("@tr_uwagiDok", SqlDbType.VarChar)
                            {
                                Value = Convert.ToString(vrlData["tr_uwagiDok"])
                            };
                            // A Bit parameter given an Int16 value: 0 is sent as false and any
                            // other number as true, so the device may send the 0/1 it received.
                            SqlParameter vrlTransactionShowInCalendar = new SqlParameter("@tr_pokazujWKal", SqlDbType.Bit)
                            {
                                Value = Convert.ToInt16(vrlData["tr_pokazujWKal"])
                            };
                            SqlParameter vrlTransactionColor = new SqlParameter("@tr_kolor", SqlDbType.VarChar)
                            {
                                Value = Convert.ToString(vrlData["tr_kolor"])
                            };
                            // Stored-procedure parameters are bound by name, so the order of these
                            // Add calls does not matter, but every name must equal one declared by
                            // sp_mob_SaleChanceSave.
                            vrlCommand.Parameters.Add(vrlDeviceID);
                            vrlCommand.Parameters.Add(vrlTransactionId);
                            vrlCommand.Parameters.Add(vrlTransactionName);
                            vrlCommand.Parameters.Add(vrlTransactionCustomerId);
                            vrlCommand.Parameters.Add(vrlTransactionState);
                            vrlCommand.Parameters.Add(vrlTransactionStatus);
                            vrlCommand.Parameters.Add(vrlTransactionScenario);
                            vrlCommand.Parameters.Add(vrlTransactionStage);
                            vrlCommand.Parameters.Add(vrlTransactionOpenDate);
                            vrlCommand.Parameters.Add(vrlTransactionPlannedEndDate);
                            vrlCommand.Parameters.Add(vrlTransactionCreationDate);
                            vrlCommand.Parameters.Add(vrlTransactionCreatedByUserId);
                            vrlCommand.Parameters.Add(vrlTransactionModifyDate);
                            vrlCommand.Parameters.Add(vrlTransactionModifiedByUserId);
                            vrlCommand.Parameters.Add(vrlTransactionCloseDate);
                            vrlCommand.Parameters.Add(vrlTransactionClosedByUserId);
                            vrlCommand.Parameters.Add(vrlTransactionCaretakerId);
                            vrlCommand.Parameters.Add(vrlTransactionOfferId);
                            vrlCommand.Parameters.Add(vrlTransactionNettoValue);
                            vrlCommand.Parameters.Add(vrlTransactionGrosValue);
                            vrlCommand.Parameters.Add(vrlTransactionVatValue);
                            vrlCommand.Parameters.Add(vrlTransactionCurrencySymbol);
                            vrlCommand.Parameters.Add(vrlTransactionEndDocumentType);
                            vrlCommand.Parameters.Add(vrlTransactionOrderId);
                            vrlCommand.Parameters.Add(vrlTransactionEndDocumentId);
                            vrlCommand.Parameters.Add(vrlTransactionOrderDocumentNumber);
                            vrlCommand.Parameters.Add(vrlTransactionEndDocumentNumber);
                            vrlCommand.Parameters.Add(vrlTransactionFailureId);
                            vrlCommand.Parameters.Add(vrlTransactionDeliveryConditions);
                            vrlCommand.Parameters.Add(vrlTransactionPaymentConditions);
                            vrlCommand.Parameters.Add(vrlTransactionRealisationDate);
                            vrlCommand.Parameters.Add(vrlTransactionComment);
                            vrlCommand.Parameters.Add(vrlTransactionShowInCalendar);
                            vrlCommand.Parameters.Add(vrlTransactionColor);
                            // After ExecuteNonQuery returns, the output value of @tr_id is
                            // available on the parameter object.
                            vrlCommand.ExecuteNonQuery();
                            // The device's own tr_id is copied as the raw object it sent, next to
                            // the server id. Example: a device that sent 12 while the procedure
                            // wrote 4031 into @tr_id gets back {"tr_id":12,"tr_idsys":4031}; if
                            // the procedure leaves @tr_id alone, both values are equal.
                            vrlSaleChance.Add("tr_id", vrlData["tr_id"]);
                            vrlSaleChance.Add("tr_idsys", Convert.ToInt32(vrlTransactionId.Value));
                            // The entry joins the response before the description is saved; if
                            // that second step throws, the exception leaves the method, so the
                            // caller never sees the entry.
                            vrlSaleChanceList.Add(vrlSaleChance);
                        }
                        // empty desc
                        using (SqlCommand vrlCommand = new SqlCommand("sp_mob_SaleChanceHtmlDescriptionSave"))
                        {
                            // The description is written inside the same transaction as the
                            // record, so a failure here also undoes the record's save.
                            vrlCommand.CommandType = CommandType.StoredProcedure;
                            vrlCommand.Connection = vrpConnection;
                            vrlCommand.Transaction = vrlTransaction;

                            // Uses tr_idsys, the id after the save procedure ran, so the
                            // description is attached to the row actually saved even when the
                            // procedure assigned a new id.
                            SqlParameter vrlDescriptionId = new SqlParameter("@tr_id", SqlDbType.Int)
                            {
                                Value = Convert.ToInt32(vrlSaleChance["tr_idsys"])
                            };
                            // Runs for every uploaded record, not only for new ones; whether an
                            // existing description is kept or replaced is decided inside the
                            // procedure.
                            SqlParameter vrlDescription = new SqlParameter("@description", SqlDbType.NText)
                            {
                                Value = vrcEmptyDescription
                            };
                            vrlCommand.Parameters.Add(vrlDescriptionId);
                            vrlCommand.Parameters.Add(vrlDescription);
                            vrlCommand.ExecuteNonQuery();
                        }

                    }
                    catch
                    {
                        // Rollback and rethrow end the whole loop: records after the failing one
                        // are never attempted, and records before it stay committed.
                        vrlTransaction.Rollback();
                        throw;
                    }

                    // Commit happens only after both procedures succeed; the using block then
                    // disposes the transaction object.
                    vrlTransaction.Commit();
                }
            }

            // The response is a JSON array with one id pair per uploaded record, in upload order.
            return JSON.JSON.JsonEncode(vrlSaleChanceList);
        }
        #endregion

        #region | public static string SaleChanceUpdate(SqlConnection vrpConnection, int vrpTransactionId, string vrpDeviceID)
        /// <summary>
        /// Metoda sprawdza czy zmieni³a siê transakcja zwraca zmiany w danych.
        /// </summary>
        /// <param name="vrpConnection"></param>
        /// <param name="vrpTransactionId"></param>
        /// <param name="vrpDeviceID"></param>
        /// <returns></returns>
        public static string SaleChanceUpdate(SqlConnection vrpConnection, Int32 vrpTransactionId, String vrpDeviceID)
        {

            // Assigned only when the reader has rows and used only inside that branch, which is
            // why it can be declared without a value.
            Hashtable vrlDataChanges;

            // A single stored procedure returns everything for the change record; no transaction
            // is attached, so as with the list reads none may be pending on the connection.
            using (SqlCommand vrlCommand = new SqlCommand("sp_mob_SaleChanceChangesGet"))
            {
                vrlCommand.CommandType = CommandType.StoredProcedure;
                vrlCommand.Connection = vrpConnection;

                // The top-level result: header fields, sale-chance fields and description fields
                // side by side, plus a nested "order" object, or the two-key removal marker when
                // no row comes back.
                Hashtable vrlChanges = new Hashtable();

                SqlParameter vrlSaleChanceDeviceId = new SqlParameter("@device_id", SqlDbType.VarChar)
                {
                    Value = vrpDeviceID
                };

                // The id the device asks about; it is echoed back unchanged in the removal marker
                // below.
                SqlParameter vrlSaleChanceTransactionId = new SqlParameter("@tr_Id", SqlDbType.Int)
                {
                    Value = vrpTransactionId
                };

                vrlCommand.Parameters.Add(vrlSaleChanceDeviceId);
                vrlCommand.Parameters.Add(vrlSaleChanceTransactionId);


                // The reader and command are both disposed when the method returns from inside the
                // using blocks.
                using (SqlDataReader vrlReader = vrlCommand.ExecuteReader())
                {

                    // No rows at all is taken as a removed record; what counts as removed is
                    // decided by the procedure's empty result.
                    if (vrlReader.HasRows)
                    {

                        // The first row is read explicitly because it supplies the header, the
                        // sale-chance fields, the description and the first position; the loop
                        // further down reads the remaining rows for positions only.
                        vrlReader.Read();

                        #region SaleChanceHeader

                        // Header fields with no else branch are simply left out when NULL, so the
                        // device must treat those keys as optional; fields with an else branch are
                        // always present.
                        if (vrlReader["dok_DataWyst"] != System.DBNull.Value)
                        {
                            // Header dates are converted to the same numeric form used for tr_
                            // dates, through Convert.ToDateTime and
                            // Cl_Converter.ConvertDateTimeToLong.
                            vrlChanges.Add("io_date", Cl_Converter.ConvertDateTimeToLong(Convert.ToDateTime(vrlReader["dok_DataWyst"])));
                        }
                        if (vrlReader["dok_DataZakonczenia"] != System.DBNull.Value)
                        {
                            vrlChanges.Add("io_datereal", Cl_Converter.ConvertDateTimeToLong(Convert.ToDateTime(vrlReader["dok_DataZakonczenia"])));
                        }
                        else
                        {
                            // io_datereal is always present: 0 stands for a missing end date.
                            vrlChanges.Add("io_datereal", 0);
                        }
                        if (vrlReader["dok_MagId"] != System.DBNull.Value)
                        {
                            // Header values other than dates are stored as the raw reader objects,
                            // so their JSON form depends on how the encoder writes each column's
                            // CLR type.
                            vrlChanges.Add("io_xwa_id", vrlReader["dok_MagId"]);
                        }
                        if (vrlReader["dok_OdbiorcaId"] != System.DBNull.Value)
                        {
                            vrlChanges.Add("io_cu_idrec", vrlReader["dok_OdbiorcaId"]);
                        }
                        else
                        {
                            // Recipient and payer ids default to 0 when NULL, so both keys always
                            // reach the device.
                            vrlChanges.Add("io_cu_idrec", 0);
                        }
                        if (vrlReader["dok_PlatnikId"] != System.DBNull.Value)
                        {
                            vrlChanges.Add("io_cu_id", vrlReader["dok_PlatnikId"]);
                        }
                        else
                        {
                            vrlChanges.Add("io_cu_id", 0);
                        }
                        if (vrlReader["dok_WartNetto"] != System.DBNull.Value)
                        {
                            vrlChanges.Add("io_valnet", vrlReader["dok_WartNetto"]);
                        }
                        if (vrlReader["dok_WartBrutto"] != System.DBNull.Value)
                        {
                            vrlChanges.Add("io_valgros", vrlReader["dok_WartBrutto"]);
                        }
                        if (vrlReader["dok_CenyPoziom"] != System.DBNull.Value)
                        {
                            vrlChanges.Add("io_tl_id", vrlReader["dok_CenyPoziom"]);
                        }
                        if (vrlReader["dok_Waluta"] != System.DBNull.Value)
                        {
                            vrlChanges.Add("io_cursymbol", vrlReader["dok_Waluta"]);
                        }
                        if (vrlReader["dok_KwGotowka"] != System.DBNull.Value)
                        {
                            vrlChanges.Add("io_dec3", vrlReader["dok_KwGotowka"]);
                        }
                        else
                        {
                            // io_dec3, io_dec1 and io_dec4 default to 0 when their column is NULL,
                            // so the device always gets numbers for them.
                            vrlChanges.Add("io_dec3", 0);
                        }
                        // io_dec2 and io_dec5 are always 0; no column feeds them.
                        vrlChanges.Add("io_dec2", 0);
                        vrlChanges.Add("io_dec5", 0);
                        if (vrlReader["dok_KwKarta"] != System.DBNull.Value)
                        {
                            vrlChanges.Add("io_dec1", vrlReader["dok_KwKarta"]);
                        }
                        else
                        {
                            vrlChanges.Add("io_dec1", 0);
                        }
                        if (vrlReader["dok_KwDoZaplaty"] != System.DBNull.Value)
                        {
                            vrlChanges.Add("io_dec4", vrlReader["dok_KwDoZaplaty"]);
                        }
                        else
                        {
                            vrlChanges.Add("io_dec4", 0);
                        }
                        if (vrlReader["dok_PlatTermin"] != System.DBNull.Value)
                        {
                            vrlChanges.Add("io_datepay", Cl_Converter.ConvertDateTimeToLong(Convert.ToDateTime(vrlReader["dok_PlatTermin"])));
                        }
                        if (vrlReader["dok_NrPelny"] != System.DBNull.Value)
                        {
                            vrlChanges.Add("io_nrful", vrlReader["dok_NrPelny"]);
                        }
                        if (vrlReader["dok_Uwagi"] != System.DBNull.Value)
                        {
                            vrlChanges.Add("io_note", vrlReader["dok_Uwagi"]);
                        }
                        if (vrlReader["dok_Tytul"] != System.DBNull.Value)
                        {
                            vrlChanges.Add("io_title", vrlReader["dok_Tytul"]);
                        }
                        if (vrlReader["dok_Status"] != System.DBNull.Value)
                        {
                            vrlChanges.Add("io_status", vrlReader["dok_Status"]);
                        }
                        // nzf_Wartosc comes from the same row as the header and is left out when
                        // NULL.
                        if (vrlReader["nzf_Wartosc"] != System.DBNull.Value)
                        {
                            vrlChanges.Add("io_valrest", vrlReader["nzf_Wartosc"]);
                        }
                        #endregion

                        #region SaleChance
                        // A shallow copy of the header keys only, taken before any tr_ or tro_ key
                        // is added. The header therefore appears twice in the output: once at the
                        // top level next to the sale-chance fields, and once under "order" next to
                        // the positions.
                        vrlDataChanges = (Hashtable)vrlChanges.Clone();
                        if (vrlReader["tr_Id"] != System.DBNull.Value)
                        {
                            // From here the sale-chance columns go only into the top-level table,
                            // converted to the same types SaleChanceList uses, and each is left
                            // out when NULL.
                            vrlChanges.Add("tr_id", Convert.ToInt32(vrlReader["tr_Id"]));
                        }
                        if (vrlReader["tr_Nazwa"] != System.DBNull.Value)
                        {
                            vrlChanges.Add("tr_nazwa", Convert.ToString(vrlReader["tr_Nazwa"]));
                        }
                        if (vrlReader["tr_Klient"] != System.DBNull.Value)
                        {
                            vrlChanges.Add("tr_klient", Convert.ToInt32(vrlReader["tr_Klient"]));
                        }
                        if (vrlReader["tr_Stan"] != System.DBNull.Value)
                        {
                            vrlChanges.Add("tr_stan", Convert.ToInt32(vrlReader["tr_Stan"]));
                        }
                        if (vrlReader["tr_Status"] != System.DBNull.Value)
                        {
                            vrlChanges.Add("tr_status", Convert.ToInt32(vrlReader["tr_Status"]));
                        }
                        if (vrlReader["tr_Scenariusz"] != System.DBNull.Value)
                        {
                            vrlChanges.Add("tr_scenariusz", Convert.ToInt32(vrlReader["tr_Scenariusz"]));
                        }
                        if (vrlReader["tr_Etap"] != System.DBNull.Value)
                        {
                            vrlChanges.Add("tr_etap", Convert.ToInt32(vrlReader["tr_Etap"]));
                        }
                        if (vrlReader["tr_DataOtwarcia"] != System.DBNull.Value)
                        {
                            // Dates use the numeric form produced by Cl_Converter, the same one
                            // SaleChanceList sends.
                            vrlChanges.Add("tr_dataOtwarcia", Cl_Converter.ConvertDateTimeToLong(Convert.ToDateTime(vrlReader["tr_DataOtwarcia"])));
                        }
                        if (vrlReader["tr_PlanowanaDataZamkniecia"] != System.DBNull.Value)
                        {
                            vrlChanges.Add("tr_planowanaDataZamkniecia", Cl_Converter.ConvertDateTimeToLong(Convert.ToDateTime(vrlReader["tr_PlanowanaDataZamkniecia"])));
                        }
                        if (vrlReader["tr_DataUtworzenia"] != System.DBNull.Value)
                        {
                            vrlChanges.Add("tr_dataUtworzenia", Cl_Converter.ConvertDateTimeToLong(Convert.ToDateTime(vrlReader["tr_DataUtworzenia"])));
                        }
                        if (vrlReader["tr_Utworzyl"] != System.DBNull.Value)
                        {
                            vrlChanges.Add("tr_utworzyl", Convert.ToInt32(vrlReader["tr_Utworzyl"]));
                        }
                        if (vrlReader["tr_DataModyfikacji"] != System.DBNull.Value)
                        {
                            vrlChanges.Add("tr_dataModyfikacji", Cl_Converter.ConvertDateTimeToLong(Convert.ToDateTime(vrlReader["tr_DataModyfikacji"])));
                        }
                        if (vrlReader["tr_Zmodyfikowal"] != System.DBNull.Value)
                        {
                            vrlChanges.Add("tr_zmodyfikowal", Convert.ToInt32(vrlReader["tr_Zmodyfikowal"]));
                        }
                        if (vrlReader["tr_DataZamkniecia"] != System.DBNull.Value)
                        {
                            vrlChanges.Add("tr_dataZamkniecia", Cl_Converter.ConvertDateTimeToLong(Convert.ToDateTime(vrlReader["tr_DataZamkniecia"])));
                        }
                        if (vrlReader["tr_Zamknal"] != System.DBNull.Value)
                        {
                            vrlChanges.Add("tr_zamknal", Convert.ToInt32(vrlReader["tr_Zamknal"]));
                        }
                        if (vrlReader["tr_MaObsluzyc"] != System.DBNull.Value)
                        {
                            vrlChanges.Add("tr_maObsluzyc", Convert.ToInt32(vrlReader["tr_MaObsluzyc"]));
                        }
                        if (vrlReader["tr_Oferta"] != System.DBNull.Value)
                        {
                            vrlChanges.Add("tr_oferta", Convert.ToInt32(vrlReader["tr_Oferta"]));
                        }
                        if (vrlReader["tr_WartoscNetto"] != System.DBNull.Value)
                        {
                            vrlChanges.Add("tr_wartoscNetto", Convert.ToDecimal(vrlReader["tr_WartoscNetto"]));
                        }
                        if (vrlReader["tr_WartoscBrutto"] != System.DBNull.Value)
                        {
                            vrlChanges.Add("tr_wartoscBrutto", Convert.ToDecimal(vrlReader["tr_WartoscBrutto"]));
                        }
                        if (vrlReader["tr_WartoscVat"] != System.DBNull.Value)
                        {
                            vrlChanges.Add("tr_wartoscVat", Convert.ToDecimal(vrlReader["tr_WartoscVat"]));
                        }
                        if (vrlReader["tr_Waluta"] != System.DBNull.Value)
                        {
                            vrlChanges.Add("tr_waluta", Convert.ToString(vrlReader["tr_Waluta"]));
                        }
                        // The only sale-chance field with a fallback: a NULL end-document type is
                        // sent as 1, while every other NULL tr_ field is left out.
                        if (vrlReader["tr_dokKoncowy"] != System.DBNull.Value)
                        {
                            vrlChanges.Add("tr_dokKoncowy", Convert.ToInt32(vrlReader["tr_DokKoncowy"]));
                        }
                        else
                        {
                            vrlChanges.Add("tr_dokKoncowy", 1);
                        }
                        if (vrlReader["tr_DokZamowienieId"] != System.DBNull.Value)
                        {
                            vrlChanges.Add("tr_dokZamowienieId", Convert.ToInt32(vrlReader["tr_DokZamowienieId"]));
                        }
                        if (vrlReader["tr_DokKoncowyId"] != System.DBNull.Value)
                        {
                            vrlChanges.Add("tr_dokKoncowyId", Convert.ToInt32(vrlReader["tr_DokKoncowyId"]));
                        }
                        if (vrlReader["tr_DokZamowienieSymbol"] != System.DBNull.Value)
                        {
                            vrlChanges.Add("tr_dokZamowienieSymbol", Convert.ToString(vrlReader["tr_DokZamowienieSymbol"]));
                        }
                        if (vrlReader["tr_DokKoncowySymbol"] != System.DBNull.Value)
                        {
                            vrlChanges.Add("tr_dokKoncowySymbol", Convert.ToString(vrlReader["tr_DokKoncowySymbol"]));
                        }
                        if (vrlReader["tr_DlaczegoNieudana"] != System.DBNull.Value)
                        {
                            vrlChanges.Add("tr_dlaczegoNieudana", Convert.ToInt32(vrlReader["tr_DlaczegoNieudana"]));
                        }
                        if (vrlReader["tr_WarunkiDostawy"] != System.DBNull.Value)
                        {
                            vrlChanges.Add("tr_warunkiDostawy", Convert.ToString(vrlReader["tr_WarunkiDostawy"]));
                        }
                        if (vrlReader["tr_warunkiPlatnosci"] != System.DBNull.Value)
                        {
                            vrlChanges.Add("tr_warunkiPlatnosci", Convert.ToString(vrlReader["tr_WarunkiPlatnosci"]));
                        }
                        if (vrlReader["tr_UwagiDok"] != System.DBNull.Value)
                        {
                            vrlChanges.Add("tr_uwagiDok", Convert.ToString(vrlReader["tr_UwagiDok"]));
                        }
                        if (vrlReader["tr_DataRealizacji"] != System.DBNull.Value)
                        {
                            // The realisation date is sent as text, as in SaleChanceList.
                            vrlChanges.Add("tr_dataRealizacji", Convert.ToString(vrlReader["tr_DataRealizacji"]));
                        }
                        if (vrlReader["tr_PokazujWKal"] != System.DBNull.Value)
                        {
                            // Converted to 0 or 1 with Convert.ToInt16, matching the list
                            // encoding.
                            vrlChanges.Add("tr_pokazujWKal", Convert.ToInt16(vrlReader["tr_PokazujWKal"]));
                        }
                        if (vrlReader["tr_Kolor"] != System.DBNull.Value)
                        {
                            vrlChanges.Add("tr_kolor", Convert.ToString(vrlReader["tr_Kolor"]));
                        }
                        #endregion

                        #region SaleChanceDescription
                        // Description columns come from the first row only, so at most one
                        // description is returned with the record.
                        if (vrlReader["tro_Id"] != System.DBNull.Value)
                        {
                            vrlChanges.Add("tro_id", Convert.ToInt32(vrlReader["tro_Id"]));
                        }
                        if (vrlReader["tro_Opis"] != System.DBNull.Value)
                        {
                            vrlChanges.Add("tro_opis", Convert.ToString(vrlReader["tro_Opis"]));
                        }
                        if (vrlReader["tro_Transakcja"] != System.DBNull.Value)
                        {
                            vrlChanges.Add("tro_transakcja", Convert.ToInt32(vrlReader["tro_Transakcja"]));
                        }
                        #endregion

                        #region SaleChanceHeaderPositions
                        // Positions are collected from every row of the result, starting with the
                        // first row read above.
                        ArrayList vrlPositions = new ArrayList();
                        Hashtable vrlHashtablePosition = new Hashtable();
                        // iol_lp is the position's line number, taken from ob_DokHanLp; it is left
                        // out when NULL.
                        if (vrlReader["ob_DokHanLp"] != System.DBNull.Value)
                        {
                            vrlHashtablePosition.Add("iol_lp", vrlReader["ob_DokHanLp"]);
                        }
                        // A position with a product id gets iol_single 0; one without gets
                        // iol_pr_id 0 and iol_single 1, so both keys are always present.
                        if (vrlReader["ob_TowId"] != System.DBNull.Value)
                        {
                            vrlHashtablePosition.Add("iol_pr_id", vrlReader["ob_TowId"]);
                            vrlHashtablePosition.Add("iol_single", 0);
                        }
                        else
                        {
                            vrlHashtablePosition.Add("iol_pr_id", 0);
                            vrlHashtablePosition.Add("iol_single", 1);
                        }
                        if (vrlReader["ob_Jm"] != System.DBNull.Value)
                        {
                            vrlHashtablePosition.Add("iol_um", vrlReader["ob_Jm"]);
                        }
                        if (vrlReader["ob_Ilosc"] != System.DBNull.Value)
                        {
                            vrlHashtablePosition.Add("iol_quan", vrlReader["ob_Ilosc"]);
                        }
                        if (vrlReader["ob_CenaNetto"] != System.DBNull.Value)
                        {
                            vrlHashtablePosition.Add("iol_pricenet", vrlReader["ob_CenaNetto"]);
                        }
                        if (vrlReader["ob_CenaBrutto"] != System.DBNull.Value)
                        {
                            vrlHashtablePosition.Add("iol_pricegros", vrlReader["ob_CenaBrutto"]);
                        }
                        if (vrlReader["ob_Rabat"] != System.DBNull.Value)
                        {
                            vrlHashtablePosition.Add("iol_discount", vrlReader["ob_Rabat"]);
                        }
                        if (vrlReader["ob_VatId"] != System.DBNull.Value)
                        {
                            vrlHashtablePosition.Add("iol_xva_id", vrlReader["ob_VatId"]);
                        }
                        if (vrlReader["ob_CenaNettoRabat"] != System.DBNull.Value)
                        {
                            vrlHashtablePosition.Add("iol_pricenetdis", vrlReader["ob_CenaNettoRabat"]);
                        }
                        if (vrlReader["ob_CenaBruttoRabat"] != System.DBNull.Value)
                        {
                            vrlHashtablePosition.Add("iol_pricegrosdis", vrlReader["ob_CenaBruttoRabat"]);
                        }
                        if (vrlReader["ob_WartNetto"] != System.DBNull.Value)
                        {
                            vrlHashtablePosition.Add("iol_valnet", vrlReader["ob_WartNetto"]);
                        }
                        if (vrlReader["ob_WartBrutto"] != System.DBNull.Value)
                        {
                            vrlHashtablePosition.Add("iol_valgros", vrlReader["ob_WartBrutto"]);
                        }
                        if (vrlReader["ob_Opis"] != System.DBNull.Value)
                        {
                            // The position text is split on line feeds: "Widget\nRush" gives
                            // prdesc "Widget" and note "Rush"; "Rush" alone gives an empty prdesc
                            // and note "Rush"; for "A\nB\nC" only A and B are kept.
                            String[] vrlTemporary = Convert.ToString(vrlReader["ob_Opis"]).Split('\n');
                            if (vrlTemporary.Length > 1)
                            {
                                vrlHashtablePosition.Add("iol_prdesc", (String)vrlTemporary[0]);
                                vrlHashtablePosition.Add("iol_note", (String)vrlTemporary[1]);
                            }
                            else
                            {
                                vrlHashtablePosition.Add("iol_prdesc", "");
                                vrlHashtablePosition.Add("iol_note", (String)vrlTemporary[0]);
                            }
                        }
                        // The first row always adds one position, even when all its ob_ columns
                        // are NULL, in which case it carries only iol_pr_id 0 and iol_single 1.
                        vrlPositions.Add(vrlHashtablePosition);
                        #endregion

                        #region SaleChanceHeaderPosition
                        // Each further row repeats the header and sale-chance columns, but only
                        // its ob_ columns are read, each into a new position hashtable built the
                        // same way as the first.
                        while (vrlReader.Read())
                        {
                            vrlHashtablePosition = new Hashtable();
                            if (vrlReader["ob_DokHanLp"] != System.DBNull.Value)
                            {
                                vrlHashtablePosition.Add("iol_lp", vrlReader["ob_DokHanLp"]);
                            }
                            if (vrlReader["ob_TowId"] != System.DBNull.Value)
                            {
                                vrlHashtablePosition.Add("iol_pr_id", vrlReader["ob_TowId"]);
                                vrlHashtablePosition.Add("iol_single", 0);
                            }
                            else
                            {
                                vrlHashtablePosition.Add("iol_pr_id", 0);
                                vrlHashtablePosition.Add("iol_single", 1);
                            }
                            if (vrlReader["ob_Jm"] != System.DBNull.Value)
                            {
                                vrlHashtablePosition.Add("iol_um", vrlReader["ob_Jm"]);
                            }
                            if (vrlReader["ob_Ilosc"] != System.DBNull.Value)
                            {
                                vrlHashtablePosition.Add("iol_quan", vrlReader["ob_Ilosc"]);
                            }
                            if (vrlReader["ob_CenaNetto"] != System.DBNull.Value)
                            {
                                vrlHashtablePosition.Add("iol_pricenet", vrlReader["ob_CenaNetto"]);
                            }
                            if (vrlReader["ob_CenaBrutto"] != System.DBNull.Value)
                            {
                                vrlHashtablePosition.Add("iol_pricegros", vrlReader["ob_CenaBrutto"]);
                            }
                            if (vrlReader["ob_Rabat"] != System.DBNull.Value)
                            {
                                vrlHashtablePosition.Add("iol_discount", vrlReader["ob_Rabat"]);
                            }
                            if (vrlReader["ob_VatId"] != System.DBNull.Value)
                            {
                                vrlHashtablePosition.Add("iol_xva_id", vrlReader["ob_VatId"]);
                            }
                            if (vrlReader["ob_CenaNettoRabat"] != System.DBNull.Value)
                            {
                                vrlHashtablePosition.Add("iol_pricenetdis", vrlReader["ob_CenaNettoRabat"]);
                            }
                            if (vrlReader["ob_CenaBruttoRabat"] != System.DBNull.Value)
                            {
                                vrlHashtablePosition.Add("iol_pricegrosdis", vrlReader["ob_CenaBruttoRabat"]);
                            }
                            if (vrlReader["ob_WartNetto"] != System.DBNull.Value)
                            {
                                vrlHashtablePosition.Add("iol_valnet", vrlReader["ob_WartNetto"]);
                            }
                            if (vrlReader["ob_WartBrutto"] != System.DBNull.Value)
                            {
                                vrlHashtablePosition.Add("iol_valgros", vrlReader["ob_WartBrutto"]);
                            }
                            if (vrlReader["ob_Opis"] != System.DBNull.Value)
                            {
                                // Same line-feed split as for the first position: the first part
                                // becomes the product description and the second the note.
                                String[] vrlTemporary = Convert.ToString(vrlReader["ob_Opis"]).Split('\n');
                                if (vrlTemporary.Length > 1)
                                {
                                    vrlHashtablePosition.Add("iol_prdesc", (String)vrlTemporary[0]);
                                    vrlHashtablePosition.Add("iol_note", (String)vrlTemporary[1]);
                                }
                                else
                                {
                                    vrlHashtablePosition.Add("iol_prdesc", "");
                                    vrlHashtablePosition.Add("iol_note", (String)vrlTemporary[0]);
                                }
                            }
                            // Positions keep the order in which the procedure returns its rows.
                            vrlPositions.Add(vrlHashtablePosition);
                        }
                        #endregion

                        #region vrlDataChanges

                        // Positions are nested only under "order", not at the top level.
                        vrlDataChanges.Add("positions", vrlPositions);

                        #endregion

                        #region vrlChanges.Add

                        // The header copy with its positions becomes the "order" object inside the
                        // top-level result.
                        vrlChanges.Add("order", vrlDataChanges);
                        
                        #endregion
                    }
                    else
                    {
                        // Removal marker: for id 57 the device gets
                        // {"tr_id":57,"action":"removed"} and no other keys.
                        vrlChanges.Add("tr_id", vrpTransactionId);
                        vrlChanges.Add("action", "removed");
                    }

                    // Encoded while the reader is still open; the return then disposes the reader
                    // and the command, but not the connection.
                    return JSON.JSON.JsonEncode(vrlChanges);
                }
            }

        }

        #endregion

        #endregion

    }
}
