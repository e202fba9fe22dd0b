/*
 * Backs the add/edit view for reports through the I_AddOrEditReport interface, reading and writing
 * its text fields directly. Validation runs first: ValidateForm checks required fields.
 * ValidateFilters then parses the filter text and the value text, which stores them in the two
 * array fields. It also runs the report SQL with dummy placeholder values to compare the returned
 * column names with the declared value keys. Saving uses SaveReportToDatabase to get the report
 * id, then SaveReportFilterToDataBase and SaveReportValuesToDatabase, which read those parsed
 * arrays. Loading reverses the process, rebuilding the ";;"-separated text lines from stored rows
 * and writing them back to the view.
 */
using System;
using System.Linq;
using System.Data.SqlClient;
using System.Data;
using telsaVan.Utilities;
using telsaVan.Entity;
using telsaVan.Interface;

namespace telsaVan.Business
{
    /// <summary>
    /// Model widokow odpowiedzialnych za dodawanie i edycję zestawień
    /// </summary>
    public class ClM_EditReport : Cl_Common
    {
        #region Fields

        //{ Widok zestawień
        private readonly I_AddOrEditReport vrcView;
        //}

        //{ Filtry zestawień
        private ClE_ReportFilter[] vrcReportFilters;
        //}

        //{ Wartości zestawień
        private ClE_ReportValue[] vrcReportValues;
        //}

        #endregion

        #region Constructors

