/*
 * An ArgumentException with a fixed message, thrown by RestoreState when the object has no saved
 * snapshot.
 */
using System;

namespace elmeTia.Utilities.EntityStateManager.Utilities
{
    public class Cl_ItemStateNotSavedException : ArgumentException
    {
        public Cl_ItemStateNotSavedException() : base("Stan obiektu nie został zapisany")
        {
        }
    }
}
