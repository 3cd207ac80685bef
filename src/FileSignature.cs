/*
 * Serializable record pairing a filename with a signature string, both initially empty.
 */
using System;

namespace EvreNor 
{
	[Serializable]
	public class FileSignature 
	{
		public string Filename="";
		public string Signature="";

		public FileSignature() 
		{
		}
	}
}
