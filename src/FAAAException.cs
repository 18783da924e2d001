/*
 * An exception that can carry an integer error code along with its message.
 */
using System;

namespace ACDMiniClient
{
    public class FAAAException : Exception
    {
        /// <summary>
        /// Stays 0 unless the (int, string) constructor sets it.
        /// </summary>
        public int FAAAError;
        public FAAAException()
            : base()
        {

        }

        public FAAAException(string message)
            : base(message)
        {

        }

        public FAAAException(int error, string message)
            : base(message)
        {
            FAAAError = error;
        }

        public FAAAException(string message, Exception inner)
            : base(message, inner)
        {

        }
    }
}
