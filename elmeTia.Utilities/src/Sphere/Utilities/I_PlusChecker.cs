namespace elmeTia.Utilities.Sphere.Utilities
{
    /// <summary>
    /// Tells which paid add-ons ("plus" modules) the ERP's licence holds.
    /// </summary>
    public interface I_PlusChecker
    {
        bool HasBluePlus();

        bool HasGreenPlus();

        bool HasRedPlus();
    }

    /// <summary>
    /// GT.Uruchom's first argument: how Subiekt is started.
    /// </summary>
    public enum E_SubiektMode
    {
        SbkOpertorSesja
    }

    /// <summary>
    /// GT.Uruchom's second argument: the Subiekt window.
    /// </summary>
    public enum E_SubiektStart
    {
        SbkGUI
    }
}
