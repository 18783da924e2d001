/*
 * Exception type for Exchange public folder lookups that fail because the server cannot be reached
 * or the folder path does not exist.
 */
using System;

namespace ACDMiniClient
{
    public class ExchangeFolderFinderException : Exception
    {
        public ExchangeFolderFinderException()
        {
        }

        public ExchangeFolderFinderException( string message )
        : base( message )
        {
        }
    }
}
