/*
 * Backs a dockable ribbon panel that lists validation errors for the open project as two trees:
 * one shaped like the table of contents (layers and groups) and one grouped by error type. Both
 * trees are rebuilt from the project's server validation results plus a set of local errors kept
 * here, whenever a project opens or local validation results arrive by messenger. Three show flags
 * form a DevExpress filter criteria, and FilterNode applies it node by node in the grid. Commands
 * zoom, pan, flash or select an errored feature on the map. A shared cancellation source ensures
 * that a new map action cancels the previous one. Selection requests from elsewhere are found in
 * whichever tree is shown, and the filter is widened and the ancestors expanded so the item
 * becomes visible.
 */
using DevExpress.Data.Filtering;
using DevExpress.Data.Filtering.Helpers;
using DevExpress.Mvvm;
using DevExpress.Xpf.Editors.Helpers;
using DevExpress.Xpf.Grid.TreeList;
using DevExpress.Xpf.Ribbon.Customization;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Geometry;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Welnevel.Ted.Common.Models;
using Welnevel.Ted.Editor.Assets;
using Welnevel.Ted.Editor.Docking;
using Welnevel.Ted.Editor.Managers.Projects;
using Welnevel.Ted.Editor.MessengerMessages;
using Welnevel.Ted.Editor.Ribbon;
using Welnevel.Ted.Editor.Services.API;
using Welnevel.Ted.Editor.Widgets.AttributeTable;
using Welnevel.Ted.Editor.Widgets.MapWindow;
using Welnevel.Ted.Editor.Widgets.TOC;
using Welnevel.Ted.Editor.Widgets.Tools.Base;
using Welnevel.Ted.Editor.Widgets.Tools.LocalValidations;
using WELNEVEL.Commons.FontIcons;

namespace Welnevel.Ted.Editor.Widgets.Validations
{
    public class ValidationErrorListViewModel : RibbonPanelViewModel
    {
        /// <summary>
        /// Root items of the layer-shaped tree; replaced wholesale on each rebuild, so bindings
        /// rely on the property change raised by the setter.
        /// </summary>
        private ObservableCollection<ValidationErrorItemModel> _errors;
        /// <summary>
        /// Root items of the tree grouped by error type, sorted by type name; shown instead of
        /// Errors when GroupByError is true.
        /// </summary>
        private ObservableCollection<ValidationErrorTypeModel> _errorTypes;
        private bool _groupByError;
        /// <summary>
        /// Criteria over ValidationErrorModel properties, recomputed by each Show* setter; null
        /// means no filter.
        /// </summary>
        private CriteriaOperator _filterCriteria;
        private bool _showSolved;
        private bool _showWarnings;
        private bool _showLocal;
        /// <summary>
        /// Item currently selected in the tree; ShowErrorItem falls back to it when called without
        /// an argument.
        /// </summary>
        private ValidationErrorItemModel _selectedError;

        private DelegateCommand<ValidationErrorModel> _toggleResolvedCommand;
        private DelegateCommand<ValidationErrorModel> _toggleErrorTypeCommand;
        private DelegateCommand<ValidationErrorFeatureModel> _toggleResolvedForFeatureCommand;
        private DelegateCommand<ValidationErrorFeatureModel> _toggleErrorTypeAllErrorsForFeatureCommand;
        private DelegateCommand<ValidationErrorItemModel> _showErrorItemCommand;
        private DelegateCommand<TreeListNodeFilterEventArgs> _customFilterNodesCommand;
        private DelegateCommand<TocItemViewModel> _findInTocCommand;
        private DelegateCommand<ValidationErrorFeatureModel> _showAttributeTableAndFindFeatureCommand;
        private DelegateCommand<TocLayerViewModel> _showAttributeTableCommand;
        private DelegateCommand<ValidationErrorFeatureModel> _zoomToAndSelectFeatureCommand;
        private DelegateCommand _expandAllCommand;
        private DelegateCommand _collapseAllCommand;
        private DelegateCommand<ValidationErrorItemModel> _expandAllChildsCommand;
        private DelegateCommand<ValidationErrorItemModel> _collapseAllChildsCommand;
        private AsyncCommand<ValidationErrorFeatureModel> _panToAndFlashFeatureCommand;
        private DelegateCommand _clearLocalErrorsCommand;
        private AsyncCommand<ValidationErrorFeatureModel> _zoomToAndFlashFeatureCommand;
        private DelegateCommand _toggleIdentifyToolCommand;

        private readonly IMapControl _mapControl;
        private readonly IProjectManager _projectManager;
        private readonly IFeatureHighlighter _featureHighlighter;
        private readonly IdentifyErrorsTool _identifyTool;

        /// <summary>
        /// Shared by ShowErrorItem and ZoomToAndSelectFeature: each call cancels the token handed
        /// to the previous map action and creates a fresh source, so only the newest zoom or flash
        /// keeps running.
        /// </summary>
        private CancellationTokenSource _errorActionCancellationTokenSource;
        /// <summary>
        /// Local validation errors across all error types. A set, so an info equal to one already
        /// held is stored once. Merged into both trees on every rebuild.
        /// </summary>
        private readonly HashSet<LocalErrorInfo> _localErrors;

        /// <summary>
        /// Each of these three criteria reads "ErrorDetail.&lt;flag&gt; equals false" and hides
        /// items whose flag is set; built once in the static constructor.
        /// </summary>
        private static readonly CriteriaOperator ResolvedCriteriaOperator;
        private static readonly CriteriaOperator WarningCriteriaOperator;
        private static readonly CriteriaOperator LocalCriteriaOperator;

        public ObservableCollection<ValidationErrorItemModel> Errors
        {
            get { return _errors; }
            set
            {
                _errors = value;
                RaisePropertyChanged(() => Errors);
            }
        }

