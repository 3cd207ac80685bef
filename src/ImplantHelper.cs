/*
 * Builds a Base64 fingerprint for an implant library entry and for single files. UseConfiguration
 * passes the entry's fields, file signatures and nested type and subtype settings to one
 * ImplantHelper instance in a fixed order. AddObject appends the text of each value as ASCII bytes
 * to a memory stream, and GetResult hashes that stream. GetResultFromStream does the work for both
 * paths: it takes a SHA-512 digest, encrypts it with a fixed key in ECB mode and converts the
 * result to Base64. GetResultFromFile runs that step over a file's bytes and can cache the result
 * by path and timestamps.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Windows.Forms.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Windows.Forms.Design;
using DentalBaseDotNet;
using System.Xml.Serialization;
using System.ComponentModel.Design;
using Microsoft.Win32;
using System.Security.Cryptography;
using Config;

namespace EvreNor
{
	/// <summary>
	/// Utility Class for Implant Libraries
	/// </summary>
    public class ImplantHelper
    {
		/// <summary>
		/// Provides caching for the file hashes
		/// </summary>
		public static Dictionary<string, string> _FileHashCache = new Dictionary<string, string>();

        /// <summary>
        /// Returns a fingerprint for an implant configuration
        /// </summary>
		public static string UseConfiguration(ImplantLibraryEntry entry)
		{
			// Each instance collects one fingerprint. Values are joined with no separator, so the
			// order of the AddObject calls below is part of the result.
			ImplantHelper h = new ImplantHelper();

			// A missing flag counts as true, so the root keyword from the XML file is used unless
			// the flag is explicitly false.
			bool rootKeywordHasBeenReplaced = entry.RootKeywordHasBeenReplaced == null ? true : (bool)entry.RootKeywordHasBeenReplaced;

			//configuration
			h.AddObject(rootKeywordHasBeenReplaced ? entry.RootKeywordFromXMLFilePublic : entry.Keyword);
			h.AddObject(entry.DisplayInformation);
			h.AddObject(entry.Supplier);
			h.AddObject(entry.SupplierLink);
			h.AddObject(entry.LegalInformation);
			h.AddObject(entry.WarrantyInformation);
			h.AddObject(entry.Compatibility);
			h.AddObject(entry.IsWithInterface);
			h.AddObject(entry.IsWithRotationLock);
			h.AddObject(entry.AxisAsymmetric);
			h.AddObject(entry.AxisOcclusal);

            // Optional axis values are added only when present, so an absent value adds no bytes
            // instead of the text "null".
            if(entry.AxisScrewChannel.HasValue == true)
            {
                h.AddObject(entry.AxisScrewChannel);
            }

            if (entry.AxisScrewChannelMaxUserAngle.HasValue == true)
            {
                h.AddObject(entry.AxisScrewChannelMaxUserAngle.Value);
            }

			h.AddObject(entry.RegistrationClickCenter);
			h.AddObject(entry.MinHeight);
			h.AddObject(entry.MarkerFilename);
			h.AddObject(entry.SupportFilename);
			h.AddObject(entry.ImplantFilename);
			h.AddObject(entry.InterfaceFilename);
            h.AddObject(entry.ScrewFilename);

			foreach(FileSignature fs in entry.FileSignatures)
			{
				h.AddObject(fs.Filename);
				h.AddObject(fs.Signature);
			}

			//type configurations
			foreach(ImplantTypeConfig itc in entry.TypeConfig)
			{
				h.AddObject(itc.Keyword);
				h.AddObject(itc.DisplayInformation);
				h.AddObject(itc.IsWithInterface);
				h.AddObject(itc.IsWithRotationLock);
				h.AddObject(entry.AxisAsymmetric);
				h.AddObject(itc.MinHeight);
				h.AddObject(itc.RegistrationClickCenter);
				h.AddObject(itc.MarkerFilename);
				h.AddObject(itc.SupportFilename);
				h.AddObject(itc.ImplantFilename);
				h.AddObject(itc.InterfaceFilename);
                h.AddObject(itc.ScrewFilename);

				foreach(ImplantSubtypeConfig sub in itc.SubtypeConfig)
				{
					h.AddObject(sub.Keyword);
					h.AddObject(sub.DisplayInformation);
					h.AddObject(sub.IsWithInterface);
					h.AddObject(sub.IsWithRotationLock);
					h.AddObject(entry.AxisAsymmetric);
					h.AddObject(sub.MinHeight);
					h.AddObject(sub.RegistrationClickCenter);
					h.AddObject(sub.MarkerFilename);
					h.AddObject(sub.SupportFilename);
					h.AddObject(sub.ImplantFilename);
					h.AddObject(sub.InterfaceFilename);
                    h.AddObject(sub.ScrewFilename);
				}
			}

			//retrieve result
			return h.GetResult();
		}

		System.Text.ASCIIEncoding _enc = new System.Text.ASCIIEncoding();
		MemoryStream _ms = new MemoryStream();

		public void AddObject(object o)
		{
			if(_ms == null)
			{
				throw new Exception("Can't add objects to hasher once the hash has already been retrieved");
			}

			string s;

			// Non-null values are written as their ToString text, and null is written as "null".
			if(o != null)
			{
				s = o.ToString();

				// Floats, doubles and bools use invariant formatting so the bytes do not depend on
				// the current culture; for example 1.5 is always written as "1.5", never "1,5".
				if(o is float)
				{
					s = ((float)o).ToString(System.Globalization.NumberFormatInfo.InvariantInfo);
				}

				if(o is double)
				{
					s = ((double)o).ToString(System.Globalization.NumberFormatInfo.InvariantInfo);
				}

				if(o is bool)
				{
					s = ((bool)o).ToString(System.Globalization.NumberFormatInfo.InvariantInfo);
				}
			}
			else
			{
				s = "null";
			}

			// ASCII encoding replaces any character outside ASCII with '?'.
			byte[] result = _enc.GetBytes(s);
			_ms.Write(result, 0, result.Length);
		}

		public string GetResult()
		{
			bool consoleWrite = Config.ApplicationSettings.ImplantLibraryConsoleWrite;
			// The stream is rewound so the hash covers everything written. Clearing _ms afterwards
			// makes any later AddObject call throw, so each instance yields one result.
			_ms.Position = 0;
			string result = GetResultFromStream(_ms);
			_ms = null;
			return result;
		}

		private static string GetResultFromStream(Stream stream)
		{
			// The 64-byte SHA-512 digest of the stream's remaining bytes is the input to the
			// encryption.
			byte[] buf = SHA512.Create().ComputeHash(stream);

			RijndaelManaged myrm = new RijndaelManaged();
			byte[] key = Encoding.ASCII.GetBytes("IMPLANT_HASH_KEY_PLACEHOLDER_32B");
			myrm.Mode = CipherMode.ECB;
			myrm.Key = key;

			MemoryStream msEnc = new MemoryStream();
			CryptoStream cs = new CryptoStream(msEnc, myrm.CreateEncryptor(), CryptoStreamMode.Write);
			cs.Write(buf, 0, buf.Length);

			// GetBuffer can be longer than the written data, so Length limits the Base64 range to
			// the bytes actually in the stream.
			string result = Convert.ToBase64String(msEnc.GetBuffer(), 0, (int)msEnc.Length);

			return result;
		}

		/// <summary>
		/// Hashes a file and either retrieves the value from the cache or if not there retrieves it,
		/// </summary>
		public static string GetResultFromFile(string filename)
		{
            string result;

			// When the setting is on, a cached hash is returned if one exists for this path with
			// the same last-write and creation ticks. Changing either time forces the file to be
			// read again.
			if(Config.ApplicationSettings.ImplantLibraryUseCacheForFastCheck == true)
			{
				lock(_FileHashCache)
				{
					FileInfo fi = new FileInfo(filename);

					if(fi.Exists == true)
					{
						if(_FileHashCache.TryGetValue(filename + fi.LastWriteTime.Ticks.ToString() + fi.CreationTime.Ticks.ToString(), out string cachedCRC))
						{
							return cachedCRC;
						}
					}
				}
			}

			// Reads the whole file while other processes may keep it open for reading and writing.
			// A missing file makes FileMode.Open throw.
			FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
			result = GetResultFromStream(fs);
			fs.Close();
			
			if(Config.ApplicationSettings.ImplantLibraryUseCacheForFastCheck == true)
			{
				lock(_FileHashCache)
				{
					// The timestamps are read again after hashing and combined with the path to
					// form the cache key.
					FileInfo fi = new FileInfo(filename);
					_FileHashCache[filename + fi.LastWriteTime.Ticks.ToString() + fi.CreationTime.Ticks.ToString()] = result;
				}
			}

			return result;
		}
	}
}
