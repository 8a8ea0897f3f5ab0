namespace lordetra.transport.exceptions
{
	/// <summary>
	/// Исключение, возникающее при попытке подключения к действующему сеансу
	/// </summary>
	public class IPCAlreadyConnectedException : IPCException
	{
		/// <summary>
		/// Thrown when a connection is attempted while another one is still active.
		/// </summary>
		public IPCAlreadyConnectedException() : base("Подключение уже установлено. Для повторного подключения необходимо сначала отключить существующее подключение.")
		{
		}
	}
}
