using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using telsaVan.Entity;

namespace telsaVan.Business
{
    /// <summary>
    /// Dane okna ustawień urządzenia/użytkownika (W_DeviceUserItem): odczyt i zapis ustawień
    /// użytkownika mobilnego oraz słowniki do wyboru. Ustawienia są parami nazwa/wartość
    /// (klucze pa_*), tymi samymi, które usługa odczytuje przy synchronizacji urządzenia.
    /// </summary>
    class ClM_DeviceUserItem : Utilities.Cl_Common
    {
        #region Ustawienia

        /// <summary>
        /// Klucze pa_* i pola ClE_DeviceUser, które je niosą.
        /// </summary>
        private static readonly Dictionary<string, Func<ClE_DeviceUser, string>> vrcGetters = new Dictionary<string, Func<ClE_DeviceUser, string>>
        {
            { "pa_pricelevels", x => Join(x.PriceLevels) },
            { "pa_settlements", x => Convert.ToString(x.Settlements) },
            { "pa_cubby", x => Convert.ToString(x.Cubby) },
            { "pa_buffer", x => Convert.ToString(x.Buffer) },
            { "pa_marginvalue", x => Convert.ToString(x.MarginValue, System.Globalization.CultureInfo.InvariantCulture) },
            { "pa_margintype", x => Convert.ToString(x.MarginType) },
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
            { "pa_availablecash", x => Join(x.AvailableCashReg) },
            { "pa_autosettlements", x => Convert.ToString(x.AutoSettlements) },
            { "pa_notsyncdocsaction", x => Convert.ToString(x.NotSyncDocAction) },
            { "pa_cardpayment", x => Convert.ToString(x.CardPayment) },
            { "pa_singlecustomer", x => Convert.ToString(x.SingleCustomerId) },
            { "pa_notsyncdocsexitaction", x => Convert.ToString(x.NotSyncDocsExitAction) },
            { "pa_canchangecalculationtype", x => Convert.ToString(x.CanChangeCalculationType) },
            { "pa_overwritevisittime", x => Convert.ToString(x.OverwriteVisitTime) },
            { "pa_appmodules", x => x.ApplicationModules },
            { "pa_onlinepricelevels", x => x.OnlinePriceLevels },
            { "pa_warehouses", x => Join(x.Warehouses) },
            { "pa_productprofiling", x => Join(x.ProductsProfiling) },
            { "pa_customerprofiling", x => Join(x.CustomersProfiling) },
            { "pa_color", x => x.Color },
            { "pa_showmargin", x => Convert.ToString(x.ShowMargin) }
        };

        private static string Join(Array vrpValues)
        {
            return vrpValues == null ? null : string.Join(",", vrpValues.Cast<object>());
        }

        private static string[] Split(string vrpValue)
        {
            return string.IsNullOrEmpty(vrpValue) ? null : vrpValue.Split(',');
        }

