/*
 * Produces a report's result set as delimited text wrapped in JSON, for a given device.
 * ReportDataGet needs a connection that is already open. It fetches the report's SQL text and its
 * filter definitions through stored procedures. SqlStatementPrepare then swaps each {{key}}
 * placeholder for a value from the caller's parameter tables, and also substitutes the device id.
 * The resulting text is run, and its reader goes to PrepereDataForSending. SqlListValue formats
 * comma lists for the list-type filters, and ConvertLongToDateTime turns the seconds sent for DAT
 * filters into dates.
 */
using System;
using System.Collections.Generic;
using mimeRo.Entity;
using System.Data.SqlClient;
using System.Data;
using System.Collections;
using System.Globalization;

namespace mimeRo.Buisness
{
    /// <summary>
    /// Holds no state; every member is static and works on the connection and values the caller
    /// passes in.
    /// </summary>
    public class ClM_ReportDataAquire
    {
        /// <summary>
        /// Each using block disposes its reader before the next command runs. This matters because
        /// a SqlConnection without multiple active result sets accepts only one open reader at a
        /// time. vrpParameters must hold Hashtables only, because the foreach in
        /// SqlStatementPrepare casts each element and throws InvalidCastException on any other
        /// type.
        /// </summary>
        public static string ReportDataGet(SqlConnection vrpConnection, string vrpDeviceId, int vrpReportId, ArrayList vrpParameters)
        {
            string _sql = string.Empty;
            List<ClE_Filter> _filters = new List<ClE_Filter>();
            try
            {
                //GET SQL OF REPORT
                using (SqlCommand _cmd = new SqlCommand("sp_mob_ReportSqlGet"))
                {
                    _cmd.Connection = vrpConnection;
                    _cmd.CommandType = CommandType.StoredProcedure;

                    SqlParameter _parameter = new SqlParameter("@report_id", SqlDbType.Int) { Value = vrpReportId };
                    _cmd.Parameters.Add(_parameter);

                    // A null or DBNull scalar becomes an empty string here, and that empty text is
                    // what later runs as the report query.
                    _sql = Convert.ToString(_cmd.ExecuteScalar());
                }
                //GET FILTERS OF REPORT
                using (SqlCommand _cmd = new SqlCommand("sp_mob_FiltersList"))
                {
                    _cmd.Connection = vrpConnection;
                    _cmd.CommandType = CommandType.StoredProcedure;

                    SqlParameter _parameter = new SqlParameter("@report_id", SqlDbType.Int) { Value = vrpReportId };
                    _cmd.Parameters.Add(_parameter);

                    using (SqlDataReader _rd = _cmd.ExecuteReader())
                    {
                        while (_rd.Read())
                        {
                            ClE_Filter _entity = new ClE_Filter();

                            if (_rd["rf_filtertype"] != DBNull.Value)
                            {
                                // FilterType is read first because it decides whether the row is
                                // kept. A null rf_filtertype leaves it at 0, so such a row is kept
                                // as well.
                                _entity.FilterType = Convert.ToInt16(_rd["rf_filtertype"]);
                            }
                            // Only type 0 rows become substitution filters; other rows are dropped
                            // without reading their remaining columns.
                            if (_entity.FilterType == 0)
                            {   
                                if (_rd["rf_id"] != DBNull.Value)
                                {
                                    _entity.FilterId = Convert.ToInt32(_rd["rf_id"]);
                                }

                                if (_rd["rf_rp_id"] != DBNull.Value)
                                {
                                    _entity.ReportId = Convert.ToInt32(_rd["rf_rp_id"]);
                                }

                                if (_rd["rf_name"] != DBNull.Value)
                                {
                                    _entity.Name = Convert.ToString(_rd["rf_name"]);
                                }

                                if (_rd["rf_required"] != DBNull.Value)
                                {
                                    _entity.Required = Convert.ToInt16(_rd["rf_required"]);
                                }

                                if (_rd["rf_type"] != DBNull.Value)
                                {
                                    _entity.Type = Convert.ToString(_rd["rf_type"]);
                                }

                                if (_rd["rf_key"] != DBNull.Value)
                                {
                                    _entity.Key = Convert.ToString(_rd["rf_key"]);
                                }

                                // Null columns leave the entity's defaults, 0 for numbers and null
                                // for strings. A null Key later makes Hashtable.ContainsKey throw
                                // ArgumentNullException in SqlStatementPrepare.
                                _filters.Add(_entity);
                            }
                        }
                    }
                }

                //SQL STATEMENT PREPARE
                _sql = SqlStatementPrepare(_sql, _filters, vrpParameters, vrpDeviceId);

                // The prepared text runs as plain text with no SqlParameters, so every value must
                // already be embedded by SqlStatementPrepare.
                using(SqlCommand _cmd = new SqlCommand(_sql))
                {
                    _cmd.Connection = vrpConnection;
                    _cmd.CommandType = CommandType.Text;
                    
                    using (SqlDataReader _rd = _cmd.ExecuteReader())
                    {
                        // Returning from inside the usings still disposes the reader and the
                        // command, after PrepereDataForSending has read all rows.
                        return PrepereDataForSending(_rd);
                    }
                }
            }
            catch { throw; }
        }

