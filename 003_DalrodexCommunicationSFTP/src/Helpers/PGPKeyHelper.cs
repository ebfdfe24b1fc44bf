/*
 * Generates an RSA OpenPGP key pair, packages it as an XML document, and reads key material back
 * out of such documents. GenerateKey drives the work. It creates the raw RSA pair, and
 * ExportKeyPair turns it into an ASCII-armored secret key and a self-certified public key.
 * ExportKeyPair also stores the public key's fingerprint in the fingerPrint field. CreatePGPXml
 * reads that field, so the export has to run before the XML is built. GetPrivateKey, GetPublicKey
 * and GetPassword read the matching XML elements, and the two resource methods return embedded
 * public keys as streams.
 */
using Org.BouncyCastle.Bcpg;
using Org.BouncyCastle.Bcpg.OpenPgp;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Dalrodex.Communication.SFTP.Properties;

namespace Dalrodex.Communication.SFTP.Helpers
{
    public class PGPKeyHelper : IDisposable
    {
        /// <summary>
        /// Used both to pick the key pair generator and as the algorithm element written to the
        /// XML, so the two agree.
        /// </summary>
        private readonly string algorithm = "RSA";
        /// <summary>
        /// Modulus size in bits, passed to the generator and written as the strength element.
        /// </summary>
        private readonly int strength = 2048;
        /// <summary>
        /// Hex fingerprint of the most recently exported public key; ExportKeyPair sets it and
        /// CreatePGPXml reads it.
        /// </summary>
        private string fingerPrint;

        public XmlDocument GenerateKey(string username, string password)
        {
            IAsymmetricCipherKeyPairGenerator kpg = GeneratorUtilities.GetKeyPairGenerator(algorithm);
            // The arguments of RsaKeyGenerationParameters are the public exponent, the random
            // source, the modulus size from strength, and the certainty used in the primality
            // tests.
            kpg.Init(new RsaKeyGenerationParameters(BigInteger.ValueOf(0x13), new SecureRandom(), strength, 8));
            AsymmetricCipherKeyPair kp = kpg.GenerateKeyPair();

            MemoryStream privateStream = new MemoryStream();
            MemoryStream publicStream = new MemoryStream();

            // Armor is true, so both streams receive ASCII-armored text rather than binary
            // packets; the username becomes the key's user id and the password protects the secret
            // key under CAST5.
            ExportKeyPair(privateStream, publicStream, kp.Public, kp.Private, PublicKeyAlgorithmTag.RsaSign, SymmetricKeyAlgorithmTag.Cast5, username, password, true);

            // ToArray returns the contents even of a closed MemoryStream, so the bytes are
            // available whatever closing the armored wrappers in ExportKeyPair did to these
            // streams.
            byte[] privateArray = privateStream.ToArray();
            byte[] publicArray = publicStream.ToArray();
            XmlDocument publicPrivateXml = CreatePGPXml(privateArray, publicArray, password);

            privateStream.Close();
            publicStream.Close();

            return publicPrivateXml;
        }

        /// <summary>
        /// Unlocks the private key with the password, so a wrong password throws here. It then
        /// makes a SHA-1 certification of userId on keyToBeSigned, positive when isCertain is true
        /// and casual otherwise, and returns a copy of the key carrying that certification.
        /// </summary>
        private PgpPublicKey SignPublicKey(PgpSecretKey secretKey, string password, PgpPublicKey keyToBeSigned, bool isCertain, string userId)
        {
            PgpPrivateKey pgpPrivKey = secretKey.ExtractPrivateKey(password.ToCharArray());
            PgpSignatureGenerator sGen = new PgpSignatureGenerator(secretKey.PublicKey.Algorithm, HashAlgorithmTag.Sha1);
            sGen.InitSign(isCertain ? PgpSignature.PositiveCertification : PgpSignature.CasualCertification, pgpPrivKey);

            Stream outStream = new MemoryStream();
            BcpgOutputStream bOut = new BcpgOutputStream(outStream);
                
            // This adds info so the user will be able to verify the signature
            sGen.GenerateOnePassVersion(false).Encode(bOut);

            // This seems to be the info that goes into the signature
            PgpSignatureSubpacketGenerator spGen = new PgpSignatureSubpacketGenerator();
            // The subpacket generator is given nothing, so an empty hashed subpacket vector is
            // attached to the certification.
            PgpSignatureSubpacketVector packetVector = spGen.Generate();
            sGen.SetHashedSubpackets(packetVector);
            bOut.Flush();

            // Create a signature and add it to the pubkey
            return PgpPublicKey.AddCertification(keyToBeSigned, userId, sGen.GenerateCertification(userId, keyToBeSigned));
        }

