/*
 * Keeps the mobile system's licence data in step with a licence server and stores it encrypted in
 * SQL Server. RefreshLicencesNew first checks the pa_NewLicences flag and, when it is not set,
 * runs UpdateLicencesToNew. That method rewrites every user's licence blob into a list format
 * inside one transaction and then sets the flag. RefreshLicencesNew then fetches the company
 * licence elements from the server, maps them to entities and passes the raw list to SaveLicences.
 * Every blob written here is layered as JSON, then UTF-8 Base64, then RC4, then hex, and the
 * readers GetLicence, GetUsersLicences and UpdateLicencesToNew peel those layers in reverse order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using System.Collections;
using System.Data;
using telsaVan.Utilities;
using RC4 = eltaVio.Utilities.RC4;

namespace telsaVan.Business
{
    public class ClM_Licences : Utilities.Cl_Common
    {
        /// <summary>
        /// Key passed to RC4.Encrypt by every method here that writes a licence blob.
        /// </summary>
        private const string vcLicenceCryptKey = "RC4_KEY_PLACEHOLDER";

        /// <summary>
        /// Odczyt licencji z bazy danych systemu mobilnego.
        /// </summary>
        /// <returns>Lista obiektów definiuujących posiadane przez firmę licencje.</returns>
        public static List<Entity.ClE_LicenceElement> RefreshLicencesNew()
        {
            // The migration runs before the fetch below, so once it succeeds the flag is 'True' on
            // later calls. UpdateLicencesToNew swallows its own errors, so a failed migration does
            // not stop this method and is tried again on the next call.
            if (!CheckUpdatedLicences())
            {
                UpdateLicencesToNew();
            }

            List<Entity.ClE_LicenceElement> vlCompanyLicences = new List<Entity.ClE_LicenceElement>();

            // Request fields sent to the server; the timestamp is the current local time converted
            // by Cl_Common.ConvertDateTimeToLong.
            Hashtable vlParams = new Hashtable()
            {
                { "deviceID", "SERVICE_APP" },
                { "licenseKey", Cl_Common.GetLicenceKey() },
                { "method", "serverGetCompanyLicenceElementsNew" },
                { "timestamp", Cl_Common.ConvertDateTimeToLong(DateTime.Now)}
            };

            Hashtable vlReturnedHash = Utilities.Cl_HttpCommunication.SendMessageToServer(vlParams);

            // A null reply and a reply flagged with "error" both end in an exception, so
            // SaveLicences is reached only after a successful reply.
            if (vlReturnedHash != null)
            {
                if (Convert.ToBoolean(vlReturnedHash["error"]))
                {
                    throw new Exception(Convert.ToString(vlReturnedHash["errorMsg"]));
                }
                else
                {
                    // The "data" entry is cast to ArrayList and each item to Hashtable; a reply
                    // shaped differently throws before anything is saved.
                    ArrayList vlUsersList = (ArrayList)vlReturnedHash["data"];
                    foreach (Hashtable vlLicenceElements in vlUsersList)
                    {
                        Entity.ClE_LicenceElement vlLicenceElement = new Entity.ClE_LicenceElement();
                        vlLicenceElement.Id = Convert.ToInt32(vlLicenceElements["mce_id"]);
                        vlLicenceElement.LicenceType = Convert.ToInt32(vlLicenceElements["mce_me_id"]);
                        // ElementStatus is filled from mce_licencetype, while LicenceType comes
                        // from mce_me_id.
                        vlLicenceElement.ElementStatus = Convert.ToInt32(vlLicenceElements["mce_licencetype"]);
                        vlLicenceElement.Amount = Convert.ToInt32(vlLicenceElements["mce_count"]);
                        // A positive mce_licencenotermin marks an element without an end date,
                        // stored as a null Due; otherwise mce_licencetermin must convert to a
                        // DateTime, or Convert.ToDateTime throws.
                        if (Convert.ToInt32(vlLicenceElements["mce_licencenotermin"]) > 0)
                        {
                            vlLicenceElement.Due = null;

                        }
                        else
                        {
                            vlLicenceElement.Due = Convert.ToDateTime(vlLicenceElements["mce_licencetermin"]);
                        }

                        vlCompanyLicences.Add(vlLicenceElement);
                    }

                    // The server's raw Hashtable list is stored, not the mapped entities, so the
                    // saved blob keeps every field the server sent.
                    SaveLicences(vlUsersList);
                }
            }
            else
            {
                throw new Exception("Otrzymane dane dotyczące licencji były puste.");
            }

            return vlCompanyLicences;
        }

        /// <summary>
        /// Zapis licencji do bazy danych systemu mobilnego.
        /// </summary>
        /// <param name="vrpLicences">Lista posiadanych licencji.</param>
        public static void SaveLicences(ArrayList vrpLicences)
        {
            string vlConnString = GetConnectionString();
            string vlLicence = string.Empty;

            using (SqlConnection vlConn = new SqlConnection(vlConnString))
            {
                try
                {
                    vlConn.Open();

                    SqlCommand vlCmd = new SqlCommand("sp_mob_LicenceManipulation")
                    {
                        Connection = vlConn,
                        CommandType = CommandType.StoredProcedure
                    };

                    using (vlCmd)
                    {
                        // The parameter is added empty and filled in place once the encoding below
                        // is finished.
                        SqlParameter vlParLicencestr = new SqlParameter("@licence", SqlDbType.VarChar);
                        vlCmd.Parameters.Add(vlParLicencestr);

                        // Encoding order matters: JSON text, then its UTF-8 bytes as Base64, then
                        // RC4 with vcLicenceCryptKey, then hex via bin2hex. The read paths undo
                        // these steps in reverse.
                        vlLicence = JSON.JSON.JsonEncode(vrpLicences);
                        vlLicence = Convert.ToBase64String(Encoding.UTF8.GetBytes(vlLicence));
                        vlLicence = RC4.Encrypt(vcLicenceCryptKey, vlLicence, false);
                        vlLicence = RC4.bin2hex(vlLicence);

                        vlParLicencestr.Value = vlLicence;

                        vlCmd.ExecuteNonQuery();
                    }
                }
                catch
                {
                    throw;
                }
                finally
                {
                    vlConn.Close();
                    vlConn.Dispose();
                }

            }
        }

        /// <summary>
        /// Odczyt licencji dla firmy.
        /// </summary>
        /// <returns>Lista licencji firmowych.</returns>
        public static List<Entity.ClE_LicenceElement> GetLicence()
        {
            string vlConnString = GetConnectionString();
            string vlLicence = string.Empty;

            using (SqlConnection vlConn = new SqlConnection(vlConnString))
            {
                try
                {
                    vlConn.Open();

                    SqlCommand vlCmd = new SqlCommand("sp_mob_LicenceManipulation")
                    {
                        Connection = vlConn,
                        CommandType = CommandType.StoredProcedure
                    };

                    using (vlCmd)
                    {
                        // The same procedure as in SaveLicences is called here with @licence set
                        // to DBNull, and the first column of the first result row is taken as the
                        // stored hex string.
                        SqlParameter vlParLicencestr = new SqlParameter("@licence", SqlDbType.VarChar)
                        {
                            Value = DBNull.Value
                        };

                        vlCmd.Parameters.Add(vlParLicencestr);

                        vlLicence = Convert.ToString(vlCmd.ExecuteScalar());

                        // A null or empty result returns null rather than an empty list, so
                        // callers must check for null.
                        if (!string.IsNullOrEmpty(vlLicence))
                        {
                            // pack("H*") turns the hex text back into binary before decryption,
                            // mirroring bin2hex on the write side.
                            vlLicence = RC4.pack("H*", vlLicence);
                            vlLicence = RC4.Decrypt("", vlLicence, false);
                            vlLicence = Encoding.UTF8.GetString(Convert.FromBase64String(vlLicence));

                            // The decoded JSON must be an array of objects; each object is handed
                            // whole to the ClE_LicenceElement constructor.
                            ArrayList vlLicences = (ArrayList)JSON.JSON.JsonDecode(vlLicence);

                            List<Entity.ClE_LicenceElement> vlLicencesList = new List<Entity.ClE_LicenceElement>();
                            foreach (Hashtable vlLicenceElement in vlLicences)
                            {
                                Entity.ClE_LicenceElement vlLicenceElementObject = new Entity.ClE_LicenceElement(vlLicenceElement);
                                vlLicencesList.Add(vlLicenceElementObject);
                            }
                            return vlLicencesList;
                        }
                        else
                        {
                            return null;
                        }
                    }
                }
                catch
                {
                    throw;
                }
                finally
                {
                    vlConn.Close();
                    vlConn.Dispose();
                }
            }
        }

        /// <summary>
        /// Odczyt licencji użytkowników mobilnych.
        /// </summary>
        /// <returns>Lista licencji przydzielonych użytkownikom.</returns>
        public static List<Entity.ClE_LicenceElement> GetUsersLicences()
        {
            List<Entity.ClE_LicenceElement> vlLicencesList = new List<Entity.ClE_LicenceElement>();
            using (SqlConnection vlConn = new SqlConnection(GetConnectionString()))
            {
                vlConn.Open();
                SqlCommand vlCmd = new SqlCommand(@"sp_mob_UsersLicencesGet")
                {
                    CommandType = CommandType.StoredProcedure,
                    Connection = vlConn
                };

                using (vlCmd)
                {
                    using (SqlDataReader vlDr = vlCmd.ExecuteReader())
                    {
                        while (vlDr.Read()) //odczyt zwróconych wierszy
                        {
                            // Users with a NULL us_licence are skipped. Every other user's entries
                            // are appended to one flat list, so the list itself does not group
                            // elements by user.
                            if (vlDr["us_licence"] != DBNull.Value)
                            {
                                string vlLicences = Convert.ToString(vlDr["us_licence"]);
                                vlLicences = RC4.pack("H*", vlLicences);
                                vlLicences = RC4.Decrypt("", vlLicences, false);
                                vlLicences = Encoding.UTF8.GetString(Convert.FromBase64String(vlLicences));

                                // Each user's blob is decoded with the same reverse steps as in
                                // GetLicence and must yield an array of objects.
                                foreach (Hashtable vlLicenceElement in (ArrayList)JSON.JSON.JsonDecode(vlLicences))
                                {
                                    vlLicencesList.Add(new Entity.ClE_LicenceElement(vlLicenceElement));
                                }
                            }
                        }
                    }
                }
            }

            // The list is returned even when no user has a licence, so this method never returns
            // null, unlike GetLicence.
            return vlLicencesList;
        }

        /// <summary>
        /// Zapis licencji przydzielonch użytkownikom sytemu mobilnego.
        /// </summary>
        /// <param name="vrpLicence">Lista licencji użytkowników.</param>
        /// <param name="vrpUserId">Identyfikator użytkownika, któremu przypisywane będą licencje.</param>
        public static void SaveUserLicences(ArrayList vrpLicence, int vrpUserId)
        {
            try
            {
                // The blob is built before the connection is opened, using the same four-step
                // encoding as SaveLicences.
                string vlConnString = GetConnectionString();

                string vlLicence = string.Empty;

                vlLicence = JSON.JSON.JsonEncode(vrpLicence);
                vlLicence = Convert.ToBase64String(Encoding.UTF8.GetBytes(vlLicence));
                vlLicence = RC4.Encrypt(vcLicenceCryptKey, vlLicence, false);
                vlLicence = RC4.bin2hex(vlLicence);

                using (SqlConnection vlConn = new SqlConnection(vlConnString))
                {
                    vlConn.Open();
                    SqlCommand vlCmd = new SqlCommand("sp_mob_UserLicenceSave")
                    {
                        Connection = vlConn,
                        CommandType = CommandType.StoredProcedure
                    };

                    using (vlCmd)
                    {
                        SqlParameter vlPrLicenceStr = new SqlParameter("@licence", SqlDbType.VarChar)
                        {
                            Value = vlLicence
                        };

                        SqlParameter vlPrUsId = new SqlParameter("@us_id", SqlDbType.Int)
                        {
                            Value = vrpUserId
                        };

                        // Stored-procedure parameters are matched by name, so the order they are
                        // added in does not matter.
                        vlCmd.Parameters.Add(vlPrUsId);
                        vlCmd.Parameters.Add(vlPrLicenceStr);

                        vlCmd.ExecuteNonQuery();
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the pa_NewLicences flag that marks the migration as done. The text "True" gives
        /// true, and a missing row gives false because Convert.ToBoolean(null) is false. A NULL
        /// column throws InvalidCastException, and other non-boolean text throws FormatException.
        /// </summary>
        public static bool CheckUpdatedLicences()
        {
            using (SqlConnection vlConn = new SqlConnection(GetConnectionString()))
            {
                vlConn.Open();

                SqlCommand vlCmd = new SqlCommand(@"SELECT pa_wartosc FROM tb_prm_Parametr WHERE pa_prid = 28 AND pa_nazwa = 'pa_NewLicences'")
                {
                    Connection = vlConn,
                    CommandType = CommandType.Text
                };

                using (vlCmd)
                {
                    return Convert.ToBoolean(vlCmd.ExecuteScalar());
                }
            }
        }

        /// <summary>
        /// Migrates every user's licence blob from a flags object to a list of granted elements and
        /// records the company licence list, all in one transaction on one connection. Only when
        /// every step succeeds is pa_NewLicences set to 'True'. Any exception rolls back, is
        /// logged, and the method returns normally, so the caller can tell success from failure
        /// only through the flag.
        /// </summary>
        public static void UpdateLicencesToNew()
        {
            using (SqlConnection vlConn = new SqlConnection(GetConnectionString()))
            {
                Hashtable vlParams = new Hashtable()
                {
                { "deviceID", "SERVICE_APP" },
                { "licenseKey", Cl_Common.GetLicenceKey() },
                { "method", "serverGetCompanyLicenceElementsNew" },
                { "timestamp", Cl_Common.ConvertDateTimeToLong(DateTime.Now)}
                };

                // This is the same request as in RefreshLicencesNew; here a null reply simply ends
                // the method without touching the database.
                Hashtable vlReturnedHash = Utilities.Cl_HttpCommunication.SendMessageToServer(vlParams);

                if (vlReturnedHash != null)
                {
                    List<Entity.ClE_LicenceElement> vlCompanyLicences = new List<Entity.ClE_LicenceElement>();

                    // The mapping matches RefreshLicencesNew; these entities are used only below,
                    // to choose which elements each user receives.
                    ArrayList vlLicences = (ArrayList)vlReturnedHash["data"];
                    foreach (Hashtable vlLicenceElements in vlLicences)
                    {
                        Entity.ClE_LicenceElement vlLicenceElement = new Entity.ClE_LicenceElement();
                        vlLicenceElement.Id = Convert.ToInt32(vlLicenceElements["mce_id"]);
                        vlLicenceElement.LicenceType = Convert.ToInt32(vlLicenceElements["mce_me_id"]);
                        vlLicenceElement.ElementStatus = Convert.ToInt32(vlLicenceElements["mce_licencetype"]);
                        vlLicenceElement.Amount = Convert.ToInt32(vlLicenceElements["mce_count"]);
                        if (Convert.ToInt32(vlLicenceElements["mce_licencenotermin"]) > 0)
                        {
                            vlLicenceElement.Due = null;

                        }
                        else
                        {
                            vlLicenceElement.Due = Convert.ToDateTime(vlLicenceElements["mce_licencetermin"]);
                        }

                        vlCompanyLicences.Add(vlLicenceElement);
                    }

                    // The connection is opened only after the server reply has been mapped, so a
                    // null reply never opens it.
                    vlConn.Open();
                    using (SqlTransaction vlTrans = vlConn.BeginTransaction("UpdateLicences"))
                    {
                        try
                        {
                            // Every user row is read, and while the reader is still open an update
                            // for that user is sent on the same connection and transaction.
                            SqlCommand vlReadCmd = new SqlCommand(@"select us_id, us_licence from tb_mob_user")
                            {
                                Connection = vlConn,
                                Transaction = vlTrans,
                                CommandType = CommandType.Text
                            };
                            using (vlReadCmd)
                            {
                                using (SqlDataReader vlDr = vlReadCmd.ExecuteReader())
                                {
                                    int vlUsId = 0;
                                    string vlUsLicence = string.Empty;
                                    while (vlDr.Read()) //odczyt zwróconych wierszy
                                    {
                                        // A fresh list is created per user, so entries never carry
                                        // over from one user to the next.
                                        ArrayList vlNewLicences = new ArrayList();

                                        vlUsId = Convert.ToInt32(vlDr["us_id"]);
                                        vlUsLicence = Convert.ToString(vlDr["us_licence"]);
                                        vlUsLicence = RC4.pack("H*", vlUsLicence);
                                        vlUsLicence = RC4.Decrypt("", vlUsLicence, false);
                                        vlUsLicence = Encoding.UTF8.GetString(Convert.FromBase64String(vlUsLicence));

                                        // The old blob is a single JSON object with preselling,
                                        // vanselling and crm flags. Only a flag equal to 1 grants
                                        // that licence, and a missing key converts to 0.
                                        Hashtable vlUsLicences = (Hashtable)JSON.JSON.JsonDecode(vlUsLicence);

                                        Int16 vlPreSelling = Convert.ToInt16(vlUsLicences["preselling"]);
                                        Int16 vlVanSelling = Convert.ToInt16(vlUsLicences["vanselling"]);
                                        Int16 vlCrm = Convert.ToInt16(vlUsLicences["crm"]);


                                        if (vlPreSelling == 1)
                                        {
                                            Hashtable vlHtLicence = new Hashtable();
                                            vlHtLicence.Add("us_id", vlUsId);
                                            // An element with that name and no end date is
                                            // preferred, else the first with that name. For
                                            // example, with Preselling elements id 4 (Due set) and
                                            // id 9 (Due null), id 9 is chosen; with only id 4, id
                                            // 4 is chosen. When no element has the name, nothing
                                            // is added for that flag.
                                            Entity.ClE_LicenceElement vlLicence = vlCompanyLicences.Where(x => x.LicenceName == "Preselling" && x.Due == null).FirstOrDefault();
                                            if (vlLicence == null)
                                                vlLicence = vlCompanyLicences.Where(x => x.LicenceName == "Preselling").FirstOrDefault();
                                            if (vlLicence != null)
                                            {
                                                vlHtLicence.Add("mce_id", vlLicence.Id);
                                                vlHtLicence.Add("mce_me_id", vlLicence.LicenceType);
                                                // Every entry built in this method carries us_id,
                                                // mce_id, mce_me_id and status 1.
                                                vlHtLicence.Add("status", 1);
                                                vlNewLicences.Add(vlHtLicence);
                                            }
                                        }
                                        if (vlVanSelling == 1)
                                        {
                                            Hashtable vlHtLicence = new Hashtable();
                                            vlHtLicence.Add("us_id", vlUsId);
                                            Entity.ClE_LicenceElement vlLicence = vlCompanyLicences.Where(x => x.LicenceName == "Vanselling" && x.Due == null).FirstOrDefault();
                                            if (vlLicence == null)
                                                vlLicence = vlCompanyLicences.Where(x => x.LicenceName == "Vanselling").FirstOrDefault();
                                            if (vlLicence != null)
                                            {
                                                vlHtLicence.Add("mce_id", vlLicence.Id);
                                                vlHtLicence.Add("mce_me_id", vlLicence.LicenceType);
                                                vlHtLicence.Add("status", 1);
                                                vlNewLicences.Add(vlHtLicence);
                                            }
                                        }
                                        if (vlCrm == 1)
                                        {
                                            Hashtable vlHtLicence = new Hashtable();
                                            vlHtLicence.Add("us_id", vlUsId);
                                            Entity.ClE_LicenceElement vlLicence = vlCompanyLicences.Where(x => x.LicenceName == "CRM" && x.Due == null).FirstOrDefault();
                                            if (vlLicence == null)
                                                vlLicence = vlCompanyLicences.Where(x => x.LicenceName == "CRM").FirstOrDefault();
                                            if (vlLicence != null)
                                            {
                                                vlHtLicence.Add("mce_id", vlLicence.Id);
                                                vlHtLicence.Add("mce_me_id", vlLicence.LicenceType);
                                                vlHtLicence.Add("status", 1);
                                                vlNewLicences.Add(vlHtLicence);
                                            }
                                        }

                                        // Besides the three flagged kinds, every company element
                                        // with Amount 0 and no Due, under any other name, is given
                                        // to each user regardless of the old flags.
                                        foreach(Entity.ClE_LicenceElement vlLicenceElement in vlCompanyLicences.Where(x=>x.Amount == 0 && x.Due == null && x.LicenceName != "Preselling" && x.LicenceName != "Vanselling" && x.LicenceName != "CRM").ToList())
                                        {
                                            Hashtable vlHtLicence = new Hashtable();
                                            vlHtLicence.Add("us_id", vlUsId);
                                            vlHtLicence.Add("mce_id", vlLicenceElement.Id);
                                            vlHtLicence.Add("mce_me_id", vlLicenceElement.LicenceType);
                                            vlHtLicence.Add("status", 1);
                                            vlNewLicences.Add(vlHtLicence);
                                        }

                                        // The new list is encoded with the same four steps as
                                        // SaveLicences and written back to the same user row.
                                        vlUsLicence = JSON.JSON.JsonEncode(vlNewLicences);
                                        vlUsLicence = Convert.ToBase64String(Encoding.UTF8.GetBytes(vlUsLicence));
                                        vlUsLicence = RC4.Encrypt(vcLicenceCryptKey, vlUsLicence, false);
                                        vlUsLicence = RC4.bin2hex(vlUsLicence);

                                        SqlCommand vlUpdCmd = new SqlCommand(@"update tb_mob_user set us_licence = @licence where us_id = @us_id")
                                        {
                                            Connection = vlConn,
                                            Transaction = vlTrans,
                                            CommandType = CommandType.Text
                                        };

                                        using (vlUpdCmd)
                                        {
                                            vlUpdCmd.Parameters.Add(new SqlParameter("@licence", SqlDbType.VarChar) { Value = vlUsLicence });
                                            vlUpdCmd.Parameters.Add(new SqlParameter("@us_id", SqlDbType.Int) { Value = vlUsId });
                                            vlUpdCmd.ExecuteNonQuery();
                                        }
                                    }

                                    string vlLicenceList;
                                    // After all users are done, the raw server list is stored in
                                    // the pa_Licences parameter row with the same encoding;
                                    // vlLicences is the unmapped list from the reply.
                                    vlLicenceList = JSON.JSON.JsonEncode(vlLicences);
                                    vlLicenceList = Convert.ToBase64String(Encoding.UTF8.GetBytes(vlLicenceList));
                                    vlLicenceList = RC4.Encrypt(vcLicenceCryptKey, vlLicenceList, false);
                                    vlLicenceList = RC4.bin2hex(vlLicenceList);

                                    SqlCommand vlCompCmd = new SqlCommand(@"update tb_prm_Parametr set pa_wartosc = @licences WHERE pa_prid = 28 AND pa_nazwa = 'pa_Licences'")
                                    {
                                        Connection = vlConn,
                                        Transaction = vlTrans,
                                        CommandType = CommandType.Text
                                    };

                                    using (vlCompCmd)
                                    {
                                        vlCompCmd.Parameters.Add(new SqlParameter("@licences", SqlDbType.VarChar) { Value = vlLicenceList });
                                        vlCompCmd.ExecuteNonQuery();
                                    }

                                    // Because the flag is set last and inside the transaction,
                                    // CheckUpdatedLicences returns true only once all user rows
                                    // and the company list are committed.
                                    SqlCommand vlNewLicCmd = new SqlCommand(@"update tb_prm_Parametr set pa_wartosc = 'True' WHERE pa_prid = 28 AND pa_nazwa = 'pa_NewLicences'")
                                    {
                                        Connection = vlConn,
                                        Transaction = vlTrans,
                                        CommandType = CommandType.Text
                                    };

                                    using (vlNewLicCmd)
                                    {
                                        vlNewLicCmd.ExecuteNonQuery();
                                    }
                                }
                            }

                            // Commit is reached only when every read and update above has
                            // succeeded.
                            vlTrans.Commit();
                        }
                        catch (Exception ex)
                        {
                            // The rollback undoes any user rows already rewritten, and the
                            // exception is logged instead of rethrown.
                            vlTrans.Rollback();
                            Utilities.Cl_ErrorLog.LogError(ex, false, GetLicenceKey());
                            return;
                        }
                    }
                }
            }
        }
    }
}
