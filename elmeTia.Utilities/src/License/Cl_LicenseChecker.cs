/*
 * Validates a plain-text license made of CRLF-separated lines and stores it encrypted as a program
 * registration. GetFileLicenseInfo reads an encrypted file and GetSavedLicenseInfo reads the first
 * stored registration for a program id. Both decrypt the text and pass it through
 * ValidateSelectedLicense, which checks the lines in order against the injected license details,
 * the running system type, the database VAT number, today's date and the program version. The
 * result message is then written to the log. SaveProgramRegistrationAndLicense encrypts the
 * license text again and writes a new registration inside a transaction.
 */
using elmeTia.Utilities.MultiSystem.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Transactions;
using elmeTia.Utilities.Log.AppFrameLogger;
using elmeTia.Utilities.Configuration;
using elmeTia.Utilities.ProgramRegistration;
using elmeTia.Utilities.ProgramRegistration.Business;
using elmeTia.Utilities.Security;
using elmeTia.Utilities.Utilities;

namespace elmeTia.Utilities.License
{
    public class Cl_LicenseChecker
    {
        private readonly IEnumerable<I_LicenseDetails> vrcLicenseDetails;
        private readonly I_ConfigSupervisor vrcConfigSupervisor;
        /// <summary>
        /// Shared program context: it receives the matched license details and supplies
        /// ProgramVersion, ProgramName and CurrentLicense.
        /// </summary>
        private readonly I_Common vrcCommon;

        public Cl_LicenseChecker(I_ConfigSupervisor vrpConfigSupervisor, I_Common vrpCommon, IEnumerable<I_LicenseDetails> vrpLicenseDetails)
        {
            vrcConfigSupervisor = vrpConfigSupervisor;
            vrcCommon = vrpCommon;
            vrcLicenseDetails = vrpLicenseDetails;
        }

        /// <summary>
        /// Wraps ValidateSelectedLicense and logs its outcome as the message from GetErrorMessage,
        /// so each validation on either public load path is logged once.
        /// </summary>
        private Cl_LicenseInfo ValidateSelectedLicenseAndLog(string vrpLicense)
        {
            Cl_LicenseInfo vrpLicenseInfo = ValidateSelectedLicense(vrpLicense);
            string vrlErrorMessage = GetErrorMessage(vrpLicenseInfo.ErrorCode);

            Cl_AppFrameLogger.Logger.Info("Załadowano licencję. Wynik: " + vrlErrorMessage);

            return vrpLicenseInfo;
        }

