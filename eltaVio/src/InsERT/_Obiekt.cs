/*
 * Declares a COM interface extending _GTA with one read-only VARIANT property, Identyfikator, made
 * the default member by both DefaultMember and DispId 0.
 */
namespace InsERT
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;
    
    [DefaultMember("Identyfikator"), Guid("BA076A35-78AF-4343-8511-14AEEAB126F9"), ComImport]
    public interface _Obiekt : _GTA
    {
        [DispId(0)]
        object Identyfikator { [MethodImpl(MethodImplOptions.InternalCall), DispId(0)] [return: MarshalAs(UnmanagedType.Struct)] get; }
    }
}
