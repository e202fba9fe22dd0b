using elmeTia.Utilities.Utilities;

namespace elmeTia.Utilities
{
    /// <summary>
    /// What the library needs to know of the running program: its name, version and licence.
    /// </summary>
    public interface I_Common
    {
        string ProgramName { get; }

        string ProgramVersion { get; }

        I_LicenseDetails CurrentLicense { get; }

        void SetLicense(I_LicenseDetails vrpLicense);
    }

    /// <summary>
    /// Base of a program's common object; the program names itself and its version.
    /// </summary>
    public abstract class Cl_CommonBase : I_Common
    {
        public abstract string ProgramName { get; }

        public abstract string ProgramVersion { get; }

        public I_LicenseDetails CurrentLicense { get; private set; }

        public void SetLicense(I_LicenseDetails vrpLicense)
        {
            CurrentLicense = vrpLicense;
        }
    }
}
