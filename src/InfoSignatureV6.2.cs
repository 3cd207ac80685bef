/*
 * Creates and checks an RSA signature for an implant library entry, stored as Base64 on the
 * entry's InfoSignatureV6 property. The signed data is a SHA-512 hash over the ASCII text of the
 * values the base class picks for signing, and the keys are embedded resources read as raw bytes
 * and imported as CNG generic blobs. Both CreateSignature and VerifySignature call CreateHash, so
 * verification holds only while those values still produce the signed bytes.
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
    public class InfoSignatureV6 : InfoSignatureWithPublicPrivateKey
    {
        public InfoSignatureV6(ImplantLibraryEntry library)
            : base(library)
        { }

        public override uint Version
        {
            get { return 6; }
        }

        public override string Signature
        {
            get { return Library.InfoSignatureV6; }
            set { Library.InfoSignatureV6 = value; }
        }

        protected override string PublicResourceName
        {
            // Derived from the runtime type name, giving InfoSignatureV6Public.bin for this class;
            // a subclass would look up a resource under its own name.
            get { return this.GetType().Name + "Public" + ".bin"; }
        }

        protected override string PrivateResourceName
        {
            get { return this.GetType().Name + "PublicPrivate" + ".bin"; }  
        }

        protected override object ConvertFromManifestResourceStream(Stream stream)
        {
            // Reads the full resource into a byte array, matching the byte[] casts applied to
            // PrivateKey and PublicKey further down.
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
                        // Signs the hash directly with PSS padding, so the SHA-512 named here must
                        // agree with the algorithm in CreateHash.
                        byte[] sig = rsaPrivateKey.SignHash(hash, HashAlgorithmName.SHA512, RSASignaturePadding.Pss);
                        return Convert.ToBase64String(sig, 0, sig.Length);
                    }
                }
            }
            catch (Exception) // e.g., file access error.
            {
                // Every failure, including a missing or unreadable key, returns null and throws
                // nothing.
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
                            // Each value's string is written with no delimiter, and non-ASCII
                            // characters become '?'.
                            var bytes = asciiEncoding.GetBytes(ObjectToString(value));
                            stream.Write(bytes, 0, bytes.Length);
                        }
                        // After the writes the position sits at the end; ComputeHash starts at the
                        // current position, so skipping this rewind would hash zero bytes.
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
                // An entry with no stored signature is simply unverified.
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
                            // Malformed Base64 is treated as a failed verification.
                            return false;
                        }
                    }
                }
            }
            catch (Exception) // e.g., if resource is not present.
            {
            }
            // Reached whenever the outer catch absorbs an exception, for example from importing
            // the public key.
            return false;
        }
    }
}
