/*
 * Immutable payload pairing an exception with an accompanying message text; both fields are stored
 * as passed.
 */
using System;

namespace Welnevel.Ted.Editor.MessengerMessages
{
    public class ExceptionRaisedMessage
    {
        public readonly string Message;
        public readonly Exception Exception;

        public ExceptionRaisedMessage(Exception exception, string message)
        {
            Exception = exception;
            Message = message;
        }
    }
}