        public ObservableCollection<ValidationErrorTypeModel> ErrorTypes
        {
            get { return _errorTypes; }
            set
            {
                _errorTypes = value;
                RaisePropertyChanged(() => ErrorTypes);
            }
        }

        public CriteriaOperator FilterCriteria
        {
            get { return _filterCriteria; }
            set
            {
                _filterCriteria = value;
                RaisePropertyChanged(() => FilterCriteria);
            }
        }

        /// <summary>
        /// Every Show* setter rebuilds FilterCriteria from all three current flags, so the three
        /// setters must stay in step with GetFilterCriteria's argument order.
        /// </summary>
        public bool ShowSolved
        {
            get { return _showSolved; }
            set
            {
                _showSolved = value;
                RaisePropertyChanged(() => ShowSolved);
                FilterCriteria = GetFilterCriteria(value, ShowWarnings, ShowLocal);
            }
        }

        public bool ShowWarnings
        {
            get { return _showWarnings; }
            set
            {
                _showWarnings = value;
                RaisePropertyChanged(() => ShowWarnings);
                FilterCriteria = GetFilterCriteria(ShowSolved, value, ShowLocal);
            }
        }

        public bool ShowLocal
        {
            get { return _showLocal; }
            set
            {
                _showLocal = value;
                RaisePropertyChanged(() => ShowLocal);
                FilterCriteria = GetFilterCriteria(ShowSolved, ShowWarnings, value);
            }
        }

        public ValidationErrorItemModel SelectedError
        {
            get { return _selectedError; }
            set
            {
                _selectedError = value;
                RaisePropertyChanged(() => SelectedError);
            }
        }

        public bool GroupByError
        {
            get { return _groupByError; }
            set
            {
                _groupByError = value;
                RaisePropertyChanged(() => GroupByError);
            }
        }

        /// <summary>
        /// Computed from the set, so changes to _localErrors must be followed by a manual
        /// RaisePropertyChanged for HasLocalErrors, as ProcessLocalValidationResult and
        /// ClearLocalErrors do.
        /// </summary>
        public bool HasLocalErrors => _localErrors.Any();

        public  bool IsActiveTest => true;

        public bool IsIdentifyToolActive => _identifyTool.IsToolActive;

        /// <summary>
        /// Builds the dotted property paths from a throwaway prototype model, so the criteria
        /// follow renames of ErrorDetail, IsResolved, IsWarning or IsLocal. For example,
        /// resolvedPropertyName becomes the ErrorDetail property name, a dot, then the IsResolved
        /// property name. The prototype exists only so the lambdas compile against real members.
        /// </summary>
        static ValidationErrorListViewModel()
        {
            var errorModelProto = new ValidationErrorModel(new ValidationResultDTO(), null, new ValidationErrorLayerModel(-1, null, null, Enumerable.Empty<ValidationResultDTO>()), null, null);
            var errorDetailPropertyName = GetPropertyName(() => errorModelProto.ErrorDetail);
            string resolvedPropertyName = $"{errorDetailPropertyName}.{GetPropertyName(() => errorModelProto.ErrorDetail.IsResolved)}";
            string warningPropertyName = $"{errorDetailPropertyName}.{GetPropertyName(() => errorModelProto.ErrorDetail.IsWarning)}";
            string localPropertyName = $"{errorDetailPropertyName}.{GetPropertyName(() => errorModelProto.ErrorDetail.IsLocal)}";
            ResolvedCriteriaOperator = new BinaryOperator(resolvedPropertyName, false);
            WarningCriteriaOperator = new BinaryOperator(warningPropertyName, false);
            LocalCriteriaOperator = new BinaryOperator(localPropertyName, false);
        }

        /// <summary>
        /// Registers for project lifecycle events and messenger traffic, so this view model lives
        /// as long as those registrations hold it.
        /// </summary>
        public ValidationErrorListViewModel(IMapControl mapControl, IProjectManager projectManager, IFeatureHighlighter featureHighlighter, ITool[] tools)
           : base(Messages.ListOfErrors, ApplicationIcons.ValidationErrorIcon, RibbonPosition.ValidationResults, 0, PanelPosition.Float)
        {
            _mapControl = mapControl;
            _projectManager = projectManager;
            _featureHighlighter = featureHighlighter;
            // Single throws unless exactly one tool has the exact type IdentifyErrorsTool; a
            // subclass instance would not match the GetType comparison.
            _identifyTool = (IdentifyErrorsTool)tools.Single(x => x.GetType() == typeof(IdentifyErrorsTool));
            // Forwards the tool's activation changes so bindings to IsIdentifyToolActive refresh.
            _identifyTool.ActivatitonChanged += (s, e) => RaisePropertyChanged(() => IsIdentifyToolActive);
            // The panel shows busy from opening until ProjectOpened has built the trees, or until
            // opening fails.
            _projectManager.ProjectOpening += (ss, ee) => IsBusy = true;
            _projectManager.ProjectOpened += _projectManager_ProjectOpened;
            _projectManager.ProjectClosing += _projectManager_ProjectClosing;
            _projectManager.ProjectOpeningFailed += (s, e) => IsBusy = false;
            _errorActionCancellationTokenSource = new CancellationTokenSource();
            _localErrors = new HashSet<LocalErrorInfo>();

            // Both collections are set before the Show* flags, and the messenger handlers are
            // registered last, so no handler or filter runs against null collections.
            Errors = new ObservableCollection<ValidationErrorItemModel>();
            ErrorTypes = new ObservableCollection<ValidationErrorTypeModel>();

            // Sets each flag through its setter; once all three are true, GetFilterCriteria
            // returns null and nothing is filtered.
            ShowSolved = ShowWarnings = ShowLocal = true;

            Messenger.Default.Register<LocalValidationResultMessage>(this, m => ProcessLocalValidationResult(m.ErrorTypeName, m.Errors));
            Messenger.Default.Register<SelectValidationErrorMessage>(this, m => SelectValidationError(m.ValidationResults, m.LocalErrorInfos));
        }

