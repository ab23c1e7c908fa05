/*
 * Opens and closes changeset projects kept under a locally shared working directory. Open checks
 * access, closes any current project, writes a lock file and extracts the changeset archive. It
 * then checks and reads project.json, starts one local feature service per referenced mpk file,
 * and loads saved validation results and user settings before building the Project and raising
 * ProjectOpened. Closing saves validation results and user project settings, detaches save-failure
 * handlers, stops feature services, deletes the lock file and disposes the Project. All file
 * access goes through the UNC path, and the local disk path appears only in error messages.
 */
namespace Welnevel.Ted.Editor.Managers.Projects
{
    #region

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Management;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Assets;
    using Common;
    using Exceptions;
    using Helpers;
    using Ionic.Zip;
    using NLog;
    using Settings;
    using Widgets.CustomSymbols;
    using Widgets.MapWindow;
    using Envelope = ESRI.ArcGIS.Client.Geometry.Envelope;
    using Polygon = ESRI.ArcGIS.Client.Geometry.Polygon;
    using ESRI.ArcGIS.Client.Geometry;
    using ESRI.ArcGIS.Client.Local;
    using Welnevel.Ted.Common;
    using Welnevel.Ted.Common.Models;
    #endregion

    /// <summary>
    /// Holds at most one current project at a time; opening another changeset first closes the
    /// current one.
    /// </summary>
    public class ProjectManager : IProjectManager
    {
        #region Constants

        /// <summary>
        /// Name of the project definition expected directly inside each changeset's checkout
        /// directory.
        /// </summary>
        private const string ProjectFileName = "project.json";
        /// <summary>
        /// Stored under checkout\validations, so it is rewritten on each close of an opened project
        /// and removed whenever a new archive replaces the checkout directory.
        /// </summary>
        private const string ValidationResultsFileName = "ValidationResults.json";

        #endregion

        #region Paths

        /// <summary>
        /// The \\localhost\&lt;share&gt; path used for every file and directory operation.
        /// </summary>
        private readonly string _workingDirectoryUncPath;
        /// <summary>
        /// Local disk path of the same share when WMI finds it, otherwise equal to the UNC path;
        /// used only to build paths shown in error messages.
        /// </summary>
        private readonly string _workingDirectoryPath;

        #endregion

        #region Private Fields

        private bool _isProjectOpened;
        /// <summary>
        /// Limits SavingFailed to one raise per registered project; reset when handlers are
        /// registered.
        /// </summary>
        private bool _hasFiredSavingFailed;
        private readonly IMapControl _mapControl;
        private readonly Logger _logger;
        /// <summary>
        /// Every feature service created while deserializing, including null entries for tolerated
        /// referential failures; stopped and cleared in ClearProjectProperties.
        /// </summary>
        private readonly IList<LocalFeatureService> _featureServices;

        #endregion

        #region Public Events

        public event EventHandler ProjectOpening;
        public event EventHandler<ProjectOpenedEventArgs> ProjectOpened;
        public event EventHandler ProjectClosing;
        public event EventHandler ProjectClosed;
        public event EventHandler<ProjectOpeningFailureEventArgs> ProjectOpeningFailed;
        public event EventHandler SavingFailed;

        #endregion

        #region Public Properties

        /// <summary>
        /// True from the moment Open assigns CurrentProjectId until ClearProjectProperties resets
        /// it, so it also stays true once the project is fully opened.
        /// </summary>
        public bool IsProjectOpening
        {
            get { return CurrentProjectId.HasValue; }
        }

        public bool IsProjectOpened
        {
            get { return _isProjectOpened; }
            // Invalidating requery makes WPF re-evaluate CanExecute on commands that depend on
            // whether a project is open.
            private set
            {
                _isProjectOpened = value;
                CommandManager.InvalidateRequerySuggested();
            }
        }

        public int? CurrentProjectId { get; private set; }
        public Project CurrentProject { get; private set; }

        #endregion

        #region Construction

