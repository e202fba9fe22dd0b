/*
 * Moves visit records between a SQL Server database and mobile devices through stored procedures.
 * On download, VisitList (full list) and VisitChangesList (by packet number and timestamp) read
 * each row into a ClE_Visit, split the stored HTML note into plain description text, result text
 * and the note without its dalnotia block, and ConvertToJSON maps the objects to mv_* keys. On
 * upload, VisitPacketSend saves a list of Hashtables and their events in one transaction and
 * returns JSON that maps each device mv_id to a server id. Both directions rely on the same
 * layout: PrepareHtmlDesc writes text into desc and result fieldsets under a dalnotia element, and
 * GetDescription and GetResult read it back. The count, OK and END wrappers pass this object's key
 * column and "zadanie" to the shared ClM_Object routines.
 */
namespace calbeNo.Buisness
{
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Collections;
    using calbeNo.Entity;
    using System.Data;
    using JSON;
    using MobileBase.Utilities;
    using MobileBase.Buisness;
    using HtmlAgilityPack;
    using eltaVio;

    /// <summary>
    /// Has only static members and no state of its own, so every call gets its connection (and, for
    /// saves, its transaction) from the caller. The shared paging and changes routines come from
    /// ClM_Object and are called by name on that base class.
    /// </summary>
    public class ClM_Visit : ClM_Object
    {
        #region V A R I A B L E S

        #region internal
        /// <summary>
        /// A whole HTML page with inline styling and an empty body, used as the starting note when
        /// a device sends no HTML. Because its body already exists, PrepareHtmlDesc finds it and
        /// appends the dalnotia sections to it. It never needs to create a body here.
        /// </summary>
        internal const string vrcEmptyHtml = "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\"><HTML><HEAD><META content=\"text/html; charset=windows-1250\" http-equiv=content-type><STYLE type=text/css>body{ font-family: Arial, MS Sans Serif, Trebuchet MS, Helvetica, sans-serif; font-size:14px; margin-top:4px; margin-left:6px;} td{ font-family: Arial, MS Sans Serif, Trebuchet MS, Helvetica, sans-serif; font-size:14px; }p { margin-top: 0px; margin-bottom:0px; border:0px; font-family: Arial, MS Sans Serif, Trebuchet MS, Helvetica, sans-serif; font-size:14px; }</STYLE><META name=GENERATOR content=\"MSHTML 10.00.9200.16635\"></HEAD><BODY></BODY></HTML> ";
        #endregion
        #endregion

        #region M E T H O D S

