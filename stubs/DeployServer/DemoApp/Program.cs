// Demo app of the deploy server stand-in: one window, so that the tray tools window can launch an installed app
using System;
using System.Windows.Forms;

namespace lordetra.demo
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new Form { Text = "Демо приложение" });
        }
    }
}