        /// <summary>
        /// Przepisuje jedną parę nazwa/wartość na pole ClE_DeviceUser.
        /// </summary>
        private static void SetValue(ClE_DeviceUser vrpInfo, string vrpName, string vrpValue)
        {
            switch (vrpName)
            {
                case "de_id": vrpInfo.DeviceId = Convert.ToInt32(vrpValue); break;
                case "de_deviceid": vrpInfo.DeviceGUID = vrpValue; break;
                case "de_name": vrpInfo.DeviceName = vrpValue; break;
                case "us_id": vrpInfo.inMobUserId = Convert.ToInt32(vrpValue); break;
                case "us_name": vrpInfo.inMobUserName = vrpValue; break;
                case "us_uz_id": vrpInfo.SubiektUserId = Convert.ToInt32(vrpValue); break;
                case "us_prefix": vrpInfo.DocumentExtension = vrpValue; break;
                case "uz_name": vrpInfo.SubiektUser = vrpValue; break;
                case "pa_pricelevels": vrpInfo.PriceLevels = Split(vrpValue); break;
                case "pa_settlements": vrpInfo.Settlements = Convert.ToInt16(vrpValue); break;
                case "pa_cubby": vrpInfo.Cubby = Convert.ToBoolean(vrpValue); break;
                case "pa_buffer": vrpInfo.Buffer = Convert.ToBoolean(vrpValue); break;
                case "pa_marginvalue": vrpInfo.MarginValue = Convert.ToDecimal(vrpValue, System.Globalization.CultureInfo.InvariantCulture); break;
                case "pa_margintype": vrpInfo.MarginType = Convert.ToInt32(vrpValue); break;
                case "pa_canchangeprice": vrpInfo.CanChangePrice = Convert.ToInt16(vrpValue); break;
                case "pa_canchangesellingstrategy": vrpInfo.CanChangeSellingStrategy = Convert.ToBoolean(vrpValue); break;
                case "pa_canseemargin": vrpInfo.CanSeeMargin = Convert.ToBoolean(vrpValue); break;
                case "pa_paymentdate": vrpInfo.CanChangePaymentDate = Convert.ToBoolean(vrpValue); break;
                case "pa_canchangediscount": vrpInfo.CanChangeDiscount = Convert.ToBoolean(vrpValue); break;
                case "pa_ownwarehouse": vrpInfo.WarehouseID = Convert.ToInt32(vrpValue); break;
                case "pa_defaultsellingstrategy": vrpInfo.DefaultSellingStrategy = Convert.ToInt16(vrpValue); break;
                case "pa_maxdiscount": vrpInfo.MaxDiscount = vrpValue; break;
                case "pa_buffersetnumber": vrpInfo.SetNumberInBuffer = Convert.ToBoolean(vrpValue); break;
                case "pa_doctypes": vrpInfo.Documents = vrpValue; break;
                case "pa_onetimeproduct": vrpInfo.OneTimeProduct = Convert.ToBoolean(vrpValue); break;
                case "pa_bufferdelete": vrpInfo.CanDeleteFromBuffer = Convert.ToBoolean(vrpValue); break;
                case "pa_cashmethod": vrpInfo.CashMethod = Convert.ToBoolean(vrpValue); break;
                case "pa_phoneadd": vrpInfo.PhonesAdd = Convert.ToBoolean(vrpValue); break;
                case "pa_phoneedit": vrpInfo.PhonesEdit = Convert.ToBoolean(vrpValue); break;
                case "pa_settingspass": vrpInfo.PassString = vrpValue; break;
                case "pa_customeredit": vrpInfo.CustomerEdit = Convert.ToBoolean(vrpValue); break;
                case "pa_customeradd": vrpInfo.CustomerAdd = Convert.ToBoolean(vrpValue); break;
                case "pa_attributesedit": vrpInfo.CustomerAttrEdit = Convert.ToBoolean(vrpValue); break;
                case "pa_onetimecustomer": vrpInfo.OneTimeCustomer = Convert.ToBoolean(vrpValue); break;
                case "pa_orderreservation": vrpInfo.OrderReservation = Convert.ToInt16(vrpValue); break;
                case "pa_customerpaymentsedit": vrpInfo.CustomerPaymentEdit = Convert.ToBoolean(vrpValue); break;
                case "pa_defaultcash": vrpInfo.DefaultCashRegister = Convert.ToInt32(vrpValue); break;
                case "pa_offlinecash": vrpInfo.OfflineCashReg = Convert.ToInt32(vrpValue); break;
                case "pa_availablecash": vrpInfo.AvailableCashReg = vrpValue.Split(','); break;
                case "pa_autosettlements": vrpInfo.AutoSettlements = Convert.ToBoolean(vrpValue); break;
                case "pa_notsyncdocsaction": vrpInfo.NotSyncDocAction = Convert.ToInt16(vrpValue); break;
                case "pa_cardpayment": vrpInfo.CardPayment = Convert.ToBoolean(vrpValue); break;
                case "pa_singlecustomer": vrpInfo.SingleCustomerId = Convert.ToInt32(vrpValue); break;
                case "pa_notsyncdocsexitaction": vrpInfo.NotSyncDocsExitAction = Convert.ToInt16(vrpValue); break;
                case "pa_canchangecalculationtype": vrpInfo.CanChangeCalculationType = Convert.ToBoolean(vrpValue); break;
                case "pa_overwritevisittime": vrpInfo.OverwriteVisitTime = Convert.ToBoolean(vrpValue); break;
                case "pa_appmodules": vrpInfo.ApplicationModules = vrpValue; break;
                case "pa_onlinepricelevels": vrpInfo.OnlinePriceLevels = vrpValue; break;
                case "pa_warehouses": vrpInfo.Warehouses = Split(vrpValue); break;
                case "pa_productprofiling": vrpInfo.ProductsProfiling = Split(vrpValue); break;
                case "pa_customerprofiling": vrpInfo.CustomersProfiling = Split(vrpValue); break;
                case "pa_color": vrpInfo.Color = vrpValue; break;
                case "pa_showmargin": vrpInfo.ShowMargin = Convert.ToBoolean(vrpValue); break;
            }
        }

