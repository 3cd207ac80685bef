/*
 * A FileNotFoundException for a tooth library file whose message embeds the file name and, with
 * the second constructor, the tooth number, or -1 when the tooth is null.
 */
using System.IO;

namespace EvreNor
{
	public class ToothLibraryFileNotFoundException : FileNotFoundException
	{
		public ToothLibraryFileNotFoundException(string name) : base("ToothLibraryFileNotFoundException(" + name + ")", name) { }
		private Tooth Tooth { get; set; }
		public ToothLibraryFileNotFoundException(Tooth tooth, string name) : base("ToothLibraryFileNotFoundException(" + name + ", ToothNumber=" + (tooth != null ? tooth.ToothNumber.ToString() : "-1") + ")", name) { Tooth = tooth; }
	}
}
