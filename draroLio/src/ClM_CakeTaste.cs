using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using MobileBase.Buisness;
using draroLio.Entity;

namespace draroLio.Buisness
{
    /// <summary>
    /// Sends cake flavours to handheld devices in packets of a requested size, and records what
    /// each device has confirmed, for the full list and for changes after a timestamp.
    /// </summary>
    public class ClM_CakeTaste:ClM_Object
    {
        /// <summary>
        /// Procedura wywolywana w celu sprawdzenia ilosci rekordow ktore maja zostac pobrane w ramach synchronizacji. 
        /// </summary>
        /// <param name="vrpConnection"></param>
        /// <param name="vrpPacketSize"></param>
        /// <param name="vrpDeviceId"></param>
        /// <param name="vrpExistingCount"></param>
        /// <returns></returns>
        public static string CakeTasteCountGet(SqlConnection vrpConnection, int vrpPacketSize, string vrpDeviceId, int vrpExistingCount)
        {
            // The number of packets the device already holds is passed on to the count procedure,
            // and below it is multiplied by the packet size to give the total. The packet size
            // itself is not sent to the count procedure.
            int items = GetCount(vrpConnection, vrpDeviceId, "sp_mob_CakeTasteCount", vrpExistingCount);
            // Wywolujemy procedure potwierdzajaca ze na urzadzeniu dotarlismy juz do konca.
            if (items == 0)
            {
                CakeTasteListEND(vrpConnection, vrpDeviceId);
            }

            // Total is the remaining items plus what the device already holds. For example, 37
            // remaining with 2 packets of 100 already held gives 37 + 2 * 100 = 237.
            return ConvertCountToJSON(items + vrpExistingCount * vrpPacketSize, vrpPacketSize);
        }

        /// <summary>
        /// Procedura wywolywana w celu pobrania wlasciwych rekordow do synchronizowanej tabeli 
        /// </summary>
        /// <param name="vrpConnection"></param>
        /// <param name="vrpPacketSize"></param>
        /// <param name="vrpDeviceId"></param>
        /// <returns></returns>
        public static string CakeTasteList(SqlConnection vrpConnection, int vrpPacketSize, string vrpDeviceId)
        {
            // Returns one packet of flavours for the device. Which rows belong to the packet is
            // decided by the procedure from the device id and packet size.
            using (SqlCommand dbCommand = new SqlCommand("sp_mob_CakeTasteList"))
            {
                dbCommand.CommandType = CommandType.StoredProcedure;
                dbCommand.Connection = vrpConnection;

                // Request.QueryString max 100 - sposob zabezpienczenia ze duzy plik bedzie sie synchornizowal kilkoma zapytaniami
                SqlParameter inNumberofRecords = new SqlParameter("@packetSize", SqlDbType.Int);
                inNumberofRecords.Value = vrpPacketSize;
                SqlParameter inDevId = new SqlParameter("@device_id", SqlDbType.VarChar);
                inDevId.Value = vrpDeviceId;

                // Parameters are bound by name on a stored procedure call, so the order they are
                // added in does not matter.
                dbCommand.Parameters.Add(inDevId);
                dbCommand.Parameters.Add(inNumberofRecords);

                using (SqlDataReader dr = dbCommand.ExecuteReader())
                {
                    List<ClE_CakeTaste> cakeTasteList = new List<ClE_CakeTaste>();

                    ClE_CakeTaste cakeTaste = null;
                    while (dr.Read())
                    {
                        // A fresh entity is created for each row so that entries already added to
                        // the list are not overwritten.
                        cakeTaste = new ClE_CakeTaste();

                        // Materialicing record                        
                        if (dr["cct_id"] != DBNull.Value) { cakeTaste.Id = Convert.ToInt32(dr["cct_id"]); }
                        if (dr["cct_symbol"] != DBNull.Value) { cakeTaste.Symbol = Convert.ToString(dr["cct_symbol"]); }
                        if (dr["cct_name"] != DBNull.Value) { cakeTaste.Name = Convert.ToString(dr["cct_name"]); }
                        if (dr["cct_active"] != DBNull.Value) { cakeTaste.Active = Convert.ToByte(dr["cct_active"]); }
                        if (dr["cct_description"] != DBNull.Value) { cakeTaste.Description = Convert.ToString(dr["cct_description"]); }
                        if (dr["cct_oof_id"] != DBNull.Value) { cakeTaste.PhotoId = Convert.ToInt32(dr["cct_oof_id"]); }
                        // The full list only carries current rows, so every entry is marked as an
                        // insert/update (1) and never as a delete (0).
                        cakeTaste.SyncType = 1;

                        cakeTasteList.Add(cakeTaste);
                    }
                    // The reader must be closed before the connection runs another command,
                    // because only one reader can be open on a connection.
                    dr.Close();

                    return ConvertToJSON(cakeTasteList);
                }
            }
        }