        /// <summary>
        /// Odczyt ustawień: urządzenia (i jego użytkownika) albo użytkownika (i jego urządzenia).
        /// Wiersze name/value; pusta wartość zostawia domyślną wartość pola.
        /// </summary>
        private static ClE_DeviceUser GetSettings(int? vrpDeviceId, int? vrpUserId)
        {
            ClE_DeviceUser vrlInfo = new ClE_DeviceUser();
            // Bez zapisanej listy kas okno i tak przegląda AvailableCashReg.
            vrlInfo.AvailableCashReg = new string[0];
            using (SqlConnection vrlConnection = new SqlConnection(GetConnectionString()))
            using (SqlCommand vrlCommand = new SqlCommand("sp_mob_ConfUserSettingsGet", vrlConnection) { CommandType = CommandType.StoredProcedure })
            {
                vrlCommand.Parameters.Add(new SqlParameter("@de_id", SqlDbType.Int) { Value = (object)vrpDeviceId ?? DBNull.Value });
                vrlCommand.Parameters.Add(new SqlParameter("@us_id", SqlDbType.Int) { Value = (object)vrpUserId ?? DBNull.Value });
                vrlConnection.Open();
                using (SqlDataReader vrlReader = vrlCommand.ExecuteReader())
                {
                    while (vrlReader.Read())
                    {
                        if (vrlReader["name"] != DBNull.Value && vrlReader["value"] != DBNull.Value)
                            SetValue(vrlInfo, Convert.ToString(vrlReader["name"]), Convert.ToString(vrlReader["value"]));
                    }
                }
            }
            return vrlInfo;
        }

        internal static ClE_DeviceUser GetDeviceInformation(int vrpDeviceId)
        {
            return GetSettings(vrpDeviceId, null);
        }

        internal static ClE_DeviceUser GetUserInformations(int vrpUserId)
        {
            return GetSettings(null, vrpUserId);
        }

        /// <summary>
        /// Zapisuje użytkownika (nazwa tylko gdy podana, użytkownik systemu, prefiks, urządzenie)
        /// i wszystkie jego ustawienia pa_*. Zwraca identyfikator użytkownika (nowy dla 0).
        /// </summary>
        private static int SaveSettings(ClE_DeviceUser vrpInfo, int vrpUserId)
        {
            using (SqlConnection vrlConnection = new SqlConnection(GetConnectionString()))
            {
                vrlConnection.Open();
                using (SqlTransaction vrlTransaction = vrlConnection.BeginTransaction())
                {
                    SqlParameter vrlUserId = new SqlParameter("@us_id", SqlDbType.Int) { Value = vrpUserId, Direction = ParameterDirection.InputOutput };
                    using (SqlCommand vrlCommand = new SqlCommand("sp_mob_ConfUserSave", vrlConnection, vrlTransaction) { CommandType = CommandType.StoredProcedure })
                    {
                        vrlCommand.Parameters.Add(vrlUserId);
                        vrlCommand.Parameters.Add(new SqlParameter("@us_name", SqlDbType.VarChar) { Value = (object)vrpInfo.inMobUserName ?? DBNull.Value });
                        vrlCommand.Parameters.Add(new SqlParameter("@us_uz_id", SqlDbType.Int) { Value = vrpInfo.SubiektUserId });
                        vrlCommand.Parameters.Add(new SqlParameter("@us_prefix", SqlDbType.VarChar) { Value = (object)vrpInfo.DocumentExtension ?? DBNull.Value });
                        vrlCommand.Parameters.Add(new SqlParameter("@de_id", SqlDbType.Int) { Value = vrpInfo.DeviceId });
                        vrlCommand.ExecuteNonQuery();
                    }
                    int vrlId = Convert.ToInt32(vrlUserId.Value);

                    foreach (var vrlItem in vrcGetters)
                    {
                        using (SqlCommand vrlCommand = new SqlCommand("sp_mob_ConfUserParameterSave", vrlConnection, vrlTransaction) { CommandType = CommandType.StoredProcedure })
                        {
                            vrlCommand.Parameters.Add(new SqlParameter("@us_id", SqlDbType.Int) { Value = vrlId });
                            vrlCommand.Parameters.Add(new SqlParameter("@name", SqlDbType.VarChar) { Value = vrlItem.Key });
                            vrlCommand.Parameters.Add(new SqlParameter("@value", SqlDbType.VarChar) { Value = (object)vrlItem.Value(vrpInfo) ?? DBNull.Value });
                            vrlCommand.ExecuteNonQuery();
                        }
                    }
                    vrlTransaction.Commit();
                    return vrlId;
                }
            }
        }

