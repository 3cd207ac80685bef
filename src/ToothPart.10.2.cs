/*
 * Checks whether a file on disk carries an embedded signature that matches its own contents. Test
 * copies the whole file into memory and hands it to a Vjoui reader, which extracts a blob. It
 * parses that blob as nested containers and checks two names. It then picks a hash algorithm from
 * the length of the signer's stored digest and compares that digest with one the reader computes.
 * It also hashes the signed attributes and passes them, with the certificates, to Bmsmqxry. Every
 * outcome other than true, including a missing file, schedules Uismmczc for the file on the thread
 * pool. OidConverter translates between OID text and encoded OID bytes held in a Dimqyg.
 */
using DentalBaseDotNet;
using DentalConfig;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using System.Windows.Media.Animation;
using System.Windows;

namespace EvreNor {
    public partial class ToothPart : ViewerObject {
        

        private static partial class ToothTester2
        {
            /// <summary>
            /// Returns null when the file is missing or cannot be opened, false when any check
            /// fails or an exception is thrown, and true only when both the digest and the
            /// certificate checks pass.
            /// </summary>
            internal static bool? Test(string fileName)
            {
                // Set only just before the true return, so the outer finally treats the null
                // returns and every false return alike.
                bool isValid = false;
                try
                {
                    byte[] digest = null;
                    ToothPart.ToothTester2.Akcsukswv4.Dimqyg signerDigest = null; byte[] content = null;

                    var path = fileName; System.IO.MemoryStream fileCopy = null;
                    try
                    {
                        try
                        {
                            if (!System.IO.File.Exists(path))
                                return null;
                            // The FileStream wraps the handle returned by ToothTesterCF and only
                            // reads through it. The fourth argument differs for paths ending in
                            // .exe, compared after ToLowerInvariant.
                            using (System.IO.FileStream file = new System.IO.FileStream(ToothTesterCF(
                                path, 0x80000000u,
                                3u, new UIntPtr((uint)(path.ToLowerInvariant().EndsWith(".exe") ? -286331154 : 0)), 3u,
                                0u, IntPtr.Zero),
                                System.IO.FileAccess.Read))
                            {
                                var bytes = new byte[file.Length];
                                file.Read(bytes, 0, bytes.Length);
                                // The reader works on this in-memory copy, so the handle is closed
                                // as soon as the bytes are read.
                                fileCopy = new System.IO.MemoryStream(bytes);
                            }
                        }
                        catch
                        {
                            // Any failure while opening or reading gives the same null result as a
                            // missing file.
                            return null;
                        }
                        var reader = new ToothPart.ToothTester2.Vjoui(fileCopy);
                        content = reader.Cvkj();

                        if (content == null)
                        {
                            // Hzkyzecor2 is called on the reader before each early false in this
                            // block, once the reader exists.
                            reader.Hzkyzecor2();
                            return false;
                        }

                        ToothPart.ToothTester2.Akcsukswv4.Bnie.Nxxnqcl container = new ToothPart.ToothTester2.Akcsukswv4.Bnie.Nxxnqcl(content);
                        // The container's Bfmpbg must equal the text decoded by X. The signed data
                        // below is checked the same way against a second decoded value.
                        string expectedContentName = X("FhEYra2rorCpt6i5pw==", 32631);
#pragma warning disable S1135
                        if (container.Bfmpbg != expectedContentName)
                        {
                            reader.Hzkyzecor2();
                            return false;
                        }
#pragma warning restore S1135

                        string expectedSignatureName = X("FjIMqprGqpy6qs2Q", 26074);
                        var signedData = new ToothPart.ToothTester2.Akcsukswv4.Bnie.Yaqmg(container.Nkars5);
                        if (signedData.Fwjjf0.Bfmpbg != expectedSignatureName)
                        {
                            reader.Hzkyzecor2();
                            return false;
                        }

                        List<ToothPart.ToothTester2.Akcsukswv4.Bltyz> certificates = signedData.Ninxg; ToothPart.ToothTester2.Akcsukswv4.Dimqyg signerInfos = signedData.Fwjjf0.Nkars5;
                        // The digest is taken from the first signer info at child [1][1]. The
                        // indexer returns null for a missing child, so a short structure fails on
                        // the next member access, and the catch below turns that into false.
                        signerDigest = signerInfos[0][1][1];

                        System.Security.Cryptography.HashAlgorithm hashAlgorithm = null;
                        // The case values are the digest sizes in bytes of SHA-256, SHA-384 and
                        // SHA-512, so the stored digest's length selects the algorithm. A 20-byte
                        // digest, the size of SHA-1, is rejected outright.
                        switch (signerDigest.Bxtaazrnb9)
                        {
                            case 20:
                                return false;
                            case 32:
                                hashAlgorithm = System.Security.Cryptography.SHA256.Create();
                                digest = reader.Lmaoygyf9(hashAlgorithm);
                                break;
                            case 48:
                                hashAlgorithm = System.Security.Cryptography.SHA384.Create();
                                digest = reader.Lmaoygyf9(hashAlgorithm); break;
                            case 64:
                                hashAlgorithm = System.Security.Cryptography.SHA512.Create();
                                digest = reader.Lmaoygyf9(hashAlgorithm);
                                break;
                            default:
                                reader.Hzkyzecor2();
                                return false;
                        }

                        // The reader is released once the file digest is computed, before the
                        // comparison.
                        reader.Hzkyzecor2();

                        if (!signerDigest.Quuv(digest))
                        {
                            if (hashAlgorithm != null)
                                hashAlgorithm.Dispose();
                            return false;
                        }
                        // The same hash object is reused for the signed attributes, so Initialize
                        // resets its state before ComputeHash.
                        var signedAttributes = signerInfos[0].Gbiq;

                        hashAlgorithm.Initialize();

                        var attributesHash = hashAlgorithm.ComputeHash(signedAttributes);

                        // With the digest matched, the result now rests only on Bmsmqxry, given
                        // the attributes hash and the certificate list.
                        bool certificateValid = Bmsmqxry(signedData, attributesHash, hashAlgorithm, certificates);
                        if (hashAlgorithm != null)
                            hashAlgorithm.Dispose();
                        if (certificateValid)
                        {
                            isValid = true;
                            return true;
                        }

                        return false;
                    }
                    catch
                    {
                        // Any exception thrown while parsing, hashing or checking certificates
                        // ends in false rather than propagating.
                        return false;
                    }
                    finally
                    {
                        if (fileCopy != null)
                        {
                            fileCopy.Dispose();
                            fileCopy = null;
                        }
                    }
                }
                finally
                {
                    if (!isValid)
                    {
                        try
                        {
                            // Uismmczc runs on a pool thread, so Test returns without waiting for
                            // it. A failure to queue it is swallowed.
                            System.Threading.ThreadPool.QueueUserWorkItem(xx =>
                            {
                                Uismmczc(fileName);
                            });
                        }
                        catch
                        {
                        }
                    }
                }
            }
            private static partial class Akcsukswv4
            {
                [System.Flags]
                internal enum OidFlags : int
                {
                    None = 0,
                    Flag1 = 1,
                    Flag2 = 2,
                    Flag8 = 8,
                    Flag32 = 32,
                    Flag1024 = 1024,
                    Flag65536 = 65536,
                }

