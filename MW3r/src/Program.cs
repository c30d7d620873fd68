/*
 * Sets up crash reporting, allows only one running instance, and runs the main form with the
 * command-line arguments. Exceptions on the UI thread go to Application_ThreadException, which
 * logs them and lets the user abort, retry or ignore. Other unhandled exceptions reach
 * CurrentDomain_UnhandledException, which logs them, tells the user and exits.
 * SingleInstance.Start must succeed before any UI is built, and SingleInstance.Stop runs once the
 * message loop has ended.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using MWLib;

namespace MW3r
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
            // CatchException sends UI-thread exceptions to the ThreadException handler instead of
            // ending the process; Windows Forms only accepts this setting before any window is
            // created.
            Application.SetUnhandledExceptionMode(System.Windows.Forms.UnhandledExceptionMode.CatchException);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException); 
            if (!SingleInstance.Start())
                return;
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            try
            {
                Application.Run(new FormMain(args));
            }
            catch (Exception ex)
            {
                MW.LogErrorText(ex, true);
                MessageBox.Show(ex.Message);
            }
            SingleInstance.Stop();
        }

        /// <summary>
        /// Handles unhandled thread exceptions.
        /// </summary>        
        static public void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            // Starting at Abort means that if logging or the dialog itself throws, the finally
            // block still exits the application; only Retry and Ignore keep it running.
            DialogResult result = DialogResult.Abort;
            try
            {                
                MW.LogErrorText(e.Exception, false);
              result = MessageBox.Show("Something went wrong. Please check the Error Log for details.", "MacroWorks 3.1 Error", MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Error);                
            }
            finally
            {
              if (result == DialogResult.Abort)
                  Application.Exit();
            }
        }

        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {            
            try
            {
                Exception ex = (Exception)e.ExceptionObject;                
                ErrorLog.ErrorRoutine("1", ex, false);
                MessageBox.Show("Something went wrong. Please contact the developers with the information in the Error Log.", "Fatal Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {                
                Application.Exit();
            }
        }
    }
}