        /// <summary>
        /// Okno urządzenia: ustawienia należą do wybranego użytkownika inMobilus.
        /// </summary>
        internal static void SaveDevice(ClE_DeviceUser vrpInfo)
        {
            SaveSettings(vrpInfo, vrpInfo.inMobUserId);
        }

        internal static void SaveUser(ClE_DeviceUser vrpInfo)
        {
            SaveSettings(vrpInfo, vrpInfo.inMobUserId);
        }

        internal static int SaveNewUser(ClE_DeviceUser vrpInfo)
        {
            return SaveSettings(vrpInfo, 0);
        }

        /// <summary>
        /// Domyślne ustawienia nowego użytkownika: parametry programu (pa_prid = 28) po nazwie.
        /// </summary>
        internal static Dictionary<string, string> DefaultsGet()
        {
            Dictionary<string, string> vrlDefaults = new Dictionary<string, string>();
            using (SqlConnection vrlConnection = new SqlConnection(GetConnectionString()))
            using (SqlCommand vrlCommand = new SqlCommand("select pa_nazwa, pa_wartosc from tb_prm_parametr where pa_prid = 28", vrlConnection))
            {
                vrlConnection.Open();
                using (SqlDataReader vrlReader = vrlCommand.ExecuteReader())
                {
                    while (vrlReader.Read())
                    {
                        if (vrlReader["pa_nazwa"] != DBNull.Value)
                            vrlDefaults[Convert.ToString(vrlReader["pa_nazwa"])] = Convert.ToString(vrlReader["pa_wartosc"]);
                    }
                }
            }
            return vrlDefaults;
        }

        /// <summary>
        /// Czy urządzenie jest już przypisane do użytkownika.
        /// </summary>
        internal static bool CheckDeviceBinding(int vrpDeviceId)
        {
            return ClM_Privileges.GetDeviceUser(vrpDeviceId) > 0;
        }

        /// <summary>
        /// Czy użytkownik jest już przypisany do urządzenia.
        /// </summary>
        internal static bool CheckUserBinding(int vrpUserId)
        {
            return ClM_Privileges.GetUserDevice(vrpUserId) > 0;
        }

        #endregion

        #region Słowniki

        /// <summary>
        /// Lista wielokrotnego wyboru: trzy pozycje nagłówka ("liczba", "&lt;żaden&gt;",
        /// "&lt;wszystkie&gt;"), potem pozycje słownika; DicType wskazuje listę w oknie.
        /// </summary>
        private static List<ClE_DictionaryObject> WithHeader(string vrpDicType, IEnumerable<ClE_DictionaryObject> vrpItems)
        {
            List<ClE_DictionaryObject> vrlList = new List<ClE_DictionaryObject>();
            vrlList.Add(new ClE_DictionaryObject { ObjectId = -100, PrimaryName = "liczba", Curr = vrlList, DicType = vrpDicType });
            vrlList.Add(new ClE_DictionaryObject { ObjectId = -99, PrimaryName = "<żaden>", Curr = vrlList, DicType = vrpDicType });
            vrlList.Add(new ClE_DictionaryObject { ObjectId = -98, PrimaryName = "<wszystkie>", Curr = vrlList, DicType = vrpDicType });
            foreach (ClE_DictionaryObject vrlItem in vrpItems)
            {
                vrlItem.DicType = vrpDicType;
                vrlList.Add(vrlItem);
            }
            return vrlList;
        }

