using System.Configuration;
using System.Xml;

namespace lordetra.installer {
	/// <summary>
	/// Параметры установки: из командной строки, из профиля приложения и из файла настроек
	/// </summary>
	static class Config {
		public static string? AppID { get; set; }
		public static string? Bootstrap { get; set; }
		public static bool Recovery { get; set; }
		public static XmlDocument? Script { get; set; }
		public static Guid AppGuid { get; set; }
		public static Version? Version { get; set; }
		public static string? AppTitle { get; set; }
		public static string? Root { get; set; }

		/// <summary>
		/// Лицензионное соглашение (RTF) рядом с программой установки
		/// </summary>
		public static string LicenseFile => Path.Combine(Path.GetDirectoryName(typeof(Config).Assembly.Location), "license.rtf");
		public static bool HaveLicense => File.Exists(LicenseFile);

		/// <summary>
		/// Глобальный каталог развертывания (настройка GlobalCatalog)
		/// </summary>
		public static string? GlobalCatalog => ConfigurationManager.AppSettings["GlobalCatalog"];

		public static string IPCKey => ConfigurationManager.AppSettings["IPCKey"];
		public static string IPCIV => ConfigurationManager.AppSettings["IPCIV"];
	}
}
