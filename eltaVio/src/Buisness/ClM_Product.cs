/*
 * Reads product, barcode, image and delivery data from SQL Server stored procedures over a
 * connection supplied by the caller, and turns the results into text for a mobile client.
 * ListProduct, ListProductChanges and ListProductBarcodesChanges return entity lists, which the
 * caller is expected to pass to the matching ConvertToJSON overload. ProductBarcodesList,
 * ProductInDeliveryCountGet, GetProductFullDesc and ProductImegeGet return finished text directly.
 * Both ConvertToJSON overloads spot deletion markers (rows whose key fields hold "0" or 0) and tag
 * each entry with syncType 0 for a deletion or 1 for an update. All methods are static and share
 * no state, so the only ordering rule is that the connection must already be open before any call.
 */
using MobileBase.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using eltaVio.Entity;

namespace eltaVio.Buisness
{
    /// <summary>
    /// The class declares no fields. Each call builds, runs and disposes its own SqlCommand against
    /// the connection passed in, so calls are independent and can run in any order on an open
    /// connection.
    /// </summary>
    class ClM_Product : MobileBase.Buisness.ClM_Object
    {
        /// <summary>
        /// Pobranie liczby do wysłania ( wersja procedur &lt; 2.01 )
        /// </summary>
        /// <param name="vrpConnection"></param>
        /// <param name="vrpDeviceId"></param>
        /// <param name="vrpProcedure"></param>
        /// <param name="vrpExistingCount">0 /1</param>
        /// <returns></returns>
        internal static int GetCount(SqlConnection vrpConnection, string vrpDeviceId, string vrpProcedure, int vrpExistingCount)
        {
            // The caller supplies the procedure name, so this one method serves any count query.
            // That procedure must accept @device_id and @resume and return the count in the first
            // column of its first row.
            SqlCommand lmSqlCommand = new SqlCommand(vrpProcedure);
            lmSqlCommand.CommandType = CommandType.StoredProcedure;
            lmSqlCommand.Connection = vrpConnection;
            SqlParameter lmSqlParameter = new SqlParameter("@device_id", System.Data.SqlDbType.VarChar);
            lmSqlParameter.Direction = ParameterDirection.Input;
            lmSqlParameter.Value = vrpDeviceId;
            lmSqlCommand.Parameters.Add(lmSqlParameter);

            // @resume is a bit derived from vrpExistingCount. For example, 5 sends 1 and 0 sends
            // 0, so any positive earlier count becomes the same flag value.
            SqlParameter lrSqlParameterResume = new SqlParameter("@resume", System.Data.SqlDbType.Bit);
            lrSqlParameterResume.Direction = System.Data.ParameterDirection.Input;

            if (vrpExistingCount > 0)
            {
                lrSqlParameterResume.Value = 1;
            }

            if (vrpExistingCount == 0)
            {
                lrSqlParameterResume.Value = 0;
            }
            lmSqlCommand.Parameters.Add(lrSqlParameterResume);

            try
            {
                // ExecuteScalar returns null when the procedure yields no rows, and
                // Convert.ToInt32(null) gives 0, so an empty result reads as a count of 0. A
                // DBNull scalar reads as 0 too.
                object lrResult = lmSqlCommand.ExecuteScalar();
                // Convert.ToInt32 throws when the scalar cannot fit an int. For example, a bigint
                // of 3000000000 raises OverflowException, which reaches the caller unchanged.
                return lrResult == DBNull.Value ? 0 : Convert.ToInt32(lrResult);
            }
            catch
            {
                // The bare throw rethrows the original exception with its stack trace. The finally
                // block below still disposes the command before the exception leaves the method.
                throw;
            }
            finally
            {
                // Disposing the command leaves vrpConnection open. The connection stays with the
                // caller, who can reuse it for the next call in this class.
                lmSqlCommand.Dispose();
                lmSqlCommand = null;
                lmSqlParameter = null;
            }
        }

