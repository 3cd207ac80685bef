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

                        string separator = X("", 20122);
                        builder.Append(separator);

                        builder.Append(second.ToString(System.Globalization.CultureInfo.InvariantCulture));

                        ulong value = 0;

                        first = 1;

                        for (; first < bytes.Length; first++)
                        {
                            value = (value << 7) | (byte) (bytes[first] & 127);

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

                        return new Dimqyg(
                        System.Security.Cryptography.CryptoConfig.EncodeOID(oid));
                    }
                }
            }
        }
    }

}
