/*
 * Reads and writes sales targets and the users assigned to them in SQL Server, using stored
 * procedures and a few inline queries, and builds the pick lists that target editing draws its
 * choices from. Most members open their own SqlConnection from
 * Utilities.Cl_Common.GetConnectionString. TargetsList runs on a connection the caller has already
 * opened, and UsersGet only delegates. TargetGet maps a target row onto a ClE_Target, TargetSave
 * sends every field back in one procedure call, and RemoveTarget deletes by id. The dictionary
 * list methods all call sp_mob_DictionariesList with a different @dictype code, and all but UMList
 * put three fixed entries ahead of the database rows. TargetsList and TargetsListByUser read
 * current and goal figures into ClE_TargetSalesThreshold objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using telsaVan.Entity;

namespace telsaVan.Business
{
    /// <summary>
    /// Static data-access helpers with no fields, so calls share no state and can be made in any
    /// order. Each call names Utilities.Cl_Common explicitly for the connection string, although
    /// the class also inherits from it.
    /// </summary>
    class ClM_Target : Utilities.Cl_Common
    {

        #region Common

        /// <summary>
        /// Loads the target with id vrpStId. Every returned row is read into the same object, so if
        /// there are several rows, the last non-null value of each column wins. If there are no
        /// rows, a freshly constructed ClE_Target comes back rather than null, so a missing id
        /// looks like a target holding default values.
        /// </summary>
        internal static ClE_Target TargetGet(int vrpStId)
        {
            using (SqlConnection _oSqlConnection = new SqlConnection(Utilities.Cl_Common.GetConnectionString()))
            using (SqlCommand _oSqlCommand = new SqlCommand("sp_mob_TargetGet"))
            {
                // The command is created without a connection and attached here. CommandType
                // StoredProcedure makes its text be taken as a procedure name.
                _oSqlCommand.Connection = _oSqlConnection;
                _oSqlCommand.CommandType = CommandType.StoredProcedure;

                try
                {
                    ClE_Target _oTarget = new ClE_Target();
                    _oSqlConnection.Open();

                    SqlParameter _oSqlParameter_StId = new SqlParameter("@stId", SqlDbType.Int) { Value = vrpStId };
                    _oSqlCommand.Parameters.Add(_oSqlParameter_StId);

                    using (SqlDataReader dr_ = _oSqlCommand.ExecuteReader())
                    {
                        // With an empty result set no row is read, and _oTarget keeps the values
                        // its constructor gave it.
                        if (dr_.HasRows)
                        {
                            while (dr_.Read())
                            {
                                // Each column is copied only when it is not DBNull. A NULL in the
                                // database therefore leaves the property at its default instead of
                                // making Convert throw.
                                if (dr_["st_id"] != DBNull.Value) { _oTarget.Id = Convert.ToInt32(dr_["st_id"]); }
                                if (dr_["st_name"] != DBNull.Value) { _oTarget.Name = Convert.ToString(dr_["st_name"]); }
                                if (dr_["st_description"] != DBNull.Value) { _oTarget.Desc = Convert.ToString(dr_["st_description"]); }

                                // Type columns are read with ToInt16, so a stored value outside
                                // -32768..32767 throws OverflowException. st_amountType2 below is
                                // read with ToInt32 instead, matching the SmallInt and Int types
                                // TargetSave sends.
                                if (dr_["st_productsType"] != DBNull.Value) { _oTarget.ProductsType = Convert.ToInt16(dr_["st_productsType"]); }
                                if (dr_["st_products"] != DBNull.Value) { _oTarget.Products = Convert.ToString(dr_["st_products"]); }


                                if (dr_["st_warehouseType"] != DBNull.Value) { _oTarget.WarehouseType = Convert.ToInt16(dr_["st_warehouseType"]); }
                                if (dr_["st_warehouses"] != DBNull.Value) { _oTarget.Warehouses = Convert.ToString(dr_["st_warehouses"]); }

                                if (dr_["st_customerType"] != DBNull.Value) { _oTarget.CustomersType = Convert.ToInt16(dr_["st_customerType"]); }
                                if (dr_["st_customers"] != DBNull.Value) { _oTarget.Customers = Convert.ToString(dr_["st_customers"]); }

                                if (dr_["st_dateFrom"] != DBNull.Value) { _oTarget.DateFrom = Convert.ToDateTime(dr_["st_dateFrom"]); }
                                if (dr_["st_dateTo"] != DBNull.Value) { _oTarget.DateTo = Convert.ToDateTime(dr_["st_dateTo"]); }

                                if (dr_["st_amountType"] != DBNull.Value) { _oTarget.AmountType = Convert.ToInt16(dr_["st_amountType"]); }
                                // Amount is read as a decimal and written back by TargetSave as
                                // SqlDbType.Money, so the two methods round-trip the same field.
                                if (dr_["st_amount"] != DBNull.Value) { _oTarget.Amount = Convert.ToDecimal(dr_["st_amount"]); }
                                if (dr_["st_amountType2"] != DBNull.Value) { _oTarget.AmountType2 = Convert.ToInt32(dr_["st_amountType2"]); }
                                if (dr_["st_docTypes"] != DBNull.Value) { _oTarget.DocTypes = Convert.ToString(dr_["st_docTypes"]); }

                                // The column is st_amountUM but the property is UM, so search by
                                // column name when tracing this field through the save path.
                                if (dr_["st_amountUM"] != DBNull.Value) { _oTarget.UM = Convert.ToString(dr_["st_amountUM"]); }
                                
                            }
                        }
                    }

                    // Returning from inside try still runs the finally, so the connection is
                    // closed after the reader has been disposed.
                    return _oTarget;

                }
                catch { throw; }
                finally { _oSqlConnection.Close(); _oSqlConnection.Dispose(); }
            }
        }

        /// <summary>
        /// Writes every field of vrpTarget to sp_mob_TargetSave in a single call and returns
        /// nothing. Parameters of a stored procedure are bound by name, so each name here must
        /// match the procedure's parameter exactly. Adding a field means adding both a parameter
        /// here and a column read in TargetGet.
        /// </summary>
        internal static void TargetSave(ClE_Target vrpTarget)
        {
            using (SqlConnection _oSqlConnection = new SqlConnection(Utilities.Cl_Common.GetConnectionString()))
            using (SqlCommand _oSqlCommand = new SqlCommand("sp_mob_TargetSave"))
            {
                _oSqlCommand.Connection = _oSqlConnection;
                _oSqlCommand.CommandType = CommandType.StoredProcedure;

                try
                {
                    _oSqlConnection.Open();

                    // @st_id is InputOutput, so the procedure can write a value back into
                    // _oSqlParameter_Id.Value during ExecuteNonQuery. This method does not copy
                    // that value into vrpTarget.Id, so the caller's object keeps the id it passed
                    // in.
                    SqlParameter _oSqlParameter_Id = new SqlParameter("@st_id", SqlDbType.Int) { Value = vrpTarget.Id, Direction = ParameterDirection.InputOutput };
                    // String properties are passed as they are. A C# null becomes a null Value,
                    // not DBNull.Value. SqlClient then omits the parameter, and a procedure
                    // parameter with no default raises an error.
                    SqlParameter _oSqlParameter_Name = new SqlParameter("@st_name", SqlDbType.VarChar) { Value = vrpTarget.Name };
                    SqlParameter _oSqlParameter_Desc = new SqlParameter("@st_description", SqlDbType.VarChar) { Value = vrpTarget.Desc };

                    SqlParameter _oSqlParameter_ProductsType = new SqlParameter("@st_productsType", SqlDbType.SmallInt) { Value = vrpTarget.ProductsType };
                    SqlParameter _oSqlParameter_Products = new SqlParameter("@st_products", SqlDbType.VarChar) { Value = vrpTarget.Products };

                    SqlParameter _oSqlParameter_WarehousesType = new SqlParameter("@st_warehouseType", SqlDbType.SmallInt) { Value = vrpTarget.WarehouseType };
                    SqlParameter _oSqlParameter_Warehouses = new SqlParameter("@st_warehouses", SqlDbType.VarChar) { Value = vrpTarget.Warehouses };

                    SqlParameter _oSqlParameter_CustomersType = new SqlParameter("@st_customerType", SqlDbType.SmallInt) { Value = vrpTarget.CustomersType };
                    SqlParameter _oSqlParameter_Customers = new SqlParameter("@st_customers", SqlDbType.VarChar) { Value = vrpTarget.Customers };

                    // SqlDbType.DateTime has a narrower range than .NET DateTime. If DateFrom or
                    // DateTo is a DateTime still at its default, the server rejects it on execute.
                    SqlParameter _oSqlParameter_DateFrom = new SqlParameter("@st_dateFrom", SqlDbType.DateTime) { Value = vrpTarget.DateFrom };
                    SqlParameter _oSqlParameter_DateTo = new SqlParameter("@st_dateTo", SqlDbType.DateTime) { Value = vrpTarget.DateTo };

                    SqlParameter _oSqlParameter_AmountType = new SqlParameter("@st_amountType", SqlDbType.SmallInt) { Value = vrpTarget.AmountType };
                    // Money keeps four decimal places, so digits of Amount beyond the fourth are
                    // rounded when stored.
                    SqlParameter _oSqlParameter_Amount = new SqlParameter("@st_amount", SqlDbType.Money) { Value = vrpTarget.Amount };
                    // @st_amountType2 goes as Int while @st_amountType goes as SmallInt, mirroring
                    // the ToInt32 and ToInt16 reads in TargetGet.
                    SqlParameter _oSqlParameter_Amount2 = new SqlParameter("@st_amountType2", SqlDbType.Int) { Value = vrpTarget.AmountType2 };
                    SqlParameter _oSqlParameter_DocType = new SqlParameter("@st_docTypes", SqlDbType.VarChar) { Value = vrpTarget.DocTypes };

                    SqlParameter _oSqlParameter_UM= new SqlParameter("@st_amountUM", SqlDbType.VarChar) { Value = vrpTarget.UM };

                    // The order of these Add calls does not affect binding, since stored procedure
                    // parameters are matched by name.
                    _oSqlCommand.Parameters.Add(_oSqlParameter_Id);
                    _oSqlCommand.Parameters.Add(_oSqlParameter_Name);
                    _oSqlCommand.Parameters.Add(_oSqlParameter_Desc);

                    _oSqlCommand.Parameters.Add(_oSqlParameter_ProductsType);
                    _oSqlCommand.Parameters.Add(_oSqlParameter_Products);

                    _oSqlCommand.Parameters.Add(_oSqlParameter_WarehousesType);
                    _oSqlCommand.Parameters.Add(_oSqlParameter_Warehouses);

                    _oSqlCommand.Parameters.Add(_oSqlParameter_CustomersType);
                    _oSqlCommand.Parameters.Add(_oSqlParameter_Customers);

                    _oSqlCommand.Parameters.Add(_oSqlParameter_DateFrom);
                    _oSqlCommand.Parameters.Add(_oSqlParameter_DateTo);

                    _oSqlCommand.Parameters.Add(_oSqlParameter_AmountType);
                    _oSqlCommand.Parameters.Add(_oSqlParameter_Amount);
                    _oSqlCommand.Parameters.Add(_oSqlParameter_Amount2);
                    _oSqlCommand.Parameters.Add(_oSqlParameter_DocType);

                    _oSqlCommand.Parameters.Add(_oSqlParameter_UM);

                    // The affected-row count is discarded, so a call that changes no row is not
                    // reported to the caller.
                    _oSqlCommand.ExecuteNonQuery();

                    return;
                }
                catch { throw; }
                finally { _oSqlConnection.Close(); _oSqlConnection.Dispose(); }
            }
        }
        #endregion

        #region Lists
        internal static List<ClE_DictionaryObject> ProductsList()
        {
            // The list is created before the try so the fixed entries can hold a reference to it
            // through Curr.
            List<ClE_DictionaryObject> _oList = new List<ClE_DictionaryObject>();

            using (SqlConnection _oSqlConnection = new SqlConnection(Utilities.Cl_Common.GetConnectionString()))
            using (SqlCommand _oSqlCommand = new SqlCommand("sp_mob_DictionariesList"))
            {
                _oSqlCommand.Connection = _oSqlConnection;
                _oSqlCommand.CommandType = CommandType.StoredProcedure;

                try
                {
                    // Only the fixed entries get IsUsed = false and a Curr reference. The database
                    // entries built in the loop below leave both at ClE_DictionaryObject's
                    // defaults.
                    ClE_DictionaryObject _oDictionaryobj = new ClE_DictionaryObject();
                    _oDictionaryobj.ObjectId = -100;
                    _oDictionaryobj.PrimaryName = "liczba";
                    _oDictionaryobj.IsUsed = false;
                    // Curr points at the very list being returned, so these entries refer back to
                    // the collection that contains them. Code that walks or copies entries
                    // recursively meets that cycle.
                    _oDictionaryobj.Curr = _oList;
                    _oDictionaryobj.DicType = "Products";
                    _oList.Add(_oDictionaryobj);

                    _oDictionaryobj = new ClE_DictionaryObject();
                    _oDictionaryobj.ObjectId = -99;
                    _oDictionaryobj.PrimaryName = "<żaden>";
                    _oDictionaryobj.IsUsed = false;
                    _oDictionaryobj.Curr = _oList;
                    _oDictionaryobj.DicType = "Products";
                    _oList.Add(_oDictionaryobj);

                    _oDictionaryobj = new ClE_DictionaryObject();
                    _oDictionaryobj.ObjectId = -98;
                    _oDictionaryobj.PrimaryName = "<wszystkie>";
                    _oDictionaryobj.IsUsed = false;
                    _oDictionaryobj.Curr = _oList;
                    _oDictionaryobj.DicType = "Products";
                    _oList.Add(_oDictionaryobj);

                    // The connection opens only after the fixed entries exist. An exception from
                    // Open or from the reader propagates, and the caller then gets no list at all.
                    _oSqlConnection.Open();
                    SqlParameter _oSqlParameter_DicType = new SqlParameter("@dictype", SqlDbType.SmallInt) { Direction = ParameterDirection.Input, Value = 11 };
                    _oSqlCommand.Parameters.Add(_oSqlParameter_DicType);

                    using (SqlDataReader dr_ = _oSqlCommand.ExecuteReader())
                    {
                        while (dr_.Read())
                        {
                            ClE_DictionaryObject _oDictionaryObject = new ClE_DictionaryObject();

                            // Id and Name are copied only when non-null. A row with a NULL Id
                            // keeps the default ObjectId of a new ClE_DictionaryObject, and a NULL
                            // Name keeps the default PrimaryName.
                            if (dr_["Id"] != DBNull.Value) { _oDictionaryObject.ObjectId = Convert.ToInt32(dr_["Id"]); }
                            if (dr_["Name"] != DBNull.Value) { _oDictionaryObject.PrimaryName = Convert.ToString(dr_["Name"]); }

                            _oDictionaryObject.DicType = "Products";
                            _oList.Add(_oDictionaryObject);
                        }
                    }

                    return _oList;
                }
                catch { throw; }
                finally { _oSqlConnection.Close(); _oSqlConnection.Dispose(); }
            }
        }

        internal static List<ClE_DictionaryObject> ProductGroupsList()
        {
            List<ClE_DictionaryObject> _oList = new List<ClE_DictionaryObject>();

            using (SqlConnection _oSqlConnection = new SqlConnection(Utilities.Cl_Common.GetConnectionString()))
            using (SqlCommand _oSqlCommand = new SqlCommand("sp_mob_DictionariesList"))
            {
                _oSqlCommand.Connection = _oSqlConnection;
                _oSqlCommand.CommandType = CommandType.StoredProcedure;

                try
                {
                    ClE_DictionaryObject _oDictionaryobj = new ClE_DictionaryObject();
                    _oDictionaryobj.ObjectId = -100;
                    _oDictionaryobj.PrimaryName = "liczba";
                    _oDictionaryobj.IsUsed = false;
                    _oDictionaryobj.Curr = _oList;
                    _oDictionaryobj.DicType = "ProdGroups";
                    _oList.Add(_oDictionaryobj);

                    _oDictionaryobj = new ClE_DictionaryObject();
                    _oDictionaryobj.ObjectId = -99;
                    _oDictionaryobj.PrimaryName = "<żaden>";
                    _oDictionaryobj.IsUsed = false;
                    _oDictionaryobj.Curr = _oList;
                    _oDictionaryobj.DicType = "ProdGroups";
                    _oList.Add(_oDictionaryobj);

                    _oDictionaryobj = new ClE_DictionaryObject();
                    _oDictionaryobj.ObjectId = -98;
                    _oDictionaryobj.PrimaryName = "<wszystkie>";
                    _oDictionaryobj.IsUsed = false;
                    _oDictionaryobj.Curr = _oList;
                    _oDictionaryobj.DicType = "ProdGroups";
                    _oList.Add(_oDictionaryobj);

                    _oSqlConnection.Open();
                    SqlParameter _oSqlParameter_DicType = new SqlParameter("@dictype", SqlDbType.SmallInt) { Direction = ParameterDirection.Input, Value = 9 };
                    _oSqlCommand.Parameters.Add(_oSqlParameter_DicType);

                    using (SqlDataReader dr_ = _oSqlCommand.ExecuteReader())
                    {
                        while (dr_.Read())
                        {
                            ClE_DictionaryObject _oDictionaryObject = new ClE_DictionaryObject();

                            if (dr_["Id"] != DBNull.Value) { _oDictionaryObject.ObjectId = Convert.ToInt32(dr_["Id"]); }
                            if (dr_["Name"] != DBNull.Value) { _oDictionaryObject.PrimaryName = Convert.ToString(dr_["Name"]); }

                            _oDictionaryObject.DicType = "ProdGroups";
                            _oList.Add(_oDictionaryObject);
                        }
                    }

                    return _oList;
                }
                catch { throw; }
                finally { _oSqlConnection.Close(); _oSqlConnection.Dispose(); }
            }
        }

        internal static List<ClE_DictionaryObject> ProductAttributesList()
        {
            List<ClE_DictionaryObject> _oList = new List<ClE_DictionaryObject>();

            using (SqlConnection _oSqlConnection = new SqlConnection(Utilities.Cl_Common.GetConnectionString()))
            using (SqlCommand _oSqlCommand = new SqlCommand("sp_mob_DictionariesList"))
            {
                _oSqlCommand.Connection = _oSqlConnection;
                _oSqlCommand.CommandType = CommandType.StoredProcedure;

                try
                {
                    ClE_DictionaryObject _oDictionaryobj = new ClE_DictionaryObject();
                    _oDictionaryobj.ObjectId = -100;
                    _oDictionaryobj.PrimaryName = "liczba";
                    _oDictionaryobj.IsUsed = false;
                    _oDictionaryobj.Curr = _oList;
                    _oDictionaryobj.DicType = "ProdAttributes";
                    _oList.Add(_oDictionaryobj);

                    _oDictionaryobj = new ClE_DictionaryObject();
                    _oDictionaryobj.ObjectId = -99;
                    _oDictionaryobj.PrimaryName = "<żaden>";
                    _oDictionaryobj.IsUsed = false;
                    _oDictionaryobj.Curr = _oList;
                    _oDictionaryobj.DicType = "ProdAttributes";
                    _oList.Add(_oDictionaryobj);

                    _oDictionaryobj = new ClE_DictionaryObject();
                    _oDictionaryobj.ObjectId = -98;
                    _oDictionaryobj.PrimaryName = "<wszystkie>";
                    _oDictionaryobj.IsUsed = false;
                    _oDictionaryobj.Curr = _oList;
                    _oDictionaryobj.DicType = "ProdAttributes";
                    _oList.Add(_oDictionaryobj);

                    _oSqlConnection.Open();
                    // No Direction is set here. SqlParameter defaults to Input, so this behaves
                    // like the lists that set it explicitly.
                    SqlParameter _oSqlParameter_DicType = new SqlParameter("@dictype", SqlDbType.SmallInt) { Value = 16 };
                    _oSqlCommand.Parameters.Add(_oSqlParameter_DicType);

                    using (SqlDataReader dr_ = _oSqlCommand.ExecuteReader())
                    {
                        while (dr_.Read())
                        {
                            ClE_DictionaryObject _oDictionaryObject = new ClE_DictionaryObject();

                            if (dr_["Id"] != DBNull.Value) { _oDictionaryObject.ObjectId = Convert.ToInt32(dr_["Id"]); }
                            if (dr_["Name"] != DBNull.Value) { _oDictionaryObject.PrimaryName = Convert.ToString(dr_["Name"]); }

                            _oDictionaryObject.DicType = "ProdAttributes";
                            _oList.Add(_oDictionaryObject);
                        }
                    }

                    return _oList;
                }
                catch { throw; }
                finally { _oSqlConnection.Close(); _oSqlConnection.Dispose(); }
            }
        }

        internal static List<ClE_DictionaryObject> CustomerAttributesList()
        {
            List<ClE_DictionaryObject> _oList = new List<ClE_DictionaryObject>();

            using (SqlConnection _oSqlConnection = new SqlConnection(Utilities.Cl_Common.GetConnectionString()))
            using (SqlCommand _oSqlCommand = new SqlCommand("sp_mob_DictionariesList"))
            {
                _oSqlCommand.Connection = _oSqlConnection;
                _oSqlCommand.CommandType = CommandType.StoredProcedure;

                try
                {
                    ClE_DictionaryObject _oDictionaryobj = new ClE_DictionaryObject();
                    _oDictionaryobj.ObjectId = -100;
                    _oDictionaryobj.PrimaryName = "liczba";
                    _oDictionaryobj.IsUsed = false;
                    _oDictionaryobj.Curr = _oList;
                    _oDictionaryobj.DicType = "CustomerAttributes";
                    _oList.Add(_oDictionaryobj);

                    _oDictionaryobj = new ClE_DictionaryObject();
                    _oDictionaryobj.ObjectId = -99;
                    _oDictionaryobj.PrimaryName = "<żaden>";
                    _oDictionaryobj.IsUsed = false;
                    _oDictionaryobj.Curr = _oList;
                    _oDictionaryobj.DicType = "CustomerAttributes";
                    _oList.Add(_oDictionaryobj);

                    _oDictionaryobj = new ClE_DictionaryObject();
                    _oDictionaryobj.ObjectId = -98;
                    _oDictionaryobj.PrimaryName = "<wszystkie>";
                    _oDictionaryobj.IsUsed = false;
                    _oDictionaryobj.Curr = _oList;
                    _oDictionaryobj.DicType = "CustomerAttributes";
                    _oList.Add(_oDictionaryobj);

                    _oSqlConnection.Open();
                    SqlParameter _oSqlParameter_DicType = new SqlParameter("@dictype", SqlDbType.SmallInt) { Value = 17 };
                    _oSqlCommand.Parameters.Add(_oSqlParameter_DicType);

                    using (SqlDataReader dr_ = _oSqlCommand.ExecuteReader())
                    {
                        while (dr_.Read())
                        {
                            ClE_DictionaryObject _oDictionaryObject = new ClE_DictionaryObject();

                            if (dr_["Id"] != DBNull.Value) { _oDictionaryObject.ObjectId = Convert.ToInt32(dr_["Id"]); }
                            if (dr_["Name"] != DBNull.Value) { _oDictionaryObject.PrimaryName = Convert.ToString(dr_["Name"]); }

                            _oDictionaryObject.DicType = "CustomerAttributes";
                            _oList.Add(_oDictionaryObject);
                        }
                    }

                    return _oList;
                }
                catch { throw; }
                finally { _oSqlConnection.Close(); _oSqlConnection.Dispose(); }
            }
        }

        internal static List<ClE_DictionaryObject> WarehousesList()
        {
            List<ClE_DictionaryObject> _oList = new List<ClE_DictionaryObject>();

            using (SqlConnection _oSqlConnection = new SqlConnection(Utilities.Cl_Common.GetConnectionString()))
            using (SqlCommand _oSqlCommand = new SqlCommand("sp_mob_DictionariesList"))
            {
                _oSqlCommand.Connection = _oSqlConnection;
                _oSqlCommand.CommandType = CommandType.StoredProcedure;

                try
                {


                    ClE_DictionaryObject _oDictionaryobj = new ClE_DictionaryObject();
                    _oDictionaryobj.ObjectId = -100;
                    _oDictionaryobj.PrimaryName = "liczba";
                    _oDictionaryobj.IsUsed = false;
                    _oDictionaryobj.Curr = _oList;
                    _oDictionaryobj.DicType = "Warehouses";
                    _oList.Add(_oDictionaryobj);

                    _oDictionaryobj = new ClE_DictionaryObject();
                    _oDictionaryobj.ObjectId = -99;
                    _oDictionaryobj.PrimaryName = "<żaden>";
                    _oDictionaryobj.IsUsed = false;
                    _oDictionaryobj.Curr = _oList;
                    _oDictionaryobj.DicType = "Warehouses";
                    _oList.Add(_oDictionaryobj);

                    _oDictionaryobj = new ClE_DictionaryObject();
                    _oDictionaryobj.ObjectId = -98;
                    _oDictionaryobj.PrimaryName = "<wszystkie>";
                    _oDictionaryobj.IsUsed = false;
                    _oDictionaryobj.Curr = _oList;
                    _oDictionaryobj.DicType = "Warehouses";
                    _oList.Add(_oDictionaryobj);

                    _oSqlConnection.Open();
                    SqlParameter _oSqlParameter_DicType = new SqlParameter("@dictype", SqlDbType.SmallInt) { Direction = ParameterDirection.Input, Value = 1 };
                    _oSqlCommand.Parameters.Add(_oSqlParameter_DicType);

                    using (SqlDataReader dr_ = _oSqlCommand.ExecuteReader())
                    {
                        while (dr_.Read())
                        {
                            ClE_DictionaryObject _oDictionaryObject = new ClE_DictionaryObject();

                            if (dr_["Id"] != DBNull.Value) { _oDictionaryObject.ObjectId = Convert.ToInt32(dr_["Id"]); }
                            if (dr_["Name"] != DBNull.Value) { _oDictionaryObject.PrimaryName = Convert.ToString(dr_["Name"]); }

                            _oDictionaryObject.DicType = "Warehouses";
                            _oList.Add(_oDictionaryObject);
                        }
                    }

                    return _oList;
                }
                catch { throw; }
                finally { _oSqlConnection.Close(); _oSqlConnection.Dispose(); }
            }
        }
       
        internal static List<ClE_DictionaryObject> CustomersList()
        {
            List<ClE_DictionaryObject> _oList = new List<ClE_DictionaryObject>();

            using (SqlConnection _oSqlConnection = new SqlConnection(Utilities.Cl_Common.GetConnectionString()))
            using (SqlCommand _oSqlCommand = new SqlCommand("sp_mob_DictionariesList"))
            {
                _oSqlCommand.Connection = _oSqlConnection;
                _oSqlCommand.CommandType = CommandType.StoredProcedure;

                try
                {
                    ClE_DictionaryObject _oDictionaryobj = new ClE_DictionaryObject();
                    _oDictionaryobj.ObjectId = -100;
                    _oDictionaryobj.PrimaryName = "liczba";
                    _oDictionaryobj.IsUsed = false;
                    _oDictionaryobj.Curr = _oList;
                    _oDictionaryobj.DicType = "Customers";
                    _oList.Add(_oDictionaryobj);

                    _oDictionaryobj = new ClE_DictionaryObject();
                    _oDictionaryobj.ObjectId = -99;
                    _oDictionaryobj.PrimaryName = "<żaden>";
                    _oDictionaryobj.IsUsed = false;
                    _oDictionaryobj.Curr = _oList;
                    _oDictionaryobj.DicType = "Customers";
                    _oList.Add(_oDictionaryobj);

                    _oDictionaryobj = new ClE_DictionaryObject();
                    _oDictionaryobj.ObjectId = -98;
                    _oDictionaryobj.PrimaryName = "<wszystkie>";
                    _oDictionaryobj.IsUsed = false;
                    _oDictionaryobj.Curr = _oList;
                    _oDictionaryobj.DicType = "Customers";
                    _oList.Add(_oDictionaryobj);


                    _oSqlConnection.Open();
                    SqlParameter _oSqlParameter_DicType = new SqlParameter("@dictype", SqlDbType.SmallInt) { Direction = ParameterDirection.Input, Value = 12 };
                    _oSqlCommand.Parameters.Add(_oSqlParameter_DicType);

                    using (SqlDataReader dr_ = _oSqlCommand.ExecuteReader())
                    {
                        while (dr_.Read())
                        {
                            ClE_DictionaryObject _oDictionaryObject = new ClE_DictionaryObject();

                            if (dr_["Id"] != DBNull.Value) { _oDictionaryObject.ObjectId = Convert.ToInt32(dr_["Id"]); }
                            if (dr_["Name"] != DBNull.Value) { _oDictionaryObject.PrimaryName = Convert.ToString(dr_["Name"]); }

                            _oDictionaryObject.DicType = "Customers";
                            _oList.Add(_oDictionaryObject);
                        }
                    }

                    return _oList;
                }
                catch { throw; }
                finally { _oSqlConnection.Close(); _oSqlConnection.Dispose(); }
            }
        }
        
        internal static List<ClE_DictionaryObject> CustomerGroupsList()
        {
            List<ClE_DictionaryObject> _oList = new List<ClE_DictionaryObject>();

            using (SqlConnection _oSqlConnection = new SqlConnection(Utilities.Cl_Common.GetConnectionString()))
            using (SqlCommand _oSqlCommand = new SqlCommand("sp_mob_DictionariesList"))
            {
                _oSqlCommand.Connection = _oSqlConnection;
                _oSqlCommand.CommandType = CommandType.StoredProcedure;

                try
                {
                    ClE_DictionaryObject _oDictionaryobj = new ClE_DictionaryObject();
                    _oDictionaryobj.ObjectId = -100;
                    _oDictionaryobj.PrimaryName = "liczba";
                    _oDictionaryobj.IsUsed = false;
                    _oDictionaryobj.Curr = _oList;
                    _oDictionaryobj.DicType = "CustomerGroups";
                    _oList.Add(_oDictionaryobj);

                    _oDictionaryobj = new ClE_DictionaryObject();
                    _oDictionaryobj.ObjectId = -99;
                    _oDictionaryobj.PrimaryName = "<żaden>";
                    _oDictionaryobj.IsUsed = false;
                    _oDictionaryobj.Curr = _oList;
                    _oDictionaryobj.DicType = "CustomerGroups";
                    _oList.Add(_oDictionaryobj);

                    _oDictionaryobj = new ClE_DictionaryObject();
                    _oDictionaryobj.ObjectId = -98;
                    _oDictionaryobj.PrimaryName = "<wszystkie>";
                    _oDictionaryobj.IsUsed = false;
                    _oDictionaryobj.Curr = _oList;
                    _oDictionaryobj.DicType = "CustomerGroups";
                    _oList.Add(_oDictionaryobj);

                    _oSqlConnection.Open();
                    SqlParameter _oSqlParameter_DicType = new SqlParameter("@dictype", SqlDbType.SmallInt) { Direction = ParameterDirection.Input, Value = 8 };
                    _oSqlCommand.Parameters.Add(_oSqlParameter_DicType);

                    using (SqlDataReader dr_ = _oSqlCommand.ExecuteReader())
                    {
                        while (dr_.Read())
                        {
                            ClE_DictionaryObject _oDictionaryObject = new ClE_DictionaryObject();

                            if (dr_["Id"] != DBNull.Value) { _oDictionaryObject.ObjectId = Convert.ToInt32(dr_["Id"]); }
                            if (dr_["Name"] != DBNull.Value) { _oDictionaryObject.PrimaryName = Convert.ToString(dr_["Name"]); }

                            _oDictionaryObject.DicType = "CustomerGroups";
                            _oList.Add(_oDictionaryObject);
                        }
                    }

                    return _oList;
                }
                catch { throw; }
                finally { _oSqlConnection.Close(); _oSqlConnection.Dispose(); }
            }
        }

        internal static List<ClE_DictionaryObject> UMList()
        {
            List<ClE_DictionaryObject> _oList = new List<ClE_DictionaryObject>();

            using (SqlConnection _oSqlConnection = new SqlConnection(Utilities.Cl_Common.GetConnectionString()))
            using (SqlCommand _oSqlCommand = new SqlCommand("sp_mob_DictionariesList"))
            {
                _oSqlCommand.Connection = _oSqlConnection;
                _oSqlCommand.CommandType = CommandType.StoredProcedure;

                try
                {
                    _oSqlConnection.Open();
                    SqlParameter _oSqlParameter_DicType = new SqlParameter("@dictype", SqlDbType.SmallInt) { Direction = ParameterDirection.Input, Value = 10 };
                    _oSqlCommand.Parameters.Add(_oSqlParameter_DicType);

                    using (SqlDataReader dr_ = _oSqlCommand.ExecuteReader())
                    {
                        while (dr_.Read())
                        {
                            ClE_DictionaryObject _oDictionaryObject = new ClE_DictionaryObject();

                            if (dr_["Id"] != DBNull.Value) { _oDictionaryObject.ObjectId = Convert.ToInt32(dr_["Id"]); }
                            if (dr_["Name"] != DBNull.Value) { _oDictionaryObject.PrimaryName = Convert.ToString(dr_["Name"]); }

                            _oList.Add(_oDictionaryObject);
                        }
                    }

                    return _oList;
                }
                catch { throw; }
                finally { _oSqlConnection.Close(); _oSqlConnection.Dispose(); }
            }
        }

        /// <summary>
        /// Returns an (st_id, st_name) pair for every row of tb_mob_salestarget. They come in
        /// whatever order the server yields, since the query has no ORDER BY. There are no DBNull
        /// checks: a NULL st_id makes Convert.ToInt32 throw and loses the whole list, while a NULL
        /// st_name becomes an empty string.
        /// </summary>
        internal static List<KeyValuePair<int, string>> ListTargets()
        {
            try
            {
                List<KeyValuePair<int, string>> _oList_Target = new List<KeyValuePair<int, string>>();

                using (SqlConnection _oSqlConnection = new SqlConnection(Utilities.Cl_Common.GetConnectionString()))
                {
                    _oSqlConnection.Open();
                    // Inline text query rather than a procedure, with no parameters and no filter,
                    // so every target row is read.
                    using (SqlCommand _oSqlCommand = new SqlCommand("select st_id, st_name from tb_mob_salestarget"))
                    {
                        _oSqlCommand.Connection = _oSqlConnection;
                        _oSqlCommand.CommandType = CommandType.Text;

                        using (SqlDataReader dr_ = _oSqlCommand.ExecuteReader())
                        {
                            if (dr_.HasRows)
                            {
                                while (dr_.Read())
                                {
                                    KeyValuePair<int, string> _oKVP = new KeyValuePair<int, string>(
                                        Convert.ToInt32(dr_["st_id"]),
                                        Convert.ToString(dr_["st_name"]));
                                    _oList_Target.Add(_oKVP);
                                }
                            }
                        }
                    }
                }
                return _oList_Target;
            }
            catch { throw; }
        }
        #endregion

        /// <summary>
        /// Deletes one target by calling sp_mob_TargetDelete with its id. The affected-row count is
        /// discarded, so an id that does not exist returns normally unless the procedure itself
        /// raises an error.
        /// </summary>
        internal static void RemoveTarget(int vrpTargetId)
        {
            try
            {
                using (SqlConnection _oSqlConnection = new SqlConnection(Utilities.Cl_Common.GetConnectionString()))
                {
                    // The connection opens before the command exists. Leaving the using blocks
                    // closes it whether or not the procedure throws.
                    _oSqlConnection.Open();
                    using (SqlCommand _oSqlCommand = new SqlCommand("sp_mob_TargetDelete"))
                    {
                        _oSqlCommand.Connection = _oSqlConnection;
                        _oSqlCommand.CommandType = CommandType.StoredProcedure;

                        SqlParameter _oSqlParameter_Id = new SqlParameter("@id", SqlDbType.Int) { Value = vrpTargetId };
                        _oSqlCommand.Parameters.Add(_oSqlParameter_Id);

                        _oSqlCommand.ExecuteNonQuery();
                    }
                }
            }
            catch { throw; }
        }

        #region Users
        /// <summary>
        /// Delegates to ClM_DeviceUserItem.GetinMobilusUsers and returns its list unchanged. No
        /// fixed entries are added here, unlike TargetUsersGet.
        /// </summary>
        internal static List<ClE_DictionaryObject> UsersGet()
        {
            return ClM_DeviceUserItem.GetinMobilusUsers();
        }
        /// <summary>
        /// Lists the users assigned to target vrpTargetId, preceded by the same three fixed entries
        /// the dictionary lists use, all tagged "MobUsers". In each user entry, ObjectId is the
        /// user id, SecondaryName holds the assignment row id as text, and PrimaryName holds the
        /// user name.
        /// </summary>
        internal static List<ClE_DictionaryObject> TargetUsersGet(int vrpTargetId)
        {
            List<ClE_DictionaryObject> _oList = new List<ClE_DictionaryObject>();

            using (SqlConnection _oSqlConnection = new SqlConnection(Utilities.Cl_Common.GetConnectionString()))
            {
                try
                {
                    _oSqlConnection.Open();

                    // The target id is passed as the @tu_st_id parameter rather than pasted into
                    // the text. The plain join is an inner join, so an assignment whose user has
                    // no row in tb_mob_user is left out.
                    using (SqlCommand _oSqlCommand = new SqlCommand("select * from tb_mob_TargetUser join tb_mob_user on tu_us_id = us_id where tu_st_id = @tu_st_id"))
                    {
                        _oSqlCommand.CommandType = CommandType.Text;
                        _oSqlCommand.Connection = _oSqlConnection;
                        _oSqlCommand.Parameters.Add(new SqlParameter("@tu_st_id", SqlDbType.Int) { Value = vrpTargetId });

                        //Definiowanie wyboru  
                        ClE_DictionaryObject _oDictionaryobj = new ClE_DictionaryObject();
                        _oDictionaryobj.ObjectId = -100;
                        _oDictionaryobj.PrimaryName = "liczba";
                        _oDictionaryobj.IsUsed = false;
                        _oDictionaryobj.Curr = _oList;
                        _oDictionaryobj.DicType = "MobUsers";
                        _oList.Add(_oDictionaryobj);

                        _oDictionaryobj = new ClE_DictionaryObject();
                        _oDictionaryobj.ObjectId = -99;
                        _oDictionaryobj.PrimaryName = "<żaden>";
                        _oDictionaryobj.IsUsed = false;
                        _oDictionaryobj.Curr = _oList;
                        _oDictionaryobj.DicType = "MobUsers";
                        _oList.Add(_oDictionaryobj);

                        _oDictionaryobj = new ClE_DictionaryObject();
                        _oDictionaryobj.ObjectId = -98;
                        _oDictionaryobj.PrimaryName = "<wszystkie>";
                        _oDictionaryobj.IsUsed = false;
                        _oDictionaryobj.Curr = _oList;
                        _oDictionaryobj.DicType = "MobUsers";
                        _oList.Add(_oDictionaryobj);
                        //End of definiowanie wyboru

                        using (SqlDataReader dr_ = _oSqlCommand.ExecuteReader())
                        {
                            while (dr_.Read())
                            {
                                ClE_DictionaryObject _oDictionaryObject = new ClE_DictionaryObject();

                                // tu_id is kept as a string, for example tu_id 42 becomes "42".
                                // Anything that turns it back into the assignment id for
                                // ClE_TargetUser.Id has to parse it.
                                if (dr_["tu_id"] != DBNull.Value) { _oDictionaryObject.SecondaryName = Convert.ToString(dr_["tu_id"]); }
                                if (dr_["tu_us_id"] != DBNull.Value) { _oDictionaryObject.ObjectId = Convert.ToInt32(dr_["tu_us_id"]); }
                                // The WHERE clause only returns rows whose tu_st_id equals the
                                // parameter, so tu_st_id is never NULL here. The name is therefore
                                // set whenever us_name is non-null.
                                if ((dr_["tu_st_id"] != DBNull.Value)&&(dr_["us_name"] != DBNull.Value)) { _oDictionaryObject.PrimaryName = Convert.ToString(dr_["us_name"]); }

                                _oDictionaryObject.DicType = "MobUsers";
                                _oList.Add(_oDictionaryObject);
                            }
                        }

                        return _oList;
                    }
                }
                catch { throw; }
            }
        }

        internal static void AddTargets(List<ClE_TargetUser> vrpUsers)
        {
            using (SqlConnection _oSqlConnection = new SqlConnection(Utilities.Cl_Common.GetConnectionString()))
            {
                try
                {
                    _oSqlConnection.Open();

                    //Przygotowanie komendy
                    using (SqlCommand _oSqlCommand = new SqlCommand("sp_mob_TargetUserEdit"))
                    {
                        _oSqlCommand.CommandType = CommandType.StoredProcedure;
                        _oSqlCommand.Connection = _oSqlConnection;

                        SqlParameter _oSqlParameter_Us_Id = new SqlParameter("@us_id", SqlDbType.Int);
                        SqlParameter _oSqlParameter_St_Id = new SqlParameter("@st_id", SqlDbType.Int);
                        SqlParameter _oSqlParameter_Tu_Id = new SqlParameter("@tu_id", SqlDbType.Int);
                        // @delete is the only difference from DeleteTargets, and it stays 0 for
                        // every call in the loop.
                        SqlParameter _oSqlParameter_Delete = new SqlParameter("@delete", SqlDbType.Bit) { Value = 0 };

                        _oSqlCommand.Parameters.Add(_oSqlParameter_Us_Id);
                        _oSqlCommand.Parameters.Add(_oSqlParameter_St_Id);
                        _oSqlCommand.Parameters.Add(_oSqlParameter_Tu_Id);
                        _oSqlCommand.Parameters.Add(_oSqlParameter_Delete);
                        //End Of Przygotowanie komendy

                        foreach (ClE_TargetUser  _oUser in vrpUsers)
                        {
                            // All three values are set before every ExecuteNonQuery because the
                            // same parameter objects serve each call. A value not set on a pass
                            // would carry over from the previous element.
                            _oSqlParameter_Us_Id.Value = _oUser.UserId;
                            _oSqlParameter_St_Id.Value = _oUser.TargetId;
                            _oSqlParameter_Tu_Id.Value = _oUser.Id;

                            _oSqlCommand.ExecuteNonQuery();
                        }
                    }
                    return;
                }
                catch { throw; }
            }
        }
        internal static void DeleteTargets(List<ClE_TargetUser> vrpUsers)
        {
            using (SqlConnection _oSqlConnection = new SqlConnection(Utilities.Cl_Common.GetConnectionString()))
            {
                try
                {
                    _oSqlConnection.Open();

                    //Przygotowanie komendy
                    using (SqlCommand _oSqlCommand = new SqlCommand("sp_mob_TargetUserEdit"))
                    {
                        _oSqlCommand.CommandType = CommandType.StoredProcedure;
                        _oSqlCommand.Connection = _oSqlConnection;

                        SqlParameter _oSqlParameter_Us_Id = new SqlParameter("@us_id", SqlDbType.Int);
                        SqlParameter _oSqlParameter_St_Id = new SqlParameter("@st_id", SqlDbType.Int);
                        SqlParameter _oSqlParameter_Tu_Id = new SqlParameter("@tu_id", SqlDbType.Int);
                        SqlParameter _oSqlParameter_Delete = new SqlParameter("@delete", SqlDbType.Bit) { Value = 1 };

                        _oSqlCommand.Parameters.Add(_oSqlParameter_Us_Id);
                        _oSqlCommand.Parameters.Add(_oSqlParameter_St_Id);
                        _oSqlCommand.Parameters.Add(_oSqlParameter_Tu_Id);
                        _oSqlCommand.Parameters.Add(_oSqlParameter_Delete);
                        //End Of Przygotowanie komendy

                        foreach (ClE_TargetUser _oUser in vrpUsers)
                        {
                            _oSqlParameter_Us_Id.Value = _oUser.UserId;
                            _oSqlParameter_St_Id.Value = _oUser.TargetId;
                            _oSqlParameter_Tu_Id.Value = _oUser.Id;

                            _oSqlCommand.ExecuteNonQuery();
                        }
                    }
                    return;
                }
                catch { throw; }
            }
        }
        #endregion

        /// <summary>
        /// Runs on the caller's connection, which must already be open; this method neither opens
        /// nor closes it. It first collects target ids from sp_mob_TargetIdList for the device and
        /// packet size. It then calls sp_mob_TargetValueGet once per id and keeps the first row of
        /// each result.
        /// </summary>
        internal static List<ClE_TargetSalesThreshold> TargetsList(SqlConnection vrpConnection, int vrpPacketSize, string vrpDeviceId)
        {
            List<int> _oList_Id = new List<int>();
            using (SqlCommand _oSqlCommand = new SqlCommand("sp_mob_TargetIdList"))
            {
                _oSqlCommand.CommandType = CommandType.StoredProcedure;
                _oSqlCommand.Connection = vrpConnection;

                SqlParameter _oSqlParameter_DeviceId = new SqlParameter("@deviceId", SqlDbType.VarChar) { Value = vrpDeviceId };
                SqlParameter _oSqlParameter_PacketSize = new SqlParameter("@packetSize", SqlDbType.Int) { Value = vrpPacketSize };
                _oSqlCommand.Parameters.Add(_oSqlParameter_DeviceId);
                _oSqlCommand.Parameters.Add(_oSqlParameter_PacketSize);

                // This reader is fully consumed and disposed before the second command runs. On a
                // connection without MARS, a second ExecuteReader while a reader is open throws,
                // which is why the work is split into two phases.
                using (SqlDataReader dr_ = _oSqlCommand.ExecuteReader())
                {
                    if (dr_.HasRows)
                    {
                        while (dr_.Read())
                        {
                            // NULL ids are skipped, so the second phase only sees non-null ids, in
                            // the order the procedure returned them.
                            if (dr_["db_id0"] != DBNull.Value) { _oList_Id.Add(Convert.ToInt32(dr_["db_id0"])); }
                        }
                    }
                }
            }

            using (SqlCommand _oSqlCommand = new SqlCommand("sp_mob_TargetValueGet"))
            {
                _oSqlCommand.CommandType = CommandType.StoredProcedure;
                _oSqlCommand.Connection = vrpConnection;
                // CommandTimeout is in seconds and applies to each per-id call separately, so n
                // ids can take up to n times 60 seconds in total.
                _oSqlCommand.CommandTimeout = 60;

                List<ClE_TargetSalesThreshold> _oList = new List<ClE_TargetSalesThreshold>();

                SqlParameter _oSqlParameter_DeviceId = new SqlParameter("@deviceId", SqlDbType.VarChar) { Value = vrpDeviceId };
                // @tarId is left empty here and filled inside the loop, while @deviceId stays the
                // same for every call.
                SqlParameter _oSqlParameter_TarId = new SqlParameter("@tarId", SqlDbType.Int);
                _oSqlCommand.Parameters.Add(_oSqlParameter_DeviceId);
                _oSqlCommand.Parameters.Add(_oSqlParameter_TarId);
                foreach (int _oId in _oList_Id)
                {
                    _oSqlParameter_TarId.Value = _oId;
                    // A new object is made per id but added only when its result has rows, so the
                    // returned list can be shorter than the id list. For example, ids 3, 5 and 8
                    // with no rows for 5 yield two objects, for 3 and 8.
                    ClE_TargetSalesThreshold _oTarget= new ClE_TargetSalesThreshold();
                    using (SqlDataReader dr_ = _oSqlCommand.ExecuteReader())
                    {
                        if (dr_.HasRows)
                        {
                            // Only the first row is read. Any further rows are dropped when the
                            // reader is disposed.
                            dr_.Read();

                            _oTarget.Id = _oId;
                            // No DBNull checks here. A NULL dateFrom, dateTo, current or amount
                            // makes Convert throw and aborts the whole list, while NULL name, desc
                            // or um become empty strings.
                            _oTarget.DateFrom = Convert.ToDateTime(dr_["dateFrom"]);
                            _oTarget.DateTo = Convert.ToDateTime(dr_["dateTo"]);
                            _oTarget.Current = Convert.ToDecimal(dr_["current"]);
                            // The procedure's amount column becomes Goal and its current column
                            // becomes Current.
                            _oTarget.Goal = Convert.ToDecimal(dr_["amount"]);
                            _oTarget.TargetName = Convert.ToString(dr_["name"]);
                            _oTarget.Desc = Convert.ToString(dr_["desc"]);
                            _oTarget.UM = Convert.ToString(dr_["um"]);

                            _oList.Add(_oTarget);
                        }
                    }
                }

                return _oList;
            }            
        }

        /// <summary>
        /// Opens its own connection and reads sp_mob_TargetValueByUserGet for user vrpUser.ObjectId
        /// and target vrpTargetId. It returns a list of zero or one element. UserName comes from
        /// vrpUser.PrimaryName, not from the database.
        /// </summary>
        internal static List<ClE_TargetSalesThreshold> TargetsListByUser(ClE_DictionaryObject vrpUser, int vrpTargetId)
        {
            using (SqlConnection _oSqlConnection = new SqlConnection(Utilities.Cl_Common.GetConnectionString()))
            using (SqlCommand _oSqlCommand = new SqlCommand("sp_mob_TargetValueByUserGet"))
            {
                _oSqlCommand.CommandType = CommandType.StoredProcedure;
                _oSqlCommand.Connection = _oSqlConnection;
                _oSqlCommand.CommandTimeout = 60;
                _oSqlConnection.Open();

                List<ClE_TargetSalesThreshold> _oList = new List<ClE_TargetSalesThreshold>();

                // Despite the variable's name, this parameter carries the user id vrpUser.ObjectId
                // under @us_id.
                SqlParameter _oSqlParameter_DeviceId = new SqlParameter("@us_id", SqlDbType.VarChar) { Value = vrpUser.ObjectId };
                SqlParameter _oSqlParameter_TarId = new SqlParameter("@tarId", SqlDbType.Int){Value = vrpTargetId};
                _oSqlCommand.Parameters.Add(_oSqlParameter_DeviceId);
                _oSqlCommand.Parameters.Add(_oSqlParameter_TarId);

                // Created before reading but added only when the result has rows, so an empty
                // result gives an empty list rather than a blank entry.
                ClE_TargetSalesThreshold _oTarget = new ClE_TargetSalesThreshold();
                using (SqlDataReader dr_ = _oSqlCommand.ExecuteReader())
                {
                    if (dr_.HasRows)
                    {
                        dr_.Read();

                        _oTarget.Id = vrpTargetId;
                        _oTarget.UserName = vrpUser.PrimaryName;
                        // Same unchecked conversions as TargetsList: NULL dates or numbers throw,
                        // and NULL text becomes an empty string.
                        _oTarget.DateFrom = Convert.ToDateTime(dr_["dateFrom"]);
                        _oTarget.DateTo = Convert.ToDateTime(dr_["dateTo"]);
                        _oTarget.Current = Convert.ToDecimal(dr_["current"]);
                        _oTarget.Goal = Convert.ToDecimal(dr_["amount"]);
                        _oTarget.TargetName = Convert.ToString(dr_["name"]);
                        _oTarget.Desc = Convert.ToString(dr_["desc"]);
                        _oTarget.UM = Convert.ToString(dr_["um"]);

                        _oList.Add(_oTarget);
                    }
                }

                // The using blocks close and dispose the connection and command on the way out,
                // including when a conversion above throws.
                return _oList;
            }
        }
    }
}
