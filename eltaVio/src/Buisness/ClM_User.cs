/*
 * Reads users and contacts, with each contact's phone numbers, from stored procedures and encodes
 * them as JSON arrays for a device. GetContactsCount runs a count procedure named by the caller,
 * using the same resume flag logic that targets use. ListUsers and ListContacts each fill entity
 * lists from a reader on the caller's open connection. ListContacts also runs a phone query for
 * every contact row. ConvertUsersToJSON and ConvertContactsToJSON flatten those lists into
 * Hashtables; ConvertContactsToJSON needs the Phones list, which only ListContacts fills.
 */
using System;
using System.Collections;
using eltaVio.Entity;
using System.Data;
using System.Data.SqlClient;
using JSON;
using System.Collections.Generic;

namespace eltaVio.Buisness
{
    internal class ClM_User : MobileBase.Buisness.ClM_Object
    {
        internal static int GetContactsCount(SqlConnection vrpConnection, string vrpDeviceId, string vrpProcedure, int vrpExistingCount)
        {
            using (SqlCommand loCommand = new SqlCommand(vrpProcedure))
            {
                loCommand.CommandType = CommandType.StoredProcedure;
                loCommand.Connection = vrpConnection;

                SqlParameter deviceId = new SqlParameter("@device_id", SqlDbType.VarChar);
                SqlParameter resume = new SqlParameter("@resume", SqlDbType.Bit);
                deviceId.Direction = ParameterDirection.Input;
                deviceId.Value = vrpDeviceId;
                resume.Direction = ParameterDirection.Input;
                // A positive count sends resume 1, zero sends 0, and a negative count sets neither
                // value.
                if (vrpExistingCount > 0) { resume.Value = 1; }
                if (vrpExistingCount == 0) { resume.Value = 0; }

                // Adding @resume before @device_id does no harm, because SqlClient passes stored
                // procedure parameters by name, not by position.
                loCommand.Parameters.Add(resume);
                loCommand.Parameters.Add(deviceId);

                try
                {
                    object loResult = loCommand.ExecuteScalar();
                    return loResult == DBNull.Value ? 0 : Convert.ToInt32(loResult);
                }
                catch
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Returns one ClE_User for each row sp_mob_UsersList produces. When it produces none, the
        /// result is an empty list, never null.
        /// </summary>
        internal static List<ClE_User> ListUsers(SqlConnection vrpConnection, int vrpNumberOfRecords, string vrpDeviceId)
        {
            using (SqlCommand loCommand = new SqlCommand("sp_mob_UsersList"))
            {
                loCommand.CommandType = CommandType.StoredProcedure;
                loCommand.Connection = vrpConnection;

                List<ClE_User> loUsersList = new List<ClE_User>();

                ClE_User loUser = null;

                SqlParameter tOP = new SqlParameter("@numberofrecords", SqlDbType.Int);
                tOP.Direction = ParameterDirection.Input;
                tOP.Value = vrpNumberOfRecords;
                SqlParameter deviceId = new SqlParameter("@device_id", SqlDbType.VarChar);
                deviceId.Direction = ParameterDirection.Input;
                deviceId.Value = vrpDeviceId;

                loCommand.Parameters.Add(tOP);
                loCommand.Parameters.Add(deviceId);

                try
                {
                    using (SqlDataReader loDataReader = loCommand.ExecuteReader())
                    {
                        while (loDataReader.Read())
                        {

                            // A fresh entity for each row keeps rows from sharing one object. NULL
                            // columns leave the matching property at the ClE_User default.
                            loUser = new ClE_User();

                            if (loDataReader["uz_Id"] != DBNull.Value)
                            {
                                loUser.Us_Id = Convert.ToInt32(loDataReader["uz_Id"]);
                            }
                            if (loDataReader["uz_Imie"] != DBNull.Value)
                            {
                                loUser.FirstName = Convert.ToString(loDataReader["uz_Imie"]);
                            }
                            if (loDataReader["uz_Nazwisko"] != DBNull.Value)
                            {
                                loUser.LastName = Convert.ToString(loDataReader["uz_Nazwisko"]);
                            }
                            if (loDataReader["uz_Identyfikator"] != DBNull.Value)
                            {
                                loUser.Symbol = Convert.ToString(loDataReader["uz_Identyfikator"]);
                            }

                            loUsersList.Add(loUser);
                        }
                        loDataReader.Close();
                    }
                    return loUsersList;
                }
                catch
                {
                    throw;
                }
            }
        }

        internal static List<ClE_User> ListContacts(SqlConnection vrpConnection, int vrpNumberOfRecords, string vrpDeviceId, bool vrpIfSubiekt)
        {
            using (SqlCommand loCommand = new SqlCommand("sp_mob_ContactsList"))
            {
                loCommand.CommandType = CommandType.StoredProcedure;
                loCommand.Connection = vrpConnection;

                List<ClE_User> loUsersList = new List<ClE_User>();

                ClE_User loUser = null;

                SqlParameter tOP = new SqlParameter("@numberofrecords", SqlDbType.Int);
                tOP.Direction = ParameterDirection.Input;
                tOP.Value = vrpNumberOfRecords;
                SqlParameter deviceId = new SqlParameter("@device_id", SqlDbType.VarChar);
                deviceId.Direction = ParameterDirection.Input;
                deviceId.Value = vrpDeviceId;
                SqlParameter subiekt = new SqlParameter("@subiekt", SqlDbType.Bit);
                subiekt.Direction = ParameterDirection.Input;

                loCommand.Parameters.Add(subiekt);
                loCommand.Parameters.Add(tOP);
                loCommand.Parameters.Add(deviceId);

                // Setting Value after Add works, because parameter values are read only when the
                // command executes.
                if (vrpIfSubiekt) { subiekt.Value = 1; }
                if (!vrpIfSubiekt) { subiekt.Value = 0; }

                try
                {
                    using (SqlDataReader loDataReader = loCommand.ExecuteReader())
                    {
                        while (loDataReader.Read())
                        {

                            loUser = new ClE_User();

                            // The address id becomes Us_Id and is later the key for the phone
                            // query. A NULL adr_Id leaves Us_Id at its default, and that default
                            // is what gets sent as @adr_id.
                            if (loDataReader["adr_Id"] != DBNull.Value)
                            {
                                loUser.Us_Id = Convert.ToInt32(loDataReader["adr_Id"]);
                            }
                            if (loDataReader["us_Imie"] != DBNull.Value)
                            {
                                loUser.FirstName = Convert.ToString(loDataReader["us_Imie"]);
                            }
                            if (loDataReader["us_Nazwisko"] != DBNull.Value)
                            {
                                loUser.LastName = Convert.ToString(loDataReader["us_Nazwisko"]);
                            }
                            if (loDataReader["adr_Nazwa"] != DBNull.Value)
                            {
                                loUser.Name = Convert.ToString(loDataReader["adr_Nazwa"]);
                            }
                            if (loDataReader["adr_Miejscowosc"] != DBNull.Value)
                            {
                                loUser.City = Convert.ToString(loDataReader["adr_Miejscowosc"]);
                            }
                            if (loDataReader["adr_Ulica"] != DBNull.Value)
                            {
                                loUser.Street = Convert.ToString(loDataReader["adr_Ulica"]);
                            }
                            if (loDataReader["adr_NrDomu"] != DBNull.Value)
                            {
                                loUser.StreetNumber = Convert.ToString(loDataReader["adr_NrDomu"]);
                            }
                            if (loDataReader["adr_NrLokalu"] != DBNull.Value)
                            {
                                loUser.Housenumber = Convert.ToString(loDataReader["adr_NrLokalu"]);
                            }
                            if (loDataReader["adr_Kod"] != DBNull.Value)
                            {
                                loUser.PostalCode = Convert.ToString(loDataReader["adr_Kod"]);
                            }
                            if (loDataReader["us_Email"] != DBNull.Value)
                            {
                                loUser.Email = Convert.ToString(loDataReader["us_Email"]);
                            }

                            // A new phone command is built and disposed for every contact row, so
                            // N contacts cost N+1 procedure calls. Three contacts, for example,
                            // mean one list call and three phone calls.
                            using (SqlCommand loCommand2 = new SqlCommand("sp_mob_PhonesList"))
                            {
                                List<ClE_Phone> loPhones = new List<ClE_Phone>();

                                loCommand2.CommandType = CommandType.StoredProcedure;
                                ClE_Phone loPhone = null;

                                SqlParameter adrId = new SqlParameter("@adr_id", SqlDbType.Int);
                                adrId.Direction = ParameterDirection.Input;
                                adrId.Value = loUser.Us_Id;

                                loCommand2.Parameters.Add(adrId);
                                loCommand2.Connection = vrpConnection;

                                using (SqlDataReader loDataReader2 = loCommand2.ExecuteReader())
                                {
                                    while (loDataReader2.Read())
                                    {
                                        loPhone = new ClE_Phone();

                                        if (loDataReader2["tel_Rodzaj"] != DBNull.Value)
                                        {
                                            loPhone.PhoneType = Convert.ToInt32(loDataReader2["tel_Rodzaj"]);
                                        }
                                        if (loDataReader2["tel_Numer"] != DBNull.Value)
                                        {
                                            loPhone.PhoneNo = Convert.ToString(loDataReader2["tel_Numer"]);
                                        }

                                        loPhones.Add(loPhone);
                                    }
                                    loDataReader2.Close();
                                }
                                // Phones is always assigned, as an empty list when the contact has
                                // no phone rows. ConvertContactsToJSON relies on this when it
                                // loops over the list.
                                loUser.Phones = loPhones;
                            }
                            loUsersList.Add(loUser);
                        }
                        loDataReader.Close();
                    }
                    return loUsersList;
                }
                catch
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Turns each contact into a Hashtable with a nested array of type/number tables, and
        /// writes StreetNumber under the key housenr. A contact whose Phones is null makes the
        /// inner foreach throw, so the input should come from ListContacts.
        /// </summary>
        internal static string ConvertContactsToJSON(List<ClE_User> vrpContactsList)
        {
            // The try/catch only rethrows, so any exception from the loop or the encoder reaches
            // the caller unchanged.
            try
            {
                ArrayList arrayList = new ArrayList();

                foreach (ClE_User item in vrpContactsList)
                {
                    Hashtable loUser = new Hashtable();
                    loUser.Add("us_id", item.Us_Id);
                    loUser.Add("firstname", item.FirstName);
                    loUser.Add("lastname", item.LastName);
                    loUser.Add("name", item.Name);
                    loUser.Add("city", item.City);
                    loUser.Add("street", item.Street);
                    loUser.Add("housenr", item.StreetNumber);
                    loUser.Add("postcode", item.PostalCode);
                    loUser.Add("email", item.Email);
                    ArrayList arrayList2 = new ArrayList();
                    foreach (ClE_Phone item2 in item.Phones)
                    {
                        Hashtable phonesTable = new Hashtable();
                        phonesTable.Add("type", item2.PhoneType);
                        phonesTable.Add("number", item2.PhoneNo);
                        arrayList2.Add(phonesTable);
                    }
                    loUser.Add("phones", arrayList2);
                    arrayList.Add(loUser);
                }
                return JSON.JSON.JsonEncode(arrayList);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Writes only the id, symbol and names, each under a key prefixed us_. The address fields
        /// and phones, which ListUsers never fills, are not read.
        /// </summary>
        internal static string ConvertUsersToJSON(List<ClE_User> vrpUserList)
        {
            try
            {
                ArrayList arrayList = new ArrayList();

                foreach (ClE_User item in vrpUserList)
                {
                    Hashtable userTable = new Hashtable();
                    userTable.Add("us_id", item.Us_Id);
                    userTable.Add("us_symbol", item.Symbol);
                    userTable.Add("us_firstname", item.FirstName);
                    userTable.Add("us_lastname", item.LastName);
                    arrayList.Add(userTable);
                }
                return JSON.JSON.JsonEncode(arrayList);
            }
            catch
            {
                throw;
            }
        }
    }
}
