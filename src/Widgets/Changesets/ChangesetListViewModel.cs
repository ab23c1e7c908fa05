/*
 * Lists the changeset folders found on a local network share and opens or closes them as projects
 * through the project manager. The constructor subscribes to project-manager events that set and
 * clear an opening/closing flag. It also starts a file system watcher on the share, and the
 * watcher's events rebuild the list on the UI thread, except Changed events while that flag is
 * set. RefreshChangesetsList disposes the old ChangesetModel rows and creates one for each cs<id>
 * folder, applying saved user markers. A successful open stores the id in user preferences, and
 * the ribbon's open-last command reuses it.
 */
using Welnevel.Ted.Editor.Settings;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using DevExpress.Mvvm;
using DevExpress.Mvvm.Native;
using Welnevel.Ted.Editor.Assets;
using Welnevel.Ted.Editor.Docking;
using Welnevel.Ted.Editor.Exceptions;
using Welnevel.Ted.Editor.Helpers;
using Welnevel.Ted.Editor.Managers.Projects;
using Welnevel.Ted.Editor.Mvvm;
using Welnevel.Ted.Editor.Ribbon;
using System.Collections.ObjectModel;
using System.Management;

namespace Welnevel.Ted.Editor.Widgets.Changesets
{
    public class ChangesetListViewModel : RibbonPanelViewModel
    {
        private ObservableCollection<ChangesetModel> _changesets;
        private ChangesetModel _selectedChangeset;
        private FileInfo _selectedAttachment;
        private AsyncCommand<ChangesetModel> _openChangesetCommand;
        private AsyncCommand<ChangesetModel> _closeChangesetCommand;
        private AsyncCommand<ChangesetUserMarker?> _setChangesetMarkerCommand;
        private DelegateCommand<FileInfo> _openAttachment;
        private DelegateCommand _startManagerCommand;
        /// <summary>
        /// Id of the last changeset opened successfully. It is loaded from user preferences at
        /// construction and updated by OpenChangeset; while it is null, the open-last ribbon
        /// command is disabled.
        /// </summary>
        private int? _lastChangesetId;
        /// <summary>
        /// Set from the start of an open or close until its completion event, and also cleared when
        /// an open fails. While it is set, Changed events from the share watcher do not rebuild the
        /// list.
        /// </summary>
        private bool _isOpeningClosingChangeset;
        // Held here: a watcher that nothing references is collected and stops raising events.
        private FileSystemWatcher _dirWatcher;

        /// <summary>
        /// A new source is created on each OpenChangeset call; CloseChangeset cancels the most
        /// recent one, which stops an open that is still running.
        /// </summary>
        private CancellationTokenSource _projectOpeningCancellationTokenSource;
        private readonly IProjectManager _projectManager;
        private readonly Func<IMessageBoxService> _messageBoxServiceFactory;
        /// <summary>
        /// Local folder behind the share, used only in warning text; the static constructor falls
        /// back to the UNC path when no share matches.
        /// </summary>
        private static readonly string WorkingDirectoryPath;
        /// <summary>
        /// The \\localhost\&lt;share&gt; path used for every directory check, listing and watcher.
        /// </summary>
        private static readonly string WorkingDirectoryUncPath;
        
        /// <summary>
        /// Prefers a service attached to the view and otherwise uses the injected factory, so
        /// warnings can still be shown when no view service is available.
        /// </summary>
        private IMessageBoxService MessageBoxService => GetService<IMessageBoxService>() ?? _messageBoxServiceFactory();

        /// <summary>
        /// Resolves both working paths once per process, before the first instance is built.
        /// </summary>
        static ChangesetListViewModel()
        {
            string shareName = ConfigurationHelper.GetString("TedShareName");
            WorkingDirectoryUncPath = $"\\\\localhost\\{shareName}";
            WorkingDirectoryPath = GetPathByShareName(shareName);
            
            if (string.IsNullOrEmpty(WorkingDirectoryPath))
            {
                WorkingDirectoryPath = WorkingDirectoryUncPath; // if not found use UNC path
            }
        }