        public ProjectManager(IMapControl mapControl)
        {
            // Example: a share named Ted gives the UNC path \\localhost\Ted.
            var shareName = ConfigurationHelper.GetString("TedShareName");
            _workingDirectoryUncPath = string.Format("\\\\localhost\\{0}", shareName);

            // try to get local disk path, use UNC if fetching local disk path fails
            _workingDirectoryPath = GetPathByShareName(shareName);
            if (string.IsNullOrEmpty(_workingDirectoryPath))
                _workingDirectoryPath = _workingDirectoryUncPath;

            _mapControl = mapControl;
            _logger = LogManager.GetCurrentClassLogger();
            _featureServices = new List<LocalFeatureService>();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Expects the archive at &lt;share&gt;\cs&lt;id&gt;\CS&lt;id&gt;.zip; when present it
        /// replaces the checkout directory with its contents and deletes the archive, so later
        /// opens of the same changeset reuse the already extracted files.
        /// </summary>
        private void UnzipArchive(int changesetId)
        {
            // Don't unzip if there is no archive
            var archivePath = GetArchiveFileUncPath(changesetId);
            var projectDirectoryPath = GetProjectDirectoryUncPath(changesetId);
            if (!File.Exists(archivePath)) return;

            // Clean project directory before extract new
            if (Directory.Exists(projectDirectoryPath))
                Directory.Delete(projectDirectoryPath, true);

            // The old checkout, including any validation results saved under it, is gone at this
            // point, so only files from the archive remain.
            using (var zip = ZipFile.Read(archivePath))
            {
                zip.ExtractAll(projectDirectoryPath, ExtractExistingFileAction.OverwriteSilently);
            }

            // Delete archive after extracting
            File.Delete(archivePath);
        }

        /// <summary>
        /// Runs three checks in order, each throwing ProjectOpeningException with the local path in
        /// its message: the checkout directory exists, it holds at least one file at its top level,
        /// and project.json is among them.
        /// </summary>
        private void CheckProjectFiles(int changesetId)
        {
            var projectDirectoryUncPath = GetProjectDirectoryUncPath(changesetId);
            if (!Directory.Exists(projectDirectoryUncPath))
            {
                throw new ProjectOpeningException(string.Format(Messages.M034, GetProjectDirectoryPath(changesetId)));
            }

            // Check if any files exist in the changeset directory
            if (Directory.GetFiles(projectDirectoryUncPath).Any() == false)
            {
                throw new ProjectOpeningException(string.Format(Messages.M035, GetProjectDirectoryPath(changesetId)));
            }

            // Check if a project.json file exists
            if (File.Exists(Path.Combine(projectDirectoryUncPath, ProjectFileName)) == false)
            {
                throw new ProjectOpeningException(string.Format(Messages.M036,
                                                               GetProjectDirectoryPath(changesetId),
                                                               ProjectFileName));
            }
        }

        /// <summary>
        /// Reads project.json, then resolves every mpk layer to a LocalFeatureService for a file in
        /// the checkout directory; layers of other types pass through unchanged. A missing mpk file
        /// throws ProjectOpeningException.
        /// </summary>
        private async Task<ProjectDTO> DeserializeProjectDefinition(int changesetId, CancellationToken cancellationToken)
        {
            var project = await ReadProjectJson(changesetId, cancellationToken);

            // Several layers can share the same mpk file, so only one feature service
            // is created per file
            var featureServices = new Dictionary<string, LocalFeatureService>();
            foreach (var item in project.Layers)
            {
                var mpkLayer = item as ProjectLayerMpkDTO;
                if (mpkLayer != null)
                {
                    if (featureServices.ContainsKey(mpkLayer.FileName) == false)
                    {
                        var featureServicePath = Path.Combine(GetProjectDirectoryUncPath(changesetId),
                                                              mpkLayer.FileName);
                        if (File.Exists(featureServicePath) == false)
                        {
                            throw new ProjectOpeningException(string.Format(Messages.M037,
                                                                            GetProjectDirectoryPath(changesetId),
                                                                            mpkLayer.FileName));
                        }

                        LocalFeatureService featureService;
                        try
                        {
                            // A LocalServerException is handled with the same rule whether it
                            // arrives directly or wrapped in an AggregateException.
                            featureService = await LocalFeatureService.GetServiceAsync(featureServicePath, int.MaxValue);
                        }
                        catch (LocalServerException ex)
                        {
                            /**
                             * this is a special handling for a mpk file created with an empty referential table
                             * we should not throw an error in this case
                             */
                            if (mpkLayer.FileName != MpkFileNames.Referentials ||
                                ex.Message.Contains("No Layer or Table was initialized") ==
                                false)
                            {
                                // Any other file name, or any other message, is logged and turned
                                // into LocalArcGisServerException, which ends the open.
                                _logger.ErrorException(string.Format(Messages.M100, changesetId, ex), ex);
                                throw new LocalArcGisServerException(changesetId, ex);
                            }
                            // The null service is still cached, so every layer sharing the
                            // referentials file gets a null FeatureService and the file is not
                            // retried.
                            featureService = null;
                        }
                        catch (AggregateException e)
                        {
                            var ex = e.InnerException as LocalServerException;
                            if (ex != null)
                            {
                                /**
                                 * this is a special handling for a mpk file created with an empty referential table
                                 * we should not throw an error in this case
                                 */
                                if (mpkLayer.FileName != MpkFileNames.Referentials ||
                                    ex.Message.Contains("No Layer or Table was initialized") ==
                                    false)
                                {
                                    _logger.ErrorException(string.Format(Messages.M100, changesetId, ex), ex);
                                    throw new LocalArcGisServerException(changesetId, ex);
                                }
                                featureService = null;
                            }
                            else
                            {
                                // Aggregates whose inner exception is not a LocalServerException
                                // propagate unchanged.
                                throw;
                            }
                        }
                        
                        featureServices.Add(mpkLayer.FileName, featureService);
                        // Recorded here so the service is stopped on close or after a failed open,
                        // even if a later layer throws.
                        _featureServices.Add(featureService);
                    }
                    // Example: two layers naming the same file receive the same service instance
                    // from the dictionary.
                    mpkLayer.FeatureService = featureServices[mpkLayer.FileName];
                }
                // Checked after each layer, including non-mpk ones, so a cancel takes effect only
                // between layers and reaches Open as TaskCanceledException.
                if (cancellationToken.IsCancellationRequested)
                    throw new TaskCanceledException();
            }
            return project;
        }

        /// <summary>
        /// Read the project json file and convert into a DTO
        /// </summary>
        /// <param name="changesetId"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        private async Task<ProjectDTO> ReadProjectJson(int changesetId, CancellationToken cancellationToken)
        {
            // Resolves to <share>\cs<id>\checkout\project.json.
            var projectFileName = GetProjectFileUncPath(changesetId);
            try
            {
                string jsonObject;
                using (var reader = new StreamReader(projectFileName))
                {
                    jsonObject = await reader.ReadToEndAsync();
                }

                // This object with the converters makes it possible to get the interfaces instead of the 
                // concrete classes stored in the project. This is how we get a collection of ITocItems from 
                // the json file instead of a collection of concrete Layers / Groups.
                var serializerSettings = new Newtonsoft.Json.JsonSerializerSettings
                                         {
                                             Converters = new Newtonsoft.Json.JsonConverter[]
                                                          {
                                                              new TocItemJsonConverter(),
                                                              new ProjectLayerJsonConverter()
                                                          },
                                             ContractResolver = new IgnoreDataContractAttributeContractResolver()
                                         };
                return Newtonsoft.Json.JsonConvert.DeserializeObject<ProjectDTO>(jsonObject, serializerSettings);
            }
            catch (Exception)
            {
                // Any failure, from a missing or unreadable file to invalid JSON or a converter
                // error, is reported with the same message M122, and the original exception is not
                // passed on.
                throw new ProjectOpeningException(Messages.M122);
            }
        }

        /// <summary>
        /// Returns an empty sequence when no results were saved yet, for example on the first open
        /// of a changeset or after a new archive replaced the checkout.
        /// </summary>
        private async Task<IEnumerable<ValidationResultDTO>> DeserializeValidationResults(int changesetId, CancellationToken cancellationToken)
        {
            var filename = GetValidationResultFileName(changesetId);
            if (File.Exists(filename) == false)
            {
                return Enumerable.Empty<ValidationResultDTO>();
            }

            using (var reader = new StreamReader(filename))
            {
                return Newtonsoft.Json.JsonConvert.DeserializeObject<IEnumerable<ValidationResultDTO>>(await reader.ReadToEndAsync(), new Newtonsoft.Json.JsonSerializerSettings{ ContractResolver = new IgnoreDataContractAttributeContractResolver()});
            }
        }

        /// <summary>
        /// Writes the results as indented JSON, overwriting any earlier file; dates use the
        /// JavaScript date converter, enums are written as camel-case strings and null members are
        /// kept.
        /// </summary>
        private async Task SerializeValidationResults(int changesetId, IEnumerable<ValidationResultDTO> validationErrors)
        {
            var validationResultDirectoryPath = GetValidationResultDirectoryPath(changesetId);
            var validationResultFilePath = GetValidationResultFileName(changesetId);
            if (Directory.Exists(validationResultDirectoryPath) == false)
            {
                Directory.CreateDirectory(validationResultDirectoryPath);
            }
            

            var serializer = new Newtonsoft.Json.JsonSerializer();
            serializer.Converters.Add(new Newtonsoft.Json.Converters.JavaScriptDateTimeConverter());
            serializer.Converters.Add(new Newtonsoft.Json.Converters.StringEnumConverter { CamelCaseText = true });
            serializer.Formatting = Newtonsoft.Json.Formatting.Indented;
            serializer.NullValueHandling = Newtonsoft.Json.NullValueHandling.Include;
            serializer.ContractResolver = new IgnoreDataContractAttributeContractResolver();

            // ReSharper disable once AccessToDisposedClosure
            await Task.Factory.StartNew(() =>
            {
                // The synchronous write is wrapped in a task started with Task.Factory.StartNew
                // and awaited, so closing continues only after the file is written.
                using (var sw = new StreamWriter(validationResultFilePath))
                using (Newtonsoft.Json.JsonWriter writer = new Newtonsoft.Json.JsonTextWriter(sw))
                {
                    serializer.Serialize(writer, validationErrors);
                }
            });
        }

        /// <summary>
        /// Raises ProjectClosing and ProjectClosed around the teardown in every case, but saves
        /// state and detaches handlers only when the project finished opening; a project that was
        /// still loading is just cleared.
        /// </summary>
        private async Task CloseProject()
        {
            RaiseEvent(ProjectClosing);

            if (IsProjectOpened)
            {
                // Saving must happen before ClearProjectProperties, which disposes CurrentProject
                // and deletes the lock file.
                await SerializeValidationResults(CurrentProject.Id, CurrentProject.ValidationErrors);
                // Stores the target layer id or null, the ids of visible, snappable, selectable
                // and editable layers, opacity per layer id, expanded group ids and the current
                // map extent; ToDictionary throws if two TOC layers share an id.
                await UserPreferences.SaveProjectSettings(CurrentProject.Id,
                                                          // Target
                                                          CurrentProject.TargetTocLayer != null ? (int?)CurrentProject.TargetTocLayer.Id : null,
                                                          // Visible
                                                          CurrentProject.TocLayers.Where(x => x.IsVisible).Select(x => x.Id),
                                                          // Snappable
                                                          CurrentProject.SnappableTocLayers.Select(x => x.Id),
                                                          // Selectable
                                                          CurrentProject.SelectableTocLayers.Select(x => x.Id),
                                                          // Editable
                                                          CurrentProject.EditableTocLayers.Select(x => x.Id),
                                                          // Opacity
                                                          CurrentProject.TocLayers.ToDictionary(x => x.Id,
                                                                                                y => y.Opacity),
                                                          CurrentProject.TocGroups.Where(
                                                              x => x.IsExpanded)
                                                                          .Select(x => x.Id),
                                                          // Extent
                                                          _mapControl.Map.Extent
                    );

                // Detaching keeps save failures from layers of the closed project from reaching
                // featureLayer_SaveEditsFailed.
                foreach (var featureLayer in CurrentProject.Layers.OfType<TedFeatureLayer>())
                {
                    featureLayer.SaveEditsFailed -= featureLayer_SaveEditsFailed;
                }

            }

            ClearProjectProperties();

            RaiseEvent(ProjectClosed);
        }

        /// <summary>
        /// Called once per open after the Project is built; resetting the flag lets the new project
        /// raise SavingFailed again.
        /// </summary>
        private void RegisterEventsForProject(Project project)
        {
            _hasFiredSavingFailed = false;
            foreach (var featureLayer in project.Layers.OfType<TedFeatureLayer>())
            {
                featureLayer.SaveEditsFailed += featureLayer_SaveEditsFailed;
            }
        }

        /// <summary>
        /// Raises SavingFailed on the first failure only: if three layers fail to save, listeners
        /// hear about it once until the next project is registered.
        /// </summary>
        private void featureLayer_SaveEditsFailed(object sender, EventArgs e)
        {
            if (_hasFiredSavingFailed == false)
            {
                _hasFiredSavingFailed = true;
                RaiseEvent(SavingFailed);
            }
        }

        /// <summary>
        /// Uses the saved user extent when settings exist, otherwise the bounds stored in
        /// project.json; either envelope gets the same fixed spatial reference.
        /// </summary>
        private Envelope GetInitialExtent(ProjectDTO project, ProjectSettings userSettings)
        {
            // spatial reference used for the initial extent
            var spatialReference = new SpatialReference(102067);

            // if no user settings were saved, use the project's extent
            if (userSettings == null)
            {
                var projectExtent = new Envelope(project.XMin, project.YMin, project.XMax, project.YMax);
                projectExtent.SpatialReference = spatialReference;

                return projectExtent;
            }

            var extent = new Envelope(userSettings.XMin, userSettings.YMin, userSettings.XMax, userSettings.YMax);
            extent.SpatialReference = spatialReference;

            return extent;
        }

        /// <summary>
        /// Resets all per-project state; used by CloseProject and after a failed open, so it has to
        /// cope with a project that was only partly loaded.
        /// </summary>
        private void ClearProjectProperties()
        {
            IsProjectOpened = false;

            // Runs before CurrentProjectId is reset because the id locates the lock file;
            // File.Delete does not fail when the file itself is already gone.
            if (CurrentProjectId != null)
                File.Delete(GetLockFileName(CurrentProjectId.Value));

            // Null entries and services in other states are skipped; only Ready or Started
            // services are stopped.
            foreach (var featureService in _featureServices.Where(x => x != null && (x.Status == LocalServiceStatus.Ready || x.Status == LocalServiceStatus.Started)))
            {
                featureService.Stop();
            }
            _featureServices.Clear();

            CurrentProjectId = null;

            // CurrentProject is null when the failure happened before the Project was built.
            if (CurrentProject != null)
            {
                CurrentProject.Dispose();
                CurrentProject = null;
            }

        }

        /// <summary>
        /// Create a locked file so that only one user can open a project per session
        /// </summary>
        private async Task CreateProjectLockFile(int changesetId)
        {
            // Overwrites any existing lock at <share>\cs<id>\project.lock with one line holding
            // the local time in general date format.
            var fileName = GetLockFileName(changesetId);
            using (var sw = File.CreateText(fileName))
            {
                await sw.WriteLineAsync(String.Format("Changeset opened: {0:G}", DateTime.Now));
            }
        }

        /// <summary>
        /// Deletes all the lock files in the working directory
        /// </summary>
        private void ClearAllLockFiles()
        {
            // Lock files of all changeset directories are removed before a new one is written.
            // Example: \\localhost\share\cs42 becomes \cs42 after the replace, and Substring(3)
            // yields 42; names whose remainder does not parse are skipped.
            var directories = Directory.GetDirectories(_workingDirectoryUncPath, "cs*");
            foreach (var directory in directories)
            {
                int changesetId;
                var directoryName = directory.Replace(_workingDirectoryUncPath, string.Empty);
                if (int.TryParse(directoryName.Substring(3), out changesetId))
                {
                    File.Delete(GetLockFileName(changesetId));
                }
            }
        }

        private void OnProjectOpened(EventHandler<ProjectOpenedEventArgs> handler, int changesetId, Envelope extent)
        {
            var e = new ProjectOpenedEventArgs(changesetId, extent);
            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// Clears whatever the open had already set up, then reports a TedEditorException's own
        /// message, or the generic M033 text for any other exception, through ProjectOpeningFailed.
        /// </summary>
        private void OnProjectOpeningFailure(Exception ex)
        {
            ClearProjectProperties();


            var tedEditorException = ex as TedEditorException;
            var errorMessage = tedEditorException != null ? tedEditorException.Message : Messages.M033;

            if (ProjectOpeningFailed != null)
                ProjectOpeningFailed(this, new ProjectOpeningFailureEventArgs(errorMessage));
        }

        private void RaiseEvent(EventHandler handler)
        {
            if (handler != null)
                handler(this, new EventArgs());
        }

        #region Changeset file paths

        /// <summary>
        /// Changeset folders are named cs plus the id, so id 42 gives &lt;share&gt;\cs42.
        /// </summary>
        private string GetChangesetDirectoryUncPath(int changesetId)
        {
            return Path.Combine(_workingDirectoryUncPath, string.Format("cs{0}", changesetId));
        }

        private string GetChangesetDirectoryPath(int changesetId)
        {
            return Path.Combine(_workingDirectoryPath, string.Format("cs{0}", changesetId));
        }

        /// <summary>
        /// The archive inside uses an upper-case prefix, so id 42 gives CS42.zip.
        /// </summary>
        private string GetArchiveFileName(int changesetId)
        {
            return string.Format("CS{0}.zip", changesetId);
        }

        private string GetArchiveFileUncPath(int changesetId)
        {
            return Path.Combine(GetChangesetDirectoryUncPath(changesetId),
                                GetArchiveFileName(changesetId));
        }

        private string GetProjectDirectoryUncPath(int changesetId)
        {
            return Path.Combine(GetChangesetDirectoryUncPath(changesetId), "checkout");
        }


        /// <summary>
        /// Local-path counterparts like this one are used only in messages shown to the user.
        /// </summary>
        private string GetProjectDirectoryPath(int changesetId)
        {
            return Path.Combine(GetChangesetDirectoryPath(changesetId), "checkout");
        }

        private string GetProjectFileUncPath(int changesetId)
        {
            return Path.Combine(GetProjectDirectoryUncPath(changesetId), ProjectFileName);
        }

        /// <summary>
        /// Returns the path to be used in the lock file
        /// </summary>
        /// <param name="changesetId"></param>
        /// <returns></returns>
        private string GetLockFileName(int changesetId)
        {
            return Path.Combine(GetChangesetDirectoryUncPath(changesetId), "project.lock");
        }

        private string GetValidationResultDirectoryPath(int changesetId)
        {
            return Path.Combine(GetProjectDirectoryUncPath(changesetId), "validations");
        }

        private string GetValidationResultFileName(int changesetId)
        {
            return Path.Combine(GetValidationResultDirectoryPath(changesetId), ValidationResultsFileName);
        }

        #endregion

        /// <summary>
        /// Returns true whenever the directory's access control list can be read; only
        /// UnauthorizedAccessException maps to false, and other errors propagate to Open.
        /// </summary>
        private bool HasWriteAccessToDirectory(string directoryPath)
        {
            try
            {
                new DirectoryInfo(directoryPath).GetAccessControl();
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns null when the JSON cannot be parsed or does not describe a polygon, so the
        /// project is built without an edit area.
        /// </summary>
        private Polygon GetProjectEditArea(string editAreaJson)
        {
            try
            {
                return (Polygon)Geometry.FromJson(editAreaJson);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Get the local path by WMI, if no paths found, return empty
        /// </summary>
        /// <param name="shareName"></param>
        /// <returns></returns>
        private string GetPathByShareName(string shareName)
        {
            // Queries WMI for all shares and returns the Path of the first one whose Type is "0"
            // and whose name matches case-insensitively; an empty string signals no match.
            ManagementObjectSearcher mos = new ManagementObjectSearcher("select * from win32_share");
            foreach (ManagementObject mo in mos.Get().Cast<ManagementObject>())
            {
                if (mo["Type"].ToString() == "0")
                {
                    var name = mo["Name"].ToString();
                    if (shareName.Equals(name, StringComparison.InvariantCultureIgnoreCase))
                        return mo["Path"].ToString();
                }
            }
            return string.Empty;
        }


        #endregion

        /// <summary>
        /// Steps run in a fixed order: access check, close of any current project, directory check,
        /// CurrentProjectId, ProjectOpening, lock files, extraction, file checks, deserialization,
        /// Project construction, user settings, event registration, IsProjectOpened and finally
        /// ProjectOpened. Any exception clears state through OnProjectOpeningFailure before it is
        /// rethrown.
        /// </summary>
        public async Task Open(int changesetId, CancellationToken cancellationToken)
        {
            try
            {
                // Check access to project directory
                if (HasWriteAccessToDirectory(_workingDirectoryUncPath) == false)
                {
                    throw new ProjectOpeningException(string.Format(Messages.M038, _workingDirectoryPath));
                }

                // Close project if it is already open
                if (IsProjectOpening)
                {
                    // Closing first saves the previous project's state and frees its feature
                    // services and lock file.
                    await CloseProject();

                }

                // Check if the shared directory exists
                if (Directory.Exists(GetChangesetDirectoryUncPath(changesetId)) == false)
                {
                    throw new ProjectOpeningException(string.Format(Messages.M053, GetChangesetDirectoryPath(changesetId)));
                }

                // Set before any loading so IsProjectOpening is true during the open and
                // ClearProjectProperties can find the lock file if a later step fails.
                CurrentProjectId = changesetId;

                RaiseEvent(ProjectOpening);

                ClearAllLockFiles();

                await CreateProjectLockFile(changesetId);

                UnzipArchive(changesetId);

                CheckProjectFiles(changesetId);

                var project = await DeserializeProjectDefinition(changesetId, cancellationToken);

                var validationErrors = await DeserializeValidationResults(changesetId, cancellationToken);

                // load custom symbology
                var customSymbols = await UserPreferences.LoadCustomSymbology();

                // This envelope gets no spatial reference; the extent sent with ProjectOpened is
                // built separately by GetInitialExtent.
                var projectExtent = new Envelope(project.XMin, project.YMin, project.XMax, project.YMax);
                var projectEditArea = GetProjectEditArea(project.EditAreaJson);

                CurrentProject = new Project(project.ChangesetId, projectExtent, projectEditArea, project.Toc, project.Layers, customSymbols, project.Config, validationErrors, _mapControl);
                var userSettings = await UserPreferences.LoadProjectSettings(project.ChangesetId, cancellationToken);
                // The same userSettings are passed to GetInitialExtent, which falls back to the
                // project bounds when they are null.
                CurrentProject.ApplyUserProjectSettings(userSettings);

                RegisterEventsForProject(CurrentProject);
                // Set only after handlers are attached, so commands enabled by an open project see
                // a complete Project.
                IsProjectOpened = true;

                OnProjectOpened(ProjectOpened, project.ChangesetId, GetInitialExtent(project, userSettings));
            }
            catch (TedEditorException tedEx)
            {
                OnProjectOpeningFailure(tedEx);
                // The caller receives a new ProjectOpeningException carrying only the message;
                // ProjectOpeningFailed has already been raised by then.
                throw new ProjectOpeningException(tedEx.Message);
            }
            catch (Exception ex)
            {
                // Clean up
                OnProjectOpeningFailure(ex);
                // Other exceptions, including TaskCanceledException from cancellation, are
                // rethrown unchanged after the same cleanup.
                throw;
            }

        }

        /// <summary>
        /// Does nothing when no project is open or opening; otherwise saves and tears it down
        /// exactly as Open does before loading another changeset.
        /// </summary>
        public async Task Close()
        {
            if (!IsProjectOpening)
                return;

            await CloseProject();
        }
    }
}
