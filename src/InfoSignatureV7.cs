/*
 * Signs and verifies an implant library entry with RSA-PSS over SHA-512, storing the Base64
 * signature in the entry's InfoSignatureV7 field. CreateHash feeds both CreateSignature and
 * VerifySignature. It hashes the string form of each member the base class selects. Keys are raw
 * CNG blobs read from embedded resources as byte arrays.
 */
#region Using Directives

using System;
using System.IO;

using DentalConfig.Utils.Benchmarks;

using System.Security.Cryptography;
using System.Text;

#endregion

namespace EvreNor;

public class InfoSignatureV7 : InfoSignatureWithPublicPrivateKey
{
	#region Construction

	public InfoSignatureV7(ImplantLibraryEntry library) : base(library)
	{
	}

	#endregion

	#region Properties

	public override uint Version => 7;

	public override string? Signature
	{
		get => Library.InfoSignatureV7;
		set => Library.InfoSignatureV7 = value;
	}

	/// <summary>
	/// GetType gives the runtime type, so a subclass would look up a resource named after itself,
	/// such as "SubclassPublic.bin", rather than "InfoSignatureV7Public.bin".
	/// </summary>
	protected override string PublicResourceName => GetType().Name + "Public.bin";

	protected override string PrivateResourceName => GetType().Name + "PublicPrivate.bin";

	#endregion

	#region Methods

	/// <summary>
	/// Copies the whole resource into a byte array, which the casts of PrivateKey and PublicKey to
	/// byte[] below expect.
	/// </summary>
	protected override object ConvertFromManifestResourceStream(Stream stream)
	{
		using (var ms = new MemoryStream())
		{
			stream.CopyTo(ms);
			return ms.ToArray();
		}
	}

	/// <summary>
	/// Create data signature using private key.
	/// </summary>
	/// <returns>Signature</returns>
	public override string? CreateSignature()
	{
		try
		{
			using (var keyBlobAndPublic = CngKey.Import((byte[])PrivateKey!, CngKeyBlobFormat.GenericPrivateBlob))
			using (var csp = new RSACng(keyBlobAndPublic))
			{
				// The hash algorithm and padding here must match those in VerifySignature, or
				// valid signatures will fail to verify.
				var signedHash = csp.SignHash(CreateHash(), HashAlgorithmName.SHA512, RSASignaturePadding.Pss);
				return Convert.ToBase64String(signedHash, 0, signedHash.Length);
			}
		}
		#pragma warning disable CA1031
		catch (Exception)
		#pragma warning restore CA1031
		{
		}

		// Any failure while importing the key or signing yields null instead of an exception.
		return null;
	}

	/// <summary>
	/// Create data hash.
	/// </summary>
	/// <returns>Hash</returns>
	public override byte[] CreateHash()
	{
		byte[]? hashValue = null;

		using (new BenchmarkToken($"{GetType()}.{nameof(CreateHash)}({Library})"))
		{
			using var memoryStream = new MemoryStream();
			using SHA512 hashAlgorithm = SHA512.Create();

			var encoding = new ASCIIEncoding();

			// Member strings are appended as ASCII bytes with no separator, so the hash depends on
			// the order in which GetMemberValuesToIncludeInSignature yields them.
			foreach (object memberValue in GetMemberValuesToIncludeInSignature())
			{
				byte[] memberValueBytes = encoding.GetBytes(ObjectToString(memberValue));

				// Push the data.
				memoryStream.Write(memberValueBytes, 0, memberValueBytes.Length);
			}

			// Reset the stream to the start.
			memoryStream.Seek(0, SeekOrigin.Begin);
			// Without the seek above, the stream would sit at its end after writing, and
			// ComputeHash would hash no data.
			hashValue = hashAlgorithm.ComputeHash(memoryStream);
		}

		return (hashValue);
	}

	/// <summary>
	/// Verifies data signed with public key.
	/// </summary>
	/// <returns>True if signature matches.</returns>
	public override bool VerifySignature()
	{
		try
		{
			if (Signature == null)
			{
				return false;
			}

			using (var publicKeyBlob = CngKey.Import((byte[])PublicKey!, CngKeyBlobFormat.GenericPublicBlob))
			using (var csp = new RSACng(publicKeyBlob))
			{
				byte[] decodeBytes;

				try
				{
					decodeBytes = Convert.FromBase64String(Signature);
				}
				#pragma warning disable CA1031
				catch (FormatException)
				#pragma warning restore CA1031
				{
					// A signature that is not valid Base64 counts as a mismatch, not an error.
					return (false);
				}

				return (csp.VerifyHash(CreateHash(), decodeBytes, HashAlgorithmName.SHA512, RSASignaturePadding.Pss));
			}
		}
		#pragma warning disable CA1031
		catch (Exception)
		#pragma warning restore CA1031
		{
		}

		// Key import or verification failures also return false.
		return (false);
	}

	#endregion
}