        public ChangesetListViewModel(IProjectManager projectManager, Func<IMessageBoxService> messageBoxServiceFactory)
            : base(Messages.ChangesetList, ApplicationIcons.ChangesetsIcon, RibbonPosition.Changesets, 0, PanelPosition.Float)
        {
            _messageBoxServiceFactory = messageBoxServiceFactory;
            _projectManager = projectManager;
            _projectManager.SavingFailed += _projectManager_SavingFailed;
               
            _projectManager.ProjectOpening += (s,e)=> _isOpeningClosingChangeset = true;
            _projectManager.ProjectOpened += (s, e) => _isOpeningClosingChangeset = false;
            _projectManager.ProjectOpeningFailed += (s, e) => _isOpeningClosingChangeset = false;
            _projectManager.ProjectClosing += (s, e) => _isOpeningClosingChangeset = true;
            _projectManager.ProjectClosed += (s, e) => _isOpeningClosingChangeset = false;

            _lastChangesetId = UserPreferences.LoadLastChangesetId();
            Changesets = new ObservableCollection<ChangesetModel>();

            // The watcher is created only if the share is reachable at construction; if the share
            // appears later, the list is still rebuilt when the panel is shown, but no watcher is
            // created.
            if (Directory.Exists(WorkingDirectoryUncPath))
            {
                FileSystemWatcher dirWatcher = _dirWatcher = new FileSystemWatcher(WorkingDirectoryUncPath);

                dirWatcher.Created += fileSystemWatcher_CreatedOrDeleted;
                dirWatcher.Deleted += fileSystemWatcher_CreatedOrDeleted;
                dirWatcher.Renamed += fileSystemWatcher_Renamed;
                // Only Changed events are filtered, in their handler; created, deleted and renamed
                // entries always rebuild the list.
                dirWatcher.Changed += fileSystemWatcher_Changed;

                dirWatcher.EnableRaisingEvents = true;
            }
        }

        public ObservableCollection<ChangesetModel> Changesets
        {
            get { return _changesets; }
            set
            {
                _changesets = value;
                RaisePropertyChanged(() => Changesets);
            }
        }

        public ChangesetModel SelectedChangeset
        {
            get { return _selectedChangeset; }
            set
            {
                _selectedChangeset = value;
                RaisePropertyChanged(() => SelectedChangeset);                
            }
        }

        public FileInfo SelectedAttachment
        {
            get { return _selectedAttachment; }
            set
            {
                _selectedAttachment = value;
                RaisePropertyChanged(() => SelectedAttachment);
            }
        }

        /// <summary>
        /// Created once on first access and cached. It is enabled only for a non-null changeset
        /// that is not the one currently open.
        /// </summary>
        public AsyncCommand<ChangesetModel> OpenChangesetCommand => _openChangesetCommand ??
            (
            _openChangesetCommand = new AsyncCommand<ChangesetModel>(
                async ch => await OpenChangeset(ch.Id), ch => ch!= null && !ch.IsOpened)
        );

        public AsyncCommand<ChangesetModel> CloseChangesetCommand => _closeChangesetCommand ??
                                                                     (
                                                                         _closeChangesetCommand =
                                                                             new AsyncCommand<ChangesetModel>(
                                                                                 async ch => await CloseChangeset(), ch => ch != null && ch.IsOpened)
                                                                     );

        /// <summary>
        /// The parameter is the marker to apply, and null clears it. The target is always
        /// SelectedChangeset, not the row that was clicked.
        /// </summary>
        public AsyncCommand<ChangesetUserMarker?> SetChangesetMarkerCommand => _setChangesetMarkerCommand ??
                                                                     (  _setChangesetMarkerCommand = new AsyncCommand<ChangesetUserMarker?>
                                                                             (async m => await SaveChangesetUserMarker(m)));

        public DelegateCommand StartManagerCommand => _startManagerCommand ?? (
            _startManagerCommand = new DelegateCommand(() => { }));

        /// <summary>
        /// An explicit parameter takes precedence over SelectedAttachment; if both are null, the
        /// command is disabled.
        /// </summary>
        public DelegateCommand<FileInfo> OpenAttachmentCommand => _openAttachment ?? (
            _openAttachment = new DelegateCommand<FileInfo>(a =>
            {
                OpenAttachment(a ?? SelectedAttachment);
            }, a => a != null || SelectedAttachment != null));

