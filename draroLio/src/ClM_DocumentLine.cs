/*
 * Sends document lines to a mobile device as JSON, both as a full list and as a list of changes
 * since a timestamp. The two list methods each set up a stored procedure command and pass it to
 * ReadDocumentLines, which maps every row to a ClE_DocumentLine and hands the list to
 * ConvertToJSON. The count, OK and END methods hand their work to ClM_Object helpers, always with
 * "tdl_id" as the key column. The only ordering shown is that a full-list count of zero calls
 * DocumentLineListEND at once.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Collections;
using MobileBase.Buisness;
using MobileBase.Utilities;
using draroLio.Entity;
using JSON;


namespace draroLio.Buisness
{
    /// <summary>
    /// This class handles the methods for quering DocumentLine objects
    /// </summary>
    public class ClM_DocumentLine : ClM_Object
    {
        /*==========================================================*/
        /*==========================================================*/
        //DocumentLineCountGet   
        public static string DocumentLineCountGet(SqlConnection vrpConnection, int vrpPacketSize, string vrpDeviceId, int vrpExistingCount)
        {
            //get count
            int intCount = GetCount(vrpConnection, vrpDeviceId, "sp_mob_CakeDocumentLineCount", vrpExistingCount);
            //if count == 0, send END call
            if (intCount == 0)
            {
                // A zero count ends the full pass here. The returned total is this count plus one
                // packet for every earlier packet but one. For example, count 40 with existing
                // count 3 and packet size 100 gives 40 + 2 * 100 = 240, passed with packet size
                // 100.
                DocumentLineListEND(vrpConnection, vrpDeviceId);
            }
            //if any existing records, decrement by 1
            if (vrpExistingCount > 0) vrpExistingCount--;
            //return json count string
            return ConvertCountToJSON((intCount + (vrpExistingCount * vrpPacketSize)), vrpPacketSize);
        }

        /*==========================================================*/
        /*==========================================================*/
        //DocumentLineList   
        public static string DocumentLineList(SqlConnection vrpConnection, int vrpPacketSize, string vrpDeviceId)
        {
            // ReadDocumentLines reads the rows and builds the JSON string inside this using block,
            // so the command is disposed only after the result exists.
            using (SqlCommand vrlSelectCommand = new SqlCommand("sp_mob_CakeDocumentLineList"))
            {
                vrlSelectCommand.CommandType = CommandType.StoredProcedure;
                // The caller owns the connection. It is neither opened nor closed here, and
                // ExecuteReader needs it open.
                vrlSelectCommand.Connection = vrpConnection;

                //define sp params 
                SqlParameter paramPacketSize = new SqlParameter("@packetSize", SqlDbType.Int);
                paramPacketSize.Value = vrpPacketSize;
                SqlParameter paramDeviceId = new SqlParameter("@device_id", SqlDbType.VarChar);
                paramDeviceId.Value = vrpDeviceId;

                //add parameter to command, which will be passed to the stored procedure
                vrlSelectCommand.Parameters.Add(paramDeviceId);
                // With CommandType.StoredProcedure, SqlClient binds parameters by name, so adding
                // device id before packet size is harmless.
                vrlSelectCommand.Parameters.Add(paramPacketSize);
                
                // false marks a full list, so db_operationtype is never read and every row gets
                // Sync 1.
                return ReadDocumentLines(vrlSelectCommand, false);
            }
        }

        /*==========================================================*/
        /*==========================================================*/
        // Maps the rows of a document-line list procedure and serializes them.
        private static string ReadDocumentLines(SqlCommand vrlSelectCommand, bool vrpChanges)
        {
            List<ClE_DocumentLine> vrlDocumentLineList = new List<ClE_DocumentLine>();
            // A new object is made for each row, so the shared variable only ever points to the
            // row being filled.
            ClE_DocumentLine        vrlDocumentLine = null;

            using (SqlDataReader dsSQLDataReader = vrlSelectCommand.ExecuteReader())
            {
                while (dsSQLDataReader.Read())
                {
                    //get object
                    vrlDocumentLine = new ClE_DocumentLine();

                    // Every column named below must be in the procedure's result set, or the
                    // reader indexer throws. A NULL column leaves the property at its default.
                    // Here Id and SysId both take tdl_id.
                    if (dsSQLDataReader["tdl_id"] != System.DBNull.Value) { vrlDocumentLine.Id = vrlDocumentLine.SysId = Convert.ToInt32(dsSQLDataReader["tdl_id"]); }
                    if (dsSQLDataReader["tdl_no"] != System.DBNull.Value) { vrlDocumentLine.No = Convert.ToInt32(dsSQLDataReader["tdl_no"]); }
                    if (dsSQLDataReader["tdl_tdl_id"] != System.DBNull.Value) { vrlDocumentLine.ConnectedLineId = Convert.ToInt32(dsSQLDataReader["tdl_tdl_id"]); }
                    if (dsSQLDataReader["tdl_tdo_id"] != System.DBNull.Value) { vrlDocumentLine.DocumentId = Convert.ToInt32(dsSQLDataReader["tdl_tdo_id"]); }
                    if (dsSQLDataReader["tdl_obid"] != System.DBNull.Value) { vrlDocumentLine.ObId = Convert.ToInt32(dsSQLDataReader["tdl_obid"]); }
                    if (dsSQLDataReader["tdl_obtype"] != System.DBNull.Value) { vrlDocumentLine.ObType = Convert.ToInt32(dsSQLDataReader["tdl_obtype"]); }
                    if (dsSQLDataReader["tdl_pr_id"] != System.DBNull.Value) { vrlDocumentLine.ProductId = Convert.ToInt32(dsSQLDataReader["tdl_pr_id"]); }
                    if (dsSQLDataReader["tdl_type"] != System.DBNull.Value) { vrlDocumentLine.Type = Convert.ToInt32(dsSQLDataReader["tdl_type"]); }
                    if (dsSQLDataReader["tdl_Dec1"] != System.DBNull.Value) { vrlDocumentLine.Dec1 = Convert.ToDecimal(dsSQLDataReader["tdl_Dec1"]); }
                    if (dsSQLDataReader["tdl_UoM1"] != System.DBNull.Value) { vrlDocumentLine.UoM1 = Convert.ToString(dsSQLDataReader["tdl_UoM1"]); }
                    if (dsSQLDataReader["tdl_Dec2"] != System.DBNull.Value) { vrlDocumentLine.Dec2 = Convert.ToDecimal(dsSQLDataReader["tdl_Dec2"]); }
                    if (dsSQLDataReader["tdl_UoM2"] != System.DBNull.Value) { vrlDocumentLine.UoM2 = Convert.ToString(dsSQLDataReader["tdl_UoM2"]); }
                    if (dsSQLDataReader["tdl_string1"] != System.DBNull.Value) { vrlDocumentLine.String1 = Convert.ToString(dsSQLDataReader["tdl_string1"]); }
                    // A NULL date leaves DateTime's default, which ConvertToJSON still passes to
                    // Cl_Converter.ConvertDateTimeToLong.
                    if (dsSQLDataReader["tdl_date"] != System.DBNull.Value) { vrlDocumentLine.Date = Convert.ToDateTime(dsSQLDataReader["tdl_date"]); }
                    if (dsSQLDataReader["tdl_description"] != System.DBNull.Value) { vrlDocumentLine.Description = Convert.ToString(dsSQLDataReader["tdl_description"]); }
                    // Convert.ToByte throws OverflowException if the privilege value falls outside
                    // 0 to 255.
                    if (dsSQLDataReader["tdl_privilege"] != System.DBNull.Value) { vrlDocumentLine.Privilege = Convert.ToByte(dsSQLDataReader["tdl_privilege"]); }
                    if (dsSQLDataReader["tdl_string2"] != System.DBNull.Value) { vrlDocumentLine.String2 = Convert.ToString(dsSQLDataReader["tdl_string2"]); }
                    // The full list only carries current rows, so every row is an insert/update (1); a change
                    // list takes delete (0) or insert/update (1) from the operation type, and a NULL leaves 0.
                    if (!vrpChanges) { vrlDocumentLine.Sync = 1; }
                    else if (dsSQLDataReader["db_operationtype"] != System.DBNull.Value) { vrlDocumentLine.Sync = Convert.ToByte(dsSQLDataReader["db_operationtype"]); }
                   
                    // Rows keep the reader's order, and ConvertToJSON keeps that order in the
                    // output array.
                    vrlDocumentLineList.Add(vrlDocumentLine);
                }
                dsSQLDataReader.Close();
            }

            // A query with no rows still returns the encoding of an empty list.
            return ConvertToJSON(vrlDocumentLineList);
        }

        //convert to json
        private static string ConvertToJSON(List<ClE_DocumentLine> vrpDocumentLineList)
        {

            // Each line becomes one Hashtable in this ArrayList, and JsonEncode turns the whole
            // list into a single JSON array.
            System.Collections.ArrayList arl = new System.Collections.ArrayList();
            foreach (ClE_DocumentLine vrlDocumentLine in vrpDocumentLineList)
            {
                // Each key is added only once per line, because Hashtable.Add throws on a
                // duplicate key.
                System.Collections.Hashtable ht = new System.Collections.Hashtable();
                
                // A row whose description equals this exact text, or a change of operation type 0,
                // goes out under the key "id" with syncType 0. Every other row goes out under
                // "tdl_Id" with syncType 1. The device tells the two kinds apart by these keys, so
                // the text has to match the value the stored procedure returns.
                if (vrlDocumentLine.Description == "detele" || vrlDocumentLine.Sync == 0)
                {
                    // Delete-shaped entries still carry every field added below, not just the id.
                    ht.Add("id", vrlDocumentLine.Id);
                    ht.Add("syncType", 0);
                }
                else {
                    // A change row with Sync 1 and a full-list row end up in the same shape here.
                    ht.Add("tdl_Id", vrlDocumentLine.Id);
                    ht.Add("syncType", 1);
                }
                
                // These fields are added for both kinds of entry. Their key spellings differ from
                // the column names (tdl_Uom1, tdl_Desc), so renaming a property leaves the output
                // unchanged, but renaming a key changes it.
                ht.Add("tdl_No", vrlDocumentLine.No);
                ht.Add("tdl_tdl_Id", vrlDocumentLine.ConnectedLineId);
                ht.Add("tdl_tdo_Id", vrlDocumentLine.DocumentId);
                ht.Add("tdl_obId", vrlDocumentLine.ObId);
                ht.Add("tdl_obType", vrlDocumentLine.ObType);
                ht.Add("tdl_pr_Id", vrlDocumentLine.ProductId);
                ht.Add("tdl_Type", vrlDocumentLine.Type);
                ht.Add("tdl_Dec1", vrlDocumentLine.Dec1);
                ht.Add("tdl_Uom1", vrlDocumentLine.UoM1);
                ht.Add("tdl_Dec2", vrlDocumentLine.Dec2);
                ht.Add("tdl_Uom2", vrlDocumentLine.UoM2);
                ht.Add("tdl_String1", vrlDocumentLine.String1);
                // The date goes out as a long from Cl_Converter, not as a date string.
                ht.Add("tdl_Date", Cl_Converter.ConvertDateTimeToLong(vrlDocumentLine.Date));
                ht.Add("tdl_Desc", vrlDocumentLine.Description);
                ht.Add("tdl_Privilege", vrlDocumentLine.Privilege);
                ht.Add("tdl_String2", vrlDocumentLine.String2);

                arl.Add(ht);
            }
            return JSON.JSON.JsonEncode(arl);
        }


        /*==========================================================*/
        /*==========================================================*/
        //DocumentLineListOK
        public static void DocumentLineListOK(SqlConnection vrpConnection, int vrpNumberOfRecords, string vrpDeviceId)
        {
            // Only the record count, the device id and the key column "tdl_id" are given; the two
            // nulls fill the base helper's other arguments.
            ProcedureOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "tdl_id", null, null);
        }

        /*==========================================================*/
        /*==========================================================*/
        //DocumentLineListEnd
        public static void DocumentLineListEND(SqlConnection vrpConnection, string vrpDeviceId)
        {
            // Same key column and nulls as DocumentLineListOK, without a record count.
            ProcedureEND(vrpConnection, vrpDeviceId, "tdl_id", null, null);
        }

        /*==========================================================*/
        /*==========================================================*/
        //DocumentLineChangesList
        public static string DocumentLineChangesList(SqlConnection vrpConnection, int vrpNumberOfRecords, long vrpTimestamp, string vrpDeviceId)
        {
            // Returns the lines changed after the device's timestamp, each with its operation type.
            using (SqlCommand vrlSelectCommand = new SqlCommand("sp_mob_CakeDocumentLineChangesList"))
            {
                vrlSelectCommand.CommandType = CommandType.StoredProcedure;
                vrlSelectCommand.Connection = vrpConnection;

                // The timestamp is a BigInt, matching the long the device sends back from an
                // earlier pass.
                vrlSelectCommand.Parameters.Add(new SqlParameter("@timestamp", SqlDbType.BigInt) { Value = vrpTimestamp });
                vrlSelectCommand.Parameters.Add(new SqlParameter("@numberofrecords", SqlDbType.Int) { Value = vrpNumberOfRecords });
                vrlSelectCommand.Parameters.Add(new SqlParameter("@device_id", SqlDbType.VarChar) { Value = vrpDeviceId });

                // true makes ReadDocumentLines take Sync from db_operationtype. A NULL there
                // leaves 0, so ConvertToJSON emits that row as a delete.
                return ReadDocumentLines(vrlSelectCommand, true);
            }
        }

        /// <summary>
        /// Unlike DocumentLineCountGet, this adds no earlier packets and makes no END call when the
        /// count is zero.
        /// </summary>
        public static string DocumentLineChangesCountGet(SqlConnection vrpConnectiopn, string vrpDeviceId, int vrpPacketSize)
        {
            // GetChangesCountNew works out the count for this device from the key column;
            // ConvertChangesCountToJSON pairs it with the packet size.
            return ConvertChangesCountToJSON(GetChangesCountNew(vrpConnectiopn, "tdl_id", null, null, vrpDeviceId), vrpPacketSize);
        }

        public static void DocumentLineChangesOK(SqlConnection vrpConnection, int vrpPacketSize, string vrpDeviceId, long vrpChangesTimestamp)
        {
            // The packet size goes where DocumentLineListOK passes a record count, and the changes
            // timestamp is added as the last argument.
            ProcedureModifiedOKNew(vrpConnection, vrpPacketSize, vrpDeviceId, "tdl_id", null, null, vrpChangesTimestamp);
        }

        public static void DocumentLineChangesEND(SqlConnection vrpConnection, string vrpDeviceId, long vrpChangesTimestamp)
        {
            // Here the timestamp comes before the key column, while in DocumentLineChangesOK it
            // comes last, so check the order when changing either call.
            ProcedureModifiedENDNew(vrpConnection, vrpDeviceId, vrpChangesTimestamp, "tdl_id", null, null);
        }

    }
}
