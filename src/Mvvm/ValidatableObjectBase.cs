/*
 * Base for bindable objects that report validation errors through IDataErrorInfo.
 */
using DevExpress.Mvvm;
using System.ComponentModel;

namespace Welnevel.Ted.Editor.Mvvm
{
    public abstract class ValidatableObjectBase : BindableBase, IDataErrorInfo
    {
        /// <summary>
        /// Both IDataErrorInfo members are explicit, so they are reached only through the
        /// interface. The indexer delegates to ValidateProperty, and Error always reports no
        /// object-level error.
        /// </summary>
        string IDataErrorInfo.this[string propertyName]
        {
            get
            {
                return ValidateProperty(propertyName);
            }
        }

        string IDataErrorInfo.Error
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Subclasses override this to return an error text for a property. An empty string means
        /// the property is valid, which is the default for every property.
        /// </summary>
        protected virtual string ValidateProperty(string propertyName)
        {
            return string.Empty;
        }
    }
}
