namespace telsaVan.Utilities
{
    /// <summary>
    /// Rodzaje okna ustawień urządzenia/użytkownika (W_DeviceUserItem): 1 urządzenie,
    /// 2 ustawienia użytkownika, 3 nowy użytkownik.
    /// </summary>
    public static class Cl_MpBase
    {
        public enum E_QueryType
        {
            UserDeviceSettings = 2,
            /// <summary>
            /// Zmiana trybu aplikacji: ustawienia użytkownika po jego id (gałąź 2).
            /// </summary>
            ChangeAppMode = 2
        }
    }
}
