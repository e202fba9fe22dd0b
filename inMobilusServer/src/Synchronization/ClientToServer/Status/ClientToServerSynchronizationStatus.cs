/*
 * Keeps process-wide static state for the one-device sending lock: whether it is free, which
 * device holds it, and when it was taken or last refreshed. LockSynchronization and
 * ReleaseSynchronization change these values together, while the public properties let the manager
 * read and set each one.
 */
using System;

namespace inMobilusServer.Synchronization.ClientToServer.Status
{
   class ClientToServerSynchronizationStatus
   {
      /// <summary>
      /// This starts false and the lock time starts at DateTime.MinValue, so the first device to
      /// ask gets in through the manager's one-minute timeout branch.
      /// </summary>
      private static bool vrcClientToServerDataSynchronizationPermission { get; set; }
      private static DateTime vrcClientToServerSynchronizationLockTime { get; set; }
      private static string vrcClientToServerCurrentDevice { get; set; }

      public static void LockSynchronization(string vrpCurrentDeviceId)
      {
         vrcClientToServerDataSynchronizationPermission = false;
         vrcClientToServerCurrentDevice = vrpCurrentDeviceId;
         vrcClientToServerSynchronizationLockTime = DateTime.Now;
      }

      /// <summary>
      /// The lock time is left as it was; only the flag and the device are reset.
      /// </summary>
      public static void ReleaseSynchronization()
      {
         vrcClientToServerDataSynchronizationPermission = true;
         vrcClientToServerCurrentDevice = string.Empty;
      }


      public static bool ClientToServerDataSynchronizationPermission { get { return vrcClientToServerDataSynchronizationPermission; } set { vrcClientToServerDataSynchronizationPermission = value; } }
      public static DateTime ClientToServerSynchronizationLockTime { get { return vrcClientToServerSynchronizationLockTime; } set { vrcClientToServerSynchronizationLockTime = value; } }
      public static string ClientToServerCurrentDevice { get { return vrcClientToServerCurrentDevice ?? string.Empty; } set { vrcClientToServerCurrentDevice = value; } }

   }
}
