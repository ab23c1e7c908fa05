/*
 * Registers a WPF DataTemplate for each panel view model in the entry assembly whose name has a
 * matching UserControl. The view name replaces "ViewModel" with "Control", so ValidationsViewModel
 * pairs with ValidationsControl. MapViewModel is left out. Each template is keyed by the view
 * model's simple name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core.Native;
using Welnevel.Ted.Editor.Docking;
using Welnevel.Ted.Editor.Helpers;
using Welnevel.Ted.Editor.Widgets.MapWindow;

namespace Welnevel.Ted.Editor
{
    public sealed class ViewModelTemplateSelector : TypeTemplateSelector
    {
        public ViewModelTemplateSelector()
            : base()
        {
            this.FindDescendants = true;

            List<Type> panelTypes = Assembly.GetEntryAssembly().GetTypes()
                .Where(x => x.IsConcrete() && x.GetBaseTypes().Contains(typeof(BasePanelViewModel)))
                .ToList();
            var controlTypes = Assembly.GetEntryAssembly().GetTypes()
                .Where(x => x.IsConcrete() && x.Name.EndsWith("Control") && x.GetBaseTypes().Contains(typeof(UserControl)))
                .ToList();

            foreach (var panelType in panelTypes)
            {
                var viewTypeName = panelType.Name.Replace("ViewModel", "Control");
                var viewType = controlTypes.FirstOrDefault(t => t.Name.Equals(viewTypeName, StringComparison.CurrentCultureIgnoreCase));
                // Panels without a matching control are skipped and get no template.
                if (viewType == null) continue;
                if (panelType == typeof(MapViewModel)) continue;

                var template = CreateDataTemplate(panelType, viewType);
                Templates.Add(panelType.Name, template);
            }
        }

        /// <summary>
        /// The template creates a new instance of the view type for each view model shown.
        /// </summary>
        private DataTemplate CreateDataTemplate(Type viewModelType, Type viewType)
        {
            var template = new DataTemplate { DataType = viewModelType };
            var fef = new FrameworkElementFactory(viewType);
            template.VisualTree = fef;
            return template;
        }
    }
}
