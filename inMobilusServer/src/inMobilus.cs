/*
 * Runs one shared WCF service instance that takes hex-encoded, RC4-encrypted, LZMA-compressed JSON
 * requests from mobile devices, decodes them into a Hashtable, and checks the licence key, device
 * activation and request age. It then uses reflection to invoke the public method whose name the
 * request carries, passing the whole table. Most endpoints open their own SqlConnection from
 * ConnectionString, hand the work to Cl_eltaVio, and wrap the result with response, which builds a
 * {data, error, errorMsg} JSON envelope and compresses it. Configuration lives in static
 * properties shared by every concurrent call, and many of them reload Cl_Config when their backing
 * value looks unset. A background thread serves a named pipe that reads and sets the sending and
 * maintenance flags, and upload endpoints release the client-to-server synchronization status in
 * their finally blocks.
 */
namespace inMobilusServer
{
	using System;
	using System.Data.SqlClient;
	using System.Globalization;
	using System.Threading;
	using eltaVio;
	using eltaVio.Utilities;
	using inMobilusServer.Synchronization.ClientToServer;
	using inMobilusServer.Synchronization.ClientToServer.Enum;
	using inMobilusServer.Synchronization.ClientToServer.Status;
	using inMobilusServer.Utilities;
	using inMobilusServer.Utilities.ConnectionString;
	using JSON;
	using System.Reflection;
	using CompressionLib;
	using dalnoTiaServer.Utilities;

	#region Using directives

	using System.Collections;
	using System.Data;
	using System.IO.Pipes;
	using System.ServiceModel;

	#endregion

