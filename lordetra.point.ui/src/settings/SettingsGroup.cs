/*
 * Holds the ID, display name and parent ID of a group node in the settings list.
 */
namespace lordetra.point.ui.settings
{
	public class SettingsGroup : ISettingsEntry
	{
		public SettingsGroup(string id, string name)
		{
			// The parent ID defaults to an empty string, not null.
			ParentID = string.Empty;
			ID = id;
			Name = name;
		}

		public SettingsGroup(string id, string name, string parent)
		{
			ParentID = parent;
			ID = id;
			Name = name;
		}

		public string ID { get; set; }

		public string Name { get; set; }

		public string ParentID { get; set; }
	}
}
