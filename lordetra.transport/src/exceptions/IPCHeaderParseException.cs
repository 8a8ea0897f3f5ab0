using System;

namespace lordetra.transport.exceptions
{
	/// <summary>
	/// Исключение, возникающее при ошибке распаковки заголовка пакета
	/// </summary>
	public class IPCHeaderParseException : IPCException
	{
		/// <summary>
		/// The exception that is passed in is not kept as the inner exception.
		/// </summary>
		internal IPCHeaderParseException(Exception ex) : base("Ошибка распаковки данных заголовка пакета. Не верный формат данных.")
		{
		}
	}
}