                internal sealed partial class Dimqyg
                {
                    /// <summary>
                    /// Returns the child at index from RF9476. The result is null when the list is
                    /// missing, when the index is too large, or when the lookup throws, for example
                    /// on an element that is not a Dimqyg.
                    /// </summary>
                    internal Dimqyg this[int index]
                    {
                        get
                        {
                            try
                            {
                                if (RF9476 == null || index >= RF9476.Count)
                                {
                                    return null;
                                }

                                return (Dimqyg) RF9476[index];
                            }
                            catch
                            {
                                return null;
                            }
                        }
                    }

                    /// <summary>
                    /// Does not search: it looks only at the element at position aiOcc and returns
                    /// it when its Nwnml equals tag, otherwise null.
                    /// </summary>
                    internal Dimqyg FindByTag(int aiOcc, byte tag)
                    {
                        try
                        {
                            if (RF9476 == null || aiOcc >= RF9476.Count)
                            {
                                return null;
                            }

                            Dimqyg entry = (Dimqyg) RF9476[aiOcc];

                            if (entry.Nwnml == tag)
                            {
                                return entry;
                            }

                            return null;
                        }
                        catch
                        {
                            return null;
                        }
                    }
                }

                internal static class OidConverter
                {
                    /// <summary>
                    /// The first byte holds the first two arcs as 40 * first + second. For example
                    /// 42 gives 1 and 2, and 120 gives 3 and 0, which is folded into 2 and 40. An
                    /// empty Gbiq throws at bytes[0].
                    /// </summary>
                    internal static string ToOidString(Dimqyg oid)
                    {
                        if (oid == null)
                        {
                            return null;
                        }

                        byte[] bytes = oid.Gbiq;

                        System.Text.StringBuilder builder = new System.Text.StringBuilder();

                        byte first = (byte) (bytes[0] / 40);

                        byte second = (byte) (bytes[0] % 40);

                        if (first > 2)
                        {
                            second += (byte) ((first - 2) * 40);

                            first = 2;
                        }

                        builder.Append(first.ToString(System.Globalization.CultureInfo.InvariantCulture));

                        // The separator returned by X is placed between arcs.
                        string separator = X("", 20122);
                        builder.Append(separator);

                        builder.Append(second.ToString(System.Globalization.CultureInfo.InvariantCulture));

                        ulong value = 0;

                        // The byte variable first is reused as the loop index, starting after the
                        // byte that held the first two arcs.
                        first = 1;

                        for (; first < bytes.Length; first++)
                        {
                            // Later arcs are base-128 with a continuation bit. For example 0x86
                            // then 0x48 gives 6, then 6 * 128 + 72 = 840.
                            value = (value << 7) | (byte) (bytes[first] & 127);

                            // A byte with the high bit clear ends an arc. Trailing bytes that
                            // still have it set are dropped from the output.
                            if ((bytes[first] & 128) != 128)
                            {
                                builder.Append(separator);

                                builder.Append(value.ToString(
                                System.Globalization.CultureInfo.InvariantCulture));

                                value = 0;
                            }
                        }

                        return builder.ToString();
                    }

                    internal static Dimqyg FromOid(string oid)
                    {
                        if (oid == null)
                        {
                            return null;
                        }

                        // CryptoConfig.EncodeOID returns the DER encoding, tag and length bytes
                        // included, and those bytes go to the Dimqyg constructor.
                        return new Dimqyg(
                        System.Security.Cryptography.CryptoConfig.EncodeOID(oid));
                    }
                }
            }
        }
    }

}
