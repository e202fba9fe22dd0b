/*
 * Exchanges customer phone numbers between SQL Server and a mobile device. ListCustomerPhones and
 * ListCustomerPhonesChanges run their stored procedures on the caller's open connection and map
 * each row into a ClE_Phone. ConvertToJSON encodes such a list as an array of hashtables keyed
 * with cph_ names. CustomerPhoneSave takes hashtables with the same cph_ keys, runs
 * sp_mob_CustomerPhoneSave once per item, and returns JSON linking each client id to the id the
 * procedure returns. The methods share no state; they only agree on column names and JSON keys.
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
    class ClM_CustomerPhone : ClM_Object
    {
        /*
         * Pobranie listy telefonów kontrahenta
         * @vrpConnection - połączenie z bazą SQL
         * @vrpNumberOfRecords - ilość pobieranych rekordów
         * @vrpDeviceId - numer urządzenia
        */
        internal static List<ClE_Phone> ListCustomerPhones(SqlConnection vrpConnection, Int32 vrpNumberOfRecords, String vrpDeviceId)
        {
            // This works only on an open connection. The reader is disposed before the method
            // returns, which frees the connection for other commands.
            using (SqlCommand _SqlCmd = new SqlCommand("sp_mob_CustomerPhonesList"))
            {
                _SqlCmd.CommandType = System.Data.CommandType.StoredProcedure;
                _SqlCmd.Connection = vrpConnection;

                List<ClE_Phone> _PhoneList = new List<ClE_Phone>();
                ClE_Phone _Phone = null;

                // No Direction is set, so these parameters use the default Input direction.
                SqlParameter _SqlParameter = new SqlParameter("@numberofrecords", System.Data.SqlDbType.Int);
                _SqlParameter.Value = vrpNumberOfRecords;

                SqlParameter _SqlParameter2 = new SqlParameter("@device_id", System.Data.SqlDbType.VarChar);
                _SqlParameter2.Value = vrpDeviceId;

                // Stored-procedure parameters are matched by name, so adding @device_id first has
                // no effect on what the procedure receives.
                _SqlCmd.Parameters.Add(_SqlParameter2);
                _SqlCmd.Parameters.Add(_SqlParameter);
                try
                {
                    using (SqlDataReader _SqlDataReader = _SqlCmd.ExecuteReader())
                    {
                        while (_SqlDataReader.Read())
                        {
                            _Phone = new ClE_Phone();

                            // Every NULL column is skipped and the ClE_Phone keeps its default. A
                            // NULL tel_Numer therefore leaves PhoneNo at its default value, which
                            // ConvertToJSON later compares with "0".
                            if (_SqlDataReader["tel_id"] != DBNull.Value)
                            {
                                _Phone.Id = Convert.ToInt32(_SqlDataReader["tel_id"]);
                            }
                            // The customer id is read from adr_IdObiektu rather than a tel_
                            // column, so the procedure's result must include a column under that
                            // name.
                            if (_SqlDataReader["adr_IdObiektu"] != DBNull.Value)
                            {
                                _Phone.CustomerId = Convert.ToInt32(_SqlDataReader["adr_IdObiektu"]);
                            }
                            if (_SqlDataReader["tel_Faks"] != DBNull.Value)
                            {
                                // tel_Faks and tel_Podstawowy are read as Int16, so a bit column
                                // arrives in Fax and Default as 0 or 1.
                                _Phone.Fax = Convert.ToInt16(_SqlDataReader["tel_Faks"]);
                            }

                            if (_SqlDataReader["tel_Nazwa"] != DBNull.Value)
                            {
                                _Phone.Name = Convert.ToString(_SqlDataReader["tel_Nazwa"]);
                            }

                            if (_SqlDataReader["tel_Podstawowy"] != DBNull.Value)
                            {
                                _Phone.Default = Convert.ToInt16(_SqlDataReader["tel_Podstawowy"]);
                            }
                            if (_SqlDataReader["tel_Rodzaj"] != DBNull.Value)
                            {
                                _Phone.PhoneType = Convert.ToInt32(_SqlDataReader["tel_Rodzaj"]);
                            }
                            if (_SqlDataReader["tel_Numer"] != DBNull.Value)
                            {
                                _Phone.PhoneNo = Convert.ToString(_SqlDataReader["tel_Numer"]);
                            }

                            // An empty result gives an empty list; the method never returns null.
                            _PhoneList.Add(_Phone);
                        }
                        _SqlDataReader.Close();
                    }
                    return _PhoneList;
                }
                catch
                {
                    throw;
                }
            }
        }

        /*
         * Pobranie zmianionej listy telefonów kontrahenta
         * @vrpConnection - połączenie z bazą SQL
         * @vrpPacketSize - ilość pobieranych rekordów
         * @vrpPacketNumber - numer paczki
         * @vrpTimestamp - znacznik czasu
         * @vrpDeviceId - numer urządzenia
        */
        internal static List<ClE_Phone> ListCustomerPhonesChanges(SqlConnection vrpConnection, Int32 vrpPacketSize, Int32 vrpPacketNumber, Int64 vrpTimestamp, String vrpDeviceId)
        {
            // Rows are mapped exactly as ListCustomerPhones maps them. The packet size, packet
            // number and timestamp are only passed on, so sp_mob_CustomerPhonesChangesList decides
            // which changed rows are returned.
            using (SqlCommand _SqlCmd = new SqlCommand("sp_mob_CustomerPhonesChangesList"))
            {
                _SqlCmd.CommandType = System.Data.CommandType.StoredProcedure;
                _SqlCmd.Connection = vrpConnection;

                List<ClE_Phone> _PhoneList = new List<ClE_Phone>();

                SqlParameter _SqlParameter = new SqlParameter("@numberofrecords", System.Data.SqlDbType.Int);
                _SqlParameter.Value = vrpPacketSize;

                SqlParameter _SqlParameter2 = new SqlParameter("@device_id", System.Data.SqlDbType.VarChar);
                _SqlParameter2.Value = vrpDeviceId;

                SqlParameter _SqlParameter3 = new SqlParameter("@packetnumber", System.Data.SqlDbType.Int);
                _SqlParameter3.Value = vrpPacketNumber;

                SqlParameter _SqlParameter4 = new SqlParameter("@timestamp", System.Data.SqlDbType.BigInt);
                _SqlParameter4.Value = vrpTimestamp;

                _SqlCmd.Parameters.Add(_SqlParameter2);
                _SqlCmd.Parameters.Add(_SqlParameter);
                _SqlCmd.Parameters.Add(_SqlParameter3);
                _SqlCmd.Parameters.Add(_SqlParameter4);

                try
                {
                    using (SqlDataReader _SqlDataReader = _SqlCmd.ExecuteReader())
                    {
                        while (_SqlDataReader.Read())
                        {
                            // The entity is declared inside the loop, so each row gets its own
                            // object.
                            ClE_Phone _Phone = new ClE_Phone();

                            if (_SqlDataReader["tel_id"] != DBNull.Value)
                            {
                                _Phone.Id = Convert.ToInt32(_SqlDataReader["tel_id"]);
                            }
                            if (_SqlDataReader["adr_IdObiektu"] != DBNull.Value)
                            {
                                _Phone.CustomerId = Convert.ToInt32(_SqlDataReader["adr_IdObiektu"]);
                            }
                            if (_SqlDataReader["tel_Faks"] != DBNull.Value)
                            {
                                _Phone.Fax = Convert.ToInt16(_SqlDataReader["tel_Faks"]);
                            }

                            if (_SqlDataReader["tel_Nazwa"] != DBNull.Value)
                            {
                                _Phone.Name = Convert.ToString(_SqlDataReader["tel_Nazwa"]);
                            }

                            if (_SqlDataReader["tel_Podstawowy"] != DBNull.Value)
                            {
                                _Phone.Default = Convert.ToInt16(_SqlDataReader["tel_Podstawowy"]);
                            }
                            if (_SqlDataReader["tel_Rodzaj"] != DBNull.Value)
                            {
                                _Phone.PhoneType = Convert.ToInt32(_SqlDataReader["tel_Rodzaj"]);
                            }
                            if (_SqlDataReader["tel_Numer"] != DBNull.Value)
                            {
                                _Phone.PhoneNo = Convert.ToString(_SqlDataReader["tel_Numer"]);
                            }

                            _PhoneList.Add(_Phone);
                        }
                        _SqlDataReader.Close();
                    }
                    return _PhoneList;
                }
                catch
                {
                    throw;
                }
            }
        }

        /*
         * Zapisanie telefonów kontrahenta
         * @vrpConnection - połączenie z bazą SQL
         * @vrpPhones - lista telefonów kontrahent do zapisania
        */
        internal static String CustomerPhoneSave(SqlConnection vrpConnection, ArrayList vrpPhones)
        {
            try
            {

                // No transaction is opened here, so each item's ExecuteScalar stands on its own.
                // If the third of five items fails, the first two stay saved, and the exception
                // means no JSON is returned for them.
                using (SqlCommand _SqlCmd = new SqlCommand("sp_mob_CustomerPhoneSave"))
                {
                    _SqlCmd.Connection = vrpConnection;
                    _SqlCmd.CommandType = System.Data.CommandType.StoredProcedure;

                    SqlParameter _SqlPPhId = new SqlParameter("@ph_id", SqlDbType.Int);
                    SqlParameter _SqlPPhFax = new SqlParameter("@fax", SqlDbType.Bit);
                    SqlParameter _SqlPPhType = new SqlParameter("@type", SqlDbType.SmallInt);
                    SqlParameter _SqlPPhNumber = new SqlParameter("@number", SqlDbType.VarChar);
                    SqlParameter _SqlPPhName = new SqlParameter("@name", SqlDbType.VarChar);
                    SqlParameter _SqlPPhCu = new SqlParameter("@cu_id", SqlDbType.Int);
                    SqlParameter _SqlPPhSync = new SqlParameter("@sync_type", SqlDbType.Int);
                    SqlParameter _SqlPPhDefault = new SqlParameter("@default", SqlDbType.Bit);

                    // All eight parameters are created once and reused, with only their Value
                    // changing for each item. The order of the Add calls does not matter because
                    // names are matched.
                    _SqlCmd.Parameters.Add(_SqlPPhId);
                    _SqlCmd.Parameters.Add(_SqlPPhFax);
                    _SqlCmd.Parameters.Add(_SqlPPhName);
                    _SqlCmd.Parameters.Add(_SqlPPhType);
                    _SqlCmd.Parameters.Add(_SqlPPhNumber);
                    _SqlCmd.Parameters.Add(_SqlPPhCu);
                    _SqlCmd.Parameters.Add(_SqlPPhSync);
                    _SqlCmd.Parameters.Add(_SqlPPhDefault);

                    ArrayList _ReturnArray = new ArrayList();
                    // Each element must be a Hashtable. A missing key reads as null, which Convert
                    // maps to 0 for numbers and "" for strings.
                    foreach (Hashtable _PhoneHastable in vrpPhones)
                    {
                        // The client's cph_id is sent as @ph_id and is also echoed back in the
                        // result.
                        _SqlPPhId.Value = Convert.ToInt32(_PhoneHastable["cph_id"]);
                        _SqlPPhFax.Value = Convert.ToInt16(_PhoneHastable["cph_fax"]);
                        _SqlPPhType.Value = Convert.ToString(_PhoneHastable["cph_type"]);
                        _SqlPPhNumber.Value = Convert.ToString(_PhoneHastable["cph_number"]);
                        _SqlPPhName.Value = Convert.ToString(_PhoneHastable["cph_name"]);
                        _SqlPPhCu.Value = Convert.ToString(_PhoneHastable["cph_cu_id"]);
                        _SqlPPhSync.Value = Convert.ToInt32(_PhoneHastable["cph_sync"]);
                        _SqlPPhDefault.Value = Convert.ToInt16(_PhoneHastable["cph_primary"]);
                        Hashtable _PhoneResultHastable = new Hashtable();
                        // ExecuteScalar returns the first column of the first row the procedure
                        // selects, and that value becomes cph_idsys. If no row comes back,
                        // Convert.ToInt32 of null gives 0. For example, cph_id 3 with the
                        // procedure selecting 845 yields cph_idsys 845 and cph_id 3.
                        _PhoneResultHastable.Add("cph_idsys", Convert.ToInt32(_SqlCmd.ExecuteScalar()));
                        _PhoneResultHastable.Add("cph_id", Convert.ToInt32(_PhoneHastable["cph_id"]));
                        // cph_sync is always 1 in the answer, whatever cph_sync the item carried.
                        _PhoneResultHastable.Add("cph_sync", 1);

                        _ReturnArray.Add(_PhoneResultHastable);

                    }

                    // Results keep the input order, with one entry per item. An empty input runs
                    // no command and encodes an empty array.
                    return JSON.JSON.JsonEncode(_ReturnArray);
                }

            }
            catch
            {
                throw;
            }
        }
        /*
        * Zamiana listy telefonów na stringa JSON
        * @vrpPhones - lista telefonów kontrahenta
       */
        internal static String ConvertToJSON(List<ClE_Phone> vrpPhones)
        {
            try
            {
                ArrayList _ObjectArray = new ArrayList();
                // A null list throws when enumerated. Each phone becomes one Hashtable.
                foreach (ClE_Phone _Phone in vrpPhones)
                {
                    Hashtable _ItemTable = new Hashtable();
                    // Both conditions must hold: PhoneNo exactly "0" together with CustomerId 0
                    // gives the keys id and syncType 0. Any other phone uses cph_id and syncType
                    // 1. For example, Id 12 with PhoneNo "0" and CustomerId 4 still takes the
                    // cph_id branch.
                    if (_Phone.PhoneNo == "0" && _Phone.CustomerId == 0)
                    {
                        _ItemTable.Add("id", _Phone.Id);
                        _ItemTable.Add("syncType", 0);
                    }
                    else
                    {
                        _ItemTable.Add("cph_id", _Phone.Id);
                        _ItemTable.Add("syncType", 1);
                    }

                    // These six keys are added in both branches, so every item carries them, even
                    // in the id form with syncType 0.
                    _ItemTable.Add("cph_cu_id", _Phone.CustomerId);
                    _ItemTable.Add("cph_fax", _Phone.Fax);
                    _ItemTable.Add("cph_type", _Phone.PhoneType);
                    _ItemTable.Add("cph_name", _Phone.Name);
                    _ItemTable.Add("cph_number", _Phone.PhoneNo);
                    _ItemTable.Add("cph_primary", _Phone.Default);

                    _ObjectArray.Add(_ItemTable);
                }
                return JSON.JSON.JsonEncode(_ObjectArray);
            }
            catch
            {
                throw;
            }
        }
    }
}
