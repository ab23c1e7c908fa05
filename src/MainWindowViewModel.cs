/*
 * Drives the main application window: the constructor runs the startup tasks, creates the map
 * control and a view model factory, and prepares empty collections for dock panels, ribbon pages
 * and status bar items. When the view reports that it has loaded, along with its dock layout
 * manager, Loaded either reports a stored startup failure and closes, or builds the ribbon, fills
 * the status bar, restores a saved dock layout or a default one, and subscribes to messenger
 * messages. Ribbon pages and groups are created on demand and inserted by their Order. Closing
 * depends on two flags: the first close attempt is cancelled and asks a question, and if the
 * answer is Yes, the window position, layout and panels are saved and closed before the window is
 * closed a second time.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using DevExpress.Mvvm;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Editors.Helpers;
using DevExpress.Xpf.Ribbon.Customization;
using NLog;
using StructureMap;
using Welnevel.Ted.Editor.Assets;
using Welnevel.Ted.Editor.Docking;
using Welnevel.Ted.Editor.Exceptions;
using Welnevel.Ted.Editor.Helpers;
using Welnevel.Ted.Editor.Managers.Projects;
using Welnevel.Ted.Editor.MessengerMessages;
using Welnevel.Ted.Editor.Mvvm;
using Welnevel.Ted.Editor.Ribbon;
using Welnevel.Ted.Editor.Settings;
using Welnevel.Ted.Editor.Widgets.AttributeTable;
using Welnevel.Ted.Editor.Widgets.Base;
using Welnevel.Ted.Editor.Widgets.MapWindow;
using Welnevel.Ted.Editor.Widgets.Settings;
using Welnevel.Ted.Editor.Widgets.StatusBar.Base;
using Welnevel.Ted.Editor.Widgets.TOC;
using Welnevel.Ted.Editor.Widgets.Tools.Base;
using Bootstrap.Extensions.StartupTasks;

namespace Welnevel.Ted.Editor
{
    /// <summary>
    /// ViewModel of the Main Window
    /// </summary>
    public class MainWindowViewModel : ViewModelBase
    {
        #region Fields

        private string _title;

        /// <summary>
        /// Panels currently known to the window; ShowPanel looks up existing panels here by exact
        /// runtime type, so it holds at most one panel per type when all panels are added through
        /// ShowPanel.
        /// </summary>
        private ObservableCollection<BasePanelViewModel> _panels;

        private ObservableCollection<RibbonPageViewModel> _ribbonPages;

        private ObservableCollection<StatusBarItemViewModel> _leftStatusBarItems;
        private ObservableCollection<StatusBarItemViewModel> _rightStatusBarItems;

        private DelegateCommand<DockLayoutManager> _loadedCommand;
        private AsyncCommand<CancelEventArgs> _closeWindowCommand;

        private DelegateCommand _showAboutWindowCommand;
        private DelegateCommand _showSettingsWindowCommand;

        // Control that displays the map
        private readonly IMapControl _mapControl;
        private readonly ViewModelFactory _viewModelFactory;

        private readonly IProjectManager _projectManager;

        /// <summary>
        /// Stored by Loaded and used later when saving the layout on close and when
        /// RestoreDefaultLayout trims floating groups; it stays null if initialization failed.
        /// </summary>
        private DockLayoutManager _dockLayoutManager;

        /// <summary>
        /// Set only at the end of a successful Loaded; until then CloseWindow lets every close
        /// request through without asking.
        /// </summary>
        private bool _initialized;
        /// <summary>
        /// Set just before the window is closed from PerformClosingTasks, so the resulting second
        /// closing event is not cancelled again.
        /// </summary>
        private bool _isCloseConfirmed;
        /// <summary>
        /// Holds any exception thrown by the startup tasks in Init; it is reported only when Loaded
        /// runs, not from the constructor.
        /// </summary>
        private Exception _initializationException;
        /// <summary>
        /// Read once from configuration; when true, ShowExceptionMessage shows the whole exception
        /// text instead of a short message.
        /// </summary>
        private readonly bool _showExceptionFullDetail;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets window title
        /// </summary>
        public string Title
        {
            get => _title;
            set
            {
                // The setter raises PropertyChanged on every assignment, even when the value does
                // not change; the other collection properties below behave the same way.
                _title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        /// <summary>
        /// Gets map control user control
        /// </summary>
        public UserControl MapControl => (UserControl) _mapControl;

        /// <summary>
        /// Gets or sets collection of active panels
        /// </summary>
        public ObservableCollection<BasePanelViewModel> Panels
        {
            get => _panels;
            set
            {
                _panels = value;
                RaisePropertyChanged(() => Panels);
            }
        }

        /// <summary>
        /// Gets or sets pages displayed in ribbon
        /// </summary>
        public ObservableCollection<RibbonPageViewModel> RibbonPages
        {
            get => _ribbonPages;
            set
            {
                _ribbonPages = value;
                RaisePropertyChanged(() => RibbonPages);
            }
        }

        /// <summary>
        /// Gets or sets items in status bar
        /// </summary>
        public ObservableCollection<StatusBarItemViewModel> LeftStatusBarItems
        {
            get => _leftStatusBarItems;
            set
            {
                _leftStatusBarItems = value;
                RaisePropertyChanged(() => LeftStatusBarItems);
            }
        }

        /// <summary>
        /// Status bar items shown on the right side, filled by InitStatusBar with items whose
        /// Position is Right, sorted by Order.
        /// </summary>
        public ObservableCollection<StatusBarItemViewModel> RightStatusBarItems
        {
            get => _rightStatusBarItems;
            set
            {
                _rightStatusBarItems = value;
                RaisePropertyChanged(() => RightStatusBarItems);
            }
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="MainWindowViewModel"/> class.
        /// </summary>
        public MainWindowViewModel()
        {
            // Startup tasks run first and any failure is caught inside Init, so the constructor
            // still finishes and builds the map control and factory even after a failed startup.
            Init();

            _showExceptionFullDetail = ConfigurationHelper.GetBool("ShowExceptionFullDetail");

            Title = Messages.ApplicationTitle;

            _mapControl = new Widgets.MapWindow.MapControl();
            // The message box service is passed as a method group, so the factory looks the
            // service up each time it invokes the delegate rather than once here.
            _viewModelFactory = new ViewModelFactory(_mapControl, this.GetService<IMessageBoxService>, ObjectFactory.Container);
            // The project manager obtained here is the one Loaded subscribes to for title updates.
            _projectManager = _viewModelFactory.GetProjectManager();

            Panels = new ObservableCollection<BasePanelViewModel>();
            RibbonPages = new ObservableCollection<RibbonPageViewModel>();
            LeftStatusBarItems = new ObservableCollection<StatusBarItemViewModel>();
            RightStatusBarItems = new ObservableCollection<StatusBarItemViewModel>();
        }

        private void Init()
        {
            try
            {
                Bootstrap.Bootstrapper.With
                    .StartupTasks()
                    .Start();
            }
            catch (Exception e)
            {
                _initializationException = e;
            }
        }

        #region Commands

        /// <summary>
        /// Gets command executed when window is loaded
        /// </summary>
        public DelegateCommand<DockLayoutManager> LoadedCommand => _loadedCommand ?? (_loadedCommand = new DelegateCommand<DockLayoutManager>(Loaded));

        /// <summary>
        /// Gets or sets command to close application
        /// </summary>
        public AsyncCommand<CancelEventArgs> CloseWindowCommand => _closeWindowCommand ?? (_closeWindowCommand = new AsyncCommand<CancelEventArgs>(CloseWindow));

        /// <summary>
        /// Gets or sets command to show window with information about the application
        /// </summary>
        public DelegateCommand ShowAboutWindowCommand => _showAboutWindowCommand ?? (_showAboutWindowCommand = new DelegateCommand(ShowAboutWindow));

        /// <summary>
        /// Gets or sets command to show settings window
        /// </summary>
        public DelegateCommand ShowSettingsWindowCommand => _showSettingsWindowCommand ?? (_showSettingsWindowCommand = new DelegateCommand(ShowSettingsWindow));

        #endregion

        /// <summary>
        /// Called when window is loaded
        /// </summary>
        /// <param name="dockLayoutManager">Dock layout manager</param>
        private void Loaded(DockLayoutManager dockLayoutManager)
        {
            // A startup failure ends loading here: nothing else is initialized, and _initialized
            // stays false, so the close that follows is not intercepted by CloseWindow.
            if (_initializationException != null)
            {
                HandleInitializationFailure(_initializationException);
                return;
            }

            _dockLayoutManager = dockLayoutManager;

            // Ribbon and status bar are filled before the layout is loaded; the messenger is
            // registered last, so messages sent during layout loading are not handled by this
            // instance.
            InitRibbon();
            InitStatusBar();
            InitLayout(dockLayoutManager);
            InitMessenger();

            // Title
            _projectManager.ProjectOpened += (s, e) =>
            {
                // The changeset id uses the n0 format, so for example 12345 appears with group
                // separators and no decimals, such as 12,345 under an English culture.
                Title = $"Změna {e.ChangesetId:n0} – {Messages.ApplicationTitle}";
            };
            _projectManager.ProjectClosing += (s, e) =>
            {
                Title = Messages.ApplicationTitle;
            };

            this.GetService<ISplashScreenService>().HideSplashScreen();
            this.GetService<ICurrentWindowService>().Activate();

            // Marked initialized only after every step above has completed, so a close request
            // during loading skips the question and the save steps.
            _initialized = true;
        }

        /// <summary>
        /// Called when window is closing
        /// </summary>
        /// <param name="e">Cancel event args</param>
        private async Task CloseWindow(CancelEventArgs e)
        {
            // Lets the close go ahead untouched before initialization or once the user has already
            // confirmed.
            if (!_initialized || _isCloseConfirmed)
                return;

            e.Cancel = true; // Otevři window synchronně
            // The cancellation is set before the await because the caller sees the event args as
            // soon as the method reaches its first await; if the answer is not Yes, Cancel stays
            // true and the window remains open.
            if (this.GetService<IMessageBoxService>().ShowQuestion(Messages.M026) == System.Windows.MessageBoxResult.Yes)
            {
                await PerformClosingTasks();
            }

        }

        /// <summary>
        /// Performs the shutdown steps after confirmation: closes the project when the project
        /// manager reports IsProjectOpening, and otherwise only waits 50 ms, then saves the window
        /// position and dock layout before the panels are closed.
        /// </summary>
        private async Task PerformClosingTasks()
        {
            var projectManager = _viewModelFactory.GetProjectManager();
            if (projectManager.IsProjectOpening)
            {
                await projectManager.Close();
            }
            else
            {
                await Task.Delay(50);
            }

            UserPreferences.SaveMainWindowPosition();
            DockingLayoutHelper.SaveLayout(_dockLayoutManager, Panels);

            // The panels are closed only after the layout has been saved, so the saved layout
            // still contains them.
            Panels.ForEach(panel => panel.ClosePanel());
            // The flag must be set before Close, because Close raises the closing event again and
            // CloseWindow then returns early without cancelling.
            _isCloseConfirmed = true;
            this.GetService<ICurrentWindowService>().Close();
        }

        /// <summary>
        /// Shows message box wixh initialization exception details
        /// </summary>
        /// <param name="initializationException">Exception to be displayed</param>
        private void HandleInitializationFailure(Exception initializationException)
        {
            this.GetService<ICurrentWindowService>().Hide();
            this.GetService<ISplashScreenService>().HideSplashScreen();

            // ArcGIS runtime failures are logged as errors and show their own message; any other
            // failure is logged as fatal and shows the generic Messages.M017 text.
            if (initializationException is ArcGisRuntimeInitializationException arcGisException)
            {
                LogManager.GetCurrentClassLogger().ErrorException(arcGisException.Message, arcGisException);
                this.GetService<IMessageBoxService>().ShowError(arcGisException.Message);
            }
            else
            {
                LogManager.GetCurrentClassLogger().FatalException(Messages.M017, initializationException);
                this.GetService<IMessageBoxService>().ShowError(Messages.M017);
            }

            this.GetService<ICurrentWindowService>().Close();
        }

        /// <summary>
        /// Shows dialog with application information
        /// </summary>
        private void ShowAboutWindow()
        {
            // The About dialog has no buttons and no view model.
            this.GetService<IDialogService>().ShowDialog(
                new UICommand[0],
                Messages.AboutApplication,
                null);
        }

        /// <summary>
        /// Shows dialog with application settings
        /// </summary>
        private void ShowSettingsWindow()
        {
            this.GetService<IDialogService>().ShowDialog(
                new UICommand[0],
                Messages.Settings,
                new SettingsViewModel());
        }

        /// <summary>
        /// Inicializa ribbon
        /// </summary>
        private void InitRibbon()
        {
            // Collects the commands from all panels and ribbon widgets first, so they can be
            // grouped by ribbon position and sorted in one pass.
            var commands = new List<RibbonCommandViewModel>();

            // Panely
            foreach (var ribbonPanelViewModelType in _viewModelFactory.GetRibbonPanelViewModelTypes())
            {
                var panelType = ribbonPanelViewModelType;
                // This instance supplies the caption, icon, ribbon position and the can-execute
                // check; the command itself shows the panel through ShowPanel by type.
                var panelViewModel = (RibbonPanelViewModel) _viewModelFactory.CreatePanelViewModel(panelType);

                // Panel types that cannot be displayed get no ribbon command, and their additional
                // commands are skipped as well.
                if (!panelViewModel.CanBeDisplayed()) continue;

                var showPanelCommand = new RibbonCommandViewModel(
                    panelViewModel.RibbonPosition,
                    panelViewModel.Order,
                    () => ShowPanel(panelType), () => panelViewModel.CanBeDisplayed() && panelViewModel.CanBeActivated(), true)
                {
                    Caption = panelViewModel.Caption,
                    FontIcon = panelViewModel.Icon
                };

                if (panelViewModel is ITool tool)
                {
                    // For tool panels, the ribbon button's IsActive state follows the tool's
                    // activation events.
                    tool.ActivatitonChanged += (s, e) => { showPanelCommand.IsActive = e.IsActive; };
                }

                commands.Add(showPanelCommand);
                commands.AddRange(panelViewModel.GetAdditionalRibbonCommands());
            }

            // Widgety
            foreach (var ribbonWidget in _viewModelFactory.CreateRibbonWidgets())
            {
                commands.AddRange(ribbonWidget.GetRibbonCommands());
            }

            RegisterCommandsToRibbon(commands);
        }

        private void RegisterCommandsToRibbon(IEnumerable<RibbonCommandViewModel> commands)
        {
            // Commands are grouped by their RibbonPosition key and sorted by Order only within
            // each key; GetParentRibbonGroup matches groups by Name, so different keys with the
            // same name append their batches to the same group one after another.
            foreach (var group in commands.GroupBy(x => x.RibbonPosition))
            {
                GetParentRibbonGroup(group.Key).Commands
                    .AddRange(group.OrderBy(command => command.Order));
            }
        }

        /// <summary>
        /// Gets parent group in ribbon
        /// </summary>
        /// <param name="position">Position in ribbon</param>
        private RibbonPageGroupViewModel GetParentRibbonGroup(RibbonPosition position)
        {
            // Finds the page for the position's tab first, creating and inserting it if needed,
            // and then searches only that page's groups by name.
            var ribbonPage = GetParentRibbonPage(position);

            foreach (var group in ribbonPage.Groups)
            {
                if (group != null && group.Name == position.Name)
                {
                    return group;
                }
            }

            var newGroup = new RibbonPageGroupViewModel()
            {
                Name = position.Name,
                Caption = position.Caption,
                Order = position.Order
            };

            // TakeWhile counts the leading groups whose Order is not greater than the new one;
            // with existing orders 1, 3, 5 and a new group of order 3 the count is 2, giving 1, 3,
            // 3(new), 5, so ties go after existing entries.
            int groupCount = ribbonPage.Groups
                .TakeWhile(item => item.Order <= position.Order)
                .Count();
            ribbonPage.Groups.Insert(groupCount, newGroup);

            return newGroup;
        }

        /// <summary>
        /// Gets parent page in ribbon
        /// </summary>
        /// <param name="ribbonPosition">Position in ribbon</param>
        private RibbonPageViewModel GetParentRibbonPage(RibbonPosition ribbonPosition)
        {
            // Pages are matched by the tab name alone; the caption and order of an existing page
            // are kept even if a later position gives different values.
            var ribbonTab = RibbonPages.FirstOrDefault(x => x.Name == ribbonPosition.TabPosition.Name);
            if (ribbonTab != null)
            {
                return ribbonTab;
            }

            ribbonTab = new RibbonPageViewModel(ribbonPosition.TabPosition.Name, ribbonPosition.TabPosition.Caption, ribbonPosition.TabPosition.Order);

            // Uses the same ordered insertion as the groups: with page orders 10, 20 and a new
            // page of order 15, the count is 1 and the page is inserted at index 1.
            int tabCount = RibbonPages
                .TakeWhile(page => page.Order <= ribbonPosition.TabPosition.Order)
                .Count();

            RibbonPages.Insert(tabCount, ribbonTab);

            return ribbonTab;
        }

        /// <summary>
        /// Nstartuje layout 
        /// </summary>
        /// <param name="dockLayoutManager">Dock layout manager</param>
        private void InitLayout(DockLayoutManager dockLayoutManager)
        {
            // Prevents dock panels from being disposed during initialization
            MVVMSerializationLayoutAdapter.IsInitializingLayout = true;

            // LoadLayout returning false means no layout was restored, and the default panels are
            // built instead.
            if (!DockingLayoutHelper.LoadLayout(dockLayoutManager, _viewModelFactory, Panels))
            {
                InitDefaultLayout();
            }

            // Allows dock panels to be disposed after application running
            MVVMSerializationLayoutAdapter.IsInitializingLayout = false;

        }

        private void InitDefaultLayout()
        {
            // The collection is cleared first so that panels left over from a failed or replaced
            // layout do not survive; panels are then shown as map, table of contents and attribute
            // table, in that order.
            Panels.Clear();
            ShowPanel(typeof(MapViewModel));
            ShowPanel(typeof(TocViewModel));
            ShowPanel(typeof(AttributeTableViewModel));
        }

        /// <summary>
        /// Shows the specified panel
        /// </summary>
        /// <param name="panelViewModelType">Panel view model type</param>
        /// <param name="initParams">Initialization parameters</param>
        private void ShowPanel(Type panelViewModelType, params object[] initParams)
        {
            // The match is by exact runtime type, so a subclass of the requested view model type
            // is not treated as the same panel.
            var panel = Panels.FirstOrDefault(x => x.GetType() == panelViewModelType);
            if (panel == null)
            {
                panel = _viewModelFactory.CreatePanelViewModel(panelViewModelType);

                try
                {
                    Panels.Add(panel);
                }
                catch (Exception e)
                {
                    // Only a failure while adding the map panel is handled here; failures for any
                    // other panel type are rethrown to the caller.
                    if (panelViewModelType != typeof(MapViewModel))
                        throw;

                    // The map failure is logged, the splash screen is hidden so the warning can be
                    // seen, and the window is closed without showing the panel.
                    LogManager.GetCurrentClassLogger().ErrorException(Messages.M123, e);

                    this.GetService<ISplashScreenService>().HideSplashScreen();
                    this.GetService<IMessageBoxService>().ShowWarning(Messages.M123);
                    this.GetService<ICurrentWindowService>().Close();
                    return;
                }

            }

            // An existing panel is shown again with the new initialization parameters rather than
            // being recreated.
            panel.ShowPanel(true, initParams);
        }

        /// <summary>
        /// Restores the default layout
        /// </summary>
        private void RestoreDefaultLayout()
        {
            // Uses the same initialization flag as InitLayout, so panels that are removed while
            // the layout is rebuilt are not disposed.
            MVVMSerializationLayoutAdapter.IsInitializingLayout = true;

            // Removes every floating group except the first one at index 0 before the default
            // panels are rebuilt.
            while (_dockLayoutManager.FloatGroups.Count > 1)
                _dockLayoutManager.FloatGroups.RemoveAt(1);

            InitDefaultLayout();

            MVVMSerializationLayoutAdapter.IsInitializingLayout = false;
        }

        /// <summary>
        /// Inicializuje status bar
        /// </summary>
        private void InitStatusBar()
        {
            // The items are materialized once so that both filters below use the same instances;
            // items with any other Position value appear in neither list.
            var statusBarItems = _viewModelFactory.CreateStatusBarItems().ToList();

            LeftStatusBarItems.AddRange(statusBarItems
                .Where(x => x.Position == StatusBarPosition.Left)
                .OrderBy(x => x.Order));

            RightStatusBarItems.AddRange(statusBarItems
                .Where(x => x.Position == StatusBarPosition.Right)
                .OrderBy(x => x.Order));
        }

        private void InitMessenger()
        {
            // All three subscriptions use this view model as the recipient and route the messages
            // to ShowPanel, ShowExceptionMessage and RestoreDefaultLayout.
            Messenger.Default.Register<ShowPanelMessage>(
                this,
                (m) => ShowPanel(m.PanelViewModelType, m.InitializationParameters));

            Messenger.Default.Register<ExceptionRaisedMessage>(
                this,
                m => ShowExceptionMessage(m)
            );

            Messenger.Default.Register<RestoreDefaultLayoutMessage>(
                this,
                (m) => RestoreDefaultLayout());
        }

        private void ShowExceptionMessage(ExceptionRaisedMessage exceptionMessage)
        {
            var exception = exceptionMessage.Exception;
            var message = exceptionMessage.Message;

            // The checks run in order: the application's own exception type shows its message as a
            // warning, out-of-memory shows a fixed warning and closes the window, and everything
            // else falls through to an error box.
            if (exception is TedEditorException) // Exceptions with full details intended for users
            {
                this.GetService<IMessageBoxService>().ShowWarning(exception.Message);
                return;
            }

            if (exception is OutOfMemoryException) // Not possible to display full exception detail in this case
            {
                this.GetService<IMessageBoxService>().ShowWarning(Messages.M126);

                // Close application
                this.GetService<ICurrentWindowService>().Close();

                return;
            }

            // The full exception text is used when the setting is on; otherwise the message
            // carried with the exception is shown, falling back to Messages.M001 when that message
            // is null or empty.
            string detail = _showExceptionFullDetail
                ? exception.ToString()
                : string.IsNullOrEmpty(message)
                    ? Messages.M001
                    : message;

            this.GetService<IMessageBoxService>().ShowError(Messages.OhThisIsUnplesant, detail);
        }
    }
}
