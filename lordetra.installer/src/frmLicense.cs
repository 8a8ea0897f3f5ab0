/*
 * Fills a read-only rich text box with the licence from Config.LicenseFile and lets the user
 * accept or reject it. The text is reloaded whenever the box's DPI changes, on runtimes that
 * provide that event. A rejection is recorded through the process exit code.
 */
#nullable disable
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using lordetra.installer.Properties;

namespace lordetra.installer;

/// <summary>
/// Licence dialog. Accept closes it with DialogResult.OK. Discard, once confirmed, sets exit code 1
/// and closes.
/// </summary>
public class frmLicense : Form
{
    bool _skip;

    IContainer components;
    RichTextBox txtMemo;
    Button btnAccept;
    Button btnDiscard;

    [DllImport("user32.dll")]
    static extern IntPtr GetForegroundWindow();

    [DllImport("user32.dll")]
    static extern bool SetForegroundWindow(IntPtr hWnd);

    public frmLicense()
    {
        // InitializeComponent must run first because LoadLicense writes into txtMemo, which it
        // creates.
        InitializeComponent();
        Icon = Resources.download;
        LoadLicense();
        VisibleChanged += FrmLicense_VisibleChanged;
    }

    /// <summary>
    /// LoadFile with only a path reads the file as RTF and replaces the whole content, so a reload
    /// never appends.
    /// </summary>
    void LoadLicense()
    {
        // Also reloaded after a DPI change so the rich text is rendered at the new scale.
        txtMemo.LoadFile(Config.LicenseFile);
    }

    void FrmLicense_VisibleChanged(object sender, EventArgs e)
    {
        // Hidden transitions are ignored, and _skip limits the first-show branch to once per form.
        if (Visible == false)
        {
            return;
        }

        if (!_skip)
        {
            _skip = true;
            Task.Run(() => { Task.Delay(1000).Wait(); });
        }
    }

    void btnDiscard_Click(object sender, EventArgs e)
    {
        if (UI.QuestionImportant("Прервать установку приложения?", this))
        {
            // btnDiscard has no DialogResult, so closing here never returns OK to the caller.
            Utils.SetExitCode(1);
            Close();
        }
    }

    void btnAccept_Click(object sender, EventArgs e)
    {
    }

    void txtMemo_DpiChangedAfterParent(object sender, EventArgs e)
    {
        LoadLicense();
    }

    /// <summary>
    /// Kept as a separate method so that a missing DpiChangedAfterParent raises
    /// MissingMethodException when this call is compiled, where InitializeComponent can catch it.
    /// </summary>
    void SubscribeDpiChanged()
    {
        txtMemo.DpiChangedAfterParent += txtMemo_DpiChangedAfterParent;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }

        base.Dispose(disposing);
    }

    void InitializeComponent()
    {
        txtMemo = new RichTextBox();
        btnAccept = new Button();
        btnDiscard = new Button();

        SuspendLayout();
        // 
        // txtMemo
        // 
        txtMemo.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        txtMemo.BackColor = Color.White;
        txtMemo.Font = new Font("Segoe UI", 9.75F, FontStyle.Regular, GraphicsUnit.Point);
        txtMemo.Location = new Point(8, 8);
        txtMemo.Margin = new Padding(2);
        txtMemo.Name = "txtMemo";
        txtMemo.ReadOnly = true;
        txtMemo.ScrollBars = RichTextBoxScrollBars.Vertical;
        txtMemo.ShortcutsEnabled = false;
        txtMemo.Size = new Size(525, 424);
        txtMemo.TabIndex = 2;
        txtMemo.TabStop = false;
        txtMemo.Text = "";
        try
        {
            SubscribeDpiChanged();
        }
        catch (MissingMethodException)
        {
            // Mono's WinForms has no DpiChangedAfterParent.
        }
        // 
        // btnAccept
        // 
        btnAccept.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        btnAccept.DialogResult = DialogResult.OK;
        btnAccept.Location = new Point(447, 442);
        btnAccept.Margin = new Padding(2);
        btnAccept.Name = "btnAccept";
        btnAccept.Size = new Size(85, 23);
        btnAccept.TabIndex = 0;
        btnAccept.Text = "Принимаю";
        btnAccept.UseVisualStyleBackColor = true;
        btnAccept.Click += btnAccept_Click;
        // 
        // btnDiscard
        // 
        btnDiscard.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        btnDiscard.Location = new Point(342, 442);
        btnDiscard.Margin = new Padding(2);
        btnDiscard.Name = "btnDiscard";
        btnDiscard.Size = new Size(100, 23);
        btnDiscard.TabIndex = 1;
        btnDiscard.Text = "Не принимаю";
        btnDiscard.UseVisualStyleBackColor = true;
        btnDiscard.Click += btnDiscard_Click;
        // 
        // frmLicense
        // 
        AcceptButton = btnAccept;
        AutoScaleDimensions = new SizeF(96F, 96F);
        AutoScaleMode = AutoScaleMode.Dpi;
        ClientSize = new Size(540, 476);
        Controls.Add(btnDiscard);
        Controls.Add(btnAccept);
        Controls.Add(txtMemo);
        Margin = new Padding(2);
        Name = "frmLicense";
        StartPosition = FormStartPosition.CenterScreen;
        Text = "Лицензионное соглашение";
        ResumeLayout(false);
    }
}