        #region public
        /// <summary>
        /// The try with a bare rethrow adds no handling; any exception from GetCount, ListEND or
        /// the JSON conversion reaches the caller with its original stack trace.
        /// </summary>
        public static string GetVisitCount(SqlConnection vrpConnection, string vrpDeviceId, int vrpPacketSize, int vrpExistingCount)
        {
            try
            {
                // The stored procedure name is the only visit-specific input; the counting itself
                // runs in ClM_Object.GetCount with the caller's existing count passed along.
                int vrlCount = ClM_Object.GetCount(vrpConnection, vrpDeviceId, "sp_mob_VisitPacketCount", vrpExistingCount);
                // A count of zero makes this method close the list download through ListEND before
                // it builds the JSON, so the caller does not have to call ListEND separately in
                // that case.
                if (vrlCount == 0)
                {
                    ClM_Visit.ListEND(vrpConnection, vrpDeviceId);
                }
                // The first argument adds the records already fetched to the new count. For
                // example, a count of 7 with 2 existing packets of 50 passes 7 + 2 * 50 = 107,
                // together with the packet size 50.
                return ClM_Object.ConvertCountToJSON(vrlCount + vrpExistingCount * vrpPacketSize, vrpPacketSize);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// dodawanie pakietu zadań do bazy danych
        /// </summary>
        public static string VisitPacketSend(SqlConnection vrpConnection, ArrayList vrpData, string vrpDeviceId)
        {
            // The connection must already be open for BeginTransaction. Every save, history check,
            // history insert and event insert below is bound to this one transaction, so a packet
            // is stored completely or not at all.
            using (SqlTransaction vrlTransaction = vrpConnection.BeginTransaction("VisitAdd"))
            {
                // Declared outside the try so the catch can name the visit that was being
                // processed. It is set just before each save attempt, so an error message names
                // the last item that reached the save step, or 0 if none did.
                int i = 0;
                try
                {
                    using (SqlCommand vrlCommand = new SqlCommand("sp_mob_VisitPacketSave")
                    {
                        Connection = vrpConnection,
                        CommandType = CommandType.StoredProcedure,
                        Transaction = vrlTransaction
                    })
                    {
                        // Set per item: true when the history check already found a server id for
                        // this device id, which makes the loop skip the save and the event insert
                        // for that item.
                        bool b = false;

                        // Collects one Hashtable per item that was either found in history or
                        // saved with a positive row count. Items that fall into neither case are
                        // left out, so the result can be shorter than the input.
                        ArrayList vrlIds = new ArrayList();

                        // The parameters are created once and attached to the single save command.
                        // The loop only overwrites their values, so every field must be assigned
                        // for each item to keep values from the previous item out of the next
                        // save.
                        SqlParameter p_device_id = new SqlParameter("@device_id", SqlDbType.VarChar) { Direction = ParameterDirection.Input, Value = vrpDeviceId };
                        SqlParameter p_name = new SqlParameter("@name", SqlDbType.VarChar);
                        SqlParameter p_begin = new SqlParameter("@begin", SqlDbType.DateTime);
                        SqlParameter p_end = new SqlParameter("@end", SqlDbType.DateTime);
                        SqlParameter p_allDay = new SqlParameter("@allDay", SqlDbType.Bit);
                        SqlParameter p_customer = new SqlParameter("@customer", SqlDbType.Int);
                        SqlParameter p_interval = new SqlParameter("@interval", SqlDbType.TinyInt);
                        SqlParameter p_numOfTimes = new SqlParameter("@numberOfTimes", SqlDbType.Int);
                        SqlParameter p_weekdays = new SqlParameter("@weekdays", SqlDbType.Int);
                        SqlParameter p_monthday = new SqlParameter("@monthday", SqlDbType.TinyInt);
                        SqlParameter p_location = new SqlParameter("@location", SqlDbType.VarChar);
                        SqlParameter p_cycleBegining = new SqlParameter("@cycleBegining", SqlDbType.DateTime);
                        SqlParameter p_result = new SqlParameter("@result", SqlDbType.SmallInt);
                        SqlParameter p_description = new SqlParameter("@description", SqlDbType.NText);
                        // InputOutput lets the procedure write back the server id. After a save
                        // the parameter holds that id, which is then used for the returned
                        // mapping, the history row and the event inserts.
                        SqlParameter p_sysId = new SqlParameter("@sysId", SqlDbType.Int) { Direction = ParameterDirection.InputOutput };
                        SqlParameter p_sourceId = new SqlParameter("@sourceId", SqlDbType.Int);
                        SqlParameter p_personel = new SqlParameter("@personel", SqlDbType.Int);
                        SqlParameter p_type = new SqlParameter("@type", SqlDbType.SmallInt);
                        SqlParameter p_priority = new SqlParameter("@priority", SqlDbType.SmallInt);

                        vrlCommand.Parameters.Add(p_device_id);
                        vrlCommand.Parameters.Add(p_name);
                        vrlCommand.Parameters.Add(p_begin);
                        vrlCommand.Parameters.Add(p_end);
                        vrlCommand.Parameters.Add(p_allDay);
                        vrlCommand.Parameters.Add(p_customer);
                        vrlCommand.Parameters.Add(p_interval);
                        vrlCommand.Parameters.Add(p_numOfTimes);
                        vrlCommand.Parameters.Add(p_weekdays);
                        vrlCommand.Parameters.Add(p_monthday);
                        vrlCommand.Parameters.Add(p_location);
                        vrlCommand.Parameters.Add(p_cycleBegining);
                        vrlCommand.Parameters.Add(p_result);
                        vrlCommand.Parameters.Add(p_description);
                        vrlCommand.Parameters.Add(p_sysId);
                        vrlCommand.Parameters.Add(p_sourceId);
                        vrlCommand.Parameters.Add(p_personel);
                        vrlCommand.Parameters.Add(p_type);
                        vrlCommand.Parameters.Add(p_priority);

                        // Each element is cast to Hashtable, so an element of any other type
                        // throws an InvalidCastException and rolls back the whole packet.
                        foreach (Hashtable item in vrpData)
                        {
                            // A fresh mapping per item, so entries added to vrlIds never share a
                            // Hashtable.
                            Hashtable vrlIDsmapping = new Hashtable();

                            b = false;

                            // Only items the device has not yet linked to a server id (mv_sysid 0)
                            // are checked against history. Items with a server id go straight to
                            // the save as updates.
                            if (Convert.ToInt32(item["mv_sysid"]) == 0)
                            {
                                using (SqlCommand vrlCheck = new SqlCommand("sp_mob_ObjectHistoryCheck")
                                {
                                    CommandType = CommandType.StoredProcedure,
                                    Connection = vrpConnection,
                                    Transaction = vrlTransaction
                                })
                                {
                                    SqlParameter vrpDeviceIdCheck = new SqlParameter("@device_id", SqlDbType.VarChar) { Value = vrpDeviceId };
                                    // The device id is read with Convert.ToInt32 although the
                                    // parameter is BigInt. An mv_id outside the int range
                                    // therefore throws an OverflowException here and rolls back
                                    // the packet.
                                    SqlParameter vrpMobIdCheck = new SqlParameter("@mob_id", SqlDbType.BigInt) { Value = Convert.ToInt32(item["mv_id"]) };
                                    // The same object type value 2 is passed to
                                    // sp_mob_ObjectHistoryAdd below, so the check and the insert
                                    // look at the same kind of history entry.
                                    SqlParameter vrpObTypeCheck = new SqlParameter("@ob_type", SqlDbType.TinyInt) { Value = 2 };
                                    // The timestamp is passed on as the raw Hashtable value, with
                                    // no conversion.
                                    SqlParameter vrpTimestampCheck = new SqlParameter("@mobtimestamp", SqlDbType.BigInt) { Value = item["mv_timestamp"] };
                                    vrlCheck.Parameters.Add(vrpDeviceIdCheck);
                                    vrlCheck.Parameters.Add(vrpMobIdCheck);
                                    vrlCheck.Parameters.Add(vrpObTypeCheck);
                                    vrlCheck.Parameters.Add(vrpTimestampCheck);
                                    // The reader is disposed before the save command runs, so no
                                    // reader is left open on the connection while the transaction
                                    // continues.
                                    using (SqlDataReader vrlDr = vrlCheck.ExecuteReader())
                                    {
                                        if (vrlDr.HasRows)
                                        {
                                            // Only the first row is used; any further rows
                                            // returned by the check are ignored.
                                            vrlDr.Read();
                                            // A row with a null zd_Id counts as not found, so the
                                            // item is saved as new just like an item with no
                                            // history row.
                                            if (vrlDr["zd_Id"] != DBNull.Value)
                                            {
                                                // This mapping carries an extra io_idsys key holding
                                                // the raw zd_Id, besides the mv_id and mv_sysid keys
                                                // that saved items also get.
                                                vrlIDsmapping.Add("io_idsys", vrlDr["zd_Id"]);
                                                b = true;
                                                vrlIDsmapping.Add("mv_id", item["mv_id"]);
                                                vrlIDsmapping.Add("mv_sysid", Convert.ToInt32(vrlDr["zd_Id"]));
                                                vrlIds.Add(vrlIDsmapping);
                                            }
                                        }
                                    }
                                }
                            }

                            p_name.Value = Convert.ToString(item["mv_name"]);
                            // A positive mv_date sets both begin and end. The end is mv_date +
                            // mv_duration * 60 in Cl_Converter's long units; for example, mv_date
                            // 1000 with mv_duration 30 gives an end of 2800. A value of zero or
                            // below leaves both as database nulls.
                            if (Convert.ToInt64(item["mv_date"]) > 0)
                            {
                                p_begin.Value = Cl_Converter.ConvertLongToDateTime(Convert.ToInt64(item["mv_date"]));
                                p_end.Value = Cl_Converter.ConvertLongToDateTime(Convert.ToInt64(item["mv_date"]) + (Convert.ToInt64(item["mv_duration"]) * 60));
                            }
                            else
                            {
                                p_begin.Value = DBNull.Value;
                                p_end.Value = DBNull.Value;
                            }

                            p_allDay.Value = Convert.ToInt16(item["mv_allday"]);
                            p_customer.Value = Convert.ToInt32(item["mv_cu_id"]);
                            p_interval.Value = Convert.ToInt32(item["mv_interval"]);
                            p_numOfTimes.Value = Convert.ToInt32(item["mv_numoftimes"]);
                            p_weekdays.Value = Convert.ToInt32(item["mv_weekdays"]);
                            p_monthday.Value = Convert.ToInt32(item["mv_monthday"]);
                            p_location.Value = Convert.ToString(item["mv_address"]);
                            // Unlike begin and end, the cycle start is converted from mv_date even
                            // when that value is zero.
                            p_cycleBegining.Value = Cl_Converter.ConvertLongToDateTime(Convert.ToInt64(item["mv_date"]));
                            p_result.Value = Convert.ToInt32(item["mv_result"]);
                            p_personel.Value = Convert.ToInt32(item["mv_pe_idatt"]);
                            p_priority.Value = Convert.ToInt16(item["mv_priority"]);
                            p_type.Value = Convert.ToInt16(item["mv_type"]);

                            // A device that sends no HTML note gets the empty template. The
                            // dalnotia sections are then added to it, so every stored note carries
                            // description and result sections.
                            if (!string.IsNullOrEmpty(Convert.ToString(item["mv_htmldesc"])))
                            {
                                // The device's HTML is kept, but mv_desc and mv_resulttext replace
                                // whatever its desc and result sections held, so the plain-text
                                // fields win over the HTML.
                                p_description.Value = PrepareHtmlDesc(Convert.ToString(item["mv_htmldesc"]), Convert.ToString(item["mv_desc"]), Convert.ToString(item["mv_resulttext"]));
                            }
                            else
                            {
                                p_description.Value = PrepareHtmlDesc(vrcEmptyHtml, Convert.ToString(item["mv_desc"]), Convert.ToString(item["mv_resulttext"]));
                            }

                            // Resetting on every item matters because the InputOutput parameter
                            // still holds the id written back by the previous save. A new visit
                            // (mv_sysid 0) is sent as a database null.
                            if (Convert.ToInt32(item["mv_sysid"]) == 0)
                            {
                                p_sysId.Value = DBNull.Value;
                            }
                            else
                            {
                                p_sysId.Value = Convert.ToInt32(item["mv_sysid"]);
                            }

                            // A zero source id goes to the database as null. VisitList and
                            // VisitChangesList map a null zd_IdZrodla back to 0, so the two
                            // directions agree.
                            if (Convert.ToInt32(item["mv_mv_id"]) == 0)
                            {
                                p_sourceId.Value = DBNull.Value;
                            }
                            else
                            {
                                p_sourceId.Value = Convert.ToInt32(item["mv_mv_id"]);
                            }

                            // When the history check found the visit, it is not saved again and
                            // its events are not added. Its mapping was already added to vrlIds.
                            if (!b)
                            {
                                i = Convert.ToInt32(item["mv_id"]);
                                // ExecuteNonQuery returns the number of affected rows. Only a
                                // positive count records the mapping, the history row and the
                                // events, so a save that reports no affected rows leaves the item
                                // out of the result without raising an error.
                                if (vrlCommand.ExecuteNonQuery() > 0)
                                {
                                    vrlIDsmapping.Add("mv_id", item["mv_id"]);
                                    // The mapping pairs the device mv_id with the id the procedure
                                    // wrote back into p_sysId.
                                    vrlIDsmapping.Add("mv_sysid", p_sysId.Value);
                                    vrlIds.Add(vrlIDsmapping);

                                    // History is only written for items that arrived without a
                                    // server id. This pairs with the check above, so a later
                                    // resend of the same device mv_id is found there instead of
                                    // being saved twice.
                                    if (Convert.ToInt32(item["mv_sysid"]) == 0)
                                    {
                                        using (SqlCommand vrlHistoryInsert = new SqlCommand("sp_mob_ObjectHistoryAdd")
                                        {
                                            CommandType = CommandType.StoredProcedure,
                                            Connection = vrpConnection,
                                            Transaction = vrlTransaction
                                        })
                                        {
                                            SqlParameter vrpDeviceIdHistoryInsert = new SqlParameter("@device_id", SqlDbType.VarChar) { Direction = ParameterDirection.Input, Value = vrpDeviceId };
                                            // Uses the server id just returned by the save, so
                                            // this insert must stay after ExecuteNonQuery.
                                            SqlParameter vrpSysIdHistoryInsert = new SqlParameter("@sys_id", SqlDbType.Int) { Direction = ParameterDirection.Input, Value = p_sysId.Value };
                                            SqlParameter vrpMobIdHistoryInsert = new SqlParameter("@mob_id", SqlDbType.BigInt) { Direction = ParameterDirection.Input, Value = Convert.ToInt32(item["mv_id"]) };
                                            SqlParameter vrpObTypeHistoryInsert = new SqlParameter("@ob_type", SqlDbType.Int) { Value = 2 };
                                            SqlParameter vrpTimestampHistoryInsert = new SqlParameter("@mobtimestamp", SqlDbType.BigInt) { Value = item["mv_timestamp"] };
                                            vrlHistoryInsert.Parameters.Add(vrpDeviceIdHistoryInsert);
                                            vrlHistoryInsert.Parameters.Add(vrpSysIdHistoryInsert);
                                            vrlHistoryInsert.Parameters.Add(vrpMobIdHistoryInsert);
                                            vrlHistoryInsert.Parameters.Add(vrpObTypeHistoryInsert);
                                            vrlHistoryInsert.Parameters.Add(vrpTimestampHistoryInsert);
                                            vrlHistoryInsert.ExecuteNonQuery();
                                        }
                                    }

                                    // Events are saved under the server id and inside the same
                                    // transaction. If the "events" key is missing, the cast yields
                                    // null, the foreach in VisitEventsAdd throws, and the whole
                                    // packet is rolled back.
                                    VisitEventsAdd((ArrayList)item["events"], Convert.ToInt32(p_sysId.Value), vrpConnection, vrpDeviceId, vrlTransaction);
                                }
                            }
                        }
                        // Commit happens only after every item has been processed. An exception
                        // for any single item rolls back all items of the packet, including those
                        // saved before it.
                        vrlTransaction.Commit();
                        // Returns a JSON array of the mappings, in the order of the input items.
                        return JSON.JsonEncode(vrlIds);
                    }
                }
                catch (Exception exception)
                {
                    // Rollback undoes every save, history row and event of this packet before the
                    // exception leaves; the using block then disposes the transaction.
                    vrlTransaction.Rollback();
                    // Only the message of the original exception is carried over, prefixed with
                    // the mv_id held in i. The new exception has no inner exception, so the
                    // original type and stack trace are not kept.
                    throw new Exception("mv_id:" + i.ToString() + "  " + exception.Message);
                }
            }
        }

        /// <summary>
        /// dodawanie zdarzeń do bazy danych
        /// </summary>
        public static void VisitEventsAdd(ArrayList vrpEvents, int vrpVisitId, SqlConnection vrpConnection, string vrpDeviceId, SqlTransaction vrpTransaction)
        {
            // Runs inside the caller's transaction and commits nothing itself. Any exception
            // rethrown here makes VisitPacketSend roll back the whole packet.
            try
            {
                using (SqlCommand vrlCommand = new SqlCommand("sp_mob_VisitEventAdd")
                {
                    Connection = vrpConnection,
                    CommandType = CommandType.StoredProcedure,
                    Transaction = vrpTransaction
                })
                {
                    // The visit id and device id are fixed for every event in the list, so they
                    // are set once. The other parameters are overwritten for each event.
                    SqlParameter pVisitId = new SqlParameter("@visitId", SqlDbType.Int) { Value = vrpVisitId };
                    SqlParameter pEventType = new SqlParameter("@eventType", SqlDbType.VarChar);
                    SqlParameter pFirstId = new SqlParameter("@first_id", SqlDbType.Int);
                    SqlParameter pSecondId = new SqlParameter("@second_id", SqlDbType.Int);
                    SqlParameter pComment = new SqlParameter("@comment", SqlDbType.VarChar);
                    SqlParameter pTimestamp = new SqlParameter("@timestamp", SqlDbType.DateTime);
                    SqlParameter pDeviceId = new SqlParameter("@deviceId", SqlDbType.VarChar) { Value = vrpDeviceId };

                    vrlCommand.Parameters.Add(pVisitId);
                    vrlCommand.Parameters.Add(pEventType);
                    vrlCommand.Parameters.Add(pFirstId);
                    vrlCommand.Parameters.Add(pSecondId);
                    vrlCommand.Parameters.Add(pComment);
                    vrlCommand.Parameters.Add(pTimestamp);
                    vrlCommand.Parameters.Add(pDeviceId);

                    // An empty list inserts nothing. A null list throws a NullReferenceException
                    // when the foreach starts.
                    foreach (Hashtable item in vrpEvents)
                    {
                        // Values are taken from the Hashtable as they are, without conversion, so
                        // the event's field types must already suit the parameter types.
                        pEventType.Value = item["mve_type"];
                        pFirstId.Value = item["mve_int1"];
                        pSecondId.Value = item["mve_int2"];
                        pComment.Value = item["mve_txt1"];
                        // Only the timestamp is converted, from Cl_Converter's long form to a
                        // DateTime.
                        pTimestamp.Value = Cl_Converter.ConvertLongToDateTime(Convert.ToInt64(item["mve_timestamp"]));
                        vrlCommand.ExecuteNonQuery();
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// pobieranie zdarzeń
        /// </summary>
        public static string VisitList(SqlConnection vrpConnection, string vrpDeviceId, int vrpNumOfRecords)
        {
            // Needs an open connection for ExecuteReader. Unlike the save path, no transaction is
            // used, and @numberofrecords is passed on as given to limit the list in the procedure.
            using (SqlCommand vrlCommand = new SqlCommand("sp_mob_VisitList")
            {
                CommandType = CommandType.StoredProcedure,
                Connection = vrpConnection
            })
            {
                // Collects every row before any JSON is built, so a failure on any row discards
                // the whole list.
                List<ClE_Visit> vrlvisitList = new List<ClE_Visit>();
                {
                    SqlParameter pDeviceId = new SqlParameter("@device_id", SqlDbType.VarChar) { Value = vrpDeviceId };
                    SqlParameter pNumber = new SqlParameter("@numberofrecords", SqlDbType.Int) { Value = vrpNumOfRecords };
                    vrlCommand.Parameters.Add(pDeviceId);
                    vrlCommand.Parameters.Add(pNumber);
                }

                // Declared outside the try so the catch can report the id of the visit being built
                // when a conversion fails.
                ClE_Visit visit = new ClE_Visit();
                try
                {
                    using (SqlDataReader vrlDr = vrlCommand.ExecuteReader())
                    {
                        // Each column is checked for DBNull before conversion. A null column
                        // leaves the ClE_Visit default in place, except SourceId, Status and
                        // Caretaker, which get explicit fallbacks.
                        while (vrlDr.Read())
                        {
                            // A new object per row, so no value from the previous row carries over
                            // into a null column of this one.
                            visit = new ClE_Visit();
                            if (vrlDr["zd_Id"] != DBNull.Value)
                            {
                                visit.Id = Convert.ToInt32(vrlDr["zd_Id"]);
                            }

                            if (vrlDr["zd_IdZrodla"] != DBNull.Value)
                            {
                                visit.SourceId = Convert.ToInt32(vrlDr["zd_IdZrodla"]);
                            }
                            else
                            {
                                visit.SourceId = 0;
                            }

                            // The Time field gets the two-digit hour and then the two-digit minute
                            // appended; a begin of 9:05 adds "0905".
                            if (vrlDr["zd_Poczatek"] != DBNull.Value)
                            {
                                visit.Begin = Convert.ToDateTime(vrlDr["zd_Poczatek"]);
                                visit.Time += visit.Begin.Hour.ToString("D2");
                                visit.Time += visit.Begin.Minute.ToString("D2");
                            }

                            if (vrlDr["zd_Koniec"] != DBNull.Value)
                            {
                                visit.End = Convert.ToDateTime(vrlDr["zd_Koniec"]);
                            }

                            if (vrlDr["zd_Uwagi"] != DBNull.Value)
                            {
                                visit.ResultText = Convert.ToString(vrlDr["zd_Uwagi"]);
                            }

                            if (vrlDr["zd_Lokalizacja"] != DBNull.Value)
                            {
                                visit.Localisation = Convert.ToString(vrlDr["zd_Lokalizacja"]);
                            }

                            // A null result becomes -1 rather than 0, so it can never satisfy the
                            // all-zero test in ConvertToJSON, which needs Status 0.
                            if (vrlDr["zd_Rezultat"] != DBNull.Value)
                            {
                                visit.Status = Convert.ToInt32(vrlDr["zd_Rezultat"]);
                            }
                            else
                            {
                                visit.Status = -1;
                            }

                            if (vrlDr["zd_Temat"] != DBNull.Value)
                            {
                                visit.Topic = Convert.ToString(vrlDr["zd_Temat"]);
                            }

                            if (vrlDr["zd_Interwal"] != DBNull.Value)
                            {
                                visit.Interval = Convert.ToInt32(vrlDr["zd_Interwal"]);
                            }

                            if (vrlDr["zd_DzienMiesiaca"] != DBNull.Value)
                            {
                                visit.MontDay = Convert.ToInt32(vrlDr["zd_DzienMiesiaca"]);
                            }

                            if (vrlDr["zd_IlePowtorzen"] != DBNull.Value)
                            {
                                visit.HowManyRepetitions = Convert.ToInt32(vrlDr["zd_IlePowtorzen"]);
                            }

                            if (vrlDr["zd_CalyDzien"] != DBNull.Value)
                            {
                                visit.AllDay = Convert.ToInt16(vrlDr["zd_CalyDzien"]);
                            }

                            // A colour other than "0" is read as comma-separated decimal parts,
                            // and the first three become two-digit upper-case hex. For example,
                            // "255,128,0" becomes "FF8000". A value with fewer than three parts or
                            // a non-number throws, and the catch reports the zd_id.
                            if (vrlDr["zd_Kolor"] != DBNull.Value)
                            {
                                visit.Color = Convert.ToString(vrlDr["zd_Kolor"]);
                                if (visit.Color != "0")
                                {
                                    string[] c = visit.Color.Split(',');
                                    visit.Color = string.Empty;
                                    for (int i = 0; i < 3; i++)
                                    {
                                        visit.Color += Convert.ToInt32(c[i]).ToString("X2");
                                    }
                                }
                            }

                            if (vrlDr["adr_IdObiektu"] != DBNull.Value)
                            {
                                visit.CustomerId = Convert.ToInt32(vrlDr["adr_IdObiektu"]);
                            }

                            if (vrlDr["zdo_Opis"] != DBNull.Value)
                            {
                                // The raw stored note is kept only until it has been split.
                                // GetDescription and GetResult read the desc and result sections,
                                // and then the note is replaced by its version without the
                                // dalnotia block.
                                visit.HtmlDesc = Convert.ToString(vrlDr["zdo_Opis"]);
                                // The description and result are taken from the note before the
                                // dalnotia block is stripped. This overwrites any ResultText read
                                // from zd_Uwagi.
                                visit.Description = GetDescription(visit.HtmlDesc);
                                visit.ResultText = GetResult(visit.HtmlDesc);
                                visit.HtmlDesc = PrepareHtmlDesc(visit.HtmlDesc);
                            }

                            if (vrlDr["zd_DniTygodnia"] != DBNull.Value)
                            {
                                visit.WeekDays = Convert.ToInt16(vrlDr["zd_DniTygodnia"]);
                            }

                            if (vrlDr["zd_Robocze"] != DBNull.Value)
                            {
                                visit.WorkDays = Convert.ToInt16(vrlDr["zd_Robocze"]);
                            }

                            // The row's timestamp column is sent to the device unchanged as
                            // mv_timestamp.
                            if (vrlDr["timestamp"] != DBNull.Value)
                            {
                                visit.Timestamp = Convert.ToInt64(vrlDr["timestamp"]);
                            }

                            // A null caretaker becomes 0, the same value VisitPacketSend receives
                            // as mv_pe_idatt when no caretaker is set.
                            if (vrlDr["zd_Personel"] != DBNull.Value)
                            {
                                visit.Caretaker = Convert.ToInt32(vrlDr["zd_Personel"]);
                            }
                            else
                            {
                                visit.Caretaker = 0;
                            }

                            if (vrlDr["zd_Rodzaj"] != DBNull.Value)
                            {
                                visit.Type = Convert.ToInt16(vrlDr["zd_Rodzaj"]);
                            }

                            if (vrlDr["zd_Priorytet"] != DBNull.Value)
                            {
                                visit.Priority = Convert.ToByte(vrlDr["zd_Priorytet"]);
                            }

                            // A flag value of 1 overrides any begin, end and time read above. Both
                            // dates become midnight of 1 January 1970, so ConvertToJSON computes a
                            // duration of 0 for such a visit.
                            if (vrlDr["zd_BezCzasu"] != DBNull.Value)
                            {
                                if (Convert.ToByte(vrlDr["zd_BezCzasu"]) == 1)
                                {
                                    visit.Begin = new DateTime(1970, 1, 1, 0, 0, 0);
                                    visit.Time = "0000";
                                    visit.End = new DateTime(1970, 1, 1, 0, 0, 0);
                                }
                            }

                            //wyszukiwanie danych klienta w przypadku kiedy nie są one zsynchronizowane
                            if (vrlDr["dc_id0"] == DBNull.Value)
                            {
                                // The customer lookup runs only when dc_id0 is null and uses the
                                // CustomerId read above, so adr_IdObiektu must be read before this
                                // step.
                                visit.Customer = Cl_eltaVio.CustomerGet(vrpConnection, visit.CustomerId);
                            }
                            else
                            {
                                // An empty Hashtable rather than null. ConvertToJSON leaves
                                // mv_customer out for both cases because it checks Count.
                                visit.Customer = new Hashtable();
                            }

                            if (vrlDr["zd_coIle"] != DBNull.Value)
                            {
                                visit.HowOften = Convert.ToInt32(vrlDr["zd_coIle"]);
                            }

                            if (vrlDr["zd_KoniecPowtorzen"] != DBNull.Value)
                            {
                                visit.CycleEndDate = Convert.ToDateTime(vrlDr["zd_KoniecPowtorzen"]);
                            }
                            if (vrlDr["zd_RodzajPowtorzen"] != DBNull.Value)
                            {
                                visit.CycleType = Convert.ToInt32(vrlDr["zd_RodzajPowtorzen"]);
                            }

                            // The visit is added only after every column has been read, so a row
                            // that throws is never listed.
                            vrlvisitList.Add(visit);
                        }
                        // Closing here is explicit, although disposing the reader at the end of
                        // the using block would also close it.
                        vrlDr.Close();
                    }
                    // ConvertToJSON runs inside the try, so a failure there is also reported with
                    // the id of the last visit read.
                    return ConvertToJSON(vrlvisitList);
                }
                catch (Exception exception)
                {
                    // The message adds the id of the visit being built or last read; the original
                    // exception is not attached as an inner exception.
                    throw new Exception(string.Format("{0}.\n zd_id {1}", exception.Message, visit.Id));
                }
            }
        }

        #endregion

        #region internal
        /// <summary>
        /// koriwersja klasy clE_Visit na format JSON
        /// </summary>
        internal static string ConvertToJSON(List<ClE_Visit> vrpObjectList)
        {
            try
            {
                // One Hashtable per visit, in list order, so the JSON array keeps the order in
                // which the procedure returned the rows.
                ArrayList vrlList = new ArrayList();

                foreach (ClE_Visit visit in vrpObjectList)
                {
                    Hashtable table = new Hashtable();
                    // An entry whose result text, location, topic and description are all the
                    // string "0" and whose status and customer id are both 0 is sent with mv_sync
                    // 0, syncType 0 and its id under "id". Every other entry carries the id as
                    // mv_sysid with mv_sync and syncType 1. Each Hashtable gets exactly one of the
                    // two id keys.
                    if (visit.ResultText == "0" && visit.Localisation == "0" && visit.Status == 0 && visit.Topic == "0" && visit.CustomerId == 0 && visit.Description == "0")
                    {
                        table.Add("mv_sync", 0);
                        table.Add("id", visit.Id);
                        table.Add("syncType", 0);
                    }
                    else
                    {
                        table.Add("mv_sysid", visit.Id);
                        table.Add("mv_sync", 1);
                        table.Add("syncType", 1);
                    }
                    table.Add("mv_date", Cl_Converter.ConvertDateTimeToLong(visit.Begin));
                    // The duration reverses the mv_date + mv_duration * 60 step of
                    // VisitPacketSend. For example, begin 1000 and end 4600 in converter units
                    // give (4600 - 1000) / 60 = 60.
                    table.Add("mv_duration", Convert.ToInt64((Cl_Converter.ConvertDateTimeToLong(visit.End) - Cl_Converter.ConvertDateTimeToLong(visit.Begin)) / 60));
                    table.Add("mv_resulttext", visit.ResultText);
                    table.Add("mv_address", visit.Localisation);
                    table.Add("mv_result", visit.Status);
                    table.Add("mv_name", visit.Topic);
                    table.Add("mv_interval", visit.Interval);
                    table.Add("mv_monthday", visit.MontDay);
                    table.Add("mv_numoftimes", visit.HowManyRepetitions);
                    table.Add("mv_mv_id", visit.SourceId);
                    table.Add("mv_allday", visit.AllDay);
                    table.Add("mv_color", visit.Color);
                    table.Add("mv_cu_id", visit.CustomerId);
                    table.Add("mv_desc", visit.Description);
                    table.Add("mv_time", visit.Time);
                    table.Add("mv_timestamp", visit.Timestamp);
                    table.Add("mv_weekdays", visit.WeekDays);
                    table.Add("mv_htmldesc", visit.HtmlDesc);
                    table.Add("mv_workdays", visit.WorkDays);
                    table.Add("mv_type", visit.Type);
                    table.Add("mv_pe_idatt", visit.Caretaker);
                    table.Add("mv_priority", visit.Priority);
                    table.Add("mv_howoften", visit.HowOften);
                    table.Add("mv_cycletype", visit.CycleType);
                    // The cycle end date is always converted and sent, even when no
                    // zd_KoniecPowtorzen value was read for the visit.
                    table.Add("mv_cycleenddate", Cl_Converter.ConvertDateTimeToLong(visit.CycleEndDate));

                    // The customer data is only embedded when the lookup returned entries, so the
                    // key is absent, not empty, for visits whose customer came back empty.
                    if (visit.Customer != null && visit.Customer.Count > 0)
                    {
                        table.Add("mv_customer", visit.Customer);
                    }

                    vrlList.Add(table);
                }
                // Hashtable.Add throws on a duplicate key, so each key in this method may be added
                // only once per visit.
                return JSON.JsonEncode(vrlList);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// zaznaczanie procedury jako wykonanej
        /// </summary>
        public static void ListOK(SqlConnection vrpConnection, int vrpPacketSize, string vrpDeviceId)
        {
            // Passes this object's key column and the name "zadanie" to the shared ClM_Object
            // routine with no extra filter; the marking logic itself lives in ClM_Object.
            ClM_Object.ProcedureOK(vrpConnection, vrpPacketSize, vrpDeviceId, "zd_Id", "zadanie", null);
        }

        /// <summary>
        /// wywoływanie procedury zakończenia procedery pobierania zdarzeń
        /// </summary>
        public static void ListEND(SqlConnection vrpConnection, string vrpDeviceId)
        {
            // GetVisitCount calls this when it finds a count of zero, so a caller may reach it
            // either directly or through that method.
            ClM_Object.ProcedureEND(vrpConnection, vrpDeviceId, "zd_Id", "zadanie", null);
        }

        /// <summary>
        /// zwracanie liczby zmienionych zadan, która jeszcze nie została pobrana przez mobus
        /// </summary>
        public static string VisitChangesCount(SqlConnection vrpConnection, string vrpDeviceId, int vrpPacketSize)
        {
            // Counts changes through ClM_Object.GetChangesCount for "zadanie" and this device,
            // then converts that count and the packet size to JSON.
            return ClM_Object.ConvertChangesCountToJSON(ClM_Object.GetChangesCount(vrpConnection, "zd_id", "zadanie", null, vrpDeviceId), vrpPacketSize);
        }

        /// <summary>
        /// wywoływanie procedury zaznaczanie że część 
        /// </summary>
        public static void ChangesOK(SqlConnection vrpConnection, int vrpPacketSize, string vrpDeviceId, int vrpPacketNumber, long vrpTimestamp)
        {
            // Passes the packet number and timestamp on unchanged together with the key column and
            // "zadanie". These should be the same values the device used with VisitChangesList.
            ClM_Object.ProcedureModifiedOK(vrpConnection, vrpPacketSize, vrpDeviceId, "zd_id", "zadanie", null, vrpPacketNumber, vrpTimestamp);
        }


        public static void ChangesEND(SqlConnection vrpConnection, string vrpDeviceId, long vrpTimestamp)
        {
            // Closes the changes download for this device and timestamp through the shared
            // ClM_Object routine.
            ClM_Object.ProcedureModifiedEND(vrpConnection, vrpDeviceId, vrpTimestamp, "zd_Id", "zadanie", null);
        }

        public static string VisitChangesList(SqlConnection vrpConnection, int vrpNumberOfRecords, int vrpPacketNumber, long vrpTimestamp, string vrpDeviceId)
        {
            // Reads changes in packets selected by number of records, packet number and timestamp.
            // The row mapping below is the same as in VisitList, so a change to one mapping should
            // be made in both.
            using (SqlCommand vrlCommand = new SqlCommand("sp_mob_VisitChangesList")
            {
                CommandType = CommandType.StoredProcedure,
                Connection = vrpConnection
            })
            {
                // The parameters are built in a separate block, as in VisitList, and all four are
                // set before execution.
                List<ClE_Visit> vrlVisitList = new List<ClE_Visit>();
                {
                    SqlParameter p_device_id = new SqlParameter("@device_id", SqlDbType.VarChar);
                    SqlParameter p_numberofrecords = new SqlParameter("@numberofrecords", SqlDbType.Int);
                    SqlParameter p_packetnumber = new SqlParameter("@packetnumber", SqlDbType.Int);
                    SqlParameter p_timestamp = new SqlParameter("@timestamp", SqlDbType.BigInt);

                    p_device_id.Value = vrpDeviceId;
                    p_numberofrecords.Value = vrpNumberOfRecords;
                    p_packetnumber.Value = vrpPacketNumber;
                    p_timestamp.Value = vrpTimestamp;

                    vrlCommand.Parameters.Add(p_device_id);
                    vrlCommand.Parameters.Add(p_numberofrecords);
                    vrlCommand.Parameters.Add(p_packetnumber);
                    vrlCommand.Parameters.Add(p_timestamp);
                }

                // Unlike VisitList, the catch rethrows unchanged, so a conversion error here does
                // not name the zd_id.
                try
                {
                    using (SqlDataReader vrlDr = vrlCommand.ExecuteReader())
                    {
                        while (vrlDr.Read())
                        {
                            // Created inside the loop, so each row starts from a fresh ClE_Visit.
                            ClE_Visit visit = new ClE_Visit();
                            if (vrlDr["zd_Id"] != DBNull.Value)
                            {
                                visit.Id = Convert.ToInt32(vrlDr["zd_Id"]);
                            }

                            if (vrlDr["zd_IdZrodla"] != DBNull.Value)
                            {
                                visit.SourceId = Convert.ToInt32(vrlDr["zd_IdZrodla"]);
                            }
                            else
                            {
                                visit.SourceId = 0;
                            }

                            // Same "HHmm" time string as VisitList; for 14:30 the string gets
                            // "1430".
                            if (vrlDr["zd_Poczatek"] != DBNull.Value)
                            {
                                visit.Begin = Convert.ToDateTime(vrlDr["zd_Poczatek"]);
                                visit.Time += visit.Begin.Hour.ToString("D2");
                                visit.Time += visit.Begin.Minute.ToString("D2");
                            }

                            if (vrlDr["zd_Koniec"] != DBNull.Value)
                            {
                                visit.End = Convert.ToDateTime(vrlDr["zd_Koniec"]);
                            }

                            if (vrlDr["zd_Uwagi"] != DBNull.Value)
                            {
                                visit.ResultText = Convert.ToString(vrlDr["zd_Uwagi"]);
                            }

                            if (vrlDr["zd_Lokalizacja"] != DBNull.Value)
                            {
                                visit.Localisation = Convert.ToString(vrlDr["zd_Lokalizacja"]);
                            }

                            if (vrlDr["zd_Rezultat"] != DBNull.Value)
                            {
                                visit.Status = Convert.ToInt32(vrlDr["zd_Rezultat"]);
                            }
                            else
                            {
                                visit.Status = -1;
                            }

                            if (vrlDr["zd_Temat"] != DBNull.Value)
                            {
                                visit.Topic = Convert.ToString(vrlDr["zd_Temat"]);
                            }

                            if (vrlDr["zd_Interwal"] != DBNull.Value)
                            {
                                visit.Interval = Convert.ToInt32(vrlDr["zd_Interwal"]);
                            }

                            if (vrlDr["zd_DzienMiesiaca"] != DBNull.Value)
                            {
                                visit.MontDay = Convert.ToInt32(vrlDr["zd_DzienMiesiaca"]);
                            }

                            if (vrlDr["zd_IlePowtorzen"] != DBNull.Value)
                            {
                                visit.HowManyRepetitions = Convert.ToInt32(vrlDr["zd_IlePowtorzen"]);
                            }

                            if (vrlDr["zd_CalyDzien"] != DBNull.Value)
                            {
                                visit.AllDay = Convert.ToInt16(vrlDr["zd_CalyDzien"]);
                            }

                            if (vrlDr["zd_Kolor"] != DBNull.Value)
                            {
                                visit.Color = Convert.ToString(vrlDr["zd_Kolor"]);
                                if (visit.Color != "0")
                                {
                                    string[] c = visit.Color.Split(',');
                                    visit.Color = string.Empty;
                                    for (int i = 0; i < 3; i++)
                                    {
                                        visit.Color += Convert.ToInt32(c[i]).ToString("X2");
                                    }
                                }
                            }

                            if (vrlDr["adr_IdObiektu"] != DBNull.Value)
                            {
                                visit.CustomerId = Convert.ToInt32(vrlDr["adr_IdObiektu"]);
                            }

                            // As in VisitList, the desc and result text are read before the
                            // dalnotia block is stripped, and the result text overwrites any value
                            // read from zd_Uwagi.
                            if (vrlDr["zdo_Opis"] != DBNull.Value)
                            {
                                visit.HtmlDesc = Convert.ToString(vrlDr["zdo_Opis"]);
                                visit.Description = GetDescription(visit.HtmlDesc);
                                visit.ResultText = GetResult(visit.HtmlDesc);
                                visit.HtmlDesc = PrepareHtmlDesc(visit.HtmlDesc);
                            }

                            if (vrlDr["zd_DniTygodnia"] != DBNull.Value)
                            {
                                visit.WeekDays = Convert.ToInt16(vrlDr["zd_DniTygodnia"]);
                            }

                            if (vrlDr["zd_Robocze"] != DBNull.Value)
                            {
                                visit.WorkDays = Convert.ToInt16(vrlDr["zd_Robocze"]);
                            }

                            if (vrlDr["timestamp"] != DBNull.Value)
                            {
                                visit.Timestamp = Convert.ToInt64(vrlDr["timestamp"]);
                            }

                            if (vrlDr["zd_Personel"] != DBNull.Value)
                            {
                                visit.Caretaker = Convert.ToInt32(vrlDr["zd_Personel"]);
                            }
                            else
                            {
                                visit.Caretaker = 0;
                            }

                            if (vrlDr["zd_Rodzaj"] != DBNull.Value)
                            {
                                visit.Type = Convert.ToInt16(vrlDr["zd_Rodzaj"]);
                            }

                            if (vrlDr["zd_Priorytet"] != DBNull.Value)
                            {
                                visit.Priority = Convert.ToByte(vrlDr["zd_Priorytet"]);
                            }

                            // A flag value of 1 resets begin, end and time to the 1970 values,
                            // which gives a duration of 0 in ConvertToJSON.
                            if (vrlDr["zd_BezCzasu"] != DBNull.Value)
                            {
                                if (Convert.ToByte(vrlDr["zd_BezCzasu"]) == 1)
                                {
                                    visit.Begin = new DateTime(1970, 1, 1, 0, 0, 0);
                                    visit.Time = "0000";
                                    visit.End = new DateTime(1970, 1, 1, 0, 0, 0);
                                }
                            }
                            
                            //wyszukiwanie danych klienta w przypadku kiedy nie są one zsynchronizowane
                            if (vrlDr["dc_id0"] == DBNull.Value)
                            {
                                // The customer data is looked up only when dc_id0 is null;
                                // otherwise an empty Hashtable keeps mv_customer out of the JSON.
                                visit.Customer = Cl_eltaVio.CustomerGet(vrpConnection, visit.CustomerId);
                            }
                            else
                            {
                                visit.Customer = new Hashtable();
                            }
                            
                            if (vrlDr["zd_coIle"] != DBNull.Value)
                            {
                                visit.HowOften = Convert.ToInt32(vrlDr["zd_coIle"]);                            
                            }

                            if (vrlDr["zd_KoniecPowtorzen"] != DBNull.Value)
                            {
                                visit.CycleEndDate = Convert.ToDateTime(vrlDr["zd_KoniecPowtorzen"]);
                            }
                            if (vrlDr["zd_RodzajPowtorzen"] != DBNull.Value)
                            {
                                visit.CycleType = Convert.ToInt32(vrlDr["zd_RodzajPowtorzen"]);
                            }

                            vrlVisitList.Add(visit);
                        }
                        vrlDr.Close();
                    }
                    // The same conversion as VisitList, so both lists give the device the same
                    // keys and the same mv_sync rules.
                    return ConvertToJSON(vrlVisitList);
                }
                catch
                {
                    throw;
                }
            }
        }
        #endregion

        /// <summary>
        /// definicja szablonu html do notatki zadania
        /// </summary>
        internal static string PrepareHtmlDesc(string vrpCurrentHtml, string vrpDesc, string vrpResult)
        {
            try
            {
                // HtmlAgilityPack parses loose HTML without throwing on malformed markup. A null
                // or empty input therefore still yields a document, which then gets a body and the
                // dalnotia block.
                HtmlDocument vrlDocument = new HtmlDocument();
                vrlDocument.LoadHtml(vrpCurrentHtml);

                // The dalnotia element wraps the structured sections (description, result, survey,
                // photos) inside the note's body. When it is missing, the full four-fieldset
                // skeleton is built and appended as the last child of body.
                HtmlNode vrlDalnotiaNode = vrlDocument.DocumentNode.SelectSingleNode("//dalnotia");

                if (vrlDalnotiaNode == null)
                {
                    HtmlNode vrlBodyNode = BodyNode(vrlDocument);
                    if (vrlBodyNode != null)
                    {

                        // The new dalnotia node is filled with all four fieldsets while detached
                        // and attached to the body only at the end, after the other sections.
                        vrlDalnotiaNode = new HtmlNode(HtmlNodeType.Element, vrlDocument, 0) { Name = "dalnotia" };
                        #region D E S C
                        HtmlNode vrlFieldsetDesc = new HtmlNode(HtmlNodeType.Element, vrlDocument, 1) { Name = "fieldset" };

                        HtmlNode vrlLegendDesc = new HtmlNode(HtmlNodeType.Element, vrlDocument, 2) { Name = "legend" };
                        vrlLegendDesc.Attributes.Add("style", "color:blue;");
                        vrlLegendDesc.InnerHtml = "&nbsp;Opis&nbsp;";

                        vrlFieldsetDesc.AppendChild(vrlLegendDesc);
                        // The desc element is created empty here; it is filled with the encoded
                        // description at the end of the method, together with result.
                        vrlFieldsetDesc.AppendChild(new HtmlNode(HtmlNodeType.Element, vrlDocument, 3) { Name = "desc" });

                        vrlDalnotiaNode.AppendChild(vrlFieldsetDesc);
                        #endregion

                        #region R E S U L T
                        HtmlNode vrlFieldsetResult = new HtmlNode(HtmlNodeType.Element, vrlDocument, 4) { Name = "fieldset" };

                        HtmlNode vrlLegendResult = new HtmlNode(HtmlNodeType.Element, vrlDocument, 5) { Name = "legend" };
                        vrlLegendResult.Attributes.Add("style", "color:blue;");
                        vrlLegendResult.InnerHtml = "&nbsp;Rezultat&nbsp;";

                        vrlFieldsetResult.AppendChild(vrlLegendResult);
                        // Result follows description in the fixed order desc, result, survey,
                        // photo. Only desc and result are filled by this method; survey and photo
                        // stay empty.
                        vrlFieldsetResult.AppendChild(new HtmlNode(HtmlNodeType.Element, vrlDocument, 6) { Name = "result" });

                        vrlDalnotiaNode.AppendChild(vrlFieldsetResult);
                        #endregion

                        #region S U R V E Y
                        HtmlNode vrlFieldsetSurvey = new HtmlNode(HtmlNodeType.Element, vrlDocument, 7) { Name = "fieldset" };

                        HtmlNode vrlLegendSurvey = new HtmlNode(HtmlNodeType.Element, vrlDocument, 8) { Name = "legend" };
                        vrlLegendSurvey.Attributes.Add("style", "color:blue;");
                        vrlLegendSurvey.InnerHtml = "&nbsp;Ankieta&nbsp;";

                        vrlFieldsetSurvey.AppendChild(vrlLegendSurvey);
                        vrlFieldsetSurvey.AppendChild(new HtmlNode(HtmlNodeType.Element, vrlDocument, 9) { Name = "survey" });

                        vrlDalnotiaNode.AppendChild(vrlFieldsetSurvey);
                        #endregion

                        #region P H O T O
                        HtmlNode vrlFieldsetPhoto = new HtmlNode(HtmlNodeType.Element, vrlDocument, 10) { Name = "fieldset" };

                        HtmlNode vrlLegendPhoto = new HtmlNode(HtmlNodeType.Element, vrlDocument, 11) { Name = "legend" };
                        vrlLegendPhoto.Attributes.Add("style", "color:blue;");
                        vrlLegendPhoto.InnerHtml = "&nbsp;Zdjęcia&nbsp;";

                        vrlFieldsetPhoto.AppendChild(vrlLegendPhoto);
                        vrlFieldsetPhoto.AppendChild(new HtmlNode(HtmlNodeType.Element, vrlDocument, 12) { Name = "photo" });

                        vrlDalnotiaNode.AppendChild(vrlFieldsetPhoto);
                        #endregion

                        // Appending as the last child of body places the block after any content
                        // the note already had.
                        vrlBodyNode.AppendChild(vrlDalnotiaNode);
                    }
                }
                else
                {
                    // Each section is checked on its own. A dalnotia that holds only a desc
                    // fieldset gets result, survey and photo fieldsets appended after its existing
                    // children, in that order.
                    if (vrlDocument.DocumentNode.SelectSingleNode("//dalnotia/fieldset/desc") == null)
                    {
                        // CreateNode parses the fragment on its own. The result is identical in
                        // shape to the nodes built in the other branch, so the lookups below find
                        // it either way.
                        vrlDalnotiaNode.AppendChild(HtmlNode.CreateNode("<fieldset><legend style=\"color:blue;\">&nbsp;Opis&nbsp;</legend><desc></desc></fieldset>"));
                    }

                    if (vrlDocument.DocumentNode.SelectSingleNode("//dalnotia/fieldset/result") == null)
                    {
                        vrlDalnotiaNode.AppendChild(HtmlNode.CreateNode("<fieldset><legend style=\"color:blue;\">&nbsp;Rezultat&nbsp;</legend><result></result></fieldset>"));
                    }

                    if (vrlDocument.DocumentNode.SelectSingleNode("//dalnotia/fieldset/survey") == null)
                    {
                        vrlDalnotiaNode.AppendChild(HtmlNode.CreateNode("<fieldset><legend style=\"color:blue;\">&nbsp;Ankieta&nbsp;</legend><survey></survey></fieldset>"));
                    }

                    if (vrlDocument.DocumentNode.SelectSingleNode("//dalnotia/fieldset/photo") == null)
                    {
                        vrlDalnotiaNode.AppendChild(HtmlNode.CreateNode("<fieldset><legend style=\"color:blue;\">&nbsp;Zdjęcia&nbsp;</legend><photo></photo></fieldset>"));
                    }
                }

                // Both lookups expect the desc and result nodes inside a fieldset under dalnotia.
                // When the document has no body, one is added at its end to hold dalnotia.
                vrlDocument.DocumentNode.SelectSingleNode("//dalnotia/fieldset/desc").InnerHtml = HtmlDocument.HtmlEncode(vrpDesc ?? "");
                // HtmlEncode escapes markup characters, and a null becomes an empty string. For
                // example, "a<b" is stored as "a&lt;b", which GetDescription or GetResult turn
                // back into "a<b".
                vrlDocument.DocumentNode.SelectSingleNode("//dalnotia/fieldset/result").InnerHtml = HtmlDocument.HtmlEncode(vrpResult ?? "");

                // Returns the whole document, including doctype and head, and not just the body.
                return vrlDocument.DocumentNode.OuterHtml;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// The note's body, which holds dalnotia as a direct child. A note with no body, such as
        /// an empty one, gets one added at its end.
        /// </summary>
        internal static HtmlNode BodyNode(HtmlDocument vrpDocument)
        {
            // Takes the first body found anywhere in the document.
            HtmlNode vrlBodyNode = vrpDocument.DocumentNode.SelectSingleNode("//body");
            if (vrlBodyNode == null)
            {
                // The new body is attached as the last child of the document node itself, not
                // inside an html element, and this method returns the same node.
                vrlBodyNode = vrpDocument.CreateElement("body");
                vrpDocument.DocumentNode.AppendChild(vrlBodyNode);
            }
            return vrlBodyNode;
        }

        /// <summary>
        /// Strips the dalnotia section from a stored note and returns the remaining HTML. HTML
        /// without a dalnotia element comes back as parsed and re-serialised by HtmlAgilityPack.
        /// </summary>
        internal static string PrepareHtmlDesc(string vrpCurrentHtml)
        {
            try
            {
                // Parses the stored note so the dalnotia node can be found by the same path used
                // when it was written.
                HtmlDocument vrlDocument = new HtmlDocument();
                vrlDocument.LoadHtml(vrpCurrentHtml);

                HtmlNode vrlDalnotiaNode = vrlDocument.DocumentNode.SelectSingleNode("//dalnotia");

                // Notes without a dalnotia block pass through unchanged apart from
                // re-serialisation.
                if (vrlDalnotiaNode != null)
                {
                    // The dalnotia block is removed before the note goes to the device, because
                    // its description and result already travel as separate mv_desc and
                    // mv_resulttext fields. This assumes dalnotia is a direct child of body; if it
                    // is nested deeper, RemoveChild throws.
                    vrlDocument.DocumentNode.SelectSingleNode("//body").RemoveChild(vrlDalnotiaNode, false);
                }

                // The result is what ConvertToJSON sends as mv_htmldesc, while the removed text
                // travels as mv_desc and mv_resulttext.
                return vrlDocument.DocumentNode.OuterHtml;
            }
            catch
            {
                throw;
            }
        }

        internal static string GetDescription(string vrpDesc)
        {
            try
            {
                // Each call parses the note anew. VisitList and VisitChangesList therefore parse
                // the same note three times per row, once each for description, result and
                // stripping.
                HtmlDocument vrlDocument = new HtmlDocument();
                vrlDocument.LoadHtml(vrpDesc);

                // Uses the same path that PrepareHtmlDesc fills, so only a desc element inside a
                // fieldset directly under dalnotia counts.
                HtmlNode vrlDescNode = vrlDocument.DocumentNode.SelectSingleNode("//dalnotia/fieldset/desc");

                if (vrlDescNode != null)
                {
                    // InnerText drops any tags inside desc, and DeEntitize decodes entities, which
                    // reverses the HtmlEncode done when the text was written. The two ?? "" guards
                    // make the method return an empty string rather than null.
                    return HtmlEntity.DeEntitize(vrlDescNode.InnerText ?? "") ?? "";
                }
                else
                {
                    // A note without the desc section yields an empty string, and that empty
                    // string replaces the visit's description.
                    return "";
                }
            }
            catch
            {
                throw;
            }
        }

        internal static string GetResult(string vrpDesc)
        {
            try
            {
                // Parses the note on its own, independently of GetDescription, so either method
                // can be called alone.
                HtmlDocument vrlDocument = new HtmlDocument();
                vrlDocument.LoadHtml(vrpDesc);

                // Same path convention as PrepareHtmlDesc: a result element inside a fieldset
                // directly under dalnotia.
                HtmlNode vrlResultNode = vrlDocument.DocumentNode.SelectSingleNode("//dalnotia/fieldset/result");

                if (vrlResultNode != null)
                {
                    // The stored "a&lt;b" comes back as "a<b", so what the device receives as
                    // mv_resulttext matches what it sent.
                    return HtmlEntity.DeEntitize(vrlResultNode.InnerText ?? "") ?? "";
                }
                else
                {
                    // A missing result section returns an empty string. The callers assign this to
                    // ResultText, so a value read earlier from zd_Uwagi is replaced by it.
                    return "";
                }
            }
            catch
            {
                throw;
            }
        }
        #endregion
    }
}