        /// <summary>
        /// Rebuilds the list each time the panel is shown, so folders and markers changed in the
        /// meantime are picked up.
        /// </summary>
        protected override async void OnShown()
        {
            await RefreshChangesetsList();
        }       

        public override IEnumerable<RibbonCommandViewModel> GetAdditionalRibbonCommands()
        {
            yield return CreateRibbonCommand(
                10,
                Messages.OpenLastChangeset,
                async () => await OpenLastChangeset(),
                () => !_projectManager.IsProjectOpening && _lastChangesetId != null,
                ApplicationIcons.OpenLastChangesetIcon);

            yield return CreateRibbonCommand(
                20,
                Messages.CloseChangeset,
                async () => await CloseChangeset(),
                () => _projectManager.IsProjectOpening,
                ApplicationIcons.CloseIcon);

        }

        /// <summary>
        /// Expects the first init parameter to be a boxed int changeset id; a missing array, an
        /// empty array or a value of another type opens nothing.
        /// </summary>
        protected override async void Init(params object[] initParams)
        {
            if (initParams == null || initParams.Length < 1)
            {
                return;
            }

            int? changesetId = initParams[0] as int?;

            if (changesetId.HasValue)
            {
                await OpenChangeset(changesetId.Value);
            }
        }

        /// <summary>
        /// A failed save warns the user and then closes the open changeset.
        /// </summary>
        private async void _projectManager_SavingFailed(object sender, EventArgs e)
        {
            MessageBoxService.ShowWarning(Messages.M060);
            await CloseChangeset();
        }

        private void fileSystemWatcher_CreatedOrDeleted(object sender, FileSystemEventArgs e)
        {
            // Watcher events are raised off the UI thread; Invoke moves the rebuild onto the
            // dispatcher because Changesets is bound to the view.
            Application.Current.Dispatcher.Invoke(async () => await RefreshChangesetsList());
        }

        private void fileSystemWatcher_Renamed(object sender, RenamedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(async () => await RefreshChangesetsList());
        }

        /// <summary>
        /// Held for the whole clear-and-rebuild of Changesets. The field is static, so every
        /// instance shares it.
        /// </summary>
        private static readonly object Locker = new object();
        
        private void fileSystemWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            if (!_isOpeningClosingChangeset)
            {               
                Application.Current.Dispatcher.Invoke(async () => await RefreshChangesetsList());
            }
        }        

        private async Task RefreshChangesetsList()
        {
            // Markers are loaded before the lock is taken because C# does not allow an await
            // inside a lock statement.
            var userMarkers = await UserPreferences.LoadChangesetUserMarkers();

            lock (Locker)
            {
                // Old rows are disposed before clearing so their project-manager handlers and
                // editables watchers are released.
                foreach (var changeset in Changesets)
                {
                    changeset.Dispose();
                }

                Changesets.Clear();

                // If the share is unreachable, the list is left empty and a warning names the
                // local path.
                if (!Directory.Exists(WorkingDirectoryUncPath))
                {
                    MessageBoxService.ShowWarning(string.Format(Messages.M032, WorkingDirectoryPath));
                    return;
                }

                var changesetDirs = Directory.GetDirectories(WorkingDirectoryUncPath, "cs*");
                foreach (var changesetDir in changesetDirs)
                {
                    int changesetId;
                    // GetDirectories returns full paths, so the share prefix is stripped and the
                    // first three characters, the separator plus "cs", are skipped. For example,
                    // \\localhost\ted\cs42 becomes \cs42 and parses to 42, while a folder named
                    // cs12a fails to parse and is skipped.
                    if (Int32.TryParse(changesetDir.Replace(WorkingDirectoryUncPath, string.Empty).Substring(3), out changesetId))
                    {
                        var changesetModel = new ChangesetModel(_projectManager, changesetId, changesetDir);

                        // A changeset with no saved marker keeps a null UserMarker.
                        if (userMarkers.ContainsKey(changesetId))
                        {
                            changesetModel.UserMarker = userMarkers[changesetId];
                        }

                        Changesets.Add(changesetModel);                    
                    }
                }
            }
        }

