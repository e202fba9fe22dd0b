using System;

namespace elmeTia.Utilities.Session.Interface
{
    /// <summary>
    /// A user's session in a program; objects are blocked through it.
    /// </summary>
    public interface I_Session : IDisposable
    {
        void StartSession();
        Boolean IsSessionStarted { get; }
        I_ObjectBlocker ObjectBlocker { get; }
    }
}
