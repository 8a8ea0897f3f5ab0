/*
 * Asks whether to restart the computer after installation, with the reboot option selected by
 * default. Pressing OK, or Enter through AcceptButton, closes the dialog.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using lordetra.installer.Properties;

namespace lordetra.installer;

public class frmReboot : Form
{
    IContainer components;
    Label label1;
    RadioButton rbtReboot;
    RadioButton rbtSkip;
    Button btnOK;

    public frmReboot()
    {
        InitializeComponent();
        Icon = Resources.download;
    }

    /// <summary>
    /// Utils.Reboot is called only when the reboot option is still checked; the dialog closes in
    /// both cases.
    /// </summary>
    void btnOK_Click(object sender, EventArgs e)
    {
        if (rbtReboot.Checked)
        {
            Utils.Reboot();
        }

        Close();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }

        base.Dispose(disposing);
    }

    void InitializeComponent()
    {
        ComponentResourceManager resources = new ComponentResourceManager(typeof(frmReboot));
        label1 = new Label();
        rbtReboot = new RadioButton();
        rbtSkip = new RadioButton();
        btnOK = new Button();
        SuspendLayout();
        // 
        // label1
        // 
        label1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        label1.Location = new Point(24, 25);
        label1.Margin = new Padding(2, 0, 2, 0);
        label1.Name = "label1";
        label1.Size = new Size(340, 59);
        label1.TabIndex = 0;
        label1.Text = resources.GetString("label1.Text");
        // 
        // rbtReboot
        // 
        rbtReboot.AutoSize = true;
        rbtReboot.Checked = true;
        rbtReboot.Location = new Point(24, 96);
        rbtReboot.Margin = new Padding(2);
        rbtReboot.Name = "rbtReboot";
        rbtReboot.Size = new Size(250, 17);
        rbtReboot.TabIndex = 1;
        rbtReboot.TabStop = true;
        rbtReboot.Text = "Перезагрузить компьютер (рекомендуется)";
        rbtReboot.UseVisualStyleBackColor = true;
        // 
        // rbtSkip
        // 
        rbtSkip.AutoSize = true;
        rbtSkip.Location = new Point(24, 120);
        rbtSkip.Margin = new Padding(2);
        rbtSkip.Name = "rbtSkip";
        rbtSkip.Size = new Size(229, 17);
        rbtSkip.TabIndex = 2;
        rbtSkip.Text = "Завершить установку без перезагрузки";
        rbtSkip.UseVisualStyleBackColor = true;
        // 
        // btnOK
        // 
        btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        btnOK.Location = new Point(293, 160);
        btnOK.Margin = new Padding(2);
        btnOK.Name = "btnOK";
        btnOK.Size = new Size(66, 24);
        btnOK.TabIndex = 3;
        btnOK.Text = "OK";
        btnOK.UseVisualStyleBackColor = true;
        btnOK.Click += btnOK_Click;
        // 
        // frmReboot
        // 
        AcceptButton = btnOK;
        AutoScaleDimensions = new SizeF(6F, 13F);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(370, 195);
        ControlBox = false;
        Controls.Add(btnOK);
        Controls.Add(rbtSkip);
        Controls.Add(rbtReboot);
        Controls.Add(label1);
        FormBorderStyle = FormBorderStyle.FixedSingle;
        Margin = new Padding(2, 1, 2, 1);
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "frmReboot";
        StartPosition = FormStartPosition.CenterScreen;
        Text = "Требуется перезагрузка";
        ResumeLayout(false);
        PerformLayout();
    }
}
