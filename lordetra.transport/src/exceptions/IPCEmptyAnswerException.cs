namespace lordetra.transport.exceptions
{
	/// <summary>
	/// Исключение, возникающее при отсутствии данных в ответе на запрос
	/// </summary>
	public class IPCEmptyAnswerException : IPCException
	{
		/// <summary>
		/// Thrown when a reply is asked for but there is no data to send.
		/// </summary>
		public IPCEmptyAnswerException() : base("Нет данных для отправки ответа")
		{
		}
	}
}
