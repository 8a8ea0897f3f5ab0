using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DevExpress.Utils.Svg;
using DevExpress.XtraBars;
using lordetra.point.ui.controls;
using lordetra.transport;
using lordetra.transport.coordinator;
using lordetra.transport.messages;
using lordetra.transport.tcp;
using lordetra.ui;
using lordetra.updates.shared.updates;

namespace lordetra.point.ui.updates
{
	/// <summary>
	/// Сервис списка обновляемых приложений
	/// </summary>
	internal static class UpdateServices
	{
		/// <summary>
		/// Изменился список приложений
		/// </summary>
		public static event Action ListChanged;

		/// <summary>
		/// Запуск сервиса
		/// </summary>
		public static void Start()
		{
			// Subscribes to coordinator UpdateApps packets; a second call adds the handler again.
			IPC.Coordinator.Add(typeof(UpdateApps), OnUpdateApps);
		}

		/// <summary>
		/// Получен список обновлений
		/// </summary>
		/// <param name="source">Отправитель</param>
		/// <param name="packet">Данные</param>
		static void OnUpdateApps(ITransport source, DataClass packet)
		{
			UpdateApps update = packet.Deserialize<UpdateApps>();
			foreach(UpdateApp item in update.Apps.Values)
			{
				// Updates the existing instance in place so references held elsewhere see new
				// data; the ID itself is never reassigned.
				if(Items.ContainsKey(item.ID))
				{
					UpdateApp app = Items[item.ID];
					app.CDN = item.CDN;
					app.Logo = item.Logo;
					app.Version = item.Version;
					app.Title = item.Title;
					app.Installed = item.Installed;
					app.MainFile = item.MainFile;
					app.Toolbar = item.Toolbar;
				}
				else
					Items.Add(item.ID, item);
			}

			// Raised once per packet, even when the packet carried no apps.
			ListChanged?.Invoke();
		}

		/// <summary>
		/// Получить список приложений
		/// </summary>
		/// <returns></returns>
		public static List<IDetailedItem> GetItems()
		{
			List<IDetailedItem> list = new List<IDetailedItem>();
			// Builds fresh AppItem wrappers on every call, parsing each logo again.
			foreach(UpdateApp item in Items.Values)
				list.Add(new AppItem(item));
			return list;
		}

		/// <summary>
		/// Информация о приложении
		/// </summary>
		public static Dictionary<string, UpdateApp> Items { get; } = new Dictionary<string, UpdateApp>();
	}
}
