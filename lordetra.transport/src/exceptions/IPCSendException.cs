using System;

namespace lordetra.transport.exceptions
{
	/// <summary>
	/// Исключение, возникающее при неудачной отправке сообщения
	/// </summary>
	public class IPCSendException : Exception
	{
		/// <summary>
		/// This derives from Exception directly, so catching IPCException does not catch it.
		/// </summary>
		internal IPCSendException() : base("Не удалось отправить сообщение из-за ошибки")
		{
		}

		internal IPCSendException(string message) : base("Не удалось отправить сообщение из-за ошибки: " + message)
		{
		}

	}
}
