/*
 * Checks a signed PE image against a list of certificates. PeImageReader reads the first 4096
 * bytes, finds the PE header and the certificate table directory entry, and returns the
 * certificate table's contents without its 8-byte header. It also hashes the image while leaving
 * out the checksum, that directory entry and the table itself. VerifySignedData requires the
 * signer's attributes to carry an expected content type and a digest equal to a supplied one, then
 * needs an RSA signature over those attributes from an accepted certificate and a passing chain
 * check. Certificate parses DER certificates, Tqodmutlh7 formats their names, and DecodeString
 * supplies constant strings.
 */
using System;
using System.Text;
using System.IO;
using System.Collections.Generic;
using DentalBaseDotNet;

namespace EvreNor
{
	public partial class ToothPart:ViewerObject
	{
		private static partial class ToothTester2
		{
			/// <summary>
			/// Returns true only when the attributes, the signature and the chain check all pass
			/// for one certificate; any failed step returns false rather than throwing.
			/// </summary>
			private static bool VerifySignedData(ToothPart.ToothTester2.Akcsukswv4.Bnie.Yaqmg signedData, byte[] expectedDigest, System.Security.Cryptography.HashAlgorithm hashAlgorithm, System.Collections.Generic.List<ToothPart.ToothTester2.Akcsukswv4.Certificate> certificates)
			{
				// The three filters are optional: a null, empty or whitespace value disables the
				// subject, public key or issuer comparison below.
				string expectedSubject = DecodeString("", 6752);
				string expectedPublicKey = DecodeString("", 2198);
				string expectedIssuer = DecodeString("", 30861);
				string contentType = null;
				// Only the first content-type attribute and the first message-digest attribute are
				// kept; later duplicates are ignored.
				ToothPart.ToothTester2.Akcsukswv4.Dimqyg messageDigest = null;
				{
					string expectedContentType, hashOid;
					ToothPart.ToothTester2.Akcsukswv4.Dimqyg attributeSet;
					byte[] attributesHash, encryptedDigest;
					string signerIssuer;
					byte[] signerSerial;
					// Each attribute is a node whose child 0 holds the attribute OID and child 1
					// the set of values; only the first value is read.
					for (int index = 0; index < signedData.Aqyxdadrf3.Cxpnnc4.Count; index++)
					{
						ToothPart.ToothTester2.Akcsukswv4.Dimqyg attribute = (ToothPart.ToothTester2.Akcsukswv4.Dimqyg)signedData.Aqyxdadrf3.Cxpnnc4[index];
						string attributeOid = ToothPart.ToothTester2.Akcsukswv4.Pxqpxfu0.Huwkyvkrq7(attribute[0]);
						if (attributeOid == DecodeString("", 13686))
						{
							if (string.IsNullOrEmpty(contentType))
							{
								contentType = ToothPart.ToothTester2.Akcsukswv4.Pxqpxfu0.Huwkyvkrq7(attribute[1][0]);
							}
						}
						else if (attributeOid == DecodeString("", 28782) && messageDigest == null)
						{
							messageDigest = attribute[1][0];
						}
					}
					// A missing content-type attribute leaves contentType null, which differs from
					// the decoded constant, so verification fails.
					expectedContentType = DecodeString("", 9336);
					if (contentType != expectedContentType)
					{
						{
							return false;
						}
					}
					if (messageDigest == null)
					{
						{
							return false;
						}
					}
					// The supplied digest must match the message-digest attribute; the signature
					// below then ties that digest to a certificate.
					if (!messageDigest.Quuv(expectedDigest))
					{
						{
							return false;
						}
					}
					// The hash object's ToString gives its type name, so a nested name such as
					// "System.Security.Cryptography.SHA256+Implementation" becomes
					// "System.Security.Cryptography.SHA256Managed", a name CryptoConfig can map to
					// an OID for VerifyHash.
					hashOid = System.Security.Cryptography.CryptoConfig.MapNameToOID(hashAlgorithm.ToString().Replace("+Implementation", "Managed"));
					// The attributes are rebuilt under tag 49 (0x31, a DER SET), because CMS signs
					// the encoding of the signed attributes as a SET, not under the tag they carry
					// in the message.
					attributeSet = new ToothPart.ToothTester2.Akcsukswv4.Dimqyg((byte)49);
					foreach (ToothPart.ToothTester2.Akcsukswv4.Dimqyg item in signedData.Aqyxdadrf3.Cxpnnc4)
					{
						attributeSet.Tyaaz(item);
					}
					// Resets the hash object so the result covers only the encoded attribute set,
					// whatever the object was used for earlier.
					hashAlgorithm.Initialize();
					attributesHash = hashAlgorithm.ComputeHash(attributeSet.Eexrbylg6());
					encryptedDigest = signedData.Aqyxdadrf3.Ydvtt7;
					signerIssuer = signedData.Aqyxdadrf3.Ptcayvui;
					signerSerial = signedData.Aqyxdadrf3.Igyhezcv8;
					// Certificates are tried in list order, and the first one that passes the
					// filters and verifies the signature decides the result through the chain
					// check; later certificates are not tried.
					foreach (ToothPart.ToothTester2.Akcsukswv4.Certificate certificate in certificates)
					{
						byte[] publicKey = certificate.PublicKey;
						if (string.IsNullOrWhiteSpace(expectedSubject) || string.Equals(certificate.SubjectName, expectedSubject))
						{
							if (string.IsNullOrWhiteSpace(expectedIssuer) || string.Equals(certificate.IssuerName, expectedIssuer))
							{
								bool matches = false;
								// With no expected key, a certificate is accepted on the Jtmippp6
								// check of the signer's issuer and serial alone; otherwise its key
								// must also match the expected string.
								if (string.IsNullOrWhiteSpace(expectedPublicKey))
								{
									if (Jtmippp6(signerIssuer, signerSerial, certificate))
									{
										matches = true;
									}
								}
								else
								{
									// Formats the key as uppercase hex without dashes, e.g. bytes
									// 0x0A 0xFF give "0AFF", so the expected value must use that
									// form.
									string publicKeyHex = BitConverter.ToString(publicKey).Replace("-", string.Empty);
									if (string.Equals(expectedPublicKey, publicKeyHex) && Jtmippp6(signerIssuer, signerSerial, certificate))
									{
										matches = true;
									}
								}
								// Besides the signature check, the key blob must be longer than
								// one eighth of the signature length, e.g. a 270-byte key against
								// a 256-byte signature (256 >> 3 = 32) passes. The cast throws if
								// RsaKey holds another RSA type, and a null RsaKey throws as well.
								if (matches && publicKey.Length > encryptedDigest.Length >> 3 && ((System.Security.Cryptography.RSACryptoServiceProvider)certificate.RsaKey).VerifyHash(attributesHash, hashOid, encryptedDigest))
								{
									// A fresh Tlyc is prepared, given the full certificate list,
									// and asked about the signing certificate; its answer becomes
									// the method's result.
									ToothPart.ToothTester2.Akcsukswv4.Tlyc chain = new ToothPart.ToothTester2.Akcsukswv4.Tlyc();
									chain.Pqnbr();
									chain.Pvit8(certificates);
									return chain.Bpjopua7(certificate);
								}
							}
						}
					}
				}
				// Reached when no certificate passes every filter and the signature check.
				return false;
			}
			/// <summary>
			/// Decodes base64 into little-endian 16-bit units, e.g. bytes 0x41 0x00 give unit
			/// 0x0041. It subtracts key from each unit modulo 65536, e.g. unit 10 with key 3 gives
			/// 7. It returns the text between the fixed start and end markers, or null when either
			/// marker is absent.
			/// </summary>
			private static string DecodeString(string encoded, int key)
			{
				int shift = -key;
				byte[] bytes = Convert.FromBase64String(encoded);
				char[] chars = new char[bytes.Length / 2];
				for (int index = 0; index < chars.Length; index++)
				{
					chars[index] = (char)(((ushort)bytes[index * 2]) | (((ushort)bytes[index * 2 + 1]) << 8));
				}
				{
					char[] decoded = new char[chars.Length];
					int seed = 47007147;
					for (int position = 0; position < chars.Length; position++)
					{
						// Adding 65536 keeps the sum non-negative before the modulo, so a unit
						// smaller than key wraps around instead of going negative.
						decoded[position] = Convert.ToChar((Convert.ToInt32(chars[position]) + shift + 65535 + 1) % 65536 ^ (ushort)(65536 & seed));
						// Advances the seed by a linear congruential step masked to 31 bits, so
						// each position uses the next seed value.
						seed = seed * 1103515245 + 12345 & int.MaxValue;
					}
					{
						string text = new string(decoded);
						if (!text.StartsWith("PzWfcJRA77") || !text.EndsWith("dqLDLP83"))
						{
							{
								return null;
							}
						}
						{
							return text.Substring("PzWfcJRA77".Length, text.Length - "PzWfcJRA77".Length - "dqLDLP83".Length);
						}
					}
				}
			}
			/// <summary>
			/// Reads the PE headers once into a 4096-byte buffer and serves the certificate table
			/// and an image hash from that buffer and the stream; the reader owns the stream and
			/// disposes it in Close.
			/// </summary>
			private class PeImageReader
			{
				private byte[] buffer;
				private System.IO.Stream stream;
				/// <summary>
				/// 0 until ReadHeaders has run; 1 once it has read the buffer, even if a later
				/// header check failed, so lazy members then skip loading.
				/// </summary>
				private int state;
				/// <summary>
				/// Number of bytes read into buffer, at most 4096; ComputeImageHash may lower it to
				/// where the certificate or symbol table starts.
				/// </summary>
				private int headerLength;
				private int peHeaderOffset;
				/// <summary>
				/// File offset and size of the certificate table, read from the data directory; the
				/// size includes the 8-byte header that ReadCertificateTable skips.
				/// </summary>
				private int certificateTableOffset;
				private int certificateTableSize;
				/// <summary>
				/// PointerToSymbolTable from the COFF header, 12 bytes past the PE signature; used
				/// only when there is no certificate table.
				/// </summary>
				private int symbolTableOffset;
				private bool isPe32Plus;
				// Methods
				internal PeImageReader(System.IO.Stream fs)
				{
					stream = fs;
					state = 0;
					buffer = new byte[4096];
				}
				internal void Close()
				{
					if (stream != null)
					{
						stream.Dispose();
						stream = null;
					}
				}
				/// <summary>
				/// Loads the headers on first use and yields 0 when loading fails.
				/// </summary>
				internal int PeHeaderOffset
				{
					get
					{
						if (state < 1 && !Load())
						{
							return 0;
						}
						return peHeaderOffset;
					}
				}
				internal bool Load()
				{
					if (ReadHeaders() != 0)
					{
						return false;
					}
					return true;
				}
				/// <summary>
				/// Returns 0 on success, 1 without a stream, 2 when under 64 bytes were read, 3 for
				/// a wrong DOS signature, -1 or 4 when the PE offset lies past the buffer or the
				/// stream, and 5 for a wrong PE signature.
				/// </summary>
				internal int ReadHeaders()
				{
					if (stream == null)
					{
						return 1;
					}
					stream.Position = 0L;
					headerLength = ToothTester2.ReadBytes(stream, buffer, 0, buffer.Length);
					state = 1;
					if (headerLength < 64)
					{
						return 2;
					}
					// Compares the first two bytes with the DOS header signature; offset 60 then
					// holds the file offset of the PE signature.
					if (BitConverter.ToUInt16(buffer, 0) != 23117)
					{
						return 3;
					}
					peHeaderOffset = BitConverter.ToInt32(buffer, 60);
					if (peHeaderOffset > buffer.Length)
					{
						return -1;
					}
					if (peHeaderOffset > stream.Length)
					{
						return 4;
					}
					if (BitConverter.ToUInt32(buffer, peHeaderOffset) != 17744)
					{
						return 5;
					}
					// The optional header begins 24 bytes after the PE signature, and its magic
					// tells PE32 from PE32+, which moves the data directories.
					ushort magic = BitConverter.ToUInt16(buffer, peHeaderOffset + 24);
					{
						int pe32PlusMagic = 523;
						isPe32Plus = magic == pe32PlusMagic;
						if (isPe32Plus)
						{
							// In PE32+ the certificate table entry sits 144 bytes into the
							// optional header (24 + 144 = 168), 16 bytes later than in PE32 (24 +
							// 128 = 152).
							certificateTableOffset = BitConverter.ToInt32(buffer, peHeaderOffset + 168);
							certificateTableSize = BitConverter.ToInt32(buffer, peHeaderOffset + 168 + 4);
						}
						else
						{
							certificateTableOffset = BitConverter.ToInt32(buffer, peHeaderOffset + 152);
							certificateTableSize = BitConverter.ToInt32(buffer, peHeaderOffset + 156);
						}
						symbolTableOffset = BitConverter.ToInt32(buffer, peHeaderOffset + 12);
						return 0;
					}
				}
				/// <summary>
				/// Returns the table's contents after its 8-byte header, or null when loading fails
				/// or the table is 8 bytes or smaller; the read count is not checked.
				/// </summary>
				internal byte[] ReadCertificateTable()
				{
					if (state < 1 && !Load())
					{
						return null;
					}
					if (certificateTableSize > 8)
					{
						byte[] table = new byte[certificateTableSize - 8];
						stream.Position = (long)(certificateTableOffset + 8);
						ToothTester2.ReadBytes(stream, table, 0, table.Length);
						return table;
					}
					return null;
				}
				/// <summary>
				/// Feeds the header buffer and then the rest of the file into the caller's hash
				/// object, finalizes it and returns its Hash; returns null on a load failure or a
				/// short final read.
				/// </summary>
				internal byte[] ComputeImageHash(System.Security.Cryptography.HashAlgorithm hashAlgorithm)
				{
					if (state < 1 && !Load())
					{
						return null;
					}
					// The buffer already holds bytes 0 to headerLength, so the stream continues
					// right after them.
					stream.Position = (long)headerLength;
					long remaining;
					{
						int padding = 0;
						// The hash ends where the certificate table starts; if that lies inside
						// the buffer, the header part is cut there and nothing more is read.
						if (certificateTableOffset > 0)
						{
							if (certificateTableOffset < headerLength)
							{
								headerLength = certificateTableOffset;
								{
									remaining = 0L;
								}
							}
							else
							{
								{
									remaining = certificateTableOffset - headerLength;
								}
							}
						}
						else if (symbolTableOffset > 0)
						{
							// Zeroes the buffer's copies of PointerToSymbolTable and
							// NumberOfSymbols before hashing; the file itself is not changed.
							buffer[PeHeaderOffset + 12] = 0;
							buffer[PeHeaderOffset + 13] = 0;
							buffer[PeHeaderOffset + 14] = 0;
							buffer[PeHeaderOffset + 15] = 0;
							buffer[PeHeaderOffset + 16] = 0;
							buffer[PeHeaderOffset + 17] = 0;
							buffer[PeHeaderOffset + 18] = 0;
							buffer[PeHeaderOffset + 19] = 0;
							if (symbolTableOffset < headerLength)
							{
								headerLength = symbolTableOffset;
								{
									remaining = 0L;
								}
							}
							else
							{
								{
									remaining = symbolTableOffset - headerLength;
								}
							}
						}
						else
						{
							// With neither table, the whole file is hashed and then padded with
							// zeros to a multiple of 8, e.g. a 1027-byte file has 1027 & 7 = 3, so
							// 5 zero bytes follow.
							padding = (int)(stream.Length & 7L);
							if (padding > 0)
							{
								padding = 8 - padding;
							}
							remaining = stream.Length - headerLength;
						}
						{
							// The checksum field lies 64 bytes into the optional header (24 + 64 =
							// 88); the hash covers everything before it and then skips its 4
							// bytes.
							int offset = peHeaderOffset + 88;
							hashAlgorithm.TransformBlock(buffer, 0, offset, buffer, 0);
							offset += 4;
							if (isPe32Plus)
							{
								// Hashes up to the certificate table directory entry (pe+168 for
								// PE32+, pe+152 for PE32) and skips its 8 bytes, so offset then
								// points past that entry.
								hashAlgorithm.TransformBlock(buffer, offset, 76, buffer, offset);
								offset += 84;
							}
							else
							{
								hashAlgorithm.TransformBlock(buffer, offset, 60, buffer, offset);
								offset += 68;
							}
							// When the cut lies inside the buffer, the rest of the buffer up to
							// headerLength finishes the hash.
							if (remaining == 0L)
							{
								hashAlgorithm.TransformFinalBlock(buffer, offset, headerLength - offset);
							}
							else
							{
								hashAlgorithm.TransformBlock(buffer, offset, headerLength - offset, buffer, offset);
								// Splits the remaining length into 4096-byte blocks plus a tail,
								// e.g. 10000 gives 2 blocks and a 1808-byte tail, while 8192 gives
								// 1 block and a full 4096-byte tail, so the final transform always
								// has data.
								long blockCount = remaining >> 12;
								int lastBlockSize = (int)(remaining - (blockCount << 12));
								if (lastBlockSize == 0)
								{
									blockCount--;
									lastBlockSize = 4096;
								}
								while (blockCount-- > 0L)
								{
									ToothTester2.ReadBytes(stream, buffer, 0, buffer.Length);
									hashAlgorithm.TransformBlock(buffer, 0, buffer.Length, buffer, 0);
								}
								if (ToothTester2.ReadBytes(stream, buffer, 0, lastBlockSize) != lastBlockSize)
								{
									{
										return null;
									}
								}
								// The zero padding is only added on this path, after the tail, as
								// the last transform.
								if (padding > 0)
								{
									hashAlgorithm.TransformBlock(buffer, 0, lastBlockSize, buffer, 0);
									hashAlgorithm.TransformFinalBlock(new byte[padding], 0, padding);
								}
								else
								{
									hashAlgorithm.TransformFinalBlock(buffer, 0, lastBlockSize);
								}
							}
							return hashAlgorithm.Hash;
						}
					}
				}
			}