        public DelegateCommand<ValidationErrorModel> ToggleResolvedCommand
        {
            get
            {
                // Flips the resolved flag of one error's detail in place; the tree filter reads
                // that flag through ResolvedCriteriaOperator.
                return _toggleResolvedCommand ?? (_toggleResolvedCommand = new DelegateCommand<ValidationErrorModel>(e => e.ErrorDetail.IsResolved = !e.ErrorDetail.IsResolved));
            }
        }

        public DelegateCommand<ValidationErrorModel> ToggleErrorTypeCommand
        {
            get
            {
                return _toggleErrorTypeCommand ?? (_toggleErrorTypeCommand = new DelegateCommand<ValidationErrorModel>(e => e.ErrorDetail.IsWarning = !e.ErrorDetail.IsWarning));
            }
        }

        public DelegateCommand<ValidationErrorFeatureModel> ToggleResolvedAllErrorsForFeatureCommand
        {
            get
            {
                // Flips all errors of one feature together through the feature model's
                // AllErrorsResolved property; disabled for a null parameter.
                return _toggleResolvedForFeatureCommand ?? (_toggleResolvedForFeatureCommand = new DelegateCommand<ValidationErrorFeatureModel>
                    (featureModel => featureModel.AllErrorsResolved = !featureModel.AllErrorsResolved, featureModel => featureModel != null));
            }
        }

        public DelegateCommand<ValidationErrorItemModel> ShowErrorItemCommand
        {
            get
            {
                return _showErrorItemCommand ?? (_showErrorItemCommand = new DelegateCommand<ValidationErrorItemModel>(ShowErrorItem));
            }
        }

        public DelegateCommand<ValidationErrorFeatureModel> ToggleErrorTypeAllErrorsForFeatureCommand
        {
            get
            {
                return _toggleErrorTypeAllErrorsForFeatureCommand ?? (_toggleErrorTypeAllErrorsForFeatureCommand = new DelegateCommand<ValidationErrorFeatureModel>(featureModel => featureModel.AllErrorsWarnings = !featureModel.AllErrorsWarnings));
            }
        }

        public AsyncCommand<ValidationErrorFeatureModel> PanToAndFlashFeatureCommand
        {
            get
            {
                // Enabled only for a feature model whose errored feature is present, since
                // PanToAndFlashFeature works on that feature directly.
                return _panToAndFlashFeatureCommand ?? (_panToAndFlashFeatureCommand = new AsyncCommand<ValidationErrorFeatureModel>(PanToAndFlashFeature, f => f != null && f.HasErroredFeature));
            }
        }

        public AsyncCommand<ValidationErrorFeatureModel> ZoomToAndFlashFeatureCommand
        {
            get
            {
                return _zoomToAndFlashFeatureCommand ?? (_zoomToAndFlashFeatureCommand = new AsyncCommand<ValidationErrorFeatureModel>(ZoomToAndFlashFeature, f => f != null && f.HasErroredFeature));
            }
        }

        public DelegateCommand<TreeListNodeFilterEventArgs> CustomFilterNodesCommand
        {
            get
            {
                // Bound to the tree list's custom node filtering, so every node's visibility goes
                // through FilterNode.
                return _customFilterNodesCommand ?? (_customFilterNodesCommand = new DelegateCommand<TreeListNodeFilterEventArgs>(FilterNode));
            }
        }

        public DelegateCommand<TocItemViewModel> FindInTocCommand
        {
            get
            {
                return _findInTocCommand ?? (_findInTocCommand = new DelegateCommand<TocItemViewModel>(ShowTocAndSelectTocItem, tocItem => tocItem != null));
            }
        }

        public DelegateCommand<TocLayerViewModel> ShowAttributeTableCommand
        {
            get
            {
                return _showAttributeTableCommand ?? (_showAttributeTableCommand = new DelegateCommand<TocLayerViewModel>(tocLayer =>  ShowAttributeTable(tocLayer), tocLayer => tocLayer != null));
            }
        }

        public DelegateCommand<ValidationErrorFeatureModel> ShowAttributeTableAndFindFeatureCommand
        {
            get
            {
                // Opens the attribute table for the feature's layer with that feature passed
                // along; needs both a TOC layer and an errored feature.
                return _showAttributeTableAndFindFeatureCommand ?? (_showAttributeTableAndFindFeatureCommand = new DelegateCommand<ValidationErrorFeatureModel>
                    (error => ShowAttributeTable(error.TocLayer, error.ErroredFeature), error => error != null && error.TocLayer != null && error.HasErroredFeature));
            }
        }

        public DelegateCommand<ValidationErrorFeatureModel> ZoomToAndSelectFeatureCommand
        {
            get
            {
                // Enabled only when the feature's TOC layer exists and is selectable, because
                // ZoomToAndSelectFeature selects the feature in that layer.
                return _zoomToAndSelectFeatureCommand ?? (_zoomToAndSelectFeatureCommand = new DelegateCommand<ValidationErrorFeatureModel>
                    (ZoomToAndSelectFeature, error => error != null && error.TocLayer != null && error.TocLayer.IsSelectable && error.HasErroredFeature));
            }
        }

        public DelegateCommand ExpandAllCommand
        {
            get
            {
                return _expandAllCommand ?? (_expandAllCommand = new DelegateCommand(() => ExpandCollapseAll(true)));
            }
        }

        public DelegateCommand CollapseAllCommand
        {
            get
            {
                return _collapseAllCommand ?? (_collapseAllCommand = new DelegateCommand(() => ExpandCollapseAll(false)));
            }
        }

