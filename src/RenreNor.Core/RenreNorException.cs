/*
 * The library's own exception: a message with an optional numeric error code (for example 431
 * when the SQLite database file already exists).
 */
using System;
using System.Collections.Generic;

namespace RenreNor.Core
{
    [Serializable]
    public class RenreNorException : Exception
    {
        public int ErrorCode { get; private set; }

        public RenreNorException(string message) : base(message)
        {
        }

        public RenreNorException(int errorCode, string message) : base(message)
        {
            this.ErrorCode = errorCode;
        }

        public RenreNorException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// Carries every error of a process that went on past its failures.
    /// </summary>
    [Serializable]
    public class MultipleException : Exception
    {
        public List<string> Errors { get; private set; }

        public MultipleException(List<string> errors) : base(string.Join(Environment.NewLine, errors))
        {
            this.Errors = errors;
        }
    }
}
