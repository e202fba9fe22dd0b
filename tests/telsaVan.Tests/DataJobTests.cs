/*
 * Runs the admin panel's data-layer managers end to end against a TDS server that answers from
 * tab-separated text files in a temporary folder and logs every statement it receives as text. A
 * test writes the rows a procedure or query should return with Data, then calls Start, which
 * launches the server on that folder and writes the service configuration the managers take their
 * connection string from. Several tests rewrite a file after Start, and the next call sees the new
 * rows. Assertions check the returned entities and the logged calls through Call and Sent. Dispose
 * stops the server and removes every file the tests created.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using SqlServerStandIn;
using telsaVan;
using telsaVan.Business;
using telsaVan.Entity;
using telsaVan.Interface;
using Xunit;

namespace telsaVan.Tests
{
    /// <summary>
    /// The admin panel's data-layer jobs (011), through the SQL Server stand-in. The panel reads
    /// its connection string from inMobilusHostingService.exe.config beside the program, so each
    /// test writes one there; the tests run one at a time (one collection).
    /// </summary>
    [Collection("telsaVan config")]
    public class DataJobTests : IDisposable
    {
        /// <summary>
        /// A new folder name per instance; xUnit builds one instance per test, so no test sees
        /// another's data files.
        /// </summary>
        private readonly string mstr_Folder = Path.Combine(Path.GetTempPath(), "telsaVanTests_" + Guid.NewGuid().ToString("N"));
        // Joined as the panel joins it (Cl_Common): under Mono, BaseDirectory has no trailing slash.
        private readonly string mstr_Config = AppDomain.CurrentDomain.BaseDirectory + "inMobilusHostingService.exe.config";
        /// <summary>
        /// Stays null until Start runs, so Dispose must check it when a test fails early.
        /// </summary>
        private TdsServer mcl_Server;

        public DataJobTests()
        {
            Directory.CreateDirectory(mstr_Folder);
        }

        public void Dispose()
        {
            // Skipped when the test threw before Start.
            if (mcl_Server != null)
                mcl_Server.Dispose();
            // File.Delete does not throw for a missing file, so this is also safe in tests that
            // never copied the executable.
            File.Delete(mstr_Config);
            File.Delete(AppDomain.CurrentDomain.BaseDirectory + "inMobilusHostingService.exe");
            // Recursive, so the archive subfolder and its photos go too.
            Directory.Delete(mstr_Folder, true);
        }

        /// <summary>
        /// One file per procedure, named after it. The first line holds tab-separated name:type
        /// column headers and each later line is a row, with NULL standing for a database null. The
        /// tb_ files used further down also start with a -- line quoting the start of the statement
        /// they answer.
        /// </summary>
        private void Data(string vrpProcedure, params string[] vrpLines)
        {
            File.WriteAllLines(Path.Combine(mstr_Folder, vrpProcedure + ".txt"), vrpLines);
        }

        /// <summary>Starts the stand-in and points the service configuration at it.</summary>
        private void Start()
        {
            // Kept in the field so Call, Sent and Dispose can reach its log.
            mcl_Server = new TdsServer(mstr_Folder);
            mcl_Server.Start();
            // Written only after Start, because it embeds the running server's ConnectionString.
            File.WriteAllText(mstr_Config,
                "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><connectionStrings>" +
                "<add name=\"inMobilus.ConnectionString\" connectionString=\"" + mcl_Server.ConnectionString + "\" providerName=\"System.Data.SqlClient\" />" +
                "</connectionStrings></configuration>");
        }

        /// <summary>
        /// Single throws unless exactly one logged call starts with the name, so it also checks
        /// that the procedure ran once.
        /// </summary>
        private string Call(string vrpProcedure)
        {
            return mcl_Server.Calls.Single(x => x.StartsWith(vrpProcedure));
        }

        [Fact]
        public void MessagesListReadsEachMessage()
        {
            // The second row has a NULL read date and a zero read flag. The asserts check row
            // order, the datetime column, the joined user name and the smallint flag.
            Data("sp_mob_ConfMessagesList", "ms_id:int\tms_us_id:int\tms_text:nvarchar\tms_read:smallint\tms_date:datetime\tms_dateread:datetime\tus_name:nvarchar",
                "1\t5\tDostawa jutro\t1\t2026-03-01 08:00:00\t2026-03-01 09:30:00\tJan",
                "2\t6\tNowy cennik\t0\t2026-03-02 10:00:00\tNULL\tOla");
            Start();

            List<ClE_Message> lcl_Messages = ClM_Messages.GetMessages();

            Assert.Equal(new[] { "Dostawa jutro", "Nowy cennik" }, lcl_Messages.Select(x => x.MessageText));
            Assert.Equal(new DateTime(2026, 3, 1, 9, 30, 0), lcl_Messages[0].ReadDate);
            Assert.Equal("Ola", lcl_Messages[1].UserName);
            Assert.Equal(0, lcl_Messages[1].Read);
        }

        [Fact]
        public void MessageIsSentToEachTickedRecipientButNone()
        {
            Start();
            // Four entries: -99 and 5 and 7 ticked, 6 not. Only 5 and 7 may be sent, so -99 is
            // dropped even though it is ticked.
            List<ClE_DictionaryObject> lcl_Recipients = new List<ClE_DictionaryObject>
            {
                new ClE_DictionaryObject { ObjectId = -99, IsUsed = true },
                new ClE_DictionaryObject { ObjectId = 5, IsUsed = true },
                new ClE_DictionaryObject { ObjectId = 6, IsUsed = false },
                new ClE_DictionaryObject { ObjectId = 7, IsUsed = true }
            };

            ClM_Message.SendMessage("Zebranie", lcl_Recipients, "12:00", 3);

            // The log keeps call order, so index 0 is the first recipient sent.
            string[] lca_Sent = mcl_Server.Calls.Where(x => x.StartsWith("sp_mob_ConfMessageSend")).ToArray();
            Assert.Equal(2, lca_Sent.Length);
            Assert.Contains("@us_id=5", lca_Sent[0]);
            Assert.Contains("@us_id=7", lca_Sent[1]);
            Assert.Contains("@message=Zebranie", lca_Sent[1]);
        }

        [Fact]
        public void LocationsListKeepsPointsWithAndWithoutDocuments()
        {
            // The second point has no document, so both NULL columns must come back as null, not
            // as a missing row.
            Data("sp_mob_ConfLocationsList", "ul_us_id:int\tul_longtitude:decimal\tul_latitude:decimal\tul_timestamp:bigint\tus_name:nvarchar\tdok_NrPelny:nvarchar\tdok_Id:int\tus_color:varchar",
                "5\t21.012300\t52.229700\t1770000000\tJan\tFS 1/2026\t41\t255,0,128,0",
                "5\t21.100000\t52.300000\t1770000600\tJan\tNULL\tNULL\t255,0,128,0");
            Start();

            // The user list is passed as text and reaches the procedure as @users=5.
            List<ClE_Location> lcl_Locations = ClM_Locations.GetLocations(1769990000, 1770010000, "5", 0);

            Assert.Equal(2, lcl_Locations.Count);
            // 21.012300 from the file equals 21.0123m because decimal equality ignores trailing
            // zeros.
            Assert.Equal(21.0123m, lcl_Locations[0].Longtitude);
            Assert.Equal("FS 1/2026", lcl_Locations[0].DocumentNumber);
            Assert.Null(lcl_Locations[1].DocumentNumber);
            Assert.Contains("@users=5", Call("sp_mob_ConfLocationsList"));
        }

        [Fact]
        public void LicencesReadGivesNullWhenNoneIsStored()
        {
            Start();

            // There is no data file for the licence procedure, so it returns no row, and the read
            // passes @licence=NULL.
            Assert.Null(ClM_Licences.GetLicence());
            Assert.Contains("@licence=NULL", Call("sp_mob_LicenceManipulation"));
        }

        [Fact]
        public void DashboardCountsUsersAndDevicesApart()
        {
            // Every count differs, so swapping user and device columns would fail. photoSize is
            // 5767168 bytes, which is 5.5 × 1048576, the 5.50 expected below.
            Data("sp_mob_ConfDashboadInformationsGet", "activeDevice:int\tinactiveDevice:int\twaitingDevice:int\tactiveUsers:int\tinactiveUsers:int\tbufferCount:int\tphotoSize:bigint",
                "4\t1\t2\t3\t7\t9\t5767168");
            Start();
            // The dashboard shows the version of the service program beside it.
            File.Copy(typeof(ClM_Dashboard).Assembly.Location, AppDomain.CurrentDomain.BaseDirectory + "inMobilusHostingService.exe", true);

            // Reads the version of the executable copied above; Dispose deletes it.
            ClE_Dashboard lcl_Info = ClM_Dashboard.GetInformations();

            Assert.Equal(3, lcl_Info.ActiveUsers);
            Assert.Equal(7, lcl_Info.InActiveUsers);
            Assert.Equal(4, lcl_Info.ActiveDevices);
            Assert.Equal(5.50m, lcl_Info.PhotoSize);
        }

        /// <summary>The parameters of the logged statement that holds the given text, by name.</summary>
        private Dictionary<string, string> Sent(string vrpStatement)
        {
            // Matches with Contains because these statements are SQL text, not procedure names;
            // Single still demands exactly one.
            string lcs_Line = mcl_Server.Calls.Single(x => x.Contains(vrpStatement));
            // Each @name= takes the shortest text up to the next ", @name=" or the line end, so
            // values holding commas survive. For example "@de_id=2, @pa_warehouses=1,4" gives
            // de_id 2 and pa_warehouses 1,4. A repeated name would make ToDictionary throw.
            return Regex.Matches(lcs_Line, @"@(\w+)=(.*?)(?=, @\w+=|$)").Cast<Match>().ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value);
        }

        [Fact]
        public void DeviceSettingsSavedAreTheOnesTheServerReadsBack()
        {
            // Device 2's user is 8.
            Data("sp_mob_DeviceUserIdGet", "id:int", "8");
            Start();

            // Resolves user 8 through sp_mob_DeviceUserIdGet, then queries that user's row with
            // @us_id=8.
            ClE_DeviceUser lcl_Device = ClM_DeviceUserItem.GetDeviceInformation(2);
            lcl_Device.SubiektUserId = 3;
            lcl_Device.DocumentExtension = "AB";
            lcl_Device.CashMethod = true;
            lcl_Device.Documents = "ZK,FS,";
            lcl_Device.SettingsPass = "tajne";
            lcl_Device.Warehouses = new[] { "1", "4" };
            // Issues the update whose parameters Sent parses below, and fills inMobUserId with the
            // resolved user.
            ClM_DeviceUserItem.SaveDevice(lcl_Device);

            Assert.Equal(8, lcl_Device.inMobUserId);
            Assert.Contains("@us_id=8", mcl_Server.Calls.Single(x => x.StartsWith("select us_name")));
            Dictionary<string, string> lcd_Sent = Sent("update tb_mob_parameters set");
            Assert.Equal("2", lcd_Sent["de_id"]);
            // The warehouse array is joined with commas into one parameter.
            Assert.Equal("1,4", lcd_Sent["pa_warehouses"]);
            // The device reads its user's row of tb_mob_user and tb_mob_parameters through sp_mob_UserParametersList.
            Data("sp_mob_UserParametersList", new[] { "table:varchar\tname:varchar\tvalue:varchar",
                "tb_mob_user\tus_uz_id\t" + lcd_Sent["us_uz_id"], "tb_mob_user\tus_prefix\t" + lcd_Sent["us_prefix"] }
                .Concat(lcd_Sent.Where(x => x.Key.StartsWith("pa_")).Select(x => "tb_mob_parameters\t" + x.Key + "\t" + x.Value)).ToArray());
            // The device-side reader takes an open connection, so the test opens its own to the
            // same server. It reads rows built from exactly what SaveDevice sent, which makes this
            // a round trip from panel to device.
            using (SqlConnection lcl_Connection = new SqlConnection(mcl_Server.ConnectionString))
            {
                lcl_Connection.Open();
                // The reader returns JSON text; the settings sit in its "params" object.
                Hashtable lht_Params = (Hashtable)((Hashtable)JSON.JSON.JsonDecode(eltaVio.Cl_eltaVio.UserParametersGet(lcl_Connection, "DEV2", 2, "1.0")))["params"];
                // 3 was set only as SubiektUserId and was sent as us_uz_id, so it reaches the
                // device as userID.
                Assert.Equal(3, Convert.ToInt32(lht_Params["userID"]));
                Assert.Equal("AB", lht_Params["docPrefix"]);
                // CashMethod true arrives as 1.
                Assert.Equal(1, Convert.ToInt32(lht_Params["allowCashMethod"]));
                Assert.Equal("ZK,FS,", lht_Params["docTypes"]);
                Assert.Equal("tajne", lht_Params["settingsPass"]);
            }
            // The panel reads the saved rows back through its own loader.
            string[] lca_Columns = lcd_Sent.Keys.Where(x => x.StartsWith("pa_")).ToArray();
            // Answers the panel's user query with the saved us_uz_id and prefix.
            Data("tb_mob_user", "-- select us_name, us_uz_id, us_prefix, us_color from tb_mob_user where us_id", "us_uz_id:int\tus_prefix:varchar", lcd_Sent["us_uz_id"] + "\tAB");
            // One varchar column for each pa_ parameter that was sent, holding the sent values.
            Data("tb_mob_parameters", "-- from tb_mob_parameters where pa_us_id", string.Join("\t", lca_Columns.Select(x => x + ":varchar")), string.Join("\t", lca_Columns.Select(x => lcd_Sent[x])));
            // A second load now reads the rows written above, so every field must match what was
            // set before saving.
            ClE_DeviceUser lcl_Loaded = ClM_DeviceUserItem.GetDeviceInformation(2);
            Assert.Equal(new object[] { 3, "AB", true, "ZK,FS,", "tajne" }, new object[] { lcl_Loaded.SubiektUserId, lcl_Loaded.DocumentExtension, lcl_Loaded.CashMethod, lcl_Loaded.Documents, lcl_Loaded.SettingsPass });
            Assert.Equal(new[] { "1", "4" }, lcl_Loaded.Warehouses);
        }

        [Fact]
        public void UserSettingsAreLoadedWithTheirDeviceAndADeviceWithoutUserIsOnlyUnbound()
        {
            // User 8's device is 2.
            Data("sp_mob_DeviceUserIdGet", "id:int", "2");
            Start();

            // Looks up user to device with @type=0, the reverse of CheckDeviceBinding's @type=1.
            ClE_DeviceUser lcl_User = ClM_DeviceUserItem.GetUserInformations(8);
            // A device with no user only updates tb_mob_device, with us_id sent as NULL.
            ClM_DeviceUserItem.SaveDevice(new ClE_DeviceUser { DeviceId = 5 });

            Assert.Equal(2, lcl_User.DeviceId);
            Assert.NotNull(lcl_User.AvailableCashReg);
            Assert.Contains("@id=8, @type=0", Call("sp_mob_DeviceUserIdGet"));
            string lcs_Saved = mcl_Server.Calls.Single(x => x.Contains("update tb_mob_device"));
            Assert.DoesNotContain("tb_mob_parameters", lcs_Saved);
            Assert.EndsWith("@us_id=NULL, @de_id=5", lcs_Saved);

            // A user whose device is NULL has none.
            Data("sp_mob_DeviceUserIdGet", "id:int", "NULL");
            // A NULL id from the procedure gives DeviceId 0.
            Assert.Equal(0, ClM_DeviceUserItem.GetUserInformations(9).DeviceId);
        }

        [Fact]
        public void NewUserIsInsertedWithItsSettingsAndDevice()
        {
            // The default settings come as name/value rows; pa_Buffer is "True".
            Data("tb_prm_parametr", "-- select pa_nazwa, pa_wartosc from tb_prm_parametr where pa_prid = 28", "pa_nazwa:varchar\tpa_wartosc:varchar", "pa_Buffer\tTrue");
            Start();

            // The window takes a new user's settings from the program's defaults.
            bool lcb_Buffer = Convert.ToBoolean(ClM_DeviceUserItem.DefaultsGet()["pa_Buffer"]);
            // The default is converted to bool before saving, so the test covers the same path a
            // new user takes.
            ClM_DeviceUserItem.SaveNewUser(new ClE_DeviceUser { inMobUserName = "Ola", DeviceId = 5, Buffer = lcb_Buffer });

            Dictionary<string, string> lcd_Sent = Sent("insert into tb_mob_user");
            Assert.Equal("Ola", lcd_Sent["us_name"]);
            Assert.Equal("5", lcd_Sent["de_id"]);
            // The saved parameter name is lower-case pa_buffer, and true is sent as "True".
            Assert.Equal("True", lcd_Sent["pa_buffer"]);
        }

        [Fact]
        public void DeviceBindingIsCheckedThroughItsUser()
        {
            Start();
            // No data file yet, so no user is found and the device counts as unbound.
            Assert.False(ClM_DeviceUserItem.CheckDeviceBinding(2));
            Data("sp_mob_DeviceUserIdGet", "id:int", "8");

            Assert.True(ClM_DeviceUserItem.CheckDeviceBinding(2));
            // Last, because CheckDeviceBinding has now been called twice.
            Assert.Contains("@id=2, @type=1", mcl_Server.Calls.Last());
        }

        /// <summary>
        /// A minimal view for ClM_EditReport, which reads the report from these properties and
        /// writes loaded values back into them.
        /// </summary>
        private sealed class ClT_ReportView : I_AddOrEditReport
        {
            public string ReportName { get; set; }
            public string Sql { get; set; }
            public int PatternType { get; set; }
            public string XKey { get; set; }
            public string XLabel { get; set; }
            public string ReportFilter { get; set; }
            public string ReportValue { get; set; }
            /// <summary>
            /// Always 0, so SaveReportToDatabase gets its id as an argument.
            /// </summary>
            public int ReportID { get { return 0; } }
        }

        [Fact]
        public void ReportIsSavedAndLoaded()
        {
            // Type 3 is a chart, so the X axis columns must be read too.
            Data("sp_mob_ReportGet", "rp_name:nvarchar\trp_sql:nvarchar\trp_type:int\trp_x:varchar\trp_xname:nvarchar",
                "Sprzedaż\tselect 1\t3\tmonth\tMiesiąc");
            Start();
            ClT_ReportView lcl_View = new ClT_ReportView { ReportName = "Top", Sql = "select 2", PatternType = 1 };
            ClM_EditReport lcl_Report = new ClM_EditReport(lcl_View);

            // sp_mob_ReportSave has no data file, and the id passed in, 12, is what comes back.
            int lci_Id = lcl_Report.SaveReportToDatabase(12, 1);
            // Overwrites the view's properties with the stored row, replacing "Top" and type 1.
            lcl_Report.GetReportFromDataBase(12);

            Assert.Equal(12, lci_Id);
            Assert.Contains("@rp_name=Top", Call("sp_mob_ReportSave"));
            Assert.Equal("Sprzedaż", lcl_View.ReportName);
            Assert.Equal(3, lcl_View.PatternType);
            // A chart report (type 3 or 4) also reads its X axis.
            Assert.Equal("Miesiąc", lcl_View.XLabel);

            // The query checked before saving gets a date the server reads under any culture.
            CultureInfo lcc_Culture = Thread.CurrentThread.CurrentCulture;
            // pl-PL formats dates in its own pattern, so the test catches a date written with the
            // current culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("pl-PL");
            try
            {
                lcl_View.Sql = "select {{od}}";
                // A DAT filter replaces {{od}} with a quoted ISO-style timestamp; its value is not
                // set, so only the shape is checked.
                string lcs_Sql = lcl_Report.PrepareSqlStatement(new[] { new ClE_ReportFilter { Type = "DAT", Key = "od" } });
                Assert.Matches(@"^select '\d{4}-\d\d-\d\dT\d\d:\d\d:\d\d'$", lcs_Sql);
            }
            finally
            {
                // Restored so later tests on this thread keep their culture.
                Thread.CurrentThread.CurrentCulture = lcc_Culture;
            }
        }

        [Fact]
        public void PhotosAreArchivedToFilesAndTheirVisitNoted()
        {
            // One visit, id 4, whose subject becomes part of the photo file name.
            Data("sp_mob_ArchiveVisitsGet", "zd_Id:int\tzd_Poczatek:datetime\tzd_Temat:nvarchar", "4\t2026-03-15 10:30:00\tWizyta");
            // The first description holds no photo.
            Data("sp_mob_VisitDescriptionGet", "desc:nvarchar", "<dalnotia><fieldset><p>Bez zdjec</p></fieldset></dalnotia>");
            Start();
            string lcs_Archive = Path.Combine(mstr_Folder, "archiwum");
            Directory.CreateDirectory(lcs_Archive);
            // Saved here and restored in finally.
            CultureInfo lcc_Culture = Thread.CurrentThread.CurrentCulture;
            // A culture whose dates hold slashes.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            try
            {
                // A visit without photos keeps its description.
                ClM_PhotoArchive.ArchivePhotos(lcs_Archive, new DateTime(2026, 4, 1), false);
                // The description is written back unchanged.
                Assert.EndsWith("@desc=<dalnotia><fieldset><p>Bez zdjec</p></fieldset></dalnotia>", Call("sp_mob_VisitDescriptionSave"));

                // A photo without a caption is saved in the folder, and the visit gets the note.
                Data("sp_mob_VisitDescriptionGet", "desc:nvarchar", "<dalnotia><fieldset><photo><img src=\"data:image/jpg;base64,iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==\"></photo></fieldset></dalnotia>");
                // The description now holds one uncaptioned image, so a file must appear and the
                // text must change.
                ClM_PhotoArchive.ArchivePhotos(lcs_Archive, new DateTime(2026, 4, 1), false);
                // The name ends with the photo's index 1, the subject and an empty caption. A date
                // formatted with slashes would break the file name.
                Assert.Single(Directory.GetFiles(lcs_Archive, "*_1_Wizyta_.jpg"));
                // Last, because this is the second description save in the test.
                Assert.Contains("Zarchiwizowano", mcl_Server.Calls.Last(x => x.StartsWith("sp_mob_VisitDescriptionSave")));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = lcc_Culture;
            }
        }

        [Fact]
        public void TargetIsSavedAndLoaded()
        {
            // Warehouses and unit are NULL, and the description differs from the one saved, so the
            // loaded values must come from the server and not from the saved object.
            Data("sp_mob_TargetGet", "st_id:int\tst_name:nvarchar\tst_description:nvarchar\tst_productsType:smallint\tst_products:varchar\tst_warehouseType:smallint\tst_warehouses:varchar\tst_customerType:smallint\tst_customers:varchar\tst_dateFrom:datetime\tst_dateTo:datetime\tst_amountType:smallint\tst_amount:decimal\tst_amountType2:int\tst_docTypes:varchar\tst_amountUM:varchar",
                "5\tMarzec\tCel miesięczny\t2\t10,11\t1\tNULL\t3\t7\t2026-03-01 00:00:00\t2026-03-31 00:00:00\t2\t15000.50\t1\tFS,PA\tNULL");
            Start();
            ClE_Target lcl_Target = new ClE_Target
            {
                Id = 5, Name = "Marzec", Desc = "Cel", ProductsType = 2, Products = "10,11", WarehouseType = 1, Warehouses = "",
                CustomersType = 1, Customers = "", DateFrom = new DateTime(2026, 3, 1), DateTo = new DateTime(2026, 3, 31),
                AmountType = 2, Amount = 15000.5m, AmountType2 = 1, DocTypes = "FS,PA", UM = ""
            };

            // Saves with @st_id, while the read below passes @stId.
            ClM_Target.TargetSave(lcl_Target);
            ClE_Target lcl_Loaded = ClM_Target.TargetGet(5);

            string lcs_Saved = Call("sp_mob_TargetSave");
            Assert.Contains("@st_id=5", lcs_Saved);
            Assert.Contains("@st_products=10,11", lcs_Saved);
            Assert.Contains("@stId=5", Call("sp_mob_TargetGet"));
            Assert.Equal("Cel miesięczny", lcl_Loaded.Desc);
            Assert.Equal((short)2, lcl_Loaded.ProductsType);
            // An empty string was saved, but the NULL column loads as null.
            Assert.Null(lcl_Loaded.Warehouses);
            // Parsed from the decimal text 15000.50.
            Assert.Equal(15000.50m, lcl_Loaded.Amount);
            Assert.Equal(new DateTime(2026, 3, 31), lcl_Loaded.DateTo);
        }
    }
}
