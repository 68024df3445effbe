/*
 * Signals that an aptitude item or stored answer could not be parsed, optionally wrapping the
 * underlying exception.
 */
using System;

namespace GameCommon.Aptitude
{
    public class ItemParseException : Exception
    {
        public ItemParseException()
            : base()
        {
        }

        public ItemParseException(string message)
            : base(message)
        {
        }

        public ItemParseException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
