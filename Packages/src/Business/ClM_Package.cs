/*
 * Reads package rows (id, name, type) for a device through a full-list stored procedure and a
 * modified-list procedure, mapping each row to a ClE_Package. ConvertToJSON then serialises such
 * lists to a JSON array of hashtables tagged as ADD or DELETE. The two list methods share one
 * column mapping and differ only in the procedure called and the extra @timestamp and
 * @packetnumber parameters. Cl_Packages chains each list method straight into ConvertToJSON, using
 * a caller-supplied open connection.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using System.Collections;
using Packages.Entity;
using JSON;
using Packages.Utilities;
using MobileBase.Buisness;
using MobileBase.Utilities;

namespace Packages.Business
{
    internal class ClM_Package : ClM_Object
    {
        #region Metodos
        #region Listar Registros

        internal static List<ClE_Package> ListPackage(SqlConnection vrpConnection, string vrpDeviceId, int vrpNumberOfRows)
        {
            using (SqlCommand tangoCommand = new SqlCommand("zzs_mob_PackageList"))
            {
                tangoCommand.CommandType = CommandType.StoredProcedure;
                // The caller owns the connection and must have opened it; this method leaves it
                // open.
                tangoCommand.Connection = vrpConnection;

                List<ClE_Package> tangoObjectList = new List<ClE_Package>();
                ClE_Package tangoObject = null;

                var parameter = new SqlParameter("@device_id", SqlDbType.VarChar);
                parameter.Direction = ParameterDirection.Input;
                parameter.Value = vrpDeviceId;

                var parameter2 = new SqlParameter("@numberofrecords", SqlDbType.Int);
                parameter2.Direction = ParameterDirection.Input;
                parameter2.Value = vrpNumberOfRows;

                //ADD PARAMETERS
                tangoCommand.Parameters.Add(parameter);
                tangoCommand.Parameters.Add(parameter2);

                try
                {
                    using (SqlDataReader tangoDataReader = tangoCommand.ExecuteReader())
                    {
                        while (tangoDataReader.Read())
                        {
                            // A new instance per row keeps list entries independent of each other.
                            tangoObject = new ClE_Package();

                            // NULL columns are skipped, leaving Id and Type at 0 and Name at null.
                            // A null Name never matches the "0" delete marker checked in
                            // ConvertToJSON.
                            if (tangoDataReader["pd_id"] != DBNull.Value)
                            {
                                tangoObject.Id = Convert.ToInt32(tangoDataReader["pd_id"]);
                            }
                            if (tangoDataReader["pd_name"] != DBNull.Value)
                            {
                                tangoObject.Name = Convert.ToString(tangoDataReader["pd_name"]);
                            }
                            if (tangoDataReader["pd_type"] != DBNull.Value)
                            {
                                // pd_type is narrowed to Int16. Convert.ToInt16 throws
                                // OverflowException for a value outside -32768..32767, and the
                                // catch below passes that exception on to the caller.
                                tangoObject.Type = Convert.ToInt16(tangoDataReader["pd_type"]);
                            }

                            tangoObjectList.Add(tangoObject);
                        }
                        tangoDataReader.Close();
                    }

                    return tangoObjectList;
                }
                catch (Exception e)
                {
                    throw e;
                }
            }
        }

        internal static List<ClE_Package> ListPackageModified(SqlConnection vrpConnection, Int64 vrpTimestamp, int vrpNumberOfRecords, string vrpDeviceId, int vrpPacketNumber)
        {
            using (SqlCommand tangoCommand = new SqlCommand("zzs_mob_PackageModifiedList"))
            {
                tangoCommand.CommandType = CommandType.StoredProcedure;
                tangoCommand.Connection = vrpConnection;

                List<ClE_Package> tangoObjectList = new List<ClE_Package>();
                ClE_Package tangoObject = null;

                var parameter1 = new SqlParameter("@timestamp", SqlDbType.BigInt);
                parameter1.Direction = ParameterDirection.Input;
                parameter1.Value = vrpTimestamp;

                var parameter2 = new SqlParameter("@numberofrecords", SqlDbType.Int);
                parameter2.Direction = ParameterDirection.Input;
                parameter2.Value = vrpNumberOfRecords;

                var parameter3 = new SqlParameter("@device_id", SqlDbType.VarChar);
                parameter3.Direction = ParameterDirection.Input;
                parameter3.Value = vrpDeviceId;

                var parameter4 = new SqlParameter("@packetnumber", SqlDbType.Int);
                parameter4.Direction = ParameterDirection.Input;
                parameter4.Value = vrpPacketNumber;

                //ADD PARAMETERS
                tangoCommand.Parameters.Add(parameter1);
                tangoCommand.Parameters.Add(parameter2);
                tangoCommand.Parameters.Add(parameter3);
                tangoCommand.Parameters.Add(parameter4);

                try
                {
                    using (SqlDataReader tangoDataReader = tangoCommand.ExecuteReader())
                    {
                        while (tangoDataReader.Read())
                        {
                            tangoObject = new ClE_Package();

                            if (tangoDataReader["pd_id"] != DBNull.Value)
                            {
                                tangoObject.Id = Convert.ToInt32(tangoDataReader["pd_id"]);
                            }
                            if (tangoDataReader["pd_name"] != DBNull.Value)
                            {
                                tangoObject.Name = Convert.ToString(tangoDataReader["pd_name"]);
                            }
                            if (tangoDataReader["pd_type"] != DBNull.Value)
                            {
                                tangoObject.Type = Convert.ToInt16(tangoDataReader["pd_type"]);
                            }

                            tangoObjectList.Add(tangoObject);
                        }
                        tangoDataReader.Close();
                    }

                    return tangoObjectList;
                }
                catch (Exception e)
                {
                    throw e;
                }
            }
        }

        #endregion

        #region Converter para JSON

        /// <summary>
        /// Produces one hashtable per package, with keys matching the column names plus a syncType
        /// saying how the device applies the entry.
        /// </summary>
        internal static string ConvertToJSON(List<ClE_Package> vrpObjectList)
        {
            try
            {
                ArrayList tangoArrayList = new ArrayList();
                Hashtable tangoObject;
                bool flgDelete;

                foreach (ClE_Package tangoItem in vrpObjectList)
                {
                    // A package counts as deleted only when its name is exactly the string "0" and
                    // its type is 0. Example: Name "0" with Type 0 gives DELETE; Name "0" with
                    // Type 3, or Name "Box" with Type 0, gives ADD. A name of null or "00" does
                    // not match.
                    if ((tangoItem.Name == "0") && (tangoItem.Type == 0))
                    {
                        flgDelete = true;
                    }
                    else
                    {
                        flgDelete = false;
                    }

                    tangoObject = new Hashtable();

                    // Exactly one of these two blocks runs, so syncType is added once and
                    // Hashtable.Add does not throw. The id key is pd_id for ADD and id for DELETE.
                    if (!flgDelete)
                    {
                        tangoObject.Add("pd_id", tangoItem.Id);
                        tangoObject.Add("syncType", (int)ClE_SyncType.ADD);
                    }

                    if (flgDelete)
                    {
                        tangoObject.Add("id", tangoItem.Id);
                        tangoObject.Add("syncType", (int)ClE_SyncType.DELETE);
                    }

                    // Name and type are written in both cases, so a DELETE entry still carries "0"
                    // and 0.
                    tangoObject.Add("pd_name", tangoItem.Name);
                    tangoObject.Add("pd_type", tangoItem.Type);

                    tangoArrayList.Add(tangoObject);
                }

                return JSON.JSON.JsonEncode(tangoArrayList);

            }
            catch (Exception e)
            {
                throw e;
            }
        }

        #endregion
        #endregion
    }
}
