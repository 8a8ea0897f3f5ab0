using System;
using lordetra.protocols.settings;

namespace lordetra.ui
{
	/// <summary>
	/// Состояние программы: связь со службой и сервер развертывания
	/// </summary>
	public static class App
	{
		/// <summary>
		/// Состояние изменилось (подключение, отключение, ответ службы)
		/// </summary>
		public static event Action UIRefresh;

		/// <summary>
		/// Сервер развертывания по данным службы
		/// </summary>
		public static string IPCServer { get; private set; } = "н/д";

		/// <summary>
		/// Доступен ли сервер развертывания
		/// </summary>
		public static bool IPCConnected { get; private set; }

		internal static void OnIPCConnected()
		{
			UIRefresh?.Invoke();
			IPC.Request(new SettingsGetServer(), result =>
			{
				if (result.IsOK && result.Is(typeof(SettingsGetServerResult)))
				{
					var server = result.Deserialize<SettingsGetServerResult>();
					IPCServer = server.EndPoint;
					IPCConnected = server.IsConnected;
				}
				UIRefresh?.Invoke();
			});
		}

		internal static void OnIPCDisconnected()
		{
			IPCConnected = false;
			UIRefresh?.Invoke();
		}
	}
}
