/*
 * Reads documents and their linked records from SQL Server through stored procedures and plain
 * queries, and turns them into hashtables, most of which are JSON-encoded. DocumentChangesGet
 * drives the main path. It reads one header row and uses the number of header fields it got to
 * decide whether the document is reported as existing or removed. It then reads the position rows
 * and appends the last document numbers taken from the device user parameters. The
 * connected-document lookups share one stored procedure, pass a type code of 1 or 2, and differ
 * only in the column they read and their fallback value. Methods that take a SqlTransaction enlist
 * their commands in it, and CompareDocumentsPositions releases the COM position elements it
 * touches.
 */
using eltaVio.Entity;
using InsERT;
using JSON;
using MobileBase.Utilities;
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace eltaVio.Buisness
{
    partial class ClM_Document
    {
        /// <summary>
        /// Pobranie zmian dokumentu
        /// </summary>
        /// <param name="vrpConnection"></param>
        /// <param name="vrpDocumentId"></param>
        /// <returns></returns>
        public static string DocumentChangesGet(SqlConnection vrpConnection, int vrpDocumentId, string vrpDeviceId, int vrpDocType, byte vrpAccuracy, string vrpVersion)
        {
            try
            {
                // vlHeader is the outer object that gets encoded: "header", optionally
                // "positions", and the four last-number entries. vlDocHeader collects the header
                // fields under io_ keys; Hashtable.Add throws on a repeated key, so each key must
                // be added at most once per path.
                Hashtable vlHeader = new Hashtable();
                Hashtable vlDocHeader = new Hashtable();

                // The command gets no transaction, so this method expects a connection without a
                // pending local transaction.
                using (SqlCommand vlCommand = new SqlCommand("sp_mob_DocumentChangesGet"))
                {
                    vlCommand.Connection = vrpConnection;
                    vlCommand.CommandType = CommandType.StoredProcedure;

                    SqlParameter vlDocId = new SqlParameter("@doc_id", SqlDbType.Int)
                    {
                        Value = vrpDocumentId
                    };

                    SqlParameter vlDocType = new SqlParameter("@doc_type", SqlDbType.Int)
                    {
                        Value = vrpDocType
                    };

                    // With CommandType.StoredProcedure, SqlClient binds parameters by name, so the
                    // order of these Add calls does not matter.
                    vlCommand.Parameters.Add(vlDocType);
                    vlCommand.Parameters.Add(vlDocId);

                    using (SqlDataReader vlDataReader = vlCommand.ExecuteReader())
                    {
                        // Only the first row is used. When the procedure returns no rows,
                        // vlDocHeader stays empty and the document is reported as removed below.
                        if (vlDataReader.HasRows)
                        {
                            vlDataReader.Read();

                            // Dates are not added as DateTime values; they go through
                            // Cl_Converter.ConvertDateTimeToLong. When dok_DataWyst is NULL,
                            // io_date is omitted entirely, while io_datereal below gets 0.
                            if (vlDataReader["dok_DataWyst"] != DBNull.Value)
                                vlDocHeader.Add("io_date", Cl_Converter.ConvertDateTimeToLong(Convert.ToDateTime(vlDataReader["dok_DataWyst"])));

                            // Whenever a row is read, eight keys are always present: io_datereal,
                            // io_cu_idrec, io_cu_id, io_dec3, io_dec2, io_dec5, io_dec1 and
                            // io_dec4, each falling back to 0. The other thirteen keys appear only
                            // for non-NULL columns, and this split matters for the count check
                            // further down.
                            if (vlDataReader["dok_DataZakonczenia"] != DBNull.Value)
                                vlDocHeader.Add("io_datereal", Cl_Converter.ConvertDateTimeToLong(Convert.ToDateTime(vlDataReader["dok_DataZakonczenia"])));
                            else
                                vlDocHeader.Add("io_datereal", 0);

                            if (vlDataReader["dok_MagId"] != DBNull.Value)
                                vlDocHeader.Add("io_xwa_id", vlDataReader["dok_MagId"]);

                            if (vlDataReader["dok_OdbiorcaId"] != DBNull.Value)
                                vlDocHeader.Add("io_cu_idrec", vlDataReader["dok_OdbiorcaId"]);
                            else
                                vlDocHeader.Add("io_cu_idrec", 0);

                            if (vlDataReader["dok_PlatnikId"] != DBNull.Value)
                                vlDocHeader.Add("io_cu_id", vlDataReader["dok_PlatnikId"]);
                            else
                                vlDocHeader.Add("io_cu_id", 0);

                            if (vlDataReader["dok_WartNetto"] != DBNull.Value)
                                vlDocHeader.Add("io_valnet", vlDataReader["dok_WartNetto"]);

                            if (vlDataReader["dok_WartBrutto"] != DBNull.Value)
                                vlDocHeader.Add("io_valgros", vlDataReader["dok_WartBrutto"]);

                            if (vlDataReader["dok_CenyPoziom"] != DBNull.Value)
                                vlDocHeader.Add("io_tl_id", vlDataReader["dok_CenyPoziom"]);

                            if (vlDataReader["dok_Waluta"] != DBNull.Value)
                                vlDocHeader.Add("io_cursymbol", vlDataReader["dok_Waluta"]);

                            if (vlDataReader["dok_KwGotowka"] != DBNull.Value)
                                vlDocHeader.Add("io_dec3", vlDataReader["dok_KwGotowka"]);
                            else
                                vlDocHeader.Add("io_dec3", 0);

                            // io_dec2 and io_dec5 are not read from any column and are always sent
                            // as 0.
                            vlDocHeader.Add("io_dec2", 0);
                            vlDocHeader.Add("io_dec5", 0);

                            if (vlDataReader["dok_KwKarta"] != DBNull.Value)
                                vlDocHeader.Add("io_dec1", vlDataReader["dok_KwKarta"]);
                            else
                                vlDocHeader.Add("io_dec1", 0);

                            if (vlDataReader["dok_KwDoZaplaty"] != DBNull.Value)
                                vlDocHeader.Add("io_dec4", vlDataReader["dok_KwDoZaplaty"]);
                            else
                                vlDocHeader.Add("io_dec4", 0);

                            if (vlDataReader["dok_PlatTermin"] != DBNull.Value)
                                vlDocHeader.Add("io_datepay", Cl_Converter.ConvertDateTimeToLong(Convert.ToDateTime(vlDataReader["dok_PlatTermin"])));

                            if (vlDataReader["dok_NrPelny"] != DBNull.Value)
                                vlDocHeader.Add("io_nrful", vlDataReader["dok_NrPelny"]);

                            if (vlDataReader["dok_Uwagi"] != DBNull.Value)
                                vlDocHeader.Add("io_note", vlDataReader["dok_Uwagi"]);

                            if (vlDataReader["dok_Tytul"] != DBNull.Value)
                                vlDocHeader.Add("io_title", vlDataReader["dok_Tytul"]);

                            if (vlDataReader["dok_Status"] != DBNull.Value)
                                vlDocHeader.Add("io_status", vlDataReader["dok_Status"]);

                            if (vlDataReader["dok_NrIdentNabywcy"] != DBNull.Value)
                                vlDocHeader.Add("io_buyeridnumber", vlDataReader["dok_NrIdentNabywcy"]);

                            if (vlDataReader["dok_TypNrIdentNabywcy"] != DBNull.Value)
                                vlDocHeader.Add("io_buyeridtype", vlDataReader["dok_TypNrIdentNabywcy"]);
                        }
                    }



                    // The document counts as present only with more than 13 header keys. Because
                    // eight keys are always added, at least six of the thirteen optional columns
                    // must be non-NULL. For example, a row with five non-NULL optional columns
                    // gives 8 + 5 = 13 keys and takes the "removed" branch, just like a missing
                    // row (0 keys).
                    if (vlDocHeader.Keys.Count > 13)
                    {
                        // io_idsys is added after the count check, so it never affects that
                        // decision.
                        vlDocHeader.Add("io_idsys", vrpDocumentId);
                        vlHeader.Add("header", vlDocHeader);

                        // This second reader can only open because the header reader's using block
                        // has already disposed it. Without MARS, a SqlConnection allows only one
                        // open reader at a time.
                        using (SqlCommand vlPosCommand = new SqlCommand("sp_mob_DocumentPositionsChangesList"))
                        {
                            vlPosCommand.Connection = vrpConnection;
                            vlPosCommand.CommandType = CommandType.StoredProcedure;

                            SqlParameter vlPosDocId = new SqlParameter("@doc_id", SqlDbType.Int)
                            {
                                Value = vrpDocumentId
                            };

                            SqlParameter vlPosDocType = new SqlParameter("@doc_type", SqlDbType.Int)
                            {
                                Value = vrpDocType
                            };

                            // The parameters are added in the opposite order to the header call,
                            // which is harmless because the stored procedure binds them by name.
                            vlPosCommand.Parameters.Add(vlPosDocId);
                            vlPosCommand.Parameters.Add(vlPosDocType);

                            using (SqlDataReader vlDataReader = vlPosCommand.ExecuteReader())
                            {
                                // Positions keep the order in which the procedure returns them. If
                                // it returns no rows, "positions" is still added as an empty list.
                                ArrayList vlListPosition = new ArrayList();

                                while (vlDataReader.Read())
                                {
                                    Hashtable vlPosition = new Hashtable();

                                    if (vlDataReader["ob_DokHanLp"] != DBNull.Value)
                                        vlPosition.Add("iol_lp", vlDataReader["ob_DokHanLp"]);

                                    // A NULL ob_TowId marks a line without a product: iol_pr_id
                                    // becomes 0 and iol_single becomes 1. A line with a product
                                    // gets its id and iol_single 0.
                                    if (vlDataReader["ob_TowId"] != DBNull.Value)
                                    {
                                        vlPosition.Add("iol_pr_id", vlDataReader["ob_TowId"]);
                                        vlPosition.Add("iol_single", 0);
                                    }
                                    else
                                    {
                                        vlPosition.Add("iol_pr_id", 0);
                                        vlPosition.Add("iol_single", 1);
                                    }

                                    if (vlDataReader["ob_Jm"] != DBNull.Value)
                                        vlPosition.Add("iol_um", vlDataReader["ob_Jm"]);

                                    if (vlDataReader["ob_Ilosc"] != DBNull.Value)
                                        vlPosition.Add("iol_quan", vlDataReader["ob_Ilosc"]);

                                    if (vlDataReader["ob_CenaNetto"] != DBNull.Value)
                                        vlPosition.Add("iol_pricenet", vlDataReader["ob_CenaNetto"]);

                                    if (vlDataReader["ob_CenaBrutto"] != DBNull.Value)
                                        vlPosition.Add("iol_pricegros", vlDataReader["ob_CenaBrutto"]);

                                    if (vlDataReader["ob_Rabat"] != DBNull.Value)
                                        vlPosition.Add("iol_discount", vlDataReader["ob_Rabat"]);

                                    if (vlDataReader["ob_VatId"] != DBNull.Value)
                                        vlPosition.Add("iol_xva_id", vlDataReader["ob_VatId"]);

                                    if (vlDataReader["ob_CenaNettoRabat"] != DBNull.Value)
                                        vlPosition.Add("iol_pricenetdis", vlDataReader["ob_CenaNettoRabat"]);

                                    if (vlDataReader["ob_CenaBruttoRabat"] != DBNull.Value)
                                        vlPosition.Add("iol_pricegrosdis", vlDataReader["ob_CenaBruttoRabat"]);

                                    if (vlDataReader["ob_WartNetto"] != DBNull.Value)
                                        vlPosition.Add("iol_valnet", vlDataReader["ob_WartNetto"]);

                                    if (vlDataReader["ob_WartBrutto"] != DBNull.Value)
                                        vlPosition.Add("iol_valgros", vlDataReader["ob_WartBrutto"]);

                                    // When ob_Opis is NULL, neither iol_prdesc nor iol_note is
                                    // added for that position.
                                    if (vlDataReader["ob_Opis"] != DBNull.Value)
                                    {
                                        // The description is split on '\n' only. A '\r' before the
                                        // break stays at the end of the first part, and any parts
                                        // after the second are dropped.
                                        string[] vlMatch = Convert.ToString(vlDataReader["ob_Opis"]).Split('\n');

                                        // For example, "Widget\nfragile" gives iol_prdesc "Widget"
                                        // and iol_note "fragile". A single-line "fragile" gives
                                        // iol_prdesc "" and iol_note "fragile".
                                        if (vlMatch.Length > 1)
                                        {
                                            vlPosition.Add("iol_prdesc", vlMatch[0]);
                                            vlPosition.Add("iol_note", vlMatch[1]);
                                        }
                                        else
                                        {
                                            vlPosition.Add("iol_prdesc", "");
                                            vlPosition.Add("iol_note", vlMatch[0]);
                                        }
                                    }

                                    vlListPosition.Add(vlPosition);
                                }

                                vlHeader.Add("positions", vlListPosition);
                            }
                        }
                    }
                    else
                    {
                        // In the removed branch the header still holds any fields read from a row
                        // that failed the count check. It gets io_idsys and action "removed", and
                        // no "positions" key.
                        vlDocHeader.Add("io_idsys", vrpDocumentId);
                        vlDocHeader.Add("action", "removed");
                        vlHeader.Add("header", vlDocHeader);
                    }

                    // The user parameters are fetched on both branches, so the last-number entries
                    // are present whether the document was found or reported as removed.
                    Entity.ClE_Params vlParams = ClM_Device.UserParametersGet(vrpConnection, vrpDeviceId, vrpAccuracy, vrpVersion);

                    vlHeader.Add("lastFSNumber", vlParams.LastFS); 
                    vlHeader.Add("lastPANumber", vlParams.LastPA);
                    vlHeader.Add("lastWZNumber", vlParams.LastWZ);
                    vlHeader.Add("lastKPNumber", vlParams.LastKP);

                    // The whole hashtable, including nested hashtables and the position list, is
                    // encoded as one JSON string.
                    return JSON.JSON.JsonEncode(vlHeader);
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Sprawdzenie poprawności numeru dokumentu
        /// </summary>
        /// <param name="vrpFullNumber"></param>
        /// <param name="vrpNumber"></param>
        /// <returns></returns>
         internal static bool DocumentNumberCheck(string vrpFullNumber, int vrpNumber)
        {
            // A missing full number is treated as matching, so a document without one passes the
            // check.
            if (String.IsNullOrEmpty(vrpFullNumber))
                return true;

            // The pattern takes the first run of digits that follows a whitespace character and
            // stands directly before a '/'. For "FS 12/A" and vrpNumber 12, group 1 is "12" and
            // the result is true; for "FS12/A" there is no match and the result is false.
            Regex vlRegex = new Regex(@"\s(\d*)/");
            Match vlMatch = vlRegex.Match(vrpFullNumber);

            // Because \d* also matches zero digits, an input such as "FS /1" yields an empty group
            // and Convert.ToInt32 throws FormatException. A digit run too large for int throws
            // OverflowException.
            if (vlMatch.Success)
                if (Convert.ToInt32(vlMatch.Groups[1].ToString()) == vrpNumber)
                    return true;
                else
                    return false;
            else
                return false;
        }

        /// <summary>
        /// Pobranie numeru id przypisanego dokumentom rozchodowym
        /// </summary>
        /// <param name="vrpConnection"></param>
        /// <param name="vrpDokId"></param>
        /// <returns></returns>
        /// 
        #region docType
        internal static int GetNzfId(SqlConnection vrpConnection, int vrpDokId, SqlTransaction vrpTransaction)
        {
            using (SqlCommand vlCommand = new SqlCommand("sp_mob_NzfIdGet"))
            {
                vlCommand.CommandType = CommandType.StoredProcedure;
                vlCommand.Connection = vrpConnection;

                // A command on a connection with a pending local transaction must be enlisted in
                // it, or SqlClient throws InvalidOperationException. Passing null runs the command
                // outside any transaction.
                if (vrpTransaction != null)
                    vlCommand.Transaction = vrpTransaction;

                SqlParameter vlDocId = new SqlParameter("@dok_id", SqlDbType.Int);
                vlDocId.Value = vrpDokId;

                vlCommand.Parameters.Add(vlDocId);

                // ExecuteScalar returns null when the procedure yields no rows, and
                // Convert.ToInt32(null) gives 0. A DBNull scalar makes Convert throw
                // InvalidCastException instead.
                return Convert.ToInt32(vlCommand.ExecuteScalar());
            }
        }

        /// <summary>
        /// Pobranie numeru id przypisanego dokumentom rozchodowym
        /// </summary>
        /// <param name="vrpConnection"></param>
        /// <param name="vrpDokId"></param>
        /// <returns></returns>
        internal static int? GetDelivNoteNumber(SqlConnection vrpConnection, int vrpDokId, SqlTransaction vrpTransaction)
        {
            using (SqlCommand vlCommand = new SqlCommand("sp_mob_ConnectedDocGet"))
            {
                vlCommand.CommandType = CommandType.StoredProcedure;
                vlCommand.Connection = vrpConnection;

                if (vrpTransaction != null)
                    vlCommand.Transaction = vrpTransaction;

                SqlParameter vlDokId = new SqlParameter("@dok_id", SqlDbType.Int)
                {
                    Value = vrpDokId
                };

                // Type code 1 selects the linked record whose "nr" column is read. GetCashNumber
                // and GetCashId pass 2 to the same procedure.
                SqlParameter vlDokType = new SqlParameter("@dok_type", SqlDbType.SmallInt)
                {
                    Value = 1
                };

                vlCommand.Parameters.Add(vlDokId);
                vlCommand.Parameters.Add(vlDokType);

                using (SqlDataReader vlDataReader = vlCommand.ExecuteReader())
                {
                    // Only the first row is considered. Both no rows and a NULL "nr" return null,
                    // so callers cannot tell the two cases apart.
                    if (vlDataReader.HasRows)
                    {
                        vlDataReader.Read();

                        if (vlDataReader["nr"] != DBNull.Value)
                            return Convert.ToInt32(vlDataReader["nr"]);
                        else
                            return null;
                    }
                    else
                        return null;
                }
            }
        }

        /// <summary>
        /// Pobranie pełnego numeru i id przypisanego dokumentom rozchodowym oraz numeru dla dokumentu kasy fiskalnej
        /// </summary>
        /// <param name="vrpConnection"></param>
        /// <param name="vrpDokId"></param>
        /// <returns></returns>
        internal static string GetCashNumber(SqlConnection vrpConnection, int vrpDokId, SqlTransaction vrpTransaction)
        {
            using (SqlCommand vlCommand = new SqlCommand("sp_mob_ConnectedDocGet"))
            {
                vlCommand.CommandType = CommandType.StoredProcedure;
                vlCommand.Connection = vrpConnection;

                if (vrpTransaction != null)
                    vlCommand.Transaction = vrpTransaction;

                SqlParameter vlDokId = new SqlParameter("@dok_id", SqlDbType.Int)
                {
                    Value = vrpDokId
                };

                // This runs the same call as GetCashId (type 2) but reads "nrPelny". A caller
                // needing both the full number and the id executes the procedure twice.
                SqlParameter vlDokType = new SqlParameter("@dok_type", SqlDbType.SmallInt)
                {
                    Value = 2
                };

                vlCommand.Parameters.Add(vlDokId);
                vlCommand.Parameters.Add(vlDokType);

                using (SqlDataReader vlDataReader = vlCommand.ExecuteReader())
                {
                    // An empty string stands for both "no linked row" and "NULL full number".
                    if (vlDataReader.HasRows)
                    {
                        vlDataReader.Read();

                        if (vlDataReader["nrPelny"] != DBNull.Value)
                            return Convert.ToString(vlDataReader["nrPelny"]);
                        else
                            return String.Empty;
                    }
                    else
                        return String.Empty;
                }
            }
        }

        /// <summary>
        /// Pobranie pel id przypisanego dokumentom rozchodowym z kasy fiskalnej
        /// </summary>
        /// <param name="vrpConnection"></param>
        /// <param name="vrpDokId"></param>
        /// <returns></returns>
        internal static int GetCashId(SqlConnection vrpConnection, int vrpDokId, SqlTransaction vrpTransaction)
        {
            using (SqlCommand vlCommand = new SqlCommand("sp_mob_ConnectedDocGet"))
            {
                vlCommand.CommandType = CommandType.StoredProcedure;
                vlCommand.Connection = vrpConnection;

                if (vrpTransaction != null)
                    vlCommand.Transaction = vrpTransaction;

                SqlParameter vlDokId = new SqlParameter("@dok_id", SqlDbType.Int)
                {
                    Value = vrpDokId
                };

                // Type code 2 matches GetCashNumber. Here the "id" column is read, and 0 is
                // returned when there is no row or the value is NULL.
                SqlParameter vlDokType = new SqlParameter("@dok_type", SqlDbType.SmallInt)
                {
                    Value = 2
                };

                vlCommand.Parameters.Add(vlDokId);
                vlCommand.Parameters.Add(vlDokType);

                using (SqlDataReader vlDataReader = vlCommand.ExecuteReader())
                {
                    if (vlDataReader.HasRows)
                    {
                        vlDataReader.Read();

                        if (vlDataReader["id"] != DBNull.Value)
                            return Convert.ToInt32(vlDataReader["id"]);
                        else
                            return 0;
                    }
                    else
                        return 0;
                }
            } 
        }
        #endregion

        #region positions
        /// <summary>
        /// Porównuje czy positionlista z insERT'a odpowiada pozycjom na z. kom. Przy kom. o tym samym numerze
        /// </summary>
        /// <param name="vrpInsPositions"></param>
        /// <param name="vrpZKId"></param>
        /// <param name="vrpConnection"></param>
        /// <param name="vrpTransaction"></param>
        /// <returns></returns>
        internal static bool CompareDocumentsPositions(SuPozycje vrpInsPositions, int vrpZKId, SqlConnection vrpConnection, SqlTransaction vrpTransaction)
        {
            // vlIns is declared outside the try so the finally block can release whichever COM
            // element is still held when the method exits, including after an exception.
            SuPozycja vlIns = null;

            try
            {
                bool vlEqual = true;

                // The stored position count is compared first. When the collection has fewer
                // elements than there are stored rows, the result is false without reading any
                // rows.
                SqlCommand vlSqlQuery = new SqlCommand("select count(*) from dok_pozycja where ob_dokhanid = @zk_id");
                vlSqlQuery.CommandType = CommandType.Text;
                vlSqlQuery.Connection = vrpConnection;
                // Transaction is assigned even when null, which leaves the command outside any
                // transaction.
                vlSqlQuery.Transaction = vrpTransaction;
                vlSqlQuery.Parameters.Add(new SqlParameter("@zk_id", SqlDbType.Int) { Value = vrpZKId });

                int vlInt;

                using (SqlCommand vlCommand = vlSqlQuery)
                {
                    vlInt = Convert.ToInt32(vlCommand.ExecuteScalar());
                }

                // Zero stored rows always give true, whatever the collection holds. For example,
                // Liczba 0 and no stored rows returns true, while Liczba 0 with one stored row
                // returns false here.
                if (vlInt <= vrpInsPositions.Liczba)
                {
                    SqlCommand vlSqlPos = new SqlCommand("select ob_towid, ob_ilosc from dok_pozycja where ob_dokhanid = @zk_id");
                    vlSqlPos.CommandType = CommandType.Text;
                    vlSqlPos.Connection = vrpConnection;
                    vlSqlPos.Transaction = vrpTransaction;
                    vlSqlPos.Parameters.Add(new SqlParameter("@zk_id", SqlDbType.Int) { Value = vrpZKId });

                    using (SqlCommand vlCommand = vlSqlPos)
                    {
                        using (SqlDataReader vlDataReader = vlCommand.ExecuteReader())
                        {
                            // Each stored row must find a collection element with the same product
                            // id and a quantity at least as large. If any row finds none, vlEqual
                            // stays false and the next Read iteration breaks out.
                            while (vlDataReader.Read())
                            {
                                if (!vlEqual)
                                    break;

                                // The collection is indexed from 1 to Liczba inclusive. A matched
                                // element is not removed, so two stored rows can both match it.
                                // For example, stored rows (5, 2) and (5, 1) against a collection
                                // (5, 3), (7, 1) pass the count check (2 <= 2) and both match (5,
                                // 3), giving true.
                                for (int i = 1; i <= vrpInsPositions.Liczba; i++)
                                {
                                    vlIns = (SuPozycja)vrpInsPositions[i];

                                    // vlEqual is reset before every element, so after the loop it
                                    // reflects only whether some element matched the current
                                    // stored row.
                                    vlEqual = false;
                                    // A NULL ob_towid or ob_ilosc in a stored row makes Convert
                                    // throw InvalidCastException, which propagates to the caller
                                    // after the finally block runs.
                                    if (Convert.ToInt32(vlIns.TowarId) == Convert.ToInt32(vlDataReader["ob_towid"]) && Convert.ToDecimal(vlIns.IloscJm) >= Convert.ToDecimal(vlDataReader["ob_ilosc"]))
                                    {
                                        vlEqual = true;
                                        break;
                                    }

                                    // Elements that do not match are released right after their
                                    // check. A matched element stays in vlIns when the loop
                                    // breaks.
                                    if (vlIns != null)
                                    {
                                        elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(vlIns);
                                        vlIns = null;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                    vlEqual = false;

                return vlEqual;
            }
            catch
            {
                throw;
            }
            finally
            {
                // This release covers the element left by a match or by an exception in the middle
                // of the scan.
                if (vlIns != null)
                {
                    elmeTia.Utilities.Cl_ComObjectManager.ReleaseObject(vlIns);
                    vlIns = null;
                }
            }

        }

        /// <summary>
        /// Zwraca warto dokumentu.
        /// </summary>
        /// <param name="vrpConnection"></param>
        /// <param name="vrpDocId"></param>
        /// <returns></returns>
        internal static string GetValRest(SqlConnection vrpConnection, int vrpDocId)
        {
            // No transaction is set, so this query expects a connection without a pending local
            // transaction.
            SqlCommand vlCommand = new SqlCommand("select nzf_Wartosc from nz__finanse where nzf_id = @nzf_id");
            vlCommand.Connection = vrpConnection;
            vlCommand.CommandType = CommandType.Text;
            vlCommand.Parameters.Add(new SqlParameter("@nzf_id", SqlDbType.Int) { Value = vrpDocId });

            using (SqlCommand vlSqlCmd = vlCommand)
            {
                #region serializacja do JSONa
                Hashtable vlHash = new Hashtable();

                // ExecuteScalar returns null when no nz__finanse row has this id, and
                // Convert.ToDecimal(null) gives 0. A NULL nzf_Wartosc makes Convert throw
                // InvalidCastException instead.
                vlHash.Add("valrest", Convert.ToDecimal(vlSqlCmd.ExecuteScalar()));
                vlHash.Add("sysid", vrpDocId);
                // "deleted" is always 0 here, and "sysid" repeats the id that was looked up.
                vlHash.Add("deleted", 0);

                return JSON.JSON.JsonEncode(vlHash);
                #endregion
            }
        }

        #endregion

        /// <summary>
        /// Metoda widoczna u clienta aktualizuje w systemie info o dokumencie
        /// </summary>
        /// <param name="vrpConnection"></param>
        /// <param name="vrpDocument"></param>
        /// <returns></returns>
        internal static Hashtable FiscalStatusUpdate(SqlConnection vrpConnection, Hashtable vrpDocument)
        {
            using (SqlCommand vlCommand = new SqlCommand("sp_mob_FiscalStatusUpdate"))
            {
                vlCommand.Connection = vrpConnection;
                vlCommand.CommandType = CommandType.StoredProcedure;

                // A missing io_registerstatus key reads as null, and Convert.ToInt32(null) gives
                // 0. A value that cannot be converted throws before the procedure runs.
                SqlParameter vlFiscalStatus = new SqlParameter("@fiscalStatus", SqlDbType.Bit)
                {
                    Value = Convert.ToInt32(vrpDocument["io_registerstatus"])
                };

                // A missing io_idsys likewise becomes 0, so the procedure is then called with
                // document id 0.
                SqlParameter vlDocId = new SqlParameter("@documentId", SqlDbType.Int)
                {
                    Value = Convert.ToInt32(vrpDocument["io_idsys"])
                };

                vlCommand.Parameters.Add(vlFiscalStatus);
                vlCommand.Parameters.Add(vlDocId);
                vlCommand.ExecuteNonQuery();

                // The input hashtable is returned unchanged; nothing from the procedure call is
                // written back into it.
                return vrpDocument;
            }
        }
    }
}