        #region Get data sql statement update

        /// <summary>
        /// Parametreleri sql sorgusuna l tiplerini de gözetecek şekilde ekliyor
        /// </summary>
        /// <param name="vrpSql"></param>
        /// <param name="vrpFilters"></param>
        /// <param name="vrpParameters"></param>
        /// <returns></returns>        
        internal static string SqlStatementPrepare(string vrpSql, List<ClE_Filter> vrpFilters, ArrayList vrpParameters, string vrpDeviceId)
        {
            // Each filter is tried against every parameter table, and String.Replace swaps all
            // occurrences of its placeholder. When two tables carry the same key, the first one
            // wins and later ones find nothing left to replace. A placeholder whose key is in no
            // table, or whose Type is not handled, stays in the SQL as {{key}}.
            try
            {
                foreach (ClE_Filter vrf in vrpFilters)
                {
                    foreach (Hashtable _htm in vrpParameters)
                    {
                        if (_htm.ContainsKey(vrf.Key))
                        {
                            // Type codes are matched case-sensitively; unknown codes fall to
                            // default and leave the text untouched.
                            switch (vrf.Type)
                            {
                                // KH, GRK, GRT, TW and MAG all share the same list handling:
                                // TrimEnd strips every trailing comma, then SqlListValue formats
                                // the items. Example: "3, 5,abc,," becomes "3, 5,abc", and the
                                // placeholder is replaced by (3,5,'abc').
                                case "KH":
                                    string _value = Convert.ToString(_htm[vrf.Key]);
                                    //IF LAST CHARACHTER IS , REMOVE IT
                                    if (_value.EndsWith(","))
                                    {
                                        _value = _value.TrimEnd(',');
                                    }
                                    vrpSql = vrpSql.Replace("{{" + vrf.Key + "}}", "(" + SqlListValue(_value) + ")");
                                    break;
                                case "DAT":
                                    // The parameter is read as seconds since the 1970 epoch, and
                                    // only the date part is kept. Example: 90000 is one day and
                                    // one hour past the epoch, so the hour is dropped and midnight
                                    // of the following day is written. A non-numeric value makes
                                    // Convert.ToInt64 throw FormatException.
                                    string _date = ConvertLongToDateTime(Convert.ToInt64(_htm[vrf.Key])).ToString("yyyy-MM-dd");
                                    _date += " 00:00:00.000";
                                    vrpSql = vrpSql.Replace("{{" + vrf.Key + "}}", "'" + _date + "'");//quoto ekle
                                    break;
                                case "GRK":
                                    string _grupKodu = Convert.ToString(_htm[vrf.Key]);
                                    //IF LAST CHARACHTER IS , REMOVE IT
                                    if (_grupKodu.EndsWith(","))
                                    {
                                        _grupKodu = _grupKodu.TrimEnd(',');
                                    }
                                    vrpSql = vrpSql.Replace("{{" + vrf.Key + "}}", "(" + SqlListValue(_grupKodu) + ")");
                                    break;
                                case "GRT":
                                    string _grupTuru = Convert.ToString(_htm[vrf.Key]);
                                    //IF LAST CHARACHTER IS , REMOVE IT
                                    if (_grupTuru.EndsWith(","))
                                    {
                                        _grupTuru = _grupTuru.TrimEnd(',');
                                    }
                                    vrpSql = vrpSql.Replace("{{" + vrf.Key + "}}", "(" + SqlListValue(_grupTuru) + ")");
                                    break;
                                case "TW":
                                    string _value1 = Convert.ToString(_htm[vrf.Key]);
                                    //IF LAST CHARACHTER IS , REMOVE IT
                                    if (_value1.EndsWith(","))
                                    {
                                        _value1 = _value1.TrimEnd(',');
                                    }
                                    vrpSql = vrpSql.Replace("{{" + vrf.Key + "}}", "(" + SqlListValue(_value1) + ")");
                                    break;
                                case "TXT":
                                    // The value comes as a quoted literal, as the panel's test run
                                    // writes it; only the quotes inside it are doubled.
                                    string _text = Convert.ToString(_htm[vrf.Key]);
                                    // Example: 'O'Neil' becomes 'O''Neil'. An unquoted ab'c is
                                    // inserted bare as ab''c, with no quotes added around it.
                                    if (_text.Length >= 2 && _text.StartsWith("'") && _text.EndsWith("'"))
                                        _text = "'" + _text.Substring(1, _text.Length - 2).Replace("'", "''") + "'";
                                    else
                                        _text = _text.Replace("'", "''");
                                    vrpSql = vrpSql.Replace("{{" + vrf.Key + "}}", _text);
                                    break;
                                case "MAG":
                                    string _value2 = Convert.ToString(_htm[vrf.Key]);
                                    //IF LAST CHARACHTER IS , REMOVE IT
                                    if (_value2.EndsWith(","))
                                    {
                                        _value2 = _value2.TrimEnd(',');
                                    }
                                    vrpSql = vrpSql.Replace("{{" + vrf.Key + "}}", "(" + SqlListValue(_value2) + ")");
                                    break;
                                default:
                                    break;
                            }
                            
                            // DEC is not a switch case, so it passes through default and is
                            // handled here, after the switch.
                            if (vrf.Type == "DEC")
                            {
                                string _sonuc = Convert.ToString(_htm[vrf.Key]);

                                // Every comma is turned into a dot before an invariant parse, so a
                                // comma acts as the decimal point. Example: "12,50" becomes
                                // "12.50" and is written as (12.50). A value holding both
                                // separators, such as 1.234,5, turns into 1.234.5, and
                                // decimal.Parse throws FormatException.
                                _sonuc = decimal.Parse(_sonuc.Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);

                                vrpSql = vrpSql.Replace("{{" + vrf.Key + "}}", "(" + _sonuc + ")");
                            }
                        }
                    }
                }
                //DEVICE ID REPLACEMENT
                vrpSql = vrpSql.Replace("{{deviceID}}", "'" + vrpDeviceId?.Replace("'", "''") + "'");

                return vrpSql;
            }
            catch { throw; }
        }

