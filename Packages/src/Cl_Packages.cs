/*
 * Public entry points for syncing packages and inventory to a device. Each is a thin wrapper that
 * passes a caller-opened SqlConnection, a device id and sizes to ClM_Object helpers or to the
 * ClM_Package and ClM_Inventory list-and-serialise pairs. Each entity has a full-sync group
 * (count, list, END, OK) and a modified group with the same shape that adds a timestamp and a
 * packet number. The package and inventory groups differ only in procedure names and in the key
 * column passed to the shared helpers, pd_id or in_id.
 */
using System.Data.SqlTypes;
using Packages.Business;
using Packages.Entity;
using Packages.Utilities;
using System.Data.SqlClient;
using MobileBase.Entity;
using MobileBase.Buisness;

namespace Packages
{
    public class Cl_Packages
    {
        #region Packages

        /// <summary>
        /// The reported total is tangoCount plus vrpExistingCount whole packets. Example: GetCount
        /// returns 35, with vrpExistingCount 2 and vrpPacketSize 100, giving 35 + 200 = 235, which
        /// goes to ConvertCountToJSON with packet size 100.
        /// </summary>
        public static string PackageCount(SqlConnection vrpConnection, int vrpPacketSize, string vrpDeviceId, int vrpExistingCount)
        {
            int tangoCount = ClM_Object.GetCount(vrpConnection, vrpDeviceId, "zzs_mob_PackageCount", vrpExistingCount);
            // When GetCount returns 0, PackageEND runs on the same connection before the JSON is
            // built, so the end step happens inside the count call.
            if (tangoCount == 0)
            {
                PackageEND(vrpConnection, vrpDeviceId);
            }
            // vrpExistingCount * vrpPacketSize is int arithmetic and wraps on overflow in the
            // default unchecked context.
            return ClM_Object.ConvertCountToJSON(tangoCount + (vrpExistingCount * vrpPacketSize), vrpPacketSize);
        }

        public static string ListPackage(SqlConnection vrpConnection, int vrpNumberOfRecords, string vrpDeviceId)
        {
            // The whole list is built in memory before encoding, so vrpNumberOfRecords bounds both
            // the rows read and the size of the JSON.
            return ClM_Package.ConvertToJSON(ClM_Package.ListPackage(vrpConnection, vrpDeviceId, vrpNumberOfRecords));
        }

        public static void PackageEND(SqlConnection vrpConnection, string vrpDeviceId)
        {
            // The key column name pd_id tells the shared END helper which entity it is acting on;
            // the two trailing nulls are passed through unchanged.
            ClM_Object.ProcedureEND(vrpConnection, vrpDeviceId, "pd_id", null, null);
        }

        public static void PackageOK(SqlConnection vrpConnection, int vrpNumberOfRecords, string vrpDeviceId)
        {
            ClM_Object.ProcedureOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "pd_id", null, null);
        }

        #endregion


        #region Modified

        public static string PackageModifiedCount(SqlConnection vrpConnection, int vrpNumberOfRecords, string vrpDeviceId, long vrpTimestamp)
        {
            ClE_ChangesCount tangoChangesCount = new ClE_ChangesCount();
            // GetChangesCount is keyed by pd_id and the device id; its result goes to
            // ConvertChangesCountToJSON together with vrpNumberOfRecords.
            tangoChangesCount = ClM_Object.GetChangesCount(vrpConnection, "pd_id", null, null, vrpDeviceId);
            return ClM_Object.ConvertChangesCountToJSON(tangoChangesCount, vrpNumberOfRecords);
        }

        public static string ListPackageModified(SqlConnection vrpConnection, int vrpNumberOfRecords, int vrpPacketNumber, long vrpTimestamp, string vrpDeviceId)
        {
            // The arguments are reordered here to match ClM_Package.ListPackageModified. Swapping
            // two of the int arguments by mistake would still compile.
            return ClM_Package.ConvertToJSON(ClM_Package.ListPackageModified(vrpConnection, vrpTimestamp, vrpNumberOfRecords, vrpDeviceId, vrpPacketNumber));
        }