        public DelegateCommand<ValidationErrorItemModel> ExpandAllChildsCommand
        {
            get
            {
                return _expandAllChildsCommand ?? (_expandAllChildsCommand = new DelegateCommand<ValidationErrorItemModel>(e => ExpandCollapseAllChilds(e, true)));
            }
        }

        public DelegateCommand<ValidationErrorItemModel> CollapseAllChildsCommand
        {
            get
            {
                return _collapseAllChildsCommand ?? (_collapseAllChildsCommand = new DelegateCommand<ValidationErrorItemModel>(e => ExpandCollapseAllChilds(e, false)));
            }
        }

        public DelegateCommand ClearLocalErrorsCommand
        {
            get
            {
                // Both the clear and the identify toggle are enabled only while a project is open.
                return _clearLocalErrorsCommand ?? (_clearLocalErrorsCommand = new DelegateCommand(() => ClearLocalErrors(), () => _projectManager.IsProjectOpened));
            }
        }

        public DelegateCommand ToggleIdentifyToolCommand
        {
            get
            {
                return _toggleIdentifyToolCommand ?? (_toggleIdentifyToolCommand = new DelegateCommand(ToggleIdentifyTool, () => _projectManager.IsProjectOpened));
            }
        }

        /// <summary>
        /// Hides every item of the layer tree when the panel closes; the error-type tree is not
        /// touched here.
        /// </summary>
        protected override void OnClosed()
        {
            Errors.ForEach(error => error.IsVisible = false);
        }

        /// <summary>
        /// Builds both trees from the freshly opened project, then clears the busy flag set in
        /// ProjectOpening.
        /// </summary>
        private void _projectManager_ProjectOpened(object sender, ProjectOpenedEventArgs e)
        {
            BuildErrorTreeByLayers();
            BuildErrorTreeByErrorType();
            IsBusy = false;
        }

        /// <summary>
        /// Local errors are dropped without a rebuild, since the trees are about to be disposed.
        /// Items are disposed before each collection is cleared, while they can still be reached.
        /// </summary>
        private void _projectManager_ProjectClosing(object sender, EventArgs e)
        {
            ClearLocalErrors(false);
            foreach (var error in Errors)
                error.Dispose();
            Errors.Clear();

            foreach (var errorType in ErrorTypes)
                errorType.Dispose();
            ErrorTypes.Clear();

            IsBusy = false;
        }

        /// <summary>
        /// Builds the layer-shaped tree: errors whose feature type code maps to a TOC layer are
        /// placed under the TOC structure by GetTocSubtree. Each code with no layer gets a flat
        /// layer item appended after the tree.
        /// </summary>
        private void BuildErrorTreeByLayers()
        {
            var validationErrors = _projectManager.CurrentProject.ValidationErrors;
            var tocLayers = GetFeatureTypeCodesWithLayersFromErrors(validationErrors, _localErrors);
            var errorsByLayer = GetTocSubtree(tocLayers.Values.Where(x => x != null).ToList(), _projectManager.CurrentProject.TocTree, null, validationErrors, _localErrors);
            // Only server results are gathered for codes without a layer; local errors join the
            // tree only through their TOC layer in GetTocSubtree.
            foreach (var featureTypeCode in tocLayers.Where(x => x.Value == null).Select(x => x.Key))
            {
                var thisLayerErrors = validationErrors.Where(e => e.FeatureTypeCode == featureTypeCode).ToList();
                var errorLayer = new ValidationErrorLayerModel(featureTypeCode, null, _mapControl, thisLayerErrors);
                errorsByLayer.Add(errorLayer);
            }

            // Old items are hidden before the collection is replaced, so the previous tree stops
            // showing before the new one appears.
            Errors.ForEach(error => error.IsVisible = false);
            Errors = new ObservableCollection<ValidationErrorItemModel>(errorsByLayer);
        }

        /// <summary>
        /// Builds one subtree per error type, reusing GetTocSubtree with the type name as filter,
        /// so each type node holds the same TOC-shaped structure narrowed to its own errors.
        /// </summary>
        private void BuildErrorTreeByErrorType()
        {
            var validationErrors = _projectManager.CurrentProject.ValidationErrors;
            var errorTypes = GetErrorTypes(validationErrors, _localErrors);
            var tocLayers = GetFeatureTypeCodesWithLayersFromErrors(validationErrors, _localErrors);
            var existingLayers = tocLayers.Values.Where(x => x != null).ToList();
            var nonExistingLayerCodes = tocLayers.Where(x => x.Value == null).Select(x => x.Key).ToList();
            foreach (var errorType in errorTypes)
            {
                var items = GetTocSubtree(existingLayers, _projectManager.CurrentProject.TocTree, errorType, validationErrors, _localErrors, errorType.ErrorType);
                errorType.Items.AddRange(items);

                // Codes with no TOC layer get a flat layer item under the type only when server
                // results with that code and description exist; for example, three results for
                // code 7 described "gap" add one item holding those three, under "gap" only.
                foreach (var featureTypeCode in nonExistingLayerCodes)
                {
                    var thisLayerErrors = validationErrors.Where(e => e.FeatureTypeCode == featureTypeCode && errorType.ErrorType.Equals(e.Description, StringComparison.InvariantCultureIgnoreCase)).ToList();
                    if (thisLayerErrors.Count == 0)
                        continue;
                    var errorLayer = new ValidationErrorLayerModel(featureTypeCode, errorType, _mapControl, thisLayerErrors);
                    errorType.Items.Add(errorLayer);
                }
            }

            // Hides the old type nodes before swapping in the new list, as BuildErrorTreeByLayers
            // does for Errors.
            ErrorTypes.ForEach(error => error.IsVisible = false);
            ErrorTypes = new ObservableCollection<ValidationErrorTypeModel>(errorTypes);
        }

