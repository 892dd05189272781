/*
 * Sets up the Silverlight application: the constructor hooks the startup, exit and
 * unhandled-exception handlers before the XAML is loaded. Startup copies the host's init
 * parameters into the application resources, caps the frame rate and shows MainPage. Outside the
 * debugger, unhandled exceptions are marked handled so the app keeps running, and a deferred
 * dispatcher call raises their text as a JavaScript error in the hosting page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Resources;

namespace CubeTest
{
    public partial class App : Application
    {
        public App()
        {
            this.Startup += this.Application_Startup;
            this.Exit += this.Application_Exit;
            this.UnhandledException += this.Application_UnhandledException;

            this.InitializeComponent();
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Each host init parameter becomes an application resource under its own key, where
            // other code can look it up.
            foreach (var entry in e.InitParams)
            {
                this.Resources.Add(entry.Key, entry.Value);
            }

            Application.Current.Host.Settings.MaxFrameRate = 60;

            this.RootVisual = new MainPage();
        }

        private void Application_Exit(object sender, EventArgs e)
        {
        }

        private void Application_UnhandledException(object sender, 
            ApplicationUnhandledExceptionEventArgs e)
        {
            // If the app is running outside of the debugger then report the 
            // exception using the browser's exception mechanism.
            if (!System.Diagnostics.Debugger.IsAttached)
            {
                // This will allow the application to continue running 
                // after an exception has been thrown but not handled.
                e.Handled = true;

                // Reporting is queued on the dispatcher instead of running inside the exception
                // handler.
                Deployment.Current.Dispatcher.BeginInvoke(delegate
                {
                    ReportErrorToDOM(e);
                });
            }
        }

        private void ReportErrorToDOM(ApplicationUnhandledExceptionEventArgs e)
        {
            try
            {
                string errorMsg = e.ExceptionObject.Message + e.ExceptionObject.StackTrace;
                // Double quotes become single quotes and CRLF becomes a literal backslash-n, so
                // the message fits inside the double-quoted JavaScript string literal built below.
                errorMsg = errorMsg.Replace('"', '\'').Replace("\r\n", @"\n");

                System.Windows.Browser.HtmlPage.Window.Eval(
                    "throw new Error(\"Unhandled Error in Silverlight Application " + errorMsg + "\");");
            }
            catch (Exception)
            {
            }
        }
    }
}
