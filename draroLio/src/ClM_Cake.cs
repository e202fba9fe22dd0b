/*
 * Reads cake orders through SQL Server stored procedures, turns them into JSON strings for the
 * device named by vrpDeviceId, and writes delivery confirmations sent back by that device.
 * CakeList pulls one packet and CakeChangesList pulls changed rows for a timestamp. Both fill
 * ClE_Cake objects column by column and pass the list to ConvertToJSON, which writes each object
 * back out under the same column names. The OK and END methods pass the device id and the key
 * "cck_id" to base-class procedures, and CakeCountGet calls CakeListEND itself when the count is
 * zero. CakeConfirmationSend checks that its target procedure exists, runs it once per incoming
 * row, and returns those rows with a result code added; no method here opens or closes the
 * caller's SqlConnection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using MobileBase.Utilities;
using draroLio.Buisness;
using draroLio.Entity;
using JSON;

namespace draroLio.Buisness
{
    /// <summary>
    /// Holds no state of its own, and every member is static, so calls share only the connection
    /// each caller passes in.
    /// </summary>
    public class ClM_Cake : MobileBase.Buisness.ClM_Object
    {
        /// <summary>
        /// Builds the count reply for the full-list sync. The count comes from sp_mob_CakeCount
        /// through the base-class GetCount, which also receives vrpExistingCount. The reply then
        /// adds vrpExistingCount times vrpPacketSize: with 3 and 100 and a count of 250,
        /// ConvertCountToJSON gets 250 + 3 * 100 = 550 along with the packet size.
        /// </summary>
        public static string CakeCountGet(SqlConnection vrpConnection, Int32 vrpPacketSize, String vrpDeviceId, Int32 vrpExistingCount)
        {
            Int32 _count = GetCount(vrpConnection, vrpDeviceId, "sp_mob_CakeCount", vrpExistingCount);

            // A zero count ends the full-list sync for this device through CakeListEND before the
            // reply is built. The reply then still carries vrpExistingCount * vrpPacketSize, for
            // example 0 + 3 * 100 = 300.
            if (_count == 0) CakeListEND(vrpConnection, vrpDeviceId);

            return ConvertCountToJSON(_count + vrpExistingCount * vrpPacketSize, vrpPacketSize);
        }

        public static String CakeList(SqlConnection vrpConnection, Int32 vrpPacketSize, String vrpDeviceId)
        {
            using (SqlCommand _command = new SqlCommand("sp_mob_CakeList", vrpConnection))
            {
                _command.CommandType = CommandType.StoredProcedure;

                List<ClE_Cake> lr_Objects = new List<ClE_Cake>();
                // Only the reference is reused across iterations; each row gets a fresh ClE_Cake,
                // so list entries never share an object.
                ClE_Cake lr_Object = null;

                SqlParameter lr_PacketSize = new SqlParameter("@packetSize", SqlDbType.Int);
                SqlParameter lr_Device_Id = new SqlParameter("@device_id", SqlDbType.VarChar);

                lr_Device_Id.Value = vrpDeviceId;
                lr_PacketSize.Value = vrpPacketSize;

                // For a stored-procedure command, SqlClient sends parameters by name, so adding
                // @device_id before @packetSize need not follow the procedure's declared order.
                _command.Parameters.Add(lr_Device_Id);
                _command.Parameters.Add(lr_PacketSize);

                // While this reader is open, no other command can run on the same connection
                // unless it allows multiple active result sets. So everything from this result set
                // is copied into objects first.
                using (SqlDataReader _datareader = _command.ExecuteReader())
                {
                    while (_datareader.Read())
                    {
                        lr_Object = new ClE_Cake();

                        // A column is copied only when it is not DBNull, so a NULL leaves the
                        // property at whatever ClE_Cake starts it with instead of failing in
                        // Convert. A column missing from the result set makes the indexer throw
                        // IndexOutOfRangeException, so the procedure must return every name read
                        // here.
                        if (_datareader["Id"] != DBNull.Value) lr_Object.Id = Convert.ToInt32(_datareader["Id"]);

                        // Some properties are named differently from their columns: ImageId goes
                        // to PhotoId, Receiver to Reciever, ShopName to ShopSymbol, and
                        // OrderNumberFormated to OrderNameFormated. ConvertToJSON maps them back,
                        // so the JSON keys still equal the column names.
                        if (_datareader["Symbol"] != DBNull.Value) lr_Object.Symbol = Convert.ToString(_datareader["Symbol"]);
                        if (_datareader["Name"] != DBNull.Value) lr_Object.Name = Convert.ToString(_datareader["Name"]);
                        if (_datareader["DeliveryDate"] != DBNull.Value) lr_Object.DeliveryDate = Convert.ToDateTime(_datareader["DeliveryDate"]);
                        if (_datareader["OrderDate"] != DBNull.Value) lr_Object.OrderDate = Convert.ToDateTime(_datareader["OrderDate"]);
                        if (_datareader["Description"] != DBNull.Value) lr_Object.Description = Convert.ToString(_datareader["Description"]);
                        if (_datareader["DescriptionOnCake"] != DBNull.Value) lr_Object.OnCakeDescription = Convert.ToString(_datareader["DescriptionOnCake"]);
                        // Flag columns go through Convert.ToInt16, so a value outside
                        // -32768..32767 throws OverflowException rather than being cut down.
                        if (_datareader["IsConfirmed"] != DBNull.Value) lr_Object.Confirmed = Convert.ToInt16(_datareader["IsConfirmed"]);
                        if (_datareader["UserNameConfirm"] != DBNull.Value) lr_Object.UserNameConfirm = Convert.ToString(_datareader["UserNameConfirm"]);
                        if (_datareader["ConfirmationDate"] != DBNull.Value) lr_Object.DateConfirm = Convert.ToDateTime(_datareader["ConfirmationDate"]);
                        if (_datareader["IsEditedAfterConfirm"] != DBNull.Value) lr_Object.EditAfterConfirm = Convert.ToInt16(_datareader["IsEditedAfterConfirm"]);
                        if (_datareader["ImageId"] != DBNull.Value) lr_Object.PhotoId = Convert.ToInt32(_datareader["ImageId"]);
                        if (_datareader["DeliveryName"] != DBNull.Value) lr_Object.DeliveryName = Convert.ToString(_datareader["DeliveryName"]);
                        if (_datareader["OrderName"] != DBNull.Value) lr_Object.OrderName = Convert.ToString(_datareader["OrderName"]);
                        if (_datareader["PhoneNumber"] != DBNull.Value) lr_Object.PhoneNumber = Convert.ToString(_datareader["PhoneNumber"]);
                        if (_datareader["Email"] != DBNull.Value) lr_Object.Email = Convert.ToString(_datareader["Email"]);
                        if (_datareader["Receiver"] != DBNull.Value) lr_Object.Reciever = Convert.ToString(_datareader["Receiver"]);
                        // Weight and money columns are read with Convert.ToDecimal, keeping the
                        // exact decimal value the database holds.
                        if (_datareader["RealWeight"] != DBNull.Value) lr_Object.RealWeight = Convert.ToDecimal(_datareader["RealWeight"]);
                        if (_datareader["IsOnDocument"] != DBNull.Value) lr_Object.IsOnDocument = Convert.ToInt16(_datareader["IsOnDocument"]);
                        if (_datareader["OrderNumber"] != DBNull.Value) lr_Object.OrderNumber = Convert.ToInt32(_datareader["OrderNumber"]);
                        if (_datareader["DocumentId"] != DBNull.Value) lr_Object.DocumentId = Convert.ToInt32(_datareader["DocumentId"]);
                        if (_datareader["IsOrdered"] != DBNull.Value) lr_Object.IsOrdered = Convert.ToInt16(_datareader["IsOrdered"]);
                        if (_datareader["IsOrderedAfterChange"] != DBNull.Value) lr_Object.IsOrderAfterChange = Convert.ToInt16(_datareader["IsOrderedAfterChange"]);
                        if (_datareader["CakePatternSymbol"] != DBNull.Value) lr_Object.CakePatternSymbol = Convert.ToString(_datareader["CakePatternSymbol"]);
                        if (_datareader["CakeSizeSymbol"] != DBNull.Value) lr_Object.CakeSizeSymbol = Convert.ToString(_datareader["CakeSizeSymbol"]);
                        if (_datareader["CakeTasteImageId"] != DBNull.Value) lr_Object.CakeTasteImageId = Convert.ToInt32(_datareader["CakeTasteImageId"]);
                        if (_datareader["CaketasteSymbol"] != DBNull.Value) lr_Object.CakeTasteSymbol = Convert.ToString(_datareader["CaketasteSymbol"]);
                        if (_datareader["PatternCaption"] != DBNull.Value) lr_Object.PatternCaption = Convert.ToString(_datareader["PatternCaption"]);
                        if (_datareader["PatternCaptionDescription"] != DBNull.Value) lr_Object.PatternCaptionDescription = Convert.ToString(_datareader["PatternCaptionDescription"]);
                        if (_datareader["CakePatternNotes"] != DBNull.Value) lr_Object.CakePatternNotes = Convert.ToString(_datareader["CakePatternNotes"]);
                        if (_datareader["CakePatternImageId"] != DBNull.Value) lr_Object.CakePatternImageId = Convert.ToInt32(_datareader["CakePatternImageId"]);
                        if (_datareader["Prepay"] != DBNull.Value) lr_Object.Prepay = Convert.ToDecimal(_datareader["Prepay"]);
                        if (_datareader["ShopName"] != DBNull.Value) lr_Object.ShopSymbol = Convert.ToString(_datareader["ShopName"]);
                        // This column is carried as a string, not a number, so the text the
                        // procedure formats reaches the device unchanged.
                        if (_datareader["ApproximateWeightWithUnitControl"] != DBNull.Value) lr_Object.ApproximateWeightWithUnitControl = Convert.ToString(_datareader["ApproximateWeightWithUnitControl"]);
                        if (_datareader["OrderNumberFormated"] != DBNull.Value) lr_Object.OrderNameFormated = Convert.ToString(_datareader["OrderNumberFormated"]);
                        if (_datareader["UomTypeCaption"] != DBNull.Value) lr_Object.UoMTypeCaption = Convert.ToString(_datareader["UomTypeCaption"]);
                        if (_datareader["UomType"] != DBNull.Value) lr_Object.UoMType = Convert.ToInt16(_datareader["UomType"]);
                        if (_datareader["PriceGross"] != DBNull.Value) lr_Object.PriceGros = Convert.ToDecimal(_datareader["PriceGross"]);
                        // The approximate gross price is also kept as text, while PriceGross and
                        // RealPriceGross beside it are decimals.
                        if (_datareader["ApproximatPriceGross"] != DBNull.Value) lr_Object.ApproxPriceGross = Convert.ToString(_datareader["ApproximatPriceGross"]);
                        if (_datareader["RealPriceGross"] != DBNull.Value) lr_Object.RealPriceGros = Convert.ToDecimal(_datareader["RealPriceGross"]);
                        if (_datareader["SerialNumber"] != DBNull.Value) lr_Object.SerialNumber = Convert.ToString(_datareader["SerialNumber"]);
                        if (_datareader["ShopDeliveryId"] != DBNull.Value) lr_Object.ShopDeliveryId = Convert.ToInt32(_datareader["ShopDeliveryId"]);
                        if (_datareader["OrderDocumentId"] != DBNull.Value) lr_Object.OrderDocumentId = Convert.ToInt32(_datareader["OrderDocumentId"]);

                        // The full list has no operation column, so the sync type is fixed at 1
                        // here; CakeChangesList takes it from db_operationtype instead.
                        lr_Object.SyncType = 1;

                        lr_Objects.Add(lr_Object);

                    }

                    // Closing here frees the connection before ConvertToJSON runs; Dispose at the
                    // end of the using block would close the reader as well, including when an
                    // exception leaves the loop.
                    _datareader.Close();
                }

                // The JSON is built only after every row has been read, so an exception inside the
                // loop returns nothing rather than a partial list.
                return ConvertToJSON(lr_Objects);
            }
        }

        /// <summary>
        /// Turns each ClE_Cake into a Hashtable and encodes the list with JSON.JsonEncode. SyncType
        /// picks the id key: 0 writes "syncType" 0 and a lowercase "id", while 1 writes "syncType"
        /// 1 and "Id". Any other value writes neither key, so that object goes out without a sync
        /// type or an id. An empty list gives the encoding of an empty ArrayList.
        /// </summary>
        private static String ConvertToJSON(List<ClE_Cake> vrpMobileObjectsList)
        {
            ArrayList _outputList = new ArrayList();

            foreach (ClE_Cake ls_MobileObject in vrpMobileObjectsList)
            {
                // Hashtable.Add throws ArgumentException on a key that is already present, so each
                // key below may be added only once per object.
                Hashtable _outputData = new Hashtable();

                if (ls_MobileObject.SyncType == 0)
                {
                    _outputData.Add("syncType", 0);
                    _outputData.Add("id", ls_MobileObject.Id);
                }

                if (ls_MobileObject.SyncType == 1)
                {
                    _outputData.Add("syncType", ls_MobileObject.SyncType);
                    _outputData.Add("Id", ls_MobileObject.Id);
                }

                _outputData.Add("Symbol", ls_MobileObject.Symbol);
                _outputData.Add("Name", ls_MobileObject.Name);
                // Dates go through Cl_Converter.ConvertDateTimeToLong. A date whose column was
                // NULL is still converted from the property's unset value, not left out of the
                // object.
                _outputData.Add("DeliveryDate", Cl_Converter.ConvertDateTimeToLong(ls_MobileObject.DeliveryDate));
                _outputData.Add("OrderDate", Cl_Converter.ConvertDateTimeToLong(ls_MobileObject.OrderDate));
                _outputData.Add("Description", ls_MobileObject.Description);
                _outputData.Add("DescriptionOnCake", ls_MobileObject.OnCakeDescription);
                _outputData.Add("IsConfirmed", ls_MobileObject.Confirmed);
                _outputData.Add("UserNameConfirm", ls_MobileObject.UserNameConfirm);
                _outputData.Add("ConfirmationDate", Cl_Converter.ConvertDateTimeToLong(ls_MobileObject.DateConfirm));
                _outputData.Add("IsEditedAfterConfirm", ls_MobileObject.EditAfterConfirm);
                // Keys repeat the column names, not the property names, so renaming a property
                // does not change what the device receives, but renaming a key does.
                _outputData.Add("ImageId", ls_MobileObject.PhotoId);
                _outputData.Add("DeliveryName", ls_MobileObject.DeliveryName);
                _outputData.Add("OrderName", ls_MobileObject.OrderName);
                _outputData.Add("PhoneNumber", ls_MobileObject.PhoneNumber);
                _outputData.Add("Email", ls_MobileObject.Email);
                _outputData.Add("Receiver", ls_MobileObject.Reciever);
                _outputData.Add("RealWeight", ls_MobileObject.RealWeight);
                _outputData.Add("IsOnDocument", ls_MobileObject.IsOnDocument);
                _outputData.Add("OrderNumber", ls_MobileObject.OrderNumber);
                _outputData.Add("DocumentId", ls_MobileObject.DocumentId);
                _outputData.Add("IsOrdered", ls_MobileObject.IsOrdered);
                _outputData.Add("IsOrderedAfterChange", ls_MobileObject.IsOrderAfterChange);
                _outputData.Add("CakePatternSymbol", ls_MobileObject.CakePatternSymbol);
                _outputData.Add("CakeSizeSymbol", ls_MobileObject.CakeSizeSymbol);
                _outputData.Add("CakeTasteImageId", ls_MobileObject.CakeTasteImageId);
                _outputData.Add("CaketasteSymbol", ls_MobileObject.CakeTasteSymbol);
                _outputData.Add("PatternCaption", ls_MobileObject.PatternCaption);
                _outputData.Add("PatternCaptionDescription", ls_MobileObject.PatternCaptionDescription);
                _outputData.Add("CakePatternNotes", ls_MobileObject.CakePatternNotes);
                _outputData.Add("CakePatternImageId", ls_MobileObject.CakePatternImageId);
                _outputData.Add("Prepay", ls_MobileObject.Prepay);
                // ShopSymbol was read from the ShopName column, so it goes back out under
                // "ShopName".
                _outputData.Add("ShopName", ls_MobileObject.ShopSymbol);
                _outputData.Add("ApproximateWeightWithUnitControl", ls_MobileObject.ApproximateWeightWithUnitControl);
                _outputData.Add("OrderNumberFormated", ls_MobileObject.OrderNameFormated);
                _outputData.Add("UomType", ls_MobileObject.UoMType);
                _outputData.Add("UomTypeCaption", ls_MobileObject.UoMTypeCaption);
                _outputData.Add("PriceGross", ls_MobileObject.PriceGros);
                _outputData.Add("ApproximatPriceGross", ls_MobileObject.ApproxPriceGross);
                _outputData.Add("RealPriceGross", ls_MobileObject.RealPriceGros);
                _outputData.Add("SerialNumber", ls_MobileObject.SerialNumber);
                _outputData.Add("ShopDeliveryId", ls_MobileObject.ShopDeliveryId);
                _outputData.Add("OrderDocumentId", ls_MobileObject.OrderDocumentId);

                // Objects keep the order of the list, which is the order the reader returned the
                // rows in.
                _outputList.Add(_outputData);
            }

            return JSON.JSON.JsonEncode(_outputList);
        }

        /// <summary>
        /// Reports a received packet of vrpNumberOfRecords rows for the device to the base-class
        /// ProcedureOK under the key "cck_id", with the two trailing arguments passed as null.
        /// </summary>
        public static void CakeListOK(SqlConnection vrpConnection, Int32 vrpNumberOfRecords, String vrpDeviceId)
        {
            ProcedureOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "cck_id", null, null);
        }

        /// <summary>
        /// Ends the full-list sync for the device through ProcedureEND with the same "cck_id" key.
        /// CakeCountGet also reaches this when its count is zero.
        /// </summary>
        public static void CakeListEND(SqlConnection vrpConnection, String vrpDeviceId)
        {
            ProcedureEND(vrpConnection, vrpDeviceId, "cck_id", null, null);
        }

        public static String CakeChangesList(SqlConnection vrpConnection, Int32 vrpNumberOfRecords, Int64 vrpTimestamp, String vrpDeviceId)
        {
            using (SqlCommand _command = new SqlCommand("sp_mob_CakeChangesList", vrpConnection))
            {
                _command.CommandType = CommandType.StoredProcedure;

                List<ClE_Cake> lr_Objects = new List<ClE_Cake>();
                ClE_Cake lr_Object = null;

                SqlParameter lr_NumberOfRecords = new SqlParameter("@numberofrecords", SqlDbType.Int);
                SqlParameter lr_Device_Id = new SqlParameter("@device_id", SqlDbType.VarChar);
                SqlParameter lr_Timestamp = new SqlParameter("@timestamp", SqlDbType.BigInt);

                // Input is already the default direction of a new SqlParameter, so these three
                // settings do not change behaviour.
                lr_NumberOfRecords.Direction = ParameterDirection.Input;
                lr_Device_Id.Direction = ParameterDirection.Input;
                lr_Timestamp.Direction = ParameterDirection.Input;

                // The timestamp is sent as BigInt, so the full Int64 range passes without loss.
                lr_Timestamp.Value = vrpTimestamp;
                lr_NumberOfRecords.Value = vrpNumberOfRecords;
                lr_Device_Id.Value = vrpDeviceId;

                _command.Parameters.Add(lr_Timestamp);
                _command.Parameters.Add(lr_NumberOfRecords);
                _command.Parameters.Add(lr_Device_Id);

                using (SqlDataReader _datareader = _command.ExecuteReader())
                {
                    while (_datareader.Read())
                    {
                        lr_Object = new ClE_Cake();

                        if (_datareader["Id"] != DBNull.Value) lr_Object.Id = Convert.ToInt32(_datareader["Id"]);

                        if (_datareader["Symbol"] != DBNull.Value) lr_Object.Symbol = Convert.ToString(_datareader["Symbol"]);
                        if (_datareader["Name"] != DBNull.Value) lr_Object.Name = Convert.ToString(_datareader["Name"]);
                        if (_datareader["DeliveryDate"] != DBNull.Value) lr_Object.DeliveryDate = Convert.ToDateTime(_datareader["DeliveryDate"]);
                        if (_datareader["OrderDate"] != DBNull.Value) lr_Object.OrderDate = Convert.ToDateTime(_datareader["OrderDate"]);
                        if (_datareader["Description"] != DBNull.Value) lr_Object.Description = Convert.ToString(_datareader["Description"]);
                        if (_datareader["DescriptionOnCake"] != DBNull.Value) lr_Object.OnCakeDescription = Convert.ToString(_datareader["DescriptionOnCake"]);
                        if (_datareader["IsConfirmed"] != DBNull.Value) lr_Object.Confirmed = Convert.ToInt16(_datareader["IsConfirmed"]);
                        if (_datareader["UserNameConfirm"] != DBNull.Value) lr_Object.UserNameConfirm = Convert.ToString(_datareader["UserNameConfirm"]);
                        if (_datareader["ConfirmationDate"] != DBNull.Value) lr_Object.DateConfirm = Convert.ToDateTime(_datareader["ConfirmationDate"]);
                        if (_datareader["IsEditedAfterConfirm"] != DBNull.Value) lr_Object.EditAfterConfirm = Convert.ToInt16(_datareader["IsEditedAfterConfirm"]);
                        if (_datareader["ImageId"] != DBNull.Value) lr_Object.PhotoId = Convert.ToInt32(_datareader["ImageId"]);
                        if (_datareader["DeliveryName"] != DBNull.Value) lr_Object.DeliveryName = Convert.ToString(_datareader["DeliveryName"]);
                        if (_datareader["OrderName"] != DBNull.Value) lr_Object.OrderName = Convert.ToString(_datareader["OrderName"]);
                        if (_datareader["PhoneNumber"] != DBNull.Value) lr_Object.PhoneNumber = Convert.ToString(_datareader["PhoneNumber"]);
                        if (_datareader["Email"] != DBNull.Value) lr_Object.Email = Convert.ToString(_datareader["Email"]);
                        if (_datareader["Receiver"] != DBNull.Value) lr_Object.Reciever = Convert.ToString(_datareader["Receiver"]);
                        if (_datareader["RealWeight"] != DBNull.Value) lr_Object.RealWeight = Convert.ToDecimal(_datareader["RealWeight"]);
                        if (_datareader["IsOnDocument"] != DBNull.Value) lr_Object.IsOnDocument = Convert.ToInt16(_datareader["IsOnDocument"]);
                        if (_datareader["OrderNumber"] != DBNull.Value) lr_Object.OrderNumber = Convert.ToInt32(_datareader["OrderNumber"]);
                        if (_datareader["DocumentId"] != DBNull.Value) lr_Object.DocumentId = Convert.ToInt32(_datareader["DocumentId"]);
                        if (_datareader["IsOrdered"] != DBNull.Value) lr_Object.IsOrdered = Convert.ToInt16(_datareader["IsOrdered"]);
                        if (_datareader["IsOrderedAfterChange"] != DBNull.Value) lr_Object.IsOrderAfterChange = Convert.ToInt16(_datareader["IsOrderedAfterChange"]);
                        if (_datareader["CakePatternSymbol"] != DBNull.Value) lr_Object.CakePatternSymbol = Convert.ToString(_datareader["CakePatternSymbol"]);
                        if (_datareader["CakeSizeSymbol"] != DBNull.Value) lr_Object.CakeSizeSymbol = Convert.ToString(_datareader["CakeSizeSymbol"]);
                        if (_datareader["CakeTasteImageId"] != DBNull.Value) lr_Object.CakeTasteImageId = Convert.ToInt32(_datareader["CakeTasteImageId"]);
                        if (_datareader["CaketasteSymbol"] != DBNull.Value) lr_Object.CakeTasteSymbol = Convert.ToString(_datareader["CaketasteSymbol"]);
                        if (_datareader["PatternCaption"] != DBNull.Value) lr_Object.PatternCaption = Convert.ToString(_datareader["PatternCaption"]);
                        if (_datareader["PatternCaptionDescription"] != DBNull.Value) lr_Object.PatternCaptionDescription = Convert.ToString(_datareader["PatternCaptionDescription"]);
                        if (_datareader["CakePatternNotes"] != DBNull.Value) lr_Object.CakePatternNotes = Convert.ToString(_datareader["CakePatternNotes"]);
                        if (_datareader["CakePatternImageId"] != DBNull.Value) lr_Object.CakePatternImageId = Convert.ToInt32(_datareader["CakePatternImageId"]);
                        if (_datareader["Prepay"] != DBNull.Value) lr_Object.Prepay = Convert.ToDecimal(_datareader["Prepay"]);
                        if (_datareader["ShopName"] != DBNull.Value) lr_Object.ShopSymbol = Convert.ToString(_datareader["ShopName"]);
                        if (_datareader["ApproximateWeightWithUnitControl"] != DBNull.Value) lr_Object.ApproximateWeightWithUnitControl = Convert.ToString(_datareader["ApproximateWeightWithUnitControl"]);
                        if (_datareader["OrderNumberFormated"] != DBNull.Value) lr_Object.OrderNameFormated = Convert.ToString(_datareader["OrderNumberFormated"]);
                        if (_datareader["UomTypeCaption"] != DBNull.Value) lr_Object.UoMTypeCaption = Convert.ToString(_datareader["UomTypeCaption"]);
                        if (_datareader["UomType"] != DBNull.Value) lr_Object.UoMType = Convert.ToInt16(_datareader["UomType"]);
                        if (_datareader["PriceGross"] != DBNull.Value) lr_Object.PriceGros = Convert.ToDecimal(_datareader["PriceGross"]);
                        if (_datareader["ApproximatPriceGross"] != DBNull.Value) lr_Object.ApproxPriceGross = Convert.ToString(_datareader["ApproximatPriceGross"]);
                        if (_datareader["RealPriceGross"] != DBNull.Value) lr_Object.RealPriceGros = Convert.ToDecimal(_datareader["RealPriceGross"]);
                        // db_operationtype decides how ConvertToJSON writes the row: 0 gives
                        // lowercase "id" and 1 gives "Id". A NULL here leaves SyncType at the
                        // ClE_Cake default, and a value outside Int16 throws OverflowException.
                        if (_datareader["db_operationtype"] != DBNull.Value) lr_Object.SyncType = Convert.ToInt16(_datareader["db_operationtype"]);
                        if (_datareader["SerialNumber"] != DBNull.Value) lr_Object.SerialNumber = Convert.ToString(_datareader["SerialNumber"]);
                        if (_datareader["ShopDeliveryId"] != DBNull.Value) lr_Object.ShopDeliveryId = Convert.ToInt32(_datareader["ShopDeliveryId"]);
                        if (_datareader["OrderDocumentId"] != DBNull.Value) lr_Object.OrderDocumentId = Convert.ToInt32(_datareader["OrderDocumentId"]);

                        lr_Objects.Add(lr_Object);
                    }

                    _datareader.Close();
                }

                return ConvertToJSON(lr_Objects);
            }
        }

        /// <summary>
        /// Confirms a changes packet through ProcedureModifiedOKNew with the "cck_id" key. The
        /// timestamp is the last argument here, while ProcedureModifiedENDNew below takes it right
        /// after the device id.
        /// </summary>
        public static void CakeChangesListOK(SqlConnection vrpConnection, Int32 vrpNumberOfRecords, String vrpDeviceId, Int64 vrpTimestamp)
        {
            ProcedureModifiedOKNew(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "cck_id", null, null, vrpTimestamp);
        }

        /// <summary>
        /// Closes the changes sync for this device and timestamp with the same "cck_id" key and two
        /// null trailing arguments.
        /// </summary>
        public static void CakeChangesListEND(SqlConnection vrpConnection, String vrpDeviceId, Int64 vrpTimestamp)
        {
            ProcedureModifiedENDNew(vrpConnection, vrpDeviceId, vrpTimestamp, "cck_id", null, null);
        }

        /// <summary>
        /// Writes delivery confirmations from the device. vrpData holds one Hashtable per
        /// confirmation, read through the keys ccd_date, ccd_serialnumber, ccd_desc, ccd_cu_id and
        /// ccd_cck_id. Each row is sent to zzs_cor_CakeDeliveryStatusBySerialNumberSet and gets a
        /// "ccd_result" entry from the procedure's output. The same Hashtables are then returned as
        /// JSON; an empty vrpData still runs the existence check and returns an empty array.
        /// </summary>
        public static String CakeConfirmationSend(SqlConnection vrpConnection, String vrpDeviceId, ArrayList vrpData)
        {
            // Counts sysobjects rows whose id equals OBJECT_ID of the procedure name and that are
            // procedures. The result is 1 when the procedure exists and 0 otherwise, because
            // OBJECT_ID gives NULL for a missing name, which matches no row.
            using (SqlCommand _command = new SqlCommand("SELECT Count(*) FROM dbo.sysobjects WHERE id = OBJECT_ID(N'[dbo].[zzs_cor_CakeDeliveryStatusBySerialNumberSet]') AND OBJECTPROPERTY(id,N'IsProcedure') = 1", vrpConnection))
            {
                _command.CommandType = CommandType.Text;

                // If the procedure is absent, the method throws before touching any row, so
                // nothing is written and no JSON is returned.
                if (Convert.ToInt32(_command.ExecuteScalar()) > 0)
                {
                    ArrayList _outputList = new ArrayList();

                    // One command and one set of parameter objects serve every row; only their
                    // values change per iteration.
                    using (SqlCommand _procCommand = new SqlCommand("zzs_cor_CakeDeliveryStatusBySerialNumberSet", vrpConnection))
                    {
                        _procCommand.CommandType = CommandType.StoredProcedure;

                        SqlParameter _date = new SqlParameter("@date", SqlDbType.DateTime);
                        SqlParameter _serialnumber = new SqlParameter("@serialnumber", SqlDbType.VarChar);
                        SqlParameter _cccd_desc = new SqlParameter("@desc", SqlDbType.VarChar);
                        SqlParameter _cccd_shopid = new SqlParameter("@ShopId", SqlDbType.Int);
                        SqlParameter _cccd_cckid = new SqlParameter("@CakeId", SqlDbType.Int);
                        // @result is the only output parameter; after ExecuteNonQuery it holds
                        // what the procedure assigned.
                        SqlParameter _result = new SqlParameter("@result", SqlDbType.Int);

                        _result.Direction = ParameterDirection.Output;

                        _procCommand.Parameters.Add(_date);
                        _procCommand.Parameters.Add(_serialnumber);
                        _procCommand.Parameters.Add(_cccd_desc);
                        _procCommand.Parameters.Add(_cccd_shopid);
                        _procCommand.Parameters.Add(_cccd_cckid);
                        _procCommand.Parameters.Add(_result);

                        // Each element must be a Hashtable, or the foreach cast throws
                        // InvalidCastException. No transaction is started here, so a failure on
                        // one row leaves earlier rows already executed and the method throws
                        // without returning any results.
                        foreach (Hashtable _data in vrpData)
                        {
                            // A missing key reads as null from the Hashtable. Convert.ToInt64 and
                            // Convert.ToInt32 turn null into 0, and Convert.ToString turns it into
                            // an empty string, so a row lacking ccd_date is sent with the date
                            // converted from 0.
                            _date.Value = Cl_Converter.ConvertLongToDateTime(Convert.ToInt64(_data["ccd_date"]));
                            _serialnumber.Value = Convert.ToString(_data["ccd_serialnumber"]);
                            _cccd_desc.Value = Convert.ToString(_data["ccd_desc"]);
                            _cccd_shopid.Value = Convert.ToInt32(_data["ccd_cu_id"]);
                            _cccd_cckid.Value = Convert.ToInt32(_data["ccd_cck_id"]);
                            // Each call starts with -1 in @result rather than the value left by
                            // the previous row.
                            _result.Value = -1;

                            _procCommand.ExecuteNonQuery();

                            // ccd_result is added to the caller's own Hashtable, so vrpData is
                            // changed in place. A row that already has a ccd_result key makes
                            // Hashtable.Add throw ArgumentException after the procedure has run
                            // for it.
                            _data.Add("ccd_result", Convert.ToInt32(_result.Value));
                            _outputList.Add(_data);
                        }

                        // Returns only after every row has been executed, with the rows in their
                        // input order.
                        return JSON.JSON.JsonEncode(_outputList);
                    }
                }
                else throw new Exception("Brak procedury potwierdzającej. (zzs_cor_CakeDeliveryStatusBySerialNumberSet)");
            }
        }
    }
}
