using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;

namespace lordetra.deploy
{
    /// <summary>
    /// Пути развертывания: корень (%Root%), папки под ним, версии файлов
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Корень развертывания: настройка DeployRoot (относительный путь - от папки программы),
        /// по умолчанию общая папка данных приложений + lordetra
        /// </summary>
        public static string Root { get; set; } = GetDefaultRoot();

        private static string GetDefaultRoot()
        {
            var setting = ConfigurationManager.AppSettings["DeployRoot"];
            if (string.IsNullOrEmpty(setting))
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "lordetra");
            return Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ExpandPath(setting, "")));
        }

        /// <summary>
        /// Создает папку name под корнем и возвращает ее путь с завершающим разделителем
        /// </summary>
        public static string CreateRoot(string name)
        {
            var path = GetRoot(name);
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// Путь папки name под корнем с завершающим разделителем
        /// </summary>
        public static string GetRoot(string name) => AddSeparator(CreateDestination(Root, name));

        public static string CreateDestination(string root, string path) => Path.Combine(ExpandPath(root), ExpandPath(path));

        /// <summary>
        /// Раскрывает %Root% и переменные окружения %VAR%, разделители приводятся к системным
        /// </summary>
        public static string ExpandPath(string text) => ExpandPath(text, Root);

        private static string ExpandPath(string text, string root)
        {
            if (text == null) return null;
            text = Regex.Replace(text, "%Root%", root.Replace("$", "$$"), RegexOptions.IgnoreCase);
            text = Environment.ExpandEnvironmentVariables(text);
            return text.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Раскрытый путь с завершающим разделителем
        /// </summary>
        public static string GetPath(this string text) => text == null ? null : AddSeparator(ExpandPath(text));

        private static string AddSeparator(string path) =>
            path.EndsWith(Path.DirectorySeparatorChar.ToString()) ? path : path + Path.DirectorySeparatorChar;

        /// <summary>
        /// Версия файла для сравнения: "version" - версия файла, иначе CRC-32 содержимого
        /// </summary>
        public static string GetVersion(string path, string check)
        {
            if (check == "version")
                return FileVersionInfo.GetVersionInfo(path).FileVersion;
            return lordetra.services.CRC32.HashFile(path).ToString("x8");
        }
    }
}
