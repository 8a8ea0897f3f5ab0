/*
 * Shows the deploy server and its connection state from App and redraws them on each
 * App.UIRefresh. It unsubscribes when disposed, so the static event holds no dead control.
 */
using System.Windows.Forms;
using DevExpress.XtraEditors;
using lordetra.ui;

namespace lordetra.point.ui.settings.devices
{
	/// <summary>
	/// Сервер развертывания и его доступность
	/// </summary>
	internal class EditorServer : XtraUserControl
	{
		readonly LabelControl _server = new LabelControl { Left = 12, Top = 12 };
		readonly LabelControl _state = new LabelControl { Left = 12, Top = 36 };

		public EditorServer()
		{
			Controls.Add(_server);
			Controls.Add(_state);
			RefreshState();
			App.UIRefresh += App_UIRefresh;
			Disposed += (s, e) => App.UIRefresh -= App_UIRefresh;
		}

		void App_UIRefresh()
		{
			// UIRefresh may be raised off the UI thread, so the update is posted to the control's
			// thread.
			if (InvokeRequired) BeginInvoke(new MethodInvoker(RefreshState));
			else RefreshState();
		}

		void RefreshState()
		{
			_server.Text = "Сервер: " + App.IPCServer;
			_state.Text = App.IPCConnected ? "Подключен" : "Нет подключения";
		}
	}

	/// <summary>
	/// Параметры ККМ: в программе пока нечего показать
	/// </summary>
	internal class SettingsEditorKKM : XtraUserControl
	{
	}
}
