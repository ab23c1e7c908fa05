using System.Linq.Expressions;
using DevExpress.Mvvm;

namespace Welnevel.Ted.Editor.Widgets.Tools.Selection.ByAttributes
{
    /// <summary>
    /// Class <see cref="AttributeGridModel"/> is a model of a single <see cref="Attribute"/> entry for <c>DevExpress.Xpf.Grid.GridControl</c>
    /// </summary>
    public class AttributeGridModel : BindableBase
    {
        /// <summary>
        /// Filled by the static constructor so bindings and filters can refer to these properties
        /// by name.
        /// </summary>
        public static readonly string ValuePropertyName;
        public static readonly string IsSelectedPropertyName;

        private bool _isSelected;
        private string _attributeName;
        private object _attributeValue;

        /// <summary>
        /// Sets or retrieves value indicating whether this attribute should be used in search filter
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                _isSelected = value;
                // Raised on every assignment, even when the value is unchanged.
                RaisePropertyChanged<bool>(() => IsSelected);
            }
        }

        /// <summary>
        /// Name of the attribute
        /// </summary>
        public string AttributeName
        {
            get
            {
                return _attributeName;
            }
            set
            {
                _attributeName = value;
                RaisePropertyChanged<string>(() => AttributeName);
            }
        }

        /// <summary>
        /// Value of the attribute
        /// </summary>
        public object AttributeValue
        {
            get
            {
                return _attributeValue;
            }
            set
            {
                _attributeValue = value;
                RaisePropertyChanged<object>(() => AttributeValue);
            }
        }

        /// <summary>
        /// Takes the names from lambda expressions so renaming the properties also updates these
        /// strings.
        /// </summary>
        static AttributeGridModel()
        {
            // DESIGN NOTE: That is just a trick to get property reference at compile time, so there won't be any errors if property is refactored
            AttributeGridModel dummyModel = new AttributeGridModel(null, null);

            Expression<System.Func<object>> valuePropertyDummy = () => dummyModel.AttributeValue;
            ValuePropertyName = GetPropertyName(valuePropertyDummy);

            Expression<System.Func<bool>> isSelectedPropertyDummy = () => dummyModel.IsSelected;
            IsSelectedPropertyName = GetPropertyName(isSelectedPropertyDummy);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AttributeGridModel"/> class.
        /// </summary>
        /// <param name="attributeName">name of the attribute</param>
        /// <param name="attributeValue">value of the attribute</param>
        /// <param name="isSelected">If true than attribute will be used in filter</param>
        public AttributeGridModel(string attributeName, object attributeValue, bool isSelected = false)
        {
            AttributeName = attributeName;
            AttributeValue = attributeValue;
            IsSelected = isSelected;
        }
    }
}
