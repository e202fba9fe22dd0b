/*
 * Reads licence data for devices, users and the company from the database. Each method opens its
 * own connection from the inherited GetConnectionString and disposes it before returning.
 * GetDeviceUser and GetUserDevice call one stored procedure in opposite directions, and the @type
 * value tells it what kind of id @id holds. GetCompanyLicences fetches one scalar and passes it
 * through RC4.pack, RC4.Decrypt and Base64 into JSON text, then maps the preselling, vanselling
 * and crm entries onto one ClE_Licence. SumUserLicences reads one row per user and folds the rows
 * into a single ClE_Licence with that type's + operator. No state is shared between calls.
 */
using telsaVan.Utilities;
using telsaVan.Entity;
using System;
using System.Collections;
using System.Text;
using System.Data.SqlClient;
using System.Data;

namespace telsaVan.Business
{
    /// <summary>
    /// Holds only static methods and no fields of its own; it derives from Cl_Common to reach
    /// GetConnectionString.
    /// </summary>
    class ClM_Privileges : Cl_Common
    {
        internal static int GetDeviceUser(int vrpDeviceId)
        {
            try
            {
                using (SqlConnection lvpDbConnection = new SqlConnection(GetConnectionString()))
                {
                    lvpDbConnection.Open();
                    SqlCommand lvpSqlCommand = new SqlCommand(string.Format("sp_mob_DeviceUserIdGet", vrpDeviceId));
                    lvpSqlCommand.Connection = lvpDbConnection;
                    lvpSqlCommand.CommandType = CommandType.StoredProcedure;
                    // Disposing the command here happens before the outer using block closes the
                    // connection, so the command never outlives its connection.
                    using (lvpSqlCommand)
                    {
                        SqlParameter PARAM_DEVICE_ID = new SqlParameter("@id", SqlDbType.Int);
                        SqlParameter PARAM_TYPE = new SqlParameter("@type", SqlDbType.TinyInt); // 0 - user licence id, 1 - device licence id

                        PARAM_DEVICE_ID.Value = vrpDeviceId;
                        // Fixed to 1, so the procedure is asked for the user of the device in @id;
                        // GetUserDevice sends the same call with 0.
                        PARAM_TYPE.Value = 1;
                        lvpSqlCommand.Parameters.Add(PARAM_DEVICE_ID);
                        lvpSqlCommand.Parameters.Add(PARAM_TYPE);

                        object res = lvpSqlCommand.ExecuteScalar();
                        if (res != DBNull.Value)
                        {
                            return Convert.ToInt32(res);
                        }

                        return -1;
                    }
                }
            }
            catch
            {
                // The bare throw keeps the original stack trace; this catch adds no handling of
                // its own.
                throw;
            }
        }

