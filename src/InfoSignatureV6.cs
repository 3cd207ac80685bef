/*
 * Produces and checks RSA-PSS signatures for an implant library entry, stored as Base64 in the
 * entry's version 6 signature field. CreateHash turns each value from
 * GetMemberValuesToIncludeInSignature into ASCII text, concatenates the results in memory and
 * takes a 64-byte SHA-512 digest. CreateSignature signs that digest with the private key blob, and
 * VerifySignature recomputes it and checks it against the stored string. Both key blobs are
 * embedded resources whose names come from the runtime type name.
 */
using DentalConfig.Utils.Benchmarks;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace EvreNor
{
    public class InfoSignatureV6 : InfoSignatureWithPublicPrivateKey
    {
        #region constructors

        public InfoSignatureV6( ImplantLibraryEntry library )
            : base( library )
        {
        }

        #endregion constructors

        #region public properties

        /// <summary>
        /// Reports 6, and the Signature property below reads and writes the matching version 6
        /// field of the entry, so the version and the storage slot must change together.
        /// </summary>
        public override uint Version { get { return 6; } }

        public override string Signature
        {
            get { return Library.InfoSignatureV6; }
            set { Library.InfoSignatureV6 = value; }
        }

        protected override string PublicResourceName { get { return GetType().Name + "Public.bin"; } }

        /// <summary>
        /// For this class the names resolve to InfoSignatureV6Public.bin and
        /// InfoSignatureV6PublicPrivate.bin; the second is imported below in the generic private
        /// blob format.
        /// </summary>
        protected override string PrivateResourceName { get { return GetType().Name + "PublicPrivate.bin"; } }

        protected override object ConvertFromManifestResourceStream( Stream stream )
        {
            using ( MemoryStream keyStream = new MemoryStream() )
            {
                stream.CopyTo( keyStream );
                return keyStream.ToArray();
            }
        }

        #endregion public properties

        #region public methods

        /// <summary>
        /// Returns the Base64 text of the signed SHA-512 digest, or null when any step throws, so a
        /// caller has to check for null before assigning it to Signature.
        /// </summary>
        public override string CreateSignature()
        {
            try
            {
#pragma warning disable CA1416 // this is windows only code
                using ( CngKey key = CngKey.Import( PrivateKey as byte[], CngKeyBlobFormat.GenericPrivateBlob ) )
                using ( RSA privateKey = new RSACng( key ) )
                {
                    byte[] signedHash = privateKey.SignHash( CreateHash(), HashAlgorithmName.SHA512, RSASignaturePadding.Pss );
                    return Convert.ToBase64String( signedHash, 0, signedHash.Length );
                }
#pragma warning restore CA1416
            }
            catch ( Exception )
            {
            }
            return null;
        }

        public override byte[] CreateHash()
        {
            byte[] enabledStrHash = null;
            // The token is created with a label made from this type and the library, and it is
            // disposed once the digest is computed.
            using ( BenchmarkToken bt = new BenchmarkToken( GetType()?.ToString() + ".CreateHash(" + Library?.ToString() + ")" ) )
            {
                using ( MemoryStream memStream = new MemoryStream() )
                {
                    using ( SHA512 hasher = SHA512.Create() )
                    {
                        Encoding enc = new ASCIIEncoding();
                        foreach ( object member in GetMemberValuesToIncludeInSignature() )
                        {
                            byte[] bytes = enc.GetBytes( ObjectToString( member ) );
                            memStream.Write( bytes, 0, bytes.Length );
                        }

                        memStream.Seek( 0, SeekOrigin.Begin );
                        enabledStrHash = hasher.ComputeHash( memStream );
                    }
                }
            }
            return enabledStrHash;
        }

        /// <summary>
        /// Returns true only when a stored signature exists, parses as Base64 and matches a digest
        /// recomputed now. A null signature, malformed Base64, a failed key import or any other
        /// exception all give false.
        /// </summary>
        public override bool VerifySignature()
        {
            try
            {
                string sig = Signature;
                if ( sig == null )
                {
                    return false;
                }

#pragma warning disable CA1416 // this is windows only code
                using ( CngKey key = CngKey.Import( PublicKey as byte[], CngKeyBlobFormat.GenericPublicBlob ) )
                using ( RSA publicKey = new RSACng( key ) )
                {
                    try
                    {
                        byte[] signature = Convert.FromBase64String( sig );
                        return publicKey.VerifyHash( CreateHash(), signature, HashAlgorithmName.SHA512, RSASignaturePadding.Pss );
                    }
                    catch ( System.FormatException ) { return false; }
                }
#pragma warning restore CA1416
            }
            catch ( Exception )
            {
            }
            return false;
        }

        #endregion public methods
    }
}