        /// <summary>
        /// Turns a comma list into SQL list items, without the enclosing parentheses. Each trimmed
        /// item that parses as an invariant decimal is written in invariant form, so 007 becomes 7
        /// and -2.5 stays -2.5. Any other item loses one outer pair of single quotes, has its inner
        /// quotes doubled and is quoted again, so 'a'b' becomes 'a''b'. Empty items, as in 1,,2,
        /// become '', and an empty input yields the single item ''.
        /// </summary>
        private static string SqlListValue(string vrpValue)
        {
            List<string> _items = new List<string>();
            foreach (string _item in vrpValue.Split(','))
            {
                string _trimmed = _item.Trim();
                decimal _number;
                if (decimal.TryParse(_trimmed, NumberStyles.Number, CultureInfo.InvariantCulture, out _number))
                {
                    _items.Add(_number.ToString(CultureInfo.InvariantCulture));
                }
                else
                {
                    if (_trimmed.Length >= 2 && _trimmed.StartsWith("'") && _trimmed.EndsWith("'"))
                    {
                        _trimmed = _trimmed.Substring(1, _trimmed.Length - 2);
                    }
                    _items.Add("'" + _trimmed.Replace("'", "''") + "'");
                }
            }
            return string.Join(",", _items);
        }

        /// <summary>
        /// The first segment lists the column names. Each row then follows, with cells separated by
        /// || and each row, like the header, closed by ;;. Example: columns A and B with one row
        /// (1, null) give A||B;;1||;;. With no rows only the header remains. The whole string is
        /// passed to JSON.JSON.JsonEncode as the single entry reportData.
        /// </summary>
        internal static string PrepereDataForSending(SqlDataReader vrpReader)
        {
            try
            {
                string _result = string.Empty;
                for (int i = 0; i < vrpReader.FieldCount; i++)
                {
                    if (i == vrpReader.FieldCount - 1)
                    {
                        _result = _result + vrpReader.GetName(i) + ";;";
                    }
                    else
                    {
                        _result = _result + vrpReader.GetName(i) + "||";
                    }
                }
                

                while (vrpReader.Read())
                {
                    for (int i = 0; i < vrpReader.FieldCount; i++)
                    {
                        if (i == vrpReader.FieldCount - 1)
                        {
                            if (vrpReader[i] != DBNull.Value)
                            {
                                // Decimals are rendered with the current culture and any comma is
                                // turned into a dot, so a culture that prints 3,75 still yields
                                // 3.75.
                                if (vrpReader[i].GetType() == Type.GetType("System.Decimal"))
                                {
                                    string _combineString = vrpReader[i].ToString();
                                    _combineString = _combineString.Replace(',', '.') + ";;";
                                    _result += _combineString;
                                }
                                else
                                {
                                    // The last column's non-decimal text is appended as is; the "
                                    // 00:00:00" removal below applies only to the other columns.
                                    _result = _result + vrpReader[i]?.ToString() + ";;";
                                }
                            }
                            else
                            {
                                _result += ";;";
                            }
                        }
                        else
                        {
                            if (vrpReader[i] != DBNull.Value)
                            {
                                if (vrpReader[i].GetType() == Type.GetType("System.Decimal"))
                                {
                                    string _combineString = vrpReader[i].ToString();
                                    _combineString = _combineString.Replace(',', '.') + "||";
                                    _result += _combineString;
                                }
                                else
                                {
                                    // Removes the text " 00:00:00" wherever it appears, which
                                    // drops a midnight time part from values whose ToString
                                    // includes one.
                                    _result = _result + vrpReader[i].ToString().Replace(" 00:00:00", "") + "||";
                                }
                                
                            }
                            else
                            {
                                _result += "||";
                            }
                        }
                    }
                }

                return JSON.JSON.JsonEncode(new Hashtable() { { "reportData", _result } });
            }
            catch { throw; }
        }

        #endregion

        #region SHARED STATIC FUNCTIONS

        /// <summary>
        /// Convert DateTime to Long
        /// </summary>
        /// <param name="vrpDateTime"></param>
        /// <returns></returns>
        public static long ConvertDateTimeToLong(DateTime vrpDateTime)
        {
            // Counts seconds from the epoch without any time zone or Kind conversion.
            // Convert.ToInt64 rounds fractional seconds to the nearest whole number, with ties to
            // even. Example: 90.5 seconds past the epoch gives 90.
            DateTime dateTime = new DateTime(1970, 1, 1);
            return Convert.ToInt64((vrpDateTime - dateTime).TotalSeconds);
        }

        /// <summary>
        /// Convert Long to DateTime
        /// </summary>
        /// <param name="vrpLongDate"></param>
        /// <returns></returns>
        public static DateTime ConvertLongToDateTime(long vrpLongDate)
        {
            // Inverse of ConvertDateTimeToLong. Negative values land before the epoch, and results
            // outside DateTime's range make AddSeconds throw ArgumentOutOfRangeException.
            return new DateTime(1970, 1, 1, 0, 0, 0).AddSeconds(vrpLongDate);
        }

        #endregion
    }
}
