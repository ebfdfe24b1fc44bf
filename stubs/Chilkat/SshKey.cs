// Stand-in for Chilkat's SshKey (Chilkat is not served): an SSH private key, loaded from PEM for SFtp's
// public-key login (through SSH.NET), or made new and exported with BouncyCastle.
namespace Chilkat
{
    using System;
    using System.IO;
    using System.Text;
    using System.Text.RegularExpressions;
    using Org.BouncyCastle.Crypto;
    using Org.BouncyCastle.Crypto.Generators;
    using Org.BouncyCastle.Crypto.Parameters;
    using Org.BouncyCastle.Math;
    using Org.BouncyCastle.OpenSsl;
    using Org.BouncyCastle.Security;
    using Renci.SshNet;

    public class SshKey
    {
        private AsymmetricCipherKeyPair generated;

        /// <summary>
        /// The passphrase of the private key, when loading or exporting it encrypted.
        /// </summary>
        public string Password { get; set; }

        internal PrivateKeyFile KeyFile { get; private set; }

        public bool FromOpenSshPrivateKey(string keyStr)
        {
            try
            {
                KeyFile = new PrivateKeyFile(new MemoryStream(Encoding.ASCII.GetBytes(keyStr)), Password);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool GenerateRsaKey(int numBits, int exponent)
        {
            try
            {
                RsaKeyPairGenerator generator = new RsaKeyPairGenerator();
                generator.Init(new RsaKeyGenerationParameters(BigInteger.ValueOf(exponent), new SecureRandom(), numBits, 100));
                generated = generator.GenerateKeyPair();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The private key as PEM, encrypted with Password (3DES) when asked to.
        /// </summary>
        public string ToOpenSshPrivateKey(bool bEncrypt)
        {
            if (generated == null)
                return null;
            StringWriter text = new StringWriter();
            PemWriter pem = new PemWriter(text);
            if (bEncrypt)
                pem.WriteObject(generated.Private, "DES-EDE3-CBC", Array.ConvertAll(Encoding.UTF8.GetBytes(Password), b => (char)b), new SecureRandom());
            else
                pem.WriteObject(generated.Private);
            // SSH.NET reads the DEK-Info IV in upper-case hex only.
            return Regex.Replace(text.ToString(), "(DEK-Info: [^,]+,)([0-9a-fA-F]+)", m => m.Groups[1].Value + m.Groups[2].Value.ToUpperInvariant());
        }

        /// <summary>
        /// The public key in the SSH2 (RFC 4716) format.
        /// </summary>
        public string ToRfc4716PublicKey()
        {
            if (generated == null)
                return null;
            RsaKeyParameters key = (RsaKeyParameters)generated.Public;
            MemoryStream blob = new MemoryStream();
            foreach (byte[] part in new[] { Encoding.ASCII.GetBytes("ssh-rsa"), key.Exponent.ToByteArray(), key.Modulus.ToByteArray() })
            {
                byte[] length = BitConverter.GetBytes(part.Length);
                Array.Reverse(length);
                blob.Write(length, 0, 4);
                blob.Write(part, 0, part.Length);
            }
            string body = Regex.Replace(Convert.ToBase64String(blob.ToArray()), ".{70}", "$0\r\n");
            return "---- BEGIN SSH2 PUBLIC KEY ----\r\n" + body.TrimEnd() + "\r\n---- END SSH2 PUBLIC KEY ----\r\n";
        }
    }
}
