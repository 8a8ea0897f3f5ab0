/*
 * Exception whose message reports a timeout receiving a packet header.
 */
namespace lordetra.transport.exceptions
{
	public class IPCHeaderTimeoutException : IPCException
	{
		public IPCHeaderTimeoutException() : base("Таймаут получения заголовка пакета")
		{

		}
	}
}
