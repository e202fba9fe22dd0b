/*
 * Declares COM interfaces the program calls into: _GT holds the server, database, database and
 * application credentials and authentication mode, which are set before Uruchom starts the
 * application and returns an Aplikacja object, and _Obiekt gives read access to an object's
 * identifier. No member has a managed body; the runtime routes every call to the COM object behind
 * the interface. The Guid, the DispId values and the order of members must therefore match the COM
 * type library.
 */
namespace InsERT {
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Security.Authentication;
    using System.Xml.Schema;
    using System.Reflection;
    using System;
    
    /// <summary>
    /// Contains informations about application.
    /// </summary>
    [ComImport()]
    [Guid("A60CB276-B0FB-498E-8885-33B01B4525E9")]
    [TypeIdentifier()]
    [CompilerGenerated()]
    public interface _GT {
        
        /// <summary>
        /// The address/name of the server where the SQL database is installed.
        /// </summary>
        [DispId(4)]
        string Serwer {
            // Getter and setter carry the same DispId because COM treats them as the get and put
            // halves of one property; the value comes back as a BSTR converted to a managed
            // string.
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispId(4)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            // The new value is marshalled in only, as a BSTR, and nothing is copied back to the
            // caller.
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispId(4)]
            [param: MarshalAs(UnmanagedType.BStr)]
            [param: In()]
            set;
        }
        
        /// <summary>
        /// The name of the company database.
        /// </summary>
        [DispId(5)]
        string Baza {
            // Same property pattern as Serwer but under DispId 5; a different id would reach a
            // different property on the COM side.
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispId(5)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispId(5)]
            [param: MarshalAs(UnmanagedType.BStr)]
            [param: In()]
            set;
        }
        
        /// <summary>
        /// Database login.
        /// </summary>
        [DispId(6)]
        string Uzytkownik {
            // Each accessor takes its own interface slot in declaration order, so inserting a
            // member above here would shift every later slot.
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispId(6)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispId(6)]
            [param: MarshalAs(UnmanagedType.BStr)]
            [param: In()]
            set;
        }
        
        /// <summary>
        /// Database password.
        /// </summary>
        [DispId(7)]
        string UzytkownikHaslo {
            // The interface holds no state of its own, so reading this returns whatever the COM
            // object currently stores.
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispId(7)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispId(7)]
            [param: MarshalAs(UnmanagedType.BStr)]
            [param: In()]
            set;
        }
        
        /// <summary>
        /// Application login.
        /// </summary>
        [DispId(8)]
        string Operator {
            // Application login, kept apart from the database login under DispId 6; the two are
            // set independently on the same object.
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispId(8)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispId(8)]
            [param: MarshalAs(UnmanagedType.BStr)]
            [param: In()]
            set;
        }
        
        /// <summary>
        /// Application password.
        /// </summary>
        [DispId(9)]
        string OperatorHaslo {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispId(9)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispId(9)]
            [param: MarshalAs(UnmanagedType.BStr)]
            [param: In()]
            set;
        }
        
        /// <summary>
        /// Database authentication mechanism.
        /// </summary>
        [DispId(11)]
        AutentykacjaEnum Autentykacja {
            // The enum has no MarshalAs, so it crosses the COM boundary as its underlying integer
            // value.
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispId(11)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispId(11)]
            [param: In()]
            set;
        }
        
        /// <summary>
        /// Executes the application.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(12)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Aplikacja Uruchom([In()] int TypDopasowania = 0, [In()] int TypUruchomienia = 0);
    }

    /// <summary>
    /// General class for objects in the base model
    /// </summary>
    [ComImport()]
    [Guid("BA076A35-78AF-4343-8511-14AEEAB126F9")]
    [TypeIdentifier()]
    [CompilerGenerated()]
    [DefaultMember("Identyfikator")]
    public interface _Obiekt : InsERT._GTA {
        
        /// <summary>
        /// Object id.
        /// </summary>
        [DispId(0)]
        object Identyfikator {
            // The identifier is returned as a COM VARIANT, so its runtime type depends on what the
            // object stores. DispId 0 together with DefaultMember makes it the default property,
            // and with no setter it is read-only.
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.Struct)]
            get;
        }
    }
}
