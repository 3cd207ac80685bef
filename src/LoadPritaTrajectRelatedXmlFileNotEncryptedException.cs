/*
 * An exception type whose message is simply the file name passed to its constructor.
 */
using System;

namespace EvreNor
{
    public class LoadPritaTrajectRelatedXmlFileNotEncryptedException : System.Exception
    {
        public LoadPritaTrajectRelatedXmlFileNotEncryptedException(string fname)
            : base(fname)
        {
        }
    }
}
