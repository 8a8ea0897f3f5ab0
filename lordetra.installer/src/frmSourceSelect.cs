/*
 * Shows a modal list of deploy sources grouped by Source.Group and returns the chosen Source,
 * which each row carries in its Tag. SelectSource adds rows, so it is called once per form.
 */
#nullable disable
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using lordetra.installer.Properties;

namespace lordetra.installer;

/// <summary>
/// Choice of the deploy source when several servers answered: sources are listed by group, the
/// default one is preselected. Cancel returns null.
/// </summary>
class frmSourceSelect : Form
{
    ListView lstSources;
    Button btnOK;
    Button btnCancel;

    public frmSourceSelect()
    {
        InitializeComponent();
        Icon = Resources.download;
    }

    public Source SelectSource(List<Source> sources)
    {
        foreach (var source in sources)
        {
            // Groups are looked up by key, so sources that share a Group appear under one header.
            var group = lstSources.Groups[source.Group] ?? lstSources.Groups.Add(source.Group, source.Group);
            var item = lstSources.Items.Add(new ListViewItem(new[] { source.Title, source.Description }, group) { Tag = source });
            item.Selected = source.IsDefault;
        }

        // A double-click or OK closes with OK, but if no row is selected the result is still null.
        if (ShowDialog(UI.PrimaryWindow) != DialogResult.OK || lstSources.SelectedItems.Count == 0)
        {
            return null;
        }

        return (Source)lstSources.SelectedItems[0].Tag;
    }

    void InitializeComponent()
    {
        lstSources = new ListView();
        btnOK = new Button();
        btnCancel = new Button();
        SuspendLayout();
        // 
        // lstSources
        // 
        lstSources.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        lstSources.Columns.Add("Сервер", 200);
        lstSources.Columns.Add("Описание", 300);
        lstSources.FullRowSelect = true;
        lstSources.HideSelection = false;
        lstSources.Location = new Point(8, 8);
        lstSources.MultiSelect = false;
        lstSources.Name = "lstSources";
        lstSources.Size = new Size(524, 250);
        lstSources.TabIndex = 0;
        lstSources.View = View.Details;
        lstSources.DoubleClick += (s, e) => DialogResult = DialogResult.OK;
        // 
        // btnOK
        // 
        btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        btnOK.DialogResult = DialogResult.OK;
        btnOK.Location = new Point(362, 266);
        btnOK.Name = "btnOK";
        btnOK.Size = new Size(85, 23);
        btnOK.TabIndex = 1;
        btnOK.Text = "Выбрать";
        // 
        // btnCancel
        // 
        btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        btnCancel.DialogResult = DialogResult.Cancel;
        btnCancel.Location = new Point(452, 266);
        btnCancel.Name = "btnCancel";
        btnCancel.Size = new Size(80, 23);
        btnCancel.TabIndex = 2;
        btnCancel.Text = "Отмена";
        // 
        // frmSourceSelect
        // 
        AcceptButton = btnOK;
        CancelButton = btnCancel;
        ClientSize = new Size(540, 297);
        Controls.Add(btnCancel);
        Controls.Add(btnOK);
        Controls.Add(lstSources);
        Name = "frmSourceSelect";
        StartPosition = FormStartPosition.CenterScreen;
        Text = "Выбор источника установки";
        ResumeLayout(false);
    }
}
