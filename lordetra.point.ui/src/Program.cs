/*
 * Starts the tray program: it shows the tools window, starts update services and the service
 * connection, and adds a tray icon. A left click on the icon reopens the tools window and the
 * icon's menu exits.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using lordetra.point.ui.updates;
using lordetra.ui;

namespace lordetra.point.ui {
  static class Program {
    /// <summary>
    /// Окно инструментов в области уведомлений
    /// </summary>
    [STAThread]
    static void Main() {
      Application.EnableVisualStyles();
      Application.SetCompatibleTextRenderingDefault(false);

      var tools = new frmTools();
      UI.PrimaryWindow = tools;
      tools.ShowTools(Point.Empty);

      UpdateServices.Start();
      IPC.Connect();

      var menu = new ContextMenuStrip();
      menu.Items.Add("Выход", null, (s, e) => Application.Exit());
      var tray = new NotifyIcon { Icon = SystemIcons.Application, Text = "Пример Софт", ContextMenuStrip = menu, Visible = true };
      tray.MouseClick += (s, e) => { if (e.Button == MouseButtons.Left) tools.ShowTools(Point.Empty); };

      // The loop runs without a main form, so only Exit ends it; the icon is hidden afterwards so
      // it does not linger.
      Application.Run();
      tray.Visible = false;
    }
  }
}
