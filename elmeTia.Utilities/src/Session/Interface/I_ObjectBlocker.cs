using System;

namespace elmeTia.Utilities.Session.Interface
{
    /// <summary>
    /// Blocks objects for the current session so other users cannot edit them at the same time.
    /// </summary>
    public interface I_ObjectBlocker
    {
        void BlockObject(Int32 vrpObjectId, Int32 vrpObjectType);
        void UnblockObject(Int32 vrpObjectId, Int32 vrpObjectType);
        Boolean IsObjectBlocked(Int32 vrpObjectId, Int32 vrpObjectType);
    }
}
