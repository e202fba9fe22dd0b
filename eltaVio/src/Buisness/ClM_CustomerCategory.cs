/*
 * Reads customer categories from SQL Server through two stored procedures and turns them into a
 * JSON string for a mobile device. ListCustomerCategory and ListCustomerCategoryChanges run their
 * procedure on the caller's connection, map each row's grk_Id and grk_Nazwa columns into a
 * ClE_CustomerCategory, and return the list. ConvertToJSON then takes such a list, builds one
 * Hashtable per category and encodes them all through JSON.JSON.JsonEncode. No state is kept
 * between calls, and the caller owns the connection and opens it.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using System.Data;
using System.Data.SqlClient;
using MobileBase.Buisness;
using eltaVio.Entity;

namespace eltaVio.Buisness
{
    /*
     * Fragmenty kodu odpowiedzialnego za obsługę kategorii odbiorców
     * */
    class ClM_CustomerCategory : ClM_Object
    {
        /*
         * Pobranie listy kategorii odbiorców
         * @vrpConnection - połączenie z bazą SQL
         * @vrpNumberOfRecords - ilość pobieranych rekordów
         * @vrpDeviceId - numer urządzenia
        */
        internal static List<ClE_CustomerCategory> ListCustomerCategory(SqlConnection vrpConnection, Int32 vrpNumberOfRecords, String vrpDeviceId)
        {
            // The connection passed in must already be open, because ExecuteReader fails on a
            // closed one. The command is disposed when the using block ends, but the connection
            // stays open for the caller.
            using (SqlCommand _SqlCmd = new SqlCommand("sp_mob_CustomerCategoriesList"))
            {
                _SqlCmd.CommandType = System.Data.CommandType.StoredProcedure;
                _SqlCmd.Connection = vrpConnection;

                List<ClE_CustomerCategory> _CustomerCategoryList = new List<ClE_CustomerCategory>();
                ClE_CustomerCategory _CustomerCategory = null;

                SqlParameter _SqlParameter = new SqlParameter("@numberofrecords", SqlDbType.Int);
                _SqlParameter.Direction = ParameterDirection.Input;
                _SqlParameter.Value = vrpNumberOfRecords;

                SqlParameter _SqlParameter2 = new SqlParameter("@device_id", SqlDbType.VarChar);
                _SqlParameter2.Direction = ParameterDirection.Input;
                _SqlParameter2.Value = vrpDeviceId;

                // Parameters of a stored procedure are matched by name, so adding @device_id
                // before @numberofrecords does not change what the procedure receives.
                _SqlCmd.Parameters.Add(_SqlParameter2);
                _SqlCmd.Parameters.Add(_SqlParameter);
                try
                {
                    using (SqlDataReader _SqlDataReader = _SqlCmd.ExecuteReader())
                    {
                        while (_SqlDataReader.Read())
                        {
                            _CustomerCategory = new ClE_CustomerCategory();

                            // A NULL column is skipped and the entity keeps its default value, so
                            // a row with a NULL grk_Id still produces a list entry.
                            if (_SqlDataReader["grk_Id"] != DBNull.Value)
                            {
                                _CustomerCategory.GroupId = Convert.ToInt32(_SqlDataReader["grk_Id"]);
                            }
                            if (_SqlDataReader["grk_Nazwa"] != DBNull.Value)
                            {
                                _CustomerCategory.GroupName = Convert.ToString(_SqlDataReader["grk_Nazwa"]);
                            }
                            // A new entity is created for each row before it is added, so every
                            // list element is a separate object. A result with no rows gives an
                            // empty list, not null.
                            _CustomerCategoryList.Add(_CustomerCategory);
                        }
                        _SqlDataReader.Close();
                    }
                    return _CustomerCategoryList;
                }
                catch
                {
                    throw;
                }
            }
        }

        /*
         * Pobranie listy zmienionych kategorii odbiorców
         * @vrpConnection - połączenie z bazą SQL
         * @vrpDeviceId - numer urządzenia
         * @vrpNumberOfRecords - ilość pobieranych rekordów
         * @vrpPacketNumber - numer paczki
         * @vrpTimestamp - znacznik czasu
        */
        internal static List<ClE_CustomerCategory> ListCustomerCategoryChanges(SqlConnection vrpConnection, String vrpDeviceId, Int32 vrpNumberOfRecords, Int32 vrpPacketNumber, Int64 vrpTimestamp)
        {
            // Rows are mapped exactly as in ListCustomerCategory. The packet number and timestamp
            // are only passed on, so sp_mob_CustomerCategoriesChangesList decides which changed
            // rows come back and how many.
            using (SqlCommand _SqlCmd = new SqlCommand("sp_mob_CustomerCategoriesChangesList"))
            {
                _SqlCmd.CommandType = System.Data.CommandType.StoredProcedure;
                _SqlCmd.Connection = vrpConnection;

                List<ClE_CustomerCategory> _CustomerCategoryList = new List<ClE_CustomerCategory>();
                ClE_CustomerCategory _CustomerCategory = null;

                SqlParameter _SqlParameter = new SqlParameter("@numberofrecords", SqlDbType.Int);
                _SqlParameter.Direction = ParameterDirection.Input;
                _SqlParameter.Value = vrpNumberOfRecords;

                SqlParameter _SqlParameter2 = new SqlParameter("@device_id", SqlDbType.VarChar);
                _SqlParameter2.Direction = ParameterDirection.Input;
                _SqlParameter2.Value = vrpDeviceId;

                SqlParameter _SqlParameter3 = new SqlParameter("@packetnumber", SqlDbType.Int);
                _SqlParameter3.Direction = ParameterDirection.Input;
                _SqlParameter3.Value = vrpPacketNumber;

                SqlParameter _SqlParameter4 = new SqlParameter("@timestamp", SqlDbType.BigInt);
                _SqlParameter4.Direction = ParameterDirection.Input;
                _SqlParameter4.Value = vrpTimestamp;

                _SqlCmd.Parameters.Add(_SqlParameter);
                _SqlCmd.Parameters.Add(_SqlParameter2);
                _SqlCmd.Parameters.Add(_SqlParameter3);
                _SqlCmd.Parameters.Add(_SqlParameter4);
                try
                {
                    using (SqlDataReader _SqlDataReader = _SqlCmd.ExecuteReader())
                    {
                        while (_SqlDataReader.Read())
                        {
                            _CustomerCategory = new ClE_CustomerCategory();

                            if (_SqlDataReader["grk_Id"] != DBNull.Value)
                            {
                                _CustomerCategory.GroupId = Convert.ToInt32(_SqlDataReader["grk_Id"]);
                            }
                            if (_SqlDataReader["grk_Nazwa"] != DBNull.Value)
                            {
                                _CustomerCategory.GroupName = Convert.ToString(_SqlDataReader["grk_Nazwa"]);
                            }

                            _CustomerCategoryList.Add(_CustomerCategory);
                        }
                        _SqlDataReader.Close();
                    }
                    return _CustomerCategoryList;
                }
                catch
                {
                    throw;
                }
            }
        }

        /*
         * Zamiana listy kategorii odbiorców na JSON
         * @vrpObjectsList - lista kategorii odbiorców
        */
        internal static String ConvertToJSON(List<ClE_CustomerCategory> vrpObjectsList)
        {
            try
            {
                ArrayList _ObjectArray = new ArrayList();
                // A null list throws NullReferenceException when enumerated. An empty list gives
                // an encoded empty ArrayList.
                foreach (ClE_CustomerCategory _Object in vrpObjectsList)
                {
                    Hashtable _ItemTable = new Hashtable();

                    // The key set depends on the name. A category whose GroupName is exactly the
                    // string "0" is sent under "id" with syncType 0. Any other name, including
                    // null, is sent under "cc_id" with syncType 1. For example, GroupId 7 named
                    // "0" yields id=7, syncType=0, cc_name="0".
                    if (_Object.GroupName == "0")
                    {
                        _ItemTable.Add("id", _Object.GroupId);
                        _ItemTable.Add("syncType", 0);
                    }
                    else
                    {
                        _ItemTable.Add("cc_id", _Object.GroupId);
                        _ItemTable.Add("syncType", 1);
                    }

                    // cc_name is added in both branches, so every item carries it, and a null
                    // GroupName reaches the encoder as null.
                    _ItemTable.Add("cc_name", _Object.GroupName);

                    _ObjectArray.Add(_ItemTable);
                }
                // The array keeps the order of the input list. Each Hashtable gives no fixed order
                // for the keys inside it.
                return JSON.JSON.JsonEncode(_ObjectArray);
            }
            catch
            {
                throw;
            }
        }

    }
}
