/*
 * Wraps a ServiceStack ResponseStatus in an exception; no message is passed, so Message is the
 * framework default.
 */
using System;
using ServiceStack;
using ServiceStack.Model;

namespace cyvivan.Connect.ServiceInterface
{
    public class ResponseStatusException : Exception
    {
        public ResponseStatus ResponseStatus { get; private set; }

        public ResponseStatusException(ResponseStatus status)
        {
            ResponseStatus = status;
        }
    }
}
