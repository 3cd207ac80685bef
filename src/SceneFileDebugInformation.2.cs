using System;
using System.Collections.Generic;
using DentalConfig;
using DentalConfig.Utils;
using System.IO;
using System.CodeDom.Compiler;
using System.Linq;

namespace EvreNor
{
	[Serializable]
	public class SceneFileDebugInformation
	{
		/// <summary>
		/// Lists each loaded file as "(i/count)" with name and date, e.g. "LoadedFile(1/3)"; file
		/// content is not printed.
		/// </summary>
		public override string ToString()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.AppendLine(" ==== SceneFileDebugInformation Start ===== ");

			if (_LoadedFiles != null)
				for (int i = 0; i < _LoadedFiles.Count; i++)
					sb.AppendLine("LoadedFile(" + (i + 1) + "/" + _LoadedFiles.Count + "): " +
						"Name=" + _LoadedFiles[i].Filename +
						" Date=" + _LoadedFiles[i].FileDate);

			sb.AppendLine(" ==== SceneFileDebugInformation End ===== ");
			return sb.ToString();
		}

        /// <summary>
        /// Provides <see langword="readonly"/> access to all the <see cref="LoadedFile"/> instances
        /// stored by this <see cref="SceneFileDebugInformation"/> instance.
        /// </summary>
        public List<LoadedFile> LoadedFiles { get { return _LoadedFiles; } }

        /// <summary>
		/// The debug information for text files contain the content of the files.
		/// These information is useful to see, what changes the settigns after a double way transaction between Dental Base and EvreNor.
		/// </summary>
		/// <param name="fileName"></param>
		public void AddTextFile(string fileName)
		{
			// Null or empty names are ignored, so the LoadedFile constructor never throws from
			// here.
			if (string.IsNullOrEmpty(fileName))
				return;

			// The list can be null after deserialization, so it is created again on demand.
			if (_LoadedFiles == null)
				_LoadedFiles = new List<LoadedFile>();

			// Locking the list itself guards concurrent adds, but not the null check or ToString.
			lock (_LoadedFiles)
				_LoadedFiles.Add(new LoadedFile(fileName, true));
		}

        /// <summary>
        /// Stores the collection of <see cref="LoadedFile"/> instances managed by this <see cref="SceneFileDebugInformation"/> instance.
        /// </summary>
        List<LoadedFile> _LoadedFiles = new List<LoadedFile>();



        [Serializable]
        public struct LoadedFile
        {
            /// <summary>
            /// Upper limit for bytes stored per file; larger files keep only their first bytes
            /// while FileSize holds the full length.
            /// </summary>
            public static long MaxFileReadSize = 1000000;



            string _Filename;


            /// <summary>
            /// Provides <see langword="readonly"/> access to the path and name of the source file being tracked and contained by this <see cref="LoadedFile"/> instance.
            /// </summary>
            public string Filename
            {
                get { return _Filename; }
            }

            byte[] _FileContent;


            /// <summary>
            /// Provides <see langword="readonly"/> access to the binary file content/data of the source file being tracked and contained by this <see cref="LoadedFile"/> instance.
            /// </summary>
            public byte[] FileContent
            {
                get { return _FileContent; }
            }

            DateTime _FileDate;


            /// <summary>
            /// Provides <see langword="readonly"/> access to the last modification time, as provided by the filesystem, of the source file being tracked and contained by this <see cref="LoadedFile"/> instance.
            /// </summary>
            public DateTime FileDate
            {
                get { return _FileDate; }
            }

            DateTime _TimeOfLoadingFile;


            /// <summary>
            /// Provides <see langword="readonly"/> access to the loading time of the source file being tracked and contained by this <see cref="LoadedFile"/> instance.
            /// </summary>
            public DateTime TimeOfLoadingFile
            {
                get { return _TimeOfLoadingFile; }
            }

            bool _IsTextFile;


            /// <summary>
            /// Provides <see langword="readonly"/> access to the indication whether the source file being tracked and contained by this <see cref="LoadedFile"/> instance is a text file or not.
            /// </summary>
            public bool IsTextFile
            {
                get { return _IsTextFile; }
            }

            long _FileSize;


            /// <summary>
            /// Provides <see langword="read-write"/> access to the size of the source file being tracked and contained by this <see cref="LoadedFile"/> instance.
            /// </summary>
            public long FileSize
            {
                get { return _FileSize; }
                set { _FileSize = value; }
            }



            /// <summary>
            /// Initializes a new instance of the <see cref="LoadedFile"/>  structure.
            /// </summary>
            /// <param name="filename">
            /// A <see langword="string"/> carrying the path and name of the source file to be tracked by this <see cref="LoadedFile"/> instance.
            /// </param>
            /// <param name="isTextFile">
            /// A <see langword="bool"/> indicating whether the source file indicated by <paramref name="filename"/> is a text file or generically a binary file (e.g. DFT has to be treated as text file by 
            /// using <paramref name="isTextFile"/> <see langword="set"/> to <see langword="true"/>).
            /// </param>
            public LoadedFile(string filename, bool isTextFile)
            {
                // Throws NullReferenceException rather than ArgumentException for a missing name.
                if (string.IsNullOrEmpty(filename))
                    throw new NullReferenceException("Filename for DebugInformationFile");

                _Filename = filename;
                _FileContent = null;
                // FileDate stays MinValue unless the file exists and its modification time can be
                // read.
                _FileDate = DateTime.MinValue;
                _TimeOfLoadingFile = DateTime.Now;
                _IsTextFile = isTextFile;
                _FileSize = 0;

                // A missing file leaves FileContent null and FileSize 0, so null content means not
                // found.
                if (File.Exists(filename))
                {
                    try
                    {
                        _FileDate = File.GetLastWriteTime(filename);
                        // FileShare.ReadWrite lets the file be read while another process has it
                        // open for writing.
                        using (FileStream fs = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            _FileSize = fs.Length;
                            if (_FileSize == 0)
                                _FileContent = new byte[0];
                            else
                            {
                                // E.g. a 2,500,000-byte file gives a 1,000,000-byte buffer and
                                // FileSize 2,500,000.
                                _FileContent = new byte[Math.Min(_FileSize, MaxFileReadSize)];
                                StreamUtils.ReadAtLeast(fs, _FileContent, 0, _FileContent.Length);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // On a read error the content is empty, yet FileSize may still hold the
                        // length read before the failure.
                        _FileContent = new byte[0];
                    }
                }
            }
        }
	}
}
