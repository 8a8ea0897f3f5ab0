/*
 * Installer task that builds a native image for one assembly through the Ngen wrapper. Installed
 * treats a successful Ngen display run for AssemblyPath as proof the image exists, and Run repeats
 * that check and only launches image generation when it fails, first reporting an indeterminate
 * step (-1) to the progress callback.
 */
using System.IO;
using System.Xml;
using lordetra.installer.Ngen;


namespace lordetra.installer.Tasks
{
    class TaskInstallNGEN : InstallTask
    {
        public string AssemblyPath { get; set; } = null;
        public override bool Cancellable => false;
        public override bool HaveProgress => false;
        public TaskInstallNGEN(XmlElement element)
            : base(element)
        {
            
        }

        public override string Title => $@"Генерация образа {Path.GetFileName(AssemblyPath)}";

        
        public override bool Installed()
        {
            return Ngen.Ngen.IsAssemblyInstalled(this.AssemblyPath);
        }

        
        public override void Run(System.Action<string, int> progress)
        {
            if (!Ngen.Ngen.IsAssemblyInstalled(this.AssemblyPath))
            {
                progress.Invoke(Title, -1);
                Ngen.Ngen.InstallAssembly(this.AssemblyPath);
            }
        }
    }
}