        private Cl_LicenseInfo ValidateSelectedLicense(string vrpLicense)
        {
            // The raw decrypted text is kept on the result, so it can later be passed to
            // SaveProgramRegistrationAndLicense, which encrypts it again.
            var vrlLicenseInfo = new Cl_LicenseInfo { License = vrpLicense };

            if (string.IsNullOrEmpty(vrpLicense))
            {
                vrlLicenseInfo.ErrorCode = E_LicenseError.EmptyOrNotValid;
                return vrlLicenseInfo;
            }

            string[] vrlLicenseLines = vrpLicense.Split(new[] { "\r\n" }, StringSplitOptions.None);

            // Lines are handled by their 1-based position. Lines after the eighth are ignored, and
            // a shorter license leaves the missing fields at their defaults. A check that returns
            // stops the loop, so later lines are not read.
            for (int i = 0; i < vrlLicenseLines.Count(); i++)
            {
                string vrlLine = vrlLicenseLines[i];
                int vrlLineNumber = i + 1;

                switch (vrlLineNumber)
                {
                    case 1:     //program
                        vrlLicenseInfo.LicenseName = vrlLine;
                        // SingleOrDefault throws if two details share the name; both public
                        // loaders catch that and report EmptyOrNotValid.
                        I_LicenseDetails vrlLicenseDetails = vrcLicenseDetails.SingleOrDefault(l => l.LicenseName == vrlLine);

                        if (vrlLicenseDetails == null)
                        {
                            vrlLicenseInfo.ErrorCode = E_LicenseError.WrongLicenseProgramName;
                            return vrlLicenseInfo;
                        }

                        vrlLicenseInfo.SystemType = Cl_ProgramProperties.SystemType;

                        if (vrlLicenseDetails.System == Cl_ProgramProperties.SystemType)
                        {
                            vrcCommon.SetLicense(vrlLicenseDetails);
                        }
                        else
                        {
                            vrlLicenseInfo.ErrorCode = E_LicenseError.WrongSystem;
                        }

                        break;

                    case 2:     //vat number
                        vrlLicenseInfo.VatNumber = vrlLine.Trim();

                        if (GetVatNumber(vrlLicenseInfo.SystemType) != vrlLine.Trim())
                        {
                            vrlLicenseInfo.ErrorCode = E_LicenseError.WrongVatNumber;
                            return vrlLicenseInfo;
                        }

                        // Demo is set only when the demo number also matched the database number
                        // above.
                        if (vrlLine.Trim() == Cl_Utilities.vrsDemoVatNumber)
                            vrlLicenseInfo.Demo = true;

                        break;

                    case 3:     //privliges
                        vrlLicenseInfo.Privliges = vrlLine;
                        break;

                    case 4:     //company
                        vrlLicenseInfo.CompanyName = vrlLine;
                        break;

                    case 5:     //company continue
                        vrlLicenseInfo.CompanyName += Environment.NewLine + vrlLine;
                        break;

                    case 6:     //exipre date
                        // A blank line means no expiry. The date must be exactly yyyy-MM-dd, and
                        // the test is strictly earlier than today: a line equal to today's date
                        // passes, the day before fails. Any parse failure becomes
                        // WrongLicenseExpireDate.
                        if (vrlLine != String.Empty)
                        {
                            try
                            {
                                if (DateTime.ParseExact(vrlLine, "yyyy-MM-dd", null) < DateTime.Today)
                                {
                                    vrlLicenseInfo.ErrorCode = E_LicenseError.LicenseExpired;
                                    return vrlLicenseInfo;
                                }
                            }
                            catch
                            {
                                vrlLicenseInfo.ErrorCode = E_LicenseError.WrongLicenseExpireDate;
                                return vrlLicenseInfo;
                            }
                        }

                        break;

                    case 7:    //number of licenses
                        // A blank line leaves NumberOfLicenses at 0. Text such as "5" gives 5,
                        // while "five" or a value outside the Int32 range makes Convert throw,
                        // which returns WrongLicenseNumber.
                        if (vrlLine != String.Empty)
                        {
                            try
                            {
                                vrlLicenseInfo.NumberOfLicenses = Convert.ToInt32(vrlLine);
                            }
                            catch
                            {
                                vrlLicenseInfo.ErrorCode = E_LicenseError.WrongLicenseNumber;
                                return vrlLicenseInfo;
                            }
                        }

                        break;

                    case 8:     //program version
                        // The version must equal ProgramVersion as an exact string, so "1.2" and
                        // "1.2.0" differ; a blank line skips the check.
                        if (vrlLine != String.Empty)
                        {
                            try
                            {
                                vrlLicenseInfo.Version = vrlLine;

                                if (vrlLicenseInfo.Version != vrcCommon.ProgramVersion)
                                {
                                    vrlLicenseInfo.ErrorCode = E_LicenseError.WrongProgramVersion;
                                    return vrlLicenseInfo;
                                }
                            }
                            catch
                            {
                                vrlLicenseInfo.ErrorCode = E_LicenseError.CannotCheckVersion;
                                return vrlLicenseInfo;
                            }
                        }

                        break;
                }
            }

            return vrlLicenseInfo;
        }

        /// <summary>
        /// Turns an error code into the Polish message that is shown and logged. Any code without a
        /// case, including values outside the enum, gets the generic invalid-or-missing message.
        /// </summary>
        public string GetErrorMessage(E_LicenseError vrpError)
        {
            switch (vrpError)
            {
                case E_LicenseError.NoErrors:
                    return "Licencja prawidłowa";
                case E_LicenseError.NoLicenseFile:
                    return "Nie udało się wczytać pliku licencji";
                case E_LicenseError.EmptyOrNotValid:
                    return "Nie udało się odczytać zawartości licencji";
                case E_LicenseError.WrongLicenseProgramName:
                    return "Plik licencji został wystawiony dla innego programu";
                case E_LicenseError.WrongVatNumber:
                    return "Nieprawidłowy numer NIP";
                case E_LicenseError.LicenseExpired:
                    return "Minął okres testowy programu";
                case E_LicenseError.WrongLicenseExpireDate:
                    return "Nie udało się sprawdzić okresu testowego programu";
                case E_LicenseError.WrongLicenseNumber:
                    return "Brak danych na temat stanowisk";
                case E_LicenseError.SameLicenseFile:
                    return "Wskazany plik licencji jest bieżącym plikiem licencji programu";
                case E_LicenseError.CannotCheckVersion:
                    return "Nie udało się odczytać wersji programu dla którego jest wystawiona licencja";
                case E_LicenseError.WrongProgramVersion:
                    // This is the only message that depends on state; it takes the program name
                    // from the shared context.
                    return Cl_ErrorMessages.GetWrongVersionError(vrcCommon.ProgramName);
                case E_LicenseError.LicenseSaveFailed:
                    return "Nie udało się zapisać licencji";
                case E_LicenseError.WrongSystem:
                    return "Licencja została wystawiona dla innego systemu";
                default:
                    return "Nieprawidłowy plik licencji lub jego brak";
            }
        }

