// Stand-in for the Windows certificate enrollment COM objects (certenroll.dll) that 005's PKIWS creates:
// CCspInformation(s), CX500DistinguishedName, CX509PrivateKey, CX509CertificateRequestPkcs10 and
// CX509Enrollment, with the members PKIWS calls. Compiled into 005 (Dalrodex.csproj), because
// CX509PrivateKey implements 005's own CERTENROLLLib.IX509PrivateKey. It does the work with BouncyCastle:
// an RSA key of the asked length, a base64 PKCS#10 for the asked subject signed with that key, and the
// issued certificate installed with its key into the current user's (or machine's) My store. A request's
// key waits for its certificate in this process, as the bank answers within the same call.
namespace CERTENROLLLib
{
    using System;
    using System.Collections.Generic;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using Org.BouncyCastle.Asn1.X509;
    using Org.BouncyCastle.Crypto;
    using Org.BouncyCastle.Crypto.Generators;
    using Org.BouncyCastle.Crypto.Parameters;
    using Org.BouncyCastle.Pkcs;
    using Org.BouncyCastle.Security;

    public enum X509ProviderType
    {
        XCN_PROV_NONE = 0,

        XCN_PROV_RSA_FULL = 1,
    }

    public enum X509PrivateKeyExportFlags
    {
        XCN_NCRYPT_ALLOW_EXPORT_NONE = 0,

        XCN_NCRYPT_ALLOW_EXPORT_FLAG = 1,
    }

    public enum EncodingType
    {
        XCN_CRYPT_STRING_BASE64 = 1,
    }

    public class CCspInformation
    {
        public string Name { get; private set; }

        public void InitializeFromName(string strName)
        {
            Name = strName;
        }
    }

    public class CCspInformations : List<CCspInformation>
    {
    }

    public class CX500DistinguishedName
    {
        internal X509Name Name { get; private set; }

        public void Encode(string strName, X500NameFlags NameFlags)
        {
            Name = new X509Name(strName);
        }
    }

    public class CX509PrivateKey : IX509PrivateKey
    {
        public CCspInformations CspInformations { get; set; }
        public string ProviderName { get; set; }
        public X509ProviderType ProviderType { get; set; }
        public X509KeySpec KeySpec { get; set; }
        public int Length { get; set; } = 2048;
        public X509PrivateKeyExportFlags ExportPolicy { get; set; }
        public X509PrivateKeyUsageFlags KeyUsage { get; set; }
        public bool MachineContext { get; set; }

        internal AsymmetricCipherKeyPair KeyPair { get; private set; }

        /// <summary>
        /// Generates the RSA key pair of the set length.
        /// </summary>
        public void Create()
        {
            RsaKeyPairGenerator generator = new RsaKeyPairGenerator();
            generator.Init(new KeyGenerationParameters(new SecureRandom(), Length));
            KeyPair = generator.GenerateKeyPair();
        }
    }

    public interface IX509CertificateRequestPkcs10
    {
        void InitializeFromPrivateKey(X509CertificateEnrollmentContext Context, IX509PrivateKey pPrivateKey, string strTemplateName);
        CX500DistinguishedName Subject { get; set; }
    }

    public class CX509CertificateRequestPkcs10 : IX509CertificateRequestPkcs10
    {
        internal CX509PrivateKey PrivateKey { get; private set; }
        public CX500DistinguishedName Subject { get; set; }

        public void InitializeFromPrivateKey(X509CertificateEnrollmentContext Context, IX509PrivateKey pPrivateKey, string strTemplateName)
        {
            PrivateKey = (CX509PrivateKey)pPrivateKey;
        }
    }

    public class CX509Enrollment
    {
        /// <summary>
        /// Keys of requests made and not yet installed, by their public modulus.
        /// </summary>
        private static readonly Dictionary<string, CX509PrivateKey> pending = new Dictionary<string, CX509PrivateKey>();

        private CX509CertificateRequestPkcs10 request;
        private X509CertificateEnrollmentContext context = X509CertificateEnrollmentContext.ContextUser;

        public void Initialize(X509CertificateEnrollmentContext Context)
        {
            context = Context;
        }

        public void InitializeFromRequest(IX509CertificateRequestPkcs10 pRequest)
        {
            request = (CX509CertificateRequestPkcs10)pRequest;
        }

        /// <summary>
        /// The PKCS#10 request in base64 DER, signed with the request's key; the key waits for the issued certificate.
        /// </summary>
        public string CreateRequest(EncodingType Encoding)
        {
            AsymmetricCipherKeyPair keyPair = request.PrivateKey.KeyPair;
            Pkcs10CertificationRequest pkcs10 = new Pkcs10CertificationRequest("SHA256WITHRSA", request.Subject.Name, keyPair.Public, null, keyPair.Private);
            lock (pending)
                pending[((RsaKeyParameters)keyPair.Public).Modulus.ToString(16)] = request.PrivateKey;
            return Convert.ToBase64String(pkcs10.GetDerEncoded());
        }

        /// <summary>
        /// Pairs the issued certificate with the key of its request and adds it to the context's My store.
        /// </summary>
        public void InstallResponse(InstallResponseRestrictionFlags Restrictions, string strResponse, EncodingType Encoding, string strPassword)
        {
            X509Certificate2 certificate = new X509Certificate2(Convert.FromBase64String(strResponse));
            string modulus = ((RsaKeyParameters)DotNetUtilities.FromX509Certificate(certificate).GetPublicKey()).Modulus.ToString(16);
            CX509PrivateKey key;
            lock (pending)
            {
                if (!pending.TryGetValue(modulus, out key))
                    throw new CryptographicException("Cannot find the original certificate request.");
                pending.Remove(modulus);
            }
            // Mono's store gives a certificate back with the key kept in the container named by its thumbprint.
            CspParameters container = new CspParameters { KeyContainerName = certificate.Thumbprint };
            if (context != X509CertificateEnrollmentContext.ContextUser)
                container.Flags = CspProviderFlags.UseMachineKeyStore;
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(container);
            rsa.ImportParameters(DotNetUtilities.ToRSAParameters((RsaPrivateCrtKeyParameters)key.KeyPair.Private));
            rsa.PersistKeyInCsp = true;
            X509Store store = new X509Store(context == X509CertificateEnrollmentContext.ContextUser ? StoreLocation.CurrentUser : StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadWrite);
            store.Add(certificate.CopyWithPrivateKey(rsa));
            store.Close();
        }
    }
}
