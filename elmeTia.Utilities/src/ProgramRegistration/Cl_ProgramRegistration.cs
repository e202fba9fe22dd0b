/*
 * Builds a program registration record from the running program's common data and this assembly's
 * file version, then writes it to the database through a registration manager. Create assembles
 * the new record. VerifyProgramAndCommitToDatabase compares that record with the stored one and
 * saves it and adds a history entry only when no record is stored yet or when the two differ.
 * CanRegister reports whether the registration table exists, and GetDbManager supplies a fresh
 * manager for the commit step.
 */
using elmeTia.Utilities.ProgramRegistration.Business;
using elmeTia.Utilities.ProgramRegistration.Entity;
using System.Diagnostics;
using System.Reflection;
using System.Transactions;

namespace elmeTia.Utilities.ProgramRegistration
{
    public class Cl_ProgramRegistration
    {
        public ClE_ProgramRegistration Create(I_Common vrpCommon, string vrpLicense = "")
        {
            ClE_ProgramRegistration _RegistrationData = new ClE_ProgramRegistration()
            {
                ProgramId = vrpCommon.CurrentLicense.ProgramId,
                ProgramName = vrpCommon.ProgramName,
                ProgramVersion = vrpCommon.ProgramVersion,
                ApplicationFrameVersion = GetApplicationFrameVersion(),
                License = vrpLicense
            };
            return _RegistrationData;
        }

        public void VerifyProgramAndCommitToDatabase(ClM_ProgramRegistration vrpProgramRegistrationDbManager,
            ClE_ProgramRegistration vrpOldProgramRegistration, ClE_ProgramRegistration vrpProgramRegistration)
        {
            // When nothing is stored yet, the new record is saved and added to history directly,
            // without a transaction.
            if (null == vrpOldProgramRegistration)
            {
                vrpProgramRegistrationDbManager.Save(vrpProgramRegistration);
                vrpProgramRegistrationDbManager.AddToHistory(vrpProgramRegistration);
                return;
            }


            // An empty license on the new record keeps the stored license, so re-registering
            // without a key does not erase one already saved.
            if (!string.IsNullOrEmpty(vrpOldProgramRegistration.License) && string.IsNullOrEmpty(vrpProgramRegistration.License))
            {
                vrpProgramRegistration.License = vrpOldProgramRegistration.License;
            }

            // These values are copied from the stored record so they cannot by themselves make the
            // comparison below report a change.
            vrpProgramRegistration.Id = vrpOldProgramRegistration.Id;
            vrpProgramRegistration.ProgramScriptsVersion = vrpOldProgramRegistration.ProgramScriptsVersion;

            if (!vrpProgramRegistration.Equals(vrpOldProgramRegistration))
            {
                // Save and the history entry commit together; if either throws, Complete is
                // skipped and disposing the scope rolls both back.
                using (TransactionScope _TransactionScope = new TransactionScope())
                {
                    vrpProgramRegistrationDbManager.Save(vrpProgramRegistration);
                    vrpProgramRegistrationDbManager.AddToHistory(vrpProgramRegistration);
                    _TransactionScope.Complete();
                }
            }
        }

        public bool CanRegister()
        {
            Cl_DatabaseManager _DatabaseManager = new Cl_DatabaseManager();
            return _DatabaseManager.IsTableExists("tb_pre_ProgramRegistration");
        }

        private string GetApplicationFrameVersion()
        {
            // Reads the file version of the assembly that contains this class, not of the host
            // program.
            FileVersionInfo _FileVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            return _FileVersionInfo.FileVersion;
        }

        public ClM_ProgramRegistration GetDbManager()
        {
            return new ClM_ProgramRegistration();
        }
    }
}
