/*
 * Declares a COM collection interface with a default Element indexer, an int count Liczba, and
 * three methods, Dodaj, Wczytaj and DodajUslugeJednorazowa, each returning an IDispatch pointer
 * typed dynamic.
 */
namespace InsERT
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;
    
    [Guid("011AE43E-3AE7-4141-8FC9-E514AB51CDB2"), ComImport]
    public interface SuPozycje : _Kolekcja
    {
        /// <summary>
        /// DispId 0 makes this the COM default member, and IndexerName sets "Element" as the name
        /// that non-C# callers see instead of Item.
        /// </summary>
        [IndexerName("Element"), DispId(0)]
        object this[[In] int idx] { [MethodImpl(MethodImplOptions.InternalCall), DispId(0)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }
        [DispId(61439)]
        int Liczba { [MethodImpl(MethodImplOptions.InternalCall), DispId(61439)] get; }
        [DispId(61438), MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        dynamic Dodaj([Optional, MarshalAs(UnmanagedType.Struct), In] object Val);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(61437)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        dynamic Wczytaj([In, MarshalAs(UnmanagedType.Struct)] object Id);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0xa5)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        dynamic DodajUslugeJednorazowa();
    }
}
