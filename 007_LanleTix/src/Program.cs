using System;
using System.Configuration.Install;
using System.Diagnostics;
using System.ServiceProcess;
using System.Windows.Forms;

using LanleTix.Util;

namespace LanleTix
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Sends Debug output to the console as well as the default listeners.
            Debug.Listeners.Add(new TextWriterTraceListener(Console.Out));


            //project properties 'Output Type' must be WinExe for this to pop up during a runtime exception
            AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
            {
                // Shows a message only for exceptions that will end the process; the box stays
                // open until the user closes it.
                if (e.IsTerminating)
                {
                    MessageBox.Show(e.ExceptionObject.ToString());
                }
            };

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new DranonoIntegrationService());
        }
    }
}
