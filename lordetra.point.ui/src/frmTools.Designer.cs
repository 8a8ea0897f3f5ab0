namespace lordetra.point.ui
{
    partial class frmTools
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.xtraScrollableControl1 = new DevExpress.XtraEditors.XtraScrollableControl();
            this.tabPrimary = new DevExpress.XtraBars.Navigation.TabPane();
            this.tapMain = new DevExpress.XtraBars.Navigation.TabNavigationPage();
            this.toolsMainList1 = new lordetra.point.ui.controls.ToolsMainList();
            this.tapSettings = new DevExpress.XtraBars.Navigation.TabNavigationPage();
            this.lblLocal = new DevExpress.XtraEditors.LabelControl();
            this.lblServer = new DevExpress.XtraEditors.LabelControl();
            this.labelControl2 = new DevExpress.XtraEditors.LabelControl();
            this.lblServerTitle = new DevExpress.XtraEditors.LabelControl();
            this.panelControl1 = new DevExpress.XtraEditors.PanelControl();
            this.btnSettings = new DevExpress.XtraEditors.SimpleButton();
            this.lnkLogin = new DevExpress.XtraEditors.HyperlinkLabelControl();
            this.lblUser = new DevExpress.XtraEditors.LabelControl();
            this.picAvatar = new DevExpress.XtraEditors.PictureEdit();
            this.xtraScrollableControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tabPrimary)).BeginInit();
            this.tabPrimary.SuspendLayout();
            this.tapMain.SuspendLayout();
            this.tapSettings.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl1)).BeginInit();
            this.panelControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picAvatar.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // xtraScrollableControl1
            // 
            this.xtraScrollableControl1.Appearance.BackColor = System.Drawing.Color.White;
            this.xtraScrollableControl1.Appearance.Options.UseBackColor = true;
            this.xtraScrollableControl1.Controls.Add(this.tabPrimary);
            this.xtraScrollableControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.xtraScrollableControl1.Location = new System.Drawing.Point(0, 83);
            this.xtraScrollableControl1.Name = "xtraScrollableControl1";
            this.xtraScrollableControl1.Size = new System.Drawing.Size(341, 399);
            this.xtraScrollableControl1.TabIndex = 0;
            // 
            // tabPrimary
            // 
            this.tabPrimary.Controls.Add(this.tapMain);
            this.tabPrimary.Controls.Add(this.tapSettings);
            this.tabPrimary.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabPrimary.Location = new System.Drawing.Point(0, 0);
            this.tabPrimary.Name = "tabPrimary";
            // 
            // tabPrimary.PageProperties
            // 
            this.tabPrimary.PageProperties.AppearanceCaption.BackColor = System.Drawing.Color.White;
            this.tabPrimary.PageProperties.AppearanceCaption.BackColor2 = System.Drawing.Color.White;
            this.tabPrimary.PageProperties.AppearanceCaption.Options.UseBackColor = true;
            this.tabPrimary.Pages.AddRange(new DevExpress.XtraBars.Navigation.NavigationPageBase[] {
            this.tapMain,
            this.tapSettings});
            this.tabPrimary.RegularSize = new System.Drawing.Size(341, 399);
            this.tabPrimary.SelectedPage = this.tapMain;
            this.tabPrimary.Size = new System.Drawing.Size(341, 399);
            this.tabPrimary.TabIndex = 0;
            this.tabPrimary.Text = "tabPane1";
            // 
            // tapMain
            // 
            this.tapMain.Caption = "Приложения";
            this.tapMain.Controls.Add(this.toolsMainList1);
            this.tapMain.Name = "tapMain";
            this.tapMain.Size = new System.Drawing.Size(341, 366);
            // 
            // toolsMainList1
            // 
            this.toolsMainList1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.toolsMainList1.Location = new System.Drawing.Point(0, 0);
            this.toolsMainList1.Name = "toolsMainList1";
            this.toolsMainList1.Padding = new System.Windows.Forms.Padding(3);
            this.toolsMainList1.Size = new System.Drawing.Size(341, 366);
            this.toolsMainList1.TabIndex = 0;
            // 
            // tapSettings
            // 
            this.tapSettings.Caption = "Настройки";
            this.tapSettings.Controls.Add(this.lblLocal);
            this.tapSettings.Controls.Add(this.lblServer);
            this.tapSettings.Controls.Add(this.labelControl2);
            this.tapSettings.Controls.Add(this.lblServerTitle);
            this.tapSettings.Name = "tapSettings";
            this.tapSettings.Size = new System.Drawing.Size(341, 362);
            // 
            // lblLocal
            // 
            this.lblLocal.Location = new System.Drawing.Point(129, 19);
            this.lblLocal.Name = "lblLocal";
            this.lblLocal.Size = new System.Drawing.Size(17, 13);
            this.lblLocal.TabIndex = 1;
            this.lblLocal.Text = "н/д";
            // 
            // lblServer
            // 
            this.lblServer.Location = new System.Drawing.Point(129, 38);
            this.lblServer.Name = "lblServer";
            this.lblServer.Size = new System.Drawing.Size(17, 13);
            this.lblServer.TabIndex = 1;
            this.lblServer.Text = "н/д";
            // 
            // labelControl2
            // 
            this.labelControl2.Location = new System.Drawing.Point(20, 19);
            this.labelControl2.Name = "labelControl2";
            this.labelControl2.Size = new System.Drawing.Size(103, 13);
            this.labelControl2.TabIndex = 0;
            this.labelControl2.Text = "Локальные службы:";
            // 
            // lblServerTitle
            // 
            this.lblServerTitle.Location = new System.Drawing.Point(82, 38);
            this.lblServerTitle.Name = "lblServerTitle";
            this.lblServerTitle.Size = new System.Drawing.Size(41, 13);
            this.lblServerTitle.TabIndex = 0;
            this.lblServerTitle.Text = "Сервер:";
            // 
            // panelControl1
            // 
            this.panelControl1.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.panelControl1.Controls.Add(this.btnSettings);
            this.panelControl1.Controls.Add(this.lnkLogin);
            this.panelControl1.Controls.Add(this.lblUser);
            this.panelControl1.Controls.Add(this.picAvatar);
            this.panelControl1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelControl1.Location = new System.Drawing.Point(0, 0);
            this.panelControl1.Name = "panelControl1";
            this.panelControl1.Size = new System.Drawing.Size(341, 83);
            this.panelControl1.TabIndex = 1;
            // 
            // btnSettings
            // 
            this.btnSettings.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSettings.AutoSize = true;
            this.btnSettings.ImageOptions.SvgImage = global::lordetra.point.ui.Properties.Resources.settings;
            this.btnSettings.ImageOptions.SvgImageSize = new System.Drawing.Size(17, 17);
            this.btnSettings.Location = new System.Drawing.Point(306, 12);
            this.btnSettings.Name = "btnSettings";
            this.btnSettings.PaintStyle = DevExpress.XtraEditors.Controls.PaintStyles.Light;
            this.btnSettings.Size = new System.Drawing.Size(23, 22);
            this.btnSettings.TabIndex = 3;
            this.btnSettings.Click += new System.EventHandler(this.btnSettings_Click);
            // 
            // lnkLogin
            // 
            this.lnkLogin.Location = new System.Drawing.Point(82, 47);
            this.lnkLogin.Name = "lnkLogin";
            this.lnkLogin.Size = new System.Drawing.Size(30, 13);
            this.lnkLogin.TabIndex = 2;
            this.lnkLogin.Text = "Войти";
            // 
            // lblUser
            // 
            this.lblUser.Appearance.FontSizeDelta = 2;
            this.lblUser.Appearance.FontStyleDelta = System.Drawing.FontStyle.Bold;
            this.lblUser.Appearance.Options.UseFont = true;
            this.lblUser.Location = new System.Drawing.Point(81, 29);
            this.lblUser.Name = "lblUser";
            this.lblUser.Size = new System.Drawing.Size(104, 17);
            this.lblUser.TabIndex = 1;
            this.lblUser.Text = "Пользователь";
            // 
            // picAvatar
            // 
            this.picAvatar.EditValue = global::lordetra.point.ui.Properties.Resources.noavatar2;
            this.picAvatar.Location = new System.Drawing.Point(12, 13);
            this.picAvatar.Name = "picAvatar";
            this.picAvatar.Properties.AllowFocused = false;
            this.picAvatar.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.picAvatar.Properties.Appearance.Options.UseBackColor = true;
            this.picAvatar.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.picAvatar.Properties.ShowCameraMenuItem = DevExpress.XtraEditors.Controls.CameraMenuItemVisibility.Auto;
            this.picAvatar.Properties.ShowMenu = false;
            this.picAvatar.Properties.SizeMode = DevExpress.XtraEditors.Controls.PictureSizeMode.Zoom;
            this.picAvatar.Size = new System.Drawing.Size(56, 58);
            this.picAvatar.TabIndex = 0;
            // 
            // frmTools
            // 
            this.Appearance.BackColor = System.Drawing.Color.White;
            this.Appearance.Options.UseBackColor = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(341, 482);
            this.ControlBox = false;
            this.Controls.Add(this.xtraScrollableControl1);
            this.Controls.Add(this.panelControl1);
            this.FormBorderEffect = DevExpress.XtraEditors.FormBorderEffect.Default;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "frmTools";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.TopMost = true;
            this.xtraScrollableControl1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.tabPrimary)).EndInit();
            this.tabPrimary.ResumeLayout(false);
            this.tapMain.ResumeLayout(false);
            this.tapSettings.ResumeLayout(false);
            this.tapSettings.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl1)).EndInit();
            this.panelControl1.ResumeLayout(false);
            this.panelControl1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picAvatar.Properties)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private DevExpress.XtraEditors.XtraScrollableControl xtraScrollableControl1;
        private DevExpress.XtraEditors.PanelControl panelControl1;
        private DevExpress.XtraEditors.PictureEdit picAvatar;
        private DevExpress.XtraEditors.LabelControl lblUser;
        private DevExpress.XtraEditors.HyperlinkLabelControl lnkLogin;
        private DevExpress.XtraBars.Navigation.TabPane tabPrimary;
        private DevExpress.XtraBars.Navigation.TabNavigationPage tapMain;
        private DevExpress.XtraBars.Navigation.TabNavigationPage tapSettings;
        private DevExpress.XtraEditors.LabelControl lblServer;
        private DevExpress.XtraEditors.LabelControl lblServerTitle;
        private DevExpress.XtraEditors.LabelControl lblLocal;
        private DevExpress.XtraEditors.LabelControl labelControl2;
        private DevExpress.XtraEditors.SimpleButton btnSettings;
        private lordetra.point.ui.controls.ToolsMainList toolsMainList1;
    }
}
