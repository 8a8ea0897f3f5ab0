/*
 * Writes lines carrying the local time to the millisecond and a level to the console and to each
 * file registered with AddFile. Console output, rotation and appends all happen under one lock, so
 * lines written through this class never interleave and a rotation never overlaps a write. Before
 * each append, a file whose size plus the new line would pass its limit is rotated into numbered
 * copies. Any exception on a file is swallowed, so a broken file never stops the console or the
 * other files from getting the line.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace lordetra.services
{
    /// <summary>
    /// Журнал: строки с временем, уровнем и текстом пишутся в консоль и в добавленные файлы
    /// </summary>
    public static class Log
    {
        private class LogFile
        {
            public string Path;
            public int Files;
            public long MaxBytes;
        }

        private static readonly object _lock = new object();
        private static readonly List<LogFile> _files = new List<LogFile>();

        /// <summary>
        /// Добавляет файл журнала, который хранит не более files файлов размером до maxBytes
        /// </summary>
        public static void AddFile(string path, int files, long maxBytes)
        {
            lock (_lock) _files.Add(new LogFile { Path = path, Files = files, MaxBytes = maxBytes });
        }

        public static void Info(string message) => Write("INFO", message);
        public static void Warning(string message) => Write("WARN", message);
        public static void Success(string message) => Write("OK", message);
        public static void Error(string message) => Write("ERROR", message);
        public static void Error(Exception ex) => Write("ERROR", ex.ToString());
        public static void Error(string scope, Exception ex) => Write("ERROR", $"[{scope}] {ex}");

        internal static void Write(string level, string message)
        {
            var line = $"[{DateTime.Now:yyyy.MM.dd HH:mm:ss.fff}] [{level}] {message}";
            lock (_lock)
            {
                Console.WriteLine(line);
                foreach (var file in _files)
                {
                    try
                    {
                        var info = new FileInfo(file.Path);
                        // The check adds the line's character count to the bytes on disk and
                        // leaves out the newline, so a file can end slightly over MaxBytes. A file
                        // that does not exist yet is created by the append without a rotation.
                        if (info.Exists && info.Length + line.Length > file.MaxBytes) Rotate(file);
                        File.AppendAllText(file.Path, line + Environment.NewLine);
                    }
                    catch (Exception) { }
                }
            }
        }

        /// <summary>
        /// Сдвигает файлы: log -> log.1 -> log.2 ..., последний из files удаляется
        /// </summary>
        private static void Rotate(LogFile file)
        {
            // With Files = 3, log.2 is deleted, log.1 becomes log.2 and log becomes log.1, so at
            // most three files remain. With Files of 1 or less the current log is simply deleted.
            var last = file.Path + "." + (file.Files - 1);
            if (File.Exists(last)) File.Delete(last);
            for (int i = file.Files - 2; i >= 1; i--)
            {
                var name = file.Path + "." + i;
                if (File.Exists(name)) File.Move(name, file.Path + "." + (i + 1));
            }
            if (file.Files > 1) File.Move(file.Path, file.Path + ".1");
            else File.Delete(file.Path);
        }
    }
}