	[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
	public partial class inMobilus : I_inMobilus, IDisposable
	{
		#region Constructors and Destructors

		/// <summary>
		/// Loads configuration once, when the single service instance is built. The culture is set
		/// only on the thread that runs the constructor, not on the threads that later serve calls.
		/// </summary>
		public inMobilus()
		{
			Cl_Config.GetAppConfig();
			Thread.CurrentThread.CurrentCulture = new CultureInfo("pl-PL");
			Thread.CurrentThread.CurrentUICulture = new CultureInfo("pl-PL");
		}

		#endregion

		/// <summary>
		/// Holds the maintenance pipe thread. StartCommThread creates it and Dispose aborts it and
		/// clears it.
		/// </summary>
		internal static Thread vrcCommunication = null;

		#region Static Fields

		/// <summary>
		/// Exposes the client-to-server permission flag inverted, as an integer for the maintenance
		/// pipe: 1 means permission is withheld and 0 means permission is granted.
		/// </summary>
		public static int Sending
		{
			get
			{
				if (!ClientToServerSynchronizationStatus.ClientToServerDataSynchronizationPermission)
				{
					return 1;
				}

				return 0;
			}

			set
			{
				// Any non-zero value withdraws permission, so Sending = 1 sets the permission to
				// false and Sending = 0 sets it to true. Either way the recorded current device is
				// cleared, so LockDeviceId reads empty afterwards.
				ClientToServerSynchronizationStatus.ClientToServerDataSynchronizationPermission = !Convert.ToBoolean(value);
				ClientToServerSynchronizationStatus.ClientToServerCurrentDevice = string.Empty;
			}
		}

		/// <summary>
		/// Reports the device recorded by the synchronization status, reported to pipe clients as
		/// deviceId.
		/// </summary>
		public static string LockDeviceId => ClientToServerSynchronizationStatus.ClientToServerCurrentDevice;

		/// <summary>
		/// While this reads 1, processRequest refuses every request before it decrypts anything.
		/// The setter treats any non-zero value as true.
		/// </summary>
		public static int Maintenance
		{
			get
			{
				if (!vrcIsInMaintenance)
				{
					return 0;
				}

				return 1;
			}

			set
			{
				vrcIsInMaintenance = Convert.ToBoolean(value);
			}
		}

		public static string ConnectionString => ConnectionStringProvider.ConnectionString;

		/// <summary>
		/// An empty key is treated as not loaded yet and triggers a full configuration reload.
		/// Dispose nulls the key, so the next read reloads it.
		/// </summary>
		public static string LicenseKey
		{
			get
			{
				if (string.IsNullOrEmpty(vrcLicenseKey))
				{
					Cl_Config.GetAppConfig();
				}

				return vrcLicenseKey;
			}

			set
			{
				vrcLicenseKey = value;
			}
		}

		/// <summary>
		/// Sets the number of rows per packet for the paging endpoints. Zero or a negative value
		/// counts as unset and triggers a reload.
		/// </summary>
		public static int PacketSize
		{
			get
			{
				if (vrcPacketSize <= 0)
				{
					Cl_Config.GetAppConfig();
				}

				return vrcPacketSize;
			}

			set
			{
				vrcPacketSize = value;
			}
		}

		public static string ERPSystem
		{
			get
			{
				if (string.IsNullOrEmpty(vrcSystem))
				{
					Cl_Config.GetAppConfig();
				}

				return vrcSystem;
			}

			set
			{
				vrcSystem = value;
			}
		}
		/// <summary>
		/// Reloads only when both the user and LicenseKey are empty. Reading LicenseKey can itself
		/// trigger the reload first.
		/// </summary>
		public static string SferaUser
		{
			get
			{
				if (string.IsNullOrEmpty(vrcSferaUser) && string.IsNullOrEmpty(LicenseKey))
				{
					Cl_Config.GetAppConfig();
				}

				return vrcSferaUser;
			}

			set
			{
				vrcSferaUser = value;
			}
		}

		/// <summary>
		/// Unlike its neighbours, this getter never triggers a configuration reload. It returns
		/// whatever was last stored, including the null that Dispose leaves behind.
		/// </summary>
		public static string SferaPass
		{
			get
			{
				return vrcSferaPass;
			}

			set
			{
				vrcSferaPass = value;
			}
		}



		/// <summary>
		/// Only a negative value counts as unset, so zero is kept as a stored value.
		/// </summary>
		public static int PhotoSize
		{
			get
			{
				if (vrcPhotoSize < 0)
				{
					Cl_Config.GetAppConfig();
				}

				return vrcPhotoSize;
			}

			set
			{
				vrcPhotoSize = value;
			}
		}

		/// <summary>
		/// The value 255 marks the byte as not loaded. activateDevice passes the value on to device
		/// activation.
		/// </summary>
		public static byte Accuracy
		{
			get
			{
				if (vrcAccuracy == 255)
				{
					Cl_Config.GetAppConfig();
				}

				return vrcAccuracy;
			}

			set
			{
				vrcAccuracy = value;
			}
		}

		/// <summary>
		/// Zero marks the level as unset, and the reload then goes through CompatibilityLevelGet
		/// instead of the full configuration load.
		/// </summary>
		public static int CompatibilityLevel
		{
			get
			{
				if (vrcCompLevel == 0)
				{
					Cl_Config.CompatibilityLevelGet();
				}

				return vrcCompLevel;
			}

			set
			{
				vrcCompLevel = value;
			}
		}

		/// <summary>
		/// The RC4 key of the device protocol, read from the appSettings key "RC4Key" beside LicenseKey.
		/// </summary>
		public static string RC4Key { get; set; }

		private static string vrcLicenseKey;
		private static string vrcSystem;

		#endregion

		#region Public Methods and Operators

		/// <summary>
		/// Decodes the request in a fixed order: hex to binary, RC4 decrypt, LZMA decompress, JSON
		/// parse. It then runs the checks in this order: maintenance, licence, method name, device,
		/// timestamp. Every failure, thrown or checked, comes back as a compressed error envelope
		/// rather than an exception.
		/// </summary>
		public string processRequest(string value)
		{
			try
			{
				if (!vrcIsInMaintenance)
				{
					// Turns the hex text into the raw string that the RC4 decryption works on,
					// using the "H*" pack format.
					string rc4Packed = RC4.pack("H*", value);
					string enStr = string.Empty;
					enStr = RC4.Decrypt(RC4Key, rc4Packed, false);

					var json = CompressionLib.LZMA.Decompress(enStr);

					var vrTable = (Hashtable)JSON.JsonDecode(json);
					string logKey = LicenseKey;
					// Masks every occurrence of the licence key in the logged JSON with "***". The
					// guard skips the masking when the key is empty, because String.Replace throws
					// on an empty search string.
					string logJson = string.IsNullOrEmpty(logKey) || json == null ? json : json.Replace(logKey, "***");
					Cl_Diagnostics.LogEvent("Id Urządzenia: " + Convert.ToString(vrTable["deviceID"]) + Environment.NewLine +
					"Metoda: " + Convert.ToString(vrTable["method"]) + Environment.NewLine +
					"Dane JSON:" + Environment.NewLine + logJson, vrcDiagnostics);

					// The request must carry a non-empty licence key equal to the configured one.
					// A missing key reads as null and fails here.
					if (!string.IsNullOrEmpty((string)vrTable["licenseKey"]) && (string)vrTable["licenseKey"] == LicenseKey)
					{
						if (!string.IsNullOrEmpty((string)vrTable["method"]))
						{
							// Because && binds tighter than ||, an unregistered device still
							// passes for activateDevice and checkDeviceActive, so a new device can
							// ask about its state and activate itself.
							if (!string.IsNullOrEmpty((string)vrTable["deviceID"]) && checkDevice((string)vrTable["deviceID"]) || (string)vrTable["method"] == "activateDevice" || (string)vrTable["method"] == "checkDeviceActive")
							{
								// Computes the current Unix time in whole seconds.
								var t = (DateTime.UtcNow - new DateTime(1970, 1, 1));
								int currentTimestamp = (int)t.TotalSeconds;
								// Accepts only requests newer than the timestamp life window, with
								// no upper bound. For example, with the time at 1,000,000 and
								// timestampLife at 300, the timestamp must exceed 999,700.
								if (Convert.ToInt64(vrTable["timestamp"]) > (currentTimestamp - Cl_Config.timestampLife))
								{
									// Looks up a public method of this class by the requested name
									// and invokes it with the parsed table as its only argument.
									// Any failure in the call surfaces in the catch below as the
									// error envelope.
									MethodInfo dynMethod = this.GetType().GetMethod((string)vrTable["method"]);
									if (dynMethod != null)
									{
										return (string)dynMethod.Invoke(this, new object[] { vrTable });
									}
								}
								else
								{
									return response("\"\"", "Czas między urządzeniem a serwerem nie zgadza się. Proszę sprawdzić ustawienia czasu.");
								}
							}
							else
							{
								return response("\"\"", "Nieznane urządzenie. Proszę dokonać aktywacji.");
							}
						}
						else
						{
							return response("\"\"", "Nie zdefiniowano metody.");
						}
					}
					else
					{
						return response("\"\"", "Błędny klucz licencji.");
					}

					// Reached only when no public method has the requested name. The name is
					// appended to the message.
					return response("\"\"", "Nieznany błąd. (processRequest- Błąd metody.)" + (string)vrTable["method"]);
				}
				else
				{
					return response("\"\"", "Serwer inMobilus jest w trakcie konserwacji.\n\rProszę spróbować ponownie później.");
				}
			}
			catch (Exception ex)
			{
				// Also catches malformed hex, decryption, decompression and JSON errors, so the
				// client always gets a compressed envelope.
				return response("\"\"", ex);
			}
		}

		/// <summary>
		/// Clears the ERP credentials, stops the pipe thread if it is running and ends the
		/// Cl_eltaVio worker thread. Errors are logged rather than thrown.
		/// </summary>
		public void Dispose()
		{
			try
			{
				vrcSferaPass = null;
				vrcSferaUser = null;
				vrcSystem = null;
				if (vrcCommunication != null && vrcCommunication.IsAlive)
				{
					vrcCommunication.Abort();
					vrcCommunication = null;
				}
				Cl_eltaVio.DisposeThread();
			}
			catch(Exception ex)
			{
				Cl_ErrorLog.LogError(ex, false);
			}
			finally
			{
				// Runs even when cleanup throws, so the next LicenseKey read always reloads the
				// configuration.
				LicenseKey = null;
			}
		}

		#endregion

		/// <summary>
		/// Method decodes Base64 encoded strings that are returned from outside into the UTF-8 encoding.
		/// </summary>
		/// <param name="encodedData">The encoded Data.</param>
		/// <returns>The decoded string.</returns>
		public static string DecodeFrom64(string encodedData)
		{
			// Throws FormatException when the input is not valid Base64.
			byte[] encodedDataAsBytes = System.Convert.FromBase64String(encodedData);
			return System.Text.Encoding.UTF8.GetString(encodedDataAsBytes);
		}

		#region WYSYŁANIE ODPOWIEDZI DO KLIENTA (TRANSFORMACJA DO .JSON)

		/// <summary>
		/// Builds the same error envelope as response(data, ex) but returns it uncompressed. data
		/// is inserted as raw JSON, so it must already be a JSON literal such as "\"not ok\"".
		/// </summary>
		public static string binaryResponse(string data, Exception ex)
		{
			if (!string.IsNullOrEmpty(data) || ex != null)
			{
				if (ex != null)
					Cl_ErrorLog.LogError(ex, false);

				eltaVio.Utilities.Cl_Diagnostics.LogEvent("Błąd", vrcDiagnostics);
				// Only errorMsg is JSON-encoded, and error is always 1 here.
				return string.Format("{{\"data\":{0},\"error\":{1},\"errorMsg\":{2}}}", data, 1, JSON.JsonEncode(ex.Message));
			}
			return "{\"data\":\"exception\",\"error\":1,\"errorMsg\":\"\"}";
		}


		/// <summary>
		/// Logs the exception, builds {"data":&lt;data&gt;,"error":1,"errorMsg":&lt;message&gt;}
		/// and compresses it. Callers pass a quoted literal such as "\"not ok\"", because data goes
		/// into the JSON unescaped.
		/// </summary>
		public static string response(string data, Exception ex)
		{
			if (!string.IsNullOrEmpty(data) || ex != null)
			{
				if (ex != null)
					Cl_ErrorLog.LogError(ex, false);

				var returnJson = string.Format("{{\"data\":{0},\"error\":{1},\"errorMsg\":{2}}}", data, 1, JSON.JsonEncode(ex.Message));

				eltaVio.Utilities.Cl_Diagnostics.LogEvent("Błąd", vrcDiagnostics);

				return CompressionLib.LZMA.Compress(returnJson);
			}
			// With neither data nor an exception, a fixed placeholder envelope whose data is
			// "exception" is returned.
			return CompressionLib.LZMA.Compress("{\"data\":\"exception\",\"error\":1,\"errorMsg\":\"\"}");
		}

		/// <summary>
		/// Works like the exception variant but logs a new Exception built from the message text,
		/// and returns the envelope uncompressed.
		/// </summary>
		public static string binaryResponse(string data, string errorMsg)
		{
			if (!string.IsNullOrEmpty(data) || !string.IsNullOrEmpty(errorMsg))
			{
				Cl_ErrorLog.LogError(new Exception(errorMsg), false);
				eltaVio.Utilities.Cl_Diagnostics.LogEvent("Błąd", vrcDiagnostics);
				return string.Format("{{\"data\":{0},\"error\":{1},\"errorMsg\":{2}}}", data, 1, JSON.JsonEncode(errorMsg));
			}

			return "{\"data\":\"errormsg\",\"error\":1,\"errorMsg\":\"\"}";
		}

		/// <summary>
		/// Compressed counterpart of binaryResponse(data, errorMsg), used for validation messages.
		/// For example, response("\"\"", msg) yields {"data":"","error":1,"errorMsg":"msg"} before
		/// compression.
		/// </summary>
		public static string response(string data, string errorMsg)
		{
			if (!string.IsNullOrEmpty(data) || !string.IsNullOrEmpty(errorMsg))
			{
				Cl_ErrorLog.LogError(new Exception(errorMsg), false);
				eltaVio.Utilities.Cl_Diagnostics.LogEvent("Błąd", vrcDiagnostics);

				var returnJson = string.Format("{{\"data\":{0},\"error\":{1},\"errorMsg\":{2}}}", data, 1, JSON.JsonEncode(errorMsg));
				return CompressionLib.LZMA.Compress(returnJson);
			}
			// Falls back to a placeholder whose data is "errormsg" when both arguments are empty.
			return CompressionLib.LZMA.Compress("{\"data\":\"errormsg\",\"error\":1,\"errorMsg\":\"\"}");
		}

		/// <summary>
		/// Builds the success envelope with error 0 and an empty errorMsg, uncompressed. Empty data
		/// becomes the "empty" placeholder.
		/// </summary>
		public static string binaryResponse(string data)
		{
			if (!string.IsNullOrEmpty(data))
			{
				eltaVio.Utilities.Cl_Diagnostics.LogEvent("Odesłano dane (binaryResponse)" + Environment.NewLine + data, vrcDiagnostics);

				return string.Format("{{\"data\":{0},\"error\":{1},\"errorMsg\":\"{2}\"}}", data, 0, "");
			}
			else
			{
				eltaVio.Utilities.Cl_Diagnostics.LogEvent("Odesłano puste dane", vrcDiagnostics);

				return "{\"data\":\"empty\",\"error\":0,\"errorMsg\":\"\"}";
			}
		}
		/// <summary>
		/// Compressed success envelope used by most endpoints. For example, response("\"ok\"")
		/// becomes {"data":"ok","error":0,"errorMsg":""} before LZMA. An empty string, which paging
		/// endpoints return at packet -1, yields data "empty".
		/// </summary>
		public static string response(string data)
		{
			if (!string.IsNullOrEmpty(data))
			{
				eltaVio.Utilities.Cl_Diagnostics.LogEvent("Odesłano dane(response)" + Environment.NewLine + data, vrcDiagnostics);

				var returnJson = string.Format("{{\"data\":{0},\"error\":{1},\"errorMsg\":\"{2}\"}}", data, 0, "");
				return CompressionLib.LZMA.Compress(returnJson);
			}

			eltaVio.Utilities.Cl_Diagnostics.LogEvent("Odesłano puste dane (response)", vrcDiagnostics);
		

			return CompressionLib.LZMA.Compress("{\"data\":\"empty\",\"error\":0,\"errorMsg\":\"\"}");
		}

		#endregion
		
		/// <summary>
		/// Creates the pipe thread only once, as a background thread so it does not keep the
		/// process alive. A call made while the thread is running does nothing.
		/// </summary>
		public static void StartCommThread()
		{
			if (vrcCommunication == null)
			{
				vrcCommunication = new Thread(MaintenanceThread) { IsBackground = true };
			}
			if (!vrcCommunication.IsAlive)
			{
				try
				{
					vrcCommunication.Start();
				}
				catch (Exception ex)
				{
					Cl_ErrorLog.LogError(ex, false);
				}
			}
		}

		/// <summary>
		/// Serves one pipe client at a time, because the server allows a single instance. Each
		/// connection carries one JSON command and gets one reply, then the server disconnects so
		/// the loop can wait for the next client.
		/// </summary>
		public static void MaintenanceThread()
		{
			try
			{
				using (var ServerPipe = new NamedPipeServerStream("inMobilusMaintenancePipe", PipeDirection.InOut, 1))
				{
					while (true)
					{
						ServerPipe.WaitForConnection();
						StringStreamHelper buffer = new StringStreamHelper(ServerPipe);

						try
						{
							// A missing "method" key converts to an empty string and falls to the
							// default branch.
							var vrTable = (Hashtable)JSON.JsonDecode(buffer.ReadString());
							switch (Convert.ToString(vrTable["method"]))
							{
								case "getParams":
									// Reports the values as integers, with the current lock device
									// included.
									var paramsJson = new Hashtable()
									{
										{"sending", Sending},
										{"deviceId", LockDeviceId},
										{"maintenance", Maintenance}
									};
									buffer.WriteString(JSON.JsonEncode(paramsJson));
									ServerPipe.Disconnect();
									break;
								case "setParams":
									// A missing key reads as null, which Convert.ToInt16 turns
									// into 0, so it grants sending permission and ends
									// maintenance. Setting Sending also clears the lock device.
									Sending = Convert.ToInt16(vrTable["sending"]);
									Maintenance = Convert.ToInt16(vrTable["maintenance"]);
									buffer.WriteString("ok");
									ServerPipe.Disconnect();
									break;
								default:
									{
										buffer.WriteString("unknownCommand");
										ServerPipe.Disconnect();
									}
									break;
							}
						}
						catch (Exception ex)
						{
							// Tells the client the command failed, then disconnects only if the
							// client is still there, so the next WaitForConnection can succeed.
							buffer.WriteString("error");
							if (ServerPipe.IsConnected)
							{
								ServerPipe.Disconnect();
							}
							Cl_ErrorLog.LogError(ex, false);
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Reached when the pipe cannot be created or the error handling itself throws. The
				// thread then ends and the pipe is not served again until a new thread is started.
				Cl_ErrorLog.LogError(ex, false);
			}
		}

		#region Device Management 
		/// <summary>
		/// Maps the stored device status to a JSON answer: 1 gives "ok", 0 gives "no", and any
		/// other value gives an error message.
		/// </summary>
		public string checkDeviceActive(Hashtable vrlTable)
		{
			using (var vrConnection = new SqlConnection(ConnectionString))
			{
				try
				{
					vrConnection.Open();
					int Status = Cl_eltaVio.CheckDeviceStatus(vrConnection, Convert.ToString(vrlTable["deviceID"]));
					if (Status == 1)
					{
						return response("\"ok\"");
					}
					else if (Status == 0)
					{
						return response("\"no\"");
					}
					else
					{
						return response("", "Nieznany status aktywności urządzenia. Proszę skorzystać z programu serwisowego w celu usunięcia usterki");
					}
				}
				catch (Exception ex)
				{
					return response("\"not ok\"", ex);
				}
				finally
				{
					vrConnection.Close();
				
				}
			}
		}

		/// <summary>
		/// Treats any positive status as active. Exceptions propagate to processRequest, which
		/// turns them into an error envelope.
		/// </summary>
		public bool checkDevice(string vrpDeviceId)
		{
			try
			{
				using (SqlConnection vrConnection = new SqlConnection(ConnectionString))
				{
					vrConnection.Open();
					if ((Cl_eltaVio.CheckDeviceStatus(vrConnection, vrpDeviceId) > 0))
					{
						vrConnection.Close();
						return true;
					}

					vrConnection.Close();
					return false;
				}
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Activates the device under the configured licence key and accuracy. The returned string
		/// is placed into the envelope as raw JSON.
		/// </summary>
		public string activateDevice(Hashtable vrlTable)
		{
			using (var vrConnection = new SqlConnection(ConnectionString))
			{
				try
				{
					vrConnection.Open();
					string responseString = Cl_eltaVio.ActivateDevice(vrConnection, Convert.ToString(vrlTable["deviceID"]), LicenseKey, Accuracy);

					return response(responseString);
				}
				catch (Exception ex)
				{
					return response("\"not ok\"", ex);
				}
				finally
				{
					vrConnection.Close();
				}
			}
		}

		/// <summary>
		/// Deactivation uses the same licence key as activation. Failures return "not ok" with the
		/// exception logged.
		/// </summary>
		public string deactivateDevice(Hashtable vrlTable)
		{
			using (SqlConnection vrConnection = new SqlConnection(ConnectionString))
			{
				try
				{
					vrConnection.Open();
					string responseString = Cl_eltaVio.DeactivateDevice(vrConnection, Convert.ToString(vrlTable["deviceID"]), LicenseKey);
					return response(responseString);
				}
				catch (Exception ex)
				{
					return response("\"not ok\"", ex);
				}
				finally
				{
					vrConnection.Close();
				}
			}
		}
		#endregion

		#region Lokalizacja Klientów

		/// <summary>
		/// Passes the whole request table to the single-point geolocation check.
		/// </summary>
		public string geoCheckAdd(Hashtable vrlTable)
		{
			using (var vrConnection = new SqlConnection(ConnectionString))
			{
				try
				{
					vrConnection.Open();
					string responseString = Cl_eltaVio.GeoCheckAdd(vrConnection, vrlTable);
					return response(responseString);
				}
				catch (Exception ex)
				{
					return response("\"not ok\"", ex);
				}
				finally
				{
					vrConnection.Close();
				}
			}
		}

		/// <summary>
		/// Stores a batch of points as plain location data (flag false). The finally block releases
		/// the client-to-server synchronization even when storing fails.
		/// </summary>
		public string sendGeolocalizationPacket(Hashtable vrlTable)
		{
			using (var vrConnection = new SqlConnection(ConnectionString))
			{
				try
				{
					vrConnection.Open();
					string responseString = Cl_eltaVio.GeoCheckAdd(vrConnection, (ArrayList)vrlTable["data"], false, Convert.ToString(vrlTable["deviceID"]));
					return response(responseString);
				}
				catch (Exception ex)
				{
					return response("\"not ok\"", ex);
				}
				finally
				{
					ClientToServerSynchronizationStatus.ReleaseSynchronization();
					vrConnection.Close();
				}
			}
		}

		/// <summary>
		/// Same as sendGeolocalizationPacket, but the true flag stores the points as document
		/// locations.
		/// </summary>
		public string sendDocGeoPacket(Hashtable vrlTable)
		{
			using (var vrConnection = new SqlConnection(ConnectionString))
			{
				try
				{
					vrConnection.Open();
					string responseString = Cl_eltaVio.GeoCheckAdd(vrConnection, (ArrayList)vrlTable["data"], true, Convert.ToString(vrlTable["deviceID"]));
					return response(responseString);
				}
				catch (Exception ex)
				{
					return response("\"not ok\"", ex);
				}
				finally
				{
					ClientToServerSynchronizationStatus.ReleaseSynchronization();
					vrConnection.Close();
				}
			}
		}
		#endregion

		#region Kalendarz
		/// <summary>
		/// Counts calendar packets at the configured PacketSize, taking the device's exCount into
		/// account.
		/// </summary>
		public string getSyncCalendarPacketCount(Hashtable vrlTable)
		{
			using (var vrConnection = new SqlConnection(ConnectionString))
			{
				try
				{
					vrConnection.Open();
					var CalendarCount = Cl_eltaVio.GetCalendarCount(vrConnection, PacketSize,
						Convert.ToString(vrlTable["deviceID"]), Convert.ToInt32(vrlTable["exCount"]));
					return response(CalendarCount);
				}
				catch (Exception ex)
				{
					return response("\"not ok\"", ex);
				}
				finally
				{
					vrConnection.Close();
				}
			}
		}

		/// <summary>
		/// Pages the calendar by packet number. 0 lists the first packet. A positive number first
		/// confirms the previous packet and then lists the next one. -1 confirms the last packet
		/// and ends the transfer, so the answer is the "empty" placeholder. Other negative numbers
		/// do nothing and also return "empty".
		/// </summary>
		public string getCalendarPacket(Hashtable vrlTable)
		{
			using (var vrConnection = new SqlConnection(ConnectionString))
			{
				try
				{
					// wyciąga numer paczki
					int nextPackage = Convert.ToInt32(vrlTable["number"]);
					// deklarujemy responseString (pusty do tej pory)
					string responseString = string.Empty;
					vrConnection.Open();
					if (nextPackage == 0)
					{
						responseString = Cl_eltaVio.ListCalendar(vrConnection, PacketSize, Convert.ToString(vrlTable["deviceID"]));
					}
					if (nextPackage > 0)
					{
						Cl_eltaVio.CalendarOK(vrConnection, PacketSize, Convert.ToString(vrlTable["deviceID"]));
						responseString = Cl_eltaVio.ListCalendar(vrConnection, PacketSize, Convert.ToString(vrlTable["deviceID"]));
					}
					if (nextPackage == -1)
					{
						Cl_eltaVio.CalendarOK(vrConnection, PacketSize, Convert.ToString(vrlTable["deviceID"]));
						Cl_eltaVio.CalendarEND(vrConnection, Convert.ToString(vrlTable["deviceID"]));
					}
					return response(responseString);
				}
				catch (Exception ex)
				{
					return response("\"not ok\"", ex);
				}
				finally
				{
					vrConnection.Close();
				}
			}
		}

		/// <summary>
		/// Counts calendar change packets for the device at the configured PacketSize.
		/// </summary>
		public string getCalendarChangePacketCount(Hashtable vrlTable)
		{
			using (var vrConnection = new SqlConnection(ConnectionString))
			{
				try
				{
					vrConnection.Open();
					var CalendarCount = Cl_eltaVio.GetCalendarChangesCount(vrConnection, Convert.ToString(vrlTable["deviceID"]), PacketSize);
					return response(CalendarCount);
				}
				catch (Exception ex)
				{
					return response("\"not ok\"", ex);
				}
				finally
				{
					vrConnection.Close();
				}
			}
		}

		/// <summary>
		/// Returns a raw count rather than an envelope, for getDocPositions, and lets exceptions
		/// reach the caller.
		/// </summary>
		public int getDocPositionsCount(Hashtable vrlTable)
		{
			using (var vrConnection = new SqlConnection(ConnectionString))
			{
				try
				{
					vrConnection.Open();
					int positionsCount = Cl_eltaVio.DocumentPositionCount(vrConnection, PacketSize,
						Convert.ToString(vrlTable["deviceID"]), Convert.ToInt32(vrlTable["do_id"]), Convert.ToInt32(vrlTable["do_type"]));
					return positionsCount;
				}
				catch
				{
					throw;
				}
				finally
				{
					vrConnection.Close();
				}
			}
		}

		/// <summary>
		/// Unlike the calendar and contacts paging, each packet is listed first and confirmed
		/// afterwards, in the same call.
		/// </summary>
		public string getDocPositions(Hashtable vrlTable)
		{
			using (var vrConnection = new SqlConnection(ConnectionString))
			{
				try
				{
					// wyciąga numer paczki
					int nextPackage = Convert.ToInt32(vrlTable["number"]);
					// deklarujemy responseString (pusty do tej pory)
					string responseString = string.Empty;
					vrConnection.Open();
					if (nextPackage == 0)
					{
						// The first packet also carries overallCount, the number of packets. For
						// example, 45 positions with a PacketSize of 20 give ceiling(2.25) = 3.
						// getDocPositionsCount opens its own connection for the count.
						responseString = JSON.JsonEncode(new Hashtable
						{
							{"overallCount", Math.Ceiling((decimal)getDocPositionsCount(vrlTable) / PacketSize) },
							{"positions", Cl_eltaVio.ListDocumentPosition(vrConnection, PacketSize, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt32(vrlTable["do_type"])) }

						});
						Cl_eltaVio.DocumentPositionOK(vrConnection, PacketSize, Convert.ToString(vrlTable["deviceID"]));
					}
					if (nextPackage > 0)
					{ // jak paczka to kończy przetwarzanie
						responseString = JSON.JsonEncode(new Hashtable { { "positions", Cl_eltaVio.ListDocumentPosition(vrConnection, PacketSize, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt32(vrlTable["do_type"])) } });
						Cl_eltaVio.DocumentPositionOK(vrConnection, PacketSize, Convert.ToString(vrlTable["deviceID"]));

					}
					// At -1 the method confirms once more and then ends the transfer for the
					// device, without listing anything.
					if (nextPackage == -1)
					{ // jak koniec pakietu to czyści buffor
						Cl_eltaVio.DocumentPositionOK(vrConnection, PacketSize, Convert.ToString(vrlTable["deviceID"]));
						Cl_eltaVio.DocumentPositionEND(vrConnection, Convert.ToString(vrlTable["deviceID"]));
					}
					return response(responseString);
				}

				catch (Exception ex)
				{
					return response("\"not ok\"", ex);
				}
				finally
				{
					vrConnection.Close();
				}
			}
		}
		#endregion

		#region Klienci

		/// <summary>
		/// Looks up the order history of one product for one customer, where cu_type is converted
		/// to a byte.
		/// </summary>
		public string getProdOrderHistory(Hashtable vrlTable)
		{
			using (var vrConnection = new SqlConnection(ConnectionString))
			{
				try
				{
					vrConnection.Open();
					string responseString = string.Empty;

					responseString = Cl_eltaVio.ListProductOrdersHistory(vrConnection, Convert.ToInt32(vrlTable["cu_id"]), Convert.ToInt32(vrlTable["pr_id"]), Convert.ToByte(vrlTable["cu_type"]));

					return response(responseString);
				}
				catch (Exception ex)
				{
					return response("\"not ok\"", ex);
				}
				finally
				{
					vrConnection.Close();
				}
			}
		}

		/// <summary>
		/// Fetches additional data for one customer by cu_id.
		/// </summary>
		public string getMoreCustomerData(Hashtable vrlTable)
		{
			using (var vrConnection = new SqlConnection(ConnectionString))
			{
				try
				{
					vrConnection.Open();
					string responseString = Cl_eltaVio.GetCustomerMoreData(vrConnection, Convert.ToInt32(vrlTable["cu_id"]));
					return response(responseString);
				}
				catch (Exception ex)
				{
					return response("\"not ok\"", ex);
				}
				finally
				{
					vrConnection.Close();
				}
			}
		}
		#endregion

		#region Kontakty
		/// <summary>
		/// Counts contact packets the same way the calendar count does, including exCount.
		/// </summary>
		public string getSyncContactsPacketCount(Hashtable vrlTable)
		{
			using (var vrConnection = new SqlConnection(ConnectionString))
			{
				try
				{
					vrConnection.Open();
					var ContactsCount = Cl_eltaVio.GetContactsCount(vrConnection, PacketSize,
						Convert.ToString(vrlTable["deviceID"]), Convert.ToInt32(vrlTable["exCount"]));
					return response(ContactsCount);
				}
				catch (Exception ex)
				{
					return response("\"not ok\"", ex);
				}
				finally
				{
					vrConnection.Close();
				}
			}
		}

		/// <summary>
		/// Follows the same packet protocol as getCalendarPacket: 0 lists, a positive number
		/// confirms then lists, and -1 confirms then ends. The false flag is passed to every
		/// listing.
		/// </summary>
		public string getContactsPacket(Hashtable vrlTable)
		{
			using (var vrConnection = new SqlConnection(ConnectionString))
			{
				try
				{
					// wyciąga numer paczki
					int nextPackage = Convert.ToInt32(vrlTable["number"]);
					// deklarujemy responseString (pusty do tej pory)
					string responseString = string.Empty;
					vrConnection.Open();
					if (nextPackage == 0)
					{
						responseString = Cl_eltaVio.ListContacts(vrConnection, PacketSize, Convert.ToString(vrlTable["deviceID"]), false);
					}
					if (nextPackage > 0)
					{ // jak paczka to kończy przetwarzanie
						Cl_eltaVio.ContactsListOK(vrConnection, PacketSize, Convert.ToString(vrlTable["deviceID"]));
						responseString = Cl_eltaVio.ListContacts(vrConnection, PacketSize, Convert.ToString(vrlTable["deviceID"]), false);
					}
					if (nextPackage == -1)
					{ // jak koniec pakietu to czyści buffor
						Cl_eltaVio.ContactsListOK(vrConnection, PacketSize, Convert.ToString(vrlTable["deviceID"]));
						Cl_eltaVio.ContactsListEND(vrConnection, Convert.ToString(vrlTable["deviceID"]));
					}
					return response(responseString);
				}
				catch (Exception ex)
				{
					return response("\"not ok\"", ex);
				}
				finally
				{
					vrConnection.Close();
				}
			}
		}

		#endregion

		#region Products

		/// <summary>
		/// The connection opens outside the try, so a connection failure reaches processRequest's
		/// catch instead of the "not ok" reply below.
		/// </summary>
		public string getProdFullDesc(Hashtable vrlTable)
		{
			using (var vrConnection = new SqlConnection(ConnectionString))
			{
				string responseString = string.Empty;
				vrConnection.Open();
				try
				{
					// wyszukuje informacje o produkcie
					responseString = Cl_eltaVio.GetProductFullDesc(vrConnection, Convert.ToInt32(vrlTable["pr_id"]));
					return response(responseString);
				}
				catch (Exception ex)
				{
					return response("\"not ok\"", ex);
				}
				finally
				{
					vrConnection.Close();
				}
			}
		}

		/// <summary>
		/// As in getProdFullDesc, opening happens outside the try. A query failure returns the
		/// envelope with empty data.
		/// </summary>
		public string getProdPrices(Hashtable vrlTable)
		{
			using (var vrConnection = new SqlConnection(ConnectionString))
			{
				string responseString = string.Empty;
				vrConnection.Open();
				try
				{
					// wyszukuje informacje o cenach produktu
					responseString = Cl_eltaVio.GetProductPrices(vrConnection, Convert.ToInt32(vrlTable["pr_id"]));
					return response(responseString);
				}
				catch (Exception ex)
				{
					return response("", ex);
				}
				finally
				{
					vrConnection.Close();
				}
			}
		}
		#endregion

		#region Customers

		/// <summary>
		/// Chooses the path by ERPSystem. For Navireo and Subiekt the customers are saved through
		/// CustomerPacketSend. For Nexo nothing is saved and the "empty" success envelope is
		/// returned. Any other value gets an error.
		/// </summary>
		public string sendCustomerPacket(Hashtable vrlTable)
		{
            string responseString = string.Empty;

			using (var vrConnection = new SqlConnection(ConnectionString))
            {
                if (ERPSystem == "Navireo" || ERPSystem == "Subiekt")
                {
                    try
                    {
                        vrConnection.Open();
                        responseString = Cl_eltaVio.CustomerPacketSend(vrConnection, (ArrayList)vrlTable["data"], Convert.ToString(vrlTable["deviceID"]));
                        return response(responseString);
                    }
                    catch (Exception ex)
                    {
                        return response("", ex);
                    }
                    finally
                    {
                        vrConnection.Close();
                        ClientToServerSynchronizationStatus.ReleaseSynchronization();
                    }
                }
                else if (ERPSystem == "Nexo")
                {
                    try
                    {
                        vrConnection.Open();
                        return response(responseString);
                    }
                    catch (Exception ex)
                    {
                        return response("\"not ok\"", ex);
                    }
                    finally
                    {
                        vrConnection.Close();
                        ClientToServerSynchronizationStatus.ReleaseSynchronization();
                    }
                }
                else
                {
                    return response("\"not ok\"", "Nieznany parametr ERPSystem");
                }
			}
		}

		#endregion

        /// <summary>
        /// Asks the synchronization manager whether this device may start sending. The answer is
        /// the enum member name, lowercased, returned as a JSON string.
        /// </summary>
        public string startSendingData(Hashtable vrlTable)
        {
            string deviceId = Convert.ToString(vrlTable["deviceID"]);
            ClientToServerSynchronizationManager clientToServerSynchronizer = new ClientToServerSynchronizationManager();

            EClientToServerSynchronizationPerrmission permission = clientToServerSynchronizer.ClientToServerStartSendingDataPerrmissionCheck(deviceId);

            return response("\"" + permission.ToString().ToLower() + "\"");
        }

        #region Przyjmowanie zamówień / wysyłanie zamówień do klienta

        /// <summary>
        /// Buffers order lines from the whole request table. Synchronization is released
        /// afterwards, whether or not buffering succeeded.
        /// </summary>
        public string sendOrderLinePacket(Hashtable vrlTable)
        {
            using (var vrConnection = new SqlConnection(ConnectionString))
            {
                try
                {
                    vrConnection.Open();
                    return response(Cl_eltaVio.OrderPositionBuffer(vrConnection, vrlTable));
                }
                catch (Exception ex)
                {
                    return response("\"not ok\"", ex);
                }
                finally
                {
                    vrConnection.Close();
					ClientToServerSynchronizationStatus.ReleaseSynchronization();
                }
            }
        }

		/// <summary>
		/// For Navireo and Subiekt the order is written into the ERP through OrderAdd, using the
		/// ERP user, password, system name and connection string. For Nexo only the "empty" success
		/// envelope is returned.
		/// </summary>
		public string sendOrderPacket(Hashtable vrlTable)
		{
            string responseString = string.Empty;
 
			using (var vrConnection = new SqlConnection(ConnectionString))
			{
                if (ERPSystem == "Navireo" || ERPSystem == "Subiekt")
                {
                    try
                    {
                        vrConnection.Open();
                        responseString = Cl_eltaVio.OrderAdd(vrConnection, vrlTable, SferaUser, SferaPass, ERPSystem, ConnectionString);
                        return response(responseString);
                    }
                    catch (Exception ex)
                    {
                        // The error data comes from the exception's "synchronized" entry, inserted
                        // raw. When that entry is absent, Convert.ToString returns an empty string
                        // and the "exception" placeholder data is used.
                        return response(Convert.ToString(ex.Data["synchronized"]), ex);
                    }
                    finally
                    {
                        vrConnection.Close();
                        ClientToServerSynchronizationStatus.ReleaseSynchronization();
                    }
                }
                else if (ERPSystem == "Nexo")
                {
                    try
                    {
                        vrConnection.Open();
                        return response(responseString);
                    }
                    catch (Exception ex)
                    {
                        return response("\"not ok\"", ex);
                    }
                    finally
                    {
                        vrConnection.Close();
                        ClientToServerSynchronizationStatus.ReleaseSynchronization();
                    }
                }
			}
			return "";
		}
        #endregion

        #region Przyjmowanie dokumentów

        /// <summary>
        /// Always answers with a compressed error envelope, whatever the request contains.
        /// </summary>
        public string sendSavedPositionsPacket(Hashtable vrlTable)
        {
            return response("\"\"", "sendSavedPositionsPacket: Niestety, funkcjonalność z której próbujesz skorzystać jest obecnie niedostępna, jednak cały czas pracujemy nad jej wdrożeniem.");
        }
        #endregion

        #region Przyjmowanie dokumentów - rozrachunki

        /// <summary>
        /// Saves the settlement documents in the data list for the device and releases
        /// synchronization in finally.
        /// </summary>
        public string sendSettlementDocPacket(Hashtable vrlTable)
        {
            using (var vrConnection = new SqlConnection(ConnectionString))
            {
                try
                {
                    vrConnection.Open();
                    return response(Cl_eltaVio.DocumentSettlementAdd(vrConnection, (ArrayList)vrlTable["data"], Convert.ToString(vrlTable["deviceID"])));
                }
                catch (Exception ex)
                {
                    return response("\"not ok\"", ex);
                }
                finally
                {
                    vrConnection.Close();
                    ClientToServerSynchronizationStatus.ReleaseSynchronization();
                }
            }
        }

        #endregion
    }
}
