/*
 * Builds the editor's view models and the shared objects they are constructed from. The base
 * constructor first runs InitViewModelFactory to store the map control and message box factory,
 * then InitSharedObjectsContainer to create the project manager, snapping, sketch and highlighter
 * objects. It then builds every tool and editor so that later constructors can receive these
 * objects. Panel view models are cached per type, so one instance exists for each panel type.
 * Status bar items and ribbon widgets are built anew on each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Mvvm;
using Welnevel.Ted.Editor.Docking;
using Welnevel.Ted.Editor.Helpers;
using Welnevel.Ted.Editor.Managers.Projects;
using Welnevel.Ted.Editor.Services;
using Welnevel.Ted.Editor.Services.Impl;
using Welnevel.Ted.Editor.Widgets.Base;
using Welnevel.Ted.Editor.Widgets.MapWindow;
using Welnevel.Ted.Editor.Widgets.Sketching;
using Welnevel.Ted.Editor.Widgets.Snapping;
using Welnevel.Ted.Editor.Widgets.StatusBar.Base;
using Welnevel.Ted.Editor.Widgets.Tools.Base;
using Welnevel.Ted.Editor.Widgets.Tools.Editors.Base;
using Welnevel.Ted.Editor.Widgets.Validations;
using StructureMap;

namespace Welnevel.Ted.Editor
{
    public class ViewModelFactory : ViewModelFactoryBase
    {
        /// <summary>
        /// Set in InitViewModelFactory from the first init parameter, before
        /// InitSharedObjectsContainer reads it.
        /// </summary>
        private IMapControl _mapControl;
        private Func<IMessageBoxService> _messageBoxServiceFactory;
        /// <summary>
        /// Created in InitSharedObjectsContainer and also placed in the shared set, so view models
        /// and GetProjectManager see the same instance.
        /// </summary>
        private IProjectManager _projectManager;

        /// <summary>
        /// Cache of panel view models keyed by concrete type. It is filled during
        /// InitSharedObjectsContainer and by later CreatePanelViewModel calls.
        /// </summary>
        private IDictionary<Type, BasePanelViewModel> _panelViewModels;

        /// <summary>
        /// The argument order passed to the base must match the indexes read in
        /// InitViewModelFactory: map control at 0, message box factory at 1.
        /// </summary>
        public ViewModelFactory(IMapControl mapControl, Func<IMessageBoxService> messageBoxService,
            IContainer iocContainer = null)
            : base(iocContainer, mapControl, messageBoxService)
        { }

        /// <summary>
        /// Despite the name, this builds a panel only on the first request for a type and then
        /// returns the cached instance. A tool panel created during initialization is therefore the
        /// same object the UI later shows.
        /// </summary>
        public BasePanelViewModel CreatePanelViewModel(Type viewModelType)
        {
            if (!_panelViewModels.ContainsKey(viewModelType))
                _panelViewModels.Add(viewModelType, CreateViewModel<BasePanelViewModel>(viewModelType));
            return _panelViewModels[viewModelType];
        }

        public BasePanelViewModel CreatePanelViewModel<TBasePanelViewModel>()
            where TBasePanelViewModel : BasePanelViewModel
        {
            return CreatePanelViewModel(typeof(TBasePanelViewModel));
        }

        public BasePanelViewModel CreatePanelViewModel(string viewModelName)
        {
            // The match uses the simple type name without case, so "mapviewmodel" finds
            // MapViewModel. If two namespaces hold the same name, the first type found wins.
            var panelViewModelType =
                GetAllChildrenTypes(typeof(BasePanelViewModel))
                    .FirstOrDefault(x => x.Name.Equals(viewModelName, StringComparison.InvariantCultureIgnoreCase));
            if (panelViewModelType == null) throw new TypeLoadException(string.Format("Cannot find BasePanelViewModel with name {0}!", viewModelName));
            return CreatePanelViewModel(panelViewModelType);
        }

        public IEnumerable<StatusBarItemViewModel> CreateStatusBarItems()
        {
            return CreateViewModels<StatusBarItemViewModel>();
        }

        public IEnumerable<IRibbonWidget> CreateRibbonWidgets()
        {
            return CreateViewModels<IRibbonWidget>();
        }

        public IEnumerable<Type> GetRibbonPanelViewModelTypes()
        {
            return GetAllChildrenTypes(typeof(RibbonPanelViewModel));
        }

        public IProjectManager GetProjectManager()
        {
            return _projectManager;
        }

        /// <summary>
        /// Runs from the base constructor before this class's constructor body, which is why the
        /// cache is created here and not in the constructor.
        /// </summary>
        protected override void InitViewModelFactory(params object[] initParams)
        {
            _panelViewModels = new Dictionary<Type, BasePanelViewModel>();
            _mapControl = (IMapControl)initParams[0];
            _messageBoxServiceFactory = (Func<IMessageBoxService>)initParams[1];
        }

        protected override void InitSharedObjectsContainer(ISet<object> sharedObjectsContainer)
        {
            // The order matters because each object takes the ones built before it. The snap
            // manager needs the project manager, and the sketch needs the snap manager.
            _projectManager = new ProjectManager(_mapControl);
            var snapManager = new SnapManager(_mapControl, _projectManager);
            var sketch = new Sketch(_mapControl, snapManager);
            var featureHighlighter = new FeatureHighlighter(_mapControl);

            sharedObjectsContainer.Add(_mapControl);
            sharedObjectsContainer.Add(_projectManager);
            sharedObjectsContainer.Add(snapManager);
            sharedObjectsContainer.Add(sketch);
            sharedObjectsContainer.Add(featureHighlighter);
            sharedObjectsContainer.Add(_messageBoxServiceFactory);

            // The objects above are added before any panel is created, so panel constructors can
            // resolve them from the set.
            var panelTypes = GetAllChildrenTypes(typeof(BasePanelViewModel)).ToList();

            IEnumerable<Type> toolTypes = GetAllChildrenTypes(typeof(ITool));
            List<ITool> tools = new List<ITool>();

            var toolPanelTypes = panelTypes.Where(type => type.CanBeCastTo<ITool>());
            // Panels that are tools go through the cache so that the tool list and the UI share
            // one instance. These panels are built before the ITool array is added, so they cannot
            // receive it from the set.
            tools.AddRange(toolPanelTypes.Select(panelType => (ITool)CreatePanelViewModel(panelType)));

            // Non-panel tool types are excluded from the panel step and are created fresh here.
            tools.AddRange(toolTypes.Where(type => !type.CanBeCastTo<BasePanelViewModel>()).Select(CreateViewModel<ITool>));
            sharedObjectsContainer.Add(tools.ToArray());

            List<IEditor> editors = tools.OfType<IEditor>().ToList();
            // Editors that are already tools are taken from the list. Only panel editors that are
            // not yet in it are created, which avoids building a second instance of a type.
            var nonPanelEditorTypes = panelTypes.Where(type => !editors.Select(editor => editor.GetType()).Contains(type) && type.CanBeCastTo<IEditor>());
            editors.AddRange(nonPanelEditorTypes.Select(panelType => (IEditor)CreatePanelViewModel(panelType)));
            sharedObjectsContainer.Add(editors.ToArray());
        }

    }

}
