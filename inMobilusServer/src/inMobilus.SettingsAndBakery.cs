/*
 * Part of the inMobilus service: static settings fields and request handlers for bakery data,
 * covering weighing units, cake serial numbers, cake confirmations, users and transfer-document
 * confirmations. Each handler takes a Hashtable of request parameters and opens its own
 * SqlConnection from ConnectionString. It hands the work to business-layer methods and wraps their
 * result with response. Any exception is turned into response with the JSON string "not ok" and
 * the exception, so a failure reaches the client as a reply. Several count and packet handlers
 * return fixed zero counts without touching the database.
 */
using System;
using System.Collections;
using System.ServiceModel;
using System.Data.SqlClient;
using inMobilusServer.Utilities;
using MobileBase.Buisness;
using MobileBase.Entity;


namespace inMobilusServer
{
   public partial class inMobilus : I_inMobilus, IDisposable
   {
      internal static bool vrcIsInMaintenance = false;
      public static bool vrcDiagnostics = false;
      private static bool vrcBakeryDiagnostics = false;
      private static int vrcPacketSize = -1;
      private static string vrcSferaUser = string.Empty;
      private static string vrcSferaPass = string.Empty;
      private static int vrcPhotoSize = -1;
      private static byte vrcAccuracy = 255;
      private static int vrcCompLevel = 0;


      /* User RPCs ***/