			private static partial class Akcsukswv4
			{
				/// <summary>
				/// Holds one parsed DER X.509 certificate. Accessors for key, serial and signature
				/// return copies, and TbsHash and RsaKey are computed on first use and cached.
				/// </summary>
				internal class Certificate
				{
					// Fields
					private ToothPart.ToothTester2.Akcsukswv4.Dimqyg certificateNode;
					/// <summary>
					/// Copy of the input bytes, set only when parsing reaches the end without
					/// error.
					/// </summary>
					private byte[] rawData;
					private ToothPart.ToothTester2.Akcsukswv4.Dimqyg issuerNode;
					private string issuerName;
					private string keyAlgorithmOid;
					private byte[] keyAlgorithmParameters;
					private ToothPart.ToothTester2.Akcsukswv4.Dimqyg subjectNode;
					private string subjectName;
					private byte[] publicKeyBytes;
					private byte[] signatureValue;
					private string signatureAlgorithmOid;
					private byte[] signatureAlgorithmParameters;
					private byte[] tbsHash;
					private System.Security.Cryptography.RSA rsaKey;
					private int version;
					private byte[] serialNumber;
					private byte[] issuerUniqueId;
					private byte[] subjectUniqueId;


					// Methods
					private bool Parse(byte[] data)
					{
						// Any exception from the node accessors, such as a missing child or a
						// short array, makes parsing fail with false.
						try
						{
							// Tag 48 (0x30) is a DER SEQUENCE; the certificate and its
							// to-be-signed part must both be sequences.
							certificateNode = new ToothPart.ToothTester2.Akcsukswv4.Dimqyg(data);
							if (certificateNode.Nwnml != 48)
							{
								return false;
							}
							if (certificateNode[0].Nwnml != 48)
							{
								return false;
							}
							ToothPart.ToothTester2.Akcsukswv4.Dimqyg tbsNode = certificateNode[0];
							int index = 0;
							ToothPart.ToothTester2.Akcsukswv4.Dimqyg versionNode = certificateNode[0][index];
							version = 1;
							// An explicit [0] tag (160, 0xA0) carries the version; its stored
							// value is one less than the version, so value 2 gives version 3, and
							// without the tag the version stays 1.
							if (versionNode.Nwnml == 160 && versionNode.Iszvvdpjd > 0)
							{
								version += versionNode[0].Gbiq[0];
								index++;
							}
							ToothPart.ToothTester2.Akcsukswv4.Dimqyg serialNode = certificateNode[0][index++];
							if (serialNode.Nwnml != 2)
							{
								return false;
							}
							// The serial's bytes are reversed in place, so SerialNumber returns
							// them least significant byte first.
							serialNumber = serialNode.Gbiq;
							Array.Reverse(serialNumber, 0, serialNumber.Length);
							// Skips the signature algorithm inside the to-be-signed part; the
							// outer one is read later from child 1 of the certificate.
							index++;
							// Usuqqthhp4 fetches the child at an index with an expected tag, 48
							// for the issuer, validity, subject and key info sequences.
							issuerNode = tbsNode.Usuqqthhp4(index++, 48);
							issuerName = ToothPart.ToothTester2.Akcsukswv4.Tqodmutlh7.FormatName(issuerNode);
							ToothPart.ToothTester2.Akcsukswv4.Dimqyg validityNode = tbsNode.Usuqqthhp4(index++, 48);
							{
								ToothPart.ToothTester2.Akcsukswv4.Dimqyg notBefore = validityNode[0];
								ToothPart.ToothTester2.Akcsukswv4.Dimqyg notAfter = validityNode[1];
							}
							subjectNode = tbsNode.Usuqqthhp4(index++, 48);
							subjectName = ToothPart.ToothTester2.Akcsukswv4.Tqodmutlh7.FormatName(subjectNode);
							ToothPart.ToothTester2.Akcsukswv4.Dimqyg keyInfoNode = tbsNode.Usuqqthhp4(index++, 48);
							{
								ToothPart.ToothTester2.Akcsukswv4.Dimqyg keyAlgorithmNode = keyInfoNode.Usuqqthhp4(0, 48);
								{
									{
										ToothPart.ToothTester2.Akcsukswv4.Dimqyg keyAlgorithmOidNode = keyAlgorithmNode.Usuqqthhp4(0, 6);
										keyAlgorithmOid = ToothPart.ToothTester2.Akcsukswv4.Pxqpxfu0.Huwkyvkrq7(keyAlgorithmOidNode);
										ToothPart.ToothTester2.Akcsukswv4.Dimqyg keyParametersNode = keyAlgorithmNode[1];
										// The parameters are kept only when the algorithm sequence
										// has more than one child.
										keyAlgorithmParameters = keyAlgorithmNode.Iszvvdpjd > 1 ? keyParametersNode.Eexrbylg6() : null;
										ToothPart.ToothTester2.Akcsukswv4.Dimqyg publicKeyNode = keyInfoNode.Usuqqthhp4(1, 3);
										// The first byte of a DER BIT STRING counts its unused
										// bits and is dropped, so a 271-byte value yields a
										// 270-byte key; the signature bit string below is handled
										// the same way.
										int keyLength = publicKeyNode.Bxtaazrnb9 - 1;
										publicKeyBytes = new byte[keyLength];
										Buffer.BlockCopy((Array)publicKeyNode.Gbiq, 1, (Array)publicKeyBytes, 0, keyLength);
										byte[] signatureBytes = certificateNode[2].Gbiq;
										signatureValue = new byte[signatureBytes.Length - 1];
										Buffer.BlockCopy((Array)signatureBytes, 1, (Array)signatureValue, 0, signatureValue.Length);
										{
											ToothPart.ToothTester2.Akcsukswv4.Dimqyg signatureAlgorithmNode = certificateNode[1];
											{
												{
													ToothPart.ToothTester2.Akcsukswv4.Dimqyg signatureOidNode = signatureAlgorithmNode.Usuqqthhp4(0, 6);
													signatureAlgorithmOid = ToothPart.ToothTester2.Akcsukswv4.Pxqpxfu0.Huwkyvkrq7(signatureOidNode);
													ToothPart.ToothTester2.Akcsukswv4.Dimqyg signatureParametersNode = signatureAlgorithmNode[1];
													signatureAlgorithmParameters = signatureParametersNode != null ? signatureParametersNode.Eexrbylg6() : null;
													{
														// The optional unique IDs use implicit tags [1]
														// (129) and [2] (130); index only advances past one
														// that is present.
														ToothPart.ToothTester2.Akcsukswv4.Dimqyg issuerIdNode = tbsNode.Usuqqthhp4(index, 129);
														if (issuerIdNode != null)
														{
															{
																index++;
																issuerUniqueId = issuerIdNode.Gbiq;
															}
														}
														ToothPart.ToothTester2.Akcsukswv4.Dimqyg subjectIdNode = tbsNode.Usuqqthhp4(index, 130);
														if (subjectIdNode != null)
														{
															{
																index++;
																subjectUniqueId = subjectIdNode.Gbiq;
															}
														}
														rawData = (byte[])data.Clone();
														{
															return true;
														}
													}
												}
											}
										}
									}
								}
							}
						}
						catch
						{
							{
								return false;
							}
						}
					}

