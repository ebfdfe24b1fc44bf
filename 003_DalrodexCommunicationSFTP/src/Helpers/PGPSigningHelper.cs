/*
 * Signs text into a one-pass signed OpenPGP message, and checks or unpacks such messages against a
 * public key ring. SignFile writes packets in the order the readers expect: a one-pass signature
 * list, then the literal data, then the signature list. These can optionally be wrapped in a ZLib
 * compressed packet and ASCII armor. VerifyFile and Unsign walk the same sequence with a
 * PgpObjectFactory, feeding the literal bytes to the one-pass signature before comparing it with
 * the trailing signature. Each public method wraps failures in a plain Exception whose message
 * carries the inner message. GetSecretKey supplies the signing key for SignFile.
 */
using Org.BouncyCastle.Bcpg;
using Org.BouncyCastle.Bcpg.OpenPgp;
using Org.BouncyCastle.Utilities.IO;
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace Dalrodex.Communication.SFTP.Helpers
{
    public class PGPSigningHelper
    {
        /// <summary>
        /// Verify a PGP signed file against the public key
        /// </summary>
        public bool VerifyFile(Stream inputStream, Stream keyIn)
        {
            try
            {
                // GetDecoderStream detects whether the input is ASCII-armored or binary and yields
                // raw packets either way.
                inputStream = PgpUtilities.GetDecoderStream(inputStream);
                PgpObjectFactory pgpFact = new PgpObjectFactory(inputStream);
                PgpObject pgpObject = pgpFact.NextPgpObject();

                PgpOnePassSignatureList signatureList;

                // A compressed message holds its packets inside its data stream, so a second
                // factory over that stream replaces the first and is used for every later object.
                if (pgpObject is PgpCompressedData)
                {
                    var pgpCompressedData = (PgpCompressedData)pgpObject;
                    pgpFact = new PgpObjectFactory(pgpCompressedData.GetDataStream());
                    // The cast throws InvalidCastException when the first packet is not a one-pass
                    // signature list; the catch below turns that into the generic exception.
                    signatureList = (PgpOnePassSignatureList)pgpFact.NextPgpObject();
                } else
                {
                    signatureList = (PgpOnePassSignatureList)pgpObject;
                }

                // Only the first one-pass signature is checked, so a message signed by several
                // keys is judged by its first signer.
                PgpOnePassSignature signature = signatureList[0];

                PgpLiteralData pgpLiteralData = (PgpLiteralData)pgpFact.NextPgpObject();

                Stream literalDataStream = pgpLiteralData.GetInputStream();

                PgpPublicKeyRingBundle keyRingBundle = new PgpPublicKeyRingBundle(PgpUtilities.GetDecoderStream(keyIn));
                // The signer's key is found by the key id carried in the one-pass signature; keyIn
                // may be armored or binary because it also passes through GetDecoderStream.
                PgpPublicKey publicKey = keyRingBundle.GetPublicKey(signature.KeyId);

                byte[] fingerPrint = publicKey.GetFingerprint();
                var fingerPrintStringBuilder = new StringBuilder();

                for (int i = 0; i < fingerPrint.Length; i++)
                    fingerPrintStringBuilder.Append(fingerPrint[i].ToString("X2"));
                string fingerPrintString = fingerPrintStringBuilder.ToString();

                MemoryStream inputStreamCopy = new MemoryStream();

                signature.InitVerify(publicKey);

                int input;

                // Every literal byte is fed to the signature, and the literal stream has to be
                // read to its end before the factory can return the signature list that follows
                // it.
                while ((input = literalDataStream.ReadByte()) >= 0)
                {
                    signature.Update((byte)input);
                    inputStreamCopy.WriteByte((byte)input);
                }
                inputStreamCopy.Close();

                //Pops signature list
                PgpSignatureList signatureList2 = ((PgpSignatureList)pgpFact.NextPgpObject());

                PgpSignature firstSignatureInList = signatureList2[0];
                // Verify compares the hash built from the literal bytes with the trailing
                // signature packet; one changed byte in the content makes it return false.
                if (signature.Verify(firstSignatureInList))
                {
                    return true;
                }

                return false;
            }
            catch (Exception e)
            {
                // Only the message text is kept, so the caller loses the original exception type
                // and stack trace.
                throw new Exception("An unhandled exception occured while verifying PGP signing. Exception message: " + e.Message);
            }
        }

        /// <summary>
        /// The file argument is the content itself, signed as its UTF-8 bytes. keyIn must hold a
        /// secret key ring whose first ring has a master signing key, and pass unlocks that key.
        /// The output stream stays open unless armor is true, since only the armored wrapper is
        /// closed here.
        /// </summary>
        public void SignFile(string file, Stream keyIn, Stream outputStream, char[] pass, bool armor, bool compress)
        {
            try
            {
                if (armor)
                {
                    // Wrapping in ArmoredOutputStream makes every later packet ASCII-armored; the
                    // wrapper is closed at the end to write the armor footer.
                    outputStream = new ArmoredOutputStream(outputStream);
                }

                PgpSecretKey pgpSecKey = GetSecretKey(keyIn);
                // The pass phrase is checked here, and a wrong one throws before any packet is
                // written.
                PgpPrivateKey pgpPrivKey = pgpSecKey.ExtractPrivateKey(pass);

                PgpSignatureGenerator sigGenerator = new PgpSignatureGenerator(pgpSecKey.PublicKey.Algorithm, HashAlgorithmTag.Sha1);
                // BinaryDocument signs the exact bytes, with SHA-1 as the digest.
                sigGenerator.InitSign(PgpSignature.BinaryDocument, pgpPrivKey);

                // The loop breaks after its first pass, so only the key's first user id becomes
                // the signer user id subpacket; a key with no user ids gets no hashed subpackets.
                foreach (string userId in pgpSecKey.PublicKey.GetUserIds())
                {
                    PgpSignatureSubpacketGenerator subpacketGenerator = new PgpSignatureSubpacketGenerator();
                    subpacketGenerator.SetSignerUserId(false, userId);
                    sigGenerator.SetHashedSubpackets(subpacketGenerator.Generate());
                    // Just the first one!
                    break;
                }
                Stream compressStream = outputStream;
                PgpCompressedDataGenerator compressedDataGenerator = null;
                // With compression on, every packet that follows goes inside the ZLib compressed
                // packet, which the readers unwrap first.
                if (compress)
                {
                    compressedDataGenerator = new PgpCompressedDataGenerator(CompressionAlgorithmTag.ZLib);
                    compressStream = compressedDataGenerator.Open(compressStream);
                }

                BcpgOutputStream bcpgOutputStream = new BcpgOutputStream(compressStream);
                // The one-pass packet precedes the data so a reader can start hashing before it
                // reaches the signature itself.
                sigGenerator.GenerateOnePassVersion(false).Encode(bcpgOutputStream);

                PgpLiteralDataGenerator literalDataGenerator = new PgpLiteralDataGenerator();

                // The declared length must match the bytes written, so it is the UTF-8 byte count
                // rather than file.Length; for example, "é" is one char but two bytes. The file
                // name is empty and the modification time is the local time now.
                Stream literalDataStream = literalDataGenerator.Open(bcpgOutputStream, PgpLiteralData.Text, "", Encoding.UTF8.GetByteCount(file), DateTime.Now);

                MemoryStream inputMemStream = new MemoryStream(Encoding.UTF8.GetBytes(file));
                int ch = 0;
                // Each byte goes both into the literal packet and into the signature hash, so what
                // is signed is exactly what is stored.
                while ((ch = inputMemStream.ReadByte()) >= 0)
                {
                    literalDataStream.WriteByte((byte)ch);
                    sigGenerator.Update((byte)ch);
                }
                inputMemStream.Close();
                // Closing the literal generator ends the literal packet; the signature must come
                // after it, matching the order VerifyFile and Unsign read.
                literalDataGenerator.Close();

                sigGenerator.Generate().Encode(bcpgOutputStream);

                // Closing the compressed generator ends the compressed packet before the armor
                // footer is written.
                if (compressedDataGenerator != null)
                {
                    compressedDataGenerator.Close();
                }

                if (armor)
                {
                    outputStream.Close();
                }
            }
            catch (Exception e)
            {
                throw new Exception("An unhandled exception occured while signing the file. Exception message: " + e.Message);
            }
        }

        /// <summary>
        /// Extract a PGP signed file and verify its signature against the public key
        /// </summary>
        public MemoryStream Unsign(Stream input, string passPhrase, Stream keyIn, bool armor)
        {
            try
            {
                if (armor)
                {
                    // The armor is removed by reading the whole input through ArmoredInputStream
                    // into memory.
                    input = new ArmoredInputStream(input);

                    var ms = new MemoryStream();

                    input.CopyTo(ms);

                    input = ms;
                }

                var pgpKeyHelper = new PGPKeyHelper();

                // GetDecoderStream also recognises armor, so parsing accepts either form.
                input = PgpUtilities.GetDecoderStream(input);

                try
                {
                    var pgpObjectFactory = new PgpObjectFactory(input);

                    var pgpObject = pgpObjectFactory.NextPgpObject();

                    // In a compressed message the one-pass list, literal data and signature list
                    // all sit inside the compressed packet, so they are read from a factory over
                    // its data stream.
                    if (pgpObject is PgpCompressedData)
                    {
                        PgpCompressedData compressedData = (PgpCompressedData)pgpObject;
                        System.IO.Stream compressedStream = compressedData.GetDataStream();

                        var pgpFactory = new PgpObjectFactory(compressedStream);

                        pgpObject = pgpFactory.NextPgpObject();

                        // Write the signed file
                        MemoryStream outFileStream = new MemoryStream();

                        PgpOnePassSignatureList pgpOnePassSignatureList = null;
                        PgpSignatureList signatureList = null;

                        // Objects are read until the factory returns null: literal data is copied
                        // out in full, and the one-pass and signature lists are kept for the check
                        // afterwards.
                        while (pgpObject != null)
                        {
                            if (pgpObject is PgpLiteralData)
                            {
                                Streams.PipeAll(((PgpLiteralData)pgpObject).GetInputStream(), outFileStream);
                            }
                            else if (pgpObject is PgpOnePassSignatureList)
                            {
                                pgpOnePassSignatureList = (PgpOnePassSignatureList)pgpObject;
                            }
                            else if (pgpObject is PgpSignatureList)
                            {
                                signatureList = (PgpSignatureList)pgpObject;
                            }
                            pgpObject = pgpFactory.NextPgpObject();
                        }

                        if (pgpOnePassSignatureList != null)
                        {
                            // For each one-pass entry, the signer key is looked up by key id, the
                            // whole collected content is hashed, and the result is compared with
                            // the signature at the same index in the trailing list; the first
                            // success returns.
                            for (int i = 0; i < pgpOnePassSignatureList.Count; i++)
                            {
                                PgpOnePassSignature pgpOnePassSignature = pgpOnePassSignatureList[0];
                                PgpPublicKeyRingBundle pgpPublicKeyRingBundle = new PgpPublicKeyRingBundle(PgpUtilities.GetDecoderStream(keyIn));
                                PgpPublicKey publicKey = pgpPublicKeyRingBundle.GetPublicKey(pgpOnePassSignature.KeyId);

                                if (publicKey != null)
                                {
                                    pgpOnePassSignature.InitVerify(publicKey);
                                    pgpOnePassSignature.Update(outFileStream.ToArray());

                                    PgpSignature messageSignature = signatureList[i];

                                    if (pgpOnePassSignature.Verify(messageSignature))
                                    {
                                        // Rewinding lets the caller read the content from the
                                        // start.
                                        outFileStream.Position = 0;
                                        return outFileStream;
                                    }
                                }
                            }
                        }

                        // Reached when no one-pass list was found, no key matched, or no signature
                        // verified.
                        return null; // File signature could not be verified!
                    }
                    else if (pgpObject is PgpSignatureList || pgpObject is PgpOnePassSignatureList)
                    {
                        // Write the signed file
                        MemoryStream outFileStream = new MemoryStream();

                        // In an uncompressed message the first object, already read, is either a
                        // one-pass list or a signature list; the as casts keep whichever it is and
                        // leave the other null until the loop finds it.
                        PgpOnePassSignatureList pgpOnePassSignatureList = pgpObject as PgpOnePassSignatureList;
                        PgpSignatureList signatureList = null;

                        signatureList = pgpObject as PgpSignatureList;

                        // The loop starts from the next object because the first was consumed by
                        // the type test.
                        pgpObject = pgpObjectFactory.NextPgpObject();

                        while (pgpObject != null)
                        {
                            if (pgpObject is PgpLiteralData)
                            {
                                Streams.PipeAll(((PgpLiteralData)pgpObject).GetInputStream(), outFileStream);
                            }
                            else if (pgpObject is PgpOnePassSignatureList)
                            {
                                pgpOnePassSignatureList = (PgpOnePassSignatureList)pgpObject;
                            }
                            else if (pgpObject is PgpSignatureList)
                            {
                                signatureList = (PgpSignatureList)pgpObject;
                            }
                            pgpObject = pgpObjectFactory.NextPgpObject();
                        }

                        if (pgpOnePassSignatureList != null)
                        {
                            // Same check as in the compressed branch, on packets read from the
                            // outer factory.
                            for (int i = 0; i < pgpOnePassSignatureList.Count; i++)
                            {
                                PgpOnePassSignature pgpOnePassSignature = pgpOnePassSignatureList[0];
                                PgpPublicKeyRingBundle pgpPublicKeyRingBundle = new PgpPublicKeyRingBundle(PgpUtilities.GetDecoderStream(keyIn));
                                PgpPublicKey publicKey = pgpPublicKeyRingBundle.GetPublicKey(pgpOnePassSignature.KeyId);

                                if (publicKey != null)
                                {
                                    pgpOnePassSignature.InitVerify(publicKey);
                                    pgpOnePassSignature.Update(outFileStream.ToArray());

                                    PgpSignature messageSignature = signatureList[i];

                                    if (pgpOnePassSignature.Verify(messageSignature))
                                    {
                                        outFileStream.Position = 0;
                                        return outFileStream;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Without a one-pass list the signature packet came before the data,
                            // so the first signature is hashed over the collected content and
                            // checked with its own Verify.
                            PgpPublicKeyRingBundle pgpPublicKeyRingBundle = new PgpPublicKeyRingBundle(PgpUtilities.GetDecoderStream(keyIn));
                            PgpSignature signature = signatureList[0];
                            PgpPublicKey publicKey = pgpPublicKeyRingBundle.GetPublicKey(signature.KeyId);

                            if (publicKey != null)
                            {
                                signature.InitVerify(publicKey);
                                outFileStream.Position = 0;
                                signature.Update(outFileStream.ToArray());
                                if (signature.Verify())
                                {
                                    return outFileStream;
                                }
                            }
                        }
                        return null; // File signature could not be verified!
                    }
                    else
                    {
                        // Any other first object ends here, and the message names the type that
                        // was found.
                        throw new Exception(string.Format("Unable to verify signature. Message type is '{0}'. Expected type 'PgpCompressedData'.", pgpObject.GetType()));
                    }
                }
                catch (Exception ex)
                {
                    // Keeps the original as the inner exception, but the outer catch below keeps
                    // only this message text.
                    throw new Exception("Failed to verify signature.", ex);
                }
                finally
                {
                    // Closes the decoder stream over the input on success and failure alike.
                    if (input != null)
                    {
                        input.Close();
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("An unhandled exception occured while checking the signature. Exception message: " + e.Message);
            }
        }


        /// <summary>
        /// Reads the rest of the stream as text, detecting a byte order mark and otherwise using
        /// UTF-8; disposing the reader also closes inputStream, so it cannot be reused afterwards.
        /// </summary>
        public string GetString(Stream inputStream)
        {
            try
            {
                using (StreamReader reader = new StreamReader(inputStream))
                {
                    var result = reader.ReadToEnd();

                    return result;
                }
            }
            catch (Exception e)
            {
                throw new Exception("Unable to get string from stream. Exception message: " + e.Message);
            }
        }


        /// <summary>
        /// Returns from inside the loop on its first pass, so only the first key ring in keyIn is
        /// searched. The result is that ring's master key if it can sign, or null when it cannot or
        /// keyIn holds no rings.
        /// </summary>
        private static PgpSecretKey GetSecretKey(Stream keyIn)
        {
            try
            {
                using (Stream inputStream = PgpUtilities.GetDecoderStream(keyIn))
                {
                    PgpSecretKeyRingBundle pgpSec = new PgpSecretKeyRingBundle(inputStream);

                    var pgpSecretKeyRingList = pgpSec.GetKeyRings().Cast<PgpSecretKeyRing>().ToList();

                    foreach (var pgpSecretKeyRing in pgpSecretKeyRingList)
                    {
                        var pgpSecretKeyList = pgpSecretKeyRing.GetSecretKeys().Cast<PgpSecretKey>().ToList();

                        // FirstOrDefault yields null when no key is both the master key and a
                        // signing key.
                        var pgpSecretKey = pgpSecretKeyRing.GetSecretKeys().Cast<PgpSecretKey>().Where(x => x.IsMasterKey).Where(x => x.IsSigningKey).Where(x => x != null).FirstOrDefault();

                        return pgpSecretKey;
                    }
                }

                return null;
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to retrieve secret key from stream. Error message: " + ex.Message);
            }
        }

        /// <summary>
        /// Tries each key ring in turn, taking its master signing key and unlocking it with
        /// passphrase, and returns the first private key obtained; null means no ring gave one. A
        /// passphrase that does not match makes ExtractPrivateKey throw, and the catch below
        /// rewraps that error.
        /// </summary>
        private static PgpPrivateKey GetPrivateKey(Stream keyIn, string passphrase)
        {
            try
            {
                using (Stream sinputStream = PgpUtilities.GetDecoderStream(keyIn))
                {
                    PgpSecretKeyRingBundle pgpSecRing = new PgpSecretKeyRingBundle(sinputStream);

                    var pgpSecretKeyRingList = pgpSecRing.GetKeyRings().Cast<PgpSecretKeyRing>().ToList();

                    foreach (PgpSecretKeyRing kRing in pgpSecretKeyRingList)
                    {
                        PgpSecretKey pgpKey = kRing.GetSecretKeys().Cast<PgpSecretKey>().Where(x => x.IsMasterKey).Where(x => x.IsSigningKey).Where(x => x != null).FirstOrDefault();

                        PgpPrivateKey privateKey = pgpKey.ExtractPrivateKey(passphrase.ToCharArray());

                        if (privateKey != null)
                        {
                            return privateKey;
                        }
                    }
                }
                
                return null;
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to retrieve private key from stream. Error message: " + ex.Message);
            }
        }
    }
}
