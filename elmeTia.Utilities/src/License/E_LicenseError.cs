/*
 * Thirteen licence check outcomes; NoErrors is 0, so a default-initialized value reads as no
 * error.
 */
namespace elmeTia.Utilities.License
{
    public enum E_LicenseError
    {
        NoErrors,
        NoLicenseFile,
        EmptyOrNotValid,
        WrongLicenseProgramName,
        WrongVatNumber,
        LicenseExpired,
        WrongLicenseExpireDate,
        WrongLicenseNumber,
        SameLicenseFile,
        CannotCheckVersion,
        WrongProgramVersion,
        LicenseSaveFailed,
        WrongSystem
    }
}
