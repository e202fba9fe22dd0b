using System.Collections.Generic;
using MobileBase.Entity;
using MobileBase.Buisness;
using System.Collections;

namespace CustomPrices
{
	/// <summary>
	/// class for access to functions
	/// </summary>
	public class Cl_CustomPrices
	{
		#region CustomPrices

		/// <summary>
		/// number of custom prices for current deviceId that have not been sent to the device
		/// </summary>
		/// <param name="vrpConnection">sql connection</param>
		/// <param name="vrpPacketSize">maximum number of records per packet</param>
		/// <param name="vrpDeviceId">username</param>
		/// <param name="vrpExistingCount">number of packet sent to the device before this call</param>
		/// <returns>number of custom prices that have not been sent to the device for current deviceId</returns>
		public static string CustomPricesCount(System.Data.SqlClient.SqlConnection vrpConnection, int vrpPacketSize, string vrpDeviceId, int vrpExistingCount)
		{
			// GetCount receives the number of packets already sent, so the stored procedure can
			// leave out the records those packets carried.
			int numberOfRecords;
			numberOfRecords = ClM_Object.GetCount(vrpConnection, vrpDeviceId, "zzs_mob_CustomPricesCount", vrpExistingCount);

			// Zero pending records means the full transfer of custom prices is over, so the
			// session is closed here without waiting for the device to ask for it.
			if (numberOfRecords == 0)
			{
				CustomPricesEND(vrpConnection, vrpDeviceId);
			}

			// The total reported is the remaining records plus the records the earlier packets
			// held, so the device sees a steady overall size while resuming. With a packet size of
			// 100, 2 packets already sent and 50 left, the total is 50 + 2 * 100 = 250.
			return ClM_Object.ConvertCountToJSON(numberOfRecords + vrpExistingCount * vrpPacketSize, vrpPacketSize);
		}

		/// <summary>
		/// list of custom prices for current deviceId that have not been sent to the device
		/// </summary>
		/// <param name="vrpConnection">sql connection</param>
		/// <param name="vrpNumberOfRecords">maximum number of records per packet</param>
		/// <param name="vrpDeviceId">username</param>
		/// <returns>custom prices in format JSON</returns>
		public static string ListCustomPrices(System.Data.SqlClient.SqlConnection vrpConnection, int vrpNumberOfRecords, string vrpDeviceId)
		{
			List<Entity.ClE_CustomPrice> lcustomPrices;
			// The packet size is passed on as the maximum number of rows to read, so one call
			// returns at most one packet.
			lcustomPrices = Buisness.ClM_CustomPrice.ListCustomPrices(vrpConnection, vrpDeviceId, vrpNumberOfRecords);
			return Buisness.ClM_CustomPrice.ConvertToJSON(lcustomPrices);
		}

		/// <summary>
		/// Ends the procedure for CustomPrices
		/// </summary>
		/// <param name="vrpConnection">connection</param>
		/// <param name="vrpDeviceId">device id</param>
		public static void CustomPricesEND(System.Data.SqlClient.SqlConnection vrpConnection, string vrpDeviceId)
		{
			// The key column names given here ("pr_id" with no second or third key) have to match
			// the ones used by CustomPricesOK and CustomPricesModifiedCount, or the end, the
			// acknowledgement and the change count would work on different sets of records.
			ClM_Object.ProcedureEND(vrpConnection, vrpDeviceId, "pr_id", null, null);
		}

		/// <summary>
		/// sets number of records that were taken since the last CustomPricesOK call to the device
		/// </summary>
		/// <param name="vrpConnection">sql connection</param>
		/// <param name="vrpNumberOfRecords">number of custom prices</param>
		/// <param name="vrpDeviceId">username</param>
		public static void CustomPricesOK(System.Data.SqlClient.SqlConnection vrpConnection, int vrpNumberOfRecords, string vrpDeviceId)
		{
			// This records how many records the device confirmed, using the same key columns as
			// CustomPricesEND, so the next count starts after the acknowledged records.
			ClM_Object.ProcedureOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "pr_id", null, null);
		}

