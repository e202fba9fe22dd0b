/*
 * Manages a table of object types (id, name, description, timestamp) whose table name and column
 * prefix are given at construction, so one class serves several such tables. CreateTable must run
 * first, because CreateObjectType and LoadObjectTypes throw ArgumentException when the table is
 * missing. SQL text comes from protected virtual methods and runs over fresh connections opened
 * from the stored connection string. Subclasses can therefore change the schema or the helper
 * objects.
 */
using elmeTia.Utilities.ObjectTypeManager.Model;
using elmeTia.Utilities.Scripts;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace elmeTia.Utilities.ObjectTypeManager
{
    public class Cl_ObjectTypeManager
    {
        /// <summary>
        /// Both values are written straight into the SQL text. Column names are always the prefix
        /// plus _Id, _Name, _Description or _Timestamp.
        /// </summary>
        protected readonly string vrcTableName;
        protected readonly string vrcColumnPrefix;
        protected readonly string vrcConnectionString;
        protected readonly Cl_ScriptExecutor vrcScriptExecutor;
        protected readonly Cl_DatabaseManager vrcDatabaseManager;

        /// <summary>
        /// Uses the shared Cl_Connection.ConnectionString.
        /// </summary>
        public Cl_ObjectTypeManager(string vrpTableName, string vrpColumnPrefix)
            : this(Cl_Connection.ConnectionString, vrpTableName, vrpColumnPrefix)
        { 
            
        }

        public Cl_ObjectTypeManager(string vrpConnectionString, string vrpTableName, string vrpColumnPrefix)
        {
            vrcTableName = vrpTableName;
            vrcColumnPrefix = vrpColumnPrefix;
            vrcConnectionString = vrpConnectionString;

            // These virtual factory methods are called from the constructor, so an override runs
            // before the body of a derived constructor has set that class's own fields.
            vrcDatabaseManager = CreateDatabaseManager(vrcConnectionString);
            vrcScriptExecutor = CreateScriptExecutor(vrcConnectionString);
        }

        /// <summary>
        /// Idempotent: the table is created only if it does not exist yet.
        /// </summary>
        public virtual void CreateTable()
        {
            if(!vrcDatabaseManager.IsTableExists(vrcTableName))
            {
                vrcScriptExecutor.ExecuteCommand(GetCreateTableQuery());
            }
        }

        /// <summary>
        /// Returns the id of the inserted row, or 0. Id 0 lets the identity column assign the id. A
        /// nonzero Id is inserted explicitly only when the existence check returns 0: Id 7 with no
        /// row 7 inserts row 7, while an existing row 7 inserts nothing and returns 0.
        /// </summary>
        public virtual int CreateObjectType(Cl_ObjectTypeModel vrpObjectType)
        {
            if (vrcDatabaseManager.IsTableExists(vrcTableName))
            {
                if (vrpObjectType.Id == 0)
                    return ExecuteInsertCommand(GetInsertObjectTypeQuery(vrpObjectType), vrpObjectType);
                else if (vrcDatabaseManager.CheckValueExistsInDatabase(vrcTableName, vrcColumnPrefix + "_Id", vrpObjectType.Id) == 0)
                    return ExecuteInsertCommand(GetInsertObjectTypeQueryWithId(vrpObjectType), vrpObjectType);

                return 0;
            }
            else
                throw new ArgumentException("Należy zainicjalizować tabelę z typami obiektów");
        }

        /// <summary>
        /// Loads every row into a model; a NULL column leaves the model's default of 0 or an empty
        /// string. The command timeout is 900 seconds.
        /// </summary>
        public virtual IEnumerable<Cl_ObjectTypeModel> LoadObjectTypes()
        {
            if (vrcDatabaseManager.IsTableExists(vrcTableName))
            {
                List<Cl_ObjectTypeModel> vrlTypes = new List<Cl_ObjectTypeModel>();

                using (SqlConnection vrlConnection = new SqlConnection(vrcConnectionString))
                {
                    vrlConnection.Open();
                    SqlCommand vrlCommand = vrlConnection.CreateCommand();
                    vrlCommand.CommandTimeout = 900;
                    vrlCommand.CommandType = CommandType.Text;
                    vrlCommand.CommandText = GetLoadTypesQuery();

                    using (SqlDataReader vrlReader = vrlCommand.ExecuteReader())
                    {
                        while (vrlReader.Read())
                        {
                            Cl_ObjectTypeModel vrlType = new Cl_ObjectTypeModel();

                            if (vrlReader[vrcColumnPrefix + "_Id"] != DBNull.Value)
                                vrlType.Id = Convert.ToInt32(vrlReader[vrcColumnPrefix + "_Id"]);

                            if (vrlReader[vrcColumnPrefix + "_Name"] != DBNull.Value)
                                vrlType.Name = Convert.ToString(vrlReader[vrcColumnPrefix + "_Name"]);

                            if (vrlReader[vrcColumnPrefix + "_Description"] != DBNull.Value)
                                vrlType.Description = Convert.ToString(vrlReader[vrcColumnPrefix + "_Description"]);

                            vrlTypes.Add(vrlType);
                        }

                        vrlReader.Close();
                    }
                }

                return vrlTypes;
            }
            else
                throw new ArgumentException("Należy zainicjalizować tabelę z typami obiektów");
        }

        /// <summary>
        /// Overridable creation points for the helpers, so a subclass can substitute them.
        /// </summary>
        protected virtual Cl_DatabaseManager CreateDatabaseManager(string vrpConnectionString)
        {
            return new Cl_DatabaseManager(vrpConnectionString);
        }

        protected virtual Cl_ScriptExecutor CreateScriptExecutor(string vrpConnectionString)
        {
            return new Cl_ScriptExecutor(vrpConnectionString);
        }

        /// <summary>
        /// With prefix "ot" the columns are ot_Id (an identity starting at 1), ot_Name varchar(50),
        /// ot_Description varchar(100) and ot_Timestamp, all NOT NULL.
        /// </summary>
        protected virtual string GetCreateTableQuery()
        {
            return "CREATE TABLE " + vrcTableName + "(" +
                                vrcColumnPrefix + "_Id INT IDENTITY(1,1) NOT NULL, " +
                                vrcColumnPrefix + "_Name varchar(50) NOT NULL, " +
                                vrcColumnPrefix + "_Description varchar(100) NOT NULL, " +
                                vrcColumnPrefix + "_Timestamp datetime NOT NULL)";
        }

        protected virtual string GetLoadTypesQuery()
        {
            return "SELECT " + vrcColumnPrefix + "_Id, " + vrcColumnPrefix + "_Name, " + vrcColumnPrefix + "_Description FROM " + vrcTableName;
        }

        protected virtual string GetInsertObjectTypeQuery(Cl_ObjectTypeModel vrpObjectType)
        {
            // Name and Description are sent as parameters and the timestamp comes from the
            // server's GETDATE. SCOPE_IDENTITY returns the new identity, which
            // ExecuteInsertCommand then returns.
            return "INSERT INTO " + vrcTableName +
                                "(" + vrcColumnPrefix + "_Name, " + vrcColumnPrefix + "_Description, " + vrcColumnPrefix + "_Timestamp)" +
                                " VALUES (@Name, @Description, " +
                                 "GETDATE())" + Environment.NewLine + "SELECT SCOPE_IDENTITY() as Id";
        }

        protected virtual string GetInsertObjectTypeQueryWithId(Cl_ObjectTypeModel vrpObjectType)
        {
            // An explicit id needs IDENTITY_INSERT switched on for the dbo table around the insert
            // and off again afterwards. The id is written into the text as an integer.
            return "SET IDENTITY_INSERT dbo." + vrcTableName + " ON" + Environment.NewLine +
                                "INSERT INTO " + vrcTableName +
                                "(" + vrcColumnPrefix + "_Id, " + vrcColumnPrefix + "_Name, " + vrcColumnPrefix + "_Description, " + vrcColumnPrefix + "_Timestamp)" +
                                " VALUES (" + vrpObjectType.Id + ", @Name, @Description, " +
                                 "GETDATE())" + Environment.NewLine + "SET IDENTITY_INSERT dbo." + vrcTableName + " OFF" + Environment.NewLine + "SELECT SCOPE_IDENTITY() as Id";
        }

        #region PRIVATE METHODS

        private int ExecuteInsertCommand(string vrpCommandText, Cl_ObjectTypeModel vrpObjectType)
        {
            int id = 0;

            using (SqlConnection vrlConnection = new SqlConnection(vrcConnectionString))
            {
                vrlConnection.Open();
                SqlCommand vrlCommand = vrlConnection.CreateCommand();
                vrlCommand.CommandTimeout = 900;
                vrlCommand.CommandType = CommandType.Text;
                vrlCommand.CommandText = vrpCommandText;
                vrlCommand.Parameters.AddWithValue("@Name", vrpObjectType.Name ?? string.Empty);
                vrlCommand.Parameters.AddWithValue("@Description", vrpObjectType.Description ?? string.Empty);
                id = Convert.ToInt32(vrlCommand.ExecuteScalar());
            }

            return id;
        } 
        #endregion
    }
}
