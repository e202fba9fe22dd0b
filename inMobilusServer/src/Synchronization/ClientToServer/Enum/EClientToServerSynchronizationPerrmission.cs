/*
 * Result of the start-sending check: Allow or Deny.
 */
namespace inMobilusServer.Synchronization.ClientToServer.Enum
{
   enum EClientToServerSynchronizationPerrmission
   {
      Allow,
      Deny,
   }
}