        /// <summary>
        /// Pozycje sp_mob_DictionariesList danego typu (kolumny Id, Name).
        /// </summary>
        private static List<ClE_DictionaryObject> DictionaryList(short vrpDicType)
        {
            List<ClE_DictionaryObject> vrlList = new List<ClE_DictionaryObject>();
            using (SqlConnection vrlConnection = new SqlConnection(GetConnectionString()))
            using (SqlCommand vrlCommand = new SqlCommand("sp_mob_DictionariesList", vrlConnection) { CommandType = CommandType.StoredProcedure })
            {
                vrlCommand.Parameters.Add(new SqlParameter("@dictype", SqlDbType.SmallInt) { Value = vrpDicType });
                vrlConnection.Open();
                using (SqlDataReader vrlReader = vrlCommand.ExecuteReader())
                {
                    while (vrlReader.Read())
                    {
                        ClE_DictionaryObject vrlItem = new ClE_DictionaryObject();
                        if (vrlReader["Id"] != DBNull.Value) vrlItem.ObjectId = Convert.ToInt32(vrlReader["Id"]);
                        if (vrlReader["Name"] != DBNull.Value) vrlItem.PrimaryName = Convert.ToString(vrlReader["Name"]);
                        vrlList.Add(vrlItem);
                    }
                }
            }
            return vrlList;
        }

        internal static List<ClE_DictionaryObject> GetWarehouses()
        {
            return WithHeader("Warehouse", DictionaryList(1));
        }

        /// <summary>
        /// Cechy kontrahentów (profilowanie kontrahentów).
        /// </summary>
        internal static List<ClE_DictionaryObject> GetCustomers()
        {
            return WithHeader("Customer", DictionaryList(17));
        }

        /// <summary>
        /// Cechy towarów (profilowanie towarów).
        /// </summary>
        internal static List<ClE_DictionaryObject> GetProducts()
        {
            return WithHeader("Product", DictionaryList(16));
        }

        internal static List<ClE_DictionaryObject> GetSubiektUsers()
        {
            return ClM_Config.GetSubiektUsers(GetConnectionString());
        }

        internal static List<ClE_DictionaryObject> GetinMobilusUsers()
        {
            List<ClE_DictionaryObject> vrlUsers = new List<ClE_DictionaryObject>();
            using (SqlConnection vrlConnection = new SqlConnection(GetConnectionString()))
            using (SqlCommand vrlCommand = new SqlCommand("SELECT us_Id[Id], us_Name[Name] FROM tb_mob_user", vrlConnection))
            {
                vrlConnection.Open();
                using (SqlDataReader vrlReader = vrlCommand.ExecuteReader())
                {
                    while (vrlReader.Read())
                    {
                        ClE_DictionaryObject vrlUser = new ClE_DictionaryObject();
                        if (vrlReader["Id"] != DBNull.Value) vrlUser.ObjectId = Convert.ToInt32(vrlReader["Id"]);
                        if (vrlReader["Name"] != DBNull.Value) vrlUser.PrimaryName = Convert.ToString(vrlReader["Name"]);
                        vrlUsers.Add(vrlUser);
                    }
                }
            }
            return vrlUsers;
        }

        internal static List<ClE_DictionaryObject> GetDevices()
        {
            return ClM_Devices.GetDevicesList()
                .Select(x => new ClE_DictionaryObject { ObjectId = x.DeviceId, PrimaryName = x.DeviceGUID, SecondaryName = x.DeviceName })
                .ToList();
        }

        internal static List<ClE_DictionaryObject> GetPriceLevels()
        {
            return WithHeader("Price", ClM_Config.GetPriceLevels(GetConnectionString()));
        }

        internal static List<ClE_DictionaryObject> GetOnLinePriceLevels()
        {
            return WithHeader("OnlinePrice", ClM_Config.GetPriceLevels(GetConnectionString()));
        }

        /// <summary>
        /// Kasy (słownik typu 18).
        /// </summary>
        internal static List<ClE_DictionaryObject> GetCashRegisters()
        {
            return WithHeader("Cash", DictionaryList(18));
        }

        /// <summary>
        /// Kontrahenci do wyboru jako jedyny kontrahent użytkownika.
        /// </summary>
        internal static List<ClE_DictionaryObject> GetSingleCustomers()
        {
            return DictionaryList(12);
        }

        #endregion
    }
}
