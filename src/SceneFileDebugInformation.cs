/*
 * Records which files a scene was loaded from and prints them for diagnostics. For each file it
 * keeps the name, last-write time, load time, size and the first bytes of the content. AddTextFile
 * is the only shown way to add entries: it builds a LoadedFile, whose constructor does all the
 * file reading, and appends it while holding a lock on the list. ToString walks the same list and
 * writes one line per file between a start banner and an end banner.
 */
using DentalConfig.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace EvreNor
{
    [Serializable]
    public class SceneFileDebugInformation
    {
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendLine(" ==== SceneFileDebugInformation Start ===== ");
            if (_LoadedFiles != null)
            {
                // Entries are numbered from 1 against the total, so the second of three files
                // prints as "LoadedFile(2/3)".
                for (int i = 0; i < _LoadedFiles.Count; i++)
                {
                    sb.AppendLine("LoadedFile(" + (i + 1).ToString() + "/" + _LoadedFiles.Count.ToString() + "): Name=" + _LoadedFiles[i].Filename + " Date=" + _LoadedFiles[i].FileDate.ToString());
                }
            }
            sb.AppendLine(" ==== SceneFileDebugInformation End ===== ");
            return sb.ToString();
        }


        /// <summary>
        /// LoadedFile is a struct, so LoadedFiles[i] hands back a copy. Setting FileSize on that
        /// copy leaves the list unchanged unless the copy is written back.
        /// </summary>
        [Serializable]
        public struct LoadedFile
        {
            private string _Filename;

            private byte[] _FileContent;
            private DateTime _FileDate;
            private DateTime _TimeOfLoadingFile;
            private bool _IsTextFile;
            private long _FileSize;

            public string Filename { get { return _Filename; } }

            /// <summary>
            /// Contains the first few bytes of the file. The limit can be changed via Config. If the file is &lt;= that number of bytes this is the whole file.
            /// </summary>
            public byte[] FileContent { get { return _FileContent; } }
            public DateTime FileDate { get { return _FileDate; } }
            public DateTime TimeOfLoadingFile { get { return _TimeOfLoadingFile; } }
            public bool IsTextFile { get { return _IsTextFile; } }
            public long FileSize {
                get { return _FileSize; }
                set { _FileSize = value; }
            }

            /// <summary>
            /// A null maxFileReadSizeOrDefault falls back to the configured limit. A missing file
            /// is not an error: FileContent stays null, FileDate stays DateTime.MinValue and
            /// FileSize stays 0. If reading throws, FileContent becomes an empty array, but
            /// FileDate and FileSize may already hold values set before the failure.
            /// </summary>
            public LoadedFile(string filename, bool isTextFile, long? maxFileReadSizeOrDefault=null)
            {
                var maxFileReadSize = maxFileReadSizeOrDefault.GetValueOrDefault(Config.ApplicationSettings.SceneFileDebugInformationMaxFileReadSize);

                // AddTextFile skips empty names, but constructing an entry directly with a null or
                // empty name throws.
                if (string.IsNullOrEmpty(filename)) throw new NullReferenceException("Filename for DebugInformationFile");
                _Filename = filename;
                _FileContent = null;
                _FileDate = DateTime.MinValue;
                // This is the local time the entry was created, not the time the file was written.
                _TimeOfLoadingFile = DateTime.Now;
                _IsTextFile = isTextFile;
                _FileSize = 0;

                if( File.Exists( filename))
                {
                    try
                    {
                        _FileDate = File.GetLastWriteTime(filename);
                        // FileShare.ReadWrite lets the file be opened even while another process
                        // has it open for writing.
                        using (FileStream fs = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            _FileSize = fs.Length;

                            if (_FileSize == 0)
                            {
                                _FileContent = new byte[0];
                            }
                            else
                            {
                                // Only min(size, limit) bytes are kept. With a 4096-byte limit, a
                                // 10000-byte file keeps 4096 bytes and a 100-byte file keeps all
                                // 100.
                                _FileContent = new byte[Math.Min(_FileSize, maxFileReadSize)];
                                StreamUtils.ReadAtLeast(fs, _FileContent, 0, _FileContent.Length);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        _FileContent = new byte[0];
                    }
                }

            }
        }

        public List<LoadedFile> LoadedFiles { get { return _LoadedFiles; } }
        private List<LoadedFile> _LoadedFiles = new List<LoadedFile>();

        /// <summary>
        /// Null or empty names return silently. The file is read inside the lock, so concurrent
        /// callers wait for each other's I/O.
        /// </summary>
        public void AddTextFile( string fileName, long? maxFileReadSizeOrDefault=null)
        {
            if (String.IsNullOrEmpty(fileName)) return;

            // The list is recreated if it has become null, so the lock and the Add below always
            // have an instance to work on.
            if (_LoadedFiles == null) _LoadedFiles = new List<LoadedFile>();
            lock (_LoadedFiles)
            {
                _LoadedFiles.Add(new LoadedFile(fileName, true, maxFileReadSizeOrDefault));
            }
        }
    }
}
