namespace elmeTia.Utilities.Configuration
{
    /// <summary>
    /// The program's configuration as far as the licence check reads it.
    /// </summary>
    public class ClE_ProgramConfig
    {
        public int ProgramId { get; set; }
    }

    /// <summary>
    /// Loads the program's configuration; the program that runs the licence check hands it in.
    /// </summary>
    public interface I_ConfigSupervisor
    {
        ClE_ProgramConfig LoadConfig();
    }
}
