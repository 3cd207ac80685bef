/*
 * Defines an exception for invalid files, with the three usual constructors passing the message
 * and inner exception to Exception.
 */
#nullable enable

using System;

namespace EvreNor.Scanning.Metadata._2D.Common
{
    public class InvalidFileException : Exception
    {
        public InvalidFileException() : base()
        {
        }

        public InvalidFileException(string message) : base(message)
        {
        }

        public InvalidFileException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
