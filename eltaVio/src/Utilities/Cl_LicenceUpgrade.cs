/*
 * Converts stored user licences to a per-element format. CheckUpdatedLicences reads the flag
 * parameter that records whether this was already done. UpdateLicencesToNew asks the vendor server
 * for the company's licence elements. Then, in one transaction, it rewrites each user row's
 * licence value and stores both the full element list and the flag. Licence values are stored as
 * JSON, then Base64, then RC4, then hex, the same chain RC4Cipher uses for requests. GetLicenceKey
 * supplies the key sent to the server.
 */
using eltaVio.Entity;
using MobileBase.Buisness;
using MobileBase.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;


namespace eltaVio.Utilities
{
    public class Cl_LicenceUpgrade : ClM_Object
    {
        /// <summary>
        /// Convert.ToBoolean accepts the stored text "True" or "False" in any letter case. A
        /// missing row gives null and therefore false, while DBNull or any other text throws. The
        /// connection must already be open.
        /// </summary>
        public static bool CheckUpdatedLicences(SqlConnection vrpConnection)
        {
            using (SqlCommand vrlCommand = new SqlCommand("SELECT pa_wartosc FROM tb_prm_Parametr WHERE pa_prid = 28 AND pa_nazwa = 'pa_NewLicences'"))
            {
                vrlCommand.Connection = vrpConnection;
                vrlCommand.CommandType = CommandType.Text;
                return Convert.ToBoolean(vrlCommand.ExecuteScalar());
            }
        }