      public string getWUomChangePacket(Hashtable vrlTable)
      {
         // Weighing-unit change packets are paged by the number parameter. A value of 0 lists a
         // packet. A positive number first calls CakeWeightingUoMChangesListOK and then lists the
         // next packet. A value of -1 calls the OK method, then CakeWeightingUoMChangesListEND,
         // and returns an empty packet. The serial-number, user and user-change packet handlers
         // below follow the same scheme.
         using (SqlConnection sqlcSqlConnection = new SqlConnection(ConnectionString))
         {
            try
            {
               // Convert.ToInt32 turns a missing number into 0, so such a request is served as the
               // first packet.
               int vrlNumber = Convert.ToInt32(vrlTable["number"]);
               string vrlPacket = String.Empty;

               sqlcSqlConnection.Open();

               // The three checks are separate ifs on disjoint ranges, so a value such as -2
               // matches none and the reply carries an empty packet.
               if (vrlNumber == 0)
               {
                  vrlPacket = draroLio.Buisness.ClM_WeightingUoM.CakeWeightingUoMChangesList(sqlcSqlConnection, PacketSize, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));
               }

               if (vrlNumber > 0)
               {
                  // The OK call takes deviceID before changesTimestamp, while the list call takes
                  // them the other way round.
                  draroLio.Buisness.ClM_WeightingUoM.CakeWeightingUoMChangesListOK(sqlcSqlConnection, PacketSize, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt64(vrlTable["changesTimestamp"]));
                  vrlPacket = draroLio.Buisness.ClM_WeightingUoM.CakeWeightingUoMChangesList(sqlcSqlConnection, PacketSize, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));
               }

               if (vrlNumber == -1)
               {
                  draroLio.Buisness.ClM_WeightingUoM.CakeWeightingUoMChangesListOK(sqlcSqlConnection, PacketSize, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt64(vrlTable["changesTimestamp"]));
                  draroLio.Buisness.ClM_WeightingUoM.CakeWeightingUoMChangesListEND(sqlcSqlConnection, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt64(vrlTable["changesTimestamp"]));
               }

               // For -1 the packet stays empty, so the reply wraps an empty string.
               return response(vrlPacket);
            }
            catch (Exception Ex)
            {
               // The finally below still closes the connection after this reply is built.
               return response("\"not ok\"", Ex);
            }
            finally
            {
               sqlcSqlConnection.Close();
            }
         }
      }

      public string getSyncCakeSerialNumberPacketCount(Hashtable vrlTable)
      {
         // Returns zero packets, timestamp and count without opening a connection.
         return response("{\"packetCount\":0, \"timestamp\":0, \"count\":0}");
      }

      public string getCakeSerialNumberPacket(Hashtable vrlTable)
      {
         return response("{\"packetCount\":0, \"timestamp\":0, \"count\":0}");
      }

      /// <summary>
      /// Returns the serial-number packet count from CakeSerialNumberCountGet for the device,
      /// packet size and exCount sent by the client; a missing exCount converts to 0.
      /// </summary>
      public string getCakeSerialNumberChangePacketCount(Hashtable vrlTable)
      {
         using (SqlConnection sqlcSqlConnection = new SqlConnection(ConnectionString))
         {
            try
            {
               sqlcSqlConnection.Open();

               return response(draroLio.Buisness.ClM_CakeSerialNumber.CakeSerialNumberCountGet(sqlcSqlConnection, PacketSize, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt32(vrlTable["exCount"])));
            }
            catch (Exception Ex)
            {
               return response("\"not ok\"", Ex);
            }
            finally
            {
               sqlcSqlConnection.Close();
            }
         }
      }

      /// <summary>
      /// Uses the same paging as getWUomChangePacket, but is keyed only by device, with no changes
      /// timestamp.
      /// </summary>
      public string getCakeSerialNumberChangePacket(Hashtable vrlTable)
      {
         using (SqlConnection sqlcSqlConnection = new SqlConnection(ConnectionString))
         {
            try
            {
               int vrlNumber = Convert.ToInt32(vrlTable["number"]);
               string vrlPacket = String.Empty;

               sqlcSqlConnection.Open();

               if (vrlNumber == 0)
               {
                  vrlPacket = draroLio.Buisness.ClM_CakeSerialNumber.CakeSerialNumberList(sqlcSqlConnection, PacketSize, Convert.ToString(vrlTable["deviceID"]));
               }

               if (vrlNumber > 0)
               {
                  draroLio.Buisness.ClM_CakeSerialNumber.CakeSerialNumberListOK(sqlcSqlConnection, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                  vrlPacket = draroLio.Buisness.ClM_CakeSerialNumber.CakeSerialNumberList(sqlcSqlConnection, PacketSize, Convert.ToString(vrlTable["deviceID"]));
               }

               if (vrlNumber == -1)
               {
                  draroLio.Buisness.ClM_CakeSerialNumber.CakeSerialNumberListOK(sqlcSqlConnection, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                  draroLio.Buisness.ClM_CakeSerialNumber.CakeSerialNumberListEND(sqlcSqlConnection, Convert.ToString(vrlTable["deviceID"]));
               }

               return response(vrlPacket);
            }
            catch (Exception Ex)
            {
               return response("\"not ok\"", Ex);
            }
            finally
            {
               sqlcSqlConnection.Close();
            }
         }
      }

      public string sendCakeSerialNumberPacket(Hashtable vrlTable)
      {
         using (SqlConnection sqlcSqlConnection = new SqlConnection(ConnectionString))
         {
            try
            {
               string vrpPacket = string.Empty;

               sqlcSqlConnection.Open();

               // The data entry must be an ArrayList. Another type throws InvalidCastException,
               // which the catch turns into the "not ok" reply, and a missing entry is passed on
               // as null.
               return response(draroLio.Buisness.ClM_CakeSerialNumber.CakeSerialNumberSave(sqlcSqlConnection, Convert.ToString(vrlTable["deviceID"]), (ArrayList)vrlTable["data"]));
            }
            catch (Exception Ex)
            {
               return response("\"not ok\"", Ex);
            }
            finally
            {
               sqlcSqlConnection.Close();
            }
         }
      }


      public string sendCakeConfirm(Hashtable vrlTable)
      {
         using (SqlConnection sqlcSqlConnection = new SqlConnection(ConnectionString))
         {
            try
            {
               string vrpPacket = string.Empty;

               sqlcSqlConnection.Open();

               // Hands the device's list of confirmations to CakeConfirmationSend and returns its
               // result.
               return response(draroLio.Buisness.ClM_Cake.CakeConfirmationSend(sqlcSqlConnection, Convert.ToString(vrlTable["deviceID"]), (ArrayList)vrlTable["data"]));
            }
            catch (Exception Ex)
            {
               return response("\"not ok\"", Ex);
            }
            finally
            {
               sqlcSqlConnection.Close();
            }
         }
      }




      public string getSyncBUserPacketCount(Hashtable vrlTable)
      {
         using (SqlConnection sqlcSqlConnection = new SqlConnection(ConnectionString))
         {
            try
            {
               sqlcSqlConnection.Open();

               return response(draroLio.Buisness.ClM_Users.UsersCountGet(sqlcSqlConnection, PacketSize, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt32(vrlTable["exCount"])));
            }
            catch (Exception Ex)
            {
               return response("\"not ok\"", Ex);
            }
            finally
            {
               sqlcSqlConnection.Close();
            }
         }
      }

      /// <summary>
      /// Pages the full user list for a device. Unlike getBUserChangePacket, it sends no changes
      /// timestamp, and its OK and END steps go through ClM_Object.
      /// </summary>
      public string getBUserPacket(Hashtable vrlTable)
      {
         using (SqlConnection sqlcSqlConnection = new SqlConnection(ConnectionString))
         {
            try
            {
               int vrlNumber = Convert.ToInt32(vrlTable["number"]);
               string vrlPacket = String.Empty;

               sqlcSqlConnection.Open();

               if (vrlNumber == 0)
               {
                  vrlPacket = draroLio.Buisness.ClM_Users.UsersList(sqlcSqlConnection, PacketSize, Convert.ToString(vrlTable["deviceID"]));
               }

               if (vrlNumber > 0)
               {
                  // Users go through the generic ClM_Object.ProcedureOK with the tau_id key and
                  // two null arguments instead of a Users-specific OK method.
                  ClM_Object.ProcedureOK(sqlcSqlConnection, PacketSize, Convert.ToString(vrlTable["deviceID"]), "tau_id", null, null);
                  vrlPacket = draroLio.Buisness.ClM_Users.UsersList(sqlcSqlConnection, PacketSize, Convert.ToString(vrlTable["deviceID"]));
               }

               if (vrlNumber == -1)
               {
                  ClM_Object.ProcedureOK(sqlcSqlConnection, PacketSize, Convert.ToString(vrlTable["deviceID"]), "tau_id", null, null);
                  // ProcedureEND takes the same key and null arguments as ProcedureOK above.
                  ClM_Object.ProcedureEND(sqlcSqlConnection, Convert.ToString(vrlTable["deviceID"]), "tau_id", null, null);
               }

               return response(vrlPacket);
            }
            catch (Exception Ex)
            {
               return response("\"not ok\"", Ex);
            }
            finally
            {
               sqlcSqlConnection.Close();
            }
         }
      }

      public string getBUserChangePacketCount(Hashtable vrlTable)
      {
         using (SqlConnection sqlcSqlConnection = new SqlConnection(ConnectionString))
         {
            try
            {
               string vrpPacket = string.Empty;

               sqlcSqlConnection.Open();

               ClE_ChangesCount lCntChanges = new ClE_ChangesCount();

               // Counts the device's pending changes under the tau_id key and converts the count
               // to JSON using PacketSize.
               return response(ClM_Object.ConvertChangesCountToJSON(ClM_Object.GetChangesCountNew(sqlcSqlConnection, "tau_id", null, null, Convert.ToString(vrlTable["deviceID"])), PacketSize));
            }
            catch (Exception Ex)
            {
               return response("\"not ok\"", Ex);
            }
            finally
            {
               sqlcSqlConnection.Close();
            }
         }
      }

      /// <summary>
      /// Pages user changes for the device and the changesTimestamp it sends, using
      /// UsersChangesListOK and UsersChangesListEND for the OK and END steps.
      /// </summary>
      public string getBUserChangePacket(Hashtable vrlTable)
      {
         using (SqlConnection sqlcSqlConnection = new SqlConnection(ConnectionString))
         {
            try
            {
               int vrlNumber = Convert.ToInt32(vrlTable["number"]);
               string vrlPacket = String.Empty;

               sqlcSqlConnection.Open();

               if (vrlNumber == 0)
               {
                  // UsersChangesList also receives the number itself, which is always 0 on this
                  // branch and the positive packet number on the next.
                  vrlPacket = draroLio.Buisness.ClM_Users.UsersChangesList(sqlcSqlConnection, Convert.ToString(vrlTable["deviceID"]), PacketSize, Convert.ToInt32(vrlTable["number"]), Convert.ToInt64(vrlTable["changesTimestamp"]));
               }

               if (vrlNumber > 0)
               {
                  draroLio.Buisness.ClM_Users.UsersChangesListOK(sqlcSqlConnection, PacketSize, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt64(vrlTable["changesTimestamp"]));
                  vrlPacket = draroLio.Buisness.ClM_Users.UsersChangesList(sqlcSqlConnection, Convert.ToString(vrlTable["deviceID"]), PacketSize, Convert.ToInt32(vrlTable["number"]), Convert.ToInt64(vrlTable["changesTimestamp"]));
               }

               if (vrlNumber == -1)
               {
                  draroLio.Buisness.ClM_Users.UsersChangesListOK(sqlcSqlConnection, PacketSize, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt64(vrlTable["changesTimestamp"]));
                  draroLio.Buisness.ClM_Users.UsersChangesListEND(sqlcSqlConnection, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt64(vrlTable["changesTimestamp"]));
               }

               return response(vrlPacket);
            }
            catch (Exception Ex)
            {
               return response("\"not ok\"", Ex);
            }
            finally
            {
               sqlcSqlConnection.Close();
            }
         }
      }




      /// <summary>
      /// The transfer-document confirmation handlers other than the send handler return fixed zero
      /// counts without database access.
      /// </summary>
      public string getSyncBTransferDocumentConfirmationPacketCount(Hashtable vrlTable)
      {
         return response("{\"packetCount\":0, \"timestamp\":0, \"count\":0}");
      }

      public string getBTransferDocumentConfirmationChangePacketCount(Hashtable vrlTable)
      {
         return response("{\"packetCount\":0, \"timestamp\":0, \"count\":0}");
      }

      public string getBTransferDocumentConfirmationChangePacket(Hashtable vrlTable)
      {
         // The packet getter returns the same count-shaped JSON as the count getters, not a
         // packet.
         return response("{\"packetCount\":0, \"timestamp\":0, \"count\":0}");
      }

      public string sendBTransferDocumentConfirmationPacket(Hashtable vrlTable)
      {
         using (SqlConnection sqlcSqlConnection = new SqlConnection(ConnectionString))
         {
            try
            {
               string vrpPacket = string.Empty;

               sqlcSqlConnection.Open();

               // Saves the device's confirmations through DocumentConfirmationSave; the data entry
               // is cast to ArrayList as in sendCakeSerialNumberPacket.
               return response(draroLio.Buisness.ClM_Document.DocumentConfirmationSave(sqlcSqlConnection, Convert.ToString(vrlTable["deviceID"]), (ArrayList)vrlTable["data"]));
            }
            catch (Exception Ex)
            {
               return response("\"not ok\"", Ex);
            }
            finally
            {
               sqlcSqlConnection.Close();
            }
         }
      }
   }
}