		/// <summary>
		/// number of changed customer prices for current deviceId that have not been sent to the device
		/// </summary>
		/// <param name="vrpConnection">sql connection</param>
		/// <param name="vrpNumberOfRecords">maximum number of records per packet</param>
		/// <param name="vrpDeviceId">username</param>
		/// <returns>number of changed customer prices that have not been sent to the device for current deviceId</returns>
		public static string CustomPricesModifiedCount(System.Data.SqlClient.SqlConnection vrpConnection, int vrpNumberOfRecords, string vrpDeviceId)
		{
			// The new instance is thrown away at once, because GetChangesCount returns the object
			// that gets used.
			ClE_ChangesCount lchangesCount = new ClE_ChangesCount();
			lchangesCount = ClM_Object.GetChangesCount(vrpConnection, "pr_id", null, null, vrpDeviceId);

			// The packet size goes along with the change counts so the JSON can state how the
			// changes split into packets.
			return ClM_Object.ConvertChangesCountToJSON(lchangesCount, vrpNumberOfRecords);
		}

		/// <summary>
		/// list of CustomPrices for current deviceId that have not been sent to the device
		/// </summary>
		/// <param name="vrpConnection">sql connection</param>
		/// <param name="vrpNumberOfRecords">maximum number of records per packet</param>
		/// <param name="vrpPacketNumber">number of packet sent to the device before this call</param>
		/// <param name="vrpTimestamp">last modified time</param>
		/// <param name="vrpDeviceId">username</param>
		/// <returns>CustomPrices in format JSON</returns>
		public static string ListCustomPricesModified(System.Data.SqlClient.SqlConnection vrpConnection, int vrpNumberOfRecords, int vrpPacketNumber, long vrpTimestamp, string vrpDeviceId)
		{

			List<Entity.ClE_CustomPrice> lcustomPrice;
			// The timestamp marks the point from which changes are listed, and the packet number
			// says how many packets of this change set were already sent.
			lcustomPrice = Buisness.ClM_CustomPrice.ListCustomPricesModified(vrpConnection, vrpTimestamp, vrpNumberOfRecords, vrpDeviceId, vrpPacketNumber);

			return Buisness.ClM_CustomPrice.ConvertToJSON(lcustomPrice);

		}

		/// <summary>
		/// Ends the procedure for CustomPrices modified
		/// </summary>
		/// <param name="vrpConnection">connection</param>
		/// <param name="vrpDeviceId">device id</param>
		public static void CustomPricesModifiedEND(System.Data.SqlClient.SqlConnection vrpConnection, string vrpDeviceId, long vrpTimestamp)
		{
			// The end of the modified transfer takes the timestamp so the next change listing can
			// start from it.
			ClM_Object.ProcedureModifiedEND(vrpConnection, vrpDeviceId, vrpTimestamp, "pr_id", null, null);
		}

