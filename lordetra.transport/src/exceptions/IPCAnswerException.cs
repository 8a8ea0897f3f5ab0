namespace lordetra.transport.exceptions
{
	/// <summary>
	/// Исключение, возникающее при ошибке в ответе
	/// </summary>
	public class IPCAnswerException : IPCException
	{
		/// <summary>
		/// Only this library can create it. It signals reply parameters that are not valid.
		/// </summary>
		internal IPCAnswerException() : base("Не верные параметры ответа")
		{
		}
	}
}
