namespace elmeTia.Utilities.ProgramRegistration.Entity
{
    /// <summary>
    /// One history row as returned by sp_pre_HistoryLoad. It has no scripts version, so history
    /// keeps everything but that field.
    /// </summary>
    public class ClE_ProgramRegistrationHistory
    {
        /// <summary>
        /// Id rekordu w bazie danych: tb_pre_ProgramRegistration.
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// Id rekordu z B.D.
        /// </summary>
        public int ProgramRegistrationId { get; set; }
        /// <summary>
        /// Id programu do wykorzystania w klasie ClE_ProgramProperties.
        /// </summary>
        public int ProgramId { get; set; }
        /// <summary>
        /// Wersja frameworku.
        /// </summary>
        public string ApplicationFrameVersion { get; set; }
        /// <summary>
        /// Nazwa programu.
        /// </summary>
        public string ProgramName { get; set; }
        /// <summary>
        /// Wersja programu.
        /// </summary>
        public string ProgramVersion { get; set; }
        /// <summary>
        /// Licencja.
        /// </summary>
        public string License { get; set; }
    }
}
