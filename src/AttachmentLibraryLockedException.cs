/*
 * Exception recording a file name and an optional library name, both settable later; its message
 * is built once at construction, so later property changes do not alter it.
 */
using DentalConfig.Utils;
using System;

namespace EvreNor {
    public class AttachmentLibraryLockedException : Exception {
        protected string _fileName;
        protected string _libName;

        /// <summary>
        /// Chains with a null library name; C# concatenation turns null into empty text, so the
        /// message reads "LibName=,".
        /// </summary>
        public AttachmentLibraryLockedException(string fileName) : this(fileName, (string)null) { }

        public AttachmentLibraryLockedException(string fileName, string libName) : base("AttachmentLibraryLockedException(LibName=" + libName + ", FileName=" + fileName + ")") {
            _fileName = fileName;
            _libName = libName;
        }

        /// <summary>
        /// Message omits LibName and embeds text derived from the inner exception instead, and
        /// LibName stays null.
        /// </summary>
        public AttachmentLibraryLockedException(string fileName, Exception innerException) : base("AttachmentLibraryLockedException(FileName=" + fileName + ", Exception:" + ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(innerException) + ")", innerException) {
            _fileName = fileName;
            _libName = null;
        }

        public string FileName { get { return _fileName; } set { _fileName = value; } }
        public string LibName { get { return _libName; } set { _libName = value; } }
    }
}