        /// <summary>
        /// Reads LicenseKey from the service executable's appSettings. A protected section is
        /// decrypted in memory only; an unprotected section is protected with DPAPI and saved,
        /// except under Mono.
        /// </summary>
        internal static string GetLicenceKey()
        {
            try
            {
                Configuration vrlConfig = ConfigurationManager.OpenExeConfiguration(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "inMobilusHostingService.exe"));
                AppSettingsSection vrlAppSettingsSection = (AppSettingsSection)vrlConfig.GetSection("appSettings");
                string vrlLicenceKey = string.Empty;

                // is config section protected
                if (vrlAppSettingsSection.SectionInformation.IsProtected)
                {
                    vrlAppSettingsSection.SectionInformation.UnprotectSection();
                    vrlLicenceKey = Convert.ToString(vrlAppSettingsSection.Settings["LicenseKey"].Value);

                }
                else // if not protected, make protection
                {
                    vrlLicenceKey = Convert.ToString(vrlAppSettingsSection.Settings["LicenseKey"].Value);
                    // DPAPI exists only on Windows: under Mono, ProtectSection and Save empty the file.
                    if (Type.GetType("Mono.Runtime") == null)
                    {
                        vrlAppSettingsSection.SectionInformation.ProtectSection("DataProtectionConfigurationProvider");
                        vrlConfig.Save();
                    }

                }

                return vrlLicenceKey;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Fetches the company's licence elements and maps each one to a ClE_LicenceElement. Then,
        /// in one transaction, it rebuilds each user's licence list from the module flags in that
        /// user's old licence, writes the server's list to pa_Licences and sets pa_NewLicences to
        /// "True". A null reply changes nothing. A failure of the server call is passed on to the
        /// caller.
        /// </summary>
        public static void UpdateLicencesToNew(SqlConnection vrpConnection)
        {
            Hashtable vrlResponse = Cl_HttpCommunication.SendMessageToServer(new Hashtable()
            {
                {"deviceID", "SERVICE_APP"},
                {"licenseKey", GetLicenceKey()},
                {"method", "serverGetCompanyLicenceElementsNew"},
                {"timestamp", Cl_Converter.ConvertDateTimeToLong(DateTime.Now)}
            });

            if (vrlResponse != null)
            {
                List<ClE_LicenceElement> vrlGlobalLicences = new List<ClE_LicenceElement>();
                // A missing "data" key gives null, and the foreach below then throws before any
                // database change is made.
                ArrayList vrlLicencesList = (ArrayList)vrlResponse["data"];

                foreach (Hashtable vrlLicence in vrlLicencesList)
                {
                    ClE_LicenceElement vrlGlobalLicence = new ClE_LicenceElement();
                    vrlGlobalLicence.Id = Convert.ToInt32(vrlLicence["mce_id"]);
                    // mce_me_id goes to LicenceType and mce_licencetype goes to ElementStatus;
                    // these are the values later written back as mce_me_id and used for matching.
                    vrlGlobalLicence.LicenceType = Convert.ToInt32(vrlLicence["mce_me_id"]);
                    vrlGlobalLicence.ElementStatus = Convert.ToInt32(vrlLicence["mce_licencetype"]);
                    vrlGlobalLicence.Amount = Convert.ToInt32(vrlLicence["mce_count"]);

                    // A positive mce_licencenotermin marks an element with no end date. For
                    // example, notermin 1 gives Due = null, while notermin 0 parses
                    // mce_licencetermin as the end date.
                    if (Convert.ToInt32(vrlLicence["mce_licencenotermin"]) > 0)
                    {
                        vrlGlobalLicence.Due = null;
                    }
                    else
                    {
                        vrlGlobalLicence.Due = Convert.ToDateTime(vrlLicence["mce_licencetermin"]);
                    }

                    vrlGlobalLicences.Add(vrlGlobalLicence);
                }

                // All user updates and both parameter updates share this transaction, so they are
                // committed together or rolled back together.
                using (SqlTransaction vrlTransaction = vrpConnection.BeginTransaction("UpdateLicences"))
                {
                    try
                    {
                        // Each command below is given the transaction, because SqlClient rejects a
                        // command on a connection with a pending local transaction unless that
                        // command is enlisted in it.
                        using (SqlCommand vrlCommand = new SqlCommand("select us_id, us_licence from tb_mob_user"))
                        {
                            vrlCommand.Connection = vrpConnection;
                            vrlCommand.Transaction = vrlTransaction;
                            vrlCommand.CommandType = CommandType.Text;

                            using (SqlDataReader vrlDataReader = vrlCommand.ExecuteReader())
                            {
                                int vrlUserId = 0;
                                string vrlLicenceValue = string.Empty;

                                while (vrlDataReader.Read())
                                {
                                    ArrayList vrlArray = new ArrayList();

                                    vrlUserId = Convert.ToInt32(vrlDataReader["us_id"]);
                                    vrlLicenceValue = Convert.ToString(vrlDataReader["us_licence"]);

                                    // The old value is reversed step by step: pack turns the hex
                                    // into raw bytes, Decrypt undoes RC4, and Base64 then UTF-8
                                    // give back the JSON object with the preselling, vanselling
                                    // and crm flags.
                                    vrlLicenceValue = RC4.pack("H*", vrlLicenceValue);
                                    vrlLicenceValue = RC4.Decrypt("", vrlLicenceValue, false);
                                    vrlLicenceValue = Encoding.UTF8.GetString(Convert.FromBase64String(vrlLicenceValue));

                                    Hashtable vrlOldLicences = (Hashtable)JSON.JSON.JsonDecode(vrlLicenceValue);

                                    // A missing flag is null, which Convert.ToInt16 turns into 0,
                                    // so that module is then not granted.
                                    short vrlPreselling = Convert.ToInt16(vrlOldLicences["preselling"]);
                                    short vrlVanselling = Convert.ToInt16(vrlOldLicences["vanselling"]);
                                    short vrlCrm = Convert.ToInt16(vrlOldLicences["crm"]);
                                    
                                    // For each module flag equal to 1, an element of that name
                                    // with no end date is preferred, and any element of that name
                                    // is taken otherwise. If there is none, vrlLicence is null,
                                    // reading its Id throws, and the whole upgrade is rolled back.
                                    if (vrlPreselling == 1)
                                    {
                                        Hashtable vrlLicenceItem = new Hashtable();
                                        vrlLicenceItem.Add("us_id", vrlUserId);

                                        // When several elements qualify, FirstOrDefault takes the
                                        // first one in the server's order.
                                        ClE_LicenceElement vrlLicence = (from x in vrlGlobalLicences where x.LicenceName == "Preselling" && x.Due == null select x).FirstOrDefault();

                                        if (vrlLicence == null)
                                        {
                                            vrlLicence = (from x in vrlGlobalLicences where x.LicenceName == "Preselling" select x).FirstOrDefault();
                                        }

                                        vrlLicenceItem.Add("mce_id", vrlLicence.Id);
                                        vrlLicenceItem.Add("mce_me_id", vrlLicence.LicenceType);                                        
                                        vrlLicenceItem.Add("status", 1);

                                        vrlArray.Add(vrlLicenceItem);
                                    }
                                    if (vrlVanselling == 1)
                                    {
                                        Hashtable vrlLicenceItem = new Hashtable();
                                        vrlLicenceItem.Add("us_id", vrlUserId);

                                        ClE_LicenceElement vrlLicence = (from x in vrlGlobalLicences where x.LicenceName == "Vanselling" && x.Due == null select x).FirstOrDefault();

                                        if (vrlLicence == null)
                                        {
                                            vrlLicence = (from x in vrlGlobalLicences where x.LicenceName == "Vanselling" select x).FirstOrDefault();
                                        }

                                        vrlLicenceItem.Add("mce_id", vrlLicence.Id);
                                        vrlLicenceItem.Add("mce_me_id", vrlLicence.LicenceType);
                                        vrlLicenceItem.Add("status", 1);

                                        vrlArray.Add(vrlLicenceItem);
                                    }

                                    if (vrlCrm == 1)
                                    {
                                        Hashtable vrlLicenceItem = new Hashtable();
                                        vrlLicenceItem.Add("us_id", vrlUserId);

                                        ClE_LicenceElement vrlLicence = (from x in vrlGlobalLicences where x.LicenceName == "CRM" && x.Due == null select x).FirstOrDefault();

                                        if (vrlLicence == null)
                                        {
                                            vrlLicence = (from x in vrlGlobalLicences where x.LicenceName == "CRM" select x).FirstOrDefault();
                                        }

                                        vrlLicenceItem.Add("mce_id", vrlLicence.Id);
                                        vrlLicenceItem.Add("mce_me_id", vrlLicence.LicenceType);
                                        vrlLicenceItem.Add("status", 1);

                                        vrlArray.Add(vrlLicenceItem);
                                    }

                                    // Basic elements are those with Amount 0, no end date and a
                                    // name other than the three module names. Each user gets every
                                    // one of them, with status 1 like the module items.
                                    List<ClE_LicenceElement> vrlBasicLicences = (from x in vrlGlobalLicences where x.Amount == 0 && x.Due == null && x.LicenceName != "Preselling" && x.LicenceName != "Vanselling" && x.LicenceName != "CRM" select x).ToList();

                                    foreach (ClE_LicenceElement vrlBasicLicence in vrlBasicLicences)
                                    {
                                        Hashtable vrlLicenceItem = new Hashtable();
                                        vrlLicenceItem.Add("us_id", vrlUserId);

                                        vrlLicenceItem.Add("mce_id", vrlBasicLicence.Id);
                                        vrlLicenceItem.Add("mce_me_id", vrlBasicLicence.LicenceType);
                                        vrlLicenceItem.Add("status", 1);

                                        vrlArray.Add(vrlLicenceItem);
                                    }

                                    // The new value is the list of {us_id, mce_id, mce_me_id,
                                    // status} items, encoded by the same JSON, Base64, RC4 and hex
                                    // chain. A user with no flags and no basic elements gets an
                                    // encoded empty list.
                                    vrlLicenceValue = JSON.JSON.JsonEncode(vrlArray);
                                    vrlLicenceValue = Convert.ToBase64String(Encoding.UTF8.GetBytes(vrlLicenceValue));
                                    vrlLicenceValue = RC4.Encrypt("RC4_KEY_PLACEHOLDER", vrlLicenceValue, false);
                                    vrlLicenceValue = RC4.bin2hex(vrlLicenceValue);

                                    using (SqlCommand vrlCommandUpdate = new SqlCommand("update tb_mob_user set us_licence = @licence where us_id = @userId"))
                                    {
                                        vrlCommandUpdate.Connection = vrpConnection;
                                        vrlCommandUpdate.Transaction = vrlTransaction;
                                        vrlCommandUpdate.CommandType = CommandType.Text;
                                        vrlCommandUpdate.Parameters.AddWithValue("@licence", vrlLicenceValue);
                                        vrlCommandUpdate.Parameters.AddWithValue("@userId", vrlUserId);
                                        vrlCommandUpdate.ExecuteNonQuery();
                                    }
                                }

                                // The server's raw element list, not the mapped objects, is stored
                                // as the company-wide licence value.
                                string vrlNewLicence = JSON.JSON.JsonEncode(vrlLicencesList);
                                vrlNewLicence = Convert.ToBase64String(Encoding.UTF8.GetBytes(vrlNewLicence));
                                vrlNewLicence = RC4.Encrypt("RC4_KEY_PLACEHOLDER", vrlNewLicence, false);
                                vrlNewLicence = RC4.bin2hex(vrlNewLicence);

                                using (SqlCommand vrlCommandUpdate = new SqlCommand("update tb_prm_Parametr set pa_wartosc = @value WHERE pa_prid = 28 AND pa_nazwa = 'pa_Licences'"))
                                {
                                    vrlCommandUpdate.Connection = vrpConnection;
                                    vrlCommandUpdate.Transaction = vrlTransaction;
                                    vrlCommandUpdate.CommandType = CommandType.Text;
                                    vrlCommandUpdate.Parameters.AddWithValue("@value", vrlNewLicence);
                                    vrlCommandUpdate.ExecuteNonQuery();
                                }

                                // This flag is what CheckUpdatedLicences reads. Because it is set
                                // in the same transaction, the upgrade counts as done only if all
                                // user rewrites are committed.
                                using (SqlCommand vrlCommandUpdate = new SqlCommand("update tb_prm_Parametr set pa_wartosc = 'True' WHERE pa_prid = 28 AND pa_nazwa = 'pa_NewLicences'"))
                                {
                                    vrlCommandUpdate.Connection = vrpConnection;
                                    vrlCommandUpdate.Transaction = vrlTransaction;
                                    vrlCommandUpdate.CommandType = CommandType.Text;
                                    vrlCommandUpdate.ExecuteNonQuery();
                                }

                            }
                        }

                        vrlTransaction.Commit();
                    }
                    catch
                    {
                        // Any exception in the loop or the updates undoes every change made in the
                        // transaction. The exception is not rethrown, so the caller sees a normal
                        // return while the flag stays as it was.
                        vrlTransaction.Rollback();
                    }
                }
            }
        }
    }
}
