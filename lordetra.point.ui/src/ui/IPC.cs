using lordetra.point.ui.Properties;
using lordetra.transport;
using lordetra.transport.coordinator;

namespace lordetra.ui
{
	/// <summary>
	/// Связь с локальной службой обновлений (IPCClient переподключается сам)
	/// </summary>
	public static class IPC
	{
		static readonly IPCClient _client = new IPCClient();

		public static bool IsConnected => _client.IsConnected;

		public static Coordinator Coordinator => _client.Coordinator;

		/// <summary>
		/// Подключение к службе по настройкам IPCPoint, IPCKey и IPCIV
		/// </summary>
		public static void Connect()
		{
			_client.Connected += App.OnIPCConnected;
			_client.Disconnected += App.OnIPCDisconnected;
			_client.ConnectTCP(Settings.Default.IPCPoint, Settings.Default.IPCKey, Settings.Default.IPCIV);
		}

		/// <summary>
		/// Пока связи нет, сообщение не отправляется
		/// </summary>
		public static void Send(object obj)
		{
			if (_client.IsConnected)
				_client.Send(obj);
		}

		internal static void Request(object obj, RequestResult.RequestResultHandler result) => _ = _client.Request(obj, result);
	}
}
