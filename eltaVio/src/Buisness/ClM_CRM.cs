/*
 * Saves a batch of visit rows sent from a device to SQL Server and returns, as JSON, the server id
 * each row ended up with. Each row whose mv_sysid is 0 is first looked up with
 * sp_mob_CheckDocumentHistory for this device and doc type 99. If a stored id is found, the row is
 * answered from history and sp_mob_VisitPacketSave is skipped, so a resent row is not saved twice.
 * Any other row is written through sp_mob_VisitPacketSave, whose @sysId in-out parameter carries
 * the id back. It is then logged with sp_mob_DocumentHistoryAdd so a later resend is caught by the
 * lookup.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using System.Data;

namespace eltaVio.Buisness
{
    class ClM_CRM
    {
        /// <summary>
        /// Every element of vrpData must be a Hashtable holding the mv_ keys read below, otherwise
        /// the foreach cast throws. The connection must already be open, since no command here
        /// opens it. Rows are handled in order, and each saved row is committed by its own calls,
        /// so an exception partway leaves earlier rows written and returns nothing.
        /// </summary>
        static internal string VisitPacketSend(SqlConnection vrpConnection, ArrayList vrpData, string vrpDeviceId)
        {
            try
            {

                // One save command and one set of parameter objects serve the whole batch; each
                // row only overwrites the Value of every parameter before executing.
                SqlCommand vlmDov = new SqlCommand("sp_mob_VisitPacketSave");
                vlmDov.Connection = vrpConnection;
                vlmDov.CommandType = CommandType.StoredProcedure;

                using (SqlCommand vlmCom = vlmDov)
                {
                    // Set per row to true when the history lookup finds the row; it keeps the save
                    // and the history insert from running for that row.
                    Boolean vlmExists = false;
                    // Collects one Hashtable per answered row, with the device's mv_id and the
                    // server's mv_sysid; this list is what gets encoded as the reply.
                    ArrayList vlmStceldovepek = new ArrayList();

                    SqlParameter p_device_id = new SqlParameter("@device_id", SqlDbType.VarChar) { Direction = ParameterDirection.Input, Value = vrpDeviceId };
                    SqlParameter p_name = new SqlParameter("@name", SqlDbType.VarChar) { Direction = ParameterDirection.Input };
                    SqlParameter p_Begin = new SqlParameter("@begin", SqlDbType.DateTime) { Direction = ParameterDirection.Input };
                    SqlParameter p_End = new SqlParameter("@end", SqlDbType.DateTime) { Direction = ParameterDirection.Input };
                    SqlParameter p_AllDay = new SqlParameter("@allDay", SqlDbType.Bit) { Direction = ParameterDirection.Input };
                    SqlParameter p_Customer = new SqlParameter("@customer", SqlDbType.Int) { Direction = ParameterDirection.Input };
                    SqlParameter p_Interval = new SqlParameter("@interval", SqlDbType.TinyInt) { Direction = ParameterDirection.Input };
                    SqlParameter p_NumberOfTimes = new SqlParameter("@numberOfTimes", SqlDbType.Int) { Direction = ParameterDirection.Input };
                    SqlParameter p_Weekdays = new SqlParameter("@weekdays", SqlDbType.Int) { Direction = ParameterDirection.Input };
                    SqlParameter p_Monthday = new SqlParameter("@monthday", SqlDbType.TinyInt) { Direction = ParameterDirection.Input };
                    SqlParameter p_Location = new SqlParameter("@location", SqlDbType.VarChar) { Direction = ParameterDirection.Input };
                    SqlParameter p_CycleBegining = new SqlParameter("@cycleBegining", SqlDbType.DateTime) { Direction = ParameterDirection.Input };
                    SqlParameter p_Result = new SqlParameter("@result", SqlDbType.TinyInt) { Direction = ParameterDirection.Input };
                    SqlParameter p_Description = new SqlParameter("@description", SqlDbType.NText) { Direction = ParameterDirection.Input };
                    SqlParameter p_SysId = new SqlParameter("@sysId", SqlDbType.Int) { Direction = ParameterDirection.InputOutput };
                    // No Direction is set, so this parameter uses the default input direction.
                    SqlParameter p_SourceId = new SqlParameter("@sourceId", SqlDbType.Int);


                    vlmCom.Parameters.Add(p_device_id);
                    vlmCom.Parameters.Add(p_name);
                    vlmCom.Parameters.Add(p_Begin);
                    vlmCom.Parameters.Add(p_End);
                    vlmCom.Parameters.Add(p_AllDay);
                    vlmCom.Parameters.Add(p_Customer);
                    vlmCom.Parameters.Add(p_Interval);
                    vlmCom.Parameters.Add(p_NumberOfTimes);
                    vlmCom.Parameters.Add(p_Weekdays);
                    vlmCom.Parameters.Add(p_Monthday);
                    vlmCom.Parameters.Add(p_Location);
                    vlmCom.Parameters.Add(p_CycleBegining);
                    vlmCom.Parameters.Add(p_Result);
                    vlmCom.Parameters.Add(p_Description);
                    vlmCom.Parameters.Add(p_SysId);
                    vlmCom.Parameters.Add(p_SourceId);
                    foreach (Hashtable vlpRow in vrpData)
                    {
                        // A fresh record per row matters because Hashtable.Add throws on a key
                        // that is already present; a row found in history never reaches the second
                        // set of Adds below.
                        Hashtable pltRcord = new Hashtable();
                        vlmExists = false;
                        // A null mv_sysid also converts to 0, so a row without the key is treated
                        // as never saved and gets the history lookup.
                        if (Convert.ToInt32(vlpRow["mv_sysid"]) == 0)
                        {
                            SqlCommand vldDmn = new SqlCommand("sp_mob_CheckDocumentHistory");
                            vldDmn.CommandType = CommandType.StoredProcedure;
                            vldDmn.Connection = vrpConnection;

                            using (SqlCommand vldCom = vldDmn)
                            {
                                SqlParameter vldMtaDevId = new SqlParameter("@deviceID", SqlDbType.VarChar) { Value = vrpDeviceId };
                                SqlParameter vldMtaOriTblPk = new SqlParameter("@io_id", SqlDbType.Int) { Value = Convert.ToInt32(vlpRow["mv_id"]) };
                                // 99 is the doc type this method uses for visits both here and
                                // when writing the history entry, so the two calls must keep the
                                // same value.
                                SqlParameter vldMtaDocType = new SqlParameter("@doc_type", SqlDbType.TinyInt) { Value = 99 };
                                vldCom.Parameters.Add(vldMtaDevId);
                                vldCom.Parameters.Add(vldMtaOriTblPk);
                                vldCom.Parameters.Add(vldMtaDocType);

                                using (SqlDataReader vldRdr = vldCom.ExecuteReader())
                                {
                                    if (vldRdr.HasRows)
                                    {
                                        vldRdr.Read();
                                        // A history row with a null dh_doc_id counts as not found,
                                        // and the row then goes through the normal save.
                                        if (vldRdr["dh_doc_id"] != DBNull.Value)
                                        {
                                            pltRcord.Add("io_idsys", vldRdr["dh_doc_id"]);
                                            vlmExists = true;
                                            pltRcord.Add("mv_id", vlpRow["mv_id"]);
                                            // The found id is sent back as mv_sysid, so the device
                                            // gets the same answer as it would have after a fresh
                                            // save.
                                            pltRcord.Add("mv_sysid", Convert.ToInt32(vldRdr["dh_doc_id"]));
                                            vlmStceldovepek.Add(pltRcord);
                                        }
                                    }
                                }
                            }
                        }
                        p_name.Value = Convert.ToString(vlpRow["mv_name"]);
                        p_Begin.Value = MobileBase.Utilities.Cl_Converter.ConvertLongToDateTime(Convert.ToInt64(vlpRow["mv_date"]));
                        // The end time is the start value plus mv_duration times 60; for example,
                        // mv_date 1000 with duration 45 gives 1000 + 2700 = 3700 before
                        // conversion.
                        p_End.Value = MobileBase.Utilities.Cl_Converter.ConvertLongToDateTime(Convert.ToInt64(vlpRow["mv_date"]) + Convert.ToInt64(vlpRow["mv_duration"]) * 60);


                        p_AllDay.Value = Convert.ToInt16(vlpRow["mv_allday"]);
                        p_Customer.Value = Convert.ToInt32(vlpRow["mv_cu_id"]);
                        p_Interval.Value = Convert.ToInt32(vlpRow["mv_interval"]);
                        p_NumberOfTimes.Value = Convert.ToInt32(vlpRow["mv_numoftimes"]);
                        p_Weekdays.Value = Convert.ToInt32(vlpRow["mv_weekdays"]);
                        p_Monthday.Value = Convert.ToInt32(vlpRow["mv_monthday"]);
                        p_Location.Value = Convert.ToString(vlpRow["mv_address"]);
                        // The cycle start is filled from the same mv_date as @begin.
                        p_CycleBegining.Value = MobileBase.Utilities.Cl_Converter.ConvertLongToDateTime(Convert.ToInt64(vlpRow["mv_date"]));
                        p_Result.Value = Convert.ToInt32(vlpRow["mv_result"]);
                        p_Description.Value = Convert.ToString(vlpRow["mv_desc"]);


                        // Zero means the device has no server id yet, so DBNull is sent; a nonzero
                        // id is passed through unchanged. This must be reset for every row,
                        // because the parameter still holds the value from the previous execution.
                        if (Convert.ToInt32(vlpRow["mv_sysid"]) == 0)
                        {
                            p_SysId.Value = DBNull.Value;
                        }
                        else
                        {
                            p_SysId.Value = Convert.ToInt32(vlpRow["mv_sysid"]);
                        }

                        // A zero mv_mv_id is sent as DBNull in the same way.
                        if (Convert.ToInt32(vlpRow["mv_mv_id"]) == 0)
                        {
                            p_SourceId.Value = DBNull.Value;
                        }
                        else
                        {
                            p_SourceId.Value = Convert.ToInt32(vlpRow["mv_mv_id"]);
                        }




                        // The short-circuit skips execution for rows already found in history.
                        // Only a positive rows-affected count adds the row to the reply, so a save
                        // that reports zero or fewer rows is left out and gets no history entry.
                        if (!vlmExists && vlmCom.ExecuteNonQuery() > 0)
                        {
                            pltRcord.Add("mv_id", vlpRow["mv_id"]);
                            // After execution, p_SysId.Value holds whatever the procedure put in
                            // @sysId, so this is the server's id for the row, not the value sent
                            // in.
                            pltRcord.Add("mv_sysid", p_SysId.Value);


                            vlmStceldovepek.Add(pltRcord);
                            //DocumentHistoryAdd
                            SqlCommand vldDmn = new SqlCommand("sp_mob_DocumentHistoryAdd");
                            vldDmn.CommandType = CommandType.StoredProcedure;
                            vldDmn.Connection = vrpConnection;

                            using (SqlCommand vldCom = vldDmn)
                            {

                                SqlParameter vldDvcId = new SqlParameter("@device_id", SqlDbType.VarChar) { Direction = ParameterDirection.Input, Value = vrpDeviceId };
                                // The history entry links the device's mv_id to the server id just
                                // returned. The CheckDocumentHistory call above relies on this
                                // link to recognise the row next time.
                                SqlParameter vldAnaPk = new SqlParameter("@dok_id", SqlDbType.Int) { Direction = ParameterDirection.Input, Value = p_SysId.Value };
                                SqlParameter vldOriTblPk = new SqlParameter("@io_id", SqlDbType.Int) { Direction = ParameterDirection.Input, Value = Convert.ToInt32(vlpRow["mv_id"]) };
                                // Here the doc type is declared as Int while the lookup declares
                                // it TinyInt; both pass 99.
                                SqlParameter vldDocType = new SqlParameter("@doc_type", SqlDbType.Int) { Value = 99 };


                                vldCom.Parameters.Add(vldDvcId);
                                vldCom.Parameters.Add(vldAnaPk);
                                vldCom.Parameters.Add(vldOriTblPk);
                                vldCom.Parameters.Add(vldDocType);

                                vldCom.ExecuteNonQuery();
                            }

                        }

                    }
                    // Rows skipped because the save reported no affected rows are absent from the
                    // array, so callers cannot assume one entry per input row.
                    return JSON.JSON.JsonEncode(vlmStceldovepek);
                }

            }
            catch
            {
                // The bare throw rethrows the exception unchanged and keeps its original stack
                // trace.
                throw;
            }
        }
    }
}