        private async Task OpenChangeset(int changesetId)
        {
            // Reopening the changeset that is already open does nothing. Switching away from
            // another open changeset needs the user's confirmation, and answering No leaves the
            // current one open.
            if (_projectManager.IsProjectOpened)
            {
                if (_projectManager.CurrentProjectId == changesetId)
                {
                    return;
                }

                if (MessageBoxService.ShowQuestion(Messages.AttentionExclamation, Messages.M022) == MessageBoxResult.No)
                {
                    return;
                }
            }

            IsBusy = true;

            try
            {
                _projectOpeningCancellationTokenSource = new CancellationTokenSource();
                // Only a successful open records the id as the last changeset, both in memory and
                // in preferences. A ProjectOpeningException shows the failure reason, and a
                // cancellation is silently ignored.
                await _projectManager.Open(changesetId, _projectOpeningCancellationTokenSource.Token);
                _lastChangesetId = changesetId;
                UserPreferences.SaveLastChangesetId(changesetId);
            }
            catch (ProjectOpeningException ex)
            {
                MessageBoxService.ShowWarning($"{string.Format(Messages.M005, changesetId)} {ex.OpeningFailureReason}");                
            }
            catch (TaskCanceledException)
            {
                //cancelled
            }

            IsBusy = false;            
        }

        private async Task CloseChangeset()
        {
            IsBusy = true;
            // Cancelling first stops an open that is still running before the project manager is
            // asked to close.
            _projectOpeningCancellationTokenSource.Cancel();

            await _projectManager.Close();            
            IsBusy = false;
        }

        private async Task OpenLastChangeset()
        {
            if (_lastChangesetId == null)
            {
                return;
            }

            if (!Directory.Exists(WorkingDirectoryUncPath))
            {
                MessageBoxService.ShowWarning(string.Format(Messages.M032, WorkingDirectoryPath));                
                return;
            }

            // Searches the current list first and rebuilds it from disk once if the id is missing,
            // for example when the folder was created after the last refresh. If the id is still
            // missing, a warning names it.
            var lastChangeset = Changesets.FirstOrDefault(x => x.Id == _lastChangesetId);

            if (lastChangeset == null)
            {
                await RefreshChangesetsList();
                lastChangeset = Changesets.FirstOrDefault(x => x.Id == _lastChangesetId);

                if (lastChangeset == null)
                {
                    MessageBoxService.ShowWarning(string.Format(Messages.M023, _lastChangesetId.Value));
                    return;
                }
            }

            await OpenChangeset(lastChangeset.Id);
        }

        private void OpenAttachment(FileInfo attachment)
        {
            if (attachment == null)
            {
                return;
            }

            var process = new System.Diagnostics.Process();
            // With UseShellExecute the path is passed to the Windows shell, which opens the file
            // with the program associated with its type.
            process.StartInfo = new System.Diagnostics.ProcessStartInfo(attachment.FullName) { UseShellExecute = true };
            process.Start();
        }

        /// <summary>
        /// Queries Win32_Share through System.Management and returns the local path of the first
        /// disk share whose name matches case-insensitively. It returns an empty string when no
        /// share matches.
        /// </summary>
        private static string GetPathByShareName(string shareName)
        {
            // Create a select query
            SelectQuery query = new SelectQuery(@"select * from win32_share");
            // Initialize an object searcher with the query     
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(query); 
            // Execute the query

            foreach (ManagementObject share in searcher.Get().Cast<ManagementObject>())
            {
                if (share["Type"].ToString() != "0")
                    continue; // skip non-disk resources

                string name = share["Name"].ToString();                
                if (shareName.Equals(name, StringComparison.InvariantCultureIgnoreCase))
                {
                    return share["Path"].ToString();
                }
            }

            return string.Empty;
        }

        private async Task SaveChangesetUserMarker(ChangesetUserMarker? userMarker)
        {
            // Saves to preferences first and only then updates the row, so the marker colour
            // changes after the save completes; SelectedChangeset must be set.
            await UserPreferences.SaveChangesetUserMarker(SelectedChangeset.Id, userMarker);
            SelectedChangeset.UserMarker = userMarker;           
        }
    }
}
