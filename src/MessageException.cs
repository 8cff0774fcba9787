/*
 * Carries only a message text; LogFileAccess and MediaManager throw it with display text.
 */
using System;

namespace Quatarex
{
    public class MessageException : ApplicationException
    {
        public MessageException(string _message) : base(_message){}
    }
}
