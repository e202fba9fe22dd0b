/*
 * Declares COM interfaces by GUID so managed code can call an external COM library through
 * runtime-callable wrappers. Each member's DispId and marshalling attributes fix how it is called
 * and how BSTR, VARIANT and interface values convert. Aplikacja exposes Baza,
 * InwentaryzacjaManager.Dodaj returns an IWcDokument, and DanePodmiotu gives a licence count plus
 * indexed LicInfo entries.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace ADODB
{
   /// <summary>
   /// This is a declaration of a COM interface, matched by GUID. The GUID and DispIds must stay
   /// exactly as they are for calls to bind.
   /// </summary>
   [ComImport, Guid("00000500-0000-0010-8000-00AA006D2EA4"), DefaultMember("Description")]
   public interface Error
   {
      /// <summary>
      /// The runtime reads a method named in the _VtblGapN_M pattern as M reserved vtable slots
      /// that are never called, so Description binds at the slot after them; deleting it shifts the
      /// getter onto the wrong native function.
      /// </summary>
      void _VtblGap1_2();

      [DispId(0)]
      string Description
      {
         [MethodImpl(MethodImplOptions.InternalCall), DispId(0)]
         [return: MarshalAs(UnmanagedType.BStr)]
         get;
      }
   }
}
namespace InsERT
{
   [ComImport, Guid("0A5AAC69-C5F3-412C-A924-FAC9F4F3923E"), DefaultMember("Identyfikator")]
   public interface IWcDokument : _Obiekt
   {
      [DispId(0)]
      object Identyfikator
      {
         [MethodImpl(MethodImplOptions.InternalCall), DispId(0)]
         [return: MarshalAs(UnmanagedType.Struct)]
         get;
      }
   }
   [ComImport, Guid("F86219C4-E1C0-47A7-BC55-3C0D03761F3D"), DefaultMember("Baza")]
   public interface Aplikacja : _GTA
   {
      [DispId(0)]
      Baza Baza
      {
         [MethodImpl(MethodImplOptions.InternalCall), DispId(0)]
         [return: MarshalAs(UnmanagedType.Interface)]
         get;
      }
   }
   [ComImport, Guid("9707325D-4FAE-4EF2-8C94-B37628E38695")]
   public interface InwentaryzacjaManager : _GTA
   {
      /// <summary>
      /// vData is marshalled as a VARIANT, so any boxed value or null crosses as its VARIANT form,
      /// and the returned interface pointer is wrapped as IWcDokument.
      /// </summary>
      [MethodImpl(MethodImplOptions.InternalCall), DispId(110)]
      [return: MarshalAs(UnmanagedType.Interface)]
      IWcDokument Dodaj([In, MarshalAs(UnmanagedType.Struct)] object vData);
   }
   [ComImport, Guid("A724C9CA-6F33-4B6A-87F6-70CE22573079")]
   public interface LicInfo
   {
      [DispId(1)]
      string Produkt
      {
         [MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
         [return: MarshalAs(UnmanagedType.BStr)]
         get;
      }
   }
   [ComImport, Guid("BA01B97F-46CE-4927-B5C9-7F27D698132E")]
   public interface DanePodmiotu : _Obiekt
   {
      [DispId(0)]
      object Identyfikator
      {
         [MethodImpl(MethodImplOptions.InternalCall), DispId(0)]
         [return: MarshalAs(UnmanagedType.Struct)]
         get;
      }
      [DispId(1)]
      int LiczbaLicencji
      {
         [MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
         get;
      }
      /// <summary>
      /// Exposes the DispId 2 parameterized property as a C# indexer named Licencje, so obj[i]
      /// calls the getter with i as lVal and wraps the returned interface as LicInfo.
      /// </summary>
      [IndexerName("Licencje")]
      [DispId(2)]
      LicInfo this[[In] int lVal]
      {
         [MethodImpl(MethodImplOptions.InternalCall), DispId(2)]
         [return: MarshalAs(UnmanagedType.Interface)]
         get;
      }
   }
   [ComImport, DefaultMember("Identyfikator"), Guid("B87D03F2-9801-483C-AF9E-B00C2532226E")]
   public partial interface SuDokument : _Obiekt
   {
      [DispId(0)]
      object Identyfikator
      {
         [MethodImpl(MethodImplOptions.InternalCall), DispId(0)]
         [return: MarshalAs(UnmanagedType.Struct)]
         get;
      }
   }
   /// <summary>
   /// The explicit values are what crosses as an integer when this enum is marshalled, so the
   /// members must not be renumbered.
   /// </summary>
   public enum AutentykacjaEnum
   {
      gtaAutentykacjaMieszana = 0,
      gtaAutentykacjaWindows = 1
   }
}
