namespace lordetra.transport.exceptions
{
	/// <summary>
	/// Исключение, возникающее при неактивном обработчике пользовательских пакетов
	/// </summary>
	public class IPCNoResolverException : IPCException
	{
		/// <summary>
		/// The message includes the custom packet type code that has no handler.
		/// </summary>
		internal IPCNoResolverException(int id) : base(string.Format("Не определен обработчик пользовательского типа пактов с кодом {0}", id))
		{
		}
	}
}
