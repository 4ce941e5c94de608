/*
 * Starts the program: the working folder becomes the program's own folder, so that the settings
 * INI named by Window1.CONFIG_FILE and the files shipped beside the exe are found, and the main
 * window is shown.
 */
using System;
using System.IO;
using System.Windows;

namespace Rebecca
{
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, string.Format("--- start --- {0}", AppDomain.CurrentDomain.BaseDirectory));

            Window1 window = new Window1();
            MainWindow = window;
            window.Show();
        }
    }
}