        /// <summary>
        /// Error types are the server descriptions together with the local error names, one model
        /// per distinct string, sorted by name. Distinct compares strings exactly, while the tree
        /// filters later match names ignoring case.
        /// </summary>
        private static List<ValidationErrorTypeModel> GetErrorTypes(IList<ValidationResultDTO> validationErrors, HashSet<LocalErrorInfo> localErrors)
        {
            return validationErrors.Select(x => x.Description).Union(localErrors.Select(e => e.ErrorName)).Distinct().Select((errorType) =>
            {
                return new ValidationErrorTypeModel(errorType);

            }).OrderBy(x => x.ErrorType).ToList();
        }

        /// <summary>
        /// Maps each feature type code found in server results or local errors to one TOC layer
        /// with that code. An editable layer is preferred, otherwise the first one; the value is
        /// null when the project has no such layer. Local errors without a code are left out.
        /// Distinct makes Dictionary.Add safe from duplicate keys.
        /// </summary>
        private IDictionary<int, TocLayerViewModel> GetFeatureTypeCodesWithLayersFromErrors(IList<ValidationResultDTO> errors, HashSet<LocalErrorInfo> localErrors)
        {
            var featuretypeCodes = errors.Select(x => x.FeatureTypeCode).Union(localErrors.Where(x => x.LayerFeatureTypeCode.HasValue).Select(x => x.LayerFeatureTypeCode.Value)).Distinct().ToList();
            var tocLayers = new Dictionary<int, TocLayerViewModel>(featuretypeCodes.Count);
            foreach (var code in featuretypeCodes)
            {
                var layers = _projectManager.CurrentProject.TocLayers.Where(tocLayer => tocLayer.FeatureTypeCode == code).ToList();
                tocLayers.Add(code, layers.FirstOrDefault(x => x.IsEditable) ?? layers.FirstOrDefault());
            }
            return tocLayers;
        }

        /// <summary>
        /// Walks the TOC items recursively and returns only the branches that hold errors. A layer
        /// item is kept when it is one of tocLayers and has server results with its feature type
        /// code or local errors on that exact TOC layer. A group is kept when its member layers
        /// carry such errors; the recursion then gets only those errors, so each level filters a
        /// smaller set. When errorType is given, both kinds of error are further restricted to that
        /// name, ignoring case.
        /// </summary>
        private IList<ValidationErrorItemModel> GetTocSubtree(IList<TocLayerViewModel> tocLayers, IEnumerable<TocItemViewModel> rootItems, ValidationErrorGroupItemModel parentGroupItem,
                                                                IList<ValidationResultDTO> errors, HashSet<LocalErrorInfo> localErrors, string errorType = null)
        {
            var validationErrors = new List<ValidationErrorItemModel>();
            foreach (var rootItem in rootItems)
            {
                var tocLayer = rootItem as TocLayerViewModel;
                var tocGroup = rootItem as TocGroupViewModel;
                // Layers match by instance, not by code, so only the layer chosen in
                // GetFeatureTypeCodesWithLayersFromErrors receives a code's errors, even if other
                // TOC layers share it.
                if (tocLayer != null && tocLayers.Any(x => x == tocLayer))
                {
                    var tedErrors = errors.Where(e => e.FeatureTypeCode == tocLayer.FeatureTypeCode);
                    var thisLayerLocalErrors = localErrors.Where(e => e.TocLayer == tocLayer);
                    if (!String.IsNullOrEmpty(errorType))
                    {
                        tedErrors = tedErrors.Where(e => errorType.Equals(e.Description, StringComparison.InvariantCultureIgnoreCase));
                        thisLayerLocalErrors = thisLayerLocalErrors.Where(e => errorType.Equals(e.ErrorName, StringComparison.InvariantCultureIgnoreCase));
                    }

                    // Local errors are turned into result DTOs so the layer model receives one
                    // uniform list of server and local errors.
                    var combinedErrors = new List<ValidationResultDTO>(tedErrors);
                    combinedErrors.AddRange(thisLayerLocalErrors.Select(CreateValidationResultDTO));

                    if (combinedErrors.Any())
                    {
                        var errorLayer = new ValidationErrorLayerModel(tocLayer, parentGroupItem, combinedErrors, _mapControl, _projectManager.CurrentProject);
                        validationErrors.Add(errorLayer);
                    }
                }
                else if (tocGroup != null)
                {
                    // Only the group's layers that were chosen for some code count; a group
                    // holding none of them is skipped without recursion.
                    var layers = tocGroup.Layers.Where(tocLayers.Contains).ToList();
                    if (layers.Any())
                    {
                        var tedErrors = errors.Where(e => layers.Select(x => x.FeatureTypeCode).Contains(e.FeatureTypeCode));
                        var thisLayerLocalErrors = localErrors.Where(e => layers.Contains(e.TocLayer));
                        if (!String.IsNullOrEmpty(errorType))
                        {
                            tedErrors = tedErrors.Where(e => errorType.Equals(e.Description, StringComparison.InvariantCultureIgnoreCase));
                            thisLayerLocalErrors = thisLayerLocalErrors.Where(e => errorType.Equals(e.ErrorName, StringComparison.InvariantCultureIgnoreCase));
                        }
                        var childErrors = tedErrors.ToList();
                        var childLocalErrors = new HashSet<LocalErrorInfo>(thisLayerLocalErrors);
                        if (childErrors.Any() || childLocalErrors.Any())
                        {
                            var errorGroup = new ValidationErrorGroupModel(tocGroup, parentGroupItem);
                            // Recurses with the group itself as the item list and the narrowed
                            // error sets, and with the new group model as parent, so nested items
                            // know their parent.
                            errorGroup.Items.AddRange(GetTocSubtree(tocLayers, tocGroup, errorGroup, childErrors, childLocalErrors, errorType));
                            validationErrors.Add(errorGroup);
                        }
                    }
                }
            }

            return validationErrors;
        }

