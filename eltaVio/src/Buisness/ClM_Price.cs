/*
 * Reads product price data from SQL Server stored procedures into ClE_Price entities and turns
 * that data into JSON strings for a mobile device. Each entity holds eleven price levels, numbered
 * 0 to 10, with a net price, a gross price and a currency for each level. The three list readers
 * fill all levels from a data reader and differ in the procedure they call, its parameters and how
 * they set OperationType. ConvertToJSON then expands each entity into eleven level objects that
 * carry a syncType. GetCount returns a row count scaled by ten, and ListPrice divides its record
 * count by ten before sending it. The online path is separate: a device's level list arrives as
 * one comma-separated string, one spSub_CenyPoziom_ procedure runs per level with an output price,
 * and only the net price and level name reach the JSON.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using MobileBase.Buisness;
using JSON;
using eltaVio.Entity;
using eltaVio.Utilities;

namespace eltaVio.Buisness
{
    /// <summary>
    /// Klasa obsługująca ceny towarów
    /// </summary>
    internal class ClM_Price : ClM_Object
    {
        /// <summary>
        /// Pobiera liczbę zmian cen towarów
        /// </summary>
        internal static int GetCount(SqlConnection vrpConnection, string vrpDeviceId, string vrpProcedure, int vrpExistingCount)
        {
            // The caller supplies the procedure name, so this method serves any stored procedure
            // that accepts @device_id and @resume and returns one count in its first column. The
            // command uses the caller's connection as given. Nothing here opens it, so it must
            // already be open when ExecuteScalar runs.
            var lcpSelectCommand = new SqlCommand(vrpProcedure)
            {
                CommandType = CommandType.StoredProcedure,
                Connection = vrpConnection
            };

            // The using block disposes the command on both exits: the normal return of the scaled
            // count and an exception thrown by the database call.
            using (lcpSelectCommand)
            {
                // No Size is set on this VarChar parameter, so ADO.NET infers the size from the
                // length of the device id string. The same pattern appears in every reader below
                // that sends @device_id.
                var lcpDeviceIdParameter = new SqlParameter
                {
                    SqlDbType = SqlDbType.VarChar,
                    ParameterName = "@device_id",
                    Direction = ParameterDirection.Input,
                    Value = vrpDeviceId
                };

                // The parameter is typed Boolean, so the integers 1 and 0 assigned further down
                // reach the procedure as true and false rather than as numbers.
                var lcpResumeParameter = new SqlParameter
                {
                    DbType = DbType.Boolean,
                    ParameterName = "@resume",
                    Direction = ParameterDirection.Input,
                };

                // Both parameters go into the collection before @resume has a value. The
                // collection holds references to these objects, so a value assigned afterwards is
                // the one sent when the command executes.
                lcpSelectCommand.Parameters.Add(lcpDeviceIdParameter);
                lcpSelectCommand.Parameters.Add(lcpResumeParameter);

                // A positive existing count sets @resume to 1 and zero sets it to 0. A negative
                // count matches neither branch, so the parameter is sent with no value.
                if (vrpExistingCount > 0)
                {
                    lcpResumeParameter.Value = 1;
                }
                if (vrpExistingCount == 0)
                {
                    lcpResumeParameter.Value = 0;
                }
                
                try
                {
                    // ExecuteScalar reads the first column of the first row. If the procedure
                    // returns no rows it yields null, which Convert.ToInt32 turns into 0, so the
                    // method returns 0. A SQL NULL arrives as DBNull instead, and Convert.ToInt32
                    // throws InvalidCastException for it.
                    var lcpCount = Convert.ToInt32(lcpSelectCommand.ExecuteScalar());
                    // The row count from the procedure is returned multiplied by 10. ListPrice
                    // divides its record count by 10, so a value from here round-trips to rows
                    // there. For example, 37 rows become 370 here and 370 / 10 = 37 there.
                    return lcpCount * 10;
                }
                catch
                {
                    // The bare throw rethrows the original exception with its stack trace intact,
                    // so the caller sees the database error exactly as SqlClient raised it.
                    throw;
                }
            }
        }

        /// <summary>
        /// Zwraca listę cen towarów (sklep nowej generacji)
        /// </summary>
        /// <param name="vrpConnection">Połączenie z bazą danych</param>
        /// <param name="vrpNumberOfRecords">Liczba przenoszonych rekordów</param>
        /// <param name="vrpTimestamp">Data i czas ostatniej synchronizacji</param>
        /// <param name="vrpDeviceId">Identyfikator mobilnego urządzenia</param>
        internal static List<ClE_Price> ListPriceChangesNew(SqlConnection vrpConnection, Int32 vrpNumberOfRecords, Int64 vrpTimestamp, string vrpDeviceId)
        {
            // The procedure supplies the operation type per row.
            var lcpSelectCommand = new SqlCommand("sp_mob_PricesChangesListNew") { CommandType = CommandType.StoredProcedure, Connection = vrpConnection };

            // The command is disposed when this block ends. That happens after the reader inside
            // it is closed and after the list has been handed back or an exception has left the
            // method.
            using (lcpSelectCommand)
            {
                // The list is created before the query runs and is returned even when the reader
                // yields no rows. An empty result is therefore an empty list, never null.
                var lcpPrices = new List<ClE_Price>();
                // The variable is declared outside the loop but gets a new entity on every row.
                // Each list element is a separate object, and changing one never affects another.
                ClE_Price lcpObjectItem = null;

                // The record count is sent unchanged, so an argument of 500 reaches the procedure
                // as 500. ListPrice would send 50 for the same argument, because it divides by
                // ten.
                var lcpTopParameter = new SqlParameter
                {
                    DbType = DbType.Int32,
                    ParameterName = "@numberofrecords",
                    Direction = ParameterDirection.Input,
                    Value = vrpNumberOfRecords
                };

                var lcpDeviceIdParameter = new SqlParameter
                {
                    SqlDbType = SqlDbType.VarChar,
                    ParameterName = "@device_id",
                    Direction = ParameterDirection.Input,
                    Value = vrpDeviceId
                };

                // The timestamp is a 64-bit value taken from the caller and sent as bigint. This
                // method neither checks nor interprets it.
                var lcpTimestampParameter = new SqlParameter
                {
                    DbType = DbType.Int64,
                    ParameterName = "@timestamp",
                    Direction = ParameterDirection.Input,
                    Value = vrpTimestamp
                };

                // Stored procedure parameters are bound by name, so the order in which they are
                // added does not matter.
                lcpSelectCommand.Parameters.Add(lcpTimestampParameter);
                lcpSelectCommand.Parameters.Add(lcpTopParameter);
                lcpSelectCommand.Parameters.Add(lcpDeviceIdParameter);

                try
                {
                    // The reader runs on the caller's connection. It is closed before the list is
                    // returned, which frees the connection for the next command; the using block
                    // then disposes the already closed reader.
                    using (var lcpDataReader = lcpSelectCommand.ExecuteReader())
                    {
                        while (lcpDataReader.Read())
                        {
                            lcpObjectItem = new ClE_Price();

                            // Each null column leaves the entity's default value for that field in
                            // place.
                            if (lcpDataReader["tc_Id"] != DBNull.Value)
                            {
                                // Reading a column by name throws IndexOutOfRangeException when
                                // the result set lacks that column. The procedure must therefore
                                // return every column read in this loop, 36 in all: tc_Id,
                                // tc_IdTowar, eleven net, eleven gross and eleven currency
                                // columns, and db_operationtype.
                                lcpObjectItem.tc_Id = Convert.ToInt32(lcpDataReader["tc_Id"]);
                            }

                            if (lcpDataReader["tc_IdTowar"] != DBNull.Value)
                            {
                                // tc_IdTowar is stored as ProductId. ConvertToJSON later writes it
                                // as pp_pr_id on each of the product's eleven level objects.
                                lcpObjectItem.ProductId = Convert.ToInt32(lcpDataReader["tc_IdTowar"]);
                            }

                            if (lcpDataReader["tc_CenaNetto0"] != DBNull.Value)
                            {
                                // The net prices for levels 0 to 10 follow in order. The digit at
                                // the end of each column name matches the field suffix, and
                                // ConvertToJSON pairs that field with the pp_tl_id of the same
                                // number.
                                lcpObjectItem.CenaNetto0 = Convert.ToDecimal(lcpDataReader["tc_CenaNetto0"]);
                            }

                            if (lcpDataReader["tc_CenaNetto1"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaNetto1 = Convert.ToDecimal(lcpDataReader["tc_CenaNetto1"]);
                            }

                            if (lcpDataReader["tc_CenaNetto2"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaNetto2 = Convert.ToDecimal(lcpDataReader["tc_CenaNetto2"]);
                            }

                            if (lcpDataReader["tc_CenaNetto3"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaNetto3 = Convert.ToDecimal(lcpDataReader["tc_CenaNetto3"]);
                            }

                            if (lcpDataReader["tc_CenaNetto4"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaNetto4 = Convert.ToDecimal(lcpDataReader["tc_CenaNetto4"]);
                            }

                            if (lcpDataReader["tc_CenaNetto5"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaNetto5 = Convert.ToDecimal(lcpDataReader["tc_CenaNetto5"]);
                            }

                            if (lcpDataReader["tc_CenaNetto6"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaNetto6 = Convert.ToDecimal(lcpDataReader["tc_CenaNetto6"]);
                            }

                            if (lcpDataReader["tc_CenaNetto7"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaNetto7 = Convert.ToDecimal(lcpDataReader["tc_CenaNetto7"]);
                            }

                            if (lcpDataReader["tc_CenaNetto8"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaNetto8 = Convert.ToDecimal(lcpDataReader["tc_CenaNetto8"]);
                            }

                            if (lcpDataReader["tc_CenaNetto9"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaNetto9 = Convert.ToDecimal(lcpDataReader["tc_CenaNetto9"]);
                            }

                            if (lcpDataReader["tc_CenaNetto10"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaNetto10 = Convert.ToDecimal(lcpDataReader["tc_CenaNetto10"]);
                            }

                            if (lcpDataReader["tc_CenaBrutto0"] != DBNull.Value)
                            {
                                // The gross prices use the same level numbering as the net ones.
                                // Each column is checked on its own, so a null gross value leaves
                                // that level's gross at the entity default while its net price may
                                // still be set.
                                lcpObjectItem.CenaBrutto0 = Convert.ToDecimal(lcpDataReader["tc_CenaBrutto0"]);
                            }

                            if (lcpDataReader["tc_CenaBrutto1"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaBrutto1 = Convert.ToDecimal(lcpDataReader["tc_CenaBrutto1"]);
                            }

                            if (lcpDataReader["tc_CenaBrutto2"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaBrutto2 = Convert.ToDecimal(lcpDataReader["tc_CenaBrutto2"]);
                            }

                            if (lcpDataReader["tc_CenaBrutto3"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaBrutto3 = Convert.ToDecimal(lcpDataReader["tc_CenaBrutto3"]);
                            }

                            if (lcpDataReader["tc_CenaBrutto4"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaBrutto4 = Convert.ToDecimal(lcpDataReader["tc_CenaBrutto4"]);
                            }

                            if (lcpDataReader["tc_CenaBrutto5"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaBrutto5 = Convert.ToDecimal(lcpDataReader["tc_CenaBrutto5"]);
                            }

                            if (lcpDataReader["tc_CenaBrutto6"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaBrutto6 = Convert.ToDecimal(lcpDataReader["tc_CenaBrutto6"]);
                            }

                            if (lcpDataReader["tc_CenaBrutto7"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaBrutto7 = Convert.ToDecimal(lcpDataReader["tc_CenaBrutto7"]);
                            }

                            if (lcpDataReader["tc_CenaBrutto8"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaBrutto8 = Convert.ToDecimal(lcpDataReader["tc_CenaBrutto8"]);
                            }

                            if (lcpDataReader["tc_CenaBrutto9"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaBrutto9 = Convert.ToDecimal(lcpDataReader["tc_CenaBrutto9"]);
                            }

                            if (lcpDataReader["tc_CenaBrutto10"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaBrutto10 = Convert.ToDecimal(lcpDataReader["tc_CenaBrutto10"]);
                            }

                            if (lcpDataReader["tc_IdWaluta0"] != DBNull.Value)
                            {
                                // Currency ids are kept as text via Convert.ToString.
                                // ConvertToJSON emits each one as pp_xcusymbol next to the net and
                                // gross prices of the same level.
                                lcpObjectItem.IdWaluta0 = Convert.ToString(lcpDataReader["tc_IdWaluta0"]);
                            }

                            if (lcpDataReader["tc_IdWaluta1"] != DBNull.Value)
                            {
                                lcpObjectItem.IdWaluta1 = Convert.ToString(lcpDataReader["tc_IdWaluta1"]);
                            }

                            if (lcpDataReader["tc_IdWaluta2"] != DBNull.Value)
                            {
                                lcpObjectItem.IdWaluta2 = Convert.ToString(lcpDataReader["tc_IdWaluta2"]);
                            }

                            if (lcpDataReader["tc_IdWaluta3"] != DBNull.Value)
                            {
                                lcpObjectItem.IdWaluta3 = Convert.ToString(lcpDataReader["tc_IdWaluta3"]);
                            }

                            if (lcpDataReader["tc_IdWaluta4"] != DBNull.Value)
                            {
                                lcpObjectItem.IdWaluta4 = Convert.ToString(lcpDataReader["tc_IdWaluta4"]);
                            }

                            if (lcpDataReader["tc_IdWaluta5"] != DBNull.Value)
                            {
                                lcpObjectItem.IdWaluta5 = Convert.ToString(lcpDataReader["tc_IdWaluta5"]);
                            }

                            if (lcpDataReader["tc_IdWaluta6"] != DBNull.Value)
                            {
                                lcpObjectItem.IdWaluta6 = Convert.ToString(lcpDataReader["tc_IdWaluta6"]);
                            }

                            if (lcpDataReader["tc_IdWaluta7"] != DBNull.Value)
                            {
                                lcpObjectItem.IdWaluta7 = Convert.ToString(lcpDataReader["tc_IdWaluta7"]);
                            }

                            if (lcpDataReader["tc_IdWaluta8"] != DBNull.Value)
                            {
                                lcpObjectItem.IdWaluta8 = Convert.ToString(lcpDataReader["tc_IdWaluta8"]);
                            }

                            if (lcpDataReader["tc_IdWaluta9"] != DBNull.Value)
                            {
                                lcpObjectItem.IdWaluta9 = Convert.ToString(lcpDataReader["tc_IdWaluta9"]);
                            }

                            if (lcpDataReader["tc_IdWaluta10"] != DBNull.Value)
                            {
                                lcpObjectItem.IdWaluta10 = Convert.ToString(lcpDataReader["tc_IdWaluta10"]);
                            }

                            if (lcpDataReader["db_operationtype"] != DBNull.Value)
                            {
                                // Here the operation type comes from the procedure. If the column
                                // is null, the type keeps the entity's default.
                                lcpObjectItem.OperationType = Convert.ToByte(lcpDataReader["db_operationtype"]);
                            }

                            // Each row adds exactly one entity, so the list length equals the
                            // number of rows the procedure returned, in the order it returned
                            // them.
                            lcpPrices.Add(lcpObjectItem);
                        }
                        lcpDataReader.Close();
                    }

                    return lcpPrices;
                }
                catch
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Zwraca listę cen towarów (zminy cen na towarach trafiających do listy zawsze traktowane są jako operacja edycji)
        /// </summary>
        /// <param name="vrpConnection">Połączenie z bazą danych</param>
        /// <param name="vrpNumberOfRecords">Liczba przenoszonych rekordów</param>
        /// <param name="vrpTimestamp">Data i czas ostatniej synchronizacji</param>
        /// <param name="vrpPacketNumber">Numer kolejnej paczki wysyłanych rekordów</param>
        /// <param name="vrpDeviceId">Identyfikator mobilnego urządzenia</param>
        internal static List<ClE_Price> ListPriceChanges(SqlConnection vrpConnection, Int32 vrpNumberOfRecords, Int64 vrpTimestamp, Int32 vrpPacketNumber, string vrpDeviceId)
        {
            // The operation type is not read from the database here but derived from the level 1
            // values below.
            var lcpSelectCommand = new SqlCommand("sp_mob_PricesChangesList") { CommandType = CommandType.StoredProcedure, Connection = vrpConnection };

            // The command, parameters and reader pattern match ListPriceChangesNew. The
            // differences are the extra packet number, the missing operation type column and the
            // derived OperationType.
            using (lcpSelectCommand)
            {
                // As in ListPriceChangesNew, the list exists before the query and comes back
                // empty, not null, when there are no rows.
                var lcpPrices = new List<ClE_Price>();
                ClE_Price lcpObjectItem = null;

                // The record count is sent as given, with no division by ten. For example, 200
                // stays 200 and is not sent as 20.
                var lcpTopParameter = new SqlParameter
                {
                    DbType = DbType.Int32,
                    ParameterName = "@numberofrecords",
                    Direction = ParameterDirection.Input,
                    Value = vrpNumberOfRecords
                };

                var lcpDeviceIdParameter = new SqlParameter
                {
                    SqlDbType = SqlDbType.VarChar,
                    ParameterName = "@device_id",
                    Direction = ParameterDirection.Input,
                    Value = vrpDeviceId
                };

                var lcpTimestampParameter = new SqlParameter
                {
                    DbType = DbType.Int64,
                    ParameterName = "@timestamp",
                    Direction = ParameterDirection.Input,
                    Value = vrpTimestamp
                };

                // No Direction is set, so this parameter defaults to Input like the others. The
                // method sends whatever packet number the caller passes and neither stores nor
                // advances it between calls.
                var lcpPacketNumberParameter = new SqlParameter
                {
                    DbType = DbType.Int32,
                    ParameterName = "@packetnumber",
                    Value = vrpPacketNumber
                };

                // These four parameters are added in a different order from the one they are
                // declared in. Binding by name, as already noted for ListPriceChangesNew, makes
                // that order irrelevant.
                lcpSelectCommand.Parameters.Add(lcpTimestampParameter);
                lcpSelectCommand.Parameters.Add(lcpTopParameter);
                lcpSelectCommand.Parameters.Add(lcpDeviceIdParameter);
                lcpSelectCommand.Parameters.Add(lcpPacketNumberParameter);

                try
                {
                    using (var lcpDataReader = lcpSelectCommand.ExecuteReader())
                    {
                        while (lcpDataReader.Read())
                        {
                            lcpObjectItem = new ClE_Price();

                            if (lcpDataReader["tc_Id"] != DBNull.Value)
                            {
                                // This procedure must return 35 columns, since every one is read
                                // by name. These are the same columns as in ListPriceChangesNew
                                // except db_operationtype, which is never read here.
                                lcpObjectItem.tc_Id = Convert.ToInt32(lcpDataReader["tc_Id"]);
                            }

                            if (lcpDataReader["tc_IdTowar"] != DBNull.Value)
                            {
                                lcpObjectItem.ProductId = Convert.ToInt32(lcpDataReader["tc_IdTowar"]);
                            }

                            if (lcpDataReader["tc_CenaNetto0"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaNetto0 = Convert.ToDecimal(lcpDataReader["tc_CenaNetto0"]);
                            }

                            if (lcpDataReader["tc_CenaNetto1"] != DBNull.Value)
                            {
                                // CenaNetto1 is one of the three level 1 values that decide
                                // OperationType further down. A null column leaves whatever a new
                                // ClE_Price holds, and that value is what the zero test compares.
                                lcpObjectItem.CenaNetto1 = Convert.ToDecimal(lcpDataReader["tc_CenaNetto1"]);
                            }

                            if (lcpDataReader["tc_CenaNetto2"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaNetto2 = Convert.ToDecimal(lcpDataReader["tc_CenaNetto2"]);
                            }

                            if (lcpDataReader["tc_CenaNetto3"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaNetto3 = Convert.ToDecimal(lcpDataReader["tc_CenaNetto3"]);
                            }

                            if (lcpDataReader["tc_CenaNetto4"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaNetto4 = Convert.ToDecimal(lcpDataReader["tc_CenaNetto4"]);
                            }

                            if (lcpDataReader["tc_CenaNetto5"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaNetto5 = Convert.ToDecimal(lcpDataReader["tc_CenaNetto5"]);
                            }

                            if (lcpDataReader["tc_CenaNetto6"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaNetto6 = Convert.ToDecimal(lcpDataReader["tc_CenaNetto6"]);
                            }

                            if (lcpDataReader["tc_CenaNetto7"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaNetto7 = Convert.ToDecimal(lcpDataReader["tc_CenaNetto7"]);
                            }

                            if (lcpDataReader["tc_CenaNetto8"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaNetto8 = Convert.ToDecimal(lcpDataReader["tc_CenaNetto8"]);
                            }

                            if (lcpDataReader["tc_CenaNetto9"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaNetto9 = Convert.ToDecimal(lcpDataReader["tc_CenaNetto9"]);
                            }

                            if (lcpDataReader["tc_CenaNetto10"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaNetto10 = Convert.ToDecimal(lcpDataReader["tc_CenaNetto10"]);
                            }

                            if (lcpDataReader["tc_CenaBrutto0"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaBrutto0 = Convert.ToDecimal(lcpDataReader["tc_CenaBrutto0"]);
                            }

                            if (lcpDataReader["tc_CenaBrutto1"] != DBNull.Value)
                            {
                                // CenaBrutto1 is the second of the three level 1 values tested
                                // below. A zero gross price alone does not mark a deletion; the
                                // net price and the currency must match as well.
                                lcpObjectItem.CenaBrutto1 = Convert.ToDecimal(lcpDataReader["tc_CenaBrutto1"]);
                            }

                            if (lcpDataReader["tc_CenaBrutto2"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaBrutto2 = Convert.ToDecimal(lcpDataReader["tc_CenaBrutto2"]);
                            }

                            if (lcpDataReader["tc_CenaBrutto3"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaBrutto3 = Convert.ToDecimal(lcpDataReader["tc_CenaBrutto3"]);
                            }

                            if (lcpDataReader["tc_CenaBrutto4"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaBrutto4 = Convert.ToDecimal(lcpDataReader["tc_CenaBrutto4"]);
                            }

                            if (lcpDataReader["tc_CenaBrutto5"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaBrutto5 = Convert.ToDecimal(lcpDataReader["tc_CenaBrutto5"]);
                            }

                            if (lcpDataReader["tc_CenaBrutto6"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaBrutto6 = Convert.ToDecimal(lcpDataReader["tc_CenaBrutto6"]);
                            }

                            if (lcpDataReader["tc_CenaBrutto7"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaBrutto7 = Convert.ToDecimal(lcpDataReader["tc_CenaBrutto7"]);
                            }

                            if (lcpDataReader["tc_CenaBrutto8"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaBrutto8 = Convert.ToDecimal(lcpDataReader["tc_CenaBrutto8"]);
                            }

                            if (lcpDataReader["tc_CenaBrutto9"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaBrutto9 = Convert.ToDecimal(lcpDataReader["tc_CenaBrutto9"]);
                            }

                            if (lcpDataReader["tc_CenaBrutto10"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaBrutto10 = Convert.ToDecimal(lcpDataReader["tc_CenaBrutto10"]);
                            }

                            if (lcpDataReader["tc_IdWaluta0"] != DBNull.Value)
                            {
                                lcpObjectItem.IdWaluta0 = Convert.ToString(lcpDataReader["tc_IdWaluta0"]);
                            }

                            if (lcpDataReader["tc_IdWaluta1"] != DBNull.Value)
                            {
                                // IdWaluta1 goes through Convert.ToString. A numeric 0 in this
                                // column therefore becomes the text "0" and can satisfy the
                                // deletion test below, exactly as a text column holding "0" would.
                                lcpObjectItem.IdWaluta1 = Convert.ToString(lcpDataReader["tc_IdWaluta1"]);
                            }

                            if (lcpDataReader["tc_IdWaluta2"] != DBNull.Value)
                            {
                                lcpObjectItem.IdWaluta2 = Convert.ToString(lcpDataReader["tc_IdWaluta2"]);
                            }

                            if (lcpDataReader["tc_IdWaluta3"] != DBNull.Value)
                            {
                                lcpObjectItem.IdWaluta3 = Convert.ToString(lcpDataReader["tc_IdWaluta3"]);
                            }

                            if (lcpDataReader["tc_IdWaluta4"] != DBNull.Value)
                            {
                                lcpObjectItem.IdWaluta4 = Convert.ToString(lcpDataReader["tc_IdWaluta4"]);
                            }

                            if (lcpDataReader["tc_IdWaluta5"] != DBNull.Value)
                            {
                                lcpObjectItem.IdWaluta5 = Convert.ToString(lcpDataReader["tc_IdWaluta5"]);
                            }

                            if (lcpDataReader["tc_IdWaluta6"] != DBNull.Value)
                            {
                                lcpObjectItem.IdWaluta6 = Convert.ToString(lcpDataReader["tc_IdWaluta6"]);
                            }

                            if (lcpDataReader["tc_IdWaluta7"] != DBNull.Value)
                            {
                                lcpObjectItem.IdWaluta7 = Convert.ToString(lcpDataReader["tc_IdWaluta7"]);
                            }

                            if (lcpDataReader["tc_IdWaluta8"] != DBNull.Value)
                            {
                                lcpObjectItem.IdWaluta8 = Convert.ToString(lcpDataReader["tc_IdWaluta8"]);
                            }

                            if (lcpDataReader["tc_IdWaluta9"] != DBNull.Value)
                            {
                                lcpObjectItem.IdWaluta9 = Convert.ToString(lcpDataReader["tc_IdWaluta9"]);
                            }

                            if (lcpDataReader["tc_IdWaluta10"] != DBNull.Value)
                            {
                                lcpObjectItem.IdWaluta10 = Convert.ToString(lcpDataReader["tc_IdWaluta10"]);
                            }

                            // A row counts as a deletion (0) only when level 1 net and gross are
                            // both zero and the level 1 currency text is exactly "0". Every other
                            // row, including one whose level 1 currency was null, is sent as an
                            // edit (1). Only level 1 is inspected.
                            if (lcpObjectItem.CenaBrutto1 == 0 && lcpObjectItem.CenaNetto1 == 0 &&
                                lcpObjectItem.IdWaluta1 == "0")
                            {
                                // Worked example: net1 0.00, gross1 0.0000 and currency "0" give
                                // 0, because decimal equality ignores trailing zeros. Net1 0,
                                // gross1 0 and currency "PLN" give 1, and so does net1 0.01 with
                                // the other two matching.
                                lcpObjectItem.OperationType = 0;
                            }
                            else
                            {
                                lcpObjectItem.OperationType = 1;
                            }

                            // The list keeps the database row order. Deletions and edits are mixed
                            // in it, distinguished only by OperationType.
                            lcpPrices.Add(lcpObjectItem);
                        }
                        // The reader is closed before the list is returned, which frees the
                        // connection. The using block that follows then disposes it.
                        lcpDataReader.Close();
                    }

                    return lcpPrices;
                }
                catch
                {
                    // The rethrow passes any database or conversion exception, such as a missing
                    // column or an overflow, unchanged to the caller.
                    throw;
                }
            }
        }

        /// <summary>
        /// Pobiera wszystkie ceny ze wszystkich poziomów
        /// </summary>
        internal static List<ClE_Price> ListPrice(SqlConnection vrpConnection, int vrpNumberOfRecords, string vrpDeviceId)
        {
            // Reads the full price list for a device. Unlike the two change lists, it sends no
            // timestamp or packet number, only the device id and a record count.
            var lcpSelectCommand = new SqlCommand("sp_mob_PricesList") { CommandType = CommandType.StoredProcedure, Connection = vrpConnection };

            using (lcpSelectCommand)
            {
                var lcpPrices = new List<ClE_Price>();
                ClE_Price lcpObjectItem = null;

                var lcpDeviceIdParameter = new SqlParameter
                {
                    SqlDbType = SqlDbType.VarChar,
                    ParameterName = "@device_id",
                    Direction = ParameterDirection.Input,
                    Value = vrpDeviceId
                };

                // Integer division truncates, so a caller's 375 is sent as 37, and any value from
                // 0 to 9 is sent as 0. A negative value keeps its sign, so -25 becomes -2.
                var lcpNumberOfRecordsParameter = new SqlParameter
                {
                    DbType = DbType.Int32,
                    ParameterName = "@numberofrecords",
                    Direction = ParameterDirection.Input,
                    Value = (vrpNumberOfRecords / 10)
                };

                // The record count is added before the device id. Binding by name makes that order
                // irrelevant to the procedure.
                lcpSelectCommand.Parameters.Add(lcpNumberOfRecordsParameter);
                lcpSelectCommand.Parameters.Add(lcpDeviceIdParameter);
                
                try
                {
                    using (var lcpDataReader = lcpSelectCommand.ExecuteReader())
                    {
                        while (lcpDataReader.Read())
                        {
                            lcpObjectItem = new ClE_Price();

                            if (lcpDataReader["tc_Id"] != DBNull.Value)
                            {
                                // The same 35 columns as ListPriceChanges must be present. The
                                // column set here has no operation type column, because the type
                                // is fixed further down.
                                lcpObjectItem.tc_Id = Convert.ToInt32(lcpDataReader["tc_Id"]);
                            }

                            if (lcpDataReader["tc_IdTowar"] != DBNull.Value)
                            {
                                lcpObjectItem.ProductId = Convert.ToInt32(lcpDataReader["tc_IdTowar"]);
                            }

                            if (lcpDataReader["tc_CenaNetto0"] != DBNull.Value)
                            {
                                // The net levels are read exactly as in the change lists. A null
                                // column leaves that level's default in place.
                                lcpObjectItem.CenaNetto0 = Convert.ToDecimal(lcpDataReader["tc_CenaNetto0"]);
                            }

                            if (lcpDataReader["tc_CenaNetto1"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaNetto1 = Convert.ToDecimal(lcpDataReader["tc_CenaNetto1"]);
                            }

                            if (lcpDataReader["tc_CenaNetto2"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaNetto2 = Convert.ToDecimal(lcpDataReader["tc_CenaNetto2"]);
                            }

                            if (lcpDataReader["tc_CenaNetto3"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaNetto3 = Convert.ToDecimal(lcpDataReader["tc_CenaNetto3"]);
                            }

                            if (lcpDataReader["tc_CenaNetto4"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaNetto4 = Convert.ToDecimal(lcpDataReader["tc_CenaNetto4"]);
                            }

                            if (lcpDataReader["tc_CenaNetto5"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaNetto5 = Convert.ToDecimal(lcpDataReader["tc_CenaNetto5"]);
                            }

                            if (lcpDataReader["tc_CenaNetto6"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaNetto6 = Convert.ToDecimal(lcpDataReader["tc_CenaNetto6"]);
                            }

                            if (lcpDataReader["tc_CenaNetto7"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaNetto7 = Convert.ToDecimal(lcpDataReader["tc_CenaNetto7"]);
                            }

                            if (lcpDataReader["tc_CenaNetto8"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaNetto8 = Convert.ToDecimal(lcpDataReader["tc_CenaNetto8"]);
                            }

                            if (lcpDataReader["tc_CenaNetto9"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaNetto9 = Convert.ToDecimal(lcpDataReader["tc_CenaNetto9"]);
                            }

                            if (lcpDataReader["tc_CenaNetto10"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaNetto10 = Convert.ToDecimal(lcpDataReader["tc_CenaNetto10"]);
                            }

                            if (lcpDataReader["tc_CenaBrutto0"] != DBNull.Value)
                            {
                                // The gross levels use the same 0 to 10 numbering, so the JSON for
                                // each level combines fields that share a suffix.
                                lcpObjectItem.CenaBrutto0 = Convert.ToDecimal(lcpDataReader["tc_CenaBrutto0"]);
                            }

                            if (lcpDataReader["tc_CenaBrutto1"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaBrutto1 = Convert.ToDecimal(lcpDataReader["tc_CenaBrutto1"]);
                            }

                            if (lcpDataReader["tc_CenaBrutto2"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaBrutto2 = Convert.ToDecimal(lcpDataReader["tc_CenaBrutto2"]);
                            }

                            if (lcpDataReader["tc_CenaBrutto3"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaBrutto3 = Convert.ToDecimal(lcpDataReader["tc_CenaBrutto3"]);
                            }

                            if (lcpDataReader["tc_CenaBrutto4"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaBrutto4 = Convert.ToDecimal(lcpDataReader["tc_CenaBrutto4"]);
                            }

                            if (lcpDataReader["tc_CenaBrutto5"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaBrutto5 = Convert.ToDecimal(lcpDataReader["tc_CenaBrutto5"]);
                            }

                            if (lcpDataReader["tc_CenaBrutto6"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaBrutto6 = Convert.ToDecimal(lcpDataReader["tc_CenaBrutto6"]);
                            }

                            if (lcpDataReader["tc_CenaBrutto7"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaBrutto7 = Convert.ToDecimal(lcpDataReader["tc_CenaBrutto7"]);
                            }

                            if (lcpDataReader["tc_CenaBrutto8"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaBrutto8 = Convert.ToDecimal(lcpDataReader["tc_CenaBrutto8"]);
                            }

                            if (lcpDataReader["tc_CenaBrutto9"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaBrutto9 = Convert.ToDecimal(lcpDataReader["tc_CenaBrutto9"]);
                            }

                            if (lcpDataReader["tc_CenaBrutto10"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaBrutto10 = Convert.ToDecimal(lcpDataReader["tc_CenaBrutto10"]);
                            }

                            if (lcpDataReader["tc_IdWaluta0"] != DBNull.Value)
                            {
                                // The currency text for each level is taken as is. Unlike in
                                // ListPriceChanges, a "0" here has no effect on OperationType.
                                lcpObjectItem.IdWaluta0 = Convert.ToString(lcpDataReader["tc_IdWaluta0"]);
                            }

                            if (lcpDataReader["tc_IdWaluta1"] != DBNull.Value)
                            {
                                lcpObjectItem.IdWaluta1 = Convert.ToString(lcpDataReader["tc_IdWaluta1"]);
                            }

                            if (lcpDataReader["tc_IdWaluta2"] != DBNull.Value)
                            {
                                lcpObjectItem.IdWaluta2 = Convert.ToString(lcpDataReader["tc_IdWaluta2"]);
                            }

                            if (lcpDataReader["tc_IdWaluta3"] != DBNull.Value)
                            {
                                lcpObjectItem.IdWaluta3 = Convert.ToString(lcpDataReader["tc_IdWaluta3"]);
                            }

                            if (lcpDataReader["tc_IdWaluta4"] != DBNull.Value)
                            {
                                lcpObjectItem.IdWaluta4 = Convert.ToString(lcpDataReader["tc_IdWaluta4"]);
                            }

                            if (lcpDataReader["tc_IdWaluta5"] != DBNull.Value)
                            {
                                lcpObjectItem.IdWaluta5 = Convert.ToString(lcpDataReader["tc_IdWaluta5"]);
                            }

                            if (lcpDataReader["tc_IdWaluta6"] != DBNull.Value)
                            {
                                lcpObjectItem.IdWaluta6 = Convert.ToString(lcpDataReader["tc_IdWaluta6"]);
                            }

                            if (lcpDataReader["tc_IdWaluta7"] != DBNull.Value)
                            {
                                lcpObjectItem.IdWaluta7 = Convert.ToString(lcpDataReader["tc_IdWaluta7"]);
                            }

                            if (lcpDataReader["tc_IdWaluta8"] != DBNull.Value)
                            {
                                lcpObjectItem.IdWaluta8 = Convert.ToString(lcpDataReader["tc_IdWaluta8"]);
                            }

                            if (lcpDataReader["tc_IdWaluta9"] != DBNull.Value)
                            {
                                lcpObjectItem.IdWaluta9 = Convert.ToString(lcpDataReader["tc_IdWaluta9"]);
                            }

                            if (lcpDataReader["tc_IdWaluta10"] != DBNull.Value)
                            {
                                lcpObjectItem.IdWaluta10 = Convert.ToString(lcpDataReader["tc_IdWaluta10"]);
                            }

                            // Rows from the full list are always sent as edits, whatever the
                            // database holds.
                            lcpObjectItem.OperationType = 1;

                            // One entity per row, in the order the procedure returned the rows.
                            lcpPrices.Add(lcpObjectItem);
                        }
                        // Closing here frees the connection before the list is handed back. The
                        // enclosing using block then disposes the reader.
                        lcpDataReader.Close();
                    }

                    return lcpPrices;
                }
                catch
                {
                    // Exceptions from the query or from a column conversion propagate unchanged,
                    // and no partial list is returned.
                    throw;
                }
            }
        }

        /// <summary>
        /// Zwraca wszystkie poziomy cen dla towaru
        /// </summary>
        /// <param name="vrpConnection">Połączenie z bazą danych</param>
        /// <param name="vrpProductId">Identyfikator towaru</param>
        internal static ClE_Price ProductPrice(SqlConnection vrpConnection, Int32 vrpProductId)
        {
            // Reads all levels for one product into a single entity, without an operation type.
            var lcpSelectCommand = new SqlCommand("sp_mob_ProductPricesList") { CommandType = CommandType.StoredProcedure, Connection = vrpConnection };

            // The command is disposed when this block ends, after the reader has been closed and
            // the entity returned.
            using (lcpSelectCommand)
            {
                // The entity is created before the query, and this same instance is returned. The
                // caller always gets a non-null object, even when the product has no rows.
                var lcpObjectItem = new ClE_Price();

                var lcpProductIdParameter = new SqlParameter
                {
                    DbType = DbType.Int32,
                    ParameterName = "@productid",
                    Direction = ParameterDirection.Input,
                    Value = vrpProductId
                };

                // Only the product id is sent. Unlike the list readers, this method sends no
                // device id.
                lcpSelectCommand.Parameters.Add(lcpProductIdParameter);

                try
                {
                    using (var lcpDataReader = lcpSelectCommand.ExecuteReader())
                    {
                        // The same object is filled on every row, so later rows overwrite earlier
                        // ones. A null column in a later row keeps the earlier value. With no
                        // rows, an object holding only defaults is returned rather than null.
                        while (lcpDataReader.Read())
                        {
                            if (lcpDataReader["tc_IdTowar"] != DBNull.Value)
                            {
                                // Unlike the list readers, this loop never reads tc_Id or sets
                                // OperationType. The returned entity keeps the values a new
                                // ClE_Price holds for both. The result set needs 34 columns:
                                // tc_IdTowar plus eleven each of net, gross and currency.
                                lcpObjectItem.ProductId = Convert.ToInt32(lcpDataReader["tc_IdTowar"]);
                            }

                            if (lcpDataReader["tc_CenaNetto0"] != DBNull.Value)
                            {
                                // Worked example of the overwrite rule: if row 1 has level 0 net
                                // 10 and row 2 has 12, the entity ends with 12. If row 2's column
                                // is null, it keeps 10.
                                lcpObjectItem.CenaNetto0 = Convert.ToDecimal(lcpDataReader["tc_CenaNetto0"]);
                            }

                            if (lcpDataReader["tc_CenaNetto1"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaNetto1 = Convert.ToDecimal(lcpDataReader["tc_CenaNetto1"]);
                            }

                            if (lcpDataReader["tc_CenaNetto2"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaNetto2 = Convert.ToDecimal(lcpDataReader["tc_CenaNetto2"]);
                            }

                            if (lcpDataReader["tc_CenaNetto3"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaNetto3 = Convert.ToDecimal(lcpDataReader["tc_CenaNetto3"]);
                            }

                            if (lcpDataReader["tc_CenaNetto4"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaNetto4 = Convert.ToDecimal(lcpDataReader["tc_CenaNetto4"]);
                            }

                            if (lcpDataReader["tc_CenaNetto5"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaNetto5 = Convert.ToDecimal(lcpDataReader["tc_CenaNetto5"]);
                            }

                            if (lcpDataReader["tc_CenaNetto6"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaNetto6 = Convert.ToDecimal(lcpDataReader["tc_CenaNetto6"]);
                            }

                            if (lcpDataReader["tc_CenaNetto7"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaNetto7 = Convert.ToDecimal(lcpDataReader["tc_CenaNetto7"]);
                            }

                            if (lcpDataReader["tc_CenaNetto8"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaNetto8 = Convert.ToDecimal(lcpDataReader["tc_CenaNetto8"]);
                            }

                            if (lcpDataReader["tc_CenaNetto9"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaNetto9 = Convert.ToDecimal(lcpDataReader["tc_CenaNetto9"]);
                            }

                            if (lcpDataReader["tc_CenaNetto10"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaNetto10 = Convert.ToDecimal(lcpDataReader["tc_CenaNetto10"]);
                            }

                            if (lcpDataReader["tc_CenaBrutto0"] != DBNull.Value)
                            {
                                // Gross values follow the same last-non-null-wins rule across
                                // rows. Net and gross for one level can therefore come from
                                // different rows.
                                lcpObjectItem.CenaBrutto0 = Convert.ToDecimal(lcpDataReader["tc_CenaBrutto0"]);
                            }

                            if (lcpDataReader["tc_CenaBrutto1"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaBrutto1 = Convert.ToDecimal(lcpDataReader["tc_CenaBrutto1"]);
                            }

                            if (lcpDataReader["tc_CenaBrutto2"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaBrutto2 = Convert.ToDecimal(lcpDataReader["tc_CenaBrutto2"]);
                            }

                            if (lcpDataReader["tc_CenaBrutto3"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaBrutto3 = Convert.ToDecimal(lcpDataReader["tc_CenaBrutto3"]);
                            }

                            if (lcpDataReader["tc_CenaBrutto4"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaBrutto4 = Convert.ToDecimal(lcpDataReader["tc_CenaBrutto4"]);
                            }

                            if (lcpDataReader["tc_CenaBrutto5"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaBrutto5 = Convert.ToDecimal(lcpDataReader["tc_CenaBrutto5"]);
                            }

                            if (lcpDataReader["tc_CenaBrutto6"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaBrutto6 = Convert.ToDecimal(lcpDataReader["tc_CenaBrutto6"]);
                            }

                            if (lcpDataReader["tc_CenaBrutto7"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaBrutto7 = Convert.ToDecimal(lcpDataReader["tc_CenaBrutto7"]);
                            }

                            if (lcpDataReader["tc_CenaBrutto8"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaBrutto8 = Convert.ToDecimal(lcpDataReader["tc_CenaBrutto8"]);
                            }

                            if (lcpDataReader["tc_CenaBrutto9"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaBrutto9 = Convert.ToDecimal(lcpDataReader["tc_CenaBrutto9"]);
                            }

                            if (lcpDataReader["tc_CenaBrutto10"] != DBNull.Value)
                            {
                                lcpObjectItem.CenaBrutto10 = Convert.ToDecimal(lcpDataReader["tc_CenaBrutto10"]);
                            }

                            if (lcpDataReader["tc_IdWaluta0"] != DBNull.Value)
                            {
                                // Currency text merges across rows the same way. A later non-null
                                // value replaces an earlier one, and a null leaves the earlier one
                                // in place.
                                lcpObjectItem.IdWaluta0 = Convert.ToString(lcpDataReader["tc_IdWaluta0"]);
                            }

                            if (lcpDataReader["tc_IdWaluta1"] != DBNull.Value)
                            {
                                lcpObjectItem.IdWaluta1 = Convert.ToString(lcpDataReader["tc_IdWaluta1"]);
                            }

                            if (lcpDataReader["tc_IdWaluta2"] != DBNull.Value)
                            {
                                lcpObjectItem.IdWaluta2 = Convert.ToString(lcpDataReader["tc_IdWaluta2"]);
                            }

                            if (lcpDataReader["tc_IdWaluta3"] != DBNull.Value)
                            {
                                lcpObjectItem.IdWaluta3 = Convert.ToString(lcpDataReader["tc_IdWaluta3"]);
                            }

                            if (lcpDataReader["tc_IdWaluta4"] != DBNull.Value)
                            {
                                lcpObjectItem.IdWaluta4 = Convert.ToString(lcpDataReader["tc_IdWaluta4"]);
                            }

                            if (lcpDataReader["tc_IdWaluta5"] != DBNull.Value)
                            {
                                lcpObjectItem.IdWaluta5 = Convert.ToString(lcpDataReader["tc_IdWaluta5"]);
                            }

                            if (lcpDataReader["tc_IdWaluta6"] != DBNull.Value)
                            {
                                lcpObjectItem.IdWaluta6 = Convert.ToString(lcpDataReader["tc_IdWaluta6"]);
                            }

                            if (lcpDataReader["tc_IdWaluta7"] != DBNull.Value)
                            {
                                lcpObjectItem.IdWaluta7 = Convert.ToString(lcpDataReader["tc_IdWaluta7"]);
                            }

                            if (lcpDataReader["tc_IdWaluta8"] != DBNull.Value)
                            {
                                lcpObjectItem.IdWaluta8 = Convert.ToString(lcpDataReader["tc_IdWaluta8"]);
                            }

                            if (lcpDataReader["tc_IdWaluta9"] != DBNull.Value)
                            {
                                lcpObjectItem.IdWaluta9 = Convert.ToString(lcpDataReader["tc_IdWaluta9"]);
                            }

                            if (lcpDataReader["tc_IdWaluta10"] != DBNull.Value)
                            {
                                lcpObjectItem.IdWaluta10 = Convert.ToString(lcpDataReader["tc_IdWaluta10"]);
                            }
                        }
                        // The reader is closed before the filled entity is returned, which frees
                        // the connection.
                        lcpDataReader.Close();
                    }

                    // The entity comes back with no operation type set. Whether it represents a
                    // deletion or an edit is not decided here.
                    return lcpObjectItem;
                }
                catch
                {
                    // Exceptions from the query or from a conversion propagate unchanged, so no
                    // half-filled entity is returned on failure.
                    throw;
                }
            }
        }

        /// <summary>
        /// Konwertuje cenę towaru do formatu JSON
        /// </summary>
        /// <param name="vrpObject">Obiekt encji cenowej towaru</param>
        internal static string ConvertToJSONProductPrices(ClE_Price vrpObject)
        {
            // Emits a fixed array of eleven objects, one per price level 0 to 10, all carrying the
            // same pp_id and pp_pr_id.
            try
            {
                // The array is built by string concatenation: an opening bracket, then each
                // encoded object followed by a comma.
                var lcpReturnString = "[";
                // The counter starts at 0 and is incremented after each block. It is therefore 10
                // when the last block is built, matching the suffix of the fields read there.
                int lcpPriceLevel = 0;

                // One table is reused for all eleven levels. The Clear calls are needed because
                // Hashtable.Add throws on a duplicate key.
                var lcpHashtable = new Hashtable();

                // pp_id takes tc_Id. An entity produced by ProductPrice never has tc_Id read from
                // the database, so it carries the value a new ClE_Price holds.
                lcpHashtable.Add("pp_id", vrpObject.tc_Id);
                // pp_tl_id runs from 0 to 10 and matches the suffix of the price, gross and
                // currency fields used in each block.
                lcpHashtable.Add("pp_tl_id", lcpPriceLevel);
                lcpHashtable.Add("pp_pr_id", vrpObject.ProductId);
                // Each block reads the fields whose suffix equals the counter's current value.
                // Moving a block without moving its increment would label that block's prices with
                // the wrong pp_tl_id.
                lcpHashtable.Add("pp_pricenet", vrpObject.CenaNetto0);
                lcpHashtable.Add("pp_pricegros", vrpObject.CenaBrutto0);
                lcpHashtable.Add("pp_xcusymbol", vrpObject.IdWaluta0);

                // The table is encoded into the string before Clear runs, so the text for this
                // level is already fixed. Clearing the table afterwards cannot change it.
                lcpReturnString += JSON.JSON.JsonEncode(lcpHashtable) + ",";

                // After Clear the table is empty again, so the next block's six Add calls do not
                // collide with the keys just used.
                lcpHashtable.Clear();
                lcpPriceLevel++;


                lcpHashtable.Add("pp_id", vrpObject.tc_Id);
                lcpHashtable.Add("pp_tl_id", lcpPriceLevel);
                lcpHashtable.Add("pp_pr_id", vrpObject.ProductId);
                // Level 1 block: the counter is now 1, and the net, gross and currency values come
                // from the fields with suffix 1.
                lcpHashtable.Add("pp_pricenet", vrpObject.CenaNetto1);
                lcpHashtable.Add("pp_pricegros", vrpObject.CenaBrutto1);
                lcpHashtable.Add("pp_xcusymbol", vrpObject.IdWaluta1);

                lcpReturnString += JSON.JSON.JsonEncode(lcpHashtable) + ",";

                lcpHashtable.Clear();
                lcpPriceLevel++;


                lcpHashtable.Add("pp_id", vrpObject.tc_Id);
                lcpHashtable.Add("pp_tl_id", lcpPriceLevel);
                lcpHashtable.Add("pp_pr_id", vrpObject.ProductId);
                // Level 2 block. The only key-value pairs that differ from the previous block are
                // pp_tl_id and the three price fields.
                lcpHashtable.Add("pp_pricenet", vrpObject.CenaNetto2);
                lcpHashtable.Add("pp_pricegros", vrpObject.CenaBrutto2);
                lcpHashtable.Add("pp_xcusymbol", vrpObject.IdWaluta2);

                lcpReturnString += JSON.JSON.JsonEncode(lcpHashtable) + ",";

                lcpHashtable.Clear();
                lcpPriceLevel++;


                lcpHashtable.Add("pp_id", vrpObject.tc_Id);
                lcpHashtable.Add("pp_tl_id", lcpPriceLevel);
                lcpHashtable.Add("pp_pr_id", vrpObject.ProductId);
                lcpHashtable.Add("pp_pricenet", vrpObject.CenaNetto3);
                lcpHashtable.Add("pp_pricegros", vrpObject.CenaBrutto3);
                lcpHashtable.Add("pp_xcusymbol", vrpObject.IdWaluta3);

                lcpReturnString += JSON.JSON.JsonEncode(lcpHashtable) + ",";

                lcpHashtable.Clear();
                lcpPriceLevel++;

                lcpHashtable.Add("pp_id", vrpObject.tc_Id);
                lcpHashtable.Add("pp_tl_id", lcpPriceLevel);
                lcpHashtable.Add("pp_pr_id", vrpObject.ProductId);
                lcpHashtable.Add("pp_pricenet", vrpObject.CenaNetto4);
                lcpHashtable.Add("pp_pricegros", vrpObject.CenaBrutto4);
                lcpHashtable.Add("pp_xcusymbol", vrpObject.IdWaluta4);

                lcpReturnString += JSON.JSON.JsonEncode(lcpHashtable) + ",";

                lcpHashtable.Clear();
                lcpPriceLevel++;


                lcpHashtable.Add("pp_id", vrpObject.tc_Id);
                lcpHashtable.Add("pp_tl_id", lcpPriceLevel);
                lcpHashtable.Add("pp_pr_id", vrpObject.ProductId);
                lcpHashtable.Add("pp_pricenet", vrpObject.CenaNetto5);
                lcpHashtable.Add("pp_pricegros", vrpObject.CenaBrutto5);
                lcpHashtable.Add("pp_xcusymbol", vrpObject.IdWaluta5);

                lcpReturnString += JSON.JSON.JsonEncode(lcpHashtable) + ",";

                lcpHashtable.Clear();
                lcpPriceLevel++;


                lcpHashtable.Add("pp_id", vrpObject.tc_Id);
                lcpHashtable.Add("pp_tl_id", lcpPriceLevel);
                lcpHashtable.Add("pp_pr_id", vrpObject.ProductId);
                // Level 6 block. pp_id and pp_pr_id are repeated unchanged in every block, so all
                // eleven objects point to the same entity and product.
                lcpHashtable.Add("pp_pricenet", vrpObject.CenaNetto6);
                lcpHashtable.Add("pp_pricegros", vrpObject.CenaBrutto6);
                lcpHashtable.Add("pp_xcusymbol", vrpObject.IdWaluta6);

                lcpReturnString += JSON.JSON.JsonEncode(lcpHashtable) + ",";

                lcpHashtable.Clear();
                lcpPriceLevel++;


                lcpHashtable.Add("pp_id", vrpObject.tc_Id);
                lcpHashtable.Add("pp_tl_id", lcpPriceLevel);
                lcpHashtable.Add("pp_pr_id", vrpObject.ProductId);
                lcpHashtable.Add("pp_pricenet", vrpObject.CenaNetto7);
                lcpHashtable.Add("pp_pricegros", vrpObject.CenaBrutto7);
                lcpHashtable.Add("pp_xcusymbol", vrpObject.IdWaluta7);

                lcpReturnString += JSON.JSON.JsonEncode(lcpHashtable) + ",";

                lcpHashtable.Clear();
                lcpPriceLevel++;


                lcpHashtable.Add("pp_id", vrpObject.tc_Id);
                lcpHashtable.Add("pp_tl_id", lcpPriceLevel);
                lcpHashtable.Add("pp_pr_id", vrpObject.ProductId);
                lcpHashtable.Add("pp_pricenet", vrpObject.CenaNetto8);
                lcpHashtable.Add("pp_pricegros", vrpObject.CenaBrutto8);
                lcpHashtable.Add("pp_xcusymbol", vrpObject.IdWaluta8);

                lcpReturnString += JSON.JSON.JsonEncode(lcpHashtable) + ",";

                lcpHashtable.Clear();
                lcpPriceLevel++;


                lcpHashtable.Add("pp_id", vrpObject.tc_Id);
                lcpHashtable.Add("pp_tl_id", lcpPriceLevel);
                lcpHashtable.Add("pp_pr_id", vrpObject.ProductId);
                lcpHashtable.Add("pp_pricenet", vrpObject.CenaNetto9);
                lcpHashtable.Add("pp_pricegros", vrpObject.CenaBrutto9);
                lcpHashtable.Add("pp_xcusymbol", vrpObject.IdWaluta9);

                lcpReturnString += JSON.JSON.JsonEncode(lcpHashtable) + ",";

                lcpHashtable.Clear();
                lcpPriceLevel++;


                lcpHashtable.Add("pp_id", vrpObject.tc_Id);
                lcpHashtable.Add("pp_tl_id", lcpPriceLevel);
                lcpHashtable.Add("pp_pr_id", vrpObject.ProductId);
                // Level 10 block, the last one. It is the only block not followed by Clear or an
                // increment, because no later level reuses the table.
                lcpHashtable.Add("pp_pricenet", vrpObject.CenaNetto10);
                lcpHashtable.Add("pp_pricegros", vrpObject.CenaBrutto10);
                lcpHashtable.Add("pp_xcusymbol", vrpObject.IdWaluta10);

                // The eleventh object is also followed by a comma, which the Substring below
                // removes. The final text holds eleven objects separated by ten commas.
                lcpReturnString += JSON.JSON.JsonEncode(lcpHashtable) + ",";



                // Removes the comma left after the last of the eleven entries. The following check
                // for a lone "]" only matters if no entry was appended, because "[" minus its last
                // character is empty.
                lcpReturnString = lcpReturnString.Substring(0, lcpReturnString.Length - 1);
                // The closing bracket is appended only after the trailing comma has been removed.
                lcpReturnString += "]";

                if(lcpReturnString == "]")
                {
                    lcpReturnString = "[]";
                }

                // Each object has six keys and no syncType. This differs from the objects
                // ConvertToJSON produces, which carry syncType and pick between id and pp_id.
                return lcpReturnString;
            }
            catch
            {
                // A null vrpObject throws NullReferenceException at its first field access, and
                // that exception is rethrown here unchanged.
                throw;
            }
        }

        /// <summary>
        /// Konwertuje obiekt do formatu JSON
        /// </summary>
        /// <param name="vrpObjectsList">Lista obiektów cenowych towarów</param>
        internal static string ConvertToJSON(List<ClE_Price> vrpObjectsList)
        {
            // Each price expands to eleven JSON objects, one per level 0 to 10. For example, 3
            // prices produce 33 objects.
            ArrayList lcpObjectsList = new ArrayList();

            // A null list throws NullReferenceException when the foreach starts. An empty list
            // skips the loop, and the encoder receives an empty ArrayList.
            foreach (var lcpPrice in vrpObjectsList)
            {
                // A new table is created for every level because all tables stay in lcpObjectsList
                // until the single JsonEncode at the end. Reusing one table with Clear, as
                // ConvertToJSONProductPrices does, would leave every list entry pointing at the
                // same emptied table.
                var lcpHashtable = new Hashtable();
                // The level counter restarts at 0 for every price, so pp_tl_id always ranges from
                // 0 to 10 within one product.
                int lcpPriceLevel = 0;
                

                // Each object gets seven keys: five price keys here, then syncType and either id
                // or pp_id from the branch below.
                lcpHashtable.Add("pp_tl_id", lcpPriceLevel);
                lcpHashtable.Add("pp_pr_id", lcpPrice.ProductId);
                lcpHashtable.Add("pp_pricenet", lcpPrice.CenaNetto0);
                lcpHashtable.Add("pp_pricegros", lcpPrice.CenaBrutto0);
                lcpHashtable.Add("pp_xcusymbol", lcpPrice.IdWaluta0);

                // A deletion (syncType 0) carries the id under the key "id", while an edit
                // (syncType 1) carries it under "pp_id". The device sees a different key name
                // depending on the operation.
                if (lcpPrice.OperationType == 0)
                {
                    // OperationType is a property of the whole price, so all eleven objects for
                    // one product share the same syncType and the same id key.
                    lcpHashtable.Add("syncType", 0);
                    lcpHashtable.Add("id", lcpPrice.tc_Id);
                }
                else
                {
                    // Any OperationType other than 0, including values above 1, takes this branch
                    // and is sent as syncType 1.
                    lcpHashtable.Add("syncType", 1);
                    lcpHashtable.Add("pp_id", lcpPrice.tc_Id);
                }

                // The table is added as a reference, and nothing modifies it after this point, so
                // its contents are final.
                lcpObjectsList.Add(lcpHashtable);

                // The counter advances only after the table is stored. The next table therefore
                // gets level 1 and the fields with suffix 1.
                lcpPriceLevel++;

                // Level 1 table. Its net, gross and currency are the three values ListPriceChanges
                // tests when it derives OperationType.
                var lcpHashtable1 = new Hashtable();

                lcpHashtable1.Add("pp_tl_id", lcpPriceLevel);
                lcpHashtable1.Add("pp_pr_id", lcpPrice.ProductId);
                lcpHashtable1.Add("pp_pricenet", lcpPrice.CenaNetto1);
                lcpHashtable1.Add("pp_pricegros", lcpPrice.CenaBrutto1);
                lcpHashtable1.Add("pp_xcusymbol", lcpPrice.IdWaluta1);

                if (lcpPrice.OperationType == 0)
                {
                    lcpHashtable1.Add("syncType", 0);
                    lcpHashtable1.Add("id", lcpPrice.tc_Id);
                }
                else
                {
                    lcpHashtable1.Add("syncType", 1);
                    lcpHashtable1.Add("pp_id", lcpPrice.tc_Id);
                }

                lcpObjectsList.Add(lcpHashtable1);

                lcpPriceLevel++;

                // Level 2 table, built the same way with fields of suffix 2. Every level after
                // this one follows the same pattern up to 10.
                var lcpHashtable2 = new Hashtable();

                lcpHashtable2.Add("pp_tl_id", lcpPriceLevel);
                lcpHashtable2.Add("pp_pr_id", lcpPrice.ProductId);
                lcpHashtable2.Add("pp_pricenet", lcpPrice.CenaNetto2);
                lcpHashtable2.Add("pp_pricegros", lcpPrice.CenaBrutto2);
                lcpHashtable2.Add("pp_xcusymbol", lcpPrice.IdWaluta2);
                if (lcpPrice.OperationType == 0)
                {
                    lcpHashtable2.Add("syncType", 0);
                    lcpHashtable2.Add("id", lcpPrice.tc_Id);
                }
                else
                {
                    lcpHashtable2.Add("syncType", 1);
                    lcpHashtable2.Add("pp_id", lcpPrice.tc_Id);
                }

                lcpObjectsList.Add(lcpHashtable2);

                lcpPriceLevel++;

                var lcpHashtable3 = new Hashtable();

                lcpHashtable3.Add("pp_tl_id", lcpPriceLevel);
                lcpHashtable3.Add("pp_pr_id", lcpPrice.ProductId);
                lcpHashtable3.Add("pp_pricenet", lcpPrice.CenaNetto3);
                lcpHashtable3.Add("pp_pricegros", lcpPrice.CenaBrutto3);
                lcpHashtable3.Add("pp_xcusymbol", lcpPrice.IdWaluta3);

                if (lcpPrice.OperationType == 0)
                {
                    lcpHashtable3.Add("syncType", 0);
                    lcpHashtable3.Add("id", lcpPrice.tc_Id);
                }
                else
                {
                    lcpHashtable3.Add("syncType", 1);
                    lcpHashtable3.Add("pp_id", lcpPrice.tc_Id);
                }

                lcpObjectsList.Add(lcpHashtable3);

                lcpPriceLevel++;

                var lcpHashtable4 = new Hashtable();

                lcpHashtable4.Add("pp_tl_id", lcpPriceLevel);
                lcpHashtable4.Add("pp_pr_id", lcpPrice.ProductId);
                lcpHashtable4.Add("pp_pricenet", lcpPrice.CenaNetto4);
                lcpHashtable4.Add("pp_pricegros", lcpPrice.CenaBrutto4);
                lcpHashtable4.Add("pp_xcusymbol", lcpPrice.IdWaluta4);

                if (lcpPrice.OperationType == 0)
                {
                    lcpHashtable4.Add("syncType", 0);
                    lcpHashtable4.Add("id", lcpPrice.tc_Id);
                }
                else
                {
                    lcpHashtable4.Add("syncType", 1);
                    lcpHashtable4.Add("pp_id", lcpPrice.tc_Id);
                }

                lcpObjectsList.Add(lcpHashtable4);

                lcpPriceLevel++;


                // Level 5 table. Like every other level, it repeats the product id and the sync
                // fields, because each JSON object must stand alone on the device.
                var lcpHashtable5 = new Hashtable();

                lcpHashtable5.Add("pp_tl_id", lcpPriceLevel);
                lcpHashtable5.Add("pp_pr_id", lcpPrice.ProductId);
                lcpHashtable5.Add("pp_pricenet", lcpPrice.CenaNetto5);
                lcpHashtable5.Add("pp_pricegros", lcpPrice.CenaBrutto5);
                lcpHashtable5.Add("pp_xcusymbol", lcpPrice.IdWaluta5);

                if (lcpPrice.OperationType == 0)
                {
                    lcpHashtable5.Add("syncType", 0);
                    lcpHashtable5.Add("id", lcpPrice.tc_Id);
                }
                else
                {
                    lcpHashtable5.Add("syncType", 1);
                    lcpHashtable5.Add("pp_id", lcpPrice.tc_Id);
                }

                lcpObjectsList.Add(lcpHashtable5);

                lcpPriceLevel++;

                var lcpHashtable6 = new Hashtable();

                lcpHashtable6.Add("pp_tl_id", lcpPriceLevel);
                lcpHashtable6.Add("pp_pr_id", lcpPrice.ProductId);
                lcpHashtable6.Add("pp_pricenet", lcpPrice.CenaNetto6);
                lcpHashtable6.Add("pp_pricegros", lcpPrice.CenaBrutto6);
                lcpHashtable6.Add("pp_xcusymbol", lcpPrice.IdWaluta6);

                if (lcpPrice.OperationType == 0)
                {
                    lcpHashtable6.Add("syncType", 0);
                    lcpHashtable6.Add("id", lcpPrice.tc_Id);
                }
                else
                {
                    lcpHashtable6.Add("syncType", 1);
                    lcpHashtable6.Add("pp_id", lcpPrice.tc_Id);
                }

                lcpObjectsList.Add(lcpHashtable6);

                lcpPriceLevel++;

                var lcpHashtable7 = new Hashtable();

                lcpHashtable7.Add("pp_tl_id", lcpPriceLevel);
                lcpHashtable7.Add("pp_pr_id", lcpPrice.ProductId);
                lcpHashtable7.Add("pp_pricenet", lcpPrice.CenaNetto7);
                lcpHashtable7.Add("pp_pricegros", lcpPrice.CenaBrutto7);
                lcpHashtable7.Add("pp_xcusymbol", lcpPrice.IdWaluta7);

                if (lcpPrice.OperationType == 0)
                {
                    lcpHashtable7.Add("syncType", 0);
                    lcpHashtable7.Add("id", lcpPrice.tc_Id);
                }
                else
                {
                    lcpHashtable7.Add("syncType", 1);
                    lcpHashtable7.Add("pp_id", lcpPrice.tc_Id);
                }

                lcpObjectsList.Add(lcpHashtable7);

                lcpPriceLevel++;

                var lcpHashtable8 = new Hashtable();

                lcpHashtable8.Add("pp_tl_id", lcpPriceLevel);
                lcpHashtable8.Add("pp_pr_id", lcpPrice.ProductId);
                lcpHashtable8.Add("pp_pricenet", lcpPrice.CenaNetto8);
                lcpHashtable8.Add("pp_pricegros", lcpPrice.CenaBrutto8);
                lcpHashtable8.Add("pp_xcusymbol", lcpPrice.IdWaluta8);

                if (lcpPrice.OperationType == 0)
                {
                    lcpHashtable8.Add("syncType", 0);
                    lcpHashtable8.Add("id", lcpPrice.tc_Id);
                }
                else
                {
                    lcpHashtable8.Add("syncType", 1);
                    lcpHashtable8.Add("pp_id", lcpPrice.tc_Id);
                }

                lcpObjectsList.Add(lcpHashtable8);

                lcpPriceLevel++;

                var lcpHashtable9 = new Hashtable();

                lcpHashtable9.Add("pp_tl_id", lcpPriceLevel);
                lcpHashtable9.Add("pp_pr_id", lcpPrice.ProductId);
                lcpHashtable9.Add("pp_pricenet", lcpPrice.CenaNetto9);
                lcpHashtable9.Add("pp_pricegros", lcpPrice.CenaBrutto9);
                lcpHashtable9.Add("pp_xcusymbol", lcpPrice.IdWaluta9);

                if (lcpPrice.OperationType == 0)
                {
                    lcpHashtable9.Add("syncType", 0);
                    lcpHashtable9.Add("id", lcpPrice.tc_Id);
                }
                else
                {
                    lcpHashtable9.Add("syncType", 1);
                    lcpHashtable9.Add("pp_id", lcpPrice.tc_Id);
                }

                lcpObjectsList.Add(lcpHashtable9);

                lcpPriceLevel++;

                // Level 10 table, the last one for this price. No increment follows it, because
                // the counter is declared again as 0 for the next price.
                var lcpHashtable10 = new Hashtable();

                lcpHashtable10.Add("pp_tl_id", lcpPriceLevel);
                lcpHashtable10.Add("pp_pr_id", lcpPrice.ProductId);
                lcpHashtable10.Add("pp_pricenet", lcpPrice.CenaNetto10);
                lcpHashtable10.Add("pp_pricegros", lcpPrice.CenaBrutto10);
                lcpHashtable10.Add("pp_xcusymbol", lcpPrice.IdWaluta10);

                if (lcpPrice.OperationType == 0)
                {
                    lcpHashtable10.Add("syncType", 0);
                    lcpHashtable10.Add("id", lcpPrice.tc_Id);
                }
                else
                {
                    lcpHashtable10.Add("syncType", 1);
                    lcpHashtable10.Add("pp_id", lcpPrice.tc_Id);
                }

                // After this Add the product has contributed exactly eleven entries. The list
                // length is always eleven times the number of prices.
                lcpObjectsList.Add(lcpHashtable10);
            }

            // The whole list is encoded once, ordered by price and then by level 0 to 10 within
            // each price. For example, entry index 13 is level 2 of the second price, since 13 =
            // 11 + 2.
            var lcpReturnString = JSON.JSON.JsonEncode(lcpObjectsList);

            return lcpReturnString;
        }

        /// <summary>
        /// Zwraca listę wszystkich cen towarów (onLine)
        /// </summary>
        /// <param name="vrpConnection">Połączenie z bazą danych</param>
        /// <param name="vrpDeviceId">Identyfikator urządzenia</param>
        /// <param name="vrpProductId">Identyfikator towaru</param>
        /// <param name="vrpCustomerId">Identyfikator kontrahenta</param>
        internal static List<ClE_Price> GetOnlinePrices(SqlConnection vrpConnection, string vrpDeviceId, Int32 vrpProductId, int? vrpCustomerId)
        {
            // Runs one query for the device's level list, then one price procedure per level for a
            // single product.
            var lcpPrices = new List<ClE_Price>();
            var lcpLevelsList = new string[] { };

            // The first command reads only the device's level list. It is disposed before the
            // price command is created, so the two commands never overlap on the connection.
            var lcpSqlCommand = new SqlCommand("sp_mob_OnLinePriceLevelsGet")
            {
                Connection = vrpConnection,
                CommandType = System.Data.CommandType.StoredProcedure
            };

            using (lcpSqlCommand)
            {
                // No Direction is set, so the parameter is Input. The level list depends only on
                // this device id, not on the product or the customer.
                var lcpDeviceIDParameter = new SqlParameter()
                {
                    ParameterName = "@deviceId",
                    SqlDbType = System.Data.SqlDbType.VarChar,
                    Value = vrpDeviceId
                };

                lcpSqlCommand.Parameters.Add(lcpDeviceIDParameter);

                // The procedure returns the device's price levels as one comma-separated string,
                // and empty entries are dropped. A null result converts to an empty string, which
                // gives no levels and an empty price list.
                lcpLevelsList = Convert.ToString(lcpSqlCommand.ExecuteScalar()).Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            }

            // The command is created without CommandText. The loop sets a procedure name before
            // every execution, and the same command object and parameters are reused for each
            // level.
            var lcpPriceCommand = new SqlCommand()
            {
                Connection = vrpConnection,
                CommandType = System.Data.CommandType.StoredProcedure
            };

            using (lcpPriceCommand)
            {
                // @TowId is set once here, because this method prices a single product across all
                // of the device's levels.
                var lcpTowIdParameter = new SqlParameter()
                {
                    ParameterName = "@TowId",
                    SqlDbType = SqlDbType.Int,
                    Value = vrpProductId
                };

                // The Money output maps to a decimal value. The initial 0 is only a placeholder,
                // and each execution overwrites it before it is read.
                var lcpCenaParameter = new SqlParameter()
                {
                    ParameterName = "@Cena",
                    SqlDbType = SqlDbType.Money,
                    Value = 0,
                    Direction = ParameterDirection.Output
                };

                // @KhId is built once, with its value settled by the branch below. It is attached
                // to the command only for the levels that take a customer.
                var lcpKhIdParameter = new SqlParameter()
                {
                    ParameterName = "@KhId",
                    SqlDbType = SqlDbType.Int,
                };
                // The nullable int is boxed as a plain int when it has a value.
                if (vrpCustomerId != null)
                {
                    lcpKhIdParameter.Value = vrpCustomerId;
                }
                else
                {
                    // With no customer given, @KhId is sent as SQL NULL.
                    lcpKhIdParameter.Value = System.DBNull.Value;
                }

                lcpPriceCommand.Parameters.Add(lcpTowIdParameter);
                // The @Cena output parameter is shared across calls, and each execution overwrites
                // its value before it is read.
                lcpPriceCommand.Parameters.Add(lcpCenaParameter);

                // Worked trace: a level string "1,11,,3" splits into 1, 11 and 3.
                // spSub_CenyPoziom_1 runs without @KhId, spSub_CenyPoziom_11 runs with it, and
                // spSub_CenyPoziom_3 runs after it is removed. The result is three entities in
                // that order.
                foreach (var lcpDbPriceLevel in lcpLevelsList)
                {
                    // Each entity gets only CenaNetto1 and NazwaCeny1. ProductId and all other
                    // levels keep the values of a new ClE_Price.
                    var lcpPrice = new ClE_Price();

                    // The procedure name is built from the level token. Each token must also parse
                    // as Int16 in the checks below, or Convert throws.
                    lcpPriceCommand.CommandText = "spSub_CenyPoziom_" + lcpDbPriceLevel;

                    // Only levels 11, 13, 15 and 16 take the customer parameter @KhId. The command
                    // is reused across levels, so the parameter is added or removed on each pass
                    // to match the target procedure.
                    if (Convert.ToInt16(lcpDbPriceLevel) == 11 || Convert.ToInt16(lcpDbPriceLevel) == 13 ||
                        Convert.ToInt16(lcpDbPriceLevel) == 15 || Convert.ToInt16(lcpDbPriceLevel) == 16)
                    {
                        // The Contains check prevents adding the same parameter twice when
                        // consecutive levels both need it.
                        if (!lcpPriceCommand.Parameters.Contains(lcpKhIdParameter))
                        {
                            // After this Add the command has three parameters: @TowId, @Cena and
                            // @KhId.
                            lcpPriceCommand.Parameters.Add(lcpKhIdParameter);
                        }
                    }
                    else
                    {
                        if (lcpPriceCommand.Parameters.Contains(lcpKhIdParameter))
                        {
                            // Removing the parameter returns the command to @TowId and @Cena only,
                            // for procedures that take no customer.
                            lcpPriceCommand.Parameters.Remove(lcpKhIdParameter);
                        }
                    }

                    // The return value of ExecuteScalar is ignored. The price comes from the @Cena
                    // output parameter, which ADO.NET fills once the call completes.
                    lcpPriceCommand.ExecuteScalar();

                    // A NULL price from the procedure is reported as 0.
                    if (lcpCenaParameter.Value != System.DBNull.Value)
                    {
                        // Whatever the level, the price goes into the level 1 slot, and its name
                        // goes into NazwaCeny1.
                        lcpPrice.CenaNetto1 = Convert.ToDecimal(lcpCenaParameter.Value);
                    }
                    else
                    {
                        lcpPrice.CenaNetto1 = 0;
                    }

                    // The level number, not its position in the list, chooses the name. A level
                    // listed twice gives two entries with the same name and possibly the same
                    // price.
                    lcpPrice.NazwaCeny1 = PriceLevelNames.GetName(Convert.ToInt16(lcpDbPriceLevel));

                    // Entities are added in the order of the level string, one per non-empty
                    // token.
                    lcpPrices.Add(lcpPrice);
                }
            }

            // The list length equals the number of non-empty level tokens. A device with no levels
            // gets an empty list.
            return lcpPrices;
        }

        /// <summary>
        /// Zwraca cenę z DB (do Online)
        /// </summary>
        /// <param name="vrpConnection">Połączenie</param>
        /// <param name="vrpDeviceId">ID urządzenia</param>
        /// <param name="vrpProducts">Lista towarów</param>
        /// <param name="vrpCustomerId">Klient</param>
        internal static string OnLinePricesList(SqlConnection vrpConnection, string vrpDeviceId, ArrayList vrpProducts, int? vrpCustomerId)
        {
            // Returns JSON mapping each product id to its array of per-level online prices.
            var lcpDocumentsList = new Hashtable();

            // The level list is read once here and reused for every product, so all products are
            // priced against the same levels.
            var lcpSqlCommand = new SqlCommand("sp_mob_OnLinePriceLevelsGet")
            {
                Connection = vrpConnection,
                CommandType = System.Data.CommandType.StoredProcedure
            };

            // Assigned inside the using block and read after it. The split result stays valid
            // after the command is disposed.
            string[] lcpLevelsList;
            using (lcpSqlCommand)
            {
                var lcpDeviceIDParameter = new SqlParameter()
                {
                    ParameterName = "@deviceId",
                    SqlDbType = System.Data.SqlDbType.VarChar,
                    Value = vrpDeviceId
                };

                lcpSqlCommand.Parameters.Add(lcpDeviceIDParameter);

                // Same parsing as in GetOnlinePrices: a null or empty result gives no levels. Each
                // product then maps to an empty array, and no price procedure runs.
                lcpLevelsList = Convert.ToString(lcpSqlCommand.ExecuteScalar()).Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            }

            var lcpPriceCommand = new SqlCommand()
            {
                Connection = vrpConnection,
                CommandType = System.Data.CommandType.StoredProcedure
            };

            using (lcpPriceCommand)
            {
                // The list is replaced by a new ArrayList for each product. The result table keeps
                // references to these lists, so reusing one list would merge every product's
                // levels together.
                ArrayList lcpPriceLevelsList = null;

                // No value is set yet. Each pass of the product loop assigns it before any price
                // procedure runs.
                var lcpTowIdParameter = new SqlParameter()
                {
                    ParameterName = "@TowId",
                    SqlDbType = SqlDbType.Int
                };

                var lcpCenaParameter = new SqlParameter()
                {
                    ParameterName = "@Cena",
                    SqlDbType = SqlDbType.Money,
                    Value = 0,
                    Direction = ParameterDirection.Output
                };

                // Built once and shared across all products and levels. Its presence on the
                // command is adjusted level by level in the loop.
                var lcpKhIdParameter = new SqlParameter()
                {
                    ParameterName = "@KhId",
                    SqlDbType = SqlDbType.Int,
                };
                // A missing customer goes out as DBNull, whichever product or level uses the
                // parameter.
                if (vrpCustomerId != null)
                {
                    lcpKhIdParameter.Value = vrpCustomerId;
                }
                else
                {
                    lcpKhIdParameter.Value = System.DBNull.Value;
                }

                // @KhId is not added here. Whether it is present carries over from the previous
                // level, even across products, and the checks at each level correct it before
                // execution.
                lcpPriceCommand.Parameters.Add(lcpTowIdParameter);
                lcpPriceCommand.Parameters.Add(lcpCenaParameter);

                // Each element is sent as the @TowId value and also used as the key of the result
                // table.
                for (int i = 0; i < vrpProducts.Count; i++)
                {
                    // Every product is queried against every device level. For example, 4 products
                    // and 3 levels make 12 procedure calls.
                    lcpTowIdParameter.Value = vrpProducts[i];
                    // A fresh list for this product collects one JSON-ready table per level.
                    lcpPriceLevelsList = new ArrayList();
                    foreach (var lcpDbPriceLevel in lcpLevelsList)
                    {
                        // The entity only holds the net price and name briefly before they are
                        // copied into the table below. It is not kept or returned.
                        var lcpPrice = new ClE_Price();

                        // The procedure name is built from the level token exactly as in
                        // GetOnlinePrices, so the same token rules apply.
                        lcpPriceCommand.CommandText = "spSub_CenyPoziom_" + lcpDbPriceLevel;

                        if (Convert.ToInt16(lcpDbPriceLevel) == 11 || Convert.ToInt16(lcpDbPriceLevel) == 13 ||
                            Convert.ToInt16(lcpDbPriceLevel) == 15 || Convert.ToInt16(lcpDbPriceLevel) == 16)
                        {
                            if (!lcpPriceCommand.Parameters.Contains(lcpKhIdParameter))
                            {
                                lcpPriceCommand.Parameters.Add(lcpKhIdParameter);
                            }
                        }
                        else
                        {
                            if (lcpPriceCommand.Parameters.Contains(lcpKhIdParameter))
                            {
                                lcpPriceCommand.Parameters.Remove(lcpKhIdParameter);
                            }
                        }

                        // As in GetOnlinePrices, the scalar result is discarded and the price is
                        // read from @Cena after the call.
                        lcpPriceCommand.ExecuteScalar();

                        if (lcpCenaParameter.Value != System.DBNull.Value)
                        {
                            lcpPrice.CenaNetto1 = Convert.ToDecimal(lcpCenaParameter.Value);
                        }
                        else
                        {
                            lcpPrice.CenaNetto1 = 0;
                        }

                        lcpPrice.NazwaCeny1 = PriceLevelNames.GetName(Convert.ToInt16(lcpDbPriceLevel));

                        // Each level object has five keys: pp_pricenet, pp_pricegros,
                        // pp_xcusymbol, pp_name and pp_number. pp_number is the one that
                        // ConvertOnLineToJSON does not produce.
                        var lcpHashTable = new Hashtable();

                        lcpHashTable.Add("pp_pricenet", lcpPrice.CenaNetto1);
                        // The gross price is always sent as 0 and the currency is always "PLN",
                        // matching ConvertOnLineToJSON.
                        lcpHashTable.Add("pp_pricegros", 0);
                        lcpHashTable.Add("pp_xcusymbol", "PLN");
                        lcpHashTable.Add("pp_name", lcpPrice.NazwaCeny1);
                        // pp_number carries the database level number, so the device can tell
                        // levels apart when names repeat.
                        lcpHashTable.Add("pp_number", Convert.ToInt16(lcpDbPriceLevel));

                        // The level tables follow the order of the device's level string, so every
                        // product's array lists the levels in the same order.
                        lcpPriceLevelsList.Add(lcpHashTable);
                    }
                    // The results are keyed by product id. For a duplicated id only the first
                    // result is kept, although the later ones are still queried.
                    if (!lcpDocumentsList.ContainsKey(vrpProducts[i]))
                    {
                        // The key is the product element as given, and the value is that product's
                        // array of level objects.
                        lcpDocumentsList.Add(vrpProducts[i], lcpPriceLevelsList);
                    }
                }
            }

            // The result is a Hashtable keyed by product id. Hashtable enumeration order need not
            // match the order of vrpProducts, so the JSON may list products in a different order
            // from the input.
            return JSON.JSON.JsonEncode(lcpDocumentsList);
        }

        /// <summary>
        /// Konwersja listy obiektów cen towarów do formatu JSON (onLine)
        /// </summary>
        /// <param name="vrpPrices">Ceny pobrane z bazy danych</param>
        internal static string ConvertOnLineToJSON(List<ClE_Price> vrpPrices)
        {
            // Produces one object per price in input order. An empty list gives an empty JSON
            // array.
            var lcpObjectsList = new ArrayList();

            // A null list throws NullReferenceException when the loop starts. An empty list
            // encodes an empty ArrayList.
            foreach (var lcpPrice in vrpPrices)
            {
                // Each object has four keys. No level number or product id is included, so entries
                // are told apart only by pp_name and their position.
                var lcpHashtable = new Hashtable();

                // CenaNetto1 holds the online price of whichever level the entity stood for, as
                // GetOnlinePrices fills it, not necessarily level 1.
                lcpHashtable.Add("pp_pricenet", lcpPrice.CenaNetto1);
                // The gross price is always 0 and the currency always "PLN"; only the net price
                // and the level name come from the data.
                lcpHashtable.Add("pp_pricegros", 0);
                lcpHashtable.Add("pp_xcusymbol", "PLN");
                lcpHashtable.Add("pp_name", lcpPrice.NazwaCeny1);

                lcpObjectsList.Add(lcpHashtable);
            }

            // The objects keep the order of vrpPrices, so for a list from GetOnlinePrices they
            // follow the device's level string.
            var lcpReturnString = JSON.JSON.JsonEncode(lcpObjectsList);

            return lcpReturnString;
        }
    }
}
