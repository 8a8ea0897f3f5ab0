using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using lordetra.point.ui.settings.devices;
using lordetra.ui;

namespace lordetra.point.ui.settings.server
{
	/// <summary>
	/// Параметры подключения к серверу
	/// </summary>
	internal class SettingsServer : SettingsTopic
	{
		EditorServer _editor;

		/// <summary>
		/// Конструктор
		/// </summary>
		public SettingsServer()
		{
			// This ID keys the topic in SettingsTopic.Topics, so it must be unique among plugins.
			ID = "server_connect";
			Name = "Сервер";
		}

		/// <summary>
		/// Получить содержимое
		/// </summary>
		/// <returns></returns>
		public override Control GetEditor()
		{
			// Reuses one editor per topic and recreates it only after the old one has been
			// disposed.
			if (_editor == null || _editor.IsDisposed)
			{
				_editor = new EditorServer();
			}
			return _editor;
		}

		/// <summary>
		/// Has no body, so calling it saves nothing.
		/// </summary>
		public override void Save()
		{
		}
	}
}
