/*
 * Exception for failures packing or unpacking data; each constructor prefixes its message with the
 * same fixed text, and one also keeps the cause as the inner exception.
 */
using System;

namespace lordetra.transport.exceptions
{
	/// <summary>
	/// Исключение, возникающее при ошибках упаковки/распаковки данных
	/// </summary>
	public class IPCCompressionException : IPCException
	{
		internal IPCCompressionException() : base("Ошибка распаковки/упаковки данных")
		{
		}

		internal IPCCompressionException(string message) : base("Ошибка распаковки/упаковки данных: " + message)
		{
		}

		internal IPCCompressionException(string message, Exception exception) : base("Ошибка распаковки/упаковки данных: " + message, exception)
		{
		}
	}
}
