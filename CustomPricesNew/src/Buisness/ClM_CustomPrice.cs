/*
 * Pulls five related record sets for a device from SQL Server stored procedures (promotions, their
 * warehouse links, additional object links, object types with priorities, and value rows) and
 * returns each set as a JSON array of objects. Each set has a group of four static methods: a
 * Count that sizes the transfer, a List that reads one batch of rows into entity objects, and OK
 * and END calls that pass the set's marker string to inherited helpers. The List methods fill one
 * entity per reader row, skipping DBNull columns, and then hand the list to a private
 * ConvertToJSON overload. That overload tags each row with syncType 1 and its own id key, or
 * syncType 0 and a generic "id" key when the row's key fields are all zero.
 */
using System;
using MobileBase.Buisness;
using System.Data;
using System.Data.SqlClient;
using CustomPricesNew.Entity;
using MobileBase.Utilities;
using JSON;
using System.Collections.Generic;
using System.Collections;

namespace CustomPricesNew.Buisness
{
    //==============================================================================
    //
    // Data delivery class for custom prices
    //
    //==============================================================================
    public class ClM_CustomPrice : ClM_Object {
        /// <summary>
        /// Runs zzs_mob_CustomPricesNewList for the device, asking for at most vrpNumberOfRows
        /// rows, and returns the promotions it reads as a JSON array string; with no rows the
        /// result is an empty JSON array.
        /// </summary>
        public static String CustomPricesList(SqlConnection vrpConnection, String vrpDeviceId, int vrpNumberOfRows) {

            // The command is disposed when the block ends, but the connection is only borrowed:
            // the caller must pass an open connection and remains responsible for closing it.
            using (SqlCommand cmd = new SqlCommand("zzs_mob_CustomPricesNewList")) {
                List<ClE_Promotion> _promotions = new List<ClE_Promotion>();
                ClE_Promotion _promotion = null;

                // CommandType.StoredProcedure makes the command text a procedure name, so the two
                // parameters are bound by name rather than placed in SQL text.
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Connection = vrpConnection;
                // Direction is set to Input explicitly here; the other List methods rely on Input
                // being the SqlParameter default, so both forms behave the same.
                SqlParameter deviceIdParam = new SqlParameter("@device_id", SqlDbType.VarChar) {Direction = ParameterDirection.Input, Value = vrpDeviceId };
                SqlParameter numberOfRecordsParam = new SqlParameter("@numberofrecords", SqlDbType.Int) { Direction = ParameterDirection.Input, Value = vrpNumberOfRows };
                cmd.Parameters.Add(deviceIdParam);
                cmd.Parameters.Add(numberOfRecordsParam);
                // Any exception from executing or reading is rethrown unchanged with its original
                // stack trace, and the using blocks still dispose the reader and the command.
                try {
                using (SqlDataReader r1 = cmd.ExecuteReader()) {
                    while (r1.Read()) {
                            // A new entity is created for every row, so no values carry over
                            // between rows.
                            _promotion = new ClE_Promotion();
                            // Each column is copied only when it is not DBNull; a NULL column
                            // leaves the property at whatever value a new ClE_Promotion starts
                            // with, which is what the deletion test in ConvertToJSON later reads.
                            if (r1["pr_id"] != DBNull.Value) {_promotion.PrId = System.Convert.ToInt32(r1["pr_id"]);}
                            if (r1["pr_nazwa"] != DBNull.Value) {_promotion.Name = System.Convert.ToString(r1["pr_nazwa"]);}
                            if (r1["pr_opis"] != DBNull.Value) {_promotion.Description = System.Convert.ToString(r1["pr_opis"]);}
                            if (r1["pr_typ"] != DBNull.Value) {_promotion.Typ = System.Convert.ToInt32(r1["pr_typ"]);}
                            if (r1["pr_towartyp"] != DBNull.Value) {_promotion.TowarTyp = System.Convert.ToInt32(r1["pr_towartyp"]);}
                            if (r1["pr_grt_Id"] != DBNull.Value) {_promotion.GrtId = System.Convert.ToInt32(r1["pr_grt_Id"]);}
                            if (r1["pr_ctw_Id"] != DBNull.Value) {_promotion.CtwId = System.Convert.ToInt32(r1["pr_ctw_Id"]);}
                            if (r1["pr_kontrahenttyp"] != DBNull.Value) {_promotion.KontrahentTyp = System.Convert.ToInt32(r1["pr_kontrahenttyp"]);}
                            if (r1["pr_grk_Id"] != DBNull.Value) {_promotion.GrkId = System.Convert.ToInt32(r1["pr_grk_Id"]);}
                            if (r1["pr_ckh_Id"] != DBNull.Value) {_promotion.CkhId = System.Convert.ToInt32(r1["pr_ckh_Id"]);}
                            if (r1["pr_okrestyp"] != DBNull.Value) {_promotion.OkresTyp = System.Convert.ToInt32(r1["pr_okrestyp"]);}
                            // Convert.ToDateTime on the date columns throws if the provider
                            // returns a value that cannot be converted, which ends the whole batch
                            // through the rethrow.
                            if (r1["pr_dataod"] != DBNull.Value) {_promotion.DataOd = System.Convert.ToDateTime(r1["pr_dataod"]);}
                            if (r1["pr_datado"] != DBNull.Value) {_promotion.DataDo = System.Convert.ToDateTime(r1["pr_datado"]);}
                            if (r1["pr_dni"] != DBNull.Value) { _promotion.Dni = System.Convert.ToString(r1["pr_dni"]); }
                            // The hour columns are read as full DateTime values; only their time
                            // part is used when they are written to JSON.
                            if (r1["pr_godzinaod"] != DBNull.Value) {_promotion.GodzinaOd = System.Convert.ToDateTime(r1["pr_godzinaod"]);}
                            if (r1["pr_godzinado"] != DBNull.Value) {_promotion.GodzinaDo = System.Convert.ToDateTime(r1["pr_godzinado"]);}
                            if (r1["pr_magazyntyp"] != DBNull.Value) {_promotion.MagazynTyp = System.Convert.ToInt32(r1["pr_magazyntyp"]);}
                            if (r1["pr_cenapoziom"] != DBNull.Value) {_promotion.CenaPoziom = System.Convert.ToInt32(r1["pr_cenapoziom"]);}
                            // pr_wartosc is kept as decimal, so the exact database value is
                            // preserved rather than rounded through floating point.
                            if (r1["pr_wartosc"] != DBNull.Value) { _promotion.Wartosc = System.Convert.ToDecimal(r1["pr_wartosc"]); }
                            if (r1["pr_wl_symbol"] != DBNull.Value) {_promotion.CurrencySymbol = System.Convert.ToString(r1["pr_wl_symbol"]);}
                            if (r1["pr_wbn_id"] != DBNull.Value) { _promotion.WbnId = System.Convert.ToInt32(r1["pr_wbn_id"]); }
                            // The flag-like columns are narrowed to Int16; Convert.ToInt16 throws
                            // OverflowException for values outside -32768..32767 instead of
                            // truncating.
                            if (r1["pr_aktywny"] != DBNull.Value) {_promotion.Aktywny = System.Convert.ToInt16(r1["pr_aktywny"]);}
                            if (r1["pr_zrodloid"] != DBNull.Value) {_promotion.SourceId = System.Convert.ToInt32(r1["pr_zrodloid"]);}
                            if (r1["pr_sklepid"] != DBNull.Value) {_promotion.ShopId = System.Convert.ToInt32(r1["pr_sklepid"]);}
                            if (r1["pr_niePokazujRabatu"] != DBNull.Value) {_promotion.DontShowDiscount = System.Convert.ToInt16(r1["pr_niePokazujRabatu"]);}
                            if (r1["pr_producent"] != DBNull.Value) {_promotion.Producent = System.Convert.ToInt16(r1["pr_producent"]);}
                            if (r1["pr_dostawca"] != DBNull.Value) {_promotion.Dostawca = System.Convert.ToInt16(r1["pr_dostawca"]);}
                            if (r1["pr_autogenerate"] != DBNull.Value) {_promotion.AutoGenerate = System.Convert.ToInt16(r1["pr_autogenerate"]);}
                            if (r1["pr_number"] != DBNull.Value) {_promotion.Number = System.Convert.ToInt32(r1["pr_number"]);}

                            // Rows keep the order in which the stored procedure returns them.
                            _promotions.Add(_promotion);
                        }
                        // Disposal at the end of the using block would also close the reader;
                        // closing it here frees the connection for the next command before the
                        // JSON is built.
                        r1.Close();
                    }

                    // JSON conversion happens after the reader is closed, so a failure while
                    // building the JSON does not leave an open reader on the connection.
                    return ConvertToJSON(_promotions);

                } catch (Exception) {
                    // A bare throw keeps the original exception and stack trace, unlike throw with
                    // the exception variable.
                    throw;
                }
            }
        }
        /// <summary>
        /// Asks the count procedure how many promotion rows remain for the device and returns the
        /// total together with the packet size as JSON.
        /// </summary>
        public static String CustomPricesCount(SqlConnection vrpConnection, int vrpPacketSize, string vrpDeviceId, int vrpExistingCount) {
            // vrpExistingCount is passed to the count helper as well as used below, so it counts
            // packets already sent, not rows.
            int count = GetCount(vrpConnection, vrpDeviceId, "zzs_mob_CustomPricesNewCount", vrpExistingCount);
            // When nothing remains, the END step for the "cp_pr_idN" marker runs at once, before
            // the count is returned.
            if (count == 0)
                CustomPricesListEND(vrpConnection, vrpDeviceId);
            // The reported total adds the rows already delivered; for example packet size 100, 2
            // packets already sent and 35 rows remaining gives 35 + 2 * 100 = 235.
            return ConvertCountToJSON(count + vrpExistingCount * vrpPacketSize, vrpPacketSize);
        }
        /// <summary>
        /// Passes the number of records the device reports for this batch, with the promotions
        /// marker, to the inherited ProcedureOK helper.
        /// </summary>
        public static void CustomPricesListOK(SqlConnection vrpConnection, int vrpNumberOfRecords, String vrpDeviceId) {
            // The marker string "cp_pr_idN" must match the one used in CustomPricesListEND, so
            // that both calls refer to the same promotion set.
            ProcedureOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "cp_pr_idN");
        }
        /// <summary>
        /// Ends the promotion transfer for the device through ProcedureEND; it is also called
        /// automatically by CustomPricesCount when the count is zero.
        /// </summary>
        public static void CustomPricesListEND(SqlConnection vrpConnection, String vrpDeviceId) {
            ProcedureEND(vrpConnection, vrpDeviceId, "cp_pr_idN");
        }
        /// <summary>
        /// Reads one batch of warehouse links (zzs_mob_CustomPricesNewWarehouseList) for the device
        /// and returns them as a JSON array; it follows the same read pattern as CustomPricesList.
        /// </summary>
        public static String WarehousesList(SqlConnection vrpConnection, String vrpDeviceId, Int32 vrpNumberOfRecords) {

            using (SqlCommand cmd = new SqlCommand("zzs_mob_CustomPricesNewWarehouseList")) {

                // The list collects rows and is then passed to the ClE_Warehouse overload of
                // ConvertToJSON, which overload resolution selects from the element type.
                List<ClE_Warehouse> _warehouses = new List<ClE_Warehouse>();
                ClE_Warehouse _warehouse = null;

                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Connection = vrpConnection;
                // No Direction is given, so both parameters use the default Input direction.
                SqlParameter deviceIdParam = new SqlParameter("@device_id", SqlDbType.VarChar) { Value = vrpDeviceId };
                SqlParameter numberOfRecordsParam = new SqlParameter("@numberofrecords", SqlDbType.Int) { Value = vrpNumberOfRecords };
                cmd.Parameters.Add(deviceIdParam);
                cmd.Parameters.Add(numberOfRecordsParam);
                try {
                    // The reader is disposed even if a conversion throws partway through the rows.
                    using (SqlDataReader r1 = cmd.ExecuteReader()) {
                        while (r1.Read()) {
                            _warehouse = new ClE_Warehouse();
                            // pm_pr_id and pm_mag_id both being zero later marks the row as a
                            // deletion, so a NULL in both columns leads to the same result as
                            // explicit zeros if the entity starts at zero.
                            if (r1["pm_id"] != DBNull.Value) {_warehouse.PmId = Convert.ToInt32(r1["pm_id"]);}
                            if (r1["pm_pr_id"] != DBNull.Value) {_warehouse.PrId = Convert.ToInt32(r1["pm_pr_id"]);}
                            if (r1["pm_mag_id"] != DBNull.Value) {_warehouse.MagId = Convert.ToInt32(r1["pm_mag_id"]);}

                            _warehouses.Add(_warehouse);
                        }
                        r1.Close();
                    }

                    // Built only after the reader is closed, as in CustomPricesList.
                    return ConvertToJSON(_warehouses);

                } catch (Exception) {
                    // Rethrows without changing the exception.
                    throw;
                }

            }
        }
        /// <summary>
        /// Same counting rule as CustomPricesCount, using the warehouse count procedure, and it
        /// ends the warehouse set when nothing remains.
        /// </summary>
        public static String WarehousesCount(SqlConnection vrpConnection, Int32 vrpPacketSize, String vrpDeviceId, Int32 vrpExistingCount) {
            // Passes the packets already sent to the count procedure through the inherited
            // GetCount helper.
            int count = GetCount(vrpConnection, vrpDeviceId, "zzs_mob_CustomPricesNewWarehouseCount", vrpExistingCount);
            if (count == 0)
                WarehousesListEND(vrpConnection, vrpDeviceId);
            // For example, packet size 50, 3 packets already sent and 0 remaining reports 150,
            // after WarehousesListEND has already run.
            return ConvertCountToJSON(count + vrpExistingCount * vrpPacketSize, vrpPacketSize);
        }
        /// <summary>
        /// Records a finished warehouse batch under the "cp_pm_idN" marker, the same marker used by
        /// WarehousesListEND.
        /// </summary>
        public static void WarehousesListOK(SqlConnection vrpConnection, Int32 vrpNumberOfRecords, String vrpDeviceId) {
            ProcedureOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "cp_pm_idN");
        }

        /// <summary>
        /// Ends the warehouse transfer; reached either by a direct call or from WarehousesCount
        /// when the count is zero.
        /// </summary>
        public static void WarehousesListEND(SqlConnection vrpConnection, String vrpDeviceId) {
            ProcedureEND(vrpConnection, vrpDeviceId, "cp_pm_idN");
        }
        /// <summary>
        /// Reads one batch of additional object links (zzs_mob_CustomPricesNewAdditionalList) into
        /// ClE_Additional entities and returns them as JSON.
        /// </summary>
        public static String AdditionalsList(SqlConnection vrpConnection, String vrpDeviceId, Int32 vrpNumberOfRecords) {
            using (SqlCommand cmd = new SqlCommand("zzs_mob_CustomPricesNewAdditionalList")) {

                List<ClE_Additional> _additionals = new List<ClE_Additional>();
                ClE_Additional _additional = null;
                
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Connection = vrpConnection;
                SqlParameter deviceIdParam = new SqlParameter("@device_id", SqlDbType.VarChar) { Value = vrpDeviceId };
                SqlParameter numberOfRecordsParam = new SqlParameter("@numberofrecords", SqlDbType.Int) { Value = vrpNumberOfRecords };
                cmd.Parameters.Add(deviceIdParam);
                cmd.Parameters.Add(numberOfRecordsParam);
                try {
                    // Same reader lifetime as the other List methods: closed before conversion and
                    // disposed on every path.
                    using (SqlDataReader r1 = cmd.ExecuteReader()) {
                        while (r1.Read()) {
                            _additional = new ClE_Additional();
                            // pd_obid is copied but takes no part in the deletion test; only
                            // pd_pr_id and pd_obtyp do.
                            if (r1["pd_id"] != DBNull.Value) {_additional.PdId = Convert.ToInt32(r1["pd_id"]);}
                            if (r1["pd_pr_id"] != DBNull.Value) {_additional.PrId = Convert.ToInt32(r1["pd_pr_id"]);}
                            if (r1["pd_obid"] != DBNull.Value) {_additional.ObId = Convert.ToInt32(r1["pd_obid"]);}
                            if (r1["pd_obtyp"] != DBNull.Value) {_additional.ObTyp = Convert.ToInt32(r1["pd_obtyp"]);}

                            _additionals.Add(_additional);
                        }
                        r1.Close();
                    }

                    // Selects the ClE_Additional overload of ConvertToJSON.
                    return ConvertToJSON(_additionals);

                } catch (Exception) {
                    throw;
                }

            }
        }
        /// <summary>
        /// Counts the remaining additional rows, ends the set when none remain, and returns the
        /// total that includes rows already sent.
        /// </summary>
        public static String AdditionalCount(SqlConnection vrpConnection, Int32 vrpPacketSize, String vrpDeviceId, Int32 vrpExistingCount) {
            int count = GetCount(vrpConnection, vrpDeviceId, "zzs_mob_CustomPricesNewAdditionalCount", vrpExistingCount);
            if (count == 0)
                AdditionalListEND(vrpConnection, vrpDeviceId);
            return ConvertCountToJSON(count + vrpExistingCount * vrpPacketSize, vrpPacketSize);
        }
        /// <summary>
        /// Confirms an additional-links batch under the "cp_pd_idN" marker.
        /// </summary>
        public static void AdditionalListOK(SqlConnection vrpConnection, Int32 vrpNumberOfRecords, String vrpDeviceId) {
            ProcedureOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "cp_pd_idN");
        }
        /// <summary>
        /// Ends the additional-links transfer under the same "cp_pd_idN" marker used by
        /// AdditionalListOK.
        /// </summary>
        public static void AdditionalListEND(SqlConnection vrpConnection, String vrpDeviceId) {
            ProcedureEND(vrpConnection, vrpDeviceId, "cp_pd_idN");
        }
        /// <summary>
        /// Reads one batch of object types from the priority procedure and returns them as JSON;
        /// the method name and the procedure name differ, but both refer to the same record set.
        /// </summary>
        public static String ObjectTypesList(SqlConnection vrpConnection, String vrpDeviceId, Int32 vrpNumberOfRecords) {

            // The procedure is zzs_mob_CustomPricesNewPriorityList, so each returned row carries
            // an xor_priorytet value along with its type fields.
            using (SqlCommand cmd = new SqlCommand("zzs_mob_CustomPricesNewPriorityList")) {

                List<ClE_ObjectType> _objectTypes = new List<ClE_ObjectType>();
                ClE_ObjectType _objectType = null;
                
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Connection = vrpConnection;
                SqlParameter deviceIdParam = new SqlParameter("@device_id", SqlDbType.VarChar) { Value = vrpDeviceId };
                SqlParameter numberOfRecordsParam = new SqlParameter("@numberofrecords", SqlDbType.Int) { Value = vrpNumberOfRecords };
                cmd.Parameters.Add(deviceIdParam);
                cmd.Parameters.Add(numberOfRecordsParam);
                try {
                    using (SqlDataReader r1 = cmd.ExecuteReader()) {
                        while (r1.Read()) {
                            _objectType = new ClE_ObjectType();
                            // Text columns such as xor_symbol and xor_shortcut stay at the
                            // entity's starting value when NULL, which the JSON then writes out as
                            // is.
                            if (r1["xor_id"] != DBNull.Value) {_objectType.XorId = Convert.ToInt32(r1["xor_id"]);}
                            if (r1["xor_symbol"] != DBNull.Value) {_objectType.Symbol = Convert.ToString(r1["xor_symbol"]);}
                            if (r1["xor_nazwa"] != DBNull.Value) {_objectType.Name = Convert.ToString(r1["xor_nazwa"]);}
                            if (r1["xor_opis"] != DBNull.Value) {_objectType.Description = Convert.ToString(r1["xor_opis"]);}
                            if (r1["xor_obtyp"] != DBNull.Value) {_objectType.ObTyp = Convert.ToInt32(r1["xor_obtyp"]);}
                            if (r1["xor_obtyppow"] != DBNull.Value) {_objectType.ObTypPow = Convert.ToInt32(r1["xor_obtyppow"]);}
                            // xor_aktywny is narrowed to Int16, so values outside the Int16 range
                            // throw OverflowException.
                            if (r1["xor_aktywny"] != DBNull.Value) {_objectType.Active = Convert.ToInt16(r1["xor_aktywny"]);}
                            if (r1["xor_priorytet"] != DBNull.Value) {_objectType.Priorytet = Convert.ToInt32(r1["xor_priorytet"]);}
                            if (r1["xor_shortcut"] != DBNull.Value) {_objectType.Shortcut = Convert.ToString(r1["xor_shortcut"]);}

                            _objectTypes.Add(_objectType);
                        }
                        r1.Close();
                    }

                    // Selects the ClE_ObjectType overload, which builds its deletion test from
                    // ObTyp and ObTypPow.
                    return ConvertToJSON(_objectTypes);

                } catch (Exception) {
                    throw;
                }
            }
        }
        /// <summary>
        /// Counts remaining object-type rows through the priority count procedure and applies the
        /// same zero-means-END rule and total formula as the other Count methods.
        /// </summary>
        public static String ObjectTypesCount(SqlConnection vrpConnection, Int32 vrpPacketSize, String vrpDeviceId, Int32 vrpExistingCount) {
            int count = GetCount(vrpConnection, vrpDeviceId, "zzs_mob_CustomPricesNewPriorityCount", vrpExistingCount);
            if (count == 0)
                ObjectTypesListEND(vrpConnection, vrpDeviceId);
            return ConvertCountToJSON(count + vrpExistingCount * vrpPacketSize, vrpPacketSize);
        }
        /// <summary>
        /// Confirms an object-type batch under "cp_xor_idN".
        /// </summary>
        public static void ObjectTypesListOK(SqlConnection vrpConnection, Int32 vrpNumberOfRecords, String vrpDeviceId) {
            ProcedureOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "cp_xor_idN");
        }
        /// <summary>
        /// Ends the object-type transfer under "cp_xor_idN".
        /// </summary>
        public static void ObjectTypesListEND(SqlConnection vrpConnection, String vrpDeviceId) {
            ProcedureEND(vrpConnection, vrpDeviceId, "cp_xor_idN");
        }
        /// <summary>
        /// Reads one batch of value rows (zzs_mob_CustomPricesNewValueList), each tied to a
        /// promotion through pw_pr_id and ordered within it by pw_lp, and returns them as JSON.
        /// </summary>
        public static String ValuesList(SqlConnection vrpConnection, String vrpDeviceId, Int32 vrpNumberOfRecords) {
            using (SqlCommand cmd = new SqlCommand("zzs_mob_CustomPricesNewValueList")) {

                List<ClE_Value> _values = new List<ClE_Value>();
                ClE_Value _value = null;
                
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Connection = vrpConnection;
                SqlParameter deviceIdParam = new SqlParameter("@device_id", SqlDbType.VarChar) { Value = vrpDeviceId };
                SqlParameter numberOfRecordsParam = new SqlParameter("@numberofrecords", SqlDbType.Int) { Value = vrpNumberOfRecords };
                cmd.Parameters.Add(deviceIdParam);
                cmd.Parameters.Add(numberOfRecordsParam);
                try {
                    using (SqlDataReader r1 = cmd.ExecuteReader()) {
                        while (r1.Read()) {
                            _value = new ClE_Value();
                            // Each value row has its own id (pw_id) and a link to a promotion
                            // (pw_pr_id).
                            if (r1["pw_id"] != DBNull.Value) {_value.PwId = Convert.ToInt32(r1["pw_id"]);}
                            if (r1["pw_pr_id"] != DBNull.Value) {_value.PrId = Convert.ToInt32(r1["pw_pr_id"]);}
                            if (r1["pw_lp"] != DBNull.Value) {_value.Lp = Convert.ToInt32(r1["pw_lp"]);}
                            // The quantity bounds and the value are read as decimal to keep their
                            // exact database precision.
                            if (r1["pw_iloscod"] != DBNull.Value) {_value.IloscOd = Convert.ToDecimal(r1["pw_iloscod"]);}
                            if (r1["pw_iloscdo"] != DBNull.Value) {_value.IloscDo = Convert.ToDecimal(r1["pw_iloscdo"]);}
                            if (r1["pw_wartosc"] != DBNull.Value) {_value.Wartosc = Convert.ToDecimal(r1["pw_wartosc"]);}
                            // pw_xv_id is narrowed to Int16, so an id above 32767 throws
                            // OverflowException and aborts the batch.
                            if (r1["pw_xv_id"] != DBNull.Value) {_value.XvId = Convert.ToInt16(r1["pw_xv_id"]);}
                            if (r1["pw_aktywny"] != DBNull.Value) {_value.Aktywny = Convert.ToInt16(r1["pw_aktywny"]);}
                            if (r1["pw_opis"] != DBNull.Value) {_value.Description = Convert.ToString(r1["pw_opis"]);}

                            _values.Add(_value);
                        }
                        r1.Close();
                    }

                    // Selects the ClE_Value overload of ConvertToJSON.
                    return ConvertToJSON(_values);

                } catch (Exception) {
                    throw;
                }

            }
        }
        /// <summary>
        /// Counts the remaining value rows, ends the set at zero, and reports remaining rows plus
        /// packets already sent times the packet size.
        /// </summary>
        public static String ValuesCount(SqlConnection vrpConnection, Int32 vrpPacketSize, String vrpDeviceId, Int32 vrpExistingCount) {
            int count = GetCount(vrpConnection, vrpDeviceId, "zzs_mob_CustomPricesNewValueCount", vrpExistingCount);
            if (count == 0)
                ValuesListEND(vrpConnection, vrpDeviceId);
            return ConvertCountToJSON(count + vrpExistingCount * vrpPacketSize, vrpPacketSize);
        }
        /// <summary>
        /// Confirms a value batch under "cp_pw_idN".
        /// </summary>
        public static void ValuesListOK(SqlConnection vrpConnection, Int32 vrpNumberOfRecords, String vrpDeviceId) {
            ProcedureOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "cp_pw_idN");
        }
        /// <summary>
        /// Ends the value transfer under "cp_pw_idN".
        /// </summary>
        public static void ValuesListEND(SqlConnection vrpConnection, String vrpDeviceId) {
            ProcedureEND(vrpConnection, vrpDeviceId, "cp_pw_idN");
        }

        //==============================================================================
        // Conversion to Json
        //==============================================================================
        private static String ConvertToJSON(List<ClE_Warehouse> vrpWarehouses) {
            // Shows whether the current row is a deletion; it is reset for every row before use.
            bool isDeleted;

            ArrayList arrayList = new ArrayList();

            foreach (ClE_Warehouse _warehouse in vrpWarehouses) {

                // A row whose product and warehouse links are both 0 is sent as a deletion, for
                // example PmId 7, PrId 0 and MagId 0 becomes {"id":7,"syncType":0,...}.
                if ((_warehouse.PrId == 0) && (_warehouse.MagId == 0))
                    isDeleted = true;
                else
                    isDeleted = false;

                // A new Hashtable for each row; Add throws on a duplicate key, which the two
                // mutually exclusive branches below prevent for "syncType".
                Hashtable hashTable = new Hashtable();
                if (isDeleted == false) {
                    hashTable.Add("pm_id", _warehouse.PmId);
                    hashTable.Add("syncType", 1);
                }
                // Deleted rows carry their id under the generic "id" key instead of "pm_id", so
                // the receiver can tell deletions from updates by both key name and syncType.
                if (isDeleted) {
                    hashTable.Add("id", _warehouse.PmId);
                    hashTable.Add("syncType", 0);
                }
                // The link fields are written in both cases, so a deletion still contains pm_pr_id
                // and pm_mag_id with their zero values.
                hashTable.Add("pm_pr_id", _warehouse.PrId);
                hashTable.Add("pm_mag_id", _warehouse.MagId);

                arrayList.Add(hashTable);
            }

            // The ArrayList of Hashtables becomes a JSON array with one object per row.
            return JSON.JSON.JsonEncode(arrayList);
        }

        /// <summary>
        /// Turns promotions into JSON objects; deletion rows get "id" and syncType 0, and all other
        /// rows get "pr_id" and syncType 1, followed by every promotion field.
        /// </summary>
        private static String ConvertToJSON(List<ClE_Promotion> vrpPromotions) {

            ArrayList arrayList = new ArrayList();
            Boolean isDeleted;
            foreach (ClE_Promotion _promotion in vrpPromotions) {

                // A promotion counts as deleted only when all five fields (type, product group,
                // value, period type and price level) are zero; for example Typ 0 with Wartosc 5
                // is still sent as an update.
                if ((_promotion.Typ == 0) && (_promotion.GrtId == 0) && (_promotion.Wartosc == 0) && (_promotion.OkresTyp == 0) && (_promotion.CenaPoziom == 0))
                    isDeleted = true;
                else
                    isDeleted = false;

                // The two branches below are exclusive, so "syncType" is added once per row and
                // Hashtable.Add does not throw on a duplicate key.
                Hashtable hashTable = new Hashtable();
                if (isDeleted == false) {
                    hashTable.Add("pr_id", _promotion.PrId);
                    hashTable.Add("syncType", 1);
                }
                if (isDeleted) {
                    hashTable.Add("id", _promotion.PrId);
                    hashTable.Add("syncType", 0);
                }
                hashTable.Add("pr_nazwa", _promotion.Name);
                hashTable.Add("pr_opis", _promotion.Description);
                hashTable.Add("pr_typ", _promotion.Typ);
                hashTable.Add("pr_towartyp", _promotion.TowarTyp);
                hashTable.Add("pr_grt_id", _promotion.GrtId);
                hashTable.Add("pr_ctw_id", _promotion.CtwId);
                hashTable.Add("pr_kontrahenttyp", _promotion.KontrahentTyp);
                hashTable.Add("pr_grk_id", _promotion.GrkId);
                hashTable.Add("pr_ckh_id", _promotion.CkhId);
                hashTable.Add("pr_okrestyp", _promotion.OkresTyp);
                // Both dates go through Cl_Converter.ConvertDateTimeToLong, so they are sent as
                // numbers rather than date strings.
                hashTable.Add("pr_dataod", Cl_Converter.ConvertDateTimeToLong(_promotion.DataOd));
                hashTable.Add("pr_datado", Cl_Converter.ConvertDateTimeToLong(_promotion.DataDo));
                hashTable.Add("pr_dni", _promotion.Dni);
                // ToShortTimeString follows the current culture's short time pattern, so the same
                // hour can appear as "14:30" or "2:30 PM" depending on the server's culture.
                hashTable.Add("pr_godzinaod", _promotion.GodzinaOd.ToShortTimeString());
                hashTable.Add("pr_godzinado", _promotion.GodzinaDo.ToShortTimeString());
                hashTable.Add("pr_magazyntyp", _promotion.MagazynTyp);
                hashTable.Add("pr_cenapoziom", _promotion.CenaPoziom);
                // The decimal value is passed to the encoder unchanged.
                hashTable.Add("pr_wartosc", _promotion.Wartosc);
                hashTable.Add("pr_wl_symbol", _promotion.CurrencySymbol);
                hashTable.Add("pr_wbn_id", _promotion.WbnId);
                hashTable.Add("pr_aktywny", _promotion.Aktywny);
                hashTable.Add("pr_zrodloid", _promotion.SourceId);
                hashTable.Add("pr_sklepid", _promotion.ShopId);
                hashTable.Add("pr_niePokazujRabatu", _promotion.DontShowDiscount);
                hashTable.Add("pr_producent", _promotion.Producent);
                hashTable.Add("pr_dostawca", _promotion.Dostawca);
                hashTable.Add("pr_autogenerate", _promotion.AutoGenerate);
                hashTable.Add("pr_number", _promotion.Number);

                arrayList.Add(hashTable);
            }

            // All rows are encoded in a single call; an empty list gives an empty JSON array.
            String jsonData = JSON.JSON.JsonEncode(arrayList);
            return jsonData;
        }

        /// <summary>
        /// Converts additional links to JSON with the same id/syncType tagging as the other
        /// overloads.
        /// </summary>
        private static String ConvertToJSON(List<ClE_Additional> vrpAdditionals) {
            bool isDeleted;

            ArrayList arrayList = new ArrayList();

            foreach (ClE_Additional _additional in vrpAdditionals) {

                // PdId alone does not decide anything: a row is a deletion when both PrId and
                // ObTyp are 0, whatever ObId holds.
                if ((_additional.PrId == 0) && (_additional.ObTyp == 0))
                    isDeleted = true;
                else
                    isDeleted = false;

                Hashtable hashTable = new Hashtable();
                if (isDeleted == false) {
                    hashTable.Add("pd_id", _additional.PdId);
                    hashTable.Add("syncType", 1);
                }
                if (isDeleted) {
                    hashTable.Add("id", _additional.PdId);
                    hashTable.Add("syncType", 0);
                }
                // Link fields are written for both updates and deletions.
                hashTable.Add("pd_pr_id", _additional.PrId);
                hashTable.Add("pd_obid", _additional.ObId);
                hashTable.Add("pd_obtyp", _additional.ObTyp);

                arrayList.Add(hashTable);
            }

            return JSON.JSON.JsonEncode(arrayList);
        }

        /// <summary>
        /// Converts object types to JSON; the list here is named objects, but it is built and
        /// encoded the same way as in the other overloads.
        /// </summary>
        private static String ConvertToJSON(List<ClE_ObjectType> vrpObjectTypes) {
            bool isDeleted;

            ArrayList objects = new ArrayList();

            foreach (ClE_ObjectType _objectType in vrpObjectTypes) {

                // An object type is a deletion when both ObTyp and ObTypPow are 0; for example
                // XorId 4 with ObTyp 0 and ObTypPow 2 is still sent as an update keyed by
                // "xor_id".
                if ((_objectType.ObTyp == 0) && (_objectType.ObTypPow == 0))
                    isDeleted = true;
                else
                    isDeleted = false;

                Hashtable hashTable = new Hashtable();
                if (isDeleted == false) {
                    // Updates are keyed by "xor_id"; deletions use "id" in the branch below.
                    hashTable.Add("xor_id", _objectType.XorId);
                    hashTable.Add("syncType", 1);
                }
                if (isDeleted) {
                    hashTable.Add("id", _objectType.XorId);
                    hashTable.Add("syncType", 0);
                }
                hashTable.Add("xor_symbol", _objectType.Symbol);
                hashTable.Add("xor_nazwa", _objectType.Name);
                hashTable.Add("xor_opis", _objectType.Description);
                hashTable.Add("xor_obtyp", _objectType.ObTyp);
                hashTable.Add("xor_obtyppow", _objectType.ObTypPow);
                hashTable.Add("xor_aktywny", _objectType.Active);
                hashTable.Add("xor_priorytet", _objectType.Priorytet);
                hashTable.Add("xor_shortcut", _objectType.Shortcut);

                objects.Add(hashTable);
            }

            return JSON.JSON.JsonEncode(objects);
        }

        /// <summary>
        /// Converts value rows to JSON with the same tagging rule, using its own three-field
        /// deletion test.
        /// </summary>
        private static String ConvertToJSON(List<ClE_Value> vrpValues)
        {
            bool isDeleted;

            ArrayList arrayList = new ArrayList();

            foreach (ClE_Value _value in vrpValues) {

                // A value row is a deletion only when PrId, Lp and XvId are all 0; non-zero
                // quantities or value do not prevent this.
                if ((_value.PrId == 0) && (_value.Lp == 0) && (_value.XvId == 0))
                    isDeleted = true;
                else
                    isDeleted = false;

                Hashtable hashTable = new Hashtable();
                if (isDeleted == false) {
                    hashTable.Add("pw_id", _value.PwId);
                    hashTable.Add("syncType", 1);
                }
                if (isDeleted) {
                    hashTable.Add("id", _value.PwId);
                    hashTable.Add("syncType", 0);
                }
                // Every value field is written for both updates and deletions, so a deletion still
                // carries the quantity bounds and value.
                hashTable.Add("pw_pr_id", _value.PrId);
                hashTable.Add("pw_lp", _value.Lp);
                hashTable.Add("pw_iloscod", _value.IloscOd);
                hashTable.Add("pw_iloscdo", _value.IloscDo);
                hashTable.Add("pw_wartosc", _value.Wartosc);
                hashTable.Add("pw_xv_id", _value.XvId);
                hashTable.Add("pw_aktywny", _value.Aktywny);
                hashTable.Add("pw_opis", _value.Description);

                arrayList.Add(hashTable);
            }

            // Returns one JSON array for the whole batch, with one object per value row in reader
            // order.
            return JSON.JSON.JsonEncode(arrayList);
        }
    }
}
