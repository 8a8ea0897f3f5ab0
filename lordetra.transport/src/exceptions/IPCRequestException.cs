namespace lordetra.transport.exceptions
{
	/// <summary>
	/// Исключение, возникающее при ошибке запроса (неправильно сформирован или т.д.)
	/// </summary>
	public class IPCRequestException : IPCException
	{
		internal IPCRequestException() : base("Ошибка запроса")
		{
		}

		/// <summary>
		/// This overload uses the given message as it stands, with no prefix.
		/// </summary>
		internal IPCRequestException(string message) : base(message)
		{
		}
	}
}
