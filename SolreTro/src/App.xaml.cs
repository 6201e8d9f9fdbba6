/*
 * Sets up crash handling before the main window opens. Both the dispatcher's unhandled-exception
 * event and the app domain's unhandled-exception event go to one static crash method, which writes
 * a log and ends the process with exit code 1.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Threading;

namespace SolreTro
{
    /// <summary>
    /// Starts the main window. An unhandled exception is written to Einstellungen.LogFilePath, and
    /// then the program ends.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // The handlers are attached before the window is created, so an exception thrown while
            // MainWindow is built or shown is logged as well.
            DispatcherUnhandledException += App_DispatcherUnhandledException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            new MainWindow().Show();
        }

        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            crash(e.Exception);
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject need not be an Exception, so the cast can give null, and the log
            // then ends after its header.
            crash(e.ExceptionObject as Exception);
        }

        private static void crash(Exception ex)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Einstellungen.LogFilePath));
                // WriteAllText replaces the file, so only the last crash is kept.
                File.WriteAllText(Einstellungen.LogFilePath,
                    OsInfo.FullWindowsName + "\r\n" + DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") + "\r\n\r\n" + ex);
            }
            catch { }
            Environment.Exit(1);
        }
    }
}
