/*
 * Declares a COM interface holding six string settings and one enum setting, plus Uruchom, which
 * returns an Aplikacja interface pointer. Strings travel as BSTRs in both directions, and the enum
 * crosses as its underlying int.
 */
namespace InsERT
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;
    
    [ComImport, Guid("A60CB276-B0FB-498E-8885-33B01B4525E9")]
    public interface _GT
    {
        [DispId(4)]
        string Serwer { [MethodImpl(MethodImplOptions.InternalCall), DispId(4)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(4)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        [DispId(5)]
        string Baza { [MethodImpl(MethodImplOptions.InternalCall), DispId(5)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(5)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        [DispId(6)]
        string Uzytkownik { [MethodImpl(MethodImplOptions.InternalCall), DispId(6)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(6)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        [DispId(7)]
        string UzytkownikHaslo { [MethodImpl(MethodImplOptions.InternalCall), DispId(7)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(7)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        [DispId(8)]
        string Operator { [MethodImpl(MethodImplOptions.InternalCall), DispId(8)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(8)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        [DispId(9)]
        string OperatorHaslo { [MethodImpl(MethodImplOptions.InternalCall), DispId(9)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(9)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        /// <summary>
        /// Typed as AutentykacjaEnum, but the marshaller does not check the value, so an arbitrary
        /// int cast to the enum is passed to the COM side unchanged.
        /// </summary>
        [DispId(11)]
        AutentykacjaEnum Autentykacja { [MethodImpl(MethodImplOptions.InternalCall), DispId(11)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(11)] [param: In] set; }
        /// <summary>
        /// TypDopasowania and TypUruchomienia default to 0, and C# compiles these defaults into
        /// each call site, so Uruchom() sends 0, 0. Changing the defaults here affects callers only
        /// after they are recompiled.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(12)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Aplikacja Uruchom([In] int TypDopasowania = 0, [In] int TypUruchomienia = 0);
    }
}
