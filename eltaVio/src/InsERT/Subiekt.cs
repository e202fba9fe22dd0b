/*
 * Declares a COM interface that extends Aplikacja, so a caller holding an Aplikacja, such as the
 * one _GT.Uruchom returns, can cast it to this type. The cast queries the COM object for the GUID
 * below and throws InvalidCastException if the object lacks it.
 */
namespace InsERT
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;
    
    [Guid("1AC1D192-883C-4B55-9EF3-19DE0DE3FC68"), ComImport, DefaultMember("Baza")]
    public partial interface Subiekt : Aplikacja
    {
        /// <summary>
        /// DispId 0 and DefaultMember("Baza") agree, so late-bound callers that use the object's
        /// default value reach this property.
        /// </summary>
        [DispId(0)]
        Baza Baza { [MethodImpl(MethodImplOptions.InternalCall), DispId(0)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        [MethodImpl(MethodImplOptions.InternalCall), DispId(7)]
        bool Zakoncz();
        [DispId(15)]
        dynamic MagazynId { [MethodImpl(MethodImplOptions.InternalCall), DispId(15)] [return: MarshalAs(UnmanagedType.Struct)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(15)] [param: In, MarshalAs(UnmanagedType.Struct)] set; }
        [DispId(0x16)]
        FinManager FinManager { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x16)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        [DispId(0x17)]
        SuDokumentyManager SuDokumentyManager { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x17)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }
}