        private void ExportKeyPair
            (
                Stream secretOut,
                Stream publicOut,
                AsymmetricKeyParameter publicKey,
                AsymmetricKeyParameter privateKey,
                PublicKeyAlgorithmTag publicKeyAlgorithmTag,
                SymmetricKeyAlgorithmTag symmetricKeyAlgorithmTag,
                string identity,
                string passPhrase,
                bool armor
            )
        {
            // Armoring wraps the caller's stream; closing the wrapper writes the armor footer,
            // which is why each stream is closed as soon as its key is encoded.
            if (armor)
            {
                secretOut = new ArmoredOutputStream(secretOut);
            }

            // Builds the secret key packet with a default self-certification for identity and
            // encrypts the private part with the pass phrase under the chosen symmetric algorithm;
            // the two nulls mean no hashed or unhashed subpackets.
            PgpSecretKey secretKey = new PgpSecretKey(PgpSignature.DefaultCertification, publicKeyAlgorithmTag, publicKey, privateKey, DateTime.UtcNow, identity, symmetricKeyAlgorithmTag, passPhrase.ToArray(), null, null, new SecureRandom());
            secretKey.Encode(secretOut);
            secretOut.Close();

            if (armor)
            {
                publicOut = new ArmoredOutputStream(publicOut);
            }

            PgpPublicKey key = secretKey.PublicKey;
            byte[] fingerPrintByteArray = key.GetFingerprint();
            var fingerPrintStringBuilder = new StringBuilder();

            // Each byte becomes two uppercase hex digits, so the byte 0x0A gives "0A" and a
            // 20-byte fingerprint gives a 40-character string.
            for (int i = 0; i < fingerPrintByteArray.Length; i++)
                fingerPrintStringBuilder.Append(fingerPrintByteArray[i].ToString("X2"));
            fingerPrint = fingerPrintStringBuilder.ToString();

            // The public key written out carries an extra positive certification for identity,
            // made by SignPublicKey with the same pass phrase.
            key = SignPublicKey(secretKey, passPhrase, key, true, identity);
            key.Encode(publicOut);

            publicOut.Close();
        }

        /// <summary>
        /// Builds a document whose root keys element holds, in order, private and public (both
        /// Base64 of the armored bytes), then algorithm, strength, fingerprint and password.
        /// </summary>
        private XmlDocument CreatePGPXml(byte[] privateArray, byte[] publicArray, string password)
        {
            XmlDocument publicPrivateXml = new XmlDocument();

            XmlDeclaration xmldecl;
            xmldecl = publicPrivateXml.CreateXmlDeclaration("1.0", "UTF-8", "yes"); //Define xml declaration
            // DocumentElement is still null here, and InsertBefore with a null reference node
            // appends, so the declaration becomes the first child and the root appended later
            // follows it.
            publicPrivateXml.InsertBefore(xmldecl, publicPrivateXml.DocumentElement);

            XmlNode eleRoot = publicPrivateXml.CreateNode("element", "keys", "");

            XmlNode eleKey = publicPrivateXml.CreateNode("element", "private", "");
            eleKey.InnerText = Convert.ToBase64String(privateArray);
            eleRoot.AppendChild(eleKey);

            eleKey = publicPrivateXml.CreateNode("element", "public", "");
            eleKey.InnerText = Convert.ToBase64String(publicArray);
            eleRoot.AppendChild(eleKey);

            XmlNode eleAlgorithm = publicPrivateXml.CreateNode("element", "algorithm", "");
            eleAlgorithm.InnerText = algorithm;
            eleRoot.AppendChild(eleAlgorithm);

            XmlNode eleStrength = publicPrivateXml.CreateNode("element", "strength", "");
            eleStrength.InnerText = strength.ToString();
            eleRoot.AppendChild(eleStrength);

            XmlNode eleFingerprint = publicPrivateXml.CreateNode("element", "fingerprint", "");
            eleFingerprint.InnerText = fingerPrint;
            eleRoot.AppendChild(eleFingerprint);

            XmlNode elePassword = publicPrivateXml.CreateNode("element", "password", "");
            elePassword.InnerText = password;
            eleRoot.AppendChild(elePassword);

            publicPrivateXml.AppendChild(eleRoot);

            return publicPrivateXml;
        }

        /// <summary>
        /// The //private path matches the first private element anywhere in the document. A missing
        /// element gives null, and text that is not valid Base64 makes Convert throw
        /// FormatException; the returned stream holds the armored key text.
        /// </summary>
        public Stream GetPrivateKey(XmlDocument keyXml)
        {
            XmlNode eleKeys = keyXml.SelectSingleNode("//private");

            if (eleKeys != null)
            {
                var privateKey = Convert.FromBase64String(eleKeys.InnerText);
                return new MemoryStream(privateKey);
            }

            return null;
        }

        /// <summary>
        /// Same lookup as GetPrivateKey, applied to the public element.
        /// </summary>
        public Stream GetPublicKey(XmlDocument keyXml)
        {
            XmlNode eleKeys = keyXml.SelectSingleNode("//public");

            if (eleKeys != null)
            {
                var publicKey = Convert.FromBase64String(eleKeys.InnerText);
                return new MemoryStream(publicKey);
            }

            return null;
        }

        /// <summary>
        /// Returns an empty string rather than null when no password element exists.
        /// </summary>
        public string GetPassword(XmlDocument keyXml)
        {
            XmlNode eleKeys = keyXml.SelectSingleNode("//password");

            if (eleKeys != null)
            {
                return eleKeys.InnerText;
            }

            return string.Empty;
        }

        public Stream GetDALRAVIKTestPublicKey()
        {
            // The resource text is encoded as UTF-8 bytes into a new stream positioned at the
            // start; GetDALRAVIKPublicKey does the same with the other resource.
            return new MemoryStream(Encoding.UTF8.GetBytes(Resources._DALRAVIKTestPublicKey));
        }

        public Stream GetDALRAVIKPublicKey()
        {
            return new MemoryStream(Encoding.UTF8.GetBytes(Resources.DALRAVIKPublicKey));
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only clears the stored fingerprint; the class holds no other state to release.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                fingerPrint = string.Empty;
            }
        }
    }
}
