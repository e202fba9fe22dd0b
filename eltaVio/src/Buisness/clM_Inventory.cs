/*
 * Reads warehouse stock rows from SQL Server stored procedures into ClE_InventoryList objects and
 * turns a list of them into a JSON array for a device. GetCount runs a procedure named by the
 * caller and returns a single count. The four list methods each run a fixed procedure with the
 * device id and, depending on the variant, a packet size, a timestamp and a packet number. All
 * four map the same result columns, and each sends the on-hand quantity through InventoryTruncate.
 * ConvertToJSON then builds one hashtable per item, and the item's OperationType decides the sync
 * type and the product-id key. The database methods use the caller's connection, which must
 * already be open, and none of them opens or closes it.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using Microsoft.Win32;
using eltaVio.Entity;
using MobileBase.Buisness;

namespace eltaVio.Buisness
{
    /// <summary>
    /// Reads warehouse stock levels for device sync, cuts quantities down to a requested number of
    /// decimal places, and builds the JSON records.
    /// </summary>
    internal class ClM_Inventory:ClM_Object
    {
        // sprawdza, czy są jeszcze rekordy do pobrania
        internal static int GetCount(
            SqlConnection vrpConnection,
            String vrpDeviceId,
            String vrpProcedure,
            Int32 vrpExistingCount
            )
        {
            // The procedure name comes from the caller and is run as a stored procedure, so it
            // must name an existing procedure that takes @resume and @device_id.
            using (SqlCommand s_command = new SqlCommand(vrpProcedure))
            {
                // StoredProcedure makes SqlClient call vrpProcedure by name with named parameters,
                // so the string is treated as an object name and not as a SQL batch.
                s_command.CommandType = CommandType.StoredProcedure;
                s_command.Connection = vrpConnection;

                SqlParameter s_devicid;
                SqlParameter s_Resume;

                // No size is given, so SqlClient derives the varchar length from the string value.
                // A null vrpDeviceId leaves the parameter without a value, which SqlClient treats
                // as not supplied rather than as SQL NULL.
                s_devicid = new SqlParameter("@device_id", SqlDbType.VarChar);
                s_devicid.Direction = ParameterDirection.Input;
                s_devicid.Value = vrpDeviceId;

                // The bit value is assigned only after both parameters are added, by the three
                // checks below. Every int falls into exactly one of them, so @resume always has a
                // value before execution.
                s_Resume = new SqlParameter("@resume", SqlDbType.Bit);
                s_Resume.Direction = ParameterDirection.Input;

                // For a stored procedure the parameters are matched by name, so the order in which
                // they are added does not matter here or in the methods below.
                s_command.Parameters.Add(s_Resume);
                s_command.Parameters.Add(s_devicid);

                // Resume is true only when the caller already has a positive count. Zero and
                // negative counts both send false.
                if (vrpExistingCount > 0) { s_Resume.Value = true; }
                if (vrpExistingCount == 0) { s_Resume.Value = false; }
                if (vrpExistingCount < 0) { s_Resume.Value = false; }

                try
                {
                    // If the procedure returns no rows, ExecuteScalar gives null rather than
                    // DBNull. The ternary then takes the Convert branch, and Convert.ToInt32(null)
                    // also yields 0, so both an empty result and a NULL count come back as 0.
                    object s_Result = s_command.ExecuteScalar();
                    return s_Result == System.DBNull.Value ? 0 : System.Convert.ToInt32(s_Result);
                }
                catch
                {
                    // The bare throw rethrows with the original stack trace, and the using block
                    // still disposes the command on the way out.
                    throw;
                }
            }
        }


        // pobieranie stanów danego produktu
        internal static System.Collections.Generic.List<ClE_InventoryList> GetProductInventory(
            System.Data.SqlClient.SqlConnection vrpConnection,
            Int32 vrpProductId,
            String vrpDeviceID,
            byte vrpAccuracy
            )
        {
            // The command is created outside the using statement and then handed to it, so it is
            // still disposed when the block ends, including when the query throws. The three list
            // methods below follow the same pattern.
            System.Data.SqlClient.SqlCommand s_Command = new System.Data.SqlClient.SqlCommand("sp_mob_ProductInventoryList");
            s_Command.CommandType = System.Data.CommandType.StoredProcedure;
            s_Command.Connection = vrpConnection;

            using (s_Command)
            {
                System.Collections.Generic.List<ClE_InventoryList> s_list = new System.Collections.Generic.List<ClE_InventoryList>();
                // One variable is reused, but a new object is created for each row, so the list
                // holds distinct items.
                ClE_InventoryList s_Key = null;
                SqlParameter s_id_product;
                SqlParameter s_devid;

                s_id_product = new SqlParameter("@pr_id", SqlDbType.Int);
                s_id_product.Direction = ParameterDirection.Input;
                s_id_product.Value = vrpProductId;

                s_devid = new SqlParameter("@device_id", SqlDbType.VarChar);
                s_devid.Direction = ParameterDirection.Input;
                s_devid.Value = vrpDeviceID;

                s_Command.Parameters.Add(s_devid);
                s_Command.Parameters.Add(s_id_product);

                try
                {

                    // ExecuteReader needs vrpConnection to be open already, and it throws
                    // InvalidOperationException otherwise.
                    using (System.Data.SqlClient.SqlDataReader s_DR = s_Command.ExecuteReader())
                    {
                        while (s_DR.Read())
                        {
                            s_Key = new ClE_InventoryList();

                            // A NULL column skips the assignment, so that property keeps whatever
                            // default ClE_InventoryList gives it. The same holds for every column
                            // read below.
                            if (s_DR["st_TowId"] != System.DBNull.Value) { s_Key.ProductId = System.Convert.ToInt32(s_DR["st_TowId"]); }
                            if (s_DR["st_MagId"] != System.DBNull.Value) { s_Key.WarehouseId = System.Convert.ToInt32(s_DR["st_MagId"]); }
                            // Only the on-hand quantity is truncated to the given accuracy. The
                            // reserved quantity is passed through at full precision.
                            if (s_DR["st_Stan"] != System.DBNull.Value) { s_Key.Inventory = InventoryTruncate(System.Convert.ToDecimal(s_DR["st_Stan"]), vrpAccuracy); }
                            if (s_DR["st_StanRez"] != System.DBNull.Value) { s_Key.Reserve = System.Convert.ToDecimal(s_DR["st_StanRez"]); }
                            // pi_timestamp is read as Int64, the same type the change queries pass
                            // back in as @timestamp.
                            if (s_DR["pi_timestamp"] != System.DBNull.Value) { s_Key.Timestamp = System.Convert.ToInt64(s_DR["pi_timestamp"]); }

                            // Rows from this query never carry a delete flag, so every one is sent
                            // as an insert or update.
                            s_Key.OperationType = 1;

                            s_list.Add(s_Key);

                        }

                        // Close is called explicitly, and the enclosing using disposes the reader
                        // again afterwards, which is harmless.
                        s_DR.Close();
                    }
                    // When the procedure returns no rows, the result is an empty list rather than
                    // null.
                    return s_list;

                }
                catch
                {
                    // Errors from execution or from a failed column conversion, such as a
                    // non-numeric st_Stan, propagate unchanged to the caller.
                    throw;
                }
            }
        }

        // pobieranie informacji o stanach magazynowych dla produktów wraz z potwierdzeniem o pobraniu
        internal static System.Collections.Generic.List<ClE_InventoryList> ListInventory(
            System.Data.SqlClient.SqlConnection vrpConnection,
            int vrpNumberOfRecords,
            String vrpDeviceId,
            byte vrpAccuracy
            )
        {
            // Full stock list in packets of the requested size. Like the per-product query, it
            // marks every row as an upsert.
            System.Data.SqlClient.SqlCommand s_Command = new System.Data.SqlClient.SqlCommand("sp_mob_InventoryList");
            s_Command.CommandType = System.Data.CommandType.StoredProcedure;
            s_Command.Connection = vrpConnection;

            using (s_Command)
            {
                System.Collections.Generic.List<ClE_InventoryList> s_list = new System.Collections.Generic.List<ClE_InventoryList>();
                ClE_InventoryList s_Key = null;
                SqlParameter s_pi_numberofrecords;
                SqlParameter s_devicid;

                // Only the requested packet size is passed here. The loop below reads every row
                // the procedure returns and does not check the count against vrpNumberOfRecords.
                s_pi_numberofrecords = new SqlParameter("@numberofrecords", SqlDbType.Int);
                s_pi_numberofrecords.Direction = ParameterDirection.Input;
                s_pi_numberofrecords.Value = vrpNumberOfRecords;

                s_devicid = new SqlParameter("@device_id", SqlDbType.VarChar);
                s_devicid.Direction = ParameterDirection.Input;
                s_devicid.Value = vrpDeviceId;

                s_Command.Parameters.Add(s_devicid);
                s_Command.Parameters.Add(s_pi_numberofrecords);

                try
                {

                    using (System.Data.SqlClient.SqlDataReader s_DR = s_Command.ExecuteReader())
                    {
                        while (s_DR.Read())
                        {
                            s_Key = new ClE_InventoryList();

                            if (s_DR["st_TowId"] != System.DBNull.Value) { s_Key.ProductId = System.Convert.ToInt32(s_DR["st_TowId"]); }
                            if (s_DR["st_MagId"] != System.DBNull.Value) { s_Key.WarehouseId = System.Convert.ToInt32(s_DR["st_MagId"]); }
                            // As in GetProductInventory, the on-hand quantity is truncated and not
                            // rounded. For example, accuracy 0 turns 7.9 into 7.
                            if (s_DR["st_Stan"] != System.DBNull.Value) { s_Key.Inventory = InventoryTruncate(System.Convert.ToDecimal(s_DR["st_Stan"]), vrpAccuracy); }
                            if (s_DR["st_StanRez"] != System.DBNull.Value) { s_Key.Reserve = System.Convert.ToDecimal(s_DR["st_StanRez"]); }
                            if (s_DR["pi_timestamp"] != System.DBNull.Value) { s_Key.Timestamp = System.Convert.ToInt64(s_DR["pi_timestamp"]); }

                            s_Key.OperationType = 1;

                            s_list.Add(s_Key);

                        }

                        s_DR.Close();
                    }
                    // Returns an empty list when the procedure yields no rows.
                    return s_list;

                }
                catch
                {
                    throw;
                }
            }
        }

        // pobieranie informacji o zmienionych stanach magazynowych dla produktów wraz z typem operacji
        internal static System.Collections.Generic.List<ClE_InventoryList> ListInventoryChangesNew(
            System.Data.SqlClient.SqlConnection vrpConnection,
            int vrpNumberOfRecords,
            Int64 vrpTimestamp,
            String vrpDeviceId,
            byte vrpAccuracy
            )
        {
            // Differs from ListInventory in two ways: it also sends @timestamp, and it reads each
            // row's operation type from the database.
            System.Data.SqlClient.SqlCommand s_Command = new System.Data.SqlClient.SqlCommand("sp_mob_InventoryChangesListNew");
            s_Command.CommandType = System.Data.CommandType.StoredProcedure;
            s_Command.Connection = vrpConnection;
            // The changes procedure gets 70 seconds instead of the SqlCommand default of 30.
            s_Command.CommandTimeout = 70;

            using (s_Command)
            {
                System.Collections.Generic.List<ClE_InventoryList> s_list = new System.Collections.Generic.List<ClE_InventoryList>();
                ClE_InventoryList s_Key = null;
                SqlParameter s_pi_numberofrecords;
                SqlParameter s_devicid;
                SqlParameter s_timestamp;

                s_pi_numberofrecords = new SqlParameter("@numberofrecords", SqlDbType.Int);
                s_pi_numberofrecords.Direction = ParameterDirection.Input;
                s_pi_numberofrecords.Value = vrpNumberOfRecords;

                s_devicid = new SqlParameter("@device_id", SqlDbType.VarChar);
                s_devicid.Direction = ParameterDirection.Input;
                s_devicid.Value = vrpDeviceId;

                // BigInt matches the Int64 pi_timestamp that each returned row carries.
                s_timestamp = new SqlParameter("@timestamp", SqlDbType.BigInt);
                s_timestamp.Direction = ParameterDirection.Input;
                s_timestamp.Value = vrpTimestamp;

                s_Command.Parameters.Add(s_devicid);
                s_Command.Parameters.Add(s_pi_numberofrecords);
                s_Command.Parameters.Add(s_timestamp);

                try
                {

                    using (System.Data.SqlClient.SqlDataReader s_DR = s_Command.ExecuteReader())
                    {
                        while (s_DR.Read())
                        {
                            s_Key = new ClE_InventoryList();

                            if (s_DR["st_TowId"] != System.DBNull.Value) { s_Key.ProductId = System.Convert.ToInt32(s_DR["st_TowId"]); }
                            if (s_DR["st_MagId"] != System.DBNull.Value) { s_Key.WarehouseId = System.Convert.ToInt32(s_DR["st_MagId"]); }
                            if (s_DR["st_Stan"] != System.DBNull.Value) { s_Key.Inventory = InventoryTruncate(System.Convert.ToDecimal(s_DR["st_Stan"]), vrpAccuracy); }
                            if (s_DR["st_StanRez"] != System.DBNull.Value) { s_Key.Reserve = System.Convert.ToDecimal(s_DR["st_StanRez"]); }
                            if (s_DR["pi_timestamp"] != System.DBNull.Value) { s_Key.Timestamp = System.Convert.ToInt64(s_DR["pi_timestamp"]); }
                            // Only this query reads the operation type from the database. When the
                            // column is NULL, OperationType keeps whatever default
                            // ClE_InventoryList gives it.
                            if (s_DR["db_operationtype"] != System.DBNull.Value) { s_Key.OperationType = System.Convert.ToByte(s_DR["db_operationtype"]); }

                            // Each row is added even if every column was NULL, giving an item made
                            // entirely of defaults.
                            s_list.Add(s_Key);

                        }

                        s_DR.Close();
                    }
                    return s_list;

                }
                catch
                {
                    // Timeouts past the 70 seconds surface here as a SqlException and are
                    // rethrown.
                    throw;
                }
            }
        }

        // pobieranie informacji o zaktualizowanych stanach magazynowych dla stanów wraz z potwierdzeniem o pobraniu
        internal static System.Collections.Generic.List<ClE_InventoryList> ListInventoryChanges(
            System.Data.SqlClient.SqlConnection vrpConnection,
            int vrpNumberOfRecords,
            Int64 vrpTimestamp,
            String vrpDeviceId,
            Int32 vrpPacketNumber,
            byte vrpAccuracy
            )
        {
            // The older changes query takes @packetnumber in addition to the timestamp and packet
            // size, and it has the same 70-second timeout.
            System.Data.SqlClient.SqlCommand s_Command = new System.Data.SqlClient.SqlCommand("sp_mob_InventoryChangesList");
            s_Command.CommandType = System.Data.CommandType.StoredProcedure;
            s_Command.Connection = vrpConnection;
            s_Command.CommandTimeout = 70;

            using (s_Command)
            {
                System.Collections.Generic.List<ClE_InventoryList> s_list = new System.Collections.Generic.List<ClE_InventoryList>();
                ClE_InventoryList s_Key = null;
                SqlParameter s_pi_numberofrecords;
                SqlParameter s_devicid;
                SqlParameter s_packetnumber;
                SqlParameter s_timestamp;

                s_pi_numberofrecords = new SqlParameter("@numberofrecords", SqlDbType.Int);
                s_pi_numberofrecords.Direction = ParameterDirection.Input;
                s_pi_numberofrecords.Value = vrpNumberOfRecords;

                s_devicid = new SqlParameter("@device_id", SqlDbType.VarChar);
                s_devicid.Direction = ParameterDirection.Input;
                s_devicid.Value = vrpDeviceId;

                // The packet number is passed through unchanged. This code does no paging itself.
                s_packetnumber = new SqlParameter("@packetnumber", SqlDbType.Int);
                s_packetnumber.Direction = ParameterDirection.Input;
                s_packetnumber.Value = vrpPacketNumber;

                s_timestamp = new SqlParameter("@timestamp", SqlDbType.BigInt);
                s_timestamp.Direction = ParameterDirection.Input;
                s_timestamp.Value = vrpTimestamp;

                s_Command.Parameters.Add(s_devicid);
                s_Command.Parameters.Add(s_pi_numberofrecords);
                s_Command.Parameters.Add(s_packetnumber);
                s_Command.Parameters.Add(s_timestamp);

                try
                {

                    using (System.Data.SqlClient.SqlDataReader s_DR = s_Command.ExecuteReader())
                    {
                        while (s_DR.Read())
                        {
                            s_Key = new ClE_InventoryList();

                            if (s_DR["st_TowId"] != System.DBNull.Value) { s_Key.ProductId = System.Convert.ToInt32(s_DR["st_TowId"]); }
                            if (s_DR["st_MagId"] != System.DBNull.Value) { s_Key.WarehouseId = System.Convert.ToInt32(s_DR["st_MagId"]); }
                            if (s_DR["st_Stan"] != System.DBNull.Value) { s_Key.Inventory = InventoryTruncate(System.Convert.ToDecimal(s_DR["st_Stan"]), vrpAccuracy); }
                            if (s_DR["st_StanRez"] != System.DBNull.Value) { s_Key.Reserve = System.Convert.ToDecimal(s_DR["st_StanRez"]); }
                            if (s_DR["pi_timestamp"] != System.DBNull.Value) { s_Key.Timestamp = System.Convert.ToInt64(s_DR["pi_timestamp"]); }

                            // The older changes query always reports an upsert, so deletions
                            // cannot reach the device through this path.
                            s_Key.OperationType = 1;

                            s_list.Add(s_Key);

                        }

                        s_DR.Close();
                    }
                    // Returns an empty list when no changes are reported.
                    return s_list;

                }
                catch
                {
                    throw;
                }
            }
        }

        // konwertuje listę stanów do formatu JSON z uwzględnieniem operacji usuwania
        internal static String ConvertToJSON(System.Collections.Generic.List<ClE_InventoryList> vrpObjectsList)
        {
            try
            {
                // Each record is a new Hashtable. Add would throw ArgumentException on a repeated
                // key, but each key is added at most once because the two operation-type branches
                // exclude each other.
                ArrayList s_Records = new ArrayList();
                Hashtable s_Record;

                // An empty input list gives an empty ArrayList to encode, and a null list throws
                // NullReferenceException here.
                foreach (ClE_InventoryList s_Object in vrpObjectsList)
                {
                    s_Record = new Hashtable();

                    // The warehouse, quantity, reserve and timestamp fields are written for every
                    // record before the branch on operation type.
                    s_Record.Add("pi_xwa_id", s_Object.WarehouseId);
                    s_Record.Add("pi_quan", s_Object.Inventory);
                    s_Record.Add("pi_quanres", s_Object.Reserve);
                    s_Record.Add("pi_timestamp", s_Object.Timestamp);

                    // Only 0 and 1 add syncType and the product id. Any other operation type
                    // produces a record with neither.
                    if (s_Object.OperationType == 0)
                    { // usunięcie encji

                        // A delete carries the product id under the key id, while an upsert uses
                        // pi_pr_id. For example, OperationType 0 with ProductId 42 gives syncType
                        // 0 and id 42.
                        s_Record.Add("syncType", 0);
                        s_Record.Add("id", s_Object.ProductId);

                    }

                    if (s_Object.OperationType == 1)
                    { // wstawienie i aktualizacja

                        // For example, OperationType 1 with ProductId 42 gives syncType 1 and
                        // pi_pr_id 42, together with the four common fields.
                        s_Record.Add("syncType", 1);
                        s_Record.Add("pi_pr_id", s_Object.ProductId);
                    }

                    // The record is added whatever the operation type, so the output array has
                    // exactly one entry per input item.
                    s_Records.Add(s_Record);
                }

                // JSON.JSON.JsonEncode serialises the ArrayList of hashtables into one string,
                // which is the method's only result.
                return JSON.JSON.JsonEncode(s_Records);
            }
            catch
            {
                // Any error from encoding or from reading an item is rethrown unchanged with its
                // original stack trace.
                throw;
            }
        }

        // formatowanie dokładności wyliczenia
        internal static decimal InventoryTruncate(Decimal vrpNumber, byte vrpAccuracy)
        {
            // The scale is 10 raised to the power of the accuracy, computed through double. For
            // example, accuracy 2 gives 100.
            decimal s_accuracy = Convert.ToDecimal(Math.Pow(10, Convert.ToDouble(vrpAccuracy)));
            // Truncation cuts toward zero rather than rounding. With accuracy 2, 12.349 becomes
            // 12.34 and -1.239 becomes -1.23. A very large accuracy makes Convert.ToDecimal
            // overflow.
            return Math.Truncate(vrpNumber * s_accuracy) / s_accuracy ;
        }
    }
}
