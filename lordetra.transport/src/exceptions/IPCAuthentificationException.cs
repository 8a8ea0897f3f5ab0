namespace lordetra.transport.exceptions
{
	/// <summary>
	/// Исключение, возникающее при ошибке аутентификации
	/// </summary>
	public class IPCAuthentificationException : IPCException
	{
		/// <summary>
		/// Thrown when authorization of a connection fails.
		/// </summary>
		public IPCAuthentificationException() : base("Ошибка авторизации подключения")
		{
		}
	}
}
