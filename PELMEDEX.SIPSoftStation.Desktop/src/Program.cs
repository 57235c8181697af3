/*
 * Starts the desktop soft phone on an STA UI thread. It applies a UI culture read from the
 * registry, declines to start when another instance is already running, bootstraps services and
 * runs the client as the message loop. Unhandled exceptions from the UI thread and from the app
 * domain both lead into one error path: it logs, asks the user to restart or exit, shuts the
 * client down, then restarts or exits. A lock and a flag that is never reset let that prompt
 * appear at most once per process, even when both handlers fire or several threads fail together.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;

using PELMEDEX.SIPSoftStation.Internal;
using PELMEDEX.SIPSoftStation.Provision;
using PELMEDEX.Windows.Controls;
using PELMEDEX.SIPSoftStation.Desktop.Properties;
using PELMEDEX.SIPSoftStation.Desktop.ProcessChecker;

namespace PELMEDEX.SIPSoftStation.Desktop
{
    /// <summary>
    /// Main program.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Application.
        /// </summary>
        static SIPSoftstationClient _App;

        /// <summary>
        /// Guards _UnhandledErrorShown so that failures on different threads see one consistent
        /// flag and only one of them shows the dialog.
        /// </summary>
        private static readonly object RESTART_LOCK = new object();
        private static bool _UnhandledErrorShown;
        /// <summary>
        /// Kept in a static for the whole run; the using block in Main disposes it once the message
        /// loop returns.
        /// </summary>
        private static ISingleInstanceChecker _OtherInstance;

        /// <summary>
        /// Application entry point.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            SetUiCulture();

            Thread.CurrentThread.Name = "UI";

            using (_OtherInstance = new OtherInstance())
            {
                // A second launch calls ShowNotification on the checker and returns before
                // bootstrapping anything or installing the exception handlers.
                if (_OtherInstance.InstanceRunning())
                {
                    TraceTopics.Application.Always("Soft Phone Instance already running");
                    _OtherInstance.ShowNotification();
                    return;
                }
                // Only the instance that found no other one running gets here and starts watching
                // for later launches.
                _OtherInstance.WatchForOtherInstances();
           
                Bootstrapper.Bootstrap();
                _App = ServicesManager.Get<SIPSoftstationClient>();        
                RemoteObject.Notify += _App.RemoteObject_Pop;
                _App.Language = Thread.CurrentThread.CurrentUICulture.ToString();

                // Attached only after _App is assigned, so ProcessError can shut the client down;
                // exceptions raised earlier in Main are not routed through these handlers.
                Application.ThreadException += ApplicationThreadException;
                AppDomain.CurrentDomain.UnhandledException += CurrentDomainUnhandledException;

                // Blocks until the client's message loop ends; leaving the using block afterwards
                // disposes the instance checker.
                Application.Run(_App);
            }
        }

        private static void ProcessError()
        {
            LocalizedMessageBoxResult result;

            lock (RESTART_LOCK)
            {
                // A later failure, whether from the other handler or another thread, returns here
                // without a second dialog.
                if (_UnhandledErrorShown)
                {
                    return;
                }

                _UnhandledErrorShown = true;
                // ShowDialog blocks while the lock is held, so a thread that fails meanwhile waits
                // at the lock and then returns on the flag. Restart maps to Yes and Exit to No.
                result = LocalizedMessageBox.Create(Resources.AppName, Resources.UnhandledErrorVerbose, 
                    Resources.UnhandledError).AddButton(Resources.MenuItemRestart, LocalizedMessageBoxResult.Yes)
                    .AddButton(Resources.MenuItemExit, LocalizedMessageBoxResult.No).SetImage(System.Windows.MessageBoxImage.Error).ShowDialog();

                // The client is shut down before either Restart or Exit, whichever the user
                // picked.
                if (_App != null)
                {
                    _App.Shutdown();
                }

                if (result == LocalizedMessageBoxResult.Yes)
                {
                    Application.Restart();
                }
                else
                {
                    Application.Exit();
                }
            }
        }

        /// <summary>
        /// Handles exceptions thrown on the Windows Forms UI thread. Logging has its own try/catch,
        /// so a failure while logging still lets the restart or exit prompt run.
        /// </summary>
        static void ApplicationThreadException(object sender, ThreadExceptionEventArgs e)
        {
            using (TraceTopics.Application.Scope())
            {
                try
                {
                    TraceTopics.Application.Error("Processing unhandled exception.");
                    if (e.Exception != null)
                    {
                        TraceTopics.Application.Exception(e.Exception, "Unhandled exception in a thread!");
                    }
                    else
                    {
                        TraceTopics.Application.Error("Exception in ThreadExceptionEventArgs is null!");
                    }
                }
                catch (Exception ex)
                {
                    TraceTopics.Application.Exception(ex, "This just isn't our day.  While trying to write out information about an unhandled exception, we got an exception!");
                }
            }

            // Once the runtime has begun shutting down, the failure is only logged and no prompt
            // is shown.
            if (!Environment.HasShutdownStarted)
            {
                ProcessError();
            }
        }

        /// <summary>
        /// Handles exceptions from any thread in the app domain. ExceptionObject need not derive
        /// from Exception, so that case is logged as an error without details.
        /// </summary>
        static void CurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            using (TraceTopics.Application.Scope())
            {
                try
                {
                    TraceTopics.Application.Error("Processing unhandled exception.");

                    if (e.ExceptionObject != null)
                    {
                        var exception = e.ExceptionObject as Exception;

                        if (exception != null)
                        {
                            TraceTopics.Application.Exception(exception, "Unhandled exception!    UnhandledExceptionEventArgs.IsTerminating={} ( this indicates if the CLR is terminating )", e.IsTerminating);
                        }
                        else
                        {
                            TraceTopics.Application.Error("Exception is not of type System.Exception.");
                        }
                    }
                    else
                    {
                        TraceTopics.Application.Error("Exception in UnhandledExceptionEventArgs is null!");
                    }
                }
                catch (Exception ex)
                {
                    TraceTopics.Application.Exception(ex, "This just isn't our day.  While trying to write out information about an unhandled exception, we got an exception!");
                }
            }

            if (!Environment.HasShutdownStarted)
            {
                ProcessError();
            }
        }
        /// <summary>
        /// Sets the UICulture from our own registry settings.
        /// </summary>
        private static void SetUiCulture()
        {
            CultureInfo culture = GetLanguage();
            TraceTopics.Application.Always("Current UI Culture set to {}", culture);
            Thread.CurrentThread.CurrentUICulture = culture;
        }

        /// <summary>
        /// Gets the user's Language per the registry.  It may be different than the
        /// Windows culture.
        /// </summary>
        /// <returns>The language that we've been told to use, or the current host language if none available.</returns>
        private static CultureInfo GetLanguage()
        {
            var service = new RegistryKeyService();
            CultureInfo culture = CultureInfo.CurrentUICulture;

            // Reads the "Language" value through RegistryKeyService; a missing or empty value
            // keeps the host's CurrentUICulture.
            string uiCulture = service.GetRootValue("Language");

            if (!string.IsNullOrEmpty(uiCulture))
            {
                try
                {
                    // A valid name such as "de-DE" replaces the host culture; an unknown name
                    // throws CultureNotFoundException, which is caught so the host culture is
                    // returned.
                    culture = new CultureInfo(uiCulture);
                }
                catch (CultureNotFoundException)
                {
                    // Not a valid culture name: the host language stays.
                }
            }

            return culture;
        }
    }
}
