/*
 * Describes to the runtime a COM-imported interface with eleven properties. Calls are forwarded to
 * the COM object by DispId and no managed body exists, which is why every accessor carries
 * MethodImplOptions.InternalCall. Each value crosses the boundary as a VARIANT
 * (UnmanagedType.Struct), so getters return object or dynamic and setters accept whatever the COM
 * side can convert. TowarId and TowarRodzaj are read-only; the other nine can also be set.
 */
namespace InsERT
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;
    
    /// <summary>
    /// COM interop type: the GUID and every DispId must stay exactly as the COM library defines
    /// them or late-bound calls reach the wrong member.
    /// </summary>
    [ComImport, Guid("330C70E2-411B-4D35-81C6-EBCA9BB49A03")]
    public interface SuPozycja : _GTA
    {
        /// <summary>
        /// Declared dynamic, so member access or arithmetic on the returned value is bound at run
        /// time, and a wrong assumption about its type fails only then, not at compile time.
        /// </summary>
        [DispId(0x66)]
        dynamic TowarId { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x66)] [return: MarshalAs(UnmanagedType.Struct)] get; }
        [DispId(0x67)]
        object TowarRodzaj { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x67)] [return: MarshalAs(UnmanagedType.Struct)] get; }
        /// <summary>
        /// 110 is written in decimal but equals 0x6E, so it belongs to the same numbering as 0x67
        /// above and 0x6F below.
        /// </summary>
        [DispId(110)]
        object IloscJm { [MethodImpl(MethodImplOptions.InternalCall), DispId(110)] [return: MarshalAs(UnmanagedType.Struct)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(110)] [param: In, MarshalAs(UnmanagedType.Struct)] set; }
        [DispId(0x6f)]
        object Jm { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x6f)] [return: MarshalAs(UnmanagedType.Struct)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x6f)] [param: In, MarshalAs(UnmanagedType.Struct)] set; }
        /// <summary>
        /// An assigned value is boxed into a VARIANT, so a C# double, for example, goes over as
        /// VT_R8.
        /// </summary>
        [DispId(0x71)]
        object CenaNettoPrzedRabatem { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x71)] [return: MarshalAs(UnmanagedType.Struct)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x71)] [param: In, MarshalAs(UnmanagedType.Struct)] set; }
        [DispId(0x72)]
        object CenaBruttoPrzedRabatem { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x72)] [return: MarshalAs(UnmanagedType.Struct)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x72)] [param: In, MarshalAs(UnmanagedType.Struct)] set; }
        /// <summary>
        /// The getter and setter share DispId 0x73; COM tells them apart as property-get versus
        /// property-put, so one id serves both directions.
        /// </summary>
        [DispId(0x73)]
        dynamic RabatProcent { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x73)] [return: MarshalAs(UnmanagedType.Struct)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x73)] [param: In, MarshalAs(UnmanagedType.Struct)] set; }
        [DispId(0x75)]
        object VatId { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x75)] [return: MarshalAs(UnmanagedType.Struct)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x75)] [param: In, MarshalAs(UnmanagedType.Struct)] set; }
        [DispId(0x76)]
        dynamic CenaNettoPoRabacie { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x76)] [return: MarshalAs(UnmanagedType.Struct)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x76)] [param: In, MarshalAs(UnmanagedType.Struct)] set; }
        [DispId(0x77)]
        dynamic CenaBruttoPoRabacie { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x77)] [return: MarshalAs(UnmanagedType.Struct)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x77)] [param: In, MarshalAs(UnmanagedType.Struct)] set; }
        [DispId(0x7e)]
        object Opis { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x7e)] [return: MarshalAs(UnmanagedType.Struct)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x7e)] [param: In, MarshalAs(UnmanagedType.Struct)] set; }
        [DispId(0x85)]
        object UslJednNazwa { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x85)] [return: MarshalAs(UnmanagedType.Struct)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x85)] [param: In, MarshalAs(UnmanagedType.Struct)] set; }
    }
}
