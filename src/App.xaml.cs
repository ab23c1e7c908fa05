/*
 * Runs the editor as a single instance and forwards a changeset id, given as "-cs <id>" on the
 * command line, to the changeset list panel. Main starts the app only when SingleInstance reports
 * that this is the first instance. SignalExternalCommandLineArgs takes another argument list,
 * brings the window forward and requests the panel at once. For the first launch, the id parsed in
 * OnStartup waits in a field. The first Activated event hooks MainWindow.Loaded, and only then is
 * the request sent through the default Messenger. Unhandled dispatcher and task exceptions are
 * logged as fatal and rebroadcast as messages.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using Microsoft.Shell;
using NLog;
using Welnevel.Ted.Editor.MessengerMessages;
using Welnevel.Ted.Editor.Widgets.Changesets;

namespace Welnevel.Ted.Editor
{
    public partial class App : Application, ISingleInstanceApp
    {
        private const string AppUniqueId = "WELNEVEL_TEDitor";

        private Logger _logger;
        /// <summary>
        /// Id parsed at startup and held until the main window has loaded, because the panel
        /// request is sent only then.
        /// </summary>
        private int? _changesetIdToOpen;

        [STAThread]
        public static void Main()
        {
            // When this returns false, Main ends without creating the App. Otherwise Cleanup runs
            // only after Run returns, once the application has shut down.
            if (SingleInstance<App>.InitializeAsFirstInstance(AppUniqueId))
            {
                var application = new App();
                application.InitializeComponent();
                application.Run();

                SingleInstance<App>.Cleanup();
            }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            ThemeManager.ApplicationThemeName = Settings.UserPreferences.UserSymbolSettings.DxApplicationTheme.Name;

            // The logger is assigned before the exception handlers are attached, so
            // HandleException always has a logger when those handlers call it.
            _logger = LogManager.GetCurrentClassLogger();

            Application.Current.DispatcherUnhandledException += Current_DispatcherUnhandledException;
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;

            _changesetIdToOpen = GetChangesetToOpenId(e.Args);
            // The Activated handler only hooks MainWindow.Loaded, so the changeset request waits
            // until the window exists.
            Activated += App_Activated;

            base.OnStartup(e);
        }

        public bool SignalExternalCommandLineArgs(IList<string> args)
        {
            // A minimized window is restored before being activated so that it actually becomes
            // visible.
            if (this.MainWindow.WindowState == WindowState.Minimized)
            {
                this.MainWindow.WindowState = WindowState.Normal;
            }

            this.MainWindow.Activate();

            var changesetId = GetChangesetToOpenId(args);
            if (changesetId.HasValue)
            {
                RequestChangestOpening(changesetId.Value);
            }

            return true;
        }

        private void App_Activated(object sender, EventArgs e)
        {
            // Unsubscribing at once stops later activations, such as switching back to the app,
            // from adding more Loaded handlers.
            Activated -= App_Activated;
            this.MainWindow.Loaded += MainWindow_Loaded;
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.MainWindow == null)
            {
                return;
            }

            this.MainWindow.Loaded -= MainWindow_Loaded;

            if (_changesetIdToOpen.HasValue)
            {
                RequestChangestOpening(_changesetIdToOpen.Value);
            }
        }

        private void Current_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            HandleException(e.Exception);
            // Marking the exception handled keeps WPF from shutting the application down after it.
            e.Handled = true;
        }

        private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            // The event arrives off the UI thread, so HandleException is marshalled to the
            // dispatcher. GetBaseException unwraps the aggregate to its innermost cause.
            Application.Current.Dispatcher.Invoke(new Action(() => HandleException(e.Exception.GetBaseException())));
            // Marking the exception observed stops it from escalating further once it has been
            // reported.
            e.SetObserved();
        }

        private void RequestChangestOpening(int changesetId)
        {
            // The id travels as the only element of the panel's argument array.
            Messenger.Default.Send(new ShowPanelMessage(typeof(ChangesetListViewModel), new object[] { changesetId }));
        }

        private int? GetChangesetToOpenId(IList<string> args)
        {
            // Fewer than two elements cannot hold "-cs" plus a value.
            if (args == null || args.Count < 2)
            {
                return null;
            }

            // Only the first "-cs" counts. For {"-cs","42"} the index is 0 and "42" parses to 42.
            // For {"-x","-cs"} the flag is last, so the result is null.
            var index = args.IndexOf("-cs");
            if (index == -1 || index == args.Count - 1)
            {
                return null;
            }

            int changesetId;
            // A non-numeric or out-of-range value yields null rather than an exception.
            if (!int.TryParse(args[index + 1], out changesetId))
            {
                return null;
            }

            return changesetId;
        }

        private void HandleException(Exception e, string message = null)
        {
            // When a message is given, it replaces the exception text in the log entry.
            // Subscribers receive the message argument as passed, null included.
            _logger.FatalException(message ?? e.Message, e);
            Messenger.Default.Send(new ExceptionRaisedMessage(e, message));
        }
    }
}
