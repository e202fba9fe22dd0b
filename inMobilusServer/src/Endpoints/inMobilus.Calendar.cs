/*
 * Serves numbered calendar change packets for a device over a new connection per call. The number
 * the device sends chooses between listing a packet, acknowledging and then listing, or
 * acknowledging and closing the transfer. Any exception becomes a "not ok" response.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using eltaVio;

namespace inMobilusServer
{
    /// <summary>
    /// Calendar changes (006 eltaVio), the packets counted by getCalendarChangePacketCount.
    /// </summary>
    public partial class inMobilus
    {
        public string getCalendarChangePacket(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    // Convert.ToInt32 turns a missing "number" key (null) into 0, so such a
                    // request is served as the first packet; non-numeric text throws and ends in
                    // the "not ok" branch.
                    int number = Convert.ToInt32(vrlTable["number"]);
                    string packet = string.Empty;

                    sqlConn.Open();
                    if (number == 0)
                    {
                        packet = Cl_eltaVio.ListCalendarChanges(sqlConn, PacketSize, number, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (number > 0)
                    {
                        // The acknowledgement runs first with the number the device sent, and the
                        // list for that same number only runs if the acknowledgement returns
                        // without throwing.
                        Cl_eltaVio.CalendarChangesOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), number, Convert.ToInt64(vrlTable["changesTimestamp"]));
                        packet = Cl_eltaVio.ListCalendarChanges(sqlConn, PacketSize, number, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));
                    }
                    // -1 lists nothing, so packet stays empty; numbers below -1 match no branch
                    // and likewise answer with an empty packet.
                    if (number == -1)
                    {
                        Cl_eltaVio.CalendarChangesOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), number, Convert.ToInt64(vrlTable["changesTimestamp"]));
                        Cl_eltaVio.CalendarChangesEND(sqlConn, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt64(vrlTable["changesTimestamp"]));
                    }

                    return response(packet);
                }
                catch (Exception ex)
                {
                    return response("\"not ok\"", ex);
                }
                finally
                {
                    sqlConn.Close();
                }
            }
        }
    }
}