        /// <summary>
        /// Wraps a local error as a result DTO flagged IsLocal and keeps the original info in
        /// LocalError, which GetValidationErrorModel later matches against. Each detail point
        /// becomes an X/Y detail entry; the loop casts every detail to MapPoint.
        /// </summary>
        private ValidationResultDTO CreateValidationResultDTO(LocalErrorInfo errorInfo)
        {
            var validationResult = new ValidationResultDTO
            {
                Description = errorInfo.ErrorName,
                FeatureGuid = errorInfo.FeatureGuid,
                IsWarning = !DoesFeatureBelongToCurrentChangeset(errorInfo.ErroredFeature),
                IsLocal = true,
                LocalError = errorInfo
            };

            foreach (MapPoint point in errorInfo.Details)
            {
                validationResult.Details.Add(new ValidationResultDetailDTO() { X = point.X, Y = point.Y });
            }

            return validationResult;
        }

        /// <summary>
        /// Compares the feature's creator and editor attributes with the project id. A missing
        /// attribute or a value that is not a boxed int gives null, which never equals the id.
        /// Example: creator 15, editor null, project 15 gives true, so the error is not a warning.
        /// </summary>
        private bool DoesFeatureBelongToCurrentChangeset(TedFeature feature)
        {
            var creatorFieldName = _projectManager.CurrentProject.Configuration.CreatorFieldName;
            var editorFieldName = _projectManager.CurrentProject.Configuration.EditorFieldName;
            var projectId = _projectManager.CurrentProject.Id;

            var createChangeset = feature.Attributes.ContainsKey(creatorFieldName) ? feature.Attributes[creatorFieldName] as int? : null;
            var editChangeset = feature.Attributes.ContainsKey(editorFieldName) ? feature.Attributes[editorFieldName] as int? : null;

            return (createChangeset == projectId) || (editChangeset == projectId);
        }

        #region Zooming, panning and flashing

        /// <summary>
        /// Called from the tree without an argument to act on SelectedError. Cancels any running
        /// map action, zooms to the item, then flashes: error markers for a single error, or the
        /// errored feature for a feature item. Groups and layers are made visible first.
        /// </summary>
        private async void ShowErrorItem(ValidationErrorItemModel errorItem)
        {
            if (errorItem == null && SelectedError == null)
                return;

            _errorActionCancellationTokenSource.Cancel();
            _errorActionCancellationTokenSource = new CancellationTokenSource();
            CancellationToken cancellationToken = _errorActionCancellationTokenSource.Token;

            var selectedError = errorItem ?? SelectedError;

            if (selectedError is ValidationErrorGroupModel || selectedError is ValidationErrorLayerModel)
                selectedError.IsVisible = true;

            // The extent call gets true only for a single error model, so GetExtent can size the
            // view differently for a single error than for a container.
            await ZoomToError(selectedError, cancellationToken);

            var error = selectedError as ValidationErrorModel;
            if (error != null)
                await FlashError(error, cancellationToken);
            else
            {
                var featureModel = selectedError as ValidationErrorFeatureModel;
                if (featureModel != null && featureModel.HasErroredFeature)
                {
                    await _featureHighlighter.FlashFeature(featureModel.ErroredFeature, cancellationToken);
                }
            }
        }

        private async Task ZoomToError(ValidationErrorItemModel errorModel, CancellationToken cancellationToken)
        {
            await _mapControl.ZoomToAsync(errorModel.GetExtent(errorModel is ValidationErrorModel), cancellationToken);
        }

        /// <summary>
        /// Pans, waits 300 ms, then flashes the feature. These calls get no cancellation token, so
        /// a later ShowErrorItem does not stop them.
        /// </summary>
        private async Task PanToAndFlashFeature(ValidationErrorFeatureModel featureModel)
        {
            await _mapControl.PanToFeatureAsync(featureModel.ErroredFeature);
            await Task.Delay(300);
            await _mapControl.FlashFeatureAsync(featureModel.ErroredFeature);
        }

        private async Task ZoomToAndFlashFeature(ValidationErrorFeatureModel featureModel)
        {
            await _mapControl.ZoomToFeatureAsync(featureModel.ErroredFeature);
            await Task.Delay(300);
            await _mapControl.FlashFeatureAsync(featureModel.ErroredFeature);
        }

        /// <summary>
        /// Flashes the markers the error model supplies through the feature highlighter, honoring
        /// the shared cancellation token.
        /// </summary>
        private async Task FlashError(ValidationErrorModel errorModel, CancellationToken cancellationToken)
        {
            var flashMarkers = errorModel.GetFlashMarkers();
            await _featureHighlighter.FlashGraphics(flashMarkers, cancellationToken);
        }
        #endregion

        /// <summary>
        /// ANDs one hiding criterion for each disabled flag. Starting from null lets the first
        /// chosen criterion stand alone. Example: showSolved false, showWarnings true, showLocal
        /// false gives Resolved AND Local, so only unresolved, non-local errors pass. All true
        /// returns null.
        /// </summary>
        private CriteriaOperator GetFilterCriteria(bool showSolved, bool showWarnings, bool showLocal)
        {
            CriteriaOperator filterCriteria = null;
            if (!showSolved)
                filterCriteria = ResolvedCriteriaOperator;
            if (!showWarnings)
                filterCriteria = CriteriaOperator.And(filterCriteria, WarningCriteriaOperator);
            if (!showLocal)
                filterCriteria = CriteriaOperator.And(filterCriteria, LocalCriteriaOperator);

            return filterCriteria;
        }

