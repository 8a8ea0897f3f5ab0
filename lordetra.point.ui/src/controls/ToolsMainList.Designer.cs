using DevExpress.XtraEditors;
namespace lordetra.point.ui.controls
{
    public partial class ToolsMainList: DevExpress.XtraEditors.XtraUserControl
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
            this.lblNoData = new DevExpress.XtraEditors.LabelControl();
            this.grpAvailable = new DevExpress.XtraEditors.GroupControl();
            this.grpInstalled = new DevExpress.XtraEditors.GroupControl();
            this.xtraScrollableControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grpAvailable)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.grpInstalled)).BeginInit();
            this.SuspendLayout();
            // 
            // xtraScrollableControl1
            // 
            this.xtraScrollableControl1.Appearance.BackColor = System.Drawing.Color.White;
            this.xtraScrollableControl1.Appearance.Options.UseBackColor = true;
            this.xtraScrollableControl1.Controls.Add(this.lblNoData);
            this.xtraScrollableControl1.Controls.Add(this.grpAvailable);
            this.xtraScrollableControl1.Controls.Add(this.grpInstalled);
            this.xtraScrollableControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.xtraScrollableControl1.Location = new System.Drawing.Point(3, 3);
            this.xtraScrollableControl1.Name = "xtraScrollableControl1";
            this.xtraScrollableControl1.Size = new System.Drawing.Size(348, 137);
            this.xtraScrollableControl1.TabIndex = 0;
            // 
            // lblNoData
            // 
            this.lblNoData.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblNoData.Appearance.ForeColor = System.Drawing.Color.DarkGray;
            this.lblNoData.Appearance.Options.UseForeColor = true;
            this.lblNoData.Location = new System.Drawing.Point(96, 59);
            this.lblNoData.Name = "lblNoData";
            this.lblNoData.Size = new System.Drawing.Size(147, 13);
            this.lblNoData.TabIndex = 2;
            this.lblNoData.Text = "Нет доступных компонентов";
            this.lblNoData.Visible = false;
            // 
            // grpAvailable
            // 
            this.grpAvailable.AllowHtmlText = true;
            this.grpAvailable.Appearance.BackColor = System.Drawing.Color.White;
            this.grpAvailable.Appearance.BackColor2 = System.Drawing.Color.White;
            this.grpAvailable.Appearance.Options.UseBackColor = true;
            this.grpAvailable.AppearanceCaption.BackColor = System.Drawing.Color.White;
            this.grpAvailable.AppearanceCaption.BackColor2 = System.Drawing.Color.White;
            this.grpAvailable.AppearanceCaption.Options.UseBackColor = true;
            this.grpAvailable.AutoSize = true;
            this.grpAvailable.Dock = System.Windows.Forms.DockStyle.Top;
            this.grpAvailable.GroupStyle = DevExpress.Utils.GroupStyle.Card;
            this.grpAvailable.Location = new System.Drawing.Point(0, 22);
            this.grpAvailable.Name = "grpAvailable";
            this.grpAvailable.Size = new System.Drawing.Size(348, 22);
            this.grpAvailable.TabIndex = 1;
            this.grpAvailable.Text = "Доступно";
            this.grpAvailable.Visible = false;
            // 
            // grpInstalled
            // 
            this.grpInstalled.AutoSize = true;
            this.grpInstalled.Dock = System.Windows.Forms.DockStyle.Top;
            this.grpInstalled.GroupStyle = DevExpress.Utils.GroupStyle.Card;
            this.grpInstalled.Location = new System.Drawing.Point(0, 0);
            this.grpInstalled.Name = "grpInstalled";
            this.grpInstalled.Size = new System.Drawing.Size(348, 22);
            this.grpInstalled.TabIndex = 0;
            this.grpInstalled.Text = "Установлено";
            this.grpInstalled.Visible = false;
            // 
            // ToolsMainList
            // 
            this.Appearance.BackColor = System.Drawing.Color.White;
            this.Appearance.Options.UseBackColor = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.xtraScrollableControl1);
            this.Name = "ToolsMainList";
            this.Padding = new System.Windows.Forms.Padding(3);
            this.Size = new System.Drawing.Size(354, 143);
            this.xtraScrollableControl1.ResumeLayout(false);
            this.xtraScrollableControl1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grpAvailable)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.grpInstalled)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private XtraScrollableControl xtraScrollableControl1;
        private GroupControl grpAvailable;
        private GroupControl grpInstalled;
        private LabelControl lblNoData;
    }
}
