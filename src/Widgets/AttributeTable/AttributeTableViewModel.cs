/*
 * Ribbon panel that holds one attribute table detail per table-of-contents layer. A
 * LoadAttributeTableMessage either shows the existing detail for that layer again or adds a new
 * one, optionally with a target feature's object id. Each detail's PropertyChanged is hooked
 * through the collection's change events. This keeps HasVisibleDetails current when a detail's
 * IsVisible changes or details are added or removed. Closing the project clears every detail, and
 * attribute changes and undeletes are passed to the base panel's editing methods.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using DevExpress.Mvvm;
using Welnevel.Ted.Editor.Assets;
using Welnevel.Ted.Editor.Docking;
using Welnevel.Ted.Editor.Managers.Projects;
using Welnevel.Ted.Editor.MessengerMessages;
using Welnevel.Ted.Editor.Ribbon;
using Welnevel.Ted.Editor.Services.API;
using Welnevel.Ted.Editor.Widgets.MapWindow;

namespace Welnevel.Ted.Editor.Widgets.AttributeTable
{
    public class AttributeTableViewModel : RibbonEditorPanelViewModel
    {
        private ObservableCollection<AttributeTableDetailViewModel> _details;
        private readonly IProjectManager _projectManager;
        private readonly IMapControl _mapControl;
        private readonly IFeatureHighlighter _featureHighlighter;

        public ObservableCollection<AttributeTableDetailViewModel> Details
        {
            get { return _details; }
            set
            {
                _details = value;
                RaisePropertyChanged(() => Details);
                RaisePropertyChanged(() => HasVisibleDetails);
            }
        }
        

        /// <summary>
        /// Needs Details to be non-null. It is true when at least one detail is visible.
        /// </summary>
        public bool HasVisibleDetails
        {
            get { return Details.Any(x => x.IsVisible); }
        }

        public AttributeTableViewModel(IProjectManager projectManager, IMapControl mapControl, IFeatureHighlighter featureHighlighter)
            : base(Messages.AttributeTable, ApplicationIcons.AttributeTableIcon,
            RibbonPosition.MainTools, 10, Messages.ActionDescription_AttributeEdit, PanelPosition.Bottom)
        {
            _projectManager = projectManager;
            // Clear fires CollectionChanged, which raises HasVisibleDetails again for the emptied
            // list.
            _projectManager.ProjectClosing += (s, e) =>
            {
                Details.Clear();
            };
            _mapControl = mapControl;
            _featureHighlighter = featureHighlighter;

            // The collection starts empty, so attaching the handler right after it misses no
            // items.
            Details = new ObservableCollection<AttributeTableDetailViewModel>();
            Details.CollectionChanged += Details_CollectionChanged;

            // The registration uses this instance as the recipient.
            Messenger.Default.Register<LoadAttributeTableMessage>(this, m => ShowTableForTocLayer(m.TocLayer,m.Feature));
        }

        public void UndeleteFeature(TedFeature feature)
        {
            // A feature that is not deleted is ignored, and no change is recorded.
            if (feature.IsDeleted)
            {
                OnCompleted(Tools.Editors.Base.EditingChange.GetUndeleteFeatureEditingChange(feature), Messages.UndeleteFeature);
            }
        }

        public void ChangeAttributes(TedFeature feature, IDictionary<string, object> attributes)
        {
            // Wraps the single feature in a one-element array and uses the collection overload.
            ChangeAttributes(new[]{feature}, attributes);
        }

        /// <summary>
        /// Hides the base method with new and forwards the same arguments to it.
        /// </summary>
        public new void ChangeAttributes(IEnumerable<TedFeature> features, IDictionary<string, object> attributes)
        {
            base.ChangeAttributes(features, attributes);
        }

        private void ShowTableForTocLayer(TocLayerViewModel tocLayer, TedFeature featureToSelect)
        {
            // There is at most one detail per layer: the first detail whose TocLayer equals the
            // requested one is reused.
            var detail = Details.FirstOrDefault(x=>x.TocLayer == tocLayer);
            // Null when no feature is given, so the detail opens without a target feature.
            object featureObjId = featureToSelect?.ObjectId;

            if (detail != null)
            {
                detail.Show(featureObjId);
            }
            else
            {
                Details.Add(new AttributeTableDetailViewModel(this, _mapControl, _projectManager, tocLayer, featureObjId));
            }
        }

        /// <summary>
        /// Unhooks removed details and hooks added ones, so later IsVisible changes keep reaching
        /// HasVisibleDetails. The property is raised again after every collection change.
        /// </summary>
        private void Details_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (AttributeTableDetailViewModel item in e.OldItems)
                {
                    item.PropertyChanged -= detailViewModel_PropertyChanged;
                }
            }
            if (e.NewItems != null)
            {
                foreach (AttributeTableDetailViewModel item in e.NewItems)
                {
                    item.PropertyChanged += detailViewModel_PropertyChanged;
                }
            }
            RaisePropertyChanged(() => HasVisibleDetails);
        }

        private void detailViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Matched by name string, so renaming the detail's IsVisible property would quietly
            // stop these updates.
            if (e.PropertyName == "IsVisible")
            {
                RaisePropertyChanged(() => HasVisibleDetails);
            }
        }

        
    }
}