        /// <summary>
        /// Pobranie dłygiego opisu.
        /// </summary>
        /// <param name="vrpConnection"></param>
        /// <returns></returns>
        internal static string GetProductFullDesc(SqlConnection vrpConnection, int vrpProductId)
        {
            // Returns the long description as a double-quoted, escaped string literal rather than
            // raw text, so the result always starts and ends with a quote character.
            SqlCommand lmSqlCommand = new SqlCommand("sp_mob_ProductFullDescGet");
            lmSqlCommand.CommandType = CommandType.StoredProcedure;
            lmSqlCommand.Connection = vrpConnection;

            SqlParameter lmSqlParameter = new SqlParameter("@productid", System.Data.SqlDbType.Int);
            lmSqlParameter.Value = vrpProductId;
            lmSqlCommand.Parameters.Add(lmSqlParameter);

            try
            {
                Object lrResult = lmSqlCommand.ExecuteScalar();
                // Only DBNull takes the else branch. If the procedure returns no rows,
                // ExecuteScalar gives null, Convert.ToString(null) yields an empty string, and the
                // result is again the two quote characters. Backslashes are doubled before the
                // other replacements add their own backslashes, so the escapes added later are not
                // doubled again. For example, the text a"b followed by a line break becomes
                // "a\"b\n".
                if (lrResult != System.DBNull.Value)
                {
                    // Backslashes, double quotes, line breaks and tabs are escaped. The text is
                    // inserted as it stands otherwise, so a maintainer relying on this for other
                    // characters should check how the caller uses it.
                    return "\"" + Convert.ToString(lrResult).Replace("\\", "\\\\").Replace("\"", "\\\"")
                        .Replace("\r", "\\r").Replace("\n", "\\n").Replace("\t", "\\t") + "\"";
                }
                else
                {
                    // A NULL description comes back as the two-character literal "" rather than an
                    // empty string. ProductImegeGet behaves differently and returns a truly empty
                    // string when it has nothing.
                    return "\"\"";
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                lmSqlCommand.Dispose();
                lmSqlCommand = null;
                lmSqlParameter = null;
            }
        }

        /// <summary>
        /// Pobiera listę towarów.
        /// </summary>
        /// <param name="vrpConnection"></param>
        /// <param name="vrpDeviceId"></param>        
        /// <returns></returns>
        internal static List<ClE_Product> ListProduct(SqlConnection vrpConnection, int vrpNumberOfRecords, String vrpDeviceId)
        {
            // Which rows come back is decided inside the procedure from @device_id and
            // @numberofrecords. This method only maps every row the reader yields into a new
            // ClE_Product, keeping reader order.
            SqlCommand lmSqlCommand = new SqlCommand("sp_mob_ProductsList");
            lmSqlCommand.CommandType = CommandType.StoredProcedure;
            lmSqlCommand.Connection = vrpConnection;

            SqlParameter lmSqlParameterNOR = new SqlParameter("@numberofrecords", System.Data.SqlDbType.Int);
            lmSqlParameterNOR.Direction = ParameterDirection.Input;
            lmSqlParameterNOR.Value = vrpNumberOfRecords;

            SqlParameter lmSqlParameterDeviceId = new SqlParameter("@device_id", System.Data.SqlDbType.VarChar);
            lmSqlParameterDeviceId.Direction = ParameterDirection.Input;
            lmSqlParameterDeviceId.Value = vrpDeviceId;

            lmSqlCommand.Parameters.Add(lmSqlParameterDeviceId);
            lmSqlCommand.Parameters.Add(lmSqlParameterNOR);

            try
            {
                List<ClE_Product> lrClArrayList = new List<ClE_Product>();
                ClE_Product vrlClProduct = null;
                // The using block disposes the reader even when a conversion throws mid-row. While
                // this reader is open, the same connection cannot run another command unless MARS
                // is enabled on it.
                using (SqlDataReader lmSqlDataReader = lmSqlCommand.ExecuteReader())
                {
                    while (lmSqlDataReader.Read())
                    {
                        vrlClProduct = new ClE_Product();
                        // Each column is copied only when it is not NULL, so a NULL leaves the
                        // property at whatever ClE_Product sets by default. The reader indexer
                        // looks columns up by name and throws IndexOutOfRangeException if the
                        // procedure's result set lacks any of them. That makes every name in this
                        // loop a required column.
                        if (lmSqlDataReader["tw_Id"] != DBNull.Value)
                        {
                            vrlClProduct.ProductId = Convert.ToInt32(lmSqlDataReader["tw_Id"]);
                        }
                        if (lmSqlDataReader["tw_Nazwa"] != DBNull.Value)
                        {
                            vrlClProduct.Name = Convert.ToString(lmSqlDataReader["tw_Nazwa"]);
                        }
                        if (lmSqlDataReader["tw_JednMiary"] != DBNull.Value)
                        {
                            vrlClProduct.MeasurementUnit = Convert.ToString(lmSqlDataReader["tw_JednMiary"]);
                        }
                        if (lmSqlDataReader["tw_Symbol"] != DBNull.Value)
                        {
                            vrlClProduct.Symbol = Convert.ToString(lmSqlDataReader["tw_Symbol"]);
                        }
                        if (lmSqlDataReader["tw_IdGrupa"] != DBNull.Value)
                        {
                            vrlClProduct.GroupId = Convert.ToInt32(lmSqlDataReader["tw_IdGrupa"]);
                        }
                        if (lmSqlDataReader["tw_IdVatSp"] != DBNull.Value)
                        {
                            vrlClProduct.VATId = Convert.ToInt32(lmSqlDataReader["tw_IdVatSp"]);
                        }
                        if (lmSqlDataReader["tw_IdRabat"] != DBNull.Value)
                        {
                            vrlClProduct.DiscountId = Convert.ToInt32(lmSqlDataReader["tw_IdRabat"]);
                        }
                        if (lmSqlDataReader["tw_PodstKodKresk"] != DBNull.Value)
                        {
                            vrlClProduct.Barcode = Convert.ToString(lmSqlDataReader["tw_PodstKodKresk"]);
                        }
                        if (lmSqlDataReader["tw_PKWiU"] != DBNull.Value)
                        {
                            vrlClProduct.PKWiU = Convert.ToString(lmSqlDataReader["tw_PKWiU"]);
                        }
                        if (lmSqlDataReader["tw_jednMiarySprz"] != DBNull.Value)
                        {
                            vrlClProduct.SaleUM = Convert.ToString(lmSqlDataReader["tw_jednMiarySprz"]);
                        }
                        if (lmSqlDataReader["tw_Opis"] != DBNull.Value)
                        {
                            vrlClProduct.Description = Convert.ToString(lmSqlDataReader["tw_Opis"]);
                        }
                        if (lmSqlDataReader["tw_CzasDostawy"] != DBNull.Value)
                        {
                            vrlClProduct.DeliveryTime = Convert.ToInt32(lmSqlDataReader["tw_CzasDostawy"]);
                        }
                        if (lmSqlDataReader["tw_Producent"] != DBNull.Value)
                        {
                            vrlClProduct.Producer = Convert.ToString(lmSqlDataReader["tw_Producent"]);
                        }
                        if (lmSqlDataReader["tw_Rodzaj"] != DBNull.Value)
                        {
                            // tw_Rodzaj goes through Convert.ToInt16, so a stored value outside
                            // -32768..32767 throws OverflowException. That exception aborts the
                            // whole list, not just this row.
                            vrlClProduct.Type = Convert.ToInt16(lmSqlDataReader["tw_Rodzaj"]);
                        }
                        if (lmSqlDataReader["tw_Uwagi"] != DBNull.Value)
                        {
                            vrlClProduct.Comment = Convert.ToString(lmSqlDataReader["tw_Uwagi"]);
                        }
                        if (lmSqlDataReader["tw_Objetosc"] != DBNull.Value)
                        {
                            // Volume, weight and the three dimensions are read with
                            // Convert.ToDecimal. ConvertToJSON later emits them as pr_volume,
                            // pr_weight, pr_width, pr_height and pr_depth.
                            vrlClProduct.Volume = Convert.ToDecimal(lmSqlDataReader["tw_Objetosc"]);
                        }
                        if (lmSqlDataReader["tw_Masa"] != DBNull.Value)
                        {
                            vrlClProduct.Weight = Convert.ToDecimal(lmSqlDataReader["tw_Masa"]);
                        }
                        if (lmSqlDataReader["tw_Szerokosc"] != DBNull.Value)
                        {
                            vrlClProduct.Width = Convert.ToDecimal(lmSqlDataReader["tw_Szerokosc"]);
                        }
                        if (lmSqlDataReader["tw_Wysokosc"] != DBNull.Value)
                        {
                            vrlClProduct.Height = Convert.ToDecimal(lmSqlDataReader["tw_Wysokosc"]);
                        }
                        if (lmSqlDataReader["tw_Glebokosc"] != DBNull.Value)
                        {
                            vrlClProduct.Depth = Convert.ToDecimal(lmSqlDataReader["tw_Glebokosc"]);
                        }
                        // ListProduct reads the supplier and producer ids, but ListProductChanges
                        // does not. In change rows, SupplierId and ProducerId therefore stay at
                        // their defaults.
                        if (lmSqlDataReader["tw_IdPodstDostawca"] != DBNull.Value)
                        {
                            vrlClProduct.SupplierId = Convert.ToInt32(lmSqlDataReader["tw_IdPodstDostawca"]);
                        }
                        if (lmSqlDataReader["tw_IdProducenta"] != DBNull.Value)
                        {
                            vrlClProduct.ProducerId = Convert.ToInt32(lmSqlDataReader["tw_IdProducenta"]);
                        }
                        if (lmSqlDataReader["tw_IdOpakowanie"] != DBNull.Value)
                        {
                            // tw_IdOpakowanie fills ProductConnectedId, which ConvertToJSON emits
                            // under the key pr_pr_id.
                            vrlClProduct.ProductConnectedId = Convert.ToInt32(lmSqlDataReader["tw_IdOpakowanie"]);
                        }
                        // The eight columns tw_Pole1 to tw_Pole8 map one-to-one onto Field1 to
                        // Field8, and later onto pr_field1 to pr_field8.
                        if (lmSqlDataReader["tw_Pole1"] != DBNull.Value)
                        {
                            vrlClProduct.Field1 = Convert.ToString(lmSqlDataReader["tw_Pole1"]);
                        }
                        if (lmSqlDataReader["tw_Pole2"] != DBNull.Value)
                        {
                            vrlClProduct.Field2 = Convert.ToString(lmSqlDataReader["tw_Pole2"]);
                        }
                        if (lmSqlDataReader["tw_Pole3"] != DBNull.Value)
                        {
                            vrlClProduct.Field3 = Convert.ToString(lmSqlDataReader["tw_Pole3"]);
                        }
                        if (lmSqlDataReader["tw_Pole4"] != DBNull.Value)
                        {
                            vrlClProduct.Field4 = Convert.ToString(lmSqlDataReader["tw_Pole4"]);
                        }
                        if (lmSqlDataReader["tw_Pole5"] != DBNull.Value)
                        {
                            vrlClProduct.Field5 = Convert.ToString(lmSqlDataReader["tw_Pole5"]);
                        }
                        if (lmSqlDataReader["tw_Pole6"] != DBNull.Value)
                        {
                            vrlClProduct.Field6 = Convert.ToString(lmSqlDataReader["tw_Pole6"]);
                        }
                        if (lmSqlDataReader["tw_Pole7"] != DBNull.Value)
                        {
                            vrlClProduct.Field7 = Convert.ToString(lmSqlDataReader["tw_Pole7"]);
                        }
                        if (lmSqlDataReader["tw_Pole8"] != DBNull.Value)
                        {
                            vrlClProduct.Field8 = Convert.ToString(lmSqlDataReader["tw_Pole8"]);
                        }

                        if (lmSqlDataReader["tw_PLU"] != DBNull.Value)
                        {
                            vrlClProduct.PLU = Convert.ToInt32(lmSqlDataReader["tw_PLU"]);
                        }

                        if (lmSqlDataReader["tw_MechanizmPodzielonejPlatnosci"] != DBNull.Value)
                        {
                            // SplitPayment is converted with ToInt16 like Type, so the same
                            // overflow rule applies: a value above 32767 aborts the read.
                            vrlClProduct.SplitPayment = Convert.ToInt16(lmSqlDataReader["tw_MechanizmPodzielonejPlatnosci"]);
                        }

                        if (lmSqlDataReader["tw_KodTowaru"] != DBNull.Value)
                        {
                            vrlClProduct.CNcode = Convert.ToString(lmSqlDataReader["tw_KodTowaru"]);
                        }

                        // A fresh ClE_Product is created at the top of each iteration, so no two
                        // list entries share an instance.
                        lrClArrayList.Add(vrlClProduct);
                    }
                    lmSqlDataReader.Close();
                }

                // The list is returned unencoded for the caller to pass to ConvertToJSON. An empty
                // result set gives an empty list, not null.
                return lrClArrayList;
            }
            catch
            {
                throw;
            }
            finally
            {
                lmSqlCommand.Dispose();
                lmSqlCommand = null;
                lmSqlParameterNOR = null;
            }
        }

        /// <summary>
        /// Pobiera listę zmian towarów.
        /// </summary>
        /// <param name="vrpConnection"></param>
        /// <param name="vrpDeviceId"></param>        
        /// <returns></returns>
        internal static List<ClE_Product> ListProductChanges(SqlConnection vrpConnection, int vrpNumberOfRecords,
                                                    int vrpPacketNumber, long vrpTimestamp, String vrpDeviceId)
        {
            // Uses the same row mapping as ListProduct, but also sends @packetnumber and
            // @timestamp to a different procedure, which alone decides which changed rows to
            // return.
            SqlCommand lmSqlCommand = new SqlCommand("sp_mob_ProductsChangesList");
            lmSqlCommand.CommandType = CommandType.StoredProcedure;
            lmSqlCommand.Connection = vrpConnection;

            SqlParameter lmSqlParameterNOR = new SqlParameter("@numberofrecords", System.Data.SqlDbType.Int);
            lmSqlParameterNOR.Direction = ParameterDirection.Input;
            lmSqlParameterNOR.Value = vrpNumberOfRecords;

            SqlParameter lmSqlParameterDeviceId = new SqlParameter("@device_id", System.Data.SqlDbType.VarChar);
            lmSqlParameterDeviceId.Direction = ParameterDirection.Input;
            lmSqlParameterDeviceId.Value = vrpDeviceId;

            SqlParameter lmSqlParameterPacketNumber = new SqlParameter("@packetnumber", System.Data.SqlDbType.Int);
            lmSqlParameterPacketNumber.Direction = ParameterDirection.Input;
            lmSqlParameterPacketNumber.Value = vrpPacketNumber;

            // @timestamp is sent as SQL bigint, matching the 64-bit vrpTimestamp, so the value
            // passes through without narrowing.
            SqlParameter lmSqlParameterTimestamp = new SqlParameter("@timestamp", System.Data.SqlDbType.BigInt);
            lmSqlParameterTimestamp.Direction = ParameterDirection.Input;
            lmSqlParameterTimestamp.Value = vrpTimestamp;

            lmSqlCommand.Parameters.Add(lmSqlParameterNOR);
            lmSqlCommand.Parameters.Add(lmSqlParameterDeviceId);
            lmSqlCommand.Parameters.Add(lmSqlParameterPacketNumber);
            lmSqlCommand.Parameters.Add(lmSqlParameterTimestamp);

            try
            {
                List<ClE_Product> lrClArrayList = new List<ClE_Product>();
                ClE_Product vrlClProduct = null;
                using (SqlDataReader lmSqlDataReader = lmSqlCommand.ExecuteReader())
                {
                    while (lmSqlDataReader.Read())
                    {
                        vrlClProduct = new ClE_Product();
                        // Each column is copied only when not NULL, as in ListProduct, but
                        // tw_IdPodstDostawca and tw_IdProducenta are absent from this loop. A
                        // column added to one loop must also be added to the other for both lists
                        // to carry the same data.
                        if (lmSqlDataReader["tw_Id"] != DBNull.Value)
                        {
                            vrlClProduct.ProductId = Convert.ToInt32(lmSqlDataReader["tw_Id"]);
                        }
                        if (lmSqlDataReader["tw_Nazwa"] != DBNull.Value)
                        {
                            vrlClProduct.Name = Convert.ToString(lmSqlDataReader["tw_Nazwa"]);
                        }
                        if (lmSqlDataReader["tw_JednMiary"] != DBNull.Value)
                        {
                            vrlClProduct.MeasurementUnit = Convert.ToString(lmSqlDataReader["tw_JednMiary"]);
                        }
                        if (lmSqlDataReader["tw_Symbol"] != DBNull.Value)
                        {
                            vrlClProduct.Symbol = Convert.ToString(lmSqlDataReader["tw_Symbol"]);
                        }
                        if (lmSqlDataReader["tw_IdGrupa"] != DBNull.Value)
                        {
                            vrlClProduct.GroupId = Convert.ToInt32(lmSqlDataReader["tw_IdGrupa"]);
                        }
                        if (lmSqlDataReader["tw_IdVatSp"] != DBNull.Value)
                        {
                            vrlClProduct.VATId = Convert.ToInt32(lmSqlDataReader["tw_IdVatSp"]);
                        }
                        if (lmSqlDataReader["tw_IdRabat"] != DBNull.Value)
                        {
                            vrlClProduct.DiscountId = Convert.ToInt32(lmSqlDataReader["tw_IdRabat"]);
                        }
                        if (lmSqlDataReader["tw_PodstKodKresk"] != DBNull.Value)
                        {
                            vrlClProduct.Barcode = Convert.ToString(lmSqlDataReader["tw_PodstKodKresk"]);
                        }
                        if (lmSqlDataReader["tw_PKWiU"] != DBNull.Value)
                        {
                            vrlClProduct.PKWiU = Convert.ToString(lmSqlDataReader["tw_PKWiU"]);
                        }
                        if (lmSqlDataReader["tw_jednMiarySprz"] != DBNull.Value)
                        {
                            vrlClProduct.SaleUM = Convert.ToString(lmSqlDataReader["tw_jednMiarySprz"]);
                        }
                        if (lmSqlDataReader["tw_Opis"] != DBNull.Value)
                        {
                            vrlClProduct.Description = Convert.ToString(lmSqlDataReader["tw_Opis"]);
                        }
                        if (lmSqlDataReader["tw_CzasDostawy"] != DBNull.Value)
                        {
                            vrlClProduct.DeliveryTime = Convert.ToInt32(lmSqlDataReader["tw_CzasDostawy"]);
                        }
                        if (lmSqlDataReader["tw_Producent"] != DBNull.Value)
                        {
                            vrlClProduct.Producer = Convert.ToString(lmSqlDataReader["tw_Producent"]);
                        }
                        if (lmSqlDataReader["tw_Rodzaj"] != DBNull.Value)
                        {
                            // This is the same Int16 conversion as in ListProduct. A tw_Rodzaj
                            // value outside the short range throws and stops the whole read.
                            vrlClProduct.Type = Convert.ToInt16(lmSqlDataReader["tw_Rodzaj"]);
                        }
                        if (lmSqlDataReader["tw_Uwagi"] != DBNull.Value)
                        {
                            vrlClProduct.Comment = Convert.ToString(lmSqlDataReader["tw_Uwagi"]);
                        }
                        if (lmSqlDataReader["tw_Objetosc"] != DBNull.Value)
                        {
                            vrlClProduct.Volume = Convert.ToDecimal(lmSqlDataReader["tw_Objetosc"]);
                        }
                        if (lmSqlDataReader["tw_Masa"] != DBNull.Value)
                        {
                            vrlClProduct.Weight = Convert.ToDecimal(lmSqlDataReader["tw_Masa"]);
                        }
                        if (lmSqlDataReader["tw_Szerokosc"] != DBNull.Value)
                        {
                            vrlClProduct.Width = Convert.ToDecimal(lmSqlDataReader["tw_Szerokosc"]);
                        }
                        if (lmSqlDataReader["tw_Wysokosc"] != DBNull.Value)
                        {
                            vrlClProduct.Height = Convert.ToDecimal(lmSqlDataReader["tw_Wysokosc"]);
                        }
                        if (lmSqlDataReader["tw_Glebokosc"] != DBNull.Value)
                        {
                            vrlClProduct.Depth = Convert.ToDecimal(lmSqlDataReader["tw_Glebokosc"]);
                        }
                        // Here too, tw_IdOpakowanie feeds ProductConnectedId, which later becomes
                        // pr_pr_id.
                        if (lmSqlDataReader["tw_IdOpakowanie"] != DBNull.Value)
                        {
                            vrlClProduct.ProductConnectedId = Convert.ToInt32(lmSqlDataReader["tw_IdOpakowanie"]);
                        }
                        if (lmSqlDataReader["tw_Pole1"] != DBNull.Value)
                        {
                            vrlClProduct.Field1 = Convert.ToString(lmSqlDataReader["tw_Pole1"]);
                        }
                        if (lmSqlDataReader["tw_Pole2"] != DBNull.Value)
                        {
                            vrlClProduct.Field2 = Convert.ToString(lmSqlDataReader["tw_Pole2"]);
                        }
                        if (lmSqlDataReader["tw_Pole3"] != DBNull.Value)
                        {
                            vrlClProduct.Field3 = Convert.ToString(lmSqlDataReader["tw_Pole3"]);
                        }
                        if (lmSqlDataReader["tw_Pole4"] != DBNull.Value)
                        {
                            vrlClProduct.Field4 = Convert.ToString(lmSqlDataReader["tw_Pole4"]);
                        }
                        if (lmSqlDataReader["tw_Pole5"] != DBNull.Value)
                        {
                            vrlClProduct.Field5 = Convert.ToString(lmSqlDataReader["tw_Pole5"]);
                        }
                        if (lmSqlDataReader["tw_Pole6"] != DBNull.Value)
                        {
                            vrlClProduct.Field6 = Convert.ToString(lmSqlDataReader["tw_Pole6"]);
                        }
                        if (lmSqlDataReader["tw_Pole7"] != DBNull.Value)
                        {
                            vrlClProduct.Field7 = Convert.ToString(lmSqlDataReader["tw_Pole7"]);
                        }
                        if (lmSqlDataReader["tw_Pole8"] != DBNull.Value)
                        {
                            vrlClProduct.Field8 = Convert.ToString(lmSqlDataReader["tw_Pole8"]);
                        }

                        if (lmSqlDataReader["tw_PLU"] != DBNull.Value)
                        {
                            vrlClProduct.PLU = Convert.ToInt32(lmSqlDataReader["tw_PLU"]);
                        }

                        if (lmSqlDataReader["tw_MechanizmPodzielonejPlatnosci"] != DBNull.Value)
                        {
                            vrlClProduct.SplitPayment = Convert.ToInt16(lmSqlDataReader["tw_MechanizmPodzielonejPlatnosci"]);
                        }

                        if (lmSqlDataReader["tw_KodTowaru"] != DBNull.Value)
                        {
                            vrlClProduct.CNcode = Convert.ToString(lmSqlDataReader["tw_KodTowaru"]);
                        }

                        // A row whose Name, Symbol and unit are "0", and whose group and VAT ids
                        // are 0, is kept like any other row. ConvertToJSON later turns it into a
                        // deletion entry.
                        lrClArrayList.Add(vrlClProduct);
                    }
                    lmSqlDataReader.Close();
                }
                // An empty result set returns an empty list, not null.
                return lrClArrayList;
            }
            catch
            {
                throw;
            }
            finally
            {
                lmSqlCommand.Dispose();
                lmSqlCommand = null;
                lmSqlParameterNOR = null;
            }
        }

        /// <summary>
        /// Konwersja na  JSON.
        /// </summary>
        /// <param name="vrpObjectsList"></param>
        /// <returns></returns>
        internal static string ConvertToJSON(List<ClE_Product> vrpObjectsList)
        {
            // Builds one Hashtable per product, in list order, and hands the whole ArrayList of
            // tables to JSON.JSON.JsonEncode in a single call.
            try
            {
                ArrayList lrArrayList = new ArrayList();

                foreach (ClE_Product vrlClProduct in vrpObjectsList)
                {
                    Hashtable vrlHashtable = new Hashtable();

                    Boolean lrlDelete;

                    // A product counts as a deletion marker only when all five checks hold: Name,
                    // Symbol and MeasurementUnit equal the string "0", and GroupId and VATId equal
                    // 0. For example, all five at "0" or 0 means deletion, but Symbol "A1" with
                    // the rest at "0" is a normal record. The == test on strings means a null Name
                    // never matches "0".
                    if (vrlClProduct.Name == "0" && vrlClProduct.Symbol == "0" && vrlClProduct.GroupId == 0 &&
                        vrlClProduct.VATId == 0 && vrlClProduct.MeasurementUnit == "0")
                    {
                        lrlDelete = true;
                    }
                    else
                    {
                        lrlDelete = false;
                    }

                    // The id key depends on the marker. A deletion of ProductId 42 yields "id": 42
                    // with "syncType": 0, while a normal record yields "pr_id": 42 with
                    // "syncType": 1.
                    if (lrlDelete)
                    {
                        vrlHashtable.Add("id", vrlClProduct.ProductId);
                        vrlHashtable.Add("syncType", 0);
                    }

                    if (!lrlDelete)
                    {
                        vrlHashtable.Add("pr_id", vrlClProduct.ProductId);
                        vrlHashtable.Add("syncType", 1);
                    }

                    // All keys from here down are added in both cases. A deletion entry therefore
                    // still carries the "0" name, symbol and unit, along with the other fields as
                    // they were read.
                    vrlHashtable.Add("pr_name", vrlClProduct.Name);
                    vrlHashtable.Add("pr_symbol", vrlClProduct.Symbol);

                    // pr_pc_id, pr_xva_id and pr_td_id carry the group, VAT and discount ids taken
                    // from tw_IdGrupa, tw_IdVatSp and tw_IdRabat.
                    vrlHashtable.Add("pr_pc_id", vrlClProduct.GroupId);
                    vrlHashtable.Add("pr_xva_id", vrlClProduct.VATId);
                    vrlHashtable.Add("pr_td_id", vrlClProduct.DiscountId);
                    vrlHashtable.Add("pr_um", vrlClProduct.MeasurementUnit);

                    vrlHashtable.Add("pr_barcode", vrlClProduct.Barcode);
                    vrlHashtable.Add("pr_pkwiu", vrlClProduct.PKWiU);
                    vrlHashtable.Add("pr_umsales", vrlClProduct.SaleUM);

                    vrlHashtable.Add("pr_desc", vrlClProduct.Description);
                    vrlHashtable.Add("pr_cunameprod", vrlClProduct.Producer);
                    vrlHashtable.Add("pr_deliverytime", vrlClProduct.DeliveryTime);

                    vrlHashtable.Add("pr_type", vrlClProduct.Type);

                    // pr_order is always 0. No column feeds it.
                    vrlHashtable.Add("pr_order", 0);

                    vrlHashtable.Add("pr_comment", vrlClProduct.Comment);
                    vrlHashtable.Add("pr_weight", vrlClProduct.Weight);
                    vrlHashtable.Add("pr_volume", vrlClProduct.Volume);
                    vrlHashtable.Add("pr_width", vrlClProduct.Width);
                    vrlHashtable.Add("pr_height", vrlClProduct.Height);
                    vrlHashtable.Add("pr_depth", vrlClProduct.Depth);
                    // pr_cu_idprod and pr_cu_idsup come from ProducerId and SupplierId. For lists
                    // built by ListProductChanges, these hold the entity's defaults.
                    vrlHashtable.Add("pr_cu_idprod", vrlClProduct.ProducerId);
                    vrlHashtable.Add("pr_cu_idsup", vrlClProduct.SupplierId);
                    vrlHashtable.Add("pr_pr_id", vrlClProduct.ProductConnectedId);
                    vrlHashtable.Add("pr_field1", vrlClProduct.Field1);
                    vrlHashtable.Add("pr_field2", vrlClProduct.Field2);
                    vrlHashtable.Add("pr_field3", vrlClProduct.Field3);
                    vrlHashtable.Add("pr_field4", vrlClProduct.Field4);
                    vrlHashtable.Add("pr_field5", vrlClProduct.Field5);
                    vrlHashtable.Add("pr_field6", vrlClProduct.Field6);
                    vrlHashtable.Add("pr_field7", vrlClProduct.Field7);
                    vrlHashtable.Add("pr_field8", vrlClProduct.Field8);

                    vrlHashtable.Add("pr_PLU", vrlClProduct.PLU);
                    vrlHashtable.Add("pr_splitpayment", vrlClProduct.SplitPayment);

                    vrlHashtable.Add("pr_CNcode", vrlClProduct.CNcode);

                    lrArrayList.Add(vrlHashtable);
                }
                // An empty input list still produces a call to JsonEncode with an empty ArrayList.
                // Any exception from the encoder or from the loop is rethrown unchanged below.
                return JSON.JSON.JsonEncode(lrArrayList);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Pobranie zdjęcia towaru.
        /// </summary>
        internal static string ProductImegeGet(SqlConnection vrpConnection, int vrpProductId)
        {
            // Reads a single binary value, the first column of the first row, for the given
            // product id.
            SqlCommand lmSqlCommand = new SqlCommand("sp_mob_ProductImageGet");

            lmSqlCommand.CommandType = CommandType.StoredProcedure;
            lmSqlCommand.Connection = vrpConnection;

            SqlParameter lmSqlParameterProductId = new SqlParameter("@productid", System.Data.SqlDbType.Int);
            lmSqlParameterProductId.Direction = ParameterDirection.Input;
            lmSqlParameterProductId.Value = vrpProductId;

            lmSqlCommand.Parameters.Add(lmSqlParameterProductId);

            try
            {
                Object lrValue = lmSqlCommand.ExecuteScalar();
                // The as-cast gives null for DBNull, for a missing row, and for any value that is
                // not a byte array. All three cases fall through to the empty return.
                byte[] lmBytes = lrValue as byte[];

                if (lmBytes != null)
                {
                    // The bytes are Base64-encoded and wrapped in quotes. For example, bytes 01 02
                    // 03 give AQID, returned as "AQID" with its quote characters.
                    return "\"" + Convert.ToBase64String(lmBytes) + "\"";
                }
                else
                {
                    // When there is no image, the result is an empty string with no quote
                    // characters, unlike the "" returned by GetProductFullDesc.
                    return "";
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                lmSqlCommand.Dispose();
                lmSqlCommand = null;
                lmSqlParameterProductId = null;
            }
        }

        /// <summary>
        /// Pobiera listę kodów kreskowych.
        /// </summary>
        /// <param name="vrpConnection"></param>
        /// <param name="vrpDeviceId"></param>        
        /// <returns></returns>
        internal static string ProductBarcodesList(SqlConnection vrpConnection, int vrpNumberOfRecords,
                                                    string vrpDeviceId)
        {
            // Maps and encodes in one call and returns JSON text. By contrast,
            // ListProductBarcodesChanges returns the entity list for the caller to encode.
            SqlCommand lmSqlCommand = new SqlCommand("sp_mob_ProductBarcodesList");
            lmSqlCommand.CommandType = CommandType.StoredProcedure;
            lmSqlCommand.Connection = vrpConnection;

            SqlParameter lmSqlParameterDeviceId = new SqlParameter("@device_id", System.Data.SqlDbType.VarChar);
            lmSqlParameterDeviceId.Direction = ParameterDirection.Input;
            lmSqlParameterDeviceId.Value = vrpDeviceId;

            SqlParameter lmSqlParameterNOR = new SqlParameter("@numberofrecords", System.Data.SqlDbType.Int);
            lmSqlParameterNOR.Direction = ParameterDirection.Input;
            lmSqlParameterNOR.Value = vrpNumberOfRecords;

            lmSqlCommand.Parameters.Add(lmSqlParameterDeviceId);
            lmSqlCommand.Parameters.Add(lmSqlParameterNOR);

            try
            {
                List<ClE_ProductBarcode> lrClArrayList = new List<ClE_ProductBarcode>();
                ClE_ProductBarcode vrlClProductBarcode = null;
                using (SqlDataReader lmSqlDataReader = lmSqlCommand.ExecuteReader())
                {
                    while (lmSqlDataReader.Read())
                    {
                        vrlClProductBarcode = new ClE_ProductBarcode();

                        // As in the product readers, a NULL column leaves the property at its
                        // default. A column missing from the result set makes the indexer throw.
                        if (lmSqlDataReader["kk_Id"] != DBNull.Value)
                        {
                            vrlClProductBarcode.Id = Convert.ToInt32(lmSqlDataReader["kk_Id"]);
                        }

                        if (lmSqlDataReader["kk_IdTowar"] != DBNull.Value)
                        {
                            vrlClProductBarcode.ProductId = Convert.ToInt32(lmSqlDataReader["kk_IdTowar"]);
                        }

                        if (lmSqlDataReader["kk_Kod"] != DBNull.Value)
                        {
                            vrlClProductBarcode.Barcode = Convert.ToString(lmSqlDataReader["kk_Kod"]);
                        }

                        if (lmSqlDataReader["kk_Ilosc"] != DBNull.Value)
                        {
                            // kk_Ilosc is read as a decimal amount. ConvertToJSON compares it with
                            // 0 as part of its deletion test.
                            vrlClProductBarcode.Amount = Convert.ToDecimal(lmSqlDataReader["kk_Ilosc"]);
                        }

                        lrClArrayList.Add(vrlClProductBarcode);
                    }

                    lmSqlDataReader.Close();
                }

                // Because the list's element type is ClE_ProductBarcode, the barcode overload of
                // ConvertToJSON is chosen at compile time, not the product one.
                return ConvertToJSON(lrClArrayList);
            }
            catch
            {
                throw;
            }
            finally
            {
                lmSqlCommand.Dispose();
                lmSqlCommand = null;
                lmSqlParameterDeviceId = null;
            }
        }

        /// <summary>
        /// Pobiera listę zmian kodów kreskowych.
        /// </summary>
        /// <param name="vrpConnection"></param>
        /// <param name="vrpDeviceId"></param>        
        /// <returns></returns>
        internal static List<ClE_ProductBarcode> ListProductBarcodesChanges(SqlConnection vrpConnection,
                                                    int vrpNumberOfRecords, int vrpPacketNumber, long vrpTimestamp,
                                                    String vrpDeviceId)
        {
            // Uses the same row mapping as ProductBarcodesList, but against a procedure that also
            // takes @packetnumber and @timestamp. The unencoded list is returned.
            SqlCommand lmSqlCommand = new SqlCommand("sp_mob_ProductBarcodesChangesList");
            lmSqlCommand.CommandType = CommandType.StoredProcedure;
            lmSqlCommand.Connection = vrpConnection;

            SqlParameter lmSqlParameterNOR = new SqlParameter("@numberofrecords", System.Data.SqlDbType.Int);
            lmSqlParameterNOR.Direction = ParameterDirection.Input;
            lmSqlParameterNOR.Value = vrpNumberOfRecords;

            SqlParameter lmSqlParameterDeviceId = new SqlParameter("@device_id", System.Data.SqlDbType.VarChar);
            lmSqlParameterDeviceId.Direction = ParameterDirection.Input;
            lmSqlParameterDeviceId.Value = vrpDeviceId;

            SqlParameter lmSqlParameterPacketNumber = new SqlParameter("@packetnumber", System.Data.SqlDbType.Int);
            lmSqlParameterPacketNumber.Direction = ParameterDirection.Input;
            lmSqlParameterPacketNumber.Value = vrpPacketNumber;

            // Like the product change list, the 64-bit timestamp is sent as bigint so its full
            // range reaches the procedure.
            SqlParameter lmSqlParameterTimestamp = new SqlParameter("@timestamp", System.Data.SqlDbType.BigInt);
            lmSqlParameterTimestamp.Direction = ParameterDirection.Input;
            lmSqlParameterTimestamp.Value = vrpTimestamp;

            lmSqlCommand.Parameters.Add(lmSqlParameterNOR);
            lmSqlCommand.Parameters.Add(lmSqlParameterDeviceId);
            lmSqlCommand.Parameters.Add(lmSqlParameterPacketNumber);
            lmSqlCommand.Parameters.Add(lmSqlParameterTimestamp);

            try
            {
                List<ClE_ProductBarcode> lrClArrayList = new List<ClE_ProductBarcode>();
                ClE_ProductBarcode vrlClProductBarcode = null;
                using (SqlDataReader lmSqlDataReader = lmSqlCommand.ExecuteReader())
                {
                    while (lmSqlDataReader.Read())
                    {
                        vrlClProductBarcode = new ClE_ProductBarcode();

                        if (lmSqlDataReader["kk_Id"] != DBNull.Value)
                        {
                            vrlClProductBarcode.Id = Convert.ToInt32(lmSqlDataReader["kk_Id"]);
                        }

                        if (lmSqlDataReader["kk_IdTowar"] != DBNull.Value)
                        {
                            vrlClProductBarcode.ProductId = Convert.ToInt32(lmSqlDataReader["kk_IdTowar"]);
                        }

                        if (lmSqlDataReader["kk_Kod"] != DBNull.Value)
                        {
                            vrlClProductBarcode.Barcode = Convert.ToString(lmSqlDataReader["kk_Kod"]);
                        }

                        if (lmSqlDataReader["kk_Ilosc"] != DBNull.Value)
                        {
                            vrlClProductBarcode.Amount = Convert.ToDecimal(lmSqlDataReader["kk_Ilosc"]);
                        }

                        // A fresh ClE_ProductBarcode is created per row before this Add, so
                        // entries never share an instance.
                        lrClArrayList.Add(vrlClProductBarcode);
                    }

                    lmSqlDataReader.Close();
                }

                // An empty result gives an empty list, which the barcode ConvertToJSON overload
                // can encode.
                return lrClArrayList;
            }
            catch
            {
                throw;
            }
            finally
            {
                lmSqlCommand.Dispose();
                lmSqlCommand = null;
                lmSqlParameterNOR = null;
            }
        }

        /// <summary>
        /// Konwersja na  JSON.
        /// </summary>
        /// <param name="vrpObjectsList"></param>
        /// <returns></returns>
        internal static string ConvertToJSON(List<ClE_ProductBarcode> vrpObjectsList)
        {
            // Unlike the product overload, this one has no try/catch. Exceptions propagate just as
            // they would through a bare rethrow.
            ArrayList lrArrayList = new ArrayList();

            foreach (ClE_ProductBarcode vrlClProductBarcode in vrpObjectsList)
            {
                Hashtable vrlHashtable = new Hashtable();

                // A barcode row is a deletion marker only when ProductId is 0, Barcode is the
                // string "0" and Amount is 0. For example, Id 7 then yields "id": 7 with
                // "syncType": 0. A barcode "0" with ProductId 5 is still encoded as an update
                // under "kk_id".
                if (vrlClProductBarcode.ProductId == 0 && vrlClProductBarcode.Barcode == "0" &&
                    vrlClProductBarcode.Amount == 0)
                {
                    vrlHashtable.Add("id", vrlClProductBarcode.Id);
                    vrlHashtable.Add("syncType", 0);
                }
                else
                {
                    vrlHashtable.Add("kk_id", vrlClProductBarcode.Id);
                    vrlHashtable.Add("syncType", 1);
                }

                // These three keys are added for both deletions and updates, so a deletion entry
                // still carries kk_pr_id 0, kk_code "0" and kk_amount 0.
                vrlHashtable.Add("kk_pr_id", vrlClProductBarcode.ProductId);
                vrlHashtable.Add("kk_code", vrlClProductBarcode.Barcode);
                vrlHashtable.Add("kk_amount", vrlClProductBarcode.Amount);

                lrArrayList.Add(vrlHashtable);
            }

            return JSON.JSON.JsonEncode(lrArrayList);
        }

        /// <summary>
        /// Returns JSON text directly: one table per row the procedure yields for the given product
        /// id.
        /// </summary>
        internal static string ProductInDeliveryCountGet(SqlConnection vrpConnection, int vrpProductId)
        {
            ArrayList lrArrayList = new ArrayList();

            SqlCommand lmSqlCommand = new SqlCommand("sp_mob_ProductInDeliveryCountGet");
            lmSqlCommand.CommandType = CommandType.StoredProcedure;
            lmSqlCommand.Connection = vrpConnection;

            // The using statement disposes the command after the reader is closed, even when
            // reading throws. No catch is present, so errors reach the caller unchanged.
            using (lmSqlCommand)
            {
                SqlParameter lmSqlParameter = new SqlParameter("@productId", System.Data.SqlDbType.Int);
                lmSqlParameter.Value = vrpProductId;
                lmSqlCommand.Parameters.Add(lmSqlParameter);

                using (SqlDataReader lmSqlDataReader = lmSqlCommand.ExecuteReader())
                {
                    while (lmSqlDataReader.Read())
                    {
                        Hashtable vrlHashtable = new Hashtable();

                        // Unlike the entity readers, a NULL column here drops its key entirely
                        // rather than leaving a default. An entry can therefore have fewer than
                        // five keys, and a row of all NULLs still adds an empty table.
                        if (lmSqlDataReader["name"] != DBNull.Value)
                        {
                            vrlHashtable.Add("name", lmSqlDataReader["name"]);
                        }

                        if (lmSqlDataReader["amount"] != DBNull.Value)
                        {
                            vrlHashtable.Add("amount", lmSqlDataReader["amount"]);
                        }

                        if (lmSqlDataReader["UoM"] != DBNull.Value)
                        {
                            // The UoM column is emitted under the lowercase key "uom". The other
                            // keys keep their column names.
                            vrlHashtable.Add("uom", lmSqlDataReader["UoM"]);
                        }

                        if (lmSqlDataReader["days"] != DBNull.Value)
                        {
                            vrlHashtable.Add("days", lmSqlDataReader["days"]);
                        }

                        if (lmSqlDataReader["date"] != DBNull.Value)
                        {
                            // The date value goes through Convert.ToDateTime, which throws for a
                            // value it cannot read as a date. It then goes through
                            // Cl_Converter.ConvertDateTimeToLong, so "date" holds that method's
                            // long result rather than a DateTime.
                            vrlHashtable.Add("date", Cl_Converter.ConvertDateTimeToLong(Convert.ToDateTime(lmSqlDataReader["date"])));
                        }

                        lrArrayList.Add(vrlHashtable);
                    }
                }
            }

            // Encoding runs after the command and reader have been disposed. Only the collected
            // tables are passed to JsonEncode, and zero rows gives an empty ArrayList.
            return JSON.JSON.JsonEncode(lrArrayList);
        }
    }
}
