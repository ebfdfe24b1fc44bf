// Part of the BankServers stand-in (the bank and rate servers, which can't be had here): its test CA,
// which issues the certificates of the hosts the proxy plays and those its handlers hand out.
namespace BankServers
{
    using System;
    using System.Collections.Concurrent;
    using System.IO;
    using System.Security.Cryptography.X509Certificates;
    using Org.BouncyCastle.Asn1.X509;
    using Org.BouncyCastle.Crypto;
    using Org.BouncyCastle.Crypto.Generators;
    using Org.BouncyCastle.Crypto.Operators;
    using Org.BouncyCastle.Math;
    using Org.BouncyCastle.OpenSsl;
    using Org.BouncyCastle.Pkcs;
    using Org.BouncyCastle.Security;
    using BcCertificate = Org.BouncyCastle.X509.X509Certificate;

    /// <summary>
    /// The stand-in's test CA: kept in ca.pfx of the data folder (ca.crt beside it for the run to trust),
    /// it issues the certificates of the hosts it plays and those its handlers hand out.
    /// </summary>
    public class CertificateAuthority
    {
        private const string Password = "bankservers";

        private readonly SecureRandom random = new SecureRandom();
        private readonly ConcurrentDictionary<string, X509Certificate2> serverCertificates = new ConcurrentDictionary<string, X509Certificate2>(StringComparer.OrdinalIgnoreCase);

        public CertificateAuthority(string dataFolder)
        {
            string pfx = Path.Combine(dataFolder, "ca.pfx");
            CertificatePath = Path.Combine(dataFolder, "ca.crt");
            if (File.Exists(pfx))
            {
                using (Stream stream = File.OpenRead(pfx))
                {
                    Pkcs12Store store = new Pkcs12Store(stream, Password.ToCharArray());
                    foreach (string alias in store.Aliases)
                    {
                        if (store.IsKeyEntry(alias))
                        {
                            PrivateKey = store.GetKey(alias).Key;
                            Certificate = store.GetCertificate(alias).Certificate;
                        }
                    }
                }
            }
            else
            {
                AsymmetricCipherKeyPair key = NewKey(2048);
                PrivateKey = key.Private;
                Certificate = Issue(new X509Name("CN=BankServers Test CA"), key.Public, DateTime.UtcNow.AddYears(10), true, null, null);
                File.WriteAllBytes(pfx, ToPfx(Certificate, PrivateKey));
            }
            using (StreamWriter writer = new StreamWriter(CertificatePath))
                new PemWriter(writer).WriteObject(Certificate);
        }

        public string CertificatePath { get; }

        public BcCertificate Certificate { get; }

        public AsymmetricKeyParameter PrivateKey { get; }

        public AsymmetricCipherKeyPair NewKey(int bits)
        {
            RsaKeyPairGenerator generator = new RsaKeyPairGenerator();
            generator.Init(new KeyGenerationParameters(random, bits));
            return generator.GenerateKeyPair();
        }

        /// <summary>
        /// Issues a certificate signed by this CA (or self-signed by signingKey with no issuer given).
        /// Serial numbers stay within 31 bits.
        /// </summary>
        public BcCertificate Issue(X509Name subject, AsymmetricKeyParameter publicKey, DateTime notAfter, bool isCa, string dnsName, int? keyUsage, X509Name issuer = null, AsymmetricKeyParameter signingKey = null)
        {
            Org.BouncyCastle.X509.X509V3CertificateGenerator generator = new Org.BouncyCastle.X509.X509V3CertificateGenerator();
            generator.SetSerialNumber(BigInteger.ValueOf(random.Next(1, int.MaxValue)));
            generator.SetIssuerDN(issuer ?? Certificate?.SubjectDN ?? subject);
            generator.SetSubjectDN(subject);
            generator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            generator.SetNotAfter(notAfter);
            generator.SetPublicKey(publicKey);
            generator.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(isCa));
            if (dnsName != null)
                generator.AddExtension(X509Extensions.SubjectAlternativeName, false, new GeneralNames(new GeneralName(GeneralName.DnsName, dnsName)));
            if (keyUsage != null)
                generator.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(keyUsage.Value));
            return generator.Generate(new Asn1SignatureFactory("SHA256WITHRSA", signingKey ?? PrivateKey ?? throw new InvalidOperationException("No signing key"), random));
        }

        /// <summary>
        /// The TLS certificate for a host this stand-in plays, with its private key.
        /// </summary>
        public X509Certificate2 ServerCertificate(string host)
        {
            return serverCertificates.GetOrAdd(host, name =>
            {
                AsymmetricCipherKeyPair key = NewKey(2048);
                BcCertificate certificate = Issue(new X509Name("CN=" + name), key.Public, DateTime.UtcNow.AddYears(1), false, name, KeyUsage.DigitalSignature | KeyUsage.KeyEncipherment);
                return WithKey(certificate, key.Private);
            });
        }

        /// <summary>
        /// A certificate with its private key, as .NET takes it.
        /// </summary>
        public X509Certificate2 WithKey(BcCertificate certificate, AsymmetricKeyParameter privateKey)
        {
            return new X509Certificate2(ToPfx(certificate, privateKey), Password, X509KeyStorageFlags.Exportable);
        }

        private byte[] ToPfx(BcCertificate certificate, AsymmetricKeyParameter privateKey)
        {
            Pkcs12Store store = new Pkcs12StoreBuilder().Build();
            store.SetKeyEntry("key", new AsymmetricKeyEntry(privateKey), new[] { new X509CertificateEntry(certificate) });
            using (MemoryStream stream = new MemoryStream())
            {
                store.Save(stream, Password.ToCharArray(), random);
                return stream.ToArray();
            }
        }
    }
}