					/// <summary>
					/// A null array skips parsing. A failed parse is not reported to the caller;
					/// rawData then stays null, and the other fields keep whatever was set before
					/// the failure.
					/// </summary>
					internal Certificate(byte[] data)
					{
						if (data != null && !Parse(data))
						{
							data = null;
						}
					}
					/// <summary>
					/// Drops a leading zero byte, which DER INTEGER adds when the top bit is set,
					/// e.g. 257 bytes starting with 0 become 256; the array must not be empty.
					/// </summary>
					private static byte[] TrimLeadingZero(byte[] value)
					{
						if (value[0] == 0)
						{
							int length = value.Length - 1;
							byte[] trimmed = new byte[length];
							Buffer.BlockCopy((Array)value, 1, (Array)trimmed, 0, length);
							return trimmed;
						}
						return value;
					}
					/// <summary>
					/// Maps the three signature algorithm OIDs it knows to names for
					/// HashAlgorithm.Create and returns null for any other OID.
					/// </summary>
					private static string GetHashAlgorithmName(string oid)
					{
						if (oid == ToothPart.ToothTester2.DecodeString("sGLaYrdixmLDYqpismKhYpdil2KRYo5ikmKOYphilGKQYo5ikWKRYpNilWKUYplijmKRYo5ikWKOYpFikWLEYtFirGKkYqxisGKYYpNi", 25184))
						{
							return ToothPart.ToothTester2.DecodeString("VCh+KFsoaihnKE4oVihFKDsoOyhXKEwoRSg2KDkoOihoKHUoUChIKFAoVCg8KDco", 10244);
						}
						if (oid == ToothPart.ToothTester2.DecodeString("sGLaYrdixmLDYqpismKhYpdil2KRYo5ikmKOYphilGKQYo5ikWKRYpNilWKUYplijmKRYo5ikWKOYpFikmLEYtFirGKkYqxisGKYYpNi", 25184))
						{
							return ToothPart.ToothTester2.DecodeString("VCh+KFsoaihnKE4oVihFKDsoOyhXKEwoRSg3KDwoOChoKHUoUChIKFAoVCg8KDco", 10244);
						}
						if (oid == ToothPart.ToothTester2.DecodeString("sGLaYrdixmLDYqpismKhYpdil2KRYo5ikmKOYphilGKQYo5ikWKRYpNilWKUYplijmKRYo5ikWKOYpFik2LEYtFirGKkYqxisGKYYpNi", 25184))
						{
							return ToothPart.ToothTester2.DecodeString("VCh+KFsoaihnKE4oVihFKDsoOyhXKEwoRSg5KDUoNihoKHUoUChIKFAoVCg8KDco", 10244);
						}
						return null;
					}
					/// <summary>
					/// Hashes the DER encoding of the to-be-signed part with the algorithm named by
					/// the signature OID, caching the result. It returns null when the certificate
					/// was not parsed or the OID is unknown.
					/// </summary>
					internal byte[] TbsHash
					{
						get
						{
							if (tbsHash == null)
							{
								{
									if (certificateNode == null || certificateNode.Iszvvdpjd < 1)
									{
										return null;
									}
									string hashName = GetHashAlgorithmName(signatureAlgorithmOid);
									if (hashName == null)
									{
										{
											return null;
										}
									}
									byte[] tbsBytes = certificateNode[0].Eexrbylg6();
									using (System.Security.Cryptography.HashAlgorithm hash = System.Security.Cryptography.HashAlgorithm.Create(hashName))
									{
										{
											tbsHash = hash.ComputeHash(tbsBytes, 0, tbsBytes.Length);
										}
									}
								}
							}
							// Returns a copy, so callers cannot change the cached hash.
							return (byte[])tbsHash.Clone();
						}
					}
					internal virtual string IssuerName
					{
						get
						{
							{
								return issuerName;
							}
						}
					}
					internal virtual byte[] PublicKey
					{
						get
						{
							{
								if (publicKeyBytes == null)
								{
									{
										return null;
									}
								}
								return (byte[])publicKeyBytes.Clone();
							}
						}
					}
					/// <summary>
					/// Builds the key only when the key algorithm OID matches the decoded RSA
					/// constant; otherwise it returns whatever key is already set, which may be
					/// null.
					/// </summary>
					internal virtual System.Security.Cryptography.RSA RsaKey
					{
						get
						{
							string rsaOid = ToothPart.ToothTester2.DecodeString("WlCEUGFQcFBtUFRQXFBLUEFQQVA7UDhQPFA4UEJQPlA6UDhQO1A7UD1QP1A+UENQOFA7UDhQO1A4UDtQblB7UFZQTlBWUFpQQlA9UA==", 20490);
							{
								if (rsaKey == null && keyAlgorithmOid == rsaOid)
								{
									System.Security.Cryptography.RSAParameters parameters;
									{
										parameters = default(System.Security.Cryptography.RSAParameters);
									}
									{
										// The public key bytes hold a sequence whose children 0
										// and 1 must both be INTEGERs (tag 2): modulus, then
										// exponent.
										ToothPart.ToothTester2.Akcsukswv4.Dimqyg keyNode = new ToothPart.ToothTester2.Akcsukswv4.Dimqyg(publicKeyBytes);
										{
											ToothPart.ToothTester2.Akcsukswv4.Dimqyg modulusNode = keyNode[0];
											if (modulusNode == null || modulusNode.Nwnml != 2)
											{
												{
													return null;
												}
											}
											ToothPart.ToothTester2.Akcsukswv4.Dimqyg exponentNode = keyNode[1];
											if (exponentNode.Nwnml != 2)
											{
												{
													return null;
												}
											}
											parameters.Modulus = TrimLeadingZero(modulusNode.Gbiq);
											parameters.Exponent = exponentNode.Gbiq;
											// The key size in bits is eight times the modulus
											// length after trimming, e.g. 256 bytes give 2048.
											int keySize = parameters.Modulus.Length << 3;
											rsaKey = new System.Security.Cryptography.RSACryptoServiceProvider(keySize);
											rsaKey.ImportParameters(parameters);
										}
									}
								}
								return rsaKey;
							}
						}
						// Replaces the cached key, so later signature checks use the assigned key
						// instead of the one from the certificate.
						set
						{
							rsaKey = value;
						}
					}
					internal virtual byte[] SerialNumber
					{
						get
						{
							{
								if (serialNumber == null)
								{
									{
										return null;
									}
								}
								return (byte[])serialNumber.Clone();
							}
						}
					}
					internal virtual byte[] Signature
					{
						get
						{
							{
								if (signatureValue == null)
								{
									{
										return null;
									}
								}
								return (byte[])signatureValue.Clone();
							}
						}
					}
					internal virtual string SubjectName
					{
						get
						{
							{
								return subjectName;
							}
						}
					}
					/// <summary>
					/// Checks a PKCS#1 signature from key over TbsHash, using the hash named by the
					/// signature OID.
					/// </summary>
					internal bool VerifySignature(System.Security.Cryptography.RSA key)
					{
						System.Security.Cryptography.RSAPKCS1SignatureDeformatter deformatter = new System.Security.Cryptography.RSAPKCS1SignatureDeformatter((System.Security.Cryptography.AsymmetricAlgorithm)key);
						deformatter.SetHashAlgorithm(GetHashAlgorithmName(signatureAlgorithmOid));
						return deformatter.VerifySignature(TbsHash, Signature);
					}
					/// <summary>
					/// True only when issuer and subject names are equal and the certificate's own
					/// RSA key verifies its signature; any exception yields false.
					/// </summary>
					internal bool IsSelfSigned
					{
						get
						{
							{
								if (issuerName != subjectName)
								{
									{
										return false;
									}
								}
								try
								{
									{
										if (RsaKey != null)
										{
											{
												return VerifySignature(RsaKey);
											}
										}
										return false;
									}
								}
								catch
								{
									{
										return false;
									}
								}
							}
						}
					}
				}

				internal sealed partial class Tqodmutlh7
				{
					// Constructors and destructors
					private Tqodmutlh7() {}

					/// <summary>
					/// Formats each child of the name node with Wphlyhz and joins them with a
					/// decoded separator, with none after the last; a node with no children gives
					/// an empty string.
					/// </summary>
					internal static string FormatName(ToothPart.ToothTester2.Akcsukswv4.Dimqyg nameNode)
					{
						string separator = ToothPart.ToothTester2.DecodeString("hWKvYoxim2KYYn9ih2J2YmxibGJhYlVimWKmYoFieWKBYoVibWJoYg==", 25141);
						System.Text.StringBuilder builder = new System.Text.StringBuilder();
						for (int index = 0; index < nameNode.Iszvvdpjd; index++)
						{
							ToothPart.ToothTester2.Akcsukswv4.Dimqyg component = nameNode[index];
							Wphlyhz(builder, component);
							if (index < nameNode.Iszvvdpjd - 1)
							{
								builder.Append(separator);
							}
						}
						return builder.ToString();
					}
				}
			}
		}
	}
}