        /// <summary>
        /// A program id of 0 and a missing stored registration both give NoLicenseFile. Any
        /// exception from loading, decrypting or validating yields EmptyOrNotValid instead of
        /// propagating.
        /// </summary>
        public Cl_LicenseInfo GetSavedLicenseInfo(int vrpProgramId)
        {
            try
            {
                if (vrpProgramId == 0)
                    return new Cl_LicenseInfo { ErrorCode = E_LicenseError.NoLicenseFile };

                ClM_ProgramRegistration vrlBusinessManager = new ClM_ProgramRegistration();
                // Only the first registration returned by the load is used.
                var vrlLicense = vrlBusinessManager
                    .ProgramRegistrationLoad(vrpProgramId)
                    .FirstOrDefault();

                if (vrlLicense == null)
                    return new Cl_LicenseInfo { ErrorCode = E_LicenseError.NoLicenseFile };

                string vrlDecryptedLicense = DecryptLicense(vrlLicense.License);

                return ValidateSelectedLicenseAndLog(vrlDecryptedLicense);
            }
            catch
            {
                return new Cl_LicenseInfo { ErrorCode = E_LicenseError.EmptyOrNotValid };
            }
        }

        /// <summary>
        /// Stores the license text of a validated result as a new program registration. Loading the
        /// previous registration, creating the new one and committing it share one
        /// TransactionScope: if any step throws, Complete is skipped and disposing the scope rolls
        /// back the enlisted work. Exceptions are not caught here.
        /// </summary>
        public void SaveProgramRegistrationAndLicense(Cl_LicenseInfo vrpLicenseInfo)
        {
            Cl_ProgramRegistration vrlProgramRegistration = new Cl_ProgramRegistration();
            ClM_ProgramRegistration vrlBusinessManager = new ClM_ProgramRegistration();

            using (TransactionScope vrlTransaction = new TransactionScope())
            {
                // The previous registration is found by the program id of the license currently
                // held by the shared context, and it is passed to VerifyProgramAndCommitToDatabase
                // together with the new one.
                var vrlLastRegistration = vrlBusinessManager
                    .ProgramRegistrationLoad(vrcCommon.CurrentLicense.ProgramId)
                    .FirstOrDefault();

                // Encrypts with the same Cl_DataEncryption class that DecryptLicense uses, so
                // GetSavedLicenseInfo can read the text back.
                var vrlNewRegistration = vrlProgramRegistration.Create(vrcCommon, EncryptLicense(vrpLicenseInfo.License));
                vrlProgramRegistration.VerifyProgramAndCommitToDatabase(vrlBusinessManager, vrlLastRegistration, vrlNewRegistration);

                vrlTransaction.Complete();
            }
        }

        /// <summary>
        /// A missing file, unreadable content or a decryption error all end as EmptyOrNotValid.
        /// </summary>
        public Cl_LicenseInfo GetFileLicenseInfo(string vrpFilePath)
        {
            try
            {
                string vrlEncryptedLicense = GetEncryptedLicense(vrpFilePath);
                string vrlDecryptedLicense = DecryptLicense(vrlEncryptedLicense);
                return ValidateSelectedLicenseAndLog(vrlDecryptedLicense);
            }
            catch
            {
                return new Cl_LicenseInfo { ErrorCode = E_LicenseError.EmptyOrNotValid };
            }
        }

        #region PRIVATE METHODS

        private string DecryptLicense(string vrpEncryptedLicense)
        {
            return Cl_DataEncryption.DecryptText(vrpEncryptedLicense);
        }

        private string EncryptLicense(string vrpDecryptedLicense)
        {
            return Cl_DataEncryption.EncryptText(vrpDecryptedLicense);
        }

        /// <summary>
        /// Reads the whole file as Windows-1250 text. FileMode.Open throws when the file does not
        /// exist, and the caller turns that into an error code.
        /// </summary>
        private string GetEncryptedLicense(string vrlFilePath)
        {
            using (FileStream vrlFileStream = File.Open(vrlFilePath, FileMode.Open, FileAccess.Read))
            {
                using (StreamReader vrlStreamReader = new StreamReader(vrlFileStream, Encoding.GetEncoding(1250)))
                {
                    return vrlStreamReader.ReadToEnd();
                }
            }
        }

        private int ReadProgramIdFromConfigurationFile()
        {
            return vrcConfigSupervisor.LoadConfig().ProgramId;
        }

        /// <summary>
        /// Creates a manager for the given system on each call and queries the shared
        /// Cl_Connection.Connection, which must already be open for the scalar query to run.
        /// </summary>
        private string GetVatNumber(E_SystemType vrpSystemType)
        {
            Cl_VatNumberManager vrlManager = new Cl_VatNumberManager(vrpSystemType);
            return vrlManager.GetVatNumber(Cl_Connection.Connection);
        } 

        #endregion
    }

    /// <summary>
    /// Result of one validation. ErrorCode starts as NoErrors and the other properties are filled
    /// line by line, so fields for lines after a returning check keep their defaults.
    /// </summary>
    public class Cl_LicenseInfo
    {
        public Cl_LicenseInfo()
        {
            ErrorCode = E_LicenseError.NoErrors;
        }

        public bool Demo { get; set; }
        public string LicenseName { get; set; }
        public string VatNumber { get; set; }
        public string CompanyName { get; set; }
        public int NumberOfLicenses { get; set; }
        public string Privliges { get; set; }
        public string Version { get; set; }
        public E_LicenseError ErrorCode { get; set; }
        public E_SystemType SystemType { get; set; }
        public string License { get; set; }
    }
}
