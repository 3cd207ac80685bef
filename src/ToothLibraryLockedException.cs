/*
 * Exception carrying a file name and optional library name; its message is built once from both at
 * construction, so later setter changes don't alter Message.
 */
using System;
namespace EvreNor{
	public class ToothLibraryLockedException : Exception {
		private string _fileName;
		private string _libName;

		/// <summary>
		/// A null library name appears as empty text in the message, because string concatenation
		/// treats null as empty.
		/// </summary>
		public ToothLibraryLockedException (string fileName) : this (fileName, null){
		}

		public ToothLibraryLockedException (string fileName,string libName)
			: base ("ToothLibraryLockedException(LibName="+libName+", FileName="+fileName+")"){
			_fileName=fileName;
			_libName=libName;
		}

		public string FileName{
			get{return _fileName;}
			set{_fileName=value;}
		}

		public string LibName{
			get{return _libName;}
			set{_libName=value;}
		}
	}
}
