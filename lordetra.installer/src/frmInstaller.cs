/*
 * Shows the installation progress window and mirrors the state of InstallationQueue onto it. The
 * constructor subscribes a handler to each queue event and, in install mode, enqueues the starting
 * tasks. The queue itself is started from the Activated handler. The handlers update the status
 * text, the progress bar's style and value, whether Cancel is enabled, and the logo. On completion
 * the form offers a reboot or shows an alert, then exits; on error it reports and closes.
 */
#nullable disable
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Forms;
using lordetra.installer.Properties;
using lordetra.installer.Tasks;

namespace lordetra.installer;

public class frmInstaller : Form
{

    IContainer components;
    Label lblStatus;
    ProgressBar prgMain;
    PictureBox pictureBox1;
    Label lblCopyright;
    Button btnCancel;
    Label lblTitle;
    Label lblVersion;


    public frmInstaller()
    {
        InitializeComponent();
        // Must follow InitializeComponent, because ChangeLogo sizes its bitmap from pictureBox1.
        ChangeLogo(Resources.package);
        Icon = Resources.download;

        lblTitle.Text = "";
        lblVersion.Text = "";
        lblCopyright.Text = $"Все права защищены, Петров П.П., 2020-{DateTime.Today.Year} (вер.{ProductVersion})";
        UI.SetInvoker(this);
        InstallationQueue.Task += InstallationQueue_Task;
        InstallationQueue.Error += InstallationQueue_Error;
        InstallationQueue.Progress += InstallationQueue_Progress;
        InstallationQueue.TotalProgress += InstallationQueue_TotalProgress;
        InstallationQueue.Complete += InstallationQueue_Complete;
        InstallationQueue.CancellableChanged += InstallationQueue_CancellableChanged;
        InstallationQueue.ProgressMarquee += InstallationQueue_ProgressMarquee;
        InstallationQueue.LogoReceived += InstallationQueue_LogoReceived;

        // In install mode, server discovery is queued only when no bootstrap is configured. The
        // download queue task is always queued after it.
        if (InstallationQueue.Mode == InstallationQueue.Modes.install)
        {
            if (string.IsNullOrEmpty(Config.Bootstrap))
            {
                InstallationQueue.Enqueue(new TaskFindServers(null));
            }

            InstallationQueue.Enqueue(new TaskDownloadQueue(null));
        }
    }

    /// <summary>
    /// Draws the source into a new bitmap the size of the picture box, stretching it to fill, so a
    /// 200x100 source becomes 100x100. The caller keeps ownership of bmp, since only the drawn copy
    /// is stored.
    /// </summary>
    void ChangeLogo(Bitmap bmp)
    {
        var target = new Bitmap(pictureBox1.Width, pictureBox1.Height);
        var gr = Graphics.FromImage(target);
        gr.InterpolationMode = InterpolationMode.High;
        gr.DrawImage(bmp, 0, 0, target.Width, target.Height);
        gr.Dispose();
        pictureBox1.Image = target;
    }

    /// <summary>
    /// A null array, or bytes that Image.FromStream rejects, leaves the current logo in place.
    /// Title, version and layout are still applied in both cases.
    /// </summary>
    void InstallationQueue_LogoReceived(byte[] obj)
    {
        if (obj != null)
        {
            try
            {
                using var ms = new MemoryStream(obj);
                // The bitmap can be disposed on leaving this scope, because ChangeLogo keeps only
                // its own redrawn copy.
                using var bm = (Bitmap) Image.FromStream(ms);
                ChangeLogo(bm);
            }
            catch
            {
            }
        }

        lblTitle.Text = Config.AppTitle;
        lblVersion.Text = $"Версия {Config.Version}";
        // The progress bar, status label and Cancel button each move down 22 pixels (156→178,
        // 134→156, 181→203) to make room for the title and version labels.
        prgMain.Top = 178;
        lblStatus.Top = 156;
        btnCancel.Top = 203;
    }

    void InstallationQueue_ProgressMarquee(bool marquee)
    {
        UI.Invoke(() =>
        {
            // Style is compared before it is set, so repeated calls with the same flag leave the
            // bar untouched.
            if (marquee && prgMain.Style != ProgressBarStyle.Marquee)
            {
                prgMain.Style = ProgressBarStyle.Marquee;
            }

            if (!marquee && prgMain.Style == ProgressBarStyle.Marquee)
            {
                prgMain.Style = ProgressBarStyle.Continuous;
            }
        });
    }

    void InstallationQueue_CancellableChanged(bool state)
    {
        btnCancel.Enabled = state;
    }

    void InstallationQueue_TotalProgress(int total, int progress)
    {
        // A total of zero or less is ignored, which avoids dividing by zero. For example, 3 of 8
        // gives 37.5, which is truncated to 37. Setting Continuous also ends any marquee.
        if (total > 0)
        {
            prgMain.Style = ProgressBarStyle.Continuous;
            prgMain.Value = (int) ((float) progress / total * 100.0f);
        }
    }

    void InstallationQueue_Complete()
    {
        // In either branch the modal dialog is closed before Application.Exit runs.
        if (InstallationQueue.NeedRestart)
        {
            _ = new frmReboot().ShowDialog(this);
        }
        else
        {
            UI.Alert("Установка успешно завершена. Спасибо, за использование наших продуктов.", this);
        }

        Application.Exit();
    }

    void InstallationQueue_Progress(string status, int progress)
    {
        // A negative progress value means no percentage is known, so only the status is shown and
        // a null status becomes empty.
        if (progress >= 0)
        {
            lblStatus.Text = $"{status} ({progress}%)";
        }
        else
        {
            lblStatus.Text = status ?? "";
        }
    }

