/*
 * Turns one settlement record sent from a mobile device into a KP cash document in the financial
 * module and settles it against the documents listed for that record. The module is reached either
 * through a Sfera Subiekt object or a Navireo object, and both entry methods follow the same path:
 * find the cash register, create and fill the KP document, read rows from sp_mob_SettlementsList
 * and settle each one against a loaded document, then set the title, category and issuer and save.
 * After saving, the new number is compared with the number sent by the device. On a match the
 * document is recorded in history and the buffered settlement is removed; otherwise the saved
 * document is deleted and an exception is raised. All SQL runs on the class's static
 * vrcConnection, which must already be open, and the four COM references each method keeps in
 * locals are passed to Cl_ComObjectManager.ReleaseObject in finally.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Security;
using System.Xml.XPath;
using System.Timers;
using System.Runtime.InteropServices;
using System.Data.Common;
using InsERT;
using elmeTia.Utilities.Sphere;
using MobileBase.Buisness;
using MobileBase.Utilities;
using eltaVio;
using eltaVio.Entity;
using eltaVio.Utilities;
using Newtonsoft.Json.Linq;

namespace eltaVio.Buisness
{
    partial class ClM_Document
    {
        #region Settlement
        /// <summary>
        /// Expects vrpData to hold ms_id, ms_cs_id, ms_cu_id, ms_date, ms_val, ms_nrful,
        /// ms_timestamp and deviceID. Returns a new Hashtable with ms_id, ms_nrful and ms_sysid of
        /// the saved document, or logs the error and throws.
        /// </summary>
        public static Hashtable SferaSettlementAdd(Cl_Sphere vrpSfera, Hashtable vrpData, ClE_DocCategories vrpCategories)
        {
            // Filled only on the success path after the number check; any earlier failure ends in
            // an exception, so a partly filled table is never returned.
            Hashtable x = new Hashtable();

            // xFinDokument is the new KP document, and xFinDokumentt holds one loaded document at
            // a time inside the row loop. Both start as null so that finally can tell which of
            // them were actually obtained.
            FinDokument xFinDokument = null, xFinDokumentt = null;
            FinRozliczenie xFinRozliczenie = null;
            FinManager xFinManager = null;

            try
            {
                #region comObj

                // The manager comes from the caller's Subiekt object, yet finally still passes it
                // to ReleaseObject on every exit path.
                xFinManager = vrpSfera.Subiekt.FinManager;

                #endregion

                int xsettlementCashRegister = 0;
                // A missing or null ms_cs_id converts to 0 because Convert.ToInt32(null) returns
                // 0, and that sends control to the device lookup below.
                xsettlementCashRegister = Convert.ToInt32(vrpData["ms_cs_id"]);
                if (xsettlementCashRegister == 0)
                {
                    SqlCommand xCheckCommand = new SqlCommand("sp_mob_UserCashRegisterIdGet");
                    xCheckCommand.CommandType = CommandType.StoredProcedure;
                    xCheckCommand.Connection = vrcConnection;

                    using (SqlCommand xCommandSQLCheck = xCheckCommand)
                    {
                        SqlParameter xdeviceIDParameter = new SqlParameter("@deviceid", System.Data.SqlDbType.VarChar);
                        xdeviceIDParameter.Direction = ParameterDirection.Input;
                        xdeviceIDParameter.Value = Convert.ToString(vrpData["deviceID"]);
                        xCommandSQLCheck.Parameters.Add(xdeviceIDParameter);
                        // ExecuteScalar returns null when the procedure yields no rows. Null is
                        // not DBNull.Value, so Convert.ToInt32(null) runs and leaves the register
                        // at 0, the same result as a DBNull value.
                        object xCashRegisterId = xCommandSQLCheck.ExecuteScalar();

                        if (xCashRegisterId != DBNull.Value)
                        { xsettlementCashRegister = Convert.ToInt32(xCashRegisterId); }
                    }
                }

                // The list command is only prepared here. It is executed after the KP document
                // exists, because each row it returns is settled against that document.
                SqlCommand xCommand = new SqlCommand("sp_mob_SettlementsList");
                xCommand.Connection = vrcConnection;
                xCommand.CommandType = System.Data.CommandType.StoredProcedure;

                using (SqlCommand xCommandSQL = xCommand)
                {
                    SqlParameter xmsIDParameter = new SqlParameter("@ms_id", System.Data.SqlDbType.Int);
                    xmsIDParameter.Value = Convert.ToInt32(vrpData["ms_id"]);

                    SqlParameter xdeviceIDParameter = new SqlParameter("@deviceID", System.Data.SqlDbType.VarChar);
                    xdeviceIDParameter.Value = Convert.ToString(vrpData["deviceID"]);

                    xCommandSQL.Parameters.Add(xmsIDParameter);
                    xCommandSQL.Parameters.Add(xdeviceIDParameter);

                    // A register id of 0 or below, from either source, stops the method before any
                    // document is created. The message says the user has no cash register
                    // assigned.
                    if (xsettlementCashRegister > 0)
                    {
                        xFinDokument = xFinManager.DodajDokumentKasowy(DokFinTypEnum.gtaDokFinTypKP, xsettlementCashRegister);
                    }
                    else
                    {
                        throw new Exception("Użytkownik nie ma przypisanej kasy.");
                    }

                    // ms_date arrives as a long and is converted by Cl_Converter before it becomes
                    // the document date.
                    xFinDokument.Data = Cl_Converter.ConvertLongToDateTime(Convert.ToInt64(vrpData["ms_date"]));

                    // Attaches ms_cu_id as the related object, using the gtaDokFinObiektKontrahent
                    // object type.
                    xFinDokument.ObiektPowiazanyWstaw(DokFinObiektTypEnum.gtaDokFinObiektKontrahent, Convert.ToInt32(vrpData["ms_cu_id"]));

                    // The initial amount comes straight from ms_val. The settlement amounts below
                    // are not compared with it here.
                    xFinDokument.WartoscPoczatkowaWaluta = Convert.ToDecimal(vrpData["ms_val"]);

                    // These are declared outside the loop. A row whose sb_nzf_id or sb_value is
                    // DBNull therefore reuses the previous row's id or value, and on the first row
                    // it keeps 0.
                    int xdocID = 0;
                    decimal xdocVal = 0;
                    string overSettlement = String.Empty;

                    using (SqlDataReader xReader = xCommandSQL.ExecuteReader())
                    {
                        while (xReader.Read())
                        {
                            if (xReader["sb_nzf_id"] != DBNull.Value)
                            {
                                xdocID = Convert.ToInt32(xReader["sb_nzf_id"]);
                            }
                            if (xReader["sb_value"] != DBNull.Value)
                            {
                                xdocVal = Convert.ToDecimal(xReader["sb_value"]);
                            }
                            // Each row's document is loaded through the same manager and cast to
                            // FinDokument before its current value is read.
                            xFinDokumentt = (FinDokument)xFinManager.Wczytaj(xdocID);

                            // Settles at most the loaded document's current value. With sb_value
                            // 150 and WartoscBiezaca 100, Rozlicz gets 100; with sb_value 80 it
                            // gets 80.
                            if (xFinDokumentt.WartoscBiezaca != 0)
                            {
                                if (xdocVal > xFinDokumentt.WartoscBiezaca)
                                {
                                    xFinRozliczenie = xFinDokument.Rozliczenia.Rozlicz(xFinDokumentt, xFinDokumentt.WartoscBiezaca);
                                }
                                else
                                {
                                    xFinRozliczenie = xFinDokument.Rozliczenia.Rozlicz(xFinDokumentt, xdocVal);
                                }
                            }
                            else
                            {
                                // A document whose current value is 0 is not settled. Its full
                                // number and the row value are collected instead, and each entry
                                // ends with a comma. Because of the #.## pattern, 150 formats as
                                // "150" and 12.5 as "12.5", while 0 formats as an empty string.
                                overSettlement += xFinDokumentt.NumerPelny + "(" + xdocVal.ToString("#.##") + "),";
                            }

                            // Both per-row objects are released and set to null at the end of each
                            // row. If a row throws partway through, finally sees at most that
                            // row's leftovers.
                            if (xFinDokumentt != null)
                            {
                                elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(xFinDokumentt);
                                xFinDokumentt = null;
                            }
                            if (xFinRozliczenie != null)
                            {
                                elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(xFinRozliczenie);
                                xFinRozliczenie = null;
                            }
                        }
                        // The title is generated only after all settlements are added. If any
                        // zero-value documents were met, " Nadpłata:" and the collected list are
                        // appended with the trailing comma kept, for example the generated title +
                        // " Nadpłata:NUMBER(150),".
                        xFinDokument.Tytulem = xFinDokument.GenerujTytul();
                        if (!String.IsNullOrEmpty(overSettlement))
                        {
                            xFinDokument.Tytulem = xFinDokument.Tytulem + " Nadpłata:" + overSettlement;
                        }
                        // A KP category of 0 in vrpCategories falls back to the id returned by
                        // GetCategoryId on the same connection.
                        if (vrpCategories.KP == 0)
                        {
                            xFinDokument.KategoriaId = GetCategoryId(vrcConnection);
                        }
                        else
                        {
                            xFinDokument.KategoriaId = vrpCategories.KP;
                        }
                        SqlCommand xCommandDevUser = new SqlCommand("sp_mob_DeviceUserGet");
                        xCommandDevUser.CommandType = CommandType.StoredProcedure;
                        xCommandDevUser.Connection = vrcConnection;

                        using (SqlCommand xCommandSQLDevUser = xCommandDevUser)
                        {
                            SqlParameter xdeviceIDUParameter = new SqlParameter("@device_id", System.Data.SqlDbType.VarChar);
                            xdeviceIDUParameter.Direction = ParameterDirection.Input;
                            xdeviceIDUParameter.Value = Convert.ToString(vrpData["deviceID"]);
                            xCommandSQLDevUser.Parameters.Add(xdeviceIDUParameter);

                            // Convert.ToString turns both a null and a DBNull scalar into an empty
                            // string. An unknown device therefore leaves the issuer blank instead
                            // of failing.
                            xFinDokument.Wystawil = Convert.ToString(xCommandSQLDevUser.ExecuteScalar());
                        }

                        // Numer is read only after Zapisz, so the check below uses the number held
                        // by the saved document.
                        xFinDokument.Zapisz();

                        // DocumentNumberCheck receives the device's full number string and the
                        // saved document's Numer as an int. Its result alone decides whether the
                        // document is recorded or deleted.
                        if (DocumentNumberCheck(Convert.ToString(vrpData["ms_nrful"]), Convert.ToInt32(xFinDokument.Numer)))
                        {

                            // The history row links the device, the saved document id, the mobile
                            // record ms_id and ms_timestamp, and doc_type is always 99 in this
                            // method. ms_id and ms_timestamp are passed as raw Hashtable values,
                            // without conversion.
                            SqlCommand xCommandHis = new SqlCommand("sp_mob_DocumentHistoryAdd");
                            xCommandHis.CommandType = CommandType.StoredProcedure;
                            xCommandHis.Connection = vrcConnection;

                            using (SqlCommand xCommandSQLHis = xCommandHis)
                            {
                                SqlParameter xDeviceIdParameter = new SqlParameter("@device_id", System.Data.SqlDbType.VarChar);
                                xDeviceIdParameter.Direction = ParameterDirection.Input;
                                xDeviceIdParameter.Value = Convert.ToString(vrpData["deviceID"]);


                                SqlParameter xdocIdParameter = new SqlParameter("@dok_id", System.Data.SqlDbType.Int);
                                xdocIdParameter.Direction = ParameterDirection.Input;
                                xdocIdParameter.Value = xFinDokument.Identyfikator;

                                SqlParameter xIoIdParameter = new SqlParameter("@io_id", System.Data.SqlDbType.Int);
                                xIoIdParameter.Direction = ParameterDirection.Input;
                                xIoIdParameter.Value = vrpData["ms_id"];

                                SqlParameter xDocTypeParameter = new SqlParameter("@doc_type", System.Data.SqlDbType.Int);
                                xDocTypeParameter.Value = 99;

                                SqlParameter xTimestamp = new SqlParameter("@mobtimestamp", System.Data.SqlDbType.BigInt);
                                xTimestamp.Value = vrpData["ms_timestamp"];

                                xCommandSQLHis.Parameters.Add(xDeviceIdParameter);
                                xCommandSQLHis.Parameters.Add(xdocIdParameter);
                                xCommandSQLHis.Parameters.Add(xIoIdParameter);
                                xCommandSQLHis.Parameters.Add(xDocTypeParameter);
                                xCommandSQLHis.Parameters.Add(xTimestamp);

                                xCommandSQLHis.ExecuteNonQuery();
                            }
                            // The buffered settlement is removed only after the history row is
                            // written. If the history call throws, the buffer entry stays in
                            // place.
                            SqlCommand xCommandRem = new SqlCommand("sp_mob_SettlementsBufferRemove");
                            xCommandRem.CommandType = CommandType.StoredProcedure;
                            xCommandRem.Connection = vrcConnection;

                            using (SqlCommand xCommandSQLRem = xCommandRem)
                            {
                                SqlParameter xIndexIdParameter = new SqlParameter("@ms_id", System.Data.SqlDbType.Int);
                   
                                xIndexIdParameter.Value = Convert.ToInt32(vrpData["ms_id"]);

                                SqlParameter xdeviceIDRemParameter = new SqlParameter("@deviceID", System.Data.SqlDbType.VarChar);
                                xdeviceIDRemParameter.Value = Convert.ToString(vrpData["deviceID"]);

                                xCommandSQLRem.Parameters.Add(xIndexIdParameter);
                                xCommandSQLRem.Parameters.Add(xdeviceIDRemParameter);

                                xCommandSQLRem.ExecuteNonQuery();
                            }
                            // Hashtable.Add throws on a duplicate key, which cannot happen here
                            // because the table is new and each key is added once.
                            x.Add("ms_id", vrpData["ms_id"]);
                            x.Add("ms_nrful", xFinDokument.NumerPelny);
                            x.Add("ms_sysid", xFinDokument.Identyfikator);
                        }
                        else
                        {
                            // On a number mismatch, the document that was already saved is deleted
                            // with Usun(false) and released before the exception leaves, so
                            // finally finds xFinDokument null. No history row is written and the
                            // buffered settlement is not removed.
                            string message = $"Nie można dodać dokumentu z powodu zaburzenia numeracji." +
                           $"{Environment.NewLine}Numer dokumentu inMobilus: {Convert.ToString(vrpData["ms_nrful"])}" +
                           $"{Environment.NewLine}Numer dokumentu w systemie: {xFinDokument.NumerPelny}" +
                           $"{Environment.NewLine}Proszę zgłosić się do firmy w celu poprawy w systemie sprzedaży.";
                            xFinDokument.Usun(false);
                            if (xFinDokument != null)
                            {
                               
                                    elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(xFinDokument);
                                    xFinDokument = null;
                               
                            }
                            throw new Exception(message);
                            
                        }
                    }
                    return x;

                }
            }
            catch (Exception ex)
            {
                // Every failure is logged twice, once as a diagnostic event and once through
                // Cl_ErrorLog, and then rethrown to the caller.
                Cl_Diagnostics.LogEvent("Wychodzimy z dodawania settlement catch", vrcDiagnostics);
                Cl_ErrorLog.LogError(ex, false);
                throw ex;
            }
            finally
            {
                // Releases whatever is still held. On success that is the saved KP document and
                // the manager; on failure it can also be a per-row document or settlement left by
                // a row that threw.
                if (xFinDokument != null)
                {
                    
                        elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(xFinDokument);
                        xFinDokument = null;
                    
                }
                if (xFinDokumentt != null)
                {
                    
                        elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(xFinDokumentt);
                        xFinDokumentt = null;
                    
                }

                if (xFinRozliczenie != null)
                {
                   
                        elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(xFinRozliczenie);
                        xFinRozliczenie = null;
                    
                }

                // The manager is released on every path, including success, even though it was
                // taken from vrpSfera.
                if (xFinManager != null)
                {
                  
                        elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(xFinManager);
                        xFinManager = null;
                    
                }

                
                
            }
        }

        /// <summary>
        /// Runs the same steps as SferaSettlementAdd, but takes the manager directly from
        /// vrpNavireo. The returned table carries only ms_id and ms_nrful, without ms_sysid.
        /// </summary>
        public static Hashtable NavireoSettlementAdd(Navireo vrpNavireo, Hashtable vrpData, ClE_DocCategories vrpCategories)
        {
            Hashtable x = new Hashtable();

            FinDokument xFinDokument = null, xFinDokumentt = null;
            FinRozliczenie xFinRozliczenie = null;
            FinManager xFinManager = null;

            try
            {
                #region comObj

                // As in the Sfera path, this manager is still passed to ReleaseObject in finally.
                xFinManager = vrpNavireo.FinManager;

                #endregion

                int xsettlementCashRegister = 0;
                xsettlementCashRegister = Convert.ToInt32(vrpData["ms_cs_id"]);
                // The same fallback applies: a null or missing ms_cs_id converts to 0, and a
                // DBNull or empty lookup result leaves it at 0.
                if (xsettlementCashRegister == 0)
                {
                    SqlCommand xCheckCommand = new SqlCommand("sp_mob_UserCashRegisterIdGet");
                    xCheckCommand.CommandType = CommandType.StoredProcedure;
                    xCheckCommand.Connection = vrcConnection;

                    using (SqlCommand xCommandSQLCheck = xCheckCommand)
                    {
                        SqlParameter xdeviceIDParameter = new SqlParameter("@deviceid", System.Data.SqlDbType.VarChar);
                        xdeviceIDParameter.Direction = ParameterDirection.Input;
                        xdeviceIDParameter.Value = Convert.ToString(vrpData["deviceID"]);
                        xCommandSQLCheck.Parameters.Add(xdeviceIDParameter);
                        object xCashRegisterId = xCommandSQLCheck.ExecuteScalar();

                        if (xCashRegisterId != DBNull.Value)
                        { xsettlementCashRegister = Convert.ToInt32(xCashRegisterId); }
                    }
                }

                SqlCommand xCommand = new SqlCommand("sp_mob_SettlementsList");
                xCommand.Connection = vrcConnection;
                xCommand.CommandType = System.Data.CommandType.StoredProcedure;

                using (SqlCommand xCommandSQL = xCommand)
                {
                    SqlParameter xmsIDParameter = new SqlParameter("@ms_id", System.Data.SqlDbType.Int);
                    xmsIDParameter.Value = Convert.ToInt32(vrpData["ms_id"]);

                    SqlParameter xdeviceIDParameter = new SqlParameter("@deviceID", System.Data.SqlDbType.VarChar);
                    xdeviceIDParameter.Value = Convert.ToString(vrpData["deviceID"]);

                    xCommandSQL.Parameters.Add(xmsIDParameter);
                    xCommandSQL.Parameters.Add(xdeviceIDParameter);

                    // No KP document is created unless a positive register id was found; otherwise
                    // the same exception is thrown.
                    if (xsettlementCashRegister > 0)
                    {
                        xFinDokument = xFinManager.DodajDokumentKasowy(DokFinTypEnum.gtaDokFinTypKP, xsettlementCashRegister);
                    }
                    else
                    {
                        throw new Exception("Użytkownik nie ma przypisanej kasy.");
                    }

                    xFinDokument.Data = Cl_Converter.ConvertLongToDateTime(Convert.ToInt64(vrpData["ms_date"]));

                    xFinDokument.ObiektPowiazanyWstaw(DokFinObiektTypEnum.gtaDokFinObiektKontrahent, Convert.ToInt32(vrpData["ms_cu_id"]));

                    xFinDokument.WartoscPoczatkowaWaluta = Convert.ToDecimal(vrpData["ms_val"]);

                    // These carry over between rows exactly as in the Sfera path, so DBNull
                    // columns reuse the previous row's id or value.
                    int xdocID = 0;
                    decimal xdocVal = 0;
                    string overSettlement = String.Empty;

                    using (SqlDataReader xReader = xCommandSQL.ExecuteReader())
                    {
                        while (xReader.Read())
                        {
                            if (xReader["sb_nzf_id"] != DBNull.Value)
                            {
                                xdocID = Convert.ToInt32(xReader["sb_nzf_id"]);
                            }
                            if (xReader["sb_value"] != DBNull.Value)
                            {
                                xdocVal = Convert.ToDecimal(xReader["sb_value"]);
                            }
                            xFinDokumentt = (FinDokument)xFinManager.Wczytaj(xdocID);

                            // Caps the settled amount at the document's current value. Zero-value
                            // documents are only listed for the overpayment note in the title.
                            if (xFinDokumentt.WartoscBiezaca != 0)
                            {
                                if (xdocVal > xFinDokumentt.WartoscBiezaca)
                                {
                                    xFinRozliczenie = xFinDokument.Rozliczenia.Rozlicz(xFinDokumentt, xFinDokumentt.WartoscBiezaca);
                                }
                                else
                                {
                                    xFinRozliczenie = xFinDokument.Rozliczenia.Rozlicz(xFinDokumentt, xdocVal);
                                }
                            }
                            else
                            {
                                // Same #.## formatting as above, so a row value of 0 appears as an
                                // empty pair of brackets.
                                overSettlement += xFinDokumentt.NumerPelny + "(" + xdocVal.ToString("#.##") + "),";
                            }

                            if (xFinDokumentt != null)
                            {
                                elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(xFinDokumentt);
                                xFinDokumentt = null;
                            }
                            if (xFinRozliczenie != null)
                            {
                                elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(xFinRozliczenie);
                                xFinRozliczenie = null;
                            }
                        }

                        // The title is built only after every row has been processed, so the
                        // appended overpayment list covers all rows.
                        xFinDokument.Tytulem = xFinDokument.GenerujTytul();
                        if (!String.IsNullOrEmpty(overSettlement))
                        {
                            xFinDokument.Tytulem = xFinDokument.Tytulem + " Nadpłata:" + overSettlement;
                        }
                        if (vrpCategories.KP == 0)
                        {
                            xFinDokument.KategoriaId = GetCategoryId(vrcConnection);
                        }
                        else
                        {
                            xFinDokument.KategoriaId = vrpCategories.KP;
                        }
                        SqlCommand xCommandDevUser = new SqlCommand("sp_mob_DeviceUserGet");
                        xCommandDevUser.CommandType = CommandType.StoredProcedure;
                        xCommandDevUser.Connection = vrcConnection;

                        using (SqlCommand xCommandSQLDevUser = xCommandDevUser)
                        {
                            SqlParameter xdeviceIDUParameter = new SqlParameter("@device_id", System.Data.SqlDbType.VarChar);
                            xdeviceIDUParameter.Direction = ParameterDirection.Input;
                            xdeviceIDUParameter.Value = Convert.ToString(vrpData["deviceID"]);
                            xCommandSQLDevUser.Parameters.Add(xdeviceIDUParameter);

                            xFinDokument.Wystawil = Convert.ToString(xCommandSQLDevUser.ExecuteScalar());
                        }

                        // The save has to come before the number check, because Numer is read from
                        // the saved document.
                        xFinDokument.Zapisz();

                        // The same decision point as in the Sfera path: a true result records
                        // history and clears the buffer, and a false result deletes the saved
                        // document.
                        if (DocumentNumberCheck(Convert.ToString(vrpData["ms_nrful"]), Convert.ToInt32(xFinDokument.Numer)))
                        {

                            SqlCommand xCommandHis = new SqlCommand("sp_mob_DocumentHistoryAdd");
                            xCommandHis.CommandType = CommandType.StoredProcedure;
                            xCommandHis.Connection = vrcConnection;

                            using (SqlCommand xCommandSQLHis = xCommandHis)
                            {
                                SqlParameter xDeviceIdParameter = new SqlParameter("@device_id", System.Data.SqlDbType.VarChar);
                                xDeviceIdParameter.Direction = ParameterDirection.Input;
                                xDeviceIdParameter.Value = Convert.ToString(vrpData["deviceID"]);


                                SqlParameter xdocIdParameter = new SqlParameter("@dok_id", System.Data.SqlDbType.Int);
                                xdocIdParameter.Direction = ParameterDirection.Input;
                                xdocIdParameter.Value = xFinDokument.Identyfikator;

                                SqlParameter xIoIdParameter = new SqlParameter("@io_id", System.Data.SqlDbType.Int);
                                xIoIdParameter.Direction = ParameterDirection.Input;
                                xIoIdParameter.Value = vrpData["ms_id"];

                                SqlParameter xDocTypeParameter = new SqlParameter("@doc_type", System.Data.SqlDbType.Int);
                                xDocTypeParameter.Value = 99;

                                SqlParameter xTimestamp = new SqlParameter("@mobtimestamp", System.Data.SqlDbType.BigInt);
                                xTimestamp.Value = vrpData["ms_timestamp"];

                                xCommandSQLHis.Parameters.Add(xDeviceIdParameter);
                                xCommandSQLHis.Parameters.Add(xdocIdParameter);
                                xCommandSQLHis.Parameters.Add(xIoIdParameter);
                                xCommandSQLHis.Parameters.Add(xDocTypeParameter);
                                xCommandSQLHis.Parameters.Add(xTimestamp);

                                xCommandSQLHis.ExecuteNonQuery();
                            }
                            // Removal runs only after history has been written successfully.
                            SqlCommand xCommandRem = new SqlCommand("sp_mob_SettlementsBufferRemove");
                            xCommandRem.CommandType = CommandType.StoredProcedure;
                            xCommandRem.Connection = vrcConnection;

                            using (SqlCommand xCommandSQLRem = xCommandRem)
                            {
                                SqlParameter xIndexIdParameter = new SqlParameter("@ms_id", System.Data.SqlDbType.Int);

                                xIndexIdParameter.Value = Convert.ToInt32(vrpData["ms_id"]);

                                SqlParameter xdeviceIDRemParameter = new SqlParameter("@deviceID", System.Data.SqlDbType.VarChar);
                                xdeviceIDRemParameter.Value = Convert.ToString(vrpData["deviceID"]);

                                xCommandSQLRem.Parameters.Add(xIndexIdParameter);
                                xCommandSQLRem.Parameters.Add(xdeviceIDRemParameter);

                                xCommandSQLRem.ExecuteNonQuery();
                            }
                            x.Add("ms_id", vrpData["ms_id"]);
                            x.Add("ms_nrful", xFinDokument.NumerPelny);
                        }
                        else
                        {
                            // The saved document is deleted and released before the exception
                            // escapes, and the buffered settlement remains.
                            string message = $"Nie można dodać dokumentu z powodu zaburzenia numeracji." +
                           $"{Environment.NewLine}Numer dokumentu inMobilus: {Convert.ToString(vrpData["ms_nrful"])}" +
                           $"{Environment.NewLine}Numer dokumentu w systemie: {xFinDokument.NumerPelny}" +
                           $"{Environment.NewLine}Proszę zgłosić się do firmy w celu poprawy w systemie sprzedaży.";
                            xFinDokument.Usun(false);
                            if (xFinDokument != null)
                            {

                                elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(xFinDokument);
                                xFinDokument = null;

                            }
                            throw new Exception(message);

                        }
                    }
                    return x;

                }
            }
            catch (Exception ex)
            {
                // The error is logged the same way as in the Sfera path and then rethrown.
                Cl_Diagnostics.LogEvent("Wychodzimy z dodawania settlement catch", vrcDiagnostics);
                Cl_ErrorLog.LogError(ex, false);
                throw ex;
            }
            finally
            {
                // The same cleanup applies: each local COM reference that is still non-null,
                // including the manager taken from vrpNavireo, is released.
                if (xFinDokument != null)
                {
                   
                        elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(xFinDokument);
                        xFinDokument = null;
                    
                }
                if (xFinDokumentt != null)
                {
                    
                        elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(xFinDokumentt);
                        xFinDokumentt = null;
                    
                }

                if (xFinRozliczenie != null)
                {
                    
                        elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(xFinRozliczenie);
                        xFinRozliczenie = null;
                    
                }

                if (xFinManager != null)
                {
                  
                        elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(xFinManager);
                        xFinManager = null;
                    
                }

                
            }
        }
        #endregion

        /// <summary>
        /// Returns the default category id from sp_mob_DocumentCategoryGet on the given connection,
        /// which must be open. If there are no rows, Convert.ToInt32(null) returns 0; a DBNull
        /// scalar makes Convert.ToInt32 throw InvalidCastException.
        /// </summary>
        public static int GetCategoryId(SqlConnection vrpConnection)
        {
            SqlCommand xCategory = new SqlCommand("sp_mob_DocumentCategoryGet");
            xCategory.Connection = vrpConnection;
            xCategory.CommandType = CommandType.StoredProcedure;

            using (SqlCommand xCommandCategorySQL = xCategory)
            {
                return Convert.ToInt32(xCommandCategorySQL.ExecuteScalar());
            }
        }


    }
}
