using System;

namespace Fennovan.JalsaVel.DocumentDescription
{
    /// <summary>
    /// Thrown when a file is not of a document type the reader supports.
    /// </summary>
    public class InvalidFileTypeException : Exception
    {
        public InvalidFileTypeException(string message)
            : base(message)
        {
        }
    }
}