        /// <summary>
        /// Metoda przeksztalcajaca wynik pobrany z bazy na format JSON
        /// </summary>
        /// <param name="vrpTasteList">Obkt z wartosciami dla pobieranego smaku</param>
        /// <returns></returns>
        private static string ConvertToJSON(List<ClE_CakeTaste> vrpTasteList)
        {
            ArrayList cakeTasteList = new ArrayList();
            foreach (ClE_CakeTaste cakeTaste in vrpTasteList)
            {
                // Each flavour becomes its own Hashtable, which is the shape the JSON encoder
                // turns into an object.
                Hashtable tastePacket = new Hashtable();
                // Konwersja obiektu do Hashtable na potrzeby konwersji do JSON.
                if (cakeTaste.SyncType == 0)
                {
                    tastePacket.Add("syncType", 0);
                    tastePacket.Add("id", cakeTaste.Id);
                }

                if (cakeTaste.SyncType == 1)
                {
                    tastePacket.Add("syncType", 1);
                    tastePacket.Add("cct_id", cakeTaste.Id);
                }

                // The data fields are sent even for deletes, so the packet always has the same set
                // of field names.
                tastePacket.Add("cct_symbol", cakeTaste.Symbol);
                tastePacket.Add("cct_name", cakeTaste.Name);
                tastePacket.Add("cct_active", cakeTaste.Active);
                tastePacket.Add("cct_description", cakeTaste.Description);
                tastePacket.Add("cct_oof_id", cakeTaste.PhotoId);

                cakeTasteList.Add(tastePacket);
            }

            // Konwersja listy z pobranymi danymi do JSON.        
            return JSON.JSON.JsonEncode(cakeTasteList);
        }

        /// <summary>
        /// Procedura potwierdzajaca pobranie danych.
        /// </summary>
        /// <param name="vrpConnection"></param>
        /// <param name="vrpNumberOfRecords"></param>
        /// <param name="vrpDeviceId"></param>
        public static void CakeTasteListOK(SqlConnection vrpConnection, int vrpNumberOfRecords, string vrpDeviceId)
        {
            // Confirms the packet through the shared procedure, keyed on the cct_id column.
            ClM_Object.ProcedureOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "cct_id", null, null);
        }

        /// <summary>
        /// Procedura wywolywana w momencie kiedy na urzadzenie zostaly pobrane wszystkie rekordy.
        /// </summary>
        /// <param name="vrpConnection"></param>
        /// <param name="vrpDeviceId"></param>
        public static void CakeTasteListEND(SqlConnection vrpConnection, string vrpDeviceId)
        {
            ClM_Object.ProcedureEND(vrpConnection, vrpDeviceId, "cct_id", null, null);
        }

        #region Metody dedykowane do pobierania zmienionych pakietow / "changes"

