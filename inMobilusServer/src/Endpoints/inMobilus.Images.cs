/*
 * Serves image data to devices as two paged streams: the full image list, and the image changes
 * after a timestamp the client sends. Each endpoint reads its arguments from the request
 * Hashtable, opens its own SqlConnection, calls Cl_eltaVio and wraps the result with response. Any
 * exception, including a failed conversion of an argument, comes back as response with the quoted
 * not ok text and the exception. Packet endpoints switch on number: 0 lists; a positive number
 * calls the matching OK method, then lists; -1 calls OK, then END, and returns an empty packet.
 * The change endpoints use CompatibilityLevel to choose between two sets of Cl_eltaVio methods.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using eltaVio;

namespace inMobilusServer
{
    /// <summary>
    /// Product images (006 eltaVio, through ClM_Images): the full list and the changes.
    /// </summary>
    public partial class inMobilus
    {
        /// <summary>
        /// Returns the image packet count from Cl_eltaVio.GetImagesCount, whose arguments are
        /// deviceID, exCount, PacketSize, unlike the module 013 counts, which take PacketSize
        /// before exCount. A missing deviceID key converts to an empty string and a missing exCount
        /// to 0, because Convert gives those values for null.
        /// </summary>
        public string getSyncImagesPacketCount(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    return response(Cl_eltaVio.GetImagesCount(sqlConn, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt32(vrlTable["exCount"]), PacketSize));
                }
                catch (Exception ex)
                {
                    return response("\"not ok\"", ex);
                }
                finally
                {
                    // Runs only after the return expression has been built, so response is
                    // computed while the connection is still open; the using block disposes the
                    // connection again afterwards.
                    sqlConn.Close();
                }
            }
        }

        /// <summary>
        /// Product images at the configured PhotoSize; the packet number is handed to the image list.
        /// </summary>
        public string getImagesPacket(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    // A missing number key reads as 0 and so takes the first-packet branch; a
                    // value that can't be converted throws into the catch below.
                    int number = Convert.ToInt32(vrlTable["number"]);
                    string packet = string.Empty;

                    sqlConn.Open();
                    // The three ifs exclude each other; any number below -1 matches none of them,
                    // leaves packet empty and calls no Cl_eltaVio method.
                    if (number == 0)
                    {
                        packet = Cl_eltaVio.ListImages(sqlConn, Convert.ToString(vrlTable["deviceID"]), PhotoSize, PacketSize, number);
                    }
                    if (number > 0)
                    {
                        // ImagesListOK runs before ListImages on the same connection; for number 3
                        // the order is ImagesListOK, then ListImages with 3.
                        Cl_eltaVio.ImagesListOK(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize);
                        packet = Cl_eltaVio.ListImages(sqlConn, Convert.ToString(vrlTable["deviceID"]), PhotoSize, PacketSize, number);
                    }
                    if (number == -1)
                    {
                        Cl_eltaVio.ImagesListOK(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize);
                        // On -1 no list is read: OK and then END run, and the client gets response
                        // of an empty string.
                        Cl_eltaVio.ImagesListEND(sqlConn, Convert.ToString(vrlTable["deviceID"]));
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
        /// As with inventory changes, CompatibilityLevel 100 and above selects the New functions, here and in getImagesChangePacket.
        /// </summary>
        public string getImagesChangePacketCount(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    // A CompatibilityLevel of 99 takes GetBinaryChangesCount and 100 or more takes
                    // GetBinaryChangesCountNew; both receive PhotoSize, which the full-list count
                    // above does not.
                    if (CompatibilityLevel < 100)
                    {
                        return response(Cl_eltaVio.GetBinaryChangesCount(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize, PhotoSize));
                    }

                    return response(Cl_eltaVio.GetBinaryChangesCountNew(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize, PhotoSize));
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
        /// Pages the image changes after changesTimestamp, which is read as Int64 and is 0 when
        /// missing. Below CompatibilityLevel 100, number goes to both ListBinaryChanges and
        /// BinaryChangesOK. From 100 up, ListBinaryChangesNew gets no number, only the timestamp,
        /// deviceID and PhotoSize, while BinaryChangesOKNew still receives number.
        /// </summary>
        public string getImagesChangePacket(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    int number = Convert.ToInt32(vrlTable["number"]);
                    string packet = string.Empty;

                    sqlConn.Open();
                    if (CompatibilityLevel < 100)
                    {
                        if (number == 0)
                        {
                            packet = Cl_eltaVio.ListBinaryChanges(sqlConn, number, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]), PhotoSize);
                        }
                        if (number > 0)
                        {
                            Cl_eltaVio.BinaryChangesOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), number, Convert.ToInt64(vrlTable["changesTimestamp"]));
                            packet = Cl_eltaVio.ListBinaryChanges(sqlConn, number, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]), PhotoSize);
                        }
                        if (number == -1)
                        {
                            // Here BinaryChangesOK receives -1 itself as the number, as
                            // BinaryChangesOKNew does in the branch below.
                            Cl_eltaVio.BinaryChangesOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), number, Convert.ToInt64(vrlTable["changesTimestamp"]));
                            Cl_eltaVio.BinaryChangesEND(sqlConn, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt64(vrlTable["changesTimestamp"]));
                        }
                    }
                    else
                    {
                        if (number == 0)
                        {
                            packet = Cl_eltaVio.ListBinaryChangesNew(sqlConn, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]), PhotoSize);
                        }
                        if (number > 0)
                        {
                            Cl_eltaVio.BinaryChangesOKNew(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), number, Convert.ToInt64(vrlTable["changesTimestamp"]));
                            packet = Cl_eltaVio.ListBinaryChangesNew(sqlConn, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]), PhotoSize);
                        }
                        if (number == -1)
                        {
                            Cl_eltaVio.BinaryChangesOKNew(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), number, Convert.ToInt64(vrlTable["changesTimestamp"]));
                            Cl_eltaVio.BinaryChangesENDNew(sqlConn, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt64(vrlTable["changesTimestamp"]));
                        }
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
