namespace lordetra.point.ui.controls
{
    partial class DetailRow
    {
        /// <summary> 
        /// Требуется переменная конструктора.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Освободить все используемые ресурсы.
        /// </summary>
        /// <param name="disposing">истинно, если управляемый ресурс должен быть удален; иначе ложно.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Код, автоматически созданный конструктором компонентов

        /// <summary> 
        /// Метод необходим для поддержки конструктора — не изменяйте 
        /// содержимое этого метода с помощью редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            lnkTitle = new DevExpress.XtraEditors.HyperlinkLabelControl();
            lblVersion = new DevExpress.XtraEditors.LabelControl();
            prgValue = new DevExpress.XtraEditors.ProgressBarControl();
            btnMenu = new DevExpress.XtraEditors.SimpleButton();
            mnuAppInstalled = new DevExpress.XtraBars.PopupMenu(components);
            barButtonItem1 = new DevExpress.XtraBars.BarButtonItem();
            btnWhatsNew2 = new DevExpress.XtraBars.BarButtonItem();
            btnUpdate = new DevExpress.XtraBars.BarButtonItem();
            btnReinstall = new DevExpress.XtraBars.BarButtonItem();
            btnRecovery = new DevExpress.XtraBars.BarButtonItem();
            btnUninstall = new DevExpress.XtraBars.BarButtonItem();
            barManager1 = new DevExpress.XtraBars.BarManager(components);
            barDockControlTop = new DevExpress.XtraBars.BarDockControl();
            barDockControlBottom = new DevExpress.XtraBars.BarDockControl();
            barDockControlLeft = new DevExpress.XtraBars.BarDockControl();
            barDockControlRight = new DevExpress.XtraBars.BarDockControl();
            btnStart = new DevExpress.XtraBars.BarButtonItem();
            btnStop = new DevExpress.XtraBars.BarButtonItem();
            btnRestart = new DevExpress.XtraBars.BarButtonItem();
            btnDoInstall = new DevExpress.XtraBars.BarButtonItem();
            mnuService = new DevExpress.XtraBars.PopupMenu(components);
            mnuAppAvailable = new DevExpress.XtraBars.PopupMenu(components);
            picService = new DevExpress.XtraEditors.PictureEdit();
            prgMarq = new DevExpress.XtraEditors.MarqueeProgressBarControl();
            picIcon = new DevExpress.XtraEditors.SvgImageBox();
            ((System.ComponentModel.ISupportInitialize)prgValue.Properties).BeginInit();
            ((System.ComponentModel.ISupportInitialize)mnuAppInstalled).BeginInit();
            ((System.ComponentModel.ISupportInitialize)barManager1).BeginInit();
            ((System.ComponentModel.ISupportInitialize)mnuService).BeginInit();
            ((System.ComponentModel.ISupportInitialize)mnuAppAvailable).BeginInit();
            ((System.ComponentModel.ISupportInitialize)picService.Properties).BeginInit();
            ((System.ComponentModel.ISupportInitialize)prgMarq.Properties).BeginInit();
            ((System.ComponentModel.ISupportInitialize)picIcon).BeginInit();
            SuspendLayout();
            // 
            // lnkTitle
            // 
            lnkTitle.Appearance.FontSizeDelta = 2;
            lnkTitle.Appearance.FontStyleDelta = System.Drawing.FontStyle.Bold;
            lnkTitle.Appearance.Options.UseFont = true;
            lnkTitle.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            lnkTitle.Location = new System.Drawing.Point(55, 13);
            lnkTitle.Name = "lnkTitle";
            lnkTitle.Size = new System.Drawing.Size(84, 17);
            lnkTitle.TabIndex = 1;
            lnkTitle.Text = "3D Генплан";
            lnkTitle.SizeChanged += lnkTitle_SizeChanged;
            lnkTitle.MouseClick += lnkTitle_MouseClick;
            // 
            // lblVersion
            // 
            lblVersion.AllowHtmlString = true;
            lblVersion.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            lblVersion.Appearance.Options.UseTextOptions = true;
            lblVersion.Appearance.TextOptions.Trimming = DevExpress.Utils.Trimming.EllipsisCharacter;
            lblVersion.AutoEllipsis = true;
            lblVersion.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            lblVersion.Location = new System.Drawing.Point(55, 31);
            lblVersion.Name = "lblVersion";
            lblVersion.Size = new System.Drawing.Size(264, 13);
            lblVersion.TabIndex = 2;
            lblVersion.Text = "2.1.13";
            // 
            // prgValue
            // 
            prgValue.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            prgValue.Location = new System.Drawing.Point(55, 51);
            prgValue.Name = "prgValue";
            prgValue.Size = new System.Drawing.Size(263, 6);
            prgValue.TabIndex = 3;
            prgValue.Visible = false;
            // 
            // btnMenu
            // 
            btnMenu.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            btnMenu.ButtonStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            btnMenu.Cursor = System.Windows.Forms.Cursors.Hand;
            btnMenu.ImageOptions.ImageToTextAlignment = DevExpress.XtraEditors.ImageAlignToText.TopCenter;
            btnMenu.ImageOptions.SvgImageSize = new System.Drawing.Size(7, 16);
            btnMenu.Location = new System.Drawing.Point(314, 14);
            btnMenu.Name = "btnMenu";
            btnMenu.ShowFocusRectangle = DevExpress.Utils.DefaultBoolean.False;
            btnMenu.Size = new System.Drawing.Size(14, 23);
            btnMenu.TabIndex = 4;
            btnMenu.ToolTip = "Меню приложения";
            btnMenu.MouseClick += btnMenu_MouseClick;
            // 
            // mnuAppInstalled
            // 
            mnuAppInstalled.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] { new DevExpress.XtraBars.LinkPersistInfo(barButtonItem1), new DevExpress.XtraBars.LinkPersistInfo(btnWhatsNew2), new DevExpress.XtraBars.LinkPersistInfo(btnUpdate, true), new DevExpress.XtraBars.LinkPersistInfo(btnReinstall), new DevExpress.XtraBars.LinkPersistInfo(btnRecovery), new DevExpress.XtraBars.LinkPersistInfo(btnUninstall) });
            mnuAppInstalled.Manager = barManager1;
            mnuAppInstalled.Name = "mnuAppInstalled";
            mnuAppInstalled.BeforePopup += mnuAppInstalled_BeforePopup;
            // 
            // barButtonItem1
            // 
            barButtonItem1.Caption = "Настройки";
            barButtonItem1.Id = 0;
            barButtonItem1.Name = "barButtonItem1";
            // 
            // btnWhatsNew2
            // 
            btnWhatsNew2.Caption = "Что нового?";
            btnWhatsNew2.Id = 1;
            btnWhatsNew2.Name = "btnWhatsNew2";
            // 
            // btnUpdate
            // 
            btnUpdate.AllowHtmlText = DevExpress.Utils.DefaultBoolean.True;
            btnUpdate.Caption = "Обновить";
            btnUpdate.Id = 8;
            btnUpdate.Name = "btnUpdate";
            btnUpdate.ItemClick += btnUpdate_ItemClick;
            // 
            // btnReinstall
            // 
            btnReinstall.Caption = "Переустановить...";
            btnReinstall.Hint = "Переустановить приложение...";
            btnReinstall.Id = 9;
            btnReinstall.Name = "btnReinstall";
            btnReinstall.ItemClick += btnReinstall_ItemClick;
            // 
            // btnRecovery
            // 
            btnRecovery.Caption = "Восстановить";
            btnRecovery.Hint = "Полная переустановка приложения...";
            btnRecovery.Id = 6;
            btnRecovery.Name = "btnRecovery";
            btnRecovery.ItemClick += btnRecovery_ItemClick;
            // 
            // btnUninstall
            // 
            btnUninstall.Caption = "Удалить";
            btnUninstall.Id = 2;
            btnUninstall.Name = "btnUninstall";
            btnUninstall.ItemClick += btnUninstall_ItemClick;
            // 
            // barManager1
            // 
            barManager1.DockControls.Add(barDockControlTop);
            barManager1.DockControls.Add(barDockControlBottom);
            barManager1.DockControls.Add(barDockControlLeft);
            barManager1.DockControls.Add(barDockControlRight);
            barManager1.Form = this;
            barManager1.Items.AddRange(new DevExpress.XtraBars.BarItem[] { barButtonItem1, btnWhatsNew2, btnUninstall, btnStart, btnStop, btnRestart, btnRecovery, btnDoInstall, btnUpdate, btnReinstall });
            barManager1.MaxItemId = 10;
            // 
            // barDockControlTop
            // 
            barDockControlTop.CausesValidation = false;
            barDockControlTop.Dock = System.Windows.Forms.DockStyle.Top;
            barDockControlTop.Location = new System.Drawing.Point(0, 0);
            barDockControlTop.Manager = barManager1;
            barDockControlTop.Size = new System.Drawing.Size(334, 0);
            // 
            // barDockControlBottom
            // 
            barDockControlBottom.CausesValidation = false;
            barDockControlBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            barDockControlBottom.Location = new System.Drawing.Point(0, 69);
            barDockControlBottom.Manager = barManager1;
            barDockControlBottom.Size = new System.Drawing.Size(334, 0);
            // 
            // barDockControlLeft
            // 
            barDockControlLeft.CausesValidation = false;
            barDockControlLeft.Dock = System.Windows.Forms.DockStyle.Left;
            barDockControlLeft.Location = new System.Drawing.Point(0, 0);
            barDockControlLeft.Manager = barManager1;
            barDockControlLeft.Size = new System.Drawing.Size(0, 69);
            // 
            // barDockControlRight
            // 
            barDockControlRight.CausesValidation = false;
            barDockControlRight.Dock = System.Windows.Forms.DockStyle.Right;
            barDockControlRight.Location = new System.Drawing.Point(334, 0);
            barDockControlRight.Manager = barManager1;
            barDockControlRight.Size = new System.Drawing.Size(0, 69);
            // 
            // btnStart
            // 
            btnStart.Caption = "Запустить";
            btnStart.Id = 3;
            btnStart.Name = "btnStart";
            btnStart.ItemClick += btnStart_ItemClick;
            // 
            // btnStop
            // 
            btnStop.Caption = "Остановить";
            btnStop.Id = 4;
            btnStop.Name = "btnStop";
            btnStop.ItemClick += btnStop_ItemClick;
            // 
            // btnRestart
            // 
            btnRestart.Caption = "Перезапустить";
            btnRestart.Id = 5;
            btnRestart.Name = "btnRestart";
            btnRestart.ItemClick += btnRestart_ItemClick;
            // 
            // btnDoInstall
            // 
            btnDoInstall.Caption = "Установить";
            btnDoInstall.Id = 7;
            btnDoInstall.Name = "btnDoInstall";
            btnDoInstall.ItemClick += btnDoInstall_ItemClick;
            // 
            // mnuService
            // 
            mnuService.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] { new DevExpress.XtraBars.LinkPersistInfo(btnStart), new DevExpress.XtraBars.LinkPersistInfo(btnStop), new DevExpress.XtraBars.LinkPersistInfo(btnRestart) });
            mnuService.Manager = barManager1;
            mnuService.Name = "mnuService";
            mnuService.BeforePopup += mnuService_BeforePopup;
            // 
            // mnuAppAvailable
            // 
            mnuAppAvailable.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] { new DevExpress.XtraBars.LinkPersistInfo(btnWhatsNew2), new DevExpress.XtraBars.LinkPersistInfo(btnDoInstall) });
            mnuAppAvailable.Manager = barManager1;
            mnuAppAvailable.Name = "mnuAppAvailable";
            // 
            // picService
            // 
            picService.Location = new System.Drawing.Point(143, 16);
            picService.MenuManager = barManager1;
            picService.Name = "picService";
            picService.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
            picService.Properties.Appearance.Options.UseBackColor = true;
            picService.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            picService.Properties.ShowCameraMenuItem = DevExpress.XtraEditors.Controls.CameraMenuItemVisibility.Auto;
            picService.Properties.SizeMode = DevExpress.XtraEditors.Controls.PictureSizeMode.Zoom;
            picService.Size = new System.Drawing.Size(15, 15);
            picService.TabIndex = 9;
            picService.ToolTip = "Статус сервиса";
            picService.Visible = false;
            // 
            // prgMarq
            // 
            prgMarq.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            prgMarq.EditValue = 0;
            prgMarq.Location = new System.Drawing.Point(55, 50);
            prgMarq.MenuManager = barManager1;
            prgMarq.Name = "prgMarq";
            prgMarq.Size = new System.Drawing.Size(263, 6);
            prgMarq.TabIndex = 14;
            prgMarq.Visible = false;
            // 
            // picIcon
            // 
            picIcon.Location = new System.Drawing.Point(14, 13);
            picIcon.Name = "picIcon";
            picIcon.Size = new System.Drawing.Size(32, 32);
            picIcon.SizeMode = DevExpress.XtraEditors.SvgImageSizeMode.Squeeze;
            picIcon.SvgImage = Properties.Resources.posapp;
            picIcon.TabIndex = 19;
            // 
            // DetailRow
            // 
            Appearance.BackColor = System.Drawing.Color.White;
            Appearance.Options.UseBackColor = true;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Controls.Add(picIcon);
            Controls.Add(prgMarq);
            Controls.Add(picService);
            Controls.Add(btnMenu);
            Controls.Add(prgValue);
            Controls.Add(lblVersion);
            Controls.Add(lnkTitle);
            Controls.Add(barDockControlLeft);
            Controls.Add(barDockControlRight);
            Controls.Add(barDockControlBottom);
            Controls.Add(barDockControlTop);
            Name = "DetailRow";
            Size = new System.Drawing.Size(334, 69);
            ((System.ComponentModel.ISupportInitialize)prgValue.Properties).EndInit();
            ((System.ComponentModel.ISupportInitialize)mnuAppInstalled).EndInit();
            ((System.ComponentModel.ISupportInitialize)barManager1).EndInit();
            ((System.ComponentModel.ISupportInitialize)mnuService).EndInit();
            ((System.ComponentModel.ISupportInitialize)mnuAppAvailable).EndInit();
            ((System.ComponentModel.ISupportInitialize)picService.Properties).EndInit();
            ((System.ComponentModel.ISupportInitialize)prgMarq.Properties).EndInit();
            ((System.ComponentModel.ISupportInitialize)picIcon).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private DevExpress.XtraEditors.HyperlinkLabelControl lnkTitle;
        private DevExpress.XtraEditors.LabelControl lblVersion;
        private DevExpress.XtraEditors.ProgressBarControl prgValue;
        private DevExpress.XtraEditors.SimpleButton btnMenu;
        private DevExpress.XtraBars.PopupMenu mnuAppInstalled;
        private DevExpress.XtraBars.BarButtonItem barButtonItem1;
        private DevExpress.XtraBars.BarButtonItem btnWhatsNew2;
        private DevExpress.XtraBars.BarButtonItem btnUninstall;
        private DevExpress.XtraBars.BarManager barManager1;
        private DevExpress.XtraBars.BarDockControl barDockControlTop;
        private DevExpress.XtraBars.BarDockControl barDockControlBottom;
        private DevExpress.XtraBars.BarDockControl barDockControlLeft;
        private DevExpress.XtraBars.BarDockControl barDockControlRight;
        private DevExpress.XtraBars.BarButtonItem btnStart;
        private DevExpress.XtraBars.BarButtonItem btnStop;
        private DevExpress.XtraBars.BarButtonItem btnRestart;
        private DevExpress.XtraBars.PopupMenu mnuService;
        private DevExpress.XtraBars.BarButtonItem btnRecovery;
        private DevExpress.XtraBars.PopupMenu mnuAppAvailable;
        private DevExpress.XtraBars.BarButtonItem btnDoInstall;
        private DevExpress.XtraBars.BarButtonItem btnUpdate;
        private DevExpress.XtraEditors.PictureEdit picService;
        private DevExpress.XtraEditors.MarqueeProgressBarControl prgMarq;
        private DevExpress.XtraBars.BarButtonItem btnReinstall;
        private DevExpress.XtraEditors.SvgImageBox picIcon;
    }
}
