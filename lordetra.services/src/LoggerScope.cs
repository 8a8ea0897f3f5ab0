/*
 * Prefixes each message with the scope name in brackets and passes it to Log.Write, so scoped
 * lines share Log's timestamp, levels, console output and rotating files.
 */
using System;

namespace lordetra.services.Logs
{
    /// <summary>
    /// Журнал с именем области в каждой строке
    /// </summary>
    public class LoggerScope
    {
        private readonly string _name;

        public LoggerScope(string name)
        {
            _name = name;
        }

        public void Info(string message) => Log.Write("INFO", $"[{_name}] {message}");
        public void Warning(string message) => Log.Write("WARN", $"[{_name}] {message}");
        public void Success(string message) => Log.Write("OK", $"[{_name}] {message}");
        public void Error(string message) => Log.Write("ERROR", $"[{_name}] {message}");
        public void Error(Exception ex) => Log.Write("ERROR", $"[{_name}] {ex}");
    }
}