        /// <summary>
        /// Evaluates the current criteria against ValidationErrorModel instances. Containers are
        /// visible when they are empty or any contained error fits. Feature and type nodes need at
        /// least one fitting error; a single error must fit itself. Each check assigns e.Visible,
        /// so an item matching more than one type test keeps the last result. Handled tells the
        /// grid to use this result.
        /// </summary>
        private void FilterNode(TreeListNodeFilterEventArgs e)
        {
            var error = (ValidationErrorItemModel)e.Node.Content;
            // A new evaluator is built for every node; with a null FilterCriteria, Fit accepts
            // every error.
            var evaluator = new ExpressionEvaluator(TypeDescriptor.GetProperties(typeof(ValidationErrorModel)), FilterCriteria);

            var layerErrors = error as ValidationErrorLayerModel;
            if (layerErrors != null)
                e.Visible = !layerErrors.Errors.Any() || layerErrors.Errors.Any(evaluator.Fit);

            var groupErrors = error as ValidationErrorGroupModel;
            if (groupErrors != null)
                e.Visible = !groupErrors.Errors.Any() || groupErrors.Errors.Any(evaluator.Fit);

            var featureError = error as ValidationErrorFeatureModel;
            if (featureError != null)
                e.Visible = featureError.Errors.Any(evaluator.Fit);

            var errorModel = error as ValidationErrorModel;
            if (errorModel != null)
                e.Visible = evaluator.Fit(errorModel);

            var errorType = error as ValidationErrorTypeModel;
            if (errorType != null)
                e.Visible = errorType.Errors.Any(evaluator.Fit);

            e.Handled = true;
        }

        /// <summary>
        /// Brings the TOC panel forward first, so the panel is shown when the selection message
        /// arrives.
        /// </summary>
        private static void ShowTocAndSelectTocItem(TocItemViewModel tocItem)
        {
            Messenger.Default.Send(new ShowPanelMessage(typeof(TocViewModel)));
            Messenger.Default.Send(new SelectTocItemMessage(tocItem));
        }

        private void ShowAttributeTable(TocLayerViewModel tocLayer, TedFeature feature = null)
        {
            Messenger.Default.Send(new ShowPanelMessage(typeof(AttributeTableViewModel)));
            Messenger.Default.Send(new LoadAttributeTableMessage(tocLayer, feature));
        }

        /// <summary>
        /// Cancels any running map action and zooms to the feature's extent. It then clears the
        /// selection on every feature layer of the project and selects the errored feature in its
        /// own layer by object id. Returns after the zoom when no errored feature exists.
        /// </summary>
        private async void ZoomToAndSelectFeature(ValidationErrorFeatureModel errorModel)
        {
            _errorActionCancellationTokenSource.Cancel();
            _errorActionCancellationTokenSource = new CancellationTokenSource();

            await ZoomToError(errorModel, _errorActionCancellationTokenSource.Token);
            if (!errorModel.HasErroredFeature)
                return;

            var featureLayers = _projectManager.CurrentProject.Layers.OfType<TedFeatureLayer>();
            foreach (var featureLayer in featureLayers)
            {
                featureLayer.ClearSelection();
            }

            var tedLayer = (TedFeatureLayer)errorModel.TocLayer.TedLayer;
            // The object id is read from the feature's attributes under the layer's configured
            // object id field name.
            tedLayer.SelectFeaturesByObjectId(new object[] { errorModel.ErroredFeature.Attributes[tedLayer.LayerInfo.ObjectIdField] });
        }

        /// <summary>
        /// Replaces every stored local error of this type with the new list: names are compared
        /// exactly (ordinal, case-sensitive), and an empty list just clears that type. The identify
        /// tool gets the full updated set, then both trees are rebuilt.
        /// </summary>
        private void ProcessLocalValidationResult(string errorTypeName, IReadOnlyList<LocalErrorInfo> errorInfos)
        {
            _localErrors.RemoveWhere(x => errorTypeName.Equals(x.ErrorName, StringComparison.InvariantCulture));
            foreach (var errorInfo in errorInfos)
            {
                _localErrors.Add(errorInfo);
            }

            _identifyTool.ClearLocalErrors();
            _identifyTool.AddLocalErrors(_localErrors);

            BuildErrorTreeByLayers();
            BuildErrorTreeByErrorType();
            RaisePropertyChanged(() => HasLocalErrors);
        }

        /// <summary>
        /// Works only on the tree currently shown, chosen by GroupByError.
        /// </summary>
        private void ExpandCollapseAll(bool expand)
        {
            if (GroupByError)
            {
                foreach (var errorType in ErrorTypes)
                {
                    ExpandCollapseAllChilds(errorType, expand);
                }
            }
            else
            {
                foreach (var error in Errors)
                {
                    ExpandCollapseAllChilds(error, expand);
                }
            }
        }

        /// <summary>
        /// Sets the flag on the item, recurses into group children, and for a layer sets it on the
        /// layer's features only, one level deep.
        /// </summary>
        private void ExpandCollapseAllChilds(ValidationErrorItemModel errorItem, bool expand)
        {
            errorItem.IsExpanded = expand;

            var groupError = errorItem as ValidationErrorGroupItemModel;
            if (groupError != null)
            {
                foreach (var error in groupError.Items)
                {
                    ExpandCollapseAllChilds(error, expand);
                }
            }
            else
            {
                var layerError = errorItem as ValidationErrorLayerModel;
                if (layerError != null)
                {
                    foreach (var error in layerError.Features)
                    {
                        error.IsExpanded = expand;
                    }
                }
            }
        }

        /// <summary>
        /// The rebuild flag is false only on project close, when the trees are disposed right
        /// after.
        /// </summary>
        private void ClearLocalErrors(bool rebuildErrorTree = true)
        {
            _localErrors.Clear();
            _identifyTool.ClearLocalErrors();

            if (rebuildErrorTree)
            {
                BuildErrorTreeByLayers();
                BuildErrorTreeByErrorType();
            }

            RaisePropertyChanged(() => HasLocalErrors);
        }

