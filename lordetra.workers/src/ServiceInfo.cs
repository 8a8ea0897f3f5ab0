using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.IO;

namespace lordetra.workers
{
    public class ServiceInfo
    {
        /// <summary>
        /// Путь к исполняемому файлу
        /// </summary>
        public string Executable { get; set; } = "";
       
        /// <summary>
        /// Аргументы исполняемого файла
        /// </summary>
        public string Arguments { get; set; } = "";

        /// <summary>
        /// Внутреннее имя сервиса
        /// </summary>
        public string Name { get; set; } = "";

        /// <summary>
        /// Отображаемое имя сервиса
        /// </summary>
        public string DisplayName { get; set; } = "";

        /// <summary>
        /// Описание сервиса
        /// </summary>
        public string Description { get; set; } = "";

        /// <summary>
        /// Перезапускать после аварийного завершения спустя указанное время в секундах.
        /// </summary>
        public int RestartSeconds { get; set; }

        public override string ToString()
        {
            return $"{Executable} {Arguments} name: {Name}, display: {DisplayName}, desc: {Description}, restart: {RestartSeconds}";
        }

        /// <summary>
        /// Lazily splits the string at each character for which isSeparator returns true; the
        /// separators are dropped. Adjacent separators produce empty pieces, and the final piece is
        /// always yielded. For example, "a,,b" with ',' gives "a", "", "b", and "" gives a single
        /// "".
        /// </summary>
        public static IEnumerable<string> Split(string str, Func<char, bool> isSeparator)
        {
            int nextPiece = 0;

            for (int c = 0; c < str.Length; c++)
            {
                if (isSeparator(str[c]))
                {
                    yield return str.Substring(nextPiece, c - nextPiece);
                    nextPiece = c + 1;
                }
            }

            yield return str.Substring(nextPiece);
        }

        /// <summary>
        /// Builds the service description from the running process. The name comes from the
        /// executable file name, and the title and description come from the matching assembly's
        /// attributes.
        /// </summary>
        public static ServiceInfo ForCurrentProcess()
        {
            var process = Process.GetCurrentProcess();
            var self = new ServiceInfo() { Executable = process?.MainModule?.FileName };
            string args = "";
            bool first = true;

            // The first element is skipped because it is the program path. The install and
            // uninstall switches are dropped so the service is not started with them. The
            // comparison is case-sensitive, unlike ParseArgs.
            foreach(string a in Environment.GetCommandLineArgs())
            {
                if(first)
                {
                    first = false;
                    continue;
                }

                if (a != "/install" && a != "/uninstall")
                {
                    // Arguments containing spaces are re-quoted so they survive being joined into
                    // a single string.
                    if (a.IndexOf(" ") != -1)
                    {
                        args += (args == "" ? "" : " ") + "\"" + a + "\"";
                    }
                    else
                    {
                        args += (args == "" ? "" : " ") + a;
                    }
                }
            }

            if(!string.IsNullOrEmpty(args))
            {
                self.Arguments = args;
            }

            self.Name = Path.GetFileName(self.Executable);

            // Only a lower-case ".exe" is stripped. For example, "svc.exe" gives "svc", while
            // "svc.EXE" and a Linux "svc" binary are kept as they are.
            if (self.Name.EndsWith(".exe"))
            {
                self.Name = Path.GetFileNameWithoutExtension(self.Executable);
            }

            var asms = AppDomain.CurrentDomain.GetAssemblies();
            Assembly exeasm = null;

            for(int i = 0; i < asms.Length; i++)
            {
                // Takes the first loaded assembly whose full name starts with the service name. A
                // longer name with the same prefix can match first.
                if(asms[i].FullName.StartsWith(self.Name))
                {
                    exeasm = asms[i]; 
                    break;
                }
            }

            if (exeasm != null)
            {
                foreach (var attr in exeasm.CustomAttributes)
                {
                    // Attributes are matched by type name only, and the first constructor argument
                    // is used as the text. Without a matching assembly, the title and description
                    // stay empty.
                    if (attr.AttributeType.Name == "AssemblyProductAttribute")
                        self.DisplayName = attr.ConstructorArguments[0].Value.ToString();
                    else if (attr.AttributeType.Name == "AssemblyDescriptionAttribute")
                        self.Description = attr.ConstructorArguments[0].Value.ToString();
                }
            }

            return self;
        }

    }
}
