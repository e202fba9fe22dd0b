/*
 * Runs a user-synchronisation stored procedure, picked by system type, on the shared
 * Cl_Connection.Connection. GetSynchronizeCommandName picks the procedure name and
 * GetSynchronizeCommand adds its parameter before SynchronizeUsers executes it.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using elmeTia.Utilities.MultiSystem.Utilities;

namespace elmeTia.Utilities.User.Business
{
    public class Cl_UserSynchronizer
    {
        public void SynchronizeUsers(E_SystemType vrpSystemType)
        {
            // Only the command is disposed. The shared connection is not opened here, so it must
            // already be open for ExecuteNonQuery.
            using (var vrlCommand = GetSynchronizeCommand(vrpSystemType))
            {
                vrlCommand.Connection = Cl_Connection.Connection;
                vrlCommand.ExecuteNonQuery();
            }
        }

        private SqlCommand GetSynchronizeCommand(E_SystemType vrpSystemType)
        {
            var vrlCommand = new SqlCommand(GetSynchronizeCommandName(vrpSystemType))
            {
                CommandType = CommandType.StoredProcedure
            };

            // Subiekt and Navireo share one procedure, so @systemtype carries the enum's integer
            // value to tell them apart. Nexo's procedure gets no parameters.
            if (vrpSystemType == E_SystemType.Navireo || vrpSystemType == E_SystemType.Subiekt)
            {
                var vrlSystemIDParameter = new SqlParameter("@systemtype", SqlDbType.Int)
                {
                    Direction = ParameterDirection.Input
                };

                vrlCommand.Parameters.Add(vrlSystemIDParameter);
                vrlSystemIDParameter.Value = (int) vrpSystemType;
            }

            return vrlCommand;
        }

        private string GetSynchronizeCommandName(E_SystemType vrpSystemType)
        {
            switch (vrpSystemType)
            {
                case E_SystemType.Subiekt:
                    return "sp_usr_SyncSubiektNavireo";
                case E_SystemType.Navireo:
                    return "sp_usr_SyncSubiektNavireo";
                case E_SystemType.Nexo:
                    return "sp_usr_SyncNexo";
                // Any other value throws before a command is built.
                default:
                    throw new InvalidOperationException("Podany system jest nieobsługiwany");
            }
        }
    }
}