		/// <summary>
		/// sets number of records that were taken since the last CustomPricesOK call to the device
		/// </summary>
		/// <param name="vrpConnection">sql connection</param>
		/// <param name="vrpNumberOfRecords">number of records</param>
		/// <param name="vrpDeviceId">username</param>
		/// <param name="vrpPacketNumber">number of packet sent to the device before this call</param>
		/// <param name="vrpTimestamp">last modified time</param>
		public static void CustomPricesModifiedOK(System.Data.SqlClient.SqlConnection vrpConnection, int vrpNumberOfRecords, string vrpDeviceId, int vrpPacketNumber, long vrpTimestamp)
		{
			// The acknowledgement carries the packet number and timestamp so that confirmed
			// packets of the same change set are not sent again.
			ClM_Object.ProcedureModifiedOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "pr_id", null, null, vrpPacketNumber, vrpTimestamp);
		}



		#endregion

		#region Customer

		/// <summary>
		/// number of customers for current deviceId that have not been sent to the device
		/// </summary>
		/// <param name="vrpConnection">sql connection</param>
		/// <param name="vrpPacketSize">maximum number of records per packet</param>
		/// <param name="vrpDeviceId">username</param>
		/// <param name="vrpExistingCount">number of packet sent to the device before this call</param>
		/// <returns>number of customers that have not been sent to the device for current deviceId</returns>
		public static string CustomerCount(System.Data.SqlClient.SqlConnection vrpConnection, int vrpPacketSize, string vrpDeviceId, int vrpExistingCount)
		{
			int numberOfRecords;
			// The count is passed the number of packets already sent, the same as for custom
			// prices.
			numberOfRecords = ClM_Object.GetCount(vrpConnection, vrpDeviceId, "zzs_mob_CustomPricesCustomerCount", vrpExistingCount);

			// When no customers are left, the customer transfer is closed at once.
			if (numberOfRecords == 0)
			{
				CustomerEND(vrpConnection, vrpDeviceId);
			}

			// Earlier packets are added back in, for example 3 packets of 100 already sent with 20
			// left gives 320.
			return ClM_Object.ConvertCountToJSON(numberOfRecords + vrpExistingCount * vrpPacketSize, vrpPacketSize);
		}

		/// <summary>
		/// list of customers for current deviceId that have not been sent to the device
		/// </summary>
		/// <param name="vrpConnection">sql connection</param>
		/// <param name="vrpNumberOfRecords">maximum number of records per packet</param>
		/// <param name="vrpDeviceId">username</param>
		/// <returns>customers in format JSON</returns>
		public static string ListCustomer(System.Data.SqlClient.SqlConnection vrpConnection, int vrpNumberOfRecords, string vrpDeviceId)
		{
			List<Entity.ClE_Customer> lcustomer;
			lcustomer = Buisness.ClM_Customer.ListCustomer(vrpConnection, vrpDeviceId, vrpNumberOfRecords);
			return Buisness.ClM_Customer.ConvertToJSON(lcustomer);
		}

		/// <summary>
		/// Ends the procedure for Customer
		/// </summary>
		/// <param name="vrpConnection">connection</param>
		/// <param name="vrpDeviceId">device id</param>
		public static void CustomerEND(System.Data.SqlClient.SqlConnection vrpConnection, string vrpDeviceId)
		{
			// Customer rows use the key pair "pr_id" and "pk_id", and CustomerOK and the customer
			// change methods use the same pair.
			ClM_Object.ProcedureEND(vrpConnection, vrpDeviceId, "pr_id", "pk_id", null);
		}

		/// <summary>
		/// sets number of records that were taken since the last CustomerOK call to the device
		/// </summary>
		/// <param name="vrpConnection">sql connection</param>
		/// <param name="vrpNumberOfRecords">number of customers</param>
		/// <param name="vrpDeviceId">username</param>
		public static void CustomerOK(System.Data.SqlClient.SqlConnection vrpConnection, int vrpNumberOfRecords, string vrpDeviceId)
		{
			ClM_Object.ProcedureOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "pr_id", "pk_id", null);
		}

		/// <summary>
		/// number of changed customers for current deviceId that have not been sent to the device
		/// </summary>
		/// <param name="vrpConnection">sql connection</param>
		/// <param name="vrpNumberOfRecords">maximum number of records per packet</param>
		/// <param name="vrpDeviceId">username</param>
		/// <returns>number of changed customers that have not been sent to the device for current deviceId</returns>
		public static string CustomerModifiedCount(System.Data.SqlClient.SqlConnection vrpConnection, int vrpNumberOfRecords, string vrpDeviceId)
		{
			ClE_ChangesCount lchangesCount = new ClE_ChangesCount();
			lchangesCount = ClM_Object.GetChangesCount(vrpConnection, "pr_id", "pk_id", null, vrpDeviceId);

			return ClM_Object.ConvertChangesCountToJSON(lchangesCount, vrpNumberOfRecords);
		}

		/// <summary>
		/// list of Customer for current deviceId that have not been sent to the device
		/// </summary>
		/// <param name="vrpConnection">sql connection</param>
		/// <param name="vrpNumberOfRecords">maximum number of records per packet</param>
		/// <param name="vrpPacketNumber">number of packet sent to the device before this call</param>
		/// <param name="vrpTimestamp">last modified time</param>
		/// <param name="vrpDeviceId">username</param>
		/// <returns>Customers in format JSON</returns>
		public static string ListCustomerModified(System.Data.SqlClient.SqlConnection vrpConnection, int vrpNumberOfRecords, int vrpPacketNumber, long vrpTimestamp, string vrpDeviceId)
		{

			List<Entity.ClE_Customer> lcustomer;
			lcustomer = Buisness.ClM_Customer.ListCustomerModified(vrpConnection, vrpTimestamp, vrpNumberOfRecords, vrpDeviceId, vrpPacketNumber);

			// Changed customers go through ConvertToJSONChanges, unlike the full list and the
			// other modified lists, which use ConvertToJSON.
			return Buisness.ClM_Customer.ConvertToJSONChanges(lcustomer);

		}

		/// <summary>
		/// Ends the procedure for Customer modified
		/// </summary>
		/// <param name="vrpConnection">connection</param>
		/// <param name="vrpDeviceId">device id</param>
		public static void CustomerModifiedEND(System.Data.SqlClient.SqlConnection vrpConnection, string vrpDeviceId, long vrpTimestamp)
		{
			ClM_Object.ProcedureModifiedEND(vrpConnection, vrpDeviceId, vrpTimestamp, "pr_id", "pk_id", null);
		}

		/// <summary>
		/// sets number of records that were taken since the last CustomerModifiedOK call to the device
		/// </summary>
		/// <param name="vrpConnection">sql connection</param>
		/// <param name="vrpNumberOfRecords">number of records</param>
		/// <param name="vrpDeviceId">username</param>
		/// <param name="vrpPacketNumber">number of packet sent to the device before this call</param>
		/// <param name="vrpTimestamp">last modified time</param>
		public static void CustomerModifiedOK(System.Data.SqlClient.SqlConnection vrpConnection, int vrpNumberOfRecords, string vrpDeviceId, int vrpPacketNumber, long vrpTimestamp)
		{
			ClM_Object.ProcedureModifiedOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "pr_id", "pk_id", null, vrpPacketNumber, vrpTimestamp);
		}



		#endregion

		#region Product

		/// <summary>
		/// number of products for current deviceId that have not been sent to the device
		/// </summary>
		/// <param name="vrpConnection">sql connection</param>
		/// <param name="vrpPacketSize">maximum number of records per packet</param>
		/// <param name="vrpDeviceId">username</param>
		/// <param name="vrpExistingCount">number of packet sent to the device before this call</param>
		/// <returns>number of products that have not been sent to the device for current deviceId</returns>
		public static string ProductCount(System.Data.SqlClient.SqlConnection vrpConnection, int vrpPacketSize, string vrpDeviceId, int vrpExistingCount)
		{
			int numberOfRecords;
			// The count is passed the number of packets already sent, so records from earlier
			// packets are left out.
			numberOfRecords = ClM_Object.GetCount(vrpConnection, vrpDeviceId, "zzs_mob_CustomPricesProductCount", vrpExistingCount);

			// When no products are left, the product transfer is closed at once.
			if (numberOfRecords == 0)
			{
				ProductEND(vrpConnection, vrpDeviceId);
			}

			// Total = remaining + packets sent * packet size, for example 10 + 1 * 50 = 60.
			return ClM_Object.ConvertCountToJSON(numberOfRecords + vrpExistingCount * vrpPacketSize, vrpPacketSize);
		}

		/// <summary>
		/// list of products for current deviceId that have not been sent to the device
		/// </summary>
		/// <param name="vrpConnection">sql connection</param>
		/// <param name="vrpNumberOfRecords">maximum number of records per packet</param>
		/// <param name="vrpDeviceId">username</param>
		/// <returns>products in format JSON</returns>
		public static string ListProduct(System.Data.SqlClient.SqlConnection vrpConnection, int vrpNumberOfRecords, string vrpDeviceId)
		{
			List<Entity.ClE_Product> lproduct;
			lproduct = Buisness.ClM_Product.ListProduct(vrpConnection, vrpDeviceId, vrpNumberOfRecords);
			return Buisness.ClM_Product.ConvertToJSON(lproduct);
		}

		/// <summary>
		/// Ends the procedure for Product
		/// </summary>
		/// <param name="vrpConnection">connection</param>
		/// <param name="vrpDeviceId">device id</param>
		public static void ProductEND(System.Data.SqlClient.SqlConnection vrpConnection, string vrpDeviceId)
		{
			// Product rows use the key pair "pr_id" and "pt_id", and ProductOK and the product
			// change methods use the same pair.
			ClM_Object.ProcedureEND(vrpConnection, vrpDeviceId, "pr_id", "pt_id", null);
		}

		/// <summary>
		/// sets number of records that were taken since the last ProductOK call to the device
		/// </summary>
		/// <param name="vrpConnection">sql connection</param>
		/// <param name="vrpNumberOfRecords">number of Product</param>
		/// <param name="vrpDeviceId">username</param>
		public static void ProductOK(System.Data.SqlClient.SqlConnection vrpConnection, int vrpNumberOfRecords, string vrpDeviceId)
		{
			ClM_Object.ProcedureOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "pr_id", "pt_id", null);
		}

		/// <summary>
		/// number of changed product for current deviceId that have not been sent to the device
		/// </summary>
		/// <param name="vrpConnection">sql connection</param>
		/// <param name="vrpNumberOfRecords">maximum number of records per packet</param>
		/// <param name="vrpDeviceId">username</param>
		/// <returns>number of changed product that have not been sent to the device for current deviceId</returns>
		public static string ProductModifiedCount(System.Data.SqlClient.SqlConnection vrpConnection, int vrpNumberOfRecords, string vrpDeviceId)
		{
			ClE_ChangesCount lchangesCount = new ClE_ChangesCount();
			lchangesCount = ClM_Object.GetChangesCount(vrpConnection, "pr_id", "pt_id", null, vrpDeviceId);

			return ClM_Object.ConvertChangesCountToJSON(lchangesCount, vrpNumberOfRecords);
		}

		/// <summary>
		/// list of Product for current deviceId that have not been sent to the device
		/// </summary>
		/// <param name="vrpConnection">sql connection</param>
		/// <param name="vrpNumberOfRecords">maximum number of records per packet</param>
		/// <param name="vrpPacketNumber">number of packet sent to the device before this call</param>
		/// <param name="vrpTimestamp">last modified time</param>
		/// <param name="vrpDeviceId">username</param>
		/// <returns>Products in format JSON</returns>
		public static string ListProductModified(System.Data.SqlClient.SqlConnection vrpConnection, int vrpNumberOfRecords, int vrpPacketNumber, long vrpTimestamp, string vrpDeviceId)
		{

			List<Entity.ClE_Product> lproduct;
			lproduct = Buisness.ClM_Product.ListProductModified(vrpConnection, vrpTimestamp, vrpNumberOfRecords, vrpDeviceId, vrpPacketNumber);

			return Buisness.ClM_Product.ConvertToJSON(lproduct);

		}

		/// <summary>
		/// Ends the procedure for Product modified
		/// </summary>
		/// <param name="vrpConnection">connection</param>
		/// <param name="vrpDeviceId">device id</param>
		public static void ProductModifiedEND(System.Data.SqlClient.SqlConnection vrpConnection, string vrpDeviceId, long vrpTimestamp)
		{
			ClM_Object.ProcedureModifiedEND(vrpConnection, vrpDeviceId, vrpTimestamp, "pr_id", "pt_id", null);
		}

		/// <summary>
		/// sets number of records that were taken since the last ProductModifiedOK call to the device
		/// </summary>
		/// <param name="vrpConnection">sql connection</param>
		/// <param name="vrpNumberOfRecords">number of records</param>
		/// <param name="vrpDeviceId">username</param>
		/// <param name="vrpPacketNumber">number of packet sent to the device before this call</param>
		/// <param name="vrpTimestamp">last modified time</param>
		public static void ProductModifiedOK(System.Data.SqlClient.SqlConnection vrpConnection, int vrpNumberOfRecords, string vrpDeviceId, int vrpPacketNumber, long vrpTimestamp)
		{
			ClM_Object.ProcedureModifiedOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "pr_id", "pt_id", null, vrpPacketNumber, vrpTimestamp);
		}



		#endregion

		#region Warehouse

		/// <summary>
		/// number of warehouses for current deviceId that have not been sent to the device
		/// </summary>
		/// <param name="vrpConnection">sql connection</param>
		/// <param name="vrpPacketSize">maximum number of records per packet</param>
		/// <param name="vrpDeviceId">username</param>
		/// <param name="vrpExistingCount">number of packet sent to the device before this call</param>
		/// <returns>number of warehouses that have not been sent to the device for current deviceId</returns>
		public static string WarehouseCount(System.Data.SqlClient.SqlConnection vrpConnection, int vrpPacketSize, string vrpDeviceId, int vrpExistingCount)
		{
			int numberOfRecords;
			// The count is passed the number of packets already sent, so records from earlier
			// packets are left out.
			numberOfRecords = ClM_Object.GetCount(vrpConnection, vrpDeviceId, "zzs_mob_CustomPricesWarehouseCount", vrpExistingCount);

			// When no warehouses are left, the warehouse transfer is closed at once.
			if (numberOfRecords == 0)
			{
				WarehouseEND(vrpConnection, vrpDeviceId);
			}

			// Total = remaining + packets sent * packet size, for example 0 + 4 * 25 = 100, which
			// is reported even after the transfer has ended.
			return ClM_Object.ConvertCountToJSON(numberOfRecords + vrpExistingCount * vrpPacketSize, vrpPacketSize);
		}

		/// <summary>
		/// list of warehouses for current deviceId that have not been sent to the device
		/// </summary>
		/// <param name="vrpConnection">sql connection</param>
		/// <param name="vrpNumberOfRecords">maximum number of records per packet</param>
		/// <param name="vrpDeviceId">username</param>
		/// <returns>warehouses in format JSON</returns>
		public static string ListWarehouse(System.Data.SqlClient.SqlConnection vrpConnection, int vrpNumberOfRecords, string vrpDeviceId)
		{
			List<Entity.ClE_Warehouse> lwarehouse;
			lwarehouse = Buisness.ClM_Warehouse.ListWarehouse(vrpConnection, vrpDeviceId, vrpNumberOfRecords);
			return Buisness.ClM_Warehouse.ConvertToJSON(lwarehouse);
		}

		/// <summary>
		/// Ends the procedure for Warehouse
		/// </summary>
		/// <param name="vrpConnection">connection</param>
		/// <param name="vrpDeviceId">device id</param>
		public static void WarehouseEND(System.Data.SqlClient.SqlConnection vrpConnection, string vrpDeviceId)
		{
			// Warehouse rows use the key pair "pr_id" and "pm_id", and WarehouseOK and the
			// warehouse change methods use the same pair.
			ClM_Object.ProcedureEND(vrpConnection, vrpDeviceId, "pr_id", "pm_id", null);
		}

		/// <summary>
		/// sets number of records that were taken since the last WarehouseOK call to the device
		/// </summary>
		/// <param name="vrpConnection">sql connection</param>
		/// <param name="vrpNumberOfRecords">number of warehouses</param>
		/// <param name="vrpDeviceId">username</param>
		public static void WarehouseOK(System.Data.SqlClient.SqlConnection vrpConnection, int vrpNumberOfRecords, string vrpDeviceId)
		{
			ClM_Object.ProcedureOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "pr_id", "pm_id", null);
		}

		/// <summary>
		/// number of changed warehouses for current deviceId that have not been sent to the device
		/// </summary>
		/// <param name="vrpConnection">sql connection</param>
		/// <param name="vrpNumberOfRecords">maximum number of records per packet</param>
		/// <param name="vrpDeviceId">username</param>
		/// <returns>number of changed warehouses that have not been sent to the device for current deviceId</returns>
		public static string WarehouseModifiedCount(System.Data.SqlClient.SqlConnection vrpConnection, int vrpNumberOfRecords, string vrpDeviceId)
		{
			ClE_ChangesCount lchangesCount = new ClE_ChangesCount();
			lchangesCount = ClM_Object.GetChangesCount(vrpConnection, "pr_id", "pm_id", null, vrpDeviceId);

			return ClM_Object.ConvertChangesCountToJSON(lchangesCount, vrpNumberOfRecords);
		}

		/// <summary>
		/// list of Warehouse for current deviceId that have not been sent to the device
		/// </summary>
		/// <param name="vrpConnection">sql connection</param>
		/// <param name="vrpNumberOfRecords">maximum number of records per packet</param>
		/// <param name="vrpPacketNumber">number of packet sent to the device before this call</param>
		/// <param name="vrpTimestamp">last modified time</param>
		/// <param name="vrpDeviceId">username</param>
		/// <returns>Warehouses in format JSON</returns>
		public static string ListWarehouseModified(System.Data.SqlClient.SqlConnection vrpConnection, int vrpNumberOfRecords, int vrpPacketNumber, long vrpTimestamp, string vrpDeviceId)
		{

			List<Entity.ClE_Warehouse> lwarehouse;
			lwarehouse = Buisness.ClM_Warehouse.ListWarehouseModified(vrpConnection, vrpTimestamp, vrpNumberOfRecords, vrpDeviceId, vrpPacketNumber);

			return Buisness.ClM_Warehouse.ConvertToJSON(lwarehouse);

		}

		/// <summary>
		/// Ends the procedure for Warehouse modified
		/// </summary>
		/// <param name="vrpConnection">connection</param>
		/// <param name="vrpDeviceId">device id</param>
		public static void WarehouseModifiedEND(System.Data.SqlClient.SqlConnection vrpConnection, string vrpDeviceId, long vrpTimestamp)
		{
			ClM_Object.ProcedureModifiedEND(vrpConnection, vrpDeviceId, vrpTimestamp, "pr_id", "pm_id", null);
		}

		/// <summary>
		/// sets number of records that were taken since the last WarehouseModifiedOK call to the device
		/// </summary>
		/// <param name="vrpConnection">sql connection</param>
		/// <param name="vrpNumberOfRecords">number of records</param>
		/// <param name="vrpDeviceId">username</param>
		/// <param name="vrpPacketNumber">number of packet sent to the device before this call</param>
		/// <param name="vrpTimestamp">last modified time</param>
		public static void WarehouseModifiedOK(System.Data.SqlClient.SqlConnection vrpConnection, int vrpNumberOfRecords, string vrpDeviceId, int vrpPacketNumber, long vrpTimestamp)
		{
			ClM_Object.ProcedureModifiedOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "pr_id", "pm_id", null, vrpPacketNumber, vrpTimestamp);
		}



		#endregion

		#region Priority

		/// <summary>
		/// number of priorities for current deviceId that have not been sent to the device
		/// </summary>
		/// <param name="vrpConnection">sql connection</param>
		/// <param name="vrpPacketSize">maximum number of records per packet</param>
		/// <param name="vrpDeviceId">username</param>
		/// <param name="vrpExistingCount">number of packet sent to the device before this call</param>
		/// <returns>number of priorities that have not been sent to the device for current deviceId</returns>
		public static string PriorityCount(System.Data.SqlClient.SqlConnection vrpConnection, int vrpPacketSize, string vrpDeviceId, int vrpExistingCount)
		{
			int numberOfRecords;
			// The count is passed the number of packets already sent, so records from earlier
			// packets are left out.
			numberOfRecords = ClM_Object.GetCount(vrpConnection, vrpDeviceId, "zzs_mob_CustomPricesPriorityCount", vrpExistingCount);

			// When no priorities are left, the priority transfer is closed at once.
			if (numberOfRecords == 0)
			{
				PriorityEND(vrpConnection, vrpDeviceId);
			}

			// Total = remaining + packets sent * packet size, the same formula as for the other
			// record types.
			return ClM_Object.ConvertCountToJSON(numberOfRecords + vrpExistingCount * vrpPacketSize, vrpPacketSize);
		}

		/// <summary>
		/// list of PricesPriority for current deviceId that have not been sent to the device
		/// </summary>
		/// <param name="vrpConnection">sql connection</param>
		/// <param name="vrpNumberOfRecords">maximum number of records per packet</param>
		/// <param name="vrpDeviceId">username</param>
		/// <returns>Priorities in format JSON</returns>
		public static string PricesPriority(System.Data.SqlClient.SqlConnection vrpConnection, int vrpNumberOfRecords, string vrpDeviceId)
		{
			List<Entity.ClE_Priority> lpriorities;
			lpriorities = Buisness.ClM_Priority.ListPriority(vrpConnection, vrpDeviceId, vrpNumberOfRecords);
			return Buisness.ClM_Priority.ConvertToJSON(lpriorities);
		}

		/// <summary>
		/// Ends the procedure for Priority
		/// </summary>
		/// <param name="vrpConnection">connection</param>
		/// <param name="vrpDeviceId">device id</param>
		public static void PriorityEND(System.Data.SqlClient.SqlConnection vrpConnection, string vrpDeviceId)
		{
			// Priority rows use the key pair "pr_id" and "xor_id", and PriorityOK and the priority
			// change methods use the same pair.
			ClM_Object.ProcedureEND(vrpConnection, vrpDeviceId, "pr_id", "xor_id", null);
		}

		/// <summary>
		/// sets number of records that were taken since the last PriorityOK call to the device
		/// </summary>
		/// <param name="vrpConnection">sql connection</param>
		/// <param name="vrpNumberOfRecords">number of priorities</param>
		/// <param name="vrpDeviceId">username</param>
		public static void PriorityOK(System.Data.SqlClient.SqlConnection vrpConnection, int vrpNumberOfRecords, string vrpDeviceId)
		{
			ClM_Object.ProcedureOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "pr_id", "xor_id", null);
		}

		/// <summary>
		/// number of changed priorities for current deviceId that have not been sent to the device
		/// </summary>
		/// <param name="vrpConnection">sql connection</param>
		/// <param name="vrpNumberOfRecords">maximum number of records per packet</param>
		/// <param name="vrpDeviceId">username</param>
		/// <returns>number of changed priorities that have not been sent to the device for current deviceId</returns>
		public static string PriorityModifiedCount(System.Data.SqlClient.SqlConnection vrpConnection, int vrpNumberOfRecords, string vrpDeviceId)
		{
			ClE_ChangesCount lchangesCount = new ClE_ChangesCount();
			lchangesCount = ClM_Object.GetChangesCount(vrpConnection, "pr_id", "xor_id", null, vrpDeviceId);

			return ClM_Object.ConvertChangesCountToJSON(lchangesCount, vrpNumberOfRecords);
		}

		/// <summary>
		/// list of PricesPriority for current deviceId that have not been sent to the device
		/// </summary>
		/// <param name="vrpConnection">sql connection</param>
		/// <param name="vrpNumberOfRecords">maximum number of records per packet</param>
		/// <param name="vrpPacketNumber">number of packet sent to the device before this call</param>
		/// <param name="vrpTimestamp">last modified time</param>
		/// <param name="vrpDeviceId">username</param>
		/// <returns>Priorities in format JSON</returns>
		public static string ListPriorityModified(System.Data.SqlClient.SqlConnection vrpConnection, int vrpNumberOfRecords, int vrpPacketNumber, long vrpTimestamp, string vrpDeviceId)
		{

			List<Entity.ClE_Priority> lpriorities;
			lpriorities = Buisness.ClM_Priority.ListPriorityModified(vrpConnection, vrpTimestamp, vrpNumberOfRecords, vrpDeviceId, vrpPacketNumber);

			return Buisness.ClM_Priority.ConvertToJSON(lpriorities);

		}

		/// <summary>
		/// Ends the procedure for PriorityModified
		/// </summary>
		/// <param name="vrpConnection">connection</param>
		/// <param name="vrpDeviceId">device id</param>
		public static void PriorityModifiedEND(System.Data.SqlClient.SqlConnection vrpConnection, string vrpDeviceId, long vrpTimestamp)
		{
			ClM_Object.ProcedureModifiedEND(vrpConnection, vrpDeviceId, vrpTimestamp, "pr_id", "xor_id", null);
		}

		/// <summary>
		/// sets number of records that were taken since the last PriorityModifiedOK call to the device
		/// </summary>
		/// <param name="vrpConnection">sql connection</param>
		/// <param name="vrpNumberOfRecords">number of records</param>
		/// <param name="vrpDeviceId">username</param>
		/// <param name="vrpPacketNumber">number of packet sent to the device before this call</param>
		/// <param name="vrpTimestamp">last modified time</param>
		public static void PriorityModifiedOK(System.Data.SqlClient.SqlConnection vrpConnection, int vrpNumberOfRecords, string vrpDeviceId, int vrpPacketNumber, long vrpTimestamp)
		{
			ClM_Object.ProcedureModifiedOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "pr_id", "xor_id", null, vrpPacketNumber, vrpTimestamp);
		}


		#endregion

		#region Add

		/// <summary>
		/// Insert a Customer with CustomPriceId
		/// </summary>
		/// <param name="vrpConnection">connection</param>
		/// <param name="vrpData">data to add</param>
		/// <returns>result of the save in format JSON</returns>
		public static string CustomerAdd(System.Data.SqlClient.SqlConnection vrpConnection, System.Collections.Hashtable vrpData)
		{
			// Whatever CustomerSave returns is encoded as JSON as it is, so the device receives
			// the save result directly.
			return JSON.JSON.JsonEncode(Buisness.ClM_Customer.CustomerSave(vrpConnection, vrpData));
		}

		/// <summary>
		/// Insert a Warehouse with CustomPriceId
		/// </summary>
		/// <param name="vrpConnection">connection</param>
		/// <param name="vrpData">data to add</param>
		/// <returns>result of the save in format JSON</returns>
		public static string WarehouseAdd(System.Data.SqlClient.SqlConnection vrpConnection, System.Collections.Hashtable vrpData)
		{
			// Whatever WarehouseSave returns is encoded as JSON and sent back to the device
			// unchanged.
			return JSON.JSON.JsonEncode(Buisness.ClM_Warehouse.WarehouseSave(vrpConnection, vrpData));
		}

		/// <summary>
		/// Insert a Product with CustomPriceId
		/// </summary>
		/// <param name="vrpConnection">connection</param>
		/// <param name="vrpData">data to add</param>
		/// <returns>result of the save in format JSON</returns>
		public static string ProductAdd(System.Data.SqlClient.SqlConnection vrpConnection, System.Collections.Hashtable vrpData)
		{
			// Whatever ProductSave returns is encoded as JSON and sent back to the device
			// unchanged.
			return JSON.JSON.JsonEncode(Buisness.ClM_Product.ProductSave(vrpConnection, vrpData));
		}

		/// <summary>
		/// Insert a CustomPrice
		/// </summary>
		/// <param name="vrpConnection">connection</param>
		/// <param name="vrpData">data to add</param>
		/// <returns>result of the save in format JSON</returns>
		public static string CustomPriceAdd(System.Data.SqlClient.SqlConnection vrpConnection, System.Collections.Hashtable vrpData)
		{
			// Whatever CustomPriceSave returns is encoded as JSON and sent back to the device
			// unchanged.
			return JSON.JSON.JsonEncode(Buisness.ClM_CustomPrice.CustomPriceSave(vrpConnection, vrpData));
		}


		#endregion


	}
}