        public static void PackageModifiedEND(SqlConnection vrpConnection, string vrpDeviceId, long vrpTimestamp)
        {
            ClM_Object.ProcedureModifiedEND(vrpConnection, vrpDeviceId, vrpTimestamp, "pd_id", null, null);
        }

        public static void PackageModifiedOK(SqlConnection vrpConnection, int vrpNumberOfRecords, string vrpDeviceId, int vrpPacketNumber, long vrpTimestamp)
        {
            ClM_Object.ProcedureModifiedOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "pd_id", null, null, vrpPacketNumber, vrpTimestamp);
        }
        #endregion

        #region Inventory

        public static string InventoryCount(SqlConnection vrpConnection, int vrpPacketSize, string vrpDeviceId, int vrpExistingCount)
        {
            // Same count arithmetic as PackageCount but using the inventory count procedure; a
            // result of 0 triggers InventoryEND first.
            int tangoCount = ClM_Object.GetCount(vrpConnection, vrpDeviceId, "zzs_mob_PackageInventoryCount", vrpExistingCount);
            if (tangoCount == 0)
            {
                InventoryEND(vrpConnection, vrpDeviceId);
            }
            return ClM_Object.ConvertCountToJSON(tangoCount + (vrpExistingCount * vrpPacketSize), vrpPacketSize);
        }

        public static string ListInventory(SqlConnection vrpConnection, int vrpNumberOfRecords, string vrpDeviceId)
        {
            return ClM_Inventory.ConvertToJSON(ClM_Inventory.ListInventory(vrpConnection, vrpDeviceId, vrpNumberOfRecords));
        }

        public static void InventoryEND(SqlConnection vrpConnection, string vrpDeviceId)
        {
            // in_id selects the inventory entity in the shared helpers, mirroring pd_id for
            // packages.
            ClM_Object.ProcedureEND(vrpConnection, vrpDeviceId, "in_id", null, null);
        }

        public static void InventoryOK(SqlConnection vrpConnection, int vrpNumberOfRecords, string vrpDeviceId)
        {
            ClM_Object.ProcedureOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "in_id", null, null);
        }
        #endregion

        #region Modified

        public static string InventoryModifiedCount(SqlConnection vrpConnection, int vrpNumberOfRecords, string vrpDeviceId, long vrpTimestamp)
        {
            ClE_ChangesCount tangoChangesCount = new ClE_ChangesCount();
            tangoChangesCount = ClM_Object.GetChangesCount(vrpConnection, "in_id", null, null, vrpDeviceId);
            return ClM_Object.ConvertChangesCountToJSON(tangoChangesCount, vrpNumberOfRecords);
        }

        public static string ListInventoryModified(SqlConnection vrpConnection, int vrpNumberOfRecords, int vrpPacketNumber, long vrpTimestamp, string vrpDeviceId)
        {
            // As with packages, the arguments are reordered to match
            // ClM_Inventory.ListInventoryModified, where the timestamp comes before the record
            // count.
            return ClM_Inventory.ConvertToJSON(ClM_Inventory.ListInventoryModified(vrpConnection, vrpTimestamp, vrpNumberOfRecords, vrpDeviceId, vrpPacketNumber));
        }

        public static void InventoryModifiedEND(SqlConnection vrpConnection, string vrpDeviceId, long vrpTimestamp)
        {
            ClM_Object.ProcedureModifiedEND(vrpConnection, vrpDeviceId, vrpTimestamp, "in_id", null, null);
        }

        public static void InventoryModifiedOK(SqlConnection vrpConnection, int vrpNumberOfRecords, string vrpDeviceId, int vrpPacketNumber, long vrpTimestamp)
        {
            ClM_Object.ProcedureModifiedOK(vrpConnection, vrpNumberOfRecords, vrpDeviceId, "in_id", null, null, vrpPacketNumber, vrpTimestamp);
        }
        #endregion
    }
}
