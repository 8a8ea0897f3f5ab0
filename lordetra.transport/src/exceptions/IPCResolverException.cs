namespace lordetra.transport.exceptions
{
	/// <summary>
	/// Исключение, возникающее при неверном идентификаторе пользовательского типа пакетов
	/// </summary>
	internal class IPCResolverException : IPCException
	{
		/// <summary>
		/// The message states that custom packet type IDs start at 1000.
		/// </summary>
		public IPCResolverException() : base("Не верный идентификатор пользовательского типа пакета. Нумерация пользовательских типов пакетов начинается с 1000.")
		{
		}
	}
}
