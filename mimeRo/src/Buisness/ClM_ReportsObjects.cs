/*
 * Reads the filter and value definitions of one report through the sp_mob_FiltersList and
 * sp_mob_ValuesList stored procedures. It returns them as ArrayLists of Hashtables keyed by column
 * names. Each public method first fills a list of entities from the reader, leaving defaults where
 * a column is null. Only after the reader is disposed does it convert that list in a second pass.
 * ClM_ReportsSynchronization.ConvertToJson calls both methods once per report on its open
 * connection and nests the results under filters and values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using mimeRo.Entity;
using System.Data.SqlClient;
using System.Data;
using System.Collections;

namespace mimeRo.Buisness
{
    public class ClM_ReportsObjects
    {
        #region GET REPORT VALUES

        /// <summary>
        /// Filters Oluşturur,
        /// </summary>
        /// <param name="vrpConnection"></param>
        /// <param name="vrpReportId"></param>
        /// <returns></returns>
        public static ArrayList GetFilters(SqlConnection vrpConnection, int vrpReportId)
        {
            try
            {
                // Unlike ReportDataGet, this keeps every row whatever its rf_filtertype, so
                // callers receive filters of all types.
                List<ClE_Filter> _reports = new List<ClE_Filter>();
                using (SqlCommand _cmd = new SqlCommand("sp_mob_FiltersList"))
                {
                    _cmd.Connection = vrpConnection;
                    _cmd.CommandType = CommandType.StoredProcedure;

                    SqlParameter _parameter = new SqlParameter("@report_id", SqlDbType.Int) { Value = vrpReportId };
                    _cmd.Parameters.Add(_parameter);

                    // The connection must be open and, unless it allows multiple active result
                    // sets, have no other reader active. The using closes this reader before the
                    // caller issues its next command.
                    using (SqlDataReader _rd = _cmd.ExecuteReader())
                    {
                        while (_rd.Read())
                        {
                            ClE_Filter _entity = new ClE_Filter();

                            if (_rd["rf_id"] != DBNull.Value)
                            {
                                _entity.FilterId = Convert.ToInt32(_rd["rf_id"]);
                            }

                            if (_rd["rf_rp_id"] != DBNull.Value)
                            {
                                _entity.ReportId = Convert.ToInt32(_rd["rf_rp_id"]);
                            }

                            if (_rd["rf_type"] != DBNull.Value)
                            {
                                _entity.Type = Convert.ToString(_rd["rf_type"]);
                            }

                            if (_rd["rf_name"] != DBNull.Value)
                            {
                                _entity.Name = Convert.ToString(_rd["rf_name"]);
                            }

                            if (_rd["rf_required"] != DBNull.Value)
                            {
                                _entity.Required = Convert.ToInt16(_rd["rf_required"]);
                            }

                            if (_rd["rf_filtertype"] != DBNull.Value)
                            {
                                // rf_filtertype and rf_required are read as shorts, so stored
                                // values outside the Int16 range throw OverflowException.
                                _entity.FilterType = Convert.ToInt16(_rd["rf_filtertype"]);
                            }

                            if (_rd["rf_key"] != DBNull.Value)
                            {
                                _entity.Key = Convert.ToString(_rd["rf_key"]);
                            }

                            _reports.Add(_entity);
                        }
                    }
                }

                // A report with no filter rows yields an empty ArrayList rather than null.
                return ConvertToArrayFilters(_reports);
            }
            catch { throw; }
        }

        /// <summary>
        /// Valuess Oluşturur,
        /// </summary>
        /// <param name="vrpConnection"></param>
        /// <param name="vrpReportId"></param>
        /// <returns></returns>
        public static ArrayList GetValues(SqlConnection vrpConnection, int vrpReportId)
        {
            try
            {
                // Rows stay in the order the procedure returns them; rv_order is only copied here,
                // not used for sorting.
                List<ClE_Value> _reports = new List<ClE_Value>();
                using (SqlCommand _cmd = new SqlCommand("sp_mob_ValuesList"))
                {
                    _cmd.Connection = vrpConnection;
                    _cmd.CommandType = CommandType.StoredProcedure;

                    SqlParameter _parameter = new SqlParameter("@report_id", SqlDbType.Int) { Value = vrpReportId };
                    _cmd.Parameters.Add(_parameter);

                    using (SqlDataReader _rd = _cmd.ExecuteReader())
                    {
                        while (_rd.Read())
                        {
                            ClE_Value _entity = new ClE_Value();

                            if (_rd["rv_id"] != DBNull.Value)
                            {
                                _entity.ValueId = Convert.ToInt32(_rd["rv_id"]);
                            }

                            if (_rd["rv_rp_id"] != DBNull.Value)
                            {
                                _entity.ReportId = Convert.ToInt32(_rd["rv_rp_id"]);
                            }

                            if (_rd["rv_key"] != DBNull.Value)
                            {
                                _entity.Key = Convert.ToString(_rd["rv_key"]);
                            }

                            if (_rd["rv_name"] != DBNull.Value)
                            {
                                _entity.Name = Convert.ToString(_rd["rv_name"]);
                            }

                            if (_rd["rv_color"] != DBNull.Value)
                            {
                                _entity.Color = Convert.ToString(_rd["rv_color"]);
                            }

                            if (_rd["rv_order"] != DBNull.Value)
                            {
                                _entity.Order = Convert.ToInt32(_rd["rv_order"]);
                            }

                            if (_rd["rv_width"] != DBNull.Value)
                            {
                                _entity.Width = Convert.ToInt32(_rd["rv_width"]);
                            }

                            if (_rd["rv_isnumber"] != DBNull.Value)
                            {
                                // rv_isnumber is read as a short, so values outside the Int16
                                // range throw OverflowException.
                                _entity.IsNumber = Convert.ToInt16(_rd["rv_isnumber"]);
                            }

                            _reports.Add(_entity);
                        }
                    }
                }

                // A report with no value rows yields an empty ArrayList rather than null.
                return ConvertToArrayValues(_reports);
            }
            catch { throw; }
        }

        #endregion

        #region UPDATE GET VALUES

        /// <summary>
        /// Each filter becomes a Hashtable whose keys repeat the source column names, so the client
        /// sees the database names. The keys are fixed and distinct, so Hashtable.Add never meets a
        /// duplicate here. Null Name, Type or Key are stored as null values.
        /// </summary>
        internal static ArrayList ConvertToArrayFilters(List<ClE_Filter> vrpFilters)
        {
            try
            {
                ArrayList _array = new ArrayList();

                foreach (ClE_Filter filter in vrpFilters)
                {
                    Hashtable _htable = new Hashtable();

                    _htable.Add("rf_id", filter.FilterId);
                    _htable.Add("rf_rp_id", filter.ReportId);
                    _htable.Add("rf_type", filter.Type);
                    _htable.Add("rf_name", filter.Name);
                    _htable.Add("rf_required", filter.Required);
                    _htable.Add("rf_filtertype", filter.FilterType);
                    _htable.Add("rf_key", filter.Key);

                    _array.Add(_htable);
                }

                return _array;
            }
            catch { throw; }
        }

        /// <summary>
        /// Applies the same mapping as ConvertToArrayFilters, for ClE_Value items, with keys
        /// following the rv_ columns.
        /// </summary>
        internal static ArrayList ConvertToArrayValues(List<ClE_Value> vrpFilters)
        {
            try
            {
                ArrayList _array = new ArrayList();

                foreach (ClE_Value filter in vrpFilters)
                {
                    Hashtable _htable = new Hashtable();

                    _htable.Add("rv_id", filter.ValueId);
                    _htable.Add("rv_rp_id", filter.ReportId);
                    _htable.Add("rv_key", filter.Key);
                    _htable.Add("rv_name", filter.Name);
                    _htable.Add("rv_color", filter.Color);
                    _htable.Add("rv_order", filter.Order);
                    _htable.Add("rv_width", filter.Width);
                    // This key is rv_isnumeric while the column read in GetValues is rv_isnumber,
                    // so consumers must look for rv_isnumeric.
                    _htable.Add("rv_isnumeric", filter.IsNumber);

                    _array.Add(_htable);
                }

                return _array;
            }
            catch { throw; }
        }

        #endregion
    }
}
