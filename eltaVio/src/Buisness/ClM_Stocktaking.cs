/*
 * Serves stocktaking documents and their lines to a mobile device in packets, and saves the
 * documents and lines the device sends back. On the read side, a CountGet method asks a count
 * procedure for the device's figure and closes the sync through the matching END method when it is
 * zero. A List method then reads one packet from a stored procedure, maps each row to an entity
 * marked with SyncType 1, and a ConvertToJSON overload turns the entities into a JSON array of
 * key/value objects. The OK and END methods pass the key column name to base-class helpers. On the
 * write side, StocktakingLineSave sends each line to a procedure as JSON. StocktakingSave skips
 * documents already recorded in document history, and saves every other document in its own
 * transaction: header, lines read back as JSON from a list procedure, a history entry, then
 * deletion of those held positions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using MobileBase.Buisness;
using MobileBase.Utilities;
using eltaVio.Entity;

namespace eltaVio.Buisness
{
    /// <summary>
    /// Has only static methods, so there is no instance state between calls; GetCount,
    /// ConvertCountToJSON, ProcedureOK and ProcedureEND come from the ClM_Object base class.
    /// </summary>
    public class ClM_Stocktaking : ClM_Object
    {

        #region StocktakingCountGet

        /// <summary>
        /// Returns the JSON count for the document sync. The total is the base helper's count plus
        /// the records already sent, taken as whole packets. For example, with packet size 100, two
        /// packets already sent and a helper count of 37, it reports 237.
        /// </summary>
        public static string StocktakingCountGet(SqlConnection vrpConnection, int vrpPacketSize, string vrpDeviceId, int vrpExistingCount)
        {
            int wlCount = ClM_Object.GetCount(vrpConnection, vrpDeviceId, "sp_mob_StocktakingCount", vrpExistingCount);

            // A zero count means nothing is left for this device, so the document sync is closed
            // with StocktakingListEND before the count is returned.
            if (wlCount == 0)
            {
                StocktakingListEND(vrpConnection, vrpDeviceId);
            }

            // ConvertCountToJSON gets the packet size as well, so the device can work out how many
            // packets to request.
            return ConvertCountToJSON(wlCount + (vrpExistingCount * vrpPacketSize), vrpPacketSize);
        }

        #endregion

        #region StocktakingList

        /// <summary> 
        /// Zwraca listę dokumentów spisu z natury
        /// </summary>
        /// 
        public static string StocktakingList(SqlConnection vrpConnection, int vrpPacketSize, string vrpDeviceId)
        {
            // The command is bound to the caller's connection. The method neither opens nor closes
            // it, so the connection must already be open.
            SqlCommand wlCommand = new SqlCommand("sp_mob_StocktakingList");
            wlCommand.CommandType = CommandType.StoredProcedure;
            wlCommand.Connection = vrpConnection;

            // The using block disposes the command even when the reader or the conversion throws.
            using (wlCommand)
            {
                List<ClE_StocktakingDocument> wlStocktakingList = new List<ClE_StocktakingDocument>();
                ClE_StocktakingDocument wlStocktaking = null;

                // The parameters are matched by name because the command is a stored procedure, so
                // adding the device id before the packet size does not matter.
                SqlParameter vrlPacketSize = new SqlParameter("@packetSize", SqlDbType.Int);
                vrlPacketSize.Value = vrpPacketSize;

                SqlParameter vrlDeviceId = new SqlParameter("@device_id", SqlDbType.VarChar);
                vrlDeviceId.Value = vrpDeviceId;
                wlCommand.Parameters.Add(vrlDeviceId);

                wlCommand.Parameters.Add(vrlPacketSize);

                // Each row becomes one document. A column holding DBNull is skipped, which leaves
                // that property at the entity's default value instead of failing in Convert.
                using (SqlDataReader wlReader = wlCommand.ExecuteReader())
                {
                    while (wlReader.Read())
                    {
                        wlStocktaking = new ClE_StocktakingDocument();

                        // The same null guard repeats for every column below. Only non-null values
                        // are converted, using the .NET type that matches the entity property.
                        if (wlReader["iw_Id"] != System.DBNull.Value)
                        {
                            wlStocktaking.Id = Convert.ToInt32(wlReader["iw_Id"]);
                        }
                        if (wlReader["iw_Typ"] != System.DBNull.Value)
                        {
                            wlStocktaking.Type = Convert.ToInt32(wlReader["iw_Typ"]);
                        }
                        if (wlReader["iw_MagId"] != System.DBNull.Value)
                        {
                            wlStocktaking.WarehouseId = Convert.ToInt32(wlReader["iw_MagId"]);
                        }
                        if (wlReader["iw_DoIwNrPelny"] != System.DBNull.Value)
                        {
                            wlStocktaking.CumulativeStocktakingNo = Convert.ToString(wlReader["iw_DoIwNrPelny"]);
                        }
                        if (wlReader["iw_Status"] != System.DBNull.Value)
                        {
                            wlStocktaking.Status = Convert.ToInt32(wlReader["iw_Status"]);
                        }
                        if (wlReader["iw_Nr"] != System.DBNull.Value)
                        {
                            wlStocktaking.Number = Convert.ToInt32(wlReader["iw_Nr"]);
                        }
                        if (wlReader["iw_NrRoz"] != System.DBNull.Value)
                        {
                            wlStocktaking.NumberExtension = Convert.ToString(wlReader["iw_NrRoz"]);
                        }
                        if (wlReader["iw_NrPelny"] != System.DBNull.Value)
                        {
                            wlStocktaking.NumberFull = Convert.ToString(wlReader["iw_NrPelny"]);
                        }
                        if (wlReader["iw_DataWyst"] != System.DBNull.Value)
                        {
                            wlStocktaking.IssueDate = Convert.ToDateTime(wlReader["iw_DataWyst"]);
                        }
                        if (wlReader["iw_MiejsceWyst"] != System.DBNull.Value)
                        {
                            wlStocktaking.IssueCity = Convert.ToString(wlReader["iw_MiejsceWyst"]);
                        }
                        if (wlReader["iw_DataMag"] != System.DBNull.Value)
                        {
                            wlStocktaking.WarehouseDate = Convert.ToDateTime(wlReader["iw_DataMag"]);
                        }
                        if (wlReader["iw_Wartosc"] != System.DBNull.Value)
                        {
                            wlStocktaking.Value = Convert.ToDecimal(wlReader["iw_Wartosc"]);
                        }
                        if (wlReader["iw_Wystawil"] != System.DBNull.Value)
                        {
                            wlStocktaking.IssuedBy = Convert.ToString(wlReader["iw_Wystawil"]);
                        }
                        if (wlReader["iw_Zatwierdzil"] != System.DBNull.Value)
                        {
                            wlStocktaking.ApprovedBy = Convert.ToString(wlReader["iw_Zatwierdzil"]);
                        }
                        if (wlReader["iw_KatId"] != System.DBNull.Value)
                        {
                            wlStocktaking.CategoryId = Convert.ToInt32(wlReader["iw_KatId"]);
                        }
                        if (wlReader["iw_Tytul"] != System.DBNull.Value)
                        {
                            wlStocktaking.Title = Convert.ToString(wlReader["iw_Tytul"]);
                        }
                        if (wlReader["iw_Podtytul"] != System.DBNull.Value)
                        {
                            wlStocktaking.Subtitle = Convert.ToString(wlReader["iw_Podtytul"]);
                        }
                        if (wlReader["iw_Uwagi"] != System.DBNull.Value)
                        {
                            wlStocktaking.Notes = Convert.ToString(wlReader["iw_Uwagi"]);
                        }
                        if (wlReader["iw_CenyPoziom"] != System.DBNull.Value)
                        {
                            wlStocktaking.PriceLevel = Convert.ToInt32(wlReader["iw_CenyPoziom"]);
                        }

                        // SyncType 1 makes ConvertToJSON emit the id under "st_Id" instead of the
                        // plain "id" key.
                        wlStocktaking.SyncType = 1;

                        wlStocktakingList.Add(wlStocktaking);
                    }

                    wlReader.Close();
                }

                // Overload resolution picks the document version of ConvertToJSON from the list's
                // element type.
                return ConvertToJSON(wlStocktakingList);
            }
        }

        #endregion

        #region ConvertToJSON

        /// <summary>
        /// Builds one Hashtable per document and encodes the list as a JSON array. SyncType 0
        /// writes "syncType":0 with "id", SyncType 1 writes "syncType" with "st_Id", and any other
        /// value writes neither key. The st_ keys written here are the same names StocktakingSave
        /// reads from each document hashtable.
        /// </summary>
        private static string ConvertToJSON(List<ClE_StocktakingDocument> vrpStocktakingList)
        {
            ArrayList wlDocumentsArrayList = new ArrayList();

            foreach (ClE_StocktakingDocument wlDocument in vrpStocktakingList)
            {
                Hashtable wlDocumentHash = new Hashtable();

                // The two SyncType branches exclude each other, so Hashtable.Add never meets a
                // duplicate "syncType" key, which would throw ArgumentException.
                if (wlDocument.SyncType == 0)
                {
                    wlDocumentHash.Add("syncType", 0);
                    wlDocumentHash.Add("id", wlDocument.Id);
                }

                if (wlDocument.SyncType == 1)
                {
                    wlDocumentHash.Add("syncType", wlDocument.SyncType);
                    wlDocumentHash.Add("st_Id", wlDocument.Id);
                }

                wlDocumentHash.Add("st_Type", wlDocument.Type);
                wlDocumentHash.Add("st_xwa_id", wlDocument.WarehouseId);
                wlDocumentHash.Add("st_CumulativeStocktakingNumberFull", wlDocument.CumulativeStocktakingNo);
                wlDocumentHash.Add("st_Status", wlDocument.Status);
                wlDocumentHash.Add("st_Number", wlDocument.Number);
                wlDocumentHash.Add("st_NumberExtension", wlDocument.NumberExtension);
                wlDocumentHash.Add("st_NumberFull", wlDocument.NumberFull);
                // Dates go out as numbers through Cl_Converter.ConvertDateTimeToLong.
                // StocktakingSave turns the returned numbers back into dates with
                // ConvertLongToDateTime.
                wlDocumentHash.Add("st_IssueDate", Cl_Converter.ConvertDateTimeToLong(wlDocument.IssueDate));
                wlDocumentHash.Add("st_IssueCity", wlDocument.IssueCity);
                // The key is "st_DateWarehouse", and StocktakingSave reads the warehouse date
                // under that same key, so renaming one side breaks the round trip.
                wlDocumentHash.Add("st_DateWarehouse", Cl_Converter.ConvertDateTimeToLong(wlDocument.WarehouseDate));
                wlDocumentHash.Add("st_Value", wlDocument.Value);
                wlDocumentHash.Add("st_IssuedBy", wlDocument.IssuedBy);
                wlDocumentHash.Add("st_ApprovedBy", wlDocument.ApprovedBy);
                wlDocumentHash.Add("st_xca_id", wlDocument.CategoryId);
                wlDocumentHash.Add("st_Title", wlDocument.Title);
                wlDocumentHash.Add("st_Subtitle", wlDocument.Subtitle);
                wlDocumentHash.Add("st_Notes", wlDocument.Notes);
                wlDocumentHash.Add("st_PriceLevel", wlDocument.PriceLevel);
                // Guid and timestamp are always sent as an empty string and 0. The device's value
                // of st_Timestamp is what StocktakingSave passes to the history procedures.
                wlDocumentHash.Add("st_Guid", "");
                wlDocumentHash.Add("st_Timestamp", 0);

                wlDocumentsArrayList.Add(wlDocumentHash);
            }

            // Hashtable does not keep insertion order, so key order inside each JSON object is not
            // fixed. An empty list encodes as an empty array.
            return JSON.JSON.JsonEncode(wlDocumentsArrayList);
        }

        #endregion

        #region StocktakingListOK

        /// <summary>
        /// Passes the acknowledged record count and the document key column "iw_Id" to the base
        /// ProcedureOK. The two trailing arguments are null.
        /// </summary>
        public static void StocktakingListOK(SqlConnection vrpConnection, int vrpNumberOfRecords, string vrpDeviceId)
        {
            ProcedureOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "iw_Id", null, null);
        }

        #endregion

        #region StocktakingListEND

        /// <summary>
        /// Closes the document sync for the device through the base ProcedureEND, keyed on "iw_Id".
        /// StocktakingCountGet also calls it when the count reaches zero.
        /// </summary>
        public static void StocktakingListEND(SqlConnection vrpConnection, string vrpDeviceId)
        {
            ProcedureEND(vrpConnection, vrpDeviceId, "iw_Id", null, null);
        }

        #endregion

        #region StocktakingLineCountGet

        /// <summary>
        /// Follows the same pattern as StocktakingCountGet but for lines. Example: packet size 50,
        /// three packets already sent and a helper count of 0 ends the line sync and reports 150.
        /// </summary>
        public static string StocktakingLineCountGet(SqlConnection vrpConnection, int vrpPacketSize, string vrpDeviceId, int vrpExistingCount)
        {
            int wlCount = ClM_Object.GetCount(vrpConnection, vrpDeviceId, "sp_mob_StocktakingLineCount", vrpExistingCount);

            // When zero, the line sync is closed before the count is returned.
            if (wlCount == 0)
            {
                StocktakingLineListEND(vrpConnection, vrpDeviceId);
            }

            return ConvertCountToJSON(wlCount + (vrpExistingCount * vrpPacketSize), vrpPacketSize);
        }

        #endregion

        #region StocktakingLineList

        /// <summary> 
        /// Zwraca listę pozycji dokumentów spisu z natury
        /// </summary>
        /// 
        public static string StocktakingLineList(SqlConnection vrpConnection, int vrpPacketSize, string vrpDeviceId)
        {
            // The line list procedure is called with the same device id and packet size parameters
            // as the document list.
            SqlCommand wlCommand = new SqlCommand("sp_mob_StocktakingLineList");
            wlCommand.CommandType = CommandType.StoredProcedure;
            wlCommand.Connection = vrpConnection;

            // The using block disposes the command on every exit path, including exceptions from
            // the reader.
            using (wlCommand)
            {
                List<ClE_StocktakingLine> wlStocktakingLinesList = new List<ClE_StocktakingLine>();
                ClE_StocktakingLine wlStocktakingLine = null;

                // The parameters are matched by name, so their order of addition has no effect.
                SqlParameter vrlPacketSize = new SqlParameter("@packetSize", SqlDbType.Int);
                vrlPacketSize.Value = vrpPacketSize;

                SqlParameter vrlDeviceId = new SqlParameter("@device_id", SqlDbType.VarChar);
                vrlDeviceId.Value = vrpDeviceId;
                wlCommand.Parameters.Add(vrlDeviceId);

                wlCommand.Parameters.Add(vrlPacketSize);

                // Each row gives one line entity. Besides the iwp_ line columns, the rows carry
                // tw_ product columns (symbol, name, unit and barcode) that are copied for display
                // on the device.
                using (SqlDataReader wlReader = wlCommand.ExecuteReader())
                {
                    while (wlReader.Read())
                    {
                        wlStocktakingLine = new ClE_StocktakingLine();

                        // As with documents, a DBNull column leaves the matching property at its
                        // default.
                        if (wlReader["iwp_Id"] != System.DBNull.Value)
                        {
                            wlStocktakingLine.Id = Convert.ToInt32(wlReader["iwp_Id"]);
                        }
                        if (wlReader["iwp_Lp"] != System.DBNull.Value)
                        {
                            wlStocktakingLine.Ordinal = Convert.ToInt32(wlReader["iwp_Lp"]);
                        }
                        if (wlReader["iwp_OpisPozycji"] != System.DBNull.Value)
                        {
                            wlStocktakingLine.Description = Convert.ToString(wlReader["iwp_OpisPozycji"]);
                        }
                        if (wlReader["iwp_StanKomp"] != System.DBNull.Value)
                        {
                            wlStocktakingLine.ExpectedInventory = Convert.ToDecimal(wlReader["iwp_StanKomp"]);
                        }
                        if (wlReader["iwp_StanMagazyn"] != System.DBNull.Value)
                        {
                            wlStocktakingLine.CountedInventory = Convert.ToDecimal(wlReader["iwp_StanMagazyn"]);
                        }
                        if (wlReader["iwp_Rozchod"] != System.DBNull.Value)
                        {
                            wlStocktakingLine.Expenditure = Convert.ToDecimal(wlReader["iwp_Rozchod"]);
                        }
                        if (wlReader["iwp_Przychod"] != System.DBNull.Value)
                        {
                            wlStocktakingLine.Income = Convert.ToDecimal(wlReader["iwp_Przychod"]);
                        }
                        if (wlReader["iwp_Rezerwacja"] != System.DBNull.Value)
                        {
                            wlStocktakingLine.Reservation = Convert.ToDecimal(wlReader["iwp_Rezerwacja"]);
                        }
                        if (wlReader["iwp_Dostepne"] != System.DBNull.Value)
                        {
                            wlStocktakingLine.Available = Convert.ToDecimal(wlReader["iwp_Dostepne"]);
                        }
                        if (wlReader["iwp_Brakuje"] != System.DBNull.Value)
                        {
                            wlStocktakingLine.Lack = Convert.ToDecimal(wlReader["iwp_Brakuje"]);
                        }
                        if (wlReader["iwp_CenaNetto"] != System.DBNull.Value)
                        {
                            wlStocktakingLine.NetPrice = Convert.ToDecimal(wlReader["iwp_CenaNetto"]);
                        }
                        if (wlReader["iwp_CenaBrutto"] != System.DBNull.Value)
                        {
                            wlStocktakingLine.GrosPrice = Convert.ToDecimal(wlReader["iwp_CenaBrutto"]);
                        }
                        if (wlReader["iwp_WartNetto"] != System.DBNull.Value)
                        {
                            wlStocktakingLine.NetValue = Convert.ToDecimal(wlReader["iwp_WartNetto"]);
                        }
                        if (wlReader["iwp_WartBrutto"] != System.DBNull.Value)
                        {
                            wlStocktakingLine.GrosValue = Convert.ToDecimal(wlReader["iwp_WartBrutto"]);
                        }
                        if (wlReader["iwp_KategoriaId"] != System.DBNull.Value)
                        {
                            wlStocktakingLine.CategoryId = Convert.ToInt32(wlReader["iwp_KategoriaId"]);
                        }
                        if (wlReader["iwp_IdTowaru"] != System.DBNull.Value)
                        {
                            // The product id is stored in the ProductOd property, which
                            // ConvertToJSON sends as "stl_pr_id".
                            wlStocktakingLine.ProductOd = Convert.ToInt32(wlReader["iwp_IdTowaru"]);
                        }
                        if (wlReader["iwp_doDokId"] != System.DBNull.Value)
                        {
                            // DocumentId links the line to its document and goes out as
                            // "stl_st_id". StocktakingLineSave later reads that key back.
                            wlStocktakingLine.DocumentId = Convert.ToInt32(wlReader["iwp_doDokId"]);
                        }
                        if (wlReader["tw_Symbol"] != System.DBNull.Value)
                        {
                            wlStocktakingLine.ProductSymbol = Convert.ToString(wlReader["tw_Symbol"]);
                        }
                        if (wlReader["tw_Nazwa"] != System.DBNull.Value)
                        {
                            wlStocktakingLine.ProductName = Convert.ToString(wlReader["tw_Nazwa"]);
                        }
                        if (wlReader["tw_JednMiary"] != System.DBNull.Value)
                        {
                            wlStocktakingLine.ProductUoM = Convert.ToString(wlReader["tw_JednMiary"]);
                        }
                        if (wlReader["tw_PodstKodKresk"] != System.DBNull.Value)
                        {
                            wlStocktakingLine.Barcode = Convert.ToString(wlReader["tw_PodstKodKresk"]);
                        }

                        // SyncType 1 makes the line JSON use "stl_Id" instead of "id".
                        wlStocktakingLine.SyncType = 1;

                        wlStocktakingLinesList.Add(wlStocktakingLine);
                    }

                    wlReader.Close();
                }

                // The line overload of ConvertToJSON is chosen by the element type of the list.
                return ConvertToJSON(wlStocktakingLinesList);
            }
        }

        #endregion

        #region ConvertToJSON

        /// <summary>
        /// Encodes lines as a JSON array of hashtables, with the same SyncType rule as the document
        /// overload: 0 gives "id", 1 gives "stl_Id", and other values give neither. The stl_ names
        /// are the keys StocktakingSave reads back from each decoded position.
        /// </summary>
        private static string ConvertToJSON(List<ClE_StocktakingLine> vrpStocktakingLinesList)
        {
            ArrayList wlPositionsArrayList = new ArrayList();

            foreach (ClE_StocktakingLine wlPosition in vrpStocktakingLinesList)
            {
                Hashtable wlStocktakingLinesHash = new Hashtable();

                if (wlPosition.SyncType == 0)
                {
                    wlStocktakingLinesHash.Add("syncType", 0);
                    wlStocktakingLinesHash.Add("id", wlPosition.Id);
                }

                if (wlPosition.SyncType == 1)
                {
                    wlStocktakingLinesHash.Add("syncType", wlPosition.SyncType);
                    wlStocktakingLinesHash.Add("stl_Id", wlPosition.Id);
                }

                // The order number goes out as "stl_Sequence", the key StocktakingSave reads into
                // @sequence.
                wlStocktakingLinesHash.Add("stl_Sequence", wlPosition.Ordinal);
                wlStocktakingLinesHash.Add("stl_Description", wlPosition.Description);
                wlStocktakingLinesHash.Add("stl_ExpectedInventory", wlPosition.ExpectedInventory);
                wlStocktakingLinesHash.Add("stl_CountedInventory", wlPosition.CountedInventory);
                wlStocktakingLinesHash.Add("stl_Expenditure", wlPosition.Expenditure);
                wlStocktakingLinesHash.Add("stl_Income", wlPosition.Income);
                wlStocktakingLinesHash.Add("stl_Reservation", wlPosition.Reservation);
                wlStocktakingLinesHash.Add("stl_Available", wlPosition.Available);
                wlStocktakingLinesHash.Add("stl_Lack", wlPosition.Lack);
                wlStocktakingLinesHash.Add("stl_NetPrice", wlPosition.NetPrice);
                // Gross price and value are written as "stl_GrossPrice" and "stl_GrossValue"
                // (double s). StocktakingSave reads those exact spellings.
                wlStocktakingLinesHash.Add("stl_GrossPrice", wlPosition.GrosPrice);
                wlStocktakingLinesHash.Add("stl_NetValue", wlPosition.NetValue);
                wlStocktakingLinesHash.Add("stl_GrossValue", wlPosition.GrosValue);
                wlStocktakingLinesHash.Add("stl_xca_id", wlPosition.CategoryId);
                wlStocktakingLinesHash.Add("stl_pr_id", wlPosition.ProductOd);
                wlStocktakingLinesHash.Add("stl_st_id", wlPosition.DocumentId);
                // Guid and timestamp are fixed at an empty string and 0 for every line.
                wlStocktakingLinesHash.Add("stl_Guid", "");
                wlStocktakingLinesHash.Add("stl_Timestamp", 0);

                // These four product fields are only sent out. StocktakingSave does not read them
                // when it saves positions.
                wlStocktakingLinesHash.Add("stl_PrSymbol", wlPosition.ProductSymbol);
                wlStocktakingLinesHash.Add("stl_PrName", wlPosition.ProductName);
                wlStocktakingLinesHash.Add("stl_PrUoM", wlPosition.ProductUoM);
                wlStocktakingLinesHash.Add("stl_PrBarcode", wlPosition.Barcode);

                wlPositionsArrayList.Add(wlStocktakingLinesHash);
            }

            // An empty line list encodes as an empty JSON array.
            return JSON.JSON.JsonEncode(wlPositionsArrayList);
        }

        #endregion

        #region StocktakingLineListOK

        /// <summary>
        /// Acknowledges a line packet through the base ProcedureOK, keyed on "iwp_Id". The two
        /// trailing arguments are null.
        /// </summary>
        public static void StocktakingLineListOK(SqlConnection vrpConnection, int vrpNumberOfRecords, string vrpDeviceId)
        {
            ProcedureOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "iwp_Id", null, null);
        }

        #endregion

        #region StocktakingLineListEND

        /// <summary>
        /// Closes the line sync through the base ProcedureEND, keyed on "iwp_Id".
        /// </summary>
        public static void StocktakingLineListEND(SqlConnection vrpConnection, string vrpDeviceId)
        {
            ProcedureEND(vrpConnection, vrpDeviceId, "iwp_Id", null, null);
        }

        #endregion

        #region StocktakingLineSave

        /// <summary> 
        /// Zapis korekty inwentaryzacyjnej
        /// </summary>
        /// 
        public static string StocktakingLineSave(SqlConnection vrpConnection, string vrpDeviceID, ArrayList vrpPositions)
        {
            // One command is reused for all positions: its parameters are created once and only
            // their values change on each pass. No transaction is used, so each call stands alone.
            // If one position throws, the ones already executed stay saved and the exception
            // reaches the caller with no result JSON.
            SqlCommand wlCommand = new SqlCommand("sp_mob_StocktakingLineSave");
            wlCommand.CommandType = CommandType.StoredProcedure;
            wlCommand.Connection = vrpConnection;

            using (wlCommand)
            {
                ArrayList wlPositions = new ArrayList();
                Hashtable wlPosition;

                // @lineId and @documentId get their values inside the loop. Only the device id
                // stays fixed for every call.
                SqlParameter vrlLineId = new SqlParameter("@lineId", SqlDbType.Int);
                SqlParameter vrlDocumentId = new SqlParameter("@documentId", SqlDbType.Int);
                SqlParameter vrlDeviceId = new SqlParameter("@deviceID", SqlDbType.VarChar);
                vrlDeviceId.Value = vrpDeviceID;
                SqlParameter vrlPositionJson = new SqlParameter("@positionJSON", SqlDbType.VarChar);

                wlCommand.Parameters.Add(vrlLineId);
                wlCommand.Parameters.Add(vrlDocumentId);
                wlCommand.Parameters.Add(vrlDeviceId);
                wlCommand.Parameters.Add(vrlPositionJson);

                // Each element must be a Hashtable; any other element type throws
                // InvalidCastException at the foreach cast.
                foreach (Hashtable vrlPosition in vrpPositions)
                {
                    wlPosition = new Hashtable();

                    // A missing key yields null from the Hashtable, and Convert.ToInt32(null)
                    // gives 0. So a position without "stl_Id" or "stl_st_id" is sent with 0 rather
                    // than rejected.
                    vrlLineId.Value = Convert.ToInt32(vrlPosition["stl_Id"]);
                    vrlDocumentId.Value = Convert.ToInt32(vrlPosition["stl_st_id"]);
                    // The whole position, with every key the device sent, is passed as one JSON
                    // string alongside the two extracted ids.
                    vrlPositionJson.Value = JSON.JSON.JsonEncode(vrlPosition);

                    wlCommand.ExecuteNonQuery();

                    // The reply lists only the stl_Id of each position that was executed, in input
                    // order. An empty input gives an empty array.
                    wlPosition.Add("stl_Id", Convert.ToInt32(vrlPosition["stl_Id"]));
                    wlPositions.Add(wlPosition);
                }

                return JSON.JSON.JsonEncode(wlPositions);
            }
        }

        #endregion

        #region StocktakingSave

        /// <summary>
        /// Zapis dokumentu spisu z natury
        /// </summary>
        public static string StocktakingSave(SqlConnection vrpConnection, string vrpDeviceID, ArrayList vrpDocuments)
        {
            // Returns one result hashtable per input document, in input order. Each result holds
            // either the history-check data or the new system id, full number and position
            // mapping.
            ArrayList wlOperationsResult = new ArrayList();
            Hashtable wlOperationResult;
            Int32 wlNumber;

            // Pętla dla każdego przekazanego dokumentu
            foreach (Hashtable vrlDocument in vrpDocuments)
            {
                // A fresh result is made for each document so keys from one document never reach
                // another's Hashtable.Add.
                wlOperationResult = new Hashtable();

                #region CheckDocumentHistory
                // Looks the document up in the history by device, st_Id, document type 52 and
                // mobile timestamp. The same type code is written by the history add below, so a
                // resent document is found here.
                SqlCommand wlCheckDocumentHistory = new SqlCommand("sp_mob_CheckDocumentHistory");
                wlCheckDocumentHistory.CommandType = CommandType.StoredProcedure;
                wlCheckDocumentHistory.Connection = vrpConnection;

                using (wlCheckDocumentHistory)
                {
                    SqlParameter vrldeviceID = new SqlParameter("@deviceID", SqlDbType.VarChar);
                    vrldeviceID.Value = vrpDeviceID;
                    SqlParameter vrlIoId = new SqlParameter("@io_id", SqlDbType.Int);
                    // The raw hashtable values are passed without conversion. SqlClient converts
                    // them to Int and BigInt when the command executes.
                    vrlIoId.Value = vrlDocument["st_Id"];
                    SqlParameter vrlDocumentType = new SqlParameter("@doc_type", SqlDbType.TinyInt);
                    vrlDocumentType.Value = 52;
                    SqlParameter vrlMobileTimestamp = new SqlParameter("@mobtimestamp", SqlDbType.BigInt);
                    vrlMobileTimestamp.Value = vrlDocument["st_Timestamp"];

                    wlCheckDocumentHistory.Parameters.Add(vrldeviceID);
                    wlCheckDocumentHistory.Parameters.Add(vrlIoId);
                    wlCheckDocumentHistory.Parameters.Add(vrlDocumentType);
                    wlCheckDocumentHistory.Parameters.Add(vrlMobileTimestamp);

                    using (SqlDataReader vrlResult = wlCheckDocumentHistory.ExecuteReader())
                    {
                        // A row means this document was already processed for the device, so it is
                        // reported instead of saved again. A missing full number marks it
                        // "removed", and st_IdSys is added only when the history row holds a doc
                        // id.
                        if (vrlResult.HasRows == true)
                        {
                            vrlResult.Read();

                            wlOperationResult.Add("st_Id", vrlDocument["st_Id"]);

                            if (vrlResult["iw_NrPelny"] != System.DBNull.Value)
                            {
                                wlOperationResult.Add("st_NumberFull", vrlResult["iw_NrPelny"]);
                            }
                            else
                            {
                                wlOperationResult.Add("action", "removed");
                            }

                            if (vrlResult["dh_doc_id"] != System.DBNull.Value)
                            {
                                wlOperationResult.Add("st_IdSys", vrlResult["dh_doc_id"]);
                            }

                            wlOperationsResult.Add(wlOperationResult);
                            // The continue leaves both using blocks, so the reader and command are
                            // disposed before the next document, and no transaction is opened for
                            // a document that is skipped.
                            continue;
                        }
                    }
                }
                #endregion

                // Each document gets its own transaction. A failure rolls back only the current
                // document; documents committed earlier stay committed even though the method then
                // throws. Every command below must carry this transaction, because SqlClient
                // rejects commands without it on a connection with a pending local transaction.
                using (SqlTransaction wlTransaction = vrpConnection.BeginTransaction("dalnoTiaStocktakingAdd"))
                {
                    try
                    {
                        #region StocktakingAdd
                        // Stays 0 until the header procedure returns the system id through @sysId.
                        // The later commands use it as @dok_id.
                        Int32 wlStocktakingId = 0;

                        SqlCommand wlCommand = new SqlCommand("sp_mob_StocktakingSave");
                        wlCommand.CommandType = CommandType.StoredProcedure;
                        wlCommand.Connection = vrpConnection;
                        wlCommand.Transaction = wlTransaction;

                        using (wlCommand)
                        {
                            SqlParameter vrlSysId = new SqlParameter("@sysId", SqlDbType.Int);
                            // InputOutput starting at 0, so the procedure can return the id of the
                            // saved header.
                            vrlSysId.Direction = ParameterDirection.InputOutput;
                            vrlSysId.Value = 0;

                            Int32 wlStocktakingType = Convert.ToInt32(vrlDocument["st_Type"]);
                            SqlParameter vrlDocumentType = new SqlParameter("@type", SqlDbType.Int);
                            vrlDocumentType.Value = wlStocktakingType;

                            SqlParameter vrlWarehouseId = new SqlParameter("@warehouse_id", SqlDbType.Int);
                            vrlWarehouseId.Value = Convert.ToInt32(vrlDocument["st_xwa_id"]);

                            // Only a device status of 2 is sent as 1; every other status becomes
                            // 0. For example, 2 gives 1, while 0 or 1 give 0.
                            Int32 wlStocktakingStatus = Convert.ToInt32(vrlDocument["st_Status"]) == 2 ? 1 : 0;
                            SqlParameter vrlDocumentStatus = new SqlParameter("@status", SqlDbType.Int);
                            vrlDocumentStatus.Value = wlStocktakingStatus;

                            wlNumber = Convert.ToInt32(vrlDocument["st_Number"]);
                            SqlParameter vrlNumber = new SqlParameter("@nr", SqlDbType.Int);
                            vrlNumber.Value = wlNumber;

                            SqlParameter vrlNumberExtension = new SqlParameter("@number_extension", SqlDbType.VarChar);
                            vrlNumberExtension.Value = Convert.ToString(vrlDocument["st_NumberExtension"]);

                            // InputOutput with size 50, so the procedure can return the full
                            // number it assigns. The returned value is limited to that size.
                            SqlParameter vrlNumberFull = new SqlParameter("@number_full", SqlDbType.VarChar, 50);
                            vrlNumberFull.Value = Convert.ToString(vrlDocument["st_NumberFull"]);
                            vrlNumberFull.Direction = ParameterDirection.InputOutput;

                            SqlParameter vrlIssueDate = new SqlParameter("@issueDate", SqlDbType.DateTime);
                            // The device sends dates as numbers;
                            // Cl_Converter.ConvertLongToDateTime turns them back into DateTime
                            // values for the procedure.
                            vrlIssueDate.Value = Cl_Converter.ConvertLongToDateTime(Convert.ToInt64(vrlDocument["st_IssueDate"]));

                            SqlParameter vrlIssuePlace = new SqlParameter("@issueCity", SqlDbType.VarChar);
                            vrlIssuePlace.Value = Convert.ToString(vrlDocument["st_IssueCity"]);

                            SqlParameter vrlWarehouseDate = new SqlParameter("@warehouseDate", SqlDbType.DateTime);
                            vrlWarehouseDate.Value = Cl_Converter.ConvertLongToDateTime(Convert.ToInt64(vrlDocument["st_DateWarehouse"]));

                            // The document value is sent as Money after Convert.ToDecimal. A null
                            // value becomes 0 through Convert.
                            SqlParameter vrlValue = new SqlParameter("@value", SqlDbType.Money);
                            vrlValue.Value = Convert.ToDecimal(vrlDocument["st_Value"]);

                            SqlParameter vrlIssuer = new SqlParameter("@issuer", SqlDbType.VarChar);
                            vrlIssuer.Value = Convert.ToString(vrlDocument["st_IssuedBy"]);

                            SqlParameter vrlApprover = new SqlParameter("@approver", SqlDbType.VarChar);
                            vrlApprover.Value = Convert.ToString(vrlDocument["st_ApprovedBy"]);

                            SqlParameter vrlCategoryId = new SqlParameter("@category_id", SqlDbType.Int);
                            vrlCategoryId.Value = Convert.ToInt32(vrlDocument["st_xca_id"]);

                            SqlParameter vrlTitle = new SqlParameter("@title", SqlDbType.VarChar);
                            vrlTitle.Value = Convert.ToString(vrlDocument["st_Title"]);

                            SqlParameter vrlSubtitle = new SqlParameter("@subtitle", SqlDbType.VarChar);
                            vrlSubtitle.Value = Convert.ToString(vrlDocument["st_Subtitle"]);

                            SqlParameter vrlNotes = new SqlParameter("@notes", SqlDbType.VarChar);
                            vrlNotes.Value = Convert.ToString(vrlDocument["st_Notes"]);

                            SqlParameter vrlPriceLevel = new SqlParameter("@priceLevel", SqlDbType.Int);
                            vrlPriceLevel.Value = Convert.ToInt32(vrlDocument["st_PriceLevel"]);

                            SqlParameter vrlDeviceId = new SqlParameter("@deviceID", SqlDbType.VarChar);
                            vrlDeviceId.Value = vrpDeviceID;

                            SqlParameter vrlEdit = new SqlParameter("@edit", SqlDbType.Bit);
                            // Marks an edit when the device's st_Id is positive. For example,
                            // st_Id 57 gives 1, while 0 or -3 give 0 and the document is created.
                            vrlEdit.Value = Convert.ToInt32(vrlDocument["st_Id"]) > 0 ? 1 : 0;

                            wlCommand.Parameters.Add(vrlSysId);
                            wlCommand.Parameters.Add(vrlDocumentType);
                            wlCommand.Parameters.Add(vrlWarehouseId);
                            wlCommand.Parameters.Add(vrlDocumentStatus);
                            wlCommand.Parameters.Add(vrlNumber);
                            wlCommand.Parameters.Add(vrlNumberExtension);
                            wlCommand.Parameters.Add(vrlNumberFull);
                            wlCommand.Parameters.Add(vrlIssueDate);
                            wlCommand.Parameters.Add(vrlIssuePlace);
                            wlCommand.Parameters.Add(vrlWarehouseDate);
                            wlCommand.Parameters.Add(vrlValue);
                            wlCommand.Parameters.Add(vrlIssuer);
                            wlCommand.Parameters.Add(vrlApprover);
                            wlCommand.Parameters.Add(vrlCategoryId);
                            wlCommand.Parameters.Add(vrlTitle);
                            wlCommand.Parameters.Add(vrlSubtitle);
                            wlCommand.Parameters.Add(vrlNotes);
                            wlCommand.Parameters.Add(vrlPriceLevel);
                            wlCommand.Parameters.Add(vrlDeviceId);
                            wlCommand.Parameters.Add(vrlEdit);

                            wlCommand.ExecuteNonQuery();

                            // Output values can be read only after ExecuteNonQuery completes. The
                            // result pairs the new system id with the device's st_Id and the full
                            // number the procedure returned.
                            wlStocktakingId = Convert.ToInt32(vrlSysId.Value);
                            wlOperationResult.Add("st_IdSys", wlStocktakingId);
                            wlOperationResult.Add("st_Id", vrlDocument["st_Id"]);
                            wlOperationResult.Add("st_NumberFull", Convert.ToString(vrlNumberFull.Value));
                        }
                        #endregion

                        #region StocktakingLinesSave
                        // Collects one {stl_Id, stl_SysId} pair per position saved for this
                        // document.
                        ArrayList wlPositionsResult = new ArrayList();

                        // The position insert command is prepared once and then executed for each
                        // position read below. Its @dok_id is the new system id, not the device's
                        // st_Id.
                        SqlCommand wlCommand2 = new SqlCommand("sp_mob_StocktakingPositionsAdd");
                        wlCommand2.CommandType = CommandType.StoredProcedure;
                        wlCommand2.Connection = vrpConnection;
                        wlCommand2.Transaction = wlTransaction;

                        using (wlCommand2)
                        {
                            SqlParameter vrlDocId = new SqlParameter("@dok_id", SqlDbType.Int);
                            vrlDocId.Direction = ParameterDirection.Input;
                            vrlDocId.Value = wlStocktakingId;

                            SqlParameter vrlLineId = new SqlParameter("@lineId", SqlDbType.Int);
                            // InputOutput: each pass sets it to the position's stl_Id, and after
                            // execution it holds the value the procedure returns, which is
                            // reported as stl_SysId.
                            vrlLineId.Direction = ParameterDirection.InputOutput;
                            vrlLineId.Value = 0;

                            SqlParameter vrlSequence = new SqlParameter("@sequence", SqlDbType.Int);
                            SqlParameter vrlDescription = new SqlParameter("@description", SqlDbType.VarChar);

                            SqlParameter vrlExpectedInventory = new SqlParameter("@expectedInventory", SqlDbType.Money);
                            SqlParameter vrlCountedInventory = new SqlParameter("@countedInventory", SqlDbType.Money);
                            SqlParameter vrlExpenditure = new SqlParameter("@expenditure", SqlDbType.Money);
                            SqlParameter vrlIncome = new SqlParameter("@income", SqlDbType.Money);

                            SqlParameter vrlReservation = new SqlParameter("@reservation", SqlDbType.Money);
                            SqlParameter vrlAvailable = new SqlParameter("@available", SqlDbType.Money);
                            SqlParameter vrlLack = new SqlParameter("@lack", SqlDbType.Money);
                            SqlParameter vrlNetPrice = new SqlParameter("@netPrice", SqlDbType.Money);
                            SqlParameter vrlGrosPrice = new SqlParameter("@grosPrice", SqlDbType.Money);
                            SqlParameter vrlNetValue = new SqlParameter("@netValue", SqlDbType.Money);
                            SqlParameter vrlGrosValue = new SqlParameter("@grosValue", SqlDbType.Money);

                            SqlParameter vrlCategoryId = new SqlParameter("@category_id", SqlDbType.Int);
                            SqlParameter vrlProductOd = new SqlParameter("@product_id", SqlDbType.Int);
                            // Określa czy dokument jest edytowany czy tworzony
                            SqlParameter vrlEdit = new SqlParameter("@edit", SqlDbType.Bit);
                            vrlEdit.Value = Convert.ToInt32(vrlDocument["st_Id"]) > 0 ? 1 : 0;


                            wlCommand2.Parameters.Add(vrlDocId);
                            wlCommand2.Parameters.Add(vrlLineId);
                            wlCommand2.Parameters.Add(vrlSequence);
                            wlCommand2.Parameters.Add(vrlDescription);
                            wlCommand2.Parameters.Add(vrlExpectedInventory);
                            wlCommand2.Parameters.Add(vrlCountedInventory);
                            wlCommand2.Parameters.Add(vrlExpenditure);
                            wlCommand2.Parameters.Add(vrlIncome);
                            wlCommand2.Parameters.Add(vrlReservation);
                            wlCommand2.Parameters.Add(vrlAvailable);
                            wlCommand2.Parameters.Add(vrlLack);
                            wlCommand2.Parameters.Add(vrlNetPrice);
                            wlCommand2.Parameters.Add(vrlGrosPrice);
                            wlCommand2.Parameters.Add(vrlNetValue);
                            wlCommand2.Parameters.Add(vrlGrosValue);
                            wlCommand2.Parameters.Add(vrlCategoryId);
                            wlCommand2.Parameters.Add(vrlProductOd);
                            wlCommand2.Parameters.Add(vrlEdit);


                            #region StocktakingPositionsList
                            // Lists the positions held for this device and the device's st_Id, all
                            // inside the same transaction.
                            SqlCommand wlCommand3 = new SqlCommand("sp_mob_StocktakingPositionsList");
                            wlCommand3.CommandType = CommandType.StoredProcedure;
                            wlCommand3.Connection = vrpConnection;
                            wlCommand3.Transaction = wlTransaction;

                            using (wlCommand3)
                            {
                                SqlParameter vrlDocumentId = new SqlParameter("@documentId", SqlDbType.Int);
                                SqlParameter vrlDeviceId2 = new SqlParameter("@deviceID", SqlDbType.VarChar);
                                vrlDeviceId2.Value = vrpDeviceID;

                                wlCommand3.Parameters.Add(vrlDocumentId);
                                wlCommand3.Parameters.Add(vrlDeviceId2);
                                // The device's st_Id is used here, while the insert command uses
                                // the system id. The two ids are kept separate on purpose in this
                                // block.
                                vrlDocumentId.Value = (Convert.ToInt32(vrlDocument["st_Id"]));

                                #region StocktakingLinesAdd
                                // The insert command runs while this reader is still open on the
                                // same connection. SqlClient allows that only when multiple active
                                // result sets are enabled on the connection.
                                using (SqlDataReader wlPositionsReader = wlCommand3.ExecuteReader())
                                {
                                    Hashtable wlPositionResult;

                                    while (wlPositionsReader.Read())
                                    {
                                        wlPositionResult = new Hashtable();
                                        Hashtable wlPosition = null;

                                        // A null db_desc leaves wlPosition null, so the reads
                                        // below throw, and the catch rolls back the whole
                                        // document.
                                        if (wlPositionsReader["db_desc"] != System.DBNull.Value)
                                        {
                                            // The cast needs the stored JSON to decode to an
                                            // object. An array or a scalar would throw
                                            // InvalidCastException.
                                            wlPosition = (Hashtable)JSON.JSON.JsonDecode(Convert.ToString(wlPositionsReader["db_desc"]));
                                        }

                                        // The keys must match the stl_ names the line JSON uses. A
                                        // missing key reads as null and converts to 0 or an empty
                                        // string rather than failing.
                                        vrlLineId.Value = Convert.ToInt32(wlPosition["stl_Id"]);
                                        vrlSequence.Value = Convert.ToInt32(wlPosition["stl_Sequence"]);
                                        vrlDescription.Value = Convert.ToString(wlPosition["stl_Description"]);
                                        vrlExpectedInventory.Value = Convert.ToDecimal(wlPosition["stl_ExpectedInventory"]);
                                        vrlCountedInventory.Value = Convert.ToDecimal(wlPosition["stl_CountedInventory"]);
                                        vrlExpenditure.Value = Convert.ToDecimal(wlPosition["stl_Expenditure"]);
                                        vrlIncome.Value = Convert.ToDecimal(wlPosition["stl_Income"]);
                                        vrlReservation.Value = Convert.ToDecimal(wlPosition["stl_Reservation"]);
                                        vrlAvailable.Value = Convert.ToDecimal(wlPosition["stl_Available"]);
                                        vrlLack.Value = Convert.ToDecimal(wlPosition["stl_Lack"]);
                                        vrlNetPrice.Value = Convert.ToDecimal(wlPosition["stl_NetPrice"]);
                                        vrlGrosPrice.Value = Convert.ToDecimal(wlPosition["stl_GrossPrice"]);
                                        vrlNetValue.Value = Convert.ToDecimal(wlPosition["stl_NetValue"]);
                                        vrlGrosValue.Value = Convert.ToDecimal(wlPosition["stl_GrossValue"]);
                                        vrlCategoryId.Value = Convert.ToInt32(wlPosition["stl_xca_id"]);
                                        vrlProductOd.Value = Convert.ToInt32(wlPosition["stl_pr_id"]);

                                        // Each execution overwrites @lineId with the procedure's
                                        // output, which is why it is read straight after and reset
                                        // from the next position before the next call.
                                        wlCommand2.ExecuteNonQuery();

                                        // Maps the device line id to the system line id so the
                                        // device can replace its local ids.
                                        wlPositionResult.Add("stl_Id", wlPosition["stl_Id"]);
                                        wlPositionResult.Add("stl_SysId", Convert.ToInt32(vrlLineId.Value));

                                        wlPositionsResult.Add(wlPositionResult);
                                    }

                                    // The positions list is added even when no positions were
                                    // read, so every saved document has a "positions" key.
                                    wlOperationResult.Add("positions", wlPositionsResult);
                                }
                                #endregion
                            }
                            #endregion
                        }
                        #endregion

                        #region DocumentHistoryAdd
                        // The history entry is written inside the transaction, so a rollback
                        // removes it too. The check at the top of the loop then finds the document
                        // only after a successful commit.
                        SqlCommand wlCommand4 = new SqlCommand("sp_mob_DocumentHistoryAdd");
                        wlCommand4.CommandType = CommandType.StoredProcedure;
                        wlCommand4.Connection = vrpConnection;
                        wlCommand4.Transaction = wlTransaction;

                        using (wlCommand4)
                        {
                            SqlParameter vrldeviceID = new SqlParameter("@device_id", SqlDbType.VarChar);
                            vrldeviceID.Direction = ParameterDirection.Input;
                            vrldeviceID.Value = vrpDeviceID;
                            SqlParameter vrlStaId = new SqlParameter("@dok_id", SqlDbType.Int);
                            vrlStaId.Direction = ParameterDirection.Input;
                            // @dok_id gets the new system id and @io_id the device's st_Id. The
                            // type code 52 and the timestamp match the earlier history lookup.
                            vrlStaId.Value = wlStocktakingId;
                            SqlParameter vrlStaDocId = new SqlParameter("@io_id", SqlDbType.Int);
                            vrlStaDocId.Direction = ParameterDirection.Input;
                            vrlStaDocId.Value = Convert.ToInt32(vrlDocument["st_Id"]);
                            SqlParameter vrlDocumentType = new SqlParameter("@doc_type", SqlDbType.Int);
                            vrlDocumentType.Value = 52;
                            SqlParameter vrlMobileTimestamp = new SqlParameter("@mobtimestamp", SqlDbType.BigInt);
                            vrlMobileTimestamp.Value = vrlDocument["st_Timestamp"];

                            wlCommand4.Parameters.Add(vrldeviceID);
                            wlCommand4.Parameters.Add(vrlStaId);
                            wlCommand4.Parameters.Add(vrlStaDocId);
                            wlCommand4.Parameters.Add(vrlDocumentType);
                            wlCommand4.Parameters.Add(vrlMobileTimestamp);

                            wlCommand4.ExecuteNonQuery();
                        }
                        #endregion

                        #region CleaneTDocumentPositions
                        // Runs after the positions have been read and inserted, with the same
                        // device id and st_Id as the list call. It is in the transaction, so on
                        // failure the deletion is undone along with everything else.
                        SqlCommand wlCommand5 = new SqlCommand("sp_mob_DocumentPositionsDelete");
                        wlCommand5.CommandType = CommandType.StoredProcedure;
                        wlCommand5.Connection = vrpConnection;
                        wlCommand5.Transaction = wlTransaction;

                        using (wlCommand5)
                        {
                            SqlParameter vrldeviceID = new SqlParameter("@device_id", SqlDbType.VarChar);
                            vrldeviceID.Direction = ParameterDirection.Input;
                            vrldeviceID.Value = vrpDeviceID;
                            SqlParameter vrlStaDocId = new SqlParameter("@io_id", SqlDbType.Int);
                            vrlStaDocId.Direction = ParameterDirection.Input;
                            vrlStaDocId.Value = Convert.ToInt32(vrlDocument["st_Id"]);

                            wlCommand5.Parameters.Add(vrldeviceID);
                            wlCommand5.Parameters.Add(vrlStaDocId);

                            wlCommand5.ExecuteNonQuery();
                        }
                        #endregion

                        // The result is added just before Commit, so only the success path adds a
                        // saved document's result.
                        wlOperationsResult.Add(wlOperationResult);
                        wlTransaction.Commit();
                    }
                    catch
                    {
                        // The rollback undoes the header, the positions, the history entry and the
                        // deletion for this document. Then throw; rethrows the original exception
                        // with its stack trace, and the caller gets no JSON for any document.
                        wlTransaction.Rollback();
                        throw;
                    }
                }
            }

            // Encodes the results for all documents, both skipped and saved, as one JSON array. An
            // empty input gives an empty array.
            return JSON.JSON.JsonEncode(wlOperationsResult);
        }

        #endregion
    }
}