        private void ToggleIdentifyTool()
        {
            if (!_identifyTool.IsToolActive)
                _identifyTool.Activate();
            else
                _identifyTool.Deactivate();
        }

        /// <summary>
        /// Handles selection requests from the messenger. The grouped view looks for a feature
        /// model and the layer view for a single error model. Requests matching nothing are
        /// ignored. If the current filter would hide the found item, all three Show flags are reset
        /// so it becomes visible. Then every ancestor is expanded and the item is selected.
        /// </summary>
        private void SelectValidationError(IList<ValidationResultDTO> validationResults, IList<LocalErrorInfo> localErrorInfos)
        {
            ValidationErrorItemModel errorItem;
            if (GroupByError)
                errorItem = GetValidationFeatureModel(ErrorTypes, validationResults, localErrorInfos);
            else
                errorItem = GetValidationErrorModel(Errors, validationResults, localErrorInfos);

            if (errorItem == null)
                return;

            if (FilterCriteria != null)
            {
                var evaluator = new ExpressionEvaluator(TypeDescriptor.GetProperties(typeof(ValidationErrorModel)), FilterCriteria);
                var featureError = errorItem as ValidationErrorFeatureModel;
                var errorModel = errorItem as ValidationErrorModel;

                // A feature counts as hidden if any of its errors fails the filter, not only when
                // all fail.
                if ((errorModel != null && !evaluator.Fit(errorItem)) || (featureError != null && featureError.Errors.Any(e => !evaluator.Fit(e))))
                {
                    ShowSolved = ShowWarnings = ShowLocal = true;
                }
            }

            var parent = errorItem.ParentItem;
            while (parent != null)
            {
                parent.IsExpanded = true;
                parent = parent.ParentItem;
            }

            SelectedError = errorItem;
        }

        /// <summary>
        /// Depth-first search for the first unresolved error whose detail equals one of the given
        /// results (compared with ==), or whose LocalError equals one of the given local infos.
        /// Feature, group and layer items are searched through their Errors. Resolved errors are
        /// skipped, so selecting a resolved error never succeeds. Either list may be null.
        /// </summary>
        private ValidationErrorModel GetValidationErrorModel(IEnumerable<ValidationErrorItemModel> errors, IList<ValidationResultDTO> validationResults, IList<LocalErrorInfo> localErrorInfos)
        {
            foreach (var error in errors)
            {
                var errorModel = error as ValidationErrorModel;
                if (errorModel != null)
                {
                    if (errorModel.ErrorDetail.IsResolved)
                        continue;

                    if (validationResults != null)
                    {
                        if (validationResults.Any(vr => vr == errorModel.ErrorDetail))
                        {
                            return errorModel;
                        }
                    }

                    if (localErrorInfos == null)
                        continue;
                    if (localErrorInfos.Any(lei => errorModel.ErrorDetail.LocalError == lei))
                    {
                        return errorModel;
                    }
                    continue;
                }

                var featureModel = error as ValidationErrorFeatureModel;
                if (featureModel != null)
                {
                    var foundErrorModel = GetValidationErrorModel(featureModel.Errors, validationResults, localErrorInfos);
                    if (foundErrorModel == null)
                        continue;
                    return foundErrorModel;
                }

                var groupModel = error as ValidationErrorGroupItemModel;
                if (groupModel != null)
                {
                    var foundErrorModel = GetValidationErrorModel(groupModel.Errors, validationResults, localErrorInfos);
                    if (foundErrorModel == null)
                        continue;
                    return foundErrorModel;
                }

                var layerModel = error as ValidationErrorLayerModel;
                if (layerModel != null)
                {
                    var foundErrorModel = GetValidationErrorModel(layerModel.Errors, validationResults, localErrorInfos);
                    if (foundErrorModel != null)
                        return foundErrorModel;
                }
            }
            return null;
        }

        /// <summary>
        /// Depth-first search for the first feature model that holds an unresolved error matching a
        /// given result or local info. It descends through group Items and layer Features, so only
        /// features inside groups or layers and at the top level are reached.
        /// </summary>
        private ValidationErrorFeatureModel GetValidationFeatureModel(IEnumerable<ValidationErrorItemModel> errors, IList<ValidationResultDTO> validationResults, IList<LocalErrorInfo> localErrorInfos)
        {
            foreach (var error in errors)
            {
                var featureModel = error as ValidationErrorFeatureModel;
                if (featureModel != null)
                {
                    if (validationResults != null)
                    {
                        if (featureModel.Errors.Any(e => validationResults.Any(vr => vr == e.ErrorDetail && !e.ErrorDetail.IsResolved)))
                        {
                            return featureModel;
                        }
                    }

                    if (localErrorInfos == null)
                        continue;
                    if (!featureModel.Errors.Any(e => localErrorInfos.Any(lei => lei == e.ErrorDetail.LocalError && !e.ErrorDetail.IsResolved)))
                    {
                        continue;
                    }
                    return featureModel;
                }

                var groupModel = error as ValidationErrorGroupItemModel;
                if (groupModel != null)
                {
                    var foundFeatureModel = GetValidationFeatureModel(groupModel.Items, validationResults, localErrorInfos);
                    if (foundFeatureModel == null)
                        continue;
                    return foundFeatureModel;
                }

                var layerModel = error as ValidationErrorLayerModel;
                if (layerModel != null)
                {
                    var foundFeatureModel = GetValidationFeatureModel(layerModel.Features, validationResults, localErrorInfos);
                    if (foundFeatureModel != null)
                        return foundFeatureModel;
                }
            }
            return null;
        }
    }
}
