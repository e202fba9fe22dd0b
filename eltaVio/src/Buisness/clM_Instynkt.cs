/*
 * Fetches Instynkt customer and product records from SQL Server stored procedures and turns them
 * into JSON sync payloads. Each of the four list methods runs one procedure on a connection the
 * caller supplies and already holds open. It maps every result row's IdSource, Entry, Rank and
 * Level columns onto a new ClE_Instynkt; customer procedures return khx_ columns and product
 * procedures return twx_ columns. The two converters take such a list and build one hashtable per
 * record, flagging it as a deletion or as an insert/update, and hand the whole array to the JSON
 * encoder. Clean lower-cases entry text and folds Polish letters to plain Latin ones before an
 * insert/update record is emitted.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using Newtonsoft.Json;

using eltaVio.Entity;
using MobileBase.Buisness;

namespace eltaVio.Buisness
{
    /// <summary>
    /// Holds only static methods and no fields, so calls share no state; the only order that
    /// matters is listing records before converting them.
    /// </summary>
    internal class ClM_Instynkt : ClM_Object
    {
        // pobiera listę klientów Instynkt
        internal static System.Collections.Generic.List<ClE_Instynkt> ListCustomerInstynkt(
            System.Data.SqlClient.SqlConnection vrpConnection,
            int vrpNumberOfRecords,
            String vrpDeviceId
            )
        {
            // The command is disposed by the using block below, but the connection is not: the
            // caller keeps ownership of it and must open it beforehand and close it afterwards.
            System.Data.SqlClient.SqlCommand s_Command = new System.Data.SqlClient.SqlCommand("sp_mob_InstynktCustomersList");
            s_Command.CommandType = System.Data.CommandType.StoredProcedure;
            s_Command.Connection = vrpConnection;

            using (s_Command)
            {
                System.Collections.Generic.List<ClE_Instynkt> s_list = new System.Collections.Generic.List<ClE_Instynkt>();
                // Replaced by a new object on every row, so each list entry is a separate
                // instance.
                ClE_Instynkt s_Instynkt = null;
                SqlParameter s_pi_numberofrecords;
                SqlParameter s_devicid;

                // Every parameter is passed as an input only; no output or return values are read
                // back from the procedure.
                s_pi_numberofrecords = new SqlParameter("@numberofrecords", SqlDbType.Int);
                s_pi_numberofrecords.Direction = ParameterDirection.Input;
                s_pi_numberofrecords.Value = vrpNumberOfRecords;

                // The size is left unset, so SqlClient derives it from the length of the string
                // value.
                s_devicid = new SqlParameter("@device_id", SqlDbType.VarChar);
                s_devicid.Direction = ParameterDirection.Input;
                s_devicid.Value = vrpDeviceId;

                // With CommandType.StoredProcedure, SqlClient binds parameters by name, so the
                // order of these Add calls does not have to match the procedure's parameter order.
                s_Command.Parameters.Add(s_devicid);
                s_Command.Parameters.Add(s_pi_numberofrecords);

                try
                {

                    // ExecuteReader throws InvalidOperationException if the caller has not opened
                    // the connection.
                    using (System.Data.SqlClient.SqlDataReader s_DR = s_Command.ExecuteReader())
                    {
                        while (s_DR.Read())
                        {
                            s_Instynkt = new ClE_Instynkt();

                            // Each column is compared with DBNull before conversion, so a NULL
                            // leaves that property at its ClE_Instynkt default. A non-numeric or
                            // out-of-range value makes Convert.ToInt32 throw, and the exception
                            // leaves the method through the rethrow below.
                            if (s_DR["khx_IdSource"] != System.DBNull.Value) { s_Instynkt.SourceId = System.Convert.ToInt32(s_DR["khx_IdSource"]); }
                            if (s_DR["khx_Entry"] != System.DBNull.Value) { s_Instynkt.Entry = System.Convert.ToString(s_DR["khx_Entry"]); }
                            if (s_DR["khx_Rank"] != System.DBNull.Value) { s_Instynkt.Rank  = System.Convert.ToInt32(s_DR["khx_Rank"]); }
                            if (s_DR["khx_Level"] != System.DBNull.Value) { s_Instynkt.Level  = System.Convert.ToInt32(s_DR["khx_Level"]); }

                            s_list.Add(s_Instynkt);

                        }

                        // The reader would also be closed when the using block disposes it;
                        // closing it here releases it before the list is returned.
                        s_DR.Close();
                    }
                    // A procedure that returns no rows produces an empty list, never null.
                    return s_list;

                }
                catch
                {
                    // A bare throw keeps the original stack trace, so SQL and conversion errors
                    // reach the caller unchanged.
                    throw;
                }
            }
        }
		
		// pobiera listę produktów Instynkt
		internal static System.Collections.Generic.List<ClE_Instynkt> ListProductInstynkt(
            System.Data.SqlClient.SqlConnection vrpConnection,
            int vrpNumberOfRecords,
            String vrpDeviceId
            )
        {
            // Same flow as the customer list, but it calls the product procedure and reads twx_
            // prefixed columns.
            System.Data.SqlClient.SqlCommand s_Command = new System.Data.SqlClient.SqlCommand("sp_mob_InstynktProductsList");
            s_Command.CommandType = System.Data.CommandType.StoredProcedure;
            s_Command.Connection = vrpConnection;

            using (s_Command)
            {
                System.Collections.Generic.List<ClE_Instynkt> s_list = new System.Collections.Generic.List<ClE_Instynkt>();
                ClE_Instynkt s_Instynkt = null;
                SqlParameter s_pi_numberofrecords;
                SqlParameter s_devicid;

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
                            s_Instynkt = new ClE_Instynkt();

                            // Column names carry the twx_ prefix here; the resulting objects look
                            // the same as customer objects, so callers must track which kind a
                            // list holds.
                            if (s_DR["twx_IdSource"] != System.DBNull.Value) { s_Instynkt.SourceId = System.Convert.ToInt32(s_DR["twx_IdSource"]); }
                            if (s_DR["twx_Entry"] != System.DBNull.Value) { s_Instynkt.Entry = System.Convert.ToString(s_DR["twx_Entry"]); }
                            if (s_DR["twx_Rank"] != System.DBNull.Value) { s_Instynkt.Rank = System.Convert.ToInt32(s_DR["twx_Rank"]); }
                            if (s_DR["twx_Level"] != System.DBNull.Value) { s_Instynkt.Level = System.Convert.ToInt32(s_DR["twx_Level"]); }

                            s_list.Add(s_Instynkt);

                        }

                        s_DR.Close();
                    }
                    return s_list;

                }
                catch
                {
                    throw;
                }
            }
        }
		
		// pobiera listę zmienionych klientów Instynkt
        internal static System.Collections.Generic.List<ClE_Instynkt> ListCustomerInstynktChanges(
            System.Data.SqlClient.SqlConnection vrpConnection,
            int vrpNumberOfRecords,
            Int32 vrpPacketNumber,
            Int64 vrpTimestamp,
            String vrpDeviceId
            )
        {
            // Adds a packet number and a timestamp to the device id and record limit. The stored
            // procedure alone decides how these select the changed customers.
            System.Data.SqlClient.SqlCommand s_Command = new System.Data.SqlClient.SqlCommand("sp_mob_InstynktCustomerChangesList");
            s_Command.CommandType = System.Data.CommandType.StoredProcedure;
            s_Command.Connection = vrpConnection;

            using (s_Command)
            {
                System.Collections.Generic.List<ClE_Instynkt> s_list = new System.Collections.Generic.List<ClE_Instynkt>();

                SqlParameter s_pi_numberofrecords;
                SqlParameter s_devicid;
                SqlParameter s_packetnumber;
                SqlParameter s_timestamp;

                // The four parameters are all created the same way, but with different SQL types:
                // Int, VarChar, Int and BigInt.
                s_pi_numberofrecords = new SqlParameter("@numberofrecords", SqlDbType.Int);
                s_pi_numberofrecords.Direction = ParameterDirection.Input;
                s_pi_numberofrecords.Value = vrpNumberOfRecords;

                s_devicid = new SqlParameter("@device_id", SqlDbType.VarChar);
                s_devicid.Direction = ParameterDirection.Input;
                s_devicid.Value = vrpDeviceId;

                s_packetnumber = new SqlParameter("@packetnumber", SqlDbType.Int);
                s_packetnumber.Direction = ParameterDirection.Input;
                s_packetnumber.Value = vrpPacketNumber;

                // BigInt matches the Int64 argument, so the full 64-bit timestamp is passed
                // without truncation.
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
                            // Declared inside the loop, so each row gets its own object.
                            ClE_Instynkt s_Instynkt = new ClE_Instynkt();

                            // Reads the same khx_ columns as ListCustomerInstynkt, so a change row
                            // maps exactly like a full-list row.
                            if (s_DR["khx_IdSource"] != System.DBNull.Value) { s_Instynkt.SourceId = System.Convert.ToInt32(s_DR["khx_IdSource"]); }
                            if (s_DR["khx_Entry"] != System.DBNull.Value) { s_Instynkt.Entry = System.Convert.ToString(s_DR["khx_Entry"]); }
                            if (s_DR["khx_Rank"] != System.DBNull.Value) { s_Instynkt.Rank = System.Convert.ToInt32(s_DR["khx_Rank"]); }
                            if (s_DR["khx_Level"] != System.DBNull.Value) { s_Instynkt.Level = System.Convert.ToInt32(s_DR["khx_Level"]); }

                            s_list.Add(s_Instynkt);

                        }

                        s_DR.Close();
                    }
                    return s_list;

                }
                catch
                {
                    throw;
                }
            }
        }
		
		// pobiera listę zmienionych produktów Instynkt
        internal static System.Collections.Generic.List<ClE_Instynkt> ListProductInstynktChanges(
            System.Data.SqlClient.SqlConnection vrpConnection,
            int vrpNumberOfRecords,
            Int32 vrpPacketNumber,
            Int64 vrpTimestamp,
            String vrpDeviceId
            )
        {
            // Product counterpart of ListCustomerInstynktChanges: same four parameters, different
            // procedure, twx_ columns.
            System.Data.SqlClient.SqlCommand s_Command = new System.Data.SqlClient.SqlCommand("sp_mob_InstynktProductsChangesList");
            s_Command.CommandType = System.Data.CommandType.StoredProcedure;
            s_Command.Connection = vrpConnection;

            using (s_Command)
            {
                System.Collections.Generic.List<ClE_Instynkt> s_list = new System.Collections.Generic.List<ClE_Instynkt>();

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
                            ClE_Instynkt s_Instynkt = new ClE_Instynkt();

                            // Maps the same twx_ columns as ListProductInstynkt, so change and
                            // full product lists can go to the same converter.
                            if (s_DR["twx_IdSource"] != System.DBNull.Value) { s_Instynkt.SourceId = System.Convert.ToInt32(s_DR["twx_IdSource"]); }
                            if (s_DR["twx_Entry"] != System.DBNull.Value) { s_Instynkt.Entry = System.Convert.ToString(s_DR["twx_Entry"]); }
                            if (s_DR["twx_Rank"] != System.DBNull.Value) { s_Instynkt.Rank = System.Convert.ToInt32(s_DR["twx_Rank"]); }
                            if (s_DR["twx_Level"] != System.DBNull.Value) { s_Instynkt.Level = System.Convert.ToInt32(s_DR["twx_Level"]); }

                            s_list.Add(s_Instynkt);

                        }

                        s_DR.Close();
                    }
                    return s_list;

                }
                catch
                {
                    throw;
                }
            }
        }

        // konwertuje listę produktów do formatu JSON
        internal static String ConvertProductsToJSON(System.Collections.Generic.List<ClE_Instynkt> vrpObjectsList)
        {
            try
            {
                ArrayList s_Records = new ArrayList();
                Hashtable s_Record;

                // A null list throws NullReferenceException here. An empty list produces an empty
                // array for the encoder.
                foreach (ClE_Instynkt s_Object in vrpObjectsList)
                {
                    s_Record = new Hashtable();

                    // A record counts as a deletion only when Rank is 0, Level is 0 and Entry is
                    // exactly the string "0". For example, SourceId 42 with those values yields
                    // syncType 0, prx_entry "0", prx_level 0, prx_rank 0 and id 42. Entry "00" or
                    // Rank 1 falls through to the insert/update branch.
                    if (s_Object.Rank == 0 && s_Object.Entry == "0" && s_Object.Level == 0)
                    { // usunięcie encji

                        s_Record.Add("syncType", 0);
                        s_Record.Add("prx_entry", s_Object.Entry);
                        s_Record.Add("prx_level", s_Object.Level);
                        s_Record.Add("prx_rank", s_Object.Rank);
                        // Deletions carry the source id under the key "id", while inserts/updates
                        // use "prx_idsource". A reader of the JSON must check syncType to know
                        // which key to expect.
                        s_Record.Add("id", s_Object.SourceId);

                    }
                    else
                    { // wstawienie i aktualizacja

                        s_Record.Add("syncType", 1);
                        // Only insert/update entries are passed through Clean. Entry must not be
                        // null on this path, because Clean calls ToLower on it.
                        s_Record.Add("prx_entry", Clean(s_Object.Entry));
                        s_Record.Add("prx_level", s_Object.Level);
                        s_Record.Add("prx_rank", s_Object.Rank);
                        s_Record.Add("prx_idsource", s_Object.SourceId);
                    }

                    s_Records.Add(s_Record);
                }

                // Each record is encoded as a hashtable keyed by the field names above, so the
                // payload is an array of key/value objects.
                return JSON.JSON.JsonEncode(s_Records);

            }
            catch
            {
                throw;
            }
        }

        // konwertuje listę klientów do formatu JSON
        internal static String ConvertCustomersToJSON(System.Collections.Generic.List<ClE_Instynkt> vrpObjectsList)
        {
            try
            {
                ArrayList s_Records = new ArrayList();
                Hashtable s_Record;

                foreach (ClE_Instynkt s_Object in vrpObjectsList)
                {
                    s_Record = new Hashtable();

                    // Same deletion test as ConvertProductsToJSON: Rank 0, Level 0 and Entry "0".
                    // Only the key prefix differs (cux_ instead of prx_).
                    if (s_Object.Rank == 0 && s_Object.Entry == "0" && s_Object.Level == 0)
                    { // usunięcie encji

                        s_Record.Add("syncType", 0);
                        s_Record.Add("cux_entry", s_Object.Entry);
                        s_Record.Add("cux_level", s_Object.Level);
                        s_Record.Add("cux_rank", s_Object.Rank);
                        // As with products, the deletion record uses "id", and the insert/update
                        // record below uses "cux_idsource".
                        s_Record.Add("id", s_Object.SourceId);

                    }
                    else
                    { // wstawienie i aktualizacja

                        s_Record.Add("syncType", 1);
                        // The entry text is cleaned only for inserts/updates; deletion records
                        // send the raw "0".
                        s_Record.Add("cux_entry", Clean(s_Object.Entry));
                        s_Record.Add("cux_level", s_Object.Level);
                        s_Record.Add("cux_rank", s_Object.Rank);
                        s_Record.Add("cux_idsource", s_Object.SourceId);
                    }

                    s_Records.Add(s_Record);
                }

                return JSON.JSON.JsonEncode(s_Records);

            }
            catch
            {
                throw;
            }
        }

        // zamienia na małe litery i polskie litery na łacińskie, które obsłuży Instynkt
        internal static String Clean( string vrpEntry )
        {
            // ToLower runs first, using the current culture, so the chain only has to map
            // lowercase Polish letters. For example, "Łódź" becomes "łódź" and then "lodz". Any
            // other non-ASCII character is left as it is.
            return vrpEntry.ToLower()
                .Replace('ą', 'a')
                .Replace('ć', 'c')
                .Replace('ę', 'e')
                .Replace('ł', 'l')
                .Replace('ń', 'n')
                .Replace('ó', 'o')
                .Replace('ś', 's')
                .Replace('ź', 'z')
                .Replace('ż', 'z');
        }
    }
}
