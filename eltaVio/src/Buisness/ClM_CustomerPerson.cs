/*
 * Moves customer contact persons between SQL Server and a mobile device in both directions.
 * ListCustomerPerson reads rows from sp_mob_CustomerPersonsList into ClE_CustomerPerson objects,
 * and ConvertToJSON turns such a list into a JSON array of hashtables keyed with cp_ names.
 * CustomerPersonSave goes the other way: it takes an ArrayList of hashtables using the same cp_
 * keys plus cp_sync and writes each one through sp_mob_CustomerPersonSave inside a single
 * transaction. It returns JSON pairing each client id with the id the procedure hands back. The
 * caller supplies an open connection and keeps ownership of it.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using System.Data;
using System.Data.SqlClient;
using MobileBase.Buisness;
using MobileBase.Utilities;
using eltaVio.Entity;

namespace eltaVio.Buisness
{
    /// <summary>
    /// The methods are static and share no fields, so each call works only on the connection and
    /// data it is given.
    /// </summary>
    class ClM_CustomerPerson : ClM_Object
    {
        /*
         * Pobranie listy osób kontaktowych
         * @vrpConnection - połączenie z bazą SQL
         * @vrpDeviceId - numer urządzenia
         * @vrpNumber - ilość pobieranych rekordów
        */
        internal static List<ClE_CustomerPerson> ListCustomerPerson(SqlConnection vrpConnection, String vrpDeviceId, Int32 vrpNumber)
        {
            // This needs an already open connection. The reader is closed before the method
            // returns, so the connection can run further commands.
            using (SqlCommand _SqlCmd = new SqlCommand("sp_mob_CustomerPersonsList"))
            {
                _SqlCmd.Connection = vrpConnection;
                _SqlCmd.CommandType = System.Data.CommandType.StoredProcedure;
                List<ClE_CustomerPerson> _PersonList = new List<ClE_CustomerPerson>();
                ClE_CustomerPerson _Person = null;

                SqlParameter _SqPFromPKId = new SqlParameter("@device_id", SqlDbType.VarChar);
                _SqPFromPKId.Direction = ParameterDirection.Input;
                _SqPFromPKId.Value = vrpDeviceId;


                SqlParameter _SqPFrom = new SqlParameter("@numberofrecords", SqlDbType.Int);
                _SqPFrom.Direction = ParameterDirection.Input;
                _SqPFrom.Value = vrpNumber;

                // Parameters are bound by name because the command is a stored procedure, so the
                // order of the Add calls does not matter.
                _SqlCmd.Parameters.Add(_SqPFromPKId);
                _SqlCmd.Parameters.Add(_SqPFrom);

                try
                {
                    using (SqlDataReader _SqlDataReader = _SqlCmd.ExecuteReader())
                    {
                        while (_SqlDataReader.Read())
                        {
                            // Each row gets a fresh entity. Any NULL column is skipped and keeps
                            // the entity's default value, so rows with missing values still reach
                            // the list.
                            _Person = new ClE_CustomerPerson();




                            if (_SqlDataReader["pk_Id"] != DBNull.Value)
                            {
                                _Person.Id = Convert.ToInt32(_SqlDataReader["pk_Id"]);
                            }
                            if (_SqlDataReader["pk_IdKh"] != DBNull.Value)
                            {
                                _Person.CustomerId = Convert.ToInt32(_SqlDataReader["pk_IdKh"]);
                            }
                            if (_SqlDataReader["pk_Stanowisko"] != DBNull.Value)
                            {
                                _Person.Position = Convert.ToString(_SqlDataReader["pk_Stanowisko"]);
                            }
                            if (_SqlDataReader["pk_Imie"] != DBNull.Value)
                            {
                                _Person.FirstName = Convert.ToString(_SqlDataReader["pk_Imie"]);
                            }
                            if (_SqlDataReader["pk_Nazwisko"] != DBNull.Value)
                            {
                                _Person.LastName = Convert.ToString(_SqlDataReader["pk_Nazwisko"]);
                            }
                            if (_SqlDataReader["pk_EMail"] != DBNull.Value)
                            {
                                _Person.EMail = Convert.ToString(_SqlDataReader["pk_EMail"]);
                            }
                            if (_SqlDataReader["pk_Telefon"] != DBNull.Value)
                            {
                                _Person.Phone = Convert.ToString(_SqlDataReader["pk_Telefon"]);
                            }
                            if (_SqlDataReader["pk_Skype"] != DBNull.Value)
                            {
                                _Person.Skype = Convert.ToString(_SqlDataReader["pk_Skype"]);
                            }
                            if (_SqlDataReader["pk_GaduGadu"] != DBNull.Value)
                            {
                                _Person.GG = Convert.ToString(_SqlDataReader["pk_GaduGadu"]);
                            }
                            if (_SqlDataReader["pk_TelKomorka"] != DBNull.Value)
                            {
                                _Person.CellPhone = Convert.ToString(_SqlDataReader["pk_TelKomorka"]);
                            }
                            if (_SqlDataReader["pk_Uwagi"] != DBNull.Value)
                            {
                                _Person.Note = Convert.ToString(_SqlDataReader["pk_Uwagi"]);
                            }
                            // pk_DataDodania becomes DateAdd, which ConvertToJSON later turns into
                            // a long through Cl_Converter. When the column is NULL, the default
                            // value is what gets converted.
                            if (_SqlDataReader["pk_DataDodania"] != DBNull.Value)
                            {
                                _Person.DateAdd = Convert.ToDateTime(_SqlDataReader["pk_DataDodania"]);
                            }
                            // Every column name read here must be in the result set, because the
                            // name indexer throws IndexOutOfRangeException for an unknown one.
                            // Adres is the one column without the pk_ prefix.
                            if (_SqlDataReader["Adres"] != DBNull.Value)
                            {
                                _Person.Address = Convert.ToString(_SqlDataReader["Adres"]);
                            }
                            // pk_Podstaw is read with Convert.ToByte, so a bit column arrives as 0
                            // or 1 and is passed on as cp_primary.
                            if (_SqlDataReader["pk_Podstaw"] != DBNull.Value)
                            {
                                _Person.Primary = Convert.ToByte(_SqlDataReader["pk_Podstaw"]);
                            }
                            _PersonList.Add(_Person);
                        }
                        _SqlDataReader.Close();
                    }
                    return _PersonList;
                }
                catch
                {
                    throw;
                }
            }
        }

        /*
         * Zamiana osób kontaktowych na stringa JSON;
         * @vrpObjectsList - lista osób kontaktowych
         */
        internal static String ConvertToJSON(List<ClE_CustomerPerson> vrpObjectsList)
        {
            try
            {
                ArrayList _ObjectArray = new ArrayList();
                // A null list throws when enumerated. Each person becomes one Hashtable with a
                // fixed set of cp_ keys, each added once, so Add never meets a duplicate.
                foreach (ClE_CustomerPerson _Object in vrpObjectsList)
                {
                    Hashtable _ItemTable = new Hashtable();
                        _ItemTable.Add("cp_id", _Object.Id);
                       _ItemTable.Add("cp_cu_id", _Object.CustomerId);
                      _ItemTable.Add("cp_position", _Object.Position);
                       _ItemTable.Add("cp_firstname", _Object.FirstName);
                       _ItemTable.Add("cp_lastname", _Object.LastName);
                       _ItemTable.Add("cp_email", _Object.EMail);
                       _ItemTable.Add("cp_phone", _Object.Phone);
                       _ItemTable.Add("cp_skype", _Object.Skype);
                       _ItemTable.Add("cp_GG", _Object.GG);
                    // Addresses that are null or three characters or shorter are sent as an empty
                    // string. For example, "Main" (4 characters) passes, while "A 1" (3
                    // characters) becomes "". Either way, the key cp_address is always present.
                    if (!string.IsNullOrEmpty(_Object.Address) && _Object.Address.Length > 3)
                    {
                        _ItemTable.Add("cp_address", _Object.Address);

                    }
                    else
                    {
                        _ItemTable.Add("cp_address", "");
                    }

                      // CellPhone is exported under cp_txt1, and CustomerPersonSave reads the cell
                      // phone back from that same key, so both places must change together.
                      _ItemTable.Add("cp_txt1", _Object.CellPhone);
                      _ItemTable.Add("cp_note", _Object.Note);
                       _ItemTable.Add("cp_dateadd", Cl_Converter.ConvertDateTimeToLong(_Object.DateAdd));
                      _ItemTable.Add("cp_primary", _Object.Primary);


                    _ObjectArray.Add(_ItemTable);
                }
                return JSON.JSON.JsonEncode(_ObjectArray);
            }
            catch
            {
                throw;
            }

        }     

        internal static String CustomerPersonSave(SqlConnection vrpConnection, ArrayList vrpData){

            // BeginTransaction needs an open connection. Every item's execution below joins this
            // transaction, so either all items are saved or none are.
            using (SqlTransaction _SqlTransaction = vrpConnection.BeginTransaction("inMobilusCusPersonSave"))
            {
                using (SqlCommand _SqlCmd = new SqlCommand("sp_mob_CustomerPersonSave"))
                {
                    _SqlCmd.CommandType = System.Data.CommandType.StoredProcedure;
                    _SqlCmd.Connection = vrpConnection;
                    _SqlCmd.Transaction = _SqlTransaction;
                    // The sixty-second limit applies to each execution in turn, not to the whole
                    // batch.
                    _SqlCmd.CommandTimeout = 60;

                    SqlParameter _SqlPFirstName = new SqlParameter("@name", SqlDbType.VarChar);
                    SqlParameter _SqPLastName = new SqlParameter("@surname", SqlDbType.VarChar);
                    SqlParameter _SqPEMail = new SqlParameter("@email", SqlDbType.VarChar);
                    SqlParameter _SqPPhone = new SqlParameter("@phone", SqlDbType.VarChar);
                    SqlParameter _SqlPCellPhone = new SqlParameter("@cellPh", SqlDbType.VarChar);
                    SqlParameter _SqlPPosition = new SqlParameter("@jobPosition", SqlDbType.VarChar);
                    SqlParameter _SqlPPrimary = new SqlParameter("@primary", SqlDbType.Bit);
                    SqlParameter _SqlPKh = new SqlParameter("@cuId", SqlDbType.Int);
                    SqlParameter _SqlPId = new SqlParameter("@pkId", SqlDbType.Int);
                    // InputOutput lets the client's id go in and the procedure's id come back.
                    // After ExecuteNonQuery, Value holds what the procedure set, and that becomes
                    // cp_sysid.
                    _SqlPId.Direction = ParameterDirection.InputOutput;
                    SqlParameter _SqlPSyncType = new SqlParameter("syncType", SqlDbType.SmallInt);

                    // The same parameter objects are reused for every item, and only their Value
                    // is replaced inside the loop.
                    _SqlCmd.Parameters.Add(_SqlPFirstName);
                    _SqlCmd.Parameters.Add(_SqPLastName);
                    _SqlCmd.Parameters.Add(_SqPEMail);
                    _SqlCmd.Parameters.Add(_SqPPhone);
                    _SqlCmd.Parameters.Add(_SqlPCellPhone);
                    _SqlCmd.Parameters.Add(_SqlPPosition);
                    _SqlCmd.Parameters.Add(_SqlPPrimary);
                    _SqlCmd.Parameters.Add(_SqlPKh);
                    _SqlCmd.Parameters.Add(_SqlPId);
                    _SqlCmd.Parameters.Add(_SqlPSyncType);

                    try
                    {
                        ArrayList _ObjectArray = new ArrayList();

                        // Every element must be a Hashtable, or the cast in the foreach throws and
                        // the whole batch is rolled back.
                        foreach (Hashtable _ItemTable in vrpData)
                        {
                            // A missing key yields null from the Hashtable, and Convert turns null
                            // into "" for strings and 0 for numbers. So an item without cp_phone
                            // is saved with an empty phone rather than NULL.
                            _SqlPFirstName.Value = Convert.ToString(_ItemTable["cp_firstname"]);
                            _SqPLastName.Value = Convert.ToString(_ItemTable["cp_lastname"]);
                            _SqPEMail.Value = Convert.ToString(_ItemTable["cp_email"]);
                            _SqPPhone.Value = Convert.ToString(_ItemTable["cp_phone"]);
                            _SqlPCellPhone.Value = Convert.ToString(_ItemTable["cp_txt1"]);
                            _SqlPPosition.Value = Convert.ToString(_ItemTable["cp_position"]);
                            // cp_primary goes through Convert.ToByte before reaching the Bit
                            // parameter, so a boolean true arrives as 1.
                            _SqlPPrimary.Value = Convert.ToByte(_ItemTable["cp_primary"]);
                            _SqlPKh.Value = Convert.ToInt32(_ItemTable["cp_cu_id"]);
                            _SqlPId.Value = Convert.ToInt32(_ItemTable["cp_id"]);
                            _SqlPSyncType.Value = Convert.ToInt16(_ItemTable["cp_sync"]);

                            _SqlCmd.ExecuteNonQuery();

                            // The result echoes the client's cp_sync and cp_id unchanged and adds
                            // cp_sysid. For example, an input with cp_id 5 where the procedure
                            // sets @pkId to 1203 yields cp_id 5 and cp_sysid 1203.
                            Hashtable _ResultTable = new Hashtable();
                            _ResultTable.Add("cp_sync", _ItemTable["cp_sync"]);
                            _ResultTable.Add("cp_id", _ItemTable["cp_id"]);
                            _ResultTable.Add("cp_sysid", _SqlPId.Value);

                            _ObjectArray.Add(_ResultTable);

                        }

                        // Commit runs only after every item has executed. An empty input commits
                        // nothing and returns an encoded empty array.
                        _SqlTransaction.Commit();
                        return JSON.JSON.JsonEncode(_ObjectArray);
                    }
                    catch
                    {
                        // Any failure, including a bad conversion in one item, undoes the rows
                        // already written for earlier items before the exception is rethrown, and
                        // no JSON is returned.
                        _SqlTransaction.Rollback();
                        throw;
                    }
                }
            }

        }



     }
}
