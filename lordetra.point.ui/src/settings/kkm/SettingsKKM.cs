/*
 * Settings topic for the KKM page under the "devices" parent, which it also declares as a group,
 * and which serves one reused editor control.
 */
using System.Windows.Forms;
using lordetra.point.ui.settings.devices;
using lordetra.ui;

namespace lordetra.point.ui.settings.kkm
{
	/// <summary>
	/// Параметры ККМ
	/// </summary>
	internal class SettingsKKM : SettingsTopic
	{
		SettingsEditorKKM _editor;

		/// <summary>
		/// Конструктор
		/// </summary>
		public SettingsKKM()
		{
			ID = "kkm";
			Name = "ККМ";
			ParentID = "devices";
			Groups.Add(new SettingsGroup("devices", "Оборудование"));
		}

		/// <summary>
		/// Получить содержимое
		/// </summary>
		/// <returns></returns>
		public override Control GetEditor()
		{
			// A disposed editor is replaced with a new one, and a live one is returned again.
			if (_editor == null || _editor.IsDisposed)
			{
				_editor = new SettingsEditorKKM();
			}
			return _editor;
		}

		public override void Save()
		{
		}
	}
}
