/*
 * Declares COM interop types for the Windows certificate enrollment library: one interface for a
 * private key object and the enums that go with its properties and related calls. Each member of
 * the interface has no managed body, so every call goes through COM to the native object.
 * TypeIdentifier marks these as embedded local types, which the runtime matches to the library by
 * GUID and name rather than by assembly. A caller sets the key properties and then calls Create,
 * which builds the key from whatever values were set.
 */
namespace CERTENROLLLib
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    /// <summary>
    /// The runtime uses this GUID to match the interface to the native one, so the GUID must stay
    /// exactly as it is.
    /// </summary>
    [Guid("728AB30C-217D-11DA-B2A4-000E7BBB2B09")]
    [TypeIdentifier]
    [ComImport]
    public interface IX509PrivateKey
    {
        /// <summary>
        /// Builds the key from the properties set beforehand, so the provider, length, usage and
        /// similar values must be assigned before this call.
        /// </summary>
        [DispId(1610743809)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Create();
        /// <summary>
        /// Passed across COM as an interface pointer, so the getter and setter each carry an
        /// Interface marshalling attribute.
        /// </summary>
        [DispId(1610743822)]
        CCspInformations CspInformations
        {
            [DispId(1610743822)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
            [DispId(1610743822)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: MarshalAs(UnmanagedType.Interface)]
            [param: In]
            set;
        }
        /// <summary>
        /// Marshalled as a BSTR in both directions.
        /// </summary>
        [DispId(1610743826)]
        string ProviderName
        {
            [DispId(1610743826)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(1610743826)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: MarshalAs(UnmanagedType.BStr)]
            [param: In]
            set;
        }
        [DispId(1610743828)]
        X509ProviderType ProviderType
        {
            [DispId(1610743828)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [DispId(1610743828)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            set;
        }
        [DispId(1610743834)]
        X509KeySpec KeySpec
        {
            [DispId(1610743834)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [DispId(1610743834)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            set;
        }
        /// <summary>
        /// Key length in bits, read by Create when it generates the key.
        /// </summary>
        [DispId(1610743836)]
        int Length
        {
            [DispId(1610743836)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [DispId(1610743836)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            set;
        }
        [DispId(1610743838)]
        X509PrivateKeyExportFlags ExportPolicy
        {
            [DispId(1610743838)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [DispId(1610743838)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            set;
        }
        [DispId(1610743840)]
        X509PrivateKeyUsageFlags KeyUsage
        {
            [DispId(1610743840)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [DispId(1610743840)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            set;
        }
        /// <summary>
        /// True makes the key belong to the machine store instead of the current user's store.
        /// </summary>
        [DispId(1610743844)]
        bool MachineContext
        {
            [DispId(1610743844)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [DispId(1610743844)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            set;
        }
    }
    
    /// <summary>
    /// Bit flags that can be combined, each one relaxing one check; for example 2 | 4 = 6 allows
    /// both an untrusted certificate and an untrusted root, and 0 relaxes nothing.
    /// </summary>
    [TypeIdentifier("728ab348-217d-11da-b2a4-000e7bbb2b09", "CERTENROLLLib.InstallResponseRestrictionFlags")]
    public enum InstallResponseRestrictionFlags
    {
        
        AllowNone = 0,
        
        AllowNoOutstandingRequest = 1,
        
        AllowUntrustedCertificate = 2,
        
        AllowUntrustedRoot = 4,
    }
    
    /// <summary>
    /// Plain sequential values, not flags, so exactly one is chosen.
    /// </summary>
    [TypeIdentifier("728ab348-217d-11da-b2a4-000e7bbb2b09", "CERTENROLLLib.X509CertificateEnrollmentContext")]
    public enum X509CertificateEnrollmentContext
    {
        
        ContextNone = 0,
        
        ContextUser = 1,
        
        ContextMachine = 2,
        
        ContextAdministratorForceMachine = 3,
    }
    
    /// <summary>
    /// Says what the key is for: 1 is key exchange and 2 is signature.
    /// </summary>
    [TypeIdentifier("728ab348-217d-11da-b2a4-000e7bbb2b09", "CERTENROLLLib.X509KeySpec")]
    public enum X509KeySpec
    {
        
        XCN_AT_NONE = 0,
        
        XCN_AT_KEYEXCHANGE = 1,
        
        XCN_AT_SIGNATURE = 2,
    }
    
    [TypeIdentifier("728ab348-217d-11da-b2a4-000e7bbb2b09", "CERTENROLLLib.X500NameFlags")]
    public enum X500NameFlags
    {
        
        XCN_CERT_NAME_STR_NONE = 0,
        
        XCN_CERT_SIMPLE_NAME_STR = 1,
        
        XCN_CERT_OID_NAME_STR = 2,
        
        XCN_CERT_X500_NAME_STR = 3,
        
        XCN_CERT_XML_NAME_STR = 4,
        
        /// <summary>
        /// The high-bit values from here on are modifiers that are OR'd onto one of the base
        /// formats 1 to 4; for example 3 | 1073741824 selects X500 format with semicolon
        /// separators.
        /// </summary>
        XCN_CERT_NAME_STR_SEMICOLON_FLAG = 1073741824,
        
        XCN_CERT_NAME_STR_NO_PLUS_FLAG = 536870912,
        
        XCN_CERT_NAME_STR_NO_QUOTING_FLAG = 268435456,
        
        XCN_CERT_NAME_STR_CRLF_FLAG = 134217728,
        
        XCN_CERT_NAME_STR_COMMA_FLAG = 67108864,
        
        XCN_CERT_NAME_STR_REVERSE_FLAG = 33554432,
        
        XCN_CERT_NAME_STR_FORWARD_FLAG = 16777216,
        
        /// <summary>
        /// Equal to the semicolon, CRLF and comma flags combined: 1073741824 + 134217728 + 67108864
        /// = 1275068416.
        /// </summary>
        XCN_CERT_NAME_STR_AMBIGUOUS_SEPARATOR_FLAGS = 1275068416,
        
        XCN_CERT_NAME_STR_DISABLE_IE4_UTF8_FLAG = 65536,
        
        XCN_CERT_NAME_STR_ENABLE_T61_UNICODE_FLAG = 131072,
        
        XCN_CERT_NAME_STR_ENABLE_UTF8_UNICODE_FLAG = 262144,
        
        XCN_CERT_NAME_STR_FORCE_UTF8_DIR_STR_FLAG = 524288,
        
        XCN_CERT_NAME_STR_DISABLE_UTF8_DIR_STR_FLAG = 1048576,
        
        XCN_CERT_NAME_STR_ENABLE_PUNYCODE_FLAG = 2097152,
        
        XCN_CERT_NAME_STR_DS_ESCAPED = 8388608,
    }
    
    [TypeIdentifier("728ab348-217d-11da-b2a4-000e7bbb2b09", "CERTENROLLLib.X509PrivateKeyUsageFlags")]
    public enum X509PrivateKeyUsageFlags
    {
        
        XCN_NCRYPT_ALLOW_USAGES_NONE = 0,
        
        XCN_NCRYPT_ALLOW_DECRYPT_FLAG = 1,
        
        XCN_NCRYPT_ALLOW_SIGNING_FLAG = 2,
        
        XCN_NCRYPT_ALLOW_KEY_AGREEMENT_FLAG = 4,
        
        XCN_NCRYPT_ALLOW_KEY_IMPORT_FLAG = 8,
        
        /// <summary>
        /// 16777215 is 0xFFFFFF, so it sets all low 24 bits and includes the four usage flags 1, 2,
        /// 4 and 8 above.
        /// </summary>
        XCN_NCRYPT_ALLOW_ALL_USAGES = 16777215,
    }
}
