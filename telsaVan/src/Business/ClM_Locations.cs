/*
 * Reads user location points, a user picker list and document details from SQL Server.
 * GetLocations runs a stored procedure filtered by a time range, a user string and a
 * documents-only flag, and turns each row into a ClE_Location. GetUsers puts two fixed entries
 * ahead of the rows of tb_mob_user. GetDocument returns the rows of one document with their
 * numbers already formatted as display strings. Each method opens its own connection from
 * GetConnectionString and closes it in a finally block, so no state is shared and the methods can
 * be called in any order. Any SQL or conversion error is rethrown to the caller.
 */
using telsaVan.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace telsaVan.Business
{
    /// <summary>
    /// GetConnectionString is called without qualification from static methods, so it comes from
    /// the Cl_Common base hierarchy; every query in this class uses that connection string.
    /// </summary>
    class ClM_Locations : telsaVan.Utilities.Cl_Common
    {
        /// <summary>
        /// Returns one ClE_Location per row of sp_mob_ConfLocationsList, or an empty list, never
        /// null, when the procedure returns no rows. The date bounds are 64-bit integers, the same
        /// type ul_timestamp is read back as, not DateTime values. vrpUsers goes to the procedure
        /// as one string, so any splitting of a user list happens there.
        /// </summary>
        internal static List<ClE_Location> GetLocations(long vrpDateFrom, long vrpDateTo, string vrpUsers, short vrpDocumentsOnly)
        {
            List<ClE_Location> vlpLocations = new List<ClE_Location>();

            using (SqlConnection vlpSql = new SqlConnection(GetConnectionString()))
            {
                try
                {
                    // Opening the connection first means an unreachable server throws before any
                    // command is built, and the exception leaves through the rethrow below.
                    vlpSql.Open();
                    
                    using (SqlCommand vlpCmd = new SqlCommand("sp_mob_ConfLocationsList"))
                    {
                        vlpCmd.Connection = vlpSql;
                        // StoredProcedure makes the command text a procedure name, so the four
                        // parameters below bind to the procedure's arguments by name.
                        vlpCmd.CommandType = CommandType.StoredProcedure;

                        SqlParameter vlpDateFrom = new SqlParameter("@dateFrom", SqlDbType.BigInt)
                        {
                            Direction = ParameterDirection.Input,
                            Value = vrpDateFrom
                        };

                        SqlParameter vlpDateTo = new SqlParameter("@dateTo", SqlDbType.BigInt)
                        {
                            Direction = ParameterDirection.Input,
                            Value = vrpDateTo
                        };

                        // No size is set, so the provider takes the length from the string. A null
                        // vrpUsers leaves Value null, which ADO.NET treats as the parameter not
                        // being sent, not as SQL NULL.
                        SqlParameter vlpUsers = new SqlParameter("@users", SqlDbType.VarChar)
                        {
                            Direction = ParameterDirection.Input,
                            Value = vrpUsers
                        };

                        SqlParameter vlpDocumentsOnly = new SqlParameter("@documentsOnly", SqlDbType.Bit)
                        {
                            Direction = ParameterDirection.Input,
                            Value = vrpDocumentsOnly
                        };

                        // Stored-procedure parameters are matched by name, so the order of these
                        // Add calls does not matter.
                        vlpCmd.Parameters.Add(vlpDateFrom);
                        vlpCmd.Parameters.Add(vlpDateTo);
                        vlpCmd.Parameters.Add(vlpUsers);
                        vlpCmd.Parameters.Add(vlpDocumentsOnly);

                        using (SqlDataReader vlpDr = vlpCmd.ExecuteReader())
                        {
                            while (vlpDr.Read())
                            {
                                // Each column is tested for DBNull before conversion, so a NULL
                                // leaves that property at its default instead of throwing; for
                                // example, a row with NULL dok_Id and dok_NrPelny keeps DocumentId
                                // and DocumentNumber unset. All eight columns must still exist in
                                // the result set, because the reader's string indexer throws
                                // IndexOutOfRangeException for an unknown name.
                                ClE_Location vlpLocation = new ClE_Location();

                                if (vlpDr["ul_us_id"] != DBNull.Value)
                                {
                                    vlpLocation.UserId = Convert.ToInt32(vlpDr["ul_us_id"]);
                                }

                                if (vlpDr["ul_longtitude"] != DBNull.Value)
                                {
                                    vlpLocation.Longtitude = Convert.ToDecimal(vlpDr["ul_longtitude"]);
                                }

                                if (vlpDr["ul_latitude"] != DBNull.Value)
                                {
                                    vlpLocation.Latitude = Convert.ToDecimal(vlpDr["ul_latitude"]);
                                }

                                if (vlpDr["ul_timestamp"] != DBNull.Value)
                                {
                                    vlpLocation.Timestamp = Convert.ToInt64(vlpDr["ul_timestamp"]);
                                }

                                if (vlpDr["us_name"] != DBNull.Value)
                                {
                                    vlpLocation.Name = Convert.ToString(vlpDr["us_name"]);
                                }

                                if (vlpDr["dok_NrPelny"] != DBNull.Value)
                                {
                                    vlpLocation.DocumentNumber = Convert.ToString(vlpDr["dok_NrPelny"]);
                                }

                                if (vlpDr["dok_Id"] != DBNull.Value)
                                {
                                    vlpLocation.DocumentId = Convert.ToInt32(vlpDr["dok_Id"]);
                                }

                                if (vlpDr["us_color"] != DBNull.Value)
                                {
                                    vlpLocation.Color = Convert.ToString(vlpDr["us_color"]);
                                }

                                // Rows are added in reader order, so the list keeps whatever
                                // ordering the procedure applies.
                                vlpLocations.Add(vlpLocation);
                            }
                        }
                    }

                    // Returning from inside try still runs the finally block, so the connection is
                    // closed after the list is complete and before the caller receives it.
                    return vlpLocations;
                }
                catch
                {
                    throw;
                }
                finally
                {
                    vlpSql.Close();
                    vlpSql.Dispose();
                }
            }
        }

        /// <summary>
        /// Builds a picker list whose first two entries are fixed: ObjectId -99, then -98. One
        /// entry follows for each row of tb_mob_user, in whatever order SQL Server returns them,
        /// because the query has no ORDER BY. With an empty table, the result still holds the two
        /// fixed entries, so it is never empty.
        /// </summary>
        internal static List<ClE_DictionaryObject> GetUsers()
        {
            List<ClE_DictionaryObject> vlpUsers = new List<ClE_DictionaryObject>();

            using (SqlConnection vlpSql = new SqlConnection(GetConnectionString()))
            {
                // The aliases Id and Name are the column names the reader code below looks up;
                // renaming them here means changing those lookups as well.
                SqlCommand vlpCmd = new SqlCommand("SELECT us_Id[Id], us_Name[Name] FROM tb_mob_user");
                vlpCmd.Connection = vlpSql;
                vlpCmd.CommandType = CommandType.Text;

                // Wrapping the command in a using disposes it when the block ends, including when
                // the query throws.
                using (SqlCommand vlpCommand = vlpCmd)
                {
                    ClE_DictionaryObject vlpNone = new ClE_DictionaryObject();
                    vlpNone.ObjectId = -99;
                    vlpNone.PrimaryName = "<żaden>";
                    vlpNone.IsUsed = false;
                    // Each fixed entry's Curr refers back to the list that holds it, and both
                    // start with IsUsed false. The user entries built from rows set neither
                    // property.
                    vlpNone.Curr = vlpUsers;
                    vlpUsers.Add(vlpNone);
                    
                    ClE_DictionaryObject vlpAll = new ClE_DictionaryObject();
                    vlpAll.ObjectId = -98;
                    vlpAll.PrimaryName = "<wszystkie>";
                    vlpAll.IsUsed = false;
                    vlpAll.Curr = vlpUsers;
                    vlpUsers.Add(vlpAll);

                    try
                    {
                        // The fixed entries are added before the connection opens. If Open or the
                        // query fails, the exception propagates and the partly built list is never
                        // returned.
                        vlpSql.Open();

                        using (SqlDataReader vlpDr = vlpCommand.ExecuteReader())
                        {
                            while (vlpDr.Read())
                            {
                                ClE_DictionaryObject vlpUser = new ClE_DictionaryObject();

                                // A NULL Id or Name leaves that property at its default, but the
                                // entry is still added to the list.
                                if (vlpDr["Id"] != DBNull.Value)
                                {
                                    vlpUser.ObjectId = Convert.ToInt32(vlpDr["Id"]);
                                }

                                if (vlpDr["Name"] != DBNull.Value)
                                {
                                    vlpUser.PrimaryName = Convert.ToString(vlpDr["Name"]);
                                }

                                vlpUsers.Add(vlpUser);
                            }
                        }

                        // The finally block below still closes the connection after this return.
                        return vlpUsers;
                    }
                    catch
                    {
                        throw;
                    }
                    finally
                    {
                        vlpSql.Close();
                        vlpSql.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Returns one ClE_Document per row of sp_mob_ConfDocumentInfoGet for the given id. Each
        /// entry carries that row's document columns (number, date, worker, customer) alongside its
        /// product columns. A call that returns no rows gives an empty list.
        /// </summary>
        internal static List<ClE_Document> GetDocument(int vrpDocumentId)
        {
            List<ClE_Document> vlpDocuments = new List<ClE_Document>();

            using (SqlConnection vlpSql = new SqlConnection(GetConnectionString()))
            {
                SqlCommand vlpCmd = new SqlCommand("sp_mob_ConfDocumentInfoGet");
                vlpCmd.Connection = vlpSql;
                vlpCmd.CommandType = CommandType.StoredProcedure;

                using (SqlCommand vlpCommand = vlpCmd)
                {
                    // Direction defaults to Input in any case; the id is sent as a plain Int.
                    SqlParameter vlpDocumentId = new SqlParameter("@doc_id", SqlDbType.Int)
                    {
                        Value = vrpDocumentId,
                        Direction = ParameterDirection.Input
                    };

                    vlpCommand.Parameters.Add(vlpDocumentId);

                    try
                    {
                        vlpSql.Open();

                        using (SqlDataReader vlpDr = vlpCommand.ExecuteReader())
                        {
                            while (vlpDr.Read())
                            {
                                ClE_Document vlpDocument = new ClE_Document();

                                if (vlpDr["dok_NrPelny"] != DBNull.Value)
                                {
                                    // NumberSys and NumberMob are filled from two different number
                                    // columns, dok_NrPelny and dok_NrPelnyOryg, so the entry
                                    // carries both forms of the document number.
                                    vlpDocument.NumberSys = Convert.ToString(vlpDr["dok_NrPelny"]);
                                }

                                if (vlpDr["dok_NrPelnyOryg"] != DBNull.Value)
                                {
                                    vlpDocument.NumberMob = Convert.ToString(vlpDr["dok_NrPelnyOryg"]);
                                }

                                if (vlpDr["tw_Nazwa"] != DBNull.Value)
                                {
                                    vlpDocument.ProductName = Convert.ToString(vlpDr["tw_Nazwa"]);
                                }

                                if (vlpDr["ob_Ilosc"] != DBNull.Value)
                                {
                                    // Numeric columns become strings with the format "0.##": at
                                    // most two decimals, rounded, with trailing zeros dropped. For
                                    // example, 12.500 gives "12.5", 3.456 gives "3.46" and 4.000
                                    // gives "4". The decimal separator follows the current
                                    // culture.
                                    vlpDocument.Amount = Convert.ToDecimal(vlpDr["ob_Ilosc"]).ToString("0.##");
                                }

                                if (vlpDr["ob_Jm"] != DBNull.Value)
                                {
                                    vlpDocument.Unit = Convert.ToString(vlpDr["ob_Jm"]);
                                }

                                if (vlpDr["ob_Rabat"] != DBNull.Value)
                                {
                                    vlpDocument.Discount = Convert.ToDecimal(vlpDr["ob_Rabat"]).ToString("0.##");
                                }

                                if (vlpDr["ob_WartNetto"] != DBNull.Value)
                                {
                                    vlpDocument.NettoVal = Convert.ToDecimal(vlpDr["ob_WartNetto"]).ToString("0.##");
                                }

                                if (vlpDr["ob_WartBrutto"] != DBNull.Value)
                                {
                                    vlpDocument.GrossVal = Convert.ToDecimal(vlpDr["ob_WartBrutto"]).ToString("0.##");
                                }

                                if (vlpDr["dok_DataWyst"] != DBNull.Value)
                                {
                                    // ToShortDateString drops the time and uses the current
                                    // culture's short date pattern, so the same date reads
                                    // differently under different regional settings.
                                    vlpDocument.Date = Convert.ToDateTime(vlpDr["dok_DataWyst"]).ToShortDateString();
                                }

                                if (vlpDr["us_name"] != DBNull.Value)
                                {
                                    vlpDocument.Worker = Convert.ToString(vlpDr["us_name"]);
                                }

                                if (vlpDr["adrh_Nazwa"] != DBNull.Value)
                                {
                                    vlpDocument.Customer = Convert.ToString(vlpDr["adrh_Nazwa"]);
                                }

                                vlpDocuments.Add(vlpDocument);
                            }
                        }

                        // The list is complete here; the finally block closes the connection after
                        // the return value has been computed.
                        return vlpDocuments;
                    }
                    catch
                    {
                        throw;
                    }
                    finally
                    {
                        vlpSql.Close();
                        vlpSql.Dispose();
                    }
                }
            }
        }
    }
}
