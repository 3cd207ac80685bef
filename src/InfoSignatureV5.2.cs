/*
 * Signs and verifies an implant library entry with RSA over a SHA-512 hash of ASCII text built
 * from the values the base class selects for signing, keeping the Base64 signature on the entry's
 * InfoSignatureV5 property. Keys come from embedded resources, read as raw bytes and imported as
 * CNG generic blobs. CreateSignature and VerifySignature both go through CreateHash, so a check
 * passes only while those member values still yield the bytes that were signed.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.Utils;
using DentalConfig.Utils.Benchmarks;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace EvreNor
{
    public class InfoSignatureV5 : InfoSignatureWithPublicPrivateKey
    {
        public InfoSignatureV5(ImplantLibraryEntry library)
            : base(library)
        { }

        public override uint Version
        {
            get { return 5; }
        }

        public override string Signature
        {
            get { return Library.InfoSignatureV5; }
            set { Library.InfoSignatureV5 = value; }
        }

        protected override string PublicResourceName
        {
            // Built from the runtime type name, so for this class it is InfoSignatureV5Public.bin;
            // a derived class would be looked up under its own name.
            get { return this.GetType().Name + "Public" + ".bin"; }
        }

        protected override string PrivateResourceName
        {
            get { return this.GetType().Name + "PublicPrivate" + ".bin"; }  
        }

        protected override object ConvertFromManifestResourceStream(Stream stream)
        {
            // Copies the whole resource into a byte array, the type that CreateSignature and
            // VerifySignature cast the keys to before importing them.
            using (MemoryStream ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                return ms.ToArray();
            }
        }

        public override string CreateSignature()
        {
            try
            {
                using (var privateKey = CngKey.Import(((byte[])PrivateKey), CngKeyBlobFormat.GenericPrivateBlob))
                {
                    using (RSA rsaPrivateKey = new RSACng(privateKey))
                    {
                        var hash = CreateHash();
                        // PSS padding over the precomputed hash; the algorithm named here has to
                        // match the SHA-512 that CreateHash uses.
                        byte[] sig = rsaPrivateKey.SignHash(hash, HashAlgorithmName.SHA512, RSASignaturePadding.Pss);
                        return Convert.ToBase64String(sig, 0, sig.Length);
                    }
                }
            }
            catch (Exception) // e.g., file access error.
            {
                // Any failure, from key import to signing, yields null instead of an exception.
                return null;
            }
        }

        public override byte[] CreateHash()
        {
            byte[] hash = null;
            using (var token = new BenchmarkToken(this.GetType()?.ToString() + ".CreateHash(" + Library?.ToString() + ")"))
            {
                using (var stream = new MemoryStream())
                {
                    using (SHA512 shaM = SHA512.Create())
                    {
                        var asciiEncoding = new ASCIIEncoding();
                        foreach (var value in GetMemberValuesToIncludeInSignature())
                        {
                            // Strings are appended back to back with no separator, and characters
                            // outside ASCII are encoded as '?'.
                            var bytes = asciiEncoding.GetBytes(ObjectToString(value));
                            stream.Write(bytes, 0, bytes.Length);
                        }
                        // Writing leaves the position at the end and ComputeHash reads from the
                        // current position, so without this rewind every hash would be that of
                        // empty input.
                        stream.Seek(0, SeekOrigin.Begin);
                        hash = shaM.ComputeHash(stream);
                    }
                }
            }
            return hash;
        }

        public override bool VerifySignature()
        {
            try
            {
                var signature = Signature;
                if (signature == null) { return false; }

                using (var publicKey = CngKey.Import(((byte[])PublicKey), CngKeyBlobFormat.GenericPublicBlob))
                {
                    using (RSA rsaPublicKey = new RSACng(publicKey))
                    {
                        try
                        {
                            var signatureByteArray = Convert.FromBase64String(signature);
                            return rsaPublicKey.VerifyHash(CreateHash(), signatureByteArray, HashAlgorithmName.SHA512, RSASignaturePadding.Pss);
                        }
                        catch (FormatException)
                        {
                            // Text that is not valid Base64 counts as a failed check rather than
                            // an error.
                            return false;
                        }
                    }
                }
            }
            catch (Exception) // e.g., if resource is not present.
            {
            }
            // Reached when the outer catch swallows a failure such as a key that cannot be
            // imported.
            return false;
        }
    }
}