        /// <summary>
        /// Konstruktor klasy <see cref="ClM_EditReport"/>
        /// </summary>
        public ClM_EditReport(I_AddOrEditReport vrpView)
        {
            // Only the view is stored; the parsed arrays stay null until validation parses the
            // text fields.
            vrcView = vrpView;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Metoda służy do sprawdzania poprawności formularza
        /// </summary>
        /// <returns>true - Gdy poprawny</returns>
        public bool ValidateForm()
        {
            // Every failed check appends a line to one message, so the user sees all problems in a
            // single dialog. The method returns true only when no line was added.
            bool result = false;
            string ErrorMessage = string.Empty;

            // Comparison is with string.Empty, so a null name is not reported here. The database
            // name lookup runs only for a non-empty name.
            if (vrcView.ReportName == string.Empty)
            {
                ErrorMessage += string.Concat("Musisz wpisać nazwę. \n");
            }
            else if (CheckNameIsInDataBase())
            {
                ErrorMessage += string.Concat("Podana nazwa zestawienia istnieje już w bazie danych. \n");
            }

            if (vrcView.Sql == string.Empty)
            {
                ErrorMessage += string.Concat("Musisz wpisać zapytanie SQL. \n");
            }
            // Zero means no report type chosen, and the type-specific chart checks are then
            // skipped.
            if (vrcView.PatternType == 0)
            {
                ErrorMessage += string.Concat("Musisz wybrać rodzaj zestawienia. \n");
            }
            else
            {
                // Formatting and re-parsing turns PatternType into a plain int. Types 3 and 4 are
                // the chart types, the only ones that need an x-axis key and label.
                if (int.Parse(string.Format("{0}",vrcView.PatternType)) == 3 || (int.Parse(string.Format("{0}",vrcView.PatternType)) == 4))
                {//{ Gdy wykres
                    if (vrcView.XKey == string.Empty)
                    {
                        ErrorMessage += string.Concat("Musisz wpisać klucz wartości osi x. \n");
                    }
                    if (vrcView.XLabel == string.Empty)
                    {
                        ErrorMessage += string.Concat("Musisz wpisać etykietę osi x. \n");
                    }
                }//}
            }
            // Filter and value text are only checked for presence here; their line format is
            // checked later by the parsing methods.
            if (vrcView.ReportFilter == string.Empty)
            {
                ErrorMessage += string.Concat("Musisz wpisać filtr zestawień. \n");
            }
            if (vrcView.ReportValue == string.Empty)
            {
                ErrorMessage += string.Concat("Musisz wpisać zawartość zestawień. \n");
            }


            // Returns true only when no check failed; otherwise the collected messages are shown
            // and it returns false.
            if (ErrorMessage != string.Empty)
            {
                W_Dialog vrlDialog = new W_Dialog(E_DialogType.Info, ErrorMessage, "Komunikat");
                vrlDialog.ShowDialog();
            }
            else
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Metoda służy do walidacji filtrów
        /// </summary>
        /// <returns>true - gdy poprawne wpisane są filtry</returns>
        public bool ValidateFilters()
        {
            // Checks that the filter and value definitions fit the SQL by actually executing it.
            // Any parse failure, SQL error or column mismatch shows a dialog and returns false
            // rather than throwing.
            bool result = true;
            // Parsing also stores the result in vrcReportFilters. A null here means the parse
            // dialog has already been shown, so only false is returned.
            ClE_ReportFilter[] vlReportFilters = ParsingRepotFilter();
            if (vlReportFilters != null)
            {
                try
                {
                    // Every {{key}} placeholder must be filled with a harmless literal before the
                    // text can be executed; see PrepareSqlStatement.
                    string vlSql = PrepareSqlStatement(vlReportFilters);
                    //{ Wykonanie zapytania
                    using (SqlConnection vlConnection = new SqlConnection(Cl_Common.GetConnectionString()))
                    {
                        SqlCommand vlCommand = new SqlCommand(vlSql);
                        vlCommand.Connection = vlConnection;
                        vlCommand.CommandType = CommandType.Text;
                        using (vlCommand) 
                        {
                            // Only the reader's column names are inspected; no row is read, so the
                            // data the query returns does not matter.
                            vlConnection.Open();
                            using (SqlDataReader vlReader = vlCommand.ExecuteReader())
                            {
                                //{ Porównanie wartości w sekcji Zawartość zestawień do wymanych przez zapytanie
                                if (!CompareReportValueToSqlStatement(vlReader))
                                {
                                    // CompareReportValueToSqlStatement parses the value text and
                                    // stores vrcReportValues, so a successful validation leaves
                                    // both arrays ready for the save methods.
                                    W_Dialog vlDialog = new W_Dialog(E_DialogType.Info, "Nazwy kolumn zwrócone przez zestawienie nie zgadzają się z danymi w sekcji Zawartość zestawień.", "Komunikat");
                                    vlDialog.ShowDialog();
                                    result = false;
                                }//}
                                else if (int.Parse(string.Format("{0}", vrcView.PatternType)) == 3 || (int.Parse(string.Format("{0}", vrcView.PatternType)) == 4))
                                {//{ Gdy wykres
                                    // The x-axis key is compared only when all value keys matched
                                    // and the report is a chart type.
                                    if (!CompareXKeyToSqlStatement(vlReader))
                                    {
                                        W_Dialog vlDialog = new W_Dialog(E_DialogType.Info, "Nazwy kolumn zwrócone przez zestawienie nie zgadzają się z podanym kluczem wartości osi x.",
                                                                         "Komunikat");
                                        vlDialog.ShowDialog();
                                        result = false;
                                    }
                                }//}
                            }

                        }
                    }
                    //}
                }
                catch (SqlException ex)
                {
                    // Errors raised by the server, such as bad syntax or unknown columns, land
                    // here with the server's message appended.
                    W_Dialog vlDialog = new W_Dialog(E_DialogType.Alert, "Zapytanie Sql wpisano w błędnym formacie \n" + ex.Message, "Błąd zapytania");
                    vlDialog.ShowDialog();
                    result = false;
                }
                catch (Exception ex)
                {
                    // Catches all other failures. This includes the NullReferenceException raised
                    // when ParsingReportValue returns null, in which case its own dialog appears
                    // first and then this one.
                    W_Dialog vlDialog = new W_Dialog(E_DialogType.Error, "Wystąpił błąd \n" + ex.Message, "Błąd");
                    vlDialog.ShowDialog();
                    result = false;
                }
            }
            else
            {
                // Filter text failed to parse; its dialog was already shown inside
                // ParsingRepotFilter.
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Metoda służy do zapisywania zestawień do bazy danych
        /// </summary>
        /// <param name="vrpReportId">Id zestawień</param>
        public int SaveReportToDatabase(int vrpReportId, int vrpIsEdit)
        {
            // Saves or updates the report header and returns the id that the procedure leaves in
            // @rp_id. Callers pass that id to the filter and value save methods.
            int vlResult = 0;
            using (SqlConnection vlConnection = new SqlConnection(Cl_Common.GetConnectionString()))
            {
                try
                {
                    vlConnection.Open();
                    SqlCommand vlCommand = new SqlCommand();
                    vlCommand.CommandType = CommandType.StoredProcedure;
                    vlCommand.Connection = vlConnection;
                    vlCommand.CommandText = "sp_mob_ReportSave";
                    using (vlCommand)
                    {
                        // vrpIsEdit is passed through unchanged; the procedure decides between
                        // insert and update from it.
                        SqlParameter vlParameter1 = new SqlParameter("@isEdit", SqlDbType.SmallInt)
                        {
                            Direction = ParameterDirection.Input,
                            Value = vrpIsEdit
                        };
                        // InputOutput lets the procedure send back an id, which is read after
                        // execution.
                        SqlParameter vlParameter2 = new SqlParameter("@rp_id", SqlDbType.Int)
                        {
                            Direction = ParameterDirection.InputOutput,
                            Value = vrpReportId
                        };
                        SqlParameter vlParameter3 = new SqlParameter("@rp_name", SqlDbType.VarChar)
                        {
                            Direction = ParameterDirection.Input,
                            Value = vrcView.ReportName
                        };
                        SqlParameter vlParameter4 = new SqlParameter("@rp_sql", SqlDbType.VarChar)
                        {
                            Direction = ParameterDirection.Input,
                            Value = vrcView.Sql
                        };
                        // The x-axis key and label are sent for every report type, not only
                        // charts.
                        SqlParameter vlParameter5 = new SqlParameter("@rp_x", SqlDbType.VarChar)
                        {
                            Direction = ParameterDirection.Input,
                            Value = vrcView.XKey
                        };
                        SqlParameter vlParameter6 = new SqlParameter("@rp_xname", SqlDbType.VarChar)
                        {
                            Direction = ParameterDirection.Input,
                            Value = vrcView.XLabel
                        };
                        // PatternType is sent as a VarChar parameter even though it is numeric on
                        // the view.
                        SqlParameter vlParameter7 = new SqlParameter("@rp_type", SqlDbType.VarChar)
                        {
                            Direction = ParameterDirection.Input,
                            Value = vrcView.PatternType
                        };
                        vlCommand.Parameters.Add(vlParameter1);
                        vlCommand.Parameters.Add(vlParameter2);
                        vlCommand.Parameters.Add(vlParameter3);
                        vlCommand.Parameters.Add(vlParameter4);
                        vlCommand.Parameters.Add(vlParameter5);
                        vlCommand.Parameters.Add(vlParameter6);
                        vlCommand.Parameters.Add(vlParameter7);
                        vlCommand.ExecuteNonQuery();
                        // If the procedure leaves @rp_id as DBNull, Convert.ToInt32 throws an
                        // InvalidCastException instead of returning 0.
                        vlResult = Convert.ToInt32(vlParameter2.Value);
                    }
                }
                catch
                {
                    throw;
                }
            }
            return vlResult;
        }

        /// <summary>
        /// Metoda służy do zapisywania filtrów zestawień do bazy danych
        /// </summary>
        /// <param name="vrpReportId">Id zestawień</param>
        public void SaveReportFilterToDataBase(int vrpReportId)
        {
            // Requires vrcReportFilters from an earlier ParsingRepotFilter call; if parsing never
            // ran, reading Length throws. Each filter row is saved with its own connection and
            // call, so a failure part-way leaves earlier rows already sent.
            for (int i = 0; i < vrcReportFilters.Length; i++)
            {
                using (SqlConnection vlConnection = new SqlConnection(Cl_Common.GetConnectionString()))
                {
                    try
                    {
                        vlConnection.Open();
                        SqlCommand vlCommand = new SqlCommand();
                        vlCommand.CommandType = CommandType.StoredProcedure;
                        vlCommand.Connection = vlConnection;
                        vlCommand.CommandText = "sp_mob_ReportFilterSave";
                        using (vlCommand)
                        {
                            // The integer report id is passed as a VarChar parameter.
                            SqlParameter vlParameter1 = new SqlParameter("@rp_id", SqlDbType.VarChar)
                            {
                                Direction = ParameterDirection.Input,
                                Value = vrpReportId
                            };
                            SqlParameter vlParameter2 = new SqlParameter("@rf_type", SqlDbType.VarChar)
                            {
                                Direction = ParameterDirection.Input,
                                Value = vrcReportFilters[i].Type
                            };
                            SqlParameter vlParameter3 = new SqlParameter("@rf_name", SqlDbType.VarChar)
                            {
                                Direction = ParameterDirection.Input,
                                Value = vrcReportFilters[i].Name
                            };
                            // Required and FilterType hold the Int16 values parsed from the third
                            // and fourth fields of a filter line.
                            SqlParameter vlParameter4 = new SqlParameter("@rf_required", SqlDbType.VarChar)
                            {
                                Direction = ParameterDirection.Input,
                                Value = vrcReportFilters[i].Required
                            };
                            SqlParameter vlParameter5 = new SqlParameter("@rf_filtertype", SqlDbType.VarChar)
                            {
                                Direction = ParameterDirection.Input,
                                Value = vrcReportFilters[i].FilterType
                            };
                            SqlParameter vlParameter6 = new SqlParameter("@rf_key", SqlDbType.VarChar)
                            {
                                Direction = ParameterDirection.Input,
                                Value = vrcReportFilters[i].Key
                            };
                            vlCommand.Parameters.Add(vlParameter1);
                            vlCommand.Parameters.Add(vlParameter2);
                            vlCommand.Parameters.Add(vlParameter3);
                            vlCommand.Parameters.Add(vlParameter4);
                            vlCommand.Parameters.Add(vlParameter5);
                            vlCommand.Parameters.Add(vlParameter6);
                            vlCommand.ExecuteNonQuery();
                        }
                    }
                    catch
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Metoda służy do zapisywania wartości zestawień do bazy danych
        /// </summary>
        /// <param name="vrpReportId">Id zestawień</param>
        public void SaveReportValuesToDatabase(int vrpReportId)
        {
            // Same pattern as the filter save: requires vrcReportValues from ParsingReportValue
            // and makes one call on a fresh connection per value row.
            for (int i = 0; i < vrcReportValues.Length; i++)
            {
                using (SqlConnection vlConnection = new SqlConnection(Cl_Common.GetConnectionString()))
                {
                    try
                    {
                        vlConnection.Open();
                        SqlCommand vlCommand = new SqlCommand();
                        vlCommand.CommandType = CommandType.StoredProcedure;
                        vlCommand.Connection = vlConnection;
                        vlCommand.CommandText = "sp_mob_ReportValueSave";
                        using (vlCommand)
                        {
                            SqlParameter vlParameter1 = new SqlParameter("@rp_id", SqlDbType.VarChar)
                            {
                                Direction = ParameterDirection.Input,
                                Value = vrpReportId
                            };
                            SqlParameter vlParameter2 = new SqlParameter("@rv_key", SqlDbType.VarChar)
                            {
                                Direction = ParameterDirection.Input,
                                Value = vrcReportValues[i].Key
                            };
                            SqlParameter vlParameter3 = new SqlParameter("@rv_name", SqlDbType.VarChar)
                            {
                                Direction = ParameterDirection.Input,
                                Value = vrcReportValues[i].Name
                            };
                            SqlParameter vlParameter4 = new SqlParameter("@rv_color", SqlDbType.VarChar)
                            {
                                Direction = ParameterDirection.Input,
                                Value = vrcReportValues[i].Color
                            };
                            SqlParameter vlParameter5 = new SqlParameter("@rv_order", SqlDbType.VarChar)
                            {
                                Direction = ParameterDirection.Input,
                                Value = vrcReportValues[i].Order
                            };
                            // Width is sent as Int, and IsNumber, parsed as Int16, goes to a Bit
                            // parameter.
                            SqlParameter vlParameter6 = new SqlParameter("@rv_width", SqlDbType.Int)
                            {
                                Direction = ParameterDirection.Input,
                                Value = vrcReportValues[i].Width
                            };
                            SqlParameter vlParameter7 = new SqlParameter("@rv_isnumber", SqlDbType.Bit)
                            {
                                Direction = ParameterDirection.Input,
                                Value = vrcReportValues[i].IsNumber
                            };
                            vlCommand.Parameters.Add(vlParameter1);
                            vlCommand.Parameters.Add(vlParameter2);
                            vlCommand.Parameters.Add(vlParameter3);
                            vlCommand.Parameters.Add(vlParameter4);
                            vlCommand.Parameters.Add(vlParameter5);
                            vlCommand.Parameters.Add(vlParameter6);
                            vlCommand.Parameters.Add(vlParameter7);
                            vlCommand.ExecuteNonQuery();
                        }
                    }
                    catch
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Metoda służy do przygotowania polecenia sql
        /// </summary>
        /// <param name="vrpReportFilters">Tablica filtrów</param>
        /// <returns>Zapytanie w formie stringa</returns>
        public string PrepareSqlStatement(ClE_ReportFilter[] vrpReportFilters)
        {
            // Replaces each filter's {{key}} placeholder in the view's SQL with a dummy literal so
            // the query can run during validation. For example, "where g in {{grp}} and n like
            // {{txt}}" with a GRK filter keyed grp and a TXT filter keyed txt becomes "where g in
            // (0) and n like ''". Replace is ordinal and replaces every occurrence.
            string vlSql = vrcView.Sql;

            for (int i = 0; i < vrpReportFilters.Length; i++)
            {
                // Filters with an empty type are skipped. Types not listed in the switch also
                // leave their placeholder in the SQL, which then usually fails at execution.
                if (vrpReportFilters[i].Type != string.Empty)
                {
                    switch (vrpReportFilters[i].Type)
                    {
                        // List-like and numeric filter types all get "(0)", which works after IN
                        // and in arithmetic comparisons.
                        case "KH":
                            vlSql = vlSql.Replace("{{" + vrpReportFilters[i].Key + "}}", "(" + 0.ToString() + ")");
                            break;

                        case "DAT":
                            // The date uses DateTime.Now in the ISO 8601 form inside quotes, which
                            // SQL Server reads whatever the machine and server language settings.
                            vlSql = vlSql.Replace("{{" + vrpReportFilters[i].Key + "}}", "'" + DateTime.Now.ToString("s") + "'");
                            break;

                        case "GRK":
                            vlSql = vlSql.Replace("{{" + vrpReportFilters[i].Key + "}}", "(" + 0.ToString() + ")");
                            break;

                        case "GRT":
                            vlSql = vlSql.Replace("{{" + vrpReportFilters[i].Key + "}}", "(" + 0.ToString() + ")");
                            break;

                        case "TW":
                            vlSql = vlSql.Replace("{{" + vrpReportFilters[i].Key + "}}", "(" + 0.ToString() + ")");
                            break;

                        case "TXT":
                            // Text filters become an empty quoted string.
                            vlSql = vlSql.Replace("{{" + vrpReportFilters[i].Key + "}}", "'" + string.Empty + "'");
                            break;

                        case "MAG":
                            vlSql = vlSql.Replace("{{" + vrpReportFilters[i].Key + "}}", "(" + 0.ToString() + ")");
                            break;

                        case "DEC":
                            vlSql = vlSql.Replace("{{" + vrpReportFilters[i].Key + "}}", "(" + 0.ToString() + ")");
                            break;
                    }
                }
            }

            // The {{deviceID}} placeholder is replaced whether or not a filter declares it, always
            // with the quoted text '0'.
            vlSql = vlSql.Replace("{{deviceID}}", "'" + 0.ToString() + "'");

            return vlSql;
        }

        /// <summary>
        /// Metoda służy porównaniu danych wymaganych do porównanie jak kolumny osi x z danymi zwróconymi przez zapytanie sql
        /// </summary>
        /// <param name="vrpReader">SqlDataReader</param>
        /// <returns>true - gdy dane z zapytania pokrywają by dane podane w polu klucz osi x</returns>
        public bool CompareXKeyToSqlStatement(SqlDataReader vrpReader)
        {
            // Returns true if any column name equals the x-axis key exactly; the comparison is
            // ordinal and case-sensitive.
            bool vlResult = false;

            for (int i = 0; i < vrpReader.FieldCount; i++)
            {
                if (vrcView.XKey == vrpReader.GetName(i))
                {
                    vlResult = true;
                }
            }
            return vlResult;
        }

        /// <summary>
        /// Metoda służy porównaniu wartości zestawień z wartościami zwróconymi przez zapytanie
        /// </summary>
        /// <param name="vrpReader">SqlDataReader</param>
        /// <returns>true - gdy dane z zapytania pokrywają by dane podane w polu Zawartość zestawień</returns>
        public bool CompareReportValueToSqlStatement(SqlDataReader vrpReader)
        {
            // Each declared value key must match at least one column name, compared ordinally and
            // case-sensitively. The first key with no matching column makes the method return
            // false.
            bool vlResult = true;

            // Parsing here also fills vrcReportValues, which the value save method later relies
            // on. A null result makes the foreach throw.
            ClE_ReportValue[] vlReportValues = ParsingReportValue();
            foreach (ClE_ReportValue item in vlReportValues)
            {
                for (int i = 0; i < vrpReader.FieldCount; i++)
                {
                    //{ Gdy nazwa kolumny zapytania zgadza się z kluczem wartości
                    if (vrpReader.GetName(i) == item.Key)
                    {
                        vlResult = true;
                        break;
                    }//}
                    else
                    {
                        vlResult = false;
                    }
                }

                // A key with no matching column ends the check at once; the remaining keys are not
                // examined.
                if (!vlResult)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Metoda służy do sprawdzania czy podana nazwa zestawienia istnieje już w bazie danych
        /// </summary>
        /// <returns>TRUE - Gdy Istnieje</returns>
        public bool CheckNameIsInDataBase()
        {
            // Asks the lookup procedure for an id by name and treats any non-null id written back
            // as "name already taken".
            using (SqlConnection vlConnection = new SqlConnection(Cl_Common.GetConnectionString()))
            {
                try
                {
                    vlConnection.Open();
                    SqlCommand vlCommand = new SqlCommand();
                    vlCommand.CommandType = CommandType.StoredProcedure;
                    vlCommand.Connection = vlConnection;
                    vlCommand.CommandText = "sp_mob_ReportIdGet";
                    using (vlCommand)
                    {
                        SqlParameter vlParameter1 = new SqlParameter("@rp_name", SqlDbType.VarChar)
                        {
                            Direction = ParameterDirection.Input,
                            Value = vrcView.ReportName
                        };
                        // The view's current ReportID is sent as the input side of this
                        // InputOutput parameter. The answer depends on what the procedure writes
                        // back for that name and id.
                        SqlParameter vlParameter2 = new SqlParameter("@rp_id", SqlDbType.Int)
                        {
                            Direction = ParameterDirection.InputOutput,
                            Value = vrcView.ReportID
                        };
                        vlCommand.Parameters.Add(vlParameter1);
                        vlCommand.Parameters.Add(vlParameter2);
                        vlCommand.ExecuteNonQuery();
                        // Only DBNull counts as "not found"; any other value, including 0, means
                        // the name exists.
                        if (vlParameter2.Value == System.DBNull.Value)
                        {
                            return false;
                        }
                        else
                        {
                            return true;
                        }

                    }
                }
                catch
                {
                    throw;
                }
            }

        }

        /// <summary>
        /// Metoda służy do zwrócenia stringa z filtrami zestawień w postaci tablicy obiektów ClE_ReportFilter
        /// </summary>
        /// <returns></returns>
        public ClE_ReportFilter[] ParsingRepotFilter()
        {
            // Each non-blank line must be Type;;Name;;Required;;FilterType;;Key. For example,
            // "DAT;;Od;;1;;0;;from" gives type DAT, required 1, filter type 0 and key from.
            try
            {
                string[] vlLines;
                string[] vlParams;
                string[] vlLineSeparator = new string[] { Environment.NewLine }; ;
                string[] vlParamsSeparator = new string[] { ";;" };

                // RemoveEmptyEntries drops blank lines, including the empty entry after a trailing
                // newline such as the one the loader adds. The array is recreated each call, so
                // earlier parsed filters are discarded.
                vlLines = vrcView.ReportFilter.Split(vlLineSeparator, StringSplitOptions.RemoveEmptyEntries);
                vrcReportFilters = new ClE_ReportFilter[vlLines.Length];


                for (int i = 0; i < vlLines.Length; i++)
                {
                    // Empty fields also vanish. "DAT;;;;1;;0;;from" yields only four items, so a
                    // later index goes out of range and the catch reports a format error.
                    vlParams = vlLines[i].Split(vlParamsSeparator, StringSplitOptions.RemoveEmptyEntries);
                    vrcReportFilters[i] = new ClE_ReportFilter();
                    vrcReportFilters[i].Type = vlParams[0];
                    vrcReportFilters[i].Name = vlParams[1];
                    // A non-numeric or out-of-range Int16 value throws and ends parsing through
                    // the catch.
                    vrcReportFilters[i].Required = Int16.Parse(vlParams[2]);
                    vrcReportFilters[i].FilterType = Int16.Parse(vlParams[3]);
                    vrcReportFilters[i].Key = vlParams[4];
                }
                return vrcReportFilters;
            }
            catch
            {
                // Any exception ends in a dialog and null. vrcReportFilters then still holds the
                // new array, with only the rows parsed before the failure filled in.
                W_Dialog vlDialog = new W_Dialog(E_DialogType.Alert, "W polu Filtry zestawień wpisano filtr w błędnym formacie.", "Błąd");
                vlDialog.ShowDialog();
                return null;
            }
        }

        /// <summary>
        /// Metoda służy do zwrócenia stringa z wartościami zestawień w postaci tablicy obiektów ClE_ReportValue
        /// </summary>
        /// <returns></returns>
        public ClE_ReportValue[] ParsingReportValue()
        {
            // Each non-blank line must be Key;;Name;;Color;;Order;;Width;;IsNumber. For example,
            // "total;;Suma;;red;;1;;120;;1" gives order 1, width 120 and a numeric flag of 1.
            // Blank lines and empty fields are dropped exactly as in filter parsing.
            try
            {
                string[] vlLines;
                string[] vlParams;
                string[] vlLineSeparator = new string[] { Environment.NewLine }; ;
                string[] vlParamsSeparator = new string[] { ";;" };

                vlLines = vrcView.ReportValue.Split(vlLineSeparator, StringSplitOptions.RemoveEmptyEntries);
                vrcReportValues = new ClE_ReportValue[vlLines.Length];


                for (int i = 0; i < vlLines.Length; i++)
                {
                    vlParams = vlLines[i].Split(vlParamsSeparator, StringSplitOptions.RemoveEmptyEntries);
                    vrcReportValues[i] = new ClE_ReportValue();
                    vrcReportValues[i].Key = vlParams[0];
                    vrcReportValues[i].Name = vlParams[1];
                    vrcReportValues[i].Color = vlParams[2];
                    vrcReportValues[i].Order = Int32.Parse(vlParams[3]);
                    vrcReportValues[i].Width = Int32.Parse(vlParams[4]);
                    // IsNumber is stored as an Int16 and later sent to a Bit parameter, so 0 and 1
                    // are the values that map directly.
                    vrcReportValues[i].IsNumber = Int16.Parse(vlParams[5]);
                }
                return vrcReportValues;
            }
            catch
            {
                // Failure shows a dialog and returns null; callers that iterate the result without
                // a null check throw.
                W_Dialog vlDialog = new W_Dialog(E_DialogType.Alert, "W polu Zawartość zestawień wpisano filtr w błędnym formacie.", "Błąd");
                vlDialog.ShowDialog();
                return null;
            }
        }

        /// <summary>
        /// Metoda służy do usuwania zestawienia z bazy danych
        /// </summary>
        /// <param name="vrpReportId">Id zestawień</param>
        public static void RemoveReport(int vrpReportId)
        {
            // Static because it needs only the id, not the view; it can be called without creating
            // the model.
            using (SqlConnection vlConnection = new SqlConnection(Cl_Common.GetConnectionString()))
            {
                try
                {
                    vlConnection.Open();
                    SqlCommand vlCommand = new SqlCommand("sp_mob_ReportDelete");
                    vlCommand.Connection = vlConnection;
                    vlCommand.CommandType = CommandType.StoredProcedure;
                    using (vlCommand)
                    {
                        SqlParameter vlParameter1 = new SqlParameter("@rp_id", SqlDbType.Int)
                        {
                            Direction = ParameterDirection.Input,
                            Value = vrpReportId
                        };
                        vlCommand.Parameters.Add(vlParameter1);
                        vlCommand.ExecuteNonQuery();
                    }

                }
                catch (Exception vlException)
                {
                    throw vlException;
                }
                finally
                {
                    // Closing in finally releases the connection when the delete throws as well as
                    // when it succeeds.
                    vlConnection.Close();
                    vlConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Metoda służy do pobierania zestawień z bazy danych do widoku edytowania zestawienia
        /// </summary>
        /// <param name="vrpReportId">Id zestawień</param>
        public void GetReportFromDataBase(int vrpReportId)
        {
            // Copies the stored header into the view. Non-null columns overwrite view fields;
            // DBNull columns leave whatever the view already held.
            using (SqlConnection vlConnection = new SqlConnection(Cl_Common.GetConnectionString()))
            {
                try
                {
                    vlConnection.Open();
                    SqlCommand vlCommand = new SqlCommand("sp_mob_ReportGet");
                    vlCommand.CommandType = CommandType.StoredProcedure;
                    vlCommand.Connection = vlConnection;
                    using (vlCommand)
                    {
                        SqlParameter vlParameter1 = new SqlParameter("@rp_id", SqlDbType.Int)
                        {
                            Direction = ParameterDirection.Input,
                            Value = vrpReportId
                        };
                        vlCommand.Parameters.Add(vlParameter1);
                        using (SqlDataReader vlReader = vlCommand.ExecuteReader())
                        {
                            while (vlReader.Read())
                            {
                                if (vlReader["rp_name"] != System.DBNull.Value)
                                {
                                    vrcView.ReportName = vlReader["rp_name"].ToString();
                                }
                                if (vlReader["rp_sql"] != System.DBNull.Value)
                                {
                                    vrcView.Sql = vlReader["rp_sql"].ToString();
                                }
                                if (vlReader["rp_type"] != System.DBNull.Value)
                                {
                                    // rp_type must convert to an int, since the view's PatternType
                                    // then drives the chart check below.
                                    vrcView.PatternType = Convert.ToInt32(vlReader["rp_type"]);
                                }
                                // The chart check uses the view's PatternType after the assignment
                                // above. If rp_type was null, the previous value decides whether
                                // x-axis data are loaded.
                                if ((int.Parse(vrcView.PatternType.ToString()) == 3) || (int.Parse(vrcView.PatternType.ToString()) == 4))
                                {//{ Gdy wykres
                                    if (vlReader["rp_x"] != System.DBNull.Value)
                                    {
                                        vrcView.XKey = vlReader["rp_x"].ToString();
                                    }
                                    if (vlReader["rp_xname"] != System.DBNull.Value)
                                    {
                                        vrcView.XLabel = vlReader["rp_xname"].ToString();
                                    }
                                }//}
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

        /// <summary>
        /// Metoda służy do pobierania filtrów z bazy danych
        /// </summary>
        /// <param name="vrpReportId">Id zestawień</param>
        public void GetReportFilterFromDatabase(int vrpReportId)
        {
            // Rebuilds the filter text in the same line format ParsingRepotFilter reads, so a
            // loaded report passes through the same validation and save path as a new one.
            using (SqlConnection vlConnection = new SqlConnection(Cl_Common.GetConnectionString()))
            {
                try
                {
                    vlConnection.Open();
                    SqlCommand vlCommand = new SqlCommand("sp_mob_ReportFilterGet");
                    vlCommand.CommandType = CommandType.StoredProcedure;
                    vlCommand.Connection = vlConnection;
                    using (vlCommand)
                    {
                        SqlParameter vlParameter1 = new SqlParameter("@rp_id", SqlDbType.Int)
                        {
                            Direction = ParameterDirection.Input,
                            Value = vrpReportId
                        };
                        vlCommand.Parameters.Add(vlParameter1);
                        using (SqlDataReader vlReader = vlCommand.ExecuteReader())
                        {
                            // These holders are declared outside the loop. A DBNull column in one
                            // row therefore repeats the value from the previous row instead of
                            // leaving the field empty.
                            string vlResult = string.Empty;
                            string vrlType = string.Empty;
                            string vrlName = string.Empty;
                            string vrlRequired = string.Empty;
                            string vlFilterType = string.Empty;
                            string vlKey = string.Empty;
                            while (vlReader.Read())
                            {

                                if (vlReader["rf_type"] != System.DBNull.Value)
                                {
                                    vrlType = vlReader["rf_type"].ToString();
                                }
                                if (vlReader["rf_name"] != System.DBNull.Value)
                                {
                                    vrlName = vlReader["rf_name"].ToString();
                                }
                                if (vlReader["rf_required"] != System.DBNull.Value)
                                {
                                    vrlRequired = vlReader["rf_required"].ToString();
                                }
                                if (vlReader["rf_filtertype"] != System.DBNull.Value)
                                {
                                    vlFilterType = vlReader["rf_filtertype"].ToString();
                                }
                                if (vlReader["rf_key"] != System.DBNull.Value)
                                {
                                    vlKey = vlReader["rf_key"].ToString();
                                }

                                // For a row DAT, Od, 1, 0, from the appended line is
                                // "DAT;;Od;;1;;0;;from" followed by a newline. The trailing
                                // newline is dropped later by RemoveEmptyEntries.
                                vlResult = vlResult + vrlType + ";;" + vrlName + ";;" + vrlRequired + ";;" + vlFilterType + ";;" + vlKey + Environment.NewLine;
                            }
                            // With no rows, the view's filter text becomes empty, and ValidateForm
                            // then asks for filters.
                            vrcView.ReportFilter = vlResult;
                        }

                    }
                }
                catch
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Metoda służy do pobierania wartości zestawień z bazy danych
        /// </summary>
        /// <param name="vrpReportId">Id zestawień</param>
        public void GetReportValueFromDatabase(int vrpReportId)
        {
            // Rebuilds the value text in the six-field line format that ParsingReportValue reads.
            // Holders declared outside the loop carry values over across DBNull columns just as in
            // the filter loader.
            using (SqlConnection vlConnection = new SqlConnection(Cl_Common.GetConnectionString()))
            {
                try
                {
                    vlConnection.Open();
                    SqlCommand vlCommand = new SqlCommand("sp_mob_ReportValueGet");
                    vlCommand.CommandType = CommandType.StoredProcedure;
                    vlCommand.Connection = vlConnection;
                    using (vlCommand)
                    {
                        SqlParameter vlParameter1 = new SqlParameter("@rp_id", SqlDbType.Int)
                        {
                            Direction = ParameterDirection.Input,
                            Value = vrpReportId
                        };
                        vlCommand.Parameters.Add(vlParameter1);
                        using (SqlDataReader vlReader = vlCommand.ExecuteReader())
                        {
                            string vlResult = string.Empty;
                            string vrlKey = string.Empty;
                            string vrlName = string.Empty;
                            string vrlColor = string.Empty;
                            string vlOrder = string.Empty;
                            string vlWidth = string.Empty;
                            string vlIsNumber = string.Empty;
                            while (vlReader.Read())
                            {

                                if (vlReader["rv_key"] != System.DBNull.Value)
                                {
                                    vrlKey = vlReader["rv_key"].ToString();
                                }
                                if (vlReader["rv_name"] != System.DBNull.Value)
                                {
                                    vrlName = vlReader["rv_name"].ToString();
                                }
                                if (vlReader["rv_color"] != System.DBNull.Value)
                                {
                                    vrlColor = vlReader["rv_color"].ToString();
                                }
                                if (vlReader["rv_order"] != System.DBNull.Value)
                                {
                                    vlOrder = vlReader["rv_order"].ToString();
                                }
                                if (vlReader["rv_width"] != System.DBNull.Value)
                                {
                                    vlWidth = vlReader["rv_width"].ToString();
                                }
                                if (vlReader["rv_isnumber"] != System.DBNull.Value)
                                {
                                    // Converting the bit column through Int16 gives "1" or "0"
                                    // rather than "True" or "False", which Int16.Parse in
                                    // ParsingReportValue can read back.
                                    vlIsNumber = Convert.ToInt16(vlReader["rv_isnumber"]).ToString();
                                }
                                vlResult = vlResult + vrlKey + ";;" + vrlName + ";;" + vrlColor + ";;" + vlOrder + ";;" + vlWidth + ";;" + vlIsNumber + Environment.NewLine;
                            }
                            // The whole text is assigned once after the loop, so the view shows
                            // either all loaded lines or, with no rows, an empty field.
                            vrcView.ReportValue = vlResult;
                        }

                    }
                }
                catch
                {
                    throw;
                }
            }
        }
        #endregion
    }
}
