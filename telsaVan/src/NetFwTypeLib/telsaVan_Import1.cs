namespace NetFwTypeLib {
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Security.Authentication;
    using System.Xml.Schema;
    using System;
    using System.Collections;
    
    
    /// <summary>
    /// An embedded interop type (TypeIdentifier). Its GUID has to match the firewall type library,
    /// or the cast from the COM object fails.
    /// </summary>
    [ComImport()]
    [Guid("F7898AF5-CAC4-4632-A2EC-DA06E5111AF2")]
    [TypeIdentifier()]
    [CompilerGenerated()]
    public interface INetFwMgr {
        
        /// <summary>
        /// This is the entry point to the chain LocalPolicy, then CurrentProfile, then
        /// GloballyOpenPorts, which is used to open ports.
        /// </summary>
        [DispId(1)]
        INetFwPolicy LocalPolicy {
            // Returned as an interface pointer, so each access gives a fresh RCW over the same
            // policy object.
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispId(1)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }
    
    /// <summary>
    /// One globally opened port. Fill in Name, Port and Protocol before passing it to
    /// INetFwOpenPorts.Add.
    /// </summary>
    [ComImport()]
    [Guid("E0483BA0-47FF-4D9C-A6D6-7741D0B195F7")]
    [TypeIdentifier()]
    [CompilerGenerated()]
    public interface INetFwOpenPort {
        
        /// <summary>
        /// The name shown for the rule in the firewall UI.
        /// </summary>
        [DispId(1)]
        string Name {
            // A getter implemented by the runtime, sharing dispatch id 1 with the setter.
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispId(1)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            // The rule name is passed in as a BSTR.
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispId(1)]
            [param: MarshalAs(UnmanagedType.BStr)]
            [param: In()]
            set;
        }
        
        void _VtblGap1_2();
        
        /// <summary>
        /// Use TCP (6) or UDP (17). ANY (256) is not a real IP protocol number.
        /// </summary>
        [DispId(3)]
        NET_FW_IP_PROTOCOL_ Protocol {
            // Returns the enum value as an int-sized value.
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispId(3)]
            get;
            // Must match the protocol given to Remove, or the port is not found.
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispId(3)]
            [param: In()]
            set;
        }
        
        /// <summary>
        /// The port number as an int. Valid ports run from 1 to 65535.
        /// </summary>
        [DispId(4)]
        int Port {
            // The getter for dispatch id 4.
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispId(4)]
            get;
            // Together with Protocol, this forms the key the collection uses for Remove.
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispId(4)]
            [param: In()]
            set;
        }
        
        /// <summary>
        /// The scope of the port rule. ALL (0) lets in traffic from any device.
        /// </summary>
        [DispId(5)]
        NET_FW_SCOPE_ Scope {
            // The getter for dispatch id 5.
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispId(5)]
            get;
            // Setting CUSTOM (2) is only meaningful together with a list of addresses, which this
            // interface does not declare.
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispId(5)]
            [param: In()]
            set;
        }
        
        void _VtblGap2_2();
        
        /// <summary>
        /// The rule is added in this state, so set it to true for the port to be opened.
        /// </summary>
        [DispId(7)]
        bool Enabled {
            // Marshalled as a COM VARIANT_BOOL.
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispId(7)]
            get;
            // The setter for dispatch id 7.
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispId(7)]
            [param: In()]
            set;
        }
    }
    
    /// <summary>
    /// The profile's collection of globally opened ports. It can be enumerated through the
    /// DISPID_NEWENUM member below.
    /// </summary>
    [ComImport()]
    [Guid("C0E9D7FA-E07E-430A-B19A-090CE82D92E2")]
    [TypeIdentifier()]
    [CompilerGenerated()]
    public interface INetFwOpenPorts : IEnumerable {
        
        void _VtblGap1_1();
        
        /// <summary>
        ///  Creates an opened port and will add any optional port object that is passed in
        ///   to this instance of the collection.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(2)]
        void Add([In()] [MarshalAs(UnmanagedType.Interface)] NetFwTypeLib.INetFwOpenPort Port);
        
        /// <summary>
        ///  Removes the opened port with the given number and protocol from the collection.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(3)]
        void Remove([In()] int portNumber, [In()] NET_FW_IP_PROTOCOL_ ipProtocol);
        
        void _VtblGap2_1();
        
        /// <summary>
        /// Dispatch id -4 is DISPID_NEWENUM. The custom marshaler wraps IEnumVARIANT so that
        /// foreach works.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshal" +
            "er, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f" +
            "11d50a3a")]
        new IEnumerator GetEnumerator();
    }
    
    /// <summary>
    /// The firewall policy object. Only CurrentProfile is declared.
    /// </summary>
    [ComImport()]
    [Guid("D46D2478-9AC9-4008-9DC7-5563CE5536CC")]
    [TypeIdentifier()]
    [CompilerGenerated()]
    public interface INetFwPolicy {
        
        /// <summary>
        /// The profile that is active at the time of the call.
        /// </summary>
        [DispId(1)]
        INetFwProfile CurrentProfile {
            // Returned as an interface pointer.
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispId(1)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }
    
    /// <summary>
    /// Only GloballyOpenPorts is declared. A port added here applies to this profile.
    /// </summary>
    [ComImport()]
    [Guid("174A0DDA-E9F9-449D-993B-21AB667CA456")]
    [TypeIdentifier()]
    [CompilerGenerated()]
    public interface INetFwProfile {
        
        void _VtblGap1_11();
        
        /// <summary>
        ///  Gets a collection of ports that are globally opened in the firewall.
        /// </summary>
        [DispId(8)]
        INetFwOpenPorts GloballyOpenPorts {
            // Returned as an interface pointer to the collection.
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispId(8)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }
    
    /// <summary>
    ///  represents the protocols to enable through the firewall.
    /// </summary>
    [TypeIdentifier("58fbcf7c-e7a9-467c-80b3-fc65e8fcca08", "NetFwTypeLib.NET_FW_IP_PROTOCOL_")]
    [CompilerGenerated()]
    public enum NET_FW_IP_PROTOCOL_ {
        
        /// <summary>
        ///  Transmission Control Protocol
        /// </summary>
        NET_FW_IP_PROTOCOL_TCP = 6,
        
        /// <summary>
        ///  User Datagram Protocol
        /// </summary>
        NET_FW_IP_PROTOCOL_UDP = 17,
        
        /// <summary>
        ///  Any ip protocol
        /// </summary>
        NET_FW_IP_PROTOCOL_ANY = 256,
    }
    
    /// <summary>
    ///  represents the scope to enable through the firewall.
    /// </summary>
    [TypeIdentifier("58fbcf7c-e7a9-467c-80b3-fc65e8fcca08", "NetFwTypeLib.NET_FW_SCOPE_")]
    [CompilerGenerated()]
    public enum NET_FW_SCOPE_ {
        
        /// <summary>
        ///  Allow access from all devices.
        /// </summary>
        NET_FW_SCOPE_ALL = 0,
        
        /// <summary>
        ///  Allow access only from devices on the local subnet.
        /// </summary>
        NET_FW_SCOPE_LOCAL_SUBNET = 1,
        
        /// <summary>
        ///  Allow access only from the specified list of devices.
        /// </summary>
        NET_FW_SCOPE_CUSTOM = 2,
        
        /// <summary>
        ///  Upper bound of the enumeration.
        /// </summary>
        NET_FW_SCOPE_MAX = 3,
    }
}
