/*
 * Serves the package and package-inventory downloads from Cl_Packages in the same request shape as
 * the other endpoints: a new SqlConnection per call, arguments read from the Hashtable, one or two
 * static calls, and response for the result or for "not ok" with the exception. Each of the two
 * data sets has four endpoints: a full count, a full packet, a change count and a change packet.
 * Packet endpoints step on "number": 0 lists, a positive value confirms and then lists, and -1
 * confirms and then ends. Change endpoints add an Int64 "changesTimestamp" to every call.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using Packages;

namespace inMobilusServer
{
    /// <summary>
    /// Module 015 (Packages): packages and package inventory, full and change downloads, numbered as
    /// the CP families of 001.
    /// </summary>
    public partial class inMobilus
    {
        #region Package

        public string getSyncPackagePacketCount(Hashtable vrlTable)
        {
            // The connection is closed in finally and disposed by using, so it is released on
            // every path, including when response throws.
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    // A missing exCount converts to 0. A non-numeric exCount throws and is
                    // answered with "not ok".
                    return response(Cl_Packages.PackageCount(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt32(vrlTable["exCount"])));
                }
                catch (Exception ex)
                {
                    // The error value is passed in quotes, as it is in every other endpoint of
                    // this class.
                    return response("\"not ok\"", ex);
                }
                finally
                {
                    sqlConn.Close();
                }
            }
        }

        public string getPackagePacket(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    // A missing number converts to 0 and starts at the first package packet.
                    // Values below -1 match no branch, so only Open runs and an empty packet is
                    // returned.
                    int number = Convert.ToInt32(vrlTable["number"]);
                    string packet = string.Empty;

                    sqlConn.Open();
                    if (number == 0)
                    {
                        packet = Cl_Packages.ListPackage(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                    }
                    if ((number > 0))
                    {
                        // PackageOK runs before ListPackage on the same connection, so the
                        // confirmation is written before the next packet is read. Neither call
                        // receives number.
                        Cl_Packages.PackageOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        packet = Cl_Packages.ListPackage(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                    }
                    if ((number == -1))
                    {
                        // The -1 step confirms and then ends without listing, so the response
                        // holds an empty packet.
                        Cl_Packages.PackageOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        Cl_Packages.PackageEND(sqlConn, Convert.ToString(vrlTable["deviceID"]));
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

        /// <summary>
        /// Unlike the Instynkt change counts, this count takes changesTimestamp, the same value the
        /// change packets later pass on.
        /// </summary>
        public string getPackageChangePacketCount(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    return response(Cl_Packages.PackageModifiedCount(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt64(vrlTable["changesTimestamp"])));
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

        public string getPackageChangePacket(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    // number is passed into the list and OK calls, and changesTimestamp (0 when
                    // missing) into all three calls. Example: number 2 runs PackageModifiedOK with
                    // 2, then ListPackageModified with 2.
                    int number = Convert.ToInt32(vrlTable["number"]);
                    string packet = string.Empty;

                    sqlConn.Open();
                    if (number == 0)
                    {
                        packet = Cl_Packages.ListPackageModified(sqlConn, PacketSize, number, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));
                    }
                    if ((number > 0))
                    {
                        Cl_Packages.PackageModifiedOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), number, Convert.ToInt64(vrlTable["changesTimestamp"]));
                        packet = Cl_Packages.ListPackageModified(sqlConn, PacketSize, number, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));
                    }
                    if ((number == -1))
                    {
                        // On -1 the OK call receives -1 itself before PackageModifiedEND closes
                        // the run for this changesTimestamp.
                        Cl_Packages.PackageModifiedOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), number, Convert.ToInt64(vrlTable["changesTimestamp"]));
                        Cl_Packages.PackageModifiedEND(sqlConn, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt64(vrlTable["changesTimestamp"]));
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

        #endregion

        #region PackageInventory

        /// <summary>
        /// Package inventory mirrors the package endpoints call for call, using the Inventory
        /// functions of Cl_Packages.
        /// </summary>
        public string getSyncPackageInventoryPacketCount(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    return response(Cl_Packages.InventoryCount(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt32(vrlTable["exCount"])));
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

        public string getPackageInventoryPacket(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    // Steps as in getPackagePacket: 0 lists, a positive value confirms and lists,
                    // -1 confirms and ends, and values below -1 return an empty packet.
                    int number = Convert.ToInt32(vrlTable["number"]);
                    string packet = string.Empty;

                    sqlConn.Open();
                    if (number == 0)
                    {
                        packet = Cl_Packages.ListInventory(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                    }
                    if ((number > 0))
                    {
                        // The confirmation must come before the listing. Reversed, the listing
                        // would be read before InventoryOK has written anything for this step.
                        Cl_Packages.InventoryOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        packet = Cl_Packages.ListInventory(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                    }
                    if ((number == -1))
                    {
                        Cl_Packages.InventoryOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        Cl_Packages.InventoryEND(sqlConn, Convert.ToString(vrlTable["deviceID"]));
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

        public string getPackageInventoryChangePacketCount(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    // The count is taken for the changesTimestamp the device sends, in Int64 form.
                    return response(Cl_Packages.InventoryModifiedCount(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt64(vrlTable["changesTimestamp"])));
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

        public string getPackageInventoryChangePacket(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    // number and changesTimestamp flow to the list, OK and END calls exactly as in
                    // getPackageChangePacket.
                    int number = Convert.ToInt32(vrlTable["number"]);
                    string packet = string.Empty;

                    sqlConn.Open();
                    if (number == 0)
                    {
                        packet = Cl_Packages.ListInventoryModified(sqlConn, PacketSize, number, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));
                    }
                    if ((number > 0))
                    {
                        Cl_Packages.InventoryModifiedOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), number, Convert.ToInt64(vrlTable["changesTimestamp"]));
                        packet = Cl_Packages.ListInventoryModified(sqlConn, PacketSize, number, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));
                    }
                    if ((number == -1))
                    {
                        // On -1 InventoryModifiedOK gets -1 as its packet number, and then
                        // InventoryModifiedEND gets the same timestamp.
                        Cl_Packages.InventoryModifiedOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), number, Convert.ToInt64(vrlTable["changesTimestamp"]));
                        Cl_Packages.InventoryModifiedEND(sqlConn, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt64(vrlTable["changesTimestamp"]));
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

        #endregion

    }
}
