/*
 * Every endpoint here opens its own connection, calls one static method of ClM_CustomPrice,
 * ClM_Customer or ClM_Product and wraps the result with response, answering any exception with
 * "not ok". A count endpoint sends the device id, PacketSize and the device's exCount. A packet
 * endpoint uses the number only to pick a branch: 0 lists, a positive number acknowledges and then
 * lists, and -1 acknowledges and then ends. Neither the number nor a timestamp reaches the calls,
 * so each list call takes only the device id and PacketSize.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using CustomPricesNew.Buisness;

namespace inMobilusServer
{
    /// <summary>
    /// Module 002 (CustomPricesNew): nine full-download families, numbered as the CP families of 001.
    /// The module has no change lists.
    /// </summary>
    public partial class inMobilus
    {
        #region CPNPromotion

        public string getSyncCPNPromotionPacketCount(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    // exCount comes from the request through Convert.ToInt32, so a missing key
                    // counts as 0 and non-numeric text ends in the "not ok" reply; the count
                    // result goes through response unchanged.
                    return response(ClM_CustomPrice.CustomPricesCount(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt32(vrlTable["exCount"])));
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

        public string getCPNPromotionPacket(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    // number only chooses a branch below and is never passed on, so requests
                    // numbered 1 and 5 both run CustomPricesListOK and then CustomPricesList with
                    // the same device and PacketSize.
                    int number = Convert.ToInt32(vrlTable["number"]);
                    string packet = string.Empty;

                    sqlConn.Open();
                    if (number == 0)
                    {
                        packet = ClM_CustomPrice.CustomPricesList(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize);
                    }
                    if ((number > 0))
                    {
                        // The acknowledgement takes PacketSize before the device id, while
                        // CustomPricesList takes them the other way round; the list only runs if
                        // the acknowledgement returned without throwing.
                        ClM_CustomPrice.CustomPricesListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        packet = ClM_CustomPrice.CustomPricesList(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize);
                    }
                    if ((number == -1))
                    {
                        ClM_CustomPrice.CustomPricesListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        ClM_CustomPrice.CustomPricesListEND(sqlConn, Convert.ToString(vrlTable["deviceID"]));
                    }

                    // response gets the packet text exactly as CustomPricesList returned it, with
                    // no further encoding here.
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

        #region CPNWarehouse

        public string getSyncCPNWarehousePacketCount(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    // A missing deviceID becomes an empty string through Convert.ToString rather
                    // than null, so WarehousesCount still receives a string.
                    return response(ClM_CustomPrice.WarehousesCount(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt32(vrlTable["exCount"])));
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

        public string getCPNWarehousePacket(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    int number = Convert.ToInt32(vrlTable["number"]);
                    string packet = string.Empty;

                    sqlConn.Open();
                    // 0 runs WarehousesList alone; the acknowledgement call is skipped only for
                    // this first request.
                    if (number == 0)
                    {
                        packet = ClM_CustomPrice.WarehousesList(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize);
                    }
                    if ((number > 0))
                    {
                        ClM_CustomPrice.WarehousesListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        packet = ClM_CustomPrice.WarehousesList(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize);
                    }
                    // -1 acknowledges and then ends the warehouse transfer without listing, so
                    // packet keeps string.Empty and response receives an empty string.
                    if ((number == -1))
                    {
                        ClM_CustomPrice.WarehousesListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        ClM_CustomPrice.WarehousesListEND(sqlConn, Convert.ToString(vrlTable["deviceID"]));
                    }

                    // A number below -1 matches none of the branches and reaches this point with
                    // an empty packet and no warehouse call made.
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

        #region CPNAdditional

        public string getSyncCPNAdditionalPacketCount(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    // The count call is AdditionalCount, while the list is AdditionalsList and the
                    // acknowledgement AdditionalListOK; the three names differ in form, so each
                    // has to be written exactly as here.
                    return response(ClM_CustomPrice.AdditionalCount(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt32(vrlTable["exCount"])));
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

        public string getCPNAdditionalPacket(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    // Read before sqlConn.Open yet inside the try, so a bad number is reported as
                    // "not ok" and finally still closes the unopened connection.
                    int number = Convert.ToInt32(vrlTable["number"]);
                    string packet = string.Empty;

                    sqlConn.Open();
                    if (number == 0)
                    {
                        packet = ClM_CustomPrice.AdditionalsList(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize);
                    }
                    if ((number > 0))
                    {
                        // Positive numbers run AdditionalListOK and then AdditionalsList, both on
                        // the connection opened above.
                        ClM_CustomPrice.AdditionalListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        packet = ClM_CustomPrice.AdditionalsList(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize);
                    }
                    if ((number == -1))
                    {
                        // No transaction spans these two calls here, so if AdditionalListEND
                        // throws after AdditionalListOK succeeded, the device gets "not ok"
                        // although the acknowledgement has already run.
                        ClM_CustomPrice.AdditionalListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        ClM_CustomPrice.AdditionalListEND(sqlConn, Convert.ToString(vrlTable["deviceID"]));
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

        #region CPNObjectType

        public string getSyncCPNObjectTypePacketCount(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    // ObjectTypesCount receives the connection already open; PacketSize comes from
                    // the server class, not from the request.
                    return response(ClM_CustomPrice.ObjectTypesCount(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt32(vrlTable["exCount"])));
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

        public string getCPNObjectTypePacket(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    int number = Convert.ToInt32(vrlTable["number"]);
                    string packet = string.Empty;

                    sqlConn.Open();
                    // The three checks are separate ifs, not else-if, but the values they test
                    // cannot overlap, so at most one branch runs per request.
                    if (number == 0)
                    {
                        packet = ClM_CustomPrice.ObjectTypesList(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize);
                    }
                    if ((number > 0))
                    {
                        // Every positive number sends the same two calls, ObjectTypesListOK and
                        // then ObjectTypesList; which packet comes back depends only on what those
                        // calls do with the device id and PacketSize.
                        ClM_CustomPrice.ObjectTypesListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        packet = ClM_CustomPrice.ObjectTypesList(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize);
                    }
                    if ((number == -1))
                    {
                        ClM_CustomPrice.ObjectTypesListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        // ObjectTypesListEND is only reached after ObjectTypesListOK, so in this
                        // method the object type transfer is never ended without the
                        // acknowledgement running.
                        ClM_CustomPrice.ObjectTypesListEND(sqlConn, Convert.ToString(vrlTable["deviceID"]));
                    }

                    // response receives string.Empty for -1 and for numbers below -1, and the
                    // object type list text otherwise.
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

        #region CPNValue

        public string getSyncCPNValuePacketCount(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    // ValuesCount receives exCount as an int; the count endpoint reads neither
                    // number nor any timestamp.
                    return response(ClM_CustomPrice.ValuesCount(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt32(vrlTable["exCount"])));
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

        public string getCPNValuePacket(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    // Worked case: number 0 gives ValuesList only; number 2 gives ValuesListOK
                    // then ValuesList; number -1 gives ValuesListOK then ValuesListEND and an
                    // empty packet.
                    int number = Convert.ToInt32(vrlTable["number"]);
                    string packet = string.Empty;

                    sqlConn.Open();
                    if (number == 0)
                    {
                        // ValuesList takes the device id before PacketSize, the reverse of
                        // ValuesListOK.
                        packet = ClM_CustomPrice.ValuesList(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize);
                    }
                    if ((number > 0))
                    {
                        ClM_CustomPrice.ValuesListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        packet = ClM_CustomPrice.ValuesList(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize);
                    }
                    if ((number == -1))
                    {
                        ClM_CustomPrice.ValuesListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        ClM_CustomPrice.ValuesListEND(sqlConn, Convert.ToString(vrlTable["deviceID"]));
                    }

                    // response wraps whatever the branch left in packet, either a list result or
                    // string.Empty.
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

        #region CPNCustomer

        public string getSyncCPNCustomerPacketCount(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    // From here on the family calls go to ClM_Customer instead of ClM_CustomPrice;
                    // CustomerCount keeps the same argument order of connection, PacketSize,
                    // device id and exCount.
                    return response(ClM_Customer.CustomerCount(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt32(vrlTable["exCount"])));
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

        public string getCPNCustomerPacket(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    int number = Convert.ToInt32(vrlTable["number"]);
                    string packet = string.Empty;

                    sqlConn.Open();
                    if (number == 0)
                    {
                        // The list method is CustomersList, plural, while the acknowledgement is
                        // CustomerListOK and the end call CustomerListEND.
                        packet = ClM_Customer.CustomersList(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize);
                    }
                    if ((number > 0))
                    {
                        // For positive numbers CustomerListOK runs first with PacketSize and the
                        // device id, then CustomersList is called for the same device.
                        ClM_Customer.CustomerListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        packet = ClM_Customer.CustomersList(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize);
                    }
                    if ((number == -1))
                    {
                        ClM_Customer.CustomerListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        ClM_Customer.CustomerListEND(sqlConn, Convert.ToString(vrlTable["deviceID"]));
                    }

                    return response(packet);
                }
                catch (Exception ex)
                {
                    // Any failure, from the conversions, Open or any ClM_Customer call, lands here
                    // and is reported with the exception passed to response.
                    return response("\"not ok\"", ex);
                }
                finally
                {
                    sqlConn.Close();
                }
            }
        }

        #endregion

        #region CPNCustomerCategory

        public string getSyncCPNCustomerCategoryPacketCount(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    // CustomerCategoriesCount is also on ClM_Customer, so both customer families
                    // use one class.
                    return response(ClM_Customer.CustomerCategoriesCount(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt32(vrlTable["exCount"])));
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

        public string getCPNCustomerCategoryPacket(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    int number = Convert.ToInt32(vrlTable["number"]);
                    string packet = string.Empty;

                    sqlConn.Open();
                    if (number == 0)
                    {
                        // 0 runs CustomerCategoriesList alone with the device id and PacketSize.
                        packet = ClM_Customer.CustomerCategoriesList(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize);
                    }
                    if ((number > 0))
                    {
                        // A positive number acknowledges with CustomerCategoriesListOK before
                        // listing again; the number itself, for example 4, is dropped after the
                        // comparison.
                        ClM_Customer.CustomerCategoriesListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        packet = ClM_Customer.CustomerCategoriesList(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize);
                    }
                    if ((number == -1))
                    {
                        ClM_Customer.CustomerCategoriesListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        // Ends the category transfer by device id only; PacketSize is not passed
                        // to the end call.
                        ClM_Customer.CustomerCategoriesListEND(sqlConn, Convert.ToString(vrlTable["deviceID"]));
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

        #region CPNProduct

        public string getSyncCPNProductPacketCount(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    // Product families call ClM_Product; ProductCount takes the same four
                    // arguments as the other counts.
                    return response(ClM_Product.ProductCount(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt32(vrlTable["exCount"])));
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

        public string getCPNProductPacket(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    int number = Convert.ToInt32(vrlTable["number"]);
                    string packet = string.Empty;

                    sqlConn.Open();
                    if (number == 0)
                    {
                        // ProductsList is the plural list call, paired with ProductListOK and
                        // ProductListEND below.
                        packet = ClM_Product.ProductsList(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize);
                    }
                    if ((number > 0))
                    {
                        // Here again the number does not reach ProductListOK, so packet 1 and
                        // packet 9 acknowledge identically.
                        ClM_Product.ProductListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        packet = ClM_Product.ProductsList(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize);
                    }
                    if ((number == -1))
                    {
                        // For -1, ProductListOK runs before ProductListEND on the same connection,
                        // and no list is read, leaving packet empty.
                        ClM_Product.ProductListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        ClM_Product.ProductListEND(sqlConn, Convert.ToString(vrlTable["deviceID"]));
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

        #region CPNProductCategory

        public string getSyncCPNProductCategoryPacketCount(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    // The count is ProductCategoryCount, singular, while the list below is
                    // ProductCategoriesList.
                    return response(ClM_Product.ProductCategoryCount(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt32(vrlTable["exCount"])));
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

        public string getCPNProductCategoryPacket(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    // A missing number converts to 0, so a request without it is served like the
                    // first product category packet.
                    int number = Convert.ToInt32(vrlTable["number"]);
                    string packet = string.Empty;

                    sqlConn.Open();
                    if (number == 0)
                    {
                        packet = ClM_Product.ProductCategoriesList(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize);
                    }
                    if ((number > 0))
                    {
                        // ProductCategoryListOK, singular, runs before ProductCategoriesList for
                        // any positive number.
                        ClM_Product.ProductCategoryListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        packet = ClM_Product.ProductCategoriesList(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize);
                    }
                    if ((number == -1))
                    {
                        ClM_Product.ProductCategoryListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        // Ends the product category transfer for this device without reading a
                        // list.
                        ClM_Product.ProductCategoryListEND(sqlConn, Convert.ToString(vrlTable["deviceID"]));
                    }

                    return response(packet);
                }
                catch (Exception ex)
                {
                    return response("\"not ok\"", ex);
                }
                finally
                {
                    // Close in finally runs on success and on the "not ok" path alike; the using
                    // block then disposes the connection as well.
                    sqlConn.Close();
                }
            }
        }

        #endregion

    }
}
