namespace lordetra.transport.exceptions
{
	/// <summary>
	/// Исключения при проблемах с заголовком пакета
	/// </summary>
	public class IPCHeaderException : IPCException
	{
		public IPCHeaderException() : base("Полученные данные содержат не верный заголовок пакета")
		{
		}
		/// <summary>
		/// The detail text is appended after the fixed header-error text.
		/// </summary>
		public IPCHeaderException(string message) : base("Полученные данные содержат не верный заголовок пакета. " + message)
		{
		}
	}
}