        /// <summary>
        /// Procedura wywolywana w celu pobrania wlasciwych rekordow do synchronizowanej tabeli - zmienione
        /// </summary>
        /// <param name="vrpConnection"></param>
        /// <param name="vrpNumberOfRecords"></param>
        /// <param name="vrpTimestamp"></param>
        /// <param name="vrpDeviceId"></param>
        /// <returns></returns>
        public static string CakeTasteChangesList(SqlConnection vrpConnection, int vrpNumberOfRecords, long vrpTimestamp, string vrpDeviceId)
        {
            // The changes variant returns rows changed after the device's timestamp, and each row
            // carries its operation type.
            using (SqlCommand dbCommand = new SqlCommand("sp_mob_CakeTasteChangesList"))
            {
                dbCommand.CommandType = CommandType.StoredProcedure;
                dbCommand.Connection = vrpConnection;

                // Request.QueryString max 100 - sposob zabezpienczenia ze duzy plik bedzie sie synchornizowal kilkoma zapytaniami
                SqlParameter inNumberofRecords = new SqlParameter("@numberofrecords", SqlDbType.Int);
                inNumberofRecords.Direction = ParameterDirection.Input;
                inNumberofRecords.Value = vrpNumberOfRecords;

                SqlParameter inDevId = new SqlParameter("@device_id", SqlDbType.VarChar);
                inDevId.Direction = ParameterDirection.Input;
                inDevId.Value = vrpDeviceId;

                SqlParameter inTimestamp = new SqlParameter("@timestamp", SqlDbType.BigInt);
                inTimestamp.Direction = ParameterDirection.Input;
                inTimestamp.Value = vrpTimestamp;

                // Parameters are bound by name, so the order they are added in does not matter
                // here either.
                dbCommand.Parameters.Add(inTimestamp);
                dbCommand.Parameters.Add(inNumberofRecords);
                dbCommand.Parameters.Add(inDevId);

                using (SqlDataReader dr = dbCommand.ExecuteReader())
                {
                    List<ClE_CakeTaste> cakeTasteList = new List<ClE_CakeTaste>();

                    ClE_CakeTaste cakeTaste = null;
                    while (dr.Read())
                    {
                        cakeTaste = new ClE_CakeTaste();

                        // Materialicing record                        
                        if (dr["cct_id"] != DBNull.Value) { cakeTaste.Id = Convert.ToInt32(dr["cct_id"]); }
                        if (dr["cct_symbol"] != DBNull.Value) { cakeTaste.Symbol = Convert.ToString(dr["cct_symbol"]); }
                        if (dr["cct_name"] != DBNull.Value) { cakeTaste.Name = Convert.ToString(dr["cct_name"]); }
                        if (dr["cct_active"] != DBNull.Value) { cakeTaste.Active = Convert.ToByte(dr["cct_active"]); }
                        if (dr["cct_description"] != DBNull.Value) { cakeTaste.Description = Convert.ToString(dr["cct_description"]); }
                        if (dr["cct_oof_id"] != DBNull.Value) { cakeTaste.PhotoId = Convert.ToInt32(dr["cct_oof_id"]); }
                        // The operation type from the database decides whether the row goes out as
                        // a delete (0) or an insert/update (1). A NULL operation type leaves the
                        // entity default in place.
                        if (dr["db_operationtype"] != DBNull.Value) { cakeTaste.SyncType = Convert.ToInt16(dr["db_operationtype"]); }

                        cakeTasteList.Add(cakeTaste);
                    }
                    dr.Close();

                    return ConvertToJSON(cakeTasteList);
                }
            }
        }

        /// <summary>
        /// Procedura potwierdzajaca pobranie danych - zmienione
        /// </summary>
        /// <param name="vrpConnection"></param>
        /// <param name="vrpNumberOfRecords"></param>
        /// <param name="vrpDeviceId"></param>
        /// <param name="vrpTimestamp"></param>
        public static void CakeTasteChangesListOK(SqlConnection vrpConnection, int vrpNumberOfRecords, string vrpDeviceId, long vrpTimestamp)
        {
            // The timestamp is passed on so that the confirmation applies to the same change
            // window that was listed.
            ClM_Object.ProcedureModifiedOKNew(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "cct_id", null, null, vrpTimestamp);
        }

        /// <summary>
        /// Procedura wywolywana w momencie kiedy na urzadzenie zostaly pobrane wszystkie rekordy - zmienione
        /// </summary>
        /// <param name="vrpConnection"></param>
        /// <param name="vrpDeviceId"></param>
        /// <param name="vrpTimestamp"></param>
        public static void CakeTasteChangesListEND(SqlConnection vrpConnection, string vrpDeviceId, long vrpTimestamp)
        {
            // Marks the change window for this device as fully delivered.
            ClM_Object.ProcedureModifiedENDNew(vrpConnection, vrpDeviceId, vrpTimestamp, "cct_id", null, null);
        }

        #endregion
    }
}
