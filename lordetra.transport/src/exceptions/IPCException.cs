/*
 * Abstract base for IPC errors, whose internal constructors let only this assembly create
 * subclasses.
 */
using System;

namespace lordetra.transport.exceptions
{
    public abstract class IPCException: Exception
    {
        /// <summary>
        /// The parameterless form supplies a fixed, generic IPC error message.
        /// </summary>
        internal IPCException() : base("Общая ошибка IPC")
		{
        }
        internal IPCException(String message): base(message)
		{
        }
        internal IPCException(String message, Exception ex) : base(message, ex)
		{
        }
    }
}
