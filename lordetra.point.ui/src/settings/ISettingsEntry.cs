namespace lordetra.point.ui.settings
{
	/// <summary>
	/// Элемент дерева настроек: группа или тема
	/// </summary>
	public interface ISettingsEntry
	{
		string ID { get; set; }

		string Name { get; set; }

		string ParentID { get; set; }
	}
}
