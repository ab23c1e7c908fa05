/*
 * Wraps one map layer (a TedLayer) as a table-of-contents entry. It exposes visibility, opacity,
 * editing, target, snapping and selection flags, plus legend items, as bindable properties, and
 * forwards changes to the map layer and to the parent group's counters. The constructor copies
 * initial state from the TOC and project DTOs and subscribes to layer events. The one-shot Loaded
 * handler then marks the entry initialized and either records a failure or subscribes to feature
 * change events. The legend is loaded lazily through QueryLegend, and a LegendChanged event resets
 * it. Dispose removes the subscriptions it knows about and disposes the legend items.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using DevExpress.Mvvm;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Geometry;
using ESRI.ArcGIS.Client.Local;
using NLog;
using Welnevel.Ted.Common.Models;
using Welnevel.Ted.Editor.Assets;
using Welnevel.Ted.Editor.Exceptions;
using Welnevel.Ted.Editor.Helpers;
using Welnevel.Ted.Editor.Widgets.CustomSymbols;
using Welnevel.Ted.Model.Enums;

#pragma warning disable 66

namespace Welnevel.Ted.Editor.Managers.Projects
{
    public sealed class TocLayerViewModel : TocItemViewModel
    {
        /// <summary>
        /// These three names are filled once by the static constructor. The setters can then raise
        /// change notifications by string instead of building an expression on every call.
        /// </summary>
        private static readonly String IsSnappablePropertyName;
        private static readonly String IsSelectablePropertyName;
        private static readonly String IsEditablePropertyName;

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// True only while the constructor runs. The IsEditable setter checks it so that the
        /// initial editable state does not also switch snapping on.
        /// </summary>
        private readonly Boolean _init;
        public readonly TedLayer TedLayer;

        static TocLayerViewModel()
        {
            // Builds a throwaway instance around empty DTOs and a map service layer, only so that
            // GetPropertyName can read member names from expressions. Because its project layer is
            // a ProjectLayerMapServiceDTO, it counts as a service layer.
            var viewModel = new TocLayerViewModel(
                new ProjectTocLayerDTO(),
                null,
                new TedMapServiceLayer(
                    new ProjectTocLayerDTO(),
                    new ProjectLayerMapServiceDTO(),
                    null),
                new ProjectLayerMapServiceDTO());

            IsSnappablePropertyName = BindableBase.GetPropertyName(() => viewModel.IsSnappable);
            IsSelectablePropertyName = BindableBase.GetPropertyName(() => viewModel.IsSelectable);
            IsEditablePropertyName = BindableBase.GetPropertyName(() => viewModel.IsEditable);
        }

        public TocLayerViewModel(ProjectTocLayerDTO tocLayer, TocGroupViewModel parentGroup, TedLayer tedLayer,
            ProjectLayerDTO projectLayer)
            : base(tocLayer, parentGroup)
        {
            if (tedLayer == null)
                throw new ArgumentNullException("tedLayer");

            _init = true;

            LegendItems = new ObservableCollection<LegendItemViewModel>();

            TedLayer = tedLayer;
            // The handler detaches itself on first call, so initialization runs once per view
            // model.
            TedLayer.Loaded += tedLayer_Loaded;
            IsVisible = tocLayer.IsVisible;
            Opacity = tocLayer.Opacity;
            FeatureTypeId = tocLayer.FeatureTypeId;
            // A code of 0, the default Int32, is treated as "no code" and stored as null. For
            // example, 0 becomes null and 12 stays 12.
            FeatureTypeCode = tocLayer.FeatureTypeCode == default(Int32)
                ? default(Int32?)
                : tocLayer.FeatureTypeCode;
            IsPolygonizeInput = tocLayer.IsPolygonizeInput;
            GeometryType = projectLayer.GeometryType;
            LayerDescription = projectLayer.Description;
            // Map service layers cannot snap, select or take custom symbols; the gates for these
            // are CanBeSnappableOrSelectable and CanHaveCustomSymbol below.
            IsForServiceLayer = projectLayer is ProjectLayerMapServiceDTO;
            IsVisibleInCurrentScale = true;

            // Editability, text-layer detection and selection tracking apply only to feature
            // layers; other layer kinds keep CanBeEditable false.
            var tedFeatureLayer = TedLayer as TedFeatureLayer;

            if (tedFeatureLayer != null)
            {
                CanBeEditable = tedFeatureLayer.Editable;
                // Because _init is still true, this does not cascade into IsSnappable, so a
                // freshly opened editable layer starts non-snappable.
                IsEditable = tedFeatureLayer.Editable;
                IsForTextLayer = tedFeatureLayer is TedTextLayer;
                tedFeatureLayer.TocLayerViewModel = this;

                tedFeatureLayer.SelectionChanged += tedFeatureLayer_SelectionChanged;
            }

            if (TedLayer.HasLegend)
            {
                // A non-error loading placeholder stands in until QueryLegend replaces it.
                LegendItems.Add(new LegendLoadingSymbolViewModel(this, false));
                TedLayer.LegendChanged += TedLayer_LegendChanged;
            }

            _init = false;
        }

        public Int32? FeatureTypeId { get; private set; }
        public Int32? FeatureTypeCode { get; private set; }
        public Boolean IsPolygonizeInput { get; private set; }
        public String LayerDescription { get; private set; }
        public Boolean IsForTextLayer { get; private set; }
        public Boolean IsForServiceLayer { get; }

        public Double? MinimumResolution
        {
            // A MinScale of 0 or less means no limit and yields null; otherwise the scale is
            // converted to a map resolution by EsriUtils.
            get { return MinScale > 0 ? EsriUtils.GetResolutionFromScale(MinScale) : default(Double?); }
        }

        public Double? MaximumResolution
        {
            get { return MaxScale > 0 ? EsriUtils.GetResolutionFromScale(MaxScale) : default(Double?); }
        }

        public GeometryTypeEnum GeometryType { get; private set; }

        public override Boolean HasFeatures
        {
            get { return !TedLayer.IsEmpty; }
        }

        public Int32 FeaturesCount
        {
            // Non-feature layers report 0 features.
            get { return (TedLayer as TedFeatureLayer)?.FeaturesCount ?? 0; }
        }

        private Boolean _isInitialized = false;

        /// <summary>
        /// One-way flag: it can go from false to true, but setting it back to false after
        /// initialization throws. Setting it true raises the feature properties, calls
        /// OnInitialized, and finally refreshes the parent group's HasFeatures.
        /// </summary>
        public override Boolean IsInitialized
        {
            get { return _isInitialized; }
            protected set
            {
                if (_isInitialized == value)
                    return;

                if (_isInitialized && !value)
                    throw new InvalidOperationException("You cannot set IsInitialized = false when TocLayer has already been initialized!");

                _isInitialized = value;

                RaisePropertyChanged(() => IsInitialized);
                RaisePropertyChanged(() => HasFeatures);
                RaisePropertyChanged(() => FeaturesCount);

                if (value)
                    OnInitialized();

                ParentGroup?.RaiseTocGroupPropertyChanged(() => ParentGroup.HasFeatures);
            }
        }

        private Boolean _initializationFailed = false;

        /// <summary>
        /// The setter has no equality check, so every assignment notifies this item and five parent
        /// group properties that count or summarise failed layers.
        /// </summary>
        public Boolean InitializationFailed
        {
            get { return _initializationFailed; }
            private set
            {
                _initializationFailed = value;

                RaisePropertyChanged(() => InitializationFailed);
                RaisePropertyChanged(() => HasFeatures);
                RaisePropertyChanged(() => FeaturesCount);

                if (ParentGroup != null)
                {
                    ParentGroup.RaiseTocGroupPropertyChanged(() => ParentGroup.HasFailedLayers);
                    ParentGroup.RaiseTocGroupPropertyChanged(() => ParentGroup.AllLayersFailed);
                    ParentGroup.RaiseTocGroupPropertyChanged(() => ParentGroup.FailedLayersCount);
                    ParentGroup.RaiseTocGroupPropertyChanged(() => ParentGroup.FailedLayersCountCaption);
                    ParentGroup.RaiseTocGroupPropertyChanged(() => ParentGroup.HasFeatures);
                }
            }
        }

        private String _initializationFailureReason;

        public String InitializationFailureReason
        {
            get { return _initializationFailureReason; }
            private set
            {
                _initializationFailureReason = value;
                RaisePropertyChanged(() => InitializationFailureReason);
            }
        }

        /// <summary>
        /// Clears the legend, then turns off selection, snapping and editing. Turning editing off
        /// also clears IsTarget, so a failed layer cannot stay the edit target.
        /// </summary>
        private void ReportInitializationFailure(Exception failureReason)
        {
            LegendItems.Clear();
            InitializationFailed = true;
            IsSelectable = false;
            IsSnappable = false;
            IsEditable = false;
            InitializationFailureReason = GetFailureReasonMessage(failureReason);
        }

        /// <summary>
        /// Maps an exception to a user message by checking the cases in order; the first match
        /// wins. The pattern "'{1}.+'{1}" matches greedily from the first to the last single quote
        /// in the message.
        /// </summary>
        private String GetFailureReasonMessage(Exception failureReason)
        {
            var fnfEx = failureReason as FileNotFoundException;
            if (fnfEx != null)
            {
                return string.Format(Messages.M003,
                    string.Format(Messages.M028, fnfEx.FileName));
            }

            var lsEx = failureReason as LocalServerException;
            if (lsEx != null)
            {
                // The quoted part of the local server message is replaced with the layer name. For
                // example, "Layer 'x.mpk' failed" becomes "Layer 'Name' failed".
                return string.Format(Messages.M003,
                    Regex.Replace(lsEx.Message, "'{1}.+'{1}", "'" + Name + "'"));
            }

            var invalidOperationException = failureReason as InvalidOperationException;

            // This applies only to non-editable layers. For a service layer it uses the quoted
            // part of the message when there is one; otherwise it falls through to the later
            // checks. Other non-editable layers always get M149.
            if (invalidOperationException != null && !CanBeEditable)
            {
                if (IsForServiceLayer)
                {
                    var jsonParseMatch = Regex.Match(invalidOperationException.Message, "'{1}.+'{1}");

                    if (jsonParseMatch.Success)
                        return string.Format(Messages.M003,
                            string.Format(Messages.M125, jsonParseMatch.Value));
                }
                else
                {
                    return Messages.M149;
                }
            }

            var wEx = failureReason as WebException;

            if (wEx != null)
            {
                // A SocketException inside the WebException is checked before the message text is
                // inspected.
                if (wEx.InnerException is SocketException)
                {
                    return string.Format(Messages.M003, Messages.M124);
                }

                var notFoundMatch = Regex.Match(wEx.Message, "'{1}.+'{1}");

                if (notFoundMatch.Success)
                    return string.Format(Messages.M003,
                        string.Format(Messages.M125, notFoundMatch.Value));

                // The status code pattern is matched only when the message has no quoted part.
                notFoundMatch = Regex.Match(wEx.Message, @"\(503\)");

                if (notFoundMatch.Success)
                    return string.Format(Messages.M003, Messages.ServerUnreachable);
            }

            if (failureReason.Message == "Invalid URL")
            {
                return string.Format(Messages.M003, Messages.M046);
            }

            // The IsNullOrEmpty check guards the Contains call against a null Message.
            if (!string.IsNullOrEmpty(failureReason.Message) && failureReason.Message.Contains("Service may be stopped or ArcGIS Server may not be running."))
            {
                return string.Format(Messages.M003, Messages.M124);
            }

            // Any exception not matched above is logged with its details, and the user gets the
            // generic message M004.
            Logger.WarnException("Vrstvu '" + Name + "' se ze záhadných důvodů nepodařilo přidat do mapy:", failureReason);

            return Messages.M004;
        }

        private Boolean _isEditable = false;

        /// <summary>
        /// Set only in the constructor from the feature layer's Editable flag; it stays false for
        /// every non-feature layer.
        /// </summary>
        public Boolean CanBeEditable { get; }

        public Boolean IsEditable
        {
            get { return _isEditable; }
            // Ignored when the layer cannot be edited. Turning editing off drops the target role.
            // Turning it on after construction also turns on snapping, which itself is ignored for
            // service layers.
            set
            {
                if (!CanBeEditable || _isEditable == value)
                    return;

                _isEditable = value;

                if (!value && IsTarget)
                    IsTarget = false;

                if (!_init && value && !IsSnappable)
                    IsSnappable = true;

                RaisePropertyChanged(IsEditablePropertyName);

                if (ParentGroup != null)
                {
                    ParentGroup.RaiseTocGroupPropertyChanged(() => ParentGroup.HasEditableLayers);
                    ParentGroup.RaiseTocGroupPropertyChanged(() => ParentGroup.EditableCount);
                    ParentGroup.RaiseTocGroupPropertyChanged(() => ParentGroup.EditableCountCaption);
                }
            }
        }

        private Boolean _isTarget = false;
        public Boolean IsTarget
        {
            get { return _isTarget; }
            // Making a layer the target forces it editable, visible and snappable, each through
            // its own setter with its own guards. Clearing the target changes nothing else.
            set
            {
                if (_isTarget == value)
                    return;

                _isTarget = value;

                if (value && !IsEditable)
                    IsEditable = true;

                if (value && !IsVisible)
                    IsVisible = true;

                if (value && !IsSnappable)
                    IsSnappable = true;

                RaisePropertyChanged(() => IsTarget);

                ParentGroup?.RaiseTocGroupPropertyChanged(() => ParentGroup.HasTargetLayer);
            }
        }

        private DelegateCommand _toggleTargetCommand;
        public DelegateCommand ToggleTargetCommand
        {
            get
            {
                // Commands are created on first access and cached, so bindings always get the same
                // instance and its can-execute delegate.
                return _toggleTargetCommand
                    ?? (_toggleTargetCommand = new DelegateCommand(
                        () => { IsTarget = !IsTarget; },
                        CanExecuteToggleIsTargetCommand));
            }
        }

        private DelegateCommand _setAsTargetCommand;
        public DelegateCommand SetAsTargetCommand
        {
            get
            {
                return _setAsTargetCommand
                    ?? (_setAsTargetCommand = new DelegateCommand(
                        () => { IsTarget = true; },
                        () => CanExecuteToggleIsTargetCommand() && !IsTarget));
            }
        }

        private DelegateCommand _clearTargetCommand;
        public DelegateCommand ClearTargetCommand
        {
            get
            {
                return _clearTargetCommand
                     ?? (_clearTargetCommand = new DelegateCommand(
                         () => { IsTarget = false; },
                         () => CanExecuteToggleIsTargetCommand() && IsTarget));
            }
        }

        private DelegateCommand _toggleEditableCommand;
        public DelegateCommand ToggleEditableCommand
        {
            get
            {
                // Uses the same can-execute rule as the target commands: not failed and
                // editable-capable.
                return _toggleEditableCommand
                    ?? (_toggleEditableCommand = new DelegateCommand(
                        () => { IsEditable = !IsEditable; },
                        CanExecuteToggleIsTargetCommand));
            }
        }

        private Boolean _isSelectable = false;

        public Boolean IsSelectable
        {
            get { return _isSelectable; }
            // Ignored for service layers. When selection is turned off, the feature layer's
            // current selection is cleared first, so no selected features are left on a layer that
            // cannot be selected.
            set
            {
                if (!CanBeSnappableOrSelectable || _isSelectable == value)
                    return;

                if (!value)
                    ((TedFeatureLayer)TedLayer).ClearSelection();

                _isSelectable = value;

                RaisePropertyChanged(IsSelectablePropertyName);

                if (ParentGroup != null)
                {
                    ParentGroup.RaiseTocGroupPropertyChanged(() => ParentGroup.SelectableCount);
                    ParentGroup.RaiseTocGroupPropertyChanged(() => ParentGroup.HasAnySelectableLayers);
                    ParentGroup.RaiseTocGroupPropertyChanged(() => ParentGroup.SelectableCountCaption);
                }
            }
        }

        public override Int32 SelectedFeaturesCount
        {
            // Non-feature layers report 0 selected features.
            get { return (TedLayer as TedFeatureLayer)?.SelectionCount ?? 0; }
        }

        private DelegateCommand _toggleSelectableCommand;

        public DelegateCommand ToggleSelectableCommand
        {
            get
            {
                return _toggleSelectableCommand
                    ?? (_toggleSelectableCommand = new DelegateCommand(
                        () => { IsSelectable = !IsSelectable; },
                        CanExecuteToggleSnappableOrSelectableCommand));
            }
        }

        Boolean CanExecuteToggleSnappableOrSelectableCommand()
        {
            // Toggling is allowed only for a layer that loaded without failure and is not a
            // service layer.
            return !InitializationFailed && CanBeSnappableOrSelectable;
        }

        Boolean CanExecuteToggleIsTargetCommand()
        {
            return !InitializationFailed && CanBeEditable;
        }

        private Boolean _isSnappable = false;

        public Boolean IsSnappable
        {
            get { return _isSnappable; }
            // Same gating as IsSelectable, but turning snapping off leaves the layer's features
            // untouched.
            set
            {
                if (!CanBeSnappableOrSelectable || _isSnappable == value)
                    return;

                _isSnappable = value;

                RaisePropertyChanged(IsSnappablePropertyName);

                if (ParentGroup != null)
                {
                    ParentGroup.RaiseTocGroupPropertyChanged(() => ParentGroup.SnappableCount);
                    ParentGroup.RaiseTocGroupPropertyChanged(() => ParentGroup.HasAnySnappableLayers);
                    ParentGroup.RaiseTocGroupPropertyChanged(() => ParentGroup.SnappableCountCaption);
                }
            }
        }

        public Boolean CanBeSnappableOrSelectable => !IsForServiceLayer;

        private DelegateCommand _toggleSnappableCommand;

        public DelegateCommand ToggleSnappableCommand
        {
            get
            {
                return _toggleSnappableCommand
                    ?? (_toggleSnappableCommand = new DelegateCommand(
                        () => { IsSnappable = !IsSnappable; },
                        CanExecuteToggleSnappableOrSelectableCommand));
            }
        }

        private ObservableCollection<LegendItemViewModel> _legendItems;

        public ObservableCollection<LegendItemViewModel> LegendItems
        {
            get { return _legendItems; }
            set
            {
                _legendItems = value;
                RaisePropertyChanged(() => LegendItems);
            }
        }

        /// <summary>
        /// A custom symbol needs a non-service layer that has finished loading without failure.
        /// SetCustomSymbol and ResetCustomSymbol throw when this is false.
        /// </summary>
        public Boolean CanHaveCustomSymbol => !IsForServiceLayer && IsInitialized && !InitializationFailed;

        public Boolean HasCustomSymbol => CanHaveCustomSymbol && ((TedFeatureLayer)TedLayer).CustomSymbol != null;

        private Boolean _legendInitialized = false;

        /// <summary>
        /// Loads the legend at most once until LegendChanged resets _legendInitialized. A
        /// LegendLoadingException shows an error placeholder and also counts as loaded, so the
        /// query is not repeated. Any other exception reaches the caller.
        /// </summary>
        public async Task QueryLegend()
        {
            if (!TedLayer.HasLegend || _legendInitialized)
                return;

            try
            {
                CreateLegend(await TedLayer.QueryLegend());
            }
            catch (LegendLoadingException)
            {
                ReportLegendLoadingError();
            }
        }

        public void SetCustomSymbol(CustomSymbol symbol)
        {
            if (!CanHaveCustomSymbol)
                throw new InvalidOperationException("You cannot change symbol for this layer!");

            ((TedFeatureLayer)TedLayer).SetCustomSymbol(symbol);
        }

        public void ResetCustomSymbol()
        {
            if (!CanHaveCustomSymbol)
                throw new InvalidOperationException("You cannot reset symbol for this layer!");

            // Resetting a layer without a custom symbol is a no-op rather than an error.
            if (!HasCustomSymbol)
                return;

            ((TedFeatureLayer)TedLayer).ResetCustomSymbol();
        }

        /// <summary>
        /// Runs as async void. A change that arrives before the first legend load is ignored,
        /// because the pending QueryLegend will fetch the current legend anyway.
        /// </summary>
        private async void TedLayer_LegendChanged(Object sender, EventArgs e)
        {
            if (!_legendInitialized)
                return;

            _legendInitialized = false;

            // An expanded item reloads at once. A collapsed one shows the loading placeholder
            // again and waits for the next QueryLegend call.
            if (IsExpanded)
                await QueryLegend();
            else
            {
                LegendItems.Clear();
                LegendItems.Add(new LegendLoadingSymbolViewModel(this, false));
            }
        }

        private void CreateLegend(LayerLegendInfo legendInfo)
        {
            LegendItems.Clear();

            foreach (var item in BuildLegend(legendInfo))
            {
                LegendItems.Add(item);
            }

            _legendInitialized = true;
        }

        private void ReportLegendLoadingError()
        {
            LegendItems.Clear();
            LegendItems.Add(new LegendLoadingSymbolViewModel(this, true));
            _legendInitialized = true;
        }

        /// <summary>
        /// Works recursively. Sublayers become groups holding their own built items, and a group is
        /// kept only if it ends up non-empty. Null lists are treated as empty, and entries labelled
        /// as deleted features are left out.
        /// </summary>
        private ObservableCollection<LegendItemViewModel> BuildLegend(LayerLegendInfo legendInfo)
        {
            var legendItems = new ObservableCollection<LegendItemViewModel>();

            foreach (var layer in legendInfo.LayerLegendInfos ?? new List<LayerLegendInfo>())
            {
                var item = new LegendGroupViewModel(this)
                {
                    Caption = layer.LayerName,
                    LegendItems = BuildLegend(layer)
                };

                if (item.LegendItems.Any())
                    legendItems.Add(item);
            }

            foreach (var item in legendInfo.LegendItemInfos ?? new List<LegendItemInfo>())
            {
                if (item.Label == LegendItemViewModel.DeletedFeaturesLegendItemLabel)
                    continue;

                legendItems.Add(new LegendSymbolViewModel(this)
                {
                    Caption = item.Label,
                    ImageSource = item.ImageSource
                });
            }

            return legendItems;
        }

        private Boolean _isVisible = false;

        public Boolean IsVisible
        {
            get { return _isVisible; }
            set
            {
                // _reEntranceCheck drops any nested assignment made while this setter runs, for
                // example one that comes back through UpdateParentCheckState or the map layer. The
                // order is: store the value, update the parent's check state, notify, and then
                // push the value to the map layer.
                if (_reEntranceCheck || _isVisible == value)
                    return;

                _reEntranceCheck = true;
                _isVisible = value;
                UpdateParentCheckState();

                RaisePropertyChanged(() => IsVisible);

                TedLayer.IsVisible = value;

                _reEntranceCheck = false;
            }
        }

        private Double _opacity = 1;

        public Double Opacity
        {
            get { return _opacity; }
            // There is no equality check, so each set notifies. Only map service layers receive
            // the value; for feature layers it is stored and bound.
            set
            {
                _opacity = value;
                RaisePropertyChanged(() => Opacity);

                if (IsForServiceLayer)
                    ((TedMapServiceLayer)TedLayer).Opacity = value;
            }
        }

        private Boolean _isVisibleInCurrentScale = false;

        public Boolean IsVisibleInCurrentScale
        {
            get { return _isVisibleInCurrentScale; }
            set
            {
                if (_isVisibleInCurrentScale == value)
                    return;

                _isVisibleInCurrentScale = value;
                RaisePropertyChanged(() => IsVisibleInCurrentScale);
            }
        }

        private Boolean _showingDeletedFeatures = false;

        public Boolean ShowingDeletedFeatures
        {
            get { return _showingDeletedFeatures; }
            private set
            {
                if (_showingDeletedFeatures == value)
                    return;

                _showingDeletedFeatures = value;
                RaisePropertyChanged(() => ShowingDeletedFeatures);
            }
        }

        private void ShowDeletedFeatures()
        {
            ((TedFeatureLayer)TedLayer).ShowDeletedFeatures();
            ShowingDeletedFeatures = true;
        }

        private void HideDeletedFeatures()
        {
            ((TedFeatureLayer)TedLayer).HideDeletedFeatures();
            ShowingDeletedFeatures = false;
        }

        public Boolean CanShowDeletedFeatures()
        {
            // False for non-feature layers, since the null result of ?. is not equal to true.
            return (TedLayer as TedFeatureLayer)?.CanShowDeletedFeatures() == true;
        }

        private DelegateCommand _showDeletedFeaturesCommand;

        public DelegateCommand ShowDeletedFeaturesCommand
        {
            get
            {
                return _showDeletedFeaturesCommand
                    ?? (_showDeletedFeaturesCommand = new DelegateCommand(ShowDeletedFeatures,
                        () => !ShowingDeletedFeatures && CanShowDeletedFeatures()));
            }
        }

        private DelegateCommand _hideDeletedFeaturesCommand;

        public DelegateCommand HideDeletedFeaturesCommand
        {
            get
            {
                return _hideDeletedFeaturesCommand
                    ?? (_hideDeletedFeaturesCommand = new DelegateCommand(HideDeletedFeatures,
                        () => ShowingDeletedFeatures && CanShowDeletedFeatures()));
            }
        }

        private Boolean _reEntranceCheck = false;

        /// <summary>
        /// Marks the item initialized even when loading failed, so failed layers count as
        /// initialized and InitializationFailed tells them apart. Feature change events are
        /// subscribed only after a successful load.
        /// </summary>
        private void tedLayer_Loaded(Object sender, EventArgs e)
        {
            TedLayer.Loaded -= tedLayer_Loaded;

            IsInitialized = true;

            var layer = (TedLayer)sender;
            var featureLayer = sender as TedFeatureLayer;

            if (layer.InitializationFailed)
            {
                ReportInitializationFailure(layer.InitializationFailure);
                return;
            }

            if (featureLayer != null)
            {
                featureLayer.FeaturesChanged += tedFeatureLayer_FeaturesChanged;
                featureLayer.DeletedFeaturesVisibilityChanged += tedFeatureLayer_DeletedFeaturesVisibilityChanged;
            }
        }

        private void tedFeatureLayer_FeaturesChanged(Object sender, FeaturesChangedEventArgs e)
        {
            // Feature count changes are passed on to this item and the parent group's HasFeatures.
            RaisePropertiesChanged(() => HasFeatures, () => FeaturesCount);
            ParentGroup?.RaiseTocGroupPropertyChanged(() => ParentGroup.HasFeatures);
        }

        private void tedFeatureLayer_DeletedFeaturesVisibilityChanged(Object sender, DeletedFeaturesVisibilityChangedEventArgs e)
        {
            RaisePropertyChanged(() => FeaturesCount);
        }

        private void tedFeatureLayer_SelectionChanged(Object sender, EventArgs e)
        {
            RaisePropertyChanged(() => SelectedFeaturesCount);
            RaisePropertyChanged(() => SelectedFeaturesCountCaption);

            if (ParentGroup != null)
            {
                ParentGroup.RaiseTocGroupPropertyChanged(() => ParentGroup.SelectedFeaturesCount);
                ParentGroup.RaiseTocGroupPropertyChanged(() => ParentGroup.SelectedFeaturesCountCaption);
            }
        }

        private Boolean _disposed = false;

        /// <summary>
        /// Runs once. With disposing true, it detaches the legend and feature layer handlers and
        /// disposes each legend item before the base class cleans up.
        /// </summary>
        protected override void Dispose(Boolean disposing)
        {
            if (_disposed)
                return;

            if (disposing)
            {
                TedLayer.LegendChanged -= TedLayer_LegendChanged;

                var featureLayer = TedLayer as TedFeatureLayer;
                if (featureLayer != null)
                {
                    featureLayer.SelectionChanged -= tedFeatureLayer_SelectionChanged;
                    featureLayer.FeaturesChanged -= tedFeatureLayer_FeaturesChanged;
                    featureLayer.DeletedFeaturesVisibilityChanged -= tedFeatureLayer_DeletedFeaturesVisibilityChanged;
                }

                foreach (LegendItemViewModel item in LegendItems)
                    item.Dispose();
            }


            base.Dispose(disposing);
            _disposed = true;
        }
    }
}
