/*
 * Decides whether a device may start sending data to the server. With PerCall instancing every
 * request is allowed. With Single instancing, the static values in
 * ClientToServerSynchronizationStatus act as a lock held by one device at a time. A free lock goes
 * to the caller, and the holding device refreshes its lock time. Any other device is denied until
 * the lock is more than one minute old, and then it takes the lock over.
 */
using System;
using System.ServiceModel;
using inMobilusServer.Synchronization.ClientToServer.Enum;
using inMobilusServer.Synchronization.ClientToServer.Status;

namespace inMobilusServer.Synchronization.ClientToServer
{
   class ClientToServerSynchronizationManager
   {
      public EClientToServerSynchronizationPerrmission ClientToServerStartSendingDataPerrmissionCheck(string vrpDeviceId)
      {
         string vrcDeviceId = vrpDeviceId;
         // The mode is read from the host's ServiceBehaviorAttribute, which
         // InstanceContextServiceBehavior overwrites with the configured value.
         InstanceContextMode vrlInstanceContextMode = OperationContext.Current.Host.Description.Behaviors.Find<ServiceBehaviorAttribute>().InstanceContextMode; 
         switch (vrlInstanceContextMode)
         {
            case InstanceContextMode.PerCall:
               return EClientToServerSynchronizationPerrmission.Allow;
            case InstanceContextMode.Single:
               if (ClientToServerSynchronizationStatus.ClientToServerDataSynchronizationPermission)
               {
                  ClientToServerSynchronizationStatus.LockSynchronization(vrcDeviceId);
                  return EClientToServerSynchronizationPerrmission.Allow;
               }
               else if (!ClientToServerSynchronizationStatus.ClientToServerDataSynchronizationPermission &&
                  vrcDeviceId == ClientToServerSynchronizationStatus.ClientToServerCurrentDevice)
               {
                  ClientToServerSynchronizationStatus.ClientToServerSynchronizationLockTime = DateTime.Now;

                  return EClientToServerSynchronizationPerrmission.Allow;
               }
               else if ((DateTime.Now - ClientToServerSynchronizationStatus.ClientToServerSynchronizationLockTime) > new TimeSpan(0, 1, 0))
               {
                  // Example: device A locks at time T. Device B asking at T plus 30 seconds is
                  // denied, and at T plus 61 seconds it takes the lock.
                  ClientToServerSynchronizationStatus.LockSynchronization(vrcDeviceId);
                  return EClientToServerSynchronizationPerrmission.Allow;
               }
               else
               {
                  return EClientToServerSynchronizationPerrmission.Deny;
               }
            // PerSession and any other mode land here and throw.
            default:
               throw new ArgumentException();
         }
      }
   }
}
