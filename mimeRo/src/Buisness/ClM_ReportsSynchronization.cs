/*
 * Serves a device's report list in two calls. GetReportsCount asks sp_mob_ReportsCount how many
 * reports the device has and turns that into a packet count. GetReports reads reports through
 * sp_mob_ReportsList, passing the device id and vrpPacketCount through unchanged. For each report
 * read, ConvertToJson then queries its filters and values via ClM_ReportsObjects on the same
 * connection and encodes everything with JSON.JSON.JsonEncode.
 */
using System;
using System.Collections.Generic;
using mimeRo.Entity;
using System.Data.SqlClient;
using System.Data;
using System.Collections;

namespace mimeRo.Buisness
{
    public static class ClM_ReportsSynchronization
    {
        #region READ REPORTS WITH SP

        /// <summary>
        /// Returns Report count in JSON
        /// </summary>
        /// <returns></returns>
        public static string GetReportsCount(SqlConnection vrpConnection, string vrpDeviceId, int vrpPacketSize)
        {
            using (SqlCommand _cmd = new SqlCommand("sp_mob_ReportsCount"))
            {
                _cmd.Connection = vrpConnection;
                _cmd.CommandType = CommandType.StoredProcedure;

                SqlParameter _parameter = new SqlParameter("@device_id", SqlDbType.VarChar) { Value = vrpDeviceId };
                _cmd.Parameters.Add(_parameter);

                try
                {
                    object _result = _cmd.ExecuteScalar();
                    // ExecuteScalar gives DBNull for a NULL result and null when no row comes
                    // back. Both end as 0: the first by this test, the second because
                    // Convert.ToInt32(null) returns 0.
                    return ConvertCountToJSON(_result == DBNull.Value ? 0 : Convert.ToInt32(_result), vrpPacketSize);
                }
                catch { throw; }
            }
        }

        /// <summary>
        /// Returns Report data in JSON
        /// </summary>
        /// <returns></returns>
        public static string GetReports(SqlConnection vrpConnection, string vrpDeviceId, int vrpPacketCount)
        {
            try
            {
                List<ClE_Report> _reports = new List<ClE_Report>();
                using (SqlCommand _cmd = new SqlCommand("sp_mob_ReportsList"))
                {
                    _cmd.Connection = vrpConnection;
                    _cmd.CommandType = CommandType.StoredProcedure;

                    SqlParameter _parameter = new SqlParameter("@device_id", SqlDbType.VarChar) { Value = vrpDeviceId };
                    // vrpPacketCount is passed straight to the procedure; this method does not
                    // check it against the count returned by GetReportsCount.
                    SqlParameter _parameter1 = new SqlParameter("@packetCount", SqlDbType.Int) { Value = vrpPacketCount };
                    _cmd.Parameters.Add(_parameter);
                    _cmd.Parameters.Add(_parameter1);

                    using (SqlDataReader _rd = _cmd.ExecuteReader())
                    {
                        while (_rd.Read())
                        {
                            ClE_Report _entity = new ClE_Report();

                            if (_rd["rp_id"] != DBNull.Value)
                            {
                                _entity.Id = Convert.ToInt32(_rd["rp_id"]);
                            }

                            if (_rd["rp_name"] != DBNull.Value)
                            {
                                _entity.Name = Convert.ToString(_rd["rp_name"]);
                            }

                            if (_rd["rp_x"] != DBNull.Value)
                            {
                                _entity.X = Convert.ToString(_rd["rp_x"]);
                            }

                            if (_rd["rp_xname"] != DBNull.Value)
                            {
                                _entity.XName = Convert.ToString(_rd["rp_xname"]);
                            }

                            if (_rd["rp_type"] != DBNull.Value)
                            {
                                _entity.Type = Convert.ToInt16(_rd["rp_type"]);
                            }

                            if (_rd["rp_due"] != DBNull.Value)
                            {
                                // rp_due is copied as a long and sent unchanged under rp_due.
                                _entity.Due = Convert.ToInt64(_rd["rp_due"]);
                            }

                            _reports.Add(_entity);
                        }
                    }
                }
                // The using block has already disposed the reader at this point, which lets
                // ConvertToJson run further commands on the same connection.
                return ConvertToJson(_reports, vrpConnection);
            }
            catch { throw; }
        }

        #endregion

        #region CONVERT TO JSON

        public static string ConvertCountToJSON(int vrpCount, int vrpPacketSize)
        {
            try
            {
                // packetCount is the count divided by the packet size, rounded up and kept as a
                // double. Example: 45 reports with packet size 20 give 2.25, so 3 packets. Because
                // the division is floating point, a packet size of 0 yields infinity, or NaN when
                // the count is also 0, instead of an exception.
                return JSON.JSON.JsonEncode(
                                            new Hashtable() {{"packetCount", Math.Ceiling((double)((double)vrpCount / (double)vrpPacketSize))  },{ "count", vrpCount } }
                                            );
            }
            catch { throw; }
        }

        /// <summary>
        /// List<ClE_Report> sınıfını array e dönüştürüp, sonrasında bu array i Json'a dönüştürüyor
        /// </summary>
        /// <param name="vrpReports"></param>
        /// <returns></returns>
        internal static string ConvertToJson(List<ClE_Report> vrpReports, SqlConnection vrpConnection)
        {
            try
            {
                ArrayList _array = new ArrayList();

                foreach (ClE_Report report in vrpReports)
                {
                    Hashtable _htable = new Hashtable();

                    _htable.Add("rp_id", report.Id);
                    _htable.Add("rp_name", report.Name);
                    _htable.Add("rp_x", report.X);
                    _htable.Add("rp_xname", report.XName);
                    _htable.Add("rp_type", report.Type);
                    _htable.Add("rp_due", report.Due);
                    // Each report costs two extra stored procedure calls, so n reports mean 2n
                    // more round trips before encoding.
                    _htable.Add("filters", ClM_ReportsObjects.GetFilters(vrpConnection, report.Id));
                    _htable.Add("values", ClM_ReportsObjects.GetValues(vrpConnection, report.Id));

                    _array.Add(_htable);
                }


                // An empty report list encodes an empty ArrayList.
                return JSON.JSON.JsonEncode(_array);
            }
            catch { throw; }
        }

        #endregion
    }
}