    void InstallationQueue_Error(Exception ex)
    {
        UI.Error(ex, this);
        Close();
    }

    void InstallationQueue_Task(InstallTask task)
    {
        // Each new task sets Cancel availability from its own Cancellable flag.
        btnCancel.Enabled = task.Cancellable;
    }

    void frmInstaller_Activated(object sender, EventArgs e)
    {
        InstallationQueue.Start();
    }

    void btnCancel_Click(object sender, EventArgs e)
    {
        // Nothing happens unless the user confirms. The queue is cancelled before the application
        // exits.
        if (UI.QuestionImportant("Вы действительно хотите прервать процесс установки?", this))
        {
            InstallationQueue.Cancel();
            Application.Exit();
        }
    }

    void frmInstaller_MouseDown(object sender, MouseEventArgs e)
    {
        Capture = false;
        var msg = Message.Create(Handle, 0xA1, new IntPtr(2), IntPtr.Zero);
        WndProc(ref msg);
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
        lblStatus = new Label();
        prgMain = new ProgressBar();
        pictureBox1 = new PictureBox();
        lblCopyright = new Label();
        btnCancel = new Button();
        lblTitle = new Label();
        lblVersion = new Label();
        ((ISupportInitialize) pictureBox1).BeginInit();
        SuspendLayout();
        // 
        // lblStatus
        // 
        lblStatus.AutoEllipsis = true;
        lblStatus.Location = new Point(182, 134);
        lblStatus.Margin = new Padding(2, 0, 2, 0);
        lblStatus.Name = "lblStatus";
        lblStatus.Size = new Size(347, 15);
        lblStatus.TabIndex = 0;
        lblStatus.Text = "Инициализация установки...";
        // 
        // prgMain
        // 
        prgMain.Location = new Point(185, 156);
        prgMain.Margin = new Padding(2);
        prgMain.MarqueeAnimationSpeed = 40;
        prgMain.Name = "prgMain";
        prgMain.Size = new Size(344, 12);
        prgMain.Style = ProgressBarStyle.Marquee;
        prgMain.TabIndex = 1;
        // 
        // pictureBox1
        // 
        pictureBox1.Location = new Point(62, 98);
        pictureBox1.Margin = new Padding(2);
        pictureBox1.Name = "pictureBox1";
        pictureBox1.Size = new Size(100, 100);
        pictureBox1.SizeMode = PictureBoxSizeMode.Zoom;
        pictureBox1.TabIndex = 2;
        pictureBox1.TabStop = false;
        // 
        // lblCopyright
        // 
        lblCopyright.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        lblCopyright.ForeColor = Color.DarkGray;
        lblCopyright.Location = new Point(25, 281);
        lblCopyright.Margin = new Padding(2, 0, 2, 0);
        lblCopyright.Name = "lblCopyright";
        lblCopyright.Size = new Size(571, 18);
        lblCopyright.TabIndex = 0;
        lblCopyright.Text = "Все права защищены, Петров П.П., 2020-2022";
        lblCopyright.TextAlign = ContentAlignment.TopCenter;
        // 
        // btnCancel
        // 
        btnCancel.Enabled = false;
        btnCancel.Location = new Point(185, 181);
        btnCancel.Margin = new Padding(2);
        btnCancel.Name = "btnCancel";
        btnCancel.Size = new Size(72, 25);
        btnCancel.TabIndex = 3;
        btnCancel.Text = "Прервать";
        btnCancel.UseVisualStyleBackColor = true;
        btnCancel.Click += btnCancel_Click;
        // 
        // lblTitle
        // 
        lblTitle.AutoSize = true;
        lblTitle.Font = new Font("Montserrat", 15.75F, FontStyle.Bold, GraphicsUnit.Point);
        lblTitle.ForeColor = Color.DimGray;
        lblTitle.Location = new Point(179, 97);
        lblTitle.Name = "lblTitle";
        lblTitle.Size = new Size(142, 29);
        lblTitle.TabIndex = 4;
        lblTitle.Text = "3D Генплан";
        // 
        // lblVersion
        // 
        lblVersion.AutoEllipsis = true;
        lblVersion.ForeColor = Color.DimGray;
        lblVersion.Location = new Point(182, 123);
        lblVersion.Margin = new Padding(2, 0, 2, 0);
        lblVersion.Name = "lblVersion";
        lblVersion.Size = new Size(309, 15);
        lblVersion.TabIndex = 0;
        lblVersion.Text = "Версия 1.0.0.0";
        // 
        // frmInstaller
        // 
        AutoScaleDimensions = new SizeF(96F, 96F);
        AutoScaleMode = AutoScaleMode.Dpi;
        BackColor = Color.White;
        ClientSize = new Size(603, 305);
        ControlBox = false;
        Controls.Add(lblTitle);
        Controls.Add(btnCancel);
        Controls.Add(pictureBox1);
        Controls.Add(prgMain);
        Controls.Add(lblCopyright);
        Controls.Add(lblVersion);
        Controls.Add(lblStatus);
        FormBorderStyle = FormBorderStyle.FixedToolWindow;
        Margin = new Padding(2);
        Name = "frmInstaller";
        StartPosition = FormStartPosition.CenterScreen;
        Activated += frmInstaller_Activated;
        MouseDown += frmInstaller_MouseDown;
        ((ISupportInitialize) pictureBox1).EndInit();
        ResumeLayout(false);
        PerformLayout();
    }
}
