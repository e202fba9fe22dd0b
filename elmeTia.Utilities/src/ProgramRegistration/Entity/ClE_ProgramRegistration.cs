using System;

namespace elmeTia.Utilities.ProgramRegistration.Entity
{
    /// <summary>
    /// Registration row mapped to tb_pre_ProgramRegistration; equality compares the registration
    /// settings but not Id, so a reloaded row with a new Id still equals one with the same
    /// settings.
    /// </summary>
    public class ClE_ProgramRegistration: IEquatable<ClE_ProgramRegistration>
    {

        public Int32 Id { get; set; }
        /// <summary>
        /// Id programu do wykorzystania w klasie ClE_ProgramProperties.
        /// </summary>
        public Int32 ProgramId { get; set; }
        /// <summary>
        /// Wersja frameworku.
        /// </summary>
        public String ApplicationFrameVersion { get; set; }
        /// <summary>
        /// Nazwa programu.
        /// </summary>
        public String ProgramName { get; set; }
        /// <summary>
        /// Wersja programu.
        /// </summary>
        public String ProgramVersion { get; set; }
        /// <summary>
        /// Wersja skryptów.
        /// </summary>
        public String ProgramScriptsVersion { get; set; }
        /// <summary>
        /// Licencja.
        /// </summary>
        public String License { get; set; }

        #region Equality.

        /// <summary>
        /// Sprawdza, czy dany obiekt ClE_ProgramRegistration jest taki sam, jak obiekt wskazany jako parametr wejściowy. Obiekty uznaje się za takie same, jeżeli są takiego samego typu, mają takie same ustawienia rejestracji.
        /// </summary>
        /// <param name="vrpProgramRegistration">Obiekt którego należy sprawdzić czy jest taki sam jak obiekt, na którym wywołuje się tą metodę.</param>
        /// <returns>
        /// True, jeżeli obiekty są takie same. False, jeżeli obiekty nie są takie same.
        /// </returns>
        public Boolean Equals(ClE_ProgramRegistration vrpProgramRegistration)
        {
            // The string fields use instance Equals, so a null ProgramName, ProgramVersion,
            // ApplicationFrameVersion or License on this object throws; ProgramScriptsVersion uses
            // == and accepts null on either side. A null argument also throws. GetHashCode is not
            // overridden here, so hashed collections do not use this equality.
            return this.ProgramId.Equals(vrpProgramRegistration.ProgramId) && 
                this.ProgramName.Equals(vrpProgramRegistration.ProgramName) &&
                this.ProgramVersion.Equals(vrpProgramRegistration.ProgramVersion) &&
                this.ApplicationFrameVersion.Equals(vrpProgramRegistration.ApplicationFrameVersion) &&
                this.License.Equals(vrpProgramRegistration.License) &&
                this.ProgramScriptsVersion == vrpProgramRegistration.ProgramScriptsVersion;
        }

        #endregion
    }
}
