/*
 * Keeps one settings window at a time. The window builds a tree from SettingsTopic.Topics, placing
 * each entry under its ParentID, and the selected topic's editor fills the right panel.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using lordetra.point.ui.settings;

namespace lordetra.ui
{
	/// <summary>
	/// Окна программы
	/// </summary>
	public static class UIU
	{
		static frmSettings _settings;

		/// <summary>
		/// Окно настроек: создается при первом обращении и заново после закрытия
		/// </summary>
		public static Form Settings
		{
			get
			{
				// A disposed form cannot be shown again, so the next read makes a new one.
				if (_settings == null || _settings.IsDisposed)
					_settings = new frmSettings();
				return _settings;
			}
		}
	}

	/// <summary>
	/// Настройки: дерево групп и тем, редактор выбранной темы справа
	/// </summary>
	internal class frmSettings : XtraForm
	{
		readonly TreeView _tree = new TreeView { Dock = DockStyle.Left, Width = 180, HideSelection = false };
		readonly Panel _editor = new Panel { Dock = DockStyle.Fill };
		readonly SimpleButton _save = new SimpleButton { Text = "Сохранить", Dock = DockStyle.Bottom };

		public frmSettings()
		{
			Text = "Настройки";
			ClientSize = new Size(560, 360);
			StartPosition = FormStartPosition.CenterScreen;
			Controls.Add(_editor);
			Controls.Add(_tree);
			Controls.Add(_save);
			FillTree();
			_tree.AfterSelect += (s, e) => ShowEditor(e.Node.Tag as SettingsTopic);
			_save.Click += (s, e) =>
			{
				// Save goes to every topic, not only the one on screen.
				foreach (var topic in SettingsTopic.Topics.Values) topic.Save();
			};
		}

		void FillTree()
		{
			var entries = new List<ISettingsEntry>();
			foreach (var topic in SettingsTopic.Topics.Values)
			{
				// A group shared by several topics is added once, by ID, before the first topic
				// that names it.
				entries.AddRange(topic.Groups.Where(g => !entries.Any(e => e.ID == g.ID)));
				entries.Add(topic);
			}

			// IDs must be unique across groups and topics; a duplicate makes ToDictionary throw.
			var nodes = entries.ToDictionary(e => e.ID, e => new TreeNode(e.Name) { Name = e.ID, Tag = e });
			foreach (var entry in entries)
			{
				// An entry whose parent is empty or not in the list becomes a root node.
				if (!string.IsNullOrEmpty(entry.ParentID) && nodes.ContainsKey(entry.ParentID))
					nodes[entry.ParentID].Nodes.Add(nodes[entry.ID]);
				else
					_tree.Nodes.Add(nodes[entry.ID]);
			}
			_tree.ExpandAll();
		}

		void ShowEditor(SettingsTopic topic)
		{
			// Group nodes carry no topic, so selecting one leaves the current editor in place.
			if (topic == null) return;
			_editor.Controls.Clear();
			var editor = topic.GetEditor();
			editor.Dock = DockStyle.Fill;
			_editor.Controls.Add(editor);
		}
	}
}
