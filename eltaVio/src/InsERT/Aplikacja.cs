/*
 * Declares a COM interop interface that extends _GTA with one read-only Baza property. Baza has
 * dispatch id 0 and is the default member, so a late-bound call without a member name resolves to
 * it. Its getter runs through COM and has no managed body.
 */
namespace InsERT
{
    using System.Runtime.InteropServices;

    [System.Runtime.InteropServices.TypeIdentifier()]
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.Guid("F86219C4-E1C0-47A7-BC55-3C0D03761F3D")]
    [System.Reflection.DefaultMember("Baza")]
    public interface Aplikacja : InsERT._GTA
    {
        
        [System.Runtime.InteropServices.DispId(0)]
        InsERT.Baza Baza { [System.Runtime.InteropServices.DispId(0)] [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)] get; }
    }
}
