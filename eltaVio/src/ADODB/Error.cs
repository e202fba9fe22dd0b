/*
 * Declares a COM interop view of an ADODB error object that exposes only its Description text.
 * Description is the default member and dispatch id 0, so late-bound access without a member name
 * reads it.
 */
namespace ADODB
{
    [System.Runtime.InteropServices.TypeIdentifier()]
    [System.Runtime.InteropServices.ComImport()]
    [System.Reflection.DefaultMember("Description")]
    [System.Runtime.InteropServices.Guid("00000500-0000-0010-8000-00AA006D2EA4")]
    public interface Error
    {
        
        /// <summary>
        /// Fills the two vtable slots that come before Description, so the getter calls the correct
        /// COM slot. Removing this shifts every later slot.
        /// </summary>
        void _VtblGap1_2();
        
        [System.Runtime.InteropServices.DispId(0)]
        string Description { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)] [System.Runtime.InteropServices.DispId(0)] [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] get; }

    }
}
