/*
 * Defines two exceptions for tooth library files: one for a missing file, derived from
 * FileNotFoundException, and one for a locked file. Each builds its message text from the names
 * given to its constructor.
 */
using System;
using System.IO;

namespace EvreNor
{
    /// <summary>
    /// Thrown when a library file cannot be found
    /// </summary>
    public class ToothLibraryFileNotFoundException : FileNotFoundException
    {
        public ToothLibraryFileNotFoundException(string name) : base("ToothLibraryFileNotFoundException(" + name + ")", name)
        {
        }

        private Tooth Tooth { get; set; }

        /// <summary>
        /// A null tooth is shown as ToothNumber=-1; tooth 11 with name "a.lib" gives
        /// "ToothLibraryFileNotFoundException(a.lib, ToothNumber=11)".
        /// </summary>
        public ToothLibraryFileNotFoundException(Tooth tooth, string name) : base("ToothLibraryFileNotFoundException(" + name + ", ToothNumber=" + (tooth != null ? tooth.ToothNumber.ToString() : "-1") + ")", name)
        {
            this.Tooth = tooth;
        }
    }

    /// <summary>
    /// Thrown when a library file is locked
    /// </summary>
    public class ToothLibraryLockedException : Exception
    {
        private string _fileName;
        private string _libName;

        /// <summary>
        /// Passes a null library name, which concatenates as empty text: "LibName=, FileName=...".
        /// </summary>
        public ToothLibraryLockedException(string fileName)
            : this(fileName, null)
        {
        }

        public ToothLibraryLockedException(string fileName, string libName)
            : base("ToothLibraryLockedException(LibName=" + libName + ", FileName=" + fileName + ")")
        {
            _fileName = fileName;
            _libName = libName;
        }

        /// <summary>
        /// Filename
        /// </summary>
        public string FileName
        {
            get { return _fileName; }
            // Setting this later does not change the message already built in the constructor.
            set { _fileName = value; }
        }

        public string LibName
        {
            get { return _libName; }
            set { _libName = value; }
        }
    }
}
