/*
 * WCF contract with one operation taking and returning a string.
 */
using System.ServiceModel;

namespace inMobilusServer
{
   [ServiceContract(Namespace = "http://inMobilus")]
   public interface I_inMobilus
   {
      [OperationContract]
      string processRequest(string value);
   }
}