        internal static int GetUserDevice(int vrpUserId)
        {
            try
            {
                using (SqlConnection lvpDbConnection = new SqlConnection(GetConnectionString()))
                {
                    lvpDbConnection.Open();
                    SqlCommand lvpSqlCommand = new SqlCommand(string.Format("sp_mob_DeviceUserIdGet", vrpUserId));
                    lvpSqlCommand.Connection = lvpDbConnection;
                    lvpSqlCommand.CommandType = CommandType.StoredProcedure;
                    using (lvpSqlCommand)
                    {
                        SqlParameter PARAM_DEVICE_ID = new SqlParameter("@id", SqlDbType.Int);
                        SqlParameter PARAM_TYPE = new SqlParameter("@type", SqlDbType.TinyInt); // 0 - user licence id, 1 - device licence id

                        PARAM_DEVICE_ID.Value = vrpUserId;
                        PARAM_TYPE.Value = 0;
                        lvpSqlCommand.Parameters.Add(PARAM_DEVICE_ID);
                        lvpSqlCommand.Parameters.Add(PARAM_TYPE);

                        // A user without a device reads as 0, with no row or a NULL.
                        object res = lvpSqlCommand.ExecuteScalar();
                        return res != DBNull.Value ? Convert.ToInt32(res) : 0;
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Builds the company licence from a single encoded scalar. Each JSON entry whose me_code
        /// is preselling, vanselling or crm sets the matching property: to its mce_count when
        /// me_active is 1, and to -1 otherwise. Other codes are ignored, and a repeated code
        /// overwrites the earlier value. A property with no matching entry keeps whatever
        /// ClE_Licence gives it on construction.
        /// </summary>
        internal static ClE_Licence GetCompanyLicences()
        {
            string lvConnStr = GetConnectionString();
             string response = string.Empty;

            ClE_Licence licencja = new ClE_Licence();
            using (SqlConnection lvpDbConnection = new SqlConnection(lvConnStr))
            {
                try
                {
                    lvpDbConnection.Open();
                    SqlCommand lvpSqlCommand = new SqlCommand(string.Format("sp_mob_LicenceManipulation"));
                    lvpSqlCommand.Connection = lvpDbConnection;
                    lvpSqlCommand.CommandType = CommandType.StoredProcedure;
                    using (lvpSqlCommand)
                    {
                        SqlParameter PARAM_LICENCE = new SqlParameter("@licence", SqlDbType.VarChar);

                        PARAM_LICENCE.Value = DBNull.Value; // nie wysyłamy licencji, ale za to używamy ExecuteScalar, aby pobrać ją z domeny - dlatego PARAM_LICENCE = NULL
                        lvpSqlCommand.Parameters.Add(PARAM_LICENCE);
                        // The three steps after this run in a fixed order, each feeding the next.
                        // The last one needs Base64 text, because Convert.FromBase64String throws
                        // FormatException on anything else.
                        response = Convert.ToString(lvpSqlCommand.ExecuteScalar());
                        response = eltaVio.Utilities.RC4.pack("H*", response);
                        response = eltaVio.Utilities.RC4.Decrypt("", response, false);
                        response = Encoding.UTF8.GetString(Convert.FromBase64String(response));

                        // The result is cast to ArrayList. If JsonDecode yields null, the foreach
                        // below throws NullReferenceException, which the first catch turns into
                        // the licence-missing message. An element that is not a Hashtable throws
                        // InvalidCastException at the foreach, which leaves through the bare
                        // catch.
                        ArrayList data = (ArrayList)JSON.JSON.JsonDecode(response);

                        foreach (Hashtable rt_item in data)
                        {
                            // A Hashtable returns null for a missing key, so an entry without
                            // me_code matches no case. An entry without me_active converts to 0
                            // and is stored as -1. Example: me_code crm, me_active 1 and mce_count
                            // 5 set CRM to 5; the same entry with me_active 0 sets CRM to -1.
                            switch (Convert.ToString(rt_item["me_code"])) { 
                                case "preselling":
                                    if (Convert.ToInt16(rt_item["me_active"]) == 1)
                                    {
                                        // Convert.ToInt16 throws OverflowException for counts
                                        // above 32767, and that exception passes out unchanged
                                        // through the bare catch.
                                        licencja.Preselling = Convert.ToInt16(rt_item["mce_count"]);
                                    }
                                    else
                                    {
                                        licencja.Preselling = -1;
                                    }
                                break;
                                case "vanselling":
                                    if (Convert.ToInt16(rt_item["me_active"]) == 1)
                                    {
                                        licencja.Vanselling = Convert.ToInt16(rt_item["mce_count"]);
                                    }
                                    else
                                    {
                                        licencja.Vanselling = -1;
                                    }
                                break;
                                case "crm":
                                    if (Convert.ToInt16(rt_item["me_active"]) == 1)
                                    {
                                        licencja.CRM = Convert.ToInt16(rt_item["mce_count"]);
                                    }
                                    else
                                    {
                                        licencja.CRM = -1;
                                    }
                                break;
                            }
                        }
                    }

                    return licencja;
                }
                catch (System.NullReferenceException)
                {
                    throw new System.Exception("Nie pobrano licencji dla podmiotu. Proszę odśweżyć licencje podmiotu.\n\r");
                }
                catch
                {
                    throw;
                }
                finally
                {
                    lvpDbConnection.Close();
                    lvpDbConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Sums the licences of all users. Each row becomes a ClE_Licence holding UserId and
        /// LicenceString, and is added onto the running total with ClE_Licence's + operator, whose
        /// meaning is defined on that type. With no rows, the fresh instance from the first line is
        /// returned. There is no try/catch, so reader and connection exceptions reach the caller
        /// after the using blocks have disposed their resources.
        /// </summary>
        internal static ClE_Licence SumUserLicences()
        {
            ClE_Licence lpLicences = new ClE_Licence();
            using (SqlConnection lvpDbConnection = new SqlConnection(GetConnectionString()))
            {
                lvpDbConnection.Open();
                SqlCommand lvpSqlCommand = new SqlCommand("sp_mob_UsersLicencesGet");
                lvpSqlCommand.CommandType = CommandType.StoredProcedure;
                lvpSqlCommand.Connection = lvpDbConnection;
                using (lvpSqlCommand)
                {
                    using (SqlDataReader dr = lvpSqlCommand.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            ClE_Licence temp_licence = new ClE_Licence();
                            // A NULL column leaves the matching property at its default instead of
                            // throwing.
                            if (dr["us_id"] != DBNull.Value) temp_licence.UserId = Convert.ToInt32(dr["us_id"]);
                            if (dr["us_licence"] != DBNull.Value) temp_licence.LicenceString = Convert.ToString(dr["us_licence"]);
                            // The total is reassigned on each pass, so the operator's result, not
                            // its left operand, carries the sum forward.
                            lpLicences = lpLicences + temp_licence;
                        }
                    }
                }
            }

            return lpLicences;
        }
    }
}
