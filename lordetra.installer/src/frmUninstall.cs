/*
 * Once the window is shown, reads the script saved for Config.AppID from the bootstrap folder's
 * installed subfolder and restores the app GUID and root into Config. It then feeds the recognised
 * task elements to InstallationQueue, whose events drive the labels and bar. Any loading failure
 * goes to UI.Error.
 */
#nullable disable
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using lordetra.installer.Properties;
using lordetra.installer.Tasks.Types;

namespace lordetra.installer;

/// <summary>
/// Removal window: loads the script saved at installation, queues its tasks in uninstall mode and
/// shows the current task and progress. The queue raises no Complete here, so the window offers
/// Close.
/// </summary>
class frmUninstall : Form
{
    Label lblTask;
    Label lblStatus;
    ProgressBar prgMain;
    Button btnClose;

    public frmUninstall()
    {
        InitializeComponent();
        Icon = Resources.download;
        Text = "Удаление " + Config.AppID;

        InstallationQueue.Task += task => lblTask.Text = task.Title;
        InstallationQueue.Progress += (status, progress) =>
        {
            lblStatus.Text = status ?? "";
            // The bar accepts only 0..100 by default, so values outside that range are ignored.
            if (progress >= 0 && progress <= 100) prgMain.Value = progress;
        };
        InstallationQueue.TotalProgress += (total, position) =>
        {
            // Gives the overall percent: position 3 of total 8 gives 300/8 = 37. A zero total is
            // skipped to avoid dividing by zero.
            if (total > 0) prgMain.Value = position * 100 / total;
        };
        InstallationQueue.Error += ex => UI.Error(ex, this);
        Shown += frmUninstall_Shown;
    }

    void frmUninstall_Shown(object sender, EventArgs e)
    {
        try
        {
            // For AppID "app" the file is bootstrap/installed/app.xml under the deploy root, with
            // %Root% and environment variables expanded.
            var file = Path.Combine(lordetra.deploy.Utils.CreateDestination(lordetra.deploy.Utils.GetRoot("bootstrap"), "installed"), Config.AppID + ".xml");
            var script = new XmlDocument();
            script.Load(file);
            Config.Script = script;

            var root = script["lordetra"];
            Config.AppGuid = Guid.Parse(root["id"].InnerText);
            Config.Root = lordetra.deploy.Utils.GetPath(root["root"].InnerText);
            foreach (XmlNode node in root["tasks"].ChildNodes)
            {
                // Elements with no registered TaskType are skipped, and each task receives the
                // saved root.
                if (node is XmlElement element && TaskType.Types.ContainsKey(element.Name))
                {
                    InstallationQueue.Enqueue(TaskType.Types[element.Name].Create(element, Config.Root));
                }
            }

            InstallationQueue.Start();
        }
        catch (Exception ex)
        {
            UI.Error(ex, this);
        }
    }

    void InitializeComponent()
    {
        lblTask = new Label();
        lblStatus = new Label();
        prgMain = new ProgressBar();
        btnClose = new Button();
        SuspendLayout();
        // 
        // lblTask
        // 
        lblTask.AutoEllipsis = true;
        lblTask.Font = new Font(Font, FontStyle.Bold);
        lblTask.Location = new Point(12, 12);
        lblTask.Name = "lblTask";
        lblTask.Size = new Size(400, 18);
        lblTask.Text = "Подготовка к удалению...";
        // 
        // lblStatus
        // 
        lblStatus.AutoEllipsis = true;
        lblStatus.Location = new Point(12, 36);
        lblStatus.Name = "lblStatus";
        lblStatus.Size = new Size(400, 18);
        // 
        // prgMain
        // 
        prgMain.Location = new Point(12, 60);
        prgMain.Name = "prgMain";
        prgMain.Size = new Size(400, 14);
        // 
        // btnClose
        // 
        btnClose.DialogResult = DialogResult.Cancel;
        btnClose.Location = new Point(332, 84);
        btnClose.Name = "btnClose";
        btnClose.Size = new Size(80, 25);
        btnClose.Text = "Закрыть";
        // 
        // frmUninstall
        // 
        CancelButton = btnClose;
        ClientSize = new Size(424, 120);
        Controls.Add(btnClose);
        Controls.Add(prgMain);
        Controls.Add(lblStatus);
        Controls.Add(lblTask);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        Name = "frmUninstall";
        StartPosition = FormStartPosition.CenterScreen;
        ResumeLayout(false);
    }
}
