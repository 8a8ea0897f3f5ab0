using System.Collections.Generic;
using System.Windows.Forms;
using lordetra.plugins;

namespace lordetra.point.ui.settings
{
	/// <summary>
	/// Тема услужливо предоставляемая через плагин
	/// </summary>
	public abstract class SettingsTopic : ISettingsEntry
	{
		/// <summary>
		/// Темы услужливо предоставляемые через плагины
		/// </summary>
		static Dictionary<string, SettingsTopic> _topics;

		/// <summary>
		/// Получить содержимое
		/// </summary>
		/// <returns></returns>
		public abstract Control GetEditor();

		/// <summary>
		/// Темы услужливо предоставляемые через плагины
		/// </summary>
		public static Dictionary<string, SettingsTopic> Topics
		{
			get
			{
				// Plugins are scanned only once; later reads return the same cached dictionary.
				if (_topics == null)
				{
					_topics = new Dictionary<string, SettingsTopic>();
					// Two plugins with the same ID make Dictionary.Add throw, and _topics stays
					// partly filled without another scan.
					foreach (SettingsTopic topic in Plugins.FindPlugins<SettingsTopic>("lordetra"))
						_topics.Add(topic.ID, topic);
				}
				return _topics;
			}
		}

		/// <summary>
		/// Сохранить изменения
		/// </summary>
		public abstract void Save();
		
		public string ID { get; set; }
	
		public string ParentID { get; set; }

		public string Name { get; set; }

		/// <summary>
		/// Groups this topic declares; a topic can add its parent group here itself.
		/// </summary>
		public List<SettingsGroup> Groups { get;set; } = new List<SettingsGroup>();
	}
}
