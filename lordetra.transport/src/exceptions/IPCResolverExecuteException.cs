using System;

namespace lordetra.transport.exceptions
{
	/// <summary>
	/// Исключение, возникающее при выполнении обработчика пользовательского пакета
	/// </summary>
	public class IPCResolverExecuteException : IPCException
	{
		/// <summary>
		/// Wraps an exception thrown by a custom packet handler.
		/// </summary>
		internal IPCResolverExecuteException(Exception ex) : base("Исключение при обработке пользовательского вида пакетов", ex)
		{
		}
	}
}
