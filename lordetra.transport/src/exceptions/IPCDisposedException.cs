namespace lordetra.transport.exceptions
{
	/// <summary>
	/// Исключение, возникающее при попытке использовать уничтоженное подключение
	/// </summary>
	public class IPCDisposedException : IPCException
	{
		/// <summary>
		/// Thrown on I/O attempted after the connection has been disposed.
		/// </summary>
		public IPCDisposedException() : base("Подключение было уничтожено. Операции ввода-вывода недоступны")
		{
		}
	}
}
