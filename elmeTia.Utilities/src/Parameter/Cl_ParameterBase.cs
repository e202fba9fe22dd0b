using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using elmeTia.Utilities.Exceptions;
using elmeTia.Utilities.Parameter.Utilities;

namespace elmeTia.Utilities.Parameter
{
    /// <summary>
    /// A program's parameters, kept in tb_prm_Parametr (pa_prid = program id, pa_nazwa = name,
    /// pa_wartosc = value as text). The program declares its parameters in Init; values are read
    /// at creation and by ReloadParameters, and written through the indexer. Works on the shared
    /// Cl_Connection.Connection.
    /// </summary>
    public abstract class Cl_ParameterBase
    {
        private readonly int vrcProgramId;
        private readonly Dictionary<string, E_DefaultValueType> vrcDeclared = new Dictionary<string, E_DefaultValueType>();
        private Dictionary<string, object> vrcValues = new Dictionary<string, object>();
        private readonly object vrcLock = new object();

        protected Cl_ParameterBase(int vrpProgramId)
        {
            vrcProgramId = vrpProgramId;
            Init();
            ReloadParameters();
        }

        public int ProgramId
        {
            get { return vrcProgramId; }
        }

        /// <summary>
        /// Declares the program's parameters with InitAllowNullParam.
        /// </summary>
        protected abstract void Init();

        /// <summary>
        /// Declares a parameter that may hold no value; it then reads as the default of vrpDefaultValueType.
        /// </summary>
        protected void InitAllowNullParam(string vrpName, string vrpDescription, E_DefaultValueType vrpDefaultValueType)
        {
            vrcDeclared[vrpName] = vrpDefaultValueType;
        }

        /// <summary>
        /// The stored value of a declared parameter (text, or null while none is stored); setting it
        /// writes it to the database at once.
        /// </summary>
        public object this[string vrpName]
        {
            get
            {
                CheckDeclared(vrpName);

                lock (vrcLock)
                {
                    object vrlValue;
                    return vrcValues.TryGetValue(vrpName, out vrlValue) ? vrlValue : null;
                }
            }
            set
            {
                CheckDeclared(vrpName);

                string vrlValue = value == null ? null : Convert.ToString(value);
                SaveParameter(vrpName, vrlValue);

                lock (vrcLock)
                {
                    vrcValues[vrpName] = vrlValue;
                }
            }
        }

        /// <summary>
        /// Reads the values of the declared parameters again from the database.
        /// </summary>
        public void ReloadParameters()
        {
            Dictionary<string, object> vrlValues = new Dictionary<string, object>();

            using (SqlCommand vrlCommand = new SqlCommand("select pa_nazwa, pa_wartosc from tb_prm_Parametr where pa_prid = @prid", Cl_Connection.Connection))
            {
                vrlCommand.Parameters.AddWithValue("@prid", vrcProgramId);

                using (SqlDataReader vrlReader = vrlCommand.ExecuteReader())
                {
                    while (vrlReader.Read())
                    {
                        string vrlName = Convert.ToString(vrlReader["pa_nazwa"]);

                        if (vrcDeclared.ContainsKey(vrlName) && vrlReader["pa_wartosc"] != DBNull.Value)
                        {
                            vrlValues[vrlName] = Convert.ToString(vrlReader["pa_wartosc"]);
                        }
                    }
                }
            }

            lock (vrcLock)
            {
                vrcValues = vrlValues;
            }
        }

        private void CheckDeclared(string vrpName)
        {
            if (!vrcDeclared.ContainsKey(vrpName))
            {
                throw new Cl_ParameterException(vrpName);
            }
        }

        private void SaveParameter(string vrpName, string vrpValue)
        {
            const string cnsQuery =
                "update tb_prm_Parametr set pa_wartosc = @value where pa_prid = @prid and pa_nazwa = @name\r\n" +
                "if @@ROWCOUNT = 0 insert into tb_prm_Parametr (pa_prid, pa_nazwa, pa_wartosc) values (@prid, @name, @value)";

            using (SqlCommand vrlCommand = new SqlCommand(cnsQuery, Cl_Connection.Connection))
            {
                vrlCommand.Parameters.AddWithValue("@value", (object)vrpValue ?? DBNull.Value);
                vrlCommand.Parameters.AddWithValue("@prid", vrcProgramId);
                vrlCommand.Parameters.AddWithValue("@name", vrpName);
                vrlCommand.ExecuteNonQuery();
            }
        }
    }
}
