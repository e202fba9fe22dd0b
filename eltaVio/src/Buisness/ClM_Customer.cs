/*
 * Moves customer records between SQL Server and a mobile device. Stored procedures are read into
 * ClE_Customer objects, which are flattened into Hashtables with cu_ keys and encoded as JSON.
 * CustomerSave runs the opposite path, writing Hashtables sent by a device through
 * sp_mob_CustomerSave and the object history. The listing methods and CustomerSave read an SQL
 * template from tb_prm_Parametr and run it per customer through GetRecieversPayer to find the
 * receivers payer. Addresses travel as one string, street##house/flat, which the readers build and
 * CustomerSave splits again. Every method is static, the database methods need an open connection
 * from the caller, and only CustomerSave opens a transaction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using JSON;
using eltaVio.Entity;

namespace eltaVio.Buisness
{
/// <summary>
/// Holds only static methods, so no state is kept between calls apart from the connection each
/// caller passes in.
/// </summary>
internal class ClM_Customer:MobileBase.Buisness.ClM_Object
{
/// <summary>
/// Returns the customers sp_mob_CustomerList yields for one device, each with its receivers payer
/// looked up by an extra query. No rows give an empty list, and errors from the procedure propagate
/// to the caller.
/// </summary>
internal static List<ClE_Customer> ListCustomer(SqlConnection vrpConnection, int vrpNumberOfRecords, string vrpDeviceId)
{
	// The payer template is fetched once per call, not per row. Its %2 placeholder is replaced by
	// 1 here, so GetRecieversPayer only has %1 left to fill with each customer's id.
	SqlCommand dbReceieversPayerSQLCommand = new SqlCommand("SELECT pa_wartosc FROM tb_prm_Parametr WHERE pa_prid = 28 AND pa_nazwa = 'pa_RecieversPayerSQL'");
	dbReceieversPayerSQLCommand.Connection = vrpConnection;
	dbReceieversPayerSQLCommand.CommandType = CommandType.Text;
	String vrlRecieversPayerSQL;

	using (dbReceieversPayerSQLCommand)
	{
		try
		{
			// ExecuteScalar gives null when no parameter row matches. Convert.ToString turns that,
			// or a DBNull, into an empty string, and GetRecieversPayer returns 0 for an empty
			// template, so a missing parameter turns the lookup off instead of failing.
			vrlRecieversPayerSQL = Convert.ToString(dbReceieversPayerSQLCommand.ExecuteScalar());
			vrlRecieversPayerSQL = vrlRecieversPayerSQL.Replace("%2", "1");
		}
		catch
		{
			// An exception while reading the template is swallowed and gives the same empty
			// template, so the listing still runs with every payer at 0.
			vrlRecieversPayerSQL = String.Empty;
		}
	}

	// The procedure decides which customers the device receives; the result set must contain every
	// column named below.
	SqlCommand dbCommand = new SqlCommand("sp_mob_CustomerList");
	dbCommand.CommandType = CommandType.StoredProcedure;
	dbCommand.Connection = vrpConnection;

	using (dbCommand)
	{
		// jezeli vrpNumberOfRecords = 0 to pobierane sa wszystkie rekordy
		// jezeli wieksze od zera to sa ucinane
		SqlParameter dbNumberOfRecordsParam = new SqlParameter("@numberofrecords", SqlDbType.Int);
		dbNumberOfRecordsParam.Direction = ParameterDirection.Input;
		dbNumberOfRecordsParam.Value = vrpNumberOfRecords;

		SqlParameter dbDeviceIdParam = new SqlParameter("@device_id", SqlDbType.VarChar);
		dbDeviceIdParam.Direction = ParameterDirection.Input;
		dbDeviceIdParam.Value = vrpDeviceId;

		dbCommand.Parameters.Add(dbNumberOfRecordsParam);
		dbCommand.Parameters.Add(dbDeviceIdParam);

		try
		{
			List<ClE_Customer> vrlCustomerList = new List<ClE_Customer>();
			ClE_Customer vrlCustomerElement = null;

			// The reader stays open while GetRecieversPayer runs its own command on the same
			// connection for each row.
			using (SqlDataReader dbDataReader = dbCommand.ExecuteReader())
			{
				while (dbDataReader.Read())
				{
					// A new object per row. Each column is copied only when it is not DBNull, so a
					// NULL leaves the property at whatever ClE_Customer starts it with. Columns
					// are looked up by name, so a result set that lacks any of them makes the
					// indexer throw IndexOutOfRangeException.
					vrlCustomerElement = new ClE_Customer();

					if (dbDataReader["kh_Id"] != System.DBNull.Value)
					{
						vrlCustomerElement.Id = Convert.ToInt32(dbDataReader["kh_Id"]);
					}

					if (dbDataReader["kh_Rodzaj"] != System.DBNull.Value)
					{
						vrlCustomerElement.Type = Convert.ToInt32(dbDataReader["kh_Rodzaj"]);
					}

					if (dbDataReader["kh_OdbDet"] != System.DBNull.Value)
					{
						// Flag-like columns go through Convert.ToInt16; if such a column arrives
						// as a bool, true becomes 1 and false 0.
						vrlCustomerElement.Detalist = Convert.ToInt16(dbDataReader["kh_OdbDet"]);
					}

					if (dbDataReader["kh_Symbol"] != System.DBNull.Value)
					{
						vrlCustomerElement.Symbol = Convert.ToString(dbDataReader["kh_Symbol"]);
					}

					if (dbDataReader["kh_IdGrupa"] != System.DBNull.Value)
					{
						vrlCustomerElement.GroupId = Convert.ToInt32(dbDataReader["kh_IdGrupa"]);
					}

					if (dbDataReader["kh_Imie"] != System.DBNull.Value)
					{
						vrlCustomerElement.Name = Convert.ToString(dbDataReader["kh_Imie"]);
					}

					if (dbDataReader["kh_Nazwisko"] != System.DBNull.Value)
					{
						vrlCustomerElement.Surename = Convert.ToString(dbDataReader["kh_Nazwisko"]);
					}

					if (dbDataReader["adr_Nazwa"] != System.DBNull.Value)
					{
						vrlCustomerElement.CompName = Convert.ToString(dbDataReader["adr_Nazwa"]);
					}

					if (dbDataReader["adr_NazwaPelna"] != System.DBNull.Value)
					{
						vrlCustomerElement.CompNameFull = Convert.ToString(dbDataReader["adr_NazwaPelna"]);
					}

					if (dbDataReader["adr_NIP"] != System.DBNull.Value)
					{
						vrlCustomerElement.TIN = Convert.ToString(dbDataReader["adr_NIP"]);
					}

					if (dbDataReader["adr_Ulica"] != System.DBNull.Value)
					{
						// Address is built as street + "##" + house number, plus "/" and the flat
						// number when one exists. For example, street "Long", house "12" and flat
						// "4" give "Long##12/4". CustomerSave splits on the same "##" and "/"
						// markers when data comes back.
						vrlCustomerElement.Address = Convert.ToString(dbDataReader["adr_Ulica"]) + "##";
					}

					if (dbDataReader["adr_NrDomu"] != System.DBNull.Value)
					{
						// Appends to whatever Address already holds, so with a NULL street the
						// house number is added without the "##" separator.
						vrlCustomerElement.Address += Convert.ToString(dbDataReader["adr_NrDomu"]);
					}

					if (dbDataReader["adr_NrLokalu"] != System.DBNull.Value)
					{
						// An empty flat number adds no "/", giving "Long##12" rather than
						// "Long##12/".
						if (!string.IsNullOrEmpty(Convert.ToString(dbDataReader["adr_NrLokalu"])))
							vrlCustomerElement.Address = vrlCustomerElement.Address + "/" + Convert.ToString(dbDataReader["adr_NrLokalu"]);
					}

					if (dbDataReader["adr_Kod"] != System.DBNull.Value)
					{
						vrlCustomerElement.PostalCode = Convert.ToString(dbDataReader["adr_Kod"]);
					}

					if (dbDataReader["adr_Miejscowosc"] != System.DBNull.Value)
					{
						vrlCustomerElement.City = Convert.ToString(dbDataReader["adr_Miejscowosc"]);
					}

					if (dbDataReader["kh_EMail"] != System.DBNull.Value)
					{
						vrlCustomerElement.EMail = Convert.ToString(dbDataReader["kh_EMail"]);
					}

					if (dbDataReader["adr_Telefon"] != System.DBNull.Value)
					{
						vrlCustomerElement.Phone = Convert.ToString(dbDataReader["adr_Telefon"]);
					}

					if (dbDataReader["kh_Pracownik"] != System.DBNull.Value)
					{
						vrlCustomerElement.Worker = Convert.ToString(dbDataReader["kh_Pracownik"]);
					}

					if (dbDataReader["kh_IdOpiekun"] != System.DBNull.Value)
					{
						vrlCustomerElement.CaretakerId = Convert.ToInt32(dbDataReader["kh_IdOpiekun"]);
					}

					if (dbDataReader["kh_Cena"] != System.DBNull.Value)
					{
						// Price goes out as cu_tl_id, which CustomerSave reads back into @kh_cena;
						// the discount id pairs cu_td_id with @kh_rabat in the same way.
						vrlCustomerElement.Price = Convert.ToInt32(dbDataReader["kh_Cena"]);
					}

					if (dbDataReader["kh_IdRabat"] != System.DBNull.Value)
					{
						vrlCustomerElement.DiscountId = Convert.ToInt32(dbDataReader["kh_IdRabat"]);
					}

					if (dbDataReader["kh_MaxWartKred"] != System.DBNull.Value)
					{
						vrlCustomerElement.CreditMaxValue = Convert.ToDecimal(dbDataReader["kh_MaxWartKred"]);
					}

					if (dbDataReader["kh_MaxWartDokKred"] != System.DBNull.Value)
					{
						vrlCustomerElement.DocumentCreditMaxVal = Convert.ToDecimal(dbDataReader["kh_MaxWartDokKred"]);
					}

					if (dbDataReader["kh_MaxDokKred"] != System.DBNull.Value)
					{
						vrlCustomerElement.CreditDocumentsMax = Convert.ToInt32(dbDataReader["kh_MaxDokKred"]);
					}

					if (dbDataReader["kh_MaxDniSp"] != System.DBNull.Value)
					{
						vrlCustomerElement.LatenessMax = Convert.ToInt32(dbDataReader["kh_MaxDniSp"]);
					}

					if (dbDataReader["kh_ProcKarta"] != System.DBNull.Value)
					{
						vrlCustomerElement.CardPerent = Convert.ToDecimal(dbDataReader["kh_ProcKarta"]);
					}

					if (dbDataReader["kh_ProcKredyt"] != System.DBNull.Value)
					{
						vrlCustomerElement.CreditPerent = Convert.ToDecimal(dbDataReader["kh_ProcKredyt"]);
					}

					if (dbDataReader["kh_ProcGotowka"] != System.DBNull.Value)
					{
						// CashPercent is sent as cu_dec3 and LeftPercent as cu_dec4; CustomerSave
						// writes those two keys to @paymentCash and @paymentCredit.
						vrlCustomerElement.CashPercent = Convert.ToDecimal(dbDataReader["kh_ProcGotowka"]);
					}

					if (dbDataReader["kh_ProcPozostalo"] != System.DBNull.Value)
					{
						vrlCustomerElement.LeftPercent = Convert.ToDecimal(dbDataReader["kh_ProcPozostalo"]);
					}

					if (dbDataReader["kh_ProcPrzelew"] != System.DBNull.Value)
					{
						vrlCustomerElement.MoneyTransferPercent = Convert.ToDecimal(dbDataReader["kh_ProcPrzelew"]);
					}

					if (dbDataReader["kh_PlatOdroczone"] != System.DBNull.Value)
					{
						vrlCustomerElement.CanPayByCredit = Convert.ToInt16(dbDataReader["kh_PlatOdroczone"]);
					}

					if (dbDataReader["fp_Termin"] != System.DBNull.Value)
					{
						// fp_Termin becomes TerminPlatn, sent as cu_defaultpaymentdelay and
						// written back by CustomerSave into @paymentDelay.
						vrlCustomerElement.TerminPlatn = Convert.ToInt32(dbDataReader["fp_Termin"]);
					}

					if (dbDataReader["kh_Komunikat"] != System.DBNull.Value)
					{
						vrlCustomerElement.Message = Convert.ToString(dbDataReader["kh_Komunikat"]);
					}

					if (dbDataReader["kh_Uwagi"] != System.DBNull.Value)
					{
						vrlCustomerElement.Comment = Convert.ToString(dbDataReader["kh_Uwagi"]);
					}

					if (dbDataReader["kh_Jednorazowy"] != System.DBNull.Value)
					{
						vrlCustomerElement.Single = Convert.ToInt16(dbDataReader["kh_Jednorazowy"]);
					}

					if (dbDataReader["kh_IdBranza"] != System.DBNull.Value)
					{
						vrlCustomerElement.SectorId = Convert.ToInt32(dbDataReader["kh_IdBranza"]);
					}

					if (dbDataReader["kh_PESEL"] != System.DBNull.Value)
					{
						vrlCustomerElement.PESEL = Convert.ToString(dbDataReader["kh_PESEL"]);
					}

					if (dbDataReader["kh_Osoba"] != System.DBNull.Value)
					{
						vrlCustomerElement.IsPerson = Convert.ToInt16(dbDataReader["kh_Osoba"]);
					}

					if (dbDataReader["kh_Pole1"] != System.DBNull.Value)
					{
						vrlCustomerElement.Field1 = Convert.ToString(dbDataReader["kh_Pole1"]);
					}
					if (dbDataReader["kh_Pole2"] != System.DBNull.Value)
					{
						vrlCustomerElement.Field2 = Convert.ToString(dbDataReader["kh_Pole2"]);
					}
					if (dbDataReader["kh_Pole3"] != System.DBNull.Value)
					{
						vrlCustomerElement.Field3 = Convert.ToString(dbDataReader["kh_Pole3"]);
					}
					if (dbDataReader["kh_Pole4"] != System.DBNull.Value)
					{
						vrlCustomerElement.Field4 = Convert.ToString(dbDataReader["kh_Pole4"]);
					}
					if (dbDataReader["kh_Pole5"] != System.DBNull.Value)
					{
						vrlCustomerElement.Field5 = Convert.ToString(dbDataReader["kh_Pole5"]);
					}
					if (dbDataReader["kh_Pole6"] != System.DBNull.Value)
					{
						vrlCustomerElement.Field6 = Convert.ToString(dbDataReader["kh_Pole6"]);
					}
					if (dbDataReader["kh_Pole7"] != System.DBNull.Value)
					{
						vrlCustomerElement.Field7 = Convert.ToString(dbDataReader["kh_Pole7"]);
					}
					if (dbDataReader["kh_Pole8"] != System.DBNull.Value)
					{
						vrlCustomerElement.Field8 = Convert.ToString(dbDataReader["kh_Pole8"]);
					}

					// Only a positive id runs the payer query, so a 0 or NULL kh_Id is never put
					// into the template.
					if (vrlCustomerElement.Id > 0)
					{
						// One extra command per row. A listing of N customers therefore runs up to
						// N+2 commands: the template read, the procedure and the payer lookups.
						vrlCustomerElement.RecieversPayer = GetRecieversPayer(vrpConnection, vrlCustomerElement.Id, vrlRecieversPayerSQL);
					}
					else
					{
						vrlCustomerElement.RecieversPayer = 0;
					}
					vrlCustomerList.Add(vrlCustomerElement);
				}
				// The explicit Close ends the reader on the normal path; the using block still
				// closes it if an exception leaves the loop.
				dbDataReader.Close();
			}

			return vrlCustomerList;
		}
		catch
		{
			throw;
		}
	}
}

/// <summary>
/// Fetches only the credit limits and the comment of one customer. Only the first row is read, and
/// the result is null when the procedure returns no rows. ConvertToJSONMoreData dereferences its
/// argument, so that null has to be handled before calling it.
/// </summary>
internal static ClE_Customer GetCustomerMoreData(SqlConnection vrpConnection,int vrpCustomerId)
{
	SqlCommand dbCommand = new SqlCommand("sp_mob_CustomerMoreDataGet");
	dbCommand.CommandType = CommandType.StoredProcedure;
	dbCommand.Connection = vrpConnection;

	using (dbCommand)
	{
		SqlParameter dbParam = new SqlParameter("@cu_id", SqlDbType.Int);
		dbParam.Direction = ParameterDirection.Input;
		dbParam.Value = vrpCustomerId;


		dbCommand.Parameters.Add(dbParam);


		try
		{
			// Stays null unless at least one row is read.
			ClE_Customer vrlCustomerElement = null;

			using (SqlDataReader dbDataReader = dbCommand.ExecuteReader())
			{
				while (dbDataReader.Read())
				{
					vrlCustomerElement = new ClE_Customer();

					if (dbDataReader["kh_MaxWartKred"] != System.DBNull.Value)
					{
						vrlCustomerElement.CreditMaxValue = Convert.ToDecimal(dbDataReader["kh_MaxWartKred"]);
					}

					if (dbDataReader["kh_MaxWartDokKred"] != System.DBNull.Value)
					{
						vrlCustomerElement.DocumentCreditMaxVal = Convert.ToDecimal(dbDataReader["kh_MaxWartDokKred"]);
					}

					if (dbDataReader["kh_MaxDokKred"] != System.DBNull.Value)
					{
						vrlCustomerElement.CreditDocumentsMax = Convert.ToInt32(dbDataReader["kh_MaxDokKred"]);
					}

					if (dbDataReader["kh_MaxDniSp"] != System.DBNull.Value)
					{
						vrlCustomerElement.LatenessMax = Convert.ToInt32(dbDataReader["kh_MaxDniSp"]);
					}

					if (dbDataReader["kh_Uwagi"] != System.DBNull.Value)
					{
						vrlCustomerElement.Comment = Convert.ToString(dbDataReader["kh_Uwagi"]);
					}

					// Leaves after the first row; any further rows are ignored.
					break;
				}
				dbDataReader.Close();
			}

			return vrlCustomerElement;
		}
		catch
		{
			throw;
		}
	}
}

/// <summary>
/// Uses the same column mapping and payer lookup as ListCustomer, but calls
/// sp_mob_CustomerChangesList, which also takes a packet number and a 64-bit timestamp. Which rows
/// those select is decided inside the procedure.
/// </summary>
internal static List<ClE_Customer> ListCustomerChanges(SqlConnection vrpConnection, int vrpNumberOfRecords, int vrpPacketNumber, long vrpTimestamp, string vrpDeviceId)
{
	// Same template read and %2 replacement as in ListCustomer and CustomerSave; the three copies
	// have to stay in step if the placeholder rules change.
	SqlCommand dbReceieversPayerSQLCommand = new SqlCommand("SELECT pa_wartosc FROM tb_prm_Parametr WHERE pa_prid = 28 AND pa_nazwa = 'pa_RecieversPayerSQL'");
	dbReceieversPayerSQLCommand.Connection = vrpConnection;
	dbReceieversPayerSQLCommand.CommandType = CommandType.Text;
	String vrlRecieversPayerSQL;

	using (dbReceieversPayerSQLCommand)
	{
		try
		{
			vrlRecieversPayerSQL = Convert.ToString(dbReceieversPayerSQLCommand.ExecuteScalar());
			vrlRecieversPayerSQL = vrlRecieversPayerSQL.Replace("%2", "1");
		}
		catch
		{
			vrlRecieversPayerSQL = String.Empty;
		}
	}

	SqlCommand dbCommand = new SqlCommand("sp_mob_CustomerChangesList");
	dbCommand.CommandType = CommandType.StoredProcedure;
	dbCommand.Connection = vrpConnection;

	using (dbCommand)
	{
		SqlParameter dbNumberOfRecordsParam = new SqlParameter("@numberofrecords", SqlDbType.Int);
		dbNumberOfRecordsParam.Direction = ParameterDirection.Input;
		dbNumberOfRecordsParam.Value = vrpNumberOfRecords;

		SqlParameter dbDeviceIdParam = new SqlParameter("@device_id", SqlDbType.VarChar);
		dbDeviceIdParam.Direction = ParameterDirection.Input;
		dbDeviceIdParam.Value = vrpDeviceId;

		SqlParameter dbPacketNumberIdParam = new SqlParameter("@packetnumber", SqlDbType.Int);
		dbPacketNumberIdParam.Direction = ParameterDirection.Input;
		dbPacketNumberIdParam.Value = vrpPacketNumber;

		// Sent as BigInt, so the whole long range of the timestamp reaches the procedure
		// unchanged.
		SqlParameter dbTimestampParam = new SqlParameter("@timestamp", SqlDbType.BigInt);
		dbTimestampParam.Direction = ParameterDirection.Input;
		dbTimestampParam.Value = vrpTimestamp;

		dbCommand.Parameters.Add(dbNumberOfRecordsParam);
		dbCommand.Parameters.Add(dbDeviceIdParam);
		dbCommand.Parameters.Add(dbPacketNumberIdParam);
		dbCommand.Parameters.Add(dbTimestampParam);

		try
		{
			List<ClE_Customer> vrlCustomerList = new List<ClE_Customer>();
			ClE_Customer vrlCustomerElement = null;

			using (SqlDataReader dbDataReader = dbCommand.ExecuteReader())
			{
				while (dbDataReader.Read())
				{
					// Columns are read in a slightly different order from ListCustomer
					// (adr_NazwaPelna comes later), but the same columns fill the same properties,
					// so both lists convert to identical JSON.
					vrlCustomerElement = new ClE_Customer();

					if (dbDataReader["kh_Id"] != System.DBNull.Value)
					{
						vrlCustomerElement.Id = Convert.ToInt32(dbDataReader["kh_Id"]);
					}

					if (dbDataReader["kh_Rodzaj"] != System.DBNull.Value)
					{
						vrlCustomerElement.Type = Convert.ToInt32(dbDataReader["kh_Rodzaj"]);
					}

					if (dbDataReader["kh_OdbDet"] != System.DBNull.Value)
					{
						vrlCustomerElement.Detalist = Convert.ToInt16(dbDataReader["kh_OdbDet"]);
					}

					if (dbDataReader["kh_Symbol"] != System.DBNull.Value)
					{
						vrlCustomerElement.Symbol = Convert.ToString(dbDataReader["kh_Symbol"]);
					}

					if (dbDataReader["kh_IdGrupa"] != System.DBNull.Value)
					{
						vrlCustomerElement.GroupId = Convert.ToInt32(dbDataReader["kh_IdGrupa"]);
					}

					if (dbDataReader["kh_Imie"] != System.DBNull.Value)
					{
						vrlCustomerElement.Name = Convert.ToString(dbDataReader["kh_Imie"]);
					}

					if (dbDataReader["kh_Nazwisko"] != System.DBNull.Value)
					{
						vrlCustomerElement.Surename = Convert.ToString(dbDataReader["kh_Nazwisko"]);
					}

					if (dbDataReader["adr_Nazwa"] != System.DBNull.Value)
					{
						vrlCustomerElement.CompName = Convert.ToString(dbDataReader["adr_Nazwa"]);
					}

					if (dbDataReader["adr_NIP"] != System.DBNull.Value)
					{
						vrlCustomerElement.TIN = Convert.ToString(dbDataReader["adr_NIP"]);
					}

					if (dbDataReader["adr_Ulica"] != System.DBNull.Value)
					{
						vrlCustomerElement.Address = Convert.ToString(dbDataReader["adr_Ulica"]) + "##";
					}

					if (dbDataReader["adr_NrDomu"] != System.DBNull.Value)
					{
						vrlCustomerElement.Address += Convert.ToString(dbDataReader["adr_NrDomu"]);
					}

					if (dbDataReader["adr_NrLokalu"] != System.DBNull.Value)
					{
						if (!string.IsNullOrEmpty(Convert.ToString(dbDataReader["adr_NrLokalu"])))
							vrlCustomerElement.Address = vrlCustomerElement.Address + "/" + Convert.ToString(dbDataReader["adr_NrLokalu"]);
					}

					if (dbDataReader["adr_Kod"] != System.DBNull.Value)
					{
						vrlCustomerElement.PostalCode = Convert.ToString(dbDataReader["adr_Kod"]);
					}

					if (dbDataReader["adr_Miejscowosc"] != System.DBNull.Value)
					{
						vrlCustomerElement.City = Convert.ToString(dbDataReader["adr_Miejscowosc"]);
					}

					if (dbDataReader["kh_EMail"] != System.DBNull.Value)
					{
						vrlCustomerElement.EMail = Convert.ToString(dbDataReader["kh_EMail"]);
					}

					if (dbDataReader["adr_Telefon"] != System.DBNull.Value)
					{
						vrlCustomerElement.Phone = Convert.ToString(dbDataReader["adr_Telefon"]);
					}

					if (dbDataReader["kh_Pracownik"] != System.DBNull.Value)
					{
						vrlCustomerElement.Worker = Convert.ToString(dbDataReader["kh_Pracownik"]);
					}

					if (dbDataReader["kh_IdOpiekun"] != System.DBNull.Value)
					{
						vrlCustomerElement.CaretakerId = Convert.ToInt32(dbDataReader["kh_IdOpiekun"]);
					}

					if (dbDataReader["kh_Cena"] != System.DBNull.Value)
					{
						vrlCustomerElement.Price = Convert.ToInt32(dbDataReader["kh_Cena"]);
					}

					if (dbDataReader["kh_IdRabat"] != System.DBNull.Value)
					{
						vrlCustomerElement.DiscountId = Convert.ToInt32(dbDataReader["kh_IdRabat"]);
					}

					if (dbDataReader["kh_MaxWartKred"] != System.DBNull.Value)
					{
						vrlCustomerElement.CreditMaxValue = Convert.ToDecimal(dbDataReader["kh_MaxWartKred"]);
					}

					if (dbDataReader["kh_MaxWartDokKred"] != System.DBNull.Value)
					{
						vrlCustomerElement.DocumentCreditMaxVal = Convert.ToDecimal(dbDataReader["kh_MaxWartDokKred"]);
					}

					if (dbDataReader["kh_MaxDokKred"] != System.DBNull.Value)
					{
						vrlCustomerElement.CreditDocumentsMax = Convert.ToInt32(dbDataReader["kh_MaxDokKred"]);
					}

					if (dbDataReader["kh_MaxDniSp"] != System.DBNull.Value)
					{
						vrlCustomerElement.LatenessMax = Convert.ToInt32(dbDataReader["kh_MaxDniSp"]);
					}

					if (dbDataReader["kh_ProcKarta"] != System.DBNull.Value)
					{
						vrlCustomerElement.CardPerent = Convert.ToDecimal(dbDataReader["kh_ProcKarta"]);
					}

					if (dbDataReader["kh_ProcKredyt"] != System.DBNull.Value)
					{
						vrlCustomerElement.CreditPerent = Convert.ToDecimal(dbDataReader["kh_ProcKredyt"]);
					}

					if (dbDataReader["kh_ProcGotowka"] != System.DBNull.Value)
					{
						vrlCustomerElement.CashPercent = Convert.ToDecimal(dbDataReader["kh_ProcGotowka"]);
					}

					if (dbDataReader["kh_ProcPozostalo"] != System.DBNull.Value)
					{
						vrlCustomerElement.LeftPercent = Convert.ToDecimal(dbDataReader["kh_ProcPozostalo"]);
					}

					if (dbDataReader["kh_ProcPrzelew"] != System.DBNull.Value)
					{
						vrlCustomerElement.MoneyTransferPercent = Convert.ToDecimal(dbDataReader["kh_ProcPrzelew"]);
					}

					if (dbDataReader["kh_PlatOdroczone"] != System.DBNull.Value)
					{
						vrlCustomerElement.CanPayByCredit = Convert.ToInt16(dbDataReader["kh_PlatOdroczone"]);
					}

					if (dbDataReader["fp_Termin"] != System.DBNull.Value)
					{
						vrlCustomerElement.TerminPlatn = Convert.ToInt32(dbDataReader["fp_Termin"]);
					}

					if (dbDataReader["kh_Komunikat"] != System.DBNull.Value)
					{
						vrlCustomerElement.Message = Convert.ToString(dbDataReader["kh_Komunikat"]);
					}

					if (dbDataReader["kh_Uwagi"] != System.DBNull.Value)
					{
						vrlCustomerElement.Comment = Convert.ToString(dbDataReader["kh_Uwagi"]);
					}

					if (dbDataReader["adr_NazwaPelna"] != System.DBNull.Value)
					{
						vrlCustomerElement.CompNameFull = Convert.ToString(dbDataReader["adr_NazwaPelna"]);
					}

					if (dbDataReader["kh_Jednorazowy"] != System.DBNull.Value)
					{
						vrlCustomerElement.Single = Convert.ToInt16(dbDataReader["kh_Jednorazowy"]);
					}

					if (dbDataReader["kh_IdBranza"] != System.DBNull.Value)
					{
						vrlCustomerElement.SectorId = Convert.ToInt32(dbDataReader["kh_IdBranza"]);
					}

					if (dbDataReader["kh_PESEL"] != System.DBNull.Value)
					{
						vrlCustomerElement.PESEL = Convert.ToString(dbDataReader["kh_PESEL"]);
					}

					if (dbDataReader["kh_Osoba"] != System.DBNull.Value)
					{
						vrlCustomerElement.IsPerson = Convert.ToInt16(dbDataReader["kh_Osoba"]);
					}

					if (dbDataReader["kh_Pole1"] != System.DBNull.Value)
					{
						vrlCustomerElement.Field1 = Convert.ToString(dbDataReader["kh_Pole1"]);
					}
					if (dbDataReader["kh_Pole2"] != System.DBNull.Value)
					{
						vrlCustomerElement.Field2 = Convert.ToString(dbDataReader["kh_Pole2"]);
					}
					if (dbDataReader["kh_Pole3"] != System.DBNull.Value)
					{
						vrlCustomerElement.Field3 = Convert.ToString(dbDataReader["kh_Pole3"]);
					}
					if (dbDataReader["kh_Pole4"] != System.DBNull.Value)
					{
						vrlCustomerElement.Field4 = Convert.ToString(dbDataReader["kh_Pole4"]);
					}
					if (dbDataReader["kh_Pole5"] != System.DBNull.Value)
					{
						vrlCustomerElement.Field5 = Convert.ToString(dbDataReader["kh_Pole5"]);
					}
					if (dbDataReader["kh_Pole6"] != System.DBNull.Value)
					{
						vrlCustomerElement.Field6 = Convert.ToString(dbDataReader["kh_Pole6"]);
					}
					if (dbDataReader["kh_Pole7"] != System.DBNull.Value)
					{
						vrlCustomerElement.Field7 = Convert.ToString(dbDataReader["kh_Pole7"]);
					}
					if (dbDataReader["kh_Pole8"] != System.DBNull.Value)
					{
						vrlCustomerElement.Field8 = Convert.ToString(dbDataReader["kh_Pole8"]);
					}

					// Same guard as in ListCustomer: only a positive id triggers the payer query.
					if (vrlCustomerElement.Id > 0)
					{
						vrlCustomerElement.RecieversPayer = GetRecieversPayer(vrpConnection, vrlCustomerElement.Id, vrlRecieversPayerSQL);
					}
					else
					{
						vrlCustomerElement.RecieversPayer = 0;
					}


					vrlCustomerList.Add(vrlCustomerElement);
				}
				dbDataReader.Close();
			}

			return vrlCustomerList;
		}
		catch
		{
			throw;
		}
	}
}

/// <summary>
/// Runs the payer lookup with no transaction, which suits a connection that has none open.
/// CustomerSave calls the private overload with its transaction instead, because a command on a
/// connection with a pending local transaction must be enlisted in it.
/// </summary>
internal static int GetRecieversPayer(SqlConnection vrpConnection, int vrpCustomerId, string vrpSQL)
{
	return GetRecieversPayer(vrpConnection, vrpCustomerId, vrpSQL, null);
}

private static int GetRecieversPayer(SqlConnection vrpConnection, int vrpCustomerId, string vrpSQL, SqlTransaction vrpTransaction)
{
	// An empty or null template means the parameter was missing or unreadable. The result is then
	// 0 without touching the database.
	if (string.IsNullOrEmpty(vrpSQL))
	{
		return 0;
	}

	// Every %1 is replaced by the customer id as text. For a template "SELECT x FROM t WHERE id =
	// %1" and customer 57, the command becomes "SELECT x FROM t WHERE id = 57". The first column
	// of the first row is taken as the payer id.
	SqlCommand dbCommand = new SqlCommand(vrpSQL.Replace("%1", vrpCustomerId.ToString()));
	dbCommand.Connection = vrpConnection;
	dbCommand.CommandType = CommandType.Text;
	dbCommand.Transaction = vrpTransaction;

	using (dbCommand)
	{
		try
		{
			// A null result converts to 0. A DBNull or non-numeric value makes Convert.ToInt32
			// throw and is caught below, so the caller also sees 0 in those cases.
			return Convert.ToInt32(dbCommand.ExecuteScalar());
		}
		catch
		{
			// A query error in the template is swallowed as well, so a broken template looks the
			// same as a customer without a payer.
			return 0;
		}
	}
}

/// <summary>
/// Saves a batch of customer Hashtables from one device inside a single transaction. It returns a
/// JSON array that tells the device which server ids, symbols and payers its records received. Each
/// entry is either matched to an earlier upload through the object history, or written by
/// sp_mob_CustomerSave and then recorded in that history. An exception on any entry rolls the whole
/// batch back and is rethrown, so the batch is stored completely or not at all.
/// </summary>
internal static String CustomerSave(SqlConnection vrpConnection, ArrayList vrpCustomers, string vrpDeviceId)
{

	// The connection must be open and have no transaction already running on it. If an exception
	// leaves the method before Commit, disposing the transaction here rolls it back.
	using (SqlTransaction dbTransaction = vrpConnection.BeginTransaction("dalnoTiaCustomerAdd"))
	{
		// One command and one parameter set are reused for every customer in the batch. Each pass
		// of the loop assigns every parameter except the device id, so no value from an earlier
		// customer carries over.
		SqlCommand dbCommand = new SqlCommand("sp_mob_CustomerSave");
		dbCommand.Connection = vrpConnection;
		dbCommand.CommandType = CommandType.StoredProcedure;
		dbCommand.Transaction = dbTransaction;

		using (dbCommand)
		{
			SqlParameter dbDeviceIDParam = new SqlParameter("@deviceID", SqlDbType.VarChar);
			dbDeviceIDParam.Value = vrpDeviceId;

			// @symbol is InputOutput: the device's symbol goes in and the procedure's value is
			// read back after the call. Size 20 limits the value to 20 characters in both
			// directions.
			SqlParameter dbSymbolParam = new SqlParameter("@symbol", SqlDbType.VarChar);
			dbSymbolParam.Direction = ParameterDirection.InputOutput;
			dbSymbolParam.Size = 20;

			SqlParameter dbTypeParam = new SqlParameter("@type", SqlDbType.Int);
			SqlParameter dbGroupParam = new SqlParameter("@group", SqlDbType.Int);
			SqlParameter dbPhoneParam = new SqlParameter("@phone", SqlDbType.VarChar);
			SqlParameter dbPostalcodeParam = new SqlParameter("@postalcode", SqlDbType.VarChar);
			SqlParameter dbDetalistParam = new SqlParameter("@detalist", SqlDbType.Bit);
			SqlParameter dbAddressParam = new SqlParameter("@address", SqlDbType.VarChar);
			SqlParameter dbCityParam = new SqlParameter("@city", SqlDbType.VarChar);
			SqlParameter dbTINParam = new SqlParameter("@TIN", SqlDbType.VarChar);
			SqlParameter dbEmailParam = new SqlParameter("@email", SqlDbType.VarChar);
			SqlParameter dbCompNameParam = new SqlParameter("@compName", SqlDbType.VarChar);
			SqlParameter dbCaretakerParam = new SqlParameter("@caretaker", SqlDbType.Int);
			SqlParameter dbCompNameFullParam = new SqlParameter("@compNameFull", SqlDbType.VarChar);
			SqlParameter dbCommentParam = new SqlParameter("@comment", SqlDbType.VarChar);
			SqlParameter dbMessageParam = new SqlParameter("@message", SqlDbType.VarChar);
			// Also InputOutput: the device's server id goes in, and a value of 0 or less triggers
			// the history check below. The saved customer's id comes out and is read later through
			// dbCustomerIdParam.Value.
			SqlParameter dbCustomerIdParam = new SqlParameter("@kh_idsys", SqlDbType.Int);
			dbCustomerIdParam.Direction = ParameterDirection.InputOutput;
			SqlParameter dbKHCenaParam = new SqlParameter("@kh_cena", SqlDbType.Int);
			SqlParameter dbKHRabatParam = new SqlParameter("@kh_rabat", SqlDbType.Int);
			SqlParameter dbStreetNumberParam = new SqlParameter("@streetNumber", SqlDbType.VarChar);
			SqlParameter dbHomeNumberParam = new SqlParameter("@homeNumber", SqlDbType.VarChar);
			SqlParameter dbOneTimeCustomerParam = new SqlParameter("@oneTime", SqlDbType.Bit);
			SqlParameter dbSectorIdParam = new SqlParameter("@sectorId", SqlDbType.Int);
			SqlParameter dbPaymentCashParam = new SqlParameter("@paymentCash", SqlDbType.Money);
			SqlParameter dbPaymentCreditParam = new SqlParameter("@paymentCredit", SqlDbType.Money);
			SqlParameter dbPaymentDelayParam = new SqlParameter("@paymentDelay", SqlDbType.Int);
			SqlParameter dbAllowCreditParam = new SqlParameter("@allowCredit", SqlDbType.Bit);
			SqlParameter dbIsPersonParam = new SqlParameter("@isPerson", SqlDbType.Bit);
			SqlParameter dbPESEL = new SqlParameter("@pesel", SqlDbType.VarChar);


			dbCommand.Parameters.Add(dbDeviceIDParam);
			dbCommand.Parameters.Add(dbSymbolParam);
			dbCommand.Parameters.Add(dbTypeParam);
			dbCommand.Parameters.Add(dbGroupParam);
			dbCommand.Parameters.Add(dbPhoneParam);
			dbCommand.Parameters.Add(dbPostalcodeParam);
			dbCommand.Parameters.Add(dbDetalistParam);
			dbCommand.Parameters.Add(dbAddressParam);
			dbCommand.Parameters.Add(dbCityParam);
			dbCommand.Parameters.Add(dbTINParam);
			dbCommand.Parameters.Add(dbEmailParam);
			dbCommand.Parameters.Add(dbCompNameParam);
			dbCommand.Parameters.Add(dbCaretakerParam);
			dbCommand.Parameters.Add(dbCompNameFullParam);
			dbCommand.Parameters.Add(dbCommentParam);
			dbCommand.Parameters.Add(dbMessageParam);
			dbCommand.Parameters.Add(dbCustomerIdParam);
			dbCommand.Parameters.Add(dbKHCenaParam);
			dbCommand.Parameters.Add(dbKHRabatParam);
			dbCommand.Parameters.Add(dbStreetNumberParam);
			dbCommand.Parameters.Add(dbHomeNumberParam);
			dbCommand.Parameters.Add(dbOneTimeCustomerParam);
			dbCommand.Parameters.Add(dbSectorIdParam);
			dbCommand.Parameters.Add(dbPaymentCashParam);
			dbCommand.Parameters.Add(dbPaymentCreditParam);
			dbCommand.Parameters.Add(dbPaymentDelayParam);
			dbCommand.Parameters.Add(dbAllowCreditParam);
			dbCommand.Parameters.Add(dbIsPersonParam);
			dbCommand.Parameters.Add(dbPESEL);

			// Collects one Hashtable per customer for the reply. An entry is added only when the
			// save yields a positive id or the history check finds a match.
			ArrayList vrlCustList = new ArrayList();
			bool isHistory = false;
			try
			{
				// Every element must be a Hashtable; any other type makes the foreach cast throw
				// InvalidCastException.
				foreach (Hashtable vrlCustomer in vrpCustomers)
				{
					Hashtable vrlCu = new Hashtable();

					isHistory = false;

					// A missing key reads as null from the Hashtable. Convert.ToString turns null
					// into an empty string and the numeric Convert methods turn it into 0, so
					// absent fields are sent as empty or zero instead of failing.
					dbSymbolParam.Value = Convert.ToString(vrlCustomer["cu_symbol"]);
					dbTypeParam.Value = Convert.ToInt32(vrlCustomer["cu_type"]);
					dbGroupParam.Value = Convert.ToInt32(vrlCustomer["cu_cc_id"]);
					dbPhoneParam.Value = Convert.ToString(vrlCustomer["cu_phone"]);
					dbPostalcodeParam.Value = Convert.ToString(vrlCustomer["cu_postalcode"]);
					dbDetalistParam.Value = Convert.ToInt16(vrlCustomer["cu_type2"]);
					dbCityParam.Value = Convert.ToString(vrlCustomer["cu_city"]);
					dbTINParam.Value = Convert.ToString(vrlCustomer["cu_codevat"]);
					dbEmailParam.Value = Convert.ToString(vrlCustomer["cu_email"]);
					dbCompNameParam.Value = Convert.ToString(vrlCustomer["cu_name"]);
					// A caretaker id of 0 or below is sent as NULL, not as an id.
					if (Convert.ToInt32(vrlCustomer["cu_pe_idatt"]) > 0)
					{
						dbCaretakerParam.Value = Convert.ToInt32(vrlCustomer["cu_pe_idatt"]);
					}
					else
					{
						dbCaretakerParam.Value = DBNull.Value;
					}

					dbCompNameFullParam.Value = Convert.ToString(vrlCustomer["cu_nameful"]);
					dbCommentParam.Value = Convert.ToString(vrlCustomer["cu_note"]);
					dbMessageParam.Value = Convert.ToString(vrlCustomer["cu_message"]);
					dbCustomerIdParam.Value = Convert.ToInt32(vrlCustomer["cu_idsys"]);
					dbKHCenaParam.Value = Convert.ToInt32(vrlCustomer["cu_tl_id"]);
					dbKHRabatParam.Value = Convert.ToInt32(vrlCustomer["cu_td_id"]);
					dbPaymentCashParam.Value = Convert.ToDecimal(vrlCustomer["cu_dec3"]);
					dbPaymentCreditParam.Value = Convert.ToDecimal(vrlCustomer["cu_dec4"]);
					dbPaymentDelayParam.Value = Convert.ToInt32(vrlCustomer["cu_defaultpaymentdelay"]);
					dbAllowCreditParam.Value = Convert.ToInt16(vrlCustomer["cu_paymentdef"]);
					dbIsPersonParam.Value = Convert.ToInt16(vrlCustomer["cu_isperson"]);
					dbPESEL.Value = Convert.ToString(vrlCustomer["cu_pesel"]);
					// Without cu_single the customer is saved with @oneTime 0.
					if (vrlCustomer.ContainsKey("cu_single"))
					{
						dbOneTimeCustomerParam.Value = Convert.ToInt16(vrlCustomer["cu_single"]);
					}
					else
					{
						dbOneTimeCustomerParam.Value = 0;
					}


					// The sector id follows the caretaker rule: 0 or below becomes NULL.
					if (Convert.ToInt32(vrlCustomer["cu_xse_id"]) > 0)
					{
						dbSectorIdParam.Value = Convert.ToInt32(vrlCustomer["cu_xse_id"]);
					}
					else
					{
						dbSectorIdParam.Value = DBNull.Value;
					}


					// Reverses the readers' address format. For "Long##12/4/B" the first split
					// gives ["Long", "12/4/B"] and the second ["12", "4", "B"]. @address becomes
					// "Long", @streetNumber "12" and @homeNumber "4/B", because the pieces after
					// the first slash are joined again with "/". Text after a second "##" is
					// ignored.
					string[] vrlAddrArr = Convert.ToString(vrlCustomer["cu_address"]).Split(new string[] { "##" }, StringSplitOptions.None);

					if (vrlAddrArr.Length > 1)
					{
						string[] vrlCompleteAddr = vrlAddrArr[1].Split('/');

						dbAddressParam.Value = vrlAddrArr[0];

						// A house number with no slash leaves the flat number empty.
						if (vrlCompleteAddr.Length == 1)
						{
							dbStreetNumberParam.Value = vrlCompleteAddr[0];
							dbHomeNumberParam.Value = "";
						}
						else if (vrlCompleteAddr.Length == 2)
						{
							dbStreetNumberParam.Value = vrlCompleteAddr[0];
							dbHomeNumberParam.Value = vrlCompleteAddr[1];
						}
						else if (vrlCompleteAddr.Length > 2)
						{
							string vrlHomeNumber = string.Empty;

							dbStreetNumberParam.Value = vrlCompleteAddr[0];

							for (int i = 1; i < vrlCompleteAddr.Length; i++)
							{
								vrlHomeNumber = vrlHomeNumber + vrlCompleteAddr[i] + "/";
							}

							// Drops the trailing "/" the loop adds after the last piece.
							vrlHomeNumber = vrlHomeNumber.Substring(0, vrlHomeNumber.Length - 1);
							dbStreetNumberParam.Value = vrlCompleteAddr[0];
							dbHomeNumberParam.Value = vrlHomeNumber;
						}
						else
						{
							dbHomeNumberParam.Value = "";
							dbStreetNumberParam.Value = "";
						}
					}
					else
					{
						// Without "##" the whole string is taken as the street and both numbers
						// are sent empty; a missing address therefore gives three empty strings.
						dbAddressParam.Value = vrlAddrArr[0];
						dbHomeNumberParam.Value = "";
						dbStreetNumberParam.Value = "";
					}

					// The (int) casts rely on these values having just been set from
					// Convert.ToInt32. A 0 price list, discount or group is sent as NULL, like the
					// caretaker and sector ids above.
					if ((int)dbKHCenaParam.Value == 0)
					{
						dbKHCenaParam.Value = DBNull.Value;
					}

					if ((int)dbKHRabatParam.Value == 0)
					{
						dbKHRabatParam.Value = DBNull.Value;
					}

					if ((int)dbGroupParam.Value == 0)
					{
						dbGroupParam.Value = DBNull.Value;
					}

					// Everything up to the reply entry runs under a catch that rolls the
					// transaction back before rethrowing, so one failing customer undoes the
					// earlier ones in the batch too.
					try
					{
						// A number taken from the tax number for companies and from the PESEL for
						// persons. It is sent as @mob_id to both history procedures below.
						long vrlMobileId;

						// cu_isperson 0 selects the tax-number path, and a missing key also reads
						// as 0; any other value takes the PESEL path.
						if (Convert.ToInt16(vrlCustomer["cu_isperson"]) == 0) // firma
						{
							string vrlTIN = Convert.ToString(vrlCustomer["cu_codevat"]);
							// Dashes and spaces are stripped first, so "123-456-78 90" becomes
							// "1234567890".
							vrlTIN = vrlTIN.Replace("-", "");
							vrlTIN = vrlTIN.Replace(" ", "");
							// When the first two characters are letters, every letter in the
							// string is removed, so a prefixed number such as "PL1234567890"
							// becomes 1234567890. A tax number shorter than two characters skips
							// this step.
							if (vrlTIN.Length > 1 && Char.IsLetter(vrlTIN[0]) && Char.IsLetter(vrlTIN[1]))
							{
								// Scans from the end so that removing a character does not shift
								// the positions still to be checked.
								for (int pos = vrlTIN.Length - 1; pos >= 0; pos--)
								{
									if (Char.IsLetter(vrlTIN[pos]))
										vrlTIN = vrlTIN.Remove(pos, 1);
								}
							}
							// A tax number that is empty or still not a number gives mobile id 0,
							// like an empty PESEL below.
							if (!long.TryParse(vrlTIN, out vrlMobileId))
							{
								vrlMobileId = 0;
							}
						}
						else    // osoba fizyczna
						{
							string vrlPESEL = Convert.ToString(vrlCustomer["cu_pesel"]);
							vrlPESEL = vrlPESEL.Replace("-", "");
							vrlPESEL = vrlPESEL.Replace(" ", "");
							// Dashes and spaces are stripped as for the tax number. Any other
							// non-digit makes Convert.ToInt64 throw, which sends the whole batch
							// to the rollback below.
							vrlMobileId = string.IsNullOrEmpty(vrlPESEL) ? 0 : Convert.ToInt64(vrlPESEL);
						}

						// Only records whose server id is 0 or less are checked. The device id,
						// mobile id, object type 1 and timestamp are passed to
						// sp_mob_ObjectHistoryCheck, and what counts as a match is decided there.
						if (Convert.ToInt32(vrlCustomer["cu_idsys"]) <= 0)
						{
							SqlCommand dbGetHistoryCommand = new SqlCommand("sp_mob_ObjectHistoryCheck");
							dbGetHistoryCommand.CommandType = CommandType.StoredProcedure;
							dbGetHistoryCommand.Connection = vrpConnection;
							dbGetHistoryCommand.Transaction = dbTransaction;

							using (dbGetHistoryCommand)
							{
								SqlParameter dbDeviceIdHistoryParam = new SqlParameter("@device_id", SqlDbType.VarChar);
								dbDeviceIdHistoryParam.Value = vrpDeviceId;

								SqlParameter dbMobIdHistoryParam = new SqlParameter("@mob_id", SqlDbType.BigInt);
								dbMobIdHistoryParam.Value = vrlMobileId;

								// @ob_type is TinyInt here but Int in the history insert below;
								// both receive 1.
								SqlParameter dbObTypeHistoryParam = new SqlParameter("@ob_type", SqlDbType.TinyInt);
								dbObTypeHistoryParam.Value = 1; // 1 - typy kontrahenci, 2 - artykuly, 3 - paragony

								SqlParameter dbTimestampHistoryParam = new SqlParameter("@mobtimestamp", SqlDbType.BigInt);
								dbTimestampHistoryParam.Value = Convert.ToInt64(vrlCustomer["cu_timestamp"]);

								dbGetHistoryCommand.Parameters.Add(dbDeviceIdHistoryParam);
								dbGetHistoryCommand.Parameters.Add(dbMobIdHistoryParam);
								dbGetHistoryCommand.Parameters.Add(dbObTypeHistoryParam);
								dbGetHistoryCommand.Parameters.Add(dbTimestampHistoryParam);

								using (SqlDataReader historyDataReader = dbGetHistoryCommand.ExecuteReader())
								{
									// Only the first row is read, and only a non-NULL kh_Id counts
									// as a match. The reply then maps the device's cu_id to that
									// existing server id, and the save below is skipped.
									if (historyDataReader.HasRows)
									{
										historyDataReader.Read();

										if (historyDataReader["kh_Id"] != System.DBNull.Value)
										{
											isHistory = true;
											vrlCu.Add("cu_id", Convert.ToInt32(vrlCustomer["cu_id"]));
											// Reads "kh_id" after checking "kh_Id". The reader's
											// name lookup falls back to case-insensitive matching,
											// so both reach the same column.
											vrlCu.Add("cu_idsys", Convert.ToInt32(historyDataReader["kh_id"]));
										}
									}
								}
							}

						}

						if (!isHistory)
						{
							// The scalar result is discarded. The outcome is read from the
							// InputOutput parameters @symbol and @kh_idsys, which hold the
							// procedure's values once the call returns.
							dbCommand.ExecuteScalar();

							SqlCommand dbSetHistoryCommand = new SqlCommand("sp_mob_ObjectHistoryAdd");
							dbSetHistoryCommand.CommandType = CommandType.StoredProcedure;
							dbSetHistoryCommand.Connection = vrpConnection;
							dbSetHistoryCommand.Transaction = dbTransaction;

							using (dbSetHistoryCommand)
							{
								SqlParameter dbDeviceIdHistoryParam = new SqlParameter("@device_id", SqlDbType.VarChar);
								dbDeviceIdHistoryParam.Direction = ParameterDirection.Input;
								dbDeviceIdHistoryParam.Value = vrpDeviceId;

								SqlParameter dbSysIdHistoryParam = new SqlParameter("@sys_id", SqlDbType.Int);
								dbSysIdHistoryParam.Direction = ParameterDirection.Input;
								// Uses the id the procedure just returned, so this insert must run
								// after the save.
								dbSysIdHistoryParam.Value = Convert.ToInt32(dbCustomerIdParam.Value);

								SqlParameter dbMobIdHistoryParam = new SqlParameter("@mob_id", SqlDbType.BigInt);
								dbMobIdHistoryParam.Direction = ParameterDirection.Input;
								dbMobIdHistoryParam.Value = vrlMobileId;

								SqlParameter dbObTypeHistoryParam = new SqlParameter("@ob_type", SqlDbType.Int);
								dbObTypeHistoryParam.Value = 1; // 1 - typy kontrahenci, 2 - artykuly, 3 - paragony

								SqlParameter dbTimestampHistoryParam = new SqlParameter("@mobtimestamp", SqlDbType.BigInt);
								dbTimestampHistoryParam.Value = Convert.ToInt64(vrlCustomer["cu_timestamp"]);

								dbSetHistoryCommand.Parameters.Add(dbDeviceIdHistoryParam);
								dbSetHistoryCommand.Parameters.Add(dbSysIdHistoryParam);
								dbSetHistoryCommand.Parameters.Add(dbMobIdHistoryParam);
								dbSetHistoryCommand.Parameters.Add(dbObTypeHistoryParam);
								dbSetHistoryCommand.Parameters.Add(dbTimestampHistoryParam);

								// Stores the server id with the same device id, mobile id, type
								// and timestamp that the history check above is given.
								dbSetHistoryCommand.ExecuteNonQuery();
							}
						}

						// The template is read again for every customer, inside the transaction so
						// the command is enlisted. It gets the same %2 replacement and the same
						// empty-template fallback as in the listing methods.
						SqlCommand dbReceieversPayerSQLCommand = new SqlCommand("SELECT pa_wartosc FROM tb_prm_Parametr WHERE pa_prid = 28 AND pa_nazwa = 'pa_RecieversPayerSQL'");
						dbReceieversPayerSQLCommand.Connection = vrpConnection;
						dbReceieversPayerSQLCommand.CommandType = CommandType.Text;
						dbReceieversPayerSQLCommand.Transaction = dbTransaction;

						String vrlRecieversPayerSQL;

						using (dbReceieversPayerSQLCommand)
						{
							try
							{
								vrlRecieversPayerSQL = Convert.ToString(dbReceieversPayerSQLCommand.ExecuteScalar());
								vrlRecieversPayerSQL = vrlRecieversPayerSQL.Replace("%2", "1");
							}
							catch
							{
								vrlRecieversPayerSQL = String.Empty;
							}
						}

						int vrlRecieversPayerId;

						// Uses the id parameter as it stands at this point; a value of 0 or less
						// gives payer 0 without a query.
						if (Convert.ToInt32(dbCustomerIdParam.Value) > 0)
						{
							vrlRecieversPayerId = GetRecieversPayer(vrpConnection, Convert.ToInt32(dbCustomerIdParam.Value), vrlRecieversPayerSQL, dbTransaction);
						}
						else
						{
							vrlRecieversPayerId = 0;
						}

						// A saved customer with a positive id reports its device id, server id,
						// payer and final symbol. A history match adds only the payer to the two
						// ids set earlier. A save that leaves the id at 0 or below produces no
						// reply entry.
						if ((Convert.ToInt32(dbCustomerIdParam.Value) > 0) && (!isHistory))
						{
							vrlCu.Add("cu_id", vrlCustomer["cu_id"]);
							vrlCu.Add("cu_idsys", Convert.ToInt32(dbCustomerIdParam.Value));
							vrlCu.Add("cu_cu_idrec", vrlRecieversPayerId);
							vrlCu.Add("cu_symbol", Convert.ToString(dbSymbolParam.Value));

							vrlCustList.Add(vrlCu);
						}
						else if (isHistory)
						{
							vrlCu.Add("cu_cu_idrec", vrlRecieversPayerId);
							vrlCustList.Add(vrlCu);
						}
					}
					catch
					{
						// Undoes every customer written so far in this batch, then rethrows the
						// original exception to the caller.
						dbTransaction.Rollback();
						throw;
					}
				}

				// Reached only when every customer went through, so the whole batch is committed
				// at once; an empty batch commits nothing.
				dbTransaction.Commit();

				// The reply is the list of per-customer Hashtables encoded with
				// JSON.JSON.JsonEncode.
				return JSON.JSON.JsonEncode(vrlCustList);
			}
			catch
			{
				throw;
			}
		}
	}
}

/// <summary>
/// Flattens each customer into a Hashtable with cu_ keys and encodes the whole list as one JSON
/// string. The keys match ConvertToHashtable, except that the id key and syncType depend on the
/// check below.
/// </summary>
internal static String ConvertToJSON(List<ClE_Customer> vrpObjectList)
{
	try
	{
		ArrayList vrlObjectArrayList = new ArrayList();

		foreach (var vrlObjectElement in vrpObjectList)
		{
			Hashtable vrlObjectHashtable = new Hashtable();

			// jezeli wszystkie elementy pustego obiektu to jest wstawiany
			// jezeli nie to obiekt edytowany

			bool check;

			// check is true only when all eight fields hold exactly 0 or the string "0". A null
			// string is not equal to "0", so a customer with NULL names counts as an ordinary
			// record.
			if ((vrlObjectElement.Type == 0) && (vrlObjectElement.Detalist == 0) && vrlObjectElement.Symbol == "0" &&
				vrlObjectElement.GroupId == 0 && vrlObjectElement.Name == "0" && vrlObjectElement.Surename == "0" &&
				vrlObjectElement.CompName == "0" && vrlObjectElement.TIN == "0")
				check = true;
			else
				check = false;


			vrlObjectHashtable.Add("cu_type", vrlObjectElement.Type);
			vrlObjectHashtable.Add("cu_type2", vrlObjectElement.Detalist);
			vrlObjectHashtable.Add("cu_symbol", vrlObjectElement.Symbol);
			vrlObjectHashtable.Add("cu_cc_id", vrlObjectElement.GroupId);
			vrlObjectHashtable.Add("cu_firstname", vrlObjectElement.Name);
			vrlObjectHashtable.Add("cu_lastname", vrlObjectElement.Surename);
			vrlObjectHashtable.Add("cu_name", vrlObjectElement.CompName);
			vrlObjectHashtable.Add("cu_codevat", vrlObjectElement.TIN);
			// Carries the street##house/flat string the readers build, which CustomerSave later
			// splits.
			vrlObjectHashtable.Add("cu_address", vrlObjectElement.Address);
			vrlObjectHashtable.Add("cu_city", vrlObjectElement.City);
			vrlObjectHashtable.Add("cu_postalcode", vrlObjectElement.PostalCode);
			vrlObjectHashtable.Add("cu_email", vrlObjectElement.EMail);
			vrlObjectHashtable.Add("cu_phone", vrlObjectElement.Phone);
			vrlObjectHashtable.Add("cu_personcon", vrlObjectElement.Worker);
			vrlObjectHashtable.Add("cu_pe_idatt", vrlObjectElement.CaretakerId);
			vrlObjectHashtable.Add("cu_tl_id", vrlObjectElement.Price);
			vrlObjectHashtable.Add("cu_td_id", vrlObjectElement.DiscountId);
			vrlObjectHashtable.Add("cu_paymentmaxval", vrlObjectElement.CreditMaxValue);
			vrlObjectHashtable.Add("cu_paymentmaxdoc", vrlObjectElement.DocumentCreditMaxVal);
			vrlObjectHashtable.Add("cu_paymentmaxdel", vrlObjectElement.LatenessMax);
			vrlObjectHashtable.Add("cu_dec1", vrlObjectElement.CardPerent);
			vrlObjectHashtable.Add("cu_dec2", vrlObjectElement.CreditPerent);
			vrlObjectHashtable.Add("cu_dec3", vrlObjectElement.CashPercent);
			vrlObjectHashtable.Add("cu_dec4", vrlObjectElement.LeftPercent);
			vrlObjectHashtable.Add("cu_dec5", vrlObjectElement.MoneyTransferPercent);
			vrlObjectHashtable.Add("cu_paymentdef", vrlObjectElement.CanPayByCredit);
			vrlObjectHashtable.Add("cu_paymentmaxdoccount", vrlObjectElement.CreditDocumentsMax);
			vrlObjectHashtable.Add("cu_defaultpaymentdelay", vrlObjectElement.TerminPlatn);
			vrlObjectHashtable.Add("cu_nameful", vrlObjectElement.CompNameFull);
			vrlObjectHashtable.Add("cu_note", vrlObjectElement.Comment);
			vrlObjectHashtable.Add("cu_message", vrlObjectElement.Message);
			// The payer goes out here as cu_cu_idpay, while CustomerSave replies with it under
			// cu_cu_idrec.
			vrlObjectHashtable.Add("cu_cu_idpay", vrlObjectElement.RecieversPayer);
			vrlObjectHashtable.Add("cu_single", vrlObjectElement.Single);
			vrlObjectHashtable.Add("cu_xse_id", vrlObjectElement.SectorId);
			vrlObjectHashtable.Add("cu_isperson", vrlObjectElement.IsPerson);
			vrlObjectHashtable.Add("cu_pesel", vrlObjectElement.PESEL);
			vrlObjectHashtable.Add("cu_field1", vrlObjectElement.Field1);
			vrlObjectHashtable.Add("cu_field2", vrlObjectElement.Field2);
			vrlObjectHashtable.Add("cu_field3", vrlObjectElement.Field3);
			vrlObjectHashtable.Add("cu_field4", vrlObjectElement.Field4);
			vrlObjectHashtable.Add("cu_field5", vrlObjectElement.Field5);
			vrlObjectHashtable.Add("cu_field6", vrlObjectElement.Field6);
			vrlObjectHashtable.Add("cu_field7", vrlObjectElement.Field7);
			vrlObjectHashtable.Add("cu_field8", vrlObjectElement.Field8);

			// A record that passes the check is sent with the key "id" and syncType 0; any other
			// record gets "cu_id" and syncType 1. The receiver must therefore look for the id
			// under the key that matches syncType.
			if (check)
			{
				vrlObjectHashtable.Add("id", vrlObjectElement.Id);
				vrlObjectHashtable.Add("syncType", 0);
			}
			else
			{
				vrlObjectHashtable.Add("cu_id", vrlObjectElement.Id);
				vrlObjectHashtable.Add("syncType", 1);
			}

			vrlObjectArrayList.Add(vrlObjectHashtable);
		}

		return JSON.JSON.JsonEncode(vrlObjectArrayList);
	}
	catch
	{
		throw;
	}
}

/// <summary>
/// Same mapping as ConvertToJSON for one customer, returned without encoding. No check is made, so
/// it always uses cu_id and syncType 1.
/// </summary>
internal static Hashtable ConvertToHashtable(ClE_Customer vrpObject)
{
	try
	{
		Hashtable vrlObjectHashtable = new Hashtable{{"cu_type", vrpObject.Type},
		{"cu_type2", vrpObject.Detalist},
		{"cu_symbol", vrpObject.Symbol},
		{"cu_cc_id", vrpObject.GroupId},
		{"cu_firstname", vrpObject.Name},
		{"cu_lastname", vrpObject.Surename},
		{"cu_name", vrpObject.CompName},
		{"cu_codevat", vrpObject.TIN},
		{"cu_address", vrpObject.Address},
		{"cu_city", vrpObject.City},
		{"cu_postalcode", vrpObject.PostalCode},
		{"cu_email", vrpObject.EMail},
		{"cu_phone", vrpObject.Phone},
		{"cu_personcon", vrpObject.Worker},
		{"cu_pe_idatt", vrpObject.CaretakerId},
		{"cu_tl_id", vrpObject.Price},
		{"cu_td_id", vrpObject.DiscountId},
		{"cu_paymentmaxval", vrpObject.CreditMaxValue},
		{"cu_paymentmaxdoc", vrpObject.DocumentCreditMaxVal},
		{"cu_paymentmaxdel", vrpObject.LatenessMax},
		{"cu_dec1", vrpObject.CardPerent},
		{"cu_dec2", vrpObject.CreditPerent},
		{"cu_dec3", vrpObject.CashPercent},
		{"cu_dec4", vrpObject.LeftPercent},
		{"cu_dec5", vrpObject.MoneyTransferPercent},
		{"cu_paymentdef", vrpObject.CanPayByCredit},
		{"cu_paymentmaxdoccount", vrpObject.CreditDocumentsMax},
		{"cu_defaultpaymentdelay", vrpObject.TerminPlatn},
		{"cu_nameful", vrpObject.CompNameFull},
		{"cu_note", vrpObject.Comment},
		{"cu_message", vrpObject.Message},
		{"cu_cu_idpay", vrpObject.RecieversPayer},
		{"cu_single", vrpObject.Single},
		{"cu_xse_id", vrpObject.SectorId},
		{"cu_id", vrpObject.Id},
		{"cu_isperson", vrpObject.IsPerson},
		{"cu_pesel", vrpObject.PESEL},
		{"cu_field1", vrpObject.Field1},
		{"cu_field2", vrpObject.Field2},
		{"cu_field3", vrpObject.Field3},
		{"cu_field4", vrpObject.Field4},
		{"cu_field5", vrpObject.Field5},
		{"cu_field6", vrpObject.Field6},
		{"cu_field7", vrpObject.Field7},
		{"cu_field8", vrpObject.Field8},
		{"syncType", 1}
	};

		return vrlObjectHashtable;
	}
	catch
	{
		throw;
	}
}

/// <summary>
/// Encodes only the five fields GetCustomerMoreData fills, under the same keys ConvertToJSON uses
/// for them; a null argument throws NullReferenceException.
/// </summary>
internal static String ConvertToJSONMoreData(ClE_Customer vrpObject)
{
	try
	{
		Hashtable vrlObjectHashtable = new Hashtable();

		vrlObjectHashtable.Add("cu_paymentmaxval", vrpObject.CreditMaxValue);
		vrlObjectHashtable.Add("cu_paymentmaxdoc", vrpObject.DocumentCreditMaxVal);
		vrlObjectHashtable.Add("cu_paymentmaxdoccount", vrpObject.CreditDocumentsMax);
		vrlObjectHashtable.Add("cu_paymentmaxdel", vrpObject.LatenessMax);
		vrlObjectHashtable.Add("cu_note", vrpObject.Comment);

		return JSON.JSON.JsonEncode(vrlObjectHashtable);
	}
	catch
	{
		throw;
	}
}

/// <summary>
/// Asks sp_mob_TINCheck which customers already use a tax number. It returns JSON with a status and
/// a list of symbol and name pairs. The number is passed as received, without the dash, space and
/// prefix cleaning that CustomerSave applies.
/// </summary>
internal static String TINCheck(SqlConnection vrpConnection,string vrpTIN)
{

	SqlCommand dbCommand = new SqlCommand("sp_mob_TINCheck");
	dbCommand.CommandType = CommandType.StoredProcedure;
	dbCommand.Connection = vrpConnection;

	using (dbCommand)
	{
		SqlParameter dbTINParam = new SqlParameter("@tin", SqlDbType.VarChar);
		dbTINParam.Value = vrpTIN;
		dbCommand.Parameters.Add(dbTINParam);


		Hashtable vrlReturnHashtable = new Hashtable();

		using (SqlDataReader dbDataReader = dbCommand.ExecuteReader())
		{
			// HasRows sets the status before any row is read.
			if (dbDataReader.HasRows)
			{
				vrlReturnHashtable.Add("status", 1);    // 0 - nie ma firm o podanym NIPie ; 1 - sa firmy o takim NIPie

				ArrayList vrlCustomers = new ArrayList();

				while (dbDataReader.Read())
				{

					Hashtable vrlCustomerHashtable = new Hashtable();
					// Convert.ToString turns a NULL symbol or name into an empty string, so every
					// entry has both keys.
					vrlCustomerHashtable.Add("symbol", Convert.ToString(dbDataReader["kh_Symbol"]));
					vrlCustomerHashtable.Add("name", Convert.ToString(dbDataReader["adr_Nazwa"]));

					vrlCustomers.Add(vrlCustomerHashtable);
				}

				vrlReturnHashtable.Add("customers", vrlCustomers);
			}
			else
			{
				vrlReturnHashtable.Add("status", 0);    // 0 - nie ma firm o podanym NIPie ; 1 - sa firmy o takim NIPie
				// The empty list is still added, so the reply always has both the status and
				// customers keys.
				vrlReturnHashtable.Add("customers", new ArrayList());
			}
		}

		return JSON.JSON.JsonEncode(vrlReturnHashtable);
	}
}

/// <summary>
/// Loads one customer by id and returns it as a Hashtable through ConvertToHashtable. The object
/// exists before reading, so zero rows still give a Hashtable of default values. With several rows,
/// each row overwrites the fields for which it has non-NULL values.
/// </summary>
public static Hashtable CustomerGet(SqlConnection vrpConnection, int vrpCuId)
{
	SqlCommand dbCommand = new SqlCommand("sp_mob_CustomerGet");
	dbCommand.CommandType = CommandType.StoredProcedure;
	dbCommand.Connection = vrpConnection;

	using (dbCommand)
	{
		SqlParameter dbCuIdParam = new SqlParameter("@cu_id", SqlDbType.Int);
		dbCuIdParam.Value = vrpCuId;
		dbCommand.Parameters.Add(dbCuIdParam);

		try
		{
			ClE_Customer vrlCustomerElement = new ClE_Customer();

			using (SqlDataReader dbDataReader = dbCommand.ExecuteReader())
			{
				while (dbDataReader.Read())
				{
					if (dbDataReader["kh_Id"] != System.DBNull.Value)
					{
						vrlCustomerElement.Id = Convert.ToInt32(dbDataReader["kh_Id"]);
					}

					if (dbDataReader["kh_Rodzaj"] != System.DBNull.Value)
					{
						vrlCustomerElement.Type = Convert.ToInt32(dbDataReader["kh_Rodzaj"]);
					}

					if (dbDataReader["kh_OdbDet"] != System.DBNull.Value)
					{
						vrlCustomerElement.Detalist = Convert.ToInt16(dbDataReader["kh_OdbDet"]);
					}

					if (dbDataReader["kh_Symbol"] != System.DBNull.Value)
					{
						vrlCustomerElement.Symbol = Convert.ToString(dbDataReader["kh_Symbol"]);
					}

					if (dbDataReader["kh_IdGrupa"] != System.DBNull.Value)
					{
						vrlCustomerElement.GroupId = Convert.ToInt32(dbDataReader["kh_IdGrupa"]);
					}

					if (dbDataReader["kh_Imie"] != System.DBNull.Value)
					{
						vrlCustomerElement.Name = Convert.ToString(dbDataReader["kh_Imie"]);
					}

					if (dbDataReader["kh_Nazwisko"] != System.DBNull.Value)
					{
						vrlCustomerElement.Surename = Convert.ToString(dbDataReader["kh_Nazwisko"]);
					}

					if (dbDataReader["adr_Nazwa"] != System.DBNull.Value)
					{
						vrlCustomerElement.CompName = Convert.ToString(dbDataReader["adr_Nazwa"]);
					}

					if (dbDataReader["adr_NazwaPelna"] != System.DBNull.Value)
					{
						vrlCustomerElement.CompNameFull = Convert.ToString(dbDataReader["adr_NazwaPelna"]);
					}

					if (dbDataReader["adr_NIP"] != System.DBNull.Value)
					{
						vrlCustomerElement.TIN = Convert.ToString(dbDataReader["adr_NIP"]);
					}

					if (dbDataReader["adr_Ulica"] != System.DBNull.Value)
					{
						vrlCustomerElement.Address = Convert.ToString(dbDataReader["adr_Ulica"]) + "##";
					}

					if (dbDataReader["adr_NrDomu"] != System.DBNull.Value)
					{
						vrlCustomerElement.Address += Convert.ToString(dbDataReader["adr_NrDomu"]);
					}

					if (dbDataReader["adr_NrLokalu"] != System.DBNull.Value)
					{
						if (!string.IsNullOrEmpty(Convert.ToString(dbDataReader["adr_NrLokalu"])))
							vrlCustomerElement.Address = vrlCustomerElement.Address + "/" + Convert.ToString(dbDataReader["adr_NrLokalu"]);
					}

					if (dbDataReader["adr_Kod"] != System.DBNull.Value)
					{
						vrlCustomerElement.PostalCode = Convert.ToString(dbDataReader["adr_Kod"]);
					}

					if (dbDataReader["adr_Miejscowosc"] != System.DBNull.Value)
					{
						vrlCustomerElement.City = Convert.ToString(dbDataReader["adr_Miejscowosc"]);
					}

					if (dbDataReader["kh_EMail"] != System.DBNull.Value)
					{
						vrlCustomerElement.EMail = Convert.ToString(dbDataReader["kh_EMail"]);
					}

					if (dbDataReader["adr_Telefon"] != System.DBNull.Value)
					{
						vrlCustomerElement.Phone = Convert.ToString(dbDataReader["adr_Telefon"]);
					}

					if (dbDataReader["kh_Pracownik"] != System.DBNull.Value)
					{
						vrlCustomerElement.Worker = Convert.ToString(dbDataReader["kh_Pracownik"]);
					}

					if (dbDataReader["kh_IdOpiekun"] != System.DBNull.Value)
					{
						vrlCustomerElement.CaretakerId = Convert.ToInt32(dbDataReader["kh_IdOpiekun"]);
					}

					if (dbDataReader["kh_Cena"] != System.DBNull.Value)
					{
						vrlCustomerElement.Price = Convert.ToInt32(dbDataReader["kh_Cena"]);
					}

					if (dbDataReader["kh_IdRabat"] != System.DBNull.Value)
					{
						vrlCustomerElement.DiscountId = Convert.ToInt32(dbDataReader["kh_IdRabat"]);
					}

					if (dbDataReader["kh_MaxWartKred"] != System.DBNull.Value)
					{
						vrlCustomerElement.CreditMaxValue = Convert.ToDecimal(dbDataReader["kh_MaxWartKred"]);
					}

					if (dbDataReader["kh_MaxWartDokKred"] != System.DBNull.Value)
					{
						vrlCustomerElement.DocumentCreditMaxVal = Convert.ToDecimal(dbDataReader["kh_MaxWartDokKred"]);
					}

					if (dbDataReader["kh_MaxDokKred"] != System.DBNull.Value)
					{
						vrlCustomerElement.CreditDocumentsMax = Convert.ToInt32(dbDataReader["kh_MaxDokKred"]);
					}

					if (dbDataReader["kh_MaxDniSp"] != System.DBNull.Value)
					{
						vrlCustomerElement.LatenessMax = Convert.ToInt32(dbDataReader["kh_MaxDniSp"]);
					}

					if (dbDataReader["kh_ProcKarta"] != System.DBNull.Value)
					{
						vrlCustomerElement.CardPerent = Convert.ToDecimal(dbDataReader["kh_ProcKarta"]);
					}

					if (dbDataReader["kh_ProcKredyt"] != System.DBNull.Value)
					{
						vrlCustomerElement.CreditPerent = Convert.ToDecimal(dbDataReader["kh_ProcKredyt"]);
					}

					if (dbDataReader["kh_ProcGotowka"] != System.DBNull.Value)
					{
						vrlCustomerElement.CashPercent = Convert.ToDecimal(dbDataReader["kh_ProcGotowka"]);
					}

					if (dbDataReader["kh_ProcPozostalo"] != System.DBNull.Value)
					{
						vrlCustomerElement.LeftPercent = Convert.ToDecimal(dbDataReader["kh_ProcPozostalo"]);
					}

					if (dbDataReader["kh_ProcPrzelew"] != System.DBNull.Value)
					{
						vrlCustomerElement.MoneyTransferPercent = Convert.ToDecimal(dbDataReader["kh_ProcPrzelew"]);
					}

					if (dbDataReader["kh_PlatOdroczone"] != System.DBNull.Value)
					{
						vrlCustomerElement.CanPayByCredit = Convert.ToInt16(dbDataReader["kh_PlatOdroczone"]);
					}

					if (dbDataReader["fp_Termin"] != System.DBNull.Value)
					{
						vrlCustomerElement.TerminPlatn = Convert.ToInt32(dbDataReader["fp_Termin"]);
					}

					if (dbDataReader["kh_Komunikat"] != System.DBNull.Value)
					{
						vrlCustomerElement.Message = Convert.ToString(dbDataReader["kh_Komunikat"]);
					}

					if (dbDataReader["kh_Uwagi"] != System.DBNull.Value)
					{
						vrlCustomerElement.Comment = Convert.ToString(dbDataReader["kh_Uwagi"]);
					}

					if (dbDataReader["kh_Jednorazowy"] != System.DBNull.Value)
					{
						vrlCustomerElement.Single = Convert.ToInt16(dbDataReader["kh_Jednorazowy"]);
					}

					if (dbDataReader["kh_IdBranza"] != System.DBNull.Value)
					{
						vrlCustomerElement.SectorId = Convert.ToInt32(dbDataReader["kh_IdBranza"]);
					}

					if (dbDataReader["kh_PESEL"] != System.DBNull.Value)
					{
						vrlCustomerElement.PESEL = Convert.ToString(dbDataReader["kh_PESEL"]);
					}

					if (dbDataReader["kh_Osoba"] != System.DBNull.Value)
					{
						vrlCustomerElement.IsPerson = Convert.ToInt16(dbDataReader["kh_Osoba"]);
					}

					if (dbDataReader["kh_Pole1"] != System.DBNull.Value)
					{
						vrlCustomerElement.Field1 = Convert.ToString(dbDataReader["kh_Pole1"]);
					}
					if (dbDataReader["kh_Pole2"] != System.DBNull.Value)
					{
						vrlCustomerElement.Field2 = Convert.ToString(dbDataReader["kh_Pole2"]);
					}
					if (dbDataReader["kh_Pole3"] != System.DBNull.Value)
					{
						vrlCustomerElement.Field3 = Convert.ToString(dbDataReader["kh_Pole3"]);
					}
					if (dbDataReader["kh_Pole4"] != System.DBNull.Value)
					{
						vrlCustomerElement.Field4 = Convert.ToString(dbDataReader["kh_Pole4"]);
					}
					if (dbDataReader["kh_Pole5"] != System.DBNull.Value)
					{
						vrlCustomerElement.Field5 = Convert.ToString(dbDataReader["kh_Pole5"]);
					}
					if (dbDataReader["kh_Pole6"] != System.DBNull.Value)
					{
						vrlCustomerElement.Field6 = Convert.ToString(dbDataReader["kh_Pole6"]);
					}
					if (dbDataReader["kh_Pole7"] != System.DBNull.Value)
					{
						vrlCustomerElement.Field7 = Convert.ToString(dbDataReader["kh_Pole7"]);
					}
					if (dbDataReader["kh_Pole8"] != System.DBNull.Value)
					{
						vrlCustomerElement.Field8 = Convert.ToString(dbDataReader["kh_Pole8"]);
					}

					// No payer lookup runs here, unlike in the listing methods; RecieversPayer is
					// always 0.
					vrlCustomerElement.RecieversPayer = 0;
				}
				dbDataReader.Close();
			}

			// Converts whatever the loop left in the object, after the reader has been closed.
			return ConvertToHashtable(vrlCustomerElement);
		}
		catch
		{
			throw;
		}
	}

}
}
}
