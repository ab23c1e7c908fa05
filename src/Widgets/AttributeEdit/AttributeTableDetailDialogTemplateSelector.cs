/*
 * Chooses the dialog template from the runtime type of the bound view model.
 */
using System.Windows;
using System.Windows.Controls;

namespace Welnevel.Ted.Editor.Widgets.AttributeEdit
{
    class AttributeTableDetailDialogTemplateSelector : DataTemplateSelector
    {
        public DataTemplate AttributeEditorTemplate { get; set; }

        public DataTemplate MassAttributeEditorTemplate { get; set; }


        /// <summary>
        /// The single-feature and mass editors each get their own template. Any other object,
        /// including null, gets null, so no template is chosen here.
        /// </summary>
        public override DataTemplate SelectTemplate(object attributeEditorViewModel, DependencyObject container)
        {
            if (attributeEditorViewModel is AttributeEditorViewModel)
            {
                return AttributeEditorTemplate;
            }
            if (attributeEditorViewModel is MassAttributeEditViewModel)
            {
                return MassAttributeEditorTemplate;
            }
            return null;
        }
    }
}
