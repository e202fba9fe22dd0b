/*
 * Manages print layouts stored in SQL Server, using stored procedures and plain queries. The
 * static methods list layouts assigned to a user or to a device, list all layouts and look up a
 * device's user. They also add or remove assignments through one edit procedure switched by a
 * delete flag. The instance methods work against an I_PrintPattern view: IsPrintLayoutCorrect
 * validates its fields and calls CheckPrintLaoutInDatabase, SavePrintLayoutToDatabase stores them
 * with the file read from PatternPath, and LoadDatasToFillForm fills them for editing. A marker
 * text that LoadDatasToFillForm places in PatternPath tells the save step to send a placeholder
 * instead of a file. Each database method opens its own connection and passes any exception on.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows;
using System.Windows.Documents;
using System.IO;
using telsaVan.Utilities;
using telsaVan.Entity;
using telsaVan.Interface;

namespace telsaVan.Business
{
    /// <summary>
    /// Klasa odpowiedzialna za zarządzanie wzorcami wydruków z poziomu narzedzia administracyjnego.
    /// </summary>
    class ClM_PrintLayout : Cl_Common
    {
        /// <summary>
        /// The form whose fields the instance methods read and fill; the static methods do not use
        /// it.
        /// </summary>
        readonly I_PrintPattern vrcView;

        public ClM_PrintLayout(I_PrintPattern vrpView)
        {
            vrcView = vrpView;
        }

        #region UserLayoutsList - Wypisywanie listy wzorce wydruków dla danego użytkownika

        internal static List<ClE_PrintLayout> UserLayoutsList(int vrpUserId)
        {
            using (SqlConnection lvrCon = new SqlConnection(Cl_Common.GetConnectionString()))
            {
                try
                {
                    lvrCon.Open();
                    using (SqlCommand lvrCommand = new SqlCommand("sp_mob_UserPrintLayoutsList") { CommandType = CommandType.StoredProcedure, Connection = lvrCon})
                    {
                        SqlParameter lvrId = new SqlParameter("@id", SqlDbType.Int) { Value = vrpUserId };
                        SqlParameter lvrIsUser = new SqlParameter("@isUser", SqlDbType.Bit) { Value = 1 };
                        lvrCommand.Parameters.Add(lvrId);
                        lvrCommand.Parameters.Add(lvrIsUser);
                        var lvrList = new List<ClE_PrintLayout>();

                        using (SqlDataReader lvrReader = lvrCommand.ExecuteReader())
                        {
                            while (lvrReader.Read())
                            {
                                ClE_PrintLayout lvrEntity = new ClE_PrintLayout();

                                // Each column is checked for DBNull first, because Convert.ToInt32
                                // and Convert.ToInt16 throw InvalidCastException on DBNull.
                                if (lvrReader["pl_id"] != DBNull.Value)
                                {
                                    lvrEntity.Id = Convert.ToInt32(lvrReader["pl_id"]);
                                }

                                if (lvrReader["pl_name"] != DBNull.Value)
                                {
                                    lvrEntity.Name = Convert.ToString(lvrReader["pl_name"]);
                                }

                                if (lvrReader["pl_type"] != DBNull.Value)
                                {
                                    lvrEntity.Type = Convert.ToInt16(lvrReader["pl_type"]);
                                }

                                if (lvrReader["pu_id"] != DBNull.Value)
                                {
                                    lvrEntity.PrintUserId = Convert.ToInt32(lvrReader["pu_id"]);
                                }

                                lvrList.Add(lvrEntity);
                            }
                        }

                        return lvrList;
                    }
                }
                catch
                {
                    // The catch only rethrows; the using block still closes the connection on the
                    // way out.
                    throw;
                }
            }
        }
        #endregion

        #region DeviceLayoutsList - Wypisywanie listy wzorce wydruków dla danego urządzenia

        internal static List<ClE_PrintLayout> DeviceLayoutsList(int vrpDeviceId)
        {
            using (SqlConnection lvrCon = new SqlConnection(Cl_Common.GetConnectionString()))
            {
                try
                {
                    lvrCon.Open();
                    using (SqlCommand lvrCommand = new SqlCommand("sp_mob_UserPrintLayoutsList") { CommandType = CommandType.StoredProcedure, Connection = lvrCon})
                    {
                        SqlParameter lvrId = new SqlParameter("@id", SqlDbType.Int) { Value = vrpDeviceId };
                        SqlParameter lvrIsUser = new SqlParameter("@isUser", SqlDbType.Bit) { Value = 0 };
                        lvrCommand.Parameters.Add(lvrId);
                        lvrCommand.Parameters.Add(lvrIsUser);
                        var lvrList = new List<ClE_PrintLayout>();

                        using (SqlDataReader lvrReader = lvrCommand.ExecuteReader())
                        {
                            while (lvrReader.Read())
                            {
                                ClE_PrintLayout lvrEntity = new ClE_PrintLayout();

                                if (lvrReader["pl_id"] != DBNull.Value)
                                {
                                    lvrEntity.Id = Convert.ToInt32(lvrReader["pl_id"]);
                                }

                                if (lvrReader["pl_name"] != DBNull.Value)
                                {
                                    lvrEntity.Name = Convert.ToString(lvrReader["pl_name"]);
                                }

                                if (lvrReader["pl_type"] != DBNull.Value)
                                {
                                    lvrEntity.Type = Convert.ToInt16(lvrReader["pl_type"]);
                                }

                                if (lvrReader["pu_id"] != DBNull.Value)
                                {
                                    lvrEntity.PrintUserId = Convert.ToInt32(lvrReader["pu_id"]);
                                }

                                lvrList.Add(lvrEntity);
                            }
                        }

                        return lvrList;
                    }
                }
                catch
                {
                    throw;
                }
            }
        }
        #endregion

        #region PrintLayoutsList - Wypisywanie listy wzorce wydruków z bazy

        /// <summary>
        /// Reads every row of tb_mob_printLayout without a filter. The query selects no pu_id, so
        /// PrintUserId stays at its default on every entity.
        /// </summary>
        internal static List<ClE_PrintLayout> PrintLayoutsList()
        {
            using (SqlConnection lvrCon = new SqlConnection(Cl_Common.GetConnectionString()))
            {
                try
                {
                    lvrCon.Open();

                    using (SqlCommand lvrCommand = new SqlCommand("SELECT pl_id, pl_name, pl_type FROM tb_mob_printLayout") { CommandType = CommandType.Text, Connection = lvrCon })
                    {
                        var lvrList = new List<ClE_PrintLayout>();

                        using (SqlDataReader lvrReader = lvrCommand.ExecuteReader())
                        {
                            while (lvrReader.Read())
                            {
                                ClE_PrintLayout lvrEntity = new ClE_PrintLayout();

                                if (lvrReader["pl_id"] != DBNull.Value)
                                {
                                    lvrEntity.Id = Convert.ToInt32(lvrReader["pl_id"]);
                                }

                                if (lvrReader["pl_name"] != DBNull.Value)
                                {
                                    lvrEntity.Name = Convert.ToString(lvrReader["pl_name"]);
                                }

                                if (lvrReader["pl_type"] != DBNull.Value)
                                {
                                    lvrEntity.Type = Convert.ToInt16(lvrReader["pl_type"]);
                                }

                                lvrList.Add(lvrEntity);
                            }
                        }

                        return lvrList;
                    }
                }
                catch
                {
                    throw;
                }
            }
        }
        #endregion

        #region UserIdGet - Pobranie ID użytkownika dla danego urządzenia

        /// <summary>
        /// Returns the user assigned to a device. When no device row matches, ExecuteScalar yields
        /// null and Convert.ToInt32 turns it into 0. A matching row whose de_us_id is NULL yields
        /// DBNull, which Convert.ToInt32 rejects with InvalidCastException.
        /// </summary>
        internal static int UserIdGet(int vrpDeviceID)
        {
            using (SqlConnection lvrCon = new SqlConnection(Cl_Common.GetConnectionString()))
            {
                try
                {
                    lvrCon.Open();

                    using (SqlCommand lvrCommand = new SqlCommand("SELECT de_us_id FROM tb_mob_device WHERE de_id = @de_id") { CommandType = CommandType.Text, Connection = lvrCon })
                    {
                        lvrCommand.Parameters.Add(new SqlParameter("@de_id", SqlDbType.Int) { Value = vrpDeviceID });
                        return Convert.ToInt32(lvrCommand.ExecuteScalar());
                    }
                }
                catch
                {
                    throw;
                }
            }
        }
        #endregion

        internal static void AddPrintLayouts(List<ClE_PrintLayout> vrpLayoutsToAdd)
        {
            using (SqlConnection lvrCon = new SqlConnection(Cl_Common.GetConnectionString()))
            {
                try
                {
                    lvrCon.Open();
                    using (SqlCommand lvrCommand = new SqlCommand("sp_mob_PrintLayoutUserEdit") { CommandType = CommandType.StoredProcedure, Connection = lvrCon })
                    {
                        SqlParameter lvrPlId = new SqlParameter("@pl_id", SqlDbType.Int);
                        SqlParameter lvrUsId = new SqlParameter("@us_id", SqlDbType.Int);
                        SqlParameter lvrPuId = new SqlParameter("@pu_id", SqlDbType.Int);
                        SqlParameter lvrDelete = new SqlParameter("@delete", SqlDbType.Bit) { Value = 0 };
                        lvrCommand.Parameters.Add(lvrPlId);
                        lvrCommand.Parameters.Add(lvrUsId);
                        lvrCommand.Parameters.Add(lvrPuId);
                        lvrCommand.Parameters.Add(lvrDelete);

                        // The same command and parameter objects are reused, and only their values
                        // change per item. The calls are not wrapped in a transaction, so an
                        // exception stops the loop and calls already made stay applied.
                        foreach (var elem in vrpLayoutsToAdd)
                        {
                            lvrPlId.Value = elem.Id;
                            lvrUsId.Value = elem.UserID;
                            lvrPuId.Value = elem.PrintUserId;

                            lvrCommand.ExecuteNonQuery();
                        }
                    }
                }
                catch
                {
                    throw;
                }
            }
        }

        internal static void DeletePrintLayouts(List<ClE_PrintLayout> vrpLayoutsToDelete)
        {
            using (SqlConnection lvrCon = new SqlConnection(Cl_Common.GetConnectionString()))
            {
                try
                {
                    lvrCon.Open();
                    using (SqlCommand lvrCommand = new SqlCommand("sp_mob_PrintLayoutUserEdit") { CommandType = CommandType.StoredProcedure, Connection = lvrCon })
                    {
                        SqlParameter lvrPlId = new SqlParameter("@pl_id", SqlDbType.Int);
                        SqlParameter lvrUsId = new SqlParameter("@us_id", SqlDbType.Int);
                        SqlParameter lvrPuId = new SqlParameter("@pu_id", SqlDbType.Int);
                        SqlParameter lvrDelete = new SqlParameter("@delete", SqlDbType.Bit) { Value = 1 };
                        lvrCommand.Parameters.Add(lvrPlId);
                        lvrCommand.Parameters.Add(lvrUsId);
                        lvrCommand.Parameters.Add(lvrPuId);
                        lvrCommand.Parameters.Add(lvrDelete);

                        foreach (var elem in vrpLayoutsToDelete)
                        {
                            lvrPlId.Value = elem.Id;
                            lvrUsId.Value = elem.UserID;
                            lvrPuId.Value = elem.PrintUserId;

                            lvrCommand.ExecuteNonQuery();
                        }
                    }
                }
                catch
                {
                    throw;
                }
            }
        }
       
        #region Metody sprawdzające

        /// <summary>
        /// Checks the form in a fixed order and stops at the first failure, showing one
        /// informational dialog for it and returning false. The order is: name non-empty, name at
        /// most 100 characters, type non-zero, path non-empty, and then no existing layout with
        /// that name.
        /// </summary>
        internal bool IsPrintLayoutCorrect()
        {
            var lvrCorrect = false;
            if (vrcView.PatternName != string.Empty)
            {
                // A name of exactly 100 characters is accepted; 101 fails.
                if (vrcView.PatternName.Length > 100)
                {
                    W_Dialog lvrDialog = new W_Dialog(E_DialogType.Info, "Podana nazwa jest zbyt długa. Maksymalna dłgość pola nazwa to 100 znaków.", "Komunikat");
                    lvrDialog.ShowDialog();
                }
                else
                {
                    if (vrcView.PatternType != 0)
                    {
                        // After LoadDatasToFillForm the path holds the marker text. An edit of a
                        // layout already stored therefore passes this test without a file being
                        // chosen.
                        if (vrcView.PatternPath != string.Empty)
                        {
                            // The database is queried only when all the local checks have passed.
                            if (!CheckPrintLaoutInDatabase(vrcView.PatternName))
                            {
                                lvrCorrect = true;
                            }
                            else
                            {
                                W_Dialog lvrDialog = new W_Dialog(E_DialogType.Info, "Wzorzec wydruku o podanej nazwie istnieje już w bazie danych.", "Komunikat");
                                lvrDialog.ShowDialog();
                            }
                        }
                        else
                        {
                            W_Dialog lvrDialog = new W_Dialog(E_DialogType.Info, "Musisz wybrać ścieżkę do pliku.", "Komunikat");
                            lvrDialog.ShowDialog();
                        }

                    }
                    else
                    {
                        W_Dialog lvrDialog = new W_Dialog(E_DialogType.Info, "Musisz wybrać typ wzorca.", "Komunikat");
                        lvrDialog.ShowDialog();
                    }
                }
            }
            else
            {
                W_Dialog lvrDialog = new W_Dialog(E_DialogType.Info, "Musisz wpisać nazwę.", "Komunikat");
                lvrDialog.ShowDialog();
            }

            return lvrCorrect;
        }

        #endregion

        internal void SavePrintLayoutToDatabase(int vrlIsEdit)
        {
            using (SqlConnection lvrCon = new SqlConnection(Cl_Common.GetConnectionString()))
            {
                try
                {
                    lvrCon.Open();

                    byte[] lvrBinFile;
                    // The marker is the exact string that LoadDatasToFillForm places in
                    // PatternPath. Any other value is treated as a file path and read whole, so a
                    // missing file throws here before the procedure is called.
                    if (vrcView.PatternPath != "Edycja dla pliku w bazie danych")
                    {
                        lvrBinFile = ConvertPathToBinaryFile(vrcView.PatternPath);
                    }
                    else
                    {
                        // A one-byte placeholder is sent instead of file content, together with
                        // @isEdit = 2.
                        lvrBinFile = new Byte[1];
                        vrlIsEdit = 2;
                    }
                    
                    using (SqlCommand lvrCommand = new SqlCommand("sp_mob_PrintLayoutSave") { CommandType = CommandType.StoredProcedure, Connection = lvrCon })
                    {
                        SqlParameter lvrIsEdit = new SqlParameter("@isEdit", SqlDbType.Int) { Direction = ParameterDirection.Input, Value = vrlIsEdit };
                        SqlParameter lvrName = new SqlParameter("@pl_name", SqlDbType.VarChar) { Direction = ParameterDirection.Input, Value = vrcView.PatternName };
                        SqlParameter lvrType = new SqlParameter("@pl_type", SqlDbType.SmallInt) { Direction = ParameterDirection.Input, Value = vrcView.PatternType };
                        // The VarBinary size is set to the array length, which is 1 for the
                        // placeholder.
                        SqlParameter lvrFile = new SqlParameter("@file", SqlDbType.VarBinary, lvrBinFile.Length) { Direction = ParameterDirection.Input, Value = lvrBinFile };
                        // PatternID is sent in every mode, whatever value the caller passed for
                        // vrlIsEdit.
                        SqlParameter lvrId = new SqlParameter("@pl_id", SqlDbType.Int) { Direction = ParameterDirection.Input, Value = vrcView.PatternID };

                        lvrCommand.Parameters.Add(lvrIsEdit);
                        lvrCommand.Parameters.Add(lvrName);
                        lvrCommand.Parameters.Add(lvrType);
                        lvrCommand.Parameters.Add(lvrFile);
                        lvrCommand.Parameters.Add(lvrId);

                        lvrCommand.ExecuteNonQuery();
                    }

                    W_Dialog lvrDialog = new W_Dialog(E_DialogType.Info, "Wzorzec wydruku został poprawnie zapisany do bazy danych.", "Komunikat");
                    lvrDialog.ShowDialog();
                   
                }
                catch
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Returns true when sp_mob_PrintLayoutByNameGet yields a row whose pl_id is non-null. The
        /// current PatternID is sent along with the name.
        /// </summary>
        internal bool CheckPrintLaoutInDatabase(string vrpName)
        {
            using (SqlConnection lvrCon = new SqlConnection(Cl_Common.GetConnectionString()))
            {
                try
                {
                    lvrCon.Open();
                    using (SqlCommand lvrCommand = new SqlCommand("sp_mob_PrintLayoutByNameGet") { CommandType = CommandType.StoredProcedure, Connection = lvrCon })
                    {
                        SqlParameter lvrName = new SqlParameter("@pl_name", SqlDbType.VarChar) { Direction = ParameterDirection.Input, Value = vrpName };
                        SqlParameter lvrId = new SqlParameter("@pl_id", SqlDbType.Int) { Direction = ParameterDirection.Input, Value = vrcView.PatternID };
                        lvrCommand.Parameters.Add(lvrName);
                        lvrCommand.Parameters.Add(lvrId);
                        using (SqlDataReader lvrReader = lvrCommand.ExecuteReader())
                        {
                            while (lvrReader.Read())
                            {
                                // Only the first row is examined; the return leaves the loop at
                                // once.
                                return lvrReader["pl_id"] != DBNull.Value;
                            }
                        }
                    }
                }
                catch
                {
                    throw;
                }
            }

            // Reached when the procedure returns no rows.
            return false;
        }

        /// <summary>
        /// Reads the whole file into one array, sizing the read by the stream length cast to Int32.
        /// Open and read errors are left to the caller.
        /// </summary>
        internal static byte[] ConvertPathToBinaryFile(string vrpFilePath)
        {
            byte[] binaryFile;
            
            using (FileStream streamF = new FileStream(vrpFilePath, FileMode.Open, FileAccess.Read))
            {
                using (BinaryReader binaryReader = new BinaryReader(streamF))
                {
                    binaryFile = binaryReader.ReadBytes((Int32)streamF.Length);
                }
            }

            return binaryFile;
        }

        /// <summary>
        /// Fills the form from sp_mob_PrintLayoutByIdGet for the current PatternID. Each non-null
        /// column overwrites its field, so with several rows the last one wins, and with no rows
        /// the form keeps its values.
        /// </summary>
        internal void LoadDatasToFillForm()
        {
            using (SqlConnection lvrCon = new SqlConnection(Cl_Common.GetConnectionString()))
            {
                try
                {
                    lvrCon.Open();
                    using (SqlCommand lvrCommand = new SqlCommand("sp_mob_PrintLayoutByIdGet") { CommandType = CommandType.StoredProcedure, Connection = lvrCon })
                    {
                        SqlParameter lvrId = new SqlParameter("@pl_id", SqlDbType.Int) { Direction = ParameterDirection.Input, Value = vrcView.PatternID };
                        lvrCommand.Parameters.Add(lvrId);
                        using (SqlDataReader lvrReader = lvrCommand.ExecuteReader())
                        {
                            while (lvrReader.Read())
                            {
                                if (lvrReader["pl_name"] != DBNull.Value)
                                {
                                    vrcView.PatternName = lvrReader["pl_name"].ToString();
                                }

                                if (lvrReader["pl_type"] != DBNull.Value)
                                {
                                    // The type goes through ToString and short.Parse, so a stored
                                    // value outside the Int16 range throws OverflowException.
                                    vrcView.PatternType = short.Parse(lvrReader["pl_type"].ToString());
                                }
                                // The stored file bytes are not loaded into the form. Their
                                // presence only sets the marker path that
                                // SavePrintLayoutToDatabase later recognises.
                                if (lvrReader["pl_printLayout"] != DBNull.Value)
                                {
                                    vrcView.PatternPath = "Edycja dla pliku w bazie danych";
                                }
                            }
                        }
                    }
                }
                catch
                {
                    throw;
                }
            }
        }
    }
}
