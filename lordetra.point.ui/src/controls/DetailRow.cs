/*
 * Shows one application as a row with icon, title link, version text, progress bars and popup
 * menus, filled from an UpdateApp by SetApp, which must run before any click handler because they
 * all read _app. For service apps, InitService builds a ServiceController named after the main
 * file's product name and a one-second timer whose ticks call UpdateService, which refreshes the
 * status icon and the start, stop and restart items. Menu items send UpdateDoInstallation or
 * UpdateServiceControl messages through IPC.Send, and the installation messages that come back
 * arrive in the Do overloads, which switch the row between its normal and progress layouts.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using lordetra.ui;
using lordetra.updates.shared.updates;
using System.ServiceProcess;
using DevExpress.Utils.Svg;
using ContextMenuStrip = System.Windows.Forms.ContextMenuStrip;

namespace lordetra.point.ui.controls
{
    public partial class DetailRow : XtraUserControl
    {
        private UpdateApp _app;
        /// <summary>
        /// App types whose title link stays enabled once installed; the empty string is listed too,
        /// so an app with Type "" is launched from the link just like "userapp".
        /// </summary>
        private static readonly string[] _enabled = { "userapp", "service", "" };
        /// <summary>
        /// Set only for service apps whose main file exists; RefreshServiceStatus treats null as
        /// "no service" and hides the status icon.
        /// </summary>
        private ServiceController _controller;
        /// <summary>
        /// Created right after _controller and cleared with it everywhere, so a non-null
        /// _controller also means a live timer.
        /// </summary>
        private System.Threading.Timer _checktimer = null;

        public DetailRow()
        {
            this.InitializeComponent();

            this.Disposed += DetailRow_Disposed;

            // Collapsed height, set below the designer's 69; Do(UpdateInstallationComplete)
            // returns to this value after the row has grown to show a progress bar.
            this.Height = 60;

            this.picService.Properties.ContextMenuStrip = new ContextMenuStrip();
        }

        /// <summary>
        /// Обработчик события Dispose
        /// </summary>
        private void DetailRow_Disposed(object sender, EventArgs e)
        {
            // Controller and timer are set and cleared together, so checking the controller is
            // enough to know whether anything needs releasing.
            if (_controller != null)
            {
                ClearController();
            }
        }

        /// <summary>
        /// Nulling both fields matters as well as disposing them: the null controller hides the
        /// status icon, and InitService relies on this to drop an earlier timer before starting a
        /// new one.
        /// </summary>
        private void ClearController()
        {
            _controller?.Dispose();
            _controller = null;
            _checktimer?.Dispose();
            _checktimer = null;
        }

        /// <summary>
        /// Example: Installed 2.1.13 and Version 2.2.0 give "2.1.13 &lt;color=red&gt;(обновление
        /// &lt;b&gt;2.2.0&lt;/b&gt;)&lt;/color&gt;", which lblVersion renders as markup because
        /// AllowHtmlString is on. app.Logo must not be null, since MemoryStream throws on a null
        /// buffer.
        /// </summary>
        public void SetApp(UpdateApp app)
        {
            this._app = app;

            this.lnkTitle.Text = app.Title;

            using (var ms = new MemoryStream(app.Logo))
            {
                picIcon.SvgImage = SvgImage.FromStream(ms);
                if (app.Installed != null)
                {
                    this.lblVersion.Text = app.Installed.ToString();

                    if (app.Installed != app.Version)
                    {
                        this.lblVersion.Text += string.Format(@" <color=red>(обновление <b>{0}</b>)</color>", app.Version);
                    }

                    if (!_enabled.Contains(app.Type))
                    {
                        this.lnkTitle.Enabled = false;
                    }
                }
                else
                {
                    // Not installed: the available version is shown and the title link is
                    // disabled, so there is nothing to launch.
                    this.lblVersion.Text = _app.Version.ToString();
                    this.lnkTitle.Enabled = false;
                }

                // Service apps start status polling here even when not installed; InitService
                // itself returns quietly if the main file is missing, leaving picService hidden as
                // the designer sets it.
                if (app.Type == "service")
                {
                    InitService();
                }
            }
        }

        /// <summary>
        /// The timer waits 1000 ms before its first tick and then fires every 1000 ms, so the
        /// direct UpdateService call fills the status at once instead of a second later.
        /// </summary>
        private void InitService()
        {
            if (File.Exists(_app.MainFile))
            {
                var vi = FileVersionInfo.GetVersionInfo(_app.MainFile);

                if (_controller != null)
                {
                    ClearController();
                }

                _controller = new ServiceController(vi.ProductName);

                _checktimer = new System.Threading.Timer(UpdateService, null, 1000, 1000);

                UpdateService();
            }
        }

        /// <summary>
        /// The object parameter makes this match TimerCallback; its null default lets InitService
        /// call it directly.
        /// </summary>
        private void UpdateService(object state = null)
        {
            try
            {
                // Runs on a thread-pool timer thread (and once from InitService), so the refresh is
                // marshalled to the UI thread. If the service does not exist (Windows error 1060), the
                // controller and timer are dropped, and the next refresh hides the status icon.
                UI.Invoke(RefreshServiceStatus);
            }
            catch (InvalidOperationException ex) when ((ex.InnerException as System.ComponentModel.Win32Exception)?.NativeErrorCode == 1060)
            {
                _controller?.Dispose();
                _controller = null;

                _checktimer?.Dispose();
                _checktimer = null;

                UI.Invoke(RefreshServiceStatus);
            }
        }

        /// <summary>
        /// All three service items and the tooltip are reset first, so any status other than
        /// Stopped or Running, such as a pending state, leaves every action disabled and the
        /// tooltip empty.
        /// </summary>
        private void RefreshServiceStatus()
        {
            this.btnStart.Enabled = false;
            this.btnStop.Enabled = false;
            this.btnRestart.Enabled = false;

            picService.SvgImage = null;
            picService.ToolTip = "";

            if (_controller != null)
            {
                this.picService.Visible = true;

                // ServiceController caches Status, so Refresh is needed for each check to read the
                // current state.
                _controller.Refresh();

                if (_controller.Status == ServiceControllerStatus.Stopped)
                {
                    this.btnStart.Enabled = true;
                    picService.ToolTip = @"Служба " + _controller.ServiceName + @" остановлена";
                }
                else if (_controller.Status == ServiceControllerStatus.Running)
                {
                    this.btnStop.Enabled = true;
                    this.btnRestart.Enabled = true;
                    picService.ToolTip = @"Служба " + _controller.ServiceName + @" работает";
                }
            }
            else
            {
                this.picService.Visible = false;
            }
        }

        /// <summary>
        /// Cursor.Position minus the click offset gives the button's top-left on screen, and adding
        /// its height moves to its bottom edge. Example: cursor (500,300), click at (5,10), height
        /// 23 gives p = (495, 313). Only single left clicks open a menu.
        /// </summary>
        private void btnMenu_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left && e.Clicks == 1)
            {
                var p = Cursor.Position;
                p.X -= e.X;
                p.Y -= e.Y - this.btnMenu.Height;

                if (_app.Installed != null)
                {
                    if (prgValue.Visible) prgValue.Visible = false;
                    if (prgMarq.Visible) prgMarq.Visible = false;
                    mnuAppInstalled.ShowPopup(p, this);
                }
                else
                {
                    mnuAppAvailable.ShowPopup(p, this);
                }
            }
        }

        /// <summary>
        /// Launchable types hide the owning form before starting the main file; a missing file
        /// offers recovery by raising btnRecovery's ItemClick. Service apps open mnuService below
        /// the title with the same offset arithmetic, and other types do nothing.
        /// </summary>
        private void lnkTitle_MouseClick(object sender, MouseEventArgs e)
        {
            if (_app.Type == "userapp" || _app.Type == "")
            {
                FindForm()?.Hide();

                if (File.Exists(_app.MainFile))
                {
                    try
                    {
                        Process.Start(_app.MainFile);
                    }
                    catch (Exception ex)
                    {
                        UI.Error(@"Не удалось запустить " + _app.Title + @" из-за ошибки: " + ex.Message + @". Если проблема повторится - запустите процедуру восстановления.");
                    }
                }
                else
                {
                    if (UI.QuestionImportant("Программа установлена не корректно. Запустить процедуру восстановления?"))
                        btnRecovery.PerformClick();
                }
            }
            else if (_app.Type == "service")
            {
                var p = Cursor.Position;
                p.X -= e.X;
                p.Y -= e.Y - this.lnkTitle.Height;
                mnuService.ShowPopup(p, this);
            }
        }

        /// <summary>
        /// Refreshing just before the menu opens makes the items match the current service state
        /// rather than the last timer tick.
        /// </summary>
        private void mnuService_BeforePopup(object sender, System.ComponentModel.CancelEventArgs e)
        {
            RefreshServiceStatus();
        }

        /// <summary>
        /// btnUpdate is hidden by default and shown only when the available version differs from
        /// the installed one; its bold markup renders because AllowHtmlText is on.
        /// </summary>
        private void mnuAppInstalled_BeforePopup(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.btnUpdate.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
            if (_app.Version != _app.Installed)
            {
                this.btnUpdate.Visibility = DevExpress.XtraBars.BarItemVisibility.Always;
                this.btnUpdate.Caption = string.Format(@"Обновить до <b>{0}</b>", _app.Version);
            }
        }

        /// <summary>
        /// Keeps the status icon 10 px right of the title as the title resizes. Example: title at
        /// x=55, width 84 gives Right 139 and icon Left 149.
        /// </summary>
        private void lnkTitle_SizeChanged(object sender, EventArgs e)
        {
            picService.Left = this.lnkTitle.Bounds.Right + 10;
        }

        public void Do(UpdateInstallationError req)
        {
        }

        /// <summary>
        /// Locks the row and grows it to just below prgValue: its designer Bottom is 51 + 6 = 57,
        /// so the height becomes 62.
        /// </summary>
        internal void Do(UpdateInstallationBegin req)
        {
            UI.Invoke(() =>
            {
                lblVersion.Text = "Подготовка к установке...";
                lnkTitle.Enabled = false;
                btnMenu.Enabled = false;
                prgValue.Visible = true;
                this.Height = prgValue.Bounds.Bottom + 5;
            });
        }

        internal void Do(UpdateInstallationComplete req)
        {
            UI.Invoke(() =>
            {
                lnkTitle.Enabled = true;
                btnMenu.Enabled = true;
                prgValue.Visible = false;
                prgMarq.Visible = false;
                lblVersion.Text = "Установка завершена...";
                this.Height = 60;
            });
        }

        /// <summary>
        /// prgValue.Visible stands for the current mode; if neither bar is showing and IsMarquee is
        /// true, neither branch matches and nothing changes.
        /// </summary>
        internal void Do(UpdateInstallationMarquee req)
        {
            UI.Invoke(() =>
            {
                if (req.IsMarquee && prgValue.Visible)
                {
                    prgMarq.Visible = true;
                    prgValue.Visible = false;
                }
                else if (!req.IsMarquee && !prgValue.Visible)
                {
                    prgValue.Visible = true;
                    prgMarq.Visible = false;
                }
            });
        }

        /// <summary>
        /// Empty titles keep the previous label text, the same rule as the task handler below.
        /// </summary>
        internal void Do(UpdateInstallationProgress req)
        {
            UI.Invoke(() =>
            {
                if (!string.IsNullOrEmpty(req.Title))
                    lblVersion.Text = req.Title;
            });
        }

        internal void Do(UpdateInstallationTask req)
        {
            UI.Invoke(() =>
            {
                if (!string.IsNullOrEmpty(req.Title))
                    lblVersion.Text = req.Title;
            });
        }

        /// <summary>
        /// Example: Total 200 and Position 250 set Maximum to 200 but leave Position unchanged,
        /// because positions above Maximum are skipped.
        /// </summary>
        internal void Do(UpdateInstallationTotalProgress req)
        {
            UI.Invoke(() =>
            {
                if (!prgValue.Visible)
                {
                    prgValue.Visible = true;
                    this.Height = prgValue.Bounds.Bottom + 5;
                    prgMarq.Visible = false;
                }

                if (this.prgValue.Properties.Maximum != req.Total)
                    this.prgValue.Properties.Maximum = req.Total;

                if (this.prgValue.Position != req.Position && req.Position <= this.prgValue.Properties.Maximum) 
                    this.prgValue.Position = req.Position;
            });
        }

        internal void Do(UpdateInstallationCancelable req)
        {
        }

        private void btnUninstall_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            if (UI.Question("Вы действительно хотите удалить " + _app.Title + "?"))
            {
                btnMenu.Enabled = false;
                lnkTitle.Enabled = false;
            }
        }

        /// <summary>
        /// Menu and title stay disabled until Do(UpdateInstallationComplete) re-enables them.
        /// </summary>
        private void btnDoInstall_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            btnMenu.Enabled = false;
            lnkTitle.Enabled = false;

            IPC.Send(new UpdateDoInstallation { AppID = _app.ID, CDN = _app.CDN, Recovery = false });
        }

        /// <summary>
        /// Same request as installing, but with Recovery set to true.
        /// </summary>
        private void btnRecovery_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            btnMenu.Enabled = false;
            lnkTitle.Enabled = false;

            IPC.Send(new UpdateDoInstallation { AppID = _app.ID, CDN = _app.CDN, Recovery = true });
        }

        /// <summary>
        /// These items are enabled only by RefreshServiceStatus while _controller is set, and the
        /// service name sent comes from that controller.
        /// </summary>
        private void btnStart_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            IPC.Send(new UpdateServiceControl { Service = _controller.ServiceName, Action = UpdateServiceControl.Actions.start });
        }

        private void btnStop_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            IPC.Send(new UpdateServiceControl { Service = _controller.ServiceName, Action = UpdateServiceControl.Actions.stop });
        }

        private void btnRestart_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            IPC.Send(new UpdateServiceControl { Service = _controller.ServiceName, Action = UpdateServiceControl.Actions.restart });
        }

        /// <summary>
        /// Sends the same non-recovery request as btnDoInstall_ItemClick; the message carries only
        /// AppID and CDN, not a target version.
        /// </summary>
        private void btnUpdate_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            btnMenu.Enabled = false;
            lnkTitle.Enabled = false;

            IPC.Send(new UpdateDoInstallation { AppID = _app.ID, CDN = _app.CDN, Recovery = false });
        }

        private void btnReinstall_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            btnMenu.Enabled = false;
            lnkTitle.Enabled = false;

            IPC.Send(new UpdateDoInstallation { AppID = _app.ID, CDN = _app.CDN, Recovery = false });
        }
    }
}
