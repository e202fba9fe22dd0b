/*
 * Loads, saves and lists the data for the device/user settings window and for the user lists of
 * the report and target windows. Reading goes from GetDeviceInformation or GetUserInformations
 * into ReadUser, which runs one two-statement query and feeds every non-null column through
 * SetValue onto a ClE_DeviceUser. Saving goes through Save, which builds one SQL batch from the
 * same vrcParameters table, so the columns that are read and the columns that are written stay in
 * step. The Dictionaries region builds ClE_DictionaryObject lists for the window's pickers, tags
 * each entry with DicType and, for price levels and cash registers, puts three header entries
 * first. Every method opens its own connection from GetConnectionString, and the class keeps no
 * state between calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using telsaVan.Entity;
using telsaVan.Utilities;

namespace telsaVan.Business
{
    /// <summary>
    /// Dane okna ustawień urządzenia/użytkownika (W_DeviceUserItem) oraz lista użytkowników
    /// okien raportów i celów. Ustawienia użytkownika leżą w tb_mob_user (us_*) i w jego wierszu
    /// tb_mob_parameters (kolumny pa_*): te same nazwy usługa odczytuje dla urządzenia przez
    /// sp_mob_UserParametersList (006 ClM_Device.UserParametersGet); powiązanie urządzenia
    /// z użytkownikiem to tb_mob_device.de_us_id.
    /// </summary>
    class ClM_DeviceUserItem : Cl_Common
    {
        #region Settings

        /// <summary>
        /// Kolumny pa_* tb_mob_parameters i pola ClE_DeviceUser, z których są zapisywane. Wartości
        /// idą jako tekst, jak w ClM_Config.SaveProfiling ("True"/"False" dla pól logicznych).
        /// </summary>
        private static readonly Dictionary<string, Func<ClE_DeviceUser, string>> vrcParameters = new Dictionary<string, Func<ClE_DeviceUser, string>>
        {
            { "pa_pricelevels", x => Join(x.PriceLevels) },
            { "pa_settlements", x => Convert.ToString(x.Settlements) },
            { "pa_cubby", x => Convert.ToString(x.Cubby) },
            { "pa_buffer", x => Convert.ToString(x.Buffer) },
            { "pa_marginvalue", x => x.MarginValue.ToString(CultureInfo.InvariantCulture) },
            { "pa_canchangeprice", x => Convert.ToString(x.CanChangePrice) },
            { "pa_canchangesellingstrategy", x => Convert.ToString(x.CanChangeSellingStrategy) },
            { "pa_canseemargin", x => Convert.ToString(x.CanSeeMargin) },
            { "pa_paymentdate", x => Convert.ToString(x.CanChangePaymentDate) },
            { "pa_canchangediscount", x => Convert.ToString(x.CanChangeDiscount) },
            { "pa_ownwarehouse", x => Convert.ToString(x.WarehouseID) },
            { "pa_defaultsellingstrategy", x => Convert.ToString(x.DefaultSellingStrategy) },
            { "pa_maxdiscount", x => x.MaxDiscount },
            { "pa_buffersetnumber", x => Convert.ToString(x.SetNumberInBuffer) },
            { "pa_doctypes", x => x.Documents },
            { "pa_onetimeproduct", x => Convert.ToString(x.OneTimeProduct) },
            { "pa_bufferdelete", x => Convert.ToString(x.CanDeleteFromBuffer) },
            { "pa_cashmethod", x => Convert.ToString(x.CashMethod) },
            { "pa_phoneadd", x => Convert.ToString(x.PhonesAdd) },
            { "pa_phoneedit", x => Convert.ToString(x.PhonesEdit) },
            { "pa_settingspass", x => x.PassString },
            { "pa_customeredit", x => Convert.ToString(x.CustomerEdit) },
            { "pa_customeradd", x => Convert.ToString(x.CustomerAdd) },
            { "pa_attributesedit", x => Convert.ToString(x.CustomerAttrEdit) },
            { "pa_onetimecustomer", x => Convert.ToString(x.OneTimeCustomer) },
            { "pa_orderreservation", x => Convert.ToString(x.OrderReservation) },
            { "pa_customerpaymentsedit", x => Convert.ToString(x.CustomerPaymentEdit) },
            { "pa_defaultcash", x => Convert.ToString(x.DefaultCashRegister) },
            { "pa_offlinecash", x => Convert.ToString(x.OfflineCashReg) },
            { "pa_notsyncdocsaction", x => Convert.ToString(x.NotSyncDocAction) },
            { "pa_cardpayment", x => Convert.ToString(x.CardPayment) },
            { "pa_singlecustomer", x => Convert.ToString(x.SingleCustomerId) },
            { "pa_notsyncdocsexitaction", x => Convert.ToString(x.NotSyncDocsExitAction) },
            { "pa_canchangecalculationtype", x => Convert.ToString(x.CanChangeCalculationType) },
            { "pa_overwritevisittime", x => Convert.ToString(x.OverwriteVisitTime) },
            { "pa_appmodules", x => x.ApplicationModules },
            // Usługa nie czyta ich w kodzie (czytają je procedury bazy): zapisywane pod
            // nazwami kluczy domyślnych (pa_Margin, pa_AutoSettlements) i pól okna.
            { "pa_margin", x => Convert.ToString(x.MarginType) },
            { "pa_autosettlements", x => Convert.ToString(x.AutoSettlements) },
            { "pa_availablecash", x => Join(x.AvailableCashReg) },
            { "pa_onlinepricelevels", x => x.OnlinePriceLevels },
            { "pa_warehouses", x => Join(x.Warehouses) },
            { "pa_productprofiling", x => Join(x.ProductsProfiling) },
            { "pa_customerprofiling", x => Join(x.CustomersProfiling) },
            { "pa_payeddocuments", x => Convert.ToString(x.PayedDocuments) }
        };

        /// <summary>
        /// Turns an array into one comma-separated string, so {"1","3"} becomes "1,3"; a null array
        /// gives null, which Save sends as DBNull so that the column becomes NULL.
        /// </summary>
        private static string Join(Array vrpValues)
        {
            return vrpValues == null ? null : string.Join(",", vrpValues.Cast<object>());
        }

        /// <summary>
        /// Przepisuje kolumnę tb_mob_user lub tb_mob_parameters na pole ClE_DeviceUser.
        /// </summary>
        private static void SetValue(ClE_DeviceUser vrpInfo, string vrpName, object vrpValue)
        {
            // The column name picks the target field and its conversion; a name without a case is
            // ignored, so extra columns in a result set do no harm. A conversion throws on text it
            // cannot parse, for example "abc" for a bool field, and that stops ReadUser. List
            // columns are split on commas, which reverses Join: "2,5" becomes {"2","5"}.
            switch (vrpName)
            {
                case "us_name": vrpInfo.inMobUserName = Convert.ToString(vrpValue); break;
                case "us_uz_id": vrpInfo.SubiektUserId = Convert.ToInt32(vrpValue); break;
                case "us_prefix": vrpInfo.DocumentExtension = Convert.ToString(vrpValue); break;
                case "us_color": vrpInfo.Color = Convert.ToString(vrpValue); break;
                case "pa_pricelevels": vrpInfo.PriceLevels = Convert.ToString(vrpValue).Split(','); break;
                case "pa_settlements": vrpInfo.Settlements = Convert.ToInt16(vrpValue); break;
                case "pa_cubby": vrpInfo.Cubby = Convert.ToBoolean(vrpValue); break;
                case "pa_buffer": vrpInfo.Buffer = Convert.ToBoolean(vrpValue); break;
                // Invariant culture matches the invariant ToString used when saving, so "12.5"
                // reads back as 12.5 whatever the machine's decimal separator is.
                case "pa_marginvalue": vrpInfo.MarginValue = Convert.ToDecimal(vrpValue, CultureInfo.InvariantCulture); break;
                case "pa_canchangeprice": vrpInfo.CanChangePrice = Convert.ToInt16(vrpValue); break;
                case "pa_canchangesellingstrategy": vrpInfo.CanChangeSellingStrategy = Convert.ToBoolean(vrpValue); break;
                // Okno pokazuje ShowMargin, a zapisuje CanSeeMargin: oba z jednej kolumny.
                case "pa_canseemargin": vrpInfo.CanSeeMargin = vrpInfo.ShowMargin = Convert.ToBoolean(vrpValue); break;
                case "pa_paymentdate": vrpInfo.CanChangePaymentDate = Convert.ToBoolean(vrpValue); break;
                case "pa_canchangediscount": vrpInfo.CanChangeDiscount = Convert.ToBoolean(vrpValue); break;
                case "pa_ownwarehouse": vrpInfo.WarehouseID = Convert.ToInt32(vrpValue); break;
                case "pa_defaultsellingstrategy": vrpInfo.DefaultSellingStrategy = Convert.ToInt16(vrpValue); break;
                case "pa_maxdiscount": vrpInfo.MaxDiscount = Convert.ToString(vrpValue); break;
                case "pa_buffersetnumber": vrpInfo.SetNumberInBuffer = Convert.ToBoolean(vrpValue); break;
                case "pa_doctypes": vrpInfo.Documents = Convert.ToString(vrpValue); break;
                case "pa_onetimeproduct": vrpInfo.OneTimeProduct = Convert.ToBoolean(vrpValue); break;
                case "pa_bufferdelete": vrpInfo.CanDeleteFromBuffer = Convert.ToBoolean(vrpValue); break;
                case "pa_cashmethod": vrpInfo.CashMethod = Convert.ToBoolean(vrpValue); break;
                case "pa_phoneadd": vrpInfo.PhonesAdd = Convert.ToBoolean(vrpValue); break;
                case "pa_phoneedit": vrpInfo.PhonesEdit = Convert.ToBoolean(vrpValue); break;
                case "pa_settingspass": vrpInfo.PassString = Convert.ToString(vrpValue); break;
                case "pa_customeredit": vrpInfo.CustomerEdit = Convert.ToBoolean(vrpValue); break;
                case "pa_customeradd": vrpInfo.CustomerAdd = Convert.ToBoolean(vrpValue); break;
                case "pa_attributesedit": vrpInfo.CustomerAttrEdit = Convert.ToBoolean(vrpValue); break;
                case "pa_onetimecustomer": vrpInfo.OneTimeCustomer = Convert.ToBoolean(vrpValue); break;
                case "pa_orderreservation": vrpInfo.OrderReservation = Convert.ToInt16(vrpValue); break;
                case "pa_customerpaymentsedit": vrpInfo.CustomerPaymentEdit = Convert.ToBoolean(vrpValue); break;
                case "pa_defaultcash": vrpInfo.DefaultCashRegister = Convert.ToInt32(vrpValue); break;
                case "pa_offlinecash": vrpInfo.OfflineCashReg = Convert.ToInt32(vrpValue); break;
                case "pa_notsyncdocsaction": vrpInfo.NotSyncDocAction = Convert.ToInt16(vrpValue); break;
                case "pa_cardpayment": vrpInfo.CardPayment = Convert.ToBoolean(vrpValue); break;
                case "pa_singlecustomer": vrpInfo.SingleCustomerId = Convert.ToInt32(vrpValue); break;
                case "pa_notsyncdocsexitaction": vrpInfo.NotSyncDocsExitAction = Convert.ToInt16(vrpValue); break;
                case "pa_canchangecalculationtype": vrpInfo.CanChangeCalculationType = Convert.ToBoolean(vrpValue); break;
                case "pa_overwritevisittime": vrpInfo.OverwriteVisitTime = Convert.ToBoolean(vrpValue); break;
                case "pa_appmodules": vrpInfo.ApplicationModules = Convert.ToString(vrpValue); break;
                case "pa_margin": vrpInfo.MarginType = Convert.ToInt32(vrpValue); break;
                case "pa_autosettlements": vrpInfo.AutoSettlements = Convert.ToBoolean(vrpValue); break;
                case "pa_availablecash": vrpInfo.AvailableCashReg = Convert.ToString(vrpValue).Split(','); break;
                case "pa_onlinepricelevels": vrpInfo.OnlinePriceLevels = Convert.ToString(vrpValue); break;
                case "pa_warehouses": vrpInfo.Warehouses = Convert.ToString(vrpValue).Split(','); break;
                case "pa_productprofiling": vrpInfo.ProductsProfiling = Convert.ToString(vrpValue).Split(','); break;
                case "pa_customerprofiling": vrpInfo.CustomersProfiling = Convert.ToString(vrpValue).Split(','); break;
                case "pa_payeddocuments": vrpInfo.PayedDocuments = Convert.ToInt32(vrpValue); break;
            }
        }

        /// <summary>
        /// Wczytuje wiersz tb_mob_user i wiersz tb_mob_parameters użytkownika.
        /// </summary>
        private static void ReadUser(ClE_DeviceUser vrpInfo)
        {
            // One command runs two selects: first the tb_mob_user row, then the tb_mob_parameters
            // row with exactly the columns that are keys of vrcParameters, so adding a key there
            // also adds that column to this read.
            using (SqlConnection vrlConnection = new SqlConnection(GetConnectionString()))
            using (SqlCommand vrlCommand = new SqlCommand("select us_name, us_uz_id, us_prefix, us_color from tb_mob_user where us_id = @us_id; "
                + "select " + string.Join(", ", vrcParameters.Keys) + " from tb_mob_parameters where pa_us_id = @us_id", vrlConnection))
            {
                // Both statements share @us_id; an id with no rows leaves the object as its caller
                // created it.
                vrlCommand.Parameters.Add(new SqlParameter("@us_id", SqlDbType.Int) { Value = vrpInfo.inMobUserId });
                vrlConnection.Open();
                using (SqlDataReader vrlReader = vrlCommand.ExecuteReader())
                {
                    // The do/while walks both result sets in order: NextResult moves from the user
                    // row to the parameters row and returns false after the last set.
                    do
                    {
                        // Each non-null column of each row is applied by its name, and NULL
                        // columns are skipped, so the field keeps its earlier value, such as the
                        // empty AvailableCashReg set by the callers. If several rows came back,
                        // the values of the last row would win.
                        while (vrlReader.Read())
                            for (int i = 0; i < vrlReader.FieldCount; i++)
                                if (!vrlReader.IsDBNull(i))
                                    SetValue(vrpInfo, vrlReader.GetName(i), vrlReader.GetValue(i));
                    }
                    while (vrlReader.NextResult());
                }
            }
        }

        /// <summary>
        /// Ustawienia urządzenia: jego użytkownika (sp_mob_DeviceUserIdGet) i ustawienia tego użytkownika.
        /// </summary>
        internal static ClE_DeviceUser GetDeviceInformation(int vrpDeviceId)
        {
            // Okno przegląda AvailableCashReg także wtedy, gdy lista nie była zapisana.
            ClE_DeviceUser vrlInfo = new ClE_DeviceUser { DeviceId = vrpDeviceId, AvailableCashReg = new string[0] };
            // Any negative user id is raised to 0, so a device without a user reads nothing, and
            // Save later treats it as having no user.
            vrlInfo.inMobUserId = Math.Max(ClM_Privileges.GetDeviceUser(vrpDeviceId), 0);
            if (vrlInfo.inMobUserId > 0)
                ReadUser(vrlInfo);
            return vrlInfo;
        }

        /// <summary>
        /// Ustawienia użytkownika i jego urządzenie (sp_mob_DeviceUserIdGet).
        /// </summary>
        internal static ClE_DeviceUser GetUserInformations(int vrpUserId)
        {
            // Unlike GetDeviceInformation, this takes the user id as given and runs ReadUser
            // without checking it.
            ClE_DeviceUser vrlInfo = new ClE_DeviceUser { inMobUserId = vrpUserId, AvailableCashReg = new string[0] };
            // DeviceId is whatever GetUserDevice returns for this user; it is not clamped here.
            vrlInfo.DeviceId = ClM_Privileges.GetUserDevice(vrpUserId);
            ReadUser(vrlInfo);
            return vrlInfo;
        }

        /// <summary>
        /// Zapisuje w jednej partii: użytkownika (nowego lub istniejącego; nazwa zostaje, gdy nie
        /// podana), jego wiersz tb_mob_parameters i powiązanie z urządzeniem DeviceId (inne
        /// urządzenie użytkownika traci powiązanie). Bez użytkownika urządzenie zostaje bez
        /// powiązania. Zwraca identyfikator użytkownika.
        /// </summary>
        private static int Save(ClE_DeviceUser vrpInfo, bool vrpNewUser)
        {
            // The batch is built in up to three parts, each relying on the one before: the user
            // row, then its parameters row, then the device binding. All of them are sent in one
            // ExecuteNonQuery.
            string vrlSql = string.Empty;
            // vrlUser is true for a new user or for an existing id above 0. For example,
            // inMobUserId = 7 with vrpNewUser false takes the update path, while inMobUserId = 0
            // with vrpNewUser false sends only the device statements.
            bool vrlUser = vrpNewUser || vrpInfo.inMobUserId > 0;
            // A new user is inserted, and scope_identity stores its id in @us_id so that the later
            // statements in the batch use the new id. An existing user is updated instead, and
            // isnull keeps the stored name when @us_name is NULL.
            if (vrpNewUser)
                vrlSql = "insert into tb_mob_user (us_name, us_uz_id, us_prefix, us_color) values (@us_name, @us_uz_id, @us_prefix, @us_color); "
                    + "set @us_id = scope_identity(); ";
            else if (vrlUser)
                vrlSql = "update tb_mob_user set us_name = isnull(@us_name, us_name), us_uz_id = @us_uz_id, us_prefix = @us_prefix, us_color = @us_color where us_id = @us_id; ";
            // The parameters row is inserted first if it is missing, so the update that follows
            // always has a row to change. That update sets every vrcParameters key to the
            // parameter of the same name, for example pa_cubby = @pa_cubby.
            if (vrlUser)
                vrlSql += "if not exists (select 1 from tb_mob_parameters where pa_us_id = @us_id) insert into tb_mob_parameters (pa_us_id) values (@us_id); "
                    + "update tb_mob_parameters set " + string.Join(", ", vrcParameters.Keys.Select(x => x + " = @" + x)) + " where pa_us_id = @us_id; ";
            // The device statements run on every call. First, other devices bound to this user are
            // cleared; then device DeviceId is bound, so the user ends up with only this device.
            // When @us_id is NULL, the first update matches no rows because a comparison with NULL
            // is never true, and the second sets this device's de_us_id to NULL.
            vrlSql += "update tb_mob_device set de_us_id = null where de_us_id = @us_id and de_id <> @de_id; "
                + "update tb_mob_device set de_us_id = @us_id where de_id = @de_id";

            using (SqlConnection vrlConnection = new SqlConnection(GetConnectionString()))
            using (SqlCommand vrlCommand = new SqlCommand(vrlSql, vrlConnection))
            {
                // @us_id is InputOutput so that the id set by scope_identity inside the batch can
                // be read back after execution.
                SqlParameter vrlUserId = new SqlParameter("@us_id", SqlDbType.Int) { Direction = ParameterDirection.InputOutput };
                // The value is NULL when there is no user, and the device statements then unbind
                // the device.
                vrlUserId.Value = vrlUser ? (object)vrpInfo.inMobUserId : DBNull.Value;
                vrlCommand.Parameters.Add(vrlUserId);
                vrlCommand.Parameters.Add(new SqlParameter("@de_id", SqlDbType.Int) { Value = vrpInfo.DeviceId });
                if (vrlUser)
                {
                    // Null texts are sent as DBNull; for us_name this lets the update's isnull
                    // keep the stored name.
                    vrlCommand.Parameters.Add(new SqlParameter("@us_name", SqlDbType.VarChar) { Value = (object)vrpInfo.inMobUserName ?? DBNull.Value });
                    vrlCommand.Parameters.Add(new SqlParameter("@us_uz_id", SqlDbType.Int) { Value = vrpInfo.SubiektUserId });
                    vrlCommand.Parameters.Add(new SqlParameter("@us_prefix", SqlDbType.VarChar) { Value = (object)vrpInfo.DocumentExtension ?? DBNull.Value });
                    vrlCommand.Parameters.Add(new SqlParameter("@us_color", SqlDbType.VarChar) { Value = (object)vrpInfo.Color ?? DBNull.Value });
                    // There is one VarChar parameter for each vrcParameters key, holding the text
                    // its function builds from the object; a null text is sent as DBNull.
                    foreach (var vrlItem in vrcParameters)
                        vrlCommand.Parameters.Add(new SqlParameter("@" + vrlItem.Key, SqlDbType.VarChar) { Value = (object)vrlItem.Value(vrpInfo) ?? DBNull.Value });
                }
                vrlConnection.Open();
                vrlCommand.ExecuteNonQuery();
                // Returns the id held in @us_id: the new id after an insert, the given id after an
                // update, and 0 when there was no user. For example, a new user that
                // scope_identity numbers 15 returns 15.
                return vrlUserId.Value == DBNull.Value ? 0 : Convert.ToInt32(vrlUserId.Value);
            }
        }

        /// <summary>
        /// Okno urządzenia: ustawienia należą do użytkownika wybranego dla urządzenia DeviceId.
        /// </summary>
        internal static void SaveDevice(ClE_DeviceUser vrpInfo)
        {
            // This does the same save as SaveUser; the device binding follows from DeviceId inside
            // Save.
            Save(vrpInfo, false);
        }

        internal static void SaveUser(ClE_DeviceUser vrpInfo)
        {
            Save(vrpInfo, false);
        }

        internal static int SaveNewUser(ClE_DeviceUser vrpInfo)
        {
            return Save(vrpInfo, true);
        }

        /// <summary>
        /// Ustawienia domyślne nowego użytkownika: parametry programu (pa_prid = 28) po nazwie
        /// (pa_Buffer, pa_Cubby, pa_OrderReservation, pa_Margin, pa_AutoSettlements...).
        /// </summary>
        internal static Dictionary<string, string> DefaultsGet()
        {
            // The defaults are keyed by pa_nazwa. When a name repeats, the last row read wins;
            // rows with a NULL name are dropped, and a NULL value becomes an empty string through
            // Convert.ToString.
            Dictionary<string, string> vrlDefaults = new Dictionary<string, string>();
            using (SqlConnection vrlConnection = new SqlConnection(GetConnectionString()))
            using (SqlCommand vrlCommand = new SqlCommand("select pa_nazwa, pa_wartosc from tb_prm_parametr where pa_prid = 28", vrlConnection))
            {
                vrlConnection.Open();
                using (SqlDataReader vrlReader = vrlCommand.ExecuteReader())
                {
                    while (vrlReader.Read())
                        if (vrlReader["pa_nazwa"] != DBNull.Value)
                            vrlDefaults[Convert.ToString(vrlReader["pa_nazwa"])] = Convert.ToString(vrlReader["pa_wartosc"]);
                }
            }
            return vrlDefaults;
        }

        /// <summary>
        /// Czy urządzenie jest przypisane do użytkownika.
        /// </summary>
        internal static bool CheckDeviceBinding(int vrpDeviceId)
        {
            // Returns true only for an id above 0, so both 0 and negative results mean no binding.
            return ClM_Privileges.GetDeviceUser(vrpDeviceId) > 0;
        }

        /// <summary>
        /// Czy użytkownik jest przypisany do urządzenia.
        /// </summary>
        internal static bool CheckUserBinding(int vrpUserId)
        {
            // Uses the same rule as CheckDeviceBinding, seen from the user side.
            return ClM_Privileges.GetUserDevice(vrpUserId) > 0;
        }

        #endregion

        #region Dictionaries

        /// <summary>
        /// DicType wskazuje oknu listę, której nagłówek ("Wybrano x z y") odświeżyć.
        /// </summary>
        private static List<ClE_DictionaryObject> Tagged(string vrpDicType, List<ClE_DictionaryObject> vrpItems)
        {
            // Tags the items in place and returns the same list, so the caller's list instance is
            // changed as well.
            foreach (ClE_DictionaryObject vrlItem in vrpItems)
                vrlItem.DicType = vrpDicType;
            return vrpItems;
        }

        /// <summary>
        /// Trzy pozycje nagłówka ("liczba", "&lt;żaden&gt;", "&lt;wszystkie&gt;"), jak w listach ClM_Target.
        /// </summary>
        private static List<ClE_DictionaryObject> WithHeader(string vrpDicType, IEnumerable<ClE_DictionaryObject> vrpItems)
        {
            List<ClE_DictionaryObject> vrlList = new List<ClE_DictionaryObject>();
            // The three header entries come first, with ids -100, -99 and -98, and each header's
            // Curr points at this whole list so that it can see the other entries; the real items
            // start at index 3.
            vrlList.Add(new ClE_DictionaryObject { ObjectId = -100, PrimaryName = "liczba", Curr = vrlList });
            vrlList.Add(new ClE_DictionaryObject { ObjectId = -99, PrimaryName = "<żaden>", Curr = vrlList });
            vrlList.Add(new ClE_DictionaryObject { ObjectId = -98, PrimaryName = "<wszystkie>", Curr = vrlList });
            vrlList.AddRange(vrpItems);
            // Tagging covers the header entries as well as the items.
            return Tagged(vrpDicType, vrlList);
        }

        internal static List<ClE_DictionaryObject> GetWarehouses()
        {
            // Warehouses are tagged but get no header entries, unlike price levels and cash
            // registers.
            return Tagged("Warehouse", ClM_Target.WarehousesList());
        }

        /// <summary>
        /// Cechy kontrahentów (profilowanie kontrahentów).
        /// </summary>
        internal static List<ClE_DictionaryObject> GetCustomers()
        {
            return Tagged("Customer", ClM_Target.CustomerAttributesList());
        }

        /// <summary>
        /// Cechy towarów (profilowanie towarów).
        /// </summary>
        internal static List<ClE_DictionaryObject> GetProducts()
        {
            return Tagged("Product", ClM_Target.ProductAttributesList());
        }

        internal static List<ClE_DictionaryObject> GetSubiektUsers()
        {
            // Reads through ClM_Config with this class's connection string; the result is not
            // tagged.
            return ClM_Config.GetSubiektUsers(GetConnectionString());
        }

        internal static List<ClE_DictionaryObject> GetinMobilusUsers()
        {
            // Maps each user to an entry whose ObjectId is the user id and whose PrimaryName is
            // the user name.
            return ClM_Users.GetUsersList().Select(x => new ClE_DictionaryObject { ObjectId = x.UserId, PrimaryName = x.UserName }).ToList();
        }

        internal static List<ClE_DictionaryObject> GetDevices()
        {
            // The device GUID becomes the primary name and the device name becomes the secondary
            // one.
            return ClM_Devices.GetDevicesList().Select(x => new ClE_DictionaryObject { ObjectId = x.DeviceId, PrimaryName = x.DeviceGUID, SecondaryName = x.DeviceName }).ToList();
        }

        /// <summary>
        /// Poziomy cen systemu z konfiguracji (jak w UC_Config).
        /// </summary>
        private static List<ClE_DictionaryObject> PriceLevels()
        {
            // GetSystem decides which ClM_Config reader runs; any value other than "Nexo" uses
            // GetPriceLevels.
            return GetSystem() == "Nexo" ? ClM_Config.GetPriceLevelsNexo(GetConnectionString()) : ClM_Config.GetPriceLevels(GetConnectionString());
        }

        internal static List<ClE_DictionaryObject> GetPriceLevels()
        {
            // Both price lists come from PriceLevels and differ only in the DicType tag: "Price"
            // here and "OnlinePrice" in GetOnLinePriceLevels.
            return WithHeader("Price", PriceLevels());
        }

        internal static List<ClE_DictionaryObject> GetOnLinePriceLevels()
        {
            return WithHeader("OnlinePrice", PriceLevels());
        }

        /// <summary>
        /// Kasy z sp_mob_CashRegistersList (kolumny ks_*, jak w 006 ClM_CashRegister), bez
        /// urządzenia: wszystkie.
        /// </summary>
        internal static List<ClE_DictionaryObject> GetCashRegisters()
        {
            List<ClE_DictionaryObject> vrlCash = new List<ClE_DictionaryObject>();
            using (SqlConnection vrlConnection = new SqlConnection(GetConnectionString()))
            using (SqlCommand vrlCommand = new SqlCommand("sp_mob_CashRegistersList", vrlConnection) { CommandType = CommandType.StoredProcedure })
            {
                vrlCommand.Parameters.Add(new SqlParameter("@device_id", SqlDbType.VarChar) { Value = DBNull.Value });
                // @numberofrecords is given int.MaxValue, the largest value the Int parameter can
                // hold.
                vrlCommand.Parameters.Add(new SqlParameter("@numberofrecords", SqlDbType.Int) { Value = int.MaxValue });
                vrlConnection.Open();
                using (SqlDataReader vrlReader = vrlCommand.ExecuteReader())
                {
                    // Each row becomes an entry with ks_id as ObjectId, ks_nazwa as PrimaryName
                    // and ks_symbol as SecondaryName.
                    while (vrlReader.Read())
                        vrlCash.Add(new ClE_DictionaryObject
                        {
                            ObjectId = Convert.ToInt32(vrlReader["ks_id"]),
                            PrimaryName = Convert.ToString(vrlReader["ks_nazwa"]),
                            SecondaryName = Convert.ToString(vrlReader["ks_symbol"])
                        });
                }
            }
            // The header entries are added after reading, yet they come before the registers in
            // the returned list.
            return WithHeader("Cash", vrlCash);
        }

        /// <summary>
        /// Kontrahenci do wyboru jako jedyny kontrahent użytkownika (bez pozycji nagłówka).
        /// </summary>
        internal static List<ClE_DictionaryObject> GetSingleCustomers()
        {
            // Keeps only entries with ObjectId above -98, so the ids -100, -99 and -98 that
            // WithHeader gives its header entries are left out.
            return ClM_Target.CustomersList().Where(x => x.ObjectId > -98).ToList();
        }

        #endregion
    }
}
