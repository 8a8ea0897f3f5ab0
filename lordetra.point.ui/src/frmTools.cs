/*
 * Shows local-service and server connection status, re-reading it on every App.UIRefresh, and
 * opens as a bottom-of-screen tool window via ShowTools; the settings button swaps this window for
 * the settings window.
 */
using DevExpress.XtraBars.Navigation;
using DevExpress.XtraEditors;
using System;
using System.Drawing;
using System.Windows.Forms;
using lordetra.point.ui.controls;
using lordetra.ui;

namespace lordetra.point.ui {
  public partial class frmTools : XtraForm {
    public frmTools() {
      InitializeComponent();
      // The static event holds a reference to this form, so it is removed in FrmTools_Disposed.
      App.UIRefresh += App_UIRefresh;
      Disposed += FrmTools_Disposed;
      RefreshUI();
    }
    private void App_UIRefresh() {
      // UIRefresh may fire off the UI thread, so the handler re-invokes itself on it.
      if (InvokeRequired) {
        Invoke(new Action(App_UIRefresh));
        return;
      }
      RefreshUI();
    }
    private void RefreshUI() {
      this.lblLocal.Text = IPC.IsConnected ? "Активны" : "Неактивны";
      this.lblServer.Text = App.IPCServer + (App.IPCConnected ? " (активен)" : " (недоступен)");
      this.btnSettings.Enabled = IPC.IsConnected;
    }
    private void FrmTools_Disposed(object sender, EventArgs e) {
      Disposed -= FrmTools_Disposed;
      App.UIRefresh -= App_UIRefresh;
    }
    private void Reposition(Point point) {
      // (0,0) means "at the cursor". Example: width 341, X=1900, wa.Right=1920 gives Left=1730,
      // then clamped to 1579.
      Point p = point.X == 0 && point.Y == 0 ? Cursor.Position : point;
      var screen = Screen.FromPoint(p);
      var wa = screen.WorkingArea;
      this.Top = wa.Bottom - this.Height;
      this.Left = p.X - this.Width / 2;
      if (this.Left + this.Width > wa.Right) this.Left = wa.Right - this.Width;
    }
    public void ShowTools(Point point) {
      Reposition(point);
      Show();
    }

    private void btnSettings_Click(object sender, EventArgs e) {
      Hide();
      if (UIU.Settings.Visible) UIU.Settings.Activate();
      else UIU.Settings.Show(UI.PrimaryWindow);
    }
  }
}
