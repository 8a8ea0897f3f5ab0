using System;

namespace lordetra.transport.exceptions
{
	/// <summary>
	/// Исключение, которое возникает при обрыве подключения
	/// </summary>
	public class IPCDisconnectException : IPCException
	{
		public IPCDisconnectException() : base("Подключение разорвано")
		{
		}
		/// <summary>
		/// The inner exception carries the I/O failure that caused the disconnect.
		/// </summary>
		public IPCDisconnectException(Exception ex) : base("Подключение разорвано", ex)
		{

		}
	}
}
