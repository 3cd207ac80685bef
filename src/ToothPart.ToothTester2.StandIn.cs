// Stand-in for the missing pieces of the certificate checks ToothTester2 (ToothPart.10.2.cs, ToothPart.11.cs) and ToothTester1
// (ToothPartFileFormat.cs): the nested types and members they use that are declared nowhere in the tree, under the names they use.
// Nothing here parses, decodes or verifies: reading yields no signature and every check answers false, so both Test methods refuse
// (false, or null when the file cannot be read).
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace EvreNor;

public partial class ToothPart
{
    private static partial class ToothTester1
    {
        private static bool Grxujr(string fileName, byte[] publicKey) => false;

        /// <summary>
        /// Follow-up of a failed check; nothing to do in the stand-in.
        /// </summary>
        private static void Hafm(string fileName)
        {
        }
    }

    private static partial class ToothTester2
    {
        /// <summary>
        /// Hidden strings are not decoded here.
        /// </summary>
        private static string X(string encoded, int key) => null;

        private static bool Bmsmqxry(Akcsukswv4.Bnie.Yaqmg signedData, byte[] digest, HashAlgorithm hashAlgorithm, List<Akcsukswv4.Bltyz> certificates) => false;

        private static bool Jtmippp6(string issuer, byte[] serialNumber, Akcsukswv4.Certificate certificate) => false;

        /// <summary>
        /// Follow-up of a failed check; nothing to do in the stand-in.
        /// </summary>
        private static void Uismmczc(string fileName)
        {
        }

        /// <summary>
        /// Reads until length bytes are read or the stream ends; returns the count read.
        /// </summary>
        internal static int ReadBytes(Stream stream, byte[] buffer, int offset, int length)
        {
            int total = 0;
            while (total < length)
            {
                int read = stream.Read(buffer, offset + total, length - total);
                if (read <= 0)
                    break;
                total += read;
            }
            return total;
        }

        private sealed class Vjoui
        {
            private Stream _stream;

            internal Vjoui(Stream stream) => _stream = stream;

            /// <summary>
            /// No embedded signature is read.
            /// </summary>
            internal byte[] Cvkj() => null;

            internal byte[] Lmaoygyf9(HashAlgorithm hashAlgorithm) => null;

            internal void Hzkyzecor2()
            {
                _stream?.Dispose();
                _stream = null;
            }
        }

        private static partial class Akcsukswv4
        {
            internal static class Bnie
            {
                internal sealed class Nxxnqcl
                {
                    internal Nxxnqcl(byte[] content)
                    {
                    }

                    internal string Bfmpbg { get; }
                    internal Dimqyg Nkars5 { get; }
                }

                internal sealed class Yaqmg
                {
                    internal Yaqmg(Dimqyg content)
                    {
                    }

                    internal Nxxnqcl Fwjjf0 { get; }
                    internal List<Bltyz> Ninxg { get; } = new List<Bltyz>();
                    internal Aqyxdadrf3Part Aqyxdadrf3 { get; } = new Aqyxdadrf3Part();

                    internal sealed class Aqyxdadrf3Part
                    {
                        internal ArrayList Cxpnnc4 { get; } = new ArrayList();
                        internal byte[] Ydvtt7 { get; }
                        internal string Ptcayvui { get; }
                        internal byte[] Igyhezcv8 { get; }
                    }
                }
            }

            internal sealed class Bltyz
            {
            }

            internal static class Pxqpxfu0
            {
                internal static string Huwkyvkrq7(Dimqyg node) => null;
            }

            internal sealed class Tlyc
            {
                internal void Pqnbr()
                {
                }

                internal void Pvit8(List<Certificate> certificates)
                {
                }

                internal bool Bpjopua7(Certificate certificate) => false;
            }

            internal sealed partial class Dimqyg
            {
                private readonly ArrayList RF9476 = new ArrayList();

                /// <summary>
                /// Nothing is parsed: the node stays empty (tag 0, no content).
                /// </summary>
                internal Dimqyg(byte[] data)
                {
                }

                internal Dimqyg(byte tag) => Nwnml = tag;

                internal byte Nwnml { get; }
                internal byte[] Gbiq { get; } = new byte[0];
                internal int Bxtaazrnb9 => Gbiq.Length;
                internal int Iszvvdpjd => RF9476.Count;

                internal bool Quuv(byte[] other) => false;

                internal Dimqyg Usuqqthhp4(int index, int tag) => null;

                internal byte[] Eexrbylg6() => new byte[0];

                internal void Tyaaz(Dimqyg child) => RF9476.Add(child);
            }

            internal sealed partial class Tqodmutlh7
            {
                private static void Wphlyhz(StringBuilder builder, Dimqyg component)
                {
                }
            }
        }
    }
}
