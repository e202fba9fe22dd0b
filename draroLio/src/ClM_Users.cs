/*
 * Turns user rows from stored procedures into JSON for a device sync, as a full list in packets or
 * as a list of changes since a timestamp. Both list methods read each row into a ClE_User,
 * decrypting the stored password column with Triple DES into the barcode, and pass the list to
 * ConvertToJSON. The count method and the OK and END methods hand the device id and the "tau_id"
 * key to base-class helpers, which drive the packet bookkeeping.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Security.Cryptography;
using System.Text;

using draroLio.Entity;

namespace draroLio.Buisness
{
	public class ClM_Users : MobileBase.Buisness.ClM_Object
	{
		/// <summary>
		/// Adds the packets already sent to the count of rows the base GetCount reports; when it
		/// reports zero, the transfer is closed through ProcedureEND before the total is returned.
		/// </summary>
		public static string UsersCountGet(SqlConnection vrpConnection, int vrpPacketSize, string vrpDeviceId, int vrpExistingCount)
		{
			int rowCount = GetCount(vrpConnection, vrpDeviceId, "sp_mob_BUserCount", vrpExistingCount);

			if (rowCount == 0)
			{
				ProcedureEND(vrpConnection, vrpDeviceId, "tau_id", null, null);
			}

			// With 30 rows left, 2 packets already sent and a packet size of 50, the total passed
			// on is 30 + 2 * 50 = 130.
			return MobileBase.Buisness.ClM_Object.ConvertCountToJSON(rowCount + vrpExistingCount * vrpPacketSize, vrpPacketSize);
		}

		/// <summary>
		/// Reads one packet of users for the device and marks each row as a full-sync record.
		/// </summary>
		public static string UsersList(SqlConnection vrpConnection, int vrpPacketSize, string vrpDeviceId)
		{
			using (SqlCommand cm = new SqlCommand("sp_mob_BUserList"))
			{
				cm.CommandType = CommandType.StoredProcedure;
				cm.Connection = vrpConnection;

				List<ClE_User> dataList = new List<ClE_User>();
				ClE_User data = null;

				SqlParameter paramPacketSize = new SqlParameter("@packetSize", SqlDbType.Int);
				paramPacketSize.Value = vrpPacketSize;

				SqlParameter paramDeviceId = new SqlParameter("@device_id", SqlDbType.VarChar);
				paramDeviceId.Value = vrpDeviceId;

				// The parameters go to a stored procedure by name, so the order they are added in
				// does not change the call.
				cm.Parameters.Add(paramDeviceId);
				cm.Parameters.Add(paramPacketSize);

				using (SqlDataReader dr = cm.ExecuteReader())
				{
					//Initializations
					byte[] _Key = Encoding.ASCII.GetBytes("KEY_PLACEHOLDER_24_BYTES");
					byte[] _IV = Encoding.ASCII.GetBytes("IV_PLACE");
					// Key and IV are set from the ASCII bytes of fixed strings; a 192-bit key
					// needs 24 bytes and the IV 8 bytes, or the setters throw.
					TripleDESCryptoServiceProvider _dsp = new TripleDESCryptoServiceProvider{ KeySize = 192 };
					_dsp.Key = _Key;
					_dsp.IV = _IV;

					// The using block disposes the provider once every row has been read.
					using (TripleDESCryptoServiceProvider dsp = _dsp)
					{
						//Get data
						while (dr.Read())
						{
							data = new ClE_User();

							//Read Query Result
							if (dr["us_Id"] != DBNull.Value) { data.TauId = Convert.ToInt32(dr["us_Id"]); }
							if (dr["us_Login"] != DBNull.Value) { data.Login = Convert.ToString(dr["us_Login"]); }
							if (dr["us_password"] != DBNull.Value)
							{
								// The column text is turned back into cipher bytes with code page
								// 1250, and the same code page is used on the decrypted output;
								// changing either breaks decryption.
								byte[] bytes = Encoding.GetEncoding(1250).GetBytes(Convert.ToString(dr["us_password"]));
								using (MemoryStream MSt = new MemoryStream(bytes))
								{
									using (CryptoStream _cs = new CryptoStream(MSt, dsp.CreateDecryptor(dsp.Key, dsp.IV), CryptoStreamMode.Read))
									{
										using (StreamReader _sr = new StreamReader(_cs, Encoding.GetEncoding(1250)))
										{
											// The decrypted password text is stored as the
											// barcode.
											data.Barcode = _sr.ReadToEnd();
										}
									}
								}
							}
							// Initials take the first letter of the first name, then of the last
							// name, so names starting with A and N give "AN"; a null or empty name
							// adds nothing.
							if (dr["us_FirstName"] != DBNull.Value) { if (Convert.ToString(dr["us_FirstName"]).Length > 0) { data.Initials += Convert.ToString(dr["us_FirstName"])[0].ToString(); } }
							if (dr["us_LastName"] != DBNull.Value) { if (Convert.ToString(dr["us_LastName"]).Length > 0) { data.Initials += Convert.ToString(dr["us_LastName"])[0].ToString(); } }
							// Every row here is full sync, so ConvertToJSON writes it under the
							// "tau_id" key.
							data.syncType = 1;

							dataList.Add(data);
						}
					}
					dr.Close();
				}

				//Convert To JSON
				return ConvertToJSON(dataList);
			}
		}

		/// <summary>
		/// Same row mapping as UsersList, but the procedure pages by record count and packet number
		/// from a timestamp, and each row carries its own syncType.
		/// </summary>
		public static string UsersChangesList(SqlConnection vrpConnection, string vrpDeviceId, int vrpNumberOfRecords, int vrpPacketNumber, long vrpTimestamp)
		{
			using (SqlCommand cm = new SqlCommand("sp_mob_BUserChangesList"))
			{
				cm.CommandType = CommandType.StoredProcedure;
				cm.Connection = vrpConnection;

				List<ClE_User> dataList = new List<ClE_User>();
				ClE_User data = null;

				SqlParameter paramNumberOfRecords = new SqlParameter("@numberofrecords", SqlDbType.Int);
				paramNumberOfRecords.Value = vrpNumberOfRecords;

				SqlParameter paramDeviceId = new SqlParameter("@device_id", SqlDbType.VarChar);
				paramDeviceId.Value = vrpDeviceId;

				SqlParameter paramPacketNumber = new SqlParameter("@packetnumber", SqlDbType.Int);
				paramPacketNumber.Value = vrpPacketNumber;

				SqlParameter paramTimestamp = new SqlParameter("@timestamp", SqlDbType.BigInt);
				paramTimestamp.Value = vrpTimestamp;

				cm.Parameters.Add(paramNumberOfRecords);
				cm.Parameters.Add(paramDeviceId);
				cm.Parameters.Add(paramPacketNumber);
				cm.Parameters.Add(paramTimestamp);

				using (SqlDataReader dr = cm.ExecuteReader())
				{
					//Initializations
					byte[] _Key = Encoding.ASCII.GetBytes("KEY_PLACEHOLDER_24_BYTES");
					byte[] _IV = Encoding.ASCII.GetBytes("IV_PLACE");
					TripleDESCryptoServiceProvider _dsp = new TripleDESCryptoServiceProvider();
					_dsp.KeySize = 192;
					_dsp.Key = _Key;
					_dsp.IV = _IV;

					using (TripleDESCryptoServiceProvider dsp = _dsp)
					{
						//Get data
						while (dr.Read())
						{
							data = new ClE_User();

							//Read Query Result
							if (dr["us_Id"] != DBNull.Value) { data.TauId = Convert.ToInt32(dr["us_Id"]); }
							if (dr["us_Login"] != DBNull.Value) { data.Login = Convert.ToString(dr["us_Login"]); }
							if (dr["us_password"] != DBNull.Value)
							{
								byte[] bytes = Encoding.GetEncoding(1250).GetBytes(Convert.ToString(dr["us_password"]));
								using (MemoryStream MSt = new MemoryStream(bytes))
								{
									using (CryptoStream _cs = new CryptoStream(MSt, dsp.CreateDecryptor(dsp.Key, dsp.IV), CryptoStreamMode.Read))
									{
										using (StreamReader _sr = new StreamReader(_cs, Encoding.GetEncoding(1250)))
										{
											data.Barcode = _sr.ReadToEnd();
										}
									}
								}
							}
							if (dr["us_FirstName"] != DBNull.Value) { if (Convert.ToString(dr["us_FirstName"]).Length > 0) { data.Initials += Convert.ToString(dr["us_FirstName"])[0].ToString(); } }
							if (dr["us_LastName"] != DBNull.Value) { if (Convert.ToString(dr["us_LastName"]).Length > 0) { data.Initials += Convert.ToString(dr["us_LastName"])[0].ToString(); } }
							// A null syncType leaves the value ClE_User starts with.
							if (dr["syncType"] != DBNull.Value) { data.syncType = Convert.ToInt16(dr["syncType"]); }

							dataList.Add(data);
						}
					}
					dr.Close();
				}

				//Convert To JSON
				return ConvertToJSON(dataList);
			}
		}

		/// <summary>
		/// Builds one hashtable per user and encodes the list as a JSON array.
		/// </summary>
		private static string ConvertToJSON(List<ClE_User> vrpUserList)
		{
			var data = new ArrayList();
			foreach (ClE_User clE_User in vrpUserList)
			{
				var item = new Hashtable();

				// Type 0 writes the id as "id" and type 1 as "tau_id"; any other value writes
				// neither syncType nor an id, only login, barcode and initials.
				if (clE_User.syncType == 0)
				{
					item.Add("syncType", 0);
					item.Add("id", clE_User.TauId);
				}
				if (clE_User.syncType == 1)
				{
					item.Add("syncType", 1);
					item.Add("tau_id", clE_User.TauId);
				}

				item.Add("tau_login", clE_User.Login);
				item.Add("tau_barcode", clE_User.Barcode);
				item.Add("tau_initials", clE_User.Initials);

				data.Add(item);
			}
			return JSON.JSON.JsonEncode(data);
		}

		/// <summary>
		/// Confirms a delivered packet of changes by passing the record count and timestamp to the
		/// base helper.
		/// </summary>
		public static void UsersChangesListOK(SqlConnection vrpConnection, int vrpNumberOfRecords, string vrpDeviceId, long vrpTimestamp)
		{
			ProcedureModifiedOKNew(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "tau_id", null, null, vrpTimestamp);
		}

		/// <summary>
		/// Closes the change transfer for the device at the given timestamp.
		/// </summary>
		public static void UsersChangesListEND(SqlConnection vrpConnection, string vrpDeviceId, long vrpTimestamp)
		{
			ProcedureModifiedENDNew(vrpConnection, vrpDeviceId, vrpTimestamp, "tau_id", null, null);
		}
	}
}
