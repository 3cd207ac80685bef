/*
 * Signs and checks an implant library entry with RSA-PSS over a SHA-512 hash of the entry's
 * selected member values, and keeps the Base64 signature in the entry's version 5 slot. CreateHash
 * builds the digest that CreateSignature and VerifySignature both hand to the key, so a signature
 * verifies only while the included members keep their values. Key blobs come from embedded
 * resources named after the runtime type and are read into byte arrays.
 */
using DentalConfig.Utils.Benchmarks;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace EvreNor
{
    public class InfoSignatureV5 : InfoSignatureWithPublicPrivateKey
    {
        #region constructors

        public InfoSignatureV5( ImplantLibraryEntry library )
            : base( library )
        {
        }

        #endregion constructors

        #region public properties

        public override uint Version { get { return 5; } }

        public override string Signature
        {
            get { return Library.InfoSignatureV5; }
            set { Library.InfoSignatureV5 = value; }
        }

        /// <summary>
        /// GetType() returns the runtime type, so a subclass would look for resources under its own
        /// name rather than this class's.
        /// </summary>
        protected override string PublicResourceName { get { return GetType().Name + "Public.bin"; } }

        protected override string PrivateResourceName { get { return GetType().Name + "PublicPrivate.bin"; } }

        /// <summary>
        /// Returns the resource's bytes as a byte[], which is the type the methods below expect
        /// when they cast PrivateKey and PublicKey for CngKey.Import.
        /// </summary>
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

        public override string CreateSignature()
        {
            // Any failure, such as a missing or unreadable key blob, makes this return null
            // instead of throwing.
            try
            {
#pragma warning disable CA1416 // this is windows only code
                using ( CngKey key = CngKey.Import( PrivateKey as byte[], CngKeyBlobFormat.GenericPrivateBlob ) )
                using ( RSA privateKey = new RSACng( key ) )
                {
                    // PSS padding is randomized, so signing the same hash twice gives different
                    // strings, and both of them still verify.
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
            using ( BenchmarkToken bt = new BenchmarkToken( GetType()?.ToString() + ".CreateHash(" + Library?.ToString() + ")" ) )
            {
                using ( MemoryStream memStream = new MemoryStream() )
                {
                    using ( SHA512 hasher = SHA512.Create() )
                    {
                        Encoding enc = new ASCIIEncoding();
                        // Member strings are written back to back as ASCII, and characters outside
                        // ASCII become '?'; for example, members "12" and "AB" add the bytes 31 32
                        // 41 42 (hex).
                        foreach ( object member in GetMemberValuesToIncludeInSignature() )
                        {
                            byte[] bytes = enc.GetBytes( ObjectToString( member ) );
                            memStream.Write( bytes, 0, bytes.Length );
                        }

                        // ComputeHash reads from the current position, so without this rewind it
                        // would hash an empty remainder.
                        memStream.Seek( 0, SeekOrigin.Begin );
                        enabledStrHash = hasher.ComputeHash( memStream );
                    }
                }
            }
            return enabledStrHash;
        }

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
                    catch ( System.FormatException )
                    {
                        return false;
                    }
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
